namespace SymeLor.GeoMarketing.QuickStart.TaskCompositionList
{
    partial class frmCompositionList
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmCompositionList));
            Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.lblDescription = new System.Windows.Forms.Label();
            this.panel4 = new System.Windows.Forms.Panel();
            this.grbSeparator = new System.Windows.Forms.GroupBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.pnlParameters = new System.Windows.Forms.Panel();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.bExcelPath = new Infragistics.Win.Misc.UltraButton();
            this.cbExcel = new System.Windows.Forms.CheckBox();
            this.cbPDF = new System.Windows.Forms.CheckBox();
            this.cbCityPoints = new System.Windows.Forms.CheckBox();
            this.textBox2 = new System.Windows.Forms.TextBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.chkAllColumns = new System.Windows.Forms.CheckBox();
            this.cmbBaseLayer = new System.Windows.Forms.ComboBox();
            this.checkedListBox1 = new System.Windows.Forms.CheckedListBox();
            this.label3 = new System.Windows.Forms.Label();
            this.cmbZones = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.cbOnlySelected = new System.Windows.Forms.CheckBox();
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
            this.groupBox2.Controls.Add(this.bExcelPath);
            this.groupBox2.Controls.Add(this.cbExcel);
            this.groupBox2.Controls.Add(this.cbPDF);
            this.groupBox2.Controls.Add(this.cbCityPoints);
            this.groupBox2.Controls.Add(this.textBox2);
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // bExcelPath
            // 
            appearance1.Image = global::SymeLor.GeoMarketing.QuickStart.Properties.Resources.FileOpen;
            resources.ApplyResources(appearance1.FontData, "appearance1.FontData");
            resources.ApplyResources(appearance1, "appearance1");
            appearance1.ForceApplyResources = "FontData|";
            this.bExcelPath.Appearance = appearance1;
            this.bExcelPath.ButtonStyle = Infragistics.Win.UIElementButtonStyle.WindowsVistaButton;
            resources.ApplyResources(this.bExcelPath, "bExcelPath");
            this.bExcelPath.Name = "bExcelPath";
            this.bExcelPath.UseOsThemes = Infragistics.Win.DefaultableBoolean.False;
            this.bExcelPath.Click += new System.EventHandler(this.bExcelPath_Click);
            // 
            // cbExcel
            // 
            resources.ApplyResources(this.cbExcel, "cbExcel");
            this.cbExcel.Name = "cbExcel";
            this.cbExcel.UseVisualStyleBackColor = true;
            this.cbExcel.CheckedChanged += new System.EventHandler(this.cbExcel_CheckedChanged);
            // 
            // cbPDF
            // 
            resources.ApplyResources(this.cbPDF, "cbPDF");
            this.cbPDF.Name = "cbPDF";
            this.cbPDF.UseVisualStyleBackColor = true;
            this.cbPDF.CheckedChanged += new System.EventHandler(this.cbPDF_CheckedChanged);
            // 
            // cbCityPoints
            // 
            resources.ApplyResources(this.cbCityPoints, "cbCityPoints");
            this.cbCityPoints.Name = "cbCityPoints";
            this.cbCityPoints.UseVisualStyleBackColor = true;
            // 
            // textBox2
            // 
            resources.ApplyResources(this.textBox2, "textBox2");
            this.textBox2.Name = "textBox2";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.cbOnlySelected);
            this.groupBox1.Controls.Add(this.chkAllColumns);
            this.groupBox1.Controls.Add(this.cmbBaseLayer);
            this.groupBox1.Controls.Add(this.checkedListBox1);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.cmbZones);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.label1);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // chkAllColumns
            // 
            resources.ApplyResources(this.chkAllColumns, "chkAllColumns");
            this.chkAllColumns.Name = "chkAllColumns";
            this.chkAllColumns.UseVisualStyleBackColor = true;
            // 
            // cmbBaseLayer
            // 
            this.cmbBaseLayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbBaseLayer.FormattingEnabled = true;
            resources.ApplyResources(this.cmbBaseLayer, "cmbBaseLayer");
            this.cmbBaseLayer.Name = "cmbBaseLayer";
            // 
            // checkedListBox1
            // 
            this.checkedListBox1.FormattingEnabled = true;
            resources.ApplyResources(this.checkedListBox1, "checkedListBox1");
            this.checkedListBox1.Name = "checkedListBox1";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // cmbZones
            // 
            this.cmbZones.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbZones.FormattingEnabled = true;
            resources.ApplyResources(this.cmbZones, "cmbZones");
            this.cmbZones.Name = "cmbZones";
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
            // cbOnlySelected
            // 
            resources.ApplyResources(this.cbOnlySelected, "cbOnlySelected");
            this.cbOnlySelected.Name = "cbOnlySelected";
            this.cbOnlySelected.UseVisualStyleBackColor = true;
            // 
            // frmCompositionList
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pnlParameters);
            this.Controls.Add(this.panel4);
            this.Controls.Add(this.panel1);
            this.Name = "frmCompositionList";
            this.panel1.ResumeLayout(false);
            this.panel4.ResumeLayout(false);
            this.pnlParameters.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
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
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ComboBox cmbZones;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.GroupBox grbSeparator;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.CheckedListBox checkedListBox1;
        private System.Windows.Forms.ComboBox cmbBaseLayer;
        private System.Windows.Forms.TextBox textBox2;
        private System.Windows.Forms.CheckBox cbCityPoints;
        private System.Windows.Forms.CheckBox chkAllColumns;
        private System.Windows.Forms.CheckBox cbPDF;
        private System.Windows.Forms.CheckBox cbExcel;
        private Infragistics.Win.Misc.UltraButton bExcelPath;
        private System.Windows.Forms.CheckBox cbOnlySelected;
    }
}
