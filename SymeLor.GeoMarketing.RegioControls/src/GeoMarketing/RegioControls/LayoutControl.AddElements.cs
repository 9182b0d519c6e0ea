#pragma	warning	disable


using System;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;

using Microsoft.Win32;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Api;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;

using Application = System.Windows.Forms.Application;
using GeoMarketing = SymeLor.GeoMarketing;

namespace SymeLor.GeoMarketing.RegioControls
{
    public partial class LayoutControl : System.Windows.Forms.UserControl
    {
        /*------------------------------------------------------------------------*/
        private bool CanAddLayoutElementAt(Point pxlPoint)
        {
            // was in Overlay-Layer ?
            if (this.ActiveMap == null)
            {
                // With no active map the element goes on the page itself, so there is nothing to
                // check.
                return true;
            }//if

            // if no OverlayLayer is active (why ever...)
            // or the double click occured not over an overlay-layer element
            //  -> don't create new layout element
            if (this.ActiveMap.WorkLayer == null || this.ActiveMap.WorkLayer.Layer.Type != LayerType.Vector)
            {
                // On a map, layout elements can only be added to a vector work layer.
                return false;
            }//if

            // Only the out flag matters here; the geo point that comes back is not used.
            bool _IsInMap = false;
            Point geoPt;  // not needed, just for assignment !
            // was at a map part itself ?
            // if not, don't create a geo object (because it would not have a position inside a map part)
            geoPt = this.ActiveMap.LayoutToGeo(_DisplayContext.ToLayout(pxlPoint), out _IsInMap);
            // True only when the click lies inside a map part, because a geo object needs a
            // position inside one.
            return _IsInMap;
        }//meth


        /*------------------------------------------------------------------------*/
        private bool CanAddPolygonElementAt(Point pxlPoint)
        {
            // was in Overlay- or Base-Layer ?
            if (this.ActiveMap == null)
            {
                return true;
            }//if

            // if no Overlay- or Base-Layer is active (why ever...)
            // or the double click occured not over an overlay- or base-layer element
            //  -> don't create new layout element
            if (this.ActiveMap.WorkLayer == null)
            {
                return false;
            }//if
            // Polygons may go into polygon base layers or vector layers; all other layer types are
            // refused.
            if (this.ActiveMap.WorkLayer.Layer.Type != LayerType.Polygon && this.ActiveMap.WorkLayer.Layer.Type != LayerType.Vector)
            {
                return false;
            }//if

            // if dataset is a Polygon-base-layer (dataset is country-dataset) and country-layer is segmented
            //  -> don't create new geo object
            // because: it doesn't make any sense to add a new geo object here
            //  segmentation does only work with objects of one type
            //  and all other datasets (buildings, statistic and custom) are automatically segmented
            if (this.ActiveMap.WorkLayer.Layer.Type == LayerType.Polygon && this.ActiveMap.WorkLayer.Layer.IsSegmented)
            {
                return false;
            }//if

            bool _IsInMap = false;
            Point geoPt;  // not needed, just for assignment !
            // was at a map part itself ?
            // if not, don't create a geo object (because it would not have a position inside a map part)
            geoPt = this.ActiveMap.LayoutToGeo(_DisplayContext.ToLayout(pxlPoint), out _IsInMap);
            return _IsInMap;;
        }//meth

        /*------------------------------------------------------------------------*/
        private bool CanAddPolylineElementAt(Point pxlPoint)
        {
            // was in Overlay- or Base-Layer ?
            if (this.ActiveMap == null)
            {
                return true;
            }//if

            // if no Overlay- or Base-Layer is active (why ever...)
            // or the double click occured not over an overlay- or base-layer element
            //  -> don't create new layout element
            if (this.ActiveMap.WorkLayer == null)
            {
                return false;
            }//if
            // Polylines may go into line layers or vector layers only.
            if (this.ActiveMap.WorkLayer.Layer.Type != LayerType.Line && this.ActiveMap.WorkLayer.Layer.Type != LayerType.Vector)
            {
                return false;
            }//if

            bool _IsInMap = false;
            Point geoPt;  // not needed, just for assignment !
            // was at a map part itself ?
            // if not, don't create a geo object (because it would not have a position inside a map part)
            geoPt = this.ActiveMap.LayoutToGeo(_DisplayContext.ToLayout(pxlPoint), out _IsInMap);
            return _IsInMap;;
        }//meth

