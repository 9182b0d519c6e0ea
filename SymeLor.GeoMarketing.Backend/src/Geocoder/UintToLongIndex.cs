using System;
using System.Collections.Generic;

namespace SymeLor.GeoMarketing.Backend.Geocoder
{
    /// <summary>
    /// UInt32 to int64 map, adopting the same API as ProjectBTree.
    /// This will be a lot more efficient than using ProjectBTree with UInt32 as key type, because
    /// at the moment each UInt with value>int.MaxValue will be converted to Int64 when accessing it with
    /// generic IComparable methods
    /// </summary>
    internal class UintToLongIndex : ProjectBTree
    {
        #region Construction

        /// <summary>
        /// Open
        /// </summary>
        /// <param name="owner">Owner</param>
        /// <param name="offset">Offset</param>
        public UintToLongIndex(ProjectMember owner, Int64 offset, int blockCode) :
            base(owner, owner, offset, 4, 8,blockCode)
        { }

        #endregion

        #region Non-public

        /// <summary>
        /// Comparison function for the keys of the tree.
        /// 
        /// Note we need a special implementation for UINT here, because the generic InvokeIComparable method will 
        /// otherwise convert it to Int64.
        /// </summary>
        /// <param name="a">Left key, expected to be a pointer to a UInt32</param>
        /// <param name="b">Right key, expected to be a pointer to a UInt32</param>
        /// <returns>Usual</returns>
        protected override unsafe int CompareKeys(void* a, void* b)
        {
            // Keys are compared as unsigned values, so a key above int.MaxValue sorts after every
            // smaller key rather than as a negative number.
            uint* lA = (uint*)a;
            uint* lB = (uint*)b;
            return lA->CompareTo(*lB);
        }

        #endregion

        #region Index creation

        /// <summary>
        /// Input enumerator
        /// </summary>
        private class InputEnumerator
        {
            IEnumerator<KeyValuePair<uint, long>> _enumerator;

            /// <summary>
            /// Get enumerator
            /// </summary>
            /// <param name="data">Source data</param>
            public InputEnumerator(ICollection<KeyValuePair<uint, long>> data)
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

                KeyValuePair<uint, long> kvp = _enumerator.Current;
                *(UInt32*)keyBuffer = kvp.Key;
                *(Int64*)valueBuffer = kvp.Value;
                return true;
            }
        }


        /// <summary>
        /// Build new index from existing information
        /// </summary>
        /// <param name="data">Data</param>
        public unsafe void BuildNew(ICollection<KeyValuePair<uint, long>> data, Transaction ta)
        {
            // The tree takes entries in the enumeration order of the collection, with four-byte
            // keys and eight-byte values.
            BuildNew(data.Count, 1.0f, new NextElementDelegate(new InputEnumerator(data).GetNextElement), ta);
        }

        #endregion
    

        #region Data access

        private unsafe TreeEntryID GetPosition(uint key)
        {
            bool foundExact;
            return GetPosition(&key, out foundExact);
        }

        /// <summary>
        /// Get one value for a key
        /// </summary>
        /// <param name="key">Key</param>
        /// <returns>Value</returns>
        public unsafe long GetValue(uint key)
        {
            // The position may be an entry near the key rather than an exact match; the match flag
            // is discarded.
            TreeEntryID teid = GetPosition(key);
            if (!IsValid(teid))
                throw new IndexOutOfRangeException();
            uint tKey = 0;
            // Int64.MinValue is only the initial value; the read overwrites it.
            Int64 val = Int64.MinValue;
            // The key actually found is read into tKey but never compared with the requested key,
            // so an absent key can still return the value of a neighbouring entry.
            GetValue(teid, &tKey, &val);
            return val;
        }

        #endregion

        /// <summary>
        /// Duplicate
        /// </summary>
        /// <param name="newOwner">New owner</param>
        /// <returns>Duplicate</returns>
        public UintToLongIndex DuplicateTo(ProjectMember newOwner)
        {
            // A negative data offset means there is no block to copy, so an empty index is opened
            // for the new owner.
            if (DataOffset < 0)
                return new UintToLongIndex(newOwner, -1, _blockCode);
            else
            {
                Int64 offt = DuplicateBlock(newOwner);
                return new UintToLongIndex(newOwner, offt, _blockCode);
            }
        }

    }
}
