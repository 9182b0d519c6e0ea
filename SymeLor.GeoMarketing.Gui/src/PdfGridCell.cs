/*
 * Carries the formatting of one report grid cell: paddings, height mode, alignment strings,
 * background color and optional border and text formats. The XML constructor reads these from a
 * "cell" node's attributes and child nodes, and the properties can also set them. SaveToElement
 * writes the same attributes and child nodes back, so a cell round-trips through the report XML.
 * FillCell applies the settings to an Infragistics grid cell. It builds the Infragistics
 * alignment, background, border and padding objects on its first call and reuses them afterwards,
 * and it hands the text to PdfText.Materialize last.
 */
using System;
using System.Xml;
using Ig = Infragistics.Documents.Report;
using Igr = Infragistics.Documents.Report.Grid;
using Doc = Infragistics.Documents.Graphics;
using SymeLor.GeoMarketing.Shared;
using System.Drawing;
using System.Text;

namespace SymeLor.GeoMarketing.Gui
{
	/// <summary>
	/// Holds all information needed for the formatting of a grid cell.
	/// </summary>
	public class PdfGridCell : ReportMember, IReportElement
	{
		/// <summary>
		/// Element name checked by the XML constructor and used for the node SaveToElement writes;
		/// PdfGridHeader matches its child nodes against it too.
		/// </summary>
		public static string XmlNameString = "cell";
		/// <summary>
		/// These constants are the only strings GetHorizontalAlignment and GetVerticalAlignment
		/// recognise, and the match is exact and case-sensitive.
		/// </summary>
		public const string HAlignmentLeft = "left";
		public const string HAlignmentRight = "right";
		public const string HAlignmentCenter = "center";
		public const string HAlignmentJustified = "justified";
		public const string VAlignmentTop = "top";
		public const string VAlignmentMiddle = "middle";
		public const string VAlignmentBottom = "bottom";

		//Attributes
		private float _TopPadding = 0F;
		/// <summary>
		/// Paddings are held in millimetres; FillCell converts them to points with
		/// UnitConverter.MmToPoint.
		/// </summary>
		private float _BottomPadding = 0F;
		private float _LeftPadding = 0F;
		private float _RightPadding = 0F;
		private PdfBorder _Border;
		private PdfText _TextFormat;
		/// <summary>
		/// Height mode: _AutoHeight wins over everything; otherwise _AbsoluteHeight chooses between
		/// a fixed height of _Height millimetres and a relative height of the raw _Height value.
		/// </summary>
		private bool _AutoHeight = true;
		private bool _AbsoluteHeight = true;
		private float _Height = 10;
		/// <summary>
		/// Numeric cells default to right alignment and other cells to left; FillCell picks one by
		/// its numeric argument, and both share _VAlignment.
		/// </summary>
		private string _HAlignmentDefault = HAlignmentLeft;
		private string _HAlignmentNumeric = HAlignmentRight;
		private string _VAlignment = VAlignmentMiddle;
		private Color _BackgroundColor = Color.White;

		public bool AutomaticHeight
		{
			get { return _AutoHeight; }
			set { _AutoHeight = value; }
		}

		public bool AbsoluteHeight
		{
			get { return _AbsoluteHeight; }
			set { _AbsoluteHeight = value; }
		}

		public float Height
		{
			get { return _Height; }
			set { _Height = value; }
		}

		public string ContentAlignmentHorizontalDefault
		{
			get { return _HAlignmentDefault; }
			set { _HAlignmentDefault = value; }
		}

		public string ContentAlignmentHorizontalNumeric
		{
			get { return _HAlignmentNumeric; }
			set { _HAlignmentNumeric = value; }
		}

		public string ContentAlignmentVertical
		{
			get { return _VAlignment; }
			set { _VAlignment = value; }
		}

		public Color BackgroundColor
		{
			get { return _BackgroundColor; }
			set { _BackgroundColor = value; }
		}

