/*
 * Indexes pairs of a 12-byte encoded string and a NameId as B-tree keys without values, so one
 * string holds a run of ids. BuildNew encodes and sorts the pairs by string bytes and then by
 * NameId before handing them to the base builder in that order. GetValues builds a search key from
 * the string and the id Int32.MinValue fields, positions on it and collects ids while the string
 * bytes still match. DuplicateTo copies the data block into a new owner, or creates an index at
 * offset -1 when there is none.
 */
using System;
using System.Collections.Generic;

namespace SymeLor.GeoMarketing.Backend.Geocoder
{
    /// <summary>
    /// Index from a trigram (three characters of a normalized name) to the name ids containing it;
    /// a trigram is stored in 12 bytes, enough for three characters in UTF-8.
    /// </summary>
    internal unsafe class TrigramToNameIdIndex : ProjectBTree
    {
        private int _stringLength;

        /// <summary>
        /// Every trigram key uses this fixed width, so FixedKey.Write pads or cuts each input to 12
        /// bytes.
        /// </summary>
        private const int TRIGRAM_LENGTH = 12;

        /// <summary>
        /// Unlike the other indexes, the width is not a parameter; the key size is the 12 trigram
        /// bytes plus one NameId, and the value size is 0.
        /// </summary>
        public TrigramToNameIdIndex(ProjectMember owner, Int64 offset, int blockCode)
            : base(owner, owner, offset, TRIGRAM_LENGTH + sizeof(NameId), 0, blockCode)
        {
            _stringLength = TRIGRAM_LENGTH;
        }

        protected override int CompareKeys(void* a, void* b)
        {
            // Compares the trigram bytes first and falls back to the NameId only when they are
            // equal, so all ids of one trigram sit in one sorted run.
            int cmp = FixedKey.Compare((byte*)a, (byte*)b, _stringLength);
            if (cmp != 0)
                return cmp;
            return ((NameId*)((byte*)a + _stringLength))->CompareTo(*(NameId*)((byte*)b + _stringLength));
        }

        /// <summary>
        /// Takes the entries in any order; they are stored sorted by trigram and name id.
        /// </summary>
        public void BuildNew(ICollection<KeyValuePair<string, NameId>> data, Transaction ta)
        {
            List<KeyValuePair<byte[], NameId>> entries = new List<KeyValuePair<byte[], NameId>>(data.Count);
            foreach (KeyValuePair<string, NameId> kvp in data)
            {
                byte[] key = new byte[_stringLength];
                fixed (byte* k = key)
                    FixedKey.Write(kvp.Key, k, _stringLength);
                entries.Add(new KeyValuePair<byte[], NameId>(key, kvp.Value));
            }
            // The list must be sorted by CompareEntries, the same order as CompareKeys, since the
            // builder receives the entries in list order.
            entries.Sort(CompareEntries);
            int next = 0;
            // The callback writes the trigram bytes and then the id right after them; it returns
            // false when next reaches the end of the list.
            BuildNew(entries.Count, 1.0f, delegate(void* keyBuffer, void* valueBuffer)
            {
                if (next >= entries.Count)
                    return false;
                byte[] key = entries[next].Key;
                for (int i = 0; i < _stringLength; i++)
                    ((byte*)keyBuffer)[i] = key[i];
                *(NameId*)((byte*)keyBuffer + _stringLength) = entries[next].Value;
                next++;
                return true;
            }, ta);
        }

        private int CompareEntries(KeyValuePair<byte[], NameId> a, KeyValuePair<byte[], NameId> b)
        {
            fixed (byte* ka = a.Key)
            fixed (byte* kb = b.Key)
            {
                int cmp = FixedKey.Compare(ka, kb, _stringLength);
                if (cmp != 0)
                    return cmp;
            }
            return a.Value.CompareTo(b.Value);
        }

        /// <summary>
        /// The name ids stored for the trigram, in ascending order; empty when the trigram is unknown.
        /// </summary>
        public List<NameId> GetValues(string trigram)
        {
            List<NameId> result = new List<NameId>();
            if (DataOffset < 0 || Count() == 0)
                return result;
            int keySize = _stringLength + sizeof(NameId);
            byte* search = stackalloc byte[keySize];
            byte* key = stackalloc byte[keySize];
            FixedKey.Write(trigram, search, _stringLength);
            *(NameId*)(search + _stringLength) = new NameId(Int32.MinValue, Int32.MinValue, 0);
            bool found;
            TreeEntryID teid = GetPosition(search, out found);
            while (IsValid(teid))
            {
                // The value pointer is null because no value bytes are stored; each id is read
                // from the key copy at offset 12.
                GetValue(teid, key, null);
                if (FixedKey.Compare(key, search, _stringLength) != 0)
                    break;
                result.Add(*(NameId*)(key + _stringLength));
                teid = Next(teid);
            }
            return result;
        }

        public TrigramToNameIdIndex DuplicateTo(ProjectMember newOwner)
        {
            if (DataOffset < 0)
                return new TrigramToNameIdIndex(newOwner, -1, _blockCode);
            Int64 offset = DuplicateBlock(newOwner);
            return new TrigramToNameIdIndex(newOwner, offset, _blockCode);
        }
    }
}
