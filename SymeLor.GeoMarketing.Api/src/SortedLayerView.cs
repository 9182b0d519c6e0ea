using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// A view of a layer's objects in another order than the layer's own, without changing the
    /// layer. Rows are positions in this view.
    /// </summary>
    public class SortedLayerView
    {
        IResortedLayerView _backendView;

        internal SortedLayerView(IResortedLayerView view)
        {
            _backendView = view;
        }

        /// <summary>Gets the value of a column at a row of the view.</summary>
        public object GetValue(int row, int columnIndex)
        {
            return _backendView.GetValue(columnIndex, row);
        }

        /// <summary>Gets the formatted value of a column at a row of the view.</summary>
        public string GetFormattedValue(int row, int columnIndex)
        {
            return _backendView.GetFormattedValue(columnIndex, row);
        }

        /// <summary>Gets the object index in the layer of a row of the view.</summary>
        public int GetOriginalIndex(int row)
        {
            return _backendView.GetOriginalIndex(row);
        }

        /// <summary>Gets the row of the view that shows the object at an index of the layer.</summary>
        public int GetSortedIndex(int objectIndex)
        {
            return _backendView.GetResortedIndex(objectIndex);
        }

        /// <summary>Gets the object key at a row of the view.</summary>
        public int GetObjectKey(int row)
        {
            return _backendView.GetObjectKey(row);
        }
    }
}
