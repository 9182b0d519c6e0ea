using System.ComponentModel;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.DistrictApi.DistrictWizard
{
    partial class DistrictWizard
    {
        /// <summary>
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Komponenten-Designer generierter Code

        /// <summary> 
        /// Erforderliche Methode für die Designerunterstützung. 
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DistrictWizard));
            this.SuspendLayout();
            // 
            // panelStep
            // 
            this.panelStep.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.panelStep, "panelStep");
            // 
            // DistrictWizard
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.FirstStepName = "ChooseBaseLayer";
            this.Logo = ((System.Drawing.Image)(resources.GetObject("$this.Logo")));
            this.Name = "DistrictWizard";
            this.ShowInTaskbar = false;
            this.SideBarImage = ((System.Drawing.Image)(resources.GetObject("$this.SideBarImage")));
            this.SideBarLogo = ((System.Drawing.Image)(resources.GetObject("$this.SideBarLogo")));
            this.LoadSteps += new System.EventHandler(this.DistrictWizard_LoadSteps);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
