/*
 * Holds the fixed header of one geo object and serializes it field by field. The order is index,
 * size, centroid X and Y, a 16-byte bounding box, child count, lock byte and the reserved fields,
 * 44 bytes in all, matching the declared offsets.
 */
using System;
using System.IO;
using System.Drawing;
using System.Runtime.InteropServices;

namespace SymeLor.GeoMarketing.Interfaces
{
	[StructLayout( LayoutKind.Explicit, Pack = 1 )]
	public struct RGX_GeoObjectHeader
	{
		[FieldOffset( 0 )]
		public Int32 ObjectIndex;
		[FieldOffset( 4 )]
		public Int32 ObjectSize;
		[FieldOffset( 8 )]
		public Point Centroid;
		[FieldOffset( 16 )]
		public RGX_BoundingBox BoundingBox;
		[FieldOffset( 32 )]
		public Int32 ChildCount;
		[FieldOffset( 36 )]
		public byte AggregationLocked;
		[FieldOffset( 37 )]
		public byte Reserved1;
		[FieldOffset( 38 )]
		public Int16 Reserved2;
		[FieldOffset( 40 )]
		public Int32 Reserved3;

		public void WriteTo( System.IO.BinaryWriter bw ) {
			bw.Write( ObjectIndex );
			bw.Write( ObjectSize );
			// The Point is written as two Int32 values, X before Y, filling offsets 8 through 15.
			bw.Write( Centroid.X );
			bw.Write( Centroid.Y );
			BoundingBox.WriteTo( bw );
			bw.Write( ChildCount );
			bw.Write( AggregationLocked );
			bw.Write( Reserved1 );
			bw.Write( Reserved2 );
			bw.Write( Reserved3 );
		}

		/// <summary>
		/// ReadFrom must consume fields in exactly WriteTo's order, since reordering either one
		/// shifts every later field in the stream.
		/// </summary>
		static public RGX_GeoObjectHeader ReadFrom( System.IO.BinaryReader br ) {
			RGX_GeoObjectHeader desc=new RGX_GeoObjectHeader();
			desc.ObjectIndex=br.ReadInt32();
			desc.ObjectSize=br.ReadInt32();
			desc.Centroid.X=br.ReadInt32();
			desc.Centroid.Y=br.ReadInt32();
			desc.BoundingBox=RGX_BoundingBox.ReadFrom( br );
			desc.ChildCount=br.ReadInt32();
			desc.AggregationLocked=br.ReadByte();
			desc.Reserved1=br.ReadByte();
			desc.Reserved2=br.ReadInt16();
			desc.Reserved3=br.ReadInt32();
			return desc;
		}
	}
}
