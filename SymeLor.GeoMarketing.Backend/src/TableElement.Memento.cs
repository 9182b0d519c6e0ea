/*
 * Takes and restores a snapshot of a table layout element's full editable state through a private
 * memento class. CreateMemento flattens the element's lists, arrays and long-keyed sorted
 * dictionaries into plain arrays, with each dictionary split into parallel key and value arrays.
 * It stores the layer only by its key. RestoreState rebuilds fresh collections from those arrays,
 * looks the layer up again by key in the owner's project, and clears the cell selection. When the
 * element is the main element, its events are deregistered before the state is loaded and
 * registered again afterward, and a transaction commit listener is added if a transaction is open.
 */
using System.Collections.Generic;
using System.Linq;
using SymeLor.GeoMarketing.Compatibility;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Projections;

namespace SymeLor.GeoMarketing.Backend {
    public partial class TableElement : FilledLayoutElement, ITableElement, ITOCElement, ILayoutElement {
        #region methods

        #region Memento

        /// <summary>
        /// A plain field container with no behavior apart from the MemorySize estimate. Each Keys
        /// array and its matching Numbers array form one dictionary and must have equal lengths,
        /// with entry i of both describing the same key.
        /// </summary>
        class Memento : IMemento {
            // basic - formats
            public CellFormat[] CellFormatTypes;
            /// <summary>
            /// Keys of the single-cell format dictionary, in ascending order because they are read
            /// from a SortedDictionary; the matching format number sits at the same index in
            /// SingleCellFormatNumbers.
            /// </summary>
            public long[] SingleCellFormatKeys;
            public int[] SingleCellFormatNumbers;
            /// <summary>
            /// One format number per row; its length also serves as the row count when
            /// CreateMemento decides whether the text matrix can be copied.
            /// </summary>
            public int[] RowCellFormats;
            public int[] ColumnCellFormats;
            public int TableCellFormat;

            // line formats
            public PenDescription[] LineFormatTypes;
            /// <summary>
            /// Parallel key and format-number arrays for per-line horizontal formats, built the
            /// same way as the single-cell format pair.
            /// </summary>
            public long[] SingleHorizontalLineFormatKeys;
            public int[] SingleHorizontalLineFormatNumbers;
            public long[] SingleVerticalLineFormatKeys;
            public int[] SingleVerticalLineFormatNumbers;
            public int[] VerticalLineFormats;
            public int[] HorizontalLineFormats;
            public int VerticalTableLineFormat;
            public int HorizontalTableLineFormat;
            public TOCFormat TOCFormat;
            public EntryInfo[] TOCEntryInfos;

            /// <summary>
            /// Filled only in Text or ObjectIDs mode, and only when the matrix row count matched
            /// the row format count; otherwise it stays null.
            /// </summary>
            public string[][] TextMatrix;
            public int[] ObjectKeys;

            public float[] CurrentRowHeights;

            public int[] ColumnIDs;
            public TableDataSourceMode DataSourceMode;
            public string FormulaString;
            public bool ShowTitles;
            public SortColumn[] SortColumns;
            public bool ShowObjects;
            public int[] HiddenObjectKeys;
            public string LayerKey;
            /// <summary>
            /// Only the map and map layer keys are kept; RestoreState clears the cached map layer
            /// so it is not carried over.
            /// </summary>
            public int MapKey;
            public int MapLayerKey;

            public bool IsTitleRepeating;
            public bool IsTransposed;

            public float[] ColumnWidths;
            public float CellPadding;
            public RECTANGLE Position;
            public bool SupportsMultiLineText;
            public bool AutoWrap;
            public ShadowDescription Shadow;
            public bool IsMainElement;
            public bool Dirty;

