/*
 * Selects, reads, rewrites and formats the cells of a table whose logical rows can be spread over
 * several page parts. Each method maps a logical row, counted over the whole table, onto a part
 * and a row inside that part. The main part comes first. When _isTitleRepeating is set, every
 * later part repeats row 0 as its own first row, and that row is not counted as a logical row.
 * Cells are addressed by a 64-bit key that holds the row in the upper 32 bits and the column in
 * the lower 32. Every public method checks _disposed, starts a transaction on _owner and takes a
 * read or write lock on it. On any exception it rolls back and rethrows. The writing methods
 * bracket their changes with a pair of EventHub events: false before the change and true after it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
    public partial class TableElement : FilledLayoutElement, ITableElement, ITOCElement
    {
        #region Implementation of ITableElement
        //*************************************

        public void Select(TableArea area, bool extendSelection)
        {
            // Selects every cell of area, whose rows are logical rows over all parts, then
            // repaints the affected rectangles. A disposed element throws before any transaction
            // is opened.
            if (_disposed)
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

            // Started without an action name, as in GetText; the text and format methods pass
            // names such as TA_ReplaceCellText.
            Transaction t = _owner.StartAndGetTransaction(null);
            try
            {
                // Select takes only a read lock, like GetText, while the replace and format
                // methods take a write lock.
                _owner.ReadLock(t);

                // Negative indices, reversed ranges and a right column at or past ColumnCount
                // throw. RowIndex2 is not compared with the row count, so rows past the end are
                // simply never reached by the counter r below.
                if ((area.RowIndex1 > area.RowIndex2) || (area.ColumnIndex1 > area.ColumnIndex2) ||
                    (area.RowIndex1 < 0) || (area.ColumnIndex1 < 0) || (area.ColumnIndex2 >= this.ColumnCount))
                    throw new ArgumentOutOfRangeException();

                // Rectangles to repaint, keyed by page. ClearSelection is handed the same
                // dictionary, so old and new selections are repainted by one FireRedraw call.
                Dictionary<Page, RECTANGLE> redrawRecs = new Dictionary<Page, RECTANGLE>();
                // Without extendSelection the previous selection is cleared first, so only area
                // ends up selected. With it, the new cells are added to the existing selection.
                if (!extendSelection)
                    ClearSelection(redrawRecs, t);

                // Key of the main part. GetTables uses it to return the main part followed by its
                // continuation parts.
                int mainKey = GetMainKey();

                // r is the logical row counter. It runs on across all parts and is never reset, so
                // a part's rows compare directly against area.RowIndex1 and area.RowIndex2.
                int r = 0;
                // Tells whether the part being scanned got at least one selected cell, so its
                // rectangle is added to the redraw set only then.
                bool selectionExists = false;
                var tables = GetTables(mainKey);

                for (int j = 0; j < tables.Length; j++)
                {
                    // The main part holds logical rows 0 to RowNumber_Impl - 1 one-to-one,
                    // including the only title row that counts as a logical row.
                    if (j == 0)
                    {
                        for (int rowIndex = 0; rowIndex < tables[0].RowNumber_Impl; rowIndex++)
                        {
                            if (r >= area.RowIndex1 && r <= area.RowIndex2)
                            {
                                for (int i = area.ColumnIndex1; i <= area.ColumnIndex2; i++)
                                {
                                    // Row in the high 32 bits, column in the low 32. For example,
                                    // row 3, column 2 gives 3 * 2^32 + 2 = 12884901890.
                                    long cellKey = (((long)rowIndex) << 32) + i;

                                    tables[0].SelectCell_Impl(cellKey, t);
                                    selectionExists = true;
                                }
                                // When the selected range includes the title row, the title copies
                                // at row 0 of every continuation part are selected too. For row 0
                                // the key is just the column index i.
                                if (_isTitleRepeating && rowIndex == 0)
                                {
                                    for (int map = 1; map < tables.Length; map++)
                                    {
                                        for (int i = area.ColumnIndex1; i <= area.ColumnIndex2; i++)
                                        {
                                            long cellKey = i;

                                            tables[map].SelectCell_Impl(cellKey, t);
                                            // Each part holding a selected title copy gets its
                                            // rectangle added here. This runs once per column,
                                            // repeating the same rectangle.
                                            ExtendRedrawDictionary(redrawRecs, (Page)tables[map].Page, tables[map]._rect);
                                        }
                                    }
                                }
                            }
                            // Every row of the main part advances the logical counter, whether or
                            // not it was selected.
                            r++;
                        }
                        // The main part's rectangle is added only if one of its own rows was
                        // selected. Title copies in other parts were handled above.
                        if (selectionExists)
                            ExtendRedrawDictionary(redrawRecs, (Page)tables[0].Page, tables[0]._rect);
                    }
                    else
                    {
                        // Reset per continuation part, so each part's rectangle is added only for
                        // its own selected cells.
                        selectionExists = false;
                        for (int rowIndex = 0; rowIndex < tables[j].RowNumber_Impl; rowIndex++)
                        {
                            // A repeated title row in a continuation part is skipped here and does
                            // not advance r. Its selection follows the main title row above.
                            if ((rowIndex > 0 || !_isTitleRepeating))
                            {
                                // Example: the main part has 5 rows and titles repeat. Local row 1
                                // of the first continuation part then has r = 5 and is logical row
                                // 5.
                                if (r >= area.RowIndex1 && r <= area.RowIndex2)
                                {
                                    for (int i = area.ColumnIndex1; i <= area.ColumnIndex2; i++)
                                    {
                                        long cellKey = (((long)rowIndex) << 32) + i;

                                        tables[j].SelectCell_Impl(cellKey, t);
                                        selectionExists = true;
                                    }
                                }
                                // Only counted rows advance r, which keeps logical numbering
                                // continuous across parts.
                                r++;
                            }
                        }
                        if (selectionExists)
                            ExtendRedrawDictionary(redrawRecs, (Page)tables[j].Page, tables[j]._rect);
                    }
                }

                //**FIRE REDRAW**
                //***************
                this.FireRedraw(redrawRecs);
            }
            catch
            {
                // Any exception, including the range checks inside the try, rolls the transaction
                // back and is rethrown.
                _owner.RollbackTransaction();
                throw;
            }
            finally
            {
                // The finally block calls CommitTransaction on both paths. On the exception path
                // this happens after RollbackTransaction.
                _owner.CommitTransaction();
            }

        }
        //-------------------------------------------------------------

        public void ReplaceColumnText(int columnIndex, string[] texts)
        {
            // Replaces one column in every logical row. texts holds one string per logical row,
            // and texts[0] is also written into each repeated title row.
            if (_disposed)
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

            // Shares the TA_ReplaceCellText action name with ReplaceRowText and ReplaceText.
            Transaction t = _owner.StartAndGetTransaction("TA_ReplaceCellText");
            try
            {
                _owner.WriteLock(t);

                // Checked inside the try, so an invalid column rolls the transaction back.
                if (columnIndex < 0 || columnIndex >= ColumnCount)
                    throw new ArgumentOutOfRangeException("Err_InvalidColumnIndex");

                int mainKey = GetMainKey();
                var tables = GetTables(mainKey);

                // texts must hold exactly one entry per logical row, as counted by the main part's
                // GetRowCount. A null texts throws NullReferenceException at this point.
                if (texts.Length != tables[0].GetRowCount())
                    throw new ArgumentOutOfRangeException("Err_InvalidContentLength");

                EventHub.FireEvent(t, this, EventHub.EventType.ContentDataChanged, false);

                // dx is the position in texts where the next part's first counted row takes its
                // value.
                int dx = 0; //texts index iterator
                for (int j = 0; j < tables.Length; j++)
                {
                    if (j == 0)
                    {
                        // The main part takes the first RowNumber_Impl entries unchanged, title
                        // included.
                        string[] replacementTexts = new string[tables[0].RowNumber_Impl];

                        for (int i = 0; i < replacementTexts.Length; i++)
                        {
                            replacementTexts[i] = texts[i];
                        }

                        tables[0].ReplaceColumnText_Impl(columnIndex, replacementTexts, t);

                        // After the main part, dx points at the first logical row of the first
                        // continuation part.
                        dx = tables[0].RowNumber_Impl;
                    }
                    else
                    {
                        string[] replacementTexts = new string[tables[j].RowNumber_Impl];

                        // With repeated titles each continuation part contributes RowNumber_Impl -
                        // 1 logical rows. Example for 10 logical rows and parts of 4 rows each:
                        // the main part takes texts 0..3 and dx becomes 4. The second part takes
                        // the title plus texts 4..6, so dx becomes 7. The third takes the title
                        // plus texts 7..9, so dx becomes 10.
                        if (_isTitleRepeating)
                        {
                            for (int i = 1; i < replacementTexts.Length; i++)
                            {
                                // i starts at 1 because slot 0 is the title copy. Subtracting 1
                                // maps local row 1 to texts[dx].
                                replacementTexts[i] = texts[dx + i - 1];
                            }
                            // The title copy gets the same text as the main part's title cell.
                            replacementTexts[0] = texts[0];

                            dx += tables[j].RowNumber_Impl - 1;
                        }
                        else
                        {
                            // Without repeated titles every local row is a logical row, so the
                            // part takes a straight slice of texts.
                            for (int i = 0; i < replacementTexts.Length; i++)
                            {
                                replacementTexts[i] = texts[dx + i];
                            }
                            dx += tables[j].RowNumber_Impl;
                        }

                        // Each part receives an array sized to its own row count.
                        tables[j].ReplaceColumnText_Impl(columnIndex, replacementTexts, t);
                    }

                }

                // Closing event of the bracket, fired only after every part has been written.
                EventHub.FireEvent(t, this, EventHub.EventType.ContentDataChanged, true);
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
        //-------------------------------------------------------------

        public void ReplaceRowText(int row, string[] texts)
        {
            // Replaces every cell of one logical row. texts needs exactly one entry per column.
            if (_disposed)
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

            // Only tables in AREA_SIMPLE or AREA_THEME mode accept row edits. Any other mode
            // throws before a transaction is started, so this failure neither rolls back nor
            // commits.
            if (_dataSourceMode != TableDataSourceMode.AREA_SIMPLE && _dataSourceMode != TableDataSourceMode.AREA_THEME)
                throw new InvalidOperationException("Err_TableBoundToLayer");

            Transaction t = _owner.StartAndGetTransaction("TA_ReplaceCellText");
            try
            {
                _owner.WriteLock(t);

                // The column count is taken from _columnWidths.Length here, not from ColumnCount.
                if (texts.Length != _columnWidths.Length)
                    throw new ArgumentOutOfRangeException("Err_InvalidContentLength");

                int mainKey = GetMainKey();
                var tables = GetTables(mainKey);

                // row must lie below the logical row count reported by the main part.
                if (row < 0 || tables[0].GetRowCount() <= row)
                    throw new ArgumentOutOfRangeException("Err_InvalidRowIndex");

                EventHub.FireEvent(t, this, EventHub.EventType.ContentDataChanged, false);

                // Captured before the part search below reduces row to a local value.
                bool isTitleRow = row == 0;

                /*********************************************************
                 * row result index:
                 * 0       (inclusive)  => around column title texts
                 * 1 -(rowCount - 1) (inclusive)  => in the table body
                 *********************************************************/
                for (int j = 0; j < tables.Length; j++)
                {
                    if (j == 0)
                    {
                        // Part search, shared with ReplaceText and GetText: subtract each part's
                        // logical rows from row until it falls inside a part. Inside the main part
                        // the local row equals the logical row.
                        if (tables[0].RowNumber_Impl - 1 >= row)
                        {
                            tables[0].ReplaceRowText_Impl(row, texts, t);
                            break;
                        }
                        else
                            row -= tables[0].RowNumber_Impl;
                    }
                    else
                    {
                        if (_isTitleRepeating)
                        {
                            // With repeated titles a continuation part holds RowNumber_Impl - 1
                            // logical rows, starting at local row 1. Example: a main part of 4
                            // rows and logical row 5 leaves row = 1. A 4-row continuation part
                            // then has 3 > 1, so local row 2 is written.
                            if (tables[j].RowNumber_Impl - 1 > row)
                            {
                                tables[j].ReplaceRowText_Impl(row + 1, texts, t);
                                break;
                            }
                            else
                                row = row - tables[j].RowNumber_Impl + 1;
                        }
                        else
                        {
                            // Without repeated titles local rows match the remaining logical rows
                            // one-to-one.
                            if (tables[j].RowNumber_Impl - 1 >= row)
                            {
                                tables[j].ReplaceRowText_Impl(row, texts, t);
                                break;
                            }
                            else
                                row -= tables[j].RowNumber_Impl;
                        }
                    }

                }
                // A new title text is then written to row 0 of every part, the main part included
                // a second time, so all title copies match.
                if (isTitleRow && _isTitleRepeating)
                {
                    for (int j = 0; j < tables.Length; j++)
                    {
                        tables[j].ReplaceRowText_Impl(0, texts, t);
                    }
                }

                // Closes the content-change bracket opened before the part search.
                EventHub.FireEvent(t, this, EventHub.EventType.ContentDataChanged, true);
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
        //---------------------------------------------------------------

        public void ReplaceText(int row, int column, string text)
        {
            // Replaces the text of one cell, addressed by logical row and column. If that row's
            // height changes, every part is marked dirty.
            if (_disposed)
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

            // Same data-source restriction as ReplaceRowText, also checked before the transaction
            // starts.
            if (_dataSourceMode != TableDataSourceMode.AREA_SIMPLE && _dataSourceMode != TableDataSourceMode.AREA_THEME)
                throw new InvalidOperationException("Err_TableBoundToLayer");

            Transaction t = _owner.StartAndGetTransaction("TA_ReplaceCellText");
            try
            {
                _owner.WriteLock(t);

                int mainKey = GetMainKey();
                // Fired before the part search. If row lies past every part, the loop ends without
                // writing and the closing event still fires.
                EventHub.FireEvent(t, this, EventHub.EventType.ContentDataChanged, false);
                // Set only from the written cell's row. Title copies written to continuation parts
                // are not measured.
                bool heightChanged = false;

                var tables = GetTables(mainKey);

                // Same part search and title offset as ReplaceRowText and GetText.
                for (int j = 0; j < tables.Length; j++)
                {

                    if (j == 0)
                    {
                        if (tables[0].RowNumber_Impl - 1 >= row)
                        {
                            // In the main part the logical row is also the local row.
                            tables[0].ReplaceCellText_Impl(row, column, text, t);

                            // GetRowHeight_Impl gets a scratch array sized to the part's
                            // _cellFormatTypes count. Its result for the row is compared with the
                            // cached _currentRowHeights entry, and any difference sets
                            // heightChanged.
                            float[] cellHeights = new float[tables[0]._cellFormatTypes.Count];
                            if (tables[0].GetRowHeight_Impl(cellHeights, row) != tables[0]._currentRowHeights[row])
                            {
                                heightChanged = true;
                            }

                            // Editing the title cell also copies the text to row 0 of each
                            // continuation part, starting at index 1.
                            if (row == 0 && _isTitleRepeating)
                            {
                                for (int i = 1; i < tables.Length; i++)
                                {
                                    tables[i].ReplaceCellText_Impl(0, column, text, t);
                                }
                            }

                            // Only one part holds the cell, so the search stops once it is
                            // written.
                            break;
                        }
                        else
                            row -= tables[0].RowNumber_Impl;
                    }
                    else
                    {
                        if (_isTitleRepeating)
                        {
                            // The row + 1 offset skips the repeated title row at local index 0.
                            if (tables[j].RowNumber_Impl - 1 > row)
                            {
                                tables[j].ReplaceCellText_Impl(row + 1, column, text, t);

                                float[] cellHeights = new float[tables[j]._cellFormatTypes.Count];
                                // The height comparison uses the same local row that was written.
                                if (tables[j].GetRowHeight_Impl(cellHeights, row + 1) != tables[j]._currentRowHeights[row + 1])
                                {
                                    heightChanged = true;
                                }

                                break;
                            }
                            else
                                row = row - tables[j].RowNumber_Impl + 1;
                        }
                        else
                        {
                            if (tables[j].RowNumber_Impl - 1 >= row)
                            {
                                // Without repeated titles the remaining row is used as the local
                                // row directly.
                                tables[j].ReplaceCellText_Impl(row, column, text, t);

                                float[] cellHeights = new float[tables[j]._cellFormatTypes.Count];
                                if (tables[j].GetRowHeight_Impl(cellHeights, row) != tables[j]._currentRowHeights[row])
                                {
                                    heightChanged = true;
                                }

                                break;
                            }
                            else
                                row -= tables[j].RowNumber_Impl;
                        }
                    }
                }

                // A height change marks every part dirty, not only the part that was edited.
                if (heightChanged)
                {
                    for (int j = 0; j < tables.Length; j++)
                    {
                        // The main part is flagged through this, the other parts through their own
                        // instances.
                        if (j == 0)
                            this.SetTableDirty_Impl(true, t);
                        else
                            tables[j].SetTableDirty_Impl(true, t);
                    }
                }

                // Closes the content-change bracket whether or not a cell was found.
                EventHub.FireEvent(t, this, EventHub.EventType.ContentDataChanged, true);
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
        //------------------------------------------------------------

        public string GetText(int row, int column)
        {
            // Returns the text at a logical row and column by walking the parts in order.
            if (_disposed)
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

            // A read-only lookup, so the transaction gets no action name and only a read lock.
            Transaction t = _owner.StartAndGetTransaction(null);
            try
            {
                _owner.ReadLock(t);

                int mainKey = GetMainKey();

                // The upper row bound is not checked here. A row beyond the table is detected only
                // when the part search below runs out of parts.
                if (row < 0 || column < 0 || column >= ColumnCount)
                    throw new ArgumentOutOfRangeException("Err_InvalidTableIndices");

                var tables = GetTables(mainKey);

                for (int j = 0; j < tables.Length; j++)
                {
                    if (j == 0)
                    {
                        // Found in the main part, where the local and logical rows coincide.
                        if (tables[0].RowNumber_Impl - 1 >= row)
                        {
                            return tables[0].GetCellText_Impl(row, column);
                        }
                        else
                            row -= tables[0].RowNumber_Impl;
                    }
                    else
                    {
                        if (_isTitleRepeating)
                        {
                            // Continuation part with repeated title: local row = remaining row +
                            // 1. The part covers RowNumber_Impl - 1 logical rows.
                            if (tables[j].RowNumber_Impl - 1 > row)
                            {
                                return tables[j].GetCellText_Impl(row + 1, column);
                            }
                            else
                                row = row - tables[j].RowNumber_Impl + 1;
                        }
                        else
                        {
                            // Without repeated titles the remaining row is the local row.
                            if (tables[j].RowNumber_Impl - 1 >= row)
                            {
                                return tables[j].GetCellText_Impl(row, column);
                            }
                            else
                                row -= tables[j].RowNumber_Impl;
                        }
                    }

                }
                // Reached only when row is at or past the total number of logical rows. It is
                // thrown inside the try, so the transaction is rolled back.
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
        //----------------------------------------------------------


        public void FormatArea(TableArea area, Shared.CellFormat cellFormat, Shared.CellFormat.UpdateFlags cellUpdateFlags,
            FontDescription.UpdateFlags cellFontFlags, BrushDescription.UpdateFlags cellBrushFlags, PenDescription[] pens, PenDescription.UpdateFlags[] penUpdateFlags)
        {
            // Applies a cell format and six pens to an area. From their use below: pens[0] is the
            // inner horizontal lines, pens[1] the inner vertical lines, pens[2] the top edge,
            // pens[3] the bottom edge, pens[4] the left edge and pens[5] the right edge.
            // penUpdateFlags is indexed the same way, so both arrays need at least six entries.
            if (_disposed)
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

            // Transaction named TA_FormatAreaCells for this formatting action.
            Transaction t = _owner.StartAndGetTransaction("TA_FormatAreaCells");
            try
            {
                _owner.WriteLock(t);

                // The opening format-change event fires before the area is validated.
                EventHub.FireEvent(t, this, EventHub.EventType.TableFormatChanged, false);

                // A reversed row or column range throws.
                if ((area.RowIndex1 > area.RowIndex2) || (area.ColumnIndex1 > area.ColumnIndex2))
                    throw new ArgumentOutOfRangeException("Err_InvalidTableArea");

                // Negative starts and a right column at or past ColumnCount throw. RowIndex2 is
                // not checked against the row count.
                if ((area.RowIndex1 < 0) || (area.ColumnIndex1 < 0) || (area.ColumnIndex2 >= ColumnCount))
                    throw new ArgumentOutOfRangeException("Err_InvalidTableArea");

                /*******************************************
                 * FORMAT TABLE TOTAL                     *
                 * ******************                    *
                 *Special case handling to speed up        *
                 *general page scale                       *
                 *******************************************/
                if (area.ColumnIndex1 == 0 && area.ColumnIndex2 == (_columnWidths.Length - 1))
                {
                    // Fast path for areas spanning all columns: each row is formatted through
                    // row-level helpers that take logical row indices. This path is tested first,
                    // so an area covering the whole table also takes it.
                    for (int i = area.RowIndex1; i <= area.RowIndex2; i++)
                    {
                        //set the cell format
                        SetRowCellFormat(i, cellFormat, cellUpdateFlags, cellFontFlags, cellBrushFlags);

                        //set the appropriate horizontal line format,        
                        if (i == area.RowIndex1)
                            SetHorizontalLineFormat(i, pens[2], penUpdateFlags[2]);
                        else
                            SetHorizontalLineFormat(i, pens[0], penUpdateFlags[0]);

                        //set the new vertical lines
                        for (int j = 0; j <= _columnWidths.Length; j++)
                        {
                            // There are ColumnCount + 1 vertical boundaries per row. With 3
                            // columns, boundary 0 gets the left-edge pen, boundary 3 the
                            // right-edge pen, and boundaries 1 and 2 the inner pen.
                            if (j == 0)
                                SetSingleVerticalLineFormat(i, j, pens[4], penUpdateFlags[4]);
                            else if (j == _columnWidths.Length)
                                SetSingleVerticalLineFormat(i, j, pens[5], penUpdateFlags[5]);
                            else
                                SetSingleVerticalLineFormat(i, j, pens[1], penUpdateFlags[1]);
                        }

                    }
                    // The bottom edge of the area is the top line of the row after it, RowIndex2 +
                    // 1.
                    SetHorizontalLineFormat(area.RowIndex2 + 1, pens[3], penUpdateFlags[3]);

                    EventHub.FireEvent(t, this, EventHub.EventType.TableFormatChanged, true);
                    return;
                }

                // Second fast path, reached only when the area does not span all columns: the area
                // covers every logical row of some columns.
                int rowCount = GetRowCount();
                if (area.RowIndex1 == 0 && area.RowIndex2 == (rowCount - 1))
                {
                    // Columns are formatted one by one. The first column's left boundary gets the
                    // left-edge pen, and each later column's left boundary gets the inner pen.
                    for (int j = area.ColumnIndex1; j <= area.ColumnIndex2; j++)
                    {
                        //set the cell format
                        SetColumnCellFormat(j, cellFormat, cellUpdateFlags, cellFontFlags, cellBrushFlags);

                        //set the appropriate vertical line format,        
                        if (j == area.ColumnIndex1)
                            SetVerticalLineFormat(j, pens[4], penUpdateFlags[4]);
                        else
                            SetVerticalLineFormat(j, pens[1], penUpdateFlags[1]);

                        // set the new horizontal lines
                        SetSingleHorizontalLineFormat(0, j, pens[2], penUpdateFlags[2]);
                        // Horizontal line index rowCount is the bottom border of the last row.
                        SetSingleHorizontalLineFormat(rowCount, j, pens[3], penUpdateFlags[3]);
                        if (rowCount > 1)
                            SetSingleHorizontalLineFormat(1, rowCount - 1, j, pens[0], penUpdateFlags[0]);
                    }
                    // The right edge is the left boundary of the column after the area.
                    SetVerticalLineFormat(area.ColumnIndex2 + 1, pens[5], penUpdateFlags[5]);

                    EventHub.FireEvent(t, this, EventHub.EventType.TableFormatChanged, true);
                    return;
                }

                // General case: an arbitrary rectangle, handled cell by cell.
                int mainKey = GetMainKey();

                // Keys of the continuation parts. When null, the else branch formats this element
                // directly.
                var partkeys = _page.Section.GetPartKeys_Impl(mainKey);
                if (partkeys != null)
                {
                    int r = 0;
                    // The main part is looked up by key and formatted through that instance.
                    TableElement firstPart = (TableElement) _page.Section.FindElement(mainKey);

                    // r counts logical rows over all parts, as in Select.
                    for (int rowIndex = 0; rowIndex < firstPart.RowNumber_Impl; rowIndex++)
                    {
                        if (r >= area.RowIndex1 && r <= area.RowIndex2)
                        {
                            // Format and line indices are fetched from the part being written, and
                            // fetched again for every row inside the range.
                            int cellFormatIndex = firstPart.GetCellFormatNumber_Impl(cellFormat);
                            int farbenIndex = firstPart.GetLineFormatNumber_Impl(pens[0]);
                            int vertFarbenIndex = firstPart.GetLineFormatNumber_Impl(pens[1]);
                            int rowFarbenIndex = firstPart.GetLineFormatNumber_Impl(pens[2]);
                            int rowLastFarbenIndex = firstPart.GetLineFormatNumber_Impl(pens[3]);
                            int colFarbenIndex = firstPart.GetLineFormatNumber_Impl(pens[4]);
                            int colLastFarbenIndex = firstPart.GetLineFormatNumber_Impl(pens[5]);
                            for (int i = area.ColumnIndex1; i <= area.ColumnIndex2; i++)
                            {
                                // Same row/column key layout as in Select.
                                long cellKey = (((long)rowIndex) << 32) + i;

                                // set the cell format
                                if (cellUpdateFlags == Shared.CellFormat.UpdateFlags.All &&
                                    cellFontFlags == FontDescription.UpdateFlags.All &&
                                    cellBrushFlags == BrushDescription.UpdateFlags.All)
                                    firstPart.SetSingleCellFormat_Impl(rowIndex, i, cellFormatIndex, t);
                                else
                                    firstPart.SetSingleCellFormat_Impl(rowIndex, i, cellFormat, cellUpdateFlags, cellFontFlags, cellBrushFlags, t);


                                // set the horizontal lines                    
                                if (r == area.RowIndex1)
                                {
                                    // A horizontal line stored under a cell's key is that cell's
                                    // top border. The area's first row gets the top-edge pen and
                                    // the other rows the inner pen. When a pen's flags are All,
                                    // its format index is set; otherwise the pen and flags are
                                    // passed so only the flagged parts change.
                                    if (penUpdateFlags[2] == PenDescription.UpdateFlags.All)
                                        firstPart.SetSingleHorizontalLineFormat_Impl(cellKey, rowFarbenIndex, t);
                                    else
                                        firstPart.SetSingleHorizontalLineFormat_Impl(cellKey, pens[2], penUpdateFlags[2], t);
                                }
                                else
                                {
                                    if (penUpdateFlags[0] == PenDescription.UpdateFlags.All)
                                        firstPart.SetSingleHorizontalLineFormat_Impl(cellKey, farbenIndex, t);
                                    else
                                        firstPart.SetSingleHorizontalLineFormat_Impl(cellKey, pens[0], penUpdateFlags[0], t);
                                }

                                // Key of the same column one row down. For example, row 3, column
                                // 2 becomes row 4, column 2, whose top line is this cell's bottom
                                // border.
                                long cellKey2 = cellKey + (((long)1) << 32);
                                // Only the area's last row sets a bottom border. The lines between
                                // rows are covered by the next row's top border.
                                if (r == area.RowIndex2)
                                {
                                    if (penUpdateFlags[3] == PenDescription.UpdateFlags.All)
                                        firstPart.SetSingleHorizontalLineFormat_Impl(cellKey2, rowLastFarbenIndex, t);
                                    else
                                        firstPart.SetSingleHorizontalLineFormat_Impl(cellKey2, pens[3], penUpdateFlags[3], t);
                                }

                                // set the vertical lines                        
                                if (i == area.ColumnIndex1)
                                {
                                    // A vertical line stored under a cell's key is its left
                                    // border. The area's first column gets the left-edge pen and
                                    // the others the inner pen.
                                    if (penUpdateFlags[4] == PenDescription.UpdateFlags.All)
                                        firstPart.SetSingleVerticalLineFormat_Impl(cellKey, colFarbenIndex, t);
                                    else
                                        firstPart.SetSingleVerticalLineFormat_Impl(cellKey, pens[4], penUpdateFlags[4], t);
                                }
                                else
                                {
                                    if (penUpdateFlags[1] == PenDescription.UpdateFlags.All)
                                        firstPart.SetSingleVerticalLineFormat_Impl(cellKey, vertFarbenIndex, t);
                                    else
                                        firstPart.SetSingleVerticalLineFormat_Impl(cellKey, pens[1], penUpdateFlags[1], t);
                                }

                                // The right edge is stored under cellKey + 1, the left border of
                                // the next column.
                                if (i == area.ColumnIndex2)
                                {
                                    if (penUpdateFlags[5] == PenDescription.UpdateFlags.All)
                                        firstPart.SetSingleVerticalLineFormat_Impl(cellKey + 1, colLastFarbenIndex, t);
                                    else
                                        firstPart.SetSingleVerticalLineFormat_Impl(cellKey + 1, pens[5], penUpdateFlags[5], t);
                                }
                            }
                        }
                        // Every row of the main part advances r.
                        r++;
                    }
                    // Continuation parts are visited in the order GetPartKeys_Impl returns them,
                    // continuing the logical count r.
                    foreach (int partKey in partkeys)
                    {

                        var partTable = (TableElement)_page.Section.FindElement(partKey);
                        for (int rowIndex = 0; rowIndex < partTable.RowNumber_Impl; rowIndex++)
                        {
                            // Counted rows are formatted exactly like the main part's rows. A
                            // repeated title row goes to the else-if branch and does not advance
                            // r.
                            if ((rowIndex > 0 || !_isTitleRepeating))
                            {
                                if (r >= area.RowIndex1 && r <= area.RowIndex2)
                                {
                                    // Indices are taken from this continuation part, not from the
                                    // main part.
                                    int cellFormatIndex = partTable.GetCellFormatNumber_Impl(cellFormat);
                                    int farbenIndex = partTable.GetLineFormatNumber_Impl(pens[0]);
                                    int vertFarbenIndex = partTable.GetLineFormatNumber_Impl(pens[1]);
                                    int rowFarbenIndex = partTable.GetLineFormatNumber_Impl(pens[2]);
                                    int rowLastFarbenIndex = partTable.GetLineFormatNumber_Impl(pens[3]);
                                    int colFarbenIndex = partTable.GetLineFormatNumber_Impl(pens[4]);
                                    int colLastFarbenIndex = partTable.GetLineFormatNumber_Impl(pens[5]);
                                    for (int i = area.ColumnIndex1; i <= area.ColumnIndex2; i++)
                                    {
                                        long cellKey = (((long)rowIndex) << 32) + i;

                                        // set the cell format
                                        if (cellUpdateFlags == Shared.CellFormat.UpdateFlags.All &&
                                            cellFontFlags == FontDescription.UpdateFlags.All &&
                                            cellBrushFlags == BrushDescription.UpdateFlags.All)
                                            partTable.SetSingleCellFormat_Impl(rowIndex, i, cellFormatIndex, t);
                                        else
                                            partTable.SetSingleCellFormat_Impl(rowIndex, i, cellFormat, cellUpdateFlags, cellFontFlags, cellBrushFlags, t);


                                        // set the horizontal lines                    
                                        if (r == area.RowIndex1)
                                        {
                                            if (penUpdateFlags[2] == PenDescription.UpdateFlags.All)
                                                partTable.SetSingleHorizontalLineFormat_Impl(cellKey, rowFarbenIndex, t);
                                            else
                                                partTable.SetSingleHorizontalLineFormat_Impl(cellKey, pens[2], penUpdateFlags[2], t);
                                        }
                                        else
                                        {
                                            if (penUpdateFlags[0] == PenDescription.UpdateFlags.All)
                                                partTable.SetSingleHorizontalLineFormat_Impl(cellKey, farbenIndex, t);
                                            else
                                                partTable.SetSingleHorizontalLineFormat_Impl(cellKey, pens[0], penUpdateFlags[0], t);
                                        }

                                        long cellKey2 = cellKey + (((long)1) << 32);
                                        if (r == area.RowIndex2)
                                        {
                                            if (penUpdateFlags[3] == PenDescription.UpdateFlags.All)
                                                partTable.SetSingleHorizontalLineFormat_Impl(cellKey2, rowLastFarbenIndex, t);
                                            else
                                                partTable.SetSingleHorizontalLineFormat_Impl(cellKey2, pens[3], penUpdateFlags[3], t);
                                        }

                                        // set the vertical lines                        
                                        if (i == area.ColumnIndex1)
                                        {
                                            if (penUpdateFlags[4] == PenDescription.UpdateFlags.All)
                                                partTable.SetSingleVerticalLineFormat_Impl(cellKey, colFarbenIndex, t);
                                            else
                                                partTable.SetSingleVerticalLineFormat_Impl(cellKey, pens[4], penUpdateFlags[4], t);
                                        }
                                        else
                                        {
                                            if (penUpdateFlags[1] == PenDescription.UpdateFlags.All)
                                                partTable.SetSingleVerticalLineFormat_Impl(cellKey, vertFarbenIndex, t);
                                            else
                                                partTable.SetSingleVerticalLineFormat_Impl(cellKey, pens[1], penUpdateFlags[1], t);
                                        }

                                        if (i == area.ColumnIndex2)
                                        {
                                            if (penUpdateFlags[5] == PenDescription.UpdateFlags.All)
                                                partTable.SetSingleVerticalLineFormat_Impl(cellKey + 1, colLastFarbenIndex, t);
                                            else
                                                partTable.SetSingleVerticalLineFormat_Impl(cellKey + 1, pens[5], penUpdateFlags[5], t);
                                        }
                                    }
                                }
                                // Only counted rows advance r.
                                r++;
                            }
                            else if (rowIndex == 0 && _isTitleRepeating)
                            {
                                // The title copy is formatted only when the area starts at logical
                                // row 0.
                                if (area.RowIndex1 == 0)
                                {
                                    int cellFormatIndex = partTable.GetCellFormatNumber_Impl(cellFormat);
                                    partTable.GetLineFormatNumber_Impl(pens[0]);
                                    int vertFarbenIndex = partTable.GetLineFormatNumber_Impl(pens[1]);
                                    int rowFarbenIndex = partTable.GetLineFormatNumber_Impl(pens[2]);
                                    int rowLastFarbenIndex = partTable.GetLineFormatNumber_Impl(pens[3]);
                                    int colFarbenIndex = partTable.GetLineFormatNumber_Impl(pens[4]);
                                    int colLastFarbenIndex = partTable.GetLineFormatNumber_Impl(pens[5]);
                                    for (int i = area.ColumnIndex1; i <= area.ColumnIndex2; i++)
                                    {
                                        // Row 0, so the key is just the column index.
                                        long cellKey = i;

                                        // set the cell format
                                        if (cellUpdateFlags == Shared.CellFormat.UpdateFlags.All &&
                                            cellFontFlags == FontDescription.UpdateFlags.All &&
                                            cellBrushFlags == BrushDescription.UpdateFlags.All)
                                            partTable.SetSingleCellFormat_Impl(0, i, cellFormatIndex, t);
                                        else
                                            partTable.SetSingleCellFormat_Impl(0, i, cellFormat, cellUpdateFlags, cellFontFlags, cellBrushFlags, t);


                                        // set the horizontal lines                    
                                        if (penUpdateFlags[2] == PenDescription.UpdateFlags.All)
                                            partTable.SetSingleHorizontalLineFormat_Impl(cellKey, rowFarbenIndex, t);
                                        else
                                            partTable.SetSingleHorizontalLineFormat_Impl(cellKey, pens[2], penUpdateFlags[2], t);

                                        // The title copy always gets the top-edge pen above it and
                                        // the bottom-edge pen below it, whatever RowIndex2 is.
                                        long cellKey2 = cellKey + (((long)1) << 32);
                                        if (penUpdateFlags[3] == PenDescription.UpdateFlags.All)
                                            partTable.SetSingleHorizontalLineFormat_Impl(cellKey2, rowLastFarbenIndex, t);
                                        else
                                            partTable.SetSingleHorizontalLineFormat_Impl(cellKey2, pens[3], penUpdateFlags[3], t);

                                        // set the vertical lines                        
                                        if (i == area.ColumnIndex1)
                                        {
                                            // Left and right edges of the title copy follow the
                                            // same column rules as the body cells.
                                            if (penUpdateFlags[4] == PenDescription.UpdateFlags.All)
                                                partTable.SetSingleVerticalLineFormat_Impl(cellKey, colFarbenIndex, t);
                                            else
                                                partTable.SetSingleVerticalLineFormat_Impl(cellKey, pens[4], penUpdateFlags[4], t);
                                        }
                                        else
                                        {
                                            if (penUpdateFlags[1] == PenDescription.UpdateFlags.All)
                                                partTable.SetSingleVerticalLineFormat_Impl(cellKey, vertFarbenIndex, t);
                                            else
                                                partTable.SetSingleVerticalLineFormat_Impl(cellKey, pens[1], penUpdateFlags[1], t);
                                        }

                                        if (i == area.ColumnIndex2)
                                        {
                                            if (penUpdateFlags[5] == PenDescription.UpdateFlags.All)
                                                partTable.SetSingleVerticalLineFormat_Impl(cellKey + 1, colLastFarbenIndex, t);
                                            else
                                                partTable.SetSingleVerticalLineFormat_Impl(cellKey + 1, pens[5], penUpdateFlags[5], t);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Table in one piece: indices are fetched once, and logical rows equal local
                    // rows of this element.
                    int cellFormatIndex = GetCellFormatNumber_Impl(cellFormat);
                    int farbenIndex = GetLineFormatNumber_Impl(pens[0]);
                    int vertFarbenIndex = GetLineFormatNumber_Impl(pens[1]);
                    int rowFarbenIndex = GetLineFormatNumber_Impl(pens[2]);
                    int rowLastFarbenIndex = GetLineFormatNumber_Impl(pens[3]);
                    int colFarbenIndex = GetLineFormatNumber_Impl(pens[4]);
                    int colLastFarbenIndex = GetLineFormatNumber_Impl(pens[5]);
                    // Rows run straight from RowIndex1 to RowIndex2 of this element.
                    for (int rowIndex = area.RowIndex1; rowIndex <= area.RowIndex2; rowIndex++)
                    {
                        for (int i = area.ColumnIndex1; i <= area.ColumnIndex2; i++)
                        {
                            // Same key layout; the line rules below match the multi-part branch.
                            long cellKey = (((long)rowIndex) << 32) + i;

                            // set the cell format
                            if (cellUpdateFlags == Shared.CellFormat.UpdateFlags.All &&
                                cellFontFlags == FontDescription.UpdateFlags.All &&
                                cellBrushFlags == BrushDescription.UpdateFlags.All)
                                SetSingleCellFormat_Impl(rowIndex, i, cellFormatIndex, t);
                            else
                                SetSingleCellFormat_Impl(rowIndex, i, cellFormat, cellUpdateFlags, cellFontFlags, cellBrushFlags, t);


                            // set the horizontal lines                    
                            if (rowIndex == area.RowIndex1)
                            {
                                // First row of the area gets the top-edge pen above it; other rows
                                // get the inner pen.
                                if (penUpdateFlags[2] == PenDescription.UpdateFlags.All)
                                    SetSingleHorizontalLineFormat_Impl(cellKey, rowFarbenIndex, t);
                                else
                                    SetSingleHorizontalLineFormat_Impl(cellKey, pens[2], penUpdateFlags[2], t);
                            }
                            else
                            {
                                if (penUpdateFlags[0] == PenDescription.UpdateFlags.All)
                                    SetSingleHorizontalLineFormat_Impl(cellKey, farbenIndex, t);
                                else
                                    SetSingleHorizontalLineFormat_Impl(cellKey, pens[0], penUpdateFlags[0], t);
                            }

                            // Key one row down, whose top line is this cell's bottom border.
                            long cellKey2 = cellKey + (((long)1) << 32);
                            if (rowIndex == area.RowIndex2)
                            {
                                // Bottom edge, set only for the area's last row.
                                if (penUpdateFlags[3] == PenDescription.UpdateFlags.All)
                                    SetSingleHorizontalLineFormat_Impl(cellKey2, rowLastFarbenIndex, t);
                                else
                                    SetSingleHorizontalLineFormat_Impl(cellKey2, pens[3], penUpdateFlags[3], t);
                            }

                            // set the vertical lines                        
                            if (i == area.ColumnIndex1)
                            {
                                // First column of the area gets the left-edge pen; other columns
                                // get the inner pen.
                                if (penUpdateFlags[4] == PenDescription.UpdateFlags.All)
                                    SetSingleVerticalLineFormat_Impl(cellKey, colFarbenIndex, t);
                                else
                                    SetSingleVerticalLineFormat_Impl(cellKey, pens[4], penUpdateFlags[4], t);
                            }
                            else
                            {
                                if (penUpdateFlags[1] == PenDescription.UpdateFlags.All)
                                    SetSingleVerticalLineFormat_Impl(cellKey, vertFarbenIndex, t);
                                else
                                    SetSingleVerticalLineFormat_Impl(cellKey, pens[1], penUpdateFlags[1], t);
                            }

                            // Right edge, stored as the left border of the column after the area.
                            if (i == area.ColumnIndex2)
                            {
                                if (penUpdateFlags[5] == PenDescription.UpdateFlags.All)
                                    SetSingleVerticalLineFormat_Impl(cellKey + 1, colLastFarbenIndex, t);
                                else
                                    SetSingleVerticalLineFormat_Impl(cellKey + 1, pens[5], penUpdateFlags[5], t);
                            }
                        }
                    }
                }

                // Closes the format-change bracket opened before validation. The two fast paths
                // above close it themselves before they return.
                EventHub.FireEvent(t, this, EventHub.EventType.TableFormatChanged, true);
            }
            catch
            {
                // Validation errors and failures from the format helpers roll back and are
                // rethrown.
                _owner.RollbackTransaction();
                throw;
            }
            finally
            {
                // As in the other methods, the commit runs on both the normal and the exception
                // path.
                _owner.CommitTransaction();
            }
        }

        #endregion

    }
}
