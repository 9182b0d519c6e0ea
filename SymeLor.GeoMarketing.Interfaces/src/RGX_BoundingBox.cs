/*
 * Stores a bounding box as four 32-bit ints in a fixed 16-byte layout and converts it to and from
 * BoundingBox. It writes and reads the fields in West, South, East, North order.
 */
using System.IO;
using System.Runtime.InteropServices;

namespace SymeLor.GeoMarketing.Interfaces
{
	[StructLayout(LayoutKind.Explicit, Pack = 1)]
	public struct RGX_BoundingBox
	{
		[FieldOffset(0)] public int West;
		[FieldOffset(4)] public int South;
		[FieldOffset(8)] public int East;
		[FieldOffset(12)] public int North;

		public RGX_BoundingBox( BoundingBox bbox ) {
			// An empty box is stored inverted, with West above East, and ToBoundingBox detects
			// this to return an empty box again.
			if( bbox.IsEmpty() ) {
				West=int.MaxValue;
				East=int.MinValue;
				South=int.MaxValue;
				North=int.MinValue;
			} else {
				if( bbox.SmallerFromBack ) {
					West=bbox.BackWest;
					South=bbox.South;
					East=bbox.BackEast;
					North=bbox.North;
				} else {
					West=bbox.West;
					South=bbox.South;
					East=bbox.East;
					North=bbox.North;
				}
			}
		}
		public BoundingBox ToBoundingBox() {
			if( West > East )
				return BoundingBox.CreateEmptyBoundingBox();
			// West 170000000 with East 190000000 runs past 180000000, so the result spans
			// -180000000..180000000 and keeps the raw extent as the trailing pair. A negative West
			// gives a trailing 0..360000000 pair instead.
			if( East > 180000000 ) {
				return new BoundingBox( -180000000, South, 180000000, North, West, East );
			}
			if( West < 0 ) {
				return new BoundingBox( West, South, East, North, 0, 360000000 );
			}
			return new BoundingBox( West, South, East, North, West, East );
		}
		public void WriteTo( System.IO.BinaryWriter bw ) {
			bw.Write( West );
			bw.Write( South );
			bw.Write( East );
			bw.Write( North );
		}
		static public RGX_BoundingBox ReadFrom( System.IO.BinaryReader br ) {
			RGX_BoundingBox bbox;
			bbox.West=br.ReadInt32();
			bbox.South=br.ReadInt32();
			bbox.East=br.ReadInt32();
			bbox.North=br.ReadInt32();
			return bbox;
		}
	}
}
