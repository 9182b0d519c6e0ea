/*
 * Places new layout elements (images, ellipses, round rectangles, tables and OLE objects) where
 * the user drags, and sends mouse clicks into selecting, shifting, stretching and editing
 * elements. The click-driven Add methods branch on ActiveMap. With no active map, a FeedbackTool
 * tracks a rectangle in layout coordinates, the element goes onto WorkingPage, and it is selected
 * through BeginLayoutSelection, ClearSelection, SelectElement and EndLayoutSelection. With an
 * active map, the click and map rectangle are converted to projected coordinates, the element goes
 * onto the map's work layer, and it is selected there by IndexOnPage. DoSelection tries a fixed
 * chain of hit tests and stops at the first one that starts an action.
 */
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Shared.WinTypes;

namespace SymeLor.GeoMarketing.RegioControls {
    public partial class LayoutControl : UserControl {
        #region Element Adding
        /// <summary>
        /// Adds an image element, taken either from a file or from the symbol palette. It exits
        /// early only when no layout is loaded. On every other path it falls through to the end,
        /// which puts the click mode back to Select.
        /// </summary>
        private void AddImage(Point ClickPoint, bool FromFile) {
            if (_Layout == null)
                return;

            // With no active map, the image is placed on the page background, and the drag is
            // tracked in layout coordinates within the layout rectangle.
            if (ActiveMap == null) {
                FeedbackTool fbt = new FeedbackTool(_DisplayContext.LayoutRectangle, _DisplayContext.LayoutRectangle, _DisplayContext);
                // The tracked rectangle is reported to these delegates while the user drags, so
                // they must be wired up before GetRectangle starts tracking.
                fbt.SetRectangleChangeDelegates(this.FbtDel_TrackRectangleChanging, this.FbtDel_TrackRectangleChanged);

                // Marks the current tracking as an object addition. It is set before GetRectangle
                // so the tracking delegates see the right mode.
                _LayoutTrackType = LayoutTrackType.AddObject;

                // Shift is read once, when the click happens, and locks the aspect ratio for the
                // whole drag.
                bool UseFixedAspectRatio = Tools.IsShiftKeyDown();

                // GetRectangle tracks the drag from ClickPoint over pictLayout and returns the
                // final rectangle in layout coordinates.
                RECTANGLE rect = fbt.GetRectangle(ClickPoint, this.pictLayout, UseFixedAspectRatio);
                // A click without a real drag gives an invalid or zero-size rectangle. Then
                // nothing is added, but ClickType is still reset below.
                if (rect.IsValidLAndLargerThanZero()) {
                    ImageElement iel = null;

                    if (FromFile) {
                        string path = RequestImageFromFile();

                        // An empty path means no file was chosen, so iel stays null and nothing is
                        // selected.
                        if (path != "")
                            iel = WorkingPage.AddImage(rect, path);
                    } else {
                        RgSymbol sym = RequestImageFromPalette();

                        if (sym != null) {
                            // Adding the image and assigning its symbol settings share one
                            // transaction, so both are committed or both are rolled back. The
                            // exception is rethrown after the rollback. The file path above does
                            // not open a transaction here.
                            _Layout.StartTransaction("TA_AddImageElement");

                            try {
                                iel = WorkingPage.AddImage(rect, sym.RawImage);
                                if (iel != null)
                                    iel.SettingsAsSymbol = sym;

                                _Layout.CommitTransaction();
                            } catch {
                                _Layout.RollbackTransaction();
                                throw;
                            }
                        }
                    }

                    // Only the new element ends up selected: the old selection is cleared first,
                    // and the Begin/End pair brackets the change as one selection update.
                    if (iel != null) {
                        this.BeginLayoutSelection();
                        this.ClearSelection();
                        SelectElement(iel.Key, true);
                        this.EndLayoutSelection();
                    }
                }
            } else {
                // With an active map, the element is added only when CanAddLayoutElementAt accepts
                // the click's pixel position. Otherwise nothing is added and only ClickType is
                // reset.
                if (this.CanAddLayoutElementAt(_DisplayContext.ToPixel(ClickPoint))) {
                    // The map rectangle and the click point are both converted to projected
                    // coordinates. The tracked RectF is therefore in the map's projection, which
                    // is why ActiveMap.Projection is passed along with it to the work layer.
                    RectF layoutRectangle = ActiveMap.LayoutToProjected(ActiveMap.Rectangle);
                    PointF ClickPointP = ActiveMap.LayoutToProjected(ClickPoint);

                    FeedbackTool fbt = new FeedbackTool(layoutRectangle, ActiveDisplayMap);
                    // Switching the limit rectangle off lets the drag extend past the map
                    // rectangle.
                    fbt.UseLimitRectangle = false;
                    // While the mouse moves, the delegate sets the cursor, using the add-image
                    // cursor passed here.
                    fbt.SetCheckMousePositionDelegate(this.FbtDel_CheckMousePosition_SetCursor, MyResources.Cursors.AddImage);

                    bool UseFixedAspectRatio = Tools.IsShiftKeyDown();
                    RectF rect = fbt.GetRectangle(ClickPointP, this.pictLayout, UseFixedAspectRatio);

                    if (rect.IsValidLAndLargerThanZero()) {
                        ImageElement iel = null;

                        if (FromFile) {
                            string path = RequestImageFromFile();

                            if (path != "")
                                iel = ActiveMap.WorkLayer.Layer.AddImage(rect, ActiveMap.Projection, path);
                        } else {
                            RgSymbol sym = RequestImageFromPalette();

                            if (sym != null) {
                                iel = ActiveMap.WorkLayer.Layer.AddImage(rect, ActiveMap.Projection, sym.RawImage);
                                if (iel != null)
                                    iel.SettingsAsSymbol = sym;
                            }
                        }

                        if (iel != null) {
                            // Work-layer selection is done by the element's IndexOnPage, not by
                            // key. SelectAll(false) first clears whatever was selected on that
                            // layer.
                            ActiveMap.WorkLayer.Layer.BeginSelection();
                            ActiveMap.WorkLayer.Layer.SelectAll(false);
                            ActiveMap.WorkLayer.Layer.SelectObject(iel.IndexOnPage, true);
                            ActiveMap.WorkLayer.Layer.EndSelection();
                        }
                    }
                }
            }

            // Runs after every path except the early return for a missing layout, so the next
            // click is a normal selection click.
            ClickType = LayoutClickType.Select;
        }
        /// <summary>
        /// Adds an ellipse, on the page or on the active map's work layer, the same way AddImage
        /// does. Shift locks the aspect ratio, and Ctrl makes the drag grow out from the click
        /// point as the centre.
        /// </summary>
        private void AddEllipse(Point ClickPoint) {
            if (_Layout == null)
                return;

            if (ActiveMap == null) {
                FeedbackTool fbt = new FeedbackTool(_DisplayContext.LayoutRectangle, _DisplayContext.LayoutRectangle, _DisplayContext);
                fbt.SetRectangleChangeDelegates(this.FbtDel_TrackRectangleChanging, this.FbtDel_TrackRectangleChanged);

                _LayoutTrackType = LayoutTrackType.AddObject;

                bool UseFixedAspectRatio = Tools.IsShiftKeyDown();
                // Ctrl is read once, at the click. It is passed to GetEllipse as the from-centre
                // flag.
                bool UseFromCenter = Tools.IsControlKeyDown();

                // GetEllipse tracks the bounding rectangle of the ellipse being drawn. It applies
                // both the aspect ratio and the from-centre options.
                RECTANGLE rect = fbt.GetEllipse(ClickPoint, this.pictLayout, UseFixedAspectRatio, UseFromCenter);
                if (rect.IsValidLAndLargerThanZero()) {
                    EllipseElement ele = WorkingPage.AddEllipse(rect);

                    this.BeginLayoutSelection();
                    this.ClearSelection();
                    SelectElement(ele.Key, true);
                    this.EndLayoutSelection();
                }
            } else {
                // The same guard as in AddImage: if the click position is rejected, no ellipse is
                // drawn.
                if (this.CanAddLayoutElementAt(_DisplayContext.ToPixel(ClickPoint))) {
                    RectF layoutRectangle = ActiveMap.LayoutToProjected(ActiveMap.Rectangle);
                    PointF ClickPointP = ActiveMap.LayoutToProjected(ClickPoint);

                    FeedbackTool fbt = new FeedbackTool(layoutRectangle, ActiveDisplayMap);
                    fbt.UseLimitRectangle = false;
                    fbt.SetCheckMousePositionDelegate(this.FbtDel_CheckMousePosition_SetCursor, MyResources.Cursors.AddEllipse);

                    bool UseFixedAspectRatio = Tools.IsShiftKeyDown();
                    bool UseFromCenter = Tools.IsControlKeyDown();
                    RectF rect = fbt.GetEllipse(ClickPointP, this.pictLayout, UseFixedAspectRatio, UseFromCenter);

                    if (rect.IsValidLAndLargerThanZero()) {
                        // The ellipse is stored in projected coordinates under the active map's
                        // projection. It is then selected alone on the work layer.
                        LayoutElement ele = ActiveMap.WorkLayer.Layer.AddEllipse(rect, ActiveMap.Projection);

                        ActiveMap.WorkLayer.Layer.BeginSelection();
                        ActiveMap.WorkLayer.Layer.SelectAll(false);
                        ActiveMap.WorkLayer.Layer.SelectObject(ele.IndexOnPage, true);
                        ActiveMap.WorkLayer.Layer.EndSelection();
                    }
                }
            }

            ClickType = LayoutClickType.Select;
        }
        /// <summary>
        /// Inserts a table bound to a map layer that was copied earlier. It returns silently in any
        /// of these cases: no layout, the master page is shown, the copy comes from a different
        /// layout, the map key is not found, the element is not a Map, or the map layer key is not
        /// found. Every column of the layer is included.
        /// </summary>
        private void AddTable(RECTANGLE layoutrect, CopiedMapLayerData copiedMapLayerData, bool supportMultilineText) {
            if (_Layout == null)
                return;

            if (_ShowMasterPage)
                return;

            // The copied data names its layout, map and map layer by key, so it only applies to
            // the layout it came from.
            if (_Layout.Key != copiedMapLayerData.LayoutKey)
                return;

            LayoutElement le = _Layout.SearchElementOnPages(copiedMapLayerData.MapKey);

            if (le == null)
                return;

            if (!(le is Map))
                return;

            Map m = (Map)le;
            MapLayer mapLayer = m.MapLayers[copiedMapLayerData.MapLayerKey];

            if (mapLayer == null)
                return;

            // Every column key of the layer is collected in column order, each with weight 1. A
            // layer with 3 columns therefore gives weights {1, 1, 1}.
            string[] keys = new string[mapLayer.Layer.Columns.Count];
            float[] weights = new float[keys.Length];

            for (int i = 0; i < weights.Length; i++) {
                weights[i] = 1;
                keys[i] = mapLayer.Layer.Columns[i].Key;
            }

            // Localized names for the aggregate actions, in the order Average, Sum, Maximum,
            // Minimum. All AddTable overloads build the same array.
            string[] actionNames = new string[] { Strings.Get("Average"), Strings.Get("Sum"), Strings.Get("Maximum"), Strings.Get("Minimum") };
            TableElement te = WorkingPage.AddTable(mapLayer, keys, layoutrect, weights, null, actionNames, true, true, supportMultilineText);

            this.BeginLayoutSelection();
            this.ClearSelection();
            this.SelectElement(te.Key, true);
            this.EndLayoutSelection();

            // The GUI context is told about the new table after it has been selected.
            _GuiContext.TableInserted(te);
        }
        /// <summary>
        /// Adds an empty placeholder table that the user drags out on the page background. If a map
        /// is active or the master page is shown, no table is added; with an active map, only
        /// ClickType is reset.
        /// </summary>
        private void AddTable(Point ClickPoint, bool supportMultiLineText) {
            if (_Layout == null)
                return;

            if (_ShowMasterPage)
                return;

            // add a new table without dataset
            if (ActiveMap == null) {
                FeedbackTool fbt = new FeedbackTool(_DisplayContext.LayoutRectangle, _DisplayContext.LayoutRectangle, _DisplayContext);
                fbt.SetRectangleChangeDelegates(this.FbtDel_TrackRectangleChanging, this.FbtDel_TrackRectangleChanged);

                _LayoutTrackType = LayoutTrackType.AddObject;

                bool UseFixedAspectRatio = Tools.IsShiftKeyDown();
                // Ctrl is read here, but it is not passed on: GetRectangle below takes only the
                // aspect-ratio flag.
                bool UseFromCenter = Tools.IsControlKeyDown();

                RECTANGLE rect = fbt.GetRectangle(ClickPoint, this.pictLayout, UseFixedAspectRatio);
                if (rect.IsValidLAndLargerThanZero()) {

                    // The content is 4 rows by 3 columns: a header row A, B, C and three rows of
                    // single spaces. The overload below derives 3 columns from dimension 1.
                    string[,] content = new string[4, 3] { { "A", "B", "C" }, { " ", " ", " " }, { " ", " ", " " }, { " ", " ", " " } };
                    AddTable(rect, content, supportMultiLineText);
                }
            }

            ClickType = LayoutClickType.Select;
        }
        /// <summary>
        /// Adds a table from a two-dimensional array of strings. The first dimension is rows and
        /// the second is columns.
        /// </summary>
        private void AddTable(RECTANGLE r, string[,] content, bool supportMultiLineText) {
            if (_Layout == null)
                return;

            if (_ShowMasterPage)
                return;

            // GetLength(1) is the column count, so a [4, 3] array gives 3 weights, each 1. The row
            // count is taken from the array itself by AddTable.
            int columns = content.GetLength(1);
            float[] weights = new float[columns];
            for (int i = 0; i < weights.Length; i++)
                weights[i] = 1;

            string[] actionNames = new string[] { Strings.Get("Average"), Strings.Get("Sum"), Strings.Get("Maximum"), Strings.Get("Minimum") };

            // add a new table without dataset
            TableElement te = WorkingPage.AddTable(content, r, weights, actionNames, true, supportMultiLineText);

            this.BeginLayoutSelection();
            this.ClearSelection();
            this.SelectElement(te.Key, true);
            this.EndLayoutSelection();

            _GuiContext.TableInserted(te);
        }
        /// <summary>
        /// Inserts a table for copied project-layer data, showing only the copied columns and
        /// objects. If the layer key no longer resolves, nothing is added. If AddTable returns
        /// null, a hint says the layout is too small and the method stops before any selection
        /// changes.
        /// </summary>
        private void AddTable(RECTANGLE r, CopiedLayerData cld, bool supportMultiLineText) {
            if (_Layout == null)
                return;

            if (_ShowMasterPage)
                return;

            float[] weights = new float[cld.ColumnKeys.Length];
            for (int i = 0; i < weights.Length; i++)
                weights[i] = 1;

            // The layer is looked up in the project by key, not through a map on the page.
            Layer layer = _Application.Project.Layers[cld.LayerKey];

            if (layer == null)
                return;

            string[] actionNames = new string[] { Strings.Get("Average"), Strings.Get("Sum"), Strings.Get("Maximum"), Strings.Get("Minimum") };
            TableElement te = WorkingPage.AddTable(layer, cld.ColumnKeys, cld.ObjectKeys, r, weights, null, actionNames, true, true, supportMultiLineText);

            if (te == null) {
                Messages.ShowHint(RcStrings.LayoutTooSmallToInsertTable);
                return;
            }

            this.BeginLayoutSelection();
            this.ClearSelection();
            if (te != null)
                SelectElement(te.Key, true);
            this.EndLayoutSelection();

            // After the table is selected, the layer's own selection is replaced by exactly the
            // copied objects. Each object key is resolved to its current index with
            // GetObjectIndex.
            layer.BeginSelection();
            layer.SelectAll(false);
            for (int i = 0; i < cld.ObjectKeys.Length; i++)
                layer.SelectObject(layer.GetObjectIndex(cld.ObjectKeys[i]), true);

            layer.EndSelection();

            _GuiContext.TableInserted(te);
        }
        /// <summary>
        /// Adds a rounded rectangle. GetRoundRect tracks both the rectangle and its corner
        /// roundness, and uses ApiTools.GetRoundRectPolygonF to shape the feedback outline.
        /// </summary>
        private void AddRoundRect(Point ClickPoint) {
            if (_Layout == null)
                return;

            if (ActiveMap == null) {
                FeedbackTool fbt = new FeedbackTool(_DisplayContext.LayoutRectangle, _DisplayContext.LayoutRectangle, _DisplayContext);
                fbt.SetRectangleChangeDelegates(this.FbtDel_TrackRectangleChanging, this.FbtDel_TrackRectangleChanged);

                _LayoutTrackType = LayoutTrackType.AddObject;

                // In the page branch roundness comes back as an int next to the RECTANGLE. The map
                // branch receives a float next to the RectF.
                int roundness;

                bool UseFixedAspectRatio = Tools.IsShiftKeyDown();
                RECTANGLE rect = fbt.GetRoundRect(ClickPoint, this.pictLayout, UseFixedAspectRatio, ApiTools.GetRoundRectPolygonF, out roundness);
                if (rect.IsValidLAndLargerThanZero()) {
                    // The roundness picked during the drag is passed straight to the new element.
                    RoundRectangleElement ele = WorkingPage.AddRoundRectangle(rect, roundness);

                    this.BeginLayoutSelection();
                    this.ClearSelection();
                    this.SelectElement(ele.Key, true);
                    this.EndLayoutSelection();
                }
            } else {
                if (this.CanAddLayoutElementAt(_DisplayContext.ToPixel(ClickPoint))) {
                    RectF layoutRectangle = ActiveMap.LayoutToProjected(ActiveMap.Rectangle);
                    PointF ClickPointP = ActiveMap.LayoutToProjected(ClickPoint);

                    FeedbackTool fbt = new FeedbackTool(layoutRectangle, ActiveDisplayMap);
                    fbt.UseLimitRectangle = false;
                    fbt.SetCheckMousePositionDelegate(this.FbtDel_CheckMousePosition_SetCursor, MyResources.Cursors.AddRoundRect);

                    float roundness;

                    bool UseFixedAspectRatio = Tools.IsShiftKeyDown();
                    RectF rect = fbt.GetRoundRect(ClickPointP, this.pictLayout, UseFixedAspectRatio, ApiTools.GetRoundRectPolygonF, out roundness);
                    if (rect.IsValidLAndLargerThanZero()) {
                        // Added in projected coordinates with the map's projection, then selected
                        // alone on the work layer by IndexOnPage.
                        LayoutElement ele = ActiveMap.WorkLayer.Layer.AddRoundRectangle(rect, roundness, ActiveMap.Projection);

                        ActiveMap.WorkLayer.Layer.BeginSelection();
                        ActiveMap.WorkLayer.Layer.SelectAll(false);
                        ActiveMap.WorkLayer.Layer.SelectObject(ele.IndexOnPage, true);
                        ActiveMap.WorkLayer.Layer.EndSelection();
                    }
                }
            }

            ClickType = LayoutClickType.Select;
        }
        /// <summary>
        /// Inserts an OLE object into a dragged rectangle, on the page or on the active map's work
        /// layer. After a valid rectangle, the standard OLE insert dialog supplies the object data.
        /// If the dialog is cancelled, nothing is added.
        /// </summary>
        private void AddOleObject(Point ClickPoint) {
            if (_Layout == null)
                return;

            // place OLE object on page background
            if (ActiveMap == null) {
                FeedbackTool fbt = new FeedbackTool(_DisplayContext.LayoutRectangle, _DisplayContext.LayoutRectangle, _DisplayContext);
                fbt.SetRectangleChangeDelegates(this.FbtDel_TrackRectangleChanging, this.FbtDel_TrackRectangleChanged);

                _LayoutTrackType = LayoutTrackType.AddObject;

                bool UseFixedAspectRatio = Tools.IsShiftKeyDown();
                RECTANGLE rect = fbt.GetRectangle(ClickPoint, this.pictLayout, UseFixedAspectRatio);

                if (rect.IsValidLAndLargerThanZero()) {

                    // These initial values are placeholders. ShowOleInsertDialog overwrites both
                    // through its out parameters.
                    byte[] data = new byte[0];
                    OLEUIINSERTOBJECT diag = new OLEUIINSERTOBJECT();

                    // Returns false when the dialog is cancelled. Then the method falls through to
                    // the ClickType reset.
                    if (OleTool.ShowOleInsertDialog(Handle, out data, out diag)) {

                        bool UseOle1Thumb = false;
                        OleElement oleEle = null;

                        try {
                            // AddOleObject also reports, through UseOle1Thumb, whether the new
                            // object must be activated right away.
                            oleEle = WorkingPage.AddOleObject(rect, diag, data, out UseOle1Thumb);
                        } catch (TransactionCancelledException) {
                        }

                        // A cancelled transaction is swallowed and leaves oleEle null. In that
                        // case the click mode is reset and the method returns before any selection
                        // changes.
                        if (oleEle == null) {
                            ClickType = LayoutClickType.Select;
                            return;
                        }

                        // embedded objects activation for demanded classes
                        if (UseOle1Thumb)
                            oleEle.Activate(this.Handle, _DisplayContext);

                        this.BeginLayoutSelection();
                        this.ClearSelection();
                        SelectElement(oleEle.Key, true);
                        this.EndLayoutSelection();
                    }
                }
            } else {
                if (this.CanAddLayoutElementAt(_DisplayContext.ToPixel(ClickPoint))) {
                    RectF layoutRectangle = ActiveMap.LayoutToProjected(ActiveMap.Rectangle);
                    PointF ClickPointP = ActiveMap.LayoutToProjected(ClickPoint);

                    FeedbackTool fbt = new FeedbackTool(layoutRectangle, ActiveDisplayMap);
                    fbt.UseLimitRectangle = false;
                    // The map branch shows the add-rectangle cursor while tracking, because there
                    // is no dedicated OLE cursor here.
                    fbt.SetCheckMousePositionDelegate(this.FbtDel_CheckMousePosition_SetCursor, MyResources.Cursors.AddRectangle);

                    bool UseFixedAspectRatio = Tools.IsShiftKeyDown();
                    RectF rect = fbt.GetRectangle(ClickPointP, this.pictLayout, UseFixedAspectRatio);

                    if (rect.IsValidLAndLargerThanZero()) {
                        // execute workflow for defining data and creating the OLE object
                        byte[] data = new byte[0];
                        OLEUIINSERTOBJECT diag = new OLEUIINSERTOBJECT();

                        if (OleTool.ShowOleInsertDialog(Handle, out data, out diag)) {

                            bool UseOle1Thumb = false;
                            OleElement oleEle = null;

                            try {
                                // Adding to the work layer takes the projected rectangle and the
                                // map's projection. UseOle1Thumb is reported in the same way as on
                                // the page.
                                oleEle = ActiveMap.WorkLayer.Layer.AddOleObject(rect, diag, data, ActiveMap.Projection, out UseOle1Thumb);
                            } catch (TransactionCancelledException) {
                            }

                            // Same cancellation handling as the page branch: reset the click mode,
                            // and leave the layer selection as it was.
                            if (oleEle == null) {
                                ClickType = LayoutClickType.Select;
                                return;
                            }

                            // embedded objects activation for demanded classes
                            if (UseOle1Thumb)
                                oleEle.Activate(this.Handle, _DisplayContext);

                            ActiveMap.WorkLayer.Layer.BeginSelection();
                            ActiveMap.WorkLayer.Layer.SelectAll(false);
                            ActiveMap.WorkLayer.Layer.SelectObject(oleEle.IndexOnPage, true);
                            ActiveMap.WorkLayer.Layer.EndSelection();
                        }
                    }
                }
            }

            ClickType = LayoutClickType.Select;
        }
        #endregion

