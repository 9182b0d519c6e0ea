/*
 * Translates values between the public API's types and the backend's Shared and Interfaces types,
 * and adds helpers for file names, unit conversion, outline polygons, font styles and default
 * folders. Many translations are plain numeric enum casts that rely on both enums numbering their
 * members alike. Others go member by member through a switch, through a rebuilt object, or by enum
 * member name for the chart enums. Most come in pairs so that a value can travel to the backend
 * and back. Text keys in the API become integer keys in the backend, and keys that cannot be
 * parsed become int.MinValue. Font and pen sizes are rescaled along the way, either between points
 * and layout units, by a fixed factor, or through a map layer's own size conversion.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Api.Geocoding;
using SymeLor.GeoMarketing.Api.Routing;

namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// Provides several helper classes and also helper methods for API functionality, e.g. to find out
    /// user directories where data are stored or geocoding services are configured to operator on.
    /// </summary>
	public class ApiTools
	{

        /// <summary>
        /// Converts a string to be used as a file name.
        /// </summary>
        /// <param name="s">File name to be converted.</param>
        /// <returns>Converted file name.</returns>
        public static string GetSafeFilename(string s)
        {
            // Each character of s that belongs to the set in SPECIALCHARS is replaced by a single
            // underscore, so the length never changes: "a/b:c?.txt" becomes "a_b_c_.txt".
            // Characters outside the set pass through as they are. A null s makes Regex.Replace
            // throw ArgumentNullException.
            return SPECIALCHARS.Replace(s, "_");
        }

        /// <summary>
        /// Converts an area unit.
        /// </summary>
        /// <param name="area">Value to be converted.</param>
        /// <param name="fromUnits">Source unit.</param>
        /// <param name="toUnits">Target unit.</param>
        /// <returns>Converted value in target units.</returns>
        public static double ConvertAreaUnits(double area, GeoLengthUnit fromUnits, GeoLengthUnit toUnits) 
		{
			// Both units are cast into the shared enum by ToShared, which relies on the API and
			// shared GeoLengthUnit members having the same numbers. The shared converter takes the
			// two units first and the value last, which is the reverse of this method's parameter
			// order.
			return UnitConverter.ConvertArea(ToShared(fromUnits),ToShared(toUnits),area);
		}

        /// <summary>
        /// Converts a distance unit.
        /// </summary>
        /// <param name="distance">Value to be converted.</param>
        /// <param name="fromUnits">Source unit.</param>
        /// <param name="toUnits">Target unit.</param>
        /// <returns>Converted value in target units.</returns>
        public static double ConvertDistanceUnits(double distance, GeoLengthUnit fromUnits, GeoLengthUnit toUnits) 
		{
			// Uses the same unit casting as ConvertAreaUnits, but calls UnitConverter.Convert, the
			// distance conversion, instead of the area one. The value is again passed last.
			return UnitConverter.Convert(ToShared(fromUnits),ToShared(toUnits),distance);
		}

        /// <summary>
        /// Converts distance unit of ranges.
        /// </summary>
        /// <param name="ranges">Value to be converted.</param>
        /// <param name="oldUnit">Source unit.</param>
        /// <param name="newUnit">Target unit.</param>
        /// <returns>Converted ranges in target units.</returns>
        public static Range[] ConvertDistanceUnits(Range[] ranges, GeoLengthUnit oldUnit, GeoLengthUnit newUnit)
        {
            // The result is a new array filled with clones, so the caller's ranges keep their
            // bounds. An empty array gives an empty array, and a null array throws when
            // ranges.Length is read.
            Range[] tmp = new Range[ranges.Length];
            for (int i = 0; i < ranges.Length; i++)
            {
                // The clone is made before the bounds are overwritten, so the converted values are
                // written only to the copy. A null element throws NullReferenceException at this
                // call.
                tmp[i] = (Range)ranges[i].Clone();
                // Each bound goes from decimal to double, through the distance converter, and back
                // to decimal. Digits beyond double precision can therefore change. A converted
                // value that is NaN, infinite or outside the decimal range makes the cast throw
                // OverflowException.
                tmp[i].LowValue  = (decimal)ApiTools.ConvertDistanceUnits((double)tmp[i].LowValue, oldUnit, newUnit);
                tmp[i].HighValue = (decimal)ApiTools.ConvertDistanceUnits((double)tmp[i].HighValue, oldUnit, newUnit);
            }
            return tmp;
        }

        /// <summary>
        /// Extracts the resource type from the resource key.
        /// </summary>
        /// <param name="key">Key to extract the resource type from.</param>
        /// <returns>Resource type of the resource that has the given key.</returns>
        public static ProjectResourceType GetResourceTypeOfKey(string Key)
        {
            // The shared helper reads the type from the key text, and ToApi then narrows the
            // result, so anything other than Layout or Layer comes back as
            // ProjectResourceType.Unknown.
            return ToApi(SymeLor.GeoMarketing.Shared.Tools.GetResourceTypeOfKey(Key));
        }

        /// <summary>
        /// Returns polygon describing an ellipse that fits inside the given rectangle.
        /// </summary>
        /// <param name="r">Rectangle to return polygon for the ellipse.</param>
        /// <returns>The polygon representing the ellipse.</returns>
		public static System.Drawing.PointF[] GetEllipsePolygon(RECTANGLE r) 
		{
			// Delegates to the shared flattening routine with a null first argument and a corner
			// value of 0. The four polygon helpers differ only in the rectangle type, the element
			// type and the corner value they pass.
			return Shared.Tools.Flatten(null,LayoutElementType.Ellipse,r,0);
		}

        /// <summary>
        /// Returns a polygon describing a round rectangle that fits to the given rectangle.
        /// </summary>
        /// <param name="r">Rectangle of the round rectangle.</param>
        /// <param name="round">Round device of the corners of the round rectangle.</param>
        /// <returns>Polygon describing a round rectangle that fits to the given rectangle.</returns>
		public static System.Drawing.PointF[] GetRoundRectPolygon(RECTANGLE r, int round) 
		{
			// The integer round is passed straight through as the corner value for the RoundRect
			// element type.
			return Shared.Tools.Flatten(null,LayoutElementType.RoundRect,r,round);
		}

        /// <summary>
        /// Returns polygon describing an ellipse that fits inside the given rectangle.
        /// </summary>
        /// <param name="r">Rectangle to return polygon for the ellipse.</param>
        /// <returns>The polygon representing the ellipse.</returns>
		public static System.Drawing.PointF[] GetEllipsePolygonF(RectF r) 
		{
			// Performs the same ellipse flattening as GetEllipsePolygon, but for a floating point
			// RectF instead of a RECTANGLE.
			return Shared.Tools.Flatten(null,LayoutElementType.Ellipse,r,0);
		}

        /// <summary>
        /// Returns a polygon describing a round rectangle that fits to the given rectangle.
        /// </summary>
        /// <param name="r">Rectangle of the round rectangle.</param>
        /// <param name="round">Round device of the corners of the round rectangle.</param>
        /// <returns>Polygon describing a round rectangle that fits to the given rectangle.</returns>
		public static System.Drawing.PointF[] GetRoundRectPolygonF(RectF r, float round) 
		{
			// The float corner value can carry fractional roundings, which the int parameter of
			// the RECTANGLE overload cannot express.
			return Shared.Tools.Flatten(null,LayoutElementType.RoundRect,r,round);
		}

		/// <summary>
		/// Returns the root folder key to a given resource type.
		/// </summary>
		/// <param name="rt">Resource type to the folder must be retrieved for</param>
		/// <returns>The root folder key</returns>
		public static string CreateRootFolderKey(ProjectResourceType rt)
		{
			// The API type goes through ToShared first, so any value other than Layout or Layer
			// reaches the shared helper as Unknown.
			return Shared.Tools.CreateRootFolderKey(ToShared(rt));
		}

        /// <summary>
        /// Obtains the default directory for color palette legend.
        /// </summary>
        /// <returns>Default directory for user color palette.</returns>
        public static string GetDefaultPaletteDirectory()
        {
            // The parts are joined by plain string concatenation, so
            // RegioApplication.UserDirectory must already end with a separator. The result always
            // ends with a backslash, which GetDefaultPluginDirectory's result does not.
            return RegioApplication.UserDirectory + RegioApplication.StringTable.Get("DefaultPaletteFolderName") + @"\";
        }

        /// <summary>
        /// Obtains the default directory for GeoMarketing.Api plug-ins.
        /// </summary>
        /// <returns></returns>
        public static string GetDefaultPluginDirectory()
        {
            // A separator is inserted after Application.StartupPath, but none is appended after
            // the folder name. Callers must add one before appending a file name.
            return Application.StartupPath + "\\" + RegioApplication.StringTable.Get("DefaultPluginFolderName");
        }

        /// <summary>
        /// Path to the normal user directory of GeoMarketing.Api.
        /// </summary>
        /// <returns></returns>
        public static string GetMyDocumentsDirectory()
        {
            try
            {
                // Environment.GetFolderPath is asked for the Personal special folder. Any
                // exception it throws is swallowed and turned into an empty string.
                return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            catch
            {
                return "";
            }
        }

		/// <summary>
		/// This function tries to modify the Family- and the Style- properties of the input Regio-Font object in that way, that the new settings are
		/// referring to a system font and valid.
		/// </summary>
		/// <param name="font">The font object which got to be modified</param>
		/// <param name="fontFamilyName">The new font family which will be applied to the font if valid</param>
		public static void SetFamilyAndCheckStyle(RgFont font, string fontFamilyName)
		{
			// Apply new font family name
			font.FontFamily = fontFamilyName;
			// The new family name is stored before this check. If the FontFamily constructor
			// throws ArgumentException because no such family is installed, the font keeps the new
			// name with its old style. Otherwise the current style is kept if the family offers
			// it. If not, the first available style from Regular, Italic, Bold, Bold plus Italic,
			// Strikeout and Underline is used. For example, a family that offers only Bold turns a
			// requested Italic into Bold.
			System.Drawing.FontFamily fontFamily = new FontFamily(font.FontFamily);

			// Check if style is available
			if (fontFamily.IsStyleAvailable(font.Style))
				return;
			// otherwise try to find a valid font style
			if (fontFamily.IsStyleAvailable(FontStyle.Regular))
				font.Style = FontStyle.Regular;
			else if (fontFamily.IsStyleAvailable(FontStyle.Italic))
				font.Style = FontStyle.Italic;
			else if (fontFamily.IsStyleAvailable(FontStyle.Bold))
				font.Style = FontStyle.Bold;
			else if(fontFamily.IsStyleAvailable(FontStyle.Bold | FontStyle.Italic))
				font.Style = FontStyle.Bold | FontStyle.Italic;
			else if(fontFamily.IsStyleAvailable(FontStyle.Strikeout))
				font.Style = FontStyle.Strikeout;
			else if(fontFamily.IsStyleAvailable(FontStyle.Underline))
				font.Style = FontStyle.Underline;
			else
				throw new ArgumentException("Invalid combination of font family and font style");

			// Releases the GDI+ family object that was created for the style checks, once a
			// fallback style has been assigned.
			fontFamily.Dispose();
		}

		/// <summary>
		/// The constructor is internal, so code outside this assembly cannot create instances.
		/// Every member shown is static and needs no instance.
		/// </summary>
		internal ApiTools()
		{
		}

		/// <summary>
		/// Joins the Personal folder, the application name and the string table's project folder
		/// name, then appends a separator. With the parts Docs, App and Projects, the result is
		/// Docs\App\Projects\.
		/// </summary>
		internal static string GetDefaultDocumentDirectory()
		{
			try
			{
				// The path ends with a separator. On any failure, including a failed string table
				// lookup, it is empty.
				return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), AppConfig.ApplicationName, RegioApplication.StringTable.Get("strProjectPath")) + Path.DirectorySeparatorChar;			
			}
			catch
			{
				return "";
			}
		}

		/// <summary>
		/// Builds the path the same way as GetDefaultDocumentDirectory, using the strExportPath
		/// string table entry. It returns the same empty result when anything inside the try
		/// throws.
		/// </summary>
		internal static string GetDefaultExportDirectory()
		{
			try
			{
				return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), AppConfig.ApplicationName, RegioApplication.StringTable.Get("strExportPath")) + Path.DirectorySeparatorChar;
			}
			catch
			{
				return "";
			}
		}

		/// <summary>
		/// Builds the path the same way, using the strImportPath entry. The project, export and
		/// import folders are therefore siblings inside the application folder under Personal.
		/// </summary>
		internal static string GetDefaultImportDirectory()
		{
			try
			{
				return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), AppConfig.ApplicationName, RegioApplication.StringTable.Get("strImportPath")) + Path.DirectorySeparatorChar;			
			}
			catch
			{
				return "";
			}
		}

		/// <summary>
		/// This getter has no try block, so a failing string table lookup for ImportMacrosFolder
		/// propagates to the caller instead of producing an empty path.
		/// </summary>
		internal static string GetImportMacrosDirectory()
		{
			// GetDefaultDocumentDirectory already ends with a separator, so the result contains a
			// double separator. If the document folder is empty, the result starts at the root.
			return GetDefaultDocumentDirectory() + "\\" + RegioApplication.StringTable.Get("ImportMacrosFolder") + "\\";
		}

		internal static string GetDefaultTemplateDirectory()
		{
			// Starts from RegioApplication.CommonDirectory rather than the user directory and uses
			// the same plain concatenation, so CommonDirectory must end with a separator. The
			// result ends with a backslash.
			return RegioApplication.CommonDirectory + RegioApplication.StringTable.Get("DefaultTemplateFolderName") + @"\";
		}

		/// <summary>
		/// Returns the directory, in which the background maps could be found.
		/// </summary>
		/// <returns>The directory, in which the background maps could be found.</returns>
		internal static string GetDefaultBackgroundMapsDirectory()
		{
			// Follows the same pattern as GetDefaultTemplateDirectory, using the
			// DefaultBackgroundMapsFolderName entry.
			return RegioApplication.CommonDirectory + RegioApplication.StringTable.Get("DefaultBackgroundMapsFolderName") + @"\";
		}

		internal static LayerColumnType ToApiColumnType(ColumnType type) 
		{
            // A plain enum cast that relies on LayerColumnType and ColumnType giving the same
            // meaning to the same numbers. A number with no member on the target side passes
            // through unnamed instead of failing.
            return (LayerColumnType)type;
        }

        internal static ColumnType ToSharedColumnType(LayerColumnType type)
        {
            // The reverse cast of ToApiColumnType. The two stay inverses only while both enums
            // keep identical numbering.
            return (ColumnType)type;
        }

        internal static PartitionType ToPartitionType(RangeCalcMode cm) 
		{
            // A numeric cast from the range calculation mode to the partition type. Adding or
            // reordering members in either enum changes the result without any error.
            return (PartitionType)cm;
        }

        internal static BoundInclusionMode ToBoundsInclusionMode(RangeBoundsMode rbm) 
		{
            // A numeric cast from RangeBoundsMode. ToInterfaces(RangeBoundsMode) further down
            // makes a similar cast into the Interfaces namespace's BoundInclusionMode.
            return (BoundInclusionMode)rbm;
        }


        /// <summary>
        /// The linked flag chooses between two families of API modes. Sum becomes LinkSum when
        /// linked is true and AggregationSum when it is false, while Formula maps to Formula either
        /// way.
        /// </summary>
        internal static ColumnCalculationMode ToApiColumnCalculationMode(ColumnAggregationMode am, bool linked)
        {
            // For linked columns the Link variants are used, and Count and FirstValue are
            // valid.
            if (linked)
            {
                switch (am)
                {
                    case ColumnAggregationMode.Average:
                        return ColumnCalculationMode.LinkAverage;
                    case ColumnAggregationMode.Maximum:
                        return ColumnCalculationMode.LinkMaximum;
                    case ColumnAggregationMode.Minimum:
                        return ColumnCalculationMode.LinkMinimum;
                    case ColumnAggregationMode.Sum:
                        return ColumnCalculationMode.LinkSum;
                    case ColumnAggregationMode.LinkCount:
                        return ColumnCalculationMode.LinkCount;
                    case ColumnAggregationMode.LinkFirstValue:
                        return ColumnCalculationMode.LinkFirstValue;
                    case ColumnAggregationMode.Formula:
                        return ColumnCalculationMode.Formula;
                    // NoAggregation and the other modes have no API counterpart, so they
                    // collapse to None.
                    case ColumnAggregationMode.NoAggregation:
                    default:
                        return ColumnCalculationMode.None;
                }
            }
            else
            {
                // In the unlinked branch the four statistics map to the Aggregation variants.
                // Neither branch ever returns the plain Average, Sum, Minimum or Maximum members.
                switch (am)
                {
                    case ColumnAggregationMode.Average:
                        return ColumnCalculationMode.AggregationAverage;
                    case ColumnAggregationMode.Maximum:
                        return ColumnCalculationMode.AggregationMaximum;
                    case ColumnAggregationMode.Minimum:
                        return ColumnCalculationMode.AggregationMinimum;
                    case ColumnAggregationMode.Sum:
                        return ColumnCalculationMode.AggregationSum;
                    case ColumnAggregationMode.LinkCount:
                    case ColumnAggregationMode.LinkFirstValue:
                        // Count and FirstValue only exist for linked columns. An unlinked
                        // column with one of these modes is rejected.
                        throw new ArgumentException("Value not legal for unlinked columns");
                    case ColumnAggregationMode.Formula:
                        return ColumnCalculationMode.Formula;
                    case ColumnAggregationMode.NoAggregation:
                    default:
                        return ColumnCalculationMode.None;
                }
            }
        }

        /// <summary>
        /// Each statistic has three API spellings (plain, Aggregation and Link), and all three
        /// collapse onto one shared mode, so whether a column was linked is lost. Both
        /// AggregationAverage and LinkAverage become Average. Converting back then depends on the
        /// linked argument passed to ToApiColumnCalculationMode.
        /// </summary>
        internal static ColumnAggregationMode ToSharedColumnCalculationMode(ColumnCalculationMode cm)
        {
            switch (cm)
            {
                case ColumnCalculationMode.Average:
                case ColumnCalculationMode.AggregationAverage:
                case ColumnCalculationMode.LinkAverage:
                    return ColumnAggregationMode.Average;
                case ColumnCalculationMode.Sum:
                case ColumnCalculationMode.AggregationSum:
                case ColumnCalculationMode.LinkSum:
                    return ColumnAggregationMode.Sum;
                case ColumnCalculationMode.Minimum:
                case ColumnCalculationMode.AggregationMinimum:
                case ColumnCalculationMode.LinkMinimum:
                    return ColumnAggregationMode.Minimum;
                case ColumnCalculationMode.Maximum:
                case ColumnCalculationMode.AggregationMaximum:
                case ColumnCalculationMode.LinkMaximum:
                    return ColumnAggregationMode.Maximum;
                case ColumnCalculationMode.Formula:
                    return ColumnAggregationMode.Formula;
                case ColumnCalculationMode.LinkCount:
                    return ColumnAggregationMode.LinkCount;
                case ColumnCalculationMode.LinkFirstValue:
                    return ColumnAggregationMode.LinkFirstValue;
                // None, and any API value not listed above, becomes NoAggregation instead of
                // throwing.
                case ColumnCalculationMode.None:
                default:
                    return ColumnAggregationMode.NoAggregation;
            }
        }

		/// <summary>
		/// All and OnlySize map to named pen flags, while OnlyType and OnlyColor map to fixed flag
		/// combinations written as numeric literals. Any other update type falls back to the All
		/// flags.
		/// </summary>
		internal static PenDescription.UpdateFlags ToPenDescriptionUpdateFlags(AttributeUpdateType updType)
		{
			switch (updType)
			{
				case AttributeUpdateType.All:
					return PenDescription.UpdateFlags.All;
				case AttributeUpdateType.OnlySize:
					return PenDescription.UpdateFlags.TotalSize;
				case AttributeUpdateType.OnlyType:
					// The cast reinterprets the literal as a flag combination. Changing the bit
					// layout of the pen flag enum changes what this selects.
					return (PenDescription.UpdateFlags)(125);
				case AttributeUpdateType.OnlyColor:
					return (PenDescription.UpdateFlags)(96);
				default:
					return PenDescription.UpdateFlags.All;
			}
		}

		/// <summary>
		/// Follows the same scheme as the pen flags, using the symbol description's flags. Size
		/// maps to the named Size member, while type and colour map to numeric combinations.
		/// </summary>
		internal static SymbolDescription.UpdateFlags ToSymbolDescriptionUpdateFlags(AttributeUpdateType updType)
		{
			switch (updType)
			{
				case AttributeUpdateType.All:
					return SymbolDescription.UpdateFlags.All;
				case AttributeUpdateType.OnlySize:
					return SymbolDescription.UpdateFlags.Size;
				case AttributeUpdateType.OnlyType:
					return (SymbolDescription.UpdateFlags)(101);
				case AttributeUpdateType.OnlyColor:
					return (SymbolDescription.UpdateFlags)(2);
				default:
					return SymbolDescription.UpdateFlags.All;
			}
		}

        /// <summary>
        /// Follows the same scheme for fonts. The literals for OnlyType and OnlyColor are font flag
        /// combinations, separate from the pen and symbol literals.
        /// </summary>
        internal static FontDescription.UpdateFlags ToFontDescriptionUpdateFlags(AttributeUpdateType updType)
        {
            switch (updType)
            {
                case AttributeUpdateType.All:
                    return FontDescription.UpdateFlags.All;
                case AttributeUpdateType.OnlySize:
                    return FontDescription.UpdateFlags.Size;
                case AttributeUpdateType.OnlyType:
                    return (FontDescription.UpdateFlags)(31);
                case AttributeUpdateType.OnlyColor:
                    return (FontDescription.UpdateFlags)(64);
                default:
                    return FontDescription.UpdateFlags.All;
            }
        }

		/// <summary>
		/// A direct numeric cast, so FontUpdateType12 values must share their bit layout with the
		/// font description flags.
		/// </summary>
		internal static FontDescription.UpdateFlags ToFontDescriptionUpdateFlags(FontUpdateType12 updType)
		{
			return (FontDescription.UpdateFlags)updType;
		}

		/// <summary>
		/// Translates member by member where the names mostly agree. PercentOfMaximum becomes
		/// PercentOfMax, and any unlisted style falls back to Absolute.
		/// </summary>
		internal static ColumnDisplayMode ToShared(ColumnDisplayStyle style)
        {
            switch (style)
            {
                case ColumnDisplayStyle.Absolute:
                    return ColumnDisplayMode.Absolute;
                case ColumnDisplayStyle.DistanceFromAverageAbsolute:
                    return ColumnDisplayMode.DistanceFromAverageAbsolute;
                case ColumnDisplayStyle.DistanceFromAveragePercent:
                    return ColumnDisplayMode.DistanceFromAveragePercent;
                case ColumnDisplayStyle.PercentOfMaximum:
                    return ColumnDisplayMode.PercentOfMax;
                case ColumnDisplayStyle.PercentOfSum:
                    return ColumnDisplayMode.PercentOfSum;
                case ColumnDisplayStyle.BarAbsolute:
                    return ColumnDisplayMode.BarAbsolute;
                case ColumnDisplayStyle.BarDistanceFromAverage:
                    return ColumnDisplayMode.BarDistanceFromAverage;
                case ColumnDisplayStyle.BarLogarithmic:
                    return ColumnDisplayMode.BarLogarithmic;
                default:
                    return ColumnDisplayMode.Absolute;
            }
        }

		/// <summary>
		/// The inverse of ToShared(ColumnDisplayStyle). For the eight listed members the two
		/// methods undo each other, and unlisted modes also fall back to Absolute.
		/// </summary>
		internal static ColumnDisplayStyle ToApi(ColumnDisplayMode mode)
		{
			switch (mode)
			{
				case ColumnDisplayMode.Absolute:
					return ColumnDisplayStyle.Absolute;
				case ColumnDisplayMode.DistanceFromAverageAbsolute:
					return ColumnDisplayStyle.DistanceFromAverageAbsolute;
				case ColumnDisplayMode.DistanceFromAveragePercent:
					return ColumnDisplayStyle.DistanceFromAveragePercent;
				case ColumnDisplayMode.PercentOfMax:
					return ColumnDisplayStyle.PercentOfMaximum;
				case ColumnDisplayMode.PercentOfSum:
					return ColumnDisplayStyle.PercentOfSum;
				case ColumnDisplayMode.BarAbsolute:
					return ColumnDisplayStyle.BarAbsolute;
				case ColumnDisplayMode.BarDistanceFromAverage:
					return ColumnDisplayStyle.BarDistanceFromAverage;
				case ColumnDisplayMode.BarLogarithmic:
					return ColumnDisplayStyle.BarLogarithmic;
				default:
					return ColumnDisplayStyle.Absolute;
			}
		}

		/// <summary>
		/// Keeps only the horizontal part of the alignment, so BottomRight and TopRight both become
		/// Right. A value that is not one of the nine single positions, such as two
		/// ContentAlignment flags combined, falls back to Left.
		/// </summary>
		internal static HorizontalAlignment ToHorizontalAlignment(ContentAlignment ca)
		{
			switch(ca)
			{
				case ContentAlignment.TopLeft:		
				case ContentAlignment.MiddleLeft:	
				case ContentAlignment.BottomLeft:	
					return HorizontalAlignment.Left;
				case ContentAlignment.TopCenter:		
				case ContentAlignment.MiddleCenter:	
				case ContentAlignment.BottomCenter:	
					return HorizontalAlignment.Center;
				case ContentAlignment.TopRight:		
				case ContentAlignment.MiddleRight:	
				case ContentAlignment.BottomRight:	
					return HorizontalAlignment.Right;
				default:
					return HorizontalAlignment.Left;
			}
		}

		/// <summary>
		/// The result always lies in the middle row. TopLeft taken through ToHorizontalAlignment
		/// and back therefore returns as MiddleLeft.
		/// </summary>
		internal static ContentAlignment ToContentAlignment(HorizontalAlignment ha)
		{
			switch(ha)
			{
				case HorizontalAlignment.Left:
					return ContentAlignment.MiddleLeft;
				case HorizontalAlignment.Center:
					return ContentAlignment.MiddleCenter;
				case HorizontalAlignment.Right:
					return ContentAlignment.MiddleRight;
				default:
					return ContentAlignment.MiddleLeft;
			}
		}

		/// <summary>
		/// Works like the HorizontalAlignment overload: the column alignment becomes a middle row
		/// position. Undefined has no case of its own and falls through to MiddleLeft.
		/// </summary>
		internal static ContentAlignment ToContentAlignment(LabelColumnAlignment ha)
		{
			switch(ha)
			{
				case LabelColumnAlignment.Left:
					return ContentAlignment.MiddleLeft;
				case LabelColumnAlignment.Center:
					return ContentAlignment.MiddleCenter;
				case LabelColumnAlignment.Right:
					return ContentAlignment.MiddleRight;
				default:
					return ContentAlignment.MiddleLeft;
			}
		}

		/// <summary>
		/// Unlike ToHorizontalAlignment, an unmatched value gives Undefined rather than Left. This
		/// lets a caller tell that no column alignment could be derived.
		/// </summary>
		internal static LabelColumnAlignment ToLabelColumnAlignment(ContentAlignment ca)
		{
			switch(ca)
			{
				case ContentAlignment.TopLeft:		
				case ContentAlignment.MiddleLeft:	
				case ContentAlignment.BottomLeft:	
					return LabelColumnAlignment.Left;
				case ContentAlignment.TopCenter:		
				case ContentAlignment.MiddleCenter:	
				case ContentAlignment.BottomCenter:	
					return LabelColumnAlignment.Center;
				case ContentAlignment.TopRight:		
				case ContentAlignment.MiddleRight:	
				case ContentAlignment.BottomRight:	
					return LabelColumnAlignment.Right;
				default:
					return LabelColumnAlignment.Undefined;
			}
		}

		/// <summary>
		/// Builds a new backend legend item from the API item, field by field. The type is cast,
		/// the key text is parsed to an integer, and the font is carried over only for the
		/// Individual text style.
		/// </summary>
		internal static SymeLor.GeoMarketing.Interfaces.MapLegendItem ToInterfaces(RgMapLegendItem rgMapLegendItem)
		{
			MapLegendItem mapLegendItem = new MapLegendItem();
			mapLegendItem.Type = ToInterfaces(rgMapLegendItem.Type);
			mapLegendItem.Text = rgMapLegendItem.Text;
			// A key that StringToInteger cannot parse becomes int.MinValue through
			// ToBackendMapLayerKey.
			mapLegendItem.MapItemKey = ToBackendMapLayerKey(rgMapLegendItem.MapItemKey);
			mapLegendItem.TextStyle = rgMapLegendItem.HeadingLevel;
			// For any other text style, IndividualFont keeps whatever value the new MapLegendItem
			// was created with.
			if(mapLegendItem.TextStyle == SymeLor.GeoMarketing.Shared.LegendTextStyle.Individual)
			{	
				// Scale to layout units
				FontDescription individualFont = rgMapLegendItem.Font.InternalFont;
				// The API keeps this font size in points and the backend in layout units, so the
				// size is converted here. ToApi(MapLegendItem) does the inverse with
				// LayoutUnitsToPoint.
				individualFont.Size = (float) UnitConverter.PointToLayoutUnits(rgMapLegendItem.Font.Size);
				mapLegendItem.IndividualFont = individualFont;
			}
			// Alignment and visibility are copied for every text style, even when no individual
			// font was set.
			mapLegendItem.IndividualAlignment = rgMapLegendItem.FontAlignment;
			mapLegendItem.Visible = rgMapLegendItem.Visible;

			return mapLegendItem;
		}

		/// <summary>
		/// A cast between the API and backend legend item type enums, which relies on equal
		/// numbering. ToApi(MapLegendItemType) is the reverse cast.
		/// </summary>
		internal static MapLegendItemType ToInterfaces(RgMapLegendItemType rgMapLegendItemType)
		{
			return (MapLegendItemType) rgMapLegendItemType;
		}

		/// <summary>
		/// The mirror of ToInterfaces(RgMapLegendItem). The backend integer key becomes its decimal
		/// text, and an Individual font has its size converted back to points.
		/// </summary>
		internal static RgMapLegendItem ToApi(MapLegendItem mapLegendItem)
		{
			RgMapLegendItem regionalMapLegendItem = new RgMapLegendItem();
			regionalMapLegendItem.Type = ToApi(mapLegendItem.Type);
			regionalMapLegendItem.Text = mapLegendItem.Text;
			regionalMapLegendItem.MapItemKey = ToApiMapLayerKey(mapLegendItem.MapItemKey);
			regionalMapLegendItem.HeadingLevel = mapLegendItem.TextStyle;
			if(mapLegendItem.TextStyle == SymeLor.GeoMarketing.Shared.LegendTextStyle.Individual)
			{
				// Scale size from layout units to points
				RgFont individualFont = new RgFont(mapLegendItem.IndividualFont);
				// The size is read from mapLegendItem.IndividualFont again, not from the new
				// RgFont, so the conversion always starts from the backend's layout unit value.
				individualFont.Size = (float) UnitConverter.LayoutUnitsToPoint(mapLegendItem.IndividualFont.Size);
				regionalMapLegendItem.Font = individualFont;
			}
			regionalMapLegendItem.FontAlignment = mapLegendItem.IndividualAlignment;
			regionalMapLegendItem.Visible = mapLegendItem.Visible;

			return regionalMapLegendItem;
		}

		internal static RgMapLegendItemType ToApi(MapLegendItemType mapLegendItemType)
		{
			return (RgMapLegendItemType) mapLegendItemType;
		}

		internal static SymeLor.GeoMarketing.Interfaces.GeocodeResult ToInterfaces(AddressGeocodeResult apiResult)
		{
			// Starts from GeocodeResult.CreateEmpty, so any backend field not copied below keeps
			// the value CreateEmpty gave it. The ten properties are copied one to one, with
			// PostCode becoming Postcode.
			SymeLor.GeoMarketing.Interfaces.GeocodeResult result = SymeLor.GeoMarketing.Interfaces.GeocodeResult.CreateEmpty();
			result.AddressQuality = apiResult.AddressQuality;
			result.City = apiResult.City;
			result.CityQuality = apiResult.CityQuality;
			result.Country = apiResult.Country;
			result.District = apiResult.District;
			result.GeoPosition = apiResult.GeoPosition;
			result.HouseNumber = apiResult.HouseNumber;
			result.Postcode = apiResult.PostCode;
			result.Street = apiResult.Street;
			result.StreetQuality = apiResult.StreetQuality;
			return result;
		}

		internal static SymeLor.GeoMarketing.Interfaces.DrawCacheStrategy ToInterfaces(DrawCacheStrategy dcs)
		{
			// A numeric cast to the backend's draw cache strategy.
			// ToApi(Interfaces.DrawCacheStrategy) further down casts it back.
			return (SymeLor.GeoMarketing.Interfaces.DrawCacheStrategy)dcs;
		}

		internal static SymeLor.GeoMarketing.Interfaces.BoundInclusionMode ToInterfaces(RangeBoundsMode rbm)
		{
			// The same kind of numeric cast as ToBoundsInclusionMode, written with the fully
			// qualified target type. ToApi(BoundInclusionMode) casts it back.
			return (SymeLor.GeoMarketing.Interfaces.BoundInclusionMode) rbm;
		}

		internal static RangeBoundsMode ToApi(SymeLor.GeoMarketing.Interfaces.BoundInclusionMode bim)
		{
			return (RangeBoundsMode) bim;
		}

		internal static ApiFormulaType ToApi(SymeLor.GeoMarketing.Interfaces.FormulaType ft)
		{
			// Formula type and formula data type are both converted by numeric cast, so their
			// members must be numbered alike on both sides.
			return (ApiFormulaType) ft;
		}

		internal static ApiFormulaDataType ToApi(SymeLor.GeoMarketing.Interfaces.FormulaDataType fdt)
		{
			return (ApiFormulaDataType) fdt;
		}

		internal static SymeLor.GeoMarketing.Interfaces.FormulaDataType ToInterfaces(ApiFormulaDataType fdt)
		{
			return (SymeLor.GeoMarketing.Interfaces.FormulaDataType) fdt;
		}


		/// <summary>
		/// Some chart values of the Api have a second name, the one of the version 15 editor;
		/// the backend knows only the first. The value goes by a name both enums know; null if
		/// there is none.
		/// </summary>
		private static object ToInterfacesByName(Type apiType, object value, Type interfacesType)
		{
			// Enum.GetNames lists every member name of the API enum, aliases included. For each
			// name the target enum also defines, the API value parsed from that name is compared
			// with value, and the first match decides the result. So when two API names share a
			// number, the target value returned is the one for the first listed name that both
			// enums know.
			foreach (string name in Enum.GetNames(apiType))
			{
				// IsDefined with a string is case sensitive. Equals compares boxed enums of the
				// same type, so value must be boxed as apiType itself; a boxed integer never
				// matches and leads to null.
				if (Enum.IsDefined(interfacesType, name) && Enum.Parse(apiType, name).Equals(value))
					return Enum.Parse(interfacesType, name);
			}
			// Reached when none of the names for value exists in the target enum, including the
			// case where value has no name at all in apiType.
			return null;
		}

		/// <summary>
		/// As ToInterfacesByName; a value the backend has no name for keeps its number.
		/// </summary>
		private static object ToInterfacesByNameOrValue(Type apiType, object value, Type interfacesType)
		{
			// When the name lookup returns null, the number is kept. Convert.ToInt32 reads the
			// underlying value and Enum.ToObject makes a target value from it, so an API value
			// numbered 7 with no backend name becomes backend value 7 without any error.
			object result = ToInterfacesByName(apiType, value, interfacesType);
			return result ?? Enum.ToObject(interfacesType, Convert.ToInt32(value));
		}

		internal static SymeLor.GeoMarketing.Interfaces.ChartType ToInterfaces(ChartType ct)
		{
			// The mapping goes by member name, not by numeric value. A chart no renderer of the
			// backend draws has no such name; the version 15 editor's plain pie is the backend's Pie2D.
			object result = ToInterfacesByName(typeof(ChartType), ct == ChartType.Pie ? ChartType.Pie2D : ct, typeof(SymeLor.GeoMarketing.Interfaces.ChartType));
			// The other chart enums keep their number through ToInterfacesByNameOrValue, but an
			// unmatched chart type raises RegioApplicationException with InvalidChartType.
			if (result == null)
				throw new RegioApplicationException(ExceptionReason.InvalidChartType);
			return (SymeLor.GeoMarketing.Interfaces.ChartType) result;
		}

		internal static ChartType ToApi(SymeLor.GeoMarketing.Interfaces.ChartType ct)
		{
			// Converts back by name: ct.ToString gives the backend member name, and Enum.Parse
			// finds the API member with that name. A backend value without a name prints as
			// digits, which Enum.Parse accepts as a number. A name the API enum lacks throws
			// ArgumentException. Pie sent out through ToInterfaces(ChartType) therefore comes back
			// as Pie2D.
			return (ChartType) Enum.Parse(typeof(ChartType), ct.ToString());
		}

		internal static SymeLor.GeoMarketing.Interfaces.ChartFaceDirection ToInterfaces(ChartFaceDirection cfd)
		{
			// Translates the face direction by name, and falls back to the number when the backend
			// has no matching name.
			return (SymeLor.GeoMarketing.Interfaces.ChartFaceDirection) ToInterfacesByNameOrValue(typeof(ChartFaceDirection), cfd, typeof(SymeLor.GeoMarketing.Interfaces.ChartFaceDirection));
		}

		internal static ChartFaceDirection ToApi(SymeLor.GeoMarketing.Interfaces.ChartFaceDirection cfd)
		{
			// The name based reverse of ToInterfaces(ChartFaceDirection), following the same
			// Enum.Parse rules as ToApi(ChartType).
			return (ChartFaceDirection) Enum.Parse(typeof(ChartFaceDirection), cfd.ToString());
		}

		internal static SymeLor.GeoMarketing.Interfaces.ChartCompareType ToInterfaces(ChartCompareType cct)
		{
			// Translates the compare type by name, with the numeric fallback for values the
			// backend cannot name.
			return (SymeLor.GeoMarketing.Interfaces.ChartCompareType) ToInterfacesByNameOrValue(typeof(ChartCompareType), cct, typeof(SymeLor.GeoMarketing.Interfaces.ChartCompareType));
		}

		internal static GridProjectionMode ToInterfaces(GridCalcMode calcMode)
		{
			// A plain numeric cast between GridCalcMode and GridProjectionMode.
			// ToApi(GridProjectionMode) is the reverse cast.
			return (GridProjectionMode) calcMode;
		}

        internal static GridCalcMode ToApi(GridProjectionMode pm)
        {
            return (GridCalcMode)pm;
        }

		internal static ChartCompareType ToApi(SymeLor.GeoMarketing.Interfaces.ChartCompareType cbh)
		{
			// The name based reverse for the compare type. A backend member whose name is not in
			// the API enum makes Enum.Parse throw ArgumentException.
			return (ChartCompareType) Enum.Parse(typeof(ChartCompareType), cbh.ToString());
		}


		internal static SymeLor.GeoMarketing.Interfaces.ChartLabelType ToInterfaces(ChartLabelType clt)
		{
			// Translates the label type by name, with the numeric fallback.
			return (SymeLor.GeoMarketing.Interfaces.ChartLabelType) ToInterfacesByNameOrValue(typeof(ChartLabelType), clt, typeof(SymeLor.GeoMarketing.Interfaces.ChartLabelType));
		}

		internal static ChartLabelType ToApi(SymeLor.GeoMarketing.Interfaces.ChartLabelType clt)
		{
			// Converts back by name. A backend value without a name survives as its number,
			// because Enum.Parse accepts digit strings.
			return (ChartLabelType) Enum.Parse(typeof(ChartLabelType), clt.ToString());
		}

		internal static SymeLor.GeoMarketing.Interfaces.ChartLabelPosition ToInterfaces(ChartLabelPosition clp)
		{
			// Translates the label position by name, with the numeric fallback.
			return (SymeLor.GeoMarketing.Interfaces.ChartLabelPosition) ToInterfacesByNameOrValue(typeof(ChartLabelPosition), clp, typeof(SymeLor.GeoMarketing.Interfaces.ChartLabelPosition));
		}

		internal static ChartLabelPosition ToApi(SymeLor.GeoMarketing.Interfaces.ChartLabelPosition clp)
		{
			// Converts back by name, following the same Enum.Parse rules as the other chart
			// conversions.
			return (ChartLabelPosition) Enum.Parse(typeof(ChartLabelPosition), clp.ToString());
		}
		    
        internal static NorthArrowType ToApi(SymeLor.GeoMarketing.Shared.NorthArrowType nt)
        {
            // A numeric cast for the north arrow type. ToShared(NorthArrowType) is the reverse
            // cast.
            return (NorthArrowType)nt;
        }

        internal static SymeLor.GeoMarketing.Shared.NorthArrowType ToShared(NorthArrowType nt)
        {
            return (SymeLor.GeoMarketing.Shared.NorthArrowType)nt;
        }

        internal static MapScaleType ToApi(SymeLor.GeoMarketing.Shared.MapScaleType nt)
        {
            // A numeric cast for the map scale type, used by ToApi(MapScaleDescription).
            return (MapScaleType)nt;
        }

        internal static SymeLor.GeoMarketing.Shared.MapScaleType ToShared(MapScaleType nt)
        {
            return (SymeLor.GeoMarketing.Shared.MapScaleType)nt;
        }

        internal static GeoLengthUnit ToApi(SymeLor.GeoMarketing.Shared.GeoLengthUnit nt)
        {
            // A numeric cast for geo length units. The reverse ToShared is what the unit
            // conversion helpers at the top rely on.
            return (GeoLengthUnit)nt;
        }

        internal static SymeLor.GeoMarketing.Shared.GeoLengthUnit ToShared(GeoLengthUnit nt)
        {
            return (SymeLor.GeoMarketing.Shared.GeoLengthUnit)nt;
        }

        internal static LayoutLengthUnit ToApi(SymeLor.GeoMarketing.Shared.LayoutLengthUnit nt)
        {
            // A numeric cast for layout length units, used for the map scale's layout unit.
            return (LayoutLengthUnit)nt;
        }

        internal static SymeLor.GeoMarketing.Shared.LayoutLengthUnit ToShared(LayoutLengthUnit nt)
        {
            return (SymeLor.GeoMarketing.Shared.LayoutLengthUnit)nt;
        }

        internal static SymeLor.GeoMarketing.Interfaces.RelationType ToInterfaces(RelationType rt)
        {
            // A numeric cast for the relation type in both directions, so the two enums must keep
            // the same numbering.
            return (SymeLor.GeoMarketing.Interfaces.RelationType)rt; 
        }
        
		internal static RelationType ToApi(SymeLor.GeoMarketing.Interfaces.RelationType rt)
		{
			return (RelationType)rt;
		}

		internal static SymeLor.GeoMarketing.Shared.ProjectResourceType ToShared(ProjectResourceType rt)
		{
			// Uses a switch instead of a cast: only Layout and Layer are passed on, and every
			// other API value becomes the shared Unknown.
			switch (rt)
			{
				case ProjectResourceType.Layout:
					return SymeLor.GeoMarketing.Shared.ProjectResourceType.Layout;
				case ProjectResourceType.Layer:
					return SymeLor.GeoMarketing.Shared.ProjectResourceType.Layer;
				default:
					return SymeLor.GeoMarketing.Shared.ProjectResourceType.Unknown;
			}
		}

		internal static ProjectResourceType ToApi(SymeLor.GeoMarketing.Shared.ProjectResourceType rt)
		{
			// The inverse switch, with the same Unknown fallback. Together the pair round-trips
			// Layout and Layer and folds everything else into Unknown.
			switch (rt)
			{
				case SymeLor.GeoMarketing.Shared.ProjectResourceType.Layout:
					return ProjectResourceType.Layout;
				case SymeLor.GeoMarketing.Shared.ProjectResourceType.Layer:
					return ProjectResourceType.Layer;
				default:
					return ProjectResourceType.Unknown;
			}
		}

        internal static NorthArrowDescription ToApi(SymeLor.GeoMarketing.Interfaces.NorthArrowDescription nd)
        {
            // Builds the API description with an object initializer. The backend's Active becomes
            // Visible, BackColor becomes BackgroundColor, and the type goes through the numeric
            // cast.
            return new NorthArrowDescription()
                       {
                           Type = ToApi(nd.Type),
                           Rectangle = nd.Rectangle,
                           Visible = nd.Active,
                           Color = nd.Color,
                           SecondColor = nd.SecondColor,
                           BackgroundColor = nd.BackColor
                       };
        }

        internal static AddressGeocodeResult ToApi(SymeLor.GeoMarketing.Interfaces.GeocodeResult result)
        {
            // The constructor takes its values by position: city, city quality, position, house
            // number, postcode, street, district, street quality. Reordering its parameters would
            // swap fields of matching types without a compile error. Country is set through the
            // initializer.
            return new AddressGeocodeResult(result.City, result.CityQuality, result.GeoPosition, result.HouseNumber, result.Postcode, result.Street, result.District, result.StreetQuality) { Country = result.Country};
        }

		internal static RgCellFormat ToApi(SymeLor.GeoMarketing.Shared.CellFormat cellFormat)
		{
			// The brush and font are wrapped in new API objects, and the wrapper font's size is
			// converted from layout units to points.
			RgCellFormat rgCellFormat = new RgCellFormat();
			rgCellFormat.Alignment = cellFormat.alignment;
            rgCellFormat.Background = new RgBrush(cellFormat.brush);
            rgCellFormat.Font = new RgFont(cellFormat.font);
            rgCellFormat.Font.Size = (float)UnitConverter.LayoutUnitsToPoint(rgCellFormat.Font.Size);
			return rgCellFormat;
		}

		internal static SymeLor.GeoMarketing.Shared.CellFormat ToShared(RgCellFormat rgCellFormat)
		{
			// Builds the shared cell format from the internal font and brush of the API objects,
			// then converts its font size from points to layout units. This is the inverse of
			// ToApi(CellFormat).
			SymeLor.GeoMarketing.Shared.CellFormat cellFormat = new SymeLor.GeoMarketing.Shared.CellFormat(rgCellFormat.Font.InternalFont, rgCellFormat.Background.InternalBrush, rgCellFormat.Alignment);
            cellFormat.font.Size = (float)UnitConverter.PointToLayoutUnits(cellFormat.font.Size);
            return cellFormat;
        }

		internal static RgSvgLayer ToApi(SVGLayerDescription svgDescription)
		{
			// Each backend integer column key becomes its decimal text, element by element, for
			// both the filtered and the unfiltered arrays. Null key arrays make the Length reads
			// throw.
			RgSvgLayer rgSvgLayer = new RgSvgLayer();
			rgSvgLayer.FilterColumnKey = ToApiColumnKey(svgDescription.FilterColumnKey);
			// The new array has the same length as the source, so order and duplicate keys are
			// preserved.
			string[] filteredColumnKeys = new string[svgDescription.FilteredColumnKeys.Length];
			int i;
			for(i=0;i<filteredColumnKeys.Length;i++)
			{
				filteredColumnKeys[i] = ToApiColumnKey(svgDescription.FilteredColumnKeys[i]);
			}
			rgSvgLayer.FilteredColumnKeys = filteredColumnKeys;
			rgSvgLayer.IncludeEmptyFilterValues = svgDescription.IncludeEmptyFilterValues;
			rgSvgLayer.MapLayerKey = ToApiMapLayerKey(svgDescription.MapLayerKey);
			string[] unfilteredColumnKeys = new string[svgDescription.UnfilteredColumnKeys.Length];
			for(i=0;i<unfilteredColumnKeys.Length;i++)
			{
				unfilteredColumnKeys[i] = ToApiColumnKey(svgDescription.UnfilteredColumnKeys[i]);
			}
			rgSvgLayer.UnfilteredColumnKeys = unfilteredColumnKeys;
			return rgSvgLayer;
		}

		internal static SVGLayerDescription ToInterfaces(RgSvgLayer rgSvgLayer)
		{
			// The reverse of ToApi(SVGLayerDescription). A null or unparsable column key becomes
			// int.MinValue instead of throwing, and the arrays keep their length and order.
			SVGLayerDescription svgDescription = new SVGLayerDescription();
			svgDescription.FilterColumnKey = ToBackendColumnKey(rgSvgLayer.FilterColumnKey);
			int[] filteredColumnKeys = new int[rgSvgLayer.FilteredColumnKeys.Length];
			int i;
			for(i=0;i<filteredColumnKeys.Length;i++)
			{
				filteredColumnKeys[i] = ToBackendColumnKey(rgSvgLayer.FilteredColumnKeys[i]);
			}
			svgDescription.FilteredColumnKeys = filteredColumnKeys;
			svgDescription.IncludeEmptyFilterValues = rgSvgLayer.IncludeEmptyFilterValues;
			svgDescription.MapLayerKey = ToBackendMapLayerKey(rgSvgLayer.MapLayerKey);
			int[] unfilteredColumnKeys = new int[rgSvgLayer.UnfilteredColumnKeys.Length];
			for(i=0;i<unfilteredColumnKeys.Length;i++)
			{
				unfilteredColumnKeys[i] = ToBackendColumnKey(rgSvgLayer.UnfilteredColumnKeys[i]);
			}
			svgDescription.UnfilteredColumnKeys = unfilteredColumnKeys;
			return svgDescription;
		}

		internal static SymeLor.GeoMarketing.Interfaces.NorthArrowDescription ToInterfaces(NorthArrowDescription nd)
        {
            // The mirror of ToApi(NorthArrowDescription): Visible goes back to Active and
            // BackgroundColor back to BackColor.
            return new SymeLor.GeoMarketing.Interfaces.NorthArrowDescription()
                       {
                           Type = ToShared(nd.Type),
                           Rectangle = nd.Rectangle,
                           Active = nd.Visible,
                           Color = nd.Color,
                           SecondColor = nd.SecondColor,
                           BackColor = nd.BackgroundColor
                       };
        }

        internal static MapScaleDescription ToApi(SymeLor.GeoMarketing.Interfaces.MapScaleDescription iMd)
        {
            // The scale's type and units go through numeric casts. The font is wrapped in an
            // RgFont with no size conversion, unlike the legend and cell format conversions.
            return new MapScaleDescription()
                       {
                           Type = ToApi(iMd.Type),
                           MapUnit = ToApi(iMd.MapUnit),
                           LayoutUnit = ToApi(iMd.LayoutUnit),
                           Color = iMd.Color,
                           SecondColor = iMd.SecondColor,
                           Font = new RgFont(iMd.Font)
                       };
        }

        internal static SymeLor.GeoMarketing.Interfaces.MapScaleDescription ToInterfaces(MapScaleDescription apiMd)
        {
            // The inverse of ToApi(MapScaleDescription). The font is the API font's InternalFont,
            // again with no size conversion.
            return new SymeLor.GeoMarketing.Interfaces.MapScaleDescription()
                       {
                           Type = ToShared(apiMd.Type),
                           MapUnit = ToShared(apiMd.MapUnit),
                           LayoutUnit = ToShared(apiMd.LayoutUnit),
                           Color = apiMd.Color,
                           SecondColor = apiMd.SecondColor,
                           Font = apiMd.Font.InternalFont,
                       };
        }

		internal static SymeLor.GeoMarketing.Interfaces.MapGridDescription ToInterfaces(MapGridDescription apiMd)
		{
			SymeLor.GeoMarketing.Interfaces.MapGridDescription md = new SymeLor.GeoMarketing.Interfaces.MapGridDescription();
			// The field names differ between the two sides: Visible and Active, Spacing and
			// ApproximateSpacing, LabelsVisible and LabelActive.
			md.Active = apiMd.Visible;
			// apiPen is a copy of the pen held by apiMd, so scaling its Size leaves the caller's
			// pen as it is.
			RgPen apiPen = new RgPen(apiMd.Pen);
			// The backend stores grid pen sizes at a hundred times the API value, so an API size
			// of 0.35 is stored as 35. ToApi(MapGridDescription) divides by the same factor.
			apiPen.Size = apiPen.Size * 100f;
			md.Pen = apiPen.InternalPen;
			md.ApproximateSpacing = apiMd.Spacing;
			md.LabelActive = apiMd.LabelsVisible;
			md.Font = apiMd.LabelFont.InternalFont;
			// The label style is cast numerically to the shared GridLabelStyle. The reverse method
			// casts it back to MapGridLabelStyle.
			md.LabelStyle = (SymeLor.GeoMarketing.Shared.GridLabelStyle)apiMd.LabelStyle;
			return md;
		}
		
        internal static MapGridDescription ToApi(SymeLor.GeoMarketing.Interfaces.MapGridDescription md)
		{
			MapGridDescription apiMd = new MapGridDescription();
			apiMd.Visible = md.Active;
			RgPen intPen = new RgPen(md.Pen);
			// Undoes the factor of 100 applied in ToInterfaces(MapGridDescription), so a backend
			// size of 35 shows as 0.35.
			intPen.Size = intPen.Size / 100f;
			apiMd.Pen = intPen;
			apiMd.Spacing = md.ApproximateSpacing;
			apiMd.LabelsVisible = md.LabelActive;
			// The label font is wrapped with no size conversion. Only the pen is rescaled in this
			// pair.
			apiMd.LabelFont = new RgFont(md.Font);
			apiMd.LabelStyle = (MapGridLabelStyle)md.LabelStyle;
			return apiMd;
		}

        internal static LayerType ToApi(SymeLor.GeoMarketing.Shared.LayerType lt)
        {
            // A numeric cast for the layer type. ToShared(LayerType) is the reverse cast.
            return (LayerType)lt;
        }

        internal static SymeLor.GeoMarketing.Shared.LayerType ToShared(LayerType lt)
        {
            return (SymeLor.GeoMarketing.Shared.LayerType)lt;
        }

        internal static ArrowType ToApi(SymeLor.GeoMarketing.Shared.ArrowStyle style)
        {
            // Arrow style and arrow type are cast numerically, so the shared ArrowStyle and the
            // API ArrowType must number their members alike.
            return (ArrowType)style;
        }

        internal static SymeLor.GeoMarketing.Shared.ArrowStyle ToShared(ArrowType aType)
        {
            return (SymeLor.GeoMarketing.Shared.ArrowStyle)aType;
        }

        internal static PenDashStyle ToApi(RegioDashStyle rds)
        {
            // Converts the dash style by numeric cast. ToShared(PenDashStyle) casts it back.
            return (PenDashStyle)rds;
        }

        internal static RegioDashStyle ToShared(PenDashStyle pds)
        {
            return (RegioDashStyle)pds;
        }

        internal static PolygonPenStyle ToApi(PolygonPenPosition ppp)
        {
            // Converts the polygon pen position to the API style by numeric cast, and
            // ToShared(PolygonPenStyle) reverses it.
            return (PolygonPenStyle)ppp;
        }

        internal static PolygonPenPosition ToShared(PolygonPenStyle pps)
        {
            return (PolygonPenPosition)pps;
        }

		internal static PreviewBackground ToApi(SymeLor.GeoMarketing.Shared.BackgroundType bt)
        {
            // Converts the background type to the preview background by numeric cast, in both
            // directions.
            return (PreviewBackground)bt;
        }

        internal static SymeLor.GeoMarketing.Shared.BackgroundType ToShared(PreviewBackground pb)
        {
            return (SymeLor.GeoMarketing.Shared.BackgroundType)pb;
        }

        internal static RegioBrushType ToApi(SymeLor.GeoMarketing.Shared.BrushType bt)
        {
            // Converts the brush type by numeric cast. The gradient type and font effect
            // conversions below follow the same pattern.
            return (RegioBrushType)bt;
        }

        internal static SymeLor.GeoMarketing.Shared.BrushType ToShared(RegioBrushType rbt)
        {
            return (SymeLor.GeoMarketing.Shared.BrushType)rbt;
        }

		internal static RegioBrushGradientType ToApi(SymeLor.GeoMarketing.Shared.GradientType gt)
		{
			return (RegioBrushGradientType)gt;
		}

		internal static SymeLor.GeoMarketing.Shared.GradientType ToShared(RegioBrushGradientType bgt)
		{
			return (SymeLor.GeoMarketing.Shared.GradientType)bgt;
		}

        internal static RegioFontEffect ToApi(SymeLor.GeoMarketing.Shared.FontEffect fe)
        {
            return (RegioFontEffect)fe;
        }

        internal static SymeLor.GeoMarketing.Shared.FontEffect ToShared(RegioFontEffect rfe)
        {
            return (SymeLor.GeoMarketing.Shared.FontEffect)rfe;
        }

        internal static LayerImportMatching ToApi(ImportMatchType imt)
		{
			// Converts the import match type by numeric cast. ToInterfaces(LayerImportMatching)
			// reverses it.
			return (LayerImportMatching)imt;
		}
		
		internal static ImportMatchType ToInterfaces(LayerImportMatching lim)
		{
			return (ImportMatchType)lim;
		}

        internal static ColumnImportAction ToApi(Shared.ImportAction ia)
		{
			// Converts the column import action by numeric cast in both directions. The column
			// matching conversions below use these casts.
			return (ColumnImportAction)ia;
		}
		
        internal static Shared.ImportAction ToShared(ColumnImportAction cia)
		{
			return (Shared.ImportAction)cia;
		}

		/// <summary>
		/// The import format of a column is a format provider in the API. Where the shared
		/// configuration keeps it as a culture name, these convert between the two.
		/// </summary>
		static IFormatProvider ToFormatProvider(IFormatProvider format) { return format; }
		/// <summary>
		/// A null or empty culture name gives no provider at all. Any other name is looked up with
		/// CultureInfo.GetCultureInfo, which returns a cached read-only culture and throws
		/// CultureNotFoundException for a name it does not recognise.
		/// </summary>
		static IFormatProvider ToFormatProvider(string cultureName) { return String.IsNullOrEmpty(cultureName) ? null : System.Globalization.CultureInfo.GetCultureInfo(cultureName); }
		/// <summary>
		/// Overload resolution on the declared type of the target picks the right SetFormat, so
		/// ToShared(ImportColumnMatching) compiles whichever type ImportColumnConfig.Format has.
		/// </summary>
		static void SetFormat(out IFormatProvider target, IFormatProvider format) { target = format; }
		static void SetFormat(out string target, IFormatProvider format)
		{
			// Only a CultureInfo can be stored as a name. Any other provider, such as a bare
			// NumberFormatInfo, becomes null and its settings are dropped.
			System.Globalization.CultureInfo culture = format as System.Globalization.CultureInfo;
			target = culture == null ? null : culture.Name;
		}

		internal static ImportColumnMatching ToApi(ImportColumnConfig icc)
		{
			ImportColumnMatching icm = new ImportColumnMatching();
			icm.TargetColumnName = icc.TargetColName;
			// ToFormatProvider picks the overload that matches the declared type of icc.Format.
			icm.Format = ToFormatProvider(icc.Format);
			// The backend integer target key becomes its decimal text.
			icm.TargetColumnKey = ToApiColumnKey(icc.TargetColKey);
			icm.SourceColumnName = icc.SourceColName;
			icm.SourceColumnIndex = icc.SourceColIndex;
			icm.Action = ToApi(icc.Action);
			icm.Initialize = icc.Initialize;
			return icm;
		}

		internal static ImportColumnConfig ToShared(ImportColumnMatching icm)
		{
			ImportColumnConfig icc = new ImportColumnConfig();
			icc.TargetColName = icm.TargetColumnName;
			// Format is passed as an out argument, which C# allows only for fields and variables,
			// not properties. ImportColumnConfig.Format must therefore stay a field for this line
			// to compile.
			SetFormat(out icc.Format, icm.Format);
			// A null or non-numeric TargetColumnKey becomes int.MinValue.
			icc.TargetColKey = ToBackendColumnKey(icm.TargetColumnKey);
			icc.SourceColName = icm.SourceColumnName;
			icc.SourceColIndex = icm.SourceColumnIndex;
			icc.Action = ToShared(icm.Action);
			icc.Initialize = icm.Initialize;
			return icc;
		}

		internal static ImportColumnMatching[] ToApi(ImportColumnConfig[] icc)
		{
			// Converts element by element and preserves order. Unlike the ImportResult array
			// overload, a null icc throws when its Length is read.
			ImportColumnMatching[] icmArr = new ImportColumnMatching[icc.Length];
			for(int i=0;i<icc.Length;i++)
			{
				icmArr[i] = ToApi(icc[i]);
			}
			return icmArr;
		}

		internal static ImportColumnConfig[] ToShared(ImportColumnMatching[] icm)
		{
			// Converts element by element in the other direction, with the same behaviour on null
			// and empty arrays as ToApi(ImportColumnConfig[]).
			ImportColumnConfig[] iccArr = new ImportColumnConfig[icm.Length];
			for(int i=0;i<icm.Length;i++)
			{
				iccArr[i] = ToShared(icm[i]);
			}
			return iccArr;
		}

		internal static LayerImportResult ToApi(ImportResult ir)
		{
			// ResultType goes through the numeric cast, while the column and row indices are
			// copied unchanged.
			LayerImportResult lr = new LayerImportResult();
			lr.ResultType = ToApi(ir.ResultType);
			lr.ColumnIndex = ir.ColumnIndex;
			lr.RowIndex = ir.RowIndex;
			return lr;
		}
		
		internal static ImportResult ToShared(LayerImportResult lir)
		{
			ImportResult ir = new ImportResult();
			// The reverse cast of the result type. The indices are copied unchanged.
			ir.ResultType = ToShared(lir.ResultType);
			ir.ColumnIndex = lir.ColumnIndex;
			ir.RowIndex = lir.RowIndex;
			return ir;
		}
		
		internal static LayerImportResult[] ToApi(ImportResult[] ir)
		{
			// A null result array maps to null instead of throwing, and an empty one maps to an
			// empty array.
			if(ir==null)
				return null;
			LayerImportResult[] lir = new LayerImportResult[ir.Length];
			for(int i=0;i<ir.Length;i++)
			{
				lir[i] = ToApi(ir[i]);
			}
			return lir;
		}
		
		internal static DrawCacheStrategy ToApi(SymeLor.GeoMarketing.Interfaces.DrawCacheStrategy dcs)
		{
			// A numeric cast back to the API draw cache strategy, the reverse of
			// ToInterfaces(DrawCacheStrategy).
			return (DrawCacheStrategy) dcs;
		}
		
        internal static LayerImportResultType ToApi(ImportResultType irt)
		{
			// A numeric cast for the import result type, used by ToApi(ImportResult).
			return (LayerImportResultType)irt;
		}
		
		internal static ImportResultType ToShared(LayerImportResultType lirt)
		{
			return (ImportResultType)lirt;
		}

        internal static LayoutElementStretchType ToApi(Shared.StretchType st)
		{
			// A numeric cast for the stretch type in both directions.
			return (LayoutElementStretchType)st;
		}
		
        internal static Shared.StretchType ToShared(LayoutElementStretchType lest)
		{
			return (Shared.StretchType)lest;
		}

		internal static RgLayoutElementType ToApi(Shared.LayoutElementType let)
		{
            // A numeric cast for the layout element type in both directions.
            return (RgLayoutElementType) let;
		}

        internal static Shared.LayoutElementType ToShared(RgLayoutElementType let)
		{
			return (Shared.LayoutElementType)let;
		}

		/// <summary>
		/// Some names change between the enums: Aligned becomes ObjectAligned and FreeWithAnchor
		/// becomes FreeWithLine. Any other value becomes Undefined.
		/// </summary>
		internal static LabelAlignmentType ToApi(Shared.LabelPositionType lpType)
		{
			switch(lpType)
			{
				case Shared.LabelPositionType.Aligned:
					return LabelAlignmentType.ObjectAligned;
				case Shared.LabelPositionType.Free:
					return LabelAlignmentType.Free;
				case Shared.LabelPositionType.FreeWithAnchor:
					return LabelAlignmentType.FreeWithLine;
				case Shared.LabelPositionType.OnLine:
					return LabelAlignmentType.OnLine;
				default:
					return LabelAlignmentType.Undefined;
			}
		}

		internal static Shared.LabelPositionType ToShared(LabelAlignmentType laType)
		{
			switch(laType)
			{
				// Undefined maps to Free, the same as the default, so a round trip through
				// ToApi(LabelPositionType) turns Undefined into Free.
				case LabelAlignmentType.Undefined:
					return Shared.LabelPositionType.Free;
				case LabelAlignmentType.ObjectAligned:
					return Shared.LabelPositionType.Aligned;
				case LabelAlignmentType.Free:
					return Shared.LabelPositionType.Free;
				case LabelAlignmentType.FreeWithLine:
					return Shared.LabelPositionType.FreeWithAnchor;
				case LabelAlignmentType.OnLine:
					return Shared.LabelPositionType.OnLine;
				default: 
					return Shared.LabelPositionType.Free;
			}
		}

		internal static SettingValidity ToApi(SymeLor.GeoMarketing.Interfaces.SettingValidity sv)
		{
			// A switch over the three validity values. Anything else counts as NoObjectsTested.
			switch(sv)
			{
				case SymeLor.GeoMarketing.Interfaces.SettingValidity.NoObjectsTested:
					return SettingValidity.NoObjectsTested;
				case SymeLor.GeoMarketing.Interfaces.SettingValidity.ValidForAll:
					return SettingValidity.ValidForAll;
				case SymeLor.GeoMarketing.Interfaces.SettingValidity.Invalid:
					return SettingValidity.Invalid;
				default:
					return SettingValidity.NoObjectsTested;
			}
		}

		internal static SymeLor.GeoMarketing.Interfaces.SettingValidity ToInterfaces(SettingValidity apiSV)
		{
			// The mirror switch, with the same NoObjectsTested fallback.
			switch(apiSV)
			{
				case SettingValidity.NoObjectsTested:
					return SymeLor.GeoMarketing.Interfaces.SettingValidity.NoObjectsTested;
				case SettingValidity.ValidForAll:
					return SymeLor.GeoMarketing.Interfaces.SettingValidity.ValidForAll;
				case SettingValidity.Invalid:
					return SymeLor.GeoMarketing.Interfaces.SettingValidity.Invalid;
				default:
					return SymeLor.GeoMarketing.Interfaces.SettingValidity.NoObjectsTested;
			}
		}

		internal static LabelVisibilityMode ToApi(Shared.LabelVisibility lv)
		{
			// The shared AlwaysVisible corresponds to the API's Visible. Any other value becomes
			// Undefined.
			switch(lv)
			{
				case Shared.LabelVisibility.Invisible:
					return LabelVisibilityMode.Invisible;
				case Shared.LabelVisibility.OverlapControl:
					return LabelVisibilityMode.OverlapControl;
				case Shared.LabelVisibility.AlwaysVisible:
					return LabelVisibilityMode.Visible;
				default:
					return LabelVisibilityMode.Undefined;
			}
		}

		internal static Shared.LabelVisibility ToShared(LabelVisibilityMode lv)
		{
			// Undefined and any unlisted value both become Invisible, so a visibility left
			// undefined hides the label.
			switch(lv)
			{
				case LabelVisibilityMode.Invisible:
					return Shared.LabelVisibility.Invisible;
				case LabelVisibilityMode.Visible:
					return Shared.LabelVisibility.AlwaysVisible;
				case LabelVisibilityMode.OverlapControl:
					return Shared.LabelVisibility.OverlapControl;
				case LabelVisibilityMode.Undefined:
					return Shared.LabelVisibility.Invisible;
				default:
					return Shared.LabelVisibility.Invisible;
			}
		}

		internal static CombinedLabelFormat ToApi(SymeLor.GeoMarketing.Interfaces.CombinedLabelFormat clFormat, MapLayer mapLayer)
		{
			// Each _Valid array is converted element by element with ToApi(SettingValidity) and
			// keeps its length. Fonts and the pen are carried over only where their validity is
			// ValidForAll, and are null otherwise. Their sizes pass through
			// mapLayer.ToExternalSize.
			CombinedLabelFormat clFormatApi = new CombinedLabelFormat();
			clFormatApi.FontFamily_Valid = new SettingValidity[clFormat.FontFamily_Valid.Length];
			for(int i=0; i<clFormat.FontFamily_Valid.Length; i++)
			{
				clFormatApi.FontFamily_Valid[i] = ToApi(clFormat.FontFamily_Valid[i]);
			}
			clFormatApi.FontSize_Valid = new SettingValidity[clFormat.FontSize_Valid.Length];
			for(int i=0; i<clFormat.FontSize_Valid.Length; i++)
			{
				clFormatApi.FontSize_Valid[i] = ToApi(clFormat.FontSize_Valid[i]);
			}
			clFormatApi.FontStyle_Valid = new SettingValidity[clFormat.FontStyle_Valid.Length];
			for(int i=0; i<clFormat.FontStyle_Valid.Length; i++)
			{
				clFormatApi.FontStyle_Valid[i] = ToApi(clFormat.FontStyle_Valid[i]);
			}
			clFormatApi.FontForeColor_Valid = new SettingValidity[clFormat.FontForeColor_Valid.Length];
			for(int i=0; i<clFormat.FontForeColor_Valid.Length; i++)
			{
				clFormatApi.FontForeColor_Valid[i] = ToApi(clFormat.FontForeColor_Valid[i]);
			}
			clFormatApi.FontBackColor_Valid = new SettingValidity[clFormat.FontBackColor_Valid.Length];
			for(int i=0; i<clFormat.FontBackColor_Valid.Length; i++)
			{
				clFormatApi.FontBackColor_Valid[i] = ToApi(clFormat.FontBackColor_Valid[i]);
			}
			clFormatApi.FontEffect_Valid = new SettingValidity[clFormat.FontEffect_Valid.Length];
			for(int i=0; i<clFormat.FontEffect_Valid.Length; i++)
			{
				clFormatApi.FontEffect_Valid[i] = ToApi(clFormat.FontEffect_Valid[i]);
			}
			clFormatApi.EntireFont_Valid = new SettingValidity[clFormat.EntireFont_Valid.Length];
			for(int i=0; i<clFormat.EntireFont_Valid.Length; i++)
			{
				clFormatApi.EntireFont_Valid[i] = ToApi(clFormat.EntireFont_Valid[i]);
			}
			// Fonts is indexed together with EntireFont_Valid, so EntireFont_Valid must be at
			// least as long as Fonts, or the loop throws IndexOutOfRangeException.
			clFormatApi.Fonts = new RgFont[clFormat.Fonts.Length];
			for(int i=0; i<clFormat.Fonts.Length; i++)
			{
				// Only a font marked ValidForAll is converted, and null marks all the others.
				// ToInterfaces(CombinedLabelFormat) replaces such nulls with a default font.
				if(clFormat.EntireFont_Valid[i] == SymeLor.GeoMarketing.Interfaces.SettingValidity.ValidForAll)
				{
					// scale Size from layout units to external units
					clFormatApi.Fonts[i] = mapLayer.ToExternalSize(new RgFont(clFormat.Fonts[i]));
				}
				else
				{
					clFormatApi.Fonts[i] = null;
				}
			}
			clFormatApi.Pen_Valid = ToApi(clFormat.Pen_Valid);
			// The pen follows the same rule as the fonts: it is converted only when its validity
			// is ValidForAll.
			if(clFormat.Pen_Valid == SymeLor.GeoMarketing.Interfaces.SettingValidity.ValidForAll)
			{
				// scale PenSize from layout units to external units
				clFormatApi.Pen = mapLayer.ToExternalSize(new RgPen(clFormat.Pen));
			}
			else
			{
				clFormatApi.Pen = null;
			}
			clFormatApi.Visibility_Valid = ToApi(clFormat.Visibility_Valid);
			clFormatApi.LabelAlignmentType_Valid = ToApi(clFormat.PositionType_Valid);
			clFormatApi.LabelAlignment_Valid = ToApi(clFormat.OuterAlignment_Valid);
			clFormatApi.ColumnAlignment_Valid = ToApi(clFormat.InnerAlignment_Valid);
			clFormatApi.Angle_Valid = ToApi(clFormat.Angle_Valid);
			// The position type is translated only when it is ValidForAll. Otherwise Undefined is
			// stored, which the reverse method turns into Free.
			if(clFormat.PositionType_Valid == SymeLor.GeoMarketing.Interfaces.SettingValidity.ValidForAll)
			{
				// The backend's PositionType is cast to Shared.LabelPositionType so that the
				// switch based ToApi overload is chosen.
				clFormatApi.LabelAlignmentType = ToApi((Shared.LabelPositionType)clFormat.Position.PositionType);
			}
			else
			{
				clFormatApi.LabelAlignmentType = LabelAlignmentType.Undefined;
			}
			// The outer and inner alignments and the angle are copied whatever their validity
			// says, so their _Valid fields are the only sign of whether they hold for all objects.
			clFormatApi.LabelAlignment = ToLabelAlignment(clFormat.Position.OuterAlignment);
			// The inner alignment goes through ToLabelColumnAlignment and keeps only its left,
			// centre or right part.
			clFormatApi.ColumnAlignment = ToLabelColumnAlignment(clFormat.Position.InnerAlignment);
			clFormatApi.Angle = clFormat.Position.Angle;
			// Visibility follows the position type rule: it is translated when ValidForAll, and is
			// Undefined otherwise.
			if(clFormat.Visibility_Valid == SymeLor.GeoMarketing.Interfaces.SettingValidity.ValidForAll)
			{
				clFormatApi.Visibility = ToApi(clFormat.Position.Visibility);
			}
			else
			{
				clFormatApi.Visibility = LabelVisibilityMode.Undefined;
			}
			return clFormatApi;
		}


		internal static SymeLor.GeoMarketing.Interfaces.CombinedLabelFormat ToInterfaces(CombinedLabelFormat apiCLF, MapLayer mapLayer)
		{
			SymeLor.GeoMarketing.Interfaces.CombinedLabelFormat clf;
			// The reverse direction. The validity arrays are copied element by element, null fonts
			// and a null pen become backend defaults, and the remaining fonts and pen are resized
			// through mapLayer.ToInternalSize.
			clf = new SymeLor.GeoMarketing.Interfaces.CombinedLabelFormat();
			clf.FontFamily_Valid = new SymeLor.GeoMarketing.Interfaces.SettingValidity[apiCLF.FontFamily_Valid.Length];
			for(int i=0; i<apiCLF.FontFamily_Valid.Length; i++)
			{
				clf.FontFamily_Valid[i] = ToInterfaces(apiCLF.FontFamily_Valid[i]);
			}
			clf.FontSize_Valid = new SymeLor.GeoMarketing.Interfaces.SettingValidity[apiCLF.FontSize_Valid.Length];
			for(int i=0; i<apiCLF.FontSize_Valid.Length; i++)
			{
				clf.FontSize_Valid[i] = ToInterfaces(apiCLF.FontSize_Valid[i]);
			}
			clf.FontStyle_Valid = new SymeLor.GeoMarketing.Interfaces.SettingValidity[apiCLF.FontStyle_Valid.Length];
			for(int i=0; i<apiCLF.FontStyle_Valid.Length; i++)
			{
				clf.FontStyle_Valid[i] = ToInterfaces(apiCLF.FontStyle_Valid[i]);
			}
			clf.FontForeColor_Valid = new SymeLor.GeoMarketing.Interfaces.SettingValidity[apiCLF.FontForeColor_Valid.Length];
			for(int i=0; i<apiCLF.FontForeColor_Valid.Length; i++)
			{
				clf.FontForeColor_Valid[i] = ToInterfaces(apiCLF.FontForeColor_Valid[i]);
			}
			clf.FontBackColor_Valid = new SymeLor.GeoMarketing.Interfaces.SettingValidity[apiCLF.FontBackColor_Valid.Length];
			for(int i=0; i<apiCLF.FontBackColor_Valid.Length; i++)
			{
				clf.FontBackColor_Valid[i] = ToInterfaces(apiCLF.FontBackColor_Valid[i]);
			}
			clf.FontEffect_Valid = new SymeLor.GeoMarketing.Interfaces.SettingValidity[apiCLF.FontEffect_Valid.Length];
			for(int i=0; i<apiCLF.FontEffect_Valid.Length; i++)
			{
				clf.FontEffect_Valid[i] = ToInterfaces(apiCLF.FontEffect_Valid[i]);
			}
			clf.EntireFont_Valid = new SymeLor.GeoMarketing.Interfaces.SettingValidity[apiCLF.EntireFont_Valid.Length];
			for(int i=0; i<apiCLF.EntireFont_Valid.Length; i++)
			{
				clf.EntireFont_Valid[i] = ToInterfaces(apiCLF.EntireFont_Valid[i]);
			}
			// The length of Fonts follows the API array, independent of EntireFont_Valid.
			clf.Fonts = new FontDescription[apiCLF.Fonts.Length];
			for(int i=0; i<apiCLF.Fonts.Length; i++)
			{
				// A null font, as ToApi produces for fonts not marked ValidForAll, becomes a
				// default FontDescription, so nulls do not survive a round trip.
				if(apiCLF.Fonts[i] == null)
				{
					clf.Fonts[i] = FontDescription.CreateDefault();
				}
				else
				{
					RgFont tmpFont = mapLayer.ToInternalSize(apiCLF.Fonts[i]);
					clf.Fonts[i] = tmpFont.InternalFont;
				}
			}
			clf.Pen_Valid = ToInterfaces(apiCLF.Pen_Valid);
			// A null pen becomes PenDescription.CreateDefault, in the same way as null fonts.
			if(apiCLF.Pen == null)
			{
				clf.Pen = PenDescription.CreateDefault();
			}
			else
			{
				RgPen tmpPen = mapLayer.ToInternalSize(apiCLF.Pen);
				clf.Pen = tmpPen.InternalPen;
			}
			clf.Visibility_Valid = ToInterfaces(apiCLF.Visibility_Valid);
			clf.PositionType_Valid = ToInterfaces(apiCLF.LabelAlignmentType_Valid);
			clf.OuterAlignment_Valid = ToInterfaces(apiCLF.LabelAlignment_Valid);
			clf.InnerAlignment_Valid = ToInterfaces(apiCLF.ColumnAlignment_Valid);
			clf.Angle_Valid = ToInterfaces(apiCLF.Angle_Valid);
			// A new LabelPosition is filled whatever the validity flags say, and undefined API
			// values collapse to defaults: alignment type Undefined becomes Free, label alignment
			// Undefined becomes TopLeft, and visibility Undefined becomes Invisible.
			clf.Position = new LabelPosition();
			clf.Position.PositionType = ToShared(apiCLF.LabelAlignmentType);
			clf.Position.OuterAlignment = ToContentAlignment(apiCLF.LabelAlignment);
			// The column alignment comes back in the middle row, so Right becomes MiddleRight.
			clf.Position.InnerAlignment = ToContentAlignment(apiCLF.ColumnAlignment);
			clf.Position.Angle = apiCLF.Angle;			
			clf.Position.Visibility = ToShared(apiCLF.Visibility);
			
			return clf;
		}

		internal static AttributeSizingMode ToApi(SymeLor.GeoMarketing.Interfaces.SizeStaggerType staggerType)
		{
			// The names do not line up. In the API, Staggered is Equal, Constant is Scaled, None
			// is RangeDefined and UseIndividual is LayerDefined. Any other value becomes
			// Undefined.
			switch(staggerType)
			{
				case SymeLor.GeoMarketing.Interfaces.SizeStaggerType.Staggered:
					return AttributeSizingMode.Equal;
				case SymeLor.GeoMarketing.Interfaces.SizeStaggerType.Constant:
					return AttributeSizingMode.Scaled;
				case SymeLor.GeoMarketing.Interfaces.SizeStaggerType.None:
					return AttributeSizingMode.RangeDefined;
				case SymeLor.GeoMarketing.Interfaces.SizeStaggerType.UseIndividual:
					return AttributeSizingMode.LayerDefined;
				default:
					return AttributeSizingMode.Undefined;
			}
		}

		internal static SymeLor.GeoMarketing.Interfaces.SizeStaggerType ToInterfaces(AttributeSizingMode mode)
		{
			switch(mode)
			{
				// Undefined gives None, the same as RangeDefined, so an Undefined sizing mode
				// comes back from ToApi as RangeDefined.
				case AttributeSizingMode.Undefined:
					return SymeLor.GeoMarketing.Interfaces.SizeStaggerType.None;
				// Range defined sizes come from the ranges themselves, so the backend changes no
				// size (None); layer defined sizes come from the layer's values (UseIndividual).
				case AttributeSizingMode.Equal:
					return SymeLor.GeoMarketing.Interfaces.SizeStaggerType.Staggered;
				case AttributeSizingMode.Scaled:
					return SymeLor.GeoMarketing.Interfaces.SizeStaggerType.Constant;
				case AttributeSizingMode.RangeDefined:
					return SymeLor.GeoMarketing.Interfaces.SizeStaggerType.None;
				case AttributeSizingMode.LayerDefined:
					return SymeLor.GeoMarketing.Interfaces.SizeStaggerType.UseIndividual;
				default:
					return SymeLor.GeoMarketing.Interfaces.SizeStaggerType.None;
			}
		}

		internal static LabelAlignment ToLabelAlignment(ContentAlignment ca)
		{
			// Each of the nine single ContentAlignment positions maps to the LabelAlignment of the
			// same name. Anything else, such as combined flags, becomes Undefined.
			switch(ca)
			{
				case ContentAlignment.BottomCenter:
					return LabelAlignment.BottomCenter;
				case ContentAlignment.BottomLeft:
					return LabelAlignment.BottomLeft;
				case ContentAlignment.BottomRight:
					return LabelAlignment.BottomRight;
				case ContentAlignment.MiddleCenter:
					return LabelAlignment.MiddleCenter;
				case ContentAlignment.MiddleLeft:
					return LabelAlignment.MiddleLeft;
				case ContentAlignment.MiddleRight:
					return LabelAlignment.MiddleRight;
				case ContentAlignment.TopCenter:
					return LabelAlignment.TopCenter;
				case ContentAlignment.TopLeft:
					return LabelAlignment.TopLeft;
				case ContentAlignment.TopRight:
					return LabelAlignment.TopRight;
				default:
					return LabelAlignment.Undefined;
			}
		}

		internal static ContentAlignment ToContentAlignment(LabelAlignment la)
		{
			switch(la)
			{
				// Undefined and unlisted values become TopLeft, so a round trip turns an undefined
				// alignment into TopLeft.
				case LabelAlignment.Undefined:
					return ContentAlignment.TopLeft;
				case LabelAlignment.TopLeft:
					return ContentAlignment.TopLeft;
				case LabelAlignment.MiddleLeft:
					return ContentAlignment.MiddleLeft;
				case LabelAlignment.BottomLeft:
					return ContentAlignment.BottomLeft;
				case LabelAlignment.TopCenter:
					return ContentAlignment.TopCenter;
				case LabelAlignment.MiddleCenter:
					return ContentAlignment.MiddleCenter;
				case LabelAlignment.BottomCenter:
					return ContentAlignment.BottomCenter;
				case LabelAlignment.TopRight:
					return ContentAlignment.TopRight;
				case LabelAlignment.MiddleRight:
					return ContentAlignment.MiddleRight;
				case LabelAlignment.BottomRight:
					return ContentAlignment.BottomRight;
				default:
					return ContentAlignment.TopLeft;
			}
		}

		internal static string ToApiColumnKey(int key)
		{
			// Column keys travel as the decimal text of the backend integer, so 42 becomes "42".
			// ToBackendColumnKey parses them back.
			return key.ToString();
		}

		internal static int ToBackendColumnKey(string key)
		{
			int internalKey;
			// A null key is caught before parsing, and any text StringToInteger rejects also fails
			// this test. So "12" gives 12, while "abc" or null gives int.MinValue.
			if(key == null || !SymeLor.GeoMarketing.Shared.Tools.StringToInteger(key, out internalKey))
			{
				// Parsing this literal gives int.MinValue, the value used for keys that cannot be
				// read.
				return int.Parse("-2147483648");
			}
			return internalKey;
		}

		internal static string ToApiMapLayerKey(int key)
		{
			// Map layer keys use the same text form as column keys.
			return key.ToString();
		}
		internal static int ToBackendMapLayerKey(string key)
		{
			int internalKey;
			// Unlike ToBackendColumnKey, there is no separate null test here, so a null key is
			// passed to StringToInteger as it is.
			if(!SymeLor.GeoMarketing.Shared.Tools.StringToInteger(key, out internalKey))
			{
				return int.Parse("-2147483648");
			}
			return internalKey;
		}

		internal static string ToApiLayoutElementKey(int key)
		{
			// Layout element keys use the same decimal text form as column and map layer keys.
			return key.ToString();
		}
		
		internal static int ToBackendLayoutElementKey(string key)
		{
			int internalKey;
			// Follows the same parsing rule as ToBackendMapLayerKey, with int.MinValue for text
			// that cannot be read.
			if(!SymeLor.GeoMarketing.Shared.Tools.StringToInteger(key, out internalKey))
			{
				return int.Parse("-2147483648");
			}
			return internalKey;
		}

		internal static SymeLor.GeoMarketing.Interfaces.ChartDescription ToInterfaces(ChartDescription cd, Shared.SizeFixationType sizeFixation)
		{
			// Converts an API chart description to the backend form. The size fixation comes from
			// the caller, not from cd.
			SymeLor.GeoMarketing.Interfaces.ChartDescription icd = new SymeLor.GeoMarketing.Interfaces.ChartDescription();
			// Uses the name based mapping, so a chart type the backend cannot name throws
			// RegioApplicationException here, before any other field is set.
			icd.Type = ToInterfaces(cd.Type);
			icd.ColumnIDs = new int[cd.ColumnKeys.Length];
			for(int i=0; i<icd.ColumnIDs.Length; i++)
			{
				// Null or unparsable column keys become int.MinValue, and the ID array keeps the
				// key order.
				icd.ColumnIDs[i] = ToBackendColumnKey(cd.ColumnKeys[i]);
			}
			// Null brush or symbol arrays stay null in the backend description. Arrays that are
			// present are converted element by element to internal brushes and symbols.
			if(cd.Brushes != null)
			{
				icd.Brushes = new BrushDescription[cd.Brushes.Length];
				for(int i=0; i<icd.Brushes.Length; i++)
				{
					icd.Brushes[i] = cd.Brushes[i].InternalBrush;
				}
			}
			else
			{
				icd.Brushes = null;
			}
			if(cd.Symbols != null)
			{
				icd.Symbols = new SymbolDescription[cd.Symbols.Length];
				for(int i=0; i<icd.Symbols.Length; i++)
				{
					icd.Symbols[i] = cd.Symbols[i].InternalSymbol;
				}
			}
			else
			{
				icd.Symbols = null;
			}
			icd.MaximumChartSize = cd.MaximumChartSize;
			icd.SizeFixation = sizeFixation;
			icd.CompareType = ToInterfaces(cd.CompareType);
			icd.UnitsPerCube = cd.UnitsPerCube;
			icd.Alignment = cd.Alignment;
			icd.FaceDirection = ToInterfaces(cd.FaceDirection);
			icd.LabelType = ToInterfaces(cd.LabelType);
			icd.LabelPosition = ToInterfaces(cd.LabelPosition);
			// A null object name column key becomes int.MinValue.
			icd.ObjectNameColumnID = ToBackendColumnKey(cd.ObjectNameColumnKey);
			icd.XAxisLabelType = ToInterfaces(cd.XAxisLabelType);
			icd.SingleObjects = cd.SingleObjects;
			// A null label font is replaced by FontDescription.CreateDefault, so the backend
			// always receives a font.
			if(cd.LabelFont == null)
			{
				icd.LabelFont = FontDescription.CreateDefault();
			}
			else
			{
				icd.LabelFont = cd.LabelFont.InternalFont;
			}
			icd.DrawBase = cd.DrawBase;
			icd.DrawYAxis = cd.DrawYAxis;
			icd.ExplosionFactor = cd.ExplosionFactor;
			// When the API has no captions, ColumnCaptions keeps the value the new backend
			// description was created with. Otherwise the strings are copied into a new array.
			if(cd.LegendColumnCaptions != null)
			{
				icd.ColumnCaptions = new string[cd.LegendColumnCaptions.Length];
				for(int i=0; i<cd.LegendColumnCaptions.Length; i++)
				{
					icd.ColumnCaptions[i] = cd.LegendColumnCaptions[i];
				}
			}
			return icd;
		}

		internal static ChartDescription ToApi(SymeLor.GeoMarketing.Interfaces.ChartDescription icd, Project project)
		{
			// The reverse conversion. The project is needed to build each RgSymbol.
			ChartDescription cd = new ChartDescription();
			cd.Type = ToApi(icd.Type);
			cd.ColumnKeys = new string[icd.ColumnIDs.Length];
			for(int i=0; i<cd.ColumnKeys.Length; i++)
			{
				cd.ColumnKeys[i] = ToApiColumnKey(icd.ColumnIDs[i]);
			}
			// Here the brush and symbol arrays are read without null checks, so the backend
			// description must contain both arrays.
			cd.Brushes = new RgBrush[icd.Brushes.Length];
			for(int i=0; i<cd.Brushes.Length; i++)
			{
				cd.Brushes[i] = new RgBrush(icd.Brushes[i]);
			}
			cd.Symbols = new RgSymbol[icd.Symbols.Length];
			for(int i=0; i<cd.Symbols.Length; i++)
			{
				// Passing the element by ref lets the RgSymbol constructor write back into the
				// slot of the backend description's array.
				cd.Symbols[i] = new RgSymbol(project, ref icd.Symbols[i]);
			}
			cd.MaximumChartSize = icd.MaximumChartSize;
			cd.CompareType = ToApi(icd.CompareType);
			cd.UnitsPerCube = icd.UnitsPerCube;
			cd.Alignment = icd.Alignment;
			cd.FaceDirection = ToApi(icd.FaceDirection);
			cd.LabelType = ToApi(icd.LabelType);
			cd.LabelPosition = ToApi(icd.LabelPosition);
			cd.LabelFont = new RgFont(icd.LabelFont);
			cd.DrawBase = icd.DrawBase;
			cd.DrawYAxis = icd.DrawYAxis;
			cd.ExplosionFactor = icd.ExplosionFactor;
			cd.ObjectNameColumnKey = ToApiColumnKey(icd.ObjectNameColumnID);
			cd.XAxisLabelType = ToApi(icd.XAxisLabelType);
			cd.SingleObjects = icd.SingleObjects;
			// Captions are copied only when the backend description has them, and otherwise
			// LegendColumnCaptions keeps its initial value.
			if(icd.ColumnCaptions != null)
			{
				cd.LegendColumnCaptions = new string[icd.ColumnCaptions.Length];
				for(int i=0; i<icd.ColumnCaptions.Length; i++)
				{
					cd.LegendColumnCaptions[i] = icd.ColumnCaptions[i];
				}
			}
			return cd;
		}

		internal static MapLayerSettingsSaveLoadFlags ToApi(SymeLor.GeoMarketing.Interfaces.DefaultSaveLoadFlags flags)
		{
			// Flag enums are cast bit for bit, so combined flags pass through as long as both
			// enums keep the same bit values.
			return (MapLayerSettingsSaveLoadFlags) flags;
		}

		internal static SymeLor.GeoMarketing.Interfaces.DefaultSaveLoadFlags ToInterfaces(MapLayerSettingsSaveLoadFlags flags)
		{
			return (SymeLor.GeoMarketing.Interfaces.DefaultSaveLoadFlags) flags;
		}

        /// <summary>
        /// Converts the given API type to the internal one.
        /// </summary>
        /// <param name="isochronesLayerData">API type.</param>
        /// <returns>Internal type.</returns>
		internal static SymeLor.GeoMarketing.Interfaces.IsochronesLayerData ToInterfaces(IsochronesLayerData isochronesLayerData)
		{
			// Each column ID is read with int.Parse. Unlike ToBackendColumnKey, a null ID throws
			// ArgumentNullException and a non-numeric one throws FormatException, instead of
			// becoming int.MinValue. LayerKey is copied unchanged.
			return new SymeLor.GeoMarketing.Interfaces.IsochronesLayerData()
			{
				DataSourceColumnID = int.Parse(isochronesLayerData.DataSourceColumnID),
				DataTargetColumnID = int.Parse(isochronesLayerData.DataTargetColumnID),
				DefaultSpeed = isochronesLayerData.DefaultSpeed,
				DistanceTargetColumnID = int.Parse(isochronesLayerData.DistanceTargetColumnID),
				LayerKey = isochronesLayerData.LayerKey,
				LocationTargetColumnID = int.Parse(isochronesLayerData.LocationTargetColumnID),
				SnapLocations = isochronesLayerData.SnapLocations,
				SpeedColumnID = int.Parse(isochronesLayerData.SpeedColumnID),
				ZoneTargetColumnID = int.Parse(isochronesLayerData.ZoneTargetColumnID),
				EndLevelColumnID = int.Parse(isochronesLayerData.EndLevelColumnID),
				StartLevelColumnID = int.Parse(isochronesLayerData.StartLevelColumnID),
				OneWayColumnID = int.Parse(isochronesLayerData.OneWayColumnID)
			};
		}

        /// <summary>
        /// Converts the given internal type to the API type.
        /// </summary>
        /// <param name="isochronesLayerData">Internal type.</param>
        /// <returns>API type.</returns>
        internal static IsochronesLayerData ToApi(SymeLor.GeoMarketing.Interfaces.IsochronesLayerData isochronesLayerData)
		{
			// The reverse writes each backend column ID as decimal text, which int.Parse in
			// ToInterfaces(IsochronesLayerData) reads back.
			return new IsochronesLayerData()
			{
				DataSourceColumnID = isochronesLayerData.DataSourceColumnID.ToString(),
				DataTargetColumnID = isochronesLayerData.DataTargetColumnID.ToString(),
				DefaultSpeed = isochronesLayerData.DefaultSpeed,
				DistanceTargetColumnID = isochronesLayerData.DistanceTargetColumnID.ToString(),
				LayerKey = isochronesLayerData.LayerKey,
				LocationTargetColumnID = isochronesLayerData.LocationTargetColumnID.ToString(),
				SnapLocations = isochronesLayerData.SnapLocations,
				SpeedColumnID = isochronesLayerData.SpeedColumnID.ToString(),
				ZoneTargetColumnID = isochronesLayerData.ZoneTargetColumnID.ToString(),
				EndLevelColumnID = isochronesLayerData.EndLevelColumnID.ToString(),
				StartLevelColumnID = isochronesLayerData.StartLevelColumnID.ToString(),
				OneWayColumnID = isochronesLayerData.OneWayColumnID.ToString()
			};
		}

        /// <summary>
        /// Converts the given internal type to the API type.
        /// </summary>
        /// <param name="matrixSettings">Internal type.</param>
        /// <param name="routingProviders">API types.</param>
        /// <returns>API type.</returns>
        internal static DistanceMatrixSettings ToApi(SymeLor.GeoMarketing.Interfaces.DistanceMatrixSettings matrixSettings, SymeLor.GeoMarketing.Api.Routing.IRoutingProvider[] routingProviders)
		{
			// Starts from DistanceMatrixSettings.CreateDefault and overwrites the fields it
			// copies. Column IDs become text keys through ToApiColumnKey.
			DistanceMatrixSettings ms = DistanceMatrixSettings.CreateDefault();
			ms.DependentDistanceColumnKey = ToApiColumnKey(matrixSettings.DependentDistanceColumnId);
			ms.DependentTableName = matrixSettings.DependentTableName;
			ms.ExcelPath = matrixSettings.ExcelPath;
			ms.ExportExcel = matrixSettings.ExportExcel;
			ms.ExportPdf = matrixSettings.ExportPdf;
			ms.ExportCSVMatrix = matrixSettings.ExportCSVMatrix;
			ms.ExportCSVList = matrixSettings.ExportCSVList;
			ms.FastestRoutes = matrixSettings.FastestRoutes;
			// The names shift between the two sides: the backend's Base is the API's Location, and
			// the backend's Location is the API's Customer. This applies to the matching column,
			// the name column and the layer key.
			ms.MatchingColumnKeyLocation = ToApiColumnKey(matrixSettings.MatchingColumnIdBase);
			ms.MatchingColumnKeyCustomer = ToApiColumnKey(matrixSettings.MatchingColumnIdLocation);
			ms.OnlyNearestTarget = (bool) matrixSettings.OnlyNearestTarget;
			ms.OptimizedDistanceColumnKey = ToApiColumnKey(matrixSettings.OptimizedDistanceColumnId);
			ms.OptimizedTableName = matrixSettings.OptimizedTableName;
			ms.PdfPath = matrixSettings.PdfPath;
			ms.CSVPath = matrixSettings.CSVPath;
			ms.PdfReportName = matrixSettings.PdfReportName;
			ms.ResultLayerKey = matrixSettings.ResultLayerKey;
			ms.RoutingLimit = matrixSettings.RoutingLimit;
			ms.LocationNameColumnKey = ToApiColumnKey(matrixSettings.BaseNameColumnId);
			ms.SpeedProfile = matrixSettings.SpeedProfile;
			ms.CustomerLayerKey = matrixSettings.LocationLayerKey;
			ms.CustomerNameColumnKey = ToApiColumnKey(matrixSettings.LocationNameColumnId);
			ms.UseAirLineDistance = matrixSettings.UseAirLineDistance;
			ms.ExportLengthUnit = ToApi(matrixSettings.ExportLengthUnit);
			ms.ExportLengthUnitStrings = matrixSettings.ExportLengthUnitStrings;
			// The provider array gets one slot per routing index, in the same order.
			ms.RoutingProviders = new SymeLor.GeoMarketing.Api.Routing.IRoutingProvider[matrixSettings.RoutingIndices.Length];
			ms.OnlySelected = matrixSettings.OnlySelected;
			ms.DrawRoutedLines = matrixSettings.DrawRoutedLines;
			ms.CreationText = matrixSettings.CreationText;
			ms.PageNumberingString = matrixSettings.PageNumberingString;
			ms.UseTriangulation = matrixSettings.UseTriangulation;
			ms.PdfColumnNumberPerTable = matrixSettings.PdfColumnNumberPerTable; 
			// For each backend routing index, the first provider whose InternalRouter compares
			// equal with == is used. An index that no provider matches leaves its slot null.
			for(int i=0;i<matrixSettings.RoutingIndices.Length;i++)
			{
				for(int j=0;j<routingProviders.Length;j++)
				{
					if(routingProviders[j].InternalRouter == matrixSettings.RoutingIndices[i])
					{
						ms.RoutingProviders[i] = routingProviders[j];
						break;
					}
				}
			}
			ms.IsNewLayer = matrixSettings.IsNewLayer;
			return ms;
		}

        /// <summary>
        /// Converts the given API type to the internal one.
        /// </summary>
        /// <param name="matrixSettings">API type.</param>
        /// <param name="rs">Additional routing settings.</param>
        /// <returns>Internal type.</returns>
        internal static SymeLor.GeoMarketing.Interfaces.DistanceMatrixSettings ToInterfaces(DistanceMatrixSettings matrixSettings, RoutingSettings rs)
		{
			SymeLor.GeoMarketing.Interfaces.DistanceMatrixSettings ms;
			// The reverse conversion. Column keys go through ToBackendColumnKey, so unreadable
			// ones become int.MinValue.
			ms = new SymeLor.GeoMarketing.Interfaces.DistanceMatrixSettings();
			ms.DependentDistanceColumnId = ToBackendColumnKey(matrixSettings.DependentDistanceColumnKey);
			ms.DependentTableName = matrixSettings.DependentTableName;
			ms.ExcelPath = matrixSettings.ExcelPath;
			ms.ExportExcel = matrixSettings.ExportExcel;
			ms.ExportPdf = matrixSettings.ExportPdf;
			ms.ExportCSVMatrix = matrixSettings.ExportCSVMatrix;
			ms.ExportCSVList = matrixSettings.ExportCSVList;
			ms.FastestRoutes = matrixSettings.FastestRoutes;
			ms.MatchingColumnIdBase = ToBackendColumnKey(matrixSettings.MatchingColumnKeyLocation);
			ms.MatchingColumnIdLocation = ToBackendColumnKey(matrixSettings.MatchingColumnKeyCustomer);
			ms.OnlyNearestTarget = matrixSettings.OnlyNearestTarget;
			ms.OptimizedDistanceColumnId = ToBackendColumnKey(matrixSettings.OptimizedDistanceColumnKey);
			ms.OptimizedTableName = matrixSettings.OptimizedTableName;
			ms.PdfPath = matrixSettings.PdfPath;
			ms.CSVPath = matrixSettings.CSVPath;
			ms.PdfReportName = matrixSettings.PdfReportName;
			ms.PdfColumnNumberPerTable = matrixSettings.PdfColumnNumberPerTable;
			ms.ResultLayerKey = matrixSettings.ResultLayerKey;
			ms.RoutingLimit = matrixSettings.RoutingLimit;
			// The API's location name column goes back to the backend's BaseNameColumnId, and the
			// customer keys go back to the Location fields.
			ms.BaseNameColumnId = ToBackendColumnKey(matrixSettings.LocationNameColumnKey);
			ms.SpeedProfile = matrixSettings.SpeedProfile;
			ms.LocationLayerKey = matrixSettings.CustomerLayerKey;
			ms.LocationNameColumnId = ToBackendColumnKey(matrixSettings.CustomerNameColumnKey);
			ms.UseAirLineDistance = matrixSettings.UseAirLineDistance;
			ms.ExportLengthUnit = ToShared(matrixSettings.ExportLengthUnit);
			ms.ExportLengthUnitStrings = matrixSettings.ExportLengthUnitStrings;
			ms.OnlySelected = matrixSettings.OnlySelected;
			ms.DrawRoutedLines = matrixSettings.DrawRoutedLines;
			// The routing indices are taken from each provider's InternalRouter in order, so a
			// null slot in RoutingProviders throws NullReferenceException in the loop below.
			ms.RoutingIndices = new SymeLor.GeoMarketing.Interfaces.IRoutingIndex[matrixSettings.RoutingProviders.Length];
			ms.CreationText = matrixSettings.CreationText;
			ms.PageNumberingString = matrixSettings.PageNumberingString;
			ms.UseTriangulation = matrixSettings.UseTriangulation;
			for(int i=0;i<matrixSettings.RoutingProviders.Length;i++)
			{
				ms.RoutingIndices[i] = matrixSettings.RoutingProviders[i].InternalRouter;
			}
			ms.IsNewLayer = matrixSettings.IsNewLayer;
			// These four snap and isochrone values come from rs, not from matrixSettings.
			ms.AddSnapDistance = rs.AddSnapDistance;
			ms.IsochronDirection = rs.IsochronDirection;
			ms.MaxSnapDistance = rs.MaxSnapDistance;
			ms.MaxStreetSnapDistance = rs.MaxStreetSnapDistance;
			return ms;
		}

        internal static SymeLor.GeoMarketing.Interfaces.HuffParameters ToInterfaces(HuffParameters huffParams)
        {
            // Builds backend Huff parameters. Columns, projection and project are unwrapped to
            // their internal objects, and each display name is fetched from the string table, some
            // formatted with the scenario name or the potential column's name.
            SymeLor.GeoMarketing.Interfaces.HuffParameters hp = new SymeLor.GeoMarketing.Interfaces.HuffParameters();
            SymeLor.GeoMarketing.Interfaces.IColumn[] cols = new SymeLor.GeoMarketing.Interfaces.IColumn[huffParams.AbsoluteColumns.Length];
            for (int i = 0; i < huffParams.AbsoluteColumns.Length; i++)
            {
                // The internal columns keep the order of AbsoluteColumns, and a null entry throws
                // here.
                cols[i] = huffParams.AbsoluteColumns[i].InternalColumn;
            }
            hp.AbsoluteColumns = cols;
            // PotentialColumn is read here and further down without a null check, so it must be
            // set.
            hp.AllocatedPotentialString = RegioApplication.StringTable.Get("Huff_AllocatedPotentialColumnString", huffParams.PotentialColumn.Name);
            hp.AllocationLayerName = RegioApplication.StringTable.Get("Huff_AllocationLayerName");
            // The attraction and competition columns are optional and are passed on as null when
            // absent.
            if (huffParams.AttractionColumn != null)
            {
                hp.AttractionColumn = huffParams.AttractionColumn.InternalColumn;
            }
            else
            {
                hp.AttractionColumn = null;
            }
            hp.CalculationMethod = huffParams.CalculationMethod;
            hp.ClosingLocationIndices = huffParams.ClosingLocationIndices;
            hp.ClosingLocationsLayerName = RegioApplication.StringTable.Get("Huff_ClosingLocationLayerName");
            hp.Colors = huffParams.Colors;
            if (huffParams.CompetitionColumn == null)
            {
                hp.CompetitionColumn = null;
            }
            else
            {
                hp.CompetitionColumn = huffParams.CompetitionColumn.InternalColumn;
            }
            hp.CompletePotentialString = RegioApplication.StringTable.Get("Huff_CompletePotentialColumnString", huffParams.PotentialColumn.Name);
            hp.CoverageColumnName = RegioApplication.StringTable.Get("Huff_Coverage");
            hp.CoverageLayerName = RegioApplication.StringTable.Get("Huff_CoverageLayerName", huffParams.ScenarioName);
            hp.DistanceColumnName = RegioApplication.StringTable.Get("Huff_DistanceText");
            hp.DistanceUnitString = huffParams.DistanceUnitString;
            hp.Factor = huffParams.Factor;
            hp.FolderName = RegioApplication.StringTable.Get("Huff_Foldername", huffParams.ScenarioName);
            hp.From = RegioApplication.StringTable.Get("Huff_Report_From");
            hp.FunctionType = huffParams.FunctionType;
            hp.GeoLengthUnit = ToShared(huffParams.GeoLengthUnit);
            hp.Lambda = huffParams.Lambda;
            hp.MarketShareLayerName = RegioApplication.StringTable.Get("Huff_MarketShareLayerName", huffParams.ScenarioName);
            hp.MarketShareChangesColumnName = RegioApplication.StringTable.Get("Huff_MarketShareChangesColumnName");
            hp.MarketShareColumnName = RegioApplication.StringTable.Get("Huff_MarketShare");
            hp.MarketShareChangesTo = RegioApplication.StringTable.Get("Huff_MarketShareChangesTo");
            hp.NegatedNettoChangesColumnName = RegioApplication.StringTable.Get("Huff_NegatedNettoChangesColumnName", huffParams.PotentialColumn.Name);
            hp.NettoChangesLayerName = RegioApplication.StringTable.Get("Huff_NettoChangesLayerName");
            hp.NettoChangesColumnName = RegioApplication.StringTable.Get("Huff_NettoChangesColumnName", huffParams.PotentialColumn.Name);
            hp.NewLocations = huffParams.NewLocations;
            hp.NewLocationsLayerName = RegioApplication.StringTable.Get("Huff_NewLocationLayerName");
            hp.OwnerColumnName = RegioApplication.StringTable.Get("Huff_ZoneOwnerColumnName");
            hp.OwnLocationsString = huffParams.OwnLocationsString;
            hp.PotentialColumn = huffParams.PotentialColumn.InternalColumn;
            hp.ProbabilityString = RegioApplication.StringTable.Get("Huff_ProbabilityColumnString");
            hp.Projection = huffParams.Projection.InternalProjection;
            hp.ReallocationSourceLayerName = RegioApplication.StringTable.Get("Huff_ReallocationSourceLayerName");
            hp.ReallocationTargetLayerName = RegioApplication.StringTable.Get("Huff_ReallocationTargetLayerName");
            hp.ReferenceProject = huffParams.ReferenceProject.InternalProject;
            hp.RepresentationType = huffParams.RepresentationType;
            // The route coupling index is looked up by key in the project of the potential
            // column's layer, not in ReferenceProject. If the stored object is not an
            // IRouteCouplingIndex, the cast throws InvalidCastException.
            hp.RouteCouplingIndex = (IRouteCouplingIndex)huffParams.PotentialColumn.Layer.Project.InternalProject.RouteCouplingIndices.GetByKey(huffParams.RouteCouplingKey);
            // Without a speed profile, the routing limit is treated as a distance in
            // huffParams.GeoLengthUnit and converted to kilometres before the float cast. With a
            // profile, the limit is passed on unchanged.
            if (huffParams.SpeedProfile == null)
            {
                hp.RoutingLimit = (float)ConvertDistanceUnits(huffParams.RoutingLimit, huffParams.GeoLengthUnit, GeoLengthUnit.Kilometer);
            }
            else
            {
                hp.RoutingLimit = huffParams.RoutingLimit;
            }
            hp.SalesZonesLayerName = RegioApplication.StringTable.Get("Huff_SalesPotentialZones", huffParams.ScenarioName);
            hp.SourceNameColumn = huffParams.SourceNameColumn.InternalColumn;
            hp.SpeedProfile = huffParams.SpeedProfile;
            hp.To = RegioApplication.StringTable.Get("Huff_Report_To");
            hp.Total = RegioApplication.StringTable.Get("Huff_total");
            hp.PotentialLossToMarket = RegioApplication.StringTable.Get("Huff_WhatIfScenario_PotentialLossToMarket");
            hp.PotentialWinFromMarket = RegioApplication.StringTable.Get("Huff_WhatIfScenario_PotentialWinToMarket");
            // The unchanged locations layer uses the caller's LocationsLayerName instead of a
            // string table entry.
            hp.UnchangedLocationsLayerName = huffParams.LocationsLayerName;
            hp.ZoneAround = RegioApplication.StringTable.Get("Huff_zoneAround");
            hp.ZonesAround = RegioApplication.StringTable.Get("Huff_zonesAround");
            return hp;
        }

        internal static TextElementCategory ToApiTextElementCategory(int category)
        {
            // The integer is compared with the TextElementCategoryInternal members cast to int,
            // and any integer outside those seven gives Standard.
            switch (category)
            {
                case (int)TextElementCategoryInternal.Unknown:
                    return TextElementCategory.Unknown;
                case (int)TextElementCategoryInternal.Standard:
                    return TextElementCategory.Standard;
                case (int)TextElementCategoryInternal.Heading1:
                    return TextElementCategory.Heading1;
                case (int)TextElementCategoryInternal.Heading2:
                    return TextElementCategory.Heading2;
                case (int)TextElementCategoryInternal.Heading3:
                    return TextElementCategory.Heading3;
                case (int)TextElementCategoryInternal.Heading4:
                    return TextElementCategory.Heading4;
                case (int)TextElementCategoryInternal.Heading5:
                    return TextElementCategory.Heading5;
                default:
                    return TextElementCategory.Standard;
            }
        }

		internal static int ToBackendTextElementCategory(TextElementCategory category)
		{
			// Unknown and unlisted categories map to Standard, so Unknown does not survive a round
			// trip through ToApiTextElementCategory.
			switch(category)
			{
                case TextElementCategory.Unknown:
                    return (int)TextElementCategoryInternal.Standard;
                case TextElementCategory.Standard:
                    return (int)TextElementCategoryInternal.Standard;
                case TextElementCategory.Heading1:
                    return (int)TextElementCategoryInternal.Heading1;
                case TextElementCategory.Heading2:
                    return (int)TextElementCategoryInternal.Heading2;
                case TextElementCategory.Heading3:
                    return (int)TextElementCategoryInternal.Heading3;
                case TextElementCategory.Heading4:
                    return (int)TextElementCategoryInternal.Heading4;
                case TextElementCategory.Heading5:
                    return (int)TextElementCategoryInternal.Heading5;
                default:
                    return (int)TextElementCategoryInternal.Standard;
            }
		}

		/// <summary>
		/// The character class lists the double quote, slash, backslash, square brackets, colon,
		/// semicolon, equals sign, comma, angle brackets, pipe, asterisk and question mark, each
		/// escaped with a backslash. It is a static field initializer, so it runs before
		/// GetSafeFilename first reads it even though it is declared last.
		/// </summary>
		private static Regex SPECIALCHARS = new Regex(@"[\""\/\\\[\]\:\;\=\,\>\<\|\*\?]");

    }
}
