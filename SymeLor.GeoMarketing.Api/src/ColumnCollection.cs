/*
 * Keeps a layer's columns in a fixed array that is rebuilt from the layer's backend layer, and
 * offers lookup by position, key or name plus non-generic enumeration. The array is empty after
 * construction and is filled only when Update or UpdateFromBackend runs; that step disposes the
 * current columns and creates one Column for each backend column index. Key and name lookups scan
 * the array from index 0 and return the first match, or null or -1 when nothing matches. The
 * enumerator reads through the int indexer, so at each step it sees whichever array is current at
 * that moment.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Api
{
    public class ColumnCollection : IEnumerable
    {
        /// <summary>
        /// The array is swapped out, never resized in place: the constructor and Clear set an empty
        /// array, and UpdateFromBackend sets a new one sized to the backend's ColumnCount.
        /// </summary>
        private Column[] _Columns;
        /// <summary>
        /// The owning layer; its BackendLayer supplies both the column count and each column's
        /// data.
        /// </summary>
        private Layer _Layer;

        #region Count

        public int Count
        {
            // Zero before the first update and after Clear.
            get { return this._Columns.Length; }
        }

        #endregion

        #region Exist

        public bool Exist(string Key)
        {
            for (int i = 0; i < this._Columns.Length; i++)
            {
                // When keys repeat, the scan stops at the first hit, the same rule Search and
                // GetIndexOf follow.
                if (this._Columns[i].Key == Key)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region  Indexers

        public Column this[int inx]
        {
            get
            {
                // An out-of-range index returns null instead of throwing, so this[-1] and
                // this[Count] both give null.
                if (inx < 0 || inx >= this._Columns.Length)
                {
                    return null; // Out of range.
                }
                return this._Columns[inx];
            }
        }
        public Column this[string Key]
        {
            get
            {
                // Delegates to Search, so an unknown key gives null and not an exception.
                return this.Search(Key);
            }
        }

        #endregion Indexers

        #region Enumerator

        public IEnumerator GetEnumerator()
        {
            return new ColumnCollectionEnumerator(this);
        }

        #region Enumerator class
        /// <summary>
        /// Holds a reference to the collection, not a snapshot, so if the array is rebuilt during
        /// enumeration the later steps read the new array.
        /// </summary>
        private class ColumnCollectionEnumerator : IEnumerator
        {
            private int _Current = -1;
            private ColumnCollection _Collection;

            public ColumnCollectionEnumerator(ColumnCollection col)
            {
                this._Collection = col;
                this._Current = -1;
            }

            public bool MoveNext()
            {
                this._Current++;
                // Past the end, _Current keeps growing on each further call and MoveNext keeps
                // returning false until Reset.
                return (this._Current < this._Collection.Count);
            }

            public object Current
            {
                get
                {
                    // Goes through the int indexer, so reading Current before the first MoveNext
                    // (index -1) or after the end returns null rather than throwing.
                    return this._Collection[this._Current];
                }
            }

            public void Reset()
            {
                this._Current = -1;
            }
        }
        #endregion Enumerator class

        #endregion Enumerator

        #region public methods

        #region Search

        public Column Search(string Key)
        {
            for (int i = 0; i < this._Columns.Length; i++)
            {
                if (this._Columns[i].Key == Key)
                {
                    return this._Columns[i];
                }
            }
            return null;
        }

        #endregion

        #region GetIndexOf

        public int GetIndexOf(string Key)
        {
            for (int i = 0; i < this._Columns.Length; i++)
            {
                if (this._Columns[i].Key == Key)
                {
                    return i;
                }
            }
            return -1;
        }

        #endregion

        #region GetFirstColumnWithName

        /// <summary>
        /// returns the first column with the specified name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public Column GetFirstColumnWithName(string name)
        {
            for (int i = 0; i < this._Columns.Length; i++)
            {
                // Matches on Name, not Key; several columns may share a name, and the one with the
                // lowest index is returned.
                if (this._Columns[i].Name == name)
                {
                    return this._Columns[i];
                }
            }
            return null;
        }

        #endregion

        #region ToArray

        public Column[] ToArray()
        {
            // Array.Clone makes a shallow copy: the caller gets its own array, but the elements
            // are the same Column instances.
            return (Column[])this._Columns.Clone();
        }

        #endregion

        #region Update

        public void Update()
        {
            this.UpdateFromBackend();
        }

        #endregion

        #endregion public methods

        #region internal methods

        #region constructor
        internal ColumnCollection(Layer layer)
        {
            this._Layer = layer;
            // Starting with an empty array lets Count, the lookups and enumeration work (giving 0,
            // null and -1) before the first update.
            this._Columns = new Column[0];
        }
        #endregion
        #region UpdateFromBackend

        internal void UpdateFromBackend()
        {
            // dispose..
            for (int i = 0; i < this._Columns.Length; i++)
            {
                // The old columns are disposed before the array is replaced, because nothing else
                // references them after that.
                this._Columns[i].Dispose();
            }
            // The count is read once, and GetColumn is then called for each index from 0 to
            // ColCount - 1.
            int ColCount = this._Layer.BackendLayer.ColumnCount;
            this._Columns = new Column[ColCount];
            for (int i = 0; i < ColCount; i++)
            {
                this._Columns[i] = new Column(this._Layer, this._Layer.BackendLayer.GetColumn(i));
            }
        }

        #endregion

        #region Clear

        /// <summary>
        /// destroys/invalidates the column collection
        /// </summary>
        internal void Clear()
        {
            // Afterwards Count is 0, lookups return null or -1, and enumeration yields nothing
            // until the next UpdateFromBackend.
            this._Columns = new Column[0];
        }

        #endregion

        #endregion internal methods
    }
}
