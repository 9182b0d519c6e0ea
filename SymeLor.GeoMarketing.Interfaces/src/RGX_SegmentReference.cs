/*
 * Refers to a segment by a 64-bit offset, a 32-bit length and a direction byte. These are written
 * and read in that order as 13 bytes, matching the packed offsets.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace SymeLor.GeoMarketing.Interfaces
{
	[StructLayout( LayoutKind.Explicit, Pack = 1 )]
	public struct RGX_SegmentReference
	{
		[FieldOffset( 0 )]
		public Int64 Offset;
		[FieldOffset( 8 )]
		public Int32 Length;
		[FieldOffset( 12 )]
		public byte Forward;

		public void WriteTo( System.IO.BinaryWriter bw ) {
			bw.Write( Offset );
			bw.Write( Length );
			bw.Write( Forward );
		}

		static public RGX_SegmentReference ReadFrom( System.IO.BinaryReader br ) {
			RGX_SegmentReference desc;
			desc.Offset=br.ReadInt64();
			desc.Length=br.ReadInt32();
			desc.Forward=br.ReadByte();
			return desc;
		}
	}
}
