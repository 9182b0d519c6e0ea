using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SymeLor.GeoMarketing.Api {
    /// <summary>
    /// Represents a list of EmbeddedResource objects.
    /// </summary>
    public class EmbeddedResourceCollection : System.Collections.IEnumerable {

        #region Private Variables
        /// <summary>
        /// The EmbeddedResource objects in the collection.
        /// </summary>
        private Collection<EmbeddedResource> _embeddedResources = new Collection<EmbeddedResource>();
        #endregion Private Variables

        #region "Construct/Destruct"
        /// <summary>
        /// Do Not use! This maintains the Reagio api.
        /// </summary>
        internal EmbeddedResourceCollection() { }
        #endregion "Construct/Destruct"

        #region "Public Methods and Properties"
        /// <summary>
        /// Returns the number of EmbeddedResource objects in the collection.
        /// </summary>
        public int Count {
            get {
                return _embeddedResources.Count;
            }
        }

        /// <summary>
        /// Returns the EmbeddedResource object at the specified index.
        /// </summary>
        /// <param name="index">The index of the EmbeddedResource.</param>
        public EmbeddedResource this[int index] {
            get {
                return (EmbeddedResource)_embeddedResources[index];
            }
        }

        /// <summary>
        /// Returns the EmbeddedResource object with the specified key.
        /// </summary>
        /// <param name="Key">The key of the EmbeddedResource.</param>
        public EmbeddedResource this[string Key] {
            get {
                // Linear scan with ordinal string equality, so lookup cost grows with the
                // collection and keys differ by case. The first match wins if keys repeat.
                for (int iLoop = 0; iLoop < _embeddedResources.Count; iLoop++) {
                    if (_embeddedResources[iLoop].Key == Key) {
                        return _embeddedResources[iLoop];
                    }
                }
                // An unknown or null key yields null rather than throwing, unlike the int indexer
                // which throws on a bad index.
                return null;
            }
        }

        /// <summary>
        /// Returns a boolean specifying whether an item with the specified key exists.
        /// </summary>
        /// <param name="Key">The key of the EmbeddedResource.</param>
        public bool Exists(string Key) {
            // Uses the same comparison as the string indexer, so Exists(k) is true exactly when
            // this[k] is not null.
            for (int iLoop = 0; iLoop < _embeddedResources.Count; iLoop++) {
                if (_embeddedResources[iLoop].Key == Key) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true if contains the specified EmbeddedResource object in the collection.
        /// </summary>
        /// <param name="er">The EmbeddedResource.</param>
        public bool Contains(EmbeddedResource er) {
            // Compares with Equals, so the result depends on how EmbeddedResource defines
            // equality; as shown it does not override it, which makes this a reference check.
            foreach (EmbeddedResource r in _embeddedResources) {
                if (r.Equals(er)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Get the Index of the EmbeddedResource object with the given key.
        /// </summary>
        /// <param name="Key">The key of the EmbeddedResource.</param>
        public int GetIndexOf(string Key) {
            // Returns the position of the first item with a matching key, or -1 when none matches.
            // The result stays valid only until the next Insert or Remove.
            for (int iLoop = 0; iLoop < _embeddedResources.Count; iLoop++) {
                if (_embeddedResources[iLoop].Key == Key) {
                    return iLoop;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns a enumerator to the collection.
        /// </summary>
        public System.Collections.IEnumerator GetEnumerator() {
            return _embeddedResources.GetEnumerator();
        }
        #endregion

        #region "Internal Methods"
        /// <summary>
        /// Insert an EmbeddedResource to the collection.
        /// </summary>
        /// <param name="er">The EmbeddedResource to insert.</param>
        /// <param name="index">The index.</param>
        internal void Insert(EmbeddedResource er, int index) {
            // Collection.Insert takes the index first; the parameters here are swapped relative to
            // it. Index may equal Count to append; beyond that it throws.
            _embeddedResources.Insert(index, er);
        }

        /// <summary>
        /// Add an EmbeddedResource to the collection.
        /// </summary>
        /// <param name="ml">The EmbeddedResource to add.</param>
        internal void Add(EmbeddedResource ml) {
            _embeddedResources.Add(ml);
        }

        /// <summary>
        /// Remove an EmbeddedResource from the collection.
        /// </summary>
        /// <param name="index">The index.</param>
        internal void Remove(int index) {
            // Removal is by position, not by key; callers look the index up with GetIndexOf first.
            _embeddedResources.RemoveAt(index);
        }

        /// <summary>
        /// Clear the collection.
        /// </summary>
        internal void Clear() {
            _embeddedResources.Clear();
        }

        #endregion

    }
}
