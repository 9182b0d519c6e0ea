/*
 * Takes a snapshot of a layer's columns so their name, key, index, type, statistics and ID flag
 * can be read without keeping the layer's resource open. UnloadedColumnCollection opens the
 * layer's resource, copies every column into an UnloadedColumn, and closes the resource again, all
 * in its constructor. The collection is a fixed array after that, searched linearly by key and
 * enumerable by foreach through a private enumerator.
 */
using System;
using System.Collections.Generic;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// Summary description for UnloadedColumn.
    /// </summary>
    public class UnloadedColumn
    {
        private Layer _layer;
        private string _name;
        private string _key;
        private int _index;
        private LayerColumnType _type;

        private decimal _maximum;
        private decimal _minimum;
        private decimal _average;

        private bool _isIdColumn;


        /// <summary>
        /// Copies each value once; later changes to the source column are not seen by this object,
        /// though the Layer reference is shared.
        /// </summary>
        public UnloadedColumn(Column column)
        {
            _layer = column.Layer;
            _name = column.Name;
            _key = column.Key;
            _index = column.Index;
            _type = column.Type;
            _maximum = column.Maximum;
            _minimum = column.Minimum;
            _average = column.Average;
            _isIdColumn = column.IsIdColumn;
        }


        public Layer Layer
        {
            get
            {
                return _layer;
            }
        }
        public string Name
        {
            get
            {
                return _name;
            }
        }
        public string Key
        {
            get
            {
                return _key;
            }
        }
        public int Index
        {
            get
            {
                return _index;
            }
        }
        public LayerColumnType Type
        {
            get
            {
                return _type;
            }
        }
        public decimal Maximum
        {
            get
            {
                return _maximum;
            }
        }
        public decimal Minimum
        {
            get
            {
                return _minimum;
            }
        }
        public decimal Average
        {
            get
            {
                return _average;
            }
        }
        public bool IsIdColumn
        {
            get { return _isIdColumn; }
        }

        public override string ToString()
        {
            return _name;
        }

    }
    /// <summary>
    /// Summary description for UnloadedColumnCollection.
    /// </summary>
    public class UnloadedColumnCollection
    {
        private UnloadedColumn[] _columns;
        private Layer _layer;


        /// <summary>
        /// The columns are copied between LoadResource and CloseResource, so the snapshot holds the
        /// values read while the resource was open.
        /// </summary>
        public UnloadedColumnCollection(Layer layer)
        {
            _layer = layer;

            // Goes through the layer's own project, so the layer must belong to a project.
            _layer.Project.LoadResource(_layer);

            _columns = new UnloadedColumn[layer.Columns.Count];
            for (int i = 0; i < layer.Columns.Count; i++)
            {
                _columns[i] = new UnloadedColumn(layer.Columns[i]);
            }

            _layer.Project.CloseResource(_layer);

        }

        public Layer Layer
        {
            get
            {
                return _layer;
            }
        }
        public int Count
        {
            get
            {
                return _columns.Length;
            }
        }
        public bool Exist(string Key)
        {
            for (int i = 0; i < _columns.Length; i++)
            {
                if (_columns[i].Key == Key)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// An index out of range returns null instead of throwing.
        /// </summary>
        public UnloadedColumn this[int inx]
        {
            get
            {
                if (inx >= 0 && inx < _columns.Length)
                    return _columns[inx];
                else
                    return null;
            }
        }
        /// <summary>
        /// Same lookup as Search: the first column with a matching key, or null.
        /// </summary>
        public UnloadedColumn this[string Key]
        {
            get
            {
                return Search(Key);
            }
        }
        public System.Collections.IEnumerator GetEnumerator()
        {
            return new UnloadedColumnCollectionEnumerator(this);
        }
        /// <summary>
        /// Linear scan with ordinal string equality; on duplicate keys the first column wins.
        /// </summary>
        public UnloadedColumn Search(string Key)
        {
            for (int i = 0; i < _columns.Length; i++)
            {
                if (_columns[i].Key == Key)
                    return _columns[i];
            }
            return null;
        }
        /// <summary>
        /// Returns -1 when no column has the key.
        /// </summary>
        public int GetIndexOf(string Key)
        {
            for (int i = 0; i < _columns.Length; i++)
            {
                if (_columns[i].Key == Key)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Returns the first column flagged as ID, or null when none is flagged.
        /// </summary>
        public UnloadedColumn GetIdColumn()
        {
            for (int i = 0; i < _columns.Length; i++)
            {
                if (_columns[i].IsIdColumn)
                    return _columns[i];
            }
            return null;
        }



        #region UnloadedColumnCollectionEnumerator Class
        /// <summary>
        /// Walks the collection by index through its int indexer; since the array is fixed after
        /// construction, the collection cannot change during a walk.
        /// </summary>
        private class UnloadedColumnCollectionEnumerator : System.Collections.IEnumerator
        {
            private int _current;
            private UnloadedColumnCollection _collection;
            public UnloadedColumnCollectionEnumerator(UnloadedColumnCollection col)
            {
                _collection = col;
                _current = -1;
            }

            #region Mmebers of IEnumerator
            public bool MoveNext()
            {
                _current++;
                // Starts from -1, so the first MoveNext lands on index 0; an empty collection
                // returns false at once.
                return (_current < _collection.Count);
            }
            public object Current
            {
                get
                {
                    // Read before MoveNext or after the end, this gives null through the indexer's
                    // range check rather than throwing.
                    return _collection[_current];
                }
            }
            public void Reset()
            {
                _current = -1;
            }
            #endregion
        }
        #endregion
    }
}
