using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace DiagHubv2.Services
{
    /// <summary>
    /// Squarified treemap layout (Bruls, Huizing, van Wijk): tiles whose areas follow the sizes of
    /// the nodes and whose sides stay as close to square as the rows allow.
    /// </summary>
    internal static class SquarifiedTreemap
    {
        internal class Block
        {
            public Rect Bounds { get; set; }
            /// <summary>For the "others" block, a node made for it that sums the folded children.</summary>
            public StorageScanner.FolderNode Node { get; set; }
            public bool IsAggregatedOthers { get; set; }
        }

        /// <summary>
        /// Lays the children out in <paramref name="bounds"/>, largest first. A child whose tile
        /// would be smaller than minSize × minSize pixels is folded, with all the smaller ones, into
        /// one "others" block laid out last. Children of size 0 get no tile.
        /// </summary>
        internal static List<Block> Layout(IList<StorageScanner.FolderNode> children, Rect bounds, double minSize)
        {
            var blocks = new List<Block>();
            if (children == null || bounds.IsEmpty || bounds.Width <= 0 || bounds.Height <= 0) return blocks;
            var nodes = children.Where(c => c != null && c.Size > 0).OrderByDescending(c => c.Size).ToList();
            double total = nodes.Sum(c => (double)c.Size);
            if (total <= 0) return blocks;
            double scale = bounds.Width * bounds.Height / total;

            var shown = nodes.TakeWhile(c => c.Size * scale >= minSize * minSize).ToList();
            blocks.AddRange(shown.Select(c => new Block { Node = c }));
            var folded = nodes.Skip(shown.Count).ToList();
            if (folded.Count > 0)
            {
                blocks.Add(new Block
                {
                    IsAggregatedOthers = true,
                    Node = new StorageScanner.FolderNode
                    {
                        Name = "Autres (" + folded.Count + ")",
                        Size = folded.Sum(c => c.Size),
                        FileCount = folded.Sum(c => c.FileCount)
                    }
                });
            }

            // Each row is laid along the shorter side of the space left, and grows while adding the
            // next tile does not make its worst aspect ratio worse.
            Rect free = bounds;
            int start = 0;
            while (start < blocks.Count)
            {
                double side = Math.Min(free.Width, free.Height);
                double rowArea = blocks[start].Node.Size * scale;
                int end = start + 1;
                while (end < blocks.Count)
                {
                    double next = rowArea + blocks[end].Node.Size * scale;
                    if (Worst(start, end + 1, next, side, blocks, scale) > Worst(start, end, rowArea, side, blocks, scale)) break;
                    rowArea = next;
                    end++;
                }

                // Last row: its thickness is what is left, so rounding never leaves a gap.
                bool vertical = free.Width >= free.Height;
                double thickness = end == blocks.Count ? (vertical ? free.Width : free.Height) : rowArea / side;
                double offset = 0;
                for (int i = start; i < end; i++)
                {
                    double length = i == end - 1 ? side - offset : blocks[i].Node.Size * scale / rowArea * side;
                    blocks[i].Bounds = vertical
                        ? new Rect(free.X, free.Y + offset, thickness, length)
                        : new Rect(free.X + offset, free.Y, length, thickness);
                    offset += length;
                }
                free = vertical
                    ? new Rect(free.X + thickness, free.Y, Math.Max(0, free.Width - thickness), free.Height)
                    : new Rect(free.X, free.Y + thickness, free.Width, Math.Max(0, free.Height - thickness));
                start = end;
            }
            return blocks;
        }

        /// <summary>The worst aspect ratio of the tiles start..end-1 laid in one row along side.</summary>
        private static double Worst(int start, int end, double rowArea, double side, List<Block> blocks, double scale)
        {
            // The "others" block can outweigh the tiles before it, so the row is searched.
            double largest = 0, smallest = double.MaxValue;
            for (int i = start; i < end; i++)
            {
                largest = Math.Max(largest, blocks[i].Node.Size * scale);
                smallest = Math.Min(smallest, blocks[i].Node.Size * scale);
            }
            double s2 = side * side, r2 = rowArea * rowArea;
            return Math.Max(s2 * largest / r2, r2 / (s2 * smallest));
        }
    }
}