        /*------------------------------------------------------------------------*/
        private bool CanAddPointAt(Point pxlPoint)
        {
            // was in Point-Layer ? 
            if (this.ActiveMap == null)
            {
                // Unlike the other checks, a point is never placed at page level; it always needs
                // an active map.
                return false;
            }//if

            // if no Point-Layer is active (why ever...)
            // or the double click occured not over a point-layer element
            //  -> don't create new layout element
            if (this.ActiveMap.WorkLayer == null)
            {
                return false;
            }//if
            // Points can only be added to a point layer.
            if (this.ActiveMap.WorkLayer.Layer.Type != LayerType.Point)
            {
                return false;
            }//if

            // was at a map part itself ? 
            // if not, don't create a geo object (because it would not have a position inside a map part)
            bool _IsInMap = false;
            Point geoPt;  // not needed, just for assignment !
            geoPt = this.ActiveMap.LayoutToGeo(_DisplayContext.ToLayout(pxlPoint), out _IsInMap);
            return _IsInMap;
        }//meth
        /*------------------------------------------------------------------------*/




        /*------------------------------------------------------------------------*/
        private void AddRectangle(Point ClickPoint)
        {
            // keine Layout da -> raus
            if (this._Layout == null)
            {
                return;
            }//if

            // wurde nicht in Seite geklickt ? -> neue Layeout-Element auf den Seiten-Level

            if (this.ActiveMap == null)
            {
                // On the page the drag is limited to the layout rectangle and tracked in layout
                // coordinates.
                FeedbackTool fbtTool = new FeedbackTool(this._DisplayContext.LayoutRectangle, this._DisplayContext.LayoutRectangle, this._DisplayContext);
                fbtTool.SetRectangleChangeDelegates(this.FbtDel_TrackRectangleChanging, this.FbtDel_TrackRectangleChanged);

                // The track mode is set before GetRectangle runs the interactive drag, so the
                // rectangle-change delegates track with this mode.
                this._LayoutTrackType = LayoutTrackType.AddObject;

                // get Rectangle
                RECTANGLE rectangle;
                Boolean bForceSquare = false;

                // Holding Shift while starting the drag forces a square.
                if (SymeLor.GeoMarketing.Shared.Tools.IsShiftKeyDown())
                {
                    bForceSquare = true;
                }//if

                rectangle = fbtTool.GetRectangle(ClickPoint, this.pictLayout, bForceSquare);

                // A plain click or an empty drag gives no valid rectangle, and then nothing is
                // created.
                if (rectangle.IsValidLAndLargerThanZero())
                {
                    RectangleElement _NewRectElem = this.WorkingPage.AddRectangle(rectangle);
                    // Begin and End wrap the clear and select, so they take effect as one
                    // selection change.
                    this.BeginLayoutSelection();
                    this.ClearSelection();
                    this.SelectElement(_NewRectElem.Key, true);
                    this.EndLayoutSelection();
                    // Here the click type is reset only when an element was made, so after an
                    // empty drag the tool stays active.
                    this.ClickType = LayoutClickType.Select;
                }//if
            }
            else if (this.CanAddLayoutElementAt(this._DisplayContext.ToPixel(ClickPoint)))
            // else: wurde in eine Base Layer Karte geklickt -> neues Element im Overlay Layer auf den Karten-Level
            {
                // In a map the drag runs in projected coordinates, and the element is stored
                // together with the map projection.
                RectF llPage = this.ActiveMap.LayoutToProjected(this.ActiveMap.Rectangle);
                PointF llLayerPt = this.ActiveMap.LayoutToProjected(ClickPoint);
                FeedbackTool fbtTool = new FeedbackTool(llPage, this.ActiveDisplayMap);
                // Here the drag is not bound to the map rectangle.
                fbtTool.UseLimitRectangle = false;      // limiting the rectangle producd often wrong results;
                fbtTool.SetCheckMousePositionDelegate(this.FbtDel_CheckMousePosition_SetCursor, MyResources.Cursors.AddRectangle);


                // get Rectangle
                RectF page;
                Boolean bForceSquare = false;

                if (SymeLor.GeoMarketing.Shared.Tools.IsShiftKeyDown())
                {
                    bForceSquare = true;
                }//if

                page = fbtTool.GetRectangle(llLayerPt, this.pictLayout, bForceSquare);

                if (page.IsValidLAndLargerThanZero())
                {
                    LayoutElement _NewRectElem = this.ActiveMap.WorkLayer.Layer.AddRectangle(page, this.ActiveMap.Projection);
                    // select just the new element
                    this.ActiveMap.WorkLayer.Layer.BeginSelection();
                    this.ActiveMap.WorkLayer.Layer.SelectAll(false);
                    // Selection on a layer goes by IndexOnPage, not by the element key as on the
                    // page.
                    this.ActiveMap.WorkLayer.Layer.SelectObject(_NewRectElem.IndexOnPage, true);
                    this.ActiveMap.WorkLayer.Layer.EndSelection();
                    this.ClickType = LayoutClickType.Select;
                }//if
            }//if
        }//meth


