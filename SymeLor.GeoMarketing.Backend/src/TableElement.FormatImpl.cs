/*
 * Keeps the formatting, text and hit testing of a table layout element. Cell formats and pens are
 * stored once in the palettes _cellFormatTypes and _lineFormatTypes and referenced by index at
 * several levels: a table default, per-row or per-column arrays where -1 means unset, and
 * dictionaries of single-cell overrides keyed by (row << 32) + column. Lookups try the most
 * specific level first. Edits either replace a value (all update flags -1), do nothing (flags 0),
 * or merge the new parts into the resolved base with Update and store the palette number of the
 * result. Most mutating methods act only when a Transaction is supplied and save a memento before
 * writing. The geometry helpers map points to rows, columns, cells and selection modes, with y
 * falling from _rect.Top toward _rect.Bottom.
 */
namespace SymeLor.GeoMarketing.Backend
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using SymeLor.GeoMarketing.Compatibility;
    using SymeLor.GeoMarketing.Filters;
    using SymeLor.GeoMarketing.Interfaces;
    using SymeLor.GeoMarketing.Shared;

    public partial class TableElement : FilledLayoutElement, ITableElement
    {
        /// <summary>
        /// Formats every selected cell and the border lines around it. The cell format is replaced
        /// only when the cell, font and brush flags are all -1. It is merged when cellUpdateFlags
        /// is nonzero. Otherwise it is left alone, even if font or brush flags are set. Horizontal
        /// and vertical lines are handled independently with their own flags, using the same -1 / 0
        /// / merge convention.
        /// </summary>
        private void FormatSelectedLocalCells_Impl(CellFormat cellFormat, CellFormat.UpdateFlags cellUpdateFlags, FontDescription.UpdateFlags fontFlags, BrushDescription.UpdateFlags brushFlags, PenDescription horizontalLineFormat, PenDescription.UpdateFlags horizontalPenFlags, PenDescription verticalLineFormat, PenDescription.UpdateFlags verticalPenFlags, Transaction ta)
        {
            // With nothing selected there is nothing to format, and no memento is recorded.
            if (_selectedCells == null || _selectedCells.Count == 0)
            {
                return;
            }

            if (ta != null)
            {
                // The memento is taken before any dictionary is written, so the whole batch of
                // cell and line changes can be restored as one step.
                ta.SaveObjectMemento(this);

                // The palette numbers of the incoming formats are resolved once, before the loop;
                // only the full-replacement branches below use them.
                int horizontalLineFormatNumber = this.GetLineFormatNumber_Impl(horizontalLineFormat);
                int verticalLineFormatNumber = this.GetLineFormatNumber_Impl(verticalLineFormat);
                int cellFormatNumber = this.GetCellFormatNumber_Impl(cellFormat);

                // Each key packs the row in the high 32 bits and the column in the low 32 bits.
                // For example, row 2 column 3 is 8589934595, so key >> 32 gives 2 and (int)key
                // gives 3.
                foreach (long key in _selectedCells.Keys)
                {
                    // update cell format
                    if (cellUpdateFlags == (CellFormat.UpdateFlags)(-1) && fontFlags == (FontDescription.UpdateFlags)(-1) && brushFlags == (BrushDescription.UpdateFlags)(-1))
                    {
                        // For a full replacement the cell simply points at the incoming format's
                        // number, dropping whatever it inherited from its row, column or the
                        // table.
                        this._singleCellFormats[key] = cellFormatNumber;
                    }
                    else if (cellUpdateFlags != (CellFormat.UpdateFlags)0)
                    {
                        // For a partial update, the format the cell shows now is resolved with the
                        // same precedence as GetCellFormatNumber_Impl(row, column): own override,
                        // row, column, then table default. Only the flagged parts are then merged
                        // into it.
                        int baseFormatNumber = -1;

                        if (this._singleCellFormats.ContainsKey(key))
                        {
                            baseFormatNumber = this._singleCellFormats[key];
                        }
                        else if (this._rowCellFormats[((int)(key >> 32))] > -1)
                        {
                            baseFormatNumber = this._rowCellFormats[((int)(key >> 32))];
                        }
                        else if (this._columnCellFormats[((int)key)] > -1)
                        {
                            baseFormatNumber = this._columnCellFormats[((int)key)];
                        }
                        else
                        {
                            baseFormatNumber = this._tableCellFormat;
                        }

                        // The merged result is stored as a single-cell override, so lookups for
                        // this cell take it ahead of any row or column format.
                        CellFormat baseFormat = this.GetCellFormat_Impl(baseFormatNumber);
                        CellFormat futureFormat = baseFormat.Update(cellFormat, cellUpdateFlags, fontFlags, brushFlags);
                        this._singleCellFormats[key] = this.GetCellFormatNumber_Impl(futureFormat);
                    }

                    // update line format
                    if (horizontalPenFlags == (PenDescription.UpdateFlags)(-1))
                    {
                        // A full pen replacement writes both horizontal lines of the cell: the one
                        // stored under its own key and the one under the key of the same column
                        // one row further.
                        this._singleHorizontalLineFormats[key] = horizontalLineFormatNumber;

                        // Adding 0x100000000 (1 << 32) raises the row part by one and keeps the
                        // column, so row 2 column 3 becomes row 3 column 3.
                        Int64 nextRowCellKey = key + 0x100000000;
                        this._singleHorizontalLineFormats[nextRowCellKey] = horizontalLineFormatNumber;
                    }
                    else if (horizontalPenFlags != (PenDescription.UpdateFlags)0)
                    {
                        // lower border
                        int baseFormatNumber = -1;

                        // Same fallback as GetHorizontalLineFormatNumber_Impl: own override, then
                        // the row-wide line format, then the table default. Horizontal lines have
                        // no column level.
                        if (this._singleHorizontalLineFormats.ContainsKey(key))
                        {
                            baseFormatNumber = this._singleHorizontalLineFormats[key];
                        }
                        else if (this._horizontalLineFormats[((int)(key >> 32))] > -1)
                        {
                            baseFormatNumber = this._horizontalLineFormats[((int)(key >> 32))];
                        }
                        else
                        {
                            baseFormatNumber = this._horizontalTableLineFormat;
                        }

                        PenDescription baseFormat = this.GetLineFormat_Impl(baseFormatNumber);
                        PenDescription futureFormat = baseFormat.Update(horizontalLineFormat, horizontalPenFlags);
                        // Only the flagged pen properties change; the rest keep the values of the
                        // resolved base line.
                        this._singleHorizontalLineFormats[key] = this.GetLineFormatNumber_Impl(futureFormat);

                        // upper border
                        Int64 nextRowCellKey = key + 0x100000000;
                        baseFormatNumber = -1;

                        // The neighbouring line is resolved with its own row index, so a row-level
                        // format on the next row is kept as the base before merging.
                        if (this._singleHorizontalLineFormats.ContainsKey(nextRowCellKey))
                        {
                            baseFormatNumber = this._singleHorizontalLineFormats[nextRowCellKey];
                        }
                        else if (this._horizontalLineFormats[((int)(nextRowCellKey >> 32))] > -1)
                        {
                            baseFormatNumber = this._horizontalLineFormats[((int)(nextRowCellKey >> 32))];
                        }
                        else
                        {
                            baseFormatNumber = this._horizontalTableLineFormat;
                        }

                        baseFormat = this.GetLineFormat_Impl(baseFormatNumber);
                        futureFormat = baseFormat.Update(horizontalLineFormat, horizontalPenFlags);
                        this._singleHorizontalLineFormats[nextRowCellKey] = this.GetLineFormatNumber_Impl(futureFormat);
                    }

                    if (verticalPenFlags == (PenDescription.UpdateFlags)(-1))
                    {
                        // Vertical lines mirror this: key is the cell's own line and key + 1 is
                        // the line of the next column in the same row.
                        this._singleVerticalLineFormats[key] = verticalLineFormatNumber;
                        this._singleVerticalLineFormats[key + 0x1] = verticalLineFormatNumber;
                    }
                    else if (verticalPenFlags != (PenDescription.UpdateFlags)0)
                    {
                        // left border
                        int baseFormatNumber = -1;

                        // Fallback for vertical lines is own override, then the column-wide format
                        // indexed by the low 32 bits, then the table default. There is no row
                        // level.
                        if (this._singleVerticalLineFormats.ContainsKey(key))
                        {
                            baseFormatNumber = this._singleVerticalLineFormats[key];
                        }
                        else if (this._verticalLineFormats[((int)key)] > -1)
                        {
                            baseFormatNumber = this._verticalLineFormats[((int)key)];
                        }
                        else
                        {
                            baseFormatNumber = this._verticalTableLineFormat;
                        }

                        PenDescription baseFormat = this.GetLineFormat_Impl(baseFormatNumber);
                        PenDescription futureFormat = baseFormat.Update(verticalLineFormat, verticalPenFlags);
                        this._singleVerticalLineFormats[key] = this.GetLineFormatNumber_Impl(futureFormat);

                        // right border
                        baseFormatNumber = -1;

                        // For the line at key + 1 the column index is (int)key + 1, one past the
                        // cell's column. So _verticalLineFormats must hold an entry for the
                        // trailing line after the last column.
                        if (this._singleVerticalLineFormats.ContainsKey(key + 0x1))
                        {
                            baseFormatNumber = this._singleVerticalLineFormats[key + 0x1];
                        }
                        else if (this._verticalLineFormats[((int)key + 1)] > -1)
                        {
                            baseFormatNumber = this._verticalLineFormats[((int)key + 1)];
                        }
                        else
                        {
                            baseFormatNumber = this._verticalTableLineFormat;
                        }

                        baseFormat = this.GetLineFormat_Impl(baseFormatNumber);
                        futureFormat = baseFormat.Update(verticalLineFormat, verticalPenFlags);
                        this._singleVerticalLineFormats[key + 0x1] = this.GetLineFormatNumber_Impl(futureFormat);
                    }
                }
            }
        }

        /// <summary>
        /// Resets every column-level vertical line format to -1, so lookups fall through to
        /// _verticalTableLineFormat. No memento is saved here; callers that need undo save it
        /// first, as SetLocalTableLineFormat_Impl does.
        /// </summary>
        private void ClearVerticalLineFormats_Impl()
        {
            for (int i = 0; i < _verticalLineFormats.Length; i++)
            {
                _verticalLineFormats[i] = -1;
            }
        }

        /// <summary>
        /// Resets every row-level horizontal line format to -1, so lookups fall through to
        /// _horizontalTableLineFormat. Like the vertical variant, this takes no transaction.
        /// </summary>
        private void ClearHorizontalLineFormats_Impl()
        {
            for (int i = 0; i < _horizontalLineFormats.Length; i++)
            {
                _horizontalLineFormats[i] = -1;
            }
        }

        /// <summary>
        /// Returns the Clone of the palette entry at that index; callers then call Update on the
        /// result rather than on the entry itself. The number must be a valid index; callers here
        /// pass only values already checked against -1, or the table default.
        /// </summary>
        private CellFormat GetCellFormat_Impl(int cellFormatNumber)
        {
            return _cellFormatTypes[cellFormatNumber].Clone();
        }

        /// <summary>
        /// Returns the Clone of the pen at that palette index, under the same precondition as
        /// GetCellFormat_Impl.
        /// </summary>
        private PenDescription GetLineFormat_Impl(int lineFormatNumber)
        {
            return _lineFormatTypes[lineFormatNumber].Clone();
        }

        /// <summary>
        /// Linear search by IsEqual that returns the first matching palette index, or -1 when the
        /// format is not stored. Its cost grows with the palette size.
        /// </summary>
        private int FindCellFormatNumber_Impl(CellFormat format)
        {
            for (int i = 0; i < _cellFormatTypes.Count; i++)
            {
                if (format.IsEqual(_cellFormatTypes[i]))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Linear search by Equals over the pen palette; returns the first matching index or -1.
        /// </summary>
        private int FindLineFormatNumber_Impl(PenDescription pen)
        {
            for (int i = 0; i < _lineFormatTypes.Count; i++)
            {
                if (pen.Equals(_lineFormatTypes[i]))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Resolves the effective cell format number: single-cell override, then row, then column,
        /// then table default. Example: row 1 column 4 with no override, _rowCellFormats[1] = -1
        /// and _columnCellFormats[4] = 2 returns 2.
        /// </summary>
        private int GetCellFormatNumber_Impl(int rowNumber, int columnNumber)
        {
            long cell = (((long)rowNumber << 32) + ((long)columnNumber));
            if (_singleCellFormats.ContainsKey(cell))
            {
                return _singleCellFormats[cell];
            }

            if (_rowCellFormats[rowNumber] > -1)
            {
                return _rowCellFormats[rowNumber];
            }

            if (_columnCellFormats[columnNumber] > -1)
            {
                return _columnCellFormats[columnNumber];
            }

            return _tableCellFormat;
        }
        
        /// <summary>
        /// Effective horizontal line: single override, then row, then table default. columnNumber
        /// only serves to build the dictionary key.
        /// </summary>
        private int GetHorizontalLineFormatNumber_Impl(int rowNumber, int columnNumber)
        {
            long cell = (((long)rowNumber << 32) + ((long)columnNumber));
            
            if (_singleHorizontalLineFormats.ContainsKey(cell))
            {
                return _singleHorizontalLineFormats[cell];
            }

            if (_horizontalLineFormats[rowNumber] > -1)
            {
                return _horizontalLineFormats[rowNumber];
            }

            return _horizontalTableLineFormat;
        }

        /// <summary>
        /// Swaps the statistic keys in _objectKeys. Existing entries that are negative and pass
        /// IsStatisticKey are removed, then the given keys are appended at the end. Walking
        /// backward keeps RemoveAt from shifting entries not yet visited. A null argument only
        /// removes, and a missing list is created empty. Other keys keep their positions.
        /// </summary>
        private void ChangeStatisticKeys(int[] statisticKeys)
        {
            if(_objectKeys != null)
            {
                for(int i = _objectKeys.Count - 1; i >= 0; i--)
                {
                    if(_objectKeys[i] < 0 && IsStatisticKey(_objectKeys[i]))
                    {
                        _objectKeys.RemoveAt(i);
                    }
                }
            }
            else
            {
                _objectKeys = new List<int>();
            }

            if(statisticKeys != null)
            {
                for(int i = 0; i < statisticKeys.Length; i++)
                {
                    _objectKeys.Add(statisticKeys[i]);
                }
            }
        }

        /// <summary>
        /// Effective vertical line: single override, then column, then table default. rowNumber
        /// only serves to build the dictionary key.
        /// </summary>
        private int GetVerticalLineFormatNumber_Impl(int rowNumber, int columnNumber)
        {
            long cell = (((long)rowNumber << 32) + ((long)columnNumber));
            if (_singleVerticalLineFormats.ContainsKey(cell))
            {
                return _singleVerticalLineFormats[cell];
            }

            if (_verticalLineFormats[columnNumber] > -1)
            {
                return _verticalLineFormats[columnNumber];
            }

            return _verticalTableLineFormat;
        }
        
        /// <summary>
        /// Merges a partial cell format into every level of the table: all rows, the columns that
        /// carry their own format, and finally the table default.
        /// </summary>
        private void SetLocalTableCellFormat_Impl(CellFormat format, CellFormat.UpdateFlags cellUpdateFlags, FontDescription.UpdateFlags fontFlags, BrushDescription.UpdateFlags brushFlags, Transaction ta)
        {
            // Flags of 0 change nothing. All three flags at -1 go to the full-reset overload,
            // which discards every override instead of merging.
            if (cellUpdateFlags == (CellFormat.UpdateFlags)0)
            {
                return;
            }
            else if (cellUpdateFlags == (CellFormat.UpdateFlags)(-1) && fontFlags == (FontDescription.UpdateFlags)(-1) && brushFlags == (BrushDescription.UpdateFlags)(-1))
            {
                this.SetLocalTableCellFormat_Impl(format, ta);
                return;
            }

            if (ta != null)
            {
                ta.SaveObjectMemento(this);

                for (int i = 0; i < _rowCellFormats.Length; i++)
                {
                    // Each row gets the same flags, so a row's own format keeps the properties
                    // that are not being updated.
                    this.SetLocalRowCellFormat_Impl(i, format, cellUpdateFlags, fontFlags, brushFlags, ta);
                }

                for (int i = 0; i < _columnCellFormats.Length; i++)
                {
                    // Only columns with their own format are merged. Unset columns (-1) keep
                    // inheriting and so pick up the merged table default below.
                    if (_columnCellFormats[i] > -1)
                    {
                        CellFormat baseFormat = this.GetCellFormat_Impl(_columnCellFormats[i]);
                        CellFormat futureFormat = baseFormat.Update(format, cellUpdateFlags, fontFlags, brushFlags);
                        _columnCellFormats[i] = this.GetCellFormatNumber_Impl(futureFormat);
                    }
                }

                {
                    // The table default is merged last, from its current palette entry, and
                    // replaced by the number of the result.
                    CellFormat baseFormat = this.GetCellFormat_Impl(_tableCellFormat);
                    CellFormat futureFormat = baseFormat.Update(format, cellUpdateFlags, fontFlags, brushFlags);
                    _tableCellFormat = this.GetCellFormatNumber_Impl(futureFormat);
                }
            }
        }

        /// <summary>
        /// Full reset. The single, row and column cell overrides are dropped, then the palette is
        /// emptied, leaving the given format as the only entry at index 0 and as the table default.
        /// The overrides are cleared first, so no stored number outlives the palette entries it
        /// referred to.
        /// </summary>
        private void SetLocalTableCellFormat_Impl(CellFormat format, Transaction ta)
        {
            if (ta != null)
            {
                ta.SaveObjectMemento(this);

                _singleCellFormats.Clear();

                this.ClearRowCellFormats_Impl(ta);
                this.ClearColumnCellFormats_Impl(ta);


                _cellFormatTypes.Clear();
                _cellFormatTypes.Add(format);
                _tableCellFormat = 0;
            }
        }

        /// <summary>
        /// Updates both line directions. Flags of 0 do nothing and -1 resets all lines. Any other
        /// flags merge horizontal lines first, then vertical ones; each of those calls saves its
        /// own memento as well.
        /// </summary>
        private void SetLocalTableLineFormat_Impl(PenDescription pen, PenDescription.UpdateFlags updateFlags, Transaction ta)
        {
            if (updateFlags == (PenDescription.UpdateFlags)0)
            {
                return;
            }
            else if (updateFlags == (PenDescription.UpdateFlags)(-1))
            {
                this.SetLocalTableLineFormat_Impl(pen, ta);
                return;
            }

            if (ta != null)
            {
                ta.SaveObjectMemento(this);

                this.SetLocalHorizontalTableLineFormat_Impl(pen, updateFlags, ta);
                this.SetLocalVerticalTableLineFormat_Impl(pen, updateFlags, ta);
            }
        }

        /// <summary>
        /// Full line reset. All overrides in both directions are cleared and the pen palette is
        /// emptied before the pen is registered again. Both defaults are then set to 0, which
        /// relies on that registration placing the pen at the first index of the emptied list.
        /// </summary>
        private void SetLocalTableLineFormat_Impl(PenDescription pen, Transaction ta)
        {
            if (ta != null)
            {
                ta.SaveObjectMemento(this);

                _singleVerticalLineFormats.Clear();
                _singleHorizontalLineFormats.Clear();
                this.ClearVerticalLineFormats_Impl();
                this.ClearHorizontalLineFormats_Impl();

                _lineFormatTypes.Clear();
                this.GetLineFormatNumber_Impl(pen);


                _horizontalTableLineFormat = 0;
                _verticalTableLineFormat = 0;
            }
        }

        /// <summary>
        /// Partial update of all horizontal lines. Line indices run from 0 to RowNumber_Impl
        /// inclusive, one more than the row count, each passed to
        /// SetLocalHorizontalLineFormat_Impl. The table-wide horizontal default is then merged.
        /// </summary>
        private void SetLocalHorizontalTableLineFormat_Impl(PenDescription newPen, PenDescription.UpdateFlags updateFlags, Transaction ta)
        {
            if (updateFlags == (PenDescription.UpdateFlags)0)
            {
                return;
            }
            else if (updateFlags == (PenDescription.UpdateFlags)(-1))
            {
                this.SetLocalHorizontalTableLineFormat_Impl(newPen, ta);
                return;
            }

            if (ta != null)
            {
                ta.SaveObjectMemento(this);

                for (int i = 0; i <= this.RowNumber_Impl; i++)
                {
                    this.SetLocalHorizontalLineFormat_Impl(i, newPen, ta);
                }

                PenDescription baseFormat = this.GetLineFormat_Impl(_horizontalTableLineFormat);
                PenDescription futureFormat = baseFormat.Update(newPen, updateFlags);
                _horizontalTableLineFormat = this.GetLineFormatNumber_Impl(futureFormat);
            }
        }

        /// <summary>
        /// Full horizontal reset: single-cell and row-level horizontal overrides are dropped and
        /// the pen becomes the default. The pen palette is not cleared, so vertical lines keep
        /// their numbers.
        /// </summary>
        private void SetLocalHorizontalTableLineFormat_Impl(PenDescription pen, Transaction ta)
        {
            if (ta != null)
            {
                ta.SaveObjectMemento(this);

                _singleHorizontalLineFormats.Clear();
                ClearHorizontalLineFormats_Impl();
                _horizontalTableLineFormat = this.GetLineFormatNumber_Impl(pen);
            }
        }

        /// <summary>
        /// Partial update of all vertical lines, indices 0 to _columnWidths.Length inclusive (one
        /// per column plus the trailing line). The vertical table default is then merged.
        /// </summary>
        private void SetLocalVerticalTableLineFormat_Impl(PenDescription newPen, PenDescription.UpdateFlags updateFlags, Transaction ta)
        {
            if (updateFlags == (PenDescription.UpdateFlags)0)
            {
                return;
            }
            else if (updateFlags == (PenDescription.UpdateFlags)(-1))
            {
                this.SetLocalVerticalTableLineFormat_Impl(newPen, ta);
                return;
            }

            if (ta != null)
            {
                ta.SaveObjectMemento(this);

                for (int i = 0; i <= _columnWidths.Length; i++)
                {
                    this.SetLocalVerticalLineFormat_Impl(i, newPen, ta);
                }

                PenDescription baseFormat = this.GetLineFormat_Impl(_verticalTableLineFormat);
                PenDescription futureFormat = baseFormat.Update(newPen, updateFlags);
                _verticalTableLineFormat = this.GetLineFormatNumber_Impl(futureFormat);
            }
        }

        /// <summary>
        /// Full vertical reset: single-cell and column-level vertical overrides are dropped and the
        /// pen becomes the vertical default. Horizontal lines and the palette are untouched.
        /// </summary>
        private void SetLocalVerticalTableLineFormat_Impl(PenDescription pen, Transaction ta)
        {
            if (ta != null)
            {
                ta.SaveObjectMemento(this);

                _singleVerticalLineFormats.Clear();
                ClearVerticalLineFormats_Impl();
                _verticalTableLineFormat = this.GetLineFormatNumber_Impl(pen);
            }
        }

        /// <summary>
        /// Marks every row as having no cell format, so GetCellFormatNumber_Impl falls through to
        /// the column and table levels. A null array or a missing transaction leaves everything
        /// unchanged.
        /// </summary>
        private void ClearRowCellFormats_Impl(Transaction ta)
        {
            if (_rowCellFormats == null)
            {
                return;
            }

            if (ta != null)
            {
                ta.SaveObjectMemento(this);

                for (int i = 0; i < _rowCellFormats.Length; i++)
                {
                    _rowCellFormats[i] = -1;
                }
            }
        }

        /// <summary>
        /// Marks every column as having no cell format. A null array or a missing transaction
        /// leaves everything unchanged.
        /// </summary>
        private void ClearColumnCellFormats_Impl(Transaction ta)
        {
            if (_columnCellFormats == null)
            {
                return;
            }

            if (ta != null)
            {
                ta.SaveObjectMemento(this);

                for (int i = 0; i < _columnCellFormats.Length; i++)
                {
                    _columnCellFormats[i] = -1;
                }
            }
        }

        /// <summary>
        /// Maps a y coordinate to a row index. Scanning starts at the inner top edge (Top minus
        /// padding) and a point above it gives -1. Row heights are then subtracted until the
        /// boundary drops below y. Example: Top 1000, padding 5, heights [20, 30]: y 980 gives 0
        /// (975 &lt; 980), and y 970 gives 1 (945 &lt; 970).
        /// </summary>
        private int GetRowIndexAt_Impl(int y)
        {
            try
            {
                // The current row heights are copied to an array before scanning.
                float[] rowHeights = _currentRowHeights.ToArray();

                int row = _rect.Top - (int)_cellPadding;

                if (row < y)
                {
                    return -1;
                }

                for (int i = 0; i < rowHeights.Length; i++)
                {
                    row -= (int)rowHeights[i];

                    if (row < y)
                    {
                        return i;
                    }
                }

                // A point below the last row yields -1, and so does any exception raised during
                // the scan.
                return -1;
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// Maps an x coordinate to a column index. Padding of 2 * _cellPadding per gap (columns + 1
        /// gaps) is removed from the width first. Each column then spans 2 * padding plus its share
        /// of the rest, proportional to _columnWidths. Example: AbsWidth 220, padding 5, widths [1,
        /// 3]: width 190, column 0 spans 57 and column 1 spans 152.
        /// </summary>
        private int GetColumnIndexAt_Impl(int x)
        {
            try
            {
                float width = _rect.AbsWidth - 2 * _cellPadding * (_columnWidths.Length + 1);
                float sum = 0;
                for (int i = 0; i < _columnWidths.Length; i++)
                {
                    sum += _columnWidths[i];
                }

                int column = _rect.Left + (int)_cellPadding;

                if (column > x)
                {
                    return -1;
                }

                for (int i = 0; i < _columnWidths.Length; i++)
                {
                    // Each span is truncated to int on its own, so rounding losses add up from
                    // left to right.
                    column += (int)((2 * _cellPadding + _columnWidths[i] / sum * width));

                    if (column > x)
                    {
                        return i;
                    }
                }

                return -1;
            }
            catch
            {
                return -1;
            }
        }


        /// <summary>
        /// Combines the row and column scans of the two helpers above and returns the cell's bounds
        /// as (left, top, right, bottom), with top above bottom in this coordinate system. Both
        /// outputs are -1 and the rectangle is empty when the point misses, or on any exception.
        /// </summary>
        private RECTANGLE GetCellAtPosition_Impl(System.Drawing.Point point, out int row, out int column)
        {
            try
            {
                row = -1;
                column = -1;

                float[] rowHeights = _currentRowHeights.ToArray();

                float width = _rect.AbsWidth - 2 * _cellPadding * (_columnWidths.Length + 1);
                float sum = 0;
                for (int i = 0; i < _columnWidths.Length; i++)
                {
                    sum += _columnWidths[i];
                }

                int top = _rect.Top - (int)_cellPadding;
                int bottom = -1;

                for (int i = 0; i < rowHeights.Length; i++)
                {
                    bottom = top - (int)rowHeights[i];

                    if (bottom < point.Y)                   /* we found the corresponding row */
                    {
                        row = i;
                        break;
                    }

                    // Moving top down after each row means that at the match, top and bottom are
                    // exactly that row's edges.
                    top = bottom;
                }

                int left = _rect.Left + (int)_cellPadding;
                int right = -1;

                for (int i = 0; i < _columnWidths.Length; i++)
                {
                    right = left + (int)((2 * _cellPadding + _columnWidths[i] / sum * width));

                    if (right > point.X)                    /* we found the corresponding column */
                    {
                        column = i;
                        break;
                    }

                    // Likewise left advances, so at the match left and right bound the found
                    // column.
                    left = right;
                }


                if (row == -1 || column == -1)          /* point is not within a cell */
                {
                    return new RECTANGLE();
                }

                return new RECTANGLE(left, top, right, bottom);
            }
            catch
            {
                row = -1;
                column = -1;
                return new RECTANGLE();
            }
        }

        /// <summary>
        /// Empties the selection and queues the whole table rectangle for redraw on its page.
        /// Nothing happens without a transaction or when nothing is selected, and no memento is
        /// saved.
        /// </summary>
        private void ClearSelectedCells_Impl(Transaction ta, Dictionary<Page, RECTANGLE> redrawDict)
        {
            if (ta != null && _selectedCells.Count > 0)
            {
                _selectedCells.Clear();
                this.ExtendRedrawDictionary(redrawDict, _page, _rect);
            }
        }

        /// <summary>
        /// Grows the pending redraw area per page with CombineL; the first rectangle for a page is
        /// stored as given.
        /// </summary>
        private void ExtendRedrawDictionary(Dictionary<Page, RECTANGLE> redrawDict, Page page, RECTANGLE rect)
        {
            if (redrawDict.ContainsKey(page))
            {
                RECTANGLE rect2 = redrawDict[page];
                rect2 = rect2.CombineL(rect);
                redrawDict[page] = rect2;
            }
            else
            {
                redrawDict.Add(page, rect);
            }
        }

        /// <summary>
        /// Classifies a point into a selection mode. The zones overlap, so the order of the checks
        /// decides: the first zone that matches wins. The output parameters keep their empty
        /// defaults unless a column border is hit.
        /// </summary>
        private TableSelectionMode GetTableSelectionMode_Impl(System.Drawing.Point p, out System.Drawing.Point[] borderPoints, out int index, out RECTANGLE rect)
        {
            borderPoints = new System.Drawing.Point[0];
            index = -1;
            rect = new RECTANGLE();

            // Points outside the element's rectangle are rejected at once.
            if (p.Y < _rect.Bottom || p.Y > _rect.Top || p.X < _rect.Left || p.X > _rect.Right)
            {
                return TableSelectionMode.Error;
            }

            // The table handle is a square with side _space at the inner top-left corner; it wins
            // over the header strips checked later.
            if (p.Y >= _rect.Top - _cellPadding - _space && p.Y <= _rect.Top - _cellPadding && p.X >= _rect.Left + _cellPadding && p.X <= _rect.Left + _cellPadding + _space)
            {
                return TableSelectionMode.Table;
            }

            /* use first row for determining the position of the column border */
            float[] rowHeights = _currentRowHeights.ToArray();

            // Column border handles are looked for only within the height of the first row.
            if (rowHeights.Length > 0 && p.Y <= _rect.Top - _cellPadding && p.Y >= _rect.Top - _cellPadding - rowHeights[0])
            {
                float width = _rect.AbsWidth - 2 * _cellPadding * (_columnWidths.Length + 1);
                float sum = 0;
                for (int i = 0; i < _columnWidths.Length; i++)
                {
                    sum += _columnWidths[i];
                }

                // left starts at the right edge of column 0, the border between columns 0 and 1.
                // The loop visits interior borders only, so the outer edges are never resize
                // handles.
                int left = _rect.Left + (int)_cellPadding;
                left += (int)((2 * _cellPadding + _columnWidths[0] / sum * width));

                for (int i = 1; i < _columnWidths.Length; i++)
                {
                    // The hit band is ±_space / 2 around the border, truncated to int. index is
                    // set to i - 1, the column on the border's left.
                    if (p.X >= left - (int)(_space / 2f) && p.X <= left + (int)(_space / 2f))
                    {
                        borderPoints = new[] { new System.Drawing.Point(left, _rect.Top - (int)this._cellPadding), new System.Drawing.Point(left, _rect.Bottom + (int)this._cellPadding) };
                        index = i - 1;

                        // rect is the allowed drag range. It reaches from the border back into the
                        // previous column and forward into the next one, each less five paddings.
                        // Min and Max keep left no greater than right.
                        rect = new RECTANGLE(Math.Min(left, left - (int)((2 * _cellPadding + _columnWidths[i - 1] / sum * width) - 5 * _cellPadding)), _rect.Top - (int)this._cellPadding, Math.Max(left, left + (int)((2 * _cellPadding + _columnWidths[i] / sum * width) - 5 * _cellPadding)), _rect.Bottom + (int)this._cellPadding);

                        // ColumnWidth is returned only for a non-empty range; otherwise the scan
                        // goes on to the next border.
                        if (rect.Left < rect.Right)
                        {
                            return TableSelectionMode.ColumnWidth;
                        }
                    }

                    left += (int)((2 * _cellPadding + _columnWidths[i] / sum * width));
                }
            }

            // The column header strip is _space high along the top, between the inner left and
            // right edges.
            if (p.X >= _rect.Left + _cellPadding && p.X <= _rect.Right - _cellPadding && p.Y <= _rect.Top && p.Y >= _rect.Top - _space)
            {
                return TableSelectionMode.ColumnHeader;
            }

            // The row header strip is _space wide along the left edge, between the inner top and
            // bottom.
            if (p.Y <= _rect.Top - _cellPadding && p.Y >= _rect.Bottom + _cellPadding && p.X >= _rect.Left && p.X <= _rect.Left + _space)
            {
                return TableSelectionMode.RowHeader;
            }

            int r, c;

            // The last fallback is a plain cell hit test; the cell rectangle it returns is not
            // needed here.
            this.GetCellAtPosition_Impl(p, out r, out c);

            if (r > -1 && c > -1)
            {
                return TableSelectionMode.Cell;
            }

            return TableSelectionMode.Error;
        }

        /// <summary>
        /// Selects the cells covered by a rectangle by hit-testing its top-left and bottom-right
        /// corners, then marks every cell whose row and column lie in that range.
        /// </summary>
        private void SelectLocalCells_Impl(RECTANGLE rect, Dictionary<Page, RECTANGLE> redrawDict, Transaction ta)
        {
            if (ta != null)
            {
                int mainKey = this.GetMainKey();

                System.Drawing.Point topLeft = new System.Drawing.Point(rect.Left, rect.Top);
                System.Drawing.Point bottomRight = new System.Drawing.Point(rect.Right, rect.Bottom);

                int row1, col1;
                this.GetCellAtPosition_Impl(topLeft, out row1, out col1);

                int row2, col2;
                this.GetCellAtPosition_Impl(bottomRight, out row2, out col2);

                // If the top-left corner is not over a cell, nothing is selected.
                if (row1 == -1 || col1 == -1)
                {
                    return;
                }

                // A bottom-right corner below the table extends the range to the last row, and one
                // beyond the right edge to the last column. If that corner misses while still
                // inside the table, row2 or col2 stays -1 and the range is empty.
                if (row2 == -1 && rect.Bottom < _rect.Bottom)
                {
                    row2 = _rowCellFormats.Length - 1;
                }

                if (col2 == -1 && rect.Right > _rect.Right)
                {
                    col2 = _columnWidths.Length - 1;
                }



                for (int i = 0; i < this.RowNumber_Impl; i++)
                {
                    for (int j = 0; j < _columnWidths.Length; j++)
                    {
                        if (i >= row1 && i <= row2 && j >= col1 && j <= col2)
                        {
                            // With a repeating title row, selecting row 0 selects that column in
                            // every table returned by GetTables(mainKey). The key is just the
                            // column because the row is 0, and each table's rectangle is added for
                            // redraw.
                            if (_isTitleRepeating && i == 0)
                            {
                                TableElement[] t = this.GetTables(mainKey);

                                for (int k = 0; k < t.Length; k++)
                                {
                                    long key = j;
                                    t[k].SelectCell_Impl(key, ta);
                                    this.ExtendRedrawDictionary(redrawDict, (Page)t[k].Page, t[k]._rect);
                                }
                            }
                            else
                            {
                                long key = (((long)i << 32) + ((long)j));
                                this.SelectCell_Impl(key, ta);
                            }
                        }
                    }
                }

                // The element's own rectangle is added for redraw once, after the loop.
                this.ExtendRedrawDictionary(redrawDict, this._page, this._rect);
            }
        }

        private void ReplaceCellText_Impl(int row, int column, string text, Transaction ta)
        {
            if (ta != null)
            {
                // Text can only be edited in Rows or MultilayerValues mode, where _textMatrix
                // holds the text. The check comes before the memento, so a refused call records
                // nothing.
                if (_dataSourceMode != TableDataSourceMode.Rows && _dataSourceMode != TableDataSourceMode.MultilayerValues)
                {
                    throw new InvalidOperationException("Err_TableBoundToLayer");
                }

                ta.SaveObjectMemento(this);
                _textMatrix[row][column] = text;
            }
        }

        private void ReplaceColumnText_Impl(int column, string[] texts, Transaction ta)
        {
            if (ta != null)
            {
                if (_dataSourceMode != TableDataSourceMode.Rows && _dataSourceMode != TableDataSourceMode.MultilayerValues)
                {
                    throw new InvalidOperationException("Err_TableBoundToLayer");
                }

                ta.SaveObjectMemento(this);

                // The loop runs over the row count taken from _rowCellFormats.Length, so texts
                // must have at least that many entries; extra entries are ignored.
                for (int i = 0; i < _rowCellFormats.Length; i++)
                {
                    _textMatrix[i][column] = texts[i];
                }
            }
        }

        private void ReplaceRowText_Impl(int row, string[] texts, Transaction ta)
        {
            if (ta != null)
            {
                if (_dataSourceMode != TableDataSourceMode.Rows && _dataSourceMode != TableDataSourceMode.MultilayerValues)
                {
                    throw new InvalidOperationException("Err_TableBoundToLayer");
                }

                ta.SaveObjectMemento(this);

                // The row stores a copy of the array, so later changes to the caller's array do
                // not reach the table.
                _textMatrix[row] = (string[])texts.Clone();
            }
        }
       
        private void ReplaceObjects_Impl(int[] newObjectKeys, Transaction ta)
        {
            if (ta != null)
            {
                // Object keys can only be replaced in the other data source modes, the reverse of
                // the text methods.
                if (_dataSourceMode == TableDataSourceMode.Rows || _dataSourceMode == TableDataSourceMode.MultilayerValues)
                {
                    throw new InvalidOperationException("Err_TableBoundToLayer");
                }

                // Keys are overwritten in place from index 0; entries past newObjectKeys.Length
                // keep their values. A longer input is rejected before any memento is taken.
                if (_objectKeys.Count < newObjectKeys.Length)
                {
                    throw new ArgumentOutOfRangeException();
                }

                ta.SaveObjectMemento(this);

                for(int i = 0; i < newObjectKeys.Length; i++)
                {
                    _objectKeys[i] = newObjectKeys[i];
                }
            }
        }

        /// <summary>
        /// Replaces the whole key list with a new list. Only HoldsData mode is rejected here, unlike
        /// ReplaceObjects_Impl.
        /// </summary>
        private void ReplaceKeys_Impl(int[] objectKeys, Transaction ta)
        {
            if (ta != null)
            {
                // Only Rows mode is refused here; MultilayerValues passes. A new list replaces the
                // old one rather than being filled in place.
                if (_dataSourceMode == TableDataSourceMode.Rows)
                {
                    throw new InvalidOperationException();
                }

                ta.SaveObjectMemento(this);

                _objectKeys = new List<int>();
                for (int i = 0; i < objectKeys.Length; i++)
                {
                    _objectKeys.Add(objectKeys[i]);
                }
            }
        }

        /// <summary>
        /// Returns a cell's display text. In Rows and MultilayerValues mode it comes from the
        /// stored matrix. Otherwise it is read from the bound layer, with an optional title row or
        /// title column and optional transposition.
        /// </summary>
        private string GetCellText_Impl(int row, int column)
        {
            if (_dataSourceMode == TableDataSourceMode.Rows || _dataSourceMode == TableDataSourceMode.MultilayerValues)
            {
                // Unset cells in the matrix read as an empty string.
                if(_textMatrix[row][column] == null)
                {
                    return string.Empty;
                }

                return _textMatrix[row][column];
            }
            else
            {
                // A missing or disposed layer yields empty text.
                if (_layer == null || _layer.Disposed)
                {
                    return string.Empty;
                }

                int ownerIndex = -1;

                // ownerIndex is the first displayed layer column of type MetaData that is neither
                // the owner nor the alternative owner column, or -1 if there is none. FetchText is
                // told whether the requested cell lies in that column.
                for(int i = 0; i < _layerColumnIDs.Length; i++)
                {
                    IColumn col = _layer.GetColumnByID(_layerColumnIDs[i]);

                    if(col != null && col.Type == ColumnType.MetaData && !col.IsOwnerColumn && !col.IsAlternativeOwnerColumn)
                    {
                        ownerIndex = i;

                        break;
                    }
                }

                // The title row appears only when titles are shown, the table is not transposed,
                // and this element repeats titles or is the main element. Row 0 then shows column
                // names and data rows shift by one. Example: row 3 column 2 calls FetchText(2, 2,
                // 2 == ownerIndex).
                if (_showTitles && !_isTransposed && (_isTitleRepeating || _isMainElement))
                {
                    if (row == 0)
                    {
                        IColumn layerColumn = _layer.GetColumnByID(_layerColumnIDs[column]);

                        if (layerColumn == null)
                        {
                            return string.Empty;
                        }

                        return layerColumn.Name;
                    }
                    else
                    {
                        return this.FetchText(row - 1, column, column == ownerIndex);
                    }
                }
                else if (_showTitles && _isTransposed)
                {
                    // Transposed with titles: column 0 shows the name of the layer column chosen
                    // by row, and data is read at column - 1. This branch does not check repeating
                    // or main.
                    if (column == 0)
                    {
                        IColumn layerColumn = _layer.GetColumnByID(_layerColumnIDs[row]);

                        if (layerColumn == null)
                        {
                            return string.Empty;
                        }

                        return layerColumn.Name;
                    }
                    else
                    {
                        return this.FetchText(column - 1, row, row == ownerIndex);
                    }
                }
                else if (_isTransposed)
                {
                    // Transposed without titles: row and column are swapped when reading.
                    return this.FetchText(column, row, row == ownerIndex);
                }
                else
                {
                    return this.FetchText(row, column, column == ownerIndex);
                }
            }
        }

        /// <summary>
        /// Merges the flagged pen properties into one horizontal line. The base is the line's own
        /// override, else its row's format (row taken from the high 32 bits), else the table
        /// default.
        /// </summary>
        private void SetSingleHorizontalLineFormat_Impl(long cell, PenDescription newPen, PenDescription.UpdateFlags updateFlags, Transaction ta)
        {
            if (updateFlags == (PenDescription.UpdateFlags)0)
            {
                return;
            }

            if (ta != null)
            {
                ta.SaveObjectMemento(this);

                int R = (int)(cell >> 32);

                PenDescription baseFormat;

                if (_singleHorizontalLineFormats.ContainsKey(cell))
                {
                    baseFormat = this.GetLineFormat_Impl(_singleHorizontalLineFormats[cell]);
                }
                else if (_horizontalLineFormats[R] > -1)
                {
                    baseFormat = this.GetLineFormat_Impl(_horizontalLineFormats[R]);
                }
                else
                {
                    baseFormat = this.GetLineFormat_Impl(_horizontalTableLineFormat);
                }

                PenDescription futureFormat = baseFormat.Update(newPen, updateFlags);
                _singleHorizontalLineFormats[cell] = this.GetLineFormatNumber_Impl(futureFormat);
            }
        }

        /// <summary>
        /// Stores a palette number for one horizontal line as given; it is not checked against the
        /// palette.
        /// </summary>
        private void SetSingleHorizontalLineFormat_Impl(long cell, int lineFormatNumber, Transaction ta)
        {
            if (ta != null)
            {
                ta.SaveObjectMemento(this);

                _singleHorizontalLineFormats[cell] = lineFormatNumber;
            }
        }

        /// <summary>
        /// Merges the flagged pen properties into one vertical line. The base is the line's own
        /// override, else its column's format (column taken from the low 32 bits), else the
        /// vertical table default.
        /// </summary>
        private void SetSingleVerticalLineFormat_Impl(long cell, PenDescription newPen, PenDescription.UpdateFlags updateFlags, Transaction ta)
        {
            if (updateFlags == (PenDescription.UpdateFlags)0)
            {
                return;
            }

            if (ta != null)
            {
                ta.SaveObjectMemento(this);

                int col = (int)cell;

                PenDescription baseFormat;

                if (_singleVerticalLineFormats.ContainsKey(cell))
                {
                    baseFormat = this.GetLineFormat_Impl(this._singleVerticalLineFormats[cell]);
                }
                else if (this._verticalLineFormats[col] > -1)
                {
                    baseFormat = this.GetLineFormat_Impl(this._verticalLineFormats[col]);
                }
                else
                {
                    baseFormat = this.GetLineFormat_Impl(this._verticalTableLineFormat);
                }

                PenDescription futureFormat = baseFormat.Update(newPen, updateFlags);
                _singleVerticalLineFormats[cell] = this.GetLineFormatNumber_Impl(futureFormat);
            }
        }

        /// <summary>
        /// Stores a palette number for one vertical line as given; it is not checked against the
        /// palette.
        /// </summary>
        private void SetSingleVerticalLineFormat_Impl(long cell, int lineFormatNumber, Transaction ta)
        {
            if (ta != null)
            {
                ta.SaveObjectMemento(this);

                _singleVerticalLineFormats[cell] = lineFormatNumber;
            }
        }

    }
}
