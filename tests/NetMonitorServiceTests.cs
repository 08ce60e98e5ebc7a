using System.Threading;
using DiagHubv2.Services;
using Xunit;

namespace DiagHubv2.Tests
{
    public class NetMonitorServiceTests
    {
        [Fact]
        public void SamplesArriveOnABackgroundThreadUntilStopped()
        {
            NetSampleArgs sample = null;
            bool background = false;
            var arrived = new ManualResetEventSlim();
            System.EventHandler<NetSampleArgs> onSample = (s, e) =>
            {
                sample = e;
                // Records the thread kind. Subscribers that touch the UI have to dispatch to it
                // themselves.
                background = Thread.CurrentThread.IsBackground;
                arrived.Set();
            };
            NetMonitorService.SampleAvailable += onSample;
            try
            {
                NetMonitorService.Start();
                Assert.True(arrived.Wait(10000));
                Assert.True(background);
                Assert.True(sample.DownloadMbps >= 0 && sample.UploadMbps >= 0);

                NetMonitorService.Stop();
                // Lets a sample already in flight land before the reset.
                Thread.Sleep(500);
                arrived.Reset();
                // No sample for 3 s after Stop shows the loop really ended.
                Assert.False(arrived.Wait(3000));
            }
            finally { NetMonitorService.SampleAvailable -= onSample; }
        }
    }
}
