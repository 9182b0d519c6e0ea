/*
 * Stores a category renderer's settings as one fixed 282-byte block: the explicit packed layout
 * fixes every field's byte offset, and WriteTo and ReadFrom copy that memory byte by byte to and
 * from a stream. Values keep the machine's native byte order, and moving or resizing a field
 * changes the format for both methods.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Backend.Renderers
{
    /// <summary>
    /// Offsets are set by hand with the fonts 87 bytes apart, so a font description of another size
    /// would overlap its neighbours.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    internal unsafe struct RGX_CategoryRenderer
    {
        [FieldOffset(0)]
        public Int32 ColumnID;
        [FieldOffset(4)]
        public Int32 CategoryCount;
        [FieldOffset(8)]
        public byte /* bool */ BoundInclusionMode;
        [FieldOffset(9)]
        public byte /* bool */ UseIndividualLineWidths;
        [FieldOffset(10)]
        public byte /* bool */ AdjustLegendAutomatically;
        [FieldOffset(11)]
        public byte /* bool */ ShowLegendObjectCounts;
        [FieldOffset(12)]
        public byte LegendColumns;
        [FieldOffset(13)]
        public RGX_FontDescription LegendTitleFont;	// 87 bytes
        [FieldOffset(100)]
        public RGX_FontDescription LegendSubtitleFont;	// 87 bytes
        [FieldOffset(187)]
        public RGX_FontDescription LegendItemFont;	// 87 bytes
        [FieldOffset(274)]
        public Int32 TitleLength;
        [FieldOffset(278)]
        public Int32 SubtitleLength;

        public void WriteTo(BinaryWriter bw)
        {
            // Pinning is required because this may live in movable memory.
            fixed (RGX_CategoryRenderer* p0 = &this)
            {
                byte* p = (byte*)p0;
                for (int i = 0; i < sizeof(RGX_CategoryRenderer); i++)
                {
                    bw.Write(p[i]);
                }
            }
        }

        public static RGX_CategoryRenderer ReadFrom(BinaryReader br)
        {
            RGX_CategoryRenderer r0 = new RGX_CategoryRenderer();
            // r0 is a local, so its address needs no pinning; a stream shorter than the struct
            // makes ReadByte throw partway.
            byte* p = (byte*)&r0;
            for (int i = 0; i < sizeof(RGX_CategoryRenderer); i++)
            {
                p[i] = br.ReadByte();
            }
            return r0;
        }
    }

}
