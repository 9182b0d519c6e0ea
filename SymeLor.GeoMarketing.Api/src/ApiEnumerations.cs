using System;

namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// Specifies which to operate on if a hit on a chart is done
    /// </summary>
    public enum ChartCompareType
    {
        /// <summary>
        /// The charts will operate on all charts of the same column 
        /// index as the hit chart
        /// </summary>
        InColumn,
        /// <summary>
        /// The charts will operate on all charts of the same row as 
        /// the hit chart
        /// </summary>
        InRow,
        /// <summary>
        /// All charts will operate in the same way
        /// </summary>
        Global,
        // The names of the version 15 editor for the same scalings: every chart against the
        // maximum of all values, each chart against its own maximum, each column against its own.
        Absolute = Global,
        Relative = InRow,
        AbsoluteRelative = InColumn
    };

    /// <summary>
    /// Specifies the direction the front face of the chart faces
    /// </summary>
    public enum ChartFaceDirection
    {
        /// <summary>
        /// Members carry implicit values 0 to 3 in declaration order.
        /// </summary>
        Up,
        Down,
        Left,
        Right,
        // The names of the version 15 editor.
        Top = Up,
        Bottom = Down
    };

    /// <summary>
    /// Options for Chart Object Label placement
    /// </summary>
    public enum ChartLabelPosition
    {
        /// <summary>
        /// Members carry implicit values 0 to 3 in declaration order.
        /// </summary>
        Top,
        Bottom,
        Left,
        Right,
        /// <summary>
        /// The labels sit on the chart itself.
        /// </summary>
        InChart,
        /// <summary>
        /// Stands for series with different positions.
        /// </summary>
        Invalid = -1,
        // The names of the version 15 editor.
        Above = Top,
        Below = Bottom,
        LeftOf = Left,
        RightOf = Right
    };

    /// <summary>
    /// Describes the type that a label can have
    /// </summary>
    public enum ChartLabelType
    {
        /// <summary>
        /// None is 0, so a default-initialised label type shows no label.
        /// </summary>
        None,
        Values,
        Captions,
        Objects,
        /// <summary>
        /// Stands for series with different label types.
        /// </summary>
        Invalid = -1,
        // The names of the version 15 editor.
        Categories = Captions,
        ObjectNames = Objects,
        ColumnSumValues = Captions,
        ValueCount = Values,
        ObjectName = Objects
    };

    /// <summary>
    /// Defines the possible chart types
    /// </summary>
    public enum ChartType
    {
        /// <summary>
        /// A Line chart, not bound to a geographic location
        /// </summary>
        Line,
        /// <summary>
        /// A Line chart with an area under the line, not bound to 
        /// a geographic location
        /// </summary>
        LineWithArea,

        /// <summary>
        /// Two dimension charts of varying height
        /// </summary>
        Bars2D,
        /// <summary>
        /// Vertical bars of uniform with and depth and varying height.
        /// </summary>
        BarsSymbol,
        /// <summary>
        /// Vertical bars of varying width, depth, and height.
        /// </summary>
        BarsBox,
        /// <summary>
        /// Vertical bars of uniform width and height with a rounded top and
        /// varying height.
        /// </summary>
        BarsCylinder,
        /// <summary>
        /// Vertical bars of uniform width and height with a pyramidic top
        /// </summary>
        BarsPyramid,
        /// <summary>
        /// Vertical bars of uniform width, and depth. Terminating 
        /// in a conic point
        /// </summary>
        BarsCone,
        /// <summary>
        /// Vertical bars of varying width, depth, and height. Terminating 
        /// in a pyramid section like the cut off tip of a pyramid.
        /// </summary>
        BarsPyramidFrustum,
        /// <summary>
        /// Vertical bars of varying width, depth, and height. Terminating
        /// in a conic section like the cut off tip of a cone.
        /// </summary>
        BarsConeFrustum,

        /// <summary>
        /// Two dimensional stacked charts
        /// </summary>
        Stack2D,
        /// <summary>
        /// Stacked charts vertically stacked.
        /// </summary>
        StackBox,
        /// <summary>
        /// Vertically stacked cylinders with rounded tops.
        /// </summary>        
        StackCylinder,
        /// <summary>
        /// Vertically stacked bars with a pyramidic top with a square base.
        /// </summary>
        StackPyramid,
        /// <summary>
        /// Vertically stacked bars with a conic top.
        /// </summary>
        StackCone,
        /// <summary>
        /// Vertically stacked bars with a frustrum of a squared pyramid at the top
        /// </summary>
        StackPyramidFrustum,
        /// <summary>
        /// Vertically stacked bars with a frustrum of a cone at the top.
        /// </summary>
        StackConeFrustum,

        /// <summary>
        /// Two dimensional perspective view of a full circle painted circular or
        /// elliptical pie chart.
        /// </summary>
        Pie2D,
        /// <summary>
        /// Full circle circular or elliptical pie chart standing on the circumference
        /// </summary>
        PieStanding,
        /// <summary>
        /// Full circle circular or elliptical pie chart lying flat on the ellipse
        /// </summary>
        PieLying,

        /// <summary>
        /// Two dimensional perspective view of a half circle painted circular or
        /// elliptical half pie chart.
        /// </summary>
        HalfPie2D,
        /// <summary>
        /// Half circle circular or elliptical pie chart standing on the circumference.
        /// </summary>
        HalfPieStanding,
        /// <summary>
        /// Half circle circular or elliptical pie chart lying flat.
        /// </summary>
        HalfPieLying,

        /// <summary>
        /// Two dimensional perspective view of a circular or elliptical ring
        /// chart.
        /// </summary>
        Ring2D,
        /// <summary>
        /// Circular or elliptical ring chart standing on the circumference
        /// </summary>
        RingStanding,
        /// <summary>
        /// Circular or elliptical ring chart lying flat.
        /// </summary>
        RingLying,

        /// <summary>
        /// Two dimensional perspective view of a half circular or
        /// elliptical half ring chart.
        /// </summary>
        HalfRing2D,
        /// <summary>
        /// Half circular or elliptical ring chart standing on the circumference.
        /// </summary>
        HalfRingStanding,
        /// <summary>
        /// Half circular or elliptical ring chart lying flat.
        /// </summary>
        HalfRingLying,

        /// <summary>
        /// Two dimensional perspective view of full circle padded independent pie
        /// segments.
        /// </summary>
        Segments2D,
        /// <summary>
        /// Full circle independent circular or elliptical pie chart segments
        /// standing on the 
        /// circumference.
        /// </summary>
        SegmentsStanding,
        /// <summary>
        /// Full circle independent circular or elliptical pie segments lying flat.
        /// </summary>
        SegmentsLying,

        /// <summary>
        /// Two dimensional perspective view of Half Segments chart with perspective.
        /// </summary>
        HalfSegments2D,
        /// <summary>
        /// Half circular or elliptical independent pie chart segments standing on the 
        /// circumference.
        /// </summary>
        HalfSegmentsStanding,
        /// <summary>
        /// Half circular or elliptical independent pie segments lying flat.
        /// </summary>
        HalfSegmentsLying,

        /// <summary>
        /// Two dimensional perspective view of count markers
        /// </summary>
        Count2D,
        /// <summary>
        /// 2.5 dimensional perspective view of count markers - giving the 
        /// markers a raised appearance.
        /// </summary>
        Count25D,
        /// <summary>
        /// Three dimensional perspective view of count markers
        /// </summary>
        Count3D,

        /// <summary>
        /// Perspective view of multicolumn count markers
        /// </summary>
        MultiCount,
        /// <summary>
        /// 2.5 Dimensional raised perspective view of multicolumn count markers.
        /// </summary>
        MultiCount25D,

        /// <summary>
        /// Perspective view of star chart.  All attributes of a single object
        /// dispayed as a star.
        /// </summary>
        Star,
        /// <summary>
        /// Star chart with bars instead of ties.
        /// </summary>
        StarBars,
        /// <summary>
        /// Star chart with ribbons instead of ties.
        /// </summary>
        StarTies,
        /// <summary>
        /// Star chart with areas instead of ties.
        /// </summary>
        StarAreas,

        /// <summary>
        /// Chart object with scaled symbol, circles for positive and negative values.
        /// </summary>
        ScaledSymbol,
        /// <summary>
        /// Chart object with cubes as symbol for positive and negative values.
        /// </summary>
        ScaledCube,
        /// <summary>
        /// Chart object with spheres as symbol for positive and negative values.
        /// </summary>
        ScaledSphere,

        /// <summary>
        /// Chart object displaying the parts of a whole as triangles with stripes.
        /// </summary>
        AreaStripedTriangle,
        /// <summary>
        /// Chart object displaying the parts of a whole as triangles with sectors.
        /// </summary>
        AreaPartitionedTriangle,
        /// <summary>
        /// Chart object displaying the parts of a whole as squares with sectors.
        /// </summary>
        AreaPartitionedSquare,
        /// <summary>
        /// Chart object displaying the parts of a whole as concentric circles.
        /// </summary>
        AreaConcentricCircles,

        /// <summary>
        /// Chart object displaying the parts of a whole as two-dimensional Klaiber bars.
        /// </summary>
        Klaiber2D,
        /// <summary>
        /// Chart object displaying the parts of a whole as "three-dimensional" Klaiber bars.
        /// </summary>
        Klaiber3D,

        // The names of the version 15 editor for the charts above.
        Line_Linear_With_Marks = Line,
        Line_Area = LineWithArea,
        Bar_2D = Bars2D,
        Bar_2D_OwnerDraw = BarsSymbol,
        Bar_3D_AsBox = BarsBox,
        Bar_3D_AsCylinder = BarsCylinder,
        Bar_3D_AsPyramid = BarsPyramid,
        Bar_3D_AsCone = BarsCone,
        Bar_3D_AsFrustumPyramid = BarsPyramidFrustum,
        Bar_3D_AsFrustumCone = BarsConeFrustum,
        Stack_2D = Stack2D,
        Stack_3D_AsBox = StackBox,
        Stack_3D_AsCylinder = StackCylinder,
        Stack_3D_AsPyramid = StackPyramid,
        Stack_3D_AsCone = StackCone,
        Stack_3D_AsFrustumPyramid = StackPyramidFrustum,
        Stack_3D_AsFrustumCone = StackConeFrustum,
        Pie_2D = Pie2D,
        Pie_3D_Fake_Standing = PieStanding,
        Pie_3D_Fake_Lying = PieLying,
        Pie_Half_2D = HalfPie2D,
        Pie_Half_3D_Fake_Standing = HalfPieStanding,
        Pie_Half_3D_Fake_Lying = HalfPieLying,
        Ring_2D = Ring2D,
        Ring_3D_Fake_Standing = RingStanding,
        Ring_3D_Fake_Lying = RingLying,
        HalfRing_2D = HalfRing2D,
        HalfRing_3D_Fake_Standing = HalfRingStanding,
        HalfRing_3D_Fake_Lying = HalfRingLying,
        Segmente_2D = Segments2D,
        Segmente_3D_Fake_Standing = SegmentsStanding,
        Segmente_3D_Fake_Lying = SegmentsLying,
        HalfSegmente_2D = HalfSegments2D,
        HalfSegmente_3D_Fake_Standing = HalfSegmentsStanding,
        HalfSegmente_3D_Fake_Lying = HalfSegmentsLying,
        Count_2D = Count2D,
        Count_25D = Count25D,
        Count_3D = Count3D,
        Count_Multi = MultiCount,
        Count_Multi_25D = MultiCount25D,
        Star_New = Star,
        Star_Bars = StarBars,
        Star_Ties = StarTies,
        Star_Areas = StarAreas,
        Area_NStripedTriangle = AreaStripedTriangle,
        Area_NPartitionedTriangle = AreaPartitionedTriangle,
        Area_NPartitionedQuadrangle = AreaPartitionedSquare,
        Area_NConcentricCircles = AreaConcentricCircles,

        // Charts of the version 15 editor that no renderer of the backend draws (but Pie, drawn as Pie2D).
        Area_NPartitionedTriangleDiffusion = Klaiber3D + 1,
        Area_NPartitionedTriangleDiffusion3D,
        Pie,
        Bar,
        Bar3D,
        Area,
        Bubble,
        Bubble3D,
        BubbleChart,
        XYChart,
        Scatter,
        Polar,
        Polar_Size_Bar,
        BoxPlot,
        SplineBoxPlot,
        MeanDotPlot,
        Bowl2D,
        Bowl3D,
        Cone2D,
        Cone3D,
        Pyramid2D,
        Pyramid3D,
        Wedge3D,
        WindRose_Radar_3D,
        Circular_Bar,
        Circular_Pie,
        Growth_Speed_Bar,
        Growth_Speed_Pie,
        Hierarchical_Bar,
        Hierarchical_Pies,
        Relative_Size_Pie,
        Time_Path_Pie,
        MapMarkerParts,
        PercentageBar,
        PartPercentageBar,
        PartPercentageLine,
        PartPercentagePie,
        ProportionalPie,
        ProportionalPartPercentagePie,
        ProportionalOut2ValuePie,
        ProportionalOut3ValuePie,
        ProportionalOut2ValuePartPie,
        ProportionalOut3ValuePartPie,
        VariableProportionalPie,
        VariableProportionalPartPercentagePie,
        VariableProportionalOut2ValuePie,
        VariableProportionalOut3ValuePie
    };

    /// <summary>
    /// How an unexpected error is reported: in a dialog, in a dialog and the error log, or not
    /// at all.
    /// </summary>
    public enum ExceptionBehaviour
    {
        ShowDialog,
        ShowDialogAndLog,
        SuppressBehaviour
    }

    /// <summary>
    /// Specifies which property of a column has changed.
    /// </summary>
    public enum ColumnChangeEventInfo
    {
        /// <summary>
        /// One event can report several of these at once, because ColumnChangedHandler receives an
        /// array of them.
        /// </summary>
        Width,
        Name,
        Visible,
        Locked,
        // Other versions' names of these values, which callers in this code use:
        AdditionChanged = Addition,
        IdColumn = Locked,
        MultiLine,
        Multiline = MultiLine,
        Font,
        Textcolor,
        Backcolor,
        BarColor,
        ColumnMetaData = Name,
        ExtremaChanged = Extrema,
        Kind = OwnerStatusChanged,
        PositiveBarColor = BarColor,
        DisplayStyle,
        CalculationMode,
        Calcmode = CalculationMode,
        DecimalPlaces,
        Decimals = DecimalPlaces,
        ShowSeparator,
        Addition,
        Extrema,
        Length,
        Type,
        ColumnType = Type,
        Nullable,
        OwnerStatusChanged,
        Columntype = Type
    };

    /// <summary>
    /// Specifies the semantic content of a column.
    /// </summary>
    public enum ColumnContentType
    {
        /// <summary>
        /// Longtitude is spelled this way in the public API, and callers bind to that name.
        /// </summary>
        PostCode,
        Street,
        City,
        Longtitude,
        Latitude,
        Id,
        // Other versions' names of these values, which callers in this code use:
        Longitude = Longtitude
    };

    /// <summary>
    /// Specifies the presentation type of a feature attribute or a feature 
    /// display column.
    /// </summary>
    public enum ColumnDisplayStyle
    {
        /// <summary>
        /// The Bar entries draw the value as a bar, while the others show it as text computed from
        /// the raw value.
        /// </summary>
        Absolute,
        DistanceFromAverageAbsolute,
        DistanceFromAveragePercent,
        PercentOfSum,
        PercentOfMaximum,
        BarAbsolute,
        BarDistanceFromAverage,
        BarLogarithmic,
        // The name another version gave to plain values.
        Regular = Absolute
    };

    /// <summary>
    /// Chooses how an imported value is combined with the value already in the target column; only
    /// Overwrite discards the existing value.
    /// </summary>
    public enum ColumnImportAction
    {
        Overwrite,
        AddUp,
        Average,
        Minimum,
        Maximum,
        BiggestArea,
        /// <summary>The column is left as it is: the data importer passes no action for it.</summary>
        NoOperation,
        // Names another version gave to these actions.
        Import = Overwrite,
        Static = Overwrite,
        SetValues = Overwrite,
        Nothing = NoOperation
    };

    /// <summary>
    /// Describes the way a column or choosen columns are sorted on a layer
    /// </summary>
    public enum ColumnSortMode
    {
        /// <summary>
        /// SelectedToTop moves the selected objects ahead of the rest rather than ordering them by
        /// value.
        /// </summary>
        Up,
        Down,
        SelectedToTop,
        // Names another version gave to these modes.
        Ascending = Up,
        Descending = Down,
        SelectedChangeType = SelectedToTop
    };

    /// <summary>
    /// How a value of a column is calculated.
    /// </summary>
    public enum ColumnCalculationMode
    {
        /// <summary>
        /// No calculation
        /// </summary>
        None,
        // Other versions' names of these values, which callers in this code use:
        Formula_Unstored = Formula,
        NotSet = None,
        SHAREOFVALUE = LinkSum,
        Link = LinkCount,
        User = Formula,
        Mathematical = Formula,
        RECORDNUMMERING = LinkCount,
        Standard = None,

        /// <summary>
        /// Formula parsing
        /// </summary>
        Formula,
        AsFunctionWithoutExpand = Formula,
        Calculated = Formula,

        /// <summary>
        /// obsolete! Don't use.
        /// </summary>
        [Obsolete]
        Sum,
        /// <summary>
        /// obsolete! Don't use.
        /// </summary>
        [Obsolete]
        Minimum,
        /// <summary>
        /// obsolete! Don't use.
        /// </summary>
        [Obsolete]
        Maximum,
        /// <summary>
        /// obsolete! Don't use.
        /// </summary>
        [Obsolete]
        Average ,
        
        /// <summary>
        /// Sums up all values within the obejcts
        /// </summary>
        AggregationSum,
        /// <summary>
        /// Takes the smallest value within the objects
        /// </summary>
        AggregationMinimum,
        /// <summary>
        /// Takes the biggest value within the objects
        /// </summary>
        AggregationMaximum,
        Extrema = AggregationMaximum,
        /// <summary>
        /// Averages the values within the objects
        /// </summary>
        AggregationAverage ,
	 
        /// <summary>
        /// Sums up all linked values.
        /// </summary>
        LinkSum ,
        SummaryByMapping = LinkSum,
        /// <summary>
        /// Takes the smallest linked value.
        /// </summary>
        LinkMinimum,
        /// <summary>
        /// Takes the biggest linked value.
        /// </summary>
        LinkMaximum,
        /// <summary>
        /// Averages the linked values.
        /// </summary>
        LinkAverage,
        /// <summary>
        /// The first matching linked value is taken.
        /// </summary>
        LinkFirstValue,
        FillDown = Formula,
        Storage = None,
        FirstValue = LinkFirstValue,
        /// <summary>
        /// Counts the amount of matching linked values.
        /// </summary>
        LinkCount,
        PivotCount = LinkCount,
        Addition = AggregationSum,
        AutoCalculate = Formula,
        CumulativeUpwards = LinkCount,
        // The name another version gave to plain values without calculation.
        Values = None
    }

    /// <summary>
    /// Specifies how layout elements are cached for drawing.
    /// </summary>
    public enum DrawCacheStrategy
    {
        /// <summary>
        /// Draw every element directly (most RAM, fastest redraw)
        /// </summary>
        DirectDraw,
        /// <summary>
        /// Draw all without background directly.  Cache everything
        /// that takes longer than to actually redraw the element
        /// (stores caching amount of RAM)
        /// </summary>
        OnlyWithBackground,
        /// <summary>
        /// Always cache; min RAM, slowest redraw)
        /// </summary>
        UseAlways,
        // Other versions' names of these values, which callers in this code use:
        Always = UseAlways,
        Never = DirectDraw
    };

    /// <summary>
    /// Specifies the reason for operation failures.
    /// </summary>
    public enum ExceptionReason
    {
        /// <summary>
        /// Unknown is member 0, so a reason left at its default value reads as Unknown; new reasons
        /// belong at the end to keep the existing values stable.
        /// </summary>
        Unknown,
        BadProjectFileFormat,
        BadSessionFileFormat,
        ProjectFileVersionTooHigh,
        ProjectFileVersionTooLow,
        ProjectFileReadOnly,
        ProjectFileInsufficientAccessRights,
        /// <summary>
        /// Kept apart from ReorgFailed_ProjectNotExclusiveOpen, which concerns a reorganisation
        /// rather than opening the file.
        /// </summary>
        ProjectFileSharingViolation,  // is opened by another application instance.
        InvalidLayoutObjectPosition,
        IndexOutOfRange,
        KeyNotFound,
        KeyAlreadyExists,
        ResourceNotLoaded,
        FolderNotEmpty,
        DeleteResourceDenied_IsOpen,
        DeleteResourceDenied_IsOpenElsewhere,
        DeleteResourceDenied_IsUsedInLayouts,
        OperationNotValidOnReplacedMenu,
        FolderNameAlreadyExists,
        InvalidRangeCount,
        InvalidMultiBrushCount,
        InvalidArgument,
        CreateAddInToolFailed,
        OwnerIdAlreadyExists,
        OwnerIdNotExists,
        InvalidColumnPosition,
        EmptyIdValue,
        DuplicateIdValues,
        InvalidColumnTypeForOperation,
        InvalidCalculationTypeOnBaseLayer,
        InvalidCalculationTypeOnColumn,
        InvalidLayoutElementPosition,
        InvalidParameter,
        NoProjectionParametersDefined,
        NoFormulaStringDefined,
        InvalidFormula,
        InvalidChartType,
        InvalidChartColumnCount,
        InvalidColumnKey,
        OperationNotValidOnLayerType,
        InvalidOperationOnSegmentedOrOwnerLayer,
        InvalidOperationOnOwnerLayer,
        /// <summary>
        /// The same open-elsewhere case as ProjectFileSharingViolation, but raised during a
        /// reorganisation before any change is made.
        /// </summary>
        ReorgFailed_ResourceIsOpen, // open resource, which is to-be-renamed
        ReorgFailed_ProjectNotExclusiveOpen, // is opened by another application instance, but before any change
        InvalidParentFolder,
        ImportTemplateFailed,
        ImportTemplateFailed_NoGeoCoordinates,  // coordinates missing in template file
        BackendException,
        ActionNotAllowed,
        // Reasons the other parts name; they follow the existing ones so those keep their values.
        ARGUMENT_NULL_OR_EMPTY, AddObjectsOnlyAllowedForBaseLayers, AlreadyInUse, BadFormatError, BeyondLimits, CannotDeleteResource_ReferencesIndicated, CannotDeleteResource_ResourceIsOpen, CannotDeleteResource_ResourceIsOpenElsewhere, CategoriesOutOfRange, CategoryCountOutOfBounds, ColumnInUnexistent, ColumnKeyDoesNotExist, ColumnKeyUndefined, ColumnNotFound, ColumnNotInLayer, CouldNotFindDockableControl, CustomMenuAlreadyExists, DockableControlAlreadyExists, EntityNotFound, ErrorArgumentOutOfRange, FormulaParsingError, IS_BASE_LAYER_ONLY, InternalError, InvalidColumnID, InvalidRangeRange, InvalidTemplateFile, KeyDoesNotExist, LayerDoesntContainGeoPositions, LayerKeyDoesNotExist, LayerKeyNotFound, LayerKeyUndefined, LayerNotExists, LayerNotInProject, LayerOperationFailed, ListIndexOutOfBounds, MapLayerWithKeyNotExists, ModuleLICRead, NoColumnWithKey, NoLayerWithKey, NoSuchColumn1, NoSuchDatabaseColumn, NotFoundInCollection, NumberOfParameterOutOfRange2, ObjectKeyNotRegistered, ObjectNotFound, Out_of_range, ParameterNullOrEmpty, ParameterObjectNotFound, ParameterValueOutsideRange, ProjectMissing, RangeOutsideLimits, UnknownColumn, ValueMustBeInRange,
        // Names another version gave to states this version already has.
        CantOpenSharing = ReorgFailed_ProjectNotExclusiveOpen, ResourceOpen = ReorgFailed_ResourceIsOpen, IdNotUnique = DuplicateIdValues
    }

    /// <summary>
    /// Specifies the calculation mode for grid layers.
    /// </summary>
    public enum GridCalcMode
    {
        /// <summary>
        /// The members carry implicit values 0 to 4 in declaration order, so any stored or
        /// transferred value shifts if an entry is inserted above an existing one.
        /// </summary>
        ProportionalSum,
        ValueAtCenter,
        AddUpOverlapping,
        CircleBuffer,
        ThinPlateSpline,
        // The names another version's shading wizard gives to the modes it chooses.
        Sum = ProportionalSum,
        Average = ValueAtCenter,
        UniqueCount = ThinPlateSpline
    };

    /// <summary>
    ///  Determines the search behaviour
    /// </summary>
    [FlagsAttribute]
    public enum FindFlags
    {
        /// <summary>
        /// search within whole text
        /// </summary>
        WholeField = 0,
        /// <summary>
        /// search only at the start
        /// </summary>
        StartOfField = 1,
        /// <summary>
        /// search also within parts of text
        /// </summary>
        PartOfField = 2,
        /// <summary>
        /// search case sensitive
        /// </summary>
        CaseSensitive = 4,
        /// <summary>
        /// search in selected objects only
        /// </summary>
        OnlySelected = 8,
        /// <summary>
        /// search backwards
        /// </summary>
        Backwards = 16
    };

    /// <summary>
    /// Specifies what the application does when it starts.
    /// </summary>
    public enum ApplicationStartAction
    {
        // Other versions' names of these values, which callers in this code use:
        ShowOpenFileDialog = ShowStartDialog,
        /// <summary>
        /// OpenLastUsedProject is pinned to 0, so the later members take 1 to 4 in declaration
        /// order; reordering them changes stored values.
        /// </summary>
        OpenLastUsedProject = 0,
        OpenApplicationStartProject,
        ShowStartDialog,
        DisplayDefaultMap = ShowStartDialog,
        CreateUnsavedProject,
        Nothing,
        // Names another version gave to these actions.
        OpenProject = OpenApplicationStartProject,
        NewUnsavedProjekt = CreateUnsavedProject,
        DisplayEmptyProject = CreateUnsavedProject
    };

    /// <summary>
    /// Specifies the fill information.
    /// </summary>
    public enum FormatType
    {
        /// <summary>
        /// Fill information.
        /// </summary>
        Fill,

        /// <summary>
        /// Pen information.
        /// </summary>
        Pen,

        /// <summary>
        /// Symbol information.
        /// </summary>
        Symbol,

        /// <summary>
        /// Font information.
        /// </summary>
        Font,

        /// <summary>
        /// Shadow information.
        /// </summary>
        Shadow,

        /// <summary>
        /// TableTheme information
        /// </summary>
        TableThemes,

        /// <summary>
        /// Unknown type of information
        /// </summary>
        Unknown,

        /// <summary>
        /// The height of a 3D presentation (as other versions name it).
        /// </summary>
        Height,

        /// <summary>
        /// Colour information.
        /// </summary>
        Color,

        /// <summary>
        /// Vertical axis of a chart.
        /// </summary>
        VerticalAxis,

        /// <summary>
        /// Horizontal axis of a chart.
        /// </summary>
        HorizontalAxis,

        /// <summary>
        /// Hatching information.
        /// </summary>
        Hatching,

        /// <summary>
        /// Price information.
        /// </summary>
        Price
    };

    /// <summary>
    /// The constants that define the units used when wanting to get a certain
    /// geo length.
    /// </summary>
    public enum GeoLengthUnit
    {
        /// <summary>
        /// Get length as kilometers.
        /// </summary>
        Kilometer = 0,
        /// <summary>
        /// Get length as meters.
        /// </summary>
        Meter = 1,
        /// <summary>
        /// Get length as miles.
        /// </summary>
        Mile = 2,
        /// <summary>
        /// Get length as yards.
        /// </summary>
        Yard = 3,
        /// <summary>
        /// Get length as feet.
        /// </summary>
        Foot = 4
    };

    /// <summary>
    /// Specifies the context menus of the application.
    /// </summary>
    public enum ApplicationContextMenu
    {
        /// <summary>
        /// One lock state per menu is kept through IGuiManager.igmLockContextMenu.
        /// </summary>
        LayerControl,	// Legende
        ProjectExplorer,
        TemplateExplorer,
        Layout,
        LayerTable,
        // Other versions' names of these values, which callers in this code use:
        LAYOUT = Layout,
        LAYERTABLE = LayerTable,
        WfTreeControlContext = TemplateExplorer,
        LayerBrowseContextMenu = LayerTable,
        LayoutContextMenu = Layout
    };

    public enum ApiFormulaDataType
    {
        /// <summary>
        /// Values are pinned explicitly, so they can be persisted or exchanged without depending on
        /// member order.
        /// </summary>
        Numeric = 0,
        String = 1,
        Boolean = 2,
    }

    /// <summary>
    /// Values are pinned so that a stored formula node type stays readable after the enum is
    /// extended.
    /// </summary>
    public enum ApiFormulaType
    {
        Literal = 0,
        ColumnReference = 1,
        Expression = 2,
    }

    /// <summary>
    /// OnLine is 4 rather than 3, so the values are not contiguous and code must not treat them as
    /// an index range of 0 to 3.
    /// </summary>
    public enum ApiLabelPositionType
    {
        Aligned = 0,
        Free = 1,
        FreeWithAnchor = 2,
        OnLine = 4,
    }

    /// <summary>
    /// Specifies the Type of a CustomToolTool 
    /// </summary>
    public enum CustomToolType
    {
        /// <summary>
        /// A PopupTool holds child tools, while the two button types trigger an action when
        /// clicked.
        /// </summary>
        ButtonTool,
        StateButtonTool,
        PopupTool,
        /// <summary>
        /// A ComboBoxTool lets the user pick one of its items.
        /// </summary>
        ComboBoxTool
    }
}
