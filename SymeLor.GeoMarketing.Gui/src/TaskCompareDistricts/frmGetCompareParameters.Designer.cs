namespace SymeLor.GeoMarketing.Gui.TaskCompareDistricts
{
    partial class frmGetCompareParameters
    {
        #region WindowsFormDesigner generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmGetCompareParameters));
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.lblDescription = new System.Windows.Forms.Label();
            this.panel4 = new System.Windows.Forms.Panel();
            this.grbSeparator = new System.Windows.Forms.GroupBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.cbDistrict1 = new System.Windows.Forms.ComboBox();
            this.cbDistrict2 = new System.Windows.Forms.ComboBox();
            this.cbLocation1 = new System.Windows.Forms.ComboBox();
            this.cbLocation2 = new System.Windows.Forms.ComboBox();
            this.lDistrict1 = new System.Windows.Forms.Label();
            this.lDistrict2 = new System.Windows.Forms.Label();
            this.lLocations1 = new System.Windows.Forms.Label();
            this.lLocations2 = new System.Windows.Forms.Label();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.panel1.SuspendLayout();
            this.panel4.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.White;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.panel3);
            this.panel1.Controls.Add(this.lblDescription);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // panel3
            // 
            resources.ApplyResources(this.panel3, "panel3");
            this.panel3.Name = "panel3";
            // 
            // lblDescription
            // 
            this.lblDescription.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.lblDescription, "lblDescription");
            this.lblDescription.Name = "lblDescription";
            this.lblDescription.Click += new System.EventHandler(this.lblDescription_Click);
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
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // cbDistrict1
            // 
            this.cbDistrict1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbDistrict1.FormattingEnabled = true;
            resources.ApplyResources(this.cbDistrict1, "cbDistrict1");
            this.cbDistrict1.Name = "cbDistrict1";
            this.cbDistrict1.SelectedIndexChanged += new System.EventHandler(this.cbDistrict1_SelectedIndexChanged);
            // 
            // cbDistrict2
            // 
            this.cbDistrict2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbDistrict2.FormattingEnabled = true;
            resources.ApplyResources(this.cbDistrict2, "cbDistrict2");
            this.cbDistrict2.Name = "cbDistrict2";
            this.cbDistrict2.SelectedIndexChanged += new System.EventHandler(this.cbDistrict2_SelectedIndexChanged);
            // 
            // cbLocation1
            // 
            this.cbLocation1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbLocation1.FormattingEnabled = true;
            resources.ApplyResources(this.cbLocation1, "cbLocation1");
            this.cbLocation1.Name = "cbLocation1";
            this.cbLocation1.SelectedIndexChanged += new System.EventHandler(this.cbLocation1_SelectedIndexChanged);
            // 
            // cbLocation2
            // 
            this.cbLocation2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbLocation2.FormattingEnabled = true;
            resources.ApplyResources(this.cbLocation2, "cbLocation2");
            this.cbLocation2.Name = "cbLocation2";
            this.cbLocation2.SelectedIndexChanged += new System.EventHandler(this.cbLocation2_SelectedIndexChanged);
            // 
            // lDistrict1
            // 
            resources.ApplyResources(this.lDistrict1, "lDistrict1");
            this.lDistrict1.Name = "lDistrict1";
            // 
            // lDistrict2
            // 
            resources.ApplyResources(this.lDistrict2, "lDistrict2");
            this.lDistrict2.Name = "lDistrict2";
            this.lDistrict2.Click += new System.EventHandler(this.lDistrict2_Click);
            // 
            // lLocations1
            // 
            resources.ApplyResources(this.lLocations1, "lLocations1");
            this.lLocations1.Name = "lLocations1";
            this.lLocations1.Click += new System.EventHandler(this.lLocations1_Click);
            // 
            // lLocations2
            // 
            resources.ApplyResources(this.lLocations2, "lLocations2");
            this.lLocations2.Name = "lLocations2";
            // 
            // checkBox1
            // 
            resources.ApplyResources(this.checkBox1, "checkBox1");
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.UseVisualStyleBackColor = true;
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.checkBox1);
            this.Controls.Add(this.lLocations2);
            this.Controls.Add(this.lLocations1);
            this.Controls.Add(this.lDistrict2);
            this.Controls.Add(this.lDistrict1);
            this.Controls.Add(this.cbLocation2);
            this.Controls.Add(this.cbLocation1);
            this.Controls.Add(this.cbDistrict2);
            this.Controls.Add(this.cbDistrict1);
            this.Controls.Add(this.panel4);
            this.Controls.Add(this.panel1);
            this.Name = "frmGetParameters";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.frmGetParameters_FormClosed);
            this.panel1.ResumeLayout(false);
            this.panel4.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Label lblDescription;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.GroupBox grbSeparator;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.ComboBox cbDistrict1;
        private System.Windows.Forms.ComboBox cbDistrict2;
        private System.Windows.Forms.ComboBox cbLocation1;
        private System.Windows.Forms.ComboBox cbLocation2;
        private System.Windows.Forms.Label lDistrict1;
        private System.Windows.Forms.Label lDistrict2;
        private System.Windows.Forms.Label lLocations1;
        private System.Windows.Forms.Label lLocations2;
        private System.Windows.Forms.CheckBox checkBox1;
    }
}
