namespace SymeLor.GeoMarketing.DistrictApi
{
  internal partial class frmGenerate
  {
    private System.ComponentModel.IContainer components = null;
    private FarPoint.Win.Spread.FpSpread fpSpread1;
    private FarPoint.Win.Spread.SheetView fpSpread1_Sheet1;
    private System.Windows.Forms.RadioButton rbOwnerCount;
    private System.Windows.Forms.RadioButton rbLocationLayer;
    private System.Windows.Forms.ComboBox cbLocationLayer;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.Button btnOk;
    private System.Windows.Forms.Button btnCancel;
    private System.Windows.Forms.ComboBox cbWeight;
    private System.Windows.Forms.Label lbWeight;
    private System.Windows.Forms.ToolTip toolTip1;
    private System.Windows.Forms.CheckBox ckbUseBorders;
    private System.Windows.Forms.ComboBox cbBorderLayer;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.TrackBar tbrBorderWeight;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.Label label5;
    private System.Windows.Forms.Label label6;
    private System.Windows.Forms.Panel panel1;
    private System.Windows.Forms.CheckBox ckbAdvanced;
    private System.Windows.Forms.Label lbPattern;
    private System.Windows.Forms.TextBox tbPattern;
    private System.Windows.Forms.Label label7;
    private System.Windows.Forms.NumericUpDown nudLocationCount;
    private System.Windows.Forms.CheckBox ckbUseInfrastructure;
    private System.Windows.Forms.Label label10;
    private System.Windows.Forms.TrackBar trbTolerance;
    private System.Windows.Forms.CheckBox ckbKeepNextLevel;

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmGenerate));
      FarPoint.Win.Spread.TipAppearance tipAppearance1 = new FarPoint.Win.Spread.TipAppearance();
      FarPoint.Win.Spread.CellType.CheckBoxCellType checkBoxCellType1 = new FarPoint.Win.Spread.CellType.CheckBoxCellType();
      FarPoint.Win.Spread.CellType.SliderCellType sliderCellType1 = new FarPoint.Win.Spread.CellType.SliderCellType();
      this.fpSpread1 = new FarPoint.Win.Spread.FpSpread();
      this.fpSpread1_Sheet1 = new FarPoint.Win.Spread.SheetView();
      this.rbOwnerCount = new System.Windows.Forms.RadioButton();
      this.rbLocationLayer = new System.Windows.Forms.RadioButton();
      this.cbLocationLayer = new System.Windows.Forms.ComboBox();
      this.label1 = new System.Windows.Forms.Label();
      this.label2 = new System.Windows.Forms.Label();
      this.btnOk = new System.Windows.Forms.Button();
      this.btnCancel = new System.Windows.Forms.Button();
      this.cbWeight = new System.Windows.Forms.ComboBox();
      this.lbWeight = new System.Windows.Forms.Label();
      this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
      this.ckbUseBorders = new System.Windows.Forms.CheckBox();
      this.cbBorderLayer = new System.Windows.Forms.ComboBox();
      this.label3 = new System.Windows.Forms.Label();
      this.tbrBorderWeight = new System.Windows.Forms.TrackBar();
      this.label4 = new System.Windows.Forms.Label();
      this.label5 = new System.Windows.Forms.Label();
      this.label6 = new System.Windows.Forms.Label();
      this.panel1 = new System.Windows.Forms.Panel();
      this.ckbAdvanced = new System.Windows.Forms.CheckBox();
      this.lbPattern = new System.Windows.Forms.Label();
      this.tbPattern = new System.Windows.Forms.TextBox();
      this.label7 = new System.Windows.Forms.Label();
      this.nudLocationCount = new System.Windows.Forms.NumericUpDown();
      this.ckbUseInfrastructure = new System.Windows.Forms.CheckBox();
      this.label10 = new System.Windows.Forms.Label();
      this.trbTolerance = new System.Windows.Forms.TrackBar();
      this.ckbKeepNextLevel = new System.Windows.Forms.CheckBox();
      ((System.ComponentModel.ISupportInitialize)(this.fpSpread1)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.fpSpread1_Sheet1)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.tbrBorderWeight)).BeginInit();
      this.panel1.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.nudLocationCount)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.trbTolerance)).BeginInit();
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
      this.fpSpread1.TextTipDelay = 50;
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
      this.fpSpread1_Sheet1.Columns.Get(1).Width = 216F;
      sliderCellType1.Maximum = 100;
      sliderCellType1.TickSpacing = 5;
      this.fpSpread1_Sheet1.Columns.Get(2).CellType = sliderCellType1;
      this.fpSpread1_Sheet1.Columns.Get(2).Label = "Gewichtung";
      this.fpSpread1_Sheet1.Columns.Get(2).Resizable = false;
      this.fpSpread1_Sheet1.Columns.Get(2).Width = 136F;
      this.fpSpread1_Sheet1.RowHeader.Columns.Default.Resizable = false;
      this.fpSpread1_Sheet1.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.A1;
      // 
      // rbOwnerCount
      // 
      resources.ApplyResources(this.rbOwnerCount, "rbOwnerCount");
      this.rbOwnerCount.Checked = true;
      this.rbOwnerCount.Name = "rbOwnerCount";
      this.rbOwnerCount.TabStop = true;
      this.rbOwnerCount.UseVisualStyleBackColor = true;
      this.rbOwnerCount.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
      // 
      // rbLocationLayer
      // 
      resources.ApplyResources(this.rbLocationLayer, "rbLocationLayer");
      this.rbLocationLayer.Name = "rbLocationLayer";
      this.rbLocationLayer.UseVisualStyleBackColor = true;
      this.rbLocationLayer.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
      // 
      // cbLocationLayer
      // 
      this.cbLocationLayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      resources.ApplyResources(this.cbLocationLayer, "cbLocationLayer");
      this.cbLocationLayer.FormattingEnabled = true;
      this.cbLocationLayer.Name = "cbLocationLayer";
      this.cbLocationLayer.SelectedIndexChanged += new System.EventHandler(this.cbLocationLayer_SelectedIndexChanged);
      // 
      // label1
      // 
      resources.ApplyResources(this.label1, "label1");
      this.label1.Name = "label1";
      // 
      // label2
      // 
      resources.ApplyResources(this.label2, "label2");
      this.label2.Name = "label2";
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
      // cbWeight
      // 
      this.cbWeight.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      resources.ApplyResources(this.cbWeight, "cbWeight");
      this.cbWeight.FormattingEnabled = true;
      this.cbWeight.Name = "cbWeight";
      this.cbWeight.SelectedIndexChanged += new System.EventHandler(this.cbWeight_SelectedIndexChanged);
      // 
      // lbWeight
      // 
      resources.ApplyResources(this.lbWeight, "lbWeight");
      this.lbWeight.Name = "lbWeight";
      // 
      // toolTip1
      // 
      this.toolTip1.AutomaticDelay = 200;
      // 
      // ckbUseBorders
      // 
      resources.ApplyResources(this.ckbUseBorders, "ckbUseBorders");
      this.ckbUseBorders.Name = "ckbUseBorders";
      this.ckbUseBorders.UseVisualStyleBackColor = true;
      this.ckbUseBorders.CheckedChanged += new System.EventHandler(this.ckbUseBorders_CheckedChanged);
      // 
      // cbBorderLayer
      // 
      this.cbBorderLayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cbBorderLayer.FormattingEnabled = true;
      resources.ApplyResources(this.cbBorderLayer, "cbBorderLayer");
      this.cbBorderLayer.Name = "cbBorderLayer";
      this.cbBorderLayer.SelectedIndexChanged += new System.EventHandler(this.cbBorderLayer_SelectedIndexChanged);
      // 
      // label3
      // 
      resources.ApplyResources(this.label3, "label3");
      this.label3.Name = "label3";
      // 
      // tbrBorderWeight
      // 
      resources.ApplyResources(this.tbrBorderWeight, "tbrBorderWeight");
      this.tbrBorderWeight.Maximum = 100;
      this.tbrBorderWeight.Name = "tbrBorderWeight";
      this.tbrBorderWeight.TickFrequency = 5;
      this.tbrBorderWeight.TickStyle = System.Windows.Forms.TickStyle.Both;
      this.tbrBorderWeight.Value = 50;
      this.tbrBorderWeight.ValueChanged += new System.EventHandler(this.tbrBorderWeight_ValueChanged);
      // 
      // label4
      // 
      resources.ApplyResources(this.label4, "label4");
      this.label4.Name = "label4";
      // 
      // label5
      // 
      resources.ApplyResources(this.label5, "label5");
      this.label5.Name = "label5";
      // 
      // label6
      // 
      resources.ApplyResources(this.label6, "label6");
      this.label6.Name = "label6";
      // 
      // panel1
      // 
      resources.ApplyResources(this.panel1, "panel1");
      this.panel1.Controls.Add(this.btnCancel);
      this.panel1.Controls.Add(this.btnOk);
      this.panel1.Name = "panel1";
      // 
      // ckbAdvanced
      // 
      resources.ApplyResources(this.ckbAdvanced, "ckbAdvanced");
      this.ckbAdvanced.Name = "ckbAdvanced";
      this.ckbAdvanced.CheckedChanged += new System.EventHandler(this.ckbAdvanced_CheckedChanged);
      // 
      // lbPattern
      // 
      resources.ApplyResources(this.lbPattern, "lbPattern");
      this.lbPattern.Name = "lbPattern";
      // 
      // tbPattern
      // 
      resources.ApplyResources(this.tbPattern, "tbPattern");
      this.tbPattern.Name = "tbPattern";
      this.tbPattern.TextChanged += new System.EventHandler(this.tbPattern_TextChanged);
      // 
      // label7
      // 
      resources.ApplyResources(this.label7, "label7");
      this.label7.Name = "label7";
      // 
      // nudLocationCount
      // 
      resources.ApplyResources(this.nudLocationCount, "nudLocationCount");
      this.nudLocationCount.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
      this.nudLocationCount.Name = "nudLocationCount";
      this.nudLocationCount.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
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
      this.ckbKeepNextLevel.Checked = true;
      this.ckbKeepNextLevel.CheckState = System.Windows.Forms.CheckState.Checked;
      resources.ApplyResources(this.ckbKeepNextLevel, "ckbKeepNextLevel");
      this.ckbKeepNextLevel.Name = "ckbKeepNextLevel";
      this.ckbKeepNextLevel.UseVisualStyleBackColor = true;
      // 
      // frmGenerate
      // 
      this.AcceptButton = this.btnOk;
      this.CancelButton = this.btnCancel;
      resources.ApplyResources(this, "$this");
      this.Controls.Add(this.ckbKeepNextLevel);
      this.Controls.Add(this.label10);
      this.Controls.Add(this.trbTolerance);
      this.Controls.Add(this.nudLocationCount);
      this.Controls.Add(this.label7);
      this.Controls.Add(this.tbPattern);
      this.Controls.Add(this.lbPattern);
      this.Controls.Add(this.ckbAdvanced);
      this.Controls.Add(this.panel1);
      this.Controls.Add(this.label6);
      this.Controls.Add(this.label5);
      this.Controls.Add(this.label4);
      this.Controls.Add(this.tbrBorderWeight);
      this.Controls.Add(this.label3);
      this.Controls.Add(this.cbBorderLayer);
      this.Controls.Add(this.ckbUseBorders);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.fpSpread1);
      this.Controls.Add(this.rbOwnerCount);
      this.Controls.Add(this.label2);
      this.Controls.Add(this.lbWeight);
      this.Controls.Add(this.cbWeight);
      this.Controls.Add(this.cbLocationLayer);
      this.Controls.Add(this.rbLocationLayer);
      this.Controls.Add(this.ckbUseInfrastructure);
      this.Name = "frmGenerate";
      this.Load += new System.EventHandler(this.frmGenerate_Load);
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmGenerate_FormClosing);
      ((System.ComponentModel.ISupportInitialize)(this.fpSpread1)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.fpSpread1_Sheet1)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.tbrBorderWeight)).EndInit();
      this.panel1.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.nudLocationCount)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.trbTolerance)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();

    }
  }
}
