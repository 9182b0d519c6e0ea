using System.Windows.Forms;
using System.Drawing;
using SymeLor.GeoMarketing.Shared;
using System;

namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// Members are prefixed with igm; the splash screen may only be set during pre-initialisation.
    /// </summary>
    public interface IGuiManager
    {
        #region --- Project specifics ---

        /// <summary>
        /// Gets / sets the splash screen being displayed on Start up.
        /// This property can be set in the PreInitialize and GuiPreInitialize
        /// methods of the GUI extensions.
        /// </summary>
        Form igmSplashScreen
        {
            get;
            set;
        }

        /// <summary>
        /// Gets / Sets the application Icon
        /// </summary>
        Icon igmApplicationIcon
        {
            get;
            set;
        }

        #endregion
        #region --- DockableComponent ---

        /// <summary> Gets if a Component is visible </summary>
        bool igmIsDockableComponentVisible(DockableComponent dc);

        /// <summary> Sets if a Component is visible </summary>   
        void igmSetDockableComponentVisible(DockableComponent dc, bool visible);

        /// <summary> Activates a Component </summary>
        void igmActivateDockableComponent(DockableComponent dc);

        /// <summary> Gets / Sets if the docked tabpages are visible </summary>
        bool igmOpenDocTabsVisible
        {
            get;
            set;
        }

        void igmSetResourceVisible(ProjectResource resource, bool visible);
        bool igmIsResourceVisible(ProjectResource resource);
        ProjectResource[] igmGetVisibleResources();

        /// <summary>
        /// Gets / Sets the current active layout.
        /// </summary>
        Layout igmActivatedLayout
        {
            get;
            set;
        }

        /// <summary>
        /// Gets / Sets the current active layer table.
        /// </summary>
        Layer igmActivatedLayerTable
        {
            get;
            set;
        }

        /// <summary>
        /// Gets / Sets the current active map.
        /// </summary>
        Map igmActivatedMap
        {
            get;
            set;
        }


        /// <summary>
        /// Gets / sets the active work layer
        /// </summary>
        MapLayer igmActivatedWorkLayer
        {
            get;
            set;
        }

        #endregion --- DockableComponent ---
        #region --- Layout ---

        /// <summary>
        /// Sets the layout zoom type.
        /// </summary>
        /// <param name="layout">the layout to set the property</param>
        /// <param name="zt">the layouts new zoomtype</param>
        void igmSetLayoutZoomType(Layout layout, LayoutZoomType zt);
        /// <summary>
        /// Gets the layouts zoomtype.
        /// </summary>
        /// <param name="layout">the layout to operate on</param>
        /// <returns>the layouts zoomtype</returns>
        LayoutZoomType igmGetLayoutZoomType(Layout layout);
        /// <summary>
        /// Sets the layout zoom value.
        /// </summary>
        /// <param name="layout">the layout to set the property</param>
        /// <param name="Zoom">the new value in scale between 0.00001-n</param>
        void igmSetLayoutZoom(Layout layout, float Zoom);
        /// <summary>
        /// Gets the layout zoom value.
        /// </summary>
        /// <param name="layout">the layout to operate on</param>
        /// <returns>the zoom valu in scale between 0.00001-n </returns>
        float igmGetLayoutZoom(Layout layout);
        /// <summary>
        /// Sets the layout click type
        /// </summary>
        void igmSetLayoutClickType(Layout layout, LayoutClickType ct);
        /// <summary>
        /// Gets the layout click type
        /// </summary>
        LayoutClickType igmGetLayoutClickType(Layout layout);


        /// <summary>
        /// refreshes the selected regions
        /// </summary>
        void igmRefreshLayout(Layout layout, RECTANGLE[] rects);

        /// <summary>
        /// refresh single layout element
        /// </summary>
        void igmRefreshLayoutElement(LayoutElement LayoutElement);

        /// <summary>
        /// enables/disables the layout refresh
        /// </summary>
        bool igmEnableLayoutRefresh(Layout layout, bool enable);

        /// <summary>
        /// retrieves the show hide state of the layout elements in the layout
        /// </summary>
        LayoutDisplayContext igmGetLayoutDisplayContext(Layout layout);

        /// <summary>
        /// Sets the cursor in the layout control
        /// </summary>
        void igmSetLayoutCursor(Layout layout, Cursor cursor);

        /// <summary>
        /// Gets the layout cursor in the layout control
        /// </summary>
        System.Windows.Forms.Cursor igmGetLayoutCursor(Layout layout);
        #endregion --- Layout ---

        /// <summary>
        /// Gets the workspace of the gui
        /// </summary>
        WorkspaceItem[] igmWorkspace
        {
            get;
            set;
        }

        /// <summary>
        /// Opens a session file.
        /// </summary>
        /// <param name="filename">the full qualified filename</param>
        void OpenSession(string filename);


        /// <summary>
        /// Saves a session file
        /// </summary>
        /// <param name="filename">the full qualified filename</param>
        void SaveSession(string filename);

        /// <summary>
        /// starts a click on tool with a specific key... Needed for InfoBrowser
        /// </summary>
        /// <param name="ToolKey"></param>
        void igmToolClick(string ToolKey);

        /// <summary>
        /// get the list of the current tagged maplayers
        /// </summary>
        MapLayer[] igmSelectedMapLayers
        {
            get;
        }

        IMenu igmMenu
        {
            get;
        }

        void igmLockContextMenu(ApplicationContextMenu cm, bool Lock);
        bool igmIsContextMenuLocked(ApplicationContextMenu cm);

        /// <summary>
        /// Creates a dynamic settings project given a filename
        /// </summary>
        /// <returns>false, if the selected map is outside of visible range (for som projections)</returns>
        bool igmCreateEmptyProject(string fileName);
        /// <summary>
        /// Returns the controller for the given menu container type.
        /// </summary>
        Gui.ExtendedMenuToolController igmGetExtendedMenuToolController(Gui.MenuContainerType menuContainerType);

        /// <summary>
        /// Show the save dialog.
        /// </summary>
        /// <param name="resource">The Resource to perform the save action on.</param>
        bool igmShowSaveDialogBeforeCloseResource(ProjectResource resource, System.Collections.ObjectModel.Collection<string> ExcludedResourceKeys);

        /// <summary>
        /// OpenType Selection dialogs
        /// </summary>
        RgFont igmShowFontDialog(Form Parent, RgFont font);
        /// <summary>
        /// Each of these dialogs takes an initial value and returns the user's choice.
        /// </summary>
        RgShadow igmShowShadowDialog(Form Parent, RgShadow shadow);
        RgSymbol igmShowSymbolDialog(Form Parent, RgSymbol symbol);
        RgPen igmShowPenDialog(Form Parent, RgPen pen);
        RgBrush igmShowBrushDialog(Form Parent, RgBrush brush);
        /// <summary>
        /// The colour is passed by ref and is updated only as the dialog result allows.
        /// </summary>
        DialogResult igmShowSolidColorDialog(Form Parent, ref Color color);
        Form igmMdiParent { get; }
        Form igmActiveMdiChild { get; }

        IDockManager igmDockManager { get; }

        /// <summary>
        /// Connects the manager to the application, the template folder and the plugin manager.
        /// </summary>
        void igmInitialize(RegioApplication RegioApp, TemplateFolder TemplateFolder, IGuiPluginManager GuiPluginManager);

        System.Windows.Forms.Control igmGetLayoutControl(Layout Layout);
        System.Windows.Forms.Control igmExternalActiveLayoutControl { get; set; }

        void igmShow();
        void igmHide();
        void igmShutDown();

        void igmHandleUnexpectedException(object sender, Exception e, string description);
        void igmShowAppStartDialog();
        /// <summary>
        /// Returns a bool, which is presumably the previous setting.
        /// </summary>
        bool igmIgnoreProgressEvents(bool ignore);
        bool igmProgressEventsIgnored { get; set; }
        /// <summary>
        /// Announces how many progress steps will follow, and igmResetProgressHint clears that
        /// announcement.
        /// </summary>
        void igmSetProgressHint(int nProgresses);
        void igmResetProgressHint();
        void igmShowExtentInStatusbar(float horizontalExtent, float verticalExtent);
        void igmShowRadiusInStatusbar(float Radius);
        void igmResetExtentAndRadiusInStatusbar();
        System.Collections.ObjectModel.Collection<RgSymbol> igmGetPaletteSymbols();
        string igmShowProjectFilenameDialog(string InitialName);
        void igmHandleOpenProjectException (String ProjectFileName, RegioApplicationException e);
    }
}
