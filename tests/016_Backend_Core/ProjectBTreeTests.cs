/*
 * Tests ProjectBTree through KeyTree, a small subclass that stores int keys padded to a chosen key
 * size with no values. Each test gets a new backend, a project "a.rgx" and a point layer "Keys" in
 * its own temporary folder. The layer is passed to every tree as its owner. The tests fill trees
 * through Add, shrink them through Delete, and check the result with Count or with the in-order
 * walk in Keys. With several key sizes, one tree fills a single page and the others split into
 * many pages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SymeLor.GeoMarketing.Backend;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.BackendCore
{
    /// <summary>
    /// Shares the "Backend" xUnit collection with ProjectStorageTests, so xUnit never runs tests of
    /// the two classes in parallel.
    /// </summary>
    [Collection("Backend")]
    public class ProjectBTreeTests : IDisposable
    {
        /// <summary>
        /// A GUID gives each test instance its own folder. Since xUnit builds a new instance for
        /// every test, no two tests share a project file.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "bt016-" + Guid.NewGuid().ToString("N"));
        readonly IBackend _backend;
        readonly IProject _project;
        readonly ILayer _layer;

        public ProjectBTreeTests()
        {
            Directory.CreateDirectory(_dir);
            _backend = new SymeLor.GeoMarketing.Backend.Backend(Path.Combine(_dir, "templates"),
                new MarshalToMainThreadDelegate((method, parameters) => method.DynamicInvoke(parameters)), true);
            _project = _backend.CreateProject(Path.Combine(_dir, "a.rgx"));
            // The "Keys" layer exists only to be handed to KeyTree as its owner.
            _layer = _project.CreateLayer("Keys", LayerType.Point, _project.GetProjectFolderTree(ProjectResourceType.Layer).Folder);
        }

        public void Dispose()
        {
            _project.Close();
            _backend.Dispose();
            // An IOException from a file that is still held is swallowed, so cleanup never fails a
            // test that passed.
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        // A key-only tree (value size 0, as the column lookup index) whose keys start with an int.
        unsafe class KeyTree : ProjectBTree
        {
            readonly bool _grows;

            public KeyTree(ProjectMember owner, int keySize, bool grows) : base(owner, owner, -1, keySize, 0, 1)
            {
                _grows = grows;
            }

            /// <summary>
            /// With false, the tree cannot reallocate, so it has to make do with the single block
            /// the test allocates.
            /// </summary>
            protected override bool ReallocationAllowed { get { return _grows; } }

            protected override int CompareKeys(void* a, void* b)
            {
                // Only the first four bytes are compared, as a signed int. The rest of a 40 or 250
                // byte key never affects the order.
                return (*(int*)a).CompareTo(*(int*)b);
            }

            public void Add(int key)
            {
                // The buffer is as long as a whole key, because Insert takes _keySize bytes from
                // it; only its first int is set.
                byte* k = stackalloc byte[_keySize];
                *(int*)k = key;
                // The value pointers are null because the tree stores no value bytes.
                Insert(k, null, null);
            }

            public bool Delete(int key)
            {
                byte* k = stackalloc byte[_keySize];
                *(int*)k = key;
                // Returns what Remove reports; the tests assert true only for keys they know are
                // in the tree.
                return Remove(k, null);
            }

            public List<int> Keys()
            {
                List<int> keys = new List<int>();
                byte* k = stackalloc byte[_keySize];
                // First, Next and IsValid walk the entries in key order, so the list comes out
                // sorted.
                for (TreeEntryID pos = First(); IsValid(pos); pos = Next(pos))
                {
                    // Copies the stored key into k; null skips the value, which has no bytes.
                    GetValue(pos, k, null);
                    keys.Add(*(int*)k);
                }
                return keys;
            }
        }

        // A tree of one page (4 byte keys fill it exactly): removing from the full page reads
        // nothing past it, and the emptied tree counts 0.
        [Fact]
        public void FullOnlyPageTakesRemovalsAndTheEmptiedTreeCountsZero()
        {
            _backend.AccessCheckStrategy = AccessCheckStrategy.Complete;
            KeyTree tree = new KeyTree((ProjectMember)_layer, 4, false);
            // The one block has to exist before the first Add, since this tree may not grow.
            tree.AllocateBlock(1);
            // (4096 - 16) / 4 = 1020 keys, the count the test uses to fill the single page
            // exactly.
            int full = (4096 - 16) / 4;
            for (int i = 0; i < full; i++)
                tree.Add(i);

            // Removing 7 from the full page should leave 1020 - 1 = 1019 keys.
            Assert.True(tree.Delete(7));
            Assert.Equal(full - 1, tree.Count());
            for (int i = 0; i < full; i++)
                tree.Delete(i);
            Assert.Equal(0, tree.Count());
        }

        // 40 byte keys: a leaf takes 102 keys, an inner page 92 entries. Adding and removing
        // many keys keeps exactly the keys that are left, in order.
        [Fact]
        public void ManyAddsAndRemovesKeepTheRemainingKeysInOrder()
        {
            KeyTree tree = new KeyTree((ProjectMember)_layer, 40, true);
            tree.AllocateBlock(1);
            SortedSet<int> expected = new SortedSet<int>();
            // A fixed seed makes the keys, and so the page splits, the same on every run.
            Random random = new Random(174);
            for (int i = 0; i < 12000; i++)
            {
                int key = random.Next(100000);
                // SortedSet.Add returns false for a repeated number, so the tree is never given
                // the same key twice.
                if (expected.Add(key))
                    tree.Add(key);
            }
            Assert.Equal(expected, tree.Keys());

            // The loop walks a copy of the set, because it removes from the set itself.
            foreach (int key in new List<int>(expected))
                if (random.Next(10) < 9)
                {
                    Assert.True(tree.Delete(key));
                    expected.Remove(key);
                }
            Assert.Equal(expected, tree.Keys());
        }

        // 250 byte keys: 16 keys a leaf, 16 entries an inner page, so inner pages split and
        // balance often and the entry of the split child falls on each boundary.
        [Fact]
        public void AddsInRandomOrderIntoSmallPagesKeepAllKeysInOrder()
        {
            KeyTree tree = new KeyTree((ProjectMember)_layer, 250, true);
            tree.AllocateBlock(1);
            SortedSet<int> expected = new SortedSet<int>();
            // Same seed as the 40 byte test, but with 250 byte keys the same keys spread over far
            // more pages.
            Random random = new Random(174);
            for (int i = 0; i < 4000; i++)
            {
                int key = random.Next(100000);
                if (expected.Add(key))
                    tree.Add(key);
            }
            Assert.Equal(expected, tree.Keys());
        }
    }
}
