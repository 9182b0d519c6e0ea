/*
 * Holds a layer's object counts, extents, scale limits and flags in a fixed-offset record. WriteTo
 * and ReadFrom copy its raw memory bytes, so the stream layout is exactly the FieldOffset layout
 * in the machine's byte order.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace SymeLor.GeoMarketing.Interfaces
{
	[StructLayout( LayoutKind.Explicit, Pack = 1 )]
	public struct RGX_LayerVariableDescription
	{
		[FieldOffset( 0 )]
		public Int32 PhysicalObjectCount;
		[FieldOffset( 4 )]
		public RGX_BoundingBox BoundingBox;
		[FieldOffset( 20 )]
		public byte _DefaultProjectionStart; // placeholder for RGX_ProjectionDescription

		[FieldOffset( 84 )]
		public SymeLor.GeoMarketing.Shared.RectF ProjectedBoundingBox;
		[FieldOffset( 100 )]
		public byte Flags;
		[FieldOffset( 101 )]
		public Int32 ColumnCount;

		[FieldOffset( 105 )]
		public Int32 LogicalObjectCount;
		[FieldOffset( 109 )]
		public Single MinObjectScale;
		[FieldOffset( 113 )]
		public Single MaxObjectScale;
		[FieldOffset( 117 )]
		public Single MinLabelScale;
		[FieldOffset( 121 )]
		public Single MaxLabelScale;

		[FieldOffset( 125 )]
		public Int32 SegmentPointCount;
		[FieldOffset( 129 )]
		public byte Reserved1;
		[FieldOffset( 130 )]
		public Int16 Reserved2;
		[FieldOffset( 132 )]
		public Int32 Reserved3;

		unsafe public void WriteTo( System.IO.BinaryWriter bw ) {
			fixed( RGX_LayerVariableDescription* description=&this ) {
				byte* dataptr=(byte*)description;
				for( int i=0;i < sizeof( RGX_LayerVariableDescription );i++ ) {
					bw.Write( dataptr[i] );
				}
			}
		}
		static unsafe public RGX_LayerVariableDescription ReadFrom( System.IO.BinaryReader br ) {
			// ReadByte throws EndOfStreamException if the stream ends before every byte of the
			// record has been filled.
			RGX_LayerVariableDescription description=new RGX_LayerVariableDescription();
			byte* dataptr=(byte*)&description;
			for( int i=0;i < sizeof( RGX_LayerVariableDescription );i++ ) {
				dataptr[i]=br.ReadByte();
			}
			return description;
		}
	}
}
