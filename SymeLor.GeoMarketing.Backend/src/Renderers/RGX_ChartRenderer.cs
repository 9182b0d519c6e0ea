/*
 * Maps the chart renderer's legend settings onto a packed, explicitly laid-out struct so they can
 * be copied to or from a stream as raw bytes. WriteTo and ReadFrom copy the same sizeof-length
 * span in the same order, so a value written by one is restored by the other.
 */
using System;
using System.Runtime.InteropServices;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Backend.Renderers
{
	[StructLayout(LayoutKind.Explicit, Pack = 1)]
	internal struct RGX_ChartRenderer
	{
		[FieldOffset(0)] public byte PartialChartCount;

		[FieldOffset(1)] public byte DrawObjectOutlines;

		[FieldOffset(2)] public byte AdjustLegendAutomatically;

		[FieldOffset(3)] public Int32 LegendTitleLength;

		[FieldOffset(7)] public Int32 LegendSubtitleLength;

		/// <summary>
		/// The three font blocks sit back to back at 87-byte strides, starting at bytes 11, 98 and
		/// 185.
		/// </summary>
		[FieldOffset(11)] public RGX_FontDescription LegendTitleFont;

		[FieldOffset(11 + 1*87)] public RGX_FontDescription LegendSubtitleFont;

		[FieldOffset(11 + 2*87)] public RGX_FontDescription LegendItemFont;

		public unsafe void WriteTo(System.IO.BinaryWriter bw)
		{
			fixed (RGX_ChartRenderer* pThis = &this) {
				byte* ptr = (byte*)pThis;
				for (Int32 i = 0; i < sizeof (RGX_ChartRenderer); i++) {
					bw.Write(ptr[i]);
				}
			}
		}

		public static unsafe RGX_ChartRenderer ReadFrom(System.IO.BinaryReader br)
		{
			RGX_ChartRenderer ints = new RGX_ChartRenderer();

			byte* ptr = (byte*)&ints;
			for (Int32 i = 0; i < sizeof (RGX_ChartRenderer); i++) {
				// The stream must supply sizeof(RGX_ChartRenderer) bytes, or ReadByte throws
				// partway through.
				ptr[i] = br.ReadByte();
			}

			return ints;
		}
	}
}
