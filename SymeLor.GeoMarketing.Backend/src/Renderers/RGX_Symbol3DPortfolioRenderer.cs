/*
 * Holds the fixed binary settings of a 3D symbol portfolio renderer: three parallel groups of
 * column settings for shape, color and size, legend flags, four legend fonts and five text
 * lengths. The explicit byte offsets fix the layout. WriteTo and ReadFrom move the whole struct to
 * and from a stream as raw bytes in that layout, so a record written by one is read back field for
 * field by the other.
 */
using System;
using System.Runtime.InteropServices;
using SymeLor.GeoMarketing.Interfaces;
using System.IO;

namespace SymeLor.GeoMarketing.Backend.Renderers
{
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    unsafe struct RGX_Symbol3DPortfolioRenderer
    {
        /// <summary>
        /// Each of the shape, color and size groups takes 11 bytes in the same order, an Int32, two
        /// bytes, an Int32 and a byte, at offsets 0, 11 and 22.
        /// </summary>
        [FieldOffset(0)]
        public Int32 ColumnID_Shape;
        [FieldOffset(4)]
        public Byte ColumnType_Shape;
        [FieldOffset(5)]
        public Byte UseValues_Shape;
        [FieldOffset(6)]
        public Int32 CategoryCount_Shape;
        [FieldOffset(10)]
        public Byte BoundInclusionMode_Shape;

        [FieldOffset(11)]
        public Int32 ColumnID_Color;
        [FieldOffset(15)]
        public Byte ColumnType_Color;
        [FieldOffset(16)]
        public Byte UseValues_Color;
        [FieldOffset(17)]
        public Int32 CategoryCount_Color;
        [FieldOffset(21)]
        public Byte BoundInclusionMode_Color;

        [FieldOffset(22)]
        public Int32 ColumnID_Size;
        [FieldOffset(26)]
        public Byte ColumnType_Size;
        [FieldOffset(27)]
        public Byte UseValues_Size;
        [FieldOffset(28)]
        public Int32 CategoryCount_Size;
        [FieldOffset(32)]
        public Byte BoundInclusionMode_Size;

        [FieldOffset(33)]
        public Byte SizeFixation;

        [FieldOffset(34)]
        public Byte AdjustLegendAutomatically;
        [FieldOffset(35)]
        public Byte ShowLegendObjectCounts;

        /// <summary>
        /// The four fonts sit 87 bytes apart, at 36, 123, 210 and 297, so the five Int32 lengths
        /// start at 384 and the last one ends at byte 404.
        /// </summary>
        [FieldOffset(36)]
        public RGX_FontDescription LegendTitleFont;
        [FieldOffset(123)]
        public RGX_FontDescription LegendSubtitleFont;
        [FieldOffset(210)]
        public RGX_FontDescription LegendHeaderFont;
        [FieldOffset(297)]
        public RGX_FontDescription LegendItemFont;

        [FieldOffset(384)]
        public Int32 TitleLength;
        [FieldOffset(388)]
        public Int32 SubtitleLength;
        [FieldOffset(392)]
        public Int32 HeaderLength_Shape;
        [FieldOffset(396)]
        public Int32 HeaderLength_Color;
        [FieldOffset(400)]
        public Int32 HeaderLength_Size;

        /// <summary>
        /// The struct must be pinned because this may live inside a movable object; its bytes are
        /// then written one by one in memory order, so multi-byte fields keep the machine's byte
        /// order.
        /// </summary>
        public void WriteTo(BinaryWriter bw)
        {
            fixed (RGX_Symbol3DPortfolioRenderer* pRenderer = &this)
            {
                Byte* pByte = (Byte*)pRenderer;

                for (int i = 0; i < sizeof(RGX_Symbol3DPortfolioRenderer); ++i)
                    bw.Write(pByte[i]);
            }
        }

        /// <summary>
        /// A local needs no pinning, so its address is taken directly and filled with the same
        /// number of bytes WriteTo emits; a stream that ends early makes ReadByte throw
        /// EndOfStreamException.
        /// </summary>
        public static RGX_Symbol3DPortfolioRenderer ReadFrom(BinaryReader br)
        {
            var ret = new RGX_Symbol3DPortfolioRenderer();
            Byte* pByte = (Byte*)&ret;

            for (int i = 0; i < sizeof(RGX_Symbol3DPortfolioRenderer); ++i)
                pByte[i] = br.ReadByte();

            return ret;
        }
    }
}