            /// <summary>
            /// Rough byte estimate built from a 28-byte base plus fixed per-item sizes: 8 per long,
            /// 4 per int or float, 96 per pen description, 117 per cell format and 12 per TOC
            /// entry. Strings, the rectangle and the shadow get flat amounts. The arrays
            /// dereferenced without a null check must be non-null, or this getter throws.
            /// </summary>
            public int MemorySize {
                get {
                    int size = 28;
                    size += ColumnWidths.Length * 4;

                    // formats
                    size += SingleCellFormatKeys.Length * 8;
                    size += SingleCellFormatNumbers.Length * 4;
                    size += RowCellFormats.Length * 4;
                    size += ColumnCellFormats.Length * 4;

                    // line formats
                    size += LineFormatTypes.Length * 96;
                    size += SingleHorizontalLineFormatKeys.Length * 8;
                    size += SingleHorizontalLineFormatNumbers.Length * 4;
                    size += SingleVerticalLineFormatKeys.Length * 8;
                    size += SingleVerticalLineFormatNumbers.Length * 4;
                    size += VerticalLineFormats.Length * 4;
                    size += HorizontalLineFormats.Length * 4;

                    // text matrix
                    if (DataSourceMode == TableDataSourceMode.Text ||
                        DataSourceMode == TableDataSourceMode.ObjectIDs) {
                        // Treats the matrix as rectangular by using the first row's length for
                        // every row; for example, 10 rows of 4 cells add 10 * 4 * 64 = 2560 bytes.
                        // A null or empty matrix adds nothing.
                        size += TextMatrix != null && TextMatrix.Length > 0
                            ? TextMatrix.Length * TextMatrix[0].Length * 64 // assume avg 64 bytes per cell
                            : 0;
                    }

                    // remains
                    size += CellFormatTypes.Length * 117;

                    // ObjectKeys and ColumnIDs may be null in a snapshot, so they are counted only
                    // when present.
                    if (ObjectKeys != null) {
                        size += ObjectKeys.Length * 4;
                    }

                    if (ColumnIDs != null) {
                        size += ColumnIDs.Length * 4;
                    }

                    size += 16; // Formula
                    size += 64; // Layerkey
                    size += 16; // -
                    size += 4; // bool
                    size += 24; // RECT
                    size += 4; // bool
                    size += 4; // bool
                    size += 1193; // ShadowDescription

                    // TOCEntryInfos has no null check here, so a snapshot taken while the element
                    // had no TOC entry infos would throw at this point.
                    size += (TOCEntryInfos.Length * 12);

                    return size;
                }
            }
        };

        #endregion

        /// <summary>
        /// Builds the snapshot by copying arrays with Clone and lists with ToArray, so later edits
        /// to the table do not reach it. SortColumns, TOCFormat, TOCEntryInfos and Shadow are
        /// assigned directly rather than cloned.
        /// </summary>
        public override IMemento CreateMemento() {
            Memento state = new Memento();

            state.CellFormatTypes = _cellFormatTypes.ToArray();

            state.SingleCellFormatKeys = new long[_singleCellFormats.Count];
            state.SingleCellFormatNumbers = new int[_singleCellFormats.Count];
            int index = 0;
            // SortedDictionary enumerates in ascending key order, and the running index keeps each
            // key aligned with its value in the two arrays.
            foreach (var kvp in _singleCellFormats) {
                state.SingleCellFormatKeys[index] = kvp.Key;
                state.SingleCellFormatNumbers[index] = kvp.Value;
                index++;
            }

            // Clone makes a new array, so the snapshot's row and column format numbers stay fixed
            // when the element's arrays change.
            state.RowCellFormats = (int[])_rowCellFormats.Clone();
            state.ColumnCellFormats = (int[])_columnCellFormats.Clone();

            state.TableCellFormat = _tableCellFormat;

            state.LineFormatTypes = _lineFormatTypes.ToArray();

            state.SingleHorizontalLineFormatKeys = new long[_singleHorizontalLineFormats.Count];
            state.SingleHorizontalLineFormatNumbers = new int[_singleHorizontalLineFormats.Count];
            index = 0;
            foreach (var kvp in _singleHorizontalLineFormats) {
                state.SingleHorizontalLineFormatKeys[index] = kvp.Key;
                state.SingleHorizontalLineFormatNumbers[index] = kvp.Value;
                index++;
            }

            state.SingleVerticalLineFormatKeys = new long[_singleVerticalLineFormats.Count];
            state.SingleVerticalLineFormatNumbers = new int[_singleVerticalLineFormats.Count];
            index = 0;
            foreach (var kvp in _singleVerticalLineFormats) {
                state.SingleVerticalLineFormatKeys[index] = kvp.Key;
                state.SingleVerticalLineFormatNumbers[index] = kvp.Value;
                index++;
            }

            state.VerticalLineFormats = (int[])_verticalLineFormats.Clone();
            state.HorizontalLineFormats = (int[])_horizontalLineFormats.Clone();

            state.HorizontalTableLineFormat = _horizontalTableLineFormat;
            state.VerticalTableLineFormat = _verticalTableLineFormat;

            state.IsTitleRepeating = _isTitleRepeating;
            state.ColumnWidths = (float[])_columnWidths.Clone();

            List<string[]> matrix = new List<string[]>();
            if (_dataSourceMode == TableDataSourceMode.Text ||
                _dataSourceMode == TableDataSourceMode.ObjectIDs) {
                // The matrix is copied only when its row count equals the row format count, and
                // each row array is cloned. If the counts differ, TextMatrix stays null and a
                // later restore leaves the current matrix untouched.
                if (_textMatrix != null && _textMatrix.Count == _rowCellFormats.Length) {
                    for (int row = 0; row < _rowCellFormats.Length; row++) {
                        matrix.Add((string[])_textMatrix[row].Clone());
                    }
                    state.TextMatrix = matrix.ToArray();
                }
            }

            // Null collections stay null in the snapshot, which RestoreState reads as "keep the
            // current value".
            if (_objectKeys != null) {
                state.ObjectKeys = _objectKeys.ToArray();
            }

            if (_currentRowHeights != null) {
                state.CurrentRowHeights = _currentRowHeights.ToArray();
            }

            if (_layerColumnIDs != null) {
                state.ColumnIDs = (int[])_layerColumnIDs.Clone();
            }

            state.DataSourceMode = _dataSourceMode;
            state.FormulaString = _formulaString;
            state.ShowTitles = _showTitles;
            state.SortColumns = _sortColumns;
            state.ShowObjects = _showObjects;
            if (_hiddenObjectKeys != null) {
                state.HiddenObjectKeys = _hiddenObjectKeys.ToArray();
            }
            // Only the layer key is stored; the layer object is looked up again from the project
            // when the snapshot is restored.
            if (_layer != null) {
                state.LayerKey = _layer.Key;
            }

            state.MapKey = _mapKey;
            state.MapLayerKey = _mapLayerKey;

            state.Position = _rect;
            state.CellPadding = _cellPadding;
            state.SupportsMultiLineText = _supportsMultiLineText;
            state.AutoWrap = _autoWrap;
            state.IsMainElement = _isMainElement;
            state.Shadow = _shadow;

            state.Dirty = _tableDirty;
            state.IsTransposed = _isTransposed;

            state.TOCFormat = _tocFormat;
            state.TOCEntryInfos = _tocEntryInfos;

            return state;
        }

