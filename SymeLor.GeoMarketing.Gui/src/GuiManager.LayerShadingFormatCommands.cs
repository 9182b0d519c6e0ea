/*
 * Carries out the map-layer, shading, table, format and alignment commands of the GUI. Most
 * methods first look up the active map, work layer, layer table control or layout control and
 * return quietly when it is missing; otherwise they open a dialog or change the model. Copying and
 * pasting layers and regions are split into two calls that share state: the copy stores keys in
 * the _CopiedMapLayer field or in a CopyAreaWrapper held by the DialogManager, and the paste later
 * resolves them against the project. Layout and table changes run inside a transaction. A layout
 * or source layer that is not open is loaded only while a layer is pasted or a column is linked.
 */
using System;
using System.Collections.Generic;
using Infragistics.Win;
using Infragistics.Win.UltraWinGrid;
using Infragistics.Win.UltraWinExplorerBar;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Api.Geocoding;
using SymeLor.GeoMarketing.Shared;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;
using O2S.Components.PDFView4NET;
using System.Windows.Forms;
using System.Drawing;
using Infragistics.Win.UltraWinEditors;
using SymeLor.GeoMarketing.RegioControls;
using SymeLor.GeoMarketing.Reporting;
using Infragistics.Win;
using Infragistics.Win.UltraWinToolbars;

namespace SymeLor.GeoMarketing.Gui
{
#region publicGuiManager

    internal partial class GuiManager : IGuiManager, IGuiContext
    {
        #region MapLayer Context Menu

        /// <summary>
        /// Stores what a later paste needs to find this layer again. If the project knows the
        /// layer's layout, only the layout, page, map and layer keys are kept, so the paste reads
        /// the layer back from the project. Otherwise the MapLayer object itself is kept in a
        /// one-element array. The array length, 4 or 1, is how mcMapPasteLayerFromClipboard tells
        /// the two forms apart.
        /// </summary>
        internal void mcMapCopyLayerToClipboard(MapLayer maplayer)
        {
            if (_Application.Project.Layouts.Exist(maplayer.Map.Layout.Key))
            {
                _CopiedMapLayer = new object[4];
                _CopiedMapLayer[0] = maplayer.Map.Layout.Key;
                _CopiedMapLayer[1] = maplayer.Map.Page.Key;
                _CopiedMapLayer[2] = maplayer.Map.Key;
                _CopiedMapLayer[3] = maplayer.Key;
            }
            else
            {
                _CopiedMapLayer = new object[1];
                _CopiedMapLayer[0] = maplayer;
            }
        }

