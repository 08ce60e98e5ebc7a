/*
 * Drives the score sphere's visuals and the storage-scan overlay of the main window. While a scan
 * runs, StartScoreProgressAnimation ticks a 16 ms DispatcherTimer that eases the shown score
 * toward 92 over about five seconds. Each tick feeds UpdateSphereArcOnly, which reshapes cached
 * arc geometry and recolors the glows only when the colour changes. SnapScoreToFinal then stops
 * that timer, eases to the real score in 0.6 s and calls FinalizeScoreDisplay to reveal the rest
 * of the UI. ResetSphereForRescan returns text, arc and colours to the zero-score state, and
 * particles added before _scanComplete wait in _deferredAnimations until StartSphereAnimations
 * runs them. The storage part runs StorageScanner.Scan on the thread pool, reports progress
 * through Progress<T> and handles the result in a continuation on the UI thread.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Runtime.CompilerServices;
using System.Management;
using System.Windows.Markup;

namespace DiagHubv2
{
    public partial class MainWindow : Window
    {
        // ── Ambient glow that breathes with the score colour ──
        private void UpdateAmbientColors(Color color)
        {
            // Local helper shared by the top and bottom ambient borders; a null border or a
            // background that is not a RadialGradientBrush makes it return without change.
            void UpdateBorderGlow(Border border)
            {
                // Keep original border geometry/opacity and only blend color in code-behind.
                if (border?.Background is not RadialGradientBrush g) return;
                foreach (var stop in g.GradientStops)
                {
                    // Fully transparent stops keep their exact colour; visible stops get the new
                    // RGB with their own alpha, so the brush's fade profile survives the recolor.
                    if (stop.Color.A == 0) continue;
                    stop.Color = Color.FromArgb(stop.Color.A, color.R, color.G, color.B);
                }
            }

            // The deep glow gets the same alpha-preserving recolor: a stop at alpha 40 stays at
            // alpha 40 and only takes the new RGB.
            if (_deepGlow?.Fill is RadialGradientBrush b)
            {
                foreach (var stop in b.GradientStops)
                {
                    if (stop.Color.A == 0) continue;
                    stop.Color = Color.FromArgb(stop.Color.A, color.R, color.G, color.B);
                }
            }
            UpdateBorderGlow(AmbientGlowTop);
            UpdateBorderGlow(AmbientGlowBottom);

            // Lazy-init subtle radial atmosphere behind the sphere only.
            if (_sphereAtmosphere == null)
            {
                // Created once, on the first call. It is not hit-testable, so it never takes
                // clicks, and it sits at ZIndex 2 in RootGrid; later calls only swap its
                // background.
                _sphereAtmosphere = new Border
                {
                    IsHitTestVisible = false,
                    Background = Brushes.Transparent
                };
                Panel.SetZIndex(_sphereAtmosphere, 2);
                RootGrid.Children.Add(_sphereAtmosphere);
            }

            // A new brush is built on every call rather than mutated. Its centre sits slightly
            // above the middle (0.44), and alpha steps from 22 at the centre to 8 at 60% to 0 at
            // the rim.
            var c = new RadialGradientBrush
            {
                GradientOrigin = new Point(0.5, 0.44),
                Center = new Point(0.5, 0.44),
                RadiusX = 0.42,
                RadiusY = 0.42
            };
            c.GradientStops.Add(new GradientStop(Color.FromArgb(22, color.R, color.G, color.B), 0.0));
            c.GradientStops.Add(new GradientStop(Color.FromArgb(8, color.R, color.G, color.B), 0.6));
            c.GradientStops.Add(new GradientStop(Color.FromArgb(0, color.R, color.G, color.B), 1.0));
            _sphereAtmosphere.Background = c;
        }

        // ── Minimalist score palette ──
        private static Color GetColorForScore(int score) {
            // Thresholds are inclusive: 75 and up is green, 45 to 74 amber, anything lower
            // (negative values too) red; for example 74 gives amber and 45 gives amber.
            if (score >= 75) return Color.FromRgb(52, 211, 153);
            if (score >= 45) return Color.FromRgb(245, 158, 11);
            return Color.FromRgb(239, 68, 68);
        }

        /// <summary>
        /// Only the exact mode string "prebuy" uses the usage-grade palette; every other mode value
        /// falls back to the score thresholds.
        /// </summary>
        private Color ColorForCurrentMode(int score) =>
            _viewMode == "prebuy" ? GetUsageGradeColor(score) : GetColorForScore(score);

        private Brush BuildArcGradient(Color stateColor) {
            // Diagonal 45° blend from the state colour to a fixed cyan, drawn at 95% opacity.
            return new LinearGradientBrush(stateColor, Color.FromRgb(34, 211, 238), 45) { Opacity = 0.95 };
        }

        // ═══════════════════════════════════════════════════════
        //  Silky Orbitals
        // ═══════════════════════════════════════════════════════
        private void AddOrbital(double rx, double ry, double initAngle, double seconds, bool counter, Color color, double thickness) {
            // The ellipse spans twice each radius, and the left/top offsets by the radii place its
            // centre on (CX, CY), so every orbital shares the sphere centre.
            var el = new Ellipse {
                Width = rx * 2,
                Height = ry * 2,
                Stroke = new SolidColorBrush(color),
                StrokeThickness = thickness,
                Fill = Brushes.Transparent
            };
            Canvas.SetLeft(el, CX - rx);
            Canvas.SetTop(el, CY - ry);
            // Rotation pivots on the ellipse's own centre, which is the sphere centre, so the ring
            // spins in place instead of swinging around a corner.
            el.RenderTransformOrigin = new Point(0.5, 0.5);
            
            var group = new TransformGroup();
            var rt = new RotateTransform(initAngle);
            group.Children.Add(rt);
            el.RenderTransform = group;

            // Orbitals start rotating at once, unlike particles, which wait for the scan to
            // finish; counter picks the direction.
            BeginRotateAnimation(rt, seconds, counter);

            // BitmapCache renders the ring once to a bitmap, so each animation frame only
            // transforms the cached image.
            el.CacheMode = new BitmapCache();
            SphereCanvas.Children.Add(el);
        }

        // ═══════════════════════════════════════════════════════
        //  Track Particles
        // ═══════════════════════════════════════════════════════
        private void AddParticle(int index, double orbitR, double seconds) {
            // With 72° spacing, index 0 starts at 0° and index 3 at 216°.
            double startStaticDeg = index * 72; // spread 5 particles evenly

            // Zero-size container pinned at the sphere centre. Rotating it about its own origin
            // moves the child dot, placed orbitR to the right, along a circle of radius orbitR.
            var container = new Canvas { Width = 0, Height = 0 };
            Canvas.SetLeft(container, CX);
            Canvas.SetTop(container, CY);

            var p = new Ellipse {
                Width = 3, Height = 3,
                Fill = new SolidColorBrush(Color.FromRgb(0x22, 0xd3, 0xee))
            };
            p.Effect = new DropShadowEffect { Color = Color.FromRgb(0x22, 0xd3, 0xee), BlurRadius = 4, ShadowDepth = 0 };
            // The -1.5 offsets centre the 3 px dot on the orbit line instead of hanging it below
            // and to the right.
            Canvas.SetLeft(p, orbitR - 1.5);
            Canvas.SetTop(p, -1.5);
            container.Children.Add(p);

            var rt = new RotateTransform(startStaticDeg);
            container.RenderTransform = rt;

            // The sweep spans a full turn per cycle.
            var anim = new DoubleAnimation(startStaticDeg, startStaticDeg + 360, new Duration(TimeSpan.FromSeconds(seconds))) {
                RepeatBehavior = RepeatBehavior.Forever
            };
            // If the scan has already finished, the sweep starts now. Otherwise the container is
            // hidden and a closure is queued that reveals it and starts the same animation when
            // StartSphereAnimations drains the queue.
            if (_scanComplete)
                rt.BeginAnimation(RotateTransform.AngleProperty, anim);
            else
            {
                container.Opacity = 0; // hide until scan completes
                _deferredAnimations.Add(() =>
                {
                    container.Opacity = 1;
                    rt.BeginAnimation(RotateTransform.AngleProperty, anim);
                });
            }

            container.CacheMode = new BitmapCache();
            SphereCanvas.Children.Add(container);
        }

        // ═══════════════════════════════════════════════════════
        //  Animation Helpers
        // ═══════════════════════════════════════════════════════
        private static void BeginRotateAnimation(RotateTransform rt, double seconds, bool counter = false) {
            // Always starts from 0 and completes one full turn every `seconds`, going to -360 when
            // counter is set, and repeats forever.
            var anim = new DoubleAnimation(0, counter ? -360 : 360, new Duration(TimeSpan.FromSeconds(seconds))) {
                RepeatBehavior = RepeatBehavior.Forever
            };
            rt.BeginAnimation(RotateTransform.AngleProperty, anim);
        }

        private static void BeginBreathAnimation(ScaleTransform st, double seconds, double from, double to) {
            // Each direction takes half the period because AutoReverse plays it back: a 4 s breath
            // grows for 2 s, then shrinks for 2 s.
            var scaleX = new DoubleAnimation(from, to, new Duration(TimeSpan.FromSeconds(seconds / 2))) {
                AutoReverse = true,
                RepeatBehavior = RepeatBehavior.Forever,
                EasingFunction = new SineEase { EasingMode = EasingMode.EaseInOut }
            };
            // A second animation instance with identical settings drives Y, so the scale stays
            // uniform.
            var scaleY = new DoubleAnimation(from, to, new Duration(TimeSpan.FromSeconds(seconds / 2))) {
                AutoReverse = true,
                RepeatBehavior = RepeatBehavior.Forever,
                EasingFunction = new SineEase { EasingMode = EasingMode.EaseInOut }
            };
            st.BeginAnimation(ScaleTransform.ScaleXProperty, scaleX);
            st.BeginAnimation(ScaleTransform.ScaleYProperty, scaleY);
        }

        private static void BeginOpacityAnimation(UIElement element, double seconds, double from, double to) {
            // Same half-period scheme; when from exceeds to (for example 0.5 to 0.3) the element
            // dims first, then returns.
            var anim = new DoubleAnimation(from, to, new Duration(TimeSpan.FromSeconds(seconds / 2))) {
                AutoReverse = true,
                RepeatBehavior = RepeatBehavior.Forever,
                EasingFunction = new SineEase { EasingMode = EasingMode.EaseInOut }
            };
            element.BeginAnimation(UIElement.OpacityProperty, anim);
        }

        /// <summary>
        /// Spreads stopCount stops evenly from offset 0 to fadeEndOffset, each with alpha
        /// maxAlpha·(1−t)². Needs stopCount of at least 2 so the divisor below is not zero.
        /// </summary>
        private static GradientStopCollection BuildSmoothFadeStops(Color color, byte maxAlpha, double fadeEndOffset, int stopCount) {
            var stops = new GradientStopCollection();
            for (int i = 0; i < stopCount; i++) {
                double t = (double)i / (stopCount - 1);
                double offset = t * fadeEndOffset;
                double biased = 1.0 - (1.0 - t) * (1.0 - t); // keeps more color visible before fading out
                // Worked case: maxAlpha 100 and stopCount 3 give alphas 100, 25 and 0 at offsets
                // 0, half of fadeEndOffset and fadeEndOffset.
                byte alpha = (byte)Math.Round(maxAlpha * (1.0 - biased));
                stops.Add(new GradientStop(Color.FromArgb(alpha, color.R, color.G, color.B), offset));
            }
            // An extra transparent stop at fadeEndOffset makes everything past that offset fully
            // clear.
            stops.Add(new GradientStop(Colors.Transparent, fadeEndOffset));
            return stops;
        }

        // ═══════════════════════════════════════════════════════
        //  Silky sphere state transitions
        // ═══════════════════════════════════════════════════════
        internal void ResetSphereForRescan()
        {
            // The progress timer is stopped first so that no pending tick rewrites the text or the
            // arc after the reset.
            _scoreProgressTimer?.Stop();
            _displayScore = 0;

            // Reset score text
            if (_scoreTxt != null)
            {
                // In prebuy mode the number is hidden behind "?" for the whole scan, and the
                // on-ten label is hidden too.
                _scoreTxt.Text = _viewMode == "prebuy" ? "?" : "0";
                _scoreTxt.Opacity = 1;
            }
            if (_scoreIndexLabel != null) _scoreIndexLabel.Opacity = 1;
            if (_scoreOnTenLabel != null) _scoreOnTenLabel.Opacity = _viewMode == "prebuy" ? 0 : 1;

            // Reset score arc
            if (_scoreArcPath != null)
            {
                // Clearing Data hides the arc. Dropping the second segment undoes the full-ring
                // case, so the next tick starts from the single-segment figure.
                _scoreArcPath.Data = null;
                if (_arcStrokeBrush != null) _scoreArcPath.Stroke = _arcStrokeBrush;
                if (_arcFigCache?.Segments.Count > 1) _arcFigCache.Segments.RemoveAt(1);
            }

            // Reset all colours to neutral-ish before the first scan tick
            var lowColor = GetColorForScore(0);
            if (_scoreTxt?.Effect is DropShadowEffect scoreGlow)
            {
                scoreGlow.Color = lowColor;
                scoreGlow.BlurRadius = 24;
            }
            if (_innerPulseRing?.Stroke is SolidColorBrush ir) ir.Color = lowColor;
            if (_outerGlow?.Fill is RadialGradientBrush outerBrush) {
                foreach (var gs in outerBrush.GradientStops) { if (gs.Color.A > 0) gs.Color = Color.FromArgb(gs.Color.A, lowColor.R, lowColor.G, lowColor.B); }
            }

            // Reset verdict
            VerdictArea.Opacity = 0;

            if (_stateLabel != null) _stateLabel.Text = "";
            if (_statePip != null) _statePip.Opacity = 0;

            // The ambient is recolored red and recorded as the last ambient colour. _lastArcColor
            // is set to default so the very first tick always recolors the glows, even when its
            // colour is also red.
            UpdateAmbientColors(lowColor);
            _lastAmbientColor = lowColor;
            _lastArcColor = default;
        }

        internal void StartSphereAnimations()
        {
            // Breath only — continuous rotation is handled per-element inside AddOrbital (BeginRotateAnimation).
            if (_outerGlowScale != null)
            {
                // Outer glow breathes every 4 s between 1.0 and 1.04 scale and 0.5 to 0.75
                // opacity. Inner pulse breathes every 3 s up to 1.08 while dimming from 0.5 to
                // 0.3.
                BeginBreathAnimation(_outerGlowScale, 4, 1.0, 1.04);
                BeginOpacityAnimation(_outerGlow, 4, 0.5, 0.75);
            }
            if (_innerPulseScale != null)
            {
                BeginBreathAnimation(_innerPulseScale, 3, 1.0, 1.08);
                BeginOpacityAnimation(_innerPulseRing, 3, 0.5, 0.3);
            }

            // Run deferred animations (particles) after scan is complete
            foreach (var action in _deferredAnimations) action();
            _deferredAnimations.Clear();
        }

        private void UpdateSphereArcOnly(double score, Color color)
        {
            // A score of 0 or less leaves the arc as it is; the colour blocks below still run.
            if (_scoreArcPath != null && _arcFigCache != null && score > 0)
            {
                // The null-forgiving operators assume the brush and segment caches exist whenever
                // _arcFigCache does. Mutating the existing brush avoids allocating a new one on
                // each 16 ms tick.
                _arcStrokeBrush!.Color = color; // modify existing brush — zero alloc

                // One arc segment cannot close a circle. At 100 or more the first segment stops at
                // the bottom point (CX, CY + ARC_R), and the cached second segment is appended
                // once to finish the ring.
                if (score >= 100.0)
                {
                    _arcSeg1Cache!.Point = new Point(CX, CY + ARC_R);
                    _arcSeg1Cache.Size = new Size(ARC_R, ARC_R);
                    _arcSeg1Cache.IsLargeArc = false;
                    if (_arcFigCache.Segments.Count < 2) _arcFigCache.Segments.Add(_arcSeg2Cache!);
                }
                else
                {
                    // Maps score to an end angle on a track starting at 12 o'clock (−90°): score
                    // 25 gives 0°, the 3 o'clock point (440, 280) when ARC_R is 160.
                    double angle = ((score / 100.0 * 360) - 90.0) * Math.PI / 180.0;
                    _arcSeg1Cache!.Point = new Point(CX + ARC_R * Math.Cos(angle), CY + ARC_R * Math.Sin(angle));
                    _arcSeg1Cache.Size = new Size(ARC_R, ARC_R);
                    // Past 50 the sweep exceeds 180°, so for example at 75 IsLargeArc makes the
                    // path take the 270° route instead of the short 90° one.
                    _arcSeg1Cache.IsLargeArc = score > 50.0;
                    // Removes the second half left over when an earlier tick drew the full ring.
                    if (_arcFigCache.Segments.Count > 1) _arcFigCache.Segments.RemoveAt(1);
                }
                // Data is assigned only on first use or after a reset cleared it. After that,
                // mutating the cached segments updates the drawn path in place.
                if (!ReferenceEquals(_scoreArcPath.Data, _arcGeoCache))
                    _scoreArcPath.Data = _arcGeoCache;

                if (_scoreArcPath.Effect is DropShadowEffect arcDse)
                {
                    arcDse.Color = color;
                    arcDse.BlurRadius = 22;
                    arcDse.Opacity = 1.0;
                }
            }

            // ── Update glow colors only when score crosses a color boundary ──
            if (color != _lastArcColor)
            {
                // Colour structs are compared by value, so a run of amber ticks skips all these
                // glow writes; particles are not touched.
                _lastArcColor = color;
                if (_scoreTxt?.Effect is DropShadowEffect scoreGlow) scoreGlow.Color = color;
                if (_innerPulseRing?.Stroke is SolidColorBrush ir) ir.Color = color;
                if (_statePip?.Fill is SolidColorBrush pipBrush) pipBrush.Color = color;
                if (_statePip?.Effect is DropShadowEffect pipGlow) pipGlow.Color = color;
                if (_outerGlow?.Fill is RadialGradientBrush outerBrush) {
                    foreach (var gs in outerBrush.GradientStops) { if (gs.Color.A > 0) gs.Color = Color.FromArgb(gs.Color.A, color.R, color.G, color.B); }
                }
                // Particles use fixed cyan — no recolor
            }

            // ── Update ambient only when color changes ──
            if (color != _lastAmbientColor)
            {
                // The ambient has its own last-colour check because ResetSphereForRescan and
                // FinalizeScoreDisplay set it apart from the arc glows.
                _lastAmbientColor = color;
                UpdateAmbientColors(color);
            }
        }

        internal void StartScoreProgressAnimation()
        {
            // lastTick is a local captured by the tick closure, so each call gets a fresh clock
            // while the elapsed total lives in a field.
            _displayScore = 0;
            _scoreProgressElapsed = 0;
            DateTime lastTick = DateTime.Now;
            // Stopping the old timer before replacing it keeps repeated calls from leaving two
            // timers ticking into the same arc.
            _scoreProgressTimer?.Stop();
            _scoreProgressTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(16) };
            _scoreProgressTimer.Tick += (s, e) =>
            {
                DateTime now = DateTime.Now;
                // Adds measured wall-clock time rather than assuming 16 ms per tick, so slow or
                // skipped ticks still advance progress by the real elapsed time.
                double elapsedMs = (now - lastTick).TotalMilliseconds;
                lastTick = now;
                _scoreProgressElapsed += elapsedMs;

                // Cubic ease-out toward 92%: t(p) = 1 - (1-p)³ — decelerates naturally, never stalls
                double rawProgress = Math.Min(1.0, _scoreProgressElapsed / 5000.0);
                // Worked case: after 1000 ms p = 0.2, eased = 1 − 0.8³ = 0.488, score = 44.9,
                // shown as 45, which is already amber. Progress saturates at 5000 ms, but the
                // timer keeps ticking at 92 until it is stopped elsewhere.
                double easedRaw = 1.0 - Math.Pow(1.0 - rawProgress, 3);
                const double scanCeilingScore = 92.0;
                double score = scanCeilingScore * easedRaw;

                int newDisplay = (int)Math.Round(score);
                // The text changes only when the rounded value moves; the arc still gets the
                // unrounded score on every tick, so its motion stays smooth.
                if (newDisplay != _displayScore)
                {
                    _displayScore = newDisplay;
                    if (_scoreTxt != null)
                        _scoreTxt.Text = _viewMode == "prebuy" ? "?" : newDisplay.ToString();
                }

                // The colour comes from the rounded display value, so the number and the arc
                // colour always agree.
                UpdateSphereArcOnly(score, ColorForCurrentMode(newDisplay));
            };
            _scoreProgressTimer.Start();
        }

        internal void SnapScoreToFinal(int finalScore, Color finalColor)
        {
            // Freezes the progress animation; the snap eases from whatever value the user
            // currently sees.
            _scoreProgressTimer?.Stop();

            // Starting from the rounded display value means the first snap frame shows no jump.
            int startDisplay = _displayScore;
            double elapsed = 0;
            DateTime lastTick = DateTime.Now;
            var snapTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(16) };
            snapTimer.Tick += (s, e) =>
            {
                DateTime now = DateTime.Now;
                double elapsedMs = (now - lastTick).TotalMilliseconds;
                lastTick = now;
                elapsed += elapsedMs;

                const double snapDurationMs = 600; // 0.6s — rapid ease-out to final score
                double t = Math.Min(1.0, elapsed / snapDurationMs);
                double easedT = 1.0 - Math.Pow(1.0 - t, 3); // cubic ease-out
                // Works in both directions. For example, a start of 80 and a final of 60 at 300 ms
                // give t 0.5, eased 0.875, intermediate 62.5, shown as 62.
                double intermediate = startDisplay + (finalScore - startDisplay) * easedT;

                int displayScore = (int)Math.Round(intermediate);
                _displayScore = displayScore;
                if (_scoreTxt != null)
                    _scoreTxt.Text = _viewMode == "prebuy" ? "?" : displayScore.ToString();

                UpdateSphereArcOnly(intermediate, ColorForCurrentMode(displayScore));

                // The timer is stopped before finalizing, so FinalizeScoreDisplay runs once even
                // though t stays at 1.
                if (t >= 1.0)
                {
                    snapTimer.Stop();
                    FinalizeScoreDisplay(finalScore, finalColor);
                }
            };
            snapTimer.Start();
        }

        private void FinalizeScoreDisplay(int finalScore, Color finalColor)
        {
            // The final score and colour are applied first; the labels, coronas and layout reveal
            // follow.
            UpdateSphereScore(finalScore, finalColor);

            if (_scoreArcPath?.Effect is DropShadowEffect arcDse)
            {
                arcDse.BlurRadius = 14;
                arcDse.Opacity = 1.0;
            }
            if (_scoreIndexLabel != null) _scoreIndexLabel.Opacity = 1;
            if (_scoreOnTenLabel != null) _scoreOnTenLabel.Opacity = _viewMode == "prebuy" ? 0 : 1;

            if (_viewMode == "prebuy")
            {
                // Prebuy shows a grade instead of a number. The corona alpha computed next is
                // tiered: 92+ gives 80, 82–91 gives 65, 62–81 gives 48, 48–61 gives 32, lower
                // gives 18.
                if (_scoreTxt != null) _scoreTxt.Text = GetUsageGrade(finalScore);
                // Trigger coronas
                byte coronaAlpha = finalScore >= 92 ? (byte)80 : finalScore >= 82 ? (byte)65 : finalScore >= 62 ? (byte)48 : finalScore >= 48 ? (byte)32 : (byte)18;
                int delayMs = 0;
                // Rings fade in one after another, each starting 220 ms after the previous one.
                foreach (Ellipse corona in _coronaRings) {
                    var brush = corona.Fill as RadialGradientBrush;
                    if (brush != null) {
                        // Assumes each corona brush has at least four stops; stops 2 and 3 get the
                        // tier alpha and half of it, for example 65 and 32.
                        brush.GradientStops[2].Color = Color.FromArgb(coronaAlpha, finalColor.R, finalColor.G, finalColor.B);
                        brush.GradientStops[3].Color = Color.FromArgb((byte)(coronaAlpha / 2), finalColor.R, finalColor.G, finalColor.B);
                    }
                    corona.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(700)) {
                        BeginTime = TimeSpan.FromMilliseconds(delayMs),
                        EasingFunction = new SineEase { EasingMode = EasingMode.EaseOut }
                    });
                    // The breath period grows with the delay: ring 0 uses 1800 ms and ring 1 uses
                    // 1800 + 220·150 = 34800 ms.
                    int coronaBreathMs = 1800 + delayMs * 150;
                    var breathX = new DoubleAnimation(0.96, 1.04, TimeSpan.FromMilliseconds(coronaBreathMs)) {
                        RepeatBehavior = RepeatBehavior.Forever,
                        AutoReverse = true,
                        BeginTime = TimeSpan.FromMilliseconds(delayMs),
                        EasingFunction = new SineEase { EasingMode = EasingMode.EaseInOut }
                    };
                    // Scale breathing applies only when the ring's RenderTransform is a plain
                    // ScaleTransform; other rings just fade in.
                    if (corona.RenderTransform is ScaleTransform st)
                    {
                        st.BeginAnimation(ScaleTransform.ScaleXProperty, breathX);
                        var breathY = new DoubleAnimation(0.96, 1.04, TimeSpan.FromMilliseconds(coronaBreathMs)) {
                            RepeatBehavior = RepeatBehavior.Forever,
                            AutoReverse = true,
                            BeginTime = TimeSpan.FromMilliseconds(delayMs),
                            EasingFunction = new SineEase { EasingMode = EasingMode.EaseInOut }
                        };
                        st.BeginAnimation(ScaleTransform.ScaleYProperty, breathY);
                    }
                    delayMs += 220;
                }
            }

            // Smooth out state glow
            if (_statePip != null)
            {
                // The state pip keeps pulsing from full opacity down to 0.35 and back every 1.6 s.
                BeginOpacityAnimation(_statePip, 1.6, 1.0, 0.35);
            }

            // Fade-in for verdict area
            UpdateVerdictText(finalScore);
            // Forced to 0 just before the 0-to-1 animation, so the fade always starts from hidden.
            VerdictArea.Opacity = 0;
            VerdictArea.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(300)) {
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
            });

            // Reveal module/protection columns
            LeftColumn.Opacity = 1;
            RightColumn.Opacity = 1;
            UpdateModuleCards();
            UpdateProtectionPill();

            ModeSegmentBorder.Visibility = Visibility.Visible;
            BtnSymptomsLabel.Text = T("symptomsCta").ToUpperInvariant();
            ModulesHeaderText.Text = T("modulesTitle");
            ModulesHeader.Visibility = Visibility.Visible;
            UpdateModeButtons();
            UpdateBottomChrome();
            RebuildSymptomsNavVisibility();
            MetaLastScan.Text = T("moments");

            // Final explicit ambient to ensure sync
            UpdateAmbientColors(finalColor);
            HideComponentsCard();
            HideUsageVerdict();
            TryDismissIntro();
            BtnLaunchAnalysis.Visibility = Visibility.Collapsed;
            if (SphereIdleHint != null)
                SphereIdleHint.Visibility = Visibility.Collapsed;

            NotifyScanFinishedForContextual();

            // Post-scan follow-up: pending tour, changelog hint or optimize proposal
            var postScanTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(900) };
            // One-shot: it stops itself on its first tick, 900 ms after finalizing. A pending tour
            // takes precedence and skips the changelog hint and the optimize proposal.
            postScanTimer.Tick += (ts, te) =>
            {
                postScanTimer.Stop();
                if (_pendingTourAfterScan)
                {
                    _pendingTourAfterScan = false;
                    StartFullTour();
                    return;
                }
                TryShowChangelogHint();
                MaybeShowOptimizeProposal();
            };
            postScanTimer.Start();
        }

        // ═══════════════════════════════════════════════════════
        //  Storage Visualizer
        // ═══════════════════════════════════════════════════════
        internal void ShowStorageVisualizer()
        {
            // While a scan is in progress, a second request is ignored and the overlay is left as
            // it is.
            if (_storageScanRunning) return;

            // Masquer le chrome supérieur (il sera remplacé)
            TopChrome.Visibility = Visibility.Collapsed;

            // Afficher l'overlay
            StorageOverlay.Visibility = Visibility.Visible;
            StorageOverlay.Opacity = 0;
            StorageOverlay.BeginAnimation(UIElement.OpacityProperty,
                new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(220)));

            // Reset état
            _storageBreadcrumb.Clear();
            // Clears breadcrumb, root, treemap and tree so that results from a previous scan are
            // not shown during the new one.
            _storageRoot = null;
            StorageTreemap.Children.Clear();
            StorageTreeView.Items.Clear();
            UpdateBreadcrumb();
            ShowScanProgressUI(true);

            // Lancer le scan du lecteur système
            var drive = System.IO.Path.GetPathRoot(Environment.SystemDirectory) ?? "C:\\";
            // Scans the drive holding the system directory, for example "C:\" when the system
            // lives on C, and falls back to "C:\\" when GetPathRoot returns null.
            StartScan(drive);
        }

        private void StartScan(string root)
        {
            // Cancels any earlier scan before creating the new token source. The earlier
            // continuation then sees its own cancelled token and returns without touching the UI.
            if (_storageScanCts != null)
            {
                try { _storageScanCts.Cancel(); } catch { }
            }
            _storageScanCts = new CancellationTokenSource();
            var ct = _storageScanCts.Token;
            _storageScanRunning = true;
            _scanStartedAt = DateTime.Now;
            _scanLastFoldersCount = 0;
            StorageScanRootLabel.Text = "Analyse de " + root + "…";
            StorageScanCounter.Text = "0 dossiers · 00:00";
            StartScanLiveTimer();

            // Progress<T> is created on the UI thread, so its callback runs there and can update
            // the labels while the scan itself runs elsewhere.
            var progress = new Progress<Services.StorageScanner.ScanProgress>(p =>
            {
                _scanLastFoldersCount = p.FoldersScanned;
                StorageScanRootLabel.Text = TruncatePath(p.CurrentPath, 80);
                UpdateScanCounterText();
            });

            // Runs on the thread pool. Cancellation becomes a null result, and any other exception
            // is logged and also becomes null, so the continuation tests only for null.
            Task.Run(() =>
            {
                try { return Services.StorageScanner.Scan(root, 4, progress, ct); }
                catch (OperationCanceledException) { return null; }
                catch (Exception ex) { LogScanError(ex); return null; }
            }).ContinueWith(t =>
            {
                // TaskScheduler.FromCurrentSynchronizationContext puts this continuation on the UI
                // thread. The running flag and live timer are cleared on every outcome, cancelled
                // included.
                _storageScanRunning = false;
                StopScanLiveTimer();

                if (ct.IsCancellationRequested) return;

                if (t.IsFaulted && t.Exception != null)
                    LogScanError(t.Exception.GetBaseException());

                // A null result covers both failure and cancellation inside the task; the label
                // points the user to the error log.
                if (t.Result == null)
                {
                    ShowScanProgressUI(false);
                    StorageScanRootLabel.Text = "Analyse impossible. Voir storage-scan-error.log dans " + Services.SystemInfoService.UserDataPath + ".";
                    return;
                }
                // The root is the only breadcrumb entry, so rendering starts at the drive's top
                // level.
                _storageRoot = t.Result;
                _storageBreadcrumb.Clear();
                _storageBreadcrumb.Push(_storageRoot);
                ShowScanProgressUI(false);
                RenderCurrentLevel();
                ShowScanCompletedToast();
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void StartScanLiveTimer()
        {
            // Stops any previous timer first, so only one ticker updates the counter.
            StopScanLiveTimer();
            _scanLiveTimer = new System.Windows.Threading.DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(1)
            };
            // Ticks every second, so the elapsed time keeps advancing even when the scanner
            // reports no progress.
            _scanLiveTimer.Tick += (s, e) => UpdateScanCounterText();
            _scanLiveTimer.Start();
        }

        private void StopScanLiveTimer()
        {
            try { _scanLiveTimer?.Stop(); } catch { }
            _scanLiveTimer = null;
        }

        private void UpdateScanCounterText()
        {
            TimeSpan elapsed = DateTime.Now - _scanStartedAt;
            // Hours appear only from one hour up: 75 s shows "01:15" and 3725 s shows "1:02:05".
            string timeText = elapsed.Hours > 0
                ? string.Format("{0}:{1:D2}:{2:D2}", elapsed.Hours, elapsed.Minutes, elapsed.Seconds)
                : string.Format("{0:D2}:{1:D2}", elapsed.Minutes, elapsed.Seconds);
            StorageScanCounter.Text = _scanLastFoldersCount.ToString() + " dossiers analysés · " + timeText;
        }

        private void ShowScanCompletedToast()
        {
            try
            {
                TimeSpan duration = DateTime.Now - _scanStartedAt;
                string durationText;
                // Worked cases: 125 s gives "2 min 5 s", exactly 120 s gives "2 min" and 45 s
                // gives "45 s".
                if (duration.TotalMinutes >= 1.0)
                {
                    int totalMin = (int)duration.TotalMinutes;
                    int remSec = duration.Seconds;
                    durationText = remSec > 0
                        ? totalMin.ToString() + " min " + remSec.ToString() + " s"
                        : totalMin.ToString() + " min";
                }
                else
                {
                    durationText = duration.Seconds.ToString() + " s";
                }
                StorageActionToast.Text = "Analyse terminée en " + durationText + " · " + _scanLastFoldersCount.ToString() + " dossiers analysés";
                StorageActionToast.Foreground = new SolidColorBrush(Color.FromRgb(0x34, 0xd3, 0x99));
                StorageActionToast.Visibility = Visibility.Visible;
                StorageActionToast.Opacity = 1.0;
                // Passing null removes any running opacity animation, so the local Opacity of 1
                // set above takes effect.
                StorageActionToast.BeginAnimation(UIElement.OpacityProperty, null); // pas de fade de l'ancien animation en cours
            }
            catch { }
        }

        private static void LogScanError(Exception ex)
        {
            try
            {
                // Appends a timestamped entry with exception type, message and stack trace to
                // storage-scan-error.log in the user data folder. Write failures are swallowed, so
                // logging never throws into the scan task or its continuation.
                var path = System.IO.Path.Combine(Services.SystemInfoService.UserDataPath, "storage-scan-error.log");
                System.IO.File.AppendAllText(path,
                    "[" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "] " + ex.GetType().Name + ": " + ex.Message + Environment.NewLine + ex.StackTrace + Environment.NewLine + Environment.NewLine);
            }
            catch { }
        }
    }
}
