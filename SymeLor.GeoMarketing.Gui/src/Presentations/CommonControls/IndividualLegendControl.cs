/*
 * Lets the user edit a map layer's legend text, which is kept in the layer's metadata. Init fills
 * the text box from the "LayerLegendName" entry, or from the layer name when that entry is
 * missing. SetText writes the box back under that key and also under a culture-specific key. Init
 * has to run before SetText, or the box will not hold the existing text.
 */
using System;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.Presentations.CommonControls
{
    /// <summary>
    /// Element of a legend creator that allows entering an individual legend text for a map layer.
    /// </summary>
    public partial class IndividualLegendControl : UserControl
    {
        /// <summary>Entered individual legend text</summary>
        public string LegendText
        {
            // Reads the text box each time it is called, so it returns whatever the user has typed
            // so far.
            get
            {
                return this.tbLegendText.Text;
            }
        }

        public IndividualLegendControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Called by LegendCreator.
        /// </summary>
        public void Init(MapLayer mapLayer)
        {
            // Only the plain key is read here; the culture-specific key that SetText also writes
            // is not consulted.
            if (mapLayer.Layer.Metadata.ContainsKey("LayerLegendName"))
            {
                this.tbLegendText.Text = (string)mapLayer.Layer.Metadata["LayerLegendName"];
            }
            else
            {
                this.tbLegendText.Text = mapLayer.Layer.Name;
            }
        }

        /// <summary>
        /// Called by LegendCreator.
        /// </summary>
        internal void SetText(MapLayer mapLayer)
        {
            if (mapLayer.Layer.Metadata.ContainsKey("LayerLegendName"))
            {
                // The ContainsKey check chooses between overwriting and adding, so the entry
                // exists afterwards in both cases.
                mapLayer.Layer.Metadata["LayerLegendName"] = this.tbLegendText.Text;
            }
            else
            {
                mapLayer.Layer.Metadata.Add("LayerLegendName", this.tbLegendText.Text);
            }

            // The key gets ":" and the lowercased culture appended, e.g. culture "de-DE" gives
            // "LayerLegendName:de-de".
            if (mapLayer.Layer.Metadata.ContainsKey("LayerLegendName" + ":" + GuiComponentAccessor.Instance.RegioApplication.Settings.Culture.ToLower()))
            {
                mapLayer.Layer.Metadata["LayerLegendName" + ":" + GuiComponentAccessor.Instance.RegioApplication.Settings.Culture.ToLower()] = this.tbLegendText.Text;
            }
            else
            {
                mapLayer.Layer.Metadata.Add("LayerLegendName" + ":" + GuiComponentAccessor.Instance.RegioApplication.Settings.Culture.ToLower(), this.tbLegendText.Text);
            }
        }
    }
}
