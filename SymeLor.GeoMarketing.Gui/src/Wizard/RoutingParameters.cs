/*
 * Drives a wizard step where the user picks how distances are computed (airline distance, shortest
 * distance or lowest drive time), the routing providers to use, a speed profile and a maximum
 * value. On first display, ShowStep fills the lists from the router API and selects the first
 * mode, and the selection-change handlers then enable or disable controls and relabel the maximum
 * field to match. The public properties read the current control state back for later steps, and
 * ValidateStep blocks moving on until the choices are consistent.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api.Routing;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
    internal partial class RoutingParameters : BaseInteriorStep
    {
        /// <summary>
        /// Filled on the first read of RoutingProviders and returned unchanged on every later read,
        /// so checkbox changes made after that first read are not reflected.
        /// </summary>
        IRoutingProvider[] _SelectedRoutingProviders = null;

        #region Construction
        public RoutingParameters()
        {
            this.InitializeComponent();
            // Runs after InitializeComponent so the title and description from the string table
            // replace the fixed texts the designer assigns.
            this.InitStrings();
        }

        private void InitStrings()
        {
            this.StepTitle = GuiManager.StringTable.Get("DistanceTableRoutingParametersStepTitle");
            this.StepDescription = GuiManager.StringTable.Get("DistanceTableRoutingParametersStepDescription");
        }
        #endregion

        #region Properties
        public SymeLor.GeoMarketing.Shared.SpeedProfile SpeedProfile
        {
            get
            {
                // A string item yields a default-constructed profile; any other item is expected
                // to be a SpeedProfile added in ShowStep.
                if (cbSpeedProfile.SelectedItem is string)
                    return new SymeLor.GeoMarketing.Shared.SpeedProfile();
                else
                    return (SymeLor.GeoMarketing.Shared.SpeedProfile)cbSpeedProfile.SelectedItem;
            }
        }

        /// <summary>
        /// Indexes 0, 1 and 2 match the order in which ShowStep adds the three mode entries; before
        /// that the index is -1 and all three properties are false.
        /// </summary>
        public bool UseAirlineDistance
        {
            get { return (cbOptimizedDistance.SelectedIndex == 0); }
        }

        public bool UseShortestDistance
        {
            get { return (cbOptimizedDistance.SelectedIndex == 1); }
        }

        public bool UseShortestDriveTime
        {
            get { return (cbOptimizedDistance.SelectedIndex == 2); }
        }

        public IRoutingProvider[] RoutingProviders
        {
            get 
            {
                if (_SelectedRoutingProviders == null)
                {
                    // Copies the checked items in list order, which is the natural name order set
                    // up in ShowStep; with nothing checked the result is an empty array.
                    _SelectedRoutingProviders = new IRoutingProvider[clbRoutingProvider.CheckedItems.Count];
                    
                    for (int i = 0; i < _SelectedRoutingProviders.Length; i++)
                        _SelectedRoutingProviders[i] = (IRoutingProvider)clbRoutingProvider.CheckedItems[i];
                }
                return _SelectedRoutingProviders;
            }
        }

        /// <summary>
        /// Interpreted in the display distance unit for the two distance modes and in minutes for
        /// the drive-time mode, as the unit label set in cbOptimizedDistance_SelectedIndexChanged
        /// shows.
        /// </summary>
        public decimal MaxDistance
        {
            get { return numericUpDown1.Value; }
        }
        #endregion

        #region Event Handler
        private void RoutingParameters_ShowStep(object sender, ShowStepEventArgs e)
        {
            // A filled mode list means the step was already set up, so returning to it keeps the
            // user's earlier choices.
            if (this.cbOptimizedDistance.Items.Count > 0)    // Nur einmal initialisieren.
                return;

            IRoutingProvider[] providers = GuiComponentAccessor.Instance.RegioApplication.RouterApi.GetProviders();
            string[] sort = new string[providers.Length];
            for (int i = 0; i < providers.Length; i++)
                sort[i] = providers[i].Name;

            SymeLor.GeoMarketing.Shared.NaturalStringComparer namComparer = new GeoMarketing.Shared.NaturalStringComparer();
            // Sorts the provider array using the name array as keys, so providers appear by
            // natural order of their names (for example "Net 2" before "Net 10").
            Array.Sort(sort, providers, namComparer);
            clbRoutingProvider.Items.Clear();
            // Every provider starts checked.
            for (int i = 0; i < providers.Length; i++)
                clbRoutingProvider.Items.Add(providers[i], true);

            this.cbOptimizedDistance.Items.Clear();
            this.cbOptimizedDistance.Items.Add(GuiManager.StringTable.Get("DistanceTableRoutingParametersAirlineDistance"));
            this.cbOptimizedDistance.Items.Add(GuiManager.StringTable.Get("DistanceTableRoutingParametersShortestDistance"));
            this.cbOptimizedDistance.Items.Add(GuiManager.StringTable.Get("DistanceTableRoutingParametersLowestDriveTime"));
            // Setting the index raises cbOptimizedDistance_SelectedIndexChanged, which configures
            // the controls for airline distance.
            this.cbOptimizedDistance.SelectedIndex = 0;

            SymeLor.GeoMarketing.Shared.SpeedProfile[] profiles = GuiComponentAccessor.Instance.RegioApplication.RouterApi.GetSpeedProfiles();
            cbSpeedProfile.Items.Clear();
            foreach (SymeLor.GeoMarketing.Shared.SpeedProfile profile in profiles)
                cbSpeedProfile.Items.Add(profile);
            if (cbSpeedProfile.Items.Count > 0)
                cbSpeedProfile.SelectedIndex = 0;

            // Brings the "all" checkbox in line with the check state of the list: checked when
            // every provider is checked, unchecked when there are no providers.
            this.clbRoutingProvider_SelectedIndexChanged(this, null);
        }
        #endregion

        private void cbOptimizedDistance_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Airline distance needs no routing, so the speed profile and provider panel are
                // disabled; the maximum is shown in the configured distance unit.
                if (this.UseAirlineDistance)
                {
                    cbSpeedProfile.Enabled = false;
                    lSpeedProfile.Enabled = false;
                    panel1.Enabled = false;
                    label2.Text = GuiManager.StringTable.Get("DistanceTableRoutingParametersMaximumDistance");

                    this.label3.Text = GuiTools.GetDistanceUnitString(GuiComponentAccessor.Instance.RegioApplication.Settings.DistanceDisplayUnits);
                    this.label4.Text = GuiManager.StringTable.Get("DistanceTableRoutingParametersAirlineInfo");
                }
                else if (this.UseShortestDistance)
                {
                    cbSpeedProfile.Enabled = true;
                    lSpeedProfile.Enabled = true;
                    panel1.Enabled = true;

                    label2.Text = GuiManager.StringTable.Get("DistanceTableRoutingParametersMaximumDriveDistance");
                    this.label3.Text = GuiTools.GetDistanceUnitString(GuiComponentAccessor.Instance.RegioApplication.Settings.DistanceDisplayUnits);
                    this.label4.Text = GuiManager.StringTable.Get("DistanceTableRoutingParametersShortestDistanceInfo");
                }
                else if (this.UseShortestDriveTime)
                {
                    cbSpeedProfile.Enabled = true;
                    lSpeedProfile.Enabled = true;
                    panel1.Enabled = true;

                    label2.Text = GuiManager.StringTable.Get("DistanceTableRoutingParametersMaximumDriveTime");
                    // Only this mode measures the maximum in minutes.
                    this.label3.Text = GuiManager.StringTable.Get("DistanceTableRoutingParametersMinutes");
                    this.label4.Text = GuiManager.StringTable.Get("DistanceTableRoutingParametersShortestTimeInfo");
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void clbRoutingProvider_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Zero checked gives Unchecked, all checked gives Checked and anything in between
                // gives Indeterminate.
                if (this.clbRoutingProvider.CheckedItems.Count == 0)
                    this.cbAll.CheckState = CheckState.Unchecked;
                else if (this.clbRoutingProvider.CheckedItems.Count == this.clbRoutingProvider.Items.Count)
                    this.cbAll.CheckState = CheckState.Checked;
                else
                    this.cbAll.CheckState = CheckState.Indeterminate;
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void RoutingParameters_ValidateStep(object sender, CancelEventArgs e)
        {
            try
            {
                // Checks run in order and the first failure shows a hint, focuses the relevant
                // control and cancels the step; providers and a speed profile are only required
                // when routing is used.
                if (this.clbRoutingProvider.CheckedItems.Count == 0 && !this.UseAirlineDistance)
                {
                    GuiMessages.ShowHint(GuiManager.StringTable.Get("DistanceTableRoutingParametersNoRoutingProviders"));
                    this.clbRoutingProvider.Focus();
                    e.Cancel = true;
                    return;
                }

                if (!this.UseAirlineDistance && cbSpeedProfile.SelectedIndex < 0)
                {
                    GuiMessages.ShowHint(GuiManager.StringTable.Get("DistanceTableRoutingParametersSpeedProfileNegative"));
                    this.cbOptimizedDistance.Focus();
                    e.Cancel = true;
                    return;
                }

                // Applies to every mode, so a maximum of zero never passes, whatever the control's
                // own minimum.
                if (numericUpDown1.Value <= 0)
                {
                    GuiMessages.ShowHint(GuiManager.StringTable.Get("DistanceTableRoutingParametersMaximumZero"));
                    this.numericUpDown1.Focus();
                    e.Cancel = true;
                    return;
                }

                // Last check, so no return is needed after cancelling.
                if (this.cbOptimizedDistance.SelectedIndex < 0)
                {
                    GuiMessages.ShowHint(GuiManager.StringTable.Get("DistanceTableRoutingParametersNoOptimizingType"));
                    this.cbOptimizedDistance.Focus();
                    e.Cancel = true;
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        #region All provider selection
        private void cbAll_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                // Indeterminate is skipped so that when clbRoutingProvider_SelectedIndexChanged
                // sets a partial state, the user's individual choices are not overwritten; Checked
                // and Unchecked apply that state to every item.
                if (this.cbAll.CheckState == CheckState.Checked ||
                    this.cbAll.CheckState == CheckState.Unchecked)
                {
                    this.clbRoutingProvider.SuspendLayout();
                    for (int i = 0; i < this.clbRoutingProvider.Items.Count; i++)
                    {
                        this.clbRoutingProvider.SetItemChecked(i, this.cbAll.CheckState == CheckState.Checked);
                    }
                    this.clbRoutingProvider.ResumeLayout();
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }
        #endregion

    }
}
