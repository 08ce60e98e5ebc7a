/*
 * Builds and updates a layered circular score dial on SphereCanvas. The layers are glows, a
 * rotating tick ring, static cardinal labels, dashed and solid rings, a score arc, the sphere
 * body, optional corona rings, orbitals, particles, a scanning sweep and a text block in the
 * middle. BuildSphere rebuilds the whole canvas from scratch and reads _scanComplete, _score,
 * _scenario and _viewMode to choose colors and decide which animations start at once. After that,
 * UpdateSphereScore reshapes and recolors the elements through the fields BuildSphere stored, and
 * UpdateSphereStrings refreshes only the localized texts. The state color comes from _scenario;
 * the state text also depends on _viewMode, _lang and _score.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;

namespace DiagHubv2
{
    public partial class MainWindow
    {
        /// <summary>
        /// Adds every dial element in draw order, so later children paint above earlier ones; the
        /// halo is the exception and is inserted at index 0 at the end. Most shapes are sized and
        /// offset so their centers fall at (280, 280): the 640-wide outer glow at -40 and the
        /// 250-wide body at 155 both give 280. A second call discards the previous children, and
        /// fields such as _outerGlow and _scoreArcPath then point at the new elements.
        /// </summary>
        private void BuildSphere()
        {
            SphereCanvas.Children.Clear();
            // Clearing the queue together with the children keeps queued start actions from
            // targeting transforms of elements that were just removed.
            _deferredAnimations.Clear();

            // Until the scan completes, the dial uses one fixed color instead of the scenario
            // color, so no state is shown while results are unknown.
            var col = _scanComplete ? GetStateColor() : Color.FromRgb(34, 211, 238);

            // ── DEEP INNER GLOW (concentrated in center) ────────────────────
            _deepGlow = new Ellipse
            {
                Width = 900, Height = 900,
                Fill = new RadialGradientBrush { GradientStops = BuildSmoothFadeStops(col, 80, 0.85, 35) },
                Opacity = 0.7
            };
            // A width of 900 at an offset of -170 puts the center at 280, the same as the other
            // rings.
            Canvas.SetLeft(_deepGlow, -170); Canvas.SetTop(_deepGlow, -170);
            SphereCanvas.Children.Add(_deepGlow);

            // 1. Outer teal glow with breathing animation
            _outerGlow = new Ellipse
            {
                Width = 640, Height = 640,
                Fill = new RadialGradientBrush
                {
                    GradientStops = BuildSmoothFadeStops(col, 128, 0.6, 30)
                },
                Opacity = 0.55
            };
            Canvas.SetLeft(_outerGlow, -40); Canvas.SetTop(_outerGlow, -40);
            // Scale transform for breathing — store as field for score color updates
            _outerGlow.RenderTransformOrigin = new Point(0.5, 0.5);
            _outerGlowScale = new ScaleTransform(1, 1);
            _outerGlow.RenderTransform = _outerGlowScale;
            // Breathing and opacity animations run only after a scan. Until then the glow stays at
            // a fixed opacity of 0.25.
            if (_scanComplete)
            {
                BeginBreathAnimation(_outerGlowScale, 4.0, 1.0, 1.04);
                BeginOpacityAnimation(_outerGlow, 4.0, 0.5, 0.75);
            }
            else _outerGlow.Opacity = 0.25;
            SphereCanvas.Children.Add(_outerGlow);

            // 2. Tick ring — spinning element (one revolution every 60s)
            var tickCanvas = new Canvas { Width = 560, Height = 560 };
            // Centering the origin makes the rotation turn about the middle of this 560-wide
            // canvas, which sits at (0, 0) and so shares the dial center.
            tickCanvas.RenderTransformOrigin = new Point(0.5, 0.5);
            var tickRt = new RotateTransform(0);
            tickCanvas.RenderTransform = tickRt;
            // 72 ticks at 5 degree steps cover the full circle. Every sixth tick (one each 30
            // degrees, 12 in total) is major: it reaches out to radius 260 instead of 254 and is
            // drawn thicker. Angles start on the positive X axis and grow clockwise because screen
            // Y points down.
            for (int i = 0; i < 72; i++)
            {
                double a = i * 5 * Math.PI / 180;
                bool major = i % 6 == 0;
                double r1 = 248, r2 = major ? 260 : 254;
                var tick = new Line
                {
                    X1 = CX + Math.Cos(a) * r1, Y1 = CY + Math.Sin(a) * r1,
                    X2 = CX + Math.Cos(a) * r2, Y2 = CY + Math.Sin(a) * r2,
                    Stroke = new SolidColorBrush(Color.FromArgb(115, 34, 211, 238)),
                    StrokeThickness = major ? 1.2 : 0.6
                };
                tickCanvas.Children.Add(tick);
            }
            Canvas.SetLeft(tickCanvas, 0); Canvas.SetTop(tickCanvas, 0);
            // Before the scan completes, the rotation is only queued in _deferredAnimations, so
            // the ring stands still until that queue is run.
            if (_scanComplete) BeginRotateAnimation(tickRt, 60.0);
            else _deferredAnimations.Add(() => BeginRotateAnimation(tickRt, 60.0));
            // Cache the tick ring bitmap so the rotation doesn't re-rasterise the lines every frame
            tickCanvas.CacheMode = new BitmapCache();
            SphereCanvas.Children.Add(tickCanvas);

            // Cardinal labels (static, no rotation for readability)
            foreach (int deg in new[] { 0, 90, 180, 270 })
            {
                // PadLeft gives three-digit labels such as 000 and 090. Because Y grows downward,
                // 90 degrees lands below the center and 270 above it.
                double a = deg * Math.PI / 180;
                var tb = new TextBlock
                {
                    Text = deg.ToString().PadLeft(3, '0'),
                    FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"), FontSize = 9,
                    Foreground = new SolidColorBrush(Color.FromArgb(115, 150, 200, 215)),
                    Width = 36, TextAlignment = TextAlignment.Center
                };
                // Subtracting 18 (half of the 36-wide block) and 8 centers each label on its point
                // at radius 235, just inside the ticks that start at 248.
                Canvas.SetLeft(tb, CX + Math.Cos(a) * 235 - 18);
                Canvas.SetTop(tb, CY + Math.Sin(a) * 235 - 8);
                SphereCanvas.Children.Add(tb);
            }

            // 3. Dashed ring, counter-clockwise (one revolution every 80s)
            var dashed = new Ellipse
            {
                Width = 440, Height = 440,
                Stroke = new SolidColorBrush(Color.FromArgb(64, 34, 211, 238)),
                StrokeThickness = 0.8,
                StrokeDashArray = new DoubleCollection { 2, 6 },
                Fill = Brushes.Transparent
            };
            // A width of 440 at an offset of 60 centers the ring at 280.
            Canvas.SetLeft(dashed, 60); Canvas.SetTop(dashed, 60);
            dashed.RenderTransformOrigin = new Point(0.5, 0.5);
            var dashedRt = new RotateTransform(0);
            dashed.RenderTransform = dashedRt;
            // Unlike the tick ring, this rotation starts immediately, whatever the scan state.
            BeginRotateAnimation(dashedRt, 80.0, counter: true);
            dashed.CacheMode = new BitmapCache(); // cache dashed ring bitmap
            SphereCanvas.Children.Add(dashed);

            // 4. Solid ring
            var solid = new Ellipse
            {
                Width = 320, Height = 320,
                Stroke = new SolidColorBrush(Color.FromArgb(31, 34, 211, 238)),
                StrokeThickness = 2.5,
                Fill = Brushes.Transparent
            };
            // A width of 320 at an offset of 120 centers the ring at 280.
            Canvas.SetLeft(solid, 120); Canvas.SetTop(solid, 120);
            SphereCanvas.Children.Add(solid);

            // 5. Progress arc (score)
            _arcSeg1Cache = new ArcSegment {
                SweepDirection = SweepDirection.Clockwise,
                IsStroked = true
            };
            _arcSeg2Cache = new ArcSegment {
                Point = new Point(CX, CY - ARC_R),
                Size = new Size(ARC_R, ARC_R),
                SweepDirection = SweepDirection.Clockwise, // Strict enforcement of clockwise tracking
                IsLargeArc = false,
                IsStroked = true
            };
            _arcFigCache = new PathFigure {
                StartPoint = new Point(CX, CY - ARC_R), IsClosed = false,
                Segments = { _arcSeg1Cache }
            };
            _arcGeoCache = new PathGeometry(new[] { _arcFigCache });

            // This brush is only the first stroke; UpdateSphereScore replaces the stroke with a
            // brush from BuildArcGradient.
            _arcStrokeBrush = new SolidColorBrush(col);
            // The path gets no Data here. It draws nothing until UpdateSphereScore assigns a
            // geometry for a score above zero.
            _scoreArcPath = new Path
            {
                Stroke = _arcStrokeBrush,
                StrokeThickness = 3,
                StrokeStartLineCap = PenLineCap.Round,
                StrokeEndLineCap = PenLineCap.Round,
                Fill = Brushes.Transparent
            };
            // Add state-colored glow to arc
            _scoreArcPath.Effect = new DropShadowEffect { Color = col, BlurRadius = 14, ShadowDepth = 0, Opacity = 1 };
            Canvas.SetLeft(_scoreArcPath, 0); Canvas.SetTop(_scoreArcPath, 0);
            SphereCanvas.Children.Add(_scoreArcPath);

            // Sphere body with off-center light
            var body = new Ellipse
            {
                Width = 250, Height = 250,
                Fill = new RadialGradientBrush
                {
                    Center = new Point(0.4, 0.35), GradientOrigin = new Point(0.4, 0.35),
                    RadiusX = 0.6, RadiusY = 0.6,
                    GradientStops = BuildSmoothFadeStops(Color.FromRgb(34, 211, 238), 40, 1.0, 25)
                }
            };
            // The body and the rim share the same size and offset (250 at 155), so the rim
            // outlines the body exactly.
            Canvas.SetLeft(body, 155); Canvas.SetTop(body, 155);
            SphereCanvas.Children.Add(body);

            // Specular highlight
            var highlight = new Ellipse
            {
                Width = 90, Height = 60,
                Fill = new RadialGradientBrush
                {
                    Center = new Point(0.3, 0.3), GradientOrigin = new Point(0.3, 0.3),
                    RadiusX = 0.7, RadiusY = 0.7,
                    GradientStops = new GradientStopCollection
                    {
                        new GradientStop(Color.FromArgb(55, 255, 255, 255), 0.0),
                        new GradientStop(Color.FromArgb(18, 255, 255, 255), 0.4),
                        new GradientStop(Colors.Transparent, 1.0)
                    }
                },
                IsHitTestVisible = false
            };
            // With its 90 by 60 size, this offset puts the highlight's center at (260, 235). That
            // is 20 left of and 45 above the body center, on the same side as the body gradient's
            // off-center light at (0.4, 0.35).
            Canvas.SetLeft(highlight, 215); Canvas.SetTop(highlight, 205);
            SphereCanvas.Children.Add(highlight);

            // Sphere rim
            var rim = new Ellipse
            {
                Width = 250, Height = 250,
                Stroke = new SolidColorBrush(Color.FromArgb(89, 34, 211, 238)),
                StrokeThickness = 0.8,
                Fill = Brushes.Transparent
            };
            Canvas.SetLeft(rim, 155); Canvas.SetTop(rim, 155);
            SphereCanvas.Children.Add(rim);

            // Corona rings (pre-buy mode only), start invisible
            _coronaRings.Clear();
            // Coronas exist only in prebuy mode, and the list is cleared first so it never holds
            // rings from an earlier build. Every gradient stop has zero alpha and opacity starts
            // at 0, so the rings draw nothing as built. Each ring keeps its own centered
            // ScaleTransform.
            if (_viewMode == "prebuy")
            {
                foreach (int cr in new[] { 138, 152, 167 })
                {
                    var corona = new Ellipse
                    {
                        Width = cr * 2, Height = cr * 2,
                        Fill = new RadialGradientBrush
                        {
                            GradientStops = new GradientStopCollection
                            {
                                new GradientStop(Colors.Transparent, 0.0),
                                new GradientStop(Colors.Transparent, 0.55),
                                new GradientStop(Color.FromArgb(0, 34, 211, 238), 0.76),
                                new GradientStop(Color.FromArgb(0, 34, 211, 238), 0.89),
                                new GradientStop(Colors.Transparent, 1.0)
                            }
                        },
                        IsHitTestVisible = false,
                        Opacity = 0,
                        RenderTransformOrigin = new Point(0.5, 0.5),
                        RenderTransform = new ScaleTransform(1, 1)
                    };
                    // Offsetting by the radius centers each corona on (CX, CY); for cr = 138 the
                    // ellipse is 276 wide.
                    Canvas.SetLeft(corona, CX - cr); Canvas.SetTop(corona, CY - cr);
                    _coronaRings.Add(corona);
                    SphereCanvas.Children.Add(corona);
                }
            }

            // 6+7. ORBITALS
            // Cyan/Soft-transparent rotating rings:
            // - Orbital A: rx=120, ry=40, speed 14s, rotate strictly
            // - Orbital B: rx=40, ry=120, speed 18s, counter-rotate strictly
            // - Orbital C: rx=115, ry=75, rotation 45deg, speed 24s, rotate strictly
            AddOrbital(rx: 120, ry: 40, initAngle: 0, seconds: 14, counter: false, Color.FromArgb(89, 34, 211, 238), 0.7);
            AddOrbital(rx: 40, ry: 120, initAngle: 0, seconds: 18, counter: true, Color.FromArgb(64, 34, 211, 238), 0.7);
            AddOrbital(rx: 115, ry: 75, initAngle: 45, seconds: 24, counter: false, Color.FromArgb(46, 34, 211, 238), 0.6);

            // 8. Inner pulse ring (red/amber/green matching score, hidden until the scan completes)
            _innerPulseRing = new Ellipse
            {
                Width = 200, Height = 200,
                Stroke = new SolidColorBrush(col), // color follows score strictly for state indication
                StrokeThickness = 0.8,
                Opacity = 0.5,
                Fill = Brushes.Transparent
            };
            Canvas.SetLeft(_innerPulseRing, 180); Canvas.SetTop(_innerPulseRing, 180);
            _innerPulseRing.RenderTransformOrigin = new Point(0.5, 0.5);
            _innerPulseScale = new ScaleTransform(1, 1);
            _innerPulseRing.RenderTransform = _innerPulseScale;
            // The pulse ring is hidden at opacity 0 until a scan completes. After a scan, its
            // scale and opacity animations start together.
            if (_scanComplete)
            {
                BeginBreathAnimation(_innerPulseScale, 3.0, 1.0, 1.08);
                BeginOpacityAnimation(_innerPulseRing, 3.0, 0.5, 0.3);
            }
            else _innerPulseRing.Opacity = 0;
            SphereCanvas.Children.Add(_innerPulseRing);

            // 9. Particles
            for (int i = 0; i < 5; i++)
                AddParticle(i, orbitR: 145, seconds: 8 + i);

            // 10. Scanning sweep container — container rotates, sweep drawn at top so it's always centred
            _scanSweepContainer = new Canvas { Width = 0, Height = 0 };
            // The container has zero size and sits at (CX, CY), so its local origin is the dial
            // center. Its RotateTransform has no center set and spins about that origin, which is
            // why the sweep arc is drawn around (0, 0).
            Canvas.SetLeft(_scanSweepContainer, CX); Canvas.SetTop(_scanSweepContainer, CY);
            _scanSweepContainer.Visibility = Visibility.Collapsed;

            // Short arc from the top of the dial (0,-R) clockwise to the point at -72°
            double R = 156;
            var sweep = new Path
            {
                Stroke = new SolidColorBrush(Color.FromRgb(34, 211, 238)),
                StrokeThickness = 2.5,
                StrokeStartLineCap = PenLineCap.Round,
                StrokeEndLineCap   = PenLineCap.Round,
                Fill = Brushes.Transparent,
                Opacity = 0.9
            };
            sweep.Effect = new DropShadowEffect { Color = Color.FromRgb(34, 211, 238), BlurRadius = 6, ShadowDepth = 0 };
            // With R = 156, -72 degrees gives an end point near (48.2, -148.4). Going clockwise
            // from the top at -90 degrees, that is an 18 degree arc, so the large-arc flag stays
            // false.
            double endA = -72 * Math.PI / 180;
            var fig = new PathFigure { StartPoint = new Point(0, -R), IsClosed = false };
            fig.Segments.Add(new ArcSegment(
                new Point(R * Math.Cos(endA), R * Math.Sin(endA)),
                new Size(R, R), 0, false, SweepDirection.Clockwise, true));
            sweep.Data = new PathGeometry(new[] { fig });
            _scanSweep = sweep;
            _scanSweepContainer.Children.Add(_scanSweep);

            // The rotation starts at once even though the container is collapsed; ShowScanSweep
            // later changes only its visibility.
            var sweepRt = new RotateTransform(0);
            _scanSweepContainer.RenderTransform = sweepRt;
            // Sweep full revolution in 1.4s
            BeginRotateAnimation(sweepRt, seconds: 1.4);
            // Cache the sweep container so the rotation reuses the rasterised arc
            _scanSweepContainer.CacheMode = new BitmapCache();
            SphereCanvas.Children.Add(_scanSweepContainer);

            // 11. Sphere center content
            BuildSphereCenter();

            // 12. Apply initial score color if already scanned
            if (_scanComplete) UpdateSphereScore(_score, col);

            // 13. Dynamic sphere halo — inserted at index 0 so it renders BELOW all ring elements
            AddSphereHaloEllipse(col);
        }

        /// <summary>
        /// Does nothing while a halo already exists in _sphereHaloEllipse or the canvas is missing,
        /// so the halo is created at most once per field value. A size of 320 at an offset of 120
        /// gives it the same footprint as the solid ring.
        /// </summary>
        private void AddSphereHaloEllipse(Color stateColor)
        {
            if (_sphereHaloEllipse != null || SphereCanvas == null) return;
            _sphereHaloEllipse = new Ellipse
            {
                Width  = 320,
                Height = 320,
                IsHitTestVisible = false
            };
            Canvas.SetLeft(_sphereHaloEllipse, 120);
            Canvas.SetTop(_sphereHaloEllipse, 120);
            UpdateSphereHaloColor(stateColor);
            SphereCanvas.Children.Insert(0, _sphereHaloEllipse);
        }

        /// <summary>
        /// Replaces the halo fill with a new radial brush in the state color. Alpha fades from 80
        /// at the center to 30 at 0.45 and to 0 at the edge. Returns without effect before the halo
        /// exists.
        /// </summary>
        internal void UpdateSphereHaloColor(Color stateColor)
        {
            if (_sphereHaloEllipse == null) return;
            var brush = new RadialGradientBrush();
            brush.GradientStops.Add(new GradientStop(Color.FromArgb(80, stateColor.R, stateColor.G, stateColor.B), 0.0));
            brush.GradientStops.Add(new GradientStop(Color.FromArgb(30, stateColor.R, stateColor.G, stateColor.B), 0.45));
            brush.GradientStops.Add(new GradientStop(Color.FromArgb(0,  stateColor.R, stateColor.G, stateColor.B), 1.0));
            _sphereHaloEllipse.Fill = brush;
        }

        /// <summary>
        /// Builds the middle block: an index caption, the large score, the on-ten caption, and a
        /// row with a state pip and state text. Before a scan completes, the texts are empty or
        /// fully transparent and the pip is hidden, so the block only takes layout space. A width
        /// of 200 at an offset of 180 centers the block horizontally at 280.
        /// </summary>
        private void BuildSphereCenter()
        {
            var stateColor = GetStateColor();
            var centerB = new Border { Width = 200, Height = 240 };
            Canvas.SetLeft(centerB, 180);
            Canvas.SetTop(centerB, ARC_R); // rough center offset for the center block

            var stack = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };

            // The caption key depends on the view mode and is resolved through T, which
            // UpdateSphereStrings calls again to refresh the text.
            _scoreIndexLabel = new TextBlock
            {
                Text = T(_viewMode == "prebuy" ? "prebuyIndex" : "healthIndex"),
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"), FontSize = 12, FontWeight = FontWeights.Medium,
                Foreground = new SolidColorBrush(Color.FromArgb(220, 197, 242, 251)),
                HorizontalAlignment = HorizontalAlignment.Center, TextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 0, 8),
                Opacity = _scanComplete ? 1 : 0
            };
            stack.Children.Add(_scoreIndexLabel);

            _scoreTxt = new TextBlock
            {
                Text = _scanComplete ? _score.ToString() : "",
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"), FontSize = 128, FontWeight = FontWeights.Light,
                Foreground = new SolidColorBrush(Color.FromRgb(240, 252, 255)),
                HorizontalAlignment = HorizontalAlignment.Center,
                TextAlignment = TextAlignment.Center,
                LineHeight = 128, Margin = new Thickness(0, 0, 0, 0),
                Opacity = _scanComplete ? 1 : 0
            };
            // The glow takes the state color now; UpdateSphereScore later recolors this same
            // effect in place.
            _scoreTxt.Effect = new DropShadowEffect { Color = stateColor, BlurRadius = 20, ShadowDepth = 0, Opacity = 0.6 };
            System.Windows.Media.TextOptions.SetTextFormattingMode(_scoreTxt, TextFormattingMode.Ideal);
            System.Windows.Media.TextOptions.SetTextRenderingMode(_scoreTxt, TextRenderingMode.Auto);
            stack.Children.Add(_scoreTxt);

            _scoreOnTenLabel = new TextBlock
            {
                Text = T("onTen"),
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"), FontSize = 12, FontWeight = FontWeights.Medium,
                Foreground = new SolidColorBrush(Color.FromArgb(190, 180, 215, 225)),
                HorizontalAlignment = HorizontalAlignment.Center, TextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, -8, 0, 14),
                Opacity = _scanComplete ? 1 : 0
            };
            stack.Children.Add(_scoreOnTenLabel);

            var pipRow = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 0, 0, 0) };

            _statePip = new Ellipse
            {
                Width = 7, Height = 7,
                Fill = new SolidColorBrush(stateColor),
                Margin = new Thickness(0, 0, 8, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            _statePip.Effect = new DropShadowEffect { Color = stateColor, BlurRadius = 16, ShadowDepth = 0 };
            pipRow.Children.Add(_statePip);
            // The pip animates only after a scan; otherwise it stays fully transparent.
            if (_scanComplete)
                BeginOpacityAnimation(_statePip, 1.6, 1.0, 0.35);
            else
                _statePip.Opacity = 0;

            _stateLabel = new TextBlock
            {
                Text = _scanComplete ? GetStateText() : "",
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"), FontSize = 14, FontWeight = FontWeights.SemiBold,
                Foreground = new SolidColorBrush(stateColor),
                VerticalAlignment = VerticalAlignment.Center
            };
            pipRow.Children.Add(_stateLabel);
            stack.Children.Add(pipRow);

            centerB.Child = stack;
            SphereCanvas.Children.Add(centerB);
        }

        /// <summary>
        /// Stores the score and pushes the score and state color into the elements BuildSphere
        /// created. Null checks let it run even when those fields are unset. A score of zero or
        /// less leaves the arc geometry and its stroke unchanged.
        /// </summary>
        internal void UpdateSphereScore(int score, Color stateColor)
        {
            _score = score;
            // In pre-buy mode the score sphere center is intentionally empty
            if (_scoreTxt != null && _viewMode != "prebuy")
            {
                _scoreTxt.Text = score.ToString();
                _scoreTxt.Opacity = 1;
            }

            // Update arc to clockwise fill when score displays
            if (_scoreArcPath != null && score > 0)
            {
                // Every figure starts at the top of the dial, (CX, CY - ARC_R), so the fill grows
                // clockwise from twelve o'clock.
                var figure = new PathFigure { StartPoint = new Point(CX, CY - ARC_R), IsClosed = false };
                // An ArcSegment whose end point equals its start draws nothing, so a full circle
                // is split into two half arcs: down to the bottom point and back to the top.
                // Scores above 100 draw the same full circle.
                if (score >= 100)
                {
                    // Full circle: two semicircular ArcSegments (clockwise)
                    figure.Segments.Add(new ArcSegment(new Point(CX, CY + ARC_R), new Size(ARC_R, ARC_R), 0, false, SweepDirection.Clockwise, true));
                    figure.Segments.Add(new ArcSegment(new Point(CX, CY - ARC_R), new Size(ARC_R, ARC_R), 0, false, SweepDirection.Clockwise, true));
                }
                else
                {
                    double pct = score / 100.0;
                    // Subtracting 90 degrees puts a score of 0 at the top of the dial. For
                    // example, 75 gives 270 - 90 = 180 degrees, which
                    // ends at (280 - ARC_R, 280) on the left.
                    double ang = (pct * 360 - 90.0) * Math.PI / 180.0;
                    double ex = CX + ARC_R * Math.Cos(ang);
                    double ey = CY + ARC_R * Math.Sin(ang);
                    // The large-arc flag must be set once the sweep passes 180 degrees. For 25 the
                    // angle is 0 degrees, which ends at (CX + ARC_R, CY) after a quarter turn with
                    // the flag off. For 50 the arc is exactly half a circle.
                    bool largeArc = score > 50;
                    figure.Segments.Add(new ArcSegment(new Point(ex, ey), new Size(ARC_R, ARC_R), 0, largeArc, SweepDirection.Clockwise, true));
                }
                // A new geometry is built on every call instead of editing the previous one.
                _scoreArcPath.Data = new PathGeometry(new[] { figure });
                _scoreArcPath.Stroke = BuildArcGradient(stateColor);
                // The existing glow effect is recolored in place; no new effect is created.
                if (_scoreArcPath.Effect is DropShadowEffect effect)
                    effect.Color = stateColor;
            }

            // Update ring color
            var rs = _innerPulseRing?.Stroke as SolidColorBrush;
            // The ring color changes in place only when its stroke is a SolidColorBrush.
            if (rs != null) rs.Color = stateColor;

            // Update pip and label
            var pb = _statePip?.Fill as SolidColorBrush;
            if (pb != null) pb.Color = stateColor;
            if (_statePip?.Effect is DropShadowEffect pipEffect) pipEffect.Color = stateColor;
            if (_stateLabel != null)
            {
                _stateLabel.Foreground = new SolidColorBrush(stateColor);
                _stateLabel.Text = GetStateText();
            }
            // Update score text glow
            if (_scoreTxt?.Effect is DropShadowEffect se)
                se.Color = stateColor;

            // Update outer glow gradient color to match state
            var outerBrush = _outerGlow?.Fill as RadialGradientBrush;
            // Only stops with alpha above zero take the new RGB, and each keeps its own alpha, so
            // the fade profile stays the same. Fully transparent stops keep their old RGB.
            if (outerBrush != null)
            {
                foreach (var stop in outerBrush.GradientStops)
                {
                    if (stop.Color.A > 0) // skip transparent end
                        stop.Color = Color.FromArgb(stop.Color.A, stateColor.R, stateColor.G, stateColor.B);
                }
            }
        }

        /// <summary>
        /// Refreshes only the three localized texts, for example after _lang or _viewMode changes.
        /// The score number and the colors are not touched.
        /// </summary>
        internal void UpdateSphereStrings()
        {
            if (_scoreIndexLabel != null)
                _scoreIndexLabel.Text = T(_viewMode == "prebuy" ? "prebuyIndex" : "healthIndex");
            if (_scoreOnTenLabel != null)
                _scoreOnTenLabel.Text = T("onTen");
            if (_stateLabel != null)
                _stateLabel.Text = GetStateText();
        }

        /// <summary>
        /// Only visibility changes; the sweep rotation started in BuildSphere keeps running
        /// underneath. Does nothing before BuildSphere has created the container.
        /// </summary>
        internal void ShowScanSweep(bool show)
        {
            if (_scanSweepContainer != null)
                _scanSweepContainer.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Only "green" and "amber" have their own colors. Any other scenario value falls through
        /// to the third color.
        /// </summary>
        private Color GetStateColor()
        {
            if (_scenario == "green")  return Color.FromRgb(52, 211, 153);
            if (_scenario == "amber")  return Color.FromRgb(245, 158, 11);
            return Color.FromRgb(239, 68, 68);
        }

        /// <summary>
        /// Chooses wording by scenario, view mode and language. Any _lang other than "fr" gives
        /// English, and any scenario other than green or amber gives the limited or critical
        /// wording. The 92 threshold matters only for green: in health view in English, 95 gives
        /// "EXCELLENT" and 91 gives "HEALTHY".
        /// </summary>
        private string GetStateText()
        {
            bool pb = _viewMode == "prebuy";
            bool hi = _score >= 92;
            bool fr = _lang == "fr";
            if (_scenario == "green")
            {
                if (pb) return fr ? (hi ? "TRÈS PERFORMANT" : "PERFORMANT") : (hi ? "VERY POWERFUL" : "POWERFUL");
                return fr ? (hi ? "TRÈS BON ÉTAT" : "BON ÉTAT") : (hi ? "EXCELLENT" : "HEALTHY");
            }
            if (_scenario == "amber")
            {
                if (pb) return fr ? "MOYEN" : "AVERAGE";
                return fr ? "VIGILANCE" : "CAUTION";
            }
            if (pb) return fr ? "LIMITÉ" : "LIMITED";
            return fr ? "CRITIQUE" : "CRITICAL";
        }
    }
}
