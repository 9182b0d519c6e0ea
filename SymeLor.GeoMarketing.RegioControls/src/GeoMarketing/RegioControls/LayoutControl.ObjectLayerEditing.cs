/*
 * Handles mouse edits on a page layout: adding, deleting or dragging vertices of polyline and
 * polygon layer elements, changing the corner rounding of rounded rectangles, moving or resizing
 * the active map's north arrow and map scale, moving or rotating a map label, and moving a
 * presentation symbol or the point it belongs to. Each edit builds a feedback shape in layout
 * coordinates and hands it to a Gs.FeedbackTool, which tracks the mouse on pictLayout and returns
 * a shift vector, rounding factor or angle. The result is then converted back into the element's
 * own coordinates and written through its setters. Shared state lives in fields of the partial
 * class, chiefly _DisplayContext, _ActiveMap, the north arrow and map scale selection flags, and
 * the keys of the label or symbol being edited.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Printing;
using Gk = SymeLor.GeoMarketing.Api;
using Gs = SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.RegioControls
{
    public partial class LayoutControl : UserControl
    {
        #region Private Methods

        /// <summary>
        /// Edits one vertex of a polyline or polygon layer element in the projected coordinates of
        /// objectLayer's map. For Add the click point is inserted after position index, for Delete
        /// the point at index is removed, and for Shift the point at index is dragged. Every branch
        /// writes its result back through SetPoints with the same projection P that was used to
        /// read the points.
        /// </summary>
        private void EditObjectLayerPoly(Gk.LayoutElement el, Gk.MapLayer objectLayer, Point ClickPointL,
                                         Gs.PolyEditType et, int index)
        {

            Point TPoint;

            PointF[] PolyF = null;
            bool IsClosed = false;

            Gk.Projection P = objectLayer.Map.Projection;

            PointF ClickPointP;
            // click-Point auf Layer

            ClickPointP = objectLayer.Map.LayoutToProjected(ClickPointL);

            // The click is converted before this check, but any other element type returns here
            // with el unchanged.
            if (
                (el.Type != Gk.RgLayoutElementType.PolylineLayer) &&
                (el.Type != Gk.RgLayoutElementType.PolygonLayer)
                ) return;
            bool IsPolygon = (el.Type == Gk.RgLayoutElementType.PolygonLayer);

            // OldPolyF is read once and never modified; each branch builds a new array, so el
            // changes only through SetPoints.
            PointF[] OldPolyF = el.GetProjectedPoints(P);


            if (et == Gs.PolyEditType.Add)
            {


                // Points 0..index are copied unchanged, the click goes to index+1 and the rest
                // move up by one. Example: A,B,C with index 1 and click X gives A,B,X,C.
                PolyF = new PointF[OldPolyF.Length + 1];
                for (int i = 0; i <= index; i++) PolyF[i] = OldPolyF[i];
                PolyF[index + 1] = ClickPointP;
                for (int i = index + 1; i < OldPolyF.Length; i++) PolyF[i + 1] = OldPolyF[i];
                el.SetPoints(PolyF, P);
            }


            if (et == Gs.PolyEditType.Delete)
            {
                PointF[] p = OldPolyF;
                // A delete always produces an array exactly one point shorter than the stored one.
                PolyF = new PointF[p.Length - 1];
                if (IsPolygon)
                {
                    // Deleting either end of a closed polygon drops both the first and the last stored
                    // point, then closes the ring again by copying the new first point to the end.
                    // Example: A,B,C,D,A with index 0 becomes B,C,D,B.
                    if (((index == 0) || (index == p.Length - 1)) && p[0].Equals(p[p.Length - 1]))
                    {
                        // The loop skips both p[0] and the last point, so it fills p.Length - 2
                        // slots and leaves exactly the final slot for the closing copy.
                        int i2 = 0;

                        // Startpunkt wird ignoriert da wg "Polygon schliessen" doppelt
                        // am Ende steht, dann den endpunkt so setzen wie den startpunkt
                        // damit Polygon wieder geschlossen

                        for (int i1 = 1; i1 < p.Length - 1; i1++)
                        {
                            PolyF[i2] = p[i1]; i2++;
                        }
                        PolyF[PolyF.Length - 1] = PolyF[0];
                    }
                    else
                    {

                        // Covers interior points and open polygons; both ends are kept, so a
                        // closed ring stays closed. Example: A,B,C,D,A with index 2 gives A,B,D,A.
                        int i2 = 0;

                        // Punkt wird einfach nur entfernt

                        for (int i1 = 0; i1 < p.Length; i1++)
                        {
                            if (i1 != index)
                            {
                                PolyF[i2] = p[i1]; i2++;
                            }
                        }
                    }
                }
                else
                {
                    // Polylines have no closing point, so any index is simply dropped. Example:
                    // A,B,C with index 0 gives B,C.
                    int i2 = 0;

                    // Punkt wird einfach nur entfernt

                    for (int i1 = 0; i1 < p.Length; i1++)
                    {
                        if (i1 != index)
                        {
                            PolyF[i2] = p[i1]; i2++;
                        }
                    }

                }

                el.SetPoints(PolyF, P);
            }


            if (et == Gs.PolyEditType.Shift)
            {
                // Vectors holds the dragged vertex's neighbours in layout coordinates;
                // ShiftPolyPoint receives them together with the dragged point.
                Point[] Vectors = null;
                if (el.Type == Gk.RgLayoutElementType.PolylineLayer)
                {
                    // A polyline end point has one neighbour and an interior point has two.
                    if (index == 0)
                    {
                        Vectors = new Point[1];
                        Vectors[0] = objectLayer.Map.ProjectedToLayout(OldPolyF[1]);
                    }
                    else if (index == OldPolyF.Length - 1)
                    {
                        Vectors = new Point[1];
                        Vectors[0] = objectLayer.Map.ProjectedToLayout(OldPolyF[OldPolyF.Length - 2]);
                    }
                    else
                    {
                        Vectors = new Point[2];
                        Vectors[0] = objectLayer.Map.ProjectedToLayout(OldPolyF[index - 1]);
                        Vectors[1] = objectLayer.Map.ProjectedToLayout(OldPolyF[index + 1]);
                    }
                }
                else
                {
                    Vectors = new Point[2];


                    // IsClosed is set only for polygons, so for polylines it stays false and the
                    // paired end-point move below never applies to them.
                    IsClosed = OldPolyF[0].Equals(OldPolyF[OldPolyF.Length - 1]);
                    if (index == 0)
                    {
                        if (IsClosed)
                        {
                            // In a closed ring the last point duplicates the first, so the
                            // neighbours of point 0 are p[1] and p[Length-2]. Example: A,B,C,D,A
                            // gives B and D.
                            Vectors[0] = objectLayer.Map.ProjectedToLayout(OldPolyF[1]);
                            Vectors[1] = objectLayer.Map.ProjectedToLayout(OldPolyF[OldPolyF.Length - 2]);
                        }
                        else
                        {
                            // In an open polygon the edge from the last point back to the first
                            // closes the shape, so the last point counts as a neighbour of point
                            // 0.
                            Vectors[0] = objectLayer.Map.ProjectedToLayout(OldPolyF[1]);
                            Vectors[1] = objectLayer.Map.ProjectedToLayout(OldPolyF[OldPolyF.Length - 1]);
                        }
                    }
                    else if (index == OldPolyF.Length - 1)
                    {
                        if (IsClosed)
                        {
                            // The last point of a closed ring is the same vertex as point 0, so it
                            // gets the same two neighbours.
                            Vectors[0] = objectLayer.Map.ProjectedToLayout(OldPolyF[1]);
                            Vectors[1] = objectLayer.Map.ProjectedToLayout(OldPolyF[OldPolyF.Length - 2]);
                        }
                        else
                        {
                            // In an open polygon the last point's neighbours are the
                            // second-to-last point and, across the closing edge, point 0.
                            Vectors[0] = objectLayer.Map.ProjectedToLayout(OldPolyF[0]);
                            Vectors[1] = objectLayer.Map.ProjectedToLayout(OldPolyF[OldPolyF.Length - 2]);
                        }
                    }
                    else
                    {
                        Vectors[0] = objectLayer.Map.ProjectedToLayout(OldPolyF[index - 1]);
                        Vectors[1] = objectLayer.Map.ProjectedToLayout(OldPolyF[index + 1]);
                    }
                }

                // TPoint starts as the dragged vertex's layout position; it is reused below as
                // scratch for each converted point.
                TPoint = objectLayer.Map.ProjectedToLayout(OldPolyF[index]);
                Gs.FeedbackTool ft = new Gs.FeedbackTool(objectLayer.Map.Rectangle, _DisplayContext);
                ft.UseLimitRectangle = false;
                ft.SetCheckMousePositionDelegate(FbtDel_CheckMousePosition_SetCursor, MyResources.Cursors.ShiftPointInPoly);
                Gs.Vector v = ft.ShiftPolyPoint(TPoint, Vectors, this.pictLayout);
                // A zero vector leaves el untouched and SetPoints is not called.
                if ((v.x != 0) || (v.y != 0))
                {
                    PolyF = new PointF[OldPolyF.Length];
                    OldPolyF.CopyTo(PolyF, 0);

                    // Dragging either end of a closed ring moves both stored copies by the same
                    // layout offset, so first and last stay equal and the ring stays closed.
                    if (IsClosed && ((index == 0) || (index == PolyF.Length - 1)))
                    {
                        TPoint = objectLayer.Map.ProjectedToLayout(PolyF[0]);
                        TPoint.X += v.x;
                        TPoint.Y += v.y;
                        PolyF[0] = objectLayer.Map.LayoutToProjected(TPoint);

                        TPoint = objectLayer.Map.ProjectedToLayout(PolyF[PolyF.Length - 1]);
                        TPoint.X += v.x;
                        TPoint.Y += v.y;
                        PolyF[PolyF.Length - 1] = objectLayer.Map.LayoutToProjected(TPoint);
                    }
                    else
                    {
                        // Each moved point goes from projected to layout, gets the offset added in
                        // layout units, and is converted back to projected.
                        TPoint = objectLayer.Map.ProjectedToLayout(PolyF[index]);
                        TPoint.X += v.x;
                        TPoint.Y += v.y;
                        PolyF[index] = objectLayer.Map.LayoutToProjected(TPoint);
                    }
                    el.SetPoints(PolyF, P);
                }
            }
        }

        

        /// <summary>
        /// Changes the rounding of a rounded rectangle placed directly on the layout, so
        /// el.Rectangle is passed in layout coordinates unchanged. The method returns without
        /// changes when there is no layout; a result of -1 from ModifyRoundRect leaves
        /// RoundingFactor as it was.
        /// </summary>
        private void ChangeRounding(Point ClickPointL, Gk.RoundRectangleElement el)
        {

            Gk.Layout layout = _Layout;
            if (layout == null) return;

            Gs.RectF rect = new Gs.RectF(el.Rectangle);
            Gs.FeedbackTool ft = new Gs.FeedbackTool(_DisplayContext.LayoutRectangle, _DisplayContext.LayoutRectangle, _DisplayContext);

            float result = ft.ModifyRoundRect(ClickPointL, this.pictLayout,
                                              SymeLor.GeoMarketing.Api.ApiTools.GetRoundRectPolygonF,
                                              rect, el.RoundingFactor);

            if (result != -1) el.RoundingFactor = result;

        }
        /// <summary>
        /// Overload for a rounded rectangle on a map object layer. The rectangle is read in
        /// projected coordinates and mapped into layout space with the map's forward
        /// Transformation, and the rounding factor is read and written in projected form with the
        /// same projection P, so the drag and the stored value agree.
        /// </summary>
        private void ChangeRounding(Point ClickPointL, Gk.MapLayer objectLayer, Gk.RoundRectangleElement el)
        {

            Gk.Layout layout = _Layout;
            if (layout == null) return;

            Gk.Projection P = objectLayer.Map.Projection;
           
            // The map's InternalLayoutElement is cast to IMap because the Transformation is
            // reached through that interface.
            Gs.Transformation T = ((SymeLor.GeoMarketing.Interfaces.IMap)objectLayer.Map.InternalLayoutElement).Transformation;
            Gs.RectF rectP = T.ApplyForward(el.GetProjectedRectangle(P), true);

            Gs.FeedbackTool ft = new Gs.FeedbackTool(_DisplayContext.LayoutRectangle, _DisplayContext.LayoutRectangle, _DisplayContext);

            float result = ft.ModifyRoundRect(ClickPointL, this.pictLayout,
                                              SymeLor.GeoMarketing.Api.ApiTools.GetRoundRectPolygonF,
                                              rectP, el.GetProjectedRoundingFactor(P));

            if (result != -1) el.SetProjectedRoundingFactor(result, P);

        }

        // returns false when Clicked zooms/aligns/pans
        private bool EditMapScaleOrNorthArrow(Point ClickPointL)
        {
            // The branches are tried in order: editing a selected item that was hit, deselecting
            // both when the click misses both, selecting an unselected item that was hit, and
            // deselecting a single selected item that was missed. Any branch that runs returns
            // true, even if nothing moved; false comes only with no active map or when no branch
            // applies.
            if (_ActiveMap == null) return false;
            bool _IsLayoutChanged = false;

            Gs.MultiPolygon ClickPointGeom = new Gs.MultiPolygon(false);
            // The code treats the value -1 as the shift case, as opposed to a stretch; it stays -1
            // whenever CanStretchOrShift is not called.
            Gs.StretchType stretchTypeNorthArrow = (Gs.StretchType)(-1);
            Gs.StretchType stretchTypeMapScale = (Gs.StretchType)(-1);

            // Unlike the other edits here, this tool limits the drag to the active map's
            // rectangle, with UseLimitRectangle switched on.
            Gs.FeedbackTool ft = new Gs.FeedbackTool(_ActiveMap.Rectangle, _ActiveMap.Rectangle, _DisplayContext);
            ft.UseLimitRectangle = true;
            
            // Because of &&, CanStretchOrShift runs only for a selected item, so an unselected
            // item can never be moved or stretched.
            bool HitNorthArrow = _NorthArrowSelected && CanStretchOrShift(ClickPointL, _NorthArrowRect, true, out stretchTypeNorthArrow);
            bool HitMapScale = _MapScaleSelected && CanStretchOrShift(ClickPointL, _MapScaleRect, true, out stretchTypeMapScale);
            // The north arrow is checked first, so a click that hits both selected items edits
            // only the north arrow.
            if (HitNorthArrow)
            {
                ClickPointGeom.AddPolygon(new Gs.Polygon(Gs.Tools.RectangleToPolygon(_NorthArrowRect)));
                if (stretchTypeNorthArrow == (Gs.StretchType)(-1))
                {
                    Gs.Vector v = ft.Shift(ClickPointL, this.pictLayout, ClickPointGeom);
                    if ((v.x != 0) || (v.y != 0))
                    {
                        ClickPointGeom = Gs.Tools.Shift(ClickPointGeom, v);
                        _IsLayoutChanged = true;
                    }
                }
                else
                {
                    // The same stretch type, flag and 300 are passed again to Gs.Tools.Stretch
                    // below, so the stored shape is stretched with the same arguments the drag
                    // used.
                    Gs.Vector v = ft.Stretch(ClickPointL, this.pictLayout, stretchTypeNorthArrow, false, ClickPointGeom, new Gs.MultiPolygon[] { }, 300);
                    if ((v.x != 0) || (v.y != 0))
                    {
                        ClickPointGeom = Gs.Tools.Stretch(ClickPointGeom, v, stretchTypeNorthArrow, false, 300);
                        _IsLayoutChanged = true;
                    }
                }
                if (_IsLayoutChanged)
                {
                    // UpdateBox recomputes the bounding box after the shift or stretch, before Box
                    // is read and converted into map-relative units.
                    ClickPointGeom.GetPolygon(0).UpdateBox();
                    SetNorthArrowRect(ClickPointGeom.GetPolygon(0).Box);
                }

                return true;
            }
            else if (HitMapScale)
            {
                ClickPointGeom.AddPolygon(new Gs.Polygon(Gs.Tools.RectangleToPolygon(_MapScaleRect)));
                if (stretchTypeMapScale == (Gs.StretchType)(-1))
                {
                    Gs.Vector v = ft.Shift(ClickPointL, this.pictLayout, ClickPointGeom);
                    if ((v.x != 0) || (v.y != 0))
                    {
                        ClickPointGeom = Gs.Tools.Shift(ClickPointGeom, v);
                        _IsLayoutChanged = true;
                    }
                }
                else
                {
                    Gs.Vector v = ft.Stretch(ClickPointL, this.pictLayout, stretchTypeMapScale, false, ClickPointGeom, new Gs.MultiPolygon[] { }, 300);
                    if ((v.x != 0) || (v.y != 0))
                    {
                        ClickPointGeom = Gs.Tools.Stretch(ClickPointGeom, v, stretchTypeMapScale, false, 300);
                        _IsLayoutChanged = true;
                    }
                }
                if (_IsLayoutChanged)
                {
                    // As for the north arrow, the box is refreshed before being stored through
                    // SetMapScaleRect.
                    ClickPointGeom.GetPolygon(0).UpdateBox();
                    SetMapScaleRect(ClickPointGeom.GetPolygon(0).Box);
                }

                return true;

            }

            else if (_NorthArrowSelected && _MapScaleSelected &&
                !_NorthArrowRect.IsPointInsideL(ClickPointL) &&
                !_MapScaleRect.IsPointInsideL(ClickPointL))
            {
                // When both items are selected and the click misses both, both are deselected. The
                // toggle calls run before the flags are cleared.
                ToggleNorthArrowSelection();
                ToggleMapScaleSelection();
                _NorthArrowSelected = false;
                _MapScaleSelected = false;
                return true;
            }
            else if (!_NorthArrowSelected && _NorthArrowRect.IsPointInsideL(ClickPointL))
            {
                // Clicking inside an unselected north arrow selects it; this branch is reached
                // only when no selected item was hit.
                ToggleNorthArrowSelection();
                _NorthArrowSelected = true;
                return true;

            }
            else if (!_MapScaleSelected && _MapScaleRect.IsPointInsideL(ClickPointL))
            {
                ToggleMapScaleSelection();
                _MapScaleSelected = true;
                return true;

            }
            else if (_MapScaleSelected && !_MapScaleRect.IsPointInsideL(ClickPointL))
            {
                // A click outside a selected map scale deselects only that item; the north arrow
                // check below is not reached in the same call.
                ToggleMapScaleSelection();
                _MapScaleSelected = false;
                return true;
            }
            else if (_NorthArrowSelected && !_NorthArrowRect.IsPointInsideL(ClickPointL))
            {
                ToggleNorthArrowSelection();
                _NorthArrowSelected = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Stores a layout rectangle as percentages of the active map's rectangle, with X measured
        /// from the map's left edge and Y from its bottom edge. Example: map Left 100 and AbsWidth
        /// 200 with rectL.Left 150 gives (150 - 100) * 0.5 = 25. The current description is read,
        /// only its Rectangle is replaced, and it is written back, so its other fields are kept.
        /// </summary>
        private void SetNorthArrowRect(Gs.RECTANGLE rectL)
        {

            if (_ActiveMap != null)
            {
                Gs.RECTANGLE r = _ActiveMap.Rectangle;
                Gs.RectF rectF = new Gs.RectF(0, 0, 0, 0);
                rectF.Left = ((float)rectL.Left - r.Left) * (100f / r.AbsWidth);
                rectF.Right = ((float)rectL.Right - r.Left) * (100f / r.AbsWidth);
                rectF.Bottom = ((float)rectL.Bottom - r.Bottom) * (100f / r.AbsHeight);
                rectF.Top = ((float)rectL.Top - r.Bottom) * (100f / r.AbsHeight);

                Gk.NorthArrowDescription d = _ActiveMap.GetNorthArrow();
                d.Rectangle = rectF;

                _ActiveMap.SetNorthArrow(d);
            }


        }
        /// <summary>
        /// Same percentage conversion as SetNorthArrowRect, applied to the map scale description.
        /// </summary>
        private void SetMapScaleRect(Gs.RECTANGLE rectL)
        {

            if (_ActiveMap != null)
            {
                Gs.RECTANGLE r = _ActiveMap.Rectangle;
                Gs.RectF rectF = new Gs.RectF(0, 0, 0, 0);
                rectF.Left = ((float)rectL.Left - r.Left) * (100f / r.AbsWidth);
                rectF.Right = ((float)rectL.Right - r.Left) * (100f / r.AbsWidth);
                rectF.Bottom = ((float)rectL.Bottom - r.Bottom) * (100f / r.AbsHeight);
                rectF.Top = ((float)rectL.Top - r.Bottom) * (100f / r.AbsHeight);

                Gk.MapScaleDescription d = _ActiveMap.GetMapScale();
                d.Rectangle = rectF;

                _ActiveMap.SetMapScale(d);
            }


        }

        /// <summary>
        /// Moves or rotates the label whose key is _CurrentEditLabelObjectKey; -1 means no label is
        /// being edited. Without Shift the label is dragged and its centre is stored as the new
        /// layout point; with Shift held it is rotated about that centre. The method returns true
        /// once the label rectangle exists, whether or not anything changed.
        /// </summary>
        private bool EditLabel(Point ClickPointL)
        {
            if (_CurrentEditLabelObjectKey == -1) return false;
            Gk.LabelDescription11 l = ActiveMap.WorkLayer.GetLabelDescription11(_CurrentEditLabelObjectKey);
            Point[] rect = ActiveMap.WorkLayer.GetLabelRect(_CurrentEditLabelObjectKey, _DisplayContext);
            if (rect == null) return false;
            // The first four corners are copied and the first is repeated, giving a closed
            // five-point ring for the feedback shape.
            Point[] ps = new Point[5];
            for (int i = 0; i <= 3; i++)
                ps[i] = rect[i];
            ps[4] = ps[0];
            Gs.MultiPolygon ClickPointGeom = new Gs.MultiPolygon();
            ClickPointGeom.AddPolygon(new Gs.Polygon(ps));
            Gs.RECTANGLE rectLabel = Gs.Tools.CalcBoxL(rect);
            // The centre of the corners' bounding box is both the point moved by the drag and the
            // pivot of the rotation.
            Point center = new Point((rectLabel.Left + rectLabel.Right) / 2, (rectLabel.Top + rectLabel.Bottom) / 2);

            if (!Gs.Tools.IsShiftKeyDown())
            {
                Gs.FeedbackTool ft = new Gs.FeedbackTool(ActiveMap.Rectangle, _DisplayContext);
                ft.UseLimitRectangle = false;
                ft.SetCheckMousePositionDelegate(FbtDel_CheckMousePosition_SetCursor, MyResources.Cursors.MoveLabel);
                // for displaying the connector-line
                ft.SetCurrentMousePositionChangedDelegate(FbtDel_CurrentMousePositionChanged);

                _LayoutTrackType = Gs.LayoutTrackType.ShiftLayerLabel;

                Gs.Vector v = ft.Shift(ClickPointL, this.pictLayout, ClickPointGeom);
                if ((v.x != 0) || (v.y != 0))
                {
                    // The transaction is opened only after a non-zero drag, so cancelled or empty
                    // drags leave no transaction.
                    ActiveMap.Layout.StartTransaction("TA_ChangeLabelPosition");
                    center.X += v.x;
                    center.Y += v.y;

                    ActiveMap.WorkLayer.SetLabelLayoutPoint(_CurrentEditLabelObjectKey, center);
                    ActiveMap.Layout.CommitTransaction();
                }

            }
            else
            {
                Gs.FeedbackTool ft = new Gs.FeedbackTool(ActiveMap.Rectangle, _DisplayContext);
                // The tool and the label measure angles in opposite directions, so the angle is
                // passed as 360 minus Angle and converted back the same way. Example: Angle 30
                // goes in as 330; a result of 300 stores Angle 60.
                float result = (float)ft.Rotate(ClickPointL, center, 360 - l.Angle, ClickPointGeom, this.pictLayout);
                // Only a positive result is applied; zero or below leaves the label description
                // unchanged.
                if (result > 0)
                {
                    l.Angle = 360 - result;

                    ActiveMap.Layout.StartTransaction("TA_ChangeLabelPosition");
                    ActiveMap.WorkLayer.SetLabelDescription(_CurrentEditLabelObjectKey, l);
                    ActiveMap.Layout.CommitTransaction();

                }
            }

            return true;
        }
        /// <summary>
        /// Drags the symbol of the object keyed by _CurrentMovePresentationSymbolObjectKey. If
        /// _MovePointCoordinates is set, the object's own first coordinate is moved; otherwise only
        /// its separate symbol point is. The active presentation type decides which rectangle
        /// serves as the drag handle. False is returned only when no key is set.
        /// </summary>
        private bool MovePresentationSymbol(Point ClickPointL)
        {
            bool GeoVisible = false;
            Point GeoPoint = new Point(0,0);
            Gs.RECTANGLE symbolRect = new Gs.RECTANGLE(0, 0, 0, 0);

            if (_CurrentMovePresentationSymbolObjectKey == -1) return false;

            // The key is mapped to the object's index because the geometry getters and setters
            // work by index.
            int geoindex = ActiveMap.WorkLayer.Layer.GetObjectIndex(_CurrentMovePresentationSymbolObjectKey);

            LayerPresentationType l_lp = ActiveMap.WorkLayer.Presentations.ActivePresentation.Type;
            switch (l_lp)
            {
                // For charts, moving the coordinates uses the individual point symbol's rectangle,
                // while moving the symbol point uses the chart's rectangle.
                case Gk.LayerPresentationType.Charts:
                    if (_MovePointCoordinates)
                    {
                        // [0][0] is the first point of the object's first region.
                        GeoPoint = ActiveMap.WorkLayer.Layer.GetGeoObjectCoordinates(geoindex)[0][0];
                        symbolRect = ActiveMap.WorkLayer.Presentations.Individual.GetPointSymbolRectangle(_CurrentMovePresentationSymbolObjectKey);
                    }
                    else 
                    {
                        GeoPoint = ActiveMap.WorkLayer.GetSymbolPoint(_CurrentMovePresentationSymbolObjectKey);
                        symbolRect = ActiveMap.WorkLayer.Presentations.Charts.GetChartRectangle(_CurrentMovePresentationSymbolObjectKey);
                    }
                    break;
                case Gk.LayerPresentationType.Symbols:
                {
                    if (_MovePointCoordinates)
                    {
                        GeoPoint = ActiveMap.WorkLayer.Layer.GetGeoObjectCoordinates(geoindex)[0][0];
                        symbolRect = ActiveMap.WorkLayer.Presentations.Symbol.GetSymbolRectangle(_CurrentMovePresentationSymbolObjectKey);
                    }
                    else
                    {
                        GeoPoint = ActiveMap.WorkLayer.GetSymbolPoint(_CurrentMovePresentationSymbolObjectKey);
                        symbolRect = ActiveMap.WorkLayer.Presentations.Symbol.GetSymbolRectangle(_CurrentMovePresentationSymbolObjectKey);
                    }
                    break;
                }
                case Gk.LayerPresentationType.SymbolPortfolios:
                {
                    if (_MovePointCoordinates)
                    {
                        GeoPoint = ActiveMap.WorkLayer.Layer.GetGeoObjectCoordinates(geoindex)[0][0];
                        symbolRect = ActiveMap.WorkLayer.Presentations.SymbolPortfolio.GetSymbolRectangle(_CurrentMovePresentationSymbolObjectKey);
                    }
                    else
                    {
                        GeoPoint = ActiveMap.WorkLayer.GetSymbolPoint(_CurrentMovePresentationSymbolObjectKey);
                        symbolRect = ActiveMap.WorkLayer.Presentations.SymbolPortfolio.GetSymbolRectangle(_CurrentMovePresentationSymbolObjectKey);
                    }
                    break;
                }
                case Gk.LayerPresentationType.Pictograms:
                {
                    if (_MovePointCoordinates)
                    {
                        GeoPoint = ActiveMap.WorkLayer.Layer.GetGeoObjectCoordinates(geoindex)[0][0];
                        symbolRect = ActiveMap.WorkLayer.Presentations.Individual.GetPointSymbolRectangle(_CurrentMovePresentationSymbolObjectKey);
                    }
                    else
                    {
                        GeoPoint = ActiveMap.WorkLayer.GetSymbolPoint(_CurrentMovePresentationSymbolObjectKey);
                        symbolRect = ActiveMap.WorkLayer.Presentations.Pictogram.GetSymbolRectangle(_CurrentMovePresentationSymbolObjectKey);
                    }
                    break;
                }
                case Gk.LayerPresentationType.Symbol3DPortfolios:
                {
                    
                    if (_MovePointCoordinates)
                    {
                        GeoPoint = ActiveMap.WorkLayer.Layer.GetGeoObjectCoordinates(geoindex)[0][0];
                        symbolRect = ActiveMap.WorkLayer.Presentations.Symbol3DPortfolio.GetSymbolRectangle(_CurrentMovePresentationSymbolObjectKey);
                    }
                    else
                    {
                        GeoPoint = ActiveMap.WorkLayer.GetSymbolPoint(_CurrentMovePresentationSymbolObjectKey);
                        symbolRect = ActiveMap.WorkLayer.Presentations.Symbol3DPortfolio.GetSymbolRectangle(_CurrentMovePresentationSymbolObjectKey);
                    }
                    
                    break;
                }
                // This case and the ones after it set values only when moving coordinates;
                // otherwise GeoPoint stays (0,0) and symbolRect stays empty.
                case Gk.LayerPresentationType.Characteristics:
                {
                    if (_MovePointCoordinates)
                    {
                        GeoPoint = ActiveMap.WorkLayer.Layer.GetGeoObjectCoordinates(geoindex)[0][0];
                        symbolRect = ActiveMap.WorkLayer.Presentations.Characteristics.GetPointSymbolRectangle(_CurrentMovePresentationSymbolObjectKey);
                    }

                    break;

                }

                case Gk.LayerPresentationType.ClassABC:
                {
                    if (_MovePointCoordinates)
                    {
                        GeoPoint = ActiveMap.WorkLayer.Layer.GetGeoObjectCoordinates(geoindex)[0][0];
                        symbolRect = ActiveMap.WorkLayer.Presentations.Abc.GetPointSymbolRectangle(_CurrentMovePresentationSymbolObjectKey);
                    }
                    break;
                }
                case Gk.LayerPresentationType.ClassABCPortfolios:
                {
                    if (_MovePointCoordinates)
                    {
                        GeoPoint = ActiveMap.WorkLayer.Layer.GetGeoObjectCoordinates(geoindex)[0][0];
                        symbolRect = ActiveMap.WorkLayer.Presentations.Abc.GetPointSymbolRectangle(_CurrentMovePresentationSymbolObjectKey);
                    }
                    break;
                }
                case Gk.LayerPresentationType.DistanceToNextLocation:
                    {
                    if (_MovePointCoordinates)
                    {
                        GeoPoint = ActiveMap.WorkLayer.Layer.GetGeoObjectCoordinates(geoindex)[0][0];
                        symbolRect = ActiveMap.WorkLayer.Presentations.DistanceToNextLocation.GetPointSymbolRectangle(_CurrentMovePresentationSymbolObjectKey);
                    }
                    break;

                }

                case Gk.LayerPresentationType.DistanceToMatchedLocation:
                    {
                    if (_MovePointCoordinates)
                    {
                        GeoPoint = ActiveMap.WorkLayer.Layer.GetGeoObjectCoordinates(geoindex)[0][0];
                        symbolRect = ActiveMap.WorkLayer.Presentations.DistanceToMatchedLocation.GetPointSymbolRectangle(_CurrentMovePresentationSymbolObjectKey);
                    }
                    break;
                }

                case Gk.LayerPresentationType.RadialSearch:
                {
                    if (_MovePointCoordinates)
                    {
                        GeoPoint = ActiveMap.WorkLayer.Layer.GetGeoObjectCoordinates(geoindex)[0][0];
                        symbolRect = ActiveMap.WorkLayer.Presentations.Radial.GetPointSymbolRectangle(_CurrentMovePresentationSymbolObjectKey);
                    }
                    break;
                }
                case Gk.LayerPresentationType.MatchedRadialSearch:
                {
                    if (_MovePointCoordinates)
                    {
                        GeoPoint = ActiveMap.WorkLayer.Layer.GetGeoObjectCoordinates(geoindex)[0][0];
                        symbolRect = ActiveMap.WorkLayer.Presentations.MatchedRadial.GetPointSymbolRectangle(_CurrentMovePresentationSymbolObjectKey);
                    }
                    break;

                }


                default:
                {
                    if (_MovePointCoordinates)
                    {
                        GeoPoint = ActiveMap.WorkLayer.Layer.GetGeoObjectCoordinates(geoindex)[0][0];
                        symbolRect = ActiveMap.WorkLayer.Presentations.Individual.GetPointSymbolRectangle(_CurrentMovePresentationSymbolObjectKey);
                    }
                    break;
                }
            }
            // The symbol rectangle is turned into a five-point ring that forms the dragged
            // feedback shape.
            Point[] ps = new Point[5];
            Gs.Tools.RectangleToPolygon(symbolRect, ps);
            Gs.MultiPolygon ClickPointGeom = new Gs.MultiPolygon();
            ClickPointGeom.AddPolygon(new Gs.Polygon(ps));

            // Convert From Geo to Layout
            GeoPoint = ActiveMap.GeoToLayout(GeoPoint, out GeoVisible);

            // GeoPoint has just been converted from geo to layout, so the drag offset below is
            // added in layout units.
            Gs.FeedbackTool ft = new Gs.FeedbackTool(ActiveMap.Rectangle, _DisplayContext);
            ft.SetCheckMousePositionDelegate(FbtDel_CheckMousePosition_SetCursor, MyResources.Cursors.Move);
            ft.UseLimitRectangle = false;
            ft.SetCurrentMousePositionChangedDelegate(FbtDel_CurrentMousePositionChanged);
            _LayoutTrackType = Gs.LayoutTrackType.ShiftChart;

            Gs.Vector v = ft.Shift(ClickPointL, this.pictLayout, ClickPointGeom);
            if ((v.x != 0) || (v.y != 0))
            {
                // GeoVisible is cleared before the position is converted back; if that position
                // does not map to a visible geo point, the method returns without writing
                // anything.
                GeoVisible = false;

                GeoPoint.X += v.x;
                GeoPoint.Y += v.y;
                // Convert From Layout to Geo again
                GeoPoint = ActiveMap.LayoutToGeo(GeoPoint, out GeoVisible);
                if (GeoVisible == false) return true;

                if (_MovePointCoordinates)
                {
                    // In coordinate mode the object's whole geometry is replaced by a single
                    // region holding just the moved point.
                    Point[][] regions = new Point[1][];
                    regions[0] = new Point[1];
                    regions[0][0] = GeoPoint;
                    ActiveMap.WorkLayer.Layer.SetGeoObjectCoordinates(geoindex, regions);
                }
                else
                {
                    ActiveMap.WorkLayer.SetSymbolPoint(_CurrentMovePresentationSymbolObjectKey, GeoPoint);
                }
            }
            // True means the key was set and the drag was handled, whether or not the object
            // moved.
            return true;
        }


        #endregion
    }
}
