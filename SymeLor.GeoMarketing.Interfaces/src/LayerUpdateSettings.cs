/*
 * Bundles the old and new layer arrays with an array of int-to-int dictionaries, all set by one
 * constructor.
 */
using System.Collections.Generic;

namespace SymeLor.GeoMarketing.Interfaces
{
	public struct LayerUpdateSettings
	{
		public ILayer[] OldLayers;
		public ILayer[] NewLayers;
		public Dictionary<int,int>[] ColKeys;

		public LayerUpdateSettings( ILayer[] oldLayers, ILayer[] newLayers, Dictionary<int, int>[] colKeys ) {
			this.OldLayers=oldLayers;
			this.NewLayers=newLayers;
			this.ColKeys=colKeys;
		}
	}
}
