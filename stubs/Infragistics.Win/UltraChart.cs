// Stand-in for the Infragistics WinForms library (namespaces Infragistics.Win.UltraWinChart and
// Infragistics.UltraChart.*: the chart control, its appearance settings, series and events), written
// from the program's calls on plain Windows Forms and GDI+. The chart draws its data plainly: column,
// stacked column, bar, line, area, pie, doughnut and radar charts of a bound table, and composite charts
// of series in chart areas.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using Infragistics.UltraChart.Core.Layers;
using Infragistics.UltraChart.Data.Series;
using Infragistics.UltraChart.Resources.Appearance;
using Infragistics.UltraChart.Shared.Events;
using Infragistics.UltraChart.Shared.Styles;

namespace Infragistics.UltraChart.Shared.Styles
{
    public enum AxisDataType { Numeric, String, Time }
    public enum AxisNumber { X_Axis, Y_Axis, Z_Axis, X2_Axis, Y2_Axis, Z2_Axis }
    public enum AxisRangeType { Automatic, Custom }
    public enum AxisTickStyle { Smart, Percentage, DataInterval }
    /// <summary>
    /// Every chart type is drawn flat here, and BoxChart and ScatterChart have no drawing of their
    /// own (see Draw).
    /// </summary>
    public enum ChartType { ColumnChart, BarChart, AreaChart, LineChart, PieChart, DoughnutChart, RadarChart, StackColumnChart, StackBarChart, BoxChart, CompositeChart, ScatterChart, ColumnChart3D, PieChart3D, DoughnutChart3D }
    public enum ColorModels { LinearRange, CustomLinear, CustomRandom, CustomSkin, Grayscale, PureRandom }
    public enum ColorScaling { None, Increasing, Decreasing, Oscillating, Random }
    public enum FillHatchStyle { None, WideUpwardDiagonal, WideDownwardDiagonal, Cross, DiagonalCross }
    public enum LegendLocation { Left, Right, Top, Bottom }
    public enum LineCapStyle { NoAnchor, Flat, Round, Square, ArrowAnchor, DiamondAnchor, RoundAnchor, SquareAnchor }
    public enum LineDrawStyle { Solid, Dash, Dot, DashDot, DashDotDot }
    public enum MeasureType { Pixels, Percentage }
    public enum PaintElementType { None, SolidFill, Gradient, GradientBackground, Color, Solid, Hatch, Image, Texture }
    public enum TextOrientation { Horizontal, VerticalLeftFacing, VerticalRightFacing, Custom }
    public enum LocationType { Pixels, Percentage, Auto }
    public enum AxisLabelLayoutBehaviors { None, Auto, UseCollection }
    public enum AxisLabelAlignment { Near, Center, Far }
    public enum GradientStyle { None, Horizontal, Vertical, ForwardDiagonal, BackwardDiagonal, Circular, Elliptical }
}

// The program imports these namespaces but calls nothing in them; each holds a marker so that it exists.
namespace Infragistics.UltraChart.Shared.Styles.Composite { internal static class NamespaceMarker { } }
namespace Infragistics.UltraChart.Shared.Settings { internal static class NamespaceMarker { } }
namespace Infragistics.UltraChart.Shared.GraphicsCore { internal static class NamespaceMarker { } }
namespace Infragistics.UltraChart.Core { internal static class NamespaceMarker { } }
namespace Infragistics.UltraChart.Core.Util { internal static class NamespaceMarker { } }
namespace Infragistics.UltraChart.Core.Primitives { internal static class NamespaceMarker { } }
namespace Infragistics.UltraChart.Interfaces { internal static class NamespaceMarker { } }
namespace Infragistics.UltraChart.Data { internal static class NamespaceMarker { } }
namespace Infragistics.UltraChart.Resources.Presenters { internal static class NamespaceMarker { } }

namespace Infragistics.UltraChart.Resources
{
    /// <summary>Makes the text of a label token (given in LabelHash) from the data of a point.</summary>
    public interface IRenderLabel
    {
        string ToString(Hashtable context);
    }
}

namespace Infragistics.UltraChart.Core.Layers
{
    public enum SetLabelAxisType { ContinuousData, GroupBySeries, DateData }
}

namespace Infragistics.UltraChart.Shared.Events
{
    public class ChartDataEventArgs : EventArgs
    {
        public ChartDataEventArgs(int row, int column, double value, string rowLabel, string columnLabel)
        {
            DataRow = row; DataColumn = column; DataValue = value; RowLabel = rowLabel; ColumnLabel = columnLabel;
        }
        public int DataRow { get; private set; }
        public int DataColumn { get; private set; }
        public double DataValue { get; private set; }
        public string RowLabel { get; private set; }
        public string ColumnLabel { get; private set; }
    }
    public class ChartDataInvalidEventArgs : EventArgs
    {
        public ChartDataInvalidEventArgs(string text) { Text = text; LabelStyle = new LabelStyle(); }
        public string Text { get; set; }
        public LabelStyle LabelStyle { get; private set; }
    }
    public delegate void ChartDataClickedEventHandler(object sender, ChartDataEventArgs e);
    public delegate void ChartDataInvalidEventHandler(object sender, ChartDataInvalidEventArgs e);
}

namespace Infragistics.UltraChart.Data.Series
{
    public interface ISeries
    {
        string Key { get; set; }
        string Label { get; set; }
    }

    /// <summary>A series of a composite chart: a key, a label and its paint elements.</summary>
    public abstract class SeriesBase : ISeries
    {
        protected SeriesBase() { PEs = new PaintElementCollection(); Visible = true; }
        public string Key { get; set; }
        public string Label { get; set; }
        public bool Visible { get; set; }
        public PaintElementCollection PEs { get; private set; }
        internal abstract IList<NumericDataPoint> DataPoints { get; }
    }
}

namespace Infragistics.UltraChart.Resources.Appearance
{
    /// <summary>A text style of the chart.</summary>
    public class LabelStyle
    {
        Font _font;
        /// <summary>As the library's, never null: unset, the default control font a chart draws with.</summary>
        public Font Font { get { return _font ?? Control.DefaultFont; } set { _font = value; } }
        public Color FontColor { get; set; }
        public StringAlignment HorizontalAlign { get; set; }
        public StringAlignment VerticalAlign { get; set; }
        public TextOrientation Orientation { get; set; }
        public int OrientationAngle { get; set; }
        public bool Flip { get; set; }
        public bool Visible { get; set; } = true;
        public string FormatString { get; set; }
        public string ItemFormatString { get; set; }
    }

    /// <summary>How a part is painted: fill, stroke, opacity.</summary>
    public class PaintElement
    {
        public PaintElement() { Fill = Color.Empty; Stroke = Color.Empty; FillOpacity = 255; StrokeWidth = 1; StrokeOpacity = 255; }
        public PaintElement(Color fill) : this() { Fill = fill; ElementType = PaintElementType.SolidFill; }
        public PaintElement(Color fill, Color fillStopColor) : this(fill) { FillStopColor = fillStopColor; FillGradientStyle = GradientStyle.Vertical; }
        public PaintElement(Color fill, Color fillStopColor, GradientStyle style) : this(fill) { FillStopColor = fillStopColor; FillGradientStyle = style; }
        public PaintElementType ElementType { get; set; }
        public Color Fill { get; set; }
        public Color FillStopColor { get; set; }
        public GradientStyle FillGradientStyle { get; set; }
        public byte FillOpacity { get; set; }
        public byte FillStopOpacity { get; set; }
        public FillHatchStyle Hatch { get; set; }
        public Color Stroke { get; set; }
        public int StrokeWidth { get; set; }
        public byte StrokeOpacity { get; set; }
        internal Color FillColor(Color fallback) { Color c = Fill.IsEmpty ? fallback : Fill; return Color.FromArgb(FillOpacity * c.A / 255, c); }
    }

