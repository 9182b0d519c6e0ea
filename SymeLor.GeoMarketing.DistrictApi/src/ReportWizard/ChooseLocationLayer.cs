/*
 * Provides the wizard step where the user chooses whether the report includes location information
 * and which location layer and column match the report's owner layer. When the step is shown, it
 * skips itself in the direction of travel if the owner layer's member layer has a member layer of
 * its own, or if the map has no location layer; in that second case it first clears the location
 * settings on the shared ReportManager. Otherwise it initialises the match control, but only when
 * the owner layer has changed since the last showing. On validation it copies the checkbox state
 * and the control's selections into the ReportManager, so ReportManager must be assigned before
 * the step is shown.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Wizard;
using SymeLor.GeoMarketing.Gui;


namespace SymeLor.GeoMarketing.DistrictApi.ReportWizard
{
    internal class ChooseLocationLayer : BaseInteriorStep
    {
        #region Vom Komponenten-Designer generierter Code

        /// <summary> 
        /// Erforderliche Designervariable.
        /// </summary>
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChooseLocationLayer));
            this.matchLocationControl1 = new SymeLor.GeoMarketing.DistrictApi.MatchLocationControl();
            this.ckbShowLocation = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // Description
            // 
            resources.ApplyResources(this.Description, "Description");
            // 
            // matchLocationControl1
            // 
            resources.ApplyResources(this.matchLocationControl1, "matchLocationControl1");
            this.matchLocationControl1.LocationColumnKey = "-2147483648";
            this.matchLocationControl1.LocationLayerKey = "";
            this.matchLocationControl1.Name = "matchLocationControl1";
            this.matchLocationControl1.ShowNoLocation = false;
            this.matchLocationControl1.TargetColumnKey = "";
            // 
            // ckbShowLocation
            // 
            resources.ApplyResources(this.ckbShowLocation, "ckbShowLocation");
            this.ckbShowLocation.Checked = true;
            this.ckbShowLocation.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ckbShowLocation.Name = "ckbShowLocation";
            this.ckbShowLocation.UseVisualStyleBackColor = true;
            this.ckbShowLocation.CheckedChanged += new System.EventHandler(this.ckbShowLocation_CheckedChanged);
            // 
            // ChooseLocationLayer
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.ckbShowLocation);
            this.Controls.Add(this.matchLocationControl1);
            this.Name = "ChooseLocationLayer";
            this.ShowStep += new SymeLor.GeoMarketing.Gui.Wizard.ShowStepEventHandler(this.ChooseLocationLayer_ShowStep);
            this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.ChooseLocationLayer_ValidateStep);
            this.Controls.SetChildIndex(this.matchLocationControl1, 0);
            this.Controls.SetChildIndex(this.ckbShowLocation, 0);
            this.Controls.SetChildIndex(this.Description, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        #endregion

        private MatchLocationControl matchLocationControl1;
        private CheckBox ckbShowLocation;

        /// <summary>
        /// Shared with the other wizard steps, which read what this step writes; ShowStep
        /// dereferences it without a null check, so an unset manager ends in the
        /// unexpected-exception handler.
        /// </summary>
        private ReportManager _ReportManager;
        public ReportManager ReportManager
        {
            get { return _ReportManager; }
            set { _ReportManager = value; }
        }

        /// <summary>
        /// Key of the owner map layer that matchLocationControl1 was last initialised for;
        /// comparing it on each showing keeps the user's selections when they navigate back and
        /// forth over an unchanged owner layer.
        /// </summary>
        private string _OwnerMaplayerKey = "";

        public ChooseLocationLayer()
        {
            InitializeComponent();

            InitStrings();
        }

        private void InitStrings()
        {
            StepTitle = DistrictManager.StringTable.Get("ChooseLocationLayerStepTitle");
            StepDescription = DistrictManager.StringTable.Get("ChooseLocationLayerStepDescription");
        }

        private void ckbShowLocation_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                // Disabling the control only blocks editing; ValidateStep decides from the
                // checkbox alone whether the control's values are used.
                if (ckbShowLocation.Checked)
                {
                    matchLocationControl1.Enabled = true;
                }
                else
                {
                    matchLocationControl1.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }



        private void ChooseLocationLayer_ShowStep(object sender, ShowStepEventArgs e)
        {
            try
            {
                Wizard.CancelEnabled = true;

                // With two levels of member layers, the step is skipped in whichever direction the
                // user was moving; any other direction falls through to the normal checks below.
                if (_ReportManager.OwnerMapLayer.Layer.MemberLayer.MemberLayer != null)
                {
                    if (e.Direction == BaseWizard.StepDirection.NextStep)
                    {
                        Wizard.MoveNext();
                        return;
                    }
                    else if (e.Direction == BaseWizard.StepDirection.PreviousStep)
                    {
                        Wizard.MoveBack();
                        return;
                    }
                }


                Map map = _ReportManager.OwnerMapLayer.Map;
                bool hasLocationLayers = false;
                // Scans from the last layer down and stops at the first Location layer, since only
                // its existence matters.
                for (int i = (map.MapLayers.Count - 1); i >= 0; i--)
                {
                    if (map.MapLayers[i].Layer.Type == LayerType.Location)
                    {
                        hasLocationLayers = true;
                        break;
                    }
                }

                // These are the same no-location values that ValidateStep writes when the checkbox
                // is cleared, so later steps see a consistent state even though this step is never
                // validated.
                if (!hasLocationLayers)
                {
                    _ReportManager.ShowLocationInfo = false;
                    _ReportManager.LocationLayerKey = "";
                    _ReportManager.LocationColumnKey = "-2147483648";
                    _ReportManager.OwnerLocationColumnKey = "-2147483648";

                    if (e.Direction == BaseWizard.StepDirection.NextStep)
                    {
                        Wizard.MoveNext();
                        return;
                    }
                    else if (e.Direction == BaseWizard.StepDirection.PreviousStep)
                    {
                        Wizard.MoveBack();
                        return;
                    }
                }              


                // Re-initialising resets the control, so it is done only on the first showing or
                // after the owner layer changed, for example when the user went back and picked
                // another report layer.
                if (_OwnerMaplayerKey != _ReportManager.OwnerMapLayer.Key)
                {
                    matchLocationControl1.ShowNoLocation = false;
                    matchLocationControl1.Init(_ReportManager.OwnerMapLayer);
                    // Set after Init, pointing the match at the owner layer's id column.
                    matchLocationControl1.TargetColumnKey = _ReportManager.OwnerMapLayer.Layer.IdColumn.Key;
                    _OwnerMaplayerKey = _ReportManager.OwnerMapLayer.Key;
                }

                
            }
            catch (Exception ex)
            {
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        private void ChooseLocationLayer_ValidateStep(object sender, CancelEventArgs e)
        {
            try
            {
                // Keys are copied from the control as it stands now; with the box unchecked they
                // are replaced by fixed defaults whatever the control shows.
                if (ckbShowLocation.Checked)
                {
                    _ReportManager.ShowLocationInfo = true;
                    _ReportManager.LocationLayerKey = matchLocationControl1.LocationLayerKey;
                    _ReportManager.LocationColumnKey = matchLocationControl1.LocationColumnKey;
                    _ReportManager.OwnerLocationColumnKey = matchLocationControl1.TargetColumnKey;
                }
                else
                {
                    _ReportManager.ShowLocationInfo = false;
                    _ReportManager.LocationLayerKey = "";
                    _ReportManager.LocationColumnKey = "-2147483648";
                    _ReportManager.OwnerLocationColumnKey = "-2147483648";
                }
            }
            catch (Exception ex)
            {
                // Cancelling keeps the wizard on this step, so it does not advance with a partly
                // updated ReportManager.
                e.Cancel = true;
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }
    }
}
