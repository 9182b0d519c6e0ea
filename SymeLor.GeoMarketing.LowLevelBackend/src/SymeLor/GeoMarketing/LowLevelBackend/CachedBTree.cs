/*
 * Stores sorted fixed-size key/value entries in a disk-backed B+ tree whose nodes are fixed-size
 * byte blocks, read from and written to a cache-manager project by node index. Lookups descend
 * from the root through inner nodes to a leaf and return a (node, slot) address. The walking
 * methods then step along the leaves' next and previous links, and Get reads the entry at an
 * address. Insert recurses down the same way, splits full leaves and inner nodes on the way back
 * up, and adds a new root when the old one splits. An insert shifts slots within a leaf and a
 * split moves entries to a new node, so an address taken before an insert can point at another
 * entry afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.LowLevelBackend
{
    /// <summary> Called once per entry, in key order, by CachedBTree.ForEach. </summary>
    public delegate void BTreeIteratorCallback<K, V>(K key, V value);

    /// <summary>
    /// Walks a run of B-tree entries: FindNext moves to the next one and tells whether there is
    /// one; Current is that entry.
    /// </summary>
    public class BTreeIterator<K, V> : IDisposable
    {
        private IEnumerator<KeyValuePair<K, V>> _entries;

        public BTreeIterator(IEnumerator<KeyValuePair<K, V>> entries)
        {
            _entries = entries;
        }

        public KeyValuePair<K, V> Current
        {
            get { return _entries.Current; }
        }

        /// <summary>
        /// The bool crosses interop boundaries as a single byte.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool FindNext()
        {
            // The first call runs the wrapped enumeration's search; Current is only meaningful
            // after a call that returned true.
            return _entries.MoveNext();
        }

        public void Dispose()
        {
            _entries.Dispose();
        }
    }

    /// <summary>
    /// A B+ tree of fixed-size keys and values kept in a temporary project of the cache manager,
    /// so it can hold more than fits in memory. Entries are kept in key order in linked leaves;
    /// an entry's address is (leaf node, slot), and a negative node marks the end. With
    /// allowDuplicates a key may be inserted many times, otherwise Insert replaces its value.
    /// Node 0 holds the tree header, so CompressTo can write the whole store as a compressed
    /// project file that the filename constructor opens again.
    /// The constructor with maxStringLength makes a string-keyed tree (the matching index of an
    /// import): its keys are texts, compared like the text index of a column (invariant culture,
    /// ignoring case), and stored with up to maxStringLength characters.
    /// </summary>
    public sealed unsafe class CachedBTree<K, V> : IDisposable where K : struct where V : struct
    {
        /// <summary>
        /// Written at offset 0 of node 0 by WriteHeader and checked by the filename constructor to
        /// recognise a tree project.
        /// </summary>
        private const uint TreeMagic = 0x45455254;
        /// <summary>
        /// Leads the file CompressTo writes, before the raw project size.
        /// </summary>
        private const uint CompressedMagic = 442124114;
        /// <summary>
        /// Bytes at the start of each node: entry count at 0, leaf flag at 4, next-leaf link at 8,
        /// previous-leaf link at 12; keys follow from here.
        /// </summary>
        private const int HeaderSize = 16;
        /// <summary>
        /// Offset in the header block where the AdditionalMetadata bytes start, after the fixed
        /// fields.
        /// </summary>
        private const int MetadataOffset = 40;
        /// <summary>
        /// Lowest stored character count for string keys; smaller requests are raised to it.
        /// </summary>
        private const int MinStringLength = 32;

        private CacheManager _cacheManager;
        private int _projectID;
        private bool _allowDuplicates;
        /// <summary>
        /// A whole number of cache blocks; node i lives at byte offset i * _nodeSize of the
        /// project.
        /// </summary>
        private int _nodeSize;
        /// <summary>
        /// sizeof(K), or for text keys 4 bytes of length plus 2 bytes per stored character.
        /// </summary>
        private int _keySize;
        private int _valueSize;
        /// <summary>
        /// The most entries of each kind that fit after the node header: leaves store key plus
        /// value, inner nodes key plus a 4-byte child index.
        /// </summary>
        private int _leafCapacity;
        private int _innerCapacity;
        /// <summary>
        /// Node 0 is reserved for the header, so a link or split result of 0 means none.
        /// </summary>
        private int _root;
        private int _nodeCount;
        /// <summary>
        /// Number of entries inserted, counting duplicates; replacing a value leaves it unchanged.
        /// </summary>
        private long _count;
        private byte[] _additionalMetadata = new byte[0];
        private IComparer<K> _comparer = Comparer<K>.Default;
        /// <summary>
        /// -1 for a K-keyed tree; otherwise the number of characters stored per key, which selects
        /// the text paths in the key helpers.
        /// </summary>
        private int _maxStringLength = -1;
        private Func<K, K, K, bool> _previousKeyIsCloser;

        /// <summary>
        /// A key to look for or to insert: a K, or in a string-keyed tree its text, cut to the
        /// stored length, and its full length.
        /// </summary>
        private struct Probe
        {
            /// <summary>
            /// Used only in a K-keyed tree; Text and Length only in a string-keyed one.
            /// </summary>
            public K Key;
            public string Text;
            /// <summary>
            /// The full text length, which can exceed Text's length when the text was cut.
            /// </summary>
            public int Length;
        }

        public CachedBTree(CacheManager cm)
            : this(cm, false)
        {
        }

        public CachedBTree(CacheManager cm, [MarshalAs(UnmanagedType.U1)] bool allowDuplicates)
            : this(cm, allowDuplicates, -1)
        {
        }

        /// <summary>
        /// A string-keyed tree when maxStringLength is not negative; a text column's own length,
        /// or none for columns of other types, keeps at least MinStringLength characters.
        /// </summary>
        public CachedBTree(CacheManager cm, [MarshalAs(UnmanagedType.U1)] bool allowDuplicates, int maxStringLength)
        {
            _cacheManager = cm;
            _allowDuplicates = allowDuplicates;
            // Example: 10 becomes 32, 100 stays 100, and -5 becomes -1, giving a tree without
            // string keys.
            _maxStringLength = maxStringLength < 0 ? -1 : Math.Max(maxStringLength, MinStringLength);
            // Sizes must be set before any node is created, since NewNode allocates _nodeSize
            // bytes.
            SetSizes();
            _projectID = cm.CreateTempProject();
            cm.SetLogName(_projectID, "Temp B-tree");
            // Starting the count at 1 keeps node 0 free for the header, so the first root is node
            // 1.
            _nodeCount = 1;
            _root = NewNode(true);
        }

        /// <summary> Opens a tree written by CompressTo. </summary>
        public CachedBTree(CacheManager cm, string filename)
        {
            _cacheManager = cm;
            // Opened with Deflate, the mode CompressTo uses for each block.
            _projectID = cm.OpenProject(filename, true, ProjectCompressionMode.Deflate);
            // The header occupies the first BlockSize bytes of node 0, the amount WriteHeader
            // writes.
            byte[] header = new byte[cm.BlockSize];
            fixed (byte* h = header)
            {
                cm.ReadTo(_projectID, 0, h, header.Length);
                // A file whose magic, or whose stored key and value sizes, disagree with this K
                // and V is rejected, and its project is closed before throwing.
                if (*(uint*)h != TreeMagic || *(int*)(h + 24) != sizeof(K) || *(int*)(h + 28) != sizeof(V))
                {
                    cm.CloseProject(_projectID);
                    throw new InvalidDataException(filename);
                }
                // _maxStringLength stays -1 here because the header does not record it, so the
                // reopened tree uses K keys of sizeof(K).
                SetSizes();
                // Offsets mirror WriteHeader: root at 4, node count at 8, entry count as a long at
                // 12, duplicate flag at 20, metadata length at 32.
                _root = *(int*)(h + 4);
                _nodeCount = *(int*)(h + 8);
                _count = *(long*)(h + 12);
                _allowDuplicates = *(int*)(h + 20) != 0;
                _additionalMetadata = new byte[*(int*)(h + 32)];
                Marshal.Copy((IntPtr)(h + MetadataOffset), _additionalMetadata, 0, _additionalMetadata.Length);
            }
        }

        public int Count
        {
            get { return (int)_count; }
        }

        /// <summary> The number of different keys. </summary>
        public int UniqueCount
        {
            get
            {
                // Walks every entry in key order and counts a key each time it differs from the
                // last counted one. CompareAt compares text keys the same way inserts do, so in a
                // string tree the keys a, a, b, B, c count as 3. Each step rereads nodes, so the
                // cost grows with Count.
                int unique = 0;
                Probe last = default(Probe);
                for (PairOf<int> pos = First(); pos[0] >= 0; pos = Next(pos))
                    if (unique == 0 || CompareAt(pos, last) != 0)
                    {
                        unique++;
                        last = ProbeAt(pos);
                    }
                return unique;
            }
        }

        /// <summary>
        /// Decides ChooseNearest between the keys before and after a key that is not in the tree:
        /// called with (key, previous key, next key), true picks the previous one. Without it the
        /// next key is taken.
        /// </summary>
        public Func<K, K, K, bool> PreviousKeyIsCloser
        {
            get { return _previousKeyIsCloser; }
            set { _previousKeyIsCloser = value; }
        }

        /// <summary> Bytes stored with the tree by CompressTo. </summary>
        public byte[] AdditionalMetadata
        {
            get { return _additionalMetadata; }
            set { _additionalMetadata = value ?? new byte[0]; }
        }

        #region search
        [return: MarshalAs(UnmanagedType.U1)]
        public bool ContainsKey(K key)
        {
            bool found;
            Search(key, out found);
            return found;
        }

        public V Search(K key, [MarshalAs(UnmanagedType.U1)] out bool found)
        {
            return Search(KeyProbe(key), ImportMatchType.Exact, out found);
        }

        public V Search(string key, [MarshalAs(UnmanagedType.U1)] out bool found)
        {
            return Search(TextProbe(key), ImportMatchType.Exact, out found);
        }

        /// <summary>
        /// The value of the first entry with key; without one, matchType chooses the entry: the
        /// next greater key, the previous smaller key, or the nearer of both (not for texts).
        /// </summary>
        public V Search(K key, ImportMatchType matchType, [MarshalAs(UnmanagedType.U1)] out bool found)
        {
            return Search(KeyProbe(key), matchType, out found);
        }

        public V Search(string key, ImportMatchType matchType, [MarshalAs(UnmanagedType.U1)] out bool found)
        {
            return Search(TextProbe(key), matchType, out found);
        }

        private V Search(Probe key, ImportMatchType matchType, out bool found)
        {
            bool exact;
            PairOf<int> pos = Match(key, matchType, out exact);
            // Match returns (-1, -1) when nothing qualifies, so the node part tells whether an
            // entry was chosen.
            found = pos[0] >= 0;
            return found ? Get(pos).Value : default(V);
        }

        public List<V> SearchAll(K key)
        {
            List<V> result = new List<V>();
            // The bool of each pair is dropped; with Exact every returned entry carries the
            // looked-for key.
            foreach (KeyValuePair<V, bool> kvp in SearchAll(KeyProbe(key), ImportMatchType.Exact))
                result.Add(kvp.Key);
            return result;
        }

        /// <summary>
        /// The values of all entries of the key that matchType chooses (see Search), each with
        /// true when that key is not the one looked for.
        /// </summary>
        public IEnumerable<KeyValuePair<V, bool>> SearchAll(K key, ImportMatchType matchType)
        {
            return SearchAll(KeyProbe(key), matchType);
        }

        public IEnumerable<KeyValuePair<V, bool>> SearchAll(string key, ImportMatchType matchType)
        {
            return SearchAll(TextProbe(key), matchType);
        }

        private List<KeyValuePair<V, bool>> SearchAll(Probe key, ImportMatchType matchType)
        {
            List<KeyValuePair<V, bool>> result = new List<KeyValuePair<V, bool>>();
            bool exact;
            PairOf<int> pos = Match(key, matchType, out exact);
            if (pos[0] < 0)
                return result;
            // The chosen entry's key, not the probe, bounds the run, since for ChooseNext or
            // ChoosePrev the two differ.
            Probe found = ProbeAt(pos);
            // Entries of one key are adjacent in key order, so the run ends at the first different
            // key or at the end. Example: in a duplicate tree holding 5, 7, 7, 9, a ChooseNext
            // search for 6 lands on the first 7 and returns both of its values, each marked true.
            for (; pos[0] >= 0 && CompareAt(pos, found) == 0; pos = Next(pos))
                result.Add(new KeyValuePair<V, bool>(Get(pos).Value, !exact));
            return result;
        }

        /// <summary> The first entry of the key chosen by matchType for key, or (-1, -1). </summary>
        private PairOf<int> Match(Probe key, ImportMatchType matchType, out bool exact)
        {
            // next is the first entry not less than key; it is also the answer for ChooseNext.
            PairOf<int> next = PositionOrNext(key);
            exact = next[0] >= 0 && CompareAt(next, key) == 0;
            // An exact hit wins for every match type; Exact without a hit returns End.
            if (exact || matchType == ImportMatchType.Exact)
                return exact ? next : End;
            if (matchType == ImportMatchType.ChooseNext)
                return next;
            // With no next entry the key lies past the end, so the previous candidate is the
            // tree's last entry.
            PairOf<int> previous = next[0] >= 0 ? Previous(next) : Last();
            // Previous lands on the last duplicate of its key; searching for that key again moves
            // to the first one, so SearchAll sees the whole run.
            if (previous[0] >= 0)
                previous = PositionOrNext(ProbeAt(previous));
            if (matchType == ImportMatchType.ChoosePrev)
                return previous;
            // Choosing the nearest key needs the K values passed to PreviousKeyIsCloser, which
            // text keys do not carry.
            if (_maxStringLength >= 0)
                throw new ArgumentException("Err_CantFindNearestOnStringColumn");
            // With only one neighbour present that one is taken; with neither, both are End.
            if (previous[0] < 0 || next[0] < 0)
                return previous[0] < 0 ? next : previous;
            // Example: looking for 6 between 5 and 9, a delegate that compares distances picks 5;
            // without a delegate, 9 is returned.
            bool previousIsCloser = _previousKeyIsCloser != null && _previousKeyIsCloser(key.Key, Get(previous).Key, Get(next).Key);
            return previousIsCloser ? previous : next;
        }

        /// <summary> Address of the first entry with key, or (-1, -1) when there is none. </summary>
        public PairOf<int> Position(K key)
        {
            bool exact;
            return Match(KeyProbe(key), ImportMatchType.Exact, out exact);
        }

        /// <summary> Adds the keys from first to last (both included), in order. </summary>
        public void CollectKeys(K first, K last, List<K> keys)
        {
            // Starts at the first key not less than first and stops at the first key greater than
            // last, adding each duplicate. When first is greater than last nothing is added.
            // KeyProbe makes this throw on a string-keyed tree.
            for (PairOf<int> pos = PositionOrNext(first); pos[0] >= 0; pos = Next(pos))
            {
                KeyValuePair<K, V> kvp = Get(pos);
                if (_comparer.Compare(kvp.Key, last) > 0)
                    break;
                keys.Add(kvp.Key);
            }
        }

        /// <summary> Adds the values of the keys from first to last (both included), in key order. </summary>
        public void CollectValues(K first, K last, List<V> values)
        {
            for (PairOf<int> pos = PositionOrNext(first); pos[0] >= 0; pos = Next(pos))
            {
                KeyValuePair<K, V> kvp = Get(pos);
                if (_comparer.Compare(kvp.Key, last) > 0)
                    break;
                values.Add(kvp.Value);
            }
        }

        public BTreeIterator<K, V> FindAll(K key)
        {
            // Enumerate is an iterator method, so the search, and any KeyProbe exception, happens
            // at the first FindNext, not here.
            return new BTreeIterator<K, V>(Enumerate(key).GetEnumerator());
        }

        private IEnumerable<KeyValuePair<K, V>> Enumerate(K key)
        {
            for (PairOf<int> pos = PositionOrNext(key); pos[0] >= 0; pos = Next(pos))
            {
                KeyValuePair<K, V> kvp = Get(pos);
                // Stops at the first entry with another key; the K comparer is used directly, so
                // only K-keyed trees get this far.
                if (_comparer.Compare(kvp.Key, key) != 0)
                    yield break;
                yield return kvp;
            }
        }

        /// <summary> Address of the first entry whose key is not less than key. </summary>
        public PairOf<int> PositionOrNext(K key)
        {
            return PositionOrNext(KeyProbe(key));
        }

        private PairOf<int> PositionOrNext(Probe key)
        {
            // One buffer is reused for every node on the path from root to leaf.
            byte[] node = new byte[_nodeSize];
            int index = _root;
            ReadNode(index, node);
            while (!IsLeaf(node))
            {
                int child = 0;
                // Inner slot 0 has no key. The loop picks the last child whose lower bound is
                // strictly less than key, else child 0. A key equal to a bound therefore goes into
                // the left child, where earlier duplicates of it may still sit.
                for (int i = EntryCount(node) - 1; i >= 1; i--)
                    if (CompareAt(node, i, key) < 0)
                    {
                        child = i;
                        break;
                    }
                index = ChildAt(node, child);
                ReadNode(index, node);
            }
            int slot = 0;
            // Linear scan to the first slot whose key is not less than key.
            while (slot < EntryCount(node) && CompareAt(node, slot, key) < 0)
                slot++;
            if (slot < EntryCount(node))
                return new PairOf<int>(index, slot);
            // Every key in this leaf is smaller, so the answer is the first entry of a following
            // non-empty leaf, or End. Example: looking for 8 in a leaf holding 3, 5, 7 returns
            // slot 0 of the next leaf.
            return Following(node);
        }
        #endregion

        #region walking
        public PairOf<int> First()
        {
            byte[] node = new byte[_nodeSize];
            int index = _root;
            ReadNode(index, node);
            while (!IsLeaf(node))
            {
                // The leftmost child at each level leads to the smallest key.
                index = ChildAt(node, 0);
                ReadNode(index, node);
            }
            // An empty leftmost leaf, as in an empty tree, gives End.
            return EntryCount(node) > 0 ? new PairOf<int>(index, 0) : End;
        }

        public PairOf<int> Last()
        {
            byte[] node = new byte[_nodeSize];
            int index = _root;
            ReadNode(index, node);
            while (!IsLeaf(node))
            {
                // The rightmost child is at EntryCount - 1, since an inner node's count includes
                // child 0.
                index = ChildAt(node, EntryCount(node) - 1);
                ReadNode(index, node);
            }
            return EntryCount(node) > 0 ? new PairOf<int>(index, EntryCount(node) - 1) : End;
        }

        public PairOf<int> Next(PairOf<int> position)
        {
            byte[] node = new byte[_nodeSize];
            ReadNode(position[0], node);
            // Stays in the same leaf while a slot remains; otherwise it follows the next links.
            if (position[1] + 1 < EntryCount(node))
                return new PairOf<int>(position[0], position[1] + 1);
            return Following(node);
        }

        public PairOf<int> Previous(PairOf<int> position)
        {
            // Moving back within a leaf needs no node read.
            if (position[1] > 0)
                return new PairOf<int>(position[0], position[1] - 1);
            byte[] node = new byte[_nodeSize];
            ReadNode(position[0], node);
            // Offset 12 holds the previous-leaf link; empty leaves are skipped, and a link of 0
            // ends the walk.
            for (int prev = Link(node, 12); prev > 0; prev = Link(node, 12))
            {
                ReadNode(prev, node);
                if (EntryCount(node) > 0)
                    return new PairOf<int>(prev, EntryCount(node) - 1);
            }
            return End;
        }

        public KeyValuePair<K, V> Get(PairOf<int> position)
        {
            byte[] node = new byte[_nodeSize];
            ReadNode(position[0], node);
            // In a string-keyed tree KeyAt yields default(K), so the key part of the pair carries
            // no text.
            return new KeyValuePair<K, V>(KeyAt(node, position[1]), ValueAt(node, position[1]));
        }

        public void ForEach(BTreeIteratorCallback<K, V> callback)
        {
            for (PairOf<int> pos = First(); pos[0] >= 0; pos = Next(pos))
            {
                KeyValuePair<K, V> kvp = Get(pos);
                callback(kvp.Key, kvp.Value);
            }
        }

        public void ForEach(Action<KeyValuePair<K, V>> action)
        {
            for (PairOf<int> pos = First(); pos[0] >= 0; pos = Next(pos))
                action(Get(pos));
        }

        /// <summary> Calls action for the entries in key order while it returns true. </summary>
        public void ForEach(Func<KeyValuePair<K, V>, bool> action)
        {
            for (PairOf<int> pos = First(); pos[0] >= 0; pos = Next(pos))
                if (!action(Get(pos)))
                    break;
        }

        private static PairOf<int> End
        {
            // The address returned for no entry; callers test position[0] < 0.
            get { return new PairOf<int>(-1, -1); }
        }

        private PairOf<int> Following(byte[] node)
        {
            // Offset 8 holds the next-leaf link. The walk reuses the caller's buffer, so its
            // content is replaced as it goes.
            for (int next = Link(node, 8); next > 0; next = Link(node, 8))
            {
                ReadNode(next, node);
                if (EntryCount(node) > 0)
                    return new PairOf<int>(next, 0);
            }
            return End;
        }
        #endregion

        #region changing
        public void Insert(K key, V value)
        {
            Insert(KeyProbe(key), value);
        }

        public void Insert(string key, V value)
        {
            Insert(TextProbe(key), value);
        }

        /// <summary> Removes all entries. </summary>
        public void Clear()
        {
            // Nodes are not wiped. Resetting _nodeCount makes NewNode overwrite them with zeroed
            // nodes as the tree grows again, and the new root is node 1.
            _count = 0;
            _nodeCount = 1;
            _root = NewNode(true);
        }

        private void Insert(Probe key, V value)
        {
            byte[] splitKey;
            // A nonzero result means the old root split; it is handled here by adding a level
            // above it.
            int newNode = InsertInto(_root, key, value, out splitKey);
            if (newNode > 0)
            {
                int oldRoot = _root;
                // The new root has two children. The old root holds keys below splitKey and the
                // split-off node holds keys from splitKey on; the root's slot 0 key stays unused.
                _root = NewNode(false);
                byte[] root = new byte[_nodeSize];
                ReadNode(_root, root);
                SetCount(root, 2);
                SetChildAt(root, 0, oldRoot);
                SetChildAt(root, 1, newNode);
                SetRawKeyAt(root, 1, splitKey);
                WriteNode(_root, root);
            }
        }

        /// <summary> Sets the value of the first entry with key, or inserts it. </summary>
        public void Replace(K key, V value)
        {
            // In a duplicate tree only the first entry of the key changes; in a unique tree this
            // matches Insert, which already replaces.
            PairOf<int> pos = Position(key);
            if (pos[0] >= 0)
                ReplaceAt(pos, value);
            else
                Insert(key, value);
        }

        /// <summary> Sets the value of the entry at position. </summary>
        public void ReplaceAt(PairOf<int> position, V value)
        {
            byte[] node = new byte[_nodeSize];
            ReadNode(position[0], node);
            SetValueAt(node, position[1], value);
            WriteNode(position[0], node);
        }

        /// <summary>
        /// Inserts below node index; returns the node split off from it (0 if none) and its first
        /// key.
        /// </summary>
        private int InsertInto(int index, Probe key, V value, out byte[] splitKey)
        {
            splitKey = null;
            byte[] node = new byte[_nodeSize];
            ReadNode(index, node);
            int count = EntryCount(node);
            if (IsLeaf(node))
            {
                int pos = 0;
                // With duplicates the scan also passes equal keys, so a new duplicate goes after
                // the existing ones and entries of one key keep their insertion order. Without
                // duplicates it stops at the first key not less than key.
                while (pos < count && CompareAt(node, pos, key) < (_allowDuplicates ? 1 : 0))
                    pos++;
                // Without duplicates an equal key only gets its new value, and the count and tree
                // shape stay as they are.
                if (!_allowDuplicates && pos < count && CompareAt(node, pos, key) == 0)
                {
                    SetValueAt(node, pos, value);
                    WriteNode(index, node);
                    return 0;
                }
                // Counted before the split, since every path from here adds one entry.
                _count++;
                int split = 0;
                // A full leaf is split first, so the entry always has room in one of the halves.
                if (count == _leafCapacity)
                    split = SplitLeaf(index, node, out splitKey);
                // After a split this is the left half's count. Example: a full leaf of 340 entries
                // keeps 170; an entry for slot 200 goes to slot 30 of the right node, and one for
                // slot 170 goes to the end of the left.
                int half = EntryCount(node);
                if (split > 0 && pos > half)
                {
                    byte[] right = new byte[_nodeSize];
                    ReadNode(split, right);
                    InsertEntry(right, pos - half, key, value);
                    WriteNode(split, right);
                }
                else
                    InsertEntry(node, pos, key, value);
                // The left leaf is written in every case, since a split changed its count and next
                // link even when the entry went right.
                WriteNode(index, node);
                return split;
            }
            int child = 0;
            // Picks the last child whose bound is not greater than key, so a key equal to a bound
            // goes right, after the equal keys already stored there.
            for (int i = count - 1; i >= 1; i--)
                if (CompareAt(node, i, key) <= 0)
                {
                    child = i;
                    break;
                }
            byte[] childSplitKey;
            int childSplit = InsertInto(ChildAt(node, child), key, value, out childSplitKey);
            // The child took the entry without splitting, so this node needs no change.
            if (childSplit == 0)
                return 0;
            ReadNode(index, node);
            int newNode = 0;
            // The node split off by the recursive call goes just after the child it came from.
            int at = child + 1;
            // Inner split: the upper half of the children and their bounds moves to a new node,
            // and the bound of the first moved child is passed up as splitKey. That bound also
            // stays as the right node's unused slot 0 key.
            if (count == _innerCapacity)
            {
                // Example: 340 children split into 170 left and 170 right; a new child for index
                // 200 goes to slot 30 of the right node.
                int half = count / 2;
                newNode = NewNode(false);
                byte[] right = new byte[_nodeSize];
                ReadNode(newNode, right);
                for (int i = half; i < count; i++)
                {
                    SetRawKeyAt(right, i - half, RawKeyAt(node, i));
                    SetChildAt(right, i - half, ChildAt(node, i));
                }
                SetCount(right, count - half);
                SetCount(node, half);
                splitKey = RawKeyAt(node, half);
                // When at equals half, the new child is appended to the left node, since its bound
                // lies below splitKey.
                if (at > half)
                {
                    InsertChild(right, at - half, childSplitKey, childSplit);
                    WriteNode(newNode, right);
                    WriteNode(index, node);
                    return newNode;
                }
                WriteNode(newNode, right);
            }
            InsertChild(node, at, childSplitKey, childSplit);
            WriteNode(index, node);
            return newNode;
        }

        private int SplitLeaf(int index, byte[] node, out byte[] splitKey)
        {
            int count = EntryCount(node);
            // The left leaf keeps count / 2 entries and the right leaf the rest, so with an odd
            // capacity the right half is one larger.
            int half = count / 2;
            int newNode = NewNode(true);
            byte[] right = new byte[_nodeSize];
            ReadNode(newNode, right);
            for (int i = half; i < count; i++)
            {
                SetRawKeyAt(right, i - half, RawKeyAt(node, i));
                SetValueAt(right, i - half, ValueAt(node, i));
            }
            SetCount(right, count - half);
            SetCount(node, half);
            // The new leaf is linked between this leaf and its old successor in both directions,
            // keeping both the forward and the backward walks complete.
            int next = Link(node, 8);
            SetLink(right, 8, next);
            SetLink(right, 12, index);
            SetLink(node, 8, newNode);
            // A successor of 0 means this was the last leaf.
            if (next > 0)
            {
                byte[] following = new byte[_nodeSize];
                ReadNode(next, following);
                SetLink(following, 12, newNode);
                WriteNode(next, following);
            }
            WriteNode(newNode, right);
            // The right leaf's first key becomes the parent's bound for it. It is copied as raw
            // bytes, so text keys keep their stored length.
            splitKey = RawKeyAt(right, 0);
            return newNode;
        }

        private void InsertEntry(byte[] node, int pos, Probe key, V value)
        {
            int count = EntryCount(node);
            // Entries from pos upward shift one slot right, starting at the top so none is
            // overwritten before it moves. Callers insert only into a node that is not full.
            for (int i = count; i > pos; i--)
            {
                SetRawKeyAt(node, i, RawKeyAt(node, i - 1));
                SetValueAt(node, i, ValueAt(node, i - 1));
            }
            SetProbeAt(node, pos, key);
            SetValueAt(node, pos, value);
            SetCount(node, count + 1);
        }

        private void InsertChild(byte[] node, int pos, byte[] key, int child)
        {
            // Same shift as InsertEntry, moving keys together with child indexes; callers insert
            // only into a node that is not full.
            int count = EntryCount(node);
            for (int i = count; i > pos; i--)
            {
                SetRawKeyAt(node, i, RawKeyAt(node, i - 1));
                SetChildAt(node, i, ChildAt(node, i - 1));
            }
            SetRawKeyAt(node, pos, key);
            SetChildAt(node, pos, child);
            SetCount(node, count + 1);
        }
        #endregion

        #region keys
        private Probe KeyProbe(K key)
        {
            // K-keyed lookups and inserts on a string-keyed tree fail here.
            if (_maxStringLength >= 0)
                throw new InvalidOperationException("string-keyed tree");
            return new Probe { Key = key };
        }

        private Probe TextProbe(string key)
        {
            if (_maxStringLength < 0)
                throw new InvalidOperationException("tree without string keys");
            // A null text is treated as empty.
            key = key ?? string.Empty;
            // Text is cut to the stored length while Length keeps the full length. Example: with
            // 32 stored characters, a 40-character text keeps its first 32 and Length 40.
            return new Probe { Text = key.Length > _maxStringLength ? key.Substring(0, _maxStringLength) : key, Length = key.Length };
        }

        /// <summary> The stored key: a K, or the text's full length and its first characters. </summary>
        private Probe ProbeAt(byte[] node, int i)
        {
            if (_maxStringLength < 0)
                return new Probe { Key = KeyAt(node, i) };
            fixed (byte* n = node)
            {
                // A text key slot holds a 4-byte length followed by _maxStringLength UTF-16
                // characters.
                byte* k = n + HeaderSize + i * _keySize;
                int length = *(int*)k;
                // Only as many characters as the full length, up to the stored limit, are read,
                // which leaves out the zero padding.
                return new Probe { Text = new string((char*)(k + 4), 0, Math.Min(length, _maxStringLength)), Length = length };
            }
        }

        private Probe ProbeAt(PairOf<int> position)
        {
            byte[] node = new byte[_nodeSize];
            ReadNode(position[0], node);
            return ProbeAt(node, position[1]);
        }

        private void SetProbeAt(byte[] node, int i, Probe key)
        {
            if (_maxStringLength < 0)
            {
                SetKeyAt(node, i, key.Key);
                return;
            }
            fixed (byte* n = node)
            {
                byte* k = n + HeaderSize + i * _keySize;
                *(int*)k = key.Length;
                // Slots past the text are filled with '\0', so no characters of an earlier entry
                // remain in the slot.
                for (int c = 0; c < _maxStringLength; c++)
                    ((char*)(k + 4))[c] = c < key.Text.Length ? key.Text[c] : '\0';
            }
        }

        /// <summary>
        /// Texts compare like a column's text index; two texts longer than the stored part that
        /// agree in it are told apart by their lengths.
        /// </summary>
        private int CompareAt(byte[] node, int i, Probe key)
        {
            if (_maxStringLength < 0)
                return _comparer.Compare(KeyAt(node, i), key.Key);
            Probe stored = ProbeAt(node, i);
            // The invariant culture's rules decide, ignoring case: 'abc' and 'ABC' compare equal.
            int result = string.Compare(stored.Text, key.Text, StringComparison.InvariantCultureIgnoreCase);
            // When the stored parts are equal and either text is longer than the limit, full
            // lengths decide and the shorter text sorts first. Two cut texts of equal length that
            // differ only after the limit stay equal.
            if (result == 0 && (stored.Length > _maxStringLength || key.Length > _maxStringLength))
                result = stored.Length.CompareTo(key.Length);
            return result;
        }

        private int CompareAt(PairOf<int> position, Probe key)
        {
            byte[] node = new byte[_nodeSize];
            ReadNode(position[0], node);
            return CompareAt(node, position[1], key);
        }
        #endregion

        #region storing
        /// <summary>
        /// Writes the tree as a compressed project file: magic, raw size, one (offset, length)
        /// entry per block, then the zlib-compressed blocks.
        /// </summary>
        public void CompressTo(string filename)
        {
            // Node 0 is refreshed first, so the file carries the current root, counts and
            // metadata.
            WriteHeader();
            int blockSize = _cacheManager.BlockSize;
            long rawSize = _cacheManager.GetProjectFileSize(_projectID);
            // The block count rounds up. Example: with 4096-byte blocks, a 10000-byte project
            // gives 3 blocks.
            int blocks = (int)((rawSize + blockSize - 1) / blockSize);
            using (FileStream fs = new FileStream(filename, FileMode.Create, FileAccess.Write))
            using (BinaryWriter writer = new BinaryWriter(fs))
            {
                writer.Write(CompressedMagic);
                writer.Write(rawSize);
                // The table begins after the 4-byte magic and the 8-byte raw size, at offset 12.
                // Each entry is an 8-byte offset and a 4-byte length, so data starts 12 bytes per
                // block later.
                long tableOffset = fs.Position;
                long dataOffset = tableOffset + 12L * blocks;
                // The buffer leaves room for a compressed block that comes out larger than its
                // input.
                byte[] buffer = new byte[2 * blockSize + 64];
                for (int i = 0; i < blocks; i++)
                {
                    int length;
                    fixed (byte* b = buffer)
                        length = _cacheManager.GetCompressedBlock(_projectID, i, b, buffer.Length, ProjectCompressionMode.Deflate);
                    // Each block's table entry is written as the block is written, seeking back
                    // and forth between table and data.
                    fs.Position = tableOffset + 12L * i;
                    writer.Write(dataOffset);
                    writer.Write(length);
                    fs.Position = dataOffset;
                    writer.Write(buffer, 0, length);
                    dataOffset += length;
                }
            }
        }

        private void WriteHeader()
        {
            byte[] header = new byte[_cacheManager.BlockSize];
            // The metadata must fit in one block after MetadataOffset.
            if (MetadataOffset + _additionalMetadata.Length > header.Length)
                throw new ArgumentException("AdditionalMetadata");
            fixed (byte* h = header)
            {
                *(uint*)h = TreeMagic;
                *(int*)(h + 4) = _root;
                *(int*)(h + 8) = _nodeCount;
                *(long*)(h + 12) = _count;
                *(int*)(h + 20) = _allowDuplicates ? 1 : 0;
                *(int*)(h + 24) = sizeof(K);
                *(int*)(h + 28) = sizeof(V);
                *(int*)(h + 32) = _additionalMetadata.Length;
                Marshal.Copy(_additionalMetadata, 0, (IntPtr)(h + MetadataOffset), _additionalMetadata.Length);
                _cacheManager.WriteFrom(_projectID, 0, h, header.Length);
            }
        }

        private void SetSizes()
        {
            // Text slots need 4 bytes for the length and 2 per character.
            _keySize = _maxStringLength < 0 ? sizeof(K) : 4 + 2 * _maxStringLength;
            _valueSize = sizeof(V);
            int blockSize = _cacheManager.BlockSize;
            // The minimum fits 8 entries of either kind; a value narrower than 4 bytes is counted
            // as 4, so an inner node's child index is also covered.
            int minimum = HeaderSize + 8 * (_keySize + Math.Max(_valueSize, 4));
            // Rounded up to whole blocks. Example: with 4096-byte blocks, long keys and int values
            // need 112 bytes, so a node takes 4096 bytes and holds 340 leaf entries or 340
            // children.
            _nodeSize = (minimum + blockSize - 1) / blockSize * blockSize;
            _leafCapacity = (_nodeSize - HeaderSize) / (_keySize + _valueSize);
            _innerCapacity = (_nodeSize - HeaderSize) / (_keySize + 4);
        }

        private int NewNode(bool leaf)
        {
            // Takes the next free index and advances the node count.
            int index = _nodeCount++;
            byte[] node = new byte[_nodeSize];
            fixed (byte* n = node)
                *(int*)(n + 4) = leaf ? 1 : 0;
            // Written at once, so later ReadNode calls for this index see the empty node.
            WriteNode(index, node);
            return index;
        }

        private void ReadNode(int index, byte[] node)
        {
            // The offset is computed as a long, since index * _nodeSize passes int.MaxValue once
            // index reaches 524288 with 4096-byte nodes.
            fixed (byte* n = node)
                _cacheManager.ReadTo(_projectID, (long)index * _nodeSize, n, _nodeSize);
        }

        private void WriteNode(int index, byte[] node)
        {
            fixed (byte* n = node)
                _cacheManager.WriteFrom(_projectID, (long)index * _nodeSize, n, _nodeSize);
        }

        private static int EntryCount(byte[] node) { fixed (byte* n = node) return *(int*)n; }
        private static void SetCount(byte[] node, int count) { fixed (byte* n = node) *(int*)n = count; }
        private static bool IsLeaf(byte[] node) { fixed (byte* n = node) return *(int*)(n + 4) != 0; }
        private static int Link(byte[] node, int at) { fixed (byte* n = node) return *(int*)(n + at); }
        private static void SetLink(byte[] node, int at, int value) { fixed (byte* n = node) *(int*)(n + at) = value; }
        /// <summary>
        /// Text trees store no K, so default(K) is returned.
        /// </summary>
        private K KeyAt(byte[] node, int i) { if (_maxStringLength >= 0) return default(K); fixed (byte* n = node) return *(K*)(n + HeaderSize + i * _keySize); }
        private byte[] RawKeyAt(byte[] node, int i) { byte[] key = new byte[_keySize]; Buffer.BlockCopy(node, HeaderSize + i * _keySize, key, 0, _keySize); return key; }
        private void SetRawKeyAt(byte[] node, int i, byte[] key) { Buffer.BlockCopy(key, 0, node, HeaderSize + i * _keySize, _keySize); }
        private void SetKeyAt(byte[] node, int i, K key) { fixed (byte* n = node) *(K*)(n + HeaderSize + i * _keySize) = key; }
        /// <summary>
        /// Leaf values start after room for _leafCapacity keys, whatever the leaf's current count.
        /// </summary>
        private V ValueAt(byte[] node, int i) { fixed (byte* n = node) return *(V*)(n + HeaderSize + _leafCapacity * _keySize + i * _valueSize); }
        private void SetValueAt(byte[] node, int i, V value) { fixed (byte* n = node) *(V*)(n + HeaderSize + _leafCapacity * _keySize + i * _valueSize) = value; }
        /// <summary>
        /// Inner children start after room for _innerCapacity keys, so leaves and inner nodes lay
        /// out the same bytes differently.
        /// </summary>
        private int ChildAt(byte[] node, int i) { fixed (byte* n = node) return *(int*)(n + HeaderSize + _innerCapacity * _keySize + i * 4); }
        private void SetChildAt(byte[] node, int i, int child) { fixed (byte* n = node) *(int*)(n + HeaderSize + _innerCapacity * _keySize + i * 4) = child; }
        #endregion

        /// <summary>True once the tree is disposed (its cache project is closed).</summary>
        public bool IsDisposed
        {
            get { return _projectID < 0; }
        }

        public void Dispose()
        {
            // The project is closed once; later calls see a _projectID of -1 and do nothing.
            if (_projectID >= 0)
            {
                _cacheManager.CloseProject(_projectID);
                _projectID = -1;
            }
            GC.SuppressFinalize(this);
        }
    }
}