    public class PaintElementCollection : List<PaintElement> { }

    public class NumericDataPoint
    {
        public NumericDataPoint() { }
        public NumericDataPoint(double value, string label, bool empty) { Value = value; Label = label; Empty = empty; }
        public double Value { get; set; }
        public string Label { get; set; }
        public bool Empty { get; set; }
        public PaintElement PE { get; set; }
    }

    public class NumericDataPointCollection : List<NumericDataPoint> { }

    /// <summary>A series of numbers of a composite chart.</summary>
    public class NumericSeries : SeriesBase
    {
        public NumericSeries() { Points = new NumericDataPointCollection(); }
        public NumericDataPointCollection Points { get; private set; }
        internal override IList<NumericDataPoint> DataPoints { get { return Points; } }
        public void Data(DataTable table, string valueColumn, string labelColumn)
        {
            Points.Clear();
            foreach (DataRow r in table.Rows)
                Points.Add(new NumericDataPoint(Convert.ToDouble(r[valueColumn]), labelColumn == null ? "" : Convert.ToString(r[labelColumn]), r[valueColumn] == DBNull.Value));
        }
    }

    public class SeriesCollection : List<ISeries> { }

    public class MarginData { public double Value { get; set; } public LocationType MarginType { get; set; } }
    public class AxisMargin { public MarginData Far { get; } = new MarginData(); public MarginData Near { get; } = new MarginData(); }
    public class ScrollScaleAppearance { public int Height { get; set; } public int Width { get; set; } public bool Visible { get; set; } public double Scale { get; set; } = 1; public double Scroll { get; set; } }
    public class LabelLayoutAppearance { public AxisLabelLayoutBehaviors Behavior { get; set; } }

    public class GridLinesAppearance
    {
        public byte AlphaLevel { get; set; } = 255;
        public Color Color { get; set; } = Color.LightGray;
        public LineDrawStyle DrawStyle { get; set; }
        public int Thickness { get; set; } = 1;
        public bool Visible { get; set; }
    }

    public class AxisSeriesLabelAppearance : LabelStyle
    {
        public LabelLayoutAppearance Layout { get; } = new LabelLayoutAppearance();
    }

    public class AxisLabelAppearance : LabelStyle
    {
        public AxisSeriesLabelAppearance SeriesLabels { get; } = new AxisSeriesLabelAppearance();
        public LabelLayoutAppearance Layout { get; } = new LabelLayoutAppearance();
    }

    /// <summary>An axis: range, labels, grid lines.</summary>
    public class AxisItem
    {
        public AxisItem() { Visible = true; Extent = 30; LineThickness = 1; }
        public AxisItem(object chart, AxisNumber number) : this() { OrientationType = number; }
        public string Key { get; set; }
        public AxisDataType DataType { get; set; }
        public AxisNumber OrientationType { get; set; }
        public int Extent { get; set; }
        public AxisLabelAppearance Labels { get; } = new AxisLabelAppearance();
        public int LineThickness { get; set; }
        public Color LineColor { get; set; } = Color.Gray;
        public GridLinesAppearance MajorGridLines { get; } = new GridLinesAppearance { Visible = true };
        public GridLinesAppearance MinorGridLines { get; } = new GridLinesAppearance();
        public AxisMargin Margin { get; } = new AxisMargin();
        public double RangeMax { get; set; }
        public double RangeMin { get; set; }
        public AxisRangeType RangeType { get; set; }
        public ScrollScaleAppearance ScrollScale { get; } = new ScrollScaleAppearance();
        public SetLabelAxisType SetLabelAxisType { get; set; }
        public double TickmarkInterval { get; set; }
        public AxisTickStyle TickmarkStyle { get; set; }
        public bool Visible { get; set; }
    }

    public class AxisAppearance
    {
        public AxisItem X { get; } = new AxisItem { OrientationType = AxisNumber.X_Axis };
        public AxisItem Y { get; } = new AxisItem { OrientationType = AxisNumber.Y_Axis };
        public AxisItem Z { get; } = new AxisItem { OrientationType = AxisNumber.Z_Axis, Visible = false };
        public AxisItem X2 { get; } = new AxisItem { OrientationType = AxisNumber.X2_Axis, Visible = false };
        public AxisItem Y2 { get; } = new AxisItem { OrientationType = AxisNumber.Y2_Axis, Visible = false };
        public AxisItem Z2 { get; } = new AxisItem { OrientationType = AxisNumber.Z2_Axis, Visible = false };
        public Color BackColor { get; set; }
        public PaintElement PE { get; set; }
    }

    public class AxisCollection : List<AxisItem> { }

    public class BorderAppearance
    {
        public Color Color { get; set; } = Color.Gray;
        public int CornerRadius { get; set; }
        public int Thickness { get; set; } = 1;
        public bool Raised { get; set; }
    }

    /// <summary>A rectangle of a composite chart with its own axes.</summary>
    public class ChartArea
    {
        public ChartArea() { Axes = new AxisCollection(); Border = new BorderAppearance(); BoundsMeasureType = MeasureType.Pixels; Bounds = new Rectangle(0, 0, 100, 100); }
        public string Key { get; set; }
        public AxisCollection Axes { get; private set; }
        public BorderAppearance Border { get; private set; }
        public Rectangle Bounds { get; set; }
        public MeasureType BoundsMeasureType { get; set; }
        public PaintElement PE { get; set; }
        public PaintElement GridPE { get; set; }
    }

    public class ChartAreaCollection : List<ChartArea> { }

    public class LineAppearance
    {
        public int Thickness { get; set; } = 2;
        public LineDrawStyle DrawStyle { get; set; }
        public bool MidPointAnchors { get; set; }
        public LineCapStyle StartStyle { get; set; }
        public LineCapStyle EndStyle { get; set; }
    }

    public class LineAppearanceCollection : List<LineAppearance> { }

    public class LineChartAppearance
    {
        public LineAppearanceCollection LineAppearances { get; } = new LineAppearanceCollection();
        public bool TreatDateTimeAsString { get; set; }
        public bool NullHandling { get; set; }
    }

    public class ColumnChartAppearance
    {
        public int SeriesSpacing { get; set; } = 1;
        public int ColumnSpacing { get; set; }
    }

    public class ColumnChart3DAppearance : ColumnChartAppearance { }

    public class PieLabelAppearance { public Font Font { get; set; } public Color FontColor { get; set; } = Color.Black; public bool Visible { get; set; } = true; public string FormatString { get; set; } }

    public class PieChartAppearance
    {
        public string OthersCategoryText { get; set; }
        /// <summary>
        /// Only held: DrawPie gives each positive row its own slice. The library gathers the slices
        /// under this percentage into one slice named by OthersCategoryText.
        /// </summary>
        public double OthersCategoryPercent { get; set; } = 3;
        public int StartAngle { get; set; }
        public PieLabelAppearance Labels { get; } = new PieLabelAppearance();
    }

    public class DoughnutChartAppearance : PieChartAppearance
    {
        public bool Concentric { get; set; }
        public float ConcentricSpacing { get; set; }
        public int InnerRadius { get; set; } = 40;
    }

    public class RadarChartAppearance
    {
        public bool ColorFill { get; set; }
        public int LineThickness { get; set; } = 2;
        public bool MidPointAnchors { get; set; }
        public int SpacingAroundChart { get; set; }
        public float SplineTension { get; set; }
    }

    public class BoxChartAppearance { public double BoxWidthFactor { get; set; } = 0.5; }