        /*------------------------------------------------------------------------*/
        private void AddLegend(Point ClickPoint, Map map)
        // Einfügen einer Kartenlegende durch den Benutzer auf der Seite
        {
            // keine Layout da -> raus
            if (this._Layout == null)
            {
                return;
            }//if

            // Check input parameters
            if (map == null)
            {
                return;
            }//if

            // The drag is limited to the page, as for a map or a chart: in the map view the shown map is wider than the page.
            FeedbackTool fbtTool = new FeedbackTool(new RECTANGLE(0, this.WorkingPage.Section.Size.Height, this.WorkingPage.Section.Size.Width, 0), this._DisplayContext.LayoutRectangle, this._DisplayContext);
            fbtTool.SetRectangleChangeDelegates(this.FbtDel_TrackRectangleChanging, this.FbtDel_TrackRectangleChanged);

            this._LayoutTrackType = LayoutTrackType.AddObject;


            // get Rectangle
            RECTANGLE rectangle;
            Boolean bForceSquare = false;

            if (SymeLor.GeoMarketing.Shared.Tools.IsShiftKeyDown())
            {
                bForceSquare = true;
            }//if

            rectangle = fbtTool.GetRectangle(ClickPoint, this.pictLayout, bForceSquare);

            if (rectangle.IsValidLAndLargerThanZero())
            {
                MapLegendElement NewLayoutElement = map.CreateLegend(rectangle);
                // The GUI context is told about the new legend so it can react to it.
                _GuiContext.LegendInserted(NewLayoutElement);
                this.ClickType = LayoutClickType.Select;
            }//if
        }//meth


        /*------------------------------------------------------------------------*/
        private void AddChart(Point ClickPoint, Action<RECTANGLE> inserted)
        // Einfügen eines neuen Diagrammes (Inhaltsverzeichnisses, Maßstabs, Nordpfeils) durch den Benutzer auf der Seite
        {
            // keine Layout da -> raus
            if (this._Layout == null)
            {
                return;
            }//if

            // The drag is limited to the page: in the map view the shown map is wider than the page.
            FeedbackTool fbtTool = new FeedbackTool(new RECTANGLE(0, this.WorkingPage.Section.Size.Height, this.WorkingPage.Section.Size.Width, 0), this._DisplayContext.LayoutRectangle, this._DisplayContext);
            fbtTool.SetRectangleChangeDelegates(this.FbtDel_TrackRectangleChanging, this.FbtDel_TrackRectangleChanged);

            this._LayoutTrackType = LayoutTrackType.AddObject;

            // get Rectangle
            RECTANGLE rectangle;
            Boolean bForceSquare = false;

            if (SymeLor.GeoMarketing.Shared.Tools.IsShiftKeyDown())
            {
                bForceSquare = true;
            }//if

            rectangle = fbtTool.GetRectangle(ClickPoint, this.pictLayout, bForceSquare);

            if (rectangle.IsValidLAndLargerThanZero())
            {
                // The element itself is made by the GUI context from the dragged rectangle.
                inserted(rectangle);
            }//if

            // The click type is reset even when no element was made.
            this.ClickType = LayoutClickType.Select;
        }//meth


