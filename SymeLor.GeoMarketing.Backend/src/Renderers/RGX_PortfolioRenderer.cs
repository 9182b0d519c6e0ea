using System.Data.SqlClient;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml.XPath;
using SymeLor.GeoMarketing.Filters;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Projections;

namespace SymeLor.GeoMarketing.Backend.Renderers
{
#region Native structures

    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    internal struct RGX_PortfolioRenderer
    {
        /// <summary>
        /// The ints sit at unaligned offsets such as 9 and 13. Reordering fields or changing
        /// offsets breaks the layout shared with native code.
        /// </summary>
        [FieldOffset(0)] public int ColumnIDX;

        [FieldOffset(4)] public int CategoryCountX;

        [FieldOffset(8)] public byte BoundInclusionModeX;

        // must be native byte type in order to keep memory layout

        [FieldOffset(9)] public int ColumnIDY;

        [FieldOffset(13)] public int CategoryCountY;

        [FieldOffset(17)] public byte BoundInclusionModeY;

        // must be native byte type in order to keep memory layout

        [FieldOffset(18)] public byte UseIndividualLineWidths;

        // must be native byte type in order to keep memory layout

        [FieldOffset(19)] public byte AdjustLegendAutomatically;

        // must be native byte type in order to keep memory layout

        [FieldOffset(20)] public byte ShowLegendObjectCounts;

        // must be native byte type in order to keep memory layout

        [FieldOffset(21)] public RGX_FontDescription LegendTitleFont;

        /// <summary>
        /// Each font description takes 87 bytes (108 - 21), so the following offsets step by 87.
        /// </summary>
        [FieldOffset(108)] public RGX_FontDescription LegendSubtitleFont;

        [FieldOffset(195)] public RGX_FontDescription LegendAxisFont;

        [FieldOffset(282)] public RGX_FontDescription LegendItemFont;

        [FieldOffset(369)] public int TitleLength;

        [FieldOffset(373)] public int SubtitleLength;

        [FieldOffset(377)] public int XAxisTitleLength;

        [FieldOffset(381)] public int YAxisTitleLength;

        public void WriteTo(BinaryWriter bw)
        {
            unsafe
            {
                // This pins the struct so its bytes can be read through a pointer.
                fixed (RGX_PortfolioRenderer* pBoolRenderer = &this)
                {
                    var pByte = (byte*) pBoolRenderer;

                    // sizeof covers the whole explicit layout, 381 + 4 = 385 bytes, so the stream
                    // format changes whenever an offset or field size changes.
                    for (var i = 0; i < sizeof (RGX_PortfolioRenderer); i++)
                    {
                        // Bytes go out in the machine's own order, so multi-byte fields are only
                        // read back correctly on a platform with the same byte order.
                        bw.Write(pByte[i]);
                    }
                }
            }
        }

        public static RGX_PortfolioRenderer ReadFrom(BinaryReader br)
        {
            RGX_PortfolioRenderer temp = new RGX_PortfolioRenderer();

            unsafe
            {
                var pByte = (byte*) (&temp);

                // This reads exactly as many bytes as WriteTo wrote. If the stream ends early,
                // ReadByte throws and no partial struct is returned.
                for (var i = 0; i < sizeof (RGX_PortfolioRenderer); i++)
                {
                    pByte[i] = br.ReadByte();
                }
            }
            return temp;
        }
    }
#endregion
}
