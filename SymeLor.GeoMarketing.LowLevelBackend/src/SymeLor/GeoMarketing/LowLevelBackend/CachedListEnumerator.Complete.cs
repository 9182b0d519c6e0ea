namespace SymeLor.GeoMarketing.LowLevelBackend
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// A non dispose enumerator that is used by the framework, see <seealso cref="CachedList&lt;T&gt;"/>.
    /// </summary>
    /// <typeparam name="T">The type that the enumerator enumerates</typeparam>
    internal sealed partial class CachedListEnumerator<T> : IEnumerator<T> 
        where T : struct
    {
        private CachedList<T> _list;
        private int _index;

        /// <summary>
        /// Initializes a new instance of the <see cref="CachedListEnumerator&lt;T&gt;"/> class.
        /// </summary>
        /// <param name="list">The list.</param>
        public CachedListEnumerator(CachedList<T> list)
        {
            this._list = list;
            this._index = -1;
        }

        private void ReleaseNothing()
        {
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Gets the element in the collection at the current position of the enumerator.
        /// </summary>
        /// <value>
        /// The element in the collection at the current position of the enumerator.
        /// </value>
        public T Current
        {
            get
            {
                // Valid only after MoveNext returned true. Before that the index is -1, and no
                // bounds check is made here, so the list's indexer decides what happens.
                return this._list[this._index];
            }
        }

        /// <summary>
        /// Gets the current element in the collection.
        /// </summary>
        /// <value>
        /// The current element in the collection.
        /// </value>
        object IEnumerator.Current
        {
            get
            {
                // The struct is boxed here, so each call returns a new boxed copy.
                return this._list[this._index];
            }
        }

        /// <summary>
        /// Advances the enumerator to the next element of the collection.
        /// </summary>
        /// <returns>
        /// true if the enumerator was successfully advanced to the next element; false if the enumerator has passed the end of the collection.
        /// </returns>
        public bool MoveNext()
        {
            // The index is never capped, so each further call past the end keeps increasing it.
            // Count is read on every call, so the end check uses the list's size at that moment.
            this._index = this._index + 1;
            return this._index < this._list.Count;
        }

        /// <summary>
        /// Sets the enumerator to its initial position, which is before the first element in the collection.
        /// </summary>
        public void Reset()
        {
            // This restores the constructor's start position, so the next MoveNext moves to index
            // 0.
            this._index = -1;
        }

        /// <summary>
        /// Releases all resources used by this <see cref="CachedListEnumerator&lt;T&gt;"/>.
        /// </summary>
        public void Dispose()
        {
            // Dispose(bool) is empty because the enumerator holds nothing to release.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
