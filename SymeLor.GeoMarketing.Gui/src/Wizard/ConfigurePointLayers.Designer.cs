namespace SymeLor.GeoMarketing.Gui.Wizard
{
  partial class ConfigurePointLayers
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

    #region Component Designer generated code

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigurePointLayers));
      FarPoint.Win.Spread.TipAppearance tipAppearance1 = new FarPoint.Win.Spread.TipAppearance();
      FarPoint.Win.Spread.CellType.ComboBoxCellType comboBoxCellType1 = new FarPoint.Win.Spread.CellType.ComboBoxCellType();
      this.fpSpread1 = new FarPoint.Win.Spread.FpSpread();
      this.fpSpread1_Sheet1 = new FarPoint.Win.Spread.SheetView();
      this.lbMatchColumns = new System.Windows.Forms.Label();
      this.cbObjectNames = new System.Windows.Forms.ComboBox();
      ((System.ComponentModel.ISupportInitialize)(this.fpSpread1)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.fpSpread1_Sheet1)).BeginInit();
      this.SuspendLayout();
      // 
      // fpSpread1
      // 
      this.fpSpread1.About = "2.0.7.0";
      resources.ApplyResources(this.fpSpread1, "fpSpread1");
      this.fpSpread1.BackColor = System.Drawing.SystemColors.Control;
      this.fpSpread1.ColumnSplitBoxPolicy = FarPoint.Win.Spread.SplitBoxPolicy.Never;
      this.fpSpread1.HorizontalScrollBarPolicy = FarPoint.Win.Spread.ScrollBarPolicy.Never;
      this.fpSpread1.Name = "fpSpread1";
      this.fpSpread1.RowSplitBoxPolicy = FarPoint.Win.Spread.SplitBoxPolicy.Never;
      this.fpSpread1.SelectionBlockOptions = FarPoint.Win.Spread.SelectionBlockOptions.None;
      this.fpSpread1.Sheets.AddRange(new FarPoint.Win.Spread.SheetView[] {
            this.fpSpread1_Sheet1});
      tipAppearance1.BackColor = System.Drawing.SystemColors.Info;
      tipAppearance1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      tipAppearance1.ForeColor = System.Drawing.SystemColors.InfoText;
      this.fpSpread1.TextTipAppearance = tipAppearance1;
      this.fpSpread1.TextTipPolicy = FarPoint.Win.Spread.TextTipPolicy.Floating;
      // 
      // fpSpread1_Sheet1
      // 
      this.fpSpread1_Sheet1.Reset();
      this.fpSpread1_Sheet1.SheetName = "Sheet1";
      // Formulas and custom names must be loaded with R1C1 reference style
      this.fpSpread1_Sheet1.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.R1C1;
      this.fpSpread1_Sheet1.ColumnCount = 2;
      this.fpSpread1_Sheet1.RowCount = 0;
      this.fpSpread1_Sheet1.RowHeader.ColumnCount = 0;
      this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 0).Value = "Punktlayer";
      this.fpSpread1_Sheet1.ColumnHeader.Cells.Get(0, 1).Value = "Filterkriterium";
      this.fpSpread1_Sheet1.Columns.Get(0).HorizontalAlignment = FarPoint.Win.Spread.CellHorizontalAlignment.Left;
      this.fpSpread1_Sheet1.Columns.Get(0).Label = "Punktlayer";
      this.fpSpread1_Sheet1.Columns.Get(0).Locked = true;
      this.fpSpread1_Sheet1.Columns.Get(0).Resizable = false;
      this.fpSpread1_Sheet1.Columns.Get(0).Width = 250F;
      this.fpSpread1_Sheet1.Columns.Get(1).CellType = comboBoxCellType1;
      this.fpSpread1_Sheet1.Columns.Get(1).Label = "Filterkriterium";
      this.fpSpread1_Sheet1.Columns.Get(1).Resizable = false;
      this.fpSpread1_Sheet1.Columns.Get(1).Width = 186F;
      this.fpSpread1_Sheet1.RowHeader.Columns.Default.Resizable = false;
      this.fpSpread1_Sheet1.CellChanged += new FarPoint.Win.Spread.SheetViewEventHandler(this.fpSpread1_Sheet1_CellChanged);
      this.fpSpread1_Sheet1.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.A1;
      // 
      // lbMatchColumns
      // 
      resources.ApplyResources(this.lbMatchColumns, "lbMatchColumns");
      this.lbMatchColumns.Name = "lbMatchColumns";
      // 
      // cbObjectNames
      // 
      this.cbObjectNames.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cbObjectNames.FormattingEnabled = true;
      resources.ApplyResources(this.cbObjectNames, "cbObjectNames");
      this.cbObjectNames.Name = "cbObjectNames";
      // 
      // ConfigurePointLayers
      // 
      this.BackColor = System.Drawing.Color.White;
      this.Controls.Add(this.cbObjectNames);
      this.Controls.Add(this.fpSpread1);
      this.Controls.Add(this.lbMatchColumns);
      this.Name = "ConfigurePointLayers";
      this.NextStep = "LayoutsToCreate";
      this.PreviousStep = "SelectTargetFolder";
      this.ShowStep += new SymeLor.GeoMarketing.Gui.Wizard.ShowStepEventHandler(this.ConfigurePointLayers_ShowStep);
      this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.ConfigurePointLayers_ValidateStep);
      this.Controls.SetChildIndex(this.lbMatchColumns, 0);
      this.Controls.SetChildIndex(this.Description, 0);
      this.Controls.SetChildIndex(this.fpSpread1, 0);
      this.Controls.SetChildIndex(this.cbObjectNames, 0);
      ((System.ComponentModel.ISupportInitialize)(this.fpSpread1)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.fpSpread1_Sheet1)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();

    }
    
    #endregion

    private FarPoint.Win.Spread.FpSpread fpSpread1;
    private FarPoint.Win.Spread.SheetView fpSpread1_Sheet1;
    private System.Windows.Forms.Label lbMatchColumns;
    private System.Windows.Forms.ComboBox cbObjectNames;
  }  
}
