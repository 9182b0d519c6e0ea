/*
 * Maps string keys to lists of ImportObjectDescription values, storing the values as fixed-size
 * raw records in a temporary project opened through a CacheManager. In memory it keeps only each
 * key's offset and count. Assigning a list through the indexer appends its records at the end of
 * storage and remembers where they start. Reading returns an IODList view that reads or overwrites
 * each record by offset on every access. Reassigning a key appends new records and leaves the old
 * ones in place. Dispose closes the temporary project and empties the map.
 */
using System;
using System.Collections.Generic;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Backend
{
    public unsafe class ObjectOrderDictionary : IDisposable
    {
        /// <summary>
        /// Where a key's records lie in the temp project: the byte offset of the first record and
        /// the number of records. Both are -1 for a key assigned null.
        /// </summary>
        private struct OffsetCountPair
        {
            public long Offset;
            public int Count;

            public OffsetCountPair(long offset, int count)
            {
                Offset = offset;
                Count = count;
            }
        }

        /// <summary>
        /// Fixed-length view over one key's records. Nothing is cached: every access goes through
        /// the owner to storage, so values written by the indexer setter land directly in the
        /// project. Members that would change the length throw NotSupportedException.
        /// </summary>
        private class IODList : IList<ImportObjectDescription>
        {
            private ObjectOrderDictionary _ood;

            private long _offset;

            private int _count;

            public IODList(ObjectOrderDictionary ood, long offset, int count)
            {
                _ood = ood;
                _offset = offset;
                _count = count;
            }

            private ImportObjectDescription Get(int index)
            {
                if (index < 0 || index >= _count)
                    throw new IndexOutOfRangeException();
                return _ood.Get(_offset, index);
            }

            private void Set(int index, ImportObjectDescription iod)
            {
                if (index < 0 || index >= _count)
                    throw new IndexOutOfRangeException();
                _ood.Set(_offset, index, iod);
            }

            /// <summary>
            /// Reads and compares each record in turn, so a lookup costs up to Count storage reads.
            /// Returns -1 when no record matches.
            /// </summary>
            public int IndexOf(ImportObjectDescription item)
            {
                for (int i = 0; i < _count; ++i)
                {
                    if (Get(i).Equals(item))
                        return i;
                }
                return -1;
            }

            public void Insert(int index, ImportObjectDescription item)
            {
                throw new NotSupportedException();
            }

            public void RemoveAt(int index)
            {
                throw new NotSupportedException();
            }

            public ImportObjectDescription this[int index]
            {
                get
                {
                    return Get(index);
                }
                set
                {
                    Set(index, value);
                }
            }

            public void Add(ImportObjectDescription item)
            {
                throw new NotSupportedException();
            }

            public void Clear()
            {
                throw new NotSupportedException();
            }

            public bool Contains(ImportObjectDescription item)
            {
                return IndexOf(item) >= 0;
            }

            /// <summary>
            /// Has no bounds check of its own, so an array shorter than arrayIndex + Count makes
            /// the array write throw.
            /// </summary>
            public void CopyTo(ImportObjectDescription[] array, int arrayIndex)
            {
                for (int i = 0; i < _count; ++i)
                {
                    array[arrayIndex + i] = Get(i);
                }
            }

            public int Count
            {
                get { return _count; }
            }

            public bool IsReadOnly
            {
                get { return true; }
            }

            public bool Remove(ImportObjectDescription item)
            {
                throw new NotSupportedException();
            }

            private IEnumerator<ImportObjectDescription> Enumerate()
            {
                for (int i = 0; i < _count; ++i)
                {
                    yield return Get(i);
                }
            }

            public IEnumerator<ImportObjectDescription> GetEnumerator()
            {
                return Enumerate();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return Enumerate();
            }
        }


        private CacheManager _cacheManager;
        private int _projectID;
        private Dictionary<string, OffsetCountPair> _dictionary;
        /// <summary>
        /// Byte offset in the temp project where the next assigned list is appended. It only grows.
        /// </summary>
        private long _nextOffset;
        
        public ObjectOrderDictionary(CacheManager cm)
        {
            _cacheManager = cm;
            // Every record of every key lives in this project, and its id is needed for each read,
            // write and the final close.
            _projectID = cm.CreateTempProject();
            cm.SetLogName(_projectID, "Temp object order dictionary");
            _dictionary = new Dictionary<string, OffsetCountPair>();
            _nextOffset = 0;
        }

        public bool ContainsKey(string key)
        {
            return _dictionary.ContainsKey(key);
        }

        public IList<ImportObjectDescription> this[string key] 
        {
            get
            {
                // Uses the Dictionary indexer, so an unknown key throws KeyNotFoundException
                // instead of returning null.
                OffsetCountPair p = _dictionary[key];
                // A negative offset marks a key assigned null, so the getter returns null rather
                // than an empty list.
                if (p.Offset < 0)
                    return null;
                return new IODList(this, p.Offset, p.Count);
            }
            set
            {
                if (value == null)
                {
                    _dictionary[key] = new OffsetCountPair(-1, -1);
                    return;
                }
                // Example with record size S and _nextOffset 0: assigning a 3-item list stores (0,
                // 3), writes records at 0, S and 2S, and leaves _nextOffset at 3S.
                _dictionary[key] = new OffsetCountPair(_nextOffset, value.Count);
                for (int i = 0; i < value.Count; ++i)
                {
                    // Copied into a local so its address can be handed to WriteFrom as raw bytes
                    // of sizeof(ImportObjectDescription).
                    ImportObjectDescription iod = value[i];
                    _cacheManager.WriteFrom(_projectID, _nextOffset, &iod, sizeof(ImportObjectDescription));
                    _nextOffset += sizeof(ImportObjectDescription);
                }
            }
        }

        private ImportObjectDescription Get(long offset, int index)
        {
            ImportObjectDescription iod = new ImportObjectDescription();
            // Record i of a list starting at offset lies at offset + i * size. Its bytes are read
            // over a freshly created struct.
            _cacheManager.ReadTo(_projectID, offset + index * sizeof(ImportObjectDescription), &iod, sizeof(ImportObjectDescription));
            return iod;
        }

        private void Set(long offset, int index, ImportObjectDescription iod)
        {
            _cacheManager.WriteFrom(_projectID, offset + index * sizeof(ImportObjectDescription), &iod, sizeof(ImportObjectDescription));
        }

        public void Dispose()
        {
            if (_projectID >= 0)
            {
                _cacheManager.CloseProject(_projectID);
                // Resetting the id makes any later Dispose call skip closing the project again.
                _projectID = -1;
                _dictionary.Clear();
            }
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs only if Dispose was never called, since Dispose suppresses finalization.
        /// </summary>
        ~ObjectOrderDictionary()
        {
            Dispose();
        }
    }
}
