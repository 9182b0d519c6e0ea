/*
 * Holds the settings of a report grid's header row: height mode, height in millimetres, whether
 * the header repeats, and an optional cell format. The XML constructor reads them from a
 * "gridheader" node's attributes and its "cell" child, and SaveToElement writes the same
 * attributes and child back. Materialize sets the height and repeat flag on an Infragistics grid's
 * header, unless Report.Skip returns true for this header's Tag.
 */
using System;
using System.Xml;
using Ig = Infragistics.Documents.Report;
using Igr = Infragistics.Documents.Report.Grid;
using Doc = Infragistics.Documents.Graphics;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui
{
	public class PdfGridHeader : ReportMember, IReportElement
	{
		/// <summary>
		/// Name of the xml node holding a grid header
		/// </summary>
		public static string XmlNameString = "gridheader";

		//Attributes
		private bool _AutoHeight = true;
		/// <summary>
		/// Same height rules as PdfGridCell: auto height wins, then an absolute height in
		/// millimetres, else a relative value.
		/// </summary>
		private bool _AbsoluteHeight = true;
		private float _Height = 10;
		/// <summary>
		/// Copied to the Infragistics header's Repeat property by MaterializeParameters.
		/// </summary>
		private bool _Repeat = true;
		/// <summary>
		/// Parsed from a cell child node and saved back by SaveToElement; null when no such child
		/// exists or the header was created from scratch.
		/// </summary>
		private PdfGridCell _GridCellFormat;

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

		public bool Repeat
		{
			get { return _Repeat; }
			set { _Repeat = value; }
		}

		public PdfGridCell CellFormat
		{
			get { return _GridCellFormat; }
			set { _GridCellFormat = value; }
		}

		/// <summary>
		/// Creates a PdfGridHeader from a given grid header node
		/// </summary>
		/// <param name="gridHeaderNode"></param>
		/// <param name="report"></param>
		public PdfGridHeader(XmlNode gridHeaderNode, PdfReport report)
		{
			if (report == null)
			{
                throw new NullReferenceException("Report must not be null!");
			}
			if (gridHeaderNode == null)
			{
                throw new NullReferenceException("Grid header node must not be null!");
			}
			if (gridHeaderNode.Name != XmlName)
			{
				throw new ArgumentException("Wrong node type. Type is " + gridHeaderNode.Name + " but should be " + XmlName);
			}

			// Report is assigned before the cell child is parsed because the PdfGridCell
			// constructor rejects a null report.
			Report = report;
			FillGridHeaderParameters(gridHeaderNode);
			// If several cell children exist, the last one becomes the cell format.
			foreach (XmlNode child in gridHeaderNode.ChildNodes)
			{
				//Cell format
				if (child.Name == PdfGridCell.XmlNameString)
				{
					_GridCellFormat = new PdfGridCell(child, Report);
				}
			}
		}
		
		/// <summary>
		/// Creates a new PdfGridHeader from scratch
		/// </summary>
		/// <param name="report"></param>
		public PdfGridHeader(PdfReport report)
		{
			if (report == null)
			{
                throw new NullReferenceException("Report must not be null!");
			}
			// A header created from scratch starts with the field defaults and no cell format.
			Report = report;
		}
		/// <summary>
		/// Gets the parameters for the header from a given node
		/// </summary>
		/// <param name="gridHeaderNode"></param>
		private void FillGridHeaderParameters(XmlNode gridHeaderNode)
		{
			if (gridHeaderNode == null)
			{
                throw new NullReferenceException("Grid header node must not be null!");
			}
			// Unknown attribute names are skipped, and a value that fails to parse is ignored by
			// the empty catch, so that field keeps its default.
			foreach (XmlAttribute attr in gridHeaderNode.Attributes)
			{
				try
				{
					switch (attr.Name)
					{
						case "autoheight":
							_AutoHeight = bool.Parse(attr.Value);
							break;
                        case "absoluteheight":
                            _AbsoluteHeight = bool.Parse(attr.Value);
                            break;
                        case "height":
							// ToString uses the current culture when saving, so ParseFloat
							// accepts a decimal comma as well as a point.
							_Height = PdfText.ParseFloat(attr.Value);
							break;
						case "repeat":
							_Repeat = bool.Parse(attr.Value);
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

			// All attributes are written regardless of default, followed by the cell format as a
			// child node when one exists.
			XmlNode newNode = parentNode.OwnerDocument.CreateNode(XmlNodeType.Element, XmlName, "");

			XmlAttribute att = newNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("autoheight"));
			att.Value = _AutoHeight.ToString();
			newNode.Attributes.Append(att);
			att = newNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("absoluteheight"));
			att.Value = _AbsoluteHeight.ToString();
			newNode.Attributes.Append(att);
			att = newNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("height"));
			att.Value = _Height.ToString();
			newNode.Attributes.Append(att);
			att = newNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("repeat"));
			att.Value = _Repeat.ToString();
			newNode.Attributes.Append(att);
			att = newNode.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("tag"));
			att.Value = (Tag).ToString();
			newNode.Attributes.Append(att);

			if (_GridCellFormat != null)
			{
				_GridCellFormat.SaveToElement(newNode);
			}
			parentNode.AppendChild(newNode);
		}

		/// <param name="grid"></param>
		public void Materialize(Igr.IGrid grid)
		{
			if (grid == null)
			{
				throw new NullReferenceException("Grid must not be null");
			}
			// When Report.Skip returns true for this Tag, the grid's header keeps whatever
			// settings it already had.
			if (Report.Skip(Tag))
			{
				return;
			}
			// The header object comes from the grid passed in, so the settings are written
			// directly onto that grid.
			Igr.IGridHeader header = grid.Header;
			MaterializeParameters(header);
		}

		private void MaterializeParameters(Igr.IGridHeader header)
		{
			if (header == null)
			{
				throw new NullReferenceException("Header must not be null");
			}
			// Example: autoheight false, absoluteheight false, height 10 yields RelativeHeight(10)
			// with no millimetre conversion; absoluteheight true would instead give
			// FixedHeight(MmToPoint(10)).
			if (_AutoHeight)
			{
				header.Height = Ig.AutoHeight.Instance;
			}
			else if (_AbsoluteHeight)
			{
				header.Height = new Ig.FixedHeight(UnitConverter.MmToPoint(_Height));
			}
			else
			{
				header.Height = new Ig.RelativeHeight(_Height);
			}
			header.Repeat = _Repeat;
		}

		#endregion
	}
}
