using System;
using System.Globalization;
using System.Xml;
using System.Collections.Generic;
using System.Drawing;
using System.Text;

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Compatibility;

namespace SymeLor.GeoMarketing.Backend {

    /// <summary>
    /// Represents generic XML helper methods.
    /// </summary>
    /// <threadsafety static="true"/>
    public static class XmlTools {

        /// <summary>
        /// Converts a projection code from binary to ASCII.
        /// </summary>
        /// <param name="byteCode">Projection code (binary).</param>
        /// <returns>Projection code (ASCII).</returns>
        /// <remarks>For storing SymeLor.GeoMarketing projection codes in an XML document.</remarks>
        public static string ConvertProjectionCode(byte[] byteCode) {
            // Only trailing zero bytes are dropped, and interior zeros are kept.
            // ConvertProjectionCode(string) pads back to 64 bytes with zeros, so the dropped bytes
            // return on read. Example: {0x0a, 0x00, 0x1f, 0x00, 0x00} gives "0a001f".
            int lastByte = -1;
            for (int i = byteCode.Length - 1; i >= 0; i--) {
                if (byteCode[i] != 0) {
                    lastByte = i;
                    break;
                }
            }
            // If no byte is nonzero, no digits are emitted.
            if (lastByte < 0) {
                return "";
            }
            StringBuilder b = new StringBuilder();
            for (int i = 0; i <= lastByte; i++) {
                // Each byte becomes two lowercase hex digits, so the result always has an even
                // length.
                b.Append(string.Format("{0:x2}", byteCode[i]));
            }
            return b.ToString();
        }

        /// <summary>
        /// Converts a projection code from ASCII to binary.
        /// </summary>
        /// <param name="stringCode">Projection code (ASCII).</param>
        /// <returns>Projection code (binary).</returns>
        /// <remarks>For reading SymeLor.GeoMarketing projection codes in an XML document.</remarks>
        public static byte[] ConvertProjectionCode(string stringCode) {
            // The result is always 64 bytes whatever the input length. Bytes not covered by the
            // string stay zero.
            byte[] result = new byte[64];
            // Each pair of hex digits gives one byte. A trailing odd digit is ignored, and pairs
            // past the 64th (beyond 128 characters) are dropped. Example: "0a1f" fills bytes 0 and
            // 1, and bytes 2 to 63 stay zero.
            int startIndex = stringCode.Length / 2;
            if (startIndex > result.Length) {
                startIndex = result.Length;
            }
            for (int i = 0; i < startIndex; i++) {
                // Convert.ToByte with base 16 throws FormatException on a pair that is not hex.
                result[i] = Convert.ToByte(stringCode.Substring(2 * i, 2), 16);
            }
            return result;
        }

        /// <summary>
        /// Creates a new <b>DataBlock</b> element.
        /// </summary>
        /// <param name="xmlDoc">Owner document.</param>
        /// <param name="type">Data block type.</param>
        /// <param name="offset">Data block offset in the WOR file.</param>
        /// <returns>New data block node.</returns>
        /// <remarks>WOR file XML schema: DataBlock node (commonly a child of a MapLayer or IndividualRenderer).
        /// This node holds the address of data in the WOR file that must be imported because this node in the XML
        /// document does not have enough properties.</remarks>
        public static XmlElement CreateDataBlockElement(XmlDocument xmlDoc, string type, long offset) {
            // The element is created but not appended; the caller places it in the document.
            XmlElement dataBlockElement = xmlDoc.CreateElement("dataBlock");
            dataBlockElement.SetAttribute("type", type);
            // The offset is written as fixed-width hex so that GetDataBlockOffset and
            // GetDataOffsetReferences can read it back with HexToOffset.
            dataBlockElement.SetAttribute("offset", OffsetToHex(offset));
            return dataBlockElement;
        }

        /// <summary>
        /// Converts the file offset of a data block to its string representation.
        /// </summary>
        /// <param name="offset">File offset.</param>
        /// <returns>File offset as string.</returns>
        public static string OffsetToHex(long offset) {
            // Always 16 lowercase hex digits, zero-padded: 4096 gives "0000000000001000". A
            // negative value is written as its two's-complement bits, so -1 gives
            // "ffffffffffffffff".
            return string.Format("{0:x16}", offset);
        }

        /// <summary>
        /// Calcualtes the file offset of a data block from its string representation.
        /// </summary>
        /// <param name="hexOffset">File offset as string.</param>
        /// <returns>File offset.</returns>
        public static long HexToOffset(string hexOffset) {
            // Base-16 parsing reads 16 digits with the top bit set as a negative value, so
            // "ffffffffffffffff" returns -1 and OffsetToHex round-trips. Text that is not hex
            // throws FormatException.
            return Convert.ToInt64(hexOffset, 16);
        }

        /// <summary>
        /// Calculates the file offset of a data block.
        /// </summary>
        /// <param name="parentElement">Parent node of the target data block node in the XML document.</param>
        /// <param name="type">Type of the node (used for identification).</param>
        /// <returns>File offset of node with specified parent and type.</returns>
        /// <remarks>WOR file XML schema: DataBlock node (commonly a child of a MapLayer or IndividualRenderer).
        /// This node holds the address of data in the WOR file that must be imported because this node in the XML
        /// document does not have enough properties.</remarks>
        public static long GetDataBlockOffset(XmlElement parentElement, string type) {
            // Only direct dataBlock children of parentElement are searched, and only the first one
            // with a matching type is used.
            XmlElement dataBlockElement = (XmlElement)parentElement.SelectSingleNode("dataBlock[@type=\"" + type + "\"]");
            // A missing block gives -1. GetDataOffsetReferences likewise skips negative offsets.
            if (dataBlockElement == null)
                return -1;
            return HexToOffset(dataBlockElement.GetAttribute("offset"));
        }

