/*
 * Draws the selection marks of the layout page and of the active map, and hit-tests mouse points
 * against those marks to decide which selected element is under the pointer and whether it would
 * be stretched at a handle, shifted, or point-edited. DrawSelection draws into a Graphics supplied
 * by its caller, while ToggleSelection creates and disposes its own through CreateGraphicsObject.
 * The hit tests take a point in layout units, turn it into pixels with _DisplayContext.ToPixel,
 * and compare it with handle rectangles computed by Tools. All of this reads the shared state
 * _SelectedObjectKeys, WorkingPage, ActiveMap and _DisplayContext. The point-edit tests also read
 * the keyboard directly: A, S and D, plus Control for map layers.
 */
using System;
using SymeLor.GeoMarketing.Api;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;
using System.Windows.Forms;
using System.Drawing;
using SymeLor.GeoMarketing.Shared;


namespace SymeLor.GeoMarketing.RegioControls
{
    public partial class LayoutControl : UserControl
    {
        #region Graphic Methods

        /// <summary>
        /// This draws the handles of one element straight onto the layout picture box, outside a
        /// paint event. Which handles are drawn depends on the element type, the same as in
        /// DrawSelection. For an element no longer selected, the handles are drawn plainly and a
        /// second draw would not take them away, so the picture box is painted again instead.
        /// </summary>
        private void ToggleSelection(int objectKey)
        {
            Graphics g;
            LayoutElement el = WorkingPage.SearchElement(objectKey);
            // When SearchElement finds nothing for the key, neither branch runs and nothing is
            // drawn or invalidated.
            if (el != null && !IsElementSelected(objectKey))
                pictLayout.Invalidate();
            else if (el != null)
            {
                // This Graphics is disposed both at the end and on the early table return, so any
                // new return path inside this branch must dispose it too.
                g = CreateGraphicsObject();
                // A line with exactly two points gets handles at its two end points. Longer lines
                // and polygons fall to the next branch and get one mark per vertex instead of a
                // bounding box.
                if (el.Type == RgLayoutElementType.Line && el.Points.Length == 2)
                {
                    Tools.DrawSelectionRectangles(g, _DisplayContext.ToPixel(el.Points));
                }
                else if (el.Type == RgLayoutElementType.Line || el.Type == RgLayoutElementType.Polygon)
                {
                    Tools.DrawPolyPoints(g, _DisplayContext.ToPixel(el.Points));
                }
                else if (el.Type == RgLayoutElementType.RoundRectangle)
                {
                    // A round rectangle gets its rounding-factor handle and, on the next line, the
                    // usual box handles around its rectangle.
                    Tools.DrawRoundRectanglePoint(g, _DisplayContext.ToPixel(el.Rectangle), ((RoundRectangleElement)el).RoundingFactor);
                    Tools.DrawSelectionRectangles(g, _DisplayContext.ToPixel(el.Rectangle), true);
                }
                else if (el.Type == RgLayoutElementType.Table)
                {
                    // A table can span several pages, so its rectangle is asked for WorkingPage
                    // specifically rather than taken from el.Rectangle.
                    RECTANGLE r = ((TableElement)el).GetRectangle(WorkingPage);
                    // A table with both zero width and zero height on this page draws nothing, and
                    // the Graphics is released before returning.
                    if (r.AbsHeight == 0 && r.AbsWidth == 0) { g.Dispose(); return; }
                    // The flag passed to DrawSelectionRectangles is true only when WorkingPage is
                    // the table's first page. The same test is called hasHandles in DrawSelection.
                    if (((TableElement)el).GetPages().Length > 0)
                    {
                        Tools.DrawSelectionRectangles(g, _DisplayContext.ToPixel(r), ((TableElement)el).GetPages()[0] == WorkingPage);
                    }
                    // Only a dirty table gets the update tool drawn, and HandleTableUpdate
                    // hit-tests that same spot.
                    if (((TableElement)el).IsDirty)
                    {
                        Tools.DrawUpdateTool(g, _DisplayContext.ToPixel(r));
                    }
                }
                else
                {
                    // All remaining element types get box handles around their layout rectangle.
                    Tools.DrawSelectionRectangles(g, _DisplayContext.ToPixel(el.Rectangle), true);
                }

                g.Dispose();
            }
        }

