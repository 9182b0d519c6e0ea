/*
 * Holds the settings of a section's page numbering (font, display template, alignment, offsets,
 * color, and the continue and skip-first flags), each loaded from an attribute of a
 * "pagenumbering" XML element. The XML constructor validates its arguments and reads the
 * attributes; child nodes are not used. SaveToElement writes every setting back under the
 * attribute name the loader reads, so a saved element loads back through the constructor.
 * Materialize, unless the report skips this element's tag, builds a new library PageNumbering from
 * the stored values, converting offsets with UnitConverter.MmToPoint, parsing the font style name
 * and mapping the alignment string, and assigns it to the section.
 */
using System;
using System.Text;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;  
using System.Xml;

using SymeLor.GeoMarketing.Interfaces;
using Infragistics.Documents.Report;
using Infragistics.Documents.Report.Document;
using Infragistics.Documents.Report.Footer;
using Infragistics.Documents.Report.Header;
using Infragistics.Documents.Report.Section;
using Infragistics.Documents.Report.Table; 
using Infragistics.Documents.Report.Text;

using DI = System.Drawing.Imaging;
using Infragistics.Documents.Report.Graphics;
using Infragistics.Documents.Graphics;

namespace SymeLor.GeoMarketing.Gui
{
    using ISection = Infragistics.Documents.Report.Section.ISection;
	/// <summary>
	/// Pdf page numbering class
	/// </summary>
	public class PdfPageNumbering : ReportMember, IReportElement
	{
        #region Design Time & attributes

        private string _FontFamily = "Tahoma";
        private float _FontSize = 8;
        /// <summary>
        /// The style is kept as the enum member's name and only parsed in Materialize; an unknown
        /// name is stored without complaint on load and then makes Enum.Parse throw
        /// ArgumentException there, and the parse is case-sensitive, so "regular" fails where
        /// "Regular" works.
        /// </summary>
        private string _FontStyle = Infragistics.Documents.Graphics.FontStyle.Regular.ToString();

        private string _Template = "Seite [Page #] von [TotalPages]";
        private bool _Continue = true;
        private bool _SkipFirst = false;
        /// <summary>
        /// Stored as one of the three lowercase constants below; GetPageNumberAlignment turns it
        /// into the library enum only at materialize time.
        /// </summary>
        private string _Alignment = PdfPageNumbering.PageNumberingAlignmentRight;
        /// <summary>
        /// Offsets are kept in the unit that UnitConverter.MmToPoint converts from, and are
        /// converted only in Materialize.
        /// </summary>
        private float _OffsetX = 0;
        private float _OffsetY = 0;
        private System.Drawing.Color _FontColor = System.Drawing.Color.Black;

        /// <summary>
        /// Font Name for heading.
        /// </summary>
        public string FontFamily
        {
            get { return _FontFamily; }
            set
            {
                _FontFamily = value;
            }
        }

        /// <summary>
        /// Font Size for heading.
        /// </summary>
        public float FontSize
        {
            get { return _FontSize; }
            set
            {
                _FontSize = value;
            }
        }

        /// <summary>
        /// Font Style for heading.
        /// </summary>
        public string FontStyle
        {
            get { return _FontStyle; }
            set
            {
                _FontStyle = value;
            }
        }

        /// <summary>
        /// PageNumber display template
        /// </summary>
        public string Template
        {
            get { return _Template; }
            set
            {
                _Template = value;
            }
        }

        /// <summary>
        /// If true, the page numbering will start
        /// with 1 on the int pdf document instead
        /// of the global document. So that the pagnumbrering 
        /// will be localized for the actual document
        /// </summary>
        public bool Continuous
        {
            // Backed by _Continue, which is stored under the attribute name "continue" and passed
            // to the library's PageNumbering.Continue.
            get { return _Continue; }
            set
            {
                _Continue = value;
            }
        }

        /// <summary>
        /// If SkipFirst is true, the page number
        /// will be displayed with the second page.
        /// </summary>
        public bool SkipFirstPage
        {
            get { return _SkipFirst; }
            set
            {
                _SkipFirst = value;
            }
        }

        /// <summary>
        /// Aligment of the page number
        /// </summary>
        public string Alignment
        {
            get { return _Alignment; }
            set
            {
                _Alignment = value;
            }
        }

        /// <summary>
        /// Offset X of the page number
        /// </summary>
        public float OffsetX
        {
            get { return _OffsetX; }
            set
            {
                _OffsetX = value;
            }
        }

        /// <summary>
        /// Offset Y of the page number
        /// </summary>
        public float OffsetY
        {
            get { return _OffsetY; }
            set
            {
                _OffsetY = value;
            }
        }

