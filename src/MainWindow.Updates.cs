/*
 * Runs Windows Update scans and installs, and mirrors their progress in the updates detail panel.
 * StartUpdatesScan and InstallUpdates each create a CancellationTokenSource, set a state field,
 * and start a WindowsUpdateService task. Progress reports and the final result are applied on the
 * UI thread, then RefreshUpdatesDetailIfOpen redraws the panel when it is open. The scan caches
 * its result in `_lastUpdateDetails`, which ShouldShowVerifyAsPrimary reads and a completed
 * install clears. The file also animates a usage verdict card in over the sphere and back out
 * again.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using DiagHubv2.Models;
using DiagHubv2.Services;

namespace DiagHubv2
{
    public partial class MainWindow
    {
        // ── Install / Scan orchestration ─────────────────────────────────────

        internal void InstallUpdates(string[] kbs = null)
        {
            // A call while searching, downloading or installing is ignored, so only one install
            // runs at a time. Any other state lets a new run start.
            if (_updatesInstallState == InstallState.Searching
             || _updatesInstallState == InstallState.Downloading
             || _updatesInstallState == InstallState.Installing)
                return;

            _updatesInstallCts = new CancellationTokenSource();
            // The state becomes Searching before any work starts, so the guard above rejects a
            // second click straight away.
            _updatesInstallState = InstallState.Searching;
            _updatesInstallMessage = "Recherche des mises à jour…";
            RefreshUpdatesDetailIfOpen();

            // Progress<T> captures the UI synchronization context here, so this callback runs on
            // the UI thread. Reports are dropped once the state has left the three active stages.
            var progress = new Progress<(string Message, int Percent)>(u =>
            {
                if (_updatesInstallState != InstallState.Searching
                 && _updatesInstallState != InstallState.Downloading
                 && _updatesInstallState != InstallState.Installing)
                    return;
                // The stage is derived from the message prefix. For example, ("Téléchargement
                // 2/5", 40) switches to Downloading at 40%. A message starting with neither word
                // keeps the current stage but still updates the text and percent.
                if (u.Message.StartsWith("Téléchargement")) _updatesInstallState = InstallState.Downloading;
                else if (u.Message.StartsWith("Installation")) _updatesInstallState = InstallState.Installing;
                _updatesInstallMessage = u.Message;
                _updatesInstallPercent = u.Percent;
                RefreshUpdatesDetailIfOpen();
            });

            var ct = _updatesInstallCts.Token;
            WindowsUpdateService.InstallUpdatesAsync(progress, ct, kbs).ContinueWith(t =>
            {
                // The continuation is marshalled to the UI thread before any state field is
                // touched.
                Dispatcher.Invoke(() =>
                {
                    // Cancellation is checked first, so a cancelled run returns to Idle whether
                    // the task faulted or produced a result.
                    if (ct.IsCancellationRequested)
                    {
                        _updatesInstallState = InstallState.Idle;
                        RefreshUpdatesDetailIfOpen();
                        return;
                    }
                    // A fault shows the innermost exception message, or "erreur" if no exception
                    // is available.
                    if (t.IsFaulted)
                    {
                        _updatesInstallState = InstallState.Failed;
                        _updatesInstallMessage = t.Exception?.GetBaseException().Message ?? "erreur";
                    }
                    else
                    {
                        var r = t.Result;
                        // NotElevated is checked before Success, so a missing elevation becomes
                        // NeedsElevation rather than a generic Failed.
                        if (r.NotElevated)
                        {
                            _updatesInstallState = InstallState.NeedsElevation;
                            _updatesInstallMessage = r.FailureReason;
                        }
                        else if (!r.Success)
                        {
                            _updatesInstallState = InstallState.Failed;
                            _updatesInstallMessage = r.FailureReason;
                        }
                        else
                        {
                            _updatesInstallState = InstallState.Complete;
                            _updatesInstallCount = r.InstalledCount;
                            _updatesInstallReboot = r.RebootRequired;
                        }
                    }
                    RefreshUpdatesDetailIfOpen();
                    // The panel is redrawn before the cached scan is dropped. Clearing
                    // `_lastUpdateDetails` afterwards sends ShouldShowVerifyAsPrimary to the
                    // service summary.
                    if (_updatesInstallState == InstallState.Complete) _lastUpdateDetails = null;
                });
            });
        }

        /// <summary>
        /// Cancels and disposes the install token source, tolerating exceptions. Nulling the field
        /// makes later calls do nothing.
        /// </summary>
        internal void DisposeInstallOnExit()
        {
            try { _updatesInstallCts?.Cancel(); } catch { }
            try { _updatesInstallCts?.Dispose(); } catch { }
            _updatesInstallCts = null;
        }

        internal void StartUpdatesScan()
        {
            // The same single-run guard as for installs. Cancelling also blocks a restart until
            // the running task's continuation has returned the state to Idle.
            if (_updatesScanProgress.State == ScanState.Scanning
             || _updatesScanProgress.State == ScanState.Starting
             || _updatesScanProgress.State == ScanState.Cancelling)
                return;

            _updatesScanCts = new CancellationTokenSource();
            // Each state change replaces `_updatesScanProgress` with a new ScanProgress instead of
            // mutating the existing one.
            _updatesScanProgress = new ScanProgress
            {
                State   = ScanState.Starting,
                Percent = 0,
                Message = "Connexion à Windows Update…"
            };
            RefreshUpdatesDetailIfOpen();

            // Any message received while Starting or Scanning moves to Scanning. Percent stays 0
            // because the report carries only text. Reports arriving in Cancelling or after
            // completion are dropped.
            var progress = new Progress<string>(msg =>
            {
                if (_updatesScanProgress.State != ScanState.Starting
                 && _updatesScanProgress.State != ScanState.Scanning)
                    return;
                _updatesScanProgress = new ScanProgress
                {
                    State   = ScanState.Scanning,
                    Percent = 0,
                    Message = msg
                };
                RefreshUpdatesDetailIfOpen();
            });

            var ct = _updatesScanCts.Token;
            WindowsUpdateService.GetUpdateDetailsAsync(progress, ct, 35).ContinueWith(t =>
            {
                Dispatcher.Invoke(() =>
                {
                    if (ct.IsCancellationRequested)
                    {
                        _updatesScanProgress = new ScanProgress { State = ScanState.Idle };
                        RefreshUpdatesDetailIfOpen();
                        return;
                    }
                    if (t.IsFaulted)
                    {
                        _updatesScanProgress = new ScanProgress
                        {
                            State   = ScanState.Failed,
                            Message = t.Exception?.GetBaseException().Message ?? "erreur"
                        };
                    }
                    else
                    {
                        // The result is cached with its display time even when the scan failed.
                        var d = t.Result;
                        _lastUpdateDetails = d;
                        _updatesScanResultShownAt = DateTime.Now;

                        // Outcomes are classified in order: a null result, or a failure that is
                        // not a timeout, becomes NotAvailable; a timeout becomes Failed; zero
                        // updates with a build status other than TwoOrMoreBehind becomes
                        // CompleteClean; anything else becomes CompleteThreats.
                        if (d == null || (!d.Success && !d.TimedOut))
                        {
                            _updatesScanProgress = new ScanProgress
                            {
                                State   = ScanState.NotAvailable,
                                Message = d?.FailureReason ?? ""
                            };
                        }
                        else if (d.TimedOut)
                        {
                            _updatesScanProgress = new ScanProgress
                            {
                                State   = ScanState.Failed,
                                Message = d.FailureReason
                            };
                        }
                        else if (d.TotalCount == 0 && d.BuildStatus != BuildStatus.TwoOrMoreBehind)
                        {
                            _updatesScanProgress = new ScanProgress { State = ScanState.CompleteClean };
                        }
                        else
                        {
                            _updatesScanProgress = new ScanProgress
                            {
                                State       = ScanState.CompleteThreats,
                                ThreatsFound = d.TotalCount
                            };
                        }
                    }
                    RefreshUpdatesDetailIfOpen();
                });
            });
        }

        /// <summary>
        /// Outside Starting or Scanning there is nothing to cancel, so only the token source
        /// reference is dropped. Otherwise cancellation is signalled and the state moves to
        /// Cancelling, keeping the percent. The scan's continuation later sees the cancelled token
        /// and sets Idle.
        /// </summary>
        internal void CancelUpdatesScan()
        {
            // A null progress object counts as Idle, so the Percent read further down only happens
            // when the object exists.
            var s = _updatesScanProgress?.State ?? ScanState.Idle;
            if (s is not ScanState.Starting and not ScanState.Scanning) { _updatesScanCts = null; return; }
            try { _updatesScanCts?.Cancel(); } catch { }
            _updatesScanProgress = new ScanProgress
            {
                State   = ScanState.Cancelling,
                Percent = _updatesScanProgress.Percent
            };
            RefreshUpdatesDetailIfOpen();
        }

        /// <summary>
        /// Cancels and disposes the scan token source, tolerating exceptions, then drops the
        /// reference.
        /// </summary>
        internal void DisposeUpdatesScanOnExit()
        {
            try { _updatesScanCts?.Cancel(); } catch { }
            try { _updatesScanCts?.Dispose(); } catch { }
            _updatesScanCts = null;
        }

        /// <summary>
        /// Redraws only when DetailPanel exists, is visible, and is showing the updates view.
        /// Otherwise the state fields change without any redraw.
        /// </summary>
        private void RefreshUpdatesDetailIfOpen()
        {
            if (DetailPanel == null) return;
            if (DetailPanel.Visibility != Visibility.Visible) return;
            if (_updatesDetailOpen) BuildUpdatesDetailContent();
        }

        /// <summary>
        /// Verify is primary when the last successful search is at least 6 hours old or unknown.
        /// For example, 5 hours gives false and 7 hours gives true. The cached scan is preferred;
        /// the service summary is used when there is no cache or the cache has no timestamp. True
        /// is returned when neither source has a time.
        /// </summary>
        internal bool ShouldShowVerifyAsPrimary()
        {
            if (_lastUpdateDetails != null)
            {
                if (_lastUpdateDetails.LastSearchSuccess.HasValue)
                    return (DateTime.Now - _lastUpdateDetails.LastSearchSuccess.Value).TotalHours >= 6;
            }
            var s = WindowsUpdateService.GetSummary();
            if (s != null)
            {
                if (s.LastSearchSuccess.HasValue)
                    return (DateTime.Now - s.LastSearchSuccess.Value).TotalHours >= 6;
            }
            return true;
        }

        /// <summary>
        /// Marks the verdict open and builds the card content. The card starts transparent at 85%
        /// scale around its centre, then grows to full size and opacity over 300 ms.
        /// </summary>
        internal void ShowUsageVerdict(string usageKey)
        {
            if (UsageVerdictOverlay == null) return;
            bool fr = _lang == "fr";
            _usageVerdictOpen = true;
            UsageVerdictCard.Child = BuildUsageVerdictContent(usageKey, fr);

            var scale = new System.Windows.Media.ScaleTransform(0.85, 0.85);
            UsageVerdictCard.RenderTransform = scale;
            UsageVerdictCard.RenderTransformOrigin = new Point(0.5, 0.5);
            UsageVerdictCard.Opacity = 0;

            UsageVerdictOverlay.Visibility = Visibility.Visible;

            // The sphere fades out over 220 ms from its current opacity, so a fade-in still
            // running from HideUsageVerdict continues without a jump.
            SphereViewbox.BeginAnimation(UIElement.OpacityProperty,
                new DoubleAnimation(SphereViewbox.Opacity, 0,
                    new Duration(TimeSpan.FromMilliseconds(220)))
                { EasingFunction = new CubicEase { EasingMode = EasingMode.EaseIn } });

            // Each button is null-checked before being collapsed while the verdict covers the
            // sphere.
            if (BtnSphereRescanCaption != null)
                BtnSphereRescanCaption.Visibility = Visibility.Collapsed;
            if (BtnPowerReport != null)
                BtnPowerReport.Visibility = Visibility.Collapsed;
            if (BtnOptimizePc != null)
                BtnOptimizePc.Visibility = Visibility.Collapsed;

            var duration = new Duration(TimeSpan.FromMilliseconds(300));
            var ease = new CubicEase { EasingMode = EasingMode.EaseOut };

            UsageVerdictCard.BeginAnimation(UIElement.OpacityProperty,
                new DoubleAnimation(0, 1, duration) { EasingFunction = ease });
            scale.BeginAnimation(ScaleTransform.ScaleXProperty,
                new DoubleAnimation(0.85, 1, duration) { EasingFunction = ease });
            scale.BeginAnimation(ScaleTransform.ScaleYProperty,
                new DoubleAnimation(0.85, 1, duration) { EasingFunction = ease });
        }

        internal void HideUsageVerdict()
        {
            // Only acts while the verdict is open. The flag is cleared at once, so repeated calls
            // during the fade do nothing.
            if (UsageVerdictOverlay == null || !_usageVerdictOpen) return;
            _usageVerdictOpen = false;

            // If the card's RenderTransform is not a ScaleTransform, only the opacity is animated.
            var scale = UsageVerdictCard.RenderTransform as ScaleTransform;
            var duration = new Duration(TimeSpan.FromMilliseconds(180));
            var ease = new CubicEase { EasingMode = EasingMode.EaseIn };

            var fadeOut = new DoubleAnimation(1, 0, duration) { EasingFunction = ease };
            // The overlay is collapsed only when the 180 ms fade completes, so the card stays
            // visible while it shrinks.
            fadeOut.Completed += (s, e) =>
            {
                UsageVerdictOverlay.Visibility = Visibility.Collapsed;
            };
            UsageVerdictCard.BeginAnimation(UIElement.OpacityProperty, fadeOut);

            if (scale != null)
            {
                scale.BeginAnimation(ScaleTransform.ScaleXProperty,
                    new DoubleAnimation(1, 0.85, duration) { EasingFunction = ease });
                scale.BeginAnimation(ScaleTransform.ScaleYProperty,
                    new DoubleAnimation(1, 0.85, duration) { EasingFunction = ease });
            }

            // The sphere fades back in from 0 to 1 over 300 ms, starting 80 ms after the card
            // begins to leave.
            SphereViewbox.BeginAnimation(UIElement.OpacityProperty,
                new DoubleAnimation(0, 1, new Duration(TimeSpan.FromMilliseconds(300)))
                {
                    BeginTime     = TimeSpan.FromMilliseconds(80),
                    EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
                });

            // The rescan caption is always shown again. The power report and optimize buttons go
            // back through their own visibility rules rather than being forced visible.
            if (BtnSphereRescanCaption != null)
                BtnSphereRescanCaption.Visibility = Visibility.Visible;
            UpdatePowerReportButtonVisibility();
            UpdateOptimizeButtonVisibility();
        }
    }
}
