    /*
     * Wizard step where the user picks distance or drive-time routing for the Huff calculation, a
     * speed profile and a routing limit, and writes them into a shared HuffHandler. ShowStep fills
     * the controls from the handler once, on the first display. ValidateStep and OnBack copy the
     * controls back through SetSettings. A null SpeedProfile on the handler stands for distance
     * mode, and ShowStep reads it the same way to decide which radio button starts checked.
     * HuffHandler must be assigned before the step is shown, since every handler dereferences it.
     */
    using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Api;
using GeoLengthUnit = SymeLor.GeoMarketing.Api.GeoLengthUnit;

namespace SymeLor.GeoMarketing.Gui.Wizard {
    /// <summary>
    /// This step asks the user to select whether Huff Calculation should be based
    /// on driving time or distance.
    /// </summary>
    internal class ChooseRoutingModus : BaseInteriorStep {

        #region Fields

        /// <summary>
        /// Routing settings object that this step reads and writes; it is set from outside through
        /// the HuffHandler property.
        /// </summary>
        private HuffHandler _HuffHandler = null;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.GroupBox gbRoutingModus;
        private System.Windows.Forms.RadioButton rbDistance;
        private System.Windows.Forms.RadioButton rbDriveTime;
        private System.Windows.Forms.ComboBox cbSpeedProfile;
        private System.Windows.Forms.Label lspeedProfile;
        private System.Windows.Forms.Label lMaximumDistance;
        private System.Windows.Forms.Label lDistanceUnits;
        private System.Windows.Forms.NumericUpDown nudRoutingLimit;
        private System.Windows.Forms.ToolTip toolTip1;

        #endregion

        #region Constructor & Init

        /// <summary>
        /// Constructor
        /// </summary>
        public ChooseRoutingModus()
            : base() {
            // InitStrings must run after InitializeComponent; otherwise the hard-coded StepTitle
            // and StepDescription in the designer code would replace the localized strings.
            InitializeComponent();

            // Strings
            InitStrings();
        }

        /// <summary>
        /// Sets the displayed GUI strings to the currently used language.
        /// </summary>
        private void InitStrings() {
            // Step column and description
            this.StepTitle = GuiManager.StringTable.Get("Huff_ChooseRoutingModus_StepTitle");
            this.StepDescription = GuiManager.StringTable.Get("Huff_ChooseRoutingModus_StepDescription");
        }

        #endregion

        #region Properties

