/*
 * Four serializable value types each bundle the settings for one map presentation: pictograms, a
 * 3D symbol portfolio driven by separate symbol, color and size columns, a Delaunay grid, and
 * flows. Each also holds its legend text. Every type follows the same pattern. CreateDefault fills
 * arrays with empty arrays and sets starting values. DeepClone starts from CreateDefault,
 * overwrites fields from the source and reallocates each non-null array, cloning RgSymbol, Range
 * and RgBrush elements through their own DeepClone. The typed Equals walks the fields and returns
 * false at the first difference; == and != route through it. GetHashCode mixes only fields that
 * Equals also compares, so equal values hash alike. Assigning one struct to another copies the
 * array references, not the arrays, which is what DeepClone avoids.
 */
using SymeLor.GeoMarketing.Interfaces;
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// Sequential layout keeps the fields in declaration order and Serializable admits the struct
    /// to binary serialization, so reordering, adding or renaming fields changes both the layout
    /// and the serialized shape.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    [Serializable]
    public struct PictogramPresentationDescription
    {
        //key of the geotable column(s) (!! not caption !!)
        public string[] ColumnKeys;
        /// <summary>
        /// DeepClone copies each entry with RgSymbol.DeepClone, and Equals compares entries
        /// pairwise with MembersEqual rather than by reference, so the two arrays must line up
        /// index by index to count as equal.
        /// </summary>
        public RgSymbol[] Symbols;
        /// <summary>
        /// Defaults to true in CreateDefault and is the last of the four inputs mixed into
        /// GetHashCode.
        /// </summary>
        public bool DrawObjectOutlines;
        public bool DrawTransparent;
        public bool AlignPictograms;
        /// <summary>
        /// Defaults to MiddleCenter; Equals compares the enum value directly.
        /// </summary>
        public ContentAlignment Alignment;
        public string LegendTitle;
        public string LegendSubtitle;
        /// <summary>
        /// Copied element by element in DeepClone; strings are immutable, so sharing each element
        /// reference still leaves the clone independent.
        /// </summary>
        public string[] LegendPictogramCaptions;
        public bool UseDefaultLegendText;
        public bool ShowLegendObjectCounts;
        /// <summary>
        /// Defaults to 1 and seeds the hash in GetHashCode, so it also decides which hash bucket a
        /// description lands in.
        /// </summary>
        public int LegendColumns;

        /// <summary>
        /// CreateDefault gives the three obsolete fonts sizes 12, 10 and 8, but DeepClone never
        /// copies them and Equals never compares them. A clone therefore carries those default
        /// fonts, and two descriptions that differ only in fonts compare equal.
        /// </summary>
        [Obsolete("Set formatting directly on MapLegendElement.")]
        public RgFont LegendTitleFont;
        [Obsolete("Set formatting directly on MapLegendElement.")]
        public RgFont LegendSubtitleFont;
        [Obsolete("Set formatting directly on MapLegendElement.")]
        public RgFont LegendPictogramCaptionsFont;

        /// <summary>
        /// Unlike default(PictogramPresentationDescription), whose arrays and strings are all null,
        /// this result has empty arrays and empty legend strings. Equals treats null and empty as
        /// different, so a zeroed struct and a CreateDefault struct do not compare equal.
        /// </summary>
        public static PictogramPresentationDescription CreateDefault()
        {
            PictogramPresentationDescription d = new PictogramPresentationDescription();
            d.ColumnKeys = new string[0];
            d.Symbols = new RgSymbol[0];
            d.DrawObjectOutlines = true;
            d.DrawTransparent = true;
            d.AlignPictograms = false;
            d.Alignment = ContentAlignment.MiddleCenter;
            d.LegendTitle = "";
            d.LegendSubtitle = "";
            d.LegendPictogramCaptions = new string[0];
            d.UseDefaultLegendText = true;
            d.ShowLegendObjectCounts = false;
            d.LegendColumns = 1;
            d.LegendTitleFont = new RgFont();
            d.LegendSubtitleFont = new RgFont();
            d.LegendPictogramCaptionsFont = new RgFont();
            d.LegendTitleFont.Size = 12;
            d.LegendSubtitleFont.Size = 10;
            d.LegendPictogramCaptionsFont.Size = 8;
            return d;
        }

        /// <summary>
        /// Starting from CreateDefault means every field not overwritten below keeps its default. A
        /// non-null source array is reallocated with the same length and refilled. A null source
        /// array leaves the clone holding CreateDefault's empty array instead of null, so the clone
        /// and its source then differ under Equals.
        /// </summary>
        public PictogramPresentationDescription DeepClone()
        {
            PictogramPresentationDescription descriptionNew = CreateDefault();
            if (ColumnKeys != null)
            {
                descriptionNew.ColumnKeys = new string[ColumnKeys.Length];
                for (int i = 0; i < ColumnKeys.Length; i++)
                {
                    // Copying the string reference is enough here because strings cannot be
                    // changed in place.
                    descriptionNew.ColumnKeys[i] = ColumnKeys[i];
                }
            }

            if (Symbols != null)
            {
                descriptionNew.Symbols = new RgSymbol[Symbols.Length];
                for (int i = 0; i < Symbols.Length; i++)
                {
                    // Each symbol gets its own copy, so changing a symbol on the clone does not
                    // reach the source's array.
                    descriptionNew.Symbols[i] = Symbols[i].DeepClone();
                }
            }

            descriptionNew.DrawObjectOutlines = DrawObjectOutlines;
            descriptionNew.DrawTransparent = DrawTransparent;
            descriptionNew.AlignPictograms = AlignPictograms;
            descriptionNew.Alignment = Alignment;
            descriptionNew.LegendTitle = LegendTitle;
            descriptionNew.LegendSubtitle = LegendSubtitle;

            if (LegendPictogramCaptions != null)
            {
                descriptionNew.LegendPictogramCaptions = new string[LegendPictogramCaptions.Length];
                for (int i = 0; i < LegendPictogramCaptions.Length; i++)
                {
                    descriptionNew.LegendPictogramCaptions[i] = LegendPictogramCaptions[i];
                }
            }

            descriptionNew.UseDefaultLegendText = UseDefaultLegendText;
            descriptionNew.ShowLegendObjectCounts = ShowLegendObjectCounts;
            descriptionNew.LegendColumns = LegendColumns;
            return descriptionNew;
        }

        /// <summary>
        /// Both operands arrive as copies of the struct; the operator defers to the typed Equals so
        /// equality is defined in one place.
        /// </summary>
        public static bool operator ==(PictogramPresentationDescription left, PictogramPresentationDescription right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(PictogramPresentationDescription left, PictogramPresentationDescription right)
        {
            // Defined as the negation of ==, so the two operators can never disagree.
            return !(left == right);
        }

        /// <summary>
        /// Mixes LegendColumns, the ColumnKeys length, the LegendTitle hash and DrawObjectOutlines
        /// with the usual multiply-by-31 scheme. For example, with LegendColumns 1, an empty
        /// ColumnKeys, a null LegendTitle and DrawObjectOutlines true: 1, then 1*31+0 = 31, then
        /// 31*31+0 = 961, then 961*31+1 = 29792. Every input is also compared in Equals, which
        /// keeps equal descriptions on equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            // unchecked lets the repeated multiplications wrap around on overflow instead of
            // throwing, even when the project enables overflow checking.
            unchecked
            {
                int hash = LegendColumns;
                // A null array contributes -1 and an empty one 0, so null and empty hash apart,
                // just as Equals keeps them apart.
                hash = hash * 31 + (ColumnKeys == null ? -1 : ColumnKeys.Length);
                // A null title contributes 0; Equals compares titles by value, so equal titles
                // give equal string hashes here.
                hash = hash * 31 + (LegendTitle == null ? 0 : LegendTitle.GetHashCode());
                hash = hash * 31 + (DrawObjectOutlines ? 1 : 0);
                return hash;
            }
        }

        /// <summary>
        /// The is test fails for null and for any boxed type other than this struct. In that case
        /// the result is false; otherwise the value is unboxed and handed to the typed overload.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is PictogramPresentationDescription))
            {
                return false;
            }
            return Equals((PictogramPresentationDescription)obj);
        }

        /// <summary>
        /// Compares every field except the obsolete fonts and returns false at the first mismatch.
        /// Arrays are equal only when both are null, or when both are non-null with the same length
        /// and pairwise equal elements. A null array against an empty one counts as a difference.
        /// </summary>
        public bool Equals(PictogramPresentationDescription other)
        {
            if (ColumnKeys == null && other.ColumnKeys != null) { return false; }
            else if (ColumnKeys != null && other.ColumnKeys == null) { return false; }

            if (ColumnKeys != null && other.ColumnKeys != null)
            {
                if (ColumnKeys.Length != other.ColumnKeys.Length) { return false; }
                for (int i = 0; i < ColumnKeys.Length; i++)
                {
                    // The string != operator compares contents ordinally, so "Key" and "key"
                    // differ even though they may name the same column to a user.
                    if (ColumnKeys[i] != other.ColumnKeys[i]) { return false; }
                }
            }


            if (Symbols == null && other.Symbols != null) { return false; }
            else if (Symbols != null && other.Symbols == null) { return false; }

            if (Symbols != null && other.Symbols != null)
            {
                if (Symbols.Length != other.Symbols.Length) { return false; }
                for (int i = 0; i < Symbols.Length; i++)
                {
                    // Symbols are equal only when MembersEqual holds at every index, so the same
                    // symbols in a different order make the descriptions unequal.
                    if (!Symbols[i].MembersEqual(other.Symbols[i])) { return false; }
                }
            }

            if (DrawObjectOutlines != other.DrawObjectOutlines) { return false; }
            if (DrawTransparent != other.DrawTransparent) { return false; }
            if (AlignPictograms != other.AlignPictograms) { return false; }
            if (Alignment != other.Alignment) { return false; }
            // Null and an empty title are different here, even though both hash to values derived
            // the same way elsewhere in the struct only for null.
            if (LegendTitle != other.LegendTitle) { return false; }
            if (LegendSubtitle != other.LegendSubtitle) { return false; }

            if (LegendPictogramCaptions == null && other.LegendPictogramCaptions != null) { return false; }
            else if (LegendPictogramCaptions != null && other.LegendPictogramCaptions == null) { return false; }

            if (LegendPictogramCaptions != null && other.LegendPictogramCaptions != null)
            {
                if (LegendPictogramCaptions.Length != other.LegendPictogramCaptions.Length) { return false; }
                for (int i = 0; i < LegendPictogramCaptions.Length; i++)
                {
                    if (LegendPictogramCaptions[i] != other.LegendPictogramCaptions[i]) { return false; }
                }
            }

            if (ShowLegendObjectCounts != other.ShowLegendObjectCounts) { return false; }
            if (UseDefaultLegendText != other.UseDefaultLegendText) { return false; }
            if (LegendColumns != other.LegendColumns) { return false; }
            return true;
        }
    }





    //combine class for all parameters of GRP_Symbol_3D
    [StructLayout(LayoutKind.Sequential)]
    [Serializable]
    public struct Symbol3DPortfolioPresentationDescription
    {
        /// <summary>
        /// May be null. DeepClone and Equals both guard it, unlike the elements of the arrays
        /// below. CreateDefault builds a size 3 red symbol with UsesOriginalColor false and
        /// UsesVariableColor true.
        /// </summary>
        public RgSymbol DefaultSymbol;

        /// <summary>
        /// Symbol, color and size each have the same seven-part group. Each group holds a column
        /// key, a characteristics flag, a bounds mode, a Ranges array, a Values array, an output
        /// array (Symbols, Colors or Sizes) and a legend caption. DeepClone and Equals walk the
        /// three groups in this order.
        /// </summary>
        public string ColumnKey_Symbol;
        public bool UseCharacteristics_Symbol;
        public RangeBoundsMode RangeBoundsMode_Symbol;
        public Range[] Ranges_Symbol;
        /// <summary>
        /// DeepClone copies only the element references into a new array, so a mutable object
        /// stored here is shared by the source and the clone.
        /// </summary>
        public object[] Values_Symbol;
        public RgSymbol[] Symbols;
        public string LegendCaption_Symbol;

        public string ColumnKey_Color;
        public bool UseCharacteristics_Color;
        public RangeBoundsMode RangeBoundsMode_Color;
        public Range[] Ranges_Color;
        public object[] Values_Color;
        /// <summary>
        /// Compared with Color's own != operator, so two entries must match in more than their ARGB
        /// value to count as equal.
        /// </summary>
        public Color[] Colors;
        public string LegendCaption_Color;

        public string ColumnKey_Size;
        public bool UseCharacteristics_Size;
        public RangeBoundsMode RangeBoundsMode_Size;
        public Range[] Ranges_Size;
        public object[] Values_Size;
        /// <summary>
        /// Compared with float !=, so a NaN entry never equals anything, not even itself, and the
        /// description holding it is unequal to its own copy.
        /// </summary>
        public float[] Sizes;
        public string LegendCaption_Size;

        public bool DrawObjectOutlines;
        public bool DrawTransparent;
        public string LegendTitle;
        public string LegendSubtitle;
        public bool UseDefaultLegendText;
        public bool ShowLegendObjectCounts;

        /// <summary>
        /// CreateDefault gives these four obsolete fonts sizes 12, 10, 8 and 8. DeepClone never
        /// copies them and Equals never compares them, so a clone always has these defaults.
        /// </summary>
        [Obsolete("Set formatting directly on MapLegendElement.")]
        public RgFont LegendTitleFont;
        [Obsolete("Set formatting directly on MapLegendElement.")]
        public RgFont LegendSubtitleFont;
        [Obsolete("Set formatting directly on MapLegendElement.")]
        public RgFont LegendCaptionsFont;
        [Obsolete("Set formatting directly on MapLegendElement.")]
        public RgFont LegendItemFont;

        /// <summary>
        /// All three groups start out identical: the same column key string, no characteristics,
        /// GreaterA bounds, empty arrays and an empty caption. ShowLegendObjectCounts starts as
        /// true here, whereas the pictogram default starts it as false.
        /// </summary>
        public static Symbol3DPortfolioPresentationDescription CreateDefault()
        {
            Symbol3DPortfolioPresentationDescription d = new Symbol3DPortfolioPresentationDescription();
            // A new symbol is built on every call, so two default descriptions never share one
            // DefaultSymbol object.
            RgSymbol symbolNew = new RgSymbol();
            symbolNew.Size = 3;
            symbolNew.Color = Color.Red;
            symbolNew.UsesOriginalColor = false;
            symbolNew.UsesVariableColor = true;
            d.DefaultSymbol = symbolNew;

            d.ColumnKey_Symbol = "-2147483648";
            d.UseCharacteristics_Symbol = false;
            d.RangeBoundsMode_Symbol = RangeBoundsMode.GreaterA;
            d.Ranges_Symbol = new Range[0];
            d.Values_Symbol = new object[0];
            d.Symbols = new RgSymbol[0];
            d.LegendCaption_Symbol = "";

            d.ColumnKey_Color = "-2147483648";
            d.UseCharacteristics_Color = false;
            d.RangeBoundsMode_Color = RangeBoundsMode.GreaterA;
            d.Ranges_Color = new Range[0];
            d.Values_Color = new object[0];
            d.Colors = new Color[0];
            d.LegendCaption_Color = "";

            d.ColumnKey_Size = "-2147483648";
            d.UseCharacteristics_Size = false;
            d.RangeBoundsMode_Size = RangeBoundsMode.GreaterA;
            d.Ranges_Size = new Range[0];
            d.Values_Size = new object[0];
            d.Sizes = new float[0];
            d.LegendCaption_Size = "";

            d.DrawObjectOutlines = true;
            d.DrawTransparent = true;
            d.LegendTitle = "";
            d.LegendSubtitle = "";
            d.UseDefaultLegendText = true;
            d.ShowLegendObjectCounts = true;

            d.LegendTitleFont = new RgFont();
            d.LegendSubtitleFont = new RgFont();
            d.LegendCaptionsFont = new RgFont();
            d.LegendItemFont = new RgFont();
            d.LegendTitleFont.Size = 12;
            d.LegendSubtitleFont.Size = 10;
            d.LegendCaptionsFont.Size = 8;
            d.LegendItemFont.Size = 8;

            return d;
        }

        /// <summary>
        /// A null DefaultSymbol on the source leaves the clone with CreateDefault's red size 3
        /// symbol rather than null. Null arrays likewise come out as CreateDefault's empty arrays.
        /// Every other field is copied across, group by group.
        /// </summary>
        public Symbol3DPortfolioPresentationDescription DeepClone()
        {
            Symbol3DPortfolioPresentationDescription descriptionNew = CreateDefault();

            if (DefaultSymbol != null) { descriptionNew.DefaultSymbol = DefaultSymbol.DeepClone(); }
            descriptionNew.ColumnKey_Symbol = ColumnKey_Symbol;
            descriptionNew.UseCharacteristics_Symbol = UseCharacteristics_Symbol;
            descriptionNew.RangeBoundsMode_Symbol = RangeBoundsMode_Symbol;

            if (Ranges_Symbol != null)
            {
                descriptionNew.Ranges_Symbol = new Range[Ranges_Symbol.Length];
                // The loop runs to the new array's length, which was just set to the source
                // length, so both arrays are walked in step.
                for (int i = 0; i < descriptionNew.Ranges_Symbol.Length; i++)
                {
                    // Each Range is cloned through its own DeepClone, so bounds edited on the
                    // clone do not change the source's ranges.
                    descriptionNew.Ranges_Symbol[i] = Ranges_Symbol[i].DeepClone();
                }
            }

            if (Symbols != null)
            {
                descriptionNew.Symbols = new RgSymbol[Symbols.Length];
                for (int i = 0; i < descriptionNew.Symbols.Length; i++)
                {
                    descriptionNew.Symbols[i] = Symbols[i].DeepClone();
                }
            }

            if (Values_Symbol != null)
            {
                descriptionNew.Values_Symbol = new object[Values_Symbol.Length];
                for (int i = 0; i < descriptionNew.Values_Symbol.Length; i++)
                {
                    // Only references are copied: boxed numbers and strings stay effectively
                    // separate, but a mutable object placed here is shared by both descriptions.
                    descriptionNew.Values_Symbol[i] = Values_Symbol[i];
                }
            }

            descriptionNew.LegendCaption_Symbol = LegendCaption_Symbol;

            descriptionNew.ColumnKey_Color = ColumnKey_Color;
            descriptionNew.UseCharacteristics_Color = UseCharacteristics_Color;
            descriptionNew.RangeBoundsMode_Color = RangeBoundsMode_Color;

            if (Ranges_Color != null)
            {
                descriptionNew.Ranges_Color = new Range[Ranges_Color.Length];
                for (int i = 0; i < descriptionNew.Ranges_Color.Length; i++)
                {
                    descriptionNew.Ranges_Color[i] = Ranges_Color[i].DeepClone();
                }
            }

            if (Colors != null)
            {
                descriptionNew.Colors = new Color[Colors.Length];
                for (int i = 0; i < descriptionNew.Colors.Length; i++)
                {
                    // Color is a value type, so plain assignment already gives the clone its own
                    // copy.
                    descriptionNew.Colors[i] = Colors[i];
                }
            }

            if (Values_Color != null)
            {
                descriptionNew.Values_Color = new object[Values_Color.Length];
                for (int i = 0; i < descriptionNew.Values_Color.Length; i++)
                {
                    descriptionNew.Values_Color[i] = Values_Color[i];
                }
            }

            descriptionNew.LegendCaption_Color = LegendCaption_Color;

            descriptionNew.ColumnKey_Size = ColumnKey_Size;
            descriptionNew.UseCharacteristics_Size = UseCharacteristics_Size;
            descriptionNew.RangeBoundsMode_Size = RangeBoundsMode_Size;

            if (Ranges_Size != null)
            {
                descriptionNew.Ranges_Size = new Range[Ranges_Size.Length];
                for (int i = 0; i < descriptionNew.Ranges_Size.Length; i++)
                {
                    descriptionNew.Ranges_Size[i] = Ranges_Size[i].DeepClone();
                }
            }

            if (Sizes != null)
            {
                descriptionNew.Sizes = new float[Sizes.Length];
                for (int i = 0; i < descriptionNew.Sizes.Length; i++)
                {
                    // Floats are value types, so the element-wise copy fully separates the two
                    // arrays.
                    descriptionNew.Sizes[i] = Sizes[i];
                }
            }

            if (Values_Size != null)
            {
                descriptionNew.Values_Size = new object[Values_Size.Length];
                for (int i = 0; i < descriptionNew.Values_Size.Length; i++)
                {
                    descriptionNew.Values_Size[i] = Values_Size[i];
                }
            }

            descriptionNew.LegendCaption_Size = LegendCaption_Size;

            descriptionNew.DrawObjectOutlines = DrawObjectOutlines;
            descriptionNew.DrawTransparent = DrawTransparent;
            descriptionNew.LegendTitle = LegendTitle;
            descriptionNew.LegendSubtitle = LegendSubtitle;
            descriptionNew.UseDefaultLegendText = UseDefaultLegendText;
            descriptionNew.ShowLegendObjectCounts = ShowLegendObjectCounts;

            return descriptionNew;
        }

        public static bool operator ==(Symbol3DPortfolioPresentationDescription left, Symbol3DPortfolioPresentationDescription right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(Symbol3DPortfolioPresentationDescription left, Symbol3DPortfolioPresentationDescription right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Hashes only LegendTitle, so many descriptions share a hash, for example every
        /// description whose title is still the empty string from CreateDefault. Equals compares
        /// LegendTitle, so equal descriptions still hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return LegendTitle == null ? 0 : LegendTitle.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is Symbol3DPortfolioPresentationDescription))
            {
                return false;
            }
            return Equals((Symbol3DPortfolioPresentationDescription)obj);
        }

        /// <summary>
        /// Compares fields in the order DeepClone copies them and returns false at the first
        /// mismatch. Values_Symbol, Values_Color, Values_Size and the obsolete fonts are not
        /// compared, so descriptions that differ only there are equal.
        /// </summary>
        public bool Equals(Symbol3DPortfolioPresentationDescription other)
        {
            if (DefaultSymbol == null && other.DefaultSymbol != null) { return false; }
            if (DefaultSymbol != null && other.DefaultSymbol == null) { return false; }
            // Two null default symbols count as equal. One null and one set counts as different.
            // Two set symbols are compared with MembersEqual.
            if (DefaultSymbol != null && other.DefaultSymbol != null && !DefaultSymbol.MembersEqual(other.DefaultSymbol)) { return false; }

            if (ColumnKey_Symbol != other.ColumnKey_Symbol) { return false; }
            if (UseCharacteristics_Symbol != other.UseCharacteristics_Symbol) { return false; }
            if (RangeBoundsMode_Symbol != other.RangeBoundsMode_Symbol) { return false; }

            if (Ranges_Symbol == null && other.Ranges_Symbol != null) { return false; }
            else if (Ranges_Symbol != null && other.Ranges_Symbol == null) { return false; }

            if (Ranges_Symbol != null && other.Ranges_Symbol != null)
            {
                if (Ranges_Symbol.Length != other.Ranges_Symbol.Length) { return false; }
                for (int i = 0; i < Ranges_Symbol.Length; i++)
                {
                    // Ranges are compared pairwise with MembersEqual, so the same ranges listed in
                    // another order make the groups unequal.
                    if (!Ranges_Symbol[i].MembersEqual(other.Ranges_Symbol[i])) { return false; }
                }
            }

            if (Symbols == null && other.Symbols != null) { return false; }
            else if (Symbols != null && other.Symbols == null) { return false; }

            if (Symbols != null && other.Symbols != null)
            {
                if (Symbols.Length != other.Symbols.Length) { return false; }
                for (int i = 0; i < Symbols.Length; i++)
                {
                    if (!Symbols[i].MembersEqual(other.Symbols[i])) { return false; }
                }
            }
            if (LegendCaption_Symbol != other.LegendCaption_Symbol) { return false; }

            if (ColumnKey_Color != other.ColumnKey_Color) { return false; }
            if (UseCharacteristics_Color != other.UseCharacteristics_Color) { return false; }
            if (RangeBoundsMode_Color != other.RangeBoundsMode_Color) { return false; }

            if (Ranges_Color == null && other.Ranges_Color != null) { return false; }
            else if (Ranges_Color != null && other.Ranges_Color == null) { return false; }

            if (Ranges_Color != null && other.Ranges_Color != null)
            {
                if (Ranges_Color.Length != other.Ranges_Color.Length) { return false; }
                for (int i = 0; i < Ranges_Color.Length; i++)
                {
                    if (!Ranges_Color[i].MembersEqual(other.Ranges_Color[i])) { return false; }
                }
            }

            if (Colors == null && other.Colors != null) { return false; }
            else if (Colors != null && other.Colors == null) { return false; }

            if (Colors != null && other.Colors != null)
            {
                if (Colors.Length != other.Colors.Length) { return false; }
                for (int i = 0; i < Colors.Length; i++)
                {
                    // Color equality also looks at how the color was created, not just its
                    // channels. Color.Red and Color.FromArgb(255, 0, 0) share an ARGB value yet
                    // make this return false.
                    if (Colors[i] != other.Colors[i]) { return false; }
                }
            }
            if (LegendCaption_Color != other.LegendCaption_Color) { return false; }

            if (ColumnKey_Size != other.ColumnKey_Size) { return false; }
            if (UseCharacteristics_Size != other.UseCharacteristics_Size) { return false; }
            if (RangeBoundsMode_Size != other.RangeBoundsMode_Size) { return false; }

            if (Ranges_Size == null && other.Ranges_Size != null) { return false; }
            else if (Ranges_Size != null && other.Ranges_Size == null) { return false; }

            if (Ranges_Size != null && other.Ranges_Size != null)
            {
                if (Ranges_Size.Length != other.Ranges_Size.Length) { return false; }
                for (int i = 0; i < Ranges_Size.Length; i++)
                {
                    if (!Ranges_Size[i].MembersEqual(other.Ranges_Size[i])) { return false; }
                }
            }

            if (Sizes == null && other.Sizes != null) { return false; }
            else if (Sizes != null && other.Sizes == null) { return false; }

            if (Sizes != null && other.Sizes != null)
            {
                if (Sizes.Length != other.Sizes.Length) { return false; }
                for (int i = 0; i < Sizes.Length; i++)
                {
                    // Exact float comparison: 2.0f and a computed 1.9999999f differ even though
                    // both may display as 2.
                    if (Sizes[i] != other.Sizes[i]) { return false; }
                }
            }
            if (LegendCaption_Size != other.LegendCaption_Size) { return false; }

            if (DrawObjectOutlines != other.DrawObjectOutlines) { return false; }
            if (DrawTransparent != other.DrawTransparent) { return false; }
            // LegendTitle is the only hashed field, and comparing it here keeps GetHashCode
            // consistent with Equals.
            if (LegendTitle != other.LegendTitle) { return false; }
            if (LegendSubtitle != other.LegendSubtitle) { return false; }
            if (UseDefaultLegendText != other.UseDefaultLegendText) { return false; }
            if (ShowLegendObjectCounts != other.ShowLegendObjectCounts) { return false; }
            return true;
        }
    }



    //combine class for all parameters of GRP_Delaunay_Grid
    [StructLayout(LayoutKind.Sequential)]
    [Serializable]
    public struct DelaunayPresentationDescription
    {
        /// <summary>
        /// A single column key drives this presentation, unlike the three keys of the 3D portfolio;
        /// Equals checks it first.
        /// </summary>
        public string ColumnKey;
        public Range[] Ranges;
        public bool DrawObjects;
        public RangeBoundsMode RangeBoundsMode;
        /// <summary>
        /// Defaults to 0.15f. Equals compares it exactly, so a value read back from text or
        /// computed differently may not match even if it prints the same.
        /// </summary>
        public float MaxDistanceInKm;
        public string LegendTitle;
        public string LegendSubtitle;
        public string[] LegendRangeStrings;
        public bool UseDefaultLegendText;
        public int LegendColumns;
        public string[] CategoryCaptions;

        /// <summary>
        /// Bounds mode starts as SmallerA here, whereas each 3D portfolio group starts with
        /// GreaterA. DrawObjects starts false and LegendColumns 1.
        /// </summary>
        public static DelaunayPresentationDescription CreateDefault()
        {
            DelaunayPresentationDescription d = new DelaunayPresentationDescription();
            d.RangeBoundsMode = RangeBoundsMode.SmallerA;
            d.ColumnKey = "-2147483648";
            d.LegendTitle = "";
            d.LegendSubtitle = "";
            d.CategoryCaptions = new string[0];
            d.Ranges = new Range[0];
            d.LegendColumns = 1;
            d.LegendRangeStrings = new string[0];
            d.UseDefaultLegendText = true;
            d.MaxDistanceInKm = 0.15f;
            d.DrawObjects = false;
            return d;
        }

        /// <summary>
        /// Copies every field from the source. A null Ranges, LegendRangeStrings or
        /// CategoryCaptions array comes out as CreateDefault's empty array rather than null.
        /// </summary>
        public DelaunayPresentationDescription DeepClone()
        {
            DelaunayPresentationDescription descriptionNew = CreateDefault();

            descriptionNew.ColumnKey = ColumnKey;

            if (Ranges != null)
            {
                descriptionNew.Ranges = new Range[Ranges.Length];
                for (int i = 0; i < descriptionNew.Ranges.Length; i++)
                {
                    // Each Range is cloned through its own DeepClone, so the clone's bounds can
                    // change without touching the source.
                    descriptionNew.Ranges[i] = Ranges[i].DeepClone();
                }
            }

            descriptionNew.DrawObjects = DrawObjects;
            descriptionNew.RangeBoundsMode = RangeBoundsMode;
            descriptionNew.MaxDistanceInKm = MaxDistanceInKm;
            descriptionNew.LegendTitle = LegendTitle;
            descriptionNew.LegendSubtitle = LegendSubtitle;

            if (LegendRangeStrings != null)
            {
                descriptionNew.LegendRangeStrings = new string[LegendRangeStrings.Length];
                for (int i = 0; i < descriptionNew.LegendRangeStrings.Length; i++)
                {
                    // String elements are immutable, so copying their references gives an
                    // independent array.
                    descriptionNew.LegendRangeStrings[i] = LegendRangeStrings[i];
                }
            }

            descriptionNew.UseDefaultLegendText = UseDefaultLegendText;
            descriptionNew.LegendColumns = LegendColumns;

            if (CategoryCaptions != null)
            {
                descriptionNew.CategoryCaptions = new string[CategoryCaptions.Length];
                for (int i = 0; i < descriptionNew.CategoryCaptions.Length; i++)
                {
                    // Same element-wise copy as the legend strings above; the new array is the
                    // clone's own.
                    descriptionNew.CategoryCaptions[i] = CategoryCaptions[i];
                }
            }

            return descriptionNew;
        }

        public static bool operator ==(DelaunayPresentationDescription left, DelaunayPresentationDescription right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(DelaunayPresentationDescription left, DelaunayPresentationDescription right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Only LegendTitle feeds the hash. Equals compares it, so equal descriptions hash alike
        /// even though unequal ones often collide.
        /// </summary>
        public override int GetHashCode()
        {
            return LegendTitle == null ? 0 : LegendTitle.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is DelaunayPresentationDescription))
            {
                return false;
            }
            return Equals((DelaunayPresentationDescription)obj);
        }

        /// <summary>
        /// Compares every field and returns false at the first mismatch. LegendColumns is checked
        /// before UseDefaultLegendText, which is out of declaration order, but the result does not
        /// depend on the order.
        /// </summary>
        public bool Equals(DelaunayPresentationDescription other)
        {
            if (ColumnKey != other.ColumnKey) { return false; }

            if (Ranges == null && other.Ranges != null) { return false; }
            else if (Ranges != null && other.Ranges == null) { return false; }

            if (Ranges != null && other.Ranges != null)
            {
                if (Ranges.Length != other.Ranges.Length) { return false; }
                for (int i = 0; i < Ranges.Length; i++)
                {
                    if (!Ranges[i].MembersEqual(other.Ranges[i])) { return false; }
                }
            }
            if (DrawObjects != other.DrawObjects) { return false; }
            if (RangeBoundsMode != other.RangeBoundsMode) { return false; }
            // Exact float comparison; a NaN distance makes a description unequal even to its own
            // clone.
            if (MaxDistanceInKm != other.MaxDistanceInKm) { return false; }
            if (LegendTitle != other.LegendTitle) { return false; }
            if (LegendSubtitle != other.LegendSubtitle) { return false; }

            if (LegendRangeStrings == null && other.LegendRangeStrings != null) { return false; }
            else if (LegendRangeStrings != null && other.LegendRangeStrings == null) { return false; }

            if (LegendRangeStrings != null && other.LegendRangeStrings != null)
            {
                if (LegendRangeStrings.Length != other.LegendRangeStrings.Length) { return false; }
                for (int i = 0; i < LegendRangeStrings.Length; i++)
                {
                    if (LegendRangeStrings[i] != other.LegendRangeStrings[i]) { return false; }
                }
            }
            if (LegendColumns != other.LegendColumns) { return false; }


            if (UseDefaultLegendText != other.UseDefaultLegendText) { return false; }

            if (CategoryCaptions == null && other.CategoryCaptions != null) { return false; }
            else if (CategoryCaptions != null && other.CategoryCaptions == null) { return false; }

            if (CategoryCaptions != null && other.CategoryCaptions != null)
            {
                if (CategoryCaptions.Length != other.CategoryCaptions.Length) { return false; }
                for (int i = 0; i < CategoryCaptions.Length; i++)
                {
                    if (CategoryCaptions[i] != other.CategoryCaptions[i]) { return false; }
                }
            }
            return true;
        }
    }

    //combine class for all parameters of GRP_Flow
    [StructLayout(LayoutKind.Sequential)]
    [Serializable]
    public struct FlowPresentationDescription
    {
        /// <summary>
        /// Column that contains the locations as pipe-separated triples
        /// </summary>
        //location column must be a strCD or varCD-column with a special format:
        /// <example>X1|Y1|SearchTerm1;X2|Y2|SearchTerm1;X3|Y3|SearchTerm2;...</example>
        public string LocationColumnKey;

        /// <summary>
        /// Column that contains the name of the stream, i.e. value by that the values will 
        /// be grouped when showing the legend.
        /// </summary>
        public string StreamColumnKey;

        /// <summary>
        /// Layer where the data from the SourceColumnKey column comes from. Empty, if the
        /// values of the LocationColumnKey and the SourceColumnKey are from the same layer.
        /// </summary>
        /// <remarks>
        /// Introduced in v11.1.
        /// </remarks>
        public string SourceLayerKey;

        /// <summary>
        /// Column that contains the values that will be shown. This is theoretically optional,
        /// as with the old interface, but is practically always given.
        /// </summary>
        // column with the values: either as simple value column
        /// <example>Value</example> or as varCD column with value triples:
        /// <example>simple_value|ValueName|Source;other_value|OtherValueName|OtherSource;...</example>
        public string SourceColumnKey;

        /// <summary>
        /// The not managed font of the labels.
        /// 
        /// See remarks on <see cref="RgFont"/> class.
        /// </summary>
        public RgFont Font;

        /// <summary>
        /// An array of <see cref="RgBrush"/>es, one for each stream (see also StreamColumnKey).
        /// </summary>
        /// <remarks>
        /// Remark: There is no failsafe on this brushes array, i.e. when the number of the different strings in the
        /// column StreamColumnKey is greater than the amount of elements in this array, then not all
        /// streams will be drawn. 
        /// </remarks>
        public RgBrush[] Brushes;

        /// <summary>
        /// Filter for the (optional) different stored values per location. The number of different stored
        /// values per location (number of sources/SourceColumnKey) will be shown as a combined diagram at
        /// the different locations. This parameter gives the possibility to select a subset or only one of
        /// these sources, that will be shown in the map. To select all sources, fill this parameter with
        /// empty strings.
        /// 
        /// Introduced in v13.1.
        /// 
        /// The number of the elements in this array per se is not limited, but should not be larger than the
        /// number of elements in the Brushes array parameter.
        /// </summary>
        public object[] Values;

        /// <summary>
        /// Determines whether the flow should be drawn with arrows at the incoming parts (towards the center
        /// of all locations) or at the outgoing parts (away from the center).
        /// </summary>
        public bool ArrowsIncoming;

        /// <summary>
        /// Determines if the flow values should shown relative to all orderline per location (in percent) or
        /// absolute numbers.
        /// </summary>
        public bool ValuesAbsolute;

        /// <summary>
        /// Wheter to show the 'base' map colored or with the default black. (This means whether to call
        /// 'GRP_Flow' or 'GRP_Flow_noObjects'.)
        /// 
        /// Introduced in v13.1.
        /// </summary>
        public bool DrawObjects;

        /// <summary>
        /// Minimum size of the merged diagram symbols at all locations in points (72 points = 1 Inch). Set to
        /// -1 to scale the diagram sizes to the amount of the values.
        /// </summary>
        public float MinimumLabelSize;


        /// <summary>
        /// The title of the legend (rendered in the size given by the LegendTitleFont member).
        /// </summary>
        public string LegendTitle;

        /// <summary>
        /// The sub title of the legend (rendered in the size given by the LegendSubtitleFont member).
        /// </summary>
        public string LegendSubtitle;

        /// <summary>
        /// Determines whether the captions of the different streams in the legend should be autmatically used,
        /// i.e. the different values in the StreamColumnKey column or if some captions given by the
        /// LegendRangeStrings array should be used.
        /// </summary>
        public bool UseDefaultLegendText;

        /// <summary>
        /// Determines whether the legend phrases can be the number of the streams in the map.
        /// </summary>
        public bool ShowLegendObjectCounts;

        /// <summary>
        /// Determines whether the legend should have to be splited up in columns.
        /// </summary>
        public int LegendColumns;

        /// <summary>Determines whether the labels should be shown.</summary>
        /// <remarks>Introduced in v13.1.</remarks>
        public bool ShowLabels;

        /// <summary>
        /// Uses an object initializer. SourceLayerKey starts as an empty string while the three
        /// column keys share another default string. Font is a new RgFont with no size set, unlike
        /// the sized legend fonts in the other defaults.
        /// </summary>
        public static FlowPresentationDescription CreateDefault()
        {
            return new FlowPresentationDescription
            {
                LocationColumnKey = "-2147483648",
                StreamColumnKey = "-2147483648",
                SourceLayerKey = string.Empty,
                SourceColumnKey = "-2147483648",
                Font = new RgFont(),
                ArrowsIncoming = false,
                ValuesAbsolute = true,
                DrawObjects = true,
                MinimumLabelSize = -1,
                Brushes = new RgBrush[0],
                Values = new object[0],
                LegendTitle = string.Empty,
                LegendSubtitle = string.Empty,
                UseDefaultLegendText = true,
                ShowLegendObjectCounts = false,
                LegendColumns = 1,
                ShowLabels = true,
            };
        }
        /// <summary>
        /// Copies every field, including Font, the brushes and the values. As in the other structs,
        /// null arrays come out as CreateDefault's empty arrays.
        /// </summary>
        public FlowPresentationDescription DeepClone()
        {
            FlowPresentationDescription descriptionNew = CreateDefault();
            descriptionNew.LocationColumnKey = LocationColumnKey;
            descriptionNew.StreamColumnKey = StreamColumnKey;
            descriptionNew.SourceLayerKey = SourceLayerKey;
            descriptionNew.SourceColumnKey = SourceColumnKey;

            // Font is cloned unconditionally, while the arrays below are each guarded against
            // null.
            descriptionNew.Font = Font.DeepClone();

            if (Brushes != null)
            {
                descriptionNew.Brushes = new RgBrush[Brushes.Length];
                for (int i = 0; i < descriptionNew.Brushes.Length; i++)
                {
                    // Each brush is cloned through its own DeepClone, so editing a brush on the
                    // clone leaves the source's brushes unchanged.
                    descriptionNew.Brushes[i] = Brushes[i].DeepClone();
                }
            }

            if (Values != null)
            {
                descriptionNew.Values = new object[Values.Length];
                for (int i = 0; i < descriptionNew.Values.Length; i++)
                {
                    // Only references are copied, so a mutable object stored in Values is shared
                    // by the source and the clone.
                    descriptionNew.Values[i] = Values[i];
                }
            }

            descriptionNew.ArrowsIncoming = ArrowsIncoming;
            descriptionNew.ValuesAbsolute = ValuesAbsolute;
            descriptionNew.DrawObjects = DrawObjects;
            descriptionNew.MinimumLabelSize = MinimumLabelSize;

            descriptionNew.LegendTitle = LegendTitle;
            descriptionNew.LegendSubtitle = LegendSubtitle;
            descriptionNew.UseDefaultLegendText = UseDefaultLegendText;
            descriptionNew.ShowLegendObjectCounts = ShowLegendObjectCounts;
            descriptionNew.LegendColumns = LegendColumns;
            descriptionNew.ShowLabels = ShowLabels;

            return descriptionNew;
        }

        public static bool operator ==(FlowPresentationDescription left, FlowPresentationDescription right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(FlowPresentationDescription left, FlowPresentationDescription right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Hashes only LegendTitle, which Equals compares, so equal descriptions always share a
        /// hash.
        /// </summary>
        public override int GetHashCode()
        {
            return LegendTitle == null ? 0 : LegendTitle.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is FlowPresentationDescription))
            {
                return false;
            }
            return Equals((FlowPresentationDescription)obj);
        }

        /// <summary>
        /// Unlike the 3D portfolio, this comparison includes the Values array and the font, so
        /// every field takes part. It returns false at the first mismatch.
        /// </summary>
        public bool Equals(FlowPresentationDescription other)
        {
            if (LocationColumnKey != other.LocationColumnKey) { return false; }
            if (StreamColumnKey != other.StreamColumnKey) { return false; }
            if (SourceLayerKey != other.SourceLayerKey) { return false; }
            if (SourceColumnKey != other.SourceColumnKey) { return false; }

            // Font is compared member by member through MembersEqual, called on this instance's
            // Font.
            if (!Font.MembersEqual(other.Font)) { return false; }

            if (Brushes == null && other.Brushes != null) { return false; }
            else if (Brushes != null && other.Brushes == null) { return false; }

            if (Brushes != null && other.Brushes != null)
            {
                if (Brushes.Length != other.Brushes.Length) { return false; }
                for (int i = 0; i < Brushes.Length; i++)
                {
                    if (!Brushes[i].MembersEqual(other.Brushes[i])) { return false; }
                }
            }
            if (Values == null && other.Values != null) { return false; }
            else if (Values != null && other.Values == null) { return false; }

            if (Values != null && other.Values != null)
            {
                if (Values.Length != other.Values.Length) { return false; }
                for (int i = 0; i < Values.Length; i++)
                {
                    // object.Equals treats two nulls as equal and otherwise calls Equals on the
                    // first value. A boxed int 1 and a boxed long 1 therefore differ, because
                    // their types differ.
                    if (!object.Equals(Values[i], other.Values[i])) { return false; }
                }
            }
            if (ArrowsIncoming != other.ArrowsIncoming) { return false; }
            if (ValuesAbsolute != other.ValuesAbsolute) { return false; }
            if (DrawObjects != other.DrawObjects) { return false; }
            // Defaults to -1 and is compared exactly, so -1 and -1.0000001f count as different
            // settings.
            if (MinimumLabelSize != other.MinimumLabelSize) { return false; }

            if (LegendTitle != other.LegendTitle) { return false; }
            if (LegendSubtitle != other.LegendSubtitle) { return false; }
            if (ShowLegendObjectCounts != other.ShowLegendObjectCounts) { return false; }
            if (LegendColumns != other.LegendColumns) { return false; }
            if (UseDefaultLegendText != other.UseDefaultLegendText) { return false; }
            // ShowLabels is the last field checked; reaching the return below means every field
            // matched.
            if (ShowLabels != other.ShowLabels) { return false; }

            return true;
        }
    }
}
