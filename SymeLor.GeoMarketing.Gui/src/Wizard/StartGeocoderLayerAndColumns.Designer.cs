namespace SymeLor.GeoMarketing.Gui.Wizard
{
    partial class StartGeocoderLayerAndColumns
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StartGeocoderLayerAndColumns));
            this.label1 = new System.Windows.Forms.Label();
            this.tbLayerName = new System.Windows.Forms.TextBox();
            this.cbStreet = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.cbZip = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.cbCity = new System.Windows.Forms.ComboBox();
            this.cbCountries = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // Description
            // 
            resources.ApplyResources(this.Description, "Description");
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // tbLayerName
            // 
            resources.ApplyResources(this.tbLayerName, "tbLayerName");
            this.tbLayerName.Name = "tbLayerName";
            // 
            // cbStreet
            // 
            this.cbStreet.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbStreet.FormattingEnabled = true;
            resources.ApplyResources(this.cbStreet, "cbStreet");
            this.cbStreet.Name = "cbStreet";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // cbZip
            // 
            this.cbZip.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbZip.FormattingEnabled = true;
            resources.ApplyResources(this.cbZip, "cbZip");
            this.cbZip.Name = "cbZip";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // cbCity
            // 
            this.cbCity.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbCity.FormattingEnabled = true;
            resources.ApplyResources(this.cbCity, "cbCity");
            this.cbCity.Name = "cbCity";
            // 
            // cbCountries
            // 
            this.cbCountries.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbCountries.FormattingEnabled = true;
            resources.ApplyResources(this.cbCountries, "cbCountries");
            this.cbCountries.Name = "cbCountries";
            this.cbCountries.SelectedIndexChanged += new System.EventHandler(this.cbCountries_SelectedIndexChanged);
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
            // StartGeocoderLayerAndColumns
            // 
            this.Controls.Add(this.label6);
            this.Controls.Add(this.cbCountries);
            this.Controls.Add(this.cbCity);
            this.Controls.Add(this.cbZip);
            this.Controls.Add(this.cbStreet);
            this.Controls.Add(this.tbLayerName);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Name = "StartGeocoderLayerAndColumns";
            this.StepDescription = "In diesem Schritt erstellen Sie einen neuen Punktlayer. Wählen Sie, wie die Posit" +
                "ion bestimmt werden sollen.";
            this.StepTitle = "Wie sollen die Kunden oder Standorte platziert werden?";
            this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.StartGeocoderLayerAndColumns_ValidateStep);
            this.ShowStep += new SymeLor.GeoMarketing.Gui.Wizard.ShowStepEventHandler(this.StartGeocoderLayerAndColumns_ShowStep);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.label2, 0);
            this.Controls.SetChildIndex(this.label3, 0);
            this.Controls.SetChildIndex(this.label4, 0);
            this.Controls.SetChildIndex(this.label5, 0);
            this.Controls.SetChildIndex(this.tbLayerName, 0);
            this.Controls.SetChildIndex(this.cbStreet, 0);
            this.Controls.SetChildIndex(this.Description, 0);
            this.Controls.SetChildIndex(this.cbZip, 0);
            this.Controls.SetChildIndex(this.cbCity, 0);
            this.Controls.SetChildIndex(this.cbCountries, 0);
            this.Controls.SetChildIndex(this.label6, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox tbLayerName;
        private System.Windows.Forms.ComboBox cbStreet;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox cbZip;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ComboBox cbCity;
        private System.Windows.Forms.ComboBox cbCountries;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
    }
}
