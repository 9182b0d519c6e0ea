/*
 * Defines numbered kinds for charts, label placement, range bounds, layers, resources and
 * shadings, a managed description of a table column, and a set of structs that mirror fixed-size
 * binary records. The structs' StructLayout attributes fix each field's byte offset. The record
 * structs nest by value: legend, font, brush, pen, symbol and rectangle structs are embedded
 * inside them. A record's size follows from its offsets, so changing a nested type or the field
 * order moves every field after it. Fixed-length text spans and some larger regions are declared
 * by their first byte or element only, and the offset of the next field reserves the rest of the
 * span. The types hold no shared state and impose no call order.
 */
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace SymeLor.GeoMarketing.Compatibility
{
    /// <summary>
    /// Members take implicit values 0 to 8 in declaration order: Centered is 0 and the compass
    /// points run clockwise from W at 1 to SW at 8. Inserting or reordering a member shifts every
    /// later value.
    /// </summary>
    internal enum Regio50ChartAlignment
    {
        ChartPosition_Centered,
        ChartPosition_W,
        ChartPosition_NW,
        ChartPosition_N,
        ChartPosition_NE,
        ChartPosition_E,
        ChartPosition_SE,
        ChartPosition_S,
        ChartPosition_SW
    }
    /// <summary>
    /// Implicit values 0 to 3 follow declaration order, so SN is 0 and EW is 3.
    /// </summary>
    internal enum Regio50ChartDirection
    {
        ChartDirection_SN,
        ChartDirection_WE,
        ChartDirection_NS,
        ChartDirection_EW
    }
    /// <summary>
    /// Values are explicit, so declaration order does not matter. The families step by ten, and
    /// each 3dv variant sits one above its 3d base (Pie3d 20, Pie3dv 21). Enum.GetValues returns
    /// the members sorted by value, not in the order written here. Casting an unlisted integer such
    /// as 15 still yields a value of this type.
    /// </summary>
    internal enum Regio50ChartType
    {
        ChartType_Pie = 10,
        ChartType_Pie3d = 20,
        ChartType_Pie3dv = 21,
        ChartType_RingPie = 50,
        ChartType_RingPie3d = 60,
        ChartType_RingPie3dv = 61,
        ChartType_SegmentPie = 90,
        ChartType_SegmentPie3d = 100,
        ChartType_SegmentPie3dv = 101,
        ChartType_HalfPie = 30,
        ChartType_HalfPie3d = 40,
        ChartType_HalfPie3dv = 41,
        ChartType_HalfRingPie = 70,
        ChartType_HalfRingPie3d = 80,
        ChartType_HalfRingPie3dv = 81,
        ChartType_HalfSegmentPie = 110,
        ChartType_HalfSegmentPie3d = 120,
        ChartType_HalfSegmentPie3dv = 121,
        ChartType_Bar = 170,
        ChartType_BarSymbols = 210,
        ChartType_Bar3d = 180,
        ChartType_BarColumn = 190,
        ChartType_BarPyramide = 200,
        ChartType_Stack = 220,
        ChartType_Stack3d = 230,
        ChartType_StackColumn = 240,
        ChartType_StackPyramide = 250,
        ChartType_StackCone = 260,
        ChartType_Star1 = 130,
        ChartType_Star2 = 140,
        ChartType_Star3 = 150,
        ChartType_Star4 = 160,
        ChartType_AreaStripedTriangle = 270,
        ChartType_AreaStripedTriangleFlipped = 271,
        ChartType_AreaTriangle = 280,
        ChartType_AreaRectangle = 290,
        ChartType_AreaCircles = 300,
        ChartType_Line1 = 410,
        ChartType_Line2 = 420,
        ChartType_ScaledSymbol = 380,
        ChartType_ScaledSphere = 390,
        ChartType_ScaledCube = 400,
        ChartType_xyRectangle = 360,
        ChartType_xyzCube = 370,
        ChartType_CountValues = 310,
        ChartType_CountBricks = 320,
        ChartType_CountBricksZ = 330,
        ChartType_CountMultipleValues = 340,
        ChartType_CountMultipleBricks = 350
    }
    /// <summary>
    /// Numbering starts at 1, so default(Regio50LabelDirection), which is 0, matches no named
    /// member.
    /// </summary>
    internal enum Regio50LabelDirection
    {
        ChartFonts_AlignLeft = 1,
        ChartFonts_AlignTop = 2,
        ChartFonts_AlignRight = 3,
        ChartFonts_AlignBottom = 4
    }
    /// <summary>
    /// rltInvalid shares the value 3 with rltLTEQ, so comparisons cannot tell them apart and
    /// ToString for 3 may return either name. A switch also cannot list both as separate cases.
    /// </summary>
    internal enum Regio5BoundType
    {
        rltGT = 0,
        rltLT = 1,
        rltGTEQ = 2,
        rltLTEQ = 3,
        rltGT_LTEQ = 4,
        rltGTEQ_LT = 5,
        // Other versions' names of these values, which callers in this code use:
        rltInvalid = rltLTEQ
    }
    /// <summary>
    /// A plain mutable struct with no StructLayout attribute, so it is tied to no byte layout. As a
    /// value type, assigning it or reading it from a list or array copies every field, and changes
    /// to the copy leave the original untouched. The Encoding, IColumn and BinaryWriter fields of
    /// both copies still refer to the same objects. In default(Regio5ColumnDescription) every
    /// reference field is null and every number is zero.
    /// </summary>
    public struct Regio5ColumnDescription
    {
        public string Name;
        public ColumnType Type;
        public int ByteLength;
        public Encoding ImportEncoding;
        public int Decimals;
        public bool UseSeparator;
        public bool Visible;
        public bool Locked;
        public bool Multiline;
        public ContentAlignment Alignment;
        public int DisplayWidth;
        public ColumnAggregationMode AggregationMode;
        public ColumnDisplayMode DisplayMode;
        public Color ForeColor;
        public Color BackColor;
        public int ColumnPosition;
        public int LabelOrder;
        public IColumn TargetObject;
        public BinaryWriter TargetWriter;
        public int OriginalID;
        public bool UseFormula;
        public string FormulaString;
    }
    internal enum Regio5LayerType
    {
        Region,
        Line,
        Point,
        Object,
        Area
    }
    internal enum Regio5ResourceType
    {
        Layout,
        LayerContainer
    }
    /// <summary>
    /// Implicit values run from Standard at 0 to SpinCategories at 21 in declaration order, so a
    /// member added in the middle renumbers everything after it.
    /// </summary>
    internal enum Regio5ShadingType
    {
        Standard,
        Individual,
        Transparent,
        Simple,
        Portfolio,
        DotDensity,
        Chart,
        Symbol,
        Prism,
        Grid,
        Categories,
        SymbolPortfolio,
        DistanceToLocation,
        DistanceToLocation_Districts,
        Abc,
        AbcLimited,
        RadialDistances,
        RadialAllocated,
        MinimumSpanningTree,
        Spin,
        MinimumSpanningTreeCategories,
        SpinCategories
    }

    /// <summary>
    /// Sequential layout places the three nested structs back to back, and Pack = 4 caps the
    /// padding between them at four-byte alignment.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    internal struct TpCategory
    {
        public TpBrush Brush;
        public TpPen Pen;
        public TpSymbol Symbol;
    }

    /// <summary>
    /// With Pack = 4, the two bytes after the short LayerType are padding. lID sits at 0, LayerType
    /// at 4, lNumObjects at 8 and lEntrySize at 12, giving 16 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    internal struct TpHeaderLAR
    {
        public int lID;
        public short LayerType;
        public int lNumObjects;
        public int lEntrySize;
    }

    /// <summary>
    /// The short Type at 0 leaves bytes 2 and 3 unused before rcBounds, which spans 16 bytes up to
    /// offset 20.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack = 4)]
    internal struct TpLayerHeader1
    {
        [FieldOffset(0)]
        public short Type;
        [FieldOffset(4)]
        public RECTANGLE rcBounds;
        /// <summary>
        /// Only the first byte of a 100-byte span is declared. Bytes 21 to 119 belong to no field
        /// but stay inside the struct because lNumObjects starts at 120.
        /// </summary>
        [FieldOffset(20)]
        public byte chNameRg21;
        [FieldOffset(120)]
        public int lNumObjects;
        /// <summary>
        /// nColumns is a short at 124, so bytes 126 and 127 are unused before dwDataSize at 128.
        /// </summary>
        [FieldOffset(124)]
        public short nColumns;
        [FieldOffset(128)]
        public int dwDataSize;
        [FieldOffset(132)]
        public int lNextObjectID;
        [FieldOffset(136)]
        public int NextColumnID;
        [FieldOffset(140)]
        public int SortColumnID;
        [FieldOffset(144)]
        public int dwRecordLen;
    }

    /// <summary>
    /// The doubles sit at offsets 12, 20, 28 and 36, none a multiple of eight. Explicit FieldOffset
    /// keeps them there whatever Pack says, so the struct covers at least 44 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack = 4)]
    internal struct TpLayerHeader2
    {
        [FieldOffset(0)]
        public int bDefSymSizeFix;
        [FieldOffset(4)]
        public int bDefPenSizeFix;
        [FieldOffset(8)]
        public int bDefFontSizeFix;
        [FieldOffset(12)]
        public double dDefObjectZoomRangeMin;
        [FieldOffset(20)]
        public double dDefObjectZoomRangeMax;
        [FieldOffset(28)]
        public double dDefLabelZoomRangeMin;
        [FieldOffset(36)]
        public double dDefLabelZoomRangeMax;
    }

    /// <summary>
    /// ID, Name and Type use the same offsets as the first fields of TpResourceRecord, so both
    /// records begin with the same 106-byte prefix. Pack = 2 limits alignment to two bytes, so the
    /// short Type needs no padding to a four-byte boundary.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack = 2)]
    internal struct TpLayerRecord
    {
        [FieldOffset(0)]
        public int ID;
        /// <summary>
        /// First byte of a 100-byte span that ends where Type starts at 104.
        /// </summary>
        [FieldOffset(4)]
        public byte Name;
        [FieldOffset(104)]
        public short Type;
    }

    /// <summary>
    /// Pack = 4 puts two bytes of padding after each ushort, so ID lands at 4, left at 12 and
    /// FontInx at 64, for 68 bytes in all.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    internal struct TpLayoutElementHeader
    {
        public ushort Type;
        public int ID;
        public ushort State;
        public int left;
        public int top;
        public int right;
        public int bottom;
        public int lReserved1;
        public int lReserved2;
        public int ulPosition;
        public int ulLength;
        public int BrushInx;
        public int PenInx;
        public int ArrowInx;
        public int ShadowInx;
        public int SymbolInx;
        public int FontInx;
    }

    /// <summary>
    /// dViewPercent lands at 8 and the remaining fields follow at four-byte steps from 16 to 40,
    /// for 44 bytes. BkColor and dwDynamicDataSize are unsigned, so values above int.MaxValue stay
    /// positive.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    internal struct TpLayoutHeader
    {
        public int width;
        public int height;
        public double dViewPercent;
        public int lFitInType;
        public uint BkColor;
        public int lNumObjects;
        public uint dwDynamicDataSize;
        public int lNextObjectID;
        public int lReserved1;
        public int lReserved2;
    }

    /// <summary>
    /// Two 64-byte text spans at 0 and 64 are each declared by their first byte only. The three
    /// fonts follow at 76-byte steps from 128, and lType at 372 ends the fields at 376. That is the
    /// span containing structs leave for a legend, such as TpShdDotDensity between offsets 24 and
    /// 400.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack = 4)]
    internal struct TpLegendInfo
    {
        [FieldOffset(0)]
        public byte _cLegTitle1;
        [FieldOffset(64)]
        public byte _cLegTitle2;
        [FieldOffset(128)]
        public TpFont Font_Title1;
        [FieldOffset(204)]
        public TpFont Font_Title2;
        [FieldOffset(280)]
        public TpFont Font_Other;
        [FieldOffset(356)]
        public int lVisible;
        [FieldOffset(360)]
        public int lStandard;
        [FieldOffset(364)]
        public int lShowNObjects;
        [FieldOffset(368)]
        public int lCols;
        [FieldOffset(372)]
        public int lType;
    }

    /// <summary>
    /// NumLayers is a ushort at 0, so bytes 2 and 3 are unused. MapScaleParam gets 104 bytes from
    /// 48 to 152, and rcNorth and rcScale get 16 bytes each, the same span rcMapSection has from 4
    /// to 20.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack = 4)]
    internal struct TpMap
    {
        [FieldOffset(0)]
        public ushort NumLayers;
        [FieldOffset(4)]
        public RECTANGLE rcMapSection;
        [FieldOffset(20)]
        public double dNorth;
        [FieldOffset(28)]
        public double dInclination;
        [FieldOffset(36)]
        public int lNorthVisible;
        [FieldOffset(40)]
        public int lScaleVisible;
        [FieldOffset(44)]
        public int lNorthArrowType;
        [FieldOffset(48)]
        public TpMapScaleParam MapScaleParam;
        [FieldOffset(152)]
        public RECTANGLE rcNorth;
        [FieldOffset(168)]
        public RECTANGLE rcScale;
        /// <summary>
        /// lpMap and the reserved fields are four-byte ints, so these offsets do not change with
        /// process bitness.
        /// </summary>
        [FieldOffset(184)]
        public int lpMap;
        [FieldOffset(188)]
        public int lReserved1;
        [FieldOffset(192)]
        public int lReserved2;
    }

    /// <summary>
    /// ContainerID through NumLabelColumns fill bytes 0 to 13, and the six one-byte flags fill
    /// bytes 14 to 19. lLegendID therefore lands at 20 with no padding, and reordering a flag or
    /// short would move every later offset.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    internal struct TpMapLayerInfo
    {
        public int ContainerID;
        public int LayerID;
        public short ActiveShading;
        public short NumShading;
        public short NumLabelColumns;
        public byte bSymSizeFix;
        public byte bPenSizeFix;
        public byte bFontSizeFix;
        public byte bIsWorkLayer;
        public byte bIsActive;
        public byte bIsVisible;
        public int lLegendID;
        public int lLegState;
        public int lInfoColumnID;
        public RECTANGLE LegRect;
        public TpBrush LegBrush;
        public TpPen LegPen;
        public TpShadow LegShadow;
        public double dObjectZoomRangeMin;
        public double dObjectZoomRangeMax;
        public double dLabelZoomRangeMin;
        public double dLabelZoomRangeMax;
        public int lpLayer;
        public int lparrLabelColumns;
        public int lparrShading;
        public int lpAttributes;
        public int hGridCopy;
        public int lReserved1;
        public int lReserved2;
        public int lReserved3;
        public int lReserved4;
    }

    /// <summary>
    /// _UnitString is the first byte of a 20-byte span from 8 to 28, where fnt begins. TpMap gives
    /// this struct 104 bytes, which leaves 76 for the font, matching the step between fonts in
    /// TpLegendInfo.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack = 4)]
    internal struct TpMapScaleParam
    {
        [FieldOffset(0)]
        public int lType;
        [FieldOffset(4)]
        public int lUnitType;
        [FieldOffset(8)]
        public byte _UnitString;
        [FieldOffset(28)]
        public TpFont fnt;
    }

    /// <summary>
    /// With Pack = 1, _lastByte at 451 extends the struct to 452 bytes. The spans are 32 bytes for
    /// Brush, 64 for Pen, 276 for Symbol and 64 for the legend string from 388 through 451.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    internal struct TpRange
    {
        [FieldOffset(0)]
        public double dLowVal;
        [FieldOffset(8)]
        public double dHighVal;
        [FieldOffset(16)]
        public TpBrush Brush;
        [FieldOffset(48)]
        public TpPen Pen;
        [FieldOffset(112)]
        public TpSymbol Symbol;
        [FieldOffset(388)]
        public byte _cLegString;
        /// <summary>
        /// Declared so the struct reaches its full length; it is the final byte of the legend
        /// string span.
        /// </summary>
        [FieldOffset(451)]
        public byte _lastByte;
    }

    /// <summary>
    /// Two doubles followed by a 64-byte legend string span from 16 through 79. With Pack = 1 each
    /// entry is exactly 80 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    internal struct TpRange_PF
    {
        [FieldOffset(0)]
        public double dLow;
        [FieldOffset(8)]
        public double dHigh;
        [FieldOffset(16)]
        public byte _cLegString;
        [FieldOffset(79)]
        public byte _LastByte;
    }

    /// <summary>
    /// Pack = 4 places the double cWertProWuerfel at 20, right after the five ints, rather than at
    /// 24 as eight-byte alignment would.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    internal struct TpRegio50Chart
    {
        public int cCols;
        public int cType;
        public int cDirection;
        public int cAlign;
        public int cScaleMode;
        public double cWertProWuerfel;
        public int cLabels;
        public int cLabelDirection;
        public int cScaleLabels;
        public int cBaseLine;
        public int cSize;
        public int cShowObjects;
        public TpFont cFontLabels;
        public TpLegendInfo Legend;
    }

    /// <summary>
    /// The spans are 64 bytes for _cName (4 to 68), 64 for _cLegLabel and 32 for Brush, the same as
    /// in TpRange. _cSymName gets 128 bytes (168 to 296), and cExplosion is a double at 300, not on
    /// an eight-byte boundary.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack = 4)]
    internal struct TpRegio50Col
    {
        [FieldOffset(0)]
        public int ID;
        [FieldOffset(4)]
        public byte _cName;
        [FieldOffset(68)]
        public byte _cLegLabel;
        [FieldOffset(132)]
        public TpBrush Brush;
        [FieldOffset(164)]
        public int SymID;
        [FieldOffset(168)]
        public byte _cSymName;
        [FieldOffset(296)]
        public int SymColor;
        [FieldOffset(300)]
        public double cExplosion;
    }

    /// <summary>
    /// Begins with a whole TpShdSimple, as TpShdPrism does, so the leading bytes of either can be
    /// read as a TpShdSimple. The grid-specific ints follow it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    internal struct TpRegio50Grid
    {
        public TpShdSimple ShdSimple;
        public int lType;
        public int lRows;
        public int lCols;
        public int lShowGrid;
        public int lShowEmptyCells;
        public int lSmooth;
        public int lHeight;
        public int pGrid;
        public int lUpdate;
    }

    /// <summary>
    /// No Pack is given, so default packing applies. The first three fields share offsets with
    /// TpLayerRecord, and bytes 106 and 107 are unused before bReadWrite. The short nClients at 116
    /// leaves bytes 118 and 119 unused before nSaveCounter.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    internal struct TpResourceRecord
    {
        [FieldOffset(0)]
        public int ID;
        [FieldOffset(4)]
        public byte Name;
        [FieldOffset(104)]
        public short Type;
        [FieldOffset(108)]
        public int bReadWrite;
        [FieldOffset(112)]
        public uint dwClientID;
        [FieldOffset(116)]
        public short nClients;
        [FieldOffset(120)]
        public uint nSaveCounter;
    }

    /// <summary>
    /// Pack = 4 pads two bytes after the short Type, putting lSize at 4 and ShadingData at 8, for
    /// 12 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    internal struct TpShadingInfo
    {
        public short Type;
        public int lSize;
        public int ShadingData;
    }

    /// <summary>
    /// Matches TpShdAbc except for lAllocColumnID at 4, which moves every later field four bytes
    /// on. Legend therefore sits at 16 here but 12 there, and neither layout reads correctly as the
    /// other.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack = 4)]
    internal struct TpShdABCLimited
    {
        [FieldOffset(0)]
        public int lColumnID;
        [FieldOffset(4)]
        public int lAllocColumnID;
        [FieldOffset(8)]
        public int lRangeCount;
        [FieldOffset(12)]
        public int lRangeLimitType;
        [FieldOffset(16)]
        public TpLegendInfo Legend;
    }

    [StructLayout(LayoutKind.Explicit, Pack = 4)]
    internal struct TpShdAbc
    {
        [FieldOffset(0)]
        public int lColumnID;
        [FieldOffset(4)]
        public int lRangeCount;
        [FieldOffset(8)]
        public int lRangeLimitType;
        [FieldOffset(12)]
        public TpLegendInfo Legend;
    }

    /// <summary>
    /// Sequential layout puts the four ints at 0 to 12 and Legend at 16.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    internal struct TpShdCategories
    {
        public int lColID;
        public int lNumCat;
        public int lValueLen;
        public int lIndividualSize;
        public TpLegendInfo Legend;
    }

    /// <summary>
    /// TpShdDistanceToLocationVKG inserts two match column IDs at 8 and 12, pushing every later
    /// field eight bytes on. Legend is therefore at 28 here and at 36 there.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack = 4)]
    internal struct TpShdDistanceToLocation
    {
        [FieldOffset(0)]
        public int lCntID_Locations;
        [FieldOffset(4)]
        public int lLayerID_Locations;
        [FieldOffset(8)]
        public int lRangeCount;
        [FieldOffset(12)]
        public int lRangeCalcType;
        [FieldOffset(16)]
        public int lRangeLimitType;
        [FieldOffset(20)]
        public int pdDistances;
        [FieldOffset(24)]
        public int lUpdate;
        [FieldOffset(28)]
        public TpLegendInfo Legend;
    }

    [StructLayout(LayoutKind.Explicit, Pack = 4)]
    internal struct TpShdDistanceToLocationVKG
    {
        [FieldOffset(0)]
        public int lCntID_Locations;
        [FieldOffset(4)]
        public int lLayerID_Locations;
        [FieldOffset(8)]
        public int lMatchColID_Locations;
        [FieldOffset(12)]
        public int lMatchColID;
        [FieldOffset(16)]
        public int lRangeCount;
        [FieldOffset(20)]
        public int lRangeCalcType;
        [FieldOffset(24)]
        public int lRangeLimitType;
        [FieldOffset(28)]
        public int pdDistances;
        [FieldOffset(32)]
        public int lUpdate;
        [FieldOffset(36)]
        public TpLegendInfo Legend;
    }

    [StructLayout(LayoutKind.Explicit, Pack = 4)]
    internal struct TpShdDotDensity
    {
        [FieldOffset(0)]
        public int lColID;
        /// <summary>
        /// The double sits at 4, not on an eight-byte boundary, so cPointColor follows at 12.
        /// </summary>
        [FieldOffset(4)]
        public double dPointVal;
        [FieldOffset(12)]
        public int cPointColor;
        [FieldOffset(16)]
        public int lPointSize;
        [FieldOffset(20)]
        public int lDrawObjects;
        [FieldOffset(24)]
        public TpLegendInfo Legend;
        /// <summary>
        /// Starts a 64-byte text span through 463, and _LastByte carries the struct to 464 bytes.
        /// </summary>
        [FieldOffset(400)]
        public byte _cLegendText;
        [FieldOffset(463)]
        public byte _LastByte;
    }

    /// <summary>
    /// TpShdMST_Cat shares the first six fields (bytes 0 to 23), lUpdate at 36 and Legend at 40.
    /// Only bytes 24 to 35 differ: range count and types here, lValueLen, values and pen there.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack = 4)]
    internal struct TpShdMST
    {
        [FieldOffset(0)]
        public int lidLocationsContainer;
        [FieldOffset(4)]
        public int lidLocationsLayer;
        [FieldOffset(8)]
        public int lMatchColID_Locations;
        [FieldOffset(12)]
        public int lMatchColID;
        [FieldOffset(16)]
        public int lNumMST;
        [FieldOffset(20)]
        public int pMST;
        [FieldOffset(24)]
        public int lRangeCount;
        [FieldOffset(28)]
        public int lRangeCalcType;
        [FieldOffset(32)]
        public int lRangeLimitType;
        [FieldOffset(36)]
        public int lUpdate;
        [FieldOffset(40)]
        public TpLegendInfo Legend;
    }

    [StructLayout(LayoutKind.Explicit, Pack = 4)]
    internal struct TpShdMST_Cat
    {
        [FieldOffset(0)]
        public int lidLocationsContainer;
        [FieldOffset(4)]
        public int lidLocationsLayer;
        [FieldOffset(8)]
        public int lMatchColID_Locations;
        [FieldOffset(12)]
        public int lMatchColID;
        [FieldOffset(16)]
        public int lNumMST;
        [FieldOffset(20)]
        public int pMST;
        [FieldOffset(24)]
        public int lValueLen;
        [FieldOffset(28)]
        public int values;
        [FieldOffset(32)]
        public int pen;
        [FieldOffset(36)]
        public int lUpdate;
        [FieldOffset(40)]
        public TpLegendInfo Legend;
    }

    /// <summary>
    /// Only the first entry of each region is declared, and the offsets reserve the rest. Each
    /// range set gets 320 bytes, four 80-byte TpRange_PF entries. Brushes get 512 bytes, pens 1024
    /// and symbols 4416, which is sixteen times the 32, 64 and 276 bytes TpRange gives a single
    /// brush, pen and symbol.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack = 4)]
    internal struct TpShdPortfolio
    {
        [FieldOffset(0)]
        public int xColID;
        [FieldOffset(4)]
        public int yColID;
        [FieldOffset(8)]
        public int lRangeCountX;
        [FieldOffset(12)]
        public int lRangeCountY;
        [FieldOffset(16)]
        public int lRangeCalcTypeX;
        [FieldOffset(20)]
        public int lRangeCalcTypeY;
        [FieldOffset(24)]
        public TpRange_PF _XRanges;
        [FieldOffset(344)]
        public TpRange_PF _YRanges;
        [FieldOffset(664)]
        public TpBrush _Brushes;
        [FieldOffset(1176)]
        public TpPen _Pens;
        [FieldOffset(2200)]
        public TpSymbol _Symbols;
        [FieldOffset(6616)]
        public int lIndividualSize;
        [FieldOffset(6620)]
        public int lDrawObjects;
        [FieldOffset(6624)]
        public TpLegendInfo Legend;
        /// <summary>
        /// _xText and _yText each start a 64-byte span, ending at 7128 where xyFont begins.
        /// </summary>
        [FieldOffset(7000)]
        public byte _xText;
        [FieldOffset(7064)]
        public byte _yText;
        [FieldOffset(7128)]
        public TpFont xyFont;
    }

    /// <summary>
    /// A whole TpShdSimple followed by two ints, so its start reads as a TpShdSimple, like
    /// TpRegio50Grid.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    internal struct TpShdPrism
    {
        public TpShdSimple ShdSimple;
        public int lHeight;
        public int lRangeScaled;
    }

    /// <summary>
    /// Matches TpShdRadial_Distances with two match column IDs inserted at 8 and 12. This moves
    /// lColumnID from 8 to 16 and Legend from 32 to 40.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack = 4)]
    internal struct TpShdRadial_Allocated
    {
        [FieldOffset(0)]
        public int lCntID_Locations;
        [FieldOffset(4)]
        public int lLayerID_Locations;
        [FieldOffset(8)]
        public int lMatchColID_Locations;
        [FieldOffset(12)]
        public int lMatchColID;
        [FieldOffset(16)]
        public int lColumnID;
        [FieldOffset(20)]
        public int lCompareMode;
        [FieldOffset(24)]
        public int lRangeCount;
        [FieldOffset(28)]
        public int lRangeLimitType;
        [FieldOffset(32)]
        public int pData;
        [FieldOffset(36)]
        public int lUpdate;
        [FieldOffset(40)]
        public TpLegendInfo Legend;
    }

    [StructLayout(LayoutKind.Explicit, Pack = 4)]
    internal struct TpShdRadial_Distances
    {
        [FieldOffset(0)]
        public int lCntID_Locations;
        [FieldOffset(4)]
        public int lLayerID_Locations;
        [FieldOffset(8)]
        public int lColumnID;
        [FieldOffset(12)]
        public int lCompareMode;
        [FieldOffset(16)]
        public int lRangeCount;
        [FieldOffset(20)]
        public int lRangeLimitType;
        [FieldOffset(24)]
        public int pData;
        [FieldOffset(28)]
        public int lUpdate;
        [FieldOffset(32)]
        public TpLegendInfo Legend;
    }

    /// <summary>
    /// Six ints at 0 to 20 and Legend at 24. Both TpShdPrism and TpRegio50Grid embed this struct
    /// first, so changing it shifts every field of both.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    internal struct TpShdSimple
    {
        public int ColumnID;
        public int lRangeCount;
        public int lRangeCalcType;
        public int lRangeLimitType;
        public int lIndividualSize;
        public int lDrawLayer;
        public TpLegendInfo Legend;
    }

    /// <summary>
    /// TpShdSpin_Cat shares the first eight fields (bytes 0 to 31), lUpdate at 44 and Legend at 48.
    /// Only bytes 32 to 43 differ: range count and types here, lValueLen, values and pen there, the
    /// same pattern TpShdMST and TpShdMST_Cat follow at 24 to 35.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack = 4)]
    internal struct TpShdSpin
    {
        [FieldOffset(0)]
        public int lidLocationsContainer;
        [FieldOffset(4)]
        public int lidLocationsLayer;
        [FieldOffset(8)]
        public int lMatchColID_Locations;
        [FieldOffset(12)]
        public int lMatchColID;
        [FieldOffset(16)]
        public int lClusterCount;
        [FieldOffset(20)]
        public int pdDistances;
        [FieldOffset(24)]
        public int plAllocLoc;
        [FieldOffset(28)]
        public int plFirstInx;
        [FieldOffset(32)]
        public int lRangeCount;
        [FieldOffset(36)]
        public int lRangeCalcType;
        [FieldOffset(40)]
        public int lRangeLimitType;
        [FieldOffset(44)]
        public int lUpdate;
        [FieldOffset(48)]
        public TpLegendInfo Legend;
    }

    [StructLayout(LayoutKind.Explicit, Pack = 4)]
    internal struct TpShdSpin_Cat
    {
        [FieldOffset(0)]
        public int lidLocationsContainer;
        [FieldOffset(4)]
        public int lidLocationsLayer;
        [FieldOffset(8)]
        public int lMatchColID_Locations;
        [FieldOffset(12)]
        public int lMatchColID;
        [FieldOffset(16)]
        public int lClusterCount;
        [FieldOffset(20)]
        public int pdDistances;
        [FieldOffset(24)]
        public int plAllocLoc;
        [FieldOffset(28)]
        public int plFirstInx;
        [FieldOffset(32)]
        public int lValueLen;
        [FieldOffset(36)]
        public int values;
        [FieldOffset(40)]
        public int pen;
        [FieldOffset(44)]
        public int lUpdate;
        [FieldOffset(48)]
        public TpLegendInfo Legend;
    }
}
