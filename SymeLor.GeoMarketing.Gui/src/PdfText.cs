/*
 * Holds the settings of one report text block (position, alignment, sizing mode, margins,
 * paddings, font, an optional border and the text itself) and moves them between XML and
 * Infragistics report output. An instance is created either empty from a report or from a "text"
 * element: FillTextParameters reads the element's attributes, and the constructor then takes the
 * border child and the text node. SaveToElement writes the same attribute names back, followed by
 * the border and the text as children. The Materialize overloads add an IText to a section,
 * header, footer, group or grid cell unless the report skips this element's tag, and
 * MaterializeParameters copies every setting onto it, converting millimetre lengths to points.
 */
using SymeLor.GeoMarketing.Shared;
using Infragistics.Documents.Report;
using Infragistics.Documents.Report.Grid;
using Infragistics.Documents.Report.Section;
using Infragistics.Documents.Report.Text;
using System;
using System.Drawing;
using System.Globalization;
using System.Xml;
namespace SymeLor.GeoMarketing.Gui
{
	/// <summary>
	/// All lengths are kept in millimetres and are turned into points only when the element is
	/// materialized; Report must be set before any parsing or output, because colours, skipping and
	/// line splitting all go through it.
	/// </summary>
	public class PdfText : ReportMember, IReportElement, IPdfContent
	{
		/// <summary>
		/// These literals are the only values the alignment mappers recognise; any other string
		/// stored in the alignment fields is kept and saved as is but renders as left or top.
		/// </summary>
		public const string HAlignmentLeft = "left";
		public const string HAlignmentRight = "right";
		public const string HAlignmentCenter = "center";
		public const string HAlignmentJustified = "justified";
		public const string VAlignmentTop = "top";
		public const string VAlignmentMiddle = "middle";
		public const string VAlignmentBottom = "bottom";
		private string _HAlignment = "left";
		private string _VAlignment = "top";
		/// <summary>
		/// The position is used only by the header and footer overloads; sections, groups and cells
		/// place the text themselves.
		/// </summary>
		private float _PositionLeft = 0f;
		private float _PositionTop = 0f;
		/// <summary>
		/// AutoHeight takes precedence over AbsoluteHeight, so AbsoluteHeight only matters when
		/// AutoHeight is false; the same holds for the width pair below.
		/// </summary>
		private bool _AutoHeight = true;
		private bool _AbsoluteHeight = true;
		/// <summary>
		/// Height is in millimetres when the height is absolute and is passed unconverted to
		/// RelativeHeight otherwise.
		/// </summary>
		private float _Height = 20f;
		private bool _AutoWidth = true;
		private bool _AbsoluteWidth = true;
		/// <summary>
		/// The default width is 50 points expressed in millimetres, so it matches the unit of
		/// widths read from XML.
		/// </summary>
		private float _Width = (float)UnitConverter.PointToMm(50.0);
		private bool _KeepSolid = false;
		private float _TopMargin;
		private float _BottomMargin;
		private float _LeftMargin;
		private float _RightMargin;
		private string _FontFamily = "Tahoma";
		private float _FontSize = 12f;
		/// <summary>
		/// The style is kept as an enum member name and parsed with Enum.Parse at materialize time,
		/// so a name that is not a FontStyle member is stored and saved without complaint but
		/// throws when rendering.
		/// </summary>
		private string _FontStyle = Infragistics.Documents.Graphics.FontStyle.Regular.ToString();
		private Color _FontColor = Color.Black;
		private float _TopPadding = 0f;
		private float _BottomPadding = 0f;
		private float _LeftPadding = 0f;
		private float _RightPadding = 0f;
		/// <summary>
		/// A null border means no Borders object is set on the output and no border child is saved.
		/// </summary>
		private PdfBorder _Border = null;
		private string _TextValue = "";
		/// <summary>
		/// Used both to check the element name on load and as the element name on save, so changing
		/// it changes which XML is accepted and produced.
		/// </summary>
		public static string XmlNameString = "text";
		public float PositionLeft
		{
			get
			{
				return this._PositionLeft;
			}
			set
			{
				this._PositionLeft = value;
			}
		}
		public float PositionTop
		{
			get
			{
				return this._PositionTop;
			}
			set
			{
				this._PositionTop = value;
			}
		}
		public string AlignmentHorizontal
		{
			get
			{
				return this._HAlignment;
			}
			set
			{
				this._HAlignment = value;
			}
		}
		public string AlignmentVertical
		{
			get
			{
				return this._VAlignment;
			}
			set
			{
				this._VAlignment = value;
			}
		}
		public bool AutomaticHeight
		{
			get
			{
				return this._AutoHeight;
			}
			set
			{
				this._AutoHeight = value;
			}
		}
		public bool AbsoluteHeight
		{
			get
			{
				return this._AbsoluteHeight;
			}
			set
			{
				this._AbsoluteHeight = value;
			}
		}
		/// <summary>
		/// The unit depends on AbsoluteHeight: millimetres when absolute, a raw relative value
		/// otherwise.
		/// </summary>
		public float Height
		{
			get
			{
				return this._Height;
			}
			set
			{
				this._Height = value;
			}
		}
		public bool AutomaticWidth
		{
			get
			{
				return this._AutoWidth;
			}
			set
			{
				this._AutoWidth = value;
			}
		}
		public bool AbsoluteWidth
		{
			get
			{
				return this._AbsoluteWidth;
			}
			set
			{
				this._AbsoluteWidth = value;
			}
		}
		public float Width
		{
			get
			{
				return this._Width;
			}
			set
			{
				this._Width = value;
			}
		}
		public bool KeepSolid
		{
			get
			{
				return this._KeepSolid;
			}
			set
			{
				this._KeepSolid = value;
			}
		}
		public float TopMargin
		{
			get
			{
				return this._TopMargin;
			}
			set
			{
				this._TopMargin = value;
			}
		}
		public float BottomMargin
		{
			get
			{
				return this._BottomMargin;
			}
			set
			{
				this._BottomMargin = value;
			}
		}
		public float LeftMargin
		{
			get
			{
				return this._LeftMargin;
			}
			set
			{
				this._LeftMargin = value;
			}
		}
		public float RightMargin
		{
			get
			{
				return this._RightMargin;
			}
			set
			{
				this._RightMargin = value;
			}
		}
		public string FontFamily
		{
			get
			{
				return this._FontFamily;
			}
			set
			{
				this._FontFamily = value;
			}
		}
		public float FontSize
		{
			get
			{
				return this._FontSize;
			}
			set
			{
				this._FontSize = value;
			}
		}
		public string FontStyles
		{
			get
			{
				return this._FontStyle;
			}
			set
			{
				this._FontStyle = value;
			}
		}
		public Color FontColor
		{
			get
			{
				return this._FontColor;
			}
			set
			{
				this._FontColor = value;
			}
		}
		public float TopPadding
		{
			get
			{
				return this._TopPadding;
			}
			set
			{
				this._TopPadding = value;
			}
		}
		public float BottomPadding
		{
			get
			{
				return this._BottomPadding;
			}
			set
			{
				this._BottomPadding = value;
			}
		}
		public float LeftPadding
		{
			get
			{
				return this._LeftPadding;
			}
			set
			{
				this._LeftPadding = value;
			}
		}
		public float RightPadding
		{
			get
			{
				return this._RightPadding;
			}
			set
			{
				this._RightPadding = value;
			}
		}
		public PdfBorder TextBorder
		{
			get
			{
				return this._Border;
			}
			set
			{
				this._Border = value;
			}
		}
		/// <summary>
		/// A stored value with several lines is split by Report.GetText during output, not here.
		/// </summary>
		public string Value
		{
			get
			{
				return this._TextValue;
			}
			set
			{
				this._TextValue = value;
			}
		}
		/// <summary>
		/// Attributes are read first, then the children; if several border elements or text nodes
		/// are present, the last one of each wins.
		/// </summary>
		public PdfText(XmlNode textNode, PdfReport report)
		{
			if (textNode == null)
			{
				throw new NullReferenceException("TextNode must not be null!");
			}
			if (report == null)
			{
				throw new NullReferenceException("Report must not be null!");
			}
			if (textNode.Name != PdfText.XmlNameString)
			{
				throw new ArgumentException("Wrong node type. Type is " + textNode.Name + " but should be " + PdfText.XmlNameString);
			}
			// Report has to be set before FillTextParameters, because the brushcolor attribute is
			// resolved through Report.GetColor.
			base.Report = report;
			this.FillTextParameters(textNode);
			foreach (XmlNode xmlNode in textNode.ChildNodes)
			{
				if (xmlNode.Name == PdfBorder.XmlNameString)
				{
					this._Border = new PdfBorder(xmlNode, base.Report);
				}
				// CDATA sections derive from XmlText and are picked up too, while whitespace nodes
				// are not XmlText and are ignored.
				if (xmlNode is XmlText)
				{
					this._TextValue = xmlNode.Value;
				}
			}
		}
		/// <summary>
		/// Every setting keeps its field default: no border, empty text, top-left alignment and
		/// automatic sizing.
		/// </summary>
		public PdfText(PdfReport report)
		{
			if (report == null)
			{
				throw new NullReferenceException("Report must not be null!");
			}
			base.Report = report;
		}
		/// <summary>
		/// Names are matched case-sensitively in lower case, unknown attributes are ignored, and
		/// each attribute has its own try block, so a bad value such as "yes" for a bool leaves
		/// only that field at its default while the remaining attributes are still read.
		/// </summary>
		private void FillTextParameters(XmlNode textNode)
		{
			if (textNode == null)
			{
				throw new NullReferenceException("TextNode must not be null!");
			}
			foreach (XmlAttribute xmlAttribute in textNode.Attributes)
			{
				try
				{
					string attributeName;
					if ((attributeName = xmlAttribute.Name) != null)
					{
						switch (attributeName)
						{
						case "absoluteheight":
							this._AbsoluteHeight = bool.Parse(xmlAttribute.Value);
							continue;
						case "absolutewidth":
							this._AbsoluteWidth = bool.Parse(xmlAttribute.Value);
							continue;
						case "autoheight":
							this._AutoHeight = bool.Parse(xmlAttribute.Value);
							continue;
						case "autowidth":
							this._AutoWidth = bool.Parse(xmlAttribute.Value);
							continue;
						case "bottommargin":
							// The ToString calls in SaveToElement use the current culture, so
							// numbers are read with either a dot or a comma as the decimal
							// separator, whatever the culture of this machine.
							this._BottomMargin = PdfText.ParseFloat(xmlAttribute.Value);
							continue;
						case "brushcolor":
							this._FontColor = base.Report.GetColor(xmlAttribute.Value);
							continue;
						case "fontfamily":
							this._FontFamily = xmlAttribute.Value;
							continue;
						case "fontsize":
							this._FontSize = PdfText.ParseFloat(xmlAttribute.Value);
							continue;
						case "fontstyle":
							this._FontStyle = xmlAttribute.Value;
							continue;
						case "halignment":
							this._HAlignment = xmlAttribute.Value;
							continue;
						case "height":
							this._Height = PdfText.ParseFloat(xmlAttribute.Value);
							continue;
						case "keepsolid":
							this._KeepSolid = bool.Parse(xmlAttribute.Value);
							continue;
						case "leftmargin":
							this._LeftMargin = PdfText.ParseFloat(xmlAttribute.Value);
							continue;
						case "rightmargin":
							this._RightMargin = PdfText.ParseFloat(xmlAttribute.Value);
							continue;
						case "topmargin":
							this._TopMargin = PdfText.ParseFloat(xmlAttribute.Value);
							continue;
						case "bottompadding":
							this._BottomPadding = PdfText.ParseFloat(xmlAttribute.Value);
							continue;
						case "leftpadding":
							this._LeftPadding = PdfText.ParseFloat(xmlAttribute.Value);
							continue;
						case "rightpadding":
							this._RightPadding = PdfText.ParseFloat(xmlAttribute.Value);
							continue;
						case "toppadding":
							this._TopPadding = PdfText.ParseFloat(xmlAttribute.Value);
							continue;
						case "valignment":
							this._VAlignment = xmlAttribute.Value;
							continue;
						case "width":
							this._Width = PdfText.ParseFloat(xmlAttribute.Value);
							continue;
						case "positionx":
							this._PositionLeft = PdfText.ParseFloat(xmlAttribute.Value);
							continue;
						case "positiony":
							this._PositionTop = PdfText.ParseFloat(xmlAttribute.Value);
							continue;
						// The tag is what Report.Skip is asked about before any output, so it
						// decides whether this text is rendered at all.
						case "tag":
							base.Tag = xmlAttribute.Value;
							continue;
						}
					}
				}
				catch
				{
				}
			}
		}
		/// <summary>
		/// The invariant culture is tried first, so "12.5" is read directly; otherwise commas
		/// become dots, so "12,5" becomes 12.5. Thousands separators are not allowed by
		/// NumberStyles.Float, so "1,234.5" fails the first try, becomes "1.234.5" and throws
		/// FormatException; inside FillTextParameters that exception is swallowed and the field
		/// keeps its default.
		/// </summary>
		internal static float ParseFloat(string value)
		{
			float result;
			if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
			{
				return result;
			}
			return float.Parse(value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture);
		}
		/// <summary>
		/// Matching is exact and case-sensitive, so null, "Center" or any other string yields
		/// Alignment.Left.
		/// </summary>
		private Alignment GetHorizontalAlignment(string alignment)
		{
			string value;
			if ((value = alignment) != null)
			{
				if (value == "left")
				{
					return Alignment.Left;
				}
				if (value == "center")
				{
					return Alignment.Center;
				}
				if (value == "right")
				{
					return Alignment.Right;
				}
				if (value == "justified")
				{
					return Alignment.Justify;
				}
			}
			return Alignment.Left;
		}
		/// <summary>
		/// As with the horizontal mapper, null or any unrecognised string yields Alignment.Top.
		/// </summary>
		private Alignment GetVerticalAlignment(string alignment)
		{
			string value;
			if ((value = alignment) != null)
			{
				if (value == "top")
				{
					return Alignment.Top;
				}
				if (value == "middle")
				{
					return Alignment.Middle;
				}
				if (value == "bottom")
				{
					return Alignment.Bottom;
				}
			}
			return Alignment.Top;
		}
		/// <summary>
		/// Declared with new, so code that holds this object through a ReportMember reference gets
		/// the base member instead of this one.
		/// </summary>
		public new string XmlName
		{
			get
			{
				return PdfText.XmlNameString;
			}
		}
		/// <summary>
		/// Writes every attribute that FillTextParameters reads, so a saved element reloads to the
		/// same settings; it is also declared with new and hides the base method in the same way.
		/// </summary>
		public new void SaveToElement(XmlNode parentNode)
		{
			if (parentNode == null)
			{
				throw new NullReferenceException("ParentNode must not be null!");
			}
			// The element is created without a namespace, matching the plain name comparison done
			// on load.
			XmlNode xmlNode = parentNode.OwnerDocument.CreateNode(XmlNodeType.Element, this.XmlName, "");
			XmlAttribute node = xmlNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("fontfamily"));
			node.Value = this._FontFamily;
			xmlNode.Attributes.Append(node);
			node = xmlNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("fontsize"));
			node.Value = this._FontSize.ToString();
			xmlNode.Attributes.Append(node);
			node = xmlNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("fontstyle"));
			node.Value = this._FontStyle;
			xmlNode.Attributes.Append(node);
			node = xmlNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("brushcolor"));
			// The colour is written with Report.GetString, the counterpart of the Report.GetColor
			// call used on load.
			node.Value = base.Report.GetString(this._FontColor);
			xmlNode.Attributes.Append(node);
			node = xmlNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("autoheight"));
			node.Value = this._AutoHeight.ToString();
			xmlNode.Attributes.Append(node);
			node = xmlNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("absoluteheight"));
			node.Value = this._AbsoluteHeight.ToString();
			xmlNode.Attributes.Append(node);
			node = xmlNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("height"));
			node.Value = this._Height.ToString();
			xmlNode.Attributes.Append(node);
			node = xmlNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("autowidth"));
			node.Value = this._AutoWidth.ToString();
			xmlNode.Attributes.Append(node);
			node = xmlNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("absolutewidth"));
			node.Value = this._AbsoluteWidth.ToString();
			xmlNode.Attributes.Append(node);
			node = xmlNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("width"));
			node.Value = this._Width.ToString();
			xmlNode.Attributes.Append(node);
			node = xmlNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("keepsolid"));
			node.Value = this._KeepSolid.ToString();
			xmlNode.Attributes.Append(node);
			node = xmlNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("topmargin"));
			node.Value = this._TopMargin.ToString();
			xmlNode.Attributes.Append(node);
			node = xmlNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("bottommargin"));
			node.Value = this._BottomMargin.ToString();
			xmlNode.Attributes.Append(node);
			node = xmlNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("leftmargin"));
			node.Value = this._LeftMargin.ToString();
			xmlNode.Attributes.Append(node);
			node = xmlNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("rightmargin"));
			node.Value = this._RightMargin.ToString();
			xmlNode.Attributes.Append(node);
			node = xmlNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("toppadding"));
			node.Value = this._TopPadding.ToString();
			xmlNode.Attributes.Append(node);
			node = xmlNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("bottompadding"));
			node.Value = this._BottomPadding.ToString();
			xmlNode.Attributes.Append(node);
			node = xmlNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("leftpadding"));
			node.Value = this._LeftPadding.ToString();
			xmlNode.Attributes.Append(node);
			node = xmlNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("rightpadding"));
			node.Value = this._RightPadding.ToString();
			xmlNode.Attributes.Append(node);
			node = xmlNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("halignment"));
			node.Value = this._HAlignment.ToString();
			xmlNode.Attributes.Append(node);
			node = xmlNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("valignment"));
			node.Value = this._VAlignment.ToString();
			xmlNode.Attributes.Append(node);
			node = xmlNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("positionx"));
			node.Value = this._PositionLeft.ToString();
			xmlNode.Attributes.Append(node);
			node = xmlNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("positiony"));
			node.Value = this._PositionTop.ToString();
			xmlNode.Attributes.Append(node);
			node = xmlNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("tag"));
			node.Value = base.Tag.ToString();
			xmlNode.Attributes.Append(node);
			// The element is attached to the parent first, and the border and text children are
			// added to it afterwards.
			parentNode.AppendChild(xmlNode);
			if (this._Border != null)
			{
				this._Border.SaveToElement(xmlNode);
			}
			// The text node comes after the border child, and the constructor finds it by node
			// type rather than position. An empty value writes nothing visible, and reloading
			// leaves Value as the empty string.
			XmlNode xmlNode2 = parentNode.OwnerDocument.CreateNode(XmlNodeType.Text, this.XmlName, "");
			xmlNode2.Value = this._TextValue;
			xmlNode.AppendChild(xmlNode2);
		}
		/// <summary>
		/// Text added to a section flows with the layout, so PositionLeft and PositionTop have no
		/// effect here.
		/// </summary>
		public void Materialize(ISection section)
		{
			if (section == null)
			{
				throw new NullReferenceException("Section must not be null!");
			}
			if (base.Report.Skip(base.Tag))
			{
				return;
			}
			IText text = section.AddText();
			this.MaterializeParameters(text, this._TextValue);
		}
		public void Materialize(ISectionHeader header)
		{
			if (header == null)
			{
				throw new NullReferenceException("Header must not be null!");
			}
			if (base.Report.Skip(base.Tag))
			{
				return;
			}
			// Header text is placed absolutely at the stored position, converted from millimetres
			// to points.
			IText text = header.AddText((float)UnitConverter.MmToPoint((double)this._PositionLeft), (float)UnitConverter.MmToPoint((double)this._PositionTop));
			this.MaterializeParameters(text, this._TextValue);
		}
		public void Materialize(ISectionFooter footer)
		{
			if (footer == null)
			{
				throw new NullReferenceException("Footer must not be null!");
			}
			if (base.Report.Skip(base.Tag))
			{
				return;
			}
			IText text = footer.AddText((float)UnitConverter.MmToPoint((double)this._PositionLeft), (float)UnitConverter.MmToPoint((double)this._PositionTop));
			this.MaterializeParameters(text, this._TextValue);
		}
		public void Materialize(IGroup group)
		{
			if (group == null)
			{
				throw new NullReferenceException("Footer must not be null!");
			}
			if (base.Report.Skip(base.Tag))
			{
				return;
			}
			IText text = group.AddText();
			this.MaterializeParameters(text, this._TextValue);
		}
		/// <summary>
		/// The text comes from the caller instead of Value, so one configured instance can render
		/// many cell values with the same style; a null text throws here, even though
		/// MaterializeParameters would accept it.
		/// </summary>
		public void Materialize(IGridCell aCell, string aText)
		{
			if (aCell == null)
			{
				throw new NullReferenceException("Cell must not be null!");
			}
			if (aText == null)
			{
				throw new NullReferenceException("Text must not be null!");
			}
			if (base.Report.Skip(base.Tag))
			{
				return;
			}
			IText text = aCell.AddText();
			this.MaterializeParameters(text, aText);
		}
		/// <summary>
		/// All layout settings are applied before the content is added; the order of the property
		/// assignments among themselves does not depend on one another.
		/// </summary>
		private void MaterializeParameters(IText text, string textValue)
		{
			if (text == null)
			{
				throw new NullReferenceException("Text must not be null!");
			}
			if (textValue == null)
			{
				textValue = "";
			}
			text.Alignment = new TextAlignment(this.GetHorizontalAlignment(this._HAlignment), this.GetVerticalAlignment(this._VAlignment));
			if (this._Border != null)
			{
				text.Borders = new Borders();
				// One Border object built from the PdfBorder colour, width and pen-style name is
				// shared by every side that is drawn; a pen style that is not a DashStyle member
				// throws here.
				Border border = new Border(new Infragistics.Documents.Graphics.Pen(new Infragistics.Documents.Graphics.Color(this._Border.Color), this._Border.Width, (Infragistics.Documents.Graphics.DashStyle)Enum.Parse(typeof(Infragistics.Documents.Graphics.DashStyle), this._Border.PenStyle)));
				if (this._Border.DrawTop)
				{
					text.Borders.Top = border;
				}
				if (this._Border.DrawBottom)
				{
					text.Borders.Bottom = border;
				}
				if (this._Border.DrawLeft)
				{
					text.Borders.Left = border;
				}
				if (this._Border.DrawRight)
				{
					text.Borders.Right = border;
				}
			}
			// The Margins and Paddings constructors receive their values in the order left, right,
			// top, bottom.
			text.Margins = new Margins((float)UnitConverter.MmToPoint((double)this._LeftMargin), (float)UnitConverter.MmToPoint((double)this._RightMargin), (float)UnitConverter.MmToPoint((double)this._TopMargin), (float)UnitConverter.MmToPoint((double)this._BottomMargin));
			text.Paddings = new Paddings((float)UnitConverter.MmToPoint((double)this._LeftPadding), (float)UnitConverter.MmToPoint((double)this._RightPadding), (float)UnitConverter.MmToPoint((double)this._TopPadding), (float)UnitConverter.MmToPoint((double)this._BottomPadding));
			text.Style = new Infragistics.Documents.Report.Text.Style(new Infragistics.Documents.Graphics.Font(this._FontFamily, this._FontSize, (Infragistics.Documents.Graphics.FontStyle)Enum.Parse(typeof(Infragistics.Documents.Graphics.FontStyle), this._FontStyle)), new Infragistics.Documents.Graphics.SolidColorBrush(new Infragistics.Documents.Graphics.Color(this._FontColor)));
			// For example, autoheight="false", absoluteheight="false" and height="50" give
			// RelativeHeight(50) with no unit conversion, while absoluteheight="true" would give a
			// FixedHeight of 50 mm in points.
			if (this._AutoHeight)
			{
				text.Height = AutoHeight.Instance;
			}
			else if (this._AbsoluteHeight)
			{
				text.Height = new FixedHeight((float)UnitConverter.MmToPoint((double)this._Height));
			}
			else
			{
				text.Height = new RelativeHeight(this._Height);
			}
			if (this._AutoWidth)
			{
				text.Width = AutoWidth.Instance;
			}
			else if (this._AbsoluteWidth)
			{
				text.Width = new FixedWidth((float)UnitConverter.MmToPoint((double)this._Width));
			}
			else
			{
				text.Width = new RelativeWidth(this._Width);
			}
			// Breaks are added only between lines, so three lines produce two line breaks, and an
			// empty array adds no content.
			string[] lines = base.Report.GetText(textValue);
			for (int i = 0; i < lines.Length; i++)
			{
				text.AddContent(lines[i]);
				if (i < lines.Length - 1)
				{
					text.AddLineBreak();
				}
			}
		}
	}
}
