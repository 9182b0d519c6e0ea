/*
 * Wraps a layer, optionally paired with one of its columns, as a selection list item whose display
 * text comes from ToString. A column index of -1 marks a layer-only entry; any other index points
 * into the layer's Columns. The selected flag only changes how a column entry is rendered.
 */
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.RegioControls
{
      class LayerColumnSelectorListEntry
      {
            private Layer _layer;
            private bool _isSelected;
            /// <summary>
            /// The -1 default means "no column"; the constructor overwrites it with whatever index
            /// it is given.
            /// </summary>
            private int _columnIndex = -1;

            public LayerColumnSelectorListEntry(Layer layer, int colInx)
            {
                  _layer = layer;
                  _columnIndex = colInx;
            }

            public void SetSelected(bool selected)
            {
                  _isSelected = selected;
            }

            public Layer Layer
            {
                  get
                  {
                        return _layer;
                  }
            }

            public int ColumnIndex
            {
                  get
                  {
                        return _columnIndex;
                  }
            }

            public Column Column
            {
                  get
                  {
                        // A layer-only entry has no column, so null is returned instead of
                        // indexing with -1.
                        if (_columnIndex == -1)
                        {
                              return null;
                        }
                        return _layer.Columns[_columnIndex];
                  }
            }

            public override string ToString()
            {
                  string _result = "";
                  if (_columnIndex == -1)
                  {
                        _result = _layer.Name;
                  } else
                  {
                        // Example: column "Sales" of layer "Shops" shows as "Sales     [Shops]"
                        // when selected, otherwise as "      Sales".
                        if (_isSelected)  // indicate already selected column
                        {
                              _result = _layer.Columns[_columnIndex].Name + "     [" + _layer.Name + "]";
                        } else
                        {
                              _result = "      " + _layer.Columns[_columnIndex].Name;
                        }
                  }

                  return _result;
            }
      }
}
