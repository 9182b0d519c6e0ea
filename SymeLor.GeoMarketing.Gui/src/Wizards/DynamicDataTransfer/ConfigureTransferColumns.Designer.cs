namespace SymeLor.GeoMarketing.Gui.Wizards.DynamicDataTransfer
{
    partial class ConfigureTransferColumns
    {
        private System.ComponentModel.IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigureTransferColumns));
            this.btnAdvanced = new System.Windows.Forms.Button();
            this.columnImportSettings1 = new SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard.ColumnImportSettings();
            this.SuspendLayout();
            // 
            // btnAdvanced
            // 
            resources.ApplyResources(this.btnAdvanced, "btnAdvanced");
            this.btnAdvanced.Name = "btnAdvanced";
            this.btnAdvanced.UseVisualStyleBackColor = true;
            this.btnAdvanced.Click += new System.EventHandler(this.btnAdvanced_Click);
            // 
            // columnImportSettings1
            // 
            this.columnImportSettings1.AdvancedView = false;
            resources.ApplyResources(this.columnImportSettings1, "columnImportSettings1");
            this.columnImportSettings1.BackColor = System.Drawing.Color.White;
            this.columnImportSettings1.Name = "columnImportSettings1";
            this.columnImportSettings1.SettingsChanged += new System.EventHandler(this.columnImportSettings1_SettingsChanged);
            // 
            // ConfigureTransferColumns
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.btnAdvanced);
            this.Controls.Add(this.columnImportSettings1);
            this.Name = "ConfigureTransferColumns";
            this.StepDescription = "Wählen Sie die Spalten, die Sie verteilen wollen. Die Berechnungsmethoden können Sie im \"Erweitert\" Dialog festlegen.";
            this.StepTitle = "Welche Daten sollen transferiert werden?";
            this.ShowStep += new SymeLor.GeoMarketing.Gui.DynamicWizard.ShowStepEventHandler(this.ConfigureTransferColumns_ShowStep);
            this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.ConfigureTransferColumns_ValidateStep);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Button btnAdvanced;
        private SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard.ColumnImportSettings columnImportSettings1;
    }
}
