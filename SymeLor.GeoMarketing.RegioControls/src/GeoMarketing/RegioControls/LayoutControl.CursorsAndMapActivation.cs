/*
 * Picks the mouse cursor for the layout picture box from what lies under the pointer, which edit
 * mode applies and which keys are held, and records the object key that a following drag will act
 * on. It also collects the geometry and keys of selected objects, and resets a click tool that
 * does not suit the active map or its work layer. The second part draws and removes the hatched
 * frame that marks a map as active, working on _cachedImage and saving the covered pixels in
 * _bmpCaptured. Drawing the frame saves the strips before hatching them, and
 * ResetMapActivationFromCachedImage paints them back, so the two must stay paired. The north arrow
 * and map scale hit tests read _NorthArrowRect and _MapScaleRect, which hold whatever
 * UpdateNorthArrowAndMapScaleRects last computed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Forms;

#region GeoMarketing
using SymeLor.GeoMarketing.Api;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;
using SymeLor.GeoMarketing.Shared;
#endregion

namespace SymeLor.GeoMarketing.RegioControls
{
    public partial class LayoutControl : UserControl 
    {

        // Gets the polygons of all selected objects
        private void GetPolygonsOfSelectedObjects(MapLayer objectLayer, out MultiPolygonF SimpleObjects, out MultiPolygonF[] Groups)
        {
            // Every element is converted with the projection of the layer's own map. Ellipses,
            // round rectangles and groups keep their shape kind instead of being reduced to point
            // lists.
            Projection p;

            // With no layout both outputs are null, so callers must test for null as well as for
            // empty results.
            if (_Layout == null)
            {
                SimpleObjects = null;
                Groups = null;
                return;
            }

            p = objectLayer.Map.Projection;
            int[] SelectedIndices = objectLayer.Layer.SelectedIndices;
            // Non-group elements all go into one shared multipolygon, while each group becomes its
            // own entry in Groups. An empty selection gives an empty but non-null SimpleObjects
            // and a zero-length Groups.
            SimpleObjects = new MultiPolygonF(false);
            System.Collections.ArrayList arDummy = new System.Collections.ArrayList();

            for (int i = 0; i < SelectedIndices.Length; ++i)
            {
                // A selected index with no element behind it is skipped without notice.
                LayoutElement el = objectLayer.Layer.GetObjectLayerElement(SelectedIndices[i]);

                if (el == null)
                    continue;

                if (el.Type == RgLayoutElementType.ObjectLayerGroup)
                {
                    // Groups are gathered in an untyped list first because their count is known
                    // only after the loop has run.
                    arDummy.Add(new MultiPolygonF(((GroupElement)el).GetProjectedMultiPolygon(p)));
                }
                else if (el.Type == RgLayoutElementType.Ellipse)
                {
                    SimpleObjects.AddEllipse(el.GetProjectedRectangle(p));
                }
                else if (el.Type == RgLayoutElementType.RoundRectangle)
                {
                    RoundRectDescriptionF rrd = new RoundRectDescriptionF(el.GetProjectedRectangle(p),
                                                                          ((RoundRectangleElement)el).GetProjectedRoundRadius(p));
                    SimpleObjects.AddRoundRect(rrd);
                }
                else
                {
                    // Every other element type is added as a plain polygon built from its
                    // projected points.
                    SimpleObjects.AddPolygon(new PolygonF(el.GetProjectedPoints(p)));
                }
            }

            // Copies the groups in selection order. For example, a selection of [ellipse, group A,
            // polygon, group B] gives Groups = [A, B], and SimpleObjects holds the ellipse and the
            // polygon.
            Groups = new MultiPolygonF[arDummy.Count];
            for (int i = 0; i < arDummy.Count; ++i)
            {
                Groups[i] = (MultiPolygonF)arDummy[i];
            }
        }

        // Gets the keys of all selected objects on the working page
        private int[] GetKeysOfSelectedObjects()
        {
            // Returns null with no working page but an empty array when nothing is selected, so
            // callers see two different empty results.
            if (WorkingPage == null)
                return null;

            if (SelectedObjectCount > 0)
            {
                List<int> selectedKeys = new List<int>();

                // Walks the page's elements rather than the selection, so the keys come back in
                // the page's element order.
                for (int j = 0; j < WorkingPage.ElementCount; ++j)
                {
                    LayoutElement el = WorkingPage.Element(j);

                    if (IsElementSelected(el.Key))
                    {
                        // Filter table elements that do not belong to this page.
                        if (el is TableElement)
                        {
                            // A table can span pages and counts only when the working page's key
                            // is among its page keys. For example, page keys [3, 7] with working
                            // page 7 add the table; with working page 5 they do not.
                            if (Array.IndexOf<int>(((TableElement)el).GetPageKeys(), WorkingPage.Key) >= 0)
                                selectedKeys.Add(el.Key);
                        }
                        else
                            selectedKeys.Add(el.Key);
                    }
                }

                return selectedKeys.ToArray();
            }
            return new int[0];
        }

        // Sets the cursor, depending on positions in lines - - - - - - - - - - - - - - - - - - -
        private bool SetTableCursor(System.Drawing.Point p)
        {
            // True means the cursor was decided for a selected table, so the caller can stop.
            // False means either no selected element, in which case the cursor is reset here, or a
            // non-table element, in which case it is left untouched.
            StretchType st;
            Point layoutPoint = _DisplayContext.ToLayout(p);
            LayoutElement el = GetSelectedElementAt(layoutPoint, out st);
            if (el == null)
            {
                this.pictLayout.Cursor = System.Windows.Forms.Cursors.Default;
                return false;
            }
            if (el is TableElement)
            {
                TableElement tel = (TableElement)el;
                Point[] pDummy = null;
                // The table judges the point against its borders and rows on this page and reports
                // which kind of edit applies there. The points it returns are not used.
                TableSelectionMode tsm = tel.GetSelectionMode(this.WorkingPage, layoutPoint, out pDummy);

                switch (tsm)
                {
                    case TableSelectionMode.Forbidden:
                        this.pictLayout.Cursor = System.Windows.Forms.Cursors.Default;
                        return true;
                    case TableSelectionMode.South:
                        this.pictLayout.Cursor = System.Windows.Forms.Cursors.PanSouth;
                        return true;
                    case TableSelectionMode.SouthRow:
                        this.pictLayout.Cursor = System.Windows.Forms.Cursors.VSplit;
                        return true;
                    case TableSelectionMode.East:
                        this.pictLayout.Cursor = System.Windows.Forms.Cursors.PanEast;
                        return true;
                    case TableSelectionMode.SouthEast:
                        this.pictLayout.Cursor = System.Windows.Forms.Cursors.PanSE;
                        return true;
                    case TableSelectionMode.Free:
                        // In the free area the drag handle takes priority over a stretch handle,
                        // which takes priority over the default cursor.
                        if (DragToolHit(el, layoutPoint))
                            this.pictLayout.Cursor = MyResources.Cursors.CanMove;
                        else if (st != StretchType.None)
                            this.pictLayout.Cursor = MyResources.Cursors.Stretch;
                        else
                            this.pictLayout.Cursor = System.Windows.Forms.Cursors.Default;
                        return true;
                }
            }
            // Also reached for any selection mode the switch does not name, which leaves the
            // cursor as it was.
            return false;
        }

        /// <summary>
        /// Tells whether the point lies on the element's drag handle. A table is movable only from
        /// the first of its pages, so on any later page this always returns false.
        /// </summary>
        private bool DragToolHit(LayoutElement el, Point layoutPoint)
        {
            // Table cannot be moved on other pages than the first page
            if (el is TableElement && ((TableElement)el).GetPages()[0] != this.WorkingPage)
                return false;

            // The point and the element rectangle are both converted to pixels before the drag
            // handle rectangle is derived and tested.
            Point psPoint = _DisplayContext.ToPixel(layoutPoint);
            RECTANGLE dragRectangle = _DisplayContext.ToPixel(el.Rectangle);

            if (Tools.GetDragRectangle(dragRectangle).IsPointInsideP(psPoint))
                return true;
            else
                return false;
        }

        // Sets the cursor depending on the position of the point in the label and if Control-key (also Shift-key) is pressed.
        private bool SetLabelEditCursor(Point pxlPoint)
        {
            // Cleared first, so the key stays -1 on every false return and no stale key outlives a
            // failed check.
            _CurrentEditLabelObjectKey = -1;

            // Labels are edited only on a normal map layer, not on the object content layer, and
            // only while Control is held.
            if (ActiveMap == null || ActiveMap.WorkLayer == null || ActiveMap.WorkLayer.Layer.Type == LayerType.ObjectContent)
                return false;

            if (!Tools.IsControlKeyDown())
                return false;

            // A result of -1 means the point lies on no label position.
            int nObjToEdit = ActiveMap.WorkLayer.GetObjectKeyFromLabelPos(_DisplayContext.ToLayout(pxlPoint), _DisplayContext);
            if (nObjToEdit == -1)
                // not a labelpos
                return false;

            if (!ActiveMap.WorkLayer.IsLabelVisible(nObjToEdit))
                return false;

            // Holding Shift as well selects rotating over moving. The stored key tells the later
            // mouse handling whose label to change.
            pictLayout.Cursor = (Tools.IsShiftKeyDown()) ? MyResources.Cursors.RotateLabel : MyResources.Cursors.MoveLabel;
            _CurrentEditLabelObjectKey = nObjToEdit;
            return true;
        }

        // Sets the cursor depending on the position of the point in the chart and 
        // if Control-key (also Shift-key) is pressed and the layers presentation is set
        // to show charts.
        private bool SetMovePresentationSymbolCursor(Point pxlPoint)
        {
            // Both outputs are reset, so every false return leaves no object key.
            _CurrentMovePresentationSymbolObjectKey = -1;
            _MovePointCoordinates = false;

            if (ActiveMap == null || ActiveMap.WorkLayer == null || ActiveMap.WorkLayer.Layer.Type == LayerType.ObjectContent)
                return false;

            LayerPresentationType presentation = ActiveMap.WorkLayer.Presentations.ActivePresentation.Type;
            // Point layers pass this filter whatever their presentation. Other layers need one of
            // the five listed presentation types.
            bool pointLayer = (ActiveMap.WorkLayer.Layer.Type == LayerType.Points);

            if (!pointLayer &&
                presentation != LayerPresentationType.STATISTIC &&
                presentation != LayerPresentationType.SYMBOLPF &&
                presentation != LayerPresentationType.SYMBOL3DPF &&
                presentation != LayerPresentationType.PictogramPresentation &&
                presentation != LayerPresentationType.SYMBOL)
                return false;

            if (!Tools.IsControlKeyDown())
                return false;

            int nObjToMove = -1;

            // Each presentation hit-tests its own drawn symbols. _MovePointCoordinates is set only
            // on point layers and records that the hit belongs to the point itself or to a symbol
            // of a point.
            switch (presentation)
            {
                case LayerPresentationType.STATISTIC:
                    nObjToMove = ActiveMap.WorkLayer.Presentations.Charts.GetObjectKeyAt(_DisplayContext.ToLayout(pxlPoint));
                    // For charts and pictograms on a point layer, a miss on the chart falls back
                    // to a hit test on the point, and only that fallback sets the flag. A hit on
                    // the chart itself leaves the flag false, while a hit on the point beside it
                    // sets it true.
                    if (pointLayer && nObjToMove == -1)
                    {
                        nObjToMove = ActiveMap.WorkLayer.GetObjectKeyAt(_DisplayContext.ToLayout(pxlPoint), _DisplayContext, false);
                        if (nObjToMove != -1)
                            _MovePointCoordinates = true;
                    }
                    break;
                case LayerPresentationType.SYMBOL:
                    nObjToMove = ActiveMap.WorkLayer.Presentations.Symbol.GetObjectKeyAt(_DisplayContext.ToLayout(pxlPoint));
                    // For the three symbol types, any hit on a point layer sets the flag directly,
                    // with no fallback hit test.
                    if (pointLayer && nObjToMove != -1)
                        _MovePointCoordinates = true;
                    break;
                case LayerPresentationType.SYMBOLPF:
                    nObjToMove = ActiveMap.WorkLayer.Presentations.SymbolPortfolio.GetObjectKeyAt(_DisplayContext.ToLayout(pxlPoint));
                    if (pointLayer && nObjToMove != -1)
                        _MovePointCoordinates = true;
                    break;
                case LayerPresentationType.PictogramPresentation:
                    nObjToMove = ActiveMap.WorkLayer.Presentations.Pictogram.GetObjectKeyAt(_DisplayContext.ToLayout(pxlPoint));
                    if (pointLayer && nObjToMove == -1)
                    {
                        nObjToMove = ActiveMap.WorkLayer.GetObjectKeyAt(_DisplayContext.ToLayout(pxlPoint), _DisplayContext, false);
                        if (nObjToMove != -1)
                            _MovePointCoordinates = true;
                    }
                    break;
                case LayerPresentationType.SYMBOL3DPF:
                    nObjToMove = ActiveMap.WorkLayer.Presentations.Symbol3DPortfolio.GetObjectKeyAt(_DisplayContext.ToLayout(pxlPoint));
                    if (pointLayer && nObjToMove != -1)
                        _MovePointCoordinates = true;
                    break;
                default:
                    // Other presentation types reach this branch only for point layers, because
                    // the filter above has already returned for the rest. These layers hit-test
                    // the points directly.
                    if (pointLayer) // point layers always use the move point presentation
                    {
                        nObjToMove = ActiveMap.WorkLayer.GetObjectKeyAt(_DisplayContext.ToLayout(pxlPoint), _DisplayContext, false);
                        _MovePointCoordinates = true;
                    }
                    break;
            }

            // An object that is hit but not visible is not offered for moving.
            if (nObjToMove == -1)
                return false;
            if (!ActiveMap.WorkLayer.IsObjectVisible(nObjToMove))
                return false;

            this.pictLayout.Cursor = MyResources.Cursors.CanMove;

            // The stored key identifies the object for the move that follows this cursor change.
            _CurrentMovePresentationSymbolObjectKey = nObjToMove;
            return true;
        }

        // Sets the cursor depending on the position of the point in one of the elements and if Control-key is pressed.
        private void SetEditCursor(Point p)
        {
            // Priority runs as follows: a selected north arrow or map scale first, then the work
            // layer (object content or ordinary), and only with no work layer the page's own
            // elements.
            if (_Layout == null) return;

            if (ActiveMap != null && SetEditNorthArrowOrMapScaleCursor(p))
                return;

            if (ActiveMap != null && ActiveMap.WorkLayer != null && ActiveMap.WorkLayer.Layer.Type == LayerType.ObjectContent)
            {
                SetEditCursor_ObjectLayer(p, ActiveMap.WorkLayer);
                return;
            }
            else if (ActiveMap != null && ActiveMap.WorkLayer != null)
            {
                SetEditCursor_Layer(p, ActiveMap.WorkLayer);
                return;
            }
            else
            {
                // In page mode a hit on a polygon's points or edges is tested before element
                // bodies, so point editing wins over moving or stretching the same element.
                int iPolyIndex = 0;
                LayoutElement el = null;
                StretchType st = StretchType.None;
                PolyEditType pet = PolyEditType.Unknown;

                System.Drawing.Point layoutPoint = _DisplayContext.ToLayout(p);

                el = GetSelectedPolyAt(layoutPoint, out pet, out iPolyIndex);
                if (el != null)
                {

                    // a polygon can be edited

                    switch (pet)
                    {
                        case PolyEditType.Add:
                            this.pictLayout.Cursor = MyResources.Cursors.AddPointToPoly;
                            return;

                        case PolyEditType.Delete:
                            this.pictLayout.Cursor = MyResources.Cursors.DelPointFromPoly;
                            return;

                        case PolyEditType.Shift:
                            this.pictLayout.Cursor = MyResources.Cursors.ShiftPointInPoly;
                            return;

                        // A polygon hit of unknown edit kind returns and leaves the cursor as it
                        // was.
                        default:
                            return;
                    }
                }

                // st reports which stretch handle, if any, lies under the point. None means the
                // body of the element was hit.
                el = GetSelectedElementAt(layoutPoint, out st);
                if (el == null)
                {
                    this.pictLayout.Cursor = System.Windows.Forms.Cursors.Default;
                    return;
                }
                else if (st == StretchType.None)
                {
                    // an element can be moved ...
                    if (el.Type == RgLayoutElementType.RoundRectangle)
                    {
                        // .. or stretched for round rectangles inside the ellipsis
                        if (IsPointInRoundingHandle(layoutPoint, (RoundRectangleElement)el))
                            this.pictLayout.Cursor = MyResources.Cursors.Stretch;
                        else
                            this.pictLayout.Cursor = MyResources.Cursors.CanMove;
                    }
                    else
                        this.pictLayout.Cursor = MyResources.Cursors.CanMove;

                    return;
                }

                //it must be a selected element which can be strechted
                this.pictLayout.Cursor = MyResources.Cursors.Stretch;
            }
        }

        /// <summary>
        /// Sets the cursor for editing polygons of an ordinary map layer. Polygon editing is
        /// offered only while one of the keys A, D, S or Control is held.
        /// </summary>
        private void SetEditCursor_Layer(Point p, MapLayer maplayer)
        {
            if (_Layout == null)
                return;

            int iElIndex = -1;
            int iPolyIndex = 0;
            int iLayerIndex = -1;
            PolyEditType pet = PolyEditType.Unknown;
            // A negative result from GetAsyncKeyState is read as the key being held down at the
            // moment of the call.
            bool bShiftLayerPoly = Win.GetAsyncKeyState((int)Keys.A) < 0;
            bool bDeleteLayerPoly = Win.GetAsyncKeyState((int)Keys.D) < 0;
            bool bPolySelect = Win.GetAsyncKeyState((int)Keys.S) < 0;
            bool bControlKey = Tools.IsControlKeyDown();

            // Without one of these keys, or on a segmented layer or a layer that is not a base
            // layer, layer polygons cannot be edited and the default cursor is shown.
            if ((!bShiftLayerPoly && !bDeleteLayerPoly && !bPolySelect && !bControlKey) ||
                  maplayer.Layer.IsSegmented || !maplayer.Layer.IsBaseLayer)
            {
                this.pictLayout.Cursor = System.Windows.Forms.Cursors.Default;
                return;
            }

            Point layoutPoint = _DisplayContext.ToLayout(p);

            // Returns the hit layer polygon's index or -1. The element and polygon indices it also
            // returns are not used for the cursor.
            iLayerIndex = GetSelectedLayerPolyAt(layoutPoint, maplayer, out pet, out iPolyIndex, out iElIndex);
            if (iLayerIndex != -1)
            {
                // a layer polygon can be edited

                switch (pet)
                {
                    case PolyEditType.Add:
                        this.pictLayout.Cursor = MyResources.Cursors.AddPointToPoly;
                        return;

                    case PolyEditType.Delete:
                        this.pictLayout.Cursor = MyResources.Cursors.DelPointFromPoly;
                        return;

                    case PolyEditType.Shift:
                        this.pictLayout.Cursor = MyResources.Cursors.ShiftPointInPoly;
                        return;

                    case PolyEditType.Unknown:
                        // Unlike page and object-layer mode, an unknown edit kind on a hit layer
                        // polygon shows the move cursor.
                        this.pictLayout.Cursor = MyResources.Cursors.CanMove;
                        return;

                    default:
                        return;
                }
            }
            this.pictLayout.Cursor = System.Windows.Forms.Cursors.Default;
        }

        /// <summary>
        /// Uses the same order as page mode, points before bodies and the rounding handle before
        /// moving. Hit tests go through the object layer, and the rounding handle is tested with
        /// that layer passed in.
        /// </summary>
        private void SetEditCursor_ObjectLayer(Point p, MapLayer objectLayer)
        {
            if (_Layout == null)
                return;

            int iPolyIndex = 0;
            LayoutElement el = null;
            StretchType st = StretchType.None;
            PolyEditType pet = PolyEditType.Unknown;

            System.Drawing.Point layoutPoint = _DisplayContext.ToLayout(p);

            el = GetSelectedObjectLayerPolyAt(layoutPoint, objectLayer, out pet, out iPolyIndex);
            if (el != null)
            {

                // a polygon can be edited

                switch (pet)
                {
                    case PolyEditType.Add:
                        this.pictLayout.Cursor = MyResources.Cursors.AddPointToPoly;
                        return;

                    case PolyEditType.Delete:
                        this.pictLayout.Cursor = MyResources.Cursors.DelPointFromPoly;
                        return;

                    case PolyEditType.Shift:
                        this.pictLayout.Cursor = MyResources.Cursors.ShiftPointInPoly;
                        return;

                    // A polygon hit of any other edit kind leaves the cursor unchanged.
                    default:
                        return;
                }
            }

            el = GetSelectedObjectLayerElementAt(layoutPoint, objectLayer, out st);
            if (el == null)
            {
                this.pictLayout.Cursor = System.Windows.Forms.Cursors.Default;
                return;
            }
            else if (st == StretchType.None)
            {
                // an element can be moved ...
                if (el.Type == RgLayoutElementType.RoundRectangle)
                {
                    // .. or stretched for round rectangles inside the ellipsis
                    if (IsPointInRoundingHandle(layoutPoint, (RoundRectangleElement)el, objectLayer))
                        this.pictLayout.Cursor = MyResources.Cursors.Stretch;
                    else
                        this.pictLayout.Cursor = MyResources.Cursors.CanMove;
                }
                else
                    this.pictLayout.Cursor = MyResources.Cursors.CanMove;

                return;
            }

            //it must be a selected element which can be strechted
            this.pictLayout.Cursor = MyResources.Cursors.Stretch;
        }

        /// <summary>
        /// Tests the north arrow before the map scale, each only while selected. True means the
        /// cursor was set and SetEditCursor stops. For example, a selected arrow with the point on
        /// a stretch handle shows Stretch, and inside the arrow it shows CanMove.
        /// </summary>
        private bool SetEditNorthArrowOrMapScaleCursor(Point pxlPoint)
        {
            StretchType st = StretchType.None;

            if (_NorthArrowSelected && CanStretchOrShift(_DisplayContext.ToLayout(pxlPoint), _NorthArrowRect, true, out st))
            {
                this.pictLayout.Cursor = st == (StretchType.None) ? MyResources.Cursors.CanMove : MyResources.Cursors.Stretch;
                return true;
            }
            else if (_MapScaleSelected && CanStretchOrShift(_DisplayContext.ToLayout(pxlPoint), _MapScaleRect, true, out st))
            {
                this.pictLayout.Cursor = st == (StretchType.None) ? MyResources.Cursors.CanMove : MyResources.Cursors.Stretch;
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// pL is a layout point. GetBoundsIndexAt gives -1 when the point is off every text bounds
        /// of the legend, which shows the move cursor; any hit shows the text-edit cursor.
        /// </summary>
        private void SetEditLegendCursor(Point pL, LegendElement el)
        {
            int iBoundsIndex = el.GetBoundsIndexAt(pL);

            if (iBoundsIndex == -1)
            {
                this.pictLayout.Cursor = MyResources.Cursors.CanMove;
                return;
            }
            this.pictLayout.Cursor = MyResources.Cursors.EditLegendText;
        }



        // returns true if clicktype is mapping tool
        private bool IsMappingClickType(LayoutClickType ct)
        {
            // These six tools work inside a map and need map content.
            return (((ct == LayoutClickType.MapSelect) ||
                     (ct == LayoutClickType.Zoom) ||
                     (ct == LayoutClickType.MapCenter) ||
                     (ct == LayoutClickType.Pan) ||
                     (ct == LayoutClickType.MapZoomOut) ||
                     (ct == LayoutClickType.SelectByPolygon)));
        }

        // returns true if clicktype is editing an element in the object layer
        private bool IsObjectLayerClickType(LayoutClickType ct)
        {
            // These seven tools create or move objects and apply only to an object content layer.
            return (((ct == LayoutClickType.NewPointNoSymbol) ||
                     (ct == LayoutClickType.NewPoint) ||
                     (ct == LayoutClickType.NewCircle) ||
                     (ct == LayoutClickType.NewLine) ||
                     (ct == LayoutClickType.NewPolygon) ||
                     (ct == LayoutClickType.ShiftObject) ||
                     (ct == LayoutClickType.ShiftPoint)));
        }

        // Checks if the current selected click type in the layout  is valid for the actual selected ActiveMap or the WorkingLayer
        private void CheckClickType()
        {
            // Rotation needs an active map, so without one the tool falls back to Select.
            if ((ActiveMap == null) && (ClickType == LayoutClickType.RotateElement))
            {
                ClickType = LayoutClickType.Select;
                return;
            }

            if (ActiveMap == null)
                return;

            // An empty map supports no map tools; the page's tools stay (off the map they insert on the page).
            if (ActiveMap.IsEmpty && (IsMappingClickType(ClickType) || IsObjectLayerClickType(ClickType)))
            {
                ClickType = LayoutClickType.Select;
                return;
            }

            // An object tool stays on when there is no work layer; it is reset only when a work
            // layer exists and is not the object content layer.
            if ((ActiveMap.WorkLayer != null) && (ActiveMap.WorkLayer.Layer.Type != LayerType.ObjectContent) &&
                    IsObjectLayerClickType(ClickType))
            {
                ClickType = LayoutClickType.Select;
            }
        }

        /// <summary>
        /// p is a pixel point, so the map rectangle is converted from layout to pixels before the
        /// test.
        /// </summary>
        private bool ActiveMapHit(Point p)
        {
            if (_Layout == null)
                return false;

            if (ActiveMap == null)
                return false;

            RECTANGLE pixelMapRect = _DisplayContext.ToPixel(ActiveMap.Rectangle);

            return pixelMapRect.IsPointInsideP(p);
        }

        /// <summary>
        /// The descriptions store their rectangles as percentages of the map's width and height,
        /// measured from the map's left and bottom edges. With no active map both rectangles keep
        /// their previous values.
        /// </summary>
        private void UpdateNorthArrowAndMapScaleRects()
        {
            if (_ActiveMap != null)
            {
                // A maximized map is measured against the maximized rectangle, so the arrow and
                // scale follow the enlarged view.
                RECTANGLE mapRect = IsMapMaximized ? this.MaximizedMapRectangle : _ActiveMap.Rectangle;
                // NorthArrow
                NorthArrowDescription na = _ActiveMap.GetNorthArrow();
                if (na.Visible)
                {
                    // For example, a map Left of 1000 and AbsWidth of 2000 with an arrow Left of
                    // 10 and Right of 20 give 1000 + 200 = 1200 and 1000 + 400 = 1400.
                    _NorthArrowRect.Left = mapRect.Left + (int)((float)(na.Rectangle.Left / 100.0f) * (mapRect.AbsWidth));
                    _NorthArrowRect.Right = mapRect.Left + (int)((float)(na.Rectangle.Right / 100.0f) * (mapRect.AbsWidth));
                    _NorthArrowRect.Bottom = mapRect.Bottom + (int)((float)(na.Rectangle.Bottom / 100.0f) * (mapRect.AbsHeight));
                    _NorthArrowRect.Top = mapRect.Bottom + (int)((float)(na.Rectangle.Top / 100.0f) * (mapRect.AbsHeight));
                }
                else
                {
                    // A hidden arrow gets an all-zero rectangle rather than keeping its old
                    // position.
                    _NorthArrowRect.Set(0, 0, 0, 0);
                }

                MapScaleDescription ms = _ActiveMap.GetMapScale();
                if (ms.Visible)
                {
                    _MapScaleRect.Left = mapRect.Left + (int)((float)(ms.Rectangle.Left / 100.0f) * (mapRect.AbsWidth));
                    _MapScaleRect.Right = mapRect.Left + (int)((float)(ms.Rectangle.Right / 100.0f) * (mapRect.AbsWidth));
                    _MapScaleRect.Bottom = mapRect.Bottom + (int)((float)(ms.Rectangle.Bottom / 100.0f) * (mapRect.AbsHeight));
                    _MapScaleRect.Top = mapRect.Bottom + (int)((float)(ms.Rectangle.Top / 100.0f) * (mapRect.AbsHeight));
                }
                else
                {
                    _MapScaleRect.Set(0, 0, 0, 0);
                }
            }
        }

        private void ToggleNorthArrowSelection()
        {
            // The selection marks are drawn plainly straight onto the control, so a second draw
            // would not take them away. The calls come before the flag changes; for a selected
            // arrow (or scale) the picture box is painted again instead, without the marks.
            if (_NorthArrowSelected) { pictLayout.Invalidate(); return; }
            Graphics g = pictLayout.CreateGraphics();

            // The rectangle is converted from layout to pixels, and the marks are drawn on the
            // control's surface, not into the cached image.
            Tools.DrawSelectionRectangles(g, _DisplayContext.ToPixel(_NorthArrowRect), true);

            g.Dispose();
        }

        private void ToggleMapScaleSelection()
        {
            // Works the same way as the north arrow, using the map scale's flag and rectangle.
            if (_MapScaleSelected) { pictLayout.Invalidate(); return; }
            Graphics g = pictLayout.CreateGraphics();

            Tools.DrawSelectionRectangles(g, _DisplayContext.ToPixel(_MapScaleRect), true);

            g.Dispose();
        }

        /// <summary>
        /// Shows or removes the activation frame on screen. Activating hatches the cached image,
        /// copies it to the screen and restores it at once, so the cache itself stays unhatched.
        /// Deactivating restores the saved strips and then copies the cache to the screen.
        /// </summary>
        private void ToggleMapActivation(Map map)
        {
            if (_cachedImage == null || IsMapMaximized)
                return;

            Graphics g = pictLayout.CreateGraphics();

            if (IsMapActive(map))
            {
                ResetMapActivationFromCachedImage();
                // The cached image covers the clip box, so it is drawn at the clip box's top-left
                // corner.
                g.DrawImage(_cachedImage, new System.Drawing.Point(this.ClipBox.Left, this.ClipBox.Top));
            }
            else
            {
                DrawMapActivationToCachedImage(map);
                g.DrawImage(_cachedImage, new System.Drawing.Point(this.ClipBox.Left, this.ClipBox.Top));
                ResetMapActivationFromCachedImage();
            }

            g.Dispose();
        }

        // Draws the active map on the cached image (displays the map activated).
        private void DrawMapActivationToCachedImage()
        {
            DrawMapActivationToCachedImage(ActiveMap);
        }

        /// <summary>
        /// Frames the map with four hatched strips, each d pixels wide, and first saves the pixels
        /// under them in _bmpCaptured. Later elements that overlap the map are clipped out of the
        /// hatching.
        /// </summary>
        private void DrawMapActivationToCachedImage(Map map)
        {
            if (map == null)
                return;
            if (_cachedImage == null)
                return;
            if (IsMapMaximized)
                return;

            // A map on another page is not in the cached image, so nothing is drawn.
            if (map.Page != WorkingPage)
                // don't draw and don't ask
                return;

            // Map rectangle to replace:
            RECTANGLE mapClipRect = _DisplayContext.FromLayoutToClipBoxPixel(map.Rectangle);
            // A map with no pixels yet (the control not laid out) has no frame to hatch; Mono's
            // libgdiplus aborts the process on the zero-sized strips below.
            if (mapClipRect.Right <= mapClipRect.Left || mapClipRect.Bottom <= mapClipRect.Top)
                return;

            // The rectangles may overlap other rectangles
            MultiPolygon overlappingPolyMpg = GetOverlappingPolygons(map);

            // Transform the overlapping polygons to cachedimage coordinates for clipping
            MultiPolygon overlappingPolyMpgTransformed = _DisplayContext.FromLayoutToClipBoxPixel(overlappingPolyMpg);

            GraphicsPath clipPath = null;

            Graphics g = Graphics.FromImage(_cachedImage);

            // The clip region is set on g from the overlapping polygons, and clipPath is handed
            // back to DeleteClipRegion at the end.
            Tools.CreateClipRegion(g, overlappingPolyMpgTransformed, out clipPath);

            // Copy the map rectangle plus 2 x 6 pixels from the cachedImage

            int d = 6;

            HatchBrush hb = new HatchBrush(HatchStyle.DarkDownwardDiagonal, SystemColors.Highlight, SystemColors.Window);

            // With a map clip rectangle of left 100, top 50, right 300, bottom 200 and d = 6, the
            // strips are: top (94, 44, 212 × 7), right (300, 50, 6 × 150), left (94, 50, 7 × 150)
            // and bottom (94, 200, 212 × 6).
            Rectangle mapRectTopHatched = new Rectangle(mapClipRect.Left - d, mapClipRect.Top - d,
                                                    mapClipRect.Right - mapClipRect.Left + 2 * d,
                                                    d + 1);

            Rectangle mapRectRightHatched = new Rectangle(mapClipRect.Right, mapClipRect.Top,
                                                d,
                                                (mapClipRect.Bottom - mapClipRect.Top));

            Rectangle mapRectLeftHatched = new Rectangle(mapClipRect.Left - d, mapClipRect.Top,
                                                        d + 1,
                                                        (mapClipRect.Bottom - mapClipRect.Top));

            Rectangle mapRectBottomHatched = new Rectangle(mapClipRect.Left - d, mapClipRect.Bottom,
                                                        (mapClipRect.Right - mapClipRect.Left + (2 * d)),
                                                        d);

            // An earlier capture is dropped, so only the most recent activation can be undone.
            if (_bmpCaptured != null)
            {
                _bmpCaptured.Dispose();
                _bmpCaptured = null;
            }

            // The capture bitmap has the cached image's full size, so each strip is copied to its
            // own coordinates and the whole bitmap can later be drawn back at 0, 0.
            _bmpCaptured = new Bitmap(_cachedImage.Width, _cachedImage.Height, g);

            Point[] ImageLocation = new Point[3];

            Graphics gnt = Graphics.FromImage(_bmpCaptured);

            // The three points are the destination's upper-left, upper-right and lower-left
            // corners, which equal the source rectangle, so each strip is copied one to one into
            // the same place.
            ImageLocation[0] = new Point(mapRectTopHatched.Left, mapRectTopHatched.Top);
            ImageLocation[1] = new Point(mapRectTopHatched.Left + mapRectTopHatched.Width, mapRectTopHatched.Top);
            ImageLocation[2] = new Point(mapRectTopHatched.Left, mapRectTopHatched.Top + mapRectTopHatched.Height);

            gnt.DrawImage(_cachedImage, ImageLocation, mapRectTopHatched, GraphicsUnit.Pixel);

            ImageLocation[0] = new Point(mapRectRightHatched.Left, mapRectRightHatched.Top);
            ImageLocation[1] = new Point(mapRectRightHatched.Left + mapRectRightHatched.Width, mapRectRightHatched.Top);
            ImageLocation[2] = new Point(mapRectRightHatched.Left, mapRectRightHatched.Top + mapRectRightHatched.Height);

            gnt.DrawImage(_cachedImage, ImageLocation, mapRectRightHatched, GraphicsUnit.Pixel);

            ImageLocation[0] = new Point(mapRectLeftHatched.Left, mapRectLeftHatched.Top);
            ImageLocation[1] = new Point(mapRectLeftHatched.Left + mapRectLeftHatched.Width, mapRectLeftHatched.Top);
            ImageLocation[2] = new Point(mapRectLeftHatched.Left, mapRectLeftHatched.Top + mapRectLeftHatched.Height);

            gnt.DrawImage(_cachedImage, ImageLocation, mapRectLeftHatched, GraphicsUnit.Pixel);

            ImageLocation[0] = new Point(mapRectBottomHatched.Left, mapRectBottomHatched.Top);
            ImageLocation[1] = new Point(mapRectBottomHatched.Left + mapRectBottomHatched.Width, mapRectBottomHatched.Top);
            ImageLocation[2] = new Point(mapRectBottomHatched.Left, mapRectBottomHatched.Top + mapRectBottomHatched.Height);

            gnt.DrawImage(_cachedImage, ImageLocation, mapRectBottomHatched, GraphicsUnit.Pixel);

            // All copying is finished before any hatching, so _bmpCaptured holds the strips as
            // they were before the frame was drawn.
            gnt.Dispose();

            // Hatch the copied rectangle

            g.FillRectangle(hb, mapRectTopHatched);

            g.FillRectangle(hb, mapRectRightHatched);

            g.FillRectangle(hb, mapRectLeftHatched);

            g.FillRectangle(hb, mapRectBottomHatched);

            hb.Dispose();

            Tools.DeleteClipRegion(g, clipPath);

            g.Dispose();
        }

        // Resets the mapactivation
        private void ResetMapActivationFromCachedImage()
        {
            // Paints the saved strips back over the frame and releases the capture. A second call
            // does nothing until the frame is drawn again.
            if (_bmpCaptured != null)
            {
                Graphics g = Graphics.FromImage(_cachedImage);
                g.DrawImage(_bmpCaptured, 0, 0);
                _bmpCaptured.Dispose();
                _bmpCaptured = null;
                g.Dispose();
            }
        }

        // Get all overlapping maps
        private MultiPolygon GetOverlappingPolygons(Map map)
        {
            MultiPolygon overlappingPolyMpg = new MultiPolygon();

            // The new map may overlap polygons drawn after the imagemap is rendered.
            // Thus the cached image has copied these polygons smeared or blured.
            //  Filter all graphic elements following the map rectangle
        
            int iMapIndex = map.Page.GetElementIndex(map.Key);

            RECTANGLE mapRect = map.Rectangle;

            for (int i = iMapIndex + 1; i < map.Page.ElementCount; ++i)
            {
                LayoutElement lE = map.Page.Element(i);
                
                // Other maps are skipped.
                if (lE.Type == RgLayoutElementType.Map)
                    continue;
                
                if (lE.Type == RgLayoutElementType.Table)
                {
                    // A table's rectangle depends on the page, so it is taken for the map's page.
                    RECTANGLE tableRect = ((TableElement)lE).GetRectangle(map.Page);
                    RECTANGLE intersectRect = Tools.IntersectL(mapRect, tableRect);
                    // When the helper reports the intersection as valid and non-empty, the
                    // element's whole rectangle is added, not just the overlapping part.
                    if (intersectRect.IsValidLAndLargerThanZero())
                    {
                        Polygon overlappingPoly = new Polygon(tableRect);
                        overlappingPolyMpg.AddPolygon(overlappingPoly);
                    }
                }
                else
                {
                    RECTANGLE lERect = lE.Rectangle;
                    if (Tools.IntersectL(mapRect, lERect).IsValidLAndLargerThanZero())
                    {
                        Polygon overlappingPoly = new Polygon(lERect);
                        overlappingPolyMpg.AddPolygon(overlappingPoly);
                    }
                }
            }

            return overlappingPolyMpg;
        }

        // Get all overlapping rectangles, including NA and MapScale
        private RECTANGLE[] GetOverlappingPolygonRects(Map map)
        {
            // Reduces each overlapping polygon to its bounding box.
            MultiPolygon overlappingPolyMpg = GetOverlappingPolygons(map);
            Collection<RECTANGLE> overlappingPolyRects = new Collection<RECTANGLE>();

            for (int i = 0; i < overlappingPolyMpg.PolygonCount; ++i)
            {
                Polygon poly = overlappingPolyMpg.GetPolygon(i);
                // The box is recomputed first so that it matches the polygon's points.
                poly.UpdateBox();
                overlappingPolyRects.Add(poly.Box);
            }

            // The north arrow and map scale are added whenever they are visible on this map. Their
            // rectangles come from the stored fields, so they are current only after
            // UpdateNorthArrowAndMapScaleRects has run for this map.
            if (map.GetNorthArrow().Visible)
                overlappingPolyRects.Add(_NorthArrowRect);

            if (map.GetMapScale().Visible)
                overlappingPolyRects.Add(_MapScaleRect);

            // With nothing overlapping, the result is a zero-length array, not null.
            RECTANGLE[] retPoly = new RECTANGLE[overlappingPolyRects.Count];
            if (overlappingPolyRects.Count > 0)
                overlappingPolyRects.CopyTo(retPoly, 0);

            return retPoly;
        }

    }
}
