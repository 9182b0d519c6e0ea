using System;
using System.Collections.Generic;
using System.Drawing;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// TOC layout element
    /// </summary>
    public class TOCElement : LayoutElement
    {
        /// <summary>
        /// Get/set the pen
        /// If the visible pens are not equal, null is returned.
        /// Setting this applies the pen to all line formats.
        /// </summary>
        public override RgPen Pen
        {
            // Returns null when the visible line pens differ; if every line is invisible, the
            // first line format is returned as it is.
            get { return getCommonPen(); }
            set
            {
                setCommonPen(value);
            }
        }

        /// <summary>
        /// Get/set the brush
        /// If the brushes are not equal, null is returned.
        /// Setting this applies the brush to all formats and the background.
        /// </summary>
        public override RgBrush Brush
        {
            // Only the content and page-number level brushes are compared; the background brush is
            // left out of the test, though the setter overwrites it.
            get { return getCommonBrush(); }
            set
            {
                setCommonBrush(value);
            }
        }

        /// <summary>
        /// Get/set the font
        /// If the fonts are not equal, null is returned.
        /// Setting this applies the font to all formats.
        /// </summary>
        public override RgFont Font
        {
            get { return getCommonFont(); }
            set
            {
                setCommonFont(value);
            }
        }


        /// <summary>
        /// Set font family.
        /// </summary>
        /// <param name="familyName"></param>
        public override void SetFontFamily(string familyName)
        {
            // TocFormat returns a fresh copy, so every change below reaches the element only
            // through the write-back at the end.
            RgTocFormat tocformat=this.TocFormat;

            for (int i = 0; i < tocformat.ContentFormats.Length; i++)
            {
                RgFont font = tocformat.ContentFormats[i].Font;
                // The font is read, changed and stored back by index, so the change lands in the
                // copy even if RgFont is a value type.
                ApiTools.SetFamilyAndCheckStyle(font, familyName);
                tocformat.ContentFormats[i].Font = font;
            }
            for (int i = 0; i < tocformat.PageNoFormats.Length; i++)
            {
                RgFont font = tocformat.PageNoFormats[i].Font;
                ApiTools.SetFamilyAndCheckStyle(font, familyName);
                tocformat.PageNoFormats[i].Font = font;
            }

            // Without this assignment all the edits above are lost.
            this.TocFormat = tocformat;
        }

        /// <summary>
        /// Set font size.
        /// </summary>
        /// <param name="size"></param>
        public override void SetFontSize(float size)
        {
            RgTocFormat tocformat=this.TocFormat;

            for (int i = 0; i < tocformat.ContentFormats.Length; i++)
            {
                RgFont font = tocformat.ContentFormats[i].Font;
                font.Size = size;
                tocformat.ContentFormats[i].Font = font;
            }
            for (int i = 0; i < tocformat.PageNoFormats.Length; i++)
            {
                RgFont font = tocformat.PageNoFormats[i].Font;
                font.Size = size;
                tocformat.PageNoFormats[i].Font = font;
            }
            // The edited copy must be written back for the size change to take effect.
            this.TocFormat = tocformat;
        }

        /// <summary>
        /// Set font color.
        /// </summary>
        /// <param name="color"></param>
        public override void SetFontColor(Color color)
        {
            RgTocFormat tocformat=this.TocFormat;

            for (int i = 0; i < tocformat.ContentFormats.Length; i++)
            {
                RgFont font = tocformat.ContentFormats[i].Font;
                font.ForeColor = color;
                tocformat.ContentFormats[i].Font = font;
            }
            for (int i = 0; i < tocformat.PageNoFormats.Length; i++)
            {
                RgFont font = tocformat.PageNoFormats[i].Font;
                font.ForeColor = color;
                tocformat.PageNoFormats[i].Font = font;
            }
            // The edited copy must be written back for the color change to take effect.
            this.TocFormat = tocformat;
        }

        /// <summary>
        /// Set the pen size.
        /// </summary>
        /// <param name="size"></param>
        public override void SetPenSize(float size)
        {
            // Only the line formats are touched; content and page-number formats keep their own
            // pens.
            RgTocFormat tocformat=this.TocFormat;

            for (int i = 0; i < tocformat.LineFormats.Length; i++)
            {
                RgPen pen = tocformat.LineFormats[i];
                pen.Size = size;
                tocformat.LineFormats[i] = pen;
            }

            // The edited copy must be written back for the pen size to take effect.
            this.TocFormat = tocformat;
        }

        /// <summary>
        /// Set pen styles.
        /// </summary>
        /// <param name="penWithStyles"></param>
        public override void SetPenStyle(RgPen penWithStyles)
        {
             RgTocFormat tocformat=this.TocFormat;

             for (int i = 0; i < tocformat.LineFormats.Length; i++)
             {
                 // CopyStyle returns the pen that is stored, so its result must be assigned back
                 // into the array slot.
                 tocformat.LineFormats[i] = tocformat.LineFormats[i].CopyStyle(penWithStyles);
             }

            this.TocFormat = tocformat;
        }

        /// <summary>
        /// Set pen color.
        /// </summary>
        /// <param name="color"></param>
        public override void SetPenColor(Color color)
        {
            RgTocFormat tocformat=this.TocFormat;

            for (int i = 0; i < tocformat.LineFormats.Length; i++)
            {
                // A new pen is built from the old one before recoloring, so the old line format is
                // left as it was.
                RgPen pen = new RgPen(tocformat.LineFormats[i]);
                pen.Color = color;
                tocformat.LineFormats[i] = pen;
            }

            this.TocFormat = tocformat;

        }

        /// <summary>
        /// Get brush, pen, font and shadow.
        /// </summary>
        /// <param name="brush"></param>
        /// <param name="pen"></param>
        /// <param name="font"></param>
        /// <param name="shadow"></param>
        public override void GetAttributes(out RgBrush brush, out RgPen pen, out RgFont font, out RgShadow shadow)
        {
            // Each value is null when the formats differ, so callers must allow for null pen,
            // brush and font.
            brush = this.Brush;
            pen = this.Pen;
            font = this.Font;
            shadow = this.Shadow;

        }


        /// <summary>
        /// Get/set the toc format. 
        /// </summary>
        public RgTocFormat TocFormat
        {
            get
            {
                TOCFormat internalTocFormat = ((ITOCElement)BackendElement).TOCFormat;
                // A new wrapper is made on every read, so edits to the result change nothing until
                // it is assigned back.
                RgTocFormat tocFormat = new RgTocFormat(internalTocFormat);
                return tocFormat;
            }
            set
            {
                ((ITOCElement)BackendElement).TOCFormat = value.GetTOCFormat();
            }
        }

       

        /// <summary>
        /// Get/set cell padding.
        /// </summary>
        public System.Single CellPadding
        {
            get
            {
                return ((ITOCElement)InternalLayoutElement).CellPadding;
            }
            set
            {
                // Values below 5 are raised to 5, so reading the padding back may not return what
                // was set.
                if (value < (System.Single)5f) {
                    value = (System.Single)5f;
                }
                
                ((ITOCElement)InternalLayoutElement).CellPadding = value;
            }
        }

        /// <summary>
        /// Get outer point of table.
        /// </summary>
        /// <param name="rect"></param>
        /// <returns></returns>
        public Point[] Points(RECTANGLE rect)
        {
            // Object layer elements have no rectangle, so they get an empty array rather than an
            // outline.
            if(!IsObjectLayerElement)
            {
                // Five points close the polygon: the fifth point repeats the first corner.
                Point[] pt = new Point[5];
                 Tools.RectangleToPolygon(rect, pt);

                return pt;
            }
            return new Point[0];
        }

        /// <summary>
        /// Returnes if the table is dirty.
        /// </summary>
        public bool IsDirty
        {
            get { return ((ITOCElement)BackendElement).TableDirty; }
        }

        /// <summary>
        /// Update the table.
        /// </summary>
        public void Update()
        {
             ((ITOCElement)BackendElement).Update();
        }

        /// <summary>
        /// Gets the minimal height of the table;
        /// </summary>
        /// <returns>Minimal height of the table in layout units.</returns>
        public int GetMinimalTableHeight()
        {
            return ((ITOCElement)BackendElement).GetMinimalTableHeight();
        }

        /// <summary>
        /// Get the SelectionMode for a point in reference to this table object
        /// </summary>
        /// <param name="borderPoints">If the method returns the modes TableSelectionMode.Border and TableSelectionMode.Bottom,
        /// the point is projected to a line and the resulting line delivered by this parameter.</param>
        /// <param name="page">The page, where point and table are.</param>
        /// <param name="p">The Point located, often the mouse pointer. Must be in document coordinates.</param>
        /// <returns>The resulting mode</returns>
        public TableSelectionMode GetSelectionMode(Page page, System.Drawing.Point p, out System.Drawing.Point[] borderPoints)
        {
            ITOCElement oTable = (ITOCElement)InternalLayoutElement;

            borderPoints = null;
            int colIndex = -1;
            RECTANGLE validSpace = new RECTANGLE();
            return oTable.GetTableSelectionMode(page.InternalPage, p, out borderPoints, out colIndex, out validSpace);
        }

        /// <summary>
        /// Get the SelectionMode for a point in reference to this table object
        /// </summary>
        /// <param name="borderPoints">If the method returns the modes TableSelectionMode.Border and TableSelectionMode.Bottom,
        /// the point is projected to a line and the resulting line delivered by this parameter.</param>
        /// <param name="page">The page, where point and table are.</param>
        /// <param name="p">The Point located, often the mouse pointer. Must be in document coordinates.</param>
        /// <returns>The resulting mode</returns>
        public TableSelectionMode GetSelectionMode(Page page, System.Drawing.Point p, out System.Drawing.Point[] borderPoints, out int colIndex, out RECTANGLE validSpace)
        {
            ITOCElement oTable = (ITOCElement)InternalLayoutElement;
            borderPoints = null;
            colIndex = -1;
            validSpace = new RECTANGLE();
            return oTable.GetTableSelectionMode(page.InternalPage, p, out borderPoints, out colIndex, out validSpace);

        }

        /// <summary>
        /// Set the width of a column to an exact value.
        /// </summary>
        /// <param name="index">The column index</param>
        /// <param name="layoutPosition">The layout position</param>
        public void ChangeColumnWidth(int index, int layoutPosition)
        {
            ITOCElement oTable = (ITOCElement)InternalLayoutElement;
            oTable.ChangeColumnWidth(index, layoutPosition);
        }

        /// <summary>
        /// Returns the rectangles for every page, where this table is.
        /// </summary>
        /// <returns></returns>
        public RECTANGLE[] GetRectangles()
        {
            if (IsObjectLayerElement)
            {
                // Object layer elements report a single all-zero rectangle instead of one
                // rectangle per page.
                RECTANGLE[] r = new RECTANGLE[1];
                r[0] = new RECTANGLE(0, 0, 0, 0);
                return r;
            }
            else
                return ((ITOCElement)InternalLayoutElement).GetRectangles();
        }


        /// <summary>
        /// Returns the rectangle for the page
        /// </summary>
        /// <returns></returns>
        public RECTANGLE GetRectangle(Page page)
        {
            if (IsObjectLayerElement)
                return new RECTANGLE(0, 0, 0, 0);

            // GetRectangles is assumed to follow the same order as GetPageKeys, so an index into
            // one is valid for the other.
            int[] keys = GetPageKeys();
            int index = Array.IndexOf(keys, page.Key);

            // A page the table does not reach gives an all-zero rectangle, not an exception.
            if (index < 0)
                return new RECTANGLE(0, 0, 0, 0);
            else
                return GetRectangles()[index];
        }


        /// <summary>
        /// Returns a list of the keys of the pages, where this table is.
        /// </summary>
        /// <returns></returns>
        public int[] GetPageKeys()
        {
            // Returns null for object layer elements; callers must not take its length without
            // checking.
            if (IsObjectLayerElement)
                return null;
            else
                return ((ITOCElement)InternalLayoutElement).GetPageKeys();
        }


        /// <summary>
        /// Gets the pages, where this element lies.
        /// </summary>
        /// <returns></returns>
        public Page[] GetPages()
        {
            if (IsObjectLayerElement)
                return null;
            List<Page> pages = new List<Page>();

            // The object layer case has already returned, so keys is not null at this point.
            int[] keys = GetPageKeys();

            foreach (int key in keys)
            {
                Page current = Layout.SearchPage(key);
                // Keys that no longer match a page are skipped, so the result can be shorter than
                // PageCount.
                if (current != null)
                    pages.Add(current);
            }
            return pages.ToArray();
        }

        /// <summary>
        /// Gets the page count which is affected by the table.
        /// </summary>
        public int PageCount
        {
            get
            {
                // This does not check IsObjectLayerElement, unlike GetPageKeys.
                return ((ITOCElement)InternalLayoutElement).GetPageKeys().Length;
            }            
        }

        public void FitOnOnePage()
        {
            ITOCElement table = (ITOCElement)InternalLayoutElement;
            // Shrinks the table toward the bottom-right anchor so that it fits on one page.
            table.OptimizeSize(System.Drawing.ContentAlignment.BottomRight);
        }

        /// <summary>
        /// No Font needed
        /// </summary>
        public override bool HasFont
        {
            get
            {
                return false;
            }
        }

        internal TOCElement(ITOCElement ite, ProjectResource resource)
            : base(ite, resource)
        {
            InitType(RgLayoutElementType.TOC);
        }

        internal void ReArrange_LayoutSizeChanged(Size oldSize)
        {
            // Scales the rectangle by the ratio of new to old section size, then moves it inside
            // the margins. Example: old width 1000, new width 2000, so left 100 becomes 200.
            Size newSize = this.Page.Section.Size;

            int header = this.Page.Section.HeaderMargin;
            int footer = this.Page.Section.FooterMargin;

            // A zero old width or height makes the ratio infinite or NaN, so oldSize must not be
            // empty.
            double dh = ((double)newSize.Width / (double)oldSize.Width);
            double dv = ((double)newSize.Height / (double)oldSize.Height);

            int top    = (int)(Rectangle.Top    * dv);
            int bottom = (int)(Rectangle.Bottom * dv);
            int right  = (int)(Rectangle.Right  * dh);
            int left   = (int)(Rectangle.Left   * dh);

            RECTANGLE newRect = new RECTANGLE(left, top, right, bottom);

            // A top edge at or inside the footer margin is pushed down past it by a further tenth
            // of the page height.
            if (newRect.Top <= footer)
            {
                newRect.Shift(0, footer + (int)(newSize.Height * 0.1));
            }
            if (newRect.Top > newSize.Height - header)
            {
                // A top edge past the header limit is pulled back to exactly newSize.Height minus
                // header.
                newRect.Shift(0, newSize.Height - header - newRect.Top);
                if (newRect.Bottom < footer) newRect.Bottom = footer;
            }

            ((ITableElement)InternalLayoutElement).SetRectangle(newRect);
        }

        #region private functions

        /// <summary>
        /// Gets the pen of table and lines
        /// </summary>
        /// <returns>If all visible lines have the same pen, that pen is returned, else null.</returns>
        private RgPen getCommonPen()
        {
            TOCFormat toc = ((ITOCElement)BackendElement).TOCFormat;
            int firstVisibleIndex = -1;
            
            //search the first visible pen
            for (int i=0;i<toc.LineFormats.Length;i++)
            {
                if (!toc.LineFormats[i].IsInvisible) {
                    firstVisibleIndex = i;
                    break;
                }
            }

            // If no line is visible, the first format is returned, so LineFormats must hold at
            // least one entry.
            if (firstVisibleIndex == -1) 
                return new RgPen(toc.LineFormats[0]);

            PenDescription tocDesc=toc.LineFormats[firstVisibleIndex];
            
            //search for diffrents

            for(int i=firstVisibleIndex+1;i<toc.LineFormats.Length;i++) {
                // The search starts after the first visible pen and skips invisible pens, so only
                // visible lines are compared.
                if (!toc.LineFormats[i].IsInvisible && !tocDesc.Equals(toc.LineFormats[i])) {
                     return null;
                }
            }

            //all are equal
            return new RgPen(tocDesc);
        }

        private void setCommonPen(RgPen pen)
        {
            RgTocFormat tocFormat = this.TocFormat;
            for (int i = 0; i < tocFormat.LineFormats.Length; i++)
            {
                // Each line gets its own clone, so later edits to one line do not change the
                // others or the caller's pen.
                tocFormat.LineFormats[i] = (RgPen)pen.Clone();
            }
            this.TocFormat = tocFormat;
        }

        private RgBrush getCommonBrush()
        {
            TOCFormat toc=((ITOCElement)BackendElement).TOCFormat;
            // Index 0 is read without a check, so at least one content level format must exist.
            BrushDescription tocBrush=toc.ContentLevelFormats[0].brush;
            
            //search for content back color
            
            for(int i=1;i<toc.ContentLevelFormats.Length;i++) {
                if (!tocBrush.Equals(toc.ContentLevelFormats[i].brush)) {
                     return null;
                }
            }

            //search for page no backcolor

            for (int i = 0; i < toc.PageLevelFormats.Length; i++)
            {
                if (!tocBrush.Equals(toc.PageLevelFormats[i].brush))
                {
                    return null;
                }
            }

            return new RgBrush(tocBrush);
        }


        private void setCommonBrush(RgBrush brush)
        {
            RgTocFormat tocFormat = this.TocFormat;

            for (int i = 0; i < tocFormat.ContentFormats.Length; i++)
            {
                tocFormat.ContentFormats[i].Brush = (RgBrush)brush.Clone();
            }

            for (int i = 0; i < tocFormat.PageNoFormats.Length; i++)
            {
                tocFormat.PageNoFormats[i].Brush = (RgBrush)brush.Clone();
            }

            // The background is set as well, but getCommonBrush does not read it.
            tocFormat.Background = (RgBrush)brush.Clone();

            this.TocFormat = tocFormat;
        }

        private RgFont getCommonFont()
        {
            TOCFormat toc=((ITOCElement)BackendElement).TOCFormat;
            // Index 0 is read without a check, so at least one content level format must exist.
            FontDescription tocFont=toc.ContentLevelFormats[0].font;

            for(int i=1;i<toc.ContentLevelFormats.Length;i++) {
                if (!tocFont.Equals(toc.ContentLevelFormats[i].font)) {
                     return null;
                }
            }

            for (int i = 0; i < toc.PageLevelFormats.Length; i++)
            {
                if (!tocFont.Equals(toc.PageLevelFormats[i].font))
                {
                    return null;
                }
            }

            // The backend keeps the size in layout units; the Api gives points, as TocFormat does and setCommonFont takes.
            tocFont.Size = (float)UnitConverter.LayoutUnitsToPoint((double)tocFont.Size);
            return new RgFont(tocFont);
        }

        private void setCommonFont(RgFont font)
        {
            RgTocFormat tocFormat = this.TocFormat;

            for (int i = 0; i < tocFormat.ContentFormats.Length; i++)
            {
                // Each format gets its own clone, so the formats never share one font object.
                tocFormat.ContentFormats[i].Font = (RgFont)font.Clone();
            }

            for (int i = 0; i < tocFormat.PageNoFormats.Length; i++)
            {
                tocFormat.PageNoFormats[i].Font = (RgFont)font.Clone();
            }
            this.TocFormat = tocFormat;
        }
        #endregion
    }
}
