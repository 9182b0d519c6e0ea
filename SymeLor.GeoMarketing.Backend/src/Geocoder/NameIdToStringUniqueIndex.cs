/*
 * Keeps names under name ids in a B-tree whose values are byte buffers of one fixed length,
 * written and read through FixedKey. BuildNew fills a new tree through a callback that hands out
 * one entry per call. Lookups first check DataOffset, where a negative offset marks an index with
 * no block, and then answer empty. Range reads set the tree at a low start key and walk forward
 * with Next.
 */
using System;
using System.Collections.Generic;

namespace SymeLor.GeoMarketing.Backend.Geocoder
{
    /// <summary>
    /// Unique index from a name id to its name, the names stored with a fixed byte length.
    /// </summary>
    internal unsafe class NameIdToStringUniqueIndex : ProjectBTree
    {
        private int _stringLength;

        public NameIdToStringUniqueIndex(ProjectMember owner, Int64 offset, int blockCode, int stringLength)
            : base(owner, owner, offset, sizeof(NameId), stringLength, blockCode)
        {
            _stringLength = stringLength;
        }

        public int StringLength
        {
            get { return _stringLength; }
        }

        protected override int CompareKeys(void* a, void* b)
        {
            return ((NameId*)a)->CompareTo(*(NameId*)b);
        }

        /// <summary>
        /// Takes the entries sorted by name id, as Geocoder.InvertIndex gives them; of several names
        /// of one id only the first is kept.
        /// </summary>
        public void BuildNew(ICollection<KeyValuePair<NameId, string>> data, Transaction ta)
        {
            List<KeyValuePair<NameId, string>> entries = new List<KeyValuePair<NameId, string>>(data.Count);
            // An entry is dropped only when its key equals the entry kept just before it, so
            // duplicates go only when they lie next to each other, as in input sorted by id.
            foreach (KeyValuePair<NameId, string> kvp in data)
                if (entries.Count == 0 || !entries[entries.Count - 1].Key.Equals(kvp.Key))
                    entries.Add(kvp);
            int next = 0;
            // The callback writes the next key and its name into the buffers and returns false
            // once all entries are used.
            BuildNew(entries.Count, 1.0f, delegate(void* keyBuffer, void* valueBuffer)
            {
                if (next >= entries.Count)
                    return false;
                *(NameId*)keyBuffer = entries[next].Key;
                // The name takes exactly _stringLength bytes, the value size given to the base.
                FixedKey.Write(entries[next].Value, (byte*)valueBuffer, _stringLength);
                next++;
                return true;
            }, ta);
        }

        public bool ContainsKey(NameId key)
        {
            // With no stored block there is nothing to search, so no key is found.
            if (DataOffset < 0)
                return false;
            return ContainsKey(&key);
        }

        /// <summary>
        /// The name of the id; null when the id is not in the index.
        /// </summary>
        public string GetValue(NameId key)
        {
            if (DataOffset < 0)
                return null;
            // One value fits in this stack buffer because every stored name has the same fixed
            // length.
            byte* value = stackalloc byte[_stringLength];
            if (!GetValue(&key, value))
                return null;
            return FixedKey.Read(value, _stringLength);
        }

        public List<NameId> GetKeys()
        {
            List<NameId> result = new List<NameId>();
            if (DataOffset < 0 || Count() == 0)
                return result;
            // With object and part at Int32.MinValue the walk starts before the keys of any higher
            // object and goes on to the end of the tree.
            NameId start = new NameId(Int32.MinValue, Int32.MinValue, 0);
            bool found;
            TreeEntryID teid = GetPosition(&start, out found);
            while (IsValid(teid))
            {
                NameId key;
                GetValue(teid, &key, null);
                result.Add(key);
                teid = Next(teid);
            }
            return result;
        }

        /// <summary>
        /// All names stored for the object and part of pid (every alternative name index).
        /// </summary>
        public List<string> GetValues(PartId pid)
        {
            List<string> result = new List<string>();
            if (DataOffset < 0 || Count() == 0)
                return result;
            // The walk stops at the first key of another object or part: for pid (5, 2) and keys
            // (5,2,0), (5,2,1), (5,3,0) it returns two names.
            NameId start = new NameId(pid.CityIndex, pid.PartIndex, 0);
            byte* value = stackalloc byte[_stringLength];
            bool found;
            TreeEntryID teid = GetPosition(&start, out found);
            while (IsValid(teid))
            {
                NameId key;
                GetValue(teid, &key, value);
                if (key.ObjectIndex != pid.CityIndex || key.PartIndex != pid.PartIndex)
                    break;
                result.Add(FixedKey.Read(value, _stringLength));
                teid = Next(teid);
            }
            return result;
        }

        public NameIdToStringUniqueIndex DuplicateTo(ProjectMember newOwner)
        {
            // With no block the copy is another empty index at offset -1; otherwise the block is
            // duplicated for the new owner.
            if (DataOffset < 0)
                return new NameIdToStringUniqueIndex(newOwner, -1, _blockCode, _stringLength);
            Int64 offset = DuplicateBlock(newOwner);
            return new NameIdToStringUniqueIndex(newOwner, offset, _blockCode, _stringLength);
        }
    }
}
