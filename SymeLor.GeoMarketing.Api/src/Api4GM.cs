using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.IO;

using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// Serialized values are stored by number, so existing members must keep their numbers. Add new
    /// members with new numbers.
    /// </summary>
    [Serializable]
    public enum RegioBrushType {
        Solid = 0,
		Gradient = 1,
		Pattern = 2,
		Texture = 3
	}
    
    [Serializable]
    public enum RegioBrushGradientType {
        Linear = 0,
		LinearOut = 1,
		CircleOut = 2,
		// Other versions' names of these values, which callers in this code use:
		CenterToCorner = RectangleOut,
		RectangleOut = 3,  
		BevelLinearFromUpperLeft = 4,
		BevelLinearFromUpperRight = 5,
		BevelLinearFromLowerLeft = 6,
		BevelLinearFromLowerRight = 7,
		BevelOut = 8
	}
    
    [Serializable]
    public enum RegioFontEffect {
        None = 0, 
        // Other versions' names of these values, which callers in this code use:
        regioFontEffectNoEffect = None,
		Halo = 1,
		Contour = Halo,
		regioFontEffectOutLine = Halo,
		Rectangle = 2
	}



    /// <summary>
    /// Describes one saved window of a workspace. The plug-in fields carry add-in state that is
    /// handed back through IRegioPlugin2.RestoreWorkspaceItem.
    /// </summary>
    public struct WorkspaceItem{
			public Form Form;
			public string ResourceKey;
			public FormWindowState WindowState;
			public Point WindowLocation;
			public Size WindowSize;
			public float LayoutZoom;
			/// <summary>
			/// A plain int rather than the LayoutZoomType enum, so any stored number passes through
			/// unchecked.
			/// </summary>
			public int LayoutZoomType;
			public Point LayoutPosition;
			public int LayerTableTopRow;
			public bool IsActive;
			public int ActiveMapKey;
			public bool IsMapMaximized;
			public int ActivePageKey;
			/// <summary>
			/// Identifies the plug-in that owns PluginData, so the item can be routed back to that
			/// plug-in on restore.
			/// </summary>
			public Guid PluginGuid;
			/// <summary>
			/// Per the RestoreWorkspaceItem contract, this may be null when no extra data was
			/// saved.
			/// </summary>
			public MemoryStream PluginData;
	}



    /// <summary>
    /// Menu customization for add-ins. The Guid passed to each method ties the menus and tools it
    /// creates to the calling plug-in.
    /// </summary>
    public interface IMenu {
        /// <summary>
        /// Creates a new custom menu with the items of the original application toolbar
        /// </summary>
        /// <param name="guid">Plugin GUID</param>
        ICustomMenu CreateCustomMenu(Guid guid);
        /// <summary>
        /// Creates a new custom menu from the toolbar layout stored in the given memory stream
        /// </summary>
        /// <param name="guid">Plugin GUID</param>
        /// <param name="ms">Memory stream, expected as data part of a IRegioPlugin2 workspace item</param>
        ICustomMenu CreateCustomMenu(Guid guid, MemoryStream ms);
        /// <summary>
        /// Returns the custom menu with the given GUID and Main Toolbar Key. Returns Null if there is no matching menu
        /// </summary>
        /// <param name="guid">Plugin GUID of the custom toolbar</param>
        /// <param name="MainToolbarKey">Main Toolbar key</param>
        ICustomMenu GetCustomMenu(Guid guid, String MainToolbarKey);
        /// <summary>
        /// Adds the given (new) custom menu
        /// </summary>
        /// <param name="cm">Custom menu</param>
        void AddCustomMenu(ICustomMenu cm);
        /// <summary>
        /// Removes the given custom menu and replaces it transparently with its parent menu 
        /// </summary>
        /// <param name="cm">Custom menu</param>
        void RemoveCustomMenu(ICustomMenu cm);
        /// <summary>
        /// Replaces the active menu with the given custom menu
        /// </summary>
        /// <param name="cm">Custom menu</param>
        void ReplaceWithCustomMenu(ICustomMenu cm);
        /// <summary>
        /// Replaces the active (custom) menu with the original menu 
        /// </summary>
        void RestoreOriginalMenu();
        
        /// <summary>
        /// Creates a tool on the active custom menu
        /// </summary>
        /// <param name="guid">Plugin GUID</param>
        /// <param name="ToolKey">Tool key, must be unique on the menu</param>
        /// <param name="mts">Menu state flags determining the visibility on the menu</param>
        ICustomTool CreateAddInTool(Guid guid, String ToolKey, MenuToolState mts);
        /// <summary>
        /// Removes the given custom tool from its parent tool bar
        /// </summary>
        void RemoveAddInTool(ICustomTool ct);
        
        /// <summary>
        /// Sets the inner visibility and enabled state of add-in custom menu elements and of the add-in botton bar group to true.  
        /// </summary>
        void SetAddInToolbarAutoVisible();
        /// <summary>
        /// Returns all main custom menu keys currently registered 
        /// </summary>
        String[] GetMainMenuKeys();
    }


    /// <summary>
    /// This is the basic RegioGraph plugin interface used for all RegioGraph-interaction with plug-ins
    /// </summary>
    public interface IRegioPlugin {
        /// <summary>
        /// This method is called by the application when RegioGraph has been fully initialized
        /// </summary>
        void SetApplication(RegioApplication app);
        /// <summary>
        /// This method is called by the application when the application is closed
        /// </summary>
        void Dispose();
        /// <summary>
        /// This method is called by the application to determine the unique identifier of the plugin
        /// </summary>
        Guid GetGuid();
        /// <summary>
        /// This method is called by the application to determine the human readable name of the plugin 
        /// </summary>
        string GetName();
        /// <summary>
        /// This method is called by the application after all other plugins are initialized, and the program is ready to go.
        /// </summary>
        void GuiInitialized();
        /// <summary>
        /// This method is called by the application to query the plugin if it has to
        /// restore a specific workspace on startup
        /// </summary>
        void SetDefaultWorkspace();
        /// <summary>
        /// This method is called by the application when dockable controls 
        /// from this plugin must be restored at program startup.
        /// </summary>
        /// <returns>A new Dockable contol for the specified
        /// key, or null if the key is not recognized by the plugin</returns>
        IDockableControl CreateDockableControl(string key);
        /// <summary>
        /// This method is called by the application when the user has closed a dockable control from this plugin.
        /// </summary>
        /// <param name="key">Key of the control, has been returned in CreateDockableControl by the plugin</param>
        void DockableControlClosed(string key);

    }


    /// <summary>
    /// Adds session and workspace persistence and shutdown notifications. A plug-in is only asked
    /// for these when it implements this interface rather than the base IRegioPlugin.
    /// </summary>
    public interface IRegioPlugin2 : IRegioPlugin {
        /// <summary>
        /// This method is called by the application to determine if plugin does have additional session data 
        /// </summary>
        /// <returns>True if there a data, False otherwise</returns>
        bool HasSessionData();
        /// <summary>
        /// This method is called by the application. The xml element &lt;plugin name="GUID"&gt; has already be created by the application. 
        /// The plugin can creator its own xml-data to the current xmlwriter.
        /// </summary>
        void SaveSessionData(System.Xml.XmlWriter writer);
        /// <summary>
        ///  This method is called by the application. 
        ///  The plugin can read its own xml-data from the xmlReader. When the method is called the xmlReader is positioned on the 
        ///  current element which in the normal case is &lt;plugin name="GUID"&gt; element.
        ///  After this method is executed the plugin MUST leaf the xmlReader positooned to the starting element &lt;plugin name="GUID"&gt;
        /// </summary>
        void LoadSessionData(System.Xml.XmlReader reader);
        /// <summary>
        /// This method is called by the application to query the plugin if it has to restore a passed workspace. 
        /// </summary>
        /// <param name="windowState">Window state of the workspace item</param>
        /// <param name="windowLocation">Location of the workspace item</param>
        /// <param name="windowSize">Size of the workspace item</param>
        /// <param name="ms">MemoryStream containing workspace data, is NULL id no additional data is saved with the workspace item </param>
        void RestoreWorkspaceItem(FormWindowState windowState, Point windowLocation, Size windowSize, MemoryStream ms);
        /// <summary>
        /// This method is called by the application before the project is closed
        /// </summary>
        void ProjectClosing();
        /// <summary>
        /// This method is called by the application before the main window is closed
        /// </summary>
        void MainWindowIsClosing();
        /// <summary>
        /// This method is called by the application before the app is closed
        /// </summary>
        void ApplicationQuitting();
    }


    /// <summary>
    /// Hooks for project member recovery. Open files are closed and then reopened, and
    /// CloseAllResources is only the follow-up when reopening fails.
    /// </summary>
    public interface IRegioPlugin3 : IRegioPlugin2 {
        /// <summary>
        /// This method is called by the application when open files are about to be closed for project member recovery
        /// </summary>
        bool BeforeCloseAllResources();
        /// <summary>
        /// This method is called by the application when after project member recovery reopening of files failed.
        /// </summary>
        void CloseAllResources();
    }


    /// <summary>
    /// Lets a plug-in refuse the closing of one of its dockable controls.
    /// </summary>
    public interface IRegioPlugin4 : IRegioPlugin3 {
        /// <summary>
        /// This method is called by the application before the user closes a dockable control from this plugin.
        /// </summary>
        /// <param name="key">Key of the control, has been returned in CreateDockableControl by the plugin</param>
        /// <returns>False to keep the control open</returns>
        bool BeforeCloseDockableControl(string key);
    }



    public enum InfoBrowserDisplayMode
    {
        /// <summary>
        /// The infobrowser shows INFOs for objects inside layers showing as 'visible' in the control
        /// </summary>
        SelectedLayers,
        /// <summary>
        /// The infobrowser shows INFOs for objects inside layers that are not invisible in the legendcontrol
        /// </summary>
        AllLayers
    }

    /// <summary>
    /// Numbered column by column: Left is 1 to 3, Center is 4 to 6, Right is 7 to 9, with Top,
    /// Middle, Bottom inside each column. Value = column * 3 + row + 1, so BottomCenter = 1 * 3 + 2
    /// + 1 = 6. Zero means no alignment is set.
    /// </summary>
    public enum LabelAlignment
    {
        Undefined = 0,
        TopLeft = 1,
        MiddleLeft = 2,
        BottomLeft = 3,
        TopCenter = 4,
        MiddleCenter = 5,
        BottomCenter = 6,
        TopRight = 7,
        MiddleRight = 8,
        BottomRight = 9
    }

    public enum LabelAlignmentType
    {
        Undefined,
        /// <summary>
        /// Relative to the origin of the labelled object
        /// </summary>
        ObjectAligned,
        /// <summary>
        /// The label center can be freely positioned to any point on the display / Printing page 
        /// </summary>
        Free,
        /// <summary>
        /// The label center can be freely positioned to any point on the display / Printing page,
        /// the label anchor point is connected to the origin of the Databall or Pie by a connection line.
        /// </summary>
        FreeWithLine,
        /// <summary>
        /// The Label can be moved on a path through the databall or pie origin
        /// </summary>
        OnLine
    }

    public enum LabelColumnAlignment
    {
        Undefined = 0,
        Left = 1,
        Center = 2,
        Right = 3
    }

    /// <summary>
    /// Angle is anti-clockwise in degrees, kept in the 0 to 359 range.
    /// </summary>
    public struct LabelDescription
    {
        /// <summary>
        /// If true display anchor point on maps and layouts.
        /// </summary>
        public bool DisplayAtLabelPoint;
        /// <summary>
        /// If true display the label connection line on maps and layouts (if it exists; only for LabelAlign type FreeWithLine).
        /// </summary>
        public bool DrawConnectionLine;
        /// <summary>
        /// Pen for connection line.
        /// </summary>
        public RgPen ConnectionLinePen;
        /// <summary>
        /// Label anchor point position outside/inside of label.
        /// </summary>
        public ContentAlignment OuterAlignment;
        /// <summary>
        /// Alignment of the single lines of a multiline label content.
        /// </summary>
        public HorizontalAlignment InnerAlignment;
        /// <summary>
        /// Anti-clockwise label rotation angle (0 - 359 degrees).
        /// </summary>
        public float Angle;
    }

    public enum LabelVisibilityMode
    {
        Invisible,
        Visible,
        OverlapControl,
        Undefined
    }


    /// <summary>
    /// The value 2 is not assigned. Keep FloatingPoint at 3 so stored numbers still match.
    /// </summary>
    public enum LayerColumnType {
        String = 0,
        // Other versions' names of these values, which callers in this code use:
        Symbol = String,
        STRING = String,
        General = String,
        Characteristic = String,
        Attribute = String,
        LayerItemGeometryType_Polygon = String,
        Alpha = String,
        Category = String,
        Integer = 1,
        GeoPoint = Integer,
        Classification = String,
        ColumnTypeString = String,
        Alphanumeric = String,
        AnyInteger = Integer,
        Benchmark = Integer,
        Text = String,
        Character = String,
        Int32 = Integer,
        Int = Integer,
        INTEGER = Integer,
        IntNumber = Integer,
        FloatingPoint = 3,
        Fix = FloatingPoint,
        Numeric4Byte = FloatingPoint,
        Boolean = Integer,
        Single = FloatingPoint,
        Kommazahl = FloatingPoint,
        Picture = String,
        Values = FloatingPoint,
        FLOAT = FloatingPoint,
        Double = FloatingPoint,
        FLOATINGPOINT = FloatingPoint,
        Object = String,
        DynamicGE = FloatingPoint,
        StringType = String,
        NumericType = FloatingPoint,
        // Another name of text columns, which the shading wizard lists without statistics.
        AlphaNumeric = String,
        Decimal = FloatingPoint,
        Value = FloatingPoint,
        Float = FloatingPoint,
        Normal = String,
        // The name another version gave to text columns.
        Standard = String,
        Key = String,
        // Another name of text columns: they are listed, where number columns get statistics.
        User = String,
        Real = FloatingPoint,
        DrillDown = FloatingPoint,
        External = FloatingPoint,
        AnyReal = FloatingPoint,
        ColumnTypeDouble = FloatingPoint,
        // The name another version's shading wizard gives to text columns: absolute and relative
        // shading offer the others, the number columns.
        Relative = String,
        Ganzzahl = Integer
    }

    /// <summary>
    /// Flags, so one event can report several kinds of change at once, for example ObjectCount |
    /// TableStructure = 5.
    /// </summary>
    [Flags]
    public enum LayerContentChangeEventInfo {
        ObjectCount = 1,
        ObjectSortOrder = 2,
        TableStructure = 4,
        // Editing of the layer's objects has ended; the objects themselves are unchanged.
        FinishedEditing = 8
    }
    public delegate void LayerContentChangedHandler(Layer layer, LayerContentChangeEventInfo ChangeInfo);
    public delegate void LayerDataChangedHandler(Layer layer, int startRow, int endRow);
    public delegate void LayerDistrictingLockChangedHandler(Layer layer, int[] Indices);

    /// <summary>
    /// Same order and values (0 to 3) as the obsolete Import.MatchType, so the two convert by a
    /// plain numeric cast. FirstWordOnly has no backend counterpart: ImportAdapter.FindBestMatch
    /// turns it into an exact match of the first word.
    /// </summary>
    public enum LayerImportMatching
    {
        Exact,
        ChooseNext,
        ChoosePrev,
        ChooseNearest,
        // Other versions' names of these values, which callers in this code use:
        MatchNearest = ChooseNearest,
        Nearest = ChooseNearest,
        FirstWordOnly
    }


    public enum LayerImportResultType
    {
        Ok,
        NotFound,
        FormatError,
        // indicates that the import result is not valid must be updated
        UpdateOnGecode,
        // Other versions' names of these values, which callers in this code use:
        Updated = UpdateOnGecode
    }

    /// <summary>
    /// Starts at 1 with Undefined at -1, so zero matches no member. A default-initialized field
    /// therefore does not read as Individual.
    /// </summary>
    public enum LayerPresentationType {
        Undefined = -1,
        // Other versions' names of these values, which callers in this code use:
        Continuous = Individual,
        Labels = Individual,
        Pen = Individual,
        Individual = 1,
        Custom = Individual,
        Unthemed = Individual,
        NotVisible = Individual,
        Bordered = Individual,
        FlatPresentation = Simple,
        Simple = 2,
        SimplePresentation = Simple,
        Thematic = Simple,
        HeightPresentation = Prism,
		Prism = 3,
		Statistics = Charts,
		PieChart = Charts,
		Charts = 4,
		GraphPresentation = Charts,
		ChartType = Charts,
		Chart = Charts,
		STATISTIC = Charts,
		GridPresentation = Grid,
		Grid = 5,
		Portfolio = 6,
		ValuePortfolio = Portfolio,
		Characteristics = 7,
		ThemeSet = Characteristics,
		Value = Characteristics,
		Symbols = Symbol,
		StandaloneSymbol = Symbol,
		Bubble = Symbol,
		SymbolPresentation = Symbol,
		Symbol = 8,
		SYMBOL = Symbol,
		SymbolPortfolio = 9,
		SYMBOLPF = SymbolPortfolio,
		SymbolPortfolios = SymbolPortfolio,
		DotDensity = 10,
		Histogram = DotDensity,
		Density = DotDensity,
		Abc = 11,
		ABC = Abc,
		Rating = Abc,
		ClassABC = Abc,
		ABCLimited = AbcLimited,
		RegionRating = AbcLimited,
		AbcLimited = 12,
		ClassABCPortfolios = AbcLimited,
		Distances2NextLocations = DistanceToNextLocation,
		LocationDistance = DistanceToNextLocation,
		DistanceToLocations = DistanceToNextLocation,
		DistanceToNextLocation = 13,
		Distances2MatchedLocations = DistanceToMatchedLocation,
		DistanceToMatchedLocation = 14,
		MatchedLocationDistance = DistanceToMatchedLocation,
		GridLayerPresentation = DistanceToMatchedLocation,
		SG = Radial,
		Radial = 15,
		RadialSearch = Radial,
		RadialMatched = MatchedRadial,
		RadialNonRegionally = MatchedRadial,
		HeadQuarter = MatchedRadial,
		MatchedRadial = 16,
		MatchedRadialRegional = MatchedRadial,
		MatchedRadialSearch = MatchedRadial,
		StarDiagrams = StarDistances,
		StarDistances = 17,
		DL3NumericRangePresentation = StarDistances,
		StarCategories = StarCharacteristics,
		StarCharacteristics = 18,
		StarDiagramsWithCharacteristics = StarCharacteristics,
		RubiniDiagrams = RubiniDistances,
		RubiniDistances = 19,
		RubiniCategories = RubiniCharacteristics,
		RubiniDiagramsWithCharacteristics = RubiniCharacteristics,
		RubiniCharacteristics = 20,
		Image = Pictogram,
		Pictogram = 21,
		PictogramPresentation = Pictogram,
		Pictograms = Pictogram,
		Symbol3DPortfolio = 22,
		SymbolPortfolio3D = Symbol3DPortfolio,
		Symbol3D = Symbol3DPortfolio,
		SYMBOL3DPF = Symbol3DPortfolio,
		Symbol3DPortfolios = Symbol3DPortfolio,
		Delaunay = 23,
		Voronoi = Delaunay,
		Stream = 24,
		Flow = Stream,
		FlowMap = Stream,
		Cluster = 25,
		// A layer shown without any presentation, as another version names it.
		None = 26
	}

    public delegate void LayerProjectionChangedHandler(Layer layer);
    public delegate void LayerSegmentationChangedHandler(Layer layer);
    public delegate void LayerSelectionChangedHandler(Layer layer, int[] Indices);

    /// <summary>
    /// Unknown is -1 so that Polygon can keep the value 0.
    /// </summary>
    public enum LayerType {
        // Other versions' names of these values, which callers in this code use:
        Router = Unknown,
        None = Unknown,
        Raster = Unknown,
        Other = Unknown,
        Undefined = Unknown,
        Background = Unknown,
        Static = Unknown,
        Unknown = -1,
        GeoMediaLayer = Unknown,
        INVALID = Unknown,
        LAYER = Unknown,
        RectangleLayer = Unknown,
        RegExp = Unknown,
        Blank = Unknown,
        ClusterLayer = Unknown,
        _INVALID_ = Unknown,
        Polygon = 0,
        Separator = Line,
        LineSegments = Line,
        Polyline = Line,
        StreetSegment = Line,
        Path = Line,
        LAYERTYPE_BOXPLOT = Line,
        ltLinezLayer = Line,
        LineLayer = Line,
        Linear = Line,
        Points_Polygons = Line,
        FlowDataLayer = Line,
        Lines = Line,
        PieDiagram = Line,
        Network = Line,
        PolylineLayer = Line,
        Line = 1,
        MapLines = Line,
        Infrastructure = Line,
        Point = 2,
        Object = 3,
        // Objects with values and no geometry (Shared.LayerType.Table)
        Table = 4,
        Distance = Buffer,
        RLF_Overlay = Buffer,
        Wecom = Buffer,
        // Buffer zones generated around the objects of another layer.
        Buffer = 5,
        Rings = Buffer,
        Range = Buffer,
        // Names another version gave to these layer types ("individual" layers are the area
        // layers that the dot density and prism renderers draw on).
        Region = Polygon,
        Individual = Polygon,
        Area = Polygon,
        Geographic = Polygon,
        Reporting = Polygon,
        Group = Polygon,
        Normal = Polygon,
        LAYERTYPE_CHOROPLETH = Polygon,
        Regions = Polygon,
        Polygons = Polygon,
        PostCodes = Polygon,
        MapData = Polygon,
        AreaLayer = Polygon,
        RegionsList = Polygon,
        Shape = Polygon,
        HighResoChoro = Polygon,
        GridLayer = Polygon,
        RichGridBrush = Polygon,
        ThematicArea = Polygon,
        Standard = Polygon,
        UserData = Polygon,
        DL3NumericRangeLayer = Polygon,
        Original = Polygon,
        GeoObjects = Polygon,
        Zone = Polygon,
        MicroDataPolygonLayer = Polygon,
        Map = Polygon,
        PolygonLayer = Polygon,
        Poi = Polygon,
        Geo = Polygon,
        Aggregate = Polygon,
        Territorial = Polygon,
        PixelPlus50urDeResCalcPot = Polygon,
        MultiPixelPlus50urDeResCalcPot = Polygon,
        Regular = Polygon,
        MapAreas = Polygon,
        PolygonMap = Polygon,
        BaseLayer = Polygon,
        Area_Thematic = Polygon,
        Buildingblock = Polygon,
        PolygonData = Polygon,
        ExistingLocations = Polygon,
        ValueLayer = Table,
        Aggregated = Table,
        Holding = Table,
        DataTable = Table,
        DataLayer = Table,
        Value = Table,
        CustomerTable = Table,
        Grid = Table,
        GridPoint = Table,
        Heatmap = Table,
        Location = Point,
        Gis = Point,
        OneToOne = Point,
        Container = Point,
        StyledPoint = Point,
        Punkt = Point,
        Points = Point,
        LAYERTYPE_BUBBLECHART = Point,
        Dots = Point,
        City = Point,
        Symbol = Point,
        LocationGroup = Point,
        PointLayer = Point,
        LocationLayer = Point,
        Symbols = Point,
        SymbolData = Point,
        RegularLayer = Point,
        Locations = Point,
        Place = Point,
        StandardPoint = Point,
        Routing = Point,
        StaticPoint = Point,
        Target = Point,
        Spot = Point,
        CTAS = Point,
        LocationOwner = Point,
        MapPoints = Point,
        PointLookupTable = Point,
        PointMap = Point,
        District = Point,
        LocationResource = Point,
        SymeLorTransparentCommunity = Point,
        PointData = Point,
        ExternalData = Point,
        UserFile = Point,
        POINT_LAYER = Point,
        Geographical = Polygon,
        Resource = Object,
        Image = Object,
        Label = Object,
        GrButtonLayer = Object,
        Networkline = Object,
        Layout = Object,
        MultiLayer = Object,
        REGIOGRAPH = Object,
        Reference = Object,
        Tag = Object,
        Labels3D = Object,
        GisObjects = Object,
        TextLabelList = Object,
        CategorisedPolygonLayer = Object,
        EPS = Object,
        Graphic = Object,
        MapObjects = Object,
        Vector = Object,
        ObjectContent = Object,
        InfoObject = Object,
        ThematicLayer = Object,
        MapTable = Object,
        ObjectLayer = Object,
        Diagram = Table
    }

    public enum LayoutClickType {
        /// <summary>
        /// Select layout element(s) into a new list or adds element(s) to an existing list of selected elements
        /// </summary>
        Select,
        /// <summary>
        /// Select layout element by radius into a new list or adds resulting elements to an existing list of selected elements
        /// </summary>
        SelectByRadius,
        /// <summary>
        /// Select layout element by polygon into a new list or adds resulting elements to an existing list of selected elements
        /// </summary>
        SelectByPolygon,
        /// <summary>
        /// Select layout element by drive distance into a new list or adds resulting elements to an existing list of selected elements
        /// </summary>
        SelectByDriveDistance,
        /// <summary>
        /// Select layout element by drive time into a new list or adds resulting elements to an existing list of selected elements
        /// </summary>
        SelectByDriveTime,
        /// <summary>
        /// Drag rectangle and zoom into it
        /// </summary>
        Zoom,
        /// <summary>
        /// Move content of visible area
        /// </summary>
        Pan,
        InsertRect,
        InsertCircle,
        InsertRoundRect,
        InsertPolyline,
        /// <summary>
        /// Insert polygon element
        /// </summary>
        InsertPolygon,
        /// <summary>
        /// Create fix point with or without drive time or drive distance isochrone
        /// </summary>
        InsertPoint,
        /// <summary>
        /// Insert text element
        /// </summary>
        InsertText,
        /// <summary>
        /// Insert OLE element
        /// </summary>
        InsertOle,
        /// <summary>
        /// Insert map element
        /// </summary>
        InsertMap,
        /// <summary>
        /// Insert table element
        /// </summary>
        InsertTable,
        /// <summary>
        /// Insert chart element
        /// </summary>
        InsertChart,
        /// <summary>
        /// Insert table of contents element
        /// </summary>
        InsertTOC,
        InsertImageFromFile,
        InsertImageFromPalette,
        /// <summary>
        /// Obsolete: This click type is no longer used
        /// </summary>
        [Obsolete("This click type is no longer used")]
        PickFormat,
        /// <summary>
        /// Adds analysis region to active map, used internally after ReArrange
        /// </summary>
        AddToOwner,
        /// <summary>
        /// Re-arrange template contents when zoom-ratio changes
        /// </summary>
        ReArrange,
        /// <summary>
        /// Obsolete: This click type is no longer used
        /// </summary>
        [Obsolete("This click type is no longer used")]
        GetInfo,
        /// <summary>
        /// Obsolete: This click type is no longer used
        /// </summary>
        [Obsolete("This click type is no longer used")]
        GetInfoByCircle,
        /// <summary>
        /// Obsolete: This click type is no longer used
        /// </summary>
        [Obsolete("This click type is no longer used")]
        GetInfoByPolygon,
        /// <summary>
        /// Obsolete: This click type is no longer used
        /// </summary>
        [Obsolete("This click type is no longer used")]
        GetInfoInsideRegion,
        /// <summary>
        /// Obsolete: This click type is no longer used
        /// </summary>
        [Obsolete("This click type is no longer used")]
        GetInfoInsidePerimeter,
        /// <summary>
        /// Obsolete: This click type is no longer used
        /// </summary>
        [Obsolete("This click type is no longer used")]
        GetInfoInsideBuffer,
        ShowDistance,
        PasteFormat,
        InsertLegend,
        InsertMapScale,
        InsertNorthArrow,
        None,
        /// <summary>
        /// Insert a point, polyline or polygon geo object into the work layer (editor tools)
        /// </summary>
        InsertPointObject,
        InsertPolylineObject,
        InsertPolygonObject,
        /// <summary>
        /// Map tools that work only over the active map
        /// </summary>
        MapSelect,
        MapCenter,
        MapZoomOut,
        /// <summary>
        /// Tools that edit elements of the object layer; allowed only while the object layer is the work layer
        /// </summary>
        NewPointNoSymbol,
        NewPoint,
        NewCircle,
        NewLine,
        NewPolygon,
        ShiftObject,
        ShiftPoint,
        /// <summary>
        /// Rotate an element; needs an active map
        /// </summary>
        RotateElement,
        /// <summary>
        /// Info is taken from a table; clicks into the layout are ignored
        /// </summary>
        InfoFromTable,
        AddLayerPolyline,
        AddLayerElement,
        AddMapFrame,
        AddToMapScope,
        /// <summary>
        /// Insert a text grid; the Gui keeps its own tool apart from InsertTable
        /// </summary>
        InsertGrid
    }

	public delegate void LayoutContentChangedHandler(Layout layout);
	public delegate void LayoutElementChangedHandler(ProjectResource resource, int elementKey);
	public enum LayoutElementContainerType {
		Unknown = 0, 
		ObjectLayer = 1, 
		Layout = 2
	}
    public enum LayoutElementStretchType {
        Unknown = -1,
        UpperLeft = 0,
        Upper = 1,
        UpperRight = 2,
        Right = 3,
        BottomRight = 4,
        Bottom = 5,
        BottomLeft = 6,
        Left = 7,
        // Other versions' names of these values, which callers in this code use:
        Top = Upper
	}

    public delegate void LayoutElementsDeletingHandler(Layout layout, int[] keys);
    /// <summary>
    /// Values start at 16. Keep the existing numbers, because callers may store or compare them as
    /// integers.
    /// </summary>
    public enum LayoutLengthUnit {
        Centimeter = 16,
        Millimeter = 17,
        Inch = 18
	}

    public delegate void LayoutPagesChangedHandler(Layout layout, object[] pageKeys);
    [Obsolete]
    public delegate void LayoutRefreshRequiredHandler(Layout layout, RECTANGLE[] InvalidRects);
    [Obsolete]
    public delegate void LayoutSizeChangedHandler(Layout layout);

    /// <summary>
    /// All members are negative.
    /// </summary>
    public enum LayoutZoomType {
        Width = -1,
        Height = -2,
        Page = -3,
        Custom = -4
    }
	public delegate void LoadPluginFailedHandler(string PluginName, string MethodName, string Description);
	public delegate void MapBookmarksChangedHandler(Map map);
	public delegate void MapContentChangedHandler(Map map);

	public struct MapGridDescription {
		public bool Visible;
			public RgPen Pen;
			public int Spacing;
			public bool LabelsVisible;
			public RgFont LabelFont;
			public MapGridLabelStyle LabelStyle;
	}

	public enum MapGridLabelStyle{
			DecimalDegree,
			DegreeMinuteSecond
	}

	public enum MapLayerGroupVisibility {
		Visible, NotVisible, Undefined,
		// The name another version gave to NotVisible.
		Invisible = NotVisible
	}

	/// <summary>
	/// All = -1 sets every bit, so it also covers flags that are added later. None = 0 selects
	/// nothing.
	/// </summary>
	[Flags]
	public enum MapLayerSettingsSaveLoadFlags {
		Brushes = 0x1, 
		Pens = 0x2, 
		Symbols = 0x4,
		Fonts = 0x8, 
		LabelVisibility = 0x10, 
		LabelPosition = 0x20, 
		AttributeBehaviour = 0x40,
		VisibilityRanges = 0x80, 
		Projection = 0x100, 
		SymbolPoints = 0x200, 
		Quickinfo = 0x400, 
		Shadow = 0x800,
		ObjectVisibility = 0x1000, 
		None = 0, 
		All = -1
	}
	public delegate void MapLayerStateChangedHandler(MapLayer.StateChangeStyle changestyle, MapLayer maplayer, MapLayer OldWorkLayer);
	public delegate void MapLayersStateChangeHandler(Map map);
    [Obsolete("This handler is no longer used. It is replaced by NorthArrowElementChangedHandler")]
	public delegate void MapNorthArrowChangedHandler(Map map);
    [Obsolete("This handler is no longer used. It is replaced by MapScaleElementChangedHandler")]
	public delegate void MapScaleChangedHandler(Map map);
    public delegate void MapScaleElementChangedHandler(MapScaleElement mapScaleElement);
	public enum MapScaleType{
		TextColon, 
		TextTilde,
		Distance, 
		DistanceDivided, 
		DistanceBlackWhite, 
		DistanceSnake
	}

    public delegate void MapViewChangedHandler(Map map);

    /// <summary>
    /// Flags. MapLayer = 0xF0 is the four map layer states (0x10 to 0x80), Table = 0xF00 is the
    /// four table states (0x100 to 0x800), and All = 0xFFF is every state from NoProject to
    /// ObjectTable.
    /// </summary>
    [Flags]
    public enum MenuToolState {
        /// <summary>
        /// -1 has every bit set, so a flag test such as (state &amp; Map) != 0 is also true for
        /// Undefined. Compare for equality first.
        /// </summary>
        Undefined = -1,
        /// <summary>
        /// Zero means no state, so a tool with Never matches no state.
        /// </summary>
        Never = 0,
        NoProject = 0x1,
        Project = 0x2,
		Layout = 0x4, 
		Map = 0x8, 
		PointMapLayer = 0x10,
		PolygonMapLayer = 0x20, 
		LineMapLayer = 0x40, 
		ObjectMapLayer = 0x80, 
		PointTable = 0x100, 
		PolygonTable = 0x200, 
		LineTable = 0x400, 
		ObjectTable = 0x800,
		MapLayer = 0xf0, 
		Table = 0xf00, 
		All = 0xfff,
		// Names another version gave to these states. Editions are not told apart here, so
		// Premium and Standard add no condition. An open document is a shown layout, an open
		// editor window a shown map, each with or without a work layer.
		DocumentOpen = Layout | Map | MapLayer,
		EditorWindowOpen = Map | MapLayer,
		LayerOpen = MapLayer,
		Premium = Never,
		Standard = Never,
		// Tool modes are not part of the toolbar state, so no state holds them.
		DrawMode = Never,
		SelectRectMode = Never,
		EditTable = Never,
		PaintMode = Never
	}

	public enum NewProjectAction{
		EmptyProject, 
		// Other versions' names of these values, which callers in this code use:
		CreateNewProject = EmptyProject,
		EmptyWorksheet, 
		CreateNewWorksheetProject = EmptyWorksheet,
		DefaultMap, 
		Nothing
	}

	public delegate void NorthArrowElementChangedHandler(NorthArrowElement northArrowElement);

	public enum NorthArrowType
	{
        Triangle,
        NArrow,
        CompassRoseBlackCircle,
        CompassRoseBlackWhite
    }

    public delegate void PageContentChangedHandler(Page page);
    public delegate void PageRefreshRequiredHandler(Page page, RECTANGLE[] InvalidRects);
    public delegate void PageSizeChangedHandler(Page page);

    [Serializable]
    public enum PenDashStyle {
		Solid = 0, 
		Dash = 1, 
		Dot = 2, 
		DashDot = 3, 
		DashDotDot = 4, 
		WideDash = 5, 
		LongDash = 6,
		WideDashDot = 7,
		LongDashDotDot = 8, 
		DashDotDotDot = 9,
		LongDenseDash = 10, 
		ShortWideDash = 11,
		WideDot = 12 
	}

	public delegate void PluginCallCausesExceptionHandler(string PluginName, string MethodName, string Description);

    [Serializable]
    public enum PolygonPenStyle
    {
        InsidePolygon = 0,
        OnPolygon = 1
    }

    public enum PreviewBackground {
        ControlColor = 0,
        White = 1,
        LightBlue = 2,
        Rhombus = 3,
        CheckerBoard = 4,
        Circle = 5,
        Weave = 6,
        None = 7
	}

	public delegate void PreviewRefreshRequiredHandler(Layout layout, int[] pageKeys);
	public delegate void ProjectContentChangedHandler(string[] NewResourceKeys, string[] DeletedResourceKeys);
	public delegate void ProjectMembersRecoveredHandler(string[] ResourceKeys);
	public enum ProjectResourceType{
		Unknown = -1, 
		// Other versions' names of these values, which callers in this code use:
		OwnResource = Layout,
		Layout = 0, 
		Layouts = Layout,
		Layer = 1,
		LayerTemplate = Layer,
		PublicResource = Layer,
		Map = Layer
	}

	/// <summary>
	/// Name and integer range for one projection parameter. DefaultValue is expected to lie within
	/// MinValue to MaxValue.
	/// </summary>
	public struct ProjectionParameterDescription{
			public string Name;
			public int MinValue;
			public int MaxValue;
			public int DefaultValue;
	}

	public enum ProjectionType{
		CylindricalEquidistant = 0, 
		CylindricalEqualArea = 1, 
		Mercator = 2, 
		TransverseMercator = 3,
		ConicEquidistant = 4, 
		AlbersConicEqualArea = 5, 
		LambertConicConformal = 6,
		AzimuthalEquidistant = 7, 
		AzimuthalEqualArea = 8, 
		Stereographic = 9, 
		Orthographic = 10, 
		Gnomonic = 11, 
		EckertIII = 12, 
		EckertIV = 13, 
		EckertV = 14, 
		EckertVI = 15, 
		Mollweide = 16, 
		Sinusoidal = 17,
		Unknown = -1
	}

    /// <summary>
    /// Returning true means the handler filled in the description through the ref argument.
    /// </summary>
    public delegate bool QueryUnknownTransactionDescriptionHandler(string descriptionKey, ref string description);

    public enum QuickInfoMode
    {
        // Other versions' names of these values, which callers in this code use:
        AllLayers = ShowForAllLayers,
        /// <summary>
        /// Show quickinfo for all layers
        /// </summary>
        ShowForAllLayers = 0,
        DisplayQuickInfoForAllLayers = ShowForAllLayers,
        /// <summary>
        /// Show quickinfo only if layer is hit by mouse pointer and selected in
        /// </summary>
        ShowForSelectedLayers = 1,
        SelectedLayers = ShowForSelectedLayers,
        DisplayQuickInfoForSelectedLayers = ShowForSelectedLayers,
        /// <summary>
        /// Show no quickinfo (full screen mode sets this for its duration)
        /// </summary>
        Off = 2
    }

    /// <summary>
    /// The low four bits are combinable switches. The named modes are preset combinations of them:
    /// GreaterA = 6 (IncludeUpper | ShowLower), SmallerA = 9 (IncludeLower | ShowUpper),
    /// GreaterEqualA = 5 (IncludeLower | ShowLower), SmallerEqualA = 10 (IncludeUpper | ShowUpper).
    /// </summary>
    [Flags]
    public enum RangeBoundsMode {
        // Other versions' names of these values, which callers in this code use:
        MinEqShortMaxLt = IncludeLower,
        IncludeLower = 0x1, 
        IncludeUpper = 0x2, 
        MinLtShortMaxLt = ShowLower,
        ShowLower = 0x4, 
        MinLtShortMaxEq = ShowUpper,
        ShowUpper = 0x8, 
        GreaterLow = GreaterA,
        LowerAndEqual = GreaterA,
        UpLocked = GreaterA,
        DecreasingStrict = GreaterA,
        UpperUnbound = GreaterA,
        FixedSizeSteps = GreaterA,
        LowOnlyBounds = GreaterA,
        AdaptableToData_HiLowLow = GreaterA,
        NoLowValue = GreaterA,
        TopValuesDownToEqualSizes = GreaterA,
        DistributionMaxMinRound = GreaterA,
        MinInclusiveMaxInclusive = GreaterA,
        DiscreteOpenClosed = GreaterA,
        GreaterA = 6, 
        BetweenSmallerHighExactSame = GreaterA,
        ManualWithCommonBordersHigh = GreaterA,
        LeftMaximum = GreaterA,
        MoreAndLessThen = GreaterA,
        CategoryBoundaries = GreaterA,
        SouthOpen = GreaterA,
        RelativeUserdefinedBounds = GreaterA,
        Rb_RightCloseRightFrom = GreaterA,
        LowerLimitExcluding = GreaterA,
        LogarithmicEqualInterval = GreaterA,
        Le_LtEq = GreaterA,
        LowerExcluded = GreaterA,
        SmallerA = 9, 
        LessHigh = SmallerA,
        DownLocked = SmallerA,
        GreaterEqualLow = GreaterEqualA,
        Lowest = GreaterEqualA,
        UpIncluded = GreaterEqualA,
        Decreasing = GreaterEqualA,
        FixedUnboundLimits = GreaterEqualA,
        FixedSizeRange = GreaterEqualA,
        LowHighBounds = GreaterEqualA,
        AdaptableToData_LowHiLow = GreaterEqualA,
        TopValuesDownToEqualDistances = GreaterEqualA,
        FromTable = GreaterEqualA,
        DiscreteClosedOpen = GreaterEqualA,
        BetweenSameHigher = GreaterEqualA,
        ManualWithCommonBordersLow = GreaterEqualA,
        LeftMinimum = GreaterEqualA,
        Between = GreaterEqualA,
        OnlyLowerBounds = GreaterEqualA,
        WestOpen = GreaterEqualA,
        GreaterEqualA = 5, 
        FixedUserdefinedBounds = GreaterEqualA,
        Rb_RightCloseLeftFrom = GreaterEqualA,
        MinimumExcluding = GreaterEqualA,
        LogarithmicQuantiles = GreaterEqualA,
        LeEq_Lt = GreaterEqualA,
        LowerIncluded = GreaterEqualA,
        LessEqualHigh = SmallerEqualA,
        SmallerEqualA = 10, 
        DownIncluded = SmallerEqualA,
        Colors_10 = SmallerEqualA,
        OnlyUpperbounds = SmallerEqualA,
        /// <summary>
        /// 13 = IncludeLower | ShowLower | ShowUpper.
        /// </summary>
        GreaterEqualA_SmallerB = 13,
        GreaterLow_LessEqualHigh = GreaterA_SmallerEqualB,
        HigherAndEqual = GreaterA_SmallerEqualB,
        UpOpenDownLocked = GreaterA_SmallerEqualB,
        Increasing = GreaterA_SmallerEqualB,
        LowerUnbound = GreaterA_SmallerEqualB,
        FixedRanges = GreaterA_SmallerEqualB,
        LowValueExclusive_HighValueInclusive = GreaterA_SmallerEqualB,
        HighOnlyBounds = GreaterA_SmallerEqualB,
        AdaptableToData_LowLowHi = GreaterA_SmallerEqualB,
		/// <summary>
		/// 14 = IncludeUpper | ShowLower | ShowUpper.
		/// </summary>
		GreaterA_SmallerEqualB = 14,
		LowerExQ_UpperInQ = GreaterA_SmallerEqualB,
		LowerEx_UpperIn = GreaterA_SmallerEqualB,
		TopValue = GreaterA_SmallerEqualB,
		ClassesWithEqualSizes = GreaterA_SmallerEqualB,
		Percentage = GreaterA_SmallerEqualB,
		MaxInclusiveMinInclusive = GreaterA_SmallerEqualB,
		ContinuousWithAutoUpdate = GreaterA_SmallerEqualB,
		ExactSmallerThan = GreaterA_SmallerEqualB,
		EqualPeripheryWithCommonBorders = GreaterA_SmallerEqualB,
		RightMinimum = GreaterA_SmallerEqualB,
		MoreOrEqualThan = GreaterA_SmallerEqualB,
		UppperBoundsAreIncluded = GreaterA_SmallerEqualB,
		RangeCount = GreaterA_SmallerEqualB,
		EqualValues = GreaterA_SmallerEqualB,
		RelativeEverySecondValue = GreaterA_SmallerEqualB,
		Rb_LeftClosedRightFrom = GreaterA_SmallerEqualB,
		UpperLimitIncluding = GreaterA_SmallerEqualB,
		EqualInterval = GreaterA_SmallerEqualB,
		ExcAIncB = GreaterA_SmallerEqualB,
		Gr_LeEq = GreaterA_SmallerEqualB,
		UpperIncluded = GreaterA_SmallerEqualB,
		HighValueIncluded = GreaterA_SmallerEqualB,
		/// <summary>
		/// A histogram bar belongs to the range that holds the middle of its step.
		/// </summary>
		MiddleOfStep = 0x10,
		NextLessThan = GreaterEqualA_SmallerB,
		ClosedOpen = GreaterEqualA_SmallerB,
		Absolute = GreaterEqualA_SmallerB,
		GreaterEqualLow_LessHigh = GreaterEqualA_SmallerB,
		Highest = GreaterEqualA_SmallerB,
		UserDefined = GreaterEqualA_SmallerB,
		EqualIntervals = GreaterEqualA_SmallerB,
		UpLockedDownOpen = GreaterEqualA_SmallerB,
		OneObjectWithin = GreaterEqualA_SmallerB,
		IndividualValue = GreaterEqualA_SmallerB,
		OpenZero = GreaterEqualA_SmallerB,
		Simple = GreaterEqualA_SmallerB,
		Fixed = GreaterEqualA_SmallerB,
		UnlimitedLeftUnlimitedRight = GreaterEqualA_SmallerB,
		LimitedLeftLimitedRight = GreaterEqualA_SmallerB,
		FixedSteps = GreaterEqualA_SmallerB,
		LowValueInclusive_HighValueInclusive = GreaterEqualA_SmallerB,
		HighLowBounds = GreaterEqualA_SmallerB,
		MinLeMaxLe = GreaterEqualA_SmallerB,
		AdaptableToData_LowHiHi = GreaterEqualA_SmallerB,
		Custom1 = GreaterEqualA_SmallerB,
		Custom = GreaterEqualA_SmallerB,
		MeanValue = GreaterEqualA_SmallerB,
		ClassesWithEqualDistances = GreaterEqualA_SmallerB,
		Colors_13 = GreaterEqualA_SmallerB,
		Fix = GreaterEqualA_SmallerB,
		LowValueInclusiveHighValueInclusive = GreaterEqualA_SmallerB,
		Flat = GreaterEqualA_SmallerB,
		Maximum = GreaterEqualA_SmallerB,
		Continuous = GreaterEqualA_SmallerB,
		ExactSame = GreaterEqualA_SmallerB,
		EqualAreaWithCommonBorders = GreaterEqualA_SmallerB,
		RightMaximum = GreaterEqualA_SmallerB,
		LessThan = GreaterEqualA_SmallerB,
		LowerBoundsAreIncluded = GreaterEqualA_SmallerB,
		NorthOpen = GreaterEqualA_SmallerB,
		FixedEverySecondValue = GreaterEqualA_SmallerB,
		Rb_LeftClosedLeftFrom = GreaterEqualA_SmallerB,
		MaximumIncluding = GreaterEqualA_SmallerB,
		RangeBoundsExcludingLimits = GreaterEqualA_SmallerB,
		FixedQuantiles = GreaterEqualA_SmallerB,
		IncAExcB = GreaterEqualA_SmallerB,
		GrEq_Le = GreaterEqualA_SmallerB,
		UpperExcluded = GreaterEqualA_SmallerB,
		Integer = GreaterEqualA_SmallerB,
		LowHighValue = GreaterEqualA_SmallerB,
		Smart = GreaterEqualA_SmallerB,
		EqualCount = GreaterEqualA_SmallerB,
		DoNotOverlay = GreaterEqualA_SmallerB,
		VisualIntervalLow = GreaterEqualA_SmallerB,
		/// <summary>
		/// The name another version's shading wizard gives to the bounds of its ranges.
		/// </summary>
		UniqueValues = GreaterEqualA_SmallerB,
		MinMax = GreaterEqualA_SmallerB
	}

	public enum RangeCalcMode{
		EqualDistance, 
		EqualNumber, 
		Natural, 
		Logarithmic, 
		Statistical,
		// The name another version's shading wizard gives to its ranges of equal width.
		FixedClasses = EqualDistance
	}



	public enum RelationType{
		AggregationHierarchy = 0, 
		// Other versions' names of these values, which callers in this code use:
		Hierarchy = AggregationHierarchy,
		GeoPosition = 1, 
		ColumnMatch = ColumnValues,
		N2MLocked = ColumnValues,
		ColumnValues = 2, 
		Column = ColumnValues,
		Custom = 3, 
		Inferred = 4, 
		NearestPoint = 5,
		// From a buffer layer to the object layer its buffers were generated from.
		BufferToObject = 6,
		// Only a request to GetOrCreateRelation: any direct relation, else the default one.
		Simple = 7
	}

	public delegate void ResourceClosingHandler(ProjectResource r);
	public delegate void ResourceFolderChangedHandler(string ResourceKey, ProjectFolder NewFolder);
	public delegate void ResourceRenamedHandler(string ResourceKey, string NewName);
	public delegate void ResourceRevertedHandler(ProjectResource resource);
	public delegate void ResourceMetaDataChangedHandler(ProjectResource resource);
	public enum RgLayoutElementType
	{
		// Other versions' names of these values, which callers in this code use:
		Box = Rectangle,
		Rectangle = 0, 
		RoundRectangle = 1, 
		RoundedRectangle = RoundRectangle,
		Ellipse = 2, 
		PolyLine = Polyline,
		POLYLINE = Polyline,
		PolylineLayer = Polyline,
		Line = Polyline,
		Polyline = 3, 
		POLY = Polygon,
		Polygon = 4, 
		PolygonLayer = Polygon,
		TextBox = Text,
		Text = 5,
		TEXT = Text,
		Map = 6, 
		Image = 7, 
		Graphic = Image,
		OLE = Ole,
		Ole = 8, 
		GroupedElements = Group,
		Group = 9, 
		ObjectLayerGroup = Group,
		GROUP = Group,
		Legend = 10, 
		LEGEND = Legend,
		MapLegend = 11, 
		MapLegendElement = MapLegend,
		MAP_LEGEND = MapLegend,
		Table = 12, 
		rgLayoutElementTable = Table,
		TableElement = Table,
		Chart = 13,
		ChartElement = Chart,
		TOC = 14, 
		rgLayoutElementToc = TOC,
		TableOfContents = TOC,
        /// <summary>
        /// MapScale and NorthArrow have distinct values, so a switch or a numeric comparison can
        /// tell them apart.
        /// </summary>
        MapScale = 15,
        NorthArrow = 16,
        /// <summary>
        /// Page background; no backend element type maps to this value.
        /// </summary>
        BACKGROUND = -2
    }

    public enum RgMapLegendItemType
    {
        MapItem = 0,
        FreeText = 1,
        // The name another version gave to map items.
        Item = MapItem
    }

    /// <summary>
    /// Headings start at 0, so the heading level is value + 1 (Heading3 = 2 gives level 3).
    /// Standard and Unknown are negative so they stay outside that range.
    /// </summary>
    public enum TextElementCategory {
        // Other versions' names of these values, which callers in this code use:
        NoFormat = Unknown,
        Unknown = -2,
        NotSet = Unknown,
        Standard = -1,
        UserDefined = Standard,
        HEADING1 = Heading1,
        Heading1 = 0,
        HEADING2 = Heading2,
        Heading2 = 1,
        HEADING3 = Heading3,
        Heading3 = 2,
        HEADING4 = Heading4,
        Heading4 = 3,
        HEADING5 = Heading5,
        Heading5 = 4
    }

    public delegate void SettingChangedHandler(Settings.SettingType st, object OldValue, object NewValue);

    public enum SettingValidity
    {
        NoObjectsTested,
        ValidForAll,
        Invalid,
        // Other versions' names of these values, which callers in this code use:
        svInvalid = Invalid,
        svValid = ValidForAll,
        svDefault = NoObjectsTested
    }

    public delegate void UndoRedoHandler(ProjectResource resource, string UndoRedoCode);
    public delegate void UndoStackChangedHandler(ProjectResource resource);
    public delegate void ZoomRectChangedHandler(Map map);
}
