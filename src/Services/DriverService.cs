using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using DiagHubv2.Models;

namespace DiagHubv2.Services
{
    /// <summary>
    /// Driver audit (devices in error in Device Manager, drivers not updated for two years) and the
    /// PC maker's own driver update tool.
    /// </summary>
    internal static class DriverService
    {
        /// <summary>How many names the lists keep; the counts hold the rest.</summary>
        private const int MaxNames = 5;

        /// <summary>
        /// The makers' update tools: the name shown, the official page, and where the tool lives
        /// once installed (a Store package folder under %LOCALAPPDATA%\Packages, or an exe under
        /// Program Files).
        /// </summary>
        private static readonly Dictionary<string, (string Utility, string Url, string Package, string Exe)> OemTools =
            new Dictionary<string, (string, string, string, string)>(StringComparer.OrdinalIgnoreCase)
            {
                ["Lenovo"] = ("Lenovo Vantage", "https://www.lenovo.com/us/en/software/vantage", "*LenovoCompanion_*", null),
                ["Dell"] = ("Dell Command Update", "https://www.dell.com/support/kbdoc/000177325/dell-command-update", null, @"Dell\CommandUpdate\DellCommandUpdate.exe"),
                ["HP"] = ("HP Support Assistant", "https://support.hp.com/us-en/help/hp-support-assistant", null, @"HP\HP Support Framework\HPSF.exe"),
                ["ASUS"] = ("MyASUS", "https://www.asus.com/support/download-center/", "*ASUSPCAssistant_*", null),
                ["Acer"] = ("Acer Care Center", "https://www.acer.com/us-en/support/drivers-and-manuals", null, @"Acer\Care Center\ACCStd.exe"),
                ["MSI"] = ("MSI Center", "https://www.msi.com/Landing/MSI-Center", "*MSICenter_*", null)
            };

        public static DriverResult GetDriverInfo()
        {
            var result = new DriverResult();
            bool devicesRead = false, driversRead = false;
            try
            {
                using var searcher = new ManagementObjectSearcher("SELECT Name, ConfigManagerErrorCode FROM Win32_PnPEntity WHERE ConfigManagerErrorCode <> 0");
                foreach (ManagementObject m in searcher.Get())
                {
                    int code = Convert.ToInt32(m["ConfigManagerErrorCode"] ?? 0);
                    // 22 is a device the user disabled and 45 one that is unplugged: neither is a fault.
                    if (code == 22 || code == 45) continue;
                    string name = (m["Name"] ?? "").ToString().Trim();
                    result.ErrorDevices.Add(new DeviceError
                    {
                        Name = name.Length > 0 ? name : "Périphérique inconnu",
                        ErrorCode = code,
                        ErrorLabel = "Erreur " + code
                    });
                }
                devicesRead = true;
            }
            catch (Exception ex) { result.FailureReason = ex.Message; }

            try
            {
                DateTime limit = DateTime.Now.AddYears(-2);
                using var searcher = new ManagementObjectSearcher("SELECT DeviceName, Manufacturer, DriverDate, DriverVersion, DeviceClass FROM Win32_PnPSignedDriver");
                foreach (ManagementObject m in searcher.Get())
                {
                    string device = (m["DeviceName"] ?? "").ToString().Trim();
                    string maker = (m["Manufacturer"] ?? "").ToString().Trim();
                    string date = m["DriverDate"] as string;
                    // Windows' own drivers and the "(Standard ...)" ones come with Windows Update.
                    if (device.Length == 0 || string.IsNullOrEmpty(date) ||
                        maker.IndexOf("Microsoft", StringComparison.OrdinalIgnoreCase) >= 0 || maker.StartsWith("(")) continue;
                    DateTime driverDate;
                    try { driverDate = ManagementDateTimeConverter.ToDateTime(date); } catch { continue; }
                    // Dates before 2000 are placeholders of packages that only name devices (1968 for Intel's chipset files).
                    if (driverDate >= limit || driverDate.Year < 2000) continue;
                    result.OldDrivers.Add(new OldDriver
                    {
                        DeviceName = device,
                        Manufacturer = maker.Length > 0 ? maker : "-",
                        DriverDate = driverDate,
                        DriverVersion = (m["DriverVersion"] ?? "-").ToString(),
                        Category = CategoryOf((m["DeviceClass"] ?? "").ToString())
                    });
                }
                driversRead = true;
            }
            catch (Exception ex) { result.FailureReason = ex.Message; }

            result.ErrorDeviceCount = result.ErrorDevices.Count;
            result.ErrorDeviceNames = result.ErrorDevices.Select(d => d.Name).Take(MaxNames).ToList();
            result.OldDriverCount = result.OldDrivers.Count;
            result.OldDriverNames = result.OldDrivers.OrderBy(d => d.DriverDate).Select(d => d.DeviceName).Take(MaxNames).ToList();
            result.FullAuditRan = devicesRead && driversRead;
            // Without the device list nothing can be said about faults.
            if (devicesRead)
                result.Status = result.ErrorDeviceCount >= 3 ? HealthStatus.Critical
                    : result.ErrorDeviceCount > 0 || result.OldDriverCount > 5 ? HealthStatus.Warning
                    : HealthStatus.Ok;
            return result;
        }

