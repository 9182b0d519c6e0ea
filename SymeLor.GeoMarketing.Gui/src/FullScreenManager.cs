/*
 * Runs one map of the project in a borderless window that fills the main window's screen, and then
 * puts the main window back as it was. Show checks that some layout has a map and picks the first
 * map. beforeFullScreen then saves the loaded resources, the workspace, the quick info mode and
 * the context-menu tool visibilities, and hides the main window. Show builds the window with a
 * layout control, a toolbar, system buttons and a resize strip, and subscribes to application
 * events. Both CloseFullscreen and the window's FormClosing handler end in close(), which undoes
 * all of this through afterFullScreen and unsubscribes. All state is static, so at most one
 * session exists, and a non-null _frmFullScreen marks it.
 */
using System;
using System.Collections.Generic;
using SymeLor.GeoMarketing.Api;
using Infragistics.Win.UltraWinToolbars;
using System.Windows.Forms;
using System.Drawing;
using SymeLor.GeoMarketing.Gui.Presentations;
using SymeLor.GeoMarketing.RegioControls;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Infragistics.Win.UltraWinExplorerBar;

namespace SymeLor.GeoMarketing.Gui
{
    internal class FullScreenManager
    {
        #region variables

        // Window
        private static frmFullScreen _frmFullScreen = null;
        // shows close button and fullscreen controls at top right side of presentation
        private static FullScreenSystemButtonsControl _systemButtonsControl = null;
        // shows toolbar at top of presentation
        private static FullScreenToolbarContainerControl _toolbarContainerControl = null;
        // shows sidebar at left of presentation
        private static FullScreenSidebarContainerControl _sidebarContainerControl = null;
        // Contains maps
        private static LayoutControl _layoutControl = null;

        // Managment
        private static bool _formClosingHandlerEnabled = true;
        /// <summary>
        /// Holds the quick info mode that beforeFullScreen saves before switching it Off for the
        /// session; afterFullScreen writes it back.
        /// </summary>
        private static SymeLor.GeoMarketing.Api.QuickInfoMode _qmBeforeFullScreen;
        /// <summary>
        /// Holds the workspace that beforeFullScreen captures before it hides the session's
        /// resources; afterFullScreen assigns it back to restore the windows.
        /// </summary>
        private static SymeLor.GeoMarketing.Api.WorkspaceItem[] _wsBeforeFullScreen;
        /// <summary>
        /// While true, Handle_Gui_BeforeRefreshLayoutControlImage cancels every layout image
        /// refresh. close() and afterFullScreen raise it around steps that would otherwise redraw.
        /// </summary>
        private static bool _cancelLayoutRefresh = false;
        /// <summary>
        /// Holds serialized toolbar state carried from one session to the next. Show passes it to
        /// InitializeToolbar, close() replaces it with ResetToolbar's result, and it is cleared
        /// when the application quits.
        /// </summary>
        private static byte[] _toolbarData = null;
        /// <summary>
        /// Holds the thin strip on the sidebar's right edge; dragging it changes _sidebarWidth.
        /// </summary>
        private static Panel _sidebarResizePanel = null;
        /// <summary>
        /// Sidebar width in pixels, starting at 200. Each MouseUp on the resize strip adds the
        /// distance the strip moved.
        /// </summary>
        private static int _sidebarWidth = 200;
        private static bool _isMapControlVisible = false;
        private static bool _isOverviewVisible = false;
        private static bool _isProjectExplorerVisible = false;
        private static bool _isTemplateExplorerVisible = false;
        /// <summary>
        /// Holds the visibility that each of the eleven hidden context-menu tools had before full
        /// screen, in the fixed order used by setFullScreenContextMenues and
        /// resetFullScreenContextMenues. Both methods must use the same index for each tool, or the
        /// wrong tool gets another tool's state back.
        /// </summary>
        private static bool[] _toolVisibilities = null;
        /// <summary>
        /// Holds the project explorer's double-click open setting, saved in
        /// setFullScreenContextMenues and restored in resetFullScreenContextMenues.
        /// </summary>
        private static bool _projectExplorerThrowsOpenEvent = true;
        /// <summary>
        /// Drag state: set in MouseDown, checked in MouseMove and cleared in MouseUp. Movement is
        /// ignored while it is false.
        /// </summary>
        private static bool _mouseClickOnResizePanel = false;
        /// <summary>
        /// Holds the pointer position in screen coordinates, because the strip moves under the
        /// pointer during a drag and client coordinates would shift with it.
        /// </summary>
        private static Point _mousePositionAtResizeStart = Point.Empty;
        private static int _resizePanelLeftAtResizeStart = 0;
        private static Collection<string> _loadedResourceKeys = new Collection<string>();

        // Information browser
        private static Form _frmInfoBrowser = null;
        /// <summary>
        /// Hold the main form's info browser's parent, dock style and z-order index from before it
        /// moved into the tool window. beforeCloseInfoBrowserForm uses them to put it back in the
        /// same place.
        /// </summary>
        private static Control _infoBrowserParent = null;
        private static DockStyle _infoBrowserDock = DockStyle.None;
        private static int _infoBrowserChildIndex = 0;
        #endregion        

