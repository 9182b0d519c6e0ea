using System;
using System.ComponentModel;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api.Import;
using SymeLor.GeoMarketing.Gui.DynamicWizard;

namespace SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard
{
    /// <summary>
    /// Step shown when the data goes into an existing layer: chooses whether the target columns
    /// are updated also for objects that already hold a geocode match.
    /// </summary>
    internal class UpdateGeocode : BaseStep
    {
        DynamicImportHandler _DataHandler = null;
        private CheckBox ckbUpdateGeocodeMatch;

        public UpdateGeocode()
        {
            ckbUpdateGeocodeMatch = new CheckBox();
            ckbUpdateGeocodeMatch.AutoSize = true;
            ckbUpdateGeocodeMatch.Location = new System.Drawing.Point(12, 12);
            ckbUpdateGeocodeMatch.Name = "ckbUpdateGeocodeMatch";
            ckbUpdateGeocodeMatch.Text = GuiManager.StringTable.Get("DynamicImportWizard_UpdateGeocode_UpdateGeocodeMatch");
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(ckbUpdateGeocodeMatch);
            this.Name = "UpdateGeocode";
            this.StepTitle = GuiManager.StringTable.Get("DynamicImportWizard_UpdateGeocode_Title");
            this.StepDescription = GuiManager.StringTable.Get("DynamicImportWizard_UpdateGeocode_Description");
            this.ShowStep += new ShowStepEventHandler(this.UpdateGeocode_ShowStep);
            this.ValidateStep += new CancelEventHandler(this.UpdateGeocode_ValidateStep);
        }

        /// <summary>
        /// delivers the data handler to this object
        /// </summary>
        public void Initialize(DynamicImportHandler dataHandler)
        {
            _DataHandler = dataHandler;
        }

        private void UpdateGeocode_ShowStep(object sender, ShowStepEventArgs e)
        {
            // The box shows on when a target column updates geocode matches (the import step
            // marks the first one).
            ckbUpdateGeocodeMatch.Checked = AnyUpdatesGeocodeMatch(_DataHandler.GetTargetColumns());

            this.PreviousStep = ((DynamicImportWizard)e.Wizard).GetPreviousStep(this);
            this.NextStep = ((DynamicImportWizard)e.Wizard).GetNextStep(this);
        }

        private static bool AnyUpdatesGeocodeMatch(TargetColumnConfiguration[] configs)
        {
            foreach (TargetColumnConfiguration config in configs)
                if (config.UpdateGeocodeMatch)
                    return true;
            return false;
        }

        private void UpdateGeocode_ValidateStep(object sender, CancelEventArgs e)
        {
            TargetColumnConfiguration[] configs = _DataHandler.GetTargetColumns();
            // a box left as shown keeps the marked columns
            if (ckbUpdateGeocodeMatch.Checked == AnyUpdatesGeocodeMatch(configs))
                return;
            bool changed = false;
            for (int i = 0; i < configs.Length; i++)
            {
                if (configs[i].UpdateGeocodeMatch != ckbUpdateGeocodeMatch.Checked)
                {
                    configs[i].UpdateGeocodeMatch = ckbUpdateGeocodeMatch.Checked;
                    changed = true;
                }
            }
            if (changed)
            {
                _DataHandler.ResetTarget();
                _DataHandler.SetTargetColumns(configs);
                _DataHandler.StartTarget();
            }
        }
    }
}
