using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Reporting;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Gui;
using FarPoint.Win;
using FarPoint.Win.Spread;

namespace SymeLor.GeoMarketing.DistrictApi
{
    partial class frmSplitMerge
    {
        ///<summary>Allgemeine Dispose-Methode zum Bereinigen aller verwendeten Ressourcen.</summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Windows Form-Designer generierter Code

        /// <summary>Von Windows Form-Designer generierter Code</summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmSplitMerge));
            FarPoint.Win.Spread.TipAppearance tipAppearance1 = new FarPoint.Win.Spread.TipAppearance();
            FarPoint.Win.Spread.CellType.CheckBoxCellType checkBoxCellType1 = new FarPoint.Win.Spread.CellType.CheckBoxCellType();
            FarPoint.Win.Spread.CellType.SliderCellType sliderCellType1 = new FarPoint.Win.Spread.CellType.SliderCellType();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.fpSpread1 = new FarPoint.Win.Spread.FpSpread();
            this.fpSpread1_Sheet1 = new FarPoint.Win.Spread.SheetView();
            this.label2 = new System.Windows.Forms.Label();
            this.lbWeight = new System.Windows.Forms.Label();
            this.nudRegionCount = new System.Windows.Forms.NumericUpDown();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.tbPattern = new System.Windows.Forms.TextBox();
            this.lbPattern = new System.Windows.Forms.Label();
            this.ckbUseInfrastructure = new System.Windows.Forms.CheckBox();
            this.label10 = new System.Windows.Forms.Label();
            this.trbTolerance = new System.Windows.Forms.TrackBar();
            this.ckbKeepNextLevel = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.fpSpread1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.fpSpread1_Sheet1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudRegionCount)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trbTolerance)).BeginInit();
            this.SuspendLayout();
            // 
            // btnOk
            // 
            resources.ApplyResources(this.btnOk, "btnOk");
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Name = "btnOk";
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            // 
            // fpSpread1
            // 
            this.fpSpread1.About = "2.0.7.0";
            this.fpSpread1.AccessibleDescription = DistrictApiStrings.frmSuggestionValues_SuggestionProperties;
            this.fpSpread1.AllowUserZoom = false;
            this.fpSpread1.ColumnSplitBoxPolicy = FarPoint.Win.Spread.SplitBoxPolicy.Never;
            this.fpSpread1.HorizontalScrollBarPolicy = FarPoint.Win.Spread.ScrollBarPolicy.Never;
            resources.ApplyResources(this.fpSpread1, "fpSpread1");
            this.fpSpread1.Name = "fpSpread1";
            this.fpSpread1.RowSplitBoxPolicy = FarPoint.Win.Spread.SplitBoxPolicy.Never;
            this.fpSpread1.Sheets.AddRange(new FarPoint.Win.Spread.SheetView[] {
            this.fpSpread1_Sheet1});
            tipAppearance1.BackColor = System.Drawing.SystemColors.Info;
            tipAppearance1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            tipAppearance1.ForeColor = System.Drawing.SystemColors.InfoText;
            this.fpSpread1.TextTipAppearance = tipAppearance1;
            this.fpSpread1.TextTipPolicy = FarPoint.Win.Spread.TextTipPolicy.Floating;
            this.fpSpread1.EditModeOn += new System.EventHandler(this.fpSpread1_EditModeOn);
            this.fpSpread1.EditModeOff += new System.EventHandler(this.fpSpread1_EditModeOff);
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
            this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 2).Value = "Gewichtung";
            this.fpSpread1_Sheet1.Columns.Get(0).CellType = checkBoxCellType1;
            this.fpSpread1_Sheet1.Columns.Get(0).HorizontalAlignment = FarPoint.Win.Spread.CellHorizontalAlignment.Center;
            this.fpSpread1_Sheet1.Columns.Get(0).Label = "Verwenden";
            this.fpSpread1_Sheet1.Columns.Get(0).Resizable = false;
            this.fpSpread1_Sheet1.Columns.Get(0).Width = 68F;
            this.fpSpread1_Sheet1.Columns.Get(1).Label = "Spaltentitel";
            this.fpSpread1_Sheet1.Columns.Get(1).Locked = true;
            this.fpSpread1_Sheet1.Columns.Get(1).Resizable = false;
            this.fpSpread1_Sheet1.Columns.Get(1).VerticalAlignment = FarPoint.Win.Spread.CellVerticalAlignment.Center;
            this.fpSpread1_Sheet1.Columns.Get(1).Width = 203F;
            sliderCellType1.Maximum = 100;
            sliderCellType1.TickSpacing = 5;
            this.fpSpread1_Sheet1.Columns.Get(2).CellType = sliderCellType1;
            this.fpSpread1_Sheet1.Columns.Get(2).Label = "Gewichtung";
            this.fpSpread1_Sheet1.Columns.Get(2).Resizable = false;
            this.fpSpread1_Sheet1.Columns.Get(2).Width = 136F;
            this.fpSpread1_Sheet1.RowHeader.Columns.Default.Resizable = false;
            this.fpSpread1_Sheet1.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.A1;
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // lbWeight
            // 
            resources.ApplyResources(this.lbWeight, "lbWeight");
            this.lbWeight.Name = "lbWeight";
            // 
            // nudRegionCount
            // 
            resources.ApplyResources(this.nudRegionCount, "nudRegionCount");
            this.nudRegionCount.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudRegionCount.Name = "nudRegionCount";
            this.nudRegionCount.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // tbPattern
            // 
            resources.ApplyResources(this.tbPattern, "tbPattern");
            this.tbPattern.Name = "tbPattern";
            this.tbPattern.TextChanged += new System.EventHandler(this.tbPattern_TextChanged);
            // 
            // lbPattern
            // 
            resources.ApplyResources(this.lbPattern, "lbPattern");
            this.lbPattern.Name = "lbPattern";
            // 
            // ckbUseInfrastructure
            // 
            resources.ApplyResources(this.ckbUseInfrastructure, "ckbUseInfrastructure");
            this.ckbUseInfrastructure.Name = "ckbUseInfrastructure";
            this.ckbUseInfrastructure.UseVisualStyleBackColor = true;
            // 
            // label10
            // 
            resources.ApplyResources(this.label10, "label10");
            this.label10.Name = "label10";
            // 
            // trbTolerance
            // 
            resources.ApplyResources(this.trbTolerance, "trbTolerance");
            this.trbTolerance.Maximum = 100;
            this.trbTolerance.Minimum = 1;
            this.trbTolerance.Name = "trbTolerance";
            this.trbTolerance.TickFrequency = 5;
            this.trbTolerance.TickStyle = System.Windows.Forms.TickStyle.Both;
            this.trbTolerance.Value = 10;
            this.trbTolerance.ValueChanged += new System.EventHandler(this.trbTolerance_ValueChanged);
            // 
            // ckbKeepNextLevel
            // 
            resources.ApplyResources(this.ckbKeepNextLevel, "ckbKeepNextLevel");
            this.ckbKeepNextLevel.Checked = true;
            this.ckbKeepNextLevel.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ckbKeepNextLevel.Name = "ckbKeepNextLevel";
            this.ckbKeepNextLevel.UseVisualStyleBackColor = true;
            // 
            // frmSplitMerge
            // 
            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnCancel;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.ckbKeepNextLevel);
            this.Controls.Add(this.label10);
            this.Controls.Add(this.trbTolerance);
            this.Controls.Add(this.ckbUseInfrastructure);
            this.Controls.Add(this.tbPattern);
            this.Controls.Add(this.lbPattern);
            this.Controls.Add(this.nudRegionCount);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.fpSpread1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.lbWeight);
            this.Name = "frmSplitMerge";
            this.Load += new System.EventHandler(this.frmSplitMerge_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frm_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.fpSpread1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.fpSpread1_Sheet1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudRegionCount)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trbTolerance)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private IContainer components;
        private Button btnOk;
        private Button btnCancel;
        private FpSpread fpSpread1;
        private SheetView fpSpread1_Sheet1;
        private Label label2;
        private Label lbWeight;
        private NumericUpDown nudRegionCount;
        private ToolTip toolTip1;
        private TextBox tbPattern;
        private Label lbPattern;
        private CheckBox ckbUseInfrastructure;
        private Label label10;
        private TrackBar trbTolerance;
        private CheckBox ckbKeepNextLevel;
    }
}
