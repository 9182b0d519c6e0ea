/*
 * Keeps a persistent B-tree that maps an object id to a single binding record holding an edge id,
 * a start point and a position, so one object can be looked up directly. The tree is filled in
 * bulk through an adapter that copies each pair into raw key and value buffers. A lookup seeks to
 * the object id and accepts the entry only when its key matches exactly. Keys compare as plain
 * Int64 values, and duplication to another owner copies the underlying block when one exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SymeLor.GeoMarketing.Interfaces;
using System.Runtime.InteropServices;
using System.Drawing;

namespace SymeLor.GeoMarketing.Backend
{
    unsafe class ObjectToEdgeUniqueIndex : ProjectBTree
    {
        /// <summary>
        /// Byte packing with explicit offsets gives a 21-byte value: the edge id at 0, the Point's
        /// two Int32 coordinates at 8, one reserved byte at 16 and the position at 17.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Pack = sizeof(byte))]
        public struct ValueStruct : IEquatable<ValueStruct>
        {
            [FieldOffset(0)]
            public Int64 EdgeExtendedId;
            [FieldOffset(sizeof(Int64))]
            public Point StartPoint;
            [FieldOffset(16)]
            public Byte Reserved;      // never used, only for consistency
            [FieldOffset(17)]
            public Single Position;

            public ValueStruct(Int64 edgeExtId, Point startPoint, Single position)
            {
                this.EdgeExtendedId = edgeExtId;
                this.StartPoint = startPoint;
                this.Position = position;
                this.Reserved = 0;  // never used, only for consistency
            }

            /// <summary>
            /// Compares every field except Reserved, so two values that differ only in that byte
            /// count as equal.
            /// </summary>
            public bool Equals(ValueStruct other)
            {
                return EdgeExtendedId == other.EdgeExtendedId && StartPoint.X == other.StartPoint.X && StartPoint.Y == other.StartPoint.Y && Position == other.Position;
            }
        }

        /// <summary>
        /// Keys are 8-byte Int64 object ids and values take sizeof(ValueStruct), so the adapter and
        /// GetValue must copy exactly those sizes.
        /// </summary>
        public ObjectToEdgeUniqueIndex(ProjectMember owner, Int64 offset, Int32 blockCode)
            : base(owner, owner, offset, sizeof(Int64), sizeof(ValueStruct), blockCode)
        {
        }

        /// <summary>
        /// Rejects invalid positions before the base call fills the key and value locals from the
        /// tree.
        /// </summary>
        private KeyValuePair<Int64, ValueStruct> GetValue(TreeEntryID teid)
        {
            Int64 key = 0;
            ValueStruct val = new ValueStruct();

            if (!IsValid(teid))
                throw new IndexOutOfRangeException();

            GetValue(teid, &key, &val);
            return new KeyValuePair<Int64, ValueStruct>(key, val);
        }

        private TreeEntryID GetPosition(Int64 key)
        {
            // The exact-match flag is dropped; the public lookup compares the returned key
            // instead.
            Boolean exactMatch = false;
            return GetPosition(&key, out exactMatch);
        }

        /// <summary>
        /// Returns null both when the seek yields no valid position and when it yields a different
        /// key, e.g. a lookup of 7 in a tree holding only 5 and 9 reads some other entry and is
        /// rejected by the key check.
        /// </summary>
        public ObjectEdgeBinding? GetValue(Int64 objectId)
        {
            TreeEntryID teid = GetPosition(objectId);

            if (!IsValid(teid))
                return null;

            var result = GetValue(teid);

            if (result.Key != objectId)
                return null;

            return new ObjectEdgeBinding() { ObjectId = objectId, EdgeId = result.Value.EdgeExtendedId, Position = result.Value.Position, StartPoint = result.Value.StartPoint };
        }

        /// <summary>
        /// Plain signed comparison of the two 8-byte keys, so object ids sort numerically,
        /// negatives first.
        /// </summary>
        protected override int CompareKeys(void* a, void* b)
        {
            Int64* ks1 = (Int64*)a;
            Int64* ks2 = (Int64*)b;
            return ks1->CompareTo(*ks2);
        }

        /// <summary>
        /// With a negative DataOffset nothing is copied and the new index also gets -1; otherwise
        /// the block is duplicated under the new owner.
        /// </summary>
        public ObjectToEdgeUniqueIndex DuplicateTo(ProjectMember newOwner)
        {
            if (DataOffset < 0)
                return new ObjectToEdgeUniqueIndex(newOwner, -1, _blockCode);
            Int64 newOffset = DuplicateBlock(newOwner);
            return new ObjectToEdgeUniqueIndex(newOwner, newOffset, _blockCode);
        }

        private class InputEnumerator
        {
            private IEnumerator<KeyValuePair<Int64, ValueStruct>> _enumerator;

            public InputEnumerator(ICollection<KeyValuePair<Int64, ValueStruct>> data)
            {
                _enumerator = data.GetEnumerator();
            }

            /// <summary>
            /// Signals the end of input with false; otherwise it writes one 8-byte key and one
            /// 21-byte value into the tree's buffers.
            /// </summary>
            public bool GetNextElement(void* keyBuffer, void* valueBuffer)
            {
                if (!_enumerator.MoveNext())
                    return false;

                var el = _enumerator.Current;
                *((Int64*)keyBuffer) = el.Key;
                *((ValueStruct*)valueBuffer) = el.Value;
                return true;
            }
        }

        /// <summary>
        /// The collection's Count is passed as the element total, so the enumerator must yield
        /// exactly that many pairs.
        /// </summary>
        public void BuildNew(ICollection<KeyValuePair<Int64, ValueStruct>> data, Transaction ta)
        {
            BuildNew(data.Count, 1.0f, new InputEnumerator(data).GetNextElement, ta);
        }
    }
}