        /// <summary>
        /// This shall initialize and show the fullscreene view  of the presentation
        /// </summary>
        public static void Show()
        {
            // Allows only one session: a second call while the window exists does nothing.
            if (_frmFullScreen != null)
            {
                return;
            }

            // projectHasMaps closes every layout it opens, so it runs before beforeFullScreen
            // loads all layouts for the session.
            if (!projectHasMaps())
            {
                MessageBox.Show(GuiManager.StringTable.Get("Fullscreen_NoMaps"));
                return;
            }

            // Definition of layoutControl
            // get activated map
            // ActivatedMap can only be null if its initialized before it has created actual fullscreen window.
            Api.Map map = getInitialMap();
            // Returns before any state is changed when there is neither an activated map nor a map
            // on the active page.
            if (map == null)
                return;

            // Must come before the window is built: it records and hides the current workspace,
            // which close() later restores through afterFullScreen.
            beforeFullScreen();


            // Build controls of fullscreen
            // Build Window
            _frmFullScreen = new frmFullScreen();
            // Kept hidden until Show(owner) at the end, so the window is never seen half built.
            _frmFullScreen.Visible = false;
            // Makes the window maximized, not topmost, shown in the taskbar with the main window's
            // title and icon, and without a border, so that it stands in for the hidden main
            // window.
            _frmFullScreen.WindowState = FormWindowState.Maximized;
            _frmFullScreen.TopMost = false;
            _frmFullScreen.ShowInTaskbar = true;
            _frmFullScreen.Text = GuiComponentAccessor.Instance.MdiParent.Text;
            _frmFullScreen.Icon = GuiComponentAccessor.Instance.MdiParent.Icon;
            _frmFullScreen.FormBorderStyle = FormBorderStyle.None;
            // Mono leaves maximizing to the window manager (none under Xvfb; with one, only after
            // the controls were laid out), so the borderless window takes the bounds of the main
            // window's screen itself before it is shown.
            _frmFullScreen.StartPosition = FormStartPosition.Manual;
            _frmFullScreen.Bounds = Screen.FromControl(GuiComponentAccessor.Instance.MdiParent).Bounds;
            // Covers closes that CloseFullscreen did not start; CloseFullscreen switches this
            // handler off through _formClosingHandlerEnabled.
            _frmFullScreen.FormClosing += new FormClosingEventHandler(Handle_frmFullScreen_FormClosing);

            // Build containers
            _layoutControl = new LayoutControl();
            _layoutControl.Dock = DockStyle.Fill;
            // Clicking selects a map. Double-click maximizing is off, so the shown map changes
            // only through SetMaximizedMap, here and in MapSelected.
            _layoutControl.ClickType = Api.LayoutClickType.MapSelect;
            _layoutControl.DoubleClickMaximizeMapAllowed = false;
            _layoutControl.SetMaximizedMap(map, false);

            _toolbarContainerControl = new FullScreenToolbarContainerControl();
            // Restores the toolbar state left by the previous session; _toolbarData is null on the
            // first session or after the application quit.
            _toolbarContainerControl.InitializeToolbar(_toolbarData, map);

            _systemButtonsControl = new FullScreenSystemButtonsControl();
            
            _sidebarContainerControl = new FullScreenSidebarContainerControl();
            initSidebar();

            // Wires the strip's mouse events into a drag: MouseDown starts it, MouseMove moves the
            // strip within limits, and MouseUp applies the new width to the sidebar.
            _sidebarResizePanel = new Panel();
            _sidebarResizePanel.BorderStyle = BorderStyle.None;
            _sidebarResizePanel.Cursor = Cursors.VSplit;
            _sidebarResizePanel.MouseDown += new MouseEventHandler(Handle_sidebarResizePanel_MouseDown);
            _sidebarResizePanel.MouseMove += new MouseEventHandler(Handle_sidebarResizePanel_MouseMove);
            _sidebarResizePanel.MouseUp += new MouseEventHandler(Handle_sidebarResizePanel_MouseUp);

            // Add controls to form
            _frmFullScreen.Controls.AddRange(new Control[] { _systemButtonsControl, _layoutControl,_toolbarContainerControl,_sidebarResizePanel});

            // Set some default values
            _sidebarResizePanel.Visible = false;

            _systemButtonsControl.Expanded = false;

            // -----------------------------------------
            // Detach more components
            GuiManager.Instance.MainForm.DetachDockableControlFromDockablePane(DockableComponent.ProjectExplorer);
            // -----------------------------------------

            GuiComponentAccessor.Instance.BeforeRefreshLayoutControlImage += new GuiComponentAccessor.BeforeRefreshLayoutControlImageHandler(Handle_Gui_BeforeRefreshLayoutControlImage);
            // Each subscription here has a matching removal in close(). Removing with a new
            // delegate works because delegates for the same static method compare equal. Without
            // the removal, the next session would handle each event twice.
            GuiManager.RegioApplication.ProjectContentChanged += new ProjectContentChangedHandler(Handle_RegioApplication_ProjectContentChanged);
            GuiManager.RegioApplication.ApplicationQuitted += new DefaultHandler(Handle_RegioApplication_ApplicationQuitted);
            GuiManager.RegioApplication.AfterUndo += new UndoRedoHandler(Handle_RegioApplication_AfterUndo);
            GuiManager.RegioApplication.BeforeCloseProject += new DefaultCancelHandler(Handle_RegioApplication_BeforeCloseProject);
            
            // Shows the window owned by the MDI parent and then registers the layout control as
            // ExternalActiveLayoutControl for the session; close() sets it back to null.
            _frmFullScreen.Show(GuiManager.Instance.MdiParent);
            GuiComponentAccessor.Instance.ExternalActiveLayoutControl = _layoutControl;
            setVisibilityOfSidebarElements();
        }

