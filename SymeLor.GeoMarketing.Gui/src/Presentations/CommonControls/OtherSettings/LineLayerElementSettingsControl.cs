/*
 * Displays settings for one or several line objects of a map layer and adds their geographic
 * length. Bounds, label position and angle, the data viewer, applying changes and dirty tracking
 * all go to a shared CommonLayerElementSettings instance. The constructor hands the designer
 * controls to that helper. Init then fills them for a single object key or a set of indices, and
 * the remaining public methods pass straight through to the helper.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.Presentations.CommonControls.OtherSettings
{
	internal partial class LineLayerElementSettingsControl : UserControl
	{
		readonly CommonLayerElementSettings _commonSettings = new CommonLayerElementSettings();

		public LineLayerElementSettingsControl()
		{
			InitializeComponent();

            // Without a GuiManager instance, only the designer layout is built and no controls are
            // handed to the helper.
            if (GuiManager.Instance == null)
                return;

			tbLength.ForeColor     = SystemColors.GrayText;
			_commonSettings.InitLimitControls(tbEast, tbWest, tbNorth, tbSouth);
			_commonSettings.InitLabelControls(tbLabelLat, tbLabelLong, nudLabelAngle);
			_commonSettings.Init(dataViewer, pnlControlContainer, this);
		}

		public void Init(MapLayer mapLayer, int objectKey)
		{
			// If the helper cannot display the object, the length box keeps whatever text it had
			// before.
			if (!_commonSettings.DisplaySettings(mapLayer, objectKey))
				return;
		
			// The length lookup takes an index rather than a key, and "f3" shows three decimals,
			// so 12.3456 becomes 12.346.
			var index      = mapLayer.Layer.GetObjectIndex(objectKey);
			tbLength.Text = mapLayer.Layer.GetGeoLength(index).ToString("f3");
		}


		public void Init(MapLayer mapLayer, int[] objectIndices)
		{
            // Progress is shown only for more than 50 objects. The value climbs by 200, 400 and
            // 300 toward the maximum of 1000.
            var useProgress = (objectIndices != null && objectIndices.Length > 50);
            var progress = useProgress ? new SymeLor.GeoMarketing.Shared.Progress("0", 0, 1000, 0) : null;
            if (useProgress)
            {
                progress.Text = GuiStrings.Progress_CalcDataOfSelectedObjects;
                progress.UseText = true;
                progress.CanCancel = false;
                SymeLor.GeoMarketing.Gui.GuiManager.Instance.ProgressStart(progress);
                progress.IncreaseValue(200);
                SymeLor.GeoMarketing.Gui.GuiManager.Instance.ProgressStep(progress);
            }

            try
            {
                // Returning here still runs the finally block, so a started progress is always
                // reset.
                if (!_commonSettings.DisplaySettings(mapLayer, objectIndices))
                    return;

                if (useProgress)
                {
                    progress.IncreaseValue(400);
                    SymeLor.GeoMarketing.Gui.GuiManager.Instance.ProgressStep(progress);
                }

                // With null indices the length box is left untouched.
                if (objectIndices != null)
                {
                    var length = 0.0;
                    if (useProgress)
                    {
                        progress.IncreaseValue(300);
                        SymeLor.GeoMarketing.Gui.GuiManager.Instance.ProgressStep(progress);
                    }
                    length = mapLayer.Layer.GetGeoLength(objectIndices);

                    tbLength.Text = length.ToString("f3");
                }
            }
            catch (Exception ex)
            {
                // Clearing the length keeps a stale value from standing beside settings that
                // failed to load.
                tbLength.Text = string.Empty;
                GuiTools.HandleUnexpectedException(this, ex);
            }
            finally
            {
                if (useProgress)
                    SymeLor.GeoMarketing.Gui.GuiManager.Instance.ProgressReset(progress);
            }
		}

		public CommonLayerElementSettings CommonSettings
		{
			get { return _commonSettings; }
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
	        // The read-only length box and the data viewer count as well.
	        return tbLength.Focused ||
	               tbNorth.Focused ||
                   tbSouth.Focused ||
                   tbEast.Focused ||
                   tbWest.Focused ||
                   tbLabelLong.Focused ||
                   tbLabelLat.Focused ||
                   nudLabelAngle.Focused ||
                   dataViewer.Focused;
	    }
	}
}
