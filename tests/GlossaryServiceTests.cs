using System.Linq;
using DiagHubv2.Services;
using Xunit;

namespace DiagHubv2.Tests
{
    public class GlossaryServiceTests
    {
        [Fact]
        public void TermsAreFoundByTheirKeyWhateverTheCaseAndSpaces()
        {
            // Lookup trims spaces and ignores case, and the stored key stays lower case.
            var ssd = GlossaryService.Get("  SSD ");
            Assert.NotNull(ssd);
            Assert.Equal("ssd", ssd.Key);
            // The same entry instance comes back for both spellings.
            Assert.Same(ssd, GlossaryService.Get("ssd"));
            Assert.False(GlossaryService.Has("no-such-term"));
            // A null key gives null instead of throwing.
            Assert.Null(GlossaryService.Get(null));
        }

        [Fact]
        public void ListingPutsEssentialTermsFirstAndCategoriesOnce()
        {
            var all = GlossaryService.All();
            // All is sorted by Priority ascending.
            Assert.Equal(all.OrderBy(e => e.Priority).Select(e => e.Priority), all.Select(e => e.Priority));
            var categories = GlossaryService.Categories();
            Assert.Equal(all.Select(e => e.Category).Distinct().Count(), categories.Count);
            // Categories are distinct and sorted with the default string comparer.
            Assert.Equal(categories.OrderBy(c => c), categories);
        }
    }
}
