/*
 * Edits the table's shape and content, and every cell-keyed map in this table uses the key (row <<
 * 32) + column. Rows or columns of text can be inserted by hand. The rows or columns can be
 * rebuilt from the object keys a layer supplies under the current data source mode, or rebuilt
 * from headings as a table of contents, and simple flags can be set. Each insert first moves every
 * piece of per-cell and per-line state (selection, active cell, line and cell format overrides,
 * format index arrays) out of the way, working from the far end backwards, and only then places
 * the new text. Every method throws ObjectDisposedException once the element is disposed. Every
 * mutator except the dirty-flag setter does nothing without a Transaction, and each one calls
 * SaveObjectMemento before it changes state.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Drawing;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;

using BrushDescription = SymeLor.GeoMarketing.Shared.BrushDescription;
using FontDescription = SymeLor.GeoMarketing.Shared.FontDescription;
using PenDescription = SymeLor.GeoMarketing.Shared.PenDescription;

namespace SymeLor.GeoMarketing.Backend
{
    public partial class TableElement : FilledLayoutElement, ITableElement, ITOCElement
    {
        #region --- interface implementations ---

        #region ITableElement

        #region inserting

        /// <summary>
        /// Inserts rowContent.Count rows so that the first new row lands at rowIndex. A rowIndex
        /// equal to the current row count appends. The memento is saved before the argument checks,
        /// so it has already been recorded in ta when one of those checks throws.
        /// </summary>
        internal void InsertRows_Impl(int rowIndex, List<string[]> rowContent, Transaction ta)
        {
            #region argument testing

            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            #endregion

            if (ta != null)
            {
                ta.SaveObjectMemento(this);
                #region additional argument testing

                // Only the modes whose rows are not derived from a layer accept manual row
                // insertion. Every layer-driven mode throws here.
                if (_dataSourceMode != TableDataSourceMode.PreviousStatisticResult &&
                    _dataSourceMode != TableDataSourceMode.TOC)
                {
                    throw new InvalidOperationException("Err_TableBoundToLayer");
                }
                // A rowIndex equal to RowNumber_Impl is allowed and appends at the end, while any
                // larger index throws.
                if (RowNumber_Impl < rowIndex)
                {
                    throw new ArgumentOutOfRangeException("Err_InvalidRowIndex");
                }
                // test if all rows have the same length (= number of columns)
                if (rowContent == null || rowContent.Count == 0)
                {
                    throw new ArgumentOutOfRangeException("Err_InvalidContentLength");
                }
                // Every new row needs exactly one string per column. A null entry in the list
                // fails on its Length access with a NullReferenceException, not with this check's
                // exception.
                foreach (string[] content in rowContent)
                {
                    if (content.Length != _columnWidths.Length)
                    {
                        throw new ArgumentOutOfRangeException("Err_InvalidContentLength");
                    }
                }
                #endregion

                // update selected cell indices
                long index;
                // Adding Count << 32 to a key moves the cell Count rows down, for example
                // inserting 2 rows at 1 turns cell (3,0), key 3 << 32, into key 5 << 32. Walking
                // from the last row upward means each key moves into a slot that is either beyond
                // the old table or already vacated, so no entry is overwritten before it has
                // moved.
                for (int iRow = RowNumber_Impl - 1; iRow >= rowIndex; iRow--)
                {
                    for (int iColumn = 0; iColumn < _columnWidths.Length; iColumn++)
                    {
                        index = (((long)iRow) << 32) + iColumn;
                        if (_selectedCells.ContainsKey(index))
                        {
                            _selectedCells.Remove(index);
                            _selectedCells[index + (((long)rowContent.Count) << 32)] = true;
                        }
                    }
                }
                // A value of -1 means there is no active cell. Its row sits in the high 32 bits,
                // so only the row part is bumped, and only when the active cell is at or below the
                // insertion point.
                if (_activeCell > -1L)
                {
                    int row = (int)(_activeCell >> 32);
                    if (row >= rowIndex)
                    {
                        _activeCell += (((long)rowContent.Count) << 32);
                    }
                }

                // update table line attributes
                long key;
                // Horizontal line keys run over row parts 0 to RowNumber_Impl, one more than there
                // are rows. Line rowIndex keeps its key, and only lines rowIndex+1 and later shift
                // by Count rows, bottom-up for the same overwrite reason as above.
                for (int iRow = RowNumber_Impl; iRow >= rowIndex + 1; iRow--)
                {
                    for (int iColumn = 0; iColumn < _columnWidths.Length; iColumn++)
                    {
                        key = (((long)iRow) << 32) + iColumn;
                        if (_singleHorizontalLineFormats.ContainsKey(key))
                        {
                            _singleHorizontalLineFormats[key + (((long)rowContent.Count) << 32)] = _singleHorizontalLineFormats[key];
                            _singleHorizontalLineFormats.Remove(key);
                        }
                    }
                }
                // Vertical line keys have a column part from 0 to the column count inclusive,
                // because each row has one more border than cells, hence the <= bound.
                for (int iRow = RowNumber_Impl - 1; iRow >= rowIndex; iRow--)
                {
                    for (int iColumn = 0; iColumn <= _columnWidths.Length; iColumn++)
                    {
                        key = (((long)iRow) << 32) + iColumn;
                        if (_singleVerticalLineFormats.ContainsKey(key))
                        {
                            _singleVerticalLineFormats[key + (((long)rowContent.Count) << 32)] = _singleVerticalLineFormats[key];
                            _singleVerticalLineFormats.Remove(key);
                        }
                    }
                }
                // Count entries of -1 are spliced in before position rowIndex+1 of the per-line
                // array. For example, [a,b,c,d] with rowIndex 1 and Count 2 becomes
                // [a,b,-1,-1,c,d].
                List<int> newLineFormats = new List<int>();
                for (int i = 0; i < _horizontalLineFormats.Length; i++)
                {
                    if (i == rowIndex + 1)
                    {
                        for (int j = 0; j < rowContent.Count; j++)
                        {
                            newLineFormats.Add(-1);
                        }
                    }
                    newLineFormats.Add(_horizontalLineFormats[i]);
                }
                // When rowIndex+1 equals the array length the loop never reaches the splice point,
                // so the -1 entries are appended here instead.
                if (rowIndex + 1 == _horizontalLineFormats.Length)
                {
                    for (int j = 0; j < rowContent.Count; j++)
                    {
                        newLineFormats.Add(-1);
                    }
                }
                _horizontalLineFormats = newLineFormats.ToArray();

                // update single cell formats
                for (int iRow = RowNumber_Impl - 1; iRow >= rowIndex; iRow--)
                {
                    for (int iColumn = 0; iColumn < _columnWidths.Length; iColumn++)
                    {
                        // Per-cell format overrides move down by Count rows exactly like the
                        // selection keys, from the bottom row upward.
                        key = (((long)iRow) << 32) + iColumn;
                        if (_singleCellFormats.ContainsKey(key))
                        {
                            _singleCellFormats[key + (((long)rowContent.Count) << 32)] = _singleCellFormats[key];
                            _singleCellFormats.Remove(key);
                        }
                    }
                }

                // update cell formats for new rows
                List<int> newRowCellFormats = new List<int>();
                // The per-row cell format array gets Count entries of -1 before position rowIndex.
                // For example, [a,b,c] with rowIndex 1 and Count 1 gives [a,-1,b,c], and a
                // rowIndex equal to the length takes the append branch below.
                for (int i = 0; i < _rowCellFormats.Length; i++)
                {
                    if (i == rowIndex)
                    {
                        for (int j = 0; j < rowContent.Count; j++)
                        {
                            newRowCellFormats.Add(-1);
                        }
                    }
                    newRowCellFormats.Add(_rowCellFormats[i]);
                }
                if (rowIndex == _rowCellFormats.Length)
                {
                    for (int j = 0; j < rowContent.Count; j++)
                    {
                        newRowCellFormats.Add(-1);
                    }
                }
                _rowCellFormats = newRowCellFormats.ToArray();

                // insert rows (only one is inserted at a time)
                for (int i = rowContent.Count - 1; i >= 0; i--)
                {
                    // Inserting each row at the same index in reverse order leaves the new rows in
                    // list order. For rows A and B, B goes in first and A is then placed before
                    // it. Each array is cloned, so the table does not keep the caller's array.
                    _textMatrix.Insert(rowIndex, (string[])rowContent[i].Clone());
                }
            }
        }

        /// <summary>
        /// Inserts columnContent.Count columns so that the first new one lands at columnIndex,
        /// where each array in the list is one whole column with a string for every row. Unlike row
        /// insertion, no data source mode is rejected. The memento is again saved before the checks
        /// run.
        /// </summary>
        internal void InsertColumns_Impl(int columnIndex, List<string[]> columnContent, Transaction ta)
        {
            #region argument testing

            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            #endregion

            if (ta != null)
            {
                ta.SaveObjectMemento(this);
                #region additional argument testing

                // A columnIndex equal to the column count appends, and anything larger throws.
                if (columnIndex > _columnWidths.Length)
                {
                    throw new ArgumentOutOfRangeException("Err_InvalidColumnIndex");
                }
                // test if all columns have the same length (= a row)
                if (columnContent == null || columnContent.Count == 0)
                {
                    throw new ArgumentOutOfRangeException("Err_InvalidContentLength");
                }
                foreach (string[] content in columnContent)
                {
                    // Every new column must supply exactly one string per existing row.
                    if (content.Length != RowNumber_Impl)
                    {
                        throw new ArgumentOutOfRangeException("Err_InvalidContentLength");
                    }
                }
                #endregion

                // update selected cell indices
                long index;
                // The column sits in the low 32 bits of a key, so adding Count moves a cell Count
                // columns right. Keys are walked from the rightmost column leftward so that none
                // is overwritten before it has moved.
                for (int iRow = 0; iRow < RowNumber_Impl; iRow++)
                {
                    for (int iColumn = _columnWidths.Length - 1; iColumn >= columnIndex; iColumn--)
                    {
                        index = (((long)iRow) << 32) + iColumn;
                        if (_selectedCells.ContainsKey(index))
                        {
                            _selectedCells.Remove(index);
                            _selectedCells[index + (long)columnContent.Count] = true;
                        }
                    }
                }
                if (_activeCell > -1L)
                {
                    // Casting the packed value to int keeps its low 32 bits, which is the active
                    // cell's column.
                    int column = (int)_activeCell;
                    if (column >= columnIndex)
                    {
                        _activeCell += (long)columnContent.Count;
                    }
                }

                // update table line attributes
                long key;
                // The <= bound covers the extra bottom line, because there is one more horizontal
                // line than there are rows.
                for (int iRow = 0; iRow <= RowNumber_Impl; iRow++)
                {
                    for (int iColumn = _columnWidths.Length - 1; iColumn >= columnIndex; iColumn--)
                    {
                        key = (((long)iRow) << 32) + iColumn;
                        if (_singleHorizontalLineFormats.ContainsKey(key))
                        {
                            _singleHorizontalLineFormats[key + (long)columnContent.Count] = _singleHorizontalLineFormats[key];
                            _singleHorizontalLineFormats.Remove(key);
                        }
                    }
                }
                for (int iRow = 0; iRow < RowNumber_Impl; iRow++)
                {
                    // The right border moves with the columns, except on appending, where it keeps
                    // its place like _verticalLineFormats below.
                    for (int iColumn = columnIndex < _columnWidths.Length ? _columnWidths.Length : columnIndex - 1; iColumn >= columnIndex; iColumn--)
                    {
                        // For example, with 3 columns and an insert at 1 the loop visits borders
                        // 3, 2 and 1, so the right border 3 moves to 3+Count. When appending at 3
                        // the loop starts at 2, which is below columnIndex, so no border moves.
                        key = (((long)iRow) << 32) + iColumn;
                        if (_singleVerticalLineFormats.ContainsKey(key))
                        {
                            _singleVerticalLineFormats[key + (long)columnContent.Count] = _singleVerticalLineFormats[key];
                            _singleVerticalLineFormats.Remove(key);
                        }
                    }
                }
                List<int> newLineFormats = new List<int>();
                // A columnIndex equal to the last entry's index is the append case. All entries
                // are copied and the -1 entries go after them. Otherwise the -1 entries go before
                // columnIndex. For example, [a,b,c,d] with one column at 3 gives [a,b,c,d,-1], and
                // with one column at 1 gives [a,-1,b,c,d].
                if (columnIndex == _verticalLineFormats.Length - 1)
                {
                    for (int i = 0; i < _verticalLineFormats.Length; i++)
                    {
                        newLineFormats.Add(_verticalLineFormats[i]);
                    }
                    for (int i = 0; i < columnContent.Count; i++)
                    {
                        newLineFormats.Add(-1);
                    }
                }
                else
                {
                    for (int i = 0; i < _verticalLineFormats.Length; i++)
                    {
                        if (i == columnIndex)
                        {
                            for (int j = 0; j < columnContent.Count; j++)
                            {
                                newLineFormats.Add(-1);
                            }
                        }
                        newLineFormats.Add(_verticalLineFormats[i]);
                    }
                }
                _verticalLineFormats = newLineFormats.ToArray();

                // update single cell formats
                for (int iRow = 0; iRow < RowNumber_Impl; iRow++)
                {
                    for (int iColumn = _columnWidths.Length - 1; iColumn >= columnIndex; iColumn--)
                    {
                        key = (((long)iRow) << 32) + iColumn;
                        // Per-cell format overrides shift right by Count columns, walked from the
                        // rightmost column leftward like the selection keys.
                        if (_singleCellFormats.ContainsKey(key))
                        {
                            _singleCellFormats[key + (long)columnContent.Count] = _singleCellFormats[key];
                            _singleCellFormats.Remove(key);
                        }
                    }
                }

                // update cell formats for new columns
                List<int> newColumnCellFormats = new List<int>();
                // The per-column cell format array gets Count entries of -1 before columnIndex, or
                // after every entry when columnIndex equals its length.
                for (int i = 0; i < _columnCellFormats.Length; i++)
                {
                    if (i == columnIndex)
                    {
                        for (int j = 0; j < columnContent.Count; j++)
                        {
                            newColumnCellFormats.Add(-1);
                        }
                    }
                    newColumnCellFormats.Add(_columnCellFormats[i]);
                }
                if (columnIndex == _columnCellFormats.Length)
                {
                    for (int j = 0; j < columnContent.Count; j++)
                    {
                        newColumnCellFormats.Add(-1);
                    }
                }
                _columnCellFormats = newColumnCellFormats.ToArray();

                // insert column content
                List<string[]> newTextMatrix = new List<string[]>();
                // The text matrix is rebuilt row by row, using _rowCellFormats.Length as the row
                // count. In each row the new cells go before old column columnIndex, or after the
                // last cell when appending. The entry columnContent[i][iRow] is row iRow of the
                // i-th new column.
                for (int iRow = 0; iRow < _rowCellFormats.Length; iRow++)
                {
                    List<string> rowContent = new List<string>();
                    for (int iColumn = 0; iColumn < _columnWidths.Length; iColumn++)
                    {
                        if (iColumn == columnIndex)
                        {
                            for (int i = 0; i < columnContent.Count; i++)
                            {
                                rowContent.Add((string)(columnContent[i][iRow].Clone()));
                            }
                        }
                        rowContent.Add(_textMatrix[iRow][iColumn]);
                    }
                    if (columnIndex == _columnWidths.Length)
                    {
                        for (int i = 0; i < columnContent.Count; i++)
                        {
                            rowContent.Add((string)(columnContent[i][iRow].Clone()));
                        }
                    }
                    newTextMatrix.Add(rowContent.ToArray());
                }
                _textMatrix = newTextMatrix;

                // update column width
                float width = 0f;
                // The table's total width is kept. For example, widths [30,60] total 90, and
                // inserting one column gives a factor of 2/3, so the old columns become [20,40]
                // and the new one gets the remaining 30, giving [20,30,40] when it is inserted at
                // 1.
                for (int iColumn = 0; iColumn < _columnWidths.Length; iColumn++)
                {
                    width += _columnWidths[iColumn];
                }
                // The factor n/(n+k) shrinks every old column proportionally. _columnWidths still
                // holds the old widths here, since it is only replaced at the end.
                float reducingFactor = (float)_columnWidths.Length / (float)(columnContent.Count + _columnWidths.Length);
                float reducedWidth = 0f;
                List<float> newColumnWidths = new List<float>();
                for (int iColumn = 0; iColumn < _columnWidths.Length; iColumn++)
                {
                    newColumnWidths.Add(_columnWidths[iColumn] * reducingFactor);
                    reducedWidth += newColumnWidths[iColumn];
                }
                // The width freed by the shrink is split equally among the new columns.
                float newColumnWidth = (width - reducedWidth) / (float)columnContent.Count;
                for (int i = 0; i < columnContent.Count; i++)
                {
                    // Inserting at columnIndex + i keeps the new columns in list order.
                    newColumnWidths.Insert(columnIndex + i, newColumnWidth);
                }
                _columnWidths = newColumnWidths.ToArray();
            }
        }
        #endregion

        /// <summary>
        /// Rebuilds the object rows, or the object columns when the table is transposed, from the
        /// layer's keys chosen by the current data source mode. Statistic keys that are already
        /// present are kept at the end. Lines are added or removed at the right places, and
        /// ReplaceKeys_Impl then assigns the final keys. Nothing happens without a transaction.
        /// </summary>
        internal void UpdateDataFromLayer(Transaction ta)
        {
            #region argument testing

            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            #endregion

            if (ta != null)
            {
                // These two modes hold content that is not taken from a layer, so they return
                // before any memento is saved.
                if (_dataSourceMode == TableDataSourceMode.PreviousStatisticResult || 
                    _dataSourceMode == TableDataSourceMode.TOC)
                {
                    // nothing to do here
                    return;
                }
                ta.SaveObjectMemento(this);

                // First get the keys of all objects that need to be in the table
                int[] newObjectKeys = new int[0];
                // The kept object lists start from the rows, hidden ones included.
                List<int> previousKeys = KeysIncludingHidden_Impl();

                // With no layer, or a disposed one, newObjectKeys stays empty and the table is cut
                // down to its title line or to the single -1 placeholder set below.
                if (_layer != null && !_layer.Disposed)
                {
                    // The read lock is taken through the transaction before the layer is queried.
                    _layer.ReadLock(ta);
                    switch (_dataSourceMode)
                    {
                        // Every object key of the layer is used, followed by the statistic keys of
                        // the current _objectKeys in their present order.
                        case TableDataSourceMode.AllObjectsInLayerDataView:
                            List<int> keyList = new List<int>(_layer.GetAllObjectKeys());
                            if (_objectKeys != null)
                            {
                                for (int i = 0; i < _objectKeys.Count; i++)
                                {
                                    if (IsStatisticKey(_objectKeys[i]))
                                    {
                                        keyList.Add(_objectKeys[i]);
                                    }
                                }
                            }
                            newObjectKeys = keyList.ToArray();
                            break;
                        // Only the keys shown before that the layer still knows are kept, ordered
                        // by the layer's sorted index. Objects that were not shown before are not
                        // added, and keys that are gone that are not statistic keys are dropped.
                        case TableDataSourceMode.AllObjectsInLayer:
                            List<int> anObjects = new List<int>();
                            List<int> anSorted = new List<int>();
                            if (previousKeys != null)
                            {
                                for (int i = 0; i < previousKeys.Count; i++)
                                {
                                    int actualKey = previousKeys[i];
                                    int sortedIndex = _layer.GetSortedObjectIndex(actualKey);
                                    if (sortedIndex > -1)
                                    {
                                        anObjects.Add(actualKey);
                                        anSorted.Add(sortedIndex);
                                    }
                                    else if (IsStatisticKey(actualKey))
                                    {
                                        anObjects.Add(actualKey);
                                        // Statistic keys get sort values just below Int32.MaxValue
                                        // that grow with their old position. With 5 previous keys,
                                        // statistic keys at 3 and 4 get MaxValue-2 and MaxValue-1,
                                        // so they sort after every layer object and keep their
                                        // order.
                                        anSorted.Add(Int32.MaxValue - (previousKeys.Count - i));
                                    }
                                }
                            }
                            newObjectKeys = anObjects.ToArray();
                            int[] newIndices = anSorted.ToArray();
                            // Array.Sort with a keys array and an items array sorts newIndices and
                            // applies the same permutation to newObjectKeys.
                            Array.Sort<int, int>(newIndices, newObjectKeys);
                            break;
                        case TableDataSourceMode.LayerDataViewFilteredByFormula:
                            // When the formula is not valid as a Boolean expression no layer
                            // object passes, and only the statistic keys remain.
                            ParseException exception = _layer.TestFormula(_formulaString, FormulaDataType.Boolean);
                            List<int> filteredKeys = null;
                            if (exception != null)
                            {
                                // the input formula is not valid
                                filteredKeys = new List<int>();
                            }
                            else
                            {
                                filteredKeys = new List<int>(_layer.FilterKeys(_formulaString, _layer.GetAllObjectKeys()));
                            }
                            if (_objectKeys != null)
                            {
                                for (int i = 0; i < _objectKeys.Count; i++)
                                {
                                    if (IsStatisticKey(_objectKeys[i]))
                                    {
                                        filteredKeys.Add(_objectKeys[i]);
                                    }
                                }
                            }
                            newObjectKeys = filteredKeys.ToArray();
                            break;
                        case TableDataSourceMode.SelectedObjectsInLayerDataView:
                            List<int> selectedKeys = new List<int>();
                            List<int> selectedIndices = new List<int>();
                            // While no selection refresh is requested, the rows shown before are
                            // kept exactly as in AllObjectsInLayer. newIndices is the variable
                            // declared in that earlier case, because all switch sections share one
                            // scope.
                            if (!_updateSelection)
                            {
                                if (previousKeys != null)
                                {
                                    for (int i = 0; i < previousKeys.Count; i++)
                                    {
                                        int actualKey = previousKeys[i];
                                        int sortedIndex = _layer.GetSortedObjectIndex(actualKey);
                                        if (sortedIndex > -1)
                                        {
                                            selectedKeys.Add(actualKey);
                                            selectedIndices.Add(sortedIndex);
                                        }
                                        else if (IsStatisticKey(actualKey))
                                        {
                                            selectedKeys.Add(actualKey);
                                            selectedIndices.Add(Int32.MaxValue - (previousKeys.Count - i));
                                        }
                                    }
                                }
                                newObjectKeys = selectedKeys.ToArray();
                                newIndices = selectedIndices.ToArray();
                                Array.Sort<int, int>(newIndices, newObjectKeys);
                            }
                            else
                            {
                                // The request flag is cleared so that later updates keep the
                                // current rows again. The layer is walked in sorted order and the
                                // keys selected in its current user view are collected, followed
                                // by the statistic keys.
                                _updateSelection = false;
                                UserLayerView uv = (UserLayerView)_layer.CurrentUserView;
                                for (int i = 0; i < _layer.ObjectCount; i++)
                                {
                                    int unsortedIndex = _layer.SortedIndexToUnsortedIndex_Impl(i);
                                    if (uv.IsSelected_Unsorted(unsortedIndex))
                                    {
                                        selectedKeys.Add(_layer.UnsortedIndexToKey_Impl(unsortedIndex));
                                    }
                                }
                                if (_objectKeys != null)
                                {
                                    for (int i = 0; i < _objectKeys.Count; i++)
                                    {
                                        if (IsStatisticKey(_objectKeys[i]))
                                        {
                                            selectedKeys.Add(_objectKeys[i]);
                                        }
                                    }
                                }
                                newObjectKeys = selectedKeys.ToArray();
                            }
                            break;
                        case TableDataSourceMode.VisibleObjectsInMap:
                            List<int> visibleKeys = new List<int>();
                            MapLayer mapLayer = GetMapLayer();
                            if (mapLayer != null)
                            {
                                for (int i = 0; i < _layer.ObjectCount; i++)
                                {
                                    int unsortedIndex = _layer.SortedIndexToUnsortedIndex_Impl(i);
                                    // Negative unsorted indices are skipped before the visibility
                                    // check. Statistic keys are appended below even when no map
                                    // layer is found.
                                    if (unsortedIndex >= 0 && mapLayer.IsObjectVisible_Impl(unsortedIndex))
                                    {
                                        visibleKeys.Add(_layer.UnsortedIndexToKey_Impl(unsortedIndex));
                                    }
                                }
                            }
                            if (_objectKeys != null)
                            {
                                for (int i = 0; i < _objectKeys.Count; i++)
                                {
                                    if (IsStatisticKey(_objectKeys[i]))
                                    {
                                        visibleKeys.Add(_objectKeys[i]);
                                    }
                                }
                            }
                            newObjectKeys = visibleKeys.ToArray();
                            break;
                        case TableDataSourceMode.PreviousStatisticResult:
                            // nothing to do here
                            return;
                        // Any other mode leaves the table untouched but returns only after the
                        // memento has been saved.
                        default:
                            return;
                    }
                }
                // The keys are ordered first, and then the hidden rows are filtered out.
                newObjectKeys = HideObjectRows_Impl(OrderObjectKeys_Impl(newObjectKeys));
                // An empty key set without a title line becomes one -1 key, so one data line is
                // kept.
                if (newObjectKeys.Length == 0 && !_showTitles)
                {
                    newObjectKeys = new int[1] {-1};
                }

                int realColumns;
                // realColumns counts the lines along the object axis, which is columns when
                // transposed and rows otherwise.
                if (_isTransposed)
                {
                    realColumns = _columnCellFormats.Length;
                }
                else
                {
                    realColumns = _rowCellFormats.Length;
                }
                int oldKeyCount = _objectKeys == null ? 0 : _objectKeys.Count;
                int oldStatisticPrefix = 0;
                // Counts the statistic keys at the end of the old key list, for example 2 for
                // [5,8,S1,S2].
                for (int i = oldKeyCount - 1; i > -1 && IsStatisticKey(_objectKeys[i]); i--)
                {
                    oldStatisticPrefix ++;
                }
                int newStatisticPrefix = 0;
                for (int i = newObjectKeys.Length - 1; i > -1 && IsStatisticKey(newObjectKeys[i]); i--)
                {
                    newStatisticPrefix ++;
                }
                int statCountDifference = newStatisticPrefix - oldStatisticPrefix;
                // The change in non-statistic keys. With 4 old keys of which 2 are statistic, and
                // 6 new keys of which 1 is statistic, statCountDifference is -1 and this is 6-4+1
                // = 3.
                int rowRealCountDifference = newObjectKeys.Length - oldKeyCount - statCountDifference;

                if (_showTitles)
                {
                    if (_objectKeys == null || _objectKeys.Count != realColumns - 1)
                    {
                        // _objectKeys must be created newly
                        _objectKeys = new List<int>();
                        for (int i = 0; i < realColumns - 1; i++)
                        {
                            _objectKeys.Add(-1);
                        }
                        if (realColumns > newObjectKeys.Length + 1)
                        {
                            // the number of rows must be reduced
                            if (_isTransposed)
                            {
                                RemoveLastColumns_Impl(realColumns - newObjectKeys.Length - 1, ta);
                            }
                            else
                            {
                                RemoveLastRows_Impl(realColumns - newObjectKeys.Length - 1, ta);
                            }
                        }
                        else if (realColumns < newObjectKeys.Length + 1)
                        {
                            // the number of rows must be increased
                            if (_isTransposed)
                            {
                                AddColumns_Impl(realColumns, newObjectKeys.Length + 1 - realColumns, ta);
                            }
                            else
                            {
                                AddRows_Impl(realColumns, newObjectKeys.Length + 1 - realColumns, ta);
                            }
                        }
                    }
                    else
                    {
                        // the number of rows remains, check the statistic rows
                        if (rowRealCountDifference < 0)
                        {
                            // the number of new statistics rows is smaller than the old one
                            if (_isTransposed)
                            {
                                RemoveLastColumns_Impl(_objectKeys.Count - oldStatisticPrefix, -rowRealCountDifference, ta);
                            }
                            else
                            {
                                RemoveLastRows_Impl(_objectKeys.Count - oldStatisticPrefix, -rowRealCountDifference, ta);
                            }
                        }
                        else if (rowRealCountDifference > 0)
                        {
                            // the number of new statistics rows is larger than the old one
                            if (_isTransposed)
                            {
                                AddColumns_Impl(_objectKeys.Count - oldStatisticPrefix + 1, rowRealCountDifference, ta);
                            }
                            else
                            {
                                AddRows_Impl(_objectKeys.Count - oldStatisticPrefix + 1, rowRealCountDifference, ta);
                            }
                        }
                        // Statistic lines are adjusted only after the non-statistic ones, and at
                        // the current end of the table. The array lengths are read again here, so
                        // they already include the change made above.
                        if (statCountDifference < 0)
                        {
                            // the number of new statistics rows is smaller than the old one
                            if (_isTransposed)
                            {
                                RemoveLastColumns_Impl(_columnCellFormats.Length - 1, -statCountDifference, ta);
                            }
                            else
                            {
                                RemoveLastRows_Impl(_rowCellFormats.Length - 1, -statCountDifference, ta);
                            }
                        }
                        else if (statCountDifference > 0)
                        {
                            // the number of new statistics rows is larger than the old one
                            if (_isTransposed)
                            {
                                AddColumns_Impl(_columnCellFormats.Length, statCountDifference, ta);
                            }
                            else
                            {
                                AddRows_Impl(_rowCellFormats.Length, statCountDifference, ta);
                            }
                        }
                    }
                }
                else
                {
                    // Without a title line the table must have exactly one line per key. Otherwise
                    // the key list is refilled with -1 and lines are added or removed at the end.
                    if (_objectKeys == null || _objectKeys.Count != realColumns)
                    {
                        // _objectKeys must be created newly
                        _objectKeys = new List<int>();
                        for (int i = 0; i < realColumns; i++)
                        {
                            _objectKeys.Add(-1);
                        }
                        if (realColumns > newObjectKeys.Length)
                        {
                            // the number of columns must be reduced
                            if (_isTransposed)
                            {
                                RemoveLastColumns_Impl(realColumns - newObjectKeys.Length, ta);
                            }
                            else
                            {
                                RemoveLastRows_Impl(realColumns - newObjectKeys.Length, ta);
                            }
                        }
                        else if (realColumns < newObjectKeys.Length)
                        {
                            // the number of columns must be increased
                            if (_isTransposed)
                            {
                                AddColumns_Impl(realColumns, newObjectKeys.Length - realColumns, ta);
                            }
                            else
                            {
                                AddRows_Impl(realColumns, newObjectKeys.Length - realColumns, ta);
                            }
                        }
                    }
                    else
                    {
                        // the number of rows remains, but check the statistic rows
                        if (rowRealCountDifference < 0)
                        {
                            // the number of rows is smaller than the old one in total, 
                            // including all those rows that represent statistics
                            if (_isTransposed)
                            {
                                // Without a title line, _objectKeys.Count - oldStatisticPrefix - 1
                                // is the index of the last non-statistic line, and the additions
                                // below go in at the next index, the first statistic line.
                                RemoveLastColumns_Impl(_objectKeys.Count - oldStatisticPrefix - 1, -rowRealCountDifference, ta);
                            }
                            else
                            {
                                RemoveLastRows_Impl(_objectKeys.Count - oldStatisticPrefix - 1, -rowRealCountDifference, ta);
                            }
                        }
                        else if (rowRealCountDifference > 0)
                        {
                            // the number of rows is larger than the old one in total, 
                            // including all those rows that represent statistics
                            if (_isTransposed)
                            {
                                AddColumns_Impl(_objectKeys.Count - oldStatisticPrefix, rowRealCountDifference, ta);
                            }
                            else
                            {
                                AddRows_Impl(_objectKeys.Count - oldStatisticPrefix, rowRealCountDifference, ta);
                            }
                        }
                        if (statCountDifference < 0)
                        {
                            // the number of new statistics rows is smaller than the old one
                            if (_isTransposed)
                            {
                                RemoveLastColumns_Impl(_columnCellFormats.Length - 1, -statCountDifference, ta);
                            }
                            else
                            {
                                RemoveLastRows_Impl(_rowCellFormats.Length - 1, -statCountDifference, ta);
                            }
                        }
                        else if (statCountDifference > 0)
                        {
                            // the number of new statistics rows is larger than the old one
                            if (_isTransposed)
                            {
                                AddColumns_Impl(_columnCellFormats.Length, statCountDifference, ta);
                            }
                            else
                            {
                                AddRows_Impl(_rowCellFormats.Length, statCountDifference, ta);
                            }
                        }
                    }
                }

                // Now all rows are inserted, but they are in wrong order
                ReplaceKeys_Impl(newObjectKeys, ta);
            }
        }

        /// <summary>
        /// Rebuilds the whole layout and text of a table-of-contents table from the document
        /// headings. The table gets two columns, one row per entry, and formats taken from the TOC
        /// format. It works only in TOC mode and only with a transaction.
        /// </summary>
        internal void UpdateTableOfContents(Transaction ta)
        {
            #region argument testing

            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            #endregion

            if (ta != null)
            {
                if (_dataSourceMode != TableDataSourceMode.TOC)
                {
                    // nothing to do here
                    return;
                }
                // Other modes return before the memento is saved.
                ta.SaveObjectMemento(this);

                // cancel connections from document to this element
                // because some methods below would update the current content of this element
                DeregisterEvents();

                List<EntryInfo> entryInfos;
                // GetHeadings fills entryInfos alongside the text, and each entry becomes one row.
                List<string[]> textMatrix = GetHeadings(out entryInfos, true);

                // The format type tables are cleared together with every per-cell and per-line
                // override, so every format number used afterwards is obtained again through the
                // GetXFormatNumber_Impl methods.
                _cellFormatTypes.Clear();
                _lineFormatTypes.Clear();
                _singleCellFormats.Clear();
                _singleHorizontalLineFormats.Clear();
                _singleVerticalLineFormats.Clear();
                _cellPadding = PADDING_STARTVALUE;
                _space = PADDING_STARTVALUE * 2f;
                _isTransposed = false;

                // the following must be done in this order because the row height
                // is determined from the font height that might be set by line formats
                CellFormat format = TOCFormat.ContentLevelFormats[0].Clone();
                // The level format is cloned so that setting its brush to the TOC background does
                // not change the TOC format itself.
                format.brush = TOCFormat.Background;
                _tableCellFormat = GetCellFormatNumber_Impl(format);
                _columnWidths = _tocFormat.ColumnWidths;
                _horizontalTableLineFormat = GetLineFormatNumber_Impl(PenDescription.CreateInvisible());
                _verticalTableLineFormat = GetLineFormatNumber_Impl(PenDescription.CreateInvisible());

                // Every format index array is reset to -1 for this shape: one entry per row, two
                // columns (the content and page columns used below), rows+1 horizontal lines and 3
                // vertical lines.
                int rows = entryInfos.Count;
                _rowCellFormats = new int[rows];
                for (int i = 0; i < _rowCellFormats.Length; i++)
                {
                    _rowCellFormats[i] = -1;
                }
                _columnCellFormats = new int[2];
                for (int i = 0; i < _columnCellFormats.Length; i++)
                {
                    _columnCellFormats[i] = -1;
                }
                _horizontalLineFormats = new int[rows + 1];
                for (int i = 0; i < _horizontalLineFormats.Length; i++)
                {
                    _horizontalLineFormats[i] = -1;
                }
                _verticalLineFormats = new int[3];
                for (int i = 0; i < _verticalLineFormats.Length; i++)
                {
                    _verticalLineFormats[i] = -1;
                }
                // Six update flag sets with every bit on, so that all line properties are applied.
                PenDescription.UpdateFlags[] lineUpdate = new PenDescription.UpdateFlags[6] {
                    (PenDescription.UpdateFlags)~0, 
                    (PenDescription.UpdateFlags)~0,
                    (PenDescription.UpdateFlags)~0, 
                    (PenDescription.UpdateFlags)~0, 
                    (PenDescription.UpdateFlags)~0, 
                    (PenDescription.UpdateFlags)~0 };
                // Six update flag sets with no bit set, so that the line formats are left as they
                // are.
                PenDescription.UpdateFlags[] lineUpdateNone = new PenDescription.UpdateFlags[6] {
                    (PenDescription.UpdateFlags)0, 
                    (PenDescription.UpdateFlags)0, 
                    (PenDescription.UpdateFlags)0, 
                    (PenDescription.UpdateFlags)0, 
                    (PenDescription.UpdateFlags)0, 
                    (PenDescription.UpdateFlags)0 };
                PenDescription.CreateInvisible();
                PenDescription.CreateInvisible();
                PenDescription.CreateInvisible();
                PenDescription.CreateInvisible();
                PenDescription.CreateInvisible();
                PenDescription.CreateInvisible();
                // In this call the first pair of TableArea values spans the columns and the second
                // spans the rows, so it covers the whole table. The cell, font and brush update
                // flags are zero, so only the TOC line formats take effect, with all their
                // properties.
                FormatArea(new TableArea(0, _columnCellFormats.Length - 1, 0, _rowCellFormats.Length - 1), 
                           new CellFormat(FontDescription.CreateDefault(), BrushDescription.CreateDefault(), ContentAlignment.MiddleCenter), 
                           (CellFormat.UpdateFlags)0, (FontDescription.UpdateFlags)0, (BrushDescription.UpdateFlags)0, 
                           _tocFormat.LineFormats, lineUpdate);

                // Each entry's Level indexes both the content and the page level format arrays, so
                // it must be a valid index into each of them.
                for (int i = 0; i < entryInfos.Count; i++)
                {
                    // In the untransposed layout, TableArea(0,0,i,i) is the content cell of row i
                    // and TableArea(1,1,i,i) is its page cell. Both get every cell, font and brush
                    // property and no line changes.
                    if (_isTransposed)
                    {
                        // Address all content of a TOC element
                        FormatArea(new TableArea(i, i, 0, 0), 
                                   _tocFormat.ContentLevelFormats[entryInfos[i].Level], 
                                   (CellFormat.UpdateFlags)(~0), (FontDescription.UpdateFlags)(~0), 
                                   unchecked((BrushDescription.UpdateFlags)(~0)),
                                   _tocFormat.LineFormats, lineUpdateNone);

                        // Address all content of a TOC page
                        FormatArea(new TableArea(i, i, 1, 1), 
                                   _tocFormat.PageLevelFormats[entryInfos[i].Level], 
                                   (CellFormat.UpdateFlags)(~0), (FontDescription.UpdateFlags)(~0), 
                                   unchecked((BrushDescription.UpdateFlags)(~0)),
                                   _tocFormat.LineFormats, lineUpdateNone);
                    }
                    else
                    {
                        // Address all content of a TOC element
                        FormatArea(new TableArea(0, 0, i, i), 
                                   _tocFormat.ContentLevelFormats[entryInfos[i].Level],
                                   (CellFormat.UpdateFlags)(~0), (FontDescription.UpdateFlags)(~0), 
                                   unchecked((BrushDescription.UpdateFlags)(~0)),
                                   _tocFormat.LineFormats, lineUpdateNone);

                        // Address all content of a TOC page
                        FormatArea(new TableArea(1, 1, i, i), 
                                   _tocFormat.PageLevelFormats[entryInfos[i].Level], 
                                   (CellFormat.UpdateFlags)(~0), (FontDescription.UpdateFlags)(~0), 
                                   unchecked((BrushDescription.UpdateFlags)(~0)),
                                   _tocFormat.LineFormats, lineUpdateNone);
                    }
                }

                // replace the default text values by meaningful stuff
                _tocEntryInfos = entryInfos.ToArray();
                // The heading text and entry infos are stored last, after the layout has been
                // fully rebuilt.
                _textMatrix = textMatrix;

                // The document events are reconnected only after all state is consistent again.
                RegisterEvents();
            }
        }

        /// <summary>
        /// Sets the automatic wrapping flag. An unchanged value returns before the memento, and
        /// without a transaction the flag stays as it was.
        /// </summary>
        internal void SetAutoWrap_Impl(Transaction ta, bool autoWrap)
        {
            #region argument testing

            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            #endregion

            if (autoWrap == _autoWrap)
            {
                // nothing to do
                return;
            }

            if (ta != null)
            {
                ta.SaveObjectMemento(this);
                _autoWrap = autoWrap;
            }
        }

        /// <summary>
        /// Sets the multi-line text flag, under the same rules as SetAutoWrap_Impl.
        /// </summary>
        internal void SetSupportsMultiLineText_Impl(Transaction ta, bool supportsMultiLineText)
        {
            #region argument testing

            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            #endregion

            if (supportsMultiLineText == _supportsMultiLineText)
            {
                // nothing to do
                return;
            }

            if (ta != null)
            {
                ta.SaveObjectMemento(this);

                _supportsMultiLineText = supportsMultiLineText;
            }
        }

        /// <summary>
        /// Unlike the other setters, this one assigns the flag even when ta is null.
        /// </summary>
        internal void SetTableDirty_Impl(bool value, Transaction ta)
        {
            #region argument testing

            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            #endregion

            if (_tableDirty == value)
            {
                // nothing to do
                return;
            }

            // A memento is saved only when a transaction is given and the flag is being cleared.
            // Setting it to true never saves one.
            if (ta != null && !value)
            {
                ta.SaveObjectMemento(this);
            }
            _tableDirty = value;
        }

        /// <summary>
        /// Returns the dirty flag, and throws like the mutators once the element is disposed.
        /// </summary>
        internal bool GetTableDirty_Impl()
        {
            #region argument testing

            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            #endregion

            return _tableDirty;
        }

        #endregion
        #endregion --- interface implementations ---
    }
}
