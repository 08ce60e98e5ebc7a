/*
 * Builds WPF elements in code for two detail panels of the main window: a drivers guide and a
 * Windows Update panel. The drivers guide adds a title and either a vendor-utility explanation and
 * button or a "not detected" note to DetailContent. The updates builders each return a fresh
 * element tree. The header, hero and completion banner take a state Color like the one
 * ComputeUpdatesStateColor returns, which reads WindowsUpdateDetails first and falls back to
 * WindowsUpdateSummary. The call-to-action block is picked from WSUS and service flags first, then
 * from the shared _updatesScanProgress field, and its buttons call StartUpdatesScan,
 * CancelUpdatesScan or OpenWindowsUpdateSettings.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using DiagHubv2.Models;
using DiagHubv2.Services;

namespace DiagHubv2
{
    public partial class MainWindow
    {
        // Drivers guide. We surface a one-liner on OEM detection and the matching vendor
        // utility link so the tech has the canonical answer at hand.
        private void BuildDriversGuideSection()
        {
            // An empty or null result is the "no OEM" case. It decides both the title suffix here
            // and which of the two branches below runs.
            var oem = DriverService.DetectOemManufacturer();
            // The vendor name is appended upper-cased after a middle dot, so a detected "dell"
            // yields the section title followed by " · DELL".
            var title = string.IsNullOrEmpty(oem)
                ? T("driversSectionTitle")
                : T("driversSectionTitle") + " · " + oem.ToUpperInvariant();

            // The title goes in before any body element, because everything below is appended to
            // DetailContent in order.
            AddSecuritySectionTitle(title);

            if (!string.IsNullOrEmpty(oem))
            {
                // The name, the page and the installed path are all looked up with the same OEM
                // string, so the button text, the download target and the launch target refer to
                // the same vendor.
                var util = DriverService.OemUtilityName(oem);
                var url = DriverService.OemUtilityUrl(oem);
                var installedPath = DriverService.GetInstalledOemUtilityPath(oem);
                // Any non-empty path counts as installed. This flag is captured by the click
                // handler below, so the button keeps the state found when the section was built
                // until the section is rebuilt.
                bool isInstalled = !string.IsNullOrEmpty(installedPath);

                // Both format strings receive the utility name as their single argument.
                var explain = isInstalled
                    ? string.Format(T("driversOemActionExplainInstalled"), util)
                    : string.Format(T("driversOemActionExplain"), util);
                // The phrase pairs handed to JargonInText depend on _lang. French text is matched
                // on "pilotes" and other languages on "drivers". Both map to the same second
                // value, and "chipset" is passed in both cases.
                var explainBlock = _lang == "fr"
                    ? JargonInText(14, explain,
                        ("chipset", "chipset"),
                        ("pilotes", "pilote"))
                    : JargonInText(14, explain,
                        ("chipset", "chipset"),
                        ("drivers", "pilote"));
                // These settings are applied after JargonInText returns, so they override whatever
                // line height, colour or margin it set. They match the fallback note in the else
                // branch.
                explainBlock.LineHeight = 20;
                explainBlock.Foreground = new SolidColorBrush(Color.FromArgb(220, 197, 242, 251));
                explainBlock.Margin = new Thickness(0, 0, 0, 12);
                DetailContent.Children.Add(explainBlock);

                // Full-width cyan button. Two states:
                //   not installed -> download page (browser)
                //   installed -> launch the utility executable
                // If launching the installed utility fails, the vendor page is opened instead.
                var btnText = isInstalled
                    ? string.Format(T("driversOpenOemBtnInstalled"), util)
                    : string.Format(T("driversOpenOemBtn"), util);
                // Dark text on a filled cyan background marks this as the primary action. It
                // stretches to the panel width.
                var oemUtilityButton = new Button
                {
                    Content = btnText,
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
                    Margin = new Thickness(0, 0, 0, 0),
                };
                // The template is given the same cyan as Background and BorderBrush, so the
                // rounded shape keeps the fill colour.
                oemUtilityButton.Template = CreateRoundedButtonTemplate(Color.FromRgb(0x22, 0xD3, 0xEE));
                // Both outcomes run inside try blocks with empty catches. A failed launch or
                // browser open never throws out of the click handler; in the worst case the click
                // simply has no effect.
                oemUtilityButton.Click += (s, e) =>
                {
                    // The branch is fixed by the isInstalled value captured when the section was
                    // built, not re-checked at click time.
                    if (isInstalled)
                    {
                        // Any exception from starting the executable lands in the catch below,
                        // which switches to the vendor page.
                        try
                        {
                            // Launch the utility from its own folder.
                            var psi = new System.Diagnostics.ProcessStartInfo(installedPath)
                            {
                                UseShellExecute = true,
                                WorkingDirectory = System.IO.Path.GetDirectoryName(installedPath) ?? "",
                            };
                            // ProcessStartInfo receives the installed path and is run with
                            // UseShellExecute true. The working directory falls back to "" when
                            // GetDirectoryName returns null, for example for a root path.
                            Process.Start(psi);
                        }
                        catch
                        {
                            // Fallback: open the vendor page if the file launch fails.
                            try { Process.Start(url); } catch { }
                        }
                    }
                    else
                    {
                        // If starting the URL directly throws, the URL is handed to explorer.exe
                        // as its argument as a second attempt. A failure there is also swallowed.
                        try { Process.Start(url); }
                        catch { try { Process.Start("explorer.exe", url); } catch { } }
                    }
                };
                // The button is the last element of the OEM branch, so nothing in this method is
                // added below it.
                DetailContent.Children.Add(oemUtilityButton);
            }
            else
            {
                // Without an OEM no button is shown. The note uses the same font, size, line
                // height, colour and bottom margin as the explanation block of the other branch,
                // so both variants line up.
                var note = new TextBlock
                {
                    Text            = T("driversOemNotDetected"),
                    FontFamily      = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                    FontSize        = 14,
                    LineHeight      = 20,
                    Foreground      = new SolidColorBrush(Color.FromArgb(220, 197, 242, 251)),
                    TextWrapping    = TextWrapping.Wrap,
                    Margin          = new Thickness(0, 0, 0, 12),
                };
                DetailContent.Children.Add(note);
            }

        }

        // Picks the state color once per panel render: red for actionable (security / 2+ behind),
        // amber for stale (1 behind, total>=4), blue for info (pending updates, 30+ days unchecked),
        // green for clean.
        private Color ComputeUpdatesStateColor(WindowsUpdateDetails details, WindowsUpdateSummary summary)
        {
            // Details win only when present and Success is true; otherwise the summary is
            // consulted. Example: Success, SecurityCount 0, TotalCount 5, BuildStatus UpToDate
            // skips red, hits TotalCount >= 4 and returns amber. The same data with TotalCount 2
            // falls through to blue.
            if (details != null && details.Success)
            {
                // Red is checked first, so any security update outranks every other condition,
                // including a large total count.
                if (details.SecurityCount > 0 || details.BuildStatus == BuildStatus.TwoOrMoreBehind)
                    return Color.FromRgb(0xF8, 0x71, 0x71); // red
                // A OneBehind build turns amber even with zero pending updates.
                if (details.TotalCount >= 4 || details.BuildStatus == BuildStatus.OneBehind)
                    return Color.FromRgb(0xFB, 0xBF, 0x24); // amber
                // Only 1 to 3 pending updates can reach this line, since 4 or more returned amber
                // above.
                if (details.TotalCount > 0)
                    return Color.FromRgb(0x60, 0xA5, 0xFA); // blue
                return Color.FromRgb(0x34, 0xD3, 0x99);     // green
            }

            // The summary branch has no update counts and so never returns red for security items.
            // If none of its four checks match, for example a build status other than the three
            // tested with a recent check, control falls through to the cyan default.
            if (summary != null)
            {
                if (summary.BuildStatus == BuildStatus.TwoOrMoreBehind)
                    return Color.FromRgb(0xF8, 0x71, 0x71);
                if (summary.BuildStatus == BuildStatus.OneBehind)
                    return Color.FromRgb(0xFB, 0xBF, 0x24);
                // Strictly more than 30 days: exactly 30 does not qualify. This check runs before
                // UpToDate, so an up-to-date build that has not been checked for 31 days shows
                // blue rather than green.
                if (summary.DaysSinceLastCheck > 30)
                    return Color.FromRgb(0x60, 0xA5, 0xFA);
                if (summary.BuildStatus == BuildStatus.UpToDate)
                    return Color.FromRgb(0x34, 0xD3, 0x99);
            }

            // Also reached when both arguments are null, or when details failed and summary is
            // null.
            return Color.FromRgb(0x22, 0xD3, 0xEE);          // cyan default
        }

        // Section title row with a close X on the right. The X closes the expanded
        // detail panel via HideDetailPanel.
        private Grid BuildUpdatesHeader(Color stateColor)
        {
            // The bottom margin of 20 separates the header from the hero border that follows.
            var grid = new Grid { Margin = new Thickness(0, 0, 0, 20) };
            // The star column takes all remaining width and the auto column sizes to the 28px
            // button, which keeps the close button pinned to the right edge however long the label
            // is.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // The label is the only header element coloured by stateColor. The close button keeps
            // fixed cyan tones.
            var title = new TextBlock
            {
                Text = T("updatesHeaderLabel"),
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 13,
                FontWeight = FontWeights.Medium,
                Foreground = new SolidColorBrush(stateColor),
                VerticalAlignment = VerticalAlignment.Center,
            };
            // Column 0 is the star column, so a long label wraps or clips before it can push the
            // button.
            Grid.SetColumn(title, 0);
            grid.Children.Add(title);

            // Fixed 28 by 28 size with a translucent cyan border (alpha 64) and a transparent
            // fill. No rounded template is assigned, unlike the other buttons in this file.
            var closeBtn = new Button
            {
                Content = "✕",
                Width = 28,
                Height = 28,
                Background = System.Windows.Media.Brushes.Transparent,
                BorderBrush = new SolidColorBrush(Color.FromArgb(64, 0x22, 0xD3, 0xEE)),
                BorderThickness = new Thickness(1),
                Foreground = new SolidColorBrush(Color.FromRgb(0x95, 0xC8, 0xD7)),
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 13,
                Cursor = Cursors.Hand,
            };
            // The click does nothing but call HideDetailPanel.
            closeBtn.Click += (s, e) => HideDetailPanel();
            // Column 1 is the auto-sized column.
            Grid.SetColumn(closeBtn, 1);
            grid.Children.Add(closeBtn);

            // The caller places the grid; this method does not add it to DetailContent.
            return grid;
        }

        // Hero row: status-tinted glyph + state label + current build/version line.
        private Border BuildUpdatesHero(WindowsUpdateDetails details, WindowsUpdateSummary summary, Color stateColor)
        {
            // The border uses the state colour at alpha 180, so it tracks the same red, amber,
            // blue, green or cyan as the glyph.
            var hero = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(0x07, 0x0E, 0x16)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(180, stateColor.R, stateColor.G, stateColor.B)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(3),
                Padding = new Thickness(18, 16, 18, 16),
                Margin = new Thickness(0, 0, 0, 14),
            };

            // An auto column for the 56px glyph and a star column for the text stack.
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Glyph: circle with the state color.
            var glyph = BuildUpdatesGlyph(stateColor);
            // The 16px right margin is the gap between glyph and text, set here because
            // BuildUpdatesGlyph returns a canvas with no margin.
            glyph.Margin = new Thickness(0, 0, 16, 0);
            // Centring keeps the glyph level with the text stack when the label wraps to two
            // lines.
            glyph.VerticalAlignment = VerticalAlignment.Center;
            // Column 0 is the auto column sized to the glyph.
            Grid.SetColumn(glyph, 0);
            grid.Children.Add(glyph);

            // The stack holds two lines: the state label from ComputeUpdatesHeroLabel and the
            // version/build line.
            var stack = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            // The label is worded from the same inputs as the state colour, but with its own rule
            // order, so the two are chosen independently.
            stack.Children.Add(new TextBlock
            {
                Text = ComputeUpdatesHeroLabel(details, summary),
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 22,
                FontWeight = FontWeights.Normal,
                Foreground = new SolidColorBrush(Color.FromRgb(0xF0, 0xFC, 0xFF)),
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 0, 0, 4),
            });

            // The null-coalescing chain prefers details even when its Success is false. It falls
            // to the summary only when a field is null, and to "-" when both are.
            string verLabel = details?.CurrentVersionLabel ?? summary?.CurrentVersionLabel ?? "-";
            // An empty build string is the last fallback, which suppresses the build suffix below.
            string buildLabel = details?.CurrentBuild ?? summary?.CurrentBuild ?? "";
            // The build suffix is dropped when the build is empty or "-". A version label V with
            // build B renders as "V · build B"; with no build it is just "V".
            stack.Children.Add(new TextBlock
            {
                Text = verLabel + (string.IsNullOrEmpty(buildLabel) || buildLabel == "-" ? "" : " · build " + buildLabel),
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 13,
                Foreground = new SolidColorBrush(Color.FromArgb(200, 150, 200, 215)),
            });

            // Column 1 is the star column, so the text takes the remaining width and can wrap.
            Grid.SetColumn(stack, 1);
            grid.Children.Add(stack);

            // A Border holds a single child, so the two-column grid wraps both glyph and text.
            hero.Child = grid;
            // The hero is returned unattached, like the header.
            return hero;
        }

        /// <summary>
        /// Unlike ComputeUpdatesStateColor, this checks TotalCount &gt; 0 before OneBehind. With
        /// Success, no security items, two pending updates and a OneBehind build, the colour is
        /// amber while the label is the "available" text with count 2.
        /// </summary>
        private string ComputeUpdatesHeroLabel(WindowsUpdateDetails details, WindowsUpdateSummary summary)
        {
            // The same gate as the colour method: failed details are treated like missing details.
            if (details != null && details.Success)
            {
                // The security count is the single format argument, so the label reports it rather
                // than the total.
                if (details.SecurityCount > 0)
                    return string.Format(T("updatesHeroSecurity"), details.SecurityCount);
                // An outdated build outranks a pending-update count in the wording, matching its
                // red colour.
                if (details.BuildStatus == BuildStatus.TwoOrMoreBehind)
                    return T("updatesHeroBuildOutdated");
                if (details.TotalCount > 0)
                    return string.Format(T("updatesHeroAvailable"), details.TotalCount);
                if (details.BuildStatus == BuildStatus.OneBehind)
                    return T("updatesHeroOneBehind");
                // Reached only with zero security items, zero pending updates and a build status
                // that is neither TwoOrMoreBehind nor OneBehind.
                return T("updatesHeroUpToDate");
            }

            // The same four summary checks, in the same order, as the colour method, so each
            // summary label pairs with one colour.
            if (summary != null)
            {
                if (summary.BuildStatus == BuildStatus.TwoOrMoreBehind)
                    return T("updatesHeroBuildOutdated");
                if (summary.BuildStatus == BuildStatus.OneBehind)
                    return T("updatesHeroOneBehind");
                // The threshold is the same strict 30 days used for the blue colour.
                if (summary.DaysSinceLastCheck > 30)
                    return T("updatesHeroNotChecked");
                if (summary.BuildStatus == BuildStatus.UpToDate)
                    return T("updatesHeroUpToDate");
            }

            // The fallback text pairs with the cyan default colour.
            return T("updatesHeroUnknown");
        }

        // 56x56 hero glyph. Outer ring tinted to state, inner downward arrow + tray line.
        private Canvas BuildUpdatesGlyph(Color stateColor)
        {
            // The 56px canvas is the glyph's whole footprint. The ring is 50px at offset 3, so its
            // centre falls at 3 + 25 = 28, the canvas centre.
            var canvas = new Canvas { Width = 56, Height = 56 };
            // The fill uses the state colour at alpha 28, a light wash inside the stroked ring.
            var ring = new System.Windows.Shapes.Ellipse
            {
                Width = 50,
                Height = 50,
                Stroke = new SolidColorBrush(stateColor),
                StrokeThickness = 1.5,
                Fill = new SolidColorBrush(Color.FromArgb(28, stateColor.R, stateColor.G, stateColor.B)),
            };
            // Canvas positions are absolute, so these offsets do the centring.
            Canvas.SetLeft(ring, 3);
            Canvas.SetTop(ring, 3);
            canvas.Children.Add(ring);

            // Down-pointing chevron (arrow into the tray)
            var arrow = new System.Windows.Shapes.Path
            {
                Data = System.Windows.Media.Geometry.Parse("M28,14 L28,36 M20,30 L28,38 L36,30"),
                Stroke = new SolidColorBrush(stateColor),
                StrokeThickness = 2,
                StrokeStartLineCap = System.Windows.Media.PenLineCap.Round,
                StrokeEndLineCap = System.Windows.Media.PenLineCap.Round,
                StrokeLineJoin = System.Windows.Media.PenLineJoin.Round,
            };
            // The arrow is added after the ring, so it draws on top of the ring's fill.
            canvas.Children.Add(arrow);

            // Tray bar at the arrow's base
            var tray = new System.Windows.Shapes.Line
            {
                X1 = 18,
                Y1 = 44,
                X2 = 38,
                Y2 = 44,
                Stroke = new SolidColorBrush(stateColor),
                StrokeThickness = 2,
                StrokeStartLineCap = System.Windows.Media.PenLineCap.Round,
                StrokeEndLineCap = System.Windows.Media.PenLineCap.Round,
            };
            // The tray is the last child, so it draws over the ring.
            canvas.Children.Add(tray);

            // The caller sets the glyph's margin and alignment.
            return canvas;
        }

        // CTA row driven by _updatesScanProgress.
        private FrameworkElement BuildUpdatesScanCta(WindowsUpdateDetails details, WindowsUpdateSummary summary, Color stateColor)
        {
            // Either source can report WSUS management. The null-conditional comparison with true
            // treats a missing source as "not managed".
            bool wsus = (details?.IsWsusManaged == true) || (summary?.IsWsusManaged == true);
            // Only the summary can report a stopped service. The !wsus term means WSUS wins when
            // both apply.
            bool serviceOff = (summary != null && !summary.ServiceAvailable && !wsus);

            // These two checks run before the scan state is read, so under WSUS or with the
            // service off, a running or finished scan is not shown.
            if (wsus) return BuildUpdatesUnavailableCta(T("updatesCtaWsus"), true);
            if (serviceOff) return BuildUpdatesUnavailableCta(T("updatesCtaServiceOff"), false);

            // _updatesScanProgress is shared state; each state change needs this method called
            // again for the panel to reflect it.
            switch (_updatesScanProgress.State)
            {
                // Starting and Scanning render the same progress view, passing the live progress
                // so its Message is shown.
                case ScanState.Starting:
                case ScanState.Scanning:
                    return BuildUpdatesScanningCta(_updatesScanProgress);
                // A new ScanProgress carries a fixed cancelling message, so any message in the
                // shared progress is not shown during cancellation.
                case ScanState.Cancelling:
                    return BuildUpdatesScanningCta(new ScanProgress { State = ScanState.Cancelling, Message = T("updatesCtaCancelling") });
                // Both completed states reuse one builder and differ only in the hasUpdates flag.
                case ScanState.CompleteClean:
                    return BuildUpdatesCompleteCta(hasUpdates: false, stateColor);
                case ScanState.CompleteThreats:
                    return BuildUpdatesCompleteCta(hasUpdates: true, stateColor);
                // The failure message is passed through; BuildUpdatesFailedCta substitutes a
                // default text when it is empty.
                case ScanState.Failed:
                    return BuildUpdatesFailedCta(_updatesScanProgress.Message);
                // true is passed as isWsus, so this state gets the blue informational banner with
                // no settings button, as under WSUS.
                case ScanState.NotAvailable:
                    return BuildUpdatesUnavailableCta(string.IsNullOrEmpty(_updatesScanProgress.Message) ? T("updatesCtaUnavailable") : _updatesScanProgress.Message, true);
                // Every state not listed above falls back to the idle call to action.
                default:
                    return BuildUpdatesIdleCta();
            }
        }

        /// <summary>
        /// Both variants start a scan on click; only the wording, the styling and the hint text
        /// change.
        /// </summary>
        private FrameworkElement BuildUpdatesIdleCta()
        {
            // Read once, so the button label, its colours, the template colour and the hint key
            // all follow the same answer.
            bool verifyPrimary = ShouldShowVerifyAsPrimary();

            // The same 18px bottom margin as the other call-to-action builders, so swapping states
            // keeps the spacing below.
            var stack = new StackPanel { Margin = new Thickness(0, 0, 0, 18) };
            // Primary is dark text on solid cyan. Otherwise it is a ghost: cyan text on cyan at
            // alpha 20 with an alpha 120 border, the same recipe as MakeGhostButton.
            var btn = new Button
            {
                Content = verifyPrimary ? T("updatesCtaVerify") : T("updatesCtaReverify"),
                Foreground = verifyPrimary
                    ? new SolidColorBrush(Color.FromRgb(0x07, 0x0E, 0x16))
                    : new SolidColorBrush(Color.FromRgb(0x22, 0xD3, 0xEE)),
                Background = verifyPrimary
                    ? new SolidColorBrush(Color.FromRgb(0x22, 0xD3, 0xEE))
                    : new SolidColorBrush(Color.FromArgb(20, 0x22, 0xD3, 0xEE)),
                BorderBrush = verifyPrimary
                    ? new SolidColorBrush(Color.FromRgb(0x22, 0xD3, 0xEE))
                    : new SolidColorBrush(Color.FromArgb(120, 0x22, 0xD3, 0xEE)),
                BorderThickness = new Thickness(1),
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontWeight = verifyPrimary ? FontWeights.SemiBold : FontWeights.Normal,
                FontSize = 14,
                Padding = new Thickness(20, 10, 20, 10),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Cursor = Cursors.Hand,
            };
            // The template colour is switched the same way as BorderBrush, so the rounded shape
            // matches the chosen variant.
            btn.Template = CreateRoundedButtonTemplate(verifyPrimary
                ? Color.FromRgb(0x22, 0xD3, 0xEE)
                : Color.FromArgb(120, 0x22, 0xD3, 0xEE));
            // This is the only action of the idle state.
            btn.Click += (s, e) => StartUpdatesScan();
            stack.Children.Add(btn);

            // Helper text under the button so the difference between "verify" and
            // "re-verify" is never ambiguous.
            string hintKey = verifyPrimary ? "updatesCtaHintPrimary" : "updatesCtaHintGhost";
            // The hint is centred under the full-width button.
            stack.Children.Add(new TextBlock
            {
                Text = T(hintKey),
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 12,
                Foreground = new SolidColorBrush(Color.FromArgb(170, 150, 200, 215)),
                Margin = new Thickness(0, 8, 0, 0),
                TextAlignment = TextAlignment.Center,
            });

            // The stack holds the button and the hint.
            return stack;
        }

        // Indeterminate progress bar (the only animated element in the panel).
        // The bar slides left-to-right using a TranslateTransform on an 80px segment;
        // while cancelling, the cancel button is disabled.
        private FrameworkElement BuildUpdatesScanningCta(ScanProgress p)
        {
            // Only Cancelling changes the view: the cancel label, a wait cursor and a disabled
            // button.
            bool cancelling = (p.State == ScanState.Cancelling);
            // Status text, bar and cancel button are stacked in that order.
            var wrap = new StackPanel { Margin = new Thickness(0, 0, 0, 18) };

            // An empty message falls back to the generic scanning text.
            wrap.Children.Add(new TextBlock
            {
                Text = string.IsNullOrEmpty(p.Message) ? T("updatesCtaScanning") : p.Message,
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 14,
                Foreground = new SolidColorBrush(Color.FromRgb(0xF0, 0xFC, 0xFF)),
                Margin = new Thickness(0, 0, 0, 10),
                TextWrapping = TextWrapping.Wrap,
            });

            // Track (background) and segment (animated)
            var track = new Border
            {
                Height = 3,
                Background = new SolidColorBrush(Color.FromArgb(32, 0x22, 0xD3, 0xEE)),
                CornerRadius = new CornerRadius(2),
                Margin = new Thickness(0, 0, 0, 14),
                ClipToBounds = true,
            };
            // An 80px segment, left-aligned, so the transform offset is measured from the track's
            // left edge.
            var segment = new Border
            {
                Width = 80,
                Height = 3,
                Background = new SolidColorBrush(Color.FromRgb(0x22, 0xD3, 0xEE)),
                CornerRadius = new CornerRadius(2),
                HorizontalAlignment = HorizontalAlignment.Left,
            };
            // The transform is kept in a local variable so the Loaded and Unloaded handlers can
            // start and stop the same instance.
            var segmentShift = new System.Windows.Media.TranslateTransform();
            segment.RenderTransform = segmentShift;
            // The track's ClipToBounds hides the parts of the segment outside the bar.
            track.Child = segment;
            wrap.Children.Add(track);

            // Animate when the bar is in the visual tree. Start the storyboard on Loaded and
            // stop it on Unloaded so re-rendering the panel doesn't leak animations.
            track.Loaded += (s, e) =>
            {
                // The width is read once when Loaded fires; 380 is used when ActualWidth is still
                // 0. A later resize does not change the animation end point.
                double trackW = track.ActualWidth > 0 ? track.ActualWidth : 380;
                // From -100 to trackW moves the 80px segment from fully left of the track (its
                // right edge at -20) to fully right of it (its left edge at the track's right
                // edge). With the 380 fallback it travels 480px every 1600 ms, eased at both ends
                // and repeated forever.
                var anim = new System.Windows.Media.Animation.DoubleAnimation
                {
                    From = -100,
                    To = trackW,
                    Duration = TimeSpan.FromMilliseconds(1600),
                    RepeatBehavior = System.Windows.Media.Animation.RepeatBehavior.Forever,
                    EasingFunction = new System.Windows.Media.Animation.SineEase { EasingMode = System.Windows.Media.Animation.EasingMode.EaseInOut },
                };
                // BeginAnimation on the X property replaces any animation already running on this
                // transform.
                segmentShift.BeginAnimation(System.Windows.Media.TranslateTransform.XProperty, anim);
            };
            track.Unloaded += (s, e) =>
            {
                // Passing null removes the animation from the property, so a detached bar stops
                // animating.
                segmentShift.BeginAnimation(System.Windows.Media.TranslateTransform.XProperty, null);
            };

            // The button uses an amber scheme to set it apart from the cyan scan buttons.
            var cancelBtn = new Button
            {
                Content = cancelling ? T("updatesCtaCancelling") : T("updatesCtaCancel"),
                Foreground = new SolidColorBrush(Color.FromRgb(0xFB, 0xBF, 0x24)),
                Background = new SolidColorBrush(Color.FromArgb(20, 0xFB, 0xBF, 0x24)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(120, 0xFB, 0xBF, 0x24)),
                BorderThickness = new Thickness(1),
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 14,
                Padding = new Thickness(18, 8, 18, 8),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Cursor = cancelling ? Cursors.Wait : Cursors.Hand,
                IsEnabled = !cancelling,
            };
            // The template colour matches the alpha 120 amber border.
            cancelBtn.Template = CreateRoundedButtonTemplate(Color.FromArgb(120, 0xFB, 0xBF, 0x24));
            // A disabled button raises no Click, so during cancellation this handler cannot fire.
            cancelBtn.Click += (s, e) => CancelUpdatesScan();
            wrap.Children.Add(cancelBtn);

            return wrap;
        }

        /// <summary>
        /// stateColor only tints the banner; the re-verify button below keeps fixed cyan.
        /// </summary>
        private FrameworkElement BuildUpdatesCompleteCta(bool hasUpdates, Color stateColor)
        {
            // The same wrapper spacing as the other call-to-action states.
            var wrap = new StackPanel { Margin = new Thickness(0, 0, 0, 18) };

            // Inline confirmation banner: tinted bg + border matching the state color.
            var confirm = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(28, stateColor.R, stateColor.G, stateColor.B)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(140, stateColor.R, stateColor.G, stateColor.B)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(3),
                Padding = new Thickness(16, 14, 16, 14),
                Margin = new Thickness(0, 0, 0, 12),
            };
            // Only the flag picks the text; the number of updates is not shown here.
            string confirmTxt = hasUpdates ? T("updatesCtaCompleteHasUpdates") : T("updatesCtaCompleteClean");
            confirm.Child = new TextBlock
            {
                Text = confirmTxt,
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 14,
                Foreground = new SolidColorBrush(Color.FromRgb(0xF0, 0xFC, 0xFF)),
                TextWrapping = TextWrapping.Wrap,
            };
            wrap.Children.Add(confirm);

            // Re-verify ghost button so the technician can re-run quickly without scrolling.
            var reBtn = new Button
            {
                Content = T("updatesCtaReverify"),
                Foreground = new SolidColorBrush(Color.FromRgb(0x22, 0xD3, 0xEE)),
                Background = new SolidColorBrush(Color.FromArgb(20, 0x22, 0xD3, 0xEE)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(120, 0x22, 0xD3, 0xEE)),
                BorderThickness = new Thickness(1),
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 14,
                Padding = new Thickness(16, 8, 16, 8),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Cursor = Cursors.Hand,
            };
            // Same template colour as MakeGhostButton, which repeats this button recipe.
            reBtn.Template = CreateRoundedButtonTemplate(Color.FromArgb(120, 0x22, 0xD3, 0xEE));
            // Re-running goes through the same StartUpdatesScan entry point as the idle button.
            reBtn.Click += (s, e) => StartUpdatesScan();
            wrap.Children.Add(reBtn);

            return wrap;
        }

        /// <summary>
        /// The banner is always amber, whatever the panel's state colour.
        /// </summary>
        private FrameworkElement BuildUpdatesFailedCta(string errorMessage)
        {
            var wrap = new StackPanel { Margin = new Thickness(0, 0, 0, 18) };

            // Same alpha 28 fill and 140 border as the completion banner, but in fixed amber.
            var errBanner = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(28, 0xFB, 0xBF, 0x24)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(140, 0xFB, 0xBF, 0x24)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(3),
                Padding = new Thickness(16, 14, 16, 14),
                Margin = new Thickness(0, 0, 0, 12),
            };
            // An empty or null message falls back to the generic failure text.
            errBanner.Child = new TextBlock
            {
                Text = string.IsNullOrEmpty(errorMessage) ? T("updatesCtaFailed") : errorMessage,
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 14,
                Foreground = new SolidColorBrush(Color.FromRgb(0xF0, 0xFC, 0xFF)),
                TextWrapping = TextWrapping.Wrap,
            };
            wrap.Children.Add(errBanner);

            // Two-button row: retry + open Windows Update settings (escape hatch).
            var row = new Grid();
            // Two equal star columns with a fixed 8px column between them, so the buttons split
            // the width evenly around the gap.
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // The lambda wraps StartUpdatesScan as the Action MakeGhostButton expects.
            var retryBtn = MakeGhostButton(T("updatesCtaRetry"), () => StartUpdatesScan());
            Grid.SetColumn(retryBtn, 0);
            row.Children.Add(retryBtn);

            // Column 2 skips the 8px spacer column.
            var settingsBtn = MakeGhostButton(T("updatesCtaOpenSettings"), () => OpenWindowsUpdateSettings());
            Grid.SetColumn(settingsBtn, 2);
            row.Children.Add(settingsBtn);

            // The banner sits above the button row.
            wrap.Children.Add(row);
            return wrap;
        }

        // Banner for a Windows Update that can't be used here. Under WSUS (or when the scan says
        // WU is unusable) it only informs; a stopped service gets the settings escape hatch.
        private FrameworkElement BuildUpdatesUnavailableCta(string text, bool isWsus)
        {
            // Blue marks an informational banner and amber a stopped service. The same flag also
            // decides the margin and the button below.
            Color tint = isWsus ? Color.FromRgb(0x60, 0xA5, 0xFA) : Color.FromRgb(0xFB, 0xBF, 0x24);
            var wrap = new StackPanel { Margin = new Thickness(0, 0, 0, 18) };
            // When isWsus is true the bottom margin is 0, since nothing follows the banner.
            // Otherwise 12px separates it from the settings button.
            wrap.Children.Add(new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(28, tint.R, tint.G, tint.B)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(140, tint.R, tint.G, tint.B)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(3),
                Padding = new Thickness(16, 14, 16, 14),
                Margin = new Thickness(0, 0, 0, isWsus ? 0 : 12),
                Child = new TextBlock
                {
                    Text = text,
                    FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                    FontSize = 14,
                    LineHeight = 20,
                    Foreground = new SolidColorBrush(Color.FromRgb(0xF0, 0xFC, 0xFF)),
                    TextWrapping = TextWrapping.Wrap,
                },
            });
            // Only the non-WSUS case gets the settings button. NotAvailable scans also pass true
            // and so get none.
            if (!isWsus)
                wrap.Children.Add(MakeGhostButton(T("updatesCtaOpenSettings"), OpenWindowsUpdateSettings));
            return wrap;
        }

        // Cyan outline button of the updates panel (same recipe as the re-verify button).
        private Button MakeGhostButton(string label, Action action)
        {
            // Every instance uses identical styling; only the label and the click action vary.
            var btn = new Button
            {
                Content = label,
                Foreground = new SolidColorBrush(Color.FromRgb(0x22, 0xD3, 0xEE)),
                Background = new SolidColorBrush(Color.FromArgb(20, 0x22, 0xD3, 0xEE)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(120, 0x22, 0xD3, 0xEE)),
                BorderThickness = new Thickness(1),
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 14,
                Padding = new Thickness(16, 8, 16, 8),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Cursor = Cursors.Hand,
            };
            // The rounded template gets the same alpha 120 cyan as BorderBrush.
            btn.Template = CreateRoundedButtonTemplate(Color.FromArgb(120, 0x22, 0xD3, 0xEE));
            // The handler ignores sender and arguments and just invokes the given action.
            btn.Click += (s, e) => action();
            return btn;
        }

        // Same ms-settings page as the Windows Update action command of the scan results.
        private void OpenWindowsUpdateSettings() => LaunchActionCommand("ms-settings:windowsupdate");
    }
}