        /// <summary>
        /// Copies the layer remembered by mcMapCopyLayerToClipboard into the active map. Nothing
        /// happens without clipboard content or an active map. Every failure while resolving or
        /// copying is swallowed, so the user sees no message.
        /// </summary>
        internal void mcMapPasteLayerFromClipboard()
        {
            if (!IsMapLayerInClipboard())
                return;
            // The target is the map that is active at paste time, not the map the layer was copied
            // from.
            Map targetMap = GetActiveMap();
            if (targetMap == null)
                return;
            // The type checks guard the casts below: a 4-element array must hold the layout key as
            // a string and the page key as an int. The map key at index 2 is then cast to int and
            // the layer key at index 3 to string without a further check.
            if ((_CopiedMapLayer.Length == 4) &&
                (_CopiedMapLayer[0] is string) &&
                (_CopiedMapLayer[1] is int))
            {
                string layoutKey = (string)_CopiedMapLayer[0];
                int pageKey = (int)_CopiedMapLayer[1];

                // The layout may have been removed from the project since the copy; in that case
                // the paste is dropped.
                if (!_Application.Project.Layouts.Exist(layoutKey))
                    return;

                // Zugriff auf "unangeschaltene" Layouts
                Layout layout = _Application.Project.Layouts[layoutKey];

                // temporär dazuschalten und wieder entfernen
                bool layoutLoadedTemporary = false;
                if (layout != null)
                {
                    try
                    {
                        // A layout that is not open locally is loaded only for this lookup. The
                        // flag makes the finally block close it again on every exit, including the
                        // early returns and a swallowed exception, so the project's set of open
                        // layouts is left as it was.
                        if (!layout.IsLocalOpen)
                        {
                            _Application.Project.LoadResource(layout);
                            layoutLoadedTemporary = true;
                        }

                        Page page = layout.SearchPage(pageKey);
                        if (page == null)
                            return;

                        int mapKey = (int)_CopiedMapLayer[2];
                        // An index of -1 means the map key is no longer on that page, and the
                        // paste then does nothing.
                        int mapIndex = page.GetElementIndex(mapKey);
                        if (mapIndex != -1)
                        {
                            Map map = page.Element(mapIndex) as Map;
                            if (map != null)
                            {
                                // The layer is looked up by its key in the source map; a null
                                // result, such as a layer removed since the copy, skips the copy.
                                MapLayer copiedMapLayer = map.MapLayers[(string)_CopiedMapLayer[3]];
                                if (copiedMapLayer != null)
                                {
                                    copiedMapLayer.CopyTo(targetMap);
                                }
                            }
                        }
                        return;
                    }
                    catch
                    {
                        return;
                    }
                    finally
                    {
                        if (layoutLoadedTemporary)
                            _Application.Project.CloseResource(layout);
                    }
                }
            }
            else if ((_CopiedMapLayer.Length == 1) &&
                (_CopiedMapLayer[0] is MapLayer))
            {
                // This is the fallback form, where the MapLayer object itself was stored because
                // its layout was not in the project. It is copied directly and any exception is
                // ignored.
                MapLayer copiedMapLayer = _CopiedMapLayer[0] as MapLayer;
                if (copiedMapLayer != null)
                {
                    try
                    {
                        copiedMapLayer.CopyTo(targetMap);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Exports the layer as a template in a format the user picks. If there is no export format
        /// available, the dialog is never shown.
        /// </summary>
        internal void mcMapExportLayer(MapLayer maplayer)
        {
            LayerExportFormat[] avLayerExportFormat = RegioApplication.GetAvailableLayerExportFormats();
            if (avLayerExportFormat == null || avLayerExportFormat.Length == 0)
                return;
            // The remembered folder must not be null here, because EndsWith is called on it. One
            // trailing backslash is removed before the folder is handed to the dialog.
            string sLastUsedExportFolder = _CurrentDirectory_ExportLayerAsTemplate;
            if (sLastUsedExportFolder.EndsWith("\\"))
                sLastUsedExportFolder = sLastUsedExportFolder.Remove(sLastUsedExportFolder.Length - 1, 1);
            frmExportLayerAsTemplate frmDialog = new frmExportLayerAsTemplate();
            frmDialog.Init(maplayer.Layer.Name, avLayerExportFormat, sLastUsedExportFolder);
            if (frmDialog.ShowDialog(_mainForm) == DialogResult.OK)
            {
                // If the chosen file cannot be opened for reading and writing, the command ends
                // without exporting.
                if (!GuiTools.CheckFileAccessRW(frmDialog.Filename))
                    return;
                try
                {
                    maplayer.ExportAsTemplate(frmDialog.Filename, frmDialog.LayerExportFormat, frmDialog.Layername);

                    // remember current directory
                    string file, path;
                    // Only after a successful export is the folder remembered for the next dialog,
                    // and the template explorer is refreshed so the new template appears.
                    Tools.ExtractFileName(frmDialog.Filename, out path, out file);
                    _CurrentDirectory_ExportLayerAsTemplate = path;
                    _mainForm.TemplateExplorer.RefreshExplorer();

                }
                catch (Exception ex)
                {
                    // Export errors go to the dedicated handler. The dialog is disposed here
                    // because this path returns before the common Dispose below.
                    HandleException_ExportLayerAsTemplate(ex);
                    frmDialog.Dispose();
                    return;
                }
            }
            frmDialog.Dispose();
        }

        /// <summary>
        /// Records the region to copy for mcMapPasteRegion in the DialogManager. Only Reporting
        /// work layers with a selection can be copied. Other layer types and an empty selection
        /// clear any earlier record, while a missing work layer leaves the earlier record
        /// unchanged.
        /// </summary>
        private void mcMapCopyRegion()
        {
            CopyAreaWrapper car = new CopyAreaWrapper();

            MapLayer ml = GetActiveWorkLayer();
            if (ml == null)
                return;
            if (ml.Layer.Type != LayerType.Reporting)
            {
                DialogManager.Instance.SetCopyAreaWrapper(null);
                return;
            }
            car.SrcLayout = ml.Map.Layout;
            car.MapKey = ml.Map.Key;
            car.SrcMapLayerKey = ml.Key;

            if (ml.Layer.SelectedKeys.Length == 0)
            {
                DialogManager.Instance.SetCopyAreaWrapper(null);
                return;
            }
            if (ml.Layer.SelectedKeys.Length == 1)
            {
                car.ObjectKey = ml.Layer.SelectedKeys[0];
            }
            else //multiple selection: "copy entire layer"
            {
                // A key of -2 passes the existence check in mcMapPasteRegion, which only tests
                // keys of 0 and above, and goes on unchanged to CopyRegionToByKey.
                car.ObjectKey = -2;
            }

            DialogManager.Instance.SetCopyAreaWrapper(car);
        }

        /// <summary>
        /// Copies the region recorded by mcMapCopyRegion into the active map. The source is
        /// resolved again from its keys. The paste is dropped when the source layout is closed, the
        /// map or layer has gone, or a single source object no longer exists.
        /// </summary>
        private void mcMapPasteRegion()
        {
            Map targetMap = GetActiveMap();
            if (targetMap == null)
                return;

            // The wrapper is the one mcMapCopyRegion stored. A null value means nothing was
            // copied, or the last copy attempt cleared the record.
            CopyAreaWrapper car = DialogManager.Instance.GetCopyAreaWrapper();
            if (car == null)
                return;
            Layout srcLayout = car.SrcLayout;

            if (srcLayout == null)
                return;
            if (!srcLayout.IsLocalOpen)
                return; // OK, Layout muss verfügbar sein
            // FindElement also searches inside group elements, so a source map nested in a group
            // is still found.
            Map srcMap = FindElement(srcLayout, car.MapKey) as Map;
            if (srcMap == null)
                return;

            MapLayer srcMapLayer = srcMap.MapLayers[car.SrcMapLayerKey];
            if (srcMapLayer == null)
                return;

            if (car.ObjectKey >= 0)
            {
                // Einzelobjekt als Quelle
                if (srcMap.MapLayers[car.SrcMapLayerKey].Layer.GetObjectIndex(car.ObjectKey) < 0)
                    return;
            }

            srcMap.CopyRegionToByKey(car.SrcMapLayerKey, car.ObjectKey, targetMap);            
        }

        /// <summary>
        /// Opens the defaults dialog in load mode for the active work layer; LoadLayerDefaults does
        /// nothing when no work layer is active.
        /// </summary>
        private void mcMapLoadLayerDefaultSettings()
        {
            MapLayer ml = GetActiveWorkLayer();
            LoadLayerDefaults(ml);
        }

        private void LoadLayerDefaults(MapLayer ml)
        {
            if (ml != null)
            {
                // The first constructor argument selects the mode: false here for loading, true in
                // SaveLayerDefaults. The layer type is passed along with it.
                using (frmLoadSaveDefaultSettings f = new frmLoadSaveDefaultSettings(false, ml.Layer.Type))
                {
                    if (f.ShowDialog(_mainForm) == DialogResult.OK)
                    {
                        // Settings are applied to the layer only when the user confirms with OK.
                        ml.LoadDefaultSettings(f.Settings);
                    }
                }
            }
        }

        /// <summary>
        /// Flips the application-wide quick-info setting; the change is not tied to any map or
        /// layer.
        /// </summary>
        private void mcMapToggleQuickInfo()
        {
            _Application.Settings.ShowQuickInfo = 
                !_Application.Settings.ShowQuickInfo;
        }

        private void mcMapSaveLayerDefaultSettings()
        {
            MapLayer ml = GetActiveWorkLayer();
            SaveLayerDefaults(ml);
        }

        /// <summary>
        /// Removes duplicate points from the active work layer. When no work layer is active, it
        /// uses the layer of the active layer table instead.
        /// </summary>
        private void mcMapRemoveDuplicatePoints()
        {
            MapLayer ml = GetActiveWorkLayer();
            Layer l;
            if (ml != null)
                l = ml.Layer;
            else
                l = GetActiveLayerTable();
            if (l != null)
            {
                using (frmGetDistance f = new frmGetDistance())
                {
                    if (f.ShowDialog(_mainForm) == DialogResult.OK)
                    {
                        // The user must confirm because the removal changes geometry. Declining
                        // ends the command after the distance dialog has already been answered.
                        if (!GuiMessages.Ask(StringTable.Get("RemoveDuplicatePointGeometryChanges")))
                            return;
                        // The return value picks the message: a negative value means an error, 0
                        // means no duplicates were found, and a positive count, for example 7, is
                        // shown formatted in the current culture.
                        int r = l.RemoveDuplicatePoints(f.Distance, f.KeepCenterPoint);
                        if (r < 0)
                            GuiMessages.ShowError(StringTable.Get("RemoveDuplicatePointError"));
                        else if (r == 0)
                            GuiMessages.ShowMessage(StringTable.Get("RemoveDuplicatePointNoDuplicates"));
                        else
                            GuiMessages.ShowMessage(StringTable.Get("RemoveDuplicatePointCorrected",
                                r.ToString(System.Globalization.CultureInfo.CurrentCulture)
                                ));
                    }
                }
            }
        }
        
        /// <summary>
        /// The dialog supplies both the layer whose selection is used and the layers that are cut
        /// down to it. The reduction runs only on OK.
        /// </summary>
        private void mcMapCutLayers()
        {
            using (frmDeleteLayerItems dlg = new frmDeleteLayerItems())
            {
                dlg.Initialize();
                if (dlg.ShowDialog(_mainForm) == DialogResult.OK)
                {
                    dlg.CutLayer.ReduceLayersToSelection(dlg.GetTargetLayers());
                }
            }
        }

        /// <summary>
        /// Follows the same flow as LoadLayerDefaults with the dialog in save mode. On OK, the
        /// dialog's Settings are passed to the layer's SaveDefaultSettings.
        /// </summary>
        private void SaveLayerDefaults(MapLayer ml)
        {
            if (ml != null)
            {
                using (frmLoadSaveDefaultSettings f = new frmLoadSaveDefaultSettings(true, ml.Layer.Type))
                {
                    if (f.ShowDialog(_mainForm) == System.Windows.Forms.DialogResult.OK)
                    {
                        ml.SaveDefaultSettings(f.Settings);
                    }
                }
            }
        }

        #endregion

        #region Presentation Context Menu

        /// <summary>
        /// Opens frmAssignFormatToMapLayers for the layer, modal to the main form. Any exception
        /// goes to the unexpected-exception handler instead of reaching the caller.
        /// </summary>
        internal void AssignMapLayerFormat(MapLayer mapLayer)
        {
            try
            {
                frmAssignFormatToMapLayers frmDialog = new frmAssignFormatToMapLayers();
                frmDialog.Init(mapLayer);
                frmDialog.ShowDialog(this.MainForm);
            }
            catch (Exception ex)
            {
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }			
        }
                                
        #endregion

        #region Karten-Menü

        /// <summary>
        /// Searches the whole layout for the element with the key, section by section and page by
        /// page. Each top-level element is compared first, and a group element is then searched
        /// through its own FindElement, so the first match in page order wins. Null means the key
        /// is not in the layout.
        /// </summary>
        private LayoutElement FindElement(Layout layout, int key)
        {
            Section[] sections = layout.GetSections();		
            foreach (Section sct in sections)
            {
                Page[] pages = sct.GetPages();
                foreach (Page pg in pages)
                {
                    for (int i = 0; i < pg.ElementCount; i++)
                    {
                        LayoutElement el = pg.Element(i);
                        if (el.Key == key)
                        {
                            return el;
                        }

                        if (el is GroupElement)
                        {
                            GroupElement g = (GroupElement)el;

                            LayoutElement iel = g.FindElement(key);

                            if (iel != null)
                                return iel;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Switches a Reporting work layer to its individual presentation with transparency on.
        /// Other layer types, and a missing map or work layer, are left untouched.
        /// </summary>
        internal void mcShadingTransparent()
        {
            Map map = GetActiveMap();
            if (map != null && map.WorkLayer != null && map.WorkLayer.Layer.Type == LayerType.Reporting)
            {
                map.WorkLayer.Presentations.Individual.Transparent = true;
                map.WorkLayer.Presentations.Individual.Activate();
            }
        }

        /// <summary>
        /// Unlike mcShadingTransparent, this works for any layer type and turns transparency off
        /// before activating the individual presentation.
        /// </summary>
        internal void mcShadingIndividual()
        {
            Map map = GetActiveMap();
            if (map != null && map.WorkLayer != null)
            {
                map.WorkLayer.Presentations.Individual.Transparent = false;
                map.WorkLayer.Presentations.Individual.Activate();
            }
        }

        /// <summary>
        /// Only makes the presentations pane visible. REGIOGRAPH layers and a missing work layer
        /// leave the pane as it is.
        /// </summary>
        internal void mcShadingThematic()
        {
            MapLayer ml = GetActiveWorkLayer();

            if (ml == null || (ml.Layer.Type == LayerType.REGIOGRAPH))
                return;

            _mainForm.SetDockableComponentVisible(DockableComponent.Presentation, true);
        }  

        /// <summary>
        /// The presentation type each tool of the Shading gallery opens (ShadingRubini and
        /// ShadingStar only open their submenus).
        /// </summary>
        internal static readonly Dictionary<string, LayerPresentationType> ShadingToolTypes = new Dictionary<string, LayerPresentationType>
        {
            { "ShadingSimple", LayerPresentationType.Simple }, { "ShadingCategory", LayerPresentationType.Characteristics },
            { "ShadingABC", LayerPresentationType.Abc }, { "ShadingRegABC", LayerPresentationType.AbcLimited },
            { "ShadingChart", LayerPresentationType.Charts }, { "ShadingDelaunay", LayerPresentationType.Delaunay },
            { "ShadingDist2Loc", LayerPresentationType.DistanceToNextLocation }, { "ShadingDist2AssLoc", LayerPresentationType.DistanceToMatchedLocation },
            { "ShadingDotDensity", LayerPresentationType.DotDensity }, { "ShadingGrid", LayerPresentationType.Grid },
            { "ShadingPictogram", LayerPresentationType.Pictogram }, { "ShadingPortfolio", LayerPresentationType.Portfolio },
            { "ShadingSymbolPortfolio", LayerPresentationType.SymbolPortfolio }, { "ShadingPrism", LayerPresentationType.Prism },
            { "ShadingRadial", LayerPresentationType.Radial }, { "ShadingRegRadial", LayerPresentationType.MatchedRadial },
            { "ShadingRubiniChar", LayerPresentationType.RubiniCharacteristics }, { "ShadingRubiniDist", LayerPresentationType.RubiniDistances },
            { "ShadingStarChar", LayerPresentationType.StarCharacteristics }, { "ShadingStarDist", LayerPresentationType.StarDistances },
            { "ShadingStream", LayerPresentationType.Stream }, { "ShadingSymbol", LayerPresentationType.Symbol },
            { "ShadingSymbol3DPortfolio", LayerPresentationType.Symbol3DPortfolio }
        };

        /// <summary>
        /// A tool of the Shading gallery: the presentations pane opens the presentation of the
        /// tool's type for the work layer, as the map's property editor asks for one. A type the
        /// work layer does not offer (the Api's presentation of that name is null there, e.g. dot
        /// density on points, Delaunay on areas) opens nothing.
        /// </summary>
        internal void mcShadingPresentation(LayerPresentationType type)
        {
            MapLayer ml = GetActiveWorkLayer();
            // The presentation is read by reflection: the property whose name matches the enum
            // member, for example DotDensity, is fetched from ml.Presentations. Every value passed
            // in therefore needs a property of exactly that name there.
            if (ml == null || ml.Presentations.GetType().GetProperty(type.ToString()).GetValue(ml.Presentations, null) == null)
                return;
            _mainForm.SetDockableComponentVisible(DockableComponent.Presentation, true);
            // The pane is made visible first, and then the map control raises the change request
            // for this layer and type.
            _mainForm.MapControl.Raise_LayerPresentationChangeRequest(ml, type, false);
        }

        /// <summary>
        /// Opens the address geocoding dialog for the active map. The command does nothing without
        /// the Geocoder feature, and shows a hint when there is no map or no geocoder.
        /// </summary>
        internal void mcInsertAddress()
        {
            if (!FeatureManager.SupportsFeature("Geocoder"))
                return;
            Map map = GetActiveMap();
            if (map == null)
            {
                GuiMessages.ShowHint(StringTable.Get("GeocodeAddress_MapNotFound"));
                return;
            }
            IAddressLocator[] locators = GuiComponentAccessor.Instance.RegioApplication.GeocoderApi.GetAvailableGeocoders();
            if ((locators == null) || (locators.Length == 0))
            {
                GuiMessages.ShowHint(StringTable.Get("GeocodeAddress_GeocoderNotFound"));
                return;
            }            
            SymeLor.GeoMarketing.Gui.Forms.frmGeocodeAddress frm = new SymeLor.GeoMarketing.Gui.Forms.frmGeocodeAddress(locators, map);
            // The dialog is shown without an owner window and disposed right after it closes.
            frm.ShowDialog();
            frm.Dispose();
            
        }

        #endregion

        #region ReportTable

        /// <summary>
        /// Each table command below forwards to the active layer table control and does nothing
        /// when no table control is active.
        /// </summary>
        internal void mcTableStructure()
        {
            LayerTableControl ltc = GetActiveLayerTableControl();
            if (ltc != null)
                ltc.ChangeTableStructure();
        }
        internal void mcTableSort()
        {
            LayerTableControl ltc = GetActiveLayerTableControl();
            if (ltc != null)
                ltc.SortTableWithMultipleColumns();
        }
        internal void mcTableShowHideColumns()
        {
            LayerTableControl ltc = GetActiveLayerTableControl();  
            if (ltc != null)
                ltc.ShowHideColumns();
        }
        internal void mcTableColumnProperties()
        {
            LayerTableControl ltc = GetActiveLayerTableControl();  
            if (ltc != null)
                ltc.ApplyProperties(null);
        }
        internal void mcTableNewColumn()
        {
            LayerTableControl ltc = GetActiveLayerTableControl();  
            if (ltc != null)
                ltc.InsertNewColumn12(-1);
        }

        /// <summary>
        /// Links a column of another layer into the active table, into the column the dialog names
        /// (the first selected one to begin with) or into a new column; "not linked" unlinks it.
        /// </summary>
        internal void mcCalculationsLinkColumn()
        {
            LayerTableControl ltc = GetActiveLayerTableControl();
            if (ltc == null)
                return;
            Layer layer = ltc.Layer;
            Column[] selected = ltc.GetSelectedColumns();
            using (frmLinkColumnExtended frm = new frmLinkColumnExtended())
            {
                // If Initialize reports failure, the dialog is never shown. The first selected
                // column, if there is one, is preset as the target.
                if (!frm.Initialize(layer, selected.Length > 0 ? selected[0] : null) || frm.ShowDialog(_mainForm) != DialogResult.OK)
                    return;
                Column target = frm.TargetColumn;
                Layer source = frm.SourceLayer;
                // With no source layer, a target that is linked in is unlinked, and a new or
                // unlinked target is left alone. No transaction is opened on this path.
                if (source == null)
                {
                    if (target != null && target.IsLinkedIn)
                        target.Unlink();
                    return;
                }
                // A source layer that is not open is loaded for the link and closed again in the
                // finally block.
                bool loaded = !source.IsLocalOpen;
                if (loaded)
                    source.Project.LoadResource(source);
                // The transaction name distinguishes adding a new column (target is null) from
                // changing the properties of an existing one.
                layer.StartTransaction(target == null ? "TA_Layer_AddColumn" : "TA_Column_ChangeProps");
                try
                {
                    // A count needs no source column: it counts the linked objects (by their ID).
                    Column sourceColumn = source.Columns[frm.SourceColumnKey] ?? source.Columns[0];
                    if (target == null)
                    {
                        // The type of a new column follows from the calculation. A link count gets
                        // an Integer column, a String source gets a String column of the length
                        // set in the dialog, and any other source gets a FloatingPoint column. For
                        // example, a numeric source column with a non-count mode gives
                        // FloatingPoint.
                        if (frm.CalculationMode == ColumnCalculationMode.LinkCount)
                            target = layer.InsertColumn(frm.TargetColumnName, LayerColumnType.Integer, -1, 0);
                        else if (sourceColumn.Type == LayerColumnType.String)
                            target = layer.InsertColumn(frm.TargetColumnName, LayerColumnType.String, -1, frm.SourceColumnLength);
                        else
                            target = layer.InsertColumn(frm.TargetColumnName, LayerColumnType.FloatingPoint, -1, 0);
                    }
                    // The link uses the project's relation from the source layer to this layer,
                    // which is created if it does not exist yet, together with the dialog's
                    // calculation mode and count selection.
                    target.LinkToSourceColumn(layer.Project.GetOrCreateRelation(source, layer), sourceColumn, frm.CalculationMode, frm.CountSelection);
                }
                catch (Exception ex)
                {
                    layer.RollbackTransaction();
                    GuiTools.HandleUnexpectedException(this, ex);
                }
                finally
                {
                    layer.CommitTransaction();
                    if (loaded)
                        source.Project.CloseResource(source);
                }
            }
        }

        #endregion

        #region Zeichenmenü

        /// <summary>
        /// Shows the presentations pane and also activates it, so it comes to the front.
        /// </summary>
        internal void mcFormatProperty()
        {
            SetDockableComponentVisible(DockableComponent.Presentation, true);
            ActivateDockableComponent(DockableComponent.Presentation);
        }

        /// <summary>
        /// Each format command passes its format type to formatClicked; only the fill-spread
        /// variant passes true as the second argument.
        /// </summary>
        internal void mcFormatFill()
        {
            formatClicked(FormatType.Fill, false);
        }

        internal void mcFormatFillSpread()
        {
            formatClicked(FormatType.Fill, true);
        }

        internal void mcFormatLine()
        {
            formatClicked(FormatType.Pen, false);
        }

        internal void mcFormatSymbol()
        {
            formatClicked(FormatType.Symbol, false);
        }

        internal void mcFormatFont()
        {
            formatClicked(FormatType.Font, false);
        }

        internal void mcFormatShadow()
        {
            formatClicked(FormatType.Shadow, false);
        }

        private void mcFormatTable()
        {
            formatClicked(FormatType.Pen, false); //immer Rahmen bei regiographie
        }           
        #endregion

        #region alignment methods            

        /// <summary>
        /// Aligns the bottoms of the selected elements with the last selected element. At least two
        /// elements must be selected. For a table as reference, its rectangle on this page is used,
        /// and tables spread over more than one page are not moved.
        /// </summary>
        internal void mcFormatAlignBottom()
        {
            LayoutControl layoutCtrl = this.GetActiveLayoutControl();
            Page page = layoutCtrl != null ? layoutCtrl.ActivePage : null;

            if (layoutCtrl == null || page == null)
                return;

            System.Collections.ObjectModel.Collection<int> keys = layoutCtrl.SelectedObjectKeys;
            if (keys == null || keys.Count <= 1)
                return;
            int target;
            LayoutElement leLast = page.Element(page.GetElementIndex(keys[keys.Count - 1]));
            if (leLast is TableElement) target = ((TableElement)leLast).GetRectangle(page).Bottom;
            else target = page.Element(page.GetElementIndex(keys[keys.Count - 1])).Rectangle.Bottom;
            try
            {
                // All moves run in one layout transaction. A RegioApplicationException for one
                // element is handled inside the loop, so the remaining elements are still
                // processed.
                page.Layout.StartTransaction("TA_FormatAlignBottom");
                foreach (int key in keys)
                {
                    try
                    {
                        LayoutElement le = page.Element(page.GetElementIndex(key));

                        if (!(le is TableElement) ||
                            (le is TableElement && ((TableElement)le).PageCount == 1))
                        {
                            RECTANGLE rn = new RECTANGLE(le.Rectangle);

                            // The element is shifted, not resized. For example, bottom 100, top
                            // 160 and target 80 give bottom 80 and top 160 - (100 - 80) = 140, so
                            // the height stays 60.
                            rn.Bottom = target;
                            rn.Top = le.Rectangle.Top - (le.Rectangle.Bottom - target);

                            le.Rectangle = rn;
                        }
                    }
                    catch (RegioApplicationException)
                    {
                        // Verschieben nicht möglich, Bottom zu tief
                        LayoutElement le = page.Element(page.GetElementIndex(key));
                        // If the shift is refused, the element is placed at the top of the section
                        // with its height kept. Top is the larger coordinate here, so Bottom = Top
                        // - AbsHeight.
                        RECTANGLE rn = new RECTANGLE(le.Rectangle);

                        rn.Top = page.Section.Height;
                        rn.Bottom = rn.Top - le.Rectangle.AbsHeight;
                        le.Rectangle = rn;
                    }
                }
            }
            catch
            {
                page.Layout.RollbackTransaction();
            }
            finally
            {
                page.Layout.CommitTransaction();
            }
        }

        /// <summary>
        /// Centres the selected elements horizontally on the middle of the last selected one,
        /// keeping each width and clamping each element into the section.
        /// </summary>
        internal void mcFormatAlignHorizontal()
        {
            LayoutControl layoutCtrl = this.GetActiveLayoutControl();
            Page page = layoutCtrl != null ? layoutCtrl.ActivePage : null;
            if (layoutCtrl == null || page == null)
                return;

            System.Collections.ObjectModel.Collection<int> keys = layoutCtrl.SelectedObjectKeys;
            if (keys == null || keys.Count <= 1)
                return;

            LayoutElement le = page.Element(page.GetElementIndex(keys[keys.Count - 1]));
            int middle = le.Rectangle.Left + (le.Rectangle.AbsWidth / 2);

            try
            {
                page.Layout.StartTransaction("TA_FormatAlignHorizontal");
                foreach (int key in keys)
                {
                    try
                    {
                        le = page.Element(page.GetElementIndex(key));
                        RECTANGLE rn = new RECTANGLE(le.Rectangle);

                        // For example, a reference with left 100 and width 50 gives middle 125,
                        // and an element 30 wide then gets left 110 and right 140. Integer
                        // division drops half units.
                        rn.Left = middle - (le.Rectangle.AbsWidth / 2);
                        rn.Right = rn.Left + le.Rectangle.AbsWidth;
                        // An element that would stick out is moved back inside, either to left 0
                        // or so that its right edge meets the section width.
                        if (rn.Left < 0)
                        {
                            rn.Left = 0;
                            rn.Right = le.Rectangle.AbsWidth;
                        }
                        else if (rn.Right > layoutCtrl.ActivePage.Section.Width)
                        {
                            rn.Right = layoutCtrl.ActivePage.Section.Width;
                            rn.Left = rn.Right - le.Rectangle.AbsWidth;
                        }

                        le.Rectangle = rn;
                    }
                    catch (RegioApplicationException)
                    {
                        // Verschieben nicht möglich, Right zu weit rechts
                    }
                }
            }
            catch
            {
                page.Layout.RollbackTransaction();
            }
            finally
            {
                page.Layout.CommitTransaction();
            }
        }

        /// <summary>
        /// Gives each selected element the left edge of the last selected one, keeping its width.
        /// An element that would pass the section's right edge is moved back so that it ends there.
        /// </summary>
        internal void mcFormatAlignLeft()
        {
            LayoutControl layoutCtrl = this.GetActiveLayoutControl();
            Page page = layoutCtrl != null ? layoutCtrl.ActivePage : null;
            if (layoutCtrl == null || page == null)
                return;

            System.Collections.ObjectModel.Collection<int> keys = layoutCtrl.SelectedObjectKeys;
            if (keys == null || keys.Count <= 1)
                return;

            int left = page.Element(page.GetElementIndex(keys[keys.Count - 1])).Rectangle.Left;

            try
            {
                page.Layout.StartTransaction("TA_FormatAlignLeft");
                foreach (int key in keys)
                {
                    try
                    {
                        LayoutElement le = page.Element(page.GetElementIndex(key));
                        RECTANGLE rn = new RECTANGLE(le.Rectangle);

                        rn.Left = left;
                        // Subtracting the shift from the old right edge keeps the width: for
                        // example, left 50, right 90 and target 20 give right 60.
                        rn.Right = le.Rectangle.Right - (le.Rectangle.Left - left);
                        if (rn.Right > layoutCtrl.ActivePage.Section.Width)
                        {
                            rn.Right = layoutCtrl.ActivePage.Section.Width;
                            rn.Left = rn.Right - le.Rectangle.AbsWidth;
                        }
                        le.Rectangle = rn;
                    }
                    catch (RegioApplicationException)
                    {
                        // Verschieben nicht möglich, Right zu weit rechts
                    }
                }
            }
            catch
            {
                page.Layout.RollbackTransaction();
            }
            finally
            {
                page.Layout.CommitTransaction();
            }
        }

        /// <summary>
        /// Mirrors mcFormatAlignLeft: right edges are aligned with the last selected element's
        /// right edge, and an element that would go left of 0 starts at 0 instead.
        /// </summary>
        internal void mcFormatAlignRight()
        {
            LayoutControl layoutCtrl = this.GetActiveLayoutControl();
            Page page = layoutCtrl != null ? layoutCtrl.ActivePage : null;
            if (layoutCtrl == null || page == null)
                return;

            System.Collections.ObjectModel.Collection<int> keys = layoutCtrl.SelectedObjectKeys;
            if (keys == null || keys.Count <= 1)
                return;

            int right = page.Element(page.GetElementIndex(keys[keys.Count - 1])).Rectangle.Right;

            try
            {
                page.Layout.StartTransaction("TA_FormatAlignRight");
                foreach (int key in keys)
                {
                    try
                    {
                        LayoutElement le = page.Element(page.GetElementIndex(key));
                        RECTANGLE rn = new RECTANGLE(le.Rectangle);
                        rn.Right = right;
                        // For example, left 10, right 40 and a target right of 70 give left 10 +
                        // (70 - 40) = 40.
                        rn.Left = le.Rectangle.Left + (right - le.Rectangle.Right);
                        if (rn.Left < 0)
                        {
                            rn.Left = 0;
                            rn.Right = le.Rectangle.AbsWidth;
                        }
                        le.Rectangle = rn;
                    }
                    catch (RegioApplicationException)
                    {
                        // Verschieben nicht möglich, Right zu weit links
                    }
                }
            }
            catch
            {
                page.Layout.RollbackTransaction();
            }
            finally
            {
                page.Layout.CommitTransaction();
            }
        }

        /// <summary>
        /// Aligns the tops with the last selected element, which is itself skipped. A table is
        /// moved only when its Page is this page. If a move is refused, the element is placed at
        /// the section bottom (0) with its height kept.
        /// </summary>
        internal void mcFormatAlignTop()
        {
            LayoutControl layoutCtrl = this.GetActiveLayoutControl();
            Page page = layoutCtrl != null ? layoutCtrl.ActivePage : null;

            if (layoutCtrl == null || page == null)
                return;

            System.Collections.ObjectModel.Collection<int> keys = layoutCtrl.SelectedObjectKeys;
            if (keys == null || keys.Count <= 1)
                return;

            int target;
            LayoutElement leLast = page.Element(page.GetElementIndex(keys[keys.Count - 1]));
            if (leLast is TableElement) target = ((TableElement)leLast).GetRectangle(page).Top;
            else target = page.Element(page.GetElementIndex(keys[keys.Count - 1])).Rectangle.Top;
            try
            {
                page.Layout.StartTransaction("TA_FormatAlignTop");
                foreach (int key in keys)
                {
                    try
                    {
                        LayoutElement le = page.Element(page.GetElementIndex(key));
                        if (le == leLast)
                            continue;

                        if (le is TableElement)
                        {
                            if (le.Page == page)
                            {
                                RECTANGLE rn = new RECTANGLE(le.Rectangle);
                                rn.Top = target;
                                // The element is shifted by target minus top: for example, top
                                // 200, bottom 150 and target 260 give bottom 210.
                                rn.Bottom = le.Rectangle.Bottom + (target - le.Rectangle.Top);
                                le.Rectangle = rn;
                            }
                        }
                        else
                        {
                            RECTANGLE rn = new RECTANGLE(le.Rectangle);
                            rn.Top = target;
                            rn.Bottom = le.Rectangle.Bottom + (target - le.Rectangle.Top);
                            le.Rectangle = rn;
                        }
                    }
                    catch (RegioApplicationException)
                    {
                        // Verschieben nicht möglich, Top zu hoch
                        LayoutElement le = page.Element(page.GetElementIndex(key));
                        RECTANGLE rn = new RECTANGLE(le.Rectangle);

                        rn.Bottom = 0;
                        rn.Top = le.Rectangle.AbsHeight;
                        le.Rectangle = rn;
                    }
                }
            }
            catch
            {
                page.Layout.RollbackTransaction();
            }
            finally
            {
                page.Layout.CommitTransaction();
            }
        }

        /// <summary>
        /// Centres the selected elements vertically on the middle of the last selected one. For a
        /// table or TOC as reference, the middle comes from its rectangle on the active page. The
        /// reference itself and tables or TOCs spread over several pages are skipped, and an
        /// element whose move is refused stays where it is.
        /// </summary>
        internal void mcFormatAlignVertical()
        {
            LayoutControl layoutCtrl = this.GetActiveLayoutControl();
            Page page = layoutCtrl != null ? layoutCtrl.ActivePage : null;
            if (layoutCtrl == null || page == null)
                return;

            System.Collections.ObjectModel.Collection<int> keys = layoutCtrl.SelectedObjectKeys;
            if (keys == null || keys.Count <= 1)
                return;

            LayoutElement leLast = page.Element(page.GetElementIndex(keys[keys.Count - 1]));
            // Top is the upper, larger coordinate, so the middle lies half the height below it:
            // for example, top 300 and height 100 give 250.
            int middle = leLast.Rectangle.Top - (leLast.Rectangle.AbsHeight / 2);
            if (leLast.Type == RgLayoutElementType.Table)
            {
                RECTANGLE rec = ((TableElement)leLast).GetRectangle(layoutCtrl.ActivePage);
                middle = rec.Top - (rec.AbsHeight / 2);
            }
            else if (leLast.Type == RgLayoutElementType.TOC)
            {
                RECTANGLE rec = ((TOCElement)leLast).GetRectangle(layoutCtrl.ActivePage);
                middle = rec.Top - (rec.AbsHeight / 2);
            }

            try
            {
                page.Layout.StartTransaction("TA_FormatAlignVertical");
                foreach (int key in keys)
                {
                    try
                    {
                        LayoutElement le = page.Element(page.GetElementIndex(key));
                        if (le == leLast)
                            continue;
                        if (le.Type == RgLayoutElementType.Table && ((TableElement)le).PageCount > 1)
                            continue;
                        if (le.Type == RgLayoutElementType.TOC && ((TOCElement)le).PageCount > 1)
                            continue;
                        RECTANGLE rn = new RECTANGLE(le.Rectangle);

                        // For example, middle 250 and height 40 give bottom 230 and top 270.
                        rn.Bottom = middle - (le.Rectangle.AbsHeight / 2);
                        rn.Top = rn.Bottom + le.Rectangle.AbsHeight;

                        le.Rectangle = rn;
                    }
                    catch (RegioApplicationException)
                    {
                        // Verschieben nicht möglich
                    }
                }
            }
            catch
            {
                page.Layout.RollbackTransaction();
            }
            finally
            {
                page.Layout.CommitTransaction();
            }
        }

        /// <summary>
        /// Spreads three or more selected elements horizontally with equal gaps. After sorting by
        /// middle, the first and last elements stay in place and the ones between them are laid out
        /// from left to right.
        /// </summary>
        internal void mcFormatArrangeHorizontal()
        {
            LayoutControl layoutCtrl = this.GetActiveLayoutControl();
            Page page = layoutCtrl != null ? layoutCtrl.ActivePage : null;
            if (layoutCtrl == null || page == null)
                return;

            System.Collections.ObjectModel.Collection<int> keys = layoutCtrl.SelectedObjectKeys;
            if (keys == null || keys.Count <= 2)
                return;

            int minLeft = int.MaxValue, maxRight = int.MinValue;
            int totalWidth = 0;
            int[] middles = new int[keys.Count];
            LayoutElement[] les = new LayoutElement[keys.Count];
            for (int i = 0; i < keys.Count; i++)
            {
                int key = keys[i];
                LayoutElement le = page.Element(page.GetElementIndex(key));
                int middle = le.Rectangle.Left + (le.Rectangle.AbsWidth / 2);
                if (le.Rectangle.Left < minLeft)
                    minLeft = le.Rectangle.Left;
                if (le.Rectangle.Right > maxRight)
                    maxRight = le.Rectangle.Right;
                totalWidth += le.Rectangle.AbsWidth;
                middles[i] = middle;
                les[i] = le;
            }
            // The gap is the free space divided by the number of gaps, truncated. For example, a
            // span from 0 to 100 with widths 10, 20 and 10 gives (100 - 0 - 40) / 2 = 30. The gap
            // is negative when the elements overlap.
            int offset = (maxRight - minLeft - totalWidth) / (keys.Count - 1);

            //sort the middles ascending to get the les in the same order
            Array.Sort(middles, les);

            try
            {
                page.Layout.StartTransaction("TA_FormatArrangeHorizontal");

                // Each inner element starts one gap after the right edge of the element placed
                // before it. The loop stops before the last element, which keeps its position.
                int right = les[0].Rectangle.Right;
                for (int i = 1; i < les.Length - 1; i++)
                {
                    LayoutElement le = les[i];
                    RECTANGLE rn = new RECTANGLE(le.Rectangle);

                    rn.Left = right + offset;
                    rn.Right = rn.Left + le.Rectangle.AbsWidth;

                    right = rn.Right;

                    le.Rectangle = rn;
                }
            }
            catch
            {
                page.Layout.RollbackTransaction();
            }
            finally
            {
                page.Layout.CommitTransaction();
            }
        }
        #endregion
    }
#endregion  
}
