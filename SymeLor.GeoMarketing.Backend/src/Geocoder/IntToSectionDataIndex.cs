using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Backend.Geocoder
{
    /// <summary>
    /// Specialized index for section data.
    /// Supports one Int to many SectionData mapping.
    /// </summary>
    internal class IntToSectionDataIndex : ProjectBTree
    {
        /// <summary>
        /// Only the low four bits of the stored order byte are turned into HouseNumberOrder; any
        /// higher bits are dropped.
        /// </summary>
        private static SectionData CreateSectionData(KeyStruct k, ValueStruct v)
        {
            return new SectionData
            {
                ObjectId = k.ObjectId,
                IsRightSide = k.RightSide,
                OrderInfo = (HouseNumberOrder)(v.NumberOrderInfo & 0x0F),
                StartNumber = v.StartNumber,
                StartLetter = (char)v.StartLetter,
                EndNumber = v.EndNumber,
                EndLetter = (char)v.EndLetter,
            };
        }




        /// <summary>
        /// Open
        /// </summary>
        /// <param name="owner">Owner block</param>
        /// <param name="offset">Offset in block</param>
        public IntToSectionDataIndex(ProjectMember owner, long offset, int blockCode) :
            base(owner, owner, offset, 12, 11,blockCode)
        { }


        /// <summary>
        /// Build new index from existing information
        /// </summary>
        /// <param name="data">Data</param>
        public unsafe void BuildNew(ICollection<KeyValuePair<int, SectionData>> data, Transaction ta)
        {
            // Duplicate keys are allowed here, because the object id and the side keep the tree
            // keys distinct.
            BuildNew(data.Count, 1.0f, new NextElementDelegate(new InputEnumerator(data).GetNextElement),ta);
        }


        /// <summary>
        /// Duplicate
        /// </summary>
        /// <param name="newOwner">New owner</param>
        /// <returns>Duplicate</returns>
        public IntToSectionDataIndex DuplicateTo(ProjectMember newOwner)
        {
            if (DataOffset < 0)
                return new IntToSectionDataIndex(newOwner, -1, _blockCode);
            else
            {
                long offt = DuplicateBlock(newOwner);
                return new IntToSectionDataIndex(newOwner, offt, _blockCode);
            }
        }


        /// <summary>
        /// Get all entries for a specfic key
        /// </summary>
        /// <param name="key">Key</param>
        /// <returns>All section data records associated with that key; in order determined by the streetName_id/-OrderInfo/-Side.</returns>
        public IEnumerable<SectionData> GetValues(int key)
        {
            // Object id 0 and the left side give the smallest tree key for this key among those
            // with non-negative object ids, so the walk begins at or before the first match.
            KeyStruct keyStruct = new KeyStruct(key, 0, false);
            TreeEntryID teid = GetPosition(keyStruct);
            while (IsValid(teid))
            {
                int treeKey = 0;
                SectionData sd = GetValue(teid, out treeKey);
                // Entries are sorted by key first, so the first entry with a different key ends
                // the run of matches.
                if (treeKey != key)
                    break;

                yield return sd;

                teid = Next(teid);
            }
        }

        public IEnumerable<SectionData> GetAll()
        {
            // int.MinValue as key starts the walk at the first entry of the tree.
            KeyStruct keyStruct = new KeyStruct(int.MinValue, 0, false);
            TreeEntryID teid = GetPosition(keyStruct);
            while (IsValid(teid))
            {
                int treeKey = 0;
                SectionData sd = GetValue(teid, out treeKey);
                yield return sd;

                teid = Next(teid);
            }
        }

        


        private unsafe SectionData GetValue(TreeEntryID teid, out int treeKey)
        {
            if (!IsValid(teid))
                throw new IndexOutOfRangeException();
            KeyStruct k;
            ValueStruct v;
            GetValue(teid, &k, &v);
            treeKey = k.Key;
            return CreateSectionData(k, v);
        }



        private unsafe TreeEntryID GetPosition(KeyStruct keyStruct)
        {
            bool b;
            return GetPosition(&keyStruct, out b);
        }



        /// <summary>
        /// Comparison function for the keys of the tree, which consist of multi-byte records
        /// </summary>
        /// <param name="a">Left key</param>
        /// <param name="b">Right key</param>
        /// <returns>Comparison result</returns>
        protected unsafe override int CompareKeys(void* a, void* b)
        {
            KeyStruct* lA = (KeyStruct*)a;
            KeyStruct* lB = (KeyStruct*)b;

            return lA->CompareTo(*lB);
        }


        #region Data structures

        /// <summary>
        /// Internal key structure.
        /// Care is taken so that internally we don't distinguish between left/right entries now,
        /// since we want to sort in the order "section, obj, right" in the end
        /// (and not "section, right, obj"), but we want to be compatible to disk files with two sections per segment
        /// (and not 3 per segment, which would have resulted from the latter sorting order).
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Pack = 1)]
        private struct KeyStruct : IComparable<KeyStruct>
        {
            [FieldOffset(0)]
            public Int32 Key;

            [FieldOffset(4)]
            private UInt64 InternalObjectId;

            public KeyStruct(int key, long objId, bool rightSide)
            {
                Key = key;
                // The object id is shifted left one bit and the side is stored in bit 0, so one
                // 8-byte field sorts by object, then side. Example: object 5 on the right side
                // becomes 11, on the left side 10.
                InternalObjectId = (ulong)(objId << 1);
                if (rightSide)
                    InternalObjectId |= 1;
            }

            /// <summary>
            /// Object id
            /// </summary>
            public Int64 ObjectId
            {
                // Shifting right removes the side bit; the top bit of the object id is lost by the
                // shift in the constructor.
                get { return (Int64)(InternalObjectId >> 1); }
            }

            /// <summary>
            /// True iff it's the right side of a street segment
            /// </summary>
            public bool RightSide
            {
                get { return (InternalObjectId & 1) != 0; }
            }

            #region IComparable<KeyStruct> Members

            public int CompareTo(KeyStruct other)
            {
                if (Key != other.Key)
                    return Key.CompareTo(other.Key);
                // Comparing the packed field orders by object id and then left before right.
                return InternalObjectId.CompareTo(other.InternalObjectId);
            }

            #endregion
        }


        /// <summary>
        /// Packed to 11 bytes with no padding, which matches the value size passed to the base
        /// constructor; the offsets fix the stored layout.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Pack = 1)]
        public struct ValueStruct
        {
            [FieldOffset(0)]
            public Byte NumberOrderInfo;

            [FieldOffset(1)]
            public Int32 StartNumber;

            [FieldOffset(5)]
            public Byte StartLetter;

            [FieldOffset(6)]
            public Int32 EndNumber;

            [FieldOffset(10)]
            public Byte EndLetter;

            public ValueStruct(SectionData value)
            {
                // Only one byte per letter is stored, so characters above 255 lose their high
                // byte.
                NumberOrderInfo = (Byte)value.OrderInfo;
                StartNumber = value.StartNumber;
                StartLetter = (Byte)value.StartLetter;
                EndNumber = value.EndNumber;
                EndLetter = (Byte)value.EndLetter;
            }
        }

        #endregion



        /// <summary>
        /// Input enumerator
        /// </summary>
        private class InputEnumerator
        {
            IEnumerator<KeyValuePair<int, SectionData>> _enumerator;

            /// <summary>
            /// Get enumerator
            /// </summary>
            /// <param name="data">Source data</param>
            public InputEnumerator(ICollection<KeyValuePair<int, SectionData>> data)
            {
                _enumerator = data.GetEnumerator();
            }

            /// <summary>
            /// Get next entry
            /// </summary>
            /// <param name="keyBuffer">Buffer where the key is to be written to</param>
            /// <param name="valueBuffer">Value where the value is to be written to</param>
            /// <returns>False if there is no (more) data</returns>
            unsafe public bool GetNextElement(void* keyBuffer, void* valueBuffer)
            {
                if (!_enumerator.MoveNext())
                    return false;

                KeyValuePair<int, SectionData> kvp = _enumerator.Current;
                *(KeyStruct*)keyBuffer = new KeyStruct(kvp.Key, kvp.Value.ObjectId, kvp.Value.IsRightSide);
                *(ValueStruct*)valueBuffer = new ValueStruct(kvp.Value);
                return true;
            }
        }
    }
}
