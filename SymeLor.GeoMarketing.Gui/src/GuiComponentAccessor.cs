/*
 * Gives other code access to the GUI through one instance, which one of the InitGui overloads
 * creates. Most members pass straight through to GuiManager.Instance or its main form. Instance
 * throws GuiNotInitializedException until an InitGui call has run, and each InitGui call replaces
 * the instance. The class also raises three events for GUI code and checks map grid layouts
 * written as columns x rows, from 1x1 to 5x5.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Presentations;
using SymeLor.GeoMarketing.RegioControls;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Interfaces;
using System.ComponentModel;
using SymeLor.GeoMarketing.Reporting.Export;
using Infragistics.Win.UltraWinDock;
using System.Collections;
using System.Xml;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// This class is used to access internal gui components.
    /// It is instantiated by EntryPoint.
    /// </summary>
    public class GuiComponentAccessor
    {
        /// <summary>
        /// Manages the gui normally. If useExternalSplash is true,
        /// a splash screen of the regioplugin is expected after this method returns.
        /// </summary>
        /// <param name="useExternalSplash">
        /// True value only if splash of GuiManager is not needed instead an extern splashscreen is used
        /// </param>
        public static void InitGui(bool useExternalSplash)
        {
            // The instance exists before GuiManager.Initialize runs, so reading Instance during
            // initialization does not throw.
            GuiComponentAccessor._instance = new GuiComponentAccessor();
            // must not be set before all settings are set, ... before using
            GuiManager.Initialize(useExternalSplash);
        }

        /// <summary>
        /// Manages the gui normally. If useExternalSplash is true,
        /// a splash screen of the regioplugin is expected after this method returns.
        /// </summary>
        /// <param name="useExternalSplash">
        /// True value only if splash of GuiManager is not needed instead an extern splashscreen is used
        /// </param>
        /// <param name="isAnalys">
        /// Indicate if Regiograph is in analys mode will is necessary for loading app.ini 
        /// </param>
        public static void InitGui(bool useExternalSplash, bool isAnalys)
        {
            // Uses the same order as the overload above and also passes isAnalys on to GuiManager.
            GuiComponentAccessor._instance = new GuiComponentAccessor();
            // must not be set before all settings are set, ... before using
            GuiManager.Initialize(useExternalSplash, isAnalys);
        }

        /// <summary>
        /// If GuiManager shows his own default splashscreen.
        /// </summary>
        /// <param name="splashScreenOptions"></param>
        public static void InitGui(SplashScreenOptions splashScreenOptions)
        {
            GuiComponentAccessor._instance = new GuiComponentAccessor();
            // Stores the splash options on the new instance before initialization, and tells
            // GuiManager that no external splash is used.
            GuiComponentAccessor._instance._splashScreenOptions = splashScreenOptions;
            GuiManager.Initialize(false);
        }

        #region instance methods
        /// <summary>
        /// Sets the MapControl visibility
        /// If SetMainWindowVisible is not called at all in a *maximized* application, the mapControl gets visible if there is a loaded layout
        /// </summary>
        /// <param name="isVisible"></param>
        public void SetMainWindowVisible(bool isVisible)
        {
            GuiManager.Instance.SetMainWindowVisible(isVisible);
        }

        /// <summary>
        /// Editor sets the currently edited or if not edited a selected layout
        /// </summary>
        /// <param name="layoutResourceKey"></param>
        public void SetCurrentLayout(string layoutResourceKey)
        {
            GuiManager.Instance.SetCurrentLayout(layoutResourceKey);
        }

        /// <summary>
        /// Reset the current layout, if there is currently no layout open
        /// </summary>
        public void ResetCurrentLayout()
        {
            GuiManager.Instance.ResetCurrentLayout();
        }

        /// <summary>
        /// Fullscreen mode. Presentation is maximized to full screen if method is called
        /// </summary>
        public void ShowFullScreen()
        {
            // Does nothing if a session is already running, and shows a message instead when no
            // layout has a map.
            FullScreenManager.Show();
        }
        #endregion

        #region instance properties
        /// <summary>
        /// ~ComponentShrinkedStates
        /// </summary>
        public ComponentStateEnum ComponentStates
        {
            get
            {
                return GuiManager.Instance.ComponentStates;
            }
            set
            {
                GuiManager.Instance.ComponentStates = value;
            }
        }

        /// <summary>
        /// BoundsLocationAndSizeSettings
        /// </summary>
        public DockableComponentContainer[] DockableComponentContainers
        {
            get
            {
                // Returns a new typed array, so callers can change the array without changing the
                // main form's list; the containers in it are still the main form's own.
                ArrayList dockableComponents = new ArrayList(GuiManager.Instance.MainForm.DockableComponentContainers);
                return (DockableComponentContainer[])dockableComponents.ToArray(typeof(DockableComponentContainer));
            }
            set
            {
                // For each given container, reattaches its component to the dock pane and copies
                // its settings into every main-form container for the same component. Components
                // not in value are left as they are.
                ArrayList dockableComponentsCopy = new ArrayList(value);
                foreach (DockableComponentContainer dockableComponent in (DockableComponentContainer[])dockableComponentsCopy.ToArray(typeof(DockableComponentContainer)))
                {
                    GuiManager.Instance.MainForm.ReattachDockableControlToDockablePane(dockableComponent.Component);
                    foreach (DockableComponentContainer mainFormContainer in GuiManager.Instance.MainForm.DockableComponentContainers)
                    {
                        if (mainFormContainer.Component == dockableComponent.Component)
                        {
                            mainFormContainer.Copy(dockableComponent);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// ~IsDockablePaneVisible
        /// </summary>
        public bool IsDockPaneVisible
        {
            get
            {
                return GuiManager.Instance.MainForm.IsDockPaneVisible();
            }
            set
            {
                GuiManager.Instance.MainForm.SetDockPaneVisible(value);
            }
        }
        /// <summary>
        /// ~IsComponentVisible
        /// </summary>
        /// <param name="component"></param>
        /// <returns></returns>
        public bool IsDockableControlOrToolWindowVisible(DockableComponent component)
        {
            return GuiManager.Instance.MainForm.IsComponentVisible(component);
        }
        /// <summary>
        /// ~ShowComponent
        /// </summary>
        /// <param name="component"></param>
        public void SetDockableControlOrToolWindowVisible(DockableComponent component, bool visible)
        {
            if (visible)
            {
                GuiManager.Instance.MainForm.ShowComponent(component);
            }
            else
            {
                GuiManager.Instance.MainForm.HideComponent(component);
            }
        }

        /// <summary>
        /// ~ComponentStatesXml
        /// </summary>
        public XmlElement DockingState
        {
            get
            {
                return GuiManager.Instance.MainForm.GetDockingState();
            }
            set
            {
                GuiManager.Instance.MainForm.SetDockingLayout(value);
            }
        }

        /// <summary>
        /// Get the currently used map layout (1x1, 1x2, 2x1...5x5)
        /// </summary>
        /// <returns></returns>
        public string MapLayout
        {
            get
            {
                // Returns, for example, "3x2" for three columns and two rows, and only for a
                // homogeneous map layout. It returns null when there is no activated layout
                // control and for any other layout.
                LayoutControl layoutControl = (LayoutControl)this.ActivatedLayoutControl;
                if (layoutControl == null)
                {
                    return null;
                }
                if (layoutControl.IsMapLayout)
                {
                    if (layoutControl.IsHomogeneous)
                    {
                        return layoutControl.ColumnsPerPage + "x" + layoutControl.RowsPerPage;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// This method sets the MapDocumentLayout. The grid activation is independent from the current grid activation.
        /// </summary>
        /// <param name="mapLayout">x has to be between 1 and 5;  y has to be between 1 and 5.
        /// Scheme: (1x1, 1x2, 2x1...5x5). Otherwise a NotSupportedException will be thrown.</param> 
        public void SetMapLayout(string mapLayout)
        {
            string mapDocumentLayout = mapLayout;
            // Accepts only the 25 strings from 1x1 to 5x5; anything else, null included, throws
            // NotSupportedException. With no activated layout control, a valid value has no
            // effect.
            if ((mapDocumentLayout == "1x1") || (mapDocumentLayout == "1x2") || (mapDocumentLayout == "1x3") || (mapDocumentLayout == "1x4") || (mapDocumentLayout == "1x5")
                || (mapDocumentLayout == "2x1") || (mapDocumentLayout == "2x2") || (mapDocumentLayout == "2x3") || (mapDocumentLayout == "2x4") || (mapDocumentLayout == "2x5")
                || (mapDocumentLayout == "3x1") || (mapDocumentLayout == "3x2") || (mapDocumentLayout == "3x3") || (mapDocumentLayout == "3x4") || (mapDocumentLayout == "3x5")
                || (mapDocumentLayout == "4x1") || (mapDocumentLayout == "4x2") || (mapDocumentLayout == "4x3") || (mapDocumentLayout == "4x4") || (mapDocumentLayout == "4x5")
                || (mapDocumentLayout == "5x1") || (mapDocumentLayout == "5x2") || (mapDocumentLayout == "5x3") || (mapDocumentLayout == "5x4") || (mapDocumentLayout == "5x5"))
            {
                LayoutControl lc = (LayoutControl) this.ActivatedLayoutControl;
                if (lc != null)
                {
                    // Takes the first number as the column count and the second as the row count,
                    // so "2x4" gives 2 columns and 4 rows.
                    string[] split = mapDocumentLayout.Split(new Char[]{'x'});
                    int x = split[0].Length < 1 ? 1 : Convert.ToInt32(split[0]);
                    int y = split[1].Length < 1 ? 1 : Convert.ToInt32(split[1]);
                    lc.ColumnsPerPage = x;
                    lc.RowsPerPage = y;
                }
            }
            else
            {
                throw new NotSupportedException("MapDocumentLayout=\"" + mapDocumentLayout + "\" is not supported (1x1, 1x2, 2x1...5x5).");
            }
        }
        #endregion

        #region GuiManager delegate methods
        /// <summary>
        /// Each method in this region passes its arguments to the GuiManager method of the same
        /// name and returns that method's result.
        /// </summary>
        public void AddResource(ProjectResource resource)
        {
            GuiManager.Instance.AddResource(resource);
        }

        public void BringToFrontLayoutControl(Layout layout)
        {
            GuiManager.Instance.BringToFrontLayoutControl(layout);
        }

        public bool ContinueClosingIfDirty(ProjectResource resource, Collection<string> AlwaysAssumeLoadedResourceKeys)
        {
            return GuiManager.Instance.ContinueClosingIfDirty(resource, AlwaysAssumeLoadedResourceKeys);
        }

        public ISeries GetChartingSeries()
        {
            return GuiManager.Instance.GetChartingSeries();
        }

        public ILayoutControl GetLayoutControl(Layout layout)
        {
            return GuiManager.Instance.GetLayoutControl(layout);
        }

        public RegioComponentsMasterDialog GetMasterDialog()
        {
            return GuiManager.Instance.GetMasterDialog();
        }

        public ResourceExplorer GetResourceExplorer()
        {
            return GuiManager.Instance.GetResourceExplorer();
        }

        public ProjectResource[] GetVisibleResources()
        {
            return GuiManager.Instance.GetVisibleResources();
        }

        public bool IsResourceVisible(ProjectResource resource)
        {
            return GuiManager.Instance.IsResourceVisible(resource);
        }

        public void OpenLayoutControl(Layout layout)
        {
            GuiManager.Instance.OpenLayoutControl(layout);
        }

        public void SetMapUnits(MapUnits mapUnits)
        {
            GuiManager.Instance.SetMapUnits(mapUnits);
        }

        public void SetResourceVisible(ProjectResource resource, bool VisibleValue)
        {
            GuiManager.Instance.SetResourceVisible(resource, VisibleValue);
        }

        public void ShowEditLayoutDialog(PageSettings initialPageSettings, out PageSettings[] pageSettings, out GridParameters gridParameters)
        {
            GuiManager.Instance.ShowEditLayoutDialog(initialPageSettings, out pageSettings, out gridParameters);
        }

        public void ShowInfoWindow(string message, InfoWindowLayout layout, Icon icon, int displayTimeMilliSeconds, int x, int y)
        {
            GuiManager.Instance.ShowInfoWindow(message, layout, icon, displayTimeMilliSeconds, x, y);
        }

        public void ShowLoadingIndicator()
        {
            GuiManager.Instance.ShowLoadingIndicator();
        }

        public void UpdateAllOpenLayouts()
        {
            GuiManager.Instance.UpdateAllOpenLayouts();
        }

        public void UpdateCurrentLayout()
        {
            GuiManager.Instance.UpdateCurrentLayout();
        }

        public void UpdateCurrentMap()
        {
            GuiManager.Instance.UpdateCurrentMap();
        }

        public void UpdateCurrentMapData()
        {
            GuiManager.Instance.UpdateCurrentMapData();  
        }

        public void UpdateCurrentMapDesign()
        {
            GuiManager.Instance.UpdateCurrentMapDesign();  
        }

        public void UpdateLayoutControlImages(ProjectResource resource)
        {
            GuiManager.Instance.UpdateLayoutControlImages(resource);
        }

        public void UpdateLegend()
        {
            GuiManager.Instance.UpdateLegend();
        }

        public void UpdateMap(Api.Map map)
        {
            GuiManager.Instance.UpdateMap(map);
        }

        public void UpdateRecentItems()
        {
            GuiManager.Instance.UpdateRecentItems();
        }

        public void UpdateResource(ProjectResource resource)
        {
            GuiManager.Instance.UpdateResource(resource);
        }

        public void UpdateResourceExplorer()
        {
            GuiManager.Instance.UpdateResourceExplorer();
        }

        public void UpdateSearchLayer()
        {
            GuiManager.Instance.UpdateSearchLayer();
        }

        public void UpdateMapNavigationLayer()
        {
            GuiManager.Instance.UpdateMapNavigationLayer();
        }

        public void UpdateSelection()
        {
            GuiManager.Instance.UpdateSelection();
        }

        #endregion

        #region properties accessable by plugins
        /// <summary>
        /// Each property in this region reads and writes GuiManager.Instance, except
        /// ReportingFunctionalityAvailable, which asks ReportingImplementation.
        /// </summary>
        public IParent MdiParent
        {
            get
            {
                return GuiManager.Instance.MdiParent;
            }
        }

        public bool IsExtendedMenuMode
        {
            get
            {
                return GuiManager.Instance.IsExtendedMenuMode;
            }
        }

        public bool ReportingFunctionalityAvailable
        {
            get
            {
                return ReportingImplementation.Instance.IsAvailable;
            }
        }

        // Workaround to enable the mapwizard update mapnavigationlist
        public bool ChartLayerChanged
        {
            get
            {
                return GuiManager.Instance.ChartLayerChanged;
            }
            set
            {
                GuiManager.Instance.ChartLayerChanged = value;
            } 
        }

        public RegioApplication RegioApplication
        {
            get
            {
                return GuiManager.Instance.RegioApplication;
            }
        }

        /// <summary>
        /// FullScreenManager saves this before full screen and assigns the saved value back
        /// afterwards.
        /// </summary>
        public WorkspaceItem[] Workspace
        {
            get
            {
                return GuiManager.Instance.Workspace;
            }
            set
            {
                GuiManager.Instance.Workspace = value;
            }
        }

        /// <summary>
        /// FullScreenManager reads this first when it picks the map to show in full screen.
        /// </summary>
        public Api.Map ActivatedMap
        {
            get
            {
                return GuiManager.Instance.ActivatedMap;
            }
            set
            {
                GuiManager.Instance.ActivatedMap = value;
            }
        }

        public ILayoutControl ActivatedLayoutControl
        {
            get
            {
                return GuiManager.Instance.ActivatedLayoutControl;
            }
        }

        /// <summary>
        /// FullScreenManager sets this to its layout control for a session and back to null when
        /// the session closes.
        /// </summary>
        public ILayoutControl ExternalActiveLayoutControl
        {
            get
            {
                return GuiManager.Instance.ExternalActiveLayoutControl;
            }
            set
            {
                GuiManager.Instance.ExternalActiveLayoutControl = value;
            }
        }

        public Workspace DefaultWorkspace
        {
            get
            {
                return GuiManager.Instance.DefaultWorkspace;
            }
        }

        public NumberFormat NumberFormat
        {
            get
            {
                return GuiManager.Instance.NumberFormat;
            }
            set
            {
                GuiManager.Instance.NumberFormat = value;
            }
        }

        /// <summary>
        /// Gets the present map units (imperial or metric)
        /// </summary>
        public MapUnits MapUnits
        {
            // Read-only here; SetMapUnits changes it.
            get
            {
                return GuiManager.Instance.MapUnits;
            }
        }

        public Plan DesignData
        {
            get
            {
                return GuiManager.Instance.DesignData;
            }
            set
            {
                GuiManager.Instance.DesignData = value;
            }
        }

        public DateTime LastShrinkTime
        {
            get
            {
                return GuiManager.Instance.LastShrinkTime;
            }
            set
            {
                GuiManager.Instance.LastShrinkTime = value;
            }
        }
        #endregion

        #region IHasIntrinsicMenuController
        /// <summary>
        /// Each Exists method in these regions can be checked before calling the matching Get
        /// method; both pass straight through to GuiManager.
        /// </summary>
        public Boolean IntrinsicMenuContainerExists(MenuContainerType containerType)
        {
            return GuiManager.Instance.IntrinsicMenuContainerExists(containerType);
        }

        public IntrinsicMenuController GetIntrinsicMenuController(MenuContainerType containerType)
        {
            return GuiManager.Instance.GetIntrinsicMenuController(containerType);
        }
        #endregion

        #region IHasIntrinsicCommandController

        public SymeLor.GeoMarketing.Api.CommandExecution GetGetCommandExecutionCopy()
        {
            return GuiManager.Instance.GetCommandExecutionCopy();
        }

        public Boolean IntrinsicCommandControllerExists()
        {
            return GuiManager.Instance.IntrinsicCommandControllerExists();
        }

        public IntrinsicCommandController GetIntrinsicCommandController()
        {
            return GuiManager.Instance.GetIntrinsicCommandController();
        }
        #endregion

        #region IHasIntrinsicInfoLayoutController
        public Boolean IntrinsicInfoLayoutControllerExists()
        {
            return GuiManager.Instance.IntrinsicInfoLayoutControllerExists();
        }

        public InfoLayoutController GetIntrinsicInfoLayoutController()
        {
            return GuiManager.Instance.GetIntrinsicInfoLayoutController();
        }
        #endregion

        #region IHasIntrinsicOlapPivotTableController
        public Boolean IntrinsicOlapPivotTableControllerExists()
        {
            return GuiManager.Instance.IntrinsicOlapPivotTableControllerExists();
        }

        public OlapPivotTableController GetIntrinsicOlapPivotTableController()
        {
            return GuiManager.Instance.GetIntrinsicOlapPivotTableController();
        }
        #endregion

        #region IHasIntrinsicTableController
        public Boolean IntrinsicTableControllerExists()
        {
            return GuiManager.Instance.IntrinsicTableControllerExists();
        }

        public TableController GetIntrinsicTableController()
        {
            return GuiManager.Instance.GetIntrinsicTableController();
        }
        #endregion

        #region events
        public event MainWindowVisibleChangedHandler MainWindowVisibleChanged;
        public delegate void MainWindowVisibleChangedHandler(bool visible);
        /// <summary>
        /// Called by GUI code inside this assembly; it does nothing when no handler is attached.
        /// </summary>
        internal void OnMainWindowVisibleChanged(bool visible)
        {
            if (MainWindowVisibleChanged != null)
            {
                MainWindowVisibleChanged(visible);
            }
        }

        public event BeforeRefreshLayoutControlImageHandler BeforeRefreshLayoutControlImage;
        public delegate void BeforeRefreshLayoutControlImageHandler(LayoutControl layoutControl, CancelEventArgs e);
        /// <summary>
        /// Lets a handler cancel a layout control's image refresh by setting e.Cancel.
        /// FullScreenManager uses it to block refreshes while it resets and restores layouts.
        /// </summary>
        public void OnBeforeRefreshLayoutControlImage(LayoutControl layoutControl, CancelEventArgs e)
        {
            if (BeforeRefreshLayoutControlImage != null)
            {
                BeforeRefreshLayoutControlImage(layoutControl, e);
            }
        }

        public event GShellAppStartPageManuallyClosedHandler GShellAppStartPageManuallyClosed;
        public delegate void GShellAppStartPageManuallyClosedHandler();
        /// <summary>
        /// Raises the event only when a handler is attached; the event carries no arguments.
        /// </summary>
        public void OnGShellAppStartPageManuallyClosed()
        {
            if (GShellAppStartPageManuallyClosed != null)
            {
                GShellAppStartPageManuallyClosed();
            }
        }
        #endregion

        #region private members
        private SplashScreenOptions _splashScreenOptions = null;
        /// <summary>
        /// Set by each InitGui call and null until the first one.
        /// </summary>
        private static GuiComponentAccessor _instance = null;
        #endregion

        public static GuiComponentAccessor Instance
        {
            get
            {
                // Reading Instance before any InitGui call throws instead of returning null.
                if (GuiComponentAccessor._instance == null)
                {
                    throw new GuiNotInitializedException();
                }
                return GuiComponentAccessor._instance;
            }
        }
    }

    /// <summary>
    /// Carries the splash form that InitGui(SplashScreenOptions) stores on the instance.
    /// </summary>
    public class SplashScreenOptions
    {
        public Form SplashScreen;
    }

    public class GuiNotInitializedException : Exception
    {
        /// <summary>
        /// The internal constructor means this exception is created only inside this assembly,
        /// always with the same message.
        /// </summary>
        internal GuiNotInitializedException()
            : base("GuiComponentAccessor is not initialized")
        { }
    }
}