        /// <summary>
        /// Creates a new XML bounding box element.
        /// </summary>
        /// <param name="xmlDoc">Owner document.</param>
        /// <param name="elementName">Element name.</param>
        /// <param name="boundingBox">Bounding box.</param>
        /// <returns>New bounding box element (represented by the specified element name).</returns>
        /// <remarks>WOR file XML schema: BBox node.</remarks>
        public static XmlElement CreateBBoxElement(XmlDocument xmlDoc, string elementName, BoundingBox boundingBox) {
            XmlElement bboxElement = xmlDoc.CreateElement(elementName);
            bboxElement.SetAttribute("north", Format(boundingBox.North));
            bboxElement.SetAttribute("south", Format(boundingBox.South));
            // When SmallerFromBack is set, BackWest and BackEast are written in place of West and
            // East. No flag is stored, so a reader only sees plain west and east values.
            if (boundingBox.SmallerFromBack) {
                bboxElement.SetAttribute("west", Format(boundingBox.BackWest));
                bboxElement.SetAttribute("east", Format(boundingBox.BackEast));
            } else {
                bboxElement.SetAttribute("west", Format(boundingBox.West));
                bboxElement.SetAttribute("east", Format(boundingBox.East));
            }
            return bboxElement;
        }

        /// <summary>
        /// Parses (reads) an XML bounding box element.
        /// </summary>
        /// <param name="element">Bounding box element.</param>
        /// <returns>Bounding box represented by the element.</returns>
        /// <remarks>WOR file XML schema: BBox node.</remarks>
        public static BoundingBox ParseBBoxElement(XmlElement element) {
            if (element == null) {
                return BoundingBox.CreateEmptyBoundingBox();
            }

            // A missing or unparseable attribute reads as 0.
            int north = ParseIntAttribute(element, "north", 0);
            int south = ParseIntAttribute(element, "south", 0);
            int west = ParseIntAttribute(element, "west", 0);
            int east = ParseIntAttribute(element, "east", 0);

            // West and east values above 180000000 are shifted down by 360000000, so 190000000
            // reads back as -170000000. Values at or below 180000000 are unchanged.
            if (west > 180000000) {
                west -= 360000000;
            }
            if (east > 180000000) {
                east -= 360000000;
            }

            // The constructor takes west, south, east, north in that order, not the order the
            // attributes were read.
            return new BoundingBox(west, south, east, north);
        }

        /// <summary>
        /// Creates a new XML rectangle element (integer resolution).
        /// </summary>
        /// <param name="xmlDoc">Owner document.</param>
        /// <param name="elementName">Element name.</param>
        /// <param name="rect">Rectangle.</param>
        /// <returns>New rectangle element (represented by the specified element name).</returns>
        public static XmlElement CreateRectangleElement(XmlDocument xmlDoc, string elementName, RECTANGLE rect) {
            XmlElement rectElement = xmlDoc.CreateElement(elementName);
            rectElement.SetAttribute("left", Format(rect.Left));
            rectElement.SetAttribute("right", Format(rect.Right));
            rectElement.SetAttribute("top", Format(rect.Top));
            rectElement.SetAttribute("bottom", Format(rect.Bottom));
            return rectElement;
        }

        /// <summary>
        /// Parses (reads) an XML rectangle element (integer resolution).
        /// </summary>
        /// <param name="element">Rectangle element.</param>
        /// <returns>Rectangle represented by the element.</returns>
        public static RECTANGLE ParseRectangleElement(XmlElement element) {
            // A missing element gives an inverted rectangle (left int.MaxValue, top int.MinValue,
            // right int.MinValue, bottom int.MaxValue), not a zero one. This keeps an absent
            // extent apart from one at the origin.
            if (element == null) {
                return new RECTANGLE(int.MaxValue, int.MinValue, int.MinValue, int.MaxValue);
            }

            int top = ParseIntAttribute(element, "top", 0);
            int bottom = ParseIntAttribute(element, "bottom", 0);
            int left = ParseIntAttribute(element, "left", 0);
            int right = ParseIntAttribute(element, "right", 0);

            // The constructor order is left, top, right, bottom.
            return new RECTANGLE(left, top, right, bottom);
        }

        /// <summary>
        /// Creates a new XML rectangle element (floating point resolution).
        /// </summary>
        /// <param name="xmlDoc">Owner document.</param>
        /// <param name="elementName">Element name.</param>
        /// <param name="rect">Rectangle.</param>
        /// <returns>New rectangle element (represented by the specified element name).</returns>
        public static XmlElement CreateRectangleElement(XmlDocument xmlDoc, string elementName, RectF rect) {
            XmlElement rectElement = xmlDoc.CreateElement(elementName);
            rectElement.SetAttribute("left", Format(rect.Left));
            rectElement.SetAttribute("right", Format(rect.Right));
            rectElement.SetAttribute("top", Format(rect.Top));
            rectElement.SetAttribute("bottom", Format(rect.Bottom));
            return rectElement;
        }

        /// <summary>
        /// Parses (reads) an XML rectangle element (floating point resolution).
        /// </summary>
        /// <param name="element">Rectangle element.</param>
        /// <returns>Rectangle represented by the element.</returns>
        public static RectF ParseRectFElement(XmlElement element) {
            if (element == null) {
                // As in the integer version, a missing element gives an inverted rectangle, here
                // built from infinities.
                return new RectF(float.PositiveInfinity, float.NegativeInfinity, float.NegativeInfinity, float.PositiveInfinity);
            }

            float top = ParseFloatAttribute(element, "top", 0);
            float bottom = ParseFloatAttribute(element, "bottom", 0);
            float left = ParseFloatAttribute(element, "left", 0);
            float right = ParseFloatAttribute(element, "right", 0);

            return new RectF(left, top, right, bottom);
        }

