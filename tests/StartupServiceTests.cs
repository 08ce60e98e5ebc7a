/*
 * Checks that StartupService lists HKCU Run and RunOnce values with their enabled state from
 * StartupApproved and a suspicion flag. The test writes three DiagHub values, disables one through
 * AutorunsService, reads the list, and removes the values in finally.
 */
using System.Linq;
using DiagHubv2.Services;
using Microsoft.Win32;
using Xunit;

namespace DiagHubv2.Tests
{
    /// <summary>
    /// xUnit runs classes of the same collection one after another; SymptomAnalysisServiceTests
    /// also writes these Run keys and counts them.
    /// </summary>
    [Collection("Run keys")]
    public class StartupServiceTests
    {
        private const string RunPath = @"Software\Microsoft\Windows\CurrentVersion\Run";

        [Fact]
        public void RunEntriesCarryTheirApprovedStateAndSuspicion()
        {
            using (var run = Registry.CurrentUser.CreateSubKey(RunPath))
            {
                run.SetValue("DiagHubPlain", @"""C:\Program Files\App\app.exe"" /min");
                run.SetValue("DiagHubScript", @"wscript.exe ""C:\Users\me\AppData\Roaming\x.vbs""");
            }
            using (var once = Registry.CurrentUser.CreateSubKey(RunPath + "Once")) once.SetValue("DiagHubOnce", @"C:\Users\me\AppData\Local\Temp\setup.exe /resume");
            try
            {
                // Disabling records the state in StartupApproved and keeps the Run value, so the
                // entry is still listed with its command unchanged.
                Assert.True(AutorunsService.TryToggleStartupApp("DiagHubPlain", false, out _));

                var entries = StartupService.GetStartupRegistryOnly();

                var plain = entries.Single(e => e.Name == "DiagHubPlain");
                Assert.False(plain.IsEnabled);
                // A quoted executable under Program Files with an argument is not suspicious.
                Assert.False(plain.IsSuspicious);
                Assert.Equal(@"""C:\Program Files\App\app.exe"" /min", plain.Command);
                var script = entries.Single(e => e.Name == "DiagHubScript");
                Assert.True(script.IsEnabled);
                // A script host running a .vbs from AppData\Roaming is flagged.
                Assert.True(script.IsSuspicious);
                // RunOnce has no StartupApproved switch; a program started from Temp is suspicious.
                var setup = entries.Single(e => e.Name == "DiagHubOnce");
                Assert.True(setup.IsEnabled);
                Assert.True(setup.IsSuspicious);
            }
            finally
            {
                using (var run = Registry.CurrentUser.CreateSubKey(RunPath))
                {
                    // Passing false means a value already gone does not throw.
                    run.DeleteValue("DiagHubPlain", false);
                    run.DeleteValue("DiagHubScript", false);
                }
                using (var once = Registry.CurrentUser.CreateSubKey(RunPath + "Once")) once.DeleteValue("DiagHubOnce", false);
            }
        }
    }
}
