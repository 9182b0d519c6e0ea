/*
 * Holds one geocoding hit: its address fields, position, bounding box and three quality scores.
 * CreateEmpty sets ObjectId to -1 and uses an empty bounding box, and leaves every other field at
 * its default.
 */
using System.Drawing;

namespace SymeLor.GeoMarketing.Interfaces
{
	public struct GeocodeResult
	{
		public long ObjectId;
		public string Country;
		public string Street;
		public string HouseNumber;
		public string Postcode;
		public string City;
		public string District;
		public Point GeoPosition;
		public BoundingBox BoundingBox;
		public int CityQuality;
		public int StreetQuality;
		public int AddressQuality;

		public static GeocodeResult CreateEmpty() {
			GeocodeResult gcres=new GeocodeResult();
			gcres.ObjectId=-1;
			gcres.BoundingBox=BoundingBox.CreateEmptyBoundingBox();
			return gcres;
		}
	}
}
