/*
 * Holds the fonts, colors, sizes, page margins and Huff map symbols used to lay out reports, and
 * fills all of them with defaults in the constructor. The private Load reads a flat XML file of
 * Setting elements, each identified by its "key" attribute. It is fed either the user's file or a
 * default file, and applies each known key to its backing field. Save writes the same layout back,
 * and each key it writes here has a matching case in Load. Huff-related properties ask
 * FeatureManager on every access and throw when the feature is off, while Load, Save and Clone
 * work on the backing fields directly. Keys that Load does not match go to LoadStyle, and
 * SaveStyles, InitStyles and CloneStylesTo take part in saving, construction and cloning.
 */
using System;
using System.Drawing;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Globalization;
using System.Text;
using System.Windows.Forms;

using System.Drawing.Text;

using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Api
{
	public partial class ReportSettings : ICloneable
	{
		#region private variables
		/// <summary>
		/// Load sets this to _CodeVersion whenever it reads a Version setting with a non-empty
		/// value, whether or not the versions matched. Clone copies it, and operator == does not
		/// compare it.
		/// </summary>
		private int _Version = 0;
		/// <summary>
		/// The settings format version that Save writes into the Version setting. Load compares the
		/// file's Version with it, and on a mismatch stops reading after that entry, so every later
		/// entry in the file keeps its current value.
		/// </summary>
		private int _CodeVersion = 2;

		/// <summary>
		/// Legend colors start transparent. Save writes them as HTML color strings with
		/// ColorTranslator.ToHtml, and Load reads them back with FromHtml.
		/// </summary>
		private Color _ChartLegendBackground = Color.Transparent;
		private Color _ChartLegendBorder = Color.Transparent;

		/// <summary>
		/// Default sizes in whole units. Each size is stored in the file as separate integer width
		/// and height attributes, and operator == compares the whole Size.
		/// </summary>
		private Size _MapSize    = new Size(180,140);
		private Size _ChartSize  = new Size(180,100);

		#region huff
		/// <summary>
		/// Symbol for Huff stores that have no more specific symbol. The constructor replaces this
		/// null with a gray HuffStar symbol, and operator == and Clone both dereference it, so it
		/// must stay non-null.
		/// </summary>
		private RgSymbol _HuffSymbol = null;

		/// <summary>
		/// the symbol to be used to show new stores
		/// </summary>
		private RgSymbol _HuffSymbolNew = null;

		/// <summary>
		/// the symbol to be used to show closed stores
		/// </summary>
		private RgSymbol _HuffSymbolClosed = null;

		/// <summary>
		/// the font to be used for huff map location descriptions (name, habit). We
		/// define this in parallel to the map symbol because user may want to change this seperately
		/// </summary>
		private RgFont _HuffLocationFont = null;

		/// <summary>
		/// the font to be used for huff map location descriptions (name, habit) for newly imported locations. 
		/// We define this in parallel to the map symbol because user may want to change this seperately
		/// </summary>
		private RgFont _HuffLocationFontNew = null;

		/// <summary>
		/// the font to be used for huff map location descriptions (name, habit) for closed locations. 
		/// We define this in parallel to the map symbol because user may want to change this seperately
		/// </summary>
		private RgFont _HuffLocationFontClosed = null;

		/// <summary>
		/// the colors to be used for huff map for supply rate coloring. the user may define up to 3 distinct colors
		/// </summary>
		private Color _HuffSupplyRateColor1 = Color.FromArgb(215, 220, 188);

		/// <summary>
		/// the colors to be used for huff map for supply rate coloring. the user may define up to 3 distinct colors
		/// </summary>
		private Color _HuffSupplyRateColor2 = Color.FromArgb(174, 185, 89);

		/// <summary>
		/// the colors to be used for huff map for supply rate coloring. the user may define up to 3 distinct colors
		/// </summary>
		private Color _HuffSupplyRateColor3 = Color.FromArgb(117, 128, 0);

		/// <summary>
		/// the colors to be used for huff map for supply rate coloring. true of the colors in the color ramp should be reverted
		/// </summary>
        private bool _HuffSupplyRateColorRampReverse = false;

        /// <summary>
        /// the colors to be used for huff map for supply rate coloring. true of the colors in the color ramp should be reverted
        /// </summary>
        public bool HuffSupplyRateColorRampReverse
        {
            get
            {
                // Every Huff accessor in this class asks FeatureManager on each call. Reading or
                // writing any of them throws NotSupportedException when Huff is not available,
                // even when Load has already put a value into the backing field.
                if (FeatureManager.SupportsFeature("Huff"))
                    return _HuffSupplyRateColorRampReverse;
                else
                    throw new NotSupportedException("Huff not supported");
            }
            set
            {
                // The setter is gated the same way, so without Huff support a caller cannot change
                // the value. Code that must run either way checks SupportsFeature first, as
                // operator == does.
                if (FeatureManager.SupportsFeature("Huff"))
                    _HuffSupplyRateColorRampReverse = value;
                else
                    throw new NotSupportedException("Huff not supported");
            }
        }

        // nr of colors to be used in Huff legends
        private int _HuffSupplyRateColorCount = 3;

        /// <summary>
        /// the colors to be used for huff map for supply rate coloring. the user may define up to 3 distinct colors
        /// </summary>
        public int HuffSupplyRateColorCount
        {
            get
            {
                // Returns the stored count as is. Only Load limits the range, resetting anything
                // other than 2 or 3 to 3.
                if (FeatureManager.SupportsFeature("Huff"))
                    return _HuffSupplyRateColorCount;
                else
                    throw new NotSupportedException("Huff not supported");
            }
            set
            {
                // Stores any integer without a range check. A value such as 0 or 10 set here is
                // written by Save and then turned back into 3 by the next Load.
                if (FeatureManager.SupportsFeature("Huff"))
                    _HuffSupplyRateColorCount = value;
                else
                    throw new NotSupportedException("Huff not supported");
            }
        }
		/// <summary>
		/// the symbol to be used for "normal" stores (i.e. if no other store-specific symbol is defined)
		/// </summary>
		public RgSymbol HuffSymbol
		{
			get
			{
                // Returns the stored instance itself, so changes made to the returned RgSymbol
                // alter these settings directly. Clone the whole ReportSettings to get independent
                // symbols.
                if (FeatureManager.SupportsFeature("Huff"))
					return _HuffSymbol;
                else
                    throw new NotSupportedException("Huff not supported");
			}
			set
			{
                // Accepts null, in which case Save writes an empty HuffSymbol setting. operator ==
                // and Clone dereference this field and so need it to be set.
                if (FeatureManager.SupportsFeature("Huff"))
					_HuffSymbol = value; 
                else
                    throw new NotSupportedException("Huff not supported");

			}
		}
		/// <summary>
		/// the symbol to be used to show new stores
		/// </summary>
		public RgSymbol HuffSymbolNew
		{
			get
			{
                if (FeatureManager.SupportsFeature("Huff"))
					return _HuffSymbolNew;
                else
                    throw new NotSupportedException("Huff not supported");
			}
			set
			{
                if (FeatureManager.SupportsFeature("Huff"))
					_HuffSymbolNew = value; 
                else
                    throw new NotSupportedException("Huff not supported");
			}
		}
		/// <summary>
		/// the symbol to be used to show closed stores
		/// </summary>
		public RgSymbol HuffSymbolClosed
		{
			get
			{
                if (FeatureManager.SupportsFeature("Huff"))
					return _HuffSymbolClosed;
                else
                    throw new NotSupportedException("Huff not supported");
			}
			set
			{
                if (FeatureManager.SupportsFeature("Huff"))
					_HuffSymbolClosed = value; 
                else
                    throw new NotSupportedException("Huff not supported");
			}
		}
		/// <summary>
		/// the font to be used for huff map location descriptions (name, habit). We
		/// define this in parallel to the map symbol because user may want to change this seperately
		/// </summary>
		public RgFont HuffLocationFont
		{
			get
			{
                if (FeatureManager.SupportsFeature("Huff"))
					return _HuffLocationFont;
                else
                    throw new NotSupportedException("Huff not supported");
			}
			set
			{
                // Like the symbols, the font is stored by reference, so one RgFont assigned to two
                // ReportSettings objects is shared until one of them is cloned.
                if (FeatureManager.SupportsFeature("Huff"))
					_HuffLocationFont = value; 
                else
                    throw new NotSupportedException("Huff not supported");
			}
		}
		/// <summary>
		/// the font to be used for huff map location descriptions (name, habit) for new locations. We
		/// define this in parallel to the map symbol because user may want to change this seperately
		/// </summary>
		public RgFont HuffLocationFontNew
		{
			get
			{
                if (FeatureManager.SupportsFeature("Huff"))
					return _HuffLocationFontNew;
                else
                    throw new NotSupportedException("Huff not supported");
			}
			set
			{
                if (FeatureManager.SupportsFeature("Huff"))
					_HuffLocationFontNew = value; 
                else
                    throw new NotSupportedException("Huff not supported");
			}
		}
		/// <summary>
		/// the font to be used for huff map location descriptions (name, habit) for closed locations. We
		/// define this in parallel to the map symbol because user may want to change this seperately
		/// </summary>
		public RgFont HuffLocationFontClosed
		{
			get
			{
                if (FeatureManager.SupportsFeature("Huff"))
					return _HuffLocationFontClosed;
                else
                    throw new NotSupportedException("Huff not supported");
			}
			set
			{
                if (FeatureManager.SupportsFeature("Huff"))
					_HuffLocationFontClosed = value; 
                else
                    throw new NotSupportedException("Huff not supported");
			}
		}
		/// <summary>
		/// the colors to be used for huff map for supply rate coloring. the user may define up to 3 distinct colors
		/// </summary>
		public Color HuffSupplyRateColor1
		{
			get
			{
                // Returns the first of three supply rate colors, which default to fixed RGB
                // values. Save writes each one as an HTML color string, and Load keeps the current
                // color when the saved value is empty.
                if (FeatureManager.SupportsFeature("Huff"))
					return _HuffSupplyRateColor1;
                else
                    throw new NotSupportedException("Huff not supported");
			}
			set
			{
                if (FeatureManager.SupportsFeature("Huff"))
					_HuffSupplyRateColor1 = value; 
                else
                    throw new NotSupportedException("Huff not supported");
			}
		}
		/// <summary>
		/// the colors to be used for huff map for supply rate coloring. the user may define up to 3 distinct colors
		/// </summary>
		public Color HuffSupplyRateColor2
		{
			get
			{
                if (FeatureManager.SupportsFeature("Huff"))
					return _HuffSupplyRateColor2;
                else
                    throw new NotSupportedException("Huff not supported");
			}
			set
			{
                if (FeatureManager.SupportsFeature("Huff"))
					_HuffSupplyRateColor2 = value; 
                else
                    throw new NotSupportedException("Huff not supported");
			}
		}
		/// <summary>
		/// the colors to be used for huff map for supply rate coloring. the user may define up to 3 distinct colors
		/// </summary>
		public Color HuffSupplyRateColor3
		{
			get
			{
                if (FeatureManager.SupportsFeature("Huff"))
					return _HuffSupplyRateColor3;
                else
                    throw new NotSupportedException("Huff not supported");
			}
			set
			{
                if (FeatureManager.SupportsFeature("Huff"))
					_HuffSupplyRateColor3 = value; 
                else
                    throw new NotSupportedException("Huff not supported");
			}
		}
		#endregion

		/// <summary>
		/// Stored as free text. Neither the setter nor Load checks it against any list of ramp
		/// types, and Load keeps the current value when the saved one is empty.
		/// </summary>
		private string _HuffSupplyRateColorRampType = "CalcRgb";

		/// <summary>
		/// the color ramp type to be used for calculating a color ramp from 3 defined colors
		/// (see <see cref="HuffSupplyRateColor1"/> to <see cref="HuffSupplyRateColor3"/>)
		/// </summary>
		public string HuffSupplyRateColorRampType
		{
			get 
			{
                if (FeatureManager.SupportsFeature("Huff"))
					return _HuffSupplyRateColorRampType;
                else
                    throw new NotSupportedException("Huff not supported");
			}
			set
			{
                if (FeatureManager.SupportsFeature("Huff"))
					_HuffSupplyRateColorRampType = value;
                else
                    throw new NotSupportedException("Huff not supported");
			}
		}

		/// <summary>
		/// ChartColor1, ChartColor2 and ChartBackgroundColor have defaults and are copied by Clone.
		/// No Setting key in Save or Load covers them, and operator == does not compare them.
		/// </summary>
		private Color _ChartColor1 =  Color.FromArgb(0, 135, 200);
		private Color _ChartColor2 =  Color.FromArgb(161, 175, 0);
		/// <summary>
		/// anachronistic
		/// </summary>
		public Color ChartColor1
		{
			get
			{
				return _ChartColor1;
			}
			set
			{
				_ChartColor1 = value;
			}
		}
		public Color ChartColor2
		{
			get
			{
				return _ChartColor2;
			}
			set
			{
				_ChartColor2 = value;
			}
		}

		private Color _ChartBackgroundColor =  Color.FromArgb(211, 206, 204);
		/// <summary>
		/// anachronistic
		/// </summary>
		public Color ChartBackgroundColor
		{
			get
			{
				return _ChartBackgroundColor;
			}
			set
			{
				_ChartBackgroundColor = value;
			}
		}

		#region all charts
		/// <summary>
		/// Fonts for headings, grids, header, footer, charts and captions. Each starts null here
		/// and is replaced by an Arial RgFont in the constructor; Clone and operator == dereference
		/// every one of them.
		/// </summary>
		private RgFont _Heading1     = null;
		/// <summary>
		/// Returns and stores the instance without copying, so changing the returned RgFont changes
		/// these settings in place.
		/// </summary>
		public RgFont Heading1 
		{
			get
			{
				return _Heading1;
			}
			set
			{
				_Heading1 = value;
			}
		}

		private RgFont _Heading2     = null;
		public RgFont Heading2 
		{
			get
			{
				return _Heading2;
			}
			set
			{
				_Heading2 = value;
			}
		}

		private RgFont _Heading3     = null;
		public RgFont Heading3 
		{
			get
			{
				return _Heading3;
			}
			set
			{
				_Heading3 = value;
			}
		}
		
		private RgFont _Heading4     = null;
		public RgFont Heading4 
		{
			get
			{
				return _Heading4;
			}
			set
			{
				_Heading4 = value;
			}
		}

		private RgFont _Heading5     = null;
		public RgFont Heading5 
		{
			get
			{
				return _Heading5;
			}
			set
			{
				_Heading5 = value;
			}
		}

		/// <summary>
		/// Default is also a Setting key in the file. Load's switch lists it by name, so it never
		/// reaches LoadStyle through the default branch.
		/// </summary>
		private RgFont _Default      = null;
		public RgFont Default 
		{
			get
			{
				return _Default;
			}
			set
			{
				_Default = value;
			}
		}

		private RgFont _GridHeader   = null;
		public RgFont GridHeader 
		{
			get
			{
				return _GridHeader;
			}
			set
			{
				_GridHeader = value;
			}
		}

		private RgFont _GridCell     = null;
		public RgFont GridCell 
		{
			get
			{
				return _GridCell;
			}
			set
			{
				_GridCell = value;
			}
		}

		private RgFont _Footer       = null;
		public RgFont Footer 
		{
			get
			{
				return _Footer;
			}
			set
			{
				_Footer = value;
			}
		}
		private RgFont _Header       = null;
		public RgFont Header 
		{
			get
			{
				return _Header;
			}
			set
			{
				_Header = value;
			}
		}
		private RgFont _Chart1       = null;
		public RgFont Chart1 
		{
			get
			{
				return _Chart1;
			}
			set
			{
				_Chart1 = value;
			}
		}
		private RgFont _Chart2       = null;
		public RgFont Chart2 
		{
			get
			{
				return _Chart2;
			}
			set
			{
				_Chart2 = value;
			}
		}
		/// <summary>
		/// Save writes Caption before Chart2, unlike the declaration order. Load matches entries by
		/// key, so the order of these entries in the file does not matter, with the one exception
		/// of the Version entry.
		/// </summary>
		private RgFont _Caption       = null;
		public RgFont Caption 
		{
			get
			{
				return _Caption;
			}
			set
			{
				_Caption = value;
			}
		}
		#endregion

		public Color ChartLegendBackground
		{
			get
			{
				return _ChartLegendBackground;
			}
			set
			{
				_ChartLegendBackground = value;
			}
		}
		public Color ChartLegendBorder
		{
			get
			{
				return _ChartLegendBorder;
			}
			set
			{
				_ChartLegendBorder = value;
			}
		}

		/// <summary>
		/// size of charts on a report page
		/// </summary>
		/// <remarks>
		/// charts scale if page size changes but their relative to each other may differ.
		/// </remarks>
		public Size ChartSize
		{
			// Size is a struct, so the getter returns a copy, and setting Width on the result
			// leaves these settings unchanged. Assign a whole new Size instead.
			get
			{
				return _ChartSize;
			}
			set
			{
				_ChartSize = value;
			}
		}

		/// <summary>
		/// size of maps on a report page
		/// </summary>
		/// <remarks>
		/// these maps scale if page size changes but their relative to each other may differ.
		/// </remarks>
		public Size MapSize
		{
			// Same struct rule as ChartSize. Save writes the Width and Height as integers with the
			// key MapSize, and Load parses them back with int.Parse.
			get
			{
				return _MapSize;
			}
			set
			{
				_MapSize = value;
			}
		}

		/// <summary>
		/// Four values indexed 0 to 3. GetUsableSize subtracts indices 0 and 1 from the width and
		/// indices 2 and 3 from the height. Save and operator == index all four, and Load creates
		/// exactly four.
		/// </summary>
		private float[] _PageMargins = new float[]{ 20, 10, 10, 10 };
		/// <summary>
		/// page space left outside page boundries (printer restriction)
		/// </summary>
		public float[] PageMargins
		{
			get
			{
				// Hands out the live array, so writing an element changes these settings in place.
				// Clone copies the array, so a clone does not share it with the source.
				return _PageMargins;
			}
			set
			{
				// Accepts any array, but Save, GetUsableSize and operator == index 0 to 3 without
				// checks, so the array needs at least four entries.
				_PageMargins = value;
			}
		}
		/// <summary>
		/// Added to the margins in GetUsableSize. With the default zeros, the usable area depends
		/// on the margins alone.
		/// </summary>
		private float[] _PagePaddings = new float[]{ 0, 0, 0, 0 };
		/// <summary>
		/// page space left INSIDE page boundries (for style reason)
		/// </summary>
		public float[] PagePaddings
		{
			get
			{
				return _PagePaddings;
			}
			set
			{
				_PagePaddings = value;
			}
		}

		/// <summary>
		/// DPI for creating bitmaps from charts
		/// </summary>
		private int _BitmapsResolution = 150;

		/// <summary>
		/// DPI for creating bitmaps from charts
		/// </summary>
		public int BitmapsResolution
		{
			get
			{
				return _BitmapsResolution;
			}
			set
			{
				// Stored without a range check. Load parses it with int.Parse in the current
				// culture, and Save writes it with ToString in the current culture, so both use
				// the same format.
				_BitmapsResolution = value;
			}
		}

        /// <summary>
        /// Subtracts margins and paddings from the page size, taking indices 0 and 1 off the width
        /// and indices 2 and 3 off the height. With the default margins {20, 10, 10, 10} and zero
        /// paddings, a page of 210 by 297 gives 210 - (20 + 0 + 10 + 0) = 180 wide and 297 - (10 +
        /// 0 + 10 + 0) = 277 high. The result is in the page size's own units and goes negative
        /// when margins and paddings exceed the page.
        /// </summary>
        public SizeF GetUsableSize(Size pageSize)
        {
            // Indices 0 and 1 pair up on the width and 2 and 3 on the height. Any change to the
            // meaning of the array positions must keep this pairing consistent with Save and Load.
            float width = pageSize.Width - (PageMargins[0] + PagePaddings[0] + PageMargins[1] + PagePaddings[1]);
            float height = pageSize.Height - (PageMargins[2] + PagePaddings[2] + PageMargins[3] + PagePaddings[3]);
            return new SizeF(width, height);
        }
        #region grid styles
        private Color _GridHeaderBackground = Color.White;
		public Color GridHeaderBackground 
		{
			get
			{
				return _GridHeaderBackground;
			}
			set
			{
				_GridHeaderBackground = value;
			}
		}
		private Color _GridCellBackground   = Color.White;
		public Color GridCellBackground 
		{
			get
			{
				return _GridCellBackground;
			}
			set
			{
				_GridCellBackground = value;
			}
		}
		/// <summary>
		/// The two highlight colors default to the same RGB values as ChartColor1 and ChartColor2,
		/// and GridLineColor defaults to the same value as ChartBackgroundColor. These are separate
		/// fields, so changing one leaves the other as it was.
		/// </summary>
		private Color _GridCellBackgroundHighlight = Color.FromArgb(0, 135, 200);
		public Color GridCellBackgroundHighlight 
		{
			get
			{
				return _GridCellBackgroundHighlight;
			}
			set
			{
				_GridCellBackgroundHighlight = value;
			}
		}
		private Color _GridCellBackgroundHighlight2 = Color.FromArgb(161, 175, 0);
		public Color GridCellBackgroundHighlight2 
		{
			get
			{
				return _GridCellBackgroundHighlight2;
			}
			set
			{
				_GridCellBackgroundHighlight2 = value;
			}
		}
		private Color _GridLineColor  = Color.FromArgb(211, 206, 204);
		public Color GridLineColor 
		{
			get
			{
				return _GridLineColor;
			}
			set
			{
				_GridLineColor = value;
			}
		}
		private Color _GridHeaderLineColor  = Color.FromArgb(146, 133, 128);
		public Color GridHeaderLineColor 
		{
			get
			{
				return _GridHeaderLineColor;
			}
			set
			{
				_GridHeaderLineColor = value;
			}
		}
		private Color _GridBorderColor  = Color.White;
		public Color GridBorderColor 
		{
			get
			{
				return _GridBorderColor;
			}
			set
			{
				_GridBorderColor = value;
			}
		}
		/// <summary>
		/// Four cell paddings handled by index 0 to 3 in Save, Load, Clone and operator ==, in the
		/// same way as PageMargins, with the same four-entry requirement.
		/// </summary>
		private float[] _GridCellPaddings = new float[]{ 1, 1, 0, 0 };
		/// <summary>
		/// cell space left between borders and conaining text
		/// </summary>
		public float[] GridCellPaddings
		{
			get
			{
				return _GridCellPaddings;
			}
			set
			{
				_GridCellPaddings = value;
			}
		}
		#endregion
		#endregion

		#region constructor
		/// <summary>
		/// Builds the full default set: every font and Huff symbol is created here, so a new
		/// instance can be drawn with, compared and cloned without loading a file. No file is read;
		/// Load must be called separately to apply saved settings.
		/// </summary>
		public ReportSettings()
		{
			#region huff
			// Each RgFont pairs a System.Drawing.Font with two colors, here black and transparent.
			// The report fonts are all Arial, from 20 point for Heading1 down to 7 point for
			// Chart1 and Caption; the Font constructor used here measures size in points.
			_Heading1		= new RgFont(new System.Drawing.Font("Arial",20,FontStyle.Regular),	   Color.Black, Color.Transparent );
			_Heading2		= new RgFont(new System.Drawing.Font("Arial",14,FontStyle.Bold),	   Color.Black, Color.Transparent );
			_Heading3		= new RgFont(new System.Drawing.Font("Arial",11,FontStyle.Bold),	   Color.Black, Color.Transparent );
			_Heading4		= new RgFont(new System.Drawing.Font("Arial",10,FontStyle.Bold),	   Color.Black, Color.Transparent );
			_Heading5		= new RgFont(new System.Drawing.Font("Arial",10,FontStyle.Regular),	   Color.Black, Color.Transparent );

			_GridHeader		= new RgFont(new System.Drawing.Font("Arial",10,FontStyle.Bold),	   Color.Black, Color.Transparent );
			_GridCell		= new RgFont(new System.Drawing.Font("Arial",10,FontStyle.Regular),	   Color.Black, Color.Transparent );

			_Default		= new RgFont(new System.Drawing.Font("Arial",10,FontStyle.Regular),	   Color.Black, Color.Transparent ); 
			_Footer			= new RgFont(new System.Drawing.Font("Arial",8,FontStyle.Regular),	   Color.Black, Color.Transparent ); 
			_Header			= new RgFont(new System.Drawing.Font("Arial",8,FontStyle.Regular),	   Color.Black, Color.Transparent ); 
			_Chart1			= new RgFont(new System.Drawing.Font("Arial",7,FontStyle.Regular),	   Color.Black, Color.Transparent  ); 
			_Chart2			= new RgFont(new System.Drawing.Font("Arial",8,FontStyle.Regular),	   Color.Black, Color.Transparent  ); 
			_Caption		= new RgFont(new System.Drawing.Font("Arial",7,FontStyle.Regular),	   Color.Black, Color.Transparent  ); 

			// The three Huff location fonts share one 12 point Arial face and a white second
			// color. Their first color differs (black, red and blue), so normal, closed and new
			// locations get different text colors.
			_HuffLocationFont   = new RgFont(new System.Drawing.Font("Arial",12,FontStyle.Regular),Color.Black, Color.White);
			_HuffLocationFontClosed   = new RgFont(new System.Drawing.Font("Arial",12,FontStyle.Regular),Color.Red, Color.White);
			_HuffLocationFontNew   = new RgFont(new System.Drawing.Font("Arial",12,FontStyle.Regular),Color.Blue, Color.White);
			// The Halo effect is set after construction on all three Huff fonts, so each carries
			// it from the start.
			_HuffLocationFont.Effect = RegioFontEffect.Halo;
			_HuffLocationFontClosed.Effect = RegioFontEffect.Halo;
			_HuffLocationFontNew.Effect = RegioFontEffect.Halo;

			// configure StoresSymbol
			_HuffSymbol = new RgSymbol();
			// All three symbols start from the same HuffStar image resource, with
			// UsesOriginalColor off and UsesVariableColor on.
			_HuffSymbol.RawImage = Properties.Resources.HuffStar;
			_HuffSymbol.UsesOriginalColor = false;
			_HuffSymbol.UsesVariableColor = true;
			_HuffSymbol.VariableColor = Color.FromArgb(0xff,0,39,128);
			// Color is the only default that differs among the three symbols: gray here, red for
			// closed stores and blue for new ones. VariableColor, HotSpot and Size are the same
			// for all three.
			_HuffSymbol.Color    = System.Drawing.Color.Gray;
			_HuffSymbol.HotSpot  = new System.Drawing.PointF(50.0f,50.0f);
			_HuffSymbol.Size = 10.0f;
			// configure StoresSymbolClosed
			_HuffSymbolClosed = new RgSymbol();
			_HuffSymbolClosed.RawImage = Properties.Resources.HuffStar;
			_HuffSymbolClosed.UsesOriginalColor = false;
			_HuffSymbolClosed.UsesVariableColor = true;
			_HuffSymbolClosed.VariableColor = Color.FromArgb(0xff,0,39,128);
			_HuffSymbolClosed.Color    = System.Drawing.Color.Red;
			_HuffSymbolClosed.HotSpot  = new System.Drawing.PointF(50.0f,50.0f);
			_HuffSymbolClosed.Size = 10.0f;
			// configure StoresSymbolNew
			_HuffSymbolNew = new RgSymbol();
			_HuffSymbolNew.RawImage = Properties.Resources.HuffStar;
			_HuffSymbolNew.UsesOriginalColor = false;
			_HuffSymbolNew.UsesVariableColor = true;
			_HuffSymbolNew.VariableColor = Color.FromArgb(0xff,0,39,128);
			_HuffSymbolNew.Color    = System.Drawing.Color.Blue;
			_HuffSymbolNew.HotSpot  = new System.Drawing.PointF(50.0f,50.0f);
			_HuffSymbolNew.Size = 10.0f;
			#endregion
			// InitStyles runs last, after every field above already holds its default.
			InitStyles();
		}
		#endregion

		#region operators
		/// <summary>
		/// Checks settings one at a time and returns false at the first difference; the order
		/// changes only how soon that happens, never the result. Both operands, every font and
		/// symbol they hold, and their three four-entry arrays are dereferenced without null
		/// checks. HuffSupplyRateColorRampReverse, _Version and the three older chart colors take
		/// no part in the comparison.
		/// </summary>
		public static bool operator ==(ReportSettings rs1, ReportSettings rs2)
		{
			// Fonts are compared through InternalFont only, using that type's != operator. Other
			// parts of an RgFont, such as its colors or effect, play no role here.
			if(rs1.Heading1.InternalFont          != rs2.Heading1.InternalFont)            {return false;}
			if(rs1.Heading2.InternalFont          != rs2.Heading2.InternalFont)            {return false;}
			if(rs1.Heading3.InternalFont          != rs2.Heading3.InternalFont)            {return false;}
			if(rs1.Heading4.InternalFont          != rs2.Heading4.InternalFont)            {return false;}
			if(rs1.Heading5.InternalFont          != rs2.Heading5.InternalFont)            {return false;}

			if(rs1.GridHeader.InternalFont        != rs2.GridHeader.InternalFont)	       {return false;}
			if(rs1.GridCell.InternalFont          != rs2.GridCell.InternalFont)	           {return false;}

			if(rs1.Footer.InternalFont            != rs2.Footer.InternalFont)              {return false;}
			if(rs1.Header.InternalFont            != rs2.Header.InternalFont)              {return false;}
			if(rs1.Chart1.InternalFont            != rs2.Chart1.InternalFont)              {return false;}
			if(rs1.Chart2.InternalFont            != rs2.Chart2.InternalFont)              {return false;}
			if(rs1.Caption.InternalFont           != rs2.Caption.InternalFont)             {return false;}

			if(rs1.ChartLegendBackground          != rs2.ChartLegendBackground)            {return false;}
			if(rs1.ChartLegendBorder              != rs2.ChartLegendBorder)                {return false;}

			if(rs1.GridBorderColor                != rs2.GridBorderColor)                  {return false;}
			if(rs1.GridCellBackground             != rs2.GridCellBackground)               {return false;}
			if(rs1.GridHeaderBackground           != rs2.GridHeaderBackground)             {return false;}
			if(rs1.GridHeaderLineColor            != rs2.GridHeaderLineColor)              {return false;}
			if(rs1.GridLineColor                  != rs2.GridLineColor)                    {return false;}
			if(rs1.GridCellBackgroundHighlight    != rs2.GridCellBackgroundHighlight)      {return false;}
			if(rs1.GridCellBackgroundHighlight2   != rs2.GridCellBackgroundHighlight2)     {return false;}

			if(rs1.Default.InternalFont           != rs2.Default.InternalFont)             {return false;}
			if(rs1.MapSize                        != rs2.MapSize)                          {return false;}
			if(rs1.ChartSize                      != rs2.ChartSize)                        {return false;}
			if(rs1.BitmapsResolution              != rs2.BitmapsResolution)                {return false;}

			// One loop covers all three four-entry arrays. For example, margins {20, 10, 10, 10}
			// against {20, 10, 10, 12} differ at index 3, so the method returns false on the
			// fourth pass.
			for(int i = 0; i < 4; ++i)
			{
				if(rs1.PageMargins[i]                 != rs2.PageMargins[i])                   {return false;}
				if(rs1.PagePaddings[i]                != rs2.PagePaddings[i])                  {return false;}
				if(rs1.GridCellPaddings[i]            != rs2.GridCellPaddings[i])              {return false;}
			}


			#region huff
            // Huff values are compared only when the feature is available, because their
            // properties throw otherwise. Without Huff, two settings that differ only in Huff
            // values compare equal.
            if (FeatureManager.SupportsFeature("Huff"))
			{		
				// huff props
				if(rs1.HuffSymbol.InternalSymbol          != rs2.HuffSymbol.InternalSymbol)        {return false;}
				if(rs1.HuffSymbolClosed.InternalSymbol    != rs2.HuffSymbolClosed.InternalSymbol)  {return false;}
				if(rs1.HuffSymbolNew.InternalSymbol       != rs2.HuffSymbolNew.InternalSymbol)     {return false;}
				if(rs1.HuffLocationFont.InternalFont      != rs2.HuffLocationFont.InternalFont)          {return false;}
				if(rs1.HuffLocationFontClosed.InternalFont  != rs2.HuffLocationFontClosed.InternalFont)  {return false;}
				if(rs1.HuffLocationFontNew.InternalFont     != rs2.HuffLocationFontNew.InternalFont)     {return false;}
				if(rs1.HuffSupplyRateColor1               != rs2.HuffSupplyRateColor1)             {return false;}
				if(rs1.HuffSupplyRateColor2               != rs2.HuffSupplyRateColor2)             {return false;}
				if(rs1.HuffSupplyRateColor3               != rs2.HuffSupplyRateColor3)             {return false;}
				if(rs1.HuffSupplyRateColorRampType        != rs2.HuffSupplyRateColorRampType)      {return false;}
				if(rs1.HuffSupplyRateColorCount           != rs2.HuffSupplyRateColorCount)         { return false; }
				
			}
			#endregion

			return true;
		}

		/// <summary>
		/// Defined as the negation of ==, so it has the same requirements on non-null operands and
		/// array lengths.
		/// </summary>
		public static bool operator !=(ReportSettings rs1, ReportSettings rs2)
		{
			return !(rs1 == rs2);
		}
		#endregion

		#region file
		/// <summary>
		/// Reads Setting elements in document order and applies each recognized key to its backing
		/// field, leaving fields without a matching entry at their current values. Element names
		/// are matched in any letter case, while keys must match exactly. Parse errors, such as a
		/// malformed number or color, are not caught here; they propagate to the parameterless
		/// Load, which turns them into a false result.
		/// </summary>
		private void Load(string fileName)
		{
			// XmlSerializer.FromTypes returns one serializer per type passed in, so index 0 of a
			// one-element array is the RgFont serializer. The RgSymbol one is built the same way.
			XmlSerializer serializerRgFont = XmlSerializer.FromTypes(new Type[]{typeof(RgFont)})[0];
			XmlSerializer serializerRgSymbol = XmlSerializer.FromTypes(new Type[]{typeof(RgSymbol)})[0];
			// Set when the file's Version differs from _CodeVersion. It is tested at the top of
			// each loop pass, so the Version entry itself is handled completely before reading
			// stops.
			bool invalidatePreferredVersion = false;
			using (XmlTextReader reader = new XmlTextReader(fileName))
			{
				// With no resolver set, the reader does not fetch external entities or DTDs that
				// the file refers to.
				reader.XmlResolver = null;
				while(reader.Read())
				{
					// Breaking here rather than inside the Version case lets that case finish.
					// Every entry after it, including those that would go to LoadStyle, is skipped
					// and keeps its current value.
					if (invalidatePreferredVersion) break;
					// Only start tags named Setting, in any letter case, are dispatched. End tags,
					// the root element and other elements pass through the loop without action.
					if(reader.Name.ToUpper(CultureInfo.InvariantCulture) == "SETTING" && reader.IsStartElement())
					switch(reader.GetAttribute("key"))
					{
						case "Version":
                            // An empty value skips the version check, so such a file is read in
                            // full as if it matched. A missing value attribute reaches int.Parse
                            // as null and throws.
                            string version = reader.GetAttribute("value");
							if(version != "")
							{
                                // With _CodeVersion 2, a file value of "1" sets the flag and
                                // reading stops at the next node, while "2" lets the loop run to
                                // the end of the file.
                                int fileVersion = int.Parse(version);

						        if(fileVersion != _CodeVersion) 
                                    invalidatePreferredVersion = true;
						        
                                // _Version becomes the code version whether or not the file
                                // matched, so it does not keep the number the file held.
                                _Version = _CodeVersion;
							}
							break;

						#region general
						case "ChartLegendBackground":
						{
							// ColorTranslator.FromHtml reads what Save wrote with ToHtml, either a
							// #RRGGBB string or a color name. An empty value keeps the current
							// color.
							string val = reader.GetAttribute("value");
							if(val != "")
								_ChartLegendBackground = ColorTranslator.FromHtml(val);
							break;
						}
						case "ChartLegendBorder":
						{
							string val = reader.GetAttribute("value");
							if(val != "")
								_ChartLegendBorder = ColorTranslator.FromHtml(val);
							break;
						}
						case "ChartSize":
						{
							// Width and height are separate attributes. Both must be present and
							// be integers, because int.Parse throws on a missing or malformed
							// value and aborts the whole load.
							string w = reader.GetAttribute("width");
							string h = reader.GetAttribute("height");
							_ChartSize = new Size(int.Parse(w),int.Parse(h));
							break;
						}
              case "MapSize":
                            {
                                string w = reader.GetAttribute("width");
                                string h = reader.GetAttribute("height");
                                _MapSize = new Size(int.Parse(w), int.Parse(h));
                                break;
                            }
						case "Heading1":
						{
							// Moves from the Setting start tag to the serialized RgFont element
							// nested inside it, which Deserialize then consumes. Without this
							// Read, the serializer would start on the Setting element itself.
							reader.Read();
							_Heading1 = (RgFont) serializerRgFont.Deserialize(reader);
							break;
						}
						case "Heading2":
						{
							reader.Read();
							_Heading2 = (RgFont) serializerRgFont.Deserialize(reader);
							break;
						}
						case "Heading3":
						{
							reader.Read();
							_Heading3 = (RgFont) serializerRgFont.Deserialize(reader);
							break;
						}
						case "Heading4":
						{
							reader.Read();
							_Heading4 = (RgFont) serializerRgFont.Deserialize(reader);
							break;
						}
						case "Heading5":
						{
							reader.Read();
							_Heading5 = (RgFont) serializerRgFont.Deserialize(reader);
							break;
						}
						case "Default":
						{
							reader.Read();
							_Default = (RgFont) serializerRgFont.Deserialize(reader);
							break;
						}
						case "GridHeader":
						{
							reader.Read();
							_GridHeader = (RgFont) serializerRgFont.Deserialize(reader);
							break;
						}
						case "GridCell":
						{
							reader.Read();
							_GridCell = (RgFont) serializerRgFont.Deserialize(reader);
							break;
						}
						case "Footer":
						{
							reader.Read();
							_Footer = (RgFont) serializerRgFont.Deserialize(reader);
							break;
						}
						case "Header":
						{
							reader.Read();
							_Header = (RgFont) serializerRgFont.Deserialize(reader);
							break;
						}
						case "Chart1":
						{
							reader.Read();
							_Chart1 = (RgFont) serializerRgFont.Deserialize(reader);
							break;
						}
						case "Chart2":
						{
							reader.Read();
							_Chart2 = (RgFont) serializerRgFont.Deserialize(reader);
							break;
						}
						case "Caption":
						{
							reader.Read();
							_Caption = (RgFont) serializerRgFont.Deserialize(reader);
							break;
						}
						case "PageMargins":
						{
							// Parsed with the invariant format to match Save, so a value such as
							// 10.5 reads the same in every locale. All four attributes f0 to f3
							// must be present.
							float f0 = float.Parse(reader.GetAttribute("f0"),NumberFormatInfo.InvariantInfo);
							float f1 = float.Parse(reader.GetAttribute("f1"),NumberFormatInfo.InvariantInfo);
							float f2 = float.Parse(reader.GetAttribute("f2"),NumberFormatInfo.InvariantInfo);
							float f3 = float.Parse(reader.GetAttribute("f3"),NumberFormatInfo.InvariantInfo);
							// A new array replaces the old one, so an array obtained earlier
							// through PageMargins no longer reflects these settings.
							_PageMargins = new float[]{f0, f1, f2, f3};
							break;
						}
						case "PagePaddings":
						{
							float f0 = float.Parse(reader.GetAttribute("f0"),NumberFormatInfo.InvariantInfo);
							float f1 = float.Parse(reader.GetAttribute("f1"),NumberFormatInfo.InvariantInfo);
							float f2 = float.Parse(reader.GetAttribute("f2"),NumberFormatInfo.InvariantInfo);
							float f3 = float.Parse(reader.GetAttribute("f3"),NumberFormatInfo.InvariantInfo);
							_PagePaddings = new float[]{f0, f1, f2, f3};
							break;
						}
						case "GridCellPaddings":
						{
							float f0 = float.Parse(reader.GetAttribute("f0"),NumberFormatInfo.InvariantInfo);
							float f1 = float.Parse(reader.GetAttribute("f1"),NumberFormatInfo.InvariantInfo);
							float f2 = float.Parse(reader.GetAttribute("f2"),NumberFormatInfo.InvariantInfo);
							float f3 = float.Parse(reader.GetAttribute("f3"),NumberFormatInfo.InvariantInfo);
							_GridCellPaddings = new float[]{f0, f1, f2, f3};
							break;
						}
						case "GridHeaderBackground":
						{
							string val = reader.GetAttribute("value");
							if(val != "")
								_GridHeaderBackground = ColorTranslator.FromHtml(val);
							break;
						}
						case "GridCellBackground":
						{
							string val = reader.GetAttribute("value");
							if(val != "")
								_GridCellBackground = ColorTranslator.FromHtml(val);
							break;
						}
						case "GridCellBackgroundHighlight":
						{
							string val = reader.GetAttribute("value");
							if(val != "")
								_GridCellBackgroundHighlight = ColorTranslator.FromHtml(val);
							break;
						}
                        case "GridCellBackgroundHighlight2":
						{
							string val = reader.GetAttribute("value");
							if(val != "")
								_GridCellBackgroundHighlight2 = ColorTranslator.FromHtml(val);
							break;
						}
						case "GridLineColor":
						{
							string val = reader.GetAttribute("value");
							if(val != "")
								_GridLineColor = ColorTranslator.FromHtml(val);
							break;
						}
						case "GridHeaderLineColor":
						{
							string val = reader.GetAttribute("value");
							if(val != "")
								_GridHeaderLineColor = ColorTranslator.FromHtml(val);
							break;
						}
						case "GridBorderColor":
						{
							string val = reader.GetAttribute("value");
							if(val != "")
								_GridBorderColor = ColorTranslator.FromHtml(val);
							break;
						}
						case "BitmapsResolution":
						{
							string val = reader.GetAttribute("value");
							// Parsed in the current culture, unlike the float arrays, which
							// matches the current-culture ToString used by Save.
							if(val != "")
								_BitmapsResolution = int.Parse(val);
							break;
						}
						#endregion

						#region huff
						case "HuffSymbol":
						{
							// Symbols use the RgSymbol serializer with the same
							// Read-then-Deserialize step as the fonts.
							reader.Read();
							_HuffSymbol = (RgSymbol) serializerRgSymbol.Deserialize(reader);
							break;
						}
						case "HuffSymbolNew":
						{
							reader.Read();
							_HuffSymbolNew = (RgSymbol) serializerRgSymbol.Deserialize(reader);
							break;
						}
						case "HuffSymbolClosed":
						{
							reader.Read();
							_HuffSymbolClosed = (RgSymbol) serializerRgSymbol.Deserialize(reader);
							break;
						}
						case "HuffLocationFont":
						{
							reader.Read();
							_HuffLocationFont = (RgFont) serializerRgFont.Deserialize(reader);
							break;
						}
						case "HuffLocationFontClosed":
						{
							reader.Read();
							_HuffLocationFontClosed = (RgFont) serializerRgFont.Deserialize(reader);
							break;
						}
						case "HuffLocationFontNew":
						{
							reader.Read();
							_HuffLocationFontNew = (RgFont) serializerRgFont.Deserialize(reader);
							break;
						}
						case "HuffSupplyRateColor1":
						{
							string val = reader.GetAttribute("value");
							if(val != "")
								_HuffSupplyRateColor1 = ColorTranslator.FromHtml(val);
							break;
						}
						case "HuffSupplyRateColor2":
						{
							string val = reader.GetAttribute("value");
							if(val != "")
								_HuffSupplyRateColor2 = ColorTranslator.FromHtml(val);
							break;
						}
						case "HuffSupplyRateColor3":
						{
							string val = reader.GetAttribute("value");
							if(val != "")
								_HuffSupplyRateColor3 = ColorTranslator.FromHtml(val);
							break;
						}
						case "HuffSupplyRateColorRampReverse":
						{
							string val = reader.GetAttribute("value");
							if(val != "")
								if(Boolean.TryParse(val, out _HuffSupplyRateColorRampReverse) == false)
									_HuffSupplyRateColorRampReverse = false;
							break;
						}
						case "HuffSupplyRateColorCount":
						{
							string val = reader.GetAttribute("value");
							if(val != "")
								if(Int32.TryParse(val, out _HuffSupplyRateColorCount) == false || _HuffSupplyRateColorCount <= 1 || _HuffSupplyRateColorCount >= 4)
									_HuffSupplyRateColorCount = 3;
							break;
						}
						case "HuffSupplyRateColorRampType":
						{
							string val = reader.GetAttribute("value");
							// Any non-empty text is taken as the ramp type as it stands.
							if(val != "")
								_HuffSupplyRateColorRampType = val;
							break;
						}
						#endregion
						default:
							// Any key not handled above goes to LoadStyle with the reader still on
							// the Setting start tag, together with both serializers for nested
							// font or symbol content.
							LoadStyle(reader, reader.GetAttribute("key"), serializerRgFont, serializerRgSymbol);
							break;
					}
				}
				reader.Close();
			}
		}
	
		/// <summary>
		/// Writes one Setting element per value under a ReportSettings root in a fixed order, with
		/// plain values in attributes and fonts and symbols serialized as child elements. Any
		/// exception is caught and logged, and the method returns normally.
		/// </summary>
		private void Save(string fileName)
		{
            try
            {
                // Both serializers are built once per save and shared by every font or symbol
                // entry, and they are also passed to SaveStyles.
                XmlSerializer serializerRgFont = new XmlSerializer(typeof(RgFont));
                XmlSerializer serializerRgSymbol = new XmlSerializer(typeof(RgSymbol));
                // The writer creates or overwrites the file, encoded as UTF-8.
                // WriteStartDocument(true) marks the document as standalone.
                using (XmlTextWriter writer = new XmlTextWriter(fileName, Encoding.UTF8))
                {
                    writer.Formatting = Formatting.Indented;
                    writer.WriteStartDocument(true);
                    writer.WriteStartElement("ReportSettings");

                    #region general
                    // Version is written first so that Load reads it before any other entry. This
                    // matters because a version mismatch makes Load skip everything after it. The
                    // value is always _CodeVersion, so a file saved here is read in full by this
                    // code.
                    writer.WriteStartElement("Setting");
                    writer.WriteAttributeString("key", "Version");
                    writer.WriteAttributeString("value", _CodeVersion.ToString());
                    writer.WriteEndElement();

                    writer.WriteStartElement("Setting");
                    writer.WriteAttributeString("key", "ChartSize");
                    writer.WriteAttributeString("width", _ChartSize.Width.ToString());
                    writer.WriteAttributeString("height", _ChartSize.Height.ToString());
                    writer.WriteEndElement();
                    writer.WriteStartElement("Setting");
                    writer.WriteAttributeString("key", "MapSize");
                    writer.WriteAttributeString("width", _MapSize.Width.ToString());
                    writer.WriteAttributeString("height", _MapSize.Height.ToString());
                    writer.WriteEndElement();
                    writer.WriteStartElement("Setting");
                    writer.WriteAttributeString("key", "ChartLegendBackground");
                    writer.WriteAttributeString("value", ColorTranslator.ToHtml(_ChartLegendBackground));
                    writer.WriteEndElement();
                    writer.WriteStartElement("Setting");
                    writer.WriteAttributeString("key", "ChartLegendBorder");
                    writer.WriteAttributeString("value", ColorTranslator.ToHtml(_ChartLegendBorder));
                    writer.WriteEndElement();

                    writer.WriteStartElement("Setting");
                    writer.WriteAttributeString("key", "Heading1");
                    // A null font still produces a Setting element for its key; only the nested
                    // font is left out.
                    if (_Heading1 != null)
                        serializerRgFont.Serialize(writer, _Heading1);
                    writer.WriteEndElement();

                    writer.WriteStartElement("Setting");
                    writer.WriteAttributeString("key", "Heading2");
                    if (_Heading2 != null)
                        serializerRgFont.Serialize(writer, _Heading2);
                    writer.WriteEndElement();

                    writer.WriteStartElement("Setting");
                    writer.WriteAttributeString("key", "Heading3");
                    if (_Heading3 != null)
                        serializerRgFont.Serialize(writer, _Heading3);
                    writer.WriteEndElement();

                    writer.WriteStartElement("Setting");
                    writer.WriteAttributeString("key", "Heading4");
                    if (_Heading4 != null)
                        serializerRgFont.Serialize(writer, _Heading4);
                    writer.WriteEndElement();

                    writer.WriteStartElement("Setting");
                    writer.WriteAttributeString("key", "Heading5");
                    if (_Heading5 != null)
                        serializerRgFont.Serialize(writer, _Heading5);
                    writer.WriteEndElement();

                    writer.WriteStartElement("Setting");
                    writer.WriteAttributeString("key", "Default");
                    if (_Default != null)
                        serializerRgFont.Serialize(writer, _Default);
                    writer.WriteEndElement();
                    writer.WriteStartElement("Setting");
                    writer.WriteAttributeString("key", "GridHeader");
                    if (_GridHeader != null)
                        serializerRgFont.Serialize(writer, _GridHeader);
                    writer.WriteEndElement();
                    writer.WriteStartElement("Setting");
                    writer.WriteAttributeString("key", "GridCell");
                    if (_GridCell != null)
                        serializerRgFont.Serialize(writer, _GridCell);
                    writer.WriteEndElement();

                    writer.WriteStartElement("Setting");
                    writer.WriteAttributeString("key", "Footer");
                    if (_Footer != null)
                        serializerRgFont.Serialize(writer, _Footer);
                    writer.WriteEndElement();
                    writer.WriteStartElement("Setting");
                    writer.WriteAttributeString("key", "Header");
                    if (_Header != null)
                        serializerRgFont.Serialize(writer, _Header);
                    writer.WriteEndElement();
                    writer.WriteStartElement("Setting");
                    writer.WriteAttributeString("key", "Chart1");
                    if (_Chart1 != null)
                        serializerRgFont.Serialize(writer, _Chart1);
                    writer.WriteEndElement();
                    writer.WriteStartElement("Setting");
                    writer.WriteAttributeString("key", "Caption");
                    if (_Caption != null)
                        serializerRgFont.Serialize(writer, _Caption);
                    writer.WriteEndElement();
                    writer.WriteStartElement("Setting");
                    writer.WriteAttributeString("key", "Chart2");
                    if (_Chart2 != null)
                        serializerRgFont.Serialize(writer, _Chart2);
                    writer.WriteEndElement();

                    writer.WriteStartElement("Setting");
                    writer.WriteAttributeString("key", "PageMargins");
                    // The invariant number format writes a dot as the decimal separator, so Load's
                    // invariant parse reads the values back in any locale.
                    writer.WriteAttributeString("f0", _PageMargins[0].ToString(NumberFormatInfo.InvariantInfo));
                    writer.WriteAttributeString("f1", _PageMargins[1].ToString(NumberFormatInfo.InvariantInfo));
                    writer.WriteAttributeString("f2", _PageMargins[2].ToString(NumberFormatInfo.InvariantInfo));
                    writer.WriteAttributeString("f3", _PageMargins[3].ToString(NumberFormatInfo.InvariantInfo));
                    writer.WriteEndElement();

                    writer.WriteStartElement("Setting");
                    writer.WriteAttributeString("key", "PagePaddings");
                    writer.WriteAttributeString("f0", _PagePaddings[0].ToString(NumberFormatInfo.InvariantInfo));
                    writer.WriteAttributeString("f1", _PagePaddings[1].ToString(NumberFormatInfo.InvariantInfo));
                    writer.WriteAttributeString("f2", _PagePaddings[2].ToString(NumberFormatInfo.InvariantInfo));
                    writer.WriteAttributeString("f3", _PagePaddings[3].ToString(NumberFormatInfo.InvariantInfo));
                    writer.WriteEndElement();
                    writer.WriteStartElement("Setting");
                    writer.WriteAttributeString("key", "GridCellPaddings");
                    writer.WriteAttributeString("f0", _GridCellPaddings[0].ToString(NumberFormatInfo.InvariantInfo));
                    writer.WriteAttributeString("f1", _GridCellPaddings[1].ToString(NumberFormatInfo.InvariantInfo));
                    writer.WriteAttributeString("f2", _GridCellPaddings[2].ToString(NumberFormatInfo.InvariantInfo));
                    writer.WriteAttributeString("f3", _GridCellPaddings[3].ToString(NumberFormatInfo.InvariantInfo));
                    writer.WriteEndElement();
                    writer.WriteStartElement("Setting");
                    writer.WriteAttributeString("key", "GridHeaderBackground");
                    writer.WriteAttributeString("value", ColorTranslator.ToHtml(_GridHeaderBackground));
                    writer.WriteEndElement();
                    writer.WriteStartElement("Setting");
                    writer.WriteAttributeString("key", "GridCellBackground");
                    writer.WriteAttributeString("value", ColorTranslator.ToHtml(_GridCellBackground));
                    writer.WriteEndElement();
                    writer.WriteStartElement("Setting");
                    writer.WriteAttributeString("key", "GridCellBackgroundHighlight");
                    writer.WriteAttributeString("value", ColorTranslator.ToHtml(_GridCellBackgroundHighlight));
                    writer.WriteEndElement();
                    writer.WriteStartElement("Setting");
                    writer.WriteAttributeString("key", "GridCellBackgroundHighlight2");
                    writer.WriteAttributeString("value", ColorTranslator.ToHtml(_GridCellBackgroundHighlight2));
                    writer.WriteEndElement();
                    writer.WriteStartElement("Setting");
                    writer.WriteAttributeString("key", "GridLineColor");
                    writer.WriteAttributeString("value", ColorTranslator.ToHtml(_GridLineColor));
                    writer.WriteEndElement();
                    writer.WriteStartElement("Setting");
                    writer.WriteAttributeString("key", "GridHeaderLineColor");
                    writer.WriteAttributeString("value", ColorTranslator.ToHtml(_GridHeaderLineColor));
                    writer.WriteEndElement();
                    writer.WriteStartElement("Setting");
                    writer.WriteAttributeString("key", "GridBorderColor");
                    writer.WriteAttributeString("value", ColorTranslator.ToHtml(_GridBorderColor));
                    writer.WriteEndElement();

                    writer.WriteStartElement("Setting");
                    writer.WriteAttributeString("key", "BitmapsResolution");
                    writer.WriteAttributeString("value", _BitmapsResolution.ToString());
                    writer.WriteEndElement();

                    #endregion

                    #region huff
                    // Huff values are written straight from the fields without asking
                    // FeatureManager, so they are saved whether or not Huff is available.
                    writer.WriteStartElement("Setting");
                    writer.WriteAttributeString("key", "HuffSymbol");
                    if (_HuffSymbol != null)
                        serializerRgSymbol.Serialize(writer, _HuffSymbol);
                    writer.WriteEndElement();

                    writer.WriteStartElement("Setting");
                    writer.WriteAttributeString("key", "HuffSymbolClosed");
                    if (_HuffSymbolClosed != null)
                        serializerRgSymbol.Serialize(writer, _HuffSymbolClosed);
                    writer.WriteEndElement();

                    writer.WriteStartElement("Setting");
                    writer.WriteAttributeString("key", "HuffSymbolNew");
                    if (_HuffSymbolNew != null)
                        serializerRgSymbol.Serialize(writer, _HuffSymbolNew);
                    writer.WriteEndElement();

                    writer.WriteStartElement("Setting");
                    writer.WriteAttributeString("key", "HuffLocationFont");
                    if (_HuffLocationFont != null)
                        serializerRgFont.Serialize(writer, _HuffLocationFont);
                    writer.WriteEndElement();

                    writer.WriteStartElement("Setting");
                    writer.WriteAttributeString("key", "HuffLocationFontClosed");
                    if (_HuffLocationFontClosed != null)
                        serializerRgFont.Serialize(writer, _HuffLocationFontClosed);
                    writer.WriteEndElement();

                    writer.WriteStartElement("Setting");
                    writer.WriteAttributeString("key", "HuffLocationFontNew");
                    if (_HuffLocationFontNew != null)
                        serializerRgFont.Serialize(writer, _HuffLocationFontNew);
                    writer.WriteEndElement();

                    writer.WriteStartElement("Setting");
                    writer.WriteAttributeString("key", "HuffSupplyRateColor1");
                    writer.WriteAttributeString("value", ColorTranslator.ToHtml(_HuffSupplyRateColor1));
                    writer.WriteEndElement();
                    writer.WriteStartElement("Setting");
                    writer.WriteAttributeString("key", "HuffSupplyRateColor2");
                    writer.WriteAttributeString("value", ColorTranslator.ToHtml(_HuffSupplyRateColor2));
                    writer.WriteEndElement();
                    writer.WriteStartElement("Setting");
                    writer.WriteAttributeString("key", "HuffSupplyRateColor3");
                    writer.WriteAttributeString("value", ColorTranslator.ToHtml(_HuffSupplyRateColor3));
                    writer.WriteEndElement();
                    writer.WriteStartElement("Setting");
                    writer.WriteAttributeString("key", "HuffSupplyRateColorRampType");
                    writer.WriteAttributeString("value", _HuffSupplyRateColorRampType);
                    writer.WriteEndElement();
                    writer.WriteStartElement("Setting");
                    writer.WriteAttributeString("key", "HuffSupplyRateColorCount");
                    // The count uses the invariant culture, and bool.ToString below writes True or
                    // False. Load reads both back with TryParse.
                    writer.WriteAttributeString("value", _HuffSupplyRateColorCount.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    writer.WriteEndElement();
                    writer.WriteStartElement("Setting");
                    writer.WriteAttributeString("key", "HuffSupplyRateColorRampReverse");
                    writer.WriteAttributeString("value", _HuffSupplyRateColorRampReverse.ToString());
                    writer.WriteEndElement();
                    #endregion
                    // SaveStyles writes its entries after all keys of this part and before the
                    // root element is closed, using the same writer and serializers.
                    SaveStyles(writer, serializerRgFont, serializerRgSymbol);
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                }
            }
            catch (Exception ex)
            {
                // Reported like a failed user settings write; Quit still saves the other files.
                AppLog.WriteLine("Writing Report Settings to file failed: {0}", ex.Message);
            }
		}
	
		/// <summary>
		/// Prefers the user's report settings file and returns true when it exists and loads
		/// without error. If loading it throws, the file is renamed with an .err suffix and false
		/// is returned, with fields possibly already updated from entries read before the error.
		/// Without a user file, the default file is loaded if it exists, and true is returned even
		/// when neither file exists.
		/// </summary>
		internal bool Load()
		{
			System.IO.FileInfo defaultFI = new  System.IO.FileInfo(UserSettings.DefaultReportSettingsFile);
			System.IO.FileInfo currentFI = new  System.IO.FileInfo(UserSettings.ReportSettingsFile);
			try
			{
				if(currentFI.Exists)
				{
					Load(UserSettings.ReportSettingsFile);
					return true;
				}
			}
			catch
			{
				try
				{
					// A failed rename, for example when an .err file already exists, is ignored,
					// and the method still returns false.
					currentFI.MoveTo(UserSettings.ReportSettingsFile + ".err");
				}
				catch
				{}
				return false;
			}
			// This step runs outside the try, so an error while reading the default file reaches
			// the caller as an exception rather than as false.
			if(defaultFI.Exists)
			{
				Load(UserSettings.DefaultReportSettingsFile);
			}
			return true;
		}

		/// <summary>
		/// Always writes the user file and never the default one, so the default file stays as the
		/// fallback that Load uses when no user file exists.
		/// </summary>
		internal void Save()
		{
			Save(UserSettings.ReportSettingsFile);
		}
		#endregion

		#region ICloneable Members

		/// <summary>
		/// Starts from a newly constructed instance, so the default fonts, symbols and InitStyles
		/// all run first and are then overwritten field by field. Fonts and symbols are duplicated
		/// with their own Clone, and arrays with Array.Clone, so the copy holds its own objects;
		/// Color and Size are structs and strings are immutable. Every font and symbol field must
		/// be non-null, since Clone is called on each.
		/// </summary>
		public object Clone()
		{
			ReportSettings reportSettings = new ReportSettings();
			reportSettings._Caption = (RgFont) _Caption.Clone();
			reportSettings._Chart1 = (RgFont) _Chart1.Clone();
			reportSettings._Chart2 = (RgFont) _Chart2.Clone();
			reportSettings._ChartBackgroundColor = _ChartBackgroundColor;
			reportSettings._ChartColor1 = _ChartColor1;
			reportSettings._ChartColor2 = _ChartColor2;
			reportSettings._ChartLegendBackground = _ChartLegendBackground;
			reportSettings._ChartLegendBorder = _ChartLegendBorder;
			reportSettings._ChartSize = _ChartSize;
			// Copying _CodeVersion means a Save on the clone writes the same version number as the
			// source would.
			reportSettings._CodeVersion = _CodeVersion;
			reportSettings._Default = (RgFont) _Default.Clone();
			reportSettings._Footer = (RgFont) _Footer.Clone();
			reportSettings._Header = (RgFont) _Header.Clone();
			reportSettings._GridBorderColor = _GridBorderColor;
			reportSettings._GridCell = (RgFont) _GridCell.Clone();
			reportSettings._GridCellBackground = _GridCellBackground;
			reportSettings._GridCellBackgroundHighlight = _GridCellBackgroundHighlight;
			reportSettings._GridCellBackgroundHighlight2 = _GridCellBackgroundHighlight2;
			reportSettings._GridCellPaddings = (float[]) _GridCellPaddings.Clone();
			reportSettings._GridHeader = (RgFont) _GridHeader.Clone();
			reportSettings._GridHeaderBackground = _GridHeaderBackground;
			reportSettings._GridHeaderLineColor = _GridHeaderLineColor;
			reportSettings._GridLineColor = _GridLineColor;
			reportSettings._Heading1 = (RgFont) _Heading1.Clone();
			reportSettings._Heading2 = (RgFont) _Heading2.Clone();
			reportSettings._Heading3 = (RgFont) _Heading3.Clone();
			reportSettings._Heading4 = (RgFont) _Heading4.Clone();
			reportSettings._Heading5 = (RgFont) _Heading5.Clone();
			reportSettings._MapSize = _MapSize;
			reportSettings._PageMargins = (float[]) _PageMargins.Clone();
			reportSettings._PagePaddings = (float[]) _PagePaddings.Clone();
			reportSettings._Version = _Version;
			reportSettings._BitmapsResolution = _BitmapsResolution;

			// huff props
			reportSettings._HuffSymbol = (RgSymbol) _HuffSymbol.Clone();
			reportSettings._HuffSymbolClosed = (RgSymbol) _HuffSymbolClosed.Clone();
			reportSettings._HuffSymbolNew = (RgSymbol) _HuffSymbolNew.Clone();
			reportSettings._HuffLocationFont = (RgFont) _HuffLocationFont.Clone();
			reportSettings._HuffLocationFontClosed = (RgFont) _HuffLocationFontClosed.Clone();
			reportSettings._HuffLocationFontNew = (RgFont) _HuffLocationFontNew.Clone();
			// Like the Huff symbols and fonts above, these fields are copied directly without
			// asking FeatureManager, so Clone works whether or not Huff is available.
			reportSettings._HuffSupplyRateColor1 = _HuffSupplyRateColor1;
			reportSettings._HuffSupplyRateColor2 = _HuffSupplyRateColor2;
			reportSettings._HuffSupplyRateColor3 = _HuffSupplyRateColor3;
			reportSettings._HuffSupplyRateColorRampType = _HuffSupplyRateColorRampType;
			reportSettings._HuffSupplyRateColorCount = _HuffSupplyRateColorCount;
			reportSettings._HuffSupplyRateColorRampReverse = _HuffSupplyRateColorRampReverse;
			// CloneStylesTo runs after every field of this part is set and receives the new
			// instance to finish the copy.
			CloneStylesTo(reportSettings);

			return reportSettings;

		}

		#endregion
	}
}