        /*------------------------------------------------------------------------*/
        private void AddText(Point ClickPoint)
        // Einfügen einer neuen Textbox auf der Seite par Mausklick
        {
            // keine Layout da -> raus
            if (this._Layout == null)
            {
                return;
            }//if

            GeoMarketing.Api.RgFont _Font = new GeoMarketing.Api.RgFont();
            // This 12-point size is only a starting value; both branches that create a text
            // element replace it with a size taken from the dragged height.
            _Font.Size = 12;
            GeoMarketing.Api.RgPen _Pen = new GeoMarketing.Api.RgPen();
            // A transparent pen gives the new text box no visible border.
            _Pen.Color = Color.Transparent;

            if (this.ActiveMap == null)
            {
                FeedbackTool fbtTool = new FeedbackTool(this._DisplayContext.LayoutRectangle, this._DisplayContext.LayoutRectangle, this._DisplayContext);
                fbtTool.SetRectangleChangeDelegates(this.FbtDel_TrackRectangleChanging, this.FbtDel_TrackRectangleChanged);

                this._LayoutTrackType = LayoutTrackType.AddObject;

                // get Rectangle
                RECTANGLE rectangle;
                Boolean bForceSquare = false;

                if (SymeLor.GeoMarketing.Shared.Tools.IsShiftKeyDown())
                {
                    bForceSquare = true;
                }//if

                rectangle = fbtTool.GetRectangle(ClickPoint, this.pictLayout, bForceSquare);

                if (rectangle.IsValidLAndLargerThanZero())
                {
                    // The font size follows the dragged box height less 600 layout units, so the
                    // text roughly fills the box. A box 600 layout units high or lower gives zero
                    // or less, and the next line lifts that to 6 points.
                    _Font.Size = (float)UnitConverter.LayoutUnitsToPoint(rectangle.AbsHeight - 600);
                    _Font.Size = Math.Max(6, _Font.Size);
                    // The text element is added inside a layout transaction.
                    this._Layout.StartTransaction("TA_AddTextElement");
                    try
                    {
                        TextElement _ModifyingElem;
                        if (this._AutoText == null)
                        {
                            _ModifyingElem = this.WorkingPage.AddText(rectangle, "", _Font);
                        }
                        else
                        {
                            _ModifyingElem = this.WorkingPage.AddText(rectangle, this._AutoText, _Font);
                        }//if
                        _ModifyingElem.Pen = _Pen;
                        // The auto text is used for one text box only and is cleared once that box
                        // exists, so the next text box starts empty.
                        _AutoText = null;
                        this.ClearSelection();
                        // The selection is cleared before editing starts, so only the new box is
                        // in focus.
                        this.EditTextbox(_ModifyingElem, null);
                        this._Layout.CommitTransaction();
                    }
                    catch (Exception e)
                    {
                        this._Layout.RollbackTransaction();
                        CommonThings.HandleUnexpectedException(this, e);
                    }//try
                }//if
            }
            else if (this.CanAddLayoutElementAt(this._DisplayContext.ToPixel(ClickPoint)))
            // else: wurde in eine Base Layer Karte geklickt -> neues Element im Overlay Layer auf den Karten-Level
            {
                RectF llPage = this.ActiveMap.LayoutToProjected(this.ActiveMap.Rectangle);
                PointF llLayerPt = this.ActiveMap.LayoutToProjected(ClickPoint);
                FeedbackTool fbtTool = new FeedbackTool(llPage, this.ActiveDisplayMap);
                fbtTool.UseLimitRectangle = false;
                fbtTool.SetCheckMousePositionDelegate(this.FbtDel_CheckMousePosition_SetCursor, MyResources.Cursors.AddText);

                // get Rectangle
                RectF rectangle;
                Boolean bForceSquare = false;

                if (SymeLor.GeoMarketing.Shared.Tools.IsShiftKeyDown())
                {
                    bForceSquare = true;
                }//if

                rectangle = fbtTool.GetRectangle(llLayerPt, this.pictLayout, bForceSquare);

                if (rectangle.IsValidLAndLargerThanZero())
                {
                    TextElement _ModifyingElem;
                    // The map branch measures the box in projected units, so the height is turned
                    // back into layout units first; the same minus-600 rule and 6-point floor then
                    // apply as on the page.
                    double _Size = this.ActiveMap.ProjectedToLayout(rectangle.AbsHeight);
                    _Font.Size = (float)UnitConverter.LayoutUnitsToPoint(_Size - 600);
                    _Font.Size = Math.Max(6, _Font.Size);

                    if (this._AutoText == null)
                    {
                        _ModifyingElem = this.ActiveMap.WorkLayer.Layer.AddText(rectangle, this.ActiveMap.Projection, "", _Font);
                    }
                    else
                    {
                        _ModifyingElem = this.ActiveMap.WorkLayer.Layer.AddText(rectangle, this.ActiveMap.Projection, this._AutoText, _Font);
                        // Cleared only when it was used; when it is null there is nothing to
                        // reset.
                        _AutoText = null;
                    }//if
                    // On a map layer the pen is set as an individual presentation keyed by the
                    // element, not on the element itself as on the page.
                    this.ActiveMap.WorkLayer.Presentations.Individual.SetPen(_ModifyingElem.Key, _Pen, AttributeUpdateType.All );
                    this.ActiveMap.WorkLayer.Layer.SelectAll(false);
                    // Passing the work layer lets the text editor work on the map-level element
                    // instead of a page element.
                    this.EditTextbox(_ModifyingElem, this.ActiveMap.WorkLayer);

                }//if
            }//if

            this.ClickType = LayoutClickType.Select;
        }//meth


