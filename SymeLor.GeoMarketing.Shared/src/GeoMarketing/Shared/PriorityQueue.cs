namespace SymeLor.GeoMarketing.Shared
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A generic implementation of a priority queue,
    /// based on the binary heap ADT.
    /// </summary>    
    /// <typeparam name="P">Type of priority</typeparam>
    /// <typeparam name="O">Element type</typeparam> 
    /// <remarks>
    /// <para>This generic priority queue is dynamic.  The initial arrays 
    /// are small, but they will grow in size as more elements are 
    /// inserted.</para>
    /// </remarks>
    public class PriorityQueue<P, O> where P : IComparable<P>
    {
        /// <summary>
        /// Initial number of elements that the priority queue can contain
        /// before the internal arrays need to be resized.
        /// </summary>
        private const int INITIAL_SIZE = 32;

        /// <summary>
        /// True if the queue has an ascending order, false otherwise.
        /// </summary>
        private bool _ascending;

        /// <summary>
        /// The backing store for the heap.
        /// </summary>
        /// <remarks>
        /// Can be null if an external list was supplied.
        /// </remarks>
        private KeyValuePair<P, O>[] _heap;

        /// <summary>
        /// A reference to an external list to be used for the heap, or null.
        /// </summary>
        private IList<KeyValuePair<P, O>> _externalList;

        /// <summary>
        /// A reference to either the internal heap array, or the external heap list. 
        /// Used for generic accesses (get/set).
        /// </summary>
        private IList<KeyValuePair<P, O>> _data;

        /// <summary>
        /// The actual number of elements stored within the external heap 
        /// list/either the internal heap array.
        /// </summary>
        private int _count;

        /// <summary>
        /// Constructs a new PriorityQueue.
        /// </summary>
        /// <param name="ascending">True if queue is ascending, false if queue is descending</param>        
        public PriorityQueue(bool ascending)
        {
            this._ascending = ascending;
            this._heap = new KeyValuePair<P, O>[INITIAL_SIZE];
            this._externalList = null;
            this._data = this._heap;
            this._count = 0;
        }

        /// <summary>
        /// Constructs a new PriorityQueue.
        /// </summary>
        /// <param name="ascending">True if queue is ascending, false if queue is descending</param>        
        /// <param name="externalMemory">
        /// An external memory to use as the data source for storing the elements in the 
        /// queue.
        /// </param>
        public PriorityQueue(bool ascending, IList<KeyValuePair<P, O>> externalMemory)
        {
            this._ascending = ascending;            
            this._heap = null;
            this._externalList = externalMemory;
            this._data = this._externalList;
            this._count = 0;
            // Any elements already in the supplied list are discarded, so the queue always starts
            // empty and the list length tracks the count from then on.
            this._externalList.Clear();            
        }

        /// <summary>
        /// Gets the number of elements contained in the PriorityQueue.
        /// </summary>
        public int Count
        {
            get
            {
                return this._count;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this queue is ascending.
        /// </summary>
        public bool Ascending
        {
            get
            {
                return this._ascending;
            }
        }

        /// <summary>
        /// Enumerates over all the elements managed by the heap.
        /// </summary>
        /// <returns>An enumeration of all the elements managed by the heap</returns>        
        public IEnumerable<Item> EnumerateAll()
        {
            for (int i = 0; i < this._count; i++)
            {
                // Yields the items in heap array order, not priority order; the index can be
                // handed to UpdateItem or RaiseItemPriority.
                yield return new Item(this._data[i].Key, this._data[i].Value, i);
            }
        }

        /// <summary>
        /// Updates an item, preserving it's priority.  
        /// </summary>
        /// <param name="internalIndex">The item's internal index on the heap</param>
        /// <param name="newObject">The new object to store</param>        
        public void UpdateItem(int internalIndex, O newObject)
        {
            // The priority is kept, so the heap order is unchanged and no sifting is needed.
            this._data[internalIndex] = new KeyValuePair<P, O>(this._data[internalIndex].Key, newObject);
        }

        /// <summary>
        /// Raises the item's priority (and thus preserving the priority queue) after the
        /// item has been updated.  Throws an exception if the new priority is raised
        /// in the wrong direction.
        /// </summary>
        /// <param name="internalIndex">The item's internal index on the heap</param>        
        /// <param name="newPriority">The item's new priority</param>        
        /// <param name="newObject">The item's new object</param>
        public void RaiseItemPriority(int internalIndex, P newPriority, O newObject)
        {
            if (this._ascending)
            {
                // In an ascending queue the smallest key is at the front, so raising priority
                // means the key may only stay the same or get smaller; a larger key would need a
                // sift down, which this method never does.
                if (newPriority.CompareTo(this._data[internalIndex].Key) > 0)
                {
                    throw new ArgumentException();
                }
            }
            else
            {
                // In a descending queue the largest key is at the front, so the new key must not
                // be smaller than the old one.
                if (newPriority.CompareTo(this._data[internalIndex].Key) < 0)
                {
                    throw new ArgumentException();
                }
            }

            this._data[internalIndex] = new KeyValuePair<P, O>(newPriority, newObject);

            // The only move made is upward, which is correct only because the direction check
            // above has passed.
            this.HeapifyUp(internalIndex);
        }

        /// <summary>
        /// Enqueues a new object with a given priority.
        /// </summary>
        /// <param name="priority">The priority</param>
        /// <param name="obj">The object</param>        
        public void Enqueue(P priority, O obj)
        {
            // Only the internal array can run out of room; an external list grows through Add in
            // Enqueue itself.
            if (this._heap != null && this._count == this._heap.Length)
            {
                this.Realloc();
            }

            int i = this._count;

            if (this._heap != null)
            {
                this._heap[this._count++] = new KeyValuePair<P, O>(priority, obj);
            }
            else
            {
                // With an external list the slot is appended first, so the list always has exactly
                // count entries and the sift loop can index every position.
                this._externalList.Add(new KeyValuePair<P, O>(priority, obj));
                this._count++;
            }

            // Sift-up by shifting parents down one level instead of swapping; the new pair is
            // written once, at the slot where the loop stops.
            while (i > 0 && this.Compare(this._data[Parent(i)].Key, priority) > 0)
            {
                this._data[i] = this._data[Parent(i)];
                i = this.Parent(i);
            }

            this._data[i] = new KeyValuePair<P, O>(priority, obj);
        }

        /// <summary>
        /// Reallocs the heap, if needed.
        /// </summary>
        private void Realloc()
        {
            if (this._heap != null)
            {
                KeyValuePair<P, O>[] temp = new KeyValuePair<P, O>[this._heap.Length * 2];
                Array.Copy(this._heap, temp, this._heap.Length);
                this._heap = temp;
                this._data = this._heap;
            }
            else
            {
                // Reached only when no internal array exists, and Enqueue never calls this method
                // in that case.
                this._externalList.Add(default(KeyValuePair<P, O>));
            }
        }

        /// <summary>
        /// Peeks at the value in the front of the queue.
        /// </summary>
        /// <returns>The object at the front of the queue</returns>
        /// <exception cref="IndexOutOfRangeException">Thrown if the queue is empty</exception>       
        public KeyValuePair<P, O> Peek()
        {
            if (this._count == 0)
            {
                throw new IndexOutOfRangeException();
            }

            return this._data[0];
        }

        /// <summary>
        /// Removes and returns the item in the front of the queue.
        /// </summary>
        /// <returns>The object at the front of the queue</returns>
        /// <exception cref="IndexOutOfRangeException">Thrown if the queue is empty</exception>           
        public KeyValuePair<P, O> Dequeue()
        {            
            if (this._count == 0)
            {
                throw new IndexOutOfRangeException();
            }

            KeyValuePair<P, O> top = this._data[0];

            // With a single element there is nothing to move into the root and nothing to sift.
            if (this._count == 1)
            {
                if (this._heap != null)
                {
                    this._heap[0] = default(KeyValuePair<P, O>);
                }
                else
                {
                    this._externalList.RemoveAt(0);
                }

                this._count = 0;

                return top;
            }

            // Moves the last element into the root, clears the old last slot so no reference is
            // left behind, and then sifts the new root down.
            this._data[0] = this._data[this._count - 1];
            this._data[this._count - 1] = default(KeyValuePair<P, O>);
            this._count--;

            if (this._externalList != null)
            {
                // Keeps the external list length equal to the count by dropping the slot that was
                // just cleared.
                this._externalList.RemoveAt(this._count);
            }

            this.HeapifyDown(0);

            return top;
        }

        /// <summary>
        /// Clears the priority queue.
        /// </summary>        
        public void Clear()
        {
            this._count = 0;

            if (this._heap != null)
            {
                // Clears every slot of the array, not only the used ones, so no stored objects
                // stay referenced.
                Array.Clear(this._heap, 0, this._heap.Length);
            }
            else
            {
                this._externalList.Clear();
            }
        }

        /// <summary>
        /// Changes the priority of an item and updates the queue.  If the item
        /// is not found within the queue, the item is enqueued with the new priority
        /// if <c>addIfNotFound</c> is true.
        /// </summary>
        /// <param name="newPriority">The new priority</param>
        /// <param name="obj">The object to reweight</param>
        /// <param name="addIfNotFound">True if the object should be added to the queue if it's not found, false if nothing should happen</param>
        public void Reweight(P newPriority, O obj, bool addIfNotFound)
        {
            for (int i = 0; i < this._count; i++)
            {
                // Linear search that uses Equals on the stored value, so a null value in the queue
                // throws here.
                if (this._data[i].Value.Equals(obj))
                {
                    // Compares old key with new key: a negative result means the new key is
                    // larger.
                    int compare = this._data[i].Key.CompareTo(newPriority);

                    KeyValuePair<P, O> temp = this._data[i];
                    this._data[i] = new KeyValuePair<P, O>(newPriority, temp.Value);
                    
                    // A larger key moves the item away from the front in an ascending queue, so it
                    // sinks; in a descending queue it rises.
                    if (compare < 0)
                    {
                        if (this._ascending)
                        {
                            this.HeapifyDown(i);
                        }
                        else
                        {
                            this.HeapifyUp(i);
                        }
                    }
                    else if (compare > 0)
                    {
                        if (this._ascending)
                        {
                            this.HeapifyUp(i);
                        }
                        else
                        {
                            this.HeapifyDown(i);
                        }
                    }

                    return;
                }
            }

            if (addIfNotFound)
            {
                this.Enqueue(newPriority, obj);
            }
        }

        /// <summary>
        /// Reweights all the items in the queue by a given callback function.  Note that this version
        /// may do a linear amount of work to update the internal tree.
        /// </summary>
        /// <param name="callback">The callback function to invoke</param>
        public void ReweightAll(ReweightCallback<P, O> callback)
        {
            // Marks items that were sifted down so that, if one lands at a later index, the loop
            // does not apply the callback to it a second time.
            Dictionary<O, bool> updatedObjects = new Dictionary<O, bool>();

            for (int i = 0; i < this._count; i++)
            {
                if (!updatedObjects.ContainsKey(this._data[i].Value))
                {
                    P oldPriority = this._data[i].Key;
                    P newPriority = callback(this._data[i].Key, this._data[i].Value);
                    int compare = oldPriority.CompareTo(newPriority);                    

                    if (compare != 0)
                    {
                        this._data[i] = new KeyValuePair<P, O>(newPriority, this._data[i].Value);

                        // True when the item has moved away from the front, which needs a sift
                        // down. The index is then stepped back because another element has been
                        // moved into slot i and must still be visited.
                        if ((compare > 0) ^ this._ascending)
                        {
                            updatedObjects[this._data[i].Value] = true;
                            this.HeapifyDown(i);
                            i--;
                        }
                        else
                        {
                            // After a sift up, slot i holds the former parent, which has already
                            // been visited, so the loop just continues.
                            this.HeapifyUp(i);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the first instance of an object from the queue.
        /// </summary>
        /// <param name="obj">The object to remove from the queue</param>              
        public void RemoveValue(O obj)
        {
            for (int i = 0; i < this._count; i++)
            {
                KeyValuePair<P, O> temp = this._data[i];

                if (temp.Value.Equals(obj))
                {
                    if (i == this._count - 1)
                    {
                        this._data[this._count - 1] = default(KeyValuePair<P, O>);
                        this._count--;

                        if (this._externalList != null)
                        {
                            this._externalList.RemoveAt(this._count);
                        }
                    }
                    else
                    {
                        // Fills the hole with the last element and sifts it down, then up.
                        this._data[i] = this._data[this._count - 1];
                        this._data[this._count - 1] = default(KeyValuePair<P, O>);
                        this._count--;

                        if (this._externalList != null)
                        {
                            // Count returns the count that has just been decremented, so this
                            // removes the last list slot, as in RemoveIf.
                            this._externalList.RemoveAt(this.Count);
                        }

                        this.HeapifyDown(i);
                        this.HeapifyUp(i);
                    }

                    return;
                }
            }
        }

        /// <summary>
        /// Removes the <b>first</b> item in the heap satisfying the given predicate.
        /// </summary>
        /// <param name="predicate">The predicate to match</param>                      
        public void RemoveIf(PriorityQueue<P, O>.ItemPredicate predicate)
        {
            for (int i = 0; i < this._count; i++)
            {
                // The predicate receives the raw pair; the loop stops after the first match.
                if (predicate(this._data[i]))
                {
                    if (i == this._count - 1)
                    {
                        this._data[this._count - 1] = default(KeyValuePair<P, O>);
                        this._count--;
                        if (this._externalList != null)
                        {
                            this._externalList.RemoveAt(this._count);
                        }
                    }
                    else
                    {
                        this._data[i] = this._data[this._count - 1];
                        this._data[this._count - 1] = default(KeyValuePair<P, O>);
                        this._count--;

                        if (this._externalList != null)
                        {
                            this._externalList.RemoveAt(this._count);
                        }

                        this.HeapifyDown(i);
                        this.HeapifyUp(i);
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// Determines whether the queue contains the given object.
        /// </summary>
        /// <param name="obj">The object to test</param>
        /// <returns>True if the queue contains the object, false otherwise</returns>        
        public bool ContainsValue(O obj)
        {
            for (int i = 0; i < this._count; i++)
            {
                if (this._data[i].Value.Equals(obj))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Determines whether the queue contains an object matching the given predicate.
        /// </summary>
        /// <param name="predicate">A predicate to test against items in the queue</param>
        /// <returns>True if the queue contains at least one object satisfying the predicate, false otherwise</returns>        
        public bool Contains(PriorityQueue<P, O>.ItemPredicate predicate)
        {
            for (int i = 0; i < this._count; i++)
            {
                if (predicate(this._data[i]))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Compares two priority items, and returns > 0 if a > b, 0 if a == b, and < 0 if a < b.
        /// </summary>
        /// <param name="a">The first item to compare</param>
        /// <param name="b">The second item to compare</param>
        /// <returns>> 0 if a > b, 0 if a == b, and < 0 if a < b.</returns>
        private int Compare(P a, P b)
        {
            int compare = a.CompareTo(b);

            if (this._ascending)
            {
                return compare;
            }
            else
            {
                // Negating the result turns the same min-heap logic into a max-heap for a
                // descending queue.
                return -compare;
            }
        }

        /// <summary>
        /// Returns the parent of a node with the corresponding index.
        /// </summary>
        /// <param name="index">The node's index</param>
        /// <returns>The parent's index</returns>
        private int Parent(int index)
        {
            // Children of node i are at 2i+1 and 2i+2; for example, nodes 5 and 6 both have parent
            // (5-1)/2 = (6-1)/2 = 2.
            return (index - 1) / 2;
        }

        /// <summary>
        /// Returns the left child of a node with the corresponding index.
        /// </summary>
        /// <param name="index">The node's index</param>
        /// <returns>The left child's index</returns>
        private int LeftChild(int index)
        {
            return 2 * index + 1;
        }

        /// <summary>
        /// Moves an item up the heap (if the reordering results in an inversion),
        /// maintaining the priority queue.
        /// </summary>
        /// <param name="index">The index of item to maintain</param>
        private void HeapifyUp(int index)
        {            
            KeyValuePair<P, O> temp = this._data[index];

            while (true)
            {
                if (index == 0)
                {
                    this._data[index] = temp;
                    break;
                }

                int parentIndex = this.Parent(index);
                
                // Parents that would come after the moving item are shifted down; the item is
                // written once, at the slot where the loop ends.
                if (this.Compare(this._data[parentIndex].Key, temp.Key) > 0)
                {
                    this._data[index] = this._data[parentIndex];
                    index = parentIndex;
                }
                else
                {
                    break;
                }
            }

            this._data[index] = temp;
        }

        /// <summary>
        /// Moves an item down the heap (if the reordering results in an inversion),
        /// maintaining the priority queue.
        /// </summary>
        /// <param name="index">The index of item to maintain</param>
        private void HeapifyDown(int index)
        {            
            KeyValuePair<P, O> temp = this._data[index];
            
            while (true)
            {
                int leftChildIndex = this.LeftChild(index);
                
                if (leftChildIndex >= this._count)
                {
                    this._data[index] = temp;
                    break;
                }

                int rightChildIndex = leftChildIndex + 1;

                // Moves the child that should come first into the hole; on a tie between the two
                // children the left child is chosen.
                if (this.Compare(temp.Key, this._data[leftChildIndex].Key) > 0)
                {
                    if (rightChildIndex < this._count)
                    {
                        if (this.Compare(this._data[leftChildIndex].Key, this._data[rightChildIndex].Key) > 0)
                        {
                            this._data[index] = this._data[rightChildIndex];
                            index = rightChildIndex;
                        }
                        else
                        {
                            this._data[index] = this._data[leftChildIndex];
                            index = leftChildIndex;
                        }
                    }
                    else
                    {
                        this._data[index] = this._data[leftChildIndex];
                        index = leftChildIndex;
                    }
                }
                else if (rightChildIndex < this._count && this.Compare(temp.Key, this._data[rightChildIndex].Key) > 0)
                {
                    this._data[index] = this._data[rightChildIndex];
                    index = rightChildIndex;
                }
                else
                {
                    break;
                }
            }

            this._data[index] = temp;
        }

        /// <summary>
        /// Removes dead duplicates from the heap, and sorts the queue in the process.
        /// </summary>                
        public void Cleanup()
        {
            // Dequeues in priority order and keeps only the first, best-priority entry for each
            // value; later duplicates are dropped.
            PriorityQueue<P, O> temp = new PriorityQueue<P, O>(this._ascending);
            Dictionary<O, bool> seen = new Dictionary<O, bool>();

            while (this._count > 0)
            {
                KeyValuePair<P, O> item = this.Dequeue();

                if (!seen.ContainsKey(item.Value))
                {
                    seen[item.Value] = true;
                    temp.Enqueue(item.Key, item.Value);
                }
            }

            // In internal mode the rebuilt array is taken over as a whole. In external mode its
            // used part is copied into the caller's list, which stays the backing store.
            this._count = temp._count;

            if (this._heap != null)
            {
                this._heap = temp._heap;
                this._data = temp._heap;
            }
            else
            {
                this._externalList.Clear();

                for (int i = 0; i < temp._count; i++)
                {
                    this._externalList.Add(temp._heap[i]);
                }
            }
        }
        
        /// <summary>
        /// A structure representing an item on the heap.
        /// </summary>
        /// <remarks>
        /// Can be used internally to modify the item at the internal index.
        /// </remarks>
        public struct Item
        {
            /// <summary>
            /// The item's priority.
            /// </summary>
            public P Priority;

            /// <summary>
            /// The item's value.
            /// </summary>
            public O Object;

            /// <summary>
            /// The item's internal index on the heap.
            /// </summary>
            public int InternalIndex;

            /// <summary>
            /// Constructs a new priority queue item.
            /// </summary>
            /// <param name="priority">The priority</param>            
            /// <param name="obj">The item's value</param>            
            /// <param name="index">The item's internal index</param>
            public Item(P priority, O obj, int index)
            {
                this.Priority = priority;
                this.Object = obj;
                this.InternalIndex = index;
            }
        }

        /// <summary>
        /// A predicate that, given a <c>KeyValuePair</c>, returns true 
        /// if the predicate is satisfied.
        /// </summary>
        /// <param name="item">The item to test</param>
        /// <returns>True if the predicate is satisfied, false otherwise</returns>
        public delegate bool ItemPredicate(KeyValuePair<P, O> item);
    }
}