        private static string CategoryOf(string deviceClass) => deviceClass.ToUpperInvariant() switch
        {
            "DISPLAY" => "Graphique",
            "NET" => "Réseau",
            "MEDIA" => "Audio",
            "BLUETOOTH" => "Bluetooth",
            "SYSTEM" => "Système",
            "USB" => "USB",
            _ => "Autre"
        };

        /// <summary>The maker named in the BIOS when it has an update tool of its own, else "".</summary>
        public static string DetectOemManufacturer()
        {
            try
            {
                string maker = Microsoft.Win32.Registry.GetValue(
                    @"HKEY_LOCAL_MACHINE\HARDWARE\DESCRIPTION\System\BIOS", "SystemManufacturer", "")?.ToString()?.Trim() ?? "";
                string m = maker.ToLowerInvariant();
                if (m.Contains("lenovo")) return "Lenovo";
                if (m.Contains("dell")) return "Dell";
                if (m.Contains("hewlett") || m == "hp" || m.StartsWith("hp ")) return "HP";
                if (m.Contains("asus")) return "ASUS";
                if (m.Contains("acer")) return "Acer";
                if (m.Contains("micro-star") || m.StartsWith("msi")) return "MSI";
            }
            catch { }
            return "";
        }

        public static string OemUtilityName(string oem) => OemTools.TryGetValue(oem ?? "", out var tool) ? tool.Utility : "";

        public static string OemUtilityUrl(string oem) => OemTools.TryGetValue(oem ?? "", out var tool) ? tool.Url : "";

        /// <summary>
        /// What the shell opens to start the installed tool (a Store app as shell:AppsFolder\…),
        /// or "" when it is not installed.
        /// </summary>
        public static string GetInstalledOemUtilityPath(string oem)
        {
            if (!OemTools.TryGetValue(oem ?? "", out var tool)) return "";
            try
            {
                if (tool.Package != null)
                {
                    string packages = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Packages");
                    // A Store app's folder there is named after its package family.
                    string family = Directory.Exists(packages) ? Directory.GetDirectories(packages, tool.Package).FirstOrDefault() : null;
                    if (family != null) return @"shell:AppsFolder\" + Path.GetFileName(family) + "!App";
                }
                if (tool.Exe != null)
                {
                    foreach (var folder in new[] { Environment.SpecialFolder.ProgramFiles, Environment.SpecialFolder.ProgramFilesX86 })
                    {
                        string exe = Path.Combine(Environment.GetFolderPath(folder), tool.Exe);
                        if (File.Exists(exe)) return exe;
                    }
                }
            }
            catch { }
            return "";
        }
    }
}
