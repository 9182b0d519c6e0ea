using System;
using System.Collections.Generic;
using System.Drawing;

namespace SymeLor.GeoMarketing.Backend.Geocoder
{
    /// <summary>
    /// PG key to Point, unique index, adopting the same API as ProjectBTree
    /// </summary>
    internal class PGToPointUniqueIndex : ProjectBTree
    {

        /// <summary>
        /// Open
        /// </summary>
        /// <param name="owner">Owner</param>
        /// <param name="offset">Offset</param>
        public PGToPointUniqueIndex(ProjectMember owner, Int64 offset, int blockCode) :
            base(owner, owner, offset, 12, 8, blockCode)
        { }


        /// <summary>
        /// Build new index
        /// </summary>
        /// <param name="data">Source data</param>
        public unsafe void BuildNew(ICollection<KeyValuePair<PG, Point>> data, Transaction ta)
        {
            // The whole collection is handed over with its count; the base builder pulls entries
            // one by one through the delegate, so the enumeration order of data is the order the
            // tree receives them.
            BuildNew(data.Count, 1, new NextElementDelegate(new InputEnumerator(data).GetNextElement), ta);
        }



        /// <summary>
        /// Duplicate
        /// </summary>
        /// <param name="newOwner">New owner</param>
        /// <returns>Duplicate</returns>
        public PGToPointUniqueIndex DuplicateTo(ProjectMember newOwner)
        {
            // A negative data offset marks an index that has no data block yet, so the copy is
            // opened empty rather than copying a block.
            if (DataOffset < 0)
                return new PGToPointUniqueIndex(newOwner, -1, _blockCode);
            else
            {
                // The block is copied into the new owner first, and the copy is opened at the
                // offset returned for it.
                Int64 offt = DuplicateBlock(newOwner);
                return new PGToPointUniqueIndex(newOwner, offt, _blockCode);
            }
        }


        private unsafe TreeEntryID GetPosition(PG key)
        {
            bool foundExact;
            return GetPosition(&key, out foundExact);
        }

        /// <summary>
        /// Throws IndexOutOfRangeException for an invalid entry id, so callers must check IsValid
        /// before reading.
        /// </summary>
        private unsafe void GetValue(TreeEntryID teid, out PG key, out Point value)
        {
            if (!IsValid(teid))
                throw new IndexOutOfRangeException();
            PG k;
            Point v;
            GetValue(teid, &k, &v);
            key = k;
            value = v;
        }

        /// <summary>
        /// Get value
        /// </summary>
        /// <param name="key">Key</param>
        /// <returns>Value, dies if key is not contained</returns>
        public unsafe Point GetValue(PG key)
        {
            // Throws KeyNotFoundException when the key is absent, rather than returning an empty
            // point.
            Point val;
            bool found = GetValue(&key, &val);
            if (!found)
                throw new KeyNotFoundException();
            return val;
        }


        /// <summary>
        /// Get all key/value pairs in the index
        /// </summary>
        public IEnumerable<KeyValuePair<PG, Point>> GetAll()
        {
            // A key of three int.MinValue parts sorts before every stored key, so the walk starts
            // at the first entry.
            PG key = new PG(int.MinValue, int.MinValue, int.MinValue);
            TreeEntryID teid = GetPosition(key);
            Point value = new System.Drawing.Point();
            while (IsValid(teid))
            {
                GetValue(teid, out key, out value);
                yield return new KeyValuePair<PG, Point>(key, value);

                teid = Next(teid);
            }
        }


        /// <summary>
        /// Get all key/value pairs in the index. This will skip overview points contained in the unrestricted
        /// postcode and place records (i.e. those without a zip filter)
        /// </summary>
        public IEnumerable<KeyValuePair<PG, Point>> GetAll_SkipOverview()
        {
            // Starting with a postcode index of 0 skips every entry whose postcode index is
            // negative; those entries are read in the second pass instead.
            PG key = new PG(0, int.MinValue, int.MinValue);
            TreeEntryID teid = GetPosition(key);
            Point value = new System.Drawing.Point();
            // Records each city and part pair met in the first pass, so the second pass returns
            // only parts never seen with a postcode.
            Dictionary<PartId, bool> partSeen = new Dictionary<PartId, bool>();
            // A city index of -1 marks that no city-level record is being held back.
            var prevRecord = new KeyValuePair<PG, Point>(new PG(-1, -1, -1), Point.Empty);
            while (IsValid(teid))
            {
                GetValue(teid, out key, out value);

                partSeen[new PartId(key.CityIndex, key.PartIndex)] = true;

                // A held city-level record (part index below zero) is returned only once the city
                // index changes, so it follows that city's part records instead of preceding them.
                if (key.CityIndex != prevRecord.Key.CityIndex && prevRecord.Key.CityIndex >= 0)
                {
                    yield return prevRecord;
                    prevRecord = new KeyValuePair<PG, Point>(new PG(-1, -1, -1), Point.Empty);
                }
                // An entry with a negative part index is held back; any other entry is returned at
                // once.
                if (key.PartIndex < 0)
                {
                    if (prevRecord.Key.CityIndex >= 0)
                        yield return prevRecord;
                    prevRecord = new KeyValuePair<PG, Point>(key, value);
                }
                else
                    yield return new KeyValuePair<PG, Point>(key, value);

                teid = Next(teid);
            }
            // Returns the last held record, which has no following city change to release it.
            if (prevRecord.Key.CityIndex >= 0)
            {
                yield return prevRecord;
                prevRecord = new KeyValuePair<PG, Point>(new PG(-1, -1, -1), Point.Empty);
            }

            // second part, entries for suburb parts in cities without any postcode entries
            key = new PG(int.MinValue, int.MinValue, int.MinValue);
            // The second walk starts again at the very first key and stops at the first
            // non-negative postcode index, so it covers only entries with a negative postcode
            // index.
            teid = GetPosition(key);
            while (IsValid(teid))
            {
                GetValue(teid, out key, out value);
                if (key.PostcodeIndex >= 0)
                    break;

                if (!partSeen.ContainsKey(new PartId(key.CityIndex, key.PartIndex)))
                {
                    // Same hold-back rule as in the first pass: a city-level record follows the
                    // part records of its city.
                    if (key.CityIndex != prevRecord.Key.CityIndex && prevRecord.Key.CityIndex >= 0)
                    {
                        yield return prevRecord;
                        prevRecord = new KeyValuePair<PG, Point>(new PG(-1, -1, -1), Point.Empty);
                    }
                    if (key.PartIndex < 0)
                        prevRecord = new KeyValuePair<PG, Point>(key, value);
                    else
                        yield return new KeyValuePair<PG, Point>(key, value);
                }

                teid = Next(teid);
            }
            if (prevRecord.Key.CityIndex >= 0)
            {
                yield return prevRecord;
                prevRecord = new KeyValuePair<PG, Point>(new PG(-1, -1, -1), Point.Empty);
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
            // Tree order is defined entirely by PG.CompareTo; the key size passed to the base must
            // stay 12 bytes to match the PG layout.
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
            IEnumerator<KeyValuePair<PG, Point>> _enumerator;

            /// <summary>
            /// Get enumerator
            /// </summary>
            /// <param name="data">Source data</param>
            public InputEnumerator(ICollection<KeyValuePair<PG, Point>> data)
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

                KeyValuePair<PG, Point> kvp = _enumerator.Current;
                *(PG*)keyBuffer = kvp.Key;
                *(Point*)valueBuffer = kvp.Value;
                return true;
            }
        }
    }
}
