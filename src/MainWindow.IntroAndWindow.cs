/*
 * Runs the window's startup intro, language and view-mode switching, and window chrome behaviour.
 * The intro builds a centred logo and title row on IntroCanvas and fades in the text and progress
 * bar. A 2.2 s timer sets _introDone and calls TryDismissIntro, which fades the overlay out and
 * then either reopens a restore tool, shows first-launch dialogs or shows the idle sphere.
 * Language and mode switches re-run the string and module builders, and when a scan has finished a
 * mode switch also recomputes the score and scene colour. Size changes apply the global scale at
 * once and a debounced responsive layout that sizes the sphere, side columns, cards and panels.
 * Closing can be cancelled so a background monitor keeps running from the tray.
 */
using System;
using System.Management;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using DiagHubv2.Services;

namespace DiagHubv2
{
    public partial class MainWindow : Window
    {
        // ══════════════════════════════════════════════════════════════════════
        // INTRO
        // ══════════════════════════════════════════════════════════════════════

        private void StartIntroAndScan()
        {
            // Strings are refreshed before the intro is built. Clearing the canvas keeps a second
            // call from stacking another logo row on top of the previous one.
            UpdateUIStrings();
            IntroCanvas.Children.Clear();

            // These are the canvas's declared Width and Height, not its ActualWidth and
            // ActualHeight. If they are left unset (NaN), the centring arithmetic below also gives
            // NaN positions.
            double canvasW  = IntroCanvas.Width;
            double canvasH  = IntroCanvas.Height;
            double logoSize = 132;

            var logoElem = BuildPulseLogo(logoSize);

            var titleTb = new TextBlock
            {
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize   = 56, FontWeight = FontWeights.Normal,
                Foreground = new SolidColorBrush(Color.FromRgb(240, 252, 255)),
                VerticalAlignment = VerticalAlignment.Center
            };
            titleTb.Inlines.Add(new System.Windows.Documents.Run("DiagHub"));
            // The trailing dot is a separate Run so it takes the accent colour while keeping the
            // TextBlock's font and size.
            titleTb.Inlines.Add(new System.Windows.Documents.Run(".") { Foreground = new SolidColorBrush(Color.FromRgb(34, 211, 238)) });

            var tagTb = new TextBlock
            {
                Text = "· DIAGNOSTIC · ENGINE ·",
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 11,
                Foreground = new SolidColorBrush(Color.FromArgb(180, 150, 200, 215)),
                Margin = new Thickness(0, 4, 0, 0)
            };

            var textPanel = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            textPanel.Children.Add(titleTb);
            textPanel.Children.Add(tagTb);

            var hRow = new StackPanel
            {
                Orientation = System.Windows.Controls.Orientation.Horizontal,
                VerticalAlignment = VerticalAlignment.Center
            };
            hRow.Children.Add(logoElem);
            // An empty Border with a fixed width of 28 acts as a spacer between the logo and the
            // text stack.
            hRow.Children.Add(new Border { Width = 28 });
            hRow.Children.Add(textPanel);

            // Measuring against infinite space gives the row's natural size before layout has run,
            // which the centring needs. For example, a 1000×600 canvas and a 500×140 row give Left
            // 250 and Top (600−140)/2−90 = 140.
            hRow.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Size hSize = hRow.DesiredSize;
            Canvas.SetLeft(hRow, (canvasW - hSize.Width) / 2);
            Canvas.SetTop(hRow, (canvasH - hSize.Height) / 2 - 90);
            hRow.Opacity = 0;
            // The row starts invisible and fades in over 700 ms. The text panel and progress bar
            // below are staggered to begin at 400 ms and 700 ms.
            hRow.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(0, 1,
                new Duration(TimeSpan.FromMilliseconds(700)))
            { EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut } });
            IntroCanvas.Children.Add(hRow);

