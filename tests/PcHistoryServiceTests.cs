/*
 * Checks that scan history written by PcHistoryService survives a save and reload, is grouped per
 * machine under a label, and tolerates old or non-scan files in the same folder. Every test writes
 * real files into the history folder under UserHome.Data, which all the tests share. So two of the
 * tests make their machine names unique with a Guid, and their assertions filter to those names.
 * LoadAllScans and GetPcGroups read back whatever is in the folder. RenameGroup and DeleteGroup
 * act on a whole machine's group, its label included.
 */
using System;
using System.IO;
using System.Linq;
using DiagHubv2.Models;
using DiagHubv2.Services;
using Xunit;

namespace DiagHubv2.Tests
{
    public class PcHistoryServiceTests
    {
        /// <summary>
        /// The folder the service is expected to write to; the tests check files here directly and
        /// also drop their own files into it.
        /// </summary>
        private static readonly string HistoryDir = Path.Combine(UserHome.Data, "history");

        /// <summary>
        /// Saves a one-score record: a "health" scan fills HealthScore, a "prebuy" scan fills
        /// PowerScore, and the other score is -1. The record is returned so a test can compare its
        /// Id with a group's latest scan.
        /// </summary>
        private static ScanRecord Scan(string pc, string mode, DateTime at, int score)
        {
            var r = new ScanRecord { MachineName = pc, ScanMode = mode, Timestamp = at, HealthScore = mode == "health" ? score : -1, PowerScore = mode == "prebuy" ? score : -1 };
            PcHistoryService.SaveScan(r);
            return r;
        }

        [Fact]
        public void ASavedScanReadsBackWithEveryMember()
        {
            // The strings carry quotes, backslashes, a tab, a CR LF pair and a slash in the
            // machine name, so any escaping fault in the saved file shows up as a mismatch below.
            var saved = new ScanRecord
            {
                Timestamp = new DateTime(2024, 1, 2, 9, 30, 15), MachineName = "OFFICE/PC", UserLabel = @"Bureau ""Papa"" C:\new",
                ScanMode = "prebuy", ScoreVersion = 3, HealthScore = 71, PowerScore = 64, OfficeScore = 80, MediaScore = 75,
                GamingScore = 40, ProScore = 55, StorageScore = 90, TemperatureScore = 70, UpdatesScore = 60, StartupScore = 50,
                BatteryCardScore = 30, BatteryHealthPct = 82, HasBattery = true, HasSsd = true, CpuName = "Intel(R) Core(TM) i7-1255U",
                GpuName = "Intel Iris Xe\tGraphics", RamGb = "16 Go", CpuPct = 61, RamPct = 62, GpuPct = 23, StoragePct = 88,
                CriticalCount = 1, WarningCount = 2, MainIssue = "Disque presque plein\r\n(C:)",
                ComponentGradesRaw = @"cpu:61:i7-1255U|storage:88:NVMe \\.\PhysicalDrive0"
            };

            PcHistoryService.SaveScan(saved);

            // The file is named after the time and the machine, in the user's data folder.
            Assert.Equal("20240102_093015_OFFICE_PC", saved.Id);
            // The slash of "OFFICE/PC" appears as an underscore in the Id, and the Id is the file
            // name before ".json".
            Assert.True(File.Exists(Path.Combine(HistoryDir, saved.Id + ".json")));
            var loaded = PcHistoryService.LoadAllScans().Single(r => r.Id == saved.Id);
            // Reflection compares every public property with Equals, so a property added to
            // ScanRecord is covered without editing the test; a failure names the property and the
            // value read back.
            foreach (var p in typeof(ScanRecord).GetProperties())
                Assert.True(Equals(p.GetValue(saved), p.GetValue(loaded)), p.Name + ": " + p.GetValue(loaded));
        }

