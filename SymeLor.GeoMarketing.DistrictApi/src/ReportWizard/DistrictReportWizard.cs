/*
 * Builds the district report wizard as a linear chain of five steps that all share the single
 * ReportManager passed in. Steps are registered in Steps under string names, and each step's
 * PreviousStep and NextStep refer to those names, so a name must match exactly in both places. The
 * order is ChooseReportLayer, ChooseReportContent, ChooseLocationLayer, ChooseReportLayout and
 * SaveReport, and the last one is marked finished. The steps are created only when LoadSteps
 * fires.
 */
using System;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Gui.Wizard;
using SymeLor.GeoMarketing.Gui;

namespace SymeLor.GeoMarketing.DistrictApi.ReportWizard
{
    internal class DistrictReportWizard : BaseWizard
    {
        #region Windows Form Designer generated code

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

        #region Vom Komponenten-Designer generierter Code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DistrictReportWizard));
            this.SuspendLayout();
            // 
            // panelStep
            // 
            panelStep.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.panelStep, "panelStep");
            // 
            // DistrictReportWizard
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Logo = ((System.Drawing.Image)(resources.GetObject("$this.Logo")));
            this.Name = "DistrictReportWizard";
            this.ShowInTaskbar = false;
            this.SideBarImage = ((System.Drawing.Image)(resources.GetObject("$this.SideBarImage")));
            this.SideBarLogo = ((System.Drawing.Image)(resources.GetObject("$this.SideBarLogo")));
            this.LoadSteps += new System.EventHandler(this.DistrictReportWizard_LoadSteps);
            this.ResumeLayout(false);

        }

        #endregion

        #endregion

        /// <summary>
        /// Handed to every step, which all read and write the same instance, so choices made in
        /// earlier steps reach later ones.
        /// </summary>
        private ReportManager _ReportManager;

        public DistrictReportWizard( ReportManager rm )
        {
            InitializeComponent();

            _ReportManager = rm;

            _HelpTopic = "DistrictReport.htm";
        }

        /// <summary>
        /// Adding or renaming a step means updating its Steps key and the PreviousStep or NextStep
        /// strings of its neighbours together; a mismatch breaks navigation between steps.
        /// </summary>
        private void DistrictReportWizard_LoadSteps(object sender, EventArgs e)
        {
            try
            {
                ChooseReportLayer chooseReportLayer = new ChooseReportLayer();
                chooseReportLayer.ReportManager = _ReportManager;
                Steps.Add("ChooseReportLayer", chooseReportLayer);
                FirstStepName = "ChooseReportLayer";

                // The first step gets no PreviousStep, since FirstStepName makes it the entry
                // point.
                chooseReportLayer.NextStep = "ChooseReportContent";

                ChooseReportContent chooseReportContent = new ChooseReportContent();
                chooseReportContent.ReportManager = _ReportManager;
                chooseReportContent.PreviousStep = "ChooseReportLayer";
                chooseReportContent.NextStep = "ChooseLocationLayer";
                Steps.Add("ChooseReportContent", chooseReportContent);

                ChooseLocationLayer matchLocation = new ChooseLocationLayer();
                matchLocation.ReportManager = _ReportManager;
                matchLocation.PreviousStep = "ChooseReportContent";
                matchLocation.NextStep = "ChooseReportLayout";
                Steps.Add("ChooseLocationLayer", matchLocation);

                ChooseReportLayout chooseLayout = new ChooseReportLayout();
                chooseLayout.ReportManager = _ReportManager;
                chooseLayout.PreviousStep = "ChooseLocationLayer";
                chooseLayout.NextStep = "SaveReport";
                Steps.Add("ChooseReportLayout", chooseLayout);

                SaveReport saveExcel = new SaveReport();
                saveExcel.ReportManager = _ReportManager;
                saveExcel.PreviousStep = "ChooseReportLayout";
                // Marks the end of the chain instead of a NextStep name.
                saveExcel.IsFinished = true;
                Steps.Add("SaveReport", saveExcel);
            }
            catch (Exception ex)
            {
                // If a step constructor throws, the steps added before it stay registered, and
                // later links may name steps that were never added.
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

    }
}