    /// <summary>The chart type, series and axes of one layer of a composite chart.</summary>
    public class ChartLayerAppearance
    {
        public ChartLayerAppearance() { Series = new SeriesCollection(); }
        public string Key { get; set; }
        public string AxisXKey { get; set; }
        public string AxisYKey { get; set; }
        public string AxisY2Key { get; set; }
        public string ChartAreaKey { get; set; }
        public ChartType ChartType { get; set; }
        public object ChartTypeAppearance { get; set; }
        public SeriesCollection Series { get; private set; }
        /// <summary>Keys of the chart's series the layer draws, separated by '|'.</summary>
        public string SeriesList { get; set; }
        public bool Visible { get; set; } = true;
    }

    public class ChartLayerCollection : List<ChartLayerAppearance> { }

    public class CompositeLegend
    {
        public CompositeLegend() { ChartLayers = new ChartLayerCollection(); Border = new BorderAppearance(); LabelStyle = new LabelStyle(); BoundsMeasureType = MeasureType.Percentage; }
        public ChartLayerCollection ChartLayers { get; private set; }
        public BorderAppearance Border { get; private set; }
        public Rectangle Bounds { get; set; }
        public MeasureType BoundsMeasureType { get; set; }
        public LabelStyle LabelStyle { get; private set; }
        public PaintElement PE { get; set; }
    }

    public class CompositeLegendCollection : List<CompositeLegend> { }

    public class CompositeChartAppearance
    {
        public ChartAreaCollection ChartAreas { get; } = new ChartAreaCollection();
        public ChartLayerCollection ChartLayers { get; } = new ChartLayerCollection();
        public CompositeLegendCollection Legends { get; } = new CompositeLegendCollection();
        public SeriesCollection Series { get; } = new SeriesCollection();
    }

    public class LegendMargins { public int Left { get; set; } public int Right { get; set; } public int Top { get; set; } public int Bottom { get; set; } }

    public class LegendAppearance
    {
        public bool Visible { get; set; }
        public LegendLocation Location { get; set; } = LegendLocation.Right;
        public Color BackgroundColor { get; set; } = Color.Transparent;
        public Color BorderColor { get; set; } = Color.Gray;
        public int BorderThickness { get; set; } = 1;
        public Font Font { get; set; }
        public Color FontColor { get; set; } = Color.Black;
        public LegendMargins Margins { get; } = new LegendMargins();
        public int SpanPercentage { get; set; } = 25;
    }

    public class TitleAppearance
    {
        public string Text { get; set; }
        public Font Font { get; set; }
        public Color FontColor { get; set; } = Color.Black;
        public int Extent { get; set; } = 26;
        public bool Visible { get; set; } = true;
        public bool FontSizeBestFit { get; set; }
        public StringAlignment HorizontalAlign { get; set; } = StringAlignment.Center;
    }

    public class ColorAppearance
    {
        public ColorModels ModelStyle { get; set; }
        public Color[] CustomPalette { get; set; }
        public byte AlphaLevel { get; set; } = 255;
        public ColorScaling Scaling { get; set; }
        public Color ColorBegin { get; set; } = Color.SteelBlue;
        public Color ColorEnd { get; set; } = Color.LightSkyBlue;
        public SkinAppearance Skin { get; } = new SkinAppearance();
    }

    public class SkinAppearance { public PaintElementCollection PEs { get; } = new PaintElementCollection(); public bool ApplyRowWise { get; set; } }

    public class LineStyle
    {
        public LineDrawStyle DrawStyle { get; set; }
        public LineCapStyle StartStyle { get; set; }
        public LineCapStyle EndStyle { get; set; }
        public bool MidPointAnchors { get; set; }
    }

    public class EmptyAppearance { public LineStyle LineStyle { get; } = new LineStyle(); public bool ShowInLegend { get; set; } public string Text { get; set; } }

    public class DataAppearance
    {
        public EmptyAppearance EmptyStyle { get; } = new EmptyAppearance();
        public bool SwapRowsAndColumns { get; set; }
        public bool ZeroAligned { get; set; }
        public bool UseRowLabelsColumn { get; set; }
        public int RowLabelsColumn { get; set; }
    }

    public class TooltipAppearance
    {
        public Font Font { get; set; }
        public Color HighlightFillColor { get; set; }
        public Color HighlightOutlineColor { get; set; }
        public object TooltipControl { get; set; }
        public bool UseControl { get; set; }
        public string FormatString { get; set; }
    }

    public class View3DAppearance
    {
        public float XRotation { get; set; }
        public float YRotation { get; set; }
        public float ZRotation { get; set; }
        public float Scale { get; set; } = 100;
    }

    public class GradientEffect
    {
        public Color Color1 { get; set; }
        public Color Color2 { get; set; }
        public GradientStyle Style { get; set; }
        public bool Enabled { get; set; } = true;
    }

    /// <summary>Paints one data point (by row and column) with its own paint element.</summary>
    public class Override
    {
        public int Row { get; set; } = -2;
        public int Column { get; set; } = -2;
        public bool Enabled { get; set; } = true;
        public PaintElement PE { get; set; }
        internal bool Matches(int row, int column) { return Enabled && (Row == -2 || Row == row) && (Column == -2 || Column == column); }
    }

    public class OverrideCollection : List<Override> { }

    public class OverrideAppearance { public OverrideCollection Overrides { get; } = new OverrideCollection(); }
}

namespace Infragistics.Win.UltraWinChart
{
    /// <summary>The chart control.</summary>
    public class UltraChart : Control, ISupportInitialize
    {
        static readonly Color[] DefaultPalette = { Color.SteelBlue, Color.IndianRed, Color.SeaGreen, Color.Goldenrod, Color.MediumPurple, Color.Chocolate, Color.CadetBlue, Color.OliveDrab, Color.Orchid, Color.SlateGray };
        object _dataSource;
        DataTable _table;
        readonly List<KeyValuePair<RectangleF, ChartDataEventArgs>> _hits = new List<KeyValuePair<RectangleF, ChartDataEventArgs>>();
        readonly System.Windows.Forms.ToolTip _tip = new System.Windows.Forms.ToolTip();
        string _tipText;

        public UltraChart()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
            BackColor = Color.White;
        }

        public ChartType ChartType { get; set; }
        public AxisAppearance Axis { get; } = new AxisAppearance();
        public BorderAppearance Border { get; } = new BorderAppearance();
        public BorderStyle BorderStyle { get; set; }
        public BoxChartAppearance BoxChart { get; } = new BoxChartAppearance();
        public ColorAppearance ColorModel { get; } = new ColorAppearance();
        public ColumnChartAppearance ColumnChart { get; } = new ColumnChart3DAppearance();
        public ColumnChartAppearance BarChart { get; } = new ColumnChartAppearance();
        public CompositeChartAppearance CompositeChart { get; } = new CompositeChartAppearance();
        public DataAppearance Data { get; } = new DataAppearance();
        public DoughnutChartAppearance DoughnutChart { get; } = new DoughnutChartAppearance();
        public LegendAppearance Legend { get; } = new LegendAppearance();
        public LineChartAppearance LineChart { get; } = new LineChartAppearance();
        public OverrideAppearance Override { get; } = new OverrideAppearance();
        public PieChartAppearance PieChart { get; } = new PieChartAppearance();
        public RadarChartAppearance RadarChart { get; set; } = new RadarChartAppearance();
        public TitleAppearance TitleTop { get; } = new TitleAppearance();
        public TitleAppearance TitleBottom { get; } = new TitleAppearance { Visible = false };
        /// <summary>
        /// Draw never draws TitleLeft, even when it is made visible. The library draws it along the
        /// left edge of the chart.
        /// </summary>
        public TitleAppearance TitleLeft { get; } = new TitleAppearance { Visible = false };
        public TooltipAppearance Tooltips { get; } = new TooltipAppearance();
        /// <summary>
        /// Never read by the drawing here. The library uses these rotations and the scale to draw
        /// its 3D chart types in perspective.
        /// </summary>
        public View3DAppearance Transform3D { get; set; } = new View3DAppearance();
        public Hashtable LabelHash { get; set; } = new Hashtable();
        public bool EmptyChartText { get; set; }

