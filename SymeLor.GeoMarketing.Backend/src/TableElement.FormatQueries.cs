/*
 * Answers format and data queries for a table layout element and carries out its structural edits:
 * transposing, and removing runs of rows or columns either at the end or ending at a given index.
 * Per-cell and per-segment line overrides live in dictionaries keyed by (row << 32) + column.
 * Per-row, per-column and per-line settings are int arrays in which -1 means no format. The row
 * count is the length of _rowCellFormats and the column count the length of _columnCellFormats.
 * Every structural edit keeps these stores, the column widths, the active cell, the selection and
 * the row data (text matrix, object keys or layer column IDs) in step. The remove and TOC-setting
 * methods act only when a Transaction is passed, and a memento is saved so the change can be
 * undone.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
	public partial class TableElement : FilledLayoutElement, ITableElement
	{
		#region Properties

        internal PenDescription GetVerticalLineFormat_Impl(int rowNumber, int columnNumber)
        {
            if (ContainsSingleVerticalLineFormat_Impl(rowNumber, columnNumber))
            {
                return GetSingleVerticalLineFormat_Impl(rowNumber, columnNumber);
            }
            else if (ContainsVerticalLineFormat_Impl(columnNumber))
            {
                return GetVerticalLineFormat(columnNumber);
            }
            else
            {
                return GetVerticalTableLineFormat();
            }
        }

        /// <summary>
        /// The key packs the row into the high 32 bits and the column into the low bits, so row 2,
        /// column 3 gives 2 * 2^32 + 3 = 8589934595. The same packing is used for line overrides,
        /// the active cell and the selection.
        /// </summary>
        internal bool ContainsSingleCellFormat_Impl(int rowNumber, int columnNumber)
        {
            long key = ((long)rowNumber << 32) + columnNumber;
            if (_singleCellFormats.ContainsKey(key))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Row formats are stored as indices, with -1 meaning none. An index at or past the array
        /// end yields false instead of throwing; a negative index is not checked and must not be
        /// passed.
        /// </summary>
        internal bool ContainsRowCellFormat_Impl(int rowNumber)
        {
            if (rowNumber < _rowCellFormats.Length && _rowCellFormats[rowNumber] > -1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Same -1 convention and upper-bound check as the row variant, applied to the per-column
        /// array.
        /// </summary>
        internal bool ContainsColumnCellFormat_Impl(int columnNumber)
        {
            if (columnNumber < _columnCellFormats.Length && _columnCellFormats[columnNumber] > -1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Same -1 convention over the per-row horizontal line array.
        /// </summary>
        internal bool ContainsHorizontalLineFormat_Impl(int rowNumber)
        {
            if (rowNumber < _horizontalLineFormats.Length && _horizontalLineFormats[rowNumber] > -1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Same -1 convention over the per-column vertical line array; this is the middle tier of
        /// GetVerticalLineFormat_Impl.
        /// </summary>
        internal bool ContainsVerticalLineFormat_Impl(int columnNumber)
        {
            if (columnNumber < _verticalLineFormats.Length && _verticalLineFormats[columnNumber] > -1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Looks up an override for one horizontal line segment, using the same packed (row,
        /// column) key as single cell formats.
        /// </summary>
        internal bool ContainsSingleHorizontalLineFormat_Impl(int rowNumber, int columnNumber)
        {
            long key = ((long)rowNumber << 32) + columnNumber;
            if (_singleHorizontalLineFormats.ContainsKey(key))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Looks up an override for one vertical line segment; this is the first tier of
        /// GetVerticalLineFormat_Impl.
        /// </summary>
        internal bool ContainsSingleVerticalLineFormat_Impl(int rowNumber, int columnNumber)
        {
            long key = ((long)rowNumber << 32) + columnNumber;
            if (_singleVerticalLineFormats.ContainsKey(key))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The dictionary stores an index that GetCellFormat_Impl turns into a CellFormat. The
        /// indexer throws KeyNotFoundException when the cell has no override, so check
        /// ContainsSingleCellFormat_Impl first.
        /// </summary>
        internal CellFormat GetLocalSingleCellFormat_Impl(int rowNumber, int columnNumber)
        {
            long key = ((long)rowNumber << 32) + columnNumber;
            return GetCellFormat_Impl(_singleCellFormats[key]);
        }

        /// <summary>
        /// Row texts exist only when the table keeps its own text matrix (LayerExists or SimpleTOC
        /// modes); other modes throw.
        /// </summary>
        internal string[] GetRowStrings_Impl(int rowNumber)
        {
            if (_disposed) { throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName); }

            if (_dataSourceMode != TableDataSourceMode.LayerExists
                && _dataSourceMode != TableDataSourceMode.SimpleTOC)
            {
                throw new InvalidOperationException("Err_TableBoundToLayer");
            }

            try
            {
                // The row is cloned so the caller can change it without touching the stored row.
                // An invalid row index falls to the catch and yields an empty array.
                return (string[])_textMatrix[rowNumber].Clone();
            }
            catch
            {
                return new string[] { };
            }
        }

        /// <summary>
        /// Only SimpleTOC tables hold TOC entries. An invalid row index is not caught here and
        /// throws from the array access.
        /// </summary>
        internal EntryInfo GetTOCEntry(int rowNumber)
        {
            if (_disposed) { throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName); }

            if (_dataSourceMode != TableDataSourceMode.SimpleTOC)
            {
                throw new InvalidOperationException();
            }

            return _tocEntryInfos[rowNumber].Clone();
        }

        /// <summary>
        /// Replaces the TOC entry list only when a transaction is supplied; with a null ta the call
        /// changes nothing.
        /// </summary>
        internal void SetCurrentTOCEntries_Impl(EntryInfo[] entryInfos, Transaction ta)
        {
            if (_disposed) { throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName); }

            if (_dataSourceMode != TableDataSourceMode.SimpleTOC)
            {
                throw new InvalidOperationException();
            }

            if (ta != null)
            {
                // The memento is taken before the array is replaced, so undo can restore the
                // previous list.
                ta.SaveObjectMemento(this);

                // Array.Clone makes a shallow copy, so later replacing or reordering entries in
                // the caller's array does not affect the stored list.
                _tocEntryInfos = (EntryInfo[])entryInfos.Clone();
            }
        }

        /// <summary>
        /// Builds tab-separated text for a rectangular block: cells are joined by tabs and each row
        /// ends in CRLF. An empty or out-of-range block, or any exception while reading cells,
        /// yields an empty string.
        /// </summary>
        internal string GetAreaString_Impl(int row, int column, int rowCount, int columnCount)
        {
            if (_disposed) { throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName); }

            try
            {
                if (rowCount <= 0 || columnCount <= 0)
                {
                    return string.Empty;
                }

                // The block must lie fully inside the table. With 5 rows, row 3 with rowCount 3
                // would need row 5, so the whole request returns empty.
                if (row < 0 || row + rowCount > RowNumber_Impl || column < 0 || column + columnCount > ColumnCount)
                {
                    return string.Empty;
                }

                StringBuilder result = new StringBuilder();
                for (int r = row; r < row + rowCount; r++)
                {
                    for (int c = column; c < column + columnCount; c++)
                    {
                        string value = GetCellText_Impl(r, c);
                        // A CRLF inside a cell would look like a row break. Its breaks become LF
                        // and the value is wrapped in double quotes, so "c\r\nd" is emitted as c,
                        // LF, d inside quotes.
                        if (value.Contains("\r\n"))
                        {
                            string originalNewLineString = "\r\n";
                            string newNewLineString = "\n";
                            value = value.Replace(originalNewLineString, newNewLineString);
                            value = "\"" + value + "\"";
                        }
                        result.Append(value);
                        // Tabs go only between cells. A 2 x 2 block of a, b, c, e gives
                        // "a\tb\r\nc\te\r\n".
                        if (c < column + columnCount - 1)
                        {
                            result.Append("\t");
                        }
                    }
                    result.Append("\r\n");
                }
                return result.ToString();
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Maps a row to the key of the object it shows. In transposed or text-matrix modes, the
        /// exception thrown below is caught by this method's own catch, so callers get -1. -1 also
        /// marks the title row and any invalid index.
        /// </summary>
        internal int GetRowObjectKey_Impl(int rowNumber)
        {
            if (_disposed) { throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName); }

            try
            {
                if (_isTransposed
                    || _dataSourceMode == TableDataSourceMode.LayerExists
                    || _dataSourceMode == TableDataSourceMode.SimpleTOC)
                {
                    throw new InvalidOperationException("Err_TableBoundToLayer");
                }

                // When a title row is shown on this element, row 0 is the title and data rows are
                // offset by one: row 3 reads _objectKeys[2].
                if (_showTitles && (_isTitleRepeating || _isMainElement))
                {
                    if (rowNumber == 0)
                    {
                        return -1;
                    }
                    else
                    {
                        return _objectKeys[rowNumber - 1];
                    }
                }
                else
                {
                    return _objectKeys[rowNumber];
                }
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// In transposed mode, columns rather than rows correspond to objects, so the keys are only
        /// returned then. ToArray gives the caller a new array.
        /// </summary>
        internal int[] GetColumnObjectKeys()
        {
            if (_disposed) { throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName); }

            if (!_isTransposed
                || _dataSourceMode == TableDataSourceMode.LayerExists
                || _dataSourceMode == TableDataSourceMode.SimpleTOC)
            {
                throw new InvalidOperationException();
            }
            else
            {
                return _objectKeys.ToArray();
            }
        }

        /// <summary>
        /// In transposed mode each row stands for a layer column. The mode check throws to the
        /// caller, while an invalid row index is caught and gives -1.
        /// </summary>
        internal int GetRowColumnID_Impl(int rowNumber)
        {
            if (_disposed) { throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName); }

            if (!_isTransposed
                || _dataSourceMode == TableDataSourceMode.LayerExists
                || _dataSourceMode == TableDataSourceMode.SimpleTOC)
            {
                throw new InvalidOperationException("Err_TableBoundToLayer");
            }
            try
            {
                return _layerColumnIDs[rowNumber];
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// A memento is saved whenever a transaction is supplied, even if the value does not
        /// change.
        /// </summary>
        internal void SetTitleRepeated_Impl(bool repeatTitle, Transaction ta)
        {
            if (_disposed) { throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName); }

            if (ta != null)
            {
                ta.SaveObjectMemento(this);
            }

            // The title setting changes how row indices map to data (see GetRowObjectKey_Impl).
            // The active cell (long.MinValue means none) and the selection are therefore cleared
            // rather than left pointing at other content.
            if (repeatTitle != _isTitleRepeating)
            {
                _activeCell = long.MinValue;
                _selectedCells.Clear();
                _isTitleRepeating = repeatTitle;
            }
        }

		#endregion Properties

        #region IsTransposed

        /// <summary>
        /// Swaps rows and columns in place: widths, every format store and, in text-matrix modes,
        /// the text. A SimpleTOC table can be set to untransposed but never to transposed.
        /// </summary>
        internal void SetTransposed_Impl(bool transposed, Transaction ta)
        {
            if (_disposed) { throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName); }

            if (_dataSourceMode == TableDataSourceMode.SimpleTOC)
            {
                if (transposed)
                {
                    throw new NotSupportedException();
                }
            }

            // Returning before the memento is saved leaves the transaction untouched when nothing
            // changes.
            if (_isTransposed == transposed)
            {
                return;
            }
            
            if (ta != null)
            {
                ta.SaveObjectMemento(this);
            }

            // After the swap the current rows become columns, so the width array is sized to the
            // current row count. Missing widths repeat the last width: [10, 20] with 4 rows
            // becomes [10, 20, 20, 20]. Surplus widths are dropped.
            int rowCount = RowNumber_Impl;
            if (_columnWidths.Length < rowCount)
            {
                float[] newColumnWidths = new float[rowCount];
                System.Array.Copy(_columnWidths, newColumnWidths, _columnWidths.Length);

                for (int i = _columnWidths.Length; i < rowCount; i++)
                {
                    newColumnWidths[i] = newColumnWidths[i - 1];
                }

                _columnWidths = newColumnWidths;
            }
            else if (_columnWidths.Length >= rowCount)
            {
                float[] newColumnWidths = new float[rowCount];
                System.Array.Copy(_columnWidths, newColumnWidths, rowCount);
                _columnWidths = newColumnWidths;
            }
            
            // Single cell overrides move to the mirrored key, with row and column exchanged.
            _singleCellFormats = TransposeRowAndColumnPositions(_singleCellFormats);
            
            // The row array is cloned into a temporary so the exchange does not lose it.
            // Afterwards RowNumber_Impl reports the former column count.
            int[] newRowCellFormats = (int[])_rowCellFormats.Clone();
            _rowCellFormats = _columnCellFormats;
            _columnCellFormats = newRowCellFormats;

            // Horizontal and vertical segment overrides trade places as well as getting mirrored
            // keys. The transposed horizontal set is held in a temporary until the vertical set
            // has been moved into its place.
            SortedDictionary<long, int> newSHLines = TransposeRowAndColumnPositions(_singleHorizontalLineFormats);
            _singleHorizontalLineFormats = TransposeRowAndColumnPositions(_singleVerticalLineFormats);
            _singleVerticalLineFormats = newSHLines;

            int[] newVLineFormats = (int[])_verticalLineFormats.Clone();
            _verticalLineFormats = _horizontalLineFormats;
            _horizontalLineFormats = newVLineFormats;

            // The table-wide defaults swap too, so the last tier of the line lookup matches the
            // new orientation.
            int nHorizontalTableLineFormat = _horizontalTableLineFormat;
            _horizontalTableLineFormat = _verticalTableLineFormat;
            _verticalTableLineFormat = nHorizontalTableLineFormat;

            // Packed positions no longer refer to the same content, so the active cell and
            // selection are cleared.
            _activeCell = long.MinValue;
            _selectedCells.Clear();

            // Only these modes keep text in the table itself. In the other modes no text is moved,
            // and the flag set below decides whether object keys or layer column IDs are read per
            // row.
            if (_dataSourceMode == TableDataSourceMode.LayerExists
                || _dataSourceMode == TableDataSourceMode.SimpleTOC)
            {
                _textMatrix = TransposeTextContent(_textMatrix);
            }

            // The flag is set last, after every store has been swapped.
            _isTransposed = transposed;
        }

        #endregion IsTransposed

		#region Data Handling

		#region General, RowNumber

		/// <summary>
		/// The row count is the length of the per-row format array; a null array reads as an empty
		/// table.
		/// </summary>
		internal int RowNumber_Impl
		{
			get
			{
				if (_disposed) { throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName); }

				if (_rowCellFormats == null)
				{
					return 0;
				}
				else
				{
					return _rowCellFormats.Length;
				}
			}
		}

		#endregion General, RowNumber

        #region Remove Rows

        /// <summary>
        /// Removes the last number rows and everything attached to them, and only acts when a
        /// transaction is given. The memento is saved before the argument checks, so a rejected or
        /// zero count still records one.
        /// </summary>
        internal void RemoveLastRows_Impl(int number,
                                          Transaction ta)
        {
            if (ta != null)
            {
                ta.SaveObjectMemento(this);

                // Check values
                if (number < 0 || number > _rowCellFormats.Length)
                {
                    throw new ArgumentOutOfRangeException();
                }

                // If nothing to do, return
                if (number == 0)
                {
                    return;
                }

                // Delete the active cell if necessary
                if (_activeCell > -1)
                {
                    // The row is taken from the high 32 bits of the packed key. With 10 rows and
                    // number 3, rows 7 to 9 go, so an active cell in any row above 6 is deleted.
                    int row = (int)(_activeCell >> 32);
                    if (row > _rowCellFormats.Length - 1 - number)
                    {
                        Page p;
                        RECTANGLE rect;
                        DeleteLocalActiveCell_Impl(out p, out rect, ta);
                    }
                }
                
                // Adjust cell formats
                for (int rowToAdjust = _rowCellFormats.Length - 1; rowToAdjust > _rowCellFormats.Length - 1 - number; rowToAdjust--)
                {
                    // Clears the removed rows from the bottom up, for example rows 9, 8 and 7 for
                    // 10 rows and number 3.
                    for (int col = 0; col < _columnCellFormats.Length; col++)
                    {
                        long rowAndColumn = ((long)rowToAdjust << 32) + col;
                        if (_singleCellFormats.ContainsKey(rowAndColumn))
                        {
                            _singleCellFormats.Remove(rowAndColumn);
                        }
                    }

                    for (int col = 0; col < _columnCellFormats.Length; col++)
                    {
                        long rowAndColumn = ((long)(rowToAdjust + 1) << 32) + col;
                        if (_singleHorizontalLineFormats.ContainsKey(rowAndColumn))
                        {
                            _singleHorizontalLineFormats.Remove(rowAndColumn);
                        }
                    }

                    // Vertical segment positions run from 0 through the column count, one more
                    // than there are columns, hence the inclusive bound.
                    for (int col = 0; col < _columnCellFormats.Length + 1; col++)
                    {
                        long rowAndColumn = ((long)rowToAdjust << 32) + col;
                        if (_singleVerticalLineFormats.ContainsKey(rowAndColumn))
                        {
                            _singleVerticalLineFormats.Remove(rowAndColumn);
                        }
                    }
                }
                // Array.Resize keeps the leading entries, so the remaining rows keep their formats
                // at unchanged indices.
                System.Array.Resize<int>(ref _horizontalLineFormats, _horizontalLineFormats.Length - number);
                
                System.Array.Resize<int>(ref _rowCellFormats, _rowCellFormats.Length - number);

                // Adjust RowKeys & Text
                if (_dataSourceMode == TableDataSourceMode.LayerExists
                    || _dataSourceMode == TableDataSourceMode.SimpleTOC)
                {
                    // Row data is trimmed from the end to match. Here that is text rows; below, it
                    // is layer column IDs when transposed (rows are layer columns) and object keys
                    // otherwise.
                    _textMatrix.RemoveRange(_textMatrix.Count - number, number);
                }
                else if (_isTransposed)
                {
                    int[] linkageInfoToRemove = new int[_layerColumnIDs.Length - number];
                    System.Array.Copy(_layerColumnIDs, linkageInfoToRemove, linkageInfoToRemove.Length);
                    _layerColumnIDs = linkageInfoToRemove;
                }
                else
                {
                    _objectKeys.RemoveRange(_objectKeys.Count - number, number);
                }
            }
        }

        /// <summary>
        /// Removes number rows ending at lastDeleteIndex, that is rows lastDeleteIndex - number + 1
        /// through lastDeleteIndex, and moves later rows up. Text-matrix modes are rejected, and
        /// nothing happens without a transaction.
        /// </summary>
        internal void RemoveLastRows_Impl(int lastDeleteIndex, int number,
                                          Transaction ta)
        {
            if (ta != null)
            {
                // Check values
                if (number < 0 || number > _rowCellFormats.Length)
                {
                    throw new ArgumentOutOfRangeException();
                }

                // Check values
                if (_dataSourceMode == TableDataSourceMode.LayerExists
                    || _dataSourceMode == TableDataSourceMode.SimpleTOC)
                {
                    throw new NotSupportedException();
                }

                // If nothing to do, return
                if (number == 0)
                {
                    return;
                }

                // The check below requires number <= lastDeleteIndex, so the first removed row is
                // at least 1 and row 0 stays. For example, lastDeleteIndex 5 with number 2 removes
                // rows 4 and 5.
                ta.SaveObjectMemento(this);

                // Check values
                if (number < 0 || number > lastDeleteIndex || lastDeleteIndex >= _rowCellFormats.Length)
                {
                    throw new ArgumentOutOfRangeException();
                }

                // If nothing to do, return
                if (number == 0)
                {
                    return;
                }

                // Delete the active cell if necessary
                if (_activeCell > -1)
                {
                    // An active cell in the removed rows is deleted. One below them moves up by
                    // subtracting number from the high half of the key, so row 7 becomes row 5
                    // with the same column.
                    int row = (int)(_activeCell >> 32);
                    if (row > lastDeleteIndex - number && row <= lastDeleteIndex)
                    {
                        Page p;
                        RECTANGLE rect;
                        DeleteLocalActiveCell_Impl(out p, out rect, ta);
                    }
                    else if (row > lastDeleteIndex)
                    {
                        _activeCell -= (long)number << 32;
                    }
                }

                // Remove all selected cells from last (tdi) row
                for (int rowToAdjust = _rowCellFormats.Length - 1; rowToAdjust > _rowCellFormats.Length - 1 - number; rowToAdjust--)
                {
                    // After the move, the last number row indices no longer exist, so any
                    // selection entries there are dropped.
                    for (int col = 0; col < _columnWidths.Length; col++)
                    {
                        long rowAndColumn = ((long)rowToAdjust << 32) + col;
                        if (_selectedCells.ContainsKey(rowAndColumn))
                        {
                            _selectedCells.Remove(rowAndColumn);
                        }
                    }
                }

                // Adjust cell formats
                for (int rowToAdjust = lastDeleteIndex; rowToAdjust > lastDeleteIndex - number; rowToAdjust--)
                {
                    // Clears every override in the removed rows, including horizontal segments
                    // keyed at those same row indices.
                    for (int col = 0; col < _columnCellFormats.Length; col++)
                    {
                        long rowAndColumn = ((long)rowToAdjust << 32) + col;
                        if (_singleCellFormats.ContainsKey(rowAndColumn))
                        {
                            _singleCellFormats.Remove(rowAndColumn);
                        }
                    }

                    for (int col = 0; col < _columnCellFormats.Length; col++)
                    {
                        long rowAndColumn = ((long)rowToAdjust << 32) + col;
                        if (_singleHorizontalLineFormats.ContainsKey(rowAndColumn))
                        {
                            _singleHorizontalLineFormats.Remove(rowAndColumn);
                        }
                    }
                    
                    for (int col = 0; col < _columnCellFormats.Length + 1; col++)
                    {
                        long rowAndColumn = ((long)rowToAdjust << 32) + col;
                        if (_singleVerticalLineFormats.ContainsKey(rowAndColumn))
                        {
                            _singleVerticalLineFormats.Remove(rowAndColumn);
                        }
                    }
                }

                // Moves overrides of later rows up by number. Ascending order matters: each target
                // key was cleared above or vacated by an earlier move, so Add never meets an
                // existing key, which would throw.
                for (int rowToAdjust = lastDeleteIndex + 1; rowToAdjust < _rowCellFormats.Length; rowToAdjust++)
                {
                    int newRowNumber = rowToAdjust - number;

                    for (int col = 0; col < _columnCellFormats.Length; col++)
                    {
                        long rowAndColumn = ((long)rowToAdjust << 32) + col;
                        if (_singleCellFormats.ContainsKey(rowAndColumn))
                        {
                            long newRowAndColumn = ((long)newRowNumber << 32) + col;
                            _singleCellFormats.Add(newRowAndColumn, _singleCellFormats[rowAndColumn]);
                            _singleCellFormats.Remove(rowAndColumn);
                        }
                    }

                    for (int col = 0; col < _columnCellFormats.Length; col++)
                    {
                        long rowAndColumn = ((long)rowToAdjust << 32) + col;
                        if (_singleHorizontalLineFormats.ContainsKey(rowAndColumn))
                        {
                            long newRowAndColumn = ((long)newRowNumber << 32) + col;
                            _singleHorizontalLineFormats.Add(newRowAndColumn, _singleHorizontalLineFormats[rowAndColumn]);
                            _singleHorizontalLineFormats.Remove(rowAndColumn);
                        }
                    }
                    
                    for (int col = 0; col < _columnCellFormats.Length + 1; col++)
                    {
                        long rowAndColumn = ((long)rowToAdjust << 32) + col;
                        if (_singleVerticalLineFormats.ContainsKey(rowAndColumn))
                        {
                            long newRowAndColumn = ((long)newRowNumber << 32) + col;
                            _singleVerticalLineFormats.Add(newRowAndColumn, _singleVerticalLineFormats[rowAndColumn]);
                            _singleVerticalLineFormats.Remove(rowAndColumn);
                        }
                    }
                }

                // Splices the array: the first lastDeleteIndex + 1 - number entries are kept, then
                // the entries after lastDeleteIndex are appended. With 8 entries, lastDeleteIndex
                // 5 and number 2, entries 0 to 3 stay and entries 6 and 7 land at 4 and 5.
                int[] newHorizontalLineFormats = new int[_horizontalLineFormats.Length - number];
                System.Array.Copy(_horizontalLineFormats, 0, newHorizontalLineFormats, 0, (lastDeleteIndex + 1) - number);
                // When the removed rows end at the array's last entry, there is no tail to copy.
                if (_horizontalLineFormats.Length > lastDeleteIndex + 1)
                {
                    System.Array.Copy(_horizontalLineFormats, lastDeleteIndex + 1, newHorizontalLineFormats,
                                       lastDeleteIndex + 1 - number, _horizontalLineFormats.Length - (lastDeleteIndex + 1));
                }
                _horizontalLineFormats = newHorizontalLineFormats;
                
                // The same splice for per-row cell formats, which also sets the new row count.
                int[] newRowCellFormats = new int[_rowCellFormats.Length - number];
                System.Array.Copy(_rowCellFormats, 0, newRowCellFormats, 0, (lastDeleteIndex + 1) - number);
                if (_rowCellFormats.Length > lastDeleteIndex + 1)
                {
                    System.Array.Copy(_rowCellFormats, lastDeleteIndex + 1, newRowCellFormats,
                                       lastDeleteIndex + 1 - number, _rowCellFormats.Length - (lastDeleteIndex + 1));
                }
                _rowCellFormats = newRowCellFormats;

                // Adjust RowKeys & Text
                if (_isTransposed)
                {
                    List<int> temp = new List<int>(_layerColumnIDs);
                    temp.RemoveRange(lastDeleteIndex + 1 - number, number);
                    _layerColumnIDs = temp.ToArray();
                }
                else
                {
                    // With titles shown, row 0 is the title and object keys start at row 1, so the
                    // key range is one lower. For example, lastDeleteIndex 5 with number 2 removes
                    // keys 3 and 4 instead of 4 and 5.
                    if (_showTitles)
                    {
                        _objectKeys.RemoveRange(lastDeleteIndex - number, number);
                    }
                    else
                    {
                        _objectKeys.RemoveRange(lastDeleteIndex + 1 - number, number);
                    }
                }
            }
        }

        #endregion Remove Rows

        #region Remove Columns

        /// <summary>
        /// Removes the last number columns. Arguments are checked before the memento is saved, and
        /// nothing happens without a transaction.
        /// </summary>
        internal void RemoveLastColumns_Impl(int number,
                                             Transaction ta)
        {
            if (ta != null)
            {
                // Check values
                if (number < 0 || number > _columnCellFormats.Length)
                {
                    throw new ArgumentOutOfRangeException();
                }

                // If nothing to do, return
                if (number == 0)
                {
                    return;
                }

                ta.SaveObjectMemento(this);

                // Delete the active cell if necessary
                if (_activeCell > -1)
                {
                    // Casting to int keeps the low 32 bits, which hold the column. With 6 columns
                    // and number 2, an active cell in column 4 or 5 is deleted.
                    int column = (int)_activeCell;
                    if (column > _columnCellFormats.Length - 1 - number)
                    {
                        Page p;
                        RECTANGLE rect;
                        DeleteLocalActiveCell_Impl(out p, out rect, ta);
                    }
                }

                // Adjust cell formats
                for (int columnToAdjust = _columnCellFormats.Length - 1; columnToAdjust >= _columnCellFormats.Length - number; columnToAdjust--)
                {
                    for (int row = 0; row < _rowCellFormats.Length; row++)
                    {
                        long rowAndColumn = ((long)row << 32) + columnToAdjust;
                        if (_singleCellFormats.ContainsKey(rowAndColumn))
                        {
                            _singleCellFormats.Remove(rowAndColumn);
                        }
                    }

                    // Horizontal segment positions run from row 0 through the row count, one more
                    // than there are rows.
                    for (int row = 0; row < _rowCellFormats.Length + 1; row++)
                    {
                        long rowAndColumn = ((long)row << 32) + columnToAdjust;
                        if (_singleHorizontalLineFormats.ContainsKey(rowAndColumn))
                        {
                            _singleHorizontalLineFormats.Remove(rowAndColumn);
                        }
                    }

                    for (int row = 0; row < _rowCellFormats.Length; row++)
                    {
                        long rowAndColumn = ((long)row << 32) + (columnToAdjust + 1);
                        if (_singleVerticalLineFormats.ContainsKey(rowAndColumn))
                        {
                            _singleVerticalLineFormats.Remove(rowAndColumn);
                        }
                    }
                }
                
                System.Array.Resize<int>(ref _verticalLineFormats, _verticalLineFormats.Length - number);
                
                System.Array.Resize<int>(ref _columnCellFormats, _columnCellFormats.Length - number);
                
                // The widths follow the new column count, dropping the last entries.
                System.Array.Resize<float>(ref _columnWidths, _columnCellFormats.Length);

                // Adjust LayerColumnIDs
                if (_dataSourceMode == TableDataSourceMode.LayerExists
                    || _dataSourceMode == TableDataSourceMode.SimpleTOC)
                {
                    // Column data is trimmed from the end. Here each text row is shortened; below,
                    // object keys are trimmed when transposed (columns are objects) and layer
                    // column IDs otherwise.
                    for (int i = 0; i < _textMatrix.Count; i++)
                    {
                        string[] currentRow = _textMatrix[i];
                        string[] newRow = new string[currentRow.Length - number];
                        System.Array.Copy(currentRow, newRow, currentRow.Length - number);
                        _textMatrix[i] = newRow;
                    }
                }
                else if (_isTransposed)
                {
                    _objectKeys.RemoveRange(_objectKeys.Count - number, number);
                }
                else
                {
                    int[] linkageInfoToRemove = new int[_layerColumnIDs.Length - number];
                    System.Array.Copy(_layerColumnIDs, linkageInfoToRemove, linkageInfoToRemove.Length);
                    _layerColumnIDs = linkageInfoToRemove;
                }
            }
        }

        /// <summary>
        /// Removes number columns ending at lastDeleteIndex and moves later columns left. Column 0
        /// always stays because number may not exceed lastDeleteIndex. Text-matrix modes throw, and
        /// nothing happens without a transaction.
        /// </summary>
        internal void RemoveLastColumns_Impl(int lastDeleteIndex, int number,
                                             Transaction ta)
        {
            if (ta != null)
            {
                // Check values
                if (number < 0 || number > lastDeleteIndex || lastDeleteIndex >= _columnCellFormats.Length)
                {
                    throw new ArgumentOutOfRangeException();
                }

                // Check values
                if (_dataSourceMode == TableDataSourceMode.LayerExists
                    || _dataSourceMode == TableDataSourceMode.SimpleTOC)
                {
                    throw new InvalidOperationException("Err_TableBoundToLayer");
                }

                // If nothing to do, return
                if (number == 0)
                {
                    return;
                }

                ta.SaveObjectMemento(this);

                // Delete the active cell if necessary
                if (_activeCell > -1)
                {
                    // For an active cell right of the removed range, subtracting number from the
                    // packed key lowers only the column. Column 7 with lastDeleteIndex 5 and
                    // number 2 becomes column 5.
                    int column = (int)_activeCell;
                    if (column > lastDeleteIndex - number && column <= lastDeleteIndex)
                    {
                        Page p;
                        RECTANGLE rect;
                        DeleteLocalActiveCell_Impl(out p, out rect, ta);
                    }
                    else if (column > lastDeleteIndex)
                    {
                        _activeCell -= number;
                    }
                }

                // Remove all selected cells from last (tdi) columns
                for (int columnToAdjust = _columnCellFormats.Length - 1; columnToAdjust > _columnCellFormats.Length - 1 - number; columnToAdjust--)
                {
                    // Selection entries in the last number column indices are dropped, as those
                    // indices no longer exist after the move.
                    for (int row = 0; row < _rowCellFormats.Length; row++)
                    {
                        long rowAndColumn = ((long)row << 32) + columnToAdjust;
                        if (_selectedCells.ContainsKey(rowAndColumn))
                        {
                            _selectedCells.Remove(rowAndColumn);
                        }
                    }
                }

                // Adjust cell formats
                for (int columnToAdjust = lastDeleteIndex; columnToAdjust > lastDeleteIndex - number; columnToAdjust--)
                {
                    for (int row = 0; row < _rowCellFormats.Length; row++)
                    {
                        long rowAndColumn = ((long)row << 32) + columnToAdjust;
                        if (_singleCellFormats.ContainsKey(rowAndColumn))
                        {
                            _singleCellFormats.Remove(rowAndColumn);
                        }
                    }

                    // Remove every format from last tdi column
                    for (int row = 0; row < _rowCellFormats.Length + 1; row++)
                    {
                        long rowAndColumn = ((long)row << 32) + columnToAdjust;
                        if (_singleHorizontalLineFormats.ContainsKey(rowAndColumn))
                        {
                            _singleHorizontalLineFormats.Remove(rowAndColumn);
                        }
                    }

                    for (int row = 0; row < _rowCellFormats.Length + 1; row++)
                    {
                        long rowAndColumn = ((long)row << 32) + columnToAdjust;
                        if (_singleVerticalLineFormats.ContainsKey(rowAndColumn))
                        {
                            _singleVerticalLineFormats.Remove(rowAndColumn);
                        }
                    }
                }

                // Ascending order lets each moved override land on a key that was already cleared
                // or vacated, so Add never meets a duplicate.
                for (int columnToAdjust = lastDeleteIndex + 1; columnToAdjust < _columnCellFormats.Length; columnToAdjust++)
                {
                    int newColumnNumber = columnToAdjust - number;
                    for (int row = 0; row < _rowCellFormats.Length; row++)
                    {
                        long rowAndColumn = ((long)row << 32) + columnToAdjust;
                        if (_singleCellFormats.ContainsKey(rowAndColumn))
                        {
                            long newRowAndColumn = ((long)row << 32) + newColumnNumber;
                            _singleCellFormats.Add(newRowAndColumn, _singleCellFormats[rowAndColumn]);
                            _singleCellFormats.Remove(rowAndColumn);
                        }
                    }

                    for (int row = 0; row < _rowCellFormats.Length + 1; row++)
                    {
                        long rowAndColumn = ((long)row << 32) + columnToAdjust;
                        if (_singleHorizontalLineFormats.ContainsKey(rowAndColumn))
                        {
                            long newRowAndColumn = ((long)row << 32) + newColumnNumber;
                            _singleHorizontalLineFormats.Add(newRowAndColumn, _singleHorizontalLineFormats[rowAndColumn]);
                            _singleHorizontalLineFormats.Remove(rowAndColumn);
                        }
                    }

                    for (int row = 0; row < _rowCellFormats.Length + 1; row++)
                    {
                        long rowAndColumn = ((long)row << 32) + columnToAdjust;
                        if (_singleVerticalLineFormats.ContainsKey(rowAndColumn))
                        {
                            long newRowAndColumn = ((long)row << 32) + newColumnNumber;
                            _singleVerticalLineFormats.Add(newRowAndColumn, _singleVerticalLineFormats[rowAndColumn]);
                            _singleVerticalLineFormats.Remove(rowAndColumn);
                        }
                    }
                }

                // Splices the vertical line array as in the row version: the first lastDeleteIndex
                // + 1 - number entries, then everything after lastDeleteIndex.
                int[] newVerticalLineFormats = new int[_verticalLineFormats.Length - number];
                System.Array.Copy(_verticalLineFormats, 0, newVerticalLineFormats, 0, (lastDeleteIndex + 1) - number);
                if (_verticalLineFormats.Length > lastDeleteIndex + 1)
                {
                    System.Array.Copy(_verticalLineFormats, lastDeleteIndex + 1, newVerticalLineFormats,
                                       lastDeleteIndex + 1 - number, _verticalLineFormats.Length - (lastDeleteIndex + 1));
                }
                _verticalLineFormats = newVerticalLineFormats;
                
                // The same splice for per-column formats, which also sets the new column count.
                int[] newColumnCellFormats = new int[_columnCellFormats.Length - number];
                System.Array.Copy(_columnCellFormats, 0, newColumnCellFormats, 0, (lastDeleteIndex + 1) - number);
                if (_columnCellFormats.Length > lastDeleteIndex + 1)
                {
                    System.Array.Copy(_columnCellFormats, lastDeleteIndex + 1, newColumnCellFormats,
                                       lastDeleteIndex + 1 - number, _columnCellFormats.Length - (lastDeleteIndex + 1));
                }
                _columnCellFormats = newColumnCellFormats;

                // Widths are removed from the same range, so later columns keep their own widths.
                List<float> newColumnWidths = new List<float>(_columnWidths);
                newColumnWidths.RemoveRange(lastDeleteIndex + 1 - number, number);
                _columnWidths = newColumnWidths.ToArray();

                // Adjust LayerColumnIDs
                if (_isTransposed)
                {
                    // When titles are shown, the object key range is one lower, matching the title
                    // offset in the row version.
                    if (_showTitles)
                    {
                        _objectKeys.RemoveRange(lastDeleteIndex - number, number);
                    }
                    else
                    {
                        _objectKeys.RemoveRange(lastDeleteIndex + 1 - number, number);
                    }
                }
                else
                {
                    List<int> temp = new List<int>(_layerColumnIDs);
                    temp.RemoveRange(lastDeleteIndex + 1 - number, number);
                    _layerColumnIDs = temp.ToArray();
                }
            }
        }

        #endregion Remove Columns

        #endregion Data Handling

    }
}
