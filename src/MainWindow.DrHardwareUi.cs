/*
 * Builds the WPF visuals for a hardware report: a four-axis radar of usage scores, a bottom
 * section with usage strengths and weaknesses beside a bottleneck and market-price summary, small
 * layout helpers, and a looping wobble for a star icon. The four usage scores (office, media,
 * gaming, pro) go into both BuildRadar and BuildBottomSection. BuildBottomSection passes the same
 * scores to BuildUsageProfile and passes the benchmark and global score to
 * BuildBottleneckAndPrice. GetUsageGrade and GetUsageGradeColor turn a score into grade text and a
 * colour, which sets the look of the radar and the bottleneck wording. The builders share no state
 * and can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using DiagHubv2.Services;

namespace DiagHubv2
{
    public partial class MainWindow
    {
        // ==================================================================
        // RADAR 500×420
        // ==================================================================
        private UIElement BuildRadar(int sOff, int sMed, int sGam, int sPro)
        {
            // The canvas is fixed at 500×420 and every shape is placed in absolute pixels around
            // the centre (250,210), where a full axis length of 150 px stands for a score of 100.
            var c = new Canvas { Width = 500, Height = 420 };

            // Polygones concentriques
            for (int i = 1; i <= 4; i++)
            {
                // Ring radius grows in quarters of 150: i=1 gives 37.5, i=2 gives 75, i=3 gives
                // 112.5 and i=4 gives the 150 outer ring. Each ring is a diamond whose four
                // corners sit on the axes.
                double r  = 150.0 * i / 4;
                bool   ext = i == 4;
                var poly = new Polygon
                {
                    Points = new PointCollection
                    {
                        new Point(250,      210 - r),
                        new Point(250 + r,  210),
                        new Point(250,      210 + r),
                        new Point(250 - r,  210),
                    },
                    Fill            = Brushes.Transparent,
                    Stroke          = new SolidColorBrush(Color.FromArgb((byte)(ext ? 42 : 20), 34, 211, 238)),
                    StrokeThickness = ext ? 1.2 : 0.7,
                };
                // Only the three inner rings are dashed, and they use a fainter stroke, so the
                // solid outer ring marks the 100% edge.
                if (!ext) poly.StrokeDashArray = new DoubleCollection { 3, 4 };
                c.Children.Add(poly);

                // Percent labels go only on the inner rings (25%, 50%, 75%). Each one sits 5 px
                // right of the vertical axis and 7 px above its ring's top corner, so for i=2 its
                // top is at 210-75-7 = 128.
                if (!ext)
                {
                    var lbl = new TextBlock
                    {
                        Text       = (i * 25) + "%",
                        FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                        FontSize   = 9,
                        Foreground = new SolidColorBrush(Color.FromArgb(50, 150, 200, 215)),
                    };
                    Canvas.SetLeft(lbl, 255);
                    Canvas.SetTop(lbl, 210 - r - 7);
                    c.Children.Add(lbl);
                }
            }

            // Axes
            foreach (var (lx, ly) in new[] {
                (250.0, 60.0), (400.0, 210.0), (250.0, 360.0), (100.0, 210.0) })
            {
                // The four axes run from the centre to the outer ring's corners, each 150 px long,
                // in the same top/right/bottom/left order as the scores.
                c.Children.Add(new Line
                {
                    X1 = 250, Y1 = 210, X2 = lx, Y2 = ly,
                    Stroke          = new SolidColorBrush(Color.FromArgb(22, 34, 211, 238)),
                    StrokeThickness = 1,
                });
            }

            // Zone polygone
            double top    = 150.0 * sOff / 100;
            // Each score maps linearly onto its own axis, so a gaming score of 60 gives bottom =
            // 90 and the lower corner lands at (250, 300).
            double right  = 150.0 * sMed / 100;
            double bottom = 150.0 * sGam / 100;
            double left   = 150.0 * sPro / 100;
            // The zone colour comes from the integer mean of the four scores, which truncates:
            // 70+81+55+62 = 268 gives 67.
            var gc = GetUsageGradeColor((sOff + sMed + sGam + sPro) / 4);
            // The fill uses alpha 55 so the grid stays visible underneath, while the near-opaque
            // stroke and an unoffset shadow give the outline its glow.
            var zone = new Polygon
            {
                Points = new PointCollection
                {
                    new Point(250,         210 - top),
                    new Point(250 + right, 210),
                    new Point(250,         210 + bottom),
                    new Point(250 - left,  210),
                },
                Fill   = new SolidColorBrush(Color.FromArgb(55,  gc.R, gc.G, gc.B)),
                Stroke = new SolidColorBrush(Color.FromArgb(215, gc.R, gc.G, gc.B)),
                StrokeThickness = 2.5,
                Effect = new DropShadowEffect { Color = gc, BlurRadius = 18, ShadowDepth = 0, Opacity = 0.6 },
            };
            c.Children.Add(zone);

            // 4 vertex dots + grade labels
            var vertices = new[]
            {
                (x: 250.0,          y: 210 - top,    score: sOff, face: "top"),
                (x: 250.0 + right,  y: 210.0,         score: sMed, face: "right"),
                (x: 250.0,          y: 210 + bottom,  score: sGam, face: "bottom"),
                (x: 250.0 - left,   y: 210.0,         score: sPro, face: "left"),
            };
            // Each vertex gets its own colour from its own score, so one corner can differ from
            // the zone's average colour.
            foreach (var (vx, vy, score, face) in vertices)
            {
                var vc = GetUsageGradeColor(score);
                var dot = new Ellipse
                {
                    Width = 11, Height = 11,
                    Fill  = new SolidColorBrush(vc),
                    Effect = new DropShadowEffect { Color = vc, BlurRadius = 10, ShadowDepth = 0, Opacity = 1 },
                };
                // Subtracting half of the 11 px size centres the dot on the vertex, since
                // Canvas.SetLeft/SetTop position the top-left corner.
                Canvas.SetLeft(dot, vx - 5.5);
                Canvas.SetTop(dot,  vy - 5.5);
                c.Children.Add(dot);

                // Grade letter + number showing prebuy score
                var gradeLabelStack = new StackPanel();
                gradeLabelStack.Children.Add(new TextBlock
                {
                    Text       = GetUsageGrade(score),
                    FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                    FontSize   = 13,
                    FontWeight = FontWeights.Bold,
                    Foreground = new SolidColorBrush(Color.FromArgb(215, vc.R, vc.G, vc.B)),
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Effect     = new DropShadowEffect { Color = vc, BlurRadius = 8, ShadowDepth = 0, Opacity = 0.7 },
                });
                gradeLabelStack.Children.Add(new TextBlock
                {
                    Text       = score.ToString(),
                    FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                    FontSize   = 11,
                    Foreground = new SolidColorBrush(Color.FromArgb(140, vc.R, vc.G, vc.B)),
                });

                // offset labels so they don't clip the canvas
                double labelX = vx, labelY = vy;
                // Each face moves its label away from the shape in a fixed way, so a top vertex at
                // (250,90) puts its label at (260,60). All four face strings are covered, so the
                // default vertex position is never used.
                switch (face)
                {
                    case "top":    labelX = vx + 10; labelY = vy - 30; break;
                    case "right":  labelX = vx + 13; labelY = vy - 11; break;
                    case "bottom": labelX = vx + 10; labelY = vy + 8;  break;
                    case "left":   labelX = vx - 32; labelY = vy - 11; break;
                }
                Canvas.SetLeft(gradeLabelStack, labelX);
                Canvas.SetTop(gradeLabelStack, labelY);
                c.Children.Add(gradeLabelStack);
            }

            // Vertex category labels (outside)
            var catLabels = new[]
            {
                (text: "BUREAUTIQUE", lx: 192.0, ty: 30.0),
                (text: "MÉDIA",       lx: 414.0, ty: 201.0),
                (text: "GAMING",      lx: 214.0, ty: 376.0),
                (text: "PRO",         lx: 42.0,  ty: 201.0),
            };
            // Category names sit at fixed spots just outside the outer ring. Their order matches
            // the sOff, sMed, sGam, sPro axes, so reordering one list without the other would
            // mislabel the radar.
            foreach (var (text, lx, ty) in catLabels)
            {
                var tb = new TextBlock
                {
                    Text       = text,
                    FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                    FontSize   = 12,
                    FontWeight = FontWeights.Medium,
                    Foreground = new SolidColorBrush(Color.FromArgb(155, 197, 242, 251)),
                };
                Canvas.SetLeft(tb, lx);
                Canvas.SetTop(tb,  ty);
                c.Children.Add(tb);
            }
            // Wrapping the fixed-size canvas in a centred Border lets it stay centred when its
            // container is wider than 500 px.
            return new Border { HorizontalAlignment = HorizontalAlignment.Center, Child = c };
        }

        // ==================================================================
        // BAS : USAGES (60%) + BOTTLENECK/PRIX (40%)
        // ==================================================================
        private UIElement BuildBottomSection(PrebuyScores bench, int sOff, int sMed, int sGam, int sPro, int sGlob)
        {
            // The 60/40 star columns share the width left after a fixed 28 px gutter. Column 1 is
            // never filled and only serves as spacing.
            var grid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(60, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(28) },
                    new ColumnDefinition { Width = new GridLength(40, GridUnitType.Star)  },
                },
            };

            // The usage list reads only the four category scores.
            var left = BuildUsageProfile(sOff, sMed, sGam, sPro);
            Grid.SetColumn(left, 0);
            grid.Children.Add(left);

            // The right column needs the raw benchmark for the bottleneck and only the global
            // score for the price bands.
            var right = BuildBottleneckAndPrice(bench, sGlob);
            Grid.SetColumn(right, 2);
            grid.Children.Add(right);

            return grid;
        }

        private static UIElement BuildUsageProfile(int sOff, int sMed, int sGam, int sPro)
        {
            // Each category adds at most one strength line, because the tiers are else-if chains.
            // Pro has a single tier at 75.
            var forces = new List<(bool good, string t, string d)>();
            if (sOff >= 72) forces.Add((true, "BUREAUTIQUE AVANCÉE", "Multitâche, Office, visio : sans accroc"));
            else if (sOff >= 52) forces.Add((true, "BUREAUTIQUE STANDARD", "Usage quotidien fluide pour les tâches courantes"));
            if (sMed >= 80) forces.Add((true, "PRODUCTION CRÉATIVE", "Montage vidéo, photo, design graphique"));
            else if (sMed >= 60) forces.Add((true, "CRÉATION DE CONTENU", "Photo, retouche, vidéo légère"));
            if (sGam >= 80) forces.Add((true, "GAMING COMPÉTITIF", "Jeux AAA et esport en haute qualité"));
            else if (sGam >= 60) forces.Add((true, "GAMING CASUAL", "Jeux AA, esport, titres moins exigeants"));
            if (sPro >= 75) forces.Add((true, "APPLICATIONS PRO", "Compilation, virtualisation, calcul intensif"));

            // Weakness lines are added after all strength lines, so the positives always come
            // first in the panel.
            foreach (var (cat, name, desc) in new[] {
                (sOff, "MULTITÂCHE INTENSIF", "Lent avec beaucoup d'onglets et d'apps simultanées"),
                (sMed, "MONTAGE VIDÉO 4K", "Export et rendu trop lents pour un usage pro"),
                (sGam, "GAMING AAA RÉCENT", "Performances insuffisantes pour les jeux modernes"),
                (sPro, "WORKSTATION", "Insuffisant pour virtualisation ou compilation lourde") })
            {
                // A category is a weakness only below 45. A score of, say, 50 in office adds
                // nothing, since that is also below the 52 strength tier. If all scores fall in
                // these gaps, the panel is empty.
                if (cat < 45) forces.Add((false, name, desc));
            }

            var panel = new StackPanel();
            foreach (var (good, title, desc) in forces)
                panel.Children.Add(BuildUsageLine(good, title, desc));

            return panel;
        }

        private static UIElement BuildUsageLine(bool good, string title, string desc)
        {
            // Green with a check mark marks a strength and red with a cross marks a weakness. The
            // same colour drives the glyph and its glow.
            var col = good ? Color.FromRgb(52, 211, 153) : Color.FromRgb(239, 68, 68);
            var g = new Grid { Margin = new Thickness(0, 0, 0, 14) };
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(22) });
            // A fixed 22 px glyph column keeps every title aligned whatever width the glyph has.
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var tick = new TextBlock
            {
                Text       = good ? "✓" : "✗",
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize   = 14,
                FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(col),
                Effect     = new DropShadowEffect { Color = col, BlurRadius = 8, ShadowDepth = 0, Opacity = 0.7 },
                VerticalAlignment = VerticalAlignment.Top,
                Margin     = new Thickness(0, 1, 0, 0),
            };
            Grid.SetColumn(tick, 0);
            g.Children.Add(tick);

            var content = new StackPanel();
            Grid.SetColumn(content, 1);
            content.Children.Add(new TextBlock
            {
                Text       = title,
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize   = 13,
                FontWeight = FontWeights.SemiBold,
                Foreground = new SolidColorBrush(Color.FromArgb(215, 197, 242, 251)),
            });
            // Only the description wraps. Titles are short fixed strings.
            content.Children.Add(new TextBlock
            {
                Text       = desc,
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize   = 12,
                Foreground = new SolidColorBrush(Color.FromArgb(120, 150, 200, 215)),
                TextWrapping = TextWrapping.Wrap,
                Margin     = new Thickness(0, 2, 0, 0),
            });
            g.Children.Add(content);
            return g;
        }

        private UIElement BuildBottleneckAndPrice(PrebuyScores bench, int globalScore)
        {
            var stack = new StackPanel();

            // Compute real bottleneck
            var (bnName, bnScore, bnImpact) = FindBottleneck(bench);
            // Both grade texts come from the same grading function, so the message reads as a move
            // from one grade to another.
            var tier        = GetUsageGrade(bnScore);
            // The upgrade projection adds 32 points capped at 100: a bottleneck at 50 is shown as
            // moving to the grade of 82, and one at 80 moves to the grade of 100.
            var upgradeTier = GetUsageGrade(Math.Min(100, bnScore + 32));

            // BOTTLENECK block
            var bn = BuildInfoBlock(
                icon:  "↑",
                color: Color.FromRgb(251, 191, 36),
                title: "GOULOT D'ÉTRANGLEMENT",
                body:  $"{bnName}  ({tier} · {bnScore}/100)\nLe levier le plus rentable sur ce PC.\nImpact direct : {bnImpact}  {tier} → {upgradeTier}");
            stack.Children.Add(bn);
            stack.Children.Add(Spacer(20));

            // PRICE block
            var (usedMin, usedMax, newMin, newMax) = EstimateMarketPrice(globalScore);
            // The suggested bargaining ceiling is 87% of the top used price, truncated: a usedMax
            // of 700 gives 609.
            int maxBargain = (int)(usedMax * 0.87);
            var price = BuildInfoBlock(
                icon:  "◈",
                color: Color.FromRgb(192, 86, 255),
                title: "VALEUR MARCHÉ",
                body:  $"{usedMin} - {usedMax} €  d'occasion\n{newMin} - {newMax} €  neuf équivalent\nAu-delà de {maxBargain} € sans garantie : négocie");
            stack.Children.Add(price);

            return stack;
        }

        private static UIElement BuildInfoBlock(string icon, Color color, string title, string body)
        {
            var border = new Border
            {
                BorderBrush     = new SolidColorBrush(Color.FromArgb(30, color.R, color.G, color.B)),
                BorderThickness = new Thickness(0, 0, 0, 0),
                Padding         = new Thickness(0),
            };

            // The same 24 px icon column and text column layout is reused by both info blocks, so
            // they line up vertically.
            var g = new Grid();
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(24) });
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var iconBlock = new TextBlock
            {
                Text       = icon,
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize   = 17,
                FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(color),
                Effect     = new DropShadowEffect { Color = color, BlurRadius = 10, ShadowDepth = 0, Opacity = 0.7 },
                VerticalAlignment = VerticalAlignment.Top,
                Margin     = new Thickness(0, 1, 0, 0),
            };
            Grid.SetColumn(iconBlock, 0);
            g.Children.Add(iconBlock);

            var content = new StackPanel();
            Grid.SetColumn(content, 1);
            content.Children.Add(new TextBlock
            {
                Text       = title,
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize   = 10,
                FontWeight = FontWeights.SemiBold,
                Foreground = new SolidColorBrush(Color.FromArgb(160, 150, 200, 215)),
                Margin     = new Thickness(0, 0, 0, 5),
            });
            // A fixed LineHeight keeps the multi-line body (split with \n) evenly spaced whatever
            // its font metrics are.
            content.Children.Add(new TextBlock
            {
                Text       = body,
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize   = 13,
                Foreground = new SolidColorBrush(Color.FromArgb(205, 197, 242, 251)),
                TextWrapping = TextWrapping.Wrap,
                LineHeight = 21,
            });
            g.Children.Add(content);
            border.Child = g;
            return border;
        }

        /// <summary>
        /// Returns the component with the lowest percentage. Because the comparison is strict, ties
        /// keep the earlier candidate in CPU, RAM, GPU, storage order, so RAM 40 and GPU 40 name
        /// the RAM.
        /// </summary>
        private static (string name, int score, string impact) FindBottleneck(PrebuyScores bench)
        {
            var candidates = new[]
            {
                (name: "PROCESSEUR",   score: bench.CpuPct,     impact: "Pro / Workstation"),
                (name: "MÉMOIRE RAM",  score: bench.RamPct,     impact: "Pro / Bureautique"),
                (name: "CARTE GRAPHIQUE", score: bench.GpuPct,  impact: "Gaming / Média"),
                (name: "STOCKAGE",     score: bench.StoragePct, impact: "Bureautique / Média"),
            };
            var min = candidates[0];
            foreach (var c in candidates)
                if (c.score < min.score) min = c;
            return min;
        }

        /// <summary>
        /// Bands are tested from the highest down and the first match wins: a score of 75 fails 92
        /// and 82 and returns (700, 950, 1100, 1600). Anything below 34, including negative values,
        /// falls to the lowest band.
        /// </summary>
        private static (int usedMin, int usedMax, int newMin, int newMax) EstimateMarketPrice(int s)
        {
            if (s >= 92) return (1300, 1900, 2200, 3200);
            if (s >= 82) return (950,  1300, 1600, 2200);
            if (s >= 72) return (700,   950, 1100, 1600);
            if (s >= 62) return (500,   700,  800, 1100);
            if (s >= 48) return (350,   500,  550,  800);
            if (s >= 34) return (200,   350,  300,  550);
            return (80,    200,  150,  300);
        }

        // ==================================================================
        // HELPERS UI
        // ==================================================================
        private static UIElement HRule() => new Border
        {
            Height     = 1,
            Background = new SolidColorBrush(Color.FromArgb(28,  34, 211, 238)),
        };

        /// <summary>
        /// An empty Border of fixed height gives vertical space inside stack panels without needing
        /// margins.
        /// </summary>
        private static UIElement Spacer(double h) => new Border { Height = h };

        private void StartDashStarWobble()
        {
            // The rotate transform may be absent, so the method does nothing when it is null.
            if (DashStarRotate == null) return;
            var io = new SineEase { EasingMode = EasingMode.EaseInOut };
            // The cycle holds still for 2.6 s, then swings 17°, -15°, 11°, -7°, 4° and back to 0°
            // over about half a second. This gives a damped shake that repeats every 3.12 s.
            var anim = new DoubleAnimationUsingKeyFrames { RepeatBehavior = RepeatBehavior.Forever };
            // One SineEase instance is shared by every key frame, so each segment eases in and out
            // into its target angle.
            void K(double ms, double v)
            {
                anim.KeyFrames.Add(new EasingDoubleKeyFrame(v, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(ms)), io));
            }
            K(0.0, 0.0);
            K(2600.0, 0.0);
            K(2685.0, 17.0);
            K(2775.0, -15.0);
            K(2860.0, 11.0);
            K(2945.0, -7.0);
            K(3025.0, 4.0);
            K(3120.0, 0.0);
            // BeginAnimation replaces any animation already running on the angle, so calling this
            // again restarts the cycle and does not stack a second one.
            DashStarRotate.BeginAnimation(RotateTransform.AngleProperty, anim);
        }

        /// <summary>
        /// The click handler only opens the rating dialog and ignores the sender and event data.
        /// </summary>
        private void BtnRateStar_Click(object sender, RoutedEventArgs e)
        {
            ShowRateDiagHubDialog();
        }
    }
}
