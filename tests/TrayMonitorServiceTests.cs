/*
 * Checks that where the Windows sensors, SMART disks and Defender cannot be read, each reader
 * answers "unknown" and the tray's first snapshot is Ok with no alert.
 */
using System.Threading;
using DiagHubv2.Models;
using DiagHubv2.Services;
using Xunit;

namespace DiagHubv2.Tests
{
    public class TrayMonitorServiceTests
    {
        /// <summary>Without Windows' sensors, disk and Defender classes, the readers answer "unknown" and the tray raises no alert.</summary>
        [Fact]
        public void UnreadableSensorsDisksAndSecurityGiveAnUnknownOkState()
        {
            Assert.Empty(SensorsLive.GetTemperaturesLight());
            Assert.Empty(SmartReader.ReadAll());
            var security = SecurityService.GetSecurityStatus();
            Assert.False(security.IsAvailable);
            Assert.Equal(ResultSeverity.Info, security.State);

            // The StateChanged handler keeps the snapshot and signals the event, so the test waits
            // for the first tick instead of sleeping.
            TrayMonitorService.Snapshot snap = null;
            using (var ticked = new ManualResetEventSlim())
            using (var tray = new TrayMonitorService())
            {
                tray.StateChanged += s => { snap = s; ticked.Set(); };
                tray.Start();
                // Wait returns false after 30 seconds with no tick, which fails the test instead
                // of hanging it.
                Assert.True(ticked.Wait(30000));
            }

            Assert.Equal(TrayMonitorService.Level.Ok, snap.Overall);
            // -1 means no temperature was read, and a null SMART health means no disk was found.
            Assert.Equal(-1, snap.MaxTempC);
            Assert.Null(snap.SmartWorstHealth);
            Assert.Equal(ResultSeverity.Info, snap.SecurityState);
            Assert.Empty(snap.WorsenedCategories);
        }
    }
}
