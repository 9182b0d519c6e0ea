using System;
using System.Linq;
using System.Windows.Forms;
using G = SymeLor.GeoMarketing.Gui;
using System.Resources;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui
{
    internal partial class CalcTrend : CalcControlBase
    {
        /// <summary>
        /// The SelectedIndexChanged handler is attached before InitControls runs, so selecting the
        /// initial layer there already fills the source list and the result column picker.
        /// </summary>
        public CalcTrend()
        {
            InitializeComponent();
            this.cmbDestLayer.SelectedIndexChanged += new EventHandler(Handle_cmbDestLayer_SelectedIndexChanged);
            
            // If no layer has two numeric columns, the controls stay empty and only the error
            // label is shown.
            if (this.ValidateProjectContent() == true)
            {
                this.InitControls();
            }
        }

        //--------------------------------------------------------------------
        public override bool ValidateInput()
        {
            if (this.InitializationError == true)
            {
                GuiMessages.ShowMessage(GuiComponentAccessor.Instance.StringTable.Get("Msg_CalculationNotAvailable"));
                return false;
            }
            // A trend needs at least two source columns.
            if (this.clbTrendColumns.CheckedIndices.Count < 2)
            {
                GuiMessages.ShowHint(GuiManager.StringTable.Get("SelectMin2Cols"));
                this.clbTrendColumns.Focus();
                return false;
            }
            if (this.resultColumnControl1.ValidateInput() == false)
                return false;
            //the selected "new column" shouldn't be amongst the selected columns
            for (int i = 0; i < this.clbTrendColumns.CheckedItems.Count; i++)
            {
                // A target column that is also a source would be a circular reference. The
                // offending entry is selected so the user can see it. When a new column is
                // requested, SelectedColumn is null and no entry matches.
                if ((this.clbTrendColumns.CheckedItems[i] as GeoMarketing.Api.Column).Equals(this.resultColumnControl1.SelectedColumn) == true)
                {
                    GuiMessages.ShowHint(GuiManager.StringTable.Get("CircularReferenceDetected"));
                    this.clbTrendColumns.SelectedIndex = i;
                    return false;
                }
            }
            return true;
        }




        internal override void Calculate()
        {
            Api.Layer layer = (Api.Layer)this.cmbDestLayer.SelectedItem;
            // Paired with EndChangeLayer in the finally block, so the layer change is always
            // closed, even when filling fails.
            CalcControlBase.ProjectLayerProvider.BeginChangeLayer(layer);
            try
            {
                GuiManager.Instance.MainForm.Cursor = Cursors.WaitCursor;

                layer.StartTransaction("TA_InsertTrend");

                Api.Column destColumn = null;
                // insert new column or use the selected column
                if (this.resultColumnControl1.SelectedColumn == null)
                    destColumn = layer.InsertColumn(this.resultColumnControl1.NewColumnName, Api.LayerColumnType.Double, -1, 0);
                else destColumn = this.resultColumnControl1.SelectedColumn;

                // compose the formula
                // TREND(column1 [, column2 [, ...]])
                // Example for an exponential trend:
                // EXPTREND(C1,C2,C3,C7)
                string formula = this.rbExponential.Checked ? "EXPTREND (" : "LINEARTREND (";

                Api.Column[] srcColumns = this.GetCheckedSourceColumns();
                // Separators go only between entries: three checked columns give two ", " and a
                // string like "LINEARTREND (a, b, c)".
                for (int i = 0; i < srcColumns.Length; i++)
                {
                    // convert column index to column code
                    formula += Tools.ColumnIndexToCode(srcColumns[i].Index);

                    // insert comma if not last column
                    if (i < srcColumns.Length - 1)
                        formula += ", ";
                }
                formula += ")";
                // assign the formula to the column, thus filling it
                destColumn.FillFromFormula(formula);
                layer.CommitTransaction();
            }
            catch
            {
                layer.RollbackTransaction();
                throw;
            }
            finally
            {
                CalcControlBase.ProjectLayerProvider.EndChangeLayer(layer);
                GuiManager.Instance.MainForm.Cursor = Cursors.Default;
            }
        }
        
        //--------------------------------------------------------------------
        private bool ValidateProjectContent()
        {
            // check if there is a source layer with at least 2 numeric columns
            foreach (Api.Layer layer in CalcControlBase.SortedProjectLayers)
            {
                CalcControlBase.ProjectLayerProvider.Load(layer);

                // "> 1" means at least two numeric columns, the minimum that ValidateInput
                // accepts.
                if (layer.NumericColumnCount > 1)
                    return true;
            }
            this.ShowErrorLabel(GuiManager.StringTable.Get("frmCalculation_NoLayersWith2NumericColumnsInProject"));
            return false;
        }

        /// <summary>
        /// Initializes the layer combobox with the available destination layers. Available columns for the
        /// source are set up afterwards.
        /// </summary>
        private void InitControls()
        {
            // get all layers with at least one numerical column
            foreach (Api.Layer layer in CalcControlBase.SortedProjectLayers)
            {
                CalcControlBase.ProjectLayerProvider.Load(layer);

                // One numeric column is enough to be listed here. On such a layer, ValidateInput
                // then rejects the input because fewer than two columns can be checked.
                if (layer.NumericColumnCount > 0)
                    this.cmbDestLayer.Items.Add(layer);
            }

            // try to select the layer from which this dialog was invoked
            Api.Layer initLayer = this.InitializationLayer;
            // Setting the selection raises SelectedIndexChanged, which fills the column lists.
            // With no items, nothing is selected and both lists stay empty.
            if (initLayer != null && this.cmbDestLayer.Items.Contains(initLayer) == true)
                this.cmbDestLayer.SelectedItem = initLayer;
            else if (this.cmbDestLayer.Items.Count > 0)
                this.cmbDestLayer.SelectedIndex = 0;
            this.rbLinear.Checked = true;
        }

        /// <summary>
        /// Handles changes in the "destination layer" combo. All other controls are
        /// initialized according to the selected layer.
        /// </summary>
        private void Handle_cmbDestLayer_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedLayer must be set first. It rebuilds the picker and selects entry 0, so the
            // default text set next is written into the name textbox.
            this.resultColumnControl1.SelectedLayer = (Api.Layer)this.cmbDestLayer.SelectedItem;
            this.resultColumnControl1.DefaultNewColumnText = GuiManager.StringTable.Get("frmCalculation_DefNewTrendColumnName");
            ProjectLayerProvider.Load((Api.Layer)this.cmbDestLayer.SelectedItem);
            //
            this.clbTrendColumns.Items.Clear();
            // The list is cleared above, so checks from the previous layer are dropped. Only
            // numeric columns are offered as sources.
            foreach (Api.Column column in ((Api.Layer)this.cmbDestLayer.SelectedItem).Columns)
            {
                if (column.IsNumeric == true)
                {
                    this.clbTrendColumns.Items.Add(column);
                }
            }
        }
        //--------------------------------------------------------------------
        /// <summary>
        /// For all checked columns in clbTrendColumns, returns the associated
        /// columns from the project as an array.
        /// </summary>
        private Api.Column[] GetCheckedSourceColumns()
        {
            // The array follows CheckedItems order, which fixes the argument order in the formula.
            Api.Column[] checkedCols = new SymeLor.GeoMarketing.Api.Column[this.clbTrendColumns.CheckedItems.Count];
            int i = 0;
            foreach (Api.Column column in this.clbTrendColumns.CheckedItems)
            {
                checkedCols[i++] = column;
            }
            return checkedCols;
        }
    }
}
