using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace DiagHubv2.Services
{
    /// <summary>
    /// Health of each physical disk: the overall state and reliability counters of the Storage
    /// WMI classes, then the ATA SMART attributes of the disk driver's failure-prediction classes.
    /// Both need administrator rights; what the disk or Windows does not report stays null.
    /// </summary>
    internal static class SmartReader
    {
        private const string StorageNs = @"root\Microsoft\Windows\Storage";

        public static List<SmartDrive> ReadAll()
        {
            var drives = new List<SmartDrive>();
            // Plug and Play id of each disk by index: root\WMI names the disks by it.
            var pnpIds = new Dictionary<int, string>();
            try
            {
                foreach (var mo in DiagUtils.Wmi(@"root\CIMV2", "SELECT Index,Model,SerialNumber,Size,PNPDeviceID FROM Win32_DiskDrive"))
                {
                    var d = Drive(drives, Convert.ToInt32(mo["Index"] ?? -1));
                    d.Model = Text(mo["Model"]);
                    d.Serial = Text(mo["SerialNumber"]);
                    d.SizeBytes = Convert.ToInt64(mo["Size"] ?? 0L);
                    pnpIds[d.Index] = Text(mo["PNPDeviceID"]);
                }
            }
            catch { }

            try
            {
                // MSFT_PhysicalDisk.DeviceId is the disk number, the same as Win32_DiskDrive.Index.
                foreach (var mo in DiagUtils.Wmi(StorageNs, "SELECT * FROM MSFT_PhysicalDisk"))
                {
                    if (!int.TryParse(Text(mo["DeviceId"]), out int index)) continue;
                    var d = Drive(drives, index);
                    if (d.Model.Length == 0) d.Model = Text(mo["FriendlyName"]);
                    if (d.Serial.Length == 0) d.Serial = Text(mo["SerialNumber"]);
                    if (d.SizeBytes <= 0) d.SizeBytes = Convert.ToInt64(mo["Size"] ?? 0L);
                    // BusType 17 is NVMe; HealthStatus 0 healthy, 1 warning, 2 unhealthy, 5 unknown.
                    d.IsNvme = Convert.ToInt32(mo["BusType"] ?? 0) == 17;
                    int health = Convert.ToInt32(mo["HealthStatus"] ?? 5);
                    d.OverallHealth = health == 0 ? "OK" : health == 1 ? "Caution" : health == 2 ? "Bad" : "";
                    try
                    {
                        foreach (ManagementObject rc in mo.GetRelated("MSFT_StorageReliabilityCounter"))
                        {
                            // A temperature of 0 is a counter the disk does not fill.
                            d.TemperatureC = Number(rc["Temperature"]) is int t && t > 0 ? t : (int?)null;
                            d.PowerOnHours = Number(rc["PowerOnHours"]);
                            d.PowerCycleCount = Number(rc["StartStopCycleCount"]);
                            d.PercentUsed = Number(rc["Wear"]);
                            d.UncorrectableSectors = Number(rc["ReadErrorsUncorrected"]);
                        }
                    }
                    catch { }
                }
            }
            catch { }

            ReadFailurePrediction(drives, pnpIds);
            return drives.OrderBy(d => d.Index).ToList();
        }

        /// <summary>
        /// The driver's own failure prediction turns a disk Bad; its SMART attributes fill the
        /// sector counts and what the reliability counters left empty. ATA disks only: NVMe disks
        /// have no instance here.
        /// </summary>
        private static void ReadFailurePrediction(List<SmartDrive> drives, Dictionary<int, string> pnpIds)
        {
            try
            {
                foreach (var mo in DiagUtils.Wmi(@"root\WMI", "SELECT InstanceName,PredictFailure FROM MSStorageDriver_FailurePredictStatus"))
                {
                    var d = ByInstance(drives, pnpIds, Text(mo["InstanceName"]));
                    if (d == null) continue;
                    if (true.Equals(mo["PredictFailure"])) d.OverallHealth = "Bad";
                    else if (d.OverallHealth.Length == 0) d.OverallHealth = "OK";
                }
            }
            catch { }

            try
            {
                foreach (var mo in DiagUtils.Wmi(@"root\WMI", "SELECT InstanceName,VendorSpecific FROM MSStorageDriver_FailurePredictData"))
                {
                    var d = ByInstance(drives, pnpIds, Text(mo["InstanceName"]));
                    if (d == null || !(mo["VendorSpecific"] is byte[] data)) continue;
                    var raw = ParseAttributes(data);
                    int? Attr(int id, long mask = long.MaxValue) => raw.TryGetValue(id, out long v) ? (int)Math.Min(int.MaxValue, v & mask) : (int?)null;
                    // 5 reallocated, 197 pending, 198 uncorrectable sectors; 194 temperature (low
                    // byte), 9 power-on hours (low 4 bytes; some makers put more in the high
                    // ones), 12 power cycles; 241/242 512-byte blocks written/read.
                    d.ReallocatedSectors = Attr(5);
                    d.PendingSectors = Attr(197);
                    d.UncorrectableSectors = Attr(198) ?? d.UncorrectableSectors;
                    d.TemperatureC ??= Attr(194, 0xFF) is int t && t > 0 ? t : (int?)null;
                    d.PowerOnHours ??= Attr(9, 0xFFFFFFFF);
                    d.PowerCycleCount ??= Attr(12);
                    if (raw.TryGetValue(241, out long written)) d.DataWrittenGB = written * 512 / (1024L * 1024 * 1024);
                    if (raw.TryGetValue(242, out long read)) d.DataReadGB = read * 512 / (1024L * 1024 * 1024);
                }
            }
            catch { }
        }

        /// <summary>
        /// The driver's 512-byte attribute block: a 2-byte revision, then 30 entries of 12 bytes
        /// (id, 2 flag bytes, value, worst, 6 raw bytes low byte first, 1 reserved). Id 0 is an
        /// empty slot.
        /// </summary>
        private static Dictionary<int, long> ParseAttributes(byte[] data)
        {
            var attrs = new Dictionary<int, long>();
            for (int off = 2; off + 12 <= data.Length && off < 2 + 30 * 12; off += 12)
            {
                if (data[off] == 0) continue;
                long raw = 0;
                for (int i = 5; i >= 0; i--) raw = (raw << 8) | data[off + 5 + i];
                attrs[data[off]] = raw;
            }
            return attrs;
        }

        /// <summary>
        /// root\WMI names a disk by its Plug and Play id followed by "_0".
        /// </summary>
        private static SmartDrive ByInstance(List<SmartDrive> drives, Dictionary<int, string> pnpIds, string instance)
        {
            foreach (var pair in pnpIds)
                if (pair.Value.Length > 0 && instance.StartsWith(pair.Value, StringComparison.OrdinalIgnoreCase))
                    return drives.FirstOrDefault(d => d.Index == pair.Key);
            return null;
        }

        private static SmartDrive Drive(List<SmartDrive> drives, int index)
        {
            var d = drives.FirstOrDefault(x => x.Index == index);
            if (d == null) drives.Add(d = new SmartDrive { Index = index });
            return d;
        }

        private static int? Number(object value) => value == null ? (int?)null : (int)Math.Min(int.MaxValue, Convert.ToInt64(value));

        private static string Text(object value) => (value ?? "").ToString().Trim();
    }
}
