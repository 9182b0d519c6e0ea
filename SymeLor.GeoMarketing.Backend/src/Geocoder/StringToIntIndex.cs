/*
 * Maps fixed-width byte keys built from strings to int values in a ProjectBTree. BuildNew encodes
 * every entry with FixedKey, sorts the entries with the same byte comparison the tree uses in
 * CompareKeys, and streams them into the base builder. Lookups encode the query string into a
 * stack buffer of the same width and ask the base tree. A negative DataOffset stands for an index
 * with no data block, and the readers then return false, -1 or an empty list. GetPrefixValues
 * walks the tree in key order from a found position and stops at the first key that no longer
 * matches.
 */
using System;
using System.Collections.Generic;

namespace SymeLor.GeoMarketing.Backend.Geocoder
{
    /// <summary>
    /// Unique index from a string (postcode) to an int, the strings stored with a fixed byte length.
    /// </summary>
    internal unsafe class StringToIntIndex : ProjectBTree
    {
        private int _stringLength;

        /// <summary>
        /// The base receives the key width stringLength and sizeof(int) for the stored value; the
        /// width is also kept here because every encode, compare and copy below depends on it.
        /// </summary>
        public StringToIntIndex(ProjectMember owner, Int64 offset, int blockCode, int stringLength)
            : base(owner, owner, offset, stringLength, sizeof(int), blockCode)
        {
            _stringLength = stringLength;
        }

        public int StringLength
        {
            get { return _stringLength; }
        }

        /// <summary>
        /// Must order keys exactly as CompareEntries does, since BuildNew hands the entries over
        /// already sorted by that comparison.
        /// </summary>
        protected override int CompareKeys(void* a, void* b)
        {
            return FixedKey.Compare((byte*)a, (byte*)b, _stringLength);
        }

        /// <summary>
        /// Takes the entries in any order; they are stored sorted by the bytes of their key.
        /// </summary>
        public void BuildNew(ICollection<KeyValuePair<string, int>> data, Transaction ta)
        {
            List<KeyValuePair<byte[], int>> entries = new List<KeyValuePair<byte[], int>>(data.Count);
            foreach (KeyValuePair<string, int> kvp in data)
            {
                byte[] key = new byte[_stringLength];
                fixed (byte* k = key)
                    FixedKey.Write(kvp.Key, k, _stringLength);
                entries.Add(new KeyValuePair<byte[], int>(key, kvp.Value));
            }
            entries.Sort(CompareEntries);
            // next is shared with the callback and counts the entries already handed over; the
            // callback returns false once all of them are written.
            int next = 0;
            BuildNew(entries.Count, 1.0f, delegate(void* keyBuffer, void* valueBuffer)
            {
                if (next >= entries.Count)
                    return false;
                byte[] key = entries[next].Key;
                for (int i = 0; i < _stringLength; i++)
                    ((byte*)keyBuffer)[i] = key[i];
                *(int*)valueBuffer = entries[next].Value;
                next++;
                return true;
            }, ta);
        }

        private int CompareEntries(KeyValuePair<byte[], int> a, KeyValuePair<byte[], int> b)
        {
            fixed (byte* ka = a.Key)
            fixed (byte* kb = b.Key)
                return FixedKey.Compare(ka, kb, _stringLength);
        }

        public bool ContainsKey(string key)
        {
            if (DataOffset < 0)
                return false;
            byte* buffer = stackalloc byte[_stringLength];
            FixedKey.Write(key, buffer, _stringLength);
            return ContainsKey(buffer);
        }

        /// <summary>
        /// The value of the key; throws when the key is not in the index.
        /// </summary>
        public int GetValue(string key)
        {
            int value = GetValue_NoExc(key);
            // -1 can also be a stored value, so a -1 result only raises KeyNotFoundException when
            // ContainsKey confirms the key is absent; a stored -1 is returned as it is.
            if (value == -1 && !ContainsKey(key))
                throw new KeyNotFoundException(key);
            return value;
        }

        /// <summary>
        /// The value of the key; -1 when the key is not in the index.
        /// </summary>
        public int GetValue_NoExc(string key)
        {
            if (DataOffset < 0)
                return -1;
            byte* buffer = stackalloc byte[_stringLength];
            FixedKey.Write(key, buffer, _stringLength);
            int value = -1;
            if (!GetValue(buffer, &value))
                return -1;
            return value;
        }

        /// <summary>
        /// The keys are read through GetPrefixValues and copied into a new list, with the values
        /// dropped.
        /// </summary>
        public IEnumerable<string> GetKeys()
        {
            List<string> keys = new List<string>();
            foreach (KeyValuePair<string, int> kvp in GetPrefixValues(""))
                keys.Add(kvp.Key);
            return keys;
        }

        /// <summary>
        /// All entries whose key begins with prefix, in key order.
        /// </summary>
        public IEnumerable<KeyValuePair<string, int>> GetPrefixValues(string prefix)
        {
            List<KeyValuePair<string, int>> result = new List<KeyValuePair<string, int>>();
            if (DataOffset < 0 || Count() == 0)
                return result;
            byte* prefixKey = stackalloc byte[_stringLength];
            byte* key = stackalloc byte[_stringLength];
            FixedKey.Write(prefix, prefixKey, _stringLength);
            // prefixLength limits the StartsWith test below to the number of bytes
            // FixedKey.ByteLength reports for the prefix.
            int prefixLength = FixedKey.ByteLength(prefix, _stringLength);
            bool found;
            TreeEntryID teid = GetPosition(prefixKey, out found);
            while (IsValid(teid))
            {
                int value = 0;
                GetValue(teid, key, &value);
                // Keys come in ascending order, so the first key that does not start with the
                // prefix ends the run; for prefix 12 over 12345, 12999 and 13000 the loop collects
                // two entries and stops at 13000.
                if (!FixedKey.StartsWith(key, prefixKey, prefixLength))
                    break;
                result.Add(new KeyValuePair<string, int>(FixedKey.Read(key, _stringLength), value));
                teid = Next(teid);
            }
            return result;
        }

        public StringToIntIndex DuplicateTo(ProjectMember newOwner)
        {
            // An index without a data block is copied as another one at offset -1 instead of
            // duplicating a block.
            if (DataOffset < 0)
                return new StringToIntIndex(newOwner, -1, _blockCode, _stringLength);
            Int64 offset = DuplicateBlock(newOwner);
            return new StringToIntIndex(newOwner, offset, _blockCode, _stringLength);
        }
    }
}
