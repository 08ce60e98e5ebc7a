using DiagHubv2.Models;
using DiagHubv2.Services;
using Xunit;

namespace DiagHubv2.Tests
{
    public class BatteryServiceTests
    {
        /// <summary>
        /// Builds a battery that is present. With the defaults of an empty maker and a runtime of
        /// -1, only health and cycles decide the result.
        /// </summary>
        private static ResultSeverity Severity(int health, int cycles, string maker = "", bool onBattery = false, int runMinutes = -1) =>
            BatteryService.ComputeBatterySeverity(new BatteryInfo
            {
                HasBattery = true, HealthPercentInt = health, CycleCountInt = cycles, Manufacturer = maker,
                IsOnBattery = onBattery, EstimatedRunTimeMinutes = runMinutes
            });

        [Fact]
        public void BatterySeverityComesFromHealthRuntimeAndWornCycles()
        {
            // No battery gives Info, not Ok.
            Assert.Equal(ResultSeverity.Info, BatteryService.ComputeBatterySeverity(new BatteryInfo { HasBattery = false }));
            Assert.Equal(ResultSeverity.Ok, Severity(95, 100));
            Assert.Equal(ResultSeverity.Warning, Severity(70, 100));
            // A cycle count of -1 at 55% health is still Critical, so health alone decides here.
            Assert.Equal(ResultSeverity.Critical, Severity(55, -1));
            // Many cycles raise a worn battery one step; Apple batteries are rated for more.
            Assert.Equal(ResultSeverity.Critical, Severity(70, 450));
            // At 95% health with 450 cycles, Ok is raised one step to Info.
            Assert.Equal(ResultSeverity.Info, Severity(95, 450));
            Assert.Equal(ResultSeverity.Ok, Severity(95, 450, "Apple Inc."));
            // A short runtime counts only while on battery.
            Assert.Equal(ResultSeverity.Critical, Severity(95, 100, onBattery: true, runMinutes: 20));
            Assert.Equal(ResultSeverity.Ok, Severity(95, 100, onBattery: false, runMinutes: 20));
        }
    }
}