        /*------------------------------------------------------------------------*/
        private void AddMap(Point ClickPoint)
        // Einfügen einer neuen Karte durch den Benutzer auf der Seite
        {
            // keine Layout da -> raus
            if (this._Layout == null)
            {
                return;
            }//if

            // The drag is limited to the page: in the map view the shown map is wider than the page.
            FeedbackTool fbtTool = new FeedbackTool(new RECTANGLE(0, this.WorkingPage.Section.Size.Height, this.WorkingPage.Section.Size.Width, 0), this._DisplayContext.LayoutRectangle, this._DisplayContext);
            fbtTool.SetRectangleChangeDelegates(this.FbtDel_TrackRectangleChanging, this.FbtDel_TrackRectangleChanged);

            this._LayoutTrackType = LayoutTrackType.AddObject;

            // get Rectangle
            RECTANGLE rectangle;
            Boolean bForceSquare = false;

            if (SymeLor.GeoMarketing.Shared.Tools.IsShiftKeyDown())
            {
                bForceSquare = true;
            }//if

            rectangle = fbtTool.GetRectangle(ClickPoint, this.pictLayout, bForceSquare);

            if (rectangle.IsValidLAndLargerThanZero())
            {
                // The new map is created with no names array.
                GeoMarketing.Api.Map _NewMap = this.WorkingPage.AddMap(rectangle, (string[])null);
                this.ClearSelection();
                // The new map becomes the active map, so later clicks place elements inside it.
                this.ActiveMap = _NewMap;
            }//if

            this.ClickType = LayoutClickType.Select;
        }//meth


