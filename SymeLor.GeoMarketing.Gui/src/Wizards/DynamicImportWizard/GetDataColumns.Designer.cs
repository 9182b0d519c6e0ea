namespace SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard
{
    partial class GetDataColumns
    {
        /// <summary> 
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Komponenten-Designer generierter Code

        /// <summary> 
        /// Erforderliche Methode für die Designerunterstützung. 
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GetDataColumns));
            this.columnImportSettings1 = new SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard.ColumnImportSettings();
            this.btnAdvanced = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // columnImportSettings1
            // 
            this.columnImportSettings1.AdvancedView = false;
            resources.ApplyResources(this.columnImportSettings1, "columnImportSettings1");
            this.columnImportSettings1.BackColor = System.Drawing.Color.White;
            this.columnImportSettings1.Name = "columnImportSettings1";
            this.columnImportSettings1.SettingsChanged += new System.EventHandler(this.columnImportSettings1_SettingsChanged);
            // 
            // btnAdvanced
            // 
            resources.ApplyResources(this.btnAdvanced, "btnAdvanced");
            this.btnAdvanced.Name = "btnAdvanced";
            this.btnAdvanced.UseVisualStyleBackColor = true;
            this.btnAdvanced.Click += new System.EventHandler(this.btnAdvanced_Click);
            // 
            // GetDataColumns
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.btnAdvanced);
            this.Controls.Add(this.columnImportSettings1);
            this.Name = "GetDataColumns";
            this.StepDescription = "Wählen Sie die Spalten aus Ihrer Datenquelle, die den neu erzeugten Objekten zuge" +
                "ordnet werden sollen.";
            this.StepTitle = "Übernahme der Daten aus der Quelle";
            this.ShowStep += new SymeLor.GeoMarketing.Gui.DynamicWizard.ShowStepEventHandler(this.GeocodeGetDataColumns_ShowStep);
            this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.GetDataColumns_ValidateStep);
            this.ResumeLayout(false);

        }

        #endregion

        private ColumnImportSettings columnImportSettings1;
        private System.Windows.Forms.Button btnAdvanced;
    }
}
