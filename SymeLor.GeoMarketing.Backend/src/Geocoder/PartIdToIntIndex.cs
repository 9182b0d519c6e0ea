using System;
using System.Collections.Generic;

namespace SymeLor.GeoMarketing.Backend.Geocoder
{
    /// <summary>
    /// Index from a city part to the postcode indices it lies in; a key is the part id followed by
    /// one postcode index, so one part holds many values.
    /// </summary>
    internal unsafe class PartIdToIntIndex : ProjectBTree
    {
        private struct KeyStruct
        {
            public PartId Part;
            public Int32 Value;
        }

        public PartIdToIntIndex(ProjectMember owner, Int64 offset, int blockCode)
            : base(owner, owner, offset, sizeof(KeyStruct), 0, blockCode)
        {
        }

        protected override int CompareKeys(void* a, void* b)
        {
            KeyStruct* ka = (KeyStruct*)a;
            KeyStruct* kb = (KeyStruct*)b;
            int cmp = ka->Part.CompareTo(kb->Part);
            if (cmp != 0)
                return cmp;
            return ka->Value.CompareTo(kb->Value);
        }

        /// <summary>
        /// Takes the entries in any order; they are stored sorted by part id and value.
        /// </summary>
        public void BuildNew(ICollection<KeyValuePair<PartId, int>> data, Transaction ta)
        {
            List<KeyStruct> entries = new List<KeyStruct>(data.Count);
            foreach (KeyValuePair<PartId, int> kvp in data)
            {
                KeyStruct key = new KeyStruct();
                key.Part = kvp.Key;
                key.Value = kvp.Value;
                entries.Add(key);
            }
            entries.Sort(delegate(KeyStruct a, KeyStruct b) { return CompareKeys(&a, &b); });
            int next = 0;
            BuildNew(entries.Count, 1.0f, delegate(void* keyBuffer, void* valueBuffer)
            {
                if (next >= entries.Count)
                    return false;
                *(KeyStruct*)keyBuffer = entries[next];
                next++;
                return true;
            }, ta);
        }

        /// <summary>
        /// Entries from the first one of the city (and of the part, when partIndex is given) on,
        /// as long as they belong to it.
        /// </summary>
        private List<KeyStruct> Collect(int cityIndex, int? partIndex)
        {
            List<KeyStruct> result = new List<KeyStruct>();
            if (DataOffset < 0 || Count() == 0)
                return result;
            KeyStruct start = new KeyStruct();
            start.Part = new PartId(cityIndex, partIndex ?? Int32.MinValue);
            start.Value = Int32.MinValue;
            bool found;
            TreeEntryID teid = GetPosition(&start, out found);
            while (IsValid(teid))
            {
                KeyStruct key;
                GetValue(teid, &key, null);
                if (key.Part.CityIndex != cityIndex || (partIndex.HasValue && key.Part.PartIndex != partIndex.Value))
                    break;
                result.Add(key);
                teid = Next(teid);
            }
            return result;
        }

        public List<int> GetValueList(PartId pid)
        {
            List<int> result = new List<int>();
            foreach (KeyStruct key in Collect(pid.CityIndex, pid.PartIndex))
                result.Add(key.Value);
            return result;
        }

        public List<int> GetValues(PartId pid)
        {
            return GetValueList(pid);
        }

        /// <summary>
        /// The postcode indices of every part of the city, each once.
        /// </summary>
        public List<int> GetValues(int cityIndex)
        {
            List<int> result = new List<int>();
            foreach (KeyStruct key in Collect(cityIndex, null))
                if (!result.Contains(key.Value))
                    result.Add(key.Value);
            return result;
        }

        /// <summary>
        /// The part indices of the city, each once, ascending.
        /// </summary>
        public List<int> GetCityParts(int cityIndex)
        {
            List<int> result = new List<int>();
            foreach (KeyStruct key in Collect(cityIndex, null))
                if (result.Count == 0 || result[result.Count - 1] != key.Part.PartIndex)
                    result.Add(key.Part.PartIndex);
            return result;
        }

        public PartIdToIntIndex DuplicateTo(ProjectMember newOwner)
        {
            if (DataOffset < 0)
                return new PartIdToIntIndex(newOwner, -1, _blockCode);
            Int64 offset = DuplicateBlock(newOwner);
            return new PartIdToIntIndex(newOwner, offset, _blockCode);
        }
    }
}
