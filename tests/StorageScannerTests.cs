using System.IO;
using System.Linq;
using DiagHubv2.Services;
using Xunit;

namespace DiagHubv2.Tests
{
    public class StorageScannerTests
    {
        // The scanner joins paths with '\\'; under Mono the name is read off the path the same way.
        private static string Leaf(string path) => path.Substring(path.LastIndexOfAny(new[] { '\\', '/' }) + 1);

        [Fact]
        public void ScanSumsTheTreeAndStopsListingAtTheDepthLimit()
        {
            using var tmp = new TempFolder();
            tmp.File("Videos/film.mp4", 5000);
            tmp.File("Videos/clip.mp4", 1000);
            tmp.File("Videos/notes.txt", 100);
            tmp.File("work/deep/deeper/data.bin", 700);
            tmp.File(".git/objects/pack.bin", 9000);
            tmp.File("readme.txt", 10);

            var root = StorageScanner.Scan(tmp.Path, maxDepth: 1);

            // .git is skipped; every other byte counts, the deepest ones included.
            Assert.Equal(5000 + 1000 + 100 + 700 + 10, root.Size);
            var videos = root.Children.Single(c => Leaf(c.Path) == "Videos");
            Assert.Equal(StorageScanner.FolderCategory.Videos, videos.Category);
            Assert.Equal(3, videos.FileCount);
            Assert.Equal(".mp4", videos.Extension);
            Assert.Equal("film.mp4", Leaf(videos.Children.First().Path));
            // At the depth limit a folder's subfolders are summed, not listed.
            var work = root.Children.Single(c => Leaf(c.Path) == "work");
            Assert.True(work.ChildrenAggregatedOnly);
            Assert.Empty(work.Children);
            Assert.Equal(700, work.Size);
            Assert.DoesNotContain(root.Children, c => Leaf(c.Path) == ".git");
        }

        [Fact]
        public void AFolderBelowTheScanDepthOpensOnItsFilesAndSubfoldersInTurn()
        {
            using var tmp = new TempFolder();
            tmp.File("a/b/c/d/local.dat", 50);
            tmp.File("a/b/c/d/e/big.bin", 900);
            tmp.File("a/b/c/d/e/f/deep.bin", 400);

            // The program's scan depth of 4 leaves d at the limit: its files are listed, e is summed.
            var d = StorageScanner.Scan(tmp.Path);
            foreach (var name in new[] { "a", "b", "c", "d" }) d = d.Children.Single(c => Leaf(c.Path) == name);
            Assert.True(d.ChildrenAggregatedOnly);

            // Opening it (map or tree) lists its files and subfolders; a subfolder opens the same way.
            var opened = StorageScanner.ScanChildren(d.Path);
            Assert.Equal(new[] { "e", "local.dat" }, opened.Select(c => Leaf(c.Path)));
            Assert.Equal(1300, opened[0].Size);
            Assert.True(opened[0].ChildrenAggregatedOnly);
            Assert.Equal(new[] { "big.bin", "f" }, StorageScanner.ScanChildren(opened[0].Path).Select(c => Leaf(c.Path)));
        }

        [Fact]
        public void ChildrenComeLargestFirstAndAMissingFolderIsEmpty()
        {
            using var tmp = new TempFolder();
            tmp.File("small/a", 10);
            tmp.File("big/b/c", 900);

            var children = StorageScanner.ScanChildren(tmp.Path);

            Assert.Equal(new[] { "big", "small" }, children.Select(c => Leaf(c.Path)));
            Assert.Equal(900, children[0].Size);
            Assert.Equal(0, StorageScanner.Scan(Path.Combine(tmp.Path, "missing")).Size);
        }
    }
}
