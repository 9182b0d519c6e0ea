namespace SymeLor.GeoMarketing.Gui.Wizard
{
    partial class CircleWizard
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CircleWizard));
            this.SuspendLayout();
            // 
            // panelStep
            // 
            this.panelStep.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.panelStep, "panelStep");
            // 
            // CircleWizard
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.FirstStepName = "CirclesStart";
            this.Logo = global::SymeLor.GeoMarketing.Gui.IconResources.circles_64;
            this.Name = "CircleWizard";
            this.ShowInTaskbar = false;
            this.SideBarImage = global::SymeLor.GeoMarketing.Gui.WizardResources.wizard;
            this.SideBarLogo = global::SymeLor.GeoMarketing.Gui.IconResources.circles_64;
            this.LoadSteps += new System.EventHandler(this.ZonesWizard_LoadSteps);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
