/*
 * Reduces a bitmap to an 8 bit indexed copy. Quantize reads the pixels as 32 bit ARGB ints and
 * feeds each one through AddColor into an octree whose levels split red, green and blue by one bit
 * each. It calls Reduce whenever the leaf count exceeds the limit. BuildPalette then averages each
 * leaf into a palette entry, and FindIndex walks every pixel back down to its leaf's index. The
 * tree state lives in fields and is rebuilt on each Quantize call.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace SymeLor.GeoMarketing.Api.Imaging
{
    /// <summary>
    /// Reduces the colours of a bitmap to a palette of at most maxColors (up to 256) with an
    /// octree: each level of the tree splits the colour cube by one bit of red, green and blue;
    /// the deepest nodes with the fewest pixels are merged into their parents until few enough
    /// leaves are left. The result is an 8 bit indexed bitmap.
    /// </summary>
    internal class OctreeQuantizer
    {
        /// <summary>
        /// Leaves carry channel sums over PixelCount pixels and, after BuildPalette, their palette
        /// index.
        /// </summary>
        class Node
        {
            public bool IsLeaf;
            public int PixelCount;
            /// <summary>
            /// These are sums, not averages; long is used because 255 times the pixel count exceeds
            /// the int range beyond about 8.4 million pixels.
            /// </summary>
            public long Red, Green, Blue;
            public Node[] Children = new Node[8];
            public int PaletteIndex;
        }

        readonly int _MaxColors;
        readonly int _MaxColorBits;
        Node _Root;
        int _LeafCount;
        /// <summary>
        /// Inner nodes that Reduce may merge, with one list per tree depth. Index 0 stays empty
        /// because the root is never listed.
        /// </summary>
        List<Node>[] _Reducible;

        internal OctreeQuantizer(int maxColors, int maxColorBits)
        {
            // Clamped to 1..256 so the palette fits 8 bits, for example 1000 becomes 256. The
            // depth is clamped to 1..8, one level per channel bit.
            _MaxColors = Math.Max(1, Math.Min(256, maxColors));
            _MaxColorBits = Math.Max(1, Math.Min(8, maxColorBits));
        }

        /// <summary>
        /// Returns an 8 bit indexed copy of the bitmap with at most maxColors colours.
        /// </summary>
        internal Bitmap Quantize(Bitmap source)
        {
            int width = source.Width, height = source.Height;
            int[] pixels = new int[width * height];
            // Drawing into a Format32bppArgb copy lets any source format be read as one int per
            // pixel.
            using (Bitmap argb = new Bitmap(width, height, PixelFormat.Format32bppArgb))
            {
                using (Graphics g = Graphics.FromImage(argb))
                    g.DrawImage(source, new Rectangle(0, 0, width, height));
                BitmapData data = argb.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                // Rows are copied one at a time because Stride can include padding beyond width
                // times four bytes.
                for (int y = 0; y < height; y++)
                    Marshal.Copy(new IntPtr(data.Scan0.ToInt64() + (long)y * data.Stride), pixels, y * width, width);
                argb.UnlockBits(data);
            }

            _Root = new Node();
            _LeafCount = 0;
            _Reducible = new List<Node>[_MaxColorBits];
            for (int i = 0; i < _Reducible.Length; i++)
                _Reducible[i] = new List<Node>();
            foreach (int pixel in pixels)
            {
                AddColor(pixel);
                // Reducing after every pixel keeps the leaf count at or below _MaxColors, so the
                // palette built later has at most that many entries.
                while (_LeafCount > _MaxColors)
                    Reduce();
            }

            List<Color> palette = new List<Color>();
            BuildPalette(_Root, palette);

            Bitmap result = new Bitmap(width, height, PixelFormat.Format8bppIndexed);
            ColorPalette colorPalette = result.Palette;
            // Entries past the built colours are filled with black.
            for (int i = 0; i < colorPalette.Entries.Length; i++)
                colorPalette.Entries[i] = i < palette.Count ? palette[i] : Color.Black;
            result.Palette = colorPalette;

            BitmapData target = result.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
            // The buffer spans the whole stride; only the first width bytes are set, so the
            // padding stays zero.
            byte[] row = new byte[target.Stride];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                    row[x] = (byte)FindIndex(pixels[y * width + x]);
                Marshal.Copy(row, 0, new IntPtr(target.Scan0.ToInt64() + (long)y * target.Stride), target.Stride);
            }
            result.UnlockBits(target);
            return result;
        }

        /// <summary>
        /// Takes bit (7 - level) of each channel. For 0xFF80FF01 at level 0, red 0x80 gives 1,
        /// green 0xFF gives 1 and blue 0x01 gives 0, so the index is 6. Alpha is ignored.
        /// </summary>
        static int ChildIndex(int argb, int level)
        {
            int shift = 7 - level;
            int r = (argb >> (16 + shift)) & 1;
            int g = (argb >> (8 + shift)) & 1;
            int b = (argb >> shift) & 1;
            return (r << 2) | (g << 1) | b;
        }

        void AddColor(int argb)
        {
            Node node = _Root;
            for (int level = 0; ; level++)
            {
                // A colour stops at an existing leaf, which may be one made by Reduce, or at depth
                // _MaxColorBits, where the node becomes a leaf on first use.
                if (node.IsLeaf || level == _MaxColorBits)
                {
                    if (!node.IsLeaf)
                    {
                        node.IsLeaf = true;
                        _LeafCount++;
                    }
                    node.PixelCount++;
                    node.Red += (argb >> 16) & 0xff;
                    node.Green += (argb >> 8) & 0xff;
                    node.Blue += argb & 0xff;
                    return;
                }
                int index = ChildIndex(argb, level);
                if (node.Children[index] == null)
                {
                    node.Children[index] = new Node();
                    // Nodes at the last depth become leaves, so only shallower nodes are listed as
                    // reducible.
                    if (level + 1 < _MaxColorBits)
                        _Reducible[level + 1].Add(node.Children[index]);
                }
                node = node.Children[index];
            }
        }

        /// <summary>
        /// Merges the children of the deepest reducible node with the fewest pixels into it.
        /// </summary>
        void Reduce()
        {
            // Takes the deepest depth that has candidates and, within it, the last-listed node
            // regardless of pixel count. If every depth down to 1 is empty, the root is merged.
            int level = _Reducible.Length - 1;
            while (level > 0 && _Reducible[level].Count == 0)
                level--;
            List<Node> candidates = _Reducible[level];
            Node node = null;
            if (candidates.Count > 0)
            {
                node = candidates[candidates.Count - 1];
                candidates.RemoveAt(candidates.Count - 1);
            }
            else
            {
                node = _Root;
            }
            int merged = 0;
            for (int i = 0; i < 8; i++)
            {
                Node child = node.Children[i];
                if (child == null)
                    continue;
                MergeInto(node, child, ref merged);
                node.Children[i] = null;
            }
            node.IsLeaf = true;
            // Several leaves become one. With 257 leaves and a node holding 3, the count drops to
            // 255. A node with a single leaf leaves the count unchanged, so the caller loops
            // again.
            _LeafCount = _LeafCount - merged + 1;
        }

        /// <summary>
        /// Recurses through inner descendants, adding each leaf's sums to target and counting it.
        /// </summary>
        static void MergeInto(Node target, Node child, ref int mergedLeaves)
        {
            if (child.IsLeaf)
            {
                target.Red += child.Red;
                target.Green += child.Green;
                target.Blue += child.Blue;
                target.PixelCount += child.PixelCount;
                mergedLeaves++;
                return;
            }
            for (int i = 0; i < 8; i++)
            {
                if (child.Children[i] != null)
                    MergeInto(target, child.Children[i], ref mergedLeaves);
            }
        }

        /// <summary>
        /// Depth-first in child order, so palette indices follow that order. Max(1, ...) guards a
        /// leaf with no pixels against division by zero, and the entries are opaque.
        /// </summary>
        void BuildPalette(Node node, List<Color> palette)
        {
            if (node.IsLeaf)
            {
                node.PaletteIndex = palette.Count;
                int count = Math.Max(1, node.PixelCount);
                palette.Add(Color.FromArgb((int)(node.Red / count), (int)(node.Green / count), (int)(node.Blue / count)));
                return;
            }
            for (int i = 0; i < 8; i++)
            {
                if (node.Children[i] != null)
                    BuildPalette(node.Children[i], palette);
            }
        }

        int FindIndex(int argb)
        {
            Node node = _Root;
            for (int level = 0; !node.IsLeaf; level++)
            {
                Node next = node.Children[ChildIndex(argb, level)];
                if (next == null)
                {
                    // If the colour's branch is absent, the first existing child is followed
                    // instead.
                    for (int i = 0; i < 8 && next == null; i++)
                        next = node.Children[i];
                }
                node = next;
            }
            return node.PaletteIndex;
        }
    }
}
