using System;
using System.Drawing;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Properties;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui
{
    #region Selection functions

    /// <summary>
    /// Stores information about a single cell selection
    /// </summary>
    class SelectedRange
    {
        /// <summary>
        /// The fixed corner is the anchor where the selection started; the variable corner moves
        /// with PutRows and PutCols. Both are -1 until Initialize is called.
        /// </summary>
        private int _FixedRow = -1, _FixedCol = -1;

        public int VariableRow { get; private set; }

        public int VariableCol { get; private set; }

        public SelectedRange()
        {
            VariableRow = -1;
            VariableCol = -1;
            this.Clear();
        }

        /// <summary>
        /// Stores the anchor, sets the variable corner to the same cell and records the sheet size,
        /// which PutRows and PutCols use to clamp the variable corner.
        /// </summary>
        public void Initialize(int row, int col, int rowCount, int colCount)
        {
            _FixedRow = row;
            _FixedCol = col;
            VariableRow = row;
            VariableCol = col;
            RowCount = rowCount;
            ColumnCount = colCount;

            // Set Layer before calling this, or the sum and count are left as they were.
            this.updateStatistics_Initialize(row, col);
            Initialized = true;
        }

        public Layer Layer { get; set; }

        public bool Initialized { get; private set; }

        public int RowCount { get; private set; }

        public int ColumnCount { get; private set; }

        /// <summary>
        /// The First and Last properties order the two corners, so an anchor at row 7 with the
        /// variable corner at row 3 gives rows 3 to 7.
        /// </summary>
        public int FirstRow
        {
            get { return Math.Min(_FixedRow, VariableRow); }
        }

        public int LastRow
        {
            get { return Math.Max(_FixedRow, VariableRow); }
        }

        public int FirstCol
        {
            get { return Math.Min(_FixedCol, VariableCol); }
        }

        public int LastCol
        {
            get { return Math.Max(_FixedCol, VariableCol); }
        }

        public int ValueCount { get; private set; }

        public decimal ValueSum { get; private set; }

        /// <summary>
        /// Puts selection rows (contracts or expands) and recalculates statistics data
        /// </summary>
        /// <param name="count">number of rows to put</param>
        public void PutRows(int count)
        {
            if (count == 0 || !this.Initialized)
                return;

            // For example, with RowCount 10 and VariableRow 8, PutRows(5) clamps the row to 9.
            int oldRow = this.VariableRow;
            this.VariableRow += count;
            this.VariableRow = Math.Min(this.VariableRow, this.RowCount - 1);
            this.VariableRow = Math.Max(this.VariableRow, 0);

            this.updateStatistics_PutRows(this.VariableRow - oldRow);
        }

        /// <summary>
        /// Puts selection columns (contracts or expands) and recalculates statistics data
        /// </summary>
        /// <param name="count">number of columns to put</param>
        public void PutCols(int count)
        {
            if (count == 0 || !this.Initialized)
                return;

            int oldCol = this.VariableCol;
            this.VariableCol += count;
            this.VariableCol = Math.Min(this.VariableCol, this.ColumnCount - 1);
            this.VariableCol = Math.Max(this.VariableCol, 0);

            this.updateStatistics_PutCols(this.VariableCol - oldCol);
        }

        /// <summary>
        /// Returns true, if the selection spans over more than one cell
        /// </summary>
        public bool HasMultipleCells
        {
            get { return Initialized && (FirstRow != LastRow || FirstCol != LastCol); }
        }

        /// <summary>
        /// Forces the selection to be (re)initialized
        /// </summary>
        public void Clear()
        {
            _FixedCol = -1;
            _FixedRow = -1;
            VariableCol = -1;
            VariableRow = -1;
            RowCount = 0;
            ColumnCount = 0;
            Initialized = false;
        }

        /// <summary>
        /// Updates the value sum and count of this selection range for a newly initialized selection
        /// (only if it is on a single cells, numeric range)
        /// </summary>
        /// <param name="row">Row in layer</param>
        /// <param name="col">Column in Layer</param>
        private void updateStatistics_Initialize(int row, int col)
        {
            if (Layer == null)
                return;

            if (!Layer.Columns[col].IsNumeric)
            {
                // clear value sum and count
                ValueSum = 0;
                ValueCount = 0;
                return;
            }
            
            object value = Layer.GetValue(row, col);
            if (value is DBNull)
            {
                // clear value sum and count
                ValueSum = 0;
                ValueCount = 0;
                return;
            }

            ValueSum = Convert.ToDecimal(value);
            ValueCount = 1;
        }

        /// <summary>
        /// Updates the selection range value sum and count after a put operation (has to know if it has contracted or expanded)
        /// </summary>
        /// <param name="count">column count to put</param>
        private void updateStatistics_PutCols(int count)
        {
            // only do the statistics summing for layers. if this selection range is setup for a dialog, do nothing!
            if (Layer == null)
                return;

            // expand by increasing the column count (column index==VariableCol) and add
            if (count > 0)
            {
                if (VariableCol > _FixedCol)
                {
                    for (int c = VariableCol; c > VariableCol - count; c--)
                    {
                        if (Layer.Columns[c].IsNumeric)
                        {
                            for (int r = FirstRow; r <= LastRow; r++)
                            {
                                object vo = Layer.GetValue(r, c);
                                if (!(vo is DBNull))
                                {
                                    decimal v = Convert.ToDecimal(vo);
                                    this.ValueSum += v;
                                    this.ValueCount++;
                                }
                            }
                        }
                    }
                }
                

                // contract by combining starting column count with ending differently numerated column index and subtract
                else
                {
                    for (int c = VariableCol - count; c < VariableCol; c++)
                    {
                        if (c >= 0 && Layer.Columns[c].IsNumeric)
                        {
                            for (int r = FirstRow; r <= LastRow; r++)
                            {
                                object vo = Layer.GetValue(r, c);
                                if (!(vo is DBNull))
                                {
                                    decimal v = Convert.ToDecimal(vo);
                                    this.ValueSum -= v;
                                    this.ValueCount--;
                                }
                            }
                        }
                    }
                }
            }
            // contract by combining starting GT ending column count
            else
            {
                // Moving left while still at or right of the anchor removes the columns just left
                // behind, VariableCol+1..VariableCol-count.
                if (VariableCol >= _FixedCol)
                {
                    for (int c = VariableCol + (count * -1); c > VariableCol; c--)
                    {
                        if (Layer.Columns[c].IsNumeric)
                        {
                            for (int r = FirstRow; r <= LastRow; r++)
                            {
                                object vo = Layer.GetValue(r, c);
                                if (!(vo is DBNull))
                                {
                                    decimal v = Convert.ToDecimal(vo);
                                    this.ValueSum -= v;
                                    this.ValueCount--;
                                }
                            }
                        }
                    }
                }
                
                // expand by combining starting LT ending column count
                else
                {
                    for (int c = VariableCol; c < VariableCol + (count * -1); c++)
                    {
                        if (Layer.Columns[c].IsNumeric)
                        {
                            for (int r = FirstRow; r <= LastRow; r++)
                            {
                                object vo = Layer.GetValue(r, c);
                                if (!(vo is DBNull))
                                {
                                    decimal v = Convert.ToDecimal(vo);
                                    this.ValueSum += v;
                                    this.ValueCount++;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors updateStatistics_PutCols for rows. It also runs after VariableRow has moved, and
        /// uses the current column span FirstCol..LastCol.
        /// </summary>
        private void updateStatistics_PutRows(int count)
        {
            // only do the statistics summing for layers. if this selection range is setup for a dialog, do nothing!
            if (Layer == null)
                return;

            // expand by increasing the row count (VariableRow) and add
            if (count > 0)
            {
                // For example, with the anchor at row 0 and the row moving from 2 to 4, rows 3 and
                // 4 are added for each selected column.
                if (VariableRow > _FixedRow)
                {
                    for (int c = FirstCol; c <= LastCol; c++)
                    {
                        if (Layer.Columns[c].IsNumeric)
                        {
                            for (int r = VariableRow; r > VariableRow - count; r--)
                            {
                                object vo = Layer.GetValue(r, c);
                                if (!(vo is DBNull))
                                {
                                    decimal v = Convert.ToDecimal(vo);
                                    this.ValueSum += v;
                                    this.ValueCount++;
                                }
                            }
                        }
                    }
                }
                
                // contract by combining LT and subtract
                else
                {
                    for (int c = FirstCol; c <= LastCol; c++)
                    {
                        if (Layer.Columns[c].IsNumeric)
                        {
                            for (int r = VariableRow - count; r < VariableRow; r++)
                            {
                                object vo = Layer.GetValue(r, c);
                                if (!(vo is DBNull))
                                {
                                    decimal v = Convert.ToDecimal(vo);
                                    this.ValueSum -= v;
                                    this.ValueCount--;
                                }
                            }
                        }
                    }
                }
            }

            // contract by combining LT 
            else
            {
                if (VariableRow >= _FixedRow)
                {
                    for (int c = FirstCol; c <= LastCol; c++)
                    {
                        if (Layer.Columns[c].IsNumeric)
                        {
                            for (int r = VariableRow + (count * -1); r > VariableRow; r--)
                            {
                                object vo = Layer.GetValue(r, c);
                                if (!(vo is DBNull))
                                {
                                    decimal v = Convert.ToDecimal(vo);
                                    this.ValueSum -= v;
                                    this.ValueCount--;
                                }
                            }
                        }
                    }
                }
                
                // expand by combining 
                else
                {
                    for (int c = FirstCol; c <= LastCol; c++)
                    {
                        if (Layer.Columns[c].IsNumeric)
                        {
                            for (int r = VariableRow; r < VariableRow + count * -1; r++)
                            {
                                object vo = Layer.GetValue(r, c);
                                if (!(vo is DBNull))
                                {
                                    decimal v = Convert.ToDecimal(vo);
                                    this.ValueSum += v;
                                    this.ValueCount++;
                                }
                            }
                        }
                    }
                }
            }
        }

        
    }

    #endregion

    #region several renderers

    /// <summary>
    /// A column renderer that renders a number (size relative to number in other columns)
    /// as negative/positive bars
    /// </summary>
    class BarColumnRenderer : IRenderer
    {
        private Layer _Layer;
        private int _ColumnIndex;
        private Brush _NegativeBrush;
        private Brush _PositiveBrush;
        private Brush _BackColorBrush;

        public BarColumnRenderer(Layer layer, int ColumnIndex)
        {
            _Layer = layer;
            _ColumnIndex = ColumnIndex;
            UpdateColors();
        }

        /// <summary>
        /// Updates the cells colors
        /// </summary>
        public void UpdateColors()
        {
            // New brushes are created on every call; the previous ones are disposed first.
            if (_NegativeBrush != null)
                _NegativeBrush.Dispose();
            if (_PositiveBrush != null)
                _PositiveBrush.Dispose();
            if (_BackColorBrush != null)
                _BackColorBrush.Dispose();
            _NegativeBrush = new SolidBrush(_Layer.Columns[_ColumnIndex].NegativeBarColor);
            _PositiveBrush = new SolidBrush(_Layer.Columns[_ColumnIndex].PositiveBarColor);
            _BackColorBrush = new SolidBrush(_Layer.Columns[_ColumnIndex].Backcolor);
        }

        /// <summary>
        /// Cell cannot overflow 
        /// </summary>
        /// <returns>false</returns>
        public bool CanOverflow()
        {
            return false;
        }
        /// <summary>
        /// Cell cannot be overflown 
        /// </summary>
        /// <returns>false</returns>
        public bool CanBeOverflown()
        {
            return false;
        }

        /// <summary>
        /// Returns the cel size of a bar cell (not used actually)
        /// </summary>
        /// <param name="g">Graphics</param>
        /// <param name="s">Size</param>
        /// <param name="appr">Appearance</param>
        /// <param name="value">Value</param>
        /// <param name="zoom">Zoomfactor</param>
        /// <returns>Size</returns>
        public Size GetPreferredSize(Graphics g, Size s, Appearance appr, object value, float zoom)
        {
            return new Size(32, 16);
        }

        /// <summary>
        /// Paints a single bar cell
        /// </summary>
        /// <param name="g">Graphics</param>
        /// <param name="r">Rectangle</param>
        /// <param name="appr">Appearance</param>
        /// <param name="value">Value</param>
        /// <param name="issel">is selected</param>
        /// <param name="islocked">is locked</param>
        /// <param name="zoom">Zoomfactor</param>
        public void PaintCell(Graphics g, Rectangle r, Appearance appr, object value, bool issel, bool islocked, float zoom)
        {
            // Any failure while painting, including a value that is not BarColumnData, leaves the
            // cell unpainted instead of throwing from the paint loop.
            try
            {
                var barData = ((LayerTableControl.BarColumnData) value);

                // An inverted range draws nothing, not even the background.
                if (barData.Minimum > barData.Maximum)
                {
                    return;
                }

                // The bar area keeps a 3 px margin on each side of the cell.
                var barRec = new Rectangle(r.Left + 3, r.Top + 3, r.Width - 6, r.Height - 6);

                // When minimum and maximum are both zero the scale stays 0, so only the background
                // is drawn.
                decimal divisor = Math.Max(barData.Maximum, 0m) - Math.Min(barData.Minimum, 0m);
                decimal pixelPerNumber = 0;

                if (divisor != 0)
                {
                    pixelPerNumber = barRec.Width/divisor;
                }

                // The zero line sits at the left edge when no value is negative.
                // Otherwise it is offset by the scaled size of the minimum. For example, a 100 px
                // bar area with range -50..150 gives 0.5 px per unit and a zero line at 25 px, so
                // -20 fills 10 px to its left.
                decimal zeroBarOffset = 0;
                if (barData.Minimum >= 0)
                {
                    zeroBarOffset = 0;
                }
                else
                {
                    zeroBarOffset = pixelPerNumber*Math.Abs(barData.Minimum);
                }

                g.FillRectangle(_BackColorBrush, r);
                var barWidthInPixel = (int) (pixelPerNumber*Math.Abs(barData.Value));

                if (barData.Value < 0)
                {
                    g.FillRectangle(_NegativeBrush, barRec.Left + (int)zeroBarOffset - barWidthInPixel, barRec.Top, barWidthInPixel, barRec.Height);
                }
                else if (barData.Value > 0)
                {
                    g.FillRectangle(_PositiveBrush, barRec.Left + (int)zeroBarOffset, barRec.Top, barWidthInPixel, barRec.Height);
                }
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Renders the row header cells
    /// </summary>
    class RowHeaderRenderer : IRenderer
    {
        private Layer _Layer;
        private Font _Font;
        public RowHeaderRenderer(Layer layer, Font font)
        {
            _Layer = layer;
            _Font = font;
        }

        /// <summary>
        /// Can't be overflown
        /// </summary>
        /// <returns>false</returns>
        public bool CanBeOverflown()
        {
            return false;
        }

        /// <summary>
        /// Can't overflow
        /// </summary>
        /// <returns>false</returns>
        public bool CanOverflow()
        {
            return false;
        }

        /// <summary>
        /// Gets the width and height of a rowheader cell
        /// </summary>
        /// <param name="g">Graphics</param>
        /// <param name="size">Size</param>
        /// <param name="appearance">Appearance</param>
        /// <param name="value">Value</param>
        /// <param name="zoomFactor">zoom</param>
        /// <returns>Size</returns>
        public System.Drawing.Size GetPreferredSize(Graphics g, Size size, Appearance appearance,
            object value, float zoomFactor)
        {
            var defaultSize = new Size(32, 16);
            if (!(value is string))
            {
                return defaultSize;
            }

            int cellNumber = 0;
            if (!Tools.StringToInteger((string)value, out cellNumber))
            {
                return defaultSize;
            }

            int index = cellNumber - 1;
            if (!_Layer.IsObjectIndexValid(index))
            {
                return defaultSize;
            }

            var TextSize = g.MeasureString(cellNumber.ToString(), this._Font);

            // Room is reserved for the lock icon plus 5 px of spacing when the row's districting
            // lock flag is set.
            if (_Layer.GetDistrictingLockFlag(index))
            {
                TextSize.Width = TextSize.Width + (IconResources.lock_16.Size.Width + 5);
            }

            return new Size((int)TextSize.Width, (int)TextSize.Height);
        }

        /// <summary>
        /// Draws a rowheader cell
        /// </summary>
        /// <param name="g">Graphics</param>
        /// <param name="r">Rectangle</param>
        /// <param name="appearance">Appearance</param>
        /// <param name="value">Value</param>
        /// <param name="isSelected">is selected</param>
        /// <param name="isLocked">is locked</param>
        /// <param name="zoomFactor">zoom</param>
        public void PaintCell(Graphics g, Rectangle r, Appearance appearance,
            Object value, bool isSelected, bool isLocked, float zoomFactor)
        {
            // Painting errors are swallowed so one bad header cell cannot break drawing of the
            // grid.
            try
            {
                if (!(value is string))
                {
                    return;
                }
                int cellNumber = 0;
                if (!Tools.StringToInteger((string)value, out cellNumber))
                {
                    return;
                }

                int index = cellNumber - 1;
                if (!_Layer.IsObjectIndexValid(index))
                {
                    return;
                }

                var textRectangle = new RectangleF(r.Left, r.Top, r.Width, r.Height);

                var format = new StringFormat();
                format.Alignment = StringAlignment.Center;
                format.LineAlignment = StringAlignment.Center;

                g.DrawString(cellNumber.ToString(), _Font, Brushes.Black, textRectangle, format);

                if (_Layer.GetDistrictingLockFlag(index))
                {
                    // The lock icon is drawn at the top-left corner, over the centred number.
                    g.DrawImage(IconResources.lock_16, new Point(r.Left, r.Top));
                }

                format.Dispose();
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// The standard column header is used, but as 2 rows, so that the icon related to
    /// the column information (e.g. is id) is shown left of the value
    /// </summary>
    class IconColumnHeaderCellType : TextCellType
    {
        private SymeLor.GeoMarketing.Api.Column _Column;
        public IconColumnHeaderCellType(SymeLor.GeoMarketing.Api.Column column)
        {
            _Column = column;
            WordWrap = true;
        }

        /// <summary>
        /// Gets the cell size of a columnheader cell (see base class for more details)
        /// </summary>
        public override System.Drawing.Size GetPreferredSize(Graphics g, Size size, Appearance appearance, object value, float zoomFactor)
        {
            size = new Size(size.Width / 2, size.Height);
            Size s = base.GetPreferredSize(g, size, appearance, value, zoomFactor);
            if (_Column.IsIdColumn || _Column.IsOwnerColumn || _Column.IsAlternativeOwnerColumn || _Column.IsAggregatedFromBelow || _Column.IsLinkedIn)
            {
                s.Width += 25;
            }
            if (_Column.FormulaString != null && _Column.FormulaString.Trim() != "")
            {
                s.Width += 25;
            }
            return s;
        }

        /// <summary>
        /// Draws the cell (see base class for more details)
        /// </summary>
        public override void PaintCell(Graphics g, Rectangle r, Appearance appearance, object value, bool isSelected, bool isLocked, float zoomFactor)
        {
            var rectToBePaintedOn = r;
            bool isFormula = _Column.FormulaString != null && _Column.FormulaString.Trim() != "" && _Column.CalculationMode ==
                SymeLor.GeoMarketing.Api.ColumnCalculationMode.AsFunctionWithoutExpand;

            if (_Column.IsIdColumn || _Column.IsOwnerColumn || _Column.IsAlternativeOwnerColumn
                || _Column.IsAggregatedFromBelow || _Column.IsLinkedIn || isFormula)
            {
                // When the icon would overlap the text, the text area is moved 10 px right. Only
                // formulas calculated as AsFunctionWithoutExpand count here, unlike in
                // GetPreferredSize.
                float textWidth = g.MeasureString(value.ToString(), appearance.Font).Width;
                if (r.Width - 20 < textWidth)
                {
                    rectToBePaintedOn = new Rectangle(r.Left + 10, r.Top, r.Width - 10, r.Height);
                }
            }

            base.PaintCell(g, rectToBePaintedOn, appearance, value, isSelected, isLocked, zoomFactor);

            // The icon is centred on the row height with an assumed height of about 10 px; its Y
            // position does not add r.Top.
            var point = new Point(r.Left + 3, (r.Height / 2) - 5);

            try
            {
                // At most one icon is drawn, chosen by priority: key, owner, alternative owner,
                // aggregated from below, linked in, then function.
                if (_Column.IsIdColumn)
                {
                    g.DrawImage(Resources.ColumnKey, point);
                }
                else if (_Column.IsOwnerColumn)
                {
                    g.DrawImage(Resources.ColumnAggregated, point);
                }
                else if (_Column.IsAlternativeOwnerColumn)
                {
                    g.DrawImage(Resources.ColumnAggregated, point);
                }
                else if (_Column.IsAggregatedFromBelow)
                {
                    g.DrawImage(Resources.ColumnLocked, point);
                }
                else if (_Column.IsLinkedIn)
                {
                    g.DrawImage(Resources.ColumnLinkedIn, point);
                }
                else if (_Column.FormulaString != null && _Column.FormulaString.Trim() != "" && _Column.CalculationMode ==
                SymeLor.GeoMarketing.Api.ColumnCalculationMode.AsFunctionWithoutExpand)
                {
                    g.DrawImage(Resources.ColumnFunction, point);
                }
            }
            catch
            {
            }
        }
    }

    #endregion
}