        [Fact]
        public void GroupsKeepEachPcsLatestHealthAndPrebuyScanUnderItsLabelUntilDeleted()
        {
            // Guid-based names keep these groups apart from scans that other tests or earlier runs
            // leave in the shared folder.
            string pc = "PC-" + Guid.NewGuid().ToString("N"), other = "PC-" + Guid.NewGuid().ToString("N");
            var day = new DateTime(2024, 3, 1, 10, 0, 0);
            Scan(pc, "health", day, 50);
            // Saved under the lower-case name a day later with score 70; it must still land in the
            // same group and become its latest health scan.
            var latestHealth = Scan(pc.ToLowerInvariant(), "health", day.AddDays(1), 70);
            // The prebuy scan is older than the latest health scan, yet the group keeps it
            // separately as LatestPrebuy.
            Scan(pc, "prebuy", day.AddHours(2), 60);
            // The other PC's scan on day 3 is the newest of all, so its group must sort first.
            Scan(other, "health", day.AddDays(3), 90);

            // The label has surrounding spaces and targets the lower-case name; the group must
            // show it trimmed, with its quotes and backslash intact.
            PcHistoryService.RenameGroup(pc.ToLowerInvariant(), @"  Bureau ""Papa"" C:\new ");

            var groups = PcHistoryService.GetPcGroups().Where(g => g.MachineName.Equals(pc, StringComparison.OrdinalIgnoreCase) || g.MachineName == other).ToList();
            // Names match whatever their case; the most recently scanned PC comes first.
            Assert.Equal(new[] { other, pc }, groups.Select(g => g.MachineName), StringComparer.OrdinalIgnoreCase);
            var group = groups[1];
            Assert.Equal(latestHealth.Id, group.LatestHealth.Id);
            Assert.Equal(60, group.LatestPrebuy.PowerScore);
            // GlobalScore equals the latest health score of 70, not the older 50 or the prebuy 60.
            Assert.Equal(70, group.GlobalScore);
            Assert.Equal(@"Bureau ""Papa"" C:\new", group.DisplayLabel);

            // Deleted with the original casing, after the label was set with lower case.
            PcHistoryService.DeleteGroup(pc);

            groups = PcHistoryService.GetPcGroups();
            Assert.DoesNotContain(groups, g => g.MachineName.Equals(pc, StringComparison.OrdinalIgnoreCase));
            Assert.Contains(groups, g => g.MachineName == other);
            // The label went with the scans: a new scan of that PC shows its own name.
            Scan(pc, "health", day.AddDays(4), 80);
            Assert.Equal(pc, PcHistoryService.GetPcGroups().Single(g => g.MachineName == pc).DisplayLabel);
        }

        [Fact]
        public void OldScansReadWithTheFirstScoringAndOtherFilesAreNotScans()
        {
            string pc = "OLD-" + Guid.NewGuid().ToString("N");
            Directory.CreateDirectory(HistoryDir);
            // A scan saved before ScoreVersion and the per-card scores existed.
            File.WriteAllText(Path.Combine(HistoryDir, pc + ".json"),
                "{\"Id\": \"" + pc + "\", \"MachineName\": \"" + pc + "\", \"ScanMode\": \"health\", \"Timestamp\": \"2019-05-04T10:00:00\", \"HealthScore\": 55}");
            File.WriteAllText(Path.Combine(HistoryDir, "empty-" + pc + ".json"), "");
            PcHistoryService.RenameGroup(pc, "Vieux PC");

            var scans = PcHistoryService.LoadAllScans();

            var old = scans.Single(r => r.MachineName == pc);
            Assert.Equal(1, old.ScoreVersion);
            Assert.Equal(55, old.HealthScore);
            Assert.Equal(-1, old.StorageScore);
            Assert.Equal(new DateTime(2019, 5, 4, 10, 0, 0), old.Timestamp);
            // Neither the empty file nor labels.json is read as a scan.
            Assert.DoesNotContain(scans, r => r.MachineName == "");
            // labels.json, written by RenameGroup, sits in the history folder but must give a
            // label, not a scan.
            Assert.Equal("Vieux PC", PcHistoryService.GetPcGroups().Single(g => g.MachineName == pc).DisplayLabel);
        }
    }
}
