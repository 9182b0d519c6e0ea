/*
 * Handles drops onto the layout picture, reacts to application events that concern this control's
 * layout, and contains the tooltip, text box menu, resize, zoom, disposal and initialization code
 * of the control. A drop first picks a target map, which is either the active map when it is
 * maximized or the map element under the cursor. It then inserts layers coming from background
 * maps, from project explorer layers, or from imported templates and files. Each insertion runs
 * inside one layout transaction that can create a new map, and the GUI context is notified
 * afterwards. The event handlers first skip work when the control is disposed or the event belongs
 * to another layout or page, then repaint through the cached image or through DoRefresh. Most
 * members read state set by one of the Initialize overloads (_Layout, _ActivePage,
 * _DisplayContext, the tooltip timer), so an Initialize overload has to run before they are used.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Resources;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;
using LayoutDisplayContext = SymeLor.GeoMarketing.Api.LayoutDisplayContext;
using ProjectResourceType = SymeLor.GeoMarketing.Api.ProjectResourceType;
using SymeLor.GeoMarketing.Shared;
using System.Collections.ObjectModel;

#endregion Using Directives

namespace SymeLor.GeoMarketing.RegioControls
{
    public partial class LayoutControl : System.Windows.Forms.UserControl
    {

        /// <summary>
        /// Tries the payload kinds in a fixed order: an ArrayList whose first item is a
        /// BackgroundMap, then a ProjectExplorerDragObject, then an ArrayList of template folders
        /// or files, a file drop, or a COM data object. Each of these paths ends by refocusing the
        /// picture or by returning early. Every exception, including those rethrown by the inner
        /// transaction blocks, ends in HandleUnexpectedException at the bottom, so the drop never
        /// throws back into Windows Forms.
        /// </summary>
        protected virtual void Handle_pictLayout_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
        {

            // Target map for the drop; when it is still null at insertion time, a new map is
            // created on the working page.
            Map map = null;
            LayoutElement element = null;
            // Holds the Api.Layer objects produced by a template or file import; the last part of
            // the method reads their keys.
            ArrayList allresources = null;
            // Records whether the target map had no elements before insertion, so that FitInMap
            // runs only for a map that was empty.
            bool isinsertedfirstelement = false;

            // account for change for CTRL+LAYER insert bug
            bool isaccountedctrl = Tools.IsControlKeyDown();
            // Names the undo transaction; it is set below depending on whether a map must be
            // created.
            string transactioncode = "";

            try
            {
                // easily add new layers into a maximized map (see CR 22007_2)
                if (IsMapMaximized && ActiveMap != null)
                {
                    // In maximized mode the drop position is ignored and the layers always go into
                    // the active map.
                    map = ActiveMap;
                }
                else
                {
                    // e.X and e.Y are screen coordinates; they are turned into client coordinates
                    // of the picture, then into layout coordinates, and used to hit-test the
                    // working page.
                    element = WorkingPage.GetElementAt(
                        _DisplayContext.ToLayout(pictLayout.PointToClient(new Point(e.X, e.Y))));

                    if (element != null
                            && element.Type == RgLayoutElementType.Map)
                    {
                        map = (Map)element;
                    }
                    else
                    {
                        // Any non-map element under the cursor is treated like empty paper, so a
                        // new map will be created.
                        map = null;
                    }
                }

                if (map == null)
                {
                    // The transaction that also creates a map gets its own code, so undoing it
                    // removes the map together with its layers.
                    transactioncode = "TA_Layout_AddMapAndLayer";
                }
                else
                {
                    transactioncode = "TA_Map_AddLayer";
                }

                if (e.Data.GetDataPresent(typeof(System.Collections.ArrayList)))
                {
                    ArrayList items = (ArrayList)e.Data.GetData(typeof(System.Collections.ArrayList));
                    // Only the first item decides this branch; items of other types further down
                    // the list are skipped by the loop below.
                    if (items != null && items.Count > 0 && items[0] is BackgroundMap)
                    {
                        // Starts as true so that, when an exception occurs before the map's own
                        // setting has been read, the catch re-enables the event on the map.
                        bool oldrepaintsetting = true;
                        // Map creation, layer insertion and grouping all share this one
                        // transaction; success commits it, and failure rolls it back and rethrows.
                        _Layout.StartTransaction(transactioncode);

                        try
                        {
                            if (map == null)
                            {
                                // Default map area inset by 500 from each section edge, given as
                                // (500, Height − 500, Width − 500, 500); a 21000 by 29700 section
                                // yields (500, 29200, 20500, 500).
                                RECTANGLE rect = new RECTANGLE(500, WorkingPage.Section.Height - 500,
                                    WorkingPage.Section.Width - 500, 500);

                                // A section exactly 1000 wide or high collapses the inset
                                // rectangle to zero size, so the whole section is used instead.
                                if (rect.AbsHeight == 0 || rect.AbsWidth == 0)
                                {
                                    rect = new RECTANGLE(0, WorkingPage.Section.Height,
                                        WorkingPage.Section.Width, 0);
                                }

                                // The new map is created with an empty string array and receives
                                // its layers only through the inserts below.
                                map = WorkingPage.AddMap(rect, new string[] { });
                            }

                            if (map != null)
                            {
                                Collection<MapElement> allelements = new Collection<MapElement>();
                                // The map's zoom-rectangle notification is switched off while
                                // layers are inserted and fitted; the saved value is put back
                                // after the work and also in the catch.
                                oldrepaintsetting = map.ZoomRectChangedEventEnabled;
                                map.ZoomRectChangedEventEnabled = false;

                                // Must be sampled before any insert, because the inserts
                                // themselves make the element count non-zero.
                                isinsertedfirstelement = (map.ElementRoot.MapElements.Count == 0);

                                // loop through all items
                                for (int i = 0; i < items.Count; i++)
                                {
                                    if (items[i] is BackgroundMap)
                                    {
                                        // InsertSorted can return null; only non-null results are
                                        // collected, so grouping and the GUI notification see only
                                        // elements that were really added.
                                        BackgroundMap maplayer = map.InsertSorted((BackgroundMap)items[i]);
                                        if (maplayer != null)
                                        {
                                            allelements.Add(maplayer);
                                        }
                                    }
                                }

                                // check if we are creating a group for newly created maplayers
                                // see CR20043 for more information
                                if (_Application.Settings.CreateGroupForNewMapLayers
                                    && allelements.Count > 1)
                                {
                                    // A result of -1 means the new layers cannot be grouped
                                    // without changing the drawing order; any other value is the
                                    // draw level passed on to CreateGroup.
                                    int maxdrawlevel = Map.CanCreateGroupKeepingDrawOrder(allelements);

                                    if (maxdrawlevel != -1)
                                    {
                                        // two or more (inserted) map layers can only be grouped if there were no other map layers in between
                                        // in this case another group is first created around the other non-selected map layers that reside in the same DOL level
                                        int numberofelementstogroup = allelements.Count;
                                        // The group is created under the parent of the first
                                        // inserted element and spans as many elements as were
                                        // inserted, using a localized name.
                                        allelements[0].Parent.CreateGroup(
                                            Strings.Get("str_BackgroundMapGroupName"), maxdrawlevel, numberofelementstogroup);
                                    }
                                }

                                if (isinsertedfirstelement)
                                {
                                    map.FitInMap();
                                }

                                map.ZoomRectChangedEventEnabled = oldrepaintsetting;

                                // Makes the drop target the active map, so later drops in
                                // maximized mode and the map-only handlers refer to it.
                                ActiveMap = map;

                                if (_GuiContext != null)
                                {
                                    // Without a GUI context the insert still happens but no UI
                                    // element is told about it.
                                    _GuiContext.MapElementsInserted(this, map, allelements);
                                    _GuiContext.UpdateZoomDisplay(map);
                                }

                            }
                            _Layout.CommitTransaction();
                        }
                        catch
                        {
                            // Rollback removes any map created above together with its layers; the
                            // zoom flag is restored before the exception goes on to the outer
                            // catch.
                            _Layout.RollbackTransaction();
                            if (map != null)
                            {
                                map.ZoomRectChangedEventEnabled = oldrepaintsetting;
                            }
                            throw;
                        }

                        // Returning here means a background map drop is never also treated as a
                        // template drop further down.
                        this.pictLayout.Focus();
                        return;
                    }
                }

                if (e.Data.GetDataPresent(typeof(ProjectExplorerDragObject)))
                {
                    ProjectExplorerDragObject dragobj =
                        (ProjectExplorerDragObject)e.Data.GetData(typeof(ProjectExplorerDragObject));

                    // Only layer resources are inserted; other resource types fall through to the
                    // refocus and return below.
                    if (dragobj.ResourceType == ProjectResourceType.Layer)
                    {
                        // Keys can repeat, and they can name layers that are also owners of other
                        // dragged layers; drawnlayerkeys below keeps each layer to a single
                        // insert.
                        string[] keys = dragobj.ResourceKeys;

                        bool oldrepaintsetting = true;
                        _Layout.StartTransaction(transactioncode);

                        try
                        {
                            if (map == null)
                            {
                                RECTANGLE rect = new RECTANGLE(500, WorkingPage.Section.Height - 500,
                                    WorkingPage.Section.Width - 500, 500);

                                if (rect.AbsHeight == 0 || rect.AbsWidth == 0)
                                {
                                    rect = new RECTANGLE(0, WorkingPage.Section.Height,
                                        WorkingPage.Section.Width, 0);
                                }

                                map = WorkingPage.AddMap(rect, new string[] { });
                            }

                            // Returning inside the try still runs the finally, so the transaction
                            // started above is committed even when no map exists.
                            if (map == null)
                            {
                                return;
                            }

                            oldrepaintsetting = map.ZoomRectChangedEventEnabled;
                            map.ZoomRectChangedEventEnabled = false;

                            // Keys of layers already inserted by this drop; a key is recorded only
                            // when InsertSorted returned a map layer.
                            Collection<string> drawnlayerkeys = new Collection<string>();
                            Collection<MapElement> createdmaplayers = new Collection<MapElement>();

                            isinsertedfirstelement = (map.ElementRoot.MapElements.Count == 0);

                            // loop through all items
                            for (int i = 0; i < keys.Length; i++)
                            {
                                // Example: for keys {A, B} where A owns B, with Ctrl held, A is
                                // inserted, then B, and the owner walk from B finds A already
                                // recorded and skips it.
                                if (!drawnlayerkeys.Contains(keys[i]))
                                {
                                    // The dragged key is looked up in the project's layer
                                    // collection.
                                    Api.Layer apilayer = _Application.Project.Layers[keys[i]];
                                    MapLayer maplayer = map.InsertSorted(apilayer);
                                    if (maplayer != null)
                                    {
                                        createdmaplayers.Add(maplayer);
                                        drawnlayerkeys.Add(keys[i]);
                                    }
                                }

                                // With Ctrl held when the drop started, the owner chain of each
                                // dragged layer is also inserted; dropping C owned by B, which is
                                // owned by A, inserts C, B and A.
                                if (isaccountedctrl)
                                {
                                    // start with the parent layer (if any)
                                    Api.Layer apiparentlayer = _Application.Project.Layers[keys[i]];

                                    // The walk ends at the first layer that has no owner.
                                    while (apiparentlayer.OwnerLayer != null)
                                    {
                                        // skip whichever layer is already booked for drawing
                                        if (!drawnlayerkeys.Contains(apiparentlayer.OwnerLayer.Key))
                                        {
                                            MapLayer maplayer = map.InsertSorted(apiparentlayer.OwnerLayer);
                                            if (maplayer != null)
                                            {
                                                drawnlayerkeys.Add(apiparentlayer.OwnerLayer.Key);
                                                createdmaplayers.Add(maplayer);
                                            }
                                        }

                                        // The walk advances even when the owner was skipped, so
                                        // owners further up the chain are still checked.
                                        apiparentlayer = apiparentlayer.OwnerLayer;
                                    }
                                }
                            }

                            // check if we are creating a group for newly created maplayers
                            // see CR20043 for more information
                            if (_Application.Settings.CreateGroupForNewMapLayers
                                && createdmaplayers.Count > 1)
                            {
                                int maxdrawlevel = Map.CanCreateGroupKeepingDrawOrder(createdmaplayers);

                                if (maxdrawlevel != -1)
                                {
                                    // two or more (inserted) map layers can only be grouped if there were no other map layers in between
                                    // in this case another group is first created around the other non-selected map layers that reside in the same DOL level
                                    int numberofelementstogroup = createdmaplayers.Count;

                                    string foldername;

                                    // The group takes the name of the project folder the layers
                                    // were dragged from, or a localized default name when the drag
                                    // had no folder.
                                    if (dragobj.ProjectFolder != null)
                                    {
                                        foldername = dragobj.ProjectFolder.Name;
                                    }
                                    else
                                    {
                                        foldername = Strings.Get("str_DefaultMapLayerGroupName");
                                    }

                                    createdmaplayers[0].Parent.CreateGroup(foldername, maxdrawlevel, numberofelementstogroup);
                                }
                            }

                            if (isinsertedfirstelement)
                            {
                                map.FitInMap();
                            }

                            map.ZoomRectChangedEventEnabled = oldrepaintsetting;

                            ActiveMap = map;

                            if (_GuiContext != null)
                            {
                                _GuiContext.MapElementsInserted(this, map, createdmaplayers);
                                _GuiContext.UpdateZoomDisplay(map);
                            }
                        }
                        catch
                        {
                            // The insertion is rolled back and the zoom flag restored before the
                            // exception propagates to the outer handler.
                            _Layout.RollbackTransaction();
                            if (map != null)
                            {
                                map.ZoomRectChangedEventEnabled = oldrepaintsetting;
                            }
                            throw;
                        }
                        finally
                        {
                            // The finally runs on every exit from this try block, including the
                            // early return when no map could be created.
                            _Layout.CommitTransaction();
                        }
                    }

                    // Reached for every project explorer drag, whatever its resource type, so no
                    // later branch handles it.
                    this.pictLayout.Focus();
                    return;
                }
                else
                {
                    // Handles drops that are neither background maps nor project explorer objects:
                    // template lists, file drops and OLE data.
                    ArrayList alltemplates = null;
                    ArrayList allfolder = null;
                    // Layers that the GUI context hands back alongside the import; they are added
                    // to the insert list, and their keys stop the owner walk further down.
                    ArrayList allcannotbeimportedlayers = null;
                    // Keys of the layers from allcannotbeimportedlayers; the insert loop stops
                    // climbing owners when it reaches one of them.
                    Collection<string> importedlayerkeys = new Collection<string>();

                    bool cancel = false;
                    // Imported layers are placed under the project's root layer folder.
                    string rootkey = ApiTools.CreateRootFolderKey(ProjectResourceType.Layer);
                    // Filled only by the file-drop path and used to name a project folder and a
                    // map group.
                    string rootname = null;

                    // ArrayLists whose first item was a BackgroundMap have already returned above;
                    // any other ArrayList is examined here.
                    if (e.Data.GetDataPresent(typeof(System.Collections.ArrayList)))
                    {
                        alltemplates = (ArrayList)e.Data.GetData(typeof(System.Collections.ArrayList));

                        // The comparison uses exact types, so an instance of a class derived from
                        // TemplateFolder or TemplateFile does not take this path.
                        if (alltemplates != null && alltemplates.Count > 0 &&
                            (alltemplates[0].GetType() == typeof(TemplateFolder)
                            || alltemplates[0].GetType() == typeof(TemplateFile)))
                        {
                            // The GUI context can cancel, can replace the list to import with
                            // allfolder, and can return layers to insert without importing them;
                            // without a GUI context the dropped list is imported as it is.
                            if (_GuiContext != null)
                            {
                                _GuiContext.BeforeImportTemplates(
                                    alltemplates, out cancel, out allfolder, out allcannotbeimportedlayers);
                            }
                            else
                            {
                                allfolder = alltemplates;
                            }

                            if (!cancel && allfolder != null)
                            {
                                // check if we are creating a new layergroup for newly imported map layers
                                // see CR20043 for more information
                                try
                                {
                                    // Application exceptions are shown as a message and other
                                    // exceptions go to the unexpected-exception handler; in both
                                    // cases execution continues, and allresources may stay null.
                                    allresources = _Application.Project.ImportTemplates(allfolder, rootkey);
                                }
                                catch (RegioApplicationException ex)
                                {
                                    Messages.ShowError(ex.Message);
                                }
                                catch (Exception ex)
                                {
                                    CommonThings.HandleUnexpectedException(this, ex);
                                }

                                if (allcannotbeimportedlayers != null)
                                {
                                    // A failed or empty import still leaves a list into which the
                                    // GUI-provided layers can be added.
                                    if (allresources == null)
                                    {
                                        allresources = new ArrayList();
                                    }
                                    for (int i = 0; i < allcannotbeimportedlayers.Count; i++)
                                    {
                                        allresources.Add(allcannotbeimportedlayers[i]);
                                        importedlayerkeys.Add(
                                            ((SymeLor.GeoMarketing.Api.Layer)allcannotbeimportedlayers[i]).Key);
                                    }
                                }
                            }

                        }
                    }
                    else if (e.Data.GetDataPresent(System.Windows.Forms.DataFormats.FileDrop))
                    {
                        // Returns the dropped paths and, through rootname, a name used for a
                        // project folder and a map group.
                        string[] droppedfiles = Tools.GetDroppedFiles(e.Data, out rootname);
                        if (droppedfiles == null || droppedfiles.Length == 0)
                        {
                            return;
                        }

                        // For file drops the template list holds the path strings, so the
                        // folder-name check further down does not match a TemplateFolder here.
                        alltemplates = new ArrayList(droppedfiles);

                        // determine if there used to be any templates dropped
                        if (_Application.CanImportAnyTemplateOf(droppedfiles))
                        {
                            if (_GuiContext != null)
                            {
                                _GuiContext.BeforeImportTemplates(alltemplates,
                                    out cancel, out allfolder, out allcannotbeimportedlayers);
                            }
                            else
                            {
                                allfolder = alltemplates;
                            }

                            if (!cancel && allfolder != null)
                            {
                                // check if we are creating a new layergroup for newly imported map layers
                                // see CR20043 for more information
                                try
                                {
                                    allresources = _Application.Project.ImportTemplates(allfolder, rootkey);
                                    // Two or more imported layers and a known root name are moved
                                    // together into a new project folder named after the root.
                                    if (allresources != null && allresources.Count > 1 && rootname != null)
                                    {
                                        _Application.Project.GroupIntoNewFolder(
                                            (SymeLor.GeoMarketing.Api.Layer[])allresources.ToArray(
                                                typeof(SymeLor.GeoMarketing.Api.Layer)), rootname, rootkey);
                                    }
                                }
                                catch (RegioApplicationException ex)
                                {
                                    Messages.ShowError(ex.Message);
                                }
                                catch (Exception ex)
                                {
                                    CommonThings.HandleUnexpectedException(this, ex);
                                }

                                if (allcannotbeimportedlayers != null)
                                {
                                    for (int i = 0; i < allcannotbeimportedlayers.Count; i++)
                                    {
                                        allresources.Add(allcannotbeimportedlayers[i]);
                                        importedlayerkeys.Add(
                                            ((SymeLor.GeoMarketing.Api.Layer)allcannotbeimportedlayers[i]).Key);
                                    }
                                }
                            }
                        }
                    }
                    else if (e.Data is System.Runtime.InteropServices.ComTypes.IDataObject)
                    {
                        // Drop of OLE Object
                        try
                        {
                            // With no active map, the OLE object goes onto the working page at the
                            // drop point, in layout coordinates.
                            if (ActiveMap == null)
                            {
                                Point p = _DisplayContext.ToLayout(pictLayout.PointToClient(new Point(e.X, e.Y)));
                                WorkingPage.AddOleObject(p, (System.Runtime.InteropServices.ComTypes.IDataObject)(e.Data));
                            }
                            else
                            {
                                // With an active map, the object is added only when the work layer
                                // is a vector layer and CanAddLayoutElementAt allows the drop
                                // point; otherwise nothing is added.
                                if (ActiveMap.WorkLayer != null && ActiveMap.WorkLayer.Layer.Type == LayerType.Vector
                                    && CanAddLayoutElementAt(pictLayout.PointToClient(new Point(e.X, e.Y))))
                                {
                                    Point p = _DisplayContext.ToLayout(pictLayout.PointToClient(new Point(e.X, e.Y)));
                                    // A 4000-unit square with its top-left corner at the drop
                                    // point: p = (1000, 5000) gives (1000, 5000, 5000, 1000),
                                    // which is then converted into the map's projected
                                    // coordinates.
                                    SymeLor.GeoMarketing.Shared.RECTANGLE rect =
                                        new SymeLor.GeoMarketing.Shared.RECTANGLE(p.X, p.Y, p.X + 4000, p.Y - 4000);
                                    SymeLor.GeoMarketing.Shared.RectF newrect = ActiveMap.LayoutToProjected(rect);
                                    ActiveMap.WorkLayer.Layer.AddOleObject(newrect, (System.Runtime.InteropServices.ComTypes.IDataObject)e.Data, ActiveMap.Projection);
                                }
                            }

                        }
                        catch
                        {
                        }

                        // The OLE path always ends here, so it never reaches the map layer
                        // insertion below.
                        return;

                    }

                    // Nothing was imported or handed back, so no transaction is started and no map
                    // is created.
                    if (allresources == null || allresources.Count == 0)
                    {
                        return;
                    }

                    // The keys are taken from allresources, which is expected to hold only
                    // Api.Layer objects.
                    string[] keys = new string[allresources.Count];
                    // loop all dropped templates
                    for (int i = 0; i < allresources.Count; i++)
                    {
                        keys[i] = ((SymeLor.GeoMarketing.Api.Layer)allresources[i]).Key;
                    }

                    // Same transaction pattern as the branches above: map creation and all inserts
                    // share one undo step.
                    _Layout.StartTransaction(transactioncode);

                    try
                    {
                        if (map == null)
                        {
                            RECTANGLE rect = new RECTANGLE(500, WorkingPage.Section.Height - 500,
                                WorkingPage.Section.Width - 500, 500);

                            if (rect.AbsHeight == 0 || rect.AbsWidth == 0)
                            {
                                rect = new RECTANGLE(0, WorkingPage.Section.Height,
                                    WorkingPage.Section.Width, 0);
                            }

                            map = WorkingPage.AddMap(rect, new string[] { });
                        }

                        if (map == null)
                        {
                            return;
                        }

                        Collection<MapElement> createdmaplayers = new Collection<MapElement>();

                        // Sampled before the inserts, so FitInMap runs only for a map that was
                        // empty.
                        isinsertedfirstelement = (map.ElementRoot.MapElements.Count == 0);

                        // loop all dropped templates
                        for (int i = 0; i < keys.Length; i++)
                        {
                            // start with the dropped layer and walk up its owners
                            for (Api.Layer layerr = _Application.Project.Layers[keys[i]];
                                layerr != null;
                                layerr = layerr.OwnerLayer)
                            {
                                // insert it
                                MapLayer maplayer = map.InsertSorted(layerr);
                                // Each layer on the owner chain is inserted in turn, and only the
                                // map layers actually returned are kept for grouping and
                                // notification.
                                if (maplayer != null)
                                {
                                    createdmaplayers.Add(maplayer);
                                }

                                // stop at whichever layer came as a drop item
                                if (importedlayerkeys.Contains(layerr.Key))
                                {
                                    // Example: an imported layer L owned by O, where neither key
                                    // is in importedlayerkeys, inserts L, O and O's owners; a
                                    // layer whose key is in importedlayerkeys inserts only itself.
                                    break;
                                }
                            }
                        }

                        // check if we are creating a group for newly created maplayers
                        // see CR20043 for more information
                        if (_Application.Settings.CreateGroupForNewMapLayers
                            && createdmaplayers.Count > 1)
                        {
                            int maxdrawlevel = Map.CanCreateGroupKeepingDrawOrder(createdmaplayers);

                            if (maxdrawlevel != -1)
                            {
                                // two or more (inserted) map layers can only be grouped if there were no other map layers in between
                                // in this case another group is first created around the other non-selected map layers that reside in the same DOL level
                                int numberofelementstogroup = createdmaplayers.Count;

                                string foldername;

                                // The name comes from the first dropped template folder, else from
                                // the file drop's root name, else from a localized default.
                                if (alltemplates[0] is TemplateFolder)
                                {
                                    foldername = ((TemplateFolder)alltemplates[0]).Name;
                                }
                                else if (rootname != null)
                                {
                                    foldername = rootname;
                                }
                                else
                                {
                                    foldername = Strings.Get("str_DefaultMapLayerGroupName");
                                }

                                createdmaplayers[0].Parent.CreateGroup(
                                    foldername, maxdrawlevel, numberofelementstogroup);
                            }
                        }

                        if (isinsertedfirstelement)
                        {
                            // In this path the zoom notification is suppressed only around
                            // FitInMap, not during the inserts.
                            bool oldrepaintsetting = map.ZoomRectChangedEventEnabled;
                            map.ZoomRectChangedEventEnabled = false;
                            map.FitInMap();
                            map.ZoomRectChangedEventEnabled = oldrepaintsetting;
                        }

                        ActiveMap = map;

                        if (_GuiContext != null)
                        {
                            _GuiContext.MapElementsInserted(this, map, createdmaplayers);
                            _GuiContext.UpdateZoomDisplay(map);
                        }
                    }
                    catch
                    {
                        // Rolls back and rethrows; the finally below then runs, and the exception
                        // reaches the outer catch.
                        _Layout.RollbackTransaction();
                        throw;
                    }
                    finally
                    {
                        _Layout.CommitTransaction();
                    }
                }

                // Gives keyboard focus back to the layout picture after a template or file drop.
                this.pictLayout.Focus();
            }
            catch (Exception ex)
            {
                // Final stop for every exception of the drop, so that it is reported rather than
                // thrown into the drag-and-drop machinery.
                CommonThings.HandleUnexpectedException(this, ex);
            }
        }


        /// <summary>
        /// Ignores refresh requests for other layouts or for a disposed control. A call from a
        /// thread other than the UI thread is queued with BeginInvoke, which does not wait for the
        /// repaint.
        /// </summary>
        protected virtual void Handle_Application_LayoutRefreshRequired(Layout layout, RECTANGLE[] InvalidRects)
        {
            if (IsDisposed || !layout.Equals(ApiLayout))
            {
                return;
            }

            if (InvokeRequired)
            {
                RefreshDelegate method = new RefreshDelegate(DoRefresh);
                BeginInvoke(method, new object[] { InvalidRects });
            }
            else
            {
                DoRefresh(InvalidRects);
            }
        }

        /// <summary>
        /// When the control is configured to check visibility and the GUI context reports it hidden
        /// behind a maximized MDI child, the invalid rectangles are only stored as dirty areas
        /// instead of being painted. In every other case, with or without a GUI context, they are
        /// repainted at once.
        /// </summary>
        private void DoRefresh(RECTANGLE[] InvalidRects)
        {
            if (_GuiContext != null)
            {
                if (_CheckIsHiddenByMaximizedMdiChild
                    && _GuiContext.IsHiddenByMaximizedMdiChild(this))
                {
                    AddDirtyRects(InvalidRects);
                    return;
                }

                RefreshLayout(InvalidRects);
            }
            else
            {
                RefreshLayout(InvalidRects);
            }
        }

        /// <summary>
        /// Same as the layout refresh, but only requests for the current working page are handled;
        /// WorkingPage is null-checked first because in master page mode it can be null.
        /// </summary>
        protected virtual void Handle_Application_PageRefreshRequired(SymeLor.GeoMarketing.Api.Page page, RECTANGLE[] InvalidRects)
        {
            if (IsDisposed || WorkingPage == null || !page.Equals(WorkingPage))
            {
                return;
            }

            if (InvokeRequired)
            {
                RefreshDelegate method = new RefreshDelegate(DoRefresh);
                BeginInvoke(method, new object[] { InvalidRects });
            }
            else
            {
                DoRefresh(InvalidRects);
            }
        }

        /// <summary>
        /// Repaints selections only for layers contained in this layout and only when a cached
        /// image exists. The selection is drawn into the cached bitmap, the map activation marker
        /// is added, the bitmap is copied to the screen at the clip box origin, and the marker is
        /// taken out of the cache again. The element selection is drawn last, directly on screen.
        /// </summary>
        protected virtual void Handle_Application_LayerSelectionChanged(Api.Layer layer, int[] Indices)
        {
            if (IsDisposed)
            {
                return;
            }

            if (_Layout != null && _Layout.IsLayerContained(layer)
                    && _DisplayContext != null && _cachedImage != null)
            {
                // The cached image is cast to Bitmap, because the page draws the layer selections
                // into it.
                WorkingPage.DrawLayerSelections(_DisplayContext, (Bitmap)_cachedImage);
                DrawMapActivationToCachedImage();

                // Draws straight onto the control rather than through a Paint event; the Graphics
                // object is disposed at the end of the block.
                Graphics g = pictLayout.CreateGraphics();
                g.DrawImage(_cachedImage, new Point(ClipBox.Left, ClipBox.Top));
                ResetMapActivationFromCachedImage();
                DrawSelection(g);
                g.Dispose();
            }
        }

        /// <summary>
        /// Only a switch of the working layer causes a repaint; all other state changes are
        /// ignored. The map is cast to LayoutElement to reach its layout, and the same cache,
        /// marker and copy sequence as for layer selections is used.
        /// </summary>
        protected virtual void Handle_Application_MapLayerStateChanged(MapLayer.StateChangeStyle changestyle,
            SymeLor.GeoMarketing.Api.MapLayer maplayer, MapLayer OldWorkLayer)
        {
            if (IsDisposed || !((LayoutElement)maplayer.Map).Layout.Equals(ApiLayout))
            {
                return;
            }

            if (changestyle == MapLayer.StateChangeStyle.WorkingLayer)
            {
                WorkingPage.DrawWorkLayerSwitch(
                    _DisplayContext, (Bitmap)_cachedImage, OldWorkLayer, maplayer);

                DrawMapActivationToCachedImage();

                Graphics g = pictLayout.CreateGraphics();
                g.DrawImage(_cachedImage, new Point(ClipBox.Left, ClipBox.Top));
                ResetMapActivationFromCachedImage();
                DrawSelection(g);
                g.Dispose();
            }
        }

        /// <summary>
        /// After the map is repainted, a tooltip is shown at the mouse position, but only when the
        /// form is visible and the pointer is over the layout picture.
        /// </summary>
        protected virtual void Handle_Application_ZoomRectChanged(Map map)
        {
            if (IsDisposed || !((LayoutElement)map).Layout.Equals(ApiLayout))
            {
                return;
            }

            RefreshMap(map);

            Form form = this.FindForm();
            if (form != null && form.Visible)
            {
                Point p = pictLayout.PointToClient(Control.MousePosition);
                // Descends through GetChildAtPoint from the form until it reaches pictLayout or
                // finds no child; c stays non-null only when the picture lies in that chain under
                // the pointer.
                Control c = form.GetChildAtPoint(form.PointToClient(Control.MousePosition));
                while (c != null && !c.Equals(pictLayout))
                {
                    c = c.GetChildAtPoint(c.PointToClient(Control.MousePosition));
                }
                if (c != null)
                {
                    ShowTooltipAt(p);
                }
            }
        }

        /// <summary>
        /// Only a change to the active map updates the rectangles of the north arrow and the map
        /// scale.
        /// </summary>
        protected virtual void Handle_Application_MapNorthArrowChanged(Map map)
        {
            if (_ActiveMap != null && _ActiveMap.Equals(map))
            {
                UpdateNorthArrowAndMapScaleRects();
            }
        }

        /// <summary>
        /// Same check as for the north arrow: changes to maps other than the active one are
        /// ignored.
        /// </summary>
        protected virtual void Handle_Application_MapScaleChanged(Map map)
        {
            if (_ActiveMap != null && _ActiveMap.Equals(map))
            {
                UpdateNorthArrowAndMapScaleRects();
            }
        }

        /// <summary>
        /// Reacts to any page of this layout, not only the working page; _sizeChangedHandlerEnabled
        /// lets other code switch the reaction off.
        /// </summary>
        protected virtual void Handle_Application_PageSizeChanged(SymeLor.GeoMarketing.Api.Page page)
        {
            if (IsDisposed || !_sizeChangedHandlerEnabled || !page.Layout.Equals(ApiLayout))
            {
                return;
            }
            OnDimensionChanged();
        }

        /// <summary>
        /// Only content changes on the working page resynchronize the control.
        /// </summary>
        protected virtual void Handle_Application_PageContentChanged(SymeLor.GeoMarketing.Api.Page page)
        {
            if (IsDisposed || !page.Equals(WorkingPage))
            {
                return;
            }

            SyncWithLayoutContent();
        }

        /// <summary>
        /// Expects pageKeys[0] to be an object[] of boxed int keys of removed pages; any other
        /// shape leaves the set empty, and only the master page check at the end has an effect. All
        /// exceptions are ignored by the final catch.
        /// </summary>
        protected virtual void Handle_Application_LayoutPagesChanged(Layout layout, object[] pageKeys)
        {
            // who am i?
            // a) someone removed pages
            // b) someone added pages
            try
            {
                // Used as a set of removed page keys; Add throws on a duplicate key, which ends
                // the handler through the catch.
                Dictionary<int, bool> keys = new Dictionary<int, bool>();
                object[] outarray = new object[0];

                if (pageKeys != null && pageKeys.Length > 0
                    && pageKeys[0] != null && pageKeys[0] is object[])
                {
                    outarray = ((object[])pageKeys[0]);
                }

                for (int i = 0; i < outarray.Length; i++)
                {
                    // The unboxing cast requires each element to be a boxed int.
                    keys.Add((int)outarray[i], true);
                }

                // maybe the active page is one of the deleted pages?
                if (_ActivePage != null && keys.ContainsKey(_ActivePage.Key))
                {
                    // Only reached when the active page is among the removed keys.
                    Section section = _ActivePage.Section;

                    if (section != null)
                    {
                        SymeLor.GeoMarketing.Api.Page[] pages = _ActivePage.Section.GetPages();

                        // if all pages of a section were deleted, activate the first page in the last available section 
                        if (pages.Length == 0)
                        {
                            SymeLor.GeoMarketing.Api.Page[] pagesnew =
                                _Layout.GetSections()[_Layout.SectionCount - 1].GetPages();

                            // set _ActivePage variable
                            if (pagesnew.Length > 0)
                            {
                                _ActivePage = pagesnew[pagesnew.Length - 1];
                            }
                            else
                            {
                                _ActivePage = _Layout.GetFirstPage();
                            }

                            // After the switch the layout is repainted, all three inline editors
                            // are reset and listeners are told about the new active page.
                            RefreshLayout();
                            ResetEditingTextbox(true);
                            ResetLegendItemTextBox();
                            ResetTableTextBox();
                            Signal_ActivePageChanged();
                        }
                            // if other pages were deleted, find that and enumerate it
                        else
                        {
                            // Otherwise the active page moves to the first page of the same
                            // section whose key is not among the removed keys.
                            for (int i = 0; i < pages.Length; i++)
                            {
                                if (!keys.ContainsKey(pages[i].Key))
                                {
                                    _ActivePage = pages[i];
                                    RefreshLayout();
                                    ResetEditingTextbox(true);
                                    ResetLegendItemTextBox();
                                    ResetTableTextBox();
                                    Signal_ActivePageChanged();
                                    break;
                                }
                            }
                        }
                    }
                }

                // In master page mode WorkingPage is null when the section has no master page; the
                // control then leaves master page mode and selects page 0.
                if (WorkingPage == null && _ShowMasterPage)
                {
                    ShowMasterPage = false;
                    SetPage(0);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Before undoing a group or ungroup step, the selection is cleared: on this layout when
        /// the resource is this layout, or on the layer when it is the active map's work layer.
        /// </summary>
        protected virtual void Handle_Application_BeforeUndo(ProjectResource resource, string UndoRedoCode)
        {
            if (IsDisposed)
            {
                return;
            }

            if (UndoRedoCode == "TA_GroupElements" || UndoRedoCode == "TA_UnGroupElements")
            {
                if (resource is Layout && resource.Equals(ApiLayout))
                {
                    SelectAllElements(false);
                }
                else if (resource is Api.Layer && ActiveMap != null && ActiveMap.WorkLayer != null
                    && ActiveMap.WorkLayer.Layer.Equals(resource))
                {
                    ((Api.Layer)resource).SelectAll(false);
                }
            }
        }

        /// <summary>
        /// Mirrors the undo handler, so a redo of grouping also starts with nothing selected.
        /// </summary>
        protected virtual void Handle_Application_BeforeRedo(ProjectResource resource, string UndoRedoCode)
        {
            if (IsDisposed)
            {
                return;
            }

            if (UndoRedoCode == "TA_GroupElements" || UndoRedoCode == "TA_UnGroupElements")
            {
                if (resource is Layout && resource.Equals(ApiLayout))
                {
                    SelectAllElements(false);
                }
                else if (resource is Api.Layer && ActiveMap != null && ActiveMap.WorkLayer != null
                    && ActiveMap.WorkLayer.Layer.Equals(resource))
                {
                    ((Api.Layer)resource).SelectAll(false);
                }
            }
        }


        /// <summary>
        /// Counts nested progress runs; tooltips are turned off when the first run starts, and
        /// their previous setting is saved for later.
        /// </summary>
        private void Handle_Application_ProgressStart(SymeLor.GeoMarketing.Shared.Progress p)
        {
            if (_StartedProgressCount == 0)
            {
                _TooltipsEnabledBeforeProgressStart = _TooltipsEnabled;
                _TooltipsEnabled = false;
            }

            _StartedProgressCount++;
        }

        /// <summary>
        /// Start, start, reset, reset leaves tooltips off until the second reset, which restores
        /// the saved setting.
        /// </summary>
        private void Handle_Application_ProgressReset(SymeLor.GeoMarketing.Shared.Progress p)
        {
            _StartedProgressCount--;

            // Clamping to zero keeps extra resets from driving the counter negative.
            if (_StartedProgressCount <= 0)
            {
                _TooltipsEnabled = _TooltipsEnabledBeforeProgressStart;
                _StartedProgressCount = 0;
            }
        }

        /// <summary>
        /// Runs every 100 ms (set in Initialize) and shows the tooltip once the pointer has stayed
        /// at the last mouse-move point for more than 100 ms. The timer is stopped first, so the
        /// tooltip is not shown again at every tick.
        /// </summary>
        private void Handle_Timer_Tick(object sender, System.EventArgs e)
        {
            if (IsDisposed)
            {
                return;
            }

            Point p = pictLayout.PointToClient(Control.MousePosition);

            if ((DateTime.Now - _LastMouseMoveTime).TotalMilliseconds > 100 && _LastMouseMovePoint.Equals(p))
            {
                EnableTooltipTimer(false);
                ShowTooltipAt(p);
            }
        }

        /// <summary>
        /// Each text box menu command acts on the first visible editor, checked in the order text
        /// box, legend item box, table box.
        /// </summary>
        private void Handle_TextBox_ContextMenu_Undo_Click(object sender, System.EventArgs e)
        {
            if (_TextBox.Visible)
            {
                _TextBox.Undo();
            }
            else if (_LegendItemTextBox.Visible)
            {
                _LegendItemTextBox.Undo();
            }
            else if (_TableTextBox.Visible)
            {
                _TableTextBox.Undo();
            }
        }

        private void Handle_TextBox_ContextMenu_Cut_Click(object sender, System.EventArgs e)
        {
            if (_TextBox.Visible)
            {
                _TextBox.Cut();
            }
            else if (_LegendItemTextBox.Visible)
            {
                _LegendItemTextBox.Cut();
            }
            else if (_TableTextBox.Visible)
            {
                _TableTextBox.Cut();
            }
        }

        private void Handle_TextBox_ContextMenu_Paste_Click(object sender, System.EventArgs e)
        {
            if (_TextBox.Visible)
            {
                _TextBox.Paste();
            }
            else if (_LegendItemTextBox.Visible)
            {
                _LegendItemTextBox.Paste();
            }
            else if (_TableTextBox.Visible)
            {
                _TableTextBox.Paste();
            }
        }

        private void Handle_TextBox_ContextMenu_Copy_Click(object sender, System.EventArgs e)
        {
            if (_TextBox.Visible)
            {
                _TextBox.Copy();
            }
            else if (_LegendItemTextBox.Visible)
            {
                _LegendItemTextBox.Copy();
            }
            else if (_TableTextBox.Visible)
            {
                _TableTextBox.Copy();
            }
        }

        /// <summary>
        /// Will always doing something, even if Layout Is Not Initialized Yet
        /// </summary>
        protected void OnDimensionChanged()
        {

            if (_onDimensionsChangedStarted)
            {
                return;
            }

            _onDimensionsChangedStarted = true;

            try
            {
                // In maximized mode the map rectangle follows the control size: pixels are
                // converted to millimetres at the display DPI, multiplied by 100 and truncated, so
                // 211.67 becomes 21166.
                if (IsMapMaximized && ApiLayout != null)
                {
                    Graphics g = DisplayControl.CreateGraphics();
                    int w = (int)(UnitConverter.PixelToMm((double)Width, g.DpiX) * 100);
                    int h = (int)(UnitConverter.PixelToMm((double)Height, g.DpiY) * 100);
                    g.Dispose();

                    // The rectangle is built as (0, h, w, 0), with the height as the first y value
                    // and zero as the second.
                    ApiLayout.InternalLayout.ExtendedMapRectangle = new RECTANGLE(0, h, w, 0);
                }

                UpdateNorthArrowAndMapScaleRects();

                // Painting is held off during the rearrangement and restored in the finally, even
                // when ReArrangeAll throws.
                bool oldPaintEnabled = _PaintEnabled;
                _PaintEnabled = false;
                try
                {
                    ReArrangeAll();
                }
                finally
                {
                    _PaintEnabled = oldPaintEnabled;
                }

                SyncDisplayContextAndImage();

                // Only maximized mode forces a full repaint here, because the map rectangle was
                // just changed.
                if (IsMapMaximized)
                {
                    RefreshLayout();
                }
            }
            catch
            {
            }
            finally
            {
                _onDimensionsChangedStarted = false;
            }
        }

        /// <summary>
        /// Will always doing something, even if Layout Is Not Initialized Yet
        /// </summary>
        protected void OnZoomChanged()
        {
            // Painting is held off while the elements are rearranged and the control is
            // invalidated; it is switched back on before the synchronous repaint of the picture.
            bool oldPaintEnabled = _PaintEnabled;
            _PaintEnabled = false;
            ReArrangeAll();

            Invalidate();

            _PaintEnabled = oldPaintEnabled;
            pictLayout.Refresh();
        }

        /// <summary>
        /// After a full dispose, later calls return at once. The finalizer path only calls the
        /// base. The explicit path stops the tooltip timer, detaches the layout, unloads the
        /// resources, then disposes the base and suppresses finalization.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_Disposed)
            {
                return;
            }
            // From the finalizer (disposing false) the timer, the layout and the resources are not touched.
            if (!disposing)
            {
                base.Dispose(disposing);
                return;
            }

            // kill tooltip timer
            if (_TooltipTimer != null)
            {
                // The timer is disabled before it is disposed, so no further ticks reach
                // Handle_Timer_Tick.
                _TooltipTimer.Enabled = false;
                _TooltipTimer.Dispose();
                _TooltipTimer = null;
            }

            DetachLayout();

            MyResources.Unload();

            base.Dispose(disposing);
            GC.SuppressFinalize(this);

            _Disposed = true;
        }

        /// <summary>
        /// Returns the actual current working page
        /// normally it's identical to ActivePage
        /// However when Editing MasterPageElements, a linked MasterPage is the working page
        /// </summary>
        public SymeLor.GeoMarketing.Api.Page WorkingPage
        {
            // Needs a non-null _ActivePage; in master page mode the section's master page is
            // returned, and it may be null.
            get
            {
                if (_ShowMasterPage)
                {
                    return _ActivePage.Section.MasterPage;
                }
                else
                {
                    return _ActivePage;
                }
            }
        }

        /// <summary>
        /// Sets up the control for a whole layout, starting on the first page of the first section;
        /// this throws when that section has no pages. The timer and tooltip are created before the
        /// API listeners are attached, and the zoom settings are applied before the display context
        /// and image are synchronized.
        /// </summary>
        private void Initialize(SymeLor.GeoMarketing.Api.Layout layout)
        {
            _Layout = layout;
            _ActivePage = layout.GetSections()[0].GetPages()[0];
            _Application = _Layout.Application;

            _DisplayContext = new LayoutDisplayContext();
            _ClipBox.Set(0, 0, 0, 0);

            _TooltipTimer = new Timer();
            _TooltipTimer.Tick += new EventHandler(Handle_Timer_Tick);
            // The 100 ms interval matches the idle threshold checked in Handle_Timer_Tick.
            _TooltipTimer.Interval = 100;
            _LayoutTooltip = new LayoutTooltip(this);

            InitApiListeners();

            // Full mapping mode skips the initial zoom and position setup.
            if (!_FullMappingMode)
            {
                // Without auto size, the custom zoom value or the zoom type and the stored layout
                // position are applied.
                if (!_AutoSize)
                {
                    if (_InitialZoomType == LayoutZoomType.Custom)
                    {
                        Zoom = _InitialZoom;
                    }
                    else
                    {
                        ZoomType = _InitialZoomType;
                    }

                    LayoutPosition = _InitialLayoutPosition;
                }
                    // the loaded size of layout can possibly be different from its actual design-time size
                    // --> offset the layout at init stage back to the starting point
                else
                {
                    // With auto size, the layout is zoomed to fit its height.
                    ZoomType = LayoutZoomType.Height;
                }
            }

            SyncDisplayContextAndImage();

            DisplayControl.Visible = true;

            _Initialized = true;
        }


        /// <summary>
        /// Sets up the control for a single map: the page comes from the map, and no initial zoom
        /// or position is applied.
        /// </summary>
        private void Initialize(SymeLor.GeoMarketing.Api.Map map)
        {
            _Layout = map.Layout;
            _ActivePage = map.Page;
            _Application = _Layout.Application;

            _DisplayContext = new LayoutDisplayContext();
            _ClipBox.Set(0, 0, 0, 0);

            _TooltipTimer = new Timer();
            _TooltipTimer.Tick += new EventHandler(Handle_Timer_Tick);
            _TooltipTimer.Interval = 100;
            _LayoutTooltip = new LayoutTooltip(this);

            InitApiListeners();

            // Builds the display context and image from the current control size before the
            // control is shown.
            SyncDisplayContextAndImage();

            DisplayControl.Visible = true;

            _Initialized = true;
        }

    }
}
