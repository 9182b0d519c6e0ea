/*
 * Backs a wizard step where the user picks how data is carried from a source layer to a target
 * layer and, for the next-location method, an optional maximum distance. When the step is shown,
 * CheckOptions first enables only the methods the pair of layer types allows, then the handler's
 * stored mode, distance flag and distance are copied into the controls, falling back to rbMatch
 * when the stored method is disabled. Radio and checkbox events keep the description label and the
 * distance box's enabled state in step with the selection, while edits to the box write parsed
 * values straight into the handler. ValidateStep writes the final choice back to the shared
 * DataTransferHandler.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
    internal partial class ConfigureDataTransferCalculation : BaseInteriorStep
    {
        private DataTransferHandler _DataTransferHandler;
        /// <summary>
        /// State shared between this step and the rest of the wizard. ShowStep, CheckOptions, the
        /// text handler and ValidateStep dereference it without a null check, so it must be
        /// assigned before the step is shown, or the resulting exception goes to
        /// HandleUnexpectedException.
        /// </summary>
        public DataTransferHandler DataTransferHandler
        {
            get { return _DataTransferHandler; }
            set { _DataTransferHandler = value; }
        }

        public ConfigureDataTransferCalculation()
            : base()
        {
            InitializeComponent();
            // Runs after InitializeComponent because the designer assigns fixed StepTitle and
            // StepDescription texts; this call overwrites them with the string table entries.
            InitStrings();
        }

        private void InitStrings()
        {
            this.StepTitle = GuiManager.StringTable.Get("ConfigureDataTransferCalculationStepTitle");
            this.StepDescription = GuiManager.StringTable.Get("ConfigureDataTransferCalculationStepDescription");            
        }

        void ConfigureDataTransferCalculation_ShowStep(object sender, ShowStepEventArgs e)
        {
            try
            {
                // Must come before the selection below, because each branch reads the Enabled
                // flags that CheckOptions has just set for the current pair of layers.
                this.CheckOptions();
                // The unit label is rebuilt on every show, so a change to the display-unit setting
                // between visits is picked up.
                this.lblLengthUnit.Text = GuiTools.GetDistanceUnitString(GuiManager.RegioApplication.Settings.DistanceDisplayUnits);

                // Setting Checked raises rb_CheckedChanged, which refreshes the description text
                // and the max-distance controls. If the stored mode matches none of these
                // branches, no radio button is changed by this block.
                if (_DataTransferHandler.DataTransferMode == TransferMode.MatchCol)
                {
                    rbMatch.Checked = true;
                }
                else if (_DataTransferHandler.DataTransferMode == TransferMode.ContainingObjects)
                {
                    if (rbContainingObject.Enabled)
                    {
                        rbContainingObject.Checked = true;
                    }
                    else
                    {
                        // rbMatch is the fallback in every case because CheckOptions enables it in
                        // every branch.
                        rbMatch.Checked = true;
                    }
                }
                else if (_DataTransferHandler.DataTransferMode == TransferMode.DistributeData)
                {
                    if (rbDistributeData.Enabled)
                    {
                        rbDistributeData.Checked = true;
                    }
                    else
                    {
                        rbMatch.Checked = true;
                    }
                }
                else if (_DataTransferHandler.DataTransferMode == TransferMode.Hierarchy)
                {
                    if (rbHierarchy.Enabled)
                    {
                        rbHierarchy.Checked = true;
                    }
                    else
                    {
                        rbMatch.Checked = true;
                    }
                }
                else if (_DataTransferHandler.DataTransferMode == TransferMode.NextLocation)
                {
                    if (rbNextLoc.Enabled)
                    {
                        rbNextLoc.Checked = true;
                    }
                    else
                    {
                        rbMatch.Checked = true;
                    }
                }
                else if (_DataTransferHandler.DataTransferMode == TransferMode.ObjectsContained)
                {
                    if (rbObjectsContained.Enabled)
                    {
                        rbObjectsContained.Checked = true;
                    }
                    else
                    {
                        rbMatch.Checked = true;
                    }
                }
                else if (_DataTransferHandler.DataTransferMode == TransferMode.StreetPoints)
                {
                    rbStreetPoints.Checked = true;
                }

                // A change to ckbMaxDistance.Checked raises ckbMaxDistance_CheckedChanged, which
                // recomputes whether the distance box is usable from both the new value and the
                // checkbox's Enabled state.
                if (_DataTransferHandler.UseMaxDistance)
                {
                    ckbMaxDistance.Checked = true;
                }
                else
                {
                    ckbMaxDistance.Checked = false;
                }

                // NegativeInfinity serves as the "no distance entered" value and is shown as an
                // empty box. Any other value is shown with ToString, which uses the current
                // culture just like the float.TryParse calls that read it back.
                if (_DataTransferHandler.MaxDistance == float.NegativeInfinity)
                {
                    this.tbMaxDistance.Text = "";
                }
                else
                {
                    this.tbMaxDistance.Text = _DataTransferHandler.MaxDistance.ToString();
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Enables the transfer methods according to the source and target layer types. Hierarchy
        /// also requires one layer to own the other, and the direction of ownership that is checked
        /// differs by case. Enabling or disabling a button does not change whether it is checked;
        /// ShowStep chooses the checked button afterwards.
        /// </summary>
        private void CheckOptions()
        {
            // Visibility of rbStreetPoints depends only on the feature switch, while its Enabled
            // state is decided separately by the layer-type branches below.
            if (FeatureManager.SupportsFeature("DataDistribution_Infrastructure"))
            {
                this.rbStreetPoints.Visible = true;
            }
            else
            {
                this.rbStreetPoints.Visible = false;
            }

            // Example: point source to point target leaves only rbMatch and rbNextLoc enabled; to
            // a micro-data polygon target it also enables rbContainingObject.
            if (_DataTransferHandler.SourceLayer.Type == SymeLor.GeoMarketing.Api.LayerType.PointLayer)
            {
                if (_DataTransferHandler.TargetLayer.Type == SymeLor.GeoMarketing.Api.LayerType.PointLayer)
                {                    
                    rbContainingObject.Enabled = false;
                    rbDistributeData.Enabled = false;
                    rbHierarchy.Enabled = false;
                    rbMatch.Enabled = true;
                    rbNextLoc.Enabled = true;
                    rbObjectsContained.Enabled = false;
                    rbStreetPoints.Enabled = false;                    
                }
                else if (_DataTransferHandler.TargetLayer.Type == SymeLor.GeoMarketing.Api.LayerType.MicroDataPolygonLayer)
                {
                    rbContainingObject.Enabled = true;
                    rbDistributeData.Enabled = false;
                    rbHierarchy.Enabled = false;
                    rbMatch.Enabled = true;
                    rbNextLoc.Enabled = true;
                    rbObjectsContained.Enabled = false;
                    // For a point source, hierarchy transfer requires that the polygon target
                    // layer owns the source layer.
                    if (_DataTransferHandler.TargetLayer.IsOwnerLayerOf(_DataTransferHandler.SourceLayer.Key))
                    {
                        rbHierarchy.Enabled = true;
                    }
                    rbStreetPoints.Enabled = false;
                }
                else if (_DataTransferHandler.TargetLayer.Type == SymeLor.GeoMarketing.Api.LayerType.CategorisedPolygonLayer)
                {
                    rbContainingObject.Enabled = false;
                    rbDistributeData.Enabled = false;
                    rbHierarchy.Enabled = false;
                    rbMatch.Enabled = true;
                    rbNextLoc.Enabled = false;
                    rbObjectsContained.Enabled = false;
                    rbStreetPoints.Enabled = false;
                }
                else
                {
                    rbContainingObject.Enabled = false;
                    rbDistributeData.Enabled = false;
                    rbHierarchy.Enabled = false;
                    rbMatch.Enabled = true;
                    rbNextLoc.Enabled = false;
                    rbObjectsContained.Enabled = false;
                    rbStreetPoints.Enabled = false;
                }
            }
            else if (_DataTransferHandler.SourceLayer.Type == SymeLor.GeoMarketing.Api.LayerType.MicroDataPolygonLayer)
            {
                if (_DataTransferHandler.TargetLayer.Type == SymeLor.GeoMarketing.Api.LayerType.PointLayer)
                {
                    rbContainingObject.Enabled = false;
                    rbDistributeData.Enabled = false;
                    rbHierarchy.Enabled = false;
                    rbMatch.Enabled = true;
                    rbNextLoc.Enabled = false;
                    rbObjectsContained.Enabled = true;
                    // Here the direction is reversed: the polygon source layer must own the point
                    // target layer.
                    if (_DataTransferHandler.SourceLayer.IsOwnerLayerOf(_DataTransferHandler.TargetLayer.Key))
                    {
                        rbHierarchy.Enabled = true;
                    }
                    rbStreetPoints.Enabled = false;
                }
                else if (_DataTransferHandler.TargetLayer.Type == SymeLor.GeoMarketing.Api.LayerType.MicroDataPolygonLayer)
                {
                    rbContainingObject.Enabled = false;
                    rbDistributeData.Enabled = true;
                    rbHierarchy.Enabled = false;
                    rbMatch.Enabled = true;
                    rbNextLoc.Enabled = false;
                    rbObjectsContained.Enabled = false;
                    // Between two micro-data polygon layers, ownership in either direction is
                    // enough to enable hierarchy transfer.
                    if (_DataTransferHandler.SourceLayer.IsOwnerLayerOf(_DataTransferHandler.TargetLayer.Key) ||
                        _DataTransferHandler.TargetLayer.IsOwnerLayerOf(_DataTransferHandler.SourceLayer.Key))
                    {
                        rbHierarchy.Enabled = true;
                    }
                    // This is the only combination of layer types in which rbStreetPoints is
                    // enabled.
                    rbStreetPoints.Enabled = true;
                }
                else if (_DataTransferHandler.TargetLayer.Type == SymeLor.GeoMarketing.Api.LayerType.CategorisedPolygonLayer)
                {
                    rbContainingObject.Enabled = false;
                    rbDistributeData.Enabled = false;
                    rbHierarchy.Enabled = false;
                    rbMatch.Enabled = true;
                    rbNextLoc.Enabled = false;
                    rbObjectsContained.Enabled = false;
                    if (_DataTransferHandler.SourceLayer.IsOwnerLayerOf(_DataTransferHandler.TargetLayer.Key))
                    {
                        rbHierarchy.Enabled = true;
                    }
                    rbStreetPoints.Enabled = false;
                }
                else
                {
                    rbContainingObject.Enabled = false;
                    rbDistributeData.Enabled = false;
                    rbHierarchy.Enabled = false;
                    rbMatch.Enabled = true;
                    rbNextLoc.Enabled = false;
                    rbObjectsContained.Enabled = false;
                    rbStreetPoints.Enabled = false;
                }
            }
            else if (_DataTransferHandler.SourceLayer.Type == SymeLor.GeoMarketing.Api.LayerType.CategorisedPolygonLayer)
            {
                if (_DataTransferHandler.TargetLayer.Type == SymeLor.GeoMarketing.Api.LayerType.PointLayer)
                {
                    rbContainingObject.Enabled = false;
                    rbDistributeData.Enabled = false;
                    rbHierarchy.Enabled = false;
                    rbMatch.Enabled = true;
                    rbNextLoc.Enabled = false;
                    rbObjectsContained.Enabled = false;
                    rbStreetPoints.Enabled = false;
                }
                else if (_DataTransferHandler.TargetLayer.Type == SymeLor.GeoMarketing.Api.LayerType.MicroDataPolygonLayer)
                {
                    rbContainingObject.Enabled = false;
                    rbDistributeData.Enabled = false;
                    rbHierarchy.Enabled = false;
                    rbMatch.Enabled = true;
                    rbNextLoc.Enabled = false;
                    rbObjectsContained.Enabled = false;
                    if (_DataTransferHandler.TargetLayer.IsOwnerLayerOf(_DataTransferHandler.SourceLayer.Key))
                    {
                        rbHierarchy.Enabled = true;
                    }
                    rbStreetPoints.Enabled = false;
                }
                else
                {
                    rbContainingObject.Enabled = false;
                    rbDistributeData.Enabled = false;
                    rbHierarchy.Enabled = false;
                    rbMatch.Enabled = true;
                    rbNextLoc.Enabled = false;
                    rbObjectsContained.Enabled = false;
                    rbStreetPoints.Enabled = false;
                }
            }
            else
            {
                // Source layer types not handled above allow only column matching.
                rbContainingObject.Enabled = false;
                rbDistributeData.Enabled = false;
                rbHierarchy.Enabled = false;
                rbMatch.Enabled = true;
                rbNextLoc.Enabled = false;
                rbObjectsContained.Enabled = false;
                rbStreetPoints.Enabled = false;
            }
        }

        /// <summary>
        /// Writes each parseable edit straight into the handler. Text that does not parse is
        /// replaced by the stored value. For example, with 2.5 stored, typing "2.5x" puts "2.5"
        /// back in the box, and with NegativeInfinity stored the box is reset to empty.
        /// </summary>
        private void tbMaxDistance_TextChanged(object sender, EventArgs e)
        {
            try
            {
                float distance;
                if (float.TryParse(tbMaxDistance.Text, out distance))
                {
                    _DataTransferHandler.MaxDistance = distance;
                }
                else
                {
                    if (_DataTransferHandler.MaxDistance == float.NegativeInfinity)
                    {
                        this.tbMaxDistance.Text = "";
                    }
                    else
                    {
                        // Assigning Text here raises TextChanged again. The restored text was
                        // produced by ToString, so it parses and stores the same value.
                        this.tbMaxDistance.Text = _DataTransferHandler.MaxDistance.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Copies the controls back into the handler when the wizard leaves the step. The radio
        /// buttons are tested in a fixed order, and if none is checked the stored mode is left as
        /// it was.
        /// </summary>
        private void ConfigureDataTransferCalculation_ValidateStep(object sender, CancelEventArgs e)
        {
            try
            {
                if (rbMatch.Checked)
                {
                    _DataTransferHandler.DataTransferMode = TransferMode.MatchCol;
                }
                else if (rbContainingObject.Checked)
                {
                    _DataTransferHandler.DataTransferMode = TransferMode.ContainingObjects;
                }
                else if (rbDistributeData.Checked)
                {
                    _DataTransferHandler.DataTransferMode = TransferMode.DistributeData;
                }
                else if (rbHierarchy.Checked)
                {
                    _DataTransferHandler.DataTransferMode = TransferMode.Hierarchy;
                }
                else if (rbNextLoc.Checked)
                {
                    _DataTransferHandler.DataTransferMode = TransferMode.NextLocation;
                }
                else if (rbObjectsContained.Checked)
                {
                    _DataTransferHandler.DataTransferMode = TransferMode.ObjectsContained;
                }
                else if (rbStreetPoints.Checked)
                {
                    _DataTransferHandler.DataTransferMode = TransferMode.StreetPoints;
                }

                // The flag is stored even while the checkbox is disabled because another method is
                // selected; a disabled checkbox keeps its Checked value.
                _DataTransferHandler.UseMaxDistance = ckbMaxDistance.Checked;

                // A blank box (whitespace counts as blank) stores the NegativeInfinity marker.
                // Non-blank text that fails to parse leaves the previous MaxDistance in place.
                if (tbMaxDistance.Text.Trim() == "")
                {
                    _DataTransferHandler.MaxDistance = float.NegativeInfinity;
                }
                else
                {
                    float distance;
                    if (float.TryParse(this.tbMaxDistance.Text, out distance))
                    {
                        _DataTransferHandler.MaxDistance = distance;
                    }
                }
            }
            catch (Exception ex)
            {
                // Cancelling keeps the wizard on this step after an unexpected error instead of
                // moving on with a partly written handler.
                e.Cancel = true;
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Shared by several radio buttons. It reads which button is checked rather than using
        /// sender, so the events from the button being cleared and the one being set both give the
        /// same result.
        /// </summary>
        private void rb_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (rbContainingObject.Checked)
                {
                    this.lblDescription.Text = GuiManager.StringTable.Get("DataTransferContainingObjectsDescription");
                }
                else if (rbDistributeData.Checked)
                {
                    this.lblDescription.Text = GuiManager.StringTable.Get("DataTransferDistributeDataDescription");
                }
                else if (rbHierarchy.Checked)
                {
                    this.lblDescription.Text = GuiManager.StringTable.Get("DataTransferHierarchyDescription");
                }
                else if (rbMatch.Checked)
                {
                    this.lblDescription.Text = GuiManager.StringTable.Get("DataTransferMatchColDescription");
                }
                else if (rbNextLoc.Checked)
                {
                    this.lblDescription.Text = GuiManager.StringTable.Get("DataTransferNextLocDescription");
                }
                else if (rbObjectsContained.Checked)
                {
                    this.lblDescription.Text = GuiManager.StringTable.Get("DataTransferObjectsContainedDescription");
                }

                if (rbNextLoc.Checked)
                {
                    this.ckbMaxDistance.Enabled = true;
                    // Changing Enabled does not raise CheckedChanged, so the dependent controls
                    // are updated by a direct call; the null arguments are not read by that
                    // handler.
                    this.ckbMaxDistance_CheckedChanged(this, null);
                }
                else
                {
                    this.ckbMaxDistance.Enabled = false;
                    this.ckbMaxDistance_CheckedChanged(this, null);
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// The distance box and unit label are usable only when the checkbox is both checked and
        /// enabled. Since rb_CheckedChanged enables the checkbox only for rbNextLoc, they stay
        /// disabled for every other method even if the box is ticked.
        /// </summary>
        private void ckbMaxDistance_CheckedChanged(object sender, EventArgs e)
        {
            if (ckbMaxDistance.Checked && ckbMaxDistance.Enabled)
            {
                this.tbMaxDistance.Enabled = true;
                this.lblLengthUnit.Enabled = true;
            }
            else
            {
                this.tbMaxDistance.Enabled = false;
                this.lblLengthUnit.Enabled = false;
            }            
        }
    }
}
