/*
 * Groups nine streams for one layer's data: geometry, geometry index, segments, sort order and
 * sort index, pointers, object keys, key index and map anchors.
 */
namespace SymeLor.GeoMarketing.Interfaces
{
	using System.IO;

	public struct LayerStreamBundle
	{
		public Stream GeoDataStream;
		public Stream GeoIndexStream;
		public Stream SegmentDataStream;
		public Stream SortOrderStream;
		public Stream SortIndexStream;
		public Stream GeoPointerStream;
		public Stream ObjectKeyStream;
		public Stream KeyIndexStream;
		public Stream MapAnchorsStream;
	}
}
