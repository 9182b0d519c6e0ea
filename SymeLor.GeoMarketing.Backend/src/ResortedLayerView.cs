using System;
using System.Linq;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Backend
{
    /// <summary>
    /// A resorted layer view holds an index array of indices and allows access via cid or sorted index
    /// in the order given by indices.
    /// </summary>
    public class ResortedLayerView : IResortedLayerView
    {
        private Layer _layer;
        /// <summary>
        /// this array contains the sort order of (unsorted) indices:
        /// _indices[i]      = j
        /// corresponds to
        /// _unsortedIndices = k
        /// </summary>
        private Int32[] _indices;

        /// <summary>
        /// create a new ResortedLayerView - a layer view with the given sort order
        /// </summary>
        /// <param name="layer">layer to be resorted</param>
        /// <param name="indices">sortorder for resorting</param>
        public ResortedLayerView(Layer layer, Int32[] indices)
        {
            // The array is kept as given, not copied, so later changes to it by the caller show
            // through this view.
            _layer = layer;
            _indices = indices;
        }

        /// <summary>
        /// get object value from layer with given column and object index (resorted index)
        /// </summary>
        /// <param name="columnIndex">columnIndex associated with value</param>
        /// <param name="resortedObjectIndex">object index (resorted)</param>
        /// <returns>value (type of value as defined for column)</returns>
        public Object GetValue(Int32 columnIndex, Int32 resortedObjectIndex)
        {
            Column c = (Column)_layer.GetColumn(columnIndex);
            return c[_indices[resortedObjectIndex]];
        }

        /// <summary>
        /// get object value from layer as string with given column and object index (resorted index)
        /// </summary>
        /// <param name="columnIndex">columnIndex associated with value</param>
        /// <param name="resortedObjectIndex">object index (resorted)</param>
        /// <returns>value as string (type of value as defined for column)</returns>
        public string GetFormattedValue(Int32 columnIndex, Int32 resortedObjectIndex)
        {
            Column c = (Column)_layer.GetColumn(columnIndex);
            return c.GetFormattedValue(_indices[resortedObjectIndex]);
        }

        internal Int32 GetOriginalUnsortedIndex(Int32 resortedObjectIndex)
        {
            return _indices[resortedObjectIndex];
        }

        /// <summary>
        /// gets the original sorted index (p_id) for a given resorted index
        /// </summary>
        /// <param name="resortedObjectIndex">object index (resorted)</param>
        /// <returns>p_id</returns>
        public Int32 GetOriginalIndex(Int32 resortedObjectIndex)
        {
            Int32 unsorted = _indices[resortedObjectIndex];
            // The layer is read under a transaction of its own, as the layer's own getters do.
            _layer.StartAndGetTransaction(null);
            try
            {
                return _layer.UnsortedIndexToSortedIndex_Impl(unsorted);
            }
            catch
            {
                _layer.RollbackTransaction();
                throw;
            }
            finally
            {
                _layer.CommitTransaction();
            }
        }

        /// <summary>
        /// gets the key value (cid) for a given resorted index
        /// </summary>
        /// <param name="resortedObjectIndex">object index (resorted)</param>
        /// <returns>unique key value, e.g. for child column links</returns>
        public Int32 GetObjectKey(Int32 resortedObjectIndex)
        {
            Int32 unsorted = _indices[resortedObjectIndex];
            return _layer.UnsortedIndexToKey_Impl(unsorted);
        }

        /// <summary>
        /// gets the resorted index for a given original sorted index (p_id)
        /// </summary>
        /// <param name="originalSortedIndex">original sorted index (p_id)</param>
        /// <returns>resorted index</returns>
        public Int32 GetResortedIndex(Int32 originalSortedIndex)
        {
            Int32 unsorted;
            _layer.StartAndGetTransaction(null);
            try
            {
                unsorted = _layer.SortedIndexToUnsortedIndex_Impl(originalSortedIndex);
            }
            catch
            {
                _layer.RollbackTransaction();
                throw;
            }
            finally
            {
                _layer.CommitTransaction();
            }
            // A linear search; returns -1 when the object is not part of this view.
            return Array.IndexOf(_indices, unsorted);
        }

        /// <summary>
        /// gets the resorted index for a given original key value (key column - cid)
        /// </summary>
        /// <param name="objectKey">original key (cid)</param>
        /// <returns>resorted index</returns>
        public Int32 GetResortedIndexFromKey(Int32 objectKey)
        {
            // The key is first mapped to the unsorted index; an object missing from the view again
            // yields -1.
            Int32 unsorted = _layer.GetUnsortedObjectIndex(objectKey);
            return Array.IndexOf(_indices, unsorted);
        }
    }
}
