using System;
using System.Collections.Generic;

using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Backend.Geocoder
{
    /// <summary>
    /// PG key to bounding box, unique index, adopting the same API as ProjectBTree
    /// </summary>
    internal class PGToBBoxUniqueIndex : ProjectBTree
    {

        /// <summary>
        /// Open
        /// </summary>
        /// <param name="owner">Owner</param>
        /// <param name="offset">Offset</param>
        public PGToBBoxUniqueIndex(ProjectMember owner, Int64 offset, int blockCode) :
            base(owner, owner, offset, 12, 16, blockCode)
        { }





        /// <summary>
        /// Build new index
        /// </summary>
        /// <param name="data">Source data</param>
        public unsafe void BuildNew(ICollection<KeyValuePair<PG, BoundingBox>> data, Transaction ta)
        {
            // Entries are pulled one by one through the delegate, in the enumeration order of
            // data.
            BuildNew(data.Count, 1, new NextElementDelegate(new InputEnumerator(data).GetNextElement), ta);
        }



        /// <summary>
        /// Duplicate
        /// </summary>
        /// <param name="newOwner">New owner</param>
        /// <returns>Duplicate</returns>
        public PGToBBoxUniqueIndex DuplicateTo(ProjectMember newOwner)
        {
            // A negative data offset means there is no block to copy, so the duplicate is opened
            // empty.
            if (DataOffset < 0)
                return new PGToBBoxUniqueIndex(newOwner, -1, _blockCode);
            else
            {
                Int64 offt = DuplicateBlock(newOwner);
                return new PGToBBoxUniqueIndex(newOwner, offt, _blockCode);
            }
        }


        private unsafe TreeEntryID GetPosition(PG key)
        {
            bool foundExact;
            return GetPosition(&key, out foundExact);
        }

        /// <summary>
        /// Values are stored as RGX_BoundingBox, 16 bytes per entry, and converted to BoundingBox
        /// only when returned.
        /// </summary>
        private unsafe void GetValue(TreeEntryID teid, out PG key, out RGX_BoundingBox value)
        {
            if (!IsValid(teid))
                throw new IndexOutOfRangeException();
            PG k;
            RGX_BoundingBox v;
            GetValue(teid, &k, &v);
            key = k;
            value = v;
        }

        /// <summary>
        /// Get value
        /// </summary>
        /// <param name="key">Key</param>
        /// <returns>Value, dies if key is not contained</returns>
        public unsafe BoundingBox GetValue(PG key)
        {
            // Throws KeyNotFoundException for a missing key.
            RGX_BoundingBox val;
            bool found = GetValue(&key, &val);
            if (!found)
                throw new KeyNotFoundException();
            return val.ToBoundingBox();
        }


        /// <summary>
        /// Get all key/value pairs in the index
        /// </summary>
        public IEnumerable<KeyValuePair<PG, BoundingBox>> GetAll()
        {
            // Three int.MinValue parts form a key below every stored key, so enumeration starts at
            // the first entry.
            PG key = new PG(int.MinValue, int.MinValue, int.MinValue);
            TreeEntryID teid = GetPosition(key);
            RGX_BoundingBox value = new RGX_BoundingBox();
            while (IsValid(teid))
            {
                GetValue(teid, out key, out value);
                yield return new KeyValuePair<PG, BoundingBox>(key, value.ToBoundingBox());

                teid = Next(teid);
            }
        }





        /// <summary>
        /// Comparison function for the keys of the tree, which consist of multi-byte records
        /// </summary>
        /// <param name="a">Left key</param>
        /// <param name="b">Right key</param>
        /// <returns>Usual</returns>
        protected override unsafe int CompareKeys(void* a, void* b)
        {
            PG* lA = (PG*)a;
            PG* lB = (PG*)b;
            // Ordering comes from PG.CompareTo; keys are 12 bytes, values 16, as given to the base
            // constructor.
            return lA->CompareTo(*lB);
        }



        internal unsafe bool ContainsKey(PG pg)
        {
            return base.ContainsKey(&pg);
        }


        /// <summary>
        /// Input enumerator
        /// </summary>
        private class InputEnumerator
        {
            IEnumerator<KeyValuePair<PG, BoundingBox>> _enumerator;

            /// <summary>
            /// Get enumerator
            /// </summary>
            /// <param name="data">Source data</param>
            public InputEnumerator(ICollection<KeyValuePair<PG, BoundingBox>> data)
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

                KeyValuePair<PG, BoundingBox> kvp = _enumerator.Current;
                *(PG*)keyBuffer = kvp.Key;
                *(RGX_BoundingBox*)valueBuffer = new RGX_BoundingBox(kvp.Value);
                return true;
            }
        }
    }
}
