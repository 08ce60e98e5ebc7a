/*
 * Builds a one-line summary of installed memory from two WMI queries, one for the slot count of
 * the memory arrays and one for the physical modules. The modules are folded into a total size,
 * the highest reported speed and the first recognised DDR type, and each module also becomes a
 * text entry of its own. The pieces are joined with " | ". Labels and fixed messages are French
 * when lang is "fr" and English otherwise.
 */
using System;
using System.Collections.Generic;
using System.Management;

namespace DiagHubv2.Services
{
    /// <summary>Lecture des caractéristiques mémoire via WMI.</summary>
    internal static class RamService
    {
        public static string GetRamTechSpecsString(string lang)
        {
            bool fr = lang == "fr";
            try
            {
                long totalBytes = 0;
                int speedMhz = 0;
                string ramType = null;
                int slotsAvailable = 0;
                var moduleList = new List<string>();
                try
                {
                    // A failed slot query is tolerated: slotsAvailable stays 0 and the slots entry
                    // is left out.
                    using (var searcher = new ManagementObjectSearcher("SELECT MemoryDevices FROM Win32_PhysicalMemoryArray WHERE Use = 3"))
                        foreach (ManagementObject arr in searcher.Get())
                            slotsAvailable += Convert.ToInt32(arr["MemoryDevices"] ?? 0);
                }
                catch { }

                using (var searcher = new ManagementObjectSearcher("SELECT Capacity, Speed, SMBIOSMemoryType, Manufacturer, PartNumber, DeviceLocator FROM Win32_PhysicalMemory"))
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        long cap = Convert.ToInt64(obj["Capacity"] ?? 0L);
                        // Modules that report no capacity are ignored entirely, so they count
                        // toward neither the total nor the module count in the slots entry.
                        if (cap <= 0) continue;
                        int mhz = Convert.ToInt32(obj["Speed"] ?? 0);
                        int smBios = Convert.ToInt32(obj["SMBIOSMemoryType"] ?? 0);
                        string vendor = (obj["Manufacturer"]?.ToString() ?? "").Trim();
                        string part = (obj["PartNumber"]?.ToString() ?? "").Trim();
                        string slot = (obj["DeviceLocator"]?.ToString() ?? "").Trim();

                        totalBytes += cap;
                        // The summary shows the highest speed across all modules, not a per-module
                        // figure.
                        if (mhz > speedMhz) speedMhz = mhz;
                        // The first module whose code DdrType maps sets the type. An unmapped code
                        // returns null, so later modules get their turn.
                        if (ramType == null && smBios != 0) ramType = DdrType(smBios);

                        // Rounded to whole gigabytes, so 8589934592 bytes gives 8. The unit text
                        // "Go" is used in both languages.
                        double gb = Math.Round(cap / (1024.0 * 1024 * 1024));
                        string moduleText = string.Format("{0} : {1} Go", slot, gb);
                        var details = new List<string>();
                        if (!string.IsNullOrEmpty(vendor) && !vendor.Equals("Unknown", StringComparison.OrdinalIgnoreCase))
                            details.Add(vendor);
                        if (!string.IsNullOrEmpty(part))
                            details.Add(part);
                        if (mhz > 0)
                            details.Add(string.Format("{0} MHz", mhz));
                        if (details.Count > 0)
                            moduleText += " : " + string.Join(" ", details);
                        moduleList.Add(moduleText);
                    }

                // A zero total means no module reported a capacity, and a message that the details
                // are not exposed replaces the summary.
                if (totalBytes == 0) return fr ? "Détails RAM non exposés par Windows sur ce PC." : "RAM details not exposed by Windows on this PC.";
                double totalGb = Math.Round(totalBytes / (1024.0 * 1024 * 1024));
                var parts = new List<string>();
                // Yields, for example, "Total : 16 Go DDR4 · 3200 MHz", followed by the slots
                // entry and one entry per module.
                parts.Add((fr ? "Total" : "Total") + " : " + totalGb + " Go" + (ramType != null ? " " + ramType : "") + (speedMhz > 0 ? " · " + speedMhz + " MHz" : ""));
                if (slotsAvailable > 0)
                    parts.Add((fr ? "Emplacements" : "Slots") + " : " + moduleList.Count + " / " + slotsAvailable);
                foreach (string m in moduleList) parts.Add(m);
                return string.Join(" | ", parts);
            }
            catch { return fr ? "Lecture RAM impossible." : "RAM read failed."; }
        }

        /// <summary>
        /// Maps only the codes listed below. Any other code gives null, which leaves the type out
        /// of the summary.
        /// </summary>
        private static string DdrType(int smBiosType)
        {
            switch (smBiosType)
            {
                case 20: return "DDR";
                case 21: return "DDR2";
                case 24: return "DDR3";
                case 26: return "DDR4";
                case 34: return "DDR5";
                default: return null;
            }
        }
    }
}
