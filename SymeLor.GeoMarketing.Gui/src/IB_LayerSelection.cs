/*
 * Holds one selection for a layer: the layer and the selection type are fixed at construction, and
 * only the display name can be changed later.
 */
using System.Text;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// A data structure for layer selections in the infrabrowser.
    /// </summary>
    class IB_LayerSelection
    {
        private string _Name = "";
        private Layer _Layer;
        private LayerSelectionType _SelectionType;

        public IB_LayerSelection(Layer layer, LayerSelectionType lst, string name)
        {
            _Layer = layer;
            _SelectionType = lst;
            _Name = name;
        }


        public Layer Layer
        {
            get { return _Layer; }
        }

        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        public LayerSelectionType SelectionType
        {
            get { return _SelectionType; }
        }



        internal string CreateDefaultName()
        {
            // Builds a localized name from the layer's name through the "ibDefaultSelectionName"
            // resource. It needs a non-null layer and does not assign the result to Name.
            return InfoBrowserControl.GetString("ibDefaultSelectionName", _Layer.Name);
        }
    }
}
