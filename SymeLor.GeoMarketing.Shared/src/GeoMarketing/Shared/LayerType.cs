using System;

namespace SymeLor.GeoMarketing.Shared
{
    /// <summary>
    /// Layer type
    /// </summary>
    public enum LayerType
    {
        // Other versions' names of these values, which callers in this code use:
        General = Table,
        Thematic = Object,      // the Backend's layers of layout elements (images, texts), which hold no geo objects
        Points = Point,
        Ole = Layout,
        AnnotationLayer = Layout,
        Administrative_Impl = Polygon,
        Normal = Polygon,
        /// <summary>Unknown: uninitialized</summary>
        Unknown = -1,
        PointObjects = Point,
        MapPositions = Layout,
        Image = Layout,
        LineObjects = Line,
        Sample = Point,
        Label = Object,
        polygon = Polygon,
        Source = Polygon,
        GeoObjects = Polygon,
        RGXLT_Symbol = Point,
        Geometric = Polygon,
        Vector = Object,
        ACTUAL = Polygon,
        Boundaries = Point,

        /// <summary>Default: PolyLine (oriented) layer</summary>
        Polygon = 0,
        EmbloVector = Polygon,
        Solid = Polygon,
        ltFloatingPoint = Polygon,
        SMP_POLYGON = Polygon,
        ObjectLayer = Object,
        Line_2P = Line,
        AREA = Polygon,
        regular = Polygon,
        Area = Polygon,
        Target = Polygon,
        GeoLayer = Polygon,
        LayoutElement = Polygon,
        Objects = Object,
        Foreground = Line,
        Undefined = Polygon,
        Physical = Polygon,
        PolygonLayer = Polygon,
        Segments = Line,
        Polylines = Line,
        Map = Line,
        ltPointLayer = Point,
        TextPoint = Point,
        Geo = Polygon,
        Vectors = Polygon,
        AreaObjects = Polygon,
        /// <summary>Line layer with unoriented LineSections of always straight lines.</summary>
        Line = 1,
        Lines = Line,
        Graphic = Object,
        Aggregation = Layout,
        RGXLT_Line = Line,
        Connection = Point,
        Info = Polygon,
        Symbole = Point,
        Raster = Object,
        MultiPoint = Point,
        Region = Polygon,
        UnloadedPoint = Point,
        Slave = Point,
        Areas = Polygon,

        /// <summary>Point layer</summary>
        Point = 2,
        Symbol = Point,
        Grid = Point,
        Multipoint = Point,
        RGXLT_Region = Polygon,
        Polygons = Polygon,
        Polyline = Line,
        RegionLayer = Polygon,
        PointIconLayer = Point,
        point = Point,
        eMap = Line,
        Standard = Polygon,
        Presentation = Point,
        GeoCoding_Impl = Point,
        OutsideWorld = Polygon,
        Cells = Point,
        /// <summary>Object layer</summary>
        Object,
        Background = Polygon,
        Default = Polygon,
        line = Line,
        Potential = Line,
        MapSetSurface = Polygon,
        Symbols = Point,

        /// <summary>Table layer: objects with values and no geometry</summary>
        Table = 4,
        POLYGON = Polygon,
        ThematicLayer = Polygon,
        LINE = Line,
        ImageLayer = Table,
        Polygonal = Polygon,
        RGXLT_Logical = Table,
        Dot3DLayer = Point,
        LineLayer = Line,
        Aggregate = Point,
        MapOverlay = Line,
        Middle = Line,

        /// <summary>Layout layer: the object layer under its other name; it holds layout elements
        /// (text, images, OLE objects) instead of geometry.</summary>
        Layout = Object,
        Base = Polygon,
        ltPolygonLayer = Polygon,
        Custom = Point,
        SMP_LINE = Line,
        Poly = Polygon,
        Individual = Object,
        Bitmap = Object,
        ltLineLayer = Line
    }
}
