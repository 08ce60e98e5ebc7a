/*
 * Handles the simple-view symptoms navigation, the vertical layout margins around the main stage
 * and sphere, and the focused diagnostic for one symptom. ReserveLayoutSpace turns the measured
 * heights of the symptoms bar, verdict banner and sub-sphere bar into margins, and queues a
 * rescale when the needed height moves by more than 2 px. TriggerFocusedDiagnostic marks the
 * symptom active and prepares its result modal. It then calls StartFocusedDiagnostic, which adds
 * sweep overlays to the relevant cards, dims the other cards, masks the score and arms a 3.2 s
 * timer. When the timer fires, the tick calls EndFocusedDiagnostic, then RunSymptomDiagnostic and
 * the result modal. Chip taps and ChooseSymptom also call EndFocusedDiagnostic, which nulls the
 * timer, so a scan cut short never runs its completion callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Windows.Shapes;
using Microsoft.Win32;
using DiagHubv2.Models;
using DiagHubv2.Services;

namespace DiagHubv2
{
    public partial class MainWindow : Window
    {
        // ═══ LIQUID GLASS BUTTON ═══
        private ControlTemplate BuildRoundedButtonTemplate(double radius)
        {
            // Builds a button template that is just a rounded Border around a centred
            // ContentPresenter. Only Background and Padding are template-bound and there are no
            // triggers, so any hover or pressed look must come from the caller.
            var ct = new ControlTemplate(typeof(Button));
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(Control.BackgroundProperty));
            border.SetValue(Border.CornerRadiusProperty, new CornerRadius(radius));
            border.SetValue(Border.PaddingProperty, new TemplateBindingExtension(Control.PaddingProperty));
            var cp = new FrameworkElementFactory(typeof(ContentPresenter));
            cp.SetValue(ContentPresenter.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            cp.SetValue(ContentPresenter.VerticalAlignmentProperty, VerticalAlignment.Center);
            border.AppendChild(cp);
            ct.VisualTree = border;
            return ct;
        }

        // ═══ SYMPTOM KEY LIST ═══
        private string[] SymptomKeys => _isDesktop
            ? new[] { "slow", "hot", "crash", "boot", "noise" }
            : new[] { "slow", "hot", "battery", "crash", "boot", "noise" };

        // ═══ INITIAL POPULATION ═══
        internal void ShowSymptomsNavOnLaunch()
        {
            // Only kick off the symptom UI when (re)entering simple view.
            if (_viewMode != "simple") return;
            // Builds the bar every time simple view is entered, and marks it built so
            // RebuildSymptomsNavVisibility does not build it a second time.
            BuildSymptomsNav();
            _symptomsNavBuilt = true;
            SymptomsNavBar.Visibility = Visibility.Visible;
        }

        // ═══ VERTICAL LAYOUT RESERVATION (resolution-proof) ═══
        // MainStage's TOP margin reserves the symptoms bar from the bar's real measured height, and the
        // sphere's BOTTOM margin comes from the summed measured height of the verdict banner and the
        // sub-sphere bar. When the height the columns require changes, the global scale is re-applied.
        private void ReserveLayoutSpace()
        {
            // Both margin targets are required; before they exist nothing is reserved and no
            // rescale is queued.
            if (MainStage == null || SphereViewbox == null) return;

            // ---------- TOP: keep the row-0 band clear of the symptoms bar ----------
            bool navVisible = SymptomsNavBar != null && SymptomsNavBar.Visibility == Visibility.Visible;
            // ActualHeight is 0 before the first layout pass, so 90 px stands in until the bar is
            // measured. Example: a measured 64 px bar gives topPx = 76 + 64 + 18 = 158, and a
            // hidden bar gives 78.
            double barMeasured = SymptomsNavBar != null && SymptomsNavBar.ActualHeight > 1
                ? SymptomsNavBar.ActualHeight
                : 90.0;
            // baseH=76 (top strip) + barHeight + 18 (gap between bar bottom and STATUS row top).
            double topPx = navVisible ? 76.0 + barMeasured + 18.0 : 78.0;

            // ---------- BOTTOM: measured height of the tallest hero column ----------
            double subSphereH = SubSphereBar != null && SubSphereBar.ActualHeight > 1
                ? SubSphereBar.ActualHeight
                : 90.0;  // plausible while still measuring
            // An unmeasured banner reserves nothing, unlike the sub-sphere bar, which falls back
            // to 90 px.
            double bannerH = VerdictStack != null && VerdictStack.ActualHeight > 1
                ? VerdictStack.ActualHeight
                : 0.0;
            // ActualHeight excludes margins, so the banner's top and bottom margins are added
            // separately.
            double bannerVMargin = VerdictStack != null
                ? VerdictStack.Margin.Top + VerdictStack.Margin.Bottom
                : 0.0;
            // Example: sub-sphere 90, banner 120 and margins 12 + 8 give 86 + 90 + 120 + 20 = 316
            // px reserved under the sphere.
            double bottomPx = 86.0 + subSphereH + bannerH + bannerVMargin;

            // MainStage keeps a fixed 86 px bottom, while the sphere also clears the banner and
            // the sub-sphere bar.
            MainStage.Margin = new Thickness(0, topPx, 0, 86.0);
            SphereViewbox.Margin = new Thickness(0, topPx, 0, bottomPx);
            // The idle hint copies the sphere's margins so it stays centred over the same area.
            if (SphereIdleHint != null)
                SphereIdleHint.Margin = new Thickness(0, topPx, 0, bottomPx);

            // ---------- Window height the column content actually requires ----------
            double colH = 0.0;
            // DesiredSize comes from the last measure pass, so the taller of the two columns sets
            // the content height.
            if (LeftColumn != null && LeftColumn.DesiredSize.Height > colH) colH = LeftColumn.DesiredSize.Height;
            if (RightColumn != null && RightColumn.DesiredSize.Height > colH) colH = RightColumn.DesiredSize.Height;
            // Below 50 px the columns are treated as not yet measured and 380 px is assumed.
            if (colH < 50.0) colH = 380.0; // fallback until layout measures both columns

            // Example: 158 + 316 + 380 + 8 = 862 px of window content required.
            double required = topPx + bottomPx + colH + 8.0;
            // The 2 px tolerance absorbs measurement jitter, so tiny size changes do not queue a
            // rescale.
            if (Math.Abs(required - _requiredContentH) > 2.0)
            {
                _requiredContentH = required;
                // Coalesces bursts of size events into a single pending ApplyGlobalScale call.
                if (!_scaleRefreshQueued)
                {
                    _scaleRefreshQueued = true;
                    // Runs at Render priority, after the current layout work. The flag is cleared
                    // first, so a later change can queue another refresh.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        _scaleRefreshQueued = false;
                        ApplyGlobalScale();
                    }), DispatcherPriority.Render);
                }
            }
        }

        // These relayout handlers re-reserve the verticals as the measured band/banner/bar geometry changes.
        private void SymptomsNavBar_VisChanged(object sender, DependencyPropertyChangedEventArgs e) { ReserveLayoutSpace(); }
        /// <summary>
        /// Each of these handlers just recomputes the reservation from the current measured sizes.
        /// </summary>
        private void SymptomsNavBar_SizeChanged(object sender, SizeChangedEventArgs e) { ReserveLayoutSpace(); }
        private void VerdictStack_SizeChanged(object sender, SizeChangedEventArgs e) { ReserveLayoutSpace(); }
        private void SubSphereBar_SizeChanged(object sender, SizeChangedEventArgs e) { ReserveLayoutSpace(); }

        /// <summary>
        /// Keeps the bar in step with the view mode. The bar is built lazily once per entry into
        /// simple view, and leaving simple view resets the flag so the next entry rebuilds it
        /// fresh.
        /// </summary>
        internal void RebuildSymptomsNavVisibility()
        {
            // Any mode other than "simple" collapses the bar.
            if (_viewMode == "simple")
            {
                if (!_symptomsNavBuilt)
                {
                    BuildSymptomsNav();
                    _symptomsNavBuilt = true;
                }
                SymptomsNavBar.Visibility = Visibility.Visible;
            }
            else
            {
                SymptomsNavBar.Visibility = Visibility.Collapsed;
                _symptomsNavBuilt = false;
            }
            // Legacy top-right pill is retired — Symptômes button lives in row 2.
            BtnSymptoms.Visibility = Visibility.Collapsed;
        }

        // ═══ COLLAPSED SYMPTOMS NAV ═══
        private void BuildSymptomsNav()
        {
            // Clears both the visual children and _navChips, so RefreshNavChipStates has nothing
            // to repaint until BuildNavChip registers chips again.
            SymptomsNavTitle.Visibility = Visibility.Collapsed;
            SymptomsNavChips.Children.Clear();
            _navChips.Clear();

            // The bar holds only the single button that opens the symptoms modal.
            SymptomsNavChips.Children.Add(BuildSymptomsNavButton());
        }

        // Single pill-style "Symptômes ›" button that opens the symptoms modal.
        private Border BuildSymptomsNavButton()
        {
            // The idle colours are captured in locals so MouseLeave can restore exactly the
            // starting look.
            var bgColor     = Color.FromArgb(20, 34, 211, 238);
            var borderColor = Color.FromArgb(135, 34, 211, 238);

            // A Border stands in for a button: clicks are taken from MouseLeftButtonUp, and the
            // hand cursor signals that it is clickable.
            var b = new Border
            {
                Background = new SolidColorBrush(bgColor),
                BorderBrush = new SolidColorBrush(borderColor),
                BorderThickness = new Thickness(1.2),
                CornerRadius = new CornerRadius(22),
                Padding = new Thickness(22, 12, 20, 12),
                Cursor = Cursors.Hand
            };

            var sp = new StackPanel { Orientation = Orientation.Horizontal,
                                      HorizontalAlignment = HorizontalAlignment.Center };
            sp.Children.Add(new TextBlock
            {
                Text = "🔎",
                FontFamily = new FontFamily("Segoe UI Emoji"),
                FontSize = 15,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 10, 0)
            });
            sp.Children.Add(new TextBlock
            {
                Text = T("symptomsTitle"),
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 13,
                FontWeight = FontWeights.Medium,
                Foreground = new SolidColorBrush(Color.FromRgb(0xE6, 0xF6, 0xFB)),
                VerticalAlignment = VerticalAlignment.Center
            });
            sp.Children.Add(new TextBlock
            {
                Text = "  ›",
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 15,
                Foreground = new SolidColorBrush(Color.FromArgb(150, 34, 211, 238)),
                VerticalAlignment = VerticalAlignment.Center
            });

            b.Child = sp;
            // Hover raises the alpha of the same cyan (20→45 fill, 135→180 outline).
            b.MouseEnter += (s, e) =>
            {
                b.Background = new SolidColorBrush(Color.FromArgb(45, 34, 211, 238));
                b.BorderBrush = new SolidColorBrush(Color.FromArgb(180, 34, 211, 238));
            };
            b.MouseLeave += (s, e) =>
            {
                b.Background = new SolidColorBrush(bgColor);
                b.BorderBrush = new SolidColorBrush(borderColor);
            };
            // The modal opens on mouse release over the pill.
            b.MouseLeftButtonUp += (s, e) => ShowSymptomsModal();

            // Same gentle fade-in used by the chips so the bar still feels alive.
            b.Opacity = 0;
            // Opacity is set to 0 first, so nothing shows during the 200 ms delay. The animation
            // holds its end value of 1 once the 280 ms fade completes.
            var fadeIn = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromMilliseconds(280)))
            {
                BeginTime = TimeSpan.FromMilliseconds(200),
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
            };
            b.BeginAnimation(OpacityProperty, fadeIn);

            return b;
        }

        /// <summary>
        /// Builds one symptom chip. idx controls the left spacing (none on the first chip) and the
        /// staggered fade delay of 200 + 60 × idx ms, so idx 3 starts at 380 ms. The chip is stored
        /// in _navChips under its key, replacing any earlier chip for that key.
        /// </summary>
        private Border BuildNavChip(string key, int idx)
        {
            // The highlight state is read once at build time; later changes go through
            // RefreshNavChipStates.
            bool isActive = _activeSymptoms.Contains(key);
            var accentColor = isActive ? Color.FromArgb(38, 245, 158, 11) : Color.FromArgb(15, 34, 211, 238);
            var borderColor = isActive ? Color.FromArgb(178, 245, 158, 11) : Color.FromArgb(64, 34, 211, 238);

            var bgGrad = new LinearGradientBrush { StartPoint = new Point(0, 0), EndPoint = new Point(0, 1) };
            // Top stop is 30 alpha brighter (capped at 255) and bottom stop 10 darker (floored at
            // 0). Example: inactive alpha 15 gives 45 → 5, and active 38 gives 68 → 28.
            bgGrad.GradientStops.Add(new GradientStop(Color.FromArgb((byte)Math.Min(255, accentColor.A + 30), accentColor.R, accentColor.G, accentColor.B), 0));
            bgGrad.GradientStops.Add(new GradientStop(Color.FromArgb((byte)Math.Max(0, accentColor.A - 10), accentColor.R, accentColor.G, accentColor.B), 1));

            // Liquid-glass chip: soft drop shadow for pop.
            var chip = new Border
            {
                Background = bgGrad,
                BorderBrush = new SolidColorBrush(borderColor),
                BorderThickness = new Thickness(1.2),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(18, 12, 18, 12),
                Margin = new Thickness(idx == 0 ? 0 : 8, 0, 0, 0),
                Cursor = Cursors.Hand,
                MinWidth = 120,
                Effect = new System.Windows.Media.Effects.DropShadowEffect
                {
                    Color = Color.FromArgb(255, 0, 3, 10),
                    BlurRadius = 10,
                    ShadowDepth = 2,
                    Opacity = 0.32,
                    Direction = 270
                }
            };

            var innerStack = new StackPanel
            {
                HorizontalAlignment = HorizontalAlignment.Center
            };

            var iconScale = 20.0;
            var iconColor = isActive ? Color.FromRgb(245, 158, 11) : Color.FromArgb(204, 197, 242, 251);
            // RefreshNavChipStates can recolour this icon later only if it is a Viewbox whose
            // Canvas holds Path elements.
            var iconEl = BuildIcon(key, new SolidColorBrush(iconColor), iconScale);
            iconEl.HorizontalAlignment = HorizontalAlignment.Center;
            iconEl.Margin = new Thickness(0, 0, 0, 6);
            // The icon must stay at index 0 and the label at index 1 of innerStack, because
            // RefreshNavChipStates finds them by position.
            innerStack.Children.Add(iconEl);

            // Invariant upper-casing keeps the label's case the same under any current culture.
            var labelText = T("sym_" + key).ToUpperInvariant();
            var labelColor = isActive ? Color.FromRgb(254, 243, 199) : Color.FromArgb(220, 197, 242, 251);
            innerStack.Children.Add(new TextBlock
            {
                Text = labelText,
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 11,
                FontWeight = FontWeights.SemiBold,
                Foreground = new SolidColorBrush(labelColor),
                HorizontalAlignment = HorizontalAlignment.Center,
                TextAlignment = TextAlignment.Center
            });

            // The Grid wraps the StackPanel so the chip's child is Grid → StackPanel, a layout
            // RefreshNavChipStates handles explicitly.
            var g = new Grid();
            g.Children.Add(innerStack);

            chip.Child = g;

            // Every tap goes through OnChipTap, which toggles the selection.
            chip.MouseLeftButtonUp += (s, e) => OnChipTap(key);

            chip.Opacity = 0;
            var fadeIn = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromMilliseconds(280)))
            {
                BeginTime = TimeSpan.FromMilliseconds(idx * 60 + 200),
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
            };
            chip.BeginAnimation(OpacityProperty, fadeIn);

            _navChips[key] = chip;
            return chip;
        }

        /// <summary>
        /// Allows at most one selected symptom. Tapping the active chip clears the selection, stops
        /// any focused scan and hides the detail panel. Tapping another chip replaces the selection
        /// and opens its detail panel.
        /// </summary>
        private void OnChipTap(string key)
        {
            if (_activeSymptoms.Contains(key))
            {
                _activeSymptoms.Clear();
                RefreshNavChipStates();
                EndFocusedDiagnostic();
                HideDetailPanel();
                return;
            }

            // Clears first, so a new tap never adds to an existing selection.
            _activeSymptoms.Clear();
            _activeSymptoms.Add(key);
            RefreshNavChipStates();
            // Ends any running focused scan before opening the new detail panel, so the scan's
            // completion callback is dropped.
            EndFocusedDiagnostic();
            ShowDetailPanel(key, isSymptom: true, instant: true);
        }

        /// <summary>
        /// Same path as selecting a chip, but used from the symptoms panel, which is hidden first.
        /// </summary>
        private void ChooseSymptom(string key)
        {
            HideSymptomsPanel();
            _activeSymptoms.Clear();
            _activeSymptoms.Add(key);
            RefreshNavChipStates();
            EndFocusedDiagnostic();
            ShowDetailPanel(key, isSymptom: true, instant: true);
        }

        // Triggered by the detail-panel "Launch Diagnostic" button: runs a focused
        // animated diagnostic that replays the scan only on the cards relevant to
        // the selected symptom, then records the outcome of THIS symptom and shows
        // the result modal.
        internal void TriggerFocusedDiagnostic(string symptomKey)
        {
            // Unlike OnChipTap and ChooseSymptom, this adds the key without clearing the selection
            // first.
            HideDetailPanel();
            _activeSymptoms.Add(symptomKey);
            RefreshNavChipStates();

            // Surface the result modal behind the fullscreen scan sweep so the
            // transition from "Analysis" → "Result" lands with a smooth
            // cross-fade rather than two separate panel pop-ins.
            PrepareSymptomResultModal(symptomKey);

            // The callback runs only from the timer tick, after EndFocusedDiagnostic has restored
            // the visuals. If the scan is ended early, the callback never runs.
            StartFocusedDiagnostic(symptomKey, () =>
            {
                RunSymptomDiagnostic(symptomKey);
                ShowSymptomResultModal(symptomKey);
            });
        }

        // Start a focused scan: only cards relevant to the symptom get scan-sweep
        // animations; all other cards fade to 22 % opacity so attention lands on
        // the targeted modules. The auto-end timer flips the sim back to idle
        // after ~3.2 s.
        private void StartFocusedDiagnostic(string symptomKey, Action onComplete)
        {
            // The relevant card ids go into a HashSet for the per-card lookup below. The active
            // flag tells EndFocusedDiagnostic that there is staging to undo.
            var scanned = new HashSet<string>(CardsForSymptom(symptomKey));
            _focusedDiagActive = true;

            // Stage cards: scanned cards show sweeping light, others fade to 22 %.
            foreach (string id in new[] { "storage","memory","cpu","gpu","battery","temperature","updates","startup" })
            {
                // Ids missing from _moduleCardBorders, and cards not nested in the expected
                // wrapper, are skipped.
                if (!_moduleCardBorders.TryGetValue(id, out var card)) continue;
                var wrapper = GetCardWrapper(card);
                if (wrapper == null) continue;

                if (scanned.Contains(id))
                    AddCardScanSweep(card);
                else
                {
                    // Animates from the wrapper's current opacity, so a restart in the middle of a
                    // fade does not jump.
                    var fade = new DoubleAnimation(wrapper.Opacity, 0.22, new Duration(TimeSpan.FromMilliseconds(280)))
                    {
                        EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
                    };
                    wrapper.BeginAnimation(OpacityProperty, fade);
                }
            }

            ShowScanSweep(true);
            // The label text is saved so EndFocusedDiagnostic can put it back.
            if (_stateLabel != null)
            {
                _savedStateLabelText = _stateLabel.Text;
                _stateLabel.Text = _lang == "fr" ? "ANALYSE EN COURS" : "ANALYZING";
            }
            // Hide the score arc and fade it back in over 2.7 s — gives the user
            // a visible "progress" cue during the focused scan.
            if (_scoreArcPath != null)
            {
                // Removes any running opacity animation first, because an active animation would
                // override the local value set next.
                _scoreArcPath.BeginAnimation(OpacityProperty, null);
                _scoreArcPath.Opacity = 0;
                // Fade in alongside the scan to hint the new score is being computed.
                var fadeIn = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromMilliseconds(2700)))
                {
                    BeginTime = TimeSpan.FromMilliseconds(150),
                    EasingFunction = new CubicEase { EasingMode = EasingMode.EaseInOut }
                };
                _scoreArcPath.BeginAnimation(OpacityProperty, fadeIn);
            }
            // Mask the score number itself — otherwise the old number stays
            // visible at 100% from the start of the scan while only the arc
            // fades in. Same Opacity-animation hook as the arc (separate
            // UIElement so no conflict).
            if (_scoreTxt != null)
            {
                _scoreTxt.BeginAnimation(OpacityProperty, null);
                // Starts at 0.15 rather than 0 so the old score stays faintly visible while the
                // new one fades in.
                _scoreTxt.Opacity = 0.15;
                var fadeIn2 = new DoubleAnimation(0.15, 1, new Duration(TimeSpan.FromMilliseconds(2700)))
                {
                    BeginTime = TimeSpan.FromMilliseconds(200),
                    EasingFunction = new CubicEase { EasingMode = EasingMode.EaseInOut }
                };
                _scoreTxt.BeginAnimation(OpacityProperty, fadeIn2);
            }

            // Stops any earlier timer, so only one completion tick can be pending.
            if (_focusedDiagTimer != null) _focusedDiagTimer.Stop();
            // 3200 ms matches one full sweep: 1600 ms down plus 1600 ms back with AutoReverse.
            _focusedDiagTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(3200) };
            _focusedDiagTimer.Tick += (s, e) =>
            {
                // Makes the timer one-shot.
                _focusedDiagTimer.Stop();
                EndFocusedDiagnostic();
                if (onComplete != null) onComplete();
            };
            _focusedDiagTimer.Start();
        }

        // Restores the default idle visuals after a focused diagnostic ends.
        private void EndFocusedDiagnostic()
        {
            // The timer and the sweep overlays are cleared on every call. The rest is undone only
            // while a scan is marked active, so repeat calls are cheap.
            if (_focusedDiagTimer != null) { _focusedDiagTimer.Stop(); _focusedDiagTimer = null; }
            ClearCardScanSweeps();

            if (!_focusedDiagActive) return;
            _focusedDiagActive = false;

            // Restore card opacity everywhere.
            foreach (string id in new[] { "storage","memory","cpu","gpu","battery","temperature","updates","startup" })
            {
                if (!_moduleCardBorders.TryGetValue(id, out var card)) continue;
                var wrapper = GetCardWrapper(card);
                if (wrapper == null) continue;
                // Fades every wrapper back to full opacity, starting from wherever it currently
                // is.
                var fade = new DoubleAnimation(wrapper.Opacity, 1.0, new Duration(TimeSpan.FromMilliseconds(260)))
                {
                    EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
                };
                wrapper.BeginAnimation(OpacityProperty, fade);
            }

            // Turns off the fullscreen sweep that StartFocusedDiagnostic turned on.
            ShowScanSweep(false);
            if (_stateLabel != null && _savedStateLabelText != null)
            {
                _stateLabel.Text = _savedStateLabelText;
                _savedStateLabelText = null;
            }
            // Release the score-number mask and the arc opacity set during
            // StartFocusedDiagnostic.
            if (_scoreTxt != null)
            {
                // Clearing the animation cancels a fade-in that is still running and snaps the
                // number to full opacity.
                _scoreTxt.BeginAnimation(OpacityProperty, null);
                _scoreTxt.Opacity = 1;
            }
            if (_scoreArcPath != null)
            {
                _scoreArcPath.BeginAnimation(OpacityProperty, null);
                _scoreArcPath.Opacity = 1;
            }
            // Turns clipping off only on cards that AddCardScanSweep switched on, leaving cards
            // that were already clipping as they were.
            foreach (var c in _focusedDiagClippedCards) c.ClipToBounds = false;
            _focusedDiagClippedCards.Clear();
        }

        // ═══ PER-CARD SCAN SWEEP HELPERS ═══
        private static FrameworkElement GetCardWrapper(Border card)
        {
            // Expects the card to sit in a Grid inside an outer Border and returns null otherwise.
            // The outer Border is what gets dimmed.
            return (card.Parent as Grid)?.Parent as Border;
        }

        private void AddCardScanSweep(Border card)
        {
            // The overlay must be layered inside a Grid, so cards with any other child get no
            // sweep.
            if (!(card.Child is Grid grid)) return;

            // Clipping hides the band while it sits outside the card. Cards that this code clips
            // are recorded so the change can be reverted.
            if (!card.ClipToBounds)
            {
                card.ClipToBounds = true;
                _focusedDiagClippedCards.Add(card);
            }

            // A vertical gradient that is transparent at both ends and brightest in a thin
            // near-white line at 0.5.
            var sweepBrush = new LinearGradientBrush
            {
                StartPoint = new Point(0, 0),
                EndPoint = new Point(0, 1)
            };
            sweepBrush.GradientStops.Add(new GradientStop(Color.FromArgb(0, 34, 211, 238), 0));
            sweepBrush.GradientStops.Add(new GradientStop(Color.FromArgb(90, 34, 211, 238), 0.35));
            sweepBrush.GradientStops.Add(new GradientStop(Color.FromArgb(160, 34, 211, 238), 0.48));
            sweepBrush.GradientStops.Add(new GradientStop(Color.FromArgb(245, 220, 248, 255), 0.50));
            sweepBrush.GradientStops.Add(new GradientStop(Color.FromArgb(160, 34, 211, 238), 0.52));
            sweepBrush.GradientStops.Add(new GradientStop(Color.FromArgb(90, 34, 211, 238), 0.65));
            sweepBrush.GradientStops.Add(new GradientStop(Color.FromArgb(0, 34, 211, 238), 1.0));

            // A 32 px band that starts just above the card, ignores hit testing so clicks pass
            // through, and is bitmap-cached so the gradient is not re-rasterised every frame.
            var sweep = new Border
            {
                Height = 32,
                VerticalAlignment = VerticalAlignment.Top,
                Background = sweepBrush,
                IsHitTestVisible = false,
                RenderTransform = new TranslateTransform(0, -32),
                CacheMode = new System.Windows.Media.BitmapCache()
            };
            // Z-index 50 puts the band above the card's other content.
            Panel.SetZIndex(sweep, 50);
            grid.Children.Add(sweep);
            _focusedDiagSweeps.Add(sweep);

            // 1.6 s sine-eased sweep, AutoReverse so back-and-forth scanning.
            // Card height varies (Diagnostic ~220 vs Core ~92) so use card.ActualHeight.
            double cardH = card.ActualHeight > 0 ? card.ActualHeight : 92;
            // The band's midline sits at offset + 16, so going from −16 to cardH − 16 moves that
            // line from the top edge to the bottom edge. Example: a 220 px card animates −16 →
            // 204. With no RepeatBehavior it makes one pass down and back.
            var anim = new DoubleAnimation
            {
                From = -16.0,
                To = cardH - 16,
                Duration = new Duration(TimeSpan.FromMilliseconds(1600)),
                AutoReverse = true,
                EasingFunction = new SineEase { EasingMode = EasingMode.EaseInOut }
            };
            ((TranslateTransform)sweep.RenderTransform).BeginAnimation(TranslateTransform.YProperty, anim);
        }

        private void ClearCardScanSweeps()
        {
            // Removes each overlay from whatever panel currently holds it; overlays with no parent
            // are simply forgotten.
            foreach (var s in _focusedDiagSweeps)
            {
                if (s is FrameworkElement fe && fe.Parent is System.Windows.Controls.Panel p)
                    p.Children.Remove(fe);
            }
            _focusedDiagSweeps.Clear();
        }

        // Repaint chip colors / icon colors / border based on current state ×
        // last-run severity (only relevant for the active chip — others get the
        // dimmed idle colors).
        private void RefreshNavChipStates()
        {
            // Repaints only the chips registered in _navChips.
            foreach (var kv in _navChips)
            {
                var key = kv.Key;
                var chip = kv.Value;
                bool active = _activeSymptoms.Contains(key);
                string stateKey = null;
                // Severity is looked up only for active chips. An active chip with no stored
                // result keeps stateKey null and falls through to the bright cyan branch below.
                if (active) _symptomDiag.TryGetValue(key, out stateKey);

                Color accent, border, iconLine, textCol;
                if (!active)
                {
                    accent = Color.FromArgb(15, 34, 211, 238);
                    border = Color.FromArgb(64, 34, 211, 238);
                    iconLine = Color.FromArgb(204, 197, 242, 251);
                    textCol = Color.FromArgb(220, 197, 242, 251);
                }
                else if (stateKey == "crit")
                {
                    accent = Color.FromArgb(50, 239, 68, 68);
                    border = Color.FromArgb(200, 239, 68, 68);
                    iconLine = Color.FromRgb(239, 68, 68);
                    textCol = Color.FromRgb(254, 226, 226);
                }
                else if (stateKey == "warn")
                {
                    accent = Color.FromArgb(50, 245, 158, 11);
                    border = Color.FromArgb(200, 245, 158, 11);
                    iconLine = Color.FromRgb(245, 158, 11);
                    textCol = Color.FromRgb(254, 243, 199);
                }
                else if (stateKey == "ok")
                {
                    accent = Color.FromArgb(50, 74, 222, 128);
                    border = Color.FromArgb(200, 74, 222, 128);
                    iconLine = Color.FromRgb(74, 222, 128);
                    textCol = Color.FromRgb(220, 252, 231);
                }
                else
                {
                    // An active chip with no known verdict, for example one selected but not yet
                    // diagnosed.
                    accent = Color.FromArgb(60, 34, 211, 238);
                    border = Color.FromArgb(220, 34, 211, 238);
                    iconLine = Color.FromRgb(34, 211, 238);
                    textCol = Color.FromRgb(240, 252, 255);
                }

                // Solid brushes replace the build-time gradient, so after the first refresh a
                // chip's fill is flat.
                chip.Background = new SolidColorBrush(accent);
                chip.BorderBrush = new SolidColorBrush(border);

                // Drill through the icon Viewbox → Canvas → Paths to swap stroke color,
                // and the TextBlock text color. (chip = Border → Grid → StackPanel;
                // the StackPanel is at [0].)
                StackPanel inner = chip.Child as StackPanel;
                // Handles a StackPanel placed directly in the chip or wrapped in a Grid, as
                // BuildNavChip does.
                if (chip.Child is Grid g && g.Children.Count > 0 && g.Children[0] is StackPanel sp)
                    inner = sp;
                // Chips without both an icon slot and a label slot are skipped rather than partly
                // repainted.
                if (inner == null || inner.Children.Count < 2) continue;

                // Only Path strokes inside a Viewbox → Canvas icon are recoloured; any other icon
                // shape keeps its colour.
                if (inner.Children[0] is Viewbox vbIcon && vbIcon.Child is Canvas cnv)
                    foreach (var child in cnv.Children)
                        if (child is Path p) p.Stroke = new SolidColorBrush(iconLine);

                // Only the label TextBlock (inner.Children[1]) needs a color swap.
                if (inner.Children[1] is TextBlock txt)
                    txt.Foreground = new SolidColorBrush(textCol);
            }
        }

        // Reduce a symptom's monitored cards down to crit / warn / ok.
        // Used both for chip color and for result-modal verdict.
        internal string ComputeSymptomSeverity(string symptomKey)
        {
            // Returns "crit" as soon as any card is critical, otherwise "warn" if any card warns,
            // otherwise "ok". Cards without module data are ignored, so an empty or unknown set
            // gives "ok". Example: states warn, ok, crit return "crit" at the third card.
            var cards = CardsForSymptom(symptomKey);
            string worst = "ok";
            foreach (var cid in cards)
            {
                if (!_moduleData.ContainsKey(cid)) continue;
                var d = _moduleData[cid];
                if (d.State == "crit") return "crit";
                if (d.State == "warn") worst = "warn";
            }
            return worst;
        }

        internal void RunSymptomDiagnostic(string symptomKey)
        {
            // Caches the severity per symptom so RefreshNavChipStates can colour the active chip
            // from it.
            var sev = ComputeSymptomSeverity(symptomKey);
            _symptomDiag[symptomKey] = sev;
            RefreshNavChipStates();
            // The verified card list comes from this window and is attached to the record built by
            // the service.
            var record = Services.SymptomAnalysisService.AnalyzeBySymptom(symptomKey);
            record.VerifiedCards = BuildVerifiedCards(symptomKey);
            // Drops any earlier record with the same key, so repeat runs replace results instead
            // of piling up.
            _symptomResults.RemoveAll(s => s.SymptomKey == record.SymptomKey);
            _symptomResults.Add(record);
        }
    }
}
