using System.Linq;
using DiagHubv2.Services;
using Xunit;

namespace DiagHubv2.Tests
{
    public class ChangelogServiceTests
    {
        [Fact]
        public void NewerVersionsAreThoseStrictlyAboveTheLastSeen()
        {
            // Newest first, and the last-seen version itself is left out.
            Assert.Equal(new[] { "2.8.6", "2.8.5" }, ChangelogService.GetNewerThan("2.8.4").Select(v => v.Version));
            // "2.8" reads as 2.8.0, so every 2.8.x release after it is newer.
            Assert.Contains(ChangelogService.GetNewerThan("2.8"), v => v.Version == "2.8.1");
            // A null or unparsable last-seen version gives nothing newer, not the whole list.
            Assert.Empty(ChangelogService.GetNewerThan(null));
            Assert.Empty(ChangelogService.GetNewerThan("not a version"));
        }

        [Fact]
        public void TheBuiltProgramIsTheNewestRelease()
        {
            // The first entry of GetAll is the newest and must equal CurrentVersion.
            Assert.Equal(ChangelogService.GetAll()[0].Version, ChangelogService.CurrentVersion);
            Assert.True(ChangelogService.HasNewVersionSince("2.8.5"));
            Assert.False(ChangelogService.HasNewVersionSince(ChangelogService.CurrentVersion));
            // An empty last-seen version is not read as older.
            Assert.False(ChangelogService.HasNewVersionSince(""));
        }
    }
}
