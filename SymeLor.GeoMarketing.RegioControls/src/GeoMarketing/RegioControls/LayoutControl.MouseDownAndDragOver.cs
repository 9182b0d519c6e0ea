/*
 * Handles mouse presses, wheel turns, double-clicks, painting and drag-over for the layout view. A
 * press is turned from control pixels into layout coordinates, checked for a double-click by time
 * and position, passed through several guards that can end it early, and then sent to the action
 * for the current ClickType. A double-click is handled after that action, or straight away on a
 * table. The drive-time and drive-distance selections ask the router for object keys and rebuild
 * the work layer's selection between BeginSelection and EndSelection. The handlers share
 * _LastMouseDownTime, _LastClickPoint, ClickType and _ActiveMap, so earlier steps change what
 * later steps see.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Windows.Forms;
using SymeLor.GeoMarketing;
using SymeLor.GeoMarketing.Api;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;
using ProjectResourceType = SymeLor.GeoMarketing.Api.ProjectResourceType;
using SymeLor.GeoMarketing.Api.Routing;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.RegioControls
{
    public partial class LayoutControl : UserControl
    {
        #region Private methods

        /// <summary>
        /// Order matters here: double-click detection, tooltip reset, the MouseDown signal, the
        /// guards, active-map switching and editor reset all run before the ClickType dispatch, and
        /// each guard that returns also skips the double-click handling at the end.
        /// </summary>
        protected virtual void Handle_pictLayout_MouseDown(object sender, MouseEventArgs e)
        {
            // Without a layout nothing is hit-tested, and the press is not recorded, so it cannot
            // become the first half of a double-click.
            if (_Layout == null)
            {
                return;
            }

            // Get the click point once and convert to layout coordinates
            Point ClickPoint = new Point(e.X, e.Y);
            // ClickPoint stays in control pixels for the double-click comparison,
            // HandleTableUpdate and ActiveMapHit. ClickPointL is used for element lookup and for
            // every dispatched action.
            Point ClickPointL = _DisplayContext.ToLayout(ClickPoint);

            DateTime Now = DateTime.Now;
            TimeSpan SinceLastMouseDown = Now - _LastMouseDownTime;
            // Double-clicks are found by hand: two presses no more than 350 ms apart at exactly
            // the same pixel. A press at (100,80) 200 ms after one at (100,80) counts, but one at
            // (101,80) does not.
            bool IsDoubleClick = SinceLastMouseDown.TotalMilliseconds <= 350 && _LastClickPoint.Equals(ClickPoint);

            // Check for DoubleClick
            if (IsDoubleClick)
            {
                // Check the element type - for tables the DoubleClick is not blocked, because the DoubleClick has another meaning for a table
                LayoutElement elementAtClickPos = WorkingPage.GetElementAt(ClickPointL);
                // A double-click on a table is handled at once and the rest is skipped, so the
                // second press starts no selection or insertion. The press time is not stored, so
                // a third quick press at the same pixel is again measured against the first press.
                if (elementAtClickPos is TableElement)
                {
                    this.Handle_pictLayout_DoubleClicked(ClickPointL, false, e);
                    return;
                }
            }
            // Every press that gets this far becomes the reference for the next one, including a
            // press that was itself the second half of a double-click.
            _LastMouseDownTime = Now;
            _LastClickPoint = ClickPoint;

            // A distance tooltip stays visible while measuring. Any other tooltip is hidden and
            // its text cleared, so the same text can be shown again later.
            if (!this._DisplayingDistanceTooltip)
            {
                this.HideTooltip();
                this._LastTooltipText = "";
            }

            // When Signal_MouseDown returns false, the handler stops here and the press does
            // nothing further.
            if (!this.Signal_MouseDown(e))
            {
                return;
            }

            // A right-click is ignored completely while the context menu is locked.
            if (e.Button == MouseButtons.Right && _ContextMenuLocked)
            {
                return;
            }

            if (this.ClickType == LayoutClickType.InfoFromTable)
            {
                return;
            }

            // HandleTableUpdate gets the point in control pixels. When it returns true, the press
            // is used up.
            if(this.HandleTableUpdate(ClickPoint))
            {
                return;
            }

            // Outside the mapping modes and legend insertion, a press may change the active map
            // and closes the legend-item, table and text editors. If ResetEditingTextbox(true)
            // returns true, the press only closes the text editor. Legend insertion leaves the
            // active map as it is for AddLegend below.
            if (!this.IsMappingClickType(ClickType) && ClickType != LayoutClickType.InsertLegend)
            {
                this.UpdateActiveMap(ClickPointL);

                this.ResetLegendItemTextBox();
                this.ResetTableTextBox();
                if (this.ResetEditingTextbox(true))
                    return;
            }

            // In a mapping mode, a press outside the active map switches the mode to Select for
            // good, not just for this press.
            if (this.IsMappingClickType(ClickType) && !this.ActiveMapHit(ClickPoint))
            {
                ClickType = LayoutClickType.Select;
            }


            // The middle button pans an active map in any mode. ClickType is saved before Pan and
            // restored after it, so the current mode is kept.
            if ((e.Button == MouseButtons.Middle && this.ActiveMapHit(ClickPoint)))
            {
                LayoutClickType PreviousClickType = ClickType;
                this.Pan();
                ClickType = PreviousClickType;
                return;
            }

            // Check if we hit the active map
            bool UseActiveMap = false;
            // UseActiveMap is true for a press inside the active map's rectangle, or for any press
            // while the map is maximized.
            if (_ActiveMap != null)
            {
                if ((_ActiveMap).Rectangle.IsPointInsideL(ClickPointL) || this.IsMapMaximized)
                {
                    UseActiveMap = true;
                }
            }

            //Context menu for map?
            if (e.Button == MouseButtons.Right)
            {
                // A right-click on the active map opens its context menu and skips both the mode
                // dispatch and the double-click handling. A right-click elsewhere goes on to the
                // switch.
                if (UseActiveMap)
                {
                    this.HideTooltip();
                    this.ShowMapContextMenu();
                    return;
                }
            }

            //We clicked the active map to mark something or to create a new object, we have to check switch
            switch (this.ClickType)
            {
                // The three selection modes receive any button together with UseActiveMap. Every
                // insertion and tool mode below acts only on the left button.
                case LayoutClickType.Select:
                    this.DoSelection(ClickPointL, UseActiveMap, e.Button);
                    break;
                case LayoutClickType.SelectByDriveDistance:
                    this.DoSelectionByDriveDistance(ClickPointL, UseActiveMap, e.Button);
                    break;
                case LayoutClickType.SelectByDriveTime:
                    this.DoSelectionByDriveTime(ClickPointL, UseActiveMap, e.Button);
                    break;
                case LayoutClickType.InsertRect:
                    if (e.Button == MouseButtons.Left)
                        this.AddRectangle(ClickPointL);
                    break;
                case LayoutClickType.InsertMap:
                    if (e.Button == MouseButtons.Left)
                        this.AddMap(ClickPointL);
                    break;
                case LayoutClickType.InsertTable:
                    if (e.Button == MouseButtons.Left)
                        this.AddTable(ClickPointL, true);
                    break;
                case LayoutClickType.InsertChart:
                    if (e.Button == MouseButtons.Left)
                        this.AddChart(ClickPointL, this._GuiContext.ChartInserted);
                    break;
                case LayoutClickType.InsertTOC:
                    // Like a table (AddTable), a contents list is not placed on the master page.
                    if (e.Button == MouseButtons.Left && !_ShowMasterPage)
                        this.AddChart(ClickPointL, this._GuiContext.TOCInserted);
                    break;
                case LayoutClickType.InsertMapScale:
                    if (e.Button == MouseButtons.Left)
                        this.AddChart(ClickPointL, this._GuiContext.MapScaleInserted);
                    break;
                case LayoutClickType.InsertNorthArrow:
                    if (e.Button == MouseButtons.Left)
                        this.AddChart(ClickPointL, this._GuiContext.NorthArrowInserted);
                    break;
                case LayoutClickType.InsertPolygon:
                    if (e.Button == MouseButtons.Left)
                        this.AddPolygon(ClickPointL);
                    break;
                case LayoutClickType.InsertPolyline:
                    if (e.Button == MouseButtons.Left)
                        this.AddPolyline(ClickPointL);
                    break;
                case LayoutClickType.InsertPoint:
                    if (e.Button == MouseButtons.Left)
                        this.AddPoint(ClickPointL);
                    break;
                case LayoutClickType.InsertText:
                    if (e.Button == MouseButtons.Left)
                        this.AddText(ClickPointL);
                    break;
                case LayoutClickType.InsertImageFromFile:
                    if (e.Button == MouseButtons.Left)
                        this.AddImage(ClickPointL, true);
                    break;
                case LayoutClickType.InsertImageFromPalette:
                    if (e.Button == MouseButtons.Left)
                        this.AddImage(ClickPointL, false);
                    break;
                case LayoutClickType.InsertCircle:
                    if (e.Button == MouseButtons.Left)
                        this.AddEllipse(ClickPointL);
                    break;
                case LayoutClickType.InsertRoundRect:
                    if (e.Button == MouseButtons.Left)
                        this.AddRoundRect(ClickPointL);
                    break;
                case LayoutClickType.InsertOle:
                    if (e.Button == MouseButtons.Left)
                        this.AddOleObject(ClickPointL);
                    break;
                case LayoutClickType.InsertLegend:
                    // A legend is only inserted when there is an active map to attach it to.
                    if (e.Button == MouseButtons.Left && _ActiveMap != null)
                        this.AddLegend(ClickPointL, ActiveMap);
                    break;
                case LayoutClickType.Zoom:
                    if (e.Button == MouseButtons.Left)
                        this.DoRectangleZoom(ClickPointL);
                    break;
                case LayoutClickType.Pan:
                    if (e.Button == MouseButtons.Left)
                        this.Pan();
                    break;
                case LayoutClickType.PickFormat:
                    if (e.Button == MouseButtons.Left)
                        this.PickFormat(ClickPointL);
                    break;
                case LayoutClickType.AddToOwner:
                    if (e.Button == MouseButtons.Left)
                        this.AddToOwner(ClickPointL);
                    break;
                case LayoutClickType.ReArrange:
                    // Rearranging also needs CanReArrange. Otherwise the left click does nothing.
                    if (e.Button == MouseButtons.Left && this.CanReArrange)
                        this.ReArrangeLayerStructure(ClickPointL);
                    break;
                case LayoutClickType.SelectByPolygon:
                    if (e.Button == MouseButtons.Left)
                        this.DoLayerSelection(ClickPointL, LayerSelectionType.Polygon);
                    break;
                case LayoutClickType.SelectByRadius:
                    if (e.Button == MouseButtons.Left)
                        this.DoLayerSelection(ClickPointL, LayerSelectionType.Ellipse);
                    break;
                case LayoutClickType.ShowDistance:
                    if (e.Button == MouseButtons.Left)
                        ShowDistance(ClickPointL);
                    break;
                case LayoutClickType.PasteFormat:
                    if (e.Button == MouseButtons.Left)
                        PasteFormat(ClickPointL, this.WorkingPage);
                    break;
            }

            // A normal double-click is handled after the mode action for this second press has
            // already run, and it gets the same UseActiveMap result.
            if (IsDoubleClick)
            {
                this.Handle_pictLayout_DoubleClicked(ClickPointL, UseActiveMap, e);
            }
        }

        /// <summary>
        /// Selects the work layer objects that all routing providers report as reachable within
        /// InfoToolDriveTime from the clicked point, going outward from the centre with the default
        /// speed profile. Holding Shift adds them to the current selection. Without an active map,
        /// a work layer or a router, it returns without changing anything.
        /// </summary>
        private void DoSelectionByDriveTime(Point ClickPointL, bool UseActiveMap, MouseButtons mouseButtons)
        {
            if (ActiveMap == null || ActiveMap.WorkLayer == null || !_Layout.Application.IsRouterPresent)
            {
                return;
            }

            bool AddToSelection = Tools.IsShiftKeyDown();
            // The router query needs the point in geographic coordinates, not layout coordinates.
            Point ClickPointGeo = ActiveMap.LayoutToGeo(ClickPointL);

            Single DriveTime = _Layout.Application.Settings.InfoToolDriveTime;

            MapLayer WorkLayer = ActiveMap.WorkLayer;

            IRoutingProvider[] Providers = _Layout.Application.RouterApi.GetProviders();
            int[] KeysInDriveTime = _Layout.Application.RouterApi.GetObjectKeysInDriveTime(WorkLayer, Providers, ClickPointGeo, DriveTime, _Layout.Application.RouterApi.DefaultSpeedProfile, IsochronDirection.FromCenter, false);

            // The clearing and every key selection happen between BeginSelection and EndSelection,
            // so they form a single selection change.
            WorkLayer.BeginSelection();
            if (!AddToSelection)
            {
                // Without Shift the layer's selection is cleared first, so the result replaces it.
                // When no keys come back, the selection ends up empty.
                WorkLayer.Layer.SelectAll(false);
            }

            foreach (int Key in KeysInDriveTime)
            {
                WorkLayer.Layer.SelectObjectByKey(Key, true);
            }

            WorkLayer.EndSelection();

            // Focus goes back to the display control after selecting.
            DisplayControl.Focus();
        }

        /// <summary>
        /// Works like the drive-time selection, but uses the InfoToolDriveDistance setting and a
        /// distance query without a speed profile. Shift adds to the selection, and a missing
        /// active map, work layer or router makes it return at once.
        /// </summary>
        private void DoSelectionByDriveDistance(Point ClickPointL, bool UseActiveMap, MouseButtons mouseButtons)
        {
            if (ActiveMap == null || ActiveMap.WorkLayer == null || !_Layout.Application.IsRouterPresent)
            {
                return;
            }

            bool AddToSelection = Tools.IsShiftKeyDown();
            Point ClickPointGeo = ActiveMap.LayoutToGeo(ClickPointL);

            // The setting is converted from meters to kilometers before the query, so a setting of
            // 5000 is passed as 5.
            Single DriveDistance = (Single)ApiTools.ConvertDistanceUnits((double)_Layout.Application.Settings.InfoToolDriveDistance, Api.GeoLengthUnit.Meter, Api.GeoLengthUnit.Kilometer);

            MapLayer WorkLayer = ActiveMap.WorkLayer;

            IRoutingProvider[] Providers = _Layout.Application.RouterApi.GetProviders();
            // Keys come back for every provider, going outward from the clicked point.
            int[] KeysInDriveDistance = _Layout.Application.RouterApi.GetObjectKeysInDriveDistance(WorkLayer, Providers, ClickPointGeo, DriveDistance, IsochronDirection.FromCenter, false);

            WorkLayer.BeginSelection();
            if (!AddToSelection)
            {
                WorkLayer.Layer.SelectAll(false);
            }

            foreach (int Key in KeysInDriveDistance)
            {
                WorkLayer.Layer.SelectObjectByKey(Key, true);
            }

            WorkLayer.EndSelection();

            DisplayControl.Focus();
        }

        /// <summary>
        /// Each wheel event zooms the active map by one step, however large Delta is. A positive
        /// Delta zooms in, and zero or a negative Delta zooms out. Nothing happens without an
        /// active map or when Signal_MouseWheel returns false.
        /// </summary>
        protected virtual void Handle_pictLayout_MouseWheel(object sender, MouseEventArgs e)
        {
            if (!this.Signal_MouseWheel(e))
            {
                return;
            }

            if (this._ActiveMap != null)
            {
                Point ClickPointL;
                ClickPointL = this._DisplayContext.ToLayout(e.Location);

                // Inside the map's rectangle the zoom is centred on the geographic point under the
                // cursor. Outside it, the overloads without a point are called.
                if (this._ActiveMap.Rectangle.IsPointInsideL(ClickPointL))
                {
                    // call zoonIn/out each time
                    Point ClickPointG = _ActiveMap.LayoutToGeo(ClickPointL);
                    if (e.Delta > 0)
                    {
                        _ActiveMap.ZoomIn(ClickPointG);
                    }
                    else
                    {
                        _ActiveMap.ZoomOut(ClickPointG);
                    }

                }
                else
                {
                    // call zoonIn/out each time
                    if (e.Delta > 0)
                    {
                        _ActiveMap.ZoomIn();
                    }
                    else
                    {
                        _ActiveMap.ZoomOut();
                    }
                }
            }
        }

        /// <summary>
        /// Handles a double-click in one of two ways. On the active map it edits an info object or
        /// toggles maximizing. Elsewhere it acts on the element under the point: it activates a
        /// map, fits an element to its size, or opens an inline editor. It stops when there is no
        /// layout or when Signal_MouseDoubleClick returns false.
        /// </summary>
        protected virtual void Handle_pictLayout_DoubleClicked(Point ClickPointL, bool UseActiveMap, MouseEventArgs e)
        {
            if (_Layout == null)
            {
                return;
            }

            if (!this.Signal_MouseDoubleClick(e))
            {
                return;
            }

            //DoubleClick on active map means, that we should end the mapping process
            if (UseActiveMap)
            {
                if (ActiveMap == null)
                {
                    return;
                }

                if (ActiveMap.WorkLayer != null)
                {
                    //Check if we hit an info object by its text - if so, do the TableCellEditing like in other cases
                    if (ActiveMap.WorkLayer.Layer.Type == LayerType.InfoObject)
                    {
                        // Retrieve the layout element depending on where the user clicked
                        int ObjectKey = ActiveMap.WorkLayer.GetObjectKeyAt(ClickPointL, _DisplayContext, true);
                        // GetObjectKeyAt returns -1 when no object is under the point, and the
                        // code then goes on to the maximize toggle.
                        if (ObjectKey != -1)
                        {
                            int ObjectIndex = ActiveMap.WorkLayer.Layer.GetObjectIndex(ObjectKey);
                            LayoutElement el = ActiveMap.WorkLayer.Layer.GetObjectLayerElement(ObjectIndex);
                            if (el != null)
                            {
                                if (el.Type == RgLayoutElementType.Text)
                                {
                                    EditTextbox((TextElement)el, ActiveMap.WorkLayer);
                                }
                                else if (el.Type == RgLayoutElementType.Ole)
                                {
                                    ActivateOleObject((OleElement)el);
                                }
                            }
                            return;
                        }
                    }
                }

                //If we are not rerurned until now, we are doubleclicked for maximize/toggle
                if (_DoubleClickMaximizeMapAllowed)
                {
                    this.MaximizeActiveMap(!this.IsMapMaximized);
                }
            }
            else
            {
                StretchType StType;

                //Double click on clik point: Change to active map, EditTextbox or EditWorkingPage depending on clicked element
                LayoutElement oSelectedElement = GetSelectedElementAt(ClickPointL, out StType);
                if (oSelectedElement != null)
                {
                    // A map becomes the active map only if it is already selected and no map is
                    // maximized, so a first click selects it and a double-click then activates it.
                    if (oSelectedElement.Type == RgLayoutElementType.Map
                        && this.IsElementSelected(oSelectedElement.Key) && !this.IsMapMaximized)
                    {
                        this.ActiveMap = (Map)oSelectedElement;
                    }
                    else if (oSelectedElement.Type == RgLayoutElementType.Text)
                    {
                        // A double-click on a stretch handle fits the text to its frame. A
                        // double-click on the body opens the text editor instead.
                        if (StType != StretchType.Undefined)
                            this.OptimizeSize(oSelectedElement, StType);
                        else
                            this.EditTextbox((TextElement)oSelectedElement, null);
                    }
                    else if (oSelectedElement.Type == RgLayoutElementType.Legend)
                    {
                        if (StType != StretchType.Undefined)
                        {
                            this.OptimizeSize(oSelectedElement, StType);
                        }
                        else
                        {
                            this.EditLegendItem(ClickPointL, (LegendElement)oSelectedElement);
                        }
                    }
                    else if (oSelectedElement.Type == RgLayoutElementType.Ole)
                    {
                        ActivateOleObject((OleElement)oSelectedElement);
                    }
                    else if (oSelectedElement.Type == RgLayoutElementType.MapLegend)
                    {
                        if (StType != StretchType.Undefined)
                        {
                            this.OptimizeSize(oSelectedElement, StType);
                        }
                        else
                        {
                            this.EditMapLegendItem(ClickPointL, (MapLegendElement)oSelectedElement);
                        }
                    }
                    else if (oSelectedElement.Type == RgLayoutElementType.Table)
                    {
                        // Refresh table if size changed
                        TableElement table = (TableElement)oSelectedElement;
                        // Double-clicking the table body edits a cell only in Selection data
                        // source mode. Of the handles, only the three bottom ones fit the table on
                        // one page; the others do nothing.
                        if (StType == StretchType.Undefined)
                        {
                            if (table.DataSourceMode == TableDataSourceMode.Selection)
                            {
                                this.EditTableCell(ClickPointL, (TableElement)oSelectedElement);
                            }
                        }
                        else
                        {
                            switch (StType)
                            {
                                case StretchType.BottomRight:
                                case StretchType.BottomLeft:
                                case StretchType.Bottom:
                                    table.FitOnOnePage();
                                    break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Diese Funktion soll den Text im Textobjekt so optimieren, dass die Textschrift so groß wie möglich ist.
        /// </summary>
        private void OptimizeSize(LayoutElement el, StretchType st)
        {
            // Only the four corner handles give an alignment, which is passed to the element's
            // OptimizeSize. Edge handles and any other value return without changes.
            ContentAlignment ca = ContentAlignment.TopLeft;
            switch (st)
            {
                case StretchType.TopLeft:
                    ca = ContentAlignment.TopLeft;
                    break;
                case StretchType.TopRight:
                    ca = ContentAlignment.TopRight;
                    break;
                case StretchType.BottomRight:
                    ca = ContentAlignment.BottomRight;
                    break;
                case StretchType.BottomLeft:
                    ca = ContentAlignment.BottomLeft;
                    break;
                default:
                    return;
            }

            // The call is chosen by runtime type. Any element other than text, legend or map
            // legend is left unchanged.
            if (el is TextElement)
            {
                ((TextElement)el).OptimizeSize(ca);
            }
            else if (el is LegendElement)
            {
                ((LegendElement)el).OptimizeSize(ca);
            }
            else if (el is MapLegendElement)
            {
                ((MapLegendElement)el).OptimizeSize(ca);
            }
        }

        /// <summary>
        /// Any exception from Activate is swallowed, so a failed OLE activation never escapes the
        /// double-click handler.
        /// </summary>
        private void ActivateOleObject(OleElement oleElement)
        {
            try
            {
                oleElement.Activate(this.Handle, this._DisplayContext);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Painting is skipped when there is no layout, no display context, when painting is
        /// disabled, or, if that check is enabled, when a maximized MDI child hides the control.
        /// The cached image is rebuilt only when SyncDisplayContextAndImage returns true.
        /// </summary>
        protected virtual void Handle_pictLayout_Paint(object sender, PaintEventArgs e)
        {
            if (_Layout == null || !_PaintEnabled || _DisplayContext == null)
            {
                return;
            }

            if(_CheckIsHiddenByMaximizedMdiChild && !(_GuiContext == null) && _GuiContext.IsHiddenByMaximizedMdiChild(this))
            {
                return;
            }

            if (SyncDisplayContextAndImage())
            {
                RefreshImage();
            }

            if (_cachedImage != null)
            {
                // The map-activation drawing is added to the cached image just before it is drawn,
                // and the paired reset runs right after, around the single DrawImage call.
                DrawMapActivationToCachedImage();
                // The cached image is drawn with its top-left at ClipBox. The selection is then
                // drawn straight onto the Graphics, so it appears above the image, and AfterPaint
                // is signalled last.
                e.Graphics.DrawImage(_cachedImage, new Point(ClipBox.Left, ClipBox.Top));
                ResetMapActivationFromCachedImage();
            }
            DrawSelection(e.Graphics);

            this.Signal_AfterPaint(e);
        }

        /// <summary>
        /// The effect stays None unless the data is accepted as a copy. Accepted data is a project
        /// explorer map resource, an ArrayList whose first item is a template folder, template file
        /// or background map, files of which Application can import a template, or a COM data
        /// object whose formats IsMapControlDragObject does not recognise.
        /// </summary>
        protected virtual void Handle_pictLayout_DragOver(object sender, DragEventArgs e)
        {
            e.Effect = DragDropEffects.None;

            if (e.Data.GetDataPresent(typeof (ProjectExplorerDragObject)))
            {
                var dragObject = (ProjectExplorerDragObject) e.Data.GetData(typeof (ProjectExplorerDragObject));

                if (dragObject.ResourceType == ProjectResourceType.Map)
                {
                    e.Effect = DragDropEffects.Copy;
                    return;
                }
            }

            // When an ArrayList is present, the method always returns after checking it, even if
            // it was rejected, so the file-drop and COM checks never run for it. A null or empty
            // list is rejected.
            ArrayList dragObject2 = null;
            if (e.Data.GetDataPresent(typeof (ArrayList)))
            {
                dragObject2 = (ArrayList) e.Data.GetData(typeof (ArrayList));

                if (dragObject2 != null && dragObject2.Count > 0)
                {
                    if (dragObject2[0] is TemplateFolder
                        || dragObject2[0] is TemplateFile
                        || dragObject2[0] is BackgroundMap)
                    {
                        e.Effect = DragDropEffects.Copy;
                    }
                }
                return;
            }
            // For files dropped from the shell, the whole list of paths goes to
            // CanImportAnyTemplateOf, so a single importable file is enough.
            if (e.Data.GetDataPresent(DataFormats.FileDrop) 
                && Application.CanImportAnyTemplateOf((string[])e.Data.GetData(DataFormats.FileDrop)))
            {
                e.Effect = DragDropEffects.Copy;
                return;
            }

            // Other COM data is accepted unless its format list marks it as a map-control drag.
            if(e.Data is System.Runtime.InteropServices.ComTypes.IDataObject)
            {
                string[] formats = e.Data.GetFormats();
                if(!this.IsMapControlDragObject(formats))
                {
                    e.Effect = DragDropEffects.Copy;
                }
            }
        }
        #endregion
    }
}