        /// <summary>
        /// Reapplies a snapshot made by CreateMemento. Every collection is rebuilt as a new
        /// instance so the element never shares arrays with the memento, which can then be restored
        /// again.
        /// </summary>
        public override void RestoreState(IMemento memento) {
            // A disposed element ignores the restore entirely, including the event deregistration
            // below.
            if (_disposed) return;

            // Restoring the memento can change the data source objects. We force
            // the layer to reanalyze itself by deregistering the events on the table
            // and re-registering them after the memento has been loaded.
            //
            if (_isMainElement) {
                DeregisterEvents();
            }

            // The cast throws if the memento was produced by a different element type.
            Memento state = (Memento)memento;

            _cellFormatTypes = new List<CellFormat>();
            for (int i = 0; i < state.CellFormatTypes.Length; i++) {
                _cellFormatTypes.Add(state.CellFormatTypes[i]);
            }

            _singleCellFormats = new SortedDictionary<long, int>();
            // Add throws on a duplicate key; keys from CreateMemento come from a dictionary, so
            // they are unique.
            for (int i = 0; i < state.SingleCellFormatKeys.Length; i++) {
                _singleCellFormats.Add(state.SingleCellFormatKeys[i], state.SingleCellFormatNumbers[i]);
            }            

            _rowCellFormats = (int[])state.RowCellFormats.Clone();
            _columnCellFormats = (int[])state.ColumnCellFormats.Clone();

            _tableCellFormat = state.TableCellFormat;

            _lineFormatTypes = new List<PenDescription>();
            for (int i = 0; i < state.LineFormatTypes.Length; i++) {
                _lineFormatTypes.Add(state.LineFormatTypes[i]);
            }            

            _singleHorizontalLineFormats = new SortedDictionary<long, int>();
            for (int i = 0; i < state.SingleHorizontalLineFormatKeys.Length; i++) {
                _singleHorizontalLineFormats.Add(state.SingleHorizontalLineFormatKeys[i],
                    state.SingleHorizontalLineFormatNumbers[i]);
            }            

            _singleVerticalLineFormats = new SortedDictionary<long, int>();
            for (int i = 0; i < state.SingleVerticalLineFormatKeys.Length; i++) {
                _singleVerticalLineFormats.Add(state.SingleVerticalLineFormatKeys[i],
                    state.SingleVerticalLineFormatNumbers[i]);
            }

            _verticalLineFormats = (int[])state.VerticalLineFormats.Clone();
            _horizontalLineFormats = (int[])state.HorizontalLineFormats.Clone();

            _horizontalTableLineFormat = state.HorizontalTableLineFormat;
            _verticalTableLineFormat = state.VerticalTableLineFormat;

            _isTitleRepeating = state.IsTitleRepeating;
            _columnWidths = (float[])state.ColumnWidths.Clone();

            // When the mode is not Text or ObjectIDs, or the snapshot holds no matrix, the current
            // _textMatrix is kept as it is.
            List<string[]> matrix = new List<string[]>();
            _dataSourceMode = state.DataSourceMode;
            if (_dataSourceMode == TableDataSourceMode.Text ||
                _dataSourceMode == TableDataSourceMode.ObjectIDs) {
                if (state.TextMatrix != null) {
                    for (int row = 0; row < state.TextMatrix.Length; row++) {
                        matrix.Add((string[])state.TextMatrix[row].Clone());
                    }
                    _textMatrix = matrix;
                }
            }

            // Three cases: if the snapshot had no layer but one is set now, references are reset
            // and the layer is cleared; if the snapshot names a layer, it is resolved from the
            // project; if both are null, nothing changes.
            if (state.LayerKey == null && _layer != null) {
                UpdateReferences(0);
                _layer = null;
            } else if (state.LayerKey != null) {
                Layer layer = (Layer)_owner.Project.Layers[state.LayerKey];

                // Compares as object to test instance identity. UpdateRefsOnLayerChange runs
                // before the assignment, so it still sees the old _layer.
                if ((object)layer != (object)_layer) {
                    UpdateRefsOnLayerChange(layer);
                    _layer = layer;
                }
            }
            _mapKey = state.MapKey;
            _mapLayerKey = state.MapLayerKey;
            // Cleared so the map layer is resolved again from the restored keys rather than kept
            // from the previous state.
            _mapLayer = null;
            _showTitles = state.ShowTitles;
            _sortColumns = state.SortColumns;
            _showObjects = state.ShowObjects;
            // A null snapshot value clears the hidden keys; otherwise the keys are copied into a
            // new list.
            _hiddenObjectKeys = state.HiddenObjectKeys == null ? null : new List<int>(state.HiddenObjectKeys);
            _formulaString = state.FormulaString;

            // Unlike hidden keys, a null ObjectKeys in the snapshot leaves the current _objectKeys
            // in place; row heights and column IDs below follow the same rule.
            if (state.ObjectKeys != null) {
                _objectKeys = new List<int>();
                for (int i = 0; i < state.ObjectKeys.Length; i++) {
                    _objectKeys.Add(state.ObjectKeys[i]);
                }
            }

            if (state.CurrentRowHeights != null) {
                _currentRowHeights = new List<float>();
                for (int i = 0; i < state.CurrentRowHeights.Length; i++) {
                    _currentRowHeights.Add(state.CurrentRowHeights[i]);
                }
            }

            if (state.ColumnIDs != null) {
                _layerColumnIDs = (int[])state.ColumnIDs.Clone();
            }

            // Selection is never restored: it is always reset to an empty set, with long.MinValue
            // as the active cell.
            _selectedCells = new SortedDictionary<long, bool>();
            _activeCell = long.MinValue;

            _rect = state.Position;
            _cellPadding = state.CellPadding;
            _supportsMultiLineText = state.SupportsMultiLineText;
            _autoWrap = state.AutoWrap;
            // The restored value decides the re-registration below, so it can differ from the
            // value that controlled deregistration at the start.
            _isMainElement = state.IsMainElement;
            _shadow = state.Shadow;
            _tableDirty = state.Dirty;
            _tocFormat = state.TOCFormat;
            _tocEntryInfos = state.TOCEntryInfos;
            _isTransposed = state.IsTransposed;

            if (_isMainElement) {
                RegisterEvents();

                // While a transaction is open, TransactionCommitHandler is registered to receive
                // commit events from the hub.
                if (_transaction != null) {
                    EventHub.Listener ett = new EventHub.Listener(TransactionCommitHandler);
                    EventHub.Register(ett, EventHub.EventType.TransactionCommit);
                }
            }
        }

        #endregion
    }
}
