/*
 * Collects a one-time hardware and Windows snapshot of the machine, turns it into a list of
 * French-language diagnostic results, and then picks a single probable-cause summary from those
 * results. Data flows from GetSystemInfo, which builds the snapshot once under a lock and caches
 * it, into AnalyzeAndRecommend, which also takes battery, startup and driver data, and then into
 * SynthesizePatterns. SynthesizePatterns reads back the category strings and severities that
 * AnalyzeAndRecommend wrote, so the two must keep the same category names. The class also resolves
 * the install, per-user data and reports folders, caching the last two. CleanupLegacyData moves or
 * deletes known files under the install folder, and several public methods just forward to other
 * services.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Windows;
using Microsoft.Win32;
using DiagHubv2.Models;

namespace DiagHubv2.Services
{
    /// <summary>
    /// Every member is static, so the class holds no per-instance state; all shared state is in the
    /// static cache fields below.
    /// </summary>
    public class SystemInfoService
    {
        // Cached once per process — CPU/RAM/board changes require app restart anyway.
        private static readonly object _systemInfoCacheLock = new object();
        /// <summary>
        /// Set on the first read of UserDataPath and reused after that. It is assigned even when
        /// creating the folder threw, so later reads return the path whether or not the folder
        /// exists.
        /// </summary>
        private static string? _userDataPathCache;
        /// <summary>
        /// Same caching rule as the user data path: it is filled on the first read of ReportsPath,
        /// including when directory creation failed.
        /// </summary>
        private static string? _reportsPathCache;
        /// <summary>
        /// Holds the first SystemInfo that was built. It is read without the lock on the fast path
        /// and written only inside the lock in GetSystemInfo.
        /// </summary>
        private static SystemInfo? _cachedSystemInfo;
        /// <summary>
        /// Not cached, so every read walks the file system again. CleanupLegacyData compares this
        /// value with UserDataPath to decide whether anything needs migrating.
        /// </summary>
        public static string BasePath
        {
            get
            {
                // If the directory of the executing assembly's location comes back null, the app
                // domain base directory is used instead.
                string exePath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) ?? AppDomain.CurrentDomain.BaseDirectory;
                string dir = exePath;
                // Checks the start folder and then up to three ancestors. With an exe in
                // X\a\b\c\bin, the folders tested are bin, c, b and a; X is never checked.
                for (int i = 0; i < 4; i++)
                {
                    // Either marker folder is enough for that level to count as the install root.
                    if (Directory.Exists(Path.Combine(dir, "internal-tools")) || Directory.Exists(Path.Combine(dir, "kimi-v2")))
                    {
                        return dir;
                    }
                    var parent = Directory.GetParent(dir);
                    // Stops early at the file system root, where there is no parent.
                    if (parent == null) break;
                    dir = parent.FullName;
                }
                // With no marker found, the exe folder itself is returned, not the last ancestor
                // visited.
                return exePath;
            }
        }

        public static string UserDataPath
        {
            get
            {
                if (_userDataPathCache != null) return _userDataPathCache;
                // Resolves to the per-user local application data folder plus "DiagHub".
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DiagHub");
                // Failures are swallowed, so callers may get a path that does not exist yet.
                try { Directory.CreateDirectory(path); } catch { }
                _userDataPathCache = path;
                return path;
            }
        }

        public static string ReportsPath
        {
            get
            {
                if (_reportsPathCache != null) return _reportsPathCache;
                // Personal maps to the user's Documents folder, so reports end up under
                // Documents\DiagHub\rapports.
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "DiagHub", "rapports");
                try { Directory.CreateDirectory(path); } catch { }
                _reportsPathCache = path;
                return path;
            }
        }

        /// <summary>
        /// Cleans up files left in the install directory by older versions of DiagHub.
        /// </summary>
        public static void CleanupLegacyData()
        {
            try
            {
                // BasePath is recomputed here, which runs its marker search again.
                string installDir = BasePath;
                // Without this check, the delete loop below would remove these same file names
                // from the user data folder when the two folders are the same.
                if (string.Equals(installDir, UserDataPath, StringComparison.OrdinalIgnoreCase))
                    return; // portable mode — nothing legacy to clean

                // Files that an old version wrote into the install directory
                foreach (string file in new[] { "advice-cache.json", "crash.log", "storage-scan-error.log", "disk-debug.log" })
                {
                    // Each file has its own try, so one locked or protected file does not stop the
                    // others from being deleted.
                    string p = Path.Combine(installDir, file);
                    if (File.Exists(p))
                    {
                        try { File.Delete(p); } catch { /* no admin rights — leave it, harmless */ }
                    }
                }

                // history/ → migrate to the user data folder
                string oldHistory = Path.Combine(installDir, "history");
                // The history folder is only migrated when it still exists, so running this again
                // after a full migration does nothing.
                if (Directory.Exists(oldHistory))
                {
                    string newHistory = Path.Combine(UserDataPath, "history");
                    // If creation fails, each Move below throws and is swallowed, so the files
                    // stay in the old folder.
                    try { Directory.CreateDirectory(newHistory); } catch { }
                    // GetFiles lists only top-level files. Subfolders are not moved, and their
                    // presence makes the non-recursive delete below fail.
                    foreach (string f in Directory.GetFiles(oldHistory))
                    {
                        string dest = Path.Combine(newHistory, Path.GetFileName(f));
                        // An existing file at the destination is never overwritten; the old copy
                        // then stays behind in the old folder.
                        try { if (!File.Exists(dest)) File.Move(f, dest); } catch { }
                    }
                    // The old folder is removed only once it is empty, so files and subfolders
                    // that were not migrated are kept.
                    try { Directory.Delete(oldHistory, recursive: false); } catch { }
                }

                // rapports/ → migrate to Documents\DiagHub\rapports
                string oldReports = Path.Combine(installDir, "rapports");
                // No CreateDirectory is needed here because reading ReportsPath already tries to
                // create the target folder.
                if (Directory.Exists(oldReports))
                {
                    foreach (string f in Directory.GetFiles(oldReports))
                    {
                        // The file name is kept. ReportsPath is read on every pass, but after the
                        // first read it is served from its cache.
                        string dest = Path.Combine(ReportsPath, Path.GetFileName(f));
                        try { if (!File.Exists(dest)) File.Move(f, dest); } catch { }
                    }
                    try { Directory.Delete(oldReports, recursive: false); } catch { }
                }
            }
            catch
            {
                // Cleanup must NEVER break the application
            }
        }

        /// <summary>
        /// Returns cached SystemInfo if already gathered this session, otherwise collects fresh data.
        /// CPU model, RAM size, motherboard, and machine info cannot change while the app is running.
        /// </summary>
        public static SystemInfo GetSystemInfo()
        {
            // Fast path without lock for the common case (already cached)
            var cached = _cachedSystemInfo;
            // The field is copied into a local so the null check and the returned value come from
            // the same read.
            if (cached != null) return cached;

            // Slow path: populate cache under lock to prevent concurrent duplicate queries
            lock (_systemInfoCacheLock)
            {
                // Second check inside the lock: another thread may have filled the cache while
                // this one was waiting.
                if (_cachedSystemInfo != null) return _cachedSystemInfo;
                // The assignment expression returns the stored value. If GetSystemInfoUncached
                // throws, the cache stays null and the next call tries again.
                return _cachedSystemInfo = GetSystemInfoUncached();
            }
        }

        private static SystemInfo GetSystemInfoUncached()
        {
            // Any field that is not set below, because its source is missing or its query threw,
            // keeps the SystemInfo default.
            SystemInfo info = new SystemInfo();
            // The disk snapshots are fetched once and used three times: for the storage text, for
            // the SSD flag and for the bus type.
            var diskSnapshots = DiskService.GetPhysicalDisks();
            // Read CPU directly from registry.
            info.Cpu = Microsoft.Win32.Registry.GetValue(
                @"HKEY_LOCAL_MACHINE\HARDWARE\DESCRIPTION\System\CentralProcessor\0",
                "ProcessorNameString", "Inconnu")?.ToString()?.Trim() ?? "Inconnu";
            // This counts logical processors, so an 8-core, 16-thread CPU gives "16 threads".
            // Physical cores are filled in later from WMI.
            info.CpuCores = $"{Environment.ProcessorCount} threads";

            // A zero return leaves RamGb at its default. For example, 17,045,651,456 bytes / 1024³
            // ≈ 15.87, which rounds to "16 Go".
            ulong totalMemBytes = NativeMethods.GetTotalPhysicalMemory();
            if (totalMemBytes > 0)
                info.RamGb = $"{Math.Round(totalMemBytes / (1024.0 * 1024.0 * 1024.0))} Go";

            // The manufacturer and model come from the BIOS registry key. When a value is missing,
            // the "-" default is used, and the ?? also covers a missing key, which makes GetValue
            // return null.
            info.MachineName = Environment.MachineName;
            info.MachineManufacturer = Microsoft.Win32.Registry.GetValue(
                @"HKEY_LOCAL_MACHINE\HARDWARE\DESCRIPTION\System\BIOS", "SystemManufacturer", "-")?.ToString()?.Trim() ?? "-";
            info.MachineModel = Microsoft.Win32.Registry.GetValue(
                @"HKEY_LOCAL_MACHINE\HARDWARE\DESCRIPTION\System\BIOS", "SystemProductName", "-")?.ToString()?.Trim() ?? "-";
            
            string moboMfr = Microsoft.Win32.Registry.GetValue(
                @"HKEY_LOCAL_MACHINE\HARDWARE\DESCRIPTION\System\BIOS", "BaseBoardManufacturer", "")?.ToString()?.Trim() ?? "";
            string moboProd = Microsoft.Win32.Registry.GetValue(
                @"HKEY_LOCAL_MACHINE\HARDWARE\DESCRIPTION\System\BIOS", "BaseBoardProduct", "")?.ToString()?.Trim() ?? "";
            // Manufacturer "M" with product "P" gives "M P". An empty product gives just "M". An
            // empty manufacturer gives "P" after the Trim, and both empty gives "".
            info.Motherboard = string.IsNullOrEmpty(moboProd) ? moboMfr : (moboMfr + " " + moboProd).Trim();

            // GPU is read from the registry display-adapter class key, which needs no COM.
            try
            {
                // Each numbered subkey under this class key describes one display adapter
                // instance.
                const string displayAdapterClass =
                    @"SYSTEM\CurrentControlSet\Control\Class\{4d36e968-e325-11ce-bfc1-08002be10318}";
                using (var adapterKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(displayAdapterClass))
                {
                    // If the key is missing, Gpu and VramGb keep their defaults.
                    if (adapterKey != null)
                    {
                        var gpuNames = new System.Collections.Generic.List<string>();
                        long maxVramBytes = 0;
                        // All instances are visited, so several adapters are combined into one
                        // list.
                        foreach (string subKeyName in adapterKey.GetSubKeyNames())
                        {
                            // "Properties" is not an adapter instance and is skipped.
                            if (subKeyName.Equals("Properties", StringComparison.OrdinalIgnoreCase)) continue;
                            using (var sub = adapterKey.OpenSubKey(subKeyName))
                            {
                                string desc = sub?.GetValue("DriverDesc")?.ToString()?.Trim() ?? "";
                                // Instances without a DriverDesc have nothing to show and are
                                // skipped before any filtering.
                                if (string.IsNullOrEmpty(desc)) continue;
                                // The name is lowercased once so the substring filters below
                                // ignore case.
                                string descLow = desc.ToLower();
                                // Fictitious display adapters: remote desktop sessions, virtual displays
                                // (Parsec VDD, indirect display drivers), and the Microsoft Basic Display Driver
                                // installed when Windows cannot find a proper GPU driver.
                                if (descLow.Contains("basic display") ||
                                    descLow.Contains("remote")        ||
                                    descLow.Contains("virtual")       ||
                                    descLow.Contains("indirect")      ||
                                    descLow.Contains("parsec")        ||
                                    descLow.Contains("microsoft"))
                                    continue;

                                // Only exact duplicate descriptions collapse. Two identical cards
                                // show up as one name, but their VRAM is still compared.
                                if (!gpuNames.Contains(desc))
                                    gpuNames.Add(desc);

                                // VRAM via qwMemorySize registry value (bytes as QWORD → long).
                                // Sanity cap at 256 GB to foil garbage on corrupt registry entries.
                                object? vramRaw = sub?.GetValue("HardwareInformation.qwMemorySize");
                                // Zero means no usable size for this adapter, and zero never
                                // replaces the running maximum.
                                long vramBytes = 0;
                                // A QWORD value arrives as a long. A binary value is read from its
                                // first 8 bytes, and any other type, such as a 32-bit DWORD, stays
                                // 0.
                                if (vramRaw is long qw) vramBytes = qw;
                                else if (vramRaw is byte[] bytes && bytes.Length >= 8)
                                    vramBytes = BitConverter.ToInt64(bytes, 0);
                                // The largest VRAM wins; sizes are not added. Adapters with 8 GB
                                // and 2 GB give 8 GB.
                                if (vramBytes > maxVramBytes && vramBytes < 256L * 1024 * 1024 * 1024)
                                    maxVramBytes = vramBytes;
                            }
                        }
                        // With every adapter filtered out, Gpu keeps its default. Otherwise the
                        // names are joined in registry order.
                        if (gpuNames.Count > 0)
                            info.Gpu = string.Join(", ", gpuNames);
                        // Rounded to the nearest whole GB. 6,442,450,944 bytes gives 6, and
                        // anything under half a GB rounds to 0.
                        if (maxVramBytes > 0)
                            info.VramGb = (int)(Math.Round(maxVramBytes / (1024.0 * 1024.0 * 1024.0)));
                    }
                }
            }
            catch { }

            // Screen resolution: keep the adapter with the largest total pixel count.
            try
            {
                // The WHERE clause drops controllers that report no active horizontal resolution.
                using (var searcher = new ManagementObjectSearcher(
                    "SELECT CurrentHorizontalResolution, CurrentVerticalResolution FROM Win32_VideoController WHERE CurrentHorizontalResolution > 0"))
                {
                    foreach (var obj in searcher.Get())
                    {
                        // A missing property is treated as 0, which gives an area of 0 that never
                        // beats the current value.
                        int w = Convert.ToInt32(obj["CurrentHorizontalResolution"] ?? 0);
                        int h = Convert.ToInt32(obj["CurrentVerticalResolution"]   ?? 0);
                        // A strictly larger area is needed, so on a tie the first controller is
                        // kept. For example, 2560×1440 = 3,686,400 beats 1920×1080 = 2,073,600.
                        if (w * h > info.ScreenWidth * info.ScreenHeight)
                        {
                            info.ScreenWidth  = w;
                            info.ScreenHeight = h;
                        }
                    }
                }
            }
            catch { }

            // Physical core count via Win32_Processor.NumberOfCores (sums across sockets).
            // Distinct from Environment.ProcessorCount which reports logical threads only.
            try
            {
                // This is a separate try, so a WMI failure here leaves CpuPhysicalCores at its
                // default without affecting the resolution read above.
                using (var searcher = new ManagementObjectSearcher(
                    "SELECT NumberOfCores FROM Win32_Processor"))
                {
                    // Added up over every processor row. Two sockets with 16 cores each give 32.
                    int totalCores = 0;
                    foreach (var obj in searcher.Get())
                        totalCores += Convert.ToInt32(obj["NumberOfCores"] ?? 0);
                    // This is only reached if enumeration finishes. An exception partway through
                    // skips the assignment entirely.
                    info.CpuPhysicalCores = totalCores;
                }
            }
            catch { }

            try
            {
                // Each ready fixed drive becomes text such as "C: 120 Go libres / 476 Go". The
                // trailing backslash is cut from the drive name.
                var drivesList = DriveInfo.GetDrives()
                    .Where(d => d.DriveType == DriveType.Fixed && d.IsReady)
                    .Select(d => $"{d.Name.TrimEnd('\\')} {Math.Round(d.AvailableFreeSpace/(1024.0*1024.0*1024.0))} Go libres / {Math.Round(d.TotalSize/(1024.0*1024.0*1024.0))} Go")
                    .ToList();

                // Each physical disk becomes its type, model and size joined by spaces. Entries
                // left blank after trimming are dropped.
                var physicalList = diskSnapshots
                    .Select(d => (d.TypeLabel + " " + d.Model + " " + d.Size).Trim())
                    .Where(s => !string.IsNullOrWhiteSpace(s))
                    .ToList();

                // Physical disks come first and logical drives after, all separated by " | ". If
                // both lists are empty, Storage keeps its default.
                if (physicalList.Count > 0 && drivesList.Count > 0)
                    info.Storage = string.Join(" | ", physicalList.Concat(drivesList));
                else if (physicalList.Count > 0)
                    info.Storage = string.Join(" | ", physicalList);
                else if (drivesList.Count > 0)
                    info.Storage = string.Join(" | ", drivesList);
            }
            catch { }

            // The registry check runs only when no snapshot reports an SSD, because || stops at
            // the first true value.
            info.HasSsd = diskSnapshots.Any(d => d.IsSsd) || DiskService.DetectSsdFromRegistry();
            // NVMe wins over SATA, which wins over the first other bus that is neither "unknown"
            // nor "USB". Disks on SATA and NVMe give "NVMe", and only USB disks give "unknown".
            info.StorageBusType = diskSnapshots.Any(d => d.BusType == "NVMe") ? "NVMe"
                : diskSnapshots.Any(d => d.BusType == "SATA") ? "SATA"
                : diskSnapshots.FirstOrDefault(d => d.BusType != "unknown" && d.BusType != "USB")?.BusType ?? "unknown";

            // Unlike most of the steps above, this call is not wrapped here; GetWindowsVersionName
            // handles its own failures and always returns a string.
            info.WindowsVersion = GetWindowsVersionName();
            // Only the build number is kept, formatted like "Build 22631".
            try { info.WindowsBuild = $"Build {Environment.OSVersion.Version.Build}"; } catch { }
            return info;
        }

        /// <summary>
        /// This and the next few methods only forward to other services, so callers can go through
        /// this one class.
        /// </summary>
        public static BatteryInfo GetBatteryInfo()
        {
            return BatteryService.GetBatteryInfo();
        }

        public static List<StartupEntry> GetStartupEntries()
        {
            return StartupService.GetStartupEntries();
        }

        public static DriverResult GetDriverInfo()
        {
            return DriverService.GetDriverInfo();
        }

        public static long CleanTempFiles()
        {
            return CleanupService.CleanTempFiles();
        }

        public static long EmptyRecycleBin()
        {
            return CleanupService.EmptyRecycleBin();
        }

        public static SymptomAnalysisResult AnalyzeBySymptom(string key)
        {
            return SymptomAnalysisService.AnalyzeBySymptom(key);
        }

        /// <summary>
        /// Builds results in a fixed order: CPU, RAM, storage, battery, GPU, Windows, drivers (only
        /// when drivers is not null) and startup. That gives 7 or 8 entries, whose Category strings
        /// SynthesizePatterns later matches exactly.
        /// </summary>
        public static List<DiagnosticResult> AnalyzeAndRecommend(SystemInfo sys, BatteryInfo bat, List<StartupEntry> startups, DriverResult? drivers = null)
        {
            var list = new List<DiagnosticResult>();

            // The CPU entry always gets Ok severity. Its rating only changes the wording.
            var cpuQuality = QualifyCpu(sys.Cpu);
            list.Add(new DiagnosticResult {
                Category = "Processeur",
                Title = sys.Cpu,
                Value = cpuQuality.Qualificatif + " · " + sys.CpuCores,
                Recommendation = cpuQuality.Detail,
                Severity = ResultSeverity.Ok
            });

            // RAM bands: "16 Go" parses to 16, which is "Niveau avancé" with Ok severity. 8 is
            // "confortable" with Warning, and anything under 8 is Critical.
            var ramVal = DiagUtils.ParseNumber(sys.RamGb);
            string ramQualificatif;
            string ramDetail;
            if (ramVal < 8) { ramQualificatif = "Niveau essentiel"; ramDetail = "Mémoire trop basse pour un usage confortable sur Windows 10/11. Le multitâche est limité, le navigateur et les apps modernes vont régulièrement saturer."; }
            else if (ramVal < 16) { ramQualificatif = "Niveau confortable"; ramDetail = "Bon niveau pour un usage quotidien fluide, la navigation, la bureautique et les applis courantes."; }
            else if (ramVal < 32) { ramQualificatif = "Niveau avancé"; ramDetail = "Très bonne base pour un PC moderne. Le multitâche, la création légère et le jeu restent confortables."; }
            else if (ramVal < 64) { ramQualificatif = "Niveau professionnel"; ramDetail = "Configuration solide pour création, développement, virtualisation légère et gros multitâche."; }
            else { ramQualificatif = "Niveau workstation"; ramDetail = "64 Go, c'est le niveau des stations de travail professionnelles : 3D, data, serveurs, virtualisation. Largement au-dessus de la moyenne."; }
            // Severity and the shopping search are tied to the same 8 and 16 thresholds as the
            // wording above. The search query is only filled below 16.
            list.Add(new DiagnosticResult {
                Category = "Mémoire (RAM)",
                Title = sys.RamGb,
                Value = ramQualificatif,
                Recommendation = ramDetail,
                Severity = ramVal<8?ResultSeverity.Critical:ramVal<16?ResultSeverity.Warning:ResultSeverity.Ok,
                SearchQuery = ramVal < 16 ? "upgrade RAM " + sys.MachineManufacturer + " " + sys.MachineModel : ""
            });

            // Free and total space of the Windows system drive.
            double freePercent = 100.0;
            // -1 means the size could not be read. The storage branches below test freeGb < 0 to
            // detect that case.
            long freeGb = -1, totalGb = -1;
            try
            {
                // The system drive is taken from the root of the System32 path, with "C:\" as the
                // fallback when no root is found.
                string sysRoot = System.IO.Path.GetPathRoot(Environment.SystemDirectory) ?? "C:\\";
                // Both sides have their trailing backslash removed before the case-insensitive
                // compare, so "C:\" and "C:" match.
                var sysDrive = System.IO.DriveInfo.GetDrives()
                    .FirstOrDefault(d => d.IsReady && d.DriveType == DriveType.Fixed &&
                        string.Equals(d.Name.TrimEnd('\\'), sysRoot.TrimEnd('\\'), StringComparison.OrdinalIgnoreCase));
                if (sysDrive != null)
                {
                    freeGb  = (long)Math.Round(sysDrive.AvailableFreeSpace / (1024.0 * 1024.0 * 1024.0));
                    totalGb = (long)Math.Round(sysDrive.TotalSize          / (1024.0 * 1024.0 * 1024.0));
                    // The percentage is computed from rounded GB values. 47 free of 476 gives
                    // 9.87%, which is Critical. A drive that rounds to 0 GB total leaves
                    // freePercent at 100.
                    if (totalGb > 0) freePercent = freeGb * 100.0 / totalGb;
                }
            }
            catch { /* leave freePercent at 100 if we can't read anything */ }

            // Only a positive rounded free value is shown as a number; otherwise the text says the
            // space is unknown.
            string spacePart = freeGb > 0 ? $"{freeGb} Go libres" : "espace inconnu";
            string storageRec;
            ResultSeverity storageSeverity;

            // The HDD branch is checked first, so a non-SSD system drive gets Warning and the HDD
            // advice even when it is almost full.
            if (!sys.HasSsd)
            {
                storageRec = "Tu as un disque mécanique (HDD) : c'est ce qui ralentit le plus ton PC actuellement. Un SSD (~50€) divise par 5 le temps de boot et rend les apps quasi instantanées.";
                storageSeverity = ResultSeverity.Warning;
            }
            else if (freeGb < 0)
            {
                storageRec = "Impossible de mesurer l'espace libre du disque système. Vérifie dans l'Explorateur (Ce PC) qu'il reste au moins 20% d'espace libre.";
                // Info rather than Ok, because nothing was measured on an SSD system.
                storageSeverity = ResultSeverity.Info;
            }
            else if (freePercent < 10)
            {
                storageRec = "Disque presque plein (" + spacePart + "). Windows ralentit fortement quand il manque d'espace. Utilise « Voir ce qui prend de la place » pour libérer rapidement.";
                storageSeverity = ResultSeverity.Critical;
            }
            else if (freePercent < 20)
            {
                storageRec = "Espace serré (" + spacePart + "). Un disque < 20% libre commence à ralentir Windows. Bon moment pour faire le ménage.";
                // Bands by free share: under 10% is Critical, 10 to under 20% is Warning, and 20%
                // and up is Ok. For example, 25% gets the "Espace correct" text.
                storageSeverity = ResultSeverity.Warning;
            }
            else if (freePercent < 30)
            {
                storageRec = "Espace correct (" + spacePart + "). Tu as de la marge, mais surveille : l'idéal est de garder au moins 20% libre pour la fluidité long terme.";
                storageSeverity = ResultSeverity.Ok;
            }
            else
            {
                storageRec = "Stockage en bonne santé (" + spacePart + "). Aucune action nécessaire.";
                storageSeverity = ResultSeverity.Ok;
            }
            // The title depends only on HasSsd. The upgrade search is filled only when no SSD was
            // confirmed.
            list.Add(new DiagnosticResult {
                Category = "Stockage",
                Title = sys.HasSsd ? "SSD confirmé" : "HDD probable ou SSD non confirmé",
                Value = sys.Storage,
                Recommendation = storageRec,
                Severity = storageSeverity,
                SearchQuery = !sys.HasSsd ? "SSD 1To upgrade " + sys.MachineManufacturer + " " + sys.MachineModel : ""
            });

            if (bat.HasBattery)
            {
                // Health is parsed from text. It drives both the wording and the severity below.
                var batHealth = DiagUtils.ParseNumber(bat.HealthPercent);
                var batSearch = ("remplacement batterie " + sys.MachineManufacturer + " " + sys.MachineModel).Trim();
                // On battery only when Status equals this exact text, ignoring case. Otherwise the
                // title does not show the health figure.
                bool onBat = string.Equals(bat.Status, "Sur batterie", StringComparison.OrdinalIgnoreCase);
                // Health under 40 is Critical and under 60 is Warning, whatever the power state.
                // At 60 or above, it is Ok on battery and Info on mains. The replacement search
                // appears below 60.
                list.Add(new DiagnosticResult {
                    Category = "Batterie",
                    Title = onBat ? "Santé : " + bat.HealthPercent : "Batterie détectée",
                    Value = onBat ? bat.Status : "Autonomie réelle à confirmer",
                    Recommendation = batHealth < 40 ? "Batterie très usée : l'autonomie est probablement très limitée. Un remplacement est à envisager si tu utilises le PC en mobilité." : batHealth < 60 ? "La batterie commence à perdre en tenue. Tu vas progressivement noter une autonomie qui baisse : surveille pour voir si ça devient gênant." : onBat ? "Batterie en bonne forme, autonomie cohérente avec son âge." : "Batterie détectée, autonomie réelle à confirmer hors secteur.",
                    Severity = batHealth < 40 ? ResultSeverity.Critical : batHealth < 60 ? ResultSeverity.Warning : onBat ? ResultSeverity.Ok : ResultSeverity.Info,
                    SearchQuery = batHealth < 60 ? batSearch : ""
                });
            }
            else
            {
                // Without a battery the entry is Info. SynthesizePatterns also checks HasBattery,
                // so this entry can never count as a bad battery.
                list.Add(new DiagnosticResult {
                    Category = "Batterie",
                    Title = "PC de bureau (pas de batterie)",
                    Value = "-",
                    Recommendation = "Pas de batterie à évaluer sur ce modèle.",
                    Severity = ResultSeverity.Info
                });
            }

            // Lowercased once so that every substring test below ignores case.
            var gpuLow = sys.Gpu.ToLower();
            // Marks the GPU as dedicated when any listed substring appears. The "rx " pattern
            // needs a trailing space, and "arc " is ignored when the name also contains "arcade".
            bool isDedicated = gpuLow.Contains("nvidia") || gpuLow.Contains("geforce") || gpuLow.Contains("rtx") || gpuLow.Contains("gtx") || gpuLow.Contains("radeon") || gpuLow.Contains("rx ") || (gpuLow.Contains("arc ") && !gpuLow.Contains("arcade"));
            string gpuQualificatif = isDedicated ? "Niveau dédié" : "Niveau intégré";
            // For a non-dedicated GPU, the integrated-graphics text is used only when one of the
            // two substring checks matches; any other name gets the cautious generic text.
            string gpuRec = isDedicated ? "Niveau graphique supérieur à l'entrée de gamme. Bon point pour le jeu, la création et certains logiciels lourds." : (gpuLow.Contains("intel") || (gpuLow.Contains("amd") && gpuLow.Contains("vega")) ? "Niveau graphique adapté au bureau, au web et à la vidéo. Les usages 3D ou jeu restent plus limités." : "Carte graphique reconnue, niveau à interpréter avec prudence.");
            list.Add(new DiagnosticResult {
                Category = "Carte graphique",
                Title = sys.Gpu,
                Value = gpuQualificatif,
                Recommendation = gpuRec,
                Severity = isDedicated ? ResultSeverity.Ok : ResultSeverity.Info
            });

            // The Windows entry is always Ok. Its text does not depend on the version found.
            list.Add(new DiagnosticResult {
                Category = "Windows",
                Title = sys.WindowsVersion,
                Value = sys.WindowsBuild,
                Recommendation = "Système reconnu. Garde Windows à jour : c'est ce qui maintient la sécurité et la stabilité dans le temps.",
                Severity = ResultSeverity.Ok
            });

            // When drivers is null, no "Pilotes" entry is added, so SynthesizePatterns finds no
            // driver problem.
            if (drivers != null)
            {
                bool hasError = drivers.ErrorDeviceCount > 0;
                bool hasOld   = drivers.OldDriverCount > 0;
                if (hasError || hasOld)
                {
                    var parts = new List<string>();
                    if (hasError)
                    {
                        // The name list can be shorter than the count. A count of 5 with 3 names
                        // gives "a, b, c et 2 autre(s)".
                        string names = string.Join(", ", drivers.ErrorDeviceNames);
                        if (drivers.ErrorDeviceCount > drivers.ErrorDeviceNames.Count)
                            names += $" et {drivers.ErrorDeviceCount - drivers.ErrorDeviceNames.Count} autre(s)";
                        parts.Add($"{drivers.ErrorDeviceCount} en erreur : {names}");
                    }
                    if (hasOld)
                    {
                        string names = string.Join(", ", drivers.OldDriverNames);
                        if (drivers.OldDriverCount > drivers.OldDriverNames.Count)
                            names += $" et {drivers.OldDriverCount - drivers.OldDriverNames.Count} autre(s)";
                        parts.Add($"{drivers.OldDriverCount} non mis à jour depuis + de 2 ans : {names}");
                    }
                    // The title puts error devices before old drivers. Severity is Critical for 3
                    // or more errors, Warning for 1 or 2, and Info when only old drivers are
                    // found. Because Info is not Ok, SynthesizePatterns still treats it as a
                    // driver problem.
                    list.Add(new DiagnosticResult {
                        Category = "Pilotes",
                        Title = hasError ? $"{drivers.ErrorDeviceCount} périphérique(s) en erreur" : $"{drivers.OldDriverCount} pilote(s) obsolète(s)",
                        Value = string.Join(" · ", parts),
                        Recommendation = hasError
                            ? "Des pilotes en erreur peuvent provoquer des plantages, des bugs matériels (son, écran, clavier) ou des écrans bleus. À corriger via Windows Update ou le Gestionnaire de périphériques."
                            : "Quelques pilotes anciens : pas critique, mais Windows Update peut souvent proposer des versions plus récentes.",
                        Severity = hasError ? (drivers.ErrorDeviceCount >= 3 ? ResultSeverity.Critical : ResultSeverity.Warning) : ResultSeverity.Info,
                        ActionLabel = "Ouvrir Windows Update",
                        ActionCommand = "ms-settings:windowsupdate"
                    });
                }
                else
                {
                    // The Ok severity here is the only driver outcome SynthesizePatterns does not
                    // count as a problem.
                    list.Add(new DiagnosticResult {
                        Category = "Pilotes",
                        Title = "Tous les pilotes sont OK",
                        Value = "-",
                        Recommendation = "Aucun pilote défaillant détecté pendant cette analyse. Cette vérification ne prouve pas à elle seule que tout est à jour.",
                        Severity = ResultSeverity.Ok
                    });
                }
            }

            // Only enabled entries are counted, and a suspicious entry counts only if it is also
            // enabled.
            int enabled = startups.Count(s => s.IsEnabled);
            int susp = startups.Count(s => s.IsEnabled && s.IsSuspicious);
            // Severity checks suspicious entries first, but the text checks the count first. With
            // 25 enabled and 2 suspicious, the text is about a heavy startup while the severity is
            // Warning. A count over 20 alone gives Info, which is still a problem for
            // SynthesizePatterns.
            list.Add(new DiagnosticResult {
                Category = "Démarrage",
                Title = $"{enabled} programmes au démarrage",
                Value = susp > 0 ? $"{susp} élément(s) suspect(s) détecté(s)" : "Aucun élément suspect",
                Recommendation = enabled > 20 ? "Niveau de démarrage chargé : cela ralentit la prise en main et la sensation de fluidité." : susp > 0 ? "Niveau à vérifier : la présence d'éléments suspects mérite un contrôle avant achat." : "Niveau de démarrage raisonnable pour un usage normal.",
                Severity = susp > 0 ? ResultSeverity.Warning : enabled > 20 ? ResultSeverity.Info : ResultSeverity.Ok
            });
            // The list is newly built on each call, so callers can change it without affecting
            // anything else.
            return list;
        }

        /// <summary>
        /// Rates a CPU name only by substring and regex matching. It returns a short label and a
        /// longer explanation, with no numeric score.
        /// </summary>
        private static (string Qualificatif, string Detail) QualifyCpu(string cpu)
        {
            // A null name becomes "", which matches nothing and falls through to "Fonctionnel".
            string c = (cpu ?? "").ToLowerInvariant();

            // Extract generation number (12th, 13th, 14th, etc.)
            int gen = 0;
            // Captures the 4 or 5 digits after a family token. "intel(r) core(tm) i7-12700h" gives
            // "12700", and "ryzen 7 5800x" gives "5800".
            var m = System.Text.RegularExpressions.Regex.Match(c, @"\b(?:i[3579]|ryzen\s*[3579]|ultra\s*[579])[-\s]*(\d{4,5})");
            if (m.Success && m.Groups[1].Value.Length >= 2)
            {
                // The generation is the model number without its last three digits: "12700"
                // gives 12, "8550" gives 8.
                int.TryParse(m.Groups[1].Value.Substring(0, m.Groups[1].Value.Length - 3), out gen);
            }

            // The top-tier substrings decide this rank alone, whatever the generation.
            bool isPower = c.Contains("i9") || c.Contains("ryzen 9") || c.Contains("ultra 9") || c.Contains("threadripper") || c.Contains("xeon");
            // isPerf includes every isPower case. The spaces and hyphens around "hx" and "h" keep
            // them from matching inside longer words.
            bool isPerf  = isPower || c.Contains("i7") || c.Contains("ryzen 7") || c.Contains("ultra 7") || c.Contains(" hx") || c.Contains("-hx") || c.Contains(" h ");
            // Modern means a parsed generation of 12 or more, or one of the listed text markers.
            bool isModern = gen >= 12 || c.Contains("13th") || c.Contains("14th") || c.Contains("ultra");

            // The checks run from highest rank to lowest, and the first match wins. An i7-12700H
            // is "Hautes performances", while an i7-8550U (generation 8) is "Bon niveau de
            // performance".
            if (isPower)
            {
                return ("Très haut niveau", "Processeur très puissant, adapté aux usages lourds : création, calcul, virtualisation, gros multitâche et logiciels professionnels.");
            }
            if (isPerf && isModern)
            {
                return ("Hautes performances", "Processeur moderne et performant. Il est largement dimensionné pour un usage exigeant : bureautique intensive, création, jeu, développement et multitâche.");
            }
            if (isPerf)
            {
                return ("Bon niveau de performance", "Processeur de bonne gamme. Il reste adapté à la majorité des usages courants et avancés si le reste du PC suit.");
            }
            // Only reached by names that are not power or performance class.
            if (c.Contains("i5") || c.Contains("ryzen 5") || c.Contains("ultra 5"))
            {
                return ("Niveau confortable", "Processeur équilibré, adapté à un usage quotidien fluide : web, bureautique, vidéo, applications courantes et multitâche raisonnable.");
            }
            if (c.Contains("i3") || c.Contains("ryzen 3"))
            {
                return ("Niveau essentiel", "Processeur d'entrée de gamme. Suffisant pour les tâches simples, mais moins confortable pour le multitâche lourd ou les logiciels exigeants.");
            }

            // Fallback for any name with none of the family tokens, including an empty or unknown
            // name.
            return ("Fonctionnel", "Processeur détecté correctement. DiagHub ne voit pas d'anomalie bloquante sur ce composant pendant cette analyse.");
        }

        /// <summary>
        /// Returns the first rule that matches, in the order written, or null. RAM and disk rules
        /// come before driver, startup and battery rules, so they take priority.
        /// </summary>
        public static SynthesisResult? SynthesizePatterns(SystemInfo sys, BatteryInfo bat, List<DiagnosticResult> results)
        {
            // The same ParseNumber call as in AnalyzeAndRecommend, so the 8 GB limit here matches
            // the RAM Critical band.
            var ramVal = DiagUtils.ParseNumber(sys.RamGb);
            // Any non-Ok severity counts, including Info for drivers that are only old.
            bool hasDriverProblems  = results.Any(r => r.Category == "Pilotes"    && r.Severity != ResultSeverity.Ok);
            // Any non-Ok severity counts, including Info for more than 20 entries with nothing
            // suspicious.
            bool hasStartupProblems = results.Any(r => r.Category == "Démarrage"  && r.Severity != ResultSeverity.Ok);
            // Only Critical or Warning count here, so a mains-powered battery with Info severity
            // is not treated as bad.
            bool batteryBad         = bat.HasBattery && results.Any(r => r.Category == "Batterie" && (r.Severity == ResultSeverity.Critical || r.Severity == ResultSeverity.Warning));

            // Less than 8 GB together with no confirmed SSD gives the combined advice.
            if (ramVal < 8 && !sys.HasSsd)
            {
                return new SynthesisResult
                {
                    Title    = "Cause probable du ralentissement",
                    Cause    = $"RAM insuffisante ({sys.RamGb}) et disque dur mécanique (HDD)",
                    Consequence = "Quand la mémoire est pleine, Windows utilise le disque comme mémoire de secours. Votre disque étant 5 à 10 fois plus lent qu'un SSD, chaque dépassement provoque un ralentissement visible.",
                    Solution = "1. Passer à 16 Go de RAM\n2. Remplacer le disque par un SSD\nCes deux upgrades combinés transforment complètement la réactivité du PC.",
                    Severity = ResultSeverity.Warning
                };
            }
            // Less than 8 GB with an SSD points only to memory.
            if (ramVal < 8 && sys.HasSsd)
            {
                return new SynthesisResult
                {
                    Title    = "Cause probable du ralentissement",
                    Cause    = $"RAM insuffisante ({sys.RamGb})",
                    Consequence = "Windows 10/11 utilise 4 à 6 Go pour lui-même. Il reste peu de mémoire pour vos applications, ce qui force le système à constamment jongler entre les programmes ouverts.",
                    Solution = "Passer à 16 Go de RAM : simple et économique sur la plupart des ordinateurs portables.",
                    Severity = ResultSeverity.Warning
                };
            }
            // Together with the two rules above, this covers every case without a confirmed SSD.
            // The result is Info, so a slow disk alone is rated milder than low RAM.
            if (!sys.HasSsd && ramVal >= 8)
            {
                return new SynthesisResult
                {
                    Title    = "Principal frein de performance identifié",
                    Cause    = "Disque dur mécanique (HDD)",
                    Consequence = "Votre disque est 5 à 10 fois plus lent qu'un SSD pour l'ouverture d'applications, le démarrage de Windows et la navigation dans les fichiers.",
                    Solution = "Remplacer le disque par un SSD (moins de 100 € pour 1 To). La différence est immédiate et transformatrice.",
                    Severity = ResultSeverity.Info
                };
            }
            // Checked before the driver-only rule, so having both problems gives the combined
            // message.
            if (hasDriverProblems && hasStartupProblems)
            {
                return new SynthesisResult
                {
                    Title    = "Signes d'instabilité détectés",
                    Cause    = "Pilotes défaillants et programmes suspects au démarrage",
                    Consequence = "Les pilotes en erreur peuvent provoquer des blocages ou des crashs. Les programmes inhabituels au démarrage ralentissent le PC et peuvent indiquer un logiciel indésirable.",
                    Solution = "1. Lancer Windows Update pour corriger les pilotes automatiquement\n2. Vérifier et désactiver les programmes suspects au démarrage",
                    Severity = ResultSeverity.Warning
                };
            }
            if (hasDriverProblems)
            {
                return new SynthesisResult
                {
                    Title    = "Instabilité matérielle probable",
                    Cause    = "Un ou plusieurs pilotes (drivers) sont défaillants",
                    Consequence = "Des pilotes en erreur peuvent causer des crashs, des périphériques qui ne répondent plus, ou des lenteurs inexpliquées.",
                    Solution = "Lancer Windows Update : Windows corrige automatiquement beaucoup de pilotes.",
                    Severity = ResultSeverity.Warning
                };
            }
            if (batteryBad && !sys.HasSsd)
            {
                return new SynthesisResult
                {
                    Title    = "Ordinateur portable vieillissant",
                    Cause    = "Batterie dégradée et disque dur mécanique (HDD)",
                    Consequence = "La batterie ne tient plus longtemps et le disque ralentit considérablement les tâches courantes. Ces deux problèmes combinés indiquent un appareil qui approche de sa fin de vie utile.",
                    Solution = "1. Remplacer la batterie si l'usage nomade est important\n2. Installer un SSD pour lui redonner une seconde vie",
                    Severity = ResultSeverity.Warning
                };
            }
            // Null means no pattern matched; callers must handle the case where no synthesis is
            // shown.
            return null;
        }

        public static int CalculateHealthScore(List<DiagnosticResult> results)
        {
            // Delegate to DiagnosticScoringService, the single source of the health score formula.
            return DiagHubv2.Services.DiagnosticScoringService.CalculateHealthScore(results);
        }

        /// <summary>
        /// Prefers the registry product name and corrects it using the build number. It falls back
        /// to Environment.OSVersion when the key is missing, the name is empty, or reading throws.
        /// </summary>
        private static string GetWindowsVersionName()
        {
            try
            {
                using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
                {
                    string productName = key?.GetValue("ProductName")?.ToString() ?? "";
                    if (!string.IsNullOrEmpty(productName))
                    {
                        // The product name keeps its edition text after the prefix is removed.
                        productName = productName.Replace("Microsoft ", "").Trim();
                        // Windows 11 may still read as Windows 10 in the registry; the build
                        // number beside it separates them.
                        int.TryParse(key.GetValue("CurrentBuildNumber")?.ToString(), out int build);
                        // A parse failure leaves build at 0, so no replacement happens. For
                        // example, "Windows 10 Pro" with build 22631 becomes "Windows 11 Pro".
                        if (build >= 22000)
                            productName = productName.Replace("Windows 10", "Windows 11");
                        return productName;
                    }
                }
            }
            catch { }

            // The fallback also uses the 22000 build limit, so both paths split 10 and 11 the same
            // way.
            var version = Environment.OSVersion.Version;
            if (version.Major == 10 && version.Build >= 22000)
                return "Windows 11";
            if (version.Major == 10)
                return "Windows 10";
            // For any other major version, only the numbers are shown, for example "Windows 6.1".
            return $"Windows {version.Major}.{version.Minor}";
        }
    }
}
