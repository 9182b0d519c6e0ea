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
        UseLocalChartTypes,
        // The chart groups of the version 15 editor; each names the kind of chart all series share.
        GaugePie,
        GaugePieLying,
        GaugePieStanding,
        GaugeHalfPie,
        GaugeHalfPieLying,
        GaugeHalfPieStanding,
        GaugeMirroredHalfPie,
        GaugeMirroredHalfPieLying,
        GaugeMirroredHalfPieStanding,
        LinearValue,
        LinearBarBox,
        LinearBarBox3D,
        AreaSegment,
        AreaSegmentLying,
        AreaSegmentStanding,
        AreaSegmentHalf,
        AreaSegmentHalfLying,
        AreaSegmentHalfStanding,
        StackedBar,
        StackedBarBox,
        Star,
        PupilsCount,
        PupilsCount1,
        PupilsCount2,
        LineLinear,
        LineArea,
        AreaColors,
        /// <summary>
        /// The series have different kinds of charts.
        /// </summary>
        Combined,
        // Charts of the version 15 editor that no renderer of the backend draws.
        Pie,
        Bar,
        Bar3D,
        BoxPlot,
        SplineBoxPlot,
        MeanDotPlot,
        Scatter,
        Polar,
        ProportionalPie,
        VariableProportionalPie,
        Hierarchical_Pies,
        Hierarchical_Bar_3D,
        Relative_Size_Pie,
        Circular_Pie,
        Growth_Speed_Chart,
        Time_Path_Chart,
        TimeChart,
        TimeOverlayChart,
        ValueComparison2,
        ValueComparison3,
        // Other versions' names of these values, which callers in this code use:
        Both = UseLocalChartTypes
    }

    /// <summary>
    /// Order of the values within a chart.
    /// </summary>
    [Serializable]
    public enum ChartSortOrder
    {
        NoSort,
        ValuesAscending,
        ValuesDescending,
        ColumnNamesAscending,
        ColumnNamesDescending
    }

    /// <summary>
    /// Which small values of a chart are gathered into one "other" segment.
    /// </summary>
    [Serializable]
    public enum ChartCutoffMode
    {
        NoCutoff,
        NumberOfValues,
        AbsoluteValue,
        PercentOfSum,
        PercentOfMax
    }

    /// <summary>
    /// One data series of a version 15 chart: the columns it shows and how. The settings the
    /// series share (object names, size, axis labels, label font) sit on the description.
    /// </summary>
    [Serializable]
    public class ChartDataSeries
    {
        /// <summary>
        /// The Y axis a series is measured on; Invalid stands for mixed axes.
        /// </summary>
        public enum YAxisType
        {
            Primary,
            Secondary,
            Invalid
        }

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
        /// The name of a new series; the editors number the series that still carry it.
        /// </summary>
        public static readonly String DefaultName = "Data series ";
        public String Name = DefaultName;
        /// <summary>
        /// The formula that picks the objects when the SourceMode is Formula.
        /// </summary>
        public String Filter = "";
        public YAxisType YAxis = YAxisType.Primary;
        public ChartLabelPosition LabelPosition;
        /// <summary>
        /// True: one chart per object; false: one chart of all objects.
        /// </summary>
        public bool SingleObjects;
        /// <summary>
        /// The fill under a line of a line chart.
        /// </summary>
        public RgBrush CommonAreaBrush;

        /// <summary>
        /// A series of the default chart: empty arrays, Pie2D, no labels.
        /// </summary>
        internal ChartDataSeries(ChartDescription description, ChartDataSourceMode sourceMode)
        {
            LabelPosition = description.LabelPosition;
            SingleObjects = description.SingleObjects;
            Type = description.Type;
            ColumnKeys = description.ColumnKeys;
            Brushes = description.Brushes;
            Symbols = description.Symbols;
            LabelType = description.LabelType;
            LegendColumnCaptions = description.LegendColumnCaptions;
            SourceMode = sourceMode;
        }

        public bool HasColumns
        {
            get { return ColumnKeys != null && ColumnKeys.Length > 0; }
        }

        public bool HasBrushes
        {
            get { return Brushes != null && Brushes.Length > 0; }
        }

        public bool HasSymbols
        {
            get { return Symbols != null && Symbols.Length > 0; }
        }

        public RgBrush[] GetBrushes()
        {
            return Brushes;
        }

        /// <summary>
        /// Every chart can be labelled with its values, its column captions or the object names.
        /// </summary>
        public ChartLabelType[] AvailableLabelTypes
        {
            get { return new ChartLabelType[] { ChartLabelType.None, ChartLabelType.Categories, ChartLabelType.Values, ChartLabelType.ObjectNames }; }
        }

        /// <summary>
        /// Labels go beside the chart; pies, rings and segments can carry them on the chart too.
        /// </summary>
        public ChartLabelPosition[] AvailableLabelPositions
        {
            get
            {
                if (ChartPresentationDescription15.IsRoundChart(Type))
                    return new ChartLabelPosition[] { ChartLabelPosition.Above, ChartLabelPosition.Below, ChartLabelPosition.LeftOf, ChartLabelPosition.RightOf, ChartLabelPosition.InChart };
                return new ChartLabelPosition[] { ChartLabelPosition.Above, ChartLabelPosition.Below, ChartLabelPosition.LeftOf, ChartLabelPosition.RightOf };
            }
        }

        internal ChartDataSeries Clone()
        {
            ChartDataSeries clone = (ChartDataSeries)MemberwiseClone();
            ChartDescription arrays = ToChartDescription(new ChartPresentationDescription15());
            clone.ColumnKeys = arrays.ColumnKeys;
            clone.Brushes = arrays.Brushes;
            clone.Symbols = arrays.Symbols;
            clone.LegendColumnCaptions = arrays.LegendColumnCaptions;
            if (CommonAreaBrush != null)
                clone.CommonAreaBrush = (RgBrush)CommonAreaBrush.Clone();
            return clone;
        }

        /// <summary>
        /// The chart of this series with the shared settings of its description.
        /// </summary>
        internal ChartDescription ToChartDescription(ChartPresentationDescription15 owner)
        {
            ChartDescription description = ChartDescription.CreateDefault();
            description.LabelPosition = LabelPosition;
            description.SingleObjects = SingleObjects;
            description.CompareType = owner.CompareType;
            description.FaceDirection = owner.FaceDirection;
            description.UnitsPerCube = owner.UnitsPerCube;
            description.DrawBase = owner.DrawBase;
            description.DrawYAxis = YAxis == YAxisType.Primary ? owner.DrawPrimaryYAxis : owner.DrawSecondaryYAxis;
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
        public ChartCompareType CompareType;
        public ChartFaceDirection FaceDirection;
        /// <summary>
        /// The value one cube of a count chart stands for.
        /// </summary>
        public float UnitsPerCube;
        public bool DrawBase;
        public bool DrawPrimaryYAxis;
        public bool DrawSecondaryYAxis;
        /// <summary>
        /// Width of a bar against its height.
        /// </summary>
        public float WidthFactor = 1f;
        /// <summary>
        /// Gap between the bars of one series and between the series, as parts of a bar width.
        /// </summary>
        public float ColumnDistance;
        public float DataSeriesDistance;
        public ChartSortOrder SortMode;
        /// <summary>
        /// The small values gathered into one "other" segment, and how that segment looks.
        /// </summary>
        public ChartCutoffMode CutOffMode;
        public double CutOffValue;
        public String CutOffLabel = "";
        public RgBrush CutOffBrush;
        public RgSymbol CutOffSymbol;
        private bool _documentChart;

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
            CompareType = chart.CompareType;
            FaceDirection = chart.FaceDirection;
            UnitsPerCube = chart.UnitsPerCube;
            DrawBase = chart.DrawBase;
            DrawPrimaryYAxis = chart.DrawYAxis;
            _documentChart = documentChart;
        }

        public bool IsDocumentChart
        {
            get { return _documentChart; }
        }

        public bool HasDataSeries
        {
            get { return DataSeries != null && DataSeries.Length > 0; }
        }

        /// <summary>
        /// A description is set up once it shows columns; a new one is filled from a template or
        /// with InitDefault.
        /// </summary>
        public bool IsInitialized
        {
            get
            {
                if (!HasDataSeries)
                    return false;
                foreach (ChartDataSeries series in DataSeries)
                {
                    if (series.HasColumns)
                        return true;
                }
                return false;
            }
        }

        private ChartType FirstType
        {
            get { return HasDataSeries ? DataSeries[0].Type : ChartType.Pie_2D; }
        }

        private static bool IsBarChart(ChartType type)
        {
            return type >= ChartType.Bars2D && type <= ChartType.StackConeFrustum;
        }

        private static bool IsAxisChart(ChartType type)
        {
            return type == ChartType.Line || type == ChartType.LineWithArea || IsBarChart(type);
        }

        private static bool IsCountChart(ChartType type)
        {
            return type >= ChartType.Count2D && type <= ChartType.MultiCount25D;
        }

        /// <summary>
        /// Pies, rings and segments: one chart split into parts.
        /// </summary>
        internal static bool IsRoundChart(ChartType type)
        {
            return type >= ChartType.Pie2D && type <= ChartType.HalfSegmentsLying;
        }

        public bool WidthFactorAllowed
        {
            get { return IsBarChart(FirstType); }
        }

        public bool ColumnDistanceAllowed
        {
            get { return IsBarChart(FirstType); }
        }

        public bool DataSeriesDistanceAllowed
        {
            get { return IsBarChart(FirstType) && DataSeries.Length > 1; }
        }

        public bool DrawBaseAllowed
        {
            get { return IsAxisChart(FirstType); }
        }

        public bool FaceDirectionAllowed
        {
            get { return IsAxisChart(FirstType); }
        }

        public bool XAxisLabelTypeAllowed
        {
            get { return IsAxisChart(FirstType); }
        }

        public bool DrawPrimaryYAxisAllowed
        {
            get { return IsAxisChart(FirstType); }
        }

        public bool DrawSecondaryYAxisAllowed
        {
            get { return IsAxisChart(FirstType) && DataSeries.Length > 1; }
        }

        public bool UnitsPerCubeAllowed
        {
            get { return IsCountChart(FirstType); }
        }

        public bool CompareTypeAllowed
        {
            get { return HasDataSeries; }
        }

        public bool OtherSegmentAllowed
        {
            get { return IsRoundChart(FirstType); }
        }

        public bool IsSegmentSortingAllowed
        {
            get { return IsRoundChart(FirstType); }
        }

        public bool HasBrushForOtherSegment
        {
            get { return CutOffBrush != null; }
        }

        public bool HasSymbolForOtherSegment
        {
            get { return CutOffSymbol != null; }
        }

        public bool UsesPrimaryAxis
        {
            get { return UsesAxis(ChartDataSeries.YAxisType.Primary); }
        }

        public bool UsesSecondaryAxis
        {
            get { return UsesAxis(ChartDataSeries.YAxisType.Secondary); }
        }

        private bool UsesAxis(ChartDataSeries.YAxisType axis)
        {
            foreach (ChartDataSeries series in DataSeries)
            {
                if (series.YAxis == axis)
                    return true;
            }
            return false;
        }

        public ChartCompareType[] AvailableCompareTypes
        {
            get { return new ChartCompareType[] { ChartCompareType.Absolute, ChartCompareType.Relative, ChartCompareType.AbsoluteRelative }; }
        }

        public ChartLabelType[] AvailableXAxisLabelTypes
        {
            get { return new ChartLabelType[] { ChartLabelType.None, ChartLabelType.Categories, ChartLabelType.Values, ChartLabelType.ObjectNames }; }
        }

        /// <summary>
        /// Labels can be set for all series at once when there are several.
        /// </summary>
        public bool CanSetLabelPropertiesForAllDataSeries()
        {
            return DataSeries.Length > 1;
        }

        /// <summary>
        /// True and the mode in sourceMode if every series takes its objects the same way.
        /// </summary>
        public bool GetCommonDataSeriesSourceMode(ref ChartDataSourceMode sourceMode)
        {
            if (!HasDataSeries)
                return false;
            for (int i = 1; i < DataSeries.Length; i++)
            {
                if (DataSeries[i].SourceMode != DataSeries[0].SourceMode)
                    return false;
            }
            sourceMode = DataSeries[0].SourceMode;
            return true;
        }

        /// <summary>
        /// Gives every series a label position its chart offers; else the first it offers.
        /// </summary>
        public void ValidateLabelPositions()
        {
            foreach (ChartDataSeries series in DataSeries)
            {
                ChartLabelPosition[] positions = series.AvailableLabelPositions;
                if (Array.IndexOf(positions, series.LabelPosition) < 0)
                    series.LabelPosition = positions[0];
            }
        }

        public void ValidateCompareType()
        {
            ChartCompareType[] types = AvailableCompareTypes;
            if (Array.IndexOf(types, CompareType) < 0)
                CompareType = types[0];
        }

        /// <summary>
        /// Sets the chart kind: every series gets the chart type; of combined charts each series
        /// keeps its own type.
        /// </summary>
        public void UpdateType(GlobalChartType globalType, ChartType type)
        {
            GlobalType = globalType;
            if (globalType == GlobalChartType.Combined)
                return;
            foreach (ChartDataSeries series in DataSeries)
                series.Type = type;
        }

        /// <summary>
        /// The chart types a series can take: those of the chart kind; of combined charts every
        /// chart the renderer draws.
        /// </summary>
        public ChartType[] GetAvailableTypes(int dataSeriesIndex)
        {
            System.Collections.Generic.List<ChartType> types = new System.Collections.Generic.List<ChartType>();
            GlobalChartType globalType = GlobalType;
            if (globalType == GlobalChartType.GaugeMirroredHalfPie)
                globalType = GlobalChartType.GaugeHalfPie;
            else if (globalType == GlobalChartType.GaugeMirroredHalfPieLying)
                globalType = GlobalChartType.GaugeHalfPieLying;
            else if (globalType == GlobalChartType.GaugeMirroredHalfPieStanding)
                globalType = GlobalChartType.GaugeHalfPieStanding;
            else if (globalType == GlobalChartType.LinearBarBox3D)
                globalType = GlobalChartType.LinearBarBox;
            foreach (ChartType type in Enum.GetValues(typeof(ChartType)))
            {
                if (types.Contains(type))
                    continue;
                GlobalChartType typeGlobal = GetGlobalChartType(type);
                if (globalType == GlobalChartType.Combined ? (type <= ChartType.Klaiber3D && typeGlobal != GlobalChartType.UseLocalChartTypes) : typeGlobal == globalType)
                    types.Add(type);
            }
            if (types.Count == 0 && dataSeriesIndex < DataSeries.Length)
                types.Add(DataSeries[dataSeriesIndex].Type);
            return types.ToArray();
        }

        /// <summary>
        /// The chart kind a chart type belongs to (the groups of the chart type selector).
        /// </summary>
        public static GlobalChartType GetGlobalChartType(ChartType type)
        {
            switch (type)
            {
                case ChartType.Pie2D:
                case ChartType.Ring2D:
                    return GlobalChartType.GaugePie;
                case ChartType.PieLying:
                case ChartType.RingLying:
                    return GlobalChartType.GaugePieLying;
                case ChartType.PieStanding:
                case ChartType.RingStanding:
                    return GlobalChartType.GaugePieStanding;
                case ChartType.HalfPie2D:
                case ChartType.HalfRing2D:
                    return GlobalChartType.GaugeHalfPie;
                case ChartType.HalfPieLying:
                case ChartType.HalfRingLying:
                    return GlobalChartType.GaugeHalfPieLying;
                case ChartType.HalfPieStanding:
                case ChartType.HalfRingStanding:
                    return GlobalChartType.GaugeHalfPieStanding;
                case ChartType.Bars2D:
                case ChartType.BarsSymbol:
                    return GlobalChartType.LinearValue;
                case ChartType.BarsBox:
                case ChartType.BarsCylinder:
                case ChartType.BarsPyramid:
                case ChartType.BarsCone:
                case ChartType.BarsPyramidFrustum:
                case ChartType.BarsConeFrustum:
                    return GlobalChartType.LinearBarBox;
                case ChartType.Segments2D:
                    return GlobalChartType.AreaSegment;
                case ChartType.SegmentsLying:
                    return GlobalChartType.AreaSegmentLying;
                case ChartType.SegmentsStanding:
                    return GlobalChartType.AreaSegmentStanding;
                case ChartType.HalfSegments2D:
                    return GlobalChartType.AreaSegmentHalf;
                case ChartType.HalfSegmentsLying:
                    return GlobalChartType.AreaSegmentHalfLying;
                case ChartType.HalfSegmentsStanding:
                    return GlobalChartType.AreaSegmentHalfStanding;
                case ChartType.Stack2D:
                    return GlobalChartType.StackedBar;
                case ChartType.StackBox:
                case ChartType.StackCylinder:
                case ChartType.StackPyramid:
                case ChartType.StackCone:
                case ChartType.StackPyramidFrustum:
                case ChartType.StackConeFrustum:
                    return GlobalChartType.StackedBarBox;
                case ChartType.Star:
                case ChartType.StarBars:
                case ChartType.StarTies:
                case ChartType.StarAreas:
                    return GlobalChartType.Star;
                case ChartType.Count2D:
                case ChartType.MultiCount:
                    return GlobalChartType.PupilsCount;
                case ChartType.Count25D:
                case ChartType.MultiCount25D:
                    return GlobalChartType.PupilsCount1;
                case ChartType.Count3D:
                    return GlobalChartType.PupilsCount2;
                case ChartType.Line:
                    return GlobalChartType.LineLinear;
                case ChartType.LineWithArea:
                    return GlobalChartType.LineArea;
                case ChartType.ScaledSymbol:
                case ChartType.ScaledSphere:
                case ChartType.ScaledCube:
                case ChartType.AreaStripedTriangle:
                case ChartType.AreaPartitionedTriangle:
                case ChartType.AreaPartitionedSquare:
                case ChartType.AreaConcentricCircles:
                case ChartType.Area_NPartitionedTriangleDiffusion:
                case ChartType.Area_NPartitionedTriangleDiffusion3D:
                    return GlobalChartType.AreaColors;
                case ChartType.Pie:
                    return GlobalChartType.Pie;
                case ChartType.Bar:
                    return GlobalChartType.Bar;
                case ChartType.Bar3D:
                    return GlobalChartType.Bar3D;
                case ChartType.BoxPlot:
                    return GlobalChartType.BoxPlot;
                case ChartType.SplineBoxPlot:
                    return GlobalChartType.SplineBoxPlot;
                case ChartType.MeanDotPlot:
                    return GlobalChartType.MeanDotPlot;
                case ChartType.Scatter:
                    return GlobalChartType.Scatter;
                case ChartType.Polar:
                    return GlobalChartType.Polar;
                case ChartType.ProportionalPie:
                    return GlobalChartType.ProportionalPie;
                case ChartType.VariableProportionalPie:
                    return GlobalChartType.VariableProportionalPie;
                case ChartType.Hierarchical_Pies:
                    return GlobalChartType.Hierarchical_Pies;
                case ChartType.Hierarchical_Bar:
                    return GlobalChartType.Hierarchical_Bar_3D;
                case ChartType.Relative_Size_Pie:
                    return GlobalChartType.Relative_Size_Pie;
                case ChartType.Circular_Pie:
                    return GlobalChartType.Circular_Pie;
                case ChartType.Growth_Speed_Pie:
                    return GlobalChartType.Growth_Speed_Chart;
                case ChartType.Time_Path_Pie:
                    return GlobalChartType.Time_Path_Chart;
                default:
                    return GlobalChartType.UseLocalChartTypes;
            }
        }

        /// <summary>
        /// The number of series a chart kind needs: value comparisons and mirrored half pies show
        /// series side by side.
        /// </summary>
        public static int GetMinDataSeriesCount(GlobalChartType globalType)
        {
            switch (globalType)
            {
                case GlobalChartType.ValueComparison3:
                    return 3;
                case GlobalChartType.ValueComparison2:
                case GlobalChartType.GaugeMirroredHalfPie:
                case GlobalChartType.GaugeMirroredHalfPieLying:
                case GlobalChartType.GaugeMirroredHalfPieStanding:
                    return 2;
                default:
                    return 1;
            }
        }

        /// <summary>
        /// Up to count numeric columns of the layer for a new series, those no series shows yet
        /// first.
        /// </summary>
        public Column[] GetColumnsForNewDataSeries(Layer layer, int count)
        {
            System.Collections.Generic.List<Column> unused = new System.Collections.Generic.List<Column>();
            System.Collections.Generic.List<Column> used = new System.Collections.Generic.List<Column>();
            foreach (Column column in layer.Columns)
            {
                if (!column.IsNumeric)
                    continue;
                bool shown = false;
                foreach (ChartDataSeries series in DataSeries)
                {
                    if (series != null && series.ColumnKeys != null && Array.IndexOf(series.ColumnKeys, column.Key) >= 0)
                        shown = true;
                }
                (shown ? used : unused).Add(column);
            }
            unused.AddRange(used);
            if (unused.Count > count)
                unused.RemoveRange(count, unused.Count - count);
            return unused.ToArray();
        }

        private static readonly System.Drawing.Color[] DefaultColumnColors = new System.Drawing.Color[] {
            System.Drawing.Color.RoyalBlue, System.Drawing.Color.Firebrick, System.Drawing.Color.Gold,
            System.Drawing.Color.ForestGreen, System.Drawing.Color.DarkOrange, System.Drawing.Color.MediumPurple,
            System.Drawing.Color.Turquoise, System.Drawing.Color.SaddleBrown };

        /// <summary>
        /// One brush per column; each series starts at another colour so series differ.
        /// </summary>
        public RgBrush[] GetDefaultColumnBrushes(RegioApplication application, int dataSeriesIndex, int columnCount)
        {
            RgBrush[] brushes = new RgBrush[columnCount];
            for (int i = 0; i < columnCount; i++)
                brushes[i] = new RgBrush(DefaultColumnColors[(dataSeriesIndex + i) % DefaultColumnColors.Length]);
            return brushes;
        }

        public RgBrush[] GetDefaultColumnBrushes(RegioApplication application, int dataSeriesIndex, String[] columnKeys)
        {
            return GetDefaultColumnBrushes(application, dataSeriesIndex, columnKeys.Length);
        }

        /// <summary>
        /// A round value that lets the largest value of the first series fill about ten cubes.
        /// </summary>
        public void SetDefaultUnitsPerCubeValue(Layer layer)
        {
            decimal maximum = 0;
            if (HasDataSeries && DataSeries[0].ColumnKeys != null)
            {
                foreach (String key in DataSeries[0].ColumnKeys)
                {
                    Column column = layer.Columns[key];
                    if (column != null && column.IsNumeric)
                        maximum = Math.Max(maximum, Math.Abs(column.Maximum));
                }
            }
            double units = (double)maximum / 10;
            UnitsPerCube = units <= 1 ? 1f : (float)Math.Pow(10, Math.Floor(Math.Log10(units)));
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
                result.CompareType = descriptions[0].CompareType;
                result.FaceDirection = descriptions[0].FaceDirection;
                result.UnitsPerCube = descriptions[0].UnitsPerCube;
                result.DrawBase = descriptions[0].DrawBase;
                result.DrawPrimaryYAxis = descriptions[0].DrawYAxis;
                // The backend keeps the charts only; the chart kind follows from their types.
                result.GlobalType = GetGlobalChartType(descriptions[0].Type);
                for (int i = 1; i < descriptions.Length; i++)
                {
                    if (GetGlobalChartType(descriptions[i].Type) != result.GlobalType)
                        result.GlobalType = GlobalChartType.Combined;
                }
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
                    clone.DataSeries[i] = DataSeries[i] == null ? null : DataSeries[i].Clone();
            }
            if (LabelFont != null)
                clone.LabelFont = (RgFont)LabelFont.Clone();
            if (CutOffBrush != null)
                clone.CutOffBrush = (RgBrush)CutOffBrush.Clone();
            if (CutOffSymbol != null)
                clone.CutOffSymbol = (RgSymbol)CutOffSymbol.Clone();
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
                || ObjectNameColumnKey != other.ObjectNameColumnKey || DrawObjects != other.DrawObjects
                || CompareType != other.CompareType || FaceDirection != other.FaceDirection || UnitsPerCube != other.UnitsPerCube
                || DrawBase != other.DrawBase || DrawPrimaryYAxis != other.DrawPrimaryYAxis || DrawSecondaryYAxis != other.DrawSecondaryYAxis
                || WidthFactor != other.WidthFactor || ColumnDistance != other.ColumnDistance || DataSeriesDistance != other.DataSeriesDistance
                || SortMode != other.SortMode || CutOffMode != other.CutOffMode || CutOffValue != other.CutOffValue || CutOffLabel != other.CutOffLabel
                || !Equals(CutOffBrush, other.CutOffBrush) || !Equals(CutOffSymbol, other.CutOffSymbol))
                return false;
            if ((DataSeries == null) != (other.DataSeries == null))
                return false;
            if (DataSeries == null)
                return true;
            if (DataSeries.Length != other.DataSeries.Length)
                return false;
            for (int i = 0; i < DataSeries.Length; i++)
            {
                if (DataSeries[i].SourceMode != other.DataSeries[i].SourceMode || DataSeries[i].Name != other.DataSeries[i].Name
                    || DataSeries[i].Filter != other.DataSeries[i].Filter || DataSeries[i].YAxis != other.DataSeries[i].YAxis
                    || !Equals(DataSeries[i].CommonAreaBrush, other.DataSeries[i].CommonAreaBrush)
                    || DataSeries[i].ToChartDescription(this) != other.DataSeries[i].ToChartDescription(other))
                    return false;
            }
            return true;
        }
    }
}
