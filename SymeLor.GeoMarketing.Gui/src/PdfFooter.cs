/*
 * Holds the settings and content items of a report page footer, read from a "footer" XML element,
 * written back to one, and turned into a footer on a report section. The XML constructor checks
 * its arguments, reads the height, repeat and tag attributes, then builds one content object per
 * recognised child element in document order. SaveToElement writes the same attributes and has
 * each content item save itself under the new element. Materialize adds a footer to a section,
 * unless the report skips this element's tag, and lets each item draw into it in list order.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using DI = System.Drawing.Imaging; 

using SymeLor.GeoMarketing.Api;

using Infragistics.Documents.Graphics;
using Infragistics.Documents.Report;
using Infragistics.Documents.Report.Document;
using Infragistics.Documents.Report.Footer;
using Infragistics.Documents.Report.Graphics;
using Infragistics.Documents.Report.Header;
using Infragistics.Documents.Report.Section;
using Infragistics.Documents.Report.Table;
using Infragistics.Documents.Report.Text;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// Pdf Footer reportelements
    /// </summary>
    public class PdfFooter : ReportMember, IReportElement
    {
        /// <summary>
        /// PdfFooter Height
        /// </summary>
        public float Height
        {
            get { return _Height; }
            set
            {
                _Height = value;
            }
        }

        /// <summary>
        /// True wehn the content should appear at every new
        /// page
        /// (gets only checked at the begining of a site)
        /// </summary>
        public bool Repeat
        {
            get { return _Repeat; }
            set
            {
                _Repeat = value;
            }
        }

        /// <summary>
        /// Defaults used by the report-only constructor, and kept by the XML constructor when an
        /// attribute is absent or fails to parse.
        /// </summary>
        private float _Height = 20;
        private bool _Repeat = true;

        /// <summary>
        /// Content items in the order they are materialized and saved; the list must not be
        /// replaced with null, since SaveToElement and Materialize iterate it without a check.
        /// </summary>
        private List<IPdfContent> _PdfContent = new List<IPdfContent>();
        public List<IPdfContent> Content
        {
            get { return _PdfContent; }
            set
            {
                _PdfContent = value;
            }
        }

        /// <summary>
        /// Init PdfFooter
        /// </summary>
        /// <param name="footerNode">The xmlnode that defines
        /// the table properties</param>
        /// <param name="report">The report</param>
        public PdfFooter(XmlNode footerNode, PdfReport report) :
            base()
        {
            if (footerNode == null)
            {
                throw new NullReferenceException("HeaderNode must not be null!");
            }

            if (report == null)
            {
                throw new NullReferenceException("Report must not be null!");
            }

            // The name comparison is exact and case-sensitive, so an element named "Footer" is
            // rejected here.
            if (footerNode.Name != PdfFooter.XmlNameString)
            {
                throw new ArgumentException("Wrong node type. Type is " + footerNode.Name + " but should be " + PdfFooter.XmlNameString);
            }
            // Report is assigned before attributes and children are read, because every child
            // constructor below receives this.Report.
            this.Report = report;
            this.FillFooterParameters(footerNode);

            // Children whose name matches none of the three content kinds, such as comments or
            // unknown elements, are skipped without error.
            foreach (XmlNode child in footerNode.ChildNodes)
            {
                if (child.Name == PdfText.XmlNameString)
                {
                    this._PdfContent.Add(new PdfText(child, this.Report));
                }
                else if (child.Name == PdfImage.XmlNameString)
                {
                    this._PdfContent.Add(new PdfImage(child, this.Report));
                }
                else if (child.Name == PdfGroup.XmlNameString)
                {
                    this._PdfContent.Add(new PdfGroup(child, this.Report));
                }
            }
        }

        /// <summary>
        /// Secondary constructor of 
        /// PdfFooter - generates empty instance
        /// </summary>
        /// <param name="report">The report</param>
        public PdfFooter(PdfReport report) :
            base()
        {
            if (report == null)
            {
                throw new NullReferenceException("Report must not be null!");
            }
            this.Report = report;
        }

        #region Load PdfFooter from File

        /// <summary>
        /// Each attribute is parsed inside its own try block, so a bad value such as repeat="yes"
        /// makes bool.Parse throw, the exception is swallowed, the field keeps its earlier value
        /// and the remaining attributes are still read. Names are matched case-sensitively and
        /// unknown names are ignored.
        /// </summary>
        private void FillFooterParameters(XmlNode footerNode)
        {
            if (footerNode == null)
            {
                throw new NullReferenceException("HeraderNode must not be null!");
            }

            foreach (XmlAttribute att in footerNode.Attributes)
            {
                try
                {
                    switch (att.Name)
                    {
                        case "height":
                            _Height = PdfText.ParseFloat(att.Value);
                            break;
                        case "repeat":
                            _Repeat = bool.Parse(att.Value);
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
        /// Implement Xmlname of section instance
        /// </summary>
        public string XmlName
        {
            get { return PdfFooter.XmlNameString; }
        }

        /// <summary>
        /// Element name checked by the XML constructor and written by SaveToElement, which is what
        /// lets a saved footer load back.
        /// </summary>
        public static string XmlNameString = "footer";

        /// <summary>
        /// Save footer to XmlNode
        /// </summary>
        /// <param name="parentNode">Parent XmlNode</param>
        public void SaveToElement(XmlNode parentNode)
        {
            if (parentNode == null)
            {
                throw new NullReferenceException("ParentNode must not be null!");
            }

            // The element is created in the parent's owning document with no namespace and the
            // same name the constructor expects.
            XmlNode report = parentNode.OwnerDocument.CreateNode(XmlNodeType.Element, this.XmlName, "");

            XmlAttribute xmlAtt = report.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("height"));
            xmlAtt.Value = _Height.ToString();
            report.Attributes.Append(xmlAtt);

            // bool.ToString writes "True" or "False", which bool.Parse accepts when the element is
            // loaded again.
            xmlAtt = report.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("repeat"));
            xmlAtt.Value = _Repeat.ToString();
            report.Attributes.Append(xmlAtt);

            xmlAtt = report.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("tag"));
            xmlAtt.Value = this.Tag.ToString();
            report.Attributes.Append(xmlAtt);

            // The element is attached to the parent first, and each content item then receives it
            // as its parent node, so the saved children follow list order.
            parentNode.AppendChild(report);

            // Every content item must also implement IReportElement; the cast throws
            // InvalidCastException for one that does not.
            foreach (IPdfContent pdfElement in _PdfContent)
            {
                ((IReportElement)pdfElement).SaveToElement(report);
            }
        }
        #endregion

        #region Generate Report Footer

        /// <summary>
        /// Generate PdfFooter out of the infos
        /// </summary>
        /// <param name="section">Instance of Section</param>
        internal void Materialize(ISection section)
        {
            if (section == null)
            {
                throw new NullReferenceException("Section must not be null");
            }
            // When the report skips this tag the method returns before AddFooter, so the section
            // gets no footer at all.
            if (Report.Skip(this.Tag))
            {
                return;
            }
            ISectionFooter documentFooter = section.AddFooter();

            // The stored height goes through UnitConverter.MmToPoint and the double result is
            // narrowed to float for the library footer.
            documentFooter.Height = (float)SymeLor.GeoMarketing.Shared.UnitConverter.MmToPoint(_Height);
            documentFooter.Repeat = _Repeat;


            // Items draw into the new footer one after another in list order.
            foreach (IPdfContent text in _PdfContent)
            {
                text.Materialize(documentFooter);
            }
        }
        #endregion
    }
}