        #region Interactive Selection
        /// <summary>
        /// Performs rectangular zoom based on user selected rectangle.
        /// </summary>
        /// <param name="ClickPoint">Defines begin of rectangle.</param>
        private void DoRectangleZoom(Point ClickPoint) {
            // Only a loaded layout is checked here. The code below reads ActiveMap.Rectangle and
            // calls ActiveMap.SetZoomRect.
            if (_Layout == null)
                return;

            // The second rectangle given to FeedbackTool is the active map's rectangle. In the add
            // methods, that argument is the layout rectangle.
            FeedbackTool fbt = new FeedbackTool(_DisplayContext.LayoutRectangle, ActiveMap.Rectangle, _DisplayContext);
            fbt.SetRectangleChangeDelegates(this.FbtDel_TrackRectangleChanging, this.FbtDel_TrackRectangleChanged);

            // Marks the tracking as a map zoom so the rectangle-change delegates can tell it from
            // adding an object.
            _LayoutTrackType = LayoutTrackType.MapZoom;

            // The aspect ratio is never fixed for zooming. A rectangle that is invalid or zero in
            // size leaves the zoom unchanged.
            RECTANGLE rect = fbt.GetRectangle(ClickPoint, this.pictLayout, false);
            if (rect.IsValidLAndLargerThanZero())
                ActiveMap.SetZoomRect(rect);
        }

