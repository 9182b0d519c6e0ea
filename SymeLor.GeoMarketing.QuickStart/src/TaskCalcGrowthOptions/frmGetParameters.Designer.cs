namespace SymeLor.GeoMarketing.QuickStart.TaskCalcGrowthOptions
{
    partial class frmGetParameters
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmGetParameters));
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.lblDescription = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.cmbLayers = new System.Windows.Forms.ComboBox();
            this.cmbRevenue = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.cmbPotential = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.panel4 = new System.Windows.Forms.Panel();
            this.grbSeparator = new System.Windows.Forms.GroupBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.txtGrowth = new SymeLor.GeoMarketing.RegioControls.NumberTextBox();
            this.chkEnableGrowth = new System.Windows.Forms.CheckBox();
            this.pnlInfo = new System.Windows.Forms.Panel();
            this.panel1.SuspendLayout();
            this.panel4.SuspendLayout();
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
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // cmbLayers
            // 
            this.cmbLayers.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbLayers.FormattingEnabled = true;
            resources.ApplyResources(this.cmbLayers, "cmbLayers");
            this.cmbLayers.Name = "cmbLayers";
            // 
            // cmbRevenue
            // 
            this.cmbRevenue.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbRevenue.FormattingEnabled = true;
            resources.ApplyResources(this.cmbRevenue, "cmbRevenue");
            this.cmbRevenue.Name = "cmbRevenue";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // cmbPotential
            // 
            this.cmbPotential.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbPotential.FormattingEnabled = true;
            resources.ApplyResources(this.cmbPotential, "cmbPotential");
            this.cmbPotential.Name = "cmbPotential";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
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
            // txtGrowth
            // 
            this.txtGrowth.IsDecimalSignAllowed = true;
            resources.ApplyResources(this.txtGrowth, "txtGrowth");
            this.txtGrowth.Name = "txtGrowth";
            // 
            // chkEnableGrowth
            // 
            resources.ApplyResources(this.chkEnableGrowth, "chkEnableGrowth");
            this.chkEnableGrowth.Name = "chkEnableGrowth";
            this.chkEnableGrowth.UseVisualStyleBackColor = true;
            // 
            // pnlInfo
            // 
            this.pnlInfo.BackgroundImage = global::SymeLor.GeoMarketing.QuickStart.Properties.Resources.info;
            this.pnlInfo.Cursor = System.Windows.Forms.Cursors.Hand;
            resources.ApplyResources(this.pnlInfo, "pnlInfo");
            this.pnlInfo.Name = "pnlInfo";
            // 
            // frmGetParameters
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pnlInfo);
            this.Controls.Add(this.chkEnableGrowth);
            this.Controls.Add(this.panel4);
            this.Controls.Add(this.txtGrowth);
            this.Controls.Add(this.cmbPotential);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.cmbRevenue);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.cmbLayers);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.panel1);
            this.Name = "frmGetParameters";
            this.panel1.ResumeLayout(false);
            this.panel4.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label lblDescription;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cmbLayers;
        private System.Windows.Forms.ComboBox cmbRevenue;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox cmbPotential;
        private System.Windows.Forms.Label label3;
        private RegioControls.NumberTextBox txtGrowth;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.GroupBox grbSeparator;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.CheckBox chkEnableGrowth;
        private System.Windows.Forms.Panel pnlInfo;
    }
}