        /// <summary>
        /// Font Color
        /// </summary>
        public System.Drawing.Color FontColor
        {
            get { return _FontColor; }
            set
            {
                _FontColor = value;
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Primary constructor for PdfPageNumbering class
        /// </summary>
        /// <param name="pageNumbering">XmlNode with page numbering settings</param>
        /// <param name="report">Report instance</param>
        public PdfPageNumbering(XmlNode pageNumbering, PdfReport report) :
            base()
        {
            if (pageNumbering == null)
            {
                throw new NullReferenceException("PageNumbering must not be null!");
            }

            if (report == null)
            {
                throw new NullReferenceException("Report must not be null!");
            }

            if (pageNumbering.Name != PdfPageNumbering.XmlNameString)
            {
                throw new ArgumentException("Wrong node type. Type is "+pageNumbering.Name+" but should be "+PdfPageNumbering.XmlNameString);
            }
            // Report must be set before the attributes are read, because the fontcolor case calls
            // Report.GetColor; with no report that call would throw, the exception would be
            // swallowed and the color would stay black.
            this.Report = report;
            this.FillPageNumberingParameters(pageNumbering);
        }

        /// <summary>
        /// Secondary constructor for SymeLor.GeoMarketing.Gui.PdfPageNumbering class
        /// </summary>
        /// <param name="report">Report instance</param>
        public PdfPageNumbering(PdfReport report) :
            base()
        {
            if (report == null)
            {
                throw new NullReferenceException("Report must not be null!");
            }
            this.Report = report;
        }
        #endregion

        #region Load Member

        /// <summary>
        /// Fetch the page numbering parameter
        /// </summary>
        /// <param name="pageNumbering">XmlNode with page numbering settings</param>
        private void FillPageNumberingParameters(XmlNode pageNumbering)
        {
            if (pageNumbering == null)
            {
                throw new NullReferenceException("PageNumbering Xml settings must not be null!");
            }

            // Every attribute is parsed in its own try block, so one bad value, for example
            // skipfirst="1" rejected by bool.Parse, leaves that field at its default while the
            // other attributes still load. Names are matched case-sensitively and unknown ones are
            // ignored.
            foreach (XmlAttribute att in pageNumbering.Attributes)
            {
                try
                {
                    switch (att.Name)
                    {
                        case "fontfamily":
                            _FontFamily = att.Value;
                            break;
                        case "fontsize":
                            // The ToString in SaveToElement uses the current culture, so
                            // ParseFloat accepts a decimal comma as well as a point.
                            _FontSize = PdfText.ParseFloat(att.Value);
                            break;
                        case "fontstyle":
                            // No check happens here; the name is validated only when Materialize
                            // parses it.
                            _FontStyle = att.Value;
                            break;
                        case "template":
                            _Template = att.Value;
                            break;
                        case "continue":
                            _Continue = bool.Parse(att.Value);
                            break;
                        case "skipfirst":
                            _SkipFirst = bool.Parse(att.Value);
                            break;
                        case "alignment":
                            // Any string is accepted; values other than the three constants fall
                            // back to right alignment when materialized.
                            _Alignment = att.Value;
                            break;
                        case "offsetx":
                            _OffsetX = PdfText.ParseFloat(att.Value);
                            break;
                        case "offsety":
                            _OffsetY = PdfText.ParseFloat(att.Value);
                            break;
                        case "fontcolor":
                            // Report.GetColor has to read the text that SaveToElement writes with
                            // Report.GetString; the two must agree for a color to survive a save
                            // and load.
                            _FontColor = Report.GetColor(att.Value);
                            break;
                        case "tag":
                            this.Tag = att.Value;
                            break;
                        default:
                            break;
                    }
                }
                catch
                { 
                }
            }
        }
        #endregion

        #region IReportElement members

        /// <summary>
        /// Implement XmlName property (GeoMarketing.Gui.IReportElement interface)
        /// </summary>
        public string XmlName
        {
            get { return PdfPageNumbering.XmlNameString; }
        }

        /// <summary>
        /// Export page numbering as XmlNode
        /// </summary>
        /// <param name="sectionNode">Parent node element</param>
        public void SaveToElement(XmlNode sectionNode)
        {
            if (sectionNode == null)
            {
                throw new NullReferenceException("SectionNode must not be null");
            }

            // The element is created in the parent's document with no namespace and the name the
            // constructor checks for, then gets eleven attributes named exactly as the loader
            // expects.
            XmlNode report = sectionNode.OwnerDocument.CreateNode(XmlNodeType.Element, this.XmlName, "");

            XmlAttribute xmlAtt = report.Attributes.Append(sectionNode.OwnerDocument.CreateAttribute("fontfamily"));
            xmlAtt.Value = _FontFamily;
            report.Attributes.Append(xmlAtt);

            xmlAtt = report.Attributes.Append(sectionNode.OwnerDocument.CreateAttribute("fontsize"));
            xmlAtt.Value = _FontSize.ToString();
            report.Attributes.Append(xmlAtt);

            xmlAtt = report.Attributes.Append(sectionNode.OwnerDocument.CreateAttribute("fontstyle"));
            xmlAtt.Value = _FontStyle;
            report.Attributes.Append(xmlAtt);

            xmlAtt = report.Attributes.Append(sectionNode.OwnerDocument.CreateAttribute("template"));
            xmlAtt.Value = _Template;
            report.Attributes.Append(xmlAtt);

            // bool values are written as "True" or "False", which bool.Parse accepts on reload.
            xmlAtt = report.Attributes.Append(sectionNode.OwnerDocument.CreateAttribute("continue"));
            xmlAtt.Value = _Continue.ToString();
            report.Attributes.Append(xmlAtt);

            xmlAtt = report.Attributes.Append(sectionNode.OwnerDocument.CreateAttribute("skipfirst"));
            xmlAtt.Value = _SkipFirst.ToString();
            report.Attributes.Append(xmlAtt);

            // The alignment string is written as stored, so a value outside the three constants
            // round-trips unchanged and still falls back to right when materialized.
            xmlAtt = report.Attributes.Append(sectionNode.OwnerDocument.CreateAttribute("alignment"));
            xmlAtt.Value = _Alignment;
            report.Attributes.Append(xmlAtt);

            xmlAtt = report.Attributes.Append(sectionNode.OwnerDocument.CreateAttribute("offsetx"));
            xmlAtt.Value = _OffsetX.ToString();
            report.Attributes.Append(xmlAtt);

            xmlAtt = report.Attributes.Append(sectionNode.OwnerDocument.CreateAttribute("offsety"));
            xmlAtt.Value = _OffsetY.ToString();
            report.Attributes.Append(xmlAtt);

            xmlAtt = report.Attributes.Append(sectionNode.OwnerDocument.CreateAttribute("fontcolor"));
            xmlAtt.Value = Report.GetString(_FontColor);
            report.Attributes.Append(xmlAtt);

            xmlAtt = report.Attributes.Append(sectionNode.OwnerDocument.CreateAttribute("tag"));
            xmlAtt.Value = this.Tag.ToString();
            report.Attributes.Append(xmlAtt);
           

            // The element is appended only after all its attributes are set; nothing is saved
            // beneath it.
            sectionNode.AppendChild(report);
        }

        /// <summary>
        /// Element name checked by the XML constructor and written by SaveToElement, which lets a
        /// saved element load back.
        /// </summary>
        public static string XmlNameString = "pagenumbering";

        /// <summary>
        /// Materialize page numbering to section level
        /// </summary>
        /// <param name="section">Materialize pagenumbering to selected section</param>
        public void Materialize(ISection section)
        {
            if (section == null)
            {
                throw new NullReferenceException("Section must not be null!");
            }
            // A skipped tag returns before the section is touched, so any page numbering the
            // section already has stays in place.
            if (Report.Skip(this.Tag))
            {
                return;
            }

            // A fresh library object is built on each call and assigned to section.PageNumbering
            // at the end, replacing whatever numbering the section had.
            Infragistics.Documents.Report.Section.PageNumbering infragisticsPageNumbering = new Infragistics.Documents.Report.Section.PageNumbering();
            // The style combines a font made from family, size and the parsed style name with a
            // solid brush of the stored color wrapped in the library's Color type; a bad style
            // name throws here, before the section is changed.
            infragisticsPageNumbering.Style = new Infragistics.Documents.Report.Text.Style(new Infragistics.Documents.Graphics.Font(_FontFamily, _FontSize, (Infragistics.Documents.Graphics.FontStyle)Enum.Parse(typeof(Infragistics.Documents.Graphics.FontStyle), _FontStyle)), new Infragistics.Documents.Graphics.SolidColorBrush(new Infragistics.Documents.Graphics.Color(_FontColor)));
            infragisticsPageNumbering.Template = _Template;
            infragisticsPageNumbering.Alignment = GetPageNumberAlignment(_Alignment);
            infragisticsPageNumbering.Continue = _Continue;
            infragisticsPageNumbering.SkipFirst = _SkipFirst;
            // Offsets pass through UnitConverter.MmToPoint and are narrowed from double to float,
            // while the font size is handed over as stored, without conversion.
            infragisticsPageNumbering.OffsetX = (float)SymeLor.GeoMarketing.Shared.UnitConverter.MmToPoint(_OffsetX);
            infragisticsPageNumbering.OffsetY = (float)SymeLor.GeoMarketing.Shared.UnitConverter.MmToPoint(_OffsetY);
            infragisticsPageNumbering.Template = _Template;
            section.PageNumbering = infragisticsPageNumbering;
        }

        /// <summary>
        /// These exact lowercase strings are what files store in the alignment attribute and what
        /// GetPageNumberAlignment matches.
        /// </summary>
        public const string PageNumberingAlignmentLeft = "left";
        public const string PageNumberingAlignmentRight = "right";
        public const string PageNumberingAlignmentCenter = "center";

        /// <summary>
        /// Matches the stored string exactly and case-sensitively; anything else, including null,
        /// an empty string or "Center", yields Right, the same as the field's default.
        /// </summary>
        private PageNumberAlignment GetPageNumberAlignment(string alignment)
        {
            switch (alignment)
            {
                case PdfPageNumbering.PageNumberingAlignmentRight:
                    return PageNumberAlignment.Right;
                case PdfPageNumbering.PageNumberingAlignmentLeft:
                    return PageNumberAlignment.Left;
                case PdfPageNumbering.PageNumberingAlignmentCenter:
                    return PageNumberAlignment.Center;
                default:
                    return PageNumberAlignment.Right;
            }
        }
        #endregion
    }
}
