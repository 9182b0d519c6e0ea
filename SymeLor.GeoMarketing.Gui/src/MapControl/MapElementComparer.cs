/*
 * Orders map elements ascending by ElementIndex for non-generic sorting, and equal indices give 0.
 * An argument that is not a MapElement makes the cast throw.
 */
namespace SymeLor.GeoMarketing.Gui.MapControl
{
	internal class MapElementComparer : System.Collections.IComparer
	{
		public MapElementComparer()
		{
		}

		public int Compare(object x, object y)
		{
			SymeLor.GeoMarketing.Api.MapElement oX = (SymeLor.GeoMarketing.Api.MapElement)x;
			SymeLor.GeoMarketing.Api.MapElement oY = (SymeLor.GeoMarketing.Api.MapElement)y;

			if(oX.ElementIndex == oY.ElementIndex)
				return 0;

			if(oX.ElementIndex > oY.ElementIndex)
				return 1;

			return -1;
		}
	}
}
