namespace SymeLor.GeoMarketing.Gui.Presentations.CommonControls
{
    partial class InfoControl_DifferentLabelFormat
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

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

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InfoControl_DifferentLabelFormat));
            this.label1 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.ckbChangeFormat = new System.Windows.Forms.CheckBox();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Controls.Add(this.ckbChangeFormat);
            this.panel1.Name = "panel1";
            // 
            // ckbChangeFormat
            // 
            resources.ApplyResources(this.ckbChangeFormat, "ckbChangeFormat");
            this.ckbChangeFormat.BackColor = System.Drawing.SystemColors.InactiveCaption;
            this.ckbChangeFormat.Name = "ckbChangeFormat";
            this.ckbChangeFormat.UseVisualStyleBackColor = false;
            // 
            // InfoControl_DifferentLabelFormat
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Info;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.label1);
            this.Name = "InfoControl_DifferentLabelFormat";
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.CheckBox ckbChangeFormat;
    }
}
