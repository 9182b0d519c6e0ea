namespace SymeLor.GeoMarketing.Gui.ColorCombinations
{
    partial class AdjustIndividualColorCombinationControl
    {
        private System.ComponentModel.IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AdjustIndividualColorCombinationControl));
            this.fillDistributionControl1 = new SymeLor.GeoMarketing.Gui.Properties.FillDistributionDefinerControl();
            this.SuspendLayout();
            // 
            // fillDistributionControl1
            // 
            this.fillDistributionControl1.Brushes = new SymeLor.GeoMarketing.Api.RgBrush[0];
            resources.ApplyResources(this.fillDistributionControl1, "fillDistributionControl1");
            this.fillDistributionControl1.Name = "fillDistributionControl1";
            this.fillDistributionControl1.PreviewMode = true;
            // 
            // AdjustIndividualColorCombinationControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.fillDistributionControl1);
            this.Name = "AdjustIndividualColorCombinationControl";
            this.ResumeLayout(false);
        }

        private SymeLor.GeoMarketing.Gui.Properties.FillDistributionDefinerControl fillDistributionControl1;
    }
}
