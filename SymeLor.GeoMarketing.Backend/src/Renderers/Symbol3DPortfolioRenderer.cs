/*
 * Renders map objects as 3D symbols whose shape, color and size are each picked from their own
 * data column, either by matching exact values or by numeric category ranges, and keeps the
 * legend, file storage and undo state for that setup. All settings live in one
 * Symbol3DPortfolioRendererData object, filled by the XML or binary loader or by SetParameter.
 * UpdateParentAttributes turns it into a flat base-class symbol list with one entry per shape ×
 * color × size combination. While drawing, BeginDraw caches the three columns and GetSymbolIndex
 * folds each object's three matches into one index into that list, in the same order. Event
 * handlers, registered once InitDependencies runs, trigger redraws and move column listeners when
 * column IDs change. SaveData and GetDataSize, and CreateXml and LoadData(XmlElement), must agree
 * on field order and entry counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using System.Drawing;
using System.Xml;
using System.Globalization;

namespace SymeLor.GeoMarketing.Backend.Renderers
{
    /// <summary>
    /// Each of the three dimensions follows one scheme: a column ID, a flag choosing values or
    /// categories, a value or range array, and a parallel array of shapes, colors or sizes with one
    /// entry per value or category, or one fallback entry when there are none. A negative column ID
    /// hides that dimension's legend section, and a column ID that matches no column makes
    /// GetSymbolIndex use index 0 for it.
    /// </summary>
    public class Symbol3DPortfolioRenderer : SymbolRendererBase
    {
        /// <summary>
        /// Holds the whole configuration. SetParameter and RestoreState replace it wholesale and
        /// Dispose sets it to null, so no member that reads it may run after disposal.
        /// </summary>
        private Symbol3DPortfolioRendererData _data;
        /// <summary>
        /// Puts strings in natural order. SetParameter sorts string value arrays with it and
        /// GetSymbolIndex binary-searches them with it. Both must use this same comparer, or the
        /// binary search misses entries that are present.
        /// </summary>
        private NaturalStringComparer _stringComparer = new NaturalStringComparer();

        /// <summary>
        /// Binary constructor for a layer with no map layer. The base reads its own part of the
        /// stream first, then LoadData reads this renderer's block from the current position, with
        /// no legend settings to fill.
        /// </summary>
        public Symbol3DPortfolioRenderer(Layer owner, BinaryReader br, long offset) 
            : base(owner, null, br, offset)
        {
            _layer = owner;
            LoadData(br, null);
        }

        /// <summary>
        /// Binary constructor bound to a map layer. LoadData copies the four legend fonts stored in
        /// the block into the given legend settings. CreateCopy calls this with a null reader,
        /// which leaves default data until SetParameter fills it.
        /// </summary>
        public Symbol3DPortfolioRenderer(MapLayer owner, BinaryReader br, long offset, LegendSettings legendSettings)
            : base(owner.Map.Layout, owner, br, offset)
        {
            _layer = owner.Layer;
            LoadData(br, legendSettings);
        }

        /// <summary>
        /// Builds the renderer from its XML element for a plain layer. The flag set after loading
        /// is the same one CreateXml sets when blocks are saved.
        /// </summary>
        public Symbol3DPortfolioRenderer(Layer owner, XmlElement element) : base(owner, null)
        {
            LoadData(element);
            _writeBackInternalOffset = 1;
        }

        /// <summary>
        /// Same XML load as the layer constructor, but bound to a map layer and that map's layout
        /// through the base constructor.
        /// </summary>
        public Symbol3DPortfolioRenderer(MapLayer owner, XmlElement element) : base(owner.Map.Layout, owner)
        {
            LoadData(element);
            _writeBackInternalOffset = 1;
        }

        /// <summary>
        /// Reads three required child elements, shapes, colors and sizes, plus an optional legend
        /// element. Each dimension lists either value children, parsed by colType as int, double or
        /// string, or category children with lower and upper bounds, each carrying its own shape,
        /// color or size. With no children, one fallback entry is read from the dimension element
        /// itself. Values keep document order and are not sorted here.
        /// </summary>
        private void LoadData(XmlElement element)
        {
            _data = new Symbol3DPortfolioRendererData();
            // Both drawing flags default to true when their attributes are missing. They are kept
            // on the base fields and in the data object so later saves see the same values.
            _drawObjects = XmlTools.ParseBooleanAttribute(element, "drawObjects", true);
            _data.DrawObjects = _drawObjects;
            _drawTransparent = XmlTools.ParseBooleanAttribute(element, "drawTransparent", true);
            _data.DrawTransparent = _drawTransparent;

            // The shapes element must exist, because both branches below call SelectNodes on it.
            // Its attributes fall back to the defaults given: column ID -1, category mode, default
            // bound type and an empty header.
            XmlElement shapeElement = (XmlElement)element.SelectSingleNode("shapes");
            _data.ColumnID_Shape = XmlTools.ParseIntAttribute(shapeElement, "columnId", -1);
            _data.UsesValues_Shape = XmlTools.ParseBooleanAttribute(shapeElement, "useValues", false);
            _data.BoundInclusionMode_Shape = XmlTools.ParseEnumAttribute<BoundInclusionMode>(shapeElement, "boundType", BoundInclusionMode.Default);
            _data.LegendHeader_Shape = XmlTools.GetStringAttribute(shapeElement, "description", "");

            List<SymbolDescription> symbols = new List<SymbolDescription>();
            // Value mode: colType decides how every value attribute is parsed. Any type other than
            // Int and Double is read as a string, which matches what CreateXml writes for such
            // values.
            if (_data.UsesValues_Shape)
            {
                List<object> values = new List<object>();
                ColumnType columnType = XmlTools.ParseEnumAttribute<ColumnType>(shapeElement, "colType", ColumnType.String);
                foreach (XmlElement valueElement in shapeElement.SelectNodes("value"))
                {
                    switch (columnType)
                    {
                        case ColumnType.Int:
                            values.Add(XmlTools.ParseIntAttribute(valueElement, "value", 0));
                            break;
                        case ColumnType.Double:
                            values.Add(XmlTools.ParseDoubleAttribute(valueElement, "value", 0));
                            break;
                        case ColumnType.String:
                        default:
                            values.Add(XmlTools.GetStringAttribute(valueElement, "value", ""));
                            break;
                    }
                    // The symbol child is read inside the same loop, so Shapes stays parallel to
                    // Values_Shape index for index.
                    symbols.Add(XmlTools.ParseSymbolElement((XmlElement)valueElement.SelectSingleNode("symbol")));
                }
                _data.Values_Shape = values.ToArray();
            }
            else
            {
                List<CategoryRange> categories = new List<CategoryRange>();
                foreach (XmlElement categoryElement in shapeElement.SelectNodes("category"))
                {
                    CategoryRange range = new CategoryRange();
                    // Category ranges carry no inclusion mode of their own in XML, so every range
                    // gets the mode of its dimension. Missing bounds default to 0.
                    range.InclusionMode = _data.BoundInclusionMode_Shape;
                    range.LowerBound = XmlTools.ParseDecimalAttribute(categoryElement, "lower", 0);
                    range.UpperBound = XmlTools.ParseDecimalAttribute(categoryElement, "upper", 0);
                    categories.Add(range);
                    symbols.Add(XmlTools.ParseSymbolElement((XmlElement)categoryElement.SelectSingleNode("symbol")));
                }
                _data.Categories_Shape = categories.ToArray();
            }
            // With no entries, the single symbol comes from the shapes element's own symbol child.
            // This gives Shapes a length of 1, the same shape the binary loader and SetParameter
            // produce for empty dimensions.
            if (symbols.Count == 0)
            {
                symbols.Add(XmlTools.ParseSymbolElement((XmlElement)shapeElement.SelectSingleNode("symbol")));
            }
            _data.Shapes = symbols.ToArray();

            {
                // Colors follow the shape pattern exactly. Each color is read from a string
                // attribute, and missing attributes fall back to the default color string given.
                XmlElement colorElement = (XmlElement)element.SelectSingleNode("colors");
                _data.ColumnID_Color = XmlTools.ParseIntAttribute(colorElement, "columnId", -1);
                _data.UsesValues_Color = XmlTools.ParseBooleanAttribute(colorElement, "useValues", false);
                _data.BoundInclusionMode_Color = XmlTools.ParseEnumAttribute<BoundInclusionMode>(colorElement, "boundType", BoundInclusionMode.Default);
                _data.LegendHeader_Color = XmlTools.GetStringAttribute(colorElement, "description", "");

                List<Color> colors = new List<Color>();
                if (_data.UsesValues_Color)
                {
                    List<object> values = new List<object>();
                    ColumnType columnType = XmlTools.ParseEnumAttribute<ColumnType>(colorElement, "colType", ColumnType.String);
                    foreach (XmlElement valueElement in colorElement.SelectNodes("value"))
                    {
                        switch (columnType)
                        {
                            case ColumnType.Int:
                                values.Add(XmlTools.ParseIntAttribute(valueElement, "value", 0));
                                break;
                            case ColumnType.Double:
                                values.Add(XmlTools.ParseDoubleAttribute(valueElement, "value", 0));
                                break;
                            case ColumnType.String:
                            default:
                                values.Add(XmlTools.GetStringAttribute(valueElement, "value", ""));
                                break;
                        }
                        colors.Add(XmlTools.ConvertColor(XmlTools.GetStringAttribute(valueElement, "color", "ffffffff")));
                    }
                    _data.Values_Color = values.ToArray();
                }
                else
                {
                    List<CategoryRange> categories = new List<CategoryRange>();
                    foreach (XmlElement categoryElement in colorElement.SelectNodes("category"))
                    {
                        CategoryRange range = new CategoryRange();
                        range.InclusionMode = _data.BoundInclusionMode_Color;
                        range.LowerBound = XmlTools.ParseDecimalAttribute(categoryElement, "lower", 0);
                        range.UpperBound = XmlTools.ParseDecimalAttribute(categoryElement, "upper", 0);
                        categories.Add(range);
                        colors.Add(XmlTools.ConvertColor(XmlTools.GetStringAttribute(categoryElement, "color", "ffffffff")));
                    }
                    _data.Categories_Color = categories.ToArray();
                }
                // With no color entries, the fallback color sits on the colors element itself,
                // where CreateXml writes it.
                if (colors.Count == 0)
                {
                    colors.Add(XmlTools.ConvertColor(XmlTools.GetStringAttribute(colorElement, "color", "ffffffff")));
                }
                _data.Colors = colors.ToArray();

                {
                    XmlElement sizeElement = (XmlElement)element.SelectSingleNode("sizes");
                    _data.ColumnID_Size = XmlTools.ParseIntAttribute(sizeElement, "columnId", -1);
                    _data.UsesValues_Size = XmlTools.ParseBooleanAttribute(sizeElement, "useValues", false);
                    _data.BoundInclusionMode_Size = XmlTools.ParseEnumAttribute<BoundInclusionMode>(sizeElement, "boundType", BoundInclusionMode.Default);
                    _data.LegendHeader_Size = XmlTools.GetStringAttribute(sizeElement, "description", "");
                    // Fixation says whether Sizes hold layout or geographic units. It defaults to
                    // Layout.
                    _data.Fixation = XmlTools.ParseEnumAttribute<SizeFixationType>(sizeElement, "fixation", SizeFixationType.Layout);
                    // The stagger settings are read from the renderer element, not from sizes.
                    // CreateXml writes them only for stagger types other than None, so missing
                    // attributes mean None with first and last sizes of 0.
                    _data.SizeStagger.Type = XmlTools.ParseEnumAttribute<SizeStaggerType>(element, "sizeStagger", SizeStaggerType.None);
                    _data.SizeStagger.FirstSize = XmlTools.ParseFloatAttribute(element, "minStaggerSize", 0);
                    _data.SizeStagger.LastSize = XmlTools.ParseFloatAttribute(element, "maxStaggerSize", 0);

                    List<float> sizes = new List<float>();
                    if (_data.UsesValues_Size)
                    {
                        List<object> values = new List<object>();
                        ColumnType columnType = XmlTools.ParseEnumAttribute<ColumnType>(sizeElement, "colType", ColumnType.String);
                        foreach (XmlElement valueElement in sizeElement.SelectNodes("value"))
                        {
                            switch (columnType)
                            {
                                case ColumnType.Int:
                                    values.Add(XmlTools.ParseIntAttribute(valueElement, "value", 0));
                                    break;
                                case ColumnType.Double:
                                    values.Add(XmlTools.ParseDoubleAttribute(valueElement, "value", 0));
                                    break;
                                case ColumnType.String:
                                default:
                                    values.Add(XmlTools.GetStringAttribute(valueElement, "value", ""));
                                    break;
                            }
                            // Each value or category size defaults to 0 when the size attribute is
                            // missing.
                            sizes.Add(XmlTools.ParseFloatAttribute(valueElement, "size", 0));
                        }
                        _data.Values_Size = values.ToArray();
                    }
                    else
                    {
                        List<CategoryRange> categories = new List<CategoryRange>();
                        foreach (XmlElement categoryElement in sizeElement.SelectNodes("category"))
                        {
                            CategoryRange range = new CategoryRange();
                            range.InclusionMode = _data.BoundInclusionMode_Size;
                            range.LowerBound = XmlTools.ParseDecimalAttribute(categoryElement, "lower", 0);
                            range.UpperBound = XmlTools.ParseDecimalAttribute(categoryElement, "upper", 0);
                            categories.Add(range);
                            sizes.Add(XmlTools.ParseFloatAttribute(categoryElement, "size", 0));
                        }
                        _data.Categories_Size = categories.ToArray();
                    }
                    if (sizes.Count == 0)
                    {
                        // With no size entries, the fallback size is read from the sizes element
                        // itself.
                        sizes.Add(XmlTools.ParseFloatAttribute(sizeElement, "size", 0));
                    }
                    _data.Sizes = sizes.ToArray();

                    {
                        XmlElement legendElement = (XmlElement)element.SelectSingleNode("legend");
                        // Without a legend element, the legend fields keep the defaults of a new
                        // data object.
                        if (legendElement != null)
                        {
                            _data.AdjustLegendAutomatically = XmlTools.ParseBooleanAttribute(legendElement, "autoText", true);
                            _data.ShowLegendObjectCounts = XmlTools.ParseBooleanAttribute(legendElement, "objectCount", false);
                            _data.LegendTitle = XmlTools.GetStringAttribute(legendElement, "title", "");
                            _data.LegendSubtitle = XmlTools.GetStringAttribute(legendElement, "subtitle", "");
                        }
                        // Rebuilds the flat symbol list from the arrays just loaded. Its order is
                        // what GetSymbolIndex's combined index points into.
                        UpdateParentAttributes();
                    }
                }
            }
        }

        /// <summary>
        /// Raises the minimum file version to at least 3584 in two cases: a stagger type other than
        /// None when keepLow is false, or transparency turned off. Otherwise the base minimum
        /// stands.
        /// </summary>
        public override ushort GetMinimumVersion(bool keepLow)
        {
            ushort min = base.GetMinimumVersion(keepLow);
            if (_data.SizeStagger.Type != SizeStaggerType.None && !keepLow)
            {
                min = Math.Max(min, (ushort)3584);
            }
            if (!_data.DrawTransparent)
            {
                min = Math.Max(min, (ushort)3584);
            }
            return min;
        }

        /// <summary>
        /// Reads the binary block in this order: the drawObjects flag, the fixed RGX header, five
        /// UTF-8 strings (title, subtitle, shape header, color header, size header) whose byte
        /// lengths come from the header, then the shape, color and size entries. SaveData writes
        /// the same order. A null reader only creates an empty data object.
        /// </summary>
        private void LoadData(BinaryReader br, LegendSettings legendSettings)
        {
            if (br != null)
            {
                _drawObjects = br.ReadBoolean();
                // The block holds no transparency flag, so transparency is set to true on this
                // path.
                _drawTransparent = true;
                RGX_Symbol3DPortfolioRenderer rgx = RGX_Symbol3DPortfolioRenderer.ReadFrom(br);

                _data = new Symbol3DPortfolioRendererData();
                _data.DrawObjects = _drawObjects;
                _data.DrawTransparent = _drawTransparent;
                _data.ColumnID_Shape = rgx.ColumnID_Shape;
                _data.ColumnID_Color = rgx.ColumnID_Color;
                _data.ColumnID_Size = rgx.ColumnID_Size;
                // The cached columns are cleared. BeginDraw or UpdateReferences looks them up
                // again from the new column IDs.
                _columnShape = null;
                _columnColor = null;
                _columnSize = null;
                _data.UsesValues_Shape = rgx.UseValues_Shape != 0;
                _data.UsesValues_Color = rgx.UseValues_Color != 0;
                _data.UsesValues_Size = rgx.UseValues_Size != 0;
                _data.BoundInclusionMode_Shape = (SymeLor.GeoMarketing.Interfaces.BoundInclusionMode)rgx.BoundInclusionMode_Shape;
                _data.BoundInclusionMode_Color = (SymeLor.GeoMarketing.Interfaces.BoundInclusionMode)rgx.BoundInclusionMode_Color;
                _data.BoundInclusionMode_Size = (SymeLor.GeoMarketing.Interfaces.BoundInclusionMode)rgx.BoundInclusionMode_Size;
                // Empties the base symbol list. UpdateParentAttributes at the end of this method
                // refills it.
                _symbols.Clear();

                // Only the map layer constructor passes legend settings. The header's title,
                // subtitle, item and header fonts go to the heading 1, heading 2, normal and
                // heading 3 styles.
                if (legendSettings != null)
                {
                    legendSettings.Heading1Font = rgx.LegendTitleFont.ToFontDescription();
                    legendSettings.Heading2Font = rgx.LegendSubtitleFont.ToFontDescription();
                    legendSettings.NormalFont = rgx.LegendItemFont.ToFontDescription();
                    legendSettings.Heading3Font = rgx.LegendHeaderFont.ToFontDescription();
                }
                _data.ShowLegendObjectCounts = rgx.ShowLegendObjectCounts != 0;
                _data.AdjustLegendAutomatically = rgx.AdjustLegendAutomatically != 0;
                _data.Fixation = (SizeFixationType)rgx.SizeFixation;
                // Each string length goes through CheckedCount before ReadBytes, so a negative or
                // oversized length throws EndOfStreamException instead of allocating a huge
                // buffer.
                _data.LegendTitle = Encoding.UTF8.GetString(br.ReadBytes(CheckedCount(br, rgx.TitleLength)));
                _data.LegendSubtitle = Encoding.UTF8.GetString(br.ReadBytes(CheckedCount(br, rgx.SubtitleLength)));
                _data.LegendHeader_Shape = Encoding.UTF8.GetString(br.ReadBytes(CheckedCount(br, rgx.HeaderLength_Shape)));
                _data.LegendHeader_Color = Encoding.UTF8.GetString(br.ReadBytes(CheckedCount(br, rgx.HeaderLength_Color)));
                _data.LegendHeader_Size = Encoding.UTF8.GetString(br.ReadBytes(CheckedCount(br, rgx.HeaderLength_Size)));

                _layer.GetColumnByID(_data.ColumnID_Shape);
                // Checks the shape entry count against the bytes left before arrays of that length
                // are allocated below.
                CheckedCount(br, rgx.CategoryCount_Shape);

                if (_data.UsesValues_Shape)
                {
                    _data.Categories_Shape = null;
                    _data.Values_Shape = new object[rgx.CategoryCount_Shape];
                    // Shapes gets at least one slot. With a count of 0 the loop reads nothing, and
                    // the single fallback symbol is read right after it.
                    _data.Shapes = new SymbolDescription[Math.Max(rgx.CategoryCount_Shape, 1)];
                    for (int i = 0; i < rgx.CategoryCount_Shape; i++)
                    {
                        // A value entry is the value, encoded by the header's column type for this
                        // dimension, followed by its symbol description.
                        _data.Values_Shape[i] = ReadValue((ColumnType)rgx.ColumnType_Shape, br);
                        _data.Shapes[i] = RGX_SymbolDescription.ReadFrom(br).ToSymbolDescription();
                    }
                }
                else
                {
                    _data.Values_Shape = null;
                    _data.Categories_Shape = new CategoryRange[rgx.CategoryCount_Shape];
                    _data.Shapes = new SymbolDescription[Math.Max(rgx.CategoryCount_Shape, 1)];
                    for (int i = 0; i < rgx.CategoryCount_Shape; i++)
                    {
                        // A category entry is a stored range followed by the symbol. The inclusion
                        // mode is not stored per range, so each range takes the dimension's mode
                        // from the header.
                        RGX_CategoryRange cat = RGX_CategoryRange.ReadFrom(br);
                        _data.Categories_Shape[i].InclusionMode = _data.BoundInclusionMode_Shape;
                        _data.Categories_Shape[i].LowerBound = cat.LowerBound;
                        _data.Categories_Shape[i].UpperBound = cat.UpperBound;
                        _data.Shapes[i] = RGX_SymbolDescription.ReadFrom(br).ToSymbolDescription();
                    }
                }
                // A count of 0 means the stream holds exactly one symbol with no value or range in
                // front of it. This matches the first branch in SaveData.
                if (rgx.CategoryCount_Shape == 0)
                {
                    _data.Shapes[0] = RGX_SymbolDescription.ReadFrom(br).ToSymbolDescription();
                }

                _layer.GetColumnByID(_data.ColumnID_Color);
                CheckedCount(br, rgx.CategoryCount_Color);

                if (_data.UsesValues_Color)
                {
                    _data.Categories_Color = null;
                    _data.Values_Color = new object[rgx.CategoryCount_Color];
                    _data.Colors = new Color[Math.Max(rgx.CategoryCount_Color, 1)];
                    for (int i = 0; i < rgx.CategoryCount_Color; i++)
                    {
                        _data.Values_Color[i] = ReadValue((ColumnType)rgx.ColumnType_Color, br);
                        // Colors are stored as 32-bit ARGB integers, the form SaveData writes with
                        // ToArgb.
                        _data.Colors[i] = Color.FromArgb(br.ReadInt32());
                    }
                }
                else
                {
                    _data.Values_Color = null;
                    _data.Categories_Color = new CategoryRange[rgx.CategoryCount_Color];
                    _data.Colors = new Color[Math.Max(rgx.CategoryCount_Color, 1)];
                    for (int i = 0; i < rgx.CategoryCount_Color; i++)
                    {
                        RGX_CategoryRange cat = RGX_CategoryRange.ReadFrom(br);
                        _data.Categories_Color[i].InclusionMode = _data.BoundInclusionMode_Color;
                        _data.Categories_Color[i].LowerBound = cat.LowerBound;
                        _data.Categories_Color[i].UpperBound = cat.UpperBound;
                        _data.Colors[i] = Color.FromArgb(br.ReadInt32());
                    }
                }
                if (rgx.CategoryCount_Color == 0)
                {
                    // The single fallback color for a dimension with no entries.
                    _data.Colors[0] = Color.FromArgb(br.ReadInt32());
                }

                _layer.GetColumnByID(_data.ColumnID_Size);
                CheckedCount(br, rgx.CategoryCount_Size);

                if (_data.UsesValues_Size)
                {
                    _data.Categories_Size = null;
                    _data.Values_Size = new object[rgx.CategoryCount_Size];
                    _data.Sizes = new float[Math.Max(rgx.CategoryCount_Size, 1)];
                    for (int i = 0; i < rgx.CategoryCount_Size; i++)
                    {
                        _data.Values_Size[i] = ReadValue((ColumnType)rgx.ColumnType_Size, br);
                        // Sizes are 32-bit floats in the units named by the Fixation read from the
                        // header.
                        _data.Sizes[i] = br.ReadSingle();
                    }
                }
                else
                {
                    _data.Values_Size = null;
                    _data.Categories_Size = new CategoryRange[rgx.CategoryCount_Size];
                    _data.Sizes = new float[Math.Max(rgx.CategoryCount_Size, 1)];
                    for (int i = 0; i < rgx.CategoryCount_Size; i++)
                    {
                        RGX_CategoryRange cat = RGX_CategoryRange.ReadFrom(br);
                        _data.Categories_Size[i].InclusionMode = _data.BoundInclusionMode_Size;
                        _data.Categories_Size[i].LowerBound = cat.LowerBound;
                        _data.Categories_Size[i].UpperBound = cat.UpperBound;
                        _data.Sizes[i] = br.ReadSingle();
                    }
                }
                if (rgx.CategoryCount_Size == 0)
                {
                    // The single fallback size for a dimension with no entries.
                    _data.Sizes[0] = br.ReadSingle();
                }
            }
            else
            {
                _data = new Symbol3DPortfolioRendererData();
            }
            // Runs on both paths, so the flat symbol list always matches the data just set.
            UpdateParentAttributes();
        }

        /// <summary>
        /// Registration waits for this call because the handlers use _layer and the map layer. A
        /// renderer with no layer registers nothing.
        /// </summary>
        public override void InitDependencies()
        {
            base.InitDependencies();
            if (_layer != null)
            {
                RegisterEvents();
            }
        }

        /// <summary>
        /// Returns count unchanged when it is not negative and, on a seekable stream, not larger
        /// than the bytes left; otherwise it throws EndOfStreamException. Example: with 10 bytes
        /// left, 12 throws and 10 passes. On a stream that cannot seek, only negative counts are
        /// rejected.
        /// </summary>
        private static int CheckedCount(BinaryReader br, int count)
        {
            Stream stream = br.BaseStream;
            if (count < 0 || (stream.CanSeek && count > stream.Length - stream.Position))
            {
                throw new EndOfStreamException();
            }
            return count;
        }

        /// <summary>
        /// Decodes one value in the form WriteValue uses. A string is a 32-bit byte length plus
        /// UTF-8 bytes, numbers use BinaryReader's native form, and a DateTime is a 64-bit tick
        /// count. An unknown column type reads nothing and returns null.
        /// </summary>
        private object ReadValue(ColumnType colType, BinaryReader br)
        {
            switch (colType)
            {
                case ColumnType.String:
                    int length = br.ReadInt32();
                    return Encoding.UTF8.GetString(br.ReadBytes(CheckedCount(br, length)));

                case ColumnType.Int:
                    return br.ReadInt32();
                case ColumnType.Decimal:
                    return br.ReadDecimal();
                case ColumnType.LongInteger:
                    return br.ReadInt64();
                case ColumnType.Double:
                    return br.ReadDouble();
                case ColumnType.DateTime:
                    return new DateTime(br.ReadInt64());

                default:
                    return null;
            }
        }

        /// <summary>
        /// Writes a zero string length for null and nothing for an unsupported type. GetValueSize
        /// returns the same counts for these cases, so the size estimate still matches.
        /// </summary>
        private void WriteValue(object value, BinaryWriter bw)
        {
            // A null value becomes a 4-byte zero. ReadValue for a String column reads that back as
            // an empty string.
            if (value == null)
            {
                bw.Write(0);
            }
            else if (value is string)
            {
                // The UTF-8 byte count is written, not the character count, because one character
                // can take several bytes.
                byte[] data = Encoding.UTF8.GetBytes((string)value);
                bw.Write(data.Length);
                bw.Write(data);
            }
            else if (value is int)
            {
                bw.Write((int)value);
            }
            else if (value is long)
            {
                bw.Write((long)value);
            }
            else if (value is double)
            {
                bw.Write((double)value);
            }
            else if (value is decimal)
            {
                bw.Write((decimal)value);
            }
            else if (value is DateTime)
            {
                // Only the ticks are written. ReadValue rebuilds the value with new
                // DateTime(ticks).
                bw.Write(((DateTime)value).Ticks);
            }
        }

        /// <summary>
        /// Gives the number of bytes WriteValue emits for a value, for GetDataSize: 4 for null and
        /// int, 4 plus the UTF-8 byte count for a string, 8 for long, double and DateTime, 16 for
        /// decimal, and 0 for any other type. Example: "Straße" encodes to 7 bytes, giving 11.
        /// </summary>
        private int GetValueSize(object value)
        {
            if (value == null)
            {
                return 4;
            }
            if (value is string)
            {
                return 4 + Encoding.UTF8.GetByteCount((string)value);
            }
            if (value is int)
            {
                return 4;
            }
            if (value is long)
            {
                return 8;
            }
            if (value is double)
            {
                return 8;
            }
            if (value is decimal)
            {
                return 16;
            }
            if (value is DateTime)
            {
                return 8;
            }
            return 0;
        }

        /// <summary>
        /// Maps a value's runtime type to the ColumnType written into the header, so ReadValue
        /// decodes it the same way. Null and unknown types map to String; for null that matches the
        /// zero length WriteValue writes.
        /// </summary>
        private ColumnType GetValueType(object value)
        {
            if (value is string)
            {
                return ColumnType.String;
            }
            if (value is int)
            {
                return ColumnType.Int;
            }
            if (value is long)
            {
                return ColumnType.LongInteger;
            }
            if (value is double)
            {
                return ColumnType.Double;
            }
            if (value is decimal)
            {
                return ColumnType.Decimal;
            }
            if (value is DateTime)
            {
                return ColumnType.DateTime;
            }
            return ColumnType.String;
        }

        /// <summary>
        /// Creates an empty renderer on the target map layer and passes it this renderer's data
        /// through SetParameter. SetParameter deep-clones the data, normalizes the arrays and runs
        /// in the copy's own transaction.
        /// </summary>
        public override IBackendRenderer CreateCopy(IMapLayer forMapLayer)
        {
            Symbol3DPortfolioRenderer copy = new Symbol3DPortfolioRenderer((MapLayer)forMapLayer, null, -1, null);
            copy.SetParameter("DATA", _data);
            return copy;
        }

        /// <summary>
        /// Listens for geometry, object, visibility and anchor changes; data and name changes in
        /// the three dimension columns; its own data changes; column-set changes; pen, symbol and
        /// brush changes of the map layer's individual renderer; renderer swaps; and layer name
        /// changes. Column registrations use the IDs current at this moment, and HandleDataChanged
        /// moves them when the IDs change.
        /// </summary>
        private void RegisterEvents()
        {
            EventHub.Register(HandleEvents, _layer, EventHub.EventType.GeometryChanged);
            EventHub.Register(HandleEvents, _layer, EventHub.EventType.ObjectsChanged);
            EventHub.Register(HandleEvents, _mapLayer, EventHub.EventType.ObjectVisibilityChanged);
            EventHub.Register(HandleEvents, _mapLayer, EventHub.EventType.AnchorsChanged);
            EventHub.Register(HandleEvents, _layer.GetColumnByID(_data.ColumnID_Color) as Column, EventHub.EventType.DataChanged);
            EventHub.Register(HandleEvents, _layer.GetColumnByID(_data.ColumnID_Shape) as Column, EventHub.EventType.DataChanged);
            EventHub.Register(HandleEvents, _layer.GetColumnByID(_data.ColumnID_Size) as Column, EventHub.EventType.DataChanged);
            // Data changes on this renderer and column-set changes on the layer go to
            // HandleDataChanged, which moves the column listeners before redrawing.
            EventHub.Register(HandleDataChanged, this, EventHub.EventType.RendererDataChanged);
            EventHub.Register(HandleDataChanged, _layer, EventHub.EventType.ColumnsChanged);
            // These three registrations target the individual renderer present now.
            // HandleRenderersChanged moves them when the map layer's renderers change.
            EventHub.Register(HandleEvents, _mapLayer.GetIndividualRenderer(), EventHub.EventType.PenChanged);
            EventHub.Register(HandleEvents, _mapLayer.GetIndividualRenderer(), EventHub.EventType.SymbolChanged);
            EventHub.Register(HandleEvents, _mapLayer.GetIndividualRenderer(), EventHub.EventType.BrushChanged);
            EventHub.Register(HandleRenderersChanged, _mapLayer, EventHub.EventType.RenderersChanged);
            EventHub.Register(HandlePotentialLegendUpdate, _layer, EventHub.EventType.NameChanged);
            EventHub.Register(HandlePotentialLegendUpdate, _layer.GetColumnByID(_data.ColumnID_Color) as Column, EventHub.EventType.NameChanged);
            EventHub.Register(HandlePotentialLegendUpdate, _layer.GetColumnByID(_data.ColumnID_Shape) as Column, EventHub.EventType.NameChanged);
            EventHub.Register(HandlePotentialLegendUpdate, _layer.GetColumnByID(_data.ColumnID_Size) as Column, EventHub.EventType.NameChanged);
        }

        /// <summary>
        /// Removes every registration of this listener in one call, including any that the handlers
        /// moved later.
        /// </summary>
        private void DeregisterEvents()
        {
            EventHub.DeregisterAllForListener(this);
        }

        /// <summary>
        /// The individual renderer can be replaced. Before the change, the pen, symbol and brush
        /// listeners are removed from the current one; after it, they are added to whatever
        /// GetIndividualRenderer returns then. The event is then handled like any other, which may
        /// redraw.
        /// </summary>
        private void HandleRenderersChanged(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
        {
            if (!postEvent)
            {
                EventHub.Deregister(HandleEvents, _mapLayer.GetIndividualRenderer(), EventHub.EventType.PenChanged);
                EventHub.Deregister(HandleEvents, _mapLayer.GetIndividualRenderer(), EventHub.EventType.SymbolChanged);
                EventHub.Deregister(HandleEvents, _mapLayer.GetIndividualRenderer(), EventHub.EventType.BrushChanged);
            }
            else
            {
                EventHub.Register(HandleEvents, _mapLayer.GetIndividualRenderer(), EventHub.EventType.PenChanged);
                EventHub.Register(HandleEvents, _mapLayer.GetIndividualRenderer(), EventHub.EventType.SymbolChanged);
                EventHub.Register(HandleEvents, _mapLayer.GetIndividualRenderer(), EventHub.EventType.BrushChanged);
            }
            HandleEvents(ta, sender, type, postEvent, args);
        }

        /// <summary>
        /// Column-set changes are ignored unless args contains one of the three column IDs. For
        /// relevant events, the pre-event removes the column listeners using the old IDs and the
        /// post-event adds them using the IDs in effect afterwards. SetParameter fires
        /// RendererDataChanged before and after replacing _data, so this pair follows a column
        /// switch.
        /// </summary>
        private void HandleDataChanged(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
        {
            if (type == EventHub.EventType.ColumnsChanged)
            {
                // Null args counts as touching none of this renderer's columns.
                if (args == null ||
                    (Array.IndexOf(args, _data.ColumnID_Color) < 0 &&
                     Array.IndexOf(args, _data.ColumnID_Shape) < 0 &&
                     Array.IndexOf(args, _data.ColumnID_Size) < 0))
                {
                    return;
                }
            }
            // The pre-event runs while _data still holds the old column IDs, so deregistering here
            // uses the IDs the listeners were registered with.
            if (!postEvent)
            {
                EventHub.Deregister(HandleEvents, _layer.GetColumnByID(_data.ColumnID_Color) as Column, EventHub.EventType.DataChanged);
                EventHub.Deregister(HandleEvents, _layer.GetColumnByID(_data.ColumnID_Shape) as Column, EventHub.EventType.DataChanged);
                EventHub.Deregister(HandleEvents, _layer.GetColumnByID(_data.ColumnID_Size) as Column, EventHub.EventType.DataChanged);

                EventHub.Deregister(HandlePotentialLegendUpdate, _layer.GetColumnByID(_data.ColumnID_Color) as Column, EventHub.EventType.NameChanged);
                EventHub.Deregister(HandlePotentialLegendUpdate, _layer.GetColumnByID(_data.ColumnID_Shape) as Column, EventHub.EventType.NameChanged);
                EventHub.Deregister(HandlePotentialLegendUpdate, _layer.GetColumnByID(_data.ColumnID_Size) as Column, EventHub.EventType.NameChanged);
            }
            else
            {
                EventHub.Register(HandleEvents, _layer.GetColumnByID(_data.ColumnID_Color) as Column, EventHub.EventType.DataChanged);
                EventHub.Register(HandleEvents, _layer.GetColumnByID(_data.ColumnID_Shape) as Column, EventHub.EventType.DataChanged);
                EventHub.Register(HandleEvents, _layer.GetColumnByID(_data.ColumnID_Size) as Column, EventHub.EventType.DataChanged);

                EventHub.Register(HandlePotentialLegendUpdate, _layer.GetColumnByID(_data.ColumnID_Color) as Column, EventHub.EventType.NameChanged);
                EventHub.Register(HandlePotentialLegendUpdate, _layer.GetColumnByID(_data.ColumnID_Shape) as Column, EventHub.EventType.NameChanged);
                EventHub.Register(HandlePotentialLegendUpdate, _layer.GetColumnByID(_data.ColumnID_Size) as Column, EventHub.EventType.NameChanged);
            }
            // Args are not passed on. The redraw then depends only on the event type and phase.
            HandleEvents(ta, sender, type, postEvent, null);
        }

        private void HandleEvents(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
        {
            // Only the active renderer of an existing, undeleted map layer that is visible at the
            // map's current scale reacts. Every other case returns without redrawing.
            if (_mapLayer == null || _mapLayer.Deleted || !_mapLayer.CurrentlyVisible(_mapLayer.Map.Scale) || _mapLayer.ActiveRenderer != this)
            {
                return;
            }
            // SymbolRedrawn events are ignored.
            if (type == EventHub.EventType.SymbolRedrawn)
            {
                return;
            }
            // Events from the individual renderer matter only when UsesIndividualPens or
            // UsesIndividualBrushes is set or the stagger type is UseIndividual. The individual
            // renderer redraws first, and this one also redraws when its sizes come from it.
            if (sender is IndividualRenderer)
            {
                if (!UsesIndividualPens && !UsesIndividualBrushes && _data.SizeStagger.Type != SizeStaggerType.UseIndividual) { return; }
                ((IndividualRenderer)_mapLayer.GetIndividualRenderer()).RedrawOnEvent(ta, postEvent, args);
                if (_data.SizeStagger.Type == SizeStaggerType.UseIndividual)
                {
                    RedrawOnEvent(ta, postEvent, args);
                }
            }
            else
            {
                RedrawOnEvent(ta, postEvent, args);
            }
        }

        /// <summary>
        /// Destroy and Dispose do the same work.
        /// </summary>
        public override void Destroy()
        {
            Dispose();
        }

        /// <summary>
        /// Deregisters first, so no handler runs against the null data set on the next line.
        /// </summary>
        public override void Dispose()
        {
            DeregisterEvents();
            _data = null;
            base.Dispose();
        }

        /// <summary>
        /// Found in InitSymbol when sizes come from the map layer's individual renderer.
        /// GetSymbolIndex then uses its symbol index and symbol count as the size dimension.
        /// </summary>
        IndividualRenderer _symbolRenderer = null;

        /// <summary>
        /// Columns cached for drawing, set by BeginDraw and UpdateReferences. A column is null when
        /// its ID matches no column, and GetSymbolIndex then treats that dimension as unused.
        /// </summary>
        Column _columnShape = null;
        Column _columnColor = null;
        Column _columnSize = null;

        /// <summary>
        /// Looks up the three columns once per draw, so GetSymbolIndex does not repeat the lookup
        /// for every object.
        /// </summary>
        protected override void BeginDraw()
        {
            _columnShape = (Column)_layer.GetColumnByID(_data.ColumnID_Shape);
            _columnColor = (Column)_layer.GetColumnByID(_data.ColumnID_Color);
            _columnSize = (Column)_layer.GetColumnByID(_data.ColumnID_Size);
        }

        /// <summary>
        /// Skips symbols that are already initialized. With UseIndividual stagger and a cached
        /// individual renderer, the check uses index / SymbolCount, the shape-and-color part of the
        /// combined index, because the size part comes from the individual renderer. Example:
        /// SymbolCount 4 and index 9 check entry 2.
        /// </summary>
        protected override void InitSymbol(DrawManager dm, ref bool[] initialized, int index)
        {
            if(initialized != null) {
                if (_symbolRenderer == null || _data.SizeStagger.Type != SizeStaggerType.UseIndividual) {
                    if (initialized[index]) {
                        return;
                    }
                }
                if (_data.SizeStagger.Type == SizeStaggerType.UseIndividual &&
                    _symbolRenderer != null && initialized[index / _symbolRenderer.SymbolCount])
                {
                    return;
                }
            }
            // On Dot3D layers with UseIndividual stagger, the first IndividualRenderer among the
            // map layer's renderers is cached, and the overload that takes it initializes the
            // reduced index. If none is found, the base path runs.
            if (_layer.Type == LayerType.Dot3DLayer)
            {
                if (_data.SizeStagger.Type == SizeStaggerType.UseIndividual)
                {
                    foreach (ILayerRenderer lr in _mapLayer.Renderers)
                    {
                        IBackendRenderer irend = (IBackendRenderer)lr;
                        if (irend is IndividualRenderer)
                        {
                            _symbolRenderer = (IndividualRenderer)irend;
                            InitSymbol(dm, ref initialized, index / _symbolRenderer.SymbolCount, _symbolRenderer);
                            return;
                        }
                    }
                }
            }
            base.InitSymbol(dm, ref initialized, index);
        }

        /// <summary>
        /// Finds one object's symbol as a mixed-radix number: the shape index is the most
        /// significant digit, then color, then size. Each dimension matches the cell exactly in
        /// value mode or by range in category mode. A null cell or a miss in any used dimension
        /// returns -1, meaning no symbol. A dimension with no column gives index 0 and count 1.
        /// </summary>
        protected override int GetSymbolIndex(int objectIndex)
        {
            int shapeIndex; // Shape
            int colorIndex; // Color
            int sizeIndex; // Size
            if (_columnShape == null)
            {
                shapeIndex = 0;
            }
            else if (_data.UsesValues_Shape)
            {
                // Null cells get no symbol. The check runs only for nullable columns.
                if (_columnShape.IsNullable_Impl && _columnShape.IsNull_Impl(objectIndex))
                {
                    return -1;
                }
                object shapeValue = _columnShape[objectIndex];
                try
                {
                    // When the first value is a string, SetParameter sorted the values with the
                    // natural comparer, so the search uses that same comparer.
                    if (_data.Values_Shape.Length > 0 && _data.Values_Shape[0] is string)
                    {
                        shapeIndex = Array.BinarySearch(_data.Values_Shape, shapeValue, _stringComparer);
                    }
                    else
                    {
                        shapeIndex = Array.BinarySearch(_data.Values_Shape, shapeValue);
                    }
                }
                catch (InvalidOperationException)
                {
                    // A failed comparison, such as a cell whose type cannot be compared with the
                    // stored values, surfaces as InvalidOperationException. The linear search
                    // below then takes over.
                    shapeIndex = -1;
                }
                // BinarySearch returns a negative number when the value is not found. It can also
                // miss in arrays not sorted with this comparer, such as data loaded from XML or
                // binary without going through SetParameter. IndexOf therefore tries again with a
                // linear scan using Equals.
                if (shapeIndex < 0)
                {
                    shapeIndex = Array.IndexOf(_data.Values_Shape, shapeValue);
                }
                if (shapeIndex < 0)
                {
                    return -1;
                }
            }
            else
            {
                if (_columnShape.IsNullable_Impl && _columnShape.IsNull_Impl(objectIndex))
                {
                    return -1;
                }
                // Category mode reads the cell as a decimal and finds the range that holds it
                // under that range's inclusion mode. A result of -1 means no range matched.
                decimal value = _columnShape.GetValueAsDecimal(objectIndex);
                shapeIndex = Column.GetCategoryIndex(value, _data.Categories_Shape);
                if (shapeIndex < 0)
                {
                    return -1;
                }
            }

            int colorCount;
            if (_columnColor == null)
            {
                colorIndex = 0;
                // The shape index is scaled by colorCount. An unused dimension
                // counts as 1.
                colorCount = 1;
            }
            else if (_data.UsesValues_Color)
            {
                if (_columnColor.IsNullable_Impl && _columnColor.IsNull_Impl(objectIndex))
                {
                    return -1;
                }
                object colorValue = _columnColor[objectIndex];
                try
                {
                    if (_data.Values_Color.Length > 0 && _data.Values_Color[0] is string)
                    {
                        colorIndex = Array.BinarySearch(_data.Values_Color, colorValue, _stringComparer);
                    }
                    else
                    {
                        colorIndex = Array.BinarySearch(_data.Values_Color, colorValue);
                    }
                }
                catch (InvalidOperationException)
                {
                    colorIndex = -1;
                }
                if (colorIndex < 0)
                {
                    colorIndex = Array.IndexOf(_data.Values_Color, colorValue);
                }
                if (colorIndex < 0)
                {
                    return -1;
                }
                // This count becomes the radix the shape index is scaled by. It must equal the
                // length of the color value array, which matches Colors after SetParameter.
                colorCount = _data.Values_Color.Length;
            }
            else
            {
                if (_columnColor.IsNullable_Impl && _columnColor.IsNull_Impl(objectIndex))
                {
                    return -1;
                }
                decimal value = _columnColor.GetValueAsDecimal(objectIndex);
                colorIndex = Column.GetCategoryIndex(value, _data.Categories_Color);
                if (colorIndex < 0)
                {
                    return -1;
                }
                colorCount = _data.Categories_Color.Length;
            }

            int sizeCount;
            // With UseIndividual stagger and a cached individual renderer, the size digit is that
            // renderer's symbol index for the object, and its SymbolCount is the radix. If that
            // renderer has no symbol for the object, this one has none either.
            if (_data.SizeStagger.Type == SizeStaggerType.UseIndividual && _symbolRenderer != null)
            {
                sizeIndex = _symbolRenderer.GetSymbolIndex(objectIndex);
                if (sizeIndex < 0)
                {
                    return -1;
                }
                sizeCount = _symbolRenderer.SymbolCount;
            }
            else if (_columnSize == null)
            {
                sizeIndex = 0;
                sizeCount = 1;
            }
            else if (_data.UsesValues_Size)
            {
                if (_columnSize.IsNullable_Impl && _columnSize.IsNull_Impl(objectIndex))
                {
                    return -1;
                }
                object sizeValue = _columnSize[objectIndex];
                try
                {
                    if (_data.Values_Size.Length > 0 && _data.Values_Size[0] is string)
                    {
                        sizeIndex = Array.BinarySearch(_data.Values_Size, sizeValue, _stringComparer);
                    }
                    else
                    {
                        sizeIndex = Array.BinarySearch(_data.Values_Size, sizeValue);
                    }
                }
                catch (InvalidOperationException)
                {
                    sizeIndex = -1;
                }
                if (sizeIndex < 0)
                {
                    sizeIndex = Array.IndexOf(_data.Values_Size, sizeValue);
                }
                if (sizeIndex < 0)
                {
                    return -1;
                }
                // In value mode, the radix is the number of values. In category mode below, it is
                // the number of ranges.
                sizeCount = _data.Values_Size.Length;
            }
            else
            {
                if (_columnSize.IsNullable_Impl && _columnSize.IsNull_Impl(objectIndex))
                {
                    return -1;
                }
                decimal value = _columnSize.GetValueAsDecimal(objectIndex);
                sizeIndex = Column.GetCategoryIndex(value, _data.Categories_Size);
                if (sizeIndex < 0)
                {
                    return -1;
                }
                sizeCount = _data.Categories_Size.Length;
            }

            // Example: shape 2, color 1 of 3 and size 3 of 4 give (2 × 3 + 1) × 4 + 3 = 31.
            // UpdateParentAttributes puts that combination at the same position in the flat list.
            int symbolIndex = shapeIndex;
            symbolIndex *= colorCount;
            symbolIndex += colorIndex;
            symbolIndex *= sizeCount;
            symbolIndex += sizeIndex;
            return symbolIndex;
        }

        /// <summary>
        /// Read-only queries under a read lock inside a transaction. DATA returns a deep clone, so
        /// callers cannot change the live data. RECTANGLE takes an object index and an optional map
        /// item. KEYAT takes a point and an optional context, falling back to the map layer.
        /// LEGEND_DEFAULT_TEXTS fills the passed data object with default legend texts and returns
        /// it. Unknown keys return null.
        /// </summary>
        public override object GetParameter(string paramKey, params object[] keys)
        {
            if (_disposed)
            { throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName); }
            // Every path ends with CommitTransaction in the finally block. A failure first calls
            // RollbackTransaction, then rethrows.
            Transaction ta = _owner.StartAndGetTransaction();
            try
            {
                _owner.ReadLock(ta);
                switch (paramKey)
                {
                    case "DATA":
                        return _data.DeepClone();
                    case "RECTANGLE":
                        {
                            _layer.ReadLock(ta);
                            int index = (int)keys[0];
                            IMapItem localItem = (IMapItem)keys[1];
                            if (localItem == null)
                            {
                                localItem = _mapLayer as IMapItem;
                            }
                            // The incoming index goes through GetUnsortedObjectIndex before the
                            // rectangle is looked up. A null map item is replaced by the map
                            // layer.
                            return GetSymbolRectangle_UnsortedIndex(_layer.GetUnsortedObjectIndex(index), localItem);
                        }
                    case "KEYAT":
                        {
                            _layer.ReadLock(ta);
                            IMapMixin context = (IMapMixin)keys[1];
                            if (context != null)
                            {
                                return GetKeyAt((System.Drawing.Point)keys[0], context);
                            }
                            else
                            {
                                return GetKeyAt((System.Drawing.Point)keys[0], _mapLayer);
                            }
                        }
                    case "LEGEND_DEFAULT_TEXTS":
                        {
                            _layer.ReadLock(ta);
                            // The passed object is changed in place: the title comes from the
                            // layer name, the subtitle is empty, and each header is its column's
                            // name, or empty when the column is missing. UpdateLegendAutoText
                            // applies the same rules to _data.
                            Symbol3DPortfolioRendererData data = (Symbol3DPortfolioRendererData)keys[0];
                            data.LegendTitle = _layer.Name;
                            data.LegendSubtitle = "";
                            IColumn shapeColumn = _layer.GetColumnByID(data.ColumnID_Shape);
                            if (shapeColumn == null)
                            {
                                data.LegendHeader_Shape = "";
                            }
                            else
                            {
                                data.LegendHeader_Shape = shapeColumn.Name;
                            }
                            IColumn colorColumn = _layer.GetColumnByID(data.ColumnID_Color);
                            if (colorColumn == null)
                            {
                                data.LegendHeader_Color = "";
                            }
                            else
                            {
                                data.LegendHeader_Color = colorColumn.Name;
                            }
                            IColumn sizeColumn = _layer.GetColumnByID(data.ColumnID_Size);
                            if (sizeColumn == null)
                            {
                                data.LegendHeader_Size = "";
                            }
                            else
                            {
                                data.LegendHeader_Size = sizeColumn.Name;
                            }
                            return data;
                        }
                }
            }
            catch
            {
                _owner.RollbackTransaction();
                throw;
            }
            finally
            {
                _owner.CommitTransaction();
            }
            return null;
        }

        /// <summary>
        /// Replaces the configuration inside an undoable transaction under a write lock.
        /// RendererDataChanged fires before and after for every key, so listeners such as
        /// HandleDataChanged see both the old and the new column IDs.
        /// </summary>
        public override void SetParameter(string paramKey, params object[] parameters)
        {
            if (_disposed)
            { throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName); }
            Transaction ta = _owner.StartAndGetTransaction("TA_FormatObject");
            try
            {
                _owner.WriteLock(ta);
                EventHub.FireEvent(ta, this, EventHub.EventType.RendererDataChanged, false);
                switch (paramKey) {
                    case "DATA":
                        // The memento is saved before _data changes, so undo restores the previous
                        // setup. The input is deep-cloned, so the caller keeps no handle on the
                        // live data.
                        ta.SaveObjectMemento(this);
                        _data = ((Symbol3DPortfolioRendererData)parameters[0]).DeepClone();
                        
                        // Sets Shapes to one entry per value or category, or one entry when there
                        // are none, cutting extras or padding with default symbols. Example: three
                        // values and one shape give the original shape plus two defaults.
                        int shapeCount;
                        if (_data.UsesValues_Shape)
                        {
                            shapeCount = Math.Max(_data.Values_Shape.Length, 1);
                        }
                        else
                        {
                            shapeCount = Math.Max(_data.Categories_Shape.Length, 1);
                        }
                        if (_data.Shapes.Length != shapeCount)
                        {
                            SymbolDescription[] sorted = new SymbolDescription[shapeCount];
                            for (int i = 0; i < sorted.Length; i++)
                            {
                                if (i < _data.Shapes.Length)
                                {
                                    sorted[i] = _data.Shapes[i];
                                }
                                else
                                {
                                    sorted[i] = SymbolDescription.CreateDefault();
                                }
                            }
                            _data.Shapes = sorted;
                        }
                        // UsesOriginalColor is cleared on every shape, because colors come from
                        // the color dimension.
                        for (int i = 0; i < _data.Shapes.Length; i++)
                        {
                            _data.Shapes[i].UsesOriginalColor = false;
                        }
                        // Sorting keys and items together keeps each shape tied to its value and
                        // gives the order GetSymbolIndex's binary search expects. Category arrays
                        // keep their given order.
                        if (_data.UsesValues_Shape)
                        {
                            if (_data.Values_Shape.Length > 0 && _data.Values_Shape[0] is string)
                            {
                                Array.Sort(_data.Values_Shape, _data.Shapes, _stringComparer);
                            }
                            else
                            {
                                Array.Sort(_data.Values_Shape, _data.Shapes);
                            }
                        }

                        int colorCount;
                        if (_data.UsesValues_Color)
                        {
                            colorCount = Math.Max(_data.Values_Color.Length, 1);
                        }
                        else
                        {
                            colorCount = Math.Max(_data.Categories_Color.Length, 1);
                        }
                        // Colors get the same length rule as Shapes, with missing entries padded
                        // with red.
                        if (_data.Colors.Length != colorCount)
                        {
                            Color[] sorted = new Color[colorCount];
                            for (int i = 0; i < sorted.Length; i++)
                            {
                                if (i < _data.Colors.Length)
                                {
                                    sorted[i] = _data.Colors[i];
                                }
                                else
                                {
                                    sorted[i] = Color.Red;
                                }
                            }
                            _data.Colors = sorted;
                        }
                        // Sorted after padding, so each value moves together with its color.
                        if (_data.UsesValues_Color)
                        {
                            if (_data.Values_Color.Length > 0 && _data.Values_Color[0] is string)
                            {
                                Array.Sort(_data.Values_Color, _data.Colors, _stringComparer);
                            }
                            else
                            {
                                Array.Sort(_data.Values_Color, _data.Colors);
                            }
                        }

                        int sizeCount;
                        if (_data.UsesValues_Size)
                        {
                            sizeCount = Math.Max(_data.Values_Size.Length, 1);
                        }
                        else
                        {
                            sizeCount = Math.Max(_data.Categories_Size.Length, 1);
                        }
                        // When Sizes must be resized and hold geographic units, they are first
                        // converted to layout units and marked Layout, so the padding value 200 is
                        // in the same units as the rest. The fixation block below then converts
                        // them all to the map layer's units. Example: two categories and one size
                        // give [s, 200].
                        if (_data.Sizes.Length != sizeCount)
                        {
                            if (_data.Fixation == SizeFixationType.Geo)
                            {
                                for (int i = 0; i < _data.Sizes.Length; i++)
                                {
                                    _data.Sizes[i] = (float)_mapLayer.Map.GeoToLayout(_data.Sizes[i]);
                                }
                                _data.Fixation = SizeFixationType.Layout;
                            }
                            float[] sorted = new float[sizeCount];
                            for (int i = 0; i < sorted.Length; i++)
                            {
                                if (i < _data.Sizes.Length)
                                {
                                    sorted[i] = _data.Sizes[i];
                                }
                                else
                                {
                                    sorted[i] = 200;
                                }
                            }
                            _data.Sizes = sorted;
                        }
                        if (_data.UsesValues_Size)
                        {
                            if (_data.Values_Size.Length > 0 && _data.Values_Size[0] is string)
                            {
                                Array.Sort(_data.Values_Size, _data.Sizes, _stringComparer);
                            }
                            else
                            {
                                Array.Sort(_data.Values_Size, _data.Sizes);
                            }
                        }
                        // Puts Sizes into the units the map layer uses for symbols: layout units
                        // when SymbolsAreLayoutFixed is true, geographic units otherwise. Values
                        // are converted only when the stored fixation differs, so sizes already in
                        // the right units are not converted twice.
                        if (_mapLayer.SymbolsAreLayoutFixed)
                        {
                            if (_data.Fixation == SizeFixationType.Geo)
                            {
                                for (int i = 0; i < _data.Sizes.Length; i++)
                                {
                                    _data.Sizes[i] = (float)_mapLayer.Map.GeoToLayout(_data.Sizes[i]);
                                }
                            }
                            _data.Fixation = SizeFixationType.Layout;
                        }
                        else
                        {
                            if (_data.Fixation == SizeFixationType.Layout)
                            {
                                for (int i = 0; i < _data.Sizes.Length; i++)
                                {
                                    _data.Sizes[i] = (float)_mapLayer.Map.LayoutToGeo(_data.Sizes[i]);
                                }
                            }
                            _data.Fixation = SizeFixationType.Geo;
                        }

                        // Auto legend text is rebuilt from the new column IDs before the flat
                        // symbol list is rebuilt and the base drawing flags are synced from the
                        // data.
                        if (_data.AdjustLegendAutomatically)
                        {
                            UpdateLegendAutoText();
                        }
                        UpdateParentAttributes();
                        _drawObjects = _data.DrawObjects;
                        _drawTransparent = _data.DrawTransparent;
                        break;
                }
                // The post-event lets HandleDataChanged register the column listeners under the
                // new IDs and trigger a redraw.
                EventHub.FireEvent(ta, this, EventHub.EventType.RendererDataChanged, true);
            }
            catch
            {
                _owner.RollbackTransaction();
                throw;
            }
            finally
            {
                _owner.CommitTransaction();
            }
        }

        /// <summary>
        /// Fixed renderer type code reported for this class.
        /// </summary>
        public override ushort Type
        {
            get
            {
                return 18;
            }
        }

        /// <summary>
        /// Gives the byte size of what SaveData writes: the base size, the fixed header struct, the
        /// five UTF-8 strings, one symbol description per shape, 4 bytes per color and per size,
        /// plus each value's encoded size or one stored range per category. With no entries, each
        /// array holds one fallback, which matches the single fallback SaveData writes. Example:
        /// two int shape values add 8 bytes of values and two symbol descriptions.
        /// </summary>
        public override unsafe int GetDataSize(object exportHints)
        {
            int result = base.GetDataSize(exportHints);
            result += sizeof(RGX_Symbol3DPortfolioRenderer);
            result += Encoding.UTF8.GetByteCount(_data.LegendTitle);
            result += Encoding.UTF8.GetByteCount(_data.LegendSubtitle);
            result += Encoding.UTF8.GetByteCount(_data.LegendHeader_Shape);
            result += Encoding.UTF8.GetByteCount(_data.LegendHeader_Color);
            result += Encoding.UTF8.GetByteCount(_data.LegendHeader_Size);
            result += _data.Shapes.Length * sizeof(RGX_SymbolDescription);
            result += _data.Colors.Length * 4;
            result += _data.Sizes.Length * 4;
            if (_data.UsesValues_Shape)
            {
                for (int i = 0; i < _data.Values_Shape.Length; i++)
                {
                    result += GetValueSize(_data.Values_Shape[i]);
                }
            }
            else
            {
                // Category entries have a fixed stored size, so their count times the struct size
                // is enough here.
                result += _data.Categories_Shape.Length * sizeof(RGX_CategoryRange);
            }
            if (_data.UsesValues_Color)
            {
                for (int i = 0; i < _data.Values_Color.Length; i++)
                {
                    result += GetValueSize(_data.Values_Color[i]);
                }
            }
            else
            {
                result += _data.Categories_Color.Length * sizeof(RGX_CategoryRange);
            }
            if (_data.UsesValues_Size)
            {
                for (int i = 0; i < _data.Values_Size.Length; i++)
                {
                    result += GetValueSize(_data.Values_Size[i]);
                }
            }
            else
            {
                result += _data.Categories_Size.Length * sizeof(RGX_CategoryRange);
            }
            return result;
        }

        /// <summary>
        /// Writes the header, then the five legend strings in reading order, then for each
        /// dimension either one fallback entry (count 0) or entries of value or range followed by
        /// the shape, color or size. The loops run over the Shapes, Colors and Sizes lengths, which
        /// equal the counts in data built by the loaders or SetParameter.
        /// </summary>
        public override void SaveData(BinaryWriter bw, bool saveBlocks, object exportHints)
        {
            RGX_Symbol3DPortfolioRenderer rgx = new RGX_Symbol3DPortfolioRenderer();
            rgx.AdjustLegendAutomatically = (byte)(_data.AdjustLegendAutomatically ? 1 : 0);
            rgx.BoundInclusionMode_Color = (byte)_data.BoundInclusionMode_Color;
            rgx.BoundInclusionMode_Shape = (byte)_data.BoundInclusionMode_Shape;
            rgx.BoundInclusionMode_Size = (byte)_data.BoundInclusionMode_Size;
            if (_data.UsesValues_Color)
            {
                rgx.UseValues_Color = 1;
                rgx.CategoryCount_Color = _data.Values_Color.Length;
            }
            else
            {
                rgx.UseValues_Color = 0;
                rgx.CategoryCount_Color = _data.Categories_Color.Length;
            }
            if (_data.UsesValues_Shape)
            {
                rgx.UseValues_Shape = 1;
                rgx.CategoryCount_Shape = _data.Values_Shape.Length;
            }
            else
            {
                rgx.UseValues_Shape = 0;
                rgx.CategoryCount_Shape = _data.Categories_Shape.Length;
            }
            if (_data.UsesValues_Size)
            {
                rgx.UseValues_Size = 1;
                rgx.CategoryCount_Size = _data.Values_Size.Length;
            }
            else
            {
                rgx.UseValues_Size = 0;
                rgx.CategoryCount_Size = _data.Categories_Size.Length;
            }
            rgx.ColumnID_Color = _data.ColumnID_Color;
            rgx.ColumnID_Shape = _data.ColumnID_Shape;
            rgx.ColumnID_Size = _data.ColumnID_Size;
            // In value mode, the column type comes from the first value. ReadValue decodes every
            // entry of that dimension with it, so all values of a dimension share one type.
            // Category mode and empty value arrays write String.
            if (!_data.UsesValues_Color || _data.Values_Color.Length == 0)
            {
                rgx.ColumnType_Color = (byte)ColumnType.String;
            }
            else
            {
                rgx.ColumnType_Color = (byte)GetValueType(_data.Values_Color[0]);
            }
            if (!_data.UsesValues_Shape || _data.Values_Shape.Length == 0)
            {
                rgx.ColumnType_Shape = (byte)ColumnType.String;
            }
            else
            {
                rgx.ColumnType_Shape = (byte)GetValueType(_data.Values_Shape[0]);
            }
            if (!_data.UsesValues_Size || _data.Values_Size.Length == 0)
            {
                rgx.ColumnType_Size = (byte)ColumnType.String;
            }
            else
            {
                rgx.ColumnType_Size = (byte)GetValueType(_data.Values_Size[0]);
            }
            // All four legend fonts are written as default font descriptions.
            rgx.LegendItemFont = new RGX_FontDescription(FontDescription.CreateDefault());
            rgx.LegendSubtitleFont = new RGX_FontDescription(FontDescription.CreateDefault());
            rgx.LegendTitleFont = new RGX_FontDescription(FontDescription.CreateDefault());
            rgx.LegendHeaderFont = new RGX_FontDescription(FontDescription.CreateDefault());
            rgx.ShowLegendObjectCounts = (byte)(_data.ShowLegendObjectCounts ? 1 : 0);
            // Fixation is stored so the loader knows which units the sizes are in.
            rgx.SizeFixation = (byte)_data.Fixation;
            byte[] data1 = Encoding.UTF8.GetBytes(_data.LegendHeader_Color);
            byte[] data2 = Encoding.UTF8.GetBytes(_data.LegendHeader_Shape);
            byte[] data3 = Encoding.UTF8.GetBytes(_data.LegendHeader_Size);
            rgx.HeaderLength_Color = data1.Length;
            rgx.HeaderLength_Shape = data2.Length;
            rgx.HeaderLength_Size = data3.Length;
            byte[] data4 = Encoding.UTF8.GetBytes(_data.LegendSubtitle);
            rgx.SubtitleLength = data4.Length;
            byte[] data5 = Encoding.UTF8.GetBytes(_data.LegendTitle);
            rgx.TitleLength = data5.Length;

            // The header goes first, then the strings in the order title, subtitle, shape header,
            // color header, size header. The loader reads them in that order, using the lengths
            // set above.
            rgx.WriteTo(bw);
            bw.Write(data5);
            bw.Write(data4);
            bw.Write(data2);
            bw.Write(data1);
            bw.Write(data3);
            
            // A count of 0 writes only the fallback symbol, which is exactly what the loader reads
            // in that case.
            if (rgx.CategoryCount_Shape == 0)
            {
                new RGX_SymbolDescription(_data.Shapes[0], _owner.Project).WriteTo(bw);
            }
            else if (_data.UsesValues_Shape)
            {
                for (int i = 0; i < _data.Shapes.Length; i++)
                {
                    WriteValue(_data.Values_Shape[i], bw);
                    new RGX_SymbolDescription(_data.Shapes[i], _owner.Project).WriteTo(bw);
                }
            }
            else
            {
                for (int i = 0; i < _data.Shapes.Length; i++)
                {
                    RGX_CategoryRange cat = new RGX_CategoryRange();
                    cat.LowerBound = _data.Categories_Shape[i].LowerBound;
                    cat.UpperBound = _data.Categories_Shape[i].UpperBound;
                    cat.WriteTo(bw);
                    new RGX_SymbolDescription(_data.Shapes[i], _owner.Project).WriteTo(bw);
                }
            }

            if (rgx.CategoryCount_Color == 0)
            {
                // Colors are written as ToArgb integers, which the loader turns back with
                // Color.FromArgb.
                bw.Write(_data.Colors[0].ToArgb());
            }
            else if (_data.UsesValues_Color)
            {
                for (int i = 0; i < _data.Colors.Length; i++)
                {
                    WriteValue(_data.Values_Color[i], bw);
                    bw.Write(_data.Colors[i].ToArgb());
                }
            }
            else
            {
                for (int i = 0; i < _data.Colors.Length; i++)
                {
                    RGX_CategoryRange cat = new RGX_CategoryRange();
                    cat.LowerBound = _data.Categories_Color[i].LowerBound;
                    cat.UpperBound = _data.Categories_Color[i].UpperBound;
                    cat.WriteTo(bw);
                    bw.Write(_data.Colors[i].ToArgb());
                }
            }

            if (rgx.CategoryCount_Size == 0)
            {
                // Sizes are written as floats in the units named by the stored Fixation.
                bw.Write(_data.Sizes[0]);
            }
            else if (_data.UsesValues_Size)
            {
                for (int i = 0; i < _data.Sizes.Length; i++)
                {
                    WriteValue(_data.Values_Size[i], bw);
                    bw.Write(_data.Sizes[i]);
                }
            }
            else
            {
                for (int i = 0; i < _data.Sizes.Length; i++)
                {
                    RGX_CategoryRange cat = new RGX_CategoryRange();
                    cat.LowerBound = _data.Categories_Size[i].LowerBound;
                    cat.UpperBound = _data.Categories_Size[i].UpperBound;
                    cat.WriteTo(bw);
                    bw.Write(_data.Sizes[i]);
                }
            }
        }

        /// <summary>
        /// The memento holds a deep clone, so later edits to _data leave the saved state unchanged.
        /// </summary>
        public override IMemento CreateMemento()
        {
            return new Memento { Data = _data.DeepClone() };
        }

        /// <summary>
        /// Takes the memento's data object as it is, then re-syncs the base drawing flags and the
        /// flat symbol list. No events fire here.
        /// </summary>
        public override void RestoreState(IMemento memento)
        {
            _data = ((Memento)memento).Data;
            _drawObjects = _data.DrawObjects;
            _drawTransparent = _data.DrawTransparent;
            UpdateParentAttributes();
        }

        public override bool LegendUpdate()
        {
            if (_data.AdjustLegendAutomatically)
            {
                EventHub.FireEvent(Backend.CurrentTransaction, this, EventHub.EventType.LegendSettingsChanged, false);
                UpdateLegendAutoText();
                EventHub.FireEvent(Backend.CurrentTransaction, this, EventHub.EventType.LegendSettingsChanged, true);
            }
            return true;
        }

        /// <summary>
        /// Uses the same transaction and lock pattern as GetParameter. Setting the current value
        /// returns early, before any event or memento, and the finally block still commits.
        /// </summary>
        public override bool AdjustLegendAutomatically
        {
            get
            {
                if (_disposed)
                { throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName); }
                Transaction ta = _owner.StartAndGetTransaction();
                try {
                    _owner.ReadLock(ta);
                    return _data.AdjustLegendAutomatically;
                } catch {
                    _owner.RollbackTransaction();
                    throw;
                } finally {
                    _owner.CommitTransaction();
                }
            }
            set
            {
                if (_disposed)
                { throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName); }
                Transaction ta = _owner.StartAndGetTransaction("TA_SetLegendAdjustAutomatically");
                try {
                    _owner.WriteLock(ta);
                    if (value == _data.AdjustLegendAutomatically)
                    {
                        return;
                    }
                    EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, false);
                    ta.SaveObjectMemento(this);
                    _data.AdjustLegendAutomatically = value;

                    // Turning auto text on rebuilds all legend texts at once. Turning it off keeps
                    // the current texts.
                    if (value)
                    {
                        UpdateLegendAutoText();
                    }

                    EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, true);
                } catch {
                    _owner.RollbackTransaction();
                    throw;
                } finally {
                    _owner.CommitTransaction();
                }
            }
        }

        /// <summary>
        /// Sets the title to the layer name, clears the subtitle and takes each header from its
        /// column's name. A column ID that matches no column gives an empty header.
        /// </summary>
        private void UpdateLegendAutoText()
        {
            _data.LegendTitle = _layer.Name;
            _data.LegendSubtitle = "";
            IColumn shapeColumn = _layer.GetColumnByID(_data.ColumnID_Shape);
            if (shapeColumn == null)
            {
                _data.LegendHeader_Shape = "";
            }
            else
            {
                _data.LegendHeader_Shape = shapeColumn.Name;
            }
            IColumn colorColumn = _layer.GetColumnByID(_data.ColumnID_Color);
            if (colorColumn == null)
            {
                _data.LegendHeader_Color = "";
            }
            else
            {
                _data.LegendHeader_Color = colorColumn.Name;
            }
            IColumn sizeColumn = _layer.GetColumnByID(_data.ColumnID_Size);
            if (sizeColumn == null)
            {
                _data.LegendHeader_Size = "";
            }
            else
            {
                _data.LegendHeader_Size = sizeColumn.Name;
            }
        }

        /// <summary>
        /// Only stores the flag. GetLegendBlock reads it to decide whether object counts are added.
        /// </summary>
        public override bool ShowLegendObjectCount {
            get
            {
                if (_disposed)
                { throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName); }
                Transaction ta = _owner.StartAndGetTransaction();
                try {
                    _owner.ReadLock(ta);
                    return _data.ShowLegendObjectCounts;
                } catch {
                    _owner.RollbackTransaction();
                    throw;
                } finally {
                    _owner.CommitTransaction();
                }
            }
            set
            {
                if (_disposed)
                { throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName); }
                Transaction ta = _owner.StartAndGetTransaction("TA_SetShowLegendObjectCount");
                try {
                    _owner.WriteLock(ta);
                    if (value == _data.ShowLegendObjectCounts)
                    {
                        return;
                    }
                    EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, false);
                    ta.SaveObjectMemento(this);
                    _data.ShowLegendObjectCounts = value;

                    EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, true);
                } catch {
                    _owner.RollbackTransaction();
                    throw;
                } finally {
                    _owner.CommitTransaction();
                }
            }
        }

        /// <summary>
        /// Same pattern as the other legend properties. The memento is saved only when the title
        /// really changes.
        /// </summary>
        public override string LegendTitle
        {
            get
            {
                if (_disposed)
                { throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName); }
                Transaction ta = _owner.StartAndGetTransaction();
                try {
                    _owner.ReadLock(ta);
                    return _data.LegendTitle;
                } catch {
                    _owner.RollbackTransaction();
                    throw;
                } finally {
                    _owner.CommitTransaction();
                }
            }
            set
            {
                if (_disposed)
                { throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName); }
                Transaction ta = _owner.StartAndGetTransaction("TA_SetLegendTitle");
                try {
                    _owner.WriteLock(ta);
                    // A null title is stored as an empty string, which GetLegendBlock leaves out
                    // of the legend.
                    if (value == null)
                    {
                        value = "";
                    }
                    if (value.Equals(_data.LegendTitle))
                    {
                        return;
                    }
                    EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, false);
                    ta.SaveObjectMemento(this);
                    _data.LegendTitle = value;

                    EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, true);
                } catch {
                    _owner.RollbackTransaction();
                    throw;
                } finally {
                    _owner.CommitTransaction();
                }
            }
        }

        /// <summary>
        /// Mirrors LegendTitle for the subtitle, including the null-to-empty rule and the early
        /// return when unchanged.
        /// </summary>
        public override string LegendSubtitle
        {
            get
            {
                if (_disposed)
                { throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName); }
                Transaction ta = _owner.StartAndGetTransaction();
                try {
                    _owner.ReadLock(ta);
                    return _data.LegendSubtitle;
                } catch {
                    _owner.RollbackTransaction();
                    throw;
                } finally {
                    _owner.CommitTransaction();
                }
            }
            set
            {
                if (_disposed)
                { throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName); }
                Transaction ta = _owner.StartAndGetTransaction("TA_SetLegendSubtitle");
                try {
                    _owner.WriteLock(ta);
                    if (value == null)
                    {
                        value = "";
                    }
                    if (value.Equals(_data.LegendSubtitle))
                    {
                        return;
                    }
                    EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, false);
                    ta.SaveObjectMemento(this);
                    _data.LegendSubtitle = value;

                    EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, true);
                } catch {
                    _owner.RollbackTransaction();
                    throw;
                } finally {
                    _owner.CommitTransaction();
                }
            }
        }

        /// <summary>
        /// This legend has one column. Assignments are ignored.
        /// </summary>
        public override int LegendColumns
        {
            get { return 1; }
            set { }
        }

        /// <summary>
        /// Returns the edit callback for one legend text: -2 for the title, -1 for the subtitle, 0
        /// for the shape header, 1 for the color header, 2 for the size header, and null for any
        /// other field. Each callback runs in an undoable transaction between LegendSettingsChanged
        /// events.
        /// </summary>
        public MapLegendTextEditInfo.UpdateTextDelegate CreateLegendHeaderTextCallback(int field)
        {
            switch (field)
            {
                case -2:
                    return delegate(string newText)
                    {
                        if (_disposed)
                        { throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName); }
                        Transaction ta = _owner.StartAndGetTransaction("TA_SetLegendItem");
                        try {
                            _owner.WriteLock(ta);
                            EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, false);
                            ta.SaveObjectMemento(this);
                            // A typed text turns auto text off, so a later LegendUpdate or
                            // SetParameter does not overwrite it.
                            _data.AdjustLegendAutomatically = false;
                            _data.LegendTitle = newText;
                            EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, true);
                        } catch {
                            _owner.RollbackTransaction();
                            throw;
                        } finally {
                            _owner.CommitTransaction();
                        }
                    };
                case -1:
                    return delegate(string newText)
                    {
                        if (_disposed)
                        { throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName); }
                        Transaction ta = _owner.StartAndGetTransaction("TA_SetLegendItem");
                        try {
                            _owner.WriteLock(ta);
                            EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, false);
                            ta.SaveObjectMemento(this);
                            _data.AdjustLegendAutomatically = false;
                            _data.LegendSubtitle = newText;
                            EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, true);
                        } catch {
                            _owner.RollbackTransaction();
                            throw;
                        } finally {
                            _owner.CommitTransaction();
                        }
                    };
                case 0:
                    return delegate(string newText)
                    {
                        if (_disposed)
                        { throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName); }
                        Transaction ta = _owner.StartAndGetTransaction("TA_SetLegendItem");
                        try {
                            _owner.WriteLock(ta);
                            EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, false);
                            ta.SaveObjectMemento(this);
                            _data.AdjustLegendAutomatically = false;
                            _data.LegendHeader_Shape = newText;
                            EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, true);
                        } catch {
                            _owner.RollbackTransaction();
                            throw;
                        } finally {
                            _owner.CommitTransaction();
                        }
                    };
                case 1:
                    return delegate(string newText)
                    {
                        if (_disposed)
                        { throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName); }
                        Transaction ta = _owner.StartAndGetTransaction("TA_SetLegendItem");
                        try {
                            _owner.WriteLock(ta);
                            EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, false);
                            ta.SaveObjectMemento(this);
                            _data.AdjustLegendAutomatically = false;
                            _data.LegendHeader_Color = newText;
                            EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, true);
                        } catch {
                            _owner.RollbackTransaction();
                            throw;
                        } finally {
                            _owner.CommitTransaction();
                        }
                    };
                case 2:
                    return delegate(string newText)
                    {
                        if (_disposed)
                        { throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName); }
                        Transaction ta = _owner.StartAndGetTransaction("TA_SetLegendItem");
                        try {
                            _owner.WriteLock(ta);
                            EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, false);
                            ta.SaveObjectMemento(this);
                            _data.AdjustLegendAutomatically = false;
                            _data.LegendHeader_Size = newText;
                            EventHub.FireEvent(ta, this, EventHub.EventType.LegendSettingsChanged, true);
                        } catch {
                            _owner.RollbackTransaction();
                            throw;
                        } finally {
                            _owner.CommitTransaction();
                        }
                    };
            }
            return null;
        }

        /// <summary>
        /// Builds the legend tree: an optional title and subtitle, then one section per shown
        /// dimension, each with an optional header and a table of a symbol preview followed by
        /// caption cells. Dimensions other than the one a section shows are held fixed in its
        /// previews: the single shape or color if there is only one, otherwise a default shape or
        /// gray, and the first size.
        /// </summary>
        public override MapLegendBlock GetLegendBlock(MapItem skinItem, float effectiveScale)
        {
            GroupLegendBlock result = new GroupLegendBlock();

            if (_data.LegendTitle != null && !_data.LegendTitle.Equals(string.Empty))
            {
                result.AddChild(new TextLegendBlock(_data.LegendTitle, LegendTextStyle.Heading1, StringAlignment.Near, CreateLegendHeaderTextCallback(-2)));
            }
            if (_data.LegendSubtitle != null && !_data.LegendSubtitle.Equals(string.Empty))
            {
                result.AddChild(new TextLegendBlock(_data.LegendSubtitle, LegendTextStyle.Heading2, StringAlignment.Near, CreateLegendHeaderTextCallback(-1)));
            }

            GroupLegendBlock propertyBlock = new GroupLegendBlock();
            result.AddChild(propertyBlock);

            // One caption list is reused for all three sections. The helper clears it each time.
            List<string[]> captions = new List<string[]>();

            // A return of 0 hides the shape section, which happens when its column ID is negative.
            int innerColumns = GetLegendBlock(_data.UsesValues_Shape, _data.Categories_Shape, _data.Values_Shape, _data.ColumnID_Shape, _data.BoundInclusionMode_Shape, captions);
            if (innerColumns > 0)
            {
                GroupLegendBlock propertySubBlock = new GroupLegendBlock();
                propertyBlock.AddChild(propertySubBlock);
                if (_data.LegendHeader_Shape != null && !_data.LegendHeader_Shape.Equals(string.Empty))
                {
                    propertySubBlock.AddChild(new TextLegendBlock(_data.LegendHeader_Shape, LegendTextStyle.Heading3, StringAlignment.Near, CreateLegendHeaderTextCallback(0)));
                }
                // The table has one row per caption and one symbol column plus the caption columns
                // the helper reported.
                TableLegendBlock table = new TableLegendBlock(captions.Count, innerColumns + 1, 1);
                propertySubBlock.AddChild(table);

                for (int i = 0; i < captions.Count; i++)
                {
                    // Rows follow the value or category order, which is also the order of Shapes,
                    // so row i previews shape i.
                    SymbolDescription desc = _data.Shapes[i];
                    if (_data.Colors.Length == 1)
                    {
                        desc.Color = _data.Colors[0];
                    }
                    else
                    {
                        desc.Color = Color.Gray;
                    }
                    desc.Size = _data.Sizes[0];
                    desc.Fixation = _data.Fixation;
                    table.SetChild(i, 0, new SymbolLegendBlock(desc, _owner.Project, _data.Sizes.Length == 1));
                    for (int j = 0; j < captions[i].Length; j++)
                    {
                        table.SetChild(i, j + 1, new TextLegendBlock(captions[i][j], LegendTextStyle.Normal, StringAlignment.Near, null));
                    }
                }
            }

            innerColumns = GetLegendBlock(_data.UsesValues_Color, _data.Categories_Color, _data.Values_Color, _data.ColumnID_Color, _data.BoundInclusionMode_Color, captions);
            if (innerColumns > 0)
            {
                GroupLegendBlock propertySubBlock = new GroupLegendBlock();
                propertyBlock.AddChild(propertySubBlock);
                if (_data.LegendHeader_Color != null && !_data.LegendHeader_Color.Equals(string.Empty))
                {
                    propertySubBlock.AddChild(new TextLegendBlock(_data.LegendHeader_Color, LegendTextStyle.Heading3, StringAlignment.Near, CreateLegendHeaderTextCallback(1)));
                }
                TableLegendBlock table = new TableLegendBlock(captions.Count, innerColumns + 1, 1);
                propertySubBlock.AddChild(table);

                for (int i = 0; i < captions.Count; i++)
                {
                    SymbolDescription desc;
                    if (_data.Shapes.Length == 1)
                    {
                        desc = _data.Shapes[0];
                    }
                    else
                    {
                        desc = SymbolDescription.CreateDefault();
                    }
                    // Row i of the color section shows color i with the single shape, or the
                    // default shape.
                    desc.Color = _data.Colors[i];
                    desc.Size = _data.Sizes[0];
                    desc.Fixation = _data.Fixation;

                    table.SetChild(i, 0, new SymbolLegendBlock(desc, _owner.Project, _data.Sizes.Length == 1));
                    for (int j = 0; j < captions[i].Length; j++)
                    {
                        table.SetChild(i, j + 1, new TextLegendBlock(captions[i][j], LegendTextStyle.Normal, StringAlignment.Near, null));
                    }
                }
            }

            innerColumns = GetLegendBlock(_data.UsesValues_Size, _data.Categories_Size, _data.Values_Size, _data.ColumnID_Size, _data.BoundInclusionMode_Size, captions);
            if (innerColumns > 0)
            {
                GroupLegendBlock propertySubBlock = new GroupLegendBlock();
                propertyBlock.AddChild(propertySubBlock);
                if (_data.LegendHeader_Size != null && !_data.LegendHeader_Size.Equals(string.Empty))
                {
                    propertySubBlock.AddChild(new TextLegendBlock(_data.LegendHeader_Size, LegendTextStyle.Heading3, StringAlignment.Near, CreateLegendHeaderTextCallback(2)));
                }
                TableLegendBlock table = new TableLegendBlock(captions.Count, innerColumns + 1, 1);
                propertySubBlock.AddChild(table);

                for (int i = 0; i < captions.Count; i++)
                {
                    SymbolDescription desc;
                    if (_data.Shapes.Length == 1)
                    {
                        desc = _data.Shapes[0];
                    }
                    else
                    {
                        desc = SymbolDescription.CreateDefault();
                    }
                    if (_data.Colors.Length == 1)
                    {
                        desc.Color = _data.Colors[0];
                    }
                    else
                    {
                        desc.Color = Color.Gray;
                    }
                    // Size previews follow the stagger setting: the plain size for None, the first
                    // stagger size for Constant, and linear interpolation for Staggered. Example:
                    // first 100, last 300 and three sizes give 100, 200, 300. UseIndividual
                    // matches no case, so the preview keeps the size of the shape it started from.
                    switch (_data.SizeStagger.Type)
                    {
                        case SizeStaggerType.None:
                            desc.Size = _data.Sizes[i];
                            break;
                        case SizeStaggerType.Constant:
                            desc.Size = _data.SizeStagger.FirstSize;
                            break;
                        case SizeStaggerType.Staggered:
                            if (_data.Sizes.Length == 1)
                            {
                                desc.Size = _data.SizeStagger.FirstSize;
                            }
                            else
                            {
                                desc.Size = _data.SizeStagger.FirstSize + (i / (_data.Sizes.Length - 1.0f)) * (_data.SizeStagger.LastSize - _data.SizeStagger.FirstSize);
                            }
                            break;
                    }
                    desc.Fixation = _data.Fixation;

                    table.SetChild(i, 0, new SymbolLegendBlock(desc, _owner.Project, true));
                    for (int j = 0; j < captions[i].Length; j++)
                    {
                        table.SetChild(i, j + 1, new TextLegendBlock(captions[i][j], LegendTextStyle.Normal, StringAlignment.Near, null));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Fills captions with one row per value or category and returns the number of caption
        /// columns, or 0 when the column ID is negative, which hides the section. In value mode a
        /// row is the column-formatted value, its ToString when the column is missing, or empty for
        /// null. In category mode the texts come from MapLegendElement.UpdateLegendAutoText. With
        /// counts on, each row gets an extra count cell.
        /// </summary>
        private int GetLegendBlock(bool useValues, CategoryRange[] categories, object[] values, int columnId, BoundInclusionMode boundInclusionMode, List<string[]> captions)
        {
            captions.Clear();

            if (columnId < 0)
            {
                return 0;
            }

            int innerColumns = 0;

            // A column ID that matches no column still shows the section, using the raw values and
            // no counts.
            Column assocCol = _layer.GetColumnByID(columnId) as Column;

            if (useValues)
            {
                innerColumns = 1;
                for (int i = 0; i < values.Length; i++)
                {
                    if(values[i] == null)
                    {
                        captions.Add(new string[0]);
                    }
                    else if(assocCol != null)
                    {
                        captions.Add(new string[] { assocCol.Format(values[i]) });
                    }
                    else
                    {
                        captions.Add(new string[] { values[i].ToString() });
                    }
                }
                if (assocCol != null && _data.ShowLegendObjectCounts)
                {
                    int[] counts = new int[values.Length];
                    assocCol.CountValues(values, counts, _mapLayer);
                    for (int i = 0; i < captions.Count; i++)
                    {
                        string[] a = new string[captions[i].Length + 1];
                        Array.Copy(captions[i], a, captions[i].Length);
                        // Example: counts [5, 0] turn rows ["A"] and ["B"] into ["A", "(5)"] and
                        // ["B", "(0)"], giving two inner columns.
                        a[a.Length - 1] = "(" + counts[i] + ")";
                        innerColumns = Math.Max(innerColumns, a.Length);
                        captions[i] = a;
                    }
                }
            }
            else
            {
                string title;
                string subTitle;
                String[] items = new string[categories.Length];
                // Fills one text per range from the ranges and the column. The title and subtitle
                // it returns are not used here.
                MapLegendElement.UpdateLegendAutoText(categories, items, assocCol, _layer, out title, out subTitle);

                if (assocCol != null && _data.ShowLegendObjectCounts)
                {
                    int[] counts = new int[categories.Length];
                    assocCol.CountPartition(categories, counts, _mapLayer);
                    for (int i = 0; i < items.Length; i++)
                    {
                        // Example: item "A" with 7 objects becomes "A#(7)", which the loop below
                        // splits into the cells "A" and "(7)".
                        items[i] = items[i] + "#(" + counts[i] + ")";
                    }
                }

                foreach (string item in items)
                {
                    string[] itemWithCounts = item.Split('#');
                    innerColumns = Math.Max(innerColumns, itemWithCounts.Length);
                    captions.Add(itemWithCounts);
                }
            }
            return innerColumns;
        }

        /// <summary>
        /// Builds the flat base symbol list with shapes outermost, then colors, then sizes, the
        /// order GetSymbolIndex encodes. Each entry takes the shape's symbol, the shared fixation,
        /// one color and one size. On point layers with UseIndividual stagger there is no size
        /// loop, giving shapes × colors entries.
        /// </summary>
        private void UpdateParentAttributes()
        {
            _symbols.Clear();
            for (int i = 0; i < _data.Shapes.Length; i++)
            {
                SymbolDescription desc = _data.Shapes[i];
                desc.Fixation = _data.Fixation;
                for (int j = 0; j < _data.Colors.Length; j++)
                {
                    desc.Color = _data.Colors[j];
                    if (_layer.Type == LayerType.Point && _data.SizeStagger.Type == SizeStaggerType.UseIndividual)
                    {
                        _symbols.Add(desc);
                    }
                    else
                    {
                        for (int k = 0; k < _data.Sizes.Length; k++)
                        {
                            switch (_data.SizeStagger.Type)
                            {
                                case SizeStaggerType.None:
                                case SizeStaggerType.UseIndividual:
                                    desc.Size = _data.Sizes[k];
                                    break;
                                case SizeStaggerType.Constant:
                                    desc.Size = _data.SizeStagger.FirstSize;
                                    break;
                                case SizeStaggerType.Staggered:
                                    // Equal first and last sizes, or a single size, need no
                                    // interpolation. Otherwise entry k of n gets First + k / (n -
                                    // 1) × (Last - First). Example: first 50, last 150, n = 3 and
                                    // k = 1 give 100.
                                    if (_data.SizeStagger.FirstSize == _data.SizeStagger.LastSize
                                        || _data.Sizes.Length == 1)
                                    {
                                        desc.Size = _data.SizeStagger.FirstSize;
                                    }
                                    else
                                    {
                                        desc.Size = _data.SizeStagger.FirstSize + (k / (_data.Sizes.Length - 1.0f)) * (_data.SizeStagger.LastSize - _data.SizeStagger.FirstSize);
                                    }
                                    break;
                            }
                            _symbols.Add(desc);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies edited symbols back into Shapes by taking the first entry of each shape's block
        /// in the flat list. Example: 3 colors and 2 sizes make blocks of 6, so shape 1 reads entry
        /// 6. It stops early if the list is shorter.
        /// </summary>
        protected override void UpdateChildAttributes()
        {
            int step = _data.Colors.Length;
            if (_layer.Type != LayerType.Point || _data.SizeStagger.Type != SizeStaggerType.UseIndividual)
            {
                step *= _data.Sizes.Length;
            }
            for (int i = 0; i < _data.Shapes.Length; i++)
            {
                int index = step * i;
                if (index >= _symbols.Count)
                { return; }
                _data.Shapes[i] = _symbols[index++];
            }
        }

        /// <summary>
        /// Rewrites each bound shape's resource key through the import's table, then rebuilds the
        /// flat list so it carries the new keys. A key missing from the table makes the dictionary
        /// indexer throw KeyNotFoundException.
        /// </summary>
        public override void FinishImport(Stream source, Dictionary<int, int> keyRewriteTable)
        {
            for (int i = 0; i < _data.Shapes.Length; i++)
            {
                if (_data.Shapes[i].IsBound)
                {
                    _data.Shapes[i].SymbolKey = Tools.CreateResourceKey(ProjectResourceType.Resource, keyRewriteTable[Tools.GetIntKey(_data.Shapes[i].SymbolKey)]);
                }
            }
            UpdateParentAttributes();
        }

        /// <summary>
        /// Returns true when any of the three dimensions reads the given column.
        /// </summary>
        protected override bool UsesColumn(int columnID)
        {
            if (_data.ColumnID_Shape == columnID) { return true; }
            if (_data.ColumnID_Color == columnID) { return true; }
            if (_data.ColumnID_Size == columnID) { return true; }
            return false;
        }

        /// <summary>
        /// Converts Sizes when the map switches symbol units. It acts only when the stored fixation
        /// differs, so a repeated call with the same setting changes nothing.
        /// </summary>
        public override void AdjustFixation(bool pensAreLayout, bool symbolsAreLayout, bool fontsAreLayout, Transaction ta)
        {
            base.AdjustFixation(pensAreLayout, symbolsAreLayout, fontsAreLayout, ta);
            if (symbolsAreLayout)
            {
                if (_data.Fixation == SizeFixationType.Geo)
                {
                    for (int i = 0; i < _data.Sizes.Length; i++)
                    {
                        _data.Sizes[i] = (float)_mapLayer.Map.GeoToLayout(_data.Sizes[i]);
                    }
                    _data.Fixation = SizeFixationType.Layout;
                }
            }
            else
            {
                if (_data.Fixation == SizeFixationType.Layout)
                {
                    for (int i = 0; i < _data.Sizes.Length; i++)
                    {
                        _data.Sizes[i] = (float)_mapLayer.Map.LayoutToGeo(_data.Sizes[i]);
                    }
                    _data.Fixation = SizeFixationType.Geo;
                }
            }
        }

        /// <summary>
        /// Does the same lookups as BeginDraw, for refreshing the cache outside a draw.
        /// </summary>
        public override void UpdateReferences()
        {
            _columnColor = (Column)_layer.GetColumnByID(_data.ColumnID_Color);
            _columnShape = (Column)_layer.GetColumnByID(_data.ColumnID_Shape);
            _columnSize = (Column)_layer.GetColumnByID(_data.ColumnID_Size);
        }

        /// <summary>
        /// Writes the element that LoadData(XmlElement) reads: the drawing flags on the root; then
        /// shapes, colors and sizes, each with column ID, mode, bound type, header and its entries
        /// or a fallback; then the legend element.
        /// </summary>
        public override XmlElement CreateXml(XmlDocument xmlDoc, bool saveBlocks, object exportHints)
        {
            if (saveBlocks)
            {
                _writeBackInternalOffset = 1;
            }
            XmlElement rendererElement = xmlDoc.CreateElement("multidimRenderer");
            rendererElement.SetAttribute("drawObjects", XmlTools.Format(_data.DrawObjects));
            rendererElement.SetAttribute("drawTransparent", XmlTools.Format(_data.DrawTransparent));

            XmlElement shapeElement = xmlDoc.CreateElement("shapes");
            rendererElement.AppendChild(shapeElement);
            shapeElement.SetAttribute("columnId", XmlTools.Format(_data.ColumnID_Shape));
            shapeElement.SetAttribute("useValues", XmlTools.Format(_data.UsesValues_Shape));
            shapeElement.SetAttribute("boundType", _data.BoundInclusionMode_Shape.ToString());
            shapeElement.SetAttribute("description", _data.LegendHeader_Shape);
            bool withoutEntries = true;
            if (_data.UsesValues_Shape)
            {
                // colType is Int or Double only when the first value has that type; otherwise it
                // is String. Values of other types are written as invariant-culture text, and the
                // loader reads them back as strings.
                ColumnType columnType = ColumnType.String;
                if (_data.Values_Shape.Length > 0)
                {
                    if(_data.Values_Shape[0] is Int32)
                    {
                        columnType = ColumnType.Int;
                    }
                    else if (_data.Values_Shape[0] is Double)
                    {
                        columnType = ColumnType.Double;
                    }
                }
                shapeElement.SetAttribute("colType", columnType.ToString());
                for (int i = 0; i < _data.Values_Shape.Length; i++)
                {
                    withoutEntries = false;
                    XmlElement valueElement = xmlDoc.CreateElement("value");
                    shapeElement.AppendChild(valueElement);
                    // A null value is written as an empty value attribute.
                    if (_data.Values_Shape[i] == null)
                    {
                        valueElement.SetAttribute("value", "");
                    }
                    else if (_data.Values_Shape[i] is String)
                    {
                        valueElement.SetAttribute("value", (String)_data.Values_Shape[i]);
                    }
                    else if (_data.Values_Shape[i] is Int32)
                    {
                        valueElement.SetAttribute("value", XmlTools.Format((Int32)_data.Values_Shape[i]));
                    }
                    else if (_data.Values_Shape[i] is Double)
                    {
                        valueElement.SetAttribute("value", XmlTools.Format((Double)_data.Values_Shape[i]));
                    }
                    else
                    {
                        valueElement.SetAttribute("value", String.Format(CultureInfo.InvariantCulture, "{0}", new object[] { _data.Values_Shape[i] }));
                    }
                    valueElement.AppendChild(
                        XmlTools.CreateSymbolElement(xmlDoc, "symbol", ref _data.Shapes[i], (SymeLor.GeoMarketing.Backend.Project)_owner.Project));
                }
            }
            else
            {
                for (int i = 0; i < _data.Categories_Shape.Length; i++)
                {
                    withoutEntries = false;
                    XmlElement rangeElement = xmlDoc.CreateElement("category");
                    shapeElement.AppendChild(rangeElement);
                    rangeElement.SetAttribute("lower", XmlTools.Format(_data.Categories_Shape[i].LowerBound));
                    rangeElement.SetAttribute("upper", XmlTools.Format(_data.Categories_Shape[i].UpperBound));
                    rangeElement.AppendChild(
                        XmlTools.CreateSymbolElement(xmlDoc, "symbol", ref _data.Shapes[i], (SymeLor.GeoMarketing.Backend.Project)_owner.Project));
                }
            }
            // With no entries, the single fallback symbol is written directly under shapes, where
            // the loader looks for it.
            if (withoutEntries)
            {
                shapeElement.AppendChild(
                    XmlTools.CreateSymbolElement(xmlDoc, "symbol", ref _data.Shapes[0], (SymeLor.GeoMarketing.Backend.Project)_owner.Project));
            }

            // CreateSymbolElement got each shape by ref and can have changed it, so the flat list
            // is rebuilt from the current shapes.
            UpdateParentAttributes();

            XmlElement colorElement = xmlDoc.CreateElement("colors");
            rendererElement.AppendChild(colorElement);
            colorElement.SetAttribute("columnId", XmlTools.Format(_data.ColumnID_Color));
            colorElement.SetAttribute("useValues", XmlTools.Format(_data.UsesValues_Color));
            colorElement.SetAttribute("boundType", _data.BoundInclusionMode_Color.ToString());
            colorElement.SetAttribute("description", _data.LegendHeader_Color);
            withoutEntries = true;
            if (_data.UsesValues_Color)
            {
                ColumnType columnType = ColumnType.String;
                if (_data.Values_Color.Length > 0)
                {
                    if (_data.Values_Color[0] is Int32)
                    {
                        columnType = ColumnType.Int;
                    }
                    else if (_data.Values_Color[0] is Double)
                    {
                        columnType = ColumnType.Double;
                    }
                }
                colorElement.SetAttribute("colType", columnType.ToString());
                for (int i = 0; i < _data.Values_Color.Length; i++)
                {
                    withoutEntries = false;
                    XmlElement valueElement = xmlDoc.CreateElement("value");
                    colorElement.AppendChild(valueElement);
                    if (_data.Values_Color[i] == null)
                    {
                        valueElement.SetAttribute("value", "");
                    }
                    else if (_data.Values_Color[i] is String)
                    {
                        valueElement.SetAttribute("value", (String)_data.Values_Color[i]);
                    }
                    else if (_data.Values_Color[i] is Int32)
                    {
                        valueElement.SetAttribute("value", XmlTools.Format((Int32)_data.Values_Color[i]));
                    }
                    else if (_data.Values_Color[i] is Double)
                    {
                        valueElement.SetAttribute("value", XmlTools.Format((Double)_data.Values_Color[i]));
                    }
                    else
                    {
                        valueElement.SetAttribute("value", String.Format(CultureInfo.InvariantCulture,"{0}",new object[]{_data.Values_Color[i]}));
                    }
                    valueElement.SetAttribute("color", XmlTools.ConvertColor(_data.Colors[i]));
                }
            }
            else
            {
                for (int i = 0; i < _data.Categories_Color.Length; i++)
                {
                    withoutEntries = false;
                    XmlElement rangeElement = xmlDoc.CreateElement("category");
                    colorElement.AppendChild(rangeElement);
                    rangeElement.SetAttribute("lower", XmlTools.Format(_data.Categories_Color[i].LowerBound));
                    rangeElement.SetAttribute("upper", XmlTools.Format(_data.Categories_Color[i].UpperBound));
                    rangeElement.SetAttribute("color", XmlTools.ConvertColor(_data.Colors[i]));
                }
            }
            if (withoutEntries)
            {
                // The fallback color goes on the colors element itself, matching the loader.
                colorElement.SetAttribute("color", XmlTools.ConvertColor(_data.Colors[0]));
            }

            XmlElement sizeElement = xmlDoc.CreateElement("sizes");
            rendererElement.AppendChild(sizeElement);
            sizeElement.SetAttribute("columnId", XmlTools.Format(_data.ColumnID_Size));
            sizeElement.SetAttribute("useValues", XmlTools.Format(_data.UsesValues_Size));
            sizeElement.SetAttribute("boundType", _data.BoundInclusionMode_Size.ToString());
            sizeElement.SetAttribute("description", _data.LegendHeader_Size);
            sizeElement.SetAttribute("fixation", _data.Fixation.ToString());
            // Stagger attributes go on the root element and are left out for None. The loader's
            // defaults then give None and sizes of 0.
            if (_data.SizeStagger.Type != SizeStaggerType.None)
            {
                rendererElement.SetAttribute("sizeStagger", _data.SizeStagger.Type.ToString());
                rendererElement.SetAttribute("minStaggerSize", XmlTools.Format(_data.SizeStagger.FirstSize));
                rendererElement.SetAttribute("maxStaggerSize", XmlTools.Format(_data.SizeStagger.LastSize));
            }
            withoutEntries = true;
            if (_data.UsesValues_Size)
            {
                ColumnType columnType = ColumnType.String;
                if (_data.Values_Size.Length > 0)
                {
                    if (_data.Values_Size[0] is Int32)
                    {
                        columnType = ColumnType.Int;
                    }
                    else if (_data.Values_Size[0] is Double)
                    {
                        columnType = ColumnType.Double;
                    }
                }
                sizeElement.SetAttribute("colType", columnType.ToString());
                for (int i = 0; i < _data.Values_Size.Length; i++)
                {
                    withoutEntries = false;
                    XmlElement valueElement = xmlDoc.CreateElement("value");
                    sizeElement.AppendChild(valueElement);
                    if (_data.Values_Size[i] == null)
                    {
                        valueElement.SetAttribute("value", "");
                    }
                    else if (_data.Values_Size[i] is String)
                    {
                        valueElement.SetAttribute("value", (String)_data.Values_Size[i]);
                    }
                    else if (_data.Values_Size[i] is Int32)
                    {
                        valueElement.SetAttribute("value", XmlTools.Format((Int32)_data.Values_Size[i]));
                    }
                    else if (_data.Values_Size[i] is Double)
                    {
                        valueElement.SetAttribute("value", XmlTools.Format((Double)_data.Values_Size[i]));
                    }
                    else
                    {
                        valueElement.SetAttribute("value", String.Format(CultureInfo.InvariantCulture,"{0}",new object[]{_data.Values_Size[i]}));
                    }
                    valueElement.SetAttribute("size", XmlTools.Format(_data.Sizes[i]));
                }
            }
            else
            {
                for (int i = 0; i < _data.Categories_Size.Length; i++)
                {
                    withoutEntries = false;
                    XmlElement rangeElement = xmlDoc.CreateElement("category");
                    sizeElement.AppendChild(rangeElement);
                    rangeElement.SetAttribute("lower", XmlTools.Format(_data.Categories_Size[i].LowerBound));
                    rangeElement.SetAttribute("upper", XmlTools.Format(_data.Categories_Size[i].UpperBound));
                    rangeElement.SetAttribute("size", XmlTools.Format(_data.Sizes[i]));
                }
            }
            if (withoutEntries)
            {
                // The fallback size goes on the sizes element itself, matching the loader.
                sizeElement.SetAttribute("size", XmlTools.Format(_data.Sizes[0]));
            }
            XmlElement legendElement = xmlDoc.CreateElement("legend");
            rendererElement.AppendChild(legendElement);
            legendElement.SetAttribute("autoText", XmlTools.Format(_data.AdjustLegendAutomatically));
            legendElement.SetAttribute("objectCount", XmlTools.Format(_data.ShowLegendObjectCounts));
            // A null title or subtitle is left out, and the loader then uses an empty string.
            if (_data.LegendTitle != null)
            {
                legendElement.SetAttribute("title", _data.LegendTitle);
            }
            if (_data.LegendSubtitle != null)
            {
                legendElement.SetAttribute("subtitle", _data.LegendSubtitle);
            }
            return rendererElement;
        }

        /// <summary>
        /// The XML variant needs only the key rewrite, so it delegates.
        /// </summary>
        public override void FinishImport(Stream source, Dictionary<int, int> keyRewriteTable, XmlElement rendererElement, Queue<System.Xml.XPath.XPathNavigator> pathQueue)
        {
            FinishImport(source, keyRewriteTable);
        }

        public override void TestRealloc(Dictionary<string, long> updates)
        {
            // multidimensional symbol chart renderers do not use references
        }

        /// <summary>
        /// Undo state holding a deep-cloned data object. MemorySize is an estimate: a fixed base
        /// plus fixed amounts per category, value, shape, color and size, with null arrays adding
        /// nothing.
        /// </summary>
        private class Memento : IMemento
        {
            public Symbol3DPortfolioRendererData Data;

            public unsafe int MemorySize
            {
                get
                {
                    int result = 1028;
                    if (Data.Categories_Shape != null)
                    {
                        result += Data.Categories_Shape.Length * sizeof(CategoryRange);
                    }
                    if (Data.Categories_Color != null)
                    {
                        result += Data.Categories_Color.Length * sizeof(CategoryRange);
                    }
                    if (Data.Categories_Size != null)
                    {
                        result += Data.Categories_Size.Length * sizeof(CategoryRange);
                    }
                    if (Data.Values_Shape != null)
                    {
                        result += Data.Values_Shape.Length * 64;
                    }
                    if (Data.Values_Color != null)
                    {
                        result += Data.Values_Color.Length * 64;
                    }
                    if (Data.Values_Size != null)
                    {
                        result += Data.Values_Size.Length * 64;
                    }
                    if (Data.Shapes != null)
                    {
                        result += Data.Shapes.Length * 176;
                    }
                    if (Data.Colors != null)
                    {
                        result += Data.Colors.Length * 4;
                    }
                    if (Data.Sizes != null)
                    {
                        result += Data.Sizes.Length * 4;
                    }
                    return result;
                }
            }
        }
    }
}
