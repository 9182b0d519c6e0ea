/*
 * Geo object whose coordinates can also be read as segment descriptions, for all parts at once or
 * for one part index.
 */
namespace SymeLor.GeoMarketing.Interfaces
{
	using SymeLor.GeoMarketing.Shared;
	using System.Drawing;

	public interface ISegmentedGeoObject : IGeoObject
	{
		Point[] GetSegment(long offset, int length);
		SGO_SegmentDescription[][] GetSegmentedCoords();
		SGO_SegmentDescription[] GetSegmentedCoords(int partIndex);
	}
}
