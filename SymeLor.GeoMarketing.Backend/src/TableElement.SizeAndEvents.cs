/*
 * Serves a table that is laid out as a chain of subtables across pages, fetched with
 * GetTables(GetMainKey()); the first is the main element and, when titles repeat, each later
 * subtable starts with a copy of the title row that is not counted as data. Most public members
 * follow one pattern: a disposed check, a transaction from _owner, a read or write lock, rollback
 * and rethrow on error, and CommitTransaction in finally. Row-based queries map a table-wide row
 * index onto a subtable and local row by subtracting each subtable's row count, less one for a
 * repeated title. Setters fire a pre-event, change every subtable, then fire a post-event;
 * HandleMyEvents answers format and content pre-events by flagging the chain dirty and asking for
 * repaints, and Update lays the section out again.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using SymeLor.GeoMarketing.Backend;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;
using System.Drawing;

namespace SymeLor.GeoMarketing.Backend
{
    ///<summary>Instances of this class represent insertable tables.</summary>
    public partial class TableElement : FilledLayoutElement, ITableElement
    {
#region TableElement interface support
        /// <inheritdoc />
        public CellFormat GetTableAreaFormat(TableArea area, out PenDescription[] pens, out bool[] pensValid, out CellFormat.UpdateFlags cellValid)
        {
            // Each public member begins with this check; the exception carries the full name of
            // the declaring type, read through reflection on the running method.
            if (_disposed)
            {
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
            }
            // Read-only members pass null as the transaction name, while modifying members pass an
            // identifier such as "TA_UpdateTable".
            Transaction ta = _owner.StartAndGetTransaction(null);
            // On any exception the catch rolls back and rethrows, and the finally then still calls
            // CommitTransaction, so the commit runs on both the success path and the failure path.
            try
            {
                _owner.ReadLock(ta);

                // The area must be ordered, with the first index at most the second in both
                // directions; rows 4..2 or columns 3..1 are rejected before any subtable is
                // touched.
                if (area.RowIndex1 > area.RowIndex2 || area.ColumnIndex1 > area.ColumnIndex2)
                {
                    throw new ArgumentOutOfRangeException("Err_InvalidTableArea");
                }
                // Row indices are table-wide and are checked against GetRowCount(), columns
                // against ColumnCount; with 10 rows and 3 columns, RowIndex2 may be at most 9 and
                // ColumnIndex2 at most 2.
                if (area.RowIndex1 < 0 || area.RowIndex2 >= GetRowCount() || area.ColumnIndex1 < 0 || area.ColumnIndex2 >= ColumnCount)
                {
                    throw new ArgumentOutOfRangeException("Err_InvalidTableArea");
                }

                Section section = _page.Section;
                int mainKey = GetMainKey();
                CellFormat fmt = null;
                int fmtNr = -1;
                // All flag bits start set; cellValid is handed by reference to CompareFormats for
                // every visited cell, so whatever bits remain describe the whole area.
                cellValid = (CellFormat.UpdateFlags)~0;
                // Six border slots: pens starts invisible, the local penValid starts false because
                // no pen has been seen yet, and the caller's pensValid starts true. The lineFmtNrs
                // entries start at -1.
                pens = new PenDescription[6];
                bool[] penValid = new bool[6];
                int[] lineFmtNrs = new int[6];
                pensValid = new bool[6];
                for (int i = 0; i < pensValid.Length; ++i)
                {
                    pens[i] = PenDescription.CreateInvisible();
                    penValid[i] = false;
                    pensValid[i] = true;
                    lineFmtNrs[i] = -1; // not used
                }
                // An area one row high has no slot 0 to report, and an area one column wide has no
                // slot 1, so those slots are marked invalid for the caller up front.
                if (area.RowIndex1 == area.RowIndex2)
                {
                    pensValid[0] = false;
                }
                if (area.ColumnIndex1 == area.ColumnIndex2)
                {
                    pensValid[1] = false;
                }

                // startRow counts table-wide rows across the chain, so it can be tested against
                // the area's row range while i walks the local rows of one subtable.
                TableElement[] tables = GetTables(mainKey);
                int startRow = 0;
                for (int k = 0; k < tables.Length; ++k)
                {
                    // In the main subtable every local row is a data row, so local row i and
                    // table-wide row startRow stay equal throughout.
                    if (k == 0)
                    {
                        for (int i = 0; i < tables[0].RowNumber_Impl; ++i)
                        {
                            if (startRow >= area.RowIndex1 && startRow <= area.RowIndex2)
                            {
                                for (int j = area.ColumnIndex1; j <= area.ColumnIndex2; ++j)
                                {
                                    tables[0].CompareFormats(startRow, i, j, area, ref fmt, ref fmtNr, ref cellValid, pens, lineFmtNrs, pensValid, penValid);
                                }
                            }
                            ++startRow;
                        }
                    }
                    else
                    {
                        // for all subsequent tables the format numbers may be cached
                        // (not that the first table is repeated but these formats are definitely the same as for the main element)
                        if (fmt != null)
                        {
                            // Format numbers are looked up per subtable, so once a format has been
                            // found, fmtNr and the line format numbers of the pens that are valid
                            // and have Parts are resolved again in subtable k before its cells are
                            // compared.
                            fmtNr = tables[k].FindCellFormatNumber_Impl(fmt);
                            for (int i = 0; i < pens.Length; ++i)
                            {
                                if (penValid[i])
                                {
                                    PenDescription dummy = pens[i];
                                    if (pens[i].Parts != null)
                                    {
                                        lineFmtNrs[i] = tables[k].FindLineFormatNumber_Impl(pens[i]);
                                    }
                                }
                            }
                        }
                        // Rows of subtable k are visited in order; only rows whose table-wide
                        // index falls inside the area are compared, column by column.
                        for (int i = 0; i < tables[k].RowNumber_Impl; ++i)
                        {
                            // With repeating titles, local row 0 of a later subtable is the
                            // repeated title; it is skipped without advancing startRow. With a
                            // 5-row main table and a 4-row second subtable, table-wide rows 5, 6
                            // and 7 map to local rows 1, 2 and 3.
                            if (i > 0 || !_isTitleRepeating)
                            {
                                if (startRow >= area.RowIndex1 && startRow <= area.RowIndex2)
                                {
                                    for (int j = area.ColumnIndex1; j <= area.ColumnIndex2; ++j)
                                    {
                                        tables[k].CompareFormats(startRow, i, j, area, ref fmt, ref fmtNr, ref cellValid, pens, lineFmtNrs, pensValid, penValid);
                                    }
                                }
                                ++startRow;
                            }
                        }
                    }
                }

                // The result is whatever CompareFormats left in fmt; it is null only if no call
                // ever set it.
                return fmt;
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

        /// <inheritdoc />
        public string GetTableAreaString(TableArea area)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
            }
            Transaction ta = _owner.StartAndGetTransaction(null);
            try
            {
                _owner.ReadLock(ta);

                if (area.RowIndex1 > area.RowIndex2 || area.ColumnIndex1 > area.ColumnIndex2)
                {
                    throw new ArgumentOutOfRangeException("Err_InvalidTableArea");
                }
                if (area.RowIndex1 < 0 || area.RowIndex2 >= GetRowCount() || area.ColumnIndex1 < 0 || area.ColumnIndex2 >= ColumnCount)
                {
                    throw new ArgumentOutOfRangeException("Err_InvalidTableArea");
                }

                Section section = _page.Section;
                int mainKey = GetMainKey();
                TableElement[] tables = GetTables(mainKey);
                StringBuilder s = new StringBuilder();

                // rowIdx1 and rowIdx2 are moved into the local coordinates of each following
                // subtable once the previous subtable's rows have been consumed.
                int rowIdx1 = area.RowIndex1;
                int rowIdx2 = area.RowIndex2;
                for (int i = 0; i < tables.Length; ++i)
                {
                    if (i == 0)
                    {
                        // Appends the part of the area that lies in the main subtable, with a row
                        // count of min(rowIdx2, last row) - rowIdx1 + 1. With 5 main rows and area
                        // rows 3..7, rows 3..4 are appended (count 2); afterwards rowIdx1 becomes
                        // max(0, 3-5) = 0 and rowIdx2 becomes 7-5 = 2.
                        if (tables[0].RowNumber_Impl - 1 >= rowIdx1)
                        {
                            s.Append(tables[0].GetAreaString_Impl(rowIdx1, area.ColumnIndex1, Math.Min(rowIdx2, tables[0].RowNumber_Impl - 1) - rowIdx1 + 1, area.ColumnIndex2 - area.ColumnIndex1 + 1));
                        }
                        rowIdx1 = Math.Max(0, rowIdx1 - tables[0].RowNumber_Impl);
                        rowIdx2 -= tables[0].RowNumber_Impl;
                        // A negative rowIdx2 means the area ended inside the subtable just
                        // handled, so the text gathered so far is complete.
                        if (rowIdx2 < 0) // completely on page?
                        {
                            return s.ToString();
                        }
                    }
                    else
                    {
                        // With a repeated title, local data row r sits at subtable row r+1 and the
                        // subtable holds RowNumber_Impl - 1 data rows. Continuing the example with
                        // a 4-row second subtable: 3 > 0, so 3 rows from local row 1 are appended,
                        // and rowIdx2 becomes 2-4+1 = -1, which returns.
                        if (_isTitleRepeating)
                        {
                            if (tables[i].RowNumber_Impl - 1 > rowIdx1)
                            {
                                s.Append(tables[i].GetAreaString_Impl(rowIdx1 + 1, area.ColumnIndex1, Math.Min(rowIdx2, tables[i].RowNumber_Impl - 2) - rowIdx1 + 1, area.ColumnIndex2 - area.ColumnIndex1 + 1));
                            }
                            // The shift is the data-row count RowNumber_Impl - 1, not the full row
                            // count, because the title row holds no table-wide row of its own.
                            rowIdx1 = Math.Max(0, rowIdx1 - tables[i].RowNumber_Impl + 1);
                            rowIdx2 = rowIdx2 - tables[i].RowNumber_Impl + 1;
                            if (rowIdx2 < 0) // completely on page?
                            {
                                return s.ToString();
                            }
                        }
                        else
                        {
                            // Without a repeated title a later subtable is handled just like the
                            // main one, with local rows equal to the shifted table-wide rows.
                            if (tables[i].RowNumber_Impl - 1 >= rowIdx1)
                            {
                                s.Append(tables[i].GetAreaString_Impl(rowIdx1, area.ColumnIndex1, Math.Min(rowIdx2, tables[i].RowNumber_Impl - 1) - rowIdx1 + 1, area.ColumnIndex2 - area.ColumnIndex1 + 1));
                            }
                            rowIdx1 = Math.Max(0, rowIdx1 - tables[i].RowNumber_Impl);
                            rowIdx2 -= tables[i].RowNumber_Impl;
                            if (rowIdx2 < 0) // completely on page?
                            {
                                return s.ToString();
                            }
                        }
                    }
                }

                // Reached when the chain ends before rowIdx2 turned negative; the text holds every
                // subtable part that was found.
                return s.ToString();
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

        /// <inheritdoc />
        public int[] ColumnIDs
        {
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
                }
                Transaction ta = _owner.StartAndGetTransaction(null);
                try
                {
                    _owner.ReadLock(ta);
                    // The weird check here allows Layers in subprojects being temporarily
                    // opened to show up appropriately as long as their parent project is
                    // being kept open.
                    if (_layer == null || _layer.Disposed || _layerColumnIDs == null)
                    {
                        // Returns null, not an empty array, when there is no layer, the layer is
                        // disposed, or no column ids are stored.
                        return null;
                    }

                    // For a transposed table, the ids of all subtables in the chain are joined in
                    // chain order rather than only this element's own ids being returned.
                    if (_isTransposed)
                    {
                        // Update _layerColumnIDs at render time for the transpose use case
                        int mainKey = GetMainKey();
                        TableElement[] tables = GetTables(mainKey);
                        List<int> columnIDs = new List<int>();

                        for (int j = 0; j < tables.Length; j++)
                        {
                            TableElement el = tables[j];
                            // With repeating titles, entry 0 of every subtable after the first is
                            // skipped, the same offset of one that the row-mapping methods apply
                            // to the repeated title row.
                            int startRow = !_isTitleRepeating || j == 0 ? 0 : 1;
                            for (int i = startRow; i < el._layerColumnIDs.Length; i++)
                            {
                                columnIDs.Add(el._layerColumnIDs[i]);
                            }
                        }

                        return columnIDs.ToArray();
                    }
                    else
                    {
                        // The non-transposed case returns a copy of the int array, so changes by
                        // the caller do not reach _layerColumnIDs.
                        return (int[])_layerColumnIDs.Clone();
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
        /// <inheritdoc />
        public void Update()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
            }
            // A clean table returns at once without opening a transaction.
            if (!_tableDirty)
            {
                return; // nothing to do
            }
            Transaction ta = _owner.StartAndGetTransaction("TA_UpdateTable");
            try
            {
                _owner.WriteLock(ta);

                // The dirty tables are collected before ArrangeElementsInSectionOnPages lays the
                // section out again; afterwards every subtable of each of them is queued for
                // redraw with its formatted rectangle.
                TableElement[] dirtyTables = _page.Section.GetDirtyTables();
                _page.Section.ArrangeElementsInSectionOnPages();

                foreach (TableElement dirtyTable in dirtyTables)
                {
                    // The chain is looked up by each dirty table's own Key, so each dirty table
                    // contributes its own chain of subtables.
                    foreach (TableElement table in dirtyTable.GetTables(dirtyTable.Key))
                    {
                        ((Page)table.Page).AddRedrawRectangle(table.FormattedRectangle, true);
                    }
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

        /// <inheritdoc />
        public bool TableDirty
        {
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
                }
                // Read directly, without a transaction or lock.
                return _tableDirty;
            }
        }

        /// <inheritdoc />
        public void SetRectangle(RECTANGLE r)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
            }
            Transaction ta = _owner.StartAndGetTransaction("TA_CHANGE_POSITION");
            try
            {
                _owner.WriteLock(ta);
                // Runs in a write transaction named "TA_CHANGE_POSITION"; SetBoundingRectangle
                // does the actual work.
                SetBoundingRectangle(r);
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
        /// <inheritdoc />
        public float CellPadding
        {
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
                }
                Transaction ta = _owner.StartAndGetTransaction(null);
                try
                {
                    _owner.ReadLock(ta);
                    // Read under a read lock; the padding value comes from CellPadding_Impl.
                    return CellPadding_Impl;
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
                {
                    throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
                }
                Transaction ta = _owner.StartAndGetTransaction("TA_ChangeCellPadding");
                try
                {
                    _owner.WriteLock(ta);
                    // The pre-event (false) goes out before any subtable changes and the
                    // post-event (true) after all of them; HandleMyEvents marks the chain dirty on
                    // the pre-event.
                    EventHub.FireEvent(ta, this, EventHub.EventType.TableFormatChanged, false);
                    int mainKey = GetMainKey();
                    TableElement[] allElements = GetTables(mainKey);

                    // First limit: the width divided by twice the column count plus one. A width
                    // of 1000 with 4 columns gives 1000 / 10 = 100.
                    float maxPadding1 = (float)_rect.AbsWidth / (2 * (_columnWidths.Length + 1));
                    {
                        // Compute maximum padding for cells.
                        Section section = (Section)Section;
                        // position of first line on page and position of line after last line on page
                        int headerMargin = section.HeaderMargin;
                        int footerMargin = section.FooterMargin;
                        // sum answers the question of the vertical extent of the section
                        int vExtent = section.Size.Height - headerMargin - footerMargin;
                        float maxPadding2 = vExtent / 10.0f;
                        
                        // The lower bound of 5 is applied first and the upper limit second, so
                        // when min(maxPadding1, maxPadding2) is below 5 the upper limit wins. With
                        // limits 100 and 257, a request of 150 becomes 100 and a request of 2
                        // becomes 5.
                        if (value < 5)
                        {
                            value = 5;
                        }
                        float maxPadding = Math.Min(maxPadding1, maxPadding2);
                        if (value > maxPadding)
                        {
                            value = maxPadding;
                        }
                    }
                    // The clamped value goes to every subtable, so all pages of the table share
                    // one padding.
                    for (int i = 0; i < allElements.Length; ++i)
                    {
                        allElements[i].SetCellPadding_Impl(value, ta);
                    }
                    EventHub.FireEvent(ta, this, EventHub.EventType.TableFormatChanged, true);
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

        /// <inheritdoc />
        public override ShadowDescription Shadow
        {
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
                }
                Transaction ta = _owner.StartAndGetTransaction(null);
                try
                {
                    _owner.ReadLock(ta);
                    // Returns this element's own _shadow under a read lock.
                    return _shadow;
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
                {
                    throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
                }
                // Setting the property updates every shadow field, because all UpdateFlags bits
                // are set.
                SetShadow(value, (ShadowDescription.UpdateFlags)~0);
            }
        }

        /// <inheritdoc />
        public override void SetShadow(ShadowDescription shadow, ShadowDescription.UpdateFlags flags)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
            }
            Transaction ta = _owner.StartAndGetTransaction("TA_ChangeElementShadow");
            try
            {
                _owner.WriteLock(ta);
                EventHub.FireEvent(ta, this, EventHub.EventType.ShadowChanged, false);
                int mainKey = GetMainKey();
                foreach (TableElement table in GetTables(mainKey))
                {
                    // Each subtable gets the same shadow and flags inside this one transaction,
                    // between the pre-event and the post-event.
                    table.SetLocalShadow_Impl(shadow, flags, ta);
                }
                EventHub.FireEvent(ta, this, EventHub.EventType.ShadowChanged, true);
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
#endregion


        /// <inheritdoc />
        /// <remarks>The parameter \p changeCorner is ignored as the row height does not allow filling height.</remarks>
        public RECTANGLE OptimizeSize(ContentAlignment changeCorner)
        {
            // Only an element whose key is a main key of the section rescales its height; for any
            // other element the current Rectangle is returned as it is. This method runs without a
            // disposed check or transaction.
            if (_page.Section.ContainsMainKey(_key))
            {
                ScaleTableHeight(false);
            }
            return Rectangle;
        }

        /// <inheritdoc />
        public int GetMinimalTableHeight()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
            }
            Transaction ta = _owner.StartAndGetTransaction(null);
            try
            {
                _owner.ReadLock(ta);
                // Heights always come from the main element, whatever subtable this call runs on.
                TableElement table = (TableElement)_page.Section.FindElement(GetMainKey());
                // Current row heights are used when present; otherwise they are computed.
                float[] heights = table.GetCurrentRowHeights_Impl();
                if (heights == null)
                {
                    heights = table.ComputeRowHeights_Impl();
                }
                // The minimum is 1 plus the truncated sum of twice the padding and at most the
                // first two row heights. With padding 5 and heights 20 and 15 the result is 1 +
                // (int)(10 + 35) = 46; with no rows it is 1 + 10 = 11.
                if (heights.Length == 0)
                {
                    return 1 + (int)(2 * table.CellPadding_Impl);
                }
                else if (heights.Length == 1)
                {
                    return 1 + (int)(2 * table.CellPadding_Impl + heights[0]);
                }
                else
                {
                    return 1 + (int)(2 * table.CellPadding_Impl + heights[0] + heights[1]);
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

        /// <inheritdoc />
        public int GetFirstRowNumber(IPage page)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
            }
            Transaction ta = _owner.StartAndGetTransaction(null);
            try
            {
                _owner.ReadLock(ta);
                TableElement[] tables = GetTables(GetMainKey());
                int current = 0;
                // current gathers the table-wide row index at which each subtable begins.
                for (int i = 0; i < tables.Length; ++i)
                {
                    if (tables[i].PageKey.Equals(page.Key))
                    {
                        // A subtable with RepeatsTitle reports 0, the title row, as its first row,
                        // not the table-wide index held in current.
                        if (tables[i].RepeatsTitle)
                        {
                            return 0;
                        }
                        else
                        {
                            return current;
                        }
                    }
                    else
                    {
                        // Later subtables with a repeated title add one row fewer, since their row
                        // 0 is not a new table-wide row. With 5 main rows and a 4-row second
                        // subtable, a third subtable starts at 5 + 3 = 8.
                        if (i > 0 && tables[i].RepeatsTitle)
                        {
                            current += tables[i].RowNumber_Impl - 1;
                        }
                        else
                        {
                            current += tables[i].RowNumber_Impl;
                        }
                    }
                }
                // Thrown when no subtable in the chain lies on the given page.
                throw new ArgumentOutOfRangeException("Err_TableNotOnPage");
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

        /// <inheritdoc />
        public int GetLastRowNumber(IPage page)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
            }
            Transaction ta = _owner.StartAndGetTransaction(null);
            try
            {
                _owner.ReadLock(ta);
                TableElement[] tables = GetTables(GetMainKey());
                int current = 0;
                for (int i = 0; i < tables.Length; ++i)
                {
                    if (tables[i].PageKey.Equals(page.Key))
                    {
                        if (tables[i].RepeatsTitle)
                        {
                            // A subtable with a repeated title that holds only its title row
                            // reports 0.
                            if (tables[i].RowNumber_Impl == 1)
                            {
                                return 0;
                            }
                            else
                            {
                                // Otherwise the last data row is current + RowNumber_Impl - 2.
                                // With 5 main rows and a 4-row second subtable the result is 5 + 4
                                // - 2 = 7, covering table-wide rows 5..7.
                                return current + tables[i].RowNumber_Impl - 2;
                            }
                        }
                        else
                        {
                            // Without a repeated title the last row is current + RowNumber_Impl -
                            // 1; for a 5-row main table on its page that gives 4.
                            return current + tables[i].RowNumber_Impl - 1;
                        }
                    }
                    else
                    {
                        if (i > 0 && tables[i].RepeatsTitle)
                        {
                            current += tables[i].RowNumber_Impl - 1;
                        }
                        else
                        {
                            current += tables[i].RowNumber_Impl;
                        }
                    }
                }
                throw new ArgumentOutOfRangeException("Err_TableNotOnPage");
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

        /// <inheritdoc />
        public bool GetNextCell(ref IPage page, ref int row, ref int column, out RECTANGLE textRect)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
            }
            Transaction ta = _owner.StartAndGetTransaction(null);
            try
            {
                // Saved so that every by-reference argument can be restored when no next cell
                // exists.
                int origRow = row;
                int origColumn = column;
                IPage origPage = page;
                _owner.ReadLock(ta);
                TableElement[] tables = GetTables(GetMainKey());
                CellFormat fmt;
                // Not at the last column: move one column right. In row 0 the cell is taken from
                // the subtable on the given page, so a title row keeps its page; if no subtable
                // there matches, the general mapping below is used.
                if (column < ColumnCount - 1)
                {
                    ++column;
                    if (row == 0) // may need page correction
                    {
                        foreach (TableElement table in tables)
                        {
                            if (table.PageKey == page.Key)
                            {
                                textRect = table.GetTextRectangle(table.GetCellRectangle_Impl(0, column, out fmt));
                                return true;
                            }
                        }
                    }
                }
                else
                {
                    // At the last column, wrap to column 0. In a repeated title row on a later
                    // page, row becomes the table-wide index where that page's subtable starts;
                    // with 5 main rows, the title on page two leads to row 5, the first data row
                    // on that page.
                    column = 0;
                    if (row == 0 && _isTitleRepeating && page.Key != tables[0].PageKey) // repeated table, start again at start
                    {
                        // Find subtable on current page
                        // (setting row number to zero), usually the second subtable
                        int currentRow = 0;
                        foreach (TableElement subtable in tables)
                        {
                            if (subtable.PageKey.Equals(page.Key))
                            {
                                row = currentRow;
                                break;
                            }
                            // The main element adds all of its rows and every other subtable one
                            // fewer, the same counting used by GetFirstRowNumber.
                            if (subtable._isMainElement)
                            {
                                currentRow += subtable.RowNumber_Impl;
                            }
                            else
                            {
                                currentRow += subtable.RowNumber_Impl - 1;
                            }
                        }
                    }
                    else // regular table or beginning
                    {
                        // Every other case moves to column 0 of the next table-wide row.
                        ++row;
                    }
                }

                // next is turned into a local row by walking the chain. Later subtables with a
                // repeated title hold RowNumber_Impl - 1 data rows starting at local row 1; the
                // main element and subtables without a repeated title use next directly.
                int next = row;
                foreach (TableElement table in tables)
                {
                    if (_isTitleRepeating && !table._isMainElement)
                    {
                        // With 5 main rows and a 4-row second subtable, table-wide row 7 leaves
                        // next = 2 after the main element; 3 > 2, so local row 3 of the second
                        // subtable is returned.
                        if (table.RowNumber_Impl - 1 > next) // just as many remaining rows as there are rows on the page
                        {
                            page = table.Page;
                            textRect = table.GetTextRectangle(table.GetCellRectangle_Impl(next + 1, column, out fmt));
                            return true;
                        }
                        else
                        {
                            next = next - table.RowNumber_Impl + 1;
                        }
                    }
                    else if (table.RowNumber_Impl > next)
                    {
                        page = table.Page;
                        textRect = table.GetTextRectangle(table.GetCellRectangle_Impl(next, column, out fmt));
                        return true;
                    }
                    else
                    {
                        next -= table.RowNumber_Impl;
                    }
                }
                // Past the last row of the last subtable: the arguments are restored, an empty
                // rectangle is returned and the result is false.
                row = origRow;
                column = origColumn;
                page = origPage;
                textRect = new RECTANGLE();
                return false;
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

        /// <inheritdoc />
        public bool GetPreviousCell(ref IPage page, ref int row, ref int column, out RECTANGLE textRect)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
            }
            Transaction ta = _owner.StartAndGetTransaction(null);
            try
            {
                _owner.ReadLock(ta);
                int origRow = row;
                int origColumn = column;
                IPage origPage = page;
                TableElement[] tables = GetTables(GetMainKey());
                CellFormat fmt;
                // Mirrors GetNextCell: move one column left, and in row 0 keep the title cell on
                // the current page.
                if (column > 0)
                {
                    --column;
                    if (row == 0) // may need page correction
                    {
                        foreach (TableElement table in tables)
                        {
                            if (table.PageKey == page.Key)
                            {
                                textRect = table.GetTextRectangle(table.GetCellRectangle_Impl(0, column, out fmt));
                                return true;
                            }
                        }
                    }
                }
                else
                {
                    // At column 0, wrap to the last column. From a repeated title on a later page,
                    // row becomes the last row of the previous pages; with 5 main rows the title
                    // on page two leads to row 5 - 1 = 4, the last row of the main table.
                    column = ColumnCount - 1;
                    if (row == 0 && _isTitleRepeating && page.Key != tables[0].PageKey) // repeated table, start again at start
                    {
                        // Find subtable on current page
                        // (setting row number to invalid to indicate we are going backwards in nonexisting rows above the header)
                        // usually the second subtable
                        int currentRow = 0;
                        foreach (TableElement subtable in tables)
                        {
                            if (subtable.PageKey.Equals(page.Key))
                            {
                                row = currentRow - 1; // indicates end of rows
                                break;
                            }
                            if (subtable._isMainElement)
                            {
                                currentRow += subtable.RowNumber_Impl;
                            }
                            else
                            {
                                currentRow += subtable.RowNumber_Impl - 1;
                            }
                        }
                    }
                    else // regular table or beginning
                    {
                        // Every other case moves to the last column of the previous table-wide
                        // row.
                        --row;
                    }
                }

                // A negative row means the move went before the first row, for example from row 0,
                // column 0 on the first page; the arguments are restored and false is returned.
                if (row < 0)
                {
                    row = origRow;
                    column = origColumn;
                    page = origPage;
                    textRect = new RECTANGLE();
                    return false;
                }

                // Maps the table-wide row onto a subtable and local row with the same rules as
                // GetNextCell.
                int last = row;
                foreach (TableElement table in tables)
                {
                    if (_isTitleRepeating && !table._isMainElement)
                    {
                        if (table.RowNumber_Impl - 1 > last) // more rows in subsequent tables
                        {
                            page = table.Page;
                            textRect = table.GetTextRectangle(table.GetCellRectangle_Impl(last + 1, column, out fmt));
                            return true;
                        }
                        else // not in this table
                        {
                            last = last - table.RowNumber_Impl + 1;
                        }
                    }
                    else if (table.RowNumber_Impl > last) // subtable or main table
                    {
                        page = table.Page;
                        textRect = table.GetTextRectangle(table.GetCellRectangle_Impl(last, column, out fmt));
                        return true;
                    }
                    else
                    {
                        last -= table.RowNumber_Impl;
                    }
                }
                row = origRow;
                column = origColumn;
                page = origPage;
                textRect = new RECTANGLE();
                return false;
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

#region Internally implemented functions of ILayoutElement
        //-------Internally implemened functions of ILayoutElement-------------//
        public override void GetUndoReferenceCountChanges(IMemento memento, Dictionary<string, int> changes)
        {
            // Only the main element holds the layer reference for the chain, so only it reports
            // reference changes.
            if (!_isMainElement)
            {
                return;
            }
            Memento myMemento = (Memento)memento;

            string newLayerKey = null;
            if (_layer != null)
            {
                newLayerKey = _layer.Key;
            }

            // Counts only change when the undo state points at a different layer. Undo gives the
            // old base layer the references of the open instances back and takes them from the
            // current one.
            if (myMemento.LayerKey != newLayerKey) // reference counting matters
            {
                if (myMemento.LayerKey != null) // old reference comes back on undo
                {
                    // An old layer key that no longer resolves to a Layer in the project is
                    // skipped.
                    Layer oldLayer = _owner.Project[myMemento.LayerKey] as Layer;
                    if (oldLayer != null)
                    {
                        Transaction.AddReferences(changes, oldLayer.BaseLayer.Key, _owner.OpenInstances);
                    }
                }
                if (newLayerKey != null) // current reference goes on undo
                {
                    // The current base layer loses as many references as there are open instances,
                    // the same count the old base layer gains.
                    Transaction.AddReferences(changes, _layer.BaseLayer.Key, -_owner.OpenInstances);
                }
            }
        }

        public override void GetUndoReferenceCountChanges(Dictionary<string, int> changes, int count)
        {
            // As in the memento overload, only the main element contributes.
            if (!_isMainElement)
            {
                return;
            }
            if (_layer != null)
            {
                // The given count is added to the references of the current layer's base layer;
                // nothing is added without a layer.
                Transaction.AddReferences(changes, _layer.BaseLayer.Key, count);
            }
        }

        /// <inheritdoc />
        /// <remarks>\see <a href="..\ManagedBackend\TableElement.cs.html#GetFutureColumnInfo">Managed Code Implementation</a>.</remarks>
        public int[] GetFutureColumnInfo(TableDataSourceMode tableDataSourceMode, bool showTitles, ILayer iLayer, IMapLayer iMapLayer, int[] columnIDs, int[] objectKeys, string formula)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
            }
            // This runs without a transaction on this element's owner; only the transposed branch
            // opens a transaction, on the layer passed in.
            switch (tableDataSourceMode)
            {
                case TableDataSourceMode.ObjectListDescriptions:
                    // Only return the columns that would be converted to objects in a cartogram object table
                    if (_textMatrix == null || _textMatrix.Count == 0 || _textMatrix[0] == null)
                    {
                        // Without text matrix rows the result is empty; otherwise it is an array
                        // of zeros as long as the first matrix row.
                        return new int[0];
                    }
                    else
                    {
                        return new int[_textMatrix[0].Length];
                    }
                case TableDataSourceMode.Collection:
                    // Just a collection of charts will be used. The actual number of charts in a collection is
                    // 2, which is single criteria collection. There can only be up to 2 charts in a collection.
                    return new int[2];
                default:
                    // Any other scenario would result in the same number of output columns.
                    if (!_isTransposed)
                    {
                        // Regular table: just copy existing ColumnID array
                        return (int[])columnIDs.Clone();
                    }
                    else
                    {
                        // Transposed table: for each object build up one column id and
                        // then possibly add column 1 if this is desired

                        // Need to handle "ExternalLayer" here.
                        // This layer is never open in the transaction to make sure the result is properly filtered

                        if (iLayer != null && !((IProjectMember)iLayer).Disposed)
                        {
                            // A transposed table needs a live layer; otherwise the else branch
                            // throws.
                            Layer layer = (Layer)iLayer;
                            // Make sure the object keys are loaded and open in the transaction
                            layer.OpenOnce();

                            List<int> result = new List<int>();
                            if (showTitles)
                            {
                                // A leading -1 entry is added when titles are shown, before any
                                // object key.
                                result.Add(-1);
                            }

                            Transaction ta = layer.StartAndGetTransaction(null);
                            try
                            {
                                layer.ReadLock(ta);
                                // Only modes that reached the default branch of the outer switch
                                // get here; any other mode adds nothing beyond the optional -1.
                                switch (tableDataSourceMode)
                                {
                                    case TableDataSourceMode.AllObjects:
                                        // Every object key of the layer is added, then the four
                                        // special negative keys found in objectKeys, in the order
                                        // they appear there.
                                        foreach (int objectKey in layer.GetAllObjectKeys())
                                        {
                                            result.Add(objectKey);
                                        }
                                        if (objectKeys != null)
                                        {
                                            for (int i = 0; i < objectKeys.Length; ++i)
                                            {
                                                if (objectKeys[i] == -10005 ||
                                                    objectKeys[i] == -10004 ||
                                                    objectKeys[i] == -10003 ||
                                                    objectKeys[i] == -10002)
                                                {
                                                    result.Add(objectKeys[i]);
                                                }
                                            }
                                        }
                                        break;
                                    case TableDataSourceMode.AllObjectsFilteredWithFormula:
                                        // The formula is checked as a Boolean expression first; a
                                        // parse error is thrown as it is, so the layer transaction
                                        // rolls back and the caller receives the error.
                                        ParseException err = layer.TestFormula(formula, FormulaDataType.Boolean);
                                        if (err != null) // formula is not currently valid
                                        {
                                            throw err; // give back error message
                                        }
                                        // Only keys that pass the formula are added, followed by
                                        // the special keys taken from objectKeys.
                                        foreach (int objectKey in layer.FilterKeys(formula, layer.GetAllObjectKeys()))
                                        {
                                            result.Add(objectKey);
                                        }
                                        if (objectKeys != null)
                                        {
                                            for (int i = 0; i < objectKeys.Length; ++i)
                                            {
                                                if (objectKeys[i] == -10005 ||
                                                    objectKeys[i] == -10004 ||
                                                    objectKeys[i] == -10003 ||
                                                    objectKeys[i] == -10002)
                                                {
                                                    result.Add(objectKeys[i]);
                                                }
                                            }
                                        }
                                        break;
                                    case TableDataSourceMode.ObjectListKeys:
                                        // Keys known to the layer are ordered by their sorted
                                        // index in the layer; the special keys are kept and placed
                                        // after them. Keys that are neither are dropped.
                                        List<int> transposeColumnIds2 = new List<int>();
                                        List<int> sortIndex2 = new List<int>();
                                        if (objectKeys != null)
                                        {
                                            // Use same logic as transposed table data source as described below.
                                            for (int i = 0; i < objectKeys.Length; ++i)
                                            {
                                                int objectKey = objectKeys[i];
                                                // Find out position of object key in this layer. If it is not available,
                                                // e.g. because the selection is from a different layer, we have to sort
                                                // it to the end but preserve the order in case there is more than one.
                                                int sortIndex = layer.GetSortedObjectIndex(objectKey);
                                                if (sortIndex > -1)
                                                {
                                                    transposeColumnIds2.Add(objectKey);
                                                    sortIndex2.Add(sortIndex);
                                                }
                                                else if (objectKey == -10005 ||
                                                    objectKey == -10004 ||
                                                    objectKey == -10003 ||
                                                    objectKey == -10002)
                                                {
                                                    transposeColumnIds2.Add(objectKey);
                                                    // int.MaxValue - (Length - i) lies above any sort
                                                    // index from the layer and grows with i, so special
                                                    // keys go to the end in their given order. With
                                                    // three keys and special ones at i = 1 and 2, their
                                                    // indices are MaxValue - 2 and MaxValue - 1.
                                                    sortIndex2.Add(int.MaxValue - (objectKeys.Length - i));
                                                }

                                            }
                                        }
                                        int[] keys2 = transposeColumnIds2.ToArray();
                                        int[] indices2 = sortIndex2.ToArray();
                                        // Sorts indices2 and applies the same reordering to keys2,
                                        // so each key ends up at the position of its sort index.
                                        Array.Sort<int, int>(indices2, keys2);
                                        foreach (int objectKey in keys2)
                                        {
                                            result.Add(objectKey);
                                        }
                                        break;
                                    case TableDataSourceMode.CurrentSelection:
                                        UserLayerView view = (UserLayerView)(layer.CurrentUserView);
                                        // Objects are walked in sorted order and tested for
                                        // selection through their unsorted index, so selected keys
                                        // come out in the layer's sorted order.
                                        for (int i = 0; i < layer.ObjectCount; ++i)
                                        {
                                            int objectIndex = layer.SortedIndexToUnsortedIndex_Impl(i);
                                            if (view.IsSelected_Unsorted(objectIndex))
                                            {
                                                result.Add(layer.UnsortedIndexToKey_Impl(objectIndex));
                                            }
                                        }
                                        if (objectKeys != null)
                                        {
                                            for (int i = 0; i < objectKeys.Length; ++i)
                                            {
                                                if (objectKeys[i] == -10005 ||
                                                    objectKeys[i] == -10004 ||
                                                    objectKeys[i] == -10003 ||
                                                    objectKeys[i] == -10002)
                                                {
                                                    result.Add(objectKeys[i]);
                                                }
                                            }
                                        }
                                        break;
                                    case TableDataSourceMode.CurrentMapSelection:
                                        if (iMapLayer == null)
                                        {
                                            // This mode requires a map layer; without one an
                                            // ArgumentException is thrown inside the layer
                                            // transaction.
                                            throw new ArgumentException("Err_InvalidMapLayer");
                                        }
                                        MapLayer ml = ((MapLayer)iMapLayer);
                                        if (ml != null)
                                        {
                                            for (int i = 0; i < layer.ObjectCount; ++i)
                                            {
                                                int objectIndex = layer.SortedIndexToUnsortedIndex_Impl(i);
                                                // An object counts when its unsorted index is not
                                                // negative and the map layer reports it as visible;
                                                // keys are added in sorted order, then the special
                                                // keys follow.
                                                if (objectIndex >= 0 && ml.IsObjectVisible_Impl(objectIndex))
                                                {
                                                    result.Add(layer.UnsortedIndexToKey_Impl(objectIndex));
                                                }
                                            }
                                        }
                                        if (objectKeys != null)
                                        {
                                            for (int i = 0; i < objectKeys.Length; ++i)
                                            {
                                                if (objectKeys[i] == -10005 ||
                                                    objectKeys[i] == -10004 ||
                                                    objectKeys[i] == -10003 ||
                                                    objectKeys[i] == -10002)
                                                {
                                                    result.Add(objectKeys[i]);
                                                }
                                            }
                                        }
                                        break;
                                    default:
                                        break;
                                }
                            }
                            catch
                            {
                                layer.RollbackTransaction();
                                throw;
                            }
                            finally
                            {
                                layer.CommitTransaction();
                                layer.CloseOnce();
                            }
                            // This is returned:
                            return result.ToArray();
                        }
                        else
                        {
                            // A null or disposed layer for a transposed table is rejected.
                            throw new ArgumentOutOfRangeException("Err_InvalidLayer");
                        }
                    }
            }
        }


        protected override void HandleMyEvents(Transaction ta, object sender, EventHub.EventType type,
            bool postEvent, object[] args)
        {
            // Events are ignored after disposal, when sent by any other object, or while the owner
            // is not open.
            if (_disposed)
            {
                return;
            }
            if (sender != this)
            {
                return;
            }
            if (!_owner.IsOpen)
            {
                return;
            }
            if (type == EventHub.EventType.TableFormatChanged || type == EventHub.EventType.ContentDataChanged)
            {
                // Only the pre-event is acted on, so the chain is flagged before the change is
                // applied.
                if (postEvent)
                {
                    return;
                }
                // An element that is already dirty returns here, before the flagging and listener
                // registration below.
                if (_tableDirty)
                {
                    return;
                }
                // An element no longer found on its page is waiting to be deleted and is left
                // alone.
                if (_page.FindElement(_key) == null)
                {
                    return; // awaiting deletion
                }
                TableElement[] tables = GetTables(_key);
                for (int i = 0; i < tables.Length; ++i)
                {
                    if (i == 0)
                    {
                        // Only the first subtable registers TransactionCommitHandler for
                        // TransactionCommit and stores the current transaction; every subtable is
                        // flagged dirty within that transaction.
                        tables[0].SetTableDirty_Impl(true, ta);
                        // when this (main) table is removed, all the others are removed as well
                        EventHub.Listener listen = new EventHub.Listener(TransactionCommitHandler);
                        EventHub.Register(listen, EventHub.EventType.TransactionCommit);
                        tables[0].SetTransaction_Impl(ta);
                    }
                    else
                    {
                        tables[i].SetTableDirty_Impl(true, ta);
                    }
                }
                // trigger a repaint
                foreach (TableElement table in tables)
                {
                    // Every subtable that is not deleted queues a redraw of its formatted
                    // rectangle on its own page.
                    if(!table.Deleted)
                    {
                        table._page.AddRedrawRectangle(table.FormattedRectangle, true);
                    }
                }
            }
            else
            {
                // All other event types go to the base class handling.
                base.HandleMyEvents(ta, sender, type, postEvent, args);
            }
        }
#endregion



        //Managed private helper
        private void Handle_LayerRemoved(Transaction ta, object sender, EventHub.EventType type, bool postEvent, object[] args)
        {
            // Ignored after disposal, while the owner is closed, and for post-events.
            if (_disposed)
            {
                return;
            }
            if (!_owner.IsOpen)
            {
                return;
            }
            if (postEvent)
            {
                return;
            }
            // Only events from the project that owns the current layer count; a table without a
            // live layer ignores them.
            if (_layer == null || _layer.Disposed || sender != _layer.Project)
            {
                return;
            }
            if (_page.FindElement(_key) == null)
            {
                return; // awaiting deletion
            }

            // For MembersChanged, args holds layer keys; when one matches the current layer, the
            // layer reference is dropped, the whole chain is flagged dirty in this transaction,
            // and the loop stops at the first match.
            if (type == EventHub.EventType.MembersChanged)
            {
                foreach (string layerKey in args)
                {
                    if (_layer.Key.Equals(layerKey))
                    {
                        _layer = null;
                        TableElement[] tables = GetTables(_key);
                        SetTablesDirty(tables, ta);
                        return;
                    }
                }
            }
        }
    }
}