        /// <summary>
        /// Creates a new XML zoom bounds element.
        /// </summary>
        /// <param name="xmlDoc">Owner document.</param>
        /// <param name="elementName">Element name.</param>
        /// <param name="scaleBounds">Zoom ranges.</param>
        /// <returns>New zoom bounds element (represented by the specified element name).</returns>
        public static XmlElement CreateScaleBoundsElement(XmlDocument xmlDoc, string elementName, VisibilityScaleBounds scaleBounds) {
            XmlElement scaleBoundsElement = xmlDoc.CreateElement(elementName);
            scaleBoundsElement.SetAttribute("minObjectScale", Format(scaleBounds.MinimumObjectScale));
            scaleBoundsElement.SetAttribute("maxObjectScale", Format(scaleBounds.MaximumObjectScale));
            scaleBoundsElement.SetAttribute("minLabelScale", Format(scaleBounds.MinimumLabelScale));
            scaleBoundsElement.SetAttribute("maxLabelScale", Format(scaleBounds.MaximumLabelScale));
            return scaleBoundsElement;
        }

        /// <summary>
        /// Parses an XML zoom bounds element.
        /// </summary>
        /// <param name="element">Zoom bounds element.</param>
        /// <returns>Represented zoom bounds.</returns>
        public static VisibilityScaleBounds ParseScaleBoundsElement(XmlElement element) {
            if (element == null) {
                return new VisibilityScaleBounds();
            }

            // Each missing or unparseable attribute becomes 0, replacing whatever the
            // parameterless constructor set.
            VisibilityScaleBounds result = new VisibilityScaleBounds();
            result.MinimumObjectScale = ParseFloatAttribute(element, "minObjectScale", 0);
            result.MaximumObjectScale = ParseFloatAttribute(element, "maxObjectScale", 0);
            result.MinimumLabelScale = ParseFloatAttribute(element, "minLabelScale", 0);
            result.MaximumLabelScale = ParseFloatAttribute(element, "maxLabelScale", 0);
            return result;
        }

        /// <summary>
        /// Converts a color to its XML string representation.
        /// </summary>
        /// <param name="color">Color.</param>
        /// <returns>Color as XML string (form: AARRGGBB).</returns>
        public static string ConvertColor(Color color) {
            // ToArgb packs alpha, red, green and blue into one int, so eight hex digits give
            // AARRGGBB. Example: opaque red is "ffff0000".
            return string.Format("{0:x8}", color.ToArgb());
        }

        /// <summary>
        /// Converts an XML string representation to a color.
        /// </summary>
        /// <param name="colorString">XML string representation.</param>
        /// <returns>Represented color.</returns>
        public static Color ConvertColor(string colorString) {
            // Eight digits with the high bit set parse to a negative int, which FromArgb accepts,
            // so the ARGB value round-trips for any alpha. Text that is not hex throws
            // FormatException.
            return Color.FromArgb(Convert.ToInt32(colorString, 16));
        }

        /// <summary>
        /// Creates a new XML font element.
        /// </summary>
        /// <param name="xmlDoc">Owner document.</param>
        /// <param name="elementName">Element name.</param>
        /// <param name="font">Font.</param>
        /// <returns>New font element (represented by the specified element name).</returns>
        public static XmlElement CreateFontElement(XmlDocument xmlDoc, string elementName, FontDescription font) {
            XmlElement fontElement = xmlDoc.CreateElement(elementName);
            fontElement.SetAttribute("family", font.FontFamily);
            // The style goes through ConvertFontStyle, so bold italic is written as "BoldItalic"
            // rather than in the enum's comma form.
            fontElement.SetAttribute("style", ConvertFontStyle(font.Style));
            fontElement.SetAttribute("size", Format(font.Size));
            fontElement.SetAttribute("fixation", font.Fixation.ToString());
            fontElement.SetAttribute("foreColor", ConvertColor(font.Foreground));
            fontElement.SetAttribute("backColor", ConvertColor(font.Background));
            fontElement.SetAttribute("effect", font.Effect.ToString());
            return fontElement;
        }

        /// <summary>
        /// Parses (reads) an XML font element.
        /// </summary>
        /// <param name="fontElement">Font element.</param>
        /// <returns>Represented font.</returns>
        public static FontDescription ParseFontElement(XmlElement fontElement) {
            // Starting from CreateDefault means any attribute read with a fallback keeps the
            // default's value when missing.
            FontDescription result = FontDescription.CreateDefault();
            if (fontElement == null)
                return result;
            result.FontFamily = GetStringAttribute(fontElement, "family", result.FontFamily);
            // A missing style reads as "Regular", whatever style CreateDefault set.
            result.Style = ConvertFontStyle(GetStringAttribute(fontElement, "style", "Regular"));
            result.Size = ParseFloatAttribute(fontElement, "size", result.Size);
            result.Fixation = ParseEnumAttribute(fontElement, "fixation", result.Fixation);
            result.Foreground = ConvertColor(fontElement.GetAttribute("foreColor"));
            result.Background = ConvertColor(fontElement.GetAttribute("backColor"));
            result.Effect = ParseEnumAttribute(fontElement, "effect", result.Effect);
            return result;
        }

