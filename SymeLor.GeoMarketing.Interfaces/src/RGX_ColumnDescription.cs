/*
 * Describes one table column as a fixed-offset binary record. WriteTo and ReadFrom copy the
 * struct's raw memory bytes, so the stream follows the field offsets, including any gaps, in the
 * machine's byte order.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace SymeLor.GeoMarketing.Interfaces
{
	[StructLayout( LayoutKind.Explicit, Pack = 1)]
	public struct RGX_ColumnDescription
	{
		[FieldOffset( 0 )]
		public Int64 DataOffset;
		[FieldOffset( 8 )]
		public Int32 Key;
		[FieldOffset( 12 )]
		public byte Type;		// data type of the column
		[FieldOffset( 13 )]
		public char _NameStart;	// Unicode

		[FieldOffset( 143 )]
		public byte Decimals;	// Display Decimals
		/// <summary>
		/// Length overlaps Decimals at offset 143, so writing either field changes the other.
		/// </summary>
		[FieldOffset( 143 )]
		public Int16 Length;	// for string columns
		[FieldOffset( 145 )]
		public byte Flags;
		[FieldOffset( 146 )]
		public byte AggregationMode;

		[FieldOffset( 151 )]
		public Int32 DisplayWidth;
		[FieldOffset( 155 )]
		public byte Alignment;
		[FieldOffset( 156 )]
		public RGX_FontDescription Font;
		[FieldOffset( 243 )]
		public byte DisplayMode;
		[FieldOffset( 244 )]
		public Int32 PositiveBarColor;
		[FieldOffset( 248 )]
		public Int32 NegativeBarColor;

		[FieldOffset( 252 )]
		public Decimal ColumnSum;
		[FieldOffset( 268 )]
		public Decimal ColumnMinimum;
		[FieldOffset( 284 )]
		public Decimal ColumnMaximum;

		[FieldOffset( 300 )]
		public Int16 PrefixLength;
		[FieldOffset( 302 )]
		public Int16 SuffixLength;
		[FieldOffset( 304 )]
		public Int32 Reserved;

		unsafe public void WriteTo( System.IO.BinaryWriter bw ) {
			fixed( RGX_ColumnDescription* description=&this ) {
				byte* dataptr=(byte*)description;
				// sizeof spans the whole explicit layout, so adding a field past Reserved changes
				// the record size that both methods copy.
				for( int i=0;i < sizeof( RGX_ColumnDescription );i++ ) {
					bw.Write( dataptr[i] );
				}
			}
		}
		static unsafe public RGX_ColumnDescription ReadFrom( System.IO.BinaryReader br ) {
			RGX_ColumnDescription description=new RGX_ColumnDescription();
			byte* dataptr=(byte*)&description;
			for( int i=0;i < sizeof( RGX_ColumnDescription );i++ ) {
				dataptr[i]=br.ReadByte();
			}
			return description;
		}
	}
}
