using System.Management;

using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard
{
    /// <summary>
    /// utility class to simply combo box population
    /// </summary>
    class DefaultLayerWrapper
    {
        /// <summary>
        /// encapsulated layer
        /// </summary>
        SymeLor.GeoMarketing.Api.Layer _Layer = null;

        /// <summary>
        /// Gets the encapsulated layer
        /// </summary>
        public Layer Layer
        {
            get { return _Layer; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultLayerWrapper"/> class.
        /// </summary>
        public DefaultLayerWrapper(SymeLor.GeoMarketing.Api.Layer layer)
        {
            // The wrapper keeps a reference to the layer as given; null is accepted.
            _Layer = layer;
        }

        /// <summary>
        /// Returns the encapsulated layer as a string.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The null check keeps ToString usable for a wrapper built without a layer; the combo
            // box then shows the localized text with an empty name.
            return GuiManager.StringTable.Get("DefaultLayerWrapper", (_Layer == null ? "" : _Layer.Name));
        }
    }

}
