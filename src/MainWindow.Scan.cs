/*
 * Runs the diagnostic scan and turns its results into the per-module cards, the final score and
 * the optional pre-purchase report. RunScan starts a BackgroundWorker that gathers system,
 * battery, startup, driver and security data in parallel with bounded waits, then a separate
 * throttle test, and stores everything in shared fields. When the worker finishes, a pool task
 * maps those fields to `_moduleData` for the current view mode, computes the score once, and hands
 * it to OnScanComplete on the UI thread. OnScanComplete sets the scenario, saves history, may ask
 * for report consent before writing the pre-purchase report, starts the anonymous report and
 * counter ping, and animates the score. The mapping methods read fields the worker wrote, so they
 * are only meaningful after a scan's DoWork has completed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using DiagHubv2.Models;
using DiagHubv2.Services;
using WpfApplication = System.Windows.Application;
using WpfKeyEventArgs = System.Windows.Input.KeyEventArgs;
using WpfMouseEventArgs = System.Windows.Input.MouseEventArgs;
using WpfMouseButtonEventArgs = System.Windows.Input.MouseButtonEventArgs;
using WpfMessageBox = System.Windows.MessageBox;
using WpfColor = System.Windows.Media.Color;
using WpfBrush = System.Windows.Media.Brush;
using WpfBrushes = System.Windows.Media.Brushes;
using WpfColorConverter = System.Windows.Media.ColorConverter;
using WpfCornerRadius = System.Windows.CornerRadius;
using WpfThickness = System.Windows.Thickness;
using WpfFontWeights = System.Windows.FontWeights;
using WpfDataFormats = System.Windows.DataFormats;
using WpfDragDropEffects = System.Windows.DragDropEffects;
using WpfDragEventArgs = System.Windows.DragEventArgs;
using WpfPoint = System.Windows.Point;
using WpfClipboard = System.Windows.Clipboard;

namespace DiagHubv2
{
    public partial class MainWindow : Window
    {
        // ═══════════════════════════════════════════════════════════════
        // SCAN v2 : collecte complete puis bascule sur l'ekran resultat
        // ═══════════════════════════════════════════════════════════════
        internal void RunScan()
        {
            // Resets the per-scan state before anything runs, so flags, symptom results and the
            // saved report path from a previous scan don't leak into this one; AppendAvis and
            // BuildAndSavePrebuyReport set the report path and count again.
            ShowScanSweep(true);
            VerdictText.Text = T("scanning");
            VerdictSubText.Text = "";
            _scanStartTime    = DateTime.Now;
            _optimizeProposalShown = false;
            _symptomResults.Clear();
            _lastReportSymptomCount = -1;
            _lastReportPath = "";

            // A fresh worker is built for each scan. DoWork runs off the UI thread, so it only
            // assigns fields; all control updates happen in RunWorkerCompleted or through the
            // Dispatcher.
            _diagWorker = new BackgroundWorker();
            // The five data collections and the throttle test all start at once. The shared 3 s
            // wait covers the five collections, and the throttle test then gets its own wait,
            // which starts only after the first one ends.
            _diagWorker.DoWork += (s, args) =>
            {
                // Chaque collecte tourne en parallele et est limitee : totalite
                // des collectes bornee a ~3 s (backstop dessous).
                var tSys  = Task.Run(SystemInfoService.GetSystemInfo);
                var tBat  = Task.Run(SystemInfoService.GetBatteryInfo);
                var tStart= Task.Run(SystemInfoService.GetStartupEntries);
                var tDrv  = Task.Run(SystemInfoService.GetDriverInfo);
                var tSec  = Task.Run(SecurityService.GetSecurityStatus);
                // Test de bridage thermique : ~5 s
                var tThr  = Task.Run(() => ThrottleDetectionService.Detect(5000));

                // Attente commune bornee a 3 s (les collectes tournent deja en
                // parallele depuis le demarrage de la tache : total clampe a 3 s)
                Task.WhenAll(tSys, tBat, tStart, tDrv, tSec).Wait(TimeSpan.FromSeconds(3));

                // A collection still running after the shared wait is replaced by an empty default
                // object, so the analysis below always gets a value. If a task failed instead, the
                // wait or Result throws, and BackgroundWorker passes that exception to
                // RunWorkerCompleted as args.Error.
                _sysInfo           = tSys.IsCompleted  ? tSys.Result  : new SystemInfo();
                _batteryInfo       = tBat.IsCompleted  ? tBat.Result  : new BatteryInfo();
                _startupEntries    = tStart.IsCompleted? tStart.Result: new List<StartupEntry>();
                _driverResult      = tDrv.IsCompleted  ? tDrv.Result  : new DriverResult();
                _securityInfo      = tSec.IsCompleted  ? tSec.Result  : new SecurityInfo();

                // Attente du thermique SEPAREE, bornee a 6,5 s : le test dure ~5 s,
                // donc la borne de 3 s ne convient pas.
                // Si ca deborde vraiment (machine lente), on garde ce qu'il y a.
                try { tThr.Wait(TimeSpan.FromSeconds(6.5)); } catch { }
                // Null means the throttle test had not finished in time. The temperature section
                // of MapToHardware treats a null result as "no throttle data" and then relies on
                // the sensor reading alone.
                _lastThrottleResult = tThr.IsCompleted ? tThr.Result : null;

                // Runs on the worker thread using the fields assigned just above. The
                // null-forgiving operators rely on each field having received either a task result
                // or a default object.
                _diagnosticResults = SystemInfoService.AnalyzeAndRecommend(
                    _sysInfo!, _batteryInfo!, _startupEntries!, _driverResult!);
            };

            _diagWorker.RunWorkerCompleted += (s, args) =>
            {
                // On failure the sweep and progress timer stop and the launch button is re-enabled
                // with a retry label. No results are mapped and no score is shown.
                if (args.Error != null)
                {
                    VerdictText.Text = "Erreur · Error";
                    VerdictSubText.Text = args.Error.Message;
                    ShowScanSweep(false);
                    _scoreProgressTimer?.Stop();
                    BtnLaunchAnalysis.IsEnabled = true;
                    BtnLaunchLabel.Text = "RÉESSAYER L'ANALYSE";
                    BtnLaunchLabel.Foreground = new SolidColorBrush(Color.FromRgb(34, 211, 238));
                    return;
                }

                // Etendre les resultats aux autres panels (background pour libérer UI thread)
                // Puis invoke UI pour afficher le resultat
                Task.Run(() => {
                    // Mapping and scoring run on a pool thread so the UI stays responsive;
                    // anything they touch on screen must go through the Dispatcher, as
                    // BuildComponentAnalysis does. Invoke blocks this task until OnScanComplete
                    // has run on the UI thread with the single computed score.
                    MapResultsToModules();
                    int score = ComputeSymptomScore(); // Fait le calcul UNE SEULE FOIS ici
                    Dispatcher.Invoke(() => OnScanComplete(score));
                });
            };

            // Returns immediately; the rest of the scan completes asynchronously through the two
            // handlers above.
            _diagWorker.RunWorkerAsync();
        }

        // Pop-up de consentement au rapport anonyme.
        // La reponse est memorisee.
        internal bool AskScanConsent()
        {
            // The last argument is passed as false to ShowConfirmDialog. Whatever the answer, it
            // is stored through SetConsent, so consent leaves the Unset state and OnScanComplete
            // does not show the pop-up again.
            bool ok = ShowConfirmDialog(
                "Aider à améliorer DiagHub",
                "DiagHub peut envoyer un rapport d'analyse anonyme : " +
                "composants et scores, jamais de données personnelles " +
                "ni le nom de ton PC : pour affiner la qualité de " +
                "l'évaluation.\n\nTu pourras changer d'avis à tout " +
                "moment dans le menu ···.",
                "Accepter", "Refuser", false);
            ScanReportService.SetConsent(ok);
            return ok;
        }

        private void OnScanComplete(int score)
        {
            ShowScanSweep(false);
            // The scenario uses the same thresholds as the diagnostic colour below: for example 75
            // gives "green", 74 and 45 give "amber", and 44 gives "red".
            _score    = score;
            _scenario = score >= 75 ? "green" : score >= 45 ? "amber" : "red";

            // Couleur du mode : en mode préachat le vert/jaune/rouge n'a pas le
            // sens "panne" du mode diagnostic : une note "B" sur un 2014 est au
            // mieux sa perf du moment, pas un signal d'alerte.
            WpfColor scoreColor = _viewMode == "prebuy"
                ? GetUsageGradeColor(score)
                : score >= 75 ? Color.FromRgb(52, 211, 153)
                : score >= 45 ? Color.FromRgb(245, 158, 11)
                : Color.FromRgb(239, 68, 68);

            // Only the flag of the mode that just finished is set, so each mode remembers
            // separately whether it has a completed scan.
            if (_viewMode == "prebuy") _scanCompletePrebuy = true; else _scanCompleteHealth = true;

            // Chaque analyse terminée entre dans l'historique « Mes PC évalués ».
            SaveHistoryEntry(score, _scenario);

            ApplyIdleDim(false);

            if (_viewMode == "prebuy")
            {
                // Keeps this scan's SystemInfo in a local, so the delayed timer callback builds
                // the report from the data that produced this score.
                var sysForReport = _sysInfo;
                if (ScanReportService.GetConsent() == ScanReportService.Consent.Unset)
                {
                    // Laisser le temps a l'animation du score final de se poser
                    // avant la pop-up de consentement.
                    var consentTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(1300) };
                    // The timer stops on its first tick so it fires only once. Consent is checked
                    // again because it may have been set during the 1.3 s delay, in which case no
                    // pop-up is shown.
                    consentTimer.Tick += (s, e) =>
                    {
                        consentTimer.Stop();
                        if (ScanReportService.GetConsent() == ScanReportService.Consent.Unset)
                            AskScanConsent();
                        // Called after the pop-up whatever the answer; BuildAndSavePrebuyReport
                        // itself returns early unless consent is Granted.
                        BuildAndSavePrebuyReport(score, scoreColor, sysForReport);
                    };
                    consentTimer.Start();
                }
                else
                {
                    BuildAndSavePrebuyReport(score, scoreColor, sysForReport);
                }
            }

            // Runs off the UI thread. SendScanReport reads fields only, and ScanReportService
            // decides whether anything is actually sent.
            Task.Run(() => SendScanReport(score));

            // Compteur anonyme de scans.
            // Échec réseau silencieux : ne doit jamais bloquer l'affichage.
            Task.Run(() =>
            {
                try
                {
                    // Fire-and-forget counter ping. Setting ServicePointManager.SecurityProtocol
                    // is process-wide, so it also applies to later HttpWebRequest calls. Both
                    // timeouts are 3 s, the response is disposed without being read, and every
                    // exception is swallowed.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                    var request = (HttpWebRequest)WebRequest.Create("https://diaghub-counter.example/increment");
                    request.Method = "POST";
                    request.ContentLength = 0;
                    request.Timeout = 3000;
                    request.ReadWriteTimeout = 3000;
                    request.UserAgent = "DiagHub/scan";
                    using (request.GetResponse()) { }
                }
                catch { }
            });

            // Animation du score final
            SnapScoreToFinal(score, scoreColor);
        }

        // Génère le rapport + avis dès que le consentement est sur "Accepter" (silencieux
        // dès le 1er scan si déjà accepté ; après que la pop-up a été tranchée sinon).
        private void BuildAndSavePrebuyReport(int score, WpfColor scoreColor, SystemInfo? sys)
        {
            // Refused or Unset consent produces no report and leaves `_lastReportPath` empty.
            if (DiagHubv2.Services.ScanReportService.GetConsent()
                != DiagHubv2.Services.ScanReportService.Consent.Granted)
                return;
            // Order matters: AppendAvis saves the report and sets `_lastReportPath`, which
            // ApplyScoreBoxStyle needs in order to find the file to restyle.
            AppendAvis(sys, _symptomResults, score);
            _lastReportSymptomCount = _symptomResults.Count;
            ApplyScoreBoxStyle(score, scoreColor);
        }

        // Rapport anonyme de fin de scan, via ScanReportService : il vérifie lui-même le
        // consentement et ne renvoie pas deux fois le même PC en 24 h. Tourne hors du thread UI
        // (OnScanComplete le lance en tâche) : seuls des champs sont lus, aucun contrôle.
        private void SendScanReport(int score)
        {
            // Reads the field once into a local. The method does nothing if the scan produced no
            // SystemInfo.
            var sys = _sysInfo;
            if (sys == null) return;
            bool prebuy = _viewMode == "prebuy";
            // In pre-purchase mode the numeric score is sent as -1 together with the usage grade
            // letter; in diagnostic mode the score is sent and the grade is null. The symptom keys
            // are copied into a new list.
            ScanReportService.MaybeSendInBackground(sys, BenchmarkService.Compute(sys),
                prebuy ? -1 : score,
                prebuy ? GetUsageGrade(score) : null,
                _symptomResults.Select(r => r.SymptomKey).ToList(),
                _isDesktop);
        }

        // Avis écrit du rapport préachat. Le rapport HTML de l'analyse est enregistré (le même
        // que « Exporter le rapport » rouvre), puis reçoit avant son pied de page la section
        // « Avis avant achat » : note et palier, goulot d'étranglement, valeur marché et
        // symptômes signalés, avec les mêmes seuils que le rapport de performance.
        private void AppendAvis(SystemInfo? sys, List<SymptomAnalysisResult> symptoms, int score)
        {
            // Both the system info and the analysis results are required by SaveReport; without
            // them no report is written and `_lastReportPath` stays as it was.
            if (sys == null || _diagnosticResults == null) return;
            try
            {
                // SaveReport returns the path of the file it wrote. That path is kept so "Export
                // report" and ApplyScoreBoxStyle reuse the same file; missing battery and startup
                // data are replaced by empty defaults.
                _lastReportPath = HtmlReportService.SaveReport(sys, _batteryInfo ?? new BatteryInfo(),
                    _startupEntries ?? new List<StartupEntry>(), _diagnosticResults, _driverResult, symptoms, _securityInfo);
                var (bnName, bnScore, bnImpact) = FindBottleneck(BenchmarkService.Compute(sys));
                var (usedMin, usedMax, newMin, newMax) = EstimateMarketPrice(score);
                // Only Warning and Critical symptoms are listed, each as "label : verdict". When
                // none are flagged, the verdict card shows the "no symptom" sentence instead.
                var flagged = symptoms.Where(s => s.Severity == ResultSeverity.Warning || s.Severity == ResultSeverity.Critical)
                                      .Select(s => s.SymptomLabel + " : " + s.Verdict).ToList();
                // Local helper that builds one card. The heading, value and recommendation are
                // HTML-encoded, while `box` is inserted raw as a CSS class name.
                string AvisCard(string box, string head, string value, string rec) =>
                    $"<div class='card {box}'><h3>{WebUtility.HtmlEncode(head)}</h3><div class='value'>{WebUtility.HtmlEncode(value)}</div><div class='rec'>{WebUtility.HtmlEncode(rec)}</div></div>";

                // Three cards: verdict, bottleneck and market value. The negotiation threshold is
                // the used maximum times 0.87, truncated; for example a used maximum of 400 €
                // gives 348 €.
                var avis = "<h2>Avis avant achat</h2><div class='grid'>"
                    + AvisCard("info-box", "Verdict", $"{GetUsageGrade(score)} · {GetUsageTierLabel(score, true)} · {score}/100",
                        flagged.Count == 0 ? "Aucun symptôme signalé pendant l'analyse." : "À vérifier avant l'achat : " + string.Join(" · ", flagged))
                    + AvisCard("warn-box", "Goulot d'étranglement", $"{bnName} ({GetUsageGrade(bnScore)} · {bnScore}/100)",
                        "Le levier le plus rentable sur ce PC. Impact direct : " + bnImpact)
                    + AvisCard("ok-box", "Valeur marché", $"{usedMin} - {usedMax} € d'occasion",
                        $"{newMin} - {newMax} € neuf équivalent. Au-delà de {(int)(usedMax * 0.87)} € sans garantie : négocie.")
                    + "</div>";
                // The section goes just before the last footer div. If there is no footer it goes
                // before the last `</body>`; if neither is found, LastIndexOf returns -1, Insert
                // throws, and the catch leaves the saved report without the section.
                var html = File.ReadAllText(_lastReportPath);
                int at = html.LastIndexOf("<div class='footer'>", StringComparison.Ordinal);
                File.WriteAllText(_lastReportPath, html.Insert(at < 0 ? html.LastIndexOf("</body>", StringComparison.Ordinal) : at, avis), System.Text.Encoding.UTF8);
            }
            catch { }
        }

        // Le cadre de score du rapport enregistré prend la couleur du mode (en préachat celle de la
        // note d'usage, pas le rouge « panne » du diagnostic) ; son halo garde les paliers du
        // rapport : 0.25 dès 80, 0.20 dès 40, 0.30 en dessous.
        private void ApplyScoreBoxStyle(int score, WpfColor color)
        {
            // Needs the report written by AppendAvis. With no path or no file, the saved report
            // keeps its original style.
            if (string.IsNullOrEmpty(_lastReportPath) || !File.Exists(_lastReportPath)) return;
            try
            {
                // Halo opacity by score: 85 gives 0.25, 50 gives 0.20, and 30 gives 0.30.
                string glow = score >= 80 ? "0.25" : score >= 40 ? "0.20" : "0.30";
                // The colour is written as hex for the border and as decimal RGB for the halo; for
                // example RGB 52, 211, 153 becomes `#34D399` and `rgba(52,211,153,0.20)`.
                string style = $"border-color:#{color.R:X2}{color.G:X2}{color.B:X2};box-shadow:0 0 32px rgba({color.R},{color.G},{color.B},{glow})";
                // Replaces every `score-box` opening tag whose style is in single quotes. A tag
                // written any other way is left unchanged, and any exception leaves the file as it
                // was.
                var html = System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(_lastReportPath),
                    "<div class='score-box' style='[^']*'>", "<div class='score-box' style='" + style + "'>");
                File.WriteAllText(_lastReportPath, html, System.Text.Encoding.UTF8);
            }
            catch { }
        }

        // ─── Mapper les resultats de scan vers les modules symptomes ───

        private void MapResultsToModules()
        {
            // Cleared first so that cards from the other mode's key set don't remain after
            // switching mode.
            _moduleData.Clear();

            if (_viewMode == "prebuy")
                MapToPrebuy();
            else
                MapToHardware();
        }

        private void MapToSymptoms()
        {
            // Seeds the six symptom entries as "ok" with placeholder values. Each Compute method
            // then reads its entry by key, so the seeding must come first, and each method only
            // overrides the fields it has data for.
            var symptomKeys = new[] { "slow", "hot", "battery", "crash", "boot", "noise" };
            foreach (var key in symptomKeys)
                _moduleData[key] = new ModuleData { Key = key, State = "ok", Value = "—", Description = "", TechSpecs = "" };

            ComputeSlowSymptom();
            ComputeHotSymptom();
            ComputeBatterySymptom();
            ComputeCrashSymptom();
            ComputeBootSymptom();
            ComputeNoiseSymptom();
        }

        private void MapToHardware()
        {
            // Seeds the eight hardware entries as "ok". The sections below overwrite them in
            // order, and the startup section is last because its null check returns from the
            // method.
            var hwKeys = new[] { "storage", "memory", "cpu", "gpu", "battery", "temperature", "updates", "startup" };
            foreach (var key in hwKeys)
                _moduleData[key] = new ModuleData { Key = key, State = "ok", Value = "—", Description = "", TechSpecs = "" };

            // Language is read once; every label below chooses French or English from this flag.
            bool fr = _lang == "fr";

            // --- Stockage ---
            var (driveUsage, driveFree, driveSize) = Services.DiskService.GetSystemDriveUsage();
            var storage = _moduleData["storage"];
            // A negative usage means the drive could not be read, which gives "unknown". Otherwise
            // usage above 90 % is critical and 80–90 % is a warning, so 90 gives a warning and 91
            // is critical.
            if (driveUsage >= 0)
            {
                // Free and total are shown when the size is known, otherwise just the usage
                // percent. For example, 200 free of 500 gives "200/500 Go" and "40 % free".
                storage.Value = driveSize > 0 ? $"{driveFree}/{driveSize} Go" : $"{driveUsage} %";
                storage.Description = $"{100 - driveUsage} % {(fr ? "libre" : "free")}";
                if (driveUsage > 90) storage.State = "crit";
                else if (driveUsage >= 80) storage.State = "warn";
            }
            else { storage.State = "unknown"; }
            // The drive type comes only from HasSsd, so a missing SystemInfo shows HDD. The
            // details part is added only when Storage is non-empty and not "-".
            storage.TechSpecs = $"{(fr ? "Type" : "Type")} : {(_sysInfo?.HasSsd == true ? "SSD" : (fr ? "Mécanique (HDD)" : "Mechanical (HDD)"))}" + (!string.IsNullOrEmpty(_sysInfo?.Storage) && _sysInfo?.Storage != "-" ? " | " + (fr ? "Détails" : "Details") + " : " + _sysInfo!.Storage : "");

            // --- Memoire ---
            var mem = _moduleData["memory"];
            // RAM never changes the state, which stays "info". A non-positive parse result shows
            // "—" and leaves the tech specs empty.
            int ramGb = ParseRamGb(_sysInfo?.RamGb);
            mem.Value = ramGb > 0 ? $"{ramGb} Go" : "—";
            mem.State = "info";
            if (ramGb > 0) mem.TechSpecs = RamService.GetRamTechSpecsString(_lang);

            // --- CPU ---
            var cpu = _moduleData["cpu"];
            cpu.Value = ShortenCpuName(_sysInfo?.Cpu);
            cpu.State = "info";
            // "Inconnu" is the value that marks an unknown CPU, and "-" marks unknown cores.
            // Either one suppresses the corresponding spec part.
            if (_sysInfo?.Cpu != null && _sysInfo.Cpu != "Inconnu")
            {
                var specParts = new List<string> { $"{(fr ? "Modèle" : "Model")} : {_sysInfo.Cpu}" };
                if (_sysInfo.CpuCores != "-") specParts.Add($"{(fr ? "Cœurs / Threads" : "Cores / Threads")} : {_sysInfo.CpuCores}");
                cpu.TechSpecs = string.Join(" | ", specParts);
            }

            // --- GPU ---
            var gpu = _moduleData["gpu"];
            gpu.Value = ShortenGpuName(_sysInfo?.Gpu);
            gpu.State = "info";
            if (_sysInfo?.Gpu != null && _sysInfo.Gpu != "Inconnu")
                gpu.TechSpecs = $"{(fr ? "Modèle" : "Model")} : {_sysInfo.Gpu}";

            // --- Batterie ---
            var bat = _moduleData["battery"];
            // A missing BatteryInfo and a machine without a battery are both shown as "unknown"
            // with the desktop text.
            if (_batteryInfo == null || !_batteryInfo.HasBattery)
            {
                bat.State = "unknown";
                bat.Value = "—";
                bat.TechSpecs = fr ? "Aucune batterie détectée (PC fixe)" : "No battery detected (desktop PC)";
            }
            else
            {
                int health = _batteryInfo.HealthPercentInt;
                var batSev = BatteryService.ComputeBatterySeverity(_batteryInfo);
                // The state is "unknown" only when neither health nor cycle count is known.
                // Otherwise the severity from BatteryService sets the state, even when only the
                // cycle count is available.
                if (health < 0 && _batteryInfo.CycleCountInt < 0)
                {
                    bat.State = "unknown";
                }
                else
                {
                    bat.Value = health >= 0 ? $"{health} %" : "—";
                    switch (batSev)
                    {
                        case ResultSeverity.Critical: bat.State = "crit"; break;
                        case ResultSeverity.Warning:  bat.State = "warn"; break;
                        default:                      bat.State = "ok";   break;
                    }
                }
                // Cycles + autonomie si AC absent + capacités
                var techParts = new List<string>();
                // Each spec part appears only when its value is known. Runtime appears only on
                // battery power, because the estimate is only meaningful then.
                if (health >= 0)                          techParts.Add($"{(fr ? "Santé" : "Health")} : {health} %");
                if (_batteryInfo.CycleCountInt >= 0)      techParts.Add($"{(fr ? "Cycles" : "Cycles")} : {_batteryInfo.CycleCountInt}");
                if (_batteryInfo.IsOnBattery && _batteryInfo.EstimatedRunTimeMinutes >= 0)
                    techParts.Add($"{(fr ? "Autonomie" : "Runtime")} : {_batteryInfo.EstimatedRunTimeMinutes} min");
                if (_batteryInfo.DesignCapacity != "-")   techParts.Add($"{(fr ? "Capacité d'origine" : "Design capacity")} : {_batteryInfo.DesignCapacity}");
                if (_batteryInfo.FullCapacity != "-")     techParts.Add($"{(fr ? "Capacité actuelle" : "Full capacity")} : {_batteryInfo.FullCapacity}");
                if (techParts.Count > 0) bat.TechSpecs = string.Join(" | ", techParts);

                // Si AC branche et batterie WARNING/CRITICAL → coupure electrique possible
                if (!_batteryInfo.IsOnBattery && (batSev == ResultSeverity.Warning || batSev == ResultSeverity.Critical))
                    bat.TechSpecs += (bat.TechSpecs.Length > 0 ? "  :  " : "") + (fr
                        ? "Test : débrancher 30s. PC s'éteint immédiatement = batterie à remplacer"
                        : "Test: unplug 30s. If PC shuts off immediately = replace battery");
            }

            // --- Temperature ---
            var temp = _moduleData["temperature"];
            // "Unknown" needs both a missing sensor reading and a throttle result that is missing
            // or has an Unknown reason. A throttle result alone is enough to enter the branch
            // below, with "—" as the value.
            int tempC = ParseTempCelsius();
            var thr = _lastThrottleResult;
            if (tempC < 0 && (thr == null || thr.Reason == ThrottleReason.Unknown))
            {
                temp.State = "unknown";
                temp.TechSpecs = (fr ? "Capteur thermique" : "Thermal sensor") + " : " + (fr ? "non disponible" : "unavailable");
            }
            else
            {
                temp.Value = tempC >= 0 ? $"{tempC} °C" : "—";
                // A detected throttle decides the state by its reason: Thermal is critical and
                // Power is "ok". A detection with any other reason keeps the seeded "ok" and empty
                // specs.
                if (thr != null && thr.Detected)
                {
                    if (thr.Reason == ThrottleReason.Thermal)
                    {
                        temp.State = "crit";
                        temp.TechSpecs = fr
                            ? $"Bridage thermique : freq a {thr.AvgMaxFreqPercent}% sous charge, temp max {thr.MaxTempCelsius:F0}°C : nettoyage/pate thermique recommande"
                            : $"Thermal throttling: freq at {thr.AvgMaxFreqPercent}% under load, max temp {thr.MaxTempCelsius:F0}°C : cleaning/thermal paste recommended";
                    }
                    else if (thr.Reason == ThrottleReason.Power)
                    {
                        temp.State = "ok";
                        temp.TechSpecs = fr
                            ? $"Temp : {tempC}°C : normal. Le processeur se bride un peu (mode eco / batterie), sans rapport avec la chaleur."
                            : $"Temp: {tempC}°C : normal. The CPU throttles a bit (eco mode / battery), unrelated to heat.";
                    }
                }
                else if (thr != null && thr.AvgCpuLoadPercent < 30 && tempC > 75)
                {
                    // Checked before the 90 °C rule, so 78 °C at 20 % load gives the idle-heat
                    // warning, and 92 °C at 10 % load also gets this message rather than the
                    // very-high one.
                    temp.State = "warn";
                    temp.TechSpecs = fr
                        ? $"Chaleur en idle : {tempC}°C avec seulement {thr.AvgCpuLoadPercent}% de charge : refroidissement a verifier"
                        : $"Hot at idle: {tempC}°C with only {thr.AvgCpuLoadPercent}% load : cooling needs check";
                }
                else if (tempC >= 90)
                {
                    // Reached only when the idle-heat test did not apply, for example 91 °C at 60
                    // % load.
                    temp.State = "warn";
                    temp.TechSpecs = fr
                        ? $"Temp tres elevee : {tempC}°C (proche limite). Verifier ventilation/pate thermique."
                        : $"Very high temp: {tempC}°C (near limit). Check cooling/thermal paste.";
                }
                else
                {
                    temp.State = "ok";
                    // The load suffix is added only when a throttle result with a non-negative
                    // load exists.
                    string loadTxt = thr != null && thr.AvgCpuLoadPercent >= 0 ? $" sous {thr.AvgCpuLoadPercent}% de charge" : "";
                    temp.TechSpecs = fr
                        ? $"Temp : {tempC}°C{loadTxt} : comportement thermique normal"
                        : $"Temp: {tempC}°C{loadTxt} : normal thermal behavior";
                }
            }

            // --- Updates (build evalue + statut Windows Update) ---
            var updates = _moduleData["updates"];
            // The checks run in priority order: two or more versions behind, then one behind, then
            // a last check older than 30 days, then up to date. An up-to-date build last checked
            // 31 days ago therefore shows the "check" warning.
            var wu = Services.WindowsUpdateService.GetSummary();
            string buildTxt = wu.CurrentVersionLabel;
            if (wu.CurrentBuild != "-") buildTxt += " (build " + wu.CurrentBuild + ")";
            if (wu.BuildStatus == BuildStatus.TwoOrMoreBehind)
            {
                updates.State = "crit";
                updates.Value = fr ? "Obsolète" : "Outdated";
                updates.TechSpecs = (fr ? "Version Windows en retard de plusieurs versions · " : "Windows several versions behind · ") + buildTxt;
            }
            else if (wu.BuildStatus == BuildStatus.OneBehind)
            {
                updates.State = "warn";
                updates.Value = fr ? "À MAJ" : "Update";
                updates.TechSpecs = (fr ? "Une version Windows de retard · " : "One Windows version behind · ") + buildTxt;
            }
            else if (wu.DaysSinceLastCheck > 30)
            {
                updates.State = "warn";
                updates.Value = fr ? "À vérifier" : "Check";
                updates.TechSpecs = (fr ? "Dernier check Windows Update il y a " : "Last Windows Update check ") + wu.DaysSinceLastCheck + (fr ? " jours · " : " days ago · ") + buildTxt;
            }
            else if (wu.BuildStatus == BuildStatus.UpToDate)
            {
                updates.State = "ok";
                updates.Value = fr ? "À jour" : "Up to date";
                updates.Description = wu.CurrentVersionLabel.Replace("Windows ", "Win ");
                // Relative wording: 0 days gives "today", 1 gives "yesterday", and 5 gives "5
                // days". The text is empty when there is no last successful search or the day
                // count is negative.
                string checkTxt = wu.LastSearchSuccess != null && wu.DaysSinceLastCheck >= 0
                    ? (wu.DaysSinceLastCheck == 0 ? (fr ? "Vérifié aujourd'hui" : "Checked today")
                       : (wu.DaysSinceLastCheck == 1 ? (fr ? "Vérifié hier" : "Checked yesterday")
                          : (fr ? "Vérifié il y a " : "Checked ") + wu.DaysSinceLastCheck + (fr ? " jours" : " days ago")))
                    : "";
                updates.TechSpecs = checkTxt.Length > 0 ? checkTxt + " · " + buildTxt : buildTxt;
            }
            else
            {
                updates.State = "unknown";
                // Any other build status gives "unknown". The service-unavailable prefix is added
                // only when a failure reason was recorded.
                updates.TechSpecs = string.IsNullOrEmpty(wu.FailureReason) ? buildTxt
                    : (fr ? "Service Windows Update indisponible · " : "Windows Update service unavailable · ") + buildTxt;
            }

            // --- Startup ---
            var startup = _moduleData["startup"];
            // No startup data means "unknown". The return is safe only because startup is the last
            // section of the method.
            if (_startupEntries == null)
            {
                startup.State = "unknown";
                return;
            }
            // Only enabled entries count. 16–25 gives a warning and 26 or more is critical, so 15
            // stays "ok".
            int enabled = _startupEntries.Count(e => e.IsEnabled);
            startup.Value = enabled.ToString();
            if (enabled > 25) startup.State = "crit";
            else if (enabled > 15) startup.State = "warn";
            startup.TechSpecs = $"{(fr ? "Programmes au démarrage" : "Startup programs")} : {enabled}";
        }

        /// <summary>
        /// Keeps the text before the first comma, then returns a model token; for example "Intel(R)
        /// Core(TM) i7-13700H CPU" gives "i7-13700H" and "AMD Ryzen 7 5800X 8-Core Processor" gives
        /// "Ryzen 7 5800X". Anything else is cut to 14 characters.
        /// </summary>
        private static string ShortenCpuName(string? fullName)
        {
            if (string.IsNullOrWhiteSpace(fullName) || fullName == "Inconnu") return "—";

            // Prendre la première partie avant la virgule
            string firstPart = fullName.Split(',')[0].Trim();

            // Cas Intel "iX-XXXX" (ex: i5-12400, i7-13700H)
            var m1 = System.Text.RegularExpressions.Regex.Match(firstPart, @"i\d-\w+", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (m1.Success) return m1.Value;

            // Cas AMD "Ryzen X XXXX" (ex: Ryzen 7 5800X, Ryzen 5 3600)
            var m2 = System.Text.RegularExpressions.Regex.Match(firstPart, @"Ryzen\s*\d+\s*\w+", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (m2.Success) return m2.Value;

            return firstPart.Length > 14 ? firstPart.Substring(0, 14) : firstPart;
        }

        /// <summary>
        /// Picks the first comma-separated name that looks dedicated, for example "Intel(R) UHD
        /// Graphics 620, NVIDIA GeForce RTX 4050 Laptop GPU" gives "RTX 4050". Without one, the
        /// first name is used, so an Intel UHD name shows "UHD Graphics". A string of only commas
        /// gives "—".
        /// </summary>
        private static string ShortenGpuName(string? fullName)
        {
            if (string.IsNullOrWhiteSpace(fullName) || fullName == "Inconnu") return "—";

            // Séparer par virgule puis chercher la GPU dédiée (RTX, GTX, RX, Arc, Radeon)
            var parts = fullName.Split(',').Select(g => g.Trim()).Where(g => !string.IsNullOrEmpty(g)).ToList();
            var dedicatedGpu = parts.FirstOrDefault(g =>
                System.Text.RegularExpressions.Regex.IsMatch(g, @"(RTX|GTX|Radeon|\bRX\s*\d|Arc)", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                ?? parts.FirstOrDefault() ?? "—";

            // La GPU dédiée est déjà sélectionnée par le filtre RTX/GTX/Radeon/RX/Arc ci-dessus.
            // Cas NVIDIA / Intel Arc / AMD RDNA (RX 6xxx, RX 7xxx) : "RTX 4050", "GTX 1660", "RX 6700", "Arc A770"
            var m1 = System.Text.RegularExpressions.Regex.Match(dedicatedGpu, @"(RTX|GTX|RX|Arc|UHD|Iris)\s*[\w]+", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (m1.Success) return m1.Value;

            return dedicatedGpu.Length > 14 ? dedicatedGpu.Substring(0, 14) : dedicatedGpu;
        }

        /// <summary>
        /// Seeds the four usage profiles as "unknown", then SetProfile overwrites each one from
        /// BenchmarkService scores computed from the collected SystemInfo (an empty one if none).
        /// </summary>
        private void MapToPrebuy()
        {
            // Le mode préachat remplit les modules par profil d'usage, à partir
            // de ce qu'on collecte déjà : aucune collecte supplémentaire.
            var prebuyKeys = new[] { "office", "media", "gaming", "pro" };
            foreach (var key in prebuyKeys)
                _moduleData[key] = new ModuleData { Key = key, State = "unknown", Value = "—", Description = "", TechSpecs = "" };

            bool fr = _lang == "fr";
            var scores = BenchmarkService.Compute(_sysInfo ?? new SystemInfo());

            string cpuLabel = string.IsNullOrEmpty(scores.CpuMatched) ? (fr ? "CPU non identifié" : "CPU not identified") : scores.CpuMatched;
            string gpuLabel = string.IsNullOrEmpty(scores.GpuMatched) ? (fr ? "GPU non identifié" : "GPU not identified") : scores.GpuMatched;
            string ramLabel = _sysInfo?.RamGb ?? "—";

            void SetProfile(string key, int score)
            {
                var m = _moduleData[key];
                m.Value = score + " / 100";
                m.TechSpecs = $"CPU {scores.CpuPct}%  ·  GPU {scores.GpuPct}%  ·  RAM {scores.RamPct}%  ·  SSD {scores.StoragePct}%";
                // Sous-titre : détail du matériel (lisible sans survoler)
                m.Description = fr ? cpuLabel + "  ·  " + gpuLabel + "  ·  " + ramLabel
                                   : cpuLabel + "  ·  " + gpuLabel + "  ·  " + ramLabel;
                // Same thresholds as the overall scenario: a profile score of 75 is "ok", 45–74 is
                // a warning, and 44 is critical.
                m.State = score >= 75 ? "ok" : score >= 45 ? "warn" : "crit";
            }

            SetProfile("office", scores.Office);
            SetProfile("media", scores.Media);
            SetProfile("gaming", scores.Gaming);
            SetProfile("pro", scores.Pro);

            // Afficher l'analyse par composant
            BuildComponentAnalysis();
        }

        // Analyse par composant (préachat) : une pastille de note par composant sur la carte
        // repliée, le détail (matériel détecté, commentaire) dans le panneau déplié. MapToPrebuy
        // tourne hors du thread UI pendant le scan : l'analyse (WMI) se fait sur place et
        // l'affichage passe par le Dispatcher.
        private void BuildComponentAnalysis()
        {
            // The analysis runs on the calling pool thread and its grades are stored in
            // `_componentGrades`. Invoke then builds the controls synchronously on the UI thread.
            var grades = ComponentAnalysisService.Analyze(_sysInfo ?? new SystemInfo());
            _componentGrades = grades;
            Dispatcher.Invoke(() =>
            {
                bool fr = _lang == "fr";
                // Badges and rows are cleared first so that repeated scans replace the component
                // list instead of appending to it.
                ComponentsCardBadges.Orientation = Orientation.Horizontal;
                ComponentsCardBadges.Children.Clear();
                ComponentsExpandedContent.Children.Clear();
                foreach (var g in grades)
                {
                    // GradeColor returns a colour string that ColorConverter parses. The same hue
                    // is used for the text, for a faint background (alpha 0x1F) and for the border
                    // (alpha 0xB4).
                    var col = (WpfColor)WpfColorConverter.ConvertFromString(ComponentAnalysisService.GradeColor(g.Grade));
                    var label = fr ? g.Label_FR : g.Label_EN;
                    ComponentsCardBadges.Children.Add(new Border
                    {
                        Width = 26, Height = 26,
                        Margin = new WpfThickness(0, 0, 6, 0),
                        CornerRadius = new WpfCornerRadius(3),
                        Background = new SolidColorBrush(WpfColor.FromArgb(0x1F, col.R, col.G, col.B)),
                        BorderBrush = new SolidColorBrush(WpfColor.FromArgb(0xB4, col.R, col.G, col.B)),
                        BorderThickness = new WpfThickness(1),
                        ToolTip = label,
                        Child = new TextBlock
                        {
                            Text = g.Grade,
                            FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                            FontSize = 13, FontWeight = WpfFontWeights.Bold,
                            Foreground = new SolidColorBrush(col),
                            HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center
                        }
                    });

                    // The grade text is docked right and added first, so the label added after it
                    // fills the remaining width of the header.
                    var head = new DockPanel { Margin = new WpfThickness(0, 0, 0, 4) };
                    var gradeTb = new TextBlock
                    {
                        Text = g.Grade + "  ·  " + g.Score + "/100",
                        FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                        FontSize = 12, FontWeight = WpfFontWeights.Bold,
                        Foreground = new SolidColorBrush(col)
                    };
                    DockPanel.SetDock(gradeTb, Dock.Right);
                    head.Children.Add(gradeTb);
                    head.Children.Add(new TextBlock
                    {
                        Text = label.ToUpperInvariant(),
                        FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                        FontSize = 11,
                        Foreground = new SolidColorBrush(WpfColor.FromArgb(0xB4, 0x96, 0xC8, 0xD7))
                    });
                    var row = new StackPanel { Margin = new WpfThickness(0, 0, 0, 14) };
                    row.Children.Add(head);
                    row.Children.Add(new TextBlock
                    {
                        Text = g.Detected,
                        FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                        FontSize = 14, FontWeight = WpfFontWeights.Medium,
                        Foreground = new SolidColorBrush(WpfColor.FromRgb(0xE6, 0xF6, 0xFB)),
                        TextWrapping = TextWrapping.Wrap,
                        Margin = new WpfThickness(0, 0, 0, 4)
                    });
                    row.Children.Add(new TextBlock
                    {
                        Text = fr ? g.Comment_FR : g.Comment_EN,
                        FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                        FontSize = 13, LineHeight = 19,
                        Foreground = new SolidColorBrush(WpfColor.FromArgb(0xC8, 0xC5, 0xF2, 0xFB)),
                        TextWrapping = TextWrapping.Wrap
                    });
                    ComponentsExpandedContent.Children.Add(row);
                }
                // The chevron follows the panel's current visibility, so a rebuild keeps the
                // expanded or collapsed look the user left.
                ComponentsCardChevron.Text = ComponentsExpandedPanel.Visibility == Visibility.Visible ? "▴" : "▾";
                // The card is shown only when the analysis returned at least one component grade.
                ComponentsCard.Visibility = grades.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            });
        }

        // La carte des composants se déplie et se replie au clic.
        private void ComponentsCard_Click(object sender, WpfMouseButtonEventArgs e)
        {
            // Toggles the panel: a click while it is expanded goes through HideComponentsCard, so
            // the mode-dependent hiding also applies.
            if (ComponentsExpandedPanel.Visibility == Visibility.Visible) { HideComponentsCard(); return; }
            ComponentsExpandedPanel.Visibility = Visibility.Visible;
            ComponentsCardChevron.Text = "▴";
        }

        // Replie le détail des composants ; hors préachat la carte elle-même disparaît, l'analyse
        // par composant n'appartenant qu'à ce mode (BuildComponentAnalysis la remontre).
        private void HideComponentsCard()
        {
            ComponentsExpandedPanel.Visibility = Visibility.Collapsed;
            ComponentsCardChevron.Text = "▾";
            // In pre-purchase mode the card stays visible in its collapsed form.
            if (_viewMode != "prebuy") ComponentsCard.Visibility = Visibility.Collapsed;
        }

        // ═══════════════════════════════════════════════════════════════
        // Calcul des symptômes réels
        // ═══════════════════════════════════════════════════════════════
        private void ComputeSlowSymptom()
        {
            // Gathers drive usage, RAM, drive type and enabled startup entries, then sets the
            // state and builds the spec line from them.
            var m = _moduleData["slow"];
            bool fr = _lang == "fr";
            var (driveUsage, _, _) = Services.DiskService.GetSystemDriveUsage();
            int ramGb = ParseRamGb(_sysInfo?.RamGb);
            bool hasSsd = _sysInfo?.HasSsd == true;
            int startupCount = _startupEntries?.Count(e => e.IsEnabled) ?? 0;

            // A RAM value of 0 or less counts as unknown and is ignored. Critical means a drive
            // above 90 %, or known RAM under 4 GB, or an HDD with under 8 GB. Warning means a
            // drive at 80 % or more, under 8 GB, any HDD, or more than 20 startup entries. So 6 GB
            // on an HDD is critical, and 8 GB on an HDD is a warning.
            if (driveUsage > 90 || (ramGb > 0 && ramGb < 4) || (!hasSsd && ramGb > 0 && ramGb < 8))
                m.State = "crit";
            else if (driveUsage >= 80 || (ramGb > 0 && ramGb < 8) || (!hasSsd || startupCount > 20))
                m.State = "warn";
            else if (driveUsage < 0 || ramGb < 0)
                m.State = "unknown";

            var spec = new List<string>();
            // The drive type and startup count are always listed, with 0 entries when startup data
            // is missing; usage and RAM are listed only when known.
            if (driveUsage >= 0) spec.Add((fr ? "Espace utilisé (C:)" : "Used space (C:)") + " : " + driveUsage + " %");
            if (ramGb > 0)       spec.Add((fr ? "Mémoire (RAM)" : "RAM") + " : " + ramGb + " Go");
            spec.Add((fr ? "Type de disque" : "Drive type") + " : " + (hasSsd ? "SSD" : (fr ? "Mécanique (HDD)" : "Mechanical (HDD)")));
            spec.Add((fr ? "Programmes au démarrage" : "Startup programs") + " : " + startupCount);
            m.TechSpecs = string.Join(" | ", spec);
        }

        private void ComputeHotSymptom()
        {
            var m = _moduleData["hot"];
            bool fr = _lang == "fr";
            int tempC = ParseTempCelsius();

            // A negative value means no sensor reading, which gives "unknown" and returns before
            // any value is set.
            if (tempC < 0)
            {
                m.State = "unknown";
                m.TechSpecs = (fr ? "Capteur thermique" : "Thermal sensor") + " : " + (fr ? "non disponible (best-effort ACPI)" : "unavailable (best-effort ACPI)");
                return;
            }

            m.Value = tempC + " °C";
            // Above 85 °C is critical and 70–85 °C is a warning, so 85 gives a warning and 86 is
            // critical.
            if (tempC > 85) m.State = "crit";
            else if (tempC >= 70) m.State = "warn";
            else m.State = "ok";
            m.TechSpecs = (fr ? "Température max" : "Max temperature") + " : " + tempC + " °C";
        }

        private void ComputeBatterySymptom()
        {
            var m = _moduleData["battery"];
            bool fr = _lang == "fr";

            if (_batteryInfo == null || !_batteryInfo.HasBattery)
            {
                m.State = "unknown"; m.Value = "—";
                m.TechSpecs = fr ? "Aucune batterie détectée (PC fixe)" : "No battery detected (desktop PC)";
                return;
            }

            // Unlike MapToHardware, this uses only the parsed health percentage: under 60 is
            // critical and 60–79 is a warning, so 79 gives a warning and 59 is critical.
            int health = ParseHealthPercent(_batteryInfo.HealthPercent);
            if (health < 0)
            {
                m.State = "unknown";
            }
            else
            {
                m.Value = health + " %";
                if (health < 60) m.State = "crit";
                else if (health < 80) m.State = "warn";
                else m.State = "ok";
            }

            var spec = new List<string>();
            if (health >= 0)
                spec.Add((fr ? "Santé" : "Health") + " : " + health + " %");
            if (_batteryInfo.DesignCapacity != "-")
                spec.Add((fr ? "Capacité d'origine" : "Design capacity") + " : " + _batteryInfo.DesignCapacity);
            if (_batteryInfo.FullCapacity != "-")
                spec.Add((fr ? "Capacité actuelle" : "Full capacity") + " : " + _batteryInfo.FullCapacity);
            if (_batteryInfo.Status != "-")
                spec.Add((fr ? "État" : "Status") + " : " + _batteryInfo.Status);
            // When no detail is known, the seeded empty TechSpecs is kept.
            if (spec.Count > 0) m.TechSpecs = string.Join(" | ", spec);
        }

        private void ComputeCrashSymptom()
        {
            var m = _moduleData["crash"];
            bool fr = _lang == "fr";
            // A missing driver result is replaced by an empty one. Any Critical diagnostic result
            // whose category maps to "updates" also makes the crash card critical.
            var drv = _driverResult ?? new DriverResult();
            int errCount = drv.ErrorDeviceCount;
            int oldCount = drv.OldDriverCount;
            bool criticalUpdates = _diagnosticResults.Any(r =>
                CategoryToModule(r.Category) == "updates" && r.Severity == ResultSeverity.Critical);

            // Four or more device errors, or a critical update result, is critical. One to three
            // errors, or more than five old drivers, is a warning. Otherwise "unknown" applies
            // only when the driver status itself is Unknown, so 2 errors give a warning with the
            // value "2 err.".
            if (errCount > 3 || criticalUpdates)
                m.State = "crit";
            else if (errCount >= 1 || oldCount > 5)
                m.State = "warn";
            else if (drv.Status == HealthStatus.Unknown)
                m.State = "unknown";

            // The value shows the error count only when there is at least one error; otherwise the
            // seeded placeholder is kept.
            if (errCount > 0) m.Value = errCount + (fr ? " err." : " err.");
            var spec = new List<string>
            {
                (fr ? "Pilotes en erreur" : "Drivers with errors") + " : " + errCount,
                (fr ? "Pilotes anciens" : "Outdated drivers") + " : " + oldCount
            };
            m.TechSpecs = string.Join(" | ", spec);
        }
    }
}
