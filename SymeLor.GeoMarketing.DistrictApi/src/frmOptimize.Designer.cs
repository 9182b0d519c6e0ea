namespace SymeLor.GeoMarketing.DistrictApi
{
  internal partial class frmOptimize
  {
    #region Windows Form Designer generated code
    /// <summary>
    /// Required method for Designer support.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmOptimize));
      FarPoint.Win.Spread.TipAppearance tipAppearance1 = new FarPoint.Win.Spread.TipAppearance();
      FarPoint.Win.Spread.CellType.CheckBoxCellType checkBoxCellType1 = new FarPoint.Win.Spread.CellType.CheckBoxCellType();
      FarPoint.Win.Spread.CellType.SliderCellType sliderCellType1 = new FarPoint.Win.Spread.CellType.SliderCellType();
      this.fpSpread1 = new FarPoint.Win.Spread.FpSpread();
      this.fpSpread1_Sheet1 = new FarPoint.Win.Spread.SheetView();
      this.label2 = new System.Windows.Forms.Label();
      this.lbWeight = new System.Windows.Forms.Label();
      this.cbWeight = new System.Windows.Forms.ComboBox();
      this.ckbAdvanced = new System.Windows.Forms.CheckBox();
      this.panel1 = new System.Windows.Forms.Panel();
      this.btnCancel = new System.Windows.Forms.Button();
      this.btnOk = new System.Windows.Forms.Button();
      this.label6 = new System.Windows.Forms.Label();
      this.label5 = new System.Windows.Forms.Label();
      this.label4 = new System.Windows.Forms.Label();
      this.tbrBorderWeight = new System.Windows.Forms.TrackBar();
      this.label3 = new System.Windows.Forms.Label();
      this.cbBorderLayer = new System.Windows.Forms.ComboBox();
      this.ckbUseBorders = new System.Windows.Forms.CheckBox();
      this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
      this.ckbUseInfrastructure = new System.Windows.Forms.CheckBox();
      this.label10 = new System.Windows.Forms.Label();
      this.trbTolerance = new System.Windows.Forms.TrackBar();
      this.ckbDisruption = new System.Windows.Forms.CheckBox();
      this.label1 = new System.Windows.Forms.Label();
      this.cbDisruptionColumns = new System.Windows.Forms.ComboBox();
      this.numericUpDown1 = new System.Windows.Forms.NumericUpDown();
      this.label7 = new System.Windows.Forms.Label();
      this.lbDisruptionSum = new System.Windows.Forms.Label();
      this.ckbKeepNextLevel = new System.Windows.Forms.CheckBox();
      ((System.ComponentModel.ISupportInitialize)(this.fpSpread1)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.fpSpread1_Sheet1)).BeginInit();
      this.panel1.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.tbrBorderWeight)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.trbTolerance)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).BeginInit();
      this.SuspendLayout();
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
      this.fpSpread1_Sheet1.Columns.Get(1).Width = 192F;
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
      // cbWeight
      // 
      this.cbWeight.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cbWeight.FormattingEnabled = true;
      resources.ApplyResources(this.cbWeight, "cbWeight");
      this.cbWeight.Name = "cbWeight";
      this.cbWeight.SelectedIndexChanged += new System.EventHandler(this.cbWeight_SelectedIndexChanged);
      // 
      // ckbAdvanced
      // 
      resources.ApplyResources(this.ckbAdvanced, "ckbAdvanced");
      this.ckbAdvanced.Name = "ckbAdvanced";
      this.ckbAdvanced.CheckedChanged += new System.EventHandler(this.ckbAdvanced_CheckedChanged);
      // 
      // panel1
      // 
      resources.ApplyResources(this.panel1, "panel1");
      this.panel1.Controls.Add(this.btnCancel);
      this.panel1.Controls.Add(this.btnOk);
      this.panel1.Name = "panel1";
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
      // label6
      // 
      resources.ApplyResources(this.label6, "label6");
      this.label6.Name = "label6";
      // 
      // label5
      // 
      resources.ApplyResources(this.label5, "label5");
      this.label5.Name = "label5";
      // 
      // label4
      // 
      resources.ApplyResources(this.label4, "label4");
      this.label4.Name = "label4";
      // 
      // tbrBorderWeight
      // 
      resources.ApplyResources(this.tbrBorderWeight, "tbrBorderWeight");
      this.tbrBorderWeight.Maximum = 100;
      this.tbrBorderWeight.Name = "tbrBorderWeight";
      this.tbrBorderWeight.TickFrequency = 10;
      this.tbrBorderWeight.TickStyle = System.Windows.Forms.TickStyle.Both;
      this.tbrBorderWeight.Value = 50;
      // 
      // label3
      // 
      resources.ApplyResources(this.label3, "label3");
      this.label3.Name = "label3";
      // 
      // cbBorderLayer
      // 
      this.cbBorderLayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cbBorderLayer.FormattingEnabled = true;
      resources.ApplyResources(this.cbBorderLayer, "cbBorderLayer");
      this.cbBorderLayer.Name = "cbBorderLayer";
      this.cbBorderLayer.SelectedIndexChanged += new System.EventHandler(this.cbBorderLayer_SelectedIndexChanged);
      // 
      // ckbUseBorders
      // 
      resources.ApplyResources(this.ckbUseBorders, "ckbUseBorders");
      this.ckbUseBorders.Name = "ckbUseBorders";
      this.ckbUseBorders.UseVisualStyleBackColor = true;
      this.ckbUseBorders.CheckedChanged += new System.EventHandler(this.ckbUseBorders_CheckedChanged);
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
      // ckbDisruption
      // 
      resources.ApplyResources(this.ckbDisruption, "ckbDisruption");
      this.ckbDisruption.Name = "ckbDisruption";
      this.ckbDisruption.UseVisualStyleBackColor = true;
      this.ckbDisruption.CheckedChanged += new System.EventHandler(this.ckbDisruption_CheckedChanged);
      // 
      // label1
      // 
      resources.ApplyResources(this.label1, "label1");
      this.label1.Name = "label1";
      // 
      // cbDisruptionColumns
      // 
      this.cbDisruptionColumns.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cbDisruptionColumns.FormattingEnabled = true;
      resources.ApplyResources(this.cbDisruptionColumns, "cbDisruptionColumns");
      this.cbDisruptionColumns.Name = "cbDisruptionColumns";
      this.cbDisruptionColumns.SelectedIndexChanged += new System.EventHandler(this.cbDisruptionColumns_SelectedIndexChanged);
      // 
      // numericUpDown1
      // 
      this.numericUpDown1.Increment = new decimal(new int[] {
            10,
            0,
            0,
            0});
      resources.ApplyResources(this.numericUpDown1, "numericUpDown1");
      this.numericUpDown1.Maximum = new decimal(new int[] {
            100000000,
            0,
            0,
            0});
      this.numericUpDown1.Name = "numericUpDown1";
      // 
      // label7
      // 
      resources.ApplyResources(this.label7, "label7");
      this.label7.Name = "label7";
      // 
      // lbDisruptionSum
      // 
      resources.ApplyResources(this.lbDisruptionSum, "lbDisruptionSum");
      this.lbDisruptionSum.Name = "lbDisruptionSum";
      // 
      // ckbKeepNextLevel
      // 
      this.ckbKeepNextLevel.Checked = true;
      this.ckbKeepNextLevel.CheckState = System.Windows.Forms.CheckState.Checked;
      resources.ApplyResources(this.ckbKeepNextLevel, "ckbKeepNextLevel");
      this.ckbKeepNextLevel.Name = "ckbKeepNextLevel";
      this.ckbKeepNextLevel.UseVisualStyleBackColor = true;
      // 
      // frmOptimize
      // 
      this.AcceptButton = this.btnOk;
      this.CancelButton = this.btnCancel;
      resources.ApplyResources(this, "$this");
      this.Controls.Add(this.ckbKeepNextLevel);
      this.Controls.Add(this.label7);
      this.Controls.Add(this.numericUpDown1);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.cbDisruptionColumns);
      this.Controls.Add(this.ckbDisruption);
      this.Controls.Add(this.label10);
      this.Controls.Add(this.trbTolerance);
      this.Controls.Add(this.ckbUseInfrastructure);
      this.Controls.Add(this.ckbAdvanced);
      this.Controls.Add(this.panel1);
      this.Controls.Add(this.label6);
      this.Controls.Add(this.label5);
      this.Controls.Add(this.label4);
      this.Controls.Add(this.tbrBorderWeight);
      this.Controls.Add(this.label3);
      this.Controls.Add(this.cbBorderLayer);
      this.Controls.Add(this.ckbUseBorders);
      this.Controls.Add(this.cbWeight);
      this.Controls.Add(this.fpSpread1);
      this.Controls.Add(this.label2);
      this.Controls.Add(this.lbWeight);
      this.Controls.Add(this.lbDisruptionSum);
      this.Name = "frmOptimize";
      this.Load += new System.EventHandler(this.frmOptimize_Load);
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frm_FormClosing);
      ((System.ComponentModel.ISupportInitialize)(this.fpSpread1)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.fpSpread1_Sheet1)).EndInit();
      this.panel1.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.tbrBorderWeight)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.trbTolerance)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();
    }
    #endregion

    private FarPoint.Win.Spread.FpSpread fpSpread1;
    private FarPoint.Win.Spread.SheetView fpSpread1_Sheet1;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.Label lbWeight;
    private System.Windows.Forms.ComboBox cbWeight;
    private System.Windows.Forms.CheckBox ckbAdvanced;
    private System.Windows.Forms.Panel panel1;
    private System.Windows.Forms.Button btnCancel;
    private System.Windows.Forms.Button btnOk;
    private System.Windows.Forms.Label label6;
    private System.Windows.Forms.Label label5;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.TrackBar tbrBorderWeight;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.ComboBox cbBorderLayer;
    private System.Windows.Forms.CheckBox ckbUseBorders;
    private System.Windows.Forms.ToolTip toolTip1;
    private System.Windows.Forms.CheckBox ckbUseInfrastructure;
    private System.Windows.Forms.Label label10;
    private System.Windows.Forms.TrackBar trbTolerance;
    private System.Windows.Forms.CheckBox ckbDisruption;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.ComboBox cbDisruptionColumns;
    private System.Windows.Forms.NumericUpDown numericUpDown1;
    private System.Windows.Forms.Label label7;
    private System.Windows.Forms.Label lbDisruptionSum;
    private System.Windows.Forms.CheckBox ckbKeepNextLevel;
  }
}