		public float TopPadding
		{
			get { return _TopPadding; }
			set { _TopPadding = value; }
		}

		public float BottomPadding
		{
			get { return _BottomPadding; }
			set { _BottomPadding = value; }
		}

		public float LeftPadding
		{
			get { return _LeftPadding; }
			set { _LeftPadding = value; }
		}

		public float RightPadding
		{
			get { return _RightPadding; }
			set { _RightPadding = value; }
		}

		public PdfBorder Border
		{
			get { return _Border; }
			set { _Border = value; }
		}

		public PdfText TextFormat
		{
			get { return _TextFormat; }
			set { _TextFormat = value; }
		}

		/// <summary>
		/// Infragistics objects cached by FillCell: each is built on the first call that needs it
		/// and reused, so property changes made after that call do not reach them.
		/// </summary>
		private Ig.ContentAlignment _ContentAlignmentDefault;
		private Ig.ContentAlignment _ContentAlignmentNumeric;
		private Ig.Background _Background;
		private Ig.Borders _Borders;
		private Ig.Paddings _Paddings;

		/// <summary>
		/// Creates a PdfGridCell from a given grid cell node
		/// </summary>
		/// <param name="cellNode"></param>
		/// <param name="report"></param>
		public PdfGridCell(XmlNode cellNode, PdfReport report)
		{
			if (report == null)
			{
                throw new NullReferenceException("Report must not be null!");
			}
			if (cellNode == null)
			{
                throw new NullReferenceException("Cell node must not be null!");
			}
			if (cellNode.Name != XmlName)
			{
				throw new ArgumentException("Wrong node type. Type is " + cellNode.Name + " but should be " + XmlName);
			}

            // Report is set before FillCellParameters because the backgroundcolor attribute is
            // resolved through Report.GetColor.
            Report = report;
            FillCellParameters(cellNode);
			// Only border and text children are recognised; if one appears more than once the last
			// wins, and a node without a text child leaves TextFormat null, unlike the other
			// constructor.
			foreach (XmlNode child in cellNode.ChildNodes)
			{
				if (child.Name == PdfBorder.XmlNameString)
				{
					_Border = new PdfBorder(child, Report);
				}
				if (child.Name == PdfText.XmlNameString)
				{
					_TextFormat = new PdfText(child, Report);
				}
			}
		}

		/// <summary>
		/// Creates a new PdfGridCell from scratch
		/// </summary>
		/// <param name="report"></param>
		public PdfGridCell(PdfReport report)
		{
			if (report == null)
			{
                throw new NullReferenceException("Report must not be null!");
			}
            Report = report;
			// A cell built from scratch has a text format but no border, so FillCell sets no
			// borders until Border is assigned.
			_TextFormat = new PdfText(report);
		}