        /// <summary>
        /// Converts a font style to its WOR file string representation.
        /// </summary>
        /// <param name="style">Style enumeration member.</param>
        /// <returns>String representation.</returns>
        public static string ConvertFontStyle(FontStyle style) {
            // The four plain combinations get fixed names. Any other flag mix falls back to
            // Enum.ToString; Bold with Underline, for example, gives "Bold, Underline".
            switch (style) {
                case FontStyle.Regular: return "Regular";
                case FontStyle.Bold: return "Bold";
                case FontStyle.Italic: return "Italic";
                case FontStyle.Bold | FontStyle.Italic: return "BoldItalic";
                default: return style.ToString();
            }
        }

        /// <summary>
        /// Parses a font style from its WOR file string representation.
        /// </summary>
        /// <param name="s">String representation.</param>
        /// <returns>Enumeration member.</returns>
        public static FontStyle ConvertFontStyle(string s) {
            // The fixed names match case-sensitively. Anything else goes to Enum.Parse, which
            // accepts the comma-separated flag form and throws ArgumentException for unknown
            // names.
            switch (s) {
                case "Regular": return FontStyle.Regular;
                case "Bold": return FontStyle.Bold;
                case "Italic": return FontStyle.Italic;
                case "BoldItalic": return FontStyle.Bold | FontStyle.Italic;
            }
            return (FontStyle)Enum.Parse(typeof(FontStyle), s);
        }

        /// <summary>
        /// Creates a new XML brush element.
        /// </summary>
        /// <param name="xmlDoc">Owner document.</param>
        /// <param name="elementName">Element name.</param>
        /// <param name="brush">Brush.</param>
        /// <returns>New brush element (represented by the specified element name).</returns>
        public static XmlElement CreateBrushElement(XmlDocument xmlDoc, string elementName, BrushDescription brush) {
            XmlElement brushElement = xmlDoc.CreateElement(elementName);
            brushElement.SetAttribute("type", brush.Type.ToString());
            brushElement.SetAttribute("foreColor", ConvertColor(brush.Foreground));
            brushElement.SetAttribute("backColor", ConvertColor(brush.Background));
            // Only the attributes for the brush's type are written, and ParseBrushElement reads
            // back exactly the same per-type set.
            switch (brush.Type) {
                case BrushType.Gradient:
                    brushElement.SetAttribute("gradientType", brush.GradientType.ToString());
                    brushElement.SetAttribute("gradientAngle", Format(brush.GradientAngle));
                    break;
                case BrushType.Pattern:
                    // The ulong pattern is stored through a cast to long, which keeps all 64 bits.
                    // A pattern with the top bit set is written as, for example,
                    // "8000000000000000" and restored by the ulong cast in ParseBrushElement.
                    brushElement.SetAttribute("bitPattern", OffsetToHex((long)brush.TextureStyle));
                    break;
                case BrushType.Texture:
                    brushElement.SetAttribute("textureIndex", Format(brush.InternalTextureID));
                    break;
                case BrushType.Solid:
                    break;
            }
            return brushElement;
        }

        /// <summary>
        /// Parses (reads) an XML brush element.
        /// </summary>
        /// <param name="element">Brush element.</param>
        /// <returns>Represented brush.</returns>
        public static BrushDescription ParseBrushElement(XmlElement element) {
            BrushDescription result = BrushDescription.CreateDefault();
            if (element == null)
                return result;
            // A missing or unknown type reads as Solid, so no type-specific attribute is
            // read.
            result.Type = ParseEnumAttribute(element, "type", BrushType.Solid);
            result.Foreground = ConvertColor(element.GetAttribute("foreColor"));
            result.Background = ConvertColor(element.GetAttribute("backColor"));
            switch (result.Type) {
                case BrushType.Gradient:
                    result.GradientType = ParseEnumAttribute(element, "gradientType", GradientType.Linear);
                    result.GradientAngle = ParseFloatAttribute(element, "gradientAngle", 0.0f);
                    break;
                case BrushType.Pattern:
                    // This mirrors the writer: the hex text is read as a signed long and cast back
                    // to ulong without losing bits.
                    result.TextureStyle = (ulong)HexToOffset(element.GetAttribute("bitPattern"));
                    break;
                case BrushType.Texture:
                    result.InternalTextureID = ParseIntAttribute(element, "textureIndex", 0);
                    break;
                case BrushType.Solid:
                    break;
            }
            return result;
        }

        /// <summary>
        /// Creates a new XML pen element.
        /// </summary>
        /// <param name="xmlDoc">Owner document.</param>
        /// <param name="elementName">Element name.</param>
        /// <param name="pen">Pen.</param>
        /// <returns>New pen element (represented by the specified element name).</returns>
        public static XmlElement CreatePenElement(XmlDocument xmlDoc, string elementName, PenDescription pen) {
            XmlElement penElement = xmlDoc.CreateElement(elementName);
            penElement.SetAttribute("totalWidth", Format(pen.Size));
            penElement.SetAttribute("fixation", pen.Fixation.ToString());
            // Parts are written in order, and ParsePenElement reads them back in document order.
            foreach (PenPartDescription part in pen.Parts) {
                XmlElement partElement = xmlDoc.CreateElement("penPart");
                penElement.AppendChild(partElement);
                partElement.SetAttribute("foreColor", ConvertColor(part.Foreground));
                partElement.SetAttribute("backColor", ConvertColor(part.Background));
                partElement.SetAttribute("dashStyle", part.DashStyle.ToString());
                partElement.SetAttribute("percentWidth", Format(part.PercentWidth));
            }
            // An arrow element is written only when it differs from length 1, width 1 and NoArrow.
            // When it is omitted, reading leaves the CreateDefault arrow in place.
            if (pen.StartArrow.Length != 1.0f || pen.StartArrow.Width != 1.0f || pen.StartArrow.Style != ArrowStyle.None) {
                XmlElement startArrowElement = xmlDoc.CreateElement("startArrow");
                penElement.AppendChild(startArrowElement);
                startArrowElement.SetAttribute("type", pen.StartArrow.Style.ToString());
                startArrowElement.SetAttribute("length", Format(pen.StartArrow.Length));
                startArrowElement.SetAttribute("width", Format(pen.StartArrow.Width));
            }
            if (pen.EndArrow.Length != 1.0f || pen.EndArrow.Width != 1.0f || pen.EndArrow.Style != ArrowStyle.None) {
                XmlElement endArrowElement = xmlDoc.CreateElement("endArrow");
                penElement.AppendChild(endArrowElement);
                endArrowElement.SetAttribute("type", pen.EndArrow.Style.ToString());
                endArrowElement.SetAttribute("length", Format(pen.EndArrow.Length));
                endArrowElement.SetAttribute("width", Format(pen.EndArrow.Width));
            }
            return penElement;
        }