        public event ChartDataClickedEventHandler ChartDataClicked;
        public event ChartDataInvalidEventHandler InvalidDataReceived;

        public void BeginInit() { }
        public void EndInit() { Invalidate(); }

        /// <summary>The data to draw: a DataTable (or DataView), or a two-dimensional array of numbers.</summary>
        public object DataSource { get { return _dataSource; } set { _dataSource = value; } }

        /// <summary>Takes the data of DataSource.</summary>
        public void DataBind()
        {
            _table = null;
            if (_dataSource is DataTable) _table = (DataTable)_dataSource;
            else if (_dataSource is DataView) _table = ((DataView)_dataSource).ToTable();
            else if (_dataSource is DataSet && ((DataSet)_dataSource).Tables.Count > 0) _table = ((DataSet)_dataSource).Tables[0];
            else if (_dataSource is double[,])
            {
                double[,] a = (double[,])_dataSource;
                _table = new DataTable();
                for (int c = 0; c < a.GetLength(1); c++) _table.Columns.Add("Column " + (c + 1), typeof(double));
                for (int r = 0; r < a.GetLength(0); r++) { DataRow row = _table.NewRow(); for (int c = 0; c < a.GetLength(1); c++) row[c] = a[r, c]; _table.Rows.Add(row); }
            }
            Invalidate();
        }

        public void InvalidateLayers() { Invalidate(); }

        Color PaletteColor(int i)
        {
            // ColorModel.ModelStyle, Scaling, ColorBegin and ColorEnd are never read here. Colours
            // come from CustomPalette when it has any entries, else from the fixed palette,
            // cycling by index: index 12 of the ten-colour default gives entry 2, SeaGreen. The
            // library picks colours by the model style instead, for example a range from
            // ColorBegin to ColorEnd for LinearRange.
            Color[] pal = ColorModel.CustomPalette != null && ColorModel.CustomPalette.Length > 0 ? ColorModel.CustomPalette : DefaultPalette;
            Color c = pal[i % pal.Length];
            return ColorModel.AlphaLevel < 255 ? Color.FromArgb(ColorModel.AlphaLevel * c.A / 255, c) : c;
        }

        Color PointColor(int row, int column, int index)
        {
            foreach (Infragistics.UltraChart.Resources.Appearance.Override o in Override.Overrides)
                if (o.Matches(row, column) && o.PE != null && !o.PE.Fill.IsEmpty) return o.PE.FillColor(o.PE.Fill);
            return PaletteColor(index);
        }

        /// <summary>The table as a matrix: row labels, column labels and the numbers (NaN where empty).</summary>
        bool Matrix(out string[] rowLabels, out string[] colLabels, out double[,] values)
        {
            rowLabels = colLabels = null; values = null;
            if (_table == null) return false;
            List<DataColumn> numeric = _table.Columns.Cast<DataColumn>().Where(c => IsNumeric(c.DataType)).ToList();
            DataColumn label = _table.Columns.Cast<DataColumn>().FirstOrDefault(c => !IsNumeric(c.DataType));
            if (numeric.Count == 0 || _table.Rows.Count == 0) return false;
            int rows = _table.Rows.Count, cols = numeric.Count;
            double[,] v = new double[rows, cols];
            string[] rl = new string[rows];
            for (int r = 0; r < rows; r++)
            {
                DataRow dr = _table.Rows[r];
                rl[r] = label == null ? (r + 1).ToString() : Convert.ToString(dr[label]);
                for (int c = 0; c < cols; c++) v[r, c] = dr[numeric[c]] == DBNull.Value ? double.NaN : Convert.ToDouble(dr[numeric[c]]);
            }
            string[] cl = numeric.Select(c => string.IsNullOrEmpty(c.Caption) ? c.ColumnName : c.Caption).ToArray();
            if (Data.SwapRowsAndColumns)
            {
                double[,] t = new double[cols, rows];
                for (int r = 0; r < rows; r++) for (int c = 0; c < cols; c++) t[c, r] = v[r, c];
                v = t; string[] s = rl; rl = cl; cl = s;
            }
            rowLabels = rl; colLabels = cl; values = v;
            return true;
        }

        static bool IsNumeric(Type t)
        {
            return t == typeof(double) || t == typeof(float) || t == typeof(int) || t == typeof(long) || t == typeof(decimal) || t == typeof(short) || t == typeof(byte) || t == typeof(uint) || t == typeof(ulong);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Draw(e.Graphics, ClientRectangle);
        }

        /// <summary>Draws the chart into a rectangle of a graphics.</summary>
        void Draw(Graphics g, Rectangle bounds)
        {
            _hits.Clear();
            g.SmoothingMode = SmoothingMode.AntiAlias;
            using (SolidBrush b = new SolidBrush(BackColor)) g.FillRectangle(b, bounds);
            Rectangle r = bounds;
            if (TitleTop.Visible && !string.IsNullOrEmpty(TitleTop.Text))
            {
                Rectangle t = new Rectangle(r.X, r.Y, r.Width, TitleTop.Extent);
                DrawText(g, TitleTop.Text, TitleTop.Font ?? new Font(Font.FontFamily, Font.Size + 2, FontStyle.Bold), TitleTop.FontColor, t, TitleTop.HorizontalAlign, StringAlignment.Center);
                r = new Rectangle(r.X, r.Y + t.Height, r.Width, r.Height - t.Height);
            }
            if (TitleBottom.Visible && !string.IsNullOrEmpty(TitleBottom.Text))
            {
                Rectangle t = new Rectangle(r.X, r.Bottom - TitleBottom.Extent, r.Width, TitleBottom.Extent);
                DrawText(g, TitleBottom.Text, TitleBottom.Font ?? Font, TitleBottom.FontColor, t, TitleBottom.HorizontalAlign, StringAlignment.Center);
                r.Height -= t.Height;
            }
            r.Inflate(-5, -5);

            if (ChartType == ChartType.CompositeChart) { DrawComposite(g, r); return; }

            string[] rows, cols; double[,] v;
            if (!Matrix(out rows, out cols, out v))
            {
                ChartDataInvalidEventArgs inv = new ChartDataInvalidEventArgs("No data");
                if (InvalidDataReceived != null) InvalidDataReceived(this, inv);
                DrawText(g, inv.Text, inv.LabelStyle.Font ?? Font, inv.LabelStyle.FontColor.IsEmpty ? Color.Gray : inv.LabelStyle.FontColor, r, StringAlignment.Center, StringAlignment.Center);
                return;
            }
            bool pie = ChartType == ChartType.PieChart || ChartType == ChartType.PieChart3D || ChartType == ChartType.DoughnutChart || ChartType == ChartType.DoughnutChart3D;
            if (Legend.Visible) r = DrawLegend(g, r, pie ? rows : cols, Legend);
            switch (ChartType)
            {
                // PieChart3D and DoughnutChart3D are drawn here as the flat pie and doughnut. The
                // library draws them tilted and rotated by Transform3D.
                case ChartType.PieChart: case ChartType.PieChart3D: DrawPie(g, r, rows, v, 0, PieChart, false); break;
                case ChartType.DoughnutChart: case ChartType.DoughnutChart3D: DrawPie(g, r, rows, v, 0, DoughnutChart, true); break;
                case ChartType.RadarChart: DrawRadar(g, r, rows, cols, v); break;
                // ScatterChart is drawn here as line series over evenly spaced columns. The
                // library plots each point at its own numeric x and y position.
                case ChartType.LineChart: case ChartType.AreaChart: case ChartType.ScatterChart: DrawLines(g, r, rows, cols, v, ChartType == ChartType.AreaChart); break;
                case ChartType.BarChart: case ChartType.StackBarChart: DrawColumns(g, r, rows, cols, v, ChartType == ChartType.StackBarChart, true); break;
                // The default branch covers ColumnChart, StackColumnChart, ColumnChart3D and
                // BoxChart, so 3D columns and box charts come out as flat columns here. The
                // library draws 3D columns and box-and-whisker plots for those types.
                default: DrawColumns(g, r, rows, cols, v, ChartType == ChartType.StackColumnChart, false); break;
            }
        }

