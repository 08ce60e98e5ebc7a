using System.Collections;
using System.IO;
using System.Reflection;
using System.Resources;
using DiagHubv2.Services;
using Xunit;

namespace DiagHubv2.Tests
{
    public class BenchmarkServiceTests
    {
        // Compute loads the list through WPF's resource streams, which Mono lacks: the test reads the
        // same resource from the program's g.resources and asks the CPU matcher that Compute calls.
        private static (int, string) MatchCpu(string name)
        {
            const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Static;
            var type = typeof(BenchmarkService);
            using (var reader = new ResourceReader(type.Assembly.GetManifestResourceStream("DiagHubv2.g.resources")))
            {
                foreach (DictionaryEntry entry in reader)
                {
                    if ((string)entry.Key != "data/benchmarkdata.json") continue;
                    string json = new StreamReader((Stream)entry.Value).ReadToEnd();
                    type.GetField("_cpu", Private).SetValue(null, type.GetMethod("ParseNameScoreArray", Private).Invoke(null, new object[] { json, "cpu" }));
                }
            }
            return ((int, string))type.GetMethod("MatchCpu", Private).Invoke(null, new object[] { name });
        }

        [Fact]
        public void AnUnlistedChipGetsNoScoreAndAListedModelStillMatches()
        {
            // Sharing only "intel" and "core", or a model number inside a longer one, is no match.
            Assert.Equal((0, ""), MatchCpu("Intel(R) Core(TM) i7-6600U CPU @ 2.60GHz"));
            Assert.Equal((0, ""), MatchCpu("Intel(R) Core(TM) i7-2600 CPU @ 3.40GHz"));
            // A name that cleans down to nothing matches nothing either.
            Assert.Equal((0, ""), MatchCpu("Processor"));
            // Word overlap that includes the model number still finds the listed chip.
            Assert.Equal((14500, "13th Gen Intel Core i5-1335U"), MatchCpu("Intel(R) Core(TM) i5-1335U 13th Gen"));
        }
    }
}
