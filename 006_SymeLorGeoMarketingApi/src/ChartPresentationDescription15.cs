using System;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// How the data series of a chart get their chart type.
    /// </summary>
    [Serializable]
    public enum GlobalChartType
    {
        /// <summary>
        /// Every data series is drawn with its own Type.
        /// </summary>
        UseLocalChartTypes
    }

    /// <summary>
    /// One data series of a version 15 chart: the columns it shows and how. The settings the
    /// series share (object names, size, axis labels, label font) sit on the description.
    /// </summary>
    [Serializable]
    public class ChartDataSeries
    {
        public ChartType Type;
        public String[] ColumnKeys;
        public RgBrush[] Brushes;
        public RgSymbol[] Symbols;
        public ChartLabelType LabelType;
        public String[] LegendColumnCaptions;
        /// <summary>
        /// Which objects of the layer a chart in a layout takes its values from.
        /// </summary>
        public ChartDataSourceMode SourceMode;

        /// <summary>
        /// A series of the default chart: empty arrays, Pie2D, no labels.
        /// </summary>
        internal ChartDataSeries(ChartDescription description, ChartDataSourceMode sourceMode)
        {
            Type = description.Type;
            ColumnKeys = description.ColumnKeys;
            Brushes = description.Brushes;
            Symbols = description.Symbols;
            LabelType = description.LabelType;
            LegendColumnCaptions = description.LegendColumnCaptions;
            SourceMode = sourceMode;
        }

        /// <summary>
        /// The chart of this series with the shared settings of its description.
        /// </summary>
        internal ChartDescription ToChartDescription(ChartPresentationDescription15 owner)
        {
            ChartDescription description = ChartDescription.CreateDefault();
            description.Type = Type;
            description.ColumnKeys = ColumnKeys;
            description.Brushes = Brushes;
            description.Symbols = Symbols;
            description.LabelType = LabelType;
            description.LegendColumnCaptions = LegendColumnCaptions;
            description.ObjectNameColumnKey = owner.ObjectNameColumnKey;
            description.MaximumChartSize = owner.MaximumChartSize;
            description.XAxisLabelType = owner.XAxisLabelType;
            if (owner.LabelFont != null)
                description.LabelFont = owner.LabelFont;
            return description.DeepClone();
        }
    }

    /// <summary>
    /// Presentation description of the version 15 charts. It is a class, so a cache lookup
    /// can answer null when it holds no template for a layer. Each data series is drawn as one
    /// chart of the backend; the settings below apply to all of them.
    /// </summary>
    [Serializable]
    public class ChartPresentationDescription15
    {
        /// <summary>
        /// Font of the chart labels.
        /// </summary>
        public RgFont LabelFont;
        public ChartDataSeries[] DataSeries;
        public GlobalChartType GlobalType;
        public bool UseDefaultLegendItemStrings;
        public String LegendTitle;
        public String LegendSubtitle;
        public ChartLabelType XAxisLabelType;
        public float MaximumChartSize;
        public String ObjectNameColumnKey;
        /// <summary>
        /// Whether the objects are marked under their charts in a map.
        /// </summary>
        public bool DrawObjects;

        public ChartPresentationDescription15()
            : this(false)
        {
        }

        /// <summary>
        /// The defaults of the charts; a chart in a layout marks no map objects.
        /// </summary>
        public ChartPresentationDescription15(bool documentChart)
        {
            ChartPresentationDescription defaults = ChartPresentationDescription.CreateDefault();
            ChartDescription chart = ChartDescription.CreateDefault();
            LabelFont = chart.LabelFont;
            DataSeries = new ChartDataSeries[0];
            GlobalType = GlobalChartType.UseLocalChartTypes;
            UseDefaultLegendItemStrings = defaults.UseDefaultLegendItemStrings;
            LegendTitle = defaults.LegendTitle;
            LegendSubtitle = defaults.LegendSubtitle;
            XAxisLabelType = chart.XAxisLabelType;
            MaximumChartSize = chart.MaximumChartSize;
            ObjectNameColumnKey = chart.ObjectNameColumnKey;
            DrawObjects = !documentChart && defaults.DrawObjectOutlines;
        }

        /// <summary>
        /// A new default series. A series of a chart in a layout takes all objects of its layer,
        /// one of a map presentation the objects visible in the map.
        /// </summary>
        public ChartDataSeries CreateDataSeries(bool documentChart)
        {
            return new ChartDataSeries(ChartDescription.CreateDefault(), documentChart ? ChartDataSourceMode.All : ChartDataSourceMode.Visibility);
        }

        /// <summary>
        /// One series over the first numeric column of the layer, labelled with the layer's ID
        /// column.
        /// </summary>
        public void InitDefault(Layer layer)
        {
            ChartDataSeries series = CreateDataSeries(true);
            foreach (Column column in layer.Columns)
            {
                if (column.IsNumeric)
                {
                    series.ColumnKeys = new String[] { column.Key };
                    series.LegendColumnCaptions = new String[] { column.Name };
                    series.Brushes = new RgBrush[] { new RgBrush(System.Drawing.Color.Blue) };
                    break;
                }
            }
            if (layer.IdColumn != null)
                ObjectNameColumnKey = layer.IdColumn.Key;
            DataSeries = new ChartDataSeries[] { series };
        }

        /// <summary>
        /// The charts of the backend, one per data series.
        /// </summary>
        internal ChartDescription[] ToChartDescriptions()
        {
            ChartDescription[] descriptions = new ChartDescription[DataSeries.Length];
            for (int i = 0; i < DataSeries.Length; i++)
                descriptions[i] = DataSeries[i].ToChartDescription(this);
            return descriptions;
        }

        /// <summary>
        /// Reads the charts of the backend back; the shared settings come from the first chart.
        /// </summary>
        internal static ChartPresentationDescription15 FromChartDescriptions(ChartDescription[] descriptions, ChartDataSourceMode[] sourceModes, bool documentChart)
        {
            ChartPresentationDescription15 result = new ChartPresentationDescription15(documentChart);
            result.DataSeries = new ChartDataSeries[descriptions.Length];
            for (int i = 0; i < descriptions.Length; i++)
            {
                ChartDataSourceMode mode = sourceModes != null && i < sourceModes.Length ? sourceModes[i] : ChartDataSourceMode.All;
                result.DataSeries[i] = new ChartDataSeries(descriptions[i].DeepClone(), mode);
            }
            if (descriptions.Length > 0)
            {
                result.LabelFont = descriptions[0].LabelFont;
                result.XAxisLabelType = descriptions[0].XAxisLabelType;
                result.MaximumChartSize = descriptions[0].MaximumChartSize;
                result.ObjectNameColumnKey = descriptions[0].ObjectNameColumnKey;
            }
            return result;
        }

        public ChartPresentationDescription15 DeepClone()
        {
            ChartPresentationDescription15 clone = (ChartPresentationDescription15)MemberwiseClone();
            if (DataSeries != null)
            {
                clone.DataSeries = new ChartDataSeries[DataSeries.Length];
                for (int i = 0; i < DataSeries.Length; i++)
                    clone.DataSeries[i] = DataSeries[i] == null ? null : new ChartDataSeries(DataSeries[i].ToChartDescription(this), DataSeries[i].SourceMode);
            }
            if (LabelFont != null)
                clone.LabelFont = (RgFont)LabelFont.Clone();
            return clone;
        }

        /// <summary>
        /// True if both describe the same charts: every setting and every series compare equal.
        /// </summary>
        public bool MembersEqual(ChartPresentationDescription15 other)
        {
            if (other == null)
                return false;
            if (GlobalType != other.GlobalType || UseDefaultLegendItemStrings != other.UseDefaultLegendItemStrings
                || LegendTitle != other.LegendTitle || LegendSubtitle != other.LegendSubtitle
                || XAxisLabelType != other.XAxisLabelType || MaximumChartSize != other.MaximumChartSize
                || ObjectNameColumnKey != other.ObjectNameColumnKey || DrawObjects != other.DrawObjects)
                return false;
            if ((DataSeries == null) != (other.DataSeries == null))
                return false;
            if (DataSeries == null)
                return true;
            if (DataSeries.Length != other.DataSeries.Length)
                return false;
            for (int i = 0; i < DataSeries.Length; i++)
            {
                if (DataSeries[i].SourceMode != other.DataSeries[i].SourceMode
                    || DataSeries[i].ToChartDescription(this) != other.DataSeries[i].ToChartDescription(other))
                    return false;
            }
            return true;
        }
    }
}
