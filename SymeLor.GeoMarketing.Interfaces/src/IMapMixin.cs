/*
 * Declares a map item, found by its metadata key, that can extract objects from a pixel rectangle
 * into a layer.
 */
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Interfaces
{
	public interface IMapMixin : IMapItem
	{
		string MetadataKey { get;  }

		IMapItemGroup RootGroup { get; }

		IProject ProvidingProject { get;  }
		
		void ExtractObjectsTo( ILayer targetLayer, RECTANGLE pixelRect, LayoutDisplayContext ldc );
      string Skin{get;set;}
 	}
}
