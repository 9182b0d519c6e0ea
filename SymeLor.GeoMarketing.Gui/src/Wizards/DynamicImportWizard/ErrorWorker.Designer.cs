namespace SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard
{
    partial class ErrorWorker
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

        /// <summary>
        /// Component designer generated code
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ErrorWorker));
            this.dataGridView1 = new SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard.CustomDataGridView();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.label3 = new System.Windows.Forms.Label();
            this.pnlMatchLayer = new System.Windows.Forms.Panel();
            this.fixErrors_PlzControl1 = new SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard.FixErrors_PlzControl();
            this.fixErrors_CoordinatesControl1 = new SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard.FixErrors_CoordinatesControl();
            this.fixErrors_DataImportControl1 = new SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard.FixErrors_DataImportControl();
            this.fixErrors_AddressesControl1 = new SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard.FixErrors_AddressesControl();
            this.pnlErrors = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.pnlMatchLayer.SuspendLayout();
            this.pnlErrors.SuspendLayout();
            this.SuspendLayout();
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToDeleteRows = false;
            this.dataGridView1.AllowUserToResizeRows = false;
            resources.ApplyResources(this.dataGridView1, "dataGridView1");
            this.dataGridView1.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.DisplayedCells;
            this.dataGridView1.ClipboardCopyMode = System.Windows.Forms.DataGridViewClipboardCopyMode.EnableAlwaysIncludeHeaderText;
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullColumnSelect;
            this.dataGridView1.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView1_CellClick);
            this.dataGridView1.RowsAdded += new System.Windows.Forms.DataGridViewRowsAddedEventHandler(this.dataGridView1_RowsAdded);
            this.dataGridView1.SelectionChanged += new System.EventHandler(this.dataGridView1_SelectionChanged);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // pnlMatchLayer
            // 
            resources.ApplyResources(this.pnlMatchLayer, "pnlMatchLayer");
            this.pnlMatchLayer.Controls.Add(this.fixErrors_PlzControl1);
            this.pnlMatchLayer.Controls.Add(this.fixErrors_CoordinatesControl1);
            this.pnlMatchLayer.Controls.Add(this.fixErrors_DataImportControl1);
            this.pnlMatchLayer.Controls.Add(this.fixErrors_AddressesControl1);
            this.pnlMatchLayer.Name = "pnlMatchLayer";
            // 
            // fixErrors_PlzControl1
            // 
            resources.ApplyResources(this.fixErrors_PlzControl1, "fixErrors_PlzControl1");
            this.fixErrors_PlzControl1.Name = "fixErrors_PlzControl1";
            this.fixErrors_PlzControl1.GeocodeClicked += new SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard.FixErrors_PlzControl.GeocodeClickedHandler(this.fixErrors_PlzControl1_GeocodeClicked);
            // 
            // fixErrors_CoordinatesControl1
            // 
            resources.ApplyResources(this.fixErrors_CoordinatesControl1, "fixErrors_CoordinatesControl1");
            this.fixErrors_CoordinatesControl1.Name = "fixErrors_CoordinatesControl1";
            this.fixErrors_CoordinatesControl1.GeocodeClicked += new SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard.FixErrors_CoordinatesControl.GeocodeClickedHandler(this.fixErrors_CoordinatesControl1_GeocodeClicked);
            // 
            // fixErrors_DataImportControl1
            // 
            resources.ApplyResources(this.fixErrors_DataImportControl1, "fixErrors_DataImportControl1");
            this.fixErrors_DataImportControl1.Name = "fixErrors_DataImportControl1";
            this.fixErrors_DataImportControl1.ImportClicked += new SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard.FixErrors_DataImportControl.ImportClickedHandler(this.fixErrors_DataImportControl1_ImportClicked);
            // 
            // fixErrors_AddressesControl1
            // 
            resources.ApplyResources(this.fixErrors_AddressesControl1, "fixErrors_AddressesControl1");
            this.fixErrors_AddressesControl1.Name = "fixErrors_AddressesControl1";
            this.fixErrors_AddressesControl1.GeocodeClicked += new SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard.FixErrors_AddressesControl.GeocodeClickedHandler(this.fixErrors_AddressesControl1_GeocodeClicked);
            // 
            // pnlErrors
            // 
            resources.ApplyResources(this.pnlErrors, "pnlErrors");
            this.pnlErrors.Controls.Add(this.dataGridView1);
            this.pnlErrors.Controls.Add(this.label3);
            this.pnlErrors.Name = "pnlErrors";
            // 
            // ErrorWorker
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.pnlErrors);
            this.Controls.Add(this.pnlMatchLayer);
            this.Name = "ErrorWorker";
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.pnlMatchLayer.ResumeLayout(false);
            this.pnlErrors.ResumeLayout(false);
            this.pnlErrors.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private CustomDataGridView dataGridView1;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Panel pnlMatchLayer;
        private System.Windows.Forms.Panel pnlErrors;
        private FixErrors_AddressesControl fixErrors_AddressesControl1;
        private FixErrors_CoordinatesControl fixErrors_CoordinatesControl1;
        private FixErrors_DataImportControl fixErrors_DataImportControl1;
        private FixErrors_PlzControl fixErrors_PlzControl1;
    }
}
