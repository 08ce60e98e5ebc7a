/*
 * Builds the WPF elements for the security scan area and the Windows Update detail view in code.
 * Each scan builder returns a StackPanel for one scan state (idle, running, result, failed or
 * unavailable), and its buttons call StartSecurityScan, CancelSecurityScan or OpenWindowsSecurity.
 * BuildUpdatesDetailContent clears the detail panels and rebuilds them from _lastUpdateDetails or
 * a fresh summary. It then reads the shared _updatesInstall* fields to show install progress or
 * the install outcome. No field stores the created elements, so a state change is shown by
 * building the view again, as the install cancel button does through RefreshUpdatesDetailIfOpen.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using DiagHubv2.Models;
using DiagHubv2.Services;

namespace DiagHubv2
{
    public partial class MainWindow : Window, IComponentConnector
    {
        // ── Security Scan: screens rendered for each ScanState + result ──
        // Each builder returns the CTA/status block placed at the bottom of the SECURITE panel.

        // Idle: very prominent call to action button.
        private FrameworkElement BuildScanIdleCta()
        {
            // Every scan builder uses the same 22px bottom margin, so swapping one state's block
            // for another keeps the panel's spacing stable.
            var sp = new StackPanel { Margin = new Thickness(0, 0, 0, 22) };

            // Primary CTA: outlined button in cyan that pops
            var btn = MakeScanButton(T("securityScanBtn"),
                Color.FromArgb(160, 34, 211, 238),
                Color.FromRgb(34, 211, 238),
                Color.FromArgb(28, 34, 211, 238),
                enabled: true,
                onClick: (s, e) => StartSecurityScan());
            sp.Children.Add(btn);

            // Helper text below the button so the user knows what will happen
            sp.Children.Add(new TextBlock
            {
                Text = T("securityScanBtnHint"),
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 12,
                Foreground = new SolidColorBrush(Color.FromArgb(140, 150, 200, 215)),
                Margin = new Thickness(2, 6, 0, 0)
            });

            // The caller places this block at the bottom of the SECURITE panel; the builder itself
            // adds it nowhere.
            return sp;
        }

        // InProgress / Starting / Cancelling: animated label + cancel button.
        // Percent fills a thin progress bar between the label and the cancel action.
        private FrameworkElement BuildScanInProgressCta(ScanProgress prog)
        {
            // Same outer margin as the other scan states, so the running block takes the place of
            // the idle block without shifting the layout.
            var sp = new StackPanel { Margin = new Thickness(0, 0, 0, 22) };

            // Label row on top, optional progress fill below
            var grid = new Grid();
            // Two auto-height rows: row 0 holds the status button and row 1 the optional progress
            // track. Both rows are declared even when no percent is known; the empty second row
            // then takes no height.
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // The label is chosen in priority order: Starting and Cancelling win over any percent.
            // Only then does a positive percent select the formatted running text. For example,
            // State Running with Percent 42 formats "scanRunning" with 42, while Percent 0 falls
            // through to the indeterminate text.
            string labelText;
            if (prog.State == ScanState.Starting) labelText = T("scanStarting");
            else if (prog.State == ScanState.Cancelling) labelText = T("scanCancelling");
            else if (prog.Percent > 0) labelText = string.Format(T("scanRunning"), prog.Percent);
            else labelText = T("scanRunningIndet");

            // Outlined cyan button carrying the status label.
            var statusButton = MakeScanButton(labelText,
                Color.FromArgb(160, 34, 211, 238),     // border (subtle outlined)
                Color.FromRgb(34, 211, 238),           // text (neon cyan)
                Color.FromArgb(28, 34, 211, 238),      // hover background (subtle)
                enabled: false,
                onClick: null);

            // Slow gentle opacity pulse — reads as "working" without flashing
            var pulse = new DoubleAnimation(1.0, 0.55, new Duration(TimeSpan.FromMilliseconds(900)))
            {
                // AutoReverse plus 900ms each way gives a 1.8-second fade cycle from full opacity
                // down to 0.55 and back, repeated for as long as the element lives.
                AutoReverse = true,
                RepeatBehavior = RepeatBehavior.Forever,
                EasingFunction = new SineEase { EasingMode = EasingMode.EaseInOut }
            };
            // The animation runs on the button's own Opacity, so it stops only when this element
            // is discarded on the next rebuild.
            statusButton.BeginAnimation(UIElement.OpacityProperty, pulse);
            Grid.SetRow(statusButton, 0);
            grid.Children.Add(statusButton);

            // Optional thin progress fill — only when we have a percent. Lives in row 1 so it sits under
            // the label, 4px below it.
            if (prog.Percent > 0)
            {
                // The background and the fill share a one-cell Grid so the fill is drawn on top of
                // the dim track. The 4px top margin on the background sets the gap below the
                // label.
                var progressBg = new Border
                {
                    Height = 3,
                    Background = new SolidColorBrush(Color.FromArgb(48, 34, 211, 238)),
                    Margin = new Thickness(0, 4, 0, 0)
                };
                // The fill starts at zero width and is left-aligned, so until Loaded sets a width
                // nothing shows and growth runs left to right.
                var progressFill = new Border
                {
                    Height = 3,
                    Background = new SolidColorBrush(Color.FromRgb(34, 211, 238)),
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Width = 0
                };
                // progressTrack overlays the two Borders; the fill is added second so it renders
                // above the background.
                var progressTrack = new Grid();
                progressTrack.Children.Add(progressBg);
                progressTrack.Children.Add(progressFill);
                Grid.SetRow(progressTrack, 1);
                grid.Children.Add(progressTrack);

                // Compute the fill width once the fill is loaded and the background has its width.
                progressFill.Loaded += (s, e) =>
                {
                    var totalW = progressBg.ActualWidth;
                    if (totalW > 0) progressFill.Width = totalW * (prog.Percent / 100.0);
                };
            }

            // The label grid goes into the outer panel before the cancel button, keeping the
            // button under the progress track.
            sp.Children.Add(grid);

            // Cancel button — small, right-aligned, disabled while cancelling
            var cancelBtn = new Button
            {
                Content = T("scanCancelBtn"),
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 12,
                FontWeight = FontWeights.Medium,
                Padding = new Thickness(10, 6, 10, 6),
                Background = Brushes.Transparent,
                BorderBrush = new SolidColorBrush(Color.FromArgb(64, 251, 191, 36)),
                BorderThickness = new Thickness(1),
                Foreground = new SolidColorBrush(Color.FromArgb(220, 251, 191, 36)),
                HorizontalAlignment = HorizontalAlignment.Right,
                Cursor = Cursors.Hand,
                Margin = new Thickness(0, 8, 0, 0),
                IsEnabled = prog.State != ScanState.Cancelling
            };
            // The click only calls CancelSecurityScan; how the displayed state moves to Cancelling
            // is left to that method.
            cancelBtn.Click += (s, e) => CancelSecurityScan();
            sp.Children.Add(cancelBtn);

            return sp;
        }

        // Completed / Failed: final result positioned as a CONTEXTUAL pill, not a marketing banner.
        // It sits directly above a "Re-scanner" outlined button so a clean/issue/failed result
        // always comes with the natural next action.
        private FrameworkElement BuildScanResultCta(string label, Color accentColor, bool allowRescan)
        {
            // The label and accentColor come from the caller, so one builder serves clean, issues
            // and other results with different colours.
            var sp = new StackPanel { Margin = new Thickness(0, 0, 0, 22) };

            // Pill: small neon-bordered rounded box, centered label
            sp.Children.Add(new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(28, accentColor.R, accentColor.G, accentColor.B)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(180, accentColor.R, accentColor.G, accentColor.B)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(3),
                Padding = new Thickness(16, 14, 16, 14),
                Child = new TextBlock
                {
                    Text = label,
                    FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                    FontSize = 14,
                    FontWeight = FontWeights.Medium,
                    Foreground = new SolidColorBrush(accentColor),
                    TextWrapping = TextWrapping.Wrap,
                    TextAlignment = TextAlignment.Center
                }
            });

            // Re-scan button OUTLINED (never filled).
            // Cyan border and text, transparent background, right-aligned.
            if (allowRescan)
            {
                // Hand-built rather than made with MakeScanButton: a transparent fill, a cyan
                // border at alpha 64 and text at alpha 220, aligned right under the pill.
                var rescanBtn = new Button
                {
                    Content = T("securityScanBtn"),
                    FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                    FontSize = 12,
                    Padding = new Thickness(10, 6, 10, 6),
                    Background = Brushes.Transparent,
                    BorderBrush = new SolidColorBrush(Color.FromArgb(64, 34, 211, 238)),
                    BorderThickness = new Thickness(1),
                    Foreground = new SolidColorBrush(Color.FromArgb(220, 34, 211, 238)),
                    HorizontalAlignment = HorizontalAlignment.Right,
                    Cursor = Cursors.Hand,
                    Margin = new Thickness(0, 8, 0, 0)
                };
                // Re-scan first replaces the finished result in _scanProgress with a new Idle
                // progress and only then calls StartSecurityScan.
                rescanBtn.Click += (s, e) =>
                {
                    _scanProgress = new ScanProgress { State = ScanState.Idle };
                    StartSecurityScan();
                };
                sp.Children.Add(rescanBtn);
            }

            return sp;
        }

        // Failed CTA additionally exposes an "Ouvrir Windows Security" action so the user
        // can still look manually after a scan error.
        private FrameworkElement BuildScanFailedCta()
        {
            // The failure block repeats the pill layout with a fixed amber colour instead of
            // taking an accent, and never offers a re-scan here.
            var sp = new StackPanel { Margin = new Thickness(0, 0, 0, 22) };

            sp.Children.Add(new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(28, 251, 191, 36)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(180, 251, 191, 36)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(3),
                Padding = new Thickness(16, 14, 16, 14),
                Child = new TextBlock
                {
                    Text = T("scanResultFailed"),
                    FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                    FontSize = 14,
                    FontWeight = FontWeights.Medium,
                    Foreground = new SolidColorBrush(Color.FromRgb(251, 191, 36)),
                    TextWrapping = TextWrapping.Wrap,
                    TextAlignment = TextAlignment.Center
                }
            });

            // This button's border is fainter (alpha 120) and its hover fill lighter (alpha 20)
            // than the idle scan button's, marking it as the secondary action.
            var openBtn = MakeScanButton(T("scanOpenSecurityBtn"),
                Color.FromArgb(120, 34, 211, 238),
                Color.FromRgb(34, 211, 238),
                Color.FromArgb(20, 34, 211, 238),
                enabled: true,
                onClick: (s, e) => OpenWindowsSecurity());
            // Margin and MinHeight are set after MakeScanButton returns, so they override whatever
            // that helper assigned.
            openBtn.Margin = new Thickness(0, 8, 0, 0);
            openBtn.MinHeight = 38;
            sp.Children.Add(openBtn);

            return sp;
        }

        // Not Available: gray informational panel + optional fallback to Windows Security.
        private FrameworkElement BuildScanUnavailableCta(string message, bool openWindowsSecurityFallback)
        {
            // The message text comes from the caller; only the title line is fixed by this
            // builder.
            var sp = new StackPanel { Margin = new Thickness(0, 0, 0, 22) };

            // A muted grey-cyan box with a two-line stack: the title in the mono font, then the
            // caller's message in the text font with wrapping.
            sp.Children.Add(new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(20, 150, 200, 215)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(96, 150, 200, 215)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(3),
                Padding = new Thickness(16, 14, 16, 14),
                Child = new StackPanel
                {
                    Children =
                    {
                        new TextBlock
                        {
                            Text = T("scanNotAvailableTitle"),
                            FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                            FontSize = 13,
                            FontWeight = FontWeights.Medium,
                            Foreground = new SolidColorBrush(Color.FromArgb(220, 150, 200, 215)),
                            Margin = new Thickness(0, 0, 0, 6)
                        },
                        new TextBlock
                        {
                            Text = message,
                            FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                            FontSize = 14,
                            LineHeight = 18,
                            Foreground = new SolidColorBrush(Color.FromArgb(200, 197, 242, 251)),
                            TextWrapping = TextWrapping.Wrap
                        }
                    }
                }
            });

            // The Windows Security button is added only when the caller asks for it; without it
            // the block is purely informational.
            if (openWindowsSecurityFallback)
            {
                // Same button settings as in BuildScanFailedCta, so both fallbacks to Windows
                // Security look and act alike.
                var openBtn = MakeScanButton(T("scanOpenSecurityBtn"),
                    Color.FromArgb(120, 34, 211, 238),
                    Color.FromRgb(34, 211, 238),
                    Color.FromArgb(20, 34, 211, 238),
                    enabled: true,
                    onClick: (s, e) => OpenWindowsSecurity());
                openBtn.Margin = new Thickness(0, 8, 0, 0);
                openBtn.MinHeight = 38;
                sp.Children.Add(openBtn);
            }

            return sp;
        }

        private void OpenWindowsSecurity()
        {
            // Tries the windowsdefender: URI first. If launching it throws, it falls back to the
            // ms-settings page, and a second failure is swallowed, so the click never raises an
            // error.
            try { Process.Start("windowsdefender:"); }
            catch { try { Process.Start("ms-settings:windowsdefender"); } catch { } }
        }

        private void RunDefenderSignatureUpdate()
        {
            // A null path means MpCmdRun could not be located; the user gets the unavailable
            // dialog and no process is started.
            var mpCmd = DiagHubv2.Services.SecurityScanService.FindMpCmdRunPath();
            if (mpCmd == null)
            {
                ShowInfoDialog(T("sigUpdateUnavailableTitle"), T("sigUpdateUnavailableBody"), "OK");
                return;
            }
            // The catch only covers failure to launch the process. A launch that succeeds but
            // whose update later fails is not seen here.
            try
            {
                // Fire-and-forget — MpCmdRun -SignatureUpdate blocks until the download finishes (can be 1–2 min).
                // Keep the UI responsive and let the next security refresh pick up the new "Signatures à jour".
                var psi = new ProcessStartInfo
                {
                    FileName = mpCmd,
                    Arguments = "-SignatureUpdate",
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                };
                // The process is not awaited. The "started" dialog therefore reports only that the
                // update was launched, not that it finished or succeeded.
                Process.Start(psi);
                ShowInfoDialog(T("sigUpdateStartedTitle"), T("sigUpdateStartedBody"), "OK");
            }
            catch
            {
                ShowInfoDialog(T("sigUpdateFailedTitle"), T("sigUpdateFailedBody"), "OK");
            }
        }

        /// <summary>
        /// Three equal star columns hold the real-time, signatures and last-scan indicators in that
        /// order, and each cell places itself with its column index.
        /// </summary>
        private Border BuildSecurityStatusStrip(SecurityInfo info)
        {
            var strip = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(140, 7, 14, 22)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(46, 34, 211, 238)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(3),
                Padding = new Thickness(4, 12, 4, 12),
                Margin = new Thickness(0, 4, 0, 20)
            };

            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // The indicator dot is driven straight by IsRealtimeOn, and the value text switches
            // between the T text and the fixed "Désactivée".
            grid.Children.Add(BuildIndicatorCell(0, "TEMPS RÉEL",
                info.IsRealtimeOn ? T("securityRealtimeOn") : "Désactivée",
                info.IsRealtimeOn));

            // "-" marks a missing age. Any real age text is shown whatever the up-to-date flag
            // says, and only a missing age falls back to "À jour" or "Dépassées". The dot colour
            // always follows AreSignaturesUpToDate, so an outdated age shows amber.
            var sigLabel = info.AreSignaturesUpToDate
                ? (info.SignaturesAge != "-" ? info.SignaturesAge : "À jour")
                : (info.SignaturesAge != "-" ? info.SignaturesAge : "Dépassées");
            grid.Children.Add(BuildIndicatorCell(1, "SIGNATURES", sigLabel, info.AreSignaturesUpToDate));

            string lastScanLabel;
            bool lastScanOk;
            if (info.LastScanDate.HasValue)
            {
                // Whole days since the last scan. With a scan 45 days ago, days is 45, lastScanOk
                // is false and the label ends with the days-ago text. A date later than now gives
                // zero or negative days and reads as today.
                int days = (DateTime.Now - info.LastScanDate.Value).Days;
                lastScanOk = days <= 30;
                // A null LastScanType falls back to "Scan". The example result is "Scan · "
                // followed by the relative day text.
                lastScanLabel = (info.LastScanType ?? "Scan") + " · " +
                                (days <= 0 ? T("securityToday") :
                                 days == 1 ? T("securityYesterday") :
                                 string.Format(T("securityDaysAgo"), days));
            }
            else
            {
                // No recorded scan date counts as not OK, so the dot shows amber along with the
                // no-scan label.
                lastScanOk = false;
                lastScanLabel = T("securityNoScan");
            }
            grid.Children.Add(BuildIndicatorCell(2, "DERNIER SCAN", lastScanLabel, lastScanOk));

            strip.Child = grid;
            return strip;
        }

        private FrameworkElement BuildIndicatorCell(int col, string label, string value, bool ok)
        {
            // Each cell gets 10px horizontal margins inside its star column, which spaces the
            // three indicators apart.
            var cell = new StackPanel
            {
                Margin = new Thickness(10, 0, 10, 0),
                HorizontalAlignment = HorizontalAlignment.Stretch
            };
            // The column is set on the cell as an attached property before it is added, so the
            // caller only needs to add it to the grid.
            Grid.SetColumn(cell, col);

            var labelRow = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 6) };
            labelRow.Children.Add(new Ellipse
            {
                Width = 7,
                Height = 7,
                Fill = new SolidColorBrush(ok ? Color.FromRgb(52, 211, 153) : Color.FromRgb(251, 191, 36)),
                Margin = new Thickness(0, 0, 7, 0),
                VerticalAlignment = VerticalAlignment.Center
            });
            labelRow.Children.Add(new TextBlock
            {
                Text = label,
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 12,
                FontWeight = FontWeights.Medium,
                Foreground = new SolidColorBrush(Color.FromArgb(200, 34, 211, 238)),
                VerticalAlignment = VerticalAlignment.Center
            });
            cell.Children.Add(labelRow);
            // The value text wraps so long labels such as a scan type plus day count stay inside
            // the one-third column.
            cell.Children.Add(new TextBlock
            {
                Text = value,
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 14,
                Foreground = new SolidColorBrush(Color.FromRgb(240, 252, 255)),
                TextWrapping = TextWrapping.Wrap
            });

            return cell;
        }

        private Border BuildThreatLine(ThreatInfo threat)
        {
            // A bottom-only border draws a faint red divider between stacked threat lines.
            var border = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(80, 7, 14, 22)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(40, 248, 113, 113)),
                BorderThickness = new Thickness(0, 0, 0, 1),
                Padding = new Thickness(6, 8, 6, 8),
                Margin = new Thickness(0, 0, 0, 0),
                Cursor = Cursors.Hand
            };

            // The columns are icon (auto), name (star, takes the leftover width), meta (auto) and
            // the search button (auto). The name column is the only one that shrinks.
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var icon = new TextBlock
            {
                Text = "⚠",
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 14,
                Foreground = new SolidColorBrush(Color.FromRgb(252, 165, 165)),
                Margin = new Thickness(0, 0, 10, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(icon, 0);
            grid.Children.Add(icon);

            // Red = danger color for Virus/Threat name
            var nameBlock = new TextBlock
            {
                Text = threat.Name ?? "-",
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 13,
                FontWeight = FontWeights.Medium,
                Foreground = new SolidColorBrush(Color.FromRgb(252, 165, 165)),
                TextTrimming = TextTrimming.CharacterEllipsis,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(nameBlock, 1);
            grid.Children.Add(nameBlock);

            // With a detection date, the meta text is the relative day plus the action. For
            // example, 3 days ago and ActionTaken "Quarantined" gives the days-ago text for 3,
            // then " · Quarantined". Without a date only the action, or "-", is shown.
            string metaText = "";
            if (threat.DetectedAt.HasValue)
            {
                int days = (DateTime.Now - threat.DetectedAt.Value).Days;
                metaText = (days <= 0 ? T("securityToday") :
                            days == 1 ? T("securityYesterday") :
                            string.Format(T("securityDaysAgo"), days)) +
                           " · " + (threat.ActionTaken ?? "-");
            }
            else
                metaText = threat.ActionTaken ?? "-";

            var meta = new TextBlock
            {
                Text = metaText,
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 12,
                Foreground = new SolidColorBrush(Color.FromArgb(200, 150, 200, 215)),
                Margin = new Thickness(12, 0, 12, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(meta, 2);
            grid.Children.Add(meta);

            // MagnifyingGlass button — opens Google search for the threat name
            if (!string.IsNullOrEmpty(threat.Name) && threat.Name != "-")
            {
                var searchBtn = new Button
                {
                    Content = "🔍",
                    FontSize = 14,
                    Width = 28,
                    Height = 28,
                    Padding = new Thickness(0),
                    Background = Brushes.Transparent,
                    BorderBrush = new SolidColorBrush(Color.FromArgb(64, 34, 211, 238)),
                    BorderThickness = new Thickness(1),
                    Foreground = new SolidColorBrush(Color.FromRgb(34, 211, 238)),
                    Cursor = Cursors.Hand,
                    VerticalAlignment = VerticalAlignment.Center,
                    ToolTip = T("securityGoogle")
                };
                // The name is copied to a local so the click handler uses the value read when the
                // line was built.
                string query = threat.Name;
                searchBtn.Click += (s, e) =>
                {
                    // EscapeDataString percent-encodes the name so spaces and symbols stay inside
                    // the q parameter. A failure to open the browser is ignored.
                    try { Process.Start("https://www.google.com/search?q=" + Uri.EscapeDataString(query)); }
                    catch { }
                };
                Grid.SetColumn(searchBtn, 3);
                grid.Children.Add(searchBtn);
            }

            border.Child = grid;
            return border;
        }

        // Section title row — small muted cyan label with spacing
        private void AddSecuritySectionTitle(string text)
        {
            // Appends straight to DetailContent, so the title lands wherever the caller currently
            // is in the build sequence; BuildUpdatesDetailContent calls it just before the update
            // list.
            DetailContent.Children.Add(new TextBlock
            {
                Text = text,
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 13,
                FontWeight = FontWeights.Medium,
                Foreground = new SolidColorBrush(Color.FromArgb(204, 34, 211, 238)),
                Margin = new Thickness(0, 8, 0, 12)
            });
        }

        /// <summary>
        /// The whole view is rebuilt on each call, and the order of the Add calls below fixes the
        /// on-screen order, from top to bottom.
        /// </summary>
        internal void BuildUpdatesDetailContent()
        {
            // Both content hosts are cleared and the tech footer hidden, so a rebuild never stacks
            // on top of the previous view.
            DetailContent.Children.Clear();
            DetailTechContent.Children.Clear();
            DetailTechFooter.Visibility = Visibility.Collapsed;

            var details = this._lastUpdateDetails;
            // The summary is queried only when no detailed result exists; when details are
            // present, summary stays null and the helpers below read the details.
            var summary = (details != null) ? null : WindowsUpdateService.GetSummary();
            Color stateColor = ComputeUpdatesStateColor(details, summary);

            // The panel border takes the state colour at alpha 140, matching the top accent line
            // added next.
            this.DetailPanelBorder.Color = Color.FromArgb(140, stateColor.R, stateColor.G, stateColor.B);

            // Negative margins (36 left and right, 32 up) pull this 2px line past the surrounding
            // padding so it spans the panel's top edge, with a 24px gap below.
            this.DetailContent.Children.Add(new Border
            {
                Height = 2,
                Margin = new Thickness(-36, -32, -36, 24),
                Background = new LinearGradientBrush(Colors.Transparent, stateColor, 0.0).WithAngle(90, Colors.Transparent, stateColor, Colors.Transparent)
            });

            // The header, hero and scan action are always added, whatever the state; only the
            // list, install area and install-all button depend on state.
            this.DetailContent.Children.Add(BuildUpdatesHeader(stateColor));
            this.DetailContent.Children.Add(BuildUpdatesHero(details, summary, stateColor));
            this.DetailContent.Children.Add(BuildUpdatesScanCta(details, summary, stateColor));

            // The list needs a successful result with at least one entry; a failed or empty result
            // skips the title and the list entirely.
            if (details != null && details.Success && details.Updates != null && details.Updates.Count > 0)
            {
                // The title is formatted with TotalCount while the lines below come from Updates,
                // so the two numbers come from different fields.
                this.AddSecuritySectionTitle(string.Format(this.T("updatesListTitle"), details.TotalCount));
                // MaxHeight 280 caps the list; longer content scrolls vertically, and horizontal
                // scrolling is disabled so titles trim instead.
                var scrollViewer = new ScrollViewer
                {
                    VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                    HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                    MaxHeight = 280,
                    Margin = new Thickness(0, 0, 0, 16)
                };
                var linesHost = new StackPanel();
                int count = Math.Min(10, details.Updates.Count);
                for (int i = 0; i < count; i++)
                {
                    linesHost.Children.Add(this.BuildUpdateLine(details.Updates[i]));
                }
                if (details.Updates.Count > 10)
                {
                    linesHost.Children.Add(new TextBlock
                    {
                        Text = "+ " + (details.Updates.Count - 10).ToString() + " " + this.T("updatesMoreItems"),
                        FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                        FontSize = 12,
                        Foreground = new SolidColorBrush(Color.FromArgb(170, 150, 200, 215)),
                        Margin = new Thickness(4, 4, 0, 0)
                    });
                }
                scrollViewer.Content = linesHost;
                this.DetailContent.Children.Add(scrollViewer);
            }

            // BuildInstallArea returns null when nothing is in progress or finished, and null is
            // skipped rather than added.
            FrameworkElement installArea = BuildInstallArea();
            if (installArea != null) this.DetailContent.Children.Add(installArea);

            // Install-all needs a successful result with a positive TotalCount and no install in
            // progress or finished. Once any install state is set, the button gives way to the
            // install area above.
            if (details != null && details.Success && details.TotalCount > 0 &&
                this._updatesInstallState == InstallState.Idle)
            {
                this.DetailContent.Children.Add(BuildInstallAllButton(details.TotalCount));
            }

            // The drivers guide is appended last, below the update controls.
            this.BuildDriversGuideSection();
        }

        // One pending update: category chip, then the title over its KB and download size.
        private Border BuildUpdateLine(UpdateEntry update)
        {
            // Accent precedence: any security update (flag or category) is red, Critical is amber,
            // and everything else is cyan. A Critical entry with IsSecurity set is therefore red.
            Color accent = update.IsSecurity || update.Category == UpdateCategory.Security ? Color.FromRgb(0xF8, 0x71, 0x71)
                : update.Category == UpdateCategory.Critical ? Color.FromRgb(0xFB, 0xBF, 0x24)
                : Color.FromRgb(0x22, 0xD3, 0xEE);

            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var chip = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(28, accent.R, accent.G, accent.B)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(120, accent.R, accent.G, accent.B)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(3),
                Padding = new Thickness(6, 2, 6, 2),
                Margin = new Thickness(0, 1, 10, 0),
                VerticalAlignment = VerticalAlignment.Top,
                Child = new TextBlock
                {
                    Text = T("updatesCat" + update.Category),
                    FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                    FontSize = 11,
                    Foreground = new SolidColorBrush(accent)
                }
            };
            Grid.SetColumn(chip, 0);
            grid.Children.Add(chip);

            var text = new StackPanel();
            text.Children.Add(new TextBlock
            {
                Text = update.Title,
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 13,
                Foreground = new SolidColorBrush(Color.FromRgb(240, 252, 255)),
                TextTrimming = TextTrimming.CharacterEllipsis,
                ToolTip = update.Title
            });
            // KB and size are each left out when the update has none.
            string meta = update.Kb ?? "";
            if (!string.IsNullOrEmpty(update.SizeLabel)) meta += (meta.Length > 0 ? " · " : "") + update.SizeLabel;
            if (meta.Length > 0)
            {
                text.Children.Add(new TextBlock
                {
                    Text = meta,
                    FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                    FontSize = 11,
                    Foreground = new SolidColorBrush(Color.FromArgb(200, 150, 200, 215)),
                    Margin = new Thickness(0, 2, 0, 0)
                });
            }
            Grid.SetColumn(text, 1);
            grid.Children.Add(text);

            // The line is wrapped in a border with a bottom rule tinted by the same accent as its
            // chip.
            return new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(80, 7, 14, 22)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(40, accent.R, accent.G, accent.B)),
                BorderThickness = new Thickness(0, 0, 0, 1),
                Padding = new Thickness(6, 8, 6, 8),
                Child = grid
            };
        }

        // Install progress or outcome, read from _updatesInstallState. Idle shows nothing.
        private FrameworkElement BuildInstallArea()
        {
            // One wrapper is filled by whichever case matches below; AddBanner appends to it so
            // every banner shares the same styling.
            var wrap = new StackPanel { Margin = new Thickness(0, 0, 0, 16) };
            void AddBanner(string message, Color tint)
            {
                wrap.Children.Add(new Border
                {
                    Background = new SolidColorBrush(Color.FromArgb(28, tint.R, tint.G, tint.B)),
                    BorderBrush = new SolidColorBrush(Color.FromArgb(140, tint.R, tint.G, tint.B)),
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(3),
                    Padding = new Thickness(16, 14, 16, 14),
                    Margin = new Thickness(0, 0, 0, 12),
                    Child = new TextBlock
                    {
                        Text = message,
                        FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                        FontSize = 14,
                        Foreground = new SolidColorBrush(Color.FromRgb(0xF0, 0xFC, 0xFF)),
                        TextWrapping = TextWrapping.Wrap
                    }
                });
            }

            // Searching, Downloading and Installing share one branch. Complete, Failed and
            // NeedsElevation each show a banner, and any other state, Idle included, yields null.
            switch (_updatesInstallState)
            {
                case InstallState.Searching:
                case InstallState.Downloading:
                case InstallState.Installing:
                {
                    // The service only checks the token between its stages, so a cancelled run
                    // keeps its state until the current stage ends; the button says so meanwhile.
                    bool cancelling = _updatesInstallCts?.IsCancellationRequested == true;
                    wrap.Children.Add(new TextBlock
                    {
                        Text = _updatesInstallMessage + (_updatesInstallPercent >= 0 ? "  " + _updatesInstallPercent + " %" : ""),
                        FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                        FontSize = 14,
                        Foreground = new SolidColorBrush(Color.FromRgb(0xF0, 0xFC, 0xFF)),
                        TextWrapping = TextWrapping.Wrap,
                        Margin = new Thickness(0, 0, 0, 10)
                    });
                    if (_updatesInstallPercent >= 0)
                    {
                        var bar = BuildProgressBar();
                        // Same layout as the optimize flow: the track Grid's second child is the fill.
                        ((Border)((Grid)bar.Child).Children[1]).Width = Math.Min(100, _updatesInstallPercent) / 100.0 * ProgressTrackWidth;
                        bar.Margin = new Thickness(0, 0, 0, 14);
                        wrap.Children.Add(bar);
                    }
                    // Cancel requests cancellation and rebuilds the view at once, so the button
                    // switches to its disabled cancelling label without waiting for the install to
                    // react.
                    var cancelBtn = MakeGhostButton(cancelling ? T("updatesCtaCancelling") : T("updatesCtaCancel"), () =>
                    {
                        try { _updatesInstallCts?.Cancel(); } catch { }
                        RefreshUpdatesDetailIfOpen();
                    });
                    cancelBtn.IsEnabled = !cancelling;
                    wrap.Children.Add(cancelBtn);
                    return wrap;
                }
                case InstallState.Complete:
                    // A success banner with the installed count, plus a second line only when a
                    // reboot is required.
                    AddBanner(string.Format(T("updatesInstallDone"), _updatesInstallCount)
                        + (_updatesInstallReboot ? "\n" + T("updatesInstallReboot") : ""), Color.FromRgb(0x34, 0xD3, 0x99));
                    return wrap;
                case InstallState.Failed:
                    // An empty message falls back to the generic failure text. Retry calls
                    // InstallUpdates again directly.
                    AddBanner(string.IsNullOrEmpty(_updatesInstallMessage) ? T("updatesInstallFailed") : _updatesInstallMessage, Color.FromRgb(0xFB, 0xBF, 0x24));
                    wrap.Children.Add(MakeGhostButton(T("updatesCtaRetry"), () => InstallUpdates()));
                    return wrap;
                case InstallState.NeedsElevation:
                    AddBanner(_updatesInstallMessage, Color.FromRgb(0xFB, 0xBF, 0x24));
                    wrap.Children.Add(MakeGhostButton(T("updatesInstallElevate"), () =>
                    {
                        // Placement is saved before the relaunch attempt. The app shuts down only
                        // when TryRelaunchAsAdmin reports success, and otherwise stays open.
                        SaveWindowPlacement();
                        if (TryRelaunchAsAdmin("")) Application.Current.Shutdown();
                    }));
                    return wrap;
                default:
                    return null;
            }
        }

        // Filled cyan button that installs every pending update.
        private Button BuildInstallAllButton(int count)
        {
            // The label is formatted with the pending count, for example "updatesInstallAll" with
            // 5. The colours are inverted (dark text on a cyan fill) so this is the one filled
            // action in the view.
            var btn = new Button
            {
                Content = string.Format(T("updatesInstallAll"), count),
                Foreground = new SolidColorBrush(Color.FromRgb(0x07, 0x0E, 0x16)),
                Background = new SolidColorBrush(Color.FromRgb(0x22, 0xD3, 0xEE)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(0x22, 0xD3, 0xEE)),
                BorderThickness = new Thickness(1),
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontWeight = FontWeights.SemiBold,
                FontSize = 14,
                Padding = new Thickness(20, 10, 20, 10),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Cursor = Cursors.Hand,
                Margin = new Thickness(0, 0, 0, 18),
            };
            // The template replaces the default button chrome, and the cyan passed here matches
            // the fill set above.
            btn.Template = CreateRoundedButtonTemplate(Color.FromRgb(0x22, 0xD3, 0xEE));
            // One click installs everything through InstallUpdates; the button disappears on the
            // next rebuild because the install state leaves Idle.
            btn.Click += (s, e) => InstallUpdates();
            return btn;
        }
    }
}
