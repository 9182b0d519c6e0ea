/*
 * Describes one tile by its bounding box, a 64-bit offset, its first object index, its object
 * count and a reserved value. They are serialized in that order as 40 bytes that match the
 * FieldOffset layout.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace SymeLor.GeoMarketing.Interfaces
{
	[StructLayout( LayoutKind.Explicit, Pack = 1 )]
	public struct RGX_TileDescription
	{
		[FieldOffset( 0 )]
		public RGX_BoundingBox BoundingBox;
		[FieldOffset( 16 )]
		public Int64 Offset;
		[FieldOffset( 24 )]
		public Int32 FirstObjectIndex;
		[FieldOffset( 28 )]
		public Int32 ObjectCount;
		[FieldOffset( 32 )]
		public Int64 Reserved;

		public void WriteTo( System.IO.BinaryWriter bw ) {
			BoundingBox.WriteTo( bw );
			bw.Write( Offset );
			bw.Write( FirstObjectIndex );
			bw.Write( ObjectCount );
			bw.Write( Reserved );
		}
		static public RGX_TileDescription ReadFrom( System.IO.BinaryReader br ) {
			// No size or marker is stored, so ReadFrom and WriteTo must keep the same field
			// sequence.
			RGX_TileDescription desc=new RGX_TileDescription();
			desc.BoundingBox=RGX_BoundingBox.ReadFrom( br );
			desc.Offset=br.ReadInt64();
			desc.FirstObjectIndex=br.ReadInt32();
			desc.ObjectCount=br.ReadInt32();
			desc.Reserved=br.ReadInt64();
			return desc;
		}
	}
}
