/*
 * Maps a fixed binary record onto a struct with explicit byte offsets: ReadFrom fills a new
 * instance from a stream's bytes, and WriteTo copies an instance's raw bytes back out in the same
 * order.
 */
using SymeLor.GeoMarketing.Shared;
using System.Data.OleDb;
using Infragistics.Documents.Report.Text;
using Color = System.Drawing.Color;
using PointF = System.Drawing.PointF;
using Infragistics.Documents.Report;

namespace SymeLor.GeoMarketing.Backend.Renderers
{
    /// <summary>
    /// Pack = 1 and these offsets leave the fields filling bytes 0 to 56 with no gaps or overlaps,
    /// so the struct's memory image is the record.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit, Pack = 1)]
    internal struct RGX_IndividualRenderer
    {

        #region Fields (8)

        [System.Runtime.InteropServices.FieldOffset(0)]
        public int BrushCount;
        [System.Runtime.InteropServices.FieldOffset(12)]
        public byte Transparent;
        [System.Runtime.InteropServices.FieldOffset(37)]
        public long KeyBlockOffset;
        [System.Runtime.InteropServices.FieldOffset(45)]
        public int LastBrushUsed;
        [System.Runtime.InteropServices.FieldOffset(49)]
        public int LastPenUsed;
        [System.Runtime.InteropServices.FieldOffset(53)]
        public int LastSymbolUsed;
        [System.Runtime.InteropServices.FieldOffset(4)]
        public int PenCount;
        [System.Runtime.InteropServices.FieldOffset(8)]
        public int SymbolCount;
        #endregion Fields


        #region Methods (2)


        public static unsafe RGX_IndividualRenderer ReadFrom(System.IO.BinaryReader br)
        {
            RGX_IndividualRenderer oSDR;
            oSDR = new RGX_IndividualRenderer();
            // The local sits on the stack, so its address needs no pinning; multi-byte fields take
            // the machine's native byte order.
            byte* p = (byte*)&oSDR;
            for (int n = 0; n < sizeof(RGX_IndividualRenderer); n++)
                p[n] = br.ReadByte();
            return oSDR;
        }


        public unsafe void WriteTo(System.IO.BinaryWriter bw)
        {
            // This instance may live inside a heap object, so it is pinned before being read
            // through a pointer.
            fixed (RGX_IndividualRenderer* pSDR = &this)
            {
                byte* p = (byte*)pSDR;
                for (int n = 0; n < sizeof(RGX_IndividualRenderer); n++)
                    bw.Write(p[n]);
            }
        }

        #endregion Methods


        #region Fields (4)

        /// <summary>
        /// These sit between Transparent and KeyBlockOffset; under explicit layout, declaration
        /// order does not matter.
        /// </summary>
        [System.Runtime.InteropServices.FieldOffset(13)]
        public long BrushRefBlockOffset;
        [System.Runtime.InteropServices.FieldOffset(21)]
        public long PenRefBlockOffset;
        [System.Runtime.InteropServices.FieldOffset(29)]
        public long SymbolRefBlockOffset;


        #endregion Fields
    };
}
