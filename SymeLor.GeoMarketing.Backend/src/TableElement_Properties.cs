/*
 * Implements formatting and editing operations on a table whose rows may be spread over several
 * parts: each operation resolves the main key with GetMainKey, gets the ordered parts with
 * GetTables, and works on the part or parts that hold the addressed rows or selected cells. A
 * whole-table row index is mapped onto a part by walking the parts in order and subtracting each
 * part's rows, where a part with a repeated title row contributes one row fewer. Every public
 * member checks disposal and then, unless it rejects or forwards the call first, starts a
 * transaction on _owner and takes a read or write lock under it; the members that change parts
 * directly fire a before and an after event around their work. Grid line formats are addressed per
 * part by a 64-bit cell key holding the row in the upper 32 bits and the column in the lower 32
 * bits.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Projections;
using SymeLor.GeoMarketing.Shared;


namespace SymeLor.GeoMarketing.Backend
{
    /// <summary>
    ///     Contains the logic to format the table
    /// </summary>
    public partial class TableElement
    {
        #region Methods

        /// <summary>
        ///     In table mode, format all selected cells with the settings of a given CellFormat object.
        /// </summary>
        /// <param name="cellFormat">The format for the background cell, font and so on</param>
        /// <param name="cellUpdateFlags">Which of the cell settings should be applied?</param>
        /// <param name="fontFlags">Which of the font settings should be applied?</param>
        /// <param name="brushFlags">Which of the brush settings should be applied?</param>
        /// <param name="horizontalLineFormat">The format of the grid</param>
        /// <param name="horizontalPenFlags">Which of the horizontal grid settings should be applied?</param>
        /// <param name="verticalLineFormat">The format of the grid</param>
        /// <param name="verticalPenFlags">Which of the vertical grid settings should be applied?</param>
        public void FormatSelected
            (
                CellFormat cellFormat,
                CellFormat.UpdateFlags cellUpdateFlags,
                FontDescription.UpdateFlags fontFlags,
                BrushDescription.UpdateFlags brushFlags,
                PenDescription horizontalLineFormat,
                PenDescription.UpdateFlags horizontalPenFlags,
                PenDescription verticalLineFormat, 
                PenDescription.UpdateFlags verticalPenFlags
            )
        {
            // Every member here starts with this check, so a disposed element rejects the call
            // before any transaction is opened; the exception carries the full name of the
            // declaring type, found through reflection.
            if (_disposed)
            {
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
            }

            // Changing members name their transaction; the reading members further down pass null
            // instead.
            Transaction t = _owner.StartAndGetTransaction("TA_FormatSelectedCells");
            
            try
            {
                // The write lock is taken under t before any part is read and covers the whole
                // loop over the parts.
                _owner.WriteLock(t);

                // The false flag marks the event fired before the change; the matching call with
                // true follows once all parts are formatted.
                EventHub.FireEvent(t, this, EventHub.EventType.TableFormatChanged, false);

                int mainKey = GetMainKey();
                // The code treats index 0 as the base part and the following entries as the parts
                // that continue it, walked in order.
                TableElement[] tables = GetTables(mainKey);

                for (int i = 0; i < tables.Length; i++)
                {
                    // A part whose selection is null or empty is skipped, so with nothing selected
                    // anywhere no cell changes but both events are still fired.
                    if (tables[i]._selectedCells != null && tables[i]._selectedCells.Count > 0)
                    {
                        // Each part formats only its own selected cells; all format objects and
                        // flag sets are passed through unchanged together with the transaction.
                        tables[i].FormatSelectedLocalCells_Impl
                            (cellFormat, cellUpdateFlags, fontFlags, brushFlags, 
                            horizontalLineFormat, horizontalPenFlags,
                            verticalLineFormat, verticalPenFlags, t);
                    }
                }

                // Reached only if no part threw, so listeners get the after event only for a
                // completed loop.
                EventHub.FireEvent(t, this, EventHub.EventType.TableFormatChanged, true);

            }
            catch
            {
                // Any failure rolls the transaction back and rethrows the original exception
                // unchanged; the finally block then runs CommitTransaction on both the normal and
                // the exception path.
                _owner.RollbackTransaction();
                throw;
            }
            finally
            {
                _owner.CommitTransaction();
            }
        }


        /// <summary>
        ///     Retrieves the whole horizontal grid format of a given row.
        /// </summary>
        /// <param name="rowNumber">One-based index of the row</param>
        /// <returns></returns>
        public PenDescription GetHorizontalLineFormat(int rowNumber)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
            }

            Transaction t = _owner.StartAndGetTransaction(null);
            try
            {
                _owner.WriteLock(t);
                int mainKey = GetMainKey();

                // Only the lower bound is checked here; an index past the last part is detected
                // when the walk runs out of parts.
                if (rowNumber < 0)
                {
                    throw new ArgumentOutOfRangeException("Err_InvalidRowIndex");
                }

                TableElement[] tables = GetTables(mainKey);

                for (int i = 0; i < tables.Length; i++)
                {
                    if (i == 0)
                    {
                        // The base part covers row numbers 0 through its row count inclusive, the
                        // last one being the line below its last row. Example: with a base part of
                        // 5 rows, row number 5 still resolves in the base part.
                        if (tables[0].RowNumber_Impl >= rowNumber)
                        {
                            // part one (trivial case): row number beyond specific row formats?
                            if (tables[0].ContainsHorizontalLineFormat_Impl(rowNumber))
                            {
                                // A row that has its own line format yields a clone of that
                                // format; otherwise the part's table-wide horizontal line format
                                // is returned.
                                return tables[0].GetHorizontalLineFormat_Impl(rowNumber).Clone();
                            }

                            // part two: within specific row formats -> find the format for this row if available
                            return (tables[0].GetHorizontalTableLineFormat());
                        }

                        // Turns the index into one relative to the next part. Example: with a base
                        // part of 5 rows, row number 7 becomes 2.
                        rowNumber = rowNumber - tables[0].RowNumber_Impl;
                    }
                    else
                    {
                        if (tables[i]._isTitleRepeating)
                        {
                            // In a repeating part local row 0 is the repeated title, so the index
                            // moves past it; together with subtracting the full row count
                            // afterwards, a repeating part uses up its row count minus one.
                            // Example: continuing with 2 and a repeating part of 4 rows, the index
                            // becomes 3, and 4 > 3 selects local row 3 of that part.
                            rowNumber++;
                        }

                        // Later parts use a strict comparison, so an index equal to their row
                        // count moves on to the next part.
                        if (tables[i].RowNumber_Impl > rowNumber)
                        {
                            // part one (trivial case): row number beyond specific row formats?
                            if (tables[i].ContainsHorizontalLineFormat_Impl(rowNumber))
                            {
                                return tables[i].GetHorizontalLineFormat_Impl(rowNumber).Clone();
                            }

                            // part two: within specific row formats -> find the format for this row if available
                            return (tables[i].GetHorizontalTableLineFormat());
                        }

                        // Subtracts the whole row count of this part, title included, which the
                        // increment above has already compensated for.
                        rowNumber = rowNumber - tables[i].RowNumber_Impl;
                    }
                }

                // The index lies beyond the last part.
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


        /// <summary>
        ///     Modifies the settings of the upper horizontal border of a given row or a 
        ///     lower horizontal border of the final row.
        /// </summary>
        /// <param name="rowNumber">The number of the row (zero-based)</param>
        /// <param name="columnNumber">The number of the column (zero-based)</param>
        /// <param name="pen">A PenDescription object</param>
        /// <param name="updateFlags">Indicates which of the settings should be applied</param>
        public void SetSingleHorizontalLineFormat(
            int rowNumber,
            int columnNumber, 
            PenDescription pen,
            PenDescription.UpdateFlags updateFlags)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
            }

            Transaction t = _owner.StartAndGetTransaction("TA_ChangeCellLineFormat");

            try
            {
                _owner.WriteLock(t);

                EventHub.FireEvent(t, this, EventHub.EventType.TableFormatChanged, false);

                if (rowNumber < 0)
                {
                    throw new ArgumentOutOfRangeException("Err_InvalidRowIndex");
                }

                // Columns 0 through _columnWidths.Length + 1 inclusive pass this check.
                if (columnNumber < 0 || columnNumber > _columnWidths.Length + 1)
                {
                    throw new ArgumentOutOfRangeException("Err_InvalidColumnIndex");
                }

                // Stays false only if the walk runs past every part, which is then reported as an
                // invalid row.
                bool tableFound = false;

                int mainKey = GetMainKey();
                TableElement[] tables = GetTables(mainKey);

                for (int i = 0; i < tables.Length; i++)
                {
                    if (i == 0)
                    {
                        // As in GetHorizontalLineFormat, the base part takes row numbers up to and
                        // including its row count, the last one being the line below its last row.
                        if (tables[0].RowNumber_Impl >= rowNumber)
                        {
                            // When the base part repeats its title, row numbers 0 and 1 are the
                            // lines above and below the title row, which each part repeats, so the
                            // same cell key is written to every part to keep the copies alike.
                            if (tables[0].RepeatsTitle && (rowNumber == 0 || rowNumber == 1))
                            {
                                for (int j = 0; j < tables.Length; j++)
                                {
                                    // Packs row and column into one key with the row in the upper
                                    // 32 bits and the column in the lower. Example: row 1, column
                                    // 2 gives 4294967296 + 2 = 4294967298.
                                    long cellKey = ((long) rowNumber << 32) + columnNumber;
                                    tables[j].SetSingleHorizontalLineFormat_Impl(cellKey, pen, updateFlags, t);
                                }
                            }
                            else
                            {
                                long cellKey = ((long) rowNumber << 32) + columnNumber;
                                tables[0].SetSingleHorizontalLineFormat_Impl(cellKey, pen, updateFlags, t);
                            }

                            tableFound = true;
                            break;
                        }

                        // Relative index for the next part; later parts then skip their title row
                        // in the same way as the getters.
                        rowNumber = rowNumber - tables[0].RowNumber_Impl;
                    }
                    else
                    {
                        // This test reads the flag of the current part, as the getters do.
                        if (tables[i]._isTitleRepeating)
                        {
                            rowNumber++;
                        }

                        // Later parts also accept an index equal to their row count, the line
                        // below their last row.
                        if (tables[i].RowNumber_Impl >= rowNumber)
                        {
                            // The key uses the local row of this part. Example: base part of 5
                            // rows, row number 7 becomes 2, then 3 in a repeating part, so with
                            // column 1 the key is 12884901888 + 1 = 12884901889.
                            long cellKey = ((long)rowNumber << 32) + columnNumber;
                            tables[i].SetSingleHorizontalLineFormat_Impl(cellKey, pen, updateFlags, t);

                            tableFound = true;
                            break;
                        }

                        rowNumber = rowNumber - tables[i].RowNumber_Impl;
                    }
                }

                if (!tableFound)
                {
                    throw new ArgumentOutOfRangeException("Err_InvalidRowIndex");
                }

                // Fired only after the format has been stored in a part.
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
        ///     Modifies the element fill for all cells of the (base) table.
        /// </summary>
        /// <param name="brush">Instance of a BrushDescription</param>
        /// <param name="flags">Indicates the settings which should be applied</param>
        public override void SetBrush(BrushDescription brush, BrushDescription.UpdateFlags flags)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
            }

            Transaction t = _owner.StartAndGetTransaction("TA_ChangeElementBrush");
            
            try
            {
                _owner.WriteLock(t);

                // True once any part has a non-empty selection; this chooses between formatting
                // the selection and formatting the whole table.
                bool selection = false;

                int mainKey = GetMainKey();
                TableElement[] tables = GetTables(mainKey);

                int i;
                // Stops scanning at the first part with selected cells, since one is enough to
                // choose the selection path.
                for (i = 0; i < tables.Length; i++)
                {
                    if (tables[i]._selectedCells != null && tables[i]._selectedCells.Count > 0)
                    {
                        selection = true;
                        break;
                    }
                }

                // Only the brush of this format is meant, because only
                // CellFormat.UpdateFlags.Brush is passed on; the default font and the MiddleCenter
                // alignment satisfy the constructor's other arguments.
                CellFormat tableFormat = new CellFormat
                    (
                     FontDescription.CreateDefault(),
                     brush,
                     System.Drawing.ContentAlignment.MiddleCenter
                     );

                if (selection)
                {
                    // Formats the selected cells of every part; font and pen flags are zero and
                    // the pens are defaults, and FormatSelected starts its own transaction and
                    // fires its own events inside this transaction.
                    FormatSelected
                        (
                            tableFormat,
                            CellFormat.UpdateFlags.Brush,
                            0,
                            flags,
                            PenDescription.CreateDefault(),
                            0,
                            PenDescription.CreateDefault(),
                            0
                        );
                }
                else
                {
                    // With no selection anywhere, the brush goes to all cells of the table through
                    // SetTableCellFormat, with zero font flags.
                    SetTableCellFormat(tableFormat, CellFormat.UpdateFlags.Brush, 0, flags);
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


        /// <summary>
        ///     Modifies the font of all cells of the (base) table.
        /// </summary>
        /// <param name="font">Instance of a FontDescription</param>
        /// <param name="flags">Indicates the settings which should be applied</param>
        public void SetFont(FontDescription font, FontDescription.UpdateFlags flags)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
            }

            Transaction t = _owner.StartAndGetTransaction("TA_ChangeElementFont");
            
            try
            {
                _owner.WriteLock(t);

                bool selection = false;

                int mainKey = GetMainKey();
                TableElement[] tables = GetTables(mainKey);

                int i;
                for (i = 0; i < tables.Length; i++)
                {
                    if (tables[i]._selectedCells != null && tables[i]._selectedCells.Count > 0)
                    {
                        selection = true;
                        break;
                    }
                }

                // Mirrors SetBrush: only the font is meant, as only CellFormat.UpdateFlags.Font is
                // passed, and the default brush satisfies the other constructor argument.
                CellFormat tableFormat = new CellFormat
                    (
                     font,
                     BrushDescription.CreateDefault(),
                     System.Drawing.ContentAlignment.MiddleCenter
                     );

                if (selection)
                {
                    // Selection path: brush and pen flags are zero, so only the font settings
                    // chosen by flags are passed on.
                    FormatSelected
                        (
                            tableFormat,
                            CellFormat.UpdateFlags.Font,
                            flags,
                            0,
                            PenDescription.CreateDefault(),
                            0,
                            PenDescription.CreateDefault(),
                            0
                        );
                }
                else
                {
                    // No selection anywhere: the font goes to all cells of the table, with zero
                    // brush flags.
                    SetTableCellFormat(tableFormat, CellFormat.UpdateFlags.Font, flags, 0);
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


        /// <summary>
        ///     Gets and sets the content of the selected cell.
        /// </summary>
        public string Text
        {
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
                }

                Transaction t = _owner.StartAndGetTransaction(null);
                
                try
                {
                    // A read lock is taken because the getter only reads text.
                    _owner.ReadLock(t);

                    int mainKey = GetMainKey();
                    TableElement[] tables = GetTables(mainKey);

                    for (int i = 0; i < tables.Length; i++)
                    {
                        // The first part with a non-empty selection decides; selections in later
                        // parts are not examined.
                        if (tables[i]._selectedCells != null && tables[i]._selectedCells.Count > 0)
                        {
                            // Exactly one selected cell is required; two or more raise
                            // NotSupportedException rather than combining texts.
                            if (tables[i]._selectedCells.Count > 1)
                            {
                                throw new NotSupportedException("Err_MoreThanOneCellSelected");
                            }

                            // The cell position is taken from the first area that
                            // GetSelectedTableAreas returns for this instance.
                            TableArea area = GetSelectedTableAreas()[0];

                            return GetText(area.RowIndex1, area.ColumnIndex2);
                        }
                    }

                    // No part has a selected cell.
                    throw new NotSupportedException("Err_NoCellSelected");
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

                Transaction t = _owner.StartAndGetTransaction("TA_ChangeElementText");
                
                try
                {
                    // Unlike the getter, the setter takes a write lock because it replaces cell
                    // text.
                    _owner.WriteLock(t);

                    int mainKey = GetMainKey();
                    TableElement[] tables = GetTables(mainKey);

                    for (int i = 0; i < tables.Length; i++)
                    {
                        if (tables[i]._selectedCells != null && tables[i]._selectedCells.Count > 0)
                        {
                            if (tables[i]._selectedCells.Count > 1)
                            {
                                throw new NotSupportedException("Err_MoreThanOneCellSelected");
                            }

                            TableArea area = GetSelectedTableAreas()[0];

                            // Replaces the text at the area's first row and first column, then
                            // returns so that the no-selection exception after the loop is not
                            // reached.
                            ReplaceText(area.RowIndex1, area.ColumnIndex1, value);
                            return;
                        }
                    }

                    throw new NotSupportedException("Err_NoCellSelected");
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
        ///     Retrieves the format of a horizontal grid line of a cell.
        /// </summary>
        /// <param name="rowNumber">The number of the row (zero-based)</param>
        /// <param name="columnNumber">The number of the column (zero-based)</param>
        /// <returns></returns>
        public PenDescription GetSingleHorizontalLineFormat(int rowNumber, int columnNumber)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
            }

            Transaction t = _owner.StartAndGetTransaction(null);

            try
            {
                _owner.ReadLock(t);

                int mainKey = GetMainKey();

                if (rowNumber < 0)
                {
                    throw new ArgumentOutOfRangeException("Err_InvalidRowIndex");
                }

                // Only existing column indices, 0 through _columnWidths.Length - 1, are accepted
                // here.
                if (columnNumber < 0 || columnNumber >= _columnWidths.Length)
                {
                    throw new ArgumentOutOfRangeException("Err_InvalidColumnIndex");
                }

                TableElement[] tables = GetTables(mainKey);

                for (int i = 0; i < tables.Length; i++)
                {
                    if (i == 0)
                    {
                        // The comparison is >=, so a row number equal to the base part's row
                        // count reads the line below its last row.
                        if (tables[0].RowNumber_Impl >= rowNumber)
                        {
                            return tables[0].GetHorizontalLineFormat_Impl(rowNumber, columnNumber);
                        }

                        // Relative index for the next part. Example: with a base part of 5 rows,
                        // row number 6 becomes 1.
                        rowNumber = rowNumber - tables[0].RowNumber_Impl;
                    }
                    else
                    {
                        if (tables[i]._isTitleRepeating)
                        {
                            // Moves past the repeated title row of this part, as in
                            // GetHorizontalLineFormat.
                            rowNumber++;
                        }
                        // This comparison is >=, as for the base part.
                        if (tables[i].RowNumber_Impl >= rowNumber)
                        {
                            // Reads the line format at the local row and column of this part.
                            return tables[i].GetHorizontalLineFormat_Impl(rowNumber, columnNumber);
                        }

                        rowNumber = rowNumber - tables[i].RowNumber_Impl;
                    }
                }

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


        /// <summary>
        ///     Modifies the settings of the vertical border on the left side of a given column or the 
        ///     border on the right hand side of the last column.
        /// </summary>
        /// <param name="rowNumber">The number of the row (zero-based)</param>
        /// <param name="columnNumber">The number of the column (zero-based)</param>
        /// <param name="pen">A PenDescription object</param>
        /// <param name="updateFlags">Indicates which of the settings should be applied</param>
        public void SetSingleVerticalLineFormat(
            int rowNumber,
            int columnNumber, 
            PenDescription pen, 
            PenDescription.UpdateFlags updateFlags)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
            }

            Transaction t = _owner.StartAndGetTransaction("TA_ChangeCellLineFormat");
            
            try
            {
                _owner.WriteLock(t);

                EventHub.FireEvent(t, this, EventHub.EventType.TableFormatChanged, false);

                if (rowNumber < 0)
                {
                    throw new ArgumentOutOfRangeException("Err_InvalidRowIndex");
                }

                // Columns 0 through _columnWidths.Length inclusive pass; the value equal to the
                // length addresses the border to the right of the last column.
                if (columnNumber < 0 || columnNumber > _columnWidths.Length)
                {
                    throw new ArgumentOutOfRangeException("Err_InvalidColumnIndex");
                }

                // Set once a part has taken the format.
                bool tableFound = false;

                int mainKey = GetMainKey();
                TableElement[] mainAndRepeated = GetTables(mainKey);

                for (int i = 0; i < mainAndRepeated.Length; i++)
                {
                    if (i == 0)
                    {
                        // Vertical lines belong to existing rows, so the base part takes only row
                        // numbers below its row count, unlike the horizontal setter.
                        if (mainAndRepeated[0].RowNumber_Impl > rowNumber)
                        {
                            // When the base part repeats its title, row 0 is the title row; its
                            // vertical lines are set in every part so the repeated titles stay
                            // alike.
                            if (mainAndRepeated[0].RepeatsTitle && rowNumber == 0)
                            {
                                // special case: the first line of the repeated second table is also repeated
                                for (int j = 0; j < mainAndRepeated.Length; j++)
                                {
                                    // With row 0 the key reduces to the column number. Example:
                                    // column 3 gives key 3.
                                    long cellKey = ((long)rowNumber << 32) + columnNumber;

                                    // as rowNumber is always 0 here, this loop affects all 
                                    // tables in the set mainAndRepeated
                                    mainAndRepeated[j].SetSingleVerticalLineFormat_Impl(cellKey, pen, updateFlags, t);
                                }
                            }
                            else
                            {
                                long cellKey = ((long)rowNumber << 32) + columnNumber;
                                mainAndRepeated[0].SetSingleVerticalLineFormat_Impl(cellKey, pen, updateFlags, t);
                            }

                            tableFound = true;
                            break;
                        }

                        // Relative index for the next part; a later repeating part then skips its
                        // title row.
                        rowNumber = rowNumber - mainAndRepeated[0].RowNumber_Impl;
                    }
                    else
                    {
                        if (mainAndRepeated[i]._isTitleRepeating)
                        {
                            rowNumber++;
                        }

                        // Strict comparison again, so only real rows of this part are accepted.
                        if (mainAndRepeated[i].RowNumber_Impl > rowNumber)
                        {
                            // Local key in this part. Example: base part of 5 rows and a repeating
                            // part; row number 6 becomes 1, then 2, so with column 1 the key is
                            // 8589934592 + 1 = 8589934593.
                            long cellKey = ((long)rowNumber << 32) + columnNumber;
                            mainAndRepeated[i].SetSingleVerticalLineFormat_Impl(cellKey, pen, updateFlags, t);

                            tableFound = true;
                            break;
                        }

                        rowNumber = rowNumber - mainAndRepeated[i].RowNumber_Impl;
                    }
                }

                if (!tableFound)
                {
                    throw new ArgumentOutOfRangeException("Err_InvalidRowIndex");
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
        ///    Retrieves the format of a vertical grid line of a cell.
        /// </summary>
        /// <param name="rowNumber">The number of the row (zero-based)</param>
        /// <param name="columnNumber">The number of the column (zero-based)</param>
        /// <returns></returns>
        public PenDescription GetSingleVerticalLineFormat(int rowNumber, int columnNumber)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
            }

            Transaction t = _owner.StartAndGetTransaction(null);
            
            try
            {
                _owner.ReadLock(t);

                // find the table in which the row or column request lies (in case of a table split)
                int mainKey = GetMainKey();

                if (rowNumber < 0)
                {
                    throw new ArgumentOutOfRangeException("Err_InvalidRowIndex");
                }

                // Same column range as the vertical setter: 0 through _columnWidths.Length.
                if (columnNumber < 0 || columnNumber > _columnWidths.Length)
                {
                    throw new ArgumentOutOfRangeException("Err_InvalidColumnIndex");
                }

                TableElement[] tables = GetTables(mainKey);

                for (int i = 0; i < tables.Length; i++)
                {
                    if (i == 0)
                    {
                        // Same strict row ranges as the vertical setter, so a read finds the part
                        // that a write with the same arguments went to.
                        if (tables[0].RowNumber_Impl > rowNumber)
                        {
                            // Returns a clone of the stored format for the local row and column.
                            return tables[0].GetVerticalLineFormat_Impl(rowNumber, columnNumber).Clone();
                        }

                        rowNumber = rowNumber - tables[0].RowNumber_Impl;
                    }
                    else
                    {
                        // Moves past the repeated title row of this part.
                        if (tables[i]._isTitleRepeating)
                        {
                            rowNumber++;
                        }

                        if (tables[i].RowNumber_Impl > rowNumber)
                        {
                            return tables[i].GetVerticalLineFormat_Impl(rowNumber, columnNumber).Clone();
                        }

                        rowNumber = rowNumber - tables[i].RowNumber_Impl;
                    }
                }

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


        /// <summary>
        ///     Removes a set of columns from the table. The length of the shortest row is
        ///     clipped accordingly.
        /// </summary>
        /// <param name="columnIndices">A zero-based list of column indices</param>
        public void RemoveColumns(int[] columnIndices)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
            }

            // In a transposed table outside the DynamicByLayer and LayerAndSelection modes, the
            // indices go unchanged to RemoveRows, which does all checks and opens its own
            // transaction; nothing more happens here.
            if (_isTransposed &&
                _dataSourceMode != TableDataSourceMode.DynamicByLayer &&
                _dataSourceMode != TableDataSourceMode.LayerAndSelection)
            {
                RemoveRows(columnIndices);
                return;
            }

            Transaction t = _owner.StartAndGetTransaction("TA_RemoveTableColumns");

            try
            {
                _owner.WriteLock(t);

                // A null array is reported as an invalid index list inside the transaction, so it
                // is rolled back.
                if (columnIndices == null)
                {
                    throw new ArgumentOutOfRangeException("Err_InvalidColumnIndices");
                }

                // An empty list changes nothing; returning here still passes through the finally
                // block and commits the empty transaction.
                if (columnIndices.Length == 0)
                {
                    return;
                }

                // Array.Sort orders the caller's array in place; the checks below and the removal
                // order depend on ascending order.
                Array.Sort(columnIndices);

                // At least one column must remain: a list as long as the column count or longer is
                // rejected.
                if (columnIndices.Length >= _columnWidths.Length)
                {
                    throw new ArgumentOutOfRangeException("Err_InvalidColumnIndices");
                }

                // After sorting, checking the first and last entries bounds every entry. Example:
                // with 5 columns, {4, 0} sorts to {0, 4} and passes, while {5, 1} sorts to {1, 5}
                // and fails.
                if (columnIndices[0] < 0 || columnIndices[columnIndices.Length - 1] >= _columnWidths.Length)
                {
                    throw new ArgumentOutOfRangeException("Err_InvalidColumnIndices");
                }

                // Duplicates end up next to each other after sorting, so comparing neighbours
                // finds every one.
                for (int i = 1; i < columnIndices.Length; i++)
                {
                    if (columnIndices[i] == columnIndices[i - 1])
                    {
                        throw new ArgumentOutOfRangeException("Err_InvalidColumnIndices");
                    }
                }

                // Removing columns changes content, so ContentDataChanged is fired here rather
                // than TableFormatChanged.
                EventHub.FireEvent(t, this, EventHub.EventType.ContentDataChanged, false);

                // finally remove the chosen columns
                int mainKey = GetMainKey();
                TableElement[] tables = GetTables(mainKey);

                // the following code only removes columns; it does not handle grid lines
                for (int i = 0; i < tables.Length; i++)
                {
                    if (i == 0)
                    {
                        // Columns are removed from the highest index down so the lower indices
                        // still point at the intended columns. Example: removing {1, 3} from 5
                        // columns removes 3 first; removing 1 first would move old column 3 to
                        // index 2.
                        for (int j = columnIndices.Length - 1; j >= 0; j--)
                        {
                            int removeColumn = columnIndices[j];

                            tables[0].RemoveColumn_Impl(removeColumn, t);
                        }
                    }
                    else
                    {
                        // Each later part loses the same column indices in the same order, so all
                        // parts keep the same column layout.
                        for (int j = columnIndices.Length - 1; j >= 0; j--)
                        {
                            int removeColumn = columnIndices[j];
                            
                            tables[i].RemoveColumn_Impl(removeColumn, t);
                        }
                    }
                }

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


        /// <summary>
        ///     Removes a set of rows from the table. The height of the result table may
        ///     shrink.
        /// </summary>
        /// <param name="rowIndices">A set of zero-based row indices</param>
        public void RemoveRows(int[] rowIndices)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
            }

            Transaction t = _owner.StartAndGetTransaction("TA_RemoveTableRows");

            try
            {
                _owner.WriteLock(t);

                // Rows can be removed from a non-transposed table only in the All and
                // Selection modes. A transposed table reaches this point through
                // RemoveColumns.
                if (_isTransposed == false &&
                    _dataSourceMode != TableDataSourceMode.DynamicByLayer &&
                    _dataSourceMode != TableDataSourceMode.LayerAndSelection)
                {
                    throw new InvalidOperationException("Err_TableBoundToLayer");
                }

                if (rowIndices == null)
                {
                    throw new ArgumentOutOfRangeException("Err_InvalidRowIndices");
                }

                if (rowIndices.Length == 0)
                {
                    // Empty list: nothing is removed, and the transaction is committed in the
                    // finally block.
                    return;
                }

                // Sorts the caller's array in place; the walk below consumes indices from the
                // largest down.
                Array.Sort(rowIndices);

                int mainKey = GetMainKey();
                TableElement[] tables = GetTables(mainKey);
                // The base part's GetRowCount is taken as the logical row count of the whole table
                // and also seeds the running start offset of the parts during the walk.
                int newTableHeight = tables[0].GetRowCount();

                // At least one row must remain.
                if (rowIndices.Length >= newTableHeight)
                {
                    throw new ArgumentOutOfRangeException("Err_InvalidRowIndices");
                }

                // With the array sorted, the first and last entries bound all indices against the
                // logical row count.
                if (rowIndices[0] < 0 || rowIndices[rowIndices.Length - 1] >= newTableHeight)
                {
                    throw new ArgumentOutOfRangeException("Err_InvalidRowIndices");
                }

                // Equal neighbours after sorting are duplicates.
                for (int i = 1; i < rowIndices.Length; i++)
                {
                    if (rowIndices[i] == rowIndices[i - 1])
                    {
                        throw new ArgumentOutOfRangeException("Err_InvalidRowIndices");
                    }
                }

                EventHub.FireEvent(t, this, EventHub.EventType.ContentDataChanged, false);

                // work through the existing splitted tables from the last to the first one
                // remove rows that lie public in the current range (incl. repeated first line)
                // this has also to consider the new table height for all tables with a repeated title

                int currentRowIndex = rowIndices.Length - 1;
                // Two cursors run backwards together, currentRowIndex over the sorted indices and
                // tableIndex over the parts, so each part removes the highest indices that fall
                // into it before the walk moves to the part before it.
                int tableIndex = tables.Length - 1;

                while (currentRowIndex >= 0 && tableIndex >= 0)
                {
                    // The base part is handled last and removes the remaining indices below its
                    // row count at their unchanged positions, because its logical and local rows
                    // coincide.
                    if (tableIndex == 0)
                    {
                        // base table
                        while (currentRowIndex >= 0 && tables[0].RowNumber_Impl > rowIndices[currentRowIndex])
                        {
                            tables[0].RemoveRow_Impl(rowIndices[currentRowIndex], t);
                            currentRowIndex--;
                        }
                    }
                    else
                    {
                        // all subsequent tables

                        int subtractor;
                        // subtractor is the number of data rows of this part; a repeating part's
                        // title row is not counted in the logical rows.
                        if (tables[tableIndex]._isTitleRepeating)
                        {
                            subtractor = tables[tableIndex].RowNumber_Impl - 1;
                        }
                        else
                        {
                            subtractor = tables[tableIndex].RowNumber_Impl;
                        }

                        // newTableHeight now holds the logical index of this part's first data
                        // row. Example: total 8 rows, base part 5 rows, last part repeating with 4
                        // rows: 8 - 3 = 5.
                        newTableHeight = newTableHeight - subtractor;

                        if (tables[tableIndex]._isTitleRepeating)
                        {
                            // An index belongs to this part if it is at or above the part's first
                            // logical row and its offset is below the data row count; since rows
                            // go from the highest index down, the shrinking row count still
                            // exceeds the offsets still waiting.
                            while (currentRowIndex >= 0 && 
                                rowIndices[currentRowIndex] >= newTableHeight && 
                                tables[tableIndex].RowNumber_Impl - 1 > rowIndices[currentRowIndex] - newTableHeight)
                            {
                                // The local row is the offset plus one for the title. Example:
                                // with start 5, logical row 6 is local row 2, as the title is 0
                                // and logical row 5 is 1.
                                tables[tableIndex].RemoveRow_Impl(
                                    rowIndices[currentRowIndex] - newTableHeight + 1, t);
                                currentRowIndex--;
                            }
                        }
                        else
                        {
                            while (currentRowIndex >= 0 && 
                                rowIndices[currentRowIndex] >= newTableHeight && 
                                tables[tableIndex].RowNumber_Impl > rowIndices[currentRowIndex] - newTableHeight)
                            {
                                // Without a title row the offset is already the local row.
                                tables[tableIndex].RemoveRow_Impl(
                                    rowIndices[currentRowIndex] - newTableHeight, t);
                                currentRowIndex--;
                            }
                        }

                        // Moves to the previous part; the base part does not advance tableIndex,
                        // as it is handled last.
                        tableIndex--;
                    }
                }

                // The "after" event here is ContentDataChanged, matching the "before" event.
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


        /// <summary>
        ///     Inserts a set of rows into the table. An optional switch for inserting a repeated title
        ///     is not available for this version (13.0).
        /// </summary>
        /// <param name="rowIndex">Zero-based insert index</param>
        /// <param name="rowContent">Contains for each new row the text of each cell</param>
        public void InsertRows(int rowIndex, List<string[]> rowContent)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
            }

            Transaction t = _owner.StartAndGetTransaction("TA_InsertTableRows");

            try
            {
                _owner.WriteLock(t);

                // Row insertion is accepted only in the DynamicByLayer and LayerAndSelection
                // modes.
                if (_dataSourceMode != TableDataSourceMode.DynamicByLayer &&
                    _dataSourceMode != TableDataSourceMode.LayerAndSelection)
                {
                    throw new InvalidOperationException("Err_TableBoundToLayer");
                }

                // condition explicitly without checking for rowIndex
                if (rowContent == null || rowContent.Count == 0)
                {
                    throw new ArgumentOutOfRangeException("Err_InvalidContentLength");
                }

                // Every new row must hold exactly one string per column of this instance.
                foreach (string[] row in rowContent)
                {
                    if (row.Length != _columnWidths.Length)
                    {
                        throw new ArgumentOutOfRangeException("Err_InvalidContentLength");
                    }
                }

                int mainKey = GetMainKey();
                TableElement[] tables = GetTables(mainKey);

                // rowIndex may equal the logical row count, which appends after the last row; only
                // values above it or below zero are rejected.
                if (rowIndex > tables[0].GetRowCount() || rowIndex < 0)
                {
                    throw new ArgumentOutOfRangeException("Err_InvalidRowIndex");
                }

                EventHub.FireEvent(t, this, EventHub.EventType.ContentDataChanged, false);

                int i;
                for (i = 0; i < tables.Length; i++)
                {
                    if (i == 0)
                    {
                        // The base part takes an index within its rows, or one equal to its row
                        // count when the table has no further parts, which appends to it.
                        if (tables[0].RowNumber_Impl > rowIndex || 
                           (tables.Length == 1 && tables[0].RowNumber_Impl == rowIndex))
                        {
                            tables[0].InsertRows_Impl(rowIndex, rowContent, t);
                            break;
                        }
                        // Relative index for the next part; base rows have no title offset.
                        rowIndex = rowIndex - tables[0].RowNumber_Impl;
                    }
                    else
                    {
                        // In a repeating part, the data rows are the part's row count minus one.
                        // Only the last part accepts an index equal to its data row count, so that
                        // appending lands at its end. This test uses the flag of the current
                        // part.
                        if ((tables[i]._isTitleRepeating && tables[i].RowNumber_Impl - 1 > rowIndex) ||
                            (!tables[i]._isTitleRepeating && tables[i].RowNumber_Impl > rowIndex) ||
                            (i == (tables.Length - 1) && 
                             ((tables[i]._isTitleRepeating && tables[i].RowNumber_Impl - 1 == rowIndex) ||
                              (!tables[i]._isTitleRepeating && tables[i].RowNumber_Impl == rowIndex))))
                        {                        
                            // In a repeating part local row 0 is the title, so the local insert
                            // index is one higher. Example: base part of 5 rows and last part
                            // repeating with 4 rows; appending at 8 becomes 3 after the base,
                            // equals the 3 data rows, and inserts at local 4, the end of the part.
                            if (tables[i]._isTitleRepeating)
                            {
                                tables[i].InsertRows_Impl(rowIndex + 1, rowContent, t);
                            }
                            else
                            {
                                tables[i].InsertRows_Impl(rowIndex, rowContent, t);
                            }
                            break;
                        }
                        if (tables[i]._isTitleRepeating)
                        {
                            // A repeating part uses up its row count minus its title row.
                            rowIndex = rowIndex - tables[i].RowNumber_Impl + 1;
                        }
                        else
                        {
                            rowIndex = rowIndex - tables[i].RowNumber_Impl;
                        }
                    }
                }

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


        /// <summary>
        ///     Inserts a set of columns into the table. An optional switch for inserting a repeated title
        ///     is not available for this version (13.0).
        /// </summary>
        /// <param name="columnIndex">Zero-based insert index</param>
        /// <param name="columnContent">Contains for each new column the text of each cell</param>
        public void InsertColumns(int columnIndex, List<string[]> columnContent)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
            }

            Transaction t = _owner.StartAndGetTransaction("TA_InsertTableColumns");
            
            try
            {
                _owner.WriteLock(t);

                if (_dataSourceMode != TableDataSourceMode.DynamicByLayer &&
                    _dataSourceMode != TableDataSourceMode.LayerAndSelection)
                {
                    throw new InvalidOperationException("Err_TableBoundToLayer");
                }

                // columnIndex may equal the column count, which appends after the last column.
                if (columnIndex > _columnWidths.Length)
                {
                    throw new ArgumentOutOfRangeException("Err_InvalidColumnIndex");
                }

                if (columnContent == null || columnContent.Count == 0)
                {
                    throw new ArgumentOutOfRangeException("Err_InvalidContentLength");
                }

                int mainKey = GetMainKey();
                TableElement[] tables = GetTables(mainKey);

                // Every new column must supply one string per logical row of the whole table; it
                // is then split across the parts.
                foreach (string[] column in columnContent)
                {
                    if (column.Length != tables[0].GetRowCount())
                    {
                        throw new ArgumentOutOfRangeException("Err_InvalidContentLength");
                    }
                }

                EventHub.FireEvent(t, this, EventHub.EventType.ContentDataChanged, false);

                // currentRow is the logical row at which the next part's slice starts.
                int currentRow = 0;
                // One list instance is used for all parts: filled for the base part, then cleared
                // and refilled for each later part before its InsertColumns_Impl call.
                List<string[]> columnContentForTable = new List<string[]>();

                for (int i = 0; i < tables.Length; i++)
                {
                    if (i == 0)
                    {
                        for (var j = 0; j < columnContent.Count; j++)
                        {
                            // The base part gets the first RowNumber_Impl entries of each new
                            // column.
                            var partialContent = new string[tables[0].RowNumber_Impl];

                            for (var k = 0; k < tables[0].RowNumber_Impl; k++)
                            {
                                partialContent[k] = columnContent[j][k];
                            }
                            columnContentForTable.Add(partialContent);
                        }
                        currentRow = tables[0].RowNumber_Impl;
                        // Every part inserts at the same column index so all parts keep the same
                        // column layout.
                        tables[0].InsertColumns_Impl(columnIndex, columnContentForTable, t);
                    }
                    else
                    {
                        // Removes the previous part's slices before this part's are built.
                        columnContentForTable.Clear();

                        for (var j = 0; j < columnContent.Count; j++)
                        {
                            // Each slice has this part's full row count, title row included.
                            var partialContent = new string[tables[i].RowNumber_Impl];
                            for (var k = 0; k < tables[i].RowNumber_Impl; k++)
                            {
                                if (tables[i]._isTitleRepeating)
                                {
                                    if (k == 0)
                                    {
                                        // The repeated title cell copies entry 0, the column's
                                        // first logical row.
                                        partialContent[k] = columnContent[j][0];
                                    }
                                    else
                                    {
                                        // Data rows start at local row 1. Example: base part of 5
                                        // rows and a repeating part of 4 rows: local rows 1 to 3
                                        // take entries 5 to 7.
                                        partialContent[k] = columnContent[j][currentRow + k - 1];
                                    }
                                }
                                else
                                {
                                    // Without a title row, local row k takes entry currentRow + k.
                                    partialContent[k] = columnContent[j][currentRow + k];
                                }
                            }
                            columnContentForTable.Add(partialContent);
                        }
                        // This test reads the flag of each part, as the slicing above does.
                        if (tables[i]._isTitleRepeating)
                        {
                            // Advances by the data rows only: in the example above 5 + 4 - 1 = 8,
                            // the full length of each new column.
                            currentRow = currentRow + tables[i].RowNumber_Impl - 1;
                        }
                        else
                        {
                            currentRow = currentRow + tables[i].RowNumber_Impl;
                        }
                        tables[i].InsertColumns_Impl(columnIndex, columnContentForTable, t);
                    }
                }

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


        /// <summary>
        ///     Updates the auto-generated content of the selected cells.
        /// </summary>
        public void UpdateSelection()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
            }

            // Only a table in Selection mode can be updated; the mode is checked before a
            // transaction is opened, so a wrong mode leaves no transaction behind.
            if (_dataSourceMode != TableDataSourceMode.Selection)
            {
                throw new InvalidOperationException("Err_WrongTableMode");
            }

            Transaction t = _owner.StartAndGetTransaction("TA_UpdateSelectionTable");
            
            try
            {
                _owner.WriteLock(t);

                int tableKey = GetMainKey();

                EventHub.FireEvent(t, this, EventHub.EventType.ContentDataChanged, false);

                // Looks up the element under the main key in this page's section and casts it to
                // TableElement; the flag is set on that element, which need not be this instance.
                TableElement tableForUpdate = (TableElement)_page.Section.FindElement(tableKey);
                // Only the flag is set here; no cell content is rebuilt within this method.
                tableForUpdate._updateSelection = true;


                // Fired after the flag is set, pairing the before event above.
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


        #endregion
    }
}