        /// <summary>
        /// Returns null outside a session, because close() clears _layoutControl.
        /// </summary>
        public static Api.Map ActiveMap
        {
            get
            {
                if (_layoutControl == null)
                    return null;
                return _layoutControl.ActiveMap;
            }
        }

        /// <summary>
        /// Clientsize of fullscreen window that only contains presentations. TITLE IS NOT INCLUDED
        /// </summary>
        public static Size WindowSize
        {
            get
            {
                // Valid only during a session; _frmFullScreen is null otherwise.
                return _frmFullScreen.ClientSize;
            }
        }

        /// <summary>
        /// Store toolbardata for current fullscreen session.
        /// Is called by FullScreenToolbarContainerControl after presentation has loaded.
        /// Update is necessary for shortcuts of next action.
        /// </summary>
        /// <param name="bytes"></param>
        public static void SetToolbarData(byte[] bytes)
        {
            _toolbarData = bytes;
        }

        /// <summary>
        /// Used by MoreOptionsControl to determine fullscreen toolbars.
        /// </summary>
        /// <returns></returns>
        public static byte[] GetToolbarData()
        {
            return _toolbarData;
        }

        // if fullscreen shall be closed
        public static void CloseFullscreen(bool askSave)
        {
            // When askSave is true, ContinueClosingIfDirty can return false, and then nothing is
            // changed and the session goes on.
            bool close = true;
            if (askSave)
            {
                close = GuiManager.Instance.ContinueClosingIfDirty(null, _loadedResourceKeys);
            }
            if (close)
            {
                FullScreenManager._frmFullScreen.Visible = false;
                FullScreenManager.close();
                // Switches the FormClosing handler off so that the Close() below neither asks
                // about saving again nor runs close() a second time. It is switched back on
                // afterwards for the next session.
                FullScreenManager._formClosingHandlerEnabled = false;
                FullScreenManager._frmFullScreen.Close();
                FullScreenManager._frmFullScreen.Dispose();
                // Clearing the reference makes IsFullScreenActive false and lets a later Show
                // build a new window.
                FullScreenManager._frmFullScreen = null;
                FullScreenManager._formClosingHandlerEnabled = true;
                GuiManager.Instance.MainForm.PresentationsControl.UpdateSettings();
                Application.DoEvents(); // Damit die Bitmapvorschau aktualisiert wird
            }
        }

        /// <summary>
        /// delegate method for closing fullscreen modus
        /// </summary>
        public static void CloseButtonClicked()
        {
            CloseFullscreen(true);
        }

        /// <summary>
        /// Called when user selects map out of map dropdown.
        /// </summary>
        /// <param name="map"></param>
        public static void MapSelected(Api.Map map)
        {
            // Requires a session; _layoutControl is null otherwise.
            _layoutControl.SetMaximizedMap(map, false);
        }

        /// <summary>
        /// Places the sidebar below the toolbar at _sidebarWidth, filling the rest of the window's
        /// height. The resize strip is 5 pixels wide and overlaps the sidebar's last 2 pixels.
        /// Example: with a toolbar height of 60, a client height of 1000 and a width of 200, the
        /// sidebar is at (0,60) with size 200x940 and the strip is at x 198.
        /// </summary>
        public static void ToolbarSizeChanged()
        {
            _sidebarContainerControl.Location = new Point(0, _toolbarContainerControl.Height);
            _sidebarContainerControl.Size = new Size(_sidebarWidth, WindowSize.Height - _toolbarContainerControl.Height);
            _sidebarResizePanel.Location = new Point(_sidebarContainerControl.Right - 2, _sidebarContainerControl.Top);
            _sidebarResizePanel.Size = new Size(5, _sidebarContainerControl.Height);
        }

        /// <summary>
        /// Is for corresponding controls menu.
        /// Sets and arranges presentation controls.
        /// </summary>
        public static void ArrangeControls()
        {
            // Right-aligns the system buttons and stretches the toolbar up to them, with the height
            // of the top-docked toolbars, so that the buttons do not cover the toolbar's overflow.
            _systemButtonsControl.Location = new Point(WindowSize.Width - _systemButtonsControl.ClientSize.Width, 0);
            _toolbarContainerControl.ClientSize = new Size(WindowSize.Width - _systemButtonsControl.Width, _toolbarContainerControl.ToolbarsManager.GetDockHeight(DockedPosition.Top));
        }

        public static void BeforeActivateApplication()
        {
            if (_frmFullScreen != null)
            {
                _frmFullScreen.BeforeActivateApplication();
            }
        }

        public static void AfterActivateApplication()
        {
            if (_frmFullScreen != null)
            {
                _frmFullScreen.AfterActivateApplication();
            }
        }

