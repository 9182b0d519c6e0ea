/*
 * Describes one image element of a report. It is read from and written to an XML "image" node and
 * then placed onto Infragistics report sections, headers, footers and groups. The XML constructor
 * copies attributes into the fields and picks up an optional border child and inline base64 text.
 * SaveToElement writes the same attribute names back, so a node round-trips. Each Materialize
 * overload first checks the report's skip rule for the tag, then calls GetInfragisticsImage to
 * load the bitmap and compute the render size, and only then calls MaterializeParameters, which
 * reads that render size.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using Infragistics.Documents.Graphics;
using Infragistics.Documents.Report.Section;
using Infragistics.Documents.Report;

using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// A mutable element: callers set properties or load XML, and Materialize can be called
    /// repeatedly because each call recomputes the render size from Width and Height.
    /// </summary>
    public class PdfImage : ReportMember, IReportElement, IPdfContent
    {

        private float _PositionLeft;
        private float _PositionTop;
        /// <summary>
        /// Requested box size, 20 by 20 when no height or width attribute is given; a referenced
        /// image is fitted inside this box rather than stretched to it.
        /// </summary>
        private float _Height = 20;
        private float _Width = 20;
        /// <summary>
        /// Size actually applied to the Infragistics image. GetInfragisticsImage resets it to the
        /// requested size and may then narrow one axis, so it is only meaningful after that method
        /// has run.
        /// </summary>
        private float _RenderHeight = 20;
        private float _RenderWidth = 20;
        private bool _KeepRatio;
        private float _TopMargin;
        private float _BottomMargin;
        private float _LeftMargin;
        private float _RightMargin;
        /// <summary>
        /// Paddings default to 1 on every side and margins to 0; like the other lengths, they go
        /// through UnitConverter.MmToPoint before reaching Infragistics.
        /// </summary>
        private float _TopPadding = 1;
        private float _BottomPadding = 1;
        private float _LeftPadding = 1;
        private float _RightPadding = 1;
        private float _Alpha;
        private PdfBorder _Border;

        private System.Drawing.Color _TransparentColor = System.Drawing.Color.Transparent;
        private System.Drawing.Color _BackgroundColor = System.Drawing.Color.Transparent;

        /// <summary>
        /// Inline image data in base64, taken from a text child of the XML node; it is used only
        /// when no image reference is set.
        /// </summary>
        private string _StreamValueBase64;
        /// <summary>
        /// Key handed to Report.GetImage; an empty string means the image comes from the inline
        /// data instead.
        /// </summary>
        private string _ImageReference = "";

        
        public float PositionLeft
        {
            get { return _PositionLeft; }
            set { _PositionLeft = value; }
        }
	

        public float PositionTop
        {
            get { return _PositionTop; }
            set { _PositionTop = value; }
        }

        public float Height
        {
            get { return _Height; }
            set { _Height = value; }
        }

        public float Width
        {
            get { return _Width; }
            set { _Width = value; }
        }

        public bool KeepRatio
        {
            get { return _KeepRatio; }
            set { _KeepRatio = value; }
        }

        public float TopMargin
        {
            get { return _TopMargin; }
            set { _TopMargin = value; }
        }

        public float BottomMargin
        {
            get { return _BottomMargin; }
            set { _BottomMargin = value; }
        }

        public float LeftMargin
        {
            get { return _LeftMargin; }
            set { _LeftMargin = value; }
        }

        public float RightMargin
        {
            get { return _RightMargin; }
            set { _RightMargin = value; }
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

        public float Alpha
        {
            get { return _Alpha; }
            set { _Alpha = value; }
        }

        public System.Drawing.Color TransparentColor
        {
            get { return _TransparentColor; }
            set { _TransparentColor = value; }
        }

        public System.Drawing.Color BackgroundColor
        {
            get { return _BackgroundColor; }
            set { _BackgroundColor = value; }
        }

        public PdfBorder Border
        {
            get { return _Border; }
            set { _Border = value; }
        }

        public string StreamBase64
        {
            get { return _StreamValueBase64; }
            set { _StreamValueBase64 = value; }
        }
        public string ImageReference
        {
            get { return _ImageReference; }
            set { _ImageReference = value; }
        }

		/// <summary>
		/// Element name matched by the XML constructor and written by SaveToElement; the XmlName
		/// property returns this value.
		/// </summary>
		public static string XmlNameString = "image";

        /// <summary>
        /// Creates an element with default sizes. The report is required because later color, image
        /// and skip lookups all go through it.
        /// </summary>
        public PdfImage(PdfReport report)
        {
            if (report == null)
            {
                throw new NullReferenceException("Report must not be null!");
            }

            this.Report = report;
        }


        /// <summary>
        /// Checks run in the order report, node, node name, so a wrong node name raises
        /// ArgumentException only after both null checks pass. The report is assigned before the
        /// attributes are read because color attributes are resolved through it, and attributes are
        /// read before the child nodes.
        /// </summary>
        public PdfImage(XmlNode imageNode, PdfReport report)
        {
            if (report == null)
            {
                throw new NullReferenceException("Report must not be null!");
            }

            if (imageNode == null)
            {
                throw new NullReferenceException("Image node must not be null!");
            }

            if (imageNode.Name != XmlName)
            {
                throw new ArgumentException("Wrong node type. Type is " + imageNode.Name + " but should be " + XmlName);
            }


            this.Report = report;
            FillImageAttributes(imageNode);
            foreach(XmlNode imageChildNode in imageNode.ChildNodes)
            {
                // Each border child replaces the previous one, so with several border children the
                // last one wins; other element children are ignored.
                if(imageChildNode.Name == PdfBorder.XmlNameString)
                {
                    _Border = new PdfBorder(imageChildNode, this.Report);
                }
                /// LEGACY - Old PDF
                if (imageChildNode is XmlText)
                {
                    // Every text child overwrites the stored data, so only the last text run is
                    // kept.
                    _StreamValueBase64 = imageChildNode.Value;
                }
            }
        }

        /// <summary>
        /// Unknown attribute names fall through the switch untouched. Each attribute is parsed
        /// inside its own try with an empty catch, so a value that fails to parse leaves that field
        /// at its earlier value and reading continues with the next attribute. For example,
        /// keepratio="yes" makes bool.Parse throw, so KeepRatio stays false.
        /// </summary>
        private void FillImageAttributes(XmlNode imageNode)
        {
            if (imageNode == null)
            {
                throw new NullReferenceException("Image node must not be null");
            }
            foreach (XmlAttribute imageAttribute in imageNode.Attributes)
            {
                try
                {
                    switch (imageAttribute.Name)
                    {
                        case "bottommargin":
                            // float.ToString in SaveToElement uses the current culture, so
                            // ParseFloat accepts a decimal comma as well as a point.
                            _BottomMargin = PdfText.ParseFloat(imageAttribute.Value);
                            break;
                        case "height":
                            _Height = PdfText.ParseFloat(imageAttribute.Value);
                            break;
                        case "keepratio":
                            // bool.Parse accepts only True or False, ignoring case and surrounding
                            // white space, which matches the output of bool.ToString in
                            // SaveToElement.
                            _KeepRatio = bool.Parse(imageAttribute.Value);
                            break;
                        case "leftmargin":
                            _LeftMargin = PdfText.ParseFloat(imageAttribute.Value);
                            break;
                        case "rightmargin":
                            _RightMargin = PdfText.ParseFloat(imageAttribute.Value);
                            break;
                        case "topmargin":
                            _TopMargin = PdfText.ParseFloat(imageAttribute.Value);
                            break;
                        case "bottompadding":
                            _BottomPadding = PdfText.ParseFloat(imageAttribute.Value);
                            break;
                        case "leftpadding":
                            _LeftPadding = PdfText.ParseFloat(imageAttribute.Value);
                            break;
                        case "rightpadding":
                            _RightPadding = PdfText.ParseFloat(imageAttribute.Value);
                            break;
                        case "toppadding":
                            _TopPadding = PdfText.ParseFloat(imageAttribute.Value);
                            break;
                        case "width":
                            _Width = PdfText.ParseFloat(imageAttribute.Value);
                            break;
                        case "alpha":
                            _Alpha = PdfText.ParseFloat(imageAttribute.Value);
                            break;
                        case "transparentcolor":
                            _TransparentColor = Report.GetColor(imageAttribute.Value );
                            break;
                        case "backgroundcolor":
                            _BackgroundColor = Report.GetColor(imageAttribute.Value );
                            break;
                        case "reference":
                            _ImageReference = imageAttribute.Value;
                            break;

                        case "positionx":
                            _PositionLeft = PdfText.ParseFloat(imageAttribute.Value);
                            break;
                        case "positiony":
                            _PositionTop =  PdfText.ParseFloat(imageAttribute.Value);
                            break;
                        case "tag":
                            this.Tag = imageAttribute.Value;
                            break;
                    }
                }
                catch { }
            }
        }


        #region IReportElement Members

        public string XmlName
        {
            get { return XmlNameString; }
        }

        /// <summary>
        /// Builds the complete node first and appends it to the parent only at the end. Every
        /// attribute is written on each call, including an empty reference, using the same names
        /// that FillImageAttributes reads.
        /// </summary>
        public void SaveToElement(XmlNode parentNode)
        {
            if (parentNode == null)
            {
                throw new NullReferenceException("Image node must not be null");
            }
            // The node is created from parentNode's owner document, so parentNode must belong to a
            // document; the empty third argument gives the element no namespace.
            XmlNode imageNode = parentNode.OwnerDocument.CreateNode(XmlNodeType.Element, XmlName, "");
            
            XmlAttribute heightAttribute = imageNode.Attributes.Append(
                parentNode.OwnerDocument.CreateAttribute("height"));
            heightAttribute.Value = _Height.ToString();

            XmlAttribute widthAttribute = imageNode.Attributes.Append(
                parentNode.OwnerDocument.CreateAttribute("width"));
            widthAttribute.Value = _Width.ToString();

            XmlAttribute keepRatioAttribute = imageNode.Attributes.Append(
                parentNode.OwnerDocument.CreateAttribute("keepratio"));
            keepRatioAttribute.Value = _KeepRatio.ToString();

            XmlAttribute topMarginAttribute = imageNode.Attributes.Append(
                parentNode.OwnerDocument.CreateAttribute("topmargin"));
            topMarginAttribute.Value = _TopMargin.ToString();

            XmlAttribute bottomMarginAttribute = imageNode.Attributes.Append(
                parentNode.OwnerDocument.CreateAttribute("bottommargin"));
            bottomMarginAttribute.Value = _BottomMargin.ToString();

            XmlAttribute leftMarginAttribute = imageNode.Attributes.Append(
                parentNode.OwnerDocument.CreateAttribute("leftmargin"));
            leftMarginAttribute.Value = _LeftMargin.ToString();

            XmlAttribute rightMarginAttribute = imageNode.Attributes.Append(
                parentNode.OwnerDocument.CreateAttribute("rightmargin"));
            rightMarginAttribute.Value = _RightMargin.ToString();

            XmlAttribute topPaddingAttribute = imageNode.Attributes.Append(
                parentNode.OwnerDocument.CreateAttribute("toppadding"));
            topPaddingAttribute.Value = _TopPadding.ToString();

            XmlAttribute bottomPaddingAttribute = imageNode.Attributes.Append(
                parentNode.OwnerDocument.CreateAttribute("bottompadding"));
            bottomPaddingAttribute.Value = _BottomPadding.ToString();

            XmlAttribute leftPaddingAttribute = imageNode.Attributes.Append(
                parentNode.OwnerDocument.CreateAttribute("leftpadding"));
            leftPaddingAttribute.Value = _LeftPadding.ToString();

            XmlAttribute rightPaddingAttribute = imageNode.Attributes.Append(
                parentNode.OwnerDocument.CreateAttribute("rightpadding"));
            rightPaddingAttribute.Value = _RightPadding.ToString();

            XmlAttribute alphaAttribute = imageNode.Attributes.Append(
                parentNode.OwnerDocument.CreateAttribute("alpha"));
            alphaAttribute.Value = _Alpha.ToString();

            XmlAttribute transparentColorAttribute = imageNode.Attributes.Append(
                parentNode.OwnerDocument.CreateAttribute("transparentcolor"));
            transparentColorAttribute.Value = Report.GetString(_TransparentColor);;

            XmlAttribute backgroundColorAttribute = imageNode.Attributes.Append(
                parentNode.OwnerDocument.CreateAttribute("backgroundcolor"));
            backgroundColorAttribute.Value = Report.GetString(_BackgroundColor ); ;

            XmlAttribute imageReferenceAttribute = imageNode.Attributes.Append(
                parentNode.OwnerDocument.CreateAttribute("reference"));
            imageReferenceAttribute.Value =  _ImageReference ;

            XmlAttribute positionLeftAttribute = imageNode.Attributes.Append(
                parentNode.OwnerDocument.CreateAttribute("positionx"));
            positionLeftAttribute.Value = _PositionLeft.ToString();

            XmlAttribute positionTopAttribute = imageNode.Attributes.Append(
                parentNode.OwnerDocument.CreateAttribute("positiony"));
            positionTopAttribute.Value = _PositionTop.ToString();

            XmlAttribute tagAttribute = imageNode.Attributes.Append(
                parentNode.OwnerDocument.CreateAttribute("tag"));
            tagAttribute.Value = this.Tag.ToString();

            // The border is written as a child element before the inline data, and the constructor
            // looks for both among the children.
            if (_Border != null)
            {
                _Border.SaveToElement(imageNode);
            }

            // Inline data is written as a text child only when it is set. A null value writes
            // nothing, while an empty string still adds an empty text node.
            if (_StreamValueBase64 != null)
            {
                /// LEGACY
                XmlNode streamNode = parentNode.OwnerDocument.CreateNode(XmlNodeType.Text, XmlName, "");
                streamNode.Value = _StreamValueBase64;
                imageNode.AppendChild(streamNode);
            }

            parentNode.AppendChild(imageNode);
        }

        /// <summary>
        /// Places the image in the section's flow. Unlike the header and footer overloads, no
        /// position is passed here, so PositionLeft and PositionTop have no effect. When
        /// Report.Skip returns true for the tag, or no image source is set, nothing is added.
        /// </summary>
        public void Materialize(ISection section)
        {
           
            if (section == null)
            {
                throw new NullReferenceException("Section must not be null");
            }

            // Should this element be ignored?
            if (this.Report.Skip(this.Tag))
                return;

            Image image = GetInfragisticsImage();
            if (image != null)
            {
                IImage reportImage = section.AddImage(image);
                MaterializeParameters(reportImage);
            }
        }

        /// <summary>
        /// GetInfragisticsImage must have just run for this element, because this method reads the
        /// render size that method set.
        /// </summary>
        private void MaterializeParameters(IImage reportImage)
        {
            
            if (reportImage == null)
            {
                throw new NullReferenceException("Report image node must not be null");
            }

            // Alpha and background are applied to every image; the background defaults to
            // transparent.
            reportImage.Alpha = _Alpha;
            reportImage.Background = new Background(new Color(_BackgroundColor));

            if (_Border != null)
            {
                // One pen is built from the border's color, width and style and is shared by all
                // four sides. Enum.Parse needs PenStyle to match a DashStyle member name exactly,
                // case included. Any other text makes it throw, and the exception leaves
                // Materialize after the image has already been added to its container.
                Border imageBorder = new Border( new Pen(
                                new Color(_Border.Color),
                                 _Border.Width,
                                (DashStyle)Enum.Parse(typeof(DashStyle), _Border.PenStyle) )
                                                      );

                // Sides whose draw flag is false are left as Infragistics set them.
                if (_Border.DrawTop)
                {
                    reportImage.Borders.Top = imageBorder;
                }
                if (_Border.DrawBottom)
                {
                    reportImage.Borders.Bottom = imageBorder;
                }
                if (_Border.DrawLeft)
                {
                    reportImage.Borders.Left = imageBorder;
                }
                if (_Border.DrawRight)
                {
                    reportImage.Borders.Right = imageBorder;
                }
            }

            // The arguments are passed in the order left, right, top, bottom.
            reportImage.Paddings = new Paddings(
                   (float)UnitConverter.MmToPoint(this._LeftPadding),
                    (float)UnitConverter.MmToPoint(this._RightPadding),
                    (float)UnitConverter.MmToPoint(this._TopPadding),
                    (float)UnitConverter.MmToPoint(this._BottomPadding));

            reportImage.Margins = new Margins(
                    (float)UnitConverter.MmToPoint(this._LeftMargin),
                    (float)UnitConverter.MmToPoint(this._RightMargin),
                    (float)UnitConverter.MmToPoint(this._TopMargin),
                    (float)UnitConverter.MmToPoint(this._BottomMargin));

            // The size is fixed from the render width and height, which by this point may already
            // have been reduced by the ratio adjustment in GetInfragisticsImage.
            reportImage.Height = (Height)new FixedHeight((float)UnitConverter.MmToPoint(this._RenderHeight));
            reportImage.Width = (Width)new FixedWidth((float)UnitConverter.MmToPoint(this._RenderWidth));


            // KeepRatio is handed to Infragistics in addition to the render size computed here, so
            // for a referenced image the box already matches the bitmap's shape.
            reportImage.KeepRatio = _KeepRatio;
            reportImage.TransparentColor = new Color(_TransparentColor);
        }

        /// <summary>
        /// Returns null when neither a reference nor inline data is set, and in that case every
        /// Materialize overload adds nothing. A reference takes priority over inline data when both
        /// are present.
        /// </summary>
        private Image GetInfragisticsImage()
        {
            System.Drawing.Image drawingImage = null;
            // The render size is reset on every call, so repeated materialization does not shrink
            // it further.
            _RenderWidth = _Width;
            _RenderHeight = _Height;
            if (_ImageReference != null && _ImageReference != "")
            {
            
                // The requested size is passed along, and the returned bitmap is still checked and
                // fitted below.
                drawingImage = Report.GetImage(_ImageReference,this._Width , this._Height);

                //In case the consumer does not know how to do it check whether the image needs to be resized
                float oldWidthToHeightRatio = (float)drawingImage.Size.Width / (float)drawingImage.Size.Height;
                // Fitting keeps the requested size on one axis and shrinks the other so the bitmap
                // keeps its proportions. Example: a 400 by 200 bitmap (ratio 2) in a 20 by 20 box
                // (ratio 1) takes the first branch, giving a render height of 20 / 2 = 10 and a
                // width of 20. A 100 by 200 bitmap (ratio 0.5) takes the else branch, giving a
                // width of 20 * 0.5 = 10 and a height of 20. With equal ratios, the else branch
                // reproduces the requested width.
                float newWidthToHeightRatio = _Width / _Height;
                // it it too high and needs to be scaled
                if (oldWidthToHeightRatio > newWidthToHeightRatio)
                {
                    _RenderHeight = _Width / oldWidthToHeightRatio;

                }
                //or it is to wide and needs to be scaled
                else
                {
                    _RenderWidth = _Height * oldWidthToHeightRatio;
                }
            }
            else if(_StreamValueBase64 != null  && _StreamValueBase64 != "")
            {
                
                // Convert.FromBase64String throws FormatException on text that is not valid
                // base64, and the Bitmap constructor throws ArgumentException when the bytes are
                // not a readable image; neither is caught here. Inline images are not fitted, so
                // their render size equals the requested size.
                byte[] imageBytes = Convert.FromBase64String(_StreamValueBase64);
                MemoryStream imageStream = new MemoryStream(imageBytes);
                drawingImage = new System.Drawing.Bitmap(imageStream);
            }

            if (drawingImage != null)
            {
                // The bitmap is wrapped while its memory stream is still open.
                Image image = new Image(drawingImage);
                // Flate compression is set on the embedded image before it is returned.
                image.Preferences.Compressor = ImageCompressors.Flate;

                return image;
            }
            return null;
            
        }

        #endregion

        #region IPdfContent Members


        /// <summary>
        /// Header images are placed at an absolute position taken from PositionLeft and
        /// PositionTop, converted the same way as the other lengths.
        /// </summary>
        public void Materialize(ISectionHeader header)
        {
            if (header == null)
            {
                throw new NullReferenceException("Header must not be null");
            }

            // Should this element be ignored?
            if (this.Report.Skip(this.Tag))
                return;

            Image image = GetInfragisticsImage();
            if (image != null)
            {
                IImage reportImage = header.AddImage(image,
                        (float)UnitConverter.MmToPoint(_PositionLeft),
                        (float)UnitConverter.MmToPoint(_PositionTop));
                MaterializeParameters(reportImage);
            }
            
        }

        /// <summary>
        /// Works like the header overload, but positions the image on the footer.
        /// </summary>
        public void Materialize(ISectionFooter footer)
        {
            if (footer == null)
            {
                throw new NullReferenceException("Footer must not be null");
            }

            // Should this element be ignored?
            if (this.Report.Skip(this.Tag))
                return;

            Image image = GetInfragisticsImage();
            if (image != null)
            {
                IImage reportImage = footer.AddImage(image, 
                        ((float)UnitConverter.MmToPoint(_PositionLeft)),
                        ((float)UnitConverter.MmToPoint(_PositionTop)));
                MaterializeParameters(reportImage );
            }
        }

        /// <summary>
        /// Group images flow like section images and take no position.
        /// </summary>
        public void Materialize(IGroup group)
        {
            if (group == null)
            {
                throw new NullReferenceException("Footer must not be null!");
            }

            // Should this element be ignored?
            if (this.Report.Skip(this.Tag))
                return;

            Image image = GetInfragisticsImage();
            if (image != null)
            {
                IImage reportImage = group.AddImage(image);
                MaterializeParameters(reportImage);
            }
        }

        #endregion
    




    }
}
