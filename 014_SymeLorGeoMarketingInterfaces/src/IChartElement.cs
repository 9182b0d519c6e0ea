using System;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Interfaces
{
      /// <summary>
        /// Specifies how the orientation of charts is being decided upon.
        /// </summary>
    [Serializable]
    public enum ChartCompareType
    {
        /// <summary>
        /// Chart orientation is calculated within the column, meaning the maximal value defines the maximum height/radius of all charts.
        /// </summary>
        InColumn,

        /// <summary>
        /// Chart orientation ist calculated within the row, meaning the sum of all values defines the maximum height/radius of all charts
        /// (generally only makes sense for certain chart types).
        /// </summary>
        InRow,

        /// <summary>
        /// (Reserved) Chart orientation is calculated globally (within the layer).
        /// </summary>
        Global,
    }

    /// <summary>
    /// Represents the appearance of an individual chart in a chart element.
    /// </summary>
    [Serializable]
    public struct ChartDescription
    {
        /// <summary>
        /// The chart type for this chart. If a chart uses more the one column for visualizing/charting, all columns will be shown with the same
        /// chart type.
        /// </summary>
        public ChartType Type;

        /// <summary>
        /// If the charts refer to a layer containing an owner structure, specifies wether one chart per owner is drawn (<b>true</b>)
        /// or one chart for every object (<b>false</b>). If the selected layer does not contain an owner structure, this property has no meaning.
        /// </summary>
        public bool SingleObjects;

        /// <summary>
        /// Contains the column ID for every column that should be châarted for this chart.
        /// </summary>
        public int[] ColumnIDs;

        /// <summary>
        /// Contians the column ID of the column that represents the captions.
        /// </summary>
        public int ObjectNameColumnID;

        /// <summary>
        /// Contains the brush descriptions of the brushes that shoud be used for charting
        /// (after index <i>i</i> the brush for the column with ID <i>ColumnIDs[i</i>]).
        /// </summary>
        public BrushDescription[] Brushes;

        /// <summary>
        /// If applicable, contains the symbol descriptions of symbols that should be used
        /// for charting (after index <i>i</i> the symbol for the column with ID <i>ColumnIDs[i</i>]).
        /// </summary>
        public SymbolDescription[] Symbols;

        /// <summary>
        /// Contains the captions that should be used for label de as popup title for the charted columns.
        /// </summary>
        public string[] ColumnCaptions;

        /// <summary>
        /// Specifies the maximum size of the charting charts measured in millimeters/inch
        /// (according to the user's measurement system setting).
        /// For the actual size used, see the field <see cref="SizeFixation"/>.
        /// </summary>
        public float MaximumChartSize;

        /// <summary>
        /// Specifies if and how chart sizes are related of each other.
        /// </summary>
        public SizeFixationType SizeFixation;

        /// <summary>
        /// Specifies how the size of charts is calculated with regard to an intersection or common maximum of multiple charts.
        /// </summary>
        public ChartCompareType CompareType;

        /// <summary>
        /// Meaning dependends on cartographic type.
        /// </summary>
        public float UnitsPerCube;

        /// <summary>
        /// Where the chart sits relative to the object's anchor point.
        /// </summary>
        public System.Drawing.ContentAlignment Alignment;
        public ChartFaceDirection FaceDirection;
        public ChartLabelType LabelType;
        public ChartLabelPosition LabelPosition;
        public ChartLabelType XAxisLabelType;
        public FontDescription LabelFont;
        /// <summary>
        /// Kept only so stored data stays compatible. Setting it changes nothing.
        /// </summary>
        [Obsolete("This setting is no longer evaluated.")]
        public bool ScaleFontWithChart;
        /// <summary>
        /// Whether the chart base and Y axis are drawn.
        /// </summary>
        public bool DrawBase;
        public bool DrawYAxis;

        /// <summary>
        /// Specifies the explosion factor for this chart (only valid for 3D pie charts). 
        /// </summary>
        /// <remarks>
        /// The possible range is zero (the chart is not exploded at all) to 1 (the chart elements
        /// are separated so that the outer elements are moved away from the central one for
        /// their whole width).
        /// </remarks>
        public float ExplosionFactor;
    }

    /// <summary>
    /// Represents the chart types that can be applied on a chart element (and multiple values within a chart element).
    /// </summary>
    [Serializable]
    public enum ChartType
    {
        /// <summary>
        /// Multiple values (spread around the node point) are connected,
        /// the space between the lines and the node point is <b>not</b> filled.
        /// </summary>
        Line = 0x00,

        /// <summary>
        /// Multiple values (spread around the node point) are connected,
        /// the space between the lines and the node point <b>is</b> filled
        /// with the color the values use.
        /// </summary>
        LineWithArea = Line | 0x01,

        /// <summary>
        /// Bar chart with several columns with a normal orientation; all columns have the same size.
        /// </summary>
        Bars2D = 0x10,

        /// <summary>
        /// Bar chart with several columns with a symbol orientation; all columns have the same size.
        /// </summary>
        BarsSymbol = 0x11,

        /// <summary>
        /// Bar chart with several columns with a box shape; all columns have the same size.
        /// </summary>
        BarsBox = 0x12,

        /// <summary>
        /// Bar chart with several columns with a cylinder shape; all columns have the same size.
        /// </summary>
        BarsCylinder = 0x13,

        /// <summary>
        /// Bar chart with several columns with a spire shape; all columns have the same size.
        /// </summary>
        BarsPyramid = 0x14,

        /// <summary>
        /// Bar chart with several columns with a cone shape; all columns have the same size.
        /// </summary>
        BarsCone = 0x15,

        /// <summary>
        /// Bar chart with several columns with a spiretrunc shape; all columns have the same size.
        /// </summary>
        BarsPyramidFrustum = 0x16,
        
        /// <summary>
        /// Bar chart with several columns with a conetrunc shape; all columns have the same size.
        /// </summary>
        BarsConeFrustum = 0x17,
        
        /// <summary>
        /// Stacked chart with several columns with a normal orientation; the height of all columns together
        /// is always the same height.
        /// </summary>
        Stack2D = 0x20,
        
        /// <summary>
        /// Stacked chart with several columns with a box shape; the height of all columns together
        /// is always the same height.
        /// </summary>
        StackBox = 0x22,
        
        /// <summary>
        /// Stacked chart with several columns with a cylinder shape; the height of all columns together
        /// is always the same height.
        /// </summary>
        StackCylinder = 0x23,
        
        /// <summary>
        /// Stacked chart with several columns with a spire shape; the height of all columns together
        /// is always the same height.
        /// </summary>
        StackPyramid = 0x24,
        
        /// <summary>
        /// Stacked chart with several columns with a cone shape; the height of all columns together
        /// is always the same height.
        /// </summary>
        StackCone = 0x25,
        
        /// <summary>
        /// Stacked chart with several columns with a spiretrunc shape; the height of all columns together
        /// is always the same height.
        /// </summary>
        StackPyramidFrustum = 0x26,
        
        /// <summary>
        /// Stacked chart with several columns with a conetrunc shape; the height of all columns together
        /// is always the same height.
        /// </summary>
        StackConeFrustum = 0x27,
        
        /// <summary>
        /// 2D pie chart; the pie is standing and stays in the horizontal plane.
        /// </summary>
        Pie2D = 0x30,
        
        /// <summary>
        /// 3D pie chart; the pie is standing and stays in the horizontal plane.
        /// </summary>
        PieStanding = 0x31,

        /// <summary>
        /// 3D pie chart; the pie is lying and stays in the vertical plane.
        /// </summary>
        PieLying = 0x32,
        
        /// <summary>
        /// Halved 2D pie chart; the pie is standing and stays in the horizontal plane.
        /// </summary>
        HalfPie2D = 0x38,
        
        /// <summary>
        /// Halved 3D pie chart; the pie is standing and stays in the horizontal plane.
        /// </summary>
        HalfPieStanding = 0x39,

        /// <summary>
        /// Halved 3D pie chart; the pie is lying and stays in the vertical plane.
        /// </summary>
        HalfPieLying = 0x3A,

        /// <summary>
        /// 2D pie chart as part of a ring; the pie is standing and stays in the horizontal plane.
        /// </summary>
        Ring2D = 0x40,

        /// <summary>
        /// 3D pie chart as part of a ring; the pie is standing and stays in the horizontal plane.
        /// </summary>
        RingStanding = 0x41,

        /// <summary>
        /// 3D pie chart as part of a ring; the pie is lying and stays in the vertical plane.
        /// </summary>
        RingLying = 0x42,

        /// <summary>
        /// Halved 2D pie chart as part of a ring; the pie is standing and stays in the horizontal plane.
        /// </summary>
        HalfRing2D = 0x48,

        /// <summary>
        /// Halved 3D pie chart as part of a ring; the pie is standing and stays in the horizontal plane.
        /// </summary>
        HalfRingStanding = 0x49,

        /// <summary>
        /// Halved 3D pie chart as part of a ring; the pie is lying and stays in the vertical plane.
        /// </summary>
        HalfRingLying = 0x4A,
        
        /// <summary>
        /// 2D pie chart with charts side by side (as on a line); the pie is standing and stays in the horizontal plane.
        /// </summary>
        Segments2D = 0x50,
        
        /// <summary>
        /// 3D pie chart  with charts side by side (as on a line); the pie is standing and stays in the horizontal plane.
        /// </summary>
        SegmentsStanding = 0x51,

        /// <summary>
        /// 3D pie chart  with charts side by side (as on a line); the pie is lying and stays in the vertical plane.
        /// </summary>
        SegmentsLying = 0x52,
        
        /// <summary>
        /// Halved 2D pie chart with charts side by side (as on a line); the pie is standing and stays in the horizontal plane.
        /// </summary>
        HalfSegments2D = 0x58,
        
        /// <summary>
        /// Halved 3D pie chart with charts on a side by side (as on a line); the pie is standing and stays in the horizontal plane.
        /// </summary>
        HalfSegmentsStanding = 0x59,

        /// <summary>
        /// Halved 3D pie chart with charts on a side by side (as on a line); the pie is lying and stays in the vertical plane.
        /// </summary>
        HalfSegmentsLying = 0x5A,

        /// <summary>
        /// Symbols arranged around the node point, size differences in orientation.
        /// </summary>
        Count2D = 0x60,

        /// <summary>
        /// A 2.5D variant of Count2D.
        /// </summary>
        Count25D = 0x61,

        /// <summary>
        /// Symbols arranged around the node point, size differences in volumina;
        /// <b>experimental/may be removed for final release</b>.
        /// </summary>
        Count3D = 0x62,

        /// <summary>
        /// Symbols arranged regularly around the node point, size differences in orientation.
        /// </summary>
        MultiCount = 0x68,

        /// <summary>
        /// A 2.5D variant of MultiCount.
        /// </summary>
        MultiCount25D = 0x69,

        /// <summary>
        /// The Star family uses 0x70–0x73. The high nibble groups chart families, and the low
        /// values pick variants such as bars, ties or areas.
        /// </summary>
        Star = 0x70,

        StarBars = 0x71,

        StarTies = 0x72,

        StarAreas = 0x73,

        /// <summary>
        /// Scaled symbol; fill colors based on brush colors, dependent of weighted distance ratio.
        /// </summary>
        ScaledSymbol = 0x80,

        /// <summary>
        /// Scaled cube; fill colors based on brush colors, dependent of weighted distance ratio.
        /// </summary>
        ScaledCube = 0x81,

        /// <summary>
        /// Scaled sphere; fill colors based on brush colors, dependent of weighted distance ratio.
        /// </summary>
        ScaledSphere = 0x82,

        /// <summary>
        /// Area filling with strips; center divided to x angular sectors positioned as first trapezoid, others as extentions.
        /// </summary>
        AreaStripedTriangle = 0x90,

        /// <summary>
        /// Area filling with waffle; center divided to x angular sectors positioned as first trapezoid, others as extentions.
        /// </summary>
        AreaPartitionedTriangle = 0x91,

        /// <summary>
        /// Area filling with waffle; center divided to x angular sectors positioned as first squares, others as extentions.
        /// </summary>
        AreaPartitionedSquare = 0x92,

        /// <summary>
        /// Area filling with rings; outer ring corresponds to quantity of whole table.
        /// </summary>
        AreaConcentricCircles = 0x93,

        /// <summary>
        /// Klaiber 2D chart; the first data column represents the absolute size, the
        /// second data column the dimensions of the accompanying rectangle (flat chart).
        /// In the charting procedure for older maps, width and height of the rectangle are not
        /// equal to the respective data columns.
        /// </summary>
        Klaiber2D = 0xA0,

        /// <summary>
        /// Klaiber 3D chart: the first data column represents the absolute size, the
        /// second data column the dimensions of the solid (three-dimensional chart).
        /// In the charting procedure for older maps, width, height and depth of the solid are not
        /// equal to the respective data columns.        /// </summary>
        Klaiber3D = 0xA1,
    }

    /// <summary>
    /// Specifies the facing direction of the chart.
    /// </summary>
    [Serializable]
    public enum ChartFaceDirection
    {
        /// <summary>
        /// The direction the chart's main axis points.
        /// </summary>
        Up, Down, Left, Right
    }

    /// <summary>
    /// Specifies the position of the chart labels.
    /// </summary>
    [Serializable]
    public enum ChartLabelPosition
    {
        /// <summary>
        /// The side of the chart where labels go.
        /// </summary>
        Top, Bottom, Left, Right
    }

    /// <summary>
    /// Specifies whether the captions or the values of the columns should be shown as id labels of the chart.
    /// </summary>
    [Serializable]
    public enum ChartLabelType
    {
        /// <summary>
        /// Objects labels the chart with object names.
        /// </summary>
        None, Values, Captions, Objects
    }

    /// <summary>
    /// Interface for a charting map element.
    /// </summary>
    public interface IChartElement : IFilledLayoutElement
    {
        /// <summary>
        /// Performs a reparametrization of some intern parameters.
        /// </summary>
        void UpdateSelection();

        /// <summary>
        /// The array of descriptions for the several charts (if more than one chart
        /// in this chart element).
        /// </summary>
        ChartDescription[] ChartDescriptions { get; set; }

        /// <summary>
        /// Parallel to ChartDescriptions, one entry per chart.
        /// </summary>
        string[] Formulas { get; set; }

        /// <summary>
        /// Object keys per chart, used when a mode needs an explicit object list.
        /// </summary>
        int[][] ObjectKeys { get; set; }

        /// <summary>
        /// Source mode per chart, parallel to ChartDescriptions.
        /// </summary>
        ChartDataSourceMode[] Modes { get; set; }
        /// <summary>
        /// Sets layer, descriptions, modes, keys and formulas in one call so that the parallel
        /// arrays are always replaced together. The arrays should keep the same length.
        /// </summary>
        void ChangeModeSettings(IMapLayer mapLayer, ILayer layer, ChartDescription[] chartDescriptions, ChartDataSourceMode[] sourceModes, int[][] objectKeys, string[] formulas);
        /// <summary>
        /// The layer the chart data comes from.
        /// </summary>
        ILayer SourceLayer { get; }

        /// <summary>
        /// The associate map layer providing the source objects and their (
        /// possibly visible) positions.
        /// </summary>
        IMapLayer SourceMapLayer { get; }
    }
}
