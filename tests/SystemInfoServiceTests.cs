/*
 * Checks the rating that SystemInfoService.AnalyzeAndRecommend gives each part of a machine, and
 * the move of data kept beside the program into the user's folders. A worn laptop covers the
 * warning and critical paths, and a strong desktop covers the praise paths. Passing null drivers
 * shows that a part that was not read gets no card. The legacy test builds files under BasePath
 * and in the user's folders, then checks which were moved, kept or removed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DiagHubv2.Models;
using DiagHubv2.Services;
using Xunit;

namespace DiagHubv2.Tests
{
    public class SystemInfoServiceTests
    {
        /// <summary>
        /// Keys the results by Category so each card can be checked by name; ToDictionary throws if
        /// a category appears twice.
        /// </summary>
        private static Dictionary<string, DiagnosticResult> Analyze(SystemInfo sys, BatteryInfo bat, List<StartupEntry> startups, DriverResult drivers) =>
            SystemInfoService.AnalyzeAndRecommend(sys, bat, startups, drivers).ToDictionary(r => r.Category);

        [Fact]
        public void TheScanRatesEachPartOfAWornLaptop()
        {
            // A 6th-generation mobile i5 with 4 GB, no SSD and integrated graphics; the maker and
            // model feed the search queries asserted below.
            var sys = new SystemInfo
            {
                Cpu = "Intel(R) Core(TM) i5-6200U CPU @ 2.30GHz", CpuCores = "4 threads", RamGb = "4 Go", HasSsd = false,
                Gpu = "Intel(R) HD Graphics 520", MachineManufacturer = "Dell Inc.", MachineModel = "Latitude 5480"
            };
            // 35 % health while on battery must give a critical card with a replacement search.
            var bat = new BatteryInfo { HasBattery = true, HealthPercent = "35 %", Status = "Sur batterie" };
            var startups = Enumerable.Range(0, 21).Select(i => new StartupEntry { Name = "App" + i, IsEnabled = true }).ToList();
            // A disabled suspicious entry is added to 21 enabled ones; the title must still count
            // 21.
            startups.Add(new StartupEntry { Name = "x.vbs", IsEnabled = false, IsSuspicious = true });
            // Only one of the three faulty devices is named, so the text names it and counts "2
            // autre(s)".
            var drivers = new DriverResult { ErrorDeviceCount = 3, ErrorDeviceNames = { "Wi-Fi" }, OldDriverCount = 1, OldDriverNames = { "Audio" } };

            var r = Analyze(sys, bat, startups, drivers);

            // The thread count is appended after a middle dot to the CPU level.
            Assert.Equal("Niveau confortable · 4 threads", r["Processeur"].Value);
            Assert.Equal(ResultSeverity.Critical, r["Mémoire (RAM)"].Severity);
            // The query is "upgrade RAM " followed by the maker and the model.
            Assert.Equal("upgrade RAM Dell Inc. Latitude 5480", r["Mémoire (RAM)"].SearchQuery);
            // Without a confirmed SSD the disk is the advice, whatever its free space.
            Assert.Equal(ResultSeverity.Warning, r["Stockage"].Severity);
            Assert.StartsWith("Tu as un disque mécanique", r["Stockage"].Recommendation);
            Assert.Equal("Santé : 35 %", r["Batterie"].Title);
            Assert.Equal(ResultSeverity.Critical, r["Batterie"].Severity);
            Assert.Equal("remplacement batterie Dell Inc. Latitude 5480", r["Batterie"].SearchQuery);
            Assert.Equal("Niveau intégré", r["Carte graphique"].Value);
            // Devices in error make the driver card critical.
            Assert.Equal(ResultSeverity.Critical, r["Pilotes"].Severity);
            Assert.Equal("3 en erreur : Wi-Fi et 2 autre(s) · 1 non mis à jour depuis + de 2 ans : Audio", r["Pilotes"].Value);
            // A disabled suspicious entry neither counts nor raises a warning.
            Assert.Equal("21 programmes au démarrage", r["Démarrage"].Title);
            // 21 enabled programs give only an Info card here.
            Assert.Equal(ResultSeverity.Info, r["Démarrage"].Severity);
        }

        [Fact]
        public void AStrongDesktopIsPraisedAndOnlyWhatWasReadIsRated()
        {
            var sys = new SystemInfo { Cpu = "12th Gen Intel(R) Core(TM) i7-12700H", RamGb = "32 Go", HasSsd = true, Gpu = "NVIDIA GeForce RTX 3070" };
            var startups = new List<StartupEntry> { new StartupEntry { Name = "x.vbs", IsEnabled = true, IsSuspicious = true } };

            // An empty BatteryInfo is read as a desktop, and null drivers leave out the driver
            // card.
            var r = Analyze(sys, new BatteryInfo(), startups, null);

            Assert.StartsWith("Hautes performances", r["Processeur"].Value);
            // An 8th-generation i7 performs well but is not a recent generation.
            Assert.StartsWith("Bon niveau de performance", Analyze(new SystemInfo { Cpu = "Intel(R) Core(TM) i7-8550U CPU @ 1.80GHz", RamGb = "8 Go" }, new BatteryInfo(), startups, null)["Processeur"].Value);
            Assert.Equal("Niveau professionnel", r["Mémoire (RAM)"].Value);
            // With 32 GB there is no RAM upgrade to look for, so the query is empty.
            Assert.Equal("", r["Mémoire (RAM)"].SearchQuery);
            Assert.Equal("SSD confirmé", r["Stockage"].Title);
            Assert.Equal("PC de bureau (pas de batterie)", r["Batterie"].Title);
            Assert.Equal(ResultSeverity.Ok, r["Carte graphique"].Severity);
            Assert.False(r.ContainsKey("Pilotes"));
            // A single enabled suspicious entry gives a warning, however short the list.
            Assert.Equal(ResultSeverity.Warning, r["Démarrage"].Severity);

            // An empty DriverResult has no errors or old drivers, so its card is Ok.
            var clean = Analyze(sys, new BatteryInfo { HasBattery = true, HealthPercent = "90 %", Status = "Branché" }, startups, new DriverResult());
            Assert.Equal(ResultSeverity.Ok, clean["Pilotes"].Severity);
            // On mains power the battery health is not confirmed.
            Assert.Equal("Batterie détectée", clean["Batterie"].Title);
            Assert.Equal(ResultSeverity.Info, clean["Batterie"].Severity);
        }

        [Fact]
        public void LegacyDataBesideTheProgramMovesToTheUsersFolders()
        {
            string install = SystemInfoService.BasePath, id = Guid.NewGuid().ToString("N");
            string newHistory = Path.Combine(UserHome.Data, "history");
            string movedScan = Path.Combine(newHistory, "legacy-" + id + ".json"), keptScan = Path.Combine(newHistory, "kept-" + id + ".json");
            string movedReport = Path.Combine(UserHome.Path, "DiagHub", "rapports", "rapport-" + id + ".html");
            Directory.CreateDirectory(Path.Combine(install, "history"));
            Directory.CreateDirectory(Path.Combine(install, "rapports"));
            Directory.CreateDirectory(newHistory);
            // A crash log beside the program must be deleted.
            File.WriteAllText(Path.Combine(install, "crash.log"), "old");
            // The "legacy-" scan has no copy in the user's folder, so it must move there.
            File.WriteAllText(Path.Combine(install, "history", Path.GetFileName(movedScan)), "{\"MachineName\": \"LEGACY-" + id + "\"}");
            File.WriteAllText(Path.Combine(install, "history", Path.GetFileName(keptScan)), "{\"MachineName\": \"OLD-" + id + "\"}");
            // The "kept-" scan already exists in the user's folder: that copy must win, and the
            // old one stays where it is.
            File.WriteAllText(keptScan, "{\"MachineName\": \"KEPT-" + id + "\"}");
            // Reports move to HOME/DiagHub/rapports, and the emptied old folder is removed.
            File.WriteAllText(Path.Combine(install, "rapports", Path.GetFileName(movedReport)), "<html></html>");
            try
            {
                SystemInfoService.CleanupLegacyData();

                Assert.False(File.Exists(Path.Combine(install, "crash.log")));
                // The old copy that could not move stays in the old folder.
                Assert.Contains("OLD-" + id, File.ReadAllText(Path.Combine(install, "history", Path.GetFileName(keptScan))));
                Assert.False(Directory.Exists(Path.Combine(install, "rapports")));
                Assert.Contains("LEGACY-" + id, File.ReadAllText(movedScan));
                // A scan already in the user's folder is never overwritten.
                Assert.Contains("KEPT-" + id, File.ReadAllText(keptScan));
                Assert.True(File.Exists(movedReport));
            }
            finally
            {
                // File.Delete does not throw when a file is missing, so cleanup works even if an
                // assertion failed early.
                foreach (var f in new[] { movedScan, keptScan, movedReport }) File.Delete(f);
                if (Directory.Exists(Path.Combine(install, "history"))) Directory.Delete(Path.Combine(install, "history"), true);
            }
        }
    }
}
