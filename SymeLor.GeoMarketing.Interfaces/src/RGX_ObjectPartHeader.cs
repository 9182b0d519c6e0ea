/*
 * Serializes the header of one object part as a 16-byte bounding box followed by the child count
 * and size, 24 bytes in all. ReadFrom reads them back in the same order.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace SymeLor.GeoMarketing.Interfaces
{
	[StructLayout( LayoutKind.Explicit, Pack = 1 )]
	public struct RGX_ObjectPartHeader
	{
		[FieldOffset( 0 )]
		public RGX_BoundingBox BoundingBox;
		[FieldOffset( 16 )]
		public Int32 ChildCount;
		[FieldOffset( 20 )]
		public Int32 ObjectSize;

		public void WriteTo( System.IO.BinaryWriter bw ) {
			BoundingBox.WriteTo( bw );
			bw.Write( ChildCount );
			bw.Write( ObjectSize );
		}

		static public RGX_ObjectPartHeader ReadFrom( System.IO.BinaryReader br ) {
			RGX_ObjectPartHeader desc;
			desc.BoundingBox=RGX_BoundingBox.ReadFrom( br );
			desc.ChildCount=br.ReadInt32();
			desc.ObjectSize=br.ReadInt32();
			return desc;
		}
	}
}