        /// <summary>
        /// Parses (reads) an XML pen element.
        /// </summary>
        /// <param name="element">Pen element.</param>
        /// <returns>Represented pen.</returns>
        public static PenDescription ParsePenElement(XmlElement element) {
            PenDescription result = PenDescription.CreateDefault();
            if (element == null)
                return result;
            // A missing totalWidth reads as 0, not the default's size.
            result.Size = ParseFloatAttribute(element, "totalWidth", 0);
            result.Fixation = ParseEnumAttribute(element, "fixation", SizeFixationType.Layout);
            List<PenPartDescription> parts = new List<PenPartDescription>();
            // With no penPart children, Parts becomes an empty array, not null.
            foreach (XmlElement partElement in element.SelectNodes("penPart")) {
                PenPartDescription part = new PenPartDescription();
                part.Foreground = ConvertColor(partElement.GetAttribute("foreColor"));
                part.Background = ConvertColor(partElement.GetAttribute("backColor"));
                part.DashStyle = ParseEnumAttribute(partElement, "dashStyle", RegioDashStyle.Solid);
                // A part without percentWidth takes the full width, 100.
                part.PercentWidth = ParseFloatAttribute(partElement, "percentWidth", 100.0f);
                parts.Add(part);
            }
            result.Parts = parts.ToArray();
            {
                // Without a startArrow element, the arrow from CreateDefault is kept. The endArrow
                // block below follows the same rule.
                XmlElement arrowElement = (XmlElement)element.SelectSingleNode("startArrow");
                if (arrowElement != null) {
                    result.StartArrow.Style = ParseEnumAttribute(arrowElement, "type", ArrowStyle.None);
                    result.StartArrow.Length = ParseFloatAttribute(arrowElement, "length", 0.0f);
                    result.StartArrow.Width = ParseFloatAttribute(arrowElement, "width", 0.0f);
                }
            }
            {
                XmlElement arrowElement = (XmlElement)element.SelectSingleNode("endArrow");
                if (arrowElement != null) {
                    result.EndArrow.Style = ParseEnumAttribute(arrowElement, "type", ArrowStyle.None);
                    result.EndArrow.Length = ParseFloatAttribute(arrowElement, "length", 0.0f);
                    result.EndArrow.Width = ParseFloatAttribute(arrowElement, "width", 0.0f);
                }
            }
            return result;
        }

        /// <summary>
        /// Creates a new XML symbol element.
        /// </summary>
        /// <param name="xmlDoc">Owner document.</param>
        /// <param name="elementName">Element name.</param>
        /// <param name="symbol">Symbol (input/output).</param>
        /// <param name="project">Host project of the backend that owns the XML document (used for symbol resource binding).</param>
        /// <returns>New symbol element (represented by the specified element name).</returns>
        public static XmlElement CreateSymbolElement(XmlDocument xmlDoc, string elementName, ref SymbolDescription symbol, Project project) {

            // Binding happens before anything is written and works through the ref parameter, so
            // the caller's symbol changes too. Without a project, an unbound symbol stays unbound
            // and is stored inline.
            if (!symbol.IsBound && project != null)
                project.BindSymbol(ref symbol);

            XmlElement symbolElement = xmlDoc.CreateElement(elementName);
            // A bound symbol is stored only by resourceKey. Raw image data is embedded only for
            // unbound symbols. A symbol with neither gets no image attribute.
            if (symbol.IsBound) {
                symbolElement.SetAttribute("resourceKey", symbol.SymbolKey);
            } else if (symbol.RawImage != null) {
                symbolElement.SetAttribute("rawData", Tools.EncodeBase64(symbol.RawImage));
            }
            symbolElement.SetAttribute("color", ConvertColor(symbol.Color));
            symbolElement.SetAttribute("alpha", Format(symbol.Alpha));
            symbolElement.SetAttribute("fixation", symbol.Fixation.ToString());
            symbolElement.SetAttribute("size", Format(symbol.Size));
            symbolElement.SetAttribute("usesOriginalColor", Format(symbol.UsesOriginalColor));
            // The attribute name canChangeColor holds UsesVariableColor. ParseSymbolElement reads
            // the same name, so both sides must change together.
            symbolElement.SetAttribute("canChangeColor", Format(symbol.UsesVariableColor));
            symbolElement.SetAttribute("variableColor", ConvertColor(symbol.VariableColor));
            symbolElement.SetAttribute("transparentColor", ConvertColor(symbol.TransparentColor));
            symbolElement.SetAttribute("hotspot", ConvertPointF(symbol.HotSpot));
            return symbolElement;
        }

