/*
 * Implements the formatting members of a table that can be split into parts on consecutive pages
 * of a section: per-row and per-column cell formats, horizontal and vertical line pens, the
 * whole-table cell format, relative column widths, and the Brush, Pen, Font and Alignment
 * properties. GetMainKey gives the key of the first part, and GetTables or the section's part keys
 * reach the continuation parts. Row-indexed members turn a table-wide row into a part and a local
 * row, allowing for a title row that may be repeated at the top of every continuation part. Every
 * member first checks for disposal, starts a transaction on _owner and takes a read or write lock;
 * the catch block rolls back and rethrows, and the finally block always commits. Writers send a
 * TableFormatChanged event with false before changing anything and with true after.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Compatibility;

namespace SymeLor.GeoMarketing.Backend
{
    /// <summary>
    /// Encapsulates an element which can be placed on a report page. 
    /// Table elements are represented by <see cref="ITableElement"/> objects.
    /// </summary> 
    public partial class TableElement : FilledLayoutElement, ITableElement, ITOCElement, ILayoutElement
    {
        /// <summary>
        /// Sets the formatting attributins for the given table row.
        /// </summary>
        /// <param name="rowNumber">The index of the table row to set the format for.
        /// This parameter is zero based.</param>
        /// <param name="cellFormat">The cell format information
        /// for the given table row.</param>
        /// <param name="cellUpdateFlags">Contains flags describing which parameters of 
        /// <see cref="SymeLor.GeoMarketing.Shared.CellFormat"/> should be considered when 
        /// finding whether a cell's format needs to be changed.</param>
        /// <param name="fontFlags">Contains flags describing which parameters of <see cref="SymeLor.GeoMarketing.Shared.FontDescription"/>
        /// should be considered when finding whether a cell's font needs to be changed.</param>
        /// <param name="brushFlags">Contains flags describing which parameters of <see cref="SymeLor.GeoMarketing.Shared.BrushDescription"/>
        /// should be considered when finding whether a cell's brush needs to be changed.</param>
        public void SetRowCellFormat(int rowNumber, CellFormat cellFormat, CellFormat.UpdateFlags cellUpdateFlags, FontDescription.UpdateFlags fontFlags, BrushDescription.UpdateFlags brushFlags)
        {
            // The disposal check comes before any transaction is opened. The exception names the
            // declaring type, which it finds through reflection on the running method.
            if (_disposed)
                throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

            // The string labels the write transaction. Read-only members in this file pass null
            // instead.
            Transaction t = _owner.StartAndGetTransaction("TA_SetRowCellFormat");

            try
            {
                // The write lock is taken under the transaction before any part is located or
                // changed. Every later call that changes a part receives the same transaction t.
                _owner.WriteLock(t);
                // This first notification comes before the rowNumber check. A negative index
                // therefore throws after the false event has gone out, and the true event never
                // follows.
                EventHub.FireEvent(t, this, EventHub.EventType.TableFormatChanged, false);

                if (rowNumber < 0)
                    throw new ArgumentOutOfRangeException("Err_InvalidRowIndex");

                // The element found under this key is the first part. Its RowNumber_Impl covers
                // rows 0 to RowNumber_Impl - 1 of the whole table, and the part keys of this same
                // key list the parts that follow it.
                int key = GetMainKey();
                // done records whether some part took the row. If it is still false after the
                // search, the index lies past the last part and the method throws below.
                bool done = false;

                // With a repeated title, table row 0 is local row 0 of every part. It is therefore
                // formatted in each element that GetTables returns, not in a single part.
                if ((rowNumber == 0) && _isTitleRepeating)
                {
                    TableElement[] elements = GetTables(key);
                    for (int i = 0; i < elements.Length; i++)
                    {
                        // When every flag is All, the whole format is applied as a format number.
                        // Each element works out its own number through GetCellFormatNumber_Impl,
                        // so a number from one part is never reused in another.
                        if (cellUpdateFlags == CellFormat.UpdateFlags.All && fontFlags == FontDescription.UpdateFlags.All && brushFlags == BrushDescription.UpdateFlags.All)
                        {
                            elements[i].SetLocalRowCellFormat_Impl(0, elements[i].GetCellFormatNumber_Impl(cellFormat), t);
                        }
                        else
                        {
                            // If any flag is less than All, the overload that takes the flags is
                            // used, so only the marked attributes of cellFormat are applied to row
                            // 0 of this part.
                            elements[i].SetLocalRowCellFormat_Impl(0, cellFormat, cellUpdateFlags, fontFlags, brushFlags, t);
                        }
                    }
                    done = true;
                }
                else
                {

                    // The cast requires the key to resolve to a TableElement in the section. Rows
                    // below its RowNumber_Impl keep the same index locally.
                    TableElement e = (TableElement)_page.Section.FindElement(key);
                    // The row lies within the first part, so the global index is also the local
                    // index there.
                    if (e.RowNumber_Impl > rowNumber)
                    {
                        if (cellUpdateFlags == CellFormat.UpdateFlags.All && fontFlags == FontDescription.UpdateFlags.All && brushFlags == BrushDescription.UpdateFlags.All)
                        {
                            e.SetLocalRowCellFormat_Impl(rowNumber, e.GetCellFormatNumber_Impl(cellFormat), t);
                        }
                        else
                        {
                            e.SetLocalRowCellFormat_Impl(rowNumber, cellFormat, cellUpdateFlags, fontFlags, brushFlags, t);
                        }
                        done = true;
                    }
                    else
                    {
                        // From here on, rowNumber counts rows after the end of the first part. For
                        // example, with 10 rows in the first part, row 14 becomes 4.
                        rowNumber -= e.RowNumber_Impl;
                        // A null result means the table has no continuation parts. done then stays
                        // false, and any row past the first part throws.
                        if (_page.Section.GetPartKeys_Impl(key) != null)
                        {
                            IList<IPage> pages = _page.Section.GetPages();
                            int index = 0;

                            // Finds where the first part's page sits in the section's page list.
                            // The search compares page keys, not object references.
                            foreach (IPage page in pages)
                            {
                                if (page.Key == e.Page.Key)
                                    break;
                                index++;
                            }
                            // Continuation part i is read from pages[index + i]. Part 0 must
                            // therefore be on the page right after the first part's page, and each
                            // later part on the next page after that.
                            index++;

                            int[] partKeys = _page.Section.GetPartKeys_Impl(key);
                            for (int i = 0; i < partKeys.Length; i++)
                            {
                                // The cast assumes each part key resolves to a TableElement on its
                                // page.
                                TableElement te = (TableElement)((Page)pages[index + i]).FindElement(partKeys[i]);
                                // With a repeated title, a part's local row 0 is the title, so it
                                // holds RowNumber_Impl - 1 data rows. Example: first part 10 rows,
                                // continuation parts of 6 each. Row 17 becomes 7; part 0 holds 5,
                                // so 7 becomes 7 - 6 + 1 = 2; part 1 holds 5 > 2, so local row 3
                                // is set.
                                if ((_isTitleRepeating && te.RowNumber_Impl - 1 > rowNumber) || (!_isTitleRepeating && te.RowNumber_Impl > rowNumber))
                                {
                                    if (_isTitleRepeating)
                                    {
                                        if (cellUpdateFlags == CellFormat.UpdateFlags.All && fontFlags == FontDescription.UpdateFlags.All && brushFlags == BrushDescription.UpdateFlags.All)
                                        {
                                            // The + 1 skips the repeated title row at local index
                                            // 0. Relative row 4 in part 0 is local row 5.
                                            te.SetLocalRowCellFormat_Impl(rowNumber + 1, te.GetCellFormatNumber_Impl(cellFormat), t);
                                        }
                                        else
                                        {
                                            te.SetLocalRowCellFormat_Impl(rowNumber + 1, cellFormat, cellUpdateFlags, fontFlags, brushFlags, t);
                                        }
                                    }
                                    else
                                    {
                                        // Without a repeated title, every row of a continuation
                                        // part is data, so the relative index is used unchanged.
                                        if (cellUpdateFlags == CellFormat.UpdateFlags.All && fontFlags == FontDescription.UpdateFlags.All && brushFlags == BrushDescription.UpdateFlags.All)
                                        {
                                            te.SetLocalRowCellFormat_Impl(rowNumber, te.GetCellFormatNumber_Impl(cellFormat), t);
                                        }
                                        else
                                        {
                                            te.SetLocalRowCellFormat_Impl(rowNumber, cellFormat, cellUpdateFlags, fontFlags, brushFlags, t);
                                        }
                                    }
                                    // Only one part is formatted. The loop stops at the first part
                                    // whose rows cover the index.
                                    done = true;
                                    break;
                                }
                                // This skips the data rows of this part, which number one fewer
                                // than RowNumber_Impl because of the title. Subtracting
                                // RowNumber_Impl and adding 1 gives the same result.
                                if (_isTitleRepeating)
                                {
                                    rowNumber = rowNumber - te.RowNumber_Impl + 1;
                                }
                                else
                                {
                                    rowNumber -= te.RowNumber_Impl;
                                }
                            }
                        }
                    }
                }
                // This covers indices past the last part and sections without part keys. The
                // exception is raised inside the try block, so the catch block rolls back.
                if (!done)
                    throw new ArgumentOutOfRangeException("Err_InvalidRowIndex");

                // The true event fires only when a part was formatted without error.
                EventHub.FireEvent(t, this, EventHub.EventType.TableFormatChanged, true);
            }
            catch
            {
                // On any exception the transaction is rolled back and the exception is rethrown
                // unchanged.
                _owner.RollbackTransaction();
                throw;
            }
            finally
            {
                // The finally block calls CommitTransaction on every exit path, after a rollback
                // as well as after success.
                _owner.CommitTransaction();
            }
        }
    
        /// <summary>
        /// Gets the number of columns in the table.
        /// </summary>
        public int ColumnCount
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

                Transaction t = _owner.StartAndGetTransaction(null);

                try
                {
                    _owner.ReadLock(t);
                    // A table whose _columnWidths is null reports zero columns instead of
                    // throwing.
                    if (_columnWidths == null)
                        return 0;
                    // The column count is the length of the width array, one entry per column.
                    return _columnWidths.Length;
                }
                catch
                {
                    _owner.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _owner.CommitTransaction();
                }
            }
        }

        /// <summary>
        /// Gets the number of rows in the table.
        /// </summary>
        /// <returns>Zero based number of rows.</returns>
        public int GetRowCount()
        {
            if (_disposed)
                throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

            Transaction t = _owner.StartAndGetTransaction(null);

            try
            {
                _owner.ReadLock(t);

                // The row count adds up the rows of all parts, not just this element's own rows.
                int key = GetMainKey();
                int result = 0;
                TableElement[] elements = GetTables(key);
                for (int i = 0; i < elements.Length; i++)
                {
                    // Element 0 is counted in full, title row included.
                    if (i == 0)
                    {
                        result += elements[0].RowNumber_Impl;
                    }
                    else if (_isTitleRepeating)
                    {
                        // With a repeated title, each later part contributes RowNumber_Impl - 1
                        // rows, since its title duplicates row 0. Example: parts of 10, 6 and 6
                        // rows give 10 + 5 + 5 = 20 with a repeated title, or 22 without.
                        result += elements[i].RowNumber_Impl - 1;
                    }
                    else
                    {
                        result += elements[i].RowNumber_Impl;
                    }
                }
                return result;
            }
            catch
            {
                _owner.RollbackTransaction();
                throw;
            }
            finally
            {
                _owner.CommitTransaction();
            }
        }

        /// <summary>
        /// Sets the formatting attributins for the given table column.
        /// </summary>
        /// <param name="columnNumber">The index of the table column to set the
        /// line format for. This parameter is zero based.</param>
        /// <param name="pen">The line format information (type and color) 
        /// for the given column.</param>
        /// <param name="updateFlags">Contains flags describing which parameters of 
        /// <see cref="SymeLor.GeoMarketing.Shared.PenDescription"/> should be considered when finding 
        /// whether a vertical line needs to be changed.</param>
        public void SetVerticalLineFormat(int columnNumber, PenDescription pen, PenDescription.UpdateFlags updateFlags)
        {
            if (_disposed)
                throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

            Transaction t = _owner.StartAndGetTransaction("TA_SetVerticalLineFormat");

            try
            {
                _owner.WriteLock(t);
                // The upper bound is inclusive here. Indices 0 to _columnWidths.Length are
                // accepted, one more than SetColumnCellFormat allows.
                if (columnNumber < 0 || columnNumber > _columnWidths.Length)
                    throw new ArgumentOutOfRangeException("Err_InvalidColumnIndex");

                // Unlike the row-indexed setters, this method validates before firing the first
                // event.
                EventHub.FireEvent(t, this, EventHub.EventType.TableFormatChanged, false);
                int key = GetMainKey();
                TableElement[] elements = GetTables(key);
                // The same column index and pen go to every part, because each part has the same
                // set of columns.
                foreach (TableElement e in elements)
                    e.SetLocalVerticalLineFormat_Impl(columnNumber, pen, updateFlags, t);

                EventHub.FireEvent(t, this, EventHub.EventType.TableFormatChanged, true);
            }
            catch
            {
                _owner.RollbackTransaction();
                throw;
            }
            finally
            {
                _owner.CommitTransaction();
            }
        }

        /// <summary>
        /// Sets the formatting attributins for the given table column.
        /// </summary>
        /// <param name="columnNumber">The index of the table column to set the format for.
        /// This parameter is zero based.</param>
        /// <param name="cellFormat">The cell format information
        /// for the given table column.</param>
        /// <param name="cellUpdateFlags">Contains flags describing which parameters of 
        /// <see cref="SymeLor.GeoMarketing.Shared.CellFormat"/> should be considered when 
        /// finding whether a cell's format needs to be changed.</param>
        /// <param name="fontFlags">Contains flags describing which parameters of <see cref="SymeLor.GeoMarketing.Shared.FontDescription"/>
        /// should be considered when finding whether a cell's font needs to be changed.</param>
        /// <param name="brushFlags">Contains flags describing which parameters of <see cref="SymeLor.GeoMarketing.Shared.BrushDescription"/>
        /// should be considered when finding whether a cell's brush needs to be changed.</param>
        public void SetColumnCellFormat(int columnNumber, CellFormat cellFormat, CellFormat.UpdateFlags cellUpdateFlags, FontDescription.UpdateFlags fontFlags, BrushDescription.UpdateFlags brushFlags)
        {
            if (_disposed)
                throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

            Transaction t = _owner.StartAndGetTransaction("TA_SetColumnCellFormat");

            try
            {
                _owner.WriteLock(t);

                // Cell indices must be below the column count. A table with 3 columns accepts 0, 1
                // and 2.
                if (columnNumber < 0 || columnNumber >= _columnWidths.Length)
                    throw new ArgumentOutOfRangeException("Err_InvalidColumnIndex");

                EventHub.FireEvent(t, this, EventHub.EventType.TableFormatChanged, false);
                int key = GetMainKey();
                TableElement[] elements = GetTables(key);

                // Each part of the table gets the column format, so the column looks the same on
                // every page.
                for (int i = 0; i < elements.Length; i++)
                {
                    // The same choice as in SetRowCellFormat: a format number for a full
                    // replacement, or the overload with flags for a partial update.
                    if (cellUpdateFlags == CellFormat.UpdateFlags.All && fontFlags == FontDescription.UpdateFlags.All && brushFlags == BrushDescription.UpdateFlags.All)
                    {
                        elements[i].SetLocalColumnCellFormat_Impl(columnNumber, elements[i].GetCellFormatNumber_Impl(cellFormat), t);
                    }
                    else
                    {
                        elements[i].SetLocalColumnCellFormat_Impl(columnNumber, cellFormat, cellUpdateFlags, fontFlags, brushFlags, t);
                    }
                }

                EventHub.FireEvent(t, this, EventHub.EventType.TableFormatChanged, true);
            }
            catch
            {
                _owner.RollbackTransaction();
                throw;
            }
            finally
            {
                _owner.CommitTransaction();
            }
        }

        /// <summary>
        /// Sets the formatting attributins for the given table row.
        /// </summary>
        /// <param name="rowNumber">The index of the table row to set the
        /// line format for. This parameter is zero based.</param>
        /// <param name="pen">The line format information (type and color)
        /// for the given row.</param>
        /// <param name="updateFlags">Contains flags describing which parameters of 
        /// <see cref="SymeLor.GeoMarketing.Shared.PenDescription"/> should be considered when finding 
        /// whether a horizontal line needs to be changed.</param>
        public void SetHorizontalLineFormat(int rowNumber, PenDescription pen, PenDescription.UpdateFlags updateFlags)
        {
            if (_disposed)
                throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

            Transaction t = _owner.StartAndGetTransaction("TA_SetHorizontalLineFormat");

            try
            {
                _owner.WriteLock(t);
                EventHub.FireEvent(t, this, EventHub.EventType.TableFormatChanged, false);

                // As in SetRowCellFormat, the first event has already fired when a negative index
                // throws.
                if (rowNumber < 0)
                    throw new ArgumentOutOfRangeException("Err_InvalidRowIndex");

                int key = GetMainKey();
                bool done = false;

                if ((rowNumber == 0 || rowNumber == 1) && _isTitleRepeating)
                {
                    TableElement[] elements = GetTables(key);

                    foreach (TableElement e in elements)
                        e.SetLocalHorizontalLineFormat_Impl(rowNumber, pen, updateFlags, t);
                    done = true;
                }
                else
                {
                    TableElement e = (TableElement)_page.Section.FindElement(key);
                    if (e.RowNumber_Impl + 1 > rowNumber)
                    {
                        e.SetLocalHorizontalLineFormat_Impl(rowNumber, pen, updateFlags, t);
                        done = true;
                    }
                    else
                    {
                        rowNumber -= e.RowNumber_Impl;
                        if (_page.Section.GetPartKeys_Impl(key) != null)
                        {
                            IList<IPage> pages = _page.Section.GetPages();
                            int index = 0;
                            foreach (IPage page in pages)
                            {
                                // Here the page search uses the main part's page, not this
                                // element's own page.
                                if (page.Key == e.Page.Key)
                                    break;
                                index++;
                            }
                            // Part i is taken from the page i positions after the first part's
                            // page, just as in SetRowCellFormat.
                            index++;

                            int[] partKeys = _page.Section.GetPartKeys_Impl(key);
                            for (int i = 0; i < partKeys.Length; i++)
                            {
                                TableElement te = (TableElement)((Page)pages[index + i]).FindElement(partKeys[i]);
                                if ((_isTitleRepeating && te.RowNumber_Impl > rowNumber) || (!_isTitleRepeating && te.RowNumber_Impl + 1 > rowNumber))
                                {
                                    if (_isTitleRepeating)
                                    {
                                        // The + 1 shifts past the repeated title, just as for cell
                                        // rows.
                                        te.SetLocalHorizontalLineFormat_Impl(rowNumber + 1, pen, updateFlags, t);
                                    }
                                    else
                                    {
                                        // Without a repeated title, a part accepts local lines up
                                        // to RowNumber_Impl. Relative index 6 in a 6-row part is
                                        // its bottom line.
                                        te.SetLocalHorizontalLineFormat_Impl(rowNumber, pen, updateFlags, t);
                                    }
                                    done = true;
                                    break;
                                }
                                // The index is brought forward in the same way as the cell-row
                                // search, so rows and lines use one offset per part.
                                if (_isTitleRepeating)
                                {
                                    rowNumber = rowNumber - te.RowNumber_Impl + 1;
                                }
                                else
                                {
                                    rowNumber -= te.RowNumber_Impl;
                                }
                            }
                        }
                    }
                }
                // This is reached when the index lies beyond every part, or the first part is
                // exceeded and there are no part keys.
                if (!done)
                    throw new ArgumentOutOfRangeException("Err_InvalidRowIndex");

                EventHub.FireEvent(t, this, EventHub.EventType.TableFormatChanged, true);
            }
            catch
            {
                _owner.RollbackTransaction();
                throw;
            }
            finally
            {
                _owner.CommitTransaction();
            }
        }
        /// <summary>
        /// Gets or sets the brush description associated with the table cells and header. 
        /// </summary> 
        public override BrushDescription Brush
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

                Transaction t = _owner.StartAndGetTransaction(null);

                try
                {
                    _owner.ReadLock(t);

                    // The brush comes from the whole-table cell format, whatever cells may be
                    // selected.
                    return GetTableCellFormat().brush;
                }
                catch
                {
                    _owner.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _owner.CommitTransaction();
                }
            }
            set
            {
                if (_disposed)
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

                Transaction t = _owner.StartAndGetTransaction("TA_ChangeCellFormat");

                try
                {
                    _owner.WriteLock(t);

                    // Here done means that at least one part has a non-empty selection. That alone
                    // decides whether the selection or the whole table is formatted.
                    bool done = false;
                    int key = GetMainKey();
                    TableElement[] elements = GetTables(key);
                    for (int i = 0; i < elements.Length; i++)
                    {
                        // A null _selectedCells counts the same as an empty one.
                        if (elements[i]._selectedCells != null && elements[i]._selectedCells.Count > 0)
                        {
                            done = true;
                            break;
                        }
                    }
                    // Only the brush slot of this format is marked for update below. The default
                    // font and MiddleCenter alignment just fill the other slots.
                    CellFormat f = new CellFormat(FontDescription.CreateDefault(), value, ContentAlignment.MiddleCenter);
                    if (done)
                    {
                        // Both pen flags are None, so the two default pens passed with the
                        // selection are not applied.
                        FormatSelected(f, CellFormat.UpdateFlags.Brush,
                                             FontDescription.UpdateFlags.None,
                                             BrushDescription.UpdateFlags.All,
                                             PenDescription.CreateDefault(),
                                             PenDescription.UpdateFlags.None,
                                             PenDescription.CreateDefault(),
                                             PenDescription.UpdateFlags.None);
                    }
                    else
                    {
                        // This nested call opens its own transaction and fires the
                        // TableFormatChanged pair itself, which the setter does not do directly.
                        SetTableCellFormat(f, CellFormat.UpdateFlags.Brush,
                                              FontDescription.UpdateFlags.None,
                                              BrushDescription.UpdateFlags.All);
                    }
                }
                catch
                {
                    _owner.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _owner.CommitTransaction();
                }
            }
        }

        /// <summary>
        /// Gets or sets the pen description associated with the table cells and header. 
        /// </summary> 
        public override PenDescription Pen
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

                Transaction t = _owner.StartAndGetTransaction(null);

                try
                {
                    _owner.ReadLock(t);

                    // The getter returns a clone of the horizontal line pen only. The vertical pen
                    // is not part of this value.
                    return GetHorizontalTableLineFormat().Clone();
                }
                catch
                {
                    _owner.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _owner.CommitTransaction();
                }
            }
            set
            {
                if (_disposed)
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

                Transaction t = _owner.StartAndGetTransaction("TA_ChangeCellLineFormat");

                try
                {
                    _owner.WriteLock(t);

                    bool done = false;
                    int key = GetMainKey();
                    TableElement[] elements = GetTables(key);
                    for (int i = 0; i < elements.Length; i++)
                    {
                        if (elements[i]._selectedCells != null && elements[i]._selectedCells.Count > 0)
                        {
                            done = true;
                            break;
                        }
                    }
                    if (done)
                    {
                        // The selection receives value as both of its pens, with cell, font and
                        // brush flags all None, so only lines change.
                        FormatSelected(new CellFormat(FontDescription.CreateDefault(), BrushDescription.CreateDefault(), ContentAlignment.MiddleCenter),
                                             CellFormat.UpdateFlags.None,
                                             FontDescription.UpdateFlags.None,
                                             BrushDescription.UpdateFlags.None,
                                             value,
                                             PenDescription.UpdateFlags.All,
                                             value,
                                             PenDescription.UpdateFlags.All);
                    }
                    else
                    {
                        // With nothing selected, the pen is applied to the whole table through
                        // SetTableLineFormat with every pen attribute marked.
                        SetTableLineFormat(value, PenDescription.UpdateFlags.All);
                    }
                }
                catch
                {
                    _owner.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _owner.CommitTransaction();
                }
            }
        }

        /// <summary>
        /// Gets or sets the font description associated with the table text. 
        /// </summary> 
        public FontDescription Font
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

                Transaction t = _owner.StartAndGetTransaction(null);

                try
                {
                    _owner.ReadLock(t);

                    // The font comes from the whole-table cell format, like the Brush getter.
                    return GetTableCellFormat().font;
                }
                catch
                {
                    _owner.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _owner.CommitTransaction();
                }
            }
            set
            {
                if (_disposed)
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

                Transaction t = _owner.StartAndGetTransaction("TA_ChangeElementFont");

                try
                {
                    _owner.WriteLock(t);

                    bool done = false;
                    int key = GetMainKey();
                    TableElement[] elements = GetTables(key);
                    for (int i = 0; i < elements.Length; i++)
                    {
                        if (elements[i]._selectedCells != null && elements[i]._selectedCells.Count > 0)
                        {
                            done = true;
                            break;
                        }
                    }
                    // Only the font slot of this format is marked for update. The default brush
                    // and MiddleCenter alignment are not applied.
                    CellFormat f = new CellFormat(value, BrushDescription.CreateDefault(), ContentAlignment.MiddleCenter);
                    if (done)
                    {
                        // The pen arguments are defaults flagged None, so lines stay as they are.
                        FormatSelected(f, CellFormat.UpdateFlags.Font,
                                             FontDescription.UpdateFlags.All,
                                             BrushDescription.UpdateFlags.None,
                                             PenDescription.CreateDefault(),
                                             PenDescription.UpdateFlags.None,
                                             PenDescription.CreateDefault(),
                                             PenDescription.UpdateFlags.None);
                    }
                    else
                    {
                        // With no selection anywhere, the font is applied to every part through
                        // the whole-table path.
                        SetTableCellFormat(f, CellFormat.UpdateFlags.Font,
                                              FontDescription.UpdateFlags.All,
                                              BrushDescription.UpdateFlags.None);
                    }
                }
                catch
                {
                    _owner.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _owner.CommitTransaction();
                }
            }
        }

        /// <summary>
        /// Gets or sets the alignment of the text inside the cells. 
        /// </summary> 
        public ContentAlignment Alignment
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

                Transaction t = _owner.StartAndGetTransaction(null);

                try
                {
                    _owner.ReadLock(t);

                    // The alignment comes from the whole-table cell format, not from any single
                    // row or column.
                    return GetTableCellFormat().alignment;
                }
                catch
                {
                    _owner.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _owner.CommitTransaction();
                }
            }
            set
            {
                if (_disposed)
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

                Transaction t = _owner.StartAndGetTransaction("TA_ChangeTextAlignment");

                try
                {
                    _owner.WriteLock(t);

                    // Alone among these setters, Alignment saves a memento of this element on the
                    // transaction before it formats anything.
                    t.SaveObjectMemento(this);
                    bool done = false;
                    int key = GetMainKey();
                    TableElement[] elements = GetTables(key);
                    for (int i = 0; i < elements.Length; i++)
                    {
                        if (elements[i]._selectedCells != null && elements[i]._selectedCells.Count > 0)
                        {
                            done = true;
                            break;
                        }
                    }
                    // value fills the alignment slot; the default font and brush are not applied,
                    // because only the Alignment flag is set.
                    CellFormat f = new CellFormat(FontDescription.CreateDefault(), BrushDescription.CreateDefault(), value);
                    if (done)
                    {
                        // Selected cells take the alignment, and the pen flags are None, so lines
                        // stay as they are.
                        FormatSelected(f, CellFormat.UpdateFlags.Alignment,
                                             FontDescription.UpdateFlags.None,
                                             BrushDescription.UpdateFlags.None,
                                             PenDescription.CreateDefault(),
                                             PenDescription.UpdateFlags.None,
                                             PenDescription.CreateDefault(),
                                             PenDescription.UpdateFlags.None);
                    }
                    else
                    {
                        // With nothing selected, the alignment is applied to the whole-table
                        // format of every part.
                        SetTableCellFormat(f, CellFormat.UpdateFlags.Alignment,
                                              FontDescription.UpdateFlags.None,
                                              BrushDescription.UpdateFlags.None);
                    }
                }
                catch
                {
                    _owner.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _owner.CommitTransaction();
                }
            }
        }

        /// <summary>
        /// Sets the cell format information for the whole table excluding the header.
        /// </summary>
        /// <param name="cellFormat">The cell format information
        /// for the table.</param>
        /// <param name="cellUpdateFlags">Contains flags describing which parameters of 
        /// <see cref="SymeLor.GeoMarketing.Shared.CellFormat"/> should be considered when 
        /// finding whether a cell's format needs to be changed.</param>
        /// <param name="fontFlags">Contains flags describing which parameters of <see cref="SymeLor.GeoMarketing.Shared.FontDescription"/>
        /// should be considered when finding whether a cell's font needs to be changed.</param>
        /// <param name="brushFlags">Contains flags describing which parameters of <see cref="SymeLor.GeoMarketing.Shared.BrushDescription"/>
        /// should be considered when finding whether a cell's brush needs to be changed.</param>
        public void SetTableCellFormat(CellFormat cellFormat, CellFormat.UpdateFlags cellUpdateFlags, FontDescription.UpdateFlags fontFlags, BrushDescription.UpdateFlags brushFlags)
        {
            if (_disposed)
                throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
            Transaction t = _owner.StartAndGetTransaction("TA_ChangeCellFormat");

            try
            {
                _owner.WriteLock(t);

                // The false event fires before any part is changed, and the true event only after
                // all parts succeed.
                EventHub.FireEvent(t, this, EventHub.EventType.TableFormatChanged, false);
                int key = GetMainKey();
                TableElement[] elements = GetTables(key);
                // Every part gets the same format and flags, so the table looks the same across
                // pages.
                foreach (TableElement e in elements)
                    e.SetLocalTableCellFormat_Impl(cellFormat, cellUpdateFlags, fontFlags, brushFlags, t);

                EventHub.FireEvent(t, this, EventHub.EventType.TableFormatChanged, true);
            }
            catch
            {
                _owner.RollbackTransaction();
                throw;
            }
            finally
            {
                _owner.CommitTransaction();
            }
        }

        /// <summary>
        /// Retrieves the whole table cell format information.
        /// </summary>
        /// <returns>Returns the table cell format information.</returns>
        public CellFormat GetTableCellFormat()
        {
            if (_disposed)
                throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

            Transaction t = _owner.StartAndGetTransaction(null);

            try
            {
                _owner.ReadLock(t);
                // This reads this element's own _tableCellFormat through GetCellFormat_Impl, not
                // the first part's. It returns a clone rather than the stored instance.
                return GetCellFormat_Impl(_tableCellFormat).Clone();
            }
            catch
            {
                _owner.RollbackTransaction();
                throw;
            }
            finally
            {
                _owner.CommitTransaction();
            }
        }

        /// <summary>
        /// Retrieves the line format information for horizontal lines.
        /// </summary>
        /// <returns>Returns the horizontal table line format information.</returns>
        public PenDescription GetHorizontalTableLineFormat()
        {
            if (_disposed)
                throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

            Transaction t = _owner.StartAndGetTransaction(null);

            try
            {
                _owner.ReadLock(t);
                // This reads this element's own horizontal pen and returns a clone, so the caller
                // does not hold the stored object.
                return GetLineFormat_Impl(_horizontalTableLineFormat).Clone();
            }
            catch
            {
                _owner.RollbackTransaction();
                throw;
            }
            finally
            {
                _owner.CommitTransaction();
            }
        }

        /// <summary>
        /// Retrieves the line format information for vertical lines.
        /// </summary>
        /// <returns>Returns the vertical table line format information.</returns>
        public PenDescription GetVerticalTableLineFormat()
        {
            if (_disposed)
                throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

            Transaction t = _owner.StartAndGetTransaction(null);

            try
            {
                _owner.ReadLock(t);
                // This reads this element's own vertical pen and returns a clone, in the same way
                // as the horizontal getter.
                return GetLineFormat_Impl(_verticalTableLineFormat).Clone();
            }
            catch
            {
                _owner.RollbackTransaction();
                throw;
            }
            finally
            {
                _owner.CommitTransaction();
            }
        }


        /// <summary>
        /// Gets the column widths which are in ratio to the width of the whole table.
        /// </summary>
        /// <returns>Returns the column widths array - the size of the array is equal to 
        /// the number of columns in the table.</returns>
        /// <remarks>The first row of the array corresponds to the first column of the
        /// of the table and and so on.</remarks>
        public float[] RelativeColumnWidths
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

                Transaction t = _owner.StartAndGetTransaction(null);

                try
                {
                    _owner.ReadLock(t);
                    // Cloning a float array creates a new array, so changes made by the caller do
                    // not reach _columnWidths.
                    return (float[])_columnWidths.Clone();
                }
                catch
                {
                    _owner.RollbackTransaction();
                    throw;
                }
                finally
                {
                    _owner.CommitTransaction();
                }
            }
        }

        /// <summary>
        /// Sets the column widths which are in ratio to the width of the whole table.
        /// </summary>
        /// <param name="widths">Specifies the column widths array - the size of the array should be equal to 
        /// the number of columns in the table.The sum of the members of the array should be greater than zero.</param>
        /// <remarks>The first row of the array corresponds to the first column of the
        /// of the table and and so on.</remarks>
        public void SetColumnWidths(float[] widths)
        {
            if (_disposed)
                throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName); 

            Transaction t = _owner.StartAndGetTransaction("TA_SetRelativeTableColumnWidths");

            try
            {
                _owner.WriteLock(t);
                // The number of widths must equal the current column count. This method cannot add
                // or remove columns.
                if (widths == null || widths.Length != _columnWidths.Length)
                    throw new ArgumentException("Err_InvalidColumnWidths");
                for (int i = 0; i < widths.Length; i++)
                {
                    // Only negative entries are rejected. Zero widths pass this check.
                    if (widths[i] < 0f)
                        throw new ArgumentException("Err_InvalidColumnWidths");
                }

                int key = GetMainKey();
                // Both checks happen before the first event, so bad input throws without any
                // notification.
                EventHub.FireEvent(t, this, EventHub.EventType.TableFormatChanged, false);
                TableElement[] elements = GetTables(key);

                // The same width array goes to every part, keeping the columns aligned from page
                // to page.
                foreach (TableElement e in elements)
                    e.SetLocalColumnWidths_Impl(t, widths);

                EventHub.FireEvent(t, this, EventHub.EventType.TableFormatChanged, true);
            }
            catch
            {
                _owner.RollbackTransaction();
                throw;
            }
            finally
            {
                _owner.CommitTransaction();
            }
        }

        /// <summary>
        /// Retrieves the cell format information for a specified table column.
        /// </summary>
        /// <param name="columnNumber">The index of the table column. This parameter is zero based.</param>
        /// <returns>Returns the cell format information for the column.</returns>
        public CellFormat GetColumnCellFormat(int columnNumber)
        {
            if (_disposed)
                throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

            Transaction t = _owner.StartAndGetTransaction(null);

            try
            {
                _owner.ReadLock(t);
                if (columnNumber < 0 || columnNumber >= _columnWidths.Length)
                    throw new ArgumentOutOfRangeException("Err_InvalidColumnIndex");

                // This uses this element's own column format if one is stored. Otherwise it falls
                // back to the whole-table format, so a column without its own format reports the
                // table's.
                if (ContainsColumnCellFormat_Impl(columnNumber))
                    return GetCellFormat_Impl(_columnCellFormats[columnNumber]).Clone();
                return GetTableCellFormat();
            }
            catch
            {
                _owner.RollbackTransaction();
                throw;
            }
            finally
            {
                _owner.CommitTransaction();
            }
        }

        /// <summary>
        /// Retrieves the cell format information for a specified table row.
        /// </summary>
        /// <param name="rowNumber">The index of the table row. This parameter is zero based.</param>
        /// <returns>Returns the cell format information for the row.</returns>
        public CellFormat GetRowCellFormat(int rowNumber)
        {
            if (_disposed)
                throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);


            Transaction t = _owner.StartAndGetTransaction(null);

            try
            {
                _owner.ReadLock(t);
                int key = GetMainKey();

                // Unlike the setters, this read path fires no events. It still locates the first
                // part before validating rowNumber.
                TableElement e = (TableElement)_page.Section.FindElement(key);
                if (rowNumber < 0)
                    throw new ArgumentOutOfRangeException("Err_InvalidRowIndex");
                if (e.RowNumber_Impl > rowNumber)
                {
                    // A row without its own format reports the first part's whole-table format.
                    if (e.ContainsRowCellFormat_Impl(rowNumber))
                    {
                        return e.GetLocalRowCellFormat_Impl(rowNumber).Clone();
                    }
                    else
                    {
                        return e.GetTableCellFormat();
                    }
                }
                else
                {
                    // The same offset logic as SetRowCellFormat finds the part and local row, so a
                    // read and a write of one index reach the same cell.
                    rowNumber -= e.RowNumber_Impl;
                    if (_page.Section.GetPartKeys_Impl(key) != null)
                    {
                        IList<IPage> pages = _page.Section.GetPages();
                        int index = 0;
                        foreach (IPage page in pages)
                        {
                            if (page.Key == e.Page.Key)
                                break;
                            index++;
                        }
                        index++;
                        int[] partKeys = _page.Section.GetPartKeys_Impl(key);
                        for (int i = 0; i < partKeys.Length; i++)
                        {
                            TableElement te = (TableElement)((Page)pages[index + i]).FindElement(partKeys[i]);
                            // Example: first part 10 rows with a repeated title, part 0 has 6. Row
                            // 12 becomes 2, and 5 > 2, so local row 3 of part 0 is read.
                            if ((_isTitleRepeating && te.RowNumber_Impl - 1 > rowNumber) || (!_isTitleRepeating && te.RowNumber_Impl > rowNumber))
                            {
                                if (_isTitleRepeating)
                                {
                                    // Local row index + 1 skips the title copy at row 0 of the
                                    // part.
                                    if (te.ContainsRowCellFormat_Impl(rowNumber + 1))
                                    {
                                        return te.GetLocalRowCellFormat_Impl(rowNumber + 1).Clone();
                                    }
                                    else
                                    {
                                        // With no row format stored, the part's own whole-table
                                        // format is returned.
                                        return te.GetTableCellFormat();
                                    }

                                }
                                else
                                {
                                    if (te.ContainsRowCellFormat_Impl(rowNumber))
                                    {
                                        return te.GetLocalRowCellFormat_Impl(rowNumber).Clone();
                                    }
                                    else
                                    {
                                        return te.GetTableCellFormat();
                                    }
                                }
                            }
                            if (_isTitleRepeating)
                            {
                                rowNumber = rowNumber - te.RowNumber_Impl + 1;
                            }
                            else
                            {
                                rowNumber -= te.RowNumber_Impl;
                            }
                        }
                    }
                }
                // This is reached when the row lies beyond every part, or past the first part when
                // there are no part keys. The exception is rethrown after rollback.
                throw new ArgumentOutOfRangeException("Err_InvalidRowIndex");
            }
            catch
            {
                _owner.RollbackTransaction();
                throw;
            }
            finally
            {
                _owner.CommitTransaction();
            }
        }
    }
}
