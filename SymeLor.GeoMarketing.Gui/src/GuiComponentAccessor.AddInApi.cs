/*
 * Gives add-ins access to the geomarketing application's main window through one shared accessor
 * object. Most properties and methods check that a GuiManager has been handed over and then
 * forward the call to it, or to its main form, toolbar or map control. Init stores that manager
 * and subscribes to the map control's image queries and content updates, which are passed on to
 * add-in handlers through the events declared here. The internal Raise_ methods let the GUI side
 * fire those events: the cancellable ones walk the handler list and stop at the first handler that
 * sets Cancel, and the query ones gather results from each handler. Until Init runs, members that
 * go through GetGuiManager throw GuiNotInitializedException, while static members and those that
 * only reach static GuiManager members work at any time.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.ObjectModel;

using Infragistics.Win;

using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Reporting;
using SymeLor.GeoMarketing.RegioControls;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Gui.MapControl;
using LayoutDisplayContext = SymeLor.GeoMarketing.Api.LayoutDisplayContext;

namespace SymeLor.GeoMarketing.Gui
{
    using LayoutDisplayContext = SymeLor.GeoMarketing.Api.LayoutDisplayContext;
    /// <summary>
    /// Single entry point that add-ins use to reach the GUI. Its state is one GuiManager reference
    /// plus the subscriber lists of its events. Instance members depend on Init having run, so an
    /// add-in should check IsInitialized before the first call that reaches the manager.
    /// </summary>
    public class GuiComponentAccessor
    {
        #region member variables ----------------------------------------------

        /// <summary>
        /// Built eagerly by the static initializer, so Instance returns this object even before the
        /// GUI exists. Only the _GuiManager field inside it becomes usable later.
        /// </summary>
        private static GuiComponentAccessor _Instance = new GuiComponentAccessor();
        /// <summary>
        /// Null until Init stores the manager. GetGuiManager checks this field and throws
        /// GuiNotInitializedException when it is still null.
        /// </summary>
        private GuiManager _GuiManager;

        #endregion

        #region public static properties ---------------------------------------

        /// <summary>
        /// Returns the object created at type initialization, and the same object on every call.
        /// Being readable does not mean the accessor is usable yet; IsInitialized tells that.
        /// </summary>
        public static GuiComponentAccessor Instance
        {
            get { return _Instance; }
        }

        /// <summary>
        /// True only when the shared instance exists and Init has stored a non-null manager. The
        /// null test on _Instance guards the member access on the following field.
        /// </summary>
        public static bool IsInitialized
        {
            get
            {
                if (_Instance == null || _Instance._GuiManager == null)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Copies the sheet's active skin into a new skin and applies it. Only one colour and two
        /// boolean flags get fixed values; every other colour and setting comes from the current
        /// skin, so the result follows whatever skin was active. Each header is shown only if both
        /// the old skin and the sheet itself show it: a sheet with ColumnHeaderVisible false keeps
        /// its column header hidden after Apply. The spread's border is also removed.
        /// </summary>
        public static void SetDefaultSkin(FarPoint.Win.Spread.FpSpread spread, SheetView sheetView)
        {
            // Set on the spread control itself, not on the sheet, so it happens even though the
            // skin is applied to sheetView only.
            spread.BorderStyle = BorderStyle.None;
            // The skin that is active when this runs is the source of the copied values, so
            // calling the method twice copies from the skin the first call applied.
            SheetSkin defskin = sheetView.ActiveSkin;
            SheetSkin newskin = new SheetSkin(
"RG Skin",
defskin.BackColor,
defskin.CellBackColor,
defskin.CellForeColor,
defskin.GridLineColor,
defskin.GridLines,
Color.FromArgb(246, 250, 254),
defskin.HeaderForeColor, 
defskin.SelectionBackColor,
defskin.SelectionForeColor,
defskin.EvenRowBackColor,
defskin.OddRowBackColor,
true,
true,
defskin.HeaderFontBold, 
defskin.ShowColumnHeader && sheetView.ColumnHeaderVisible, 
defskin.ShowRowHeader && sheetView.RowHeaderVisible);

            // Nothing is changed on the sheet until this call; before it the new skin object
            // exists only locally.
            newskin.Apply(sheetView);
        }

        #region deprecated properties

        /// <summary>
        /// Static and forwards to a static GuiManager member, so it works without Init. The same
        /// holds for ApplicationIcon.
        /// </summary>
        [Obsolete("SplashScreen is now controlled by Skin assembly.")]
        public static Form SplashScreen
        {
            get { return GuiManager.SplashScreen; }
            set { GuiManager.SplashScreen = value; }
        }

        [Obsolete("Application icon is now controlled by Skin assembly.")]
        public static Icon ApplicationIcon
        {
            get { return GuiManager.ApplicationIcon; }
            set { GuiManager.ApplicationIcon = value; }
        }

        #endregion

        #endregion

        #region public properties ----------------------------------------------

        /// <summary>
        /// Reads the field directly instead of calling GetGuiManager, so before Init it fails with
        /// a NullReferenceException rather than GuiNotInitializedException.
        /// </summary>
        public INavigation Navigation
        {
            get { return _GuiManager.MainForm.Navigation; }
        }
        /// <summary>
        /// Plain auto-property: the value is kept only on this object, and nothing in the shown
        /// members reads it.
        /// </summary>
        public ITeamConnectControl TeamConnectControl { get; set; }

        /// <summary>
        /// Goes through MdiParent, which casts the manager's MDI parent form to frmMain. If that
        /// form is some other Form type, both getter and setter throw InvalidCastException.
        /// </summary>
        public string ProjectExplorerCaption
        {
            get { return ((frmMain)this.MdiParent).ProjectExplorerCaption; }
            set { ((frmMain)this.MdiParent).ProjectExplorerCaption = value; }
        }

        /// <summary>
        /// Only InfoBrowser and Palette are passed on to the manager; any other component value
        /// reports false without asking the manager.
        /// </summary>
        public bool IsDockableComponentVisible(DockableComponent dc)
        {
            switch (dc)
            {
                case DockableComponent.InfoBrowser: return GetGuiManager().IsDockableComponentVisible(DockableComponent.InfoBrowser);
                case DockableComponent.Palette: return GetGuiManager().IsDockableComponentVisible(DockableComponent.Palette);
                default: return false;
            }
        }

        /// <summary>
        /// InfoBrowser is set through the manager's IsInfoBrowserVisible property, Palette through
        /// its generic setter. Any other value is silently ignored, so no exception reports an
        /// unsupported component.
        /// </summary>
        public void SetDockableComponentVisible(DockableComponent dc, Boolean visible)
        {
            switch (dc)
            {
                case DockableComponent.InfoBrowser: GetGuiManager().IsInfoBrowserVisible = visible; break;
                case DockableComponent.Palette: GetGuiManager().SetDockableComponentVisible(DockableComponent.Palette, visible); break;
            }
        }

        /// <summary>
        /// Same two components as above. The default branch makes other values a no-op.
        /// </summary>
        public void ActivateDockableComponent(DockableComponent dc)
        {
            switch (dc)
            {
                case DockableComponent.InfoBrowser:
                case DockableComponent.Palette:
                    GetGuiManager().ActivateDockableComponent(dc);
                    break;
                default:
                    break;
            }
        }

        public bool OpenDocTabsVisible
        {
            get { return GetGuiManager().OpenDocTabsVisible; }
            set { GetGuiManager().OpenDocTabsVisible = value; }
        }

        /// <summary>
        /// Static forwarder on the GuiManager type, so it does not need Init to have run.
        /// </summary>
        public RegioApplication RegioApplication
        {
            get { return GuiManager.RegioApplication; }
        }

        /// <summary>
        /// Getter and setter both go through GetGuiManager, so reading or setting before Init
        /// throws GuiNotInitializedException. The activated map, work layer and layer table below
        /// follow the same pattern.
        /// </summary>
        public Layout ActivatedLayout
        {
            get
            {
                return GetGuiManager().ActivatedLayout;
            }
            set
            {
                GetGuiManager().ActivatedLayout = value;
            }
        }

        public Layer ActivatedLayerTable
        {
            get
            {
                return GetGuiManager().ActivatedLayerTable;
            }
            set { GetGuiManager().ActivatedLayerTable = value; }
        }

        /// <summary>
        /// Internal counterpart of ActivatedLayerTable that returns the control showing the active
        /// table rather than the layer. TableZoomChanged compares against the layer, not this
        /// control.
        /// </summary>
        internal LayerTableControl ActivatedLayerTableControl
        {
            get
            {
                return GetGuiManager().GetActiveLayerTableControl();
            }
        }

        public Map ActivatedMap
        {
            get { return GetGuiManager().ActivatedMap; }
            set { GetGuiManager().ActivatedMap = value; }
        }

        public MapLayer ActivatedWorkLayer
        {
            get { return GetGuiManager().ActivatedWorkLayer; }
            set { GetGuiManager().ActivatedWorkLayer = value; }
        }

        /// <summary>
        /// Read-only: the manager decides which layout control is active. The setter of
        /// ActivatedLayout is the way to change the layout.
        /// </summary>
        public LayoutControl ActivatedLayoutControl
        {
            get { return GetGuiManager().GetActiveLayoutControl(); }
        }

        #endregion

        #region public events --------------------------------------------------

        /// <summary>
        /// Events that add-ins subscribe to. Each is fired by a Raise_ or On method further down.
        /// Those taking CancelEventArgs or a ref Cancel flag are usually walked handler by handler,
        /// so a handler that cancels stops the ones subscribed after it.
        /// </summary>
        public event LayoutClickTypeChangedHandler ActivePageChanged;
        public event DefaultCancelHandler MainWindowClosing;
        public event DefaultHandler BeforeRemoveCustomMenus;
        public event BeforeCustomToolDropDownHandler BeforeCustomToolDropDown;
        public event AfterCustomToolCloseUpHandler AfterCustomToolCloseUp;
        public event CustomToolClickHandler CustomToolClick;
        public event CustomToolClickHandler CustomToolValueChanged;
        public event DisableCustomToolsHandler DisableCustomTools;
        public event RegioToolClickHandler RegioToolClick;
        public event DefaultCancelHandler BeforeDisplayCustomizeDialog;
        public event ActiveMapChangedHandler ActiveMapChanged;
        public event ActiveMapChangedHandler MapMaximizedChanged;
        public event ResourceActivatedHandler ResourceActivated;
        public event ResourceVisibleChangedHandler ResourceVisibleChanged;
        public event BeforeSetResourceVisibleHandler BeforeSetResourceVisible;
        public event LayoutZoomChangedHandler LayoutZoomChanged;
        public event LayoutSelectionChangedHandler LayoutSelectionChanged;
        public event LayoutMouseHandler LayoutMouseDown;
        public event LayoutMouseHandler LayoutMouseUp;
        public event LayoutMouseHandler LayoutMouseMove;
        public event LayoutMouseHandler LayoutMouseWheel;
        public event LayoutMouseHandler LayoutMouseDoubleClick;
        public event DefaultHandler ToolbarStartDrag;
        public event DefaultHandler ToolbarEndDrag;
        public event BeginEditCellHandler BeginEditCell;
        public event BeforePasteValueHandler BeforePasteValue;
        public event ActiveCellChangedHandler ActiveCellChanged;
        public event EventHandler QueryEndSessionMessageReceived;
        public event QueryMapControlImagesHandler QueryMapControlLeftImages;
        public event QueryMapControlImagesHandler QueryMapControlRightImages;
        public event QueryUnknownProgressDescriptionHandler QueryUnknownProgressDescription;
        public event PluginMdiChildActivatedHandler PluginMdiChildActivated;
        public event PluginToolClickedHandler PluginToolClicked;
        public event PluginNotificationHandler PluginNotification;
        public event DefaultHandler BeforeSetDefaultWorkspace;
        public event DefaultHandler AfterSetDefaultWorkspace;
        public event SplashScreenHandler BeforeShowSplashScreen;
        public event BeforeShowOptionsDialogHandler BeforeShowOptionsDialog;
        public event OptionsDialogOkClickedHandler OptionsDialogOkClicked;
        public event BeforeOpenExclusiveWindowHandler BeforeOpenExclusiveWindow;
        public event AfterCloseExclusiveWindowHandler AfterCloseExclusiveWindow;
        public event DefaultHandler OptionsDialogAccepted;
        public event DefaultHandler SelectedMapLayersChanged;
        public event DefaultHandler MapControlContentUpdated;
        public event LayoutClickTypeChangedHandler LayoutClickTypeChanged;
        public event BeforeCloseDockableComponentHandler BeforeCloseDockableComponent;
        public event AfterCloseDockableComponentHandler AfterCloseDockableComponent;
        public event GuiEnabledChangedHandler GuiEnabledChanged;
        public event BeforeRefreshLayoutControlImageHandler BeforeRefreshLayoutControlImage;
        public event AfterPaintHandler AfterPaint;
        public event DefaultHandler BeforeCreateFullScreenToolbar;
        public event DefaultHandler AfterResetFullScreenToolbar;
        public event System.ComponentModel.CancelEventHandler ApplicationMenuClosing;
        public event DefaultHandler TableDesignActivated;
        public event DefaultHandler TableDesignDeactivated;
        /// <summary>
        /// Raised through OnActivityClicked, which reports back whether any handler set Cancel.
        /// </summary>
        public event ActivityHandler ActivityClicked; 
        #endregion


        #region public methods -------------------------------------------------

        #region Window and GUI methods ------------------------------------------

        /// <summary>
        /// Like the other forwarders in this region, calls GetGuiManager first, so it throws
        /// GuiNotInitializedException before Init and otherwise passes the argument through
        /// unchanged.
        /// </summary>
        public void SetMainWindowVisible(Boolean visible)
        {
            GetGuiManager().SetMainWindowVisible(visible);
        }
        /// <summary>
        /// SaveAs and SaveAll trigger the same manager methods as the main window's file menu
        /// commands, which the mc prefix names.
        /// </summary>
        public void SaveAs()
        {
            GetGuiManager().mcFileSaveAs();
        }
        public void SaveAll()
        {
            GetGuiManager().mcFileSaveAll();
        }
        public void SetResourceVisible(ProjectResource resource, bool visible)
        {
            GetGuiManager().SetResourceVisible(resource, visible);
        }
        public Boolean IsResourceVisible(ProjectResource resource)
        {
            return GetGuiManager().IsResourceVisible(resource);
        }
        /// <summary>
        /// Returns the manager's array as it is.
        /// </summary>
        public ProjectResource[] GetVisibleResources()
        {
            return GetGuiManager().GetVisibleResources();
        }
        /// <summary>
        /// Zoom changes of tables that are not the activated one are dropped. The guard calls
        /// ActivatedLayerTable, which already went through GetGuiManager, so the later direct field
        /// access only runs once the manager is set. Example: with table A active,
        /// TableZoomChanged(B, 1.5f) does nothing, and TableZoomChanged(A, 1.5f) forwards 1.5f.
        /// </summary>
        internal void TableZoomChanged(Layer layer, float zoom)
        {
            if (layer == this.ActivatedLayerTable)
                _GuiManager.TableZoomChanged(layer, zoom);
        }

        #endregion

        #region Session and workspace methods -----------------------------------

        /// <summary>
        /// Returns the manager's answer unchanged; callers can use it to decide whether
        /// CloseAllDocuments should follow.
        /// </summary>
        public Boolean BeforeCloseAllDocuments()
        {
            return GetGuiManager().BeforeCloseAllDocuments();
        }

        /// <summary>
        /// Maps onto CloseAllResources with a fixed false as the second argument, so add-ins can
        /// choose only whether save dialogs are shown.
        /// </summary>
        public Boolean CloseAllDocuments(Boolean showSaveDialogs)
        {
            return GetGuiManager().CloseAllResources(showSaveDialogs, false);
        }

        public void SaveSessionToProject()
        {
            GetGuiManager().SaveSessionToProject();
        }

        public void LoadSessionFromProject()
        {
            GetGuiManager().LoadSessionFromProject();
        }

        /// <summary>
        /// Reaches through the manager's Toolbar to its statusbar navigation control. Getting or
        /// setting it needs the toolbar to exist.
        /// </summary>
        public Boolean StatusNavigationEnabled
        {
            get { return GetGuiManager().Toolbar.StatusbarNavigation.Enabled; }
            set { GetGuiManager().Toolbar.StatusbarNavigation.Enabled = value; }
        }

        /// <summary>
        /// The workspace is exchanged as a whole array in both directions; this property does not
        /// merge entries.
        /// </summary>
        public WorkspaceItem[] Workspace
        {
            get { return GetGuiManager().Workspace; }
            set { GetGuiManager().Workspace = value; }
        }

        public void OpenSession(String filename)
        {
            GetGuiManager().OpenSession(filename);
        }

        public void SaveSession(String filename)
        {
            GetGuiManager().SaveSession(filename);
        }

        /// <summary>
        /// The form, the workspace snapshot and the callback go to the manager as they are; when
        /// the callback runs is up to the manager.
        /// </summary>
        public void RestoreWorkspaceAfterMdiFormClose(Form form, WorkspaceItem[] workspace, 
                                                      WorkspaceRestoredAfterMdiChildClosedDelegate wsRestoredDelegate)
        {
            GetGuiManager().RestoreWorkspaceAfterMdiFormClose(form, workspace, wsRestoredDelegate);
        }

        /// <summary>
        /// Counterpart of ResumeGuiStateChangeLogic. Both only forward, so whether calls nest or
        /// must be balanced is decided by the manager.
        /// </summary>
        public void SuspendGuiStateChangeLogic()
        {
            GetGuiManager().SuspendGuiStateChangeLogic();
        }

        public void ResumeGuiStateChangeLogic()
        {
            GetGuiManager().ResumeGuiStateChangeLogic();
        }

        #endregion

        #region Layout and Toolbar methods --------------------------------------
        
        /// <summary>
        /// The layout methods in this region are thin forwarders: each passes the layout and value
        /// to the manager and returns its result unchanged.
        /// </summary>
        public void RefreshLayoutElement(LayoutElement el)
        {
            GetGuiManager().RefreshLayoutElement(el);
        }

        /// <summary>
        /// Sets the layout's zoom type. If the zoom type is LayoutZoomType.Fixed the
        /// layout zoom is not changed. Otherwise the layout zoom is updated until 
        /// it reaches the minimum or maximum zoom value.
        /// </summary>
        /// <param name="layout"> - the layout object</param>
        /// <param name="zt"> - the zoom type</param>
        public void SetLayoutZoomType(Layout layout, LayoutZoomType zt)
        {
            GetGuiManager().SetLayoutZoomType(layout, zt);
        }

        public LayoutZoomType GetLayoutZoomType(Layout layout)
        {
            return GetGuiManager().GetLayoutZoomType(layout);
        }

        /// <summary>
        /// Sets the zoom value of the layout.
        /// </summary>
        /// <param name="layout"> - the layout object</param>
        /// <param name="zoom"> - the zoom value</param>
        /// <remarks>
        /// The layout is refreshed, it's zoom type is changed to fixed.
        /// </remarks>
        public void SetLayoutZoom(Layout layout, float zoom)
        {
            GetGuiManager().SetLayoutZoom(layout, zoom);
        }

        public float GetLayoutZoom(Layout layout)
        {
            return GetGuiManager().GetLayoutZoom(layout);
        }

        public void SetLayoutClickType(Layout layout, LayoutClickType ct)
        {
            GetGuiManager().SetLayoutClickType(layout, ct);
        }

        public LayoutClickType GetLayoutClickType(Layout layout)
        {
            return GetGuiManager().GetLayoutClickType(layout);
        }

        /// <summary>
        /// The rectangle array goes through unchanged; how a null or empty array is treated depends
        /// on the manager.
        /// </summary>
        public void RefreshLayout(Layout layout, RECTANGLE[] rects)
        {
            GetGuiManager().RefreshLayout(layout, rects);
        }

        /// <summary>
        /// Returns the manager's bool, which a caller can keep in order to restore the earlier
        /// state afterwards.
        /// </summary>
        public bool EnableLayoutRefresh(Layout layout, bool enable)
        {
            return GetGuiManager().EnableLayoutRefresh(layout, enable);
        }

        public LayoutDisplayContext GetLayoutDisplayContext(Layout layout)
        {
            return GetGuiManager().GetLayoutDisplayContext(layout);
        }

        public void SetLayoutCursor(Layout layout, Cursor cursor)
        {
            GetGuiManager().SetLayoutCursor(layout, cursor);
        }

        public Cursor GetLayoutCursor(Layout layout)
        {
            return GetGuiManager().GetLayoutCursor(layout);
        }

        #endregion

        #region methods to access toolbars and menus ----------------------------

        /// <summary>
        /// Performs a toolbar tool by its key, just as if it had been clicked in the GUI.
        /// </summary>
        public void ToolClick(String ToolKey)
        {
            GetGuiManager().ToolClick(ToolKey);
        }

        public IMenu Menu
        {
            get { return GetGuiManager().Menu; }
        }

        /// <summary>
        /// Locks or unlocks one of the application's context menus; IsContextMenuLocked reads back
        /// the same state from the manager.
        /// </summary>
        public void LockContextMenu(ApplicationContextMenu cm, Boolean Lock)
        {
            GetGuiManager().LockContextMenu(cm, Lock);
        }

        public Boolean IsContextMenuLocked(ApplicationContextMenu cm)
        {
            return GetGuiManager().IsContextMenuLocked(cm);
        }

        #endregion

        #region misc methods

        /// <summary>
        /// Passes the resource and the excluded keys to the manager's save prompt and returns its
        /// bool.
        /// </summary>
        public Boolean ShowSaveDialogBeforeCloseResource(ProjectResource resource, System.Collections.ObjectModel.Collection<String> ExcludedResourceKeys)
        {
            return GetGuiManager().igmShowSaveDialogBeforeCloseResource(resource, ExcludedResourceKeys);
        }

        /// <summary>
        /// Returns the manager's bool, which a caller can keep to restore the previous state once
        /// it is done.
        /// </summary>
        public Boolean IgnoreProgressEvents(Boolean ignore)
        {
            return GetGuiManager().igmIgnoreProgressEvents(ignore);
        }

        public Boolean ProgressEventsIgnored
        {
            get { return GetGuiManager().igmProgressEventsIgnored; }
        }

        /// <summary>
        /// Pairs with ResetProgressHint below; both only forward the count to the manager.
        /// </summary>
        public void SetProgressHint(int nProgresses)
        {
            GetGuiManager().igmSetProgressHint(nProgresses);
        }

        public bool GuiEnabled
        {
            get { return GetGuiManager().GUIEnabled; }
            set { GetGuiManager().GUIEnabled = value; }
        }

        public void ResetProgressHint()
        {
            GetGuiManager().igmResetProgressHint();
        }

        #region Statusbar extent and radius

        /// <summary>
        /// Two families of statusbar calls live here: the Geo variants route to
        /// ShowExtentInStatusbar, ShowGeoRadiusInStatusbar and ResetGeoExtentOrRadiusInStatusbar,
        /// while ShowRadiusInStatusbar and ResetExtentAndRadiusInStatusbar route to separate igm
        /// methods. Each reset should match the show call that was used.
        /// </summary>
        public void ShowGeoExtentInStatusbar(float horizontalExtent, float verticalExtent)
        {
            GetGuiManager().igmShowExtentInStatusbar(horizontalExtent, verticalExtent);
        }

        public void ShowGeoRadiusInStatusbar(float radius)
        {
            GetGuiManager().ShowGeoRadiusInStatusbar(radius);
        }

        public void ResetGeoExtentOrRadiusInStatusbar()
        {
            GetGuiManager().ResetGeoExtentOrRadiusInStatusbar();
        }

        public void ShowRadiusInStatusbar(float Radius)
        {
            GetGuiManager().igmShowRadiusInStatusbar(Radius);
        }

        public void ResetExtentAndRadiusInStatusbar()
        {
            GetGuiManager().igmResetExtentAndRadiusInStatusbar();
        }

        #endregion
      
        /// <summary>
        /// The main window form as the manager reports it. ProjectExplorerCaption casts this value
        /// to frmMain.
        /// </summary>
        public Form MdiParent
        {
            get { return GetGuiManager().igmMdiParent; }
        }

        public Form ActiveMdiChild
        {
            get { return GetGuiManager().igmActiveMdiChild; }
        }

        /// <summary>
        /// Returns the control that shows the given layout, typed as a plain Control.
        /// </summary>
        public Control GetLayoutControl(Layout Layout)
        {
            return GetGuiManager().igmGetLayoutControl(Layout);
        }

        /// <summary>
        /// Passed through in both directions; the manager keeps the value.
        /// </summary>
        public Control ExternalActiveLayoutControl
        {
            get { return GetGuiManager().igmExternalActiveLayoutControl; }
            set { GetGuiManager().igmExternalActiveLayoutControl = value; }
        }

        /// <summary>
        /// Returns the manager's symbol collection as it is.
        /// </summary>
        public Collection<RgSymbol> GetPaletteSymbols()
        {
            return GetGuiManager().igmGetPaletteSymbols();
        }

        public IDockManager DockManager
        {
            get { return GetGuiManager().igmDockManager; }
        }

        /// <summary>
        /// Write-only, and it sets the main form through the field directly, so before Init it
        /// fails with a NullReferenceException rather than GuiNotInitializedException.
        /// </summary>
        public Boolean OpenDocTabsEnabled
        {
            set { _GuiManager.MainForm.OpenDocTabsEnabled = value; }
        }

        /// <summary>
        /// Does nothing when the main form has no map control. Otherwise node appearances are
        /// updated before the tree redraws, so the refresh paints the new appearances.
        /// </summary>
        public void RefreshMapControl()
        {
            if (GetGuiManager().MainForm.MapControl != null)
            {
                GetGuiManager().MainForm.MapControl.UpdateNodeAppearances();
                GetGuiManager().MainForm.MapControl.TreeControl.Refresh();
            }
        }

        /// <summary>
        /// Converts the screen point into the map control's client coordinates and returns the map
        /// control's tree when the point lies inside the client rectangle. Example: a control whose
        /// client origin is at screen (100, 200) turns (150, 260) into (50, 60). If its client size
        /// covers that point, the tree control comes back; otherwise, or when there is no map
        /// control, the result is null.
        /// </summary>
        public Control GetControlFromPoint(Point screenPoint)
        {
            if (GetGuiManager().MainForm.MapControl != null)
            {
                Point menuPoint = GetGuiManager().MainForm.MapControl.PointToClient(screenPoint);
                if (GetGuiManager().MainForm.MapControl.ClientRectangle.Contains(menuPoint))
                {
                    return GetGuiManager().MainForm.MapControl.TreeControl;
                }
            }

            return null;
        }

        public void ShowGeoPositionInStatusbar(Point geoPoint)
        {
            GetGuiManager().ShowGeoPositionInStatusbar(geoPoint);
        }

        #endregion

        #region selection of geo elements ---------------------------------------

        /// <summary>
        /// Returns the manager's array of selected map layers unchanged.
        /// </summary>
        public MapLayer[] GetSelectedMapLayers()
        {
            return GetGuiManager().SelectedMapLayers;
        }

        /// <summary>
        /// Same as GetSelectedMapElements(false): the top-level elements as they are selected.
        /// </summary>
        public Collection<MapElement> GetSelectedMapElements()
        {
            return GetGuiManager().SelectedMapElements;
        }
        /// <summary>
        /// Returns the map elements which are selected in the map content control. 
        /// </summary>
        /// <param name="flat">If this parameter is set to TRUE, only those map elements are returned, 
        /// what are appeared as a selected item in TVT, instead of like groups of selected items.
        /// I.e. the members of a group-like map elements are returned and not the container. 
        /// This way the bindings could be resolved. 
        /// If FALSE is set, the top-level map elements will be returned, as it was selected in TVT.</param>
        /// <returns>A collection of currently selected map elements in the map content control in TVT.</returns>
        public Collection<MapElement> GetSelectedMapElements(bool flat)
        {
            if (flat)
            {
                return GetGuiManager().SelectedMapElementsFlat;
            }
            else
            {
                return GetGuiManager().SelectedMapElements;
            }
        }

        /// <summary>
        /// Replaces the selection by assigning the collection to the manager's property; this
        /// method does not add to the existing selection.
        /// </summary>
        public void SelectMapElements( Collection<MapElement> mapElements )
        {
            GetGuiManager().SelectedMapElements = mapElements;
        }

        /// <summary>
        /// Wraps the single element in a new one-item collection and replaces the whole selection
        /// with it. A null argument becomes a collection holding one null entry, since
        /// Collection&lt;T&gt; accepts null.
        /// </summary>
        public void SelectMapElement(MapElement mapElement)
        {

            Collection<MapElement> mapElements = new Collection<MapElement>();
            mapElements.Add(mapElement);

            this.SelectMapElements(mapElements);
        }
        
        /// <summary>
        /// Clears the selection through the manager; it takes no element argument.
        /// </summary>
        public void UnselectedMapElements()
        {
            GetGuiManager().UnselectedMapElements();
        }

        public void BringMapElementIntoView(MapElement mapElement)
        {
            GetGuiManager().BringMapElementIntoView(mapElement);
        }

        #endregion

        #region project explorer and selection ----------------------------------

        /// <summary>
        /// Returns null when no project is open or no folder is selected in the project explorer.
        /// Otherwise returns whatever the project's SearchFolder gives for the selected folder key.
        /// GetGuiManager is called first, so an uninitialized GUI throws even before the project
        /// check.
        /// </summary>
        public ProjectFolder GetSelectedProjectFolder()
        {
            GuiManager guiManager = GetGuiManager();

            if (!GuiManager.RegioApplication.IsProjectOpen)
                return null;     // no project open

            String key = guiManager.MainForm.ProjectExplorer.GetSelectedFolderKey();
            if (key == null)
                return null;     // no folder selected

            return GuiManager.RegioApplication.Project.SearchFolder(key);
        }

        /// <summary>
        /// Returns null, not an empty array, when no project is open or nothing is selected.
        /// Otherwise the result has one entry per selected key, in the explorer's order. Each entry
        /// is what GetResource returns for that key and is not checked here. Example: keys {"a",
        /// "b"} give a two-element array [GetResource("a"), GetResource("b")].
        /// </summary>
        public ProjectResource[] GetSelectedProjectResources()
        {
            GuiManager guiManager = GetGuiManager();

            if (!GuiManager.RegioApplication.IsProjectOpen)
                return null;     // no project open

            String[] keys = guiManager.MainForm.ProjectExplorer.GetSelectedResources();
            if ((keys == null) || (keys.Length == 0))
                return null;     // no resource selected

            ProjectResource[] rArray = new ProjectResource[keys.Length];
            for (int i = 0; i < keys.Length; i++)
            {
                rArray[i] = GuiManager.RegioApplication.Project.GetResource(keys[i]);
            }

            return rArray;
        }

        #endregion

        #region select rows -----------------------------------------------------

        /// <summary>
        /// Shows the selection dialog modally for the layer with its selection properties hidden.
        /// On OK, the chosen settings are read before the form is disposed, recorded with
        /// DialogManager and returned. Cancel or any other result disposes the form and returns a
        /// new SelectionSettings with an empty LayerKey, and nothing is recorded.
        /// </summary>
        public SelectionSettings GetSelectionSettings(IWin32Window owner, SelectionSettings initialSettings,
                                                     Layer layer)
        {
            frmSelection form = new frmSelection(layer);

            // Called before InitializeDialog, so the initial settings are loaded into a dialog
            // whose property part is already hidden.
            form.SetSelectionPropertiesInvisible();

            form.InitializeDialog(initialSettings);

            if (form.ShowDialog(owner) == DialogResult.OK)
            {
                SelectionSettings selectionSettings = form.GetSelectionSettings();
                form.Dispose();
                DialogManager.Instance.AddSelectionSetting(selectionSettings);
                return selectionSettings;
            }
            else
            {
                form.Dispose();
                SelectionSettings selectionSettings = new SelectionSettings();
                selectionSettings.LayerKey = "";
                return selectionSettings;
            }
        }
  
        /// <summary>
        /// Same as the overload above, but the selected object keys are assigned to the form before
        /// it is set up and shown, so the dialog can work with that subset of objects.
        /// </summary>
        public SelectionSettings GetSelectionSettings(IWin32Window owner, SelectionSettings initialSettings,
                                                     Layer layer, int[] selectedObjectKeys)
        {
            frmSelection form = new frmSelection(layer);
            form.SelectedObjectKeys = selectedObjectKeys;
            form.SetSelectionPropertiesInvisible();

            form.InitializeDialog(initialSettings);

            if (form.ShowDialog(owner) == DialogResult.OK)
            {
                SelectionSettings selectionSettings = form.GetSelectionSettings();
                form.Dispose();
                DialogManager.Instance.AddSelectionSetting(selectionSettings);
                return selectionSettings;
            }
            else
            {
                form.Dispose();
                SelectionSettings selectionSettings = new SelectionSettings();
                selectionSettings.LayerKey = "";
                return selectionSettings;
            }
        }

        #endregion

        #region layer table & 3D/Report visualisation ----------------------------------------

        /// <summary>
        /// The object index is passed to the manager unchanged; any range check happens there.
        /// </summary>
        public void BringLayerObjectIntoView(Layer layer, int objectIndex)
        {
            GetGuiManager().BringLayerObjectIntoView(layer, objectIndex);
        }

        #endregion

        #region popup menus and context menus -----------------------------------

        /// <summary>
        /// Picks the menu controller that belongs to the requested container. For Main, MapControl,
        /// ProjectExplorer and TemplateExplorer, each owning part is checked first, and the result
        /// is null when that part is not there yet. Layout and LayerTable are read from
        /// ContextMenus with no null check. Any other container type falls through to null.
        /// </summary>
        public IntrinsicMenuController GetIntrinsicMenuController(MenuContainerType menuContainerType)
        {
            switch (menuContainerType)
            {
                case MenuContainerType.Main:
                    if (GetGuiManager().Toolbar != null)
                    {
                        return GetGuiManager().Toolbar.IntrinsicMenuController;
                    }
                    break;
                case MenuContainerType.MapControl:
                    if (GetGuiManager().MainForm != null && GetGuiManager().MainForm.MapControl != null)
                    {
                        return GetGuiManager().MainForm.MapControl.IntrinsicMenuController;
                    }
                    break;
                case MenuContainerType.ProjectExplorer:
                    if (GetGuiManager().MainForm != null && GetGuiManager().MainForm.ProjectExplorer != null)
                    {
                        return GetGuiManager().MainForm.ProjectExplorer.IntrinsicMenuController;
                    }
                    break;
                case MenuContainerType.TemplateExplorer:
                    if (GetGuiManager().MainForm != null && GetGuiManager().MainForm.TemplateExplorer != null)
                    {
                        return GetGuiManager().MainForm.TemplateExplorer.IntrinsicMenuController;
                    }
                    break;
                case MenuContainerType.Layout:
                    return GetGuiManager().ContextMenus.IntrinsicMenuController_Layout;
                case MenuContainerType.LayerTable:
                    return GetGuiManager().ContextMenus.IntrinsicMenuController_LayerTable;
            }
            return null;
        }

        #endregion

        #region dialogs ---------------------------------------------------------

        /// <summary>
        /// Static helper on GuiMessages; unlike the dialogs below, it does not call GetGuiManager.
        /// </summary>
        public String ShowDialog_RequestNewObjectId(Form OwnerForm, String LabelText, Layer layer, CheckIdType chkType)
        {
            return GuiMessages.RequestNewObjectId(OwnerForm, LabelText, layer, chkType);
        }

        /// <summary>
        /// Each style dialog below passes the parent form and the current value to the manager and
        /// returns the manager's result, so a cancelled dialog returns whatever the manager chooses
        /// to return.
        /// </summary>
        public RgFont ShowFontDialog(Form Parent, RgFont font)
        {
            return GetGuiManager().ShowFontDialog(Parent, font);
        }

        public RgFont ShowFontDialog(Form Parent, RgFont font, Boolean enableEffect)
        {
            return GetGuiManager().ShowFontDialog(Parent, font, enableEffect);
        }

        public RgShadow ShowShadowDialog(Form Parent, RgShadow shadow)
        {
            return GetGuiManager().ShowShadowDialog(Parent, shadow);
        }

        public RgSymbol ShowSymbolDialog(Form Parent, RgSymbol symbol)
        {
            return GetGuiManager().ShowSymbolDialog(Parent, symbol);
        }

        public RgPen ShowPenDialog(Form Parent, RgPen pen)
        {
            return GetGuiManager().ShowPenDialog(Parent, pen);
        }

        public RgBrush ShowBrushDialog(Form Parent, RgBrush brush)
        {
            return GetGuiManager().ShowBrushDialog(Parent, brush);
        }

        /// <summary>
        /// The control and count go through unchanged; the manager builds the brush array.
        /// </summary>
        public RgBrush[] ShowBrushesDialog(Form Parent, Control control, int count)
        {
            return GetGuiManager().ShowBrushesDialog(Parent, control, count);
        }

        /// <summary>
        /// The color is passed by ref, so the manager can write the picked color back into the
        /// caller's variable; the DialogResult tells whether that happened through OK.
        /// </summary>
        public DialogResult ShowSolidColorDialog(Form Parent, ref Color color)
        {
            return GetGuiManager().ShowSolidColorDialog(Parent, ref color);
        }

        /// <summary>
        /// Opens the manager's report settings dialog; the public name says config, the manager
        /// method says settings.
        /// </summary>
        public void ShowReportConfigDialog(Form Parent)
        {
            GetGuiManager().ShowReportSettingsDialog(Parent);
        }

        // simple shading dialog

        [Obsolete("This dialog does no longer exist")]
        public void ShowSimpleShadingDialog(Form Parent, MapLayer maplayer)
        {
        }

        /// <summary>
        /// Empty body, so a call has no effect and raises nothing. Every Obsolete shading dialog
        /// method that follows behaves the same way.
        /// </summary>
        [Obsolete("This dialog does no longer exist")]
        public void ShowPortfolioShadingDialog(Form Parent, MapLayer maplayer)
        {
        }

        [Obsolete("This dialog does no longer exist")]
        public void ShowSymbolPortfolioShadingDialog(Form Parent, MapLayer maplayer)
        {
        }

        [Obsolete("This dialog does no longer exist")]
        public void ShowDotDensityShadingDialog(Form Parent, MapLayer maplayer)
        {
        }

        [Obsolete("This dialog does no longer exist")]
        public void ShowCategoryShadingDialog(Form Parent, MapLayer maplayer)
        {
        }

        [Obsolete("This dialog does no longer exist")]
        public void ShowSymbolShadingDialog(Form Parent, MapLayer maplayer)
        {
        }

        [Obsolete("This dialog does no longer exist")]
        public void ShowPrismShadingDialog(Form Parent, MapLayer maplayer)
        {
        }

        [Obsolete("This dialog does no longer exist")]
        public void ShowChartShadingDialog(Form Parent, MapLayer maplayer)
        {
        }

        [Obsolete("This dialog does no longer exist")]
        public void ShowGridShadingDialog(Form Parent, MapLayer maplayer)
        {
        }

        [Obsolete("This dialog does no longer exist")]
        public void ShowDelaunayShadingDialog(Form Parent, MapLayer maplayer)
        {
        }

        [Obsolete("This dialog does no longer exist")]
        public void ShowABCShadingDialog(Form Parent, MapLayer maplayer)
        {
        }

        [Obsolete("This dialog does no longer exist")]
        public void ShowRegABCShadingDialog(Form Parent, MapLayer maplayer)
        {
        }

        [Obsolete("This dialog does no longer exist")]
        public void ShowDist2LocShadingDialog(Form Parent, MapLayer maplayer)
        {
        }

        [Obsolete("This dialog does no longer exist")]
        public void ShowDist2AssLocShadingDialog(Form Parent, MapLayer maplayer)
        {
        }

        [Obsolete("This dialog does no longer exist")]
        public void ShowRadialShadingDialog(Form Parent, MapLayer maplayer)
        {
        }

        [Obsolete("This dialog does no longer exist")]
        public void ShowRegRadialShadingDialog(Form Parent, MapLayer maplayer)
        {
        }

        [Obsolete("This dialog does no longer exist")]
        public void ShowStarDistShadingDialog(Form Parent, MapLayer maplayer)
        {
        }

        [Obsolete("This dialog does no longer exist")]
        public void ShowStarCharShadingDialog(Form Parent, MapLayer maplayer)
        {
        }

        [Obsolete("This dialog does no longer exist")]
        public void ShowStreamShadingDialog(Form Parent, MapLayer maplayer)
        {
        }

        [Obsolete("This dialog does no longer exist")]
        public void ShowRubiniDistShadingDialog(Form Parent, MapLayer maplayer)
        {
        }

        [Obsolete("This dialog does no longer exist")]
        public void ShowRubiniCharShadingDialog(Form Parent, MapLayer maplayer)
        {
        }

        [Obsolete("This dialog does no longer exist")]
        public void ShowPictogramShadingDialog(Form Parent, MapLayer maplayer)
        {
        }

        [Obsolete("This dialog does no longer exist")]
        public void ShowSymbol3dPortfolioShadingDialog(Form Parent, MapLayer maplayer)
        {
        }

        /// <summary>
        /// Internal, and it goes straight to the field, so it runs only after Init. The settings go
        /// to the manager's table calculation command unchanged.
        /// </summary>
        internal void ShowCalculationsDialog(CalculationSettings settings)
        {
            _GuiManager.mcCalculateTableValues(settings);
        }

        #endregion

        #region raising events

        /// <summary>
        /// Public entry so that plugins can fire PluginToolClicked; handlers run in order until one
        /// sets e.Cancel.
        /// </summary>
        public void OnPluginToolClicked(Guid PluginGuid, String ToolKey, System.ComponentModel.CancelEventArgs e)
        {
            Raise_PluginToolClicked(PluginGuid, ToolKey, e);
        }

        /// <summary>
        /// Fires PluginNotification for every subscriber with the plugin id, message and arguments
        /// as given.
        /// </summary>
        public void OnPluginNotification(Guid PluginGuid, String Message, object[] args)
        {
            Raise_PluginNotification(PluginGuid, Message, args);
        }

        /// <summary>
        /// This one and the one below call the multicast delegate directly, so every subscriber
        /// runs unless one throws.
        /// </summary>
        public void OnBeforeOpenExclusiveWindow()
        {
            if (BeforeOpenExclusiveWindow != null) BeforeOpenExclusiveWindow();
        }

        public void OnAfterCloseExclusiveWindow()
        {
            if (AfterCloseExclusiveWindow != null) AfterCloseExclusiveWindow();
        }

        /// <summary>
        /// The Guid names the sending add-in, so handlers can tell which add-in asked for the
        /// change.
        /// </summary>
        public void OnDisableCustomTools( Guid myGuid, bool enableTools)
        {
            if (DisableCustomTools != null) DisableCustomTools(myGuid, enableTools);
        }

        /// <summary>
        /// Starts with Cancel false and raises ActivityClicked once through the multicast delegate,
        /// so every handler sees the same args object. Unlike the looped raises, later handlers
        /// still run after one cancels, and the last value written wins. Returns true when the
        /// click was cancelled.
        /// </summary>
        public bool OnActivityClicked(Activity activity)
        {
            CancelEventArgs cArgs = new CancelEventArgs();
            cArgs.Cancel = false;
            this.Raise_ActivityClicked(activity, cArgs);

            return cArgs.Cancel;
        }

        #endregion

        #region action methods

        /// <summary>
        /// Open the Options dialog at a defined category tree node.
        /// </summary>
        /// <param name="categoryName">Name of the category node to select within options tree.</param>
        public void ActivateOptionsDialogCategory(string categoryName)
        {
            // Goes through the field directly to the toolbar, so Init must have run; the category
            // name is passed unchanged.
            _GuiManager.Toolbar.ShowOptions(categoryName);
        }

        /// <summary>
        /// This and the action methods below up to UpdatePendingLinks use the field directly rather
        /// than GetGuiManager, so before Init they fail with a NullReferenceException instead of
        /// GuiNotInitializedException.
        /// </summary>
        public void NewProjectWithMap(String fileName, Boolean onlyDefault)
        {
            _GuiManager.NewProjectWithMap(fileName, onlyDefault);
        }

        public void CreateDefaultMap()
        {
            _GuiManager.CreateDefaultMap();
        }

        /// <summary>
        /// Same call as CreateEmptyProject(fileName, true), but the bool result is dropped, so the
        /// caller cannot tell whether the project was created.
        /// </summary>
        [Obsolete("This method is replaced by CreateEmptyProject")]
        public void NewProject(String fileName)
        {
            _GuiManager.createEmptyProject(fileName, true, false);
        }

        /// <summary>
        /// Shows no default map: the third argument to createEmptyProject is fixed at false.
        /// </summary>
        public bool CreateEmptyProject(String fileName, Boolean displayNewLayout)
        {
            return GetGuiManager().createEmptyProject(fileName, displayNewLayout, false);
        }

        public bool CreateEmptyProject(String fileName, Boolean displayNewLayout, Boolean showDefaultMap)
        {
            return GetGuiManager().createEmptyProject(fileName, displayNewLayout, showDefaultMap);
        }

        /// <summary>
        /// Does nothing and always returns Cancel; ShowGeocoderWizard below behaves the same way.
        /// </summary>
        [Obsolete("Not available any more")]
        public DialogResult ShowImporterWizard(String fileName)
        {
            return DialogResult.Cancel;
        }

        [Obsolete("Not available any more")]
        public DialogResult ShowGeocoderWizard(String fileName)
        {
               return DialogResult.Cancel;
        }

        public void ShowPresentationWizard()
        {
            _GuiManager.ShowPresentationWizard();
        }

        /// <summary>
        /// Without a path, runs the manager's open-project command. With a path, it goes through
        /// the recent-project command for that path.
        /// </summary>
        public void OpenProject()
        {
            _GuiManager.mcFileOpenProject();
        }
        public void OpenProject(string projectPath)
        {
            _GuiManager.mcFileRecentProject(projectPath);
        }

        public void CloseApplicationMenu()
        {
            _GuiManager.CloseApplicationMenu();
        }

        public void UpdatePendingLinks(int count)
        {
            _GuiManager.UpdatePendingLinks(count);
        }

        #endregion

        /// <summary>
        /// Gets the string table
        /// </summary>
        public StringTable StringTable
        {
            // Static forwarder on the GuiManager type, usable without Init.
            get { return GuiManager.StringTable; }
        }

        /// <summary>
        /// Static helper in GuiTools; needs no manager.
        /// </summary>
        public string CreateNameForNewProject()
        {
            return GuiTools.CreateNameForNewProject();
        }

        /// <summary>
        /// Calls ContinueClosingIfDirty with both arguments null and returns its answer.
        /// </summary>
        public bool TryCloseAllResources()
        {
            return GetGuiManager().ContinueClosingIfDirty(null, null);
        }

        public bool ContinueClosingProjectIfUnsaved()
        {
            return GetGuiManager().ContinueClosingProjectIfUnsaved();
        }

        public bool ShowSaveDialogBeforeClose(Layer[][] layerStructures)
        {
            return GetGuiManager().ShowSaveDialogBeforeClose(layerStructures);
        }


        /// <summary>
        /// Reaches through MainForm to the InfoBrowser; both accessors need the main form and its
        /// info browser to exist.
        /// </summary>
        public IInfoBrowserResultDisplay InfoBrowserResultDisplay
        {
            get
            {
                return GetGuiManager().MainForm.InfoBrowser.ResultDisplay;
            }
            set
            {
                GetGuiManager().MainForm.InfoBrowser.ResultDisplay = value;
            }
        }

        /// <summary>
        /// Pairs with DeregisterLoadedResource; both pass the same object to the manager, which
        /// keeps the registration.
        /// </summary>
        public void RegisterLoadedResource(IRegisteredLoadedResource registeredLoadedResource)
        {
            GetGuiManager().RegisterLoadedResource(registeredLoadedResource);
        }

        public void DeregisterLoadedResource(IRegisteredLoadedResource registeredLoadedResource)
        {
            GetGuiManager().DeregisterLoadedResource(registeredLoadedResource);
        }

        /// <summary>
        /// Static, so it can be used from handlers that run before Init or after the GUI is gone.
        /// </summary>
        public static void HandleUnexpectedException(object sender, Exception e)
        {
             GuiTools.HandleUnexpectedException(sender, e);
        }

        public void UpdateToolbarState()
        {
            GetGuiManager().UpdateToolbarState();
        }
        #endregion

        #region package internal methods ---------------------------------------

        /// <summary>
        /// Stores the manager and subscribes three map control events to private relays that fire
        /// the add-in events. The map control must exist on MainForm at this point. A second call
        /// adds the relays again, so each query would be relayed twice and the image lists filled
        /// twice.
        /// </summary>
        internal void Init(GuiManager guiManager)
        {
            _GuiManager = guiManager;

            _GuiManager.MainForm.MapControl.QueryLeftImages +=
                new MapControl.MapControl.QueryCustomImagesHandler(Handle_MapControl_QueryLeftImages);
            _GuiManager.MainForm.MapControl.QueryRightImages +=
                new MapControl.MapControl.QueryCustomImagesHandler(Handle_MapControl_QueryRightImages);

            _GuiManager.MainForm.MapControl.ContentUpdated +=
                new SymeLor.GeoMarketing.Api.DefaultHandler(Handle_MapControl_ContentUpdated);
        }

        #endregion

        #region private helper methods ------------------------------------------

        /// <summary>
        /// Gets the GUI manager instance.
        /// </summary>
        private GuiManager GetGuiManager()
        {
            // Used by most public members so that use before Init fails with a specific
            // GuiNotInitializedException instead of a NullReferenceException.
            if (_GuiManager == null)
            {
                throw new GuiNotInitializedException();
            }
            return _GuiManager;
        }

        /// <summary>
        /// Relays from the map control to the add-in events. The caller's collection is passed on,
        /// so images the add-ins return reach the map control.
        /// </summary>
        private void Handle_MapControl_QueryLeftImages(MapLayer mapLayer, Collection<CustomImageInfo> customImageInfos)
        {
            Raise_QueryLeftImages(mapLayer, customImageInfos);
        }

        private void Handle_MapControl_QueryRightImages(MapLayer mapLayer, Collection<CustomImageInfo> customImageInfos)
        {
            Raise_QueryRightImages(mapLayer, customImageInfos);
        }

        private void Handle_MapControl_ContentUpdated()
        {
            Raise_MapControlContentUpdated();
        }

        #endregion

        #region raising events --------------------------------------------------

        /// <summary>
        /// Walks the handlers in subscription order and stops at the first one that leaves e.Cancel
        /// true, so later handlers do not run. GetInvocationList is a snapshot, so handlers added
        /// or removed during the walk do not change this round.
        /// </summary>
        internal void Raise_MainWindowClosing( CancelEventArgs e )
        {
            if ( MainWindowClosing != null )
            {
                foreach ( DefaultCancelHandler handler in MainWindowClosing.GetInvocationList() )
                {
                    handler(e);
                    if ( e.Cancel ) return;
                }
            }
        }

        /// <summary>
        /// This and the simple raises below call the multicast delegate directly: every handler
        /// runs in order, and an exception in one stops the rest.
        /// </summary>
        internal void Raise_BeforeRemoveCustomMenus()
        {
            if (BeforeRemoveCustomMenus != null) BeforeRemoveCustomMenus();
        }

        internal void Raise_BeforeCustomToolDropDown( String ToolKey)
        {
            if (BeforeCustomToolDropDown != null) BeforeCustomToolDropDown(ToolKey);
        }

        internal void Raise_AfterCustomToolCloseUp(String ToolKey)
        {
            if (AfterCustomToolCloseUp != null) AfterCustomToolCloseUp(ToolKey);
        }

        internal void Raise_CustomToolClick(String ToolKey)
        {
            if (CustomToolClick != null) CustomToolClick(ToolKey);
        }

        internal void Raise_CustomToolValueChanged(String ToolKey)
        {
            if (CustomToolValueChanged != null) CustomToolValueChanged(ToolKey);
        }

        /// <summary>
        /// This method is raised whenever a tool in regio-gui has been clicked by the user.
        /// Plugins may implement a handler that gets called here.  
        /// </summary>
        /// <param name="toolKey">The tool's key which has been clicked.</param>
        internal void Raise_RegioToolClick(String toolKey, System.ComponentModel.CancelEventArgs cea)
        {
            // The args object is shared: a handler sees what earlier ones set, and the walk ends
            // at the first cancel.
            if (RegioToolClick != null)
            {
                foreach (RegioToolClickHandler handler in RegioToolClick.GetInvocationList())
                {
                    handler(toolKey, cea);

                    if (cea.Cancel) return;
                }
            }
        }

        /// <summary>
        /// Same early-exit loop as Raise_MainWindowClosing; the caller reads e.Cancel afterwards to
        /// decide whether to show the dialog.
        /// </summary>
        internal void Raise_BeforeDisplayCustomizeDialog(System.ComponentModel.CancelEventArgs e)
        {
            if (BeforeDisplayCustomizeDialog != null)
            {
                foreach (DefaultCancelHandler handler in BeforeDisplayCustomizeDialog.GetInvocationList())
                {
                    handler(e);
                    if (e.Cancel) return;
                }
            }
        }

        internal void Raise_ActiveMapChanged(Layout layout)
        {
            if (ActiveMapChanged != null)
                ActiveMapChanged(layout);
        }

        internal void Raise_MapMaximizedChanged( Layout layout )
        {
            if ( MapMaximizedChanged != null )
                MapMaximizedChanged( layout );
        }

        /// <summary>
        /// Each handler fills its own fresh collection, which is then appended to the caller's
        /// list. A handler therefore never sees or changes what other handlers or the caller added.
        /// Example: handler one adds two infos and handler two adds one, so three infos are
        /// appended in that order after whatever the list already held.
        /// </summary>
        internal void Raise_QueryLeftImages( MapLayer mapLayer, Collection<CustomImageInfo> customImageInfos )
        {
            if ( QueryMapControlLeftImages != null )
            {
                Delegate[] dels = QueryMapControlLeftImages.GetInvocationList();
                for ( int i = 0; i < dels.Length; i++ )
                {
                    Collection<CustomImageInfo> infoCol = new Collection<CustomImageInfo>();
                    ( ( QueryMapControlImagesHandler ) dels[i] ).Invoke( mapLayer, infoCol );
                    foreach ( CustomImageInfo info in infoCol )
                    {
                        customImageInfos.Add( info );
                    }
                }
            }
        }

        /// <summary>
        /// Same gathering as Raise_QueryLeftImages, for the right-hand image list.
        /// </summary>
        internal void Raise_QueryRightImages( MapLayer mapLayer, Collection<CustomImageInfo> customImageInfos )
        {
            if ( QueryMapControlRightImages != null )
            {
                Delegate[] dels = QueryMapControlRightImages.GetInvocationList();
                for ( int i = 0; i < dels.Length; i++ )
                {
                    Collection<CustomImageInfo> infoCol = new Collection<CustomImageInfo>();
                    ( ( QueryMapControlImagesHandler ) dels[i] ).Invoke( mapLayer, infoCol );
                    foreach ( CustomImageInfo info in infoCol )
                    {
                        customImageInfos.Add( info );
                    }
                }
            }
        }

        internal void Raise_MapControlContentUpdated()
        {
            if ( MapControlContentUpdated != null )
                MapControlContentUpdated(  );
        }

        internal void Raise_ResourceActivated(ProjectResource resource)
        {
            if ( ResourceActivated != null )
                ResourceActivated( resource );
        }

        internal void Raise_ActivePageChanged(LayoutControl lc)
        {
            if ( ActivePageChanged != null )
                ActivePageChanged(lc);
        }

        internal void Raise_ResourceVisibleChanged(ProjectResource resource, bool IsVisible)
        {
            if ( ResourceVisibleChanged != null )
                ResourceVisibleChanged( resource, IsVisible );
        }

        /// <summary>
        /// Stops at the first handler that sets Cancel; the caller checks e.Cancel to decide
        /// whether the visibility change goes ahead.
        /// </summary>
        internal void Raise_BeforeSetResourceVisible( ProjectResource resource, System.ComponentModel.CancelEventArgs e)
        {
            if ( BeforeSetResourceVisible != null )
            {
                foreach ( BeforeSetResourceVisibleHandler handler in BeforeSetResourceVisible.GetInvocationList() )
                {
                    handler( resource, e);
                    if ( e.Cancel ) return;
                }
            }

        }

        internal void Raise_LayoutZoomChanged(Layout layout)
        {
            if (LayoutZoomChanged != null)
                LayoutZoomChanged(layout);
        }

        internal void Raise_LayoutSelectionChanged(LayoutControl layoutControl)
        {
            if (LayoutSelectionChanged != null)
                LayoutSelectionChanged(layoutControl);
        }

        /// <summary>
        /// The Cancel flag is passed by ref, so a handler writes straight into the caller's
        /// variable. The loop ends at the first handler that leaves it true. The other layout mouse
        /// raises below behave the same way.
        /// </summary>
        internal void Raise_LayoutMouseDown(Layout Layout, MouseEventArgs e, ref Boolean Cancel)
        {
            if (LayoutMouseDown != null)
            {
                foreach (LayoutMouseHandler handler in LayoutMouseDown.GetInvocationList())
                {
                    handler(Layout, e, ref Cancel);
                    if (Cancel) return;
                }
            }
        }

        internal void Raise_LayoutMouseUp(Layout Layout, MouseEventArgs e, ref Boolean Cancel)
        {
            if (LayoutMouseUp != null)
            {
                foreach (LayoutMouseHandler handler in LayoutMouseUp.GetInvocationList())
                {
                    handler(Layout, e, ref Cancel);
                    if (Cancel) return;
                }
            }

        }

        internal void Raise_LayoutMouseMove(Layout Layout, MouseEventArgs e, ref Boolean Cancel)
        {
            if (LayoutMouseMove != null)
            {
                foreach (LayoutMouseHandler handler in LayoutMouseMove.GetInvocationList())
                {
                    handler(Layout, e, ref Cancel);
                    if (Cancel) return;
                }
            }
        }

        internal void Raise_LayoutMouseWheel(Layout Layout, MouseEventArgs e, ref Boolean Cancel)
        {
            if (LayoutMouseWheel != null)
            {
                foreach (LayoutMouseHandler handler in LayoutMouseWheel.GetInvocationList())
                {
                    handler(Layout, e, ref Cancel);
                    if (Cancel) return;
                }
            }
        }

        internal void Raise_LayoutMouseDoubleClick(Layout Layout, MouseEventArgs e, ref Boolean Cancel)
        {
            if (LayoutMouseDoubleClick != null)
            {
                foreach (LayoutMouseHandler handler in LayoutMouseDoubleClick.GetInvocationList())
                {
                    handler(Layout, e, ref Cancel);
                    if (Cancel) return;
                }
            }

        }

        internal void Raise_LayoutClickTypeChanged(LayoutControl layoutControl)
        {
            if (LayoutClickTypeChanged != null)
                LayoutClickTypeChanged(layoutControl);
        }
        internal void Raise_ToolbarStartDrag()
        {
            if (ToolbarStartDrag != null) ToolbarStartDrag();
        }

        internal void Raise_ToolbarEndDrag()
        {
            if (ToolbarEndDrag != null) ToolbarEndDrag();
        }

        /// <summary>
        /// Early exit on cancel, as with the other looped raises; the caller reads e.Cancel to
        /// decide whether editing starts.
        /// </summary>
        internal void Raise_BeginEditCell(Layer Layer, int ObjectIndex, int ColumnIndex, System.ComponentModel.CancelEventArgs e)
        {
            if (BeginEditCell != null)
            {
                foreach (BeginEditCellHandler handler in BeginEditCell.GetInvocationList())
                {
                    handler(Layer, ObjectIndex, ColumnIndex, e);
                    if (e.Cancel) return;
                }
            }

        }

        /// <summary>
        /// Same pattern as Raise_BeginEditCell, used before a paste into a cell.
        /// </summary>
        internal void Raise_BeforePasteValue(Layer Layer, int ObjectIndex, int ColumnIndex, System.ComponentModel.CancelEventArgs e)
        {
            if (BeforePasteValue != null)
            {
                foreach (BeforePasteValueHandler handler in BeforePasteValue.GetInvocationList())
                {
                    handler(Layer, ObjectIndex, ColumnIndex, e);
                    if (e.Cancel) return;
                }
            }
        }

        internal void Raise_ActiveCellChanged(Layer layer)
        {
            if (ActiveCellChanged != null) ActiveCellChanged(layer);
        }

        /// <summary>
        /// Standard EventHandler signature, so this accessor is the sender and the args are empty.
        /// </summary>
        internal void Raise_QueryEndSessionMessageReceived()
        {
            if (QueryEndSessionMessageReceived != null)
                QueryEndSessionMessageReceived(this, new EventArgs());
        }

        /// <summary>
        /// Asks each handler in turn, with description reset to empty before each one, and returns
        /// the text of the first handler that returns true. If none claims the key or nobody
        /// subscribed, the result is an empty string. A handler that writes text but returns false
        /// has no effect.
        /// </summary>
        internal String Raise_QueryUnknownProgressDescription(String descriptionKey, object[] formatArgs)
        {
            if (QueryUnknownProgressDescription != null)
            {
                foreach (QueryUnknownProgressDescriptionHandler handler in QueryUnknownProgressDescription.GetInvocationList())
                {
                    String description = "";

                    if (handler(descriptionKey, formatArgs, ref description))
                        return description;
                }
            }
            return "";
        }

        internal void Raise_PluginMdiChildActivated(frmPluginMdiChild form, Boolean activated)
        {
            if (PluginMdiChildActivated != null) PluginMdiChildActivated(form, activated);
        }

        /// <summary>
        /// Cancellable walk that stops at the first handler setting e.Cancel; OnPluginToolClicked
        /// is the public way into it.
        /// </summary>
        internal void Raise_PluginToolClicked(Guid PluginGuid, String ToolKey, System.ComponentModel.CancelEventArgs e)
        {
            if (PluginToolClicked != null)
            {
                foreach (PluginToolClickedHandler handler in PluginToolClicked.GetInvocationList())
                {
                    handler(PluginGuid, ToolKey, e);
                    if (e.Cancel) return;
                }
            }
        }


        internal void Raise_PluginNotification(Guid PluginGuid, String Message, object[] args)
        {
            if (PluginNotification != null) PluginNotification(PluginGuid, Message, args);
        }

        internal void Raise_BeforeSetDefaultWorkspace()
        {
            if (BeforeSetDefaultWorkspace != null) BeforeSetDefaultWorkspace();
        }

        internal void Raise_AfterSetDefaultWorkspace()
        {
            if (AfterSetDefaultWorkspace != null) AfterSetDefaultWorkspace();
        }

        /// <summary>
        /// Each handler may contribute one options control; null returns are skipped, and the rest
        /// are appended in subscription order to the caller's collection.
        /// </summary>
        internal void Raise_BeforeShowOptionsDialog(Collection<PluginOptionsControl> optionControls)
        {
            if ( BeforeShowOptionsDialog != null )
            {
                foreach ( BeforeShowOptionsDialogHandler handler in BeforeShowOptionsDialog.GetInvocationList() )
                {
                    PluginOptionsControl control = handler();
                    if ( control != null )
                        optionControls.Add( control );
                }
            }
        }

        /// <summary>
        /// Each handler gets its own args starting with Cancel false, so one handler's cancel does
        /// not carry into the next. Returns false at the first cancel, and true when none cancels
        /// or nobody subscribed.
        /// </summary>
        internal Boolean Raise_OptionsDialogOkClicked()
        {
            if ( OptionsDialogOkClicked != null )
            {
                foreach ( OptionsDialogOkClickedHandler handler in OptionsDialogOkClicked.GetInvocationList() )
                {
                    CancelEventArgs e = new CancelEventArgs(false);

                    handler( e );

                    if ( e.Cancel )
                        return false;
                }
            }

            return true;
        }

        internal void Raise_OptionsDialogAccepted()
        {
            if ( OptionsDialogAccepted != null )
                OptionsDialogAccepted();
        }

        internal void Raise_SelectedMapLayersChanged()
        {
            if ( SelectedMapLayersChanged != null )
                SelectedMapLayersChanged(  );
        }

        /// <summary>
        /// Private: only OnActivityClicked fires ActivityClicked.
        /// </summary>
        private void Raise_ActivityClicked(Activity activity, CancelEventArgs cArgs)
        {
            if (ActivityClicked != null)
                ActivityClicked(activity, cArgs);
        }

        /// <summary>
        /// Returns the options of the first handler that gives a non-null value; handlers after it
        /// are not asked. Returns null when every handler gives null or none is subscribed.
        /// </summary>
        internal SplashScreenOptions Raise_BeforeShowSplashScreen()
        {
            if ( BeforeShowSplashScreen != null )
            {
                Delegate[] dels = BeforeShowSplashScreen.GetInvocationList();
                SplashScreenOptions screenOptions = null;

                for ( int i = 0; i < dels.Length; i++ )
                {
                    SplashScreenHandler handler = ( SplashScreenHandler ) dels[i];

                    screenOptions = handler();
                    if ( screenOptions != null )
                        return screenOptions;
                }
            }

            return null;
        }

        /// <summary>
        /// Early-exit walk; the caller checks e.Cancel to decide whether the component closes.
        /// </summary>
        internal void Raise_BeforeCloseDockableComponent(DockableComponent dc, 
                                                  System.ComponentModel.CancelEventArgs e)
        {
            if (BeforeCloseDockableComponent != null)
            {
                foreach (BeforeCloseDockableComponentHandler handler in BeforeCloseDockableComponent.GetInvocationList())
                {
                    handler(dc, e);
                    if (e.Cancel) return;
                }
            }
        }

        internal void Raise_AfterCloseDockableComponent(DockableComponent dc)
        {
            if (AfterCloseDockableComponent != null)
            {
                AfterCloseDockableComponent.Invoke(dc);
            }
        }

        internal void Raise_GuiEnabledChanged(Boolean newValue)
        {
            if (GuiEnabledChanged != null)
            {
                GuiEnabledChanged.Invoke(newValue);
            }
        }

        /// <summary>
        /// Invoke runs every handler with the same args and has no early exit, so a later handler
        /// can undo an earlier cancel.
        /// </summary>
        internal void Raise_BeforeRefreshLayoutControlImage(LayoutControl layoutControl,
                                                            System.ComponentModel.CancelEventArgs e)
        {
            if (BeforeRefreshLayoutControlImage != null)
            {
                BeforeRefreshLayoutControlImage.Invoke(layoutControl, e);
            }
        }

        internal void Raise_AfterPaint(LayoutControl layoutControl, PaintEventArgs e)
        {
            if (AfterPaint != null)
            {
                AfterPaint(layoutControl, e);
            }
        }

        internal void Raise_BeforeCreateFullScreenToolbar()
        {
            if (BeforeCreateFullScreenToolbar != null)
            {
                BeforeCreateFullScreenToolbar();
            }
        }

        internal void Raise_AfterResetFullScreenToolbar()
        {
            if (AfterResetFullScreenToolbar != null)
            {
                AfterResetFullScreenToolbar();
            }
        }

        /// <summary>
        /// Uses the standard CancelEventHandler shape with this accessor as sender; all handlers
        /// run and share e.
        /// </summary>
        internal void Raise_ApplicationMenuClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (ApplicationMenuClosing != null)
            {
                ApplicationMenuClosing(this, e);
            }
        }

        /// <summary>
        /// Delegates the click event for the intrinsic tool click event to the Toolbar class.
        /// This method will sequentially call all listening plugins.
        /// </summary>
        /// <param name="toolKey">The tool's key which has been clicked.</param>
        internal bool RaiseClickForPlugins(string toolKey, object[] args)
        {
            return _GuiManager.Toolbar.RaiseClickForPlugins(toolKey, args);
        }

        /// <summary>
        /// One internal call covers two events: true fires TableDesignActivated, false fires
        /// TableDesignDeactivated.
        /// </summary>
        internal void Raise_TableDesignActivated(bool active)
        {
            if (active) 
            {
                if (TableDesignActivated != null) TableDesignActivated();
            }
            else
            {
                if (TableDesignDeactivated != null) TableDesignDeactivated();
            }
        }

        #endregion

        #region delegates -------------------------------------------------------

        /// <summary>
        /// Delegate types for the events above. Most signatures with CancelEventArgs or a ref
        /// Cancel flag let a handler stop the action and the handlers after it.
        /// </summary>
        public delegate void LayoutClickTypeChangedHandler(LayoutControl layoutControl);
        public delegate void DefaultCancelHandler(System.ComponentModel.CancelEventArgs e);
        public delegate void DefaultHandler();
        public delegate void BeforeCustomToolDropDownHandler(String ToolKey);
        public delegate void AfterCustomToolCloseUpHandler(String ToolKey);
        public delegate void CustomToolClickHandler(String ToolKey);

        public delegate void DisableCustomToolsHandler(Guid sendingAddinGuid, Boolean enable);

        public delegate void RegioToolClickHandler(String ToolKey, System.ComponentModel.CancelEventArgs cea);
        public delegate void ActiveMapChangedHandler(Layout layout);
        public delegate void ResourceActivatedHandler(ProjectResource resource);
        public delegate void ResourceVisibleChangedHandler(ProjectResource resource, Boolean IsVisible);
        public delegate void BeforeSetResourceVisibleHandler( ProjectResource resource, System.ComponentModel.CancelEventArgs e);
        public delegate void LayoutZoomChangedHandler(Layout Layout);
        public delegate void LayoutSelectionChangedHandler(LayoutControl layoutControl);
        /// <summary>
        /// Cancel is passed by ref so that a handler's choice reaches the raising code and the loop
        /// that checks it.
        /// </summary>
        public delegate void LayoutMouseHandler(Layout Layout, MouseEventArgs e, ref Boolean Cancel);
        public delegate void BeginEditCellHandler(Layer Layer, int ObjectIndex, int ColumnIndex, System.ComponentModel.CancelEventArgs e);
        public delegate void BeforePasteValueHandler(Layer Layer, int ObjectIndex, int ColumnIndex, System.ComponentModel.CancelEventArgs e);
        public delegate void ActiveCellChangedHandler(Layer layer);
        /// <summary>
        /// The collection a handler receives is a fresh one per handler when raised through
        /// Raise_QueryLeftImages or Raise_QueryRightImages.
        /// </summary>
        public delegate void QueryMapControlImagesHandler( MapLayer mapLayer, System.Collections.ObjectModel.Collection<CustomImageInfo> customImageInfos );
        /// <summary>
        /// A handler returns true when it produced the description for the key; the text goes out
        /// through the ref argument.
        /// </summary>
        public delegate Boolean QueryUnknownProgressDescriptionHandler(String descriptionKey, object[] formatArgs,
                                                                       ref String description);

        public delegate void PluginMdiChildActivatedHandler(frmPluginMdiChild form, Boolean activated);
        public delegate void PluginToolClickedHandler(Guid PluginGuid, String ToolKey, System.ComponentModel.CancelEventArgs e);
        public delegate void PluginNotificationHandler(Guid PluginGuid, String Message, object[] args);

        /// <summary>
        /// Returns the control to add to the options dialog, or null to add none.
        /// </summary>
        public delegate PluginOptionsControl BeforeShowOptionsDialogHandler();
        public delegate void OptionsDialogOkClickedHandler(System.ComponentModel.CancelEventArgs e);

        public delegate void BeforeOpenExclusiveWindowHandler();
        public delegate void AfterCloseExclusiveWindowHandler();

        /// <summary>
        /// Returns options to use for the splash screen, or null to let the next handler decide.
        /// </summary>
        public delegate SplashScreenOptions SplashScreenHandler();

        public delegate void BeforeCloseDockableComponentHandler(
            DockableComponent dc,
            System.ComponentModel.CancelEventArgs e);

        public delegate void AfterCloseDockableComponentHandler(DockableComponent dc);

        public delegate void GuiEnabledChangedHandler(Boolean newValue);

        public delegate void BeforeRefreshLayoutControlImageHandler(
            LayoutControl layoutControl,
            System.ComponentModel.CancelEventArgs e);

        public delegate void AfterPaintHandler(LayoutControl sender, PaintEventArgs e);
        public delegate void ActivityHandler(Activity activity, CancelEventArgs cArgs);

        #endregion
    }
}
