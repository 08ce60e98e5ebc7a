using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DiagHubv2.Models;
using DiagHubv2.Services;
using Xunit;

namespace DiagHubv2.Tests
{
    public class AdviceServiceTests
    {
        // The advice server is unreachable from here; the program then falls back on its cache, even an old one.
        private const string Cache = @"{""version"": 3, ""updated_at"": ""2024-05-01"", ""cards"": {
  ""disk"": [
    {""label"": ""Passer au SSD"", ""target"": ""ssd"", ""description"": ""Gain \""immédiat\"" {x5}"", ""condition"": ""ssd:false""},
    {""label"": ""Nettoyer"", ""target"": ""ms-settings:storagesense""},
    {""label"": ""Ajouter de la RAM"", ""condition"": ""ram_lt:8 && ssd:false""},
    {""label"": ""Rien à faire"", ""condition"": ""ram_gte:16""}
  ],
  ""gpu"": [ {""label"": ""Pilote Intel"", ""condition"": ""igpu:true""}, {""label"": ""Moins de VRAM"", ""condition"": ""vram_lt:4""} ]
}}";

        [Fact]
        public async Task CachedAdviceIsShownWhenItsConditionsFitThePc()
        {
            Directory.CreateDirectory(UserHome.Data);
            string cache = Path.Combine(UserHome.Data, "advice-cache.json");
            File.WriteAllText(cache, Cache);
            File.SetLastWriteTimeUtc(cache, System.DateTime.UtcNow.AddDays(-3));

            await AdviceService.EnsureLoadedAsync();

            var laptop = new SystemInfo { RamGb = "4 Go", HasSsd = false, Gpu = "Intel(R) UHD Graphics 620" };
            var disk = AdviceService.GetAdvice("disk", laptop);
            Assert.Equal(new[] { "Passer au SSD", "Nettoyer", "Ajouter de la RAM" }, disk.Select(a => a.Label));
            Assert.Equal("Gain \"immédiat\" {x5}", disk[0].Description);
            Assert.Equal("ms-settings:storagesense", disk[1].Target);
            // An unknown RAM or VRAM size never meets a "less than" condition.
            Assert.Equal(new[] { "Passer au SSD", "Nettoyer" }, AdviceService.GetAdvice("disk", new SystemInfo()).Select(a => a.Label));
            Assert.Equal(new[] { "Pilote Intel" }, AdviceService.GetAdvice("gpu", laptop).Select(a => a.Label));
            Assert.Empty(AdviceService.GetAdvice("battery", laptop));
        }
    }
}
