
namespace SymeLor.GeoMarketing.Gui.Presentations.CommonControls.OtherSettings
{
    internal partial class LayoutElementSettingsControl
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel pnlControlContainer;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox tbHeight;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox tbWidth;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox tbTop;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox tbLeft;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnSearchLink;
        private System.Windows.Forms.TextBox tbLink;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Label lblSelectedElement;
        private System.Windows.Forms.Panel pnlTextFormat;
        private System.Windows.Forms.ComboBox cmbTextFormat;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.CheckBox ckbLink;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel panel1;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LayoutElementSettingsControl));
            this.pnlControlContainer = new System.Windows.Forms.Panel();
            this.pnlTextFormat = new System.Windows.Forms.Panel();
            this.cmbTextFormat = new System.Windows.Forms.ComboBox();
            this.label10 = new System.Windows.Forms.Label();
            this.lblSelectedElement = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.ckbLink = new System.Windows.Forms.CheckBox();
            this.label7 = new System.Windows.Forms.Label();
            this.tbHeight = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.tbWidth = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.tbTop = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.tbLeft = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.btnSearchLink = new System.Windows.Forms.Button();
            this.tbLink = new System.Windows.Forms.TextBox();
            this.label9 = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.pnlControlContainer.SuspendLayout();
            this.pnlTextFormat.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlControlContainer
            // 
            resources.ApplyResources(this.pnlControlContainer, "pnlControlContainer");
            this.pnlControlContainer.Controls.Add(this.pnlTextFormat);
            this.pnlControlContainer.Controls.Add(this.lblSelectedElement);
            this.pnlControlContainer.Controls.Add(this.groupBox1);
            this.pnlControlContainer.Controls.Add(this.btnSearchLink);
            this.pnlControlContainer.Controls.Add(this.tbLink);
            this.pnlControlContainer.Controls.Add(this.label9);
            this.pnlControlContainer.Name = "pnlControlContainer";
            // 
            // pnlTextFormat
            // 
            resources.ApplyResources(this.pnlTextFormat, "pnlTextFormat");
            this.pnlTextFormat.Controls.Add(this.cmbTextFormat);
            this.pnlTextFormat.Controls.Add(this.label10);
            this.pnlTextFormat.Name = "pnlTextFormat";
            // 
            // cmbTextFormat
            // 
            resources.ApplyResources(this.cmbTextFormat, "cmbTextFormat");
            this.cmbTextFormat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbTextFormat.FormattingEnabled = true;
            this.cmbTextFormat.Name = "cmbTextFormat";
            // 
            // label10
            // 
            resources.ApplyResources(this.label10, "label10");
            this.label10.Name = "label10";
            // 
            // lblSelectedElement
            // 
            resources.ApplyResources(this.lblSelectedElement, "lblSelectedElement");
            this.lblSelectedElement.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblSelectedElement.Name = "lblSelectedElement";
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.ckbLink);
            this.groupBox1.Controls.Add(this.label7);
            this.groupBox1.Controls.Add(this.tbHeight);
            this.groupBox1.Controls.Add(this.label8);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.tbWidth);
            this.groupBox1.Controls.Add(this.label6);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.tbTop);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.tbLeft);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.panel2);
            this.groupBox1.Controls.Add(this.panel1);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // ckbLink
            // 
            resources.ApplyResources(this.ckbLink, "ckbLink");
            this.ckbLink.BackColor = System.Drawing.Color.White;
            this.ckbLink.BackgroundImage = IconResources.link_16;
            this.ckbLink.Checked = true;
            this.ckbLink.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ckbLink.ForeColor = System.Drawing.SystemColors.ControlText;
            this.ckbLink.Name = "ckbLink";
            this.toolTip1.SetToolTip(this.ckbLink, resources.GetString("ckbLink.ToolTip"));
            this.ckbLink.UseVisualStyleBackColor = false;
            this.ckbLink.CheckedChanged += new System.EventHandler(this.ckbLink_CheckedChanged);
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // tbHeight
            // 
            resources.ApplyResources(this.tbHeight, "tbHeight");
            this.tbHeight.Name = "tbHeight";
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // tbWidth
            // 
            resources.ApplyResources(this.tbWidth, "tbWidth");
            this.tbWidth.Name = "tbWidth";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // tbTop
            // 
            resources.ApplyResources(this.tbTop, "tbTop");
            this.tbTop.Name = "tbTop";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // tbLeft
            // 
            resources.ApplyResources(this.tbLeft, "tbLeft");
            this.tbLeft.Name = "tbLeft";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // panel2
            // 
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.ForeColor = System.Drawing.Color.White;
            this.panel2.Name = "panel2";
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Name = "panel1";
            // 
            // btnSearchLink
            // 
            resources.ApplyResources(this.btnSearchLink, "btnSearchLink");
            this.btnSearchLink.Name = "btnSearchLink";
            this.btnSearchLink.UseVisualStyleBackColor = true;
            // 
            // tbLink
            // 
            resources.ApplyResources(this.tbLink, "tbLink");
            this.tbLink.Name = "tbLink";
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.Name = "label9";
            // 
            // LayoutElementSettingsControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.pnlControlContainer);
            this.MinimumSize = new System.Drawing.Size(247, 273);
            this.Name = "LayoutElementSettingsControl";
            this.pnlControlContainer.ResumeLayout(false);
            this.pnlControlContainer.PerformLayout();
            this.pnlTextFormat.ResumeLayout(false);
            this.pnlTextFormat.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