            IntroTextPanel.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(0, 1,
                new Duration(TimeSpan.FromMilliseconds(600)))
            { BeginTime = TimeSpan.FromMilliseconds(400),
              EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut } });

            IntroProgress.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(0, 1,
                new Duration(TimeSpan.FromMilliseconds(500))) { BeginTime = TimeSpan.FromMilliseconds(700) });

            // The fill grows from 0 to 280 px over 3.2 s after a 0.5 s delay, so it ends at about
            // 3.7 s. Its completion also calls TryDismissIntro, which does nothing unless
            // _introDone has already been set.
            var progressAnim = new DoubleAnimation(0, 280.0,
                new Duration(TimeSpan.FromMilliseconds(3200)))
            {
                BeginTime = TimeSpan.FromMilliseconds(500),
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseInOut }
            };
            progressAnim.Completed += (s, e) => TryDismissIntro();
            IntroProgressFill.BeginAnimation(FrameworkElement.WidthProperty, progressAnim);

            // Only this timer sets _introDone. Its call at 2.2 s therefore starts the fade
            // whenever the overlay is still visible, while the progress animation's later call
            // finds the overlay collapsed and returns.
            var introTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(2200) };
            introTimer.Tick += (s, e) => { introTimer.Stop(); _introDone = true; TryDismissIntro(); };
            introTimer.Start();
        }

        internal void TryDismissIntro()
        {
            // Both guards make extra calls harmless. Nothing happens until the intro timer has
            // fired, and nothing happens once the overlay has been collapsed by a finished fade.
            if (!_introDone) return;
            if (IntroOverlay.Visibility == Visibility.Collapsed) return;

            var fadeOut = new DoubleAnimation(1, 0,
                new Duration(TimeSpan.FromMilliseconds(500)))
            { EasingFunction = new CubicEase { EasingMode = EasingMode.EaseIn } };

            // The follow-up work runs only after the 500 ms fade completes, so dialogs and hints
            // never appear over the still-visible overlay. Exactly one of the three branches below
            // runs.
            fadeOut.Completed += (s, e) =>
            {
                IntroOverlay.Visibility = Visibility.Collapsed;
                ShowSymptomsNavOnLaunch();
                UpdateProtectionPill();
                // Handle restore-tool restart
                var restoreTool = GetRestoreToolFromArgs();
                // A non-empty restore-tool value takes priority over the first-launch flow. The
                // advanced tools open 300 ms later with autoTuto set.
                if (!string.IsNullOrEmpty(restoreTool))
                {
                    var restoreTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(300) };
                    restoreTimer.Tick += (ts, te) => { restoreTimer.Stop(); ShowAdvancedTools(restoreTool, autoTuto: true); };
                    restoreTimer.Start();
                }
                else if (IsFirstLaunch())
                {
                    BtnLaunchAnalysis.Visibility = Visibility.Visible;
                    var t = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
                    t.Tick += (ts, te) =>
                    {
                        t.Stop();
                        // The tutorial is shown only when the elevation dialog was not shown, so
                        // the two never appear together on first launch.
                        if (TryShowFirstLaunchElevationDialog()) return;
                        TryShowFirstLaunchTutorial();
                    };
                    t.Start();
                }
                else
                {
                    BtnLaunchAnalysis.Visibility = Visibility.Visible;
                    // On a normal launch the sphere hint and hit area are shown, each only if the
                    // element exists.
                    if (SphereIdleHint != null) SphereIdleHint.Visibility = Visibility.Visible;
                    if (SphereHitArea != null) SphereHitArea.Visibility = Visibility.Visible;
                }
            };

            IntroOverlay.BeginAnimation(UIElement.OpacityProperty, fadeOut);
        }

        // ══════════════════════════════════════════════════════════════════════
        // LANGUAGE
        // ══════════════════════════════════════════════════════════════════════

        private void LangFR_Click(object sender, RoutedEventArgs e) => SetLanguage("fr");
        private void LangEN_Click(object sender, RoutedEventArgs e) => SetLanguage("en");

        private void SetLanguage(string lang)
        {
            // Both language buttons are recoloured on each call, so exactly one of them shows the
            // active accent for "fr" or "en". Any other code leaves both inactive.
            _lang = lang;
            var activeBrush   = new SolidColorBrush(Color.FromRgb(34, 211, 238));
            var inactiveBrush = new SolidColorBrush(Color.FromArgb(165, 150, 200, 215));
            LangFRBtn.Foreground = lang == "fr" ? activeBrush : inactiveBrush;
            LangENBtn.Foreground = lang == "en" ? activeBrush : inactiveBrush;
            UpdateUIStrings();
            UpdateSphereStrings();
            RebuildModuleColumnStrings();
            BuildMoreMenu();
            // The verdict text is re-rendered only after a scan has finished, because before that
            // no score exists to describe.
            if (_scanComplete) UpdateVerdictText(_score);
        }

        // ══════════════════════════════════════════════════════════════════════
        // MODE (Simple / Pré-achat)
        // ══════════════════════════════════════════════════════════════════════

        private void BtnModeSimple_Click(object sender, RoutedEventArgs e)
        {
            // _viewMode is a plain string compared literally throughout ("simple" or "prebuy"), so
            // the two values must stay spelled identically everywhere.
            _viewMode = "simple";
            UpdateModeButtons();
            RebuildAfterModeChange();
        }

        private void BtnModePrebuy_Click(object sender, RoutedEventArgs e)
        {
            _viewMode = "prebuy";
            UpdateModeButtons();
            RebuildAfterModeChange();
        }

        private void RebuildAfterModeChange()
        {
            // Columns, strings and button visibility are rebuilt for the new mode first. The
            // components card and usage verdict are hidden whether or not a scan exists.
            BuildModuleColumns();
            UpdateSphereStrings();
            RebuildSymptomsNavVisibility();
            HideComponentsCard();
            HideUsageVerdict();
            UpdatePowerReportButtonVisibility();
            UpdateOptimizeButtonVisibility();

            if (_scanComplete)
            {
                ApplyIdleDim(false);
                if (SphereIdleHint != null) SphereIdleHint.Visibility = Visibility.Collapsed;
                // Results are remapped to the new mode's modules before scoring, because
                // ComputeSymptomScore runs on that mapping. Thresholds: 75 and above is green,
                // 45–74 is amber and below 45 is red, so a score of 60 gives "amber" and the amber
                // colour in simple mode. In prebuy mode the colour comes from GetUsageGradeColor
                // instead.
                MapResultsToModules();
                UpdateModuleCards();
                int sc = ComputeSymptomScore();
                _score = sc;
                _scenario = sc >= 75 ? "green" : sc >= 45 ? "amber" : "red";
                Color sceneColor = _viewMode == "prebuy"
                    ? GetUsageGradeColor(sc)
                    : sc >= 75 ? Color.FromRgb(52, 211, 153)
                    : sc >= 45 ? Color.FromRgb(245, 158, 11)
                               : Color.FromRgb(239, 68, 68);
                UpdateSphereScore(sc, sceneColor);
                UpdateAmbientColors(sceneColor);
                UpdateVerdictText(sc);
                if (_viewMode == "prebuy")
                {
                    // In prebuy mode the sphere shows a usage grade instead of the number, and the
                    // "on ten" label is hidden.
                    if (_scoreTxt != null) _scoreTxt.Text = GetUsageGrade(sc);
                    if (_scoreOnTenLabel != null) _scoreOnTenLabel.Opacity = 0;
                }
                else
                {
                    foreach (var ring in _coronaRings)
                    {
                        // Passing null removes any running animation on the property. Without
                        // that, the animated value would keep overriding the local Opacity = 0 set
                        // next, and the scale animations on the ring's transform are cleared the
                        // same way.
                        ring.BeginAnimation(UIElement.OpacityProperty, null);
                        ring.Opacity = 0;
                        if (ring.RenderTransform is ScaleTransform stOut)
                        {
                            stOut.BeginAnimation(ScaleTransform.ScaleXProperty, null);
                            stOut.BeginAnimation(ScaleTransform.ScaleYProperty, null);
                        }
                    }
                }
            }
            else
            {
                // With no scan in this mode, every score element is blanked and the view is dimmed
                // back to its idle look.
                if (_scoreTxt != null) { _scoreTxt.Text = ""; _scoreTxt.Opacity = 0; }
                if (_scoreIndexLabel != null) _scoreIndexLabel.Opacity = 0;
                if (_scoreOnTenLabel != null) _scoreOnTenLabel.Opacity = 0;
                if (_statePip != null) _statePip.Opacity = 0;
                if (_stateLabel != null) _stateLabel.Text = "";
                ApplyIdleDim(true);

                // The caption text is reset here, but its button stays collapsed until something
                // else shows it.
                if (SphereRescanCaptionLabel != null) SphereRescanCaptionLabel.Text = " RE-SCANNER";
                if (BtnSphereRescanCaption != null) BtnSphereRescanCaption.Visibility = Visibility.Collapsed;

                foreach (var ring in _coronaRings)
                {
                    ring.BeginAnimation(UIElement.OpacityProperty, null);
                    ring.Opacity = 0;
                    if (ring.RenderTransform is ScaleTransform st)
                    {
                        st.BeginAnimation(ScaleTransform.ScaleXProperty, null);
                        st.BeginAnimation(ScaleTransform.ScaleYProperty, null);
                    }
                }

                VerdictText.Text = "";
                VerdictSubText.Text = "";
                if (SphereIdleHint != null) SphereIdleHint.Visibility = Visibility.Visible;
                if (SphereHitArea != null) SphereHitArea.Visibility = Visibility.Visible;
            }
        }

        private void UpdateModeButtons()
        {
            // Only BtnModeSimple is checked. The other named elements used below are treated as
            // assigned whenever this one is.
            if (BtnModeSimple == null) return;
            var activeFill = new LinearGradientBrush
            {
                StartPoint = new Point(0, 0), EndPoint = new Point(0, 1)
            };
            // The active background is a vertical gradient of the same cyan, fading from alpha 65
            // at the top to 28 at the bottom.
            activeFill.GradientStops.Add(new GradientStop(Color.FromArgb(65, 34, 211, 238), 0.0));
            activeFill.GradientStops.Add(new GradientStop(Color.FromArgb(28, 34, 211, 238), 1.0));

            var inactiveFill  = Brushes.Transparent;
            var activeFg   = new SolidColorBrush(Color.FromRgb(197, 242, 251));
            var inactiveFg = new SolidColorBrush(Color.FromArgb(165, 150, 200, 215));

            // The cast to Brush gives the conditional a common type between the
            // LinearGradientBrush and the SolidColorBrush from Brushes.Transparent.
            BtnModeSimple.Background = _viewMode == "simple" ? (Brush)activeFill : inactiveFill;
            BtnModeSimple.Foreground = _viewMode == "simple" ? activeFg : inactiveFg;
            BtnModePrebuy.Background = _viewMode == "prebuy" ? (Brush)activeFill : inactiveFill;
            BtnModePrebuy.Foreground = _viewMode == "prebuy" ? activeFg : inactiveFg;

            BtnModeSimpleDot.Visibility = _viewMode == "simple" ? Visibility.Visible : Visibility.Collapsed;
            BtnModePrebuyDot.Visibility = _viewMode == "prebuy" ? Visibility.Visible : Visibility.Collapsed;

            // Protection button hidden in prebuy
            var prot = _viewMode == "prebuy" ? Visibility.Collapsed : Visibility.Visible;
            if (BtnProtection != null) BtnProtection.Visibility = prot;
            if (ProtectionDivider != null) ProtectionDivider.Visibility = prot;

            if (PerfLegend != null)
            {
                // The legend content is built fresh on each switch into prebuy and dropped (Child
                // set to null) in simple mode.
                PerfLegend.Child = _viewMode == "prebuy" ? BuildPerfLegendContent() : null;
                PerfLegend.Visibility = _viewMode == "prebuy" ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        // ══════════════════════════════════════════════════════════════════════
        // SPHERE IDLE DIM
        // ══════════════════════════════════════════════════════════════════════

        internal void ApplyIdleDim(bool idle)
        {
            // The idle state dims to 32% opacity. The legend is touched only while visible, so a
            // hidden legend keeps whatever opacity it had.
            double op = idle ? 0.32 : 1.0;
            if (LeftColumn != null) LeftColumn.Opacity = op;
            if (RightColumn != null) RightColumn.Opacity = op;
            if (PerfLegend != null && PerfLegend.Visibility == Visibility.Visible)
                PerfLegend.Opacity = op;
            if (SphereViewbox != null) SphereViewbox.Opacity = op;
        }

        // ══════════════════════════════════════════════════════════════════════
        // WINDOW CONTROLS
        // ══════════════════════════════════════════════════════════════════════

        private void BtnReplayIntro_Click(object sender, RoutedEventArgs e)
        {
            // Replay clears _introDone first, so nothing dismisses the overlay until the replay
            // timer sets it again. Clearing the fade animation is needed because the previous
            // fade-out still holds opacity at 0 over any local value.
            _introDone = false;
            IntroOverlay.BeginAnimation(UIElement.OpacityProperty, null);
            IntroOverlay.Opacity = 1;
            IntroOverlay.Visibility = Visibility.Visible;
            IntroTextPanel.Opacity = 0;
            IntroProgress.Opacity = 0;
            IntroProgressFill.Width = 0;
            IntroTextPanel.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(0, 1,
                new Duration(TimeSpan.FromMilliseconds(600))) { EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut } });
            IntroProgress.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(0, 1,
                new Duration(TimeSpan.FromMilliseconds(500))) { BeginTime = TimeSpan.FromMilliseconds(400) });
            // This fill animation has no Completed handler, so dismissal comes only from the 3.3 s
            // timer, which fires before the fill reaches 280 px at 3.5 s. The logo row on
            // IntroCanvas is not rebuilt here.
            IntroProgressFill.BeginAnimation(FrameworkElement.WidthProperty, new DoubleAnimation(0, 280.0,
                new Duration(TimeSpan.FromMilliseconds(3000))) { BeginTime = TimeSpan.FromMilliseconds(500), EasingFunction = new CubicEase { EasingMode = EasingMode.EaseInOut } });

            var replayTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(3300) };
            replayTimer.Tick += (s, ev) => { replayTimer.Stop(); _introDone = true; TryDismissIntro(); };
            replayTimer.Start();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e) => Close();

        /// <summary>
        /// The summary is fetched and matched with two regular expressions rather than parsed as
        /// JSON. If either field is missing, or the count is below 1 or the average is 0 or less,
        /// the pill stays as it was. Any exception, including a failed download or parse, ends the
        /// method silently. For example, "average": 4.56 and "count": 12 show "4.6" and "(12)".
        /// </summary>
        private async void LoadTopRatingAsync()
        {
            try
            {
                using (var client = new WebClient())
                {
                    client.Headers[HttpRequestHeader.UserAgent] = "DiagHub/" + ChangelogService.CurrentVersion;
                    // ServicePointManager.SecurityProtocol is a process-wide static, so this
                    // assignment also applies to later ServicePointManager-based requests
                    // elsewhere in the process.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11;
                    string json = await client.DownloadStringTaskAsync("https://diaghub-feedback.example/rating-summary");
                    var mAvg = System.Text.RegularExpressions.Regex.Match(json, "\"average\"\\s*:\\s*(\\d+(?:\\.\\d+)?)");
                    var mCnt = System.Text.RegularExpressions.Regex.Match(json, "\"count\"\\s*:\\s*(\\d+)");
                    if (!mAvg.Success || !mCnt.Success) return;
                    int count = int.Parse(mCnt.Groups[1].Value);
                    // Invariant culture is required so the "." in the captured digits parses the
                    // same under any locale, including those that use a comma as the decimal
                    // separator.
                    double avg = double.Parse(mAvg.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
                    if (count < 1 || avg <= 0) return;
                    // Dispatcher.Invoke runs the element updates on the window's UI thread,
                    // whichever thread the await continuation resumed on.
                    Dispatcher.Invoke(() =>
                    {
                        if (TopRatingValue != null)
                            TopRatingValue.Text = avg.ToString("F1", System.Globalization.CultureInfo.InvariantCulture);
                        if (TopRatingCount != null)
                            TopRatingCount.Text = "(" + count.ToString() + ")";
                        if (TopRatingPill != null)
                            TopRatingPill.Visibility = System.Windows.Visibility.Visible;
                    });
                }
            }
            catch { }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // There are three outcomes. An active background monitor hides the window to the tray.
            // A window that has a monitor widget tries to enter background mode and stays open if
            // that succeeds. Otherwise the placement is saved, the survey hook may act on e, and
            // the normal close proceeds. _trayQuitRequested bypasses both cancellations.
            if (_backgroundMonitorActive && !_trayQuitRequested)
            {
                e.Cancel = true;
                MinimizeToTray();
                return;
            }
            if (!_trayQuitRequested && _monitorWidget != null && EnterBackgroundMonitor())
            {
                e.Cancel = true;
                return;
            }
            SaveWindowPlacement();
            TryInterceptExitForSurvey(e);
            base.OnClosing(e);
        }

        private void BtnMinimize_Click(object sender, RoutedEventArgs e) => WindowState = WindowState.Minimized;
        private void BtnMaximize_Click(object sender, RoutedEventArgs e)
        {
            // Leaving maximized sizes the window to 80% of the work area, centred. For example, a
            // 1920×1040 work area gives 1536×832 at Left 192 and Top 104.
            if (WindowState == WindowState.Maximized)
            {
                // Toggle: restore to 80% des dimensions d'écran, centré
                var wa = SystemParameters.WorkArea;  // exclut la barre des tâches
                Width  = Math.Round(wa.Width  * 0.80);
                Height = Math.Round(wa.Height * 0.80);
                Left   = wa.Left + (wa.Width  - Width)  / 2;
                Top    = wa.Top  + (wa.Height - Height) / 2;
                WindowState = WindowState.Normal;
            }
            else
                WindowState = WindowState.Maximized;
        }

        // Bouton ▢ : bascule maximiser ↔ restaurer
        private void Window_StateChanged(object sender, EventArgs e)
        {
            if (BtnMaximize == null) return;
            // A state change reapplies scale and layout immediately, without the resize debounce.
            BtnMaximize.Content = WindowState == WindowState.Maximized ? "❐" : "□";
            ApplyGlobalScale();
            ApplyResponsiveLayout();
        }

        // Layout qui s'adapte à la taille courante de la fenêtre.
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The scale is reapplied on every size event. The layout timer is created once and
            // restarted on each event, so ApplyResponsiveLayout runs only once, 80 ms after the
            // last resize event.
            ApplyGlobalScale();
            if (_resizeDebounce == null)
            {
                _resizeDebounce = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(80) };
                _resizeDebounce.Tick += (s, _) => { _resizeDebounce.Stop(); ApplyResponsiveLayout(); };
            }
            _resizeDebounce.Stop();
            _resizeDebounce.Start();
        }

        private void ApplyResponsiveLayout()
        {
            // Taille de référence : RootGrid si dimensionné, sinon la fenêtre.
            double w = !double.IsNaN(RootGrid.Width) && RootGrid.Width > 0 ? RootGrid.Width : ActualWidth;
            double h = !double.IsNaN(RootGrid.Height) && RootGrid.Height > 0 ? RootGrid.Height : ActualHeight;
            if (w < 1 || h < 1) return;

            // The sphere is clamped between 280 and 560 px, and the lower bound wins when the
            // window is small. For example, simple mode at w=1400 and h=900 gives sphereMax 508,
            // sideWidth 256 and sphereW min(508, 888) = 508.
            double sphereMax = Math.Max(280, Math.Min(560, h - 392));
            double sideWidth = (_viewMode == "prebuy" ? 270 : 250) + 6;
            double sphereW   = Math.Max(280, Math.Min(sphereMax, w - 2 * sideWidth));
            SphereViewbox.MaxWidth  = sphereW;
            SphereViewbox.MaxHeight = sphereW;
            MainStage.ColumnDefinitions[1].Width = new GridLength(sphereW);

            // Continuing that example: sideSpace is (1400−508)/2−90 = 356, so the card width is
            // clamped to 290.
            double sideSpace = (w - sphereW) / 2.0 - 90;
            // Card width is bounded below by 160 and above by 290, whatever space is left beside
            // the sphere.
            _responsiveCardWidth = (int)Math.Max(160, Math.Min(290, sideSpace));

            // Layout responsive maison : on serre les 2 colonnes incurvées quand
            // la fenêtre est étroite, pour qu'elles ne rentrent pas dans la sphère.
            if (LeftColumn != null && RightColumn != null)
            {
                bool prebuy = _viewMode == "prebuy";
                int colMarginReserve = prebuy ? 70 : 90;
                int colMaxW          = prebuy ? 340 : 290;
                int colMinW          = prebuy ? 200 : 160;
                int availableHalf    = (int)((w - sphereW) / 2.0);
                // Continuing the example: availableHalf is 446, so colW = min(290, max(160,
                // 446−90−6)) = 290. At w=900 and h=700 the sphere is 308 wide, availableHalf is
                // 296 and colW is 200.
                int colW = Math.Min(colMaxW, Math.Max(colMinW, availableHalf - colMarginReserve - 6));
                LeftColumn.Width  = colW;
                RightColumn.Width = colW;
                LeftColumn.Margin = new Thickness(0, 0, colMarginReserve, 0);
                RightColumn.Margin = new Thickness(colMarginReserve, 0, 0, 0);

                // Cartes alignées sur la largeur des colonnes (uniformes)
                foreach (var card in _moduleCardBorders.Values)
                    if (card != null) card.Width = colW;
            }

            // Card widths are set before ReserveLayoutSpace runs.
            ReserveLayoutSpace();

            // Verdict card : adapter au layout réel disponible (pas au 1260 design)
            if (UsageVerdictCard != null)
            {
                // The verdict card gets the width left after both side card widths plus 50 each,
                // clamped to 380–560. A card width of 290 at w=1400 leaves 720, which is clamped
                // to 560.
                double usageAvail = w - 2 * (_responsiveCardWidth + 50);
                UsageVerdictCard.Width = Math.Max(380, Math.Min(560, usageAvail));
            }

            // Detail panel (popup gauche) : ~45% de la largeur, max 460
            if (DetailPanel != null)
            {
                // At w=900 the detail panel gets 0.45×900 = 405. At w=1400 it would get 630, which
                // is clamped to 460.
                DetailPanel.Width = Math.Max(320, Math.Min(460, w * 0.45));
            }

            // Advanced tools panel : largeur moins 80, max 720
            if (AdvancedToolsPanel != null)
            {
                // The advanced tools panel keeps an 80 px margin up to 720 wide, and its height
                // limit never drops below 400.
                AdvancedToolsPanel.Width = Math.Max(480, Math.Min(720, w - 80));
                AdvancedToolsPanel.MaxHeight = Math.Max(400, h - 80);
            }

            // Panels modaux centrés
            if (FeedbackOverlayPanel != null)
                FeedbackOverlayPanel.Width = Math.Max(380, Math.Min(560, w - 80));
            // The symptom modal uses the same 380–560 clamp as the feedback panel and may not
            // exist yet, hence the null check.
            if (_symptomModalPanel != null)
                _symptomModalPanel.Width = Math.Max(380, Math.Min(560, w - 80));
        }

        // ── Mise à l'échelle globale ──────────────────────────────────────
        // Sur un écran pas assez haut pour la fenêtre, on réduit uniformément
        // tout le contenu (mise à l'échelle) pour qu'il tienne toujours
        // entièrement. Quand la fenêtre a la place, l'échelle reste à 1
        // (aucun changement visuel).
        private void ApplyGlobalScale()
        {
            // Nothing is scaled until the window has a real size and the scale target and root
            // grid both exist.
            if (RootScale == null || RootGrid == null) return;

            double vw = ActualWidth;
            double vh = ActualHeight;
            if (vw < 1 || vh < 1) return;

            // Hauteur nécessaire : la hauteur mesurée si elle est connue,
            // jamais moins que la hauteur naturelle de référence.
            double reqH = _requiredContentH > 0 ? Math.Max(NaturalH, _requiredContentH) : NaturalH;

            // Facteur de réduction (jamais agrandi au-delà de 1).
            double scale = Math.Min(1.0, vh / reqH);

            // Largeur : RootGrid élargi à vw/scale pour remplir la fenêtre,
            // jamais sous NaturalW (sinon on réduit davantage l'échelle).
            double effW = scale > 0.0001 ? vw / scale : NaturalW;
            if (effW < NaturalW)
            {
                scale = Math.Min(scale, vw / NaturalW);
                effW = NaturalW;
            }

            // Scales within 0.001 of 1 count as unscaled. Resetting Width and Height to NaN lets
            // ApplyResponsiveLayout fall back to the window's actual size.
            if (scale >= 0.999)
            {
                RootScale.ScaleX = 1;
                RootScale.ScaleY = 1;
                RootGrid.Width = double.NaN;
                RootGrid.Height = double.NaN;
                RootGrid.HorizontalAlignment = HorizontalAlignment.Stretch;
                RootGrid.VerticalAlignment = VerticalAlignment.Stretch;
            }
            else
            {
                // RootGrid aux dimensions calculées, collé en haut,
                // centré horizontalement, puis mis à l'échelle pour contenir.
                RootGrid.Width = effW;
                RootGrid.Height = reqH;
                RootGrid.HorizontalAlignment = HorizontalAlignment.Center;
                RootGrid.VerticalAlignment = VerticalAlignment.Top;
                RootScale.ScaleX = scale;
                RootScale.ScaleY = scale;
            }
        }

        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only drag when clicking in the top title-bar area
            var pos = e.GetPosition(RootGrid);
            // Only presses within the top 66 px of RootGrid start a window drag. DragMove throws
            // if the left button is no longer down, and that exception is swallowed.
            if (pos.Y < 66) { try { DragMove(); } catch { } }
        }

        private void TriggerRescan()
        {
            // Reset le scan de la vue active SEULEMENT — l'autre reste mémorisée
            // pour que l'utilisateur puisse basculer Bilan PC ↔ Pré-achat sans relancer.
            if (_viewMode == "prebuy") _scanCompletePrebuy = false;
            else _scanCompleteHealth = false;
            // After the current mode's completion flag is cleared, the verdict, mode selector,
            // module header and sphere controls are hidden and both columns are dimmed to 25%
            // while the scan runs. The sphere is reset before the progress animation and the scan
            // start.
            VerdictText.Text    = "";
            VerdictSubText.Text = "";
            ModeSegmentBorder.Visibility    = Visibility.Collapsed;
            ModulesHeader.Visibility        = Visibility.Collapsed;
            SphereHitArea.Visibility        = Visibility.Collapsed;
            BtnSphereRescanCaption.Visibility = Visibility.Collapsed;
            if (BtnSignalerBottom != null) BtnSignalerBottom.Visibility = Visibility.Collapsed;
            if (BtnOptimizePc != null) BtnOptimizePc.Visibility = Visibility.Collapsed;
            LeftColumn.Opacity              = 0.25;
            RightColumn.Opacity             = 0.25;
            ResetSphereForRescan();
            StartScoreProgressAnimation();
            RunScan();
        }

        private void BtnLaunchAnalysis_Click(object sender, RoutedEventArgs e)
        {
            // The button is disabled and relabelled for the duration of the scan. The score is set
            // to "0" and made visible before the progress animation starts counting.
            BtnLaunchAnalysis.IsEnabled = false;
            BtnLaunchLabel.Text = "ANALYSE EN COURS...";
            BtnLaunchLabel.Foreground = new SolidColorBrush(Color.FromArgb(110, 34, 211, 238));
            if (SphereIdleHint != null) SphereIdleHint.Visibility = Visibility.Collapsed;
            if (_scoreTxt != null) { _scoreTxt.Text = "0"; _scoreTxt.Opacity = 1; }
            StartSphereAnimations();
            StartScoreProgressAnimation();
            RunScan();
        }

        private void BtnSymptoms_Click(object sender, RoutedEventArgs e) => ShowSymptomsPanel();
        private void BtnMore_Click(object sender, RoutedEventArgs e)
        {
            // The menu works as a toggle and is rebuilt on every opening.
            if (MoreMenuPanel.Visibility == Visibility.Visible)
            {
                MoreMenuPanel.Visibility = Visibility.Collapsed;
                return;
            }
            BuildMoreMenu();
            MoreMenuPanel.Visibility = Visibility.Visible;
        }
    }
}