        public HuffHandler HuffHandler {
            get {
                return _HuffHandler;
            }
            set {
                _HuffHandler = value;
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Saves the current choices before going back, so they reappear when the user returns. Any
        /// exception is swallowed so that it never blocks navigating back.
        /// </summary>
        protected override void OnBack() {
            try {
                // set Settings.HuffHandler
                this.SetSettings();
            } catch {
                // ignore
            }
            base.OnBack();
        }

        /// <summary>
        /// Copies the control state into the handler. A zero limit leaves the handler's previous
        /// RoutingLimit untouched, and ValidateStep then checks it. In distance mode, or when no
        /// profile is selected, SpeedProfile is set to null, which is what marks distance mode.
        /// </summary>
        private void SetSettings() {
            // RoutingLimit
            if (this.nudRoutingLimit.Value > 0) {
                _HuffHandler.RoutingLimit = (float)nudRoutingLimit.Value;
            }

            // SpeedProfile
            if (rbDriveTime.Checked && this.cbSpeedProfile.SelectedItem != null) {
                _HuffHandler.SpeedProfile = (SpeedProfile)this.cbSpeedProfile.SelectedItem;
            } else {
                _HuffHandler.SpeedProfile = null;
            }
        }

        /// <summary>
        /// Validates the step input
        /// </summary>
        private void ChooseRoutingModus_ValidateStep(object sender, System.ComponentModel.CancelEventArgs e) {
            // Saves first, then checks in order: drive time needs a profile, a RoutingProject must
            // exist, and the limit must be positive. The first failing check shows a hint and sets
            // Cancel so the wizard stays on this step; an unexpected exception also cancels.
            try {

                SetSettings();

                // verify SpeedProfile
                if (rbDriveTime.Checked && _HuffHandler.SpeedProfile == null) {
                    GuiMessages.ShowHint(GuiManager.StringTable.Get("SpeedProfileNotProperlySet"));
                    e.Cancel = true;
                    return;
                }

                // verify background project
                if (_HuffHandler.RoutingProject == null) {
                    GuiMessages.ShowHint(GuiManager.StringTable.Get("BackgroundProjectNotProperlySet"));
                    e.Cancel = true;
                    return;
                }

                // verify RoutingLimit
                if (_HuffHandler.RoutingLimit <= 0) {
                    GuiMessages.ShowHint(GuiManager.StringTable.Get("RoutingLimitNotProperlySet"));
                    e.Cancel = true;
                    return;
                }
            } catch (Exception ex) {
                e.Cancel = true;
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void ChooseRoutingModus_ShowStep(object sender, ShowStepEventArgs e) {
            // The block below runs only while the profile list is empty, that is, on the first
            // display. Later displays keep whatever the user changed in the controls.
            try {

                // initialize profiles
                if (this.cbSpeedProfile.Items.Count == 0) {

                    // SpeedProfiles
                    this.cbSpeedProfile.Items.Clear();
                    this.cbSpeedProfile.SelectedIndex = -1; // ensure programmatic selection works (SelectedIndexChanged is never invoked winforms bug)
                    foreach (SpeedProfile speedProfile in this.HuffHandler.SpeedProfiles) {
                        this.cbSpeedProfile.Items.Add(speedProfile);
                    }
                    // select first profile
                    if (this.cbSpeedProfile.Items.Count > 0) {
                        this.cbSpeedProfile.SelectedIndex = 0;

                        // select formerly selected profile
                        if (this.HuffHandler.SpeedProfile != null) {
                            for (int i = 0; i < this.cbSpeedProfile.Items.Count; i++) {
                                if (this.HuffHandler.SpeedProfile.Name.Equals(((SpeedProfile)this.cbSpeedProfile.Items[i]).Name)) {
                                    this.cbSpeedProfile.SelectedIndex = i;
                                    break;
                                }
                            }
                        }
                    } else {
                        // With no profiles available, drive-time mode cannot be chosen.
                        rbDriveTime.Enabled = false;
                    }

                    // rbDriveTime enabled / checked
                    if (this.HuffHandler.SpeedProfile != null) {
                        // Drive-time mode shows the limit in minutes, and distance mode shows it
                        // in the application's display unit.
                        cbSpeedProfile.Enabled = true;
                        this.rbDriveTime.Checked = true;
                        lDistanceUnits.Text = GuiManager.StringTable.Get("Huff_MinuteAbbreviation");
                    } else {
                        cbSpeedProfile.Enabled = false;
                        this.rbDistance.Checked = true;
                        lDistanceUnits.Text = GuiTools.GetDistanceUnitString(GuiComponentAccessor.Instance.RegioApplication.Settings.DistanceDisplayUnits);
                    }

                    // RoutingLimit
                    nudRoutingLimit.Maximum = (int)ApiTools.ConvertDistanceUnits(1000.0d, GeoLengthUnit.Kilometer, GuiComponentAccessor.Instance.RegioApplication.Settings.DistanceDisplayUnits);
                    // The upper bound is 1000 km converted to the display unit and truncated, for
                    // example 621 for miles, and it replaces the designer's maximum of 1000. A
                    // stored limit is reused only if it lies strictly between 0 and that bound;
                    // otherwise the default is 10 km in the display unit, for example 6 for miles.
                    if (this.HuffHandler.RoutingLimit > 0 && _HuffHandler.RoutingLimit < (float)nudRoutingLimit.Maximum) {
                        this.nudRoutingLimit.Value = (decimal)this.HuffHandler.RoutingLimit;
                    } else {
                        this.nudRoutingLimit.Value = (int)ApiTools.ConvertDistanceUnits(10.0d, GeoLengthUnit.Kilometer, GuiComponentAccessor.Instance.RegioApplication.Settings.DistanceDisplayUnits);
                    }
                }
            } catch (Exception ex) {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Display wrapper: ToString returns the project's BackgroundProjectName, so a list control
        /// shows that name.
        /// </summary>
        internal struct BackgroundProjectWrapper {
            public BackgroundProject Project;
            public BackgroundProjectWrapper(BackgroundProject project) {
                this.Project = project;
            }
            public override string ToString() {
                return this.Project.BackgroundProjectName;
            }
        }

        /// <summary>
        /// Keeps the profile box and the unit label in step with the radio buttons. Both
        /// CheckedChanged handlers call it, so switching modes runs it twice with the same outcome.
        /// </summary>
        private void UpdateSpeedProfileEnabled() {
            if (rbDriveTime.Checked) {
                cbSpeedProfile.Enabled = true;
                lDistanceUnits.Text = GuiManager.StringTable.Get("Huff_MinuteAbbreviation");
            } else {
                cbSpeedProfile.Enabled = false;
                lDistanceUnits.Text = GuiTools.GetDistanceUnitString(GuiComponentAccessor.Instance.RegioApplication.Settings.DistanceDisplayUnits);
            }
        }
        private void rbDriveTime_CheckedChanged(object sender, EventArgs e) {
            UpdateSpeedProfileEnabled();
        }

        private void rbDistance_CheckedChanged(object sender, EventArgs e) {
            UpdateSpeedProfileEnabled();
        }

        #endregion

        #region Component Designer

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            // components owns the tooltip, so disposing it also releases the tooltip.
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChooseRoutingModus));
            this.gbRoutingModus = new System.Windows.Forms.GroupBox();
            this.rbDistance = new System.Windows.Forms.RadioButton();
            this.rbDriveTime = new System.Windows.Forms.RadioButton();
            this.cbSpeedProfile = new System.Windows.Forms.ComboBox();
            this.lspeedProfile = new System.Windows.Forms.Label();
            this.lMaximumDistance = new System.Windows.Forms.Label();
            this.lDistanceUnits = new System.Windows.Forms.Label();
            this.nudRoutingLimit = new System.Windows.Forms.NumericUpDown();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.gbRoutingModus.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudRoutingLimit)).BeginInit();
            this.SuspendLayout();
            // 
            // Description
            // 
            resources.ApplyResources(this.Description, "Description");
            // 
            // gbRoutingModus
            // 
            this.gbRoutingModus.Controls.Add(this.rbDistance);
            this.gbRoutingModus.Controls.Add(this.rbDriveTime);
            resources.ApplyResources(this.gbRoutingModus, "gbRoutingModus");
            this.gbRoutingModus.Name = "gbRoutingModus";
            this.gbRoutingModus.TabStop = false;
            // 
            // rbDistance
            // 
            resources.ApplyResources(this.rbDistance, "rbDistance");
            this.rbDistance.Name = "rbDistance";
            this.rbDistance.TabStop = true;
            this.rbDistance.UseVisualStyleBackColor = true;
            this.rbDistance.CheckedChanged += new System.EventHandler(this.rbDistance_CheckedChanged);
            // 
            // rbDriveTime
            // 
            resources.ApplyResources(this.rbDriveTime, "rbDriveTime");
            this.rbDriveTime.Name = "rbDriveTime";
            this.rbDriveTime.TabStop = true;
            this.rbDriveTime.UseVisualStyleBackColor = true;
            this.rbDriveTime.CheckedChanged += new System.EventHandler(this.rbDriveTime_CheckedChanged);
            // 
            // cbSpeedProfile
            // 
            this.cbSpeedProfile.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbSpeedProfile.FormattingEnabled = true;
            resources.ApplyResources(this.cbSpeedProfile, "cbSpeedProfile");
            this.cbSpeedProfile.Name = "cbSpeedProfile";
            this.toolTip1.SetToolTip(this.cbSpeedProfile, resources.GetString("cbSpeedProfile.ToolTip"));
            // 
            // lspeedProfile
            // 
            resources.ApplyResources(this.lspeedProfile, "lspeedProfile");
            this.lspeedProfile.Name = "lspeedProfile";
            // 
            // lMaximumDistance
            // 
            resources.ApplyResources(this.lMaximumDistance, "lMaximumDistance");
            this.lMaximumDistance.Name = "lMaximumDistance";
            // 
            // lDistanceUnits
            // 
            resources.ApplyResources(this.lDistanceUnits, "lDistanceUnits");
            this.lDistanceUnits.Name = "lDistanceUnits";
            // 
            // nudRoutingLimit
            // 
            resources.ApplyResources(this.nudRoutingLimit, "nudRoutingLimit");
            this.nudRoutingLimit.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
            this.nudRoutingLimit.Name = "nudRoutingLimit";
            // 
            // ChooseRoutingModus
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.lMaximumDistance);
            this.Controls.Add(this.cbSpeedProfile);
            this.Controls.Add(this.gbRoutingModus);
            this.Controls.Add(this.nudRoutingLimit);
            this.Controls.Add(this.lspeedProfile);
            this.Controls.Add(this.lDistanceUnits);
            this.Name = "ChooseRoutingModus";
            this.StepDescription = "Wählen Sie den Routingmodus.";
            this.StepTitle = "Soll auf Basis der Fahrtzeit oder der Fahrtstrecke gerechnet werden?";
            this.ShowStep += new ShowStepEventHandler(this.ChooseRoutingModus_ShowStep);
            this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.ChooseRoutingModus_ValidateStep);
            this.Controls.SetChildIndex(this.lDistanceUnits, 0);
            this.Controls.SetChildIndex(this.lspeedProfile, 0);
            this.Controls.SetChildIndex(this.nudRoutingLimit, 0);
            this.Controls.SetChildIndex(this.gbRoutingModus, 0);
            this.Controls.SetChildIndex(this.cbSpeedProfile, 0);
            this.Controls.SetChildIndex(this.lMaximumDistance, 0);
            this.Controls.SetChildIndex(this.Description, 0);
            this.gbRoutingModus.ResumeLayout(false);
            this.gbRoutingModus.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudRoutingLimit)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

    }
}
