/*
 * Builds the live "right now" card for a diagnostic snapshot and lays out the module card columns
 * around the sphere. BuildLiveBlock turns a LiveSnapshot into a bordered panel with a pulsing
 * header, then either a single note or up to two context-chosen metrics and a process and startup
 * summary. MetricLabel, MetricBigValue, MetricSubInfo and BuildMockSparkline each supply one piece
 * of a metric tile. BuildModuleColumns uses the current view mode and desktop flag, through
 * LeftKeys and RightKeys, to choose which module cards to rebuild. It also resizes both columns.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Threading;
using DiagHubv2.Services;

namespace DiagHubv2 {
    public partial class MainWindow : Window {

        /// <summary>
        /// Caption button handler that routes to the same reset-and-rescan path as the sphere
        /// itself.
        /// </summary>
        private void BtnSphereRescanCaption_Click(object sender, RoutedEventArgs e) {
            RescanFromSphere();
        }

        private void RescanFromSphere() {
            // Réinitialiser le scale de la sphère
            if (_sphereHoverScale != null) {
                // Removing the running scale animations first is required, because an active
                // animation takes precedence over a local value in WPF and the 1.0 assignments
                // below would otherwise stay hidden.
                _sphereHoverScale.BeginAnimation(ScaleTransform.ScaleXProperty, null);
                _sphereHoverScale.BeginAnimation(ScaleTransform.ScaleYProperty, null);
                _sphereHoverScale.ScaleX = 1.0;
                _sphereHoverScale.ScaleY = 1.0;
            }
            // Masquer le hint texte
            if (SphereIdleHint != null) SphereIdleHint.Visibility = Visibility.Collapsed;
            // The rescan starts only after the sphere is back at normal size and the idle hint is
            // hidden.
            TriggerRescan();
        }

        /// <summary>
        /// Returns a self-contained element, so callers just insert it. The context string only
        /// affects which metrics are chosen, and it is compared case-insensitively, with null
        /// treated as empty.
        /// </summary>
        internal UIElement BuildLiveBlock(LiveSnapshot snap, string context) {
            var container = new Border {
                Background = new SolidColorBrush(Color.FromArgb(0x14, 0x22, 0xD3, 0xEE)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(0x78, 0x22, 0xD3, 0xEE)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(16, 14, 16, 14),
                Margin = new Thickness(0, 0, 0, 18)
            };

            var stack = new StackPanel();

            var header = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 12) };
            var liveDot = new Ellipse {
                Width = 8, Height = 8,
                Fill = new SolidColorBrush(Color.FromRgb(0x34, 0xD3, 0x99)),
                Margin = new Thickness(0, 0, 8, 0),
                VerticalAlignment = VerticalAlignment.Center,
                Effect = new DropShadowEffect { Color = Color.FromRgb(0x34, 0xD3, 0x99), BlurRadius = 12, ShadowDepth = 0, Opacity = 0.9 }
            };
            var pulseAnim = new DoubleAnimation(0.6, 1.0, new Duration(TimeSpan.FromMilliseconds(1500))) {
                AutoReverse = true, RepeatBehavior = RepeatBehavior.Forever,
                EasingFunction = new SineEase { EasingMode = EasingMode.EaseInOut }
            };
            liveDot.BeginAnimation(OpacityProperty, pulseAnim);
            // The pulse repeats forever, so it is cleared when the dot leaves the visual tree.
            liveDot.Unloaded += (s, e) => liveDot.BeginAnimation(OpacityProperty, null);
            header.Children.Add(liveDot);
            header.Children.Add(new TextBlock {
                Text = "EN CE MOMENT", FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 11, FontWeight = FontWeights.Medium,
                Foreground = new SolidColorBrush(Color.FromRgb(0x22, 0xD3, 0xEE)),
                VerticalAlignment = VerticalAlignment.Center
            });
            stack.Children.Add(header);

            // A non-empty note replaces the whole body: the card returns here with only the header
            // and the note, and metrics, processes and startup info are skipped.
            if (!string.IsNullOrEmpty(snap.Note)) {
                stack.Children.Add(new TextBlock {
                    Text = snap.Note, FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                    FontSize = 13, FontStyle = FontStyles.Italic,
                    Foreground = new SolidColorBrush(Color.FromArgb(0xA0, 0xC5, 0xF2, 0xFB)),
                    TextWrapping = TextWrapping.Wrap
                });
                container.Child = stack;
                return container;
            }

            // 2 metrics pertinentes au contexte
            if (snap.Metrics != null && snap.Metrics.Count > 0) {
                // One star column is added per chosen metric, so a single metric spans the full
                // width and two metrics split it evenly.
                var metricsRow = new Grid { Margin = new Thickness(0, 0, 0, 14) };
                var displayedKeys = new List<string>();
                // Sélection selon contexte
                string ctxLower = (context ?? "").ToLowerInvariant();
                // Each context lists its metric keys in priority order. Unknown or empty contexts
                // fall back to the general list.
                string[] preferred = ctxLower switch {
                    "hot"    => new[] { "cpuTempC", "gpuTempC", "cpuPct", "ramUsedPct" },
                    "noise"  => new[] { "fanRpm", "cpuPct", "cpuTempC", "ramUsedPct" },
                    "battery"=> new[] { "batteryChargePct", "batteryRunMinutes", "cpuPct", "ramUsedPct" },
                    "boot"   => new[] { "cpuPct", "ramUsedPct" },
                    _        => new[] { "cpuPct", "ramUsedPct", "cpuTempC", "fanRpm" }
                };
                // The first two preferred keys present in the snapshot are kept. For example, with
                // context "hot" and no gpuTempC in Metrics, the result is cpuTempC then cpuPct. If
                // none of the keys are present, the row is added with no tiles.
                foreach (var k in preferred) {
                    if (displayedKeys.Count >= 2) break;
                    if (snap.Metrics.ContainsKey(k) && !displayedKeys.Contains(k)) displayedKeys.Add(k);
                }
                for (int i = 0; i < displayedKeys.Count; i++)
                    metricsRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                for (int i = 0; i < displayedKeys.Count; i++) {
                    var key = displayedKeys[i];
                    var mStack = new StackPanel { HorizontalAlignment = HorizontalAlignment.Left };
                    mStack.Children.Add(new TextBlock {
                        Text = MetricLabel(key), FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                        FontSize = 10, FontWeight = FontWeights.Medium,
                        Foreground = new SolidColorBrush(Color.FromArgb(0x8C, 0x96, 0xC8, 0xD7)),
                        Margin = new Thickness(0, 0, 0, 4)
                    });
                    // MetricBigValue dereferences snap.Metrics, which is safe here only because
                    // this block runs after the null and empty check above.
                    string bigVal = MetricBigValue(key, snap);
                    mStack.Children.Add(new TextBlock {
                        Text = bigVal, FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                        FontSize = 22, FontWeight = FontWeights.Medium,
                        Foreground = new SolidColorBrush(Color.FromRgb(0x22, 0xD3, 0xEE))
                    });
                    string subInfo = MetricSubInfo(key, snap);
                    if (!string.IsNullOrEmpty(subInfo)) {
                        mStack.Children.Add(new TextBlock {
                            Text = subInfo, FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                            FontSize = 10,
                            Foreground = new SolidColorBrush(Color.FromArgb(0x8C, 0x96, 0xC8, 0xD7)),
                            Margin = new Thickness(0, 3, 0, 0)
                        });
                    }
                    // The sparkline is the same fixed curve for every tile and does not reflect
                    // the metric's values.
                    mStack.Children.Add(BuildMockSparkline(120, 26));
                    Grid.SetColumn(mStack, i);
                    metricsRow.Children.Add(mStack);
                }
                stack.Children.Add(metricsRow);
            }

            // Top processus
            {
                if (snap.TopProcesses != null && snap.TopProcesses.Count > 0) {
                    stack.Children.Add(new TextBlock {
                        Text = "TOP PROCESSUS", FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                        FontSize = 10, FontWeight = FontWeights.Medium,
                        Foreground = new SolidColorBrush(Color.FromArgb(0x8C, 0x96, 0xC8, 0xD7)),
                        Margin = new Thickness(0, 0, 0, 8)
                    });
                    // At most five processes are shown, in the order the snapshot provides them.
                    foreach (var p in System.Linq.Enumerable.Take(snap.TopProcesses, 5)) {
                        var pRow = new Grid { Margin = new Thickness(0, 0, 0, 4) };
                        // The four columns hold the stretching name, the CPU share, a fixed
                        // 12-pixel gap and the memory text, so the numbers stay right-aligned
                        // against the name.
                        pRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                        pRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                        pRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(12) });
                        pRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                        var nameTxt = new TextBlock {
                            Text = p.Name, FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                            FontSize = 13, Foreground = new SolidColorBrush(Color.FromRgb(0xDC, 0xF0, 0xFC)),
                            VerticalAlignment = VerticalAlignment.Center
                        };
                        Grid.SetColumn(nameTxt, 0);
                        pRow.Children.Add(nameTxt);
                        var cpuTxt = new TextBlock {
                            Text = p.CpuPercent.ToString("F1", System.Globalization.CultureInfo.InvariantCulture) + " %",
                            FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                            FontSize = 12, Foreground = new SolidColorBrush(Color.FromArgb(0xB4, 0x22, 0xD3, 0xEE)),
                            VerticalAlignment = VerticalAlignment.Center
                        };
                        Grid.SetColumn(cpuTxt, 1);
                        pRow.Children.Add(cpuTxt);
                        // Values below 1000 show as whole megabytes, and larger ones are divided
                        // by 1024 and shown in gigabytes with one decimal. For example, 850 gives
                        // "850 Mo" and 1536 gives "1.5 Go", while 1000 already becomes "1.0 Go".
                        string memText = !(p.MemoryMb >= 1000) ? ((int)p.MemoryMb) + " Mo" : (p.MemoryMb / 1024.0).ToString("F1", System.Globalization.CultureInfo.InvariantCulture) + " Go";
                        var memTxt = new TextBlock {
                            Text = memText, FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                            FontSize = 12, Foreground = new SolidColorBrush(Color.FromArgb(0xB4, 0xC5, 0xF2, 0xFB)),
                            VerticalAlignment = VerticalAlignment.Center
                        };
                        Grid.SetColumn(memTxt, 3);
                        pRow.Children.Add(memTxt);
                        stack.Children.Add(pRow);
                    }
                }

                // The startup summary needs both a positive count and a non-empty name list. For
                // example, 12 with two names gives "12 programmes au démarrage : A, B en tête".
                if (snap.StartupAppsCount > 0 && snap.TopStartupImpact != null && snap.TopStartupImpact.Count > 0) {
                    stack.Children.Add(new Border { Height = 1, Background = new SolidColorBrush(Color.FromArgb(0x28, 0x22, 0xD3, 0xEE)), Margin = new Thickness(0, 12, 0, 10) });
                    stack.Children.Add(new TextBlock {
                        Text = $"{snap.StartupAppsCount} programmes au démarrage : " + string.Join(", ", snap.TopStartupImpact) + " en tête",
                        FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                        FontSize = 12, Foreground = new SolidColorBrush(Color.FromArgb(0xB4, 0xC5, 0xF2, 0xFB)),
                        TextWrapping = TextWrapping.Wrap
                    });
                }

                // The process and startup sections are independent, so either, both or neither may
                // appear under the metrics.
                container.Child = stack;
                return container;
            }
        }

        /// <summary>
        /// Unknown keys are shown as their upper-cased key rather than failing.
        /// </summary>
        private static string MetricLabel(string key) {
            return key switch {
                "cpuPct"               => "PROCESSEUR",
                "ramUsedPct"           => "MÉMOIRE VIVE",
                "cpuTempC"             => "TEMPÉRATURE CPU",
                "gpuTempC"             => "TEMPÉRATURE GPU",
                "fanRpm"               => "VENTILATEUR",
                "diskActivityMbPerSec" => "DISQUE",
                "batteryChargePct"     => "BATTERIE",
                "batteryRunMinutes"    => "AUTONOMIE",
                _                      => key.ToUpperInvariant()
            };
        }

        private static string MetricBigValue(string key, LiveSnapshot snap) {
            // A key missing from Metrics shows an em dash instead of a number.
            if (!snap.Metrics.TryGetValue(key, out var v)) return "—";
            // Percentages and temperatures are rounded, while fan speed and battery minutes are
            // truncated. Keys without a case, including diskActivityMbPerSec, use one invariant
            // decimal. For battery minutes, 135 gives "2 h 15", 65 gives "1 h 05" and 45 gives "45
            // min".
            return key switch {
                "cpuPct"               => ((int)Math.Round(v)) + " %",
                "ramUsedPct"           => ((int)Math.Round(v)) + " %",
                "cpuTempC"             => ((int)Math.Round(v)) + " °C",
                "gpuTempC"             => ((int)Math.Round(v)) + " °C",
                "fanRpm"               => ((int)v) + " tr/min",
                "batteryChargePct"     => ((int)Math.Round(v)) + " %",
                "batteryRunMinutes"    => ((int)v >= 60) ? ((int)v / 60) + " h " + ((int)v % 60).ToString("D2") : ((int)v) + " min",
                _                      => v.ToString("F1", System.Globalization.CultureInfo.InvariantCulture)
            };
        }

        /// <summary>
        /// Only the RAM tile gets a second line, and only when both the used and total gigabyte
        /// values are present. For example, 7.84 and 16 give "7.8 / 16 Go".
        /// </summary>
        private static string? MetricSubInfo(string key, LiveSnapshot snap) {
            if (key == "ramUsedPct" && snap.Metrics.ContainsKey("ramUsedGb") && snap.Metrics.ContainsKey("ramTotalGb"))
                return snap.Metrics["ramUsedGb"].ToString("F1", System.Globalization.CultureInfo.InvariantCulture) + " / "
                     + snap.Metrics["ramTotalGb"].ToString("F0", System.Globalization.CultureInfo.InvariantCulture) + " Go";
            // Null tells the caller to add no sub-line.
            return null;
        }

        private static UIElement BuildMockSparkline(double width, double height) {
            var poly = new Polyline {
                Stroke = new SolidColorBrush(Color.FromArgb(0xDC, 0x22, 0xD3, 0xEE)),
                StrokeThickness = 1.5,
                Margin = new Thickness(0, 6, 8, 0),
                Width = width, Height = height,
                Effect = new DropShadowEffect { Color = Color.FromRgb(0x22, 0xD3, 0xEE), BlurRadius = 6, ShadowDepth = 0, Opacity = 0.6 }
            };
            // The constant seed makes every call produce the same point sequence.
            var rng = new Random(42);
            int n = 10;
            for (int i = 0; i < n; i++) {
                // Ten points are spread evenly from 0 to the full width. At width 120, x moves in
                // steps of about 13.3.
                double x = (double)i / (n - 1) * width;
                // The random factor falls in [0.2, 0.9), so y stays between 10% and 80% of the
                // height from the top. At height 26, that is roughly 2.6 to 20.8.
                double y = height - (0.2 + rng.NextDouble() * 0.7) * height;
                poly.Points.Add(new System.Windows.Point(x, y));
            }
            return poly;
        }

        /// <summary>
        /// Each access builds a new array chosen by the current view mode, so the result follows
        /// _viewMode without any caching.
        /// </summary>
        private string[] LeftKeys {
            get {
                if (_viewMode == "prebuy") return new[] { "office", "media" };
                return new[] { "storage", "memory", "cpu", "gpu" };
            }
        }

        private string[] RightKeys {
            // Outside prebuy mode, desktops drop the battery card and laptops show it first.
            get {
                if (_viewMode == "prebuy") return new[] { "gaming", "pro" };
                if (_isDesktop) return new[] { "temperature", "updates", "startup" };
                return new[] { "battery", "temperature", "updates", "startup" };
            }
        }

        /// <summary>
        /// Rebuilds both columns from scratch. It must run again whenever _viewMode or _isDesktop
        /// changes so the key lists and widths match.
        /// </summary>
        private void BuildModuleColumns() {
            // The per-card lookups are cleared together with the column children so no entries
            // tied to the previous cards remain.
            LeftColumn.Children.Clear();
            RightColumn.Children.Clear();
            _moduleCardBorders.Clear();
            _moduleIconBoxes.Clear();
            _moduleValueLabels.Clear();
            _moduleStatePips.Clear();
            _moduleCornerBrackets.Clear();
            _moduleGradeFills.Clear();
            _moduleGradeStrokes.Clear();
            _moduleGradeLabels.Clear();

            bool isPre = _viewMode == "prebuy";
            // Prebuy mode uses wider columns, 340 instead of 290, and a narrower gap to the
            // sphere, 70 instead of 90. That gap is applied as the inner margin of each column.
            int colWidth = isPre ? 340 : 290;
            int sphereWidth = isPre ? 70 : 90;
            LeftColumn.Width = colWidth;
            LeftColumn.Margin = new Thickness(0, 0, sphereWidth, 0);
            RightColumn.Width = colWidth;
            RightColumn.Margin = new Thickness(sphereWidth, 0, 0, 0);

            // Missing modules get an empty ModuleData, while existing entries are kept, so their
            // data survives a rebuild or a view-mode switch.
            foreach (var k in LeftKeys) {
                if (!_moduleData.ContainsKey(k)) _moduleData[k] = new ModuleData { Key = k };
            }
            foreach (var k in RightKeys) {
                if (!_moduleData.ContainsKey(k)) _moduleData[k] = new ModuleData { Key = k };
            }

            for (int i = 0; i < LeftKeys.Length; i++)
                LeftColumn.Children.Add(BuildModuleCard(LeftKeys[i], i));
            // Right-hand cards are numbered from 4 upward whatever the left column's length, so in
            // prebuy mode the indices jump from 1 to 4.
            for (int j = 0; j < RightKeys.Length; j++)
                RightColumn.Children.Add(BuildModuleCard(RightKeys[j], j + 4));
            // The responsive layout is applied last, after the columns hold their new cards and
            // widths.
            ApplyResponsiveLayout();
        }

    }
}
