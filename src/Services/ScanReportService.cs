/*
 * Builds a one-time hardware-and-scores report after a scan, plus optional user feedback, and
 * sends it only while a consent value stored in a text file under the user data folder allows it.
 * MaybeSendInBackground checks consent first. It then derives a short machine id and a longer
 * fingerprint from hardware fields and the Windows build. It skips the send when that same
 * fingerprint was recorded as sent less than 24 hours ago. Otherwise it gathers extra details
 * through the WMI and service helpers at the bottom and assembles the JSON by hand in
 * BuildReportJson. The network call goes to a background task, which records the fingerprint and
 * UTC time only after a successful send. Each helper swallows its own exceptions and returns a
 * sentinel such as -1, 0, "" or "unknown".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using DiagHubv2.Models;

namespace DiagHubv2.Services
{
    // Rapport post-scan : envoie au backend, une seule fois par 24h, la machine ET les notes.
    // Le consentement est défaut OPT-OUT.
    internal static class ScanReportService
    {
        /// <summary>
        /// GetConsent only ever returns Granted or Denied; Unset is never produced by the code in
        /// this class.
        /// </summary>
        public enum Consent { Unset, Granted, Denied }

        // Chemin où le consentement est stocké.
        private static string Dir { get { return Path.Combine(SystemInfoService.UserDataPath, "history"); } }
        /// <summary>
        /// Holds the literal text "granted" or "denied" as written by SetConsent; any other content
        /// is read back as Denied.
        /// </summary>
        private static string ConsentPath { get { return Path.Combine(Dir, "scan-consent.txt"); } }

        // Idempotence : un rapport par tuple (machine + hardware + build).
        private static string LastSentFingerprintPath { get { return Path.Combine(Dir, "scan-lastsent-fp.txt"); } }
        /// <summary>
        /// Both files must exist and be readable for the 24-hour skip to apply; the time is stored
        /// in UTC using the round-trip "o" format.
        /// </summary>
        private static string LastSentAtPath         { get { return Path.Combine(Dir, "scan-lastsent-at.txt"); } }

        // ---- consentement ----

        public static Consent GetConsent()
        {
            // A missing file means consent was never changed and counts as Granted. An exception,
            // or any text other than granted or denied after trimming and lowercasing, falls
            // through to Denied.
            try
            {
                if (!File.Exists(ConsentPath)) return Consent.Granted; // défaut opt-out
                string v = File.ReadAllText(ConsentPath).Trim().ToLowerInvariant();
                if (v == "granted") return Consent.Granted;
                if (v == "denied")  return Consent.Denied;
            }
            catch {}
            return Consent.Denied; // défaut si le fichier est illisible ou corrompu
        }

        /// <summary>
        /// Creates the history folder first because it may not exist yet; a failed create or write
        /// is silently ignored.
        /// </summary>
        public static void SetConsent(bool granted)
        {
            try { Directory.CreateDirectory(Dir); File.WriteAllText(ConsentPath, granted ? "granted" : "denied"); }
            catch {}
        }

        // ---- empreinte ----

        // Identifiant stable non réversible — SHA256 tronqué du tuple (cpu, gpu, carte mère, ram).
        public static string ComputeMachineId(SystemInfo sys)
        {
            // Joins cpu, gpu, motherboard and RAM text with '|' and keeps the first 8 bytes of the
            // SHA-256 as 16 lowercase hex characters. The same hardware strings therefore always
            // give the same id, and the OS build plays no part. Returns "unknown" if anything
            // throws, such as a null sys.
            try
            {
                string basis = sys.Cpu + "|" + sys.Gpu + "|" + sys.Motherboard + "|" + sys.RamGb;
                using (var sha = SHA256.Create())
                {
                    byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(basis));
                    var sb = new StringBuilder();
                    for (int i = 0; i < 8; i++) sb.Append(hash[i].ToString("x2"));
                    return sb.ToString();
                }
            }
            catch { return "unknown"; }
        }

        /// <summary>
        /// Used only for the 24-hour skip. It hashes the machine id with cpu, RAM, gpu and the
        /// Windows build and keeps the first 16 bytes as 32 hex characters. A change of build
        /// therefore allows a new report inside the same 24 hours.
        /// </summary>
        private static string ComputeFingerprint(SystemInfo sys, string machineId, string osBuild)
        {
            try
            {
                string basis = machineId + "|" + sys.Cpu + "|" + sys.RamGb + "|" + sys.Gpu + "|" + osBuild;
                using (var sha = SHA256.Create())
                {
                    byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(basis));
                    var sb = new StringBuilder();
                    for (int i = 0; i < 16; i++) sb.Append(hash[i].ToString("x2"));
                    return sb.ToString();
                }
            }
            catch { return "unknown"; }
        }

        // ---- envoi ----

        // Appelé en background après chaque scan. Contraintes :
        //   1. Consentement (Granted)
        //   2. Idempotence 24h par fingerprint
        //   3. Failure SILENCIEUX — le scan ne bloque JAMAIS sur ce path.
        public static void MaybeSendInBackground(SystemInfo sys, PrebuyScores scores,
                                                 int displayedHealthScore = -1,
                                                 string displayedPerfGrade = null,
                                                 IEnumerable<string> clickedSymptoms = null,
                                                 bool isDesktop = false)
        {
            // Consent is checked before anything else, so no WMI query or hashing happens for
            // users who declined.
            if (GetConsent() != Consent.Granted) return;
            if (sys == null || scores == null)    return;

            // fingerprint machine → OS en cours → idempotence
            string machineId = ComputeMachineId(sys);
            // Computed once and reused for both the fingerprint and the windows_build field, so
            // they describe the same value; it is an empty string when WMI fails.
            string osBuild   = GetWindowsBuildSafe();
            string fingerprint = ComputeFingerprint(sys, machineId, osBuild);
            // Any read or parse failure here is swallowed and the report goes ahead, so a missing
            // or corrupt record never blocks sending.
            try
            {
                if (File.Exists(LastSentFingerprintPath) && File.Exists(LastSentAtPath))
                {
                    string lastFp = File.ReadAllText(LastSentFingerprintPath).Trim();
                    string lastAt = File.ReadAllText(LastSentAtPath).Trim();
                    DateTime lastTime;
                    // RoundtripKind keeps the UTC kind of the stored "o" text, so the subtraction
                    // from UtcNow is not shifted by the local offset. Example: same fingerprint
                    // recorded 23.5 hours ago returns here; recorded 25 hours ago, or with a
                    // different fingerprint, continues.
                    if (lastFp == fingerprint && DateTime.TryParse(lastAt, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind, out lastTime) &&
                        (DateTime.UtcNow - lastTime).TotalHours < 24)
                        return; // rapport déjà envoyé récemment pour cette machine+build — silence
                }
            }
            catch {}

            // Compteur session local.
            try { SessionContext.RegisterScan(); } catch {}

            // Construction du body JSON.
            string reportJson = BuildReportJson(sys, scores, displayedHealthScore, displayedPerfGrade,
                                                clickedSymptoms, isDesktop, osBuild);

            // Fire and forget — le scan ne doit jamais attendre ça.
            Task.Run(async () =>
            {
                // Only the network call runs on the thread pool; the JSON, including its WMI
                // queries, is built on the calling thread before this task starts.
                try
                {
                    var result = await FeedbackService.SendScanReportAsync(reportJson, machineId);
                    // The record is written only on success, so a failed send is attempted again
                    // on the next scan instead of being suppressed for 24 hours.
                    if (result.Success)
                    {
                        try
                        {
                            Directory.CreateDirectory(Dir);
                            File.WriteAllText(LastSentFingerprintPath, fingerprint);
                            File.WriteAllText(LastSentAtPath, DateTime.UtcNow.ToString("o"));
                        }
                        catch {}
                    }
                }
                catch {} // silencieux
            });
        }

        // Envoie au backend le ressenti de l'utilisateur sur le scan — un complément non bloquant
        // au rapport principal. Seuls les champs non vides sont inclus dans le body.
        public static Task SendRelevanceFeedbackAsync(string relevance,
                                                      string direction = null,
                                                      string fluidity = null,
                                                      string usefulness = null)
        {
            // Uses the same consent gate as the main report; when declined it returns an already
            // completed task without doing any work.
            if (GetConsent() != Consent.Granted) return Task.CompletedTask;
            // direction is not part of this test, so a call with only direction set sends nothing.
            if (string.IsNullOrEmpty(relevance) && string.IsNullOrEmpty(fluidity) && string.IsNullOrEmpty(usefulness))
                return Task.CompletedTask;

            return Task.Run(async () =>
            {
                try
                {
                    // The machine id is recomputed from a fresh system info read rather than
                    // passed in. It stays "unknown" if that read fails, so the feedback is still
                    // sent.
                    string machineId = "unknown";
                    try { var sys = SystemInfoService.GetSystemInfo(); if (sys != null) machineId = ComputeMachineId(sys); } catch {}
                    var sb = new StringBuilder();
                    sb.Append("{");
                    bool firstField = true;
                    // q returns an empty string for empty values and otherwise a key/value pair.
                    // It puts a comma first only once an earlier field has been written. Example:
                    // relevance empty, direction and fluidity set gives two pairs separated by one
                    // comma, with no leading comma.
                    Func<string, string, string> q = delegate(string name, string value)
                    {
                        if (string.IsNullOrEmpty(value)) return "";
                        string prefix = firstField ? "" : ",";
                        firstField = false;
                        return prefix + "\"" + name + "\":" + FeedbackService.JsonString(value);
                    };
                    sb.Append(q("user_perceived_relevance", relevance));
                    sb.Append(q("user_perceived_direction", direction));
                    sb.Append(q("user_perceived_fluidity", fluidity));
                    sb.Append(q("user_perceived_usefulness", usefulness));
                    sb.Append("}");
                    // Awaited inside the task so its failure lands in the catch below, and the
                    // returned task completes without an exception.
                    await FeedbackService.SendScanRelevanceAsync(sb.ToString(), machineId);
                }
                catch {} // silencieux
            });
        }

        // ---- construction du body JSON ----

        private static string BuildReportJson(SystemInfo sys, PrebuyScores s,
                                              int displayedHealthScore, string displayedPerfGrade,
                                              IEnumerable<string> clickedSymptoms,
                                              bool isDesktop, string osBuild)
        {
            // All lookups run before the body is started, and each returns a sentinel on failure,
            // so writing the body does not depend on WMI or sensor access. The RAM figure goes
            // through DiagUtils.ParseNumber and is rounded to the nearest whole number, e.g. a
            // parsed 15.9 becomes 16.
            int    ramGb          = (int)Math.Round(DiagUtils.ParseNumber(sys.RamGb));
            int    cpuReleaseYear = SafeGetCpuYear(sys.Cpu);
            var    ramInfo        = GetRamDetails();
            // storage_type comes from the bus type reported on sys, separately from the SSD/HDD
            // flag used for the storage key.
            string diskType       = !string.IsNullOrEmpty(sys.StorageBusType) ? sys.StorageBusType : "unknown";
            int    diskFreePct    = GetSystemDriveFreePct();
            var    batteryInfo    = GetBatteryDetails();
            int    cpuTempMax     = GetMaxCpuTempCelsius();
            var    monitors       = GetMonitorResolutions();
            var    osInfo         = GetOsInfo();
            string activatedCode  = SafeGetActivatedCode();

            var sb = new StringBuilder();
            // Keys are written in a fixed order, each followed by a comma except the last one
            // inside an object or array; an added key must keep that comma pattern.
            sb.Append("{");
            // identifiants matériels
            sb.Append("\"machine_model\":").Append(FeedbackService.JsonString((sys.MachineManufacturer + " " + sys.MachineModel).Trim())).Append(",");
            sb.Append("\"cpu\":").Append(FeedbackService.JsonString(sys.Cpu)).Append(",");
            sb.Append("\"cpu_cores\":").Append(sys.CpuPhysicalCores).Append(",");
            sb.Append("\"gpu\":").Append(FeedbackService.JsonString(sys.Gpu)).Append(",");
            sb.Append("\"vram_gb\":").Append(sys.VramGb).Append(",");
            sb.Append("\"ram_gb\":").Append(ramGb).Append(",");
            // storage is only ever SSD or HDD, taken from HasSsd, with no unknown value.
            sb.Append("\"storage\":").Append(FeedbackService.JsonString(sys.HasSsd ? "SSD" : "HDD")).Append(",");
            // screen comes from sys, while screens comes from a separate WMI query per video
            // controller, so the two can disagree.
            sb.Append("\"screen\":").Append(FeedbackService.JsonString(sys.ScreenWidth + "x" + sys.ScreenHeight)).Append(",");

            // v2 — année CPU et correspondances benchmark
            sb.Append("\"cpu_release_year\":").Append(cpuReleaseYear).Append(",");
            // A null benchmark match is sent as an empty string rather than null.
            sb.Append("\"cpu_match\":").Append(FeedbackService.JsonString(s.CpuMatched ?? "")).Append(",");
            sb.Append("\"gpu_match\":").Append(FeedbackService.JsonString(s.GpuMatched ?? "")).Append(",");

            // v2 — détails systémiques
            sb.Append("\"ram_type\":").Append(FeedbackService.JsonString(ramInfo.Type)).Append(",");
            // ram_speed_mhz and ram_channels are 0, and ram_type is "unknown", when WMI gives
            // nothing usable.
            sb.Append("\"ram_speed_mhz\":").Append(ramInfo.SpeedMhz).Append(",");
            sb.Append("\"ram_channels\":").Append(ramInfo.Channels).Append(",");
            sb.Append("\"storage_type\":").Append(FeedbackService.JsonString(diskType)).Append(",");
            // disk_free_pct, both battery fields and cpu_temp_max_celsius use -1 to mean not
            // available.
            sb.Append("\"disk_free_pct\":").Append(diskFreePct).Append(",");
            sb.Append("\"battery_health_pct\":").Append(batteryInfo.HealthPct).Append(",");
            sb.Append("\"battery_cycles\":").Append(batteryInfo.Cycles).Append(",");
            sb.Append("\"cpu_temp_max_celsius\":").Append(cpuTempMax).Append(",");

            // v2 — physical info
            sb.Append("\"screen_count\":").Append(monitors.Count).Append(",");
            // screen_count counts only video controllers that report a positive resolution, so it
            // always equals the number of entries written in screens.
            sb.Append("\"screens\":[");
            for (int i = 0; i < monitors.Count; i++)
            {
                if (i > 0) sb.Append(",");
                sb.Append(FeedbackService.JsonString(monitors[i]));
            }
            sb.Append("],"); 
            sb.Append("\"form_factor\":").Append(FeedbackService.JsonString(isDesktop ? "desktop" : "laptop")).Append(",");
            // os_install_date is yyyy-MM-dd or empty, and uptime_days is -1 when unknown.
            sb.Append("\"os_install_date\":").Append(FeedbackService.JsonString(osInfo.InstallDateIso)).Append(",");
            sb.Append("\"uptime_days\":").Append(osInfo.UptimeDays).Append(",");
            sb.Append("\"windows_edition\":").Append(FeedbackService.JsonString(osInfo.Edition)).Append(",");
            // Same build value that went into the fingerprint.
            sb.Append("\"windows_build\":").Append(FeedbackService.JsonString(osBuild ?? "")).Append(",");

            // v2 — notes affichées
            sb.Append("\"displayed_score_health\":").Append(displayedHealthScore).Append(",");
            sb.Append("\"displayed_grade_perf\":").Append(FeedbackService.JsonString(displayedPerfGrade ?? "")).Append(",");

            // v2 — signaux comportementaux (clics sur symptômes)
            sb.Append("\"clicked_symptoms\":[");
            // Null or empty symptoms are skipped, and i counts only the entries written, so a
            // skipped one leaves no stray comma. Example: "a", "", "b" gives two entries separated
            // by one comma.
            if (clickedSymptoms != null)
            {
                int i = 0;
                foreach (string s2 in clickedSymptoms)
                {
                    if (string.IsNullOrEmpty(s2)) continue;
                    if (i > 0) sb.Append(",");
                    sb.Append(FeedbackService.JsonString(s2));
                    i++;
                }
            }
            sb.Append("],");

            // v2 — premium code (vide si gratuit)
            sb.Append("\"code\":").Append(FeedbackService.JsonString(activatedCode ?? "")).Append(",");

            // scores (4 usages + 4 pro_*) + percentiles bruts par composant
            sb.Append("\"scores\":{");
            // Score values are appended as plain numbers without quotes.
            sb.Append("\"office\":").Append(s.Office).Append(",");
            sb.Append("\"media\":").Append(s.Media).Append(",");
            sb.Append("\"gaming\":").Append(s.Gaming).Append(",");
            sb.Append("\"pro\":").Append(s.Pro).Append(",");
            sb.Append("\"pro_video\":").Append(s.ProVideo).Append(",");
            sb.Append("\"pro_3d\":").Append(s.Pro3D).Append(",");
            sb.Append("\"pro_dev\":").Append(s.ProDev).Append(",");
            sb.Append("\"pro_ml\":").Append(s.ProML).Append("},");

            // percentiles closes with a bare brace because it is the last fixed key before the
            // optional session fragment.
            sb.Append("\"percentiles\":{");
            sb.Append("\"cpu\":").Append(s.CpuPct).Append(",");
            sb.Append("\"gpu\":").Append(s.GpuPct).Append(",");
            sb.Append("\"ram\":").Append(s.RamPct).Append(",");
            sb.Append("\"storage\":").Append(s.StoragePct).Append("}");

            // Fragment de contexte session, ajouté en dernier pour ne pas décaler les clés historiques.
            try { sb.Append(",").Append(SessionContext.BuildScanContextFragment()); } catch {}

            sb.Append("}");
            return sb.ToString();
        }

        // ---- helpers de lecture (silencieux sur exception) ----

        private struct RamDetails
        {
            public string Type;
            public int    SpeedMhz;
            public int    Channels;
        }

        private static RamDetails GetRamDetails()
        {
            // These defaults are what the report sends when WMI fails or returns no rows: type
            // unknown, 0 MHz, 0 channels.
            var d = new RamDetails { Type = "unknown", SpeedMhz = 0, Channels = 0 };
            try
            {
                using (var s = new ManagementObjectSearcher("SELECT SMBIOSMemoryType,Speed FROM Win32_PhysicalMemory"))
                {
                    // slots counts every row returned and is reported as the channel count.
                    int slots = 0;
                    // Tracks the lowest positive speed; rows with 0 or unreadable speed are
                    // ignored. Example: rows at 3200 and 2666 give 2666.
                    int slowestSpeed = int.MaxValue;
                    string type = null;
                    foreach (ManagementObject o in s.Get())
                    {
                        slots++;
                        try
                        {
                            int speed = Convert.ToInt32(o["Speed"] ?? 0);
                            if (speed > 0 && speed < slowestSpeed) slowestSpeed = speed;
                        }
                        catch {}
                        // Type is taken from the first row whose code appears in the switch; an
                        // unlisted code leaves type null, so later rows still get a chance.
                        if (type == null)
                        {
                            try
                            {
                                int t = Convert.ToInt32(o["SMBIOSMemoryType"] ?? 0);
                                switch (t)
                                {
                                    case 20: type = "DDR";  break; // DDR legacy
                                    case 21: type = "DDR2"; break;
                                    case 24: type = "DDR3"; break;
                                    case 26: type = "DDR4"; break;
                                    case 34: type = "DDR5"; break;
                                    default: break;         // inconnu/autre → on ne touche pas
                                }
                            }
                            catch {}
                        }
                    }
                    d.Channels = slots;
                    // int.MaxValue means no row had a positive speed, so SpeedMhz keeps its 0
                    // default.
                    if (slowestSpeed != int.MaxValue) d.SpeedMhz = slowestSpeed;
                    if (!string.IsNullOrEmpty(type)) d.Type = type;
                }
            }
            catch {}
            return d;
        }

        private static int GetSystemDriveFreePct()
        {
            try
            {
                // Uses the drive that holds the system directory. Example: 120 GB free of 480 GB
                // gives 25. It returns -1 when the drive is not ready, reports zero size, or the
                // lookup throws.
                var d = new DriveInfo(Path.GetPathRoot(Environment.SystemDirectory));
                if (d.IsReady && d.TotalSize > 0)
                    return (int)Math.Round(100.0 * d.TotalFreeSpace / d.TotalSize);
            }
            catch {}
            return -1;
        }

        private struct BatteryDetails
        {
            public int HealthPct;
            public int Cycles;
        }

        private static BatteryDetails GetBatteryDetails()
        {
            // Both fields stay -1 when BatteryService returns null or throws.
            var d = new BatteryDetails { HealthPct = -1, Cycles = -1 };
            try
            {
                var b = BatteryService.GetBatteryInfo();
                if (b != null)
                {
                    d.HealthPct = b.HealthPercentInt;
                    d.Cycles    = b.CycleCountInt;
                }
            }
            catch {}
            return d;
        }

        private static int GetMaxCpuTempCelsius()
        {
            try
            {
                var sensors = SensorsLive.GetSensorsData();
                if (sensors != null && sensors.Temperatures != null && sensors.Temperatures.Count > 0)
                {
                    // Takes the highest value among all entries in Temperatures, rounded to whole
                    // degrees; -1 when there are no readings or the call fails.
                    return (int)Math.Round(sensors.Temperatures.Max(t => t.Value));
                }
            }
            catch {}
            return -1;
        }

        private static List<string> GetMonitorResolutions()
        {
            // An empty list means the query failed. A row with a zero, missing or unconvertible
            // resolution is skipped on its own.
            var result = new List<string>();
            try
            {
                using (var s = new ManagementObjectSearcher("SELECT CurrentHorizontalResolution,CurrentVerticalResolution FROM Win32_VideoController"))
                {
                    foreach (ManagementObject o in s.Get())
                    {
                        try
                        {
                            int w = Convert.ToInt32(o["CurrentHorizontalResolution"] ?? 0);
                            int h = Convert.ToInt32(o["CurrentVerticalResolution"] ?? 0);
                            if (w > 0 && h > 0) result.Add(w + "x" + h);
                        }
                        catch {}
                    }
                }
            }
            catch {}
            return result;
        }

        private struct OsInfoBundle
        {
            public string InstallDateIso;
            public int    UptimeDays;
            public string Edition;
        }

        private static OsInfoBundle GetOsInfo()
        {
            // Empty strings and -1 are the unknown values. Each property is read in its own try,
            // so one bad value leaves the others set.
            var d = new OsInfoBundle { InstallDateIso = "", UptimeDays = -1, Edition = "" };
            try
            {
                using (var s = new ManagementObjectSearcher("SELECT InstallDate,LastBootUpTime,Caption FROM Win32_OperatingSystem"))
                {
                    foreach (ManagementObject o in s.Get())
                    {
                        try
                        {
                            string rawInstall = (o["InstallDate"] ?? "").ToString();
                            if (!string.IsNullOrEmpty(rawInstall))
                                d.InstallDateIso = ManagementDateTimeConverter.ToDateTime(rawInstall).ToString("yyyy-MM-dd");
                        }
                        catch {}
                        try
                        {
                            string rawBoot = (o["LastBootUpTime"] ?? "").ToString();
                            if (!string.IsNullOrEmpty(rawBoot))
                            {
                                var bootTime = ManagementDateTimeConverter.ToDateTime(rawBoot);
                                // Whole days since the last boot, rounded down: a boot 2.9 days
                                // ago gives 2. Both times are local, so the difference is not
                                // shifted by the UTC offset.
                                d.UptimeDays = (int)Math.Floor((DateTime.Now - bootTime).TotalDays);
                            }
                        }
                        catch {}
                        try { d.Edition = (o["Caption"] ?? "").ToString(); } catch { }
                        break; // un seul OS exposé par machine
                    }
                }
            }
            catch {}
            return d;
        }

        private static string GetWindowsBuildSafe()
        {
            try
            {
                // Returns the first instance's BuildNumber, or an empty string when the query
                // fails or returns nothing; that empty value still enters the fingerprint.
                using (var s = new ManagementObjectSearcher("SELECT BuildNumber FROM Win32_OperatingSystem"))
                {
                    foreach (ManagementObject o in s.Get())
                        return (o["BuildNumber"] ?? "").ToString();
                }
            }
            catch {}
            return "";
        }

        private static int SafeGetCpuYear(string cpu)
        {
            // 0 stands for an unknown year when the benchmark lookup throws.
            try { return BenchmarkService.GetCpuReleaseYear(cpu); } catch { return 0; }
        }

        private static string SafeGetActivatedCode()
        {
            // An empty string when the activation lookup throws, which BuildReportJson sends as an
            // empty code.
            try { return ActivationService.GetActivatedCode(); } catch { return ""; }
        }

    }
}