        public static void ApplicationActivated()
        {

            if (_frmFullScreen != null)
            {
                // Maximizes the window again when the application is activated and re-arranges its
                // controls for the current client size.
                _frmFullScreen.WindowState = FormWindowState.Maximized;
                ArrangeControls();
            }
        }

        public static bool IsFullScreenActive
        {
            get
            {
                return _frmFullScreen != null;
            }
        }

        /// <summary>
        /// Determines whether the shortcut of the given tool may be processed in fullscreen.
        /// </summary>
        /// <param name="toolKey"></param>
        /// <returns></returns>
        public static bool CanProcessShortcut(string toolKey)
        {
            // Lists the tool keys whose shortcuts still work in full screen; any other key returns
            // false. Matching is exact and case sensitive, and toolKey must not be null.
            if (toolKey.Equals("FileSaveAll")) return true;
            if (toolKey.Equals("EditUndo")) return true;
            if (toolKey.Equals("EditRedo")) return true;
            if (toolKey.Equals("EditSelect")) return true;
            if (toolKey.Equals("EditSelect1")) return true;
            if (toolKey.Equals("EditSelectAll")) return true;
            if (toolKey.Equals("EditSelectReset")) return true;
            if (toolKey.Equals("EditSelectReverse")) return true;
            if (toolKey.Equals("EditSelectedToTop")) return true;
            if (toolKey.Equals("MapSectionZoom")) return true;
            if (toolKey.Equals("MapSectionZoomBack")) return true;
            if (toolKey.Equals("MapSectionFitSelectedMapElements")) return true;
            if (toolKey.Equals("MapSectionFitSelected")) return true;
            if (toolKey.Equals("MapSectionFitAll")) return true;
            if (toolKey.Equals("MapInfosByClick")) return true;
            return false;
        }

        #region event handler - Gui
        // If layout control refreshes maps while redesigning layout
        private static void Handle_Gui_BeforeRefreshLayoutControlImage(SymeLor.GeoMarketing.RegioControls.LayoutControl layoutControl, System.ComponentModel.CancelEventArgs e)
        {
            // Ignores which layout control is asking, so while the flag is set the image refresh
            // of every layout control is cancelled.
            e.Cancel = _cancelLayoutRefresh;
        }
        #endregion

        #region event handler - RegioApplication
        // Applications closes existing
        private static void Handle_RegioApplication_ApplicationQuitted()
        {
            // Drops the saved toolbar state so that no later Show restores it.
            _toolbarData = null;
        }

        // Layout is reloaded after design is changed
        private static void Handle_RegioApplication_ProjectContentChanged(string[] NewResourceKeys, string[] DeletedResourceKeys)
        {
            // Actually only new resource keys can contain maps which belong to actual
            // fullscreen visualisation.

            foreach (string key in NewResourceKeys)
            {
                // Loads only the layouts among the new keys, so their maps become available;
                // deleted keys are not looked at.
                Api.ProjectResource resource = GuiManager.RegioApplication.Project.GetResource(key);
                if (resource is Api.Layout)
                {
                    GuiManager.RegioApplication.Project.LoadResource(resource);
                }
            }

            // Runs after the loading so that the map dropdown can reflect the newly loaded
            // layouts.
            _toolbarContainerControl.UpdateMapSelectionCombo();
        }

        private static void Handle_RegioApplication_AfterUndo(Api.ProjectResource resource, string UndoRedoCode)
        {
            // Acts only during a session. When an undo leaves no map maximized, full screen ends
            // without the save prompt.
            if (_layoutControl != null && _layoutControl.MaximizedMap == null)
            {
                // Closing of fullscreen is suppressed because data would be lost
                FullScreenManager.CloseFullscreen(false);
            }
        }

        private static void Handle_RegioApplication_BeforeCloseProject(CancelEventArgs e)
        {
            // The maps shown belong to the project, so full screen ends before it closes, without
            // asking: closing the project asks about saving itself.
            FullScreenManager.CloseFullscreen(false);
        }
        #endregion

        #region event handler - form
        // If form closes
        // If form closing is enabled interrupt closing.
        // Closes all mdi child windows of RegioGraph
        private static void Handle_frmFullScreen_FormClosing(Object sender, FormClosingEventArgs e)
        {
            // Starts from no cancel, so the close proceeds when the handler is switched off during
            // CloseFullscreen's own Close().
            e.Cancel = false;
            if (!_formClosingHandlerEnabled) { return; }

            // Handles a close that did not come through CloseFullscreen with the same save prompt.
            // If the user continues, close() restores the main window and the reference is
            // cleared; otherwise the close is cancelled and the session stays.
            if (GuiManager.Instance.ContinueClosingIfDirty(null, _loadedResourceKeys))
            {
                FullScreenManager.close();
                _frmFullScreen = null;
                e.Cancel = false;
                return;
            }
            else
            {
                e.Cancel = true;
                return;
            }
        }

        // START - Resize of sidebar
        private static void Handle_sidebarResizePanel_MouseDown(Object sender, MouseEventArgs e)
        {
            // Tints the strip half-transparent gray while dragging; MouseUp sets it back to the
            // control color.
            _sidebarResizePanel.BackColor = Color.FromArgb(100, Color.Gray);
            _mousePositionAtResizeStart = _sidebarResizePanel.PointToScreen(e.Location);
            _resizePanelLeftAtResizeStart = _sidebarResizePanel.Left;
            _mouseClickOnResizePanel = true;
        }

