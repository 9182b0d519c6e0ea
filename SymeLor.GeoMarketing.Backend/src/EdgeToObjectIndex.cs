/*
 * Keeps a persistent B-tree whose keys pair an edge id with an object id and whose values are
 * single-precision positions, so that all objects bound to one edge can be listed. The tree is
 * filled in bulk from a collection through an adapter that copies each pair into raw key and value
 * buffers. It is queried by seeking to the lowest possible key of an edge and walking forward. Raw
 * key comparison defers to the key struct's own ordering, which keeps each edge's entries next to
 * each other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SymeLor.GeoMarketing.Interfaces;
using System.Runtime.InteropServices;

namespace SymeLor.GeoMarketing.Backend
{
    unsafe class EdgeToObjectIndex : ProjectBTree
    {
        /// <summary>
        /// Two Int64 fields packed with no gap make a 16-byte key, which is the key size handed to
        /// the base constructor; raw tree buffers are reinterpreted as this struct.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Pack = 1)]
        public struct KeyStruct : IComparable<KeyStruct>, IEquatable<KeyStruct>
        {
            [FieldOffset(0)]
            public Int64 EdgeExtendedId;
            [FieldOffset(sizeof(Int64))]
            public Int64 ObjectExtendedId;

            public KeyStruct(Int64 edgeExtId, Int64 objExtId)
            {
                this.EdgeExtendedId = edgeExtId;
                this.ObjectExtendedId = objExtId;
            }

            /// <summary>
            /// Orders by edge first, then by object, e.g. (3,10) against (3,2) has equal edges so
            /// the objects decide and the result is positive, while (2,99) against (3,0) is
            /// negative on the edge alone.
            /// </summary>
            public int CompareTo(KeyStruct other)
            {
                if (EdgeExtendedId != other.EdgeExtendedId)
                    return EdgeExtendedId.CompareTo(other.EdgeExtendedId);
                return ObjectExtendedId.CompareTo(other.ObjectExtendedId);
            }

            public bool Equals(KeyStruct other)
            {
                return CompareTo(other) == 0;
            }
        }

        /// <summary>
        /// The owner is passed for both owner parameters; the key size is 16 bytes and the value
        /// size is sizeof(Single), 4 bytes, and these must match what InputEnumerator and GetValue
        /// copy.
        /// </summary>
        public EdgeToObjectIndex(ProjectMember owner, Int64 offset, Int32 blockCode)
            : base(owner, owner, offset, sizeof(KeyStruct), sizeof(Single), blockCode)
        {
        }

        /// <summary>
        /// Must order exactly like KeyStruct.CompareTo, because GetValues relies on all entries of
        /// one edge being contiguous in the tree.
        /// </summary>
        protected override int CompareKeys(void* a, void* b)
        {
            KeyStruct* ks1 = (KeyStruct*)a;
            KeyStruct* ks2 = (KeyStruct*)b;
            return ks1->CompareTo(*ks2);
        }

        /// <summary>
        /// The count comes from the collection itself, and the adapter then pulls its pairs one at
        /// a time into the tree's buffers.
        /// </summary>
        public void BuildNew(ICollection<KeyValuePair<KeyStruct, Single>> data, Transaction ta)
        {
            BuildNew(data.Count, 1.0f, new InputEnumerator(data).GetNextElement, ta);
        }

        /// <summary>
        /// The exact-match flag is discarded; callers check the key they get back themselves.
        /// </summary>
        private TreeEntryID GetPosition(KeyStruct key)
        {
            Boolean exactMatch = false;
            return GetPosition(&key, out exactMatch);
        }

        /// <summary>
        /// Rejects invalid positions before the base call writes raw key and value bytes into these
        /// locals.
        /// </summary>
        private KeyValuePair<KeyStruct, Single> GetValue(TreeEntryID teid)
        {
            KeyStruct key = new KeyStruct();
            Single val = 0.0f;

            if (!IsValid(teid))
                throw new IndexOutOfRangeException();

            this.GetValue(teid, &key, &val);
            return new KeyValuePair<KeyStruct, Single>(key, val);
        }

        public IEnumerable<ObjectEdgeBinding> GetValues(Int64 edgeId)
        {
            // Int64.MinValue sorts before every object id, so the seek lands on the first entry of
            // this edge, if the edge has any.
            KeyStruct key = new KeyStruct(edgeId, Int64.MinValue);
            TreeEntryID teid = GetPosition(key);

            while (IsValid(teid))
            {
                var result = GetValue(teid);

                // Once the walk reaches another edge's key, this edge's entries are done, e.g.
                // with entries (7,3), (7,9), (8,1) a query for edge 7 yields two bindings and
                // stops at (8,1).
                if (result.Key.EdgeExtendedId != edgeId)
                    break;

                ObjectEdgeBinding  binding = new ObjectEdgeBinding() { EdgeId = edgeId, ObjectId = result.Key.ObjectExtendedId, Position = result.Value };
                yield return binding;

                teid = Next(teid);
            }
        }

        private class InputEnumerator
        {
            private IEnumerator<KeyValuePair<KeyStruct, Single>> _enumerator;

            public InputEnumerator(ICollection<KeyValuePair<KeyStruct, Single>> data)
            {
                _enumerator = data.GetEnumerator();
            }

            /// <summary>
            /// Returning false tells the bulk build that input is exhausted; otherwise exactly one
            /// 16-byte key and one 4-byte value are written into the supplied buffers.
            /// </summary>
            public bool GetNextElement(void* keyBuffer, void* valueBuffer)
            {
                if (!_enumerator.MoveNext())
                    return false;

                var el = _enumerator.Current;
                *((KeyStruct*)keyBuffer) = el.Key;
                *((Single*)valueBuffer) = el.Value;
                return true;
            }
        }

        /// <summary>
        /// A negative DataOffset means there is no block to copy, so the copy also gets offset -1;
        /// otherwise the block is duplicated under the new owner and wrapped at its new offset.
        /// </summary>
        public EdgeToObjectIndex DuplicateTo(ProjectMember newOwner)
        {
            if (DataOffset < 0)
                return new EdgeToObjectIndex(newOwner, -1, _blockCode);
            Int64 newOffset = DuplicateBlock(newOwner);
            return new EdgeToObjectIndex(newOwner, newOffset, _blockCode);
        }
    }
}
