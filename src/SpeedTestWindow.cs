/*
 * Shows a borderless speed-test dialog whose whole UI is built in code: a 270° speedometer gauge,
 * a large Mbps readout, three result cards and a start/cancel button. Clicking the button resets
 * the display and calls SpeedTestService.Start. The service's static Progress event then drives
 * OnProgress, which moves to the UI thread, updates cards and labels, and sets _targetMbps. A
 * per-frame CompositionTarget.Rendering handler eases _displayMbps toward that target, grows the
 * scale ceiling and moves the needle, value arc and lead dot, and unsubscribes itself once no test
 * runs and both values are zero. Closing the window unhooks both events and cancels any running
 * test.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using DiagHubv2.Services;

namespace DiagHubv2
{
    /// <summary>
    /// SpeedTest window: speedometer gauge with animated needle, live Mbps
    /// and a Ping / Download / Upload result strip. The measurement itself is
    /// done by <see cref="SpeedTestService"/>.
    /// The UI is built in code.
    /// </summary>
    public class SpeedTestWindow : Window
    {
        // ---- palette ----
        private static readonly System.Windows.Media.Color Cyan  = Hex("#22D3EE");
        private static readonly Color Green = Hex("#34D399");
        private static readonly Color Amber = Hex("#F59E0B");
        private static readonly Color Red   = Hex("#EF4444");
        /// <summary>
        /// Brush strings use #AARRGGBB, so the leading byte is opacity; Muted and Faint are the
        /// same colour at different opacities, and BorderCyan is Cyan at alpha 0x33.
        /// </summary>
        private static readonly Brush Muted  = MakeBrush("#B3B4D7E1");
        private static readonly Brush Faint  = MakeBrush("#66B4D7E1");
        private static readonly Brush BorderCyan = MakeBrush("#3322D3EE");

        /// <summary>
        /// Both fonts are loaded from the application's packaged Fonts folder, selected by the
        /// family name after the '#'.
        /// </summary>
        private static readonly FontFamily Mono = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono");
        private static readonly FontFamily Ui = new FontFamily("pack://application:,,,/Fonts/#Inter Tight");

        // gauge geometry (gauge canvas 400 x 326 , origin 0)
        private const double CX = 200, CY = 192, R = 142;
        private const double Start = 135.0, Sweep = 270.0;   // gauge from 7:30 clockwise to 4:30
        private const double RedFrom = 0.82;                 // last 18 % of the scale is red

        // animation state
        private double _displayMbps, _targetMbps;
        /// <summary>
        /// Mirrors whether OnRender is attached to CompositionTarget.Rendering, so StartRendering
        /// and StopRendering never add or remove the handler twice.
        /// </summary>
        private bool _rendering;
        private double _scale = 100;          // current full-scale value (Mbps at sweep max)
        /// <summary>
        /// Fraction last drawn into the arc and lead dot; -1 lies outside the 0..1 range, so the
        /// next frame always redraws them.
        /// </summary>
        private double _lastFrac = -1;

        // gauge visuals
        private RotateTransform _needleRot;
        private Polygon _needle;
        private Path _valueArc;
        private Ellipse _lead, _hub;
        private TextBlock _bigNum;            // centered readout
        private TextBlock _phaseLabel;        // under the readout
        private TextBlock[] _tickLabels;

        // result cards
        private TextBlock _pingVal, _dlVal, _ulVal;
        private Border _pingCard, _dlCard, _ulCard;
        private Border _startBtn;
        private TextBlock _startLabel;

        /// <summary>
        /// Last phase received from the service; OnRender reads it to decide whether the big
        /// readout follows the animated value.
        /// </summary>
        private SpeedPhase _phase;
        /// <summary>
        /// Colours the needle, value arc, lead dot and hub through ApplyAccentBrushes; it turns
        /// green during upload and back to cyan on download or completion.
        /// </summary>
        private Color _accent = Cyan;

        public SpeedTestWindow()
        {
            // With no system frame and transparency allowed, the rounded shell Border built in
            // BuildUi is the whole visible window, so the HUD bar has to supply dragging and
            // closing.
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            Background = Brushes.Transparent;
            ShowInTaskbar = false;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Width = 440;
            Height = 560;
            Title = "DiagHub : Test de débit";

            // The UI must exist before Loaded fires, because LayoutScale and OnProgress write to
            // the tick labels and card fields created here.
            BuildUi();

            Loaded += (s, e) =>
            {
                // Progress is a static event, so it holds this window's handler until the Closed
                // handler removes it; the subscription therefore spans only Loaded to Closed.
                SpeedTestService.Progress += OnProgress;
                // Tick labels get their text and position only here and when the scale changes;
                // before this call they are empty.
                LayoutScale();
            };
            Closed += (s, e) =>
            {
                SpeedTestService.Progress -= OnProgress;
                StopRendering();
                // Closing during a run cancels the measurement instead of leaving it running with
                // no window to report to.
                if (SpeedTestService.IsRunning) SpeedTestService.Cancel();
            };
        }

        // ============================ UI construction ============================

        private void BuildUi()
        {
            // shell
            var bg = new RadialGradientBrush
            {
                GradientOrigin = new Point(0.5, 0.36), Center = new Point(0.5, 0.36),
                RadiusX = 1.05, RadiusY = 1.05
            };
            bg.GradientStops.Add(new GradientStop(Hex("#FF0C1A28"), 0.0));
            bg.GradientStops.Add(new GradientStop(Hex("#FF060A12"), 0.6));
            bg.GradientStops.Add(new GradientStop(Hex("#FF03050B"), 1.0));

            var shell = new Border
            {
                Background = bg,
                BorderBrush = BorderCyan,
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(16),
                Effect = new System.Windows.Media.Effects.DropShadowEffect
                {
                    Color = Cyan, BlurRadius = 32, ShadowDepth = 0, Opacity = 0.30
                }
            };

            // All four rows are Auto, so each takes its content's height; the fixed 400 x 326
            // gauge sets most of the layout.
            var root = new Grid { Margin = new Thickness(20, 14, 20, 18) };
            root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });   // HUD bar
            root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });   // gauge
            root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });   // results
            root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });   // start button

            // --- HUD bar (title + close + drag) ---
            var hud = new Grid { Margin = new Thickness(0, 0, 0, 2) };
            // DragMove throws when the left button is not pressed, so the call is guarded by the
            // state check and any exception is ignored.
            hud.MouseLeftButtonDown += (s, e) => { if (e.ButtonState == MouseButtonState.Pressed) { try { DragMove(); } catch { } } };

            var titlePanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                VerticalAlignment = VerticalAlignment.Center
            };
            titlePanel.Children.Add(new Ellipse
            {
                Width = 7, Height = 7, Margin = new Thickness(0, 0, 7, 0),
                Fill = new SolidColorBrush(Cyan),
                Effect = new System.Windows.Media.Effects.DropShadowEffect { Color = Cyan, BlurRadius = 8, ShadowDepth = 0, Opacity = 0.9 }
            });
            titlePanel.Children.Add(new TextBlock
            {
                Text = "TEST DE DÉBIT",
                FontFamily = Ui, FontSize = 13, FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(Cyan)
            });
            hud.Children.Add(titlePanel);

            var closeBtn = new Border
            {
                Width = 24, Height = 24,
                HorizontalAlignment = HorizontalAlignment.Right,
                CornerRadius = new CornerRadius(4),
                Cursor = System.Windows.Input.Cursors.Hand,
                Background = Brushes.Transparent,
                ToolTip = "Fermer"
            };
            closeBtn.Child = new TextBlock
            {
                Text = "✕", FontFamily = Ui, FontSize = 14, Foreground = Muted,
                HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center
            };
            // Hover tint is cyan at alpha 28 of 255, a faint square behind the ✕.
            closeBtn.MouseEnter += (s, e) => closeBtn.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(28, Cyan.R, Cyan.G, Cyan.B));
            closeBtn.MouseLeave += (s, e) => closeBtn.Background = Brushes.Transparent;
            // The press is handled so it does not reach the HUD's DragMove, which would swallow
            // the release.
            closeBtn.MouseLeftButtonDown += (s, e) => e.Handled = true;
            closeBtn.MouseLeftButtonUp += (s, e) => Close();
            hud.Children.Add(closeBtn);

            Grid.SetRow(hud, 0);
            root.Children.Add(hud);

            // --- gauge ---
            var gauge = BuildGauge();
            Grid.SetRow(gauge, 1);
            root.Children.Add(gauge);

            // --- result strip ---
            var results = new Grid { Margin = new Thickness(0, 4, 0, 0) };
            results.ColumnDefinitions.Add(new ColumnDefinition());
            results.ColumnDefinitions.Add(new ColumnDefinition());
            results.ColumnDefinitions.Add(new ColumnDefinition());

            // Each card builder returns its Border and hands back the value TextBlock through out,
            // so later updates write to _pingVal, _dlVal and _ulVal while SetActiveCard restyles
            // the Borders.
            _pingCard = BuildResultCard("PING", "ms", Cyan, out _pingVal);
            _dlCard = BuildResultCard("DOWNLOAD", "Mbps", Cyan, out _dlVal);
            _ulCard = BuildResultCard("UPLOAD", "Mbps", Green, out _ulVal);
            Grid.SetColumn(_pingCard, 0);
            Grid.SetColumn(_dlCard, 1);
            Grid.SetColumn(_ulCard, 2);
            results.Children.Add(_pingCard);
            results.Children.Add(_dlCard);
            results.Children.Add(_ulCard);

            Grid.SetRow(results, 2);
            root.Children.Add(results);

            // --- start button ---
            var startWrap = new StackPanel { Margin = new Thickness(0, 14, 0, 0) };
            // The start button is a Border clicked on mouse-up; OnStartClick decides whether it
            // starts or cancels, and its look is switched between OnStartClick's muted cancel
            // style and SetStartReady's filled style.
            _startBtn = new Border
            {
                Background = new SolidColorBrush(Cyan),
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(0, 12, 0, 12),
                Cursor = System.Windows.Input.Cursors.Hand,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Effect = new System.Windows.Media.Effects.DropShadowEffect { Color = Cyan, BlurRadius = 16, ShadowDepth = 0, Opacity = 0.45 }
            };
            _startLabel = new TextBlock
            {
                Text = "DÉMARRER LE TEST",
                FontFamily = Ui, FontSize = 13, FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(Hex("#04070D")),
                HorizontalAlignment = HorizontalAlignment.Center
            };
            _startBtn.Child = _startLabel;
            _startBtn.MouseLeftButtonUp += (s, e) => OnStartClick();
            startWrap.Children.Add(_startBtn);

            startWrap.Children.Add(new TextBlock
            {
                Text = "~330 Mo max · serveur le plus proche (Cloudflare)",
                FontFamily = Ui, FontSize = 10, Foreground = Faint,
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 8, 0, 0)
            });

            Grid.SetRow(startWrap, 3);
            root.Children.Add(startWrap);

            shell.Child = root;
            Content = shell;
        }

        private FrameworkElement BuildGauge()
        {
            // Drawn parts sit on a fixed 400 x 326 Canvas, overlaid in a Grid by the text readout;
            // every coordinate below is relative to the pivot (CX, CY) = (200, 192).
            var g = new Grid { Width = 400, Height = 326 };
            var surface = new Canvas { Width = 400, Height = 326 };

            // ambient glow
            double gw = 269.8;
            // The glow ellipse is 269.8 wide, centred on the pivot, fading from cyan at alpha 0x2E
            // in the middle to fully transparent at its rim.
            var glow = new RadialGradientBrush
            {
                GradientOrigin = new Point(0.5, 0.5), Center = new Point(0.5, 0.5),
                RadiusX = 0.5, RadiusY = 0.5
            };
            glow.GradientStops.Add(new GradientStop(System.Windows.Media.Color.FromArgb(0x2E, Cyan.R, Cyan.G, Cyan.B), 0));
            glow.GradientStops.Add(new GradientStop(System.Windows.Media.Color.FromArgb(0x00, Cyan.R, Cyan.G, Cyan.B), 1));
            var glowEl = new Ellipse { Width = gw, Height = gw, Fill = glow };
            surface.Children.Add(glowEl.At(CX - gw / 2, CY - gw / 2));

            // outer chrome bezel
            var bezel = new LinearGradientBrush(Hex("#3A4D58"), Hex("#070E16"),
                new Point(0.15, 0), new Point(0.85, 1));
            // The bezel (diameter 344, radius 172) and the thin ring (diameter 320, radius 160)
            // both lie outside the gauge arc of radius R = 142.
            double bd = 344;
            var bezelEl = new Ellipse
            {
                Width = bd, Height = bd, Stroke = bezel, StrokeThickness = 5,
                Fill = Brushes.Transparent
            };
            surface.Children.Add(bezelEl.At(CX - bd / 2, CY - bd / 2));

            double td = 320;
            var trackEl = new Ellipse
            {
                Width = td, Height = td,
                Stroke = MakeBrush("#2622D3EE"), StrokeThickness = 1.4, Fill = Brushes.Transparent
            };
            surface.Children.Add(trackEl.At(CX - td / 2, CY - td / 2));

            // gauge track
            surface.Children.Add(new Path
            {
                Stroke = MakeBrush("#2622D3EE"),
                StrokeThickness = 13,
                StrokeStartLineCap = PenLineCap.Round,
                StrokeEndLineCap = PenLineCap.Round,
                Data = Arc(CX, CY, R, Start, Sweep)
            });

            // red zone arc (display only)
            surface.Children.Add(new Path
            {
                Stroke = new SolidColorBrush(System.Windows.Media.Color.FromArgb(160, Red.R, Red.G, Red.B)),
                StrokeThickness = 13,
                StrokeStartLineCap = PenLineCap.Round,
                StrokeEndLineCap = PenLineCap.Round,
                Data = Arc(CX, CY, R, Start + Sweep * RedFrom, Sweep * (1 - RedFrom))
            });

            // value arc
            _valueArc = new Path
            {
                StrokeThickness = 13,
                StrokeStartLineCap = PenLineCap.Round,
                StrokeEndLineCap = PenLineCap.Round,
                Effect = new System.Windows.Media.Effects.DropShadowEffect { Color = Cyan, BlurRadius = 16, ShadowDepth = 0, Opacity = 0.9 }
            };
            // The value arc starts with no Data and no Stroke: OnRender supplies its geometry and
            // ApplyAccentBrushes its gradient. It is added after the full track and the red zone,
            // which runs from 356.4° for 48.6° (0.82 to 1.0 of the sweep), so the lit part draws
            // over both.
            surface.Children.Add(_valueArc);

            // tick marks
            for (int i = 0; i <= 20; i++)
            {
                // 21 ticks spaced 13.5° apart (270 / 20); every fifth one, at i = 0, 5, 10, 15 and
                // 20, is major and lines up with one of the five labels that LayoutScale places.
                double deg = Start + i * (Sweep / 20);
                bool major = i % 5 == 0;
                // Ticks run inward from radius 139: majors start at R - 18 = 124 and minors at R -
                // 9 = 133, so majors are twice as long.
                var o = Polar(CX, CY, R - (major ? 18 : 9), deg);
                var ip = Polar(CX, CY, 139, deg);
                surface.Children.Add(new System.Windows.Shapes.Line
                {
                    X1 = o.X, Y1 = o.Y, X2 = ip.X, Y2 = ip.Y,
                    Stroke = new SolidColorBrush(System.Windows.Media.Color.FromArgb(major ? (byte)220 : (byte)95, 205, 235, 245)),
                    StrokeThickness = major ? 2.6 : 1.2
                });
            }

            // scale labels (5)
            _tickLabels = new TextBlock[5];
            // Labels are created empty here; LayoutScale fills in their text and positions and is
            // re-run whenever the scale ceiling changes.
            for (int i = 0; i < 5; i++)
            {
                _tickLabels[i] = new TextBlock
                {
                    FontFamily = Mono, FontSize = 12, Foreground = Muted,
                    TextAlignment = TextAlignment.Center, Width = 46
                };
                surface.Children.Add(_tickLabels[i]);
            }

            // needle (drawn pointing right, CENTER OVER the hub, rotated)
            _needle = new Polygon
            {
                Points = new PointCollection
                {
                    new Point(178, CY), new Point(CX, 185), new Point(334, CY), new Point(CX, 199)
                },
                Effect = new System.Windows.Media.Effects.DropShadowEffect { Color = Cyan, BlurRadius = 12, ShadowDepth = 0, Opacity = 0.9 }
            };
            // The needle is a thin diamond drawn along angle 0, pointing right: tail at x 178, 22
            // behind the pivot, and tip at x 334, 134 ahead and so 8 inside R, 14 pixels tall.
            // Rotating it about (CX, CY) by Start puts it on the zero mark, and OnRender later
            // sets Angle to Start + frac × Sweep.
            _needleRot = new RotateTransform(Start, CX, CY);
            _needle.RenderTransform = _needleRot;
            surface.Children.Add(_needle);

            // lead dot at the needle tip
            _lead = new Ellipse
            {
                Width = 14, Height = 14, Visibility = Visibility.Collapsed,
                Effect = new System.Windows.Media.Effects.DropShadowEffect { Color = Cyan, BlurRadius = 16, ShadowDepth = 0, Opacity = 1.0 }
            };
            // The lead dot starts collapsed; OnRender centres its 14-pixel box on the end of the
            // value arc and shows it only once the fraction reaches 0.01.
            surface.Children.Add(_lead);

            // center pivot hub
            _hub = new Ellipse
            {
                Width = 26, Height = 26,
                Fill = new RadialGradientBrush(Hex("#FF18313B"), Hex("#FF070E16")),
                Stroke = new SolidColorBrush(Cyan), StrokeThickness = 2
            };
            // Added after the needle, so in the Canvas the hub draws over the needle's base at the
            // pivot.
            surface.Children.Add(_hub.At(CX - 13, CY - 13));

            // centered big value readout over the lower gauge area
            var readout = new StackPanel
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 82, 0, 0)
            };
            // The readout stack is centred in the gauge Grid and pushed 82 down by its top margin,
            // so it sits below the pivot in the open bottom of the 270° dial.
            _bigNum = new TextBlock
            {
                Text = "0", FontFamily = Mono, FontSize = 48, FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(Cyan), HorizontalAlignment = HorizontalAlignment.Center,
                Effect = new System.Windows.Media.Effects.DropShadowEffect { Color = Cyan, BlurRadius = 18, ShadowDepth = 0, Opacity = 0.7 }
            };
            readout.Children.Add(_bigNum);
            readout.Children.Add(new TextBlock
            {
                Text = "Mbps", FontFamily = Ui, FontSize = 12, Foreground = Faint,
                HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, -4, 0, 0)
            });
            _phaseLabel = new TextBlock
            {
                Text = "Prêt", FontFamily = Ui, FontSize = 11, FontWeight = FontWeights.SemiBold,
                Foreground = Muted, HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 6, 0, 0)
            };
            readout.Children.Add(_phaseLabel);

            g.Children.Add(surface);
            g.Children.Add(readout);

            // ApplyAccentBrushes casts the needle, arc and lead Effects to DropShadowEffect, so it
            // can only run after all of them exist with those effects set, as they are by this
            // point.
            ApplyAccentBrushes();
            return g;
        }

        /// <summary>
        /// Builds one card of label, value and unit. The value starts as an em dash until a result
        /// arrives, and the faint border set here is the same one Highlight restores when a card is
        /// switched off.
        /// </summary>
        private Border BuildResultCard(string label, string unit, Color accent, out TextBlock valueRef)
        {
            var card = new Border
            {
                Background = MakeBrush("#660B1622"),
                BorderBrush = MakeBrush("#1A22D3EE"),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(6, 8, 6, 8),
                Margin = new Thickness(4, 0, 4, 0)
            };
            var panel = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center };
            panel.Children.Add(new TextBlock
            {
                Text = label, FontFamily = Ui, FontSize = 9, FontWeight = FontWeights.SemiBold,
                Foreground = Faint, HorizontalAlignment = HorizontalAlignment.Center
            });
            valueRef = new TextBlock
            {
                Text = "—", FontFamily = Mono, FontSize = 18, FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(accent), HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 2, 0, 0)
            };
            panel.Children.Add(valueRef);
            panel.Children.Add(new TextBlock
            {
                Text = unit, FontFamily = Ui, FontSize = 9, Foreground = Faint,
                HorizontalAlignment = HorizontalAlignment.Center
            });
            card.Child = panel;
            return card;
        }

        // ============================ control ============================

        private void OnStartClick()
        {
            // While a test runs the same button acts as cancel. It keeps the cancel look until
            // OnProgress receives a Done, Error or other non-measuring phase and calls
            // SetStartReady.
            if (SpeedTestService.IsRunning)
            {
                SpeedTestService.Cancel();
                return;
            }

            // reset display
            _scale = 100;
            // The reset runs before Start: the ceiling returns to 100 with labels 0, 25, 50, 75,
            // 100, results from a previous run are cleared, and the ping value loses its latency
            // colour.
            _displayMbps = 0;
            _targetMbps = 0;
            _lastFrac = -1;
            LayoutScale();
            _pingVal.Text = "—";
            _pingVal.Foreground = Muted;
            _dlVal.Text = "—";
            _ulVal.Text = "—";
            _bigNum.Text = "0";
            // The ping card is highlighted straight away, ahead of the first Progress report.
            SetActiveCard(SpeedPhase.Latency);

            // Rendering is hooked before the service starts so the first reported speed is already
            // animated; OnRender unhooks itself only when no test is running.
            StartRendering();
            SpeedTestService.Start();

            // button becomes a cancel button
            _startLabel.Text = "ANNULER";
            _startBtn.Background = MakeBrush("#660B1622");
            _startBtn.Effect = null;
            _startLabel.Foreground = Muted;
        }

        /// <summary>
        /// Progress may arrive off the UI thread; in that case the same call is queued on the
        /// Dispatcher and this one returns, so everything below runs on the UI thread.
        /// </summary>
        private void OnProgress(object sender, SpeedProgress p)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => OnProgress(sender, p)));
                return;
            }

            // Stored for OnRender, which copies the animated value into the big readout only
            // during Download and Upload.
            _phase = p.Phase;

            // A negative LatencyMs leaves the ping card untouched. Zero or more is shown and
            // coloured green under 40 ms, amber under 100 ms and red from 100 ms up, so 55 ms is
            // amber.
            if (p.LatencyMs >= 0)
            {
                _pingVal.Text = p.LatencyMs.ToString(CultureInfo.InvariantCulture);
                _pingVal.Foreground = new SolidColorBrush(LatencyColor(p.LatencyMs));
            }

            if (p.Phase == SpeedPhase.Download || p.Phase == SpeedPhase.Upload)
            {
                // re-accent to the test type (download = cyan, upload = green)
                _accent = p.Phase == SpeedPhase.Upload ? Green : Cyan;
                // Brushes are rebuilt on every Download or Upload report, not only when the phase
                // changes.
                ApplyAccentBrushes();

                // Only the target moves here; OnRender eases the needle and readout toward it
                // frame by frame.
                _targetMbps = p.InstantMbps;

                // A message from the service takes priority over the default phase text.
                _phaseLabel.Text = p.Message
                    ?? (p.Phase == SpeedPhase.Download ? "Téléchargement…" : "Envoi…");
                SetActiveCard(p.Phase);
            }
            else if (p.Phase == SpeedPhase.Latency)
            {
                _phaseLabel.Text = p.Message ?? "Mesure de la latence…";
                SetActiveCard(SpeedPhase.Latency);
            }
            else if (p.Phase == SpeedPhase.Done)
            {
                // Done writes the final DownloadMbps and UploadMbps figures rather than the last
                // animated value. The big readout keeps the download result because OnRender stops
                // updating it outside Download and Upload.
                _dlVal.Text = Fmt(p.DownloadMbps);
                _ulVal.Text = Fmt(p.UploadMbps);

                _phaseLabel.Text = "Terminé";
                _bigNum.Text = Fmt(p.DownloadMbps);
                _bigNum.Foreground = new SolidColorBrush(Cyan);

                // reset all highlights to cyan, ease back to zero
                _accent = Cyan;
                ApplyAccentBrushes();
                // A zero target lets OnRender ease the needle back to zero, after which it
                // unsubscribes because no test is running.
                _targetMbps = 0;
                SetActiveCard(SpeedPhase.Idle);

                SetStartReady("RELANCER");
            }
            else if (p.Phase == SpeedPhase.Error)
            {
                // Error keeps the current accent and card highlight; only the label, the needle
                // target and the button change.
                _phaseLabel.Text = "Erreur réseau";
                _targetMbps = 0;

                SetStartReady("RÉESSAYER");
            }
            else
            {
                // Any other phase, such as Idle, resets the label, needle target and highlights,
                // and restores the original start text.
                _phaseLabel.Text = p.Message ?? "Prêt";
                _targetMbps = 0;
                SetActiveCard(SpeedPhase.Idle);

                SetStartReady("DÉMARRER LE TEST");
            }
        }

        /// <summary>
        /// Restores the button's filled cyan look and glow, undoing the muted cancel style from
        /// OnStartClick; callers differ only in the label text.
        /// </summary>
        private void SetStartReady(string text)
        {
            _startLabel.Text = text;
            _startBtn.Background = new SolidColorBrush(Cyan);
            _startBtn.Effect = new System.Windows.Media.Effects.DropShadowEffect
            {
                Color = Cyan, BlurRadius = 16, ShadowDepth = 0, Opacity = 0.45
            };
            _startLabel.Foreground = new SolidColorBrush(Hex("#04070D"));
        }

        // ============================ animation ============================

        private void StartRendering()
        {
            // The guard keeps OnRender from being attached twice, which would apply the easing
            // step twice per frame.
            if (_rendering) return;
            System.Windows.Media.CompositionTarget.Rendering += OnRender;
            _rendering = true;
        }

        private void StopRendering()
        {
            if (!_rendering) return;
            System.Windows.Media.CompositionTarget.Rendering -= OnRender;
            _rendering = false;
        }

        /// <summary>
        /// Runs once per WPF composition frame while subscribed, on the UI thread, the same thread
        /// on which OnProgress changes the shared fields.
        /// </summary>
        private void OnRender(object sender, EventArgs e)
        {
            // ease-out toward the target
            _displayMbps += (_targetMbps - _displayMbps) * 0.16;
            // Each frame closes 16% of the remaining gap, so from 0 toward 100 the display reads
            // 16, then 29.4, then 40.7. Since that never lands exactly, the value snaps to the
            // target within 0.04, which also lets the idle check below see an exact zero.
            if (Math.Abs(_displayMbps - _targetMbps) < 0.04) _displayMbps = _targetMbps;

            // grow the scale ceiling when we near it
            if (_targetMbps > _scale * 0.95)
            {
                // The ceiling grows from the target, not the displayed value, once the target
                // passes 95% of it. With scale 100 and target 96, 96 × 1.1 = 105.6 snaps to 250
                // and the labels are redrawn. It only grows during a run; OnStartClick resets it
                // to 100.
                _scale = NiceCeiling(_targetMbps * 1.1);
                LayoutScale();
            }

            // frac is clamped to 0..1, so speeds above the ceiling, including anything beyond the
            // top ladder value of 2500, pin the needle at the end of the dial, and a non-positive
            // ceiling gives 0.
            double frac = _scale <= 0 ? 0 : Math.Min(1.0, Math.Max(0, _displayMbps) / _scale);
            _needleRot.Angle = Start + frac * Sweep;

            // Arc geometry and lead position are rebuilt only when the fraction moves by more than
            // 0.0012, about 0.32° of the 270° sweep, so a settled needle does not create a new
            // geometry every frame.
            if (Math.Abs(frac - _lastFrac) > 0.0012)
            {
                // Below 1% (2.7°) the arc is removed and the lead dot hidden, so at rest nothing
                // is drawn over the track.
                _valueArc.Data = frac < 0.01 ? null : Arc(CX, CY, R, Start, frac * Sweep);
                var tip = Polar(CX, CY, R, Start + frac * Sweep);
                Canvas.SetLeft(_lead, tip.X - _lead.Width / 2);
                Canvas.SetTop(_lead, tip.Y - _lead.Height / 2);
                _lead.Visibility = frac < 0.01 ? Visibility.Collapsed : Visibility.Visible;
                _lastFrac = frac;
            }

            if (_phase == SpeedPhase.Download || _phase == SpeedPhase.Upload)
                _bigNum.Text = Fmt(_displayMbps);

            // keep rendering while a test runs or eases; stop once idle
            if (!SpeedTestService.IsRunning && _targetMbps == 0 && _displayMbps == 0)
                StopRendering();
        }

        /// <summary>
        /// soft is the accent at alpha 160. The needle gradient runs from soft at its tail to full
        /// colour at its tip, and the value arc gradient runs from bottom-left to top-right of its
        /// bounds.
        /// </summary>
        private void ApplyAccentBrushes()
        {
            var hot = _accent;
            System.Windows.Media.Color soft = System.Windows.Media.Color.FromArgb(160, _accent.R, _accent.G, _accent.B);

            _needle.Fill = new LinearGradientBrush(soft, hot, new Point(0, 0.5), new Point(1, 0.5));
            ((System.Windows.Media.Effects.DropShadowEffect)_needle.Effect).Color = hot;

            _valueArc.Stroke = new LinearGradientBrush(soft, hot, new Point(0, 1), new Point(1, 0));
            ((System.Windows.Media.Effects.DropShadowEffect)_valueArc.Effect).Color = hot;

            // The lead dot is brightened by adding 70 to each channel, capped at 255; cyan #22D3EE
            // becomes (104, 255, 255).
            _lead.Fill = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, (byte)Math.Min(255, _accent.R + 70), (byte)Math.Min(255, _accent.G + 70), (byte)Math.Min(255, _accent.B + 70)));
            ((System.Windows.Media.Effects.DropShadowEffect)_lead.Effect).Color = hot;

            if (_hub != null) _hub.Stroke = new SolidColorBrush(hot);
        }

        /// <summary>
        /// Lights at most one card: Latency lights ping, Download and Upload light their own cards,
        /// and any other phase, such as Idle, clears all three.
        /// </summary>
        private void SetActiveCard(SpeedPhase phase)
        {
            Highlight(_pingCard, phase == SpeedPhase.Latency, Cyan);
            Highlight(_dlCard, phase == SpeedPhase.Download, Cyan);
            Highlight(_ulCard, phase == SpeedPhase.Upload, Green);
        }

        /// <summary>
        /// On, the card gets a solid accent border and glow; off, it goes back to the faint default
        /// border with no effect. Each call creates new brush and effect objects.
        /// </summary>
        private static void Highlight(Border card, bool on, Color accent)
        {
            card.BorderBrush = on ? new SolidColorBrush(accent) : MakeBrush("#1A22D3EE");
            card.Effect = on ? new System.Windows.Media.Effects.DropShadowEffect
            {
                Color = accent, BlurRadius = 12, ShadowDepth = 0, Opacity = 0.5
            } : null;
        }

        /// <summary>
        /// Places the five labels at 0, ¼, ½, ¾ and the full sweep on radius R + 21 = 163, centring
        /// each 46-wide box by shifting it 23 left and 8 up. With a ceiling of 500 they read 0,
        /// 125, 250, 375, 500.
        /// </summary>
        private void LayoutScale()
        {
            // Returns if called before BuildGauge has created the labels.
            if (_tickLabels == null) return;
            for (int i = 0; i < 5; i++)
            {
                double frac = i / 4.0;
                double val = _scale * frac;
                _tickLabels[i].Text = Math.Round(val).ToString("0", CultureInfo.InvariantCulture);
                var pt = Polar(CX, CY, R + 21, Start + frac * Sweep);
                Canvas.SetLeft(_tickLabels[i], pt.X - 23);
                Canvas.SetTop(_tickLabels[i], pt.Y - 8);
            }
        }

        // ============================ helpers ============================

        private static Color LatencyColor(int ms)
            => ms < 40 ? Green
             : ms < 100 ? Amber : Red;

        /// <summary>
        /// Speeds under 10 keep one decimal and larger ones are rounded to whole numbers, with a
        /// '.' separator from the invariant culture: 9.46 gives 9.5 and 12.6 gives 13.
        /// </summary>
        private static string Fmt(double v)
            => v < 10 ? v.ToString("0.0", CultureInfo.InvariantCulture)
                      : v.ToString("0", CultureInfo.InvariantCulture);

        /// <summary>
        /// Builds an open circular arc drawn clockwise from startDeg over sweepDeg. The large-arc
        /// flag is set for sweeps over 180° so WPF takes the long way round, which the full 270°
        /// track needs.
        /// </summary>
        private static System.Windows.Media.Geometry Arc(double cx, double cy, double r, double startDeg, double sweepDeg)
        {
            var start = Polar(cx, cy, r, startDeg);
            var end = Polar(cx, cy, r, startDeg + sweepDeg);
            var fig = new System.Windows.Media.PathFigure { StartPoint = start, IsClosed = false };
            fig.Segments.Add(new ArcSegment(end, new Size(r, r), 0,
                sweepDeg > 180, SweepDirection.Clockwise, true));
            return new PathGeometry(new[] { fig });
        }

        /// <summary>
        /// Angles are in degrees from the positive x axis. Because screen y grows downward, larger
        /// angles turn clockwise, so 135° is lower left and 405° (45°) is lower right.
        /// </summary>
        private static Point Polar(double cx, double cy, double r, double deg)
        {
            double a = deg * Math.PI / 180.0;
            return new Point(cx + r * Math.Cos(a), cy + r * Math.Sin(a));
        }

        /// <summary>Snap a desired ceiling up to the next "nice" round value.</summary>
        private static readonly double[] Ladder = { 25, 50, 100, 250, 500, 1000, 2500 };

        /// <summary>
        /// Returns the first ladder value at or above v, so 330 gives 500; anything above 2500
        /// returns 2500, and the dial never reads beyond that.
        /// </summary>
        private static double NiceCeiling(double v)
        {
            foreach (var c in Ladder)
                if (v <= c) return c;
            return Ladder[Ladder.Length - 1];
        }

        private static SolidColorBrush MakeBrush(string hex) => new SolidColorBrush(Hex(hex));
        /// <summary>
        /// WPF's ColorConverter accepts both the #RRGGBB and #AARRGGBB forms used in this class.
        /// </summary>
        private static System.Windows.Media.Color Hex(string hex) => (System.Windows.Media.Color)ColorConverter.ConvertFromString(hex);
    }
}
