using System.Linq;
using DiagHubv2.Models;
using DiagHubv2.Services;
using Microsoft.Win32;
using Xunit;

namespace DiagHubv2.Tests
{
    /// <summary>The verdicts count the Run entries of HKCU, which the startup tests also write: they run one after another.</summary>
    [Collection("Run keys")]
    public class SymptomAnalysisServiceTests
    {
        private const string RunPath = @"Software\Microsoft\Windows\CurrentVersion\Run";

        private static SymptomAnalysisResult Analyze(string key) => SymptomAnalysisService.AnalyzeBySymptom(key);

        [Fact]
        public void EachSymptomTheWindowOffersGetsItsOwnVerdict()
        {
            // Under Mono no disk reports an SSD, the RAM size is unknown and WMI gives no battery nor driver.
            var sys = SystemInfoService.GetSystemInfo();
            Assert.Same(sys, SystemInfoService.GetSystemInfo());
            Assert.False(sys.HasSsd);
            Assert.Equal("-", sys.RamGb);

            var hot = Analyze("hot");
            Assert.Equal("hot", hot.SymptomKey);
            Assert.Equal("Chauffe", hot.SymptomLabel);
            Assert.Contains("disque mécanique détecté", hot.VerdictDetail);
            // An unknown RAM size is not blamed: the slow disk is.
            Assert.Equal("Cause probable : disque dur mécanique (HDD)", Analyze("slow").Verdict);
            Assert.Equal("Pas de batterie détectée", Analyze("battery").Verdict);
            var crash = Analyze("crash");
            Assert.Equal("Aucun problème matériel évident", crash.Verdict);
            Assert.True(crash.SuggestFullAnalysis);
            Assert.Equal("Disque dur mécanique : cause principale", Analyze("boot").Verdict);
            var noise = Analyze("noise");
            Assert.Equal("noise", noise.SymptomKey);
            Assert.Equal("Symptôme inconnu", noise.Verdict);
        }

        [Fact]
        public void ManyOrSuspiciousStartupProgramsShapeTheBootAndCrashVerdicts()
        {
            using (var run = Registry.CurrentUser.CreateSubKey(RunPath))
            {
                for (int i = 0; i < 20; i++) run.SetValue("DiagHubApp" + i, @"""C:\Program Files\App" + i + @"\app.exe""");
                run.SetValue("DiagHubSuspect", @"wscript.exe ""C:\Users\me\AppData\Roaming\x.vbs""");
            }
            try
            {
                var boot = Analyze("boot");
                Assert.Equal("Disque lent + trop de programmes au démarrage", boot.Verdict);
                Assert.Contains("21 programmes", boot.VerdictDetail);
                // Slow hardware is named before the startup count.
                Assert.Equal("Cause probable : disque dur mécanique (HDD)", Analyze("slow").Verdict);
                Assert.Equal("Programmes suspects au démarrage", Analyze("crash").Verdict);

                // A suspicious program that no longer starts is no cause.
                Assert.True(AutorunsService.TryToggleStartupApp("DiagHubSuspect", false, out _));
                Assert.Equal("Aucun problème matériel évident", Analyze("crash").Verdict);
            }
            finally
            {
                using (var run = Registry.CurrentUser.CreateSubKey(RunPath))
                    foreach (var name in run.GetValueNames().Where(n => n.StartsWith("DiagHub"))) run.DeleteValue(name);
                using var approved = Registry.CurrentUser.CreateSubKey(AutorunsService.ApprovedPath + "Run");
                approved.DeleteValue("DiagHubSuspect", false);
            }
        }
    }
}
