/*
 * Reports the local machine's Windows Update state in two tiers: a quick summary read from the
 * registry and the service configuration, and a detailed search through the Windows Update Agent
 * COM API. It also downloads and installs updates. Searches run on pool threads and write into a
 * separate object, which is copied into the returned object only when the search finished within
 * the timeout. The install path searches again, filters by KB number, downloads updates one at a
 * time and then installs them as one batch. COM objects are released in finally blocks, and COM
 * errors become French user messages through TranslateHResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Threading.Tasks;
using DiagHubv2.Models;
using Microsoft.Win32;

namespace DiagHubv2.Services
{
    /// <summary>
    /// Static and stateless apart from the build constants; each search or install creates its own
    /// Windows Update session, so calls do not share COM objects.
    /// </summary>
    internal static class WindowsUpdateService
    {
        // Latest GA builds.
        private const int Win10LatestBuild = 19045; // 22H2
        private const int Win11LatestBuild = 26100; // 24H2
        /// <summary>
        /// Used only to derive the Windows 11 gap in ReadBuildInfo that separates "one release
        /// behind" from "two or more".
        /// </summary>
        private const int Win11PreviousBuild = 22631; // 23H2

        // ===============================================================
        // 1. Fast read-only summary.
        //    Never triggers a full WUApi search.
        // ===============================================================
        public static WindowsUpdateSummary GetSummary()
        {
            // The summary is created before the try block so that fields filled before a failure
            // are still returned alongside FailureReason.
            var s = new WindowsUpdateSummary();
            try
            {
                // Build info is read first, so it is present even if a later step throws.
                ReadBuildInfo(s);
                ReadLastSearchSuccess(s);
                s.IsWsusManaged     = IsWsusManaged();
                s.ServiceAvailable  = IsWuServiceAvailable();
            }
            catch (Exception ex)
            {
                // Only exceptions that escape the helpers land here, because each helper catches
                // its own registry or service errors.
                s.FailureReason = ex.Message;
            }
            return s;
        }

        // ===============================================================
        // 2. Detailed detection.
        //    Synchronous version.
        // ===============================================================
        public static WindowsUpdateDetails GetUpdateDetails(int timeoutSeconds = 30)
        {
            // The returned object gets build info before the search, so a timed-out result still
            // shows the current build.
            var details = new WindowsUpdateDetails();
            ReadBuildInfoDetails(details);

            // The search writes into its own object rather than into details. A search that
            // outlives the timeout then cannot change what was already returned.
            var search = new WindowsUpdateDetails();
            var task = System.Threading.Tasks.Task.Run(() => DoSearch(search));
            // A timeout returns without waiting for the search, which keeps writing into its own
            // object in the background. IsWsusManaged is then left unset.
            bool completed = task.Wait(TimeSpan.FromSeconds(timeoutSeconds));
            if (!completed)
            {
                details.TimedOut = true;
                details.FailureReason = $"La recherche de mises à jour a dépassé {timeoutSeconds} s. " +
                                        "Windows Update peut être lent ou bloqué.";
                return details;
            }

            // The copy happens only after the search task has completed, so reading search's
            // fields here cannot race with DoSearch.
            CopySearchResult(search, details);
            details.IsWsusManaged = IsWsusManaged();
            return details;
        }

        // Async version — supports progress reporting + cancellation.
        public static async Task<WindowsUpdateDetails> GetUpdateDetailsAsync(
            IProgress<string> progress,
            System.Threading.CancellationToken ct,
            int timeoutSeconds = 35)
        {
            var details = new WindowsUpdateDetails();
            ReadBuildInfoDetails(details);

            // There are five labels. The ticker below moves through them and then stays on the
            // last one.
            string[] stepsFr = { "Connexion à Windows Update…", "Recherche des mises à jour disponibles…",
                                 "Analyse des correctifs…", "Évaluation de la sévérité…", "Finalisation…" };
            // The first label is reported before the search starts, so the caller sees activity at
            // once.
            progress?.Report(stepsFr[0]);

            var search = new WindowsUpdateDetails();
            var searchTask = System.Threading.Tasks.Task.Run(() => DoSearch(search));

            // The linked source is cancelled either by the caller's token or by the finally block
            // below. Either way, it stops both the progress ticker and the timeout delay.
            using var localCts = System.Threading.CancellationTokenSource
                .CreateLinkedTokenSource(ct);
            var localToken = localCts.Token;

            // Report a progressive step every 3 s so the bar keeps moving.
            int stepIdx = 0;
            // A fire-and-forget ticker runs until the search completes or the token is cancelled.
            // It advances one label every 3 s: 3 s → step 1, 6 s → 2, 9 s → 3, 12 s → 4. After
            // that, Math.Min keeps it on "Finalisation…" for the rest of the search.
            _ = System.Threading.Tasks.Task.Run(async () =>
            {
                try
                {
                    while (!searchTask.IsCompleted && !localToken.IsCancellationRequested)
                    {
                        // Task.Delay throws OperationCanceledException when the token fires
                        // mid-wait; the catch below swallows it.
                        await System.Threading.Tasks.Task.Delay(3000, localToken);
                        if (localToken.IsCancellationRequested) return;
                        stepIdx = Math.Min(stepIdx + 1, stepsFr.Length - 1);
                        progress?.Report(stepsFr[stepIdx]);
                    }
                }
                catch (OperationCanceledException) { }
            });

            try
            {
                // The delay uses the linked token, so caller cancellation ends it early. WhenAny
                // then returns without throwing, because it only reports which task finished
                // first.
                var delayTask  = System.Threading.Tasks.Task.Delay(timeoutSeconds * 1000, localToken);
                var winner     = await System.Threading.Tasks.Task.WhenAny(searchTask, delayTask);

                // Cancellation is checked before the winner. A cancelled call therefore reports
                // "Annulé" rather than being labelled a timeout.
                if (ct.IsCancellationRequested) { details.FailureReason = "Annulé"; return details; }
                // When the delay wins, DoSearch keeps running on the pool and may still fill
                // its own object, which is never returned.
                if (winner != searchTask)
                {
                    details.TimedOut = true;
                    details.FailureReason = $"La recherche de mises à jour a dépassé {timeoutSeconds} s. " +
                                            "Windows Update peut être lent ou bloqué.";
                    return details;
                }

                CopySearchResult(search, details);
                details.IsWsusManaged = IsWsusManaged();
                return details;
            }
            finally
            {
                // Runs on every exit path, so the progress ticker and a still-pending delay both
                // end once the method returns.
                try { localCts.Cancel(); } catch { }
            }
        }

        /// <summary>
        /// Copies every search output except IsWsusManaged and TimedOut. Updates is a list
        /// reference, so both objects then point to the same list. Build fields are not touched
        /// because the destination already holds them.
        /// </summary>
        private static void CopySearchResult(WindowsUpdateDetails from, WindowsUpdateDetails to)
        {
            to.Updates           = from.Updates;
            to.TotalCount        = from.TotalCount;
            to.SecurityCount     = from.SecurityCount;
            to.RebootRequired    = from.RebootRequired;
            to.CriticalCount     = from.CriticalCount;
            to.DriverCount       = from.DriverCount;
            to.FeatureCount      = from.FeatureCount;
            to.OptionalCount     = from.OptionalCount;
            to.LastSearchSuccess = from.LastSearchSuccess;
            to.Success           = from.Success;
            to.FailureReason     = from.FailureReason;
        }

        // ---------------------------------------------------------------
        // The actual WUApi search (blocking)
        // ---------------------------------------------------------------
        private static void DoSearch(WindowsUpdateDetails d)
        {
            // Declared outside the try block so the finally block can release whichever COM
            // objects were actually created.
            dynamic? session = null;
            dynamic? searcher = null;
            dynamic? rawResult = null;
            try
            {
                // A null type means the ProgID is not registered. The method then returns with
                // Success still false and a French explanation.
                var sessionType = Type.GetTypeFromProgID("Microsoft.Update.Session");
                if (sessionType == null)
                {
                    d.FailureReason = "WUApi indisponible sur ce poste (Microsoft.Update.Session manquant).";
                    return;
                }
                session = Activator.CreateInstance(sessionType);
                searcher = session!.CreateUpdateSearcher();
                // Asks for updates that are not installed and not hidden, of type Software or
                // Driver. DoInstall uses the same criteria, so both see the same candidates.
                rawResult = searcher!.Search("IsInstalled=0 AND IsHidden=0 " +
                                            "AND Type='Software' OR IsInstalled=0 AND IsHidden=0 " +
                                            "AND Type='Driver'");

                // A null result or null collection counts as a successful search with zero
                // updates.
                if (rawResult == null || rawResult!.Updates == null)
                {
                    d.Success = true;
                    return;
                }
                int count = (int)rawResult!.Updates!.Count;
                for (int i = 0; i < count; i++)
                {
                    var u = rawResult!.Updates[i];
                    UpdateEntry? entry = MapUpdate(u);
                    // Updates that MapUpdate could not read are skipped before any counter
                    // changes, so TotalCount always equals the number of entries in Updates.
                    if (entry == null) continue;
                    d.Updates.Add(entry);
                    d.TotalCount++;
                    if (entry.IsSecurity) d.SecurityCount++;
                    // A single update needing a reboot is enough to set the flag for the whole
                    // result.
                    if (entry.RebootRequired) d.RebootRequired = true;

                    // Category counts
                    switch (entry.Category)
                    {
                        // Security, Cumulative and Other have no counter here. SecurityCount comes
                        // from IsSecurity instead, which also matches titles. For example, a
                        // Critical-category update whose title contains "security" is counted in
                        // both CriticalCount and SecurityCount.
                        case UpdateCategory.Critical:            d.CriticalCount++;  break;
                        case UpdateCategory.Driver:               d.DriverCount++;     break;
                        case UpdateCategory.Feature:              d.FeatureCount++;    break;
                        case UpdateCategory.Optional:             d.OptionalCount++;   break;
                    }
                }

                // The timestamp is local time and is set only when the loop finished without
                // throwing.
                d.LastSearchSuccess = DateTime.Now;
                d.Success = true;
                // Sorts by CategoryRank, then puts security-flagged entries first within each
                // rank. OrderBy is stable, so remaining ties keep the order returned by Windows
                // Update.
                d.Updates = d.Updates
                    .OrderBy(x => CategoryRank(x.Category))
                    .ThenByDescending(x => x.IsSecurity)
                    .ToList();
            }
            catch (Exception ex)
            {
                // Success stays false, but entries and counts added before the exception remain in
                // d.
                d.FailureReason = TranslateHResult(ex);
            }
            finally
            {
                // Releases in reverse order of creation: result, searcher, then session.
                if (rawResult != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(rawResult);
                if (searcher != null)  System.Runtime.InteropServices.Marshal.ReleaseComObject(searcher);
                if (session != null)   System.Runtime.InteropServices.Marshal.ReleaseComObject(session);
            }
        }

        // ---------------------------------------------------------------
        // Map a COM WUApi IUpdate to our model
        // ---------------------------------------------------------------
        private static UpdateEntry? MapUpdate(dynamic? u)
        {
            // Any failure reading the title, KB or category returns null, and DoSearch then skips
            // the update.
            try
            {
                // A null Title becomes a generic French label, so title is never null in the later
                // checks.
                string title       = (string)(u!.Title ?? "Mise à jour");
                string kb          = ExtractKb(u);
                var    category    = ClassifyUpdate(u);
                // An update is flagged as security when its category is Security or its title
                // mentions "security" or "sécurité", ignoring case.
                bool   isSecurity  = category == UpdateCategory.Security || title.IndexOf("security", StringComparison.OrdinalIgnoreCase) >= 0
                                                || title.IndexOf("sécurité", StringComparison.OrdinalIgnoreCase) >= 0;
                // TryGet turns a failed property read into false, so a missing RebootRequired does
                // not drop the whole update.
                bool   reboot      = TryGet(() => (bool)u.RebootRequired);
                string sizeStr     = "";

                // MaxDownloadSize is in decimal bytes
                try
                {
                    // The COM value arrives as a decimal. Zero, negative or unreadable sizes leave
                    // SizeLabel empty; for example, 5242880 becomes "5 Mo".
                    decimal sz = (decimal)u!.MaxDownloadSize;
                    if (sz > 0) sizeStr = FormatBytes((long)sz);
                }
                catch { }

                return new UpdateEntry
                {
                    Title         = title,
                    Kb            = kb,
                    Category      = category,
                    IsSecurity    = isSecurity,
                    RebootRequired = reboot,
                    SizeLabel     = sizeStr,
                };
            }
            catch { return null; }
        }

        // ---------------------------------------------------------------
        // Determine update category from IUpdate properties
        // ---------------------------------------------------------------
        private static UpdateCategory ClassifyUpdate(dynamic? u)
        {
            // Check IUpdate.Categories (Collection of ICategory)
            try
            {
                // Three passes run in order and the first match wins: category names, then title
                // keywords, then MsrcSeverity. Within one category name, Security is tested before
                // Critical, Driver, Feature and rollup. For example, a category named "Drivers"
                // yields Driver.
                dynamic categories = u!.Categories;
                if (categories != null && categories.Count > 0)
                {
                    int n = (int)categories.Count;
                    for (int ci = 0; ci < n; ci++)
                    {
                        dynamic c = categories[ci];
                        string catName = (string)(c.Name ?? "");
                        if (catName.IndexOf("Security", StringComparison.OrdinalIgnoreCase) >= 0)
                            return UpdateCategory.Security;
                        if (catName.IndexOf("Critical", StringComparison.OrdinalIgnoreCase) >= 0)
                            return UpdateCategory.Critical;
                        if (catName.IndexOf("Driver", StringComparison.OrdinalIgnoreCase) >= 0)
                            return UpdateCategory.Driver;
                        if (catName.IndexOf("Feature", StringComparison.OrdinalIgnoreCase) >= 0)
                            return UpdateCategory.Feature;
                        // Categories whose name contains "Update Rollup" are grouped with
                        // cumulative updates.
                        if (catName.IndexOf("Update Rollup", StringComparison.OrdinalIgnoreCase) >= 0)
                            return UpdateCategory.Cumulative;
                    }
                }
            }
            catch { }

            // Heuristic fallback
            try
            {
                // The title is lowercased with the invariant culture so that the plain Contains
                // checks below match any casing.
                string name = ((string)(u!.Title ?? "")).ToLowerInvariant();
                if (name.Contains("security") || name.Contains("sécurité"))    return UpdateCategory.Security;
                // Defender titles that mention antivirus or definitions are Optional. This check
                // comes after the security test, so a Defender title that also says "security"
                // stays Security. Other Defender titles fall through to the later checks.
                if (name.Contains("defender"))
                {
                    if (name.Contains("antivirus") || name.Contains("définition") ||
                        name.Contains("definition"))
                        return UpdateCategory.Optional;
                }
                if (name.Contains("cumulative") || name.Contains("cumulative update"))
                    return UpdateCategory.Cumulative;
                // "pilote" and "mise à niveau" cover French titles.
                if (name.Contains("driver") || name.Contains("pilote"))       return UpdateCategory.Driver;
                if (name.Contains("feature update") || name.Contains("mise à niveau"))
                    return UpdateCategory.Feature;
            }
            catch { }

            // Check MsrcSeverity (some updates are classified this way)
            try
            {
                // Any non-empty MSRC severity means Security. This pass is reached only when
                // neither earlier pass matched, so a title containing "cumulative" stays
                // Cumulative even when it has a severity.
                string msrc = (string)(u!.MsrcSeverity ?? "");
                if (!string.IsNullOrEmpty(msrc)) return UpdateCategory.Security;
            }
            catch { }

            // Reached when nothing matched or when every property read failed.
            return UpdateCategory.Other;
        }

        // ---------------------------------------------------------------
        // Sort order: Security > Critical > Cumulative > Driver > Feature > Optional > Other
        // ---------------------------------------------------------------
        private static int CategoryRank(UpdateCategory cat) => cat switch
        {
            UpdateCategory.Security    => 0,
            UpdateCategory.Critical     => 1,
            UpdateCategory.Cumulative   => 2,
            UpdateCategory.Driver       => 3,
            UpdateCategory.Feature      => 4,
            UpdateCategory.Optional    => 5,
            _                          => 6,
        };

        // ---------------------------------------------------------------
        // KB number from KBArticleIDs
        // ---------------------------------------------------------------
        private static string ExtractKb(dynamic? u)
        {
            // Only the first KB ID is used, prefixed with "KB"; for example, "1234567" becomes
            // "KB1234567". A missing list, an empty list or a read error gives an empty string.
            try
            {
                dynamic kbs = u!.KBArticleIDs;
                if (kbs == null || kbs.Count == 0) return "";
                var kb = kbs[0] as string;
                return string.IsNullOrEmpty(kb) ? "" : $"KB{kb}";
            }
            catch { return ""; }
        }

        // ---------------------------------------------------------------
        // Registry / WMI helpers
        // ---------------------------------------------------------------
        private static void ReadBuildInfo(WindowsUpdateSummary s)
        {
            // A missing registry key or any read error leaves the summary fields at their
            // defaults.
            try
            {
                using var key = Registry.LocalMachine.OpenSubKey(
                    @"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
                if (key == null) return;

                string? product = key.GetValue("ProductName")         as string;
                string? display = key.GetValue("DisplayVersion")     as string;
                int currentBuild = 0;
                // A missing or non-numeric build leaves currentBuild at 0, which gives "-" and
                // BuildStatus.Unknown.
                int.TryParse(key.GetValue("CurrentBuildNumber") as string ?? "", out currentBuild);
                // Builds at or above 22000 are labelled Windows 11 and compared with the Windows
                // 11 constants; all others are compared with Windows 10.
                bool isWin11 = currentBuild >= 22000;
                int  latest  = isWin11 ? Win11LatestBuild : Win10LatestBuild;

                s.CurrentBuild = currentBuild > 0 ? currentBuild.ToString() : "-";
                s.CurrentVersionLabel = (isWin11 ? "Windows 11" : "Windows 10") +
                                        (string.IsNullOrEmpty(display) ? "" : $" {display}");
                // For Unknown and UpToDate, BuildVersionsBehind is left unset.
                if (currentBuild <= 0) { s.BuildStatus = BuildStatus.Unknown; return; }
                // Builds newer than the constants also count as up to date.
                if (currentBuild >= latest) { s.BuildStatus = BuildStatus.UpToDate; return; }
                int diff = latest - currentBuild;
                // The gap is measured in build numbers. For example, Windows 11 build 22631 is
                // 3469 behind 26100, which does not exceed the previous-release gap, so it is OneBehind.
                int releaseNumDiff = isWin11 ? Win11LatestBuild - Win11PreviousBuild : 2000;
                // Windows 10 uses a fixed 2000-build gap. For example, build 17763 is 1282 behind
                // 19045, which does not exceed 2000, so it is OneBehind.
                s.BuildStatus = diff > releaseNumDiff ? BuildStatus.TwoOrMoreBehind : BuildStatus.OneBehind;
                // Only 1 or 2 is stored, never a larger count.
                s.BuildVersionsBehind = s.BuildStatus == BuildStatus.TwoOrMoreBehind ? 2 : 1;
            }
            catch { }
        }

        /// <summary>
        /// Reuses the summary logic through a throwaway summary and copies just three fields into
        /// the details object.
        /// </summary>
        private static void ReadBuildInfoDetails(WindowsUpdateDetails d)
        {
            var summary = new WindowsUpdateSummary();
            ReadBuildInfo(summary);
            d.CurrentBuild = summary.CurrentBuild;
            d.CurrentVersionLabel = summary.CurrentVersionLabel;
            d.BuildStatus = summary.BuildStatus;
        }

        /// <summary>
        /// Checks both the Detect and the Install result keys and keeps the most recent timestamp
        /// that parses. DateTime.TryParse uses the current culture.
        /// </summary>
        private static void ReadLastSearchSuccess(WindowsUpdateSummary s)
        {
            foreach (var path in new[]
            {
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update\Results\Detect",
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update\Results\Install",
            })
            {
                try
                {
                    using var key = Registry.LocalMachine.OpenSubKey(path);
                    if (key == null) continue;
                    var ts = key.GetValue("LastSuccessTime") as string;
                    if (string.IsNullOrEmpty(ts)) continue;
                    if (DateTime.TryParse(ts, out var dt))
                    {
                        if (s.LastSearchSuccess == null || dt > s.LastSearchSuccess)
                        {
                            s.LastSearchSuccess = dt;
                            // Truncates to whole days; for example, 2.7 days gives 2.
                            s.DaysSinceLastCheck = (int)(DateTime.Now - dt).TotalDays;
                        }
                    }
                }
                catch { }
            }
            // -1 marks that neither key gave a usable timestamp.
            if (s.LastSearchSuccess == null) s.DaysSinceLastCheck = -1;
        }

        /// <summary>
        /// True only when the UseWUServer policy value converts to 1. A missing key, a missing
        /// value or a conversion error gives false.
        /// </summary>
        private static bool IsWsusManaged()
        {
            try
            {
                using var key = Registry.LocalMachine.OpenSubKey(
                    @"SOFTWARE\Policies\Microsoft\Windows\WindowsUpdate\AU");
                if (key == null) return false;
                var val = key.GetValue("UseWUServer");
                return val != null && Convert.ToInt32(val) == 1;
            }
            catch { return false; }
        }

        /// <summary>
        /// The wuauserv service counts as available unless its start type is Disabled. If the
        /// service cannot be queried at all, it is assumed available.
        /// </summary>
        private static bool IsWuServiceAvailable()
        {
            try
            {
                using var sc = new System.ServiceProcess.ServiceController("wuauserv");
                return sc.StartType != System.ServiceProcess.ServiceStartMode.Disabled;
            }
            catch { return true; }
        }

        // ---------------------------------------------------------------
        // Install updates via WUApi Download + Install.
        // Progress is reported as (label, percentOrMinus1).
        // kbs = null  → install all found updates
        // kbs = array → install only matching KB numbers
        // ---------------------------------------------------------------
        public static async Task<UpdateInstallResult> InstallUpdatesAsync(
            IProgress<(string label, int pct)>? progress,
            System.Threading.CancellationToken ct,
            string[]? kbs = null)
        {
            // DoInstall catches its own errors, so this catch only records what escapes it. The
            // token is not passed to Task.Run; it is checked between stages inside DoInstall.
            var result = new UpdateInstallResult();
            try { await System.Threading.Tasks.Task.Run(() => DoInstall(result, progress, ct, kbs)); }
            catch (Exception ex) { result.FailureReason = TranslateHResult(ex); }
            return result;
        }

        /// <summary>
        /// Runs search, KB filter, download and install in sequence. Cancellation between stages
        /// returns with Success false and no FailureReason, and a download or install already
        /// running is not interrupted.
        /// </summary>
        private static void DoInstall(
            UpdateInstallResult result,
            IProgress<(string label, int pct)>? progress,
            System.Threading.CancellationToken ct,
            string[]? kbs)
        {
            dynamic? session    = null;
            dynamic? searcher   = null;
            dynamic? searchRes  = null;
            try
            {
                var sessionType = Type.GetTypeFromProgID("Microsoft.Update.Session");
                if (sessionType == null) { result.FailureReason = "WUApi indisponible sur ce poste."; return; }

                // -1 tells the caller the progress is indeterminate.
                progress?.Report(("Recherche des mises à jour…", -1));
                session  = Activator.CreateInstance(sessionType);
                searcher = session!.CreateUpdateSearcher();
                searchRes = searcher!.Search(
                    "IsInstalled=0 AND IsHidden=0 AND Type='Software' OR IsInstalled=0 AND IsHidden=0 AND Type='Driver'");

                if (ct.IsCancellationRequested) return;

                // ---- Filter by KB if requested ----
                var filtered = new List<dynamic>();
                int fc = (int)searchRes!.Updates!.Count;
                for (int i = 0; i < fc; i++)
                {
                    var u = searchRes!.Updates[i];
                    // A null or empty kbs array keeps every update; otherwise MatchesKb decides.
                    if (kbs == null || kbs.Length == 0 || MatchesKb(u, kbs))
                        filtered.Add(u);
                }

                // No matching updates counts as success, with InstalledCount left at 0.
                if (filtered.Count == 0) { result.Success = true; return; }
                if (ct.IsCancellationRequested) return;

                // ---- Download selected updates ----
                var updColType = Type.GetTypeFromProgID("Microsoft.Update.UpdateCollection");
                int total = filtered.Count;

                if (updColType != null)
                {
                    // Collection API: download each update and show per-update progress
                    for (int i = 0; i < total; i++)
                    {
                        if (ct.IsCancellationRequested) return;
                        // Integer percentage at the start of each download; with 4 updates it
                        // reports 0, 25, 50 and 75, then 100 after the loop.
                        int basePct = i * 100 / total;
                        progress?.Report(($"Téléchargement en cours…", basePct));

                        // Each update is downloaded in its own call, so a failure names its
                        // position. The first failure stops the method, and nothing is installed.
                        dynamic col = Activator.CreateInstance(updColType);
                        col.Add(filtered[i]);
                        dynamic dl = session!.CreateUpdateDownloader();
                        dl.Updates = col;
                        dynamic dlRes = dl.Download();
                        int rc = (int)dlRes.ResultCode;
                        // 2=Succeeded, 3=SucceededWithErrors — either is fine
                        if (rc != 2 && rc != 3)
                        {
                            result.FailureReason = $"Échec du téléchargement de la mise à jour {i + 1}/{total} " +
                                $"(code {rc}). Vérifie ta connexion ou relance.";
                            return;
                        }
                    }
                    progress?.Report(("Téléchargement terminé.", 100));
                }
                else
                {
                    // Unexpected fallback: try to download whole search result
                    progress?.Report(("Téléchargement en cours…", -1));
                    dynamic dl = session!.CreateUpdateDownloader();
                    dl.Updates = searchRes!.Updates;
                    dynamic dlRes = dl.Download();
                    int rc = (int)dlRes.ResultCode;
                    if (rc != 2 && rc != 3)
                    {
                        result.FailureReason = $"Échec du téléchargement (code {rc}). Vérifie ta connexion ou relance.";
                        return;
                    }
                }

                if (ct.IsCancellationRequested) return;

                // ---- Build filtered update collection for installer ----
                dynamic installCol;
                // With the collection type available, all filtered updates are installed together
                // in one call.
                if (updColType != null)
                {
                    installCol = Activator.CreateInstance(updColType);
                    foreach (var u in filtered)
                        installCol.Add(u);
                }
                else
                {
                    installCol = searchRes!.Updates;
                }

                progress?.Report(("Installation en cours…", -1));
                dynamic installer = session!.CreateUpdateInstaller();
                installer.Updates = installCol;
                // Stops the installer from asking the user for source media during an unattended
                // run.
                installer.AllowSourcePrompts = false;

                dynamic installRes = installer.Install();
                int rc2 = (int)installRes.ResultCode;
                if (rc2 != 2 && rc2 != 3) // 2=Succeeded, 3=SucceededWithErrors
                {
                    result.FailureReason = $"L'installation a échoué (code {rc2}). " +
                        "Relance DiagHub en administrateur si ce n'est pas déjà fait.";
                    return;
                }

                result.Success        = true;
                // Counts every selected update, including when the installer returned 3.
                result.InstalledCount = total;
                // Read from the installation result, not from the per-update flags used during
                // search.
                result.RebootRequired = (bool)installRes.RebootRequired;
            }
            catch (System.Runtime.InteropServices.COMException cex)
                when ((uint)(cex.HResult & 0xFFFFFFFF) == 0x80070005)
            {
                // This HRESULT is treated as the process lacking administrator rights. The caller
                // is told to relaunch elevated instead of getting a generic message.
                result.NotElevated   = true;
                result.FailureReason = "DiagHub doit être lancé en tant qu'administrateur pour installer " +
                                       "des mises à jour. Fais clic-droit → \"Exécuter en tant qu'administrateur\".";
            }
            catch (Exception ex) { result.FailureReason = TranslateHResult(ex); }
            finally
            {
                // Release COM objects to close Windows Update sessions.
                if (searchRes   != null) { try { System.Runtime.InteropServices.Marshal.ReleaseComObject(searchRes); } catch { } }
                // Each release is wrapped in its own try, so a release failure cannot overwrite
                // the result already recorded.
                if (searcher    != null) { try { System.Runtime.InteropServices.Marshal.ReleaseComObject(searcher); } catch { } }
                if (session     != null) { try { System.Runtime.InteropServices.Marshal.ReleaseComObject(session); } catch { } }
            }
        }

        /// <summary>
        /// Strips any leading run of K and B letters, in either case, from each requested value and
        /// compares it with every KB ID without regard to case. For example, "kb123" matches ID
        /// "123". Read errors give false.
        /// </summary>
        private static bool MatchesKb(dynamic? u, string[] kbs)
        {
            try
            {
                dynamic ids = u!.KBArticleIDs;
                if (ids == null || ids.Count == 0) return false;
                for (int i = 0; i < ids.Count; i++)
                {
                    string? raw = ids[i] as string;
                    foreach (var kb in kbs)
                        if (kb.TrimStart('K', 'B', 'k', 'b').Equals(raw, StringComparison.OrdinalIgnoreCase))
                            return true;
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Looks for four specific hex codes in the exception message with a case-sensitive
        /// Contains. Any other message is wrapped in a generic French sentence that keeps the
        /// original text.
        /// </summary>
        private static string TranslateHResult(Exception ex)
        {
            string msg = ex.Message;
            if (msg.Contains("0x80244022")) return "Le serveur Windows Update n'a pas répondu. Réessaie dans quelques minutes.";
            if (msg.Contains("0x8024401C")) return "Connexion au serveur Windows Update échouée. Vérifie ta connexion internet.";
            if (msg.Contains("0x80072EE2")) return "Pas de connexion à Windows Update (timeout réseau).";
            if (msg.Contains("0x80070422")) return "Le service Windows Update est désactivé. Ouvre services.msc et active wuauserv.";
            return $"Recherche WUApi impossible : {msg}";
        }

        /// <summary>
        /// Uses 1024-based steps and French unit letters. For example, 2048 gives "2 Ko" and
        /// 5242880 gives "5 Mo"; only gigabytes keep one decimal.
        /// </summary>
        private static string FormatBytes(long bytes)
        {
            if (bytes < 1024)    return $"{bytes} o";
            if (bytes < 1048576)  return $"{bytes / 1024.0:0} Ko";
            if (bytes < 1073741824) return $"{bytes / 1048576.0:0} Mo";
            return $"{bytes / 1073741824.0:0.0} Go";
        }

        /// <summary>
        /// Returns default(T) on any exception; for bool, that is false.
        /// </summary>
        private static T? TryGet<T>(Func<T> getter)
        {
            try { return getter(); }
            catch { return default; }
        }
    }
}
