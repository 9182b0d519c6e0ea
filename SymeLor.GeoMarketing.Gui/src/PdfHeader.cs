/*
 * Holds the settings and content items of a report page header, loaded from a "header" XML
 * element, saved back to one, and materialized as a header on a report section. The XML
 * constructor validates its arguments, reads the height, repeat and tag attributes, and creates a
 * text, image or group object for each matching child element, keeping document order.
 * SaveToElement writes those attributes and lets every content item save itself beneath the new
 * element. Materialize returns early when the report skips this element's tag; otherwise it adds a
 * header to the section and has each item draw into it in list order.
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
    /// Pdf header reportelements
    /// </summary>
    public class PdfHeader : ReportMember, IReportElement
    {
        /// <summary>
        /// PdfHeader Height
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
        /// True wehn the content should appear at every new page 
        /// (gets only checked at the beginning of a site)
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
        /// Defaults for the report-only constructor; the XML constructor keeps them when an
        /// attribute is missing or cannot be parsed.
        /// </summary>
        private float _Height = 20;
        private bool _Repeat = true;

        /// <summary>
        /// Content items in load order, which is also the order they are saved and drawn; assigning
        /// null through Content would make SaveToElement and Materialize throw when they iterate.
        /// </summary>
        private List<IPdfContent> _PdfContent = new List<IPdfContent>();
        public List<IPdfContent> Content 
        {
            get {return _PdfContent;}
            set
            {
                _PdfContent = value;
            }
        }

        /// <summary>
        /// Init PdfHeader
        /// </summary>
        /// <param name="headerNode">The xmlnode that defines
        /// the table properties</param>
        /// <param name="report">The report</param>
        public PdfHeader(XmlNode headerNode, PdfReport report) :
            base()
        {
            if (headerNode == null)
            {
                throw new NullReferenceException("HeaderNode must not be null!");
            }

            if (report == null)
            {
                throw new NullReferenceException("Report must not be null!");
            }
            
            // The check is exact and case-sensitive, so an element named "Header" is refused with
            // ArgumentException.
            if (headerNode.Name != PdfHeader.XmlNameString)
            {
                throw new ArgumentException("Wrong node type. Type is "+headerNode.Name+" but should be "+PdfHeader.XmlNameString);
            }
            // Report is set before anything is read, because each child constructor is handed
            // this.Report.
            this.Report = report;
            this.FillHeaderParameters(headerNode);

            // Child nodes with any other name, including comments and whitespace nodes, are
            // ignored silently.
            foreach (XmlNode child in headerNode.ChildNodes)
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
        /// PdfHeader - generates empty instance
        /// </summary>
        /// <param name="report">The report</param>
        public PdfHeader(PdfReport report) :
            base()
        {
            if (report == null)
            {
                throw new NullReferenceException("Report must not be null!");
            }
            this.Report = report;
        }

        #region Load PdfHeader from File

        /// <summary>
        /// Load header parameters
        /// </summary>
        /// <param name="headerNode">Xmlnode which sould be parsed</param>
        private void FillHeaderParameters(XmlNode headerNode)
        {
            if (headerNode == null)
            {
                throw new NullReferenceException("HeraderNode must not be null!");
            } 
                     
            // A separate try block per attribute means a failing value, for example height="abc"
            // or repeat="yes", is dropped and leaves the field unchanged while the other
            // attributes still load. Matching is case-sensitive; unrecognised names fall through
            // to default.
            foreach (XmlAttribute att in headerNode.Attributes)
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
            get { return PdfHeader.XmlNameString; }
        }

        /// <summary>
        /// Name that the XML constructor requires and SaveToElement writes, so a saved header can
        /// be read back.
        /// </summary>
        public static string XmlNameString = "header";

        /// <summary>
        /// Save header to XmlNode
        /// </summary>
        /// <param name="parentNode">Parent XmlNode</param>
        public void SaveToElement(XmlNode parentNode)
        {
            if (parentNode == null)
            {
                throw new NullReferenceException("ParentNode must not be null!");
            }

            // The new element belongs to the parent's owning document, has an empty namespace and
            // carries the name the constructor checks for.
            XmlNode report = parentNode.OwnerDocument.CreateNode(XmlNodeType.Element, this.XmlName, "");

            XmlAttribute xmlAtt = report.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("height"));
            xmlAtt.Value = _Height.ToString();
            report.Attributes.Append(xmlAtt);

            // bool.ToString produces "True" or "False", both accepted by bool.Parse on reload.
            xmlAtt = report.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("repeat"));
            xmlAtt.Value = _Repeat.ToString();
            report.Attributes.Append(xmlAtt);

            xmlAtt = report.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("tag"));
            xmlAtt.Value = this.Tag.ToString();
            report.Attributes.Append(xmlAtt);

            // The element is added to the parent before the children save, and each child is given
            // it as its parent node, so saved content keeps list order.
            parentNode.AppendChild(report);

            // Each content item must implement IReportElement as well; otherwise the cast throws
            // InvalidCastException.
            foreach (IPdfContent pdfElement in _PdfContent)
            {
                ((IReportElement)pdfElement).SaveToElement(report);
            }
        }
        #endregion

        #region Generate Report Header

        /// <summary>
        /// Generate PdfHeader out of the infos
        /// </summary>
        /// <param name="section">Instance of Section</param>
        internal void Materialize(ISection section)
        {
            if (section == null)
            {
                throw new NullReferenceException("Section must not be null");
            }
            // A skipped tag returns before AddHeader, so the section ends up with no header from
            // this element.
            if (Report.Skip(this.Tag))
            {
                return;
            }
            ISectionHeader documentHeader = section.AddHeader();

            // The stored height is converted with UnitConverter.MmToPoint and narrowed from double
            // to float.
            documentHeader.Height = (float)SymeLor.GeoMarketing.Shared.UnitConverter.MmToPoint(_Height);
            documentHeader.Repeat = _Repeat;

            
            // Every item materializes into the same new header, in list order.
            foreach (IPdfContent text in _PdfContent)
            {
                text.Materialize(documentHeader);
            }
        }
		#endregion
    }
}
