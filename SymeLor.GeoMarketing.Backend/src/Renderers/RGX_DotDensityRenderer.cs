/*
 * Holds dot-density renderer settings as a packed, fixed-offset block and copies it raw to and
 * from binary streams; WriteTo and ReadFrom use the same byte count and order, so a written block
 * reads back field for field.
 */
using System.IO;
using SymeLor.GeoMarketing.Interfaces;
using System.Runtime.InteropServices;
namespace SymeLor.GeoMarketing.Backend.Renderers
{   
    /// <summary>
    /// Explicit offsets fix the byte layout, and the three font blocks start at offset 19 and are
    /// spaced 87 bytes apart.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack=1)]
    unsafe struct RGX_DotDensityRenderer
    {
        [FieldOffset(0)]
        public int  ColumnID; //4 byte

        [FieldOffset(4)]
        public int DotColor; //4 byte

        [FieldOffset(8)]
        public float UnitsPerDot; //4 byte

        [FieldOffset(12)]
        public float DotSize; //4 byte

        [FieldOffset(16)]
        public byte DotSizeFixation;

        [FieldOffset(17)]
        public byte DrawObjectOutlines;

        [FieldOffset(18)]
        public byte AdjustLegendAutomatically;

        [FieldOffset(19)]
        public RGX_FontDescription LegendTitleFont;

        [FieldOffset(106)]
        public RGX_FontDescription LegendSubtitleFont;

        [FieldOffset(193)]
        public RGX_FontDescription LegendDescriptionFont;

        [FieldOffset(280)]
        public int TitleLength;

        [FieldOffset(284)]
        public int SubtitleLength;

        [FieldOffset(288)]
        public int DescriptionLength;

        public void WriteTo(BinaryWriter bw)
        {
            // Pinning this lets a pointer walk its bytes in memory order, so multi-byte fields are
            // written in the machine's byte order.
            fixed (RGX_DotDensityRenderer* strct = &this)
            {
                byte* bytes = (byte*)strct;
                for (int i = 0; i != sizeof(RGX_DotDensityRenderer); ++i)
                    bw.Write(bytes[i]);
            }
        }

        public static RGX_DotDensityRenderer ReadFrom(BinaryReader br)
        {
            RGX_DotDensityRenderer result = new RGX_DotDensityRenderer();

            byte* bytes = (byte*)&result;
            // ReadByte throws EndOfStreamException if the stream ends before the whole block is
            // read.
            for (int i = 0; i != sizeof(RGX_DotDensityRenderer); ++i)
                bytes[i] = br.ReadByte();

            return result;
        }
    }
}