        static void DrawText(Graphics g, string text, Font font, Color color, RectangleF r, StringAlignment h, StringAlignment v)
        {
            using (SolidBrush b = new SolidBrush(color.IsEmpty ? Color.Black : color))
            using (StringFormat f = new StringFormat { Alignment = h, LineAlignment = v, Trimming = StringTrimming.EllipsisCharacter })
                g.DrawString(text ?? "", font, b, r, f);
        }

        Rectangle DrawLegend(Graphics g, Rectangle r, string[] labels, LegendAppearance legend)
        {
            Font font = legend.Font ?? Font;
            int span = Math.Max(10, legend.SpanPercentage);
            Rectangle lr;
            bool side = legend.Location == LegendLocation.Left || legend.Location == LegendLocation.Right;
            if (side)
            {
                int w = r.Width * span / 100;
                lr = legend.Location == LegendLocation.Right ? new Rectangle(r.Right - w, r.Y, w, r.Height) : new Rectangle(r.X, r.Y, w, r.Height);
                r = legend.Location == LegendLocation.Right ? new Rectangle(r.X, r.Y, r.Width - w - 4, r.Height) : new Rectangle(r.X + w + 4, r.Y, r.Width - w - 4, r.Height);
            }
            else
            {
                int h = r.Height * span / 100;
                lr = legend.Location == LegendLocation.Bottom ? new Rectangle(r.X, r.Bottom - h, r.Width, h) : new Rectangle(r.X, r.Y, r.Width, h);
                r = legend.Location == LegendLocation.Bottom ? new Rectangle(r.X, r.Y, r.Width, r.Height - h - 4) : new Rectangle(r.X, r.Y + h + 4, r.Width, r.Height - h - 4);
            }
            if (legend.BackgroundColor.A > 0) using (SolidBrush b = new SolidBrush(legend.BackgroundColor)) g.FillRectangle(b, lr);
            if (legend.BorderThickness > 0) using (Pen p = new Pen(legend.BorderColor, legend.BorderThickness)) g.DrawRectangle(p, lr);
            int y = lr.Y + 4, x = lr.X + 4, lh = font.Height + 2;
            for (int i = 0; i < labels.Length; i++)
            {
                using (SolidBrush b = new SolidBrush(PaletteColor(i))) g.FillRectangle(b, x, y + 2, lh - 4, lh - 4);
                DrawText(g, labels[i], font, legend.FontColor, new RectangleF(x + lh, y, (side ? lr.Right : lr.Right) - x - lh - 2, lh), StringAlignment.Near, StringAlignment.Center);
                if (side) y += lh;
                else { x += lr.Width / Math.Max(1, labels.Length); }
                if (y > lr.Bottom - lh) break;
            }
            return r;
        }

        void Range(double[,] v, bool stacked, out double min, out double max)
        {
            min = 0; max = 0;
            int rows = v.GetLength(0), cols = v.GetLength(1);
            for (int i = 0; i < rows; i++)
            {
                double pos = 0, neg = 0;
                for (int j = 0; j < cols; j++)
                {
                    double x = v[i, j];
                    if (double.IsNaN(x)) continue;
                    if (stacked) { if (x > 0) pos += x; else neg += x; }
                    else { max = Math.Max(max, x); min = Math.Min(min, x); }
                }
                if (stacked) { max = Math.Max(max, pos); min = Math.Min(min, neg); }
            }
            if (max == min) max = min + 1;
        }

        void ApplyRange(AxisItem axis, ref double min, ref double max)
        {
            if (axis.RangeType == AxisRangeType.Custom && axis.RangeMax > axis.RangeMin) { min = axis.RangeMin; max = axis.RangeMax; }
        }

        /// <summary>Draws the value axis (grid lines and numbers) and returns the plot rectangle.</summary>
        Rectangle DrawValueAxis(Graphics g, Rectangle r, double min, double max, AxisItem axis, bool horizontal, int categoryExtent)
        {
            Font font = axis.Labels.Font ?? Font;
            int ext = axis.Visible ? Math.Max(axis.Extent, 20) : 0;
            Rectangle plot = horizontal ? new Rectangle(r.X + categoryExtent, r.Y, r.Width - categoryExtent, r.Height - ext)
                                        : new Rectangle(r.X + ext, r.Y, r.Width - ext, r.Height - categoryExtent);
            if (plot.Width <= 0 || plot.Height <= 0) return plot;
            double step = axis.TickmarkStyle == AxisTickStyle.DataInterval && axis.TickmarkInterval > 0 ? axis.TickmarkInterval : NiceStep((max - min) / 5);
            using (Pen grid = new Pen(Color.FromArgb(axis.MajorGridLines.AlphaLevel, axis.MajorGridLines.Color), Math.Max(1, axis.MajorGridLines.Thickness)))
            {
                grid.DashStyle = Dash(axis.MajorGridLines.DrawStyle);
                for (double t = Math.Ceiling(min / step) * step; t <= max + step / 1000; t += step)
                {
                    float pos = (float)((t - min) / (max - min));
                    // A token format such as <DATA_VALUE:0.##> is not expanded here. Any
                    // ItemFormatString containing '<' falls back to four significant digits,
                    // whereas the library fills the token with the tick value in the given format.
                    string label = string.IsNullOrEmpty(axis.Labels.ItemFormatString) || axis.Labels.ItemFormatString.Contains("<") ? t.ToString("G4") : t.ToString(axis.Labels.ItemFormatString);
                    if (horizontal)
                    {
                        float x = plot.X + pos * plot.Width;
                        if (axis.MajorGridLines.Visible) g.DrawLine(grid, x, plot.Y, x, plot.Bottom);
                        if (axis.Visible && axis.Labels.Visible) DrawText(g, label, font, axis.Labels.FontColor, new RectangleF(x - 30, plot.Bottom + 2, 60, ext - 2), StringAlignment.Center, StringAlignment.Near);
                    }
                    else
                    {
                        float y = plot.Bottom - pos * plot.Height;
                        if (axis.MajorGridLines.Visible) g.DrawLine(grid, plot.X, y, plot.Right, y);
                        if (axis.Visible && axis.Labels.Visible) DrawText(g, label, font, axis.Labels.FontColor, new RectangleF(r.X, y - font.Height / 2f, ext - 3, font.Height), StringAlignment.Far, StringAlignment.Center);
                    }
                }
            }
            using (Pen p = new Pen(axis.LineColor, Math.Max(1, axis.LineThickness)))
            {
                g.DrawLine(p, plot.X, plot.Bottom, plot.Right, plot.Bottom);
                g.DrawLine(p, plot.X, plot.Y, plot.X, plot.Bottom);
            }
            return plot;
        }

        static double NiceStep(double raw)
        {
            if (raw <= 0 || double.IsNaN(raw) || double.IsInfinity(raw)) return 1;
            double mag = Math.Pow(10, Math.Floor(Math.Log10(raw)));
            double n = raw / mag;
            return (n <= 1 ? 1 : n <= 2 ? 2 : n <= 5 ? 5 : 10) * mag;
        }

