/*
 * Maintains the local formatting of a table element: cell formats and line pens kept per table,
 * per row, per column and per single cell, and keeps these stores aligned when rows or columns are
 * added. Cell formats and pens are interned in _cellFormatTypes and _lineFormatTypes, and the
 * other stores hold only indices into those lists, with -1 meaning no local entry. Single-cell and
 * single-line entries live in dictionaries keyed by a long that packs the row into the upper 32
 * bits and the column into the lower ones. The _Impl methods change state only when given a
 * non-null transaction, on which they record the element's memento. SetSingleHorizontalLineFormat
 * instead opens, commits or rolls back its own transaction and spreads one change across the
 * table's fragments.
 */
using System;
using System.Collections.Generic;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;
using System.Reflection;

namespace SymeLor.GeoMarketing.Backend
{
    public partial class TableElement : FilledLayoutElement, ITableElement, ITOCElement, ILayoutElement
    {
        /// <summary>
        /// Ignores a null transaction and leaves the stored one unchanged; otherwise the element's
        /// state is recorded with the new transaction before it becomes the current one. Throws
        /// ObjectDisposedException once the element is disposed.
        /// </summary>
        internal void SetTransaction_Impl(Transaction ta)
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

            if (ta != null)
            {
                ta.SaveObjectMemento(this);
                _transaction = ta;
            }
        }

        /// <summary>
        /// Returns whatever SetTransaction_Impl last stored, which is null if no transaction was
        /// ever set.
        /// </summary>
        internal Transaction GetTransaction()
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

