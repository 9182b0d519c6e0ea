namespace SymeLor.GeoMarketing.QuickStart.TaskLocationRanking
{
    partial class frmTask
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

        #region Vom Windows Form-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmTask));
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.lblDescription = new System.Windows.Forms.Label();
            this.panel4 = new System.Windows.Forms.Panel();
            this.grbSeparator = new System.Windows.Forms.GroupBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.pnlParameters = new System.Windows.Forms.Panel();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.btnExtendedZoneParameters = new System.Windows.Forms.Button();
            this.txtDistanceOrTime = new SymeLor.GeoMarketing.RegioControls.NumberTextBox();
            this.lblTimeOrDistance = new System.Windows.Forms.Label();
            this.rbTime = new System.Windows.Forms.RadioButton();
            this.rbDistance = new System.Windows.Forms.RadioButton();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.btnExtendedLayerAndData = new System.Windows.Forms.Button();
            this.layerColumnSelector1 = new SymeLor.GeoMarketing.RegioControls.LayerColumnSelector();
            this.cmbLocations = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.panel1.SuspendLayout();
            this.panel4.SuspendLayout();
            this.pnlParameters.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.White;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.panel2);
            this.panel1.Controls.Add(this.lblDescription);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // panel2
            // 
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Name = "panel2";
            // 
            // lblDescription
            // 
            this.lblDescription.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.lblDescription, "lblDescription");
            this.lblDescription.Name = "lblDescription";
            // 
            // panel4
            // 
            this.panel4.Controls.Add(this.grbSeparator);
            this.panel4.Controls.Add(this.btnCancel);
            this.panel4.Controls.Add(this.btnOK);
            resources.ApplyResources(this.panel4, "panel4");
            this.panel4.Name = "panel4";
            // 
            // grbSeparator
            // 
            resources.ApplyResources(this.grbSeparator, "grbSeparator");
            this.grbSeparator.Name = "grbSeparator";
            this.grbSeparator.TabStop = false;
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // pnlParameters
            // 
            this.pnlParameters.Controls.Add(this.groupBox2);
            this.pnlParameters.Controls.Add(this.groupBox1);
            resources.ApplyResources(this.pnlParameters, "pnlParameters");
            this.pnlParameters.Name = "pnlParameters";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.btnExtendedZoneParameters);
            this.groupBox2.Controls.Add(this.txtDistanceOrTime);
            this.groupBox2.Controls.Add(this.lblTimeOrDistance);
            this.groupBox2.Controls.Add(this.rbTime);
            this.groupBox2.Controls.Add(this.rbDistance);
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // btnExtendedZoneParameters
            // 
            resources.ApplyResources(this.btnExtendedZoneParameters, "btnExtendedZoneParameters");
            this.btnExtendedZoneParameters.Name = "btnExtendedZoneParameters";
            this.btnExtendedZoneParameters.UseVisualStyleBackColor = true;
            // 
            // txtDistanceOrTime
            // 
            this.txtDistanceOrTime.IsDecimalSignAllowed = true;
            resources.ApplyResources(this.txtDistanceOrTime, "txtDistanceOrTime");
            this.txtDistanceOrTime.Name = "txtDistanceOrTime";
            // 
            // lblTimeOrDistance
            // 
            resources.ApplyResources(this.lblTimeOrDistance, "lblTimeOrDistance");
            this.lblTimeOrDistance.Name = "lblTimeOrDistance";
            // 
            // rbTime
            // 
            resources.ApplyResources(this.rbTime, "rbTime");
            this.rbTime.Name = "rbTime";
            this.rbTime.TabStop = true;
            this.rbTime.UseVisualStyleBackColor = true;
            // 
            // rbDistance
            // 
            resources.ApplyResources(this.rbDistance, "rbDistance");
            this.rbDistance.Name = "rbDistance";
            this.rbDistance.TabStop = true;
            this.rbDistance.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.btnExtendedLayerAndData);
            this.groupBox1.Controls.Add(this.layerColumnSelector1);
            this.groupBox1.Controls.Add(this.cmbLocations);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.label1);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // btnExtendedLayerAndData
            // 
            resources.ApplyResources(this.btnExtendedLayerAndData, "btnExtendedLayerAndData");
            this.btnExtendedLayerAndData.Name = "btnExtendedLayerAndData";
            this.btnExtendedLayerAndData.UseVisualStyleBackColor = true;
            // 
            // layerColumnSelector1
            // 
            resources.ApplyResources(this.layerColumnSelector1, "layerColumnSelector1");
            this.layerColumnSelector1.Name = "layerColumnSelector1";
            // 
            // cmbLocations
            // 
            this.cmbLocations.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbLocations.FormattingEnabled = true;
            resources.ApplyResources(this.cmbLocations, "cmbLocations");
            this.cmbLocations.Name = "cmbLocations";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // frmTask
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pnlParameters);
            this.Controls.Add(this.panel4);
            this.Controls.Add(this.panel1);
            this.Name = "frmTask";
            this.panel1.ResumeLayout(false);
            this.panel4.ResumeLayout(false);
            this.pnlParameters.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Label lblDescription;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Panel pnlParameters;
        private System.Windows.Forms.GroupBox groupBox2;
        private SymeLor.GeoMarketing.RegioControls.NumberTextBox txtDistanceOrTime;
        private System.Windows.Forms.Label lblTimeOrDistance;
        private System.Windows.Forms.RadioButton rbTime;
        private System.Windows.Forms.RadioButton rbDistance;
        private System.Windows.Forms.GroupBox groupBox1;
        private SymeLor.GeoMarketing.RegioControls.LayerColumnSelector layerColumnSelector1;
        private System.Windows.Forms.ComboBox cmbLocations;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.GroupBox grbSeparator;
        private System.Windows.Forms.Button btnExtendedLayerAndData;
        private System.Windows.Forms.Button btnExtendedZoneParameters;

    }
}