        /*------------------------------------------------------------------------*/
        private void AddPolygon(Point ClickPointL)
        // Einfügen einer neuen Polygon durch den Benutzer auf der Seite
        {
            // keine Layout da -> raus
            if (this._Layout == null)
            {
                return;
            }//if

            try
            {
                // wurde nicht in Seite geklickt ? -> neue Polygonelement auf den Seiten-Level
                if (this.ActiveMap == null)
                {
                    // Page-level polygons are kept in layout coordinates, exactly as the feedback
                    // tool returns them.
                    FeedbackTool fbtTool = new FeedbackTool(this._DisplayContext.LayoutRectangle, this._DisplayContext.LayoutRectangle, this._DisplayContext);

                    // get Polygon
                    Point[] rectangle;
                    rectangle = fbtTool.GetPolygon(ClickPointL, this.pictLayout);
                    // A null result means the drawing was cancelled or not completed, and nothing
                    // is added.
                    if (rectangle != null)
                    {
                        PolygonElement _NewRectElem = this.WorkingPage.AddPolygon(rectangle);
                        this.BeginLayoutSelection();
                        this.ClearSelection();
                        this.SelectElement(_NewRectElem.Key, true);
                        this.EndLayoutSelection();
                    }//if
                }
                else if (this.CanAddPolygonElementAt(this._DisplayContext.ToPixel(ClickPointL)))
                // wurde in eine Base Layer Karte geklickt -> neues Element im Overlay Layer auf den Karten-Level
                {
                    Layer _Layer = this.ActiveMap.WorkLayer.Layer;

                    if (_Layer.Type == LayerType.Vector)
                    {
                        RectF llPage = this.ActiveMap.LayoutToProjected(this.ActiveMap.Rectangle);
                        PointF llLayerPt = this.ActiveMap.LayoutToProjected(ClickPointL);
                        FeedbackTool fbtTool = new FeedbackTool(llPage, this.ActiveDisplayMap);
                        fbtTool.UseLimitRectangle = false;      // limiting the rectangle producd often wrong results;
                        fbtTool.SetCheckMousePositionDelegate(this.FbtDel_CheckMousePosition_SetCursor, MyResources.Cursors.AddPolygon);

                        // get Polygon
                        PointF[] polygon;
                        polygon = fbtTool.GetPolygon(llLayerPt, this.pictLayout);

                        if (polygon != null)
                        {
                            LayoutElement _NewElem = _Layer.AddPolygon(polygon, this.ActiveMap.Projection);
                            // select just the new element
                            _Layer.BeginSelection();
                            _Layer.SelectAll(false);
                            _Layer.SelectObject(_NewElem.IndexOnPage, true);
                            _Layer.EndSelection();
                        }//if
                    }
                    else if (_Layer.Type == LayerType.Polygon && !_Layer.IsSegmented && _Layer.IsBaseLayer )
                    {
                        string newID = "";
                        Point[][] newPolygons = null;
                        bool done = false;

                        RectF page = this.ActiveMap.LayoutToProjected(this.ActiveMap.Rectangle);
                        PointF pagePoint = this.ActiveMap.LayoutToProjected(ClickPointL);
                        FeedbackTool feedback = new FeedbackTool(page, page, this.ActiveDisplayMap);
                        // For a new geo object the drawing is held inside the map rectangle.
                        feedback.UseLimitRectangle = true;      // correct in this case
                        feedback.SetCheckMousePositionDelegate(this.FbtDel_CheckMousePosition_SetCursor, MyResources.Cursors.AddPolygon);

                        PointF[] feedbackPolygon;
                        feedbackPolygon = feedback.GetPolygon(pagePoint, this.pictLayout);

                        if (feedbackPolygon != null)
                        {
                            newID = QueryIdForNewObject(Strings.Get("DlgGetId_NewAreaLabel"), _Layer, CheckIdType.MustNotExist);
                            // An empty ID means the dialog was cancelled, so no object is created.
                            if (newID != "")
                            {
                                // The geo object has one part whose vertices are unprojected from
                                // map projection to geo coordinates.
                                newPolygons = new Point[1][];
                                newPolygons[0] = new Point[feedbackPolygon.Length];
                                for (int i = 0; i < feedbackPolygon.Length; i++)
                                {
                                    newPolygons[0][i] = this.ActiveMap.Projection.Unproject(feedbackPolygon[i]);
                                }//for

                                done = true;
                            }//if
                        }//if

                        if ( done )
                        {
                            // Adding the object and writing its ID happen in one layer
                            // transaction, so both are grouped together.
                            _Layer.StartTransaction("TA_Layer_NewGeoObject");
                            try
                            {
                                // Add
                                int newIndex = _Layer.AddGeoObject(newPolygons);

                                // Set Value
                                int IDColIndex = _Layer.IdColumnIndex;
                                // The ID goes into the layer's ID column of the new row.
                                _Layer.SetValue(newIndex, IDColIndex, newID);
                                _Layer.CommitTransaction();
                            }
                            catch (Exception e)
                            {
                                _Layer.RollbackTransaction();
                                throw e;
                            }//try
                        }//if
                    }//if
                }//if
            }
            catch (Exception e)
            {
                // Any failure while adding is reported here, and the click type is reset
                // afterwards anyway.
                CommonThings.HandleUnexpectedException(this, e);
            }//try

            this.ClickType = LayoutClickType.Select;
        }//meth


