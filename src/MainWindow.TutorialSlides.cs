/*
 * Builds the guided-tour visuals for the main window. Factory helpers create clickable button
 * borders, paragraph, bullet, badge and rich-text blocks, and the bodies of the tour slides,
 * choosing French or English from a bool flag. GetFullTourTitle and BuildFullTourBody map the same
 * slide index, 0 to 6, to a title pair and a body, and any other index gives empty titles and an
 * empty TextBlock. HighlightElement draws glowing, animated frames over target elements in
 * TutorialHighlightLayer, positioned in RootGrid coordinates. Every highlight call first runs
 * ClearHighlightLayer, which stops the running animations before removing the overlays.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Linq;
using System.Management;
using System;

namespace DiagHubv2
{
    public partial class MainWindow : Window, IComponentConnector
    {
        /// <summary>
        /// Returns a Border that acts as a button. ghost takes precedence over primary for
        /// background, border and text colour, so ghost=true with primary=true gives a transparent
        /// fill and faint border, but primary still makes the text SemiBold. The bottom margin of 6
        /// spaces buttons that are stacked vertically.
        /// </summary>
        Border BuildTutorialButton(string label, bool primary, Action onClick, bool ghost = false)
        {
            var b = new Border
            {
                Background = new SolidColorBrush(ghost ? Color.FromArgb(0, 0, 0, 0) : primary ? Color.FromArgb(50, 34, 211, 238) : Color.FromArgb(20, 34, 211, 238)),
                BorderBrush = new SolidColorBrush(ghost ? Color.FromArgb(60, 198, 230, 240) : Color.FromRgb(34, 211, 238)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(3),
                Padding = new Thickness(14, 9, 14, 9),
                Margin = new Thickness(0, 0, 0, 6),
                Cursor = Cursors.Hand
            };
            b.Child = new TextBlock
            {
                Text = label, FontFamily = new System.Windows.Media.FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"), FontSize = 11,
                FontWeight = primary ? FontWeights.SemiBold : FontWeights.Medium,
                Foreground = new SolidColorBrush(ghost ? Color.FromArgb(180, 198, 230, 240) : Color.FromRgb(34, 211, 238)), HorizontalAlignment = HorizontalAlignment.Center
            };
            // The click action runs on left-button release over the border. onClick is captured as
            // given, so a null action only fails when the button is clicked.
            b.MouseLeftButtonUp += (s, e) => onClick();
            return b;
        }
        /// <summary>
        /// For each usable target, adds two overlays to the highlight layer: a halo Border whose
        /// glow pulses, and a dashed Rectangle whose dashes travel around the frame. A null or
        /// empty target list only clears the layer. Any exception clears the layer again, so a
        /// half-drawn set of overlays is never left on screen.
        /// </summary>
        void HighlightElement(params FrameworkElement[] targets)
        {
            try
            {
                // Clearing first makes each call replace the previous highlights instead of adding
                // to them.
                ClearHighlightLayer();
                if (targets == null || targets.Length == 0) return;

                foreach (var target in targets)
                {
                    // Targets that have not been laid out yet or are collapsed report an
                    // ActualWidth or ActualHeight of 0, and they are skipped.
                    if (target == null || target.ActualWidth <= 0 || target.ActualHeight <= 0) continue;

                    // The overlay margins below are measured from this point. They therefore line
                    // up with the target only while the layer's origin coincides with RootGrid's.
                    // If TranslatePoint throws because the target has no shared ancestor, the
                    // catch block handles it.
                    var pos = target.TranslatePoint(new Point(0, 0), RootGrid);
                    var glowEffect = new DropShadowEffect { Color = Color.FromRgb(34, 211, 238), BlurRadius = 24, ShadowDepth = 0, Opacity = 0.8 };

                    // The halo is 12 px larger than the target and starts 6 px up and to the left,
                    // leaving a 6 px gap on every side. Math.Max keeps the margins non-negative. A
                    // target at x=2 therefore gets a margin of 0, and the frame shifts right
                    // instead of being clipped.
                    var halo = new Border
                    {
                        BorderBrush = new SolidColorBrush(Color.FromRgb(34, 211, 238)),
                        BorderThickness = new Thickness(3),
                        CornerRadius = new CornerRadius(12),
                        HorizontalAlignment = HorizontalAlignment.Left,
                        VerticalAlignment = VerticalAlignment.Top,
                        IsHitTestVisible = false,
                        Width = target.ActualWidth + 12,
                        Height = target.ActualHeight + 12,
                        Margin = new Thickness(Math.Max(0, pos.X - 6), Math.Max(0, pos.Y - 6), 0, 0),
                        Effect = glowEffect
                    };

                    // Opacity runs from 0.4 to 1.0 in 800 ms and back again, so one full pulse
                    // takes 1.6 s and repeats forever. The animation is attached to the effect,
                    // not to the Border, which is why the clear step stops it on the effect.
                    var pulseAnim = new DoubleAnimation(0.4, 1.0, new Duration(TimeSpan.FromMilliseconds(800)))
                    {
                        AutoReverse = true, RepeatBehavior = RepeatBehavior.Forever
                    };
                    glowEffect.BeginAnimation(DropShadowEffect.OpacityProperty, pulseAnim);

                    TutorialHighlightLayer.Children.Add(halo);

                    // WPF measures StrokeDashArray entries in multiples of StrokeThickness, and
                    // the stroke here is 3. Dividing by 3 therefore converts pixel lengths into
                    // those units. The result is one 64 px dash followed by a gap that fills the
                    // rest of the perimeter. For a 100x40 target: w=112, h=52, perim=328 px,
                    // dashOn=21.33 units (64 px), dashOff=88 units (264 px), and 64+264=328 px.
                    double w = target.ActualWidth + 12, h = target.ActualHeight + 12;
                    double perim = 2 * (w + h);
                    double dashLen = 64;
                    double dashOn = dashLen / 3;
                    // Math.Max keeps the gap positive when the perimeter is under 64 px. That
                    // happens only for very small targets; a 1x1 target gives perim=52 and a gap
                    // of 1 unit.
                    double dashOff = Math.Max(1, (perim - dashLen) / 3);

                    var rect = new Rectangle
                    {
                        Width = w, Height = h, RadiusX = 12, RadiusY = 12,
                        Stroke = new SolidColorBrush(Color.FromRgb(214, 248, 255)),
                        StrokeThickness = 3, StrokeDashCap = PenLineCap.Round,
                        StrokeDashArray = new DoubleCollection { dashOn, dashOff },
                        IsHitTestVisible = false,
                        HorizontalAlignment = HorizontalAlignment.Left,
                        VerticalAlignment = VerticalAlignment.Top,
                        Margin = new Thickness(Math.Max(0, pos.X - 6), Math.Max(0, pos.Y - 6), 0, 0),
                        Effect = new DropShadowEffect { Color = Color.FromRgb(34, 211, 238), BlurRadius = 14, ShadowDepth = 0, Opacity = 0.9 }
                    };

                    // Animating the offset from perim/3 units down to 0 moves the pattern by
                    // exactly one period, a whole perimeter. The loop therefore restarts without a
                    // visible jump, with one dash circling the frame every 2.2 s.
                    var run = new DoubleAnimation(perim / 3, 0, new Duration(TimeSpan.FromMilliseconds(2200)))
                    {
                        RepeatBehavior = RepeatBehavior.Forever
                    };
                    rect.BeginAnimation(Shape.StrokeDashOffsetProperty, run);

                    TutorialHighlightLayer.Children.Add(rect);
                }
            }
            catch
            {
                // Any failure while building overlays leaves the layer empty rather than partly
                // highlighted.
                ClearHighlightLayer();
            }
        }
        /// <summary>
        /// Detaches the animations that HighlightElement started, by calling BeginAnimation with
        /// null on the halo's DropShadowEffect opacity and on each Shape's dash offset, then
        /// removes all children. It returns quietly while the layer field is still null.
        /// </summary>
        void ClearHighlightLayer()
        {
            if (TutorialHighlightLayer == null) return;
            foreach (UIElement child in TutorialHighlightLayer.Children)
            {
                if (child is Border border && border.Effect is DropShadowEffect shadowEffect)
                    shadowEffect.BeginAnimation(DropShadowEffect.OpacityProperty, null);
                if (child is Shape shape)
                    shape.BeginAnimation(Shape.StrokeDashOffsetProperty, null);
            }
            TutorialHighlightLayer.Children.Clear();
        }
        /// <summary>
        /// Alias for ClearHighlightLayer.
        /// </summary>
        void HideHighlight() => ClearHighlightLayer();
        /// <summary>
        /// Compact variant of the button factory. Styles are chosen in precedence order: primary,
        /// then ghostEmphasis, then ghost, then the default tinted style. ghostEmphasis gives a
        /// transparent fill with full accent text and border. The left margin of 6 spaces buttons
        /// placed side by side, and the font size is 10 instead of 11.
        /// </summary>
        Border BuildSmallTutorialButton(string label, Action onClick, bool primary = false, bool ghost = false, bool ghostEmphasis = false)
        {
            Color bg, fg, border;
            if (primary) { bg = Color.FromArgb(50, 34, 211, 238); fg = Color.FromRgb(34, 211, 238); border = Color.FromRgb(34, 211, 238); }
            else if (ghostEmphasis) { bg = Color.FromArgb(0, 0, 0, 0); fg = Color.FromRgb(34, 211, 238); border = Color.FromRgb(34, 211, 238); }
            else if (ghost) { bg = Color.FromArgb(0, 0, 0, 0); fg = Color.FromArgb(200, 198, 230, 240); border = Color.FromArgb(60, 198, 230, 240); }
            else { bg = Color.FromArgb(20, 34, 211, 238); fg = Color.FromRgb(34, 211, 238); border = Color.FromRgb(34, 211, 238); }
            var b = new Border
            {
                Background = new SolidColorBrush(bg), BorderBrush = new SolidColorBrush(border),
                BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(3),
                Padding = new Thickness(12, 6, 12, 6), Margin = new Thickness(6, 0, 0, 0), Cursor = Cursors.Hand
            };
            b.Child = new TextBlock { Text = label, FontFamily = new System.Windows.Media.FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"), FontSize = 10, FontWeight = primary ? FontWeights.SemiBold : FontWeights.Medium, Foreground = new SolidColorBrush(fg) };
            // The action runs on left-button release over the border, the same wiring as
            // BuildTutorialButton.
            b.MouseLeftButtonUp += (s, e) => onClick();
            return b;
        }
        (string fr, string en) GetFullTourTitle(int index) => index switch
        {
            0 => ("Le tableau de bord", "The dashboard"), 1 => ("La sphère santé", "The health sphere"),
            2 => ("Les symptômes", "Symptoms"), 3 => ("Les outils avancés", "Advanced tools"),
            4 => ("La protection antivirus", "Antivirus protection"), 5 => ("Le mode Performance", "Performance mode"),
            6 => ("Ton avis compte", "Your feedback matters"), _ => ("", "")
        };
        /// <summary>
        /// Indexes here must match GetFullTourTitle, so adding or reordering a slide means editing
        /// both switches. Indexes outside 0 to 6 give an empty TextBlock.
        /// </summary>
        FrameworkElement BuildFullTourBody(int index, bool fr) => index switch
        {
            0 => BuildSlide_Dashboard(fr), 1 => BuildSlide_Sphere(fr),
            2 => BuildSlide_Symptoms(fr), 3 => BuildSlide_AdvancedTools(fr),
            4 => BuildSlide_Protection(fr), 5 => BuildSlide_Prebuy(fr),
            6 => BuildSlide_Feedback(fr), _ => new TextBlock()
        };
        /// <summary>
        /// Last slide. It stacks an intro paragraph, a tinted callout with a flag icon, an italic
        /// prompt and a centred feedback button.
        /// </summary>
        FrameworkElement BuildSlide_Feedback(bool fr)
        {
            var sp = new StackPanel { Children = { TutoPara(fr
                ? "Ce tuto t'a montré les fonctionnalités principales. Une fois que tu auras testé DiagHub, tes retours nous aideront vraiment à l'améliorer,je les lis tous personnellement."
                : "This tour showed you the main features. Once you've tested DiagHub, your feedback will genuinely help us improve it,I read every single one.") } };

            var highlight = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(25, 34, 211, 238)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(120, 34, 211, 238)),
                BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(5),
                Padding = new Thickness(14, 10, 14, 10), Margin = new Thickness(0, 12, 0, 12)
            };
            // An Auto column keeps the flag at its natural width, and a Star column gives the rest
            // of the width to the wrapping callout text.
            var hGrid = new Grid();
            hGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            hGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            var flag = new TextBlock
            {
                Text = "⚑", FontFamily = new System.Windows.Media.FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 15, Foreground = new SolidColorBrush(Color.FromRgb(34, 211, 238)),
                VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(0, 1, 10, 0)
            };
            // Top alignment and a 1 px top margin keep the flag level with the first line when the
            // text wraps.
            Grid.SetColumn(flag, 0); hGrid.Children.Add(flag);
            var htxt = new TextBlock
            {
                Text = fr
                    ? "Les retours sont vraiment très importants pour que je puisse améliorer le logiciel, merci de ton aide."
                    : "Feedback is genuinely very important so I can keep improving the software, thank you for your help.",
                FontFamily = new System.Windows.Media.FontFamily("pack://application:,,,/Fonts/#Inter Tight"), FontSize = 13,
                Foreground = new SolidColorBrush(Color.FromRgb(197, 242, 251)), TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(htxt, 1); hGrid.Children.Add(htxt);
            highlight.Child = hGrid;
            sp.Children.Add(highlight);

            sp.Children.Add(new TextBlock
            {
                Text = fr ? "Envie d'essayer ?" : "Want to try it?",
                FontFamily = new System.Windows.Media.FontFamily("pack://application:,,,/Fonts/#Inter Tight"), FontSize = 13,
                FontStyle = FontStyles.Italic, Foreground = new SolidColorBrush(Color.FromArgb(200, 197, 242, 251)),
                TextWrapping = TextWrapping.Wrap, TextAlignment = TextAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 0, 0, 8)
            });
            // The positional arguments false, false, true select the ghostEmphasis style. A click
            // first runs EndFullTour and then ShowFeedbackOverlay.
            var btn = BuildSmallTutorialButton(fr ? "⚑  FAIRE UN RETOUR" : "⚑  SEND FEEDBACK", () => { EndFullTour(); ShowFeedbackOverlay(); }, false, false, true);
            // Without this, the Border would stretch across the width of the vertical StackPanel,
            // because StackPanel children stretch horizontally by default.
            btn.HorizontalAlignment = HorizontalAlignment.Center;
            sp.Children.Add(btn);

            return sp;
        }
        /// <summary>
        /// Plain tour paragraph. The size defaults to 14, but LineHeight stays fixed at 22 for any
        /// size, and the 12 px bottom margin separates consecutive blocks.
        /// </summary>
        TextBlock TutoPara(string text, double size = 14) => new TextBlock
        {
            Text = text, FontFamily = new System.Windows.Media.FontFamily("pack://application:,,,/Fonts/#Inter Tight"), FontSize = size,
            Foreground = new SolidColorBrush(Color.FromArgb(230, 198, 230, 240)),
            TextWrapping = TextWrapping.Wrap, LineHeight = 22, Margin = new Thickness(0, 0, 0, 12)
        };
        /// <summary>
        /// Bullet row: the dot sits in an Auto column and the text in a Star column, so wrapped
        /// lines indent under the text instead of under the dot. boldPart and rest are two Runs in
        /// one wrapping TextBlock.
        /// </summary>
        FrameworkElement TutoBullet(string boldPart, string rest)
        {
            var g = new Grid { Margin = new Thickness(0, 0, 0, 6) };
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var tb = new TextBlock
            {
                Text = "•", FontFamily = new System.Windows.Media.FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"), FontSize = 13,
                Foreground = new SolidColorBrush(Color.FromRgb(34, 211, 238)),
                Margin = new Thickness(0, 0, 10, 0), VerticalAlignment = VerticalAlignment.Top
            };
            Grid.SetColumn(tb, 0); g.Children.Add(tb);

            var tbody = new TextBlock
            {
                FontFamily = new System.Windows.Media.FontFamily("pack://application:,,,/Fonts/#Inter Tight"), FontSize = 13,
                Foreground = new SolidColorBrush(Color.FromArgb(230, 198, 230, 240)),
                TextWrapping = TextWrapping.Wrap, LineHeight = 20
            };
            // Same weight and near-white colour as RunBold, so bold text looks the same in bullets
            // and in rich paragraphs.
            tbody.Inlines.Add(new Run(boldPart) { FontWeight = FontWeights.SemiBold, Foreground = new SolidColorBrush(Color.FromRgb(240, 252, 255)) });
            tbody.Inlines.Add(new Run(rest));
            Grid.SetColumn(tbody, 1); g.Children.Add(tbody);

            return g;
        }
        /// <summary>
        /// Horizontal row of a small coloured label chip followed by a description. The chip uses
        /// the given colour for its border and text, and the same RGB at alpha 50 for its fill.
        /// Green (74,222,128), for example, gets a fill of ARGB(50,74,222,128).
        /// </summary>
        FrameworkElement TutoColorBadge(string label, string desc, System.Windows.Media.Color color)
        {
            var sp = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 6) };
            var badge = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(50, color.R, color.G, color.B)),
                BorderBrush = new SolidColorBrush(color), BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(2), Padding = new Thickness(8, 2, 8, 2),
                Margin = new Thickness(0, 0, 10, 0), VerticalAlignment = VerticalAlignment.Center
            };
            badge.Child = new TextBlock
            {
                Text = label, FontFamily = new System.Windows.Media.FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 11, FontWeight = FontWeights.SemiBold, Foreground = new SolidColorBrush(color)
            };
            sp.Children.Add(badge);
            sp.Children.Add(new TextBlock
            {
                Text = desc, FontFamily = new System.Windows.Media.FontFamily("pack://application:,,,/Fonts/#Inter Tight"), FontSize = 13,
                Foreground = new SolidColorBrush(Color.FromArgb(230, 198, 230, 240)), VerticalAlignment = VerticalAlignment.Center
            });
            return sp;
        }
        /// <summary>
        /// Static Run helpers for building mixed-weight paragraphs inline.
        /// </summary>
        static Run RunNormal(string text) => new Run(text);
        static Run RunBold(string text) => new Run(text) { FontWeight = FontWeights.SemiBold, Foreground = new SolidColorBrush(Color.FromRgb(240, 252, 255)) };
        /// <summary>
        /// Empty block with the same styling as TutoPara. Callers fill its Inlines with RunNormal
        /// and RunBold.
        /// </summary>
        static TextBlock TutoRichTextBlock(double size = 14) => new TextBlock
        {
            FontFamily = new System.Windows.Media.FontFamily("pack://application:,,,/Fonts/#Inter Tight"), FontSize = size,
            Foreground = new SolidColorBrush(Color.FromArgb(230, 198, 230, 240)),
            TextWrapping = TextWrapping.Wrap, LineHeight = 22, Margin = new Thickness(0, 0, 0, 12)
        };

        /// <summary>
        /// Dashboard slide: a paragraph naming the indicators, a three-colour legend, a spacer and
        /// a click hint.
        /// </summary>
        FrameworkElement BuildSlide_Dashboard(bool fr)
        {
            var panel = new StackPanel();

            var para = TutoRichTextBlock();
            para.Inlines.Add(RunNormal(fr ? "Les " : "The "));
            para.Inlines.Add(RunBold(fr ? "8 indicateurs" : "8 indicators"));
            para.Inlines.Add(RunNormal(fr
                ? " autour de la sphère reflètent l'état réel de ton PC, composant par composant : "
                : " around the sphere reflect your PC's real state, component by component: "));
            string[] indTitles = fr
                ? new[] { "Stockage","Mémoire (RAM)","Processeur","GPU","Batterie","Température","Mises à jour","Démarrage" }
                : new[] { "Storage", "Memory (RAM)", "Processor", "GPU", "Battery", "Temperature", "Updates", "Startup" };
            // Joins the titles as "A, B, ..., G and H": commas up to index Length-3, the localized
            // "and" after index Length-2, nothing after the last, then a period. With the eight
            // titles, i=0..5 add ", ", i=6 adds " and " and i=7 adds nothing. A single title would
            // get no separator.
            for (int i = 0; i < indTitles.Length; i++)
            {
                para.Inlines.Add(RunBold(indTitles[i]));
                if (i < indTitles.Length - 2) para.Inlines.Add(RunNormal(", "));
                else if (i == indTitles.Length - 2) para.Inlines.Add(RunNormal(fr ? " et " : " and "));
            }
            para.Inlines.Add(RunNormal("."));
            panel.Children.Add(para);

            panel.Children.Add(new TextBlock
            {
                Text = fr ? "Code couleur :" : "Color code:",
                FontFamily = new System.Windows.Media.FontFamily("pack://application:,,,/Fonts/#Inter Tight"), FontSize = 13, FontWeight = FontWeights.SemiBold,
                Foreground = new SolidColorBrush(Color.FromRgb(240, 252, 255)), Margin = new Thickness(0, 0, 0, 8)
            });
            panel.Children.Add(TutoColorBadge(fr ? "Vert" : "Green", fr ? "tout va bien, rien à faire" : "all good, nothing to do", Color.FromRgb(74, 222, 128)));
            panel.Children.Add(TutoColorBadge(fr ? "Orange" : "Orange", fr ? "à surveiller, sans urgence" : "watch it, no rush", Color.FromRgb(245, 158, 11)));
            panel.Children.Add(TutoColorBadge(fr ? "Rouge" : "Red", fr ? "action recommandée" : "action recommended", Color.FromRgb(239, 68, 68)));

            // A Border of height 8 with no content, used only as vertical spacing.
            panel.Children.Add(new Border { Height = 8 });
            panel.Children.Add(TutoPara(fr
                ? "Clique sur un indicateur pour ouvrir le panneau détaillé avec son état précis et nos conseils."
                : "Click an indicator to open the detailed panel with its exact state and our recommendations.", 13));

            return panel;
        }

        /// <summary>
        /// Symptoms slide: an intro paragraph, six bullets and a closing paragraph with bold terms.
        /// </summary>
        FrameworkElement BuildSlide_Symptoms(bool fr)
        {
            var panel = new StackPanel();
            panel.Children.Add(TutoPara(fr
                ? "Si ton PC se comporte mal de façon concrète, six boutons situés en haut te permettent de partir du ressenti plutôt que des composants :"
                : "If your PC misbehaves in a concrete way, six buttons on top let you start from feeling rather than components:"));

            // Each rest string begins with a comma, so it reads as "Slow PC,reacts with delay"
            // directly after the bold label.
            panel.Children.Add(TutoBullet(fr ? "PC lent" : "Slow PC", fr ? ",il réagit avec du retard" : ",reacts with delay"));
            panel.Children.Add(TutoBullet(fr ? "PC chaud" : "Hot PC", fr ? ",il chauffe ou ventile fort" : ",heats up or fans run loud"));
            panel.Children.Add(TutoBullet(fr ? "Batterie courte" : "Short battery", fr ? ",l'autonomie te semble courte" : ",autonomy seems short"));
            panel.Children.Add(TutoBullet(fr ? "PC plante" : "PC crashes", fr ? ",il se fige ou redémarre seul" : ",freezes or reboots on its own"));
            panel.Children.Add(TutoBullet(fr ? "Démarre lent" : "Slow boot", fr ? ",il met longtemps à démarrer" : ",takes long to start up"));
            panel.Children.Add(TutoBullet(fr ? "PC bruyant" : "Noisy PC", fr ? ",il fait un bruit inhabituel" : ",unusual noise"));

            panel.Children.Add(new Border { Height = 8 });
            // Size 13 makes the closing text slightly smaller than the intro, which uses the
            // default of 14.
            var closing = TutoRichTextBlock(13);
            closing.Inlines.Add(RunNormal(fr ? "Sélectionne le symptôme qui colle, puis lance un " : "Select the symptom that fits, then run a "));
            closing.Inlines.Add(RunBold(fr ? "diagnostic ciblé" : "targeted diagnostic"));
            closing.Inlines.Add(RunNormal(". "));
            closing.Inlines.Add(RunBold("DiagHub"));
            closing.Inlines.Add(RunNormal(fr
                ? " croisera ton ressenti avec les vraies mesures pour identifier la cause probable et te proposer des actions concrètes."
                : " will cross-reference your feeling with real measurements to identify the likely cause and suggest concrete actions."));
            panel.Children.Add(closing);

            return panel;
        }

        /// <summary>
        /// Health-sphere slide: an intro, a "how to read it" heading, four score-band badges and a
        /// note on weighting.
        /// </summary>
        FrameworkElement BuildSlide_Sphere(bool fr)
        {
            var panel = new StackPanel();

            var intro = TutoRichTextBlock();
            intro.Inlines.Add(RunNormal(fr ? "Au centre du tableau de bord, la " : "At the center of the dashboard, the "));
            intro.Inlines.Add(RunBold(fr ? "sphère santé" : "health sphere"));
            intro.Inlines.Add(RunNormal(fr
                ? " synthétise l'état global de ton PC en un coup d'œil. Elle agrège les 8 indicateurs en un score unique entre 0 et 100."
                : " summarizes your PC's overall state at a glance. It aggregates the 8 indicators into a single score between 0 and 100."));
            panel.Children.Add(intro);

            panel.Children.Add(new TextBlock
            {
                Text = fr ? "Comment la lire :" : "How to read it:",
                FontFamily = new System.Windows.Media.FontFamily("pack://application:,,,/Fonts/#Inter Tight"), FontSize = 13, FontWeight = FontWeights.SemiBold,
                Foreground = new SolidColorBrush(Color.FromRgb(240, 252, 255)), Margin = new Thickness(0, 8, 0, 8)
            });
            // The bands are display text only. The first two share the green colour, and nothing
            // in this method computes or checks a score.
            panel.Children.Add(TutoColorBadge("90 - 100", fr ? "performant,tout est au vert" : "performant,everything is green", Color.FromRgb(74, 222, 128)));
            panel.Children.Add(TutoColorBadge("70 - 89", fr ? "bon état,quelques points à surveiller" : "good shape,a few items to watch", Color.FromRgb(74, 222, 128)));
            panel.Children.Add(TutoColorBadge("50 - 69", fr ? "à surveiller,un ou deux composants tirent le score vers le bas" : "watch out,one or two components drag the score down", Color.FromRgb(245, 158, 11)));
            panel.Children.Add(TutoColorBadge("< 50", fr ? "action recommandée,un composant critique nécessite ton attention" : "action recommended,a critical component needs your attention", Color.FromRgb(239, 68, 68)));

            // Same 8 px spacer as the dashboard slide, placed before the closing note.
            panel.Children.Add(new Border { Height = 8 });
            panel.Children.Add(TutoPara(fr
                ? "Le score n'est pas une moyenne : un composant en mauvais état pèse plus lourd qu'un composant légèrement dégradé. C'est volontaire,un seul élément critique peut justifier une action immédiate."
                : "The score isn't an average: a component in bad shape weighs more than a slightly degraded one. That's intentional,a single critical element can justify immediate action.", 13));

            return panel;
        }
    }
}
