using System;
using System.Collections.Generic;
using System.Collections;

namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// A List of Relation.
    /// </summary>
    public class RelationCollection
    {

        internal class RelationCollectionEnumerator : IEnumerator
        {
            public RelationCollectionEnumerator(RelationCollection collection)
            {
                _collection = collection;
                _current = -1;
            }

            public bool MoveNext()
            {
                _current++;
                // Reads Count on every step, so the collection changing during enumeration is not
                // detected and can skip or repeat items.
                return _current < _collection.Count;
            }

            public object Current
            {
                // Before the first MoveNext, or after the end, the index is out of range and the
                // list throws.
                get { return _collection[_current]; }
            }

            public void Reset()
            {
                _current = -1;
            }

            private int _current;
            private RelationCollection _collection;
        }

        private Project _project;
        private List<Relation> _relations;

        #region "Public Methods and Properties"
        /// <summary>
        /// Returns an enumerator for the relation collection.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return new RelationCollectionEnumerator(this);
        }

        /// <summary>
        /// The relation with the specified key.
        /// </summary>
        /// <param name="Key">The relation's key.</param>
        public Relation this[string Key]
        {
            get
            {
                foreach (Relation rel in _relations)
                {
                    // Matches on the live key from the internal relation, not on LocalKey. The
                    // first match wins.
                    if (rel.Key == Key)
                    {
                        return rel;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// The relation with the specified index.
        /// </summary>
        /// <param name="idx">The relation's index.</param>
        public Relation this[int idx]
        {
            get {
                return _relations[idx];
            }
        }

        /// <summary>
        /// Returns the number of relations in the collection.
        /// </summary>
        public int Count {
            get
            {
                return _relations.Count;
            }
        }

        /// <summary>
        /// Returns true if the specified relation is in the collection otherwise false.
        /// </summary>
        /// <param name="relation">The relation.</param>
        public bool Exists(Relation relation)
        {
            foreach (Relation rel in _relations)
            {
                // Uses Relation.Equals, which as shown is reference equality.
                if (rel.Equals(relation))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Searches the relation specified by it's name in the collection
        /// </summary>
        /// <param name="name"></param>
        /// <returns>first relation of that name or null if no relation of that name exist</returns>
        public Relation Search(string name) {
          foreach (Relation rel in _relations) {
            // Names need not be unique, so only the first match is returned. The match is ordinal
            // and case-sensitive.
            if (rel.Name == name) {
              return rel;
            }
          }
          return null;
        }

        #endregion

        #region "Constructors"
        /// <summary>
        /// Do Not use! Use Project.Relations instead.
        /// </summary>
        internal RelationCollection(Project project) 
        {
            _relations = new List<Relation>();
            _project = project;
        }
        #endregion "Constructors"

        #region "Internal Methods"
        /// <summary>
        /// Add a relation to the collection.
        /// </summary>
        /// <param name="relation">The relation to add.</param>
        internal void Add(Relation relation)
        {
            _relations.Add(relation);
        }
        /// <summary>
        /// Remove a relation from the collection.
        /// </summary>
        /// <param name="relation">The relation to remove.</param>
        internal void Remove(Relation relation)
        {
            // Removing a relation that is not in the list is a silent no-op.
            _relations.Remove(relation);
        }
        /// <summary>
        /// Clear the collection.
        /// </summary>
        internal void Clear()
        {
            _relations.Clear();
        }
        #endregion

        #region "Local Methods"
        /// <summary>
        /// Returns true if the local key exists otherwise false.
        /// </summary>
        /// <param name="key">The local key.</param>
        internal bool ExistLocal(string key)
        {
            for (int iLoop = 0; iLoop < _relations.Count; iLoop++)
            {
                // LocalKey is captured when the Relation is constructed, so this finds a relation
                // even if the internal key has changed since.
                if (_relations[iLoop].LocalKey == key)
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Returns the relation with the specified local key otherwise null.
        /// </summary>
        /// <param name="key">The local key.</param>
        internal Relation GetLocal(string key)
        {
            for (int iLoop = 0; iLoop < _relations.Count; iLoop++)
            {
                if (_relations[iLoop].LocalKey == key)
                {
                    return _relations[iLoop];
                }
            }

            return null;
        }

        #endregion "Local Methods"
    }
}
