/*
 * Holds the fixed binary header of a value-based renderer and copies it to or from a stream byte
 * for byte. WriteTo emits the struct's in-memory bytes in offset order and ReadFrom refills a
 * fresh struct in the same order, so the explicit field offsets define the stream format.
 */
namespace SymeLor.GeoMarketing.Backend.Renderers
{
	/// <summary>
	/// Explicit offsets with Pack = 1 pack the int fields at unaligned offsets such as 5 and 277;
	/// changing any offset changes the file format.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit, Pack = 1)]
	struct RGX_ValueBasedRenderer {
		[System.Runtime.InteropServices.FieldOffset(0 * 4)]
		public int ColumnID;
		[System.Runtime.InteropServices.FieldOffset(4)]
		public byte ColumnType;
		[System.Runtime.InteropServices.FieldOffset(5)]
		public int ValueCount;
		[System.Runtime.InteropServices.FieldOffset(9)]
		public byte UseIndividualLineWidths;
		[System.Runtime.InteropServices.FieldOffset(10)]
		public byte AdjustLegendAutomatically;
		[System.Runtime.InteropServices.FieldOffset(11)]
		public byte LegendColumns;
		[System.Runtime.InteropServices.FieldOffset(12)]
		public Interfaces.RGX_FontDescription LegendTitleFont;
		[System.Runtime.InteropServices.FieldOffset(100)]
		public Interfaces.RGX_FontDescription LegendSubtitleFont;
		[System.Runtime.InteropServices.FieldOffset(186)]
		public Interfaces.RGX_FontDescription LegendItemFont;
		[System.Runtime.InteropServices.FieldOffset(273)]
		public int TitleLength;
		[System.Runtime.InteropServices.FieldOffset(277)]
		public int SubtitleLength;
		
		/// <summary>
		/// Multi-byte fields are written in the machine's native byte order, exactly as they lie in
		/// memory.
		/// </summary>
		public unsafe void WriteTo(System.IO.BinaryWriter bw) {
			fixed (RGX_ValueBasedRenderer* p = &this) {
				byte* p2 = (byte*) p;
				for (int i = 0; i < sizeof(RGX_ValueBasedRenderer); i++) {
					bw.Write(p2[i]);
				}
			}
		}
		
		public unsafe static RGX_ValueBasedRenderer ReadFrom(System.IO.BinaryReader br) {
			RGX_ValueBasedRenderer result = new RGX_ValueBasedRenderer();
			byte* p2 = (byte*) &result;
			for (int i = 0; i < sizeof(RGX_ValueBasedRenderer); i++) {
				// BinaryReader.ReadByte throws EndOfStreamException if the stream ends early, so
				// no partly read struct is returned.
				p2[i] = br.ReadByte();
			}
			return result;
		}
	}
}