        /// <summary>
        /// Draws in three passes. First come the page elements named in _SelectedObjectKeys, in
        /// list order, with the same per-type marks as ToggleSelection. Next, while a map is
        /// active, the north arrow and map scale are drawn if their flags are set. Last come the
        /// selected objects of the active map's work layer, but only when that layer is an object
        /// layer. The caller owns g and disposes it.
        /// </summary>
        private void DrawSelection(Graphics g)
        {
            for (int i = 0; i < _SelectedObjectKeys.Count; i++)
            {
                // Keys that no longer resolve on WorkingPage are skipped silently.
                LayoutElement el = WorkingPage.SearchElement(_SelectedObjectKeys[i]);
                if (el != null)
                {
                    if (el.Type == RgLayoutElementType.Line && el.Points.Length == 2)
                    {
                        Tools.DrawSelectionRectangles(g, _DisplayContext.ToPixel(el.Points));
                    }
                    else if (el.Type == RgLayoutElementType.Line || el.Type == RgLayoutElementType.Polygon)
                    {
                        Tools.DrawPolyPoints(g, _DisplayContext.ToPixel(el.Points));
                    }
                    else if (el.Type == RgLayoutElementType.RoundRectangle)
                    {
                        Tools.DrawRoundRectanglePoint(g, _DisplayContext.ToPixel(el.Rectangle), ((RoundRectangleElement)el).RoundingFactor);
                        Tools.DrawSelectionRectangles(g, _DisplayContext.ToPixel(el.Rectangle), true);
                    }
                    else if (el.Type == RgLayoutElementType.Table)
                    {
                        RECTANGLE r = ((TableElement)el).GetRectangle(WorkingPage);
                        Tools.DrawSelectionRectangles(g, _DisplayContext.ToPixel(r), ((TableElement)el).GetPages()[0] == WorkingPage);
                        if (((TableElement)el).IsDirty)
                        {
                            Tools.DrawUpdateTool(g, _DisplayContext.ToPixel(r));
                        }
                    }
                    else
                    {
                        Tools.DrawSelectionRectangles(g, _DisplayContext.ToPixel(el.Rectangle), true);
                    }

                }

            }
            // _NorthArrowRect and _MapScaleRect are in layout units, like element rectangles, and
            // go through the same ToPixel conversion.
            if (ActiveMap != null)
            {
                if (_NorthArrowSelected)
                {
                    Tools.DrawSelectionRectangles(g, _DisplayContext.ToPixel(_NorthArrowRect), true);
                }
                if (_MapScaleSelected)
                {
                    Tools.DrawSelectionRectangles(g, _DisplayContext.ToPixel(_MapScaleRect), true);
                }
            }

            // Object-layer elements are stored in map coordinates, not page coordinates. They are
            // projected with the map's projection and mapped to pixels through ActiveDisplayMap
            // instead of _DisplayContext.
            if (ActiveMap != null && ActiveMap.WorkLayer != null && ActiveMap.WorkLayer.Layer.Type == LayerType.ObjectLayer)
            {
                Layer objectLayer = ActiveMap.WorkLayer.Layer;
                Projection proj = ActiveMap.Projection;
                // SelectedIndices holds object indices within the layer, which
                // GetObjectLayerElement takes directly.
                int[] selIdx = objectLayer.SelectedIndices;
                // The map frame in pixels is passed to every Tools call below along with the
                // element's own pixel geometry.
                RECTANGLE mapRectD = _DisplayContext.ToPixel(((LayoutElement)ActiveMap).Rectangle);

                for (int i = 0; i < selIdx.Length; i++)
                {
                    LayoutElement el = objectLayer.GetObjectLayerElement(selIdx[i]);
                    if (el != null)
                    {
                        RectF r;
                        PointF[] p;
                        Point[] pv;

                        // Points and rectangle are first projected, then converted to viewport
                        // pixels. CastPoint turns the floating viewport points into integer Points
                        // for drawing.
                        r = el.GetProjectedRectangle(proj);
                        p = el.GetProjectedPoints(proj);
                        pv = Tools.CastPoint(ActiveDisplayMap.ToViewport(p));
                        RECTANGLE rLayer = new RECTANGLE(ActiveDisplayMap.ToViewport(r));

                        // As on the page, a two-point line gets end-point handles only. The count
                        // is taken from the projected points.
                        if (el.Type == RgLayoutElementType.Line && p.Length == 2)
                        {
                            Tools.DrawSelectionRectangles(g, pv, mapRectD);
                        }
                        else
                        {
                            // Unlike the page pass, lines, polygons and round rectangles here also
                            // fall through to the box handles drawn at the end of this block.
                            if (el.Type == RgLayoutElementType.Line || el.Type == RgLayoutElementType.Polygon)
                            {
                                Tools.DrawPolyPoints(g, pv, mapRectD);
                            }
                            if (el.Type == RgLayoutElementType.RoundRectangle)
                            {
                                Tools.DrawRoundRectanglePoint(g, rLayer, ((RoundRectangleElement)el).GetProjectedRoundingFactor(proj), mapRectD);
                            }
                            bool hasHandles = true;
                            // An object-layer table whose first page is not WorkingPage still gets
                            // its box drawn, but with hasHandles false.
                            if (el is TableElement && ((TableElement)el).GetPages()[0] != WorkingPage)
                            {
                                hasHandles = false;
                            }
                            Tools.DrawSelectionRectangles(g, rLayer, mapRectD, hasHandles);
                        }
                    }
                }
            }

        }


