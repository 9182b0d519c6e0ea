/*
 * Models a layout group of a report definition: alignment, size, margins, paddings, background, an
 * optional border and an ordered list of child content. The XML constructor reads the group's
 * attributes. It then walks the child nodes, keeping the last border element and turning text,
 * grid and image elements into content in document order. SaveToElement writes the attributes, the
 * border and each content item back as child elements. The Materialize overloads add Infragistics
 * groups to a section, group, header or footer. For sections and groups, the Repeat value decides
 * whether one group is produced or one per step of the report's object, column or numeric-column
 * cursor, each with the same layout and its own materialized content.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Infragistics.Documents.Report;
using SymeLor.GeoMarketing.Shared;
using Infragistics.Documents.Report.Section;
using Infragistics.Documents.Report.Grid;
using Infragistics.Documents.Graphics;

namespace SymeLor.GeoMarketing.Gui
{
	public class PdfGroup : ReportMember,
												IReportElement,
												IPdfContent
	{
		#region fields & properties
		/// <summary>
		/// Alignment names must be constants because the alignment switches use them as case
		/// labels. They are also the values expected in the halignment and valignment attributes.
		/// </summary>
		public const string HAlignmentLeft = "left";
		public const string HAlignmentRight = "right";
		public const string HAlignmentCenter = "center";
		public const string HAlignmentJustified = "justified";
		public const string VAlignmentTop = "top";
		public const string VAlignmentMiddle = "middle";
		public const string VAlignmentBottom = "bottom";
		public static string XmlNameString = "group";
		private string _HAlignment = HAlignmentLeft;
		public string ContentAlignmentHorizontal
		{
			get
			{
				return _HAlignment;
			}
			set
			{
				_HAlignment = value;
			}
		}
		/// <summary>
		/// The default is middle, yet an unrecognised vertical value maps to top in
		/// GetVerticalAlignment.
		/// </summary>
		private string _VAlignment = VAlignmentMiddle;
		public string ContentAlignmentVertical
		{
			get
			{
				return _VAlignment;
			}
			set
			{
				_VAlignment = value;
			}
		}
		/// <summary>
		/// Any value other than the four RepeatFor names makes the section and group overloads of
		/// Materialize add nothing. The comparison is exact and case-sensitive, so "Columns" does
		/// not select column repetition.
		/// </summary>
		private string _Repeat = RepeatForNothing;
		public string Repeat
		{
			get
			{
				return _Repeat;
			}
			set
			{
				_Repeat = value;
			}
		}
		public static string RepeatForColumns = "columns";
		public static string RepeatForObjects = "objects";
		public static string RepeatForMembers = "members";
		public static string RepeatForNumericColumns = "numericcolumns";
		public static string RepeatForNothing = "none";
		/// <summary>
		/// Position is used only by the header and footer overloads, where it is converted to
		/// points and passed to AddGroup.
		/// </summary>
		private float _PositionLeft = 0.0f;
		public float PositionLeft
		{
			get
			{
				return _PositionLeft;
			}
			set
			{
				_PositionLeft = value;
			}
		}
		private float _PositionTop = 0.0f;
		public float PositionTop
		{
			get
			{
				return _PositionTop;
			}
			set
			{
				_PositionTop = value;
			}
		}
		/// <summary>
		/// Auto takes precedence: AbsoluteHeight and Height matter only when AutomaticHeight is
		/// false.
		/// </summary>
		private bool _AutoHeight = true;
		public bool AutomaticHeight
		{
			get
			{
				return _AutoHeight;
			}
			set
			{
				_AutoHeight = value;
			}
		}
		private bool _AbsoluteHeight = true;
		public bool AbsoluteHeight
		{
			get
			{
				return _AbsoluteHeight;
			}
			set
			{
				_AbsoluteHeight = value;
			}
		}
		/// <summary>
		/// Read as millimetres when AbsoluteHeight is true; otherwise it is passed unconverted to
		/// RelativeHeight.
		/// </summary>
		private float _Height = 20.0f;
		public float Height
		{
			get
			{
				return _Height;
			}
			set
			{
				_Height = value;
			}
		}
		/// <summary>
		/// Width follows the same rules as height, using the width flags and value.
		/// </summary>
		private bool _AutoWidth = true;
		public bool AutomaticWidth
		{
			get
			{
				return _AutoWidth;
			}
			set
			{
				_AutoWidth = value;
			}
		}
		private bool _AbsoluteWidth = true;
		public bool AbsoluteWidth
		{
			get
			{
				return _AbsoluteWidth;
			}
			set
			{
				_AbsoluteWidth = value;
			}
		}
		private float _Width = 20.0f;
		public float Width
		{
			get
			{
				return _Width;
			}
			set
			{
				_Width = value;
			}
		}
		private float _TopMargin = 0.0f;
		public float TopMargin
		{
			get
			{
				return _TopMargin;
			}
			set
			{
				_TopMargin = value;
			}
		}
		private float _BottomMargin = 0.0f;
		public float BottomMargin
		{
			get
			{
				return _BottomMargin;
			}
			set
			{
				_BottomMargin = value;
			}
		}
		private float _LeftMargin = 0.0f;
		public float LeftMargin
		{
			get
			{
				return _LeftMargin;
			}
			set
			{
				_LeftMargin = value;
			}
		}
		private float _RightMargin = 0.0f;
		public float RightMargin
		{
			get
			{
				return _RightMargin;
			}
			set
			{
				_RightMargin = value;
			}
		}
		/// <summary>
		/// Paddings default to one millimetre and margins to zero. All of them are millimetre
		/// values converted to points in MaterializeParameters.
		/// </summary>
		private float _TopPadding = 1.0f;
		public float TopPadding
		{
			get
			{
				return _TopPadding;
			}
			set
			{
				_TopPadding = value;
			}
		}
		private float _BottomPadding = 1.0f;
		public float BottomPadding
		{
			get
			{
				return _BottomPadding;
			}
			set
			{
				_BottomPadding = value;
			}
		}
		private float _LeftPadding = 1.0f;
		public float LeftPadding
		{
			get
			{
				return _LeftPadding;
			}
			set
			{
				_LeftPadding = value;
			}
		}
		private float _RightPadding = 1.0f;
		public float RightPadding
		{
			get
			{
				return _RightPadding;
			}
			set
			{
				_RightPadding = value;
			}
		}
		/// <summary>
		/// Transparent by default. The color is always set as the group's background, whether
		/// transparent or not.
		/// </summary>
		private System.Drawing.Color _BackgroundColor = System.Drawing.Color.Transparent;
		public System.Drawing.Color BackgroundColor
		{
			get
			{
				return _BackgroundColor;
			}
			set
			{
				_BackgroundColor = value;
			}
		}
		/// <summary>
		/// Null means no border. The group applies this border's settings itself in
		/// MaterializeParameters rather than calling the border's own Materialize.
		/// </summary>
		private PdfBorder _Border = null;
		public PdfBorder Border
		{
			get
			{
				return _Border;
			}
			set
			{
				_Border = value;
			}
		}
		private bool _KeepSolid = true;
		public bool KeepSolid
		{
			get
			{
				return _KeepSolid;
			}
			set
			{
				_KeepSolid = value;
			}
		}
		private bool _LayoutHorizontal = true;
		public bool LayoutHorizontal
		{
			get
			{
				return _LayoutHorizontal;
			}
			set
			{
				_LayoutHorizontal = value;
			}
		}
		/// <summary>
		/// Order here is the order in which content is saved and materialized. Each item must also
		/// implement IReportElement, since SaveToElement casts to it.
		/// </summary>
		private List<IPdfContent> _Content = new List<IPdfContent>();
		public List<IPdfContent> Content
		{
			get
			{
				return _Content;
			}
			set
			{
				_Content = value;
			}
		}

		#endregion fields & properties
		public PdfGroup(PdfReport report)
		{
			if (report == null)
			{
				throw new NullReferenceException("Report must not be null!");
			}
			this.Report = report;
		}
		public PdfGroup(XmlNode groupNode, PdfReport report)
		{
			if (report == null)
			{
				throw new NullReferenceException("Report must not be null!");
			}
			if (groupNode == null)
			{
				throw new NullReferenceException("Image node must not be null!");
			}
			if (groupNode.Name != XmlName)
			{
				throw new ArgumentException("Wrong node type. Type is " + groupNode.Name + " but should be "

					+ PdfGroup.XmlNameString);
			}
			// Report is set before attributes are parsed, because backgroundcolor is resolved
			// through Report.GetColor and the child constructors receive it.
			this.Report = report;
			this.FillGroupAttributes(groupNode);
			foreach (XmlNode childNode in groupNode.ChildNodes)
			{
				// A second border element replaces the first; children with any other name are
				// skipped.
				if (childNode.Name == PdfBorder.XmlNameString)
				{
					_Border = new PdfBorder(childNode, this.Report);
				}
				else if (childNode.Name == PdfText.XmlNameString)
				{
					_Content.Add(new PdfText(childNode, this.Report));
				}
				else if (childNode.Name == PdfGrid.XmlNameString)
				{
					_Content.Add(new PdfGrid(childNode, this.Report));
				}
				else if (childNode.Name == PdfImage.XmlNameString)
				{
					_Content.Add(new PdfImage(childNode, this.Report));
				}
			}
		}
		private void FillGroupAttributes(XmlNode groupNode)
		{
			if (groupNode == null)
			{
				throw new NullReferenceException("Image node must not be null");
			}
			// Attributes are matched by exact name and unknown ones are ignored. A value that
			// fails to parse is swallowed by the empty catch, so that field keeps its default or
			// earlier value.
			foreach (XmlAttribute attr in groupNode.Attributes)
			{
				try
				{
					switch (attr.Name)
					{
						case "halignment":
							_HAlignment = attr.Value;
							break;
						case "valignment":
							_VAlignment = attr.Value;
							break;
						case "keepsolid":
							_KeepSolid = bool.Parse(attr.Value);
							break;
						case "absoluteheight":
							_AbsoluteHeight = bool.Parse(attr.Value);
							break;
						case "absolutewidth":
							_AbsoluteWidth = bool.Parse(attr.Value);
							break;
						case "autoheight":
							_AutoHeight = bool.Parse(attr.Value);
							break;
						case "autowidth":
							_AutoWidth = bool.Parse(attr.Value);
							break;
						case "bottommargin":
							// ToString uses the current culture, so ParseFloat accepts a decimal
							// comma as well as a point.
							_BottomMargin = PdfText.ParseFloat(attr.Value);
							break;
						case "height":
							_Height = PdfText.ParseFloat(attr.Value);
							break;
						case "horizontal":
							_LayoutHorizontal = bool.Parse(attr.Value);
							break;
						case "leftmargin":
							_LeftMargin = PdfText.ParseFloat(attr.Value);
							break;
						case "rightmargin":
							_RightMargin = PdfText.ParseFloat(attr.Value);
							break;
						case "topmargin":
							_TopMargin = PdfText.ParseFloat(attr.Value);
							break;
						case "bottompadding":
							_BottomPadding = PdfText.ParseFloat(attr.Value);
							break;
						case "leftpadding":
							_LeftPadding = PdfText.ParseFloat(attr.Value);
							break;
						case "rightpadding":
							_RightPadding = PdfText.ParseFloat(attr.Value);
							break;
						case "toppadding":
							_TopPadding = PdfText.ParseFloat(attr.Value);
							break;
						case "width":
							_Width = PdfText.ParseFloat(attr.Value);
							break;
						case "backgroundcolor":
							_BackgroundColor = Report.GetColor(attr.Value);
							break;
						case "positionx":
							_PositionLeft = PdfText.ParseFloat(attr.Value);
							break;
						case "positiony":
							_PositionTop = PdfText.ParseFloat(attr.Value);
							break;
						case "repeat":
							_Repeat = attr.Value;
							break;
            case "tag":
              this.Tag = attr.Value;
              break;
					}
				}
				catch
				{ }
			}
		}
		#region IReportElement Members

		public string XmlName
		{
			get
			{
        return XmlNameString;
			}
		}

		public void SaveToElement(XmlNode parentNode)
		{
			if (parentNode == null)
			{
				throw new NullReferenceException("Image node must not be null");
			}
			// The element comes from parentNode's owner document and is appended to parentNode
			// only after its attributes and children are complete.
			XmlNode groupNode = parentNode.OwnerDocument.CreateNode(XmlNodeType.Element, XmlName, "");

			XmlAttribute attr = groupNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("autoheight"));
			attr.Value = _AutoHeight.ToString();
			groupNode.Attributes.Append(attr);
			attr = groupNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("halignment"));
			attr.Value = _HAlignment;
			groupNode.Attributes.Append(attr);
			attr = groupNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("valignment"));
			attr.Value = _VAlignment;
			groupNode.Attributes.Append(attr);
			attr = groupNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("absoluteheight"));
			attr.Value = _AbsoluteHeight.ToString();
			groupNode.Attributes.Append(attr);
			attr = groupNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("height"));
			attr.Value = _Height.ToString();
			groupNode.Attributes.Append(attr);
			attr = groupNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("autowidth"));
			attr.Value = _AutoWidth.ToString();
			groupNode.Attributes.Append(attr);
			attr = groupNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("absolutewidth"));
			attr.Value = _AbsoluteWidth.ToString();
			groupNode.Attributes.Append(attr);
			attr = groupNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("width"));
			attr.Value = _Width.ToString();
			groupNode.Attributes.Append(attr);
			attr = groupNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("keepsolid"));
			attr.Value = _KeepSolid.ToString();
			groupNode.Attributes.Append(attr);
			attr = groupNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("topmargin"));
			attr.Value = _TopMargin.ToString();
			groupNode.Attributes.Append(attr);
			attr = groupNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("bottommargin"));
			attr.Value = _BottomMargin.ToString();
			groupNode.Attributes.Append(attr);
			attr = groupNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("leftmargin"));
			attr.Value = _LeftMargin.ToString();
			groupNode.Attributes.Append(attr);
			attr = groupNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("rightmargin"));
			attr.Value = _RightMargin.ToString();
			groupNode.Attributes.Append(attr);
			attr = groupNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("toppadding"));
			attr.Value = _TopPadding.ToString();
			groupNode.Attributes.Append(attr);
			attr = groupNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("bottompadding"));
			attr.Value = _BottomPadding.ToString();
			groupNode.Attributes.Append(attr);
			attr = groupNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("leftpadding"));
			attr.Value = _LeftPadding.ToString();
			groupNode.Attributes.Append(attr);
			attr = groupNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("rightpadding"));
			attr.Value = _RightPadding.ToString();
			groupNode.Attributes.Append(attr);
			attr = groupNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("horizontal"));
			attr.Value = _LayoutHorizontal.ToString();
			groupNode.Attributes.Append(attr);
			attr = groupNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("backgroundcolor"));
			attr.Value = Report.GetString(_BackgroundColor);
			groupNode.Attributes.Append(attr);
			attr = groupNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("positionx"));
			attr.Value = _PositionLeft.ToString();
			groupNode.Attributes.Append(attr);
			attr = groupNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("positiony"));
			attr.Value = _PositionTop.ToString();
			groupNode.Attributes.Append(attr);
			attr = groupNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("repeat"));
			attr.Value = _Repeat.ToString();
			groupNode.Attributes.Append(attr);
      attr = groupNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("tag"));
      attr.Value = this.Tag.ToString();
      groupNode.Attributes.Append(attr);

			// The border is written before the content items. The constructor finds it by name in
			// any position, so the order only affects how the XML looks.
			if (_Border != null)
			{
				_Border.SaveToElement(groupNode);
			}

			// Each content item appends its own element under groupNode, in list order.
			foreach (IPdfContent content in _Content)
			{
				((IReportElement)content).SaveToElement(groupNode);
			}
			parentNode.AppendChild(groupNode);
		}
		public void Materialize(Infragistics.Documents.Report.Section.ISection section)
		{
			if (section == null)
			{
        throw new NullReferenceException("Section must not be null");
      }
      // Skip is checked once for the whole group, before any repetition starts.
      if (this.Report.Skip(this.Tag))
      {
        return;
      }
			// Exactly one branch runs. For example, Repeat = "numericcolumns" adds one group per
			// step of the report's numeric-column cursor and then returns.
			if (_Repeat == RepeatForColumns)
			{
				this.MaterializeWithRepeatedColumns(section, false);
				return;
			}
			if (_Repeat == RepeatForNumericColumns)
			{
				this.MaterializeWithRepeatedColumns(section, true);
        return;
			}
			if (_Repeat == RepeatForObjects)
			{
				this.MaterializeWithRepeatedObjects(section);
        return;
      }
      if (_Repeat == RepeatForNothing)
      {
        // Non-repeated case: a single group with this group's layout, holding each content item in
        // list order.
        IGroup reportGroup = section.AddGroup();
			  this.MaterializeParameters(reportGroup);
			  foreach (IPdfContent content in _Content)
			  {
				  content.Materialize(reportGroup);
			  }
      }
		}
		private void MaterializeWithRepeatedObjects(ISection section)
		{
			// The object cursor belongs to the shared report, so it is reset before the loop. If
			// NextObject returns false at once, no group is added.
			Report.ResetActiveObject();
			while (Report.NextObject())
			{
        // Each pass creates a fresh group with identical layout and materializes the whole content
        // list into it again, after NextObject has advanced the report's cursor.
        IGroup reportGroup = section.AddGroup();
				this.MaterializeParameters(reportGroup);
				foreach (IPdfContent content in _Content)
				{
					content.Materialize(reportGroup);
				}
			}
		}
		/// <summary>
		/// Same loop as the section overload, but each repeated group is nested under an existing
		/// group.
		/// </summary>
		private void MaterializeWithRepeatedObjects(IGroup group)
		{
			Report.ResetActiveObject();
			while (Report.NextObject())
			{
        IGroup reportGroup = group.AddGroup();
				this.MaterializeParameters(reportGroup);
				foreach (IPdfContent content in _Content)
				{
					content.Materialize(reportGroup);
				}
			}
		}
		/// <summary>
		/// numeric chooses how the cursor steps: NextColumn when false, NextNumericColumn when
		/// true. Both start from the same ResetActiveColumn call.
		/// </summary>
		private void MaterializeWithRepeatedColumns(ISection section, bool numeric)
		{
			Report.ResetActiveColumn();
			if (!numeric)
			{
				while (Report.NextColumn())
				{
          IGroup reportGroup = section.AddGroup();
					this.MaterializeParameters(reportGroup);
					foreach (IPdfContent content in _Content)
					{
						content.Materialize(reportGroup);
					}
				}
			}
			else
			{
				while (Report.NextNumericColumn())
				{
          IGroup reportGroup = section.AddGroup();
					this.MaterializeParameters(reportGroup);
					foreach (IPdfContent content in _Content)
					{
						content.Materialize(reportGroup);
					}
				}
			}
		}
		/// <summary>
		/// Same column loop as the section overload, adding the repeated groups as children of
		/// group.
		/// </summary>
		private void MaterializeWithRepeatedColumns(IGroup group, bool numeric)
		{
			Report.ResetActiveColumn();
			if (!numeric)
			{
				while (Report.NextColumn())
				{
          IGroup reportGroup = group.AddGroup();
					this.MaterializeParameters(reportGroup);
					foreach (IPdfContent content in _Content)
					{
						content.Materialize(reportGroup);
					}
				}
			}
			else
			{
				while (Report.NextNumericColumn())
				{
          IGroup reportGroup = group.AddGroup();
					this.MaterializeParameters(reportGroup);
					foreach (IPdfContent content in _Content)
					{
						content.Materialize(reportGroup);
					}
				}
			}
		}
		private void MaterializeParameters(IGroup reportGroup)
		{
			if (reportGroup == null)
			{
				throw new NullReferenceException("Report group node must not be null");
			}
			// Unknown alignment strings fall back to left horizontally and top vertically.
			ContentAlignment alignment = new ContentAlignment(this.GetHorizontalAlignment(_HAlignment), this.GetVerticalAlignment(_VAlignment));
			reportGroup.Alignment = alignment;
			reportGroup.Background = new Background(new Infragistics.Documents.Graphics.Color(_BackgroundColor));
			if (_Border != null)
			{
				// Built from the border's properties. Enum.Parse throws for a PenStyle that is not
				// a DashStyle member name, which stops the materialization.
				Border border = new Border(new Pen(new Infragistics.Documents.Graphics.Color(_Border.Color), (float)UnitConverter.MmToPoint((double)_Border.Width), (DashStyle)Enum.Parse(typeof(DashStyle), _Border.PenStyle)));

				if (_Border.DrawTop)
				{
					reportGroup.Borders.Top = border;
				}
				if (_Border.DrawBottom)
				{
					reportGroup.Borders.Bottom = border;
				}
				if (_Border.DrawLeft)
				{
					reportGroup.Borders.Left = border;
				}
				if (_Border.DrawRight)
				{
					reportGroup.Borders.Right = border;
				}
			}
			// Arguments go in left, right, top, bottom order, and each is converted from
			// millimetres to points.
			reportGroup.Paddings = new Paddings((float)UnitConverter.MmToPoint((double)_LeftPadding),
					(float)UnitConverter.MmToPoint((double)_RightPadding),
					(float)UnitConverter.MmToPoint((double)_TopPadding),
					(float)UnitConverter.MmToPoint((double)_BottomPadding));
			reportGroup.Margins = new Margins((float)UnitConverter.MmToPoint((double)_LeftMargin),
				(float)UnitConverter.MmToPoint((double)_RightMargin),
				(float)UnitConverter.MmToPoint((double)_TopMargin),
				(float)UnitConverter.MmToPoint((double)_BottomMargin));
			// Example: autoheight=false, absoluteheight=true, height=20 gives FixedHeight of
			// MmToPoint(20). With absoluteheight=false, the 20 goes straight into RelativeHeight.
			if (_AutoHeight)
			{
				reportGroup.Height = (Infragistics.Documents.Report.Height)AutoHeight.Instance;
			}
			else if (_AbsoluteHeight)
			{
				reportGroup.Height = (Infragistics.Documents.Report.Height)(new FixedHeight((float)UnitConverter.MmToPoint((double)_Height)));
			}
			else
			{
				reportGroup.Height = (Infragistics.Documents.Report.Height)(new RelativeHeight(_Height));
			}

			// The width uses the same three-way choice as the height: auto first, then fixed
			// millimetres converted to points, else relative.
			if (_AutoWidth)
			{
				reportGroup.Width = (Infragistics.Documents.Report.Width)AutoWidth.Instance;
			}
			else if (_AbsoluteWidth)
			{
				reportGroup.Width = (Infragistics.Documents.Report.Width)(new FixedWidth((float)UnitConverter.MmToPoint((double)_Width)));
			}
			else
			{
				reportGroup.Width = (Infragistics.Documents.Report.Width)(new RelativeWidth(_Width));
			}
			reportGroup.KeepSolid = _KeepSolid;
			// horizontal="True" maps to Layout.Horizontal; any false value maps to
			// Layout.Vertical.
			if (_LayoutHorizontal)
			{
				reportGroup.Layout = Infragistics.Documents.Report.Layout.Horizontal;
			}
			else
			{
				reportGroup.Layout = Infragistics.Documents.Report.Layout.Vertical;
			}
		}
		public void Materialize(Infragistics.Documents.Report.Section.ISectionHeader header)
		{
			if (header == null)
			{
				throw new NullReferenceException("Header must not be null");
			}
      if (this.Report.Skip(this.Tag))
      {
        return;
      }
			// The header group is placed at PositionLeft and PositionTop converted to points. Only
			// layout parameters are applied here; neither Repeat nor Content is consulted.
			IGroup group = header.AddGroup((float)UnitConverter.MmToPoint((double)_PositionLeft), (float)UnitConverter.MmToPoint((double)_PositionTop));
			MaterializeParameters(group);
		}
		public void Materialize(Infragistics.Documents.Report.Section.ISectionFooter footer)
		{
			if (footer == null)
			{
				throw new NullReferenceException("Footer must not be null");
			}
      if (this.Report.Skip(this.Tag))
      {
        return;
      }
			// Same placement and parameter handling as the header overload, for the footer.
			IGroup group = footer.AddGroup((float)UnitConverter.MmToPoint((double)_PositionLeft), (float)UnitConverter.MmToPoint((double)_PositionTop));
			MaterializeParameters(group);
		}
		public void Materialize(Infragistics.Documents.Report.IGroup group)
		{
			if (group == null)
			{
				throw new NullReferenceException("Group must not be null");
			}
      if (this.Report.Skip(this.Tag))
      {
        return;
      }
			// Mirrors the section overload, but adds the repeated or single groups as children of
			// group.
			if (_Repeat == RepeatForColumns)
			{
				this.MaterializeWithRepeatedColumns(group, false);
        return;
			}
			if (_Repeat == RepeatForNumericColumns)
			{
				this.MaterializeWithRepeatedColumns(group, true);
				return;
			}
			if (_Repeat == RepeatForObjects)
			{
				this.MaterializeWithRepeatedObjects(group);
				return;
			}
      if (_Repeat == RepeatForNothing)
      {
        IGroup reportGroup = group.AddGroup();
        this.MaterializeParameters(reportGroup);
        foreach (IPdfContent content in _Content)
        {
          content.Materialize(reportGroup);
        }
      }
		}
		#endregion
		/// <summary>
		/// Left is also the result for null or unrecognised values, since a switch on a null string
		/// reaches default.
		/// </summary>
		private Alignment GetHorizontalAlignment(string alignment)
		{
			switch (alignment)
			{
				case HAlignmentLeft:
					{
						return Infragistics.Documents.Report.Alignment.Left;
					}
				case HAlignmentCenter:
					{
						return Infragistics.Documents.Report.Alignment.Center;
					}
				case HAlignmentRight:
					{
						return Infragistics.Documents.Report.Alignment.Right;
					}
				case HAlignmentJustified:
					{
						return Infragistics.Documents.Report.Alignment.Justify;
					}
				default:
					{
						return Infragistics.Documents.Report.Alignment.Left;
					}
			}
		}
		/// <summary>
		/// Null or unrecognised values give top, not the middle default of
		/// ContentAlignmentVertical.
		/// </summary>
		private Alignment GetVerticalAlignment(string alignment)
		{
			switch (alignment)
			{
				case VAlignmentTop:
					{
						return Infragistics.Documents.Report.Alignment.Top;
					}
				case VAlignmentMiddle:
					{
						return Infragistics.Documents.Report.Alignment.Middle;
					}
				case VAlignmentBottom:
					{
						return Infragistics.Documents.Report.Alignment.Bottom;
					}
				default:
					{
						return Infragistics.Documents.Report.Alignment.Top;
					}
			}
		}
	}
}
