using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SymeLor.GeoMarketing.LowLevelBackend
{
    /// <summary> One list element as it is stored in the cache. </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct Singlet<T> where T : struct
    {
        public T Value;
    }

    public sealed partial class CachedList<T>
    {
        public CachedList(CacheManager cm)
            : this(cm, null)
        {
        }

        public unsafe T this[int index]
        {
            get
            {
                CheckIndex(index, _count);
                Singlet<T> s;
                _cacheManager.ReadTo(_projectID, (long)index * _recordSize, &s, _recordSize);
                return s.Value;
            }
            set
            {
                CheckIndex(index, _count);
                Singlet<T> s;
                s.Value = value;
                _cacheManager.WriteFrom(_projectID, (long)index * _recordSize, &s, _recordSize);
            }
        }

        public void Add(T item)
        {
            CheckIndex(0, 1);
            _count++;
            this[_count - 1] = item;
        }

        public void Insert(int index, T item)
        {
            CheckIndex(index, _count + 1);
            long recordSize = _recordSize;
            _cacheManager.BlockCopy(_projectID, index * recordSize, _projectID, (index + 1) * recordSize, (_count - index) * recordSize, false);
            _count++;
            this[index] = item;
        }

        public int IndexOf(T item)
        {
            EqualityComparer<T> comparer = EqualityComparer<T>.Default;
            for (int i = 0; i < Count; i++)
                if (comparer.Equals(this[i], item))
                    return i;
            return -1;
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            for (int i = 0; i < Count; i++)
                array[arrayIndex + i] = this[i];
        }

        /// <summary>
        /// Splits first..last-1 around a randomly chosen element and returns the start of the upper
        /// part, which lies strictly between first and last.
        /// </summary>
        private int Partition(int first, int last)
        {
            IComparer<T> comparer = _comparer ?? Comparer<T>.Default;
            Swap(first, first + _random.Next(last - first));
            T pivot = this[first];
            int i = first - 1, j = last;
            while (true)
            {
                do i++; while (comparer.Compare(this[i], pivot) < 0);
                do j--; while (comparer.Compare(this[j], pivot) > 0);
                if (i >= j)
                    return j + 1;
                Swap(i, j);
            }
        }

        private void Swap(int a, int b)
        {
            T item = this[a];
            this[a] = this[b];
            this[b] = item;
        }

        private void CheckIndex(int index, int count)
        {
            if (_projectID < 0)
                throw new ObjectDisposedException("SymeLor::GeoMarketing::LowLevelBackend::CachedList");
            if (index < 0 || index >= count)
                throw new IndexOutOfRangeException();
        }
    }
}
