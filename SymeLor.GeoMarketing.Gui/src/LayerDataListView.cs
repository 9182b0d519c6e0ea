/*
 * Feeds a ListView in virtual mode with rows of a layer's formatted values. The constructor takes
 * the columns to show (all layer columns when null) and an optional map from list rows to object
 * indices (row i is object i when null). It then builds the headers, sets the virtual size and
 * hooks RetrieveVirtualItem. Items come from a fixed pool of reused ListViewItems that holds a
 * window of consecutive rows and is refilled whenever a requested row falls outside it.
 */
using System;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui
{
    internal class LayerDataListView
    {
        private ListView _listView;
        private Layer _layer;
        private Column[] _columns;
        /// <summary>
        /// Maps each list row to an object index of the layer, so the list can show a subset or a
        /// reordering of the objects.
        /// </summary>
        private int[] _objectIndices;
        private ListViewItem[] _cachedItems;
        private int _cacheSize = 20;
        /// <summary>
        /// -1 means the pool has not been filled yet, so the first request always fills it.
        /// </summary>
        private int _firstItemIndexInCache = -1;

        public LayerDataListView(ListView listView, Layer layer, Column[] columns, int[] objectIndices, int cacheSize)
        {
            _listView = listView;
            _layer = layer;
            _columns = columns;
            _objectIndices = objectIndices;
            _cacheSize = cacheSize;

            if (_columns == null)
            {
                _columns = new Column[_layer.Columns.Count];
                for (int i = 0; i < _layer.Columns.Count; i++)
                    _columns[i] = _layer.Columns[i];
            }

            _listView.RetrieveVirtualItem += new RetrieveVirtualItemEventHandler(Handle_listView_RetrieveVirtualItem);
            initialize();
        }

        private int RowCount
        {
            get { return _objectIndices == null ? _layer.ObjectCount : _objectIndices.Length; }
        }

        private void initialize()
        {
            // A virtual list has no items of its own (VirtualListSize below); Mono refuses to clear one.
            if (!_listView.VirtualMode)
                _listView.Items.Clear();
            while (_listView.Columns.Count > 0)
                _listView.Columns.RemoveAt(0);

            foreach (Column column in _columns)
            {
                ColumnHeader header = new ColumnHeader();
                header.Text = column.Name;
                // The column is as wide as its header text (what a width of -2 gives; Mono measures
                // the items for -2, which an empty virtual list refuses to list).
                header.Width = TextRenderer.MeasureText(column.Name, _listView.Font).Width + 15;
                _listView.Columns.Add(header);
            }

            // The pool has cacheSize items, each with one text slot per shown column; they are
            // reused for every window rather than created per request.
            _cachedItems = new ListViewItem[_cacheSize];
            for (int i = 0; i < _cacheSize; i++)
                _cachedItems[i] = new ListViewItem(new string[_columns.Length]);

            _listView.VirtualListSize = RowCount;
        }

        private ListViewItem getListViewItem(int itemIndex)
        {
            // For example, with a pool of 20 filled from row 40, rows 40 through 59 are served
            // from it, and row 60 forces a refill.
            bool inCache = _firstItemIndexInCache != -1
                && itemIndex >= _firstItemIndexInCache
                && itemIndex < _firstItemIndexInCache + _cacheSize;

            if (!inCache)
            {
                int rowCount = RowCount;
                // The window starts at the requested row and stops at the last row. With 50 rows
                // and a request for row 45, only rows 45 to 49 are written into slots 0 to 4, and
                // the other slots keep old text that is never served.
                for (int row = 0; row < _cacheSize && row + itemIndex < rowCount; row++)
                {
                    int objectIndex = _objectIndices == null ? row + itemIndex : _objectIndices[row + itemIndex];
                    for (int col = 0; col < _columns.Length; col++)
                        _cachedItems[row].SubItems[col].Text = _layer.GetFormattedValue(objectIndex, _columns[col].Index);
                }
                _firstItemIndexInCache = itemIndex;
            }

            // For example, after a refill from row 45 a request for row 50 returns slot 5.
            return _cachedItems[itemIndex - _firstItemIndexInCache];
        }

        private void Handle_listView_RetrieveVirtualItem(object sender, RetrieveVirtualItemEventArgs e)
        {
            e.Item = getListViewItem(e.ItemIndex);
        }
    }
}
