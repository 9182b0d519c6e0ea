using System;
using System.ComponentModel;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Gui.Wizard;

namespace SymeLor.GeoMarketing.DistrictApi.ReportWizard
{
    /// <summary>
    /// Last step of the district report wizard: writes the report into the chosen folder when it
    /// is shown, with the progress of the report manager; Cancel stops the owner reports.
    /// </summary>
    internal class SaveReport : BaseExteriorStep
    {
        private ReportManager _ReportManager;
        private ProgressBar pbProgress = new ProgressBar();
        private Label lblProgress = new Label();

        public ReportManager ReportManager
        {
            get { return _ReportManager; }
            set { _ReportManager = value; }
        }

        public SaveReport()
        {
            StepTitle = DistrictManager.StringTable.Get("SaveReportStepTitle");
            StepDescription = DistrictManager.StringTable.Get("SaveReportStepDescription");
            lblProgress.SetBounds(180, 100, 300, 20);
            pbProgress.SetBounds(180, 125, 300, 20);
            Controls.AddRange(new Control[] { lblProgress, pbProgress });
            ShowStep += new ShowStepEventHandler(SaveReport_ShowStep);
        }

        private void SaveReport_ShowStep(object sender, ShowStepEventArgs e)
        {
            if (e.Direction != BaseWizard.StepDirection.NextStep)
                return;
            Wizard.EnableProgress();
            ReportManager.ProgressEventHandler progress = new ReportManager.ProgressEventHandler(ReportManager_ProgressStep);
            _ReportManager.ProgressStep += progress;
            try
            {
                _ReportManager.ProgressCancelled = false;
                _ReportManager.Execute(_ReportManager.SavePath, (DistrictReportWizard)Wizard);
                lblProgress.Text = DistrictManager.StringTable.Get(_ReportManager.ProgressCancelled ? "SaveReportCancelled" : "SaveReportFinished");
                // the manager tells the start of each owner, the last one not its end
                if (!_ReportManager.ProgressCancelled)
                    pbProgress.Value = pbProgress.Maximum;
            }
            catch (Exception ex)
            {
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
            finally
            {
                _ReportManager.ProgressStep -= progress;
                Wizard.DisableProgress();
            }
        }

        private void ReportManager_ProgressStep(int Value, int Max, string Desc)
        {
            pbProgress.Maximum = Math.Max(1, Max);
            pbProgress.Value = Math.Min(pbProgress.Maximum, Math.Max(0, Value));
            lblProgress.Text = Desc;
            // Lets the Cancel button of the wizard be pressed while the report is written.
            Application.DoEvents();
        }
    }
}
