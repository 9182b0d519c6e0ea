/*
 * Implements mouse-driven editing in the layout control: moving and resizing the selected objects,
 * either layout page elements or objects of a map layer, and inserting, deleting or dragging
 * single vertices of polygon and polyline shapes. Each interactive path builds a FeedbackTool over
 * the area concerned, sets _LayoutTrackType and lets the tool run the drag on pictLayout, which
 * returns a shift or stretch vector; only a nonzero vector changes the model. Page elements are
 * edited in layout coordinates. Map layer objects are converted to projected or layout coordinates
 * for the feedback and then stored through the layer with its projection or in geo coordinates.
 * Stretching page elements runs inside a layout transaction and also scales fonts when the Ctrl
 * key is held.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.RegioControls
{
    #region LayoutControl

    public partial class LayoutControl : UserControl
    {
        #region Shift and Stretch Tools

        /// <summary>
        /// Moves the selected objects of a map layer by a mouse drag. The feedback runs in the
        /// map's projected coordinates, so the map rectangle and the click point are both converted
        /// with LayoutToProjected before the tool is built, and the resulting vector is applied
        /// together with the map's projection. OnlyClicked reports a drag that ended with no
        /// movement and was not cancelled, so the caller can treat it as a plain click.
        /// </summary>
        private void ShiftSelectedObjects(Point ClickPoint, MapLayer objectLayer, out bool OnlyClicked)
        {
            // Assigned before the early return so the out parameter is false on every path,
            // including when there is no layout.
            OnlyClicked = false;
            if (_Layout == null) return;
            pictLayout.Cursor = MyResources.Cursors.Move;
            // Captured before tracking and passed to ShiftObjectLayerElements, because the shift
            // vector is given in this projection's units.
            Projection tmpProjection = objectLayer.Map.Projection;
            // Create a FeedBackTool
            RectF boundingBoxP = objectLayer.Map.LayoutToProjected(objectLayer.Map.Rectangle);
            PointF clickPointP = objectLayer.Map.LayoutToProjected(ClickPoint);
            FeedbackTool coordFeedTool = new FeedbackTool(boundingBoxP, GetDisplayMap(objectLayer.Map));
            coordFeedTool.SetRectangleChangeDelegates(FbtDel_TrackRectangleChanging, FbtDel_TrackRectangleChanged);
            coordFeedTool.UseLimitRectangle = false;
            coordFeedTool.SetCheckMousePositionAndBoxDelegate(FbtDel_CheckMousePositionAndBox_SetCursor
                , MyResources.Cursors.Move);
            // Set before Shift starts, so the tracking mode is in effect for the whole drag.
            _LayoutTrackType = LayoutTrackType.ShiftObjects;
            // Calculate using normal Feedback
            MultiPolygonF multiPolys = GetPolygonsOfSelectedObjects(objectLayer);
            // The polygons of the selected objects are handed to the tool as the shape it moves on
            // screen while the user drags; the returned vector is the total displacement in
            // projected units.
            VectorF shiftVector = coordFeedTool.Shift(clickPointP, pictLayout, multiPolys);

            // A zero vector leaves the layer untouched, so a click without movement never rewrites
            // the objects.
            if (shiftVector.x != 0 || shiftVector.y != 0)
                objectLayer.Layer.ShiftObjectLayerElements(objectLayer.Layer.SelectedKeys,
                    shiftVector, tmpProjection);
            pictLayout.Cursor = MyResources.Cursors.CanMove;
            // Example: the mouse is released where it was pressed, the vector is (0, 0) and the
            // tool was not cancelled, so OnlyClicked is true; a cancelled drag or any nonzero
            // shift gives false.
            OnlyClicked = !coordFeedTool.Cancelled && shiftVector.x == 0 && shiftVector.y == 0;
        } // ShiftSelectedObjects


        /// <summary>
        /// Resizes the selected layout page elements by dragging the handle given by st. The raw
        /// vector from the feedback is clamped to the limits that Tools.GetStretchLimits derives
        /// from the elements' common bounding box and the page, and is then applied in a single
        /// transaction.
        /// </summary>
        private void StretchSelectedObjects(Point ClickPoint, StretchType st)
        {
            if (_Layout == null) return;
            // Read once when the drag starts and used for the feedback, the limits and the final
            // stretch alike, so all three agree on proportional mode.
            bool Proportional = Tools.IsShiftKeyDown();
 
            MultiPolygon multipolyLayout = null; 
            MultiPolygon[] polysLayout3D = null;

            // Create a FeedBackTool
            FeedbackTool coordFeedTool = new FeedbackTool(_DisplayContext.LayoutRectangle,
                _DisplayContext.LayoutRectangle, _DisplayContext);
            coordFeedTool.SetRectangleChangeDelegates(FbtDel_TrackRectangleChanging, FbtDel_TrackRectangleChanged);
            _LayoutTrackType   = LayoutTrackType.StretchObjects;
            // Calculate using normal Feedback
            GetPolygonsOfSelectedObjects(out multipolyLayout, out polysLayout3D);
            Vector stretchVector = coordFeedTool.Stretch(ClickPoint, pictLayout, st, Proportional, multipolyLayout, polysLayout3D, 0);
            var Keys = GetKeysOfSelectedObjects();
            var stretchVectorCheck = stretchVector;
            Vector MinExpansionPossible;
            Vector MaxExpansionPossible;
            RECTANGLE boundingBoxElements = WorkingPage.GetBoundingBox(Keys);
            // The page rectangle is built with Top = Section.Height and Bottom = 0, the same
            // Top-above-Bottom order that StretchElementFonts relies on when it takes Top - Bottom
            // as a height.
            RECTANGLE boundingBoxLayout = new RECTANGLE(0, WorkingPage.Section.Height, WorkingPage.Section.Width, 0);
            Tools.GetStretchLimits(boundingBoxElements, boundingBoxLayout, st, Proportional,
                                   out MinExpansionPossible, out MaxExpansionPossible);
            // Each component is clamped into [Min, Max]. Example: a drag of x = 250 with Max.x =
            // 120 becomes 120, and x = -100 with Min.x = -80 becomes -80. Because Min is applied
            // first and Max last, Max wins if the two limits cross.
            stretchVectorCheck.x = Math.Max(stretchVectorCheck.x, MinExpansionPossible.x);
            stretchVectorCheck.x = Math.Min(stretchVectorCheck.x, MaxExpansionPossible.x);
            stretchVectorCheck.y = Math.Max(stretchVectorCheck.y, MinExpansionPossible.y);
            stretchVectorCheck.y = Math.Min(stretchVectorCheck.y, MaxExpansionPossible.y);
            // When clamping reduces the vector to zero, no transaction is opened and nothing
            // changes.
            if (stretchVectorCheck.x != 0 || stretchVectorCheck.y != 0)
            {
                _Layout.StartTransaction("TA_Layout_ChangeElementRectangle");
                try
                {
                    _LayoutTrackType = LayoutTrackType.ShiftObjects; // HACK: otherwise paint of BBox flickers because of (multiple) painting
                    // Fonts are scaled before StretchElements because StretchElementFonts uses
                    // each element's current Rectangle as the base for its factor; after
                    // StretchElements that rectangle would already be resized and the factor would
                    // be wrong.
                    if (Tools.IsControlKeyDown())
                        StretchElementFonts(Keys, st, stretchVectorCheck, Proportional);
                    WorkingPage.StretchElements(Keys, stretchVectorCheck, (LayoutElementStretchType)st, Proportional);
                    _Layout.CommitTransaction();
                }
                catch (Exception e)
                {
                   // Rolling back undoes the font changes and the element changes together. The
                   // exception is reported here and not rethrown.
                   _Layout.RollbackTransaction();
                   CommonThings.HandleUnexpectedException(this, e);
                }
            }
        } // StretchSelectedObjects


        /// <summary>
        /// Map layer variant of the stretch. As in ShiftSelectedObjects, the feedback runs in
        /// projected coordinates with no limit rectangle. No clamping step follows, and the vector
        /// from the tool is passed on together with the map's projection.
        /// </summary>
        private void StretchSelectedObjects(Point ClickPoint, StretchType st, MapLayer objectLayer)
        {
            if (_Layout == null) return;
            bool Proportional = Tools.IsShiftKeyDown();
            Tools.IsControlKeyDown();

            MultiPolygonF multipolyLayout = null;
            MultiPolygonF[] polysLayout3D = null;

            Projection tmpProjection = objectLayer.Map.Projection;
            // Create a FeedBackTool
            RectF boundingBoxMap = objectLayer.Map.LayoutToProjected(objectLayer.Map.Rectangle);
            PointF pointInMap = objectLayer.Map.LayoutToProjected(ClickPoint);
            FeedbackTool coordFeedTool = new FeedbackTool(boundingBoxMap, GetDisplayMap(objectLayer.Map));
            coordFeedTool.SetRectangleChangeDelegates(FbtDel_TrackRectangleChanging, FbtDel_TrackRectangleChanged);
            coordFeedTool.UseLimitRectangle = false;
            _LayoutTrackType = LayoutTrackType.StretchObjects;
            // Calculate using normal Feedback
            GetPolygonsOfSelectedObjects(objectLayer, out multipolyLayout, out polysLayout3D);
            VectorF stretchVector = coordFeedTool.Stretch(pointInMap, pictLayout, st, Proportional, multipolyLayout, polysLayout3D, 0.001f);
            // The keys come from the layer's own selection, not from the page selection used by
            // the other overload.
            int[] Keys = objectLayer.Layer.SelectedKeys;
            VectorF stretchVectorCheck = stretchVector;
            // Only a nonzero vector reaches StretchObjectLayerElements, so a click leaves the
            // objects untouched.
            if ((stretchVectorCheck.x != 0) || (stretchVectorCheck.y != 0))
                objectLayer.Layer.StretchObjectLayerElements(Keys,
                    stretchVector, (LayoutElementStretchType)st, Proportional, tmpProjection);
        } // StretchSelectedObjects

        /// <summary>
        /// Scales the fonts of every selected page element by the height change that the stretch
        /// causes. Keys that are not found and background elements are skipped, and each element
        /// uses its own rectangle as the reference.
        /// </summary>
        private void StretchElementFonts(int[] ElementKeys, StretchType st, Vector v,
            bool Proportional)
        {
            for (int i = 0; i < ElementKeys.Length; i++)
            {
                LayoutElement SelectedElement = WorkingPage.SearchElement(ElementKeys[i]);
                if (SelectedElement != null && SelectedElement.Type != RgLayoutElementType.BACKGROUND)
                    StretchElementFonts(SelectedElement, st, v, Proportional, SelectedElement.Rectangle);
            }
        } //StretchElementFonts

        /// <summary>
        /// Groups recurse with stretchRectangle unchanged, so every member of a group, at any
        /// depth, scales by the group's height ratio rather than its own. Only legend, text and map
        /// legend elements carry fonts that are changed here.
        /// </summary>
        private void StretchElementFonts(LayoutElement element, StretchType st, Vector v,
            bool Proportional, RECTANGLE stretchRectangle)
        {
            if (element.Type == RgLayoutElementType.GROUP)
            {
                GroupElement groupElement = (GroupElement)element;
                for (int j = 0; j < groupElement.ElementCount; j++)
                    StretchElementFonts(groupElement.Element(j), st, v, Proportional, stretchRectangle);
            }
            if (element.Type == RgLayoutElementType.LEGEND ||
                element.Type == RgLayoutElementType.TEXT ||
                element.Type == RgLayoutElementType.MAP_LEGEND)
            {
                // The reference rectangle is turned into a polygon, stretched by the same handle,
                // vector and proportional flag, and its bounding box is taken. This gives the
                // rectangle the stretch would produce.
                Point[] Poly = new Point[5];
                Tools.RectangleToPolygon(stretchRectangle, Poly);
                Tools.StretchPolygon(st, v, Poly, stretchRectangle, Proportional, 300f);
                RECTANGLE newRectangle = Tools.CalcBoxL(Poly);
                // Only the vertical ratio counts, so a purely horizontal stretch keeps the font
                // sizes. Example: height 2000 stretched to 3000 gives 1.5, and a 12-point font
                // becomes 18; shrinking to 500 gives 0.25, and a 2-point font would become 0.5 but
                // is raised to the minimum of 1.
                float Faktor = ((float)(newRectangle.Top - newRectangle.Bottom)) /
                               ((float)(stretchRectangle.Top - stretchRectangle.Bottom));

                if (element.Type == RgLayoutElementType.LEGEND)
                {
                    LegendElement legendElement = (LegendElement)element;
                    // The array is read, each size is changed, and the array is assigned back
                    // through the Fonts property so the element takes the new sizes. The text and
                    // map legend branches follow the same get, change, set pattern.
                    RgFont[] arrayFont = legendElement.Fonts;
                    for (int i = 0; i < arrayFont.Length; i++)
                        arrayFont[i].Size = Math.Max(1, Faktor*arrayFont[i].Size);
                    legendElement.Fonts = arrayFont;
                }

                if (element.Type == RgLayoutElementType.TEXT)
                {
                    TextElement textElement = (TextElement)element;
                    RgFont font = textElement.Font;
                    font.Size = Math.Max(1, Faktor*font.Size);
                    textElement.Font = font;
                }

                if (element.Type == RgLayoutElementType.MAP_LEGEND)
                {
                    // A map legend has four separate fonts (three heading levels and the normal
                    // font), and each is scaled with the same factor and minimum.
                    RgFont font = null;

                    // H1
                    font = ((MapLegendElement) element).GetHeading1Font();
                    font.Size = Math.Max(1, Faktor*font.Size);
                    ((MapLegendElement) element).SetHeading1Font(font);

                    // H2
                    font = ((MapLegendElement) element).GetHeading2Font();
                    font.Size = Math.Max(1, Faktor*font.Size);
                    ((MapLegendElement) element).SetHeading2Font(font);

                    // H3
                    font = ((MapLegendElement) element).GetHeading3Font();
                    font.Size = Math.Max(1, Faktor*font.Size);
                    ((MapLegendElement) element).SetHeading3Font(font);

                    // Normal
                    font = ((MapLegendElement) element).GetNormalFont();
                    font.Size = Math.Max(1, Faktor*font.Size);
                    ((MapLegendElement) element).SetNormalFont(font);
                }
            }
        } // StretchElementFonts

        #endregion

        #region EditPoly

        /// <summary>
        /// Edits the point list of a page POLY or POLYLINE element in layout coordinates. Add
        /// inserts the click point after vertex index, Delete removes vertex index, and Shift lets
        /// the user drag vertex index. Any other element type returns at once.
        /// </summary>
        private void EditPoly(LayoutElement el, Point ClickPointL, PolyEditType et, int index)
        {
            Point[] p = null;
            bool isFreeHand = false;
            if (el.Type != RgLayoutElementType.POLY && el.Type != RgLayoutElementType.POLYLINE)
                return;
            bool isPolyLine = el.Type == RgLayoutElementType.POLYLINE;
            // Example: points A, B, C with index 1 become A, B, Click, C, so the new vertex lies
            // on the edge between index and index + 1.
            if (et == PolyEditType.Add)
            {
                p = new Point[el.Points.Length + 1];
                for (int i = 0; i <= index; i++)
                    p[i] = el.Points[i];
                p[index + 1] = ClickPointL;
                for (int i = index + 1; i < el.Points.Length; i++)
                    p[i + 1] = el.Points[i];
                el.SetPoints(p);
            }
            if (et == PolyEditType.Delete)
            {
                Point[] ep = el.Points;
                p = new Point[ep.Length - 1];
                // A POLYLINE is handled as a closed ring whose first and last entries are the same
                // vertex. Deleting either end removes that shared vertex and closes the ring on
                // the next one. Example: A, B, C, D, A with index 0 keeps the interior B, C, D and
                // repeats B at the end, giving B, C, D, B.
                if (isPolyLine && (index == 0 || index == ep.Length - 1))
                {
                    int j = 0;
                    for (int i = 1; i < ep.Length - 1; i++)
                    {
                        p[j] = ep[i];
                        j++;
                    }
                    p[p.Length - 1] = p[0];
                }
                else
                {
                    // Any other case copies every point except index. The result is one point
                    // shorter.
                    int j = 0;
                    for (int i = 0; i < ep.Length; i++)
                    {
                        if (i != index)
                        {
                            p[j] = ep[i];
                            j++;
                        }
                    }
                }
                el.SetPoints(p);
            }
            if (et == PolyEditType.Shift)
            {
                RECTANGLE rect = el.Rectangle;
                // With two or fewer points no vertex shift is offered, and the branch does
                // nothing.
                if (el.Points.Length > 2)
                {
                    Point[] trackBorder = null;
                    // inner borders for tracking
                    FeedbackTool fbt = new FeedbackTool(_DisplayContext.LayoutRectangle,
                        _DisplayContext.LayoutRectangle, _DisplayContext);
                    // The neighbours of the dragged vertex are passed to ShiftPolyPoint as
                    // trackBorder. For a POLY an end vertex has one neighbour and an inner vertex
                    // has two.
                    if (el.Type == RgLayoutElementType.POLY)
                    {
                        if (index == 0)
                            trackBorder = new[] {el.Points[1]};
                        else if (index == el.Points.Length - 1)
                            trackBorder = new[] {el.Points[el.Points.Length - 2]};
                        else
                            trackBorder = new[] {el.Points[index - 1], el.Points[index + 1]};
                    }
                    else
                    {
                        trackBorder = new[] {new Point(), new Point()};
                        // Equal first and last entries mean a closed outline, where those two
                        // entries stand for one vertex.
                        isFreeHand = el.Points[0].Equals(el.Points[el.Points.Length - 1]);
                        // Example: the closed A, B, C, D, A at index 0 has neighbours B and D
                        // (Length - 2), skipping the duplicate A. The open A, B, C, D at index 0
                        // takes B and D (Length - 1), wrapping around to the last point.
                        if (index == 0)
                        {
                            if (isFreeHand)
                            {
                                trackBorder[0] = el.Points[1];
                                trackBorder[1] = el.Points[el.Points.Length - 2];
                            }
                            else
                            {
                                trackBorder[0] = el.Points[1];
                                trackBorder[1] = el.Points[el.Points.Length - 1];
                            }
                        }
                        else if (index == el.Points.Length - 1)
                        {
                            if (isFreeHand)
                            {
                                trackBorder[0] = el.Points[1];
                                trackBorder[1] = el.Points[el.Points.Length - 2];
                            }
                            else
                            {
                                trackBorder[0] = el.Points[0];
                                trackBorder[1] = el.Points[el.Points.Length - 2];
                            }
                        }
                        else
                        {
                            trackBorder[0] = el.Points[index - 1];
                            trackBorder[1] = el.Points[index + 1];
                        }
                    }
                    Vector shiftVector = fbt.ShiftPolyPoint(el.Points[index], trackBorder, pictLayout);
                    if (shiftVector.x != 0 || shiftVector.y != 0)
                    {
                        // The shift is applied to a copy of the points, which is then handed to
                        // SetPoints as a whole.
                        p = new Point[el.Points.Length];
                        el.Points.CopyTo(p, 0);
                        // On a closed outline both copies of the shared vertex move by the same
                        // vector, so the outline stays closed.
                        if (isFreeHand && (index == 0 || index == p.Length - 1))
                        {
                            p[0].X += shiftVector.x;
                            p[0].Y += shiftVector.y;
                            p[p.Length - 1].X += shiftVector.x;
                            p[p.Length - 1].Y += shiftVector.y;
                        }
                        else
                        {
                            p[index].X += shiftVector.x;
                            p[index].Y += shiftVector.y;
                        }
                        el.SetPoints(p);
                    }
                }
            }
        } //EditPoly

        /// <summary>
        /// Edits an object of a base map layer at the layout point ClickPointL. The edit type found
        /// there decides the action: the whole object is moved, or a vertex of one part is added,
        /// deleted or dragged. Feedback runs in layout coordinates, and every change is converted
        /// back to geo coordinates and written through SetGeoObjectCoordinates.
        /// </summary>
        private bool EditLayerPoly(Point ClickPointL, MapLayer maplayer)
        {
            // returns false if no polygon was found at the location of the layoutpoint ClickPointL
            PolyEditType et = PolyEditType.Unknown;
            int SelectedId = -1;
            int AddRemIndex = -1;
            bool geoFound;
            Point[] p = null;
            Point[] pGeo = null;
            bool isFreehand = false;
            // No layer, a segmented layer or a layer that is not a base layer returns false before
            // any hit test.
            if (maplayer == null || maplayer.Layer.IsSegmented || !maplayer.Layer.IsBaseLayer) return false;
            // Returns the object index, or -1 when nothing was hit. It also sets the edit type,
            // the part index (SelectedId) and the vertex index (AddRemIndex) used below.
            int index = GetSelectedLayerPolyAt(ClickPointL, maplayer, out et, out SelectedId, out AddRemIndex);
            if (index == -1) return false;
            // The click in geo coordinates, used only as the new vertex of an Add.
            Point pGeo1 = maplayer.Map.LayoutToGeo(ClickPointL, out geoFound);

            Point[][] polyPointsArray = maplayer.Layer.GetGeoObjectCoordinates(index);
            // pGeo stays null when no part is selected. The Add, Delete and Shift branches index
            // it, so they rely on GetSelectedLayerPolyAt setting SelectedId for those edit types.
            if (SelectedId != -1)
                pGeo = polyPointsArray[SelectedId];

            bool isRegionLayer = maplayer.Layer.Type == LayerType.Region;

            // With no vertex or edit type found, the whole object is moved, all of its parts
            // together.
            if (et == PolyEditType.Unknown)
            {
                // check middle
                MultiPolygon multiPoly3Dfull = new MultiPolygon();
                for (int i = 0; i < polyPointsArray.Length; i++)
                {
                    // for each polypoint
                    Point[] polyPoints3Dfull = new Point[polyPointsArray[i].Length];
                    // convert to layoutpoints
                    _Layout.StartTransaction(null);
                    try
                    {
                        for (int j = 0; j < polyPoints3Dfull.Length; j++)
                        {
                            polyPoints3Dfull[j] = maplayer.Map.GeoToLayout(polyPointsArray[i][j], out geoFound);
                        }
                    }
                    finally
                    {
                        _Layout.CommitTransaction();
                    }
                    // add to multipolyLayout
                    multiPoly3Dfull.AddPolygon(new Polygon(polyPoints3Dfull));
                }
                // Create a FeedBackTool
                FeedbackTool coordFeedTool = new FeedbackTool(maplayer.Map.Rectangle, _DisplayContext);
                coordFeedTool.UseLimitRectangle = false;
                coordFeedTool.SetCheckMousePositionAndBoxDelegate(FbtDel_CheckMousePositionAndBox_SetCursor,
                    MyResources.Cursors.CanMove);
                Vector ResultVector = coordFeedTool.Shift(ClickPointL, pictLayout, multiPoly3Dfull);
                // A zero vector leaves the object as it is.
                if (ResultVector.x != 0 || ResultVector.y != 0)
                {
                    // The object is shifted in layout space, and each part is then converted point
                    // by point back to geo coordinates. The converted array replaces that part in
                    // polyPointsArray.
                    multiPoly3Dfull = Tools.Shift(multiPoly3Dfull, ResultVector);
                    for (int i = 0; i < multiPoly3Dfull.PolygonCount; i++)
                    { // convert to geopoints
                        p = multiPoly3Dfull.GetPolygon(i).Points;
                        _Layout.StartTransaction(null);
                        try
                        {
                            for (int j = 0; j < p.Length; j++)
                            {
                                p[j] = maplayer.Map.LayoutToGeo(p[j], out geoFound);
                            }
                        }
                        finally
                        {
                            _Layout.CommitTransaction();
                        }
                        polyPointsArray[i] = p;
                    }
                    // All parts are written back to the object in one call.
                    maplayer.Layer.SetGeoObjectCoordinates(index, polyPointsArray);
                }
            }

            if (et == PolyEditType.Add)
            {
                // Example: the part P0, P1, P2 with AddRemIndex 1 becomes P0, P1, click, P2 in geo
                // coordinates.
                p = new Point[pGeo.Length + 1];
                for (int i = 0; i <= AddRemIndex; i++)
                    p[i] = pGeo[i];
                p[AddRemIndex + 1] = pGeo1;
                for (int i = AddRemIndex + 1; i < pGeo.Length; i++)
                    p[i + 1] = pGeo[i];
                polyPointsArray[SelectedId] = p;
                maplayer.Layer.SetGeoObjectCoordinates(index, polyPointsArray);
            }
            if (et == PolyEditType.Delete)
            {
                Point[] ep = pGeo;
                p = new Point[ep.Length - 1];
                // Region parts are handled as closed rings, with the same deletion rule as a
                // POLYLINE in EditPoly. Removing the first or last vertex drops the shared vertex
                // and closes the ring on the next one, for example G0, G1, G2, G3, G0 becomes G1,
                // G2, G3, G1.
                if (isRegionLayer && (AddRemIndex == 0 || AddRemIndex == ep.Length - 1))
                {
                    int j = 0;
                    for (int i = 1; i < ep.Length - 1; i++)
                    {
                        p[j] = ep[i];
                        j++;
                    }
                    p[p.Length - 1] = p[0];
                }
                else
                {
                    int j = 0;
                    for (int i = 0; i < ep.Length; i++)
                    {
                        if (i != AddRemIndex)
                        {
                            p[j] = ep[i];
                            j++;
                        }
                    }
                }
                polyPointsArray[SelectedId] = p;
                maplayer.Layer.SetGeoObjectCoordinates(index, polyPointsArray);
            }
            if (et == PolyEditType.Shift)
            {
                Point[] trackBorder = null;
                // The neighbours are converted to layout points because ShiftPolyPoint tracks in
                // layout space. A polyline is open, so an end vertex has one neighbour and an
                // inner vertex has two.
                if (maplayer.Layer.Type == LayerType.Polyline)
                {
                    if (AddRemIndex == 0)
                    {
                        trackBorder = new[] {maplayer.Map.GeoToLayout(pGeo[1], out geoFound)};
                    }
                    else if (AddRemIndex == pGeo.Length - 1)
                        trackBorder = new[] {maplayer.Map.GeoToLayout(pGeo[pGeo.Length - 2], out geoFound)};
                    else
                        trackBorder = new[]
                        {
                            maplayer.Map.GeoToLayout(pGeo[AddRemIndex - 1], out geoFound),
                            maplayer.Map.GeoToLayout(pGeo[AddRemIndex + 1], out geoFound)
                        };
                }
                else if (maplayer.Layer.Type == LayerType.Region)
                {
                    trackBorder = new[] {new Point(), new Point()};
                    // For a region, equal first and last geo points mark a closed ring, and the
                    // same neighbour rules as in EditPoly apply. Layer types other than Polyline
                    // and Region leave trackBorder null.
                    isFreehand = pGeo[0].Equals(pGeo[pGeo.Length - 1]);
                    if (AddRemIndex == 0)
                    {
                        if (isFreehand)
                        {
                            trackBorder[0] = maplayer.Map.GeoToLayout(pGeo[1], out geoFound);
                            trackBorder[1] = maplayer.Map.GeoToLayout(pGeo[pGeo.Length - 2], out geoFound);
                        }
                        else
                        {
                            trackBorder[0] = maplayer.Map.GeoToLayout(pGeo[1], out geoFound);
                            trackBorder[1] = maplayer.Map.GeoToLayout(pGeo[pGeo.Length - 1], out geoFound);
                        }
                    }
                    else if (AddRemIndex == pGeo.Length - 1)
                    {
                        if (isFreehand)
                        {
                            trackBorder[0] = maplayer.Map.GeoToLayout(pGeo[1], out geoFound);
                            trackBorder[1] = maplayer.Map.GeoToLayout(pGeo[pGeo.Length - 2], out geoFound);
                        }
                        else
                        {
                            trackBorder[0] = maplayer.Map.GeoToLayout(pGeo[0], out geoFound);
                            trackBorder[1] = maplayer.Map.GeoToLayout(pGeo[pGeo.Length - 2], out geoFound);
                        }
                    }
                    else
                    {
                        trackBorder[0] = maplayer.Map.GeoToLayout(pGeo[AddRemIndex - 1], out geoFound);
                        trackBorder[1] = maplayer.Map.GeoToLayout(pGeo[AddRemIndex + 1], out geoFound);
                    }
                }
                Point movePoint = maplayer.Map.GeoToLayout(pGeo[AddRemIndex], out geoFound);
                // Create a FeedBackTool
                FeedbackTool coordFeedTool = new FeedbackTool(maplayer.Map.Rectangle, _DisplayContext);
                coordFeedTool.UseLimitRectangle = false;
                coordFeedTool.SetCheckMousePositionDelegate(FbtDel_CheckMousePosition_SetCursor,
                    MyResources.Cursors.ShiftPointInPoly);
                Vector shiftVector = coordFeedTool.ShiftPolyPoint(movePoint, trackBorder, pictLayout);
                // The vector is in layout units. Each moved vertex is therefore converted to
                // layout, shifted there and converted back to geo, instead of adding the vector to
                // the geo coordinates directly.
                if (shiftVector.x != 0 || shiftVector.y != 0)
                {
                    p = new Point[pGeo.Length];
                    pGeo.CopyTo(p, 0);
                    // Both copies of the shared vertex of a closed ring are moved, keeping the
                    // ring closed.
                    if (isFreehand && (AddRemIndex == 0 || AddRemIndex == p.Length - 1))
                    {
                        movePoint = maplayer.Map.GeoToLayout(p[0], out geoFound);
                        movePoint.X += shiftVector.x;
                        movePoint.Y += shiftVector.y;
                        p[0] = maplayer.Map.LayoutToGeo(movePoint, out geoFound);
                        movePoint = maplayer.Map.GeoToLayout(p[p.Length - 1], out geoFound);
                        movePoint.X += shiftVector.x;
                        movePoint.Y += shiftVector.y;
                        p[p.Length - 1] = maplayer.Map.LayoutToGeo(movePoint, out geoFound);
                    }
                    else
                    {
                        movePoint = maplayer.Map.GeoToLayout(p[AddRemIndex], out geoFound);
                        movePoint.X += shiftVector.x;
                        movePoint.Y += shiftVector.y;
                        p[AddRemIndex] = maplayer.Map.LayoutToGeo(movePoint, out geoFound);
                    }
                    polyPointsArray[SelectedId] = p;
                    maplayer.Layer.SetGeoObjectCoordinates(index, polyPointsArray);
                }
            }
            // Returns true whenever an object was hit, even if the user ended the edit without
            // changing anything.
            return true;
        } // EditLayerPoly

        #endregion EditPoly
    } // LayoutControl
    #endregion LayoutControl
}
