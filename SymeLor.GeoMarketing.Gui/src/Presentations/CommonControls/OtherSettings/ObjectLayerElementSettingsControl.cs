/*
 * Shows settings for one or several objects of a map layer, handing most of the work to a
 * CommonLayerElementSettings helper and filling two read-only text boxes with a single object's
 * centroid. The constructor binds the helper to the data viewer and panel. Init shows the settings
 * and then the coordinates, and LayerChanged refreshes them for the stored object key.
 */
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using System.Drawing;

namespace SymeLor.GeoMarketing.Gui.Presentations.CommonControls.OtherSettings
{
    internal partial class ObjectLayerElementSettingsControl : UserControl
    {
        private readonly CommonLayerElementSettings _commonSettings = new CommonLayerElementSettings();

        public ObjectLayerElementSettingsControl()
        {
            InitializeComponent();

            // Without a GuiManager instance the control stops after building its layout, leaving
            // the helper unbound and the text colors at their defaults.
            if (GuiManager.Instance == null)
                return;

            tbLatitude.ForeColor = Color.FromKnownColor(KnownColor.GrayText);
            tbLongtitude.ForeColor = Color.FromKnownColor(KnownColor.GrayText);

            _commonSettings.Init(dataViewer, pnlControlContainer, this);
        }
        public void Init(MapLayer mapLayer, int objectKey)
        {
            if (!_commonSettings.DisplaySettings(mapLayer, objectKey))
                return;

            int objectIndex = mapLayer.Layer.GetObjectIndex(objectKey);
            Point point = mapLayer.Layer.GetObjectCentroid(objectIndex);
            // Centroid coordinates are integers scaled by one million, so X = 12345678 shows as
            // 12.345678; X fills longitude and Y fills latitude.
            tbLongtitude.Text = (point.X / 1000000.0).ToString("f6");
            tbLatitude.Text = (point.Y / 1000000.0).ToString("f6");
        }

        public void Init(MapLayer mapLayer, int[] objectIndices)
        {
            if (!_commonSettings.DisplaySettings(mapLayer, objectIndices))
                return;

            // Only a selection of more than one object clears the coordinates; with one or none
            // the boxes keep their earlier text.
            if (objectIndices != null && objectIndices.Length > 1)
            {
                tbLongtitude.Text = "";
                tbLatitude.Text = "";
            }
        }
        
        public CommonLayerElementSettings CommonSettings { get { return _commonSettings; } }

        public void ApplySettings()
        {
            _commonSettings.ApplySettings();
        }

        public void LayerChanged(Layer layer)
        {
            _commonSettings.DisplaySettingsChanged(layer);
            // An ObjectKey of -1 means no single object is stored, and an index of -1 means the
            // key is no longer in the layer; either way the old coordinates stay.
            if (_commonSettings.MapLayer != null && _commonSettings.ObjectKey != -1)
            {
                int objectIndex = _commonSettings.MapLayer.Layer.GetObjectIndex(_commonSettings.ObjectKey);
                if (objectIndex != -1)
                {
                    var point = _commonSettings.MapLayer.Layer.GetObjectCentroid(objectIndex);
                    tbLongtitude.Text = (point.X / 1000000.0).ToString("f6");
                    tbLatitude.Text = (point.Y / 1000000.0).ToString("f6");
                }
            }
        }

        public void UpdateDirtyState()
        {
            _commonSettings.UpdateDirtyState();
        }

        public bool HasAnyTextboxFocus()
        {
            return tbLongtitude.Focused || tbLatitude.Focused || dataViewer.Focused;
        }
    }
}
