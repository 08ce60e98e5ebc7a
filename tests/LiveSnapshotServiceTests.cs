using System.Diagnostics;
using System.Linq;
using DiagHubv2.Services;
using Microsoft.Win32;
using Xunit;

namespace DiagHubv2.Tests
{
    /// <summary>
    /// Shares a collection with other tests that edit the Run key, so xUnit does not run them in
    /// parallel.
    /// </summary>
    [Collection("Run keys")]
    public class LiveSnapshotServiceTests
    {
        private const string RunPath = @"Software\Microsoft\Windows\CurrentVersion\Run";

        [Fact]
        public void ASlowPcShowsItsBusiestProcessesAndTheStartupProgramsRunningNow()
        {
            string running = Process.GetCurrentProcess().ProcessName;
            using (var run = Registry.CurrentUser.CreateSubKey(RunPath))
            {
                // A quoted path followed by arguments. Matching must strip both to find the
                // running process by name.
                run.SetValue("DiagHubRunning", "\"" + running + ".exe\" /tray");
                run.SetValue("DiagHubIdle", @"C:\Tools\not-running-now.exe");
            }
            try
            {
                LiveSnapshotService.WarmUp();
                var slow = LiveSnapshotService.CaptureForSymptom("Slow");

                Assert.InRange(slow.TopProcesses.Count, 1, 5);
                // Both Run entries are counted, but only the one whose program is running is
                // listed as impact.
                Assert.Equal(2, slow.StartupAppsCount);
                Assert.Equal(new[] { "DiagHubRunning" }, slow.TopStartupImpact);
                // An empty note means live data was captured.
                Assert.Equal("", slow.Note);

                // A crash cannot be watched live: only a note is given.
                var crash = LiveSnapshotService.CaptureForSymptom("crash");
                Assert.Empty(crash.TopProcesses);
                Assert.NotEmpty(crash.Note);
            }
            finally
            {
                // A using declaration, so the key is disposed at the end of the finally block.
                using var run = Registry.CurrentUser.CreateSubKey(RunPath);
                run.DeleteValue("DiagHubRunning", false);
                run.DeleteValue("DiagHubIdle", false);
            }
        }
    }
}