        // MOVING resize
        private static void Handle_sidebarResizePanel_MouseMove(Object sender, MouseEventArgs e)
        {
            if (_mouseClickOnResizePanel)
            {
                Point mousePosition = _sidebarResizePanel.PointToScreen(e.Location);
                int xDelta = mousePosition.X - _mousePositionAtResizeStart.X;
                int newResizeLeft = _resizePanelLeftAtResizeStart + xDelta;
                // Moves the strip only while its left edge stays above 20 and below 70% of the
                // client width, rounded; outside that range it keeps its last position. Example:
                // with a width of 1000 the limit is 700, so a strip starting at 198 and dragged by
                // +600, to 798, stays where it was.
                if (newResizeLeft > 20)
                {
                    if (newResizeLeft < (Math.Round(_frmFullScreen.ClientSize.Width * 0.7)))
                    {
                        _sidebarResizePanel.Location = new Point(_resizePanelLeftAtResizeStart + xDelta, _sidebarResizePanel.Location.Y);
                    }
                    else
                    {
                        // Is to wide
                    }
                }
                else
                {
                    // Is to small
                }
            }
        }

        // END - resize
        private static void Handle_sidebarResizePanel_MouseUp(Object sender, MouseEventArgs e)
        {
            Point mousePosition = _sidebarResizePanel.PointToScreen(e.Location);
            // Changes the width by how far the strip actually moved, not by how far the pointer
            // moved, so the MouseMove limits also bound the width. Example: a strip moved from 198
            // to 298 turns a width of 200 into 300.
            int xDelta = _sidebarResizePanel.Location.X - _resizePanelLeftAtResizeStart;
            _sidebarWidth += xDelta;

            // Changes only the width; the strip already sits 2 pixels left of the new right edge,
            // the same offset ToolbarSizeChanged uses.
            _sidebarContainerControl.Size = new Size(_sidebarWidth, _sidebarContainerControl.Height);
            _sidebarResizePanel.BackColor = SystemColors.Control;

            // Resets the drag state so that MouseMove ignores motion until the next MouseDown.
            _mousePositionAtResizeStart = Point.Empty;
            _resizePanelLeftAtResizeStart = 0;
            _mouseClickOnResizePanel = false;
        }

        // Information browser complete select form
        private static void Handle_frmInfoBrowser_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Returns the info browser to the main form whenever the tool window closes.
            beforeCloseInfoBrowserForm();
        }

        /// <summary>
        /// Presentation can only be shown in full screen if project contains
        /// at least one map.
        /// </summary>
        /// <returns></returns>
        private static bool projectHasMaps()
        {
            // project has at least one presentation
            // otherwise function would not be called

            bool layoutsAvailable = false;
            // Loads each layout only to read AllMaps and then closes it again. The loop stops at
            // the first layout with a map, and with no layouts the result is false.
            foreach (Api.Layout layout in GuiManager.RegioApplication.Project.Layouts)
            {
                GuiManager.RegioApplication.Project.LoadResource(layout);
                if (layout.AllMaps.Length != 0)
                {
                    layoutsAvailable = true;
                }
                GuiManager.RegioApplication.Project.CloseResource(layout);
                if (layoutsAvailable) break;
            }

            return layoutsAvailable;
        }

        /// <summary>
        /// Can only be called if a presentation with a map exists.
        /// This will search for the initial map that shall be shown in fullscreen.
        /// 
        /// Active map can not be used because fullscreen will be initialized
        /// after opening it. Is there no presentation open or none has focus
        /// the active map will throw a null reference exception.
        /// </summary>
        /// <returns>The first map of active presentation</returns>
        private static Api.Map getInitialMap()
        {
            Api.Map map;
            LayoutControl layoutControl;
            // Prefers the activated map; otherwise it uses the first map of the activated layout
            // control's active page, and returns null at the first missing step.
            map = GuiComponentAccessor.Instance.ActivatedMap;
            if (map != null)
                return map;

            // The cast requires ActivatedLayoutControl to be a LayoutControl or null; any other
            // type throws.
            layoutControl = (LayoutControl)GuiComponentAccessor.Instance.ActivatedLayoutControl;
            if (layoutControl == null)
                return null;
            if (layoutControl.ActivePage == null)
                return null;
            if (layoutControl.ActivePage.Maps == null)
                return null;
            if (layoutControl.ActivePage.Maps.Length == 0)
                return null;

            return layoutControl.ActivePage.Maps[0];
        }