		/// <param name="aCell"></param>
		/// <param name="text"></param>
		/// <param name="numeric"></param>
		public void FillCell(Igr.IGridCell aCell, string text, bool numeric)
		{
			if (aCell == null)
			{
				throw new NullReferenceException("Cell must not be null!");
			}
			// A null text becomes an empty string before it reaches PdfText.Materialize.
			if (text == null)
			{
				text = "";
			}

			// Example: autoheight false, absoluteheight true, height 10 gives a FixedHeight of
			// MmToPoint(10) points; with absoluteheight false the same cell gets
			// RelativeHeight(10). The height is evaluated on every call, unlike the cached objects
			// below.
			if (_AutoHeight)
			{
				aCell.Height = Ig.AutoHeight.Instance;
			}
			else if (_AbsoluteHeight)
			{
				aCell.Height = new Ig.FixedHeight(UnitConverter.MmToPoint(_Height));
			}
			else
			{
				aCell.Height = new Ig.RelativeHeight(_Height);
			}
			
			// Both alignments are built once from the strings current at the first call; an
			// unrecognised horizontal string falls back to left and a vertical one to top.
			if (_ContentAlignmentDefault == null)
			{
				_ContentAlignmentDefault = new Ig.ContentAlignment();
				_ContentAlignmentDefault.Horizontal = GetHorizontalAlignment(_HAlignmentDefault);
				_ContentAlignmentDefault.Vertical = GetVerticalAlignment(_VAlignment);
			}
			if (_ContentAlignmentNumeric == null)
			{
				_ContentAlignmentNumeric = new Ig.ContentAlignment();
				_ContentAlignmentNumeric.Horizontal = GetHorizontalAlignment(_HAlignmentNumeric);
				_ContentAlignmentNumeric.Vertical = GetVerticalAlignment(_VAlignment);
			}
			if (numeric)
			{
				aCell.Alignment = _ContentAlignmentNumeric;
			}
			else
			{
				aCell.Alignment = _ContentAlignmentDefault;
			}
			
			if (_Background == null)
			{
				_Background = new Ig.Background(new Doc.Color(_BackgroundColor));
			}
			aCell.Background = _Background;
			
			// With no border format the cell's Borders property is not touched at all.
			if (_Border != null)
			{
				if (_Borders == null)
				{
					_Borders = new Ig.Borders();
					// One Border is shared by every side whose Draw flag is set, and other sides
					// stay unset. PenStyle must be the exact name of a Doc.DashStyle member,
					// otherwise Enum.Parse throws here.
					Ig.Border border = new Ig.Border(
						new Doc.Pen(
						new Doc.Color(_Border.Color),
						_Border.Width,
						(Doc.DashStyle) Enum.Parse(typeof(Doc.DashStyle), _Border.PenStyle)));
					if (_Border.DrawTop)
					{
						_Borders.Top = border;
					}
					if (_Border.DrawBottom)
					{
						_Borders.Bottom = border;
					}
					if (_Border.DrawLeft)
					{
						_Borders.Left = border;
					}
					if (_Border.DrawRight)
					{
						_Borders.Right = border;
					}
				}
				aCell.Borders = _Borders;
			}

			if (_Paddings == null)
			{
                // Padding values are passed in left, right, top, bottom order, each converted from
                // millimetres.
                _Paddings = new Ig.Paddings(
                    UnitConverter.MmToPoint(_LeftPadding),
                    UnitConverter.MmToPoint(_RightPadding),
                    UnitConverter.MmToPoint(_TopPadding),
                    UnitConverter.MmToPoint(_BottomPadding));
			}
			aCell.Paddings = _Paddings;
			
			// Text is applied last, after height, alignment, background, borders and paddings are
			// set on the cell.
			if (_TextFormat != null)
			{
				_TextFormat.Materialize(aCell, text);
			}
        }

        /// <summary>
        /// Fills the cell parameters using the given node
        /// </summary>
        /// <param name="cellHeaderNode"></param>
        private void FillCellParameters(XmlNode cellHeaderNode)
        {
            if (cellHeaderNode == null)
            {
                throw new NullReferenceException("Cell header node must not be null!");
            }
            // Unknown attribute names are ignored. A value that fails to parse is swallowed by the
            // catch, so that field keeps its default or earlier value while the remaining
            // attributes are still read.
            foreach (XmlAttribute attr in cellHeaderNode.Attributes)
            {
                try
                {
                    switch (attr.Name)
                    {
                        case "backgroundcolor":
                            _BackgroundColor = Report.GetColor(attr.Value);
                            break;
                        case "halignmentdefault":
                            _HAlignmentDefault = attr.Value;
                            break;
                        case "halignmentnumeric":
                            _HAlignmentNumeric = attr.Value;
                            break;
                        case "valignment":
                            _VAlignment = attr.Value;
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
                        case "absoluteheight":
                            // bool.Parse accepts True or False in any letter case, which matches
                            // what SaveToElement writes with bool.ToString.
                            _AbsoluteHeight = bool.Parse(attr.Value);
                            break;
                        case "autoheight":
                            _AutoHeight = bool.Parse(attr.Value);
                            break;
                        case "height":
                            _Height = PdfText.ParseFloat(attr.Value);
                            break;
                        case "tag":
                            Tag = attr.Value;
                            break;

                    }
                }
                catch
                {
                }
            }
		}

