/*
 * Checks that searching for and installing Windows updates fail with a reason naming WUApi where
 * that API is missing.
 */
using System.Threading;
using System.Threading.Tasks;
using DiagHubv2.Services;
using Xunit;

namespace DiagHubv2.Tests
{
    public class WindowsUpdateServiceTests
    {
        [Fact]
        public async Task SearchAndInstallFailWithAReasonWhereWindowsUpdateIsMissing()
        {
            var details = await WindowsUpdateService.GetUpdateDetailsAsync(null, CancellationToken.None, 10);
            Assert.False(details.Success);
            // The failure must not be put down to a timeout, and no updates are listed.
            Assert.False(details.TimedOut);
            Assert.Contains("WUApi", details.FailureReason);
            Assert.Empty(details.Updates);

            var install = await WindowsUpdateService.InstallUpdatesAsync(null, CancellationToken.None);
            Assert.False(install.Success);
            // The install failure must not be blamed on missing elevation.
            Assert.False(install.NotElevated);
            Assert.Contains("WUApi", install.FailureReason);
        }
    }
}
