/*
 * Closing page of the export wizard. ShowStep disables Cancel and relabels the next button as
 * close. When the wizard's TargetToOpen is set, it shows that value as a link, or for the literal
 * CLIPBOARD a clipboard message with an empty link. ConfigurateClickActions sets TargetToOpen to
 * the export file name after a successful export, and clicking the link hands its text to
 * Process.Start.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

/**@file   ExportFinished.cs
 * \ingroup Wizard
 * \brief   Implementation of %ExportFinished %Step of the Export Layout As Clickable Map %Wizard
 * 
 * Contains the class ExportFinished, the implementation of the 
 * %ExportFinished %Step of the Export Layout As Clickable Map %Wizard
 *
 * \version         1.3.0.0, 19.05.2004
 * \since           1.3.0.0, 19.05.2004
 */

namespace SymeLor.GeoMarketing.Gui.Wizard
{
    class ExportFinished : BaseExteriorStep
    {
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.LinkLabel linkLabel1;
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        public ExportFinished()
        {
            InitializeComponent();
            InitStrings();
        }

        /**  @brief   Lädt alle Oberflächentexte des Steps in den aktuell gewählten Sprach-Context 
         *   @return  void
         *  
         *   Wird in Konstruktor aufgerufen. 
         */
        private void InitStrings()
        {
            StepTitle = GuiManager.StringTable.Get("ExportFinishedStepTitle");
            StepDescription = GuiManager.StringTable.Get("ExportFinishedStepDescription");
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExportFinished));
            this.label1 = new System.Windows.Forms.Label();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.SuspendLayout();
            // 
            // Description
            // 
            resources.ApplyResources(this.Description, "Description");
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // linkLabel1
            // 
            resources.ApplyResources(this.linkLabel1, "linkLabel1");
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.TabStop = true;
            this.linkLabel1.UseMnemonic = false;
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // ExportFinished
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.linkLabel1);
            this.Controls.Add(this.label1);
            this.IsFinished = true;
            this.Logo = ((System.Drawing.Image)(resources.GetObject("$this.Logo")));
            this.Name = "ExportFinished";
            this.NextStep = FinishStep;
            this.SideBarLogo = ((System.Drawing.Image)(resources.GetObject("$this.SideBarLogo")));
            this.StepDescription = "Export erfolgreich abgeschlossen.";
            this.ShowStep += new SymeLor.GeoMarketing.Gui.Wizard.ShowStepEventHandler(this.ExportFinished_ShowStep);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.linkLabel1, 0);
            this.Controls.SetChildIndex(this.Description, 0);
            this.ResumeLayout(false);

        }
        #endregion
        
        private void ExportFinished_ShowStep(object sender, ShowStepEventArgs e)
        {
            try
            {
                this.Wizard.CancelEnabled = false;
                this.Wizard.NextButtonText = GuiManager.StringTable.Get("WizardClose");
                // With no TargetToOpen the label and the link keep the texts applied from
                // resources.
                if (((ExportWizard)this.Wizard).TargetToOpen != null)
                {
                    if (((ExportWizard)this.Wizard).TargetToOpen !="CLIPBOARD")
                    {
		                linkLabel1.Text = ((ExportWizard)this.Wizard).TargetToOpen;
		                // The link area spans the whole text, so the full path is clickable.
		                linkLabel1.LinkArea = new LinkArea(0, linkLabel1.Text.Length);
		                label1.Text = GuiManager.StringTable.Get("ExportWizardFile");
                    }
                    else
                    {
                    	linkLabel1.Text = "";
		                label1.Text = GuiManager.StringTable.Get("ExportWizardClipboard");
                    }
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }
        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                // Process.Start with a file path opens it in the program the system associates
                // with that file type; any exception it raises is swallowed.
                System.Diagnostics.Process.Start(linkLabel1.Text );
            }
            catch { } //ignore errors
	        
        }
    }
}
