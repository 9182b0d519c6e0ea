/*
 * Keeps items in a circular array so items can be added or removed at either end without shifting
 * the others, and the array doubles when it is full. _head is the first item, _tail is the slot
 * after the last item, and _length is the number of items; the enqueue and dequeue methods wrap
 * these indices at the array end. Enumeration reads by logical position from the head through
 * ElementAt, so it yields items front to back.
 */
namespace SymeLor.GeoMarketing.Shared
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    public class Deque<T> : IEnumerable<T>, IEnumerable
    {
        private const int DEFAULT_CAPACITY = 16;
        
        private T[] _array;

        private int _head;
        private int _tail;

        /// <summary>
        /// This count is needed because _head equals _tail both when the deque is empty and when it
        /// is full.
        /// </summary>
        private int _length;
        
        public Deque()
        {
            this._array = new T[DEFAULT_CAPACITY];
            this._head = 0;
            this._tail = 0;
            this._length = 0;
        }

        /// <summary>
        /// The collection is enumerated twice, once to size the array and once to fill it. Capacity
        /// doubles whenever the count reaches it, so it ends above the count: 15 items keep 16
        /// slots, but 16 items get 32.
        /// </summary>
        public Deque(IEnumerable<T> collection)
        {
            int count = 0;
            int capacity = DEFAULT_CAPACITY;

            foreach (T t in collection)
            {
                count++;
                if (count >= capacity)
                {
                    capacity = capacity << 1;
                }
            }

            this._array = new T[capacity];
            this._head = 0;
            this._tail = 0;
            this._length = 0;

            foreach (T t in collection)
            {
                this.EnqueueBack(t);
            }
        }

        public Deque(int capacity)
        {
            // The array has at least one slot, because Realloc grows by doubling and a zero-length
            // array would stay at zero.
            this._array = new T[Math.Max(capacity, 1)];
            this._head = 0;
            this._tail = 0;
            this._length = 0;
        }

        public int Count
        {
            get
            {
                return this._length;
            }
        }

        public void Clear()
        {
            this._head = 0;
            this._tail = 0;
            this._length = 0;
        }

        public bool Contains(T t)
        {
            int pos = this._head;

            for (int i = 0; i < this._length; i++)
            {
                // The index wraps before the read, since the walk from _head may pass the array
                // end.
                if (pos == this._array.Length)
                {
                    pos = 0;                    
                }

                // Uses EqualityComparer<T>.Default, so T needs no ordering.
                if (EqualityComparer<T>.Default.Equals(t, this._array[pos]))
                {
                    return true;
                }

                pos++;
            }

            return false;
        }

        public void CopyTo(T[] array, int index)
        {
            // Items are copied in up to two runs: from _head to the array end, then any wrapped
            // part from slot 0. For example, with 16 slots, head 14 and 5 items, 2 come from slots
            // 14–15 and 3 from slots 0–2.
            int lengthToCopy = Math.Min(this._length, this._array.Length - this._head);

            Array.Copy(this._array, this._head, array, index, lengthToCopy);

            if (lengthToCopy < this._length)
            {
                Array.Copy(this._array, 0, array, index + lengthToCopy, this._length - lengthToCopy);
            }
        }

        public void EnqueueBack(T t)
        {
            if (this._length == this._array.Length)
            {
                this.Realloc();
            }

            // _tail is the next free slot; after the write it wraps to 0 if it reaches the array
            // end.
            this._array[this._tail++] = t;
            this._length++;

            if (this._tail == this._array.Length)
            {
                this._tail = 0;
            }           
        }

        public void EnqueueFront(T t)
        {            
            if (this._length == this._array.Length)
            {
                this.Realloc();
            }

            // The new front goes in the slot before _head, which wraps to the last slot when _head
            // is 0; _tail is unchanged.
            this._head--;
            if (this._head == -1)
            {
                this._head = this._array.Length - 1;
            }

            this._array[this._head] = t;
            this._length++;
        }

        public T DequeueBack()
        {
            if (this._length == 0)
            {
                throw new InvalidOperationException();
            }

            // _tail steps back onto the last item, wrapping from 0 to the last slot, and that slot
            // is returned.
            this._tail--;
            if (this._tail == -1)
            {
                this._tail = this._array.Length - 1;
            }

            this._length--;

            return this._array[this._tail];
        }

        public T DequeueFront()
        {
            if (this._length == 0)
            {
                throw new InvalidOperationException();
            }

            // The item is read before _head moves past it.
            this._length--;

            T temp = this._array[this._head];
            this._head++;
            if (this._head == this._array.Length)
            {
                this._head = 0;
            }

            return temp;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return new Enumerator(this);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return new Deque<T>.Enumerator(this);
        }

        /// <summary>
        /// Add lets a collection initializer fill the deque, because the class implements
        /// IEnumerable; it appends at the back.
        /// </summary>
        public void Add(T item)
        {
            this.EnqueueBack(item);
        }

        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        private class Enumerator : IEnumerator<T>
        {
            private Deque<T> _deque;
            private int _pos;

            public Enumerator(Deque<T> deque)
            {
                this._deque = deque;
                // A position of -1 means the enumerator is before the first item, so the first
                // MoveNext goes to position 0.
                this._pos = -1;
            }

            object IEnumerator.Current
            {
                get 
                {
                    return this._deque.ElementAt(this._pos); 
                }
            }

            #region IEnumerator<T> Members

            public T Current
            {
                get
                {
                    return this._deque.ElementAt(this._pos);
                }
            }

            #endregion

            #region IDisposable Members

            public void Dispose()
            {
                GC.SuppressFinalize(this);
            }

            #endregion

            #region IEnumerator Members
            
            public bool MoveNext()
            {
                this._pos++;
                // The check uses the live Count, so changes made during enumeration move the
                // stopping point.
                return this._pos < this._deque.Count;
            }

            public void Reset()
            {
                this._pos = -1;                
            }

            #endregion
        }

        private T ElementAt(int pos)
        {
            if (pos >= this._length || pos < 0)
            {
                throw new IndexOutOfRangeException();
            }

            // pos and _head are each below the array length, so their sum overshoots by less than
            // one array length and one subtraction wraps it. For example, 8 slots, head 6 and pos
            // 3 give 9, which becomes slot 1.
            pos += this._head;

            if (pos >= this._array.Length)
            {
                pos -= this._array.Length;
            }

            return this._array[pos];
        }

        private void Realloc()
        {
            // Doubling keeps _head in place: the run from _head to the old end is copied to the
            // same indices, and the wrapped run from 0 to _tail moves to just past the old end.
            // For example, with 4 full slots and head 2, slots 0–1 move to 4–5 and tail becomes 6.
            T[] newArray = new T[this._array.Length * 2];

            if (this._head < this._tail)
            {
                Array.Copy(this._array, this._head, newArray, this._head, this._length);
            }
            else
            {
                // Copy from head to end of array
                Array.Copy(this._array, this._head, newArray, this._head, this._array.Length - this._head);

                // Copy from start of array up to tail
                Array.Copy(this._array, 0, newArray, this._array.Length, this._tail);
                this._tail += this._array.Length;
            }

            this._array = newArray;
        }
    }
}