        /// <summary>
        /// Cleans fullscreen up. Removes all controls, deactivates all event handlers. Dispose LayoutControl.
        /// </summary>
        private static void close()
        {
            // Cancels refreshes while the layout control is hidden and its maximized map reset, so
            // that this step draws nothing.
            _cancelLayoutRefresh = true;
            _layoutControl.Visible = false;
            _layoutControl.ResetMaximizedMap();
            _cancelLayoutRefresh = false;
            GuiComponentAccessor.Instance.ExternalActiveLayoutControl = null;

            resetSidebar();
            _toolbarData = null;
            // Keeps ResetToolbar's return value as the toolbar state for the next Show.
            _toolbarData = _toolbarContainerControl.ResetToolbar();
            // Brings back the main window, the workspace, the quick info mode and the menus, and
            // closes every project layout that beforeFullScreen loaded.
            afterFullScreen();

            // Removes each subscription made in Show.
            GuiComponentAccessor.Instance.BeforeRefreshLayoutControlImage -= new GuiComponentAccessor.BeforeRefreshLayoutControlImageHandler(Handle_Gui_BeforeRefreshLayoutControlImage);
            GuiManager.RegioApplication.ApplicationQuitted -= new DefaultHandler(Handle_RegioApplication_ApplicationQuitted);
            GuiManager.RegioApplication.ProjectContentChanged -= new ProjectContentChangedHandler(Handle_RegioApplication_ProjectContentChanged);
            GuiManager.RegioApplication.AfterUndo -= new UndoRedoHandler(Handle_RegioApplication_AfterUndo);
            GuiManager.RegioApplication.BeforeCloseProject -= new DefaultCancelHandler(Handle_RegioApplication_BeforeCloseProject);

            _systemButtonsControl.Dispose();
            _layoutControl.Dispose();
            _layoutControl = null;

            resetVisibilityOfSidebarElements();

            // Reset infobrowser
            if (IsInfoBrowserVisible)
            {
                IsInfoBrowserVisible = false;
            }

            // Returns the project explorer that Show detached from its dock pane.
            GuiManager.Instance.MainForm.AttachDockableControlToDockablePane(DockableComponent.ProjectExplorer);
        }

        /// <summary>
        /// Remembers currently loaded resources (needed to restore after fullscreen mode)
        /// Unloads all loaded presentations.
        /// 
        /// Closes all plugin window
        /// Closes main form
        /// 
        /// Mocks intrinsic context menues
        /// </summary>
        private static void beforeFullScreen()
        {
            // Stores the keys of the resources loaded now, before the loop below loads every
            // layout, so the list shows the state from before the session.
            Collection<SymeLor.GeoMarketing.Api.ProjectResource> loadedResources = GuiManager.RegioApplication.Project.GetLoadedResources();
            
            // Resources have to be compared by file
            _loadedResourceKeys.Clear();
            foreach (SymeLor.GeoMarketing.Api.ProjectResource resource in loadedResources)
            {
                _loadedResourceKeys.Add(resource.Key);
            }

            // Loads every layout for the session; afterFullScreen closes them all again.
            foreach (SymeLor.GeoMarketing.Api.Layout layout in GuiManager.RegioApplication.Project.Layouts)
            {
                GuiManager.RegioApplication.Project.LoadResource(layout);
            }
            _wsBeforeFullScreen = GuiComponentAccessor.Instance.Workspace;

            foreach (SymeLor.GeoMarketing.Api.WorkspaceItem wsi in GuiComponentAccessor.Instance.Workspace)
            {
                // Hides items without a plugin id, which are project resources. Plugin MDI
                // children are closed so that they wait for the workspace to be restored, and
                // other plugin items are left as they are.
                if (wsi.PluginGuid == Guid.Empty)
                {
                    SymeLor.GeoMarketing.Api.ProjectResource resource = GuiComponentAccessor.Instance.RegioApplication.Project.GetResource(wsi.ResourceKey);
                    GuiComponentAccessor.Instance.SetResourceVisible(resource, false);
                }
                else if (wsi.Form is frmPluginMdiChild)
                {
                    (wsi.Form as frmPluginMdiChild).CloseAndWaitForRestoreWorkspace();
                }
            }

            // if main window is accessed after sidebar has been collapsed an error is thrown.
            // gain access after all other operations are finished.
            GuiComponentAccessor.Instance.SetMainWindowVisible(false);

            // Prevents auto info windows when clicking on map
            _qmBeforeFullScreen = GuiManager.RegioApplication.Settings.QuickInfoMode;
            GuiManager.RegioApplication.Settings.QuickInfoMode = SymeLor.GeoMarketing.Api.QuickInfoMode.Off;
            setFullScreenContextMenues();
        }

        private static void afterFullScreen()
        {
            // Cancels refreshes while the main window, workspace and layouts are restored, and
            // switches them back on before each visible layout is refreshed once.
            _cancelLayoutRefresh = true;
            try
            {
                GuiComponentAccessor.Instance.SetMainWindowVisible(true);
                GuiComponentAccessor.Instance.Workspace = _wsBeforeFullScreen;
                foreach (SymeLor.GeoMarketing.Api.Layout layout in GuiManager.RegioApplication.Project.Layouts)
                {
                    GuiManager.RegioApplication.Project.CloseResource(layout);
                }

                GuiManager.RegioApplication.Settings.QuickInfoMode = _qmBeforeFullScreen;

                _cancelLayoutRefresh = false;

                SymeLor.GeoMarketing.Api.ProjectResource[] resources = GuiComponentAccessor.Instance.GetVisibleResources();
                foreach (SymeLor.GeoMarketing.Api.ProjectResource resource in resources)
                {
                    if (resource is SymeLor.GeoMarketing.Api.Layout && GuiComponentAccessor.Instance.IsResourceVisible(resource))
                    {
                        LayoutControl layoutControl = (LayoutControl)GuiComponentAccessor.Instance.GetLayoutControl(resource as SymeLor.GeoMarketing.Api.Layout);
                        if (layoutControl != null)
                        {
                            layoutControl.RefreshLayout();
                        }
                    }
                }
                resetFullScreenContextMenues();
            }
            catch (Exception)
            {
            }
            finally
            {
                // Switches refreshes back on even if a restore step threw.
                _cancelLayoutRefresh = false;
            }
        }

