/*
 * Keeps eleven 64-bit offsets for one layer's data sections. They are written and read as Int64
 * values in declaration order, 88 bytes that match the FieldOffset layout.
 */
using System.IO;
using System.Runtime.InteropServices;

namespace SymeLor.GeoMarketing.Interfaces
{
	[StructLayout( LayoutKind.Explicit, Pack = 1 )]
	public struct RGX_LayerAllocationData
	{
		[FieldOffset( 0 )]
		public long GeoDataOffset;

		[FieldOffset( 8 )]
		public long GeoIndexOffset;

		[FieldOffset( 16 )]
		public long SegmentDataOffset;

		[FieldOffset( 24 )]
		public long SortOrderOffset;

		[FieldOffset( 32 )]
		public long SortIndexOffset;

		[FieldOffset( 40 )]
		public long GeoPointerListOffset;

		[FieldOffset( 48 )]
		public long ObjectKeyOffset;

		[FieldOffset( 56 )]
		public long ObjectKeyIndexOffset;

		[FieldOffset( 64 )]
		public long MapAnchorsOffset;

		[FieldOffset( 72 )]
		public long DistanceMatrixOffset;

		[FieldOffset( 80 )]
		public long HiddenObjectsOffset;

		/// <summary>
		/// The field order here defines the stream format and must stay identical to the order in
		/// ReadFrom.
		/// </summary>
		public void WriteTo( System.IO.BinaryWriter bw ) {
			bw.Write( GeoDataOffset );
			bw.Write( GeoIndexOffset );
			bw.Write( SegmentDataOffset );
			bw.Write( SortOrderOffset );
			bw.Write( SortIndexOffset );
			bw.Write( GeoPointerListOffset );
			bw.Write( ObjectKeyOffset );
			bw.Write( ObjectKeyIndexOffset );
			bw.Write( MapAnchorsOffset );
			bw.Write( DistanceMatrixOffset );
			bw.Write( HiddenObjectsOffset );
		}
		static public RGX_LayerAllocationData ReadFrom( System.IO.BinaryReader br ) {
			// desc is not initialized, so the compiler requires every field to be assigned before
			// the return. A new field therefore needs its own read here and a matching write in
			// WriteTo, or the two methods fall out of step.
			RGX_LayerAllocationData desc;
			desc.GeoDataOffset=br.ReadInt64();
			desc.GeoIndexOffset=br.ReadInt64();
			desc.SegmentDataOffset=br.ReadInt64();
			desc.SortOrderOffset=br.ReadInt64();
			desc.SortIndexOffset=br.ReadInt64();
			desc.GeoPointerListOffset=br.ReadInt64();
			desc.ObjectKeyOffset=br.ReadInt64();
			desc.ObjectKeyIndexOffset=br.ReadInt64();
			desc.MapAnchorsOffset=br.ReadInt64();
			desc.DistanceMatrixOffset=br.ReadInt64();
			desc.HiddenObjectsOffset=br.ReadInt64();
			return desc;
		}
	}
}