        /*------------------------------------------------------------------------*/
        private void AddPolyline(Point ClickPointL)
        // Einfügen einer neuen Polylinie durch den Benutzer auf der Seite
        {
            // keine Layout da -> raus
            if (this._Layout == null)
            {
                return;
            }//if

            try
            {
                // wurde nicht in Seite geklickt ? -> neue Polylinienelement auf den Seiten-Level
                if (this.ActiveMap == null)
                {
                    FeedbackTool fbtTool = new FeedbackTool(this._DisplayContext.LayoutRectangle, this._DisplayContext.LayoutRectangle, this._DisplayContext);

                    // get Polyline
                    Point[] newPoints;
                    // Page-level polylines stay in layout coordinates.
                    newPoints = fbtTool.GetPolyline(ClickPointL, this.pictLayout, 0);
                    if (newPoints != null)
                    {
                        PolylineElement _NewRectElem = this.WorkingPage.AddPolyline(newPoints);
                        this.BeginLayoutSelection();
                        this.ClearSelection();
                        this.SelectElement(_NewRectElem.Key, true);
                        this.EndLayoutSelection();
                    }//if
                }
                else if (this.CanAddPolylineElementAt(this._DisplayContext.ToPixel(ClickPointL)))
                // wurde in eine Vector Layer Karte geklickt -> neues Element im Vector Layer auf den Karten-Level
                {
                    Layer _Layer = this.ActiveMap.WorkLayer.Layer;
                    if (_Layer.Type == LayerType.Vector)
                    {
                        RectF llPage = this.ActiveMap.LayoutToProjected(this.ActiveMap.Rectangle);
                        PointF llLayerPt = this.ActiveMap.LayoutToProjected(ClickPointL);
                        FeedbackTool fbtTool = new FeedbackTool(llPage, this.ActiveDisplayMap);
                        fbtTool.UseLimitRectangle = false;      // limiting the rectangle producd often wrong results;
                        fbtTool.SetCheckMousePositionDelegate(this.FbtDel_CheckMousePosition_SetCursor, MyResources.Cursors.AddPolyline);

                        // get Polyline
                        PointF[] polyline;
                        polyline = fbtTool.GetPolyline(llLayerPt, this.pictLayout, 0);

                        if (polyline != null)
                        {
                            LayoutElement _NewElem = _Layer.AddPolyline(polyline, this.ActiveMap.Projection);
                            // select just the new element
                            _Layer.BeginSelection();
                            _Layer.SelectAll(false);
                            _Layer.SelectObject(_NewElem.IndexOnPage, true);
                            _Layer.EndSelection();
                        }//if
                    }
                    else if (_Layer.Type == LayerType.Line )
                    {
                        string newID = "";
                        Point[][] newPoints = null;
                        bool done = false;

                        RectF page = this.ActiveMap.LayoutToProjected(this.ActiveMap.Rectangle);
                        PointF pagePoint = this.ActiveMap.LayoutToProjected(ClickPointL);
                        FeedbackTool feedback = new FeedbackTool(page, page, this.ActiveDisplayMap);
                        feedback.UseLimitRectangle = true;      // correct in this case
                        feedback.SetCheckMousePositionDelegate(this.FbtDel_CheckMousePosition_SetCursor, MyResources.Cursors.AddPolyline);

                        PointF[] feedbackLine;
                        feedbackLine = feedback.GetPolyline(pagePoint, this.pictLayout, 0 );

                        if (feedbackLine != null)
                        {
                            // An empty answer from the ID dialog cancels the new line.
                            newID = QueryIdForNewObject(Strings.Get("DlgGetId_NewLineLabel"), _Layer, CheckIdType.MustNotExist);
                            if (newID != "")
                            {
                                // The line is stored as one part of unprojected geo points.
                                newPoints = new Point[1][];
                                newPoints[0] = new Point[feedbackLine.Length];
                                for (int i = 0; i < feedbackLine.Length; i++)
                                {
                                    newPoints[0][i] = this.ActiveMap.Projection.Unproject(feedbackLine[i]);
                                }//for

                                done = true;
                            }//if
                        }//if

                        if (done)
                        {
                            // Adding the line and setting its ID are grouped in one layer
                            // transaction.
                            _Layer.StartTransaction("TA_Layer_NewGeoObject");
                            try
                            {
                                // Add
                                int newIndex = _Layer.AddGeoObject(newPoints);

                                // Set Value
                                int IDColIndex = _Layer.IdColumnIndex;
                                _Layer.SetValue(newIndex, IDColIndex, newID);
                                _Layer.CommitTransaction();
                            }
                            catch (Exception e)
                            {
                                _Layer.RollbackTransaction();
                                throw e;
                            }//try
                        }//if
                    }//if
                }//if
            }
            catch (Exception e)
            {
                CommonThings.HandleUnexpectedException(this, e);
            }//try

            this.ClickType = LayoutClickType.Select;
        }//meth


