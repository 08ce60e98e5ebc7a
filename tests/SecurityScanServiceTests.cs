/*
 * Checks that a quick scan on a machine without Defender ends as NotAvailable with a message, and
 * reports that state through the progress sink exactly once.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DiagHubv2.Models;
using DiagHubv2.Services;
using Xunit;

namespace DiagHubv2.Tests
{
    public class SecurityScanServiceTests
    {
        /// <summary>
        /// Records each reported state in order, so the test can check how many reports came and
        /// not only the last one.
        /// </summary>
        private sealed class Recorder : IProgress<ScanProgress>
        {
            public readonly List<ScanState> States = new List<ScanState>();
            public void Report(ScanProgress value) => States.Add(value.State);
        }

        [Fact]
        public async Task QuickScanWithoutDefenderReportsNotAvailableOnce()
        {
            var progress = new Recorder();

            var result = await SecurityScanService.StartQuickScanAsync(progress, CancellationToken.None);

            Assert.Equal(ScanState.NotAvailable, result.State);
            Assert.False(string.IsNullOrEmpty(result.Message));
            // Assert.Single fails on zero or on repeated reports, then returns the one state to
            // compare.
            Assert.Equal(ScanState.NotAvailable, Assert.Single(progress.States));
        }
    }
}