        static DashStyle Dash(LineDrawStyle s)
        {
            switch (s) { case LineDrawStyle.Dash: return DashStyle.Dash; case LineDrawStyle.Dot: return DashStyle.Dot; case LineDrawStyle.DashDot: return DashStyle.DashDot; case LineDrawStyle.DashDotDot: return DashStyle.DashDotDot; default: return DashStyle.Solid; }
        }

        void DrawColumns(Graphics g, Rectangle r, string[] rows, string[] cols, double[,] v, bool stacked, bool horizontal)
        {
            double min, max;
            Range(v, stacked, out min, out max);
            AxisItem valueAxis = horizontal ? Axis.X : Axis.Y, catAxis = horizontal ? Axis.Y : Axis.X;
            ApplyRange(valueAxis, ref min, ref max);
            Font catFont = catAxis.Labels.Font ?? Font;
            int catExt = catAxis.Visible ? Math.Max(catAxis.Extent, catFont.Height + 4) : 0;
            Rectangle plot = DrawValueAxis(g, r, min, max, valueAxis, horizontal, catExt);
            if (plot.Width <= 0 || plot.Height <= 0) return;
            int nRows = rows.Length, nCols = cols.Length;
            float groupSize = (horizontal ? plot.Height : plot.Width) / (float)nRows;
            float gap = groupSize * 0.15f;
            float barSize = stacked ? groupSize - 2 * gap : (groupSize - 2 * gap) / nCols;
            Func<double, float> pos = x => (float)((x - min) / (max - min));
            for (int i = 0; i < nRows; i++)
            {
                float start = (horizontal ? plot.Y : plot.X) + i * groupSize + gap;
                double pAcc = 0, nAcc = 0;
                for (int j = 0; j < nCols; j++)
                {
                    double x = v[i, j];
                    if (double.IsNaN(x)) continue;
                    double from = 0, to = x;
                    if (stacked) { if (x >= 0) { from = pAcc; pAcc += x; to = pAcc; } else { from = nAcc; nAcc += x; to = nAcc; } }
                    float a = pos(Math.Max(min, Math.Min(from, to))), b = pos(Math.Min(max, Math.Max(from, to)));
                    float s = stacked ? start : start + j * barSize;
                    RectangleF bar = horizontal ? new RectangleF(plot.X + a * plot.Width, s, (b - a) * plot.Width, barSize)
                                                : new RectangleF(s, plot.Bottom - b * plot.Height, barSize, (b - a) * plot.Height);
                    using (SolidBrush br = new SolidBrush(PointColor(i, j, nCols > 1 ? j : i))) g.FillRectangle(br, bar);
                    _hits.Add(new KeyValuePair<RectangleF, ChartDataEventArgs>(bar, new ChartDataEventArgs(i, j, x, rows[i], cols[j])));
                }
                if (catAxis.Visible && catAxis.Labels.Visible)
                {
                    RectangleF lr = horizontal ? new RectangleF(r.X, start, catExt - 3, groupSize - 2 * gap) : new RectangleF(start - gap, plot.Bottom + 2, groupSize, catExt - 2);
                    DrawText(g, rows[i], catFont, catAxis.Labels.FontColor, lr, horizontal ? StringAlignment.Far : StringAlignment.Center, horizontal ? StringAlignment.Center : StringAlignment.Near);
                }
            }
        }

        void DrawLines(Graphics g, Rectangle r, string[] rows, string[] cols, double[,] v, bool area)
        {
            double min, max;
            Range(v, false, out min, out max);
            ApplyRange(Axis.Y, ref min, ref max);
            Font catFont = Axis.X.Labels.Font ?? Font;
            int catExt = Axis.X.Visible ? Math.Max(Axis.X.Extent, catFont.Height + 4) : 0;
            Rectangle plot = DrawValueAxis(g, r, min, max, Axis.Y, false, catExt);
            if (plot.Width <= 0 || plot.Height <= 0) return;
            int nRows = rows.Length, nCols = cols.Length;
            float dx = nCols > 1 ? plot.Width / (float)(nCols - 1) : plot.Width;
            for (int i = 0; i < nRows; i++)
            {
                List<PointF> pts = new List<PointF>();
                for (int j = 0; j < nCols; j++)
                {
                    if (double.IsNaN(v[i, j])) continue;
                    PointF p = new PointF(plot.X + j * dx, plot.Bottom - (float)((v[i, j] - min) / (max - min)) * plot.Height);
                    pts.Add(p);
                    _hits.Add(new KeyValuePair<RectangleF, ChartDataEventArgs>(new RectangleF(p.X - 4, p.Y - 4, 8, 8), new ChartDataEventArgs(i, j, v[i, j], rows[i], cols[j])));
                }
                if (pts.Count == 0) continue;
                Color c = PaletteColor(i);
                if (area && pts.Count > 1)
                {
                    List<PointF> poly = new List<PointF>(pts) { new PointF(pts[pts.Count - 1].X, plot.Bottom), new PointF(pts[0].X, plot.Bottom) };
                    using (SolidBrush b = new SolidBrush(Color.FromArgb(120, c))) g.FillPolygon(b, poly.ToArray());
                }
                using (Pen p = new Pen(c, 2)) { if (pts.Count > 1) g.DrawLines(p, pts.ToArray()); else g.DrawEllipse(p, pts[0].X - 2, pts[0].Y - 2, 4, 4); }
            }
            if (Axis.X.Visible && Axis.X.Labels.Visible)
                for (int j = 0; j < nCols; j++)
                    DrawText(g, cols[j], catFont, Axis.X.Labels.FontColor, new RectangleF(plot.X + j * dx - dx / 2, plot.Bottom + 2, dx, catExt - 2), StringAlignment.Center, StringAlignment.Near);
        }

        void DrawPie(Graphics g, Rectangle r, string[] rows, double[,] v, int column, PieChartAppearance look, bool doughnut)
        {
            int d = Math.Min(r.Width, r.Height) - 10;
            if (d <= 0) return;
            Rectangle pie = new Rectangle(r.X + (r.Width - d) / 2, r.Y + (r.Height - d) / 2, d, d);
            double total = 0;
            for (int i = 0; i < rows.Length; i++) if (!double.IsNaN(v[i, column]) && v[i, column] > 0) total += v[i, column];
            if (total <= 0) return;
            float angle = look.StartAngle;
            Font font = look.Labels.Font ?? Font;
            for (int i = 0; i < rows.Length; i++)
            {
                double x = v[i, column];
                if (double.IsNaN(x) || x <= 0) continue;
                float sweep = (float)(360 * x / total);
                using (SolidBrush b = new SolidBrush(PointColor(i, column, i))) g.FillPie(b, pie, angle, sweep);
                g.DrawPie(Pens.White, pie, angle, sweep);
                double mid = (angle + sweep / 2) * Math.PI / 180;
                float lx = pie.X + d / 2f + (float)Math.Cos(mid) * d * 0.35f, ly = pie.Y + d / 2f + (float)Math.Sin(mid) * d * 0.35f;
                // Labels.FormatString is never read here. Each label is the share as a whole
                // percent, so a value of 1 out of a total of 3 shows as 33%. The library builds
                // the label from the format string instead.
                if (look.Labels.Visible && sweep > 12) DrawText(g, (100 * x / total).ToString("0") + "%", font, look.Labels.FontColor, new RectangleF(lx - 30, ly - font.Height / 2f, 60, font.Height), StringAlignment.Center, StringAlignment.Center);
                _hits.Add(new KeyValuePair<RectangleF, ChartDataEventArgs>(new RectangleF(lx - 8, ly - 8, 16, 16), new ChartDataEventArgs(i, column, x, rows[i], "")));
                angle += sweep;
            }
            if (doughnut)
            {
                int inner = d * Math.Max(10, Math.Min(90, ((DoughnutChartAppearance)look).InnerRadius)) / 100;
                using (SolidBrush b = new SolidBrush(BackColor)) g.FillEllipse(b, pie.X + (d - inner) / 2, pie.Y + (d - inner) / 2, inner, inner);
            }
        }

