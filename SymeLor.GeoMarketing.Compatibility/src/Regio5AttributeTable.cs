/*
 * Reads a binary table of drawing attributes (brushes, pens, symbols, fonts, arrows and shadows)
 * from a stream and turns each record into the shared description types used for rendering. The
 * instance constructor reads the six sections in a fixed order, and the Get methods then pick
 * entries by index and adapt their sizes to layout or map units. A static constructor loads 25
 * built-in symbol images from an embedded resource set, and every symbol record with an id from 1
 * to 25 reuses one of them. Static Convert overloads build the same description types from
 * in-memory Tp structures, and helper methods convert between COLORREF-style colour values and
 * character-set codes.
 */
using System;
using System.Text;
using System.IO;
using System.Resources;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Compatibility
{
    /// <summary>
    /// Holds one set of attribute tables for a single stream. The tables are filled once by the
    /// constructor, and the Get methods then read from them by index.
    /// </summary>
    public sealed class Regio5AttributeTable
    {
        #region Fields

        /// <summary>
        /// Built-in symbols shared by every instance and by the static readers. A symbol id n (1 to
        /// 25) maps to entry n - 1.
        /// </summary>
        static SymbolDescription[] _symbols;
        BrushDescription[] _brushTable;
        /// <summary>
        /// Both arrays hold PenDescription values, but GetPen takes only the StartArrow and
        /// EndArrow parts from _arrowTable entries.
        /// </summary>
        PenDescription[] _penTable, _arrowTable;
        SymbolDescription[] _symbolTable;
        FontDescription[] _fontTable;
        /// <summary>
        /// The three font arrays run in parallel: the same index selects a font, its rotation angle
        /// and its encoding.
        /// </summary>
        float[] _fontAngleTable;
        /// <summary>
        /// An entry can be null when the charset maps to no encoding or when looking up the
        /// encoding failed.
        /// </summary>
        Encoding[] _fontEncodingTable;
        ShadowDescription[] _shadowTable;

        #endregion

        #region Constructor

        /// <summary>
        /// Runs once, before the first use of the type. It must finish before any symbol record
        /// with a built-in id is read, because those records pull their image and variable colour
        /// from _symbols.
        /// </summary>
        static Regio5AttributeTable()
        {
            _symbols = new SymbolDescription[25];
            Assembly ourAssembly = Assembly.GetExecutingAssembly ();
            using (Stream res = ourAssembly.GetManifestResourceStream ("SymeLor.GeoMarketing.Compatibility.Regio5Symbols.resources"))
            {
                using (ResourceSet rs = new ResourceSet (res))
                {
                    // Resource keys are 1-based ("SYMBOL_1" to "SYMBOL_25") while the array is
                    // 0-based, hence index + 1 in both the key and the switch.
                    for (int index = 0 ; index < 25 ; ++index)
                    {
                        byte[] image = (byte[])rs.GetObject (("SYMBOL_" + (index + 1)));
                        _symbols[index] = SymbolDescription.CreateEmpty ();
                        _symbols[index].RawImage = image;
                        _symbols[index].UsesVariableColor = true;
                        // Picks each built-in symbol's default variable colour by its 1-based id;
                        // for example index 21 is id 22, which gets blue. Every id from 1 to 25
                        // appears in exactly one case.
                        switch (index + 1)
                        {
                            case 1:
                            case 2:
                            case 3:
                            case 4:
                            case 5:
                            case 6:
                            case 7:
                            case 8:
                            case 10:
                            case 15:
                            case 16:
                            case 19:
                                _symbols[index].VariableColor = Color.Red;
                                break;
                            case 11:
                            case 13:
                            case 14:
                            case 17:
                            case 18:
                            case 21:
                                _symbols[index].VariableColor = Color.Yellow;
                                break;
                            case 9:
                            case 12:
                            case 20:
                                _symbols[index].VariableColor = Color.Lime;
                                break;
                            case 22:
                                _symbols[index].VariableColor = Color.Blue;
                                break;
                            case 23:
                                _symbols[index].VariableColor = Color.FromArgb (252, 180, 6);
                                break;
                            case 24:
                                _symbols[index].VariableColor = Color.FromArgb (204, 204, 204);
                                break;
                            case 25:
                                _symbols[index].VariableColor = Color.FromArgb (0, 153, 255);
                                break;
                        }
                    }
                }
            }
        }
        #endregion

        #region Constructor & Stream Reading Methods

        /// <summary>
        /// Reads the sections in the order brushes, pens, symbols, fonts, arrows, shadows, and the
        /// stream must follow that order. Each section starts with header words that are skipped
        /// (four before the brushes, three before each later section), then an Int32 count, then
        /// that many fixed-size records. Reading stops right after the last shadow record.
        /// </summary>
        public Regio5AttributeTable (BinaryReader br)
        {
            br.ReadUInt32 (); br.ReadUInt32 (); br.ReadUInt32 (); br.ReadUInt32 ();
            int brushCount = br.ReadInt32 ();
            _brushTable = new BrushDescription[brushCount];
            for (int index = 0 ; index < brushCount ; ++index)
            {
                // The brush reader changes only some fields for each style, so every entry starts
                // from defaults first.
                _brushTable[index] = BrushDescription.CreateDefault ();
                ReadBrushDescription (br, ref (_brushTable[index]));
            }

            br.ReadUInt32 (); br.ReadUInt32 (); br.ReadUInt32 ();
            int penCount = br.ReadInt32 ();
            _penTable = new PenDescription[penCount];
            for (int index = 0 ; index < penCount ; ++index)
            {
                _penTable[index] = PenDescription.CreateDefault ();
                ReadPenDescription (br, ref (_penTable[index]));
            }

            br.ReadUInt32 (); br.ReadUInt32 (); br.ReadUInt32 ();
            int symbolCount = br.ReadInt32 ();
            _symbolTable = new SymbolDescription[symbolCount];
            for (int index = 0 ; index < symbolCount ; ++index)
            {
                _symbolTable[index] = SymbolDescription.CreateEmpty ();
                ReadSymbolDescription (br, ref (_symbolTable[index]));
            }
            br.ReadUInt32 (); br.ReadUInt32 (); br.ReadUInt32 ();
            int fontCount = br.ReadInt32 ();
            _fontTable = new FontDescription[fontCount];
            _fontAngleTable = new float[fontCount];
            _fontEncodingTable = new Encoding[fontCount];
            // Unlike brushes, pens and symbols, font entries are not reset to a default before
            // reading; ReadFontDescription sets the fields it uses directly.
            for (int index = 0 ; index < fontCount ; ++index)
                ReadFontDescription (br, ref (_fontTable[index]), ref (_fontAngleTable[index]), ref (_fontEncodingTable[index]));

            br.ReadUInt32 (); br.ReadUInt32 (); br.ReadUInt32 ();
            int arrowCount = br.ReadInt32 ();
            _arrowTable = new PenDescription[arrowCount];
            for (int index = 0 ; index < arrowCount ; ++index)
                ReadArrowDescription (br, ref (_arrowTable[index]));

            br.ReadUInt32 (); br.ReadUInt32 (); br.ReadUInt32 ();
            int shadowCount = br.ReadInt32 ();
            _shadowTable = new ShadowDescription[shadowCount];
            for (int index = 0 ; index < shadowCount ; ++index)
            {
                _shadowTable[index] = ShadowDescription.CreateDefault ();
                ReadShadowDescription (br, ref (_shadowTable[index]));
            }
        }

        /// <summary>
        /// Returns a fresh copy of the raw image of built-in symbol 25, so changes made by callers
        /// do not reach the shared _symbols array.
        /// </summary>
        public static byte[] MultimediaRawData
        {
            get { return (byte[])_symbols[24].RawImage.Clone (); }
        }

        /// <summary>
        /// Out-of-range indexes are clamped to the last entry only at the top end; for example,
        /// with 5 brushes, index 9 gives entry 4. A negative index, or any index into an empty
        /// table, throws IndexOutOfRangeException. The other Get methods clamp the same way.
        /// </summary>
        public BrushDescription GetBrush (int index)
        {
            if (index >= _brushTable.Length)
                index = _brushTable.Length - 1;
            return (_brushTable[index]);
        }

        public int BrushCount
        {
            get { return (_brushTable.Length); }
        }

        /// <summary>
        /// An arrowIndex below zero keeps the pen's own arrows. Otherwise the start and end arrows
        /// come from the (clamped) arrow entry. When fix is false, the size is converted to map
        /// units through the projection and the pen becomes geo-fixed. When fix is true, the stored
        /// size is kept as it is and marked as a layout size.
        /// </summary>
        public PenDescription GetPen (int penIndex, int arrowIndex, bool fix, Regio5Projection proj)
        {
            if (penIndex >= _penTable.Length)
                penIndex = _penTable.Length - 1;
            PenDescription pen = _penTable[penIndex];
            if (arrowIndex >= 0)
            {
                if (arrowIndex >= _arrowTable.Length)
                    arrowIndex = _arrowTable.Length - 1;
                pen.StartArrow = _arrowTable[arrowIndex].StartArrow;
                pen.EndArrow = _arrowTable[arrowIndex].EndArrow;
            }
            if (!fix)
            {
                // The size is cut to an int before conversion, so a fractional part left by
                // NormalizeSize is dropped here.
                pen.Size = (float)proj.ConvertToMapUnits ((int)pen.Size);
                pen.Fixation = SizeFixationType.Geo;
            }
            else
                pen.Fixation = SizeFixationType.Layout;
            return (pen);
        }

        public int PenCount
        {
            get { return (_penTable.Length); }
        }

        /// <summary>
        /// A font stored in the table keeps its raw record height. Geo fonts convert it with the
        /// projection; layout fonts treat it as points and convert it to layout units.
        /// </summary>
        public FontDescription GetFont (int index, bool fix, Regio5Projection proj)
        {
            if (index >= _fontTable.Length)
                index = _fontTable.Length - 1;
            FontDescription font = _fontTable[index];
            if (!fix)
            {
                font.Size = (float)proj.ConvertToMapUnits ((int)font.Size);
                font.Fixation = SizeFixationType.Geo;
            }
            else
            {
                font.Size = (float)UnitConverter.PointToLayoutUnits (font.Size);
                font.Fixation = SizeFixationType.Layout;
            }
            return (font);
        }

        /// <summary>
        /// Stored angles are the negated orientation divided by ten, so they can be negative. A
        /// negative value is moved into the positive range by adding 360; for example, -45 becomes
        /// 315. A value below -360 would stay negative, because only a single 360 is added.
        /// </summary>
        public float GetFontAngle (int index)
        {
            if (index >= _fontAngleTable.Length)
                index = _fontAngleTable.Length - 1;
            if (_fontAngleTable[index] >= 0)
                return (_fontAngleTable[index]);
            return (360 + _fontAngleTable[index]);
        }

        /// <summary>
        /// Can return null for charset 1, an unlisted charset, or a charset whose encoding could
        /// not be loaded.
        /// </summary>
        public Encoding GetFontEncoding (int index)
        {
            if (index >= _fontEncodingTable.Length)
                index = _fontEncodingTable.Length - 1;
            return (_fontEncodingTable[index]);
        }

        public int FontCount
        {
            get { return (_fontTable.Length); }
        }

        /// <summary>
        /// Works like GetFont, except that fixed symbols keep their raw record size with no point
        /// conversion.
        /// </summary>
        public SymbolDescription GetSymbol (int index, bool fix, Regio5Projection proj)
        {
            if (index >= _symbolTable.Length)
                index = _symbolTable.Length - 1;
            SymbolDescription symbol = _symbolTable[index];
            if (!fix)
            {
                symbol.Size = (float)proj.ConvertToMapUnits ((int)symbol.Size);
                symbol.Fixation = SizeFixationType.Geo;
            }
            else
                symbol.Fixation = SizeFixationType.Layout;
            return (symbol);
        }

        public int SymbolCount
        {
            get { return (_symbolTable.Length); }
        }

        public ShadowDescription GetShadow (int index)
        {
            if (index >= _shadowTable.Length)
                index = _shadowTable.Length - 1;
            return (_shadowTable[index]);
        }

        public int ShadowCount
        {
            get { return (_shadowTable.Length); }
        }

        /// <summary>
        /// Decodes a COLORREF-style value, where red is in the low byte, then green, then blue. The
        /// top byte is inverted to give alpha: 0x000000FF gives opaque red (A 255, R 255), and any
        /// value with top byte 0xFF gives alpha 0, which the readers use as their "transparent"
        /// marker.
        /// </summary>
        public static System.Drawing.Color ConvertColorRef (uint colorRef)
        {
            return (Color.FromArgb (
                (byte)(255 - (colorRef >> 24)), // A
                (byte)colorRef, // R
                (byte)(colorRef >> 8), // G
                (byte)(colorRef >> 16)));   // B
        }

        /// <summary>
        /// The reverse of ConvertColorRef. Fully transparent colours become 0xFFFFFFFF, which
        /// decodes back to alpha 0. Every other colour is written with a zero top byte, so it
        /// decodes as fully opaque: any partial alpha is lost on the way back.
        /// </summary>
        public static uint ConvertToColorRef (System.Drawing.Color color)
        {
            if (color.A == 0)
                return (0xFFFFFFFF);
            uint colorRef = 0;
            colorRef |= color.B;
            colorRef <<= 8;
            colorRef |= color.G;
            colorRef <<= 8;
            colorRef |= color.R;
            return (colorRef);
        }

        /// <summary>
        /// A brush record is 32 bytes: Int16 style, Int16 skipped, two colours, an UInt32
        /// background mode, and 16 info bytes. A background mode of 1 means a transparent
        /// background. A style outside 0 to 5 leaves the brush as the caller set it.
        /// </summary>
        public static void ReadBrushDescription (BinaryReader br, ref BrushDescription brush)
        {
            short style = br.ReadInt16 ();
            br.ReadInt16 ();
            uint color1 = br.ReadUInt32 ();
            uint color2 = br.ReadUInt32 ();
            uint bkMode = br.ReadUInt32 ();
            byte[] info = br.ReadBytes (16);
            // Keeps only the bytes at even offsets of the 16 info bytes, which gives an 8-byte
            // pattern; infot[0] also serves as the hatch, gradient or texture selector.
            byte[] infot = new byte[] {
                    info[0],  info[2], info[4], info[6],
                    info[8],  info[10], info[12], info[14]};

            switch (style)
            {

                case 0:
                    brush.Type = BrushType.Solid;
                    brush.Foreground = Color.Transparent;
                    break;
                case 1:
                    brush.Type = BrushType.Solid;
                    brush.Foreground = ConvertColorRef (color1);
                    break;
                case 2:
                    brush.Type = BrushType.Texture;
                    brush.Foreground = ConvertColorRef (color1);
                    brush.Background = (bkMode == 1 ? Color.Transparent : ConvertColorRef (color2));
                    brush.TextureStyle = BrushDescription.HatchToPattern ((HatchStyle)(int)infot[0]);
                    break;
                case 3:
                    brush.Type = BrushType.Texture;
                    brush.Foreground = ConvertColorRef (color1);
                    brush.Background = (bkMode == 1 ? Color.Transparent : ConvertColorRef (color2));
                    brush.BitPattern = infot;
                    break;
                case 4:
                    brush.Type = BrushType.Gradient;
                    brush.Foreground = ConvertColorRef (color1);
                    brush.Background = ConvertColorRef (color2);
                    // Modes 0 to 7 set both type and angle. Modes 8 to 13 set only the type, so
                    // the angle stays at whatever the brush held before. Mode 13 also swaps the
                    // two colours. Any other mode keeps the gradient type and angle the brush
                    // already had.
                    switch (infot[0])
                    {
                        case 0:
                            brush.GradientType = GradientType.Linear;
                            brush.GradientAngle = 0;
                            break;
                        case 1:
                            brush.GradientType = GradientType.LinearOut;
                            brush.GradientAngle = 0;
                            break;
                        case 2:
                            brush.GradientType = GradientType.Linear;
                            brush.GradientAngle = 90;
                            break;
                        case 3:
                            brush.GradientType = GradientType.LinearOut;
                            brush.GradientAngle = 90;
                            break;
                        case 4:
                            brush.GradientType = GradientType.Linear;
                            brush.GradientAngle = 45;
                            break;
                        case 5:
                            brush.GradientType = GradientType.LinearOut;
                            brush.GradientAngle = 45;
                            break;
                        case 6:
                            brush.GradientType = GradientType.Linear;
                            brush.GradientAngle = -45;
                            break;
                        case 7:
                            brush.GradientType = GradientType.LinearOut;
                            brush.GradientAngle = -45;
                            break;
                        case 8:
                            brush.GradientType = GradientType.CircleOut;
                            break;
                        case 9:
                            brush.GradientType = GradientType.RectangleOut;
                            break;
                        case 10:
                            brush.GradientType = GradientType.CircleOut;
                            break;
                        case 11:
                            brush.GradientType = GradientType.Pyramid;
                            break;
                        case 12:
                            brush.GradientType = GradientType.CircleOut;
                            break;
                        case 13:
                            brush.GradientType = GradientType.RectangleOut;
                            brush.Foreground = ConvertColorRef (color2);
                            brush.Background = ConvertColorRef (color1);
                            break;
                    }
                    break;

                case 5:
                    brush.Type = BrushType.Texture;
                    brush.InternalTextureID = infot[0];
                    break;
            }
        }

        /// <summary>
        /// A pen record always occupies three 20-byte part slots after its Int16 count and Int16
        /// padding, so 64 bytes when the count is 3 or less. Real parts are read first, and the
        /// remaining slots are skipped and filled with invisible parts. pen.Parts must already hold
        /// at least three entries.
        /// </summary>
        public static void ReadPenDescription (BinaryReader br, ref PenDescription pen)
        {
            int numItems = br.ReadInt16 ();
            br.ReadInt16 ();
            pen.Fixation = SizeFixationType.Layout;
            for (int index = 0 ; index < numItems ; ++index)
            {
                ReadPenPartDescription (br, ref pen.Parts[index]);
                // Dash styles above 4 are turned into a blank, fully transparent part instead of
                // being kept as read.
                if ((int)pen.Parts[index].DashStyle > 4)
                {
                    pen.Parts[index].Foreground = Color.Transparent;
                    pen.Parts[index].Background = Color.Transparent;
                    pen.Parts[index].DashStyle = RegioDashStyle.Blank;
                }
            }
            for (int index = numItems ; index < 3 ; ++index)
            {
                br.ReadBytes (20);
                pen.Parts[index] = PenPartDescription.CreateInvisible ();
            }
            // Every pen read this way starts at size 100 before NormalizeSize, whatever widths its
            // parts carry.
            pen.Size = 100;
            pen.NormalizeSize ();
        }

        /// <summary>
        /// Reads one 20-byte part: Int16 dash style, UInt16 skipped, Int32 width percentage,
        /// foreground, background, and an Int32 background mode where 1 forces a transparent
        /// background.
        /// </summary>
        public static void ReadPenPartDescription (BinaryReader br, ref PenPartDescription part)
        {
            part.DashStyle = (RegioDashStyle)br.ReadInt16 ();
            br.ReadUInt16 ();
            part.PercentWidth = br.ReadInt32 ();
            part.Foreground = ConvertColorRef (br.ReadUInt32 ());
            part.Background = ConvertColorRef (br.ReadUInt32 ());
            if (br.ReadInt32 () == 1)
                part.Background = Color.Transparent;
        }

        /// <summary>
        /// Reads two 12-byte halves, start arrow then end arrow, each as Int32 style, Int32 width
        /// and Int32 length. The style codes map differently for the two ends: code 2 gives
        /// FancyArrow at the start but TriangleArrow at the end, and code 3 gives TriangleArrow at
        /// the start but VArrow at the end. Codes outside 0 to 7 leave that end's style unchanged.
        /// </summary>
        public static void ReadArrowDescription (BinaryReader br, ref PenDescription pen)
        {
            int tStyle = br.ReadInt32 ();
            switch (tStyle)
            {
                case 0: pen.StartArrow.Style = ArrowStyle.None; break;
                case 1: pen.StartArrow.Style = ArrowStyle.VArrow; break;
                case 2: pen.StartArrow.Style = ArrowStyle.FancyArrow; break;
                case 3: pen.StartArrow.Style = ArrowStyle.TriangleArrow; break;
                case 4: pen.StartArrow.Style = ArrowStyle.FancyArrow; break;
                case 5: pen.StartArrow.Style = ArrowStyle.FancyArrow; break;
                case 6: pen.StartArrow.Style = ArrowStyle.Circle; break;
                case 7: pen.StartArrow.Style = ArrowStyle.Diamond; break;
            }
            pen.StartArrow.Width = br.ReadInt32 ();
            pen.StartArrow.Length = br.ReadInt32 ();
            // When the style is the enum's zero value, the width and length read just before are
            // replaced with 1.
            if (pen.StartArrow.Style == 0)
                pen.StartArrow.Width = pen.StartArrow.Length = 1;

            tStyle = br.ReadInt32 ();
            switch (tStyle)
            {
                case 0: pen.EndArrow.Style = ArrowStyle.None; break;
                case 1: pen.EndArrow.Style = ArrowStyle.VArrow; break;
                case 2: pen.EndArrow.Style = ArrowStyle.TriangleArrow; break;
                case 3: pen.EndArrow.Style = ArrowStyle.VArrow; break;
                case 4: pen.EndArrow.Style = ArrowStyle.FancyArrow; break;
                case 5: pen.EndArrow.Style = ArrowStyle.FancyArrow; break;
                case 6: pen.EndArrow.Style = ArrowStyle.Circle; break;
                case 7: pen.EndArrow.Style = ArrowStyle.Diamond; break;
            }
            pen.EndArrow.Width = br.ReadInt32 ();
            pen.EndArrow.Length = br.ReadInt32 ();
            if (pen.EndArrow.Style == 0)
                pen.EndArrow.Width = pen.EndArrow.Length = 1;
        }

        /// <summary>
        /// A symbol record is 276 bytes: Int32 id, a 260-byte name, a colour, an Int32 size, and
        /// one skipped Int32. The name bytes are always consumed so the stream stays aligned, even
        /// when the id picks a built-in symbol and the name is not used.
        /// </summary>
        public static void ReadSymbolDescription (BinaryReader br, ref SymbolDescription symbol)
        {
            int id = br.ReadInt32 ();
            byte[] name = br.ReadBytes (260);
            symbol.SymbolKey = null;
            string sName = null;
            // Ids 1 to 25 use the built-in images. Any other id treats the name as a file path in
            // the system default encoding, cut at the first NUL. If the file exists, its whole
            // content becomes the image; if not, the symbol becomes invisible.
            if (id <= 0 || id > 25)
            {
                sName = Encoding.Default.GetString (name);
                int i = sName.IndexOf ('\0');
                if (i >= 0)
                    sName = sName.Substring (0, i);
                // File.Exists resolves a relative path against the process's current directory, so
                // the same record can resolve differently depending on where the program runs.
                if (File.Exists (sName))
                {
                    using (FileStream fs = File.OpenRead (sName))
                        using (BinaryReader fbr = new BinaryReader (fs))
                            symbol.RawImage = fbr.ReadBytes ((int)fs.Length);
                    symbol.VariableColor = Color.Red;
                    symbol.UsesVariableColor = false;
                    symbol.TransparentColor = Color.Transparent;
                }
                else
                    symbol = SymbolDescription.CreateInvisible ();
            }
            else
                symbol = (SymbolDescription)_symbols[id - 1];
            symbol.HotSpot = new PointF (50, 50);
            symbol.MaxSize = float.PositiveInfinity;
            symbol.MinSize = 0;
            symbol.Color = ConvertColorRef (br.ReadUInt32 ());
            // A colour whose decoded alpha is 0 means "keep the image's own colours":
            // UsesOriginalColor is set and the tint is set to white.
            if (symbol.Color.A == 0)
            {
                symbol.UsesOriginalColor = true;
                symbol.Color = Color.White;
            }
            else
                symbol.UsesOriginalColor = false;
            symbol.Fixation = SizeFixationType.Layout;
            // The raw record size is stored as a layout size; GetSymbol converts it later when a
            // geo size is needed.
            symbol.Size = br.ReadInt32 ();
            br.ReadInt32 ();
        }

        /// <summary>
        /// A shadow record is 20 bytes: Int32 X, Int32 Y, a colour, and eight skipped bytes. Y is
        /// negated when read; for example, a stored 5 becomes an offset of -5.
        /// </summary>
        public static void ReadShadowDescription (BinaryReader br, ref ShadowDescription shadow)
        {
            shadow.Offset.X = br.ReadInt32 ();
            shadow.Offset.Y = -br.ReadInt32 ();
            shadow.ShadowColor = ConvertColorRef (br.ReadUInt32 ());
            br.ReadInt64 ();
            shadow.Fixation = SizeFixationType.Layout;
        }

        /// <summary>
        /// Maps Windows LOGFONT charset codes to .NET encodings. Charset 1 and any unlisted code
        /// return null. Encoding.GetEncoding throws when a code page is not available on the
        /// platform, which is why ReadFontDescription wraps this call.
        /// </summary>
        public static Encoding CharSetToEncoding (byte charSet)
        {
            switch (charSet)
            {
                case 0:     // symbol
                    return (Encoding.GetEncoding ("windows-1252"));
                case 1:     // default
                    return (null);
                case 128:   // shift-jis
                    return (Encoding.GetEncoding ("shift-jis"));
                case 129:   // hangeul
                    return (Encoding.GetEncoding ("ks_c_5601"));
                case 134:   // GB2312
                    return (Encoding.GetEncoding ("gb2312"));
                case 136:   // big5
                    return (Encoding.GetEncoding ("big5"));
                case 161:   // greek
                    return (Encoding.GetEncoding ("windows-1253"));
                case 162:   // turkish (latin 5)
                    return (Encoding.GetEncoding ("windows-1254"));
                case 163:   // vietnamese
                    return (Encoding.GetEncoding ("windows-1258"));
                case 177:   // hebrew
                    return (Encoding.GetEncoding ("windows-1255"));
                case 178:   // arabic
                    return (Encoding.GetEncoding ("windows-1256"));
                case 186:   // baltic
                    return (Encoding.GetEncoding ("windows-1257"));
                case 204:   // russian (cyrillic)
                    return (Encoding.GetEncoding ("windows-1251"));
                case 222:   // thai
                    return (Encoding.GetEncoding ("windows-874"));
                case 238:   // EE (latin 2)
                    return (Encoding.GetEncoding ("windows-1250"));
                case 255:   // OEM/DOS
                    return (Encoding.GetEncoding ("ibm852"));
            }
            return (null);
        }

        /// <summary>
        /// The inverse mapping, keyed on the lower-cased WebName. The keys are the names .NET
        /// reports, which differ from some of the names requested above: "shift-jis" reports
        /// "shift_jis" and "ks_c_5601" reports "ks_c_5601-1987". Unknown encodings map to 1. The
        /// argument must not be null.
        /// </summary>
        public static byte EncodingToCharSet (Encoding encoding)
        {
            switch (encoding.WebName.ToLower ())
            {
                case "windows-1252":        // symbol
                    return (0);
                case "shift_jis":   // shift-jis
                    return (128);
                case "ks_c_5601-1987":   // hangeul
                    return (129);
                case "gb2312":   // GB2312
                    return (134);
                case "big5":   // big5
                    return (136);
                case "windows-1253":   // greek
                    return (161);
                case "windows-1254":   // turkish (latin 5)
                    return (162);
                case "windows-1258":   // vietnamese
                    return (163);
                case "windows-1255":   // hebrew
                    return (177);
                case "windows-1256":   // arabic
                    return (178);
                case "windows-1257":   // baltic
                    return (186);
                case "windows-1251":   // russian (cyrillic)
                    return (204);
                case "windows-874":   // thai
                    return (222);
                case "windows-1250":   // EE (latin 2)
                    return (238);
                case "ibm852":   // OEM/DOS
                    return (255);
            }
            return (1);
        }

        /// <summary>
        /// Builds a new array on each access, with the same 15 code pages that CharSetToEncoding
        /// can return, so it throws under the same conditions when a code page is missing.
        /// </summary>
        public static Encoding[] SupportedEncodings
        {
            get
            {
                return new Encoding[]{
                     Encoding.GetEncoding ("windows-1252"),
                     Encoding.GetEncoding ("windows-1250"),
                     Encoding.GetEncoding ("windows-1251"),
                     Encoding.GetEncoding ("windows-1257"),
                     Encoding.GetEncoding ("windows-1253"),
                     Encoding.GetEncoding ("windows-1254"),
                     Encoding.GetEncoding ("gb2312"),
                     Encoding.GetEncoding ("big5"),
                     Encoding.GetEncoding ("shift-jis"),
                     Encoding.GetEncoding ("ks_c_5601"),
                     Encoding.GetEncoding ("windows-874"),
                     Encoding.GetEncoding ("windows-1258"),
                     Encoding.GetEncoding ("windows-1255"),
                     Encoding.GetEncoding ("windows-1256"),
                     Encoding.GetEncoding ("ibm852")};
            }
        }

        /// <summary>
        /// A font record is 76 bytes. It is LOGFONT-like (height, width, escapement, orientation,
        /// weight, four flag bytes including the charset, four more bytes, and a 32-byte face
        /// name), followed by a foreground colour, a background colour, an Int32 background mode,
        /// and one skipped Int32. Size is stored as the raw height with layout fixation; callers
        /// convert it later.
        /// </summary>
        public static void ReadFontDescription (
            BinaryReader br,
            ref FontDescription font,
            ref float angle,
            ref Encoding encoding)
        {
            int height = br.ReadInt32 ();
            br.ReadUInt32 (); // Width
            br.ReadInt32 (); // Escapement
            int orientation = br.ReadInt32 (); // Orientation
            int weight = br.ReadInt32 ();
            byte italic = br.ReadByte ();
            byte underline = br.ReadByte ();
            byte strikeOff = br.ReadByte ();
            byte charSet = br.ReadByte ();
            // A charset whose code page cannot be loaded gives a null encoding instead of stopping
            // the whole table read.
            try
            {
                encoding = CharSetToEncoding (charSet);
            }
            catch
            {
                encoding = null;
            }
            br.ReadUInt32 (); // Clip precision
            byte[] name = br.ReadBytes (32);
            int index = Array.IndexOf<byte>(name, 0);
            string sName = Encoding.Default.GetString (name, 0, index);
            // An empty face name falls back to the default font family.
            if (sName.Equals (""))
                sName = FontDescription.CreateDefault ().FontFamily;
            font.FontFamily = sName;
            font.Style = FontStyle.Regular;
            if (italic != 0) font.Style |= FontStyle.Italic;
            if (underline != 0) font.Style |= FontStyle.Underline;
            if (strikeOff != 0) font.Style |= FontStyle.Strikeout;
            // Weights from 550 upward count as bold; for example, 400 stays regular and 700
            // becomes bold.
            if (weight >= 550) font.Style |= FontStyle.Bold;
            // Orientation is read in tenths of a degree and negated; for example, 450 gives -45,
            // which GetFontAngle later reports as 315.
            angle = -orientation / 10.0f;
            font.Foreground = ConvertColorRef (br.ReadUInt32 ());
            font.Background = ConvertColorRef (br.ReadUInt32 ());
            // A background mode of 1 gives a transparent background and no effect. Any other value
            // draws a halo in the background colour.
            if (br.ReadInt32 () == 1)
            {
                font.Background = Color.Transparent;
                font.Effect = FontEffect.None;
            }
            else
                font.Effect = FontEffect.Haloing;
            font.Fixation = SizeFixationType.Layout;
            font.Size = height;
            br.ReadInt32 (); // some unknown member
            font.MinSize = 0;
            font.MaxSize = float.PositiveInfinity;
        }

        /// <summary>
        /// Reads the same 76-byte record, then converts the size at once. With fix, the height is
        /// treated as points and converted to layout units; without it, the height is converted to
        /// map units through the given projection.
        /// </summary>
        public static void ReadFontDescription (
            BinaryReader br,
            ref FontDescription font,
            ref float angle,
            Regio5Projection originalProjection,
            ref Encoding encoding,
            bool fix)
        {

            ReadFontDescription (br, ref font, ref angle, ref encoding);
            if (fix)
            {
                font.Size = (float)UnitConverter.PointToLayoutUnits (font.Size);
                font.Fixation = SizeFixationType.Layout;
            }
            else
            {
                font.Size = (float)originalProjection.ConvertToMapUnits ((int)font.Size);
                font.Fixation = SizeFixationType.Geo;
            }
        }

        /// <summary>
        /// Multiplies every font's size and size limits by 0.846; for example, size 20 becomes
        /// 16.92. Infinite maxima and zero minima are unaffected. Each call scales again, so
        /// calling it twice gives about 0.716 times the original.
        /// </summary>
        public void AdjustFontsForRG50 ()
        {
            float sizeMultiplier = 0.846f;
            for (int index = 0 ; index < _fontTable.Length ; ++index)
            {
                _fontTable[index].Size *= sizeMultiplier;
                _fontTable[index].MaxSize *= sizeMultiplier;
                _fontTable[index].MinSize *= sizeMultiplier;
            }
        }

        /// <summary>
        /// Builds a font from an in-memory TpFont. It decodes 32 face-name bytes in the system
        /// default encoding and cuts the result at the first NUL. A font with an empty name and
        /// zero height is returned as a plain default font, with no styles or colours applied.
        /// </summary>
        unsafe internal static FontDescription Convert (
            TpFont oldFont,
            bool fix,
            Regio5Projection oldProjection)
        {
            FontDescription newFont = FontDescription.CreateDefault ();

            newFont.FontFamily = new string ((sbyte*)oldFont._lfFaceName, 0, 32, System.Text.Encoding.Default);
            int i = newFont.FontFamily.IndexOf ('\0');
            if (i >= 0)
                newFont.FontFamily = newFont.FontFamily.Substring (0, i);
            if ("".Equals (newFont.FontFamily))
            {
                if (oldFont.lfHeight == 0)
                    return FontDescription.CreateDefault ();
                newFont.FontFamily = FontDescription.CreateDefault ().FontFamily;
            }

            try { CharSetToEncoding (oldFont.lfCharSet); }
            catch { }

            // The height goes straight into the size conversion below; the table reader, by
            // contrast, stores it raw and converts it later.
            int height = oldFont.lfHeight;
            newFont.Style = FontStyle.Regular;
            if (oldFont.lfItalic != 0) newFont.Style |= FontStyle.Italic;
            if (oldFont.lfUnderline != 0) newFont.Style |= FontStyle.Underline;
            if (oldFont.lfStrikeOut != 0) newFont.Style |= FontStyle.Strikeout;
            if (oldFont.lfWeight >= 550) newFont.Style |= FontStyle.Bold;
            newFont.Foreground = ConvertColorRef ((uint)oldFont.TextColor);
            newFont.Background = ConvertColorRef ((uint)oldFont.BackgroundColor);
            if (oldFont.BkMode == 1)
            {
                newFont.Background = Color.Transparent;
                newFont.Effect = FontEffect.None;
            }
            else
                newFont.Effect = FontEffect.Haloing;
            if (fix)
            {
                newFont.Fixation = SizeFixationType.Layout;
                newFont.Size = (float)UnitConverter.PointToLayoutUnits (height);
            }
            else
            {
                newFont.Fixation = SizeFixationType.Geo;
                newFont.Size = (float)oldProjection.ConvertToMapUnits (height);
            }
            newFont.MinSize = 0;
            newFont.MaxSize = float.PositiveInfinity;
            return (newFont);
        }

        /// <summary>
        /// Copies the offset exactly as stored, so Y keeps its sign here, while
        /// ReadShadowDescription negates Y.
        /// </summary>
        internal static ShadowDescription Convert (TpShadow oldShadow)
        {
            ShadowDescription shadow = ShadowDescription.CreateDefault ();
            shadow.Offset = new PointF (
                (float)oldShadow.szOffset.Width,
                (float)oldShadow.szOffset.Height);
            shadow.ShadowColor = ConvertColorRef ((uint)oldShadow.Color);
            shadow.Fixation = SizeFixationType.Layout;
            shadow.MinOffset = 0;
            shadow.MaxOffset = float.PositiveInfinity;
            return (shadow);
        }

        /// <summary>
        /// Uses the same style codes as ReadBrushDescription, but reads selectors from the low four
        /// bits of Info1. For example, Info1 = 0x23 gives selector 3. Unknown types return the
        /// default brush.
        /// </summary>
        internal static BrushDescription Convert (TpBrush oldBrush)
        {
            BrushDescription brush = BrushDescription.CreateDefault ();
            switch (oldBrush.Type)
            {

                case 0:     // NULL
                    brush.Type = BrushType.Solid;
                    brush.Foreground = Color.Transparent;
                    break;

                case 1:     // WHITE
                    brush.Type = BrushType.Solid;
                    brush.Foreground = ConvertColorRef ((uint)oldBrush.Color1);
                    break;

                case 2:     // HATCHED
                    brush.Type = BrushType.Texture;
                    brush.Foreground = ConvertColorRef ((uint)oldBrush.Color1);
                    brush.Background = (oldBrush.BkMode == 1 ? Color.Transparent : ConvertColorRef ((uint)oldBrush.Color2));
                    brush.TextureStyle = BrushDescription.HatchToPattern ((HatchStyle)(int)(oldBrush.Info1 & 0x000F));
                    break;

                case 3:     // BITMAP
                    brush.Type = BrushType.Texture;
                    brush.Foreground = ConvertColorRef ((uint)oldBrush.Color1);
                    brush.Background = (oldBrush.BkMode == 1 ? Color.Transparent : ConvertColorRef ((uint)oldBrush.Color2));
                    // Builds the 8-byte pattern from the even-offset bytes of Info1 and then
                    // Info2, matching the every-other-byte layout used by the stream reader.
                    byte[] info1 = BitConverter.GetBytes (oldBrush.Info1);
                    byte[] info2 = BitConverter.GetBytes (oldBrush.Info2);
                    byte[] data = new byte[] { info1[0], info1[2], info1[4], info1[6],
                        info2[0], info2[2], info2[4], info2[6]};
                    brush.BitPattern = data;
                    break;

                case 4:     // GRADIENT
                    brush.Type = BrushType.Gradient;
                    brush.Foreground = ConvertColorRef ((uint)oldBrush.Color1);
                    brush.Background = ConvertColorRef ((uint)oldBrush.Color2);
                    ulong mode = oldBrush.Info1 & 0x000F;
                    // The masked mode can be 0 to 15. Modes 14 and 15 keep the gradient type and
                    // colours with the default gradient settings.
                    if (mode <= 13 && mode >= 0)
                    {
                        switch (mode)
                        {
                            case 0:
                                brush.GradientType = GradientType.Linear;
                                brush.GradientAngle = 0;
                                break;
                            case 1:
                                brush.GradientType = GradientType.LinearOut;
                                brush.GradientAngle = 0;
                                break;
                            case 2:
                                brush.GradientType = GradientType.Linear;
                                brush.GradientAngle = 90;
                                break;
                            case 3:
                                brush.GradientType = GradientType.LinearOut;
                                brush.GradientAngle = 90;
                                break;
                            case 4:
                                brush.GradientType = GradientType.Linear;
                                brush.GradientAngle = 45;
                                break;
                            case 5:
                                brush.GradientType = GradientType.LinearOut;
                                brush.GradientAngle = 45;
                                break;
                            case 6:
                                brush.GradientType = GradientType.Linear;
                                brush.GradientAngle = -45;
                                break;
                            case 7:
                                brush.GradientType = GradientType.LinearOut;
                                brush.GradientAngle = -45;
                                break;
                            case 8:
                                brush.GradientType = GradientType.CircleOut;
                                break;
                            case 9:
                                brush.GradientType = GradientType.RectangleOut;
                                break;
                            case 10:
                                brush.GradientType = GradientType.CircleOut;
                                break;
                            case 11:
                                brush.GradientType = GradientType.Pyramid;
                                break;
                            case 12:
                                brush.GradientType = GradientType.CircleOut;
                                break;
                            case 13:
                                brush.GradientType = GradientType.RectangleOut;
                                brush.Foreground = ConvertColorRef ((uint)oldBrush.Color2);
                                brush.Background = ConvertColorRef ((uint)oldBrush.Color1);
                                break;
                        }
                    }
                    break;

                case 5:     // TEXTUB
                    brush.Type = BrushType.Texture;
                    brush.InternalTextureID = (int)(oldBrush.Info1 & 0x000F);
                    break;

            }
            return (brush);
        }

        /// <summary>
        /// Fills the pen's three parts from Item1 to Item3, one block per part. Items beyond
        /// NumItems become invisible parts. Style 5 gives a blank, transparent part. Otherwise the
        /// width stays as it is for layout pens or is converted to map units for geo pens, and a
        /// background mode of 1 makes the background transparent.
        /// </summary>
        internal static PenDescription Convert (TpPen oldPen, bool fix, Regio5Projection oldProjection)
        {
            PenDescription pen = PenDescription.CreateInvisible ();
            pen.MinSize = 0;
            pen.MaxSize = float.PositiveInfinity;
            pen.Fixation = (fix ? SizeFixationType.Layout : SizeFixationType.Geo);
            if (oldPen.NumItems > 0)
            {
                if (oldPen.Item1.Style == 5)
                {// NoPen
                    pen.Parts[0].Foreground = Color.Transparent;
                    pen.Parts[0].Background = Color.Transparent;
                    pen.Parts[0].DashStyle = RegioDashStyle.Blank;
                }
                else
                {
                    pen.Parts[0].DashStyle = (RegioDashStyle)oldPen.Item1.Style;
                    if (pen.Fixation == SizeFixationType.Layout)
                        pen.Parts[0].PercentWidth = oldPen.Item1.Width;
                    else
                        pen.Parts[0].PercentWidth = (float)oldProjection.ConvertToMapUnits ((int)oldPen.Item1.Width);
                    pen.Parts[0].Foreground = ConvertColorRef ((uint)oldPen.Item1.Color1);
                    if (oldPen.Item1.BkMode == 1)
                        pen.Parts[0].Background = Color.Transparent;
                    else
                        pen.Parts[0].Background = ConvertColorRef ((uint)oldPen.Item1.Color2);
                }
            }
            else
                pen.Parts[0] = PenPartDescription.CreateInvisible ();
            if (oldPen.NumItems > 1)
            {
                if (oldPen.Item2.Style == 5)
                {// NoPen
                    pen.Parts[1].Foreground = Color.Transparent;
                    pen.Parts[1].Background = Color.Transparent;
                    pen.Parts[1].DashStyle = RegioDashStyle.Blank;
                }
                else
                {
                    pen.Parts[1].DashStyle = (RegioDashStyle)oldPen.Item2.Style;
                    if (pen.Fixation == SizeFixationType.Layout)
                        pen.Parts[1].PercentWidth = oldPen.Item2.Width;
                    else
                        pen.Parts[1].PercentWidth = (float)oldProjection.ConvertToMapUnits ((int)oldPen.Item2.Width);
                    pen.Parts[1].Foreground = ConvertColorRef ((uint)oldPen.Item2.Color1);
                    if (oldPen.Item2.BkMode == 1)
                        pen.Parts[1].Background = Color.Transparent;
                    else
                        pen.Parts[1].Background = ConvertColorRef ((uint)oldPen.Item2.Color2);
                }
            }
            else
                pen.Parts[1] = PenPartDescription.CreateInvisible ();
            if (oldPen.NumItems > 2)
            {
                if (oldPen.Item3.Style == 5)
                {// NoPen
                    pen.Parts[2].Foreground = Color.Transparent;
                    pen.Parts[2].Background = Color.Transparent;
                    pen.Parts[2].DashStyle = RegioDashStyle.Blank;
                }
                else
                {
                    pen.Parts[2].DashStyle = (RegioDashStyle)oldPen.Item3.Style;
                    if (pen.Fixation == SizeFixationType.Layout)
                        pen.Parts[2].PercentWidth = oldPen.Item3.Width;
                    else
                        pen.Parts[2].PercentWidth = (float)oldProjection.ConvertToMapUnits ((int)oldPen.Item3.Width);
                    pen.Parts[2].Foreground = ConvertColorRef ((uint)oldPen.Item3.Color1);
                    if (oldPen.Item3.BkMode == 1)
                        pen.Parts[2].Background = Color.Transparent;
                    else
                        pen.Parts[2].Background = ConvertColorRef ((uint)oldPen.Item3.Color2);
                }
            }
            else
                pen.Parts[2] = PenPartDescription.CreateInvisible ();
            // As in ReadPenDescription, the overall size is reset to 100 before NormalizeSize,
            // after the part widths are set.
            pen.Size = 100;
            pen.NormalizeSize ();
            return (pen);
        }

        /// <summary>
        /// Mirrors ReadSymbolDescription for a TpSymbol. It copies the 260 name bytes from the
        /// struct's address before decoding them, and converts the size here instead of leaving it
        /// for GetSymbol. One difference: a transparent colour leaves the tint transparent instead
        /// of white.
        /// </summary>
        unsafe internal static SymbolDescription Convert (
            TpSymbol oldSymbol,
            bool fix,
            Regio5Projection oldProjection)
        {
            SymbolDescription symbol = SymbolDescription.CreateDefault ();
            string sName = null;
            if (oldSymbol.ResourceID <= 0 || oldSymbol.ResourceID > 25)
            {
                byte[] name = new byte[260];
                System.Runtime.InteropServices.Marshal.Copy ((IntPtr)(&oldSymbol._chName), name, 0, 260);
                sName = Encoding.Default.GetString (name);
                int i = sName.IndexOf ('\0');
                if (i >= 0)
                    sName = sName.Substring (0, i);
                if (File.Exists (sName))
                {
                    using (FileStream fs = File.OpenRead (sName))
                        using (BinaryReader fbr = new BinaryReader (fs))
                            symbol.RawImage = fbr.ReadBytes ((int)fs.Length);
                    symbol.VariableColor = Color.Red;
                    symbol.UsesVariableColor = false;
                    symbol.TransparentColor = Color.Transparent;
                }
                else
                    symbol = SymbolDescription.CreateInvisible ();
            }
            else
                symbol = (SymbolDescription)_symbols[oldSymbol.ResourceID - 1];
            symbol.HotSpot = new PointF (50, 50);
            symbol.MaxSize = float.PositiveInfinity;
            symbol.MinSize = 0;
            symbol.Color = ConvertColorRef ((uint)oldSymbol.Color);
            if (symbol.Color.A == 0)
            {
                symbol.UsesOriginalColor = true;
                symbol.Color = Color.Transparent;
            }
            else
                symbol.UsesOriginalColor = false;
            // With fix, lSize is used unchanged as a layout size; otherwise it is converted to map
            // units through the projection.
            int size = oldSymbol.lSize;
            if (fix)
            {
                symbol.Fixation = SizeFixationType.Layout;
                symbol.Size = size;
            }
            else
            {
                symbol.Fixation = SizeFixationType.Geo;
                symbol.Size = (float)oldProjection.ConvertToMapUnits (size);
            }
            return (symbol);
        }

        #endregion
    }
}
