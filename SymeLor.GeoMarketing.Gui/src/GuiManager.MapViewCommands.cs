/*
 * Carries out map commands on the active layout or layer table: it sets the layout click mode,
 * fits or zooms the map section, switches labels, shows or hides objects of the work layer, and
 * merges selected objects into a new object. Each command first looks up its target through
 * GetActiveMap, GetActiveLayoutControl, GetActiveLayerTable or GetActiveWorkLayer, and it ends
 * without a change when none is found. Label and visibility changes run inside a layout
 * transaction. StartTransaction opens it, the catch calls RollbackTransaction, and the finally
 * calls CommitTransaction, so the commit call runs on every path once the transaction has started.
 * The field _DistanceOrTimeForm is shared between calls, and mcSetClickType closes any existing
 * form before it creates a new one.
 */
using System;
using System.Windows.Forms;
using Infragistics.Win.UltraWinToolbars;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.RegioControls;
using SymeLor.GeoMarketing.Shared;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// Rfg GUI-specific utilitles related to map interaction (map control and map manipulation)
    /// </summary>
    partial class GuiManager
    {
        /// <summary>
        /// Sets the click mode of the active layout after checking the mode's preconditions. Every
        /// early return leaves the current click mode and any open distance-or-time form untouched.
        /// </summary>
        internal void mcSetClickType(LayoutClickType ct)
        {
            // Selecting by drive distance or drive time needs a router. Without one the method
            // returns before the layout is touched and shows no message here.
            if (ct == LayoutClickType.SelectByDriveDistance || ct == LayoutClickType.SelectByDriveTime)
            {
                if (!_Application.IsRouterPresent)
                {
                    return; //error should already have been displayed by outher part
                }
            }

            // When switching to ReArrange while a map is maximized, the maximized view is turned
            // off first.
            LayoutControl activeLayout = GetActiveLayoutControl();
            if (activeLayout != null)
            {
                if (activeLayout.MaximizedMap != null && ct == LayoutClickType.ReArrange)
                {
                    activeLayout.MaximizeActiveMap(false);                    
                }
            }

            // AddToOwner needs a layer that has an owner layer. The active layer table is used
            // first, then the work layer of the active map unless it is a MultiLayer. If neither
            // is found, the method returns without a hint.
            if (ct == LayoutClickType.AddToOwner)
            {
                // RGE-1083 check if there is a layer selected and if it has an owner layer
                // otherwise show a message that marking will not be possible
                Layer lyr = GetActiveLayerTable();
                if (lyr == null)
                {
                    MapLayer mapLayer = GetActiveWorkLayer();
                    if (mapLayer != null && mapLayer.Layer.Type != LayerType.MultiLayer)
                    {
                        lyr = mapLayer.Layer;
                    }
                    else
                    {
                        return;
                    }
                }
                // A layer with no owner layer gets the Msg_NoOwnerLayer hint, and the click type
                // stays as it was.
                if (lyr.OwnerLayer == null)
                {
                    GuiMessages.ShowHint(StringTable.Get("Msg_NoOwnerLayer"));
                    return;
                }
            }

            // The click type is applied only when a layout control is active. Without one, the
            // checks above still run but nothing changes.
            if (activeLayout != null)
            {
                activeLayout.ClickType = ct;


                // Each switch to drive distance or drive time closes and disposes any open
                // distance-or-time form and builds a new one. It passes true for drive distance
                // and false for drive time. Any other mode closes the form and clears the field,
                // so the form exists only while one of these two modes is set.
                if (ct == LayoutClickType.SelectByDriveDistance || ct == LayoutClickType.SelectByDriveTime)
                {
                    if (_DistanceOrTimeForm != null)
                    {
                        _DistanceOrTimeForm.Close();
                        _DistanceOrTimeForm.Dispose();
                        _DistanceOrTimeForm = null;
                    }
                    _DistanceOrTimeForm = new frmDistanceOrTime(ct == LayoutClickType.SelectByDriveDistance);
                    // The form is shown modeless, owned by the MDI parent, so the user can keep
                    // working in the layout.
                    _DistanceOrTimeForm.Show((System.Windows.Forms.IWin32Window)GuiComponentAccessor.Instance.MdiParent);
                }
                else
                {
                    if (_DistanceOrTimeForm != null)
                    {
                        _DistanceOrTimeForm.Close();
                        _DistanceOrTimeForm.Dispose();
                        _DistanceOrTimeForm = null;
                    }
                }
            }
        }

        /// <summary>
        /// Changes the visible section of the active map to fit all content, the map elements
        /// selected in the main form's map control, or the selected objects of the work layer. Both
        /// an active map and the main form are needed. SelectedObjects does nothing when the map
        /// has no work layer, and any other ft value leaves the map unchanged.
        /// </summary>
        internal void mcMapSectionFit(MapFitType ft)
        {
            {
                Map map = GetActiveMap();
                if (map == null || _mainForm == null)
                    return;

                switch (ft)
                {
                    case MapFitType.All:
                        map.FitInMap();
                        break;

                    case MapFitType.SelectedMapElements:
                        map.FitInMapElements(_mainForm.MapControl.SelectedMapElements);
                        break;
                    case MapFitType.SelectedObjects:
                        if (map.WorkLayer != null)
                            map.FitInSelectedObjects(map.WorkLayer.Key);
                        break;
                }
            }
        }

        /// <summary>
        /// Returns the active map to its previous section through ZoomBack. Without an active map
        /// it does nothing.
        /// </summary>
        internal void mcMapSectionZoomBack()
        {
            {
                Map map = GetActiveMap();
                if (map == null)
                    return;

                map.ZoomBack();
            }
        }

        /// <summary>
        /// Sets labels to OnAuto for each layer returned by getMapLayersToApplyAttributes, with all
        /// layers changed inside one TA_FormatLabel transaction. If the list is null, the call ends
        /// before the transaction starts.
        /// </summary>
        internal void mcMapCaptionOn()
        {
            Map map = GetActiveMap();
            if (map != null)
            {
                MapLayer[] mapLayers = getMapLayersToApplyAttributes();
                if (mapLayers == null)
                {
                    return;
                }

                map.Layout.StartTransaction("TA_FormatLabel");
                try
                {
                    for (int iMapLayer = 0; iMapLayer < mapLayers.Length; iMapLayer++)
                    {
                        // The label index is read for every layer, but MultiLayer entries are
                        // skipped and keep their label state.
                        int labelIndex = GetAssignIndex(mapLayers[iMapLayer].Layer);

                        if (mapLayers[iMapLayer].Layer.Type != LayerType.MultiLayer)
                        {
                            mapLayers[iMapLayer].SetLabelVisibility(labelIndex, LabelVisibility.OnAuto);
                        }
                    }
                }
                catch
                {
                    map.Layout.RollbackTransaction();
                }
                finally
                {
                    map.Layout.CommitTransaction();
                }
            }
        }

        /// <summary>
        /// Works like mcMapCaptionOn but sets LabelVisibility.Off, skipping MultiLayer entries in
        /// the same way.
        /// </summary>
        internal void mcMapCaptionOff()
        {
            Map map = GetActiveMap();
            if (map != null)
            {
                MapLayer[] mapLayers = getMapLayersToApplyAttributes();
                if (mapLayers == null)
                {
                    return;
                }

                map.Layout.StartTransaction("TA_FormatLabel");
                try
                {
                    for (int iMapLayer = 0; iMapLayer < mapLayers.Length; iMapLayer++)
                    {
                        int labelIndex = GetAssignIndex(mapLayers[iMapLayer].Layer);

                        if (mapLayers[iMapLayer].Layer.Type != LayerType.MultiLayer)
                        {
                            mapLayers[iMapLayer].SetLabelVisibility(labelIndex, LabelVisibility.Off);
                        }
                    }
                }
                catch
                {
                    map.Layout.RollbackTransaction();
                }
                finally
                {
                    map.Layout.CommitTransaction();
                }
            }
        }

        /// <summary>
        /// Works like mcMapCaptionOn but sets LabelVisibility.Automatic inside the same kind of
        /// transaction.
        /// </summary>
        private void mcMapCaptionAuto()
        {
            Map map = GetActiveMap();
            if (map != null)
            {
                MapLayer[] mapLayers = getMapLayersToApplyAttributes();
                if (mapLayers == null)
                {
                    return;
                }

                map.Layout.StartTransaction("TA_FormatLabel");
                try
                {
                    for (int iMapLayer = 0; iMapLayer < mapLayers.Length; iMapLayer++)
                    {
                        int labelIndex = GetAssignIndex(mapLayers[iMapLayer].Layer);

                        if (mapLayers[iMapLayer].Layer.Type != LayerType.MultiLayer)
                        {
                            mapLayers[iMapLayer].SetLabelVisibility(labelIndex, LabelVisibility.Automatic);
                        }
                    }
                }
                catch
                {
                    map.Layout.RollbackTransaction();
                }
                finally
                {
                    map.Layout.CommitTransaction();
                }
            }
        }

        /// <summary>
        /// Shows the label optimization dialog for the layers from getMapLayersToApplyAttributes
        /// and arranges their labels on OK. Unlike the other caption commands, it also returns on
        /// an empty list, and it does not check the active map.
        /// </summary>
        private void mcMapCaptionArrange()
        {
            Map map = GetActiveMap();
            MapLayer[] mapLayers = getMapLayersToApplyAttributes();
            if( mapLayers == null || mapLayers.Length == 0)
            {
                return; 
            }

            frmOptimizeCaptions form = new frmOptimizeCaptions();
            // Shifting is enabled if CheckMovable is true for at least one layer. The loop stops
            // at the first such layer.
            bool movable = false;
            foreach (MapLayer mapLayer in mapLayers)
            {
                movable = (movable || CheckMovable(mapLayer));
                if (movable) break;
            }
            form.ShiftEnabled = movable;

            // Hiding unmarked points is offered only if at least one of the layers is a Points
            // layer.
            bool hasPoints = false;
            foreach (MapLayer mapLayer in mapLayers)
            {
                hasPoints = (hasPoints || mapLayer.Layer.Type == LayerType.Points);
                if (hasPoints) break;
            }
            form.HidePointsEnabled = hasPoints;


            if (form.ShowDialog(_mainForm) == DialogResult.OK)
            {
                try
                {
                    // The map of the first layer gets the whole list along with the four dialog
                    // choices. A TransactionCancelledException is caught and ignored, so a
                    // cancelled arrangement ends the command without a message.
                    mapLayers[0].Map.ArrangeLabels(
                                                mapLayers,
                                                form.AllowEnable,
                                                form.AllowShift,
                                                form.AllowDisable,
                                              form.HidePointsWhenUnmarked);

                }
                catch (TransactionCancelledException) { }
            }
        }

        /// <summary>
        /// Delegates label column setup to showLabelColumnsDefiner.
        /// </summary>
        internal void mcMapCaptionConfig()
        {
            showLabelColumnsDefiner();
        }


        /// <summary>
        /// Calls SetObjectsVisible(-2, true) on the work layer and then clears the layer's
        /// selection, both inside one TA_MapLayer_ShowObjects transaction. It needs an active map
        /// with a work layer.
        /// </summary>
        internal void mcMapShowObjects()
        {
            Map map = GetActiveMap();
            if (map != null && map.WorkLayer != null)
            {
                map.Layout.StartTransaction("TA_MapLayer_ShowObjects");
                try
                {
                    map.WorkLayer.SetObjectsVisible(-2, true);
                    map.WorkLayer.Layer.SelectAll(false);
                }
                catch
                {
                    map.Layout.RollbackTransaction();
                }
                finally
                {
                    map.Layout.CommitTransaction();
                }
            }
        }

        /// <summary>
        /// Counterpart of mcMapShowObjects. It calls SetObjectsVisible(-2, false) and clears the
        /// selection inside a TA_MapLayer_HideObjects transaction.
        /// </summary>
        internal void mcMapHideObjects()
        {
            Map map = GetActiveMap();
            if (map != null && map.WorkLayer != null)
            {
                map.Layout.StartTransaction("TA_MapLayer_HideObjects");
                try
                {
                    map.WorkLayer.SetObjectsVisible(-2, false);
                    map.WorkLayer.Layer.SelectAll(false);
                }
                catch
                {
                    map.Layout.RollbackTransaction();
                }
                finally
                {
                    map.Layout.CommitTransaction();
                }
            }
        }

        /// <summary>
        /// Calls SetObjectsVisible(-3, true). Unlike the methods next to it, it opens no
        /// transaction and leaves the selection unchanged.
        /// </summary>
        internal void mcMapShowAllObjects()
        {
            Map map = GetActiveMap();
            if (map != null && map.WorkLayer != null)
            {
                map.WorkLayer.SetObjectsVisible(-3, true);
            }
        }

        /// <summary>
        /// Hides the objects of the work layer that are not selected and then clears the selection,
        /// inside a TA_MapLayer_HideObjects transaction.
        /// </summary>
        internal void mcMapHideAllObjectsExceptSelected()
        {
            Map map = GetActiveMap();
            if (map != null && map.WorkLayer != null)
            {
                map.Layout.StartTransaction("TA_MapLayer_HideObjects");
                try
                {
                    map.WorkLayer.SetNotSelectedObjectsVisible(false);
                    map.WorkLayer.Layer.SelectAll(false);
                }
                catch
                {
                    map.Layout.RollbackTransaction();
                }
                finally
                {
                    map.Layout.CommitTransaction();
                }
            }
        }

        /// <summary>
        /// Aggregates the selected objects on the current layer,
        /// to a new layer with given name
        /// </summary>
        internal void mcMapAggregateSelectedObjects()
        {
            {
                // newId stays empty unless the id dialog returns a value, and aggregation runs
                // only when it is non-empty.
                string newId = "";

                #region "  Layer-Tables   "
                // The active layer table takes priority. The map's work layer is used only when no
                // table is active or the table is a MultiLayer.
                Layer activeTable = GetActiveLayerTable();
                if (activeTable != null && activeTable.Type != LayerType.MultiLayer)
                {
                    if (!activeTable.IsAnySelected())
                    {
                        GuiMessages.ShowHint(StringTable.Get("Msg_NothingSelected"));
                        return;
                    }

                    // The id is checked with CheckIdType.MustNotExist against the owner layer of
                    // the active table, not against the table itself.
                    newId = GuiMessages.RequestNewObjectId(_mainForm, StringTable.Get("DlgGetId_NewRegionLabel"),
                                                                                   activeTable.OwnerLayer, CheckIdType.MustNotExist);

                    if (newId != "")
                    {
                        activeTable.StartTransaction("TA_Layer_Aggregate");
                        try
                        {
                            // The wait cursor is set inside the try so that the finally restores
                            // the default cursor even if aggregation throws.
                            _mainForm.Cursor = Cursors.WaitCursor;
                            activeTable.AggregateSelectedObjects(newId);
                            // After aggregation the selection is cleared, so the merged source
                            // objects are no longer marked.
                            activeTable.SelectAll(false);
                        }
                        catch
                        {
                            activeTable.RollbackTransaction();
                        }
                        finally
                        {
                            _mainForm.Cursor = Cursors.Default;
                            activeTable.CommitTransaction();
                        }
                    }
                }
                else
                {
                    #region "   Layout-Map   "

                    // Map path. It needs an active layout control and a work layer that is not a
                    // MultiLayer; otherwise nothing happens and no hint is shown.
                    LayoutControl layoutctrl = GetActiveLayoutControl();
                    MapLayer mapLayer = GetActiveWorkLayer();
                    if (layoutctrl != null && mapLayer != null && mapLayer.Layer.Type != LayerType.MultiLayer)
                    {
                        if (!mapLayer.Layer.IsAnySelected())
                        {
                            GuiMessages.ShowHint(StringTable.Get("Msg_NothingSelected"));
                            return;
                        }


                        newId = GuiMessages.RequestNewObjectId(_mainForm, StringTable.Get("DlgGetId_NewRegionLabel"),
                                                                                       mapLayer.Layer.OwnerLayer, CheckIdType.MustNotExist);

                        if (newId != "")
                        {
                                // Refresh areas are collected while the layer and the map change.
                                // Collection is switched off and the areas are refreshed together
                                // once the owner layer has been handled.
                                layoutctrl.CollectRefreshRects = true;
                                mapLayer.Layer.StartTransaction("TA_Layer_Aggregate");
                                try
                                {
                                    _mainForm.Cursor = Cursors.WaitCursor;

                                    mapLayer.Layer.AggregateSelectedObjects(newId);
                                    mapLayer.Layer.SelectAll(false);
                                }
                                catch
                                {
                                    mapLayer.Layer.RollbackTransaction();
                                }
                                finally
                                {
                                    _mainForm.Cursor = Cursors.Default;
                                    mapLayer.Layer.CommitTransaction();
                                }

                                // if the layer has an owner layer that is not yet displayed on the map,
                                // then we add the owner layer after it
                                if (mapLayer.Layer.OwnerLayer != null)
                                {
                                    // A missing owner layer is inserted into the work layer's
                                    // parent right after it, at ElementIndex + 1. For example, a
                                    // work layer at index 2 puts the owner layer at index 3.
                                    if (!mapLayer.Map.ContainsLayer(mapLayer.Layer.OwnerLayer.Key))
                                    {
                                        int index = mapLayer.ElementIndex + 1;
                                        mapLayer.Parent.InsertLayer(mapLayer.Layer.OwnerLayer, index);
                                    }
                                }

                                layoutctrl.CollectRefreshRects = false;
                                layoutctrl.RefreshCollectedRefreshRects();
                        }
                    }
                    #endregion
                }
                #endregion
            }
        }



    }
}
