/*
 * Exposes a Layer through ILayerDataSource. Both data iterators walk the objects in sorted order
 * and read each object's column values, and for GetGeoData its coordinates, under a separate
 * read-locked transaction. They map the sorted position to the unsorted index that columns and geo
 * objects use. Schema builds the column descriptions under one transaction and decides which ID
 * columns count as primary keys from the aggregation level and the flag given at construction. The
 * layer supplies name and geometry type, while raw preview and settings carry no content.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
    internal class LayerDataSource : ILayerDataSource
    {
        private Layer _layer;
        /// <summary>
        /// Decides whether an ID column on a layer with aggregation level 0 can be reported as
        /// primary key; see Schema.
        /// </summary>
        private bool _primaryKeyNeeded;

        public event EventHandler BeforeChange;

        public event EventHandler AfterChange;

        public LayerDataSource(Layer l, bool primaryKeyNeeded)
        {
            _layer = l;
            _primaryKeyNeeded = primaryKeyNeeded;
        }

        #region ILayerDataSource Members

        public IEnumerable<KeyValuePair<object[], Point[][]>> GetGeoData()
        {
            // Both counts are read once, so the loop covers the objects and columns present when
            // enumeration starts.
            int objectCount = _layer.ObjectCount;
            int columnCount = _layer.ColumnCount;
            for (int i = 0; i < objectCount; i++)
            {
                object[] values = new object[columnCount];
                Point[][] coords = null;

                // Each object gets its own transaction rather than one for the whole loop, so none
                // stays open while the caller handles a yielded item.
                Transaction t = _layer.StartAndGetTransaction(null);
                try
                {
                    _layer.ReadLock(t); 
                    // Position i follows the layer's sort order, while columns and geo objects are
                    // addressed by unsorted index.
                    int unsorted = _layer.SortedIndexToUnsortedIndex_Impl(i);
                    for (int j = 0; j < columnCount; j++)
                        values[j] = _layer.GetColumn(j)[unsorted];
                    IGeoObject g = _layer.GetGeoObject_Unsorted_Impl(unsorted);
                    coords = g.GetCoords();
                    // The transaction is committed on success and rolled back on failure, so
                    // every path ends it once per object.
                    _layer.CommitTransaction();
                }
                catch
                {
                    // On any failure the transaction is rolled back and the exception rethrown,
                    // which ends the enumeration.
                    _layer.RollbackTransaction();
                    throw;
                }

                // The yield comes after the transaction has been committed, so the caller's work
                // between items runs outside it.
                yield return new KeyValuePair<object[], Point[][]>(values, coords);
            }
        }

        /// <summary>
        /// returns name of layer in case of Layer or filename for stand alone text file
        /// </summary>
        public string Name
        {
            get { return _layer.Name; }
        }

        /// <summary>
        /// returns all values in raw format 
        /// </summary>
        public IEnumerable<object[]> GetData()
        {
            int objectCount = _layer.ObjectCount;
            int columnCount = _layer.ColumnCount;
            // Same per-object transaction pattern as GetGeoData, without coordinates.
            for (int i = 0; i < objectCount; i++)
            {
                object[] values = new object[columnCount];

                Transaction t = _layer.StartAndGetTransaction(null);
                try
                {
                    _layer.ReadLock(t);
 
                    int unsorted = _layer.SortedIndexToUnsortedIndex_Impl(i);
                    for (int j = 0; j < columnCount; j++)
                        values[j] = _layer.GetColumn(j)[unsorted];
                    _layer.CommitTransaction();
                }
                catch
                {
                    _layer.RollbackTransaction();
                    throw;
                }

                yield return values;
            }
        }
        /// <summary>
        /// returns the scheme as column description
        /// </summary>
        public SourceColumnDescription[] Schema
        {
            get
            {
                // The schema is built under a transaction that is committed on success and rolled
                // back on failure.
                _layer.StartAndGetTransaction(null);
                SourceColumnDescription[] cols;
                try
                {
                cols = new SourceColumnDescription[_layer.ColumnCount];

                for (Int32 i = 0; i < cols.Length; i++)
                {
                    IColumn col = _layer.GetColumn(i);
                    cols[i] = new SourceColumnDescription();
                    cols[i].Decimals = col.DecimalPlaces;
                    cols[i].Index = i;
                    cols[i].ID = col.ColumnID;
                    cols[i].Name = col.Name;
                    // The number format is taken from the calling thread's UI culture at the time
                    // Schema is read, and is the same for every column.
                    cols[i].NumberFormat = System.Threading.Thread.CurrentThread.CurrentUICulture.NumberFormat;
                    cols[i].Type = col.Type;
                    
                    // schlauer als einfach den namen zu raten, wenn es keinen schlüssel gibt, nur die aggregate level > 0 layer
                    // anehmen, die anderen sind dann halt zu bauen
                    cols[i].IsPrimaryKey = false;
                    // Only ID columns can become keys. On an aggregated layer they always are;
                    // otherwise only when a key is needed and the column's values pass
                    // ValuesOkayForID. Non-ID columns stay false.
                    if (col.IsIDColumn)
                    {
                        if (_layer.AggregationLevel > 0)
                        {
                            cols[i].IsPrimaryKey = true;
                        }
                        else if (_primaryKeyNeeded)
                        {
                            cols[i].IsPrimaryKey = col.ValuesOkayForID();
                        }
                        else
                        {
                            cols[i].IsPrimaryKey = false;
                        }
                    }
                }
                // The commit happens only after all columns are described. An exception from any
                // column rolls back and rethrows, so no partial array is returned.
                _layer.CommitTransaction();
                }
                catch
                {
                    _layer.RollbackTransaction();
                    throw;
                }
                return cols;
            }
        }

        public ILayer Layer
        {
            get
            {
                return _layer;
            }
        }

        public LayerType GeometryType
        {
            get
            {
                return _layer.Type;
            }
        }

        /// <summary>
        /// Preview is not supported, and RawDataPreview returns null to match.
        /// </summary>
        public bool SupportsRawDataPreview
        {
            get { return false; }
        }

        public string[] RawDataPreview
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// The data source keeps no settings of its own: GetSettings returns an empty string and
        /// InitializeFromSettings accepts any input with no error message.
        /// </summary>
        public string GetSettings()
        {
            return "";
        }

        public bool InitializeFromSettings(string settings, out string errorMessage)
        {
            errorMessage = "";
            return true;
        }
        #endregion
    }
}