        private static void setFullScreenContextMenues()
        {
            // Holds eleven slots, one for each tool hidden below. Each tool's visibility is
            // recorded just before it is hidden, so resetFullScreenContextMenues can restore the
            // exact prior state.
            _toolVisibilities = new bool[11];
            IntrinsicMenuController imc;

            imc = GuiComponentAccessor.Instance.GetIntrinsicMenuController(MenuContainerType.MapControl);
            imc.BeginUpdate();
                _toolVisibilities[0] = imc.IsToolVisible("OpenTable");
                imc.SetToolVisible("OpenTable", false);
            imc.EndUpdate();

            imc = GuiComponentAccessor.Instance.GetIntrinsicMenuController(MenuContainerType.ProjectExplorer);
            imc.BeginUpdate();
                _toolVisibilities[1] = imc.IsToolVisible("OpenLayout");
                imc.SetToolVisible("OpenLayout", false);

                _toolVisibilities[2] = imc.IsToolVisible("NewLayout");
                imc.SetToolVisible("NewLayout", false);

                _toolVisibilities[3] = imc.IsToolVisible("SaveLayoutAsTemplate");
                imc.SetToolVisible("SaveLayoutAsTemplate", false);

                _toolVisibilities[4] = imc.IsToolVisible("SaveLayoutAsDefaultTemplate");
                imc.SetToolVisible("SaveLayoutAsDefaultTemplate", false);

                _toolVisibilities[5] = imc.IsToolVisible("ImportLayoutFromTemplate");
                imc.SetToolVisible("ImportLayoutFromTemplate", false);

                _toolVisibilities[6] = imc.IsToolVisible("OpenLayer");
                imc.SetToolVisible("OpenLayer", false);

                _toolVisibilities[7] = imc.IsToolVisible("OpenLayerDesign");
                imc.SetToolVisible("OpenLayerDesign", false);
            imc.EndUpdate();

            imc = GuiComponentAccessor.Instance.GetIntrinsicMenuController(MenuContainerType.Layout);
            imc.BeginUpdate();
                _toolVisibilities[8] = imc.IsToolVisible("ShowTable");
                imc.SetToolVisible("ShowTable", false);

                _toolVisibilities[9] = imc.IsToolVisible("LayoutMode");
                imc.SetToolVisible("LayoutMode", false);

                _toolVisibilities[10] = imc.IsToolVisible("Hyperlink");
                imc.SetToolVisible("Hyperlink", false);
            imc.EndUpdate();

            // Stops a double-click in the project explorer from raising the open event during the
            // session.
            _projectExplorerThrowsOpenEvent = GuiManager.Instance.MainForm.ProjectExplorer.ThrowOpenEventOnDoubleClick;
            GuiManager.Instance.MainForm.ProjectExplorer.ThrowOpenEventOnDoubleClick = false;
        }

        /// <summary>
        /// Reads _toolVisibilities, so it must run only after setFullScreenContextMenues has filled
        /// it; the array is null before the first session.
        /// </summary>
        private static void resetFullScreenContextMenues()
        {
            IntrinsicMenuController imc;
            imc = GuiComponentAccessor.Instance.GetIntrinsicMenuController(MenuContainerType.MapControl);
            imc.BeginUpdate();
                imc.SetToolVisible("OpenTable",_toolVisibilities[0]);
            imc.EndUpdate();

            imc = GuiComponentAccessor.Instance.GetIntrinsicMenuController(MenuContainerType.ProjectExplorer);
            imc.BeginUpdate();
                imc.SetToolVisible("OpenLayout",_toolVisibilities[1]);

                imc.SetToolVisible("NewLayout",_toolVisibilities[2]);

                imc.SetToolVisible("SaveLayoutAsTemplate",_toolVisibilities[3]);

                imc.SetToolVisible("SaveLayoutAsDefaultTemplate",_toolVisibilities[4]);

                imc.SetToolVisible("ImportLayoutFromTemplate",_toolVisibilities[5]);

                imc.SetToolVisible("OpenLayer",_toolVisibilities[6]);

                imc.SetToolVisible("OpenLayerDesign",_toolVisibilities[7]);
            imc.EndUpdate();

            imc = GuiComponentAccessor.Instance.GetIntrinsicMenuController(MenuContainerType.Layout);
            imc.BeginUpdate();
                imc.SetToolVisible("ShowTable",_toolVisibilities[8]);

                imc.SetToolVisible("LayoutMode",_toolVisibilities[9]);

                imc.SetToolVisible("Hyperlink",_toolVisibilities[10]);
            imc.EndUpdate();

            GuiManager.Instance.MainForm.ProjectExplorer.ThrowOpenEventOnDoubleClick = _projectExplorerThrowsOpenEvent;
        }

