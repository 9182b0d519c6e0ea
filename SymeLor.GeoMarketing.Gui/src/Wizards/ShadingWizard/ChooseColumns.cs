/*
 * Wizard step that lists the columns supplied by the shading handler in a five-column grid (use
 * checkbox, name, minimum, maximum, average) and hands the checked ones back to the handler as its
 * selected columns. When the step is shown, the label text depends on whether the handler's end
 * point is Multiple. The grid is rebuilt only when the target layer or end point differs from the
 * last build, so ticks survive moving back and forth. _Columns keeps the columns in row order so
 * validation can turn a checked row index into its Column. Outside Multiple mode, ticking one row
 * unticks the rest. ShadingHandler must be assigned before the step is shown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Wizard;

namespace SymeLor.GeoMarketing.Gui.Wizards.ShadingWizard
{
	internal class ChooseColumns: BaseInteriorStep
	{
		#region members
        //attributes
        private ShadingHandler _ShadingHandler;

        // shown layer and endpoint
        private MapLayer _ShownMapLayer;
        /// <summary>
        /// Together with _ShownMapLayer, this records which layer and end point the grid was last
        /// built for; ShowStep compares both to decide whether to rebuild.
        /// </summary>
        private ShadingWizardEndPoints _EndPoint;

        /// <summary>
        /// Same order as the grid rows, so _Columns[i] is the column shown in row i.
        /// </summary>
        private Column[] _Columns;

        // controls
        private System.ComponentModel.IContainer components;
        private FarPoint.Win.Spread.FpSpread fpSpread1;
        private FarPoint.Win.Spread.SheetView fpSpread1_Sheet1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ToolTip toolTip1;
		#endregion

		#region properties
        public ShadingHandler ShadingHandler
        {
            get { return _ShadingHandler; }
            set { _ShadingHandler = value; }
        }
        #endregion

        #region constructor

        public ChooseColumns()
		{
			// Dieser Aufruf ist für den Windows Form-Designer erforderlich.
			InitializeComponent();
			InitStrings();
            this.VisibleChanged += new EventHandler(ChooseColumns_VisibleChanged);
		}

        /// <summary>
        /// Also called directly from ShowStep with null event args. Above 96 DPI, columns 0 and 2
        /// to 4 each get 17% of the control width and column 1 gets what remains after the scroll
        /// bar and two 3D borders. For example, at width 600 the four columns take 4 × 102 = 408,
        /// leaving column 1 with 192 minus those widths. At 96 DPI or below, the designer widths
        /// stay.
        /// </summary>
        private void ChooseColumns_VisibleChanged(object sender, EventArgs e)
        {
            System.Drawing.Graphics graphics = this.CreateGraphics();
            //only for high zoom settings also the fpSpread has to resized
            if (graphics.DpiX > 96f)
            {
                fpSpread1_Sheet1.Columns[0].Width = fpSpread1.Width * 0.17f;
                fpSpread1_Sheet1.Columns[2].Width = fpSpread1.Width * 0.17f;
                fpSpread1_Sheet1.Columns[3].Width = fpSpread1.Width * 0.17f;
                fpSpread1_Sheet1.Columns[4].Width = fpSpread1.Width * 0.17f;
                fpSpread1_Sheet1.Columns[1].Width = fpSpread1.Width - (fpSpread1_Sheet1.Columns[0].Width + fpSpread1_Sheet1.Columns[2].Width + fpSpread1_Sheet1.Columns[3].Width + fpSpread1_Sheet1.Columns[4].Width) - System.Windows.Forms.SystemInformation.VerticalScrollBarWidth - 2 * System.Windows.Forms.SystemInformation.Border3DSize.Width;
            }
            // Releases the Graphics object, which was created only to read the DPI.
            graphics.Dispose();
        }

		/// <summary>
		/// Replaces the designer's fixed texts with string-table entries. Each header is set both
		/// as a header cell and as a column label.
		/// </summary>
		private void InitStrings()
		{
            StepTitle = GuiManager.StringTable.Get("ChooseColumnsStepTitle");
            StepDescription = GuiManager.StringTable.Get("ChooseColumnsStepDescription");
            
            // header
            this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 0).Value = GuiManager.StringTable.Get("ChooseColumnsUse");
			this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 1).Value = GuiManager.StringTable.Get("ChooseColumnsTitles");
            this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 2).Value = GuiManager.StringTable.Get("ChooseColumnsMin");
            this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 3).Value = GuiManager.StringTable.Get("ChooseColumnsMax");
            this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 4).Value = GuiManager.StringTable.Get("ChooseColumnsAvg");

            // header in columns (so they stay while resizing)
            this.fpSpread1_Sheet1.Columns.Get(0).Label = GuiManager.StringTable.Get("ChooseColumnsUse");
            this.fpSpread1_Sheet1.Columns.Get(1).Label = GuiManager.StringTable.Get("ChooseColumnsTitles");
            this.fpSpread1_Sheet1.Columns.Get(2).Label = GuiManager.StringTable.Get("ChooseColumnsMin");
            this.fpSpread1_Sheet1.Columns.Get(3).Label = GuiManager.StringTable.Get("ChooseColumnsMax");
            this.fpSpread1_Sheet1.Columns.Get(4).Label = GuiManager.StringTable.Get("ChooseColumnsAvg");
		}
		#endregion

        #region wizard stuff

        /// <summary>
        /// Runs on every showing of the step. The label and column widths are always refreshed, but
        /// the rows are refilled only for a new layer or end point.
        /// </summary>
        private void ChooseColumns_ShowStep(object sender, ShowStepEventArgs e)
        {
            try
            {
                if (_ShadingHandler.EndPoint == ShadingWizardEndPoints.Multiple)
                {
                    this.label1.Text = GuiManager.StringTable.Get("ChooseColumnsPlural");
                }
                else
                {
                    this.label1.Text = GuiManager.StringTable.Get("ChooseColumnSingular");
                }
                ChooseColumns_VisibleChanged(sender, null);

                // fill table only if the shown shading layer has changed
                if (_ShownMapLayer == _ShadingHandler.TargetLayer && _EndPoint == _ShadingHandler.EndPoint)
                {
                    return;
                }
                // The cache is updated before filling, so a later showing with the same layer and
                // end point returns early.
                _ShownMapLayer = _ShadingHandler.TargetLayer;
                _EndPoint = _ShadingHandler.EndPoint;

                // create column list
                List<Column> colList = _ShadingHandler.GetFittingColumns();
                // Kept for validation, which maps checked rows back to these objects by index.
                _Columns = colList.ToArray();

                // fill rows
                this.fpSpread1_Sheet1.RowCount = colList.Count;
                for (int i = 0; i < colList.Count; i++)
				{
					// Each rebuild starts with every row unticked.
					this.fpSpread1_Sheet1.Cells[i,0].Value = false;
                    this.fpSpread1_Sheet1.Cells[i, 1].Text = colList[i].Name;
                    // Numeric columns get a number format over cells 2 to 4. Integer columns show
                    // no decimals; other numeric types use the column's own decimal places and
                    // separator setting.
                    if (colList[i].Type != LayerColumnType.AlphaNumeric)
                    {
                        // Format der Zahlen ermitteln
                        FarPoint.Win.Spread.CellType.NumberCellType numbFormat = new FarPoint.Win.Spread.CellType.NumberCellType();
                        if (colList[i].Type == LayerColumnType.Integer)
                        {
                            numbFormat.DecimalPlaces = 0;
                        }
                        else
                        {
                            numbFormat.DecimalPlaces = colList[i].DecimalPlaces;
                        }
                        numbFormat.ShowSeparator = colList[i].ShowSeparator;

                        // Werte einsetzen
                        this.fpSpread1_Sheet1.Cells[i, 2, i, 4].CellType = numbFormat;
                        this.fpSpread1_Sheet1.Cells[i, 2].Value = colList[i].Minimum;
                        this.fpSpread1_Sheet1.Cells[i, 3].Value = colList[i].Maximum;
                        this.fpSpread1_Sheet1.Cells[i, 4].Value = colList[i].Average;
                    }
                    else
                    {
                        // Text columns have no statistics, so the three value cells show a dash as
                        // plain text.
                        this.fpSpread1_Sheet1.Cells[i, 2, i, 4].CellType = new FarPoint.Win.Spread.CellType.TextCellType();
                        this.fpSpread1_Sheet1.Cells[i, 2].Value = "-";
                        this.fpSpread1_Sheet1.Cells[i, 3].Value = "-";
                        this.fpSpread1_Sheet1.Cells[i, 4].Value = "-";
                    }
				}
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Keeps single selection when the end point is not Multiple. If the clicked checkbox in
        /// column 0 now reads "True", every other row is unticked; unticking a row leaves the
        /// others alone.
        /// </summary>
        private void fpSpread1_ButtonClicked(object sender, FarPoint.Win.Spread.EditorNotifyEventArgs e)
        {
            try
            {
                if (e.Column == 0 && _ShadingHandler.EndPoint != ShadingWizardEndPoints.Multiple)
                {
                    if (this.fpSpread1_Sheet1.Cells[e.Row, e.Column].Text == "True")
                    {
                        for (int i = 0; i < this.fpSpread1_Sheet1.RowCount; i++)
                        {
                            if (i != e.Row)
                            {
                                this.fpSpread1_Sheet1.Cells[i, 0].Value = false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// A row counts as chosen when its checkbox text is "True". With no row chosen the step is
        /// cancelled and SelectedColumns is left unchanged. Any exception also cancels the step
        /// after being reported.
        /// </summary>
        private void ChooseColumns_ValidateStep(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // create the selected columns
                List<Column> colList = new List<Column>();
                for (int i = 0; i < this.fpSpread1_Sheet1.RowCount; i++)
                {
                    if (this.fpSpread1_Sheet1.Cells[i,0].Text == "True")
                    {
                        colList.Add(_Columns[i]);
                    }
                }

                if (colList.Count == 0)
                {
                    e.Cancel = true;
                }
                else
                {
                    _ShadingHandler.SelectedColumns = colList.ToArray();
                }

                // Runs whether or not the step was cancelled, clearing any location layer chosen
                // on the location path.
                _ShadingHandler.LocationLayer = null;

                // Makes Back from ChooseShading return to this step rather than to a location
                // step.
                this.Wizard.GetStep("ChooseShading").PreviousStep = "ChooseColumns";
            }
            catch (Exception ex)
            {
                e.Cancel = true;
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        #endregion

        #region designer

        /// <summary>
        /// Disposes the designer container, which holds the tooltip, before the base cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChooseColumns));
            FarPoint.Win.Spread.TipAppearance tipAppearance1 = new FarPoint.Win.Spread.TipAppearance();
            FarPoint.Win.Spread.CellType.CheckBoxCellType checkBoxCellType1 = new FarPoint.Win.Spread.CellType.CheckBoxCellType();
            this.fpSpread1 = new FarPoint.Win.Spread.FpSpread();
            this.fpSpread1_Sheet1 = new FarPoint.Win.Spread.SheetView();
            this.label1 = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.fpSpread1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.fpSpread1_Sheet1)).BeginInit();
            this.SuspendLayout();
            // 
            // Description
            // 
            resources.ApplyResources(this.Description, "Description");
            // 
            // fpSpread1
            // 
            this.fpSpread1.About = "2.0.7.0";
            resources.ApplyResources(this.fpSpread1, "fpSpread1");
            this.fpSpread1.ColumnSplitBoxPolicy = FarPoint.Win.Spread.SplitBoxPolicy.Never;
            this.fpSpread1.HorizontalScrollBarPolicy = FarPoint.Win.Spread.ScrollBarPolicy.Never;
            this.fpSpread1.Name = "fpSpread1";
            this.fpSpread1.RowSplitBoxPolicy = FarPoint.Win.Spread.SplitBoxPolicy.Never;
            this.fpSpread1.Sheets.AddRange(new FarPoint.Win.Spread.SheetView[] {
            this.fpSpread1_Sheet1});
            tipAppearance1.BackColor = System.Drawing.SystemColors.Info;
            tipAppearance1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            tipAppearance1.ForeColor = System.Drawing.SystemColors.InfoText;
            this.fpSpread1.TextTipAppearance = tipAppearance1;
            this.fpSpread1.TextTipPolicy = FarPoint.Win.Spread.TextTipPolicy.Floating;
            this.fpSpread1.ButtonClicked += new FarPoint.Win.Spread.EditorNotifyEventHandler(this.fpSpread1_ButtonClicked);
            // 
            // fpSpread1_Sheet1
            // 
            this.fpSpread1_Sheet1.Reset();
            this.fpSpread1_Sheet1.SheetName = "Sheet1";
            this.fpSpread1_Sheet1.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.R1C1;
            this.fpSpread1_Sheet1.ColumnCount = 5;
            this.fpSpread1_Sheet1.RowCount = 1;
            this.fpSpread1_Sheet1.RowHeader.ColumnCount = 0;
            this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 0).Value = "Verwenden";
            this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 1).Value = "Spaltentitel";
            this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 2).Value = "Min.";
            this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 3).Value = "Max.";
            this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 4).Value = "Schnitt";
            this.fpSpread1_Sheet1.Columns.Get(0).CellType = checkBoxCellType1;
            this.fpSpread1_Sheet1.Columns.Get(0).HorizontalAlignment = FarPoint.Win.Spread.CellHorizontalAlignment.Center;
            this.fpSpread1_Sheet1.Columns.Get(0).Label = "Verwenden";
            this.fpSpread1_Sheet1.Columns.Get(0).Resizable = false;
            this.fpSpread1_Sheet1.Columns.Get(0).Width = 66F;
            this.fpSpread1_Sheet1.Columns.Get(1).Label = "Spaltentitel";
            this.fpSpread1_Sheet1.Columns.Get(1).Locked = true;
            this.fpSpread1_Sheet1.Columns.Get(1).Resizable = false;
            this.fpSpread1_Sheet1.Columns.Get(1).Width = 102F;
            this.fpSpread1_Sheet1.Columns.Get(2).Label = "Min.";
            this.fpSpread1_Sheet1.Columns.Get(2).Locked = true;
            this.fpSpread1_Sheet1.Columns.Get(2).Resizable = false;
            this.fpSpread1_Sheet1.Columns.Get(2).Width = 79F;
            this.fpSpread1_Sheet1.Columns.Get(3).Label = "Max.";
            this.fpSpread1_Sheet1.Columns.Get(3).Locked = true;
            this.fpSpread1_Sheet1.Columns.Get(3).Resizable = false;
            this.fpSpread1_Sheet1.Columns.Get(3).Width = 79F;
            this.fpSpread1_Sheet1.Columns.Get(4).Label = "Schnitt";
            this.fpSpread1_Sheet1.Columns.Get(4).Locked = true;
            this.fpSpread1_Sheet1.Columns.Get(4).Resizable = false;
            this.fpSpread1_Sheet1.Columns.Get(4).Width = 79F;
            this.fpSpread1_Sheet1.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.A1;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // ChooseColumns
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.fpSpread1);
            this.Controls.Add(this.label1);
            this.Name = "ChooseColumns";
            this.StepDescription = "Wählen Sie die Spalte bzw. Spalten aus, die die Daten enthalten, die Sie analysieren möchten.";
            this.StepTitle = "Welche Daten möchten Sie darstellen?";
            this.ShowStep += new ShowStepEventHandler(this.ChooseColumns_ShowStep);
            this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.ChooseColumns_ValidateStep);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.fpSpread1, 0);
            this.Controls.SetChildIndex(this.Description, 0);
            ((System.ComponentModel.ISupportInitialize)(this.fpSpread1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.fpSpread1_Sheet1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
	}
}
