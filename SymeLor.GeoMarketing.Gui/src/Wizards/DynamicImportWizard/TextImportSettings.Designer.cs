namespace SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard
{
    partial class TextImportSettings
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

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TextImportSettings));
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.panel1 = new System.Windows.Forms.Panel();
            this.cbSeparator = new System.Windows.Forms.ComboBox();
            this.tbSeparator = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.cbTextMarker = new System.Windows.Forms.ComboBox();
            this.ckbFirstLineIsColumnHeader = new System.Windows.Forms.CheckBox();
            this.btnChooseFixedWidthColumns = new System.Windows.Forms.Button();
            this.cbEncoding = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.rbFixedWidth = new System.Windows.Forms.RadioButton();
            this.rbSeparator = new System.Windows.Forms.RadioButton();
            this.label6 = new System.Windows.Forms.Label();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.cbColumn = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.cbGroup = new System.Windows.Forms.ComboBox();
            this.cbDecimal = new System.Windows.Forms.ComboBox();
            this.lblGroup = new System.Windows.Forms.Label();
            this.lblDecimal = new System.Windows.Forms.Label();
            this.cbColType = new System.Windows.Forms.ComboBox();
            this.tbColName = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            resources.ApplyResources(this.tabControl1, "tabControl1");
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.panel1);
            this.tabPage1.Controls.Add(this.label8);
            this.tabPage1.Controls.Add(this.cbTextMarker);
            this.tabPage1.Controls.Add(this.ckbFirstLineIsColumnHeader);
            this.tabPage1.Controls.Add(this.btnChooseFixedWidthColumns);
            this.tabPage1.Controls.Add(this.cbEncoding);
            this.tabPage1.Controls.Add(this.label4);
            this.tabPage1.Controls.Add(this.rbFixedWidth);
            this.tabPage1.Controls.Add(this.rbSeparator);
            this.tabPage1.Controls.Add(this.label6);
            resources.ApplyResources(this.tabPage1, "tabPage1");
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Controls.Add(this.cbSeparator);
            this.panel1.Controls.Add(this.tbSeparator);
            this.panel1.Controls.Add(this.label7);
            this.panel1.Name = "panel1";
            // 
            // cbSeparator
            // 
            resources.ApplyResources(this.cbSeparator, "cbSeparator");
            this.cbSeparator.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbSeparator.Items.AddRange(new object[] {
            resources.GetString("cbSeparator.Items"),
            resources.GetString("cbSeparator.Items1"),
            resources.GetString("cbSeparator.Items2")});
            this.cbSeparator.Name = "cbSeparator";
            this.cbSeparator.SelectedIndexChanged += new System.EventHandler(this.cbSeparator_SelectedIndexChanged);
            // 
            // tbSeparator
            // 
            resources.ApplyResources(this.tbSeparator, "tbSeparator");
            this.tbSeparator.Name = "tbSeparator";
            this.tbSeparator.TextChanged += new System.EventHandler(this.tbSeparator_TextChanged);
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            // 
            // cbTextMarker
            // 
            resources.ApplyResources(this.cbTextMarker, "cbTextMarker");
            this.cbTextMarker.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbTextMarker.Items.AddRange(new object[] {
            resources.GetString("cbTextMarker.Items"),
            resources.GetString("cbTextMarker.Items1"),
            resources.GetString("cbTextMarker.Items2")});
            this.cbTextMarker.Name = "cbTextMarker";
            this.cbTextMarker.SelectedIndexChanged += new System.EventHandler(this.cbTextMarker_SelectedIndexChanged);
            // 
            // ckbFirstLineIsColumnHeader
            // 
            resources.ApplyResources(this.ckbFirstLineIsColumnHeader, "ckbFirstLineIsColumnHeader");
            this.ckbFirstLineIsColumnHeader.Name = "ckbFirstLineIsColumnHeader";
            this.ckbFirstLineIsColumnHeader.CheckedChanged += new System.EventHandler(this.ckbFirstLineIsColumnHeader_CheckedChanged);
            // 
            // btnChooseFixedWidthColumns
            // 
            resources.ApplyResources(this.btnChooseFixedWidthColumns, "btnChooseFixedWidthColumns");
            this.btnChooseFixedWidthColumns.Name = "btnChooseFixedWidthColumns";
            this.btnChooseFixedWidthColumns.UseVisualStyleBackColor = true;
            this.btnChooseFixedWidthColumns.Click += new System.EventHandler(this.btnChooseFixedWidthColumns_Click);
            // 
            // cbEncoding
            // 
            resources.ApplyResources(this.cbEncoding, "cbEncoding");
            this.cbEncoding.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbEncoding.Name = "cbEncoding";
            this.cbEncoding.SelectedIndexChanged += new System.EventHandler(this.cbEncoding_SelectedIndexChanged);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // rbFixedWidth
            // 
            resources.ApplyResources(this.rbFixedWidth, "rbFixedWidth");
            this.rbFixedWidth.Name = "rbFixedWidth";
            this.rbFixedWidth.CheckedChanged += new System.EventHandler(this.Handle_rb_CheckedChanged);
            // 
            // rbSeparator
            // 
            resources.ApplyResources(this.rbSeparator, "rbSeparator");
            this.rbSeparator.Checked = true;
            this.rbSeparator.Name = "rbSeparator";
            this.rbSeparator.TabStop = true;
            this.rbSeparator.CheckedChanged += new System.EventHandler(this.Handle_rb_CheckedChanged);
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.cbColumn);
            this.tabPage2.Controls.Add(this.label3);
            this.tabPage2.Controls.Add(this.cbGroup);
            this.tabPage2.Controls.Add(this.cbDecimal);
            this.tabPage2.Controls.Add(this.lblGroup);
            this.tabPage2.Controls.Add(this.lblDecimal);
            this.tabPage2.Controls.Add(this.cbColType);
            this.tabPage2.Controls.Add(this.tbColName);
            this.tabPage2.Controls.Add(this.label1);
            this.tabPage2.Controls.Add(this.label2);
            resources.ApplyResources(this.tabPage2, "tabPage2");
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // cbColumn
            // 
            resources.ApplyResources(this.cbColumn, "cbColumn");
            this.cbColumn.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbColumn.Items.AddRange(new object[] {
            resources.GetString("cbColumn.Items"),
            resources.GetString("cbColumn.Items1"),
            resources.GetString("cbColumn.Items2")});
            this.cbColumn.Name = "cbColumn";
            this.cbColumn.SelectedIndexChanged += new System.EventHandler(this.cbColumn_SelectedIndexChanged);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // cbGroup
            // 
            this.cbGroup.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbGroup.Items.AddRange(new object[] {
            resources.GetString("cbGroup.Items"),
            resources.GetString("cbGroup.Items1"),
            resources.GetString("cbGroup.Items2"),
            resources.GetString("cbGroup.Items3")});
            resources.ApplyResources(this.cbGroup, "cbGroup");
            this.cbGroup.Name = "cbGroup";
            this.cbGroup.SelectedIndexChanged += new System.EventHandler(this.cbGroup_SelectedIndexChanged);
            // 
            // cbDecimal
            // 
            this.cbDecimal.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbDecimal.Items.AddRange(new object[] {
            resources.GetString("cbDecimal.Items"),
            resources.GetString("cbDecimal.Items1")});
            resources.ApplyResources(this.cbDecimal, "cbDecimal");
            this.cbDecimal.Name = "cbDecimal";
            this.cbDecimal.SelectedIndexChanged += new System.EventHandler(this.cbDecimal_SelectedIndexChanged);
            // 
            // lblGroup
            // 
            resources.ApplyResources(this.lblGroup, "lblGroup");
            this.lblGroup.Name = "lblGroup";
            // 
            // lblDecimal
            // 
            resources.ApplyResources(this.lblDecimal, "lblDecimal");
            this.lblDecimal.Name = "lblDecimal";
            // 
            // cbColType
            // 
            resources.ApplyResources(this.cbColType, "cbColType");
            this.cbColType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbColType.Items.AddRange(new object[] {
            resources.GetString("cbColType.Items"),
            resources.GetString("cbColType.Items1"),
            resources.GetString("cbColType.Items2")});
            this.cbColType.Name = "cbColType";
            this.cbColType.SelectedIndexChanged += new System.EventHandler(this.cbColType_SelectedIndexChanged);
            // 
            // tbColName
            // 
            resources.ApplyResources(this.tbColName, "tbColName");
            this.tbColName.Name = "tbColName";
            this.tbColName.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tbColName_KeyDown);
            this.tbColName.Leave += new System.EventHandler(this.tbColName_TextChanged);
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
            // TextImportSettings
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.tabControl1);
            this.Name = "TextImportSettings";
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            this.tabPage2.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.ComboBox cbColumn;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox cbGroup;
        private System.Windows.Forms.ComboBox cbDecimal;
        private System.Windows.Forms.Label lblGroup;
        private System.Windows.Forms.Label lblDecimal;
        private System.Windows.Forms.ComboBox cbColType;
        private System.Windows.Forms.TextBox tbColName;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox cbEncoding;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.RadioButton rbFixedWidth;
        private System.Windows.Forms.RadioButton rbSeparator;
        private System.Windows.Forms.Button btnChooseFixedWidthColumns;
        private System.Windows.Forms.ComboBox cbTextMarker;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.CheckBox ckbFirstLineIsColumnHeader;
        private System.Windows.Forms.ComboBox cbSeparator;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.TextBox tbSeparator;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.ToolTip toolTip1;
    }
}
