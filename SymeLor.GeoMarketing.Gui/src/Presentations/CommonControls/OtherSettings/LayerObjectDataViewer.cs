/*
 * A WinForms user control that shows one layer object's column values as a two-column grid, with
 * column names on the left and values on the right. SetObject fills the grid for a single object
 * and leaves value cells editable unless the column is input-locked. SetObjects handles a
 * selection of several objects: numeric columns show a minimum, and every value cell is locked.
 * When a value cell changes, the handler trims strings and passes the grid row and the value to
 * the callback set through DataChangedMethod. Column widths are recomputed after each fill and on
 * every resize.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using System.ComponentModel;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;


namespace SymeLor.GeoMarketing.Gui.Presentations.CommonControls.OtherSettings
{
    internal class LayerObjectDataViewer : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// columnIndex is the layer column index, which equals the grid row because layer column i
        /// is always shown in row i.
        /// </summary>
        public delegate void DataChangedDelegate(int columnIndex, object newValue);

        // Daten
        Layer _layer;
        /// <summary>
        /// Only SetObject assigns this, so after a multi-object SetObjects call it still holds the
        /// key from the last single object.
        /// </summary>
        int _objectKey;

        /// <summary>
        /// While null, edits are not reported anywhere.
        /// </summary>
        DataChangedDelegate _dataChanged = null;

        private System.ComponentModel.IContainer components = null;
        private FarPoint.Win.Spread.FpSpread fpSpread1;
        private FarPoint.Win.Spread.SheetView fpSpread1_Sheet1;


        /// <summary>
        /// Also counts as focused while a cell editor is open, since the editor rather than the
        /// grid may hold the input focus then.
        /// </summary>
        public override bool Focused
        {
            get
            {
                return fpSpread1.Focused || fpSpread1.EditMode;
            }
        }


        public LayerObjectDataViewer()
        {
            InitializeComponent();

            GuiComponentAccessor.SetDefaultSkin(fpSpread1, fpSpread1_Sheet1);

            // Without a GuiManager instance, construction stops after skinning, so no event
            // handlers, labels, key remapping or scrollbar policy are applied.
            if (GuiManager.Instance == null)
                return;

            SizeChanged += new EventHandler(handle_SizeChanged);
            fpSpread1.Change += new ChangeEventHandler(handle_fpSpread1_Change);

            fpSpread1_Sheet1.Columns.Get(0).Label = GuiStrings.ColumnTitle;
            fpSpread1_Sheet1.Columns.Get(1).Label = GuiStrings.ColumnValue;

            //re-assign F2 and F3 keys to ensure that always cell editor is open
            //this prevents switching to command mode when pressing a character
            //key without having opened the CellEditor in LayerObjectDataViewer
            InputMap im = fpSpread1.GetInputMap(InputMapMode.WhenAncestorOfFocused);
            Keystroke editKS = new Keystroke(Keys.F2, Keys.None, false);
            Keystroke commandKS = new Keystroke(Keys.F3, Keys.None, false);
            im.Put(editKS, SpreadActions.StartEditing);
            im.Put(commandKS, SpreadActions.None);

            // Replaces the Always horizontal policy set in InitializeComponent, so wide content
            // can still be scrolled horizontally.
            this.fpSpread1.VerticalScrollBarPolicy = FarPoint.Win.Spread.ScrollBarPolicy.AsNeeded;
            this.fpSpread1.HorizontalScrollBarPolicy = FarPoint.Win.Spread.ScrollBarPolicy.AsNeeded;
        }

        /// <summary>
        /// Any exception is swallowed, which can leave the fields updated and the grid only partly
        /// filled.
        /// </summary>
        public void SetObject(Layer layer, int objectKey)
        {
            try
            {
                _layer = layer;
                _objectKey = objectKey;

                // The key is resolved to a row index once, because GetValue expects an index
                // rather than a key.
                Int32 objectIndex = _layer.GetObjectIndex(_objectKey);

                fpSpread1_Sheet1.RowCount = _layer.Columns.Count;

                for (int i = 0; i < _layer.Columns.Count; i++)
                {
                    fpSpread1_Sheet1.Cells[i, 0].Value = _layer.Columns[i].Name;

                    if (_layer.Columns[i].Type == LayerColumnType.AnyReal)
                    {
                        NumberCellType c = new NumberCellType();
                        // Real columns use the column's own decimal places, integer columns use
                        // zero, and every other type gets a text cell.
                        c.DecimalPlaces = _layer.Columns[i].DecimalPlaces;

                        fpSpread1_Sheet1.Cells[i, 1].CellType = c;
                    }
                    else if (_layer.Columns[i].Type == LayerColumnType.AnyInteger)
                    {
                        NumberCellType c = new NumberCellType();
                        c.DecimalPlaces = 0;

                        fpSpread1_Sheet1.Cells[i, 1].CellType = c;
                    }
                    else
                    {
                        TextCellType c = new TextCellType();
                        fpSpread1_Sheet1.Cells[i, 1].CellType = c;
                        c.Multiline = _layer.Columns[i].MultiLine;
                    }

                    Object cellValue = _layer.GetValue(objectIndex, i);
                    // DBNull values are shown as empty text instead of being stored as a cell
                    // value.
                    if (cellValue is System.DBNull)
                    {
                        fpSpread1_Sheet1.Cells[i, 1].Text = "";
                    }

                    else
                    {
                        fpSpread1_Sheet1.Cells[i, 1].Value = cellValue;
                    }


                    fpSpread1_Sheet1.Cells[i, 1].Locked = _layer.Columns[i].IsInputLocked;
                    // The row height is set after the value, so multiline text can enlarge its
                    // row.
                    fpSpread1_Sheet1.Rows[i].Height = fpSpread1_Sheet1.Rows[i].GetPreferredHeight();
                }

                updateColumnWidths();
            }
            catch (Exception)
            {}
        }

        /// <summary>
        /// A single index is converted to a key and handed to SetObject, so only that path supports
        /// editing and stores ObjectKey.
        /// </summary>
        public void SetObjects(Layer layer, Int32[] objectIndices)
        {
            if (objectIndices.Length == 1)
            {
                SetObject(layer, layer.GetObjectKey(objectIndices[0]));
                return;
            }

            _layer = layer;
            fpSpread1_Sheet1.RowCount = _layer.Columns.Count;

            for (int i = 0; i < _layer.Columns.Count; i++)
            {
                fpSpread1_Sheet1.Cells[i, 0].Value = _layer.Columns[i].Name;

                if (_layer.Columns[i].Type == LayerColumnType.AnyReal)
                {
                    NumberCellType c = new NumberCellType();
                    c.DecimalPlaces = _layer.Columns[i].DecimalPlaces;

                    fpSpread1_Sheet1.Cells[i, 1].CellType = c;
                }
                else if (_layer.Columns[i].Type == LayerColumnType.AnyInteger)
                {
                    NumberCellType c = new NumberCellType();
                    c.DecimalPlaces = 0;

                    fpSpread1_Sheet1.Cells[i, 1].CellType = c;
                }
                else
                {
                    TextCellType c = new TextCellType();
                    fpSpread1_Sheet1.Cells[i, 1].CellType = c;
                }

                Decimal minValue, maxValue, avgValue;                
                // Statistics are computed for every column, but only the minimum of numeric
                // columns is displayed, and text columns stay blank.
                _layer.CalcStatisticsWithIndices(i, objectIndices, out minValue, out maxValue, out avgValue);
                
                if ((_layer.Columns[i].Type == LayerColumnType.AnyReal) || (_layer.Columns[i].Type == LayerColumnType.AnyInteger))
                {
                    fpSpread1_Sheet1.Cells[i, 1].Value = minValue;
                }
                else
                {
                    fpSpread1_Sheet1.Cells[i, 1].Text = "";
                }

                // Every value cell is locked, so a multi-object selection cannot be edited through
                // the grid.
                fpSpread1_Sheet1.Cells[i, 1].Locked = true;
            }

            updateColumnWidths();
        }

        public DataChangedDelegate DataChangedMethod
        {
            set
            {
                _dataChanged = value;
            }

            get
            {
                return _dataChanged;
            }
        }

        public Layer Layer
        {
            get
            {
                return _layer;
            }
        }

        public int ObjectKey
        {
            get
            {
                return _objectKey;
            }
        }

        /// <summary>
        /// Treats the scrollbar as visible when the viewport does not start at row 0 or does not
        /// reach the last row; for example, with 10 rows and rows 0 to 6 in view, 6 &lt; 9 gives
        /// true.
        /// </summary>
        bool isVerticalScrollbarVisible()
        {
            int topRow = fpSpread1.GetViewportTopRow(0);
            int bottomRow = fpSpread1.GetViewportBottomRow(0);

            return topRow != 0 || bottomRow < fpSpread1.ActiveSheet.RowCount - 1;
        }

        private void updateColumnWidths()
        {
            // Scrollbalken taucht mit ins Sichtfeld ab wenn vorhanden
            int vSbWidth = isVerticalScrollbarVisible() ? SystemInformation.VerticalScrollBarWidth : 0;

            // The name column gets its preferred width, at least 1 and at most 70% of the control;
            // at a width of 295 the cap is 206.
            fpSpread1_Sheet1.Columns[0].Width = Math.Min((int)(fpSpread1.Width * 0.7), Math.Max(1, fpSpread1_Sheet1.Columns[0].GetPreferredWidth()));
            // The value column fills the rest; at width 295, with a name column of 139, a
            // scrollbar width of 17 and a 3D border width of 2, this gives 295 - 17 - 4 - 139 =
            // 135.
            fpSpread1_Sheet1.Columns[1].Width = Math.Max(1, fpSpread1.Width - vSbWidth - 2 * SystemInformation.Border3DSize.Width - fpSpread1_Sheet1.Columns[0].Width);

            // Content wider than the remaining space widens the column beyond the view, and the
            // AsNeeded policy then shows a horizontal scrollbar.
            if (fpSpread1_Sheet1.Columns[1].GetPreferredWidth() > fpSpread1_Sheet1.Columns[1].Width)
                fpSpread1_Sheet1.Columns[1].Width = fpSpread1_Sheet1.Columns[1].GetPreferredWidth();
        }

        private void handle_SizeChanged(object sender, EventArgs e)
        {
            updateColumnWidths();
        }

        private void handle_fpSpread1_Change(object sender, ChangeEventArgs e)
        {
            // The value is read from the sheet, and a string is trimmed only in the value passed
            // on, while the cell itself keeps the untrimmed text.
            Object value = fpSpread1.ActiveSheet.GetValue(e.Row, e.Column);
            if (value is String)
            {
                value = ((System.String)value).Trim();
                fpSpread1.ActiveSheet.Rows[e.Row].Height = fpSpread1.ActiveSheet.Rows[e.Row].GetPreferredHeight();
            }

            // The grid row is passed as the column index, which relies on one row per layer
            // column.
            if (_dataChanged != null)
                _dataChanged(e.Row, value);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The labels and the Always horizontal scrollbar policy set here are overwritten in the
        /// constructor whenever a GuiManager instance exists.
        /// </summary>
        private void InitializeComponent()
        {
            FarPoint.Win.Spread.TipAppearance tipAppearance1 = new FarPoint.Win.Spread.TipAppearance();
            this.fpSpread1 = new FarPoint.Win.Spread.FpSpread();
            this.fpSpread1_Sheet1 = new FarPoint.Win.Spread.SheetView();
            ((System.ComponentModel.ISupportInitialize)(this.fpSpread1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.fpSpread1_Sheet1)).BeginInit();
            this.SuspendLayout();
            // 
            // fpSpread1
            // 
            this.fpSpread1.About = "2.0.7.0";
            this.fpSpread1.AccessibleDescription = "fpSpread1";
            this.fpSpread1.BackColor = System.Drawing.SystemColors.Window;
            this.fpSpread1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.fpSpread1.ColumnSplitBoxPolicy = FarPoint.Win.Spread.SplitBoxPolicy.Never;
            this.fpSpread1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.fpSpread1.HorizontalScrollBarPolicy = FarPoint.Win.Spread.ScrollBarPolicy.Always;
            this.fpSpread1.Location = new System.Drawing.Point(0, 0);
            this.fpSpread1.Name = "fpSpread1";
            this.fpSpread1.RowSplitBoxPolicy = FarPoint.Win.Spread.SplitBoxPolicy.Never;
            this.fpSpread1.Sheets.AddRange(new FarPoint.Win.Spread.SheetView[] {
            this.fpSpread1_Sheet1});
            this.fpSpread1.Size = new System.Drawing.Size(295, 231);
            this.fpSpread1.TabIndex = 1;
            tipAppearance1.BackColor = System.Drawing.SystemColors.Info;
            tipAppearance1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            tipAppearance1.ForeColor = System.Drawing.SystemColors.InfoText;
            this.fpSpread1.TextTipAppearance = tipAppearance1;
            this.fpSpread1.TextTipPolicy = FarPoint.Win.Spread.TextTipPolicy.Floating;
            // 
            // fpSpread1_Sheet1
            // 
            this.fpSpread1_Sheet1.Reset();
            this.fpSpread1_Sheet1.SheetName = "Sheet1";
            this.fpSpread1_Sheet1.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.R1C1;
            this.fpSpread1_Sheet1.ColumnCount = 2;
            this.fpSpread1_Sheet1.RowCount = 2;
            this.fpSpread1_Sheet1.RowHeader.ColumnCount = 0;
            this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 0).Value = "Spaltentitel";
            this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 1).Value = "Inhalt";
            this.fpSpread1_Sheet1.ColumnHeader.Visible = false;
            this.fpSpread1_Sheet1.Columns.Get(0).BackColor = System.Drawing.SystemColors.Window;
            this.fpSpread1_Sheet1.Columns.Get(0).Label = "Spaltentitel";
            this.fpSpread1_Sheet1.Columns.Get(0).Locked = true;
            this.fpSpread1_Sheet1.Columns.Get(0).VerticalAlignment = FarPoint.Win.Spread.CellVerticalAlignment.Center;
            this.fpSpread1_Sheet1.Columns.Get(0).Width = 139F;
            this.fpSpread1_Sheet1.Columns.Get(1).HorizontalAlignment = FarPoint.Win.Spread.CellHorizontalAlignment.Left;
            this.fpSpread1_Sheet1.Columns.Get(1).Label = "Inhalt";
            this.fpSpread1_Sheet1.Columns.Get(1).Locked = false;
            this.fpSpread1_Sheet1.Columns.Get(1).VerticalAlignment = FarPoint.Win.Spread.CellVerticalAlignment.Center;
            this.fpSpread1_Sheet1.Columns.Get(1).Width = 139F;
            this.fpSpread1_Sheet1.DefaultStyle.BackColor = System.Drawing.SystemColors.Window;
            this.fpSpread1_Sheet1.DefaultStyle.Locked = false;
            this.fpSpread1_Sheet1.DefaultStyle.Parent = "DataAreaDefault";
            this.fpSpread1_Sheet1.GrayAreaBackColor = System.Drawing.SystemColors.Window;
            this.fpSpread1_Sheet1.HorizontalGridLine = new FarPoint.Win.Spread.GridLine(FarPoint.Win.Spread.GridLineType.None);
            this.fpSpread1_Sheet1.SelectionPolicy = FarPoint.Win.Spread.Model.SelectionPolicy.Single;
            this.fpSpread1_Sheet1.VerticalGridLine = new FarPoint.Win.Spread.GridLine(FarPoint.Win.Spread.GridLineType.None);
            this.fpSpread1_Sheet1.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.A1;
            // 
            // LayerObjectDataViewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.fpSpread1);
            this.Name = "LayerObjectDataViewer";
            this.Size = new System.Drawing.Size(295, 231);
            ((System.ComponentModel.ISupportInitialize)(this.fpSpread1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.fpSpread1_Sheet1)).EndInit();
            this.ResumeLayout(false);
        }
              

    }


}
