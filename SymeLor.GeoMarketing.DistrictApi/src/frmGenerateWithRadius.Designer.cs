using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Shared;
using FarPoint.Win.Spread.CellType;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.Model;

namespace SymeLor.GeoMarketing.DistrictApi
{
    internal partial class frmGenerateWithRadius
    {
        Button btnOk;
        Button btnCancel;

        private FpSpread fpSpread1;
        private FarPoint.Win.Spread.SheetView fpSpread1_Sheet1;
        private Label label2;
        private CheckBox ckbUseInfrastructure;
        private ToolTip toolTip1;
        private ComboBox cbColumn;
        private Label label3;
        private ComboBox cbLayer;
        private Label lbWeight;
        private CheckBox ckbUseMaxTravelTime;
        private NumericUpDown nudTravelTime;
        /// <summary>
        /// Variable required by the Windows Form Designer.
        /// </summary>
        private IContainer components;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmGenerateWithRadius));
            FarPoint.Win.Spread.TipAppearance tipAppearance2 = new FarPoint.Win.Spread.TipAppearance();
            FarPoint.Win.Spread.CellType.CheckBoxCellType checkBoxCellType1 = new FarPoint.Win.Spread.CellType.CheckBoxCellType();
            FarPoint.Win.Spread.CellType.NumberCellType numberCellType2 = new FarPoint.Win.Spread.CellType.NumberCellType();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.fpSpread1 = new FarPoint.Win.Spread.FpSpread();
            this.fpSpread1_Sheet1 = new FarPoint.Win.Spread.SheetView();
            this.label2 = new System.Windows.Forms.Label();
            this.ckbUseInfrastructure = new System.Windows.Forms.CheckBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.cbColumn = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.cbLayer = new System.Windows.Forms.ComboBox();
            this.lbWeight = new System.Windows.Forms.Label();
            this.ckbUseMaxTravelTime = new System.Windows.Forms.CheckBox();
            this.nudTravelTime = new System.Windows.Forms.NumericUpDown();
            ((System.ComponentModel.ISupportInitialize)(this.fpSpread1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.fpSpread1_Sheet1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudTravelTime)).BeginInit();
            this.SuspendLayout();
            resources.ApplyResources(this.btnOk, "btnOk");
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Name = "btnOk";
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.fpSpread1.About = "2.0.7.0";
            this.fpSpread1.AccessibleDescription = SymeLor.GeoMarketing.DistrictApi.DistrictApiStrings.frmSuggestionValues_SuggestionProperties;
            this.fpSpread1.AllowUserZoom = false;
            this.fpSpread1.ColumnSplitBoxPolicy = FarPoint.Win.Spread.SplitBoxPolicy.AlwaysVisible;
            this.fpSpread1.EditModeReplace = true;
            this.fpSpread1.HorizontalScrollBarPolicy = FarPoint.Win.Spread.ScrollBarPolicy.AsNeeded;
            resources.ApplyResources(this.fpSpread1, "fpSpread1");
            this.fpSpread1.Name = "fpSpread1";
            this.fpSpread1.RowSplitBoxPolicy = FarPoint.Win.Spread.SplitBoxPolicy.AlwaysVisible;
            this.fpSpread1.Sheets.AddRange(new FarPoint.Win.Spread.SheetView[] {
            this.fpSpread1_Sheet1});
            tipAppearance2.BackColor = System.Drawing.SystemColors.Info;
            tipAppearance2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            tipAppearance2.ForeColor = System.Drawing.SystemColors.InfoText;
            this.fpSpread1.TextTipAppearance = tipAppearance2;
            this.fpSpread1.TextTipPolicy = FarPoint.Win.Spread.TextTipPolicy.Floating;
            // 
            // fpSpread1_Sheet1
            // 
            this.fpSpread1_Sheet1.Reset();
            this.fpSpread1_Sheet1.SheetName = "Sheet1";
            // Formulas and custom names must be loaded with R1C1 reference style
            this.fpSpread1_Sheet1.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.R1C1;
            this.fpSpread1_Sheet1.ColumnCount = 3;
            this.fpSpread1_Sheet1.RowCount = 5;
            this.fpSpread1_Sheet1.RowHeader.ColumnCount = 0;
            this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 0).Value = "Verwenden";
            this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 1).Value = "Spaltentitel";
            this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 2).Value = "Maximalwert";
            this.fpSpread1_Sheet1.Columns.Get(0).CellType = checkBoxCellType1;
            this.fpSpread1_Sheet1.Columns.Get(0).HorizontalAlignment = FarPoint.Win.Spread.CellHorizontalAlignment.Center;
            this.fpSpread1_Sheet1.Columns.Get(0).Label = "Verwenden";
            this.fpSpread1_Sheet1.Columns.Get(0).Resizable = false;
            this.fpSpread1_Sheet1.Columns.Get(0).Width = 68F;
            this.fpSpread1_Sheet1.Columns.Get(1).Label = "Spaltentitel";
            this.fpSpread1_Sheet1.Columns.Get(1).Locked = true;
            this.fpSpread1_Sheet1.Columns.Get(1).Resizable = false;
            this.fpSpread1_Sheet1.Columns.Get(1).VerticalAlignment = FarPoint.Win.Spread.CellVerticalAlignment.Center;
            this.fpSpread1_Sheet1.Columns.Get(1).Width = 153F;
            numberCellType2.ShowSeparator = true;
            this.fpSpread1_Sheet1.Columns.Get(2).CellType = numberCellType2;
            this.fpSpread1_Sheet1.Columns.Get(2).Label = "Maximalwert";
            this.fpSpread1_Sheet1.Columns.Get(2).Resizable = false;
            this.fpSpread1_Sheet1.Columns.Get(2).VerticalAlignment = FarPoint.Win.Spread.CellVerticalAlignment.Center;
            this.fpSpread1_Sheet1.Columns.Get(2).Width = 106F;
            this.fpSpread1_Sheet1.RowHeader.Columns.Default.Resizable = false;
            // Change back to A1 after form layout
            this.fpSpread1_Sheet1.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.A1;
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            resources.ApplyResources(this.ckbUseInfrastructure, "ckbUseInfrastructure");
            this.ckbUseInfrastructure.Name = "ckbUseInfrastructure";
            this.ckbUseInfrastructure.UseVisualStyleBackColor = true;
            this.cbColumn.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbColumn.FormattingEnabled = true;
            resources.ApplyResources(this.cbColumn, "cbColumn");
            this.cbColumn.Name = "cbColumn";
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            this.cbLayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbLayer.FormattingEnabled = true;
            resources.ApplyResources(this.cbLayer, "cbLayer");
            this.cbLayer.Name = "cbLayer";
            this.cbLayer.SelectedIndexChanged += new System.EventHandler(this.cbLayer_SelectedIndexChanged);
            resources.ApplyResources(this.lbWeight, "lbWeight");
            this.lbWeight.Name = "lbWeight";
            resources.ApplyResources(this.ckbUseMaxTravelTime, "ckbUseMaxTravelTime");
            this.ckbUseMaxTravelTime.Name = "ckbUseMaxTravelTime";
            this.ckbUseMaxTravelTime.UseVisualStyleBackColor = true;
            this.ckbUseMaxTravelTime.CheckedChanged += new System.EventHandler(this.ckbUseMaxTravelTime_CheckedChanged);
            resources.ApplyResources(this.nudTravelTime, "nudTravelTime");
            this.nudTravelTime.Maximum = new decimal(new int[] {
            999,
            0,
            0,
            0});
            this.nudTravelTime.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudTravelTime.Name = "nudTravelTime";
            this.nudTravelTime.Value = new decimal(new int[] {
            120,
            0,
            0,
            0});
            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnCancel;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.nudTravelTime);
            this.Controls.Add(this.cbColumn);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.cbLayer);
            this.Controls.Add(this.lbWeight);
            this.Controls.Add(this.ckbUseInfrastructure);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.fpSpread1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.ckbUseMaxTravelTime);
            this.Name = "frmGenerateWithRadius";
            this.Load += new System.EventHandler(this.frmGenerateWithRadius_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frm_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.fpSpread1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.fpSpread1_Sheet1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudTravelTime)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
