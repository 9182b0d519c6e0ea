using System;
using System.Collections.Generic;

namespace SymeLor.GeoMarketing.Backend.Geocoder
{
    /// <summary>
    /// IPv6 to int64 map, adopting the same API as ProjectBTree.
    /// This replicates the functionality of UintToLongIndex for IPv6 records.
    /// The only troubling thing is that C# doesn't have compile time generics, and
    /// furthermore, implementing IComparable makes actual comparison extremely inefficient (by
    /// involving boxing). 
    /// </summary>
    internal class IPv6ToLongIndex : ProjectBTree
    {
        #region Construction

        /// <summary>
        /// Open
        /// </summary>
        /// <param name="owner">Owner</param>
        /// <param name="offset">Offset</param>
        public IPv6ToLongIndex(ProjectMember owner, Int64 offset, int blockCode) :
            base(owner, owner, offset, 16, 8,blockCode)
        { }

        #endregion

        #region Non-public

        /// <summary>
        /// Comparison function for the keys of the tree.
        /// </summary>
        /// <param name="a">Left key, expected to be a pointer to a IPv6 entity</param>
        /// <param name="b">Right key, expected to be a pointer to a IPv6 entity</param>
        /// <returns>Usual</returns>
        protected override unsafe int CompareKeys(void* a, void* b)
        {
            IPv6* lA = (IPv6*)a;
            IPv6* lB = (IPv6*)b;
            // Ordering follows IPv6.CompareTo on 16-byte keys, matching the key size given to the
            // base constructor.
            return lA->CompareTo(*lB);
        }

        #endregion

        #region Index creation

        /// <summary>
        /// Input enumerator
        /// </summary>
        private class InputEnumerator
        {
            IEnumerator<KeyValuePair<IPv6, long>> _enumerator;

            /// <summary>
            /// Get enumerator
            /// </summary>
            /// <param name="data">Source data</param>
            public InputEnumerator(ICollection<KeyValuePair<IPv6, long>> data)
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

                KeyValuePair<IPv6, long> kvp = _enumerator.Current;
                *(IPv6*)keyBuffer = kvp.Key;
                *(Int64*)valueBuffer = kvp.Value;
                return true;
            }
        }


        /// <summary>
        /// Build new index from existing information
        /// </summary>
        /// <param name="data">Data</param>
        public unsafe void BuildNew(ICollection<KeyValuePair<IPv6, long>> data, Transaction ta)
        {
            // Entries are pulled in the enumeration order of the collection.
            BuildNew(data.Count, 1.0f, new NextElementDelegate(new InputEnumerator(data).GetNextElement), ta);
        }

        #endregion
    

        #region Data access

        private unsafe TreeEntryID GetPosition(IPv6 key)
        {
            bool foundExact;
            return GetPosition(&key, out foundExact);
        }

        /// <summary>
        /// Get one value for a key
        /// </summary>
        /// <param name="key">Key</param>
        /// <returns>Value</returns>
        public unsafe long GetValue(IPv6 key)
        {
            // The match flag from the position search is discarded, so this may position on an
            // entry other than the key that was asked for.
            TreeEntryID teid = GetPosition(key);
            if (!IsValid(teid))
                throw new IndexOutOfRangeException();
            // The read needs somewhere to write the 16-byte key, even though only the value is
            // returned.
            byte *tKey = stackalloc byte[16]; // key buffer on the stack to avoid allocation overhead
            Int64 val = Int64.MinValue;
            // The stored key is not compared with the requested one, so a missing key can yield
            // the value of a nearby entry.
            GetValue(teid, tKey, &val);
            return val;
        }

        #endregion

        /// <summary>
        /// Duplicate
        /// </summary>
        /// <param name="newOwner">New owner</param>
        /// <returns>Duplicate</returns>
        public IPv6ToLongIndex DuplicateTo(ProjectMember newOwner)
        {
            // A negative data offset means there is no block to copy; the duplicate is opened
            // empty.
            if (DataOffset < 0)
                return new IPv6ToLongIndex(newOwner, -1, _blockCode);
            else
            {
                Int64 offt = DuplicateBlock(newOwner);
                return new IPv6ToLongIndex(newOwner, offt, _blockCode);
            }
        }

    }
}
