/*
 * Runs the GUI manager's map, bookmark, object-filter and calculation commands. Most commands
 * first check that the active map, layer or project is in a usable state, show a hint and return
 * if it is not, and otherwise open a dialog or wizard owned by the main form. Edits to layer or
 * layout data run inside a layer or layout transaction that is started before the change and
 * committed in a finally block. Several commands load a project resource that is not locally open
 * and close it again afterwards, so its open state ends as it was found. IsMapLayerInClipboard
 * reads the shared _CopiedMapLayer field to decide whether a copied map layer can still be pasted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Resources;

using System.Collections.ObjectModel;

using System.Drawing.Imaging;


using SymeLor.GeoMarketing.Shared;
using ProjectResourceType = SymeLor.GeoMarketing.Api.ProjectResourceType;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Wizard;
using SymeLor.GeoMarketing.Gui.Forms.Kruscht;

using SymeLor.GeoMarketing.RegioControls;




namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// mcXXX = menu command
    /// tbXXX = toolbar button
    /// twXXX = toolwindow
    /// tnXXX = treenode from treeview
    /// </summary>
    internal partial class GuiManager : IGuiManager, IGuiContext
    {
        /// <summary>
        /// Has two paths. If a non-raster layer table is active, the selected objects are
        /// aggregated at once into an owner object whose id the user types in. Otherwise, if the
        /// active layout's work layer is non-raster, the layout switches into a click mode. Both
        /// paths need an owner layer and at least one selected object, and each shows a hint when
        /// either is missing.
        /// </summary>
        internal void mcMapAddToOwner()
        {
            string newObjectsId = "";
            Layer layer = GetActiveLayerTable();
            if (layer != null && layer.Type != LayerType.Raster)
            {
                if (layer.OwnerLayer == null)
                {
                    GuiMessages.ShowHint(StringTable.Get("Msg_NoOwnerLayer"));
                    return;
                }

                if (layer.IsAnySelected() == false)
                {
                    GuiMessages.ShowHint(StringTable.Get("Msg_NothingSelected"));
                    return;
                }

                // An empty string means the id dialog was cancelled. In that case nothing is
                // changed, and the method still returns at the return below.
                newObjectsId = GuiMessages.RequestNewObjectId(_mainForm, StringTable.Get("DlgGetId_AddToOwnerLabel"), layer.OwnerLayer, CheckIdType.None);
                if (newObjectsId != "")
                {
                    layer.StartTransaction("TA_Layer_Aggregate");
                    try
                    {
                        _mainForm.Cursor = Cursors.WaitCursor;
                        // The aggregation and the selection reset happen inside the
                        // "TA_Layer_Aggregate" transaction, and the wait cursor covers this work.
                        layer.AddSelectedObjectsToOwner(newObjectsId);
                        // Clearing the selection means that repeating the command right away stops
                        // at the Msg_NothingSelected hint.
                        layer.SelectAll(false);
                    }
                    catch (Exception ex)
                    {
                        // The user is shown the error, and execution continues into finally.
                        layer.RollbackTransaction();
                        GuiMessages.ShowError(ex.Message);

                    }
                    finally
                    {
                        _mainForm.Cursor = Cursors.Default;
                        layer.CommitTransaction();
                    }
                }

                // This return keeps the layout path below from running whenever a non-raster table
                // layer was active, even if the id dialog was cancelled.
                return;
            }

            // This path is reached only when no layer table is active or the active table is
            // raster.
            LayoutControl layoutControl = GetActiveLayoutControl();

            if ((layoutControl != null) && (layoutControl.ActiveMap != null) && (layoutControl.ActiveMap.WorkLayer != null) && (layoutControl.ActiveMap.WorkLayer.Layer.Type != LayerType.Raster))
            {
                if (layoutControl.ActiveMap.WorkLayer.Layer.OwnerLayer == null)
                {
                    GuiMessages.ShowHint(StringTable.Get("Msg_NoOwnerLayer"));
                    return;
                }

                if (layoutControl.ActiveMap.WorkLayer.Layer.IsAnySelected() == false)
                {
                    GuiMessages.ShowHint(StringTable.Get("Msg_NothingSelected"));
                    return;
                }

                // Only the click mode is set here. The aggregation itself happens later, when the
                // user clicks on the layout control.
                layoutControl.ClickType = LayoutClickType.AddToOwner;
            }        
        }

        /// <summary>
        /// Removes the selected objects from their owner objects. An active layer table is used
        /// whatever its type. Without a table, the active work layer is used, but only if it is not
        /// raster; otherwise the method returns without a message.
        /// </summary>
        internal void mcMapRemoveFromOwner()
        {
            Layer layer = GetActiveLayerTable();
            if (layer == null)
            {
                MapLayer mapLayer = GetActiveWorkLayer();
                if ((mapLayer != null) && (mapLayer.Layer.Type != LayerType.Raster))
                    layer = mapLayer.Layer;
                else
                    return;
            }

            if (layer.OwnerLayer == null)
            {
                GuiMessages.ShowHint(StringTable.Get("Msg_NoOwnerLayer"));
                return;
            }

            if (layer.IsAnySelected() == false)
            {
                GuiMessages.ShowHint(StringTable.Get("Msg_NothingSelected"));
                return;
            }
            // This uses the same transaction pattern as mcMapAddToOwner, and errors are reported
            // the same way.
            layer.StartTransaction("TA_Layer_Aggregate");
            try
            {
                _mainForm.Cursor = Cursors.WaitCursor;
                // Runs under the same "TA_Layer_Aggregate" transaction name as the add command.
                layer.RemoveSelectedObjectsFromOwner();
                // Clears the selection afterwards, as mcMapAddToOwner does.
                layer.SelectAll(false);
            }
            catch (Exception ex)
            {
                layer.RollbackTransaction();
                GuiMessages.ShowError(ex.Message);
            }
            finally
            {
                _mainForm.Cursor = Cursors.Default;
                layer.CommitTransaction();
            }
        }

        /// <summary>
        /// Gives the dialog the map's current grid description. A new description is written back
        /// only on OK, so Cancel leaves the map's grid as it was.
        /// </summary>
        internal void mcMapGrid()
        {
            Map map = GetActiveMap();
            if (map != null)
            {
                frmMapGrid dialog = new frmMapGrid(map.MapGrid);
                dialog.StartPosition = FormStartPosition.CenterParent;
                if (dialog.ShowDialog(_mainForm) == DialogResult.OK)
                {
                    map.MapGrid = dialog.MapGridDescription;
                }
                dialog.Dispose();
            }
        }

        internal void mcMapOptimizeLayerOrder()
        {
            // Reads the activated map through GuiComponentAccessor instead of GetActiveMap, and
            // simply does nothing when there is none.
            Api.Map map = GuiComponentAccessor.Instance.ActivatedMap;
            if (map != null)
            {
                map.AutoOrder();
            }
        }

        /// <summary>
        /// The ribbon's Insert*Layer tools: an empty layer of the tool's type in the active map,
        /// made as the layer list's context menu makes one.
        /// </summary>
        internal void mcInsertLayer(string toolKey)
        {
            // Without an active map no layer is created. Tool keys not matched by the switch are
            // ignored.
            if (GetActiveMap() == null)
                return;
            switch (toolKey)
            {
                case "InsertPointLayer":
                    // The second argument is the resource key of the new layer's default name, for
                    // example "NewLayer_Point" for a point layer.
                    _mainForm.MapControl.NewLayer(LayerType.Point, "NewLayer_Point");
                    break;
                case "InsertAreaLayer":
                    _mainForm.MapControl.NewLayer(LayerType.Polygon, "NewLayer_Polygon");
                    break;
                case "InsertLineLayer":
                    _mainForm.MapControl.NewLayer(LayerType.Line, "NewLayer_Line");
                    break;
                case "InsertObjectLayer":
                    _mainForm.MapControl.NewLayer(LayerType.Object, "NewLayer_Object");
                    break;
                // A region layer is created as a Polygon layer. It differs from InsertAreaLayer
                // only in the name key passed, "NewLayer_SegmentedPolygon".
                case "InsertRegionLayer":
                    _mainForm.MapControl.NewLayer(LayerType.Polygon, "NewLayer_SegmentedPolygon");
                    break;
            }
        }

        /// <summary>
        /// Gives the dialog the application's list of projections and the map's current projection.
        /// The map's projection is replaced only when the dialog returns OK.
        /// </summary>
        internal void mcMapProjection()
        {
            if (GetActiveMap() != null)
            {
                frmProjectionProperties dlg = new frmProjectionProperties(_Application.Projections, GetActiveMap().Projection);
                dlg.StartPosition = FormStartPosition.CenterParent;
                if (dlg.ShowDialog(_mainForm) == DialogResult.OK)
                {
                    GetActiveMap().Projection = dlg.CurrentProjection;
                }
                dlg.Dispose();
            }
        }

        /// <summary>
        /// Proposes a name built from the existing bookmarks and lets the user change it. The final
        /// name is made unique against the same collection. The new bookmark stores the map's
        /// current central point and scale. The whole collection is then written back with
        /// SetBookmarks; Cancel changes nothing.
        /// </summary>
        internal void mcMapNewBookmark()
        {
            Map map = GetActiveMap();
            if (map != null)
            {
                Collection<MapBookmark> bookmarks = _Application.Project.GetBookmarks();
                String nameToSet = GuiTools.CreateNameForNewMapBookmark(bookmarks);
                frmGetBookmarkName dialog = new frmGetBookmarkName(nameToSet);
                if (dialog.ShowDialog(_mainForm) == DialogResult.OK)
                {
                    nameToSet = GetUniqueBookmarkName(dialog.BookmarkName, bookmarks);
                    MapBookmark bookmark = new MapBookmark(nameToSet, map.CentralPoint, map.Scale);
                    bookmarks.Add(bookmark);
                    _Application.Project.SetBookmarks(bookmarks);
                }
                dialog.Dispose();
            }
        }

        /// <summary>
        /// Returns name unchanged when there are no bookmarks. Otherwise the suffix " (n)" is
        /// always built from the original name, so suffixes never stack. Example with existing
        /// bookmarks "Home" and "Home (1)" and name "Home": the first pass finds "Home" and gives
        /// "Home (1)" with appdendix 2, the next pass finds that and gives "Home (2)", and the
        /// third pass finds no match and returns "Home (2)".
        /// </summary>
        internal string GetUniqueBookmarkName(string name, Collection<MapBookmark> bookmarks)
        {
            if (bookmarks == null || bookmarks.Count == 0)
            {
                return name;
            }

            string newName = name;
            bool nameUnique = false;
            int appdendix = 1;

            // Any match breaks the pass early with nameUnique false, and the next pass starts from
            // the first bookmark. Only a full pass with no match can end with nameUnique true,
            // because each mismatch sets it and a match resets it before breaking.
            while (!nameUnique)
            {
                for (int i = 0; i < bookmarks.Count; i++)
                {
                    // The string == comparison is ordinal and case-sensitive, so "home" and "Home"
                    // count as different names.
                    if (bookmarks[i].Name == newName)
                    {
                        newName = name + " (" + appdendix + ")";
                        appdendix += 1;
                        nameUnique = false; //just as a reminder - this won't change
                        break; //break out, check all with new name
                    }
                    else
                    {
                        nameUnique = true;
                    }
                }
            }

            return newName;
        }

        internal void mcMapGotoBookmark(MapBookmark mbm)
        {
            Map map = GetActiveMap();
            if (map != null)
            {
                // Moves the active map to the bookmark's central point and scale. mbm must not be
                // null, because its members are read directly.
                map.ShowSection(mbm.CentralPoint, mbm.Scale);
            }
        }

        internal void mcMapManageBookmarks()
        {
            Map map = GetActiveMap();
            if (map != null)
            {
                frmMapBookmarks dialog = new frmMapBookmarks();
                // The dialog receives the project's bookmarks together with the map's current
                // central point and scale.
                dialog.Init(_Application.Project.GetBookmarks(), map.CentralPoint, map.Scale);
                dialog.StartPosition = FormStartPosition.CenterParent;

                if (dialog.ShowDialog(_mainForm) == DialogResult.OK)
                {
                    // On OK the project's whole bookmark collection is replaced by the one the
                    // dialog returns.
                    _Application.Project.SetBookmarks(dialog.GetBookmarks());
                }

                dialog.Dispose();
            }
        }

        private void mcMapBookmarkPrevious()
        {
            Map map = GetActiveMap();
            if (map != null)
            {
                // Stepping through bookmarks is handled by the toolbar. This method only requires
                // an active map.
                _Toolbar.PreviousBookmark();
            }
        }

        private void mcMapBookmarkNext()
        {
            Map map = GetActiveMap();
            if (map != null)
            {
                _Toolbar.NextBookmark();
            }
        }

        /// <summary>
        /// Writes the project's bookmarks to the chosen file. The dialog opens in the configured
        /// export path.
        /// </summary>
        private void mcMapBookmarkExport()
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Title = StringTable.Get("tbMapBookmarkExport_ToolTip");
            saveFileDialog.Filter = StringTable.Get("MapBookmarkExportFilter");
            saveFileDialog.InitialDirectory = _Application.Settings.ExportPath;
            if (saveFileDialog.ShowDialog(_mainForm) == DialogResult.OK)
            {
                _Application.Project.SaveBookmarksToFile(saveFileDialog.FileName);
                // When the LRUExport setting is on, the folder of the chosen file becomes the new
                // export path, so the next export or import dialog opens there.
                if (GuiComponentAccessor.Instance.RegioApplication.Settings.LRUExport)
                {
                    GuiComponentAccessor.Instance.RegioApplication.Settings.ExportPath = Path.GetDirectoryName(saveFileDialog.FileName);
                }                
            }
        }

        private void mcMapBookmarkImport()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Title = StringTable.Get("tbMapBookmarkImport_ToolTip");
            openFileDialog.Filter = StringTable.Get("MapBookmarkExportFilter");
            openFileDialog.InitialDirectory = _Application.Settings.ExportPath;
            if (openFileDialog.ShowDialog(_mainForm) == DialogResult.OK)
            {
                // Reads bookmarks from the chosen file into the project. The same filter resource
                // and the same LRUExport handling as the export command are used.
                _Application.Project.LoadBookmarksFromFile(openFileDialog.FileName, true);
                if (GuiComponentAccessor.Instance.RegioApplication.Settings.LRUExport)
                {
                    GuiComponentAccessor.Instance.RegioApplication.Settings.ExportPath = Path.GetDirectoryName(openFileDialog.FileName);
                }                
            }
        }

        internal void mcMapLayoutGenerator()
        {
            Map map = this.GetActiveMap();
            if (map != null)
            {
                // 1) checken, ob ein gültiger layer vorhanden

                int iAnz = 0;
                // The loop stops at the first polygon or point layer, so iAnz can only be 0 or 1
                // and works as a found flag.
                for (int i = 0; i < map.MapLayers.Count; i++)
                {
                    if (map.MapLayers[i].Layer.Type == LayerType.Polygon || map.MapLayers[i].Layer.Type == LayerType.Point)
                    {
                        iAnz++;
                        break;
                    }
                }
                if (iAnz == 0)
                {
                    GuiMessages.ShowHint(StringTable.Get("GuiManagerLayoutGeneratorFoundNoLayers"));
                    return;
                }

                // The generator receives this GUI manager and the active map as its source. Its
                // dialog result is not checked.
                LayoutGenerator dialog = new LayoutGenerator(this);
                dialog.SourceMap = this.GetActiveMap();
                dialog.ShowDialog(_mainForm);
                dialog.Dispose();
            }
        }

        /// <summary>
        /// Runs only when the activated work layer has a filter. It clears the filter text and
        /// deactivates the filter together in one layout transaction. On an exception it rolls back
        /// and rethrows, and the finally block still calls CommitTransaction.
        /// </summary>
        private void mcMapFilterRemove()
        {
            MapLayer mtm = this.ActivatedWorkLayer;
            if (mtm != null)
            {
                if (mtm.ObjectFilter != null)
                {
                    mtm.Map.Layout.StartTransaction("TA_RemoveObjectFilter");
                    try
                    {
                        mtm.ObjectFilter = null;
                        mtm.ObjectFilterActive = false;
                    }
                    catch
                    {
                        mtm.Map.Layout.RollbackTransaction();
                        throw;
                    }
                    finally
                    {
                        mtm.Map.Layout.CommitTransaction();
                    }
                }
            }
        }

        /// <summary>
        /// Opens the selection dialog for the work layer's own layer, with the selection properties
        /// hidden. A non-empty filter is loaded into the dialog first. A null or empty filter gives
        /// an empty dialog.
        /// </summary>
        private void mcMapFilterEdit()
        {
            MapLayer mtm = this.ActivatedWorkLayer;
            if (mtm != null)
            {
                frmSelection dialog = new frmSelection(mtm.Layer);
                dialog.SetSelectionPropertiesInvisible();

                if (mtm.ObjectFilter != null && mtm.ObjectFilter != "" && mtm.ObjectFilterValid)
                {
                    //Initialize special and extended select option at once 
                    SelectionCondition[] conds = null;
                    bool andConjunction = true; //init to andConjunction
                    // For a valid filter, the predicate is split into single conditions plus an
                    // and/or flag. If no conditions come back, the raw filter text is loaded
                    // instead.
                    mtm.Layer.AnalysePredicate(ActivatedWorkLayer.ObjectFilter, out conds, out andConjunction);
                    if (conds != null)
                    {
                        dialog.InitializeDialog(conds, andConjunction);
                    }
                    else
                    {
                        dialog.InitializeDialog(mtm.ObjectFilter);
                    }
                }

                // An invalid filter cannot be split, so its raw text is loaded and the user can
                // correct it.
                if (mtm.ObjectFilter != null && mtm.ObjectFilter != "" && !mtm.ObjectFilterValid)
                {
                    dialog.InitializeDialog(mtm.ObjectFilter);
                }

                if (dialog.ShowDialog(_mainForm) == DialogResult.OK)
                {
                    SelectionSettings settings = dialog.GetSelectionSettings();
                    mtm.Map.Layout.StartTransaction("TA_SetObjectFilter");

                    try
                    {
                        // On OK the dialog's extended selection text becomes the new filter, and
                        // the filter is switched on in the same transaction.
                        mtm.ObjectFilter = settings.ExtendedSelectionText;

                        if (!(mtm.ObjectFilterActive))
                        {
                            mtm.ObjectFilterActive = true;
                        }
                    }
                    catch
                    {
                        mtm.Map.Layout.RollbackTransaction();
                        throw;
                    }
                    finally
                    {
                        mtm.Map.Layout.CommitTransaction();
                        // The selection settings are recorded in DialogManager inside the finally
                        // block, so they are stored even when setting the filter throws.
                        DialogManager.Instance.AddSelectionSetting(settings);
                    }
                }
            }
        }

        /// <summary>
        /// A valid filter is simply switched on or off inside its own layout transaction. When the
        /// filter is not valid, the edit dialog opens instead, and the filter is switched on only
        /// if the user confirms a new one.
        /// </summary>
        private void mcMapFilterOnOff()
        {
            MapLayer mtm = this.ActivatedWorkLayer;
            if (mtm != null && mtm.ObjectFilterValid)
            {
                mtm.Map.Layout.StartTransaction("TA_SetObjectFilter");
                mtm.ObjectFilterActive = !(mtm.ObjectFilterActive);
                mtm.Map.Layout.CommitTransaction();
            }
            else if (mtm != null && !mtm.ObjectFilterValid)
            {
                this.mcMapFilterEdit();
            }
        }

        internal void mcCalculateRoutedDistances()
        {
            // Without a router the command returns quietly, with no hint shown.
            if (!GuiComponentAccessor.Instance.RegioApplication.IsRouterPresent)
            {
                return;
            }

            bool anyLayerFound = false;
            for (int i = 0; i < _Application.Project.Layers.Count; i++)
            {
                // The distance wizard needs at least one point, street-segment or polygon layer in
                // the project. Layers that are not in any map also count.
                if ((_Application.Project.Layers[i].Type == LayerType.Point)
                    || (_Application.Project.Layers[i].Type == LayerType.StreetSegment)
                    || (_Application.Project.Layers[i].Type == LayerType.Polygon))
                {
                    anyLayerFound = true;
                    break;
                }
            }

            if (!anyLayerFound)
            {
                GuiMessages.ShowHint(StringTable.Get("CreateDistances_NoLayersFound"));
                return;
            }

            DistanceTableWizard dialog = new DistanceTableWizard();
            // Unlike most commands here, this wizard is owned by the MDI parent rather than by
            // _mainForm.
            dialog.ShowDialog(GuiComponentAccessor.Instance.MdiParent);
            dialog.Dispose();
        }

        internal void mcCalculateZones()
        {
            if (!GuiComponentAccessor.Instance.RegioApplication.IsRouterPresent)
            {
                return;
            }

            bool anyLayerFound = false;
            // The loop does not stop at the first match. The result is the same: the flag is true
            // if any project layer is a point layer.
            for (int i = 0; i < _Application.Project.Layers.Count; i++)
            {
                if ((_Application.Project.Layers[i].Type == LayerType.Point))
                {
                    anyLayerFound = true;
                }
            }

            if (!anyLayerFound)
            {
                GuiMessages.ShowHint(StringTable.Get("CreateCircles_NoPointLayersFound"));
                return;
            }

            ZonesWizard dialog = new ZonesWizard(_Application.Project);
            dialog.ShowDialog(_mainForm);
            dialog.Dispose();
        }

        /// <summary>
        /// Unlike the zones and distance commands, circles need no router, only a point layer in
        /// the project.
        /// </summary>
        internal void mcCalculateCircles()
        {
            bool anyLayerFound = false;
            for (int i = 0; i < _Application.Project.Layers.Count; i++)
            {
                if ((_Application.Project.Layers[i].Type == LayerType.Point))
                {
                    anyLayerFound = true;
                }
            }

            if (!anyLayerFound)
            {
                GuiMessages.ShowHint(StringTable.Get("CreateCircles_NoPointLayersFound"));
                return;
            }

            CircleWizard dialog = new CircleWizard(_Application.Project);
            dialog.ShowDialog(_mainForm);
            dialog.Dispose();

        }

        private void mcCalculateLocationAllocation(Activity activity = null)
        {
            // The whole command is skipped silently unless the "LocationAllocation" feature is
            // supported.
            if (FeatureManager.SupportsFeature("LocationAllocation"))
            {
                bool found = false;
                foreach (Api.Layer layer in _Application.Project.Layers)
                {
                    // A segmented polygon layer has to exist before the dialog opens; otherwise a
                    // hint is shown.
                    if ((layer.Type == LayerType.Polygon) && (layer.IsSegmented))
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    GuiMessages.ShowHint(StringTable.Get("LocationAllocationNoBaseLayerAvailable"));
                    return;
                }

                using (frmLocationAllocation dialog = new frmLocationAllocation())
                {
                    // A false result from Initialize means the project has nothing the dialog can
                    // work on, and an error is shown instead of the dialog.
                    if (!dialog.Initialize(_Application.Project))
                    {
                        GuiMessages.ShowError(StringTable.Get("NoLayerForLocationAllocation"));
                        return;
                    }

                    if (activity != null)
                    {
                        // An optional activity is passed on to the dialog after the project.
                        dialog.Initialize(activity);
                    }


                    if (dialog.ShowDialog(_mainForm) == DialogResult.OK)
                    {
                        // OK with an empty flag layer key changes no map and shows no result.
                        if (dialog.FlagLayerKey == "")
                        {
                            return;
                        }

                        Api.Map map = GuiComponentAccessor.Instance.ActivatedMap;
                        if (map == null)
                        {
                            // When no map is activated, a default map is created so the result
                            // layers have somewhere to go.
                            GuiComponentAccessor.Instance.CreateDefaultMap();
                            map = GuiComponentAccessor.Instance.ActivatedMap;
                        }

                        // Adding the demand layer, its owner layer and the flag layer is one
                        // undoable layout step. Layers already in the map are left as they are.
                        map.Layout.StartTransaction("TA_FormatLocationAllocation");
                        try
                        {
                            // make sure that demand layer is in the map
                            if (!map.ContainsLayer(dialog.DemandLayerKey))
                            {
                                MapLayer demandMapLayer = map.InsertSorted(map.Layout.Project.Layers[dialog.DemandLayerKey]);
                                demandMapLayer.SetLabelsVisible(-3, false);
                            }

                            // make sure that demand owner layer is in the map
                            if (!map.ContainsLayer(map.Layout.Project.Layers[dialog.DemandLayerKey].OwnerLayer.Key))
                            {
                                MapLayer demandOwnerMapLayer = map.InsertSorted(map.Layout.Project.Layers[dialog.DemandLayerKey].OwnerLayer);
                                demandOwnerMapLayer.SetLabelsVisible(-3, false);
                            }

                            // make sure that flagable map layer / point layer is in the map
                            if (!map.ContainsLayer(dialog.FlagLayerKey))
                            {
                                // A newly added flag layer is drawn as constant red symbols of
                                // size 3. It has labels from the id column, anchored at the top
                                // centre, in an 8.25-point black font on a transparent background,
                                // and the labels start hidden.
                                MapLayer flagLayer = map.InsertSorted(map.Layout.Project.Layers[dialog.FlagLayerKey]);
                                RgSymbol symbol = new RgSymbol(Color.Red);
                                symbol.Size = 3.0F;
                                flagLayer.Presentations.Individual.SetSymbol(-3, symbol, AttributeUpdateType.All);

                                flagLayer.LabelOverlappingControlActive = true;
                                flagLayer.LabelColumns = new string[] { flagLayer.Layer.IdColumn.Key };
                                flagLayer.SetLabelsVisible(-3, false);
                                flagLayer.HasConstantSymbols = true;
                                flagLayer.HasConstantFonts = true;
                                flagLayer.SetLabelDescription(-3, new LabelDescription11(ApiLabelPositionType.FreeWithAnchor, null, ContentAlignment.TopCenter, HorizontalAlignment.Center, 0));
                                flagLayer.SetLabelFont(-3, new RgFont(new Font("Arial Unicode MS", 8.25F, FontStyle.Regular), Color.Black, Color.Transparent), AttributeUpdateType.All);
                            }

                        }
                        catch
                        {
                            map.Layout.RollbackTransaction();
                            throw;
                        }
                        finally
                        {
                            map.Layout.CommitTransaction();
                        }


                        // Coverage is formatted with "P2", so 0.8734 appears as 87.34 % in the
                        // current culture's format. The average distance is passed unformatted.
                        frmLocationAllocationResult resultDialog = new frmLocationAllocationResult(StringTable.Get("LocationAllocationResult", dialog.Coverage.ToString("P2"), dialog.AverageDistance));
                        resultDialog.ShowDialog(_mainForm);
                        resultDialog.Dispose();
                    }
                }
            }
        }

        private void mcCalculateHuff()
        {
            bool anyLayerFound = false;
            // The Huff wizard needs only a point layer in the project, and it also receives this
            // GUI manager.
            for (int i = 0; i < _Application.Project.Layers.Count; i++)
            {
                if ((_Application.Project.Layers[i].Type == LayerType.Point))
                {
                    anyLayerFound = true;
                }
            }

            if (!anyLayerFound)
            {
                GuiMessages.ShowHint(StringTable.Get("Huff_NoPointLayersFound"));
                return;
            }

            HuffWizard dialog = new HuffWizard(_Application.Project, this);
            dialog.ShowDialog(_mainForm);
            dialog.Dispose();
        }

        /// <summary>
        /// Has two stages. A pre-check looks for a polygon or point layer that has objects and at
        /// least one non-id column. Then the dialog runs, and on OK a new point layer is created
        /// and filled with potential values taken from the numeric non-id columns of the chosen
        /// source layer.
        /// </summary>
        private void mcCalculateLocalPotential()
        {
            bool relevantLayerFound = false;
            foreach (Layer layer in GuiComponentAccessor.Instance.RegioApplication.Project.Layers)
            {
                if (layer.Type == LayerType.Polygon || layer.Type == LayerType.Point)
                {
                    bool wasLocallyClosed = false;
                    try
                    {
                        // Closed layers are loaded just for this check. The finally block closes
                        // only the layers that were loaded here.
                        if (!layer.IsLocalOpen)
                        {
                            wasLocallyClosed = true;
                            layer.Project.LoadResource(layer);
                        }

                        if (layer.ObjectCount == 0)
                        {
                            // continue still passes through finally, so a temporarily loaded empty
                            // layer is closed again.
                            continue;
                        }

                        foreach (Column column in layer.Columns)
                        {
                            if (!column.IsIdColumn)
                            {
                                relevantLayerFound = true;
                                break;
                            }
                        }
                    }
                    finally
                    {
                        if (wasLocallyClosed)
                        {
                            layer.Project.CloseResource(layer);
                        }
                    }
                }
            }

            if (!relevantLayerFound)
            {
                // No dialog opens when no layer qualifies.
                GuiMessages.ShowMessage(StringTable.Get("NoPolygonOrPointLayersWithDataFound"));
                return;
            }

            frmCalculateLocalPotential dialog = new frmCalculateLocalPotential();
            if (dialog.Initialize())
            {
                if (dialog.ShowDialog(_mainForm) == DialogResult.OK)
                {
                    List<Column> columns = new List<Column>();
                    List<Column> potentialColumns = new List<Column>();
                    // The source layer is the one picked in the dialog. It is loaded if it is
                    // closed and closed again in the outer finally.
                    Layer layerToLocalOperateOn = dialog.SourceLayer;

                    bool locallyClosed = false;
                    try
                    {
                        if (!layerToLocalOperateOn.IsLocalOpen)
                        {
                            locallyClosed = true;
                            layerToLocalOperateOn.Project.LoadResource(layerToLocalOperateOn);
                        }

                        foreach (Column column in layerToLocalOperateOn.Columns)
                        {
                            if (!column.IsIdColumn && column.IsNumeric)
                            {
                                columns.Add(column);
                            }
                        }
                        // Without numeric non-id columns, no layer is created and the command ends
                        // without a message.
                        if (columns.Count > 0)
                        {
                            // The name comes from the "PotentialLayerOf" text with the source
                            // layer's name and is made unique among the project's layers.
                            string layerName = layerToLocalOperateOn.Project.GetUniqueResourceName(StringTable.Get("PotentialLayerOf", layerToLocalOperateOn.Name), ProjectResourceType.Layer);
                            Layer newLayer = null;
                            bool newLayerLocallyClosed = false;

                            try
                            {
                                newLayer = layerToLocalOperateOn.Project.NewLayer(layerName, LayerType.Point, null);
                                newLayer.DefaultProjection = layerToLocalOperateOn.DefaultProjection;

                                // Checking first means an existing "LayerProvidesBackgroundData"
                                // entry is overwritten rather than added a second time.
                                if (newLayer.Metadata.ContainsKey("LayerProvidesBackgroundData"))
                                {
                                    newLayer.Metadata["LayerProvidesBackgroundData"] = "True";
                                }
                                else
                                {
                                    newLayer.Metadata.Add("LayerProvidesBackgroundData", "True");
                                }

                                if (!newLayer.IsLocalOpen)
                                {
                                    newLayer.Project.LoadResource(newLayer);
                                    newLayerLocallyClosed = true;
                                }
                                // The transaction starts only after the new layer is loaded. If
                                // NewLayer itself throws, newLayer stays null and no rollback is
                                // attempted.
                                newLayer.StartTransaction("CreateProtentialLayer");
                                foreach (Column column in columns)
                                {
                                    // A polygon source gives floating-point columns. A point
                                    // source keeps each column's own type. Length, metadata and
                                    // decimal places are always copied.
                                    Column newColumn = newLayer.InsertColumn(column.Name, layerToLocalOperateOn.Type == LayerType.Polygon ? LayerColumnType.FloatingPoint : column.Type, -1, column.Length);
                                    foreach (string metadataKey in column.Metadata.Keys)
                                    {
                                        newColumn.Metadata.Add(metadataKey, column.Metadata[metadataKey]);
                                    }
                                    newColumn.DecimalPlaces = column.DecimalPlaces;

                                    potentialColumns.Add(newColumn);
                                }
                                // Fills the new point layer's columns, one for one in list order,
                                // from the source columns. The dialog's background project and
                                // only-selected option are passed along.
                                dialog.SourceLayer.CreatePotentialOnStreetCentroids(columns.ToArray(), newLayer, potentialColumns.ToArray(), dialog.BackgroundProject, dialog.OnlySelected);
                            }
                            catch (Exception ex)
                            {
                                if (newLayer != null)
                                {
                                    newLayer.RollbackTransaction();
                                    if (newLayerLocallyClosed)
                                    {
                                        newLayer.Project.CloseResource(newLayer);
                                    }
                                }
                                GuiMessages.ShowError(ex.Message);
                                // Setting the layer to null skips commit, save and insertion in
                                // finally. The exception is reported, and the failed layer may
                                // remain in the project.
                                newLayer = null;
                            }
                            finally
                            {
                                // Only a successful run gets here with a non-null layer. It is
                                // committed, saved, closed if it was loaded here, and added to the
                                // activated map when one exists.
                                if (newLayer != null)
                                {
                                    newLayer.CommitTransaction();
                                    newLayer.Save();

                                    if (newLayerLocallyClosed)
                                    {
                                        newLayer.Project.CloseResource(newLayer);
                                    }

                                    if (this.ActivatedMap != null)
                                    {
                                        this.ActivatedMap.InsertSorted(newLayer);
                                    }
                                }
                            }
                        }
                    }
                    finally
                    {
                        if (locallyClosed)
                        {
                            layerToLocalOperateOn.Project.CloseResource(layerToLocalOperateOn);
                        }
                    }
                }
            }
        }

        private void mcCalculateScore()
        {
            // There is no precondition check. Initialize's result is not checked, and the using
            // block disposes the dialog.
            using (frmScore dialog = new frmScore())
            {
                dialog.Initialize();
                dialog.ShowDialog(_mainForm);
            }
        }

        private void mcCalculateIndex()
        {
            using (frmIndex dialog = new frmIndex())
            {
                // Same pattern as mcCalculateScore, for the index dialog.
                dialog.Initialize();
                dialog.ShowDialog(_mainForm);
            }
        }

        /// <summary>
        /// _CopiedMapLayer takes one of two shapes. The first is four elements, where element 0 is
        /// a layout name and element 1 a page number. The second is one element holding a MapLayer.
        /// Any other content, or a null field, gives false.
        /// </summary>
        internal bool IsMapLayerInClipboard()
        {
            if (_CopiedMapLayer != null)
            {
                if (_CopiedMapLayer.Length == 4 && _CopiedMapLayer[0] is string && _CopiedMapLayer[1] is int)
                {
                    string layoutName = (string)_CopiedMapLayer[0];
                    int pageNumber = (int)_CopiedMapLayer[1];

                    // The four-element shape is pasteable only while the named layout exists and
                    // still has the recorded page.
                    if (!_Application.Project.Layouts.Exist(layoutName))
                    {
                        return false;
                    }

                    Api.Layout layout = _Application.Project.Layouts[layoutName];
                    bool wasLocallyClosed = false;
                    try
                    {
                        // The layout is loaded just for the page lookup when it is closed. The
                        // finally block closes it again, even after the return false inside the
                        // try.
                        if (!layout.IsLocalOpen)
                        {
                            wasLocallyClosed = true;
                            layout.Project.LoadResource(layout);
                        }

                        if (layout.SearchPage(pageNumber) == null)
                        {
                            return false;
                        }
                    }
                    finally
                    {
                        if (wasLocallyClosed)
                        {
                            layout.Project.CloseResource(layout);
                        }
                    }

                    return true;
                }

                // The one-element shape is pasteable only while the layer's map and layout exist,
                // the layout is not disposed and is globally open.
                if ((_CopiedMapLayer.Length == 1)
                    && (_CopiedMapLayer[0] is MapLayer)
                    && ((MapLayer)_CopiedMapLayer[0]).Map != null
                    && ((MapLayer)_CopiedMapLayer[0]).Map.Layout != null
                    && !((MapLayer)_CopiedMapLayer[0]).Map.Layout.IsDisposed
                    && (((MapLayer)_CopiedMapLayer[0]).Map.Layout.IsGlobalOpen)
                    )
                {
                    return true;
                }
            }

            return false;
        }

    }
}
