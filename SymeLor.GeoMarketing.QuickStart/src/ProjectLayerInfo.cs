/*
 * Pairs a Layer with whether it was already locally open when the pair was created.
 */
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.RegioControls;
using SymeLor.GeoMarketing.Interfaces;
using Infragistics.Win.UltraWinToolbars;
using System.Drawing.Text;

namespace SymeLor.GeoMarketing.QuickStart
{
	struct ProjectLayerInfo
	{
		public bool WasLoaded;
		public Layer Layer;

		public ProjectLayerInfo (Layer layer)
		{
			// Snapshot taken once here; later changes to IsLocalOpen are not reflected.
			this.WasLoaded = layer.IsLocalOpen;
			this.Layer = layer;
		}
	}
}
