namespace SymeLor.GeoMarketing.Gui.Presentations.CommonControls
{
    partial class IndividualLegendControl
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(IndividualLegendControl));
            this.label1 = new System.Windows.Forms.Label();
            this.tbLegendText = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // tbLegendText
            // 
            resources.ApplyResources(this.tbLegendText, "tbLegendText");
            this.tbLegendText.Name = "tbLegendText";
            // 
            // IndividualLegendControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tbLegendText);
            this.Controls.Add(this.label1);
            this.Name = "IndividualLegendControl";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox tbLegendText;
    }
}
