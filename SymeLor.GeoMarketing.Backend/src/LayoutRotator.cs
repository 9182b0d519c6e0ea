/*
 * Rotates a section between portrait and landscape by swapping its width and height and
 * recomputing the rectangle of every layout element on the section's pages and master page, all in
 * one layout transaction. Rotate snapshots the elements into a keyed list that lives across calls,
 * computes each new rectangle from the quadrants of the old page the element touches, writes the
 * results back, then resizes the section and rearranges it. An entry that was rotated and not
 * moved since is restored from its stored original rather than recomputed, so rotating twice
 * returns elements to their exact earlier rectangles. Legend and undefined elements are not
 * repositioned but rescaled through the section.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.LowLevelBackend;

namespace SymeLor.GeoMarketing.Backend
{
    internal class LayoutRotator
    {
        /// <summary>
        /// Snapshot of one leaf layout element, kept between Rotate calls so that a second rotation
        /// can restore the rectangle from before the first instead of rounding twice.
        /// </summary>
        private class ElementListEntry
        {
            /// <summary>
            /// Matched against LayoutElement.Key by GetElementListEntry to find this entry again on
            /// later calls.
            /// </summary>
            public int Key;
            public int PageKey;
            public LayoutElementType Type;
            public RECTANGLE UnrotatedRectangle;
            /// <summary>
            /// The rectangle last written by a rotation; UpdateElementList compares it with the
            /// element's current rectangle to tell whether the element was moved since.
            /// </summary>
            public RECTANGLE RotatedRectangle;
            /// <summary>
            /// The rectangle SetRotatedCoordinates applies; it stays all zero for legend and
            /// undefined entries, which are never passed to RotateElement.
            /// </summary>
            public RECTANGLE ResultingRectangle;
            public Boolean IsRotated;
            public Point MapCentralPoint;
            public float MapScale;
            public FontDescription Font;
            /// <summary>
            /// Mark-and-sweep flag: UpdateElementList clears it for entries on the pages being
            /// rotated, sets it again for each element still present, and removes entries left
            /// false.
            /// </summary>
            public Boolean Exist;

            /// <summary>
            /// Starts unrotated with the element's current rectangle; map center and scale or font
            /// are captured only for a Map or TextElement, because SetRotatedCoordinates restores
            /// them after moving.
            /// </summary>
            public ElementListEntry(LayoutElement le)
            {
                this.PageKey = le.ManagedPage.Key;
                this.Key = le.Key;
                this.Type = le.Type;
                this.UnrotatedRectangle = le.Rectangle;
                this.RotatedRectangle = new RECTANGLE(0, 0, 0, 0);
                this.ResultingRectangle = new RECTANGLE(0, 0, 0, 0);
                this.IsRotated = false;
                if(le is Map)
                {
                    this.MapScale = ((Map)le).Scale;
                    this.MapCentralPoint = ((Map)le).CentralPoint;
                }
                if(le is TextElement)
                {
                    this.Font = ((TextElement)le).Font;
                }
                this.Exist = true;
            }
        }

        /// <summary>
        /// Lives as long as this rotator, so entries from earlier Rotate calls, including those on
        /// pages of other sections, survive until their page is rotated again and the element is
        /// gone.
        /// </summary>
        private Collection<ElementListEntry> _ElementList = new Collection<ElementListEntry>();
        private Layout _Layout;
        /// <summary>
        /// Old width divided by old height, set at the start of each Rotate and read by the
        /// per-element SetRotatedCoordinates for map scale and legend width.
        /// </summary>
        private float _yScale;

        public LayoutRotator(Layout layout)
        {
            _Layout = layout;
        }

        /// <summary>
        /// Everything runs under one transaction and write lock; any exception rolls back and is
        /// rethrown. The order matters: rectangles are computed against the old section size,
        /// applied, and only then is the size swapped and the section rearranged.
        /// </summary>
        public void Rotate(Section section)
        {
            Transaction ta = _Layout.StartAndGetTransaction("TA_RotateSection");
            try
            {
                _Layout.WriteLock(ta);
                // Example: a 1200 by 800 section gives _yScale = 1.5 and a new size of 800 by
                // 1200; a header margin of 40 becomes (int)(1.5 × 40) = 60.
                _yScale = ((float)section.Size.Width) / ((float)section.Size.Height);
                Size newSize = new Size(section.Size.Height, section.Size.Width);
                int headerMargin = section.HeaderMargin;
                int footerMargin = section.FooterMargin;
                int newHeaderMargin = (int)(_yScale * headerMargin);
                int newFooterMargin = (int)(_yScale * footerMargin);

                // Keys of the section's pages plus its master page; each later step filters
                // elements by these keys. Dictionary.Add throws on a duplicate key, which the
                // catch turns into a rollback.
                Dictionary<int, Boolean> pageKeys = new Dictionary<int, Boolean>();
                IList<IPage> sectionPages = section.GetPages();
                foreach (Page p in sectionPages)
                {
                    pageKeys.Add(p.Key, true);
                }
                Page masterPage = (Page)section.MasterPage;
                if(masterPage != null)
                    pageKeys.Add(masterPage.Key, true);

                // store all old layout elements if not previously stored
                UpdateElementList(pageKeys);

                // rotate every layout element of list
                for (int i = 0; i < _ElementList.Count; i++)
                {
                    // Legend and undefined elements are skipped here and rescaled with AdaptWidth
                    // later. Each call toggles the entry, so an entry left rotated by
                    // UpdateElementList flips back to its original rectangle.
                    if (_ElementList[i].Type != LayoutElementType.LEGEND_ELEMENT &&
                        _ElementList[i].Type != LayoutElementType.UNDEFINED &&
                        pageKeys.ContainsKey(_ElementList[i].PageKey))
                    {
                        // Margins are passed as zero, so CalcRotatedRectangle works on the full
                        // page and every margin term in it cancels out; the scaled margins are
                        // only applied to the section below.
                        RotateElement(_ElementList[i], section.Size, 0, 0, 0, 0);    //old section frame is set to zero
                    }
                }

                // Applies the computed rectangles while section.Size still holds the old size;
                // arranging is deferred to the single call after the new size and margins are in
                // place.
                SetRotatedCoordinates(pageKeys, section, _yScale, ta);         //set rotated coordinates
                section.Size = newSize;
                section.SetHeaderMargin_Impl(newHeaderMargin, true, false);
                section.SetFooterMargin_Impl(newFooterMargin, true, false);
                section.ArrangeElementsInSectionOnPages();//frame is set to new
                _Layout.CommitTransaction();
            }
            catch
            {
                _Layout.RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        /// Toggles the entry: a rotated entry gets its stored original back and its rotated
        /// rectangle cleared; otherwise the new rectangle is computed and also kept in
        /// RotatedRectangle for the moved-check in UpdateElementList.
        /// </summary>
        private void RotateElement(ElementListEntry el, Size size, int headerMargin, int footerMargin, 
                                    int newHeaderMargin, int newFooterMargin)
        {
            if(el.IsRotated)
            {
                el.ResultingRectangle = el.UnrotatedRectangle;
                el.RotatedRectangle = new RECTANGLE(0, 0, 0, 0);
                el.IsRotated = false;
            }
            else
            {
                el.ResultingRectangle = CalcRotatedRectangle(el, size, headerMargin, footerMargin, newHeaderMargin, newFooterMargin);
                el.RotatedRectangle = el.ResultingRectangle;
                el.IsRotated = true;
            }
        }

        /// <summary>
        /// Derives the element's rectangle on the rotated page from the old page size; sizeW and
        /// sizeH are the new width and height, that is the old height and width. Coordinates grow
        /// upward, since Top is set as Bottom plus height. An element in one quadrant keeps its
        /// distances to that corner's two edges; one spanning two quadrants keeps its gap to the
        /// shared outer edge and is placed relative to the center along the other axis, shrunk by
        /// the page ratio if too large; one spanning all four is placed about the center.
        /// </summary>
        private RECTANGLE CalcRotatedRectangle(ElementListEntry el, Size size, int headerMargin, int footerMargin, int newHeaderMargin, int newFooterMargin)
        {
            RECTANGLE rect_temp = new RECTANGLE(0, 0, 0, 0);
            int width = -1;
            int height = -1;
            int sizeW = size.Height;
            int sizeH = size.Width;
            float factor = 1;

            // Only 1, 2 or 4 quadrants can come back: the left and right edges each fall in one
            // column and the bottom and top each in one row, so the set is one or two columns
            // times one or two rows, and diagonal pairs cannot occur.
            Collection<int> quadrants = GetQuadrantsOfElement(el, size);

            if (quadrants.Count == 1)
            {
                // Lower left: the left edge and the bottom are kept, with the size unchanged.
                if (quadrants[0] == 0)
                {
                    rect_temp.Right = el.UnrotatedRectangle.Right;
                    rect_temp.Left = el.UnrotatedRectangle.Left;
                    rect_temp.Bottom = el.UnrotatedRectangle.Bottom - footerMargin + newFooterMargin;
                    rect_temp.Top = rect_temp.Bottom + el.UnrotatedRectangle.SizeL.Height;
                }
                else if (quadrants[0] == 1)
                {
                    // Lower right: the gap to the right edge is kept. Example: old width 1000,
                    // right 950 and left 800 give dy = 50, so on a 700 wide page Right = 650 and
                    // Left = 500.
                    int dy = size.Width - el.UnrotatedRectangle.Right;
                    rect_temp.Right = sizeW - dy;
                    rect_temp.Bottom = el.UnrotatedRectangle.Bottom - footerMargin + newFooterMargin;
                    rect_temp.Left = rect_temp.Right - el.UnrotatedRectangle.SizeL.Width;
                    rect_temp.Top = rect_temp.Bottom + el.UnrotatedRectangle.SizeL.Height;
                }
                else if (quadrants[0] == 2)
                {
                    // Upper right: both the right gap dy and the top gap dx are kept, measured
                    // from the old width and height.
                    int dy = size.Width - el.UnrotatedRectangle.Right;
                    int dx = size.Height - el.UnrotatedRectangle.Top - headerMargin;
                    rect_temp.Top = sizeH - dx - newHeaderMargin;
                    rect_temp.Right = sizeW - dy;
                    rect_temp.Bottom = rect_temp.Top - el.UnrotatedRectangle.SizeL.Height;
                    rect_temp.Left = rect_temp.Right - el.UnrotatedRectangle.SizeL.Width;
                }
                else if (quadrants[0] == 3)
                {
                    // Upper left: the left edge and the top gap are kept.
                    int dx = size.Height - el.UnrotatedRectangle.Top - headerMargin;
                    rect_temp.Top = sizeH - dx - newHeaderMargin;
                    rect_temp.Left = el.UnrotatedRectangle.Left;
                    rect_temp.Right = rect_temp.Left + el.UnrotatedRectangle.SizeL.Width;
                    rect_temp.Bottom = rect_temp.Top - el.UnrotatedRectangle.SizeL.Height;
                }
            }
            else if (quadrants.Count == 2)
            {
                // Spans the bottom half horizontally; factor is new width over old width. Example
                // on a 1000 by 700 page with an element from 100 to 900, bottom 50, height 100:
                // factor 0.7, width 800 is not under 700 so it scales to 560 by 70; dx = 400, left
                // = round(350 − 280) = 70, right 630 fits, giving 70..630 with bottom 50 and top
                // 120.
                if ((quadrants.Contains(0) && quadrants.Contains(1)))
                {
                    factor = (float)sizeW / size.Width;
                    if (el.UnrotatedRectangle.SizeL.Width < sizeW)
                    {
                        width = el.UnrotatedRectangle.SizeL.Width;
                        height = el.UnrotatedRectangle.SizeL.Height;
                    }
                    else
                    {
                        width = (int)Math.Round(el.UnrotatedRectangle.SizeL.Width * factor);
                        height = (int)Math.Round(el.UnrotatedRectangle.SizeL.Height * factor);
                    }
                    int dx = size.Width / 2 - el.UnrotatedRectangle.Left;
                    int left = (int)Math.Round((sizeW / 2f) - (factor * dx));
                    int newRight = left + width;
                    // If the center-relative left pushes the right edge past the new width, the
                    // right edge is placed relative to the center instead and the element extends
                    // leftwards from it.
                    if (newRight > sizeW)
                    {
                        int dR = el.UnrotatedRectangle.Right - (size.Width / 2);
                        rect_temp.Right = (int)Math.Round((sizeW / 2f) + (factor * dR));
                        rect_temp.Left = rect_temp.Right - width;
                    }
                    else
                    {
                        rect_temp.Left = left;
                        rect_temp.Right = rect_temp.Left + width;
                    }
                    rect_temp.Bottom = el.UnrotatedRectangle.Bottom - footerMargin + newFooterMargin;
                    rect_temp.Top = rect_temp.Bottom + height;
                }
                else if (quadrants.Contains(1) && quadrants.Contains(2))
                {
                    // Spans the right half vertically: factor is the ratio of the usable heights
                    // between the margins, the right gap is kept and the vertical position is
                    // scaled about the middle of the usable height.
                    factor = (float)(sizeH - newFooterMargin - newHeaderMargin) / (float)(size.Height - footerMargin - headerMargin);
                    if (el.UnrotatedRectangle.SizeL.Height < sizeH - headerMargin - footerMargin)
                    {
                        height = el.UnrotatedRectangle.SizeL.Height;
                        width = el.UnrotatedRectangle.SizeL.Width;
                    }
                    else
                    {
                        height = (int)Math.Round(el.UnrotatedRectangle.SizeL.Height * factor);
                        width = (int)Math.Round(el.UnrotatedRectangle.SizeL.Width * factor);
                    }
                    int dr = size.Width - el.UnrotatedRectangle.Right;
                    int dy = (int)((size.Height - headerMargin - footerMargin) / 2f) - el.UnrotatedRectangle.Bottom;
                    int bottom = (int)(Math.Round(((sizeH - newHeaderMargin - newFooterMargin) / 2f)) - footerMargin + newFooterMargin - (factor * dy));
                    int newTop = bottom + height;
                    // If the top would pass the header line, the top is placed relative to the
                    // middle instead and the element extends downwards from it.
                    if (newTop > (sizeH - newHeaderMargin))
                    {
                        int dt = el.UnrotatedRectangle.Top - (int)((size.Height - headerMargin - footerMargin) / 2f);
                        rect_temp.Top = (int)(Math.Round(((sizeH - newHeaderMargin - newFooterMargin) / 2f)) - footerMargin + newFooterMargin + (factor * dt));
                        rect_temp.Bottom = rect_temp.Top - height;
                    }
                    else
                    {
                        rect_temp.Bottom = bottom;
                        rect_temp.Top = rect_temp.Bottom + height;
                    }
                    rect_temp.Right = sizeW - dr;
                    rect_temp.Left = rect_temp.Right - width;
                }
                else if (quadrants.Contains(2) && quadrants.Contains(3))
                {
                    // Spans the top half: same horizontal rule as the bottom-half case, but the
                    // gap dy to the old top is kept instead of the bottom.
                    factor = (float)sizeW / size.Width;
                    if (el.UnrotatedRectangle.SizeL.Width < sizeW)
                    {
                        width = el.UnrotatedRectangle.SizeL.Width;
                        height = el.UnrotatedRectangle.SizeL.Height;
                    }
                    else
                    {
                        width = (int)Math.Round(el.UnrotatedRectangle.SizeL.Width * factor);
                        height = (int)Math.Round(el.UnrotatedRectangle.SizeL.Height * factor);
                    }
                    int dx = size.Width / 2 - el.UnrotatedRectangle.Left;
                    int dy = size.Height - el.UnrotatedRectangle.Top;
                    int left = (int)Math.Round((sizeW / 2f) - (factor * dx));
                    int newRight = left + width;
                    if (newRight > sizeW)
                    {
                        int dR = el.UnrotatedRectangle.Right - (size.Width / 2);
                        rect_temp.Right = (int)Math.Round((sizeW / 2f) + (factor * dR));
                        rect_temp.Left = rect_temp.Right - width;
                    }
                    else
                    {
                        rect_temp.Left = left;
                        rect_temp.Right = rect_temp.Left + width;
                    }
                    rect_temp.Top = sizeH - dy + headerMargin - newHeaderMargin;
                    rect_temp.Bottom = rect_temp.Top - height;
                }
                else if (quadrants.Contains(0) && quadrants.Contains(3))
                {
                    // Spans the left half: same vertical rule as the right-half case, with the
                    // left edge kept.
                    factor = (float)(sizeH - newFooterMargin - newHeaderMargin) / (float)(size.Height - footerMargin - headerMargin);
                    if (el.UnrotatedRectangle.SizeL.Height < sizeH - headerMargin - footerMargin)
                    {
                        height = el.UnrotatedRectangle.SizeL.Height;
                        width = el.UnrotatedRectangle.SizeL.Width;
                    }
                    else
                    {
                        height = (int)Math.Round(el.UnrotatedRectangle.SizeL.Height * factor);
                        width = (int)Math.Round(el.UnrotatedRectangle.SizeL.Width * factor);
                    }
                    int dy = (int)((size.Height - headerMargin - footerMargin) / 2f) - el.UnrotatedRectangle.Bottom;
                    int bottom = (int)(Math.Round(((sizeH - newHeaderMargin - newFooterMargin) / 2f)) - footerMargin + newFooterMargin - (factor * dy));
                    int newTop = bottom + height;
                    if (newTop > (sizeH - newHeaderMargin))
                    {
                        int dt = el.UnrotatedRectangle.Top - (int)((size.Height - headerMargin - footerMargin) / 2f);
                        rect_temp.Top = (int)(Math.Round(((sizeH - newHeaderMargin - newFooterMargin) / 2f)) - footerMargin + newFooterMargin + (factor * dt));
                        rect_temp.Bottom = rect_temp.Top - height;
                    }
                    else
                    {
                        rect_temp.Bottom = bottom;
                        rect_temp.Top = rect_temp.Bottom + height;
                    }
                    rect_temp.Left = el.UnrotatedRectangle.Left;
                    rect_temp.Right = rect_temp.Left + width;
                }
            }
            else if (quadrants.Count == 4)
            {
                // A map scale element spanning all four quadrants is turned as a shape: each
                // corner is shifted so the old page center is the origin, passed to RotatePointL
                // with angle 270, truncated to int, shifted to the new page center, and the
                // bounding box of the turned corners becomes the result.
                if (el.Type == LayoutElementType.MapScale)
                {
                    Point centerPoint = new Point(size.Width / 2, size.Height / 2);
                    Point desPoint = new Point(size.Height / 2, size.Width / 2);
                    Point[] rectanglePoints = Tools.RectangleToPolygon(el.UnrotatedRectangle);
                    for (int i = 0; i < rectanglePoints.Length; i++)
                    {
                        rectanglePoints[i].X -= centerPoint.X;
                        rectanglePoints[i].Y -= centerPoint.Y;
                        PointF rotated = Tools.RotatePointL(new PointF(rectanglePoints[i].X, rectanglePoints[i].Y), new Point(0, 0), 270);
                        rectanglePoints[i].X = (int)rotated.X;
                        rectanglePoints[i].Y = (int)rotated.Y;
                        rectanglePoints[i].X += desPoint.X;
                        rectanglePoints[i].Y += desPoint.Y;
                    }
                    rect_temp = Tools.CalcBoxL(rectanglePoints);
                }
                else
                {
                    // Other elements spanning all four quadrants are shrunk by the usable-height
                    // ratio if taller than the new usable height, else by the width ratio if wider
                    // than the new width, else kept at their size with factor 1.
                    if (el.UnrotatedRectangle.SizeL.Height > sizeH - newFooterMargin - newHeaderMargin)
                    {
                        factor = (float)(sizeH - newFooterMargin - newHeaderMargin) / (float)(size.Height - footerMargin - headerMargin);
                        height = (int)Math.Round(el.UnrotatedRectangle.SizeL.Height * factor);
                        width = (int)Math.Round(el.UnrotatedRectangle.SizeL.Width * factor);

                    }
                    else if (el.UnrotatedRectangle.SizeL.Width > sizeW)
                    {
                        factor = (float)sizeW / (float)size.Width;
                        width = (int)Math.Round(el.UnrotatedRectangle.SizeL.Width * factor);
                        height = (int)Math.Round(el.UnrotatedRectangle.SizeL.Height * factor);
                    }
                    else
                    {
                        height = el.UnrotatedRectangle.SizeL.Height;
                        width = el.UnrotatedRectangle.SizeL.Width;
                        factor = 1;
                    }
                    int dx = size.Width / 2 - el.UnrotatedRectangle.Left;
                    int dx1 = size.Width - el.UnrotatedRectangle.Right;
                    int dy = (int)((size.Height - headerMargin - footerMargin) / 2f) - el.UnrotatedRectangle.Bottom;
                    //horizontal orientation
                    int left = (int)Math.Round((sizeW / 2f) - (factor * dx));
                    // The horizontal position falls back in order: center-relative if left is
                    // positive and the right edge fits, else the old left edge, else the old right
                    // gap, else centered. Example, 1000 to 700 wide, element 100..600: left =
                    // round(350 − 400) = −50, so the old left 100 is used, giving 100..600.
                    if (left > 0 && left + width <= sizeW)
                    {
                        rect_temp.Left = left;
                        rect_temp.Right = rect_temp.Left + width;
                    }
                    else if (el.UnrotatedRectangle.Left + width <= sizeW)
                    {
                        rect_temp.Left = el.UnrotatedRectangle.Left;
                        rect_temp.Right = rect_temp.Left + width;
                    }
                    else if (sizeW - dx1 - width >= 0)
                    {
                        rect_temp.Right = sizeW - dx1;
                        rect_temp.Left = rect_temp.Right - width;
                    }
                    else
                    {
                        rect_temp.Left = (int)((sizeW - width) / 2f);
                        rect_temp.Right = rect_temp.Left + width;
                    }
                    // Vertically the bottom keeps its factor-scaled offset from the middle of the
                    // usable height.
                    rect_temp.Bottom = (int)(Math.Round(((sizeH - newHeaderMargin - newFooterMargin) / 2f)) - footerMargin + newFooterMargin - (factor * dy));
                    rect_temp.Top = rect_temp.Bottom + height;
                }
            }
            return rect_temp;
        }

        /// <summary>
        /// Classifies the four corners against the old page's midlines into 0 lower left, 1 lower
        /// right, 2 upper right and 3 upper left, returning each at most once in the order first
        /// met. A corner exactly on a midline counts as left or lower, and the midlines use integer
        /// division, so a 1001 wide page splits at 500.
        /// </summary>
        private Collection<int> GetQuadrantsOfElement(ElementListEntry el, Size size)
        {
            Collection<int> quad_ret = new Collection<int>();
            Point[] point = new Point[4];
            point[0] = new Point(el.UnrotatedRectangle.Left, el.UnrotatedRectangle.Bottom);
            point[1] = new Point(el.UnrotatedRectangle.Right, el.UnrotatedRectangle.Bottom);
            point[2] = new Point(el.UnrotatedRectangle.Left, el.UnrotatedRectangle.Top);
            point[3] = new Point(el.UnrotatedRectangle.Right, el.UnrotatedRectangle.Top);

            //a.Dekomposition element into rectangle
            //b.orinting as (x,y)  
            for (int i = 0; i <= 3; i++)
            {
                if (point[i].X <= size.Width / 2)
                {
                    if (point[i].Y <= size.Height / 2)
                    {
                        if (!(quad_ret.Contains(0))) quad_ret.Add(0);
                    }
                    else
                    {
                        if (!(quad_ret.Contains(3))) quad_ret.Add(3);
                    }
                }
                else
                {
                    if (point[i].Y <= size.Height / 2)
                    {
                        if (!(quad_ret.Contains(1))) quad_ret.Add(1);
                    }
                    else
                    {
                        if (!(quad_ret.Contains(2))) quad_ret.Add(2);
                    }
                }

            }
            return quad_ret;
        }

        /// <summary>
        /// Brings the stored snapshots in line with the current leaf elements on the given pages.
        /// New elements get an entry; an unrotated entry, or a rotated one whose element no longer
        /// sits at the stored rotated rectangle, takes the current rectangle as its new original
        /// and becomes unrotated, so a moved element is rotated afresh instead of snapped back. Map
        /// view and font are refreshed every time.
        /// </summary>
        private void UpdateElementList(Dictionary<int, Boolean> pageKeys)
        {
            Collection<LayoutElement> flatElements = GetFlatLayoutElements(pageKeys);

            // Clears Exist only for entries on these pages, so entries of other pages are never
            // removed by this call.
            for (int i = 0; i < _ElementList.Count; i++)
            {
                if(pageKeys.ContainsKey(_ElementList[i].PageKey))
                    _ElementList[i].Exist = false;
            }

            for (int i = 0; i < flatElements.Count; i++)
            {
                ElementListEntry entry = GetElementListEntry(flatElements[i]);
                if (entry == null)
                    _ElementList.Add(new ElementListEntry(flatElements[i]));
                else
                {
                    if (entry.IsRotated)
                    {
                        // Unchanged rotated entries keep their original rectangle, so the next
                        // RotateElement restores it exactly.
                        if (!entry.RotatedRectangle.Equals(flatElements[i].Rectangle))
                        {
                            entry.UnrotatedRectangle = flatElements[i].Rectangle;
                            entry.RotatedRectangle = new RECTANGLE(0, 0, 0, 0);
                            entry.IsRotated = false;
                        }
                    }
                    else
                    {
                        entry.UnrotatedRectangle = flatElements[i].Rectangle;
                        entry.RotatedRectangle = new RECTANGLE(0, 0, 0, 0);
                    }
                    if (flatElements[i] is Map)
                    {
                        entry.MapScale = ((Map)flatElements[i]).Scale;
                        entry.MapCentralPoint = ((Map)flatElements[i]).CentralPoint;
                    }
                    if (flatElements[i] is TextElement)
                    {
                        entry.Font = ((TextElement)flatElements[i]).Font;
                    }
                    entry.Exist = true;
                }
            }
            // Removing shifts later items down, so i is decremented to revisit the same index.
            for (int i = 0; i < _ElementList.Count; i++)
            {
                if (!_ElementList[i].Exist)
                {
                    _ElementList.RemoveAt(i);
                    i--;
                }
            }
        }

        /// <summary>
        /// Linear search by key; returns the first match, or null when the element has no entry.
        /// </summary>
        private ElementListEntry GetElementListEntry(LayoutElement layoutElement)
        {
            for (int i = 0; i < _ElementList.Count; i++)
            {
                if (_ElementList[i].Key == layoutElement.Key)
                {
                    return _ElementList[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Collects the leaf elements of each top-level element whose page is in pageKeys,
        /// flattening groups recursively; groups themselves never enter the list and so get no
        /// entry.
        /// </summary>
        private Collection<LayoutElement> GetFlatLayoutElements(Dictionary<int, Boolean> pageKeys)
        {
            Collection<LayoutElement> flatElements = new Collection<LayoutElement>();
            for (int i = 0; i < _Layout.AllElementCount; i++)
            {
                if (pageKeys.ContainsKey(_Layout.AllElements[i].Page.Key))
                    AddFlatLayoutElements((LayoutElement)_Layout.AllElements[i], flatElements);
            }
            return flatElements;
        }

        private void AddFlatLayoutElements(LayoutElement el, Collection<LayoutElement> flatElements)
        {
            if (el is GroupElement)
            {
                GroupElement gr = (GroupElement)el;
                for (int i = 0; i < gr.ElementCount; i++)
                    AddFlatLayoutElements((LayoutElement)gr.Elements[i], flatElements);
                return;
            }
            else
                flatElements.Add(el);
        }

        /// <summary>
        /// Writes results back for each top-level element on the given pages: legend and undefined
        /// elements are passed to AdaptWidth with 1/yScale and yScale, for example 0.667 and 1.5,
        /// and all others go through the per-element overload.
        /// </summary>
        private void SetRotatedCoordinates(Dictionary<int, Boolean> pageKeys, Section section, float yScale, Transaction ta)
        {
            ILayoutElement[] les = _Layout.AllElements;
            for (int i = 0; i < les.Length; i++)
                if (pageKeys.ContainsKey(les[i].Page.Key))
                {
                    if ((les[i].Type == LayoutElementType.LEGEND_ELEMENT || les[i].Type == LayoutElementType.UNDEFINED))
                    {
                        float Xscale = 1f / yScale;
                        section.AdaptWidth(les[i].Key, Xscale, yScale);
                    }
                    else
                        SetRotatedCoordinates((LayoutElement)les[i], section, false, ta);
                }
        }

        /// <summary>
        /// Applies one element's stored results. A group recurses into its children first and then
        /// refreshes its bounding box so it encloses their new rectangles. A map is re-centered on
        /// its stored center with its scale divided by _yScale, and a text element gets its stored
        /// font back. Example: scale 1000 on a 1200 by 800 section becomes about 667, and rotating
        /// back divides by 800/1200, returning to about 1000.
        /// </summary>
        private void SetRotatedCoordinates(LayoutElement le, Section section, bool isGrouped, Transaction ta)
        {
            GroupElement gr;
            if (le is GroupElement)
            {
                gr = (GroupElement)le;
                for (int i = 0; i < gr.ElementCount; i++)
                {
                    SetRotatedCoordinates((LayoutElement)gr.Elements[i], section, true, ta);
                }
                gr.UpdateBBox();
                return;
            }

            ElementListEntry entry = GetElementListEntry(le);
            // Legend and undefined members inside a group reach this branch and are rescaled the
            // same way as top-level ones.
            if (le.Type == LayoutElementType.LEGEND_ELEMENT || le.Type == LayoutElementType.UNDEFINED)
            {
                section.AdaptWidth(le.Key, 1f / _yScale, _yScale);
            }
            else if (entry != null)
            {
                // The rectangle is set without arranging the section; an element with no entry
                // keeps its rectangle.
                le.SetRectangleWithoutSectionArrangement(entry.ResultingRectangle);
            }
            if (le is Map) 
            {
                ((Map)le).UpdateView(entry.MapCentralPoint, entry.MapScale / _yScale);
            }
            if (le is TextElement)
            {
                ((TextElement)le).Font = entry.Font;
            }
        }
    }
}
