/*
 * Converts brush, pen, arrow, symbol, font and shadow descriptions to and from fixed-layout RGX_
 * structs, and writes those structs to and reads them from binary streams. It also defines smaller
 * types for progress reporting, map legends, sorting imported objects, isochron zone bounds and
 * segments. Each RGX_ struct has a constructor that takes its high-level description and a To
 * method that converts back. Colors are stored as 32-bit ARGB integers and enums as single bytes.
 * Most WriteTo/ReadFrom pairs copy sizeof(struct) raw bytes, so the field offsets are the stream
 * format and a ReadFrom must match the WriteTo that produced the stream.
 */
using System;
using System.Drawing;
using SymeLor.GeoMarketing.Shared;
using System.Runtime.InteropServices;
using System.IO;

namespace SymeLor.GeoMarketing.Interfaces
{
    /// <summary>
    /// rgx面板数据结构
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    public struct RGX_LayoutDescription
    {
        /// <summary>
        /// The explicit offsets with Pack = 1 give a 20-byte record: three 4-byte ints at 0, 4 and
        /// 8, then an 8-byte Reserved at 12.
        /// </summary>
        [FieldOffset(0)]
        public int Width;
        
        [FieldOffset(4)]
        public int Height;
                                   
        [FieldOffset(8)]
        public int ElementCount;
          
        [FieldOffset(12)]
        public long Reserved;

        /// <summary>
        /// Unlike the raw-byte structs below, this writes each field through BinaryWriter's own
        /// little-endian encoding, in the order Width, Height, ElementCount, Reserved.
        /// </summary>
        public void WriteTo(BinaryWriter bw)
        {
            bw.Write(this.Width);
            bw.Write(this.Height);
            bw.Write(this.ElementCount);
            bw.Write(this.Reserved);
        }

        /// <summary>
        /// Reads exactly 20 bytes in the order WriteTo wrote them. A stream that ends early makes
        /// BinaryReader throw EndOfStreamException.
        /// </summary>
        public static RGX_LayoutDescription ReadFrom(BinaryReader br)
        {
            RGX_LayoutDescription d = new RGX_LayoutDescription();
            d.Width = br.ReadInt32();
            d.Height = br.ReadInt32();
            d.ElementCount = br.ReadInt32();
            d.Reserved = br.ReadInt64();
            return d;
        }
    }

    /// <summary>
    /// Packed to 17 bytes: Type at 0, the two ARGB ints at 1 and 5, and the 8-byte TextureStyle at
    /// 9. These unaligned offsets are the byte layout that WriteTo and ReadFrom copy.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    public struct RGX_BrushDescription
    {
        [FieldOffset(0)]
        public byte Type;
        
        [FieldOffset(1)]
        public int Foreground;
      
        [FieldOffset(5)]
        public int Background;
       
        [FieldOffset(9)]
        public UInt64 TextureStyle;

        /// <summary>
        /// The BrushType cast to byte keeps only its low 8 bits. Color.ToArgb keeps the 32-bit
        /// value but not a known-color name, so after ToBrushDescription a named color comes back
        /// as an unnamed color with the same ARGB.
        /// </summary>
        public RGX_BrushDescription(BrushDescription bd)
        {
            this.Type = (byte)bd.Type;
            this.Foreground = bd.Foreground.ToArgb();
            this.Background = bd.Background.ToArgb();
            this.TextureStyle = bd.TextureStyle;
        }

        public BrushDescription ToBrushDescription()
        {
            BrushDescription bd = new BrushDescription();
            // The byte is cast back to BrushType without a check that it names a defined member.
            bd.Type = (BrushType)Type;
            bd.Foreground = Color.FromArgb(Foreground);
            bd.Background = Color.FromArgb(Background);
            bd.TextureStyle = TextureStyle;
            return bd;
        }

        public override bool Equals(object obj)
        {
            // Two brushes are equal when all four stored fields match, so colors are compared by
            // ARGB value only.
            if (!(obj is RGX_BrushDescription)) return false;
            RGX_BrushDescription a = (RGX_BrushDescription)obj;
            return a.Background == this.Background && a.Foreground == this.Foreground && a.TextureStyle == this.TextureStyle && a.Type == this.Type;
        }

        /// <summary>
        /// The hash XORs the field hashes, so structs that are equal under Equals always get equal
        /// hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Background.GetHashCode() ^ this.Foreground.GetHashCode()
                ^ this.TextureStyle.GetHashCode() ^ this.Type.GetHashCode();
        }

        /// <summary>
        /// Pins this struct and writes its 17 bytes in memory order. The stream therefore holds the
        /// machine's byte order rather than a per-field encoding.
        /// </summary>
        public unsafe void WriteTo(BinaryWriter bw)
        {
            fixed (RGX_BrushDescription* p0 = &this)
            {
                byte* p = (byte*)p0;
                for (int i = 0; i < sizeof(RGX_BrushDescription); i++)
                {
                    bw.Write(p[i]);
                }
            }
        }

