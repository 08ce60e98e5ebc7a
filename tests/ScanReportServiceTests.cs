/*
 * Checks the opt-out consent kept in scan-consent.txt in the history folder, and the machine id
 * that ScanReportService computes from hardware fields.
 */
using System.IO;
using DiagHubv2.Models;
using DiagHubv2.Services;
using Xunit;

namespace DiagHubv2.Tests
{
    public class ScanReportServiceTests
    {
        [Fact]
        public void ConsentIsGivenUntilRefusedAndADamagedChoiceStopsSending()
        {
            string path = Path.Combine(SystemInfoService.UserDataPath, "history", "scan-consent.txt");
            try
            {
                // Removing the file tests the default: with no file, consent reads as Granted.
                if (File.Exists(path)) File.Delete(path);
                Assert.Equal(ScanReportService.Consent.Granted, ScanReportService.GetConsent());
                ScanReportService.SetConsent(false);
                Assert.Equal(ScanReportService.Consent.Denied, ScanReportService.GetConsent());
                ScanReportService.SetConsent(true);
                Assert.Equal(ScanReportService.Consent.Granted, ScanReportService.GetConsent());
                // Any content other than what SetConsent writes reads as Denied, so a damaged file
                // stops sending instead of allowing it.
                File.WriteAllText(path, "maybe");
                Assert.Equal(ScanReportService.Consent.Denied, ScanReportService.GetConsent());
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void MachineIdFollowsTheHardwareOnly()
        {
            var pc = new SystemInfo { Cpu = "Intel Core i5-1235U", Gpu = "Intel Iris Xe", Motherboard = "LENOVO", RamGb = "16" };
            string id = ScanReportService.ComputeMachineId(pc);
            // The id is exactly 16 lowercase hex characters.
            Assert.Matches("^[0-9a-f]{16}$", id);
            // A new Windows build leaves the id unchanged, while a different RAM size changes it.
            pc.WindowsBuild = "26100";
            Assert.Equal(id, ScanReportService.ComputeMachineId(pc));
            pc.RamGb = "32";
            Assert.NotEqual(id, ScanReportService.ComputeMachineId(pc));
        }
    }
}
