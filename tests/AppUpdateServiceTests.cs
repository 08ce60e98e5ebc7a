using System.Threading.Tasks;
using DiagHubv2.Services;
using Xunit;

namespace DiagHubv2.Tests
{
    public class AppUpdateServiceTests
    {
        [Fact]
        public async Task NoUpdateIsOfferedWhenTheUpdateServerCannotBeReached()
        {
            Assert.Null(await AppUpdateService.CheckAsync());
        }
    }
}
