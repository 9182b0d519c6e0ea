using System;
using System.Collections.Generic;

using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Backend
{
	public partial class Layout
	{
		/// <summary>
		/// Lets every element of this layout grow the blocks of the map layers that show the
		/// given layer; when a block moved, the layout is stored again with the new offsets.
		/// </summary>
		internal void ReallocMapLayers(Layer layer)
		{
			Dictionary<string, long> updates = new Dictionary<string, long>();
			foreach (ILayoutElement ile in AllElements)
			{
				LayoutElement le = ile as LayoutElement;
				if (le != null)
					le.ReallocMapLayers(layer, updates);
			}
			if (updates.Count > 0)
				Save();
		}
	}
}
