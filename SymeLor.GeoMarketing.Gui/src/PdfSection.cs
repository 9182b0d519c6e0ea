/*
 * Holds one page format (size, margins, paddings, orientation, flip) together with its page
 * numbering, headers, footers and content items, and moves them between a "section" XML element,
 * the object model and an Infragistics report section. The XML constructor checks its arguments
 * and the element name, reads the page settings from attributes through FillSectionParameters,
 * then builds each known child element and hands it the owning PdfReport. SaveToElement writes the
 * same attributes and then the children, in a fixed order, so the result can be read back by the
 * constructor. Materialize is called by PdfReport once per section, in list order; it adds one
 * Infragistics section, converts the millimetre values to points, and then draws headers, footers,
 * page numbering and content. The owning PdfReport is shared by every child and decides, through
 * Skip and this section's Tag, whether the section produces any pages.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Infragistics.Documents.Report;
using Infragistics.Documents.Report.Section;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// This class represents the report sections that contains page format settings
    /// and holds the section members like headers, footers and page content
    /// each section has his own page layout settings.
    /// </summary>
    public class PdfSection : ReportMember, IReportElement
    {
        #region PublicData
        /// <summary>
        /// The constructor checks for this element name, and SaveToElement writes it, so both sides
        /// of the XML round trip agree on it.
        /// </summary>
        public static string XmlNameString = "section";
        #endregion


        #region Constructor
        /// <summary>
        /// Child elements are dispatched by name. The last pagenumbering element wins, headers and
        /// footers keep their order, and all content types share one ordered list, which is their
        /// drawing order. Unknown children are ignored.
        /// </summary>
        public PdfSection(XmlNode sectionNode, PdfReport report)
        {      
            // The report is checked before the node, so a call with both arguments null reports
            // the missing report.
            if (report == null)
                throw new NullReferenceException("PdfReport must not be null!");

            if (sectionNode == null)
                throw new NullReferenceException("Section node must not be null!");

            // The comparison is exact and case-sensitive, so an element named "Section" throws
            // ArgumentException.
            if (sectionNode.Name != PdfSection.XmlNameString)
                throw new ArgumentException("Wrong node type. Type is " +
                    sectionNode.Name + " but should be " + PdfSection.XmlNameString);


            // Report must be set before the children are built, because each child is given
            // this.Report.
            Report = report;
            // Attributes are read before the child elements, and a node with no attributes keeps
            // every default from the Members region.
            FillSectionParameters(sectionNode);

            // ChildNodes also yields text and comment nodes; their names ("#text", "#comment")
            // match none of the branches, so they are skipped.
            foreach (XmlNode childNode in sectionNode.ChildNodes)
            {
                if (childNode.Name == PdfPageNumbering.XmlNameString)
                    _PageNumbering = new PdfPageNumbering(childNode, this.Report);
                else if (childNode.Name == PdfHeader.XmlNameString)
                    _PdfHeaders.Add(new PdfHeader(childNode, this.Report));
                else if (childNode.Name == PdfFooter.XmlNameString)
                    _PdfFooters.Add(new PdfFooter(childNode, this.Report));
                else if (childNode.Name == PdfText.XmlNameString)
                    _PdfContent.Add(new PdfText(childNode, this.Report));
                else if (childNode.Name == PdfGrid.XmlNameString)
                    _PdfContent.Add(new PdfGrid(childNode, this.Report));
                else if (childNode.Name == PdfImage.XmlNameString)
                    _PdfContent.Add(new PdfImage(childNode, this.Report));
                else if (childNode.Name == PdfGroup.XmlNameString)
                    _PdfContent.Add(new PdfGroup(childNode, this.Report));
            }
        }

        //Initialize the section without Xml settings, this method should not be used because
        //the standard design should be done via Xml settings.
        public PdfSection(PdfReport report)
        {
            // No XML is read, so every page setting keeps its field default and the header, footer
            // and content lists start empty.
            if (report == null)
                throw new NullReferenceException("PdfReport must not be null!");

            // This reference is what Materialize asks Skip and what any child element built later
            // would receive.
            Report = report;
        }
        #endregion


        #region Utility Methods
        /// <summary>
        /// Attributes that are unknown or fail to parse are ignored, and the field keeps its
        /// default. Single and Boolean parsing uses the current culture, matching the ToString
        /// calls in WriteAttributes.
        /// </summary>
        private void FillSectionParameters(XmlNode sectionNode)
        {
            if (sectionNode == null)
                throw new NullReferenceException("Section Xml settings must not be null!");

            foreach (XmlAttribute attribute in sectionNode.Attributes)
            {
                // Each attribute has its own try block, so one bad value does not stop the rest;
                // for example, flip="yes" makes Boolean.Parse throw, flip stays false, and a later
                // topmargin is still read.
                try
                {
                    // Attribute names are matched exactly in lowercase, so "TopMargin" falls
                    // through to default and is ignored.
                    switch (attribute.Name)
                    {
                        case "flip":
                            // Boolean.Parse accepts "True" or "False" in any casing, which covers
                            // what WriteAttributes writes with bool.ToString.
                            this._Flip = Boolean.Parse(attribute.Value); 
                            break;
                        case "topmargin":
                            // All margin, padding and page size values are millimetres;
                            // Materialize is where they are converted to points.
                            this._TopMargin = PdfText.ParseFloat(attribute.Value);
                            break;
                        case "bottommargin":
                            this._BottomMargin = PdfText.ParseFloat(attribute.Value);
                            break;
                        case "leftmargin":
                            this._LeftMargin = PdfText.ParseFloat(attribute.Value);
                            break;
                        case "rightmargin":
                            this._RightMargin = PdfText.ParseFloat(attribute.Value);
                            break;
                        case "toppadding":
                            this._TopPadding = PdfText.ParseFloat(attribute.Value);
                            break;
                        case "bottompadding":
                            this._BottomPadding = PdfText.ParseFloat(attribute.Value);
                            break;
                        case "leftpadding":
                            this._LeftPadding = PdfText.ParseFloat(attribute.Value);
                            break;
                        case "rightpadding":
                            this._RightPadding = PdfText.ParseFloat(attribute.Value);
                            break;
                        case "portrait":
                            this._Portrait = Boolean.Parse(attribute.Value);
                            break;
                        // Width and height are stored as read, with no range check here;
                        // Materialize passes them on after conversion.
                        case "pagewidth":
                            this._PageWidth = PdfText.ParseFloat(attribute.Value);
                            break;
                        case "pageheight":
                            this._PageHeight = PdfText.ParseFloat(attribute.Value);
                            break;
                        case "tag":
                            // Tag is what Report.Skip compares, exactly and case-sensitively, when
                            // the section is materialized.
                            Tag = attribute.Value;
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


        #region IReportElement Members
        /// <summary>
        /// Returns the same constant the constructor expects, so callers can match nodes by this
        /// name.
        /// </summary>
        public string XmlName
        {
            get { return PdfSection.XmlNameString; }
        }

        public void SaveToElement(XmlNode parentNode)
        {
            if (parentNode == null)
                throw new NullReferenceException("Parent node must not be null");

            // Throws NullReferenceException when parentNode is itself an XmlDocument, because its
            // OwnerDocument is null.
            XmlNode sectionNode = parentNode.OwnerDocument.CreateNode(XmlNodeType.Element, PdfSection.XmlNameString, "");

            // Attributes come first, then children in the order page numbering, headers, footers
            // and content. The constructor accepts the children in any order, so a reload rebuilds
            // the same lists even if the file had them interleaved.
            WriteAttributes(sectionNode);

            // No pagenumbering element is written when none is set, so a reload leaves
            // _PageNumbering null again.
            if (_PageNumbering != null)
                _PageNumbering.SaveToElement(sectionNode);

            foreach (PdfHeader header in _PdfHeaders)
                header.SaveToElement(sectionNode);

            foreach (PdfFooter footer in _PdfFooters)
                footer.SaveToElement(sectionNode);

            // Every content item must also implement IReportElement, otherwise this cast throws.
            foreach (IPdfContent content in _PdfContent)
                ((IReportElement)content).SaveToElement(sectionNode);

            // The section is attached only after all of its attributes and children are in place.
            parentNode.AppendChild(sectionNode);
        }

        private void WriteAttributes(XmlNode sectionNode)
        {
            if (sectionNode == null)
                throw new NullReferenceException("SectioNode must not be null!");

            // Append returns the attribute that was passed in, so the second Append of the same
            // attribute adds nothing new.
            XmlAttribute flipAttribute = sectionNode.Attributes.Append(sectionNode.OwnerDocument.CreateAttribute("flip"));
            // bool.ToString writes "True" or "False", which Boolean.Parse reads back.
            flipAttribute.Value = _Flip.ToString();
            sectionNode.Attributes.Append(flipAttribute);

            XmlAttribute topMarginAttribute = sectionNode.Attributes.Append(sectionNode.OwnerDocument.CreateAttribute("topmargin"));
            // float.ToString uses the current culture, so 10.5 can be written as "10,5" under a
            // comma-decimal culture and must be read back under the same culture.
            topMarginAttribute.Value = _TopMargin.ToString();
            sectionNode.Attributes.Append(topMarginAttribute);

            XmlAttribute bottomMarginAttribute = sectionNode.Attributes.Append(sectionNode.OwnerDocument.CreateAttribute("bottommargin"));
            bottomMarginAttribute.Value = _BottomMargin.ToString();
            sectionNode.Attributes.Append(bottomMarginAttribute);

            XmlAttribute leftMarginAttribute = sectionNode.Attributes.Append(sectionNode.OwnerDocument.CreateAttribute("leftmargin"));
            leftMarginAttribute.Value = _LeftMargin.ToString();
            sectionNode.Attributes.Append(leftMarginAttribute);

            XmlAttribute rightMarginAttribute = sectionNode.Attributes.Append(sectionNode.OwnerDocument.CreateAttribute("rightmargin"));
            rightMarginAttribute.Value = _RightMargin.ToString();
            sectionNode.Attributes.Append(rightMarginAttribute);

            XmlAttribute topPaddingAttribute = sectionNode.Attributes.Append(sectionNode.OwnerDocument.CreateAttribute("toppadding"));
            topPaddingAttribute.Value = _TopPadding.ToString();
            sectionNode.Attributes.Append(topPaddingAttribute);

            XmlAttribute bottomPaddingAttribute = sectionNode.Attributes.Append(sectionNode.OwnerDocument.CreateAttribute("bottompadding"));
            bottomPaddingAttribute.Value = _BottomPadding.ToString();
            sectionNode.Attributes.Append(bottomPaddingAttribute);

            XmlAttribute leftPaddingAttribute = sectionNode.Attributes.Append(sectionNode.OwnerDocument.CreateAttribute("leftpadding"));
            leftPaddingAttribute.Value = _LeftPadding.ToString();
            sectionNode.Attributes.Append(leftPaddingAttribute);

            XmlAttribute rightPaddingAttribute = sectionNode.Attributes.Append(sectionNode.OwnerDocument.CreateAttribute("rightpadding"));
            rightPaddingAttribute.Value = _RightPadding.ToString();
            sectionNode.Attributes.Append(rightPaddingAttribute);

            XmlAttribute portraitAttribute = sectionNode.Attributes.Append(sectionNode.OwnerDocument.CreateAttribute("portrait"));
            portraitAttribute.Value = _Portrait.ToString();
            sectionNode.Attributes.Append(portraitAttribute);

            XmlAttribute pageWidthAttribute = sectionNode.Attributes.Append(sectionNode.OwnerDocument.CreateAttribute("pagewidth"));
            pageWidthAttribute.Value = _PageWidth.ToString();
            sectionNode.Attributes.Append(pageWidthAttribute);

            XmlAttribute pageHeightAttribute = sectionNode.Attributes.Append(sectionNode.OwnerDocument.CreateAttribute("pageheight"));
            pageHeightAttribute.Value = _PageHeight.ToString();
            sectionNode.Attributes.Append(pageHeightAttribute);

            // The tag is written last; it is the only attribute whose value is not a field of this
            // class.
            XmlAttribute tagAttribute = sectionNode.Attributes.Append(sectionNode.OwnerDocument.CreateAttribute("tag"));
            // Throws when Tag is null.
            tagAttribute.Value = Tag.ToString();
            sectionNode.Attributes.Append(tagAttribute);
        }
        #endregion


        #region Materialize Section
        /// <summary>
        /// The report parameter is the Infragistics document being built, while the Report property
        /// is the owning PdfReport; they are different objects.
        /// </summary>
        public void Materialize(Infragistics.Documents.Report.Report report)
        {
            if (report == null)
                throw new NullReferenceException("Report must not be null!");

            // A section whose tag is listed in the report's TagsToSkip produces no pages at all.
            if (Report.Skip(this.Tag))
                return;

            // Each section that is not skipped adds exactly one Infragistics section, so the PDF
            // keeps the order of PdfReport's section list.
            ISection section = report.AddSection();
            // Sizes are stored in millimetres. For example, the default 210 x 297 mm comes out as
            // about 595 x 842 points.
            section.PageSize = new PageSize((float)UnitConverter.MmToPoint(_PageWidth), (float)UnitConverter.MmToPoint(_PageHeight));
            // Arguments go left, right, top, bottom; the default 10 mm margins each come out as
            // about 28.35 points.
            section.PageMargins = new Margins((float)UnitConverter.MmToPoint(_LeftMargin), (float)UnitConverter.MmToPoint(_RightMargin),
                                              (float)UnitConverter.MmToPoint(_TopMargin), (float)UnitConverter.MmToPoint(_BottomMargin));
            section.PagePaddings = new Paddings((float)UnitConverter.MmToPoint(_LeftPadding), (float)UnitConverter.MmToPoint(_RightPadding),
                                             (float)UnitConverter.MmToPoint(_TopPadding), (float)UnitConverter.MmToPoint(_BottomPadding));
            section.Flip = _Flip;
            // Orientation is set separately from PageSize, so PageWidth and PageHeight describe
            // the sheet before any rotation.
            section.PageAlignment = Infragistics.Documents.Report.ContentAlignment.Left;
            // PageOrientation is either Portrait or Landscape here, and _Portrait defaults to
            // false, so a section without a portrait attribute is landscape.
            if (_Portrait == true)
                section.PageOrientation = PageOrientation.Portrait;
            else
                section.PageOrientation = PageOrientation.Landscape;


            // Headers, footers and page numbering are added before the content so they are in
            // place on every page the content creates.
            foreach (PdfHeader pdfHeader in _PdfHeaders)
                pdfHeader.Materialize(section);

            foreach (PdfFooter pdfFooter in _PdfFooters)
                pdfFooter.Materialize(section);

            if (_PageNumbering != null)
                _PageNumbering.Materialize(section);

            // Content is drawn in list order, which after loading is the order of the text, grid,
            // image and group elements in the XML.
            foreach (IPdfContent pdfContent in _PdfContent)
            {
                pdfContent.Materialize(section);
            }

        }
        #endregion

        #region Public Properties
        /// <summary>
        /// These properties write straight to the fields and do no checks; values set here are used
        /// by the next SaveToElement or Materialize.
        /// </summary>
        public bool Flip
        {
            get { return _Flip; }
            set { _Flip = value; }
        }

        public float MarginTop
        {
            get { return _TopMargin; }
            set { _TopMargin = value; }
        }

        public float MarginBottom
        {
            get { return _BottomMargin; }
            set { _BottomMargin = value; }
        }

        public float MarginLeft
        {
            get { return _LeftMargin; }
            set { _LeftMargin = value; }
        }

        public float MarginRight
        {
            get { return _RightMargin; }
            set { _RightMargin = value; }
        }

        public float PaddingTop
        {
            get { return _TopPadding; }
            set { _TopPadding = value; }
        }

        public float PaddingBottom
        {
            get { return _BottomPadding; }
            set { _BottomPadding = value; }
        }

        public float PaddingLeft
        {
            get { return _LeftPadding; }
            set { _LeftPadding = value; }
        }

        public float PaddingRight
        {
            get { return _RightPadding; }
            set { _RightPadding = value; }
        }

        public bool IsPortrait
        {
            get { return _Portrait; }
            set { _Portrait = value; }
        }

        public float PageWidth
        {
            get { return _PageWidth; }
            set { _PageWidth = value; }
        }

        public float PageHeight
        {
            get { return _PageHeight; }
            set { _PageHeight = value; }
        }

        /// <summary>
        /// A null value is allowed; SaveToElement and Materialize both skip page numbering when it
        /// is null.
        /// </summary>
        public PdfPageNumbering PageNumbering
        {
            get { return _PageNumbering; }
            set { _PageNumbering = value; }
        }

        /// <summary>
        /// The list must not be null, because SaveToElement and Materialize iterate it without a
        /// check; the same holds for Footers and Content.
        /// </summary>
        public List<PdfHeader> Headers
        {
            get { return _PdfHeaders; }
            set { _PdfHeaders = value; }
        }

        public List<PdfFooter> Footers
        {
            get { return _PdfFooters; }
            set { _PdfFooters = value; }
        }

        public List<IPdfContent> Content
        {
            get { return _PdfContent; }
            set { _PdfContent = value; }
        }
        #endregion


        #region Members
        /// <summary>
        /// Flip is written to the Infragistics section as given and is false unless the XML or the
        /// property sets it.
        /// </summary>
        private bool _Flip = false;
        private float _TopMargin = 10f;
        private float _BottomMargin = 10f;
        private float _LeftMargin = 10f;
        private float _RightMargin = 10f;
        /// <summary>
        /// Paddings default to zero, so by default only the 10 mm margins separate content from the
        /// sheet edge.
        /// </summary>
        private float _TopPadding = 0f;
        private float _BottomPadding = 0f;
        private float _LeftPadding = 0f;
        private float _RightPadding = 0f;
        /// <summary>
        /// The default is landscape on an A4 (210 x 297 mm) sheet with 10 mm margins.
        /// </summary>
        private bool _Portrait = false;
        /// <summary>
        /// Width and height are millimetres, matching an A4 sheet; orientation is applied
        /// separately from them in Materialize.
        /// </summary>
        private float _PageWidth = 210f;
        private float _PageHeight = 297f;

        /// <summary>
        /// Stays null unless a pagenumbering element is loaded or the property is set.
        /// </summary>
        private PdfPageNumbering _PageNumbering = null;

        private List<PdfHeader> _PdfHeaders = new List<PdfHeader>();
        private List<PdfFooter> _PdfFooters = new List<PdfFooter>();
        /// <summary>
        /// Holds PdfText, PdfGrid, PdfImage and PdfGroup items in one list, so their relative order
        /// is kept across loading, saving and drawing.
        /// </summary>
        private List<IPdfContent> _PdfContent = new List<IPdfContent>();

        #endregion
    }
}
