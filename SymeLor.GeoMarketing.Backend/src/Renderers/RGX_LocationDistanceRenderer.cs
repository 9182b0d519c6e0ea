/*
 * Serializes a fixed binary record of location-distance rendering settings by copying the struct's
 * raw memory bytes. WriteTo dumps the in-memory image to a BinaryWriter, and ReadFrom fills a new
 * instance from the same number of bytes, so one reverses the other.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Backend.Renderers {
    #region RGX_LocationDistanceRenderer

    /// <summary>
    /// Explicit layout with Pack = 1 places each field at the stated byte offset with no padding,
    /// so the memory image is the record format.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    internal struct RGX_LocationDistanceRenderer {

        [FieldOffset(0)] public Int32 LocationLayerKey;
        [FieldOffset(4)] public Int32 LocalMatchColumn;
        [FieldOffset(8)] public Int32 LocationMatchColumn;

        [FieldOffset(12)] public Int32 CategoryCount;

        [FieldOffset(16)] public byte BoundInclusionMode;
        [FieldOffset(17)] public byte AdjustLegendAutomatically;
        [FieldOffset(18)] public byte ShowLegendObjectCounts;
        [FieldOffset(19)] public byte LegendColumns;
        [FieldOffset(20)] public byte LengthUnit;

        [FieldOffset(20)] public byte UseAbsoluteValues;
        [FieldOffset(21)] public RGX_FontDescription LegendTitleFont;
        [FieldOffset(108)] public RGX_FontDescription LegendSubtitleFont;
        [FieldOffset(195)] public RGX_FontDescription LegendItemFont;

        [FieldOffset(282)] public Int32 TitleLength;
        [FieldOffset(286)] public Int32 SubtitleLength;

        public unsafe void WriteTo(BinaryWriter bw) {
            // Pinning keeps this instance from being moved while the raw pointer is read.
            fixed (RGX_LocationDistanceRenderer* pStructPointer = &this) {
                byte* pRawByteData = (byte*)pStructPointer;
                // Bytes are written in memory order, so the Int32 fields keep the host machine's
                // byte order.
                for (int i = 0; i < sizeof(RGX_LocationDistanceRenderer); i++) {
                    bw.Write(pRawByteData[i]);
                }
            }
        }

        public static unsafe RGX_LocationDistanceRenderer ReadFrom(BinaryReader br) {
            RGX_LocationDistanceRenderer result = new RGX_LocationDistanceRenderer();
            // The result is a local variable, so its address can be taken without pinning.
            byte* pRawByteData = (byte*)&result;
            for (int i = 0; i < sizeof(RGX_LocationDistanceRenderer); i++) {
                // ReadByte throws EndOfStreamException if the stream ends before every byte is
                // read, so no partly filled struct is returned.
                pRawByteData[i] = br.ReadByte();
            }
            return result;
        }
    }

    #endregion
}