        /// <summary>
        /// Parses (reads) an XML symbol element.
        /// </summary>
        /// <param name="element">Symbol element.</param>
        /// <returns>Represented symbol.</returns>
        public static SymbolDescription ParseSymbolElement(XmlElement element) {
            if (element == null) {
                return SymbolDescription.CreateDefault();
            }
            SymbolDescription result = new SymbolDescription();
            // resourceKey takes precedence: rawData is read only when there is no key. This
            // matches the writer, which never writes both.
            result.SymbolKey = GetStringAttribute(element, "resourceKey", null);
            if (result.SymbolKey == null) {
                string rawDataString = GetStringAttribute(element, "rawData", null);
                if (rawDataString != null) {
                    result.RawImage = Tools.DecodeBase64(rawDataString);
                }
            }
            result.Color = ConvertColor(element.GetAttribute("color"));
            // A missing alpha means fully opaque, 255.
            result.Alpha = (byte)ParseIntAttribute(element, "alpha", 255);
            result.Fixation = ParseEnumAttribute(element, "fixation", SizeFixationType.Layout);
            result.Size = ParseFloatAttribute(element, "size", 0);
            // MinSize and MaxSize are not stored, so every parsed symbol gets the range 0 to
            // positive infinity.
            result.MinSize = 0;
            result.MaxSize = float.PositiveInfinity;
            // Without the attribute, the symbol keeps its original color.
            result.UsesOriginalColor = ParseBooleanAttribute(element, "usesOriginalColor", true);
            result.UsesVariableColor = ParseBooleanAttribute(element, "canChangeColor", false);
            result.VariableColor = ConvertColor(element.GetAttribute("variableColor"));
            result.TransparentColor = ConvertColor(element.GetAttribute("transparentColor"));
            result.HotSpot = ConvertPointF(element.GetAttribute("hotspot"));
            return result;
        }

        /// <summary>
        /// Creates a new XML shadow element.
        /// </summary>
        /// <param name="xmlDoc">Owner document.</param>
        /// <param name="elementName">Element name.</param>
        /// <param name="shadow">Shadow.</param>
        /// <returns>New shadow element (represented by the specified element name).</returns>
        public static XmlElement CreateShadowElement(XmlDocument xmlDoc, string elementName, ShadowDescription shadow) {
            XmlElement shadowElement = xmlDoc.CreateElement(elementName);
            shadowElement.SetAttribute("color", ConvertColor(shadow.ShadowColor));
            shadowElement.SetAttribute("position", ConvertPointF(shadow.Offset));
            shadowElement.SetAttribute("fixation", shadow.Fixation.ToString());
            return shadowElement;
        }

        /// <summary>
        /// Parses (reads) an XML shadow element.
        /// </summary>
        /// <param name="element">Shadow element.</param>
        /// <returns>Represented shadow.</returns>
        public static ShadowDescription ParseShadowElement(XmlElement element) {
            if (element == null) {
                return ShadowDescription.CreateDefault();
            }
            ShadowDescription result = new ShadowDescription();
            result.ShadowColor = ConvertColor(element.GetAttribute("color"));
            result.Fixation = ParseEnumAttribute(element, "fixation", SizeFixationType.Layout);
            result.Offset = ConvertPointF(element.GetAttribute("position"));
            // MinOffset and MaxOffset are not stored, so every parsed shadow gets the range 0 to
            // positive infinity.
            result.MinOffset = 0;
            result.MaxOffset = float.PositiveInfinity;
            return result;
        }

        /// <summary>
        /// Converts a point to its XML string representation.
        /// </summary>
        /// <param name="p">Point.</param>
        /// <returns>Point as XML string (form: X-value,Y-value).</returns>
        public static string ConvertPointF(PointF p) {
            // Format uses the invariant culture, so the decimal separator is always '.' and never
            // clashes with the ',' between X and Y. Example: (1.5, -2) gives "1.5,-2".
            return Format(p.X) + "," + Format(p.Y);
        }

        /// <summary>
        /// Parses an XML string representation of a point.
        /// </summary>
        /// <param name="s">String representation.</param>
        /// <returns>Represented point.</returns>
        public static PointF ConvertPointF(string s) {
            // Exactly two comma-separated numbers are expected. Text after a second comma is
            // ignored, and fewer than two parts makes the indexing throw.
            String[] xy = s.Split(',');
            PointF result = new PointF();
            // float.Parse throws FormatException on text that is not numeric.
            result.X = float.Parse(xy[0], CultureInfo.InvariantCulture.NumberFormat);
            result.Y = float.Parse(xy[1], CultureInfo.InvariantCulture.NumberFormat);
            return result;
        }

        /// <summary>
        /// Converts a point to its XML string representation.
        /// </summary>
        /// <param name="p">Point.</param>
        /// <returns>Point as XML string (form: X-value,Y-value).</returns>
        public static string ConvertPoint(Point p) {
            return Format(p.X) + "," + Format(p.Y);
        }

        /// <summary>
        /// Parses an XML string representation of a point.
        /// </summary>
        /// <param name="s">String representation.</param>
        /// <returns>Represented point.</returns>
        public static Point ConvertPoint(string s) {
            String[] xy = s.Split(',');
            Point result = new Point();
            // int.Parse rejects a fractional value such as "1.5".
            result.X = int.Parse(xy[0], CultureInfo.InvariantCulture.NumberFormat);
            result.Y = int.Parse(xy[1], CultureInfo.InvariantCulture.NumberFormat);
            return result;
        }

        /// <summary>
        /// Formats an integer value for use in an XML document.
        /// </summary>
        /// <param name="value">Integer value.</param>
        /// <returns>Integer value as string for use in an XML document.</returns>
        public static string Format(int value) {
            return value.ToString(CultureInfo.InvariantCulture.NumberFormat);
        }

