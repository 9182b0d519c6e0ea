namespace SymeLor.GeoMarketing.Gui
{
  partial class frmCreateCountColumns
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmCreateCountColumns));
            FarPoint.Win.Spread.TipAppearance tipAppearance1 = new FarPoint.Win.Spread.TipAppearance();
            FarPoint.Win.Spread.CellType.CheckBoxCellType checkBoxCellType1 = new FarPoint.Win.Spread.CellType.CheckBoxCellType();
            this.cbSourceColumns = new System.Windows.Forms.ComboBox();
            this.lbCharacteristicsColumnCap = new System.Windows.Forms.Label();
            this.tbPattern = new System.Windows.Forms.TextBox();
            this.lbPatternCap = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.fpSpread1 = new FarPoint.Win.Spread.FpSpread();
            this.fpSpread1_Sheet1 = new FarPoint.Win.Spread.SheetView();
            this.lbCaracteristicsCap = new System.Windows.Forms.Label();
            this.ckbOthers = new System.Windows.Forms.CheckBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOk = new System.Windows.Forms.Button();
            this.lbWarning = new System.Windows.Forms.Label();
            this.lbLayerCap = new System.Windows.Forms.Label();
            this.lbLayer = new System.Windows.Forms.Label();
            this.ckbAll = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.fpSpread1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.fpSpread1_Sheet1)).BeginInit();
            this.SuspendLayout();
            // 
            // cbSourceColumns
            // 
            this.cbSourceColumns.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbSourceColumns.FormattingEnabled = true;
            resources.ApplyResources(this.cbSourceColumns, "cbSourceColumns");
            this.cbSourceColumns.Name = "cbSourceColumns";
            this.cbSourceColumns.SelectedIndexChanged += new System.EventHandler(this.cbSourceColumns_SelectedIndexChanged);
            // 
            // lbCharacteristicsColumnCap
            // 
            resources.ApplyResources(this.lbCharacteristicsColumnCap, "lbCharacteristicsColumnCap");
            this.lbCharacteristicsColumnCap.Name = "lbCharacteristicsColumnCap";
            // 
            // tbPattern
            // 
            resources.ApplyResources(this.tbPattern, "tbPattern");
            this.tbPattern.Name = "tbPattern";
            this.toolTip1.SetToolTip(this.tbPattern, resources.GetString("tbPattern.ToolTip"));
            // 
            // lbPatternCap
            // 
            resources.ApplyResources(this.lbPatternCap, "lbPatternCap");
            this.lbPatternCap.Name = "lbPatternCap";
            // 
            // fpSpread1
            // 
            this.fpSpread1.About = "2.0.7.0";
            resources.ApplyResources(this.fpSpread1, "fpSpread1");
            this.fpSpread1.AutoClipboard = false;
            this.fpSpread1.BackColor = System.Drawing.Color.White;
            this.fpSpread1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.fpSpread1.ColumnSplitBoxPolicy = FarPoint.Win.Spread.SplitBoxPolicy.Never;
            this.fpSpread1.HorizontalScrollBarPolicy = FarPoint.Win.Spread.ScrollBarPolicy.Never;
            this.fpSpread1.Name = "fpSpread1";
            this.fpSpread1.RowSplitBoxPolicy = FarPoint.Win.Spread.SplitBoxPolicy.Never;
            this.fpSpread1.SelectionBlockOptions = FarPoint.Win.Spread.SelectionBlockOptions.Cells;
            this.fpSpread1.Sheets.AddRange(new FarPoint.Win.Spread.SheetView[] {
            this.fpSpread1_Sheet1});
            tipAppearance1.BackColor = System.Drawing.SystemColors.Info;
            tipAppearance1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            tipAppearance1.ForeColor = System.Drawing.SystemColors.InfoText;
            this.fpSpread1.TextTipAppearance = tipAppearance1;
            this.fpSpread1.TextTipPolicy = FarPoint.Win.Spread.TextTipPolicy.Floating;
            this.fpSpread1.VisualStyles = FarPoint.Win.VisualStyles.On;
            this.fpSpread1.CellDoubleClick += new FarPoint.Win.Spread.CellClickEventHandler(this.fpSpread1_CellDoubleClick);
            this.fpSpread1.ButtonClicked += new FarPoint.Win.Spread.EditorNotifyEventHandler(this.fpSpread1_ButtonClicked);
            // 
            // fpSpread1_Sheet1
            // 
            this.fpSpread1_Sheet1.Reset();
            this.fpSpread1_Sheet1.SheetName = "Sheet1";
            // Formulas and custom names must be loaded with R1C1 reference style
            this.fpSpread1_Sheet1.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.R1C1;
            this.fpSpread1_Sheet1.ColumnCount = 3;
            this.fpSpread1_Sheet1.RowCount = 7;
            this.fpSpread1_Sheet1.RowHeader.ColumnCount = 0;
            this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 0).Value = " ";
            this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 1).Value = "Merkmal";
            this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 2).Value = "Anzahl";
            this.fpSpread1_Sheet1.ColumnHeader.DefaultStyle.BackColor = System.Drawing.Color.White;
            this.fpSpread1_Sheet1.ColumnHeader.DefaultStyle.Locked = false;
            this.fpSpread1_Sheet1.ColumnHeader.DefaultStyle.Parent = "HeaderDefault";
            this.fpSpread1_Sheet1.ColumnHeader.HorizontalGridLine = new FarPoint.Win.Spread.GridLine();
            this.fpSpread1_Sheet1.ColumnHeader.VerticalGridLine = new FarPoint.Win.Spread.GridLine(FarPoint.Win.Spread.GridLineType.None);
            this.fpSpread1_Sheet1.Columns.Get(0).CellType = checkBoxCellType1;
            this.fpSpread1_Sheet1.Columns.Get(0).HorizontalAlignment = FarPoint.Win.Spread.CellHorizontalAlignment.Center;
            this.fpSpread1_Sheet1.Columns.Get(0).Label = " ";
            this.fpSpread1_Sheet1.Columns.Get(0).Locked = false;
            this.fpSpread1_Sheet1.Columns.Get(0).Resizable = false;
            this.fpSpread1_Sheet1.Columns.Get(0).Width = 20F;
            this.fpSpread1_Sheet1.Columns.Get(1).Label = "Merkmal";
            this.fpSpread1_Sheet1.Columns.Get(1).Locked = true;
            this.fpSpread1_Sheet1.Columns.Get(1).Resizable = false;
            this.fpSpread1_Sheet1.Columns.Get(1).Width = 162F;
            this.fpSpread1_Sheet1.Columns.Get(2).Label = "Anzahl";
            this.fpSpread1_Sheet1.Columns.Get(2).Locked = true;
            this.fpSpread1_Sheet1.Columns.Get(2).Resizable = false;
            this.fpSpread1_Sheet1.Columns.Get(2).Width = 70F;
            this.fpSpread1_Sheet1.GrayAreaBackColor = System.Drawing.Color.White;
            this.fpSpread1_Sheet1.HorizontalGridLine = new FarPoint.Win.Spread.GridLine(FarPoint.Win.Spread.GridLineType.None);
            this.fpSpread1_Sheet1.RowHeader.Columns.Default.Resizable = false;
            this.fpSpread1_Sheet1.SelectionPolicy = FarPoint.Win.Spread.Model.SelectionPolicy.MultiRange;
            this.fpSpread1_Sheet1.VerticalGridLine = new FarPoint.Win.Spread.GridLine(FarPoint.Win.Spread.GridLineType.None);
            this.fpSpread1_Sheet1.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.A1;
            // 
            // lbCaracteristicsCap
            // 
            resources.ApplyResources(this.lbCaracteristicsCap, "lbCaracteristicsCap");
            this.lbCaracteristicsCap.Name = "lbCaracteristicsCap";
            // 
            // ckbOthers
            // 
            resources.ApplyResources(this.ckbOthers, "ckbOthers");
            this.ckbOthers.Name = "ckbOthers";
            this.ckbOthers.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            // 
            // btnOk
            // 
            resources.ApplyResources(this.btnOk, "btnOk");
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Name = "btnOk";
            // 
            // lbWarning
            // 
            resources.ApplyResources(this.lbWarning, "lbWarning");
            this.lbWarning.ForeColor = System.Drawing.Color.Red;
            this.lbWarning.Name = "lbWarning";
            // 
            // lbLayerCap
            // 
            resources.ApplyResources(this.lbLayerCap, "lbLayerCap");
            this.lbLayerCap.Name = "lbLayerCap";
            // 
            // lbLayer
            // 
            resources.ApplyResources(this.lbLayer, "lbLayer");
            this.lbLayer.Name = "lbLayer";
            // 
            // ckbAll
            // 
            resources.ApplyResources(this.ckbAll, "ckbAll");
            this.ckbAll.Name = "ckbAll";
            this.ckbAll.UseVisualStyleBackColor = true;
            this.ckbAll.CheckedChanged += new System.EventHandler(this.ckbAll_CheckedChanged);
            // 
            // frmCreateCountColumns
            // 
            this.AcceptButton = this.btnOk;
            resources.ApplyResources(this, "$this");
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.ckbAll);
            this.Controls.Add(this.lbLayer);
            this.Controls.Add(this.lbLayerCap);
            this.Controls.Add(this.lbWarning);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.ckbOthers);
            this.Controls.Add(this.lbCaracteristicsCap);
            this.Controls.Add(this.fpSpread1);
            this.Controls.Add(this.tbPattern);
            this.Controls.Add(this.lbPatternCap);
            this.Controls.Add(this.cbSourceColumns);
            this.Controls.Add(this.lbCharacteristicsColumnCap);
            this.Name = "frmCreateCountColumns";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmCreateCountColumns_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.frmCreateCountColumns_FormClosed);
            ((System.ComponentModel.ISupportInitialize)(this.fpSpread1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.fpSpread1_Sheet1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

    }

    #endregion

        private System.Windows.Forms.ComboBox cbSourceColumns;
        private System.Windows.Forms.Label lbCharacteristicsColumnCap;
        private System.Windows.Forms.TextBox tbPattern;
        private System.Windows.Forms.Label lbPatternCap;
        private System.Windows.Forms.ToolTip toolTip1;
        private FarPoint.Win.Spread.FpSpread fpSpread1;
        private FarPoint.Win.Spread.SheetView fpSpread1_Sheet1;
        private System.Windows.Forms.Label lbCaracteristicsCap;
        private System.Windows.Forms.CheckBox ckbOthers;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Label lbWarning;
        private System.Windows.Forms.Label lbLayerCap;
        private System.Windows.Forms.Label lbLayer;
        private System.Windows.Forms.CheckBox ckbAll;
    }
}
