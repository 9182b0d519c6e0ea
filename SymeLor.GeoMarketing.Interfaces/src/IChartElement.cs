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
        // Other versions' names of these values, which callers in this code use:
        ObjectPlus = Global,
        ObjectsToEverything = Global,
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
        // Other versions' names of these values, which callers in this code use:
        CylinderRegular = Line,
        Line_Blue = Line,
        e0 = Line,
        TYP_LINECHART = Line,
        Diagram = Line,
        LineChart = Line,
        ctPie2 = Line,
        Strip = Line,
        GroupedBar3D = Line,
        /// <summary>
        /// Multiple values (spread around the node point) are connected,
        /// the space between the lines and the node point is <b>not</b> filled.
        /// </summary>
        Line = 0x00,
        Differentiation2DChart = Line,
        BarPillar = Line,
        PillarGrid = Line,
        barDiagram = Line,
        CylinderRegular_Edge = LineWithArea,
        Line_Green = LineWithArea,
        e23 = LineWithArea,
        TYP_SMOOTHLINECHART = LineWithArea,
        PercentageLineChart = LineWithArea,

        /// <summary>
        /// Multiple values (spread around the node point) are connected,
        /// the space between the lines and the node point <b>is</b> filled
        /// with the color the values use.
        /// </summary>
        LineWithArea = Line | 0x01,
        ctPie2Colored = LineWithArea,
        StripBlend = LineWithArea,
        GroupedColumn3D = LineWithArea,
        MiniDifferentiation2DChart = LineWithArea,
        BarStackedPillar = LineWithArea,
        PillarSqrtGrid = LineWithArea,
        barCylinder = LineWithArea,
        RectangleRegular_Hard = Bars2D,
        RectangleStacked100 = Bars2D,
        Bar_Blue = Bars2D,
        Simple2DBarChart = Bars2D,
        TYP_BARCHART2D = Bars2D,
        _3DBar_Line = Bars2D,
        MultiBar2D = Bars2D,
        ctBarHorz = Bars2D,
        Bar2DChart = Bars2D,
        RectanglePropPillar = Bars2D,
        BarColored = Bars2D,
        barCylinder3D = Bars2D,

        /// <summary>
        /// Bar chart with several columns with a normal orientation; all columns have the same size.
        /// </summary>
        Bars2D = 0x10,
        RectangleSymbol = BarsSymbol,
        RectangleRegular_Soft = BarsSymbol,
        RectangleStacked100_Edge = BarsSymbol,
        Thermometer = BarsSymbol,
        Bar_Green = BarsSymbol,
        e16 = BarsSymbol,
        Simple2DColumnChart = BarsSymbol,
        TYP_STRUCTURBAR2D = BarsSymbol,
        _3DBar_Stair = BarsSymbol,

        /// <summary>
        /// Bar chart with several columns with a symbol orientation; all columns have the same size.
        /// </summary>
        BarsSymbol = 0x11,
        SymbolLineChart = BarsSymbol,
        MultiCylinder2D = BarsSymbol,
        ctBarVert = BarsSymbol,
        StackedBarLeft = BarsSymbol,
        CakePie = BarsSymbol,
        Histogram = BarsSymbol,
        RectanglePropColumn = BarsSymbol,
        barHeart = BarsSymbol,
        BoxElement = BarsBox,

        /// <summary>
        /// Bar chart with several columns with a box shape; all columns have the same size.
        /// </summary>
        BarsBox = 0x12,
        RectangleRegular_Hard_Edge = BarsBox,
        RectangleStacked = BarsBox,
        ClusteredLine_Blue_BackToFront = BarsBox,
        e17 = BarsBox,
        Stacked2DBarChart = BarsBox,
        TYP_BARCHART3D = BarsBox,
        _3DBar_Area = BarsBox,
        WideBarChart = BarsBox,
        MultiBar3D = BarsBox,
        ctRoses = BarsBox,
        ParallelBar = BarsBox,
        Box = BarsBox,
        Bar3DChart = BarsBox,
        CirclePropPillar = BarsBox,
        BarContinous = BarsBox,
        barPyramid = BarsBox,
        RectangleRegular_Glass = BarsCylinder,
        CylinderStacked100 = BarsCylinder,
        ClusteredLine_Blue_FrontToBack = BarsCylinder,
        e18 = BarsCylinder,

        /// <summary>
        /// Bar chart with several columns with a cylinder shape; all columns have the same size.
        /// </summary>
        BarsCylinder = 0x13,
        Stacked2DColumnChart = BarsCylinder,
        _3DBar_Cylinder = BarsCylinder,
        ThinBarChart = BarsCylinder,
        MultiBarFlat3D = BarsCylinder,
        ctBarsWithSurroundings = BarsCylinder,
        PositivNegativeBar = BarsCylinder,
        Histogram3D = BarsCylinder,
        Cylinder2DChart = BarsCylinder,
        CirclePropColumn = BarsCylinder,
        GridColored = BarsCylinder,
        barRectangle3D = BarsCylinder,
        RectangleStacked_Edge = BarsPyramid,
        ClusteredLine_Green_BackToFront = BarsPyramid,
        e19 = BarsPyramid,
        StackedParallelBarChart = BarsPyramid,
        _3DBar_Mountain = BarsPyramid,
        ThreeDBarChart = BarsPyramid,
        MultiCylinder3D = BarsPyramid,
        ctThickBarVert = BarsPyramid,

        /// <summary>
        /// Bar chart with several columns with a spire shape; all columns have the same size.
        /// </summary>
        BarsPyramid = 0x14,
        RelativeBar = BarsPyramid,
        PyramidBarChart = BarsPyramid,
        TrianglePropPillar = BarsPyramid,
        GridLinear = BarsPyramid,
        barVase = BarsPyramid,
        CylinderStacked100_Edge = BarsCone,
        ClusteredLine_Green_FrontToBack = BarsCone,
        e20 = BarsCone,
        StackedParallelColumnChart = BarsCone,

        /// <summary>
        /// Bar chart with several columns with a cone shape; all columns have the same size.
        /// </summary>
        BarsCone = 0x15,
        _3DBar = BarsCone,
        StackBarChart = BarsCone,
        MultiCube3D = BarsCone,
        ctContingentBarHorz = BarsCone,
        SummarizedBar = BarsCone,
        StackedBar100 = BarsCone,
        TrianglePropColumn = BarsCone,
        GridLog = BarsCone,
        piDiagram = BarsCone,

        /// <summary>
        /// Bar chart with several columns with a spiretrunc shape; all columns have the same size.
        /// </summary>
        BarsPyramidFrustum = 0x16,
        TruncPyramid = BarsPyramidFrustum,
        CylinderStacked_Edge = BarsPyramidFrustum,
        ClusteredLine_Red_BackToFront = BarsPyramidFrustum,
        e21 = BarsPyramidFrustum,
        StackedSequentialBarChart = BarsPyramidFrustum,
        _3DBar_Block = BarsPyramidFrustum,
        DoubleBarChart = BarsPyramidFrustum,
        MultiCylinderFlat3D = BarsPyramidFrustum,
        ctContingentBarVert = BarsPyramidFrustum,
        SegmentedBar = BarsPyramidFrustum,
        StackedBar3D = BarsPyramidFrustum,
        SemicirclePropPillar = BarsPyramidFrustum,
        ColorGrid = BarsPyramidFrustum,
        piPyramid = BarsPyramidFrustum,
        TruncCone = BarsConeFrustum,
        CylinderStacked = BarsConeFrustum,
        ClusteredLine_Red_FrontToBack = BarsConeFrustum,
        e22 = BarsConeFrustum,
        StackedSequentialColumnChart = BarsConeFrustum,
        
        /// <summary>
        /// Bar chart with several columns with a conetrunc shape; all columns have the same size.
        /// </summary>
        BarsConeFrustum = 0x17,
        _3DBar_Pyramid = BarsConeFrustum,
        PercentageBarChart = BarsConeFrustum,
        MultiCubeFlat3D = BarsConeFrustum,
        ctThickContingentBarVert = BarsConeFrustum,
        DeviationBar = BarsConeFrustum,
        StackedBar3D100 = BarsConeFrustum,
        SemicirclePropColumn = BarsConeFrustum,
        BlockGrid = BarsConeFrustum,
        piCone = BarsConeFrustum,
        GroupVertical = Stack2D,
        CubeScaled_Soft = Stack2D,
        StackedBar_Blue = Stack2D,
        StackedColumnChart = Stack2D,
        GroupedSimple2DBarChart = Stack2D,
        TYP_GENESTCHART = Stack2D,
        ctPie3 = Stack2D,
        StackedBarSum = Stack2D,
        Column = Stack2D,
        Bar2DStackedChart = Stack2D,
        RectangleStackedPropPillar = Stack2D,
        
        /// <summary>
        /// Stacked chart with several columns with a normal orientation; the height of all columns together
        /// is always the same height.
        /// </summary>
        Stack2D = 0x20,
        BarColored3D = Stack2D,
        barGlass = Stack2D,
        StackVertical3D = StackBox,
        BoxElement3d = StackBox,
        CubeScaled_Hard = StackBox,
        NormalizedStackedBar = StackBox,
        SummedLine_Green_BackToFront = StackBox,
        Grouped2DBarChart = StackBox,
        TYP_LINSTACKCHART = StackBox,
        WideColumnChart = StackBox,
        Stack3D = StackBox,
        ctPie3TiltedBack = StackBox,
        StackedBarAverage = StackBox,
        BoxBlend = StackBox,
        Column3D = StackBox,
        Bar3DStackedChart = StackBox,
        CircleStackedPropPillar = StackBox,
        BarUnified3D = StackBox,
        bubbleColor = StackBox,
        
        /// <summary>
        /// Stacked chart with several columns with a box shape; the height of all columns together
        /// is always the same height.
        /// </summary>
        StackBox = 0x22,
        StackVertical3DPlain = StackCylinder,
        CylinderScaled_Soft = StackCylinder,
        SummedLine_Green_FrontToBack = StackCylinder,
        Grouped2DColumnChart = StackCylinder,
        ThinColumnChart = StackCylinder,
        StackBarFlat3D = StackCylinder,
        ctPie4 = StackCylinder,
        StackedBarMinimum = StackCylinder,
        Cylinder2DStackedChart = StackCylinder,
        
        /// <summary>
        /// Stacked chart with several columns with a cylinder shape; the height of all columns together
        /// is always the same height.
        /// </summary>
        StackCylinder = 0x23,
        CircleStackedPropColumn = StackCylinder,
        BarContinous3D = StackCylinder,
        bubbleColorSize = StackCylinder,
        StackHorizontal3D = StackPyramid,
        CubeScaledTilted_Soft = StackPyramid,
        SummedLine_Red_BackToFront = StackPyramid,
        ParallelBarChart = StackPyramid,
        ThreeDColumnChart = StackPyramid,
        StackCylinder3D = StackPyramid,
        
        /// <summary>
        /// Stacked chart with several columns with a spire shape; the height of all columns together
        /// is always the same height.
        /// </summary>
        StackPyramid = 0x24,
        ctPie4TiltedBack = StackPyramid,
        StackedBarMaximum = StackPyramid,
        SwotBarChart = StackPyramid,
        TriangleStackedPropPillar = StackPyramid,
        GridColored3D = StackPyramid,
        symbolColorSize = StackPyramid,
        StackHorizontal3DPlain = StackCone,
        CylinderScaled_Hard = StackCone,
        SummedLine_Red_FrontToBack = StackCone,
        
        /// <summary>
        /// Stacked chart with several columns with a cone shape; the height of all columns together
        /// is always the same height.
        /// </summary>
        StackCone = 0x25,
        ParallelColumnChart = StackCone,
        StackColumnChart = StackCone,
        StackCube3D = StackCone,
        ctPie5 = StackCone,
        StackedBarMedian = StackCone,
        Cylinder3DStackedChart = StackCone,
        TriangleStackedPropColumn = StackCone,
        GridLinear3D = StackCone,
        symbolColor = StackCone,
        
        /// <summary>
        /// Stacked chart with several columns with a spiretrunc shape; the height of all columns together
        /// is always the same height.
        /// </summary>
        StackPyramidFrustum = 0x26,
        StackHorizontalPlain3D = StackPyramidFrustum,
        TruncPyramid3d = StackPyramidFrustum,
        CubeScaledTilted_Hard = StackPyramidFrustum,
        SummedLine_Yellow_BackToFront = StackPyramidFrustum,
        SequentialBarChart = StackPyramidFrustum,
        DoubleColumnChart = StackPyramidFrustum,
        StackCylinderFlat3D = StackPyramidFrustum,
        ctPie5TiltedBack = StackPyramidFrustum,
        StackedBarRange = StackPyramidFrustum,
        Segment3DBarChart = StackPyramidFrustum,
        SemicircleStackedPropPillar = StackPyramidFrustum,
        GridLog3D = StackPyramidFrustum,
        cubeGroup = StackPyramidFrustum,
        StackVerticalPlain3D = StackConeFrustum,
        TruncCone3d = StackConeFrustum,
        CylinderScaled_Hard_Edge = StackConeFrustum,
        SummedLine_Yellow_FrontToBack = StackConeFrustum,
        SequentialColumnChart = StackConeFrustum,
        PercentageColumnChart = StackConeFrustum,
        StackCubeFlat3D = StackConeFrustum,
        
        /// <summary>
        /// Stacked chart with several columns with a conetrunc shape; the height of all columns together
        /// is always the same height.
        /// </summary>
        StackConeFrustum = 0x27,
        ctPie6 = StackConeFrustum,
        StackedBarDeviation = StackConeFrustum,
        Spike = StackConeFrustum,
        StackedCylinderChart = StackConeFrustum,
        SemicircleStackedPropColumn = StackConeFrustum,
        ColorGrid3D = StackConeFrustum,
        cubeGroup3D = StackConeFrustum,
        PieRaster2D = Pie2D,
        Pie_Blue = Pie2D,
        
        /// <summary>
        /// 2D pie chart; the pie is standing and stays in the horizontal plane.
        /// </summary>
        Pie2D = 0x30,
        TYP_CIRCLECHART = Pie2D,
        AreaChart = Pie2D,
        ctPie7 = Pie2D,
        Pie2DChart = Pie2D,
        CircleStackedExplosionColumn = Pie2D,
        CirclePie = Pie2D,
        Stacked = Pie2D,
        Pie3DRaster2D = PieStanding,
        Pie_Green = PieStanding,
        
        /// <summary>
        /// 3D pie chart; the pie is standing and stays in the horizontal plane.
        /// </summary>
        PieStanding = 0x31,
        TYP_PIECHART = PieStanding,
        StackAreaChart = PieStanding,
        ctPie8 = PieStanding,
        PieMarked = PieStanding,
        PointBlend = PieStanding,
        Dial = PieStanding,
        PieBarChart = PieStanding,
        CircleStackedPart = PieStanding,
        StackedSqrt = PieStanding,
        PieChart3D = PieStanding,
        PieRasterPersp45 = PieLying,
        Pie_Red = PieLying,
        TYP_BUBBLECHART = PieLying,
        PercentageAreaChart = PieLying,
        ctPie9 = PieLying,
        PieExploded = PieLying,
        Pie3DChart = PieLying,
        CircleStackedPillar = PieLying,
        StackedResult = PieLying,
        Cube3D = PieLying,

        /// <summary>
        /// 3D pie chart; the pie is lying and stays in the vertical plane.
        /// </summary>
        PieLying = 0x32,
        PieChart3DFlat = PieLying,
        Bar2DRaster2D = HalfPie2D,
        Semicircle = HalfPie2D,
        Pie_Green_012 = HalfPie2D,
        MarketP4Sales = HalfPie2D,
        PartialLineChart = HalfPie2D,
        ctPie10 = HalfPie2D,
        HalfPie = HalfPie2D,
        TriangleBlend = HalfPie2D,
        
        /// <summary>
        /// Halved 2D pie chart; the pie is standing and stays in the horizontal plane.
        /// </summary>
        HalfPie2D = 0x38,
        Rose = HalfPie2D,
        Pie3DSupportRatiosChart = HalfPie2D,
        SemicircleStackedPillar = HalfPie2D,
        DicePieces = HalfPie2D,
        PieDisplacedChart = HalfPie2D,
        Bar3DRaster2D = HalfPieStanding,
        SemicircleInverted = HalfPieStanding,
        Pie_Green_345 = HalfPieStanding,
        MarketP4DistributionSingle = HalfPieStanding,
        
        /// <summary>
        /// Halved 3D pie chart; the pie is standing and stays in the horizontal plane.
        /// </summary>
        HalfPieStanding = 0x39,
        PartialAreaChart = HalfPieStanding,
        ctPie11 = HalfPieStanding,
        HalfPieMarked = HalfPieStanding,
        InvTriangle = HalfPieStanding,
        PieBar2DAppMixChart = HalfPieStanding,
        SemicircleStackedPart = HalfPieStanding,
        KlaiberSqrt = HalfPieStanding,
        Camembert = HalfPieStanding,
        PieDisplacedChart3D = HalfPieStanding,
        Bar2DRasterPersp45 = HalfPieLying,
        MarketP4SalesAndDistributionSingle = HalfPieLying,
        PartialStackAreaChart = HalfPieLying,
        ctPie12 = HalfPieLying,
        HalfPieExploded = HalfPieLying,
        InvTriangleBlend = HalfPieLying,
        Rose3D = HalfPieLying,
        Pie3DAppMixChart = HalfPieLying,
        SemicircleStackedColumn = HalfPieLying,
        KlaiberResult = HalfPieLying,
        DicePieces3D = HalfPieLying,

        /// <summary>
        /// Halved 3D pie chart; the pie is lying and stays in the vertical plane.
        /// </summary>
        HalfPieLying = 0x3A,
        PieDisplacedChart3DFlat = HalfPieLying,
        DonutRaster2D = Ring2D,
        Ring = Ring2D,
        Pie_Yellow = Ring2D,
        AreaChart_Compatibility = Ring2D,
        ctPie2TiltedBack = Ring2D,
        Donut = Ring2D,
        PieDonut = Ring2D,
        Pie2DExplodedChart = Ring2D,

        /// <summary>
        /// 2D pie chart as part of a ring; the pie is standing and stays in the horizontal plane.
        /// </summary>
        Ring2D = 0x40,
        CircleStackedColumn = Ring2D,
        NorthPole = Ring2D,
        DonutChart = Ring2D,
        Donut3DRaster2D = RingStanding,
        Pie_Blue_012 = RingStanding,
        StackAreaChart_Compatibility = RingStanding,
        ctPie2ColoredTiltedBack = RingStanding,
        DonutMarked = RingStanding,
        RingBlend = RingStanding,

        /// <summary>
        /// 3D pie chart as part of a ring; the pie is standing and stays in the horizontal plane.
        /// </summary>
        RingStanding = 0x41,
        Dial3D = RingStanding,
        CircleStackedPercentPart = RingStanding,
        RingSqrt = RingStanding,
        DonutChart3D = RingStanding,
        DonutRasterPersp45 = RingLying,
        Pie_Blue_345 = RingLying,
        PercentageAreaChart_Compatibility = RingLying,
        ctBarTower2 = RingLying,
        DonutExploded = RingLying,

        /// <summary>
        /// 3D pie chart as part of a ring; the pie is lying and stays in the vertical plane.
        /// </summary>
        RingLying = 0x42,
        PieDonut3D = RingLying,
        Pie3DExplodedChart = RingLying,
        CircleStackedPercentPillar = RingLying,
        RingResult = RingLying,
        TwinPole = RingLying,
        DonutChart3DFlat = RingLying,
        Cylinder2DRaster2D = HalfRing2D,
        SemicircleProportional = HalfRing2D,
        LocAnaPieChartOneDimensional = HalfRing2D,

        /// <summary>
        /// Halved 2D pie chart as part of a ring; the pie is standing and stays in the horizontal plane.
        /// </summary>
        HalfRing2D = 0x48,
        PartialLineChart_Compatibility = HalfRing2D,
        ctBarTower3 = HalfRing2D,
        HalfDonut = HalfRing2D,
        SphereBlend = HalfRing2D,
        RoseDonut = HalfRing2D,
        SemicircleStackedPercentPillar = HalfRing2D,
        Annular = HalfRing2D,
        Egg = HalfRing2D,
        DonutDisplacedChart = HalfRing2D,
        Cylinder3DRaster2D = HalfRingStanding,
        SemicircleInvertedProportional = HalfRingStanding,
        LocAnaPieChartTwoDimensional = HalfRingStanding,
        PartialAreaChart_Compatibility = HalfRingStanding,
        ctBarTower4 = HalfRingStanding,
        HalfDonutMarked = HalfRingStanding,
        Pin = HalfRingStanding,
        SemicircleStackedPercentPart = HalfRingStanding,
        AnnularSqrt = HalfRingStanding,
        Camembert3D = HalfRingStanding,

        /// <summary>
        /// Halved 3D pie chart as part of a ring; the pie is standing and stays in the horizontal plane.
        /// </summary>
        HalfRingStanding = 0x49,
        DonutDisplacedChart3D = HalfRingStanding,
        Cylinder2DRasterPersp45 = HalfRingLying,
        LocAnaPieChartThreeDimensional = HalfRingLying,
        PartialStackAreaChart_Compatibility = HalfRingLying,
        ctBarTower5 = HalfRingLying,
        HalfDonutExploded = HalfRingLying,
        PinBlend = HalfRingLying,
        RoseDonut3D = HalfRingLying,
        SemicircleStackedPercentColumn = HalfRingLying,

        /// <summary>
        /// Halved 3D pie chart as part of a ring; the pie is lying and stays in the vertical plane.
        /// </summary>
        HalfRingLying = 0x4A,
        AnnularResult = HalfRingLying,
        Egg3D = HalfRingLying,
        DonutDisplacedChart3DFlat = HalfRingLying,
        Stacked_Circle = Segments2D,
        Plus = Segments2D,
        TYP_SEGMENTCHART = Segments2D,
        StarChart = Segments2D,
        ctBarTower6 = Segments2D,
        DoubleDonut = Segments2D,
        WindRose = Segments2D,
        
        /// <summary>
        /// 2D pie chart with charts side by side (as on a line); the pie is standing and stays in the horizontal plane.
        /// </summary>
        Segments2D = 0x50,
        PieDonutMulti = Segments2D,
        Pie2DStackedChart = Segments2D,
        CircleStackedPercentColumn = Segments2D,
        Stacked3D = Segments2D,
        RingChart = Segments2D,
        Stacked_Circle_Doughnut = SegmentsStanding,
        PlusInverted = SegmentsStanding,
        TYP_VARIABLESEGMENTCHART = SegmentsStanding,
        PercentageStarChart = SegmentsStanding,
        
        /// <summary>
        /// 3D pie chart  with charts side by side (as on a line); the pie is standing and stays in the horizontal plane.
        /// </summary>
        SegmentsStanding = 0x51,
        ctBarTower7 = SegmentsStanding,
        DoubleDonutMarked = SegmentsStanding,
        WindRoseBlend = SegmentsStanding,
        DialMulti = SegmentsStanding,
        MiniPie3DChart = SegmentsStanding,
        CircleStackedExplosionPart = SegmentsStanding,
        StackedSqrt3D = SegmentsStanding,
        TwinPole_Balks = SegmentsStanding,
        RingChart3D = SegmentsStanding,

        /// <summary>
        /// 3D pie chart  with charts side by side (as on a line); the pie is lying and stays in the vertical plane.
        /// </summary>
        SegmentsLying = 0x52,
        Stacked_Half_Circle = SegmentsLying,
        PlusProportional = SegmentsLying,
        TYP_DIVIDEDVARSEGMENTCHART = SegmentsLying,
        FilledStarChart = SegmentsLying,
        ctBarTower8 = SegmentsLying,
        DoubleDonutExploded = SegmentsLying,
        Diamond = SegmentsLying,
        PieDonutMulti3D = SegmentsLying,
        Pie3DStackedChart = SegmentsLying,
        CircleStackedExplosionPillar = SegmentsLying,
        StackedResult3D = SegmentsLying,
        RingChart3DFlat = SegmentsLying,
        Stacked_Column = HalfSegments2D,
        PlusInvertedProportional = HalfSegments2D,
        LocAnaBarChartOneDimensional = HalfSegments2D,
        StarChart_Compatibility = HalfSegments2D,
        ctBarTower9 = HalfSegments2D,
        TripleDonut = HalfSegments2D,
        DiamondBlend = HalfSegments2D,
        RoseDonutMulti = HalfSegments2D,
        
        /// <summary>
        /// Halved 2D pie chart with charts side by side (as on a line); the pie is standing and stays in the horizontal plane.
        /// </summary>
        HalfSegments2D = 0x58,
        SemicircleStackedExplosionPillar = HalfSegments2D,
        NorthPole3D = HalfSegments2D,
        RingDisplacedChart = HalfSegments2D,
        Stacked_Bar = HalfSegmentsStanding,
        PlusNormalized = HalfSegmentsStanding,
        LocAnaBarChartTwoDimensional = HalfSegmentsStanding,
        LocAnaPieChartTwoDimensionalSingle = HalfSegmentsStanding,
        PercentageStarChart_Compatibility = HalfSegmentsStanding,
        ctBarTower10 = HalfSegmentsStanding,
        
        /// <summary>
        /// Halved 3D pie chart with charts on a side by side (as on a line); the pie is standing and stays in the horizontal plane.
        /// </summary>
        HalfSegmentsStanding = 0x59,
        TripleDonutMarked = HalfSegmentsStanding,
        PyramidMulti = HalfSegmentsStanding,
        SemicircleStackedExplosionPart = HalfSegmentsStanding,
        KlaiberSqrt3D = HalfSegmentsStanding,
        TwinPole_Balks3D = HalfSegmentsStanding,
        RingDisplacedChart3D = HalfSegmentsStanding,
        Stacked_ClusteredColumn = HalfSegmentsLying,
        PlusInvertedNormalized = HalfSegmentsLying,
        LocAnaBarChartThreeDimensional = HalfSegmentsLying,

        /// <summary>
        /// Halved 3D pie chart with charts on a side by side (as on a line); the pie is lying and stays in the vertical plane.
        /// </summary>
        HalfSegmentsLying = 0x5A,
        LocAnaPieChartThreeDimensionalSingle = HalfSegmentsLying,
        FilledStarChart_Compatibility = HalfSegmentsLying,
        ctBarTower11 = HalfSegmentsLying,
        TripleDonutExploded = HalfSegmentsLying,
        RoseDonutMulti3D = HalfSegmentsLying,
        SemicircleStackedExplosionColumn = HalfSegmentsLying,
        KlaiberResult3D = HalfSegmentsLying,
        TwinPole3D = HalfSegmentsLying,
        RingDisplacedChart3DFlat = HalfSegmentsLying,

        /// <summary>
        /// Symbols arranged around the node point, size differences in orientation.
        /// </summary>
        Count2D = 0x60,
        XBarChart = Count2D,
        e96 = Count2D,
        BarMarketPotentialAbsolute = Count2D,
        TYP_ITEMPICTOGRAM = Count2D,
        ctBarLineHistVert = Count2D,
        CubeA = Count2D,
        pLine = Count2D,
        LattetoGraph = Count2D,
        Skyline = Count25D,
        e97 = Count25D,

        /// <summary>
        /// A 2.5D variant of Count2D.
        /// </summary>
        Count25D = 0x61,
        BarMarketPotentialPercentage = Count25D,
        PercentagePieChart = Count25D,
        ctBarLineFlippedHorz = Count25D,
        Horizon = Count25D,
        CubeSqrtA = Count25D,
        pLine2D = Count25D,
        LattetoGraphLatte = Count25D,
        Towers = Count3D,
        BarMarketPotentialPercentage200 = Count3D,

        /// <summary>
        /// Symbols arranged around the node point, size differences in volumina;
        /// <b>experimental/may be removed for final release</b>.
        /// </summary>
        Count3D = 0x62,
        TYP_CUBEPICTOGRAM = Count3D,
        ThreeDPieChart = Count3D,
        ctBarLineFlippedVert = Count3D,
        OrderedBar = Count3D,
        Needle = Count3D,
        CubeResultA = Count3D,
        pLine3D = Count3D,
        LattetoGraphStack = Count3D,
        ClimbingStairs = MultiCount,

        /// <summary>
        /// Symbols arranged regularly around the node point, size differences in orientation.
        /// </summary>
        MultiCount = 0x68,
        BarMarketPotentialAbsoluteSingle = MultiCount,
        RosenPercentageChart = MultiCount,
        ctComplexBarHorz = MultiCount,
        GroupedLine = MultiCount,
        CubeB = MultiCount,
        StackedCubeMatrix = MultiCount,
        ClimbingStairsWithPanel = MultiCount25D,
        BarMarketPotentialPercentageSingle = MultiCount25D,
        TYP_DIVSTRUCTCUBEPICTOGRAM = MultiCount25D,

        /// <summary>
        /// A 2.5D variant of MultiCount.
        /// </summary>
        MultiCount25D = 0x69,
        RosenRelativeChart = MultiCount25D,
        ctComplexBarVert = MultiCount25D,
        StackedLine = MultiCount25D,
        CubeSqrtB = MultiCount25D,
        StackedCubeMatrix3D = MultiCount25D,
        QuadStarChart = Star,
        TYP_STARCHART = Star,
        Klaiber110KlaiberChart = Star,
        ctBarTower12 = Star,

        /// <summary>
        /// The Star family uses 0x70–0x73. The high nibble groups chart families, and the low
        /// values pick variants such as bars, ties or areas.
        /// </summary>
        Star = 0x70,
        TriangleGrid = Star,
        FlagStarChart = StarBars,
        TYP_EQUALSTARCHART = StarBars,
        Klaiber110ComparativeChart = StarBars,
        ctCubeTower2 = StarBars,
        RelativeStar = StarBars,
        StarBlend = StarBars,
        BarUnified = StarBars,
        ConeChartOval = StarBars,

        StarBars = 0x71,
        HalfedStarChart = StarTies,
        Klaiber110PercentageChart = StarTies,
        ctCubeTower3 = StarTies,
        PositivNegativeStar = StarTies,

        StarTies = 0x72,
        Circle = StarTies,
        RibbonStarChart = StarAreas,
        Klaiber110RelativeChart = StarAreas,
        ctCubeTower4 = StarAreas,

        StarAreas = 0x73,
        Radar = StarAreas,
        CircleSqrt = StarAreas,
        ScaledSymbols = ScaledSymbol,
        EmptyChart = ScaledSymbol,
        SymbolChart = ScaledSymbol,
        TYP_OBJECTSCALEDCHART = ScaledSymbol,
        ImageChart = ScaledSymbol,
        ctBarLineHorz = ScaledSymbol,
        ScaledPie = ScaledSymbol,

        /// <summary>
        /// Scaled symbol; fill colors based on brush colors, dependent of weighted distance ratio.
        /// </summary>
        ScaledSymbol = 0x80,
        SymbolDiamond = ScaledSymbol,
        DifRect2DChart = ScaledSymbol,
        RectanglePillar = ScaledSymbol,
        SingleSymbol = ScaledSymbol,
        cubeStack = ScaledSymbol,
        RegionalAuthorityPerimeterChart = ScaledSymbol,
        ScaledColumns = ScaledCube,
        e128 = ScaledCube,
        TYP_OBJECTSCALEDCUBECHART = ScaledCube,
        SliceChart = ScaledCube,

        /// <summary>
        /// Scaled cube; fill colors based on brush colors, dependent of weighted distance ratio.
        /// </summary>
        ScaledCube = 0x81,
        ctBarLineVert = ScaledCube,
        ScaledBar = ScaledCube,
        NeedleBlend = ScaledCube,
        SymbolSquare = ScaledCube,
        MiniCylinder3DChart = ScaledCube,
        TrianglePillar = ScaledCube,
        cubeStack2D = ScaledCube,
        RegionalAuthorityAreaChart = ScaledCube,
        ScaledSpheres = ScaledSphere,
        e129 = ScaledSphere,
        TYP_OBJECTSCALEDINSELCHART = ScaledSphere,
        Klaiber40SliceChart = ScaledSphere,
        ctBarLineHistHorz = ScaledSphere,
        ScaledStar = ScaledSphere,
        CakeSphere = ScaledSphere,
        SymbolCircle = ScaledSphere,
        Circle2DChart = ScaledSphere,
        CirclePillar = ScaledSphere,
        cubeStack3D = ScaledSphere,

        /// <summary>
        /// Scaled sphere; fill colors based on brush colors, dependent of weighted distance ratio.
        /// </summary>
        ScaledSphere = 0x82,
        StackedPlotChart = AreaStripedTriangle,
        TYP_AREACHART = AreaStripedTriangle,
        ThreeKlaiberCharts = AreaStripedTriangle,
        ctCubeTower5 = AreaStripedTriangle,
        PolarArea = AreaStripedTriangle,
        LipTriangleUp = AreaStripedTriangle,
        Hexagon2DChart = AreaStripedTriangle,
        TrianglePie = AreaStripedTriangle,
        CubeDiagramAreaSquareRoot = AreaStripedTriangle,

        /// <summary>
        /// Area filling with strips; center divided to x angular sectors positioned as first trapezoid, others as extentions.
        /// </summary>
        AreaStripedTriangle = 0x90,
        PlotChart3D = AreaPartitionedTriangle,
        TYP_STOCKAREACHART = AreaPartitionedTriangle,
        FourKlaiberCharts = AreaPartitionedTriangle,
        ctCubeTower6 = AreaPartitionedTriangle,
        GroupedPolarArea = AreaPartitionedTriangle,
        LipTriangleDown = AreaPartitionedTriangle,
        MiniHexagon2DChart = AreaPartitionedTriangle,
        TriangleExplosionPie = AreaPartitionedTriangle,
        TriangleSqrt = AreaPartitionedTriangle,
        DragonTooth = AreaPartitionedTriangle,

        /// <summary>
        /// Area filling with waffle; center divided to x angular sectors positioned as first trapezoid, others as extentions.
        /// </summary>
        AreaPartitionedTriangle = 0x91,
        CubeDiagramArea3 = AreaPartitionedTriangle,
        PlotChart = AreaPartitionedSquare,
        TYP_STRUCTURAREACHART = AreaPartitionedSquare,
        TwoKlaiberCharts = AreaPartitionedSquare,
        ctCubeTower7 = AreaPartitionedSquare,
        StackedPolarArea = AreaPartitionedSquare,
        LipSquare = AreaPartitionedSquare,
        MiniRect3DChart = AreaPartitionedSquare,
        RectanglePie = AreaPartitionedSquare,

        /// <summary>
        /// Area filling with waffle; center divided to x angular sectors positioned as first squares, others as extentions.
        /// </summary>
        AreaPartitionedSquare = 0x92,
        Block = AreaPartitionedSquare,
        CubeDiagramArea4 = AreaPartitionedSquare,
        TYP_LINKSTRUCTAREACHART = AreaConcentricCircles,
        KlaiberChart = AreaConcentricCircles,
        ctCubeTower8 = AreaConcentricCircles,
        RoseWheel = AreaConcentricCircles,
        Ellipse = AreaConcentricCircles,
        LipCircle = AreaConcentricCircles,
        Pillar = AreaConcentricCircles,

        /// <summary>
        /// Area filling with rings; outer ring corresponds to quantity of whole table.
        /// </summary>
        AreaConcentricCircles = 0x93,
        Blossom = AreaConcentricCircles,
        CubeDiagramAreaHorizon = AreaConcentricCircles,
        e160 = Klaiber2D,
        TYP_KLAIBERCHART = Klaiber2D,
        ComparativeKlaiberChart = Klaiber2D,
        ctCurveBaseline = Klaiber2D,
        StackedColumn100 = Klaiber2D,
        BarStackedColumn = Klaiber2D,
        barCylinderSize3D = Klaiber2D,

        /// <summary>
        /// Klaiber 2D chart; the first data column represents the absolute size, the
        /// second data column the dimensions of the accompanying rectangle (flat chart).
        /// In the charting procedure for older maps, width and height of the rectangle are not
        /// equal to the respective data columns.
        /// </summary>
        Klaiber2D = 0xA0,
        KlaiberChartXYZ = Klaiber3D,
        TYP_KLAIBERCUBECHART = Klaiber3D,
        Klaiber40ComparativeChart = Klaiber3D,
        ctThreefoldCoordinate = Klaiber3D,

        /// <summary>
        /// Klaiber 3D chart: the first data column represents the absolute size, the
        /// second data column the dimensions of the solid (three-dimensional chart).
        /// In the charting procedure for older maps, width, height and depth of the solid are not
        /// equal to the respective data columns.        /// </summary>
        Klaiber3D = 0xA1,
        StackedColumn3D = Klaiber3D,
        BarColumn = Klaiber3D,
        KlaiberResultColored = Klaiber3D,
        barDiagram3D = Klaiber3D,
        Statistik3D = Klaiber3D,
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
