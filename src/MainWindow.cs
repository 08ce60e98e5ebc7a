/*
 * Derives symptom cards, a 0-100 score and a verdict from scan data held in shared window state,
 * saves each scan to history, offers and installs app updates, and runs a two-step screenshot
 * guide. The symptom methods read _sysInfo, _startupEntries and _diagnosticResults, and they write
 * State, Value and TechSpecs into _moduleData entries. ComputeSymptomScore reads those states, or
 * the card Values in prebuy mode. UpdateVerdictText and SaveHistoryEntry both take a 0-100 score
 * like the one it returns. CheckAppUpdateAsync must store _updateInfo before the install button
 * can act. The capture guide builds its overlay once, swaps each step's content into one card, and
 * then hands off to the feedback overlay, where a polled coach mark rings its Browse button.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Linq;
using System.Management;
using System.ServiceProcess;
using System.Collections;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using DiagHubv2.Models;
using DiagHubv2.Services;

namespace DiagHubv2
{
    public partial class MainWindow : Window
    {
        // ═══════════════════════════════════════════════════════════════════
        // SYMPTOMS — démarrage lent, bruit, score global
        // ═══════════════════════════════════════════════════════════════════

        private void ComputeBootSymptom()
        {
            var data = _moduleData["boot"];
            var fr = _lang == "fr";
            // An unknown drive type counts as mechanical here, while ComputeNoiseSymptom assumes
            // an SSD, so missing disk info leans this card toward a warning.
            bool hasSsd = _sysInfo?.HasSsd ?? false;
            // -1 marks a startup list that was never loaded, which is different from zero enabled
            // entries.
            int startupCount = _startupEntries?.Count(e => e.IsEnabled) ?? -1;
            int ramGb = ParseRamGb(_sysInfo?.RamGb);
            // With no startup data the card is unknown and Value is left as it was.
            if (startupCount < 0)
            {
                data.State = "unknown";
            }
            else
            {
                data.Value = startupCount.ToString();
                // Only a mechanical drive with more than 20 startup programs is critical.
                // Otherwise any one of no SSD, more than 10 programs, or 1 to 3 GB of RAM gives
                // warn. For example, an SSD with 25 programs is warn and an HDD with 15 is warn.
                // An SSD with 8 programs and 8 GB matches nothing, so State keeps its prior value.
                if (!hasSsd && startupCount > 20) data.State = "crit";
                else if (!hasSsd || startupCount > 10 || (ramGb > 0 && ramGb < 4)) data.State = "warn";
            }
            // TechSpecs is one line of parts joined by " | ", such as "Drive : SSD | Startup
            // programs : 8 | RAM : 16 Go". The drive part is always present and the others appear
            // only when known. The RAM unit stays "Go" in both languages.
            var specs = new List<string>
            {
                (fr ? "Disque" : "Drive") + " : " + (hasSsd ? "SSD" : fr ? "Mécanique (HDD)" : "Mechanical (HDD)")
            };
            if (startupCount >= 0)
                specs.Add((fr ? "Programmes auto" : "Startup programs") + " : " + startupCount);
            if (ramGb > 0)
                specs.Add((fr ? "Mémoire (RAM)" : "RAM") + " : " + ramGb + " Go");
            data.TechSpecs = string.Join(" | ", specs);
        }

        private void ComputeNoiseSymptom()
        {
            var data = _moduleData["noise"];
            var fr = _lang == "fr";
            // Here an unknown disk type defaults to SSD, so missing info does not add a
            // clicking-drive cause.
            bool hasSsd = _sysInfo?.HasSsd ?? true;
            // -1 means no temperature was found, and it never passes the > 80 tests below.
            int temp = ParseTempCelsius();
            // State is reset on each call and can only become warn, so this card has no ok
            // outcome.
            data.State = "unknown";
            if (!hasSsd || temp > 80) data.State = "warn";
            var causes = new List<string>();
            if (!hasSsd)
                causes.Add(fr ? "Disque mécanique (cliquetis possible)" : "Mechanical drive (clicking possible)");
            if (temp > 80)
                causes.Add((fr ? "Ventilateur fort (température " : "Loud fan (temperature ") + temp + " °C)");
            // An empty cause list still produces a line, so TechSpecs always gets text.
            if (causes.Count == 0)
                causes.Add(fr ? "Aucune cause logicielle détectée" : "No software cause detected");
            data.TechSpecs = (fr ? "Causes possibles" : "Possible causes") + " : " + string.Join(" / ", causes);
        }

        // Calcule le score 0-100 : en mode achat, moyenne des valeurs des cartes ;
        // sinon 100 moins les pénalités des cartes matérielles en alerte.
        private int ComputeSymptomScore()
        {
            // Prebuy mode ignores states and averages the first integer found in each card's Value
            // across LeftKeys and RightKeys. Values with no digits, such as "-", are skipped
            // rather than counted as zero. Integer division truncates, so "72" and "85 %" give 157
            // / 2 = 78. If no card has a number the result is 0.
            if (_viewMode == "prebuy")
            {
                int sum = 0, count = 0;
                foreach (var key in LeftKeys.Concat(RightKeys))
                {
                    if (!_moduleData.ContainsKey(key)) continue;
                    var m = System.Text.RegularExpressions.Regex.Match(_moduleData[key].Value ?? "", @"(\d+)");
                    int v;
                    if (m.Success && int.TryParse(m.Value, out v))
                    {
                        sum += v;
                        count++;
                    }
                }
                return count > 0 ? sum / count : 0;
            }

            // Health mode starts at 100 and subtracts each hardware card's crit or warn penalty;
            // ok, unknown and missing cards cost nothing. For example, storage crit (30) plus
            // temperature warn (12) gives 58.
            int score = 100;

            // Critique enleve le plus de points (sur l'ensemble 0-100)
            foreach (var key in HardwareKeys)
            {
                if (!_moduleData.ContainsKey(key)) continue;
                var state = _moduleData[key].State;
                var penalty = PenaltyForCard(key);
                if (state == "crit") score -= penalty.Crit;
                else if (state == "warn") score -= penalty.Warn;
            }
            // Penalties can add up past 100, since all eight laptop cards critical total 156, so
            // the result is clamped at 0.
            return Math.Max(0, score);
        }

        /// <summary>
        /// Returns the (critical, warning) points a card deducts. Keys without their own case, such
        /// as memory, cpu and gpu, cost 10 and 5.
        /// </summary>
        private static (int Crit, int Warn) PenaltyForCard(string key)
        {
            switch (key)
            {
                case "storage": return (30, 15);
                case "battery": return (28, 12);
                case "temperature": return (28, 12);
                case "updates": return (25, 10);
                case "startup": return (15, 5);
                default: return (10, 5);
            }
        }

        /// <summary>
        /// Desktops drop the battery card from scoring. The order of keys has no effect on the sum.
        /// </summary>
        private string[] HardwareKeys
        {
            get
            {
                if (!_isDesktop)
                    return new[] { "storage", "memory", "cpu", "gpu", "battery", "temperature", "updates", "startup" };
                return new[] { "storage", "memory", "cpu", "gpu", "temperature", "updates", "startup" };
            }
        }

        // Mapping symptome utilisateur → cartes interpretees en premier
        // Retourne les cles de modules a afficher EN PREMIER pour ce symptome.
        internal static IEnumerable<string> CardsForSymptom(string sym)
        {
            // An unrecognised symptom code gets an empty sequence, so no cards are moved to the
            // front.
            if (sym == "slow") return new[] { "storage", "memory", "cpu", "startup" };
            if (sym == "hot") return new[] { "temperature", "gpu" };
            if (sym == "battery") return new[] { "battery" };
            if (sym == "crash") return new[] { "updates" };
            if (sym == "boot") return new[] { "startup", "storage" };
            if (sym == "noise") return new[] { "temperature", "storage" };
            return new string[0];
        }

        private static int ParseRamGb(string ramStr)
        {
            // Returns -1 for null, empty or "-" input and for text without digits. Only the first
            // run of digits is read, so "15.9 GB" gives 15.
            if (string.IsNullOrEmpty(ramStr) || ramStr == "-") return -1;
            var m = System.Text.RegularExpressions.Regex.Match(ramStr, @"(\d+)");
            int v;
            return m.Success && int.TryParse(m.Value, out v) ? v : -1;
        }

        /// <summary>
        /// Parses the same way as ParseRamGb, taking the first run of digits or -1, so "87 %" gives
        /// 87.
        /// </summary>
        private static int ParseHealthPercent(string healthStr)
        {
            if (string.IsNullOrEmpty(healthStr) || healthStr == "-") return -1;
            var m = System.Text.RegularExpressions.Regex.Match(healthStr, @"(\d+)");
            int v;
            return m.Success && int.TryParse(m.Value, out v) ? v : -1;
        }

        private int ParseTempCelsius()
        {
            // Scan results win over live sensors. The first result whose category maps to the
            // temperature module and has a real value is used, and its first run of digits is the
            // reading, so "71.6 °C" gives 71.
            var rec = _diagnosticResults.FirstOrDefault(r => CategoryToModule(r.Category) == "temperature" && !string.IsNullOrEmpty(r.Value) && r.Value != "-");
            if (rec != null)
            {
                var m = System.Text.RegularExpressions.Regex.Match(rec.Value, @"(\d+)");
                int v;
                if (m.Success && int.TryParse(m.Value, out v)) return v;
            }
            // The fallback reads live sensors and returns the hottest one, rounded. Any sensor
            // exception is swallowed and treated as no reading.
            try
            {
                var data = SensorsLive.GetSensorsData();
                if (data?.Temperatures != null && data.Temperatures.Count > 0)
                    return (int)Math.Round(data.Temperatures.Max(x => x.Value));
            }
            catch { }
            // -1 means neither source gave a temperature.
            return -1;
        }

        // ═══════════════════════════════════════════════════════════════════
        // SUMMARY
        // ═══════════════════════════════════════════════════════════════════

        internal void UpdateVerdictText(int score)
        {
            var fr = _lang == "fr";
            // The explanation block is refreshed in both modes, so this call comes before the
            // prebuy early return.
            UpdateComprendreBlock();
            if (_viewMode == "prebuy")
            {
                // Prebuy mode has no health verdict, so both lines are cleared instead of keeping
                // text from an earlier health scan.
                VerdictText.Text = "";
                VerdictSubText.Text = "";
                return;
            }
            // Scores of 75 and above show the all-good texts, 45 to 74 the minor warning, and
            // below 45 the serious ones; for example, 58 shows the minor warning.
            VerdictText.Text = score >= 75 ? T("allGood") : score >= 45 ? T("minorWarning") : T("serious");
            VerdictSubText.Text = score >= 75 ? T("allGoodSub") : score >= 45 ? T("minorWarningSub") : T("seriousSub");
        }

        internal DiagnosticResult GetMainIssue()
        {
            // Results are ranked Critical, Warning, Info, then any other severity. OrderBy is
            // stable, so among equal severities the earliest result in the list is chosen.
            var issue = _diagnosticResults
                .OrderBy(r => r.Severity == ResultSeverity.Critical ? 0 : r.Severity == ResultSeverity.Warning ? 1 : r.Severity == ResultSeverity.Info ? 2 : 3)
                .FirstOrDefault();
            if (issue == null)
            {
                // An empty result list yields a placeholder with Ok severity, so the caller gets
                // an issue even after a clean scan.
                issue = new DiagnosticResult { Title = "Aucun problème majeur", Recommendation = "Continuer l'entretien habituel.", Severity = ResultSeverity.Ok };
            }
            return issue;
        }

        internal string BuildSimpleCause(DiagnosticResult issue)
        {
            // An Ok issue, including the placeholder from GetMainIssue, gets a fixed no-cause
            // sentence. Otherwise the measured value is shown, and the category is named only when
            // there is no value.
            if (issue.Severity == ResultSeverity.Ok) return "Aucune cause bloquante détectée pendant cette analyse.";
            if (!string.IsNullOrEmpty(issue.Value) && issue.Value != "-") return issue.Value;
            return "Le point le plus faible détecté est dans la catégorie " + issue.Category + ".";
        }

        internal string BuildSimpleAction(DiagnosticResult issue)
        {
            // Uses the issue's own recommendation when it has one, and a generic no-urgent-action
            // line otherwise.
            if (!string.IsNullOrEmpty(issue.Recommendation)) return issue.Recommendation;
            return "Aucune action urgente.";
        }

        // ═══════════════════════════════════════════════════════════════════
        // HISTORY — unified logic
        // ═══════════════════════════════════════════════════════════════════

        private void SaveHistoryEntry(int score, string scenarioLabel)
        {
            // Everything runs inside a catch-all, so a failure while building or saving the record
            // never reaches the caller and no entry is written.
            try
            {
                var issue = GetMainIssue();
                bool isPrebuy = _viewMode == "prebuy";
                // Benchmark scores are computed only in prebuy mode. In health mode pre stays null
                // and every pre?. field falls back to -1. A missing _sysInfo is replaced by an
                // empty SystemInfo.
                var pre = isPrebuy ? BenchmarkService.Compute(_sysInfo ?? new SystemInfo()) : null;
                // -1 marks each unknown numeric field. The score goes to HealthScore in health
                // mode or to PowerScore in prebuy mode, and the other one is -1. The critical and
                // warning counts fall back to 0 when there are no results.
                var record = new ScanRecord
                {
                    MachineName = _sysInfo?.MachineName ?? "-",
                    ScanMode = isPrebuy ? "prebuy" : "health",
                    Timestamp = DateTime.Now,
                    CpuName = _sysInfo?.Cpu ?? "-",
                    RamGb = _sysInfo?.RamGb ?? "-",
                    GpuName = _sysInfo?.Gpu ?? "-",
                    HasSsd = _sysInfo?.HasSsd ?? false,
                    HasBattery = _batteryInfo?.HasBattery ?? false,
                    BatteryHealthPct = _batteryInfo?.HealthPercentInt ?? -1,
                    HealthScore = isPrebuy ? -1 : score,
                    PowerScore = isPrebuy ? score : -1,
                    OfficeScore = pre?.Office ?? -1,
                    MediaScore = pre?.Media ?? -1,
                    GamingScore = pre?.Gaming ?? -1,
                    ProScore = pre?.Pro ?? -1,
                    CriticalCount = _diagnosticResults?.Count(r => r.Severity == ResultSeverity.Critical) ?? 0,
                    WarningCount = _diagnosticResults?.Count(r => r.Severity == ResultSeverity.Warning) ?? 0,
                    MainIssue = issue?.Title ?? ""
                };
                if (isPrebuy)
                {
                    record.CpuPct = pre?.CpuPct ?? -1;
                    record.RamPct = pre?.RamPct ?? -1;
                    record.GpuPct = pre?.GpuPct ?? -1;
                    record.StoragePct = pre?.StoragePct ?? -1;
                    // Grades are flattened to "Type:Score:Detected" items joined by "|". A "|"
                    // inside Detected becomes "·" and "\n" becomes " · ", so the separator stays
                    // unambiguous and each item stays on one line.
                    if (_componentGrades != null && _componentGrades.Count > 0)
                        record.ComponentGradesRaw = string.Join("|", _componentGrades.Select(g => g.Type + ":" + g.Score + ":" + (g.Detected ?? "").Replace("|", "·").Replace("\n", " · ")));
                }
                else
                {
                    // Scores des cartes « Diagnostic santé » selon leur état.
                    record.StorageScore = CardScore("storage");
                    record.BatteryCardScore = CardScore("battery");
                    record.TemperatureScore = CardScore("temperature");
                    record.UpdatesScore = CardScore("updates");
                    record.StartupScore = CardScore("startup");
                }
                // Saving is the last step, so it runs only once the whole record has been built.
                PcHistoryService.SaveScan(record);
            }
            catch { }
        }

        /// <summary>
        /// Maps a card state to a fixed score: ok is 90, warn is 50 and crit is 15. Missing data or
        /// any other state, such as unknown, gives -1.
        /// </summary>
        private int CardScore(string key)
        {
            if (_moduleData == null || !_moduleData.ContainsKey(key)) return -1;
            switch (_moduleData[key].State)
            {
                case "ok": return 90;
                case "warn": return 50;
                case "crit": return 15;
                default: return -1;
            }
        }

        private static string CleanCsv(string value)
        {
            // Null becomes an empty string. Semicolons become commas and Environment.NewLine
            // becomes a space, so the value cannot split a semicolon-separated row, and
            // surrounding whitespace is then trimmed.
            return (value ?? "").Replace(";", ",").Replace(Environment.NewLine, " ").Trim();
        }

        // ═══════════════════════════════════════════════════════════════════
        // UPDATE
        // ═══════════════════════════════════════════════════════════════════

        internal async void CheckAppUpdateAsync()
        {
            // A null result leaves the overlay hidden and _updateInfo unchanged.
            var info = await AppUpdateService.CheckAsync();
            if (info == null) return;
            // BtnUpdateInstall_Click reads this field and does nothing while it is null.
            _updateInfo = info;
            UpdateVersionText.Text = "DiagHub v" + info.Version;
            // A size of 0 or less counts as unknown and shows no size line.
            UpdateSizeText.Text = info.FileSizeBytes > 0 ? FormatUpdateSize(info.FileSizeBytes) : "";
            UpdateOverlay.Visibility = Visibility.Visible;
        }

        private void BtnUpdateLater_Click(object sender, RoutedEventArgs e)
        {
            // Only hides the prompt. _updateInfo stays set, so the install button still works if
            // the overlay is shown again.
            UpdateOverlay.Visibility = Visibility.Collapsed;
        }

        private async void BtnUpdateInstall_Click(object sender, RoutedEventArgs e)
        {
            if (_updateInfo == null) return;
            // The buttons are hidden during the download so it cannot be started twice, and the
            // catch block brings them back.
            UpdateButtonsPanel.Visibility = Visibility.Collapsed;
            UpdateProgressText.Visibility = Visibility.Visible;
            try
            {
                string tempDir = Path.GetTempPath();
                string newExePath = Path.Combine(tempDir, "DiagHubv2-update.exe");
                UpdateProgressBar.Visibility = Visibility.Visible;
                UpdateProgressText.Text = "Téléchargement...";
                using (var client = new System.Net.WebClient())
                {
                    client.Headers[System.Net.HttpRequestHeader.UserAgent] = "DiagHub/" + DiagHubv2.Services.ChangelogService.CurrentVersion;
                    // Progress changes are posted through the Dispatcher, so the bar is updated on
                    // the UI thread.
                    client.DownloadProgressChanged += (s, ev) =>
                    {
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            UpdateProgressBar.Value = ev.ProgressPercentage;
                        }));
                    };
                    // Awaiting keeps the window responsive. A download error is thrown here and
                    // handled by the catch below.
                    await client.DownloadFileTaskAsync(_updateInfo.DownloadUrl, newExePath);
                }
                UpdateProgressBar.Visibility = Visibility.Collapsed;
                UpdateProgressText.Text = "Prêt : redémarrage...";
                // A running executable cannot overwrite its own file on Windows, so a batch script
                // does the swap after the app exits. The target is the folder of the running
                // assembly.
                string exeDir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                string batPath = Path.Combine(tempDir, "diaghub-update.bat");
                var sb = new StringBuilder();
                sb.AppendLine("@echo off");
                // The 2-second pause gives this process time to exit and release DiagHubv2.exe
                // before copy overwrites it.
                sb.AppendLine("timeout /t 2 /nobreak > nul");
                sb.AppendLine("copy /y \"" + newExePath + "\" \"" + Path.Combine(exeDir, "DiagHubv2.exe") + "\"");
                sb.AppendLine("start \"\" \"" + Path.Combine(exeDir, "DiagHubv2.exe") + "\"");
                sb.AppendLine("del \"" + newExePath + "\"");
                // %~f0 expands to the script's own full path, so the script deletes itself as its
                // last step.
                sb.AppendLine("del \"%~f0\"");
                File.WriteAllText(batPath, sb.ToString(), Encoding.ASCII);
                ShowInfoDialog("Mise à jour installée", "La mise à jour a bien été installée.\nDiagHub va redémarrer pour la rendre effective.", "Redémarrer");
                // The script is started hidden, and only then does the app save its window
                // placement and shut down, so the 2-second wait covers the exit.
                Process.Start(new ProcessStartInfo("cmd.exe", "/c \"" + batPath + "\"")
                {
                    UseShellExecute = false,
                    CreateNoWindow = true
                });
                SaveWindowPlacement();
                Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                // On any failure the message is shown and the buttons return, so the user can
                // retry or dismiss.
                UpdateProgressText.Text = "Erreur : " + ex.Message;
                UpdateButtonsPanel.Visibility = Visibility.Visible;
                UpdateProgressBar.Visibility = Visibility.Collapsed;
            }
        }

        private static string FormatUpdateSize(long bytes)
        {
            // Below 1 MiB the size is shown in whole KiB by integer division, so 524288 bytes
            // gives "~512 Ko". Larger sizes use MiB with one decimal in the current culture, so
            // 5242880 bytes gives "~5.0" or "~5,0 Mo".
            if (bytes < 1048576L) return "~" + (bytes / 1024L) + " Ko à télécharger";
            return "~" + (bytes / 1048576.0).ToString("F1") + " Mo à télécharger";
        }

        // ═══════════════════════════════════════════════════════════════════
        // GUIDE INTERACTIF « FAIRE UNE CAPTURE D'ÉCRAN »
        // Deux étapes guidées dans l'app (étape 1 : F12, étape 2 : revue d'un
        // signalement + Parcourir coachée). Overlay peint à la volée.
        // ═══════════════════════════════════════════════════════════════════

        internal void ShowCaptureGuide()
        {
            // The overlay is built only on first use. Later calls reuse it and just replace the
            // card's content.
            EnsureCaptureGuideOverlay();
            _captureGuideCard.Child = BuildCaptureGuideStep1();
            RevealCaptureGuideCard();
        }

        private void ShowCaptureGuideStep2()
        {
            // Needs the card that ShowCaptureGuide created first, because this only swaps the
            // content.
            _captureGuideCard.Child = BuildCaptureGuideStep2();
            RevealCaptureGuideCard();
        }

        internal void HideCaptureGuide()
        {
            // Does nothing if the guide was never built. The overlay is collapsed, not removed, so
            // it can be shown again.
            if (_captureGuideOverlay == null) return;
            _captureGuideOverlay.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Both steps share the flow shell: a top bar whose close button hides the guide, a text
        /// body, and a footer with a primary and a secondary action. Step 1's primary action moves
        /// on to step 2.
        /// </summary>
        private UIElement BuildCaptureGuideStep1()
        {
            var fr = _lang == "fr";
            var body = new StackPanel { Margin = new Thickness(36, 2, 36, 0) };
            body.Children.Add(FlowMascot());
            body.Children.Add(FlowKicker(fr ? "CAPTURE D'ÉCRAN · 1/2" : "SCREENSHOT · 1/2"));
            body.Children.Add(FlowBigTitle(fr ? "Photographier ton écran" : "Snapshot your screen"));
            body.Children.Add(FlowSoftText(fr
                ? "Quand tu veux montrer ce que tu vois à l'écran, presse la touche F12 ou Imp.écr (en haut de ton clavier). Tu peux fermer ce guide avant : ça marche partout dans DiagHub."
                : "Whenever you want to show what's on your screen, press F12 or PrtScn (top of your keyboard). You can close this guide first: it works anywhere in DiagHub."));
            body.Children.Add(FlowSoftText(fr
                ? "L'image est enregistrée toute seule dans Documents\\DiagHub\\Captures, et copiée pour que tu puisses la coller où tu veux."
                : "The image is saved automatically in Documents\\DiagHub\\Captures, and copied so you can paste it anywhere."));
            return BuildFlowShell(BuildFlowTopBar(HideCaptureGuide), body,
                BuildFlowFooter(fr ? "Et après ?  →" : "What's next?  →", ShowCaptureGuideStep2,
                    fr ? "Fermer" : "Close", HideCaptureGuide));
        }

        private UIElement BuildCaptureGuideStep2()
        {
            var fr = _lang == "fr";
            var body = new StackPanel { Margin = new Thickness(36, 2, 36, 0) };
            body.Children.Add(FlowMascot());
            body.Children.Add(FlowKicker(fr ? "CAPTURE D'ÉCRAN · 2/2" : "SCREENSHOT · 2/2"));
            body.Children.Add(FlowBigTitle(fr ? "La joindre à un retour" : "Attach it to feedback"));
            body.Children.Add(FlowSoftText(fr
                ? "Ouvre « Faire un retour », puis clique « Parcourir… » : le dossier de tes captures s'ouvre directement, tu n'as plus qu'à choisir la bonne."
                : "Open \"Send feedback\", then click \"Browse…\": your screenshots folder opens straight away, just pick the right one."));
            // Step 2's primary action leaves the guide for the feedback form, and its secondary
            // action only closes the guide.
            return BuildFlowShell(BuildFlowTopBar(HideCaptureGuide), body,
                BuildFlowFooter(fr ? "Ouvrir « Faire un retour »" : "Open \"Send feedback\"", OpenFeedbackFromGuide,
                    fr ? "Plus tard" : "Later", HideCaptureGuide));
        }

        private void OpenFeedbackFromGuide()
        {
            // Order matters. The feedback overlay must be shown before coaching starts, because
            // the coach mark waits for it to be visible and laid out.
            HideCaptureGuide();
            ShowFeedbackOverlay();
            CoachMarkParcourir();
        }

        // Met en évidence le bouton "Parcourir…" (anneau cyan + bulle d'aide).
        private void CoachMarkParcourir()
        {
            // Stops any earlier poll, so only one timer can draw the coach mark.
            _coachTimer?.Stop();
            int tries = 0;
            // The Browse button has no size until layout runs after the overlay opens, so this
            // polls every 50 ms. It draws once the button has a width, and gives up without
            // drawing on the 13th tick, about 650 ms.
            var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(50) };
            // Kept in the field so ClearCaptureCoach can stop a pending poll.
            _coachTimer = timer;
            timer.Tick += (s, e) =>
            {
                tries++;
                if (FeedbackOverlay.Visibility == Visibility.Visible && BtnFeedbackAttachImage != null
                    && BtnFeedbackAttachImage.ActualWidth > 0)
                {
                    timer.Stop();
                    DrawCaptureCoach();
                }
                else if (tries > 12)
                {
                    timer.Stop();
                }
            };
            timer.Start();
        }

        private void DrawCaptureCoach()
        {
            // Any failure while drawing clears whatever was already added and collapses the layer.
            try
            {
                // Removes any previous ring and tip but keeps the layer visible, since it is shown
                // again at the end.
                ClearCaptureCoach(false);
                var btn = BtnFeedbackAttachImage;
                if (btn == null || btn.ActualWidth <= 0) return;
                var fr = _lang == "fr";
                var cyanAccent = Color.FromRgb(34, 211, 238);   // cyan DiagHub
                // Button position relative to RootGrid; the ring and tip are placed with margins
                // measured from this origin.
                var origin = btn.TranslatePoint(new Point(0, 0), RootGrid);
                // The ring is 6 px larger than the button on every side. Its top-left corner is
                // clamped at 0, so it does not get negative margins.
                double w = btn.ActualWidth + 12, h = btn.ActualHeight + 12;
                double bx = Math.Max(0, origin.X - 6), by = Math.Max(0, origin.Y - 6);

                // IsHitTestVisible is false on the ring and the tip, so clicks pass through to the
                // button underneath.
                var ring = new Border
                {
                    BorderBrush = new SolidColorBrush(cyanAccent), BorderThickness = new Thickness(2),
                    CornerRadius = new CornerRadius(6), Width = w, Height = h,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Top,
                    Margin = new Thickness(bx, by, 0, 0),
                    IsHitTestVisible = false,
                    Effect = new System.Windows.Media.Effects.DropShadowEffect
                    {
                        Color = cyanAccent, BlurRadius = 22, ShadowDepth = 0, Opacity = 0.85
                    }
                };
                // The ring's glow pulses between opacity 0.4 and 1 every 850 ms without end, until
                // ClearCaptureCoach removes the animation.
                var pulse = (System.Windows.Media.Effects.DropShadowEffect)ring.Effect;
                var anim = new DoubleAnimation(0.4, 1, new Duration(TimeSpan.FromMilliseconds(850)))
                { AutoReverse = true, RepeatBehavior = RepeatBehavior.Forever };
                pulse.BeginAnimation(System.Windows.Media.Effects.DropShadowEffect.OpacityProperty, anim);
                CaptureCoachLayer.Children.Add(ring);

                var tip = new Border
                {
                    Background = new SolidColorBrush(Color.FromRgb(12, 22, 32)),
                    BorderBrush = new SolidColorBrush(cyanAccent), BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(10), Padding = new Thickness(14, 10, 14, 10),
                    MaxWidth = 300, HorizontalAlignment = HorizontalAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Top, IsHitTestVisible = false,
                    Effect = new System.Windows.Media.Effects.DropShadowEffect
                    {
                        Color = cyanAccent, BlurRadius = 18, ShadowDepth = 0, Opacity = 0.5
                    },
                    Child = new TextBlock
                    {
                        Text = fr ? "Tes captures sont déjà ici. Clique « Parcourir… » et choisis la dernière."
                                  : "Your screenshots are already here. Click \"Browse…\" and pick the latest.",
                        TextWrapping = TextWrapping.Wrap,
                        FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                        FontSize = 13, FontWeight = FontWeights.Medium,
                        Foreground = new SolidColorBrush(Color.FromRgb(197, 242, 251))
                    }
                };
                // The tip sits 64 px above the ring. If that would put it within 8 px of the top,
                // it moves 10 px below the ring instead; for example, by = 40 gives -24, so ty
                // becomes 40 + h + 10.
                double ty = by - 64;
                if (ty < 8) ty = by + h + 10;
                tip.Margin = new Thickness(bx, ty, 0, 0);
                CaptureCoachLayer.Children.Add(tip);
                CaptureCoachLayer.Visibility = Visibility.Visible;
            }
            catch { ClearCaptureCoach(); }
        }

        private void ClearCaptureCoach(bool collapse = true)
        {
            // Also stops a pending poll, so it cannot draw a coach mark after clearing.
            _coachTimer?.Stop();
            if (CaptureCoachLayer == null) return;
            // The endless glow animations are detached by passing null before the elements are
            // dropped, so their clocks stop.
            foreach (UIElement child in CaptureCoachLayer.Children)
            {
                var b = child as Border;
                if (b?.Effect is System.Windows.Media.Effects.DropShadowEffect pulse)
                    pulse.BeginAnimation(System.Windows.Media.Effects.DropShadowEffect.OpacityProperty, null);
            }
            CaptureCoachLayer.Children.Clear();
            // collapse is false when redrawing, which keeps the layer visible between clearing and
            // drawing.
            if (collapse) CaptureCoachLayer.Visibility = Visibility.Collapsed;
        }

        private void EnsureCaptureGuideOverlay()
        {
            // The overlay is built once, and later calls return right away.
            if (_captureGuideOverlay != null) return;
            _captureGuideOverlay = new Grid { Visibility = Visibility.Collapsed };
            // Z-index 30 places the guide above RootGrid children that have a lower z-index.
            System.Windows.Controls.Panel.SetZIndex(_captureGuideOverlay, 30);
            // The dim rectangle is hit-testable, so clicks outside the card are caught instead of
            // reaching the window behind it.
            _captureGuideOverlay.Children.Add(new System.Windows.Shapes.Rectangle
            {
                Fill = new SolidColorBrush(Color.FromArgb(210, 4, 7, 13)),
                IsHitTestVisible = true
            });
            var cardBg = new RadialGradientBrush { GradientOrigin = new Point(0.5, 0.0), Center = new Point(0.5, 0.0), RadiusX = 1.1, RadiusY = 1.1 };
            cardBg.GradientStops.Add(new GradientStop(Color.FromRgb(11, 22, 34), 0));
            cardBg.GradientStops.Add(new GradientStop(Color.FromRgb(4, 7, 13), 1));
            // _captureGuideCard is the single container whose Child each step replaces.
            _captureGuideCard = new Border
            {
                MaxHeight = 720,
                Background = cardBg,
                BorderBrush = new SolidColorBrush(Color.FromArgb(70, 34, 211, 238)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(12),
                Effect = new System.Windows.Media.Effects.DropShadowEffect
                {
                    Color = Color.FromRgb(34, 211, 238), BlurRadius = 36, ShadowDepth = 0, Opacity = 0.45
                }
            };
            // The card sits in a fixed 540-px-wide host centered in the window, with four corner
            // brackets layered over it.
            var host = new Grid { Width = 540, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            host.Children.Add(_captureGuideCard);
            var cyanAccent = Color.FromRgb(34, 211, 238);   // cyan DiagHub
            host.Children.Add(BuildCornerBracket(true, true, cyanAccent));
            host.Children.Add(BuildCornerBracket(true, false, cyanAccent));
            host.Children.Add(BuildCornerBracket(false, true, cyanAccent));
            host.Children.Add(BuildCornerBracket(false, false, cyanAccent));
            _captureGuideOverlay.Children.Add(host);
            // The overlay is attached to RootGrid while still collapsed.
            RootGrid.Children.Add(_captureGuideOverlay);
        }
    }
}
