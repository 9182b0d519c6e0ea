/*
 * Defines the plain value descriptions that say how a thematic map is drawn, one struct each for
 * charts, grids, two-axis portfolios, category characteristics and dot density. Each struct
 * follows the same pattern. CreateDefault fills in the starting values, and DeepClone begins from
 * CreateDefault and then overwrites fields with this instance's values. The == and != operators
 * route into a typed Equals that checks fields in a fixed order and returns false at the first
 * mismatch. Because these are structs holding arrays, plain assignment copies only the array
 * references, so two copies share and mutate the same arrays until DeepClone is used.
 */
using System;
using System.Drawing;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// Chart styling for a layer. CreateDefault and DeepClone give a usable starting point and an
    /// independent copy, and equality covers the chart list, the two drawing flags and the two
    /// legend strings.
    /// </summary>
    [Serializable]
    public struct ChartPresentationDescription
    {
        /// <summary>
        /// An array of ChartDescription. Struct assignment copies only this reference, so both
        /// copies see changes to the elements until DeepClone builds a new array.
        /// </summary>
        public ChartDescription[] ChartDescriptions;
        public bool DrawObjectOutlines;
        public bool DrawTransparent;
        public String LegendTitle;
        public String LegendSubtitle;
        /// <summary>
        /// Neither Equals nor GetHashCode reads this flag, so two descriptions that differ only
        /// here compare equal.
        /// </summary>
        public bool UseDefaultLegendItemStrings;

        /// <summary>
        /// CreateDefault still creates this font and the other two legend fonts and sizes them.
        /// DeepClone, Equals and GetHashCode never read them.
        /// </summary>
        [Obsolete("Set formatting directly on MapLegendElement.")]
        public RgFont LegendTitleFont;

        [Obsolete("Set formatting directly on MapLegendElement.")]
        public RgFont LegendSubtitleFont;

        [Obsolete("Set formatting directly on MapLegendElement.")]
        public RgFont LegendItemFont;

        /// <summary>
        /// Builds a description holding exactly one default ChartDescription, with outlines and
        /// transparency on and default legend item strings on. The legend title and subtitle are
        /// set to empty strings rather than left null, and the three obsolete fonts get sizes 12,
        /// 10 and 8.
        /// </summary>
        public static ChartPresentationDescription CreateDefault()
        {
            ChartPresentationDescription desc = new ChartPresentationDescription();
            desc.ChartDescriptions = new ChartDescription[1];
            desc.ChartDescriptions[0] = ChartDescription.CreateDefault();
            desc.DrawObjectOutlines = true;
            desc.DrawTransparent = true;
            desc.LegendTitleFont = new RgFont();
            desc.LegendSubtitleFont = new RgFont();
            desc.LegendItemFont = new RgFont();
            desc.LegendTitleFont.Size = 12;
            desc.LegendSubtitleFont.Size = 10;
            desc.LegendItemFont.Size = 8;
            desc.LegendTitle = "";
            desc.LegendSubtitle = "";
            desc.UseDefaultLegendItemStrings = true;
            return desc;
        }

        /// <summary>
        /// Starts from CreateDefault so the obsolete fonts of the clone are fresh default objects,
        /// then overwrites every field that Equals compares. Each chart is copied through
        /// ChartDescription.DeepClone, so a clone compares equal to its source and shares no chart
        /// array with it.
        /// </summary>
        public ChartPresentationDescription DeepClone()
        {
            ChartPresentationDescription clone = ChartPresentationDescription.CreateDefault();
            if (ChartDescriptions != null)
            {
                clone.ChartDescriptions = new ChartDescription[ChartDescriptions.Length];
                for (int i = 0; i < ChartDescriptions.Length; i++)
                    clone.ChartDescriptions[i] = ChartDescriptions[i].DeepClone();
            }
            else
            {
                // CreateDefault already put a one-element array here. Without resetting to null, a
                // source with no charts would clone into one chart and stop comparing equal to its
                // source.
                clone.ChartDescriptions = null;
            }

            // The legend strings are copied by reference, which is enough because .NET strings are
            // immutable.
            clone.DrawObjectOutlines = DrawObjectOutlines;
            clone.DrawTransparent = DrawTransparent;
            clone.LegendTitle = LegendTitle;
            clone.LegendSubtitle = LegendSubtitle;
            clone.UseDefaultLegendItemStrings = UseDefaultLegendItemStrings;

            return clone;
        }

        /// <summary>
        /// Forwards to the typed Equals, so == and Equals always agree. The != operator below is
        /// simply its negation.
        /// </summary>
        public static bool operator ==(ChartPresentationDescription left, ChartPresentationDescription right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(ChartPresentationDescription left, ChartPresentationDescription right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Mixes the chart count (−1 when the array is null) with the flags and legend strings
        /// using a multiply-by-31 chain. Individual charts are not hashed, which keeps the result
        /// consistent with Equals because equal descriptions always have equal counts. Example:
        /// null charts, both flags true and null strings give −1 → −1·31+1 = −30 → −30·31+1 = −929
        /// → −28799 → −892769. Large values wrap in the default unchecked context.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = ChartDescriptions == null ? -1 : ChartDescriptions.Length;
            hash = hash * 31 + DrawObjectOutlines.GetHashCode();
            hash = hash * 31 + DrawTransparent.GetHashCode();
            hash = hash * 31 + (LegendTitle == null ? 0 : LegendTitle.GetHashCode());
            hash = hash * 31 + (LegendSubtitle == null ? 0 : LegendSubtitle.GetHashCode());
            return hash;
        }

        /// <summary>
        /// A null or a different boxed type fails the is test and returns false. A matching box is
        /// unboxed and passed to the typed overload.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is ChartPresentationDescription))
                return false;
            return this.Equals((ChartPresentationDescription)obj);
        }

        /// <summary>
        /// Checks the chart arrays first, then the flags and the legend strings. Strings compare by
        /// value through string's == operator, and null equals only null.
        /// </summary>
        public bool Equals(ChartPresentationDescription other)
        {
            // One side null and the other not means unequal. Two nulls pass and skip the element
            // loop below.
            if ((this.ChartDescriptions != null && other.ChartDescriptions == null) ||
                (this.ChartDescriptions == null && other.ChartDescriptions != null))
                return false;
            if (this.ChartDescriptions != null && other.ChartDescriptions != null)
            {
                if (this.ChartDescriptions.Length != other.ChartDescriptions.Length)
                    return false;
                for (int i = 0; i < this.ChartDescriptions.Length; i++)
                {
                    // Compares each pair with ChartDescription's own != operator, in index order,
                    // so charts with the same contents in a different order are unequal.
                    if (this.ChartDescriptions[i] != other.ChartDescriptions[i])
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

            return true;
        }
    }

    /// <summary>
    /// Grid (raster) styling. A column key supplies the values, Ranges classify them, and the size,
    /// smoothing and height fields shape the cells. The legend fields carry the text shown for the
    /// grid.
    /// </summary>
    [Serializable]
    public struct GridPresentationDescription
    {
        public String ColumnKey;
        public RangeBoundsMode RangeBoundsMode;
        /// <summary>
        /// An array of Range that DeepClone copies element by element and Equals compares through
        /// Range.MembersEqual.
        /// </summary>
        public Range[] Ranges;
        public GridCalcMode CalcMode;
        public Size GridSize;
        public float Smoothing;
        public float Height;
        public bool DrawOutlines;
        public bool DrawEmptyCells;
        public String LegendTitle;
        public String LegendSubtitle;
        /// <summary>
        /// One string per legend entry. CreateDefault leaves this null, so an unset description and
        /// one with an empty array compare unequal.
        /// </summary>
        public String[] LegendRangeStrings;
        public bool UseDefaultLegendText;
        public int LegendColumns;

        [Obsolete("Set formatting directly on MapLegendElement.")]
        public RgFont LegendTitleFont;

        [Obsolete("Set formatting directly on MapLegendElement.")]
        public RgFont LegendSubtitleFont;

        [Obsolete("Set formatting directly on MapLegendElement.")]
        public RgFont LegendRangeStringsFont;

        /// <summary>
        /// Sets the column key, an empty range list, SmallerA bounds, ValueAtCenter calculation, a
        /// 100×100 grid size, zero smoothing and height, and both drawing flags on. LegendTitle,
        /// LegendSubtitle and LegendRangeStrings stay null, while LegendColumns and
        /// UseDefaultLegendText keep their zero and false defaults.
        /// </summary>
        public static GridPresentationDescription CreateDefault()
        {
            GridPresentationDescription gpd = new GridPresentationDescription();
            // The same literal key is used by the default of every keyed description in this file.
            // A description compares equal to a default one on this field only while the key is
            // left at exactly this string.
            gpd.ColumnKey = "-2147483648";
            gpd.Ranges = new Range[0];
            gpd.RangeBoundsMode = RangeBoundsMode.SmallerA;
            gpd.CalcMode = GridCalcMode.ValueAtCenter;
            gpd.GridSize = new Size(100, 100);
            gpd.Smoothing = 0;
            gpd.Height = 0;
            gpd.DrawOutlines = true;
            gpd.DrawEmptyCells = true;
            gpd.LegendTitleFont = new RgFont();
            gpd.LegendSubtitleFont = new RgFont();
            gpd.LegendRangeStringsFont = new RgFont();
            gpd.LegendTitleFont.Size = 12;
            gpd.LegendSubtitleFont.Size = 10;
            gpd.LegendRangeStringsFont.Size = 8;
            return gpd;
        }

        /// <summary>
        /// Begins from CreateDefault, then copies every field except the three obsolete fonts,
        /// which stay at their new default objects. Ranges are cloned one by one and
        /// LegendRangeStrings gets its own array, so changing the clone's arrays never touches the
        /// source.
        /// </summary>
        public GridPresentationDescription DeepClone()
        {
            GridPresentationDescription clone = GridPresentationDescription.CreateDefault();
            clone.ColumnKey = this.ColumnKey;
            clone.RangeBoundsMode = this.RangeBoundsMode;
            if (this.Ranges != null)
            {
                clone.Ranges = new Range[this.Ranges.Length];
                for (int i = 0; i < clone.Ranges.Length; i++)
                    clone.Ranges[i] = this.Ranges[i].DeepClone();
            }
            else
            {
                // Overrides the empty array from CreateDefault so that a null Ranges stays null
                // and the clone still passes the null checks in Equals.
                clone.Ranges = null;
            }
            clone.CalcMode = this.CalcMode;
            clone.GridSize = this.GridSize;
            clone.Smoothing = this.Smoothing;
            clone.Height = this.Height;
            clone.DrawOutlines = this.DrawOutlines;
            clone.DrawEmptyCells = this.DrawEmptyCells;
            clone.LegendTitle = this.LegendTitle;
            clone.LegendSubtitle = this.LegendSubtitle;
            // No else branch is needed because CreateDefault leaves this field null. The copy is
            // element by element into a new array, and the strings themselves can be shared
            // because they are immutable.
            if (this.LegendRangeStrings != null)
            {
                clone.LegendRangeStrings = new string[this.LegendRangeStrings.Length];
                for (int i = 0; i < clone.LegendRangeStrings.Length; i++)
                    clone.LegendRangeStrings[i] = this.LegendRangeStrings[i];
            }
            clone.UseDefaultLegendText = this.UseDefaultLegendText;
            clone.LegendColumns = this.LegendColumns;
            return clone;
        }

        public static bool operator ==(GridPresentationDescription left, GridPresentationDescription right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(GridPresentationDescription left, GridPresentationDescription right)
        {
            return !(left == right);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is GridPresentationDescription))
                return false;
            return this.Equals((GridPresentationDescription)obj);
        }

        /// <summary>
        /// Compares the key and bounds mode first, then the ranges, the calculation and shape
        /// fields, the flags, the legend strings and the column count. UseDefaultLegendText and the
        /// obsolete fonts are not compared.
        /// </summary>
        public bool Equals(GridPresentationDescription other)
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
                for (int i = 0; i < this.Ranges.Length; i++)
                {
                    // Ranges are compared element by element with MembersEqual, in order, after
                    // the lengths have matched.
                    if (!this.Ranges[i].MembersEqual(other.Ranges[i]))
                        return false;
                }
            }
            if (this.CalcMode != other.CalcMode)
                return false;
            if (this.GridSize != other.GridSize)
                return false;
            // Smoothing and Height are compared exactly as floats. A NaN in either field makes a
            // description unequal even to itself.
            if (this.Smoothing != other.Smoothing)
                return false;
            if (this.Height != other.Height)
                return false;
            if (this.DrawOutlines != other.DrawOutlines)
                return false;
            if (this.DrawEmptyCells != other.DrawEmptyCells)
                return false;
            if (this.LegendTitle != other.LegendTitle)
                return false;
            if (this.LegendSubtitle != other.LegendSubtitle)
                return false;
            if (this.LegendRangeStrings != null && other.LegendRangeStrings == null)
                return false;
            if (this.LegendRangeStrings == null && other.LegendRangeStrings != null)
                return false;
            if (this.LegendRangeStrings != null && other.LegendRangeStrings != null)
            {
                if (this.LegendRangeStrings.Length != other.LegendRangeStrings.Length)
                    return false;
                for (int i = 0; i < this.LegendRangeStrings.Length; i++)
                {
                    if (this.LegendRangeStrings[i] != other.LegendRangeStrings[i])
                        return false;
                }
            }
            if (this.LegendColumns != other.LegendColumns)
                return false;
            return true;
        }
    }

    /// <summary>
    /// Two-axis (bivariate) styling. One column is split into x classes and another into y classes,
    /// and each pair of an x class and a y class picks a brush, pen and symbol from the
    /// two-dimensional arrays. The legend fields label both axes.
    /// </summary>
    [Serializable]
    public struct PortfolioPresentationDescription
    {
        /// <summary>
        /// Both keys default to the same literal key string used by the other descriptions.
        /// </summary>
        public String xColumnKey;
        public String yColumnKey;
        public RangeBoundsMode xRangeBoundsMode;
        public RangeBoundsMode yRangeBoundsMode;
        /// <summary>
        /// The length of xLowValues and yLowValues is what GetBrushes, GetPens and GetSymbols take
        /// as the class count on each axis. The matching high arrays are cloned and compared the
        /// same way, but those methods never read them.
        /// </summary>
        public decimal[] xLowValues;
        public decimal[] yLowValues;
        public decimal[] xHighValues;
        public decimal[] yHighValues;
        /// <summary>
        /// Indexed [x, y], where the first dimension is the x class and the second is the y class.
        /// The getters below flatten these arrays in that order.
        /// </summary>
        public RgBrush[,] Brushes;
        public RgPen[,] Pens;
        public RgSymbol[,] Symbols;
        public bool DrawObjectOutlines;
        public bool DrawTransparent;
        [Obsolete("This parameter is now used in the AttributeSizingInfo structure")]
        public bool UseIndividualLineWidths;
        
        /// <summary>
        /// Copied by DeepClone but not compared by Equals.
        /// </summary>
        public bool UseDefaultLegendText;
        
        public String LegendTitle;
        public String LegendSubtitle;
        public String xLegendAxisCaption;
        public String yLegendAxisCaption;
        public bool ShowLegendObjectCounts;

        [Obsolete("Set formatting directly on MapLegendElement.")]
        public RgFont LegendTitleFont;

        [Obsolete("Set formatting directly on MapLegendElement.")]
        public RgFont LegendSubtitleFont;

        [Obsolete("Set formatting directly on MapLegendElement.")]
        public RgFont LegendAxisFont;

        [Obsolete("Set formatting directly on MapLegendElement.")]
        public RgFont LegendRangeStringsFont;

        /// <summary>
        /// Starts with empty value arrays and 0×0 style matrices, empty legend strings, object
        /// counts off and default legend text on. DrawObjectOutlines and DrawTransparent keep
        /// false, and the obsolete LegendAxisFont stays unset while the other three fonts are sized
        /// 12, 10 and 8.
        /// </summary>
        public static PortfolioPresentationDescription CreateDefault()
        {
            PortfolioPresentationDescription portfolioPresentationDescription = new PortfolioPresentationDescription();
            portfolioPresentationDescription.xColumnKey = "-2147483648";
            portfolioPresentationDescription.yColumnKey = "-2147483648";
            portfolioPresentationDescription.xRangeBoundsMode = RangeBoundsMode.SmallerA;
            portfolioPresentationDescription.yRangeBoundsMode = RangeBoundsMode.SmallerA;
            portfolioPresentationDescription.xLowValues = new decimal[] { };
            portfolioPresentationDescription.xHighValues = new decimal[] { };
            portfolioPresentationDescription.yLowValues = new decimal[] { };
            portfolioPresentationDescription.yHighValues = new decimal[] { };
            portfolioPresentationDescription.Brushes = new RgBrush[0, 0];
            portfolioPresentationDescription.Pens = new RgPen[0, 0];
            portfolioPresentationDescription.Symbols = new RgSymbol[0, 0];
            portfolioPresentationDescription.LegendTitleFont = new RgFont();
            portfolioPresentationDescription.LegendSubtitleFont = new RgFont();
            portfolioPresentationDescription.LegendRangeStringsFont = new RgFont();
            portfolioPresentationDescription.LegendTitleFont.Size = 12;
            portfolioPresentationDescription.LegendSubtitleFont.Size = 10;
            portfolioPresentationDescription.LegendRangeStringsFont.Size = 8;
            portfolioPresentationDescription.LegendTitle = "";
            portfolioPresentationDescription.LegendSubtitle = "";
            portfolioPresentationDescription.xLegendAxisCaption = "";
            portfolioPresentationDescription.yLegendAxisCaption = "";
            portfolioPresentationDescription.ShowLegendObjectCounts = false;
            portfolioPresentationDescription.UseDefaultLegendText = true;
            return portfolioPresentationDescription;
        }

        /// <summary>
        /// Copies every field that Equals reads, plus UseDefaultLegendText. The four value arrays
        /// are copied element by element, and the three style matrices are rebuilt with the
        /// source's dimensions and cloned cell by cell through each type's DeepClone.
        /// </summary>
        public PortfolioPresentationDescription DeepClone()
        {
            PortfolioPresentationDescription clone = PortfolioPresentationDescription.CreateDefault();
            clone.xColumnKey = this.xColumnKey;
            clone.yColumnKey = this.yColumnKey;
            clone.xRangeBoundsMode = this.xRangeBoundsMode;
            clone.yRangeBoundsMode = this.yRangeBoundsMode;
            // When a source array is null, this branch is skipped and the clone keeps the empty
            // array from CreateDefault. The same holds for the three other value arrays and for
            // the matrices below.
            if (this.xLowValues != null)
            {
                clone.xLowValues = new decimal[this.xLowValues.Length];
                for (int i = 0; i < clone.xLowValues.Length; i++)
                    clone.xLowValues[i] = this.xLowValues[i];
            }
            if (this.yLowValues != null)
            {
                clone.yLowValues = new decimal[this.yLowValues.Length];
                for (int i = 0; i < clone.yLowValues.Length; i++)
                    clone.yLowValues[i] = this.yLowValues[i];
            }
            if (this.xHighValues != null)
            {
                clone.xHighValues = new decimal[this.xHighValues.Length];
                for (int i = 0; i < clone.xHighValues.Length; i++)
                    clone.xHighValues[i] = this.xHighValues[i];
            }
            if (this.yHighValues != null)
            {
                clone.yHighValues = new decimal[this.yHighValues.Length];
                for (int i = 0; i < clone.yHighValues.Length; i++)
                    clone.yHighValues[i] = this.yHighValues[i];
            }
            // GetLength(0) and GetLength(1) read the actual bounds, so the clone has the same
            // shape even if it differs from the value-array lengths. An empty 0×0 matrix skips the
            // loops.
            if (this.Brushes != null)
            {
                int xLen = this.Brushes.GetLength(0);
                int yLen = this.Brushes.GetLength(1);
                clone.Brushes = new RgBrush[xLen, yLen];
                for (int x = 0; x < xLen; x++)
                    for (int y = 0; y < yLen; y++)
                        clone.Brushes[x, y] = this.Brushes[x, y].DeepClone();
            }
            if (this.Pens != null)
            {
                int xLen = this.Pens.GetLength(0);
                int yLen = this.Pens.GetLength(1);
                clone.Pens = new RgPen[xLen, yLen];
                for (int x = 0; x < xLen; x++)
                    for (int y = 0; y < yLen; y++)
                        clone.Pens[x, y] = this.Pens[x, y].DeepClone();
            }
            if (this.Symbols != null)
            {
                int xLen = this.Symbols.GetLength(0);
                int yLen = this.Symbols.GetLength(1);
                clone.Symbols = new RgSymbol[xLen, yLen];
                for (int x = 0; x < xLen; x++)
                    for (int y = 0; y < yLen; y++)
                        clone.Symbols[x, y] = this.Symbols[x, y].DeepClone();
            }
            // These flags and strings are plain copies. The strings are shared, which is enough
            // because they are immutable.
            clone.DrawObjectOutlines = this.DrawObjectOutlines;
            clone.DrawTransparent = this.DrawTransparent;
            clone.UseDefaultLegendText = this.UseDefaultLegendText;
            clone.LegendTitle = this.LegendTitle;
            clone.LegendSubtitle = this.LegendSubtitle;
            clone.xLegendAxisCaption = this.xLegendAxisCaption;
            clone.yLegendAxisCaption = this.yLegendAxisCaption;
            clone.ShowLegendObjectCounts = this.ShowLegendObjectCounts;
            return clone;
        }

        public static bool operator ==(PortfolioPresentationDescription left, PortfolioPresentationDescription right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(PortfolioPresentationDescription left, PortfolioPresentationDescription right)
        {
            return !(left == right);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is PortfolioPresentationDescription))
                return false;
            return this.Equals((PortfolioPresentationDescription)obj);
        }
            
        /// <summary>
        /// Checks the keys and bounds modes, then the four decimal arrays, then the three style
        /// matrices, and finally the flags and legend strings. Decimal comparison is by numeric
        /// value, so 1.0m equals 1.00m. UseDefaultLegendText and the fonts are not compared.
        /// </summary>
        public bool Equals(PortfolioPresentationDescription other)
        {
            if (this.xColumnKey != other.xColumnKey)
                return false;
            if (this.yColumnKey != other.yColumnKey)
                return false;
            if (this.xRangeBoundsMode != other.xRangeBoundsMode)
                return false;
            if (this.yRangeBoundsMode != other.yRangeBoundsMode)
                return false;
            if (this.xLowValues == null && other.xLowValues != null)
                return false;
            if (this.xLowValues != null && other.xLowValues == null)
                return false;
            if (this.xLowValues != null && other.xLowValues != null)
            {
                if (this.xLowValues.Length != other.xLowValues.Length)
                    return false;
                for (int i = 0; i < this.xLowValues.Length; i++)
                {
                    if (this.xLowValues[i] != other.xLowValues[i])
                        return false;
                }
            }
            if (this.yLowValues == null && other.yLowValues != null)
                return false;
            if (this.yLowValues != null && other.yLowValues == null)
                return false;
            if (this.yLowValues != null && other.yLowValues != null)
            {
                if (this.yLowValues.Length != other.yLowValues.Length)
                    return false;
                for (int i = 0; i < this.yLowValues.Length; i++)
                {
                    if (this.yLowValues[i] != other.yLowValues[i])
                        return false;
                }
            }
            if (this.xHighValues == null && other.xHighValues != null)
                return false;
            if (this.xHighValues != null && other.xHighValues == null)
                return false;
            if (this.xHighValues != null && other.xHighValues != null)
            {
                if (this.xHighValues.Length != other.xHighValues.Length)
                    return false;
                for (int i = 0; i < this.xHighValues.Length; i++)
                {
                    if (this.xHighValues[i] != other.xHighValues[i])
                        return false;
                }
            }
            if (this.yHighValues == null && other.yHighValues != null)
                return false;
            if (this.yHighValues != null && other.yHighValues == null)
                return false;
            if (this.yHighValues != null && other.yHighValues != null)
            {
                if (this.yHighValues.Length != other.yHighValues.Length)
                    return false;
                for (int i = 0; i < this.yHighValues.Length; i++)
                {
                    if (this.yHighValues[i] != other.yHighValues[i])
                        return false;
                }
            }
            // Matrices must match in both dimensions before any cell is read. A 2×3 and a 3×2
            // matrix are unequal even though they hold the same number of cells.
            if (this.Brushes == null && other.Brushes != null)
                return false;
            if (this.Brushes != null && other.Brushes == null)
                return false;
            if (this.Brushes != null && other.Brushes != null)
            {
                int xLen = this.Brushes.GetLength(0);
                int yLen = this.Brushes.GetLength(1);
                if (xLen != other.Brushes.GetLength(0))
                    return false;
                if (yLen != other.Brushes.GetLength(1))
                    return false;
                for (int x = 0; x < xLen; x++)
                {
                    for (int y = 0; y < yLen; y++)
                    {
                        if (!this.Brushes[x, y].MembersEqual(other.Brushes[x, y]))
                            return false;
                    }
                }
            }
            if (this.Pens == null && other.Pens != null)
                return false;
            if (this.Pens != null && other.Pens == null)
                return false;
            if (this.Pens != null && other.Pens != null)
            {
                int xLen = this.Pens.GetLength(0);
                int yLen = this.Pens.GetLength(1);
                if (xLen != other.Pens.GetLength(0))
                    return false;
                if (yLen != other.Pens.GetLength(1))
                    return false;
                for (int x = 0; x < xLen; x++)
                {
                    for (int y = 0; y < yLen; y++)
                    {
                        if (!this.Pens[x, y].MembersEqual(other.Pens[x, y]))
                            return false;
                    }
                }
            }
            if (this.Symbols == null && other.Symbols != null)
                return false;
            if (this.Symbols != null && other.Symbols == null)
                return false;
            if (this.Symbols != null && other.Symbols != null)
            {
                int xLen = this.Symbols.GetLength(0);
                int yLen = this.Symbols.GetLength(1);
                if (xLen != other.Symbols.GetLength(0))
                    return false;
                if (yLen != other.Symbols.GetLength(1))
                    return false;
                for (int x = 0; x < xLen; x++)
                {
                    for (int y = 0; y < yLen; y++)
                    {
                        if (!this.Symbols[x, y].MembersEqual(other.Symbols[x, y]))
                            return false;
                    }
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
            if (this.xLegendAxisCaption != other.xLegendAxisCaption)
                return false;
            if (this.yLegendAxisCaption != other.yLegendAxisCaption)
                return false;
            if (this.ShowLegendObjectCounts != other.ShowLegendObjectCounts)
                return false;
            return true;
        }

        /// <summary>
        /// Flattens the brush matrix in x-major order, so the cell [x, y] lands at index x·yLen +
        /// y. For example, with 2 x classes and 3 y classes the result has 6 entries, and
        /// Brushes[1, 0] goes to index 3. The sizes come from xLowValues and yLowValues, not from
        /// Brushes, so both arrays must be non-null and the matrix must be at least that large or
        /// indexing throws. The entries are not cloned.
        /// </summary>
        public RgBrush[] GetBrushes()
        {
            int xLen = this.xLowValues.Length;
            int yLen = this.yLowValues.Length;
            int index = 0;
            RgBrush[] retVal = new RgBrush[xLen * yLen];
            for (int x = 0; x < xLen; x++)
            {
                for (int y = 0; y < yLen; y++)
                {
                    retVal[index] = this.Brushes[x, y];
                    index++;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Same x-major flattening as GetBrushes, applied to Pens, with the same sizing taken from
        /// the two low-value arrays and the same bounds requirement.
        /// </summary>
        public RgPen[] GetPens()
        {
            int xLen = this.xLowValues.Length;
            int yLen = this.yLowValues.Length;
            int index = 0;
            RgPen[] retVal = new RgPen[xLen * yLen];
            for (int x = 0; x < xLen; x++)
            {
                for (int y = 0; y < yLen; y++)
                {
                    retVal[index] = this.Pens[x, y];
                    index++;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Same x-major flattening and sizing as GetBrushes, producing one symbol per pair of an x
        /// class and a y class.
        /// </summary>
        public RgSymbol[] GetSymbols()
        {
            int xLen = this.xLowValues.Length;
            int yLen = this.yLowValues.Length;
            int index = 0;
            RgSymbol[] retVal = new RgSymbol[xLen * yLen];
            for (int x = 0; x < xLen; x++)
            {
                for (int y = 0; y < yLen; y++)
                {
                    retVal[index] = this.Symbols[x, y];
                    index++;
                }
            }
            return retVal;
        }
    }

    /// <summary>
    /// Category styling. Each distinct value of one column gets its own brush, pen and symbol, and
    /// the legend can be laid out in several columns with optional object counts.
    /// </summary>
    [Serializable]
    public struct CharacteristicsPresentationDescription
    {
        public String ColumnKey;
        /// <summary>
        /// Held as object so any column type fits. DeepClone copies the references and not the
        /// objects behind them, and Equals does not compare them.
        /// </summary>
        public object[] Values;
        /// <summary>
        /// One-dimensional, unlike the Portfolio matrices. Equals compares each entry with
        /// MembersEqual at the same index.
        /// </summary>
        public RgBrush[] Brushes;
        public RgPen[] Pens;
        public RgSymbol[] Symbols;

        [Obsolete("This parameter is now used in the AttributeSizingInfo structure")]
        public bool UseIndividualLineWidths;
        public bool UseDefaultLegendText;
        public String LegendTitle;
        public String LegendSubtitle;
        public int LegendColumns;
        public bool ShowLegendObjectCounts;
        /// <summary>The attribute-sizing info the description was read with.</summary>
        public AttributeSizingInfo SizingInfo;
        /// <summary>Order of the values in the legend preview (GetPreviewData).</summary>
        public CategorySortMode SortMode;

        [Obsolete("Set formatting directly on MapLegendElement.")]
        public RgFont LegendTitleFont;

        [Obsolete("Set formatting directly on MapLegendElement.")]
        public RgFont LegendSubtitleFont;

        [Obsolete("Set formatting directly on MapLegendElement.")]
        public RgFont LegendValueStringsFont;

        /// <summary>
        /// Creates empty value and style arrays, one legend column, default legend text on and
        /// object counts on, with empty title and subtitle. SizingInfo and SortMode keep their type
        /// defaults.
        /// </summary>
        public static CharacteristicsPresentationDescription CreateDefault()
        {
            CharacteristicsPresentationDescription characteristicsPresentationDescription = new CharacteristicsPresentationDescription();               
            characteristicsPresentationDescription.ColumnKey = "-2147483648";
            characteristicsPresentationDescription.Values = new object[] { };
            characteristicsPresentationDescription.Brushes = new RgBrush[0];
            characteristicsPresentationDescription.Pens = new RgPen[0];
            characteristicsPresentationDescription.Symbols = new RgSymbol[0];
            characteristicsPresentationDescription.LegendTitleFont = new RgFont();
            characteristicsPresentationDescription.LegendSubtitleFont = new RgFont();
            characteristicsPresentationDescription.LegendValueStringsFont = new RgFont();
            characteristicsPresentationDescription.LegendTitleFont.Size = 12;
            characteristicsPresentationDescription.LegendSubtitleFont.Size = 10;
            characteristicsPresentationDescription.LegendValueStringsFont.Size = 8;
            characteristicsPresentationDescription.LegendTitle = "";
            characteristicsPresentationDescription.LegendSubtitle = "";
            characteristicsPresentationDescription.LegendColumns = 1;
            characteristicsPresentationDescription.UseDefaultLegendText = true;
            characteristicsPresentationDescription.ShowLegendObjectCounts = true;
            return characteristicsPresentationDescription;
        }

        /// <summary>
        /// Starts from CreateDefault and overwrites every field except the obsolete fonts. Styles
        /// are cloned per element, and SizingInfo is copied with plain assignment, so it shares
        /// anything that type holds by reference. A null source array leaves the empty default
        /// array in the clone.
        /// </summary>
        public CharacteristicsPresentationDescription DeepClone()
        {
            CharacteristicsPresentationDescription clone = CharacteristicsPresentationDescription.CreateDefault();
            clone.ColumnKey = this.ColumnKey;
            if(this.Values != null)
            {
                clone.Values = new object[this.Values.Length];
                // This is a shallow element copy: the new array holds the same value objects as
                // the source.
                for (int i = 0; i < clone.Values.Length; i++)
                    clone.Values[i] = this.Values[i];
            }
            if(this.Brushes != null)
            {
                clone.Brushes = new RgBrush[this.Brushes.Length];
                for (int i = 0; i < clone.Brushes.Length; i++)
                    clone.Brushes[i] = this.Brushes[i].DeepClone();
            }
            if(this.Pens != null)
            {
                clone.Pens = new RgPen[this.Pens.Length];
                for (int i = 0; i < clone.Pens.Length; i++)
                    clone.Pens[i] = this.Pens[i].DeepClone();
            }
            if(this.Symbols != null)
            {
                clone.Symbols = new RgSymbol[this.Symbols.Length];
                for (int i = 0; i < clone.Symbols.Length; i++)
                    clone.Symbols[i] = this.Symbols[i].DeepClone();
            }
            clone.UseDefaultLegendText = this.UseDefaultLegendText;
            clone.LegendTitle = this.LegendTitle;
            clone.LegendSubtitle = this.LegendSubtitle;
            clone.LegendColumns = this.LegendColumns;
            clone.ShowLegendObjectCounts = this.ShowLegendObjectCounts;
            clone.SizingInfo = this.SizingInfo;
            clone.SortMode = this.SortMode;
            return clone;
        }

        public static bool operator ==(CharacteristicsPresentationDescription left, CharacteristicsPresentationDescription right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(CharacteristicsPresentationDescription left, CharacteristicsPresentationDescription right)
        {
            return !(left == right);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is CharacteristicsPresentationDescription))
                return false;
            return this.Equals((CharacteristicsPresentationDescription)obj);
        }

        /// <summary>
        /// Compares the key, the three style arrays, the legend strings, the column count and the
        /// object-count flag. UseDefaultLegendText, SizingInfo, SortMode and the fonts do not
        /// affect the result.
        /// </summary>
        public bool Equals(CharacteristicsPresentationDescription other)
        {
            if (this.ColumnKey != other.ColumnKey)
                return false;
            // don't need to verify Values because ColumnKey matching implies value matching
            if ((this.Brushes != null && other.Brushes == null) ||
                (this.Brushes == null && other.Brushes != null))
                return false;
            if (this.Brushes != null && other.Brushes != null)
            {
                if (this.Brushes.Length != other.Brushes.Length)
                    return false;
                for (int i = 0; i < this.Brushes.Length; i++)
                {
                    if (!this.Brushes[i].MembersEqual(other.Brushes[i]))
                        return false;
                }
            }
            // Pens and Symbols follow the same pattern as Brushes: a null mismatch fails, then the
            // lengths must match, then each entry is compared with MembersEqual.
            if ((this.Pens != null && other.Pens == null) ||
                (this.Pens == null && other.Pens != null))
                return false;
            if (this.Pens != null && other.Pens != null)
            {
                if (this.Pens.Length != other.Pens.Length)
                    return false;
                for (int i = 0; i < this.Pens.Length; i++)
                {
                    if (!this.Pens[i].MembersEqual(other.Pens[i]))
                        return false;
                }
            }
            if ((this.Symbols != null && other.Symbols == null) ||
                (this.Symbols == null && other.Symbols != null))
                return false;
            if (this.Symbols != null && other.Symbols != null)
            {
                if (this.Symbols.Length != other.Symbols.Length)
                    return false;
                for (int i = 0; i < this.Symbols.Length; i++)
                {
                    if (!this.Symbols[i].MembersEqual(other.Symbols[i]))
                        return false;
                }
            }
            if (this.LegendTitle != other.LegendTitle)
                return false;
            if (this.LegendSubtitle != other.LegendSubtitle)
                return false;
            if (this.LegendColumns != other.LegendColumns)
                return false;
            if (this.ShowLegendObjectCounts != other.ShowLegendObjectCounts)
                return false;
            return true;
        }
    }

    /// <summary>
    /// Dot-density styling. Dots of one color and size are drawn, and UnitsPerDot relates the
    /// column value to the number of dots. The struct holds no arrays, so a plain struct copy
    /// already duplicates all fields except any fonts shared by reference.
    /// </summary>
    [Serializable]
    public struct DotDensityPresentationDescription
    {
        public String ColumnKey;
        public Color DotColor;
        public float DotSize;
        public float UnitsPerDot;
        public bool DrawObjectOutlines;
        public bool DrawTransparent;
        public String LegendTitle;
        public String LegendSubtitle;
        public String LegendItemString;
        public bool UseDefaultLegendText;

        [Obsolete("Set formatting directly on MapLegendElement.")]
        public RgFont LegendTitleFont;

        [Obsolete("Set formatting directly on MapLegendElement.")]
        public RgFont LegendSubtitleFont;

        [Obsolete("Set formatting directly on MapLegendElement.")]
        public RgFont LegendItemStringFont;

        /// <summary>
        /// Uses red dots of size 1 at one unit per dot, with outlines and transparency on, empty
        /// legend strings and default legend text on.
        /// </summary>
        public static DotDensityPresentationDescription CreateDefault()
        {
            DotDensityPresentationDescription dotDensityPresentationDescription = new DotDensityPresentationDescription();
            dotDensityPresentationDescription.ColumnKey = "-2147483648";
            dotDensityPresentationDescription.DotColor = Color.Red;
            dotDensityPresentationDescription.DotSize = 1;
            dotDensityPresentationDescription.UnitsPerDot = 1;
            dotDensityPresentationDescription.DrawObjectOutlines = true;
            dotDensityPresentationDescription.DrawTransparent = true;
            dotDensityPresentationDescription.LegendTitleFont = new RgFont();
            dotDensityPresentationDescription.LegendSubtitleFont = new RgFont();
            dotDensityPresentationDescription.LegendItemStringFont = new RgFont();
            dotDensityPresentationDescription.LegendTitleFont.Size = 12;
            dotDensityPresentationDescription.LegendSubtitleFont.Size = 10;
            dotDensityPresentationDescription.LegendItemStringFont.Size = 8;
            dotDensityPresentationDescription.LegendTitle = "";
            dotDensityPresentationDescription.LegendSubtitle = "";
            dotDensityPresentationDescription.LegendItemString = "";
            dotDensityPresentationDescription.UseDefaultLegendText = true;
            return dotDensityPresentationDescription;
        }

        /// <summary>
        /// Copies every non-font field one by one. The fonts are the fresh objects that
        /// CreateDefault builds.
        /// </summary>
        public DotDensityPresentationDescription DeepClone()
        {
            DotDensityPresentationDescription clone = DotDensityPresentationDescription.CreateDefault();
            clone.ColumnKey = this.ColumnKey;
            clone.DotColor = this.DotColor;
            clone.DotSize = this.DotSize;
            clone.UnitsPerDot = this.UnitsPerDot;
            clone.DrawObjectOutlines = this.DrawObjectOutlines;
            clone.DrawTransparent = this.DrawTransparent;
            clone.LegendTitle = this.LegendTitle;
            clone.LegendSubtitle = this.LegendSubtitle;
            clone.LegendItemString = this.LegendItemString;
            clone.UseDefaultLegendText = this.UseDefaultLegendText;
            return clone;
        }

        public static bool operator ==(DotDensityPresentationDescription left, DotDensityPresentationDescription right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(DotDensityPresentationDescription left, DotDensityPresentationDescription right)
        {
            return !(left == right);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is DotDensityPresentationDescription))
                return false;
            return this.Equals((DotDensityPresentationDescription)obj);
        }

        /// <summary>
        /// Compares every field except UseDefaultLegendText and the fonts. The float fields are
        /// compared exactly, so a NaN never matches.
        /// </summary>
        public bool Equals(DotDensityPresentationDescription other)
        {
            if (this.ColumnKey != other.ColumnKey)
                return false;
            // System.Drawing.Color equality also compares whether a color is named. Color.Red and
            // Color.FromArgb(255, 0, 0) therefore count as different here even though their
            // channels match.
            if (this.DotColor != other.DotColor)
                return false;
            if (this.DotSize != other.DotSize)
                return false;
            if (this.UnitsPerDot != other.UnitsPerDot)
                return false;
            if (this.DrawObjectOutlines != other.DrawObjectOutlines)
                return false;
            if (this.DrawTransparent != other.DrawTransparent)
                return false;
            if (this.LegendTitle != other.LegendTitle)
                return false;
            if (this.LegendSubtitle != other.LegendSubtitle)
                return false;
            if (this.LegendItemString != other.LegendItemString)
                return false;
            return true;
        }
    }
}
