/*
 * Builds a panel that fills a chosen or newly inserted result column of one layer with the formula
 * result of one numeric column's Index over another. The constructor wires the layer handler,
 * checks that some project layer has a numeric column, then lists those layers. Selecting a layer
 * refills both column lists through its change handler. Calculate turns the two selected columns
 * into column codes and fills the result column inside a layer transaction, rolling back and
 * rethrowing on any exception.
 */
using System;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// Panel that fills a numeric result column with the formula
    /// "&lt;first&gt;.Index(&lt;second&gt;)", built over numeric columns of one layer.
    /// </summary>
    internal class CalcIndex : CalcControlBase
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ComboBox cmbDestLayer;
        private System.Windows.Forms.Label label2;
        private ResultColumnControl resultColumnControl1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ComboBox cmbFirstColumn;
        private System.Windows.Forms.ComboBox cmbSecondColumn;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label lbResult;

        public CalcIndex()
        {
            InitializeComponent();
            // Subscribed after InitializeComponent and before InitControls, so selecting the
            // initial layer in InitControls already fills both column lists.
            cmbDestLayer.SelectedIndexChanged += new EventHandler(Handle_cmbDestLayer_SelectedIndexChanged);
            // When no layer has a numeric column, InitControls is skipped and all three lists stay
            // empty; only the error label is shown.
            if (ValidateProjectContent())
            {
                InitControls();
            }
        }

        /// <summary>
        /// Returns false with a message when initialization failed; otherwise the result is
        /// whatever resultColumnControl1 reports.
        /// </summary>
        public override bool ValidateInput()
        {
            if (InitializationError)
            {
                GuiMessages.ShowMessage(GuiComponentAccessor.Instance.StringTable.Get("Msg_CalculationNotAvailable"));
                return false;
            }

            return resultColumnControl1.ValidateInput();
        }

        internal override void Calculate()
        {
            // Precondition: a layer and both columns are selected, since the as casts yield null
            // otherwise.
            Layer destLayer = cmbDestLayer.SelectedItem as Layer;
            Column firstColumn = cmbFirstColumn.SelectedItem as Column;
            Column secondColumn = cmbSecondColumn.SelectedItem as Column;

            // BeginChangeLayer is paired with EndChangeLayer in the finally block, so the layer is
            // ended whether the fill commits or throws.
            ProjectLayerProvider.BeginChangeLayer(destLayer);
            try
            {
                GuiManager.Instance.MainForm.Cursor = Cursors.WaitCursor;
                // The optional column insert and the fill run in one transaction, committed only
                // after the fill returns.
                destLayer.StartTransaction("TA_InsertIndex");

                // Prepare result column
                Column resultCol = null;
                // A null SelectedColumn means the user asked for a new column, which is always
                // inserted as Numeric.
                if (resultColumnControl1.SelectedColumn == null)
                    resultCol = destLayer.InsertColumn(resultColumnControl1.NewColumnName, LayerColumnType.FloatingPoint, -1, 0);
                else
                    resultCol = resultColumnControl1.SelectedColumn;

                // Calculate index
                resultCol.FillFromFormula(Tools.ColumnIndexToCode(firstColumn.Index) + ".Index(" + Tools.ColumnIndexToCode(secondColumn.Index) + ")");
                destLayer.CommitTransaction();
            }
            catch
            {
                // Rolls back and rethrows the original exception, leaving error reporting to the
                // caller.
                destLayer.RollbackTransaction();
                throw;
            }
            finally
            {
                ProjectLayerProvider.EndChangeLayer(destLayer);
                // Reset in finally so a failed calculation does not leave the main form showing
                // the wait cursor.
                GuiManager.Instance.MainForm.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Returns true as soon as any layer in SortedProjectLayers has a numeric column; otherwise
        /// shows the error label and returns false.
        /// </summary>
        private bool ValidateProjectContent()
        {
            foreach (Layer layer in SortedProjectLayers)
            {
                // Each layer is loaded before its NumericColumnCount is read; the loop stops at
                // the first match, so later layers are not loaded here.
                ProjectLayerProvider.Load(layer);

                if (layer.NumericColumnCount > 0)
                {
                    return true;
                }
            }

            ShowErrorLabel(GuiManager.StringTable.Get("frmCalculation_NoLayersWithNumericColumnsInProject"));
            return false;
        }

        /// <summary>
        /// Lists every layer with at least one numeric column, in SortedProjectLayers order.
        /// </summary>
        private void InitControls()
        {
            foreach (Layer layer in SortedProjectLayers)
            {
                ProjectLayerProvider.Load(layer);
                if (layer.NumericColumnCount > 0)
                {
                    cmbDestLayer.Items.Add(layer);
                }
            }

            Layer activeLayer = InitializationLayer;
            // The initialization layer is preferred only if it is in the list, i.e. it has at
            // least one numeric column.
            if (activeLayer != null && cmbDestLayer.Items.Contains(activeLayer))
            {
                cmbDestLayer.SelectedItem = activeLayer;
            }
            else if (cmbDestLayer.Items.Count > 0)
            {
                // Falls back to the first listed layer; the assignment fires the layer handler,
                // which fills the column lists.
                cmbDestLayer.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Points the result-column control at the selected layer and refills both column lists
        /// with its numeric columns in layer order.
        /// </summary>
        private void Handle_cmbDestLayer_SelectedIndexChanged(object sender, EventArgs e)
        {
            resultColumnControl1.SelectedLayer = (Layer)cmbDestLayer.SelectedItem;
            resultColumnControl1.DefaultNewColumnText = GuiManager.StringTable.Get("frmCalculation_DefNewIndexColumnName");

            // The layer must be loaded before its Columns are enumerated.
            ProjectLayerProvider.Load((Layer)cmbDestLayer.SelectedItem);
            cmbFirstColumn.Items.Clear();
            cmbSecondColumn.Items.Clear();
            foreach (Column c in ((Layer)cmbDestLayer.SelectedItem).Columns)
            {
                if (c.IsNumeric)
                {
                    cmbFirstColumn.Items.Add(c);
                    cmbSecondColumn.Items.Add(c);
                }
            }

            // Each SelectedIndex assignment fires cmb_SelectedIndexChanged, which refreshes the
            // preview label.
            if (cmbFirstColumn.Items.Count > 0)
                cmbFirstColumn.SelectedIndex = 0;
            // With two or more numeric columns the second list defaults to a different column;
            // with exactly one, both lists show the same column.
            if (cmbSecondColumn.Items.Count > 1)
                cmbSecondColumn.SelectedIndex = 1;
            else if (cmbSecondColumn.Items.Count == 1)
                cmbSecondColumn.SelectedIndex = 0;
        }

        /// <summary>
        /// Wired to both column lists in InitializeComponent; e.g. columns shown as Sales and Area
        /// give the preview "Sales.Index(Area)".
        /// </summary>
        private void cmb_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Preview only; it shows display names, whereas Calculate uses column codes.
            lbResult.Text = cmbFirstColumn.Text + ".Index(" + cmbSecondColumn.Text + ")";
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
        /// Designer layout; texts and positions come from the resource file through ApplyResources,
        /// and both column lists share cmb_SelectedIndexChanged.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CalcIndex));
            this.cmbDestLayer = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.resultColumnControl1 = new ResultColumnControl();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.lbResult = new System.Windows.Forms.Label();
            this.cmbFirstColumn = new System.Windows.Forms.ComboBox();
            this.cmbSecondColumn = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // cmbDestLayer
            // 
            this.cmbDestLayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbDestLayer.FormattingEnabled = true;
            resources.ApplyResources(this.cmbDestLayer, "cmbDestLayer");
            this.cmbDestLayer.Name = "cmbDestLayer";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // resultColumnControl1
            // 
            this.resultColumnControl1.AllowedColumnTypes = null;
            this.resultColumnControl1.DefaultNewColumnText = GuiStrings.CreateCirclesFinishedStepTitle;
            resources.ApplyResources(this.resultColumnControl1, "resultColumnControl1");
            this.resultColumnControl1.Name = "resultColumnControl1";
            this.resultColumnControl1.SelectedLayer = null;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.lbResult);
            this.groupBox1.Controls.Add(this.cmbFirstColumn);
            this.groupBox1.Controls.Add(this.cmbSecondColumn);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.label3);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // lbResult
            // 
            resources.ApplyResources(this.lbResult, "lbResult");
            this.lbResult.Name = "lbResult";
            // 
            // cmbFirstColumn
            // 
            this.cmbFirstColumn.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbFirstColumn.FormattingEnabled = true;
            resources.ApplyResources(this.cmbFirstColumn, "cmbFirstColumn");
            this.cmbFirstColumn.Name = "cmbFirstColumn";
            this.cmbFirstColumn.SelectedIndexChanged += new System.EventHandler(this.cmb_SelectedIndexChanged);
            // 
            // cmbSecondColumn
            // 
            this.cmbSecondColumn.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbSecondColumn.FormattingEnabled = true;
            resources.ApplyResources(this.cmbSecondColumn, "cmbSecondColumn");
            this.cmbSecondColumn.Name = "cmbSecondColumn";
            this.cmbSecondColumn.SelectedIndexChanged += new System.EventHandler(this.cmb_SelectedIndexChanged);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // CalcIndex
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.resultColumnControl1);
            this.Controls.Add(this.cmbDestLayer);
            this.Controls.Add(this.label2);
            this.Name = "CalcIndex";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
