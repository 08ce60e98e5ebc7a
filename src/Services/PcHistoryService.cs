/*
 * Saves each diagnostic scan as its own JSON file in the user data history folder, then rebuilds
 * per-machine groups from those files. SaveScan sets the record's Id from its timestamp and
 * sanitized machine name before writing, LoadAllScans reads every file back, and GetPcGroups folds
 * the records into one group per machine name that holds the newest health and prebuy scans.
 * User-chosen display names are kept apart in labels.json, which every directory scan skips, and
 * are merged into groups by machine name. The JSON is written by hand and read back with regular
 * expressions, so Serialize and the Get* readers must agree on key names and value shapes.
 * SaveScan, RenameGroup and DeleteGroup swallow every exception, so their callers never see a
 * failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using DiagHubv2.Models;

namespace DiagHubv2.Services
{
    internal static class PcHistoryService
    {
        // <UserDataPath>\history\<id>.json
        private static string HistoryDir => Path.Combine(SystemInfoService.UserDataPath, "history");
        /// <summary>
        /// Lives in the same folder as the scan files, which is why LoadAllScans and DeleteGroup
        /// skip this file name explicitly.
        /// </summary>
        private static string LabelsPath => Path.Combine(HistoryDir, "labels.json");

        /// <summary>
        /// Changes record.Id in place, so the caller's object carries the stored file name once the
        /// call returns.
        /// </summary>
        internal static void SaveScan(ScanRecord record)
        {
            try
            {
                // Needed before the first write; does nothing when the folder already exists.
                Directory.CreateDirectory(HistoryDir);
                string safe = SanitizeFileName(record.MachineName);
                // The Id is the timestamp as yyyyMMdd_HHmmss, then '_', then the sanitized name,
                // so two scans of one machine within the same second share an Id and the later
                // write replaces the earlier file.
                record.Id = record.Timestamp.ToString("yyyyMMdd_HHmmss") + "_" + safe;
                File.WriteAllText(Path.Combine(HistoryDir, record.Id + ".json"), Serialize(record), Encoding.UTF8);
            }
            catch { }
        }

        /// <summary>
        /// Returns records in the order Directory.GetFiles yields them. A missing folder gives an
        /// empty list, and files that cannot be read are skipped without notice.
        /// </summary>
        internal static List<ScanRecord> LoadAllScans()
        {
            var records = new List<ScanRecord>();
            if (!Directory.Exists(HistoryDir)) return records;
            foreach (string file in Directory.GetFiles(HistoryDir, "*.json"))
            {
                if (Path.GetFileName(file) == "labels.json") continue;
                try
                {
                    var r = Deserialize(File.ReadAllText(file, Encoding.UTF8));
                    if (r != null) records.Add(r);
                }
                catch { }
            }
            return records;
        }

        internal static List<PcGroup> GetPcGroups()
        {
            var all = LoadAllScans();
            var labels = LoadLabels();
            // Grouping ignores case, so "PC-01" and "pc-01" share one group, which is named with
            // the spelling read first.
            var dict = new Dictionary<string, PcGroup>(StringComparer.OrdinalIgnoreCase);

            foreach (var r in all)
            {
                string key = r.MachineName ?? "unknown";
                if (!dict.ContainsKey(key))
                    dict[key] = new PcGroup { MachineName = key };

                var g = dict[key];
                // Scans with any other mode still create a group but fill neither slot. The strict
                // > keeps the record read first when two timestamps are equal.
                if (r.ScanMode == "health")
                {
                    if (g.LatestHealth == null || r.Timestamp > g.LatestHealth.Timestamp)
                        g.LatestHealth = r;
                }
                else if (r.ScanMode == "prebuy")
                {
                    if (g.LatestPrebuy == null || r.Timestamp > g.LatestPrebuy.Timestamp)
                        g.LatestPrebuy = r;
                }
            }

            // Labels are also keyed ignoring case, so a label matches its group whatever the
            // spelling.
            foreach (var g in dict.Values)
                if (labels.TryGetValue(g.MachineName, out string l))
                    g.UserLabel = l;

            return dict.Values.OrderByDescending(g => g.LastScanTime).ToList();
        }

        /// <summary>
        /// Stores the trimmed label under the machine name and replaces any earlier one. A null
        /// newLabel throws inside the try, so nothing is saved. Scan files are left untouched, and
        /// GetPcGroups reads the label back.
        /// </summary>
        internal static void RenameGroup(string machineName, string newLabel)
        {
            try
            {
                var labels = LoadLabels();
                labels[machineName] = newLabel.Trim();
                SaveLabels(labels);
            }
            catch { }
        }

        /// <summary>
        /// Reads MachineName straight from the raw JSON and compares it ignoring case, matching how
        /// GetPcGroups groups records. Each file is tried on its own, so one file that cannot be
        /// deleted does not stop the rest. The machine's label is removed afterwards.
        /// </summary>
        internal static void DeleteGroup(string machineName)
        {
            try
            {
                if (!Directory.Exists(HistoryDir)) return;
                foreach (string file in Directory.GetFiles(HistoryDir, "*.json"))
                {
                    if (Path.GetFileName(file) == "labels.json") continue;
                    try
                    {
                        var json = File.ReadAllText(file, Encoding.UTF8);
                        if (string.Equals(GetStr(json, "MachineName"), machineName, StringComparison.OrdinalIgnoreCase))
                            File.Delete(file);
                    }
                    catch { }
                }
                var labels = LoadLabels();
                labels.Remove(machineName);
                SaveLabels(labels);
            }
            catch { }
        }

        // ── labels.json ─────────────────────────────────────────────

        private static Dictionary<string, string> LoadLabels()
        {
            // Uses the same case-insensitive comparer as the groups, so lookups by machine name
            // agree.
            var dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (!File.Exists(LabelsPath)) return dict;
            try
            {
                string json = File.ReadAllText(LabelsPath, Encoding.UTF8);
                // Matches each "key":"value" pair of quoted strings and allows backslash escapes
                // inside the value. Only values are unescaped, and a later duplicate key
                // overwrites an earlier one. A failed read returns an empty or partly filled
                // dictionary.
                foreach (Match m in Regex.Matches(json, @"""([^""]+)""\s*:\s*""((?:[^""\\]|\\.)*)""")    )
                    dict[m.Groups[1].Value] = UnescapeJson(m.Groups[2].Value);
            }
            catch { }
            return dict;
        }

        /// <summary>
        /// Has no try of its own, so whatever the write throws reaches callers, which catch it. It
        /// rewrites the whole file each time, so callers pass the full set as loaded by LoadLabels.
        /// </summary>
        private static void SaveLabels(Dictionary<string, string> labels)
        {
            Directory.CreateDirectory(HistoryDir);
            var sb = new StringBuilder("{");
            bool first = true;
            foreach (var kv in labels)
            {
                // A comma goes before every entry except the first, so the object stays valid with
                // zero, one or many entries.
                if (!first) sb.Append(",");
                sb.AppendFormat("\"{0}\":\"{1}\"", EscapeJson(kv.Key), EscapeJson(kv.Value));
                first = false;
            }
            sb.Append("}");
            File.WriteAllText(LabelsPath, sb.ToString(), Encoding.UTF8);
        }

        // ── Sérialisation JSON manuelle ──────────────────────────────

        private static string Serialize(ScanRecord r)
        {
            var sb = new StringBuilder();
            // Every helper ends its line with a comma, and null strings are written as "".
            void S(string k, string v) => sb.AppendFormat("  \"{0}\": \"{1}\",\n", k, EscapeJson(v ?? ""));
            void I(string k, int v)    => sb.AppendFormat("  \"{0}\": {1},\n", k, v);
            void B(string k, bool v)   => sb.AppendFormat("  \"{0}\": {1},\n", k, v ? "true" : "false");

            sb.AppendLine("{");
            S("Id",                r.Id);
            S("MachineName",       r.MachineName);
            S("UserLabel",         r.UserLabel);
            S("ScanMode",          r.ScanMode);
            // Written without an offset, in a form that DateTime.TryParse in Deserialize reads
            // back.
            S("Timestamp",         r.Timestamp.ToString("yyyy-MM-ddTHH:mm:ss"));
            S("CpuName",           r.CpuName);
            // RamGb is a string field, so it is written quoted and read with GetStr.
            S("RamGb",             r.RamGb);
            S("GpuName",           r.GpuName);
            B("HasSsd",            r.HasSsd);
            B("HasBattery",        r.HasBattery);
            I("BatteryHealthPct",  r.BatteryHealthPct);
            I("ScoreVersion",      r.ScoreVersion);
            I("HealthScore",       r.HealthScore);
            I("PowerScore",        r.PowerScore);
            I("OfficeScore",       r.OfficeScore);
            I("MediaScore",        r.MediaScore);
            I("GamingScore",       r.GamingScore);
            I("ProScore",          r.ProScore);
            I("CriticalCount",     r.CriticalCount);
            I("WarningCount",      r.WarningCount);
            S("MainIssue",         r.MainIssue);
            S("ComponentGradesRaw",r.ComponentGradesRaw);
            I("StorageScore",      r.StorageScore);
            I("BatteryCardScore",  r.BatteryCardScore);
            I("TemperatureScore",  r.TemperatureScore);
            I("UpdatesScore",      r.UpdatesScore);
            I("StartupScore",      r.StartupScore);
            I("CpuPct",            r.CpuPct);
            I("RamPct",            r.RamPct);
            I("GpuPct",            r.GpuPct);
            // Written last and by hand, without the trailing comma the helpers add, so the object
            // closes as valid JSON. Any new field must go above this line.
            sb.AppendFormat("  \"StoragePct\": {0}\n", r.StoragePct);
            sb.Append("}");
            return sb.ToString();
        }

        private static ScanRecord Deserialize(string json)
        {
            // Only blank text yields null. Any other text yields a record in which missing strings
            // are "", missing integers are -1, missing booleans are false and a missing
            // ScoreVersion is 1.
            if (string.IsNullOrWhiteSpace(json)) return null;
            var r = new ScanRecord
            {
                Id                 = GetStr(json, "Id"),
                MachineName        = GetStr(json, "MachineName"),
                UserLabel          = GetStr(json, "UserLabel"),
                ScanMode           = GetStr(json, "ScanMode"),
                CpuName            = GetStr(json, "CpuName"),
                RamGb              = GetStr(json, "RamGb"),
                GpuName            = GetStr(json, "GpuName"),
                HasSsd             = GetBool(json, "HasSsd"),
                HasBattery         = GetBool(json, "HasBattery"),
                BatteryHealthPct   = GetInt(json, "BatteryHealthPct"),
                ScoreVersion       = GetIntWithFallback(json, "ScoreVersion", 1),
                HealthScore        = GetInt(json, "HealthScore"),
                PowerScore         = GetInt(json, "PowerScore"),
                OfficeScore        = GetInt(json, "OfficeScore"),
                MediaScore         = GetInt(json, "MediaScore"),
                GamingScore        = GetInt(json, "GamingScore"),
                ProScore           = GetInt(json, "ProScore"),
                CriticalCount      = GetInt(json, "CriticalCount"),
                WarningCount       = GetInt(json, "WarningCount"),
                MainIssue          = GetStr(json, "MainIssue"),
                ComponentGradesRaw = GetStr(json, "ComponentGradesRaw"),
                StorageScore       = GetInt(json, "StorageScore"),
                BatteryCardScore   = GetInt(json, "BatteryCardScore"),
                TemperatureScore   = GetInt(json, "TemperatureScore"),
                UpdatesScore       = GetInt(json, "UpdatesScore"),
                StartupScore       = GetInt(json, "StartupScore"),
                CpuPct             = GetInt(json, "CpuPct"),
                RamPct             = GetInt(json, "RamPct"),
                GpuPct             = GetInt(json, "GpuPct"),
                StoragePct         = GetInt(json, "StoragePct"),
            };
            // A missing or unparsable timestamp leaves the default value, and GetPcGroups then
            // keeps such a record only if its slot is still empty.
            if (DateTime.TryParse(GetStr(json, "Timestamp"), out var ts))
                r.Timestamp = ts;
            return r;
        }

        private static string GetStr(string json, string key)
        {
            // Takes the first quoted key followed by a quoted string, keeping escaped quotes
            // inside the value. For example, "MainIssue": "a\"b" yields a"b after unescaping. The
            // result is "" when the key is absent or its value is not a string.
            var m = Regex.Match(json, "\"" + Regex.Escape(key) + "\"\\s*:\\s*\"((?:[^\"\\\\]|\\\\.)*)\"")    ;
            if (!m.Success) return "";
            return UnescapeJson(m.Groups[1].Value);
        }

        private static int GetInt(string json, string key)
        {
            var m = Regex.Match(json, "\"" + Regex.Escape(key) + "\"\\s*:\\s*(-?\\d+)");
            // -1 stands for a missing key and also for a number too large for int, since TryParse
            // fails on overflow.
            return m.Success && int.TryParse(m.Groups[1].Value, out int v) ? v : -1;
        }

        private static int GetIntWithFallback(string json, string key, int fallback)
        {
            var m = Regex.Match(json, "\"" + Regex.Escape(key) + "\"\\s*:\\s*(-?\\d+)");
            // Uses the same pattern as GetInt but lets the caller choose the value for a missing
            // key.
            return m.Success && int.TryParse(m.Groups[1].Value, out int v) ? v : fallback;
        }

        private static bool GetBool(string json, string key)
        {
            var m = Regex.Match(json, "\"" + Regex.Escape(key) + "\"\\s*:\\s*(true|false)");
            // Returns false when the key is absent or its value is not a bare true or false.
            return m.Success && m.Groups[1].Value == "true";
        }

        /// <summary>
        /// Backslashes are doubled first, so the backslashes added later for quotes and control
        /// characters are not doubled again.
        /// </summary>
        private static string EscapeJson(string s) =>
            (s ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "\\r").Replace("\t", "\\t");

        /// <summary>
        /// Reverses EscapeJson: \n, \r and \t become control characters, and any other escaped
        /// character stands for itself, so \\ gives \ and \" gives ".
        /// </summary>
        private static string UnescapeJson(string s) =>
            Regex.Replace(s ?? "", @"\\(.)", m => m.Groups[1].Value == "n" ? "\n" : m.Groups[1].Value == "r" ? "\r" : m.Groups[1].Value == "t" ? "\t" : m.Groups[1].Value);

        /// <summary>
        /// A null or blank name becomes "unknown". Every invalid file-name character becomes '_'
        /// and the result is cut to 40 characters, so "A/B" is stored as "A_B".
        /// </summary>
        private static string SanitizeFileName(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return "unknown";
            foreach (char c in Path.GetInvalidFileNameChars())
                name = name.Replace(c, '_');
            return name.Length > 40 ? name.Substring(0, 40) : name;
        }
    }
}
