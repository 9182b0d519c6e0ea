/*
 * Lets the user pick one of three ways to make territories and stores that pick in the
 * DistrictHandler. Each time the step is shown, the radio buttons are set from the handler's
 * current DistrictWizardAction, and the two point-based ways are disabled when GetPointLayers
 * returns none. When the step is validated, the checked button is written back to the handler and
 * the matching Choose method of the hosting DistrictWizard is called. Any error while leaving
 * cancels the move and is reported.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Gui.Wizard;

namespace SymeLor.GeoMarketing.DistrictApi.DistrictWizard
{
    /// <summary>
    /// Step of the district wizard: how the territories are made (a number of new territories,
    /// one around each location, or from the customers of the locations); the choice leads the
    /// wizard on to the options step of that way.
    /// </summary>
    internal class ChooseAction : BaseInteriorStep
    {
        /// <summary>
        /// Read when the step is shown and written when it is validated, so a later visit starts
        /// from the last choice.
        /// </summary>
        private DistrictHandler _DistrictHandler;
        private RadioButton rbGenerateNew = new RadioButton();
        private RadioButton rbGenerateLocations = new RadioButton();
        private RadioButton rbGenerateCustomers = new RadioButton();

        public ChooseAction(DistrictHandler districtHandler)
        {
            _DistrictHandler = districtHandler;
            StepTitle = DistrictManager.StringTable.Get("ChooseActionStepTitle");
            StepDescription = DistrictManager.StringTable.Get("ChooseActionStepDescription");
            rbGenerateNew.Text = DistrictManager.StringTable.Get("DistrictWizardActionGenerateNew");
            rbGenerateLocations.Text = DistrictManager.StringTable.Get("DistrictWizardActionGenerateLocation");
            rbGenerateCustomers.Text = DistrictManager.StringTable.Get("DistrictWizardActionGenerateCustomer");
            // The three buttons share x 20 and are stacked 30 pixels apart.
            rbGenerateNew.SetBounds(20, 60, 400, 20);
            rbGenerateLocations.SetBounds(20, 90, 400, 20);
            rbGenerateCustomers.SetBounds(20, 120, 400, 20);
            Controls.AddRange(new Control[] { rbGenerateNew, rbGenerateLocations, rbGenerateCustomers });
            // Attached once here and run on every showing and leaving of the step, not only the
            // first.
            ShowStep += new ShowStepEventHandler(ChooseAction_ShowStep);
            ValidateStep += new CancelEventHandler(ChooseAction_ValidateStep);
        }

        /// <summary>
        /// The ways that need a point layer are offered only when the map holds one.
        /// </summary>
        private void ChooseAction_ShowStep(object sender, ShowStepEventArgs e)
        {
            try
            {
                bool hasPoints = _DistrictHandler.GetPointLayers().Count > 0;
                rbGenerateLocations.Enabled = hasPoints;
                rbGenerateCustomers.Enabled = hasPoints;
                // With no point layer, GenerateNew is forced on even if another action is stored,
                // so the checked button is always an enabled one. Example: no point layers and
                // GenerateLocation stored gives GenerateNew checked and the other two unchecked.
                rbGenerateNew.Checked = _DistrictHandler.DistrictWizardAction == DistrictWizardAction.GenerateNew || !hasPoints;
                rbGenerateLocations.Checked = hasPoints && _DistrictHandler.DistrictWizardAction == DistrictWizardAction.GenerateLocation;
                rbGenerateCustomers.Checked = hasPoints && _DistrictHandler.DistrictWizardAction == DistrictWizardAction.GenerateCustomer;
            }
            catch (Exception ex)
            {
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        private void ChooseAction_ValidateStep(object sender, CancelEventArgs e)
        {
            try
            {
                // The cast throws if the host is not a DistrictWizard; the catch below then keeps
                // the wizard on this step.
                DistrictWizard wizard = (DistrictWizard)Wizard;
                if (rbGenerateLocations.Checked)
                {
                    _DistrictHandler.DistrictWizardAction = DistrictWizardAction.GenerateLocation;
                    wizard.ChooseGenerateLocations();
                }
                else if (rbGenerateCustomers.Checked)
                {
                    _DistrictHandler.DistrictWizardAction = DistrictWizardAction.GenerateCustomer;
                    wizard.ChooseGenerateCustomers();
                }
                else
                {
                    // The else also covers the case where no button is checked, so the handler
                    // always ends up with one of the three actions.
                    _DistrictHandler.DistrictWizardAction = DistrictWizardAction.GenerateNew;
                    wizard.ChooseGenerateNew();
                }
            }
            catch (Exception ex)
            {
                // Cancel keeps the wizard on this step after the error is reported.
                e.Cancel = true;
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }
    }
}
