using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;

namespace SymeLor.GeoMarketing.Compatibility
{
    /// <summary>
    /// 32 bytes: the short type and two padding bytes, two colors, the background mode, then 16 bytes
    /// of pattern info (hatch style, 8 bitmap rows in every other byte, gradient mode or texture ID).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct TpBrush
    {
        public short Type;
        public int Color1;
        public int Color2;
        public int BkMode;
        public ulong Info1;
        public ulong Info2;

        public void WriteTo(BinaryWriter writer)
        {
            writer.Write(Type);
            writer.Write((short)0);
            writer.Write(Color1);
            writer.Write(Color2);
            writer.Write(BkMode);
            writer.Write(Info1);
            writer.Write(Info2);
        }
    }

    /// <summary>
    /// One line of a pen, 20 bytes: the short style is followed by two padding bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct TpPenItem
    {
        public short Style;
        public int Width;
        public int Color1;
        public int Color2;
        public int BkMode;

        public void WriteTo(BinaryWriter writer)
        {
            writer.Write(Style);
            writer.Write((short)0);
            writer.Write(Width);
            writer.Write(Color1);
            writer.Write(Color2);
            writer.Write(BkMode);
        }
    }

    /// <summary>
    /// 64 bytes: the number of lines in use and the size fixation, then always three 20-byte lines.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct TpPen
    {
        public short NumItems;
        public short bFix;
        public TpPenItem Item1;
        public TpPenItem Item2;
        public TpPenItem Item3;

        public void WriteTo(BinaryWriter writer)
        {
            writer.Write(NumItems);
            writer.Write(bFix);
            Item1.WriteTo(writer);
            Item2.WriteTo(writer);
            Item3.WriteTo(writer);
        }
    }

    /// <summary>
    /// 24 bytes: style, width and length of the start arrow, then of the end arrow.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct TpArrow
    {
        public int StartStyle;
        public int StartWidth;
        public int StartLength;
        public int EndStyle;
        public int EndWidth;
        public int EndLength;

        public void WriteTo(BinaryWriter writer)
        {
            writer.Write(StartStyle);
            writer.Write(StartWidth);
            writer.Write(StartLength);
            writer.Write(EndStyle);
            writer.Write(EndWidth);
            writer.Write(EndLength);
        }
    }

    /// <summary>
    /// 276 bytes: the symbol resource ID (1 to 25 are built in), the symbol file name spanning 260
    /// bytes (4 to 263; only its first byte is declared), color, size and size fixation.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack = 4)]
    public struct TpSymbol
    {
        [FieldOffset(0)]
        public int ResourceID;
        [FieldOffset(4)]
        public byte _chName;
        [FieldOffset(264)]
        public int Color;
        [FieldOffset(268)]
        public int lSize;
        [FieldOffset(272)]
        public int bFix;

        public unsafe void WriteTo(BinaryWriter writer)
        {
            writer.Write(ResourceID);
            byte[] name = new byte[260];
            fixed (byte* p = &_chName)
                Marshal.Copy((System.IntPtr)p, name, 0, 260);
            writer.Write(name);
            writer.Write(Color);
            writer.Write(lSize);
            writer.Write(bFix);
        }
    }

    /// <summary>
    /// 20 bytes: offset, color and two reserved ints.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct TpShadow
    {
        public Size szOffset;
        public int Color;
        public int lReserved1;
        public int lReserved2;

        public void WriteTo(BinaryWriter writer)
        {
            writer.Write(szOffset.Width);
            writer.Write(szOffset.Height);
            writer.Write(Color);
            writer.Write(lReserved1);
            writer.Write(lReserved2);
        }
    }

    /// <summary>
    /// 76 bytes: a LOGFONT with a 32-byte face name (28 to 59), then text color, background color,
    /// background mode and the size fixation, which two padding bytes follow.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public unsafe struct TpFont
    {
        public int lfHeight;
        public int lfWidth;
        public int lfEscapement;
        public int lfOrientation;
        public int lfWeight;
        public byte lfItalic;
        public byte lfUnderline;
        public byte lfStrikeOut;
        public byte lfCharSet;
        public byte lfOutPrecision;
        public byte lfClipPrecision;
        public byte lfQuality;
        public byte lfPitchAndFamily;
        public fixed byte _lfFaceName[32];
        public int TextColor;
        public int BackgroundColor;
        public int BkMode;
        public short bFix;

        public void WriteTo(BinaryWriter writer)
        {
            writer.Write(lfHeight);
            writer.Write(lfWidth);
            writer.Write(lfEscapement);
            writer.Write(lfOrientation);
            writer.Write(lfWeight);
            writer.Write(lfItalic);
            writer.Write(lfUnderline);
            writer.Write(lfStrikeOut);
            writer.Write(lfCharSet);
            writer.Write(lfOutPrecision);
            writer.Write(lfClipPrecision);
            writer.Write(lfQuality);
            writer.Write(lfPitchAndFamily);
            fixed (byte* p = _lfFaceName)
                for (int i = 0; i < 32; i++)
                    writer.Write(p[i]);
            writer.Write(TextColor);
            writer.Write(BackgroundColor);
            writer.Write(BkMode);
            writer.Write(bFix);
            writer.Write((short)0);
        }
    }
}
