/*
 * Keeps a list of value-type records in a temporary project opened through CacheManager instead of
 * in managed memory. Records sit back to back, each sizeof(Singlet<T>) bytes, so record i starts
 * at byte i * _recordSize. _count holds the logical length. Removal shifts the later bytes down
 * with BlockCopy, growth zero-fills the new records with FillBlock, and Clear only resets the
 * count. Most members throw ObjectDisposedException once _projectID is -1, which marks a closed
 * project. Sort is a quicksort over half-open ranges driven by Partition.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SymeLor.GeoMarketing.LowLevelBackend
{
    public sealed partial class CachedList<T> : IDisposable, IList<T> where T : struct
    {
        // Specialized version of our standard List(T), which can contain
        //   a huge number of records (e.g. >1GB of memory).
        private CacheManager _cacheManager;
        /// <summary>
        /// Handle of this list's temporary project; -1 means the project is closed and the list is
        /// disposed.
        /// </summary>
        private int _projectID;
        private int _count;
        /// <summary>
        /// Bytes per record, used as the stride for every byte offset into the project.
        /// </summary>
        private int _recordSize;
        private Random _random;
        private IComparer<T> _comparer;

        public int Count
        {
            get
            {
                if (_projectID < 0)
                {
                    throw new ObjectDisposedException("SymeLor::GeoMarketing::LowLevelBackend::CachedList");
                }
                return _count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        public unsafe CachedList(CacheManager cm, IComparer<T> comparer)
        {
            _cacheManager = cm;
            int projectId;
            // Each list gets its own temporary project, so lists never share storage.
            projectId = cm.CreateTempProject();
            _projectID = projectId;
            _cacheManager.SetLogName(projectId, "Temp cached list");
            _count = 0;
            _recordSize = sizeof(Singlet<T>);
            _random = new Random();
            _comparer = comparer;
        }
        private void ReleaseProject()
        {
            int projectId = _projectID;
            // The guard makes repeated calls harmless, because the first call sets the handle to
            // -1.
            if (projectId >= 0)
            {
                _cacheManager.CloseProject(projectId);
                _projectID = -1;
                _count = 0;
            }
        }

        public void Clear()
        {
            if (_projectID < 0)
            {
                throw new ObjectDisposedException("SymeLor::GeoMarketing::LowLevelBackend::CachedList");
            }
            // Stored bytes are kept; a later MinimumResize zero-fills from the new count, so old
            // records do not reappear.
            _count = 0;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool Contains(T item)
        {
            int flag;
            if (this.IndexOf(item) < 0)
            {
                flag = 0;
            }
            else
            {
                flag = 1;
            }
            return (byte)flag != 0;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool Remove(T item)
        {
            if (_projectID < 0)
            {
                throw new ObjectDisposedException("SymeLor::GeoMarketing::LowLevelBackend::CachedList");
            }
            int index = this.IndexOf(item);
            if (index >= 0)
            {
                this.RemoveAt(index);
                return true;
            }
            return false;
        }

        public void RemoveAt(int index)
        {
            long recordSize;
            int projectId = _projectID;
            if (projectId < 0)
            {
                throw new ObjectDisposedException("SymeLor::GeoMarketing::LowLevelBackend::CachedList");
            }
            if (index >= 0)
            {
                int count = _count;
                if (index < count)
                {
                    // recordSize is a long, so the offset products below are computed in 64 bits
                    // and do not overflow int for huge lists. For example, index 2, count 5 and
                    // 8-byte records copy 16 bytes from offset 24 to offset 16.
                    recordSize = _recordSize;
                    _cacheManager.BlockCopy(projectId, (index + 1) * recordSize, projectId, index * recordSize, (count - index - 1) * recordSize, false);
                    this._count = this._count - 1;
                    return;
                }
            }
            // Reached for a negative index or one at or past _count.
            throw new IndexOutOfRangeException();
        }

        public void Sort()
        {
            this.Sort(0, _count);
        }

        /// <summary>
        /// Sorts the half-open range [first, last). Each pass partitions, recurses only on the left
        /// part and then loops on the right part. For example, Sort(0,5) with split 3 recurses on
        /// [0,3) and continues with [3,5). A negative split ends the pass, and ranges shorter than
        /// 2 are already sorted.
        /// </summary>
        private void Sort(int first, int last)
        {
            while (last - first >= 2)
            {
                int splitIndex;
                splitIndex = this.Partition(first, last);
                if (splitIndex < 0)
                {
                    break;
                }
                this.Sort(first, splitIndex);
                first = splitIndex;
                if (last - splitIndex < 2)
                {
                    break;
                }
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            if (this._projectID < 0)
            {
                throw new ObjectDisposedException("SymeLor::GeoMarketing::LowLevelBackend::CachedList");
            }
            return new CachedListEnumerator<T>(this);
        }

        public IEnumerator GetUntypedEnumerator()
        {
            return this.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetUntypedEnumerator();
        }

        /// <summary>
        /// Only grows the list. A count at or below _count does nothing. For example, going from 3
        /// to 5 records of 8 bytes zero-fills 16 bytes at offset 24, and the long locals keep this
        /// arithmetic in 64 bits.
        /// </summary>
        public void MinimumResize(int count)
        {
            long recordSize;
            long oldCount;
            int currentCount;
            int projectId = this._projectID;
            if (this._projectID < 0)
            {
                throw new ObjectDisposedException("SymeLor::GeoMarketing::LowLevelBackend::CachedList");
            }
            currentCount = _count;
            if (count > currentCount)
            {
                oldCount = currentCount;
                recordSize = _recordSize;
                _cacheManager.FillBlock(projectId, recordSize * oldCount, (count - oldCount) * recordSize, 0);
                _count = count;
            }
        }

        protected void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // With disposing false nothing is released.
            if (disposing)
            {
                int projectId = _projectID;
                if (_projectID >= 0)
                {
                    _cacheManager.CloseProject(projectId);
                    _projectID = -1;
                    _count = 0;
                }
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
