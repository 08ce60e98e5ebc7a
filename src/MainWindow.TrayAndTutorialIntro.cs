/*
 * Runs the window's background-monitoring mode and its first-launch tutorial intro.
 * EnterBackgroundMonitor creates a notification-area icon with an Open/Quit menu, starts a
 * TrayMonitorService and hides the window. Snapshots from the service's StateChanged event come
 * back through OnTrayStateChanged, which redraws the status dot with CreateDotIcon, rewrites the
 * tooltip and shows a balloon for each worsened category. DisposeTray tears this down and is
 * hooked to Application.Exit. The tutorial half keeps a per-account seen flag in both the registry
 * and a file, and builds a full-screen intro around the animated pulse logo. Its start button
 * hands over to the welcome bubble, whose button starts the first analysis.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Security.Cryptography;
using Microsoft.Win32;
using DiagHubv2.Models;
using DiagHubv2.Services;

namespace DiagHubv2
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Renders a 16×16 colored dot (green / amber / red) to a System.Drawing.Icon
        /// suitable for setting as NotifyIcon.Icon. Caller owns the icon and is
        /// responsible for Dispose().
        /// </summary>
        private System.Drawing.Icon CreateDotIcon(TrayMonitorService.Level level)
        {
            // Crit maps to red and Warn to amber. Every other level, including Ok, falls through
            // to green, so an unrecognised level still produces a valid icon.
            var color = level == TrayMonitorService.Level.Crit
                ? System.Drawing.Color.FromArgb(0xE5, 0x3E, 0x3E)   // #E53E3E
                : level == TrayMonitorService.Level.Warn
                    ? System.Drawing.Color.FromArgb(0xF5, 0xA6, 0x23) // #F5A623
                    : System.Drawing.Color.FromArgb(0x35, 0xC7, 0x59); // #35C759

            // The bitmap only lives for the duration of this method. The returned icon is built
            // from a clone, so disposing the bitmap here does not affect it.
            using var bitmap = new System.Drawing.Bitmap(16, 16);
            using (var g = System.Drawing.Graphics.FromImage(bitmap))
            {
                // Anti-aliasing smooths the 12-pixel circle's edge; without it the dot is visibly
                // jagged at 16×16.
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                // Start fully transparent so only the dot shows in the tray, not a square
                // background.
                g.Clear(System.Drawing.Color.Transparent);
                // Subtle dark outline keeps the dot readable on a transparent
                // icon against light or dark Windows taskbar themes.
                using (var brush = new System.Drawing.SolidBrush(color))
                {
                    // A 12×12 ellipse at (2,2) leaves a 2-pixel transparent margin on every side
                    // of the 16×16 bitmap, keeping the dot centred.
                    g.FillEllipse(brush, 2, 2, 12, 12);
                }
                // The outline pen is black at alpha 120 of 255, roughly 47 % opacity, drawn over
                // the exact same ellipse as the fill.
                using var outline = new System.Drawing.Pen(System.Drawing.Color.FromArgb(120, 0, 0, 0));
                g.DrawEllipse(outline, 2, 2, 12, 12);
            }

            // GetHicon allocates an unmanaged icon handle that is not released when the bitmap is
            // disposed. It has to be destroyed explicitly, which the finally block does.
            IntPtr hIcon = bitmap.GetHicon();
            try
            {
                // Clone so GDI handle can be destroyed (otherwise icon GDI handle leaks).
                using var temp = System.Drawing.Icon.FromHandle(hIcon);
                // The clone owns its own copy of the icon data, so it remains valid after the
                // handle below is destroyed and after the temporary wrapper is disposed.
                return (System.Drawing.Icon)temp.Clone();
            }
            finally
            {
                // Runs whether or not cloning succeeded, so the handle from GetHicon is released
                // on every path.
                DestroyIcon(hIcon);
            }
        }

        /// <summary>
        /// Cleanup on real app exit.
        /// Disposes the tray icon and stops the monitor before WPF tears down.
        /// </summary>
        private void OnAppExitDisposeTray(object sender, ExitEventArgs e)
        {
            // Handler subscribed to Application.Exit by EnterBackgroundMonitor; it only forwards
            // to DisposeTray.
            DisposeTray();
        }

        /// <summary>
        /// Safe to call more than once: every field is null-checked or null-conditional, and each
        /// is cleared after disposal, so a second call finds nothing to do. It is also the rollback
        /// path when EnterBackgroundMonitor fails partway.
        /// </summary>
        internal void DisposeTray()
        {
            // Cleared first, so a later EnterBackgroundMonitor call rebuilds the icon and service
            // instead of assuming they still exist.
            _backgroundMonitorActive = false;
            // Each disposal sits in its own try so a failure in one step cannot stop the remaining
            // cleanup.
            try { _trayMonitor?.Dispose(); } catch { }
            // Nulling the field lets a repeated call skip the service entirely.
            _trayMonitor = null;
            if (_notifyIcon != null)
            {
                // Hiding before disposal removes the icon from the notification area right away.
                try { _notifyIcon.Visible = false; } catch { }
                // The icon and menu are disposed separately from the NotifyIcon. The icon was
                // created by CreateDotIcon and the menu by EnterBackgroundMonitor, so this class
                // owns both.
                try { _notifyIcon.Icon?.Dispose(); } catch { }
                try { _notifyIcon.ContextMenuStrip?.Dispose(); } catch { }
                try { _notifyIcon.Dispose(); } catch { }
                // OnTrayStateChanged checks this field for null, so a snapshot queued before
                // teardown becomes a no-op instead of touching a disposed icon.
                _notifyIcon = null;
            }
        }

        /// <summary>
        /// Passe en surveillance d'arrière-plan : icône de notification (pastille d'état, menu
        /// Ouvrir / Quitter), TrayMonitorService démarré, fenêtre masquée. False quand l'icône ou
        /// le service n'ont pas pu être créés (la fenêtre reste alors ouverte).
        /// </summary>
        private bool EnterBackgroundMonitor()
        {
            // Decides the menu and balloon language once per call; later changes to _lang only
            // affect menus built on the next entry.
            bool fr = _lang == "fr";
            // When monitoring is already active, the icon, menu and service are reused and the
            // only effect is hiding the window again.
            if (!_backgroundMonitorActive)
            {
                try
                {
                    // The tray menu is a WinForms ContextMenuStrip because NotifyIcon belongs to
                    // WinForms, not WPF.
                    var menu = new System.Windows.Forms.ContextMenuStrip();
                    menu.Items.Add(fr ? "Ouvrir DiagHub" : "Open DiagHub", null, (s, e) => BringToFront());
                    menu.Items.Add(fr ? "Quitter DiagHub" : "Quit DiagHub", null, (s, e) =>
                    {
                        // The flag is raised before Close so the window's closing logic can tell a
                        // tray-initiated quit apart from a plain close that should fall back to
                        // the tray.
                        _trayQuitRequested = true;
                        // Application.Current.Shutdown is only reached when no exit survey has
                        // been shown during this close.
                        Close();
                        // Fermée sans sondage : quitte aussi les widgets restés ouverts.
                        if (!_exitSurveyShown) Application.Current.Shutdown();
                    });
                    // The tray icon starts as a green Ok dot and stays that way until the first
                    // snapshot arrives.
                    _notifyIcon = new System.Windows.Forms.NotifyIcon
                    {
                        Icon = CreateDotIcon(TrayMonitorService.Level.Ok),
                        Text = "DiagHub",
                        ContextMenuStrip = menu,
                        Visible = true
                    };
                    // A double-click and a click on a balloon both restore the window, the same as
                    // the Open menu item.
                    _notifyIcon.DoubleClick += (s, e) => BringToFront();
                    _notifyIcon.BalloonTipClicked += (s, e) => BringToFront();
                    // The subscription is attached before Start, so the first state the service
                    // reports is not missed.
                    _trayMonitor = new TrayMonitorService();
                    _trayMonitor.StateChanged += OnTrayStateChanged;
                    // Retiré puis ajouté : un seul abonnement, même après plusieurs passages.
                    Application.Current.Exit -= OnAppExitDisposeTray;
                    // Registered inside the try, so if anything before this line throws, the catch
                    // still cleans up through DisposeTray.
                    Application.Current.Exit += OnAppExitDisposeTray;
                    // If Start throws, the active flag below is never set and the catch block
                    // tears down the icon and the service.
                    _trayMonitor.Start();
                    // Only set once every step has succeeded, so a failed attempt leaves
                    // monitoring inactive and the next call retries from scratch.
                    _backgroundMonitorActive = true;
                }
                catch
                {
                    // Removes whatever was already created, such as a visible icon or a subscribed
                    // service, so no half-built tray state remains.
                    DisposeTray();
                    // Returning before MinimizeToTray keeps the window visible, because without a
                    // tray icon the user would have no way back to it.
                    return false;
                }
                // Shown only when the tray is first set up. A second entry while active goes
                // straight to hiding without a new balloon.
                _notifyIcon.ShowBalloonTip(4000, "DiagHub",
                    fr ? "Surveillance active en arrière-plan : température, disque et protection."
                       : "Monitoring in the background: temperature, disk and protection.",
                    System.Windows.Forms.ToolTipIcon.Info);
            }
            // Reached both after a fresh setup and when monitoring was already running.
            MinimizeToTray();
            return true;
        }

        /// <summary>Masque la fenêtre ; la surveillance continue depuis la zone de notification.</summary>
        private void MinimizeToTray()
        {
            // Hide keeps the window object and its Dispatcher alive, so tray callbacks can still
            // marshal onto it and BringToFront can call Show again.
            Hide();
        }

        /// <summary>Ramène la fenêtre au premier plan, depuis la zone de notification ou réduite.</summary>
        private void BringToFront()
        {
            // Un signal peut arriver pendant la fermeture, quand la fenêtre ne peut plus s'afficher.
            try
            {
                // Show first, because Activate has no effect on a hidden window.
                Show();
                // Restores a window the user minimised to the taskbar instead of leaving it
                // minimised behind the activation.
                if (WindowState == WindowState.Minimized) WindowState = WindowState.Normal;
                // Gives the restored window keyboard focus and brings it above other windows.
                Activate();
            }
            catch { }
        }

        /// <summary>
        /// Reçu sur un thread du pool : met à jour la pastille et l'infobulle, et signale par une
        /// bulle chaque catégorie qui vient de se dégrader.
        /// </summary>
        private void OnTrayStateChanged(TrayMonitorService.Snapshot snap)
        {
            // Marshals onto the UI thread, because the NotifyIcon and _lang belong to this
            // window's thread. BeginInvoke queues the work without blocking the monitor's thread.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Checked on the UI thread at run time, not when queued, because DisposeTray may
                // have run in between and nulled the icon.
                if (_notifyIcon == null || snap == null) return;
                bool fr = _lang == "fr";
                // The previous icon is read before replacement so it can be disposed afterwards.
                // Each CreateDotIcon call produces a new icon that this class owns.
                var oldIcon = _notifyIcon.Icon;
                // The new icon is assigned before the old one is disposed, so the NotifyIcon never
                // points at a disposed icon.
                _notifyIcon.Icon = CreateDotIcon(snap.Overall);
                oldIcon?.Dispose();
                bool crit = snap.Overall == TrayMonitorService.Level.Crit;
                // Crit gives alert, Warn gives "to watch" (French or English), and any other level
                // shows "OK".
                string state = crit ? (fr ? "alerte" : "alert")
                    : snap.Overall == TrayMonitorService.Level.Warn ? (fr ? "à surveiller" : "to watch") : "OK";
                // NotifyIcon.Text est limité à 63 caractères.
                _notifyIcon.Text = "DiagHub · " + state + (snap.MaxTempC >= 0 ? " · " + snap.MaxTempC + " °C" : "");

                // Collects one line per worsened category. An empty result at the end means
                // nothing got worse and no balloon is shown.
                string alert = "";
                // Only the keys "temp", "smart" and "security" produce a line; any other category
                // name is silently skipped.
                foreach (var category in snap.WorsenedCategories)
                {
                    if (category == "temp")
                        alert += (fr ? "Température élevée : " : "High temperature: ") + snap.MaxTempC + " °C\n";
                    else if (category == "smart")
                        alert += (fr ? "Disque : état SMART " : "Disk: SMART status ") + snap.SmartWorstHealth + "\n";
                    else if (category == "security")
                        alert += fr ? "Protection Windows à vérifier\n" : "Windows protection needs a check\n";
                }
                // A snapshot that only changes the tooltip, or lists only unrecognised categories,
                // stops here after updating the dot and text.
                if (alert.Length == 0) return;
                // Example: a Crit snapshot with temp worsened at 92 °C shows an 8-second error
                // balloon titled "DiagHub: alert" with the text "High temperature: 92 °C". The
                // trailing newline is trimmed first so the last line carries no empty break.
                _notifyIcon.ShowBalloonTip(8000,
                    crit ? (fr ? "DiagHub : alerte" : "DiagHub: alert") : (fr ? "DiagHub : à surveiller" : "DiagHub: worth a look"),
                    alert.TrimEnd('\n'),
                    crit ? System.Windows.Forms.ToolTipIcon.Error : System.Windows.Forms.ToolTipIcon.Warning);
            }));
        }

        /// <summary>Per-account flag name (admin and standard user keep separate state).</summary>
        private string CurrentTutorialFlagName => IsAdmin() ? TutorialFlagRegistryNameAdmin : TutorialFlagRegistryName;
        /// <summary>
        /// Like the flag name above, IsAdmin is re-evaluated on every read, so reads and writes
        /// always pick the file belonging to the current elevation.
        /// </summary>
        private string CurrentTutorialFlagFile => IsAdmin() ? TutorialFlagFileFallbackAdmin : TutorialFlagFileFallback;

        /// <summary>Mark the tutorial as seen. Idempotent.</summary>
        private void MarkTutorialSeen()
        {
            // The name and path are captured once, so the registry value and the file below always
            // refer to the same account.
            var flag = CurrentTutorialFlagName;
            var flagFile = CurrentTutorialFlagFile;
            try
            {
                // CreateSubKey opens the key if it exists and creates it otherwise, which is what
                // makes repeated calls harmless.
                using var key = Registry.CurrentUser.CreateSubKey(TutorialFlagRegistryKey);
                // Any non-null value counts as seen for IsFirstLaunch; "1" is simply what gets
                // written.
                key?.SetValue(flag, "1");
            }
            catch { /* writing is best-effort */ }
            // The file is written independently of the registry, so the flag survives if either
            // store fails.
            try
            {
                // The folder is created on demand, because the file may be the first thing written
                // under it.
                var dir = System.IO.Path.GetDirectoryName(flagFile);
                if (!System.IO.Directory.Exists(dir)) System.IO.Directory.CreateDirectory(dir!);
                // Overwrites any existing flag file; the content is never read, since
                // IsFirstLaunch only checks that the file exists.
                System.IO.File.WriteAllText(flagFile, "seen");
            }
            catch { /* writing is best-effort */ }
        }

        /// <summary>
        /// Returns true if this is the user's first launch (neither the registry key
        /// nor the fallback flag file exist).
        /// </summary>
        internal bool IsFirstLaunch()
        {
            // Uses the same per-account name and path as MarkTutorialSeen, so an admin and a
            // standard launch each get their own first launch.
            var flag = CurrentTutorialFlagName;
            var flagFile = CurrentTutorialFlagFile;
            try
            {
                // OpenSubKey returns null when the key is missing, and the null-conditional then
                // treats that as "value not set".
                using var key = Registry.CurrentUser.OpenSubKey(TutorialFlagRegistryKey);
                // Either store being set is enough to report that the tutorial was seen; the file
                // is only consulted when the registry does not answer.
                if (key?.GetValue(flag) != null) return false;
            }
            catch { }
            try
            {
                // Read errors in either store are swallowed and treated as flag absent, so a
                // failure to read both leads to the tutorial being shown again.
                if (System.IO.File.Exists(flagFile)) return false;
            }
            catch { }
            // True only when neither the registry value nor the file could be found.
            return true;
        }

        /// <summary>
        /// Attempts to start the tutorial on first launch. No-op if the flag is set.
        /// </summary>
        internal void TryShowFirstLaunchTutorial()
        {
            // This is the only gate; the seen flag is not written here.
            if (!IsFirstLaunch()) return;
            // The intro leads to the welcome bubble, whose button triggers the first analysis.
            ShowTutorialIntro();
        }

        /// <summary>
        /// Restarts the full tour.
        /// </summary>
        internal void RelaunchTutorial()
        {
            // Goes straight into the tour, skipping both the seen-flag check and the intro screen.
            StartFullTour();
        }

        /// <summary>
        /// Intro shown on first launch — full-screen overlay with the pulse logo,
        /// title, mission statement, and a start button.
        /// </summary>
        private void ShowTutorialIntro()
        {
            // The intro text language is fixed when it is built; switching language later does not
            // rebuild it.
            bool fr = _lang == "fr";
            // Ensure overlay is visible + intro panel displayed, welcome bubble hidden.
            TutorialOverlay.BeginAnimation(OpacityProperty, null);
            // Passing null to BeginAnimation removes any running or held opacity animation on the
            // overlay. Without that, a previous fade-out would keep overriding this local value of
            // 1.
            TutorialOverlay.Opacity = 1;
            // The overlay, backdrop and intro are made visible while the welcome bubble, modal and
            // context bubble are collapsed, so only the intro panel shows.
            TutorialOverlay.Visibility = Visibility.Visible;
            TutorialBackdrop.Visibility = Visibility.Visible;
            TutorialIntro.Visibility = Visibility.Visible;
            TutorialWelcomeBubble.Visibility = Visibility.Collapsed;
            TutorialModal.Visibility = Visibility.Collapsed;
            TutorialContextBubble.Visibility = Visibility.Collapsed;

            // Clears the content so that calling the intro again rebuilds it instead of stacking a
            // second copy under the first.
            TutorialIntroContent.Children.Clear();

            // Hero logo.
            var logoPanel = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 0, 0, 22) };
            // A 72-unit logo scales the 132-unit design by about 0.545.
            logoPanel.Children.Add(BuildPulseLogo(72));
            TutorialIntroContent.Children.Add(logoPanel);

            // "Pourquoi DiagHub ?" eyebrow
            var eyebrowPanel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 0, 0, 10) };
            // The 6-pixel cyan dot uses a zero-depth drop shadow, which acts as a glow centred on
            // the shape rather than an offset shadow.
            eyebrowPanel.Children.Add(new Ellipse
            {
                Width = 6, Height = 6,
                Fill = new SolidColorBrush(Color.FromRgb(0x22, 0xD3, 0xEE)),
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 8, 0),
                Effect = new System.Windows.Media.Effects.DropShadowEffect
                {
                    Color = Color.FromRgb(0x22, 0xD3, 0xEE),
                    BlurRadius = 6, ShadowDepth = 0, Opacity = 1.0
                }
            });
            eyebrowPanel.Children.Add(new TextBlock
            {
                Text = fr ? "POURQUOI DIAGHUB ?" : "WHY DIAGHUB?",
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 13,
                FontWeight = FontWeights.Medium,
                Foreground = new SolidColorBrush(Color.FromRgb(0x22, 0xD3, 0xEE)),
                VerticalAlignment = VerticalAlignment.Center
            });
            // The eyebrow is a horizontal row: the glowing dot followed by the label, both
            // vertically centred.
            TutorialIntroContent.Children.Add(eyebrowPanel);

            // Headline
            TutorialIntroContent.Children.Add(new TextBlock
            {
                Text = fr ? "Bienvenue sur DiagHub." : "Welcome to DiagHub.",
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 30, FontWeight = FontWeights.SemiBold,
                Foreground = new SolidColorBrush(Color.FromRgb(0xF0, 0xFC, 0xFF)),
                TextAlignment = TextAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 0, 0, 18)
            });

            // Separator line under the headline (subtle cyan).
            TutorialIntroContent.Children.Add(new Border
            {
                Height = 1,
                Margin = new Thickness(20, 0, 20, 20),
                Background = new SolidColorBrush(Color.FromArgb(0x37, 0x22, 0xD3, 0xEE))
            });

            // Mission statement — personal and credible (not a corporate elevator pitch).
            string p1 = fr
                ? "Mes proches me demandaient souvent de l'aide dès que leur PC avait un problème. Je ne pouvais pas toujours être là,et j'ai réalisé que sans bagage technique, ce n'est clairement pas évident pour tout le monde, alors que pour moi c'est simple."
                : "My friends and family often asked for help whenever their PC had a problem. I couldn't always be there,and I realized that without technical knowledge, it's genuinely not obvious for most people, even though it's simple for me.";
            // Only p1 and p2 use the body style in the loop below; p3 is added afterwards in a
            // smaller, italic, more transparent style.
            string p2 = fr
                ? "J'ai aussi acheté plusieurs PC d'occasion, et je sais que ne pas vérifier un PC avant achat c'est comme acheter une voiture sans contrôle technique : on peut avoir de très mauvaises surprises. DiagHub, c'est l'outil que j'aurais voulu leur donner depuis longtemps,pour diagnostiquer, comprendre, et agir, sans avoir besoin de moi."
                : "I've also bought several used PCs, and I know that not checking a PC before buying is like buying a car without a technical inspection: you can end up with very unpleasant surprises. DiagHub is the tool I always wanted to give them,to diagnose, understand, and act, without needing me.";
            string p3 = fr
                ? "J'espère sincèrement qu'il vous sera utile."
                : "I sincerely hope it serves you well.";

            // Body paragraphs are wrapped and centred with a fixed 26-pixel line height and 16
            // pixels between them.
            foreach (var para in new[] { p1, p2 })
            {
                TutorialIntroContent.Children.Add(new TextBlock
                {
                    Text = para,
                    FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                    FontSize = 16,
                    Foreground = new SolidColorBrush(Color.FromArgb(0xC8, 0xC6, 0xE6, 0xF0)),
                    TextWrapping = TextWrapping.Wrap,
                    TextAlignment = TextAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    LineHeight = 26,
                    Margin = new Thickness(8, 0, 8, 16)
                });
            }
            // The closing line is alpha 0x96 against 0xC8 for the body text above, so it reads as
            // quieter.
            TutorialIntroContent.Children.Add(new TextBlock
            {
                Text = p3,
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 15,
                FontStyle = FontStyles.Italic,
                Foreground = new SolidColorBrush(Color.FromArgb(0x96, 0xC6, 0xE6, 0xF0)),
                TextAlignment = TextAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(8, 0, 8, 14)
            });

            // Spacer before buttons
            TutorialIntroContent.Children.Add(new Border { Height = 10 });

            // CTA buttons — single start button.
            var btnStart = BuildTutorialButton(fr ? "Commencer  →" : "Get started  →", primary: true, onClick: () =>
            {
                // Fade out the intro, then transition into the welcome tour.
                var fade = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromMilliseconds(200)))
                {
                    // EaseIn makes the fade speed up towards the end of its 200 ms, so the intro
                    // disappears quickly.
                    EasingFunction = new CubicEase { EasingMode = EasingMode.EaseIn }
                };
                // The switch to the welcome bubble waits for the fade to finish, so the two panels
                // never overlap on screen.
                fade.Completed += (_, ev) =>
                {
                    // The fade holds the intro at opacity 0, and collapsing it also takes it out
                    // of layout and hit testing.
                    TutorialIntro.Visibility = Visibility.Collapsed;
                    // ShowTutorialWelcomeBubble resets the overlay itself, so it does not rely on
                    // any state left behind by this fade.
                    ShowTutorialWelcomeBubble();
                };
                // This fade replaces the 320 ms fade-in on the same property, so a click during
                // the entrance starts fading from the current opacity.
                TutorialIntro.BeginAnimation(OpacityProperty, fade);
            }, false);
            // Centres the button as a single item instead of stretching it across the panel.
            btnStart.HorizontalAlignment = HorizontalAlignment.Center;
            TutorialIntroContent.Children.Add(btnStart);

            // Initial fade-in
            TutorialIntro.Opacity = 0;
            // The 320 ms fade-in starts from 0. Because the intro's opacity was set to 0 just
            // before, the first frame shows nothing even before the animation ticks.
            TutorialIntro.BeginAnimation(OpacityProperty, new DoubleAnimation(0, 1, new Duration(TimeSpan.FromMilliseconds(320)))
            {
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
            });
        }

        /// <summary>
        /// Compact variant of <see cref="BuildPulseLogo"/>: halo ring, cardiogram,
        /// flowing light-cyan overlay and a small center dot.
        /// </summary>
        private FrameworkElement BuildPulseLogoMini(double size)
        {
            // Every coordinate below is in a 132-unit design space multiplied by s; for example,
            // size 36 gives s ≈ 0.273.
            const double FullViewSize = 132;
            const double SurroundGlowD = 124;
            const double SurroundStrokeThk = 1;
            const double BaseStroke = 1.4;
            const double FlowStroke = 1.6;
            const double DotRadius = 2.2;

            // s converts design units to pixels. The glow ring is 124 units wide at offset 4, so 4
            // + 124 + 4 = 132 keeps it centred on (66,66).
            double s = size / FullViewSize;
            var root = new Canvas { Width = size, Height = size };

            // Two shades are used: the solid cyan draws the base line and every glow, and the
            // light cyan draws the moving highlight and the dot.
            var cyanSolid = Color.FromRgb(0x22, 0xD3, 0xEE);
            var cyanLight = Color.FromRgb(0xC5, 0xF2, 0xFB);

            // Soft glow halo.
            var glowCircle = new Ellipse
            {
                Width = SurroundGlowD * s, Height = SurroundGlowD * s,
                Stroke = new SolidColorBrush(Color.FromArgb(0xB4, 0x22, 0xD3, 0xEE)),
                StrokeThickness = SurroundStrokeThk,
                Fill = Brushes.Transparent
            };
            // Offset 4 on both axes centres the 124-unit ring inside the 132-unit canvas.
            Canvas.SetLeft(glowCircle, 4 * s);
            Canvas.SetTop(glowCircle, 4 * s);
            root.Children.Add(glowCircle);

            // Cardiogram path (flat ECG, peak at 52/54).
            var pathGeom = Geometry.Parse(string.Format(CultureInfo.InvariantCulture,
                "M{0} {1} L{2} {1} L{3} {4} L{5} {6} L{7} {8} L{9} {1} L{10} {1} L{11} {12} L{13} {1} L{14} {1}",
                14 * s, 66 * s,    40 * s, 46 * s,    52 * s, 54 * s,
                88 * s, 62 * s,    46 * s, 72 * s,    82 * s, 86 * s,
                60 * s, 90 * s,    118 * s, 66 * s));

            // The base trace is drawn first, so the flowing highlight added next is rendered on
            // top of it.
            var basePath = new Path
            {
                Stroke = new SolidColorBrush(cyanSolid),
                StrokeThickness = BaseStroke,
                StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round,
                StrokeLineJoin = PenLineJoin.Round,
                Data = pathGeom,
                Effect = new System.Windows.Media.Effects.DropShadowEffect
                {
                    Color = cyanSolid, BlurRadius = 4, ShadowDepth = 0, Opacity = 0.7
                }
            };
            // The base path's glow is weaker than in the full logo (blur 4, opacity 0.7 here).
            root.Children.Add(basePath);

            // The points are (14,66), (40,66), (46,52), (54,88), (62,46), (72,66), (82,66),
            // (86,60), (90,66) and (118,66), about 195.7 units long before scaling. The measured
            // length is used when the flattened geometry reports a positive area; otherwise 200
            // units scaled by s is used.
            double cycleLen = pathGeom.GetFlattenedPathGeometry().GetArea() > 0 ? GetGeometryLength(pathGeom) : 200 * s;

            // One dash of cycleLen followed by an equal gap. WPF measures dash entries and the
            // dash offset in multiples of StrokeThickness, so the pattern and the animated offset
            // below use the same units.
            var flowPath = new Path
            {
                Stroke = new SolidColorBrush(cyanLight),
                StrokeThickness = FlowStroke,
                StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round,
                StrokeLineJoin = PenLineJoin.Round,
                Data = pathGeom,
                Opacity = 0.9,
                StrokeDashArray = new DoubleCollection { cycleLen, cycleLen },
                Effect = new System.Windows.Media.Effects.DropShadowEffect
                {
                    Color = cyanSolid, BlurRadius = 6, ShadowDepth = 0, Opacity = 1.0
                }
            };
            // Added after the base path so the highlight draws over the solid trace.
            root.Children.Add(flowPath);

            // The offset moves from +cycleLen to -cycleLen, a shift of 2 × cycleLen, which is
            // exactly one dash-plus-gap period. Each repeat therefore starts in the same phase and
            // the loop shows no jump.
            var flowAnim = new DoubleAnimation
            {
                From = cycleLen, To = -cycleLen,
                Duration = new Duration(TimeSpan.FromMilliseconds(2400)),
                RepeatBehavior = RepeatBehavior.Forever
            };
            // The animation targets StrokeDashOffsetProperty directly on this path and repeats
            // forever; nothing in this method stops it.
            flowPath.BeginAnimation(Shape.StrokeDashOffsetProperty, flowAnim);

            // The dot is 4.4 units wide, so about 1.2 pixels at s = 0.273, and uses the light cyan
            // instead of the full logo's solid cyan.
            var dot = new Ellipse
            {
                Width = DotRadius * 2 * s, Height = DotRadius * 2 * s,
                Fill = new SolidColorBrush(cyanLight),
                Effect = new System.Windows.Media.Effects.DropShadowEffect
                {
                    Color = cyanSolid, BlurRadius = 5, ShadowDepth = 0, Opacity = 0.9
                }
            };
            // Canvas positions set the top-left corner, so the radius is subtracted to centre the
            // dot on (62,46), the highest point of the trace.
            Canvas.SetLeft(dot, 62 * s - DotRadius * s);
            Canvas.SetTop(dot, 46 * s - DotRadius * s);
            root.Children.Add(dot);
            // The returned canvas has an explicit size equal to the requested size, so layout
            // reserves a size-by-size square.
            return root;
        }

        /// <summary>
        /// Pulse logo drawn on a 132-unit canvas scaled to the requested size.
        /// Composition: radial glow + outer solid ring + dashed track + 4 cardinal ticks +
        /// ECG cardiogram + flowing light-cyan overlay + center dot.
        /// </summary>
        private FrameworkElement BuildPulseLogo(double size)
        {
            // Layers are added in painting order, so each one draws over the previous: glow, ring,
            // track, ticks, base trace, highlight, dot.
            const double FullViewSize = 132;
            const double SurroundGlowD = 128;
            const double SurroundStrokeD = 124;
            const double SurroundStrokeThk = 1;
            const double TrackD = 96;
            const double TrackThk = 1;
            const double DashOn = 2;
            const double DashOff = 4;
            const double BaseStroke = 2.0;
            const double FlowStroke = 2.4;
            const double DotRadius = 3.2;

            // Example: the intro asks for size 72, so s ≈ 0.545 and the 96-unit track ends up
            // about 52.4 pixels wide.
            double s = size / FullViewSize;
            var root = new Canvas { Width = size, Height = size };

            var cyanSolid = Color.FromRgb(0x22, 0xD3, 0xEE);
            var cyanLight = Color.FromRgb(0xC5, 0xF2, 0xFB);

            // 1. Radial glow halo.
            {
                // The radial fill fades from alpha 0x40 at the centre to 0x0D at 60 % of the
                // radius and to fully transparent at the rim, so the halo has no hard edge.
                var glowBrush = new RadialGradientBrush(new GradientStopCollection
                {
                    new GradientStop(Color.FromArgb(0x40, 0x22, 0xD3, 0xEE), 0.0),
                    new GradientStop(Color.FromArgb(0x0D, 0x22, 0xD3, 0xEE), 0.6),
                    new GradientStop(Color.FromArgb(0x00, 0x22, 0xD3, 0xEE), 1.0)
                });
                // The 128-unit glow is placed at offset 2, so 2 + 128 + 2 = 132 and it is centred
                // on (66,66).
                var glowCircle = new Ellipse { Width = SurroundGlowD * s, Height = SurroundGlowD * s, Fill = glowBrush };
                Canvas.SetLeft(glowCircle, 2 * s);
                Canvas.SetTop(glowCircle, 2 * s);
                root.Children.Add(glowCircle);
            }

            // 2. Outer solid ring (surrounding 124).
            {
                // The 124-unit ring at offset 4 is centred on the same point as the glow and sits
                // just inside its edge.
                var ring = new Ellipse
                {
                    Width = SurroundStrokeD * s, Height = SurroundStrokeD * s,
                    Stroke = new SolidColorBrush(Color.FromArgb(0x8C, 0x22, 0xD3, 0xEE)),
                    StrokeThickness = SurroundStrokeThk,
                    Fill = Brushes.Transparent
                };
                Canvas.SetLeft(ring, 4 * s);
                Canvas.SetTop(ring, 4 * s);
                root.Children.Add(ring);
            }

            // 3. Dashed track ring (96).
            {
                // The dash is 2 on and 4 off; like all dash entries in WPF, these are multiples of
                // the 1-unit stroke thickness.
                var track = new Ellipse
                {
                    Width = TrackD * s, Height = TrackD * s,
                    Stroke = new SolidColorBrush(Color.FromArgb(0x38, 0x22, 0xD3, 0xEE)),
                    StrokeThickness = TrackThk,
                    StrokeDashArray = new DoubleCollection { DashOn, DashOff },
                    Fill = Brushes.Transparent
                };
                // Offset 18 centres the 96-unit ring, since 18 + 96 + 18 = 132.
                Canvas.SetLeft(track, 18 * s);
                Canvas.SetTop(track, 18 * s);
                root.Children.Add(track);
            }

            // 4. Four cardinal ticks.
            AddTick(root, 66 * s, 6 * s, 66 * s, 12 * s, 0xFF);
            // Each tick is 6 units long, running from 6 to 12 or from 120 to 126, so it lies
            // between the outer ring and the canvas edge. The top tick is fully opaque; the other
            // three use alpha 0x80.
            AddTick(root, 66 * s, 120 * s, 66 * s, 126 * s, 0x80);
            AddTick(root, 6 * s, 66 * s, 12 * s, 66 * s, 0x80);
            AddTick(root, 120 * s, 66 * s, 126 * s, 66 * s, 0x80);

            // 5. Cardiogram base path.
            var pathGeom = Geometry.Parse(string.Format(CultureInfo.InvariantCulture,
                "M{0} {1} L{2} {1} L{3} {4} L{5} {6} L{7} {8} L{9} {1} L{10} {1} L{11} {12} L{13} {1} L{14} {1}",
                14 * s, 66 * s,    40 * s, 46 * s,    52 * s, 54 * s,
                88 * s, 62 * s,    46 * s, 72 * s,    82 * s, 86 * s,
                60 * s, 90 * s,    118 * s, 66 * s));

            // The trace uses the same points as in BuildPulseLogoMini, with a thicker 2.0 stroke
            // and a blur-6 glow.
            var basePath = new Path
            {
                Stroke = new SolidColorBrush(cyanSolid),
                StrokeThickness = BaseStroke,
                StrokeStartLineCap = PenLineCap.Round,
                StrokeEndLineCap = PenLineCap.Round,
                StrokeLineJoin = PenLineJoin.Round,
                Data = pathGeom,
                Effect = new System.Windows.Media.Effects.DropShadowEffect
                {
                    Color = cyanSolid, BlurRadius = 6, ShadowDepth = 0, Opacity = 0.6
                }
            };
            // The base trace is added before the highlight, so the highlight renders on top.
            root.Children.Add(basePath);

            // 6. Flow overlay (light-cyan segment that slides along the path).
            double cycleLen = pathGeom.GetFlattenedPathGeometry().GetArea() > 0 ? GetGeometryLength(pathGeom) : 200 * s;

            // The highlight is slightly wider than the base trace (2.4 against 2.0), so it covers
            // the base line wherever its dash passes.
            var flowPath = new Path
            {
                Stroke = new SolidColorBrush(cyanLight),
                StrokeThickness = FlowStroke,
                StrokeStartLineCap = PenLineCap.Round,
                StrokeEndLineCap = PenLineCap.Round,
                StrokeLineJoin = PenLineJoin.Round,
                Data = pathGeom,
                Opacity = 0.85,
                StrokeDashArray = new DoubleCollection { cycleLen, cycleLen },
                Effect = new System.Windows.Media.Effects.DropShadowEffect
                {
                    Color = cyanSolid, BlurRadius = 8, ShadowDepth = 0, Opacity = 1.0
                }
            };
            // Added after the base path so the sliding segment stays visible above the solid
            // trace.
            root.Children.Add(flowPath);

            // Same seamless loop as the compact logo: over 2.4 s the offset moves by one full
            // dash-plus-gap period.
            var flowAnim = new DoubleAnimation
            {
                From = cycleLen, To = -cycleLen,
                Duration = new Duration(TimeSpan.FromMilliseconds(2400)),
                RepeatBehavior = RepeatBehavior.Forever
            };
            // The animation runs for as long as the element exists, since nothing here stops it.
            flowPath.BeginAnimation(Shape.StrokeDashOffsetProperty, flowAnim);

            // 7. Center dot.
            var dot = new Ellipse
            {
                Width = DotRadius * 2 * s, Height = DotRadius * 2 * s,
                Fill = new SolidColorBrush(cyanSolid),
                Effect = new System.Windows.Media.Effects.DropShadowEffect
                {
                    Color = cyanSolid, BlurRadius = 12, ShadowDepth = 0, Opacity = 0.9
                }
            };
            // Centres the 3.2-unit-radius dot on (62,46), the top of the trace's tallest spike; at
            // s ≈ 0.545 its radius is about 1.75 pixels.
            Canvas.SetLeft(dot, 62 * s - DotRadius * s);
            Canvas.SetTop(dot, 46 * s - DotRadius * s);
            root.Children.Add(dot);

            return root;
        }

        /// <summary>
        /// Approximates the drawn length of a geometry by summing straight-line distances along its
        /// flattened form. Example: the first trace segment, (14,66) to (40,66), adds 26 design
        /// units times s.
        /// </summary>
        private static double GetGeometryLength(Geometry g)
        {
            // Flattening turns every curve into straight polyline pieces, so only straight
            // segments need to be measured below.
            var flat = g.GetFlattenedPathGeometry();
            double total = 0;
            // Each figure restarts from its own StartPoint, so there is no gap distance between
            // separate figures.
            foreach (PathFigure fig in flat.Figures)
            {
                Point cur = fig.StartPoint;
                foreach (var seg in fig.Segments)
                {
                    // Poly-line segments are walked point by point, with cur advancing each time
                    // so every piece is measured from the previous point.
                    if (seg is PolyLineSegment ps)
                    {
                        foreach (Point p in ps.Points) { total += (p - cur).Length; cur = p; }
                    }
                    else if (seg is LineSegment ls)
                    {
                        // A single line segment adds its length from the current point, and then
                        // becomes the new current point.
                        total += (ls.Point - cur).Length;
                        cur = ls.Point;
                    }
                }
            }
            // Segment types other than the two handled above add nothing to the total.
            return total;
        }

        /// <summary>
        /// Draws one 1-pixel cyan line; alpha lets the caller choose how strong each tick looks.
        /// </summary>
        private static void AddTick(Canvas canvas, double x1, double y1, double x2, double y2, byte alpha)
        {
            canvas.Children.Add(new Line
            {
                X1 = x1, Y1 = y1, X2 = x2, Y2 = y2,
                Stroke = new SolidColorBrush(Color.FromArgb(alpha, 0x22, 0xD3, 0xEE)),
                StrokeThickness = 1
            });
        }

        /// <summary>
        /// Welcome bubble inviting the user to run a first analysis.
        /// No auto-dismiss.
        /// </summary>
        private void ShowTutorialWelcomeBubble()
        {
            // Also called directly from the intro's fade-out, so this method resets the overlay
            // itself instead of relying on the intro's state.
            bool fr = _lang == "fr";
            // Make sure overlay is visible; intro/modal stay hidden.
            TutorialOverlay.BeginAnimation(OpacityProperty, null);
            // Clearing the overlay's opacity animation first lets this local value of 1 take
            // effect again after any earlier fade.
            TutorialOverlay.Opacity = 1;
            TutorialOverlay.Visibility = Visibility.Visible;
            TutorialBackdrop.Visibility = Visibility.Visible;
            TutorialModal.Visibility = Visibility.Collapsed;
            TutorialContextBubble.Visibility = Visibility.Collapsed;
            TutorialIntro.Visibility = Visibility.Collapsed;
            TutorialWelcomeBubble.Visibility = Visibility.Visible;

            // The content is rebuilt on every call, so showing the bubble twice does not duplicate
            // its text or button.
            TutorialWelcomeContent.Children.Clear();

            TutorialWelcomeContent.Children.Add(new TextBlock
            {
                Text = fr ? "Sphère en veille" : "Sphere dormant",
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 16, FontWeight = FontWeights.SemiBold,
                Foreground = new SolidColorBrush(Color.FromRgb(0xF0, 0xFC, 0xFF)),
                Margin = new Thickness(0, 0, 0, 8)
            });
            TutorialWelcomeContent.Children.Add(new TextBlock
            {
                Text = fr
                    ? "Lance ton premier scan pour découvrir l'état de santé de ton PC."
                    : "Run your first scan to discover your PC's health.",
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 13,
                Foreground = new SolidColorBrush(Color.FromArgb(0xDC, 0xC6, 0xE6, 0xF0)),
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 0, 0, 16)
            });

            // The only actionable button here. Triggers the main analysis and defers the
            // tour until the scan completes.
            var btnStartAnalysis = BuildTutorialButton(
                fr ? "⏵  Lancer ma première analyse" : "⏵  Run my first analysis",
                primary: true,
                onClick: () =>
                {
                    // The flag is set before the analysis starts. It is the only record that the
                    // tour should continue once the scan is done.
                    _pendingTourAfterScan = true;
                    // The overlay is hidden before the scan starts so it does not block the main
                    // window during the analysis. markSeen is false, so completing this step does
                    // not mark the tutorial as seen.
                    HideTutorial(markSeen: false);
                    // The analysis button's click handler is called directly, with null sender and
                    // arguments.
                    BtnLaunchAnalysis_Click(null, null);
                },
                false);
            // The button is wrapped in a StackPanel so it sits in its own row in the content.
            var btnRowWelcome = new StackPanel();
            btnRowWelcome.Children.Add(btnStartAnalysis);
            TutorialWelcomeContent.Children.Add(btnRowWelcome);

            // Support hint — points at the SIGNALER button in the header.
            TutorialWelcomeContent.Children.Add(new TextBlock
            {
                Text = fr
                    ? "💬  Bug ou idée ? Le bouton ⚑ SIGNALER en haut est là pour ça."
                    : "💬  Bug or idea? The ⚑ SIGNALER button up top is here for that.",
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 11.5,
                Foreground = new SolidColorBrush(Color.FromArgb(0xA0, 0x96, 0xC8, 0xD7)),
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 14, 0, 0)
            });

            // Fade+Scale entrance animation.
            TutorialWelcomeBubble.Opacity = 0;
            // Scaling around (0.5, 0.5) makes the bubble grow from its centre instead of from its
            // top-left corner.
            TutorialWelcomeBubble.RenderTransformOrigin = new Point(0.5, 0.5);
            // A new transform is created on every call, which replaces any transform and scale
            // animation left over from an earlier display.
            var scale = new ScaleTransform(0.96, 0.96);
            TutorialWelcomeBubble.RenderTransform = scale;
            // Opacity and scale both run for 220 ms with the same ease-out, so the fade and the
            // growth finish together.
            var opacity = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromMilliseconds(220)))
            {
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
            };
            var scaleAnim = new DoubleAnimation(0.96, 1, new Duration(TimeSpan.FromMilliseconds(220)))
            {
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
            };
            // The bubble's opacity was just set to 0, so it starts invisible until this fade
            // begins.
            TutorialWelcomeBubble.BeginAnimation(OpacityProperty, opacity);
            scale.BeginAnimation(ScaleTransform.ScaleXProperty, scaleAnim);
            // The same animation drives both axes, so the bubble grows from 96 % to full size
            // without distorting.
            scale.BeginAnimation(ScaleTransform.ScaleYProperty, scaleAnim);
        }
    }
}
