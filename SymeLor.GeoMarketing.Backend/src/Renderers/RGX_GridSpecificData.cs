/*
 * Converts a packed grid settings record to and from a binary stream by copying its raw memory one
 * byte at a time, so WriteTo and ReadFrom share one 19-byte format.
 */
using System.Runtime.InteropServices;
using System.IO;
using System;

namespace SymeLor.GeoMarketing.Backend.Renderers
{
    /// <summary>
    /// Explicit offsets with Pack = 1 leave no padding, so the Int32 and float fields sit unaligned
    /// and the struct is exactly 19 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    internal struct RGX_GridSpecificData
    {
        [FieldOffset(0)]
        public byte GridProjectionMode;
        [FieldOffset(1)]
        public Int32 GridWidth;
        [FieldOffset(5)]
        public Int32 GridHeight;
        [FieldOffset(9)]
        public float SmoothRadius;
        [FieldOffset(13)]
        public float Height;
        [FieldOffset(17)]
        public byte DrawEmptyCells;
        [FieldOffset(18)]
        public byte DrawOutlines;

        unsafe public void WriteTo(BinaryWriter bw)
        {
            fixed(RGX_GridSpecificData* p = &this)
            {
                byte* arr = (byte*)p;
                // Bytes go out in memory order, so multi-byte fields use the host's byte order.
                for (Int32 i = 0; i < sizeof(RGX_GridSpecificData); ++i)
                {
                    bw.Write(arr[i]);
                }
            }
        }

        unsafe public static RGX_GridSpecificData ReadFrom(BinaryReader br)
        {
            RGX_GridSpecificData data = new RGX_GridSpecificData();
            byte* arr = (byte*)(&data);

            for (Int32 i = 0; i < sizeof(RGX_GridSpecificData); ++i)
            {
                // ReadByte throws EndOfStreamException if fewer than 19 bytes remain.
                arr[i] = br.ReadByte();
            }

            return data;
        }
    }
}
