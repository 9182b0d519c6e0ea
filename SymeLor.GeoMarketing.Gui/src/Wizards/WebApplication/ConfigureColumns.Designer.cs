namespace SymeLor.GeoMarketing.Gui.Wizards.WebApplication
{
    partial class ConfigureColumns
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigureColumns));
            FarPoint.Win.Spread.TipAppearance tipAppearance1 = new FarPoint.Win.Spread.TipAppearance();
            FarPoint.Win.Spread.CellType.CheckBoxCellType checkBoxCellType1 = new FarPoint.Win.Spread.CellType.CheckBoxCellType();
            FarPoint.Win.Spread.CellType.ComboBoxCellType comboBoxCellType1 = new FarPoint.Win.Spread.CellType.ComboBoxCellType();
            this.clbMapLayers = new System.Windows.Forms.CheckedListBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.cbGroupColumn = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.fpsColumns = new FarPoint.Win.Spread.FpSpread();
            this.fpsColumnsSheet = new FarPoint.Win.Spread.SheetView();
            this.ckbAll = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.fpsColumns)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.fpsColumnsSheet)).BeginInit();
            this.SuspendLayout();
            // 
            // Description
            // 
            resources.ApplyResources(this.Description, "Description");
            // 
            // clbMapLayers
            // 
            this.clbMapLayers.FormattingEnabled = true;
            resources.ApplyResources(this.clbMapLayers, "clbMapLayers");
            this.clbMapLayers.Name = "clbMapLayers";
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
            // cbGroupColumn
            // 
            this.cbGroupColumn.FormattingEnabled = true;
            resources.ApplyResources(this.cbGroupColumn, "cbGroupColumn");
            this.cbGroupColumn.Name = "cbGroupColumn";
            this.cbGroupColumn.SelectedIndexChanged += new System.EventHandler(this.cbGroupColumn_SelectedIndexChanged);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // fpsColumns
            // 
            this.fpsColumns.About = "2.0.7.0";
            this.fpsColumns.AccessibleDescription = GuiStrings.WebApplication_UploadFiles_StepDescription;
            this.fpsColumns.ColumnSplitBoxPolicy = FarPoint.Win.Spread.SplitBoxPolicy.AsNeeded;
            this.fpsColumns.HorizontalScrollBarPolicy = FarPoint.Win.Spread.ScrollBarPolicy.Never;
            resources.ApplyResources(this.fpsColumns, "fpsColumns");
            this.fpsColumns.Name = "fpsColumns";
            this.fpsColumns.RowSplitBoxPolicy = FarPoint.Win.Spread.SplitBoxPolicy.AsNeeded;
            this.fpsColumns.Sheets.AddRange(new FarPoint.Win.Spread.SheetView[] {
            this.fpsColumnsSheet});
            tipAppearance1.BackColor = System.Drawing.SystemColors.Info;
            tipAppearance1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            tipAppearance1.ForeColor = System.Drawing.SystemColors.InfoText;
            this.fpsColumns.TextTipAppearance = tipAppearance1;
            this.fpsColumns.ComboSelChange += new FarPoint.Win.Spread.EditorNotifyEventHandler(this.fpsColumns_ComboSelChange);
            // 
            // fpsColumnsSheet
            // 
            this.fpsColumnsSheet.Reset();
            this.fpsColumnsSheet.SheetName = "Sheet1";
            this.fpsColumnsSheet.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.R1C1;
            this.fpsColumnsSheet.ColumnCount = 3;
            this.fpsColumnsSheet.RowCount = 1;
            this.fpsColumnsSheet.ColumnHeader.Cells.Get(0, 0).Value = " ";
            this.fpsColumnsSheet.ColumnHeader.Cells.Get(0, 1).Value = "Spalte";
            this.fpsColumnsSheet.ColumnHeader.Cells.Get(0, 2).Value = "Daten sichtbar...";
            this.fpsColumnsSheet.Columns.Get(0).CellType = checkBoxCellType1;
            this.fpsColumnsSheet.Columns.Get(0).HorizontalAlignment = FarPoint.Win.Spread.CellHorizontalAlignment.Center;
            this.fpsColumnsSheet.Columns.Get(0).Label = " ";
            this.fpsColumnsSheet.Columns.Get(0).VerticalAlignment = FarPoint.Win.Spread.CellVerticalAlignment.General;
            this.fpsColumnsSheet.Columns.Get(0).Width = 24F;
            this.fpsColumnsSheet.Columns.Get(1).HorizontalAlignment = FarPoint.Win.Spread.CellHorizontalAlignment.Left;
            this.fpsColumnsSheet.Columns.Get(1).Label = "Spalte";
            this.fpsColumnsSheet.Columns.Get(1).Width = 129F;
            comboBoxCellType1.EditorValue = FarPoint.Win.Spread.CellType.EditorValue.Index;
            comboBoxCellType1.Items = new string[] {
        "für alle ",
        "für die Gruppe"};
            this.fpsColumnsSheet.Columns.Get(2).CellType = comboBoxCellType1;
            this.fpsColumnsSheet.Columns.Get(2).Label = "Daten sichtbar...";
            this.fpsColumnsSheet.Columns.Get(2).Width = 114F;
            this.fpsColumnsSheet.RowHeader.Visible = false;
            this.fpsColumnsSheet.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.A1;
            // 
            // ckbAll
            // 
            resources.ApplyResources(this.ckbAll, "ckbAll");
            this.ckbAll.Name = "ckbAll";
            this.ckbAll.UseVisualStyleBackColor = true;
            this.ckbAll.CheckedChanged += new System.EventHandler(this.ckbAll_CheckedChanged);
            // 
            // ConfigureColumns
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.ckbAll);
            this.Controls.Add(this.fpsColumns);
            this.Controls.Add(this.cbGroupColumn);
            this.Controls.Add(this.clbMapLayers);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label3);
            this.Name = "ConfigureColumns";
            this.NextStep = "ApplicationSettings";
            this.PreviousStep = "SelectLocalTargetDirectory";
            this.StepDescription = "Wählen Sie die Layer aus, die in der Anwendung Daten enthalten sollen und in der Sichtbarkeit steuerbar sind.";
            this.StepTitle = "Welche Layer sollen aktiv sein?";
            this.ShowStep += new SymeLor.GeoMarketing.Gui.Wizard.ShowStepEventHandler(this.ConfigureColumns_ShowStep);
            this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.ConfigureColumns_ValidateStep);
            this.Controls.SetChildIndex(this.label3, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.label2, 0);
            this.Controls.SetChildIndex(this.Description, 0);
            this.Controls.SetChildIndex(this.clbMapLayers, 0);
            this.Controls.SetChildIndex(this.cbGroupColumn, 0);
            this.Controls.SetChildIndex(this.fpsColumns, 0);
            this.Controls.SetChildIndex(this.ckbAll, 0);
            ((System.ComponentModel.ISupportInitialize)(this.fpsColumns)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.fpsColumnsSheet)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.CheckedListBox clbMapLayers;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox cbGroupColumn;
        private System.Windows.Forms.Label label3;
        private FarPoint.Win.Spread.FpSpread fpsColumns;
        private FarPoint.Win.Spread.SheetView fpsColumnsSheet;
        private System.Windows.Forms.CheckBox ckbAll;
    }
}
