/*
 * Runs a Windows Defender quick scan by starting MpCmdRun.exe as a hidden child process and
 * turning its standard output into ScanProgress updates. FindMpCmdRunPath locates the executable,
 * and StartQuickScanAsync moves RunScan onto the thread pool. RunScan reads stdout line by line to
 * count threat lines and track percentages while polling for exit or cancellation. The final state
 * comes from the exit code and the threat count and is both reported and returned. On
 * cancellation, though, only a Cancelling update is reported before Idle is returned.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using DiagHubv2.Models;

namespace DiagHubv2.Services
{
    // Analyse de sécurité — Defender quick scan via MpCmdRun.exe.
    // Lit stdout en live -> pourcentages + menaces. Seul le quick scan est exposé.
    internal static class SecurityScanService
    {
        /// <summary>
        /// Passed unchanged to MpCmdRun for every scan started here.
        /// </summary>
        private const string QuickScanArgs = "-Scan -ScanType 1";

        // Cherche MpCmdRun.exe. Priorité : Program Files (Windows classique).
        // Fallback : ProgramData Microsoft Windows Defender Platform <ver>.
        public static string FindMpCmdRunPath()
        {
            // The Program Files location wins whenever the file exists there; the platform folder
            // is searched only otherwise.
            string legacy = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                "Windows Defender", "MpCmdRun.exe");
            if (File.Exists(legacy)) return legacy;

            try
            {
                string platform = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    "Microsoft", "Windows Defender", "Platform");
                if (Directory.Exists(platform))
                {
                    // Prend le dossier de version le plus élevé selon un tri ordinal inversé.
                    var dirs = Directory.GetDirectories(platform);
                    // Folder names are compared as case-insensitive text, not parsed as versions.
                    // Only the first folder in that order is checked, so if it has no MpCmdRun.exe
                    // the method returns null without trying the others.
                    var best = System.Linq.Enumerable.FirstOrDefault(
                        System.Linq.Enumerable.OrderByDescending(dirs, d => d, StringComparer.OrdinalIgnoreCase));
                    if (best != null)
                    {
                        string exe = Path.Combine(best, "MpCmdRun.exe");
                        if (File.Exists(exe)) return exe;
                    }
                }
            }
            catch {}
            // null makes RunScan report NotAvailable.
            return null;
        }

        // Vrai si la protection active rapportée est Windows Defender.
        public static bool IsDefenderActiveProtection(SecurityInfo info)
        {
            // Exact case-insensitive match; a null info or an empty ActiveProtection gives false.
            if (info == null || string.IsNullOrEmpty(info.ActiveProtection)) return false;
            return info.ActiveProtection.Equals("Windows Defender", StringComparison.OrdinalIgnoreCase);
        }

        // ---- Lancement quick scan ----

        public static Task<ScanProgress> StartQuickScanAsync(IProgress<ScanProgress> progress, CancellationToken ct)
        {
            // Because ct is passed to Task.Run, a token cancelled before the task starts cancels
            // it without RunScan ever running.
            return Task.Run(() => RunScan(progress, ct), ct);
        }

        private static ScanProgress RunScan(IProgress<ScanProgress> progress, CancellationToken ct)
        {
            // result is the object finally returned; interim updates use fresh ScanProgress
            // instances.
            var result = new ScanProgress { State = ScanState.Starting, Percent = 0 };
            string mp = FindMpCmdRunPath();
            if (mp == null)
            {
                result.State = ScanState.NotAvailable;
                result.Message = "MpCmdRun introuvable";
                progress?.Report(result);
                return result;
            }

            progress?.Report(new ScanProgress { State = ScanState.Starting, Percent = 0 });

            Process proc = null;
            // threatsFound and lastPercent are captured by the output handler, which runs on a
            // different thread from the poll loop below.
            int threatsFound = 0;
            int lastPercent = 0;

            try
            {
                var psi = new ProcessStartInfo
                {
                    FileName = mp,
                    Arguments = QuickScanArgs,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                };

                proc = new Process { StartInfo = psi, EnableRaisingEvents = false };

                proc.OutputDataReceived += (s, e) =>
                {
                    // Data is null or empty for blank lines and when the stream closes.
                    if (string.IsNullOrEmpty(e.Data)) return;
                    // Menaces : une ligne contenant « Threat » et « found » compte pour une menace.
                    if (e.Data.IndexOf("Threat", StringComparison.OrdinalIgnoreCase) >= 0 &&
                        e.Data.IndexOf("found", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        threatsFound++;
                    }
                    // Progression : nombre suivi de « % » sur stdout.
                    Match pm = PercentRx.Match(e.Data);
                    // A percentage is reported only when it is above the last one and at most 100,
                    // so repeated or backward values are dropped. Example: lines showing 10%, 10%
                    // and 25% produce updates for 10 and 25.
                    if (pm.Success && int.TryParse(pm.Groups[1].Value, out int pct) && pct > lastPercent && pct <= 100)
                    {
                        lastPercent = pct;
                        progress?.Report(new ScanProgress { State = ScanState.Scanning, Percent = pct, ThreatsFound = threatsFound });
                    }
                };
                proc.ErrorDataReceived += (s, e) => { /* stderr ignoré */ };

                proc.Start();
                proc.BeginOutputReadLine();
                // Both streams are read asynchronously after Start; stderr is drained, but its
                // lines are discarded.
                proc.BeginErrorReadLine();

                progress?.Report(new ScanProgress { State = ScanState.Scanning, Percent = 0 });

                // Poll : exit ou annulation.
                while (!proc.HasExited)
                {
                    // Checked every 250 ms. On cancellation the process is killed and given up to
                    // 2 seconds to exit, and Idle is returned with no final progress report.
                    if (ct.IsCancellationRequested)
                    {
                        progress?.Report(new ScanProgress { State = ScanState.Cancelling, Percent = lastPercent });
                        try { proc.Kill(); } catch {}
                        try { proc.WaitForExit(2000); } catch {}
                        result.State = ScanState.Idle;
                        result.Message = "Annulé";
                        return result;
                    }
                    Thread.Sleep(250);
                }

                int exitCode = proc.ExitCode;

                // Exit code 0 counts as clean even if output lines were counted as threats. Exit
                // code 2 or any counted threat line gives CompleteThreats. Any other code gives
                // Failed, with the code in Message.
                if (exitCode == 0)
                {
                    result.State = ScanState.CompleteClean;
                    result.Percent = 100;
                    result.ThreatsFound = threatsFound;
                }
                else if (exitCode == 2 || threatsFound > 0)
                {
                    result.State = ScanState.CompleteThreats;
                    result.Percent = 100;
                    // Fallback : si on n'a pas parsé de nombre de threats, on met au moins 1.
                    result.ThreatsFound = threatsFound > 0 ? threatsFound : 1;
                }
                else
                {
                    result.State = ScanState.Failed;
                    result.Percent = 100;
                    result.Message = "Exit code " + exitCode;
                }
                progress?.Report(result);
                return result;
            }
            catch (Exception ex)
            {
                // Any exception from starting or reading the process becomes Failed with the
                // exception message, reported like a normal finish.
                result.State = ScanState.Failed;
                result.Message = ex.Message;
                progress?.Report(result);
                return result;
            }
            finally
            {
                // Runs on every path that created the process, including cancellation and failure.
                try { if (proc != null) proc.Dispose(); } catch {}
            }
        }

        /// <summary>
        /// Matches one to three digits followed by optional whitespace and a percent sign; only the
        /// first match on a line is used.
        /// </summary>
        private static readonly Regex PercentRx = new Regex(@"(\d{1,3})\s*%", RegexOptions.Compiled);
    }
}
