/*
 * Builds three tutorial slides as WPF element trees created entirely in code, each choosing French
 * or English text through the fr flag and assembling it with the helpers TutoRichTextBlock,
 * RunNormal, RunBold, TutoBullet and TutoPara. The storage slide adds a connector tree whose
 * geometry RebuildTreeBranch recomputes from measured item positions after layout passes. Three
 * guide-line methods each call ClearGuideLine, measure a target button and TutorialModal in
 * TutorialOverlay coordinates, and add an animated dashed Bézier curve plus a pulsing dot to
 * TutorialGuideCanvas. StartPrebuyLabelPulse and StopPrebuyLabelPulse share
 * _prebuyLabelOriginalBrush, so Start has to run before Stop for the label's color to be restored.
 * All methods except the slide builders swallow every exception, so a failure inside them does not
 * reach the caller.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Media.Animation;
using System.Windows.Documents;
using DiagHubv2.Models;

namespace DiagHubv2
{
    public partial class MainWindow : Window
    {
        // =========================================================================
        // TOUR GUIDE — slides dédiées
        // =========================================================================

        // 🛡️ Protection en haut / 📊 Avant-achat / 🗂️ Visu stockage

        private FrameworkElement BuildSlide_Protection(bool fr)
        {
            // Content stacks vertically: glyph badge, explanatory paragraph, three bullets,
            // closing note. The panel is returned without being attached anywhere, so the caller
            // decides where it is shown.
            var stack = new StackPanel();

            // Bouclier visuel stylisé (cercle vert lumineux + bouclier)
            var greenColor = Color.FromRgb(52, 211, 153);
            // The glow repeats greenColor's RGB values as literals and fades from alpha 75 at the
            // center to fully transparent at the edge; changing greenColor alone will not recolor
            // this gradient.
            var glow = new RadialGradientBrush();
            glow.GradientStops.Add(new GradientStop(Color.FromArgb(75, 52, 211, 153), 0));
            glow.GradientStops.Add(new GradientStop(Color.FromArgb(0, 52, 211, 153), 1));
            // A 96 by 96 Border with corner radius 48, half its size, renders as a circle.
            // ShadowDepth 0 spreads the drop shadow evenly around it as a halo. The Viewbox scales
            // whatever BuildShieldGlyph returns for the Ok severity and the same green so that it
            // fits 58 by 58.
            var shieldCircle = new Border
            {
                Width = 96,
                Height = 96,
                CornerRadius = new CornerRadius(48),
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 0, 0, 16),
                Background = glow,
                Effect = new System.Windows.Media.Effects.DropShadowEffect
                {
                    Color = greenColor,
                    BlurRadius = 22,
                    ShadowDepth = 0,
                    Opacity = 0.4,
                },
                Child = new Viewbox
                {
                    Width = 58, Height = 58,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    Child = BuildShieldGlyph(DiagHubv2.Models.ResultSeverity.Ok, greenColor),
                },
            };
            stack.Children.Add(shieldCircle);

            // Texte principal
            var body = TutoRichTextBlock(14);
            // The sentence is split into separate runs so that the state words can be bold. Each
            // ternary picks the French or English fragment, and the fragments depend on their own
            // leading and trailing spaces to join correctly.
            body.Inlines.Add(RunNormal(fr ? "Le bouclier " : "The shield "));
            body.Inlines.Add(RunBold("PROTECTION"));
            body.Inlines.Add(RunNormal(fr
                ? " en haut de l'écran vérifie en continu ton antivirus,Windows Defender ou un AV tiers (Norton, Bitdefender, etc.). Sa couleur change selon l'état : "
                : " at the top of the screen continuously checks your antivirus,Windows Defender or a third-party AV (Norton, Bitdefender, etc.). Its color reflects the state: "));
            // The colour words come in the order green, orange, red, each followed by its meaning
            // in normal weight; "orange" has no ternary because the word is the same in both
            // languages.
            body.Inlines.Add(RunBold(fr ? "vert" : "green"));
            body.Inlines.Add(RunNormal(fr ? " (protégé), " : " (protected), "));
            body.Inlines.Add(RunBold("orange"));
            body.Inlines.Add(RunNormal(fr ? " (à surveiller), " : " (watch out), "));
            body.Inlines.Add(RunBold(fr ? "rouge" : "red"));
            body.Inlines.Add(RunNormal(fr ? " (action requise,pulse pour attirer l'œil)." : " (action required,pulses to grab attention)."));
            stack.Children.Add(body);

            // Each TutoBullet call passes a short label and its description as two strings, both
            // picked by the same fr flag.
            stack.Children.Add(TutoBullet(fr ? "Clic sur le bouclier" : "Click the shield",
                fr ? ",ouvre le panneau Protection : état détaillé, signatures, dernière analyse, activité 30 j."
                   : ",opens the Protection panel: detailed status, signatures, last scan, 30-day activity."));
            stack.Children.Add(TutoBullet(fr ? "Bouton « Lancer une analyse rapide »" : "\"Run a quick scan\" button",
                fr ? ",déclenche un scan Defender (~2-5 min), suivi en direct avec barre de progression. Annulable à tout moment."
                   : ",triggers a Defender scan (~2-5 min), live progress bar. Cancel anytime."));
            stack.Children.Add(TutoBullet(fr ? "Activité 30 jours" : "30-day activity",
                fr ? ",chaque menace détectée listée avec un bouton 🔍 pour la rechercher sur Google et comprendre ce que c'est."
                   : ",every detected threat listed with a 🔍 button to Google it and understand what it is."));

            // The closing note goes through TutoPara with 13, against the 14 given to
            // TutoRichTextBlock for the main paragraphs in this file.
            stack.Children.Add(TutoPara(fr
                ? "DiagHub ne remplace pas ton antivirus,il lit son état et te permet de lancer une analyse rapide sans ouvrir Sécurité Windows."
                : "DiagHub doesn't replace your antivirus,it reads its state and lets you trigger a quick scan without opening Windows Security.", 13));
            return stack;
        }

        // 📊 Bouton Pré-achat
        private FrameworkElement BuildSlide_Prebuy(bool fr)
        {
            // Unlike the other two slides, this one holds a single rich paragraph and no bullets,
            // so the returned panel has exactly one child.
            var stack = new StackPanel();

            var intro = TutoRichTextBlock(14);
            intro.Inlines.Add(RunNormal(fr ? "Le bouton " : "The "));
            intro.Inlines.Add(RunBold("PERFORMANCE"));
            intro.Inlines.Add(RunNormal(fr
                ? " reconfigure le tableau de bord pour évaluer ce que ton PC peut vraiment faire. Pour chaque usage,"
                : " button reconfigures the dashboard to evaluate what your PC can really do. For each usage,"));
            // The four usage names form one bold run, so they are translated as a block rather
            // than word by word.
            intro.Inlines.Add(RunBold(fr ? "Bureautique, Multimédia, Gaming, Pro / création" : "Office, Media, Gaming, Pro / creative"));
            intro.Inlines.Add(RunNormal(fr ? ",DiagHub calcule un score et identifie les " : ",DiagHub calculates a score and identifies "));
            intro.Inlines.Add(RunBold(fr ? "points forts et les points faibles" : "strengths and weaknesses"));
            intro.Inlines.Add(RunNormal(fr
                ? " des composants. Utile avant un achat, pour comparer deux machines, ou simplement savoir si ton PC est taillé pour ce que tu lui demandes."
                : " across components. Useful before buying, to compare machines, or to know if your PC is built for what you need."));
            stack.Children.Add(intro);
            return stack;
        }

        // 🗂️ Bouton Visualiseur stockage
        private FrameworkElement BuildSlide_StorageVisualizer(bool fr)
        {
            // Same layout as the other slides, plus a nested grid that draws a connector tree
            // beside the three right-click actions.
            var stack = new StackPanel();

            var intro = TutoRichTextBlock(14);
            intro.Inlines.Add(RunNormal(fr ? "Le " : "The "));
            intro.Inlines.Add(RunBold(fr ? "Visualiseur de stockage" : "Storage Visualizer"));
            intro.Inlines.Add(RunNormal(fr
                ? " (icône ··· en haut à droite) affiche ton disque sous forme de carte visuelle : chaque dossier devient un rectangle dont la taille reflète l'espace qu'il occupe. Plus le rectangle est grand, plus le dossier est lourd."
                : " (··· icon top-right) shows your drive as a visual map: each folder becomes a rectangle whose size reflects the space it takes. The bigger the rectangle, the heavier the folder."));
            stack.Children.Add(intro);

            // These two bullets sit at the slide's normal indentation; the right-click one
            // introduces the indented sub-list built below.
            stack.Children.Add(TutoBullet(fr ? "Clic gauche sur un rectangle" : "Left-click a rectangle",
                fr ? ",zoomer dedans pour explorer son contenu." : ",zoom into it to explore its content."));
            stack.Children.Add(TutoBullet(fr ? "Clic droit sur un rectangle" : "Right-click a rectangle",
                fr ? ",ouvrir un menu d'actions :" : ",open an actions menu:"));

            // Alignement arbre/texte : 2 colonnes — l'arbre des connecteurs
            // dans une colonne FIXE de 20px (= marge gauche), les sous-items
            // dans la colonne Star (le reste).
            //
            //   ┌──────────────────────────────────────────────────┐
            //   │ Col 0 (absolue 20px)  |  Col 1 (Star, le reste) │
            //   │  ┃  ┣  ┗             |  Ouvrir dans l'Explorat.│
            //   │       (centré Y      |  Envoyer à la corbeille │
            //   │        de chaque item)|  Propriétés Windows     │
            //   └──────────────────────────────────────────────────┘

            var subGrid = new Grid
            {
                Margin = new Thickness(20, 4, 0, 8),
            };
            // Col 0 = 20px FIXE (correspond exactement à la marge gauche).
            subGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });
            // Col 1 = Star = tout le reste.
            subGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Arbre rendu en WPF Path (voir RebuildTreeBranch).
            // ClipToBounds=false pour permettre au Path de déborder.
            var treeHost = new Grid {
                ClipToBounds = false,
                IsHitTestVisible = false,  // les clics passent au travers
            };
            // treeHost fills column 0 and shares the grid's single row with subStack, so both
            // start at the same top. RebuildTreeBranch depends on this to reuse Y values measured
            // inside subStack as Y values inside treeHost.
            Grid.SetColumn(treeHost, 0);
            subGrid.Children.Add(treeHost);

            var subStack = new StackPanel();
            Grid.SetColumn(subStack, 1);
            subGrid.Children.Add(subStack);

            // Three sub-items; their count and heights drive the connector geometry, so adding or
            // removing one here changes the drawn tree without further edits.
            subStack.Children.Add(TutoBullet(fr ? "Ouvrir dans l'Explorateur" : "Open in Explorer",
                fr ? ",voir où le dossier se trouve sur ton PC" : ",see where the folder lives on your PC"));
            subStack.Children.Add(TutoBullet(fr ? "Envoyer à la corbeille" : "Send to Recycle Bin",
                fr ? ",supprimer (récupérable depuis la Corbeille Windows)" : ",delete (recoverable from Windows Recycle Bin)"));
            subStack.Children.Add(TutoBullet(fr ? "Propriétés Windows" : "Windows Properties",
                fr ? ",informations détaillées du système" : ",detailed system info"));

            // Item positions only exist after layout, and LayoutUpdated is raised after layout
            // passes anywhere in the tree, so the connectors follow any change in bullet heights
            // from wrapping or window width. The lambda captures this slide's treeHost and
            // subStack, so each built slide redraws its own pair.
            subStack.LayoutUpdated += (s, args) => RebuildTreeBranch(treeHost, subStack);

            stack.Children.Add(subGrid);

            // The closing note uses the same TutoPara value as the protection slide.
            stack.Children.Add(TutoPara(fr
                ? "En bas du visualiseur, des actions globales : vider les fichiers temporaires, vider la corbeille, relancer l'analyse."
                : "At the bottom: global actions,clear temp files, empty recycle bin, rescan.", 13));
            return stack;
        }

        // Recalcule l'arbre des connecteurs ╷┣┗ entre la colonne d'arbre
        // (hôte Col 0) et les items (StackPanel Col 1), rendu en WPF Path.
        private void RebuildTreeBranch(Grid host, StackPanel itemsStack)
        {
            try
            {
                // With no items there is nothing to connect, so treeHost is left untouched.
                if (itemsStack == null || itemsStack.Children.Count == 0) return;
                int n = itemsStack.Children.Count;
                var ys = new double[n];
                for (int i = 0; i < n; i++)
                {
                    // If any item is not a FrameworkElement or has not been measured yet
                    // (ActualHeight 0), the whole rebuild is skipped and the previous path stays;
                    // a later layout pass retries.
                    var fe = itemsStack.Children[i] as FrameworkElement;
                    if (fe == null || fe.ActualHeight <= 0) return;
                    // TranslatePoint gives each item's top relative to the StackPanel, and adding
                    // half its height yields the vertical center where a branch meets it. For
                    // example, three items 24 tall stacked with no gaps give centers 12, 36 and
                    // 60.
                    var p = fe.TranslatePoint(new Point(0, 0), itemsStack);
                    ys[i] = p.Y + fe.ActualHeight / 2.0;
                }

                // x and xr are offsets inside the 20-wide column 0, so branches stop 2 short of
                // the column's right edge; r sets how far above the last center the trunk starts
                // to curve.
                double x  = 1;     // côté gauche de la colonne d'arbre (marge arrondie)
                double xr = 18;    // côté droit (= padding-left du texte des sub-items)
                double r  = 6;     // rayon des coins courbes
                // Only the last item gets the rounded corner, because it closes the trunk.
                double yLast = ys[n - 1];

                // Tronc vertical + coin arrondi vers le dernier item, puis une
                // branche horizontale par item intermédiaire.
                var sb = new System.Text.StringBuilder();
                // The string uses the WPF path mini-language: move to the top of the column, draw
                // the trunk down to r above the last center, arc with radius r onto the
                // horizontal, then run to xr. Every number goes through InvariantCulture because a
                // French culture would write 1,5 and Geometry.Parse would read that comma as a
                // coordinate separator. With centers 12, 36, 60 this gives M 1,0 L 1,54 A 6,6 0 0
                // 0 7,60 L 18,60.
                sb.Append("M ").Append(x.ToString(System.Globalization.CultureInfo.InvariantCulture))
                  .Append(",0 ")
                  .Append("L ").Append(x.ToString(System.Globalization.CultureInfo.InvariantCulture))
                  .Append(",").Append((yLast - r).ToString(System.Globalization.CultureInfo.InvariantCulture)).Append(" ")
                  .Append("A ").Append(r.ToString(System.Globalization.CultureInfo.InvariantCulture))
                  .Append(",").Append(r.ToString(System.Globalization.CultureInfo.InvariantCulture))
                  .Append(" 0 0 0 ").Append(((x + r).ToString(System.Globalization.CultureInfo.InvariantCulture)))
                  .Append(",").Append(yLast.ToString(System.Globalization.CultureInfo.InvariantCulture)).Append(" ")
                  .Append("L ").Append(xr.ToString(System.Globalization.CultureInfo.InvariantCulture))
                  .Append(",").Append(yLast.ToString(System.Globalization.CultureInfo.InvariantCulture));
                // Each item except the last adds its own subpath from the trunk at its center
                // straight across to xr; the example above appends M 1,12 L 18,12 M 1,36 L 18,36.
                // The trunk starts at Y 0, so the tree reaches the top of the grid.
                for (int i = 0; i < n - 1; i++)
                {
                    sb.Append(" M ").Append(x.ToString(System.Globalization.CultureInfo.InvariantCulture))
                      .Append(",").Append(ys[i].ToString(System.Globalization.CultureInfo.InvariantCulture))
                      .Append(" L ").Append(xr.ToString(System.Globalization.CultureInfo.InvariantCulture))
                      .Append(",").Append(ys[i].ToString(System.Globalization.CultureInfo.InvariantCulture));
                }

                // Clearing first replaces the earlier path, so repeated layout passes do not stack
                // copies of the tree.
                host.Children.Clear();
                // Cyan semi-transparent.
                var branchPath = new Path
                {
                    Stroke = new SolidColorBrush(Color.FromArgb(160, 34, 211, 238)),  // rgba(34,211,238,0.62)
                    StrokeThickness = 2.0,
                    StrokeStartLineCap = PenLineCap.Round,
                    StrokeEndLineCap = PenLineCap.Round,
                    StrokeLineJoin = PenLineJoin.Round,
                    Data = Geometry.Parse(sb.ToString()),
                    SnapsToDevicePixels = false,
                };
                host.Children.Add(branchPath);
            }
            catch { }
        }

        // ──────────────────────────────────────────────────────────────
        // Ligne en pointillé animés + halo pulsant du guide tutoriel.
        // ──────────────────────────────────────────────────────────────
        // Trace une ligne en pointillés cyan animés (qui "marchent" depuis
        // le modal TUTORIAL GUIDE → BtnMore) avec une courbe de Bézier
        // organique. Ajoute aussi un halo pulsant sous le bouton BtnMore
        // pour bien attirer l'œil. Tout est rendu en code.
        private void DrawGuideLineToBtnMore()
        {
            try
            {
                // ClearGuideLine runs before the layout checks, so it is called even when this
                // method ends up drawing nothing.
                ClearGuideLine();
                // ActualWidth stays 0 until an element has been laid out, and also while it is
                // collapsed, so in those states this method returns without drawing.
                if (BtnMore == null || BtnMore.ActualWidth <= 0) return;
                if (TutorialModal == null || TutorialModal.ActualWidth <= 0) return;

                // Position de BtnMore dans l'overlay du tutoriel
                var btnPt = BtnMore.TranslatePoint(new Point(0, 0), TutorialOverlay);
                // The target is the button's horizontal center, 4 below its bottom edge, so the
                // line ends just under the button instead of on it.
                var btn = new Point(btnPt.X + BtnMore.ActualWidth / 2, btnPt.Y + BtnMore.ActualHeight + 4);

                // Position du modal
                var modalPt = TutorialModal.TranslatePoint(new Point(0, 0), TutorialOverlay);
                // modalRight only serves to place the start point 60 left of the modal's right
                // edge, on its top edge.
                var modalRight = modalPt.X + TutorialModal.ActualWidth;
                var modalTop = modalPt.Y;

                // Point de départ : en haut à droite du modal.
                var lineStart = new Point(modalRight - 60, modalTop + 0);
                // Point de contrôle 1 : monte au-dessus du modal
                double dx = btn.X - lineStart.X;
                // Worked example: start (900, 400) and button point (1000, 40) give dx 100 and dy
                // -360, so ctrl1 is (915, 320), 80 above the start, and ctrl2 is (1030, 184). The
                // curve rises out of the modal and sweeps into the button from below and to its
                // right; Math.Abs keeps ctrl2 below the button whichever side the modal is on.
                double dy = btn.Y - lineStart.Y;
                var ctrl1 = new Point(lineStart.X + dx * 0.15, lineStart.Y - 80);
                // Point de contrôle 2 : descend légèrement vers le bouton
                var ctrl2 = new Point(btn.X + 30, btn.Y + Math.Abs(dy) * 0.4);

                // Courbe de Bézier cubique
                var fig = new PathFigure { StartPoint = lineStart };
                // The figure is a single cubic segment from lineStart to the button point, with
                // isStroked true so it is drawn.
                fig.Segments.Add(new BezierSegment(ctrl1, ctrl2, btn, isStroked: true));
                var geom = new PathGeometry();
                geom.Figures.Add(fig);

                // Path animé en pointillés cyan
                var pathShape = new Path
                {
                    Stroke = new SolidColorBrush(Color.FromArgb(220, 34, 211, 238)),  // cyan #22d3ee
                    StrokeThickness = 2.5,
                    StrokeStartLineCap = PenLineCap.Round,
                    StrokeEndLineCap = PenLineCap.Round,
                    StrokeDashArray = new DoubleCollection { 6, 4 },
                    Data = geom,
                    Effect = new System.Windows.Media.Effects.DropShadowEffect
                    {
                        Color = Color.FromRgb(34, 211, 238),
                        BlurRadius = 14,
                        ShadowDepth = 0,
                        Opacity = 0.9,
                    },
                    IsHitTestVisible = false,   // ne pas intercepter les clics
                };

                // Animation : StrokeDashOffsetProperty boucle de 10 à 0
                var animOffset = new DoubleAnimation(10, 0, new Duration(TimeSpan.FromMilliseconds(800)))
                {
                    // StrokeDashArray entries are multiples of StrokeThickness and the offset uses
                    // the same units. Animating it by exactly 10, one full 6-on, 4-off period,
                    // hides each jump from 0 back to 10, so the dashes appear to flow without a
                    // break.
                    RepeatBehavior = RepeatBehavior.Forever,
                };
                pathShape.BeginAnimation(Path.StrokeDashOffsetProperty, animOffset);

                // Animation d'opacité (effet glow pulsant)
                var animOpacity = new DoubleAnimation(0.55, 1.0, new Duration(TimeSpan.FromMilliseconds(900)))
                {
                    // AutoReverse makes each full cycle 1.8 seconds between 0.55 and full opacity;
                    // because this is the element's Opacity, the drop shadow pulses together with
                    // the stroke.
                    AutoReverse = true,
                    RepeatBehavior = RepeatBehavior.Forever,
                    EasingFunction = new SineEase { EasingMode = EasingMode.EaseInOut },
                };
                pathShape.BeginAnimation(Path.OpacityProperty, animOpacity);

                // Halo brillant sous BtnMore : un Ellipse cyan pulsant en opacity
                var halo = new Ellipse
                {
                    Width = 10, Height = 10,
                    Fill = new SolidColorBrush(Color.FromArgb(255, 34, 211, 238)),
                    Effect = new System.Windows.Media.Effects.DropShadowEffect
                    {
                        Color = Color.FromRgb(34, 211, 238),
                        BlurRadius = 18,
                        ShadowDepth = 0,
                        Opacity = 1.0,
                    },
                    IsHitTestVisible = false,
                };
                // Subtracting half of the 10 size centers the dot on the line's end point.
                Canvas.SetLeft(halo, btn.X - 5);
                Canvas.SetTop(halo, btn.Y - 5);
                var animHalo = new DoubleAnimation(0.6, 1.0, new Duration(TimeSpan.FromMilliseconds(700)))
                {
                    AutoReverse = true,
                    RepeatBehavior = RepeatBehavior.Forever,
                    EasingFunction = new SineEase { EasingMode = EasingMode.EaseInOut },
                };
                // Path.OpacityProperty is the inherited UIElement.OpacityProperty, so it applies
                // to the Ellipse as well. The halo's 700 ms half-cycle differs from the line's 900
                // ms, so the two pulses drift in and out of phase.
                halo.BeginAnimation(Path.OpacityProperty, animHalo);

                // The points were computed relative to TutorialOverlay, and the halo is placed
                // with Canvas attached properties, so TutorialGuideCanvas has to share
                // TutorialOverlay's origin for both to land on the button. The path is added
                // first, so the dot draws over the line's end.
                TutorialGuideCanvas.Children.Add(pathShape);
                TutorialGuideCanvas.Children.Add(halo);
            }
            catch { /* silencieux : cosmétique */ }
        }

        // Guide tuto vers BtnSignaler
        private void DrawGuideLineToBtnSignaler()
        {
            try
            {
                ClearGuideLine();
                if (BtnSignaler == null || BtnSignaler.ActualWidth <= 0) return;
                if (TutorialModal == null || TutorialModal.ActualWidth <= 0) return;

                var btnPt = BtnSignaler.TranslatePoint(new Point(0, 0), TutorialOverlay);
                // The end point here sits 5 below the button instead of 4.
                var btn = new Point(btnPt.X + BtnSignaler.ActualWidth / 2, btnPt.Y + BtnSignaler.ActualHeight + 5);

                var modalPt = TutorialModal.TranslatePoint(new Point(0, 0), TutorialOverlay);
                // Unlike the BtnMore guide, this one starts at the modal's top center rather than
                // 60 in from its right edge.
                var modalTopCenter = new Point(modalPt.X + TutorialModal.ActualWidth / 2, modalPt.Y);

                // Ligne partant du haut-centre du modal vers BtnSignaler
                // (courbe de Bézier)
                double dy = btn.Y - modalTopCenter.Y;
                // ctrl1 keeps the start's X and moves 35% of the way toward the button vertically,
                // so the curve leaves the modal straight along that axis; ctrl2 sits 20 right of
                // the button and below it by 20% of the distance. Example: start (600, 400) and
                // button (900, 40) give dy -360, ctrl1 (600, 274) and ctrl2 (920, 112).
                var ctrl1 = new Point(modalTopCenter.X, modalTopCenter.Y + dy * 0.35);
                var ctrl2 = new Point(btn.X + 20, btn.Y + Math.Abs(dy) * 0.2);

                var fig = new PathFigure { StartPoint = modalTopCenter };
                fig.Segments.Add(new BezierSegment(ctrl1, ctrl2, btn, isStroked: true));
                var geom = new PathGeometry();
                geom.Figures.Add(fig);

                // Same stroke, dash pattern, glow and hit-test settings as the BtnMore guide, so a
                // style change has to be repeated in all three guide methods.
                var pathShape = new Path
                {
                    Stroke = new SolidColorBrush(Color.FromArgb(220, 34, 211, 238)),
                    StrokeThickness = 2.5,
                    StrokeStartLineCap = PenLineCap.Round,
                    StrokeEndLineCap = PenLineCap.Round,
                    StrokeDashArray = new DoubleCollection { 6, 4 },
                    Data = geom,
                    Effect = new System.Windows.Media.Effects.DropShadowEffect
                    {
                        Color = Color.FromRgb(34, 211, 238),
                        BlurRadius = 14,
                        ShadowDepth = 0,
                        Opacity = 0.9,
                    },
                    IsHitTestVisible = false,
                };

                var animOffset = new DoubleAnimation(10, 0, new Duration(TimeSpan.FromMilliseconds(800)))
                { RepeatBehavior = RepeatBehavior.Forever };
                pathShape.BeginAnimation(Path.StrokeDashOffsetProperty, animOffset);

                var animOpacity = new DoubleAnimation(0.55, 1.0, new Duration(TimeSpan.FromMilliseconds(900)))
                {
                    AutoReverse = true,
                    RepeatBehavior = RepeatBehavior.Forever,
                    EasingFunction = new SineEase { EasingMode = EasingMode.EaseInOut },
                };
                pathShape.BeginAnimation(Path.OpacityProperty, animOpacity);

                var halo = new Ellipse
                {
                    Width = 10, Height = 10,
                    Fill = new SolidColorBrush(Color.FromArgb(255, 34, 211, 238)),
                    Effect = new System.Windows.Media.Effects.DropShadowEffect
                    {
                        Color = Color.FromRgb(34, 211, 238),
                        BlurRadius = 18,
                        ShadowDepth = 0,
                        Opacity = 1.0,
                    },
                    IsHitTestVisible = false,
                };
                Canvas.SetLeft(halo, btn.X - 5);
                Canvas.SetTop(halo, btn.Y - 5);
                var animHalo = new DoubleAnimation(0.6, 1.0, new Duration(TimeSpan.FromMilliseconds(700)))
                {
                    AutoReverse = true,
                    RepeatBehavior = RepeatBehavior.Forever,
                    EasingFunction = new SineEase { EasingMode = EasingMode.EaseInOut },
                };
                halo.BeginAnimation(Path.OpacityProperty, animHalo);

                // Path first, halo second, as in the BtnMore guide, so the dot is drawn above the
                // line.
                TutorialGuideCanvas.Children.Add(pathShape);
                TutorialGuideCanvas.Children.Add(halo);
            }
            catch { }
        }

        // Guide tuto vers BtnProtection
        private void DrawGuideLineToBtnProtection()
        {
            try
            {
                ClearGuideLine();
                if (BtnProtection == null || BtnProtection.ActualWidth <= 0) return;
                if (TutorialModal == null || TutorialModal.ActualWidth <= 0) return;

                var btnPt = BtnProtection.TranslatePoint(new Point(0, 0), TutorialOverlay);
                // Same 5 gap below the button as the BtnSignaler guide.
                var btn = new Point(btnPt.X + BtnProtection.ActualWidth / 2, btnPt.Y + BtnProtection.ActualHeight + 5);

                var modalPt = TutorialModal.TranslatePoint(new Point(0, 0), TutorialOverlay);
                var modalTopCenter = new Point(modalPt.X + TutorialModal.ActualWidth / 2, modalPt.Y);

                double dy = btn.Y - modalTopCenter.Y;
                var ctrl1 = new Point(modalTopCenter.X, modalTopCenter.Y + dy * 0.35);
                // ctrl2 is 20 to the left of the button, mirroring the BtnSignaler guide, so this
                // curve approaches its button from the other side.
                var ctrl2 = new Point(btn.X - 20, btn.Y + Math.Abs(dy) * 0.2);

                var fig = new PathFigure { StartPoint = modalTopCenter };
                fig.Segments.Add(new BezierSegment(ctrl1, ctrl2, btn, isStroked: true));
                var geom = new PathGeometry();
                geom.Figures.Add(fig);

                var pathShape = new Path
                {
                    Stroke = new SolidColorBrush(Color.FromArgb(220, 34, 211, 238)),
                    StrokeThickness = 2.5,
                    StrokeStartLineCap = PenLineCap.Round,
                    StrokeEndLineCap = PenLineCap.Round,
                    StrokeDashArray = new DoubleCollection { 6, 4 },
                    Data = geom,
                    Effect = new System.Windows.Media.Effects.DropShadowEffect
                    {
                        Color = Color.FromRgb(34, 211, 238),
                        BlurRadius = 14,
                        ShadowDepth = 0,
                        Opacity = 0.9,
                    },
                    IsHitTestVisible = false,
                };

                var animOffset = new DoubleAnimation(10, 0, new Duration(TimeSpan.FromMilliseconds(800)))
                { RepeatBehavior = RepeatBehavior.Forever };
                pathShape.BeginAnimation(Path.StrokeDashOffsetProperty, animOffset);

                var animOpacity = new DoubleAnimation(0.55, 1.0, new Duration(TimeSpan.FromMilliseconds(900)))
                {
                    AutoReverse = true,
                    RepeatBehavior = RepeatBehavior.Forever,
                    EasingFunction = new SineEase { EasingMode = EasingMode.EaseInOut },
                };
                pathShape.BeginAnimation(Path.OpacityProperty, animOpacity);

                var halo = new Ellipse
                {
                    Width = 10, Height = 10,
                    Fill = new SolidColorBrush(Color.FromArgb(255, 34, 211, 238)),
                    Effect = new System.Windows.Media.Effects.DropShadowEffect
                    {
                        Color = Color.FromRgb(34, 211, 238),
                        BlurRadius = 18,
                        ShadowDepth = 0,
                        Opacity = 1.0,
                    },
                    IsHitTestVisible = false,
                };
                Canvas.SetLeft(halo, btn.X - 5);
                Canvas.SetTop(halo, btn.Y - 5);
                // The halo animation is passed inline here but uses the same 0.6 to 1.0, 700 ms
                // settings as the other two guides.
                halo.BeginAnimation(Path.OpacityProperty,
                    new DoubleAnimation(0.6, 1.0, new Duration(TimeSpan.FromMilliseconds(700)))
                    {
                        AutoReverse = true,
                        RepeatBehavior = RepeatBehavior.Forever,
                        EasingFunction = new SineEase { EasingMode = EasingMode.EaseInOut },
                    });

                TutorialGuideCanvas.Children.Add(pathShape);
                TutorialGuideCanvas.Children.Add(halo);
            }
            catch { }
        }

        // Pulse du label Pré-achat
        private void StartPrebuyLabelPulse()
        {
            try
            {
                // Without the label there is nothing to animate.
                if (BtnModePrebuyLabel == null) return;
                // The original brush is captured only once; otherwise a second Start before Stop
                // would save the cyan pulse brush from the first call, and Stop could no longer
                // restore the real color.
                if (_prebuyLabelOriginalBrush == null)
                    _prebuyLabelOriginalBrush = BtnModePrebuyLabel.Foreground;
                // Cyan vif au lieu du gris pour bien attirer
                var pulseBrush = new SolidColorBrush(Color.FromRgb(34, 211, 238));
                // A fresh brush is created on every call and its own Opacity is animated, so only
                // the text color fades rather than the whole element, and the brush that was
                // replaced is not animated.
                BtnModePrebuyLabel.Foreground = pulseBrush;
                var anim = new DoubleAnimation(0.55, 1.0, new Duration(TimeSpan.FromMilliseconds(800)))
                {
                    AutoReverse = true,
                    RepeatBehavior = RepeatBehavior.Forever,
                    EasingFunction = new SineEase { EasingMode = EasingMode.EaseInOut },
                };
                // The animation runs until StopPrebuyLabelPulse passes null for this property on
                // the current foreground brush.
                pulseBrush.BeginAnimation(Brush.OpacityProperty, anim);
            }
            catch { }
        }
        private void StopPrebuyLabelPulse()
        {
            try
            {
                if (BtnModePrebuyLabel == null) return;
                // Stopper l'animation et restaurer la couleur d'origine
                if (BtnModePrebuyLabel.Foreground is SolidColorBrush sb)
                    sb.BeginAnimation(Brush.OpacityProperty, null);
                // Passing null to BeginAnimation above removes the running animation from the
                // current brush. The saved brush is put back but the field keeps it, so later
                // Start calls reuse the same original; if Start never ran, the field is null and
                // the label keeps its current brush.
                if (_prebuyLabelOriginalBrush != null)
                    BtnModePrebuyLabel.Foreground = _prebuyLabelOriginalBrush;
            }
            catch { }
        }

    }
}
