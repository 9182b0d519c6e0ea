using System;
using System.Reflection;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Api
{
    ///<summary>
    ///Provides access to the user interface of the <see cref="RegioApplication">SymeLor GeoMarketing application</see>.<br/>
    ///An instance of this class is available over the <see cref="RegioApplication.Gui"/> property of the
    ///<see cref="RegioApplication"/> class.
    ///</summary>
    public partial class Gui
    {
        // reference to RegioApplication instance
        RegioApplication _Application;

        // reference to GuiManager instance
        IGuiManager _IGuiManager;

        #region Public GUI Properties & Methods

        ///<summary>
        ///Gets or sets the splash screen of the application.
        ///</summary>
        [Obsolete("Use the SymeLor.GeoMarketing.Gui.GuiComponentAccessor instead")]
        public Form SplashScreen
        {
            get
            {
                // Each guarded member checks the manager for null, so add-ins can call it before
                // the interface module is loaded, or when loading failed, and get a harmless
                // default instead of an exception.
                if (_IGuiManager == null)
                    return null;
                return _IGuiManager.igmSplashScreen;
            }
            set
            {
                if (_IGuiManager != null)
                    _IGuiManager.igmSplashScreen = value;
            }
        }

        ///<summary>
        ///Gets or sets the icon of the application.
        ///</summary>
        [Obsolete("Use the SymeLor.GeoMarketing.Gui.GuiComponentAccessor instead")]
        public Icon ApplicationIcon
        {
            get
            {
                if (_IGuiManager == null)
                    return null;
                return _IGuiManager.igmApplicationIcon;
            }
            set
            {
                if (_IGuiManager != null)
                    _IGuiManager.igmApplicationIcon = value;
            }
        }

        ///<summary>
        ///Returns whether a dockable component is visible.
        ///</summary>
        [Obsolete("Use the SymeLor.GeoMarketing.Gui.GuiComponentAccessor instead")]
        public bool IsDockableComponentVisible(DockableComponent dc)
        {
            return _IGuiManager != null && _IGuiManager.igmIsDockableComponentVisible(dc);
        }

        ///<summary>
        ///Shows or hides a dockable component.
        ///</summary>
        [Obsolete("Use the SymeLor.GeoMarketing.Gui.GuiComponentAccessor instead")]
        public void SetDockableComponentVisible(DockableComponent dc, bool visible)
        {
            if (_IGuiManager != null)
                _IGuiManager.igmSetDockableComponentVisible(dc, visible);
        }

        ///<summary>
        ///Activates a dockable component. Only the format control can be activated.
        ///</summary>
        [Obsolete("Use the SymeLor.GeoMarketing.Gui.GuiComponentAccessor instead")]
        public void ActivateDockableComponent(DockableComponent dc)
        {
            // Calls for any component other than the format control are ignored and do not throw.
            if (_IGuiManager != null && dc == DockableComponent.FormatControl)
                _IGuiManager.igmActivateDockableComponent(dc);
        }

        ///<summary>
        ///Gets or sets whether the tabs of the open documents are visible.
        ///</summary>
        [Obsolete("Use the SymeLor.GeoMarketing.Gui.GuiComponentAccessor instead")]
        public bool OpenDocTabsVisible
        {
            get
            {
                if (_IGuiManager == null)
                    return false;
                return _IGuiManager.igmOpenDocTabsVisible;
            }
            set
            {
                if (_IGuiManager != null)
                    _IGuiManager.igmOpenDocTabsVisible = value;
            }
        }

        ///<summary>
        ///Gets or sets the activated layout.
        ///</summary>
        [Obsolete("Use the SymeLor.GeoMarketing.Gui.GuiComponentAccessor instead")]
        public Layout ActivatedLayout
        {
            get
            {
                if (_IGuiManager == null)
                    return null;
                return _IGuiManager.igmActivatedLayout;
            }
            set
            {
                if (_IGuiManager != null)
                    _IGuiManager.igmActivatedLayout = value;
            }
        }

        ///<summary>
        ///Gets or sets the layer whose table is activated.
        ///</summary>
        [Obsolete("Use the SymeLor.GeoMarketing.Gui.GuiComponentAccessor instead")]
        public Layer ActivatedLayerTable
        {
            get
            {
                if (_IGuiManager == null)
                    return null;
                return _IGuiManager.igmActivatedLayerTable;
            }
            set
            {
                if (_IGuiManager != null)
                    _IGuiManager.igmActivatedLayerTable = value;
            }
        }

        ///<summary>
        ///Gets or sets the activated map.
        ///</summary>
        [Obsolete("Use the SymeLor.GeoMarketing.Gui.GuiComponentAccessor instead")]
        public Map ActivatedMap
        {
            get
            {
                if (_IGuiManager == null)
                    return null;
                return _IGuiManager.igmActivatedMap;
            }
            set
            {
                if (_IGuiManager != null)
                    _IGuiManager.igmActivatedMap = value;
            }
        }

        ///<summary>
        ///Gets or sets the activated work layer.
        ///</summary>
        [Obsolete("Use the SymeLor.GeoMarketing.Gui.GuiComponentAccessor instead")]
        public MapLayer ActivatedWorkLayer
        {
            get
            {
                if (_IGuiManager == null)
                    return null;
                return _IGuiManager.igmActivatedWorkLayer;
            }
            set
            {
                if (_IGuiManager != null)
                    _IGuiManager.igmActivatedWorkLayer = value;
            }
        }

        ///<summary>
        ///Shows or hides a project resource.
        ///</summary>
        [Obsolete("Use the SymeLor.GeoMarketing.Gui.GuiComponentAccessor instead")]
        public void SetResourceVisible(ProjectResource resource, bool visible)
        {
            if (_IGuiManager != null)
                _IGuiManager.igmSetResourceVisible(resource, visible);
        }

        ///<summary>
        ///Returns whether a project resource is visible.
        ///</summary>
        [Obsolete("Use the SymeLor.GeoMarketing.Gui.GuiComponentAccessor instead")]
        public bool IsResourceVisible(ProjectResource resource)
        {
            // With no manager, every resource is reported as hidden.
            if (_IGuiManager == null)
                return false;
            return _IGuiManager.igmIsResourceVisible(resource);
        }

        ///<summary>
        ///Returns all visible project resources.
        ///</summary>
        [Obsolete("Use the SymeLor.GeoMarketing.Gui.GuiComponentAccessor instead")]
        public ProjectResource[] GetVisibleResources()
        {
            // Callers must handle null here. With no manager this returns null, not an empty
            // array.
            if (_IGuiManager == null)
                return null;
            return _IGuiManager.igmGetVisibleResources();
        }

        ///<summary>
        ///Gets or sets the workspace items.
        ///</summary>
        [Obsolete("Use the SymeLor.GeoMarketing.Gui.GuiComponentAccessor instead")]
        public WorkspaceItem[] Workspace
        {
            get
            {
                if (_IGuiManager == null)
                    return null;
                return _IGuiManager.igmWorkspace;
            }
            set
            {
                if (_IGuiManager != null)
                    _IGuiManager.igmWorkspace = value;
            }
        }

        ///<summary>
        ///Opens a session from a file.
        ///</summary>
        [Obsolete("Use the SymeLor.GeoMarketing.Gui.GuiComponentAccessor instead")]
        public void OpenSession(string filename)
        {
            if (_IGuiManager != null)
                _IGuiManager.OpenSession(filename);
        }

        ///<summary>
        ///Saves the session to a file.
        ///</summary>
        [Obsolete("Use the SymeLor.GeoMarketing.Gui.GuiComponentAccessor instead")]
        public void SaveSession(string filename)
        {
            if (_IGuiManager != null)
                _IGuiManager.SaveSession(filename);
        }

        ///<summary>
        ///Sets the zoom type of a layout.
        ///</summary>
        [Obsolete("Use the SymeLor.GeoMarketing.Gui.GuiComponentAccessor instead")]
        public void SetLayoutZoomType(Layout layout, LayoutZoomType zt)
        {
            if (_IGuiManager != null)
                _IGuiManager.igmSetLayoutZoomType(layout, zt);
        }

        ///<summary>
        ///Returns the zoom type of a layout.
        ///</summary>
        [Obsolete("Use the SymeLor.GeoMarketing.Gui.GuiComponentAccessor instead")]
        public LayoutZoomType GetLayoutZoomType(Layout layout)
        {
            // Custom is the fallback when no manager exists. Callers cannot tell it apart from a
            // layout whose zoom type really is Custom.
            if (_IGuiManager == null)
                return LayoutZoomType.Custom;
            return _IGuiManager.igmGetLayoutZoomType(layout);
        }

        ///<summary>
        ///Sets the zoom factor of a layout.
        ///</summary>
        [Obsolete("Use the SymeLor.GeoMarketing.Gui.GuiComponentAccessor instead")]
        public void SetLayoutZoom(Layout layout, float zoom)
        {
            if (_IGuiManager != null)
                _IGuiManager.igmSetLayoutZoom(layout, zoom);
        }

        ///<summary>
        ///Returns the zoom factor of a layout.
        ///</summary>
        [Obsolete("Use the SymeLor.GeoMarketing.Gui.GuiComponentAccessor instead")]
        public float GetLayoutZoom(Layout layout)
        {
            // A zoom of 0 is returned only as a fallback and is not a usable zoom factor.
            if (_IGuiManager == null)
                return 0f;
            return _IGuiManager.igmGetLayoutZoom(layout);
        }

        ///<summary>
        ///Sets the click type of a layout.
        ///</summary>
        [Obsolete("Use the SymeLor.GeoMarketing.Gui.GuiComponentAccessor instead")]
        public void SetLayoutClickType(Layout layout, LayoutClickType ct)
        {
            if (_IGuiManager != null)
                _IGuiManager.igmSetLayoutClickType(layout, ct);
        }

        ///<summary>
        ///Returns the click type of a layout.
        ///</summary>
        [Obsolete("Use the SymeLor.GeoMarketing.Gui.GuiComponentAccessor instead")]
        public LayoutClickType GetLayoutClickType(Layout layout)
        {
            // Select is the fallback click type when no manager exists.
            if (_IGuiManager == null)
                return LayoutClickType.Select;
            return _IGuiManager.igmGetLayoutClickType(layout);
        }

        ///<summary>
        ///Refreshes the given areas of a layout.
        ///</summary>
        [Obsolete("Use the SymeLor.GeoMarketing.Gui.GuiComponentAccessor instead")]
        public void RefreshLayout(Layout layout, Shared.RECTANGLE[] rects)
        {
            if (_IGuiManager != null)
                _IGuiManager.igmRefreshLayout(layout, rects);
        }

        ///<summary>
        ///Refreshes a layout element.
        ///</summary>
        [Obsolete("Use the SymeLor.GeoMarketing.Gui.GuiComponentAccessor instead")]
        public void RefreshLayoutElement(LayoutElement el)
        {
            if (_IGuiManager != null)
                _IGuiManager.igmRefreshLayoutElement(el);
        }

        ///<summary>
        ///Enables or disables the refresh of a layout.
        ///</summary>
        [Obsolete("Use the SymeLor.GeoMarketing.Gui.GuiComponentAccessor instead")]
        public bool EnableLayoutRefresh(Layout layout, bool enable)
        {
            // Reports false when no manager exists, as if refresh were not enabled.
            if (_IGuiManager == null)
                return false;
            return _IGuiManager.igmEnableLayoutRefresh(layout, enable);
        }

        ///<summary>
        ///Returns the display context of a layout.
        ///</summary>
        [Obsolete("Use the SymeLor.GeoMarketing.Gui.GuiComponentAccessor instead")]
        public LayoutDisplayContext GetLayoutDisplayContext(Layout layout)
        {
            if (_IGuiManager == null)
                return null;
            return _IGuiManager.igmGetLayoutDisplayContext(layout);
        }

        ///<summary>
        ///Sets the cursor of a layout.
        ///</summary>
        [Obsolete("Use the SymeLor.GeoMarketing.Gui.GuiComponentAccessor instead")]
        public void SetLayoutCursor(Layout layout, Cursor cursor)
        {
            if (_IGuiManager != null)
                _IGuiManager.igmSetLayoutCursor(layout, cursor);
        }

        ///<summary>
        ///Returns the cursor of a layout.
        ///</summary>
        [Obsolete("Use the SymeLor.GeoMarketing.Gui.GuiComponentAccessor instead")]
        public Cursor GetLayoutCursor(Layout layout)
        {
            if (_IGuiManager == null)
                return null;
            return _IGuiManager.igmGetLayoutCursor(layout);
        }

        ///<summary>
        ///Performs a click on the tool with the given key.
        ///</summary>
        [Obsolete("Use the SymeLor.GeoMarketing.Gui.GuiComponentAccessor instead")]
        public void ToolClick(string ToolKey)
        {
            if (_IGuiManager != null)
                _IGuiManager.igmToolClick(ToolKey);
        }

        ///<summary>
        ///Gets the selected map layers.
        ///</summary>
        [Obsolete("Use the SymeLor.GeoMarketing.Gui.GuiComponentAccessor instead")]
        public MapLayer[] SelectedMapLayers
        {
            get
            {
                if (_IGuiManager == null)
                    return null;
                return _IGuiManager.igmSelectedMapLayers;
            }
        }

        ///<summary>
        ///Gets the menu of the application.
        ///</summary>
        [Obsolete("Use the SymeLor.GeoMarketing.Gui.GuiComponentAccessor instead")]
        public IMenu Menu
        {
            get
            {
                if (_IGuiManager == null)
                    return null;
                return _IGuiManager.igmMenu;
            }
        }

        ///<summary>
        ///Locks or unlocks a context menu.
        ///</summary>
        [Obsolete("Use the SymeLor.GeoMarketing.Gui.GuiComponentAccessor instead")]
        public void LockContextMenu(ApplicationContextMenu cm, bool Lock)
        {
            if (_IGuiManager != null)
                _IGuiManager.igmLockContextMenu(cm, Lock);
        }

        ///<summary>
        ///Returns whether a context menu is locked.
        ///</summary>
        [Obsolete("Use the SymeLor.GeoMarketing.Gui.GuiComponentAccessor instead")]
        public bool IsContextMenuLocked(ApplicationContextMenu cm)
        {
            if (_IGuiManager == null)
                return false;
            return _IGuiManager.igmIsContextMenuLocked(cm);
        }

        ///<summary>
        ///Returns the menu tool controller of a menu container.
        ///</summary>
        [Obsolete("Use the IntrinsicMenuController in the SymeLor.GeoMarketing.Gui assembly instead")]
        public ExtendedMenuToolController GetExtendedMenuToolController(MenuContainerType ContainerType)
        {
            if (_IGuiManager == null)
                return null;
            return _IGuiManager.igmGetExtendedMenuToolController(ContainerType);
        }

        ///<summary>
        ///Shows the save dialog before a resource is closed.
        ///</summary>
        [Obsolete("Use the SymeLor.GeoMarketing.Gui.GuiComponentAccessor instead")]
        public bool ShowSaveDialogBeforeCloseResource(ProjectResource resource, Collection<string> ExcludedResourceKeys)
        {
            // With no manager, true is returned so that closing can go ahead without showing a
            // dialog.
            if (_IGuiManager == null)
                return true;
            return _IGuiManager.igmShowSaveDialogBeforeCloseResource(resource, ExcludedResourceKeys);
        }

        ///<summary>
        ///Shows the font dialog.
        ///</summary>
        [Obsolete("Use the SymeLor.GeoMarketing.Gui.GuiComponentAccessor instead")]
        public RgFont ShowFontDialog(Form Parent, RgFont font)
        {
            // A null result here means either that no manager exists or whatever the manager
            // returns. Callers should keep the original font when they get null.
            if (_IGuiManager == null)
                return null;
            return _IGuiManager.igmShowFontDialog(Parent, font);
        }

        ///<summary>
        ///Shows the shadow dialog.
        ///</summary>
        [Obsolete("Use the SymeLor.GeoMarketing.Gui.GuiComponentAccessor instead")]
        public RgShadow ShowShadowDialog(Form Parent, RgShadow shadow)
        {
            if (_IGuiManager == null)
                return null;
            return _IGuiManager.igmShowShadowDialog(Parent, shadow);
        }

        ///<summary>
        ///Shows the symbol dialog.
        ///</summary>
        [Obsolete("Use the SymeLor.GeoMarketing.Gui.GuiComponentAccessor instead")]
        public RgSymbol ShowSymbolDialog(Form Parent, RgSymbol symbol)
        {
            if (_IGuiManager == null)
                return null;
            return _IGuiManager.igmShowSymbolDialog(Parent, symbol);
        }

        ///<summary>
        ///Shows the pen dialog.
        ///</summary>
        [Obsolete("Use the SymeLor.GeoMarketing.Gui.GuiComponentAccessor instead")]
        public RgPen ShowPenDialog(Form Parent, RgPen pen)
        {
            if (_IGuiManager == null)
                return null;
            return _IGuiManager.igmShowPenDialog(Parent, pen);
        }

        ///<summary>
        ///Shows the brush dialog.
        ///</summary>
        [Obsolete("Use the SymeLor.GeoMarketing.Gui.GuiComponentAccessor instead")]
        public RgBrush ShowBrushDialog(Form Parent, RgBrush brush)
        {
            if (_IGuiManager == null)
                return null;
            return _IGuiManager.igmShowBrushDialog(Parent, brush);
        }

        ///<summary>
        ///Shows the solid color dialog.
        ///</summary>
        [Obsolete("Use the SymeLor.GeoMarketing.Gui.GuiComponentAccessor instead")]
        public DialogResult ShowSolidColorDialog(Form Parent, ref Color color)
        {
            // Cancel is returned when no manager exists, and the color passed by ref is then left
            // unchanged.
            if (_IGuiManager == null)
                return DialogResult.Cancel;
            return _IGuiManager.igmShowSolidColorDialog(Parent, ref color);
        }

        ///<summary>
        ///Has no function.
        ///</summary>
        [Obsolete("This dialog does no longer exist")]
        public void ShowSimpleShadingDialog(Form Parent, MapLayer maplayer)
        {
        }

        ///<summary>
        ///Has no function.
        ///</summary>
        [Obsolete("This dialog does no longer exist")]
        public void ShowPortfolioShadingDialog(Form Parent, MapLayer maplayer)
        {
        }

        ///<summary>
        ///Has no function.
        ///</summary>
        [Obsolete("This dialog does no longer exist")]
        public void ShowSymbolPortfolioShadingDialog(Form Parent, MapLayer maplayer)
        {
        }

        ///<summary>
        ///Has no function.
        ///</summary>
        [Obsolete("This dialog does no longer exist")]
        public void ShowDotDensityShadingDialog(Form Parent, MapLayer maplayer)
        {
        }

        ///<summary>
        ///Has no function.
        ///</summary>
        [Obsolete("This dialog does no longer exist")]
        public void ShowCategoryShadingDialog(Form Parent, MapLayer maplayer)
        {
        }

        ///<summary>
        ///Has no function.
        ///</summary>
        [Obsolete("This dialog does no longer exist")]
        public void ShowSymbolShadingDialog(Form Parent, MapLayer maplayer)
        {
        }

        ///<summary>
        ///Has no function.
        ///</summary>
        [Obsolete("This dialog does no longer exist")]
        public void ShowPrismShadingDialog(Form Parent, MapLayer maplayer)
        {
        }

        ///<summary>
        ///Has no function.
        ///</summary>
        [Obsolete("This dialog does no longer exist")]
        public void ShowChartShadingDialog(Form Parent, MapLayer maplayer)
        {
        }

        ///<summary>
        ///Has no function.
        ///</summary>
        [Obsolete("This dialog does no longer exist")]
        public void ShowGridShadingDialog(Form Parent, MapLayer maplayer)
        {
        }

        ///<summary>
        ///Has no function.
        ///</summary>
        [Obsolete("This dialog does no longer exist")]
        public void ShowABCShadingDialog(Form Parent, MapLayer maplayer)
        {
        }

        ///<summary>
        ///Has no function.
        ///</summary>
        [Obsolete("This dialog does no longer exist")]
        public void ShowRegABCShadingDialog(Form Parent, MapLayer maplayer)
        {
        }

        ///<summary>
        ///Has no function.
        ///</summary>
        [Obsolete("This dialog does no longer exist")]
        public void ShowDist2LocShadingDialog(Form Parent, MapLayer maplayer)
        {
        }

        ///<summary>
        ///Has no function.
        ///</summary>
        [Obsolete("This dialog does no longer exist")]
        public void ShowDist2AssLocShadingDialog(Form Parent, MapLayer maplayer)
        {
        }

        ///<summary>
        ///Has no function.
        ///</summary>
        [Obsolete("This dialog does no longer exist")]
        public void ShowRadialShadingDialog(Form Parent, MapLayer maplayer)
        {
        }

        ///<summary>
        ///Has no function.
        ///</summary>
        [Obsolete("This dialog does no longer exist")]
        public void ShowRegRadialShadingDialog(Form Parent, MapLayer maplayer)
        {
        }

        ///<summary>
        ///Has no function.
        ///</summary>
        [Obsolete("This dialog does no longer exist")]
        public void ShowStarDistShadingDialog(Form Parent, MapLayer maplayer)
        {
        }

        ///<summary>
        ///Has no function.
        ///</summary>
        [Obsolete("This dialog does no longer exist")]
        public void ShowStarCharShadingDialog(Form Parent, MapLayer maplayer)
        {
        }

        ///<summary>
        ///Has no function.
        ///</summary>
        [Obsolete("This dialog does no longer exist")]
        public void ShowRubiniDistShadingDialog(Form Parent, MapLayer maplayer)
        {
        }

        ///<summary>
        ///Has no function.
        ///</summary>
        [Obsolete("This dialog does no longer exist")]
        public void ShowRubiniCharShadingDialog(Form Parent, MapLayer maplayer)
        {
        }

        ///<summary>
        ///Has no function.
        ///</summary>
        [Obsolete("This dialog does no longer exist")]
        public void ShowPictogramShadingDialog(Form Parent, MapLayer maplayer)
        {
        }

        ///<summary>
        ///Has no function.
        ///</summary>
        [Obsolete("This dialog does no longer exist")]
        public void ShowSymbol3dPortfolioShadingDialog(Form Parent, MapLayer maplayer)
        {
        }

        ///<summary>
        ///Sets whether progress events are ignored.
        ///</summary>
        [Obsolete("Use the SymeLor.GeoMarketing.Gui.GuiComponentAccessor instead")]
        public bool IgnoreProgressEvents(bool ignore)
        {
            // With no manager, progress events are reported as not ignored.
            if (_IGuiManager == null)
                return false;
            return _IGuiManager.igmIgnoreProgressEvents(ignore);
        }

        ///<summary>
        ///Gets whether progress events are ignored.
        ///</summary>
        [Obsolete("Use the SymeLor.GeoMarketing.Gui.GuiComponentAccessor instead")]
        public bool ProgressEventsIgnored
        {
            get
            {
                if (_IGuiManager == null)
                    return false;
                return _IGuiManager.igmProgressEventsIgnored;
            }
        }

        ///<summary>
        ///Sets the number of expected progresses.
        ///</summary>
        [Obsolete("Use the SymeLor.GeoMarketing.Gui.GuiComponentAccessor instead")]
        public void SetProgressHint(int nProgresses)
        {
            if (_IGuiManager != null)
                _IGuiManager.igmSetProgressHint(nProgresses);
        }

        ///<summary>
        ///Resets the number of expected progresses.
        ///</summary>
        [Obsolete("Use the SymeLor.GeoMarketing.Gui.GuiComponentAccessor instead")]
        public void ResetProgressHint()
        {
            if (_IGuiManager != null)
                _IGuiManager.igmResetProgressHint();
        }

        ///<summary>
        ///Shows an extent in the status bar.
        ///</summary>
        [Obsolete("Use the SymeLor.GeoMarketing.Gui.GuiComponentAccessor instead")]
        public void ShowExtentInStatusbar(float horizontalExtent, float verticalExtent)
        {
            if (_IGuiManager != null)
                _IGuiManager.igmShowExtentInStatusbar(horizontalExtent, verticalExtent);
        }

        ///<summary>
        ///Shows a radius in the status bar.
        ///</summary>
        [Obsolete("Use the SymeLor.GeoMarketing.Gui.GuiComponentAccessor instead")]
        public void ShowRadiusInStatusbar(float Radius)
        {
            if (_IGuiManager != null)
                _IGuiManager.igmShowRadiusInStatusbar(Radius);
        }

        ///<summary>
        ///Removes extent and radius from the status bar.
        ///</summary>
        [Obsolete("Use the SymeLor.GeoMarketing.Gui.GuiComponentAccessor instead")]
        public void ResetExtentAndRadiusInStatusbar()
        {
            if (_IGuiManager != null)
                _IGuiManager.igmResetExtentAndRadiusInStatusbar();
        }

        ///<summary>
        ///Gets the MDI parent form.
        ///</summary>
        [Obsolete("Use the SymeLor.GeoMarketing.Gui.GuiComponentAccessor instead")]
        public Form MdiParent
        {
            get
            {
                if (_IGuiManager == null)
                    return null;
                return _IGuiManager.igmMdiParent;
            }
        }

        ///<summary>
        ///Gets the active MDI child form.
        ///</summary>
        [Obsolete("Use the SymeLor.GeoMarketing.Gui.GuiComponentAccessor instead")]
        public Form ActiveMdiChild
        {
            get
            {
                if (_IGuiManager == null)
                    return null;
                return _IGuiManager.igmActiveMdiChild;
            }
        }

        ///<summary>
        ///Returns the control displaying a layout.
        ///</summary>
        [Obsolete("Use the SymeLor.GeoMarketing.Gui.GuiComponentAccessor instead")]
        public Control GetLayoutControl(Layout Layout)
        {
            if (_IGuiManager == null)
                return null;
            return _IGuiManager.igmGetLayoutControl(Layout);
        }

        ///<summary>
        ///Gets or sets the external active layout control.
        ///</summary>
        [Obsolete("Use the SymeLor.GeoMarketing.Gui.GuiComponentAccessor instead")]
        public Control ExternalActiveLayoutControl
        {
            get
            {
                if (_IGuiManager == null)
                    return null;
                return _IGuiManager.igmExternalActiveLayoutControl;
            }
            set
            {
                if (_IGuiManager != null)
                    _IGuiManager.igmExternalActiveLayoutControl = value;
            }
        }

        ///<summary>
        ///Has no function.
        ///</summary>
        [Obsolete("No longer used")]
        public void ShowInfoBrowser(Map map, MapLayer[] mapLayers, int[][] ObjectKeys, bool AddToBrowser)
        {
        }

        ///<summary>
        ///Returns the symbols of the palette.
        ///</summary>
        [Obsolete("Use the SymeLor.GeoMarketing.Gui.GuiComponentAccessor instead")]
        public Collection<RgSymbol> GetPaletteSymbols()
        {
            if (_IGuiManager == null)
                return null;
            return _IGuiManager.igmGetPaletteSymbols();
        }

        ///<summary>
        ///Gets the dock manager.
        ///</summary>
        [Obsolete("Use the SymeLor.GeoMarketing.Gui.GuiComponentAccessor instead")]
        public IDockManager DockManager
        {
            get
            {
                if (_IGuiManager == null)
                    return null;
                return _IGuiManager.igmDockManager;
            }
        }

        ///<summary>
        ///Handles an unexpected exception.
        ///</summary>
        [Obsolete("Use the SymeLor.GeoMarketing.Gui.GuiComponentAccessor instead")]
        public void HandleUnexpectedException(object sender, Exception e, string description)
        {
            if (_IGuiManager != null)
                _IGuiManager.igmHandleUnexpectedException(sender, e, description);
        }

        ///<summary>
        ///Raises the progress start event of the application.
        ///</summary>
        [Obsolete("Use the SymeLor.GeoMarketing.Api.RegioApplication.ProgressStart event")]
        public void ProgressStart(Shared.Progress prg)
        {
            // Calls the application directly and does not use the manager, so it works even when
            // the interface module failed to load.
            _Application.Raise_ProgressStart(prg);
        }

        ///<summary>
        ///Raises the progress step event of the application.
        ///</summary>
        [Obsolete("Use the SymeLor.GeoMarketing.Api.RegioApplication.ProgressStep event")]
        public void ProgressStep(Shared.Progress prg)
        {
            _Application.Raise_ProgressStep(prg);
        }

        ///<summary>
        ///Raises the progress reset event of the application.
        ///</summary>
        [Obsolete("Use the SymeLor.GeoMarketing.Api.RegioApplication.ProgressReset event")]
        public void ProgressReset(Shared.Progress prg)
        {
            _Application.Raise_ProgressReset(prg);
        }

        /// <summary>
        /// The On* members forward interface notifications to the application's Raise_* methods so
        /// that older callers still reach its events. They need the application, not the manager.
        /// </summary>
        [Obsolete("Used only for compatibility")]
        public void OnMainWindowClosing(CancelEventArgs e)
        {
            _Application.Raise_guiMainWindowClosing(e);
        }

        [Obsolete("Used only for compatibility")]
        public void OnBeforeRemoveCustomMenus()
        {
            _Application.Raise_guiBeforeRemoveCustomMenus();
        }

        [Obsolete("Used only for compatibility")]
        public void OnBeforeCustomToolDropDown(string ToolKey)
        {
            _Application.Raise_guiBeforeCustomToolDropDown(ToolKey);
        }

        [Obsolete("Used only for compatibility")]
        public void OnCustomToolClick(string ToolKey)
        {
            _Application.Raise_guiCustomToolClick(ToolKey);
        }

        [Obsolete("Used only for compatibility")]
        public void OnRegioToolClick(string toolKey, CancelEventArgs cea)
        {
            _Application.Raise_guiRegioToolClick(toolKey, cea);
        }

        [Obsolete("Used only for compatibility")]
        public void OnBeforeDisplayCustomizeDialog(CancelEventArgs e)
        {
            _Application.Raise_guiBeforeDisplayCustomizeDialog(e);
        }

        [Obsolete("Used only for compatibility")]
        public void OnActiveMapChanged(Layout layout)
        {
            _Application.Raise_guiActiveMapChanged(layout);
        }

        [Obsolete("Used only for compatibility")]
        public void OnResourceActivated(ProjectResource resource)
        {
            _Application.Raise_guiResourceActivated(resource);
        }

        [Obsolete("Used only for compatibility")]
        public void OnResourceVisibleChanged(ProjectResource resource, bool IsVisible)
        {
            _Application.Raise_guiResourceVisibleChanged(resource, IsVisible);
        }

        [Obsolete("Used only for compatibility")]
        public void OnBeforeSetResourceVisible(ProjectResource resource, CancelEventArgs e)
        {
            _Application.Raise_guiBeforeSetResourceVisible(resource, e);
        }

        [Obsolete("Used only for compatibility")]
        public void OnLayoutZoomChanged(Layout layout)
        {
            _Application.Raise_guiLayoutZoomChanged(layout);
        }

        [Obsolete("Used only for compatibility")]
        public void OnLayoutMouseDown(Layout Layout, MouseEventArgs e, ref bool Cancel)
        {
            // Cancel is passed by reference, so a handler on the application side can cancel the
            // mouse action and the caller sees the new value.
            _Application.Raise_guiLayoutMouseDown(Layout, e, ref Cancel);
        }

        [Obsolete("Used only for compatibility")]
        public void OnLayoutMouseUp(Layout Layout, MouseEventArgs e, ref bool Cancel)
        {
            _Application.Raise_guiLayoutMouseUp(Layout, e, ref Cancel);
        }

        [Obsolete("Used only for compatibility")]
        public void OnLayoutMouseMove(Layout Layout, MouseEventArgs e, ref bool Cancel)
        {
            _Application.Raise_guiLayoutMouseMove(Layout, e, ref Cancel);
        }

        [Obsolete("Used only for compatibility")]
        public void OnLayoutMouseWheel(Layout Layout, MouseEventArgs e, ref bool Cancel)
        {
            _Application.Raise_guiLayoutMouseWheel(Layout, e, ref Cancel);
        }

        [Obsolete("Used only for compatibility")]
        public void OnLayoutMouseDoubleClick(Layout Layout, MouseEventArgs e, ref bool Cancel)
        {
            _Application.Raise_guiLayoutMouseDoubleClick(Layout, e, ref Cancel);
        }

        [Obsolete("Used only for compatibility")]
        public void OnToolbarStartDrag()
        {
            _Application.Raise_guiToolbarStartDrag();
        }

        [Obsolete("Used only for compatibility")]
        public void OnToolbarEndDrag()
        {
            _Application.Raise_guiToolbarEndDrag();
        }

        [Obsolete("Used only for compatibility")]
        public void OnBeginEditCell(Layer Layer, int ObjectIndex, int ColumnIndex, CancelEventArgs e)
        {
            _Application.Raise_guiBeginEditCell(Layer, ObjectIndex, ColumnIndex, e);
        }

        [Obsolete("Used only for compatibility")]
        public void OnBeforePasteValue(Layer Layer, int ObjectIndex, int ColumnIndex, CancelEventArgs e)
        {
            _Application.Raise_guiBeforePasteValue(Layer, ObjectIndex, ColumnIndex, e);
        }

        [Obsolete("Used only for compatibility")]
        public void OnQueryEndSessionMessageReceived()
        {
            _Application.Raise_QueryEndSessionMessageReceived();
        }

        ///<summary>
        ///Creates an empty project file.
        ///</summary>
        public bool CreateEmptyProject(string fileName)
        {
            // Has no null guard, unlike the other members. It throws if the interface module was
            // not loaded.
            return _IGuiManager.igmCreateEmptyProject(fileName);
        }

        #endregion

        /// <summary>
        /// Only stores the application. The manager stays null until LoadFromGuiAssembly succeeds,
        /// and until then every guarded member returns its fallback value.
        /// </summary>
        internal Gui(RegioApplication app)
        {
            _Application = app;
        }

        /// <summary>
        /// Loads the interface module by reflection and creates its manager. Returns false on any
        /// failure, including a missing assembly, a failed cast or a throwing constructor, and
        /// never rethrows. If it returns false, every guarded member of this class falls back to
        /// its default value.
        /// </summary>
        internal bool LoadFromGuiAssembly()
        {
            try
            {
                // we need the present tokenKey first!
                Assembly a = Assembly.GetAssembly(GetType());
                // The interface module must carry the same strong-name token as this assembly, so
                // the token is read here and not hard-coded. A re-signed build then stays
                // loadable.
                byte[] keyToken = a.GetName().GetPublicKeyToken();
                // Formats the token as lowercase hex, two digits per byte, which is the form a
                // full assembly name expects. For example, the bytes 0x0A and 0xFF become "0aff".
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                foreach (byte b in keyToken)
                    sb.Append(String.Format("{0:x2}", b));

                // The exact version of this assembly is required. An interface module with any
                // other version fails to load, and this method then returns false.
                String version = a.GetName().Version.ToString();

                // load Gui assembly
                Assembly guiassm =
                    System.Reflection.Assembly.Load(
                    "SymeLor.GeoMarketing.Gui, Version=" +
                    version +
                    ", Culture=neutral, PublicKeyToken=" +
                    sb.ToString());

                // create GuiManager instance
                _IGuiManager = (IGuiManager)guiassm.CreateInstance("SymeLor.GeoMarketing.Gui.GuiManager");
            }
            catch
            {
                // CreateInstance returns null when the type is not found, and that null passes the
                // cast without an exception. In that case this method still returns true while the
                // manager stays null.
                return false;
            }
            // Reaching this line means that loading, creating and casting all ran without
            // throwing.
            return true;
        }

        /// <summary>
        /// Must follow a successful LoadFromGuiAssembly. There is no null guard here, so calling it
        /// while the manager is null throws a NullReferenceException.
        /// </summary>
        internal void Initialize(RegioApplication app, TemplateFolder fldr)
        {
            _IGuiManager.igmInitialize(app, fldr, app.PluginManager);
        }

        #region GUI Properties & Methods

        ///<summary>
        ///Displays the applications start dialog.
        ///</summary>
        internal void ShowAppStartDialog()
        {
            if (_IGuiManager != null)
                _IGuiManager.igmShowAppStartDialog();
        }

        ///<summary>
        ///Shows the GUI.
        ///</summary>
        internal void Show()
        {
            if (_IGuiManager != null)
                _IGuiManager.igmShow();
        }

        ///<summary>
        ///Hides the GUI.
        ///</summary>
        internal void Hide()
        {
            if (_IGuiManager != null)
                _IGuiManager.igmHide();
        }

        ///<summary>
        ///Shuts down the GUI.
        ///</summary>
        internal void ShutDown()
        {
            if (_IGuiManager != null)
                _IGuiManager.igmShutDown();
        }

        /// <summary>
        /// This diplays the default project name dialog called from Project.CreateProject(string ProjectFile)
        /// </summary>
        /// <param name="InitialName">the suggested name to be displayed</param>
        internal string ShowProjectFilenameDialog(string InitialName)
        {
            // An empty string, not null, is the result when no manager exists.
            if (_IGuiManager != null)
                return _IGuiManager.igmShowProjectFilenameDialog(InitialName);
            return "";
        }

        /// <summary>
        /// This method is called from <see cref="RegioApplication.OpenProject">RegioApplication.OpenProject</see>
        /// when the project cannot be opened due to one of the following reasons
        /// - the project cannot be loaded
        /// - the project needs version and author information about the template folders
        /// - some of the templates are not available using that template folder
        /// </summary>
        /// <param name="ProjectFileName">The name of the project file</param>
        /// <param name="e">The exception to handle</param>
        internal void HandleOpenProjectException(string ProjectFileName, RegioApplicationException e)
        {
            if (_IGuiManager != null)
                _IGuiManager.igmHandleOpenProjectException(ProjectFileName, e);
        }
        #endregion

        #region MenuToolbarKeys class

        ///<summary>
        ///Provides easy access to the <see cref="IRegioToolBar">toolbar keys</see> used within the SymeLor GeoMarketing menus.
        /// </summary>
        /// <remarks>
        /// This class is replaced by the MenuToolbarKeys class in the SymeLor.GeoMarketing.Gui assembly
        /// </remarks>
        [Obsolete("This class is replaced by the MenuToolbarKeys class in the SymeLor.GeoMarketing.Gui assembly")]
        public class MenuToolbarKeys
        {
            ///<summary>
            ///<para>The key for the "Main"-Toolbar.</para>
            ///</summary>
            public const string Main = "Main";

            ///<summary>
            ///<para>The key for the "Standard"-Toolbar.</para>
            ///</summary>
            public const string Standard = "Standard";

            ///<summary>
            ///<para>The key for the "Map"-Toolbar.</para>
            ///</summary>
            public const string Map = "Map";

            ///<summary>
            ///<para>The key for the "Format"-Toolbar.</para>
            ///</summary>
            public const string Format = "Format";

            ///<summary>
            ///<para>The key for the "Help"-Toolbar.</para>
            ///</summary>
            public const string Help = "Help";

            ///<summary>
            ///<para>The key for the "AddIns"-Toolbar.</para>
            ///</summary>
            public const string AddIns = "AddIns";

            ///<summary>
            ///<para>The key for the "FastFormat"-Toolbar.</para>
            ///</summary>
            public const string FastFormat = "FastFormat";

            ///<summary>
            ///<para>The key for the "FastFormatLabel"-Toolbar.</para>
            ///</summary>
            public const string FastFormatLabel = "FastFormatLabel";
        }

        #endregion

        #region MenuToolKeys class

        ///<summary>
        ///Provides easy access to the menu tool keys used within the SymeLor GeoMarketing menus.
        /// </summary>
        /// <remarks>
        /// This class is replaced by the MenuToolKeys class in the SymeLor.GeoMarketing.Gui assembly
        /// </remarks>
        [Obsolete("This class is replaced by the MenuToolKeys class in the SymeLor.GeoMarketing.Gui assembly")]
        public class MenuToolKeys
        {
            #region MapControl subclass

            ///<summary>
            ///Provides easy access to the <see cref="IRegioTool">menu tool keys</see> defined for the<br/>
            /// context menu associated  with the <see cref="IMapControl">map control</see>.
            ///</summary>
            /// <remarks>
            /// This class is replaced by the MenuToolKeys.MapControl class in the SymeLor.GeoMarketing.Gui assembly
            /// </remarks>
            [Obsolete("This class is replaced by the MenuToolKeys.MapControl class in the SymeLor.GeoMarketing.Gui assembly")]
            public class MapControl
            {
                ///<summary>
                ///<para>When clicked displays the properties dialog of the selected map layer.</para>
                ///</summary>
                public const string Properties = "Properties";

                ///<summary>
                ///<para>When clicked creates a layer group from the selected map layers.</para>
                ///</summary>
                public const string CreateLayerGroup = "CreateLayerGroup";

                ///<summary>
                ///<para>When clicked resolves a layer group</para>
                ///</summary>
                public const string ResolveLayerGroup = "ResolveLayerGroup";

                ///<summary>
                ///<para>When clicked displays a dialog to rename the selected map layer.</para>
                ///</summary>
                public const string Rename = "Rename";

                ///<summary>
                ///<para>When clicked removes the selected layer from the map.</para>
                ///</summary>
                public const string Remove = "Remove";

                ///<summary>
                ///<para>When clicked displays the layer table of the selected map layer.</para>
                ///</summary>
                public const string OpenTable = "OpenTable";

                ///<summary>
                ///<para>When clicked creates a new layer.</para>
                ///</summary>
                public const string NewLayer = "NewLayer";

                ///<summary>
                ///<para>When clicked creates a new polygon layer.</para>
                ///</summary>
                public const string NewLayer_Polygon = "NewLayer_Polygon";

                ///<summary>
                ///<para>When clicked creates a new point layer.</para>
                ///</summary>
                public const string NewLayer_Point = "NewLayer_Point";

                ///<summary>
                ///<para>When clicked creates a new line layer.</para>
                ///</summary>
                public const string NewLayer_Line = "NewLayer_Line";

                ///<summary>
                ///<para>When clicked creates a new object layer.</para>
                ///</summary>
                public const string NewLayer_Object = "NewLayer_Object";

                ///<summary>
                ///<para>When clicked copies the selected map layer to the clipboard.</para>
                ///</summary>
                public const string CopyLayer = "CopyLayer";

                ///<summary>
                ///<para>When clicked pastes the map layer from the clipboard to the map.</para>
                ///</summary>
                public const string PasteLayer = "PasteLayer";

                ///<summary>
                ///<para>When clicked exports the selected map layer to a file.</para>
                ///</summary>
                public const string ExportLayer = "ExportLayer";

                ///<summary>
                ///<para>Returns a string array with all known map control tool keys.</para>
                ///</summary>
                ///<returns>A string array filled with all map control tool keys.</returns>
                public static string[] GetKeys()
                {
                    // The order of these keys follows their declaration order. Any key added to
                    // the class must also be added to this array, or callers enumerating the keys
                    // will miss it.
                    return (new string[] {Properties, CreateLayerGroup, ResolveLayerGroup, Rename, Remove, OpenTable,
                        NewLayer, NewLayer_Polygon, NewLayer_Point, NewLayer_Line, 
                        NewLayer_Object, CopyLayer, PasteLayer, ExportLayer});
                }
            }

            #endregion

            #region ProjectExplorer subclass

            ///<summary>
            ///Provides easy access to the <see cref="IRegioTool">menu tool keys</see> defined for the<br/>
            /// context menu associated with the project explorer.
            ///</summary>
            /// <remarks>
            /// This class is replaced by the MenuToolKeys.ProjectExplorer class in the SymeLor.GeoMarketing.Gui assembly
            /// </remarks>
            [Obsolete("This class is replaced by the MenuToolKeys.ProjectExplorer class in the SymeLor.GeoMarketing.Gui assembly")]
            public class ProjectExplorer
            {
                ///<summary>
                ///<para>When clicked opens the selected layout.</para>
                ///</summary>
                public const string OpenLayout = "OpenLayout";

                ///<summary>
                ///<para>When clicked creates a new layout.</para>
                ///<para><b>This tool has no longer any functionality</b></para>
                ///</summary>
                public const string NewLayout = "NewLayout";

                ///<summary>
                ///<para>When clicked deletes the selected layout.</para>
                ///</summary>
                public const string DeleteLayout = "DeleteLayout";

                ///<summary>
                ///<para>When clicked creates a new layout folder.</para>
                ///</summary>
                public const string NewLayoutFolder = "NewLayoutFolder";

                ///<summary>
                ///<para>When clicked displays a dialog allowing to rename the selected layout.</para>
                ///</summary>
                public const string RenameLayout = "RenameLayout";

                ///<summary>
                ///<para>When clicked exports the selected layout to a layout file.</para>
                ///</summary>
                public const string SaveLayoutToFile = "SaveLayoutToFile";

                ///<summary>
                ///<para>When clicked exports the selected layout as new layout template.</para>
                ///</summary>
                public const string SaveLayoutAsTemplate = "SaveLayoutAsTemplate";

                ///<summary>
                ///<para>When clicked imports the selected layout from a layout file.</para>
                ///</summary>
                public const string ImportLayoutFromFile = "ImportLayoutFromFile";

                ///<summary>
                ///<para>When clicked imports the selected layout from a layout template.</para>
                ///</summary>
                public const string ImportLayoutFromTemplate = "ImportLayoutFromTemplate";

                ///<summary>
                ///<para>When clicked duplicates the selected layout.</para>
                ///</summary>
                public const string DuplicateLayout = "DuplicateLayout";

                ///<summary>
                ///<para>When clicked opens the selected layer.</para>
                ///</summary>
                public const string OpenLayer = "OpenLayer";

                ///<summary>
                ///<para>When clicked deletes the selected layer.</para>
                ///</summary>
                public const string DeleteLayer = "DeleteLayer";

                ///<summary>
                ///<para>When clicked creates a new layer folder.</para>
                ///</summary>
                public const string NewLayerFolder = "NewLayerFolder";

                ///<summary>
                ///<para>When clicked displays a dialog allowing to rename the selected layer.</para>
                ///</summary>
                public const string RenameLayer = "RenameLayer";

                ///<summary>
                ///<para>When clicked copies the selected layer to the clipboard.</para>
                ///</summary>
                public const string CopyLayer = "CopyLayer";

                ///<summary>
                ///<para>When clicked pastes the layer from the clipboard to the project explorer.</para>
                ///</summary>
                public const string PasteLayer = "PasteLayer";

                ///<summary>
                ///<para>When clicked exports the selected layer to a file.</para>
                ///</summary>
                public const string ExportLayer = "ExportLayer";

                ///<summary>
                ///<para>Returns a string array with all menu tool keys known in the project explorer.</para>
                ///</summary>
                ///<returns>A string array filled with all project explorer tool keys.</returns>
                public static string[] GetKeys()
                {
                    // The same rule applies here: every constant must be listed. NewLayout is
                    // included even though it no longer does anything.
                    return (new string[] {
                        OpenLayout, NewLayout, DeleteLayout, NewLayoutFolder, RenameLayout, SaveLayoutToFile,
                        SaveLayoutAsTemplate, ImportLayoutFromFile, ImportLayoutFromTemplate,  DuplicateLayout,
                        OpenLayer, DeleteLayer, NewLayerFolder, RenameLayer, CopyLayer, PasteLayer, ExportLayer
                        });
                }
            }
            #endregion

            #region TemplateExplorer subclass

            ///<summary>
            ///Provides easy access to the <see cref="IRegioTool">menu tool keys</see> defined for the<br/>
            /// context menu associated  with the template explorer.
            ///</summary>
            /// <remarks>
            /// This class is replaced by the MenuToolKeys.TemplateExplorer class in the SymeLor.GeoMarketing.Gui assembly
            /// </remarks>
            [Obsolete("This class is replaced by the MenuToolKeys.TemplateExplorer class in the SymeLor.GeoMarketing.Gui assembly")]
            public class TemplateExplorer
            {
                ///<summary>
                ///<para>When clicked reloads the templates from disk.</para>
                ///</summary>
                public const string Refresh = "Refresh";

                ///<summary>
                ///<para>When clicked displays a dialog allowing to change the top level template folder.</para>
                ///</summary>
                public const string ChangePath = "ChangePath";

                ///<summary>
                ///<para>Returns a string array with all known template explorer tool keys.</para>
                ///</summary>
                ///<returns>A string array filled with all template explorer tool keys.</returns>
                public static string[] GetKeys()
                {
                    return (new string[] { Refresh, ChangePath });
                }
            }

            #endregion

            #region LayerTable subclass

            ///<summary>
            ///Provides easy access to the <see cref="IRegioTool">menu tool keys</see> defined for the<br/>
            /// context menu associated  with the <see cref="Layer.LayerTable">layer table</see>.
            ///</summary>
            /// <remarks>
            /// This class is replaced by the MenuToolKeys.LayerTable class in the SymeLor.GeoMarketing.Gui assembly
            /// </remarks>
            [Obsolete("This class is replaced by the MenuToolKeys.LayerTable class in the SymeLor.GeoMarketing.Gui assembly")]
            public class LayerTable
            {
                ///<summary>
                ///<para>When clicked copies the selected cell to the clipboard.</para>
                ///</summary>
                public const string Copy = "Copy";

                ///<summary>
                ///<para>When clicked pastes the clipboard cell content to the layer table.</para>
                ///</summary>
                public const string Paste = "Paste";

                ///<summary>
                ///<para>When clicked creates a new column in the layer table.</para>
                ///</summary>
                public const string NewColumn = "NewColumn";

                ///<summary>
                ///<para>When clicked displays a dialog to enter a new column title.</para>
                ///</summary>
                public const string SetTitle = "SetTitle";

                ///<summary>
                ///<para>When clicked displays a dialog showing a list of current layer table columns with an option<br/>
                ///to hide / show a column.</para>
                ///</summary>
                public const string ShowHideColumns = "ShowHideColumns";

                ///<summary>
                ///<para>When clicked displays the fill up tool.</para>
                ///</summary>
                public const string FillUp = "FillUp";

                ///<summary>
                ///<para>When clicked deletes the selected columns.</para>
                ///</summary>
                public const string DeleteColumns = "DeleteColumns";

                ///<summary>
                ///<para>When clicked sorts the layer table.</para>
                ///</summary>
                public const string Sort = "Sort";

                ///<summary>
                ///<para>When clicked sorts ascending all columns in the layer table.</para>
                ///</summary>
                public const string SortUp = "SortUp";

                ///<summary>
                ///<para>When clicked sorts descending all columns in the layer table.</para>
                ///</summary>
                public const string SortDown = "SortDown";

                ///<summary>
                ///<para>When clicked sorts the layer table after multiple columns.</para>
                ///</summary>
                public const string SortMultiple = "SortMultiple";

                ///<summary>
                ///<para>When clicked displays column properties of the selected column.</para>
                ///</summary>
                public const string Properties = "Properties";

                ///<summary>
                ///<para>When clicked displays the structure dialog of the selected column.</para>
                ///</summary>
                public const string Structure = "Structure";

                ///<summary>
                ///<para>When clicked adjusts the column width of the selected column.</para>
                ///</summary>
                public const string AdjustColumnWidth = "AdjustColumnWidth";


                ///<summary>
                ///<para>Returns a string array with all known layer table tool keys.</para>
                ///</summary>
                ///<returns>A string array filled with all layer table tool keys.</returns>
                public static string[] GetKeys()
                {
                    // These keys are listed in alphabetical order, not in declaration order.
                    return (new string[] { AdjustColumnWidth, Copy, DeleteColumns, FillUp,
                    NewColumn, Paste, Properties, SetTitle, ShowHideColumns,
                    Sort, SortDown, SortMultiple, SortUp, Structure});
                }

            }

            #endregion

            #region Layout subclass

            ///<summary>
            ///Provides easy access to the <see cref="IRegioTool">menu tool keys</see> defined for the<br/>
            /// context menu associated  with the <see cref="Layout">layout</see>.
            ///</summary>
            /// <remarks>
            /// This class is replaced by the MenuToolKeys.Layout class in the SymeLor.GeoMarketing.Gui assembly
            /// </remarks>
            [Obsolete("This class is replaced by the MenuToolKeys.Layout class in the SymeLor.GeoMarketing.Gui assembly")]
            public class Layout
            {
                ///<summary>
                ///<para>When clicked deletes the selected element and copies it to the<br/>
                /// Windows clipboard.</para>
                ///</summary>
                public const string Cut = "Cut";

                ///<summary>
                ///<para>When clicked copies the selected element to the<br/>
                /// Windows clipboard.</para>
                ///</summary>
                public const string Copy = "Copy";

                ///<summary>
                ///<para>When clicked adds an element from the Windows clipboard.</para>
                ///</summary>
                public const string Paste = "Paste";

                ///<summary>
                ///<para>When clicked deletes the selected element and does not copy it to the<br/>
                /// Windows clipboard.</para>
                ///</summary>
                public const string Delete = "Delete";

                ///<summary>
                ///<para>When clicked edits the selected element.</para>
                ///</summary>
                public const string Edit = "Edit";

                ///<summary>
                ///<para>When clicked separates the selected (grouped) element.</para>
                ///</summary>
                public const string Separate = "Separate";

                ///<summary>
                ///<para>When clicked groups the selected elements.</para>
                ///</summary>
                public const string Group = "Group";

                ///<summary>
                ///<para>When clicked ungroups the selected element.</para>
                ///</summary>
                public const string Ungroup = "Ungroup";

                ///<summary>
                ///<para>When clicked displays the properties of the selected element.</para>
                ///</summary>
                public const string Properties = "Properties";

                ///<summary>
                ///<para>When clicked the layout is scaled to show all elements.</para>
                ///</summary>
                public const string Overview = "Overview";

                ///<summary>
                ///<para>When clicked the content of the attribute table assigned to the<br/>
                /// selected map is displayed.</para>
                ///</summary>
                public const string ShowTable = "ShowTable";

                ///<summary>
                ///<para>When clicked display area of the selected map canvas is copied<br/>
                /// to the Windows clipboard.</para>
                ///</summary>
                public const string CopyMapLayer = "CopyMapLayer";

                ///<summary>
                ///<para>When clicked adds an map layer from the Windows clipboard to the<br/>
                /// layout. The elements of the map layer are not grouped but added<br/>
                /// individually to the work layer.</para>
                ///</summary>
                public const string PasteMapLayer = "PasteMapLayer";

                ///<summary>
                ///<para>When clicked the layout page is displayed in maximimum size<br/>
                /// independent of the output device.</para>
                ///</summary>
                public const string Presentation = "Presentation";

                ///<summary>
                ///<para>When clicked the layout is displayed in normal layout mode.</para>
                ///</summary>
                public const string LayoutMode = "LayoutMode";

                ///<summary>
                ///<para>When clicked displays a dialog to set a hyperlink to the selected<br/>
                /// element of the layout.</para>
                ///</summary>
                public const string Hyperlink = "Hyperlink";

                ///<summary>
                ///<para>Returns a string array with all known layout tool keys.</para>
                ///</summary>
                ///<returns>A string array filled with all layout tool keys.</returns>
                public static string[] GetKeys()
                {
                    // Each constant must be listed in this array so that enumeration covers all
                    // layout keys.
                    return (new string[] {
                    Cut, Copy, Paste, Delete, Edit, Separate,
                    Group, Ungroup, Properties, Overview, ShowTable,
                    CopyMapLayer, PasteMapLayer, Presentation,
                    LayoutMode, Hyperlink});
                }
            }

            #endregion

            #region Main subclass

            ///<summary>
            ///Provides easy access to the <see cref="IRegioTool">menu tool keys</see> defined for the<br/>
            ///<see cref="IRegioMenu">main menu</see>.
            ///</summary>
            /// <remarks>
            /// This class is replaced by the MenuToolKeys.Main class in the SymeLor.GeoMarketing.Gui assembly
            /// </remarks>
            [Obsolete("This class is replaced by the MenuToolKeys.Main class in the SymeLor.GeoMarketing.Gui assembly")]
            public class Main
            {
                #region "File" menu keys

                ///<summary>
                ///<para>The key for the main "File" menu item.</para>
                ///</summary>
                public const string File = "File";

                ///<summary>
                ///<para>When clicked a new empty project is created.</para>
                ///</summary>
                public const string FileNewProject = "FileNewProject";

                ///<summary>
                ///<para>When clicked the project open dialog is displayed.</para>
                ///</summary>
                public const string FileOpenProject = "FileOpenProject";

                ///<summary>
                ///<para>When clicked the project is closed and all resources are removed<br/>from project explorer.</para>
                ///</summary>
                public const string FileCloseProject = "FileCloseProject";

                ///<summary>
                ///<para>When clicked a dialog showing a list of available layout templates<br/>
                ///is displayed allowing to create a new layout using the template.</para>
                ///</summary>
                public const string FileNewLayout = "FileNewLayout";

                ///<summary>
                ///<para>When clicked the page format of the active layout is changed to A4 decimal,<br/>
                /// A4 inch, A2 decimal or A2 inch.</para>
                ///</summary>
                public const string FilePageSetup = "FilePageSetup";

                ///<summary>
                ///<para>When clicked the orientation of the page format of the active layout is changed to portrait,<br/>
                /// portrait inch, landscape or landscape inch</para>
                ///</summary>
                public const string FileTogglePageFormat = "FileTogglePageFormat";

                ///<summary>
                ///<para>When clicked the project will be saved in its current state.</para>
                ///</summary>
                public const string FileSave = "FileSave";

                ///<summary>
                ///<para>When clicked all resources in the project explorer will be saved.</para>
                ///</summary>
                public const string FileSaveAll = "FileSaveAll";

                ///<summary>
                ///<para>When clicked displays a list of recently used projects.</para>
                ///</summary>
                public const string FileRecentProjects = "FileRecentProjects";

                ///<summary>
                ///<para>When clicked closes all windows and exits the application.</para>
                ///</summary>
                public const string FileExit = "FileExit";

                ///<summary>
                ///<para>When clicked displays a submenu to select import from ForMap, ASCII,<br/>
                ///Cartes, CSV, or MapInfo data files.</para>
                ///</summary>
                public const string FileImport = "FileImport";

                ///<summary>
                ///<para>When clicked displays a submenu to select export of a layout, a map canvas,<br/>
                ///a query or a symbol to ASCII, CSV, MapInfo or Object data files.</para>
                ///</summary>
                public const string FileExport = "FileExport";

                ///<summary>
                ///<para>When clicked displays a submenu to select send layout or map by mail.</para>
                ///</summary>
                public const string FileSendAsMail = "FileSendAsMail";

                ///<summary>
                ///<para>When clicked the active layout will be printed.</para>
                ///</summary>
                public const string FilePrint = "FilePrint";

                ///<summary>
                ///<para>When clicked the print preview dialog for the printing of the active layout will be displayed.</para>
                ///</summary>
                public const string FilePrintPreview = "FilePrintPreview";

                ///<summary>
                ///<para>When clicked displays the printer setup dialog.</para>
                ///</summary>
                public const string FilePrinterSetup = "FilePrinterSetup";

                ///<summary>
                ///<para>When clicked displays a submenu to select tranfer layer data.</para>
                ///</summary>
                public const string FileTransferLayerData = "FileTransferLayerData";

                ///<summary>
                ///<para>When clicked displays a dialog showing a list of layouts in the current project<br/>
                /// and allows to print them to printer or to file.</para>
                ///</summary>
                public const string FilePrintMultipleLayouts = "FilePrintMultipleLayouts";

                ///<summary>
                ///<para>When clicked opens a slideshow with all layouts in the current project.</para>
                ///</summary>
                public const string FileSlideshow = "FileSlideshow";

                ///<summary>
                ///<para>When clicked opens view to organize resources in the current project.</para>
                ///</summary>
                public const string FileReorg = "FileReorg";

                ///<summary>
                ///<para>When clicked saves project under a new name.</para>
                ///</summary>
                public const string FileSaveAs = "FileSaveAs";

                ///<summary>
                ///<para>When clicked duplicates the active layout.</para>
                ///</summary>
                public const string FileDuplicateLayout = "FileDuplicateLayout";

                ///<summary>
                ///<para>When clicked sends the active map as mail with status export dialog.</para>
                ///</summary>
                public const string FileSendMapAsMail = "FileSendMapAsMail";
                #endregion
                #region "Edit" menu keys
                ///<summary>
                ///<para>The key for the main "Edit" menu item.</para>
                ///</summary>
                public const string Edit = "Edit";

                ///<summary>
                ///<para>When clicked deletes the selection on the layout from the layout and copies it to the clipboard.</para>
                ///</summary>
                public const string EditCut = "EditCut";

                ///<summary>
                ///<para>When clicked copies the selection on the layout to the clipboard.</para>
                ///</summary>
                public const string EditCopy = "EditCopy";

                ///<summary>
                ///<para>When clicked pastes the content of the clipboard to the layout.</para>
                ///</summary>
                public const string EditPaste = "EditPaste";

                ///<summary>
                ///<para>When clicked the latest action on the layout is undone.</para>
                ///<para><b>This tool has no longer any functionality</b></para>
                ///</summary>
                public const string EditUndo = "EditUndo";

                ///<summary>
                ///<para>When clicked an undone action on the layout is repeated.</para>
                ///<para><b>This tool has no longer any functionality</b></para>
                ///</summary>
                public const string EditRedo = "EditRedo";

                ///<summary>
                ///<para>Not used menu item with same function as EditSelectClick.</para>
                ///</summary>
                public const string EditSelect = "EditSelect";

                ///<summary>
                ///<para>Not used menu item with same function as EditSelectClick.</para>
                ///</summary>
                public const string EditSelect1 = "EditSelect1";

                ///<summary>
                ///<para>When clicked the next action performed will be a selection of a point<br/>
                ///on the selected layout.</para>
                ///</summary>
                public const string EditSelectClick = "EditSelectClick";

                ///<summary>
                ///<para>When clicked the next action performed will be a selection of a circle<br/>
                ///on the selected layout.</para>
                ///</summary>
                public const string EditSelectByRadius = "EditSelectByRadius";

                ///<summary>
                ///<para>When clicked the next action performed will be a selection of a polygon<br/>
                ///on the selected layout.</para>
                ///</summary>
                public const string EditSelectByPolygon = "EditSelectByPolygon";

                ///<summary>
                ///<para>When clicked all elements of the selected layout will be selected.</para>
                ///</summary>
                public const string EditSelectAll = "EditSelectAll";

                ///<summary>
                ///<para>When clicked all elements of the selected layout will be selected<br/>
                ///that were not selected before and all selected objects will be<br/>
                ///unselected.</para>
                ///</summary>
                public const string EditSelectReverse = "EditSelectReverse";

                ///<summary>
                ///<para>When clicked the currently selected element is shifted to the top.</para>
                ///</summary>
                public const string EditSelectedToTop = "EditSelectedToTop";

                ///<summary>
                ///<para>When clicked the elements from the top to the first selected element<br/>
                ///are selected.</para>
                ///</summary>
                public const string EditSelectUpToFirst = "EditSelectUpToFirst";

                ///<summary>
                ///<para>When clicked the elements from the bottom to last selected element<br/>
                ///are selected.</para>
                ///</summary>
                public const string EditSelectDownToLast = "EditSelectDownToLast";

                ///<summary>
                ///<para>When clicked all elements on the layout will be deselected.</para>
                ///</summary>
                public const string EditSelectReset = "EditSelectReset";

                ///<summary>
                ///<para>"EditGroup" menu item is not used because the submenu is replaced by the EditGroupGroup and EditGroupUngroup menu keys.</para>
                ///</summary>
                public const string EditGroup = "EditGroup";

                ///<summary>
                ///<para>When clicked the selected elements on the layout are grouped.</para>
                ///</summary>
                public const string EditGroupGroup = "EditGroupGroup";

                ///<summary>
                ///<para>When clicked the selected elements or the selected group on the layout are.</para>
                ///</summary>
                public const string EditGroupUngroup = "EditGroupUngroup";

                ///<summary>
                ///<para>When clicked the selected elements on the layout are deleted.</para>
                ///</summary>
                public const string EditDelete = "EditDelete";

                ///<summary>
                ///<para>When clicked a dialog to search ItemNames or item values is displayed.</para>
                ///</summary>
                public const string EditFind = "Find";

                ///<summary>
                ///<para>This is the tool for the copy all matching parameters action: When the tool button is pressed on the toolbar the selected layout element's parameters<br/>
                ///are copied in the format brush. When the there is a single  mouse button click the properties are pasted to the selected objects. When the user double clicks both views and all their content are pasted to the target view</para>
                ///</summary>
                public const string EditPasteFormat = "EditPasteFormat";
                #endregion
                #region "View" menu keys
                ///<summary>
                ///<para>The key for the main "View" menu item.</para>
                ///</summary>
                public const string View = "View";

                ///<summary>
                ///<para>When clicked the project explorer is displayed.</para>
                ///<para><b>This tool has no longer any functionality</b></para>
                ///</summary>
                public const string ViewLayercontrol = "ViewLayercontrol";

                ///<summary>
                ///<para>When clicked the project explorer is displayed allowing to select layouts and layer<br/>
                ///from the current project.</para>
                ///</summary>
                public const string ViewProjectExplorer = "ViewProjectExplorer";

                ///<summary>
                ///<para>When clicked the template explorer is displayed allowing to select layout, layer and<br/>
                ///image templates.</para>
                ///</summary>
                public const string ViewTemplates = "ViewTemplates";

                ///<summary>
                ///<para>Currently not used because a submenu is necessary.</para>
                ///</summary>
                public const string ViewLayout = "ViewLayout";

                ///<summary>
                ///<para>When clicked a dialog to set the layout zoom factor to some commonly used values<br/>
                ///or to a value entered by the user is displayed.</para>
                ///</summary>
                public const string ViewZoom = "ViewZoom";

                ///<summary>
                ///<para>When clicked the current layout is refreshed.</para>
                ///</summary>
                public const string ViewRefresh = "ViewRefresh";

                ///<summary>
                ///<para>When clicked all layouts are closed and then reopened from the currently setted template folder.</para>
                ///</summary>
                public const string ViewSetDefault = "ViewSetDefault";

                ///<summary>
                ///<para>When clicked the info browser is displayed if this feature was enabled in the configuration file.</para>
                ///</summary>
                public const string ViewInfoBrowser = "ViewInfoBrowser";

                ///<summary>
                ///<para>When clicked the NumericLayerValues window is displayed. This is a general host for controls visualizing results of calculations. </para>
                ///</summary>
                public const string ViewNumericLayerValues = "ViewNumericLayerValues";
                #endregion
                #region "Insert" menu keys
                ///<summary>
                ///<para>The key for the main "Insert" menu item.</para>
                ///</summary>
                public const string Insert = "Insert";

                ///<summary>
                ///<para>Not used menu item because a submenu is available.</para>
                ///</summary>
                public const string InsertObjects = "InsertObjects";

                ///<summary>
                ///<para>When clicked the next action performed will be the insertion of a rectangle<br/>
                ///on the selected layout.</para>
                ///</summary>
                public const string InsertRect = "InsertRect";

                ///<summary>
                ///<para>When clicked the next action performed will be the insertion of a circle<br/>
                ///on the selected layout.</para>
                ///</summary>
                public const string InsertCircle = "InsertCircle";

                ///<summary>
                ///<para>When clicked the next action performed will be the insertion of a round rectangle<br/>
                ///on the selected layout.</para>
                ///</summary>
                public const string InsertRoundRect = "InsertRoundRect";

                ///<summary>
                ///<para>When clicked the next action performed will be the insertion of a polyline<br/>
                ///on the selected layout.</para>
                ///</summary>
                public const string InsertPolyline = "InsertPolyline";

                ///<summary>
                ///<para>When clicked the next action performed will be the insertion of a polygon<br/>
                ///on the selected layout.</para>
                ///</summary>
                public const string InsertPolygon = "InsertPolygon";

                ///<summary>
                ///<para>When clicked the next action performed will be the insertion of a star<br/>
                ///on the selected layout.</para>
                ///</summary>
                public const string InsertPoint = "InsertPoint";

                ///<summary>
                ///<para>When clicked the next action performed will be the insertion of a text element<br/>
                ///on the selected layout.</para>
                ///</summary>
                public const string InsertText = "InsertText";

                ///<summary>
                ///<para>When clicked a dialog for open or creation of an OLE document is displayed.</para>
                ///</summary>
                public const string InsertOle = "InsertOle";

                ///<summary>
                ///<para>When clicked a dialog is shown to select a map to be inserted.</para>
                ///</summary>
                public const string InsertMap = "InsertMap";

                ///<summary>
                ///<para>When clicked a dialog is shown to select a symbol file and insert the symbol into the active layout.</para>
                ///</summary>
                public const string InsertSymbolFromFile = "InsertSymbolFromFile";

                ///<summary>
                ///<para>When clicked the symbol selected in the palette will be inserted to the active layout.</para>
                ///</summary>
                public const string InsertSymbolFromPalette = "InsertSymbolFromPalette";
                #endregion
                #region "Map" menu keys
                ///<summary>
                ///<para>The key for the main "Map" menu item.</para>
                ///</summary>
                public const string Map = "Map";

                ///<summary>
                ///<para>When clicked the next performed click on the active map canvas will zoom in by a factor of 2.</para>
                ///</summary>
                public const string MapSectionZoom = "MapSectionZoom";

                ///<summary>
                ///<para>When clicked the map zoom will return to the previous zoom.</para>
                ///</summary>
                public const string MapSectionZoomBack = "MapSectionZoomBack";

                ///<summary>
                ///<para>When clicked the next performed click on the active layout will pan the click point<br/>
                ///to the mitte of the layout i.e. the map is dragged by the cursor.</para>
                ///</summary>
                public const string MapSectionPan = "MapSectionPan";

                ///<summary>
                ///<para>When clicked the selected map will be zoomed to fit the currently layout in normal layout mode.</para>
                ///</summary>
                public const string MapSectionFit = "MapSectionFit";

                ///<summary>
                ///<para>"MapSectionFit1" not used because the menu will show the content of a submenu.</para>
                ///</summary>
                public const string MapSectionFit1 = "MapSectionFit1";

                ///<summary>
                ///<para>When clicked the selected map will be zoomed to fit all visible objects in the active layout.</para>
                ///</summary>
                public const string MapSectionFitAll = "MapSectionFitAll";

                ///<summary>
                ///<para>When clicked the selected map will be zoomed to fit all layer with working domains.</para>
                ///</summary>
                public const string MapSectionFitWork = "MapSectionFitWork";

                ///<summary>
                ///<para>When clicked the selected map will be zoomed to fit all selected visible objects in the active layout.</para>
                ///</summary>
                public const string MapSectionFitSelected = "MapSectionFitSelected";

                ///<summary>
                ///<para>When clicked a dialog for projection settings is shown</para>
                ///</summary>
                public const string MapPerspective = "MapPerspective";

                ///<summary>
                ///<para>When clicked a dialog is shown to select a field for the caption of the selected map layer.</para>
                ///</summary>
                public const string MapCaption = "MapCaption";

                ///<summary>
                ///<para>When clicked all captions for the selected map layer will be displayed.</para>
                ///</summary>
                public const string MapCaptionOn = "MapCaptionOn";

                ///<summary>
                ///<para>When clicked all captions for the selected map layer will be hidden.</para>
                ///</summary>
                public const string MapCaptionOff = "MapCaptionOff";

                ///<summary>
                ///<para>When clicked a dialog for selecting the database field shown as caption is displayed.</para>
                ///</summary>
                public const string MapCaptionConfig = "MapCaptionConfig";

                ///<summary>
                ///<para>When clicked a dialog for selecting the database fields concatenated to the caption is displayed.</para>
                ///</summary>
                public const string MapCaptionColumns = "MapCaptionColumns";

                ///<summary>
                ///<para>When clicked a dialog to select a column of the attribute table to hide or show the<br/>
                ///symbol of the associated objecct is displayed.</para>
                ///</summary>
                public const string MapShowHideObjects = "MapShowHideObjects";

                ///<summary>
                ///<para>"MapShowHideObjects1" not used because the submenu does not exist anymore.</para>
                ///</summary>
                public const string MapShowHideObjects1 = "MapShowHideObjects1";

                ///<summary>
                ///<para>When clicked the tool for show objects without hidden attribute combinations is activated<br/>
                ///for the next map.</para>
                ///</summary>
                public const string MapShowObjects = "MapShowObjects";

                ///<summary>
                ///<para>When clicked the tool for hiding all not showable attribute combinations is activated<br/>
                ///for the next map.</para>
                ///</summary>
                public const string MapHideObjects = "MapHideObjects";

                ///<summary>
                ///<para>When clicked all possible objects are shown on the selected map.</para>
                ///</summary>
                public const string MapShowAllObjects = "MapShowAllObjects";

                ///<summary>
                ///<para>When clicked all possible and not selected objects are hidden on the selected map.</para>
                ///</summary>
                public const string MapHideAllObjectsExceptSelected = "MapHideAllObjectsExceptSelected";

                ///<summary>
                ///<para>"MapAggregate" not used because a submenue is displayed.</para>
                ///</summary>
                public const string MapAggregate = "MapAggregate";

                ///<summary>
                ///<para>"MapAggregate1" not used because a submenu is displayed.</para>
                ///</summary>
                public const string MapAggregate1 = "MapAggregate1";

                ///<summary>
                ///<para>When clicked a dialog is shown to select a column of the attribute table of the selected<br/>
                ///map to aggregate on attribute basis or from a map with lower hierarchie level to a column of<br/>
                ///the attribute table of the selected map.</para>
                ///</summary>
                public const string MapAggregateObjects = "MapAggregateObjects";

                ///<summary>
                ///<para>When clicked a dialog is shown to add selected map layer to selected owner layer.</para>
                ///</summary>
                public const string MapAddToOwner = "MapAddToOwner";

                ///<summary>
                ///<para>When clicked selected map layer is removed from its owner map layer.</para>
                ///</summary>
                public const string MapRemoveFromOwner = "MapRemoveFromOwner";

                ///<summary>
                ///<para>When clicked a dialog is shown to aggregate selected map layers on one hierarchy level.</para>
                ///</summary>
                public const string MapRearrangeObjects = "MapRearrangeObjects";

                ///<summary>
                ///<para>When clicked a dialog is shown to insert or edit scale on selected map.</para>
                ///</summary>
                public const string MapScale = "MapScale";

                ///<summary>
                ///<para>When clicked the next action performed is a click on a layout during which<br/>
                ///a dialog is opened allowing to insert a north arrow at the clicked position.</para>
                ///</summary>
                public const string MapNorthArrow = "NorthArrow";

                ///<summary>
                ///<para>When clicked a dialog is shown to change the projection of the selected map.</para>
                ///</summary>
                public const string MapProjection = "MapProjection";

                ///<summary>
                ///<para>When clicked a submenu for all bookmark menu items is displayed in the menu.</para>
                ///</summary>
                public const string MapBookmarks = "MapBookmarks";

                ///<summary>
                ///<para>When clicked a new bookmark is created.</para>
                ///</summary>
                public const string MapNewBookmark = "MapNewBookmark";

                ///<summary>
                ///<para>When clicked a submenu is displayed with all bookmarks available in the actual map.</para>
                ///</summary>
                public const string MapGotoBookmark = "MapGotoBookmark";

                ///<summary>
                ///<para>When clicked a dialog is shown to edit existing bookmarks.</para>
                ///</summary>
                public const string MapManageBookmarks = "MapManageBookmarks";

                ///<summary>
                ///<para>When clicked the viewport of the previous bookmark in the list is shown.</para>
                ///</summary>
                public const string MapBookmarkNext = "MapBookmarkNext";

                ///<summary>
                ///<para>When clicked the viewport of the next bookmark in the list is shown.</para>
                ///</summary>
                public const string MapBookmarkPrevious = "MapBookmarkPrevious";

                ///<summary>
                ///<para>When clicked a dialog is shown to generate complete atlases according to the settings</para>
                ///</summary>
                public const string MapLayoutGenerator = "MapLayoutGenerator";

                ///<summary>
                ///<para>When clicked a dialog is shown to add a geo object with a lookup function to a selected geo layer's attribute table</para>
                ///</summary>
                public const string MapAddGeoObject = "MapAddGeoObject";

                ///<summary>
                ///<para>When clicked creates a map layer bound to a selection</para>
                ///</summary>
                public const string MapSelection = "MapSelection";

                ///<summary>
                ///<para>When clicked a dialog is shown to create centric circles around a selected object</para>
                ///</summary>
                public const string MapCreateCircles = "MapCreateCircles";

                ///<summary>
                ///<para>When clicked all caption labels of selected map layer will be constructed from all object properties<br/>
                ///in selected map layer's attribute table exept found one.</para>
                ///</summary>
                public const string MapCaptionAllProps = "MapCaptionAllProps";

                ///<summary>
                ///<para>When clicked the display area of the selected map canvas is copied<br/>
                ///to the Windows clipboard as workgroup. The elements of the workgroup are grouped and<br/>
                ///can be placed as group or as individual elements on the layout work layer.</para>
                ///</summary>
                public const string MapCopyArea = "MapCopyArea";

                ///<summary>
                ///<para>When clicked a workgroup is shown from Clipboard enabeling the user to move it freely<br/>
                ///around within the application by means of drag and drop functionality.</para>
                ///</summary>
                public const string MapPasteArea = "MapPasteArea";

                ///<summary>
                ///<para>When clicked a dialog is shown to load default settings to the selected map layers.</para>
                ///</summary>
                public const string MapLoadLayerDefaultSettings = "MapLoadLayerDefaultSettings";

                ///<summary>
                ///<para>When clicked a dialog is shown to save the tool settings of the selected map layers to the default settings.</para>
                ///</summary>
                public const string MapSaveLayerDefaultSettings = "MapSaveLayerDefaultSettings";

                ///<summary>
                ///<para>When clicked an event for displaying the distances of all geoobjects in the first map layer to the first geoobject<br/>
                ///of the second map layer is raised.</para>
                ///</summary>
                public const string MapShowDistance = "MapShowDistance";

                ///<summary>
                ///<para>Shows the quick info view.</para>
                ///</summary>
                public const string MapShowQuickInfo = "MapShowQuickInfo";

                ///<summary>
                ///<para>Toggles the grid view.</para>
                ///</summary>
                public const string MapGrid = "MapGrid";

                ///<summary>
                ///<para>Inserts an object legend into the layout.</para>
                ///</summary>
                public const string MapInsertObjectLegend = "MapInsertObjectLegend";

                #endregion
                #region "Shading" menu keys
                ///<summary>
                ///<para>The key for the main "Shading" menu item.</para>
                ///</summary>
                public const string Shading = "Shading";

                ///<summary>
                ///<para>When clicked a dialog for the use of transparent maps is displayed.</para>
                ///</summary>
                public const string ShadingTransparent = "ShadingTransparent";

                ///<summary>
                ///<para> "ShadingIndividual" not used because the submenu is available</para>
                ///</summary>
                public const string ShadingIndividual = "ShadingIndividual";

                ///<summary>
                ///<para>When clicked a dialog for a simple shading is displayed. All geo objects<br/>
                ///will be shaded automatically by an equidistant class formation.</para>
                ///</summary>
                public const string ShadingSimple = "ShadingSimple";

                ///<summary>
                ///<para>When clicked a dialog for a portfolio shading is displayed. The geo objects<br/>
                ///will be shaded with a progressive shading portfolio and classification.</para>
                ///</summary>
                public const string ShadingPortfolio = "ShadingPortfolio";

                ///<summary>
                ///<para>When clicked a dialog for a symbol portfolio shading is displayed.<br/>
                ///The symbol of geo objects will be changes with a symbol portfolio.</para>
                ///</summary>
                public const string ShadingSymbolPortfolio = "ShadingSymbolPortfolio";

                ///<summary>
                ///<para>When clicked a dialog for a dotdensity shading is displayed.<br/>
                ///The geo objects will be shaded with symbol or pixels for local additon<br/>
                ///or local subtraction method.</para>
                ///</summary>
                public const string ShadingDotDensity = "ShadingDotDensity";

                ///<summary>
                ///<para>When clicked a dialog for a characteristic shading is displayed.<br/>
                ///The geo objects will be shaded with distinct or gradient symbols.<br/>
                ///A characteristic shading is a qualitative shading in contraste to the others<br/>
                ///which are quantitative shadings.</para>
                ///</summary>
                public const string ShadingCharacteristics = "ShadingCategory";

                ///<summary>
                ///<para>When clicked a dialog for a proportional shading is displayed.<br/>
                ///The geo objects will be shaded with symbols with a constant or variable size.</para>
                ///</summary>
                public const string ShadingSymbol = "ShadingSymbol";

                ///<summary>
                ///<para>When clicked a dialog for a 3D prism shading is displayed.<br/>
                ///The geo objects will be shaded with a 3 dimensional symbol.</para>
                ///</summary>
                public const string ShadingPrism = "ShadingPrism";

                ///<summary>
                ///<para>When clicked a dialog for a chart shading is displayed.<br/>
                ///The geo objects will be shaded with a progressive<br/>
                ///series of charts using the chart table.</para>
                ///</summary>
                public const string ShadingChart = "ShadingChart";

                ///<summary>
                ///<para>When clicked a dialog for a grid shading is displayed. The geo objects<br/>
                ///will be shaded with a progressive shading portfolio and classification.</para>
                ///</summary>
                public const string ShadingGrid = "ShadingGrid";

                ///<summary>
                ///<para>When clicked a dialog for a ABC shading is displayed.</para>
                ///</summary>
                public const string ShadingABC = "ShadingABC";

                ///<summary>
                ///<para>When clicked a dialog for a ABC shading is displayed and the shading kind is already set to regional observation.</para>
                ///</summary>
                public const string ShadingRegABC = "ShadingRegABC";

                ///<summary>
                ///<para>When clicked a dialog for a distance shading on two locations is displayed.</para>
                ///</summary>
                public const string ShadingDist2Loc = "ShadingDist2Loc";

                ///<summary>
                ///<para>When clicked a dialog for a distance shading on two assigned locations is displayed.</para>
                ///</summary>
                public const string ShadingDist2AssLoc = "ShadingDist2AssLoc";

                ///<summary>
                ///<para>When clicked a dialog for a radial shading is displayed.</para>
                ///</summary>
                public const string ShadingRadial = "ShadingRadial";

                ///<summary>
                ///<para>When clicked a dialog for a radial shading is displayed and the store type is already set to regional observation.</para>
                ///</summary>
                public const string ShadingRegRadial = "ShadingRegRadial";

                ///<summary>
                ///<para>When clicked a dialog for a Rubini distance shading is displayed.</para>
                ///</summary>
                public const string ShadingRubiniDist = "ShadingRubiniDist";

                ///<summary>
                ///<para>When clicked a dialog for a Rubini characteristic shading is displayed</para>
                ///</summary>
                public const string ShadingRubiniChar = "ShadingRubiniChar";

                ///<summary>
                ///<para>When clicked a dialog for a star plot distance shading is displayed.</para>
                ///</summary>
                public const string ShadingStarDist = "ShadingStarDist";

                ///<summary>
                ///<para>When clicked a dialog for a star plot characteristic shading is displayed.</para>
                ///</summary>
                public const string ShadingStarChar = "ShadingStarChar";

                ///<summary>
                ///<para>Not used because a submenu is available.</para>
                ///</summary>
                public const string ShadingRubini = "ShadingRubini";

                ///<summary>
                ///<para>Not used because a submenu is available.</para>
                ///</summary>
                public const string ShadingStar = "ShadingStar";

                ///<summary>
                ///<para>When clicked a dialog for a symbol based tools e.g Peter-Huber-Projection, Natural Breaks, is displayed.</para>
                ///</summary>
                public const string ShadingTools = "ShadingTools";

                ///<summary>
                ///<para>When clicked a dialog is displayed in which shading styles are selected step by step.</para>
                ///</summary>
                public const string ShadingWizard = "ShadingWizard";

                ///<summary>
                ///<para>When clicked a dialog for a proportional shading by pictograms is displayed.</para>
                ///</summary>
                public const string ShadingPictogram = "ShadingPictogram";

                ///<summary>
                ///<para>When clicked a dialog for proportional 3D shading by a symbol portfolio is displayed.</para>
                ///</summary>
                public const string ShadingSymbol3DPortfolio = "ShadingSymbol3DPortfolio";

                #endregion
                #region "Table" menu keys
                ///<summary>
                ///<para>The key for the main "Table" menu item.</para>
                ///</summary>
                public const string Table = "Table";

                ///<summary>
                ///<para>When clicked a dialog for table structure operations is displayed.<br/>
                ///The content of selected columns can be merged into one column, the content<br/>
                ///can be devided from one column to minimal three columns or the unit of measurement<br/>
                ///of a column (value unit) can be changed.<br/>
                ///The operations are available for the selected layer table and only the operations<br/>
                ///which are meaningfully for the selected kind of column will be shown</para>
                ///</summary>
                public const string TableStructure = "TableStructure";

                ///<summary>
                ///<para>When clicked a dialog is displayed in which column sorting can be defined for the selected layer.</para>
                ///</summary>
                public const string TableSort = "TableSort";

                ///<summary>
                ///<para>When clicked a dialog with a checklist of all columns in the layers attribute table is shown to hide or show selected columns.</para>
                ///</summary>
                public const string TableShowHideColumns = "TableShowHideColumns";

                ///<summary>
                ///<para>When clicked a dialog for the parameters of the selected columns is displayed.<br/>
                ///The menu tools of the layer tables context menu are also available in this menu</para>
                ///</summary>
                public const string TableColumnProperties = "TableColumnProperties";

                #endregion
                #region "Format" menu keys
                ///<summary>
                ///<para>The key for the main "Format" menu item.</para>
                ///</summary>
                public const string Format = "Format";

                ///<summary>
                ///<para>When clicked a dialog to set the appearance of the selected objects is shown.</para>
                ///</summary>
                public const string FormatProperty = "FormatProperty";

                ///<summary>
                ///<para>When clicked the tool to transfer common appearance properties from one to other graphical objects.</para>
                ///</summary>
                public const string FormatPipette = "FormatPipette";

                ///<summary>
                ///<para>When clicked a dialog to set fill properties of the selected objects is shown.</para>
                ///</summary>
                public const string FormatFill = "FormatFill";

                ///<summary>
                ///<para>When clicked a dialog to set fill spread properties of the selected objects is shown.</para>
                ///</summary>
                public const string FormatFillSpread = "FormatFillSpread";

                ///<summary>
                ///<para>When clicked a dialog to set the pen properties of the selected objects is shown.</para>
                ///</summary>
                public const string FormatLine = "FormatLine";

                ///<summary>
                ///<para>When clicked a dialog to set the symbol properties of the selected objects is shown.</para>
                ///</summary>
                public const string FormatSymbol = "FormatSymbol";

                ///<summary>
                ///<para>When clicked a dialog to set the font properties of the selected object is shown.</para>
                ///</summary>
                public const string FormatFont = "FormatFont";

                ///<summary>
                ///<para>When clicked a dialog to set the shadow properties of the selected object is shown.</para>
                ///</summary>
                public const string FormatShadow = "FormatShadow";

                ///<summary>
                ///<para>When clicked a dialog to set the text alignemt properties of the selected object is shown.</para>
                ///</summary>
                public const string FormatTextAlignment = "FormatTextAlignment";

                ///<summary>
                ///<para>When clicked the palette is raised.</para>
                ///</summary>
                public const string FormatPalette = "FormatPalette";

                ///<summary>
                ///<para>"FormatOrder" is not used because a submenu is available.</para>
                ///</summary>
                public const string FormatOrder = "FormatOrder";

                ///<summary>
                ///<para>When clicked the selected objects are moved to the top of the<br/>
                ///layout z-order.</para>
                ///</summary>
                public const string FormatOrderToFront = "FormatOrderToFront";

                ///<summary>
                ///<para>When clicked the selected objects are moved to the bottom of the<br/>
                ///layout z-order.</para>
                ///</summary>
                public const string FormatOrderToBack = "FormatOrderToBack";

                ///<summary>
                ///<para>When clicked the selected objects are moved up one step in the<br/>
                ///layout z-order.</para>
                ///</summary>
                public const string FormatOrderOneUp = "FormatOrderOneUp";

                ///<summary>
                ///<para>When clicked the selected objects are moved down one step in the<br/>
                ///layout z-order.</para>
                ///</summary>
                public const string FormatOrderOneDown = "FormatOrderOneDown";

                ///<summary>
                ///<para>"FormatAlignment" is not used because a submenu is available</para>
                ///</summary>
                public const string FormatAlignment = "FormatAlignment";

                ///<summary>
                ///<para>When clicked all selected layout objects are aligned at the left hand side of the<br/>
                ///layout selection rectangle.</para>
                ///</summary>
                public const string FormatAlignLeft = "FormatAlignLeft";

                ///<summary>
                ///<para>When clicked all selected layout objects are aligned at the right hand side of the<br/>
                ///layout selection rectangle.</para>
                ///</summary>
                public const string FormatAlignRight = "FormatAlignRight";

                ///<summary>
                ///<para>When clicked all selected layout objects are aligned at the top side of the<br/>
                ///layout selection rectangle.</para>
                ///</summary>
                public const string FormatAlignTop = "FormatAlignTop";

                ///<summary>
                ///<para>When clicked all selected layout objects are aligned at the bottom side of the<br/>
                ///layout selection rectangle.</para>
                ///</summary>
                public const string FormatAlignBottom = "FormatAlignBottom";

                ///<summary>
                ///<para>When clicked all selected layout objects are aligned(centered) at the layout selection<br/>
                ///rectangle's vertical axis line.</para>
                ///</summary>
                public const string FormatAlignVertical = "FormatAlignVertical";

                ///<summary>
                ///<para>When clicked all selected layout objects are aligned(centered) at the layout selection<br/>
                ///rectangle's horizontal axis line.</para>
                ///</summary>
                public const string FormatAlignHorizontal = "FormatAlignHorizontal";

                ///<summary>
                ///<para>"FormatArrange" is not used because a submenu is available</para>
                ///</summary>
                public const string FormatArrange = "FormatArrange";

                ///<summary>
                ///<para>When clicked all selected layout objects are horizontally arranged along the<br/>
                ///layout selection rectangle's horizontal axis such that they all have an equally<br/>
                ///horizontal distance to their respective neighbours.</para>
                ///</summary>
                public const string FormatArrangeHorizontal = "FormatArrangeHorizontal";

                ///<summary>
                ///<para>When clicked all selected layout objects are vertically arranged along the<br/>
                ///layout selection rectangle's horizontal axis such that they all have an equally<br/>
                ///vertical distance to their respective neighbours.</para>
                ///</summary>
                public const string FormatArrangeVertical = "FormatArrangeVertical";

                ///<summary>
                ///<para>"FormatSize" is not used because a submenu is available</para>
                ///</summary>
                public const string FormatSize = "FormatSize";

                ///<summary>
                ///<para>When clicked the selected layout object's height is set to the selected object's height.</para>
                ///</summary>
                public const string FormatSizeHeight = "FormatSizeHeight";

                ///<summary>
                ///<para>When clicked the selected layout object's width is set to the selected object's width.</para>
                ///</summary>
                public const string FormatSizeWidth = "FormatSizeWidth";

                ///<summary>
                ///<para>When clicked the selected layout object's width and height are set to the selected<br/>
                ///object's width and height.</para>
                ///</summary>
                public const string FormatSizeBoth = "FormatSizeBoth";

                ///<summary>
                ///<para>"FormatCenter" is not used because a submenu is available</para>
                ///</summary>
                public const string FormatCenter = "FormatCenter";

                ///<summary>
                ///<para>When clicked all selected layout objects are centered horizontally within its<br/>
                ///selection rectangle.</para>
                ///</summary>
                public const string FormatCenterHorizontal = "FormatCenterHorizontal";

                ///<summary>
                ///<para>When clicked all selected layout objects are centered vertically within its<br/>
                ///selection rectangle.</para>
                ///</summary>
                public const string FormatCenterVertical = "FormatCenterVertical";

                ///<summary>
                ///<para>When clicked a dialog for loading a user palette is shown.</para>
                ///</summary>
                public const string FormatPaletteLoad = "FormatPaletteLoad";

                ///<summary>
                ///<para>When clicked a dialog for saving the user palette is shown.</para>
                ///</summary>
                public const string FormatPaletteSave = "FormatPaletteSave";

                ///<summary>
                ///<para>When clicked the palette is set to the default values.</para>
                ///</summary>
                public const string FormatPaletteDefault = "FormatPaletteDefault";
                #endregion
                #region "Calculations" menu keys
                ///<summary>
                ///<para>The key for the main "Calculations" menu item.</para>
                ///</summary>
                public const string Calculations = "Calculations";

                ///<summary>
                ///<para>When clicked a dialog for calculating isochrone polygons is displayed.</para>
                ///</summary>
                public const string CalculationIsochrones = "CalculationIsochrones";

                ///<summary>
                ///<para>When clicked a dialog for calculation of areas on the selected map layer is shown.</para>
                ///</summary>
                public const string CalculateArea = "CalculateArea";

                ///<summary>
                ///<para>When clicked a dialog for calculation of length of polylines on the selected map layer is shown.</para>
                ///</summary>
                public const string CalculateLength = "CalculateLength";

                ///<summary>
                ///<para>When clicked a dialog for distance within one map layer is shown.</para>
                ///</summary>
                public const string CalculateDistance = "CalculateDistance";

                ///<summary>
                ///<para>When clicked a dialog for calculation of the nearest geoobject on the selected map layer is shown.</para>
                ///</summary>
                public const string CalculateDistanceToNextLocation = "CalculateDistanceToNextLocation";

                ///<summary>
                ///<para>When clicked a dialog for calculation the distance from the geoobject of the subpopulation<br/>
                /// to the respective directly assigned geoobject of the selected map layer.</para>
                ///</summary>
                public const string CalculateDistanceToAssignedLocation = "CalculateDistanceToAssignedLocation";

                ///<summary>
                ///<para>When clicked the calculation of voronoi polygons on the selected map layer is performed.</para>
                ///</summary>
                public const string CalculateVoronoi = "CalculateVoronoi";

                ///<summary>
                ///<para>When clicked a dialog for difference calculations on the attribute table of the selected layer is shown</para>
                ///</summary>
                public const string CalculationsDifference = "CalculationsDifference";

                ///<summary>
                ///<para>When clicked a dialog for quotient calculations on the attribute table of the selected layer is shown</para>
                ///</summary>
                public const string CalculationsQuotient = "CalculationsQuotient";

                ///<summary>
                ///<para>When clicked a dialog is shown to calculates the a table with index value, trend values and set columns</para>
                ///</summary>
                public const string CalculationsTrend = "CalculationsTrend";

                ///<summary>
                ///<para>When clicked a dialog for ABC calculations of the attribute table of the selected layer is shown</para>
                ///</summary>
                public const string CalculationsABC = "CalculationsABC";

                ///<summary>
                ///<para>When clicked a dialog for ranking of selected columns of the attribute table of the selected layer is shown</para>
                ///</summary>
                public const string CalculationsRanking = "CalculationsRanking";

                #endregion
                #region "Extras" menu keys
                ///<summary>
                ///<para>The key for the main "Extras" menu item.</para>
                ///</summary>
                public const string Extras = "Extras";

                ///<summary>
                ///<para>"ExtrasOptions" not used because a submenu is available.</para>
                ///</summary>
                public const string ExtrasOptions = "ExtrasOptions";

                ///<summary>
                ///<para>When clicked a dialog is raised where to select additional functionalities<br/>
                ///(plugins) for SymeLor GeoMarketing - Internet Edition 2017.</para>
                ///</summary>
                public const string ExtrasAddIns = "ExtrasAddIns";

                #endregion
                #region "Window" menu keys
                ///<summary>
                ///<para>The key for the main "Window" menu item.</para>
                ///</summary>
                public const string Window = "Window";

                ///<summary>
                ///<para>When clicked all layouts are aligned on horizontal axis.</para>
                ///</summary>
                public const string WindowAlignHorizontal = "WindowAlignHorizontal";

                ///<summary>
                ///<para>When clicked all layouts are aligned on vertical axis.</para>
                ///</summary>
                public const string WindowAlignVertical = "WindowAlignVertical";

                ///<summary>
                ///<para>When clicked all layouts are aligned step by step.</para>
                ///</summary>
                public const string WindowCascade = "WindowCascade";

                ///<summary>
                ///<para>When clicked all layout are closed.</para>
                ///</summary>
                public const string WindowCloseAll = "WindowCloseAll";

                ///<summary>
                ///<para>When clicked a list with title of all open views is shown to switch between<br/>
                ///the views</para>
                ///</summary>
                public const string WindowList = "WindowList";
                #endregion
                #region "Help" menu keys
                ///<summary>
                ///<para>The key for the main "Help" menu item.</para>
                ///</summary>
                public const string Help = "Help";

                ///<summary>
                ///<para>When clicked the HTML manual is opened.</para>
                ///</summary>
                public const string HelpContent = "HelpContent";

                ///<summary>
                ///<para>When clicked the content view of Windows help system is opened.</para>
                ///</summary>
                public const string HelpIndex = "HelpIndex";

                ///<summary>
                ///<para>When clicked the search view of Windows help system is opened.</para>
                ///</summary>
                public const string HelpSearch = "HelpSearch";

                ///<summary>
                ///<para>When clicked the application is registered.</para>
                ///</summary>
                public const string HelpRegister = "HelpRegister";

                ///<summary>
                ///<para>When clicked the update function is called.</para>
                ///</summary>
                public const string HelpUpdates = "HelpUpdates";

                ///<summary>
                ///<para>When clicked the SymeLor GeoMarketing home page is opened.</para>
                ///</summary>
                public const string HelpRegioGraphOnline = "HelpRegioGraphOnline";

                ///<summary>
                ///<para>When clicked the SymeLor GeoMarketing update function is called.</para>
                ///</summary>
                public const string HelpSupport = "HelpSupport";

                ///<summary>
                ///<para>When clicked the About Box is displayed.</para>
                ///</summary>
                public const string HelpAbout = "HelpAbout";
                #endregion
                #region FastFormat bar keys
                ///<summary>
                ///<para>The Fast Format toolbar allows fast modifications to formatting properties of the current layout selection.<br/>
                ///The controls won't process or invoke any modifications when there is no valid selection.<br/>
                ///The current property of the Linetool sample object shall be shown in the ToolbarControl display. If only one<br/>
                ///other object is selected, its formatting properties become the default values for further activities with the linetool.</para>
                ///</summary>
                public const string FastFormatFontFamily = "FastFormatFontFamily";

                ///<summary>
                ///<para>The Fast Format toolbar allows fast modifications to formatting properties of the current layout selection.<br/>
                ///The controls won't process or invoke any modifications when there is no valid selection.<br/>
                ///The current property of the Linetool sample object shall be shown in the ToolbarControl display. If only one<br/>
                ///other object is selected, its formatting properties become the default values for further activities with the linetool.
                ///</para>
                ///</summary>
                public const string FastFormatFontSize = "FastFormatFontSize";

                ///<summary>
                ///<para>The Fast Format toolbar allows fast modifications to formatting properties of the current layout selection.<br/>
                ///The controls won't process or invoke any modifications when there is no valid selection.<br/>
                ///The current property of the Linetool sample object shall be shown in the ToolbarControl display. If only one<br/>
                ///other object is selected, its formatting properties become the default values for further activities with the linetool.
                ///</para>
                ///</summary>
                public const string FastFormatSolidBrush = "FastFormatSolidBrush";

                ///<summary>
                ///<para>The Fast Format toolbar allows fast modifications to formatting properties of the current layout selection.<br/>
                ///The controls won't process or invoke any modifications when there is no valid selection.<br/>
                ///The current property of the Linetool sample object shall be shown in the ToolbarControl display. If only one<br/>
                ///other object is selected, its formatting properties become the default values for further activities with the linetool.
                ///</para>
                ///</summary>
                public const string FastFormatPen = "FastFormatPen";

                ///<summary>
                ///<para>The Fast Format toolbar allows fast modifications to formatting properties of the current layout selection.<br/>
                ///The controls won't process or invoke any modifications when there is no valid selection.<br/>
                ///The current property of the Linetool sample object shall be shown in the ToolbarControl display. If only one<br/>
                ///other object is selected, its formatting properties become the default values for further activities with the linetool.
                ///</para>
                ///</summary>
                public const string FastFormatSymbol = "FastFormatSymbol";

                ///<summary>
                ///<para>The Fast Format toolbar allows fast modifications to formatting properties of the current layout selection.<br/>
                ///The controls won't process or invoke any modifications when there is no valid selection.<br/>
                ///The current property of the Linetool sample object shall be shown in the ToolbarControl display. If only one<br/>
                ///other object is selected, its formatting properties become the default values for further activities with the linetool.
                ///</para>
                ///</summary>
                public const string FastFormatPenWidth = "FastFormatPenWidth";

                ///<summary>
                ///<para>The Fast Format toolbar allows fast modifications to formatting properties of the current layout selection.<br/>
                ///The controls won't process or invoke any modifications when there is no valid selection.<br/>
                ///The current property of the Linetool sample object shall be shown in the ToolbarControl display. If only one<br/>
                ///other object is selected, its formatting properties become the default values for further activities with the linetool.
                ///</para>
                ///</summary>
                public const string FastFormatSymbolSize = "FastFormatSymbolSize";

                ///<summary>
                ///<para>The Fast Format toolbar allows fast modifications to formatting properties of the current layout selection.<br/>
                ///The controls won't process or invoke any modifications when there is no valid selection.<br/>
                ///The current property of the Linetool sample object shall be shown in the ToolbarControl display. If only one<br/>
                ///other object is selected, its formatting properties become the default values for further activities with the linetool.<br/>
                ///The also show an open color picker window if one is activated.
                ///</para>
                ///</summary>
                public const string FastFormatFontColor = "FastFormatFontColor";

                ///<summary>
                ///<para>The Fast Format toolbar allows fast modifications to formatting properties of the current layout selection.<br/>
                ///The controls won't process or invoke any modifications when there is no valid selection.<br/>
                ///The current property of the Linetool sample object shall be shown in the ToolbarControl display. If only one<br/>
                ///other object is selected, its formatting properties become the default values for further activities with the linetool.<br/>
                ///The also show an open color picker window if one is activated.
                ///</para>
                ///</summary>
                public const string FastFormatPenColor = "FastFormatPenColor";

                ///<summary>
                ///<para>The Fast Format toolbar allows fast modifications to formatting properties of the current layout selection.<br/>
                ///The controls won't process or invoke any modifications when there is no valid selection.<br/>
                ///The current property of the Linetool sample object shall be shown in the ToolbarControl display. If only one<br/>
                ///other object is selected, its formatting properties become the default values for further activities with the linetool.
                ///</para>
                ///</summary>
                public const string FastFormatFontBigger = "FastFormatFontBigger";

                ///<summary>
                ///<para>The Fast Format toolbar allows fast modifications to formatting properties of the current layout selection.<br/>
                ///The controls won't process or invoke any modifications when there is no valid selection.<br/>
                ///The current property of the Linetool sample object shall be shown in the ToolbarControl display. If only one<br/>
                ///other object is selected, its formatting properties become the default values for further activities with the linetool.
                ///</para>
                ///</summary>
                public const string FastFormatFontSmaller = "FastFormatFontSmaller";

                ///<summary>
                ///<para>The Fast Format toolbar allows fast modifications to formatting properties of the current layout selection.<br/>
                ///The controls won't process or invoke any modifications when there is no valid selection.<br/>
                ///The current property of the Linetool sample object shall be shown in the ToolbarControl display. If only one<br/>
                ///other object is selected, its formatting properties become the default values for further activities with the linetool.
                ///</para>
                ///</summary>
                public const string FastFormatPenBigger = "FastFormatPenBigger";

                ///<summary>
                ///<para>The Fast Format toolbar allows fast modifications to formatting properties of the current layout selection.<br/>
                ///The controls won't process or invoke any modifications when there is no valid selection.<br/>
                ///The current property of the Linetool sample object shall be shown in the ToolbarControl display. If only one<br/>
                ///other object is selected, its formatting properties become the default values for further activities with the linetool.
                ///</para>
                ///</summary>
                public const string FastFormatPenSmaller = "FastFormatPenSmaller";

                ///<summary>
                ///<para>The Fast Format toolbar allows fast modifications to formatting properties of the current layout selection.<br/>
                ///The controls won't process or invoke any modifications when there is no valid selection.<br/>
                ///The current property of the Linetool sample object shall be shown in the ToolbarControl display. If only one<br/>
                ///other object is selected, its formatting properties become the default values for further activities with the linetool.
                ///</para>
                ///</summary>
                public const string FastFormatSymbolBigger = "FastFormatSymbolBigger";

                ///<summary>
                ///<para>The Fast Format toolbar allows fast modifications to formatting properties of the current layout selection.<br/>
                ///The controls won't process or invoke any modifications when there is no valid selection.<br/>
                ///The current property of the Linetool sample object shall be shown in the ToolbarControl display. If only one<br/>
                ///other object is selected, its formatting properties become the default values for further activities with the linetool.
                ///</para>
                ///</summary>
                public const string FastFormatSymbolSmaller = "FastFormatSymbolSmaller";

                #endregion
                ///<summary>
                ///<para>Returns a string array with all known main menu tool keys.</para>
                ///</summary>
                ///<returns>A string array filled with all main menu tool keys.</returns>
                public static string[] GetKeys()
                {
                    // Keys are grouped by menu here. A few constants have values that differ from
                    // their names, for example EditFind is "Find", MapNorthArrow is "NorthArrow"
                    // and ShadingCharacteristics is "ShadingCategory". Callers that match on
                    // strings must use the values, not the names.
                    return (new string[] {
                    /*File menu*/
                    File, FileNewProject, FileOpenProject, FileCloseProject, FileNewLayout,
                    FilePageSetup, FileTogglePageFormat, FileSave, FileSaveAll, FileRecentProjects,
                    FileExit, FileImport, FileExport, FileSendAsMail, FilePrint,  FilePrintPreview,
                    FilePrinterSetup, FileTransferLayerData, FilePrintMultipleLayouts, FileSlideshow, FileReorg,
                    FileSaveAs, FileDuplicateLayout, FileSendMapAsMail,

                    /*Edit menu*/
                    Edit, EditCut, EditCopy, EditPaste, EditUndo, EditRedo,
                    EditSelect, EditSelect1, EditSelectClick, EditSelectByRadius, 
                    EditSelectByPolygon, EditSelectAll, EditSelectReverse, EditSelectedToTop, 
                    EditSelectUpToFirst, EditSelectDownToLast, EditSelectReset,
                    EditGroup, EditGroupGroup, EditGroupUngroup, EditDelete, EditFind, EditPasteFormat,

                    /*View menu*/
                    View, ViewLayercontrol, ViewProjectExplorer, ViewTemplates, 
                    ViewLayout, ViewZoom, ViewRefresh, ViewSetDefault, ViewInfoBrowser, ViewNumericLayerValues,

                    /*Insert menu*/
                    Insert, InsertObjects, 
                    InsertRect, InsertCircle, InsertRoundRect, InsertPolyline,
                    InsertPolygon, InsertPoint, InsertText, InsertOle, InsertMap,
                    InsertSymbolFromFile, InsertSymbolFromPalette,

                    /*Map menu*/
                    Map, MapSectionZoom, 
                    MapSectionZoomBack, MapSectionPan, MapSectionFit, MapSectionFit1,
                    MapSectionFitAll, MapSectionFitWork, MapSectionFitSelected, MapPerspective,
                    MapCaption, MapCaptionOn, MapCaptionOff, MapCaptionConfig, MapCaptionColumns,
                    MapShowHideObjects, MapShowHideObjects1, MapShowObjects, MapHideObjects,
                    MapShowAllObjects, MapHideAllObjectsExceptSelected, 
                    MapAggregate, MapAggregate1, MapAggregateObjects, MapAddToOwner, MapRemoveFromOwner, MapRearrangeObjects,
                    MapScale, MapNorthArrow, MapProjection, MapBookmarks, MapNewBookmark,
                    MapGotoBookmark, MapManageBookmarks, MapBookmarkNext, MapBookmarkPrevious,
                    MapLayoutGenerator, MapAddGeoObject,
                    MapSelection, MapCreateCircles, MapCaptionAllProps, MapCopyArea, MapPasteArea,
                    MapLoadLayerDefaultSettings, MapSaveLayerDefaultSettings, MapShowDistance,
                    MapShowQuickInfo, MapInsertObjectLegend, MapGrid,

                    /*Shading menu*/
                    Shading, ShadingTransparent,
                    ShadingIndividual, ShadingSimple, ShadingPortfolio, ShadingSymbolPortfolio, ShadingDotDensity, ShadingCharacteristics,
                    ShadingSymbol, ShadingPrism, ShadingChart, ShadingGrid, ShadingABC, ShadingRegABC, ShadingDist2Loc,
                    ShadingDist2AssLoc, ShadingRadial, ShadingRegRadial,
                    ShadingRubiniDist, ShadingRubiniChar, ShadingStarDist, ShadingStarChar,
                    ShadingRubini, ShadingStar, ShadingTools, ShadingWizard,
                    ShadingPictogram, ShadingSymbol3DPortfolio,

                    /* Table menu */
                    Table, TableStructure, TableSort,
                    TableShowHideColumns, TableColumnProperties,

                    /*Format menu*/
                    Format, FormatProperty,
                    FormatPipette, FormatFill, FormatFillSpread, FormatLine, FormatSymbol,
                    FormatFont, FormatShadow, FormatTextAlignment, FormatPalette, FormatOrder, FormatOrderToFront,
                    FormatOrderToBack, FormatOrderOneUp, FormatOrderOneDown, FormatAlignment, FormatAlignLeft,
                    FormatAlignRight, FormatAlignTop, FormatAlignBottom, FormatAlignVertical, FormatAlignHorizontal,
                    FormatArrange, FormatArrangeHorizontal, FormatArrangeVertical, FormatSize, FormatSizeHeight,
                    FormatSizeWidth, FormatSizeBoth, FormatCenter, FormatCenterHorizontal,
                    FormatCenterVertical, FormatPaletteLoad, FormatPaletteSave, FormatPaletteDefault,

                    /*Calculations menu key*/
                    Calculations, 
                    CalculationIsochrones, CalculateArea, CalculateLength, CalculateDistance, 
                    CalculateDistanceToNextLocation, CalculateDistanceToAssignedLocation, CalculateVoronoi,
                    CalculationsDifference, 
                    CalculationsQuotient, CalculationsTrend, CalculationsABC, CalculationsRanking,

                    /*Extras menu*/   
                    Extras, ExtrasOptions, ExtrasAddIns,

                    /*Window menu*/ 
                    Window, WindowAlignHorizontal, WindowAlignVertical, 
                    WindowCascade, WindowCloseAll, WindowList,

                    /*Help menu*/   
                    Help, HelpContent, HelpIndex, HelpSearch, HelpRegister, HelpUpdates,
                    HelpRegioGraphOnline, HelpSupport, HelpAbout,

                    /*FastFormat bar*/
                    FastFormatFontFamily,
                    FastFormatFontSize,
                    FastFormatSolidBrush,
                    FastFormatPen,
                    FastFormatSymbol,
                    FastFormatPenWidth,
                    FastFormatSymbolSize,
                    FastFormatFontColor,
                    FastFormatPenColor,
                    FastFormatFontBigger,
                    FastFormatFontSmaller,
                    FastFormatPenBigger,
                    FastFormatPenSmaller,
                    FastFormatSymbolBigger,
                    FastFormatSymbolSmaller
                            });
                }
            }

            #endregion
        }
        #endregion

    }
}
