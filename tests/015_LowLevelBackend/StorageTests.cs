/*
 * Tests the block cache and the collections kept in it, each on one CacheManager and a temporary
 * directory that xUnit creates afresh for every test and Dispose removes. Values are written at
 * byte offsets of a project, saved, reverted or left unsaved, and read back after closing and
 * reopening. One test builds a compressed project file by hand from the blocks GetCompressedBlock
 * returns and reopens it. The rest cover CachedBTree and CachedList: inserts, searches, iteration,
 * duplicate keys and the match types of an import.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.LowLevelBackend
{
    /// <summary>
    /// The block cache under the project file, and the B-tree kept in it, as Backend uses them.
    /// </summary>
    public class StorageTests : IDisposable
    {
        /// <summary>
        /// A random name gives each test instance a directory of its own.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "llb-" + Path.GetRandomFileName());
        private readonly CacheManager _cm = new CacheManager();

        public StorageTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            // The cache is disposed before its directory is deleted, so nothing it opened there is
            // still in use.
            _cm.Dispose();
            Directory.Delete(_dir, true);
        }

        [Fact]
        public unsafe void CacheManager_SavedBlocksSurviveReopen_UnsavedAreReverted()
        {
            string file = Path.Combine(_dir, "p.rgx");
            int id = _cm.CreateProject(file);
            // The 8-byte long starts 3 bytes before the end of block 0, so 3 of its bytes land in
            // block 0 and 5 in block 1.
            long across = _cm.BlockSize - 3; // a value that spans two blocks
            _cm.WriteInt(id, 0, 0x1234567);
            _cm.WriteLong(id, across, -5L);
            // The furthest write, 8 bytes at 3 * BlockSize, sets the file size checked after
            // reopening: 3 * BlockSize + 8.
            _cm.WriteDouble(id, 3 * _cm.BlockSize, 2.5);
            _cm.WriteDecimal(id, 100, 12.34m);
            byte[] data = { 1, 2, 3, 4, 5 };
            fixed (byte* d = data)
                _cm.WriteFrom(id, 200, d, data.Length);
            // Source 200..204 holds 1 2 3 4 5 and is copied whole to 202..206 before being
            // overwritten, while 200 and 201 keep 1 2.
            _cm.BlockCopy(id, 200, id, 202, 5, true); // overlapping: 1 2 1 2 3 4 5
            _cm.Save(id, 0, _cm.GetProjectFileSize(id));
            _cm.WriteInt(id, 0, 99);
            // Revert puts back the saved 0x1234567 over the unsaved 99.
            _cm.Revert(id, 0, 4);
            Assert.Equal(0x1234567, _cm.ReadInt(id, 0));
            // Byte 210 lies past the copied bytes (200..206), so after reopening it reads back as
            // the 0 that was saved.
            _cm.WriteByte(id, 210, 7); // never saved
            _cm.CloseProject(id);

            id = _cm.OpenProject(file, false, ProjectCompressionMode.None);
            Assert.Equal(3 * _cm.BlockSize + 8, _cm.GetProjectFileSize(id));
            Assert.Equal(0x1234567, _cm.ReadInt(id, 0));
            Assert.Equal(-5L, _cm.ReadLong(id, across));
            Assert.Equal(2.5, _cm.ReadDouble(id, 3 * _cm.BlockSize));
            Assert.Equal(12.34m, _cm.ReadDecimal(id, 100));
            byte[] back = new byte[7];
            fixed (byte* b = back)
                _cm.ReadTo(id, 200, b, back.Length);
            Assert.Equal(new byte[] { 1, 2, 1, 2, 3, 4, 5 }, back);
            Assert.Equal(0, _cm.ReadByte(id, 210));
        }

        [Fact]
        public void CacheManager_ProjectOpenForWritingIsLockedForOthers()
        {
            string file = Path.Combine(_dir, "l.rgx");
            int id = _cm.CreateProject(file);
            // A project created for writing leaves a .lck file beside it; a second writer is
            // refused, while an open with true succeeds.
            Assert.True(File.Exists(file + ".lck"));
            Assert.Throws<SymeLor.GeoMarketing.Shared.ProjectFileException>(() => _cm.OpenProject(file, false, ProjectCompressionMode.None));
            _cm.CloseProject(_cm.OpenProject(file, true, ProjectCompressionMode.None)); // readers may
            _cm.CloseProject(id);
            // Closing the writer removes the lock file, and writing opens succeed again.
            Assert.False(File.Exists(file + ".lck"));
            _cm.CloseProject(_cm.OpenProject(file, false, ProjectCompressionMode.None));
        }

        [Fact]
        public void CacheManager_TempProjectKeepsDataWhenUncached()
        {
            int id = _cm.CreateTempProject();
            _cm.WriteLong(id, 5 * _cm.BlockSize, 42L);
            // With the dirty marks cleared and every block dropped from the cache, the long must
            // still come back, so a temporary project keeps uncached data without Save.
            _cm.ClearDirty(id, 0, _cm.GetProjectFileSize(id));
            _cm.UncacheAllBlocks();
            Assert.Equal(42L, _cm.ReadLong(id, 5 * _cm.BlockSize));
            _cm.CloseProject(id);
        }

        [Theory]
        [InlineData(ProjectCompressionMode.Zlib)]
        [InlineData(ProjectCompressionMode.Lzma)]
        public unsafe void CacheManager_OpensCompressedProject_SavedChangesBecomeShadowBlocks(ProjectCompressionMode mode)
        {
            int id = _cm.CreateTempProject();
            // Three blocks, the last holding only 100 bytes; every 4-byte offset i gets the value
            // i * 7.
            int size = 2 * _cm.BlockSize + 100; // the last block is partial
            for (int i = 0; i < size; i += 4)
                _cm.WriteInt(id, i, i * 7);
            // the container Project.CompressTo writes: magic, raw size, (offset, length) per block, blocks
            string file = Path.Combine(_dir, "c.rgx");
            using (BinaryWriter w = new BinaryWriter(File.Create(file)))
            {
                // Header of 12 bytes: a 4-byte magic, written as 0 here, and the 8-byte raw size.
                w.Write(0u);
                w.Write((long)size);
                // Block data starts after the header and three 12-byte table entries (long offset,
                // int length): 12 + 36 = 48.
                long data = 12 + 12 * 3;
                byte[] block = new byte[2 * _cm.BlockSize];
                for (int i = 0; i < 3; i++)
                {
                    int length;
                    fixed (byte* b = block)
                        length = _cm.GetCompressedBlock(id, i, b, block.Length, mode);
                    // Entry i sits at 12 + 12 * i (block 1 at 24); the writer jumps there for
                    // offset and length, then back to the data end for the compressed bytes.
                    w.BaseStream.Position = 12 + 12 * i;
                    w.Write(data);
                    w.Write(length);
                    w.BaseStream.Position = data;
                    w.Write(block, 0, length);
                    data += length;
                }
            }
            _cm.CloseProject(id);

            id = _cm.OpenProject(file, true, mode);
            Assert.True(_cm.IsCompressed(id));
            Assert.Equal(size, _cm.GetProjectFileSize(id));
            // The first int of the partial third block, offset 2 * BlockSize, holds 2 * BlockSize
            // * 7.
            Assert.Equal(2 * _cm.BlockSize * 7, _cm.ReadInt(id, 2 * _cm.BlockSize));
            Assert.Equal((size - 4) * 7, _cm.ReadInt(id, size - 4));
            // Changing block 1, saving and dropping the cache must read back -1, and block 1 is
            // then the only shadow block listed.
            _cm.WriteInt(id, _cm.BlockSize + 8, -1);
            _cm.Save(id, 0, size);
            _cm.UncacheAllBlocks();
            Assert.Equal(-1, _cm.ReadInt(id, _cm.BlockSize + 8));
            Assert.Equal(new List<int> { 1 }, _cm.GetShadowBlocks(id));
        }

        [Fact]
        public void CachedBTree_InsertsFindsIteratesReplacesAndSurvivesReopen()
        {
            string file = Path.Combine(_dir, "t.sni");
            // false makes a unique tree, so inserting an existing key replaces its value.
            using (CachedBTree<long, int> tree = new CachedBTree<long, int>(_cm, false))
            {
                // Seed 1 makes the scrambled insert order the same on every run; the keys are 0,
                // 3, ..., 14997.
                Random random = new Random(1);
                List<long> keys = new List<long>();
                for (int i = 0; i < 5000; i++)
                    keys.Add(i * 3L);
                keys.Sort((a, b) => random.Next(3) - 1);
                foreach (long k in keys)
                    tree.Insert(k, (int)(k + 1));
                tree.Insert(9L, -1); // unique tree: replaces
                tree.Replace(12L, -2);

                // Keys 9 and 12 already existed, so the count stays at 5000.
                Assert.Equal(5000, tree.Count);
                bool found;
                Assert.Equal(-1, tree.Search(9L, out found));
                Assert.True(found);
                tree.Search(10L, out found);
                Assert.False(found);
                // Keys are multiples of 3, so 10 is absent and PositionOrNext lands on the next
                // key, 12.
                Assert.Equal(12L, tree.Get(tree.PositionOrNext(10L)).Key);

                long previous = -1, n = 0;
                tree.ForEach((long k, int v) => { Assert.True(k > previous); previous = k; n++; });
                Assert.Equal(5000, n);
                n = 0;
                // Walking back from the last key with Previous until the position's first entry is
                // negative visits all 5000 keys.
                for (var pos = tree.PositionOrNext(14997L); pos[0] >= 0; pos = tree.Previous(pos))
                    n++;
                Assert.Equal(5000, n);

                // The metadata bytes and the tree go into the file together, and the reopened tree
                // reads both back.
                tree.AdditionalMetadata = BitConverter.GetBytes(-4);
                tree.CompressTo(file);
            }
            using (CachedBTree<long, int> tree = new CachedBTree<long, int>(_cm, file))
            {
                Assert.Equal(-4, BitConverter.ToInt32(tree.AdditionalMetadata, 0));
                Assert.Equal(5000, tree.Count);
                bool found;
                Assert.Equal(-2, tree.Search(12L, out found));
                // Values are key + 1, so key 3000 gives 3001.
                Assert.Equal(3001, tree.Search(3000L, out found));
                Assert.Equal(0L, tree.Get(tree.First()).Key);
            }
        }

        [Fact]
        public void CachedList_SortsInsertsAndRemovesInTheCache()
        {
            using (CachedList<int> list = new CachedList<int>(_cm, null))
            {
                Random random = new Random(2);
                for (int i = 0; i < 2000; i++)
                    list.Add(random.Next(500));
                list.Sort();
                for (int i = 1; i < list.Count; i++)
                    Assert.True(list[i - 1] <= list[i]);
                list.Insert(0, -7);
                // RemoveAt(1) drops the element that was first before -7 went in, bringing the
                // count back to 2000.
                list.RemoveAt(1);
                Assert.Equal(2000, list.Count);
                Assert.Equal(-7, list[0]);
                int n = 0;
                foreach (int v in list)
                    n++;
                Assert.Equal(2000, n);
            }
        }

        [Fact]
        public void CachedBTree_WithDuplicatesKeepsEveryValueOfAKey()
        {
            using (CachedBTree<int, int> tree = new CachedBTree<int, int>(_cm, true))
            {
                // 3000 = 7 * 428 + 4, so keys 0 to 3 get 429 values each and keys 4 to 6 get 428.
                for (int i = 0; i < 3000; i++)
                    tree.Insert(i % 7, i);
                Assert.Equal(3000, tree.Count);
                List<int> all = tree.SearchAll(3);
                Assert.Equal(429, all.Count);
                Assert.All(all, v => Assert.Equal(3, v % 7));
                int viaIterator = 0;
                using (BTreeIterator<int, int> it = tree.FindAll(6))
                    while (it.FindNext())
                        viaIterator++;
                Assert.Equal(428, viaIterator);
                Assert.Empty(tree.SearchAll(7));
                List<int> range = new List<int>();
                tree.CollectValues(2, 3, range);
                // 858 = 429 + 429: the range 2..3 takes the values of both end keys.
                Assert.Equal(858, range.Count);
            }
        }

        [Fact]
        public void CachedBTree_MatchIndexFindsExactKeyElseTheNeighbourTheMatchTypeChooses()
        {
            // The text index of an import (J8): keys compare ignoring case; a key that is not there
            // takes the next or previous key, flagged as not exact.
            using (CachedBTree<double, int> text = new CachedBTree<double, int>(_cm, true, 6))
            {
                // Keys K00000 to K03998 in steps of 2, with value i; the key ~9 is then filed
                // under the same key in lower case.
                for (int i = 0; i < 2000; i++)
                    text.Insert("K" + (i * 2).ToString("D5"), i);
                text.Insert("k00010", ~9);
                bool found;
                // Comparing without case, k00010 finds K00010, value 5, ahead of the ~9 added
                // later.
                Assert.Equal(5, text.Search("k00010", ImportMatchType.Exact, out found));
                Assert.True(found);
                Assert.Equal(new[] { 5, ~9 }, text.SearchAll("K00010", ImportMatchType.Exact).Select(kvp => kvp.Key));
                // The bool of each pair is true only where a neighbour stood in for the key;
                // K00010 exists, so it is false.
                Assert.False(text.SearchAll("K00010", ImportMatchType.ChooseNext).First().Value);
                text.Search("K00011", out found);
                Assert.False(found);
                // K00011 is absent: ChooseNext takes K00012 (value 6), and ChoosePrev takes both
                // values of K00010.
                Assert.Equal(new KeyValuePair<int, bool>(6, true), text.SearchAll("K00011", ImportMatchType.ChooseNext).Single());
                Assert.Equal(new[] { 5, ~9 }, text.SearchAll("K00011", ImportMatchType.ChoosePrev).Select(kvp => kvp.Key));
                Assert.Empty(text.SearchAll("K99999", ImportMatchType.ChooseNext));
                // This tree rejects ChooseNearest with an ArgumentException.
                Assert.Throws<ArgumentException>(() => text.Search("K00011", ImportMatchType.ChooseNearest, out found));
            }
            // The numeric index: the nearest key, the previous one only when it is strictly closer.
            using (CachedBTree<double, int> numbers = new CachedBTree<double, int>(_cm, true))
            {
                numbers.Insert(4, 40);
                numbers.Insert(6, 60);
                numbers.Insert(10, 100);
                // The previous key wins only when strictly closer: for 5, 4 and 6 are both 1 away,
                // so 6 is taken.
                numbers.PreviousKeyIsCloser = (key, previous, next) => Math.Abs(key - previous) < Math.Abs(next - key);
                bool found;
                Assert.Equal(60, numbers.Search(5, ImportMatchType.ChooseNearest, out found));
                // For 7.5 the previous key 6 is 1.5 away and the next key 10 is 2.5, so 60 is
                // returned.
                Assert.Equal(60, numbers.Search(7.5, ImportMatchType.ChooseNearest, out found));
                // 3 has no previous key and 11 has no next, so the one neighbour there is taken.
                Assert.Equal(40, numbers.Search(3, ImportMatchType.ChooseNearest, out found));
                Assert.Equal(100, numbers.Search(11, ImportMatchType.ChooseNearest, out found));
                // ChoosePrev for 3 finds no key below it and reports not found.
                numbers.Search(3, ImportMatchType.ChoosePrev, out found);
                Assert.False(found);
            }
        }
    }
}
