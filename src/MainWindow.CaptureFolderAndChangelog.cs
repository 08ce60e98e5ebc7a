/*
 * Stores and shows the screenshot folder choice and the post-update changelog, and builds the
 * Simple view block of advice for flagged modules. The capture folder and a "noticed" flag live
 * under a per-user registry key: LoadCaptureDir and SaveCaptureDir keep _customCaptureDir in step
 * with it, and ShowCaptureFolderNotice sets the flag before it may open the folder picker.
 * Changelog state also goes through the registry: CheckPostUpdate compares the stored last-seen
 * version with the current one and sets _changelogHintPending, TryShowChangelogHint or the pill
 * click opens the overlay, and ShowChangelogOverlay records the current version as seen. The
 * changelog cards, the hint bubble and the advice rows are built in code. Registry and dialog
 * errors are caught and ignored, so these features fall back to defaults instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using DiagHubv2.Services;

namespace DiagHubv2
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Shows the capture guide overlay and brings its card in with a fade plus a slight zoom
        /// from 96% to full size.
        /// </summary>
        private void RevealCaptureGuideCard()
        {
            // The overlay must be visible before the animations start, or the card would animate
            // while hidden.
            _captureGuideOverlay.Visibility = Visibility.Visible;
            // Sets the starting opacity before the animation begins, so the card does not flash at
            // full opacity for a frame.
            _captureGuideCard.Opacity = 0;
            // A new ScaleTransform is made on each call and replaces the old RenderTransform, so a
            // second reveal starts from 0.96 again and does not build on the earlier scale.
            var scale = new ScaleTransform(0.96, 0.96);
            // A centred origin makes the card grow outward from its middle instead of from its
            // top-left corner.
            _captureGuideCard.RenderTransformOrigin = new Point(0.5, 0.5);
            _captureGuideCard.RenderTransform = scale;
            _captureGuideCard.BeginAnimation(OpacityProperty, new DoubleAnimation
            {
                From = 0,
                To = 1,
                Duration = TimeSpan.FromMilliseconds(240),
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
            });
            // The zoom runs 60 ms longer than the 240 ms fade, so the card is fully opaque shortly
            // before it reaches full size.
            var zoom = new DoubleAnimation
            {
                From = 0.96,
                To = 1.0,
                Duration = TimeSpan.FromMilliseconds(300),
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
            };
            // One animation object drives both axes, so X and Y scale in lockstep and the card
            // keeps its proportions throughout.
            scale.BeginAnimation(ScaleTransform.ScaleXProperty, zoom);
            scale.BeginAnimation(ScaleTransform.ScaleYProperty, zoom);
        }

        /// <summary>
        /// Reads the saved capture folder from the per-user registry key into _customCaptureDir. A
        /// missing key, a missing or non-string value, or a blank string leaves the field as it
        /// was.
        /// </summary>
        private void LoadCaptureDir()
        {
            // Registry access errors are ignored, so startup continues with whatever folder the
            // field already held.
            try
            {
                using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(CaptureRegistryKey))
                {
                    // The null-conditional covers a key that does not exist yet (OpenSubKey
                    // returns null), and the "as string" cast gives null for a value of another
                    // type.
                    var v = key?.GetValue(CaptureDirValueName) as string;
                    if (!string.IsNullOrWhiteSpace(v)) _customCaptureDir = v;
                }
            }
            catch { }
        }

        /// <summary>
        /// Sets the capture folder for the running session and saves it to the registry for later
        /// runs.
        /// </summary>
        private void SaveCaptureDir(string path)
        {
            // The field is set before the registry write, so a failed write still leaves the new
            // folder in use until the app closes.
            _customCaptureDir = path; // applies immediately, no restart needed
            // A failed write is ignored. The choice then lasts only for this session, and the next
            // LoadCaptureDir reads the old value back.
            try
            {
                // CreateSubKey opens the key, or creates it on first use, with write access.
                using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(CaptureRegistryKey))
                    key?.SetValue(CaptureDirValueName, path, Microsoft.Win32.RegistryValueKind.String);
            }
            catch { }
        }

        // "Already noticed" flag for the 1st-run banner

        private bool CaptureDirNoticed()
        {
            // The banner counts as noticed when the flag value exists, whatever its data. Any
            // registry error returns false, so the banner would show again and not stay silent.
            try
            {
                // A key that is missing returns null from OpenSubKey, and the null-conditional
                // turns that into false.
                using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(CaptureRegistryKey))
                    return key?.GetValue(CaptureNoticedName) != null;
            }
            catch { return false; }
        }

        /// <summary>
        /// Writes the noticed flag as DWORD 1. CaptureDirNoticed checks only that the value exists,
        /// so the number itself is never read.
        /// </summary>
        private void MarkCaptureDirNoticed()
        {
            // A failed write is ignored, which means the folder notice can appear again on a later
            // run.
            try
            {
                using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(CaptureRegistryKey))
                    key?.SetValue(CaptureNoticedName, 1, Microsoft.Win32.RegistryValueKind.DWord);
            }
            catch { }
        }

        /// <summary>
        /// Explains where screenshots go and offers to change the folder. The flag is set whichever
        /// button is chosen.
        /// </summary>
        private void ShowCaptureFolderNotice()
        {
            // Only "fr" gets French text. Any other _lang value falls back to English.
            var fr = _lang == "fr";
            // Resolves the folder now so the dialog shows the exact path the next capture will
            // use.
            var folder = CapturesFolder();
            var title = fr ? "Ou sont rangees tes captures" : "Where your screenshots are saved";
            var body = fr
                ? $"Chaque capture (F12 ou Imp.ecr) est enregistree dans ce dossier, et copiee dans le presse-papier :\n\n{folder}\n\nTu peux garder ce dossier, ou en choisir un autre (par exemple sur un autre disque)."
                : $"Every screenshot (F12 or Print Screen) is saved in this folder and copied to the clipboard:\n\n{folder}\n\nYou can keep this folder, or pick another one (for example on another drive).";
            // The first label is the change action. A true result leads to the folder picker
            // below.
            bool change = ShowConfirmDialog(title, body, fr ? "Changer le dossier" : "Change folder",
                                            fr ? "C'est note" : "Got it");
            // The flag is set before the picker opens, so cancelling the picker still counts as
            // having seen the notice.
            MarkCaptureDirNoticed();
            if (change) PromptChangeCaptureFolder();
        }

        /// <summary>
        /// Lets the user choose a new capture folder with the Windows Forms folder browser, opened
        /// at the current folder. The choice is saved only on OK with a non-blank path.
        /// </summary>
        private void PromptChangeCaptureFolder()
        {
            var fr = _lang == "fr";
            // The outer catch drops any error from building or showing the dialog, so a failure
            // leaves the old folder in place and shows no message.
            try
            {
                using (var dlg = new System.Windows.Forms.FolderBrowserDialog
                {
                    Description = fr ? "Choisis le dossier ou DiagHub enregistre tes captures" : "Choose where DiagHub saves your screenshots",
                    ShowNewFolderButton = true
                })
                {
                    // Pre-selecting the current folder may fail, for example if resolving it
                    // throws. The dialog then opens at its default location.
                    try { dlg.SelectedPath = CapturesFolder(); } catch { }
                    // Wraps this WPF window's native handle so the Windows Forms dialog can take
                    // it as its owner.
                    var owner = new WpfWin32Window(new System.Windows.Interop.WindowInteropHelper(this).Handle);
                    // Cancel, or an empty or blank selection, changes nothing and shows no
                    // confirmation.
                    if (dlg.ShowDialog(owner) == System.Windows.Forms.DialogResult.OK
                        && !string.IsNullOrWhiteSpace(dlg.SelectedPath))
                    {
                        // Saving first means the confirmation below reports a folder that is
                        // already in use.
                        SaveCaptureDir(dlg.SelectedPath);
                        ShowInfoDialog(fr ? "Dossier mis a jour" : "Folder updated",
                                       (fr ? "Tes prochaines captures iront dans :\n\n" : "Your next screenshots will go to:\n\n") + dlg.SelectedPath,
                                       "OK");
                    }
                }
            }
            catch { }
        }

        // Post-update "What's new" hint

        private static string GetLastSeenVersion()
        {
            // Returns the last version whose changelog was shown, or null when the key or value is
            // missing, not a string, or cannot be read.
            try
            {
                // A missing key yields null through the null-conditional, which CheckPostUpdate
                // treats as a first launch.
                using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(ChangelogRegistryKey))
                    return key?.GetValue(ChangelogRegistryName) as string;
            }
            catch { return null; }
        }

        /// <summary>
        /// Records a version as seen. A null version is stored as an empty string.
        /// </summary>
        private static void SetLastSeenVersion(string version)
        {
            // Registry errors are ignored. The stored version then stays as it was, so the hint
            // may return on the next launch.
            try
            {
                // An empty stored value counts as "never seen" in CheckPostUpdate. If
                // CurrentVersion were null, each launch would be treated as a first launch.
                using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(ChangelogRegistryKey))
                    key?.SetValue(ChangelogRegistryName, version ?? "");
            }
            catch { }
        }

        /// <summary>Called at startup — detects if the app was updated since the last run.</summary>
        internal void CheckPostUpdate()
        {
            // The last-seen version changes only here on a first launch and in
            // ShowChangelogOverlay. If the user never opens the changelog, the same comparison
            // runs again on the next launch and the hint stays pending.
            var current = ChangelogService.CurrentVersion;
            var lastSeen = GetLastSeenVersion();

            // First launch ever: just record the version, no hint
            if (string.IsNullOrEmpty(lastSeen))
            {
                // Records the running version so that only later updates trigger the hint.
                SetLastSeenVersion(current);
                _changelogHintPending = false;
                return;
            }

            // If a changelog entry exists for versions strictly after lastSeen, show the hint
            if (ChangelogService.HasNewVersionSince(lastSeen))
            {
                // The flag is only set to true here. When nothing is newer, the field keeps its
                // earlier value.
                _changelogHintPending = true;
            }
        }

        /// <summary>Called when the tutorial closes (or at startup if it's skipped).</summary>
        internal void TryShowChangelogPill()
        {
            // Clearing the flag first makes the method run once: a second call after it has fired
            // returns at once.
            if (!_changelogHintPending) return;
            _changelogHintPending = false;
            // The null check allows this to run before the named pill element exists.
            if (BtnChangelogPill != null)
                BtnChangelogPill.Visibility = Visibility.Collapsed;
            // Hides the pill and opens the full overlay. The overlay also saves the current
            // version as seen.
            ShowChangelogOverlay();
        }

        /// <summary>
        /// Opens the changelog on demand. It also clears any pending hint so it will not pop up
        /// again later.
        /// </summary>
        private void BtnChangelogPill_Click(object sender, RoutedEventArgs e)
        {
            _changelogHintPending = false;
            BtnChangelogPill.Visibility = Visibility.Collapsed;
            ShowChangelogOverlay();
        }

        /// <summary>Show the "What's new" button and hint after tutorial is closed, if pending.</summary>
        internal void TryShowChangelogHint()
        {
            // Don't show hint if tutorial is present
            if (TutorialOverlay != null && TutorialOverlay.Visibility == Visibility.Visible)
                return;
            // Runs only when the tutorial overlay is missing or not visible. Otherwise the caller
            // must call again once the tutorial closes.
            TryShowChangelogPill();
        }

        /// <summary>Show a magical animated hint pointing to the "What's new" button.</summary>
        private void ShowChangelogHint()
        {
            // Position hint based on the actual location of the "More" button in the header
            Point btnPos;
            // The button's top-left corner, converted to RootGrid coordinates, is the anchor for
            // both the card and the arrow.
            try
            {
                // TransformToAncestor throws when BtnMore is not in RootGrid's visual tree, for
                // example before layout, which leads to the fallback below.
                var btnInRoot = BtnMore.TransformToAncestor(RootGrid).Transform(new Point(0, 0));
                btnPos = btnInRoot;
            }
            catch
            {
                // Fallback anchor near the top-right corner: with a 1200-wide grid the anchor is
                // (1120, 30).
                btnPos = new Point(RootGrid.ActualWidth - 80, 30);
            }

            // Clearing first stops a repeated call from stacking a second card and arrow on top of
            // the first.
            ChangelogHintCanvas.Children.Clear();
            ChangelogHintCanvas.Visibility = Visibility.Visible;
            // The canvas ignores hit testing, so clicks pass through the hint to the controls
            // under it.
            ChangelogHintCanvas.IsHitTestVisible = false;

            // Card
            var card = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(0x07, 0x0E, 0x16)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(0x22, 0xD3, 0xEE)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(16, 12, 16, 12),
                Effect = new System.Windows.Media.Effects.DropShadowEffect
                {
                    Color = Color.FromRgb(0x22, 0xD3, 0xEE),
                    BlurRadius = 24,
                    ShadowDepth = 0,
                    Opacity = 0.5
                }
            };
            // Two lines of text: the bubble title on top, then the action hint in a smaller font.
            var sp = new StackPanel();
            sp.Children.Add(new TextBlock
            {
                Text = "✨  " + T("changelogHintBubble"),
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 14,
                FontWeight = FontWeights.SemiBold,
                Foreground = new SolidColorBrush(Color.FromRgb(0xF0, 0xFC, 0xFF)),
                Margin = new Thickness(0, 0, 0, 4)
            });
            sp.Children.Add(new TextBlock
            {
                Text = T("changelogHintAction"),
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 11,
                Foreground = new SolidColorBrush(Color.FromArgb(0xB4, 0x22, 0xD3, 0xEE))
            });
            // The card is measured before it is placed, so its width can be used to right-align
            // it.
            card.Child = sp;

            // Measure to compute position
            card.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            // Measuring with unlimited space gives the card's natural width, which sets its left
            // edge.
            double cardW = card.DesiredSize.Width;

            // Position the card below the button
            double cardLeft = btnPos.X - cardW + 50; // align right edge of card with right edge of button region
            // Example: with the anchor at (900, 10) and a card 200 wide, the card is placed at
            // left 750, top 60, so its right edge is at 950, 50 px right of the anchor.
            double cardTop = btnPos.Y + 50;

            // Canvas attached properties position the child. They take effect only because the
            // parent is a Canvas.
            Canvas.SetLeft(card, cardLeft);
            Canvas.SetTop(card, cardTop);
            ChangelogHintCanvas.Children.Add(card);

            // Arrow triangle pointing up at the button
            var arrow = new Polygon
            {
                Points = new PointCollection
                {
                    new Point(0, 8),
                    new Point(8, 0),
                    new Point(16, 8)
                },
                Fill = new SolidColorBrush(Color.FromRgb(0x07, 0x0E, 0x16)),
                Stroke = new SolidColorBrush(Color.FromRgb(0x22, 0xD3, 0xEE)),
                StrokeThickness = 1
            };
            // The 16-wide triangle spans anchor X+6 to X+22, with its tip at X+14.
            Canvas.SetLeft(arrow, btnPos.X + 6);
            // The triangle is 8 tall, so top Y+42 puts its base at Y+50, exactly on the card's top
            // edge. Its fill matches the card, so it looks like part of the bubble.
            Canvas.SetTop(arrow, btnPos.Y + 42);
            ChangelogHintCanvas.Children.Add(arrow);

            // Fade in
            ChangelogHintCanvas.Opacity = 0;
            // The canvas opacity is set to 0 above, so the fade-in starts with nothing drawn.
            ChangelogHintCanvas.BeginAnimation(OpacityProperty,
                new DoubleAnimation(0, 1, new Duration(TimeSpan.FromMilliseconds(400)))
                {
                    EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
                });

            // Pulse on arrow
            var pulse = new DoubleAnimation(1.0, 0.7, new Duration(TimeSpan.FromMilliseconds(1200)))
            {
                // The arrow pulses from 1.0 to 0.7 and back about every 2.4 s, and keeps going
                // until the canvas is cleared.
                AutoReverse = true,
                RepeatBehavior = RepeatBehavior.Forever,
                EasingFunction = new SineEase { EasingMode = EasingMode.EaseInOut }
            };
            arrow.BeginAnimation(OpacityProperty, pulse);

            // Auto-dismiss after 12 seconds
            var dismissTimer = new System.Windows.Threading.DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(12)
            };
            // The handler stops its own timer, so it fires only once. Hiding does nothing if the
            // hint was already dismissed.
            dismissTimer.Tick += (s, e) =>
            {
                dismissTimer.Stop();
                HideChangelogHint();
            };
            // The timer runs on the UI dispatcher, so the Tick handler can touch the canvas
            // directly.
            dismissTimer.Start();
        }

        /// <summary>
        /// Fades out the hint and then removes its card and arrow. If the hint is not visible, it
        /// returns at once, so a repeated call does nothing.
        /// </summary>
        internal void HideChangelogHint()
        {
            // Returning early also stops the 12-second timer from fading a canvas that is already
            // collapsed.
            if (ChangelogHintCanvas.Visibility != Visibility.Visible) return;
            var fade = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromMilliseconds(300)));
            // The canvas is collapsed and cleared only after the fade ends, so the hint does not
            // vanish in the middle of the fade.
            fade.Completed += (s, e) =>
            {
                ChangelogHintCanvas.Visibility = Visibility.Collapsed;
                ChangelogHintCanvas.Children.Clear();
            };
            // This replaces the fade-in, or any earlier fade, on the canvas opacity.
            ChangelogHintCanvas.BeginAnimation(OpacityProperty, fade);
        }

        /// <summary>
        /// Opens the "What's new" overlay with freshly built content and records the current
        /// version as seen, which ends the hint until the next update.
        /// </summary>
        internal void ShowChangelogOverlay()
        {
            // Closes any hint bubble still open, so it does not stay over the overlay.
            HideChangelogHint();

            // Headings are set on each open, so a language change between openings shows in the
            // overlay.
            ChangelogHeaderTitle.Text = T("changelogTitle");
            ChangelogSubtitle.Text = T("changelogSubtitle");

            // The content is rebuilt on every open and not cached.
            BuildChangelogContent();

            ChangelogOverlay.Visibility = Visibility.Visible;
            // Starts transparent so the 220 ms fade-in does not flash the old content at full
            // opacity.
            ChangelogOverlay.Opacity = 0;
            ChangelogOverlay.BeginAnimation(OpacityProperty,
                new DoubleAnimation(0, 1, new Duration(TimeSpan.FromMilliseconds(220))));

            // Mark as seen
            SetLastSeenVersion(ChangelogService.CurrentVersion);
        }

        /// <summary>
        /// Fades the overlay out over 200 ms and collapses it when the fade ends. Until then it
        /// stays visible and can still take clicks.
        /// </summary>
        internal void HideChangelogOverlay()
        {
            var fade = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromMilliseconds(200)));
            fade.Completed += (s, e) =>
            {
                ChangelogOverlay.Visibility = Visibility.Collapsed;
            };
            ChangelogOverlay.BeginAnimation(OpacityProperty, fade);
        }

        private void BtnCloseChangelog_Click(object sender, RoutedEventArgs e)
        {
            HideChangelogOverlay();
        }

        /// <summary>
        /// Fills ChangelogContent with one card per entry, in the order GetAll returns them. A null
        /// or empty list shows a single "no version" line.
        /// </summary>
        private void BuildChangelogContent()
        {
            // Clearing first stops repeated openings from adding duplicate cards.
            ChangelogContent.Children.Clear();

            var entries = ChangelogService.GetAll();
            if (entries == null || entries.Count == 0)
            {
                ChangelogContent.Children.Add(new TextBlock
                {
                    Text = _lang == "fr" ? "Aucune version recensée." : "No version listed.",
                    FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                    FontSize = 13,
                    Foreground = new SolidColorBrush(Color.FromArgb(0xA0, 0xC5, 0xF2, 0xFB))
                });
                return;
            }

            // The current version is compared by exact string equality, so the CURRENT badge
            // appears only on an entry whose Version text matches it exactly.
            var currentVer = ChangelogService.CurrentVersion;
            // Only the first card gets no top margin. Each later card gets a 12 px gap above it.
            bool first = true;
            foreach (var entry in entries)
            {
                bool isCurrent = entry.Version == currentVer;
                var card = BuildVersionCard(entry, isCurrent, first);
                ChangelogContent.Children.Add(card);
                first = false;
            }
        }

        /// <summary>
        /// Builds one version card: a header with the version, date and, for the current version, a
        /// badge, then the Highlights and Details sections. Each section appears only when its
        /// array is non-null and non-empty.
        /// </summary>
        private FrameworkElement BuildVersionCard(ChangelogService.VersionEntry entry, bool isCurrent, bool isFirst)
        {
            // The current version gets a stronger tint and border than older entries.
            var card = new Border
            {
                Background = new SolidColorBrush(isCurrent
                    ? Color.FromArgb(0x14, 0x22, 0xD3, 0xEE)
                    : Color.FromArgb(0x0F, 0x96, 0xC8, 0xD7)),
                BorderBrush = new SolidColorBrush(isCurrent
                    ? Color.FromArgb(0x78, 0x22, 0xD3, 0xEE)
                    : Color.FromArgb(0x3C, 0x96, 0xC8, 0xD7)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(16, 14, 16, 14),
                Margin = new Thickness(0, isFirst ? 0 : 12, 0, 0)
            };

            var stack = new StackPanel();

            // Header row: version + date + badge
            var header = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 10) };
            // The localized template receives the version as its single format argument.
            header.Children.Add(new TextBlock
            {
                Text = string.Format(T("changelogVersionLabel"), entry.Version),
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 14,
                FontWeight = FontWeights.SemiBold,
                Foreground = new SolidColorBrush(isCurrent
                    ? Color.FromRgb(0x22, 0xD3, 0xEE) : Color.FromRgb(0xC5, 0xF2, 0xFB)),
                VerticalAlignment = VerticalAlignment.Center
            });
            header.Children.Add(new TextBlock
            {
                Text = "  ·  " + entry.Date,
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 11,
                Foreground = new SolidColorBrush(Color.FromArgb(0xA0, 0x96, 0xC8, 0xD7)),
                VerticalAlignment = VerticalAlignment.Center
            });
            // The badge is added only when isCurrent is true, so it sits after the date on one
            // entry at most, unless several entries share the current version string.
            if (isCurrent)
            {
                var badge = new Border
                {
                    Background = new SolidColorBrush(Color.FromArgb(0x3C, 0x22, 0xD3, 0xEE)),
                    BorderBrush = new SolidColorBrush(Color.FromRgb(0x22, 0xD3, 0xEE)),
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(2),
                    Padding = new Thickness(7, 2, 7, 2),
                    Margin = new Thickness(10, 0, 0, 0),
                    VerticalAlignment = VerticalAlignment.Center
                };
                badge.Child = new TextBlock
                {
                    Text = _lang == "fr" ? "ACTUELLE" : "CURRENT",
                    FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                    FontSize = 9,
                    FontWeight = FontWeights.Medium,
                    Foreground = new SolidColorBrush(Color.FromRgb(0x22, 0xD3, 0xEE))
                };
                header.Children.Add(badge);
            }
            stack.Children.Add(header);

            // Highlights
            if (entry.Highlights != null && entry.Highlights.Length > 0)
            {
                // Section labels are upper-cased here, so the translated strings can stay in
                // normal case.
                stack.Children.Add(new TextBlock
                {
                    Text = T("changelogHighlightsLabel").ToUpperInvariant(),
                    FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                    FontSize = 10,
                    FontWeight = FontWeights.Medium,
                    Foreground = new SolidColorBrush(Color.FromArgb(0xB4, 0x96, 0xC8, 0xD7)),
                    Margin = new Thickness(0, 0, 0, 6)
                });
                foreach (var hl in entry.Highlights)
                {
                    // Highlights use accent bullets with brighter text. Details below use muted
                    // bullets.
                    stack.Children.Add(BuildChangelogBullet(hl, accent: true));
                }
            }

            // Details
            if (entry.Details != null && entry.Details.Length > 0)
            {
                // The 10 px top margin separates Details from the Highlights above. It also
                // applies when there are no Highlights.
                stack.Children.Add(new TextBlock
                {
                    Text = T("changelogDetailsLabel").ToUpperInvariant(),
                    FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                    FontSize = 10,
                    FontWeight = FontWeights.Medium,
                    Foreground = new SolidColorBrush(Color.FromArgb(0x8C, 0x96, 0xC8, 0xD7)),
                    Margin = new Thickness(0, 10, 0, 6)
                });
                foreach (var d in entry.Details)
                {
                    stack.Children.Add(BuildChangelogBullet(d, accent: false));
                }
            }

            card.Child = stack;
            return card;
        }

        /// <summary>
        /// Builds a bullet line: a dot in an Auto column and the text in a Star column, so long
        /// text wraps in the remaining width and stays clear of the dot.
        /// </summary>
        private FrameworkElement BuildChangelogBullet(string text, bool accent)
        {
            var grid = new Grid { Margin = new Thickness(0, 0, 0, 4) };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // A 5 px dot with an 8 px top margin has its centre at 10.5 px, close to the middle of
            // the first 20 px text line.
            var dot = new Ellipse
            {
                Width = 5,
                Height = 5,
                Fill = new SolidColorBrush(accent
                    ? Color.FromRgb(0x22, 0xD3, 0xEE)
                    : Color.FromArgb(0xA0, 0x96, 0xC8, 0xD7)),
                Margin = new Thickness(2, 8, 10, 0),
                VerticalAlignment = VerticalAlignment.Top
            };
            Grid.SetColumn(dot, 0);
            grid.Children.Add(dot);
            var txt = new TextBlock
            {
                Text = text,
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 13,
                LineHeight = 20,
                Foreground = new SolidColorBrush(accent
                    ? Color.FromRgb(0xF0, 0xFC, 0xFF)
                    : Color.FromArgb(0xC8, 0xC5, 0xF2, 0xFB)),
                TextWrapping = TextWrapping.Wrap
            };
            Grid.SetColumn(txt, 1);
            grid.Children.Add(txt);
            return grid;
        }

        /// <summary>
        /// Shows or hides the Simple view advice block. It appears only when a finished scan has at
        /// least one module in a warning or critical state.
        /// </summary>
        internal void UpdateComprendreBlock()
        {
            // Returns quietly if the element has not been created yet.
            if (ComprendreBlock == null) return;
            // The block belongs to Simple view only, and to a finished analysis
            if (_viewMode != "simple" || !_scanComplete)
            {
                // The rows are also cleared, so stale advice does not come back when the block is
                // shown again.
                ComprendreBlock.Visibility = Visibility.Collapsed;
                ComprendreBlock.Children.Clear();
                return;
            }

            // Flagged courses (warning or critical).
            var flagged = _comprendreOrder
                .Where(k => _moduleData.TryGetValue(k, out var md) && (md.State == "crit" || md.State == "warn"))
                .ToList();

            // With nothing flagged the block is collapsed and not left empty on screen.
            if (flagged.Count == 0)
            {
                ComprendreBlock.Visibility = Visibility.Collapsed;
                ComprendreBlock.Children.Clear();
                return;
            }

            // The block is built before it is made visible, so it never appears with old rows.
            BuildComprendreBlock(flagged);
            ComprendreBlock.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Clears and rebuilds the block: a heading, then one row per flagged key in the given
        /// order.
        /// </summary>
        private void BuildComprendreBlock(List<string> flagged)
        {
            bool fr = _lang == "fr";

            ComprendreBlock.Children.Clear();

            // Heading — how to read this block
            ComprendreBlock.Children.Add(new TextBlock
            {
                Text = fr ? "À COMPRENDRE · CE QUE TU PEUX FAIRE" : "TO UNDERSTAND · WHAT YOU CAN DO",
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 10,
                FontWeight = FontWeights.Medium,
                Foreground = new SolidColorBrush(Color.FromArgb(0x96, 0x22, 0xD3, 0xEE)),
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(2, 0, 0, 10)
            });

            foreach (var key in flagged)
                ComprendreBlock.Children.Add(BuildComprendreRow(key, fr));
        }

        // One flagged course: its name, the headline advice as a real action, and a "Learn more"
        // link opening this course's Glossary term.
        private UIElement BuildComprendreRow(string key, bool fr)
        {
            // md can be null if the key has no module data. Severity then defaults to "warn", and
            // the advice line is left out.
            _moduleData.TryGetValue(key, out var md);
            // The severity colour drives both the dot and the row border.
            Color sev = GetSeverityColorForState(md?.State ?? "warn");

            // The border reuses the severity colour's RGB with its own fixed alpha, so it is a
            // faint tint of the dot colour.
            var row = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(0x0A, 0x12, 0x1C)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(0x38, sev.R, sev.G, sev.B)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(14, 11, 14, 12),
                Margin = new Thickness(0, 0, 0, 8)
            };
            var col = new StackPanel();

            // Course name, with a severity dot + the same color on its border
            var titleRow = new StackPanel { Orientation = Orientation.Horizontal };
            titleRow.Children.Add(new Ellipse
            {
                Width = 8,
                Height = 8,
                Fill = new SolidColorBrush(sev),
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 10, 0)
            });
            // The module's display name comes from the "mod_" + key translation entry.
            titleRow.Children.Add(new TextBlock
            {
                Text = T("mod_" + key),
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 14,
                FontWeight = FontWeights.SemiBold,
                Foreground = new SolidColorBrush(Color.FromRgb(0xF0, 0xFC, 0xFF)),
                VerticalAlignment = VerticalAlignment.Center
            });
            col.Children.Add(titleRow);

            // Headline advice = the first actionable piece of advice for this module
            string headline = null;
            if (md != null)
            {
                var advice = BuildActionableAdvice(key, md);
                if (advice != null && advice.Count > 0)
                    headline = advice[0];
            }
            if (!string.IsNullOrWhiteSpace(headline))
            {
                // The 18 px left margin matches the 8 px dot plus its 10 px right margin, so the
                // advice lines up under the title text.
                var advice = new TextBlock
                {
                    FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                    FontSize = 13,
                    LineHeight = 19,
                    Foreground = new SolidColorBrush(Color.FromArgb(0xCC, 0xB4, 0xD7, 0xE1)),
                    TextWrapping = TextWrapping.Wrap,
                    Margin = new Thickness(18, 5, 0, 0)
                };
                // SetJargonInlines fills the text through inlines instead of the Text property,
                // for the headline text.
                SetJargonInlines(advice, headline);
                col.Children.Add(advice);
            }

            // "Learn more" → this course's Glossary term. Not every module has
            // dedicated terms so the link is conditional.
            if (_moduleCareTerm.TryGetValue(key, out var term))
            {
                var link = new TextBlock
                {
                    Text = fr ? "En savoir plus  →" : "Learn more  →",
                    FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                    FontSize = 11,
                    FontWeight = FontWeights.Medium,
                    Foreground = new SolidColorBrush(Color.FromRgb(0x22, 0xD3, 0xEE)),
                    Cursor = System.Windows.Input.Cursors.Hand,
                    Margin = new Thickness(18, 9, 0, 0)
                };
                // The action fires on mouse-up, not mouse-down, which follows normal link
                // behaviour.
                link.MouseLeftButtonUp += (s, e) => ShowGlossaryPage(term);
                // Hover swaps in a lighter brush, and MouseLeave restores the normal one, giving
                // the link feedback without a style.
                link.MouseEnter += (s, e) => link.Foreground = new SolidColorBrush(Color.FromRgb(0x78, 0xE6, 0xF5));
                link.MouseLeave += (s, e) => link.Foreground = new SolidColorBrush(Color.FromRgb(0x22, 0xD3, 0xEE));
                col.Children.Add(link);
            }

            row.Child = col;
            return row;
        }
    }
}