        void DrawRadar(Graphics g, Rectangle r, string[] rows, string[] cols, double[,] v)
        {
            int n = cols.Length;
            if (n < 3) { DrawLines(g, r, rows, cols, v, false); return; }
            int margin = Math.Max(RadarChart.SpacingAroundChart, Font.Height * 2);
            float radius = Math.Min(r.Width, r.Height) / 2f - margin;
            if (radius <= 0) return;
            PointF c = new PointF(r.X + r.Width / 2f, r.Y + r.Height / 2f);
            double min, max;
            Range(v, false, out min, out max);
            ApplyRange(Axis.Y, ref min, ref max);
            Func<int, double, PointF> at = (j, f) => { double a = -Math.PI / 2 + 2 * Math.PI * j / n; return new PointF(c.X + (float)(Math.Cos(a) * radius * f), c.Y + (float)(Math.Sin(a) * radius * f)); };
            using (Pen grid = new Pen(Color.LightGray))
            {
                for (int k = 1; k <= 4; k++) g.DrawPolygon(grid, Enumerable.Range(0, n).Select(j => at(j, k / 4.0)).ToArray());
                for (int j = 0; j < n; j++)
                {
                    g.DrawLine(grid, c, at(j, 1));
                    PointF lp = at(j, 1.12);
                    DrawText(g, cols[j], Axis.X.Labels.Font ?? Font, Axis.X.Labels.FontColor, new RectangleF(lp.X - 50, lp.Y - Font.Height / 2f, 100, Font.Height), StringAlignment.Center, StringAlignment.Center);
                }
            }
            for (int i = 0; i < rows.Length; i++)
            {
                PointF[] pts = Enumerable.Range(0, n).Select(j => at(j, double.IsNaN(v[i, j]) ? 0 : Math.Max(0, (v[i, j] - min) / (max - min)))).ToArray();
                Color col = PaletteColor(i);
                if (RadarChart.ColorFill) using (SolidBrush b = new SolidBrush(Color.FromArgb(90, col))) g.FillPolygon(b, pts);
                using (Pen p = new Pen(col, Math.Max(1, RadarChart.LineThickness))) g.DrawPolygon(p, pts);
            }
        }

        /// <summary>Draws the layers of a composite chart, each in its chart area.</summary>
        void DrawComposite(Graphics g, Rectangle r)
        {
            Dictionary<string, ISeries> byKey = new Dictionary<string, ISeries>();
            foreach (ISeries s in CompositeChart.Series) if (s.Key != null) byKey[s.Key] = s;
            int colorIndex = 0;
            foreach (ChartArea area in CompositeChart.ChartAreas)
            {
                Rectangle ar = Measure(area.Bounds, area.BoundsMeasureType, r);
                if (area.PE != null && !area.PE.Fill.IsEmpty) using (SolidBrush b = new SolidBrush(area.PE.FillColor(area.PE.Fill))) g.FillRectangle(b, ar);
                List<ChartLayerAppearance> layers = CompositeChart.ChartLayers.Where(l => l.Visible && (l.ChartAreaKey == null || l.ChartAreaKey == area.Key)).ToList();
                List<Tuple<ChartLayerAppearance, List<SeriesBase>>> data = layers.Select(l =>
                {
                    List<SeriesBase> list = l.Series.OfType<SeriesBase>().ToList();
                    if (!string.IsNullOrEmpty(l.SeriesList))
                        foreach (string k in l.SeriesList.Split('|')) { ISeries s; if (byKey.TryGetValue(k, out s) && s is SeriesBase && !list.Contains((SeriesBase)s)) list.Add((SeriesBase)s); }
                    return Tuple.Create(l, list.Where(s => s.Visible).ToList());
                }).ToList();
                List<NumericDataPoint> all = data.SelectMany(d => d.Item2).SelectMany(s => s.DataPoints).Where(p => !p.Empty).ToList();
                if (all.Count == 0) continue;
                AxisItem yAxis = area.Axes.FirstOrDefault(a => a.OrientationType == AxisNumber.Y_Axis) ?? Axis.Y;
                AxisItem xAxis = area.Axes.FirstOrDefault(a => a.OrientationType == AxisNumber.X_Axis) ?? Axis.X;
                int categories = data.SelectMany(d => d.Item2).Select(s => s.DataPoints.Count).DefaultIfEmpty(0).Max();
                // The series of a stacked layer share one column, each standing on the ones before
                // it (positive and negative values apart); the other column series get one each.
                List<SeriesBase> columnSeries = new List<SeriesBase>();
                List<int> slot = new List<int>();
                int slots = 0;
                foreach (Tuple<ChartLayerAppearance, List<SeriesBase>> d in data.Where(d => d.Item1.ChartType != ChartType.LineChart && d.Item1.ChartType != ChartType.AreaChart))
                {
                    bool stacked = d.Item1.ChartType == ChartType.StackColumnChart;
                    foreach (SeriesBase s in d.Item2) { columnSeries.Add(s); slot.Add(stacked ? slots : slots++); }
                    if (stacked && d.Item2.Count > 0) slots++;
                }
                double[,,] ends = new double[slots, categories, 2];
                double[][] bases = new double[columnSeries.Count][];
                for (int si = 0; si < columnSeries.Count; si++)
                {
                    bases[si] = new double[columnSeries[si].DataPoints.Count];
                    for (int pi = 0; pi < columnSeries[si].DataPoints.Count; pi++)
                    {
                        NumericDataPoint p = columnSeries[si].DataPoints[pi];
                        if (p.Empty) continue;
                        bases[si][pi] = ends[slot[si], pi, p.Value < 0 ? 1 : 0];
                        all.Add(new NumericDataPoint(ends[slot[si], pi, p.Value < 0 ? 1 : 0] += p.Value, null, false));
                    }
                }
                double min = Math.Min(0, all.Min(p => p.Value)), max = Math.Max(0, all.Max(p => p.Value));
                if (max == min) max = min + 1;
                ApplyRange(yAxis, ref min, ref max);
                Font catFont = xAxis.Labels.Font ?? Font;
                int catExt = xAxis.Visible ? Math.Max(xAxis.Extent, catFont.Height + 4) : 0;
                Rectangle plot = DrawValueAxis(g, ar, min, max, yAxis, false, catExt);
                if (plot.Width <= 0 || plot.Height <= 0 || categories == 0) continue;
                float group = plot.Width / (float)categories;
                Func<double, float> y = v => plot.Bottom - (float)((Math.Max(min, Math.Min(max, v)) - min) / (max - min)) * plot.Height;
                for (int si = 0; si < columnSeries.Count; si++)
                {
                    SeriesBase s = columnSeries[si];
                    float w = group * 0.7f / slots;
                    for (int pi = 0; pi < s.DataPoints.Count; pi++)
                    {
                        NumericDataPoint p = s.DataPoints[pi];
                        if (p.Empty) continue;
                        PaintElement pe = p.PE ?? (s.PEs.Count > 0 ? s.PEs[pi % s.PEs.Count] : null);
                        Color col = pe != null && !pe.Fill.IsEmpty ? pe.FillColor(pe.Fill) : PaletteColor(colorIndex + si);
                        double from = bases[si][pi], to = from + p.Value;
                        float x0 = plot.X + pi * group + group * 0.15f + slot[si] * w, top = Math.Min(y(to), y(from)), bottom = Math.Max(y(to), y(from));
                        RectangleF bar = new RectangleF(x0, top, w, bottom - top);
                        using (SolidBrush b = new SolidBrush(col)) g.FillRectangle(b, bar);
                        if (pe != null && !pe.Stroke.IsEmpty) using (Pen pen = new Pen(pe.Stroke, pe.StrokeWidth)) g.DrawRectangle(pen, bar.X, bar.Y, bar.Width, bar.Height);
                        _hits.Add(new KeyValuePair<RectangleF, ChartDataEventArgs>(bar, new ChartDataEventArgs(pi, si, p.Value, p.Label, s.Label)));
                    }
                }
                colorIndex += columnSeries.Count;
                foreach (Tuple<ChartLayerAppearance, List<SeriesBase>> d in data.Where(d => d.Item1.ChartType == ChartType.LineChart || d.Item1.ChartType == ChartType.AreaChart))
                {
                    LineChartAppearance look = d.Item1.ChartTypeAppearance as LineChartAppearance;
                    for (int si = 0; si < d.Item2.Count; si++)
                    {
                        SeriesBase s = d.Item2[si];
                        LineAppearance la = look != null && look.LineAppearances.Count > 0 ? look.LineAppearances[si % look.LineAppearances.Count] : null;
                        PaintElement pe = s.PEs.Count > 0 ? s.PEs[0] : null;
                        Color col = pe != null && !pe.Fill.IsEmpty ? pe.FillColor(pe.Fill) : PaletteColor(colorIndex++);
                        PointF[] pts = s.DataPoints.Select((p, i) => new { p, i }).Where(t => !t.p.Empty).Select(t => new PointF(plot.X + t.i * group + group / 2, y(t.p.Value))).ToArray();
                        if (pts.Length < 2) continue;
                        using (Pen pen = new Pen(col, la == null ? 2 : Math.Max(1, la.Thickness)) { DashStyle = la == null ? DashStyle.Solid : Dash(la.DrawStyle) }) g.DrawLines(pen, pts);
                    }
                }
                if (xAxis.Visible && xAxis.Labels.Visible)
                {
                    SeriesBase first = data.SelectMany(d => d.Item2).FirstOrDefault(s => s.DataPoints.Count == categories);
                    if (first != null)
                        for (int pi = 0; pi < categories; pi++)
                            DrawText(g, first.DataPoints[pi].Label, catFont, xAxis.Labels.FontColor, new RectangleF(plot.X + pi * group, plot.Bottom + 2, group, catExt - 2), StringAlignment.Center, StringAlignment.Near);
                }
                if (area.Border.Thickness > 0 && area.Border.Color.A > 0) using (Pen p = new Pen(area.Border.Color, area.Border.Thickness)) g.DrawRectangle(p, ar);
            }
            foreach (CompositeLegend legend in CompositeChart.Legends)
            {
                Rectangle lr = Measure(legend.Bounds, legend.BoundsMeasureType, r);
                List<SeriesBase> series = legend.ChartLayers.SelectMany(l => l.Series.OfType<SeriesBase>().Concat(string.IsNullOrEmpty(l.SeriesList) ? Enumerable.Empty<SeriesBase>() :
                    l.SeriesList.Split('|').Where(k => byKey.ContainsKey(k)).Select(k => byKey[k]).OfType<SeriesBase>())).Distinct().ToList();
                Font font = legend.LabelStyle.Font ?? Font;
                float x = lr.X + 2, h = font.Height;
                for (int i = 0; i < series.Count; i++)
                {
                    PaintElement pe = series[i].PEs.Count > 0 ? series[i].PEs[0] : null;
                    using (SolidBrush b = new SolidBrush(pe != null && !pe.Fill.IsEmpty ? pe.FillColor(pe.Fill) : PaletteColor(i))) g.FillRectangle(b, x, lr.Y + 2, h - 4, h - 4);
                    float w = lr.Width / (float)Math.Max(1, series.Count);
                    DrawText(g, series[i].Label, font, legend.LabelStyle.FontColor, new RectangleF(x + h, lr.Y, w - h, h + 2), StringAlignment.Near, StringAlignment.Center);
                    x += w;
                }
                if (legend.Border.Thickness > 0) using (Pen p = new Pen(legend.Border.Color, legend.Border.Thickness)) g.DrawRectangle(p, lr);
            }
        }

