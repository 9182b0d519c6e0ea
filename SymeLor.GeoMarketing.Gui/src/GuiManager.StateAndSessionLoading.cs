/*
 * Keeps the single GUI manager and saves and restores the workspace, meaning the open MDI windows
 * with their geometry, window state and view settings. The Workspace getter turns each MDI child
 * into a WorkspaceItem. The setter reorders the items so maximized windows come last, then reopens
 * each one through the main form or the plugin manager. OpenSession reads a session XML in a fixed
 * element order into items and a project file name, closes the current project, opens the named
 * project and then assigns the items to Workspace. OpenSessionFromXml applies the items to the
 * project that is already open. SaveSession sends the workspace through an XmlWriter to a file or
 * a StringBuilder, and most other members forward to the main form.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Globalization;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.RegioControls;

using Infragistics.Win.UltraWinDock;
using Infragistics.Win;
using Infragistics.Win.UltraWinToolbars;
using Infragistics.Win.UltraWinExplorerBar;

using FarPoint.Win.Spread;
using SymeLor.GeoMarketing.Interfaces;
using System.Collections.ObjectModel;
using SymeLor.GeoMarketing.Reporting;
using System.Drawing;

namespace SymeLor.GeoMarketing.Gui
{
    #region CLASS GuiManager

    internal partial class GuiManager : IGuiManager, IGuiContext
    {
        /// <summary>
        /// Created in the constructor with its DoWork handler attached, so it exists only on the
        /// one instance the constructor accepts.
        /// </summary>
        private BackgroundWorker _HelpBackgroundWorker;

        #region Instance Members

        /// <summary>
        /// Static, so the application and main form are shared by every caller of the static
        /// members, such as Instance, no matter which object set them.
        /// </summary>
        private static RegioApplication _Application;
        private static frmMain _mainForm;

        /// <summary>
        /// Toolbar control-wrapper
        /// </summary>
        private Toolbar _Toolbar;

        /// <summary>
        /// Statusbar control-wrapper
        /// </summary>
        private StatusBar _StatusBar;

        private GuiMenu _GuiMenu;

        /// <summary>
        /// Holds all the dockable components of the project
        /// </summary>
        private DockManager _DockManager;

        /// <summary>
        /// Holds all the contextmenus of the project
        /// </summary>
        private ContextMenus _ContextMenus;

        /// <summary>
        /// Flag signals a cancel command from UI
        /// </summary>
        private bool _Cancelled;

        /// <summary>
        /// Starts true, so the GUI counts as enabled until something clears this flag.
        /// </summary>
        private bool _GUIEnabled = true;

        // Collection of registered Sinks
        private Collection<IProgressSink> _progressSinks = new Collection<IProgressSink>();

        private bool _GuiShuttingDown;

        private bool _toolbarShortcutsEnabled = true;

        private bool _Initialized;
        private bool _QuerySelected;
        private bool _IgnoreProgressEvents;
        private bool _forceLayoutPaintWhenHiddenByMaximizedMdiChild;
        private string _CurrentDirectory_ExportLayerAsTemplate;
        private string _CurrentDirectory_VariousDocuments;
        private bool _ToolbarDragging;
        private frmResource _ToolbarDragging_FormToUpdate;
        private int _ToolbarDragging_LastWidth;
        private int _ToolbarDragging_LastHeight;
        private int _ProgressHint;
        private bool _LayoutControlIsDrawing;
        /// <summary>
        /// Set true by the Workspace setter while it restores windows. Its finally block clears it
        /// and then raises OnActiveMapChanged once, instead of once for each restored layout.
        /// </summary>
        private bool _activeMapChangedEventLocked;
        private LayoutControl _ExternalActiveLayoutControl;
        private System.Windows.Forms.Timer _restoreWorkspaceTimer;
        private System.Windows.Forms.Form _closingMdiChildForm;
        private WorkspaceItem[] _workspaceToRestore;
        private WorkspaceRestoredAfterMdiChildClosedDelegate _wsRestoredDelegate;
        private const string WORKSPACE_FILE_ID = "RegioWorkspaceFile";
        private const int WORKSPACE_FILE_VERSION = 286;
        public static string ProductName;
        private Progress _SerialPrintProgress;
        private frmDistanceOrTime _DistanceOrTimeForm;
        private object[] _CopiedMapLayer;
        private Map _activeMap;
        private int _defDockControlsAutoHideDelay = 500;
        private bool _frmResolveFormatChange_UsePresentation = true;
        private ExternalModuleManager _externalModuleManager = new ExternalModuleManager();

        #region Lock for context menu

        private bool[] _ContextMenuLocked;

        /// <summary>
        /// Store the assocciations between deactivated layout pages and the layouts.
        /// </summary>
        private Dictionary<string, int> _closedLayoutPageKeys = new Dictionary<string, int>();

        private bool _keepActivePageOfClosingLayouts = true;

        private bool _updateGuiStateEnabled = true;

        #endregion

        #region Objekt-Initialization

        /// <summary>
        /// Contructor of class 
        /// </summary>
        public GuiManager()
        {
            // Only one instance is allowed: the first construction registers itself as the shared
            // instance, and any later construction throws without touching that registration.
            if (_Instance == null)
            {
                _Instance = this;
                this._HelpBackgroundWorker = new System.ComponentModel.BackgroundWorker();
                this._HelpBackgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.Handle_HelpBackgroundWorker_DoWork);
            }
            else
                throw new System.Exception("Instance already created");
        }

        #endregion

        #endregion

        #region ApplicationBase members

        /// <summary>
        /// Returns the object registered by the constructor, or null if no GuiManager has been
        /// constructed yet.
        /// </summary>
        public static GuiManager Instance
        {
            get
            { return _Instance; }
        }

        #endregion

        #region ApplicationFrame-members

        /// <summary>
        /// This method and the next two forward straight to the main form, which holds the docking
        /// state.
        /// </summary>
        public bool IsDockableComponentVisible(DockableComponent dc)
        {
            return _mainForm.IsDockableComponentVisible(dc);
        }

        public void SetDockableComponentVisible(DockableComponent dc, bool visible)
        {
            _mainForm.SetDockableComponentVisible(dc, visible);
        }

        public void ActivateDockableComponent(DockableComponent dc)
        {
            _mainForm.ActivateDockableComponent(dc);
        }

        [Obsolete("SplashScreen is controlled by Skin assembly.")]
        public static Form SplashScreen
        {
            get { return _SplashScreen; }
            set { _SplashScreen = value; }
        }

        /// <summary>
        /// In full screen mode the info browser's visibility is kept by FullScreenManager rather
        /// than by the docking layout, so both the getter and the setter choose their target by
        /// IsFullScreenActive.
        /// </summary>
        public bool IsInfoBrowserVisible
        {
            get
            {
                if (FullScreenManager.IsFullScreenActive)
                    return FullScreenManager.IsInfoBrowserVisible;
                else
                    return this.IsDockableComponentVisible(DockableComponent.InfoBrowser);
            }

            set
            {
                if (FullScreenManager.IsFullScreenActive)
                    FullScreenManager.IsInfoBrowserVisible = value;
                else
                    this.SetDockableComponentVisible(DockableComponent.InfoBrowser, value);
            }
        }

        public static StringTable StringTable
        {
            get { return _StringTable; }
        }

        public bool OpenDocTabsVisible
        {
            get { return _mainForm.OpenDocTabsVisible; }
            set { _mainForm.OpenDocTabsVisible = value; }
        }

        /// <summary>
        /// Does nothing while there is no main form, and IsResourceVisible below returns false in
        /// that case.
        /// </summary>
        public void SetResourceVisible(ProjectResource resource, bool visible)
        {
            if (_mainForm != null)
                _mainForm.SetResourceVisible(resource, visible);
        }

        /// <summary>
        /// This property and the next three are thin wrappers over the Get/Set methods for the
        /// active layout, layer table, map and work layer.
        /// </summary>
        public Layout ActivatedLayout
        {
            get { return this.GetActiveLayout(); }
            set { this.SetActiveLayout(value); }
        }

        public Layer ActivatedLayerTable
        {
            get { return this.GetActiveLayerTable(); }
            set { this.SetActiveLayerTable(value); }
        }

        public Map ActivatedMap
        {
            get { return this.GetActiveMap(); }
            set { this.SetActiveMap(value); }
        }

        public MapLayer ActivatedWorkLayer
        {
            get { return this.GetActiveWorkLayer(); }
            set { this.SetActiveWorkLayer(value); }
        }

        public bool IsResourceVisible(ProjectResource resource)
        {
            if (_mainForm != null)
                return _mainForm.IsResourceVisible(resource);
            else
                return false;
        }

        /// <summary>
        /// The result has one slot per MDI child, in the same order. Children that are neither
        /// layout nor layer windows, such as plugin windows, give null. Example: children [layout
        /// L, plugin P, layer T] give [L, null, T]. With no main form an empty array is returned.
        /// </summary>
        public ProjectResource[] GetVisibleResources()
        {
            if (_mainForm != null)
            {
                ProjectResource[] resources = new ProjectResource[_mainForm.MdiChildren.Length];

                for (int i = 0; i < _mainForm.MdiChildren.Length; ++i)
                {
                    if (_mainForm.MdiChildren[i] is frmLayout)
                        resources[i] = ((frmLayout)_mainForm.MdiChildren[i]).LayoutClass;
                    else if (_mainForm.MdiChildren[i] is frmLayer)
                        resources[i] = ((frmLayer)_mainForm.MdiChildren[i]).LayerClass;
                    else
                        resources[i] = null;
                }

                return resources;
            }
            else
                return new ProjectResource[0];
        }

        /// <summary>
        /// The getter and setter are meant as a pair: the getter's items can be saved and later
        /// assigned back to reopen the same windows.
        /// </summary>
        public WorkspaceItem[] Workspace
        {
            get
            {
                // Any exception while the snapshot is built is swallowed, and an empty array is
                // returned, the same result as when no project is open.
                try
                {
                    if (_mainForm == null || _Application == null || !_Application.IsProjectOpen)
                        return new WorkspaceItem[0];

                    // One item per MDI child in MdiChildren order. A child that is not a layout,
                    // layer or plugin window keeps a default WorkspaceItem with no resource key.
                    WorkspaceItem[] workspace = new WorkspaceItem[_mainForm.MdiChildren.Length];

                    // get resource from active layout or layer window
                    ProjectResource activeResource = this.GetActiveResource();
                    // get active windows
                    Form activeForm = _mainForm.GetActiveMdiChild();
                    for (int i = 0; i < _mainForm.MdiChildren.Length; ++i)
                    {
                        System.Windows.Forms.Form form = _mainForm.MdiChildren[i];
                        // The setter treats an item with a non-empty PluginGuid as a plugin
                        // window, so layout and layer items set PluginGuid to Guid.Empty
                        // explicitly.
                        WorkspaceItem workspaceItem = new WorkspaceItem();
                        if (form is frmLayout)
                        {
                            // save info of a layout with open form
                            LayoutControl lc = ((frmLayout)form).LayoutControl;
                            workspaceItem.Form = form;
                            workspaceItem.PluginGuid = Guid.Empty;
                            workspaceItem.PluginData = null;
                            workspaceItem.ResourceKey = lc.ApiLayout.Key;
                            workspaceItem.WindowState = form.WindowState;
                            // For maximized or minimized windows RestoreBounds is stored instead
                            // of the current bounds, so the saved geometry is always the
                            // normal-state one and restoring gives a sensible normal window.
                            workspaceItem.WindowLocation = form.WindowState == FormWindowState.Normal ? form.Location : form.RestoreBounds.Location;
                            workspaceItem.WindowSize = form.WindowState == FormWindowState.Normal ? form.Size : form.RestoreBounds.Size;
                            workspaceItem.LayoutZoom = lc.Zoom;
                            workspaceItem.LayoutZoomType = (int)lc.ZoomType;
                            workspaceItem.LayoutPosition = lc.LayoutPosition;
                            workspaceItem.IsActive = form.Equals(activeForm);
                            // -1 marks that the layout has no active map; the setter skips map
                            // restoration for that value.
                            workspaceItem.ActiveMapKey = lc.ActiveMap == null ? -1 : lc.ActiveMap.Key;
                            workspaceItem.IsMapMaximized = lc.MaximizedMap != null;
                            // The page key lets the setter select the same page again by key
                            // rather than by index.
                            workspaceItem.ActivePageKey = lc.ActivePage.Key;
                        }
                        else if (form is frmLayer)
                        {
                            // save info of a layer with open form
                            LayerTableControl ltc = ((frmLayer)form).LayerTableControl;
                            workspaceItem.Form = form;
                            workspaceItem.PluginGuid = Guid.Empty;
                            workspaceItem.PluginData = null;
                            workspaceItem.ResourceKey = ltc.Layer.Key;
                            workspaceItem.WindowState = form.WindowState;
                            workspaceItem.WindowLocation = form.WindowState == FormWindowState.Normal ? form.Location : form.RestoreBounds.Location;
                            workspaceItem.WindowSize = form.WindowState == FormWindowState.Normal ? form.Size : form.RestoreBounds.Size;
                            workspaceItem.LayerTableTopRow = ltc.GetTopRow();
                            // A layer window keeps only its scroll position; ActiveMapKey is set
                            // to -1 because it holds no maps.
                            workspaceItem.IsActive = form.Equals(_mainForm.GetActiveMdiChild()); ;
                            workspaceItem.ActiveMapKey = -1;
                        }
                        else if (form is frmPluginMdiChild)
                        {
                            // save info of a plugin with open form
                            workspaceItem.Form = form;
                            // The plugin form supplies its own key, GUID and opaque data stream,
                            // which the setter hands back to GuiPluginManager unchanged.
                            workspaceItem.PluginGuid = ((frmPluginMdiChild)form).GetGuid();
                            workspaceItem.PluginData = ((frmPluginMdiChild)form).GetWorkspaceItemData();
                            workspaceItem.ResourceKey = ((frmPluginMdiChild)form).InternalKey;
                            workspaceItem.WindowState = form.WindowState;
                            workspaceItem.WindowLocation = form.WindowState == FormWindowState.Normal ? form.Location : form.RestoreBounds.Location;
                            workspaceItem.WindowSize = form.WindowState == FormWindowState.Normal ? form.Size : form.RestoreBounds.Size;
                            workspaceItem.IsActive = form.Equals(_mainForm.GetActiveMdiChild()); ;
                        }

                        workspace[i] = workspaceItem;
                    }

                    return workspace;
                }
                catch { return new WorkspaceItem[0]; }
            }
            set
            {
                try
                {
                    if (_mainForm == null || _Application == null || !_Application.IsProjectOpen) return;

                    // workspace receives the same items in a new order: first every non-maximized
                    // item in input order, with j counting them, then the maximized ones appended
                    // below.
                    WorkspaceItem[] workspace = new WorkspaceItem[value.Length];
                    bool maximized = false;

                    int j = 0;
                    for (int i = 0; i < value.Length; ++i)
                    {
                        if (value[i].WindowState == FormWindowState.Maximized)
                        {
                            maximized = true;
                        }
                        else
                        {
                            workspace[j] = value[i];
                            j++;
                        }
                    }

                    // Maximized windows are moved to the end in their original order so they are
                    // restored last; any window opened after one would be shown on top and hide it.
                    if (maximized)
                    {
                        // The maximized items fill the slots after the others, so the last
                        // maximized item ends in the last slot. Example: 4 items
                        // with item 1 maximized gives [0, 2, 3, 1].
                        for (int i = 0; i < value.Length; ++i)
                            if (value[i].WindowState == FormWindowState.Maximized)
                                workspace[j++] = value[i];
                        // change it, when the activeresource is missed!
                        if (!_Application.Project.ResourceExists(workspace[workspace.Length - 1].ResourceKey) && workspace.Length > 1)
                        {
                            // The last item is the maximized window restored last. If its resource
                            // no longer exists it will be skipped, so the item before it is marked
                            // maximized instead. Example: [A normal, B normal, C maximized but
                            // deleted] makes B maximized.
                            workspace[workspace.Length - 2].WindowState = FormWindowState.Maximized;
                        }
                    }

                    // The active-map event is locked and the overview control batches its updates
                    // until the finally block, so restoring many layouts does not trigger a
                    // refresh for each one.
                    this._activeMapChangedEventLocked = true;
                    _mainForm.OverViewControl.BeginActions();
                    // restore windows
                    for (int i = 0; i < workspace.Length; ++i)
                    {
                        //Restore the plugin form
                        if (workspace[i].PluginGuid != Guid.Empty)
                        {
                            // Plugin windows are restored by the plugin manager from their saved
                            // data and skip the project resource lookup below.
                            GuiPluginManager.RestoreWorkspaceItem(workspace[i].PluginGuid, workspace[i].WindowState, workspace[i].WindowLocation, workspace[i].WindowSize, workspace[i].PluginData);
                            continue;
                        }

                        // check if resource exists
                        if (_Application.Project.ResourceExists(workspace[i].ResourceKey))
                        {
                            // get resource instance
                            ProjectResource tmpResource = _Application.Project.GetResource(workspace[i].ResourceKey);

                            // create resource window params
                            CreateResourceWindowParams parameters = new CreateResourceWindowParams(workspace[i].WindowLocation,
                                                                                                   workspace[i].WindowSize, workspace[i].WindowState,
                                                                                                    workspace[i].LayoutZoom, workspace[i].LayoutPosition,
                                                                                                    (LayoutZoomType)workspace[i].LayoutZoomType);
                            // restore layout/layer window
                            _mainForm.SetResourceVisible(tmpResource, true, parameters, true, false);
                            // Items whose resource key no longer exists in the project are skipped
                            // silently. For an existing resource the window is opened first, and
                            // then its page, active map and scroll position are adjusted.
                            if (tmpResource is Layout)
                            {
                                // overwrite the layout page, to the last opened one
                                frmLayout layoutForm = _mainForm.SearchLayoutForm(workspace[i].ResourceKey);
                                if (layoutForm != null)
                                {
                                    LayoutControl layoutControl = layoutForm.LayoutControl;

                                    // When the saved page is found but has no index in the
                                    // layout's page list, the first page of its section is shown
                                    // with the master page view switched on. When the page is not
                                    // found at all, page 0 is shown.
                                    Page activePage = layoutControl.ApiLayout.SearchPage(workspace[i].ActivePageKey);
                                    //disable refreshing, until all layout properties are setted correctly
                                    layoutControl.RefreshEnabled = false;

                                    if (activePage != null)
                                    {
                                        int pageIndex = layoutControl.ApiLayout.GetPageIndex(activePage);
                                        if (pageIndex >= 0)
                                            layoutControl.SetPage(pageIndex);
                                        else
                                        {
                                            Page page = activePage.Section.GetPages()[0];
                                            pageIndex = layoutControl.ApiLayout.GetPageIndex(page);
                                            if (pageIndex >= 0)
                                                layoutControl.SetPage(pageIndex);

                                            layoutControl.ShowMasterPage = true;
                                        }
                                    }
                                    else
                                    {
                                        layoutControl.SetPage(0);
                                    }

                                    // Refreshing is switched back on only after the page has been
                                    // chosen, so the layout is not drawn once for the default page
                                    // and again for the saved one.
                                    layoutControl.RefreshEnabled = true;

                                    if (workspace[i].ActiveMapKey != -1)
                                    {
                                        // The active map is looked up on the page selected above,
                                        // so the saved map key only takes effect if that element
                                        // is on the restored page.
                                        layoutControl.ActiveMap = (Map)layoutControl.ActivePage.SearchElement(workspace[i].ActiveMapKey);
                                        if (workspace[i].IsMapMaximized)
                                        {
                                            layoutControl.MaximizeActiveMap(true);
                                        }
                                        else
                                        {
                                            layoutControl.MaximizeActiveMap(false);
                                        }
                                    }
                                    // Windows hidden behind a maximized child are not refreshed
                                    // here; they are flagged and refreshed later, by
                                    // RefreshHiddenChilds or when brought forward, which avoids
                                    // drawing layouts that cannot be seen. The maximized window is
                                    // seen: its page image was made before it was shown, so it is
                                    // refreshed here too.
                                    if ((!(maximized) && parameters.WindowState == System.Windows.Forms.FormWindowState.Normal) || parameters.WindowState == System.Windows.Forms.FormWindowState.Maximized)
                                    {
                                        // Minimized layout windows match neither branch of the
                                        // condition, so they are neither refreshed here nor
                                        // flagged below.
                                        layoutControl.RefreshLayout();
                                    }
                                    // set the special flag to make the refresh in the next step
                                    if (maximized && parameters.WindowState == System.Windows.Forms.FormWindowState.Normal)
                                    {
                                        // RefreshHiddenChilds later draws the layouts carrying
                                        // this flag.
                                        layoutForm.InitiallyHiddenByMaximizedChild = true;
                                    }
                                }
                            }
                            else
                            {
                                if (tmpResource is Layer)
                                {
                                    // overwrite the toprow scrollpos
                                    frmLayer layerForm = _mainForm.SearchLayerForm(workspace[i].ResourceKey);
                                    if (layerForm != null)
                                        layerForm.LayerTableControl.SetTopRow(workspace[i].LayerTableTopRow);
                                }
                            }
                        }
                    }

                    // activate form
                    for (int i = 0; i < workspace.Length; ++i)
                    {
                        // Only the first item marked active receives focus; any later active items
                        // are ignored because of the break.
                        if (workspace[i].IsActive)
                        {
                            _mainForm.SetFocusToResource(this, workspace[i].ResourceKey);
                            break;
                        }
                    }
                    return;
                }
                catch { return; }
                finally
                {
                    // Runs on every exit from the try block, including the early return when no
                    // project is open and the swallowed exception, so the lock is always released.
                    this._activeMapChangedEventLocked = false;
                    this.OnActiveMapChanged();
                    if (_mainForm != null)
                        _mainForm.OverViewControl.EndActions();
                }
            }
        }

        // not visible
        internal bool IsAnyFormMaximized
        {
            // True as soon as any MDI child is maximized, found by a linear scan of MdiChildren.
            get
            {
                for (int i = 0; i < _mainForm.MdiChildren.Length; i++)
                {
                    if (_mainForm.MdiChildren[i].WindowState == FormWindowState.Maximized)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Refreshes each layout window that the Workspace setter flagged as hidden by a maximized
        /// child, then clears the flag, so calling this again does not redraw those layouts a
        /// second time.
        /// </summary>
        internal void RefreshHiddenChilds()
        {
            for (int i = 0; i < _mainForm.MdiChildren.Length; ++i)
            {
                if (_mainForm.MdiChildren[i] is frmLayout)
                {
                    frmLayout childForm = (frmLayout)_mainForm.MdiChildren[i];
                    if (childForm.InitiallyHiddenByMaximizedChild)
                    {
                        childForm.LayoutControl.RefreshLayout();
                        childForm.InitiallyHiddenByMaximizedChild = false;
                    }
                }

            }
        }

        /// <summary>
        /// Showing the main form also updates the fixed-size control panes and the floating
        /// toolbars after the form is visible. Hiding only hides the form, and with no main form
        /// nothing happens.
        /// </summary>
        public void SetMainWindowVisible(bool visible)
        {
            if (_mainForm != null)
            {
                if (visible)
                {
                    _mainForm.Show();
                    _mainForm.UpdateControlPanesWithFixSize();

                    _Toolbar.RefreshFloatingToolbars();
                }
                else
                {
                    _mainForm.Hide();
                }
            }
        }

        /// <summary>
        /// Opens a session from a xml text starting a new world and closing the project before
        /// </summary>
        public void OpenSessionFromXml(string xmlText)
        {
            // IgnoreWhitespace and IgnoreComments matter to the parser: it advances one Read per
            // expected element, so whitespace or comment nodes between elements would otherwise
            // break the fixed sequence.
            XmlReaderSettings xmlSettings = new XmlReaderSettings();
            xmlSettings.ConformanceLevel = ConformanceLevel.Fragment;
            xmlSettings.IgnoreWhitespace = true;
            xmlSettings.IgnoreComments = true;

            XmlReader reader = null;
            string filename = null;
            Collection<WorkspaceItem> WorkspaceItems = new Collection<WorkspaceItem>();
            try
            {
                reader = XmlReader.Create(new System.IO.StringReader(xmlText), xmlSettings);
                // The project file name that comes back is not used here: this overload neither
                // closes nor opens a project, and it applies the workspace to the project that is
                // currently open.
                filename = this.OpenSession(reader, WorkspaceItems);
            }
            catch (Exception ex)
            {
                // The reader is only closed here on failure; on success the private OpenSession
                // closes it. BadFormatError is reported as a format error, other errors are
                // reported with their own message.
                if (reader != null)
                    reader.Close();

                if (ex is RegioApplicationException && ((RegioApplicationException)ex).Reason == ExceptionReason.BadFormatError)
                    GuiMessages.ShowError(StringTable.Get("Msg_BadSessionFileFormat", _Application.Project.FileName));
                else
                    GuiMessages.ShowError(ex.Message);
                return;
            }
            // An empty session leaves the current windows as they are, because Workspace is
            // assigned only when at least one item was read.
            if (WorkspaceItems.Count > 0)
            {
                WorkspaceItem[] tmp = new WorkspaceItem[WorkspaceItems.Count];
                WorkspaceItems.CopyTo(tmp, 0);
                this.Workspace = tmp;
            }
        }

        /// <summary>
        /// Opens a session from a xml file starting a new world and closing the project before
        /// </summary>
        /// <param name="filename">The relative or absolute path to the session file</param>
        public void OpenSession(string filename)
        {
            XmlReaderSettings xmlSettings = new XmlReaderSettings();
            xmlSettings.ConformanceLevel = ConformanceLevel.Fragment;
            xmlSettings.IgnoreWhitespace = true;
            xmlSettings.IgnoreComments = true;

            XmlReader reader = null;
            string returnedFilename = null;
            Collection<WorkspaceItem> WorkspaceItems = new Collection<WorkspaceItem>();
            try
            {
                // The file is opened by path, so a relative filename is resolved against the
                // process's current directory.
                reader = XmlReader.Create(filename, xmlSettings);
                returnedFilename = this.OpenSession(reader, WorkspaceItems);
            }
            catch (Exception ex)
            {
                if (reader != null)
                    reader.Close();

                if (ex is RegioApplicationException && ((RegioApplicationException)ex).Reason == ExceptionReason.BadFormatError)
                    GuiMessages.ShowError(StringTable.Get("Msg_BadSessionFileFormat", filename));
                else
                    GuiMessages.ShowError(ex.Message);
                return;
            }

            // The current project is closed only after the whole session has been parsed, so a bad
            // session file leaves it open.
            _Application.CloseProject();

            // An empty project file name in the session means no project is opened and no
            // workspace is applied, so the application is left with no project open.
            if (returnedFilename != "")
            {
                FileInfo file = new FileInfo(returnedFilename);
                // A missing project file is reported, and the session stops with the previous
                // project already closed.
                if (!file.Exists)
                {
                    GuiMessages.ShowError(StringTable.Get("Msg_FileNotFound", returnedFilename));
                    return;
                }

                // The workspace is applied only when OpenProject returns a project, because the
                // Workspace setter looks up every resource key in the open project.
                if (_Application.OpenProject(returnedFilename) != null)
                {
                    if (WorkspaceItems.Count > 0)
                    {
                        WorkspaceItem[] tmp = new WorkspaceItem[WorkspaceItems.Count];
                        WorkspaceItems.CopyTo(tmp, 0);
                        this.Workspace = tmp;
                    }
                }
            }

        }

        /// <summary>
        /// Expects the first node, the second as a REGIOGRAPH_DISTRICT_SESSION start element, then
        /// a SESSIONITEM with key PROJECTFILENAME, followed by any number of WORKSPACEITEM blocks,
        /// an optional closed-layout page list and optional plugin data. Element names are matched
        /// case-insensitively except in the closed-layout and plugin sections. It returns the value
        /// of the PROJECTFILENAME attribute, and any deviation throws BadFormatError.
        /// </summary>
        private string OpenSession(XmlReader reader, Collection<WorkspaceItem> WorkspaceItems)
        {
            //move to the first section
            if (!reader.Read())
                throw new RegioApplicationException(ExceptionReason.BadFormatError);

            // check openning key
            if (!reader.Read() ||
                reader.Name.ToUpper(CultureInfo.InvariantCulture) != "REGIOGRAPH_DISTRICT_SESSION"
                || !reader.IsStartElement())
                throw new RegioApplicationException(ExceptionReason.BadFormatError);


            // The project file name must be the first element inside the root; no other session
            // item is accepted before it.
            if (!reader.Read() ||
                reader.Name.ToUpper(CultureInfo.InvariantCulture) != "SESSIONITEM"
                || !reader.IsStartElement())
                throw new RegioApplicationException(ExceptionReason.BadFormatError);

            String returnedFileName;
            // filename of project    
            if (reader.GetAttribute("key").ToUpper(CultureInfo.InvariantCulture) == "PROJECTFILENAME")
            {
                returnedFileName = reader.GetAttribute("value");
            }
            else
                throw new RegioApplicationException(ExceptionReason.BadFormatError);


            // Nodes that match none of the three sections are skipped, so end elements and unknown
            // elements between the blocks do not stop the parse.
            while (reader.Read())
            {
                if (reader.Name.ToUpper(CultureInfo.InvariantCulture) == "WORKSPACEITEM" &&
                        reader.IsStartElement())
                {
                    // Each block needs exactly 17 WORKSPACEITEMMEMBER elements in this fixed
                    // order: RESOURCEKEY, WINDOWSTATE, WINDOWLOCATIONX, WINDOWLOCATIONY,
                    // WINDOWSIZEWIDTH, WINDOWSIZEHEIGHT, LAYOUTZOOM, LAYOUTZOOMTYPE,
                    // LAYOUTPOSITIONX, LAYOUTPOSITIONY, LAYERTABLETOPROW, ISACTIVE, ACTIVEMAPKEY,
                    // ISMAPMAXIMIZED, ACTIVEPAGEKEY, PLUGINDATA and PLUGINGUID. A missing, extra
                    // or reordered member throws BadFormatError. Numbers are parsed with the
                    // current culture, and values that do not parse throw their own exceptions,
                    // which the callers show by message.
                    WorkspaceItem item = new WorkspaceItem();

                    #region Workspaceitem Read Block
                    // resource key
                    if (reader.Read() &&
                            reader.Name.ToUpper(CultureInfo.InvariantCulture) == "WORKSPACEITEMMEMBER" &&
                            reader.IsStartElement() &&
                            reader.GetAttribute("key").ToUpper(CultureInfo.InvariantCulture) == "RESOURCEKEY")

                        item.ResourceKey = reader.GetAttribute("value");
                    else
                        throw new RegioApplicationException(ExceptionReason.BadFormatError);

                    // window state
                    if (reader.Read() &&
                            reader.Name.ToUpper(CultureInfo.InvariantCulture) == "WORKSPACEITEMMEMBER" &&
                            reader.IsStartElement() &&
                            reader.GetAttribute("key").ToUpper(CultureInfo.InvariantCulture) == "WINDOWSTATE")
                        item.WindowState = (FormWindowState)Enum.Parse(typeof(FormWindowState), reader.GetAttribute("value"));
                    else
                        throw new RegioApplicationException(ExceptionReason.BadFormatError);

                    //window location X
                    if (reader.Read() &&
                            reader.Name.ToUpper(CultureInfo.InvariantCulture) == "WORKSPACEITEMMEMBER" &&
                            reader.IsStartElement() &&
                            reader.GetAttribute("key").ToUpper(CultureInfo.InvariantCulture) == "WINDOWLOCATIONX")
                        item.WindowLocation.X = Int32.Parse(reader.GetAttribute("value"));
                    else
                        throw new RegioApplicationException(ExceptionReason.BadFormatError);

                    // window location Y
                    if (reader.Read() &&
                        reader.Name.ToUpper(CultureInfo.InvariantCulture) == "WORKSPACEITEMMEMBER" &&
                        reader.IsStartElement() &&
                        reader.GetAttribute("key").ToUpper(CultureInfo.InvariantCulture) == "WINDOWLOCATIONY")
                        item.WindowLocation.Y = Int32.Parse(reader.GetAttribute("value"));
                    else
                        throw new RegioApplicationException(ExceptionReason.BadFormatError);

                    //window size Width
                    if (reader.Read() &&
                        reader.Name.ToUpper(CultureInfo.InvariantCulture) == "WORKSPACEITEMMEMBER" &&
                        reader.IsStartElement() &&
                        reader.GetAttribute("key").ToUpper(CultureInfo.InvariantCulture) == "WINDOWSIZEWIDTH")
                        item.WindowSize.Width = Int32.Parse(reader.GetAttribute("value"));
                    else
                        throw new RegioApplicationException(ExceptionReason.BadFormatError);

                    // window size Height
                    if (reader.Read() &&
                        reader.Name.ToUpper(CultureInfo.InvariantCulture) == "WORKSPACEITEMMEMBER" &&
                        reader.IsStartElement() &&
                        reader.GetAttribute("key").ToUpper(CultureInfo.InvariantCulture) == "WINDOWSIZEHEIGHT")
                        item.WindowSize.Height = Int32.Parse(reader.GetAttribute("value"));
                    else
                        throw new RegioApplicationException(ExceptionReason.BadFormatError);


                    // layout zoom
                    if (reader.Read() &&
                        reader.Name.ToUpper(CultureInfo.InvariantCulture) == "WORKSPACEITEMMEMBER" &&
                        reader.IsStartElement() &&
                        reader.GetAttribute("key").ToUpper(CultureInfo.InvariantCulture) == "LAYOUTZOOM")

                        item.LayoutZoom = float.Parse(reader.GetAttribute("value"));
                    else
                        throw new RegioApplicationException(ExceptionReason.BadFormatError);

                    // layout zoomtype
                    if (reader.Read() &&
                        reader.Name.ToUpper(CultureInfo.InvariantCulture) == "WORKSPACEITEMMEMBER" &&
                        reader.IsStartElement() &&
                        reader.GetAttribute("key").ToUpper(CultureInfo.InvariantCulture) == "LAYOUTZOOMTYPE")
                        item.LayoutZoomType = int.Parse(reader.GetAttribute("value"));
                    else
                        throw new RegioApplicationException(ExceptionReason.BadFormatError);

                    //layout position X
                    if (reader.Read() &&
                        reader.Name.ToUpper(CultureInfo.InvariantCulture) == "WORKSPACEITEMMEMBER" &&
                        reader.IsStartElement() &&
                        reader.GetAttribute("key").ToUpper(CultureInfo.InvariantCulture) == "LAYOUTPOSITIONX")
                        item.LayoutPosition.X = Int32.Parse(reader.GetAttribute("value"));
                    else
                        throw new RegioApplicationException(ExceptionReason.BadFormatError);

                    //layout position Y
                    if (reader.Read() &&
                        reader.Name.ToUpper(CultureInfo.InvariantCulture) == "WORKSPACEITEMMEMBER" &&
                        reader.IsStartElement() &&
                        reader.GetAttribute("key").ToUpper(CultureInfo.InvariantCulture) == "LAYOUTPOSITIONY")
                        item.LayoutPosition.Y = Int32.Parse(reader.GetAttribute("value"));
                    else
                        throw new RegioApplicationException(ExceptionReason.BadFormatError);

                    // layer toprow
                    if (reader.Read() &&
                        reader.Name.ToUpper(CultureInfo.InvariantCulture) == "WORKSPACEITEMMEMBER" &&
                        reader.IsStartElement() &&
                        reader.GetAttribute("key").ToUpper(CultureInfo.InvariantCulture) == "LAYERTABLETOPROW")
                        item.LayerTableTopRow = Int32.Parse(reader.GetAttribute("value"));
                    else
                        throw new RegioApplicationException(ExceptionReason.BadFormatError);

                    // resource active
                    if (reader.Read() &&
                        reader.Name.ToUpper(CultureInfo.InvariantCulture) == "WORKSPACEITEMMEMBER" &&
                        reader.IsStartElement() &&
                        reader.GetAttribute("key").ToUpper(CultureInfo.InvariantCulture) == "ISACTIVE")
                        item.IsActive = bool.Parse(reader.GetAttribute("value"));
                    else
                        throw new RegioApplicationException(ExceptionReason.BadFormatError);

                    // active map
                    if (reader.Read() &&
                        reader.Name.ToUpper(CultureInfo.InvariantCulture) == "WORKSPACEITEMMEMBER" &&
                        reader.IsStartElement() &&
                        reader.GetAttribute("key").ToUpper(CultureInfo.InvariantCulture) == "ACTIVEMAPKEY")
                        item.ActiveMapKey = Int32.Parse(reader.GetAttribute("value"));
                    else
                        throw new RegioApplicationException(ExceptionReason.BadFormatError);

                    // maximized
                    if (reader.Read() &&
                        reader.Name.ToUpper(CultureInfo.InvariantCulture) == "WORKSPACEITEMMEMBER" &&
                        reader.IsStartElement() &&
                        reader.GetAttribute("key").ToUpper(CultureInfo.InvariantCulture) == "ISMAPMAXIMIZED")
                        item.IsMapMaximized = bool.Parse(reader.GetAttribute("value"));
                    else
                        throw new RegioApplicationException(ExceptionReason.BadFormatError);

                    // active page key
                    if (reader.Read() &&
                        reader.Name.ToUpper(CultureInfo.InvariantCulture) == "WORKSPACEITEMMEMBER" &&
                        reader.IsStartElement() &&
                        reader.GetAttribute("key").ToUpper(CultureInfo.InvariantCulture) == "ACTIVEPAGEKEY")
                        item.ActivePageKey = Int32.Parse(reader.GetAttribute("value"));
                    else
                        throw new RegioApplicationException(ExceptionReason.BadFormatError);

                    // pluginStream key
                    if (reader.Read() &&
                        reader.Name.ToUpper(CultureInfo.InvariantCulture) == "WORKSPACEITEMMEMBER" &&
                        reader.IsStartElement() &&
                        reader.GetAttribute("key").ToUpper(CultureInfo.InvariantCulture) == "PLUGINDATA")
                        item.PluginData = new System.IO.MemoryStream(Tools.DecodeBase64(reader.GetAttribute("value")));
                    else
                        throw new RegioApplicationException(ExceptionReason.BadFormatError);

                    // pluginGuid key
                    if (reader.Read() &&
                        reader.Name.ToUpper(CultureInfo.InvariantCulture) == "WORKSPACEITEMMEMBER" &&
                        reader.IsStartElement() &&
                        reader.GetAttribute("key").ToUpper(CultureInfo.InvariantCulture) == "PLUGINGUID")
                        item.PluginGuid = new Guid(reader.GetAttribute("value"));
                    else
                        throw new RegioApplicationException(ExceptionReason.BadFormatError);

                    // An item is added only after all 17 members were read, so a partial block
                    // never reaches the workspace.
                    WorkspaceItems.Add(item);
                    #endregion

                }

                // Unlike the other element names, this one and its LayoutAndPage children are
                // compared case-sensitively.
                if (reader.Name == "AktivePageKeysOfClosedLayouts" && reader.IsStartElement())
                {
                    // The dictionary is cleared only when the section is present, so a session
                    // without it keeps the page keys already in memory.
                    _closedLayoutPageKeys.Clear(); // clear before adding new pair-values
                    // Reading stops at the first node that is not a LayoutAndPage start element.
                    // Only the PluginSessionData check below then looks at that node before the
                    // outer Read moves past it.
                    while (reader.Read() && (reader.Name == "LayoutAndPage" && reader.IsStartElement()))
                    {
                        string layoutKey = reader.GetAttribute("LayoutKey");
                        string pageKey = reader.GetAttribute("ActivePageKey");
                        // Dictionary.Add throws on a duplicate layout key, and Int32.Parse throws
                        // on a page key that is not a number; either aborts the whole session
                        // load.
                        _closedLayoutPageKeys.Add(layoutKey, Int32.Parse(pageKey));
                    }
                }

                if (reader.Name == "PluginSessionData" && reader.IsStartElement())
                {
                    // The reader is handed over positioned on the PluginSessionData element, and
                    // the plugin manager reads the plugins' own session data from there.
                    GuiPluginManager.LoadSessionData(reader);
                }
            }

            // The reader is closed here on success; the public callers close it themselves only
            // when an exception escapes.
            reader.Close();
            return returnedFileName;
        }

        /// <summary>
        /// Saves the workspace to session file
        /// </summary>
        /// <param name="filename">The relative or absolute path to save the workspace to</param>
        public void SaveSession(string filename)
        {
            // The same four-space indented format is used for both the file and the StringBuilder
            // overloads, so both produce identical XML.
            XmlWriterSettings xmlSettings = new XmlWriterSettings();
            xmlSettings.Indent = true;
            xmlSettings.IndentChars = "    ";

            XmlWriter writer = null;
            WorkspaceItem[] workspace = this.Workspace;
            try
            {
                // XmlWriter.Create creates or overwrites the file at the given path.
                writer = XmlWriter.Create(filename, xmlSettings);
                this.SaveSession(writer);
            }
            catch
            {
                // On failure the writer is closed and the exception is rethrown to the caller.
                // Saving therefore reports nothing itself, unlike OpenSession, which shows its
                // errors in a message box.
                if (writer != null)
                    writer.Close();
                throw;
            }
        }
        /// <summary>
        /// Saves the workspace to StringBuilder
        /// </summary>
        public void SaveSession(StringBuilder builder)
        {
            XmlWriterSettings xmlSettings = new XmlWriterSettings();
            xmlSettings.Indent = true;
            xmlSettings.IndentChars = "    ";

            XmlWriter writer = null;
            try
            {
                // Writes the same session XML into the caller's StringBuilder; OpenSessionFromXml
                // reads that text back.
                writer = XmlWriter.Create(builder, xmlSettings);
                this.SaveSession(writer);
            }
            catch
            {
                // As with the file overload, the writer is closed on failure and the exception is
                // passed on to the caller.
                if (writer != null)
                    writer.Close();
                throw;
            }
        }
        #endregion

    }

    #endregion
}