        /// <summary>
        /// Fills a zeroed struct byte by byte from the stream. It reads exactly
        /// sizeof(RGX_BrushDescription) bytes and expects the layout that WriteTo produced.
        /// </summary>
        public static unsafe RGX_BrushDescription ReadFrom(BinaryReader br)
        {
            RGX_BrushDescription r = new RGX_BrushDescription(); 
            byte* p = (byte*)(&r);
            for (int i = 0; i < sizeof(RGX_BrushDescription); i++)
            {
                p[i] = br.ReadByte();
            }
            return r;
        }
    }

    /// <summary>
    /// 13 bytes: two ARGB ints, a DashStyle byte at 8 and a float at 9. It has no WriteTo of its
    /// own and is stored only inside RGX_PenDescription, whose offsets 0, 13 and 26 depend on this
    /// size.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    public struct RGX_PenPartDescription
    {
        [FieldOffset(0)]
        public Int32 Foreground;

        [FieldOffset(4)]
        public Int32 Background;

        [FieldOffset(8)]
        public byte DashStyle;

        [FieldOffset(9)]
        public float PercentWidth;

        public RGX_PenPartDescription(PenPartDescription ppd)
        {
            this.Foreground = ppd.Foreground.ToArgb();
            this.Background = ppd.Background.ToArgb();
            this.DashStyle = (byte)ppd.DashStyle;
            this.PercentWidth = ppd.PercentWidth;
        }

        public PenPartDescription ToPenPartDescription()
        {
            PenPartDescription r = new PenPartDescription();
            r.Foreground = Color.FromArgb(Foreground);
            r.Background = Color.FromArgb(Background);
            r.DashStyle = (RegioDashStyle)DashStyle;
            r.PercentWidth = PercentWidth;
            return r;
        }
    }

    /// <summary>
    /// 9 bytes: a Style byte, then the Width and Length floats. RGX_PenDescription places
    /// StartArrow at 52 and EndArrow at 61 based on this size.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    public struct RGX_ArrowDescription
    {
        [FieldOffset(0)]
        public byte Style;

        [FieldOffset(1)]
        public float Width;

        [FieldOffset(5)]
        public float Length;

        public RGX_ArrowDescription(ArrowDescription ad)
        {
            this.Style = (byte)ad.Style;
            this.Width = ad.Width;
            this.Length = ad.Length;
        }

        public ArrowDescription ToArrowDescription()
        {
            ArrowDescription ad = new ArrowDescription();
            ad.Style = (ArrowStyle)Style;
            ad.Width = Width;
            ad.Length = Length;
            return ad;
        }
    }

    /// <summary>
    /// 71 bytes in all: three 13-byte parts ending at 39, three floats, a PolygonPenPosition byte
    /// at 51, two 9-byte arrows at 52 and 61, and Fixation at 70. If any nested struct changes
    /// size, every offset after it must move.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    public struct RGX_PenDescription
    {
        [FieldOffset(0)]
        public RGX_PenPartDescription Part1;

        [FieldOffset(13)]
        public RGX_PenPartDescription Part2;

        [FieldOffset(26)]
        public RGX_PenPartDescription Part3;

        [FieldOffset(39)]
        public float Size;

        [FieldOffset(43)]
        public float MinSize;

        [FieldOffset(47)]
        public float MaxSize;

        [FieldOffset(51)]
        public byte PolygonPenPosition;

        [FieldOffset(52)]
        public RGX_ArrowDescription StartArrow;

        [FieldOffset(61)]
        public RGX_ArrowDescription EndArrow;

        [FieldOffset(70)]
        public byte Fixation;

        /// <summary>
        /// Reads pd.Parts[0] through pd.Parts[2], so Parts must hold at least three entries. Every
        /// enum field is narrowed to a byte.
        /// </summary>
        public RGX_PenDescription(PenDescription pd)
        {
            this.Part1 = new RGX_PenPartDescription(pd.Parts[0]);
            this.Part2 = new RGX_PenPartDescription(pd.Parts[1]);
            this.Part3 = new RGX_PenPartDescription(pd.Parts[2]);
            this.Size = pd.Size;
            this.MinSize = pd.MinSize;
            this.MaxSize = pd.MaxSize;
            this.PolygonPenPosition = (byte)pd.PolygonPosition;
            this.StartArrow = new RGX_ArrowDescription(pd.StartArrow);
            this.EndArrow = new RGX_ArrowDescription(pd.EndArrow);
            this.Fixation = (byte)pd.Fixation;
        }

        public PenDescription ToPenDescription()
        {
            // Starts from PenDescription.CreateDefault() so that pd and its Parts exist, then
            // overwrites the first three parts and every other field this struct carries.
            PenDescription pd = PenDescription.CreateDefault();
            pd.Parts[0] = Part1.ToPenPartDescription();
            pd.Parts[1] = Part2.ToPenPartDescription();
            pd.Parts[2] = Part3.ToPenPartDescription();
            pd.Size = Size;
            pd.MinSize = MinSize;
            pd.MaxSize = MaxSize;
            pd.PolygonPosition = (PolygonPenPosition)PolygonPenPosition;
            pd.StartArrow = StartArrow.ToArrowDescription();
            pd.EndArrow = EndArrow.ToArrowDescription();
            pd.Fixation = (SizeFixationType)Fixation;
            return pd;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is RGX_PenDescription))
                return false;
            RGX_PenDescription a = (RGX_PenDescription)obj;
            // Compares every stored field, including each arrow and each part field by field. It
            // returns false at the first group that differs.
            if (a.EndArrow.Length != this.EndArrow.Length || a.EndArrow.Style != this.EndArrow.Style || a.EndArrow.Width != this.EndArrow.Width || a.Fixation != this.Fixation || a.MaxSize != this.MaxSize || a.MinSize != this.MinSize || a.PolygonPenPosition != this.PolygonPenPosition || a.Size != this.Size || a.StartArrow.Length != this.StartArrow.Length || a.StartArrow.Style != this.StartArrow.Style || a.StartArrow.Width != this.StartArrow.Width)
                return false;
            if (a.Part1.Background != this.Part1.Background || a.Part1.DashStyle != this.Part1.DashStyle || a.Part1.Foreground != this.Part1.Foreground || a.Part1.PercentWidth != this.Part1.PercentWidth)
                return false;
            if (a.Part2.Background != this.Part2.Background || a.Part2.DashStyle != this.Part2.DashStyle || a.Part2.Foreground != this.Part2.Foreground || a.Part2.PercentWidth != this.Part2.PercentWidth)
                return false;
            if (a.Part3.Background != this.Part3.Background || a.Part3.DashStyle != this.Part3.DashStyle || a.Part3.Foreground != this.Part3.Foreground || a.Part3.PercentWidth != this.Part3.PercentWidth)
                return false;

            return true;
        }

        public override int GetHashCode()
        {
            // XORs the same fields that Equals compares, so equal pens hash alike.
            int a = this.EndArrow.Length.GetHashCode() ^ this.EndArrow.Style.GetHashCode() ^ this.EndArrow.Width.GetHashCode()
                ^ this.Fixation.GetHashCode() ^ this.PolygonPenPosition.GetHashCode() ^ this.Size.GetHashCode()
                ^ this.MinSize.GetHashCode() ^ this.MaxSize.GetHashCode()
                ^ this.StartArrow.Length.GetHashCode() ^ this.StartArrow.Style.GetHashCode() ^ this.StartArrow.Width.GetHashCode();

            a ^= this.Part1.Background.GetHashCode() ^ this.Part1.DashStyle.GetHashCode() ^ this.Part1.Foreground.GetHashCode() ^ this.Part1.PercentWidth.GetHashCode();
            a ^= this.Part2.Background.GetHashCode() ^ this.Part2.DashStyle.GetHashCode() ^ this.Part2.Foreground.GetHashCode() ^ this.Part2.PercentWidth.GetHashCode();
            a ^= this.Part3.Background.GetHashCode() ^ this.Part3.DashStyle.GetHashCode() ^ this.Part3.Foreground.GetHashCode() ^ this.Part3.PercentWidth.GetHashCode();
            return a;
        }

        /// <summary>
        /// Writes the 71-byte memory image of the struct, with the nested parts and arrows inline.
        /// </summary>
        public unsafe void WriteTo(BinaryWriter bw)
        {
            fixed (RGX_PenDescription* p0 = &this)
            {
                byte* p = (byte*)p0;
                for (int i = 0; i < sizeof(RGX_PenDescription); i++)
                {
                    bw.Write(p[i]);
                }
            }
        }

        /// <summary>
        /// Reads back exactly the 71 bytes that WriteTo wrote, straight into the struct's memory.
        /// </summary>
        public static unsafe RGX_PenDescription ReadFrom(BinaryReader br)
        {
            RGX_PenDescription r = new RGX_PenDescription();
            byte* p = (byte*)(&r);
            for (int i = 0; i < sizeof(RGX_PenDescription); i++)
            {
                p[i] = br.ReadByte();
            }
            return r;
        }
    }

    /// <summary>
    /// 40 bytes. UsesOriginalColor and UsesVariableColor are single bytes at 22 and 23, each
    /// holding 1 or 0. The hot spot is split into two floats at 32 and 36.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    public struct RGX_SymbolDescription
    {
        [FieldOffset(0)]
        public int SymbolRef;

        [FieldOffset(4)]
        public int Color;

        [FieldOffset(8)]
        public byte Alpha;

        [FieldOffset(9)]
        public byte Fixation;

        [FieldOffset(10)]
        public float Size;

        [FieldOffset(14)]
        public float MinSize;

        [FieldOffset(18)]
        public float MaxSize;

        [FieldOffset(22)]
        public byte UsesOriginalColor;

        [FieldOffset(23)]
        public byte UsesVariableColor;

        [FieldOffset(24)]
        public int VariableColor;

        [FieldOffset(28)]
        public int TransparentColor;

        [FieldOffset(32)]
        public float HotSpotX;

        [FieldOffset(36)]
        public float HotSpotY;

        public RGX_SymbolDescription(SymbolDescription sd, IProject proj)
        {
            // SymbolRef is derived from SymbolKey, so an unbound description is first bound
            // through the project. proj is used only in that case.
            if (!sd.IsBound)
            {
                proj.BindSymbol(ref sd);
            }
            // Only the integer form of the key is stored. ToSymbolDescription rebuilds a key of
            // type ProjectResourceType.Resource from it.
            this.SymbolRef = Tools.GetIntKey(sd.SymbolKey);
            this.UsesOriginalColor = (byte)(sd.UsesOriginalColor ? 1 : 0);
            this.Color = sd.Color.ToArgb();
            this.Alpha = sd.Alpha;
            this.Fixation = (byte)sd.Fixation;
            this.Size = sd.Size;
            this.MinSize = sd.MinSize;
            this.MaxSize = sd.MaxSize;
            this.UsesVariableColor = (byte)(sd.UsesVariableColor ? 1 : 0);
            this.VariableColor = sd.VariableColor.ToArgb();
            this.TransparentColor = sd.TransparentColor.ToArgb();
            this.HotSpotX = sd.HotSpot.X;
            this.HotSpotY = sd.HotSpot.Y;
        }

        public SymbolDescription ToSymbolDescription()
        {
            SymbolDescription sd = new SymbolDescription();
            sd.SymbolKey = Tools.CreateResourceKey(ProjectResourceType.Resource, SymbolRef);
            // The image is not part of these bytes, so the rebuilt description carries none.
            sd.RawImage = null;
            // Any non-zero flag byte reads back as true, not only 1.
            sd.UsesOriginalColor = (UsesOriginalColor != 0);
            sd.Color = System.Drawing.Color.FromArgb(this.Color);
            sd.Alpha = this.Alpha;
            sd.Fixation = (SizeFixationType)this.Fixation;
            sd.Size = this.Size;
            sd.MinSize = this.MinSize;
            sd.MaxSize = this.MaxSize;
            sd.VariableColor = System.Drawing.Color.FromArgb(this.VariableColor);
            sd.UsesVariableColor = (this.UsesVariableColor != 0);
            sd.TransparentColor = System.Drawing.Color.FromArgb(this.TransparentColor);
            sd.HotSpot = new PointF(this.HotSpotX, this.HotSpotY);
            return sd;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is RGX_SymbolDescription))
                return false;
            RGX_SymbolDescription a = (RGX_SymbolDescription)obj;
            // Compares all thirteen stored fields. Colors are compared as ARGB ints and flags as
            // raw bytes.
            return a.Alpha == this.Alpha && a.Color == this.Color && a.Fixation == this.Fixation
                && a.HotSpotX == this.HotSpotX && a.HotSpotY == this.HotSpotY
                && a.MaxSize == this.MaxSize && a.MinSize == this.MinSize && a.Size == this.Size
                && a.SymbolRef == this.SymbolRef && a.TransparentColor == this.TransparentColor
                && a.UsesOriginalColor == this.UsesOriginalColor && a.UsesVariableColor == this.UsesVariableColor
                && a.VariableColor == this.VariableColor;
        }

        public override int GetHashCode()
        {
            return Alpha.GetHashCode() ^ Color.GetHashCode() ^ Fixation.GetHashCode()
                ^ HotSpotX.GetHashCode() ^ HotSpotY.GetHashCode() ^ MaxSize.GetHashCode()
                ^ MinSize.GetHashCode() ^ Size.GetHashCode() ^ SymbolRef.GetHashCode()
                ^ TransparentColor.GetHashCode() ^ UsesOriginalColor.GetHashCode() ^ UsesVariableColor.GetHashCode()
                ^ VariableColor.GetHashCode();
        }

        /// <summary>
        /// Writes the 40-byte memory image of the struct.
        /// </summary>
        public unsafe void WriteTo(BinaryWriter bw)
        {
            fixed (RGX_SymbolDescription* p0 = &this)
            {
                byte* p = (byte*)p0;
                for (int i = 0; i < sizeof(RGX_SymbolDescription); i++)
                {
                    bw.Write(p[i]);
                }
            }
        }

        /// <summary>
        /// Reads the 40 bytes straight into a zeroed struct. SymbolRef then refers to a key in
        /// whichever project the caller resolves it against.
        /// </summary>
        public static unsafe RGX_SymbolDescription ReadFrom(BinaryReader br)
        {
            RGX_SymbolDescription sd = new RGX_SymbolDescription();
            byte* p = (byte*)(&sd);
            for (int i = 0; i < sizeof(RGX_SymbolDescription); i++)
            {
                p[i] = br.ReadByte();
            }
            return sd;
        }
    }

    /// <summary>
    /// 87 bytes. Offsets 0 to 63 hold the family name as up to 32 UTF-16 chars starting at
    /// _FontNameStart. These are followed by Style at 64, three floats, Fixation at 77, two ARGB
    /// ints and Effect at 86.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    public struct RGX_FontDescription
    {
        [FieldOffset(0)]
        public char _FontNameStart;

        [FieldOffset(64)]
        public byte Style;

        [FieldOffset(65)]
        public float Size;

        [FieldOffset(69)]
        public float MinSize;

        [FieldOffset(73)]
        public float MaxSize;

        [FieldOffset(77)]
        public byte Fixation;

        [FieldOffset(78)]
        public int Foreground;

        [FieldOffset(82)]
        public int Background;

        [FieldOffset(86)]
        public byte Effect;

        public unsafe RGX_FontDescription(FontDescription fd)
        {
            fixed (char* p = &_FontNameStart)
            {
                // Copies at most 32 chars of the family name into the name area and zero-fills the
                // rest. For example, "Arial" fills chars 0 to 4 and zeroes 5 to 31. A name of 32
                // or more chars is cut to 32 and gets no terminating zero.
                int nameLength = Math.Min(fd.FontFamily.Length, 32);
                for (int i = 0; i < nameLength; i++)
                {
                    p[i] = fd.FontFamily[i];
                }

                for (int i = nameLength; i < 32; i++)
                {
                    p[i] = (char)0;
                }
            }
            // The FontStyle flags are narrowed to one byte, which ToFontDescription casts back.
            this.Style = (byte)fd.Style; ;
            this.Size = fd.Size;
            this.MinSize = fd.MinSize;
            this.MaxSize = fd.MaxSize;
            this.Fixation = (byte)fd.Fixation;
            this.Foreground = fd.Foreground.ToArgb();
            this.Background = fd.Background.ToArgb();
            this.Effect = (byte)fd.Effect;
        }

        public unsafe FontDescription ToFontDescription()
        {
            FontDescription fd = new FontDescription();
            fixed (char* p = &_FontNameStart)
            {
                // Reads up to the first NUL char, or all 32 chars of the name area if none.
                int len = 0;
                while (len < 32 && p[len] != 0)
                    len++;
                fd.FontFamily = new String(p, 0, len);
            }
            fd.Style = (System.Drawing.FontStyle)Style;
            fd.Size = Size;
            fd.MinSize = MinSize;
            fd.MaxSize = MaxSize;
            fd.Fixation = (SizeFixationType)Fixation;
            fd.Foreground = Color.FromArgb(Foreground);
            fd.Background = Color.FromArgb(Background);
            fd.Effect = (FontEffect)Effect;
            return fd;
        }

        public override unsafe int GetHashCode()
        {
            // Mixes the scalar fields first, then XORs each name char up to and including the
            // first zero, at most 32. Chars after the terminator do not affect the hash.
            int hash = Style.GetHashCode() ^ Size.GetHashCode()
                ^ MinSize.GetHashCode() ^ MaxSize.GetHashCode() ^ Fixation.GetHashCode()
                ^ Foreground.GetHashCode() ^ Background.GetHashCode() ^ Effect.GetHashCode();
            fixed (char* p = & _FontNameStart)
            {
                for (int i = 0; i < 32; i++)
                {
                    hash ^= p[i].GetHashCode();
                    if (p[i] == 0)
                        break;
                }
            }
            return hash;
        }

        /// <summary>
        /// Writes all 87 bytes, including the zero-filled tail of the name area.
        /// </summary>
        public unsafe void WriteTo(BinaryWriter bw)
        {
            fixed (RGX_FontDescription* p0 = &this)
            {
                byte* p = (byte*)p0;
                for (int i = 0; i < sizeof(RGX_FontDescription); i++)
                {
                    bw.Write(p[i]);
                }
            }
        }

        /// <summary>
        /// Reads the 87 bytes into the struct. The name is recovered later by ToFontDescription,
        /// which stops at the first zero char.
        /// </summary>
        public static unsafe RGX_FontDescription ReadFrom(BinaryReader br)
        {
            RGX_FontDescription r = new RGX_FontDescription();
            byte* p = (byte*)(&r);
            for (int i = 0; i < sizeof(RGX_FontDescription); i++)
            {
                p[i] = br.ReadByte();
            }
            return r;
        }
    }

    /// <summary>
    /// 21 bytes: an ARGB color at 0, a PointF offset taking 8 bytes at 4, two floats at 12 and 16,
    /// and a Fixation byte at 20.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    public struct RGX_ShadowDescription
    {
        [FieldOffset(0)]
        public Int32 ShadowColor;

        [FieldOffset(4)]
        public PointF Offset;

        [FieldOffset(12)]
        public float MinOffset;

        [FieldOffset(16)]
        public float MaxOffset;

        [FieldOffset(20)]
        public byte Fixation;

        public RGX_ShadowDescription(ShadowDescription sd)
        {
            this.ShadowColor = sd.ShadowColor.ToArgb();
            this.Offset = sd.Offset;
            this.MinOffset = sd.MinOffset;
            this.MaxOffset = sd.MaxOffset;
            this.Fixation = (byte)sd.Fixation;
        }

        public ShadowDescription ToShadowDescription()
        {
            ShadowDescription r = new ShadowDescription();
            r.ShadowColor = Color.FromArgb(ShadowColor);
            r.Offset = Offset;
            r.MinOffset = MinOffset;
            r.MaxOffset = MaxOffset;
            r.Fixation = (SizeFixationType)Fixation;
            return r;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is RGX_ShadowDescription))
                return false;
            RGX_ShadowDescription a = (RGX_ShadowDescription)obj;
            // The offset is compared with PointF equality, which matches X and Y.
            return a.ShadowColor == this.ShadowColor && a.Offset == this.Offset && a.Fixation == this.Fixation && a.MinOffset == this.MinOffset
                && a.MaxOffset == this.MaxOffset;
        }

        public override int GetHashCode()
        {
            return ShadowColor.GetHashCode() ^ Offset.GetHashCode() ^ MinOffset.GetHashCode() ^ MaxOffset.GetHashCode() ^ Fixation.GetHashCode();
        }

        /// <summary>
        /// Writes the 21-byte memory image of the struct.
        /// </summary>
        public unsafe void WriteTo(BinaryWriter bw)
        {
            fixed (RGX_ShadowDescription* p0 = &this)
            {
                byte* p = (byte*)p0;
                for (int i = 0; i < sizeof(RGX_ShadowDescription); i++)
                {
                    bw.Write(p[i]);
                }
            }
        }

        /// <summary>
        /// Reads back the 21 bytes written by WriteTo.
        /// </summary>
        public static unsafe RGX_ShadowDescription ReadFrom(BinaryReader br)
        {
            RGX_ShadowDescription r = new RGX_ShadowDescription();
            byte* p = (byte*)(&r);
            for (int i = 0; i < sizeof(RGX_ShadowDescription); i++)
            {
                p[i] = br.ReadByte();
            }
            return r;
        }
    }

    /// <summary>
    /// 32 bytes: two 16-byte decimals.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    public struct RGX_CategoryRange
    {
        [FieldOffset(0)]
        public decimal LowerBound;

        [FieldOffset(16)]
        public decimal UpperBound;

        /// <summary>
        /// Uses BinaryWriter's 16-byte decimal encoding, LowerBound first. ReadFrom reads the two
        /// values back in the same order.
        /// </summary>
        public void WriteTo(BinaryWriter bw)
        {
            bw.Write(this.LowerBound);
            bw.Write(this.UpperBound);
        }

        public static RGX_CategoryRange ReadFrom(BinaryReader br)
        {
            RGX_CategoryRange cr = new RGX_CategoryRange();
            cr.LowerBound = br.ReadDecimal();
            cr.UpperBound = br.ReadDecimal();
            return cr;
        }
    }

    /// <summary>
    /// Wraps a Progress object together with three handlers, any of which may be null. Each Fire
    /// method passes the same Progress to its handler and does nothing when that handler is null.
    /// </summary>
    public class EventProgressParam
    {
        public Progress Progress;
        private ProgressHandler _start;
        private ProgressHandler _step;
        private ProgressHandler _reset;

        public EventProgressParam(Progress pp, ProgressHandler start, ProgressHandler step, ProgressHandler reset)
        {
            Progress = pp;
            _start = start;
            _step = step;
            _reset = reset;
        }

        public void FireStart()
        {
            if (_start != null)
                _start(Progress);
        }

        /// <summary>
        /// Clamps the value into [Progress.Minimum, Progress.Maximum] before storing it. For
        /// example, with bounds 0 and 100, 150 becomes 100 and -5 becomes 0.
        /// </summary>
        public void FireStep(int value)
        {
            if (value < Progress.Minimum)
                value = Progress.Minimum;
            if (value > Progress.Maximum)
                value = Progress.Maximum;
            Progress.Value = value;
            if (_step != null)
                _step(Progress);
        }

        /// <summary>
        /// Notifies the step handler without changing Progress.Value, for callers that set the
        /// value themselves.
        /// </summary>
        public void FireStep()
        {
            if (_step != null)
                _step(Progress);
        }

        public void FireReset()
        {
            if (_reset != null)
                _reset(Progress);
        }

        /// <summary>
        /// Reads Progress.Cancelled directly, so Progress must be set. This class keeps no cancel
        /// flag of its own.
        /// </summary>
        public bool Cancelled
        {
            get
            {
                return Progress.Cancelled;
            }
        }
    }

    /// <summary>
    /// Represents a "map legend item" to be displayed within a map legend.
    /// </summary>
    public struct MapLegendItem : IEquatable<MapLegendItem>
    {
        /// <summary>
        /// The type of the map legend item.
        /// </summary>
        public MapLegendItemType Type;
        /// <summary>
        /// Refers to the MapItem, if the item type is MapItem.
        /// </summary>
        public Int32 MapItemKey;   // Int32 for serializing!
        /// <summary>
        /// The content of the free text item if the item type is FreeText.
        /// </summary>
        public String Text;
        /// <summary>
        /// The predefined style for a free text item.
        /// </summary>
        public LegendTextStyle TextStyle;
        /// <summary>
        /// Optional exact text style.
        /// </summary>
        public FontDescription IndividualFont;
        /// <summary>
        /// Optional exact text alignment.
        /// </summary>
        public StringAlignment IndividualAlignment;
        /// <summary>
        /// Indicates whether this legend item is visible or not.
        /// </summary>
        public Boolean Visible;

        /// <summary>
        /// Compares for equality with another MapLegendItem.
        /// </summary>
        /// <param name="other">The item to compare with.</param>
        /// <returns>true if items are identical.</returns>
        public bool Equals(MapLegendItem other)
        {
            // Items of different Type are never equal. Within a type, only the fields that type
            // uses are compared, and Visible is never compared.
            if (this.Type != other.Type)
                return false;
            switch (this.Type)
            {
                case MapLegendItemType.MapItem:
                    // A map item is identified by its key alone, so its text fields are ignored.
                    return (this.MapItemKey == other.MapItemKey);
                case MapLegendItemType.FreeText:
                    // Free text compares Text with ordinal String.Equals, where null equals only
                    // null, and also compares style, font and alignment. MapItemKey is ignored.
                    return (String.Equals(this.Text, other.Text) && this.TextStyle == other.TextStyle
                        && this.IndividualFont == other.IndividualFont && this.IndividualAlignment == other.IndividualAlignment);
                default:
                    return false;
            }
        }
    }

    /// <summary>
    /// Bundles what an editor needs for one legend text: where to place it, the font, the current
    /// text and a callback that receives the edited string.
    /// </summary>
    public class MapLegendTextEditInfo
    {
        /// <summary>
        /// Rectangle in internal coordinates.
        /// </summary>
        public RECTANGLE LayoutRectangle;
        /// <summary>
        /// Font to be used for rendering the text.
        /// </summary>
        public FontDescription Font;
        /// <summary>
        /// Text rendered.
        /// </summary>
        public String Text;
        /// <summary>
        /// Callback to apply changed text value.
        /// </summary>
        public UpdateTextDelegate Update;

        /// <summary>
        /// Receives the edited string, so whoever fills Update decides where the new text is
        /// stored.
        /// </summary>
        public delegate void UpdateTextDelegate(String newText);
    }
    
    /// <summary>
    /// Holds the appearance of the whole legend: its rectangle, background brush, frame pen, shadow
    /// and one font for each item level.
    /// </summary>
    public class LegendSettings
    {
        /// <summary>
        /// Rectangle in internal coordinates.
        /// </summary>
        public RECTANGLE Rectangle;
        /// <summary>
        /// Background brush.
        /// </summary>
        public BrushDescription Brush;
        /// <summary>
        /// Frame pen.
        /// </summary>
        public PenDescription Pen;
        /// <summary>
        /// Background shadow.
        /// </summary>
        public ShadowDescription Shadow;
        /// <summary>
        /// Font to be used in map legend items.
        /// </summary>
        public FontDescription NormalFont;
        /// <summary>
        /// Font to be used in group heading map legend items.
        /// </summary>
        public FontDescription Heading1Font;
        /// <summary>
        /// Font to be used in heading map legend items.
        /// </summary>
        public FontDescription Heading2Font;
        /// <summary>
        /// Font to be used in subheading map legend items.
        /// </summary>
        public FontDescription Heading3Font;
    }
    
    /// <summary>
    /// 40 bytes: a 16-byte bounding box at 0, then HilbertCode at 16, ObjectIndex at 20 and two
    /// 64-bit offsets at 24 and 32.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    public struct ImportObjectDescription : IComparable<ImportObjectDescription>
    {
        [FieldOffset(0)]
        private RGX_BoundingBox _boundingBox;

        [FieldOffset(16)]
        public UInt32 HilbertCode;

        [FieldOffset(20)]
        public Int32 ObjectIndex;

        [FieldOffset(24)]
        public Int64 TemplateOffset;

        [FieldOffset(32)]
        public Int64 RgpOffset;

        /// <summary>
        /// Each get converts the stored RGX_BoundingBox with ToBoundingBox, and each set replaces
        /// it, so the box is kept only in its RGX_ form.
        /// </summary>
        public BoundingBox BoundingBox
        {
            get
            {
                return _boundingBox.ToBoundingBox();
            }
            set
            {
                _boundingBox = new RGX_BoundingBox(value);
            }
        }

        /// <summary>
        /// Sorts ascending by HilbertCode, then by ObjectIndex. The codes are compared rather than
        /// subtracted because a UInt32 difference would wrap. For example, codes 1 and 3 give -1.
        /// </summary>
        public Int32 CompareTo(ImportObjectDescription other)
        {
            if (this.HilbertCode != other.HilbertCode)
            {
                if (this.HilbertCode < other.HilbertCode)
                    return -1;
                else
                    return +1;
            }
            else
            {
                // With equal codes the index difference decides. For example, indexes 3 and 7 give
                // -4, so index 3 sorts first.
                return this.ObjectIndex - other.ObjectIndex;
            }
        }

        /// <summary>
        /// Has the Comparison&lt;ImportObjectDescription&gt; shape, so it can be passed to
        /// Array.Sort or List&lt;T&gt;.Sort.
        /// </summary>
        public static Int32 Compare(ImportObjectDescription a, ImportObjectDescription b)
        {
            return a.CompareTo(b);
        }
    }

    /// <summary>
    /// Holds, for a fixed number of zones, a distance bound per zone and a bound per zone for each
    /// potential dimension, plus a name and a target column id for each dimension. Both setters
    /// keep each bound sequence non-decreasing from zone to zone.
    /// </summary>
    public class IsochronBounds
    {
        private Int32 _zoneCount, _dimensionCount;
        /// <summary>
        /// Min value of distance in each zone.
        /// </summary>
        private Single[] _distanceBounds;
        /// <summary>
        /// One column for each potential.
        /// </summary>
        private Double[,] _potentialBounds;
        private string[] _potentialColumnNames;
        private int _distanceTargetColumn;
        private int[] _potentialTargetColumns;

        /// <summary>
        /// Every bound starts at positive infinity and every target column id, including the
        /// distance one, starts at -1. Names start as null.
        /// </summary>
        public IsochronBounds(Int32 zoneCount, Int32 dimensionCount)
        {
            _zoneCount = zoneCount;
            _dimensionCount = dimensionCount;
            _distanceBounds = new Single[_zoneCount];
            _potentialBounds = new Double[_zoneCount, _dimensionCount];
            _potentialColumnNames = new string[_dimensionCount];
            _distanceTargetColumn = -1;
            _potentialTargetColumns = new int[_dimensionCount];
            for (Int32 i = 0; i < _dimensionCount; i++)
            {
                _potentialTargetColumns[i] = -1;
            }
            for (Int32 i = 0; i < _zoneCount; i++)
            {
                _distanceBounds[i] = Single.PositiveInfinity;
                for (Int32 j = 0; j < _dimensionCount; j++)
                {
                    _potentialBounds[i, j] = Double.PositiveInfinity;
                }
            }
        }

        public Int32 ZoneCount
        {
            get
            {
                return _zoneCount;
            }
        }

        public Int32 DimensionCount
        {
            get
            {
                return _dimensionCount;
            }
        }

        public Single GetDistanceBound(Int32 zoneIdx)
        {
            return _distanceBounds[zoneIdx];
        }

        /// <summary>
        /// Stores the value, then lowers earlier zones to at most that value and raises later zones
        /// to at least it, so the latest write overrides any conflict. For example, with three
        /// zones at infinity, setting zone 1 to 10 gives [10, 10, infinity]. Then setting zone 0 to
        /// 5 gives [5, 10, infinity], and setting zone 2 to 3 gives [3, 3, 3].
        /// </summary>
        public void SetDistanceBound(Int32 zoneIdx, Single distance)
        {
            _distanceBounds[zoneIdx] = distance;
            for (Int32 i = 0; i < zoneIdx; i++)
            {
                _distanceBounds[i] = Math.Min(_distanceBounds[i], distance);
            }
            for (Int32 i = zoneIdx + 1; i < _zoneCount; i++)
            {
                _distanceBounds[i] = Math.Max(_distanceBounds[i], distance);
            }
        }

        public Double GetPotentialBound(Int32 zoneIdx, Int32 dimensionIdx)
        {
            return _potentialBounds[zoneIdx, dimensionIdx];
        }

        /// <summary>
        /// Applies the same rule as SetDistanceBound within column dimensionIdx only. Other
        /// dimensions are left untouched.
        /// </summary>
        public void SetPotentialBound(Int32 zoneIdx, Int32 dimensionIdx, Double value)
        {
            _potentialBounds[zoneIdx, dimensionIdx] = value;
            for (Int32 i = 0; i < zoneIdx; i++)
            {
                _potentialBounds[i, dimensionIdx] = Math.Min(_potentialBounds[i, dimensionIdx], value);
            }
            for (Int32 i = zoneIdx + 1; i < _zoneCount; i++)
            {
                _potentialBounds[i, dimensionIdx] = Math.Max(_potentialBounds[i, dimensionIdx], value);
            }
        }

        public string GetPotentialColumnName(int dimensionIdx)
        {
            return _potentialColumnNames[dimensionIdx];
        }
        public void SetPotentialColumnName(int dimensionIdx, string name)
        {
            _potentialColumnNames[dimensionIdx] = name;
        }
        public bool ContainsPotentialColumnName(string name)
        {
            // Uses the default case-sensitive string equality of Array.IndexOf. Because unset
            // names are null, a null name matches any dimension not yet named.
            return (Array.IndexOf(_potentialColumnNames, name) >= 0);
        }

        /// <summary>
        /// Returns the internal array itself, so changes made through it change the stored names.
        /// </summary>
        public string[] ColumnNames
        {
            get
            {
                return _potentialColumnNames;
            }
        }

        public int DistanceTargetColumnId
        {
            get
            {
                return _distanceTargetColumn;
            }
            set
            {
                _distanceTargetColumn = value;
            }
        }

        /// <summary>
        /// Returns -1 until SetPotentialTargetColumnId has been called for that dimension.
        /// </summary>
        public int GetPotentialTargetColumnId(int dimensionIdx)
        {
            return _potentialTargetColumns[dimensionIdx];
        }
        public void SetPotentialTargetColumnId(int dimensionIdx, int columnId)
        {
            _potentialTargetColumns[dimensionIdx] = columnId;
        }
    }

    public struct SkinDescription
    {
        public string ID;
        public string Name;
        public string Description;

        public SkinDescription(string id, string name, string description)
        {
            this.ID = id;
            this.Name = name;
            this.Description = description;
        }
    }

    /// <summary>
    /// Sorts by Offset, then Length, then Forward, with false before true.
    /// </summary>
    public struct SGO_SegmentDescription : IEquatable<SGO_SegmentDescription>, IComparable<SGO_SegmentDescription>
    {
        public long Offset;
        public int Length;
        public bool Forward;

        public int CompareTo(SGO_SegmentDescription other)
        {
            if (Offset != other.Offset)
                return Offset.CompareTo(other.Offset);
            if (Length != other.Length)
                return Length.CompareTo(other.Length);
            return Forward.CompareTo(other.Forward);
        }

        public bool Equals(SGO_SegmentDescription other)
        {
            // Equal only when Offset, Length and Forward all match, since CompareTo returns zero
            // only in that case.
            return CompareTo(other) == 0;
        }
    }
}
