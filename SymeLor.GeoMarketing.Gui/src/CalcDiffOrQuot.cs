/*
 * Lets the user pick a layer that has numeric columns and two of its numeric columns, then writes
 * their difference or quotient into a new or existing column of that layer as a formula. The
 * constructor flag picks subtraction or division, and the label preview, the default new column
 * name and the formula all follow it. On construction the control checks that some layer has
 * numeric columns and fills the layer list. Selecting a layer refills both column lists through
 * its handler. Calculate runs inside a layer transaction bracketed by BeginChangeLayer and
 * EndChangeLayer.
 */
using System;
using System.Windows.Forms;

using Infragistics.Win.UltraWinGrid;
using Infragistics.Win.UltraWinStatusBar;
using Infragistics.Win.UltraWinTabControl;
using Infragistics.Win.UltraWinTree;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.RegioControls;
using SymeLor.GeoMarketing.Reporting;
using SymeLor.GeoMarketing.Shared;


namespace SymeLor.GeoMarketing.Gui
{
    internal partial class CalcDiffOrQuot : CalcControlBase
    {
        /// <summary>
        /// True for difference (first minus second), false for quotient (first divided by second).
        /// </summary>
        private bool _CalcDiff;

        /// <summary>
        /// _CalcDiff stays false here, so this instance computes quotients, and the layer list
        /// handler is not attached.
        /// </summary>
        public CalcDiffOrQuot()
        {
            InitializeComponent();
        }

        public CalcDiffOrQuot(bool CalcDiff)
        {
            InitializeComponent();
            _CalcDiff = CalcDiff;
            // Subscribed before InitControls so that the layer selected there at once fills the
            // column lists and the result control.
            cmbDestLayer.SelectedIndexChanged += new EventHandler(Handle_cmbDestLayer_SelectedIndexChanged);
            // If no layer has numeric columns, an error label is shown and every list stays empty.
            if (ValidateProjectContent())
            {
                InitControls();
            }
        }

        #region CalcControlBase Members

        public override bool ValidateInput()
        {
            if (InitializationError)
            {
                GuiMessages.ShowMessage(GuiComponentAccessor.Instance.StringTable.Get("Msg_CalculationNotAvailable"));
                return false;
            }

            return resultColumnControl1.ValidateInput();
        }

        /// <summary>
        /// Reads the three selections and writes the formula into the result column. Any failure
        /// rolls the transaction back and is rethrown to the caller. The finally block always ends
        /// the layer change and restores the cursor.
        /// </summary>
        internal override void Calculate()
        {
            Layer selectedLayer = (Layer)cmbDestLayer.SelectedItem;
            Column firstColumn = (Column)cmbFirstColumn.SelectedItem;
            Column secondColumn = (Column)cmbSecondColumn.SelectedItem;
            
            ProjectLayerProvider.BeginChangeLayer(selectedLayer);
            try
            {
                GuiManager.Instance.MainForm.Cursor = Cursors.WaitCursor;

                selectedLayer.StartTransaction("TA_InsertDifference");

                Column newColumn = null;

                // A null SelectedColumn means the user entered a new name, so a value column is
                // inserted with that name.
                if (resultColumnControl1.SelectedColumn == null)//new name; add column
                {
                    newColumn = selectedLayer.InsertColumn(resultColumnControl1.NewColumnName, LayerColumnType.Value, -1, 0);
                }
                else
                {
                    newColumn = resultColumnControl1.SelectedColumn;//existing column;
                }
                if (_CalcDiff)
                {
                    // Builds a formula from the columns' codes, such as codeA-codeB, with the
                    // first column always as the left operand.
                    newColumn.FillFromFormula(Tools.ColumnIndexToCode(firstColumn.Index) + "-" + Tools.ColumnIndexToCode(secondColumn.Index));
                }
                else
                {
                    newColumn.FillFromFormula(Tools.ColumnIndexToCode(firstColumn.Index) + "/" + Tools.ColumnIndexToCode(secondColumn.Index));
                }
                selectedLayer.CommitTransaction();
            }
            catch
            {
                selectedLayer.RollbackTransaction();
                throw;
            }
            finally
            {
                ProjectLayerProvider.EndChangeLayer(selectedLayer);
                GuiManager.Instance.MainForm.Cursor = Cursors.Default;
            }

        }
        #endregion

        #region private stuff

        /// <summary>
        /// Loads each layer in turn and stops at the first one with at least one numeric column.
        /// </summary>
        private bool ValidateProjectContent()
        {
            //need to set a valid layer before further initialization
            foreach (Layer l in SortedProjectLayers)
            {
                CalcControlBase.ProjectLayerProvider.Load(l);
                if (l.NumericColumnCount > 0)
                {
                    return true;
                }
            }

            ShowErrorLabel(GuiManager.StringTable.Get("frmCalculation_NoLayersWithNumericColumnsInProject"));
            return false;
        }

        private void InitControls()
        {
            foreach (Layer layer in SortedProjectLayers)
            {
                CalcControlBase.ProjectLayerProvider.Load(layer);
                if (layer.NumericColumnCount > 0)
                {
                    cmbDestLayer.Items.Add(layer);
                }
            }

            // Keeps the initialization layer if it is in the list, otherwise falls back to the
            // first layer.
            Layer tmpLayer = InitializationLayer;
            if (tmpLayer != null && cmbDestLayer.Items.Contains(tmpLayer))
            {
                cmbDestLayer.SelectedItem = tmpLayer;
            }
            else if (cmbDestLayer.Items.Count > 0)
            {
                cmbDestLayer.SelectedIndex = 0;
            }
        }

        private void Handle_cmbDestLayer_SelectedIndexChanged(object sender, EventArgs e)
        {
            resultColumnControl1.SelectedLayer = (Layer)cmbDestLayer.SelectedItem;
            if (_CalcDiff)
            {
                resultColumnControl1.DefaultNewColumnText = GuiManager.StringTable.Get("frmCalculation_DefNewDiffColumnName");
            }
            else
            {
                resultColumnControl1.DefaultNewColumnText = GuiManager.StringTable.Get("frmCalculation_DefNewQuotColumnName");
            }
           
            // The layer is loaded before its Columns are listed, and both lists get the same
            // numeric columns in the same order.
            CalcControlBase.ProjectLayerProvider.Load((Layer)cmbDestLayer.SelectedItem);
            cmbFirstColumn.Items.Clear();
            cmbSecondColumn.Items.Clear();
            foreach (Column column in ((Layer)cmbDestLayer.SelectedItem).Columns)
            {
                if (column.IsNumeric)
                {
                    cmbFirstColumn.Items.Add(column);
                    cmbSecondColumn.Items.Add(column);
                }
            }

            if (cmbFirstColumn.Items.Count > 0)
            {
                cmbFirstColumn.SelectedIndex = 0;
            }

            // The second list defaults to index 1, so the two operands differ when possible. With
            // a single numeric column both use it.
            if (cmbSecondColumn.Items.Count > 1)
            {
                cmbSecondColumn.SelectedIndex = 1;
            }
            else if (cmbSecondColumn.Items.Count == 1)
            {
                cmbSecondColumn.SelectedIndex = 0;
            }
        }



        #endregion
        /// <summary>
        /// Shared by both column lists. It shows a preview like "A - B" or "A : B" using the lists'
        /// display text.
        /// </summary>
        private void cmb_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_CalcDiff)
            {
                lbResult.Text = cmbFirstColumn.Text + " - " + cmbSecondColumn.Text;
            }
            else
            {
                lbResult.Text = cmbFirstColumn.Text + " : " + cmbSecondColumn.Text;
            }
        }

    }
}
