using System.Linq;
using System.Windows;
using DiagHubv2.Services;
using Xunit;

namespace DiagHubv2.Tests
{
    public class SquarifiedTreemapTests
    {
        [Fact]
        public void BlocksTileTheRectAndSmallChildrenFoldIntoOthers()
        {
            var children = new[] { 3000L, 1000, 500, 300, 9, 6, 0 }
                .Select((size, i) => new StorageScanner.FolderNode { Name = "n" + i, Size = size }).ToList();
            var bounds = new Rect(0, 0, 200, 100);
            var inside = bounds;
            inside.Inflate(1e-9, 1e-9);

            var blocks = SquarifiedTreemap.Layout(children, bounds, 10);

            // 9 and 6 bytes would get under 10 x 10 px out of 20 000 px² for 4 815 bytes; size 0 gets nothing.
            Assert.Equal(new[] { "n0", "n1", "n2", "n3" }, blocks.Where(b => !b.IsAggregatedOthers).Select(b => b.Node.Name));
            var others = blocks.Single(b => b.IsAggregatedOthers);
            Assert.Equal(15, others.Node.Size);
            // Each tile keeps its share of the area, inside the rect, and no two overlap.
            foreach (var b in blocks)
            {
                Assert.True(inside.Contains(b.Bounds));
                Assert.Equal(20000.0 * b.Node.Size / 4815, b.Bounds.Width * b.Bounds.Height, 6);
                Assert.All(blocks.Where(o => o != b), o =>
                {
                    var overlap = Rect.Intersect(b.Bounds, o.Bounds);
                    Assert.True(overlap.IsEmpty || overlap.Width * overlap.Height < 1e-6);
                });
            }
        }
    }
}