        // Is called by MoreOptionsControl
        public static bool IsInfoBrowserVisible
        {
            get
            {
                // True only while the tool window exists and is shown.
                return (_frmInfoBrowser != null) && (_frmInfoBrowser.Visible);
            }
            set
            {
                // Only access from MoreOptionsControl.cs
                if (!value)
                {
                    if (_frmInfoBrowser != null)
                    {
                        _frmInfoBrowser.Hide();
                    }
                }
                else
                {
                    // On first use, showing builds the tool window and moves the info browser into
                    // it; a hidden window is shown again as it is. The window is owned by the
                    // full-screen window.
                    if (_frmInfoBrowser == null || !_frmInfoBrowser.Visible)
                    {
                        beforeShowInfoBrowserForm();
                        _frmInfoBrowser.Show(_frmFullScreen);
                    }
                }
            }
        }

        // Is called by MenuControl
        public static void ShowPresentationWindow()
        {
            // Requires a session; _toolbarContainerControl is only built in Show.
            _toolbarContainerControl.ShowPresentationWindow();
        }

        // Open presentation window on used other settings tab.
        public static void ShowProperties()
        {
            if (_frmFullScreen == null)
            {
                return;
            }
            _toolbarContainerControl.ShowPresentationWindow(OtherSettingsTabPath.MapLayer);
        }

        private static void initSidebar()
        {
        }

        private static void resetSidebar()
        {

        }

        private static void setVisibilityOfSidebarElements()
        {
        }

        private static void resetVisibilityOfSidebarElements()
        {
        }

        // Start - Information browser complete selection (Input switch)
        private static void beforeShowInfoBrowserForm()
        {
            // Initialize and show if form does not exist
            if (_frmInfoBrowser == null)
            {
                // The main form's info browser is moved into this tool window. A control has only
                // one parent, so it leaves the main form until beforeCloseInfoBrowserForm returns
                // it.
                _frmInfoBrowser = new Form();
                _frmInfoBrowser.FormBorderStyle = FormBorderStyle.SizableToolWindow;
                _frmInfoBrowser.FormClosing += new FormClosingEventHandler(Handle_frmInfoBrowser_FormClosing);

                // Move Information browser form to fullscreen form.
                _infoBrowserParent = GuiManager.Instance.MainForm.InfoBrowser.Parent;
                _infoBrowserDock = GuiManager.Instance.MainForm.InfoBrowser.Dock;
                // Records the child index only when there is a parent; without one, the browser is
                // not put back when the window closes.
                if (_infoBrowserParent != null)
                {
                    _infoBrowserChildIndex = _infoBrowserParent.Controls.GetChildIndex(GuiManager.Instance.MainForm.InfoBrowser);
                }
                _frmInfoBrowser.Controls.Add(GuiManager.Instance.MainForm.InfoBrowser);
                GuiManager.Instance.MainForm.InfoBrowser.Dock = DockStyle.Fill;
            }
        }

        private static void beforeCloseInfoBrowserForm()
        {
            // Return infolayout only if form is open
            if (_frmInfoBrowser != null)
            {
                // Returns the browser only if it is the tool window's only control; otherwise the
                // window is just released.
                if (_frmInfoBrowser.Controls.Count == 1)
                {
                    Control infoBrowser = _frmInfoBrowser.Controls[0];
                    _frmInfoBrowser.Controls.RemoveAt(0);
                    if (_infoBrowserParent != null)
                    {
                        infoBrowser.Dock = _infoBrowserDock;
                        _infoBrowserParent.Controls.Add(infoBrowser);
                        _infoBrowserParent.Controls.SetChildIndex(infoBrowser, _infoBrowserChildIndex);
                    }
                }
                // Unhooks the handler and clears the reference so that the next show builds a
                // fresh tool window.
                _frmInfoBrowser.FormClosing -= new FormClosingEventHandler(Handle_frmInfoBrowser_FormClosing);
                _frmInfoBrowser = null;
            }
        }
        // End - Information browser comple selection    

        internal static void ExpandedChanged(bool expand)
        {
            // When expanded, it sizes the toolbar as ArrangeControls does, lays out the sidebar
            // and strip, and brings them to the front with the system buttons on top. When
            // collapsed, it sends the toolbar, sidebar and strip to the back of the z-order and
            // leaves the system buttons where they are.
            if (expand)
            {
                _toolbarContainerControl.ClientSize = new Size(WindowSize.Width - _systemButtonsControl.Width, _toolbarContainerControl.ToolbarsManager.GetDockHeight(DockedPosition.Top));
                ToolbarSizeChanged();

                _toolbarContainerControl.BringToFront();
                _sidebarContainerControl.BringToFront();
                _sidebarResizePanel.BringToFront();
                _systemButtonsControl.BringToFront();
            }
            else
            {
                _toolbarContainerControl.SendToBack();
                _sidebarContainerControl.SendToBack();
                _sidebarResizePanel.SendToBack();
            }
        }
        #endregion

        private struct MapSectionListItem
        {
            public string LayoutKey;
            public int MapKey;
            public Point CenterPoint;
            public float Scale;

            public MapSectionListItem(string layoutKey, int mapKey, Point centerPoint, float scale)
            {
                LayoutKey = layoutKey;
                MapKey = mapKey;
                CenterPoint = centerPoint;
                Scale = scale;
            }
        }
    }
}