        /// <summary>
        /// Formats a floating point (float) value for use in an XML document.
        /// </summary>
        /// <param name="value">Floating point value.</param>
        /// <returns>Floating point value as string for use in an XML document.</returns>
        public static string Format(float value) {
            // The "R" format writes enough digits for parsing to return exactly the same float.
            // Example: 0.1f is written as "0.1".
            return value.ToString("R", CultureInfo.InvariantCulture.NumberFormat);
        }

        /// <summary>
        /// Formats a floating point (double) value for use in an XML document.
        /// </summary>
        /// <param name="value">Floating point value.</param>
        /// <returns>Floating point value as string for use in an XML document.</returns>
        public static string Format(double value) {
            // Same round-trip rule as the float overload, for double.
            return value.ToString("R", CultureInfo.InvariantCulture.NumberFormat);
        }

        /// <summary>
        /// Formats a decimal value for use in an XML document.
        /// </summary>
        /// <param name="value">Decimal value.</param>
        /// <returns>Decimal value as string for use in an XML document.</returns>
        public static string Format(decimal value) {
            return value.ToString(CultureInfo.InvariantCulture.NumberFormat);
        }

        /// <summary>
        /// Formats a boolean value for use in an XML document.
        /// </summary>
        /// <param name="value">Boolean value.</param>
        /// <returns>Bool value as string for use in an XML document.</returns>
        public static string Format(bool value) {
            // Lowercase, unlike bool.ToString, which gives "True" or "False".
            // ParseBooleanAttribute only looks for "false", ignoring case.
            if (value) {
                return "true";
            } else {
                return "false";
            }
        }

        /// <summary>
        /// Formats a list of integer values for use in an XML document.
        /// </summary>
        /// <param name="values">List of integer values.</param>
        /// <returns>String for use in an XML document.</returns>
        public static string Format(IList<int> values) {
            // Values are separated by single spaces, so {3, -1, 7} gives "3 -1 7".
            // ParseIntListAttribute splits on that same single space, and an empty list reads back
            // as an empty array.
            StringBuilder b = new StringBuilder();
            for (int i = 0; i < values.Count; i++) {
                if (i > 0)
                    b.Append(' ');
                b.Append(values[i].ToString(CultureInfo.InvariantCulture.NumberFormat));
            }
            return b.ToString();
        }

        /// <summary>
        /// Parses (reads) an integer value from the attribute of an XML element.
        /// </summary>
        /// <param name="element">Element.</param>
        /// <param name="name">Attribute name.</param>
        /// <param name="defaultValue">Default value (returned if the attribute does not exist).</param>
        /// <returns>Parsed integer value.</returns>
        public static int ParseIntAttribute(XmlElement element, string name, int defaultValue) {
            // GetAttribute returns an empty string for a missing attribute, so presence is checked
            // first.
            if (!element.HasAttribute(name))
                return defaultValue;
            int result;
            // Text that does not parse also gives defaultValue, just like a missing attribute.
            // NumberStyles.Number allows group separators and a zero fraction, so "1,000" and
            // "5.0" parse but "5.5" does not.
            if (int.TryParse(element.GetAttribute(name), NumberStyles.Number, CultureInfo.InvariantCulture, out result))
                return result;
            return defaultValue;
        }

        /// <summary>
        /// Parses (reads) a floating point value (double) from the attribute of an XML element.
        /// </summary>
        /// <param name="element">Element.</param>
        /// <param name="name">Attribute name.</param>
        /// <param name="defaultValue">Default value (returned if the attribute does not exist).</param>
        /// <returns>Parsed value.</returns>
        public static double ParseDoubleAttribute(XmlElement element, string name, double defaultValue) {
            if (!element.HasAttribute(name)) {
                return defaultValue;
            }
            double result;
            // NumberStyles.Any with the invariant culture treats '.' as the decimal point and ','
            // as a group separator, and accepts exponents. So "1,000.5" reads as 1000.5 and "1e3"
            // as 1000. Unparseable text gives defaultValue.
            if (double.TryParse(element.GetAttribute(name), NumberStyles.Any, CultureInfo.InvariantCulture, out result)) {
                return result;
            }
            return defaultValue;
        }

        /// <summary>
        /// Parses (reads) a floating point value (float) from the attribute of an XML element.
        /// </summary>
        /// <param name="element">Element.</param>
        /// <param name="name">Attribute name.</param>
        /// <param name="defaultValue">Default value (returned if the attribute does not exist).</param>
        /// <returns>Parsed value.</returns>
        public static float ParseFloatAttribute(XmlElement element, string name, float defaultValue) {
            if (!element.HasAttribute(name)) {
                return defaultValue;
            }
            float result;
            // Same parsing rules as ParseDoubleAttribute.
            if (float.TryParse(element.GetAttribute(name), NumberStyles.Any, CultureInfo.InvariantCulture, out result)) {
                return result;
            }
            return defaultValue;
        }

        /// <summary>
        /// Parses (reads) a decimal value from the attribute of an XML element.
        /// </summary>
        /// <param name="element">Element.</param>
        /// <param name="name">Attribute name.</param>
        /// <param name="defaultValue">Default value (returned if the attribute does not exist).</param>
        /// <returns>Parsed value.</returns>
        public static decimal ParseDecimalAttribute(XmlElement element, string name, decimal defaultValue) {
            if (!element.HasAttribute(name)) {
                return defaultValue;
            }
            decimal result;
            // Same parsing rules as ParseDoubleAttribute.
            if (decimal.TryParse(element.GetAttribute(name), NumberStyles.Any, CultureInfo.InvariantCulture, out result)) {
                return result;
            }
            return defaultValue;
        }

