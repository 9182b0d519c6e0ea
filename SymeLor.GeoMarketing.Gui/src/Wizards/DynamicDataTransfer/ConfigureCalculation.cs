/*
 * A wizard step in which the user picks how data moves from the transfer handler's source layer to
 * its target layer, and which stores that choice in the handler as a new match configuration. When
 * the step is shown, SetRadioButtons enables only the methods that fit the pair of layer types and
 * checks the button for the handler's stored mode. SetConfiguration then builds the configuration
 * and starts matching for every method except key-column matching. The shared _Initializing flag
 * keeps events raised by code-driven control changes from rebuilding the configuration midway.
 * Initialize must supply a handler before the step is first shown.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

using SymeLor.GeoMarketing.Api;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;
using SymeLor.GeoMarketing.Api.Import;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Gui.DynamicWizard;

namespace SymeLor.GeoMarketing.Gui.Wizards.DynamicDataTransfer
{
    internal partial class ConfigureCalculation : BaseExteriorStep
    {
        /// <summary>
        /// Set to true while ShowStep or the distance text handler changes controls from code.
        /// While it is true, SetConfiguration and tbMaxDistance_TextChanged return at once, so the
        /// events those changes raise do not reset matching on a half-set form.
        /// </summary>
        private bool _Initializing = false;

        /// <summary>
        /// Supplies the source and target layers and receives the match configuration. It must be
        /// set through Initialize before ShowStep runs, because SetRadioButtons uses it without a
        /// null check.
        /// </summary>
        private TransferHandler _TransferHandler;

        public ConfigureCalculation()
        {
            InitializeComponent();
            // Runs after InitializeComponent so the string-table texts replace the fixed title and
            // description assigned in the designer code.
            InitializeStrings();
        }

        private void InitializeStrings()
        {
            StepTitle = GuiManager.StringTable.Get("DynamicDataTransfer_ConfigureCalculation_Title");
            StepDescription = GuiManager.StringTable.Get("DynamicDataTransfer_ConfigureCalculation_Description");
        }

        internal void Initialize(TransferHandler transferHandler)
        {
            _TransferHandler = transferHandler;
        }

        private void ConfigureCalculation_ShowStep(object sender, ShowStepEventArgs e)
        {
            // The flag covers SetRadioButtons because checking a radio button raises
            // rb_CheckedChanged, which would otherwise call SetConfiguration once for each button
            // that changes.
            _Initializing = true;

            SetRadioButtons();

            // The neighbouring steps are requested from the wizard each time this step appears
            // rather than being fixed once.
            PreviousStep = ((DynamicDataTransferWizard)Wizard).GetPreviousStep(this);
            NextStep = ((DynamicDataTransferWizard)Wizard).GetNextStep(this);

            _Initializing = false;

            // Called after the flag is cleared, so the configuration is built once, from the final
            // state of the buttons.
            SetConfiguration();
        }

        /// <summary>
        /// Decides which transfer methods are offered for the current source and target layer
        /// types, then checks the button for the handler's stored match mode. Every branch below
        /// enables rbMatch, so key-column matching is always a selectable fallback.
        /// </summary>
        private void SetRadioButtons()
        {
            // rbStreetPoints is visible only when the infrastructure distribution feature is
            // supported and, in the next check, the application has at least one data transfer
            // layer. Visibility is decided separately from the Enabled flags set below.
            if (FeatureManager.SupportsFeature("DataDistribution_Infrastructure"))
                rbStreetPoints.Visible = true;
            else
                rbStreetPoints.Visible = false;


            if (rbStreetPoints.Visible && GuiComponentAccessor.Instance.RegioApplication.GetDataTransferLayers().Length != 0)
                rbStreetPoints.Visible = true;
            else
                rbStreetPoints.Visible = false;

            // Aggregate source. An aggregate target allows Match and NextLoc. An object target
            // also allows ContainingObject, plus Hierarchy when the target owns the source. A
            // point target, or any other type, allows only Match.
            if (_TransferHandler.SourceLayer.Type == LayerType.Aggregate)
            {
                if (_TransferHandler.TargetLayer.Type == LayerType.Aggregate)
                {
                    rbContainingObject.Enabled = false;
                    rbDistributeData.Enabled = false;
                    rbHierarchy.Enabled = false;
                    rbMatch.Enabled = true;
                    rbNextLoc.Enabled = true;
                    rbStreetPoints.Enabled = false;
                }
                else if (_TransferHandler.TargetLayer.Type == LayerType.Object)
                {
                    rbContainingObject.Enabled = true;
                    rbDistributeData.Enabled = false;
                    rbHierarchy.Enabled = false;
                    rbMatch.Enabled = true;
                    rbNextLoc.Enabled = true;

                    // Ownership is tested on the target layer, using the source layer's key.
                    if (_TransferHandler.TargetLayer.IsOwnerLayerOf(_TransferHandler.SourceLayer.Key))
                        rbHierarchy.Enabled = true;
                    rbStreetPoints.Enabled = false;
                }
                else if (_TransferHandler.TargetLayer.Type == LayerType.Point)
                {
                    rbContainingObject.Enabled = false;
                    rbDistributeData.Enabled = false;
                    rbHierarchy.Enabled = false;
                    rbMatch.Enabled = true;
                    rbNextLoc.Enabled = false;
                    rbStreetPoints.Enabled = false;
                }
                else
                {
                    rbContainingObject.Enabled = false;
                    rbDistributeData.Enabled = false;
                    rbHierarchy.Enabled = false;
                    rbMatch.Enabled = true;
                    rbNextLoc.Enabled = false;
                    rbStreetPoints.Enabled = false;
                }
            }
            else if (_TransferHandler.SourceLayer.Type == LayerType.Object)
            {
                // Object source. An aggregate target adds ContainingObject, plus Hierarchy when
                // the source owns the target. An object target adds DistributeData and
                // StreetPoints, plus Hierarchy when either layer owns the other. A point target
                // adds Hierarchy only when the source owns the target. Any other target allows
                // only Match.
                if (_TransferHandler.TargetLayer.Type == LayerType.Aggregate)
                {
                    rbContainingObject.Enabled = true;
                    rbDistributeData.Enabled = false;
                    rbHierarchy.Enabled = false;
                    rbMatch.Enabled = true;
                    rbNextLoc.Enabled = false;

                    if (_TransferHandler.SourceLayer.IsOwnerLayerOf(_TransferHandler.TargetLayer.Key))
                        rbHierarchy.Enabled = true;
                    rbStreetPoints.Enabled = false;
                }
                else if (_TransferHandler.TargetLayer.Type == LayerType.Object)
                {
                    rbContainingObject.Enabled = false;
                    rbDistributeData.Enabled = true;
                    rbHierarchy.Enabled = false;
                    rbMatch.Enabled = true;
                    rbNextLoc.Enabled = false;

                    // Ownership in either direction qualifies here: source A owning target B, or B
                    // owning A, both enable rbHierarchy.
                    if (_TransferHandler.SourceLayer.IsOwnerLayerOf(_TransferHandler.TargetLayer.Key) ||
                            _TransferHandler.TargetLayer.IsOwnerLayerOf(_TransferHandler.SourceLayer.Key))
                        rbHierarchy.Enabled = true;

                    // This is the only combination that enables rbStreetPoints, and the button
                    // still needs the visibility set above to be usable.
                    rbStreetPoints.Enabled = true;

                }
                else if (_TransferHandler.TargetLayer.Type == LayerType.Point)
                {
                    rbContainingObject.Enabled = false;
                    rbDistributeData.Enabled = false;
                    rbHierarchy.Enabled = false;
                    rbMatch.Enabled = true;
                    rbNextLoc.Enabled = false;

                    if (_TransferHandler.SourceLayer.IsOwnerLayerOf(_TransferHandler.TargetLayer.Key))
                        rbHierarchy.Enabled = true;
                    rbStreetPoints.Enabled = false;
                }
                else
                {
                    rbContainingObject.Enabled = false;
                    rbDistributeData.Enabled = false;
                    rbHierarchy.Enabled = false;
                    rbMatch.Enabled = true;
                    rbNextLoc.Enabled = false;
                    rbStreetPoints.Enabled = false;
                }
            }
            else if (_TransferHandler.SourceLayer.Type == LayerType.Point)
            {
                // Point source. Only an object target that owns the source adds Hierarchy to
                // Match; every other target offers Match alone.
                if (_TransferHandler.TargetLayer.Type == LayerType.Aggregate)
                {
                    rbContainingObject.Enabled = false;
                    rbDistributeData.Enabled = false;
                    rbHierarchy.Enabled = false;
                    rbMatch.Enabled = true;
                    rbNextLoc.Enabled = false;
                    rbStreetPoints.Enabled = false;
                }
                else if (_TransferHandler.TargetLayer.Type == LayerType.Object)
                {
                    rbContainingObject.Enabled = false;
                    rbDistributeData.Enabled = false;
                    rbHierarchy.Enabled = false;
                    rbMatch.Enabled = true;
                    rbNextLoc.Enabled = false;

                    if(_TransferHandler.TargetLayer.IsOwnerLayerOf(_TransferHandler.SourceLayer.Key) )
                        rbHierarchy.Enabled = true;
                    rbStreetPoints.Enabled = false;
                }
                else
                {
                    rbContainingObject.Enabled = false;
                    rbDistributeData.Enabled = false;
                    rbHierarchy.Enabled = false;
                    rbMatch.Enabled = true;
                    rbNextLoc.Enabled = false;
                    rbStreetPoints.Enabled = false;
                }
            }
            else
            {
                // A source of any other type offers only key-column matching.
                rbContainingObject.Enabled = false;
                rbDistributeData.Enabled = false;
                rbHierarchy.Enabled = false;
                rbMatch.Enabled = true;
                rbNextLoc.Enabled = false;
                rbStreetPoints.Enabled = false;
            }

            // The stored mode is read back so that returning to this step restores the earlier
            // choice; a new configuration (Match) and a key column match both check rbMatch. A
            // mode not listed here leaves the radio buttons checked as they were.
            MatchConfiguration config = _TransferHandler.FirstPointConfiguration;
            // Each stored mode prefers its own button but checks rbMatch when that button is
            // disabled for this layer pair. For example, a stored ParentColumn mode with an
            // aggregate source and an aggregate target checks rbMatch, because rbHierarchy is
            // disabled there.
            if (config.MatchMode == ImportPositionMode.EnclosingAreaColumn)
            {
                if (rbDistributeData.Enabled)
                    rbDistributeData.Checked = true;
                else
                    rbMatch.Checked = true;
            }
            else if (config.MatchMode == ImportPositionMode.ParentColumn)
            {
                if (rbHierarchy.Enabled)
                    rbHierarchy.Checked = true;
                else
                    rbMatch.Checked = true;
            }
            else if (config.MatchMode == ImportPositionMode.KeyPointColumn ||
                config.MatchMode == ImportPositionMode.KeyPointCoordinates ||
                config.MatchMode == ImportPositionMode.Match)
            {
                rbMatch.Checked = true;
            }
            else if (config.MatchMode == ImportPositionMode.KeyPointLocation)
            {
                if (rbNextLoc.Enabled)
                    rbNextLoc.Checked = true;
                else
                    rbMatch.Checked = true;
            }
            else if (config.MatchMode == ImportPositionMode.ContainingAreaObject)
            {
                if (rbContainingObject.Enabled)
                    rbContainingObject.Checked = true;
                else
                    rbMatch.Checked = true;
            }
            else if (config.MatchMode == ImportPositionMode.KeyPointObject)
            {
                // Street points also require Visible, because the feature or transfer-layer check
                // may have hidden the button while leaving it enabled.
                if (rbStreetPoints.Enabled && rbStreetPoints.Visible)
                    rbStreetPoints.Checked = true;
                else
                    rbMatch.Checked = true;
            }
        }

        /// <summary>
        /// Runs when the user leaves the step. If the checked method is disabled, or hidden in the
        /// case of street points, it returns with Cancel false. The step is then not blocked, and
        /// PreviousStep and NextStep keep the values set in ShowStep.
        /// </summary>
        private void ConfigureCalculation_ValidateStep(object sender, CancelEventArgs e)
        {

            if (rbContainingObject.Checked && !rbContainingObject.Enabled)
            {
                e.Cancel = false;
                return;
            }

            if (rbDistributeData.Checked && !rbDistributeData.Enabled)
            {
                e.Cancel = false;
                return;
            }

            if (rbHierarchy.Checked && !rbHierarchy.Enabled)
            {
                e.Cancel = false;
                return;
            }

            if (rbMatch.Checked && !rbMatch.Enabled)
            {
                e.Cancel = false;
                return;
            }

            if (rbNextLoc.Checked && !rbNextLoc.Enabled)
            {
                e.Cancel = false;
                return;
            }

            if (rbStreetPoints.Checked && (rbStreetPoints.Enabled == false || rbStreetPoints.Visible == false))
            {
                e.Cancel = false;
                return;
            }

            // Reached only when the checked method is still available, and the wizard is asked
            // again for the neighbouring steps.
            PreviousStep = ((DynamicDataTransferWizard)Wizard).GetPreviousStep(this);
            NextStep = ((DynamicDataTransferWizard)Wizard).GetNextStep(this);
        }

        /// <summary>
        /// Shared handler for all six radio buttons. It updates the description text and the
        /// max-distance controls, then rebuilds the configuration.
        /// </summary>
        private void rb_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                // Switching buttons raises CheckedChanged both on the button losing the check and
                // on the one gaining it. Returning for the unchecked one skips the whole method,
                // including SetConfiguration, so the work runs only for the new selection.
                if ((sender is RadioButton) && (!((RadioButton)sender).Checked))
                    return;

                if (rbContainingObject.Checked)
                {
                    lblDescription.Text = GuiManager.StringTable.Get("DataTransferSourceGeometryDescription");
                }
                else if (rbDistributeData.Checked)
                {
                    lblDescription.Text = GuiManager.StringTable.Get("DataTransferDistributeDataDescription");
                }
                else if (rbHierarchy.Checked)
                {
                    lblDescription.Text = GuiManager.StringTable.Get("DataTransferHierarchyDescription");
                }
                else if (rbMatch.Checked)
                {
                    lblDescription.Text = GuiManager.StringTable.Get("DataTransferMatchColDescription");
                }
                else if (rbNextLoc.Checked)
                {
                    lblDescription.Text = GuiManager.StringTable.Get("DataTransferNextLocDescription");
                }
                else if (rbStreetPoints.Checked)
                {
                    lblDescription.Text = GuiManager.StringTable.Get("DataTransferObjectsStreetPoints");
                }

                // The max-distance option applies only to the next-location method. Setting
                // Enabled does not raise CheckedChanged, so the handler is called directly to
                // enable or disable the text box and unit label to match. That call also runs
                // SetConfiguration.
                if (rbNextLoc.Checked)
                {
                    ckbMaxDistance.Enabled = true;
                    ckbMaxDistance_CheckedChanged(this, null);
                }
                else
                {
                    ckbMaxDistance.Enabled = false;
                    ckbMaxDistance_CheckedChanged(this, null);
                }
            }
            catch (Exception ex)
            { GuiTools.HandleUnexpectedException(this, ex); }

            // Placed outside the try block, so the configuration is rebuilt even after an
            // exception has been reported.
            SetConfiguration();
        }

        private void ckbMaxDistance_CheckedChanged(object sender, EventArgs e)
        {
            // The text box and unit label need the check box to be both checked and enabled.
            // Leaving the next-location method therefore greys them out without clearing the
            // check.
            if (ckbMaxDistance.Checked && ckbMaxDistance.Enabled)
            {
                tbMaxDistance.Enabled = true;
                lblLengthUnit.Enabled = true;
            }
            else
            {
                tbMaxDistance.Enabled = false;
                lblLengthUnit.Enabled = false;
            }

            // Rebuilds the configuration because this check box decides whether a distance limit
            // applies.
            SetConfiguration();
        }

        private void tbMaxDistance_TextChanged(object sender, EventArgs e)
        {
            // The guard also stops the repeated call caused by assigning tbMaxDistance.Text below,
            // since that assignment raises this event again.
            if (_Initializing) return;

            try
            {
                _Initializing = true;

                double distance;
                // Text that does not parse as a number in the current culture is replaced by the
                // distance stored in the handler's configuration. If that distance is positive
                // infinity, the box is emptied instead. For example, typing "abc" while 500 is
                // stored puts "500" back.
                if (!Double.TryParse(tbMaxDistance.Text, out distance))
                {
                    if (_TransferHandler.FirstPointConfiguration.MaxLocationDistance == Double.PositiveInfinity)
                        tbMaxDistance.Text = "";
                    else
                        tbMaxDistance.Text = _TransferHandler.FirstPointConfiguration.MaxLocationDistance.ToString();
                }

                _Initializing = false;
            }
            catch (Exception ex)
            { GuiTools.HandleUnexpectedException(this, ex); }

            // Runs after the flag is cleared, so the valid entry, or the restored one, goes into a
            // new configuration.
            SetConfiguration();
        }

        /// <summary>
        /// Rebuilds the handler's first match configuration from the checked radio button. It
        /// resets matching first and then starts it again, except for key-column matching, which
        /// this method does not start.
        /// </summary>
        private void SetConfiguration()
        {
            if (_Initializing) return;

            _TransferHandler.ResetMatching();

            bool startMatching = true;
            // A new object is created each time, so no setting from a previously chosen method
            // carries over. If no button is checked, the object is stored as created and matching
            // still starts.
            MatchConfiguration config = new MatchConfiguration();
            if (rbContainingObject.Checked)
            {
                config.MatchMode = ImportPositionMode.ContainingAreaObject;
            }
            else if (rbDistributeData.Checked)
            {
                config.MatchMode = ImportPositionMode.EnclosingAreaColumn;
            }
            else if (rbHierarchy.Checked)
            {
                config.MatchMode = ImportPositionMode.ParentColumn;
            }
            else if (rbMatch.Checked)
            {
                config.MatchMode = ImportPositionMode.KeyPointColumn;
                startMatching = false;
            }
            else if (rbNextLoc.Checked)
            {
                config.MatchMode = ImportPositionMode.KeyPointLocation;
                // Without the check box, or with text that does not parse, the distance is
                // unbounded (positive infinity), which tbMaxDistance_TextChanged displays as an
                // empty box.
                if (ckbMaxDistance.Checked)
                {
                    double distance;
                    if (Double.TryParse(tbMaxDistance.Text, out distance))
                        config.MaxLocationDistance = distance;
                    else
                        config.MaxLocationDistance = Double.PositiveInfinity;
                }
                else
                    config.MaxLocationDistance = Double.PositiveInfinity;
            }
            else if (rbStreetPoints.Checked)
            {
                config.MatchMode = ImportPositionMode.KeyPointObject;
                // Street-point matching receives the application's current data transfer layers,
                // the same list that had to be non-empty for rbStreetPoints to be visible.
                config.SetTransferLayers(GuiComponentAccessor.Instance.RegioApplication.GetDataTransferLayers());
            }

            // Assigned before StartMatching so that matching runs with the new configuration.
            _TransferHandler.FirstPointConfiguration = config;

            if (startMatching) _TransferHandler.StartMatching();
        }
    }
}
