/*
 * Reads local disk information: used and free space on the C: fixed drive, a merged list of
 * physical disks, and a registry-based check for whether any SSD is present. The physical-disk
 * list comes from two WMI classes, Win32_DiskDrive and MSFT_PhysicalDisk. Each is read into its
 * own list, each entry is keyed by normalized model plus its occurrence index, entries with the
 * same key are merged, and removable-looking names are dropped. Exceptions in these queries are
 * swallowed, so failures give empty lists, -1 values or false. User-facing labels are in French
 * ("Go", "Type inconnu", "Disque physique").
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.ServiceProcess;
using System.Windows;
using System.Windows.Forms;

namespace DiagHubv2.Services
{
    internal static class DiskService
    {
        /// <summary>
        /// Uses the first ready fixed drive whose root starts with C and returns rounded values,
        /// with sizes in units of 1024^3 bytes. Example: 500 total and 120 free gives (380/500)*100
        /// = 76 percent. Returns (-1, -1, -1) when no drive matches, its size is zero, or reading
        /// throws.
        /// </summary>
        internal static (int UsagePercent, long FreeGb, long TotalGb) GetSystemDriveUsage()
        {
            try
            {
                var drive = DriveInfo.GetDrives().FirstOrDefault(d => d.DriveType == DriveType.Fixed && d.IsReady && d.Name.StartsWith("C", StringComparison.OrdinalIgnoreCase));
                if (drive != null && drive.TotalSize > 0)
                {
                    // The subtraction is done in long and the division in double, so the fraction
                    // is not truncated to zero before rounding.
                    int usagePercent = (int)Math.Round(((drive.TotalSize - drive.AvailableFreeSpace) / (double)drive.TotalSize) * 100);
                    long freeGb = (long)Math.Round(drive.AvailableFreeSpace / 1024d / 1024d / 1024d);
                    long totalGb = (long)Math.Round(drive.TotalSize / 1024d / 1024d / 1024d);
                    return (usagePercent, freeGb, totalGb);
                }
            }
            catch { }
            return (-1, -1, -1);
        }

        /// <summary>
        /// GroupBy keeps groups in order of each key's first appearance. Win32 entries are
        /// concatenated first, so when both sources match, the Win32 snapshot is the one
        /// MergeDiskSnapshots keeps and updates.
        /// </summary>
        internal static List<PhysicalDiskSnapshot> GetPhysicalDisks()
        {
            var disks = new List<PhysicalDiskSnapshot>();
            AddWin32DiskDrives(disks);
            var storageDisks = new List<PhysicalDiskSnapshot>();
            AddStoragePhysicalDisks(storageDisks);

            // Both sources can report the same disk, so entries are grouped by model with
            // whitespace collapsed and case ignored, paired by their order among same-model disks
            // within each source. Removable media is filtered after merging, so
            // a card reader counts only once toward the check and is always dropped.
            return KeyByModelOccurrence(disks).Concat(KeyByModelOccurrence(storageDisks))
                .GroupBy(p => p.Key, StringComparer.OrdinalIgnoreCase)
                .Select(g => MergeDiskSnapshots(g.Select(p => p.Disk).ToList()))
                .Where(d => !LooksLikeRemovableMedia(d.Model))
                .ToList();
        }

        /// <summary>
        /// Pairs each disk with the key "model#n", where n counts earlier disks with the same
        /// normalized model in this list only. Example: two "Disk A" entries in one source become
        /// "Disk A#0" and "Disk A#1". They stay separate from each other, while each merges with
        /// the same-numbered entry from the other source.
        /// </summary>
        private static IEnumerable<(string Key, PhysicalDiskSnapshot Disk)> KeyByModelOccurrence(List<PhysicalDiskSnapshot> source)
        {
            var seen = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            foreach (var disk in source)
            {
                string model = NormalizeDiskModel(disk.Model);
                // For a model not yet seen, TryGetValue leaves count at 0, so the first occurrence
                // gets index 0.
                seen.TryGetValue(model, out int count);
                seen[model] = count + 1;
                yield return (model + "#" + count, disk);
            }
        }

        /// <summary>
        /// Case-insensitive substring test; "generic" only counts together with "storage" or
        /// "flash". A null model is treated as not removable.
        /// </summary>
        private static bool LooksLikeRemovableMedia(string model)
        {
            string value = (model ?? "").ToLowerInvariant();
            return value.Contains("sdhc") ||
                   value.Contains("sdxc") ||
                   value.Contains("sd/mmc") ||
                   value.Contains("card reader") ||
                   value.Contains("flash disk") ||
                   value.Contains("usb disk") ||
                   value.Contains("usb storage") ||
                   value.Contains("usb device") ||
                   (value.Contains("generic") && (value.Contains("storage") || value.Contains("flash")));
        }

        /// <summary>
        /// BusType is left at "unknown" here, so a bus label can only come from the storage source.
        /// The catch sits outside the loop, so rows added before a failure are kept.
        /// </summary>
        private static void AddWin32DiskDrives(List<PhysicalDiskSnapshot> disks)
        {
            try
            {
                var scope = new ManagementScope(@"root\CIMV2");
                var query = new ObjectQuery("SELECT Model,Size,MediaType,InterfaceType,PNPDeviceID FROM Win32_DiskDrive");
                var options = new EnumerationOptions { Timeout = TimeSpan.FromSeconds(2) };
                using (var searcher = new ManagementObjectSearcher(scope, query, options))
                {
                    foreach (ManagementObject drive in searcher.Get())
                    {
                        string model = ValueOrEmpty(drive["Model"]);
                        string mediaType = ValueOrEmpty(drive["MediaType"]);
                        string interfaceType = ValueOrEmpty(drive["InterfaceType"]);
                        string pnpId = ValueOrEmpty(drive["PNPDeviceID"]);
                        disks.Add(new PhysicalDiskSnapshot
                        {
                            Model = string.IsNullOrWhiteSpace(model) ? "Disque physique" : model,
                            Size = FormatBytes(ToLong(drive["Size"])),
                            TypeLabel = NormalizeDiskType(mediaType + " " + interfaceType + " " + pnpId, model),
                            IsSsd = LooksLikeSsd(mediaType + " " + interfaceType + " " + pnpId + " " + model)
                        });
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// MSFT_PhysicalDisk reports MediaType and BusType as numeric codes, which are mapped to
        /// labels here and in BusTypeLabel.
        /// </summary>
        private static void AddStoragePhysicalDisks(List<PhysicalDiskSnapshot> disks)
        {
            try
            {
                var scope = new ManagementScope(@"root\Microsoft\Windows\Storage");
                var query = new ObjectQuery("SELECT FriendlyName,Size,MediaType,BusType FROM MSFT_PhysicalDisk");
                var options = new EnumerationOptions { Timeout = TimeSpan.FromSeconds(2) };
                using (var searcher = new ManagementObjectSearcher(scope, query, options))
                {
                    foreach (ManagementObject drive in searcher.Get())
                    {
                        string model = ValueOrEmpty(drive["FriendlyName"]);
                        long mediaType = ToLong(drive["MediaType"]);
                        // Only codes 3, 4 and 5 give a definite type. Any other value, including a
                        // missing one read as 0 by ToLong, gives the unknown label.
                        string label = mediaType == 4 ? "SSD" : mediaType == 3 ? "HDD" : mediaType == 5 ? "SCM" : "Type inconnu";
                        disks.Add(new PhysicalDiskSnapshot
                        {
                            Model = string.IsNullOrWhiteSpace(model) ? "Disque physique" : model,
                            Size = FormatBytes(ToLong(drive["Size"])),
                            TypeLabel = label,
                            IsSsd = mediaType == 4 || mediaType == 5 || LooksLikeSsd(model),
                            BusType = BusTypeLabel(ToLong(drive["BusType"]))
                        });
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Mutates and returns the first snapshot, keeping its model. It takes the type and SSD
        /// flag from the first entry with a definite type, and the first bus that is not "unknown".
        /// Example: Win32 "Type inconnu" plus storage "SSD"/"NVMe" yields SSD, IsSsd true, bus
        /// NVMe. GroupBy never produces an empty group, so First() does not throw.
        /// </summary>
        private static PhysicalDiskSnapshot MergeDiskSnapshots(List<PhysicalDiskSnapshot> snapshots)
        {
            var first = snapshots.First();
            var typed = snapshots.FirstOrDefault(d => d.TypeLabel == "SSD" || d.TypeLabel == "HDD" || d.TypeLabel == "SCM");
            if (typed != null)
            {
                first.TypeLabel = typed.TypeLabel;
                first.IsSsd = typed.IsSsd;
            }

            var bus = snapshots.FirstOrDefault(d => d.BusType != "unknown");
            if (bus != null)
            {
                first.BusType = bus.BusType;
            }

            // FormatBytes returns "" for a zero size, so a disk whose size was unreadable takes
            // the size from another entry.
            if (string.IsNullOrWhiteSpace(first.Size) || first.Size == "-")
            {
                var sized = snapshots.FirstOrDefault(d => !string.IsNullOrWhiteSpace(d.Size) && d.Size != "-");
                if (sized != null)
                {
                    first.Size = sized.Size;
                }
            }

            return first;
        }

        /// <summary>
        /// Collapses whitespace runs to one space and trims, so "Disk  A " and "Disk A" share a
        /// key. Null becomes "".
        /// </summary>
        private static string NormalizeDiskModel(string model)
        {
            var value = System.Text.RegularExpressions.Regex.Replace(model ?? "", @"\s+", " ");
            return value.Trim();
        }

        /// <summary>
        /// Any text containing "pcie" or "m.2" is classed as SSD, even without other SSD wording.
        /// </summary>
        internal static bool LooksLikeSsd(string text)
        {
            string value = (text ?? "").ToLowerInvariant();
            return value.Contains("ssd") ||
                   value.Contains("nvme") ||
                   value.Contains("solid state") ||
                   value.Contains("m.2") ||
                   value.Contains("pcie");
        }

        /// <summary>
        /// Unmapped codes return "unknown", the same value MergeDiskSnapshots treats as absent.
        /// </summary>
        private static string BusTypeLabel(long busType)
        {
            switch (busType)
            {
                case 7: return "USB";
                case 11: return "SATA";
                case 17: return "NVMe";
                default: return "unknown";
            }
        }

        /// <summary>
        /// SSD keywords are checked before HDD keywords, so text containing both yields SSD.
        /// </summary>
        private static string NormalizeDiskType(string mediaAndInterface, string model)
        {
            string value = (mediaAndInterface + " " + model).ToLowerInvariant();
            if (LooksLikeSsd(value)) return "SSD";
            if (value.Contains("hdd") || value.Contains("hard disk") || value.Contains("rotational")) return "HDD";
            return "Type inconnu";
        }

        /// <summary>
        /// Returns true if the stornvme service key reports a Count above zero, or if any
        /// Identifier under the SCSI device map contains an SSD keyword. Each check has its own
        /// catch, so a failure in the first still lets the second run.
        /// </summary>
        internal static bool DetectSsdFromRegistry()
        {
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\stornvme\Enum"))
                {
                    // A missing Count value defaults to 0 and counts as no NVMe device.
                    if (key != null && Convert.ToInt32(key.GetValue("Count", 0)) > 0) return true;
                }
            }
            catch { }

            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DEVICEMAP\Scsi"))
                {
                    if (key != null && ScsiTreeContainsSsd(key)) return true;
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Depth-first search that stops at the first match, using the same keywords as
        /// LooksLikeSsd. A subkey that throws when opened is skipped, and its siblings are still
        /// searched.
        /// </summary>
        private static bool ScsiTreeContainsSsd(RegistryKey key)
        {
            string identifier = key.GetValue("Identifier")?.ToString()?.ToLower() ?? "";
            if (identifier.Contains("ssd") || identifier.Contains("nvme") || identifier.Contains("solid state") || identifier.Contains("m.2") || identifier.Contains("pcie")) return true;

            foreach (string subName in key.GetSubKeyNames())
            {
                try
                {
                    using (var sub = key.OpenSubKey(subName))
                    {
                        if (sub != null && ScsiTreeContainsSsd(sub)) return true;
                    }
                }
                catch { }
            }
            return false;
        }

        /// <summary>
        /// Null or non-numeric values give 0, because TryParse sets result to 0 on failure.
        /// </summary>
        private static long ToLong(object value)
        {
            if (value == null) return 0;
            long.TryParse(value.ToString(), out long result);
            return result;
        }

        /// <summary>
        /// One decimal place with the current culture's separator. Example: 512110190592 bytes
        /// gives 476.9 Go. Zero or negative sizes give "".
        /// </summary>
        private static string FormatBytes(long bytes)
        {
            if (bytes <= 0) return "";
            return Math.Round(bytes / 1024d / 1024d / 1024d, 1) + " Go";
        }

        /// <summary>
        /// Null becomes "" and any other value is trimmed.
        /// </summary>
        private static string ValueOrEmpty(object value)
        {
            return (value ?? "").ToString().Trim();
        }

        /// <summary>
        /// Filled by both WMI sources. Defaults mark missing data: "" size, unknown type, and
        /// "unknown" bus, which the merge replaces when another entry has a value.
        /// </summary>
        internal class PhysicalDiskSnapshot
        {
            public string Model { get; set; } = "-";
            public string Size { get; set; } = "";
            public string TypeLabel { get; set; } = "Type inconnu";
            public bool IsSsd { get; set; }
            public string BusType { get; set; } = "unknown";
        }
    }
}
