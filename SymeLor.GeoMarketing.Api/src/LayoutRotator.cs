using System;
using System.Drawing;
using System.Collections.ObjectModel;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Api
{
    /// <exclude/>
    /// <summary>
    /// Rotates layout plugins and its elements by 90 degrees.
    /// The elements have to be resized and shifted to make them fit into the rotated layout plugin.
    /// </summary>
    internal class LayoutRotator
    {

        /// <summary>
        /// Type to save important parameters of the layout elements.
        /// </summary>
        private class ElementListEntry
        {
            public Int32 Key;
            public RgLayoutElementType Type;
            public RECTANGLE UnrotatedRectangle;
            public RECTANGLE RotatedRectangle;
            public RECTANGLE ResultingRectangle;
            public bool IsRotated;
            
            //Parameters for the map element
            public Point MapCentralPoint;
            public float MapScale;

            //Parameters for the text element
            public RgFont Font;

            /// <summary>
            /// Used only while UpdateElementList runs, to find entries whose element has been
            /// removed from the layout.
            /// </summary>
            public Boolean Exist;


            /// <summary>
            /// Creates a new element list entry with the properties of the layout element.
            /// </summary>
            public ElementListEntry (LayoutElement le)
            {
                Key = le.Key;
                Type = le.Type;
                UnrotatedRectangle = le.Rectangle;
                RotatedRectangle = new RECTANGLE (0, 0, 0, 0);
                ResultingRectangle = new RECTANGLE (0, 0, 0, 0);
                IsRotated = false;
                if (le is Map)
                {
                    MapScale = ((Map)le).Scale;
                    MapCentralPoint = ((Map)le).CentralPoint;
                }
                if (le is TextElement)
                {
                    Font = ((TextElement)le).Font;
                }
                Exist = true;
            }//ElementListEntry

        }//ElementListEntry



        private Layout _Layout;
        private Collection<ElementListEntry> _ElementList = new Collection<ElementListEntry>();
        private float _yScale;

        /// <summary>
        /// Constructor
        /// </summary>
        public LayoutRotator(Layout layout)
        {
            _Layout = layout;
        }//LayoutRotator


        /// <summary>
        /// Rotates the layout.
        /// </summary>
        public void Rotate()
        {
            //Variables
            Size newLayoutSize;
            Boolean oldArrangeObjectsSetting;


            _Layout.StartTransaction("");
            try
            {
                // This ratio is taken from the page before the swap below. SetRotatedCoordinates
                // divides every map scale by it, so it must be read while Size still holds the old
                // width and height.
                _yScale = (float)_Layout.Size.Width / (float)_Layout.Size.Height;
                newLayoutSize = new Size(_Layout.Size.Height, _Layout.Size.Width);

                //Calculate the new rectangles of the elements in the rotated Layout
                UpdateElementList();
                for (int i = 0; i < _ElementList.Count; i++)
                {
                    RotateElement(_ElementList[i]);
                }

                //Set the size of the layout
                //We want to control the rearrangement of the elements by ourselves, so we temporarily
                // disable the automatic rearrangement
                oldArrangeObjectsSetting = _Layout.ReArrangeObjectsOnSizeChange;
                _Layout.ReArrangeObjectsOnSizeChange = false;
                _Layout.Size = newLayoutSize;
                _Layout.ReArrangeObjectsOnSizeChange = oldArrangeObjectsSetting;

                //Set the new rectangles of the elements
                SetRotatedCoordinates();

                // Any exception thrown after StartTransaction is caught below. The catch rolls the
                // whole rotation back and does not rethrow it, so the caller never sees the
                // failure.
                _Layout.CommitTransaction();
            }
            catch
            {
                _Layout.RollbackTransaction();
            }//try
        }//Rotate



        /// <summary>
        /// Calculates the rotated rectangle of an element and writes it to the 
        /// ElementListEntry.
        /// </summary>
        private void RotateElement(ElementListEntry el)
        {
            //Un-Rotate the element if it is already rotated
            if (el.IsRotated)
            {
                // Rotating an element that is still marked as rotated puts back the rectangle it
                // had before. Calling Rotate twice on an unchanged layout therefore restores the
                // original page instead of turning it by 180 degrees.
                el.ResultingRectangle = el.UnrotatedRectangle;
                el.RotatedRectangle = new RECTANGLE(0, 0, 0, 0);
                el.IsRotated = false;
                return;
            }//if

            //Calculate the rotated rectangle
            el.ResultingRectangle = CalcRotatedRectangle(el);
            el.RotatedRectangle = el.ResultingRectangle;
            el.IsRotated = true;
        }//RotateElement



        /// <summary>
        /// Returns the rotated rectangle of an element.
        /// </summary>
        private RECTANGLE CalcRotatedRectangle(ElementListEntry el)
        {
            //Variables
            RECTANGLE rr;
            int w=-1, h=-1;
            int l, m;
            float s;
            Collection<Int32> QuadrantsOfEl;
            int dxl, dxm, dym;
            Int32 i;
            Point mCenter, mmCenter;
            Point[] PolyOfMapR0Sh;
            PointF pR90r0;
             
            rr = new RECTANGLE(0, 0, 0, 0);

            // Here l is the width of the turned page (the old height) and m is its height (the old
            // width). Each branch below tests the element's size against these, so it fits the new
            // page.
            l = _Layout.Size.Height;
            m = _Layout.Size.Width;
            s = 1;

            //Get the Quadrants in which the element lies
            QuadrantsOfEl = GetQuadrantsOfElement(el);


            //The element is totally in one quadrant
            //It doesn't need to be shifted.
            if (QuadrantsOfEl.Count == 1)
            {
                //Rotate the element by 90 degrees and shift it to its original position
                //in the rotated layout
                if (QuadrantsOfEl[0] == 0)
                {
                    //Quadrant 0 --> so nothing to do       
                    rr = el.UnrotatedRectangle;
                }
                else if (QuadrantsOfEl[0] == 1)
                {
                    //Quadrant 1 -->  90° rotation and shift right
                    dxm = _Layout.Size.Width - el.UnrotatedRectangle.Right;
                    // The distance from the right edge is kept in the turned page. For example, an
                    // old width of 800 and new width of 600 with Right = 750 gives dxm = 50, so
                    // Right becomes 550. Top is Bottom plus Height, so this code treats Top as the
                    // larger y value.
                    rr.Right = l - dxm;
                    rr.Bottom = el.UnrotatedRectangle.Bottom;
                    rr.Left = rr.Right - el.UnrotatedRectangle.SizeL.Width;
                    rr.Top = rr.Bottom + el.UnrotatedRectangle.SizeL.Height;
                }
                else if (QuadrantsOfEl[0] == 2)
                {
                    //Quadrant 2 -->  rotate by 180 degrees and shift right and down
                    dxm = _Layout.Size.Width - el.UnrotatedRectangle.Right;
                    dym = _Layout.Size.Height - el.UnrotatedRectangle.Top;
                    rr.Top = m - dym;
                    rr.Right = l - dxm;
                    rr.Bottom = rr.Top - el.UnrotatedRectangle.SizeL.Height;
                    rr.Left = rr.Right - el.UnrotatedRectangle.SizeL.Width;
                }
                else if (QuadrantsOfEl[0] == 3)
                {
                    //Quadrant 3 -->  270° rotation and shift down
                    dym = _Layout.Size.Height - el.UnrotatedRectangle.Top;
                    rr.Left = el.UnrotatedRectangle.Left;
                    rr.Top = m - dym;
                    rr.Right = rr.Left + el.UnrotatedRectangle.SizeL.Width;
                    rr.Bottom = rr.Top - el.UnrotatedRectangle.SizeL.Height;
                }//if/else
            }//if

            //The element lies in two neighboured Quadrants
            else if (QuadrantsOfEl.Count == 2)
            {
                if (QuadrantsOfEl.Contains(0) && QuadrantsOfEl.Contains(1))
                {
                    //If the Elements width is smaller than the Layout's new width ==> Don't scale the Element
                    //If the Element is too wide to fit into the Layout, then scale it down while keeping its aspectRatio
                    //In any case, the Element must be shifted after rotation.
                    if (el.UnrotatedRectangle.SizeL.Width < l)
                    {
                        w = el.UnrotatedRectangle.SizeL.Width;
                        h = el.UnrotatedRectangle.SizeL.Height;
                        s = 1;
                    }
                    else
                    {
                        // The height is taken from the already rounded width so the aspect ratio
                        // stays the same. A width of zero would divide by zero here, but this
                        // branch only runs when the width is at least l.
                        w = (int)Math.Round((float)el.UnrotatedRectangle.SizeL.Width * l / _Layout.Size.Width);
                        h = (int)Math.Round((float)el.UnrotatedRectangle.SizeL.Height * w / el.UnrotatedRectangle.SizeL.Width);
                        s = (float)l / (float)_Layout.Size.Width;
                    }//if/else
                   
                    //Shift the element
                    dxm = _Layout.Size.Width / 2 - el.UnrotatedRectangle.Left;
                    rr.Left = (int)Math.Round(l / 2f - s * dxm);
                    rr.Bottom = el.UnrotatedRectangle.Bottom;
                    rr.Top = rr.Bottom+h;
                    rr.Right = rr.Left+w;
                    
                }//if
                else if (QuadrantsOfEl.Contains(1) && QuadrantsOfEl.Contains(2))
                {
                    if (el.UnrotatedRectangle.SizeL.Height < m)
                    {
                        h = el.UnrotatedRectangle.SizeL.Height;
                        w = el.UnrotatedRectangle.SizeL.Width;
                        s = 1;
                    }
                    else
                    {
                        // Same scaling as the left-right case, along the height. The height is
                        // squeezed to the new page height m, and s records the factor used to move
                        // Bottom toward the horizontal centre line.
                        h = (int)Math.Round((float)el.UnrotatedRectangle.SizeL.Height * m / _Layout.Size.Height);
                        w = (int)Math.Round((float)el.UnrotatedRectangle.SizeL.Width * h / el.UnrotatedRectangle.SizeL.Height);
                        s = (float)m / (float)_Layout.Size.Height;
                    }//if/else

                    //Shift the element
                    dxm = _Layout.Size.Width - el.UnrotatedRectangle.Right;
                    dym = _Layout.Size.Height / 2 - el.UnrotatedRectangle.Bottom;
                    rr.Bottom = (int)Math.Round(m / 2f - s * dym);
                    rr.Top = rr.Bottom+h;
                    rr.Right = l-dxm;
                    rr.Left = rr.Right-w;
                    
                }//if
                else if (QuadrantsOfEl.Contains(2) && QuadrantsOfEl.Contains(3))
                {
                    //If the Elements width is smaller than the Layout's new width ==> Don't scale the Element
                    //If the Element is too wide to fit into the Layout, then scale it down while keeping its aspectRatio
                    //In any case, the Element must be shifted after rotation.
                    if (el.UnrotatedRectangle.SizeL.Width < l)
                    {
                        w = el.UnrotatedRectangle.SizeL.Width;
                        h = el.UnrotatedRectangle.SizeL.Height;
                        s = 1;
                    }
                    else
                    {
                        w = (int)Math.Round(el.UnrotatedRectangle.SizeL.Width * l /(float)_Layout.Size.Width);
                        h = (int)Math.Round((float)el.UnrotatedRectangle.SizeL.Height * w / el.UnrotatedRectangle.SizeL.Width);
                        s = l/(float)_Layout.Size.Width;
                    }//if/else

                    //Shift the element
                    dxl = _Layout.Size.Width / 2 - el.UnrotatedRectangle.Left;
                    dym = _Layout.Size.Height - el.UnrotatedRectangle.Top;
                    rr.Left = (int)Math.Round(l / 2f - s * dxl);
                    rr.Top = m - dym;
                    rr.Right = rr.Left+w;
                    rr.Bottom = rr.Top-h;
                }//if
                else if (QuadrantsOfEl.Contains(0) && QuadrantsOfEl.Contains(3))
                {
                    // This test uses Height against m while the top-bottom branches use Width
                    // against l. Each pair of quadrants is checked along the axis that crosses the
                    // centre line.
                    if (el.UnrotatedRectangle.SizeL.Height < m)
                    {
                        h = el.UnrotatedRectangle.SizeL.Height;
                        w = el.UnrotatedRectangle.SizeL.Width;
                        s = 1;
                    }
                    else
                    {
                        h = (int)Math.Round((float)el.UnrotatedRectangle.SizeL.Height * m / _Layout.Size.Height);
                        w = (int)Math.Round((float)el.UnrotatedRectangle.SizeL.Width * h / el.UnrotatedRectangle.SizeL.Height);
                        s = m/(float)_Layout.Size.Height;
                    }

                    //Shift the element
                    dym = _Layout.Size.Height / 2 - el.UnrotatedRectangle.Bottom;
                    rr.Bottom = (int)Math.Round(m / 2f - s * dym);
                    rr.Left = el.UnrotatedRectangle.Left;
                    rr.Right = rr.Left+w;
                    rr.Top = rr.Bottom+h;
                    
                }//if/else
                
                
            }//if
            else if (QuadrantsOfEl.Count == 4)
            {
                //The element lies in all four quadrants
                //It MUST be a map element, otherwise it would be too big

                if (el.Type == RgLayoutElementType.Map)
                {
                    //The polygon of the map rotated is the polygon of the Map's Rectangle
                    //which is rotated by 90 degrees, resized that it exactly contains the rotated Layout,
                    //and then the rearranged so that its shares the middle of the rotated Layout

                    mCenter = new Point(_Layout.Size.Width/2, _Layout.Size.Height/2);
                    mmCenter = new Point(_Layout.Size.Height/2 , _Layout.Size.Width/2);

                    //Get the polygon of the Map's Rectangle
                    PolyOfMapR0Sh = Tools.RectangleToPolygon(el.UnrotatedRectangle);

                    //Shift the Map's rectangle polygon to its map central point.
                    for (i = 0; i < PolyOfMapR0Sh.Length; i++)
                    {
                        PolyOfMapR0Sh[i].X -= mCenter.X;
                        PolyOfMapR0Sh[i].Y -= mCenter.Y;
                        pR90r0 = Tools.RotatePointL(
                            new PointF(PolyOfMapR0Sh[i].X, PolyOfMapR0Sh[i].Y),
                            new Point(0, 0), 270);
                        // Casting to int cuts off the fraction toward zero, so a corner may be off
                        // by one unit compared with rounding.
                        PolyOfMapR0Sh[i].X = (int)pR90r0.X;
                        PolyOfMapR0Sh[i].Y = (int)pR90r0.Y;
                        PolyOfMapR0Sh[i].X += mmCenter.X;
                        PolyOfMapR0Sh[i].Y += mmCenter.Y;
                    }//for i

                    rr = Tools.CalcBoxL(PolyOfMapR0Sh);
                   
                }//if
                else
                {
                    //When some other element is on all four quadrants, it scales its width and its height 
                    //so that they are smaller than the corresponding sizes of the layout.

                    //if el is too wide
                    if (el.UnrotatedRectangle.SizeL.Width > l)
                    {
                        w = (int)Math.Round((float)el.UnrotatedRectangle.SizeL.Width * l / _Layout.Size.Width);
                        h = (int)Math.Round((float)el.UnrotatedRectangle.SizeL.Height * w / el.UnrotatedRectangle.SizeL.Width);
                        s = l/(float)_Layout.Size.Width;
                    }
                    else
                    {
                        //if el is too high
                        if (el.UnrotatedRectangle.SizeL.Height > m)
                        {
                            h = (int)Math.Round(el.UnrotatedRectangle.SizeL.Height * m / (float)_Layout.Size.Height);
                            w = (int)Math.Round((float)el.UnrotatedRectangle.SizeL.Width * h / el.UnrotatedRectangle.SizeL.Height);
                            s = (float)m / (float)_Layout.Size.Height;
                        }
                        else
                        {
                            //if el is not too wide or too high
                            w = el.UnrotatedRectangle.SizeL.Width;
                            h = el.UnrotatedRectangle.SizeL.Height;
                            s = 1;
                        }//if/else
                    }//if/else


                    //Shift the element so it is in the middle of the rotated Layout
                    dxm = _Layout.Size.Width / 2 - el.UnrotatedRectangle.Left;
                    dym = _Layout.Size.Height / 2 - el.UnrotatedRectangle.Bottom;
                    rr.Left = (int)Math.Round(l / 2f - s * dxm);
                    rr.Bottom = (int)Math.Round(m / 2f - s * dym);
                    rr.Right = rr.Left+w;
                    rr.Top = rr.Bottom+h;
                }//if/else

            }//if


            return rr;
        }//CalcRotatedRectangle
        

        /// <summary>
        /// Returns the quadratic areas in which an element lies.
        /// The areas of the layout are classified as follows:
        ///     3 | 2       where the areas are numbered counter clockwise
        ///     -----       starting with 0 in the lower left area.
        ///     0 | 1
        /// </summary>
        private Collection<Int32> GetQuadrantsOfElement(ElementListEntry el)
        {
            //Variables
            Int32 i;
            Collection<Int32> QuadrantList;
            Point[] UrLBglTr;   //Corner points of the Element's rectangle

            QuadrantList = new Collection<Int32>();

            UrLBglTr = new Point[4];
            UrLBglTr[0] = new Point(el.UnrotatedRectangle.Left, el.UnrotatedRectangle.Bottom);
            UrLBglTr[1] = new Point(el.UnrotatedRectangle.Right, el.UnrotatedRectangle.Bottom);
            UrLBglTr[2] = new Point(el.UnrotatedRectangle.Left, el.UnrotatedRectangle.Top);
            UrLBglTr[3] = new Point(el.UnrotatedRectangle.Right, el.UnrotatedRectangle.Top);

            //Determine the quadrants in which the element lies in
            for (i = 0; i <= 3; i++)
            {

                // Integer division puts points exactly on the centre line, or one unit past it on
                // odd sizes, into the left or bottom quadrants. An element that only touches the
                // centre line therefore counts as lying in one quadrant.
                if (UrLBglTr[i].X <= _Layout.Size.Width / 2 )
                {   //LEFT SIDE

                    if (UrLBglTr[i].Y <= _Layout.Size.Height / 2)
                    {   //BOT
                        if (!QuadrantList.Contains(0)) QuadrantList.Add(0);
                    }
                    else
                    {   //TOP
                        if (!QuadrantList.Contains(3)) QuadrantList.Add(3);
                    }//if/else
                }
                else
                {
                    if (UrLBglTr[i].Y <= _Layout.Size.Height / 2)
                    {   //RIGHT SIDE BOT
                        if (!QuadrantList.Contains(1)) QuadrantList.Add(1);
                    }
                    else
                    {   //RIGHT SIDE TOP
                        if (!QuadrantList.Contains(2)) QuadrantList.Add(2);
                    }//if/else

                }//if/else               
            }//for i

            return QuadrantList;
        }//GetQuadrantsOfElement


        /// <summary>
        /// Updates the element list with the flat layout elements.
        /// It also removes inexisting elements.
        /// </summary>
        private void UpdateElementList()
        {
            Collection<LayoutElement> FlatLayoutElements;
            ElementListEntry el;

            FlatLayoutElements = GetFlatLayoutElements();

            //Exist property initializes as false
            for (int i = 0; i < _ElementList.Count; i++)
            {
                _ElementList[i].Exist = false;
            }

            //Add new Elements to list; recognize changed ones
            for (int i = 0; i < FlatLayoutElements.Count; i++)
            {
                el = GetElementListEntry(FlatLayoutElements[i]);
                if (el == null)
                {
                    _ElementList.Add(new ElementListEntry(FlatLayoutElements[i]));
                    continue;
                }
                //A rotated element whose rectangle was changed since the rotation
                //is treated as unrotated
                if (el.IsRotated)
                {
                    // A rectangle that no longer matches the one this class stored means the user
                    // moved or resized the element since the last rotation. Its current rectangle
                    // then becomes the new starting point, and the next Rotate turns it instead of
                    // restoring the old one.
                    if (!(el.RotatedRectangle.Equals(FlatLayoutElements[i].Rectangle)))
                    {
                        el.UnrotatedRectangle = FlatLayoutElements[i].Rectangle;
                        el.RotatedRectangle = new RECTANGLE(0, 0, 0, 0);
                        el.IsRotated = false;
                    }
                }
                else
                {
                    // An element that is not rotated always takes its current rectangle. The empty
                    // rotated rectangle keeps the RotatedRectangle comparison above from matching
                    // anything.
                    el.UnrotatedRectangle = FlatLayoutElements[i].Rectangle;
                    el.RotatedRectangle = new RECTANGLE(0, 0, 0, 0);
                }//if/else
                if (FlatLayoutElements[i] is Map)
                {
                    el.MapScale = ((Map)FlatLayoutElements[i]).Scale;
                    el.MapCentralPoint = ((Map)FlatLayoutElements[i]).CentralPoint;
                }
                if (FlatLayoutElements[i] is TextElement)
                {
                    el.Font = ((TextElement)FlatLayoutElements[i]).Font;
                }
                el.Exist = true;

            }//for i

            //Remove non-existing elements from list
            for (int i = 0; i < _ElementList.Count; i++)
            {
                if (!_ElementList[i].Exist)
                {
                    _ElementList.RemoveAt(i);
                    // Stepping back after RemoveAt keeps the entry that slid into this index from
                    // being skipped.
                    i--;
                }
            }//for i
        }//UpdateElementList


        /// <summary>
        /// Returns the ElementListEntry of the corresponding LayoutElement.
        /// </summary>
        private ElementListEntry GetElementListEntry(LayoutElement layoutElement)
        {
            for (int i = 0; i < _ElementList.Count; i++)
            {
                // Entries are matched by Key alone. Two elements with the same Key would share one
                // entry, and both would get the same rectangle.
                if (_ElementList[i].Key == layoutElement.Key)
                {
                    return _ElementList[i];
                }
            }//for i
            return null;
        }//GetElementListEntry
        

        /// <summary>
        /// Returns a list of the flat Layout elements.
        /// Group elements are recursivley resolved.
        /// </summary>
        private Collection<LayoutElement> GetFlatLayoutElements()
        {
            Collection<LayoutElement> FlatElements = new Collection<LayoutElement>();

            for (int i = 0; i < (int)_Layout.ElementCount; i++)
            {
                AddFlatLayoutElements(_Layout.Element(i), FlatElements);
            }//for i

            return FlatElements;
        }//GetFlatLayoutElements



        /// <summary>
        /// Adds an element to a list of flat layout elements.
        /// Group elements are recursively resolved.
        /// </summary>
        private void AddFlatLayoutElements(LayoutElement el, Collection<LayoutElement> flatElements)
        {
            if (el is GroupElement)
            {
                GroupElement ge = (GroupElement)el;
                for (int i = 0; i < ge.ElementCount; i++)
                {
                    AddFlatLayoutElements(ge.Element(i), flatElements);
                }//for i
            }
            else
            {
                flatElements.Add(el);
            }//if/else
        }//AddFlatLayoutElements




        /// <summary>
        /// Sets the elements rotated coordinates to the Layout.
        /// </summary>
        private void SetRotatedCoordinates()
        {
            for (int i = 0; i < _Layout.ElementCount; i++)
            {
                SetRotatedCoordinates(_Layout.Element(i));
            }//for i
        }//SetRotatedCoordinates


        /// <summary>
        /// Sets the rotated coordinates of a layout elements to it.
        /// Group elements are recursively resolved.
        /// </summary>
        private void SetRotatedCoordinates(LayoutElement le)
        {
            //variables
            ElementListEntry elementListEntry;

            if (le is GroupElement)
            {
                GroupElement ge = (GroupElement)le;
                for (int i = 0; i < ge.ElementCount; i++)
                {
                    SetRotatedCoordinates(ge.Element(i));
                }//for i
            }
            else
            {
                elementListEntry = GetElementListEntry(le);
                // A null entry is only checked before the rectangle is set. The map and text lines
                // below read the entry without that check.
                if (elementListEntry != null) { le.Rectangle = elementListEntry.ResultingRectangle; }
                // The map scale is divided by the old width/height ratio, so a 2970 x 2100 page
                // (ratio about 1.414) turns a scale of 5000 into about 3536. The view keeps its
                // stored central point while its frame is turned.
                if (le is Map) { ((Map)le).UpdateView(elementListEntry.MapCentralPoint, elementListEntry.MapScale / _yScale); }
                // The font saved before the resize is written back, which undoes any font change
                // the resize may have made.
                if (le is TextElement) { ((TextElement)le).Font = elementListEntry.Font; }

            }//if/else
        }//SetRotatedCoordinates

    }//class LayoutRotator
}//namespace
