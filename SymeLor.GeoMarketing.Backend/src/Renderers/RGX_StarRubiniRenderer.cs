/*
 * Holds renderer settings as one packed 301-byte block with explicit offsets, and copies it byte
 * for byte to or from a binary stream. WriteTo and ReadFrom both use sizeof, so each reads back
 * exactly what the other wrote, in the machine's byte order.
 */
using System.Runtime.InteropServices;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend.Renderers
{
    [StructLayout(LayoutKind.Explicit, Pack=1)]
    internal unsafe struct RGX_StarRubiniRenderer
    {
        [FieldOffset(0)] public int LocationLayerKey;
        [FieldOffset(4)] public int LocalGroupColumn;
        [FieldOffset(8)] public int LocationGroupColumn;
        [FieldOffset(12)] public byte BoundInclusionMode;
        [FieldOffset(13)] public byte FormatByValue;

        [FieldOffset(14)] public byte DrawObjects;
        [FieldOffset(15)] public byte LengthUnit;
        [FieldOffset(16)] public byte ColumnType;
        [FieldOffset(17)] public int CategoryOrValueCount;

        [FieldOffset(21)] public float Height3D;
        [FieldOffset(25)] public int ShadowColor;

        [FieldOffset(29)] public byte AdjustLegendAutomatically;
        [FieldOffset(30)] public byte ShowLegendObjectCounts;
        [FieldOffset(31)] public byte LegendColumns;

        /// <summary>
        /// Each font description takes 87 bytes (32, 119, 206, 293), so changing its size means
        /// moving every later offset.
        /// </summary>
        [FieldOffset(32)] public RGX_FontDescription LegendTitleFont;
        [FieldOffset(119)] public RGX_FontDescription LegendSubtitleFont;
        [FieldOffset(206)] public RGX_FontDescription LegendItemFont;

        [FieldOffset(293)] public int TitleLength;
        [FieldOffset(297)] public int SubtitleLength;

        public void WriteTo(System.IO.BinaryWriter bw)
        {
            // Pinning stops the struct from moving while the pointer reads it.
            fixed (RGX_StarRubiniRenderer* p = &this)
            {
                byte* q=(byte*)p;
                for (int i = 0; i < sizeof(RGX_StarRubiniRenderer); i++)
                    bw.Write(q[i]);
            }
        }

        public static RGX_StarRubiniRenderer ReadFrom(System.IO.BinaryReader br)
        {
            RGX_StarRubiniRenderer rsr;
            // Taking the address counts as assigning rsr, and the loop overwrites every byte; a
            // short stream makes ReadByte throw.
            byte* p = (byte*)&rsr;
            for (int i = 0; i < sizeof(RGX_StarRubiniRenderer); i++)
                p[i] = br.ReadByte();

            return rsr;
        }


    }
}
