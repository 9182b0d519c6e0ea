/*
 * Describes one border that is read from and written back to a report-definition XML element and
 * then applied to a grid of an Infragistics report. The XML constructor checks the node name and
 * copies each known attribute into the fields. SaveToElement writes every field back under the
 * same attribute names the parser reads. Materialize builds a single pen from the color, width and
 * dash style and assigns that one border to each side whose flag is set. Width is kept as a
 * millimetre value and converted to points only when drawing.
 */
using System;
using System.Text;
using System.Xml;
using Infragistics.Documents.Report;
using SymeLor.GeoMarketing.Shared;
using Infragistics.Documents.Report.Section;
using Infragistics.Documents.Report.Grid;
using Infragistics.Documents.Graphics;

namespace SymeLor.GeoMarketing.Gui
{
	public class PdfBorder : ReportMember,
										IReportElement
	{
		public static string XmlNameString = "border";
		private System.Drawing.Color _Color = System.Drawing.Color.Black;
		public System.Drawing.Color Color
		{
			get
			{
				return _Color;
			}
			set
			{
				_Color = value;
			}
		}
		/// <summary>
		/// Holds a DashStyle member name as text. It is parsed only when drawing, so a name that is
		/// not a member is stored without complaint and raises an exception from Enum.Parse in
		/// Materialize.
		/// </summary>
		private string _Style = DashStyle.Solid.ToString();
		public string PenStyle
		{
			get
			{
				return _Style;
			}
			set
			{
				_Style = value;
			}
		}
		/// <summary>
		/// All four side flags start false, so a border element without top, bottom, left or right
		/// attributes draws nothing.
		/// </summary>
		private bool _Top = false;
		public bool DrawTop
		{
			get
			{
				return _Top;
			}
			set
			{
				_Top = value;
			}
		}
		private bool _Bottom = false;
		public bool DrawBottom
		{
			get
			{
				return _Bottom;
			}
			set
			{
				_Bottom = value;
			}
		}
		private bool _Left = false;
		public bool DrawLeft
		{
			get
			{
				return _Left;
			}
			set
			{
				_Left = value;
			}
		}
		private bool _Right = false;
		public bool DrawRight
		{
			get
			{
				return _Right;
			}
			set
			{
				_Right = value;
			}
		}
		/// <summary>
		/// The default is one point expressed in millimetres; Materialize converts it back with
		/// MmToPoint when building the pen.
		/// </summary>
		private float _Width = (float)UnitConverter.PointToMm(1.0);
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
		/// <summary>
		/// The node name must equal "border" exactly, compared case-sensitively.
		/// </summary>
		public PdfBorder(XmlNode borderNode, PdfReport report)
		{
			if (report == null)
			{
				throw new NullReferenceException("Report must not be null!");
			}
			if (borderNode == null)
			{
				throw new NullReferenceException("Border node must not be null!");
			}
			if (borderNode.Name != XmlName)
			{
				throw new ArgumentException("Wrong node type. Type is " + borderNode.Name + " but should be "

					+ PdfBorder.XmlNameString);
			}
			// Report must be set before parsing, because the color attribute is resolved through
			// Report.GetColor.
			this.Report = report;
			this.FillBorderParameters(borderNode);
		}
		/// <summary>
		/// Leaves every default in place: black, solid, one point wide and no sides drawn.
		/// </summary>
		public PdfBorder(PdfReport report)
		{
			if (report == null)
			{
				throw new NullReferenceException("Report must not be null!");
			}
			this.Report = report;
		}
		private void FillBorderParameters(XmlNode borderNode)
		{
			if (borderNode == null)
			{
				throw new NullReferenceException("Border node must not be null!");
			}
			// Attributes are matched by exact, case-sensitive name, and unknown ones are ignored.
			// A value that fails to parse, for example top="yes", which bool.Parse rejects, is
			// swallowed by the empty catch, and that field keeps its prior value. bool.Parse
			// accepts "true" or "False" in any case, which covers the "True"/"False" that
			// SaveToElement writes.
			foreach (XmlAttribute attr in borderNode.Attributes)
			{
				try
				{
					switch (attr.Name)
					{
						case "color":
							_Color = Report.GetColor(attr.Value);
							break;
						case "style":
							_Style = attr.Value;
							break;
						case "width":
							_Width = PdfText.ParseFloat(attr.Value);
							break;
						case "top":
							_Top = bool.Parse(attr.Value);
							break;
						case "bottom":
							_Bottom = bool.Parse(attr.Value);
							break;
						case "left":
							_Left = bool.Parse(attr.Value);
							break;
						case "right":
							_Right = bool.Parse(attr.Value);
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
				throw new NullReferenceException("Parent node must not be null!");
			}
			// The new element is created by the owner document of parentNode and attached only at
			// the end, after all attributes are set.
			XmlNode borderNode = parentNode.OwnerDocument.CreateNode(XmlNodeType.Element, XmlName, "");

			// Append returns the attribute it added. The repeated Append of the same attribute
			// leaves a single copy, because the collection replaces an attribute with the same
			// name.
			XmlAttribute attr = borderNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("color"));
			attr.Value = Report.GetString(_Color);
			borderNode.Attributes.Append(attr);
			attr = borderNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("style"));
			attr.Value = _Style;
			borderNode.Attributes.Append(attr);
			attr = borderNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("top"));
			attr.Value = _Top.ToString();
			borderNode.Attributes.Append(attr);
			attr = borderNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("bottom"));
			attr.Value = _Bottom.ToString();
			borderNode.Attributes.Append(attr);
			attr = borderNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("left"));
			attr.Value = _Left.ToString();
			borderNode.Attributes.Append(attr);
			attr = borderNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("right"));
			attr.Value = _Right.ToString();
			borderNode.Attributes.Append(attr);
			attr = borderNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("width"));
			attr.Value = _Width.ToString();
			borderNode.Attributes.Append(attr);
      attr = borderNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("tag"));
      attr.Value = this.Tag.ToString();
      borderNode.Attributes.Append(attr);
      
			parentNode.AppendChild(borderNode);
		}
		public void Materialize(Infragistics.Documents.Report.Grid.IGrid grid)
		{
			if (grid == null)
			{
				throw new NullReferenceException("Grid must not be null");
			}
      // Skip is asked with this element's Tag; when it returns true, the grid is left untouched.
      if (this.Report.Skip(this.Tag))
      {
        return;
      }
			// One Border instance is shared by every side it is applied to. Sides whose flag is
			// false keep whatever border the grid already had.
			Border border = new Border(new Pen(new Infragistics.Documents.Graphics.Color(_Color), (float)UnitConverter.MmToPoint((double)_Width), GetDashStyle(_Style)));

			if (_Right)
			{
				grid.Borders.Right= border;
			}
			if (_Left)
			{
				grid.Borders.Left = border;
			}
			if (_Top)
			{
				grid.Borders.Top = border;
			}
			if (_Bottom)
			{
				grid.Borders.Bottom = border;
			}
		}
		/// <summary>
		/// Enum.Parse is case-sensitive here, so "solid" fails while "Solid", the default's
		/// ToString, succeeds; numeric text is accepted too.
		/// </summary>
		private DashStyle GetDashStyle(string style)
		{
			return (DashStyle)Enum.Parse(typeof(DashStyle), style);
		}
		#endregion
	}
}
