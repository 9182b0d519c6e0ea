using System;
using System.Drawing;

namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// Presentation description for cluster maps of point layers. It is a class, so a cache
    /// lookup can answer null when it holds no description for a layer.
    /// </summary>
    [Serializable]
    public class ClusterPresentationDescription
    {
        /// <summary>
        /// Key of the numeric column whose values are summed per cluster; "-2147483648" sizes
        /// the clusters by their element count.
        /// </summary>
        public String ClusterColumnKey = "-2147483648";
        public String LegendTitle = "";
        public String LegendSubTitle = "";
        public String LegendSinglePointSymbolLabel = "";
        public String LegendClusterSymbolLabel = "";
        public bool UseDefaultLegendText = true;

        /// <summary>
        /// True once the defaults are set (<see cref="InitDefault"/>); a new description is not.
        /// </summary>
        public bool IsInitialized;
        /// <summary>
        /// Upper bound of each class as a share of the largest cluster (0.25 is 25 %); each class
        /// starts where the previous one ends. Paired index by index with <see cref="SymbolColors"/>.
        /// </summary>
        public float[] ScaleLimits;
        public Color[] SymbolColors;
        /// <summary>
        /// Symbol of a cluster; its colour comes from the class of the cluster.
        /// </summary>
        public RgSymbol ClusterSymbol;
        /// <summary>
        /// Symbol of an element that belongs to no cluster.
        /// </summary>
        public RgSymbol SinglePointSymbol;
        public float MinClusterSymbolSize = DefaultMinClusterSymbolSize;
        public float MaxClusterSymbolSize = DefaultMaxClusterSymbolSize;
        public RgFont LabelFont;
        public float LabelFontScaleFactor = 1f;
        public bool LabelsVisible = true;
        /// <summary>
        /// Map scale (denominator) from which on the clusters are drawn.
        /// </summary>
        public float ScaleLimitForVisibleClusterSymbols;
        /// <summary>
        /// Fewest elements that make a cluster.
        /// </summary>
        public int MinElementCount = DefaultMinElementCount;

        private const float DefaultMinClusterSymbolSize = 3f;
        private const float DefaultMaxClusterSymbolSize = 12f;
        private const int DefaultMinElementCount = 2;

        /// <summary>
        /// Sets every setting to its default: clusters by element count, five classes, the
        /// default symbols and label font, drawn from the smallest default map scale on.
        /// </summary>
        public void InitDefault(RegioApplication application)
        {
            ClusterColumnKey = "-2147483648";
            UseDefaultLegendText = true;
            InitDefaultRanges();
            InitDefaultSymbols(application);
            InitDefaultLabelFont();
            MinClusterSymbolSize = DefaultMinClusterSymbolSize;
            MaxClusterSymbolSize = DefaultMaxClusterSymbolSize;
            LabelFontScaleFactor = 1f;
            LabelsVisible = true;
            float[] scales = application.Settings.DefaultMapScales;
            ScaleLimitForVisibleClusterSymbols = 0;
            if (scales != null && scales.Length > 0)
            {
                ScaleLimitForVisibleClusterSymbols = scales[0];
                foreach (float scale in scales)
                    ScaleLimitForVisibleClusterSymbols = Math.Min(ScaleLimitForVisibleClusterSymbols, scale);
            }
            MinElementCount = DefaultMinElementCount;
            IsInitialized = true;
        }

        /// <summary>
        /// Five classes of equal share, coloured from yellow to red.
        /// </summary>
        public void InitDefaultRanges()
        {
            ScaleLimits = new float[] { 0.2f, 0.4f, 0.6f, 0.8f, 1f };
            SymbolColors = new Color[] { Color.FromArgb(255, 255, 178), Color.FromArgb(254, 204, 92),
                Color.FromArgb(253, 141, 60), Color.FromArgb(240, 59, 32), Color.FromArgb(189, 0, 38) };
        }

        public void InitDefaultLabelFont()
        {
            LabelFont = new RgFont();
            LabelFont.Size = 8f;
        }

        /// <summary>
        /// A default cluster symbol; single points get the application's default point symbol.
        /// </summary>
        public void InitDefaultSymbols(RegioApplication application)
        {
            ClusterSymbol = RgSymbol.CreateDefault();
            SinglePointSymbol = application.Settings.GetReportSettings().DefaultSymbol.DeepClone();
        }

        /// <summary>
        /// Copies the arrays, symbols and font, so the copy shares nothing that can be changed.
        /// </summary>
        public ClusterPresentationDescription DeepClone()
        {
            ClusterPresentationDescription clone = (ClusterPresentationDescription)MemberwiseClone();
            if (ScaleLimits != null)
                clone.ScaleLimits = (float[])ScaleLimits.Clone();
            if (SymbolColors != null)
                clone.SymbolColors = (Color[])SymbolColors.Clone();
            if (ClusterSymbol != null)
                clone.ClusterSymbol = ClusterSymbol.DeepClone();
            if (SinglePointSymbol != null)
                clone.SinglePointSymbol = SinglePointSymbol.DeepClone();
            if (LabelFont != null)
                clone.LabelFont = LabelFont.DeepClone();
            return clone;
        }

        /// <summary>
        /// Compares by content; null is never equal.
        /// </summary>
        public bool MembersEqual(ClusterPresentationDescription other)
        {
            return other != null && ClusterColumnKey == other.ClusterColumnKey
                && LegendTitle == other.LegendTitle && LegendSubTitle == other.LegendSubTitle
                && LegendSinglePointSymbolLabel == other.LegendSinglePointSymbolLabel
                && LegendClusterSymbolLabel == other.LegendClusterSymbolLabel
                && UseDefaultLegendText == other.UseDefaultLegendText
                && IsInitialized == other.IsInitialized
                && ArraysEqual(ScaleLimits, other.ScaleLimits) && ArraysEqual(SymbolColors, other.SymbolColors)
                && (ClusterSymbol == null ? other.ClusterSymbol == null : ClusterSymbol.MembersEqual(other.ClusterSymbol))
                && (SinglePointSymbol == null ? other.SinglePointSymbol == null : SinglePointSymbol.MembersEqual(other.SinglePointSymbol))
                && MinClusterSymbolSize == other.MinClusterSymbolSize && MaxClusterSymbolSize == other.MaxClusterSymbolSize
                && (LabelFont == null ? other.LabelFont == null : LabelFont.MembersEqual(other.LabelFont))
                && LabelFontScaleFactor == other.LabelFontScaleFactor && LabelsVisible == other.LabelsVisible
                && ScaleLimitForVisibleClusterSymbols == other.ScaleLimitForVisibleClusterSymbols
                && MinElementCount == other.MinElementCount;
        }

        private static bool ArraysEqual<T>(T[] a, T[] b)
        {
            if (a == null || b == null)
                return a == b;
            if (a.Length != b.Length)
                return false;
            for (int i = 0; i < a.Length; i++)
                if (!a[i].Equals(b[i]))
                    return false;
            return true;
        }
    }
}
