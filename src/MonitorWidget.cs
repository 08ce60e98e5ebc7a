/*
 * Builds a borderless, always-on-top overlay window that shows live CPU, RAM, temperature, ping
 * and download/upload rates, colored green, amber or red by fixed thresholds, plus a round health
 * pill that summarizes them. Sensor values come from a background thread that polls SensorsLive
 * about once a second and posts results to the dispatcher. Network values arrive through
 * NetMonitorService.SampleAvailable and are re-posted to the UI thread when needed. Both paths
 * store the latest values in fields, repaint their tiles, recompute the pill and redraw the
 * one-line compact text. Position, compact flag and snap side persist in a pipe-separated file.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Security.Principal;
using DiagHubv2.Services;

namespace DiagHubv2 {
    // ═══════════════════════════════════════════════════════════════════════
    // MONITOR WIDGET — overlay toujours au premier plan
    // Grille live (CPU/RAM/temp/ping/débits, couleurs vert/ambre/rouge) +
    // pastille de santé. Mode compact sur une ligne. Draggable, collage aux
    // bords, position persistée.
    // ═══════════════════════════════════════════════════════════════════════
    public class MonitorWidget : Window {

        /// <summary>
        /// Green, Amber and Red are the only values the threshold functions return, and
        /// UpdateHealthPill counts states by comparing Color values for equality with Amber and
        /// Red, so a threshold function returning any other color would be ignored by the score.
        /// </summary>
        internal static readonly Color Cyan =
            (Color)ColorConverter.ConvertFromString("#22D3EE");
        internal static readonly Color Green =
            (Color)ColorConverter.ConvertFromString("#34D399");
        private static readonly Color Amber =
            (Color)ColorConverter.ConvertFromString("#F59E0B");
        internal static readonly Color Red =
            (Color)ColorConverter.ConvertFromString("#EF4444");

        internal static readonly Brush CyanBrush = new SolidColorBrush(Cyan);
        /// <summary>
        /// These hex strings are ARGB: the first two digits are alpha, so Muted and Faint share one
        /// RGB and differ only in opacity.
        /// </summary>
        internal static readonly Brush BorderCyan =
            MakeBrush("#3322D3EE");
        internal static readonly Brush Muted = MakeBrush("#B3B4D7E1");
        internal static readonly Brush Faint = MakeBrush("#66B4D7E1");

        private static readonly FontFamily Mono =
            new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono");
        internal static readonly FontFamily Ui =
            new FontFamily("pack://application:,,,/Fonts/#Inter Tight");

        /// <summary>
        /// Resolves to LocalApplicationData\DiagHub\monitorwidget.cfg; SavePosition creates the
        /// DiagHub folder before writing, while LoadPosition just skips a missing file.
        /// </summary>
        private static readonly string CfgPath = System.IO.Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "DiagHub", "monitorwidget.cfg");

        // Grille live (tuile = libellé + valeur colorée)
        private TextBlock _cpuVal, _ramVal, _tempVal, _pingVal, _downVal, _upVal;

        // Panneau déployé / replié
        private Grid _fullPanel;
        private Border _slimPanel;
        private TextBlock _slimText;
        /// <summary>
        /// Read from the config in LoadPosition during construction, but only applied to the panels
        /// when Loaded calls ApplyCompact.
        /// </summary>
        private bool _compact;   // mode ultra-compact (clic réduire)
        /// <summary>
        /// Any other string loaded from the config behaves like "none" in ApplySnap's switch and is
        /// written back unchanged, while CycleDock maps it to "none" on the next click.
        /// </summary>
        private string _snapSide = "none"; // none | top | right | bottom | left

        // Pastille humeur
        private Border _healthPill;
        private TextBlock _pillScore, _pillGlyphText;
        private Border _pillGlyphBar;
        private Grid _pillGlyphHost;
        /// <summary>
        /// -1 means no metric was measured; RenderCompact then leaves out the score segment.
        /// _healthState is only meaningful while the score is 0 or more.
        /// </summary>
        private int _healthScore = -1;
        private Color _healthState;

        // Boucle capteurs (thread dédié, sonde hors UI)
        private Thread _sensorThread;
        private CancellationTokenSource _sensorCts;
        /// <summary>
        /// -1 marks a missing CPU, RAM or ping value and NaN a missing temperature; the pill and
        /// compact line skip metrics carrying these markers.
        /// </summary>
        private double _lastCpu = -1, _lastRam = -1;
        private double _lastTemp = double.NaN;
        private int _lastPing = -1;
        /// <summary>
        /// Set from the latest network sample; the ping counts toward the pill and compact line
        /// only while this is true.
        /// </summary>
        private bool _online;

        /// <summary>
        /// LoadPosition computes its default corner from Width and Height, so the full-mode size
        /// must be set before it runs; AllowsTransparency requires WindowStyle.None, which WPF
        /// enforces.
        /// </summary>
        public MonitorWidget() {
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            Background = Brushes.Transparent;
            Topmost = true;
            ShowInTaskbar = false;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.Manual;
            Width = 380;
            Height = 156;
            Title = "DiagHub Monitoring";

            BuildUi();
            LoadPosition();

            // The loop captures its own CancellationTokenSource in a local, so Closed can null the
            // field without the thread losing the token it watches.
            Loaded += (s, e) => {
                NetMonitorService.SampleAvailable += OnNetSample;
                NetMonitorService.Start();
                ApplyCompact();
                _sensorCts = new CancellationTokenSource();
                var cts = _sensorCts;
                _sensorThread = new Thread(() => SensorLoop(cts)) {
                    IsBackground = true, Name = "MonitorWidgetSensors"
                };
                _sensorThread.Start();
            };
            // Unsubscribes before stopping the service, then cancels the loop without waiting for
            // the thread; a post already queued by the loop is stopped by the IsLoaded check
            // inside it.
            Closed += (s, e) => {
                NetMonitorService.SampleAvailable -= OnNetSample;
                NetMonitorService.Stop();
                var c = _sensorCts;
                _sensorCts = null;   // thread dédié : coupé, pas attendu
                _sensorThread = null;
                c?.Cancel();
                SavePosition();
            };
        }

        // ───────────────────────────── UI ─────────────────────────────────
        private void BuildUi() {
            var bg = new RadialGradientBrush {
                GradientOrigin = new Point(0.5, 0.3), Center = new Point(0.5, 0.3),
                RadiusX = 0.95, RadiusY = 0.95
            };
            bg.GradientStops.Add(new GradientStop(Hex("#F20B1622"), 0));
            bg.GradientStops.Add(new GradientStop(Hex("#F604070D"), 1));

            // The outer border receives MouseLeftButtonDown to start a drag; the icon buttons mark
            // that event handled so a click on them never reaches this handler.
            var outer = new Border {
                Background = bg, BorderBrush = BorderCyan, BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(14),
                Effect = new DropShadowEffect {
                    Color = Cyan, BlurRadius = 26, ShadowDepth = 0, Opacity = 0.32
                }
            };
            outer.MouseLeftButtonDown += OnDragStart;

            // All four children share one Grid cell and overlap; the later ones draw on top, so
            // the brackets and pill sit above whichever panel is visible.
            var root = new Grid();
            BuildFullPanel();
            BuildSlimPanel();
            root.Children.Add(_fullPanel);
            root.Children.Add(_slimPanel);
            root.Children.Add(BuildCornerBrackets());
            root.Children.Add(BuildHealthPill());
            outer.Child = root;
            Content = outer;
        }

        private void BuildFullPanel() {
            _fullPanel = new Grid { Margin = new Thickness(16, 11, 16, 13) };
            _fullPanel.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            _fullPanel.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            // Header : point + MONITORING … [−] [⤡] [×]
            var header = new Grid();
            var head = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
            head.Children.Add(new Ellipse {
                Width = 7, Height = 7, Margin = new Thickness(0, 0, 7, 0), Fill = CyanBrush,
                VerticalAlignment = VerticalAlignment.Center,
                Effect = new DropShadowEffect { Color = Cyan, BlurRadius = 8, ShadowDepth = 0, Opacity = 0.9 }
            });
            head.Children.Add(new TextBlock {
                Text = "MONITORING", FontFamily = Ui, FontSize = 12, FontWeight = FontWeights.Bold,
                Foreground = CyanBrush, VerticalAlignment = VerticalAlignment.Center
            });
            var actions = new StackPanel {
                Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right
            };
            // Sets the flag, swaps the panels and saves at once, so compact mode survives a
            // restart.
            actions.Children.Add(MakeIconButton("⎯", "Réduire", () => { _compact = true; ApplyCompact(); SavePosition(); }));
            actions.Children.Add(MakeIconButton("⤡", "Coller au bord (cycle)", CycleDock));
            actions.Children.Add(MakeIconButton("✕", "Fermer", () => Close()));
            header.Children.Add(head);
            header.Children.Add(actions);
            Grid.SetRow(header, 0);
            _fullPanel.Children.Add(header);

            // Grille 3x2 des métriques live
            var grid = new Grid { Margin = new Thickness(0, 8, 58, 0) };
            for (int c = 0; c < 3; c++) grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition());
            // Each call fills one value field through its out parameter; the sensor and network
            // handlers later write only to these six TextBlocks.
            AddTile(grid, 0, 0, "CPU", "%", out _cpuVal);
            AddTile(grid, 0, 1, "RAM", "%", out _ramVal);
            AddTile(grid, 0, 2, "TEMP", "°C", out _tempVal);
            AddTile(grid, 1, 0, "PING", "ms", out _pingVal);
            AddTile(grid, 1, 1, "↓", "Mb/s", out _downVal);
            AddTile(grid, 1, 2, "↑", "Mb/s", out _upVal);
            Grid.SetRow(grid, 1);
            _fullPanel.Children.Add(grid);
        }

        /// <summary>
        /// Builds one tile as a small label above a value and unit; the value starts as "—" in
        /// Muted and carries a DropShadowEffect that SetVal later recolors to match the text.
        /// </summary>
        internal static void AddTile(Grid grid, int row, int col, string label, string unit, out TextBlock value) {
            var cell = new StackPanel {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(2, 4, 2, 4)
            };
            cell.Children.Add(new TextBlock {
                Text = label, FontFamily = Ui, FontSize = 9, FontWeight = FontWeights.SemiBold,
                Foreground = Faint, HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 0, 0, -1)
            });
            var valLine = new StackPanel {
                Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center
            };
            value = new TextBlock {
                Text = "—", FontFamily = Mono, FontSize = 22, FontWeight = FontWeights.Bold,
                Foreground = Muted,
                Effect = new DropShadowEffect { Color = Cyan, BlurRadius = 8, ShadowDepth = 0, Opacity = 0.35 }
            };
            valLine.Children.Add(value);
            valLine.Children.Add(new TextBlock {
                Text = unit, FontFamily = Ui, FontSize = 9, Foreground = Faint,
                VerticalAlignment = VerticalAlignment.Bottom, Margin = new Thickness(2, 0, 0, 3)
            });
            cell.Children.Add(valLine);
            Grid.SetRow(cell, row);
            Grid.SetColumn(cell, col);
            grid.Children.Add(cell);
        }

        private void BuildSlimPanel() {
            // Starts collapsed; ApplyCompact toggles it against the full panel. The text column
            // takes the remaining width and the two buttons size to content.
            _slimPanel = new Border { Visibility = Visibility.Collapsed };
            var g = new Grid { Margin = new Thickness(14, 0, 8, 0) };
            g.ColumnDefinitions.Add(new ColumnDefinition());
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            _slimText = new TextBlock {
                FontFamily = Mono, FontSize = 12, Foreground = Muted,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(_slimText, 0);
            g.Children.Add(_slimText);

            // Restores the full layout and saves, mirroring the reduce button in the full header.
            var restore = MakeIconButton("⤢", "Agrandir", () => { _compact = false; ApplyCompact(); SavePosition(); });
            Grid.SetColumn(restore, 1);
            g.Children.Add(restore);

            var close = MakeIconButton("✕", "Fermer", () => Close());
            Grid.SetColumn(close, 2);
            g.Children.Add(close);

            _slimPanel.Child = g;
        }

        private UIElement BuildCornerBrackets() {
            // The holder is not hit-testable, so clicks on the brackets fall through to the outer
            // border and still start a drag.
            var holder = new Grid { IsHitTestVisible = false, Margin = new Thickness(7) };
            // Each 14 by 14 polyline draws an L shape whose corner points outward into its own
            // corner of the window.
            holder.Children.Add(Bracket(new[] { new Point(0, 14), new Point(0, 0), new Point(14, 0) },
                HorizontalAlignment.Left, VerticalAlignment.Top));
            holder.Children.Add(Bracket(new[] { new Point(0, 0), new Point(14, 0), new Point(14, 14) },
                HorizontalAlignment.Right, VerticalAlignment.Top));
            holder.Children.Add(Bracket(new[] { new Point(0, 0), new Point(0, 14), new Point(14, 14) },
                HorizontalAlignment.Left, VerticalAlignment.Bottom));
            holder.Children.Add(Bracket(new[] { new Point(14, 0), new Point(14, 14), new Point(0, 14) },
                HorizontalAlignment.Right, VerticalAlignment.Bottom));
            return holder;
        }

        private static Polyline Bracket(Point[] pts, HorizontalAlignment ha, VerticalAlignment va) {
            var pc = new PointCollection();
            foreach (var p in pts) pc.Add(p);
            return new Polyline {
                Points = pc,
                Stroke = new SolidColorBrush(Color.FromArgb(150, Cyan.R, Cyan.G, Cyan.B)),
                StrokeThickness = 1.6, Width = 14, Height = 14,
                HorizontalAlignment = ha, VerticalAlignment = va, IsHitTestVisible = false
            };
        }

        // ── Pastille humeur : score 0-100 synthétisé + glyphe alternant ──
        private UIElement BuildHealthPill() {
            // The score and the glyph share one cell; StartPillLoop cross-fades their opacities so
            // only one is readable at a time.
            _pillScore = new TextBlock {
                Text = "—", FontFamily = Mono, FontSize = 19, FontWeight = FontWeights.Bold,
                Foreground = Muted, HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            _pillGlyphText = new TextBlock {
                Text = "", FontFamily = Ui, FontSize = 26, FontWeight = FontWeights.Bold, Foreground = Muted,
                Margin = new Thickness(0, -2, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center
            };
            // Used instead of text for the amber state; UpdateHealthPill shows it only when there
            // are ambers and no reds.
            _pillGlyphBar = new Border {
                Width = 20, Height = 5, CornerRadius = new CornerRadius(2.5),
                Background = new SolidColorBrush(Amber), Visibility = Visibility.Collapsed,
                HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center
            };
            // Starts at opacity 0 so the score is shown first, matching the first keyframe of the
            // glyph animation.
            _pillGlyphHost = new Grid { Opacity = 0 };
            _pillGlyphHost.Children.Add(_pillGlyphText);
            _pillGlyphHost.Children.Add(_pillGlyphBar);

            var stack = new Grid();
            stack.Children.Add(_pillScore);
            stack.Children.Add(_pillGlyphHost);
            _healthPill = new Border {
                Width = 56, Height = 56, CornerRadius = new CornerRadius(28),
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Bottom,
                Margin = new Thickness(0, 0, 9, 9),
                Background = MakeBrush("#F00A1420"), BorderBrush = Muted, BorderThickness = new Thickness(1.6),
                Effect = new DropShadowEffect { Color = Cyan, BlurRadius = 16, ShadowDepth = 0, Opacity = 0.4 },
                ToolTip = "Santé instantanée : 100 = tout va bien (CPU, RAM, température, ping)",
                Child = stack
            };
            // The loop starts before any data arrives, so until the first update it alternates "—"
            // with an empty glyph.
            StartPillLoop();
            return _healthPill;
        }

        /// <summary>Score et glyphe alternent toutes les 4.6 s (fondus 0.5 s).</summary>
        private void StartPillLoop() {
            // Local helper that adds one sine-eased keyframe at time t seconds with opacity v.
            void Key(DoubleAnimationUsingKeyFrames a, double t, double v) =>
                a.KeyFrames.Add(new EasingDoubleKeyFrame(v,
                    KeyTime.FromTimeSpan(TimeSpan.FromSeconds(t)), new SineEase { EasingMode = EasingMode.EaseInOut }));
            var sa = new DoubleAnimationUsingKeyFrames {
                Duration = TimeSpan.FromSeconds(4.6), RepeatBehavior = RepeatBehavior.Forever
            };
            var ga = new DoubleAnimationUsingKeyFrames {
                Duration = TimeSpan.FromSeconds(4.6), RepeatBehavior = RepeatBehavior.Forever
            };
            // Score timeline: fully visible 0 to 1.8 s, fades out by 2.3 s, hidden until 4.1 s,
            // back by 4.6 s. The glyph follows the inverse, so the two always cross-fade together.
            Key(sa, 0, 1); Key(ga, 0, 0);
            Key(sa, 1.8, 1); Key(ga, 1.8, 0);
            Key(sa, 2.3, 0); Key(ga, 2.3, 1);
            Key(sa, 4.1, 0); Key(ga, 4.1, 1);
            Key(sa, 4.6, 1); Key(ga, 4.6, 0);
            _pillScore.BeginAnimation(OpacityProperty, sa);
            _pillGlyphHost.BeginAnimation(OpacityProperty, ga);
        }

        /// <summary>
        /// Counts each available metric and how many are amber or red. Example: CPU 70 is amber,
        /// RAM 92 red, temp 55 green, offline ping skipped; measured 3, score 100 − 15 − 45 = 40,
        /// state Red, glyph "!".
        /// </summary>
        private void UpdateHealthPill() {
            int ambers = 0, reds = 0, measured = 0;
            void Acc(Color c) { measured++; if (c == Amber) ambers++; else if (c == Red) reds++; }
            if (_lastCpu >= 0) Acc(CpuColor(_lastCpu));
            if (_lastRam >= 0) Acc(RamColor(_lastRam));
            if (!double.IsNaN(_lastTemp)) Acc(TempColor(_lastTemp));
            if (_online && _lastPing >= 0) Acc(LatencyColor(_lastPing));
            // With nothing measured, everything returns to the neutral look set in
            // BuildHealthPill, including the cyan glow at opacity 0.4.
            if (measured == 0) {
                _healthScore = -1;
                _pillScore.Text = "—"; _pillScore.Foreground = Muted;
                _pillGlyphText.Text = ""; _pillGlyphBar.Visibility = Visibility.Collapsed;
                _healthPill.BorderBrush = Muted;
                if (_healthPill.Effect is DropShadowEffect der) { der.Color = Cyan; der.Opacity = 0.4; }
                return;
            }
            // Clamped at 0: two reds and one amber give 100 − 90 − 15 = −5, shown as 0.
            _healthScore = Math.Max(0, 100 - 15 * ambers - 45 * reds);
            _healthState = reds > 0 ? Red : ambers > 0 ? Amber : Green;
            var accent = new SolidColorBrush(_healthState);
            _pillScore.Text = _healthScore.ToString(CultureInfo.InvariantCulture);
            _pillScore.Foreground = accent;
            _healthPill.BorderBrush = new SolidColorBrush(
                Color.FromArgb(170, _healthState.R, _healthState.G, _healthState.B));
            if (_healthPill.Effect is DropShadowEffect de) { de.Color = _healthState; de.Opacity = 0.45; }
            // The glyph follows the worst state: "!" for any red, the bar for amber only, and a
            // check mark when every measured metric is green.
            if (reds > 0) {
                _pillGlyphText.Text = "!"; _pillGlyphText.Foreground = accent;
                _pillGlyphBar.Visibility = Visibility.Collapsed;
            } else if (ambers > 0) {
                _pillGlyphText.Text = "";
                _pillGlyphBar.Background = accent; _pillGlyphBar.Visibility = Visibility.Visible;
            } else {
                _pillGlyphText.Text = "✓"; _pillGlyphText.Foreground = accent;
                _pillGlyphBar.Visibility = Visibility.Collapsed;
            }
        }

        // ───────────────────────── Données live ───────────────────────────
        // Thread dédié + Dispatcher.BeginInvoke : la sonde capteurs ne bloque
        // pas le thread UI.
        private void SensorLoop(CancellationTokenSource cts) {
            while (!cts.IsCancellationRequested) {
                double cpu = -1, ram = -1, temp = double.NaN;
                try {
                    var data = SensorsLive.GetSensorsData();
                    // Matches metric names exactly; if a name appears twice, the last value wins.
                    foreach (var m in data.SystemMetrics) {
                        if (m.Name == "CPU usage") cpu = m.Value;
                        else if (m.Name == "RAM usage") ram = m.Value;
                    }
                    // Shows the hottest of all reported temperatures.
                    if (data.Temperatures != null && data.Temperatures.Count > 0)
                        temp = data.Temperatures.Max(t => t.Value);
                } catch { }
                // Posting is skipped once cancelled or once the dispatcher is shutting down;
                // BeginInvoke queues work without blocking this thread.
                if (!cts.IsCancellationRequested && !Dispatcher.HasShutdownStarted) {
                    try {
                        Dispatcher.BeginInvoke(new Action(() => {
                            if (IsLoaded) RenderSensors(cpu, ram, temp);
                        }));
                    } catch { }
                }
                // Sleeps about one second but wakes at once on cancellation; any exception from
                // the wait handle ends the loop.
                try { cts.Token.WaitHandle.WaitOne(1000); } catch { break; }
            }
        }

        /// <summary>
        /// Stores the raw values first, because UpdateHealthPill and RenderCompact read the fields
        /// rather than the parameters.
        /// </summary>
        private void RenderSensors(double cpu, double ram, double temp) {
            _lastCpu = cpu; _lastRam = ram; _lastTemp = temp;
            // Colors use the unrounded value while the text is rounded with Math.Round, which
            // rounds halves to even: 59.6 shows "60" but stays green because 59.6 < 60, and 42.5
            // shows "42".
            if (cpu >= 0) { SetVal(_cpuVal, Math.Round(cpu).ToString(CultureInfo.InvariantCulture), CpuColor(cpu)); }
            else SetMuted(_cpuVal);
            if (ram >= 0) { SetVal(_ramVal, Math.Round(ram).ToString(CultureInfo.InvariantCulture), RamColor(ram)); }
            else SetMuted(_ramVal);
            if (!double.IsNaN(temp)) { SetVal(_tempVal, Math.Round(temp).ToString(CultureInfo.InvariantCulture), TempColor(temp)); }
            else SetMuted(_tempVal);
            UpdateHealthPill();
            if (_compact) RenderCompact();
        }

        /// <summary>
        /// Runs on the UI thread; calls from other threads re-post themselves through the
        /// dispatcher and return.
        /// </summary>
        private void OnNetSample(object sender, NetSampleArgs e) {
            // Event reçu hors thread UI : re-posté sur le Dispatcher.
            if (!Dispatcher.CheckAccess()) {
                Dispatcher.BeginInvoke(new Action(() => OnNetSample(sender, e)));
                return;
            }
            _online = e.NetworkAvailable;
            // The ping is stored even when offline, but the pill and compact line ignore it unless
            // _online is true.
            _lastPing = e.LatencyMs;
            if (e.NetworkAvailable && e.LatencyMs >= 0) {
                SetVal(_pingVal, e.LatencyMs.ToString(CultureInfo.InvariantCulture), LatencyColor(e.LatencyMs));
            } else {
                SetMuted(_pingVal);
            }
            // Throughput is always cyan: it has no thresholds and does not count toward the health
            // score.
            SetVal(_downVal, FormatMbps(e.DownloadMbps), Cyan);
            SetVal(_upVal, FormatMbps(e.UploadMbps), Cyan);
            UpdateHealthPill();
            if (_compact) RenderCompact();
        }

        /// <summary>
        /// Rebuilds the whole line from stored fields each time: score (prefixed "! " when red),
        /// CPU, RAM, temperature and ping, each as a faint label, a bold colored value and a
        /// spacer; missing metrics are skipped.
        /// </summary>
        private void RenderCompact() {
            _slimText.Inlines.Clear();
            if (_healthScore >= 0) {
                Seg("", (_healthState == Red ? "! " : "") + _healthScore, _healthState);
            }
            if (_lastCpu >= 0) Seg("CPU", Math.Round(_lastCpu) + "%", CpuColor(_lastCpu));
            if (_lastRam >= 0) Seg("RAM", Math.Round(_lastRam) + "%", RamColor(_lastRam));
            if (!double.IsNaN(_lastTemp)) Seg("", Math.Round(_lastTemp) + "°", TempColor(_lastTemp));
            if (_online && _lastPing >= 0) Seg("", _lastPing + "ms", LatencyColor(_lastPing));

            void Seg(string label, string val, Color c) {
                _slimText.Inlines.Add(Run(label + " ", Faint, 9, false));
                _slimText.Inlines.Add(Run(val, new SolidColorBrush(c), 12, true));
                _slimText.Inlines.Add(Run("  ", Faint, 9, false));
            }
        }

        /// <summary>
        /// Null-tolerant; creates a new brush each call and recolors the glow of tiles that have a
        /// DropShadowEffect.
        /// </summary>
        internal static void SetVal(TextBlock tb, string text, Color c) {
            if (tb == null) return;
            tb.Text = text;
            tb.Foreground = new SolidColorBrush(c);
            if (tb.Effect is DropShadowEffect ds) ds.Color = c;
        }

        /// <summary>
        /// Resets text and color only; the glow keeps the color of the last value shown.
        /// </summary>
        internal static void SetMuted(TextBlock tb) {
            if (tb == null) return;
            tb.Text = "—";
            tb.Foreground = Muted;
        }

        /// <summary>
        /// Negative rates show as 0. Below 10 one decimal is kept (2.34 → "2.3"); from 10 up the
        /// value is rounded half to even (86.5 → "86").
        /// </summary>
        internal static string FormatMbps(float m) {
            if (m < 0) m = 0;
            return m < 10
                ? m.ToString("0.0", CultureInfo.InvariantCulture)    // 0.4, 2.3
                : Math.Round(m).ToString(CultureInfo.InvariantCulture); // 87, 240
        }

        // ───────────────────────── Seuils couleur ─────────────────────────
        private static Color CpuColor(double p) => p < 60 ? Green : p < 85 ? Amber : Red;
        private static Color RamColor(double p) => p < 70 ? Green : p < 90 ? Amber : Red;
        private static Color TempColor(double t) => t < 60 ? Green : t < 80 ? Amber : Red;
        internal static Color LatencyColor(int ms) => ms < 40 ? Green : ms < 100 ? Amber : Red;

        // ───────────────────── Mode compact (ULTRA / slim) ────────────────
        private void ApplyCompact() {
            if (_compact) {
                _fullPanel.Visibility = Visibility.Collapsed;
                _healthPill.Visibility = Visibility.Collapsed;
                _slimPanel.Visibility = Visibility.Visible;
                Width = 300; Height = 34;
                RenderCompact();
            } else {
                _slimPanel.Visibility = Visibility.Collapsed;
                _fullPanel.Visibility = Visibility.Visible;
                _healthPill.Visibility = Visibility.Visible;
                Width = 380; Height = 156;
            }
            if (_snapSide != "none") ApplySnap();
        }

        // ───────────────────── Drag + snap bords ──────────────────────────
        private void OnDragStart(object sender, MouseButtonEventArgs e) {
            if (e.ButtonState != MouseButtonState.Pressed) return;
            try { DragMove(); } catch { return; }
            AutoSnap();
            SavePosition();
        }

        /// <summary>
        /// Uses a 24 px threshold against the work area and tests left, right, top, bottom in that
        /// order, so a window near a corner docks to the left or right side first. Example: Left
        /// within 24 px of wa.Left gives "left", and Top is then clamped.
        /// </summary>
        private void AutoSnap() {
            var wa = SystemParameters.WorkArea;
            const double th = 24;
            if (Left <= wa.Left + th) _snapSide = "left";
            else if (Left + Width >= wa.Right - th) _snapSide = "right";
            else if (Top <= wa.Top + th) _snapSide = "top";
            else if (Top + Height >= wa.Bottom - th) _snapSide = "bottom";
            else _snapSide = "none";
            ApplySnap();
        }

        /// <summary>none → top → right → bottom → left → none au clic sur ⤡.</summary>
        private void CycleDock() {
            _snapSide = _snapSide == "none" ? "top"
                      : _snapSide == "top" ? "right"
                      : _snapSide == "right" ? "bottom"
                      : _snapSide == "bottom" ? "left" : "none";
            ApplySnap();
            SavePosition();
        }

        /// <summary>
        /// Docking pins one axis to the work-area edge and only clamps the other, keeping the
        /// position along the edge.
        /// </summary>
        private void ApplySnap() {
            var wa = SystemParameters.WorkArea;
            switch (_snapSide) {
                case "left": Left = wa.Left; ClampTop(wa); break;
                case "right": Left = wa.Right - Width; ClampTop(wa); break;
                case "top": Top = wa.Top; ClampLeft(wa); break;
                case "bottom": Top = wa.Bottom - Height; ClampLeft(wa); break;
            }
        }

        /// <summary>
        /// Clamps to [min, max] with Max applied last, so a window larger than the work area ends
        /// at the top or left edge.
        /// </summary>
        private void ClampTop(Rect wa) => Top = Math.Max(wa.Top, Math.Min(Top, wa.Bottom - Height));
        private void ClampLeft(Rect wa) => Left = Math.Max(wa.Left, Math.Min(Left, wa.Right - Width));

        // ─────────────────────────── Persistance ──────────────────────────
        private void LoadPosition() {
            var wa = SystemParameters.WorkArea;
            double left = wa.Right - Width - 24, top = wa.Bottom - Height - 24;
            try {
                if (File.Exists(CfgPath)) {
                    string[] p = File.ReadAllText(CfgPath).Split('|');
                    if (p.Length >= 4) {
                        double.TryParse(p[0], NumberStyles.Float, CultureInfo.InvariantCulture, out left);
                        double.TryParse(p[1], NumberStyles.Float, CultureInfo.InvariantCulture, out top);
                        _compact = p[2] == "1";
                        _snapSide = p[3];
                    }
                }
            } catch { }
            // Keeps at least 60 px of width and 40 px of height inside the work area, even if the
            // saved position came from a larger screen setup.
            Left = Math.Max(wa.Left, Math.Min(left, wa.Right - 60));
            Top = Math.Max(wa.Top, Math.Min(top, wa.Bottom - 40));
        }

        /// <summary>
        /// Called after a drag, dock cycling, reduce, restore and close; coordinates are rounded to
        /// whole pixels, the file is overwritten, and any I/O error is ignored.
        /// </summary>
        private void SavePosition() {
            try {
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(CfgPath));
                string s = string.Join("|",
                    Left.ToString("0", CultureInfo.InvariantCulture),
                    Top.ToString("0", CultureInfo.InvariantCulture),
                    _compact ? "1" : "0", _snapSide);
                File.WriteAllText(CfgPath, s);
            } catch { }
        }

        // ─────────────────────────── Helpers UI ───────────────────────────
        internal static Border MakeIconButton(string glyph, string tip, Action action) {
            var b = new Border {
                Width = 22, Height = 22, Margin = new Thickness(4, 0, 0, 0),
                CornerRadius = new CornerRadius(4),
                Background = Brushes.Transparent, Cursor = Cursors.Hand, ToolTip = tip,
                Child = new TextBlock {
                    Text = glyph, FontFamily = Ui, FontSize = 13, Foreground = Muted,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                }
            };
            // Hover shows a faint cyan fill at alpha 28; leaving restores transparency.
            b.MouseEnter += (s, e) => b.Background = new SolidColorBrush(
                Color.FromArgb(28, Cyan.R, Cyan.G, Cyan.B));
            b.MouseLeave += (s, e) => b.Background = Brushes.Transparent;
            b.MouseLeftButtonDown += (s, e) => e.Handled = true; // ne pas démarrer le drag
            b.MouseLeftButtonUp += (s, e) => { e.Handled = true; action(); };
            return b;
        }

        /// <summary>
        /// Builds one formatted inline for RenderCompact; bold is used for the value, normal weight
        /// for labels and spacers.
        /// </summary>
        private static Run Run(string text, Brush brush, double size, bool bold = false) =>
            new Run(text) { Foreground = brush, FontSize = size,
                            FontWeight = bold ? FontWeights.Bold : FontWeights.Normal };

        internal static SolidColorBrush MakeBrush(string hex) =>
            new SolidColorBrush(Hex(hex));

        /// <summary>
        /// Accepts strings like "#RRGGBB" or "#AARRGGBB"; ColorConverter throws on anything it
        /// cannot parse, and static fields built through it would then fail type initialization.
        /// </summary>
        private static Color Hex(string hex) => (Color)ColorConverter.ConvertFromString(hex);
    }
}
