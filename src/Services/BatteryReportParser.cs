using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace DiagHubv2.Services
{
    /// <summary>
    /// Reads Windows' battery report (powercfg /batteryreport in its XML form): capacities, wear,
    /// cycle count, estimated autonomy and the recent usage of the last days.
    /// </summary>
    internal static class BatteryReportParser
    {
        internal class Report
        {
            /// <summary>Capacities in mWh, summed over the batteries.</summary>
            public long DesignCapacityMWh { get; set; }
            public long FullChargeCapacityMWh { get; set; }
            /// <summary>Share of the design capacity lost, in %; null when the design capacity is unknown.</summary>
            public double? WearPercent => DesignCapacityMWh > 0
                ? Math.Max(0, 100.0 * (DesignCapacityMWh - FullChargeCapacityMWh) / DesignCapacityMWh)
                : (double?)null;
            /// <summary>Null when the battery does not report it.</summary>
            public int? CycleCount { get; set; }
            /// <summary>Windows' estimate of the active run time on a full charge; null when it has none.</summary>
            public TimeSpan? EstimatedAutonomy { get; set; }
            public List<UsageEntry> RecentUsage { get; set; } = new List<UsageEntry>();
        }

        /// <summary>One state change of the recent usage: active, suspended or standby, on battery or AC.</summary>
        internal class UsageEntry
        {
            public DateTime Start { get; set; }
            public string State { get; set; } = "";
            public bool OnBattery { get; set; }
            public long RemainingMWh { get; set; }
            /// <summary>Null when the full charge capacity of the entry is unknown.</summary>
            public double? RemainingPercent { get; set; }
        }

        /// <summary>Null when the PC has no battery or powercfg fails.</summary>
        public static Report GenerateAndParse()
        {
            string path = Path.Combine(Path.GetTempPath(), "diaghub-battery-" + Guid.NewGuid().ToString("N") + ".xml");
            try
            {
                // Without a battery powercfg exits with an error and writes no report.
                if (DiagUtils.RunHidden("powercfg.exe", "/batteryreport /output \"" + path + "\" /xml", out _) != 0 || !File.Exists(path))
                    return null;
                return Parse(File.ReadAllText(path));
            }
            catch { return null; }
            finally { try { File.Delete(path); } catch { } }
        }

        /// <summary>Null when the report lists no battery.</summary>
        internal static Report Parse(string xml)
        {
            var root = XDocument.Parse(xml).Root;
            XNamespace ns = root.Name.Namespace;
            var batteries = root.Element(ns + "Batteries")?.Elements(ns + "Battery").ToList();
            if (batteries == null || batteries.Count == 0) return null;

            var report = new Report
            {
                DesignCapacityMWh = batteries.Sum(b => Number(b.Element(ns + "DesignCapacity")?.Value)),
                FullChargeCapacityMWh = batteries.Sum(b => Number(b.Element(ns + "FullChargeCapacity")?.Value))
            };
            long cycles = Number(batteries[0].Element(ns + "CycleCount")?.Value);
            if (cycles > 0) report.CycleCount = (int)cycles;

            string runtime = root.Element(ns + "RuntimeEstimates")?.Element(ns + "FullChargeCapacity")?.Element(ns + "ActiveRuntime")?.Value;
            // An xs:duration such as PT5H12M; missing or zero means Windows has no estimate yet.
            try { var autonomy = XmlConvert.ToTimeSpan(runtime); if (autonomy > TimeSpan.Zero) report.EstimatedAutonomy = autonomy; } catch { }

            foreach (var e in root.Element(ns + "RecentUsage")?.Elements(ns + "UsageEntry") ?? Enumerable.Empty<XElement>())
            {
                if (!DateTime.TryParse((string)e.Attribute("LocalTimestamp"), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime start)) continue;
                long remaining = Number((string)e.Attribute("ChargeCapacity"));
                long full = Number((string)e.Attribute("FullChargeCapacity"));
                report.RecentUsage.Add(new UsageEntry
                {
                    Start = start,
                    State = (string)e.Attribute("EntryType") ?? "",
                    OnBattery = (string)e.Attribute("Ac") == "0",
                    RemainingMWh = remaining,
                    RemainingPercent = full > 0 ? 100.0 * remaining / full : (double?)null
                });
            }
            return report;
        }

        /// <summary>0 for a missing or unreadable value.</summary>
        private static long Number(string value) =>
            long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out long n) ? n : 0;
    }
}
