/*
 * Holds the report's style settings (fonts, colours, pens and symbols), each starting from a
 * default set in its field initialiser, and moves them to and from the settings XML and into
 * clones. InitStyles builds the chart-legend and grid pens from the class's matching colour fields
 * and the four Huff symbols from clones of _HuffSymbol, so those fields must already hold their
 * values. Because InitStyles assigns without conditions, it has to run before LoadStyle or loaded
 * pens and Huff symbols are overwritten. LoadStyle takes one Setting element by its key,
 * SaveStyles writes every style as a Setting element in the form LoadStyle accepts, and
 * CloneStylesTo copies each field. The Huff symbol properties throw NotSupportedException unless
 * FeatureManager reports the Huff feature, while load, save and clone use the fields directly and
 * skip that check.
 */
using System;
using System.Drawing;
using System.Xml;
using System.Xml.Serialization;
using System.Globalization;

using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Api
{
	/// <summary>
	/// The styles of report and layout elements besides those of the charts and grids: legend,
	/// map and table fonts, background colours, pens and symbols. They are loaded, saved and
	/// cloned with the other settings under their own keys.
	/// </summary>
	public partial class ReportSettings
	{
		#region fonts
		/// <summary>
		/// Every font default is an Arial font passed with Color.Black and Color.Transparent. Sizes
		/// run from 7 (MapGrid) to 14 (TocHeading1), and only the legend and TOC headings use Bold.
		/// </summary>
		private RgFont _Legend1 = new RgFont(new System.Drawing.Font("Arial",12,FontStyle.Bold), Color.Black, Color.Transparent);
		/// <summary>
		/// The setters of the font, pen and symbol properties accept null. SaveStyles then writes a
		/// Setting element that holds only its key, and CloneStylesTo gives the clone null as well.
		/// </summary>
		public RgFont Legend1
		{
			get { return _Legend1; }
			set { _Legend1 = value; }
		}

		private RgFont _Legend2 = new RgFont(new System.Drawing.Font("Arial",10,FontStyle.Bold), Color.Black, Color.Transparent);
		public RgFont Legend2
		{
			get { return _Legend2; }
			set { _Legend2 = value; }
		}

		private RgFont _Legend3 = new RgFont(new System.Drawing.Font("Arial",9,FontStyle.Regular), Color.Black, Color.Transparent);
		public RgFont Legend3
		{
			get { return _Legend3; }
			set { _Legend3 = value; }
		}

		private RgFont _LegendContent = new RgFont(new System.Drawing.Font("Arial",8,FontStyle.Regular), Color.Black, Color.Transparent);
		public RgFont LegendContent
		{
			get { return _LegendContent; }
			set { _LegendContent = value; }
		}

		private RgFont _MapGrid = new RgFont(new System.Drawing.Font("Arial",7,FontStyle.Regular), Color.Black, Color.Transparent);
		public RgFont MapGrid
		{
			get { return _MapGrid; }
			set { _MapGrid = value; }
		}

		private RgFont _MapLabel = new RgFont(new System.Drawing.Font("Arial",8,FontStyle.Regular), Color.Black, Color.Transparent);
		public RgFont MapLabel
		{
			get { return _MapLabel; }
			set { _MapLabel = value; }
		}

		private RgFont _LayerTable = new RgFont(new System.Drawing.Font("Arial",8,FontStyle.Regular), Color.Black, Color.Transparent);
		public RgFont LayerTable
		{
			get { return _LayerTable; }
			set { _LayerTable = value; }
		}

		private RgFont _TocHeading1 = new RgFont(new System.Drawing.Font("Arial",14,FontStyle.Bold), Color.Black, Color.Transparent);
		public RgFont TocHeading1
		{
			get { return _TocHeading1; }
			set { _TocHeading1 = value; }
		}

		private RgFont _TocHeading2 = new RgFont(new System.Drawing.Font("Arial",11,FontStyle.Bold), Color.Black, Color.Transparent);
		public RgFont TocHeading2
		{
			get { return _TocHeading2; }
			set { _TocHeading2 = value; }
		}

		#endregion

		#region colours
		/// <summary>
		/// Colours are structs, so they are never null, and CloneStylesTo copies them by plain
		/// assignment.
		/// </summary>
		private Color _SolidBackground = Color.White;
		public Color SolidBackground
		{
			get { return _SolidBackground; }
			set { _SolidBackground = value; }
		}

		private Color _MapBackground = Color.White;
		public Color MapBackground
		{
			get { return _MapBackground; }
			set { _MapBackground = value; }
		}

		private Color _TextBackground = Color.Transparent;
		public Color TextBackground
		{
			get { return _TextBackground; }
			set { _TextBackground = value; }
		}

		private Color _ImageBackground = Color.Transparent;
		public Color ImageBackground
		{
			get { return _ImageBackground; }
			set { _ImageBackground = value; }
		}

		/// <summary>
		/// Colours built with FromArgb are saved by ColorTranslator.ToHtml as "#RRGGBB". This
		/// default, for example, is written as "#C80000" and read back as red 200, green 0, blue 0.
		/// </summary>
		private Color _ChartCutoff = Color.FromArgb(200, 0, 0);
		public Color ChartCutoff
		{
			get { return _ChartCutoff; }
			set { _ChartCutoff = value; }
		}

		private Color _GeoPolygon = Color.FromArgb(215, 220, 188);
		public Color GeoPolygon
		{
			get { return _GeoPolygon; }
			set { _GeoPolygon = value; }
		}

		private Color _DistrictLockColor = Color.FromArgb(211, 206, 204);
		public Color DistrictLockColor
		{
			get { return _DistrictLockColor; }
			set { _DistrictLockColor = value; }
		}

		#endregion

		#region pens
		/// <summary>
		/// RgPen(Color) sets only the fore colour of part 0; parts 1 and 2 keep the default
		/// description's values.
		/// </summary>
		private RgPen _SolidPen = new RgPen(Color.Black);
		public RgPen SolidPen
		{
			get { return _SolidPen; }
			set { _SolidPen = value; }
		}

		private RgPen _TextPen = new RgPen(Color.Transparent);
		public RgPen TextPen
		{
			get { return _TextPen; }
			set { _TextPen = value; }
		}

		private RgPen _MapPen = new RgPen(Color.Black);
		public RgPen MapPen
		{
			get { return _MapPen; }
			set { _MapPen = value; }
		}

		/// <summary>
		/// These four pens stay null until InitStyles builds them from the chart-legend and grid
		/// colour fields, so their getters return null before that call.
		/// </summary>
		private RgPen _ChartLegendBorderPen = null;
		public RgPen ChartLegendBorderPen
		{
			get { return _ChartLegendBorderPen; }
			set { _ChartLegendBorderPen = value; }
		}

		private RgPen _GridBorderPen = null;
		public RgPen GridBorderPen
		{
			get { return _GridBorderPen; }
			set { _GridBorderPen = value; }
		}

		private RgPen _GridLine = null;
		public RgPen GridLine
		{
			get { return _GridLine; }
			set { _GridLine = value; }
		}

		private RgPen _GridHeaderLine = null;
		public RgPen GridHeaderLine
		{
			get { return _GridHeaderLine; }
			set { _GridHeaderLine = value; }
		}

		private RgPen _GeoPen = new RgPen(Color.FromArgb(146, 133, 128));
		public RgPen GeoPen
		{
			get { return _GeoPen; }
			set { _GeoPen = value; }
		}

		private RgPen _GeoPolygonPen = new RgPen(Color.FromArgb(146, 133, 128));
		public RgPen GeoPolygonPen
		{
			get { return _GeoPolygonPen; }
			set { _GeoPolygonPen = value; }
		}

		private RgPen _LabelPen = new RgPen(Color.Black);
		public RgPen LabelPen
		{
			get { return _LabelPen; }
			set { _LabelPen = value; }
		}

		private RgPen _LineChartPen = new RgPen(Color.FromArgb(0, 135, 200));
		public RgPen LineChartPen
		{
			get { return _LineChartPen; }
			set { _LineChartPen = value; }
		}

		#endregion

		#region symbols
		private RgSymbol _DefaultSymbol = new RgSymbol(Color.FromArgb(0, 135, 200));
		public RgSymbol DefaultSymbol
		{
			get { return _DefaultSymbol; }
			set { _DefaultSymbol = value; }
		}

		/// <summary>
		/// The Huff symbols stay null until InitStyles fills them with clones of _HuffSymbol or
		/// LoadStyle reads them.
		/// </summary>
		private RgSymbol _HuffSymbolScaledPotential = null;
		public RgSymbol HuffSymbolScaledPotential
		{
			get
			{
				// The feature check runs on every read, so the same instance can return the field
				// at one time and throw at another if FeatureManager's answer changes.
				if (FeatureManager.SupportsFeature("Huff"))
					return _HuffSymbolScaledPotential;
				else
					throw new NotSupportedException("Huff not supported");
			}
			set
			{
				// When the feature is off, the value is not stored and the field keeps what it
				// had.
				if (FeatureManager.SupportsFeature("Huff"))
					_HuffSymbolScaledPotential = value;
				else
					throw new NotSupportedException("Huff not supported");
			}
		}

		private RgSymbol _HuffSymbolMarketShareChange = null;
		public RgSymbol HuffSymbolMarketShareChange
		{
			get
			{
				if (FeatureManager.SupportsFeature("Huff"))
					return _HuffSymbolMarketShareChange;
				else
					throw new NotSupportedException("Huff not supported");
			}
			set
			{
				if (FeatureManager.SupportsFeature("Huff"))
					_HuffSymbolMarketShareChange = value;
				else
					throw new NotSupportedException("Huff not supported");
			}
		}

		private RgSymbol _HuffSymbolIncrease = null;
		public RgSymbol HuffSymbolIncrease
		{
			get
			{
				if (FeatureManager.SupportsFeature("Huff"))
					return _HuffSymbolIncrease;
				else
					throw new NotSupportedException("Huff not supported");
			}
			set
			{
				if (FeatureManager.SupportsFeature("Huff"))
					_HuffSymbolIncrease = value;
				else
					throw new NotSupportedException("Huff not supported");
			}
		}

		private RgSymbol _HuffSymbolDecrease = null;
		public RgSymbol HuffSymbolDecrease
		{
			get
			{
				if (FeatureManager.SupportsFeature("Huff"))
					return _HuffSymbolDecrease;
				else
					throw new NotSupportedException("Huff not supported");
			}
			set
			{
				if (FeatureManager.SupportsFeature("Huff"))
					_HuffSymbolDecrease = value;
				else
					throw new NotSupportedException("Huff not supported");
			}
		}

		#endregion

		/// <summary>
		/// The pens drawn in the colours of the chart legend and grid start from those colours;
		/// the Huff symbols start as copies of the store symbol.
		/// </summary>
		private void InitStyles()
		{
			// Each pen is built with RgPen(Color), so only part 0's fore colour takes the colour
			// field's value. A loaded ChartLegendBorderPen, GridBorderPen, GridLine or
			// GridHeaderLine is lost if this runs after LoadStyle.
			_ChartLegendBorderPen = new RgPen(_ChartLegendBorder);
			_GridBorderPen = new RgPen(_GridBorderColor);
			_GridLine = new RgPen(_GridLineColor);
			_GridHeaderLine = new RgPen(_GridHeaderLineColor);
			// _HuffSymbol must be non-null here, or Clone throws NullReferenceException. The
			// result of Clone is cast to RgSymbol, so a clone of another type throws
			// InvalidCastException.
			_HuffSymbolScaledPotential = (RgSymbol) _HuffSymbol.Clone();
			_HuffSymbolMarketShareChange = (RgSymbol) _HuffSymbol.Clone();
			_HuffSymbolIncrease = (RgSymbol) _HuffSymbol.Clone();
			_HuffSymbolDecrease = (RgSymbol) _HuffSymbol.Clone();
		}

		/// <summary>
		/// Reads one style setting at the Setting start tag; returns false for a key that is no
		/// style.
		/// </summary>
		private bool LoadStyle(XmlReader reader, string key, XmlSerializer serializerRgFont, XmlSerializer serializerRgSymbol)
		{
			// The switch compares keys case-sensitively, so a key must match the property name
			// exactly to be loaded.
			switch (key)
			{
				case "Legend1":
					// Read moves the reader from the Setting start element onto its content, so
					// XmlSerializer.Deserialize starts at the serialized RgFont element. A failure
					// in Deserialize throws out of LoadStyle, unlike the pen cases, which absorb
					// failures.
					reader.Read();
					_Legend1 = (RgFont) serializerRgFont.Deserialize(reader);
					return true;
				case "Legend2":
					reader.Read();
					_Legend2 = (RgFont) serializerRgFont.Deserialize(reader);
					return true;
				case "Legend3":
					reader.Read();
					_Legend3 = (RgFont) serializerRgFont.Deserialize(reader);
					return true;
				case "LegendContent":
					reader.Read();
					_LegendContent = (RgFont) serializerRgFont.Deserialize(reader);
					return true;
				case "MapGrid":
					reader.Read();
					_MapGrid = (RgFont) serializerRgFont.Deserialize(reader);
					return true;
				case "MapLabel":
					reader.Read();
					_MapLabel = (RgFont) serializerRgFont.Deserialize(reader);
					return true;
				case "LayerTable":
					reader.Read();
					_LayerTable = (RgFont) serializerRgFont.Deserialize(reader);
					return true;
				case "TocHeading1":
					reader.Read();
					_TocHeading1 = (RgFont) serializerRgFont.Deserialize(reader);
					return true;
				case "TocHeading2":
					reader.Read();
					_TocHeading2 = (RgFont) serializerRgFont.Deserialize(reader);
					return true;
				case "SolidBackground":
				{
					// An empty value attribute keeps the current colour. Otherwise
					// ColorTranslator.FromHtml parses the text that SaveStyles wrote with ToHtml,
					// such as "#C80000" or a colour name.
					string val = reader.GetAttribute("value");
					if (val != "")
						_SolidBackground = ColorTranslator.FromHtml(val);
					return true;
				}
				case "MapBackground":
				{
					string val = reader.GetAttribute("value");
					if (val != "")
						_MapBackground = ColorTranslator.FromHtml(val);
					return true;
				}
				case "TextBackground":
				{
					string val = reader.GetAttribute("value");
					if (val != "")
						_TextBackground = ColorTranslator.FromHtml(val);
					return true;
				}
				case "ImageBackground":
				{
					string val = reader.GetAttribute("value");
					if (val != "")
						_ImageBackground = ColorTranslator.FromHtml(val);
					return true;
				}
				case "ChartCutoff":
				{
					string val = reader.GetAttribute("value");
					if (val != "")
						_ChartCutoff = ColorTranslator.FromHtml(val);
					return true;
				}
				case "GeoPolygon":
				{
					string val = reader.GetAttribute("value");
					if (val != "")
						_GeoPolygon = ColorTranslator.FromHtml(val);
					return true;
				}
				case "DistrictLockColor":
				{
					string val = reader.GetAttribute("value");
					if (val != "")
						_DistrictLockColor = ColorTranslator.FromHtml(val);
					return true;
				}
				case "SolidPen":
				{
					// CreateFromXml starts from a default pen and reads from the current Setting
					// node until the Pen end element. It returns null on any failure, in which
					// case the pen already held stays in place and LoadStyle still reports the key
					// as handled.
					RgPen pen = RgPen.CreateFromXml(reader);
					if (pen != null)
						_SolidPen = pen;
					return true;
				}
				case "TextPen":
				{
					RgPen pen = RgPen.CreateFromXml(reader);
					if (pen != null)
						_TextPen = pen;
					return true;
				}
				case "MapPen":
				{
					RgPen pen = RgPen.CreateFromXml(reader);
					if (pen != null)
						_MapPen = pen;
					return true;
				}
				case "ChartLegendBorderPen":
				{
					RgPen pen = RgPen.CreateFromXml(reader);
					// A successful read here replaces the pen that InitStyles built from
					// _ChartLegendBorder.
					if (pen != null)
						_ChartLegendBorderPen = pen;
					return true;
				}
				case "GridBorderPen":
				{
					RgPen pen = RgPen.CreateFromXml(reader);
					if (pen != null)
						_GridBorderPen = pen;
					return true;
				}
				case "GridLine":
				{
					RgPen pen = RgPen.CreateFromXml(reader);
					if (pen != null)
						_GridLine = pen;
					return true;
				}
				case "GridHeaderLine":
				{
					RgPen pen = RgPen.CreateFromXml(reader);
					if (pen != null)
						_GridHeaderLine = pen;
					return true;
				}
				case "GeoPen":
				{
					RgPen pen = RgPen.CreateFromXml(reader);
					if (pen != null)
						_GeoPen = pen;
					return true;
				}
				case "GeoPolygonPen":
				{
					RgPen pen = RgPen.CreateFromXml(reader);
					if (pen != null)
						_GeoPolygonPen = pen;
					return true;
				}
				case "LabelPen":
				{
					RgPen pen = RgPen.CreateFromXml(reader);
					if (pen != null)
						_LabelPen = pen;
					return true;
				}
				case "LineChartPen":
				{
					RgPen pen = RgPen.CreateFromXml(reader);
					if (pen != null)
						_LineChartPen = pen;
					return true;
				}
				// Symbols follow the font pattern: step onto the content, then deserialize with
				// the RgSymbol serializer.
				case "DefaultSymbol":
					reader.Read();
					_DefaultSymbol = (RgSymbol) serializerRgSymbol.Deserialize(reader);
					return true;
				case "HuffSymbolScaledPotential":
					reader.Read();
					// The field is set directly, so Huff symbols load even when FeatureManager
					// does not report the Huff feature, and the property getters would still
					// throw.
					_HuffSymbolScaledPotential = (RgSymbol) serializerRgSymbol.Deserialize(reader);
					return true;
				case "HuffSymbolMarketShareChange":
					reader.Read();
					_HuffSymbolMarketShareChange = (RgSymbol) serializerRgSymbol.Deserialize(reader);
					return true;
				case "HuffSymbolIncrease":
					reader.Read();
					_HuffSymbolIncrease = (RgSymbol) serializerRgSymbol.Deserialize(reader);
					return true;
				case "HuffSymbolDecrease":
					reader.Read();
					_HuffSymbolDecrease = (RgSymbol) serializerRgSymbol.Deserialize(reader);
					return true;
			}
			// False tells the caller that the key belongs to no style, so it can be handled
			// elsewhere.
			return false;
		}

		/// <summary>
		/// Writes the style settings in the layout LoadStyle reads.
		/// </summary>
		private void SaveStyles(XmlWriter writer, XmlSerializer serializerRgFont, XmlSerializer serializerRgSymbol)
		{
			// Each style becomes one Setting element with a key attribute. Fonts and symbols nest
			// their serialized form, colours use a value attribute, and pens nest the Pen element
			// from WriteToXml. The order of elements does not matter to LoadStyle, which
			// dispatches by key.
			writer.WriteStartElement("Setting");
			writer.WriteAttributeString("key", "Legend1");
			if (_Legend1 != null)
				serializerRgFont.Serialize(writer, _Legend1);
			writer.WriteEndElement();
			writer.WriteStartElement("Setting");
			writer.WriteAttributeString("key", "Legend2");
			if (_Legend2 != null)
				serializerRgFont.Serialize(writer, _Legend2);
			writer.WriteEndElement();
			writer.WriteStartElement("Setting");
			writer.WriteAttributeString("key", "Legend3");
			if (_Legend3 != null)
				serializerRgFont.Serialize(writer, _Legend3);
			writer.WriteEndElement();
			writer.WriteStartElement("Setting");
			writer.WriteAttributeString("key", "LegendContent");
			if (_LegendContent != null)
				serializerRgFont.Serialize(writer, _LegendContent);
			writer.WriteEndElement();
			writer.WriteStartElement("Setting");
			writer.WriteAttributeString("key", "MapGrid");
			if (_MapGrid != null)
				serializerRgFont.Serialize(writer, _MapGrid);
			writer.WriteEndElement();
			writer.WriteStartElement("Setting");
			writer.WriteAttributeString("key", "MapLabel");
			if (_MapLabel != null)
				serializerRgFont.Serialize(writer, _MapLabel);
			writer.WriteEndElement();
			writer.WriteStartElement("Setting");
			writer.WriteAttributeString("key", "LayerTable");
			if (_LayerTable != null)
				serializerRgFont.Serialize(writer, _LayerTable);
			writer.WriteEndElement();
			writer.WriteStartElement("Setting");
			writer.WriteAttributeString("key", "TocHeading1");
			if (_TocHeading1 != null)
				serializerRgFont.Serialize(writer, _TocHeading1);
			writer.WriteEndElement();
			writer.WriteStartElement("Setting");
			writer.WriteAttributeString("key", "TocHeading2");
			if (_TocHeading2 != null)
				serializerRgFont.Serialize(writer, _TocHeading2);
			writer.WriteEndElement();
			writer.WriteStartElement("Setting");
			writer.WriteAttributeString("key", "SolidBackground");
			// ColorTranslator.ToHtml writes only red, green and blue for an unnamed colour, so any
			// alpha in such a colour is not stored.
			writer.WriteAttributeString("value", ColorTranslator.ToHtml(_SolidBackground));
			writer.WriteEndElement();
			writer.WriteStartElement("Setting");
			writer.WriteAttributeString("key", "MapBackground");
			writer.WriteAttributeString("value", ColorTranslator.ToHtml(_MapBackground));
			writer.WriteEndElement();
			writer.WriteStartElement("Setting");
			writer.WriteAttributeString("key", "TextBackground");
			writer.WriteAttributeString("value", ColorTranslator.ToHtml(_TextBackground));
			writer.WriteEndElement();
			writer.WriteStartElement("Setting");
			writer.WriteAttributeString("key", "ImageBackground");
			writer.WriteAttributeString("value", ColorTranslator.ToHtml(_ImageBackground));
			writer.WriteEndElement();
			writer.WriteStartElement("Setting");
			writer.WriteAttributeString("key", "ChartCutoff");
			writer.WriteAttributeString("value", ColorTranslator.ToHtml(_ChartCutoff));
			writer.WriteEndElement();
			writer.WriteStartElement("Setting");
			writer.WriteAttributeString("key", "GeoPolygon");
			writer.WriteAttributeString("value", ColorTranslator.ToHtml(_GeoPolygon));
			writer.WriteEndElement();
			writer.WriteStartElement("Setting");
			writer.WriteAttributeString("key", "DistrictLockColor");
			writer.WriteAttributeString("value", ColorTranslator.ToHtml(_DistrictLockColor));
			writer.WriteEndElement();
			writer.WriteStartElement("Setting");
			writer.WriteAttributeString("key", "SolidPen");
			// WriteToXml writes a Pen element with three PenPart children and the start and end
			// arrows. It returns a bool, which is not checked here.
			if (_SolidPen != null)
				_SolidPen.WriteToXml(writer);
			writer.WriteEndElement();
			writer.WriteStartElement("Setting");
			writer.WriteAttributeString("key", "TextPen");
			if (_TextPen != null)
				_TextPen.WriteToXml(writer);
			writer.WriteEndElement();
			writer.WriteStartElement("Setting");
			writer.WriteAttributeString("key", "MapPen");
			if (_MapPen != null)
				_MapPen.WriteToXml(writer);
			writer.WriteEndElement();
			writer.WriteStartElement("Setting");
			writer.WriteAttributeString("key", "ChartLegendBorderPen");
			if (_ChartLegendBorderPen != null)
				_ChartLegendBorderPen.WriteToXml(writer);
			writer.WriteEndElement();
			writer.WriteStartElement("Setting");
			writer.WriteAttributeString("key", "GridBorderPen");
			if (_GridBorderPen != null)
				_GridBorderPen.WriteToXml(writer);
			writer.WriteEndElement();
			writer.WriteStartElement("Setting");
			writer.WriteAttributeString("key", "GridLine");
			if (_GridLine != null)
				_GridLine.WriteToXml(writer);
			writer.WriteEndElement();
			writer.WriteStartElement("Setting");
			writer.WriteAttributeString("key", "GridHeaderLine");
			if (_GridHeaderLine != null)
				_GridHeaderLine.WriteToXml(writer);
			writer.WriteEndElement();
			writer.WriteStartElement("Setting");
			writer.WriteAttributeString("key", "GeoPen");
			if (_GeoPen != null)
				_GeoPen.WriteToXml(writer);
			writer.WriteEndElement();
			writer.WriteStartElement("Setting");
			writer.WriteAttributeString("key", "GeoPolygonPen");
			if (_GeoPolygonPen != null)
				_GeoPolygonPen.WriteToXml(writer);
			writer.WriteEndElement();
			writer.WriteStartElement("Setting");
			writer.WriteAttributeString("key", "LabelPen");
			if (_LabelPen != null)
				_LabelPen.WriteToXml(writer);
			writer.WriteEndElement();
			writer.WriteStartElement("Setting");
			writer.WriteAttributeString("key", "LineChartPen");
			if (_LineChartPen != null)
				_LineChartPen.WriteToXml(writer);
			writer.WriteEndElement();
			writer.WriteStartElement("Setting");
			writer.WriteAttributeString("key", "DefaultSymbol");
			if (_DefaultSymbol != null)
				serializerRgSymbol.Serialize(writer, _DefaultSymbol);
			writer.WriteEndElement();
			writer.WriteStartElement("Setting");
			writer.WriteAttributeString("key", "HuffSymbolScaledPotential");
			// Huff symbols are written from their fields, so they are saved even when the Huff
			// feature is off.
			if (_HuffSymbolScaledPotential != null)
				serializerRgSymbol.Serialize(writer, _HuffSymbolScaledPotential);
			writer.WriteEndElement();
			writer.WriteStartElement("Setting");
			writer.WriteAttributeString("key", "HuffSymbolMarketShareChange");
			if (_HuffSymbolMarketShareChange != null)
				serializerRgSymbol.Serialize(writer, _HuffSymbolMarketShareChange);
			writer.WriteEndElement();
			writer.WriteStartElement("Setting");
			writer.WriteAttributeString("key", "HuffSymbolIncrease");
			if (_HuffSymbolIncrease != null)
				serializerRgSymbol.Serialize(writer, _HuffSymbolIncrease);
			writer.WriteEndElement();
			writer.WriteStartElement("Setting");
			writer.WriteAttributeString("key", "HuffSymbolDecrease");
			if (_HuffSymbolDecrease != null)
				serializerRgSymbol.Serialize(writer, _HuffSymbolDecrease);
			writer.WriteEndElement();
		}

		/// <summary>
		/// Copies the styles into a clone; fonts, pens and symbols get their own copies.
		/// </summary>
		private void CloneStylesTo(ReportSettings reportSettings)
		{
			// Fonts are copied with Clone and cast back to RgFont; a null font stays null in the
			// clone.
			reportSettings._Legend1 = _Legend1 == null ? null : (RgFont) _Legend1.Clone();
			reportSettings._Legend2 = _Legend2 == null ? null : (RgFont) _Legend2.Clone();
			reportSettings._Legend3 = _Legend3 == null ? null : (RgFont) _Legend3.Clone();
			reportSettings._LegendContent = _LegendContent == null ? null : (RgFont) _LegendContent.Clone();
			reportSettings._MapGrid = _MapGrid == null ? null : (RgFont) _MapGrid.Clone();
			reportSettings._MapLabel = _MapLabel == null ? null : (RgFont) _MapLabel.Clone();
			reportSettings._LayerTable = _LayerTable == null ? null : (RgFont) _LayerTable.Clone();
			reportSettings._TocHeading1 = _TocHeading1 == null ? null : (RgFont) _TocHeading1.Clone();
			reportSettings._TocHeading2 = _TocHeading2 == null ? null : (RgFont) _TocHeading2.Clone();
			reportSettings._SolidBackground = _SolidBackground;
			reportSettings._MapBackground = _MapBackground;
			reportSettings._TextBackground = _TextBackground;
			reportSettings._ImageBackground = _ImageBackground;
			reportSettings._ChartCutoff = _ChartCutoff;
			reportSettings._GeoPolygon = _GeoPolygon;
			reportSettings._DistrictLockColor = _DistrictLockColor;
			// Pens are copied with DeepClone, which builds a new RgPen through the copy
			// constructor. The copy gets its own parts array and its own part and arrow wrappers.
			reportSettings._SolidPen = _SolidPen == null ? null : _SolidPen.DeepClone();
			reportSettings._TextPen = _TextPen == null ? null : _TextPen.DeepClone();
			reportSettings._MapPen = _MapPen == null ? null : _MapPen.DeepClone();
			reportSettings._ChartLegendBorderPen = _ChartLegendBorderPen == null ? null : _ChartLegendBorderPen.DeepClone();
			reportSettings._GridBorderPen = _GridBorderPen == null ? null : _GridBorderPen.DeepClone();
			reportSettings._GridLine = _GridLine == null ? null : _GridLine.DeepClone();
			reportSettings._GridHeaderLine = _GridHeaderLine == null ? null : _GridHeaderLine.DeepClone();
			reportSettings._GeoPen = _GeoPen == null ? null : _GeoPen.DeepClone();
			reportSettings._GeoPolygonPen = _GeoPolygonPen == null ? null : _GeoPolygonPen.DeepClone();
			reportSettings._LabelPen = _LabelPen == null ? null : _LabelPen.DeepClone();
			reportSettings._LineChartPen = _LineChartPen == null ? null : _LineChartPen.DeepClone();
			// Symbols use DeepClone and keep null as null. The Huff fields below are copied
			// without the feature check, so a clone carries them even when the Huff feature is
			// off.
			reportSettings._DefaultSymbol = _DefaultSymbol == null ? null : _DefaultSymbol.DeepClone();
			reportSettings._HuffSymbolScaledPotential = _HuffSymbolScaledPotential == null ? null : _HuffSymbolScaledPotential.DeepClone();
			reportSettings._HuffSymbolMarketShareChange = _HuffSymbolMarketShareChange == null ? null : _HuffSymbolMarketShareChange.DeepClone();
			reportSettings._HuffSymbolIncrease = _HuffSymbolIncrease == null ? null : _HuffSymbolIncrease.DeepClone();
			reportSettings._HuffSymbolDecrease = _HuffSymbolDecrease == null ? null : _HuffSymbolDecrease.DeepClone();
		}
	}
}
