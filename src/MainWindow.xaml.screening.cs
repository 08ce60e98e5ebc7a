/*
 * Builds the usage-verdict overlay for one usage key, in French or English, and scores each
 * hardware domain against what that usage needs. BuildUsageVerdictContent computes the benchmark
 * scores once from the system info. It then stacks a header, an optional grade gem with its tier
 * label and intro, and one score row per component from GetUsageComponents, followed by optional
 * explanation and advice sections and a hidden prose view. One button switches between the score
 * view and the prose view, which share a single grid cell. GetUsageComponents turns raw
 * percentages into per-usage satisfaction values, and Sat applies the same capped ratio on its
 * own.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using DiagHubv2.Models;
using DiagHubv2.Services;

namespace DiagHubv2
{
    // Panneau "verdict d'usage" (BuildUsageVerdictContent + Sat + GetUsageComponents).
    public partial class MainWindow
    {
        // Construit le contenu de l'overlay "verdict d'usage" (toutes données déjà chargées).
        private UIElement BuildUsageVerdictContent(string usageKey, bool fr)
        {
            // Benchmark scores are computed once here and shared by the usage score, gem, intro,
            // component rows, explanation block and pro activity rows. A null _sysInfo falls back
            // to a fresh SystemInfo rather than skipping the panel.
            var bench = BenchmarkService.Compute(_sysInfo ?? new SystemInfo());
            string usageLabel = GetUsageLabel(usageKey, fr);
            // usageScore gates the whole gem section below: a score of 0 or less shows no gem, no
            // tier label and no intro sentence.
            int usageScore = ComputeUsageScore(usageKey, bench);

            var monoFont = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono");
            var interFont = new FontFamily("pack://application:,,,/Fonts/#Inter Tight");

            var stack = new StackPanel();

            // Header : title + close
            var hdr = new Grid { Margin = new Thickness(0, 0, 0, 14) };
            // Column 0 takes all the width left over and column 1 sizes to the close glyph. The
            // title is therefore centred in the space left of the close button, not across the
            // full header.
            hdr.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            hdr.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            hdr.Children.Add(new TextBlock
            {
                Text = usageLabel,
                FontFamily = monoFont, FontSize = 18, FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(Color.FromArgb(255, 34, 211, 238)),
                HorizontalAlignment = HorizontalAlignment.Center,
                TextAlignment = TextAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            });
            var closeBtn = new TextBlock
            {
                Text = "✕",
                FontFamily = monoFont, FontSize = 13,
                Foreground = new SolidColorBrush(Color.FromArgb(110, 197, 242, 251)),
                Cursor = Cursors.Hand,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Right,
            };
            // Marking the event handled stops the click from routing on to ancestor elements once
            // the verdict has been hidden.
            closeBtn.MouseLeftButtonUp += (_, e) => { e.Handled = true; HideUsageVerdict(); };
            // Hover raises only the alpha of the same colour, from 110 to 220. MouseLeave restores
            // 110, and each event builds a fresh brush.
            closeBtn.MouseEnter += (_, _) => closeBtn.Foreground = new SolidColorBrush(Color.FromArgb(220, 197, 242, 251));
            closeBtn.MouseLeave += (_, _) => closeBtn.Foreground = new SolidColorBrush(Color.FromArgb(110, 197, 242, 251));
            Grid.SetColumn(closeBtn, 1);
            hdr.Children.Add(closeBtn);
            stack.Children.Add(hdr);

            // Separator
            stack.Children.Add(new Border
            {
                Height = 1,
                Background = new SolidColorBrush(Color.FromArgb(30, 34, 211, 238)),
                Margin = new Thickness(0, 0, 0, 20),
            });

            // ---- Mode Score / Commentaire (même overlay, même largeur). Superposés dans la
            // cellule de grille unique. ----
            var modeHost = new Grid();
            // view1 holds score mode. view2, the prose mode, is added to the same modeHost further
            // down, so the two overlap in one cell instead of stacking.
            var view1 = new StackPanel();
            modeHost.Children.Add(view1);
            stack.Children.Add(modeHost);

            // ---- Gem with the usage grade ----
            if (usageScore > 0)
            {
                var gemColor = GetUsageGradeColor(usageScore);
                string gemGrade = GetUsageGrade(usageScore);
                // Scores from 82 up count as top and get the animated light sweep. Lower non-zero
                // scores get the same gem without it.
                bool isTop = usageScore >= 82;

                // Gem outline (octagon)
                Geometry gemOuterGeo = Geometry.Parse("M 18,0 L 78,0 L 96,18 L 96,78 L 78,96 L 18,96 L 0,78 L 0,18 Z");
                // Wider soft glow halo behind the gem
                Geometry gemGlowGeo = Geometry.Parse("M 22,0 L 94,0 L 116,22 L 116,94 L 94,116 L 22,116 L 0,94 L 0,22 Z");

                // Canvas holds layered gem components
                var gemCanvas = new Grid { Width = 116, Height = 116, HorizontalAlignment = HorizontalAlignment.Center };
                // Outer subtle ambient glow
                gemCanvas.Children.Add(new Path
                {
                    Data = gemGlowGeo,
                    Fill = new SolidColorBrush(Color.FromArgb(10, gemColor.R, gemColor.G, gemColor.B)),
                    Stroke = new SolidColorBrush(Color.FromArgb(35, gemColor.R, gemColor.G, gemColor.B)),
                    StrokeThickness = 1,
                    IsHitTestVisible = false,
                });

                // The gem body is 96 px square and centred in the 116 px canvas, so the glow halo
                // extends 10 px beyond it on each side. Both octagon path strings are drawn in
                // these same pixel units.
                var gemInner = new Grid { Width = 96, Height = 96, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
                // Base glow gradient (radial fade)
                var baseGlow = new RadialGradientBrush();
                // Radial fill fades from alpha 65 at the centre to alpha 15 at the edge, in the
                // grade colour.
                baseGlow.GradientStops.Add(new GradientStop(Color.FromArgb(65, gemColor.R, gemColor.G, gemColor.B), 0));
                baseGlow.GradientStops.Add(new GradientStop(Color.FromArgb(15, gemColor.R, gemColor.G, gemColor.B), 1));
                gemInner.Children.Add(new Path { Data = gemOuterGeo, Fill = baseGlow, Stroke = Brushes.Transparent });

                // Sweeping light streak (top scores only) — animates across the gem
                if (isTop)
                {
                    var sweepBrush = new System.Windows.Media.LinearGradientBrush
                    {
                        StartPoint = new Point(0, 0.5),
                        EndPoint = new Point(1, 0.5),
                    };
                    sweepBrush.GradientStops.Add(new GradientStop(Colors.Transparent, 0));
                    sweepBrush.GradientStops.Add(new GradientStop(Color.FromArgb(120, 255, 255, 255), 0.5));
                    sweepBrush.GradientStops.Add(new GradientStop(Colors.Transparent, 1));
                    // RelativeTransform works in brush-relative units, where 1 is a full gem
                    // width. X = -1.5 therefore starts the white band one and a half widths to the
                    // left, entirely outside the shape, so nothing is visible before it moves.
                    var sweepTransform = new TranslateTransform(-1.5, 0);
                    sweepBrush.RelativeTransform = sweepTransform;
                    var sweepPath = new Path { Data = gemOuterGeo, Fill = sweepBrush, Stroke = Brushes.Transparent, IsHitTestVisible = false };
                    gemInner.Children.Add(sweepPath);

                    // Loop animation: slide X from -1.5 to +1.5 and back in 2.4s each way, repeat forever
                    var sweepAnim = new System.Windows.Media.Animation.DoubleAnimation(
                        -1.5, 1.5, new Duration(TimeSpan.FromMilliseconds(2400)))
                    {
                        // With AutoReverse, each cycle runs 2.4 s from -1.5 to +1.5 and 2.4 s
                        // back. The streak crosses left to right, then right to left, and the sine
                        // easing slows it near both ends where it is off the gem.
                        RepeatBehavior = System.Windows.Media.Animation.RepeatBehavior.Forever,
                        AutoReverse = true,
                        EasingFunction = new System.Windows.Media.Animation.SineEase { EasingMode = System.Windows.Media.Animation.EasingMode.EaseInOut },
                    };
                    // The animation is applied straight to the transform without a storyboard, so
                    // it starts as soon as the panel is built.
                    sweepTransform.BeginAnimation(TranslateTransform.XProperty, sweepAnim);
                }

                // Top highlight
                var crownHighlight = new System.Windows.Media.RadialGradientBrush
                {
                    Center = new Point(0.5, 0.05),
                    GradientOrigin = new Point(0.5, 0.05),
                    RadiusX = 0.55,
                    RadiusY = 0.45,
                };
                crownHighlight.GradientStops.Add(new GradientStop(Color.FromArgb(55, 255, 255, 255), 0));
                crownHighlight.GradientStops.Add(new GradientStop(Colors.Transparent, 1));
                // Children of gemInner draw in insertion order: base glow, optional sweep, crown
                // highlight, neon border, then the grade letter. The letter therefore sits on top
                // of every light effect, and reordering these additions changes what covers what.
                gemInner.Children.Add(new Path { Data = gemOuterGeo, Fill = crownHighlight, Stroke = Brushes.Transparent, IsHitTestVisible = false });

                // Outer border with neon glow
                gemInner.Children.Add(new Path
                {
                    Data = gemOuterGeo,
                    Fill = Brushes.Transparent,
                    Stroke = new SolidColorBrush(Color.FromArgb(220, gemColor.R, gemColor.G, gemColor.B)),
                    StrokeThickness = 2,
                    Effect = new System.Windows.Media.Effects.DropShadowEffect
                    {
                        Color = gemColor,
                        BlurRadius = 28, ShadowDepth = 0, Opacity = 0.75,
                    },
                });

                // Grade letter inside gem
                gemInner.Children.Add(new TextBlock
                {
                    Text = gemGrade,
                    FontFamily = monoFont, FontSize = 34, FontWeight = FontWeights.Bold,
                    Foreground = new SolidColorBrush(Color.FromArgb(245, gemColor.R, gemColor.G, gemColor.B)),
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    Effect = new System.Windows.Media.Effects.DropShadowEffect
                    {
                        Color = gemColor,
                        BlurRadius = 14, ShadowDepth = 0, Opacity = 0.9,
                    },
                });

                gemCanvas.Children.Add(gemInner);

                var gemCol = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center };
                gemCol.Children.Add(gemCanvas);
                // Tier wording comes from GetUsageTierLabel for the same score and is tinted at
                // alpha 170 of the grade colour, with a softer glow than the letter.
                gemCol.Children.Add(new TextBlock
                {
                    Text = GetUsageTierLabel(usageScore, fr),
                    FontFamily = monoFont, FontSize = 11, FontWeight = FontWeights.Bold,
                    Foreground = new SolidColorBrush(Color.FromArgb(170, gemColor.R, gemColor.G, gemColor.B)),
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Margin = new Thickness(0, 6, 0, 0),
                    Effect = new System.Windows.Media.Effects.DropShadowEffect
                    {
                        Color = gemColor,
                        BlurRadius = 8, ShadowDepth = 0, Opacity = 0.5,
                    },
                });

                view1.Children.Add(gemCol);

                // Phrase d'introduction du palier, sous la gemme.
                string intro = BuildUsageIntroText(usageKey, bench, fr);
                // A null or empty intro adds no label, so the tier label is followed directly by
                // the separator and the component rows.
                if (!string.IsNullOrEmpty(intro))
                {
                    var introLabel = new TextBlock
                    {
                        FontFamily = interFont,
                        FontSize = 15,
                        Foreground = new SolidColorBrush(Color.FromArgb(210, 197, 242, 251)),
                        TextWrapping = TextWrapping.Wrap,
                        LineHeight = 22,
                        TextAlignment = TextAlignment.Center,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        Margin = new Thickness(0, 12, 0, 0),
                    };
                    // Content is filled through SetJargonInlines rather than the Text property, so
                    // that helper builds the label's inlines from the intro string.
                    SetJargonInlines(introLabel, intro);
                    view1.Children.Add(introLabel);
                }
            }

            // Component score-circle rows — chaque domaine est noté contre le niveau de son
            // palier.
            view1.Children.Add(new Border { Height = 1, Background = new SolidColorBrush(Color.FromArgb(18, 34, 211, 238)), Margin = new Thickness(0, 18, 0, 16) });
            // Without system info the VRAM count is 0. That fails the 4 GB test below, so no VRAM
            // bonus is shown.
            int vramGb = _sysInfo?.VramGb ?? 0;
            // Mention de la VRAM sur la ligne GPU des paliers gaming/media/pro si la carte a
            // au moins 4 GB de VRAM.
            bool showVram = vramGb >= 4 && (usageKey == "gaming" || usageKey == "media" || usageKey == "pro");
            // Désigne la ligne GPU par son libellé traduit, pas un index positionnel.
            string gpuLabel = fr ? "Carte graphique" : "Graphics";
            // An unrecognised usage key yields an empty array from GetUsageComponents. No
            // component rows are added, while the separator above still is.
            foreach (var comp in GetUsageComponents(usageKey, bench, fr))
            {
                // The bonus is matched on label text, so gpuLabel must stay identical to the
                // Graphics label that GetUsageComponents produces in the same language. For
                // example, gaming with VramGb = 8 in English puts "8 GB VRAM" on the Graphics row
                // only; office never shows it.
                string? bonus = showVram && comp.Label == gpuLabel ? $"{vramGb} {(fr ? "Go VRAM" : "GB VRAM")}" : null;
                view1.Children.Add(BuildComponentScoreRow(comp.Label, comp.Pct, comp.Sealed, bonus));
            }

            // "Pourquoi ces couleurs ?" — couche pédagogique.
            var whyBlock = BuildUsageWhyBlock(usageKey, bench, fr);
            // The heading is added only together with its block, so a null block leaves no orphan
            // title.
            if (whyBlock is not null)
            {
                view1.Children.Add(new TextBlock
                {
                    Text = fr ? "POURQUOI CES COULEURS ?" : "WHY THESE COLORS?",
                    FontFamily = monoFont, FontSize = 10, FontWeight = FontWeights.Bold,
                    Foreground = new SolidColorBrush(Color.FromArgb(150, 34, 211, 238)),
                    Margin = new Thickness(0, 16, 0, 10),
                });
                view1.Children.Add(whyBlock);
            }

            // Pro verdict: one score row per activity, same /100 circle UI as the components.
            if (usageKey == "pro")
            {
                view1.Children.Add(new TextBlock
                {
                    Text = fr ? "PAR ACTIVITÉ" : "BY ACTIVITY",
                    FontFamily = monoFont, FontSize = 9, FontWeight = FontWeights.Medium,
                    Foreground = new SolidColorBrush(Color.FromArgb(120, 34, 211, 238)),
                    Margin = new Thickness(0, 14, 0, 8),
                });
                // Activity rows take the raw bench values with no per-usage scaling and count as
                // sealed from 95, while component rows seal at 100. For example, ProVideo = 96
                // shows 96 and sealed, and 94 shows 94 unsealed.
                view1.Children.Add(BuildComponentScoreRow(fr ? "Montage vidéo" : "Video editing", bench.ProVideo, bench.ProVideo >= 95, null));
                view1.Children.Add(BuildComponentScoreRow(fr ? "Rendu 3D" : "3D rendering", bench.Pro3D, bench.Pro3D >= 95, null));
                view1.Children.Add(BuildComponentScoreRow(fr ? "Développement" : "Development", bench.ProDev, bench.ProDev >= 95, null));
                view1.Children.Add(BuildComponentScoreRow(fr ? "Machine Learning" : "Machine Learning", bench.ProML, bench.ProML >= 95, null));
            }

            // The footnote is added for every usage key and score, including when the gem was
            // skipped.
            view1.Children.Add(new TextBlock
            {
                Text = fr
                    ? "Score calculé vs le parc grand public 2026 (workstations et serveurs exclus)."
                    : "Score calculated against the 2026 consumer market (workstations and servers excluded).",
                FontFamily = interFont, FontSize = 10,
                FontStyle = FontStyles.Italic,
                Foreground = new SolidColorBrush(Color.FromArgb(90, 197, 242, 251)),
                TextWrapping = TextWrapping.Wrap,
                HorizontalAlignment = HorizontalAlignment.Center,
                TextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 14, 0, 0),
            });

            // « Et maintenant ? » — pistes d'optimisation.
            var adviceNow = BuildAdviceNowSection(usageKey);
            // The separator, heading and advice block are added only when BuildAdviceNowSection
            // returns something, so a null result leaves the footnote as the last item.
            if (adviceNow is not null)
            {
                view1.Children.Add(new Border { Height = 1, Background = new SolidColorBrush(Color.FromArgb(18, 34, 211, 238)), Margin = new Thickness(0, 18, 0, 14) });
                view1.Children.Add(new TextBlock
                {
                    Text = fr ? "ET MAINTENANT ?" : "WHAT NOW?",
                    FontFamily = monoFont, FontSize = 10, FontWeight = FontWeights.Bold,
                    Foreground = new SolidColorBrush(Color.FromArgb(150, 34, 211, 238)),
                    Margin = new Thickness(0, 0, 0, 10),
                });
                view1.Children.Add(adviceNow);
            }

            // ---- Mode commentaire : le diagnostic, en prose ----
            var view2 = new StackPanel { Visibility = Visibility.Collapsed };
            // The prose view is built up front from the same bench and the same system-info
            // fallback, so switching modes later does no recomputation.
            view2.Children.Add(BuildUsageNarrativeBlock(usageKey, bench, _sysInfo ?? new SystemInfo(), fr));
            modeHost.Children.Add(view2);

            // ---- Interactive button ----
            string labelSee = fr ? "VOIR DÉTAILS →" : "VIEW DETAILS →";
            string labelBack = fr ? "← REVENIR À LA NOTE" : "← BACK TO SCORE";

            var btnLabel = new TextBlock
            {
                Text = labelSee,
                FontFamily = monoFont, FontSize = 11, FontWeight = FontWeights.Medium,
                Foreground = new SolidColorBrush(Color.FromArgb(220, 34, 211, 238)),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            };
            // Both background brushes are created once and reused by the hover handlers below.
            var bgIdle = new SolidColorBrush(Color.FromArgb(30, 34, 211, 238));
            var bgHover = new SolidColorBrush(Color.FromArgb(65, 34, 211, 238));
            var btn = new Border
            {
                Padding = new Thickness(20, 10, 20, 10),
                CornerRadius = new CornerRadius(8),
                BorderThickness = new Thickness(1),
                Background = bgIdle,
                BorderBrush = new SolidColorBrush(Color.FromArgb(110, 34, 211, 238)),
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 18, 0, 0),
                Cursor = Cursors.Hand,
                Child = btnLabel,
            };
            btn.MouseEnter += (_, _) => btn.Background = bgHover;
            btn.MouseLeave += (_, _) => btn.Background = bgIdle;
            btn.MouseLeftButtonUp += (_, e) =>
            {
                e.Handled = true;
                // view2 starts Collapsed, so the first click reads as "showing score" and switches
                // to prose. After that, both views are set to Hidden rather than Collapsed. Hidden
                // views keep their layout space, so the shared cell stays as tall as the larger
                // view and the button below does not shift between toggles.
                bool showingScore = view2.Visibility != Visibility.Visible;
                view1.Visibility = showingScore ? Visibility.Hidden : Visibility.Visible;
                view2.Visibility = showingScore ? Visibility.Visible : Visibility.Hidden;
                // The button label always names the other mode: "back to score" while prose is
                // shown, "view details" while scores are shown.
                btnLabel.Text = showingScore ? labelBack : labelSee;
            };
            // The button sits in the outer stack, not in modeHost, so it stays visible in both
            // modes.
            stack.Children.Add(btn);

            // Container with internal vertical scroll; the scrollbar is auto-hidden when the
            // content fits.
            return new Border
            {
                Padding = new Thickness(28, 40, 28, 40),
                CornerRadius = new CornerRadius(14),
                Background = new SolidColorBrush(Color.FromArgb(245, 4, 10, 22)),
                BorderThickness = new Thickness(1),
                BorderBrush = new SolidColorBrush(Color.FromArgb(80, 34, 211, 238)),
                Child = new System.Windows.Controls.ScrollViewer
                {
                    VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                    HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                    Content = stack,
                },
            };
        }

        // Returns 0..100 satisfaction for a threshold: 100 = exactly at recommendation,
        // 50 = halfway there etc.
        private static int Sat(int pct, int threshold) =>
            Math.Min(100, pct * 100 / Math.Max(1, threshold));

        // Sous-domaines affichés sur le verdict d'usage — notés contre le niveau du palier
        // (bureautique, multimédia, CPU/RAM pro), ou bruts (gaming, GPU/stockage pro).
        private static (string Label, int Pct, bool Sealed)[] GetUsageComponents(string key, PrebuyScores bench, bool fr)
        {
            (string Label, int Pct, bool Sealed) Ctx(string lFr, string lEn, int pct, int sat)
            {
                // The percentage is scaled against the usage's needed level, and Math.Max(1, sat)
                // keeps the division defined if a level of 0 is ever passed. For example, office
                // CPU 28 against 35 gives 2800 / 35 = 80, shown as 80 and unsealed. CPU 42 gives
                // 120, which is capped to 100 and sealed because the test uses the uncapped value.
                int p = pct * 100 / Math.Max(1, sat);
                return (fr ? lFr : lEn, Math.Min(100, p), p >= 100);
            }
            (string Label, int Pct, bool Sealed) Lin(string lFr, string lEn, int pct) =>
                (fr ? lFr : lEn, pct, false);

            // Each known key returns four rows in the same order: processor, graphics, memory,
            // storage. Row labels must match those used for the VRAM bonus in
            // BuildUsageVerdictContent.
            switch (key)
            {
                case "office":
                    return new[]
                    {
                        Ctx("Processeur",        "Processor",   bench.CpuPct,     35),
                        Ctx("Carte graphique",   "Graphics",    bench.GpuPct,     20),
                        Ctx("Mémoire (RAM)",     "Memory (RAM)",bench.RamPct,     45),
                        Ctx("Stockage",          "Storage",     bench.StoragePct, 50),
                    };
                case "media":
                    return new[]
                    {
                        Ctx("Processeur",        "Processor",   bench.CpuPct,     40),
                        Ctx("Carte graphique",   "Graphics",    bench.GpuPct,     30),
                        Ctx("Mémoire (RAM)",     "Memory (RAM)",bench.RamPct,     60),
                        Ctx("Stockage",          "Storage",     bench.StoragePct, 55),
                    };
                case "gaming":
                    // Gaming rows pass the raw percentages without scaling or capping and are
                    // sealed only at 100 or more. A value above 100 would pass through unchanged.
                    return new (string Label, int Pct, bool Sealed)[]
                    {
                        new(fr ? "Processeur" : "Processor",       bench.CpuPct,     bench.CpuPct     >= 100),
                        new(fr ? "Carte graphique" : "Graphics",    bench.GpuPct,     bench.GpuPct     >= 100),
                        new(fr ? "Mémoire (RAM)" : "Memory (RAM)",  bench.RamPct,     bench.RamPct     >= 100),
                        new(fr ? "Stockage" : "Storage",            bench.StoragePct, bench.StoragePct >= 100),
                    };
                // Pro mixes two methods. CPU and RAM are scaled against 85 and 90 (CPU 68 gives
                // 6800 / 85 = 80), while graphics and storage go through Lin as raw values that
                // are never sealed, whatever their size.
                case "pro":
                    return new[]
                    {
                        Ctx("Processeur",        "Processor",   bench.CpuPct,     85),
                        Lin("Carte graphique",   "Graphics",    bench.GpuPct),
                        Ctx("Mémoire (RAM)",     "Memory (RAM)",bench.RamPct,     90),
                        Lin("Stockage",          "Storage",     bench.StoragePct),
                    };
                default:
                    // Any other key, including a null one, gets an empty array, so the caller's
                    // loop simply adds nothing.
                    return Array.Empty<(string, int, bool)>();
            }
        }
    }
}