        static Rectangle Measure(Rectangle bounds, MeasureType type, Rectangle within)
        {
            if (type == MeasureType.Pixels) return bounds;
            return new Rectangle(within.X + within.Width * bounds.X / 100, within.Y + within.Height * bounds.Y / 100, within.Width * bounds.Width / 100, within.Height * bounds.Height / 100);
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            foreach (KeyValuePair<RectangleF, ChartDataEventArgs> h in _hits)
                if (h.Key.Contains(e.Location)) { if (ChartDataClicked != null) ChartDataClicked(this, h.Value); return; }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            string text = null;
            foreach (KeyValuePair<RectangleF, ChartDataEventArgs> h in _hits)
                if (h.Key.Contains(e.Location)) { text = TooltipText(h.Value); break; }
            if (text == _tipText) return;
            _tipText = text;
            _tip.SetToolTip(this, text);
        }

        /// <summary>The tool tip of a point: Tooltips.FormatString with its tokens (&lt;DATA_VALUE&gt;, &lt;ITEM_LABEL&gt;,
        /// &lt;SERIES_LABEL&gt; and the keys of LabelHash) filled in, or "label: value".</summary>
        string TooltipText(ChartDataEventArgs p)
        {
            string format = Tooltips.FormatString;
            if (string.IsNullOrEmpty(format)) return (string.IsNullOrEmpty(p.RowLabel) ? "" : p.RowLabel + ": ") + p.DataValue.ToString("G6");
            Hashtable context = new Hashtable { { "DATA_ROW", p.DataRow }, { "DATA_COLUMN", p.DataColumn }, { "DATA_VALUE", p.DataValue }, { "ITEM_LABEL", p.ColumnLabel }, { "SERIES_LABEL", p.RowLabel } };
            // Only the bare tokens are replaced here. A token carrying a format, such as
            // <DATA_VALUE:00.##>, stays in the text as written, while the library formats the
            // value by it.
            string s = format.Replace("<DATA_VALUE>", p.DataValue.ToString("G6")).Replace("<ITEM_LABEL>", p.ColumnLabel ?? "").Replace("<SERIES_LABEL>", p.RowLabel ?? "");
            if (LabelHash != null)
                foreach (DictionaryEntry e in LabelHash)
                {
                    Infragistics.UltraChart.Resources.IRenderLabel r = e.Value as Infragistics.UltraChart.Resources.IRenderLabel;
                    if (r != null) s = s.Replace("<" + e.Key + ">", r.ToString(context));
                }
            return s;
        }

        /// <summary>Draws the chart into a bitmap (the drawing is done here, not by the window).</summary>
        public new void DrawToBitmap(Bitmap bitmap, Rectangle targetBounds)
        {
            using (Graphics g = Graphics.FromImage(bitmap)) Draw(g, targetBounds);
        }

        /// <summary>Draws the chart into a graphics.</summary>
        public void RenderPdfFriendlyGraphics(Graphics g) { Draw(g, ClientRectangle); }
        public void RenderPdfFriendlyGraphics(Graphics g, int width, int height) { Draw(g, new Rectangle(0, 0, width, height)); }

        protected override void Dispose(bool disposing) { if (disposing) _tip.Dispose(); base.Dispose(disposing); }
    }

}
