namespace SymeLor.GeoMarketing.Gui.Wizard
{
    partial class HuffFinished
    {
        private System.Windows.Forms.TextBox tbSummary;
        private System.Windows.Forms.Label lSummary;

        #region Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SymeLor.GeoMarketing.Gui.Wizard.HuffFinished));
            this.tbSummary = new System.Windows.Forms.TextBox();
            this.lSummary = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // Description
            // 
            resources.ApplyResources(this.Description, "Description");
            // 
            // tbSummary
            // 
            resources.ApplyResources(this.tbSummary, "tbSummary");
            this.tbSummary.Name = "tbSummary";
            // 
            // lSummary
            // 
            resources.ApplyResources(this.lSummary, "lSummary");
            this.lSummary.Name = "lSummary";
            // 
            // HuffFinished
            // 
            this.Controls.Add(this.tbSummary);
            this.Controls.Add(this.lSummary);
            this.Name = "HuffFinished";
            this.StepDescription = "Berechnung erfolgreich!";
            this.ShowStep += new SymeLor.GeoMarketing.Gui.Wizard.ShowStepEventHandler(this.HuffFinished_ShowStep);
            this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.HuffFinished_ValidateStep);
            this.Controls.SetChildIndex(this.lSummary, 0);
            this.Controls.SetChildIndex(this.tbSummary, 0);
            this.Controls.SetChildIndex(this.Description, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
