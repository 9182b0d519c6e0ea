using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// User control in the dockable calc window for the ABC calcualtion.
    /// </summary>
    internal partial class CalcABC : CalcControlBase
    {
        #region private members

        /// <summary>
        /// Width of the Spread table at design time.
        /// </summary>
        private Int32 _InitialTableWidth;

        /// <summary>
        /// True once the column widths have been rescaled to the current table width.
        /// </summary>
        private Boolean _ColumnWidthsScaled;

        #endregion //private members

        #region ctor

        /// <summary>
        /// Default constructor. 
        /// </summary>
        public CalcABC()
        {
            InitializeComponent();
            // Captured before any resize, so that InitGridColumnWidths can compare the current
            // width against the design width.
            _InitialTableWidth = fpSpread1.Width;
            this.Load += new EventHandler(Handle_CalcABC_Load);

            cmbDestLayer.SelectedIndexChanged += new EventHandler(Handle_cmbDestLayer_SelectedIndexChanged);
            numericUpDown1.ValueChanged += new EventHandler(Handle_numericUpDown1_ValueChanged);
            fpSpread1.EditModeOff += new EventHandler(Handle_fpSpread1_EditModeOff);
            // When no layer has a numeric column, an error label is shown instead and the combo
            // boxes stay empty. InitializationError then makes ValidateInput refuse the
            // calculation.
            if (ValidateProjectContent())
            {
                InitStrings();
                InitControls();
            }
        }

        #endregion //ctor

        #region member functions

        /// <summary>
        /// Does some validation of the input fields of the calculation form.
        /// </summary>
        /// <returns>False if some values are unacceptable, true otherwise.</returns>
        public override Boolean ValidateInput()
        {
            if (InitializationError)
            {
                GuiMessages.ShowMessage(GuiComponentAccessor.Instance.StringTable.Get("Msg_CalculationNotAvailable"));
                return false;
            }

            return resultColumnControl1.ValidateInput();
        }

        /// <summary>
        /// Starts the ABC classification of the selected column.
        /// </summary>
        internal override void Calculate()
        {
            Layer destLayer = (Layer)cmbDestLayer.SelectedItem;
            Column colToClassify = (Column)cmbDestLayerColumns.SelectedItem;
            // Open transaction with BeginChangeLayer/EndChangeLayer. 
            ProjectLayerProvider.BeginChangeLayer(destLayer);
            try
            {
                // The main form shows a wait cursor during classification. The finally block
                // restores it.
                GuiManager.Instance.MainForm.Cursor = Cursors.WaitCursor;
                string[] labels = GetLabelsOfGrid();
                // A new classification column is made at least 5 characters wide, or as wide as
                // the longest label if that is longer.
                int maxLabelLength = 5;
                for (int i = 0; i < labels.Length; i++)
                    maxLabelLength = Math.Max(maxLabelLength, labels[i].Length);

                // All inserts and the classification run inside one named layer transaction.
                destLayer.StartTransaction("TA_InsertABC");
                SymeLor.GeoMarketing.Api.Column resultColumn = null;
                // No selected column means the user asked for a new one, so it is inserted into
                // the layer here.
                if (resultColumnControl1.SelectedColumn == null)
                {
                    // Name of new column might be updated during execution of InsertColumn in case of invalid given name.
                    resultColumn = destLayer.InsertColumn( resultColumnControl1.NewColumnName, LayerColumnType.Classification, -1, maxLabelLength);
                }
                else
                {
                    resultColumn = resultColumnControl1.SelectedColumn;
                }
                // Labels and percentages are passed as parallel arrays, one entry per grid row.
                destLayer.ClassifyABC(colToClassify.Key, resultColumn.Key, GetPercentValuesOfGrid(), labels);
                destLayer.CommitTransaction();
            }
            catch
            {
                destLayer.RollbackTransaction();
                throw;
            }
            finally
            {
                ProjectLayerProvider.EndChangeLayer(destLayer);
                GuiManager.Instance.MainForm.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Initializes the dialog with given values.
        /// </summary>
        /// <param name="destLayer">Layer whose column is going to be classified.</param>
        /// <param name="column">Column to be classified.</param>
        /// <param name="values">Class percentage.</param>
        public void SetValues(Layer destLayer, Column column, List<Decimal> values)
        {
            // Selecting the layer fires Handle_cmbDestLayer_SelectedIndexChanged, which refills
            // cmbDestLayerColumns. The column must therefore be selected afterwards.
            this.cmbDestLayer.SelectedItem = destLayer;
            this.cmbDestLayerColumns.SelectedItem = column;
            // Setting Value raises ValueChanged when the count differs. That resizes the grid and
            // writes default content, which the loop below then overwrites, so this line must come
            // before the loop.
            this.numericUpDown1.Value = values.Count;
            // Labels are built by incrementing the character, so 'A', 'B', 'C' and so on, one per
            // value.
            char idLetter = 'A';
            for (int i = 0; i < values.Count; i++)
            {
                this.fpSpread1_Sheet1.Cells[i, 0].Value = (double)values[i];
                this.fpSpread1_Sheet1.Cells[i, 1].Value = idLetter.ToString();
                idLetter++;
            }

        }

        #endregion //member functions

        #region private member functions


        /// <summary>
        /// Finds out if there are layers with numeric columns in the project.
        /// </summary>
        /// <returns>False if there is no such layer, true otherwise.</returns>
        private Boolean ValidateProjectContent()
        {
            foreach (Layer testLayer in SortedProjectLayers)
            {
                // Layers are loaded before NumericColumnCount is read.
                ProjectLayerProvider.Load(testLayer);
                if (testLayer.NumericColumnCount > 0)
                {
                    return true;
                }
            }
            ShowErrorLabel(GuiManager.StringTable.Get("frmCalculation_NoLayersWithNumericColumnsInProject"));
            return false;
        }

        /// <summary>
        /// Initializes the combo box of result layers with values.
        /// List of result layers only contains those layers with numeric columns.
        /// </summary>
        private void InitControls()
        {
            Collection<LayerColumnType> allowedColumnTypes = new Collection<LayerColumnType>();
            allowedColumnTypes.Add(LayerColumnType.Classification);
            resultColumnControl1.AllowedColumnTypes = allowedColumnTypes;
            foreach (Layer testLayer in SortedProjectLayers)
            {
                ProjectLayerProvider.Load(testLayer);
                if (testLayer.NumericColumnCount > 0)
                {
                    cmbDestLayer.Items.Add(testLayer);
                }
            }

            Layer initialLayer = InitializationLayer;
            // The initialization layer is only preselected if it appears in the list, that is, if
            // it has at least one numeric column. Otherwise the first listed layer is used.
            if ((initialLayer != null) && cmbDestLayer.Items.Contains(initialLayer))
            {
                cmbDestLayer.SelectedItem = initialLayer;
            }
            else if (cmbDestLayer.Items.Count > 0)
            {
                cmbDestLayer.SelectedIndex = 0;
            }

            InitGridContent();

            // Remove application-keys from F2/F3 keys.
            FarPoint.Win.Spread.InputMap im = fpSpread1.GetInputMap(FarPoint.Win.Spread.InputMapMode.WhenAncestorOfFocused);
            FarPoint.Win.Spread.Keystroke F2 = new FarPoint.Win.Spread.Keystroke(Keys.F2, Keys.None);
            FarPoint.Win.Spread.Keystroke F3 = new FarPoint.Win.Spread.Keystroke(Keys.F3, Keys.None);
            // F2 starts cell editing inside the grid. F3 is mapped to no action so that it does
            // nothing while the grid has focus.
            im.Put(F2, FarPoint.Win.Spread.SpreadActions.StartEditing);
            im.Put(F3, FarPoint.Win.Spread.SpreadActions.None);
        }

        /// <summary>
        /// Initializes all strings of this calculation form.
        /// </summary>
        private void InitStrings()
        {
            fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 0).Value = GuiManager.StringTable.Get("frmCalculation_ABCPercent");
            fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 1).Value = GuiManager.StringTable.Get("frmCalculation_ABCText");

            // Both the header cell text and the column Label are replaced with localized strings,
            // overriding the designer defaults.
            fpSpread1_Sheet1.Columns.Get(0).Label = GuiManager.StringTable.Get("frmCalculation_ABCPercent");
            fpSpread1_Sheet1.Columns.Get(1).Label = GuiManager.StringTable.Get("frmCalculation_ABCText");
        }

        #region event handling

        /// <summary>
        /// Handler for the Load event of the class.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">EventArgs.</param>
        private void Handle_CalcABC_Load(object sender, EventArgs e)
        {
            InitGridColumnWidths();
        }

        /// <summary>
        /// Event handler for selection changed event of the combobox cmbDestLayer.
        /// Updates the values of the combobox cmbDestLayerColumns.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">EventArgs.</param>
        private void Handle_cmbDestLayer_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.resultColumnControl1.SelectedLayer = (Layer)cmbDestLayer.SelectedItem;
            resultColumnControl1.DefaultNewColumnText = GuiManager.StringTable.Get("frmCalculation_DefNewABCColumnName");

            ProjectLayerProvider.Load((Layer)cmbDestLayer.SelectedItem);
            cmbDestLayerColumns.Items.Clear();
            foreach (Column column in ((Layer)cmbDestLayer.SelectedItem).Columns)
            {
                if (column.IsNumeric)
                {
                    cmbDestLayerColumns.Items.Add(column);
                }
            }

            // Only numeric columns are offered for classification, and the first one is
            // preselected if any exist.
            if (cmbDestLayerColumns.Items.Count > 0)
                cmbDestLayerColumns.SelectedIndex = 0;
        }

        /// <summary>
        /// Event handler for value changed event of the numericUpDown1 component of the class.
        /// </summary>
        /// <param name="sender">The event's source.</param>
        /// <param name="e">The EventArgs.</param>
        private void Handle_numericUpDown1_ValueChanged(object sender, EventArgs e)
        {
            // The row count must be set before InitGridContent, because that method decides
            // between the fixed and the evenly spaced defaults based on RowCount.
            fpSpread1_Sheet1.RowCount = (Int32)numericUpDown1.Value;
            InitGridContent();
            // Changing the row count can show or hide the vertical scrollbar, so the last column
            // width is recomputed.
            InitGridColumnWidths();

        }

        /// <summary>
        /// Event handler for edit mode off event of the fpSpread1 component of the class.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The EventArgs.</param>
        private void Handle_fpSpread1_EditModeOff(object sender, EventArgs e)
        {
            // Have to check the value of the class catchment area.
            if (fpSpread1_Sheet1.ActiveCell.Column.Index == 0)
            {
                // Percent limits are capped at 100 here, although the number cell type itself
                // allows values up to 10000.
                Double percentValue = (Double)this.fpSpread1_Sheet1.ActiveCell.Value;
                if (percentValue > 100)
                {
                    this.fpSpread1_Sheet1.ActiveCell.Value = 100;
                }
            }

        }

        #endregion //event handling

        /// <summary>
        /// Initializes the content grid.
        /// </summary>
        private void InitGridContent()
        {
            // Up to three rows get the fixed limits 25, 50 and 100 with the class labels A, B and
            // C. Only as many of these as there are rows are filled.
            if (fpSpread1_Sheet1.RowCount <= 3)
            {
            this.fpSpread1_Sheet1.Cells[0, 0].Value = 25.0f;
            this.fpSpread1_Sheet1.Cells[0, 1].Value = GuiManager.StringTable.Get("CalculationsABCClass","A");

                if (fpSpread1_Sheet1.RowCount > 1)
                {
            this.fpSpread1_Sheet1.Cells[1, 0].Value = 50.0f;
            this.fpSpread1_Sheet1.Cells[1, 1].Value = GuiManager.StringTable.Get("CalculationsABCClass","B");
                }

                if (fpSpread1_Sheet1.RowCount > 2)
                {
            this.fpSpread1_Sheet1.Cells[2, 0].Value = 100.0f;
            this.fpSpread1_Sheet1.Cells[2, 1].Value = GuiManager.StringTable.Get("CalculationsABCClass","C");
                }
            }
            else
            {
                // Integer division. With 6 rows the step is 16, so the first five limits are 16,
                // 32, 48, 64 and 80. With 7 rows the step is 14. The last row is always set to 100
                // below, whatever the remainder.
                Int32 classdiff = 100 / fpSpread1_Sheet1.RowCount;
                for (int i = 1; i < fpSpread1_Sheet1.RowCount; i++)
                {
                    this.fpSpread1_Sheet1.Cells[i - 1, 0].Value = (i * classdiff);
                    this.fpSpread1_Sheet1.Cells[i - 1, 1].Value = GuiManager.StringTable.Get("CalculationsABCClass", i.ToString());
                }
                this.fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 1, 0].Value = 100.0f;
                this.fpSpread1_Sheet1.Cells[fpSpread1_Sheet1.RowCount - 1, 1].Value = GuiManager.StringTable.Get("CalculationsABCClass", fpSpread1_Sheet1.RowCount.ToString());
            }
        }

        /// <summary>
        /// Adapts the column widths of the Grid to the size of the spread grid.
        /// </summary>
        private void InitGridColumnWidths()
        {
            Graphics g = this.CreateGraphics();
            // The width is rescaled only once and only above 96 dpi, by the ratio of the current width to the
            // design width. For example, a design width of 300 now drawn at 375 gives 1.25, so a
            // 130 column becomes 162.5.
            Single widthFactor = (!_ColumnWidthsScaled && g.DpiX > 96) ? ((Single)this.fpSpread1.Width / (Single)_InitialTableWidth) : 1.0f;
            _ColumnWidthsScaled = true;
            g.Dispose();
            Single cur = 0;
            for (Int32 i = 0; i < fpSpread1_Sheet1.ColumnCount - 1; ++i)
            {
                fpSpread1_Sheet1.Columns[i].Width = fpSpread1_Sheet1.Columns[i].Width * widthFactor;
                cur = cur + (Int32)fpSpread1_Sheet1.Columns[i].Width;
            }
            // Determine width of vertical scrollbar, if visible.
            Int32 referenceWidth = VScrollbarVisible() ? SystemInformation.VerticalScrollBarWidth : 0;

            // The last column takes whatever width remains after the other columns, both 3D
            // borders and the vertical scrollbar, if shown, so the grid fills the control without
            // a horizontal scrollbar.
            fpSpread1_Sheet1.Columns[fpSpread1_Sheet1.ColumnCount - 1].Width =
                fpSpread1.Width - cur - 2 * SystemInformation.Border3DSize.Width - referenceWidth;
        }

        /// <summary>
        /// Determines if a vertical scrollbar is visible.
        /// </summary>
        /// <returns>True if vertical scrollbar is visible, false otherwise.</returns>
        private Boolean VScrollbarVisible()
        {
            int viewportTopRow = fpSpread1.GetViewportTopRow(0);
            int viewportBottomRow = fpSpread1.GetViewportBottomRow(0);
            // The scrollbar is taken as visible when the viewport does not start at the first row
            // or does not reach the last row.
            return viewportTopRow != 0 || viewportBottomRow < fpSpread1.ActiveSheet.RowCount - 1;
        }

        /// <summary>
        /// Delivers the labels of the class grid as one-to-one projection of rows to the array.
        /// </summary>
        /// <returns>Returns the labels of all classes as array of string.</returns>
        private String[] GetLabelsOfGrid()
        {
            String[] result = new String[fpSpread1_Sheet1.RowCount];
            for (int i = 0; i < fpSpread1_Sheet1.RowCount; i++)
            {
                result[i] = this.fpSpread1_Sheet1.Cells[i, 1].Value.ToString();
            }
            return result;
        }

        /// <summary>
        /// Reads the percentage values of all entries of the class grid from grid.
        /// </summary>
        /// <returns>Returns the percentage values from the Dialog's class table.</returns>
        public Single[] GetPercentValuesOfGrid()
        {
            Single[] result = new Single[fpSpread1_Sheet1.RowCount];

            for (int i = 0; i < fpSpread1_Sheet1.RowCount; i++)
            {
                Object cellVal = this.fpSpread1_Sheet1.Cells[i, 0].Value;
                // Cells can hold Int32 (designer defaults, or the computed limits for more than
                // three rows), Single (the 25.0f style defaults) or Double (SetValues and user
                // edits). All of them are converted to Single.
                if ( cellVal is Int32 )
                {
                    result[i] = (Int32)this.fpSpread1_Sheet1.Cells[i, 0].Value;
                }
                else if ( cellVal is Double )
                {
                    result[i] = (Single)(Double)this.fpSpread1_Sheet1.Cells[i, 0].Value;
                }
                else if ( cellVal is Single )
                {
                    result[i] = (Single)this.fpSpread1_Sheet1.Cells[i, 0].Value;
                }
                else
                    throw new ArgumentException("Parse error reading percentage. Object type is " + cellVal.GetType().ToString() + ".");
            }
            return result;
        }

        #endregion //private member functions

    }
}
