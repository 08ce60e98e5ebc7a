/*
 * Hooks unhandled exceptions from threads, the UI dispatcher and unobserved tasks. Each one is
 * appended as a text block to crash.log in the user data folder, and a shortened copy is sent in
 * the background only when a per-user registry flag equals 1. The same part of the window builds
 * and animates the sliding detail panel. ShowDetailPanel stores the selected key and mode flags,
 * then calls BuildDetailContent, which reads them along with _scanComplete, _viewMode and
 * _symptomDiag to decide which sections to stack. HideDetailPanel slides the panel out, resets the
 * selection, symptom and updates state, and empties DetailContent once the slide-out finishes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Media;
using System.ServiceProcess;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Windows.Markup;
using DiagHubv2.Models;
using DiagHubv2.Services;
using Brushes = System.Windows.Media.Brushes;

namespace DiagHubv2
{
    public partial class MainWindow : Window
    {
        // ------------------------------------------------------------------
        //  state
        // ------------------------------------------------------------------
        private string _selectedModule;
        /// <summary>
        /// True while the panel shows a symptom rather than a module. BuildDetailContent reads it
        /// to drop the status dot, the metric and the module advice, and to add the symptom
        /// diagnostic or causes sections instead.
        /// </summary>
        private bool _detailIsSymptom;
        /// <summary>
        /// Reset to false by HideDetailPanel whenever the panel closes.
        /// </summary>
        private bool _securityDetailOpen;
        /// <summary>
        /// Progress of the updates install. HideDetailPanel returns Complete, Failed and
        /// NeedsElevation to Idle when the updates view closes, while any other state, such as one
        /// still running, is left as it is.
        /// </summary>
        internal InstallState _updatesInstallState;
        /// <summary>
        /// Set only on the updates path of BuildDetailContent and cleared on the generic path.
        /// HideDetailPanel checks it to know whether an updates scan must be cancelled.
        /// </summary>
        private bool _updatesDetailOpen;

        // ------------------------------------------------------------------
        //  crash logger — helps diagnose crashes without debugger
        // ------------------------------------------------------------------
        private void InstallCrashLogger()
        {
            // Each hook only logs. A failure while registering is swallowed so that startup
            // carries on without the logger.
            try
            {
                // Catches exceptions no handler caught on any thread. IsTerminating is recorded
                // because the process may end right after this handler returns.
                AppDomain.CurrentDomain.UnhandledException += (s, e) =>
                {
                    // ExceptionObject is typed as object, so a thrown value that is not an
                    // Exception becomes null here and is written as <null>.
                    var ex = e.ExceptionObject as Exception;
                    LogCrash("AppDomain.UnhandledException (terminating=" + e.IsTerminating + ")", ex);
                };
                // With no WPF Application object there is no dispatcher hook, and UI-thread
                // failures reach only the AppDomain handler.
                if (Application.Current != null)
                {
                    Application.Current.DispatcherUnhandledException += (s, e) =>
                    {
                        LogCrash("Application.DispatcherUnhandledException", e.Exception);
                        // e.Handled is left unset — this only logs.
                    };
                }
                // Raised when a faulted Task is collected without its exception having been
                // observed, so this entry can appear long after the actual failure.
                TaskScheduler.UnobservedTaskException += (s, e) =>
                {
                    LogCrash("TaskScheduler.UnobservedTaskException", e.Exception);
                };
            }
            catch { }
        }

        /// <summary>
        /// Called by the hooks, possibly from several threads at once. It registers the error with
        /// the session, appends a block to the file, then reports the same block if the user opted
        /// in. Each step has its own try, so a failure in one does not stop the next, and nothing
        /// escapes the crash handler.
        /// </summary>
        private static void LogCrash(string source, Exception ex)
        {
            // Build a minimal, privacy-safe report (no raw PII) for session + worker
            try { SessionContext.RegisterError(ex, source); } catch { }

            // Stays null if building or writing the file entry fails, which also skips the
            // background report.
            string sessionText = null;
            try
            {
                var dataDir = SystemInfoService.UserDataPath;
                var path = System.IO.Path.Combine(dataDir, "crash.log");
                // Block layout: timestamp header, source, exception type and message, stack, then
                // the inner exception's type, message and stack. The inner lines are blank when
                // there is no inner exception, and a final empty line separates entries in the
                // file.
                var lines = new[]
                {
                    "=== " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " ===",
                    "Source: " + source,
                    "Exception: " + (ex == null ? "<null>" : ex.GetType().FullName + " : " + ex.Message),
                    "Stack:",
                    ex != null ? (ex.StackTrace ?? "<no stack>") : "<no stacktrace>",
                    ex != null && ex.InnerException != null
                        ? "Inner: " + ex.InnerException.GetType().FullName + " : " + ex.InnerException.Message
                        : "",
                    ex != null && ex.InnerException != null ? (ex.InnerException.StackTrace ?? "") : "",
                    ""
                };
                // Serializes appends made through this method so that reports from concurrent
                // threads do not interleave in the file.
                lock (_crashLogLock) {
                    File.AppendAllLines(path, lines);
                    sessionText = string.Join("\n", lines);
                }
            }
            catch { }

            // Fire-and-forget report to the feedback worker ONLY if user opted in.
            // The opt-in flag is stored in the Windows registry. Default: OFF.
            if (sessionText != null && IsCrashReportOptIn())
            {
                try
                {
                    // The joined text goes through SessionContext.Anonymize first and is then
                    // capped at 1900 characters, so the truncation marker is added after
                    // anonymizing.
                    FeedbackService.SendCrashInBackground("other", TruncateForWorker(SessionContext.Anonymize(sessionText), 1900));
                }
                catch { }
            }
        }

        /// <summary>
        /// Null or empty input is returned unchanged, and so is text of at most maxLen characters.
        /// Longer text is cut to maxLen and a 12-character marker is appended. Example: 2000
        /// characters with maxLen 1900 become 1900 characters plus "…[truncated]", 1912 in total.
        /// </summary>
        private static string TruncateForWorker(string s, int maxLen)
        {
            if (string.IsNullOrEmpty(s)) return s;
            return s.Length <= maxLen ? s : s.Substring(0, maxLen) + "…[truncated]";
        }

        // Opt-in flag — registry HKCU\Software\DiagHub\CrashReportOptIn (DWORD 0/1). Default: 0.
        internal static bool IsCrashReportOptIn()
        {
            // A missing key, a missing value, or any value that Convert.ToInt32 cannot convert all
            // read as not opted in. Only a value equal to 1 turns reporting on.
            try
            {
                // OpenSubKey returns null when the key does not exist, which is why the value
                // lookup uses key?.
                using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\DiagHub"))
                {
                    var v = key?.GetValue("CrashReportOptIn");
                    if (v == null) return false;
                    return Convert.ToInt32(v) == 1;
                }
            }
            catch { return false; }
        }

        /// <summary>
        /// Creates the key if it is absent and stores 1 or 0. Failures are ignored, so the setting
        /// can fail to persist without any signal to the caller.
        /// </summary>
        internal static void SetCrashReportOptIn(bool enabled)
        {
            try
            {
                using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\DiagHub"))
                {
                    // An int value is stored as a DWORD, which is the form IsCrashReportOptIn
                    // converts back with Convert.ToInt32.
                    key?.SetValue("CrashReportOptIn", enabled ? 1 : 0);
                }
            }
            catch { }
        }

        /// <summary>
        /// The key and isSymptom must be stored before BuildDetailContent runs, because it reads
        /// them. When instant is true both animations get zero duration, so the panel appears
        /// already in place.
        /// </summary>
        internal void ShowDetailPanel(string moduleKey, bool isSymptom = false, bool instant = false)
        {
            _selectedModule = moduleKey;
            _detailIsSymptom = isSymptom;
            SessionContext.RegisterModuleOpen(moduleKey, isSymptom ? "symptom" : "module");

            // Clears the hover highlight on every card, then lights only the selected one. Opening
            // a new detail while another is open therefore leaves exactly one card highlighted.
            foreach (var key in _moduleCardBorders.Keys)
                OnModuleCardHover(key, false);
            OnModuleCardHover(moduleKey, true);

            // Content is built before the panel becomes visible and starts sliding, so no empty
            // frame is shown.
            BuildDetailContent(moduleKey);

            TopChrome.Visibility = Visibility.Collapsed;
            DetailBackdrop.Visibility = Visibility.Visible;
            DetailPanel.Visibility = Visibility.Visible;

            // A new transform starts the panel 460 px to the right. The X animation brings it to 0
            // over 320 ms with an ease-out curve.
            DetailPanel.RenderTransform = new TranslateTransform(460, 0);
            var anim = new DoubleAnimation(460, 0, new Duration(TimeSpan.FromMilliseconds(instant ? 0 : 320)))
            {
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
            };
            DetailPanel.RenderTransform.BeginAnimation(TranslateTransform.XProperty, anim);

            // The backdrop fades from 0 to 1 over 220 ms. HideDetailPanel fades it back over 200
            // ms.
            DetailBackdrop.Opacity = 0;
            DetailBackdrop.BeginAnimation(OpacityProperty,
                new DoubleAnimation(0, 1, new Duration(TimeSpan.FromMilliseconds(instant ? 0 : 220))));

            // The panel border takes the state's border color. For keys without data the previous
            // border color stays.
            if (_moduleData.TryGetValue(moduleKey, out var mod2))
            {
                var (_, border, __, ___) = GetStateBrushes(mod2.State);
                DetailPanelBorder.Color = border;
            }
        }

        internal void HideDetailPanel()
        {
            // Returns early when the panel is already collapsed, so a second close request after
            // the slide-out has finished does nothing.
            if (DetailPanel.Visibility != Visibility.Visible) return;

            TopChrome.Visibility = Visibility.Visible;

            if (_selectedModule != null)
                OnModuleCardHover(_selectedModule, false);
            _selectedModule = null;
            _securityDetailOpen = false;
            // Clearing the active symptoms and refreshing the chips means no nav chip still shows
            // as selected after closing.
            _activeSymptoms.Clear();
            RefreshNavChipStates();
            // Leaving the updates view cancels its running scan. Finished, failed or
            // elevation-blocked installs go back to Idle so that reopening starts fresh.
            if (_updatesDetailOpen)
            {
                CancelUpdatesScan();
                _updatesDetailOpen = false;
                if (_updatesInstallState == InstallState.Complete || _updatesInstallState == InstallState.Failed || _updatesInstallState == InstallState.NeedsElevation)
                    _updatesInstallState = InstallState.Idle;
            }

            // Slides from 0 to 460 over 260 ms. Collapsing the panel and clearing DetailContent
            // wait for Completed, so the content stays visible while it moves out.
            var anim = new DoubleAnimation(0, 460, new Duration(TimeSpan.FromMilliseconds(260)))
            {
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseIn }
            };
            anim.Completed += (s, e) =>
            {
                DetailPanel.Visibility = Visibility.Collapsed;
                DetailContent.Children.Clear();
            };

            // Without a TranslateTransform the panel is collapsed at once. In that case
            // DetailContent is not cleared here and is only cleared on the next build.
            if (DetailPanel.RenderTransform is TranslateTransform tt)
                tt.BeginAnimation(TranslateTransform.XProperty, anim);
            else
                DetailPanel.Visibility = Visibility.Collapsed;

            // The backdrop is collapsed after its fade so that it no longer receives clicks.
            var bgAnim = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromMilliseconds(200)));
            bgAnim.Completed += (s, e) => DetailBackdrop.Visibility = Visibility.Collapsed;
            DetailBackdrop.BeginAnimation(OpacityProperty, bgAnim);
        }

        /// <summary>
        /// Clicking the dimmed area outside the panel closes it the same way as the close button
        /// does.
        /// </summary>
        private void DetailBackdrop_Click(object sender, MouseButtonEventArgs e)
        {
            HideDetailPanel();
        }

        /// <summary>
        /// Chooses a layout. A symptom opened before the scan completes gets the pre-scan view, the
        /// updates module (when not opened as a symptom) gets its own view, and everything else
        /// gets the generic stack of sections built below.
        /// </summary>
        private void BuildDetailContent(string moduleKey)
        {
            if (_detailIsSymptom && IsSymptomKey(moduleKey) && !_scanComplete)
            {
                BuildSymptomPreScanContent(moduleKey);
                return;
            }

            if (moduleKey == "updates" && !_detailIsSymptom)
            {
                _updatesDetailOpen = true;
                BuildUpdatesDetailContent();
                return;
            }
            _updatesDetailOpen = false;

            // Both containers are cleared first, so rebuilding for another key replaces the old
            // content instead of appending to it. The tech footer stays hidden unless TechSpecs is
            // present.
            DetailContent.Children.Clear();
            DetailTechContent.Children.Clear();
            DetailTechFooter.Visibility = Visibility.Collapsed;

            // A key with no stored data gets an empty ModuleData in its default state, so the
            // panel still renders.
            if (!_moduleData.TryGetValue(moduleKey, out var mod))
                mod = new ModuleData { Key = moduleKey };

            // The four colours (state, border, card background, label) are reused by every section
            // below.
            var palette = GetStateBrushes(mod.State);
            var (stateColor, border, cardBg, labelColor) = palette;

            // Top edge accent line
            var topAccent = new Border
            {
                Height = 2,
                Margin = new Thickness(-36, -32, -36, 24),
                Background = new LinearGradientBrush(Colors.Transparent, stateColor, 0)
                    .WithAngle(90, Colors.Transparent, stateColor, Colors.Transparent)
            };
            DetailContent.Children.Add(topAccent);

            // Header row: part number + close
            var headerGrid = new Grid { Margin = new Thickness(0, 0, 0, 24) };
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // One-based position of the key in LeftKeys followed by RightKeys. For example, the
            // third LeftKeys entry shows as MOD.3/8. A key in neither list gives IndexOf −1 and
            // shows as 0. The "/8" is fixed text.
            int partNum = LeftKeys.Concat(RightKeys).ToList().IndexOf(moduleKey) + 1;
            var partLabel = new TextBlock
            {
                Text = $"MOD.{partNum}/8 · {moduleKey.ToUpperInvariant()}",
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 12,
                Foreground = new SolidColorBrush(Color.FromArgb(140, 150, 200, 215)),
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(partLabel, 0);
            headerGrid.Children.Add(partLabel);

            var closeBtn = new Button
            {
                Content = "×", Width = 28, Height = 28,
                Background = Brushes.Transparent,
                BorderBrush = new SolidColorBrush(Color.FromArgb(64, 34, 211, 238)),
                BorderThickness = new Thickness(1),
                Foreground = new SolidColorBrush(Color.FromArgb(178, 150, 200, 215)),
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 14, Cursor = Cursors.Hand,
                HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center
            };
            closeBtn.Click += (s, e) => HideDetailPanel();
            Grid.SetColumn(closeBtn, 1);
            headerGrid.Children.Add(closeBtn);
            DetailContent.Children.Add(headerGrid);

            // Hero: icon + title + status
            var heroRow = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 12) };

            var iconBg = new Border
            {
                Width = 52, Height = 52,
                CornerRadius = new CornerRadius(4),
                Background = new SolidColorBrush(cardBg),
                BorderBrush = new SolidColorBrush(border),
                BorderThickness = new Thickness(1),
                Margin = new Thickness(0, 0, 16, 0)
            };
            // The two following lines rely on BuildIcon returning a Viewbox, which is resized to
            // 28 px inside the 52 px tile.
            iconBg.Child = BuildIcon(moduleKey, new SolidColorBrush(stateColor), 20);
            (iconBg.Child as Viewbox).Width = 28;
            (iconBg.Child as Viewbox).Height = 28;
            heroRow.Children.Add(iconBg);

            var titleStack = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            var titleBlock = new TextBlock
            {
                Text = T("mod_" + moduleKey),
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 26,
                FontWeight = FontWeights.Medium,
                Foreground = new SolidColorBrush(Color.FromRgb(240, 252, 255)),
                LineHeight = 28
            };
            titleStack.Children.Add(titleBlock);

            var statusRow = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new Thickness(0, 6, 0, 0) };
            if (!_detailIsSymptom)
            {
                var dot = new Ellipse { Width = 6, Height = 6, Fill = new SolidColorBrush(stateColor), Margin = new Thickness(0, 0, 6, 0), VerticalAlignment = VerticalAlignment.Center };
                // A drop shadow with zero depth acts as a glow in the state colour around the dot.
                dot.Effect = new DropShadowEffect { Color = stateColor, BlurRadius = 6, ShadowDepth = 0 };
                statusRow.Children.Add(dot);
                var stateLabel = new TextBlock
                {
                    Text = GetStateLabelText(mod.State).ToUpperInvariant(),
                    FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                    FontSize = 12,
                    Foreground = new SolidColorBrush(labelColor),
                    VerticalAlignment = VerticalAlignment.Center
                };
                statusRow.Children.Add(stateLabel);
            }
            // The metric is shown only for modules outside the pre-buy view, and only when Value
            // is not empty and not the "—" placeholder. In pre-buy, the number appears instead as
            // the large score badge further down.
            if (!_detailIsSymptom && !string.IsNullOrEmpty(mod.Value) && mod.Value != "—" && _viewMode != "prebuy")
            {
                var metricLabel = new TextBlock
                {
                    Text = "  ·  " + mod.Value,
                    FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                    FontSize = 14,
                    Foreground = new SolidColorBrush(Color.FromRgb(230, 246, 251)),
                    VerticalAlignment = VerticalAlignment.Center
                };
                statusRow.Children.Add(metricLabel);
            }
            titleStack.Children.Add(statusRow);
            heroRow.Children.Add(titleStack);
            DetailContent.Children.Add(heroRow);

            // Divider under hero
            DetailContent.Children.Add(new Border
            {
                Height = 1,
                Background = new SolidColorBrush(Color.FromArgb(31, 34, 211, 238)),
                Margin = new Thickness(0, 8, 0, 0)
            });

            // — Always: explain
            AddDetailSection(T("whatIs"), "?", stateColor, border, BuildExplainContent(moduleKey, palette), null);

            // — Symptom-specific: causes section (after diagnostic result)
            if (_detailIsSymptom && IsSymptomKey(moduleKey))
            {
                // Until a focused diagnostic has produced an entry in _symptomDiag, a launcher is
                // shown. After that, the causes section replaces it, and it is skipped when
                // BuildSymptomCausesContent returns null.
                if (!_symptomDiag.ContainsKey(moduleKey))
                {
                    AddDetailSection(_lang == "fr" ? "DIAGNOSTIC" : "DIAGNOSTIC", "⌕", stateColor, border,
                        BuildSymptomDiagLauncher(moduleKey, border), null);
                }
                else
                {
                    var causesContent = BuildSymptomCausesContent(moduleKey, palette);
                    if (causesContent != null)
                        AddDetailSection(T("symCauses"), "⊙", stateColor, border, causesContent, null);
                }
            }

            // — Condition: "what to do" for modules and the pre-buy view
            bool isModule = !_detailIsSymptom && _viewMode != "prebuy";
            // Computed here so that the re-run section further down can use it.
            bool isSymptomWithDiag = _detailIsSymptom && IsSymptomKey(moduleKey) && _symptomDiag.ContainsKey(moduleKey);

            // Module view: the advice list is labelled as an observation, and specific advice and
            // care tips follow. Pre-buy view: the advice list is labelled as a recommendation with
            // a check glyph. Both get the "what now" section. Symptoms outside pre-buy get none of
            // these.
            if (isModule || _viewMode == "prebuy")
            {
                var advice = BuildAdviceList(moduleKey, mod.State);
                if (advice != null)
                {
                    var label = isModule ? (_lang == "fr" ? "CONSTAT" : "OBSERVATION") : T("recommend");
                    var glyph = isModule ? "i" : "✓";
                    AddDetailSection(label, glyph, stateColor, border, advice, null);
                }

                if (isModule)
                {
                    var specificAdvice = BuildActionableAdvice(moduleKey, mod);
                    if (specificAdvice != null && specificAdvice.Count > 0)
                    {
                        var adviceStack = new StackPanel();
                        foreach (var tip in specificAdvice)
                            adviceStack.Children.Add(BuildAdviceItem(tip, palette));
                        AddDetailSection(T("recommend"), "✓", stateColor, border, adviceStack, null);
                    }

                    var careTips = BuildCareTipsBlock(moduleKey);
                    if (careTips != null)
                    {
                        // Care tips use a fixed yellow for accent and border instead of the state
                        // palette.
                        var yellow = Color.FromRgb(245, 200, 50);
                        AddDetailSection(_lang == "fr" ? "POUR L'ENTRETENIR" : "TO MAINTAIN IT", "✦", yellow, yellow, careTips, null);
                    }
                }

                // "Now what?" actionable section
                var adviceNow = BuildAdviceNowSection(moduleKey);
                if (adviceNow != null)
                    AddDetailSection(_lang == "fr" ? "ET MAINTENANT ?" : "WHAT NOW?", "→", stateColor, border, adviceNow, null);
            }

            // Large score for prebuy
            if (_viewMode == "prebuy" && !string.IsNullOrEmpty(mod.Value) && mod.Value != "—")
            {
                // Takes the first run of digits in Value as the score. For example, "87/100" gives
                // 87. With no digits, or digits too large for an int, no badge is shown.
                var scoreMatch = System.Text.RegularExpressions.Regex.Match(mod.Value, @"\d+");
                if (scoreMatch.Success && int.TryParse(scoreMatch.Value, out int score))
                {
                    // An 80 px circle (corner radius equal to half its size) filled with the state
                    // colour at alpha 30 and outlined in the full colour.
                    var scoreBar = new Border
                    {
                        Width = 80, Height = 80,
                        CornerRadius = new CornerRadius(40),
                        Background = new SolidColorBrush(Color.FromArgb(30, stateColor.R, stateColor.G, stateColor.B)),
                        BorderBrush = new SolidColorBrush(stateColor),
                        BorderThickness = new Thickness(2),
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                        Margin = new Thickness(0, 28, 0, 4)
                    };
                    scoreBar.Effect = new DropShadowEffect { Color = stateColor, BlurRadius = 18, ShadowDepth = 0, Opacity = 0.4 };
                    var scoreStack = new StackPanel { HorizontalAlignment = System.Windows.HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
                    scoreStack.Children.Add(new TextBlock
                    {
                        Text = score.ToString(),
                        FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                        FontSize = 22, FontWeight = FontWeights.Bold,
                        Foreground = new SolidColorBrush(stateColor),
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Center
                    });
                    scoreStack.Children.Add(new TextBlock
                    {
                        Text = "/100",
                        FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                        FontSize = 11,
                        Foreground = new SolidColorBrush(Color.FromArgb(160, stateColor.R, stateColor.G, stateColor.B)),
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Center
                    });
                    scoreBar.Child = scoreStack;
                    DetailContent.Children.Add(scoreBar);
                }
            }

            // Re-run diagnostic button
            if (isSymptomWithDiag)
            {
                // A Border used as a button. Hover switches the background alpha between 30 and
                // 60, and releasing the left button reruns TriggerFocusedDiagnostic for this
                // symptom.
                var rerunPanel = new StackPanel();
                var rerunBtn = new Border
                {
                    Background = new SolidColorBrush(Color.FromArgb(30, 34, 211, 238)),
                    BorderBrush = new SolidColorBrush(Color.FromArgb(120, 34, 211, 238)),
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(3),
                    Padding = new Thickness(16, 9, 16, 9),
                    Cursor = Cursors.Hand,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left
                };
                rerunBtn.Child = new TextBlock
                {
                    Text = _lang == "fr" ? "↻ RELANCER LE DIAGNOSTIC" : "↻ RE-RUN DIAGNOSTIC",
                    FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                    FontSize = 12, FontWeight = FontWeights.Medium,
                    Foreground = new SolidColorBrush(Color.FromArgb(220, 34, 211, 238))
                };
                rerunBtn.MouseEnter += (s, e) => rerunBtn.Background = new SolidColorBrush(Color.FromArgb(60, 34, 211, 238));
                rerunBtn.MouseLeave += (s, e) => rerunBtn.Background = new SolidColorBrush(Color.FromArgb(30, 34, 211, 238));
                rerunBtn.MouseLeftButtonUp += (s, e) => TriggerFocusedDiagnostic(moduleKey);
                rerunPanel.Children.Add(rerunBtn);
                AddDetailSection(_lang == "fr" ? "RELANCER" : "RE-RUN", "↻", stateColor, border, rerunPanel, null);
            }

            // Techspecs footer
            if (!string.IsNullOrEmpty(mod.TechSpecs))
            {
                // Passing DetailTechContent as the last argument places this section in the
                // separate footer container. All other sections pass null.
                DetailTechFooter.Visibility = Visibility.Visible;
                AddDetailSection(T("techSpecs"), "⌬", stateColor, border,
                    BuildTechSpecsContent(mod, palette), DetailTechContent);
            }
        }

        /// <summary>
        /// Builds the intro text and call-to-action shown for a symptom without a diagnostic
        /// result. glowColor is the state border colour and sets the button outline.
        /// </summary>
        private StackPanel BuildSymptomDiagLauncher(string symptomKey, Color glowColor)
        {
            bool fr = _lang == "fr";
            var stack = new StackPanel();

            stack.Children.Add(new TextBlock {
                Text = fr
                    ? "Croise ton ressenti avec les vraies mesures hardware pour identifier la cause probable et te donner des actions concrètes."
                    : "Cross-references your experience with hardware measurements to identify the likely cause and suggest concrete actions.",
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 14, Foreground = new SolidColorBrush(Color.FromArgb(220, 198, 230, 240)),
                TextWrapping = TextWrapping.Wrap, LineHeight = 22, Margin = new Thickness(0, 0, 0, 14)
            });

            var btn = new Border {
                Background = new SolidColorBrush(Color.FromArgb(40, 34, 211, 238)),
                BorderBrush = new SolidColorBrush(glowColor), BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(3), Padding = new Thickness(20, 12, 20, 12),
                Cursor = Cursors.Hand, HorizontalAlignment = HorizontalAlignment.Left
            };
            btn.Child = new TextBlock {
                Text = (fr ? "🔍 LANCER UN DIAGNOSTIC CIBLÉ" : "🔍 RUN TARGETED DIAGNOSTIC") + "  →",
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 13, FontWeight = FontWeights.Medium,
                Foreground = new SolidColorBrush(Color.FromRgb(34, 211, 238))
            };
            // Hover raises the background alpha from 40 to 70 and adds a cyan glow. Leaving
            // restores the alpha and removes the glow.
            btn.MouseEnter += (s, e) => {
                btn.Background = new SolidColorBrush(Color.FromArgb(70, 34, 211, 238));
                btn.Effect = new DropShadowEffect { Color = Color.FromRgb(34, 211, 238), BlurRadius = 16, ShadowDepth = 0, Opacity = 0.7 };
            };
            btn.MouseLeave += (s, e) => {
                btn.Background = new SolidColorBrush(Color.FromArgb(40, 34, 211, 238));
                btn.Effect = null;
            };
            // Releasing the left button starts TriggerFocusedDiagnostic for this symptom.
            // BuildDetailContent places the returned stack in the DIAGNOSTIC section.
            btn.MouseLeftButtonUp += (s, e) => TriggerFocusedDiagnostic(symptomKey);
            stack.Children.Add(btn);
            return stack;
        }
    }
}
