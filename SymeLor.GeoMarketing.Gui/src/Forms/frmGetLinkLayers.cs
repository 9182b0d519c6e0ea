#region USING NAMESPACES
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
#endregion

namespace SymeLor.GeoMarketing.Gui.Forms
{
    /// <summary>
    /// List of layers in a link module, which organises data in multiple linked layers.
    /// </summary>
    partial class frmGetLinkLayers : DefaultModalFormBase
    {
        #region PROPERTIES
        /// <summary>
        /// The selected layers
        /// </summary>
        public Layer[] SelectedLayers
        {
            get
            {
                // The order follows the list box selection; an empty selection gives an empty
                // array.
                Layer[] layers = new Layer[lbLayers.SelectedItems.Count];
                for (int i = 0; i < lbLayers.SelectedItems.Count; i++)
                {
                    layers[i] = (Layer)lbLayers.SelectedItems[i];
                }
                return layers;
            }
        }

        /// <summary>
        /// The number of layers.
        /// </summary>
        public int ItemCount { get { return lbLayers.Items.Count; } }
        #endregion

        #region CONSTRUCTOR
        /// <summary>
        /// Constructor, initiates the list. Layers in the linked module, that follow the rules for links, are shown in the constructor. Each layer is a possible link.
        /// </summary>
        /// <param name="layer">The linked layer, listed are all other candidates in this module.</param>
        /// <param name="usedLayers">Layers, that have an already defined link, are not shown.</param>
        public frmGetLinkLayers(Layer layer, Layer[] usedLayers)
        {
            InitializeComponent();

            // Candidates come from frmGetLinkConfig.GetDataLayers; layers already in usedLayers
            // are left out so no link is defined twice. usedLayers must not be null, since
            // Array.IndexOf throws on null.
            Layer[] layers = frmGetLinkConfig.GetDataLayers(layer);
            for (int i = 0; i < layers.Length; i++)
            {
                if (Array.IndexOf(usedLayers, layers[i]) < 0)
                    lbLayers.Items.Add(layers[i]);
            }
        }
        #endregion
    }
}
