/*
 * Value types that carry map layer, legend, bookmark, north arrow, map scale, slideshow,
 * isochrone, import, geocoding, bounding box, label and image reference settings across the API.
 * Several of them convert to or from backend types: GeoBox wraps a bounding box, and
 * AddressGeocodeResult and ImageGeoReferencePoint are built from backend results. The legend item,
 * north arrow and map scale descriptions offer DeepClone for independent copies and MembersEqual
 * for field-wise comparison. The two drawable descriptions render previews by first setting the
 * shared static AttributePreview.Background and then calling its render method. Being structs,
 * they are copied on assignment, but their array and font members stay shared between such copies.
 */
using System;
using System.Collections.Generic;
using SymeLorGeo = SymeLor.GeoMarketing;
using SymeLorSha = SymeLor.GeoMarketing.Shared;
using InterBack = SymeLor.GeoMarketing.Interfaces;
using System.Drawing;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Api
{
  /// <summary>
  /// Names a map layer by key together with two column key lists and a filter column setting; no
  /// key is validated here.
  /// </summary>
  public struct RgSvgLayer
  {
    public string MapLayerKey;
    public string[] UnfilteredColumnKeys;
    public string[] FilteredColumnKeys;
    public string FilterColumnKey;
    public bool IncludeEmptyFilterValues;
    /// <summary>
    /// Starts both column lists as empty arrays rather than null, so Length can be read without a
    /// check. FilterColumnKey gets the fixed string "-2147483648", the same string
    /// IsochronesLayerData.CreateDefault puts into every column ID.
    /// </summary>
    public RgSvgLayer(string key)
    {
      MapLayerKey = key;
      UnfilteredColumnKeys = new string[0];
      FilteredColumnKeys = new string[0];
      FilterColumnKey = "-2147483648";
      IncludeEmptyFilterValues = false;

    }
  }
  /// <summary>
  /// A legend entry is either a reference to a map item by key or a piece of free text with its own
  /// style; Type decides which fields Equals looks at.
  /// </summary>
  public struct RgMapLegendItem : IEquatable<RgMapLegendItem>
  {
    public RgMapLegendItemType Type;
    public string MapItemKey;
    public string Text;
    public SymeLorSha.LegendTextStyle HeadingLevel;
    public RgFont Font;
    public StringAlignment FontAlignment;
    public bool Visible;
    #region IEquatable<RgMapLegendItem> Members

    /// <summary>
    /// Compares only the fields that matter for the entry's Type: MapItem entries are equal when
    /// their keys match, whatever their text or font, and FreeText entries when text, heading
    /// level, font and alignment match. Visible is never compared, and entries of any other Type
    /// are unequal even to an identical copy. For example, two MapItem entries with key "A" but
    /// different Text are equal.
    /// </summary>
    public bool Equals(RgMapLegendItem other)
    {
      if (Type != other.Type)
        return false;
      switch (Type)
      {
        case RgMapLegendItemType.MapItem:
          return MapItemKey == other.MapItemKey;
        case RgMapLegendItemType.FreeText:
          // Fonts are compared here with the == operator, unlike MembersEqual, which compares them
          // field by field.
          return string.Equals(Text, other.Text) && HeadingLevel == other.HeadingLevel && Font == other.Font && FontAlignment == other.FontAlignment;
        default:
          return false;
      }
    }

    /// <summary>
    /// Copies every field into a fresh value; Font is duplicated through its own DeepClone so the
    /// copy does not share the font object, and a null Font stays null.
    /// </summary>
    public RgMapLegendItem DeepClone()
    {
      RgMapLegendItem result = new RgMapLegendItem();
      result.Type = Type;
      result.MapItemKey = MapItemKey;
      result.Text = Text;
      result.HeadingLevel = HeadingLevel;
      if (Font != null)
        result.Font = Font.DeepClone();
      result.FontAlignment = FontAlignment;
      result.Visible = Visible;

      return result;
    }

    /// <summary>
    /// Stricter than Equals: compares all seven fields regardless of Type, including Visible and
    /// both MapItemKey and Text. Two null fonts count as equal, one null and one set font as
    /// different, and two set fonts are compared with RgFont.MembersEqual.
    /// </summary>
    public bool MembersEqual(RgMapLegendItem other)
    {
      if (Type != other.Type)
        return false;
      if (MapItemKey != other.MapItemKey)
        return false;
      if (Text != other.Text)
        return false;
      if (HeadingLevel != other.HeadingLevel)
        return false;
      if (Font != null && other.Font == null)
        return false;
      else if (Font == null && other.Font != null)
        return false;
      else if (Font != null && other.Font != null && !Font.MembersEqual(other.Font))
        return false;
      if (FontAlignment != other.FontAlignment)
        return false;
      if (Visible != other.Visible)
        return false;

      return true;
    }

    #endregion

    /// <summary>
    /// Returns whatever Text holds, also for MapItem entries, so the result may be null.
    /// </summary>
    public override string ToString()
    {
      return Text;
    }
  }
  /// <summary>
  /// A scale interval; the constructor stores both bounds as given without checking that FromScale
  /// is at most ToScale.
  /// </summary>
  public struct VisibilityRange
  {
    public float FromScale;
    public float ToScale;
    public VisibilityRange(float from, float to)
    {
      FromScale = from;
      ToScale = to;
    }
  }
  public struct MapBookmark
  {
    public string Name;
    public Point CentralPoint;
    public float Scale;
    public MapBookmark(string bmName, Point bmCentralPoint, float bmScale)
    {
      Name = bmName;
      CentralPoint = bmCentralPoint;
      Scale = bmScale;
    }
    /// <summary>
    /// Returns if the center of the map and the scale are equal to the parameters.
    /// The name doesn't matter
    /// </summary>
    /// <param name="mb">Instance of MapBookmark to be compared.</param>
    /// <returns></returns>
    public bool IsEqual(MapBookmark mb) { return IsEqual(mb.CentralPoint, mb.Scale); }
    /// <summary>
    /// Returns true, if the centerpoint of the map and the scale are equal to the parameters
    /// </summary>
    public bool IsEqual(Point centralPoint, float scale)
    {
      // The point must match exactly, but the scale only within an absolute tolerance below 2: a
      // bookmark at scale 1000 matches 1001.5 (difference 1.5) but not 1002 (difference 2, which
      // is not less than 2). The tolerance does not grow with the scale.
      return this.CentralPoint.Equals(centralPoint) && Math.Abs(Scale - scale) < 2f;
    }
  }

  /// <summary>
  /// North arrow settings; only Type, Color and SecondColor are still used by CreateDefault,
  /// DrawTo, DeepClone and MembersEqual.
  /// </summary>
  public struct NorthArrowDescription
  {
    public NorthArrowType Type;
    [Obsolete("This member is no longer used")]
    public SymeLorSha.RectF Rectangle;
    [Obsolete("This member is no longer used")]
    public bool Visible;
    public Color Color;
    public Color SecondColor;
    [Obsolete("This member is no longer used")]
    public Color BackgroundColor;


    /// <summary>
    /// The obsolete rect and visible values are still stored here, and colors start black and white
    /// with a transparent background.
    /// </summary>
    [Obsolete("The parameters rect and visible are no longer used")]
    public NorthArrowDescription(NorthArrowType type, SymeLorSha.RectF rect, bool visible)
    {
      Type = type;
      Color = Color.Black;
      SecondColor = Color.White;
      Rectangle = rect;
      Visible = visible;
      BackgroundColor = Color.Transparent;
    }
    /// <summary>
    /// Starts from the parameterless struct constructor, so the obsolete fields keep their default
    /// values, then sets the arrow type and the black and white colors.
    /// </summary>
    public static NorthArrowDescription CreateDefault()
    {
      NorthArrowDescription mld = new NorthArrowDescription();
      mld.Type = NorthArrowType.NArrow;
      mld.Color = Color.Black;
      mld.SecondColor = Color.White;

      return mld;
    }

    /// <summary>
    /// Sets the shared static AttributePreview.Background first because the render call takes no
    /// background argument; the setting stays in place for later previews. Type is translated to
    /// the shared enum with ApiTools.ToShared.
    /// </summary>
    public void DrawTo(Graphics g, Shared.BackgroundType bt)
    {
      SymeLorSha.AttributePreview.Background = bt;
      SymeLorSha.AttributePreview.RenderNorthArrow(ApiTools.ToShared(Type), Color, SecondColor, g);

    }
    /// <summary>
    /// Copies only the three fields still in use; the obsolete Rectangle, Visible and
    /// BackgroundColor are left at their defaults in the result.
    /// </summary>
    public NorthArrowDescription DeepClone()
    {
      NorthArrowDescription result = new NorthArrowDescription();
      result.Type = Type;
      result.Color = Color;
      result.SecondColor = SecondColor;
      return result;
    }
    /// <summary>
    /// Compares the same three fields DeepClone copies, so a clone compares equal to its source.
    /// </summary>
    public bool MembersEqual(NorthArrowDescription other)
    {
      if (Type != other.Type)
        return false;
      if (Color != other.Color)
        return false;
      if (SecondColor != other.SecondColor)
        return false;
      return true;
    }
  }

  /// <summary>
  /// Map scale settings: style, map and layout length units, two colors and a font, plus obsolete
  /// layout fields.
  /// </summary>
  public struct MapScaleDescription
  {
    public MapScaleType Type;
    public GeoLengthUnit MapUnit;
    public LayoutLengthUnit LayoutUnit;
    [Obsolete("This member is no longer used")]
    public SymeLorSha.RectF Rectangle;
    [Obsolete("This member is no longer used")]
    public bool Visible;
    public Color Color;
    public Color SecondColor;
    [Obsolete("This member is no longer used")]
    public Color BackgroundColor;
    public RgFont Font;

    /// <summary>
    /// Font starts as a new RgFont, so DrawTo, DeepClone and MembersEqual, which use Font without a
    /// null check, work on values from this constructor.
    /// </summary>
    [Obsolete("The parameters rect and visible are no longer used")]
    public MapScaleDescription(MapScaleType type, GeoLengthUnit mapUnit, LayoutLengthUnit layoutUnit, SymeLorSha.RectF rect, bool visible)
    {
      Type = type;
      MapUnit = mapUnit;
      LayoutUnit = layoutUnit;
      Rectangle = rect;
      Visible = visible;
      Color = Color.Black;
      SecondColor = Color.White;
      BackgroundColor = Color.Transparent;
      Font = new RgFont();
    }
    /// <summary>
    /// These shorter obsolete overloads fill in Centimeter as the layout unit and, where it is
    /// omitted, Kilometer as the map unit.
    /// </summary>
    [Obsolete("The parameters rect and visible are no longer used")]
    public MapScaleDescription(MapScaleType type, GeoLengthUnit mapUnit, SymeLorSha.RectF rect, bool visible)
      : this(type, mapUnit, LayoutLengthUnit.Centimeter, rect, visible) { }
    [Obsolete("The parameters rect and visible are no longer used")]
    public MapScaleDescription(MapScaleType type, SymeLorSha.RectF rect, bool visible)
      : this(type, GeoLengthUnit.Kilometer, LayoutLengthUnit.Centimeter, rect, visible) { }
    /// <summary>
    /// Every field, including the obsolete ones, is assigned as a struct constructor requires;
    /// unlike CreateDefault, this sets Visible to true and Rectangle to an empty rectangle.
    /// </summary>
    public MapScaleDescription(MapScaleType type, GeoLengthUnit mapUnits, LayoutLengthUnit layoutUnits)
    {
      Type = type;
      MapUnit = mapUnits;
      LayoutUnit = layoutUnits;
      Color = Color.Black;
      SecondColor = Color.White;
      Font = new RgFont();
      Rectangle = new SymeLorSha.RectF();
      Visible = true;
      BackgroundColor = Color.Transparent;
    }

    /// <summary>
    /// Gives the same settings as the three-argument constructor with DistanceBlackWhite, Kilometer
    /// and Centimeter, except that Visible stays false because the parameterless constructor is
    /// used.
    /// </summary>
    public static MapScaleDescription CreateDefault()
    {
      MapScaleDescription mld = new MapScaleDescription();
      mld.Type = MapScaleType.DistanceBlackWhite;
      mld.MapUnit = GeoLengthUnit.Kilometer;
      mld.LayoutUnit = LayoutLengthUnit.Centimeter;
      mld.Color = Color.Black;
      mld.SecondColor = Color.White;
      mld.Font = new RgFont();
      return mld;
    }
    /// <summary>
    /// Font must be set, since its InternalFont is read without a check;
    /// default(MapScaleDescription) has a null Font. Like the north arrow, it first sets the shared
    /// static preview background, then passes every unit and style through ApiTools.ToShared.
    /// </summary>
    public void DrawTo(Graphics g, SymeLorSha.BackgroundType bt)
    {
      SymeLorSha.AttributePreview.Background = bt;
      SymeLorSha.AttributePreview.RenderMapScale(ApiTools.ToShared(Type), Color, SecondColor, Font.InternalFont, ApiTools.ToShared(LayoutUnit), ApiTools.ToShared(MapUnit), g);
    }
    /// <summary>
    /// The font is deep-cloned, not shared, so Font must not be null here; obsolete fields are not
    /// copied.
    /// </summary>
    public MapScaleDescription DeepClone()
    {
      MapScaleDescription result = new MapScaleDescription();
      result.Type = Type;
      result.MapUnit = MapUnit;
      result.LayoutUnit = LayoutUnit;
      result.Color = Color;
      result.SecondColor = SecondColor;
      result.Font = Font.DeepClone();
      return result;
    }

    /// <summary>
    /// Compares the six fields in use, fonts through RgFont.MembersEqual called on this value's
    /// font, so this value needs a non-null Font as well.
    /// </summary>
    public bool MembersEqual(MapScaleDescription other)
    {
      if (Type != other.Type)
        return false;
      if (MapUnit != other.MapUnit)
        return false;
      if (LayoutUnit != other.LayoutUnit)
        return false;
      if (Color != other.Color)
        return false;
      if (SecondColor != other.SecondColor)
        return false;
      if (!Font.MembersEqual(other.Font))
        return false;
      return true;
    }
  }

  /// <summary>
  /// A named, ordered list of layout keys.
  /// </summary>
  public struct SlideshowDescription
  {
    public string Name;
    public string[] LayoutKeys;
    public SlideshowDescription(string name, string[] layoutKeys)
    {
      Name = name;
      // Copies the keys into a new array so later changes to the caller's array do not reach this
      // value; an empty input yields an empty array, and a null input throws when Length is read.
      LayoutKeys = new string[layoutKeys.Length];
      if (layoutKeys.Length > 0)
        layoutKeys.CopyTo(LayoutKeys, 0);
    }
  }

  /// <summary>
  /// Marked serializable, so its three strings can be written by the .NET serializers that honour
  /// this attribute.
  /// </summary>
  [Serializable]
  public struct QuickInfoDescription
  {
    public string ColumnKey;
    public string Prefix;
    public string Suffix;
    public QuickInfoDescription(string columnKey, string prefix, string suffix)
    {
      ColumnKey = columnKey;
      Prefix = prefix;
      Suffix = suffix;
    }
  }

  /// <summary>
  /// Column mappings and options for an isochrone calculation on one layer; all column references
  /// are held as string IDs.
  /// </summary>
  public struct IsochronesLayerData
  {
    public string LayerKey;
    public string SpeedColumnID;
    public string DataSourceColumnID;
    public string ZoneTargetColumnID;
    public string DistanceTargetColumnID;
    public string LocationTargetColumnID;
    public string DataTargetColumnID;
    public bool SnapLocations;
    public double DefaultSpeed;

    public string EndLevelColumnID;
    public string StartLevelColumnID;
    public string OneWayColumnID;
    public bool CumulateData;
    public bool MatchLocation;
    public bool InsertTimeOrDistance;
    public bool InsertZones;
    public string NewCumulateColumnName;
    public string NewMatchLocationColumnName;
    public string NewInsertTimeOrDistanceColumnName;
    public string NewInsertZoneColumnName;

    /// <summary>
    /// Each of the nine column IDs starts as the same fixed string "-2147483648", DefaultSpeed is
    /// 50 and SnapLocations is true. All four output options are off and each of the four new
    /// column names is "NewColumn"; the parameter only sets LayerKey.
    /// </summary>
    public static IsochronesLayerData CreateDefault(string LayerKey)
    {
      IsochronesLayerData item = new IsochronesLayerData();

      item.DataSourceColumnID = "-2147483648";
      item.DataTargetColumnID = "-2147483648";
      item.DefaultSpeed = 50;
      item.DistanceTargetColumnID = "-2147483648";
      item.LayerKey = LayerKey;
      item.LocationTargetColumnID = "-2147483648";
      item.SnapLocations = true;
      item.SpeedColumnID = "-2147483648";
      item.ZoneTargetColumnID = "-2147483648";
      item.StartLevelColumnID = "-2147483648";
      item.EndLevelColumnID = "-2147483648";
      item.OneWayColumnID = "-2147483648";
      item.CumulateData = false;
      item.MatchLocation = false;
      item.InsertTimeOrDistance = false;
      item.InsertZones = false;
      item.NewCumulateColumnName = "NewColumn";
      item.NewMatchLocationColumnName = "NewColumn";
      item.NewInsertTimeOrDistanceColumnName = "NewColumn";
      item.NewInsertZoneColumnName = "NewColumn";

      return item;
    }
  }

  /// <summary>
  /// Maps one source column, by name and index, to a target layer column, together with the import
  /// action, a format provider and an initialize flag.
  /// </summary>
  public struct ImportColumnMatching
  {
    public string TargetColumnName;
    public LayerColumnType TargetColumnType;
    public IFormatProvider Format;
    public string TargetColumnKey;
    public string SourceColumnName;
    public int SourceColumnIndex;
    public ColumnImportAction Action;
    public bool Initialize;
    /// <summary>The source column's name as shown to the user.</summary>
    public string SourceColumnDisplayName;
    /// <summary>
    /// The chained eight-argument constructor runs first and sets the display name to the source
    /// name; this body then overwrites it with the given display name.
    /// </summary>
    public ImportColumnMatching(string targetColName, string targetColKey, string sourceColName, string sourceColDisplayName, LayerColumnType targetColType, ColumnImportAction action, int sourceColIndex, bool initialize, IFormatProvider format)
      : this(targetColName, targetColKey, sourceColName, targetColType, action, sourceColIndex, initialize, format)
    {
      SourceColumnDisplayName = sourceColDisplayName;
    }
    public ImportColumnMatching(string targetColName, string targetColKey, string sourceColName, LayerColumnType targetColType, ColumnImportAction action, int sourceColIndex, bool initialize, IFormatProvider format)
    {
      // Without a separate display name, the source column name doubles as the display name.
      SourceColumnDisplayName = sourceColName;
      TargetColumnName = targetColName;
      TargetColumnKey = targetColKey;
      SourceColumnName = sourceColName;
      TargetColumnType = targetColType;
      Action = action;
      Initialize = initialize;
      Format = format;
      SourceColumnIndex = sourceColIndex;
    }
    /// <summary>
    /// The text form is the source column name, not SourceColumnDisplayName.
    /// </summary>
    public override string ToString()
    {
      return SourceColumnName;
    }
  }

  public struct LayerImportResult
  {
    public LayerImportResultType ResultType;
    public int ColumnIndex;
    public int RowIndex;

    public LayerImportResult(LayerImportResultType resultType, int columnIndex, int rowIndex)
    {
      ResultType = resultType;
      ColumnIndex = columnIndex;
      RowIndex = rowIndex;
    }
  }


  /// <summary>
  /// Geocoded address parts with per-part quality values; GeoPosition is internal, so only code in
  /// this assembly can read the coordinate.
  /// </summary>
  public struct AddressGeocodeResult
  {
    /// <summary>
    /// This constructor is for geocoding methods on layer level only
    /// Use the other constructor
    /// </summary>
    public AddressGeocodeResult(
      string city,
      int cityQuality,
      Point geoPosition,
      string houseNumber,
      string postCode,
      string street,
      int streetQuality
      )
    {
      // AddressQuality is the integer mean of city and street quality, truncated: cityQuality 90
      // and streetQuality 75 give 165 / 2 = 82. District and Country start empty.
      City = city;
      CityQuality = cityQuality;
      GeoPosition = geoPosition;
      HouseNumber = houseNumber;
      PostCode = postCode;
      Street = street;
      District = "";
      StreetQuality = streetQuality;
      this.AddressQuality = (cityQuality + streetQuality) / 2;
      Country = "";
    }

    public AddressGeocodeResult(
      string city,
      int cityQuality,
      Point geoPosition,
      string houseNumber,
      string postCode,
      string street,
      int streetQuality,
      int addressQuality,
      string country
      )
    {
      // Takes AddressQuality and Country from the caller instead of averaging; District is still
      // empty.
      City = city;
      CityQuality = cityQuality;
      GeoPosition = geoPosition;
      HouseNumber = houseNumber;
      PostCode = postCode;
      Street = street;
      District = "";
      StreetQuality = streetQuality;
      this.AddressQuality = addressQuality;
      Country = country;
    }

    public AddressGeocodeResult(
      string city,
      int cityQuality,
      Point geoPosition,
      string houseNumber,
      string postCode,
      string street,
      string district,
      int streetQuality
      )
    {
      // Averages the two qualities as the first overload does, but keeps a district; Country stays
      // empty.
      City = city;
      CityQuality = cityQuality;
      GeoPosition = geoPosition;
      HouseNumber = houseNumber;
      PostCode = postCode;
      Street = street;
      District = district;
      StreetQuality = streetQuality;
      this.AddressQuality = (cityQuality + streetQuality) / 2;
      Country = "";
    }

    internal AddressGeocodeResult(InterBack.GeocodeResult backendResult)
    {
      // Copies every field from the backend result one to one, taking its AddressQuality as is
      // rather than recomputing it.
      AddressQuality = backendResult.AddressQuality;
      City = backendResult.City;
      CityQuality = backendResult.CityQuality;
      Country = backendResult.Country;
      District = backendResult.District;
      GeoPosition = backendResult.GeoPosition;
      HouseNumber = backendResult.HouseNumber;
      PostCode = backendResult.Postcode;
      Street = backendResult.Street;
      StreetQuality = backendResult.StreetQuality;
    }
    public string City;
    public int CityQuality;
    internal Point GeoPosition;
    public string HouseNumber;
    public string PostCode;
    public string Street;
    public string District;
    public int StreetQuality;
    public int AddressQuality;
    public string Country;
  }

  /// <summary>
  /// Wraps a backend bounding box; each side property reads or writes the wrapped box directly, and
  /// Merge and Intersect change this value in place through it.
  /// </summary>
  public struct GeoBox
  {
    internal InterBack.BoundingBox _BoundingBox;
    internal GeoBox(InterBack.BoundingBox bb)
    {
      _BoundingBox = bb;
    }
    public int East
    {
      get
      {
        return _BoundingBox.East;
      }
      set
      {
        _BoundingBox.East = value;
      }
    }
    public int West
    {
      get
      {
        return _BoundingBox.West;
      }
      set
      {
        _BoundingBox.West = value;
      }
    }
    public int North
    {
      get
      {
        return _BoundingBox.North;
      }
      set
      {
        _BoundingBox.North = value;
      }
    }
    public int South
    {
      get
      {
        return _BoundingBox.South;
      }
      set
      {
        _BoundingBox.South = value;
      }
    }
    /// <summary>
    /// BackEast and BackWest pass through to the backend box like the four main sides.
    /// </summary>
    public int BackEast
    {
      get
      {
        return _BoundingBox.BackEast;
      }
      set
      {
        _BoundingBox.BackEast = value;
      }
    }
    public int BackWest
    {
      get
      {
        return _BoundingBox.BackWest;
      }
      set
      {
        _BoundingBox.BackWest = value;
      }
    }
    /// <summary>
    /// Read-only: reports the backend box's SmallerFromBack flag, which this wrapper cannot set.
    /// </summary>
    public bool UseBackBox
    {
      get { return _BoundingBox.SmallerFromBack; }
    }
    /// <summary>
    /// Because GeoBox is a struct, calling Merge or Intersect on a copy, such as a value returned
    /// by a property, changes only that copy.
    /// </summary>
    public void Merge(GeoBox box)
    {
      _BoundingBox.Merge(box._BoundingBox);
    }
    public void Intersect(GeoBox box)
    {
      _BoundingBox.Intersect(box._BoundingBox);
    }
    public bool Overlaps(GeoBox box)
    {
      return _BoundingBox.Overlaps(box._BoundingBox);
    }
    public bool Contains(GeoBox box)
    {
      return _BoundingBox.Contains(box._BoundingBox);
    }
    public bool Contains(Point geoPoint)
    {
      return _BoundingBox.Contains(geoPoint);
    }
    public InterBack.BoundingBox InternalBox
    {
      get { return _BoundingBox; }
    }

  }

  /// <summary>
  /// Label placement settings: position type, connection line pen, outer and inner alignment and an
  /// angle, all stored by the constructor as given.
  /// </summary>
  public struct LabelDescription11
  {
    public ApiLabelPositionType LabelPositionType;
    public RgPen ConnectionLinePen;
    public ContentAlignment OuterAlignment;
    public HorizontalAlignment InnerAlignment;
    public float Angle;
    public LabelDescription11(ApiLabelPositionType type, RgPen pen, ContentAlignment outerAlignment, HorizontalAlignment innerAlignment, float angle)
    {
      LabelPositionType = type;
      ConnectionLinePen = pen;
      OuterAlignment = outerAlignment;
      InnerAlignment = innerAlignment;
      Angle = angle;
    }
  }
  
  /// <summary>
  /// Links a geographic point to a position on an image and converts to and from the backend
  /// rubbersheeting anchor.
  /// </summary>
  public struct ImageGeoReferencePoint
  {
    public Point GeoPoint;
    public PointF ImagePosition;
    public ImageGeoReferencePoint(Point geoPoint, PointF imagePosition)
    {
      GeoPoint = geoPoint;
      ImagePosition = imagePosition;
    }

    internal ImageGeoReferencePoint(InterBack.RubbersheetingAnchor ra)
    {
      GeoPoint = ra.GeoAnchor;
      ImagePosition = ra.ImageAnchor;
    }
    /// <summary>
    /// Builds a new backend anchor from the current fields on every read, so changing the returned
    /// anchor does not change this value.
    /// </summary>
    internal InterBack.RubbersheetingAnchor RubbersheetingAnchor
    {
      get { return new InterBack.RubbersheetingAnchor(GeoPoint, ImagePosition); }
    }
  }
}