        /*------------------------------------------------------------------------*/
        private void AddPoint(Point ClickPointL)
        // Einfügen einer neuen Punkt-Geoobjektes durch den Benutzer auf der Seite
        {
            try
            {
                // init result
                string newID = "";
                bool inOverlay = false;
                Point[][] newPoints = null;
                bool done = false;

                // Validate input parameters, not required, checked allreadey in call
                if ((this.ActiveMap == null) || (this.ActiveMap.WorkLayer == null) || (this.ActiveMap.WorkLayer.Layer.Type != LayerType.Point))
                {
                    return;
                }// if

                // get active layer
                Layer _Layer = this.ActiveMap.WorkLayer.Layer;

                // calculat geo position of new object
                Point ptGeo = this.ActiveMap.LayoutToGeo(ClickPointL, out inOverlay);
                if (inOverlay)
                {
                    // Without an ID entered, no point object is added.
                    newID = QueryIdForNewObject(Strings.Get("DlgGetId_NewPointLabel"), _Layer, CheckIdType.MustNotExist);
                    if (newID != "")
                    {
                        newPoints = new Point[1][];
                        // A point object is one part holding a single geo coordinate.
                        newPoints[0] = new Point[1];
                        newPoints[0][0] = ptGeo;

                        done = true;
                    }//if
                }//if

                if (done)
                {
                    // Adding the point and writing its ID are done in one layer transaction.
                    _Layer.StartTransaction("TA_Layer_NewGeoObject");
                    try
                    {
                        // Add
                        int newIndex = _Layer.AddGeoObject(newPoints);

                        // Set Value
                        int IDColIndex = _Layer.IdColumnIndex;
                        _Layer.SetValue(newIndex, IDColIndex, newID);
                        _Layer.CommitTransaction();
                    }
                    catch (Exception e)
                    {
                        _Layer.RollbackTransaction();
                        throw e;
                    }//try
                }//if
            }
            catch (Exception e)
            {
                // Unlike the other add methods, the click type is not reset here, so the point
                // tool stays active for further clicks.
                CommonThings.HandleUnexpectedException(this, e);
            }//try
        }//meth
        /*------------------------------------------------------------------------*/
        /*------------------------------------------------------------------------*/
    }//class
}//namespace