        /// <summary>
        /// Performs selection for a ClickPoint.
        /// If there are selected elements in the layout, selection mouse click workflow supports shifting and activation of objects for editing.
        /// </summary>
        /// <param name="ClickPointL">Clicked Point.</param>
        /// <param name="UseActiveMap">If true objects on the active map will be shifted or activated for editing. 
        /// If false objects on page background (layout) will be shifted or activated for editing.</param>
        /// <param name="Button">Mouse button used for the click. Right will show the right-click-menu after algorithm was executed.</param>
        private void DoSelection(Point ClickPointL, bool UseActiveMap, MouseButtons Button) {
            // Filled in by the hit tests below. nPointIndex and polytype identify the polygon
            // handle that was hit, and st the stretch handle.
            int nPointIndex = 0;

            LayoutElement layout_element = null;
            StretchType st = StretchType.None;

            PolyEditType polytype = PolyEditType.Unknown;

            // selection test on active map elements
            if (UseActiveMap) {
                // Work on the active map needs a map. The scale bar and north arrow are tested
                // before the work layer is even checked.
                if (ActiveMap == null)
                    return;

                // editing scale and north arrow has priority
                if (EditMapScaleOrNorthArrow(ClickPointL))
                    return;

                if (ActiveMap.WorkLayer == null)
                    return;
                // For work layers that are not map tables, label editing, presentation-symbol
                // moving and polygon editing are tried in that order. If none starts and Ctrl is
                // not held, a rectangle layer selection runs. If Ctrl is held, the method ends
                // with no further action.
                if (ActiveMap.WorkLayer.Layer.Type != LayerType.MapTable) {
                    if (EditLabel(ClickPointL))
                        return; // editing started
                    if (MovePresentationSymbol(ClickPointL))
                        return; // editing started

                    if (EditLayerPoly(ClickPointL, ActiveMap.WorkLayer))
                        return; // editing already started by start of object

                    if (!Tools.IsControlKeyDown()) {
                        // test selection and shift on active map
                        DoLayerSelection(ClickPointL, LayerSelectionType.Rectangle);
                        return; // any selection action on active map, no more action needed
                    }
                } else {
                    // A map-table work layer holds layout-style elements. They are edited like
                    // page elements: polygon handles, rounding handle, shifting, stretching, or
                    // rectangle selection on an empty spot.
                    MapLayer wlayer = ActiveMap.WorkLayer;

                    // editing a layer polygon (with handles encircled in red)
                    if (Button == MouseButtons.Left) {
                        // Only a left click can grab a handle of a selected polygon. nPointIndex
                        // says which vertex or segment point was hit.
                        layout_element = GetSelectedObjectLayerPolyAt(ClickPointL, wlayer, out polytype, out nPointIndex);

                        if (layout_element != null) {
                            EditObjectLayerPoly(layout_element, wlayer, ClickPointL, polytype, nPointIndex);
                            return;
                        }
                    }

                    // st is None when the click hit the element's body rather than one of its
                    // stretch handles.
                    layout_element = GetSelectedObjectLayerElementAt(ClickPointL, wlayer, out st);

                    if (layout_element != null) {
                        // stretch workflow
                        if (st == StretchType.None) {

                            // rounding editing mode
                            if (layout_element.Type == RgLayoutElementType.RoundRectangle) {

                                // A click on the rounding handle of a selected round rectangle
                                // changes its roundness instead of moving it.
                                if (IsPointInRoundingHandle(ClickPointL, (RoundRectangleElement)layout_element, wlayer)) {
                                    ChangeRounding(ClickPointL, wlayer, (RoundRectangleElement)layout_element);
                                    return;
                                }
                            }

                            // shifting selected object, if selected
                            bool bObjectSelected;
                            // Shifts the selected objects. If bObjectSelected comes back true
                            // while Shift is held, the clicked element is then removed from the
                            // work-layer selection, so Shift+click toggles it off.
                            ShiftSelectedObjects(ClickPointL, wlayer, out bObjectSelected);

                            if (bObjectSelected && Tools.IsShiftKeyDown())
                                ActiveMap.WorkLayer.Layer.SelectObject(layout_element.IndexOnPage, false);
                        } else {
                            // stretch selected object
                            StretchSelectedObjects(ClickPointL, st, wlayer);
                            return;
                        }
                    } else { // no element at position clickpoint
                        // Clicking an empty spot on the map starts a rectangle selection on the
                        // work layer.
                        DoRectangleLayerSelection(ClickPointL);
                        return; // any selection action on active map, no more action needed
                    }
                }
            } else {
                // editing a polygon (with handles encircled in red)
                if (Button == MouseButtons.Left) {
                    // Page branch: a left click on a handle of a selected polygon starts polygon
                    // editing, before tables or other elements are tested.
                    layout_element = GetSelectedPolyAt(ClickPointL, out polytype, out nPointIndex);

                    if (layout_element != null) {
                        EditPoly(layout_element, ClickPointL, polytype, nPointIndex);
                        return;
                    }
                }

                // Tables are hit-tested before other page elements, so table handling comes first.
                layout_element = GetSelectedTableAt(ClickPointL, out st);

                // interaction on table element
                if (layout_element != null) {

                    // show context menu for right click
                    if (Button == MouseButtons.Right) {
                        // A right click on a table only opens the context menu. No selection or
                        // editing happens.
                        HideTooltip();
                        ShowLayoutContextMenu();
                        return;
                    }

                    TableElement te = (TableElement)layout_element;

                    Point[] spts = null;
                    int columnindex = -1;
                    RECTANGLE rHandle;

                    // simple crosscheck reaction for editing table objects
                    TableSelectionMode tm = te.GetSelectionMode(WorkingPage, ClickPointL, out spts, out columnindex, out rHandle);

                    // In column-width mode, the feedback shape is a 1-pixel-wide polygon along the
                    // border from spts[0] to spts[1], limited to rHandle. Only the x part of the
                    // drag is used: a border at x = 200 dragged by 15 gives 215 for
                    // ChangeColumnWidth. In other modes, a click without a stretch handle goes to
                    // ExecuteTableActions, and a stretch handle stretches the table.
                    if (tm == TableSelectionMode.ColumnWidth) {
                        FeedbackTool fbt = new FeedbackTool(rHandle, rHandle, _DisplayContext);

                        MultiPolygon mp = new MultiPolygon(false);
                        mp.AddPolygon(new Polygon(new Point[] { spts[0], spts[1], new Point(spts[1].X + 1, spts[1].Y), new Point(spts[0].X + 1, spts[0].Y) }));

                        // evaluate shift data and perform shifting action
                        Vector v = fbt.Shift(new Point(spts[0].X, spts[0].Y), pictLayout, mp);

                        te.ChangeColumnWidth(columnindex, spts[0].X + v.x);
                        return;
                    } else {
                        // any mode other than click into table rows ?
                        if (st == StretchType.None) {
                            // do edit table with selection or context menu mode : content not hittable for dialog with wize starting conditions like Edit cell text 
                            ExecuteTableActions((TableElement)layout_element, ClickPointL, Button);
                            return;
                        } else {
                            // strech table
                            StretchSelectedObjects(ClickPointL, st);
                            return;
                        }
                    }
                }

                // Only reached when no table was hit. Every other page element is tested next.
                layout_element = GetSelectedElementAt(ClickPointL, out st);

                // interaction on non-table element
                if (layout_element != null) {

                    // show context menu for right click
                    if (Button == MouseButtons.Right) {
                        // As with tables, a right click on an element only opens the context menu.
                        HideTooltip();
                        ShowLayoutContextMenu();
                        return;
                    }

                    if (st == StretchType.None) {
                        // rounding editing mode
                        if (layout_element.Type == RgLayoutElementType.RoundRectangle) {

                            // This page-coordinate overload of the rounding-handle test matches
                            // the work-layer overload used for map tables.
                            if (IsPointInRoundingHandle(ClickPointL, (RoundRectangleElement)layout_element)) {
                                ChangeRounding(ClickPointL, (RoundRectangleElement)layout_element);
                                return;
                            }
                        }

                        // shifting selected object, if selected
                        bool bObjectSelected;
                        // Shifts the selected page elements. With Shift held, a returned
                        // bObjectSelected unselects the clicked element by key.
                        ShiftSelectedObjects(ClickPointL, out bObjectSelected);

                        if (bObjectSelected && Tools.IsShiftKeyDown())
                            SelectElement(layout_element.Key, false);
                    } else {
                        // stretch selected object
                        StretchSelectedObjects(ClickPointL, st);
                        return;
                    }
                } else {
                    // Nothing was hit. DoLayoutSelection gets a flag that is true only for the
                    // left button. After that selection, a right click also opens the context
                    // menu.
                    DoLayoutSelection(ClickPointL, Button == MouseButtons.Left);

                    // show context menu for right click
                    if (Button == MouseButtons.Right) {
                        HideTooltip();
                        ShowLayoutContextMenu();
                    }
                }
            }
        }
        #endregion
    }
}
