using System;
using DiagHubv2.Services;
using Xunit;

namespace DiagHubv2.Tests
{
    public class BatteryReportParserTests
    {
        [Fact]
        public void ReadsCapacitiesWearCyclesAutonomyAndRecentUsage()
        {
            const string xml = @"<?xml version=""1.0"" encoding=""utf-8""?>
<BatteryReport xmlns=""http://schemas.microsoft.com/battery/2012"">
  <Batteries>
    <Battery><Id>Main</Id><DesignCapacity>50000</DesignCapacity><FullChargeCapacity>40000</FullChargeCapacity><CycleCount>312</CycleCount></Battery>
  </Batteries>
  <RuntimeEstimates><FullChargeCapacity><ActiveRuntime>PT4H30M</ActiveRuntime></FullChargeCapacity></RuntimeEstimates>
  <RecentUsage>
    <UsageEntry LocalTimestamp=""2024-03-01T08:00:00"" Ac=""1"" EntryType=""Active"" ChargeCapacity=""40000"" FullChargeCapacity=""40000"" />
    <UsageEntry LocalTimestamp=""2024-03-01T09:15:00"" Ac=""0"" EntryType=""Suspend"" ChargeCapacity=""30000"" FullChargeCapacity=""40000"" />
  </RecentUsage>
</BatteryReport>";

            var report = BatteryReportParser.Parse(xml);

            Assert.Equal(50000, report.DesignCapacityMWh);
            Assert.Equal(40000, report.FullChargeCapacityMWh);
            Assert.Equal(20.0, report.WearPercent);
            Assert.Equal(312, report.CycleCount);
            Assert.Equal(TimeSpan.FromMinutes(270), report.EstimatedAutonomy);
            Assert.Equal(2, report.RecentUsage.Count);
            var last = report.RecentUsage[1];
            Assert.Equal(new DateTime(2024, 3, 1, 9, 15, 0), last.Start);
            Assert.True(last.OnBattery);
            Assert.Equal("Suspend", last.State);
            Assert.Equal(75.0, last.RemainingPercent);
            Assert.False(report.RecentUsage[0].OnBattery);

            // A desktop's report lists no battery.
            Assert.Null(BatteryReportParser.Parse(@"<BatteryReport xmlns=""http://schemas.microsoft.com/battery/2012""><Batteries /></BatteryReport>"));
        }
    }
}
