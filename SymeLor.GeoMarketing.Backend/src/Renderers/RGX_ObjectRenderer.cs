/*
 * Holds an 88-byte header of five Int32 counts, six Int64 block offsets and five Int32 last-used
 * values. WriteTo and ReadFrom copy the struct's raw memory byte for byte, so the stream bytes
 * follow the machine's byte order.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SymeLor.GeoMarketing.Backend.Renderers
{
  [StructLayout(LayoutKind.Explicit, Pack = 1, Size = 88)]
  struct RGX_ObjectRenderer
  {
    [FieldOffset(0)]
    public Int32 BrushCount;  // number of Brushs
    [FieldOffset(4)]
    public Int32 PenCount;    // number of Pens
    [FieldOffset(8)]
    public Int32 ShadowCount; // number of shadows
    [FieldOffset(12)]
    public Int32 FontCount;   // number of Fonts
    [FieldOffset(16)]
    public Int32 ImageDataCount; // number of Images
    /// <summary>
    /// The Int64 fields start at 20, right after the five counts, so they are not 8-byte aligned;
    /// Pack = 1 and the explicit offsets keep the layout gap-free up to 88.
    /// </summary>
    [FieldOffset(20)]
    public Int64 BrushRefBlockOffset;
    [FieldOffset(28)]
    public Int64 PenRefBlockOffset;
    [FieldOffset(36)]
    public Int64 ShadowRefBlockOffset;
    [FieldOffset(44)]
    public Int64 FontRefBlockOffset;
    [FieldOffset(52)]
    public Int64 ImageRefBlockOffset;
    [FieldOffset(60)]
    public Int64 KeyBlockOffset;
    [FieldOffset(68)]
    public Int32 LastBrushUsed;
    [FieldOffset(72)]
    public Int32 LastPenUsed;
    [FieldOffset(76)]
    public Int32 LastShadowUsed;
    [FieldOffset(80)]
    public Int32 LastFontUsed;
    [FieldOffset(84)]
    public Int32 LastImageUsed;

    public unsafe void WriteTo(BinaryWriter bw)
    {
      fixed (RGX_ObjectRenderer* tt = &this)
      {
        byte* t = (byte*)tt;
        for (int i = 0; i < sizeof(RGX_ObjectRenderer); i++)
          bw.Write(t[i]);
      }
    }

    public static unsafe RGX_ObjectRenderer ReadFrom(BinaryReader br)
    {
      RGX_ObjectRenderer result = new RGX_ObjectRenderer();
      byte* t = (byte*)&result;
      // If the stream ends early, ReadByte throws and no partial struct is returned.
      for (int i = 0; i < sizeof(RGX_ObjectRenderer); i++)
        t[i] = br.ReadByte();
      return result;
    }

  }
}