        /// <summary>
        /// Parses (reads) an enumeration member from the attribute of an XML element.
        /// </summary>
        /// <typeparam name="T">Enumeration type.</typeparam>
        /// <param name="element">Element.</param>
        /// <param name="name">Attribute name.</param>
        /// <param name="defaultValue">Default value (returned if the attribute does not exist).</param>
        /// <returns>Parsed value.</returns>
        public static T ParseEnumAttribute<T>(XmlElement element, string name, T defaultValue) {
            if (!element.HasAttribute(name)) {
                return defaultValue;
            }
            try {
                // Matching ignores case. A numeric string is accepted as the underlying value even
                // when no member has it, so "42" gives (T)42. Any failure, including a T that is
                // not an enum, returns defaultValue.
                return (T)Enum.Parse(typeof(T), element.GetAttribute(name), true);
            } catch {
                return defaultValue;
            }
        }

        /// <summary>
        /// Parses (reads) a boolean value from the attribute of an XML element.
        /// </summary>
        /// <param name="element">Element.</param>
        /// <param name="name">Attribute name.</param>
        /// <param name="defaultValue">Default value (returned if the attribute does not exist).</param>
        /// <returns>Parsed value.</returns>
        public static bool ParseBooleanAttribute(XmlElement element, string name, bool defaultValue) {
            if (!element.HasAttribute(name)) {
                return defaultValue;
            }
            // Only "false" in any letter case gives false. Every other value, such as "0" or "no",
            // reads as true.
            return !element.GetAttribute(name).ToLowerInvariant().Equals("false");
        }

        /// <summary>
        /// Parses (reads) a list of integer values from the attribute of an XML element.
        /// </summary>
        /// <param name="element">Element.</param>
        /// <param name="name">Attribute name.</param>
        /// <returns>Parsed values.</returns>
        public static int[] ParseIntListAttribute(XmlElement element, string name) {
            // A missing or empty attribute gives an empty array, not null.
            if (!element.HasAttribute(name)) {
                return new int[0];
            }
            string value = element.GetAttribute(name);
            if (value.Equals(string.Empty)) {
                return new int[0];
            }
            // The split is on a single space. Two spaces in a row, or a leading or trailing space,
            // leave an empty token, and int.Parse throws FormatException on it as on any
            // non-integer token.
            string[] parts = element.GetAttribute(name).Split(' ');
            int[] result = new int[parts.Length];
            for (int i = 0; i < parts.Length; i++) {
                result[i] = int.Parse(parts[i], CultureInfo.InvariantCulture.NumberFormat);
            }
            return result;
        }

        /// <summary>
        /// Parses (reads) a string value from the attribute of an XML element.
        /// </summary>
        /// <param name="element">Element.</param>
        /// <param name="name">Attribute name.</param>
        /// <param name="defaultValue">Default value (returned if the attribute does not exist).</param>
        /// <returns>Parsed value.</returns>
        public static string GetStringAttribute(XmlElement element, string name, string defaultValue) {
            // Unlike GetAttribute, this returns defaultValue for a missing attribute. A present
            // but empty attribute is returned as it is.
            if (!element.HasAttribute(name))
                return defaultValue;
            return element.GetAttribute(name);
        }
        
        /// <summary>
        /// Determines all data blocks in an XML document.
        /// </summary>
        /// <param name="xmlDoc">XML document.</param>
        /// <returns>Queue of XPath navigators that "point" to the data blocks.</returns>
        public static Queue<System.Xml.XPath.XPathNavigator> GetDataOffsetReferences(XmlDocument xmlDoc) {
            Queue<System.Xml.XPath.XPathNavigator> result = new Queue<System.Xml.XPath.XPathNavigator>();
            // Every element anywhere in the document with an offset attribute is picked up, not
            // only dataBlock elements. Results are queued in document order.
            foreach (XmlElement element in xmlDoc.SelectNodes("//*[@offset]")) {
                // Negative offsets are skipped. HexToOffset throws if an offset attribute is not
                // hex.
                if (HexToOffset(element.GetAttribute("offset")) >= 0) {
                    result.Enqueue(element.CreateNavigator());
                }
            }
            return result;
        }

        /// <summary>
        /// Creates the XPath expression that addresses a particular type of data block node in the XML document that
        /// the specified renderer object is owned by.
        /// </summary>
        /// <param name="renderer">Renderer whose owning parent objects and type to use for creating the XPath expression.</param>
        /// <param name="blockType">Type of the data block node to create the XPath expression for.</param>
        /// <returns>Content-relative XPath expression.</returns>
        public static string CreateDataBlockXPath(IBackendRenderer renderer, string blockType) {
            string nodeType;
            // Renderer type codes 1, 2 and 255 select the element name. Any other code uses "*",
            // which matches a dataBlock under any element.
            switch (renderer.Type) {
                case 1: {
                        nodeType = "individualRenderer";
                        break;
                    }
                case 2: {
                        nodeType = "labelRenderer";
                        break;
                    }
                case 255: {
                        nodeType = "objectRenderer";
                        break;
                    }
                default: {
                        nodeType = "*";
                        break;
                    }
            }
            // Renderers owned by a Layer are addressed under /layer. All others are addressed
            // under /worksheet, narrowed by the keys of the map and map layer as stored in their
            // id attributes.
            if (renderer.Owner is Layer) {
                return "/layer//" + nodeType + "/dataBlock[@type=\"" + blockType + "\"]";
            } else {
                int layerId = renderer.MapLayer.Key;
                int mapId = renderer.MapLayer.Map.Key;
                return "/worksheet//map[@id=\"" + Format(mapId) + "\"]//mapLayer[@id=\"" + Format(layerId) + "\"]//"
                    + nodeType + "/dataBlock[@type=\"" + blockType + "\"]";
            }
        }
    }
}
