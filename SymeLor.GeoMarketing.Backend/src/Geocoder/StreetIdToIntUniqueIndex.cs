using System;
using System.Collections.Generic;

namespace SymeLor.GeoMarketing.Backend.Geocoder
{
    /// <summary>
    /// Unique index from a street id (postcode, city, part, street name) to the street's local
    /// index; the lookups by postcode, city and part walk the key order.
    /// </summary>
    internal unsafe class StreetIdToIntUniqueIndex : ProjectBTree
    {
        public StreetIdToIntUniqueIndex(ProjectMember owner, Int64 offset, int blockCode)
            : base(owner, owner, offset, sizeof(StreetId), sizeof(int), blockCode)
        {
        }

        protected override int CompareKeys(void* a, void* b)
        {
            return ((StreetId*)a)->CompareTo(*(StreetId*)b);
        }

        /// <summary>
        /// Takes the entries in any order; they are stored sorted by street id.
        /// </summary>
        public void BuildNew(ICollection<KeyValuePair<StreetId, int>> data, Transaction ta)
        {
            List<KeyValuePair<StreetId, int>> entries = new List<KeyValuePair<StreetId, int>>(data);
            entries.Sort(delegate(KeyValuePair<StreetId, int> a, KeyValuePair<StreetId, int> b) { return a.Key.CompareTo(b.Key); });
            int next = 0;
            BuildNew(entries.Count, 1.0f, delegate(void* keyBuffer, void* valueBuffer)
            {
                if (next >= entries.Count)
                    return false;
                *(StreetId*)keyBuffer = entries[next].Key;
                *(int*)valueBuffer = entries[next].Value;
                next++;
                return true;
            }, ta);
        }

        /// <summary>
        /// The value of the street id; -1 when it is not in the index.
        /// </summary>
        public int GetValue(StreetId key)
        {
            int value = -1;
            if (DataOffset < 0 || !GetValue(&key, &value))
                return -1;
            return value;
        }

        /// <summary>
        /// The entries with the given postcode and, where given, city, part and street name, in
        /// key order. Postcode, city and part lead the key, so the walk stops at the first
        /// entry with another of them.
        /// </summary>
        private List<KeyValuePair<StreetId, int>> Collect(int postcodeIndex, int? cityIndex, int? partIndex, int? streetNameIndex)
        {
            List<KeyValuePair<StreetId, int>> result = new List<KeyValuePair<StreetId, int>>();
            if (DataOffset < 0 || Count() == 0)
                return result;
            StreetId start = new StreetId(postcodeIndex, cityIndex ?? Int32.MinValue,
                cityIndex.HasValue ? (partIndex ?? Int32.MinValue) : Int32.MinValue, Int32.MinValue);
            bool found;
            TreeEntryID teid = GetPosition(&start, out found);
            while (IsValid(teid))
            {
                StreetId key;
                int value;
                GetValue(teid, &key, &value);
                if (key.PostcodeIndex != postcodeIndex
                    || (cityIndex.HasValue && key.CityIndex != cityIndex.Value)
                    || (partIndex.HasValue && key.PartIndex != partIndex.Value))
                    break;
                if (!streetNameIndex.HasValue || key.StreetNameIndex == streetNameIndex.Value)
                    result.Add(new KeyValuePair<StreetId, int>(key, value));
                teid = Next(teid);
            }
            return result;
        }

        public List<KeyValuePair<StreetId, int>> GetValuesP(int postcodeIndex)
        {
            return Collect(postcodeIndex, null, null, null);
        }

        public List<KeyValuePair<StreetId, int>> GetValuesPC(int postcodeIndex, int cityIndex)
        {
            return Collect(postcodeIndex, cityIndex, null, null);
        }

        /// <summary>
        /// A part index below 0 stands for every part of the city.
        /// </summary>
        public List<KeyValuePair<StreetId, int>> GetValuesPCP(int postcodeIndex, int cityIndex, int partIndex)
        {
            return Collect(postcodeIndex, cityIndex, partIndex < 0 ? (int?)null : partIndex, null);
        }

        /// <summary>
        /// Only the streets stored with exactly this part index, -1 included.
        /// </summary>
        public List<KeyValuePair<StreetId, int>> GetValuesPCP_Exact(int postcodeIndex, int cityIndex, int partIndex)
        {
            return Collect(postcodeIndex, cityIndex, partIndex, null);
        }

        public List<KeyValuePair<StreetId, int>> GetValuesPCN(int postcodeIndex, int cityIndex, int streetNameIndex)
        {
            return Collect(postcodeIndex, cityIndex, null, streetNameIndex);
        }

        public bool ContainsPCP(int postcodeIndex, int cityIndex, int partIndex)
        {
            return GetValuesPCP(postcodeIndex, cityIndex, partIndex).Count > 0;
        }

        public StreetIdToIntUniqueIndex DuplicateTo(ProjectMember newOwner)
        {
            if (DataOffset < 0)
                return new StreetIdToIntUniqueIndex(newOwner, -1, _blockCode);
            Int64 offset = DuplicateBlock(newOwner);
            return new StreetIdToIntUniqueIndex(newOwner, offset, _blockCode);
        }
    }
}
