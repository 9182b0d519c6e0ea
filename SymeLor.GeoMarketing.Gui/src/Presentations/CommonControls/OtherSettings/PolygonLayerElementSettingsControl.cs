/*
 * Shows settings of selected polygon objects. Limit boxes, label position and angle, and a data
 * viewer are handed to a shared CommonLayerElementSettings. This control itself computes the
 * selection's geographic length and, when the area box is checked, its area, and writes them with
 * three decimals into read-only boxes. Init lets the shared settings display first and computes
 * length and area only when that reports success. Toggling the check box recomputes the area from
 * the shared settings' current MapLayer selection.
 */
using System;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui.Presentations.CommonControls.OtherSettings
{
    internal partial class PolygonLayerElementSettingsControl : UserControl
    {
        private CommonLayerElementSettings _commonSettings = new CommonLayerElementSettings();

        public PolygonLayerElementSettingsControl()
        {
            InitializeComponent();

            // In the designer no GuiManager exists, so the colouring, event wiring and
            // registration below are skipped.
            if (GuiManager.Instance == null) // for designer
                return;
            // Length and area are shown greyed and area starts unchecked, so no area is computed
            // until the user asks for it.
            tbScope.ForeColor = System.Drawing.SystemColors.GrayText;
            tbArea.ForeColor = System.Drawing.SystemColors.GrayText;
            ckbArea.Checked = false;
            lblAreaUnits.Enabled = false;
            // The handler is attached after Checked is set to false, so that assignment cannot
            // trigger an area calculation.
            ckbArea.CheckedChanged += new EventHandler(handle_ckbArea_CheckedChanged);
            _commonSettings.InitLimitControls(tbEast, tbWest, tbNorth, tbSouth);
            _commonSettings.InitLabelControls(tbLabelLat, tbLabelLong, nudLabelAngle);
           
            _commonSettings.Init(dataViewer, pnlControlContainer, this);
        }
        
        /// <summary>
        /// The three progress steps 200, 400 and 400 add up to the Progress maximum of 1000. A
        /// large selection moves to 200 at start, 600 after the common display and 1000 after the
        /// length is computed.
        /// </summary>
        public void Init(MapLayer mapLayer, int[] objectIndices)
        {
            var isProgressNecessary = objectIndices != null && objectIndices.Length > 50;
            var addLengthStep = 200;
            var addAreaStep = 400;
            var endStep = 400;

            var progress = isProgressNecessary ? new Progress("0", 0, 1000, 0) : null;
            if (isProgressNecessary)
            {
                progress.Text = GuiStrings.Progress_CalcDataOfSelectedObjects;
                progress.UseText = true;
                progress.CanCancel = false;
                GuiManager.Instance.ProgressStart(progress);
                progress.IncreaseValue(addLengthStep);
                GuiManager.Instance.ProgressStep(progress);
            }
            try
            {
                // When the common display reports false, length and area are left as they were.
                // The finally block still resets any progress.
                if (!_commonSettings.DisplaySettings(mapLayer, objectIndices))
                    return;

                if (isProgressNecessary)
                {
                    progress.IncreaseValue(addAreaStep);
                    GuiManager.Instance.ProgressStep(progress);
                }
                
                // A null index array shows only the common settings and leaves the length and area
                // boxes untouched.
                if (null != objectIndices)
                {
                    double length = 0, area = 0;

                    length = mapLayer.Layer.GetGeoLength(objectIndices);
                    if (isProgressNecessary)
                    {
                        progress.IncreaseValue(endStep);
                        GuiManager.Instance.ProgressStep(progress);
                    }

                    tbScope.Text = length.ToString("f3");
                    // Area is computed only on request. Otherwise the box is cleared so a stale
                    // value is not shown beside a new length.
                    if (ckbArea.Checked)
                    {
                        area = mapLayer.Layer.GetGeoArea(objectIndices);
                        tbArea.Text = area.ToString("f3");
                    }
                    else
                        tbArea.Text = "";
                    
                }
            }
            catch (Exception ex)
            {
                // Both result boxes are cleared before the error is reported, so they never show
                // values from a previous selection.
                tbScope.Text = "";
                tbArea.Text = "";
                GuiTools.HandleUnexpectedException(this, ex);
            }
            finally
            {
                if (isProgressNecessary)
                    GuiManager.Instance.ProgressReset(progress);
            }
        }

        public CommonLayerElementSettings CommonSettings
        {
            get
            {
                return _commonSettings;
            }
        }
        
        public void ApplySettings()
        {
            _commonSettings.ApplySettings();
        }

        public void LayerChanged(Layer layer)
        {
            _commonSettings.DisplaySettingsChanged(layer);
        }

        public void UpdateDirtyState()
        {
            _commonSettings.UpdateDirtyState();
        }

        public bool HasAnyTextboxFocus()
        {
            return tbScope.Focused || tbArea.Focused || tbNorth.Focused || tbSouth.Focused || tbEast.Focused || tbWest.Focused || tbLabelLong.Focused || tbLabelLat.Focused || nudLabelAngle.Focused || dataViewer.Focused;
        }

        /// <summary>
        /// Unchecking clears the area. Checking computes the area of only the first selected index
        /// of the shared MapLayer, while Init passes all given indices. Any exception leaves the
        /// box as it was.
        /// </summary>
        private void handle_ckbArea_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (!ckbArea.Checked)
                {
                    tbArea.Text = "";
                    return;
                }

                var selObjectIndices = _commonSettings.MapLayer.Layer.SelectedIndices;
                // With no selection the box keeps its current text.
                if (selObjectIndices == null ||
                   selObjectIndices.Length == 0)
                    return;

                var selObjectIndex = new int[] { selObjectIndices[0] };

                double area = 0;

                area = _commonSettings.MapLayer.Layer.GetGeoArea(selObjectIndex);
                tbArea.Text = area.ToString("f3");
            }
            catch
            {
            }
        }
    }
}
