/*
 * Shows and edits the settings of one or more selected point objects by handing its position,
 * label and data-viewer controls to a shared CommonLayerElementSettings, which does the
 * displaying, applying and dirty-state work. The constructor registers the controls with that
 * object once. Afterwards a caller fills the view through one of the two Init overloads.
 * ApplySettings, LayerChanged and UpdateDirtyState pass straight through to the shared object.
 */
using System;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui.Presentations.CommonControls.OtherSettings
{
    internal partial class PointLayerElementSettingsControl : UserControl
    {
        private CommonLayerElementSettings _commonSettings = new CommonLayerElementSettings();

        public PointLayerElementSettingsControl()
        {
            InitializeComponent();

            // Without a GuiManager instance, as when the designer builds the control, the controls
            // are left unregistered and the shared settings stay unwired.
            if (GuiManager.Instance == null) // for designer
                return;

            _commonSettings.InitPointPositionControls(tbLatitude, tbLongtitude);
            _commonSettings.InitLabelControls(tbLabelLat, tbLabelLong, nudLabelAngle);
            
            _commonSettings.Init(dataViewer, pnlControlContainer, this);
        }

        

        /// <summary>
        /// Single-object variant: no progress display, and any exception from the display is
        /// reported through GuiTools instead of propagating.
        /// </summary>
        public void Init(MapLayer mapLayer, int objectKey)
        {
            try
            {
                _commonSettings.DisplaySettings(mapLayer, objectKey);
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }
        

        /// <summary>
        /// Selections of more than 50 objects get a progress display. For example, 51 indices start
        /// it and move it to 400 of 1000 before the display work. It is reset in finally, so a
        /// throwing display still clears it.
        /// </summary>
        public void Init(MapLayer mapLayer, int[] objectIndices)
        {
            var isProgressNecessary = objectIndices != null && objectIndices.Length > 50;

            // Progress stays null for small or null selections, so every use below is guarded by
            // the same flag.
            var progress = isProgressNecessary ? new Progress("0", 0, 1000, 0) : null;
            if (isProgressNecessary)
            {
                progress.Text = GuiStrings.Progress_CalcDataOfSelectedObjects;
                progress.UseText = true;
                progress.CanCancel = false;
                GuiManager.Instance.ProgressStart(progress);
                progress.IncreaseValue(400);
                GuiManager.Instance.ProgressStep(progress);
            }
            try
            {
                _commonSettings.DisplaySettings(mapLayer, objectIndices);
            }
            catch (Exception ex)
            {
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

        /// <summary>
        /// Counts the angle box and the data viewer as well as the text boxes, so a focused data
        /// viewer also returns true.
        /// </summary>
        public bool HasAnyTextboxFocus()
        {
            return tbLongtitude.Focused || tbLatitude.Focused || tbLabelLong.Focused || tbLabelLat.Focused || nudLabelAngle.Focused || dataViewer.Focused;
        }

        
    }
}