            return _transaction;
        }
        internal TableDataSourceMode TableSourceMode
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

                return _dataSourceMode;
            }
        }


        /// <summary>
        /// Appends text rows, which is allowed only while the table draws its data from a text
        /// matrix or from several layers. Each new row gets -1 in _rowCellFormats and
        /// _horizontalLineFormats, so it has no row format or row line pen of its own. Single-cell
        /// dictionaries need no change because rows are only added at the end.
        /// </summary>
        internal void AddRows_Impl(string[][] newTexts, Transaction ta)
        {
            if (_dataSourceMode != TableDataSourceMode.TextMatrix &&
                _dataSourceMode != TableDataSourceMode.Multilayer)
                throw new InvalidOperationException("Err_TableBoundToLayer");

            if (ta != null)
            {
                ta.SaveObjectMemento(this);

                // Each row array is added to the list by reference.
                for (int i = 0; i < newTexts.Length; i++)
                    _textMatrix.Add(newTexts[i]);

                Array.Resize(ref _rowCellFormats, _rowCellFormats.Length + newTexts.Length);
                Array.Resize(ref _horizontalLineFormats, _horizontalLineFormats.Length + newTexts.Length);
                // i counts back from the last slot, so exactly the new slots are reset. Example:
                // with 3 rows and 2 new ones, both arrays grow by 2 and indices 4 and 3 get -1
                // while 0 to 2 keep their entries.
                for (int i = 0; i < newTexts.Length; i++)
                {
                    _rowCellFormats[_rowCellFormats.Length - 1 - i] = -1;
                    _horizontalLineFormats[_horizontalLineFormats.Length - 1 - i] = -1;
                }
            }
        }

        /// <summary>
        /// Counterpart for layer-bound tables. In a normal table the ids are object keys and are
        /// appended to _objectKeys; in a transposed table the rows come from layer columns, so the
        /// ids go to _layerColumnIDs instead. Either way the new rows get -1 format entries, as in
        /// the text overload.
        /// </summary>
        internal void AddRows_Impl(int[] ids, Transaction ta)
        {
            if (_dataSourceMode == TableDataSourceMode.TextMatrix ||
               _dataSourceMode == TableDataSourceMode.Multilayer)
                throw new InvalidOperationException("Err_TableBoundToLayer");

            if (ta != null)
            {
                ta.SaveObjectMemento(this);

                if (_isTransposed)
                {
                    // n keeps the old length so the new ids land right after the existing ones.
                    int n = _layerColumnIDs.Length;
                    Array.Resize(ref _layerColumnIDs, _layerColumnIDs.Length + ids.Length);
                    for (int i = 0; i < ids.Length; i++)
                        _layerColumnIDs[n + i] = ids[i];
                }
                else
                {
                    for (int i = 0; i < ids.Length; i++)
                        _objectKeys.Add(ids[i]);
                }

                Array.Resize(ref _rowCellFormats, _rowCellFormats.Length + ids.Length);
                Array.Resize(ref _horizontalLineFormats, _horizontalLineFormats.Length + ids.Length);
                for (int i = 0; i < ids.Length; i++)
                {
                    _rowCellFormats[_rowCellFormats.Length - 1 - i] = -1;
                    _horizontalLineFormats[_horizontalLineFormats.Length - 1 - i] = -1;
                }
            }
        }

        /// <summary>
        /// Appends columns, valid only for a transposed, layer-bound table, where each column
        /// stands for one object key. New columns and their vertical lines get -1, and when
        /// _columnWidths falls out of step with the column count, each new column copies the width
        /// of the former last column.
        /// </summary>
        internal void AddColumns_Impl(int[] objectKeys, Transaction ta)
        {
            if (!_isTransposed ||
                  _dataSourceMode == TableDataSourceMode.TextMatrix ||
               _dataSourceMode == TableDataSourceMode.Multilayer)
                throw new InvalidOperationException("Err_TableBoundToLayer");

            if (ta != null)
            {
                ta.SaveObjectMemento(this);

                for (int i = 0; i < objectKeys.Length; i++)
                    _objectKeys.Add(objectKeys[i]);

                Array.Resize(ref _columnCellFormats, _columnCellFormats.Length + objectKeys.Length);
                Array.Resize(ref _verticalLineFormats, _verticalLineFormats.Length + objectKeys.Length);
                for (int i = 0; i < objectKeys.Length; i++)
                {
                    _columnCellFormats[_columnCellFormats.Length - 1 - i] = -1;
                    _verticalLineFormats[_verticalLineFormats.Length - 1 - i] = -1;
                }
                //SingleFormats and SingleFormatsBorder don't need to be changed,
                //since we add a column

                if (_columnWidths.Length != _columnCellFormats.Length)
                {
                    // The width is read before the resize because afterwards the last slot is a
                    // new zero entry. Example: widths {40, 60} plus two columns become {40, 60,
                    // 60, 60}.
                    float size = _columnWidths[_columnWidths.Length - 1];
                    Array.Resize(ref _columnWidths, _columnCellFormats.Length);
                    for (int i = 0; i < objectKeys.Length; i++)
                        _columnWidths[_columnWidths.Length - 1 - i] = size;
                }

            }
        }

        /// <summary>
        /// Inserts number empty columns before column startIndex of a transposed, layer-bound
        /// table. startIndex is not checked here, so the caller must pass a value from 0 to the
        /// column count. A zero or negative count returns before anything is recorded.
        /// </summary>
        internal void AddColumns_Impl(int startIndex, int number, Transaction ta)
        {
            if (!_isTransposed ||
                 _dataSourceMode == TableDataSourceMode.TextMatrix ||
               _dataSourceMode == TableDataSourceMode.Multilayer)
                throw new InvalidOperationException("Err_TableBoundToLayer");

            if (number <= 0)
                return;

            if (ta != null)
            {
                ta.SaveObjectMemento(this);


                long oldKey;
                long newKey;
                //
                //Move CellFormat - information of single cells
                //Assumption - startindex is valid
                //
                for (int j = _columnCellFormats.Length - 1; j >= startIndex; j--)
                {
                    // Columns are walked from the right end down to startIndex, so each moved key
                    // lands on a slot that has already been emptied; walking left to right would
                    // let a moved entry meet one not yet moved and make Add throw. newRowNumber
                    // holds the target column index here.
                    int newRowNumber = j + number;
                    for (int i = 0; i < _rowCellFormats.Length; i++)
                    {
                        // Row i sits in the high 32 bits and column j in the low ones; row 2,
                        // column 5 gives (2 << 32) + 5 = 8589934597, so shifting a column changes
                        // only the low part of the key.
                        oldKey = (((long)i) << 32) + j;
                        if (_singleCellFormats.ContainsKey(oldKey))
                        {
                            newKey = (((long)i) << 32) + newRowNumber;
                            _singleCellFormats.Add(newKey, _singleCellFormats[oldKey]);
                            _singleCellFormats.Remove(oldKey);
                        }
                    }
                    // Horizontal lines run from 0 to the row count inclusive, one more than there
                    // are rows, hence the extra step.
                    for (int i = 0; i < _rowCellFormats.Length + 1; i++)
                    {
                        oldKey = (((long)i) << 32) + j;
                        if (_singleHorizontalLineFormats.ContainsKey(oldKey))
                        {
                            newKey = (((long)i) << 32) + newRowNumber;
                            _singleHorizontalLineFormats.Add(newKey, _singleHorizontalLineFormats[oldKey]);
                            _singleHorizontalLineFormats.Remove(oldKey);
                        }
                    }
                }
                // Vertical line j lies to the left of column j and the lines run from 0 to the
                // column count. Line startIndex stays as the left edge of the inserted block, and
                // only lines startIndex + 1 up to the right border move.
                for (int j = _columnCellFormats.Length; j > startIndex; j--)
                {
                    int newRowNumber = j + number;
                    for (int i = 0; i < _rowCellFormats.Length; i++)
                    {
                        oldKey = (((long)i) << 32) + j;
                        if (_singleVerticalLineFormats.ContainsKey(oldKey))
                        {
                            newKey = (((long)i) << 32) + newRowNumber;
                            _singleVerticalLineFormats.Add(newKey, _singleVerticalLineFormats[oldKey]);
                            _singleVerticalLineFormats.Remove(oldKey);
                        }
                    }
                }

                //
                //move the cell formats
                //
                int[] cellFormats = new int[_columnCellFormats.Length + number];
                // Example: cell formats {a, b, c, d} with startIndex 1 and number 2 become {a, -1,
                // -1, b, c, d}.
                Array.Copy(_columnCellFormats, 0, cellFormats, 0, startIndex);
                for (int i = 0; i < number; i++)
                    cellFormats[startIndex + i] = -1;
                Array.Copy(_columnCellFormats, startIndex, cellFormats, startIndex + number,
                           _columnCellFormats.Length - startIndex);
                _columnCellFormats = cellFormats;

                //
                //move the line formats
                //
                int[] lineFormats = new int[_verticalLineFormats.Length + number];
                Array.Copy(_verticalLineFormats, 0, lineFormats, 0, startIndex + 1);
                for (int i = 0; i < number; i++)
                    lineFormats[startIndex + 1 + i] = -1;
                Array.Copy(_verticalLineFormats, startIndex + 1, lineFormats, startIndex + 1 + number,
                           _verticalLineFormats.Length - (startIndex + 1));      // == -startIndex -1
                _verticalLineFormats = lineFormats;

                //
                //extend _columnWidths
                //
                if (_columnWidths.Length != _columnCellFormats.Length)
                {
                    // As in the appending overload, the existing widths keep their indices and
                    // only the added tail copies the former last width.
                    float size = _columnWidths[_columnWidths.Length - 1];
                    Array.Resize(ref _columnWidths, _columnCellFormats.Length);
                    for (int i = 0; i < number; i++)
                        _columnWidths[_columnWidths.Length - 1 - i] = size;
                }
            }
        }

        /// <summary>
        /// Inserts number empty rows before row startIndex. It moves single entries and row arrays
        /// the same way the column insert does, but shifts the high row half of each key.
        /// Text-matrix tables are rejected with InvalidOperationException, a null transaction does
        /// nothing, and startIndex is not checked.
        /// </summary>
        internal void AddRows_Impl(int startIndex, int number, Transaction ta)
        {
            if (ta != null)
            {
                ta.SaveObjectMemento(this);

                if (_dataSourceMode == TableDataSourceMode.TextMatrix)
                    throw new InvalidOperationException();

                long oldKey;
                long newKey;
                //
                //Move CellFormat - information of single cells
                //Assumption - startindex is valid
                //
                for (int j = _rowCellFormats.Length - 1; j >= startIndex; j--)
                {
                    // Rows are moved from the bottom up, for the same collision reason as with
                    // columns; the entry at row j goes to row j + number.
                    int newRowNumber = j + number;
                    for (int i = 0; i < _columnCellFormats.Length; i++)
                    {
                        oldKey = (((long)j) << 32) + i;
                        if (_singleCellFormats.ContainsKey(oldKey))
                        {
                            newKey = (((long)newRowNumber) << 32) + i;
                            _singleCellFormats.Add(newKey, _singleCellFormats[oldKey]);
                            _singleCellFormats.Remove(oldKey);
                        }
                    }
                    // Each row has one more vertical line than there are columns, hence the extra
                    // step.
                    for (int i = 0; i < _columnCellFormats.Length + 1; i++)
                    {
                        oldKey = (((long)j) << 32) + i;
                        if (_singleVerticalLineFormats.ContainsKey(oldKey))
                        {
                            newKey = (((long)newRowNumber) << 32) + i;
                            _singleVerticalLineFormats.Add(newKey, _singleVerticalLineFormats[oldKey]);
                            _singleVerticalLineFormats.Remove(oldKey);
                        }
                    }
                }
                // Horizontal line startIndex is the top edge of the first inserted row and stays
                // where it is; only lines startIndex + 1 down to the bottom border move.
                for (int j = _rowCellFormats.Length; j > startIndex; j--)
                {
                    int newRowNumber = j + number;
                    for (int i = 0; i < _columnCellFormats.Length; i++)
                    {
                        oldKey = (((long)j) << 32) + i;
                        if (_singleHorizontalLineFormats.ContainsKey(oldKey))
                        {
                            newKey = (((long)newRowNumber) << 32) + i;
                            _singleHorizontalLineFormats.Add(newKey, _singleHorizontalLineFormats[oldKey]);
                            _singleHorizontalLineFormats.Remove(oldKey);
                        }
                    }
                }

                //
                //move the cell formats
                //
                int[] cellFormats = new int[_rowCellFormats.Length + number];
                Array.Copy(_rowCellFormats, 0, cellFormats, 0, startIndex);
                for (int i = 0; i < number; i++)
                    cellFormats[startIndex + i] = -1;
                Array.Copy(_rowCellFormats, startIndex, cellFormats, startIndex + number,
                           _rowCellFormats.Length - startIndex);
                _rowCellFormats = cellFormats;

                //
                //move the line formats
                //
                int[] lineFormats = new int[_horizontalLineFormats.Length + number];
                Array.Copy(_horizontalLineFormats, 0, lineFormats, 0, startIndex + 1);
                for (int i = 0; i < number; i++)
                    lineFormats[startIndex + 1 + i] = -1;
                Array.Copy(_horizontalLineFormats, startIndex + 1, lineFormats, startIndex + 1 + number,
                           _horizontalLineFormats.Length - (startIndex + 1));      // == -startIndex -1
                _horizontalLineFormats = lineFormats;
            }
        }

        internal float CellPadding_Impl
        {
            get
            {
                return _cellPadding;
            }
        }

        /// <summary>
        /// Add a cell format to the _cellFormatTypes if it doesn't already exist.
        /// </summary>
        /// <param name="format"></param>
        /// <returns>index</returns>
        internal int GetCellFormatNumber_Impl(CellFormat format)
        {
            // Linear search with IsEqual, so equal formats share one index and each call costs one
            // pass over the list. Indices stay stable because entries are only ever appended.
            for (int i = 0; i < _cellFormatTypes.Count; i++)
                if (format.IsEqual(_cellFormatTypes[i]))
                    return i;
            _cellFormatTypes.Add(format);
            return _cellFormatTypes.Count - 1;
        }

        /// <summary>
        /// Add a line format to the _lineFormatTypes if it doesn't already exist.
        /// </summary>
        /// <param name="pen"></param>
        /// <returns>index</returns>
        internal int GetLineFormatNumber_Impl(PenDescription pen)
        {
            // Pens are interned the same way but compared with Equals. An appended pen gets the
            // last index, for example 3 when the list held 3 pens.
            for (int i = 0; i < _lineFormatTypes.Count; i++)
                if (pen.Equals(_lineFormatTypes[i]))
                    return i;
            _lineFormatTypes.Add(pen);
            return _lineFormatTypes.Count - 1;
        }                                            
        /// <summary>
        /// Changes selected attributes of one cell. The cell's effective format is found by
        /// precedence: single cell, then row, then column, then table. The update is applied to
        /// that format, and the result is interned and stored as the cell's single entry, so the
        /// row, column and table formats are not touched.
        /// </summary>
        internal void SetSingleCellFormat_Impl(int rowNumber, int columnNumber,
                                    CellFormat cellFormat,
                                    CellFormat.UpdateFlags cellUpdateFlags,
                                    FontDescription.UpdateFlags cellFontFlags,
                                    BrushDescription.UpdateFlags cellBrushFlags,
                                    Transaction ta)
        {
            // None means there is nothing to change, so nothing is validated or recorded.
            if (cellUpdateFlags == CellFormat.UpdateFlags.None)
                return;

            if (ta != null)
            {
                // The column count is taken from _columnWidths, and the row count from
                // RowNumber_Impl.
                if (rowNumber < 0 || rowNumber >= RowNumber_Impl || columnNumber < 0 || columnNumber >= _columnWidths.Length)
                    throw new ArgumentOutOfRangeException("Err_InvalidTableIndices");

                ta.SaveObjectMemento(this);

                // Row 0, column 3 packs to 3 and row 1, column 0 packs to 4294967296, so keys do
                // not clash while both parts are non-negative.
                long indices = (((long)rowNumber) << 32) + columnNumber;

                int oldFormatNumber = -1;
                if (_singleCellFormats.ContainsKey(indices))
                    oldFormatNumber = _singleCellFormats[indices];
                else if (_rowCellFormats[rowNumber] > -1)
                    oldFormatNumber = _rowCellFormats[rowNumber];
                else if (_columnCellFormats[columnNumber] > -1)
                    oldFormatNumber = _columnCellFormats[columnNumber];
                else
                    oldFormatNumber = _tableCellFormat;

                // Example: a cell with no single entry, row format -1 and column format 7 starts
                // from format 7. The updated copy gets its own index under this key, while format
                // 7 still serves the rest of the column.
                CellFormat oldCellFormat = GetCellFormat_Impl(oldFormatNumber);

                CellFormat format = oldCellFormat.Update(cellFormat, cellUpdateFlags, cellFontFlags, cellBrushFlags);
                _singleCellFormats[indices] = GetCellFormatNumber_Impl(format);
            }
        }

        /// <summary>
        /// Stores an already interned index for one cell without merging with the format it had.
        /// formatNumber must lie within _cellFormatTypes.
        /// </summary>
        internal void SetSingleCellFormat_Impl(int rowNumber, int columnNumber, int formatNumber, Transaction ta)
        {
            if (ta != null)
            {
                ta.SaveObjectMemento(this);

                if (formatNumber < 0 || formatNumber >= _cellFormatTypes.Count)
                    throw new ArgumentOutOfRangeException("Err_InvalidFormatNumber");

                if (rowNumber < 0 || rowNumber >= RowNumber_Impl || columnNumber < 0 || columnNumber >= _columnWidths.Length)
                    throw new ArgumentOutOfRangeException("Err_InvalidTableIndices");

                long indices = (((long)rowNumber) << 32) + columnNumber;
                _singleCellFormats[indices] = formatNumber;
            }
        }

        /// <summary>
        /// The row may equal RowNumber_Impl, because the bottom border line is addressed by the row
        /// count; the column must be a real column.
        /// </summary>
        internal void SetHorizontalLineFormat_Impl(int rowNumber, int columnNumber, int lineFormatNumber, Transaction ta)
        {
            if (ta != null)
            {
                if (lineFormatNumber < 0 || lineFormatNumber >= _lineFormatTypes.Count)
                    throw new ArgumentOutOfRangeException("Err_InvalidFormatNumber");

                if (rowNumber < 0 || rowNumber > RowNumber_Impl || columnNumber < 0 || columnNumber >= _columnWidths.Length)
                    throw new ArgumentOutOfRangeException("Err_InvalidTableIndices");

                ta.SaveObjectMemento(this);

                long indices = (((long)rowNumber) << 32) + columnNumber;
                _singleHorizontalLineFormats[indices] = lineFormatNumber;
            }
        }

        /// <summary>
        /// Here the column may equal the column count, which addresses the right border line, while
        /// the row must be a real row.
        /// </summary>
        internal void SetVerticalLineFormat_Impl(int rowNumber, int columnNumber, int lineFormatNumber, Transaction ta)
        {
            if (ta != null)
            {
                ta.SaveObjectMemento(this);

                if (lineFormatNumber < 0 || lineFormatNumber >= _lineFormatTypes.Count)
                    throw new ArgumentOutOfRangeException("Err_InvalidFormatNumber");

                if (rowNumber < 0 || rowNumber >= RowNumber_Impl || columnNumber < 0 || columnNumber > _columnWidths.Length)
                    throw new ArgumentOutOfRangeException("Err_InvalidTableIndices");

                long indices = (((long)rowNumber) << 32) + columnNumber;
                _singleVerticalLineFormats[indices] = lineFormatNumber;
            }
        }

        /// <summary>
        /// Sets the pen for column columnNumber on horizontal lines startRowNumber to endRowNumber
        /// of a table that may be split into fragments. It works in its own transaction under a
        /// write lock and fires TableFormatChanged with false before the change and with true after
        /// it. The index checks sit inside the try, so a rejected index also rolls the transaction
        /// back.
        /// </summary>
        internal void SetSingleHorizontalLineFormat(int startRowNumber, int endRowNumber, int columnNumber, PenDescription pen, PenDescription.UpdateFlags updateFlags)
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            Transaction ta = _owner.StartAndGetTransaction("TA_ChangeCellLineFormat");
            try
            {
                _owner.WriteLock(ta);

                EventHub.FireEvent(ta, this, EventHub.EventType.TableFormatChanged, false);

                int key = GetMainKey();
                // tables holds the fragments found for the main key. tables[0] is treated as the
                // first fragment, and its GetRowCount bounds endRowNumber.
                TableElement[] tables = GetTables(key);

                if (startRowNumber > endRowNumber || startRowNumber < 0 || tables[0].GetRowCount() <= endRowNumber)
                    throw new ArgumentOutOfRangeException("Err_InvalidRowIndex");

                if (columnNumber < 0 || columnNumber > _columnWidths.Length + 1)
                    throw new ArgumentOutOfRangeException("Err_InvalidColumnIndex");

                //if we have several fragments, we only set the formats in the right fragments,
                //while summing up the rowCount

                int rowCount = startRowNumber;

                for (int i = 0; i < tables.Length; i++)
                {
                    if (i == 0)
                    {
                        // The >= lets rowCount reach RowNumber_Impl, the fragment's bottom line,
                        // since line indices run one past the rows.
                        while (tables[0].RowNumber_Impl >= rowCount)
                        {
                            if (tables[0].RepeatsTitle
                                && (rowCount == 0 || rowCount == 1))
                            {
                                long currentKey = ((long)rowCount << 32) + columnNumber;
                                for (int j = 0; j < tables.Length; j++)
                                    tables[j].SetSingleHorizontalLineFormat_Impl(currentKey, pen,
                                                                   updateFlags, ta);
                            }
                            else
                            {                            
                                long currentKey = ((long)rowCount << 32) + columnNumber;
                                tables[0].SetSingleHorizontalLineFormat_Impl(currentKey, pen,
                                                               updateFlags, ta);
                            }
                            rowCount++;
                            // endRowNumber + 1 == rowCount means the last requested line was just
                            // set; the check after the loop repeats the test so the fragment loop
                            // stops too.
                            if (endRowNumber + 1 == rowCount)
                                break;
                        }
                        if (endRowNumber + 1 == rowCount)
                            break;

                        rowCount -= tables[0].RowNumber_Impl;
                        endRowNumber -= tables[0].RowNumber_Impl;
                    }
                    else
                    {
                        // A later fragment with a repeating title moves both counters up by one
                        // before any of its lines are set.
                        if (tables[i]._isTitleRepeating)
                        {
                            rowCount++;
                            endRowNumber++;
                        }
                        while (tables[i].RowNumber_Impl >= rowCount)
                        {
                            long currentKey = ((long)rowCount << 32) + columnNumber;
                            tables[i].SetSingleHorizontalLineFormat_Impl(currentKey, pen,
                                                           updateFlags, ta);
                            rowCount++;
                            if (endRowNumber + 1 == rowCount)
                                break;
                        }
                        if (endRowNumber + 1 == rowCount)
                            break;

                        rowCount -= tables[i].RowNumber_Impl;
                        endRowNumber -= tables[i].RowNumber_Impl;
                    }
                }

                // The closing event fires only after every affected fragment has changed and
                // before the commit.
                EventHub.FireEvent(ta, this, EventHub.EventType.TableFormatChanged, true);
                _owner.CommitTransaction();
            }
            catch
            {
                // Any failure rolls the transaction back before the exception is rethrown to the
                // caller.
                _owner.RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        /// Changes selected attributes for a whole row. Cells with a single entry are updated in
        /// place. Cells whose column has a format get a new single entry built from that column
        /// format, because under the precedence used in SetSingleCellFormat_Impl the row format
        /// would otherwise hide their column attributes. Last, the row's own format, or the table
        /// format when the row has none, is updated and stored for the row.
        /// </summary>
        internal void SetLocalRowCellFormat_Impl(int rowNumber, CellFormat cellFormat,
                                  CellFormat.UpdateFlags cellUpdateFlags,
                                  FontDescription.UpdateFlags fontFlags,
                                  BrushDescription.UpdateFlags brushFlags,
                                  Transaction ta)
        {
            // None returns before the transaction or the index is looked at.
            if (cellUpdateFlags == CellFormat.UpdateFlags.None)
                return;

            if (ta != null)
            {
                if (rowNumber < 0 || rowNumber >= RowNumber_Impl)
                    throw new ArgumentOutOfRangeException("Err_InvalidRowIndex");

                ta.SaveObjectMemento(this);

                //Apply the cell update flags to single cell formats in row
                for (int i = 0; i < _columnCellFormats.Length; i++)
                {
                    long key = (((long)rowNumber) << 32) + i;
                    if (_singleCellFormats.ContainsKey(key))
                    {
                        CellFormat oldCellFormat = GetCellFormat_Impl(_singleCellFormats[key]);
                        CellFormat newCellFormat = oldCellFormat.Update(cellFormat,
                                                                        cellUpdateFlags,
                                                                        fontFlags,
                                                                        brushFlags);
                        _singleCellFormats[key] = GetCellFormatNumber_Impl(newCellFormat);
                    }
                    //check if there is a column format, apply cell update flags to it
                    else if (_columnCellFormats[i] > -1)
                    {
                        CellFormat oldCellFormat = GetCellFormat_Impl(_columnCellFormats[i]);
                        CellFormat newCellFormat = oldCellFormat.Update(cellFormat,
                                                                        cellUpdateFlags,
                                                                        fontFlags,
                                                                        brushFlags);
                        _singleCellFormats[key] = GetCellFormatNumber_Impl(newCellFormat);
                    }
                }

                //If there is a row format, apply update flags to that; otherwise check table format.
                int oldFormatNumber = -1;
                CellFormat oldRowCellFormat = null;
                if (_rowCellFormats[rowNumber] > -1)
                {
                    oldFormatNumber = _rowCellFormats[rowNumber];
                    oldRowCellFormat = GetCellFormat_Impl(oldFormatNumber);
                }
                else
                    oldRowCellFormat = GetCellFormat_Impl(_tableCellFormat);

                CellFormat format = oldRowCellFormat.Update(cellFormat, cellUpdateFlags,
                                                                         fontFlags, brushFlags);

                _rowCellFormats[rowNumber] = GetCellFormatNumber_Impl(format);
            }
        }  //SetLocalRowFormat

        /// <summary>
        /// Assigns an interned format to a row outright. Cells in columns with a format get a
        /// single entry equal to formatNumber, and other single entries in the row are removed, so
        /// every cell of the row resolves to formatNumber.
        /// </summary>
        internal void SetLocalRowCellFormat_Impl(int rowNumber, int formatNumber, Transaction ta)
        {
            if (ta != null) 
            {
                if (rowNumber < 0 || rowNumber >= RowNumber_Impl)
                    throw new ArgumentOutOfRangeException("Err_InvalidRowIndex");

                if (formatNumber < 0 || formatNumber >= _cellFormatTypes.Count)
                    throw new ArgumentOutOfRangeException("Err_InvalidFormatNumber");

                ta.SaveObjectMemento(this);

                _rowCellFormats[rowNumber] = formatNumber;
                for (int i = 0; i < _columnCellFormats.Length; i++)
                {
                    long key = (((long)rowNumber) << 32) + i;
                    if (_columnCellFormats[i] > -1)
                        _singleCellFormats[key] = formatNumber;
                    else if (_singleCellFormats.ContainsKey(key))
                        _singleCellFormats.Remove(key);
                }
            }
        }

        /// <summary>
        /// Changes selected pen attributes of vertical line columnNumber, which may equal the
        /// column count for the right border. The line's own pen, or the table's vertical pen when
        /// it has none, is updated and interned. Each single override on that line gets the same
        /// update, so it follows the change and keeps its other attributes.
        /// </summary>
        internal void SetLocalVerticalLineFormat_Impl(int columnNumber, PenDescription newPen,
                                                PenDescription.UpdateFlags updateFlags, Transaction ta)
        {
            // None does nothing. All replaces the pen outright through the other overload.
            if (updateFlags == PenDescription.UpdateFlags.None)
                return;

            if (updateFlags == PenDescription.UpdateFlags.All)
            {
                SetLocalVerticalLineFormat_Impl(columnNumber, newPen, ta);
                return;
            }

            if (ta != null)
            {
                if (columnNumber < 0 || columnNumber > _columnWidths.Length)
                    throw new ArgumentOutOfRangeException("Err_InvalidColumnIndex");

                ta.SaveObjectMemento(this);

                PenDescription oldPen;
                //Test if some pen is already defined and update the flags
                if (_verticalLineFormats[columnNumber] > -1)
                    oldPen = GetLineFormat_Impl(_verticalLineFormats[columnNumber]);
                else
                    oldPen = GetLineFormat_Impl(_verticalTableLineFormat);
                // The result of Update is interned, so a pen equal to one already in
                // _lineFormatTypes reuses that index instead of growing the list.
                PenDescription finalPen = oldPen.Update(newPen, updateFlags);

                _verticalLineFormats[columnNumber] = GetLineFormatNumber_Impl(finalPen);

                //Update SingleVerticalLineFormats which depend on this change
                for (int i = 0; i < RowNumber_Impl; i++)
                {
                    // Vertical line segments exist once per row, so rows 0 to RowNumber_Impl - 1
                    // are checked for overrides.
                    long currentKey = (((long)i) << 32) + columnNumber;
                    if (_singleVerticalLineFormats.ContainsKey(currentKey))
                    {
                        PenDescription singleFormatPen = GetLineFormat_Impl(_singleVerticalLineFormats[currentKey]);
                        PenDescription updatedFormatPen = singleFormatPen.Update(newPen, updateFlags);
                        _singleVerticalLineFormats[currentKey] =
                            GetLineFormatNumber_Impl(updatedFormatPen);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the pen of vertical line columnNumber outright and removes the single overrides
        /// on that line, so every segment of it resolves to the new pen.
        /// </summary>
        internal void SetLocalVerticalLineFormat_Impl(int columnNumber, PenDescription pen, Transaction ta)
        {
            if (ta != null)
            {
                if (columnNumber < 0 || columnNumber > _columnWidths.Length)
                    throw new ArgumentOutOfRangeException("Err_InvalidColumnIndex");

                ta.SaveObjectMemento(this);

                int formatNumber = GetLineFormatNumber_Impl(pen);
                _verticalLineFormats[columnNumber] = formatNumber;

                //also change all single line formats
                for (int i = 0; i < RowNumber_Impl + 1; i++)
                {
                    long key = (((long)i) << 32) + columnNumber;
                    if (_singleVerticalLineFormats.ContainsKey(key))
                        _singleVerticalLineFormats.Remove(key);
                }
            }
        }

        /// <summary>
        /// Column counterpart of the row update. Single entries in the column are updated. Cells
        /// whose row has a format get a single entry built from that row format, since a row format
        /// outranks the column format and would hide the change. Then the column's own format, or
        /// the table's, is updated and stored for the column.
        /// </summary>
        internal void SetLocalColumnCellFormat_Impl(int columnNumber, CellFormat cellFormat,
                                 CellFormat.UpdateFlags cellUpdateFlags,
                                 FontDescription.UpdateFlags fontFlags,
                                 BrushDescription.UpdateFlags brushFlags,
                                 Transaction ta)
        {
            if (ta != null)
            {
                if (cellUpdateFlags == CellFormat.UpdateFlags.None)
                    return;

                if (columnNumber < 0 || columnNumber >= _columnWidths.Length)
                    throw new ArgumentOutOfRangeException("Err_InvalidColumnIndex");

                ta.SaveObjectMemento(this);

                //  - Apply the update flags to all single cell formats of this column
                for (int i = 0; i < _rowCellFormats.Length; i++)
                {
                    long key = (((long)i) << 32) + columnNumber;
                    if (_singleCellFormats.ContainsKey(key))
                    {
                        CellFormat oldCellFormat = GetCellFormat_Impl(_singleCellFormats[key]);
                        CellFormat newCellFormat = oldCellFormat.Update(cellFormat,
                                                                        cellUpdateFlags,
                                                                        fontFlags,
                                                                        brushFlags);
                        _singleCellFormats[key] = GetCellFormatNumber_Impl(newCellFormat);
                    }
                    else if (_rowCellFormats[i] > -1)
                    {
                        CellFormat oldCellFormat = GetCellFormat_Impl(_rowCellFormats[i]);
                        CellFormat newCellFormat = oldCellFormat.Update(cellFormat,
                                                                        cellUpdateFlags,
                                                                        fontFlags,
                                                                        brushFlags);
                        _singleCellFormats[key] = GetCellFormatNumber_Impl(newCellFormat);
                    }
                }

                //Apply changes to table cells
                int oldFormatNumber = -1;
                if (_columnCellFormats[columnNumber] > -1)
                    oldFormatNumber = _columnCellFormats[columnNumber];
                else
                    oldFormatNumber = _tableCellFormat;

                CellFormat oldColumnCellFormat = GetCellFormat_Impl(oldFormatNumber);

                CellFormat format = oldColumnCellFormat.Update(cellFormat, cellUpdateFlags,
                                                                           fontFlags, brushFlags);
                _columnCellFormats[columnNumber] = GetCellFormatNumber_Impl(format);
            }
        }

        /// <summary>
        /// Assigns an interned format to a column outright. Single entries in the column are
        /// removed first. Then rows that have their own format get a single entry equal to
        /// formatNumber, because the row format would otherwise win, so every cell of the column
        /// resolves to formatNumber.
        /// </summary>
        internal void SetLocalColumnCellFormat_Impl(int columnNumber, int formatNumber, Transaction ta)
        {
            if (ta != null)
            {
                if (columnNumber < 0 || columnNumber >= _columnWidths.Length)
                    throw new ArgumentOutOfRangeException("Err_InvalidColumnIndex");

                if (formatNumber < 0 || formatNumber >= _cellFormatTypes.Count)
                    throw new ArgumentOutOfRangeException("Err_InvalidFormatNumber");

                ta.SaveObjectMemento(this);

                //Delete all SingleCellFormats in this column, which overwrite the LocalColumnCellFormat
                for (int i = 0; i < _rowCellFormats.Length; i++)
                {
                    long index = (((long)i) << 32) + columnNumber;
                    if (_singleCellFormats.ContainsKey(index))
                        _singleCellFormats.Remove(index);
                }

                //Overwrite local cell formats, which define a row cell format number.
                for (int i = 0; i < _rowCellFormats.Length; i++)
                {
                    long index = (((long)i) << 32) + columnNumber;
                    if (_rowCellFormats[i] > -1)
                        _singleCellFormats[index] = formatNumber;
                }

                // The column entry is written last; the loops above read only _rowCellFormats, so
                // they do not depend on it.
                _columnCellFormats[columnNumber] = formatNumber;
            }
        }

        /// <summary>
        /// Horizontal counterpart of the selective pen update. rowNumber may equal RowNumber_Impl
        /// for the bottom border. The row's pen, or the table's horizontal pen, is updated, and
        /// single overrides on that line get the same update. None does nothing, and All goes to
        /// the replacing overload.
        /// </summary>
        internal void SetLocalHorizontalLineFormat_Impl(int rowNumber, PenDescription newPen,
                    PenDescription.UpdateFlags updateFlags, Transaction ta)
        {
            if (updateFlags == PenDescription.UpdateFlags.None)
                return;

            if (updateFlags == PenDescription.UpdateFlags.All)
            {
                SetLocalHorizontalLineFormat_Impl(rowNumber, newPen, ta);
                return;
            }

            if (ta != null)
            {
                if (rowNumber < 0 || RowNumber_Impl < rowNumber)
                    throw new ArgumentOutOfRangeException("Err_InvalidRowIndex");

                ta.SaveObjectMemento(this);

                PenDescription oldPen;
                if (_horizontalLineFormats[rowNumber] > -1)
                    oldPen = GetLineFormat_Impl(_horizontalLineFormats[rowNumber]);
                else
                    oldPen = GetLineFormat_Impl(_horizontalTableLineFormat);
                PenDescription finalPen = oldPen.Update(newPen, updateFlags);

                _horizontalLineFormats[rowNumber] = GetLineFormatNumber_Impl(finalPen);

                //Update SingleHorizontalLineFormats which depend on this change
                for (int i = 0; i < _columnWidths.Length; i++)
                {
                    long key = (((long)rowNumber) << 32) + i;
                    if (_singleHorizontalLineFormats.ContainsKey(key))
                    {
                        PenDescription singleFormatPen = GetLineFormat_Impl(_singleHorizontalLineFormats[key]);
                        PenDescription updatedFormatPen = singleFormatPen.Update(newPen, updateFlags);
                        _singleHorizontalLineFormats[key] =
                            GetLineFormatNumber_Impl(updatedFormatPen);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the pen of horizontal line rowNumber outright. The loop over single overrides
        /// runs to the column count inclusive, one step past the last column.
        /// </summary>
        internal void SetLocalHorizontalLineFormat_Impl(int rowNumber, PenDescription pen, Transaction ta)
        {
            if (ta != null)
            {
                ta.SaveObjectMemento(this);

                if (rowNumber < 0 || RowNumber_Impl < rowNumber)
                    throw new ArgumentOutOfRangeException("Err_InvalidRowIndex");
                    
                _horizontalLineFormats[rowNumber] = GetLineFormatNumber_Impl(pen);

                //Delete single line formats which overwrite a local row line format
                for (int i = 0; i < _columnCellFormats.Length + 1; i++)
                {
                    long index = (((long)rowNumber) << 32) + i;
                    if (_singleHorizontalLineFormats.ContainsKey(index))
                        _singleHorizontalLineFormats.Remove(index);
                }
            }
        }

        /// <summary>
        /// Every width is checked before the memento is recorded, so bad input throws without
        /// touching state. The array must match the current column count, and zero is accepted
        /// while negative values are not. Values are copied into the existing array, so the
        /// caller's array is not kept.
        /// </summary>
        internal void SetLocalColumnWidths_Impl(Transaction ta, float[] widths)
        {
            if (ta != null)
            {
                if (widths == null || widths.Length != _columnWidths.Length)
                    throw new ArgumentException("Err_InvalidColumnWidths");

                for (int i = 0; i < widths.Length; i++)
                    if (widths[i] < 0)
                        throw new ArgumentException("Err_InvalidColumnWidths");

                ta.SaveObjectMemento(this);

                for (int i = 0; i < widths.Length; i++)
                    _columnWidths[i] = widths[i];

            }
        }  //SetLocalFormat

        /// <summary>
        /// Hands the raw row entry, which is -1 when the row has no format of its own, straight to
        /// GetCellFormat_Impl.
        /// </summary>
        internal CellFormat GetLocalRowCellFormat_Impl(int rowNumber)
        {
            return GetCellFormat_Impl(_rowCellFormats[rowNumber]);
        }
        
        internal PenDescription GetHorizontalLineFormat_Impl(int rowNumber)
        {
            return GetLineFormat_Impl(_horizontalLineFormats[rowNumber]);
        }

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException when the segment has no single entry,
        /// so a caller checks ContainsSingleHorizontalLineFormat_Impl first, as the next method
        /// does.
        /// </summary>
        internal PenDescription GetSingleHorizontalLineFormat_Impl(int rowNumber, int columnNumber)
        {
            long indices = (((long)rowNumber) << 32) + columnNumber;
            return GetLineFormat_Impl(_singleHorizontalLineFormats[indices]);
        }

        /// <summary>
        /// Resolves the pen that applies to one horizontal segment: the single override first, then
        /// the row's line format, then the table's horizontal pen.
        /// </summary>
        internal PenDescription GetHorizontalLineFormat_Impl(int rowNumber, int columnNumber)
        {
            if (ContainsSingleHorizontalLineFormat_Impl(rowNumber, columnNumber))
                return GetSingleHorizontalLineFormat_Impl(rowNumber, columnNumber);
            else if (ContainsHorizontalLineFormat_Impl(rowNumber))
                return GetHorizontalLineFormat_Impl(rowNumber);

            return GetHorizontalTableLineFormat();
        }

        /// <summary>
        /// Uses the same packed key as the setters and throws KeyNotFoundException when the segment
        /// has no single override.
        /// </summary>
        internal PenDescription GetSingleVerticalLineFormat_Impl(int rowNumber, int columnNumber)
        {
            long indices = (((long)rowNumber) << 32) + columnNumber;
            return GetLineFormat_Impl(_singleVerticalLineFormats[indices]);
        }
    }
}
