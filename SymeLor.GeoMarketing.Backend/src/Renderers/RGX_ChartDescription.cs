/*
 * Maps a fixed-layout binary chart description record byte for byte onto a packed struct. ReadFrom
 * fills a new instance from a BinaryReader, and WriteTo writes the instance back out with the same
 * byte loop. Because raw memory is copied, multi-byte fields keep the host machine's byte order.
 */
using System;
using System.Runtime.InteropServices;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Backend.Renderers
{
	[StructLayout(LayoutKind.Explicit, Pack = 1)]
	internal struct RGX_ChartDescription
	{
		[FieldOffset(0)] public Int16 ChartType;

		[FieldOffset(2)] public byte CompareType;

		[FieldOffset(3)] public byte SizeFixation;

		/// <summary>
		/// Pack = 1 with explicit offsets leaves no padding, so this float starts at byte 4 rather
		/// than being realigned.
		/// </summary>
		[FieldOffset(4)] public float MaximumChartSize;

		[FieldOffset(8)] public float UnitsPerCube;

		[FieldOffset(12)] public byte Alignment;

		[FieldOffset(13)] public byte FaceDirection;

		[FieldOffset(14)] public byte LabelType;

		[FieldOffset(15)] public byte LabelPosition;

		[FieldOffset(16)] public RGX_FontDescription LabelFont;

		/// <summary>
		/// Offsets after LabelFont reserve 87 bytes for the font block, so LabelAngle sits at byte
		/// 103.
		/// </summary>
		[FieldOffset(16 + 87)] public float LabelAngle;

		[FieldOffset(16 + 91)] public byte ScaleFontWithChart;

		[FieldOffset(16 + 92)] public byte DrawBase;

		[FieldOffset(16 + 93)] public float ExplosionFactor;

		[FieldOffset(16 + 97)] public Int32 ColumnCount;

		[FieldOffset(16 + 101)] public Int32 BrushCount;

		[FieldOffset(16 + 105)] public Int32 SymbolCount;

		public static unsafe RGX_ChartDescription ReadFrom(System.IO.BinaryReader br)
		{
			// A local struct is already fixed in memory, so its address can be taken without a
			// fixed block.
			RGX_ChartDescription ints = new RGX_ChartDescription();

			byte* ptr = (byte*)&ints;
			for (Int32 i = 0; i < sizeof (RGX_ChartDescription); i++) {
				// ReadByte throws EndOfStreamException if the stream ends before the whole struct
				// has been filled.
				ptr[i] = br.ReadByte();
			}

			return ints;
		}

		public unsafe void WriteTo(System.IO.BinaryWriter bw)
		{
			// Taking the address of this inside a struct needs fixed, because the instance may
			// live in movable memory.
			fixed (RGX_ChartDescription* pThis = &this) {
				byte* ptr = (byte*)pThis;
				for (Int32 i = 0; i < sizeof (RGX_ChartDescription); i++) {
					bw.Write(ptr[i]);
				}
			}
		}
	}
}
