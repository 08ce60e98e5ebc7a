/*
 * Checks that ProcessMonitor measures each process's CPU between a first sample taken by Prime and
 * a second taken by GetTopProcesses, lists them busiest first, and cuts the list to the count
 * asked for.
 */
using System.Diagnostics;
using System.Linq;
using DiagHubv2.Services;
using Xunit;

namespace DiagHubv2.Tests
{
    public class ProcessMonitorTests
    {
        [Fact]
        public void TopProcessesMeasureCpuBetweenTwoSamplesAndComeBusiestFirst()
        {
            ProcessMonitor.Prime();
            var busy = Stopwatch.StartNew();
            // Spins for 300 ms between the two samples so this process has measurable CPU time;
            // without the loop its CpuPercent could be 0.
            while (busy.ElapsedMilliseconds < 300) { }

            // int.MaxValue asks for every process, so the test's own is sure to be in the list.
            var all = ProcessMonitor.GetTopProcesses(int.MaxValue);

            int pid = Process.GetCurrentProcess().Id;
            var self = all.Single(p => p.Pid == pid);
            Assert.True(self.CpuPercent > 0);
            Assert.True(self.MemoryMb > 0);
            Assert.Equal(all.OrderByDescending(p => p.CpuPercent).Select(p => p.CpuPercent), all.Select(p => p.CpuPercent));
            Assert.Single(ProcessMonitor.GetTopProcesses(1));
        }
    }
}