        /// <summary>
        /// The Graphics draws straight onto the picture box, outside any paint event. The caller
        /// must dispose it, as ToggleSelection does.
        /// </summary>
        private Graphics CreateGraphicsObject()
        {
            return pictLayout.CreateGraphics();
        }

        /// <summary>
        /// Wraps CanStretchOrShift but refuses a shift that starts inside the table's own pixel
        /// rectangle. A true result with st Undefined therefore comes only from the drag-tool area
        /// outside it, and with useDragTool false only a handle can succeed.
        /// </summary>
        private bool CanStretchOrShiftTable(Point pLayout, RECTANGLE rectLayout, bool useDragTool, out StretchType st)
        {
            if (CanStretchOrShift(pLayout, rectLayout, useDragTool, out st))
            {
                if (st == StretchType.Undefined)
                {
                    Point pRect = _DisplayContext.ToPixel(pLayout);
                    RECTANGLE rectPixel = _DisplayContext.ToPixel(rectLayout);
                    // The body of a table is not a grab area here, so a click inside it returns
                    // false even though CanStretchOrShift accepted it.
                    if (rectPixel.IsPointInsideP(pRect))
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true with the handle under the point, or true with Undefined for a shift, or
        /// false. Handles are tested in a fixed order from TopLeft clockwise to Left, and the first
        /// hit wins. That order decides which handle applies when handles overlap on a very small
        /// rectangle. After the handles come the body and, if allowed, the drag tool.
        /// </summary>
        private bool CanStretchOrShift(Point pLayout, RECTANGLE rectLayout, bool useDragTool, out StretchType st)
        {
            Point pRect = _DisplayContext.ToPixel(pLayout);
            RECTANGLE rectPixel = _DisplayContext.ToPixel(rectLayout);

            // The two StretchP calls, by 3×3 and then 14×6, enlarge the test area so that points
            // on handles or the drag tool beyond the edge pass this first cheap test. A point
            // outside it returns false at once with st Undefined.
            RECTANGLE r = rectPixel;
            r.StretchP(new Size(3, 3));
            r.StretchP(new Size(14, 6));

            st = StretchType.Undefined;

            // inside handles?
            if (!r.IsPointInsideP(pRect)) { return false; }

            // top left
            RECTANGLE rSel = Tools.GetSelectionRectangle(rectPixel, StretchType.TopLeft);
            if (rSel.IsPointInsideP(pRect))
            {
                st = StretchType.TopLeft;
                return true;
            }

            //  top
            rSel = Tools.GetSelectionRectangle(rectPixel, StretchType.Top);
            if (rSel.IsPointInsideP(pRect))
            {
                st = StretchType.Top;
                return true;
            }

            //  top right
            rSel = Tools.GetSelectionRectangle(rectPixel, StretchType.TopRight);
            if (rSel.IsPointInsideP(pRect))
            {
                st = StretchType.TopRight;
                return true;
            }

            //  right
            rSel = Tools.GetSelectionRectangle(rectPixel, StretchType.Right);
            if (rSel.IsPointInsideP(pRect))
            {
                st = StretchType.Right;
                return true;
            }

            //  bottom right
            rSel = Tools.GetSelectionRectangle(rectPixel, StretchType.BottomRight);
            if (rSel.IsPointInsideP(pRect))
            {
                st = StretchType.BottomRight;
                return true;
            }

            //  bottom
            rSel = Tools.GetSelectionRectangle(rectPixel, StretchType.Bottom);
            if (rSel.IsPointInsideP(pRect))
            {
                st = StretchType.Bottom;
                return true;
            }

            //  bottom left
            rSel = Tools.GetSelectionRectangle(rectPixel, StretchType.BottomLeft);
            if (rSel.IsPointInsideP(pRect))
            {
                st = StretchType.BottomLeft;
                return true;
            }

            //  left
            rSel = Tools.GetSelectionRectangle(rectPixel, StretchType.Left);
            if (rSel.IsPointInsideP(pRect))
            {
                st = StretchType.Left;
                return true;
            }

            // shift
            if (rectPixel.IsPointInsideP(pRect))
            {
                st = StretchType.Undefined;
                return true;
            }

            // shift tool
            if (useDragTool)
            {
                rSel = Tools.GetDragRectangle(rectPixel);
                if (rSel.IsPointInsideP(pRect))
                {
                    st = StretchType.Undefined;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Looks only at selected tables and returns the first one, in selection-list order, whose
        /// rectangle on WorkingPage contains the point in pixels. The stretch type comes from
        /// CanStretchOrShiftTable, with the drag tool allowed only on the table's first page. The
        /// return value depends on containment alone. When null is returned, st holds whatever the
        /// last table's check left in it.
        /// </summary>
        private LayoutElement GetSelectedTableAt(Point pL, out StretchType st)
        {
            int i = -1;
            LayoutElement elF = null;
            st = StretchType.Undefined;

            // found first el
            elF = WorkingPage.GetElementAt(pL);
            if (elF != null)
            {
                i = WorkingPage.GetElementIndex(elF.Key);
            }
            else
            {
                elF = null;
            }

            Point p = _DisplayContext.ToPixel(pL);
            for (int j = 0; j < _SelectedObjectKeys.Count; j++)
            {
                LayoutElement el = WorkingPage.SearchElement(_SelectedObjectKeys[j]);
                if (el != null && el is TableElement)
                {
                    int k = WorkingPage.GetElementIndex(el.Key);

                    // A selected table is tested only if nothing lies under the point or its page
                    // index is at least that of the element GetElementAt found. Say the hit
                    // element has index 3: a selected table at index 1 is skipped, and one at
                    // index 5 is tested.
                    if (elF == null || k >= i)
                    {
                        // inside rectangle?
                        RECTANGLE r = GetActivePageRectangle(el);
                        CanStretchOrShiftTable(pL, r, ((TableElement)el).GetPages()[0] == WorkingPage, out st); 
                        Point pt = _DisplayContext.ToPixel(pL);
                        if (_DisplayContext.ToPixel(r).IsPointInsideP(pt))
                        {
                            return el;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Every selected table whose update button contains the click is updated, not only the
        /// first, and the return value says whether any was. Only a dirty table shows the button
        /// (DrawSelection), so only a dirty one takes the click.
        /// </summary>
        private bool HandleTableUpdate(Point ClickPointP)
        {
            // ClickPointP is already in pixels. Each table's rectangle on the working page is
            // converted to pixels before Tools derives the update-button rectangle from it.
            bool retVal = false;
            for (int i = 0; i < _SelectedObjectKeys.Count; i++)
            {
                LayoutElement el = WorkingPage.SearchElement(_SelectedObjectKeys[i]);
                if (el != null && el.Type == RgLayoutElementType.Table && ((TableElement)el).IsDirty)
                {
                    RECTANGLE r = GetActivePageRectangle(el);
                    r = _DisplayContext.ToPixel(r);
                    r = Tools.GetUpdateRectangle(r);
                    if (r.IsPointInsideP(ClickPointP))
                    {
                        ((TableElement)el).Update();
                        retVal = true;
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Returns the selected page element to act on at layout point pL, with the stretch type in
        /// st. Elements are checked in selection-list order, under the same index rule as
        /// GetSelectedTableAt. Two-point lines, tables and all other types each have their own
        /// test. Some branches return null at once, which ends the whole search even if later
        /// selected elements would match.
        /// </summary>
        private LayoutElement GetSelectedElementAt(Point pL, out StretchType st)
        {
            int index1 = -1;
            LayoutElement elF = null;

            // found first el
            elF = WorkingPage.GetElementAt(pL);
            if (elF != null)
            {
                index1 = WorkingPage.GetElementIndex(elF.Key);
            }

            st = StretchType.Undefined;
            Point p = _DisplayContext.ToPixel(pL);
            for (int i = 0; i < _SelectedObjectKeys.Count; i++)
            {
                LayoutElement el = WorkingPage.SearchElement(_SelectedObjectKeys[i]);
                if (el != null)
                {
                    int index2 = WorkingPage.GetElementIndex(el.Key);

                    if (elF == null || index2 >= index1)
                    {
                        // For a two-point line, a is the end point whose handle was hit and b is
                        // the other end. The stretch type then follows from where a lies relative
                        // to b.
                        if (el.Type == RgLayoutElementType.Line && el.Points.Length == 2)
                        {
                            RECTANGLE r = Tools.GetSelectionRectangle(_DisplayContext.ToPixel(el.Points[0]));
                            int a, b;

                            if (r.IsPointInsideP(p))
                            {
                                a = 0; b = 1;
                            }
                            else
                            {
                                r = Tools.GetSelectionRectangle(_DisplayContext.ToPixel(el.Points[1]));
                                if (r.IsPointInsideP(p))
                                {
                                    a = 1; b = 0;
                                }
                                else
                                {
                                    // The point is on neither end handle. Being on the line means
                                    // a shift, and otherwise null is returned without looking at
                                    // the remaining selected elements.
                                    if (el.IsPointInside(pL))
                                    {
                                        st = StretchType.Undefined;
                                        return el;
                                    }
                                    else
                                    {
                                        st = StretchType.Undefined;
                                        return null;
                                    }
                                }
                            }

                            // Take a grabbed end at (10,20) and the other end at (30,40): a.X <
                            // b.X and a.Y <= b.Y, so the result is BottomLeft. If a were (30,10)
                            // against b (10,40), the fourth test would give BottomRight.
                            if (el.Points[a].X < el.Points[b].X && el.Points[a].Y <= el.Points[b].Y)
                            {
                                st = StretchType.BottomLeft;
                                return el;
                            }
                            if (el.Points[a].X <= el.Points[b].X && el.Points[a].Y > el.Points[b].Y)
                            {
                                st = StretchType.TopLeft;
                                return el;
                            }
                            if (el.Points[a].X > el.Points[b].X && el.Points[a].Y >= el.Points[b].Y)
                            {
                                st = StretchType.TopRight;
                                return el;
                            }
                            if (el.Points[a].X >= el.Points[b].X && el.Points[a].Y < el.Points[b].Y)
                            {
                                st = StretchType.BottomRight;
                                return el;
                            }
                            // This is reached only when both ends coincide, since every other
                            // arrangement matches one of the four tests above. The line is then
                            // returned as a shift.
                            st = StretchType.Undefined;
                            return el;
                        }
                        else if (el.Type == RgLayoutElementType.Table)
                        {
                            // A table first tries its handles and drag tool, then its body in
                            // layout units through IsPointInsideL. A hit on the body is reported
                            // as a shift here, unlike in CanStretchOrShiftTable alone. A miss
                            // returns null and ends the search.
                            RECTANGLE r = GetActivePageRectangle(el);
                            TableElement te = (TableElement)el;

                            if (CanStretchOrShiftTable(pL, r, te.GetPages()[0] == WorkingPage, out st))
                            {
                                return el;
                            }

                            if (te.GetRectangle(WorkingPage).IsPointInsideL(pL))
                            {
                                st = StretchType.Undefined;
                                return el;
                            }
                            st = StretchType.Undefined;
                            return null;

                        }
                        else
                        {
                            // Other element types always allow the drag tool. A miss moves on to
                            // the next selected element instead of ending the search.
                            RECTANGLE r = GetActivePageRectangle(el);
                            if (CanStretchOrShift(pL, r, true, out st))
                            {
                                return el;
                            }
                        }
                    }
                }
            }
            st = StretchType.Undefined;
            return null;
        }

        /// <summary>
        /// Tables have one rectangle per page, so their rectangle is taken for WorkingPage, while
        /// every other element uses its single Rectangle.
        /// </summary>
        private RECTANGLE GetActivePageRectangle(LayoutElement el)
        {
            if (el is TableElement)
            {
                return ((TableElement)el).GetRectangle(WorkingPage);
            }
            else
            {
                return el.Rectangle;
            }
        }

        /// <summary>
        /// Overload for callers that need the element only; the stretch type is discarded.
        /// </summary>
        private LayoutElement GetSelectedObjectLayerElementAt(Point pL, MapLayer objectLayer)
        {
            StretchType st = StretchType.Undefined;
            return GetSelectedObjectLayerElementAt(pL, objectLayer, out st);
        }

        /// <summary>
        /// Counterpart of GetSelectedElementAt for the selected objects of a map layer. Here
        /// indices are layer object indices rather than page indices. Line end points are compared
        /// in projected coordinates, while handles are hit-tested in viewport pixels of that map's
        /// display map.
        /// </summary>
        private LayoutElement GetSelectedObjectLayerElementAt(Point pL, MapLayer objectLayer, out StretchType st)
        {
            int index1 = -1;
            LayoutElement elF = null;
            int[] selIdx = null;

            Projection proj = ((MapElement)objectLayer).Map.Projection;
            // pProj is the click in the map's projected coordinates and is used for the on-line
            // test of two-point lines.
            PointF pProj = ((MapElement)objectLayer).Map.LayoutToProjected(pL);

            // found first el
            int key = objectLayer.GetObjectKeyAt(pL, _DisplayContext, true);
            // GetObjectKeyAt yields -1 when no object is under the point. elF then stays null and
            // every selected object is tested.
            if (key != -1)
            {
                index1 = objectLayer.Layer.GetObjectIndex(key);
                elF = objectLayer.Layer.GetObjectLayerElement(index1);
            }

            selIdx = objectLayer.Layer.SelectedIndices;

            st = StretchType.Undefined;
            Point p = _DisplayContext.ToPixel(pL);
            for (int i = 0; i < selIdx.Length; i++)
            {
                LayoutElement el = objectLayer.Layer.GetObjectLayerElement(selIdx[i]);
                if (el != null)
                {
                    // selIdx already holds layer indices, so index2 compares directly with the
                    // index of the hit object.
                    int index2 = selIdx[i];

                    if (elF == null || index2 >= index1)
                    {
                        PointF[] p2 = el.GetProjectedPoints(proj);

                        if (el.Type == RgLayoutElementType.Line && p2.Length == 2)
                        {
                            // Each end point goes to viewport pixels and is truncated to int
                            // before its handle rectangle is built.
                            PointF pp = GetDisplayMap(((MapElement)objectLayer).Map).ToViewport(p2[0]);
                            Point p1 = new Point((int)pp.X, (int)pp.Y);

                            RECTANGLE r = Tools.GetSelectionRectangle(p1);
                            int a, b;

                            if (r.IsPointInsideP(p))
                            {
                                a = 0; b = 1;
                            }
                            else
                            {
                                pp = GetDisplayMap(((MapElement)objectLayer).Map).ToViewport(p2[1]);
                                p1 = new Point((int)pp.X, (int)pp.Y);
                                r = Tools.GetSelectionRectangle(p1);
                                if (r.IsPointInsideP(p))
                                {
                                    a = 1; b = 0;
                                }
                                else
                                {
                                    // As on the page, a point on neither end handle either shifts
                                    // the line or returns null, ending the search.
                                    if (el.IsPointInside(pProj, proj))
                                    {
                                        st = StretchType.Undefined;
                                        return el;
                                    }
                                    else
                                    {
                                        st = StretchType.Undefined;
                                        return null;
                                    }
                                }
                            }

                            // The corner choice compares the projected points p2, not their pixel
                            // positions, using the same four tests as the page version.
                            if (p2[a].X < p2[b].X && p2[a].Y <= p2[b].Y)
                            {
                                st = StretchType.BottomLeft;
                                return el;
                            }
                            if (p2[a].X <= p2[b].X && p2[a].Y > p2[b].Y)
                            {
                                st = StretchType.TopLeft;
                                return el;
                            }
                            if (p2[a].X > p2[b].X && p2[a].Y >= p2[b].Y)
                            {
                                st = StretchType.TopRight;
                                return el;
                            }
                            if (p2[a].X >= p2[b].X && p2[a].Y < p2[b].Y)
                            {
                                st = StretchType.BottomRight;
                                return el;
                            }
                            st = StretchType.Undefined;
                            return el;
                        }
                        else
                        {
                            // Every other object type is handled with an inline copy of
                            // CanStretchOrShift on the viewport rectangle. The same enlarged test
                            // area is used, with the same handle order.
                            RECTANGLE r = new RECTANGLE(GetDisplayMap(((MapElement)objectLayer).Map).ToViewport(el.GetProjectedRectangle(proj)));

                            RECTANGLE rTest = r;
                            rTest.StretchP(new Size(3, 3));
                            rTest.StretchP(new Size(14, 6));

                            if (rTest.IsPointInsideP(p))
                            {
                                // handles
                                // top left
                                RECTANGLE rSel = Tools.GetSelectionRectangle(r, StretchType.TopLeft);
                                if (rSel.IsPointInsideP(p))
                                {
                                    st = StretchType.TopLeft;
                                    return el;
                                }

                                //  top
                                rSel = Tools.GetSelectionRectangle(r, StretchType.Top);
                                if (rSel.IsPointInsideP(p))
                                {
                                    st = StretchType.Top;
                                    return el;
                                }

                                //  top right
                                rSel = Tools.GetSelectionRectangle(r, StretchType.TopRight);
                                if (rSel.IsPointInsideP(p))
                                {
                                    st = StretchType.TopRight;
                                    return el;
                                }

                                //  right
                                rSel = Tools.GetSelectionRectangle(r, StretchType.Right);
                                if (rSel.IsPointInsideP(p))
                                {
                                    st = StretchType.Right;
                                    return el;
                                }

                                //  bottom right
                                rSel = Tools.GetSelectionRectangle(r, StretchType.BottomRight);
                                if (rSel.IsPointInsideP(p))
                                {
                                    st = StretchType.BottomRight;
                                    return el;
                                }

                                //  bottom
                                rSel = Tools.GetSelectionRectangle(r, StretchType.Bottom);
                                if (rSel.IsPointInsideP(p))
                                {
                                    st = StretchType.Bottom;
                                    return el;
                                }

                                //  bottom left
                                rSel = Tools.GetSelectionRectangle(r, StretchType.BottomLeft);
                                if (rSel.IsPointInsideP(p))
                                {
                                    st = StretchType.BottomLeft;
                                    return el;
                                }

                                //  left
                                rSel = Tools.GetSelectionRectangle(r, StretchType.Left);
                                if (rSel.IsPointInsideP(p))
                                {
                                    st = StretchType.Left;
                                    return el;
                                }

                                // After the handles, the click is tested against the object itself
                                // in projected coordinates and then against the drag tool, which
                                // is always allowed here, tables included. If neither matches, the
                                // loop continues with the next selected object.
                                PointF pp = ((MapElement)objectLayer).Map.LayoutToProjected(pL);
                                if (el.IsPointInside(pp, proj))
                                {
                                    st = StretchType.Undefined;
                                    return el;
                                }
                                else if (Tools.GetDragRectangle(r).IsPointInsideP(p))
                                {
                                    st = StretchType.Undefined;
                                    return el;
                                }
                            }
                        }
                    }
                }
            }
            st = StretchType.Undefined;
            return null;
        }

        /// <summary>
        /// Point editing of page lines and polygons is active only while a key is held down. A
        /// inserts on a segment, S displaces a vertex, and D removes a vertex. With none held this
        /// returns null at once, and PolyEditType.Unknown is reported.
        /// </summary>
        private LayoutElement GetSelectedPolyAt(Point p, out PolyEditType et, out int index)
        {
            int tmp;
            int index1 = -1;
            index = -1;
            et = PolyEditType.Unknown;

            bool insEl = Win.GetAsyncKeyState((int)System.Windows.Forms.Keys.A) < 0;
            bool rmEl = Win.GetAsyncKeyState((int)System.Windows.Forms.Keys.D) < 0;
            bool disEl = Win.GetAsyncKeyState((int)System.Windows.Forms.Keys.S) < 0;

            if (!(insEl || rmEl || disEl))
            {
                return null;
            }

            LayoutElement elF = null;

            // found first el
            elF = WorkingPage.GetElementAt(p);
            if (elF != null)
            {
                index1 = WorkingPage.GetElementIndex(elF.Key);
            }

            Point pt = _DisplayContext.ToPixel(p);
            for (int i = 0; i < _SelectedObjectKeys.Count; i++)
            {
                LayoutElement el = WorkingPage.SearchElement(_SelectedObjectKeys[i]);
                // A key that no longer resolves gives index2 of -1. That fails the index test
                // whenever elF is set, and the null check below covers the case where elF is null.
                int index2 = el != null ? WorkingPage.GetElementIndex(el.Key) : -1;

                if (elF == null || index2 >= index1)
                {
                    if (el != null)
                    {
                        if (el.Type == RgLayoutElementType.Line || el.Type == RgLayoutElementType.Polygon)
                        {
                            // isPolygon tells PointOnPolylineP whether the points form a polygon
                            // or an open line.
                            bool isPolygon = el.Type == RgLayoutElementType.Line ? false : true;
                            Point[] pl = _DisplayContext.ToPixel(el.Points);
                            // When several keys are held, insertion is tried first, then
                            // displacement, then removal, and the first that matches returns.
                            if (insEl && Tools.PointOnPolylineP(pt, pl, isPolygon, out tmp))
                            {
                                index = tmp;
                                et = PolyEditType.Add;
                                return el;
                            }
                            else if (disEl && Tools.PointOnPolyPointP(pt, pl, out tmp))
                            {
                                index = tmp;
                                et = PolyEditType.Shift;
                                return el;
                            }
                            else if (rmEl && Tools.PointOnPolyPointP(pt, pl, out tmp))
                            {
                                // A vertex is removed only if a polygon keeps more than 4 points
                                // or a line more than 2. A polygon with exactly 4 points therefore
                                // cannot lose one, and the search moves on to the next selected
                                // element.
                                if ((isPolygon && el.Points.Length > 4) || (!isPolygon && el.Points.Length > 2))
                                {
                                    index = tmp;
                                    et = PolyEditType.Delete;
                                    return el;
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the index of a selected object in a line or polygon map layer under pL, or -1.
        /// With Control held, the index comes back with et Unknown and both part and point indices
        /// at -1. Otherwise A, S or D select an edit on a single part and point of that object.
        /// </summary>
        private int GetSelectedLayerPolyAt(Point pL, MapLayer maplayer, out PolyEditType et, out int partindex, out int pointindex)
        {
            int key = -1;
            int index1 = -1;
            et = PolyEditType.Unknown;
            partindex = -1;
            pointindex = -1;

            if (maplayer.Layer.Type != LayerType.LineLayer && maplayer.Layer.Type != LayerType.PolygonLayer)
            {
                return -1;
            }

            et = PolyEditType.Unknown;
            bool insEl = Win.GetAsyncKeyState((int)System.Windows.Forms.Keys.A) < 0;
            bool rmEl = Win.GetAsyncKeyState((int)System.Windows.Forms.Keys.D) < 0;
            bool disEl = Win.GetAsyncKeyState((int)System.Windows.Forms.Keys.S) < 0;

            // With no edit key and no Control held, nothing is hit-tested at all.
            if (!insEl && !rmEl && !disEl && !Tools.IsControlKeyDown())
            {
                return -1;
            }

            // hit test
            key = maplayer.GetObjectKeyAt(pL, _DisplayContext, false);

            if (key == -1)
            {
                return -1;
            }

            index1 = maplayer.Layer.GetObjectIndex(key);

            // check if object is selected
            if (!maplayer.Layer.IsSelected(index1))
            {
                return -1;
            }

            // Control takes precedence over A, S and D. It returns the object before any part or
            // point is examined.
            if (Tools.IsControlKeyDown())
            {
                return index1;
            }

            if (!insEl && !rmEl && !disEl)
            {
                return -1;
            }

            Point pt = _DisplayContext.ToPixel(pL);
            // Coordinates come grouped per part. Each point goes from geo to layout through the
            // map and then to pixels. The clipped flag is written but not read.
            Point[][] pl = maplayer.Layer.GetGeoObjectCoordinates(index1);
            bool clipped = false;
            bool isLine = maplayer.Layer.Type == LayerType.LineLayer;
            int tmpidx;

            for (int i = 0; i < pl.Length; i++)
            {
                // convert geo to pixel
                Point[] pa = new Point[pl[i].Length];
                for (int j = 0; j < pl[i].Length; j++)
                {
                    pa[j] = ((MapElement)maplayer).Map.GeoToLayout(pl[i][j], out clipped);
                    pa[j] = _DisplayContext.ToPixel(pa[j]);
                }

                // Parts are tried in order, and within a part the keys in the order A, S, D. The
                // first match returns with partindex and pointindex set.
                if (insEl && Tools.PointOnPolylineP(pt, pa, !isLine, out tmpidx))
                {
                    partindex = i;
                    pointindex = tmpidx;
                    et = PolyEditType.Add;
                    return index1;
                }
                else if (disEl && Tools.PointOnPolyPointP(pt, pa, out tmpidx))
                {
                    partindex = i;
                    pointindex = tmpidx;
                    et = PolyEditType.Shift;
                    return index1;
                }
                else if (rmEl && Tools.PointOnPolyPointP(pt, pa, out tmpidx))
                {
                    // The same minimum counts as on the page apply per part: a polygon part needs
                    // more than 4 points and a line part more than 2 before a point can be
                    // removed.
                    if ((!isLine && pa.Length > 4) || (isLine && pa.Length > 2))
                    {
                        partindex = i;
                        pointindex = tmpidx;
                        et = PolyEditType.Delete;
                        return index1;
                    }
                }
            }
            return -1;
        }


        #endregion

    }
}
