/*
 * Holds label, attribute-sizing, range, prism and chart presentation settings as value types that
 * callers fill, copy and compare. Each struct except AttributeSizingInfo starts from a factory
 * method, CreateInvalid or CreateDefault, that allocates its arrays. DeepClone then builds a copy
 * with new arrays and cloned fonts, pens, brushes, symbols and ranges. Equality works member by
 * member: arrays must both be null, or match in length and element by element. Because these are
 * structs, plain assignment copies only the array references, so DeepClone is the way to get a
 * copy whose edits leave the source alone.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using String=System.String;

namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// Keeps the font-related label settings per column, as one SettingValidity and one RgFont per
    /// column index. Pen, visibility, alignment and angle settings each have a single validity
    /// flag. CreateInvalid sizes every per-column array to the same column count, so the arrays
    /// line up by index.
    /// </summary>
    public struct CombinedLabelFormat
    {
        public SettingValidity[] FontFamily_Valid;
        public SettingValidity[] FontSize_Valid;
        public SettingValidity[] FontStyle_Valid;
        public SettingValidity[] FontForeColor_Valid;
        public SettingValidity[] FontBackColor_Valid;
        public SettingValidity[] FontEffect_Valid;
        /// <summary>
        /// Each per-column validity array is compared element by element in ==, so two formats with
        /// different column counts are never equal.
        /// </summary>
        public SettingValidity[] EntireFont_Valid;
        /// <summary>
        /// One font per column; a slot may be null, and both DeepClone and == handle null slots
        /// without calling into RgFont.
        /// </summary>
        public RgFont[] Fonts;
        /// <summary>
        /// The flags from here down are single values for the whole label, not per column.
        /// </summary>
        public SettingValidity Pen_Valid;
        public RgPen Pen;
        public SettingValidity Visibility_Valid;
        public SettingValidity LabelAlignmentType_Valid;
        public SettingValidity LabelAlignment_Valid;
        public SettingValidity ColumnAlignment_Valid;
        public SettingValidity Angle_Valid;

        /// <summary>
        /// LabelAlignmentType decides whether LabelAlignment takes part in equality; see the
        /// ObjectAligned check in ==.
        /// </summary>
        public LabelAlignmentType LabelAlignmentType;
        public LabelAlignment LabelAlignment;
        public LabelColumnAlignment ColumnAlignment;
        public float Angle;
        public LabelVisibilityMode Visibility;


        /// <summary>
        /// Resets this instance in place. Each per-column validity array gets columnCount entries
        /// marked Invalid, Fonts gets columnCount null slots, Pen becomes null, the single flags
        /// become Invalid, the alignments become Undefined and Angle becomes 0. Because it changes
        /// the struct itself, calling it on a copy, such as a value returned by a property, leaves
        /// the original unchanged. A columnCount of 0 gives empty arrays; a negative count makes
        /// the array allocation throw.
        /// </summary>
        public void CreateInvalid(int columnCount)
        {
            // Each array is newly allocated rather than cleared, so an array still held by an
            // earlier copy of this struct keeps its old contents.
            FontFamily_Valid = new SettingValidity[columnCount];
            for (int i = 0; i < columnCount; ++i)
                FontFamily_Valid[i] = SettingValidity.Invalid;
            FontSize_Valid = new SettingValidity[columnCount];
            for (int i = 0; i < columnCount; ++i)
                FontSize_Valid[i] = SettingValidity.Invalid;
            FontStyle_Valid = new SettingValidity[columnCount];
            for (int i = 0; i < columnCount; ++i)
                FontStyle_Valid[i] = SettingValidity.Invalid;
            FontForeColor_Valid = new SettingValidity[columnCount];
            for (int i = 0; i < columnCount; ++i)
                FontForeColor_Valid[i] = SettingValidity.Invalid;
            FontBackColor_Valid = new SettingValidity[columnCount];
            for (int i = 0; i < columnCount; ++i)
                FontBackColor_Valid[i] = SettingValidity.Invalid;
            FontEffect_Valid = new SettingValidity[columnCount];
            for (int i = 0; i < columnCount; ++i)
                FontEffect_Valid[i] = SettingValidity.Invalid;
            EntireFont_Valid = new SettingValidity[columnCount];
            for (int i = 0; i < columnCount; ++i)
                EntireFont_Valid[i] = SettingValidity.Invalid;
            Fonts = new RgFont[columnCount];
            for (int i = 0; i < columnCount; ++i)
                Fonts[i] = null;
            Pen_Valid = SettingValidity.Invalid;
            Pen = null;
            Visibility_Valid = SettingValidity.Invalid;
            LabelAlignmentType_Valid = SettingValidity.Invalid;
            LabelAlignment_Valid = SettingValidity.Invalid;
            ColumnAlignment_Valid = SettingValidity.Invalid;
            Angle_Valid = SettingValidity.Invalid;

            LabelAlignmentType = LabelAlignmentType.Undefined;
            LabelAlignment = LabelAlignment.Undefined;
            ColumnAlignment = LabelColumnAlignment.Undefined;
            Angle = 0.0f;
        }

        /// <summary>
        /// Returns a copy with fresh arrays. Each non-null validity array is copied element by
        /// element, each non-null font and the pen are cloned through their own DeepClone, and null
        /// arrays or slots stay null. Enum, flag and float members are copied by value.
        /// </summary>
        public CombinedLabelFormat DeepClone()
        {
            CombinedLabelFormat result = new CombinedLabelFormat();

            if (this.FontFamily_Valid != null)
            {
                result.FontFamily_Valid = new SettingValidity[this.FontFamily_Valid.Length];
                for (int i = 0; i < this.FontFamily_Valid.Length; ++i)
                    result.FontFamily_Valid[i] = this.FontFamily_Valid[i];
            }
            else
                result.FontFamily_Valid = null;
            if (this.FontSize_Valid != null)
            {
                result.FontSize_Valid = new SettingValidity[this.FontSize_Valid.Length];
                for (int i = 0; i < this.FontSize_Valid.Length; ++i)
                    result.FontSize_Valid[i] = this.FontSize_Valid[i];
            }
            else
                result.FontSize_Valid = null;
            if (this.FontStyle_Valid != null)
            {
                result.FontStyle_Valid = new SettingValidity[this.FontStyle_Valid.Length];
                for (int i = 0; i < this.FontStyle_Valid.Length; ++i)
                    result.FontStyle_Valid[i] = this.FontStyle_Valid[i];
            }
            else
                result.FontStyle_Valid = null;
            if (this.FontForeColor_Valid != null)
            {
                result.FontForeColor_Valid = new SettingValidity[this.FontForeColor_Valid.Length];
                for (int i = 0; i < this.FontForeColor_Valid.Length; ++i)
                    result.FontForeColor_Valid[i] = this.FontForeColor_Valid[i];
            }
            else
                result.FontForeColor_Valid = null;
            if (this.FontBackColor_Valid != null)
            {
                result.FontBackColor_Valid = new SettingValidity[this.FontBackColor_Valid.Length];
                for (int i = 0; i < this.FontBackColor_Valid.Length; ++i)
                    result.FontBackColor_Valid[i] = this.FontBackColor_Valid[i];
            }
            else
                result.FontBackColor_Valid = null;
            if (this.FontEffect_Valid != null)
            {
                result.FontEffect_Valid = new SettingValidity[this.FontEffect_Valid.Length];
                for (int i = 0; i < this.FontEffect_Valid.Length; ++i)
                    result.FontEffect_Valid[i] = this.FontEffect_Valid[i];
            }
            else
                result.FontEffect_Valid = null;
            if (this.EntireFont_Valid != null)
            {
                result.EntireFont_Valid = new SettingValidity[this.EntireFont_Valid.Length];
                for (int i = 0; i < this.EntireFont_Valid.Length; ++i)
                    result.EntireFont_Valid[i] = this.EntireFont_Valid[i];
            }
            else
                result.EntireFont_Valid = null;

            // Null font slots stay null and only present fonts are cloned, so a partly filled
            // array keeps its gaps at the same indices.
            if (this.Fonts != null)
            {
                result.Fonts = new RgFont[this.Fonts.Length];
                for (int i = 0; i < this.Fonts.Length; ++i)
                    result.Fonts[i] = this.Fonts[i] == null ? null : this.Fonts[i].DeepClone();
            }
            else
                result.Fonts = null;

            // Pen_Valid is copied on its own, whether or not Pen is null; the flag and the pen are
            // independent fields.
            result.Pen_Valid = this.Pen_Valid;
            if (this.Pen != null)
                result.Pen = this.Pen.DeepClone();
            else
                result.Pen = null;

            result.Visibility_Valid = this.Visibility_Valid;

            result.LabelAlignmentType_Valid = this.LabelAlignmentType_Valid;
            result.LabelAlignment_Valid = this.LabelAlignment_Valid;
            result.ColumnAlignment_Valid = this.ColumnAlignment_Valid;
            result.Angle_Valid = this.Angle_Valid;

            result.LabelAlignmentType = this.LabelAlignmentType;
            result.LabelAlignment = this.LabelAlignment;
            result.ColumnAlignment = this.ColumnAlignment;
            result.Angle = this.Angle;
            result.Visibility = this.Visibility;

            return result;
        }

        /// <summary>
        /// Compares the validity arrays, then fonts, pen, single flags and scalar settings, and
        /// returns false at the first difference. A null array against a non-null one counts as
        /// unequal even when the non-null one is empty: null against new SettingValidity[0] gives
        /// false.
        /// </summary>
        public static bool operator ==(CombinedLabelFormat x, CombinedLabelFormat y)
        {
            if (x.FontFamily_Valid == null && y.FontFamily_Valid != null || x.FontFamily_Valid != null && y.FontFamily_Valid == null)
                return false;
            // After the null check above, a non-null x array implies a non-null y array, so y's
            // Length can be read here.
            if (x.FontFamily_Valid != null)
            {
                if (x.FontFamily_Valid.Length != y.FontFamily_Valid.Length)
                    return false;
                for (int i = 0; i < x.FontFamily_Valid.Length; ++i)
                    if (x.FontFamily_Valid[i] != y.FontFamily_Valid[i])
                        return false;
            }
            if (x.FontSize_Valid == null && y.FontSize_Valid != null || x.FontSize_Valid != null && y.FontSize_Valid == null)
                return false;
            if (x.FontSize_Valid != null)
            {
                if (x.FontSize_Valid.Length != y.FontSize_Valid.Length)
                    return false;
                for (int i = 0; i < x.FontSize_Valid.Length; ++i)
                    if (x.FontSize_Valid[i] != y.FontSize_Valid[i])
                        return false;
            }
            if (x.FontStyle_Valid == null && y.FontStyle_Valid != null || x.FontStyle_Valid != null && y.FontStyle_Valid == null)
                return false;
            if (x.FontStyle_Valid != null)
            {
                if (x.FontStyle_Valid.Length != y.FontStyle_Valid.Length)
                    return false;
                for (int i = 0; i < x.FontStyle_Valid.Length; ++i)
                    if (x.FontStyle_Valid[i] != y.FontStyle_Valid[i])
                        return false;
            }
            if (x.FontForeColor_Valid == null && y.FontForeColor_Valid != null || x.FontForeColor_Valid != null && y.FontForeColor_Valid == null)
                return false;
            if (x.FontForeColor_Valid != null)
            {
                if (x.FontForeColor_Valid.Length != y.FontForeColor_Valid.Length)
                    return false;
                for (int i = 0; i < x.FontForeColor_Valid.Length; ++i)
                    if (x.FontForeColor_Valid[i] != y.FontForeColor_Valid[i])
                        return false;
            }
            if (x.FontBackColor_Valid == null && y.FontBackColor_Valid != null || x.FontBackColor_Valid != null && y.FontBackColor_Valid == null)
                return false;
            if (x.FontBackColor_Valid != null)
            {
                if (x.FontBackColor_Valid.Length != y.FontBackColor_Valid.Length)
                    return false;
                for (int i = 0; i < x.FontBackColor_Valid.Length; ++i)
                    if (x.FontBackColor_Valid[i] != y.FontBackColor_Valid[i])
                        return false;
            }
            if (x.FontEffect_Valid == null && y.FontEffect_Valid != null || x.FontEffect_Valid != null && y.FontEffect_Valid == null)
                return false;
            if (x.FontEffect_Valid != null)
            {
                if (x.FontEffect_Valid.Length != y.FontEffect_Valid.Length)
                    return false;
                for (int i = 0; i < x.FontEffect_Valid.Length; ++i)
                    if (x.FontEffect_Valid[i] != y.FontEffect_Valid[i])
                        return false;
            }
            if (x.EntireFont_Valid == null && y.EntireFont_Valid != null || x.EntireFont_Valid != null && y.EntireFont_Valid == null)
                return false;
            if (x.EntireFont_Valid != null)
            {
                if (x.EntireFont_Valid.Length != y.EntireFont_Valid.Length)
                    return false;
                for (int i = 0; i < x.EntireFont_Valid.Length; ++i)
                    if (x.EntireFont_Valid[i] != y.EntireFont_Valid[i])
                        return false;
            }
            // Two null font slots at the same index count as equal; a null slot against a font
            // counts as a difference.
            if (x.Fonts == null && y.Fonts != null || x.Fonts != null && y.Fonts == null)
                return false;
            if (x.Fonts != null)
            {
                if (x.Fonts.Length != y.Fonts.Length)
                    return false;
                // RgFont.Equals compares the fonts by their internal font descriptions.
                for (int i = 0; i < x.Fonts.Length; ++i)
                    if (!((x.Fonts[i] == null && y.Fonts[i] == null) || 
                        (x.Fonts[i] != null && y.Fonts[i] != null && x.Fonts[i].Equals(y.Fonts[i]))))
                        return false;
            }

            // The pen follows the same rule: both null is equal, exactly one null is unequal,
            // otherwise RgPen.Equals decides.
            if (x.Pen == null && y.Pen != null || x.Pen != null && y.Pen == null)
                return false;
            if (x.Pen != null && y.Pen != null && !x.Pen.Equals(y.Pen))
                return false;
            // Flags are compared separately from their values, so a format whose angle is Valid
            // never equals one whose angle is Invalid, even when both angles are 0.
            if (x.Pen_Valid != y.Pen_Valid || x.Visibility_Valid != y.Visibility_Valid || x.LabelAlignmentType_Valid != y.LabelAlignmentType_Valid
                || x.LabelAlignment_Valid != y.LabelAlignment_Valid || x.ColumnAlignment_Valid != y.ColumnAlignment_Valid || x.Angle_Valid != y.Angle_Valid)
                return false;

            if (x.LabelAlignmentType != y.LabelAlignmentType)
                return false;
            // LabelAlignment counts only for object-aligned labels. With both types Undefined and
            // differing LabelAlignment values, this check is skipped and the formats can still be
            // equal.
            if (x.LabelAlignmentType == Api.LabelAlignmentType.ObjectAligned && x.LabelAlignment != y.LabelAlignment)
                return false;

            if (x.ColumnAlignment != y.ColumnAlignment)
                return false;

            // Exact float comparison with no tolerance: 45.0f and 45.00001f are different angles.
            if (x.Angle != y.Angle)
                return false;
            if (x.Visibility != y.Visibility)
                return false;
            return true;
        }

        /// <summary>
        /// Defined through ==, so the two operators cannot disagree.
        /// </summary>
        public static bool operator !=(CombinedLabelFormat x, CombinedLabelFormat y)
        {
            return !(x == y);
        }
    }

    /// <summary>
    /// Stores a sizing mode with two scale values; it has no factory and no clone because all three
    /// fields are plain values.
    /// </summary>
    [Serializable]
    public struct AttributeSizingInfo
    {
        public AttributeSizingMode Mode;
        public float FromScale;
        public float ToScale;

        public AttributeSizingInfo(AttributeSizingMode mode, float fromScale, float toScale)
        {
            this.Mode = mode;
            this.FromScale = fromScale;
            this.ToScale = toScale;
        }

        /// <summary>
        /// Exact comparison of all three fields, with no tolerance on the float scales.
        /// </summary>
        public static bool operator ==(AttributeSizingInfo x, AttributeSizingInfo y)
        {
            return x.Mode == y.Mode && x.FromScale == y.FromScale && x.ToScale == y.ToScale;
        }

        public static bool operator !=(AttributeSizingInfo x, AttributeSizingInfo y)
        {
            return !(x == y);
        }

        /// <summary>
        /// Builds the API value from the internal SizeStagger: its Type goes through ToApi,
        /// FirstSize becomes FromScale and LastSize becomes ToScale.
        /// </summary>
        internal AttributeSizingInfo(Interfaces.SizeStagger sizeStagger)
        {
            this.Mode = sizeStagger.Type.ToApi();
            this.FromScale = sizeStagger.FirstSize;
            this.ToScale = sizeStagger.LastSize;
        }
    }

    /// <summary>
    /// Contains the information required to draw a presentation for map objects, using simple Ranges.
    /// </summary>
    [Serializable]
    public struct SimplePresentationDescription
    {
        /// <summary>
        /// CreateDefault sets this to the same literal that PrismPresentationDescription uses for
        /// ColumnKey and ChartDescription uses for ObjectNameColumnKey; Equals compares it as a
        /// string value.
        /// </summary>
        public String  ColumnKey;
        public RangeBoundsMode RangeBoundsMode;
        /// <summary>
        /// Each Range carries its own Brush, Pen and Symbol; GetBrushes, GetPens and GetSymbols
        /// return clones of these in Ranges order.
        /// </summary>
        public Range[] Ranges;
        public bool DrawObjectOutlines;
        public bool DrawTransparent;
        /// <summary>
        /// Neither CreateDefault, DeepClone nor Equals touches this field, so it is false in
        /// defaults and in clones.
        /// </summary>
        [Obsolete("This parameter is now used in the AttributeSizingInfo structure")]
        public bool UseIndividualLineWidths;
        public String LegendTitle;
        public String LegendSubtitle;
        /// <summary>
        /// DeepClone copies these references into a new array, and Equals compares them element by
        /// element as string values.
        /// </summary>
        public String[] LegendRangeStrings;
        public bool UseDefaultLegendText;
        public bool ShowLegendObjectCounts;
        /// <summary>
        /// CreateDefault sets one column; Equals compares the count directly.
        /// </summary>
        public int LegendColumns;

        /// <summary>
        /// The obsolete font fields are still created by CreateDefault, so they are non-null in a
        /// default description, but Equals does not compare them.
        /// </summary>
        [Obsolete("Set formatting directly on MapLegendElement.")]
        public RgFont LegendTitleFont;
        [Obsolete("Set formatting directly on MapLegendElement.")]
        public RgFont LegendSubtitleFont;
        [Obsolete("Set formatting directly on MapLegendElement.")]
        public RgFont LegendRangeStringsFont;

        /// <summary>
        /// Returns a description with empty Ranges and legend-string arrays rather than null,
        /// legend fonts of size 12, 10 and 8 for the title, subtitle and range strings, one legend
        /// column, default legend text on and transparent drawing on. Fields not set here, such as
        /// DrawObjectOutlines and ShowLegendObjectCounts, keep their zero values.
        /// </summary>
        public static SimplePresentationDescription CreateDefault()
        {
            SimplePresentationDescription result = new SimplePresentationDescription();

            result.ColumnKey = "-2147483648";
            result.RangeBoundsMode = RangeBoundsMode.SmallerA;
            result.LegendTitleFont = new RgFont();
            result.LegendSubtitleFont  = new RgFont();
            result.LegendRangeStringsFont  = new RgFont();
            result.LegendTitleFont.Size = 12;    
            result.LegendSubtitleFont.Size = 10;
            result.LegendRangeStringsFont.Size = 8;
            result.LegendTitle = "";
            result.LegendSubtitle = "";
            result.Ranges = new Range[0];
            result.LegendColumns = 1;
            result.LegendRangeStrings = new String[0];
            result.ShowLegendObjectCounts = false;
            result.UseDefaultLegendText = true;
            result.DrawTransparent = true;
            return result;
        }

        /// <summary>
        /// Starts from CreateDefault and then copies the listed members, so any field not assigned
        /// below keeps its CreateDefault value in the copy. Ranges are cloned one by one into a new
        /// array; legend strings go into a new array that shares the immutable strings.
        /// </summary>
        public SimplePresentationDescription DeepClone()
        {
            SimplePresentationDescription result = SimplePresentationDescription.CreateDefault();
            result.ColumnKey = this.ColumnKey;
            result.RangeBoundsMode = this.RangeBoundsMode;
            // When the source Ranges is null this block is skipped and the copy keeps the empty
            // array from CreateDefault; the legend strings below behave the same way.
            if (this.Ranges != null)
            {
                result.Ranges = new Range[this.Ranges.Length];
                for (int i = 0; i < result.Ranges.Length; ++i)
                    result.Ranges[i] = this.Ranges[i].DeepClone();
            }
            result.DrawObjectOutlines = this.DrawObjectOutlines;
            result.DrawTransparent = this.DrawTransparent;
            result.LegendTitle = this.LegendTitle;
            result.LegendSubtitle = this.LegendSubtitle;
            if (this.LegendRangeStrings != null)
            {
                result.LegendRangeStrings = new String[this.LegendRangeStrings.Length];
                for (int i = 0; i < result.LegendRangeStrings.Length; ++i)
                    result.LegendRangeStrings[i] = this.LegendRangeStrings[i];
            }
            result.UseDefaultLegendText = this.UseDefaultLegendText;
            result.ShowLegendObjectCounts = this.ShowLegendObjectCounts;
            result.LegendColumns = this.LegendColumns;
            return result;
        }

        /// <summary>
        /// Delegates to Equals(SimplePresentationDescription), which compares the listed members
        /// instead of using the default struct equality.
        /// </summary>
        public static bool operator ==(SimplePresentationDescription left, SimplePresentationDescription right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(SimplePresentationDescription left, SimplePresentationDescription right)
        {
            return !(left == right);
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Returns false for null and for any boxed value of another type; otherwise it unboxes and
        /// uses the typed overload.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is SimplePresentationDescription))
                return false;
            return Equals((SimplePresentationDescription) obj);
        }

        /// <summary>
        /// Compares members in declaration order and stops at the first difference. Arrays must
        /// both be null or have the same length and equal elements. Ranges are matched with
        /// Range.MembersEqual and strings by value. The obsolete legend fonts and
        /// UseIndividualLineWidths take no part.
        /// </summary>
        public bool Equals(SimplePresentationDescription other)
        {
            if (this.ColumnKey != other.ColumnKey)
                return false;
            if (this.RangeBoundsMode != other.RangeBoundsMode)
                return false;
            // Null and empty are distinct here: a null Ranges against new Range[0] returns false.
            if (this.Ranges == null && other.Ranges != null)
                return false;
            if (this.Ranges != null && other.Ranges == null)
                return false;
            if (this.Ranges != null && other.Ranges != null)
            {    
                if (this.Ranges.Length != other.Ranges.Length)
                    return false;
                for (int i = 0; i < this.Ranges.Length; ++i)
                {
                    if (!this.Ranges[i].MembersEqual(other.Ranges[i]))
                        return false;
                }
            }
            if (this.DrawObjectOutlines != other.DrawObjectOutlines)
                return false;
            if (this.DrawTransparent != other.DrawTransparent)
                return false;
            if (this.LegendTitle != other.LegendTitle)
                return false;
            if (this.LegendSubtitle != other.LegendSubtitle)
                return false;
            if (this.LegendRangeStrings == null && other.LegendRangeStrings != null)
                return false;
            if (this.LegendRangeStrings != null && other.LegendRangeStrings == null)
                return false;
            if (this.LegendRangeStrings != null && other.LegendRangeStrings != null)
            {
                if (this.LegendRangeStrings.Length != other.LegendRangeStrings.Length)
                    return false;
                for (int i = 0; i < this.LegendRangeStrings.Length; ++i)
                    if (this.LegendRangeStrings[i] != other.LegendRangeStrings[i])
                        return false;
            }
            if (this.UseDefaultLegendText != other.UseDefaultLegendText)
                return false;
            if (this.ShowLegendObjectCounts != other.ShowLegendObjectCounts)
                return false;
            if (this.LegendColumns != other.LegendColumns)
                return false;
            return true;
        }

        /// <summary>
        /// A convenience method that assembles RgBrush from the Ranges.
        /// </summary>
        public RgBrush[] GetBrushes()
        {
            // A null Ranges gives an empty array rather than null, so callers can loop over the
            // result directly.
            if (this.Ranges == null)
                return new RgBrush[0];
            RgBrush[] result = new RgBrush[this.Ranges.Length];
            // Each brush is cloned, so a caller changing the returned brushes leaves the Range
            // objects as they were; the result has one entry per range, in the same order.
            for (int i = 0; i < result.Length; ++i)
                result[i] = (RgBrush) this.Ranges[i].Brush.Clone();
            return result;
        }

        /// <summary>
        /// A convenience method that assembles RgPen from the Ranges. 
        /// </summary>
        public RgPen[] GetPens()
        {
            if (this.Ranges == null)
                return new RgPen[0];
            RgPen[] result = new RgPen[this.Ranges.Length];
            // Same pattern as GetBrushes, cloning each range's Pen instead.
            for (int i = 0; i < result.Length; ++i)
                result[i] = (RgPen)this.Ranges[i].Pen.Clone();
            return result;
        }
        /// <summary>
        /// A convenience method that assembles RgSymbol from the Ranges. 
        /// </summary>
        public RgSymbol[] GetSymbols()
        {
            if (this.Ranges == null)
                return new RgSymbol[0];
            RgSymbol[] result = new RgSymbol[this.Ranges.Length];
            // Same pattern again, cloning each range's Symbol.
            for (int i = 0; i < result.Length; ++i)
                result[i] = (RgSymbol)this.Ranges[i].Symbol.Clone();
            return result;
        }
    }

    /// <summary>
    /// Contains the information required to draw a presentation for map objects, using standard Ranges,
    /// and additionally specifies the height of the prism or cube.
    /// </summary>
    [Serializable]
    public struct PrismPresentationDescription
    {
        public String ColumnKey;
        public RangeBoundsMode RangeBoundsMode;
        public Range[] Ranges;
        /// <summary>
        /// DeepClone copies these floats into a new array, and Equals compares them one by one with
        /// no tolerance.
        /// </summary>
        public float[] Heights;
        public String LegendTitle;
        public String LegendSubtitle;
        public String[] LegendRangeStrings;
        public bool UseDefaultLegendText;
        public bool ShowLegendObjectCounts;
        public int LegendColumns;

        [Obsolete("Set formatting directly on MapLegendElement.")]
        public RgFont LegendTitleFont;
        [Obsolete("Set formatting directly on MapLegendElement.")]
        public RgFont LegendSubtitleFont;
        [Obsolete("Set formatting directly on MapLegendElement.")]
        public RgFont LegendRangeStringsFont;
    
        /// <summary>
        /// Uses the same defaults as SimplePresentationDescription.CreateDefault, plus an empty
        /// Heights array; this type has no DrawTransparent or outline flag to set.
        /// </summary>
        public static PrismPresentationDescription CreateDefault()
        {
            PrismPresentationDescription result = new PrismPresentationDescription();

            result.ColumnKey = "-2147483648";
            result.RangeBoundsMode = RangeBoundsMode.SmallerA;
            result.LegendTitleFont = new RgFont();
            result.LegendSubtitleFont  = new RgFont();
            result.LegendRangeStringsFont  = new RgFont();
            result.LegendTitleFont.Size = 12;    
            result.LegendSubtitleFont.Size = 10;
            result.LegendRangeStringsFont.Size = 8;
            result.LegendTitle = "";
            result.LegendSubtitle = "";
            result.Ranges = new Range[0];
            result.Heights = new float[0];
            result.LegendColumns = 1;
            result.LegendRangeStrings = new String[0];
            result.ShowLegendObjectCounts = false;
            result.UseDefaultLegendText = true;

            return result;
        }

        /// <summary>
        /// Works like SimplePresentationDescription.DeepClone. A null Ranges, Heights or
        /// legend-string array in the source leaves the empty array from CreateDefault in the copy,
        /// and the obsolete fonts stay as CreateDefault made them.
        /// </summary>
        public PrismPresentationDescription DeepClone()
        {
            PrismPresentationDescription result = PrismPresentationDescription.CreateDefault();
            result.ColumnKey = this.ColumnKey;
            result.RangeBoundsMode = this.RangeBoundsMode;
            if (this.Ranges != null)
            {
                result.Ranges = new Range[this.Ranges.Length];
                for (int i = 0; i < result.Ranges.Length; ++i)
                    result.Ranges[i] = this.Ranges[i].DeepClone();
            }
            if (this.Heights != null)
            {
                result.Heights = new float[this.Heights.Length];
                for (int i = 0; i < result.Heights.Length; ++i)
                    result.Heights[i] = this.Heights[i];
            }
            result.LegendTitle = this.LegendTitle;
            result.LegendSubtitle = this.LegendSubtitle;
            if (this.LegendRangeStrings != null)
            {
                result.LegendRangeStrings = new String[this.LegendRangeStrings.Length];
                for (int i = 0; i < result.LegendRangeStrings.Length; ++i)
                    result.LegendRangeStrings[i] = this.LegendRangeStrings[i];
            }
            result.UseDefaultLegendText = this.UseDefaultLegendText;
            result.ShowLegendObjectCounts = this.ShowLegendObjectCounts;
            result.LegendColumns = this.LegendColumns;
            return result;
        }

        /// <summary>
        /// Delegates to the typed Equals, so == and Equals give the same answer.
        /// </summary>
        public static bool operator ==(PrismPresentationDescription left, PrismPresentationDescription right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(PrismPresentationDescription left, PrismPresentationDescription right)
        {
            return !(left == right);
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is PrismPresentationDescription))
                return false;
            return Equals((PrismPresentationDescription) obj);
        }

        /// <summary>
        /// Follows the same member-by-member rules as SimplePresentationDescription.Equals, with
        /// Heights checked between Ranges and the legend text. A length mismatch, or any differing
        /// height, returns false.
        /// </summary>
        public bool Equals(PrismPresentationDescription other)
        {
            if (this.ColumnKey != other.ColumnKey)
                return false;
            if (this.RangeBoundsMode != other.RangeBoundsMode)
                return false;
            if (this.Ranges == null && other.Ranges != null)
                return false;
            if (this.Ranges != null && other.Ranges == null)
                return false;
            if (this.Ranges != null && other.Ranges != null)
            {    
                if (this.Ranges.Length != other.Ranges.Length)
                    return false;
                for (int i = 0; i < this.Ranges.Length; ++i)
                {
                    if (!this.Ranges[i].MembersEqual(other.Ranges[i]))
                        return false;
                }
            }
            if (this.Heights == null && other.Heights != null)
                return false;
            if (this.Heights != null && other.Heights == null)
                return false;
            if (this.Heights != null && other.Heights != null)
            {
                if (this.Heights.Length != other.Heights.Length)
                    return false;
                // Exact float comparison: heights 2.0f and 2.5f differ, and so do any two values
                // that are not bit-for-bit equal floats.
                for (int i = 0; i < this.Heights.Length; ++i)
                    if (this.Heights[i] != other.Heights[i])
                        return false;
            }
            if (this.LegendTitle != other.LegendTitle)
                return false;
            if (this.LegendSubtitle != other.LegendSubtitle)
                return false;
            if (this.LegendRangeStrings == null && other.LegendRangeStrings != null)
                return false;
            if (this.LegendRangeStrings != null && other.LegendRangeStrings == null)
                return false;
            if (this.LegendRangeStrings != null && other.LegendRangeStrings != null)
            {
                if (this.LegendRangeStrings.Length != other.LegendRangeStrings.Length)
                    return false;
                for (int i = 0; i < this.LegendRangeStrings.Length; ++i)
                    if (this.LegendRangeStrings[i] != other.LegendRangeStrings[i])
                        return false;
            }
            if (this.UseDefaultLegendText != other.UseDefaultLegendText)
                return false;
            if (this.ShowLegendObjectCounts != other.ShowLegendObjectCounts)
                return false;
            if (this.LegendColumns != other.LegendColumns)
                return false;
            return true;
        }
    }

    /// <summary>
    /// Contains the information required to draw a chart presentation for map objects.
    /// </summary>
    [Serializable]
    public struct ChartDescription
    {
        public ChartType Type;
        public bool SingleObjects;
        public String[] ColumnKeys;
        public String ObjectNameColumnKey;
        /// <summary>
        /// DeepClone clones these per element, and Equals matches them with MembersEqual; Symbols
        /// is handled the same way.
        /// </summary>
        public RgBrush[] Brushes;
        public RgSymbol[] Symbols;
        public float MaximumChartSize;
        public ChartCompareType CompareType;
        public float UnitsPerCube;
        public System.Drawing.ContentAlignment Alignment;
        public ChartFaceDirection FaceDirection;
        public ChartLabelType LabelType;
        public ChartLabelPosition LabelPosition;
        public ChartLabelType XAxisLabelType;
      
        public RgFont LabelFont;
        public float LabelAngle;
        [Obsolete("This setting is no longer evaluated.")]
        public bool ScaleFontWithChart;
        public bool DrawBase;
        public bool DrawYAxis;
        public float ExplosionFactor;
        public String[] LegendColumnCaptions;

        /// <summary>
        /// Returns a 2D pie chart description with empty column-key, brush, symbol and caption
        /// arrays. It sets a label font of size 8, no labels, labels to the right, upward facing,
        /// centred alignment, compare type InRow, maximum chart size 5 and units per cube 0.
        /// </summary>
        public static ChartDescription CreateDefault()
        {
            ChartDescription result = new ChartDescription();

            result.Alignment = ContentAlignment.MiddleCenter;
            result.Brushes = new RgBrush[0];
            result.ColumnKeys = new String[0];
            result.CompareType = ChartCompareType.InRow;
            result.DrawBase = false;
            result.DrawYAxis = false;
            result.ExplosionFactor = 0;
            result.FaceDirection = ChartFaceDirection.Up;
            result.LabelAngle = 0;

            result.LabelFont = new SymeLor.GeoMarketing.Api.RgFont();
            result.LabelFont.Size = 8.0F;
            result.LabelPosition = ChartLabelPosition.Right;
            result.LabelType = ChartLabelType.None;
            result.LegendColumnCaptions = new String[0];
            result.MaximumChartSize = 5;
            result.ObjectNameColumnKey = "-2147483648";
            result.SingleObjects = false;
            result.XAxisLabelType = ChartLabelType.None;
            result.ScaleFontWithChart = true;
            result.Symbols = new RgSymbol[0];
            result.Type = Api.ChartType.Pie2D;
            result.UnitsPerCube = 0F;

            return result;
        }
        /// <summary>
        /// Starts from CreateDefault, but unlike the range descriptions it explicitly assigns null
        /// when a source array or the label font is null, so null members stay null in the copy.
        /// Brushes, symbols and the label font are cloned; column keys and captions go into new
        /// arrays holding the same strings.
        /// </summary>
        public ChartDescription DeepClone()
        {
            ChartDescription result = ChartDescription.CreateDefault();
            result.Type = this.Type;
            result.SingleObjects = this.SingleObjects;
            if (this.ColumnKeys != null)
            {
                result.ColumnKeys = new String[this.ColumnKeys.Length];
                // CopyTo fills the new array from index 0; the strings themselves are immutable,
                // so sharing them leaves the copy independent.
                this.ColumnKeys.CopyTo(result.ColumnKeys, 0);
            }
            else
                result.ColumnKeys = null;

            // Each brush is cloned through Clone and cast back, so the copy's brushes are separate
            // objects from the source's.
            if (this.Brushes != null)
            {
                result.Brushes = new RgBrush[this.Brushes.Length];
                for (int i = 0; i < result.Brushes.Length; ++i)
                    result.Brushes[i] = (RgBrush) this.Brushes[i].Clone();
            }
            else
                result.Brushes = null;
            if (this.Symbols != null)
            {
                result.Symbols = new RgSymbol[this.Symbols.Length];
                for (int i = 0; i < result.Symbols.Length; ++i)
                    result.Symbols[i] = (RgSymbol) this.Symbols[i].Clone();
            }
            else
                result.Symbols = null;
            result.MaximumChartSize = this.MaximumChartSize;
            result.CompareType = this.CompareType;
            result.UnitsPerCube = this.UnitsPerCube;
            result.Alignment = this.Alignment;
            result.FaceDirection = this.FaceDirection;
            result.LabelType = this.LabelType;
            result.LabelPosition = this.LabelPosition;
            result.XAxisLabelType = this.XAxisLabelType;
            result.ObjectNameColumnKey = this.ObjectNameColumnKey;
            if (this.LabelFont == null)
                result.LabelFont = null;
            else
                result.LabelFont = (RgFont) this.LabelFont.Clone();
            result.LabelAngle = this.LabelAngle;
            result.ScaleFontWithChart = this.ScaleFontWithChart;
            result.DrawBase = this.DrawBase;
            result.DrawYAxis = this.DrawYAxis;
            result.ExplosionFactor = this.ExplosionFactor;
            if (this.LegendColumnCaptions != null)
            {
                result.LegendColumnCaptions = new String[this.LegendColumnCaptions.Length];
                for (int i = 0; i < result.LegendColumnCaptions.Length; ++i)
                    result.LegendColumnCaptions[i] = this.LegendColumnCaptions[i];
            }
            else
                result.LegendColumnCaptions = null;
            return result;
        }

        public static bool operator ==(ChartDescription left, ChartDescription right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(ChartDescription left, ChartDescription right)
        {
            return !(left == right);
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is ChartDescription))
                return false;
            return Equals((ChartDescription) obj);
        }

        /// <summary>
        /// Checks the type, object mode, column keys, name key, brushes and symbols first, then the
        /// layout settings, the label font, the angle and the legend captions, returning false at
        /// the first difference. Every array follows the null, length and element rules used
        /// elsewhere in this file.
        /// </summary>
        public bool Equals(ChartDescription other)
        {
            if (this.Type != other.Type)
                return false;
            if (this.SingleObjects != other.SingleObjects)
                return false;
            // A null ColumnKeys against an empty one counts as a difference, just as in the range
            // descriptions.
            if (this.ColumnKeys == null && other.ColumnKeys != null || this.ColumnKeys != null && other.ColumnKeys == null)
                return false;
            if (this.ColumnKeys != null && other.ColumnKeys != null)
            {    
                if (this.ColumnKeys.Length != other.ColumnKeys.Length)
                    return false;
                for (int i = 0; i < this.ColumnKeys.Length; ++i)
                {
                    if (this.ColumnKeys[i] != other.ColumnKeys[i])
                        return false;
                }
            }
            if (this.ObjectNameColumnKey != other.ObjectNameColumnKey)
                return false;
            if (this.Brushes == null && other.Brushes != null || this.Brushes != null && other.Brushes == null)
                return false;
            if (this.Brushes != null && other.Brushes != null)
            {    
                if (this.Brushes.Length != other.Brushes.Length)
                    return false;
                for (int i = 0; i < this.Brushes.Length; ++i)
                {
                    if (!this.Brushes[i].MembersEqual(other.Brushes[i]))
                        return false;
                }
            }
            if (this.Symbols == null && other.Symbols != null || this.Symbols != null && other.Symbols == null)
                return false;
            if (this.Symbols != null && other.Symbols != null)
            {    
                if (this.Symbols.Length != other.Symbols.Length)
                    return false;
                for (int i = 0; i < this.Symbols.Length; ++i)
                {
                    if (!this.Symbols[i].MembersEqual(other.Symbols[i]))
                        return false;
                }
            }
            // MaximumChartSize, UnitsPerCube, LabelAngle and ExplosionFactor are all compared as
            // exact floats, with no tolerance.
            if (this.MaximumChartSize != other.MaximumChartSize)
                return false;
            if (this.CompareType != other.CompareType)
                return false;
            if (this.UnitsPerCube != other.UnitsPerCube)
                return false;
            if (this.Alignment != other.Alignment)
                return false;
            if (this.FaceDirection != other.FaceDirection)
                return false;
            if (this.LabelType != other.LabelType)
                return false;
            if (this.LabelPosition != other.LabelPosition)
                return false;
            if (this.XAxisLabelType != other.XAxisLabelType)
                return false;
            // Label font: both null counts as equal, exactly one null as a difference, otherwise
            // MembersEqual decides.
            if (this.LabelFont == null && other.LabelFont != null || this.LabelFont != null && other.LabelFont == null)
                return false;
            if (this.LabelFont != null && other.LabelFont != null && !this.LabelFont.MembersEqual(other.LabelFont))
                return false;
            if (this.LabelAngle != other.LabelAngle)
                return false;
            if (this.DrawBase != other.DrawBase)
                return false;
            if (this.DrawYAxis != other.DrawYAxis)
                return false;
            if (this.ExplosionFactor != other.ExplosionFactor)
                return false;
            // Captions follow the same null and length rules as the other arrays; a null caption
            // array against an empty one returns false.
            if (this.LegendColumnCaptions == null && other.LegendColumnCaptions != null || 
                this.LegendColumnCaptions != null && other.LegendColumnCaptions == null)
                return false;
            if (this.LegendColumnCaptions != null && other.LegendColumnCaptions != null)
            {
                if (this.LegendColumnCaptions.Length != other.LegendColumnCaptions.Length)
                    return false;
                for (int i = 0; i < this.LegendColumnCaptions.Length; ++i)
                    if (this.LegendColumnCaptions[i] != other.LegendColumnCaptions[i])
                        return false;
            }
            return true;
        }
    }
}