		#region IReportElement Members

		public string XmlName
		{
			get { return XmlNameString; }
		}

		/// <param name="parentNode"></param>
		public void SaveToElement(XmlNode parentNode)
		{
			if (parentNode == null)
			{
                throw new NullReferenceException("Parent node must not be null!");
			}

			// Every attribute is written even when it holds its default, so loading the node
			// restores the full state.
			XmlNode newNode = parentNode.OwnerDocument.CreateNode(XmlNodeType.Element, XmlName, "");

			// Append returns the attribute it added; appending the same attribute again keeps a
			// single copy in the collection.
			XmlAttribute att = newNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("backgroundcolor"));
			att.Value = Report.GetString(_BackgroundColor);
			newNode.Attributes.Append(att);
			att = newNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("halignmentdefault"));
			att.Value = _HAlignmentDefault;
			newNode.Attributes.Append(att);
			att = newNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("halignmentnumeric"));
			att.Value = _HAlignmentNumeric;
			newNode.Attributes.Append(att);
			att = newNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("valignment"));
			att.Value = _VAlignment;
			newNode.Attributes.Append(att);
			att = newNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("toppadding"));
			// Floats are written with ToString and read back through PdfText.ParseFloat in
			// FillCellParameters.
			att.Value = _TopPadding.ToString();
			newNode.Attributes.Append(att);
			att = newNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("bottompadding"));
			att.Value = _BottomPadding.ToString();
			newNode.Attributes.Append(att);
			att = newNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("leftpadding"));
			att.Value = _LeftPadding.ToString();
			newNode.Attributes.Append(att);
			att = newNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("rightpadding"));
			att.Value = _RightPadding.ToString();
			newNode.Attributes.Append(att);
			att = newNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("autoheight"));
			att.Value = _AutoHeight.ToString();
			newNode.Attributes.Append(att);
			att = newNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("absoluteheight"));
			att.Value = _AbsoluteHeight.ToString();
			newNode.Attributes.Append(att);
			att = newNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("height"));
			att.Value = _Height.ToString();
			newNode.Attributes.Append(att);
			att = newNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("tag"));
			att.Value = (Tag).ToString();
			newNode.Attributes.Append(att);
			// Child nodes are written under the names the XML constructor looks for, so a saved
			// cell reloads its border and text formats.
			if (_Border != null)
			{
				_Border.SaveToElement(newNode);
			}
			if (_TextFormat != null)
			{
				_TextFormat.SaveToElement(newNode);
			}
			// The node is attached to the parent only after all its attributes and children are
			// filled in.
			parentNode.AppendChild(newNode);
		}

		#endregion

		/// <summary>
		/// Example: "center" maps to Center, but "Center" or an empty string falls through to Left
		/// because the switch is exact.
		/// </summary>
		private Ig.Alignment GetHorizontalAlignment(string alignment)
		{
			switch (alignment)
			{
				case HAlignmentLeft:
					return Ig.Alignment.Left;
				case HAlignmentCenter:
					return Ig.Alignment.Center;
				case HAlignmentRight:
					return Ig.Alignment.Right;
				case HAlignmentJustified:
					return Ig.Alignment.Justified;
			}
			return Ig.Alignment.Left;
		}

		/// <summary>
		/// An unrecognised value returns Top, not the Middle that the _VAlignment field defaults
		/// to.
		/// </summary>
		private Ig.Alignment GetVerticalAlignment(string alignment)
		{
			switch (alignment)
			{
				case VAlignmentTop:
					return Ig.Alignment.Top;
				case VAlignmentMiddle:
					return Ig.Alignment.Middle;
				case VAlignmentBottom:
					return Ig.Alignment.Bottom;
			}
			return Ig.Alignment.Top;
		}
	}
}
