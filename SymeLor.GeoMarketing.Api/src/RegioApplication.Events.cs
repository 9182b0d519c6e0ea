using System;
using System.ComponentModel;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// The events of the application and the Raise_ methods the object model calls to raise them.
    /// </summary>
    public partial class RegioApplication
    {
        #region events
        /// <summary>Raised on: setting changed.</summary>
        public event SettingChangedHandler SettingChanged;
        /// <summary>Raised on: before setting changed.</summary>
        public event SettingChangedHandler BeforeSettingChanged;
        /// <summary>Raised on: project loaded.</summary>
        public event DefaultHandler ProjectLoaded;
        /// <summary>Raised on: project content changed.</summary>
        public event ProjectContentChangedHandler ProjectContentChanged;
        /// <summary>Raised on: project closed.</summary>
        public event DefaultHandler ProjectClosed;

        /// <summary>
        /// Raised after a file was added to the recent projects.
        /// </summary>
        public event DefaultHandler RecentProjectFilesChanged;
        /// <summary>Raised on: start closing project.</summary>
        public event DefaultHandler StartClosingProject;
        /// <summary>Raised on: before close project.</summary>
        public event DefaultCancelHandler BeforeCloseProject;
        /// <summary>Raised on: before application quit.</summary>
        public event DefaultCancelHandler BeforeApplicationQuit;
        /// <summary>Raised on: application quitted.</summary>
        public event DefaultHandler ApplicationQuitted;
        /// <summary>Raised on: project members recovered.</summary>
        public event ProjectMembersRecoveredHandler ProjectMembersRecovered;
        /// <summary>Raised on: project bookmarks changed.</summary>
        public event DefaultHandler ProjectBookmarksChanged;
        /// <summary>Raised on: query end session message received.</summary>
        public event DefaultHandler QueryEndSessionMessageReceived;
        /// <summary>Raised on: before reorganize project.</summary>
        public event DefaultCancelHandler BeforeReorganizeProject;
        /// <summary>Raised on: after reorganize project.</summary>
        public event DefaultHandler AfterReorganizeProject;
        /// <summary>Raised on: after refresh background projects for map updates.</summary>
        public event DefaultHandler AfterRefreshBackgroundProjectsForMapUpdates;
        /// <summary>Raised on: before close all resources.</summary>
        public event DefaultCancelHandler BeforeCloseAllResources;
        /// <summary>Raised on: before close resource.</summary>
        public event BeforeCloseResourceHandler BeforeCloseResource;
        /// <summary>Raised on: resource closing.</summary>
        public event ResourceClosingHandler ResourceClosing;
        /// <summary>Raised on: before load resource.</summary>
        public event BeforeLoadResourceHandler BeforeLoadResource;
        /// <summary>Raised on: after load resource.</summary>
        public event ResourceClosingHandler AfterLoadResource;
        /// <summary>Raised on: before delete resource.</summary>
        public event BeforeDeleteResourceHandler BeforeDeleteResource;
        /// <summary>Raised on: resource renamed.</summary>
        public event ResourceRenamedHandler ResourceRenamed;
        /// <summary>Raised on: resource folder changed.</summary>
        public event ResourceFolderChangedHandler ResourceFolderChanged;
        /// <summary>Raised on: resource reverted.</summary>
        public event ResourceRevertedHandler ResourceReverted;
        /// <summary>Raised on: metadata of a project resource changed.</summary>
        public event ResourceMetaDataChangedHandler ProjectResourceMetaDataChanged;
        /// <summary>Raised on: folder renamed.</summary>
        public event FolderRenamedHandler FolderRenamed;
        /// <summary>Raised on: folder parent changed.</summary>
        public event FolderParentChangedHandler FolderParentChanged;
        /// <summary>Raised on: before undo.</summary>
        public event UndoRedoHandler BeforeUndo;
        /// <summary>Raised on: after undo.</summary>
        public event UndoRedoHandler AfterUndo;
        /// <summary>Raised on: before redo.</summary>
        public event UndoRedoHandler BeforeRedo;
        /// <summary>Raised on: after redo.</summary>
        public event UndoRedoHandler AfterRedo;
        /// <summary>Raised on: undo stack changed.</summary>
        public event UndoStackChangedHandler UndoStackChanged;
        /// <summary>Raised on: layer content changed.</summary>
        public event LayerContentChangedHandler LayerContentChanged;
        /// <summary>Raised on: layer data changed.</summary>
        public event LayerDataChangedHandler LayerDataChanged;
        /// <summary>Raised on: layer selection changed.</summary>
        public event LayerSelectionChangedHandler LayerSelectionChanged;
        /// <summary>Raised on: layer segmentation changed.</summary>
        public event LayerSegmentationChangedHandler LayerSegmentationChanged;
        /// <summary>Raised on: layer projection changed.</summary>
        public event LayerProjectionChangedHandler LayerProjectionChanged;
        /// <summary>Raised on: layer districting lock changed.</summary>
        public event LayerDistrictingLockChangedHandler LayerDistrictingLockChanged;
        /// <summary>Raised on: before layer columns change.</summary>
        public event ColumnsChangeHandler BeforeLayerColumnsChange;
        /// <summary>Raised on: after layer columns change.</summary>
        public event ColumnsChangeHandler AfterLayerColumnsChange;
        /// <summary>Raised before columns of a layer are deleted; a handler can cancel the deletion.</summary>
        public event BeforeDeleteColumnsHandler BeforeDeleteColumns;
        /// <summary>Raised on: column changed.</summary>
        public event ColumnChangedHandler ColumnChanged;
        /// <summary>Raised on: layout content changed.</summary>
        public event LayoutContentChangedHandler LayoutContentChanged;
        /// <summary>Raised on: layout pages changed.</summary>
        public event LayoutPagesChangedHandler LayoutPagesChanged;
        /// <summary>Raised on: layout refresh required.</summary>
        public event LayoutRefreshRequiredHandler LayoutRefreshRequired;
        /// <summary>Raised on: layout size changed.</summary>
        public event LayoutSizeChangedHandler LayoutSizeChanged;
        /// <summary>Raised on: preview refresh required.</summary>
        public event PreviewRefreshRequiredHandler PreviewRefreshRequired;
        /// <summary>Raised on: page content changed.</summary>
        public event PageContentChangedHandler PageContentChanged;
        /// <summary>Raised on: page refresh required.</summary>
        public event PageRefreshRequiredHandler PageRefreshRequired;
        /// <summary>Raised on: page size changed.</summary>
        public event PageSizeChangedHandler PageSizeChanged;
        /// <summary>Raised on: before delete layout page.</summary>
        public event BeforeDeleteLayoutPageHandler BeforeDeleteLayoutPage;
        /// <summary>Raised on: layout elements deleting.</summary>
        public event LayoutElementsDeletingHandler LayoutElementsDeleting;
        /// <summary>Raised on: before delete layout elements.</summary>
        public event BeforeDeleteLayoutElementsHandler BeforeDeleteLayoutElements;
        /// <summary>Raised on: after delete layout elements.</summary>
        public event AfterDeleteLayoutElementsHandler AfterDeleteLayoutElements;
        /// <summary>Raised on: layout element attribute changed.</summary>
        public event LayoutElementAttributeChangedHandler LayoutElementAttributeChanged;
        /// <summary>Raised on: layout element content settings changed.</summary>
        public event LayoutElementChangedHandler LayoutElementContentSettingsChanged;
        /// <summary>Raised on: layout element layer settings changed.</summary>
        public event LayoutElementChangedHandler LayoutElementLayerSettingsChanged;
        /// <summary>Raised on: legend changed.</summary>
        public event LayoutElementChangedHandler LegendChanged;
        /// <summary>Raised on: map content changed.</summary>
        public event MapContentChangedHandler MapContentChanged;
        /// <summary>Raised on: map view changed.</summary>
        public event MapViewChangedHandler MapViewChanged;
        /// <summary>Raised on: zoom rect changed.</summary>
        public event ZoomRectChangedHandler ZoomRectChanged;
        /// <summary>Raised on: before change zoom rect.</summary>
        public event BeforeChangeZoomRectHandler BeforeChangeZoomRect;
        /// <summary>Raised on: map bookmarks changed.</summary>
        public event MapBookmarksChangedHandler MapBookmarksChanged;
        /// <summary>Raised on: before change map layer state.</summary>
        public event MapLayersStateChangeHandler BeforeChangeMapLayerState;
        /// <summary>Raised on: after change map layer state.</summary>
        public event MapLayersStateChangeHandler AfterChangeMapLayerState;
        /// <summary>Raised on: map layer state changed.</summary>
        public event MapLayerStateChangedHandler MapLayerStateChanged;
        /// <summary>Raised on: before remove map element.</summary>
        public event BeforeRemoveMapElementHandler BeforeRemoveMapElement;
        /// <summary>Raised on: before remove map layer.</summary>
        public event BeforeRemoveMapLayerHandler BeforeRemoveMapLayer;
        /// <summary>Raised on: map scale element changed.</summary>
        public event MapScaleElementChangedHandler MapScaleElementChanged;
        /// <summary>Raised on: map scale changed.</summary>
        public event MapScaleChangedHandler MapScaleChanged;
        /// <summary>Raised on: north arrow element changed.</summary>
        public event NorthArrowElementChangedHandler NorthArrowElementChanged;
        /// <summary>Raised on: map north arrow changed.</summary>
        public event MapNorthArrowChangedHandler MapNorthArrowChanged;
        /// <summary>Raised on: map detail changed.</summary>
        public event MapViewChangedHandler MapDetailChanged;
        /// <summary>Raised on: map elements visibility changed.</summary>
        public event MapViewChangedHandler MapElementsVisibilityChanged;
        /// <summary>Raised on: gui main window closing.</summary>
        public event DefaultCancelHandler guiMainWindowClosing;
        /// <summary>Raised on: gui before remove custom menus.</summary>
        public event DefaultHandler guiBeforeRemoveCustomMenus;
        /// <summary>Raised on: gui before custom tool drop down.</summary>
        public event GuiBeforeCustomToolDropDownHandler guiBeforeCustomToolDropDown;
        /// <summary>Raised on: gui custom tool click.</summary>
        public event GuiCustomToolClickHandler guiCustomToolClick;
        /// <summary>Raised on: gui regio tool click.</summary>
        public event GuiRegioToolClickHandler guiRegioToolClick;
        /// <summary>Raised on: gui before display customize dialog.</summary>
        public event DefaultCancelHandler guiBeforeDisplayCustomizeDialog;
        /// <summary>Raised on: gui active map changed.</summary>
        public event GuiActiveMapChangedHandler guiActiveMapChanged;
        /// <summary>Raised on: gui resource activated.</summary>
        public event GuiResourceActivatedHandler guiResourceActivated;
        /// <summary>Raised on: gui resource visible changed.</summary>
        public event GuiResourceVisibleChangedHandler guiResourceVisibleChanged;
        /// <summary>Raised on: gui before set resource visible.</summary>
        public event GuiBeforeSetResourceVisibleHandler guiBeforeSetResourceVisible;
        /// <summary>Raised on: gui layout zoom changed.</summary>
        public event GuiLayoutZoomChangedHandler guiLayoutZoomChanged;
        /// <summary>Raised on: gui layout mouse down.</summary>
        public event GuiLayoutMouseHandler guiLayoutMouseDown;
        /// <summary>Raised on: gui layout mouse up.</summary>
        public event GuiLayoutMouseHandler guiLayoutMouseUp;
        /// <summary>Raised on: gui layout mouse move.</summary>
        public event GuiLayoutMouseHandler guiLayoutMouseMove;
        /// <summary>Raised on: gui layout mouse wheel.</summary>
        public event GuiLayoutMouseHandler guiLayoutMouseWheel;
        /// <summary>Raised on: gui layout mouse double click.</summary>
        public event GuiLayoutMouseHandler guiLayoutMouseDoubleClick;
        /// <summary>Raised on: gui toolbar start drag.</summary>
        public event DefaultHandler guiToolbarStartDrag;
        /// <summary>Raised on: gui toolbar end drag.</summary>
        public event DefaultHandler guiToolbarEndDrag;
        /// <summary>Raised on: gui toolbar state updated, after the built-in tools are set.</summary>
        public event GuiToolbarStateHandler guiToolbarStateUpdated;
        /// <summary>Raised on: gui begin edit cell.</summary>
        public event GuiBeginEditCellHandler guiBeginEditCell;
        /// <summary>Raised on: gui before paste value.</summary>
        public event GuiBeforePasteValueHandler guiBeforePasteValue;
        /// <summary>Raised when a long operation starts.</summary>
        public event ProgressHandler ProgressStart;
        /// <summary>Raised on each step of a long operation.</summary>
        public event ProgressHandler ProgressStep;
        /// <summary>Raised when a long operation ends.</summary>
        public event ProgressHandler ProgressReset;
        /// <summary>Asked for the text of a transaction key the string table does not know.</summary>
        public event QueryUnknownTransactionDescriptionHandler QueryUnknownTransactionDescription;
        #endregion

        #region Raise_ methods
        internal void Raise_SettingChanged(Settings.SettingType st, object OldValue, object NewValue)
        {
            if (SettingChanged != null)
                SettingChanged(st, OldValue, NewValue);
        }
        internal void Raise_BeforeSettingChanged(Settings.SettingType st, object OldValue, object NewValue)
        {
            if (BeforeSettingChanged != null)
                BeforeSettingChanged(st, OldValue, NewValue);
        }
        /// <summary>
        /// The bookmarks of the project are kept in the project file (an embedded resource), so
        /// they are stored there before the handlers hear of the change.
        /// </summary>
        internal void Raise_ProjectBookmarksChanged()
        {
            if (_Project != null)
                _Project.SaveBookmarksToProject();
            if (ProjectBookmarksChanged != null)
                ProjectBookmarksChanged();
        }
        internal void Raise_QueryEndSessionMessageReceived()
        {
            if (QueryEndSessionMessageReceived != null)
                QueryEndSessionMessageReceived();
        }
        internal void Raise_BeforeReorganizeProject(CancelEventArgs e)
        {
            if (BeforeReorganizeProject != null)
                BeforeReorganizeProject(e);
        }
        internal void Raise_AfterReorganizeProject()
        {
            if (AfterReorganizeProject != null)
                AfterReorganizeProject();
        }
        internal void Raise_BeforeCloseAllResources(CancelEventArgs e)
        {
            if (BeforeCloseAllResources != null)
                BeforeCloseAllResources(e);
        }
        internal void Raise_BeforeCloseResource(ProjectResource resource, CancelEventArgs e)
        {
            if (BeforeCloseResource != null)
                BeforeCloseResource(resource, e);
        }
        internal void Raise_ResourceClosing(ProjectResource resource)
        {
            if (ResourceClosing != null)
                ResourceClosing(resource);
        }
        internal void Raise_BeforeLoadResource(ProjectResource resource, CancelEventArgs e)
        {
            if (BeforeLoadResource != null)
                BeforeLoadResource(resource, e);
        }
        internal void Raise_AfterLoadResource(ProjectResource resource)
        {
            if (AfterLoadResource != null)
                AfterLoadResource(resource);
        }
        internal void Raise_BeforeDeleteResource(ProjectResource resource, CancelEventArgs e)
        {
            if (BeforeDeleteResource != null)
                BeforeDeleteResource(resource, e);
        }
        internal void Raise_ResourceRenamed(string ResourceKey, string NewName)
        {
            if (ResourceRenamed != null)
                ResourceRenamed(ResourceKey, NewName);
        }
        internal void Raise_ResourceFolderChanged(string ResourceKey, ProjectFolder NewFolder)
        {
            if (ResourceFolderChanged != null)
                ResourceFolderChanged(ResourceKey, NewFolder);
        }
        internal void Raise_ResourceReverted(ProjectResource resource)
        {
            if (ResourceReverted != null)
                ResourceReverted(resource);
        }
        internal void Raise_ProjectResourceMetaDataChanged(ProjectResource resource)
        {
            if (ProjectResourceMetaDataChanged != null)
                ProjectResourceMetaDataChanged(resource);
        }
        internal void Raise_FolderRenamed(ProjectFolder folder)
        {
            if (FolderRenamed != null)
                FolderRenamed(folder);
        }
        internal void Raise_FolderParentChanged(ProjectFolder folder)
        {
            if (FolderParentChanged != null)
                FolderParentChanged(folder);
        }
        internal void Raise_BeforeUndo(ProjectResource resource, string UndoRedoCode)
        {
            if (BeforeUndo != null)
                BeforeUndo(resource, UndoRedoCode);
        }
        internal void Raise_AfterUndo(ProjectResource resource, string UndoRedoCode)
        {
            if (AfterUndo != null)
                AfterUndo(resource, UndoRedoCode);
        }
        internal void Raise_BeforeRedo(ProjectResource resource, string UndoRedoCode)
        {
            if (BeforeRedo != null)
                BeforeRedo(resource, UndoRedoCode);
        }
        internal void Raise_AfterRedo(ProjectResource resource, string UndoRedoCode)
        {
            if (AfterRedo != null)
                AfterRedo(resource, UndoRedoCode);
        }
        internal void Raise_UndoStackChanged(ProjectResource resource)
        {
            if (UndoStackChanged != null)
                UndoStackChanged(resource);
        }
        internal void Raise_LayerContentChanged(Layer layer, LayerContentChangeEventInfo ChangeInfo)
        {
            if (LayerContentChanged != null)
                LayerContentChanged(layer, ChangeInfo);
        }
        internal void Raise_LayerDataChanged(Layer layer, int startRow, int endRow)
        {
            if (LayerDataChanged != null)
                LayerDataChanged(layer, startRow, endRow);
        }
        internal void Raise_LayerSelectionChanged(Layer layer, int[] Indices)
        {
            if (LayerSelectionChanged != null)
                LayerSelectionChanged(layer, Indices);
        }
        internal void Raise_LayerSegmentationChanged(Layer layer)
        {
            if (LayerSegmentationChanged != null)
                LayerSegmentationChanged(layer);
        }
        internal void Raise_LayerProjectionChanged(Layer layer)
        {
            if (LayerProjectionChanged != null)
                LayerProjectionChanged(layer);
        }
        internal void Raise_LayerDistrictingLockChanged(Layer layer, int[] Indices)
        {
            if (LayerDistrictingLockChanged != null)
                LayerDistrictingLockChanged(layer, Indices);
        }
        internal void Raise_BeforeLayerColumnsChange(Layer layer)
        {
            if (BeforeLayerColumnsChange != null)
                BeforeLayerColumnsChange(layer);
        }
        internal void Raise_AfterLayerColumnsChange(Layer layer)
        {
            if (AfterLayerColumnsChange != null)
                AfterLayerColumnsChange(layer);
        }
        internal void Raise_BeforeDeleteColumns(Column[] columns, CancelEventArgs cea)
        {
            if (BeforeDeleteColumns != null)
                BeforeDeleteColumns(columns, cea);
        }
        internal void Raise_ColumnChanged(Column Column, ColumnChangeEventInfo[] changes)
        {
            if (ColumnChanged != null)
                ColumnChanged(Column, changes);
        }
        internal void Raise_LayoutContentChanged(Layout layout)
        {
            if (LayoutContentChanged != null)
                LayoutContentChanged(layout);
        }
        internal void Raise_LayoutPagesChanged(Layout layout, object[] pageKeys)
        {
            if (LayoutPagesChanged != null)
                LayoutPagesChanged(layout, pageKeys);
        }
        internal void Raise_LayoutRefreshRequired(Layout layout, RECTANGLE[] InvalidRects)
        {
            if (LayoutRefreshRequired != null)
                LayoutRefreshRequired(layout, InvalidRects);
        }
        public void Raise_PreviewRefreshRequired(Layout layout, int[] pageKeys)
        {
            if (PreviewRefreshRequired != null)
                PreviewRefreshRequired(layout, pageKeys);
        }
        internal void Raise_PageContentChanged(Page page)
        {
            if (PageContentChanged != null)
                PageContentChanged(page);
        }
        internal void Raise_PageRefreshRequired(Page page, RECTANGLE[] InvalidRects)
        {
            if (PageRefreshRequired != null)
                PageRefreshRequired(page, InvalidRects);
        }
        internal void Raise_BeforeDeleteLayoutPage(Section section, int index, CancelEventArgs e)
        {
            if (BeforeDeleteLayoutPage != null)
                BeforeDeleteLayoutPage(section, index, e);
        }
        internal void Raise_LayoutElementsDeleting(Layout layout, int[] keys)
        {
            if (LayoutElementsDeleting != null)
                LayoutElementsDeleting(layout, keys);
        }
        internal void Raise_BeforeDeleteLayoutElements(Layout layout, int[] keys, CancelEventArgs e)
        {
            if (BeforeDeleteLayoutElements != null)
                BeforeDeleteLayoutElements(layout, keys, e);
        }
        internal void Raise_AfterDeleteLayoutElements(Layout layout)
        {
            if (AfterDeleteLayoutElements != null)
                AfterDeleteLayoutElements(layout);
        }
        internal void Raise_LayoutElementAttributeChanged(ProjectResource resource, int elementKey)
        {
            if (LayoutElementAttributeChanged != null)
                LayoutElementAttributeChanged(resource, elementKey);
        }
        internal void Raise_LayoutElementContentSettingsChanged(ProjectResource resource, int elementKey)
        {
            if (LayoutElementContentSettingsChanged != null)
                LayoutElementContentSettingsChanged(resource, elementKey);
        }
        internal void Raise_LayoutElementLayerSettingsChanged(ProjectResource resource, int elementKey)
        {
            if (LayoutElementLayerSettingsChanged != null)
                LayoutElementLayerSettingsChanged(resource, elementKey);
        }
        internal void Raise_LegendChanged(ProjectResource resource, int elementKey)
        {
            if (LegendChanged != null)
                LegendChanged(resource, elementKey);
        }
        internal void Raise_MapContentChanged(Map map)
        {
            if (MapContentChanged != null)
                MapContentChanged(map);
        }
        internal void Raise_MapViewChanged(Map map)
        {
            if (MapViewChanged != null)
                MapViewChanged(map);
        }
        internal void Raise_ZoomRectChanged(Map map)
        {
            if (ZoomRectChanged != null)
                ZoomRectChanged(map);
        }
        internal void Raise_BeforeChangeZoomRect(Map map, CancelEventArgs e)
        {
            if (BeforeChangeZoomRect != null)
                BeforeChangeZoomRect(map, e);
        }
        internal void Raise_MapBookmarksChanged(Map map)
        {
            if (MapBookmarksChanged != null)
                MapBookmarksChanged(map);
        }
        internal void Raise_BeforeChangeMapLayerState(Map map)
        {
            if (BeforeChangeMapLayerState != null)
                BeforeChangeMapLayerState(map);
        }
        internal void Raise_AfterChangeMapLayerState(Map map)
        {
            if (AfterChangeMapLayerState != null)
                AfterChangeMapLayerState(map);
        }
        internal void Raise_MapLayerStateChanged(MapLayer.StateChangeStyle changestyle, MapLayer maplayer, MapLayer OldWorkLayer)
        {
            if (MapLayerStateChanged != null)
                MapLayerStateChanged(changestyle, maplayer, OldWorkLayer);
        }
        internal void Raise_BeforeRemoveMapElement(MapElement mapElement, CancelEventArgs e)
        {
            if (BeforeRemoveMapElement != null)
                BeforeRemoveMapElement(mapElement, e);
        }
        internal void Raise_BeforeRemoveMapLayer(MapLayer maplayer, CancelEventArgs e)
        {
            if (BeforeRemoveMapLayer != null)
                BeforeRemoveMapLayer(maplayer, e);
        }
        internal void Raise_guiMainWindowClosing(CancelEventArgs e)
        {
            if (guiMainWindowClosing != null)
                guiMainWindowClosing(e);
        }
        internal void Raise_guiBeforeRemoveCustomMenus()
        {
            if (guiBeforeRemoveCustomMenus != null)
                guiBeforeRemoveCustomMenus();
        }
        internal void Raise_guiBeforeCustomToolDropDown(string ToolKey)
        {
            if (guiBeforeCustomToolDropDown != null)
                guiBeforeCustomToolDropDown(ToolKey);
        }
        internal void Raise_guiCustomToolClick(string ToolKey)
        {
            if (guiCustomToolClick != null)
                guiCustomToolClick(ToolKey);
        }
        internal void Raise_guiRegioToolClick(string ToolKey, CancelEventArgs cea)
        {
            if (guiRegioToolClick != null)
                guiRegioToolClick(ToolKey, cea);
        }
        internal void Raise_guiBeforeDisplayCustomizeDialog(CancelEventArgs e)
        {
            if (guiBeforeDisplayCustomizeDialog != null)
                guiBeforeDisplayCustomizeDialog(e);
        }
        internal void Raise_guiActiveMapChanged(Layout layout)
        {
            if (guiActiveMapChanged != null)
                guiActiveMapChanged(layout);
        }
        internal void Raise_guiResourceActivated(ProjectResource resource)
        {
            if (guiResourceActivated != null)
                guiResourceActivated(resource);
        }
        internal void Raise_guiResourceVisibleChanged(ProjectResource resource, bool IsVisible)
        {
            if (guiResourceVisibleChanged != null)
                guiResourceVisibleChanged(resource, IsVisible);
        }
        internal void Raise_guiBeforeSetResourceVisible(ProjectResource resource, CancelEventArgs e)
        {
            if (guiBeforeSetResourceVisible != null)
                guiBeforeSetResourceVisible(resource, e);
        }
        internal void Raise_guiLayoutZoomChanged(Layout layout)
        {
            if (guiLayoutZoomChanged != null)
                guiLayoutZoomChanged(layout);
        }
        internal void Raise_guiLayoutMouseDown(Layout Layout, MouseEventArgs e, ref bool Cancel)
        {
            if (guiLayoutMouseDown != null)
                guiLayoutMouseDown(Layout, e, ref Cancel);
        }
        internal void Raise_guiLayoutMouseUp(Layout Layout, MouseEventArgs e, ref bool Cancel)
        {
            if (guiLayoutMouseUp != null)
                guiLayoutMouseUp(Layout, e, ref Cancel);
        }
        internal void Raise_guiLayoutMouseMove(Layout Layout, MouseEventArgs e, ref bool Cancel)
        {
            if (guiLayoutMouseMove != null)
                guiLayoutMouseMove(Layout, e, ref Cancel);
        }
        internal void Raise_guiLayoutMouseWheel(Layout Layout, MouseEventArgs e, ref bool Cancel)
        {
            if (guiLayoutMouseWheel != null)
                guiLayoutMouseWheel(Layout, e, ref Cancel);
        }
        internal void Raise_guiLayoutMouseDoubleClick(Layout Layout, MouseEventArgs e, ref bool Cancel)
        {
            if (guiLayoutMouseDoubleClick != null)
                guiLayoutMouseDoubleClick(Layout, e, ref Cancel);
        }
        internal void Raise_guiToolbarStartDrag()
        {
            if (guiToolbarStartDrag != null)
                guiToolbarStartDrag();
        }
        internal void Raise_guiToolbarEndDrag()
        {
            if (guiToolbarEndDrag != null)
                guiToolbarEndDrag();
        }
        internal void Raise_guiToolbarStateUpdated(MenuToolState state)
        {
            if (guiToolbarStateUpdated != null)
                guiToolbarStateUpdated(state);
        }
        internal void Raise_guiBeginEditCell(Layer Layer, int ObjectIndex, int ColumnIndex, CancelEventArgs e)
        {
            if (guiBeginEditCell != null)
                guiBeginEditCell(Layer, ObjectIndex, ColumnIndex, e);
        }
        internal void Raise_guiBeforePasteValue(Layer Layer, int ObjectIndex, int ColumnIndex, CancelEventArgs e)
        {
            if (guiBeforePasteValue != null)
                guiBeforePasteValue(Layer, ObjectIndex, ColumnIndex, e);
        }
        public void Raise_ProgressStart(Progress p)
        {
            if (ProgressStart != null)
                ProgressStart(p);
        }
        public void Raise_ProgressStep(Progress p)
        {
            if (ProgressStep != null)
                ProgressStep(p);
        }
        public void Raise_ProgressReset(Progress p)
        {
            if (ProgressReset != null)
                ProgressReset(p);
        }
        internal void Raise_ProjectContentChanged(string[] NewResourceKeys, string[] DeletedResourceKeys)
        {
            if (_CanRaiseProjectContentChangedEvent && ProjectContentChanged != null)
                ProjectContentChanged(NewResourceKeys, DeletedResourceKeys);
        }
        /// <summary>
        /// Asks the handlers for the text of a transaction key; the first that answers wins. With
        /// no answer the key itself is returned.
        /// </summary>
        internal string Raise_QueryUnknownTransactionDescription(string descriptionKey)
        {
            if (QueryUnknownTransactionDescription != null)
            {
                foreach (QueryUnknownTransactionDescriptionHandler handler in QueryUnknownTransactionDescription.GetInvocationList())
                {
                    string description = null;
                    if (handler(descriptionKey, ref description))
                        return description;
                }
            }
            return descriptionKey;
        }
        internal void Raise_MapScaleElementChanged(MapScaleElement mapScaleElement)
        {
            if (MapScaleElementChanged != null)
                MapScaleElementChanged(mapScaleElement);
            if (MapScaleChanged != null && mapScaleElement.Map != null)
                MapScaleChanged(mapScaleElement.Map);
        }
        internal void Raise_NorthArrowElementChanged(NorthArrowElement northArrowElement)
        {
            if (NorthArrowElementChanged != null)
                NorthArrowElementChanged(northArrowElement);
            if (MapNorthArrowChanged != null && northArrowElement.Map != null)
                MapNorthArrowChanged(northArrowElement.Map);
        }
        /// <summary>
        /// A change of the map detail changes which map elements are visible.
        /// </summary>
        internal void Raise_MapDetailChanged(Map map)
        {
            if (MapDetailChanged != null)
                MapDetailChanged(map);
            if (MapElementsVisibilityChanged != null)
                MapElementsVisibilityChanged(map);
        }
        #endregion
    }
}
