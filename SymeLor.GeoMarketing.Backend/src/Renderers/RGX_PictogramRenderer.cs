/*
 * Stores pictogram and legend settings as one fixed-layout record and copies it raw to and from a
 * stream. WriteTo and ReadFrom move exactly sizeof bytes in memory order, so both ints use the
 * host byte order.
 */
using SymeLor.GeoMarketing.Interfaces;
using System.IO;
using System.Drawing.Text;
using System.Runtime.InteropServices;

namespace SymeLor.GeoMarketing.Backend.Renderers
{
    /// <summary>
    /// Pack = 1 with explicit offsets fixes where every field lies, which the raw byte copy relies
    /// on.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
	internal unsafe struct RGX_PictogramRenderer
	{
		[FieldOffset(0)]
		public int PictogramCount;

		[FieldOffset(4)]
		public byte DrawObjects;

		[FieldOffset(5)]
		public byte AlignPictograms;

		[FieldOffset(6)]
		public byte PictogramAlignment;

		[FieldOffset(7)]
		public byte AdjustLegendAutomatically;

		[FieldOffset(8)]
		public byte ShowLegendObjectCounts;

		[FieldOffset(9)]
		public byte LegendColumns;

		[FieldOffset(10)]
		public RGX_FontDescription LegendTitleFont;

		[FieldOffset(97)]
		public RGX_FontDescription LegendSubtitleFont;

		[FieldOffset(184)]
		public RGX_FontDescription LegendItemFont;

		[FieldOffset(271)]
		public int TitleLength;

		[FieldOffset(275)]
		public int SubtitleLength;

		public void WriteTo(BinaryWriter bw)
		{
			// Pinning is required because this may live inside a movable heap object.
			fixed (RGX_PictogramRenderer* tmpThis = &this)
			{
				byte* pData = (byte*)tmpThis;
				for (int i = 0; i < sizeof (RGX_PictogramRenderer); i++)
					bw.Write(pData[i]);
			}
		}

		public static RGX_PictogramRenderer ReadFrom(BinaryReader br)
		{
			RGX_PictogramRenderer result = new RGX_PictogramRenderer();

			// A local cannot move, so its address needs no fixed block.
			var pData = (byte*) &result;

			// BinaryReader.ReadByte throws EndOfStreamException on a short stream, discarding the
			// partly filled result.
			for (int i = 0; i < sizeof (RGX_PictogramRenderer); i++)
				pData[i] = br.ReadByte();

			return result;
		}
	}
}
