/*
 * Hosts the toolbar shown in full-screen mode, and moves the main form's map control and
 * presentations control in and out of it. InitializeToolbar must run first. It loads a toolbar
 * layout from bytes, or falls back to copying the main form's toolbar and building one toolbar of
 * its own. It then wires the event handlers, fills the map selection combo and parks the map
 * control in a popup panel. ResetToolbar undoes this: it returns the shared controls to the main
 * form, serializes the current layout to bytes and unhooks the handlers. Between the two calls,
 * toolbar events select maps, open a floating presentation window and resize this control through
 * FullScreenManager.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Presentations;

using Infragistics.Win;
using Infragistics.Win.UltraWinToolbars;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// The designer gives the control four dock areas, but InitializeToolbar forbids docking left,
    /// right and bottom, so toolbars only live in the top area.
    /// </summary>
    internal class FullScreenToolbarContainerControl : UserControl
    {
        /// <summary>
        /// True only when InitializeToolbar had to build the toolbar from the main form's toolbar.
        /// ResetToolbar checks it to raise the after-reset event, matching the before-create event
        /// raised on that same path.
        /// </summary>
        private bool _toolbarCreatedAutomatically = false;
        /// <summary>
        /// Created lazily by ShowPresentationWindow and set back to null in the FormClosed handler,
        /// so the next call builds a fresh form.
        /// </summary>
        private frmPresentation _frmPresentation;

        /// <summary>
        /// Cleared while UpdateMapSelectionCombo rebuilds the combo, so that restoring
        /// SelectedIndex in code does not call FullScreenManager.MapSelected.
        /// </summary>
        private bool _mapSelectionChangedHandlerEnabled = true;

        /// <summary>
        /// While full screen is active, the main form's map control is the only child of this
        /// panel, which is why ResetToolbar removes index 0.
        /// </summary>
        private Panel _pnlMapControlContainer = new Panel();

        /// <summary>
        /// Point.Empty means no position has been saved yet, so the presentation form keeps its
        /// default start position.
        /// </summary>
        private Point _frmPresentationLocation = Point.Empty;
        /// <summary>
        /// Applied on the first show; later shows reuse the size saved in the FormClosing handler.
        /// </summary>
        private Size _frmPresentationSize = new Size(400, 400);

        private const string FULLSCREEN_TOOLBARKEY = "FullScreenToolbarKey";
        /// <summary>
        /// Tools are looked up by these keys in both built and loaded layouts, and
        /// InitializeToolbar casts the map control tool without any guard.
        /// </summary>
        private const string MAP_SELECTION_TOOLKEY = "MapSelectionToolKey";
        private const string MAP_CONTROL_TOOLKEY = "MapControlToolKey";
        private const string PRESENTATION_CONTROL_TOOLKEY = "FormatAndPresentationControlToolKey";

        public FullScreenToolbarContainerControl()
        {
            InitializeComponent();
            // Replaces the Office2007 style set in InitializeComponent with the value from
            // GuiConstants.
            ultraToolbarsManager1.Style = GuiConstants.ContextMenuStyle;
        }

        /// <summary>
        /// Precondition: initialMap is not null, since its keys are read below. Each call adds the
        /// event handlers and attaches the manager again, so calls must alternate with
        /// ResetToolbar.
        /// </summary>
        public void InitializeToolbar(byte[] toolbarData, Map initialMap)
        {
            bool hasLoadedToolbar = false;
            _toolbarCreatedAutomatically = false;

            try
            {
                // A null buffer, or any exception while loading (for example unreadable bytes),
                // leaves hasLoadedToolbar false and falls through to building the default toolbar.
                if (toolbarData != null)
                {
                    var ms = new MemoryStream(toolbarData);
                    ultraToolbarsManager1.LoadFromBinary(ms);
                    ms.Close();
                    ms = null;
                    hasLoadedToolbar = true;
                }
            }
            catch
            {
                hasLoadedToolbar = false;
            }

            if (!hasLoadedToolbar)
            {
                // Raised only on the fallback path; see _toolbarCreatedAutomatically.
                GuiComponentAccessor.Instance.Raise_BeforeCreateFullScreenToolbar();

                var toolbarDataBuffer = new MemoryStream();
                // Copying the main form's whole configuration brings its tool definitions along,
                // so createFullscreenToolbar can add tools such as "FileSaveAll" by key.
                GuiManager.Instance.MainForm.UltraToolbar.SaveAsBinary(toolbarDataBuffer, true);
                // SaveAsBinary leaves the stream positioned at its end, so it is rewound before
                // LoadFromBinary reads from it.
                toolbarDataBuffer.Seek(0, SeekOrigin.Begin);

                ultraToolbarsManager1.LoadFromBinary(toolbarDataBuffer);
                toolbarDataBuffer.Close();
                toolbarDataBuffer.Dispose();

                // The copied configuration includes the main form's ribbon, which this toolbar
                // hides.
                ultraToolbarsManager1.Ribbon.Visible = false;

                createFullscreenToolbar();
                _toolbarCreatedAutomatically = true;
            }

            // With customization off and only top docking allowed, every docked toolbar is counted
            // by GetDockHeight(Top) in updateClientSizeWhenToolbarModified.
            ultraToolbarsManager1.RuntimeCustomizationOptions = RuntimeCustomizationOptions.None;
            ultraToolbarsManager1.ToolbarSettings.AllowDockBottom = DefaultableBoolean.False;
            ultraToolbarsManager1.ToolbarSettings.AllowDockLeft = DefaultableBoolean.False;
            ultraToolbarsManager1.ToolbarSettings.AllowDockRight = DefaultableBoolean.False;

            ultraToolbarsManager1.ToolbarModified += handle_ultraToolbarsManager1_ToolbarModified;
            ultraToolbarsManager1.ToolValueChanged += handle_ultraToolbarsManager1_ToolValueChanged;
            ultraToolbarsManager1.ToolClick += handle_ultraToolbarsManager1_ToolClick;

            // ResetToolbar detaches this again with DetachAttachedManager.
            GuiManager.Instance.Toolbar.AttachManager(ultraToolbarsManager1);
            GuiManager.Instance.Toolbar.InitMapBookmarks(GuiManager.RegioApplication.Project.GetBookmarks());

            // The combo identifies a map by its layout key followed by its map key, the same
            // string built in UpdateMapSelectionCombo and matched in initMapSelectionCombo.
            initMapSelectionCombo(initialMap.Layout.Key + initialMap.Key);

            // ResetToolbar clears this state with ResetExternalNavigationState.
            GuiManager.Instance.MainForm.Navigation.SetExternalNavigationState("FULL_SCREEN_STATE");

            // init map control container
            var mapControlTool = (PopupControlContainerTool)ultraToolbarsManager1.Tools[MAP_CONTROL_TOOLKEY];
            // A WinForms control has a single parent, so adding it here takes the map control out
            // of its place on the main form.
            _pnlMapControlContainer.Controls.Add(GuiManager.Instance.MainForm.MapControl);
            // Initial size of the popup that shows the map control.
            _pnlMapControlContainer.Size = new Size(300, 200);
            GuiManager.Instance.MainForm.MapControl.Dock = DockStyle.Fill; // this line must be after dockign the map control into the Panel
            mapControlTool.Control = _pnlMapControlContainer;


            // The presentations control leaves its dock pane so that ShowPresentationWindow can
            // host it in a floating form.
            GuiManager.Instance.MainForm.DetachDockableControlFromDockablePane(DockableComponent.Presentations);
        }

        /// <summary>
        /// Returns the serialized layout, which InitializeToolbar can load on a later call, or null
        /// if saving threw. The shared controls are released before the layout is saved.
        /// </summary>
        public byte[] ResetToolbar()
        {
            byte[] toolbarData = null;

            // Precondition: InitializeToolbar has run. Otherwise the panel is empty and RemoveAt
            // throws.
            _pnlMapControlContainer.Controls.RemoveAt(0);
            ((PopupControlContainerTool)ultraToolbarsManager1.Tools[MAP_CONTROL_TOOLKEY]).Control = null;

            // Closing runs the form's handlers, which store its bounds and take the presentations
            // control back out before the form goes away.
            if (_frmPresentation != null && _frmPresentation.Visible)
            {
                _frmPresentation.Close();
                _frmPresentation = null;
            }

            // Returns the presentations control to its dock pane, reversing the detach done in
            // InitializeToolbar.
            GuiManager.Instance.MainForm.PresentationsControl.Visible = true;
            GuiManager.Instance.MainForm.AttachDockableControlToDockablePane(DockableComponent.Presentations);

            // save toolbar data
            try
            {
                // The layout bytes are copied into a new array; on any exception toolbarData stays
                // null.
                var toolbarDataBuffer = new MemoryStream();
                ultraToolbarsManager1.SaveAsBinary(toolbarDataBuffer, true);
                var toolbarBytes = toolbarDataBuffer.ToArray();
                toolbarData = new byte[toolbarBytes.Length];
                if (toolbarBytes.Length > 0)
                {
                    toolbarBytes.CopyTo(toolbarData, 0);
                }
                toolbarDataBuffer.Close();
                toolbarDataBuffer = null;
            }
            catch (System.Exception)
            {
            }

            // Unhooking here keeps the next InitializeToolbar from attaching the handlers a second
            // time.
            GuiManager.Instance.Toolbar.DetachAttachedManager();
            ultraToolbarsManager1.ToolbarModified -= handle_ultraToolbarsManager1_ToolbarModified;
            ultraToolbarsManager1.ToolValueChanged -= handle_ultraToolbarsManager1_ToolValueChanged;
            ultraToolbarsManager1.ToolClick -= handle_ultraToolbarsManager1_ToolClick;

            if (_toolbarCreatedAutomatically)
            {
                GuiComponentAccessor.Instance.Raise_AfterResetFullScreenToolbar();
            }

            // Hands the map control, now removed from the panel, back to the main form's
            // navigation.
            attachMapControlToSidebar();
            GuiManager.Instance.MainForm.Navigation.ResetExternalNavigationState();

            return toolbarData;
        }

        public UltraToolbarsManager ToolbarsManager
        {
            get { return ultraToolbarsManager1; }
        }

        /// <summary>
        /// The settings path is applied even when the window was already open, because
        /// ShowPresentationWindow returns early in that case without touching it.
        /// </summary>
        public void ShowPresentationWindow(OtherSettingsTabPath path)
        {
            ShowPresentationWindow();
            GuiManager.Instance.MainForm.PresentationsControl.SetActiveSettingsPath(path);
        }

        /// <summary>
        /// If the form is already visible, the call returns without changing its size, position or
        /// settings.
        /// </summary>
        public void ShowPresentationWindow()
        {
            #region init form on first call
            if (_frmPresentation == null)
            {
                _frmPresentation = new frmPresentation();
                // Moves the shared presentations control into the form; the FormClosed handler
                // removes it again.
                _frmPresentation.Controls.Add(GuiManager.Instance.MainForm.PresentationsControl);
                // Keeps the floating window above other non-topmost windows while full screen is
                // active.
                _frmPresentation.TopMost = true;
                _frmPresentation.FormClosing += handle__frmPresentation_FormClosing;
                _frmPresentation.FormClosed += handle_frmPresentation_FormClosed;
            }
            #endregion

            if (_frmPresentation.Visible) { return; }

            GuiManager.Instance.MainForm.PresentationsControl.Dock = DockStyle.Fill;
            GuiManager.Instance.MainForm.PresentationsControl.UpdateSettings();

            _frmPresentation.Size = _frmPresentationSize;
            // On the first show the location is still Point.Empty, so the default start position
            // and 400x400 are used. After a close, the stored location is applied with manual
            // positioning.
            if (!_frmPresentationLocation.Equals(Point.Empty))
            {
                _frmPresentation.StartPosition = FormStartPosition.Manual;
                _frmPresentation.Location = _frmPresentationLocation;
            }
            _frmPresentation.Show();
        }

        /// <summary>
        /// Only horizontal docking and visibility changes resize the control; other change types
        /// are ignored.
        /// </summary>
        private void handle_ultraToolbarsManager1_ToolbarModified(object sender, ToolbarModifiedEventArgs e)
        {
            if (e.ToolbarChangeType == ToolbarChangeType.HorizontalDockingChanged)
            {
                updateClientSizeWhenToolbarModified(ToolbarChangeType.HorizontalDockingChanged, e.Toolbar);
            }
            else if (e.ToolbarChangeType == ToolbarChangeType.VisibleChanged)
            {
                updateClientSizeWhenToolbarModified(ToolbarChangeType.VisibleChanged, e.Toolbar);
            }
        }

        private void handle_ultraToolbarsManager1_ToolValueChanged(object sender, ToolEventArgs e)
        {
            // The key check guarantees the tool is the combo, and the flag skips changes made
            // while the combo is being rebuilt.
            if (e.Tool.Key == MAP_SELECTION_TOOLKEY && _mapSelectionChangedHandlerEnabled)
            {
                var mapSelectionTool = e.Tool as ComboBoxTool;
                // SelectedIndex is -1 when nothing is selected. Each item's Tag holds the
                // MapComboBoxItem set in initMapSelectionCombo.
                if (mapSelectionTool.SelectedIndex != -1)
                {
                    var mapCombo = mapSelectionTool.ValueList.ValueListItems[mapSelectionTool.SelectedIndex].Tag as MapComboBoxItem;
                    FullScreenManager.MapSelected(mapCombo.Map);
                }
            }
        }

        private void handle_ultraToolbarsManager1_ToolClick(object sender, ToolClickEventArgs e)
        {
            if (e.Tool.Key == PRESENTATION_CONTROL_TOOLKEY)
            {
                ShowPresentationWindow();
            }
        }

        /// <summary>
        /// Bounds are read here, while the form still holds them, and ShowPresentationWindow reuses
        /// them on the next show.
        /// </summary>
        private void handle__frmPresentation_FormClosing(object sender, FormClosingEventArgs e)
        {
            _frmPresentationLocation = _frmPresentation.Location;
            _frmPresentationSize = _frmPresentation.Size;
        }

        /// <summary>
        /// Closing a form shown modelessly disposes it together with its child controls, so the
        /// shared presentations control is removed first. Clearing the field makes
        /// ShowPresentationWindow build a new form next time.
        /// </summary>
        private void handle_frmPresentation_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (_frmPresentation.Controls.Count > 0)
            {
                _frmPresentation.Controls.RemoveAt(0);
            }
            _frmPresentation.FormClosing -= handle__frmPresentation_FormClosing;
            _frmPresentation.FormClosed -= handle_frmPresentation_FormClosed;
            _frmPresentation = null;
        }

        /// <summary>
        /// Width always follows FullScreenManager.WindowSize. On a visibility change the height
        /// becomes the top dock height. After a docking drag that needs an extra row, the dragged
        /// toolbar's height is added: a dock height of 50 and a toolbar height of 25 give 75.
        /// FullScreenManager is notified only when the size was set.
        /// </summary>
        private void updateClientSizeWhenToolbarModified(ToolbarChangeType changeType, UltraToolbar toolbar)
        {
            int dockHeight = ultraToolbarsManager1.GetDockHeight(DockedPosition.Top);

            if (changeType == ToolbarChangeType.VisibleChanged)
            {
                this.ClientSize = new Size(FullScreenManager.WindowSize.Width, dockHeight);
                FullScreenManager.ToolbarSizeChanged();
            }
            else if (changeType == ToolbarChangeType.HorizontalDockingChanged)
            {
                if (extraToolbarRowRequired(toolbar))
                {
                    this.ClientSize = new Size(FullScreenManager.WindowSize.Width, dockHeight + toolbar.Height);
                    FullScreenManager.ToolbarSizeChanged();
                }
            }
        }

        /// <summary>
        /// Counts visible, non-floating toolbars per DockedRow in an array covering rows 0 to 99,
        /// and tracks the highest row used. It returns false only when the dragged toolbar sits
        /// alone on that highest row. Example: with two toolbars on row 0 and the dragged one alone
        /// on row 1, the result is false. If the dragged toolbar shares row 0 with another one, the
        /// result is true.
        /// </summary>
        private bool extraToolbarRowRequired(UltraToolbar draggingToolbar)
        {
            // determine toolbar rows
            int MAXROWS_TO_CHECK = 100;

            var toolbarsPerRow = new int[MAXROWS_TO_CHECK];
            int toolbarRowCount = -1;

            for (int i = 0; i < MAXROWS_TO_CHECK; i++)
            {
                toolbarsPerRow[i] = 0;
            }

            foreach (var toolbar in ultraToolbarsManager1.Toolbars)
            {
                if (toolbar.Visible && toolbar.DockedPosition != DockedPosition.Floating)
                {
                    toolbarsPerRow[toolbar.DockedRow]++;
                    toolbarRowCount = Math.Max(toolbarRowCount, toolbar.DockedRow);
                }
            }

            if (draggingToolbar.DockedRow == toolbarRowCount && toolbarsPerRow[toolbarRowCount] == 1)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Keeps the current map selected across a rebuild by saving its layout-and-map key first.
        /// The flag stays off throughout, so the rebuild never reaches
        /// FullScreenManager.MapSelected.
        /// </summary>
        public void UpdateMapSelectionCombo()
        {
            _mapSelectionChangedHandlerEnabled = false;

            var mapSelectionTool = (ComboBoxTool)ultraToolbarsManager1.Tools[MAP_SELECTION_TOOLKEY];
            string currentlySelectedMapKey = "";
            if (mapSelectionTool.SelectedIndex != -1)
            {
                var mapCombo = mapSelectionTool.ValueList.ValueListItems[mapSelectionTool.SelectedIndex].Tag as MapComboBoxItem;
                currentlySelectedMapKey = mapCombo.Map.Layout.Key + mapCombo.Map.Key;
            }

            mapSelectionTool.ValueList.ValueListItems.Clear();
            initMapSelectionCombo(currentlySelectedMapKey);

            _mapSelectionChangedHandlerEnabled = true;
        }

        /// <summary>
        /// Builds a new value list with one item per map, layout by layout in project order. Each
        /// item's text comes from MapComboBoxItem.ToString and its Tag holds that item. It then
        /// selects the first item whose layout key plus map key equals initialMapKey; with no match
        /// the selection is left as it is. Any exception is swallowed, which can leave the list
        /// partly filled.
        /// </summary>
        private void initMapSelectionCombo(string initialMapKey)
        {
            try
            {
                var mapSelectionTool = (ComboBoxTool)ultraToolbarsManager1.Tools[MAP_SELECTION_TOOLKEY];
                ValueListItem item = null;
                var maps = new Collection<Map>();

                mapSelectionTool.ValueList = new ValueList();
                foreach (var layout in GuiManager.RegioApplication.Project.Layouts)
                {
                    // The list is refilled for each layout, so the index and count passed to
                    // MapComboBoxItem are per layout; ToString uses them to number the maps.
                    maps.Clear();
                    for (int i = 0; i < layout.AllMaps.Length; i++)
                    {
                        maps.Add(layout.AllMaps[i]);
                    }

                    for (int i = 0; i < maps.Count; i++)
                    {
                        var mapCombo = new MapComboBoxItem(maps[i], i, maps.Count);

                        item = mapSelectionTool.ValueList.ValueListItems.Add(mapCombo.ToString());
                        item.Tag = mapCombo;
                    }
                }

                for (int i = 0; i < mapSelectionTool.ValueList.ValueListItems.Count; i++)
                {
                    if ((((MapComboBoxItem)mapSelectionTool.ValueList.ValueListItems[i].Tag).Map.Layout.Key) + ((MapComboBoxItem)mapSelectionTool.ValueList.ValueListItems[i].Tag).Map.Key
                        == initialMapKey)
                    {
                        mapSelectionTool.SelectedIndex = i;
                        break;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Removes every toolbar copied from the main form but keeps its tool definitions. It then
        /// adds the three full-screen tools and builds a single fixed toolbar that references them
        /// by key. BeginUpdate and EndUpdate bracket the changes.
        /// </summary>
        private void createFullscreenToolbar()
        {
            ultraToolbarsManager1.BeginUpdate();

            // remove preset toolbars
            while (ultraToolbarsManager1.Toolbars.Count > 0)
            {
                ultraToolbarsManager1.Toolbars.RemoveAt(0);
            }

            // prepare tools
            var mapSelectionTool = new ComboBoxTool(MAP_SELECTION_TOOLKEY);
            mapSelectionTool.SharedProps.Width = 250;
            mapSelectionTool.SharedProps.ToolTipText = GuiManager.StringTable.Get("Fullscreen_MapSelectionTooltip");

            var mapControlTool = new PopupControlContainerTool(MAP_CONTROL_TOOLKEY);
            mapControlTool.SharedProps.AppearancesSmall.Appearance.Image = IconResources.layercontrol_16;
            mapControlTool.SharedProps.Caption = GuiManager.StringTable.Get("Fullscreen_MapControlCaption");
            mapControlTool.SharedProps.ToolTipText = GuiManager.StringTable.Get("Fullscreen_MapControlCaption");

            var presentationControlTool = new ButtonTool(PRESENTATION_CONTROL_TOOLKEY);
            presentationControlTool.SharedProps.AppearancesSmall.Appearance.Image = IconResources.format_all_16;
            presentationControlTool.SharedProps.Caption = GuiManager.StringTable.Get("Fullscreen_PresentationControlCaption");
            presentationControlTool.SharedProps.ToolTipText = GuiManager.StringTable.Get("Fullscreen_PresentationControlCaption");

            // add tools to main menustrip
            ultraToolbarsManager1.Tools.Add(mapSelectionTool);
            ultraToolbarsManager1.Tools.Add(mapControlTool);
            ultraToolbarsManager1.Tools.Add(presentationControlTool);

            // create toolbar
            var fsToolbar = ultraToolbarsManager1.Toolbars.AddToolbar("FullScreenToolbar");
            // The toolbar cannot float, be customized, be hidden or be grabbed, so only the tool
            // actions remain to the user.
            fsToolbar.Text = "";
            fsToolbar.Settings.AllowFloating = Infragistics.Win.DefaultableBoolean.False;
            fsToolbar.Settings.AllowCustomize = Infragistics.Win.DefaultableBoolean.False;
            fsToolbar.Settings.AllowHiding = Infragistics.Win.DefaultableBoolean.False;
            fsToolbar.Settings.GrabHandleStyle = GrabHandleStyle.None;
            fsToolbar.Tools.AddTool("FileSaveAll");
            fsToolbar.Tools.AddTool("EditUndo");
            fsToolbar.Tools.AddTool("EditRedo");
            fsToolbar.Tools.AddTool("EditSelect");
            fsToolbar.Tools.AddTool("GoToBox");
            fsToolbar.Tools.AddTool("GoToSearch");
            fsToolbar.Tools.AddTool("MapSectionZoom");
            fsToolbar.Tools.AddTool("MapSectionZoomBack");
            fsToolbar.Tools.AddTool("MapSectionPan");
            fsToolbar.Tools.AddTool("MapSectionFit");
            fsToolbar.Tools.AddTool("MapShowHideObjects");
            fsToolbar.Tools.AddTool("MapRearrangeObjects");
            fsToolbar.Tools.AddTool("MapInfos");
            fsToolbar.Tools.AddTool("MapGotoBookmark");
            fsToolbar.Tools.AddTool(MAP_SELECTION_TOOLKEY);
            fsToolbar.Tools.AddTool(MAP_CONTROL_TOOLKEY);
            fsToolbar.Tools.AddTool(PRESENTATION_CONTROL_TOOLKEY);

            // These casts expect the copied main-form tools under these keys to be popup menus.
            // Turning off tearaway keeps the menus from being pulled off as floating windows.
            PopupMenuTool fitMenu = (PopupMenuTool)fsToolbar.Tools["MapSectionFit"];
            fitMenu.AllowTearaway = false;

            PopupMenuTool gooverlayMenu = (PopupMenuTool)fsToolbar.Tools["MapShowHideObjects"];
            gooverlayMenu.AllowTearaway = false;

            PopupMenuTool gooverlayInfos = (PopupMenuTool)fsToolbar.Tools["MapInfos"];
            gooverlayInfos.AllowTearaway = false;

            PopupControlContainerTool mapControlContainer = (PopupControlContainerTool)fsToolbar.Tools[MAP_CONTROL_TOOLKEY];
            mapControlContainer.AllowTearaway = false;

            ultraToolbarsManager1.EndUpdate();
        }

        private void attachMapControlToSidebar()
        {
            // Looks up the map control's key in the main form's navigation, then reattaches the
            // control under that key.
            string key = GuiManager.Instance.MainForm.Navigation.GetKey(GuiManager.Instance.MainForm.MapControl);
            // attach map control to bottom sidebar again
            GuiManager.Instance.MainForm.Navigation.AttachControl(key, GuiManager.Instance.MainForm.MapControl);

            // Processes pending window messages so the moved control is laid out before
            // ResetToolbar goes on.
            Application.DoEvents();
        }

        #region nested types

        /// <summary>
        /// Tag object for a combo item. It pairs a map with its position and count within its own
        /// layout, so the text can number the maps.
        /// </summary>
        private class MapComboBoxItem
        {
            public Map Map;
            public int IndexInLayoutMapsCollection;
            public int NumberOfLayoutMaps;

            public MapComboBoxItem(Map map, int indexInLayoutMapsCollection, int numberOfLayoutMaps)
            {
                this.Map = map;
                this.IndexInLayoutMapsCollection = indexInLayoutMapsCollection;
                this.NumberOfLayoutMaps = numberOfLayoutMaps;
            }

            /// <summary>
            /// A layout with one map shows just the layout name. A layout with three maps shows the
            /// second one, at index 1, as its name followed by " (Karte 2)". A null map gives an
            /// empty string.
            /// </summary>
            public override string ToString()
            {
                if (Map != null)
                {
                    if (NumberOfLayoutMaps == 1)
                    {
                        return Map.Layout.Name;
                    }
                    else
                    {
                        return Map.Layout.Name + " (Karte " + (IndexInLayoutMapsCollection + 1) + ")";
                    }
                }
                else
                {
                    return "";
                }
            }
        }

        #endregion

        #region Component Designer generated code 
 
        /// <summary>  
        /// Required designer variable. 
        /// </summary> 
        private System.ComponentModel.IContainer components = null; 
  
        /// <summary>
        /// DockWithinContainer is set to this control in InitializeComponent, so toolbars dock into
        /// the four dock areas below.
        /// </summary>
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsManager ultraToolbarsManager1; 
         
        private UltraToolbarsDockArea _FullScreenToolbarContainerControl_Toolbars_Dock_Area_Left; 
        private UltraToolbarsDockArea _FullScreenToolbarContainerControl_Toolbars_Dock_Area_Right; 
        private UltraToolbarsDockArea _FullScreenToolbarContainerControl_Toolbars_Dock_Area_Top; 
        private UltraToolbarsDockArea _FullScreenToolbarContainerControl_Toolbars_Dock_Area_Bottom; 

        /// <summary> 
        /// Clean up any resources being used. 
        /// </summary> 
        protected override void Dispose(bool disposing) 
        { 
            // Disposing the container also disposes the toolbars manager, which was created with
            // it.
            if (disposing && components != null) 
            { 
                components.Dispose(); 
            } 
            base.Dispose(disposing); 
        } 
  
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary> 
        private void InitializeComponent() 
        { 
            this.components = new System.ComponentModel.Container(); 
            this._FullScreenToolbarContainerControl_Toolbars_Dock_Area_Left = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea(); 
            this.ultraToolbarsManager1 = new Infragistics.Win.UltraWinToolbars.UltraToolbarsManager(this.components); 
            this._FullScreenToolbarContainerControl_Toolbars_Dock_Area_Right = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea(); 
            this._FullScreenToolbarContainerControl_Toolbars_Dock_Area_Top = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea(); 
            this._FullScreenToolbarContainerControl_Toolbars_Dock_Area_Bottom = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea(); 
            ((System.ComponentModel.ISupportInitialize)(this.ultraToolbarsManager1)).BeginInit(); 
            this.SuspendLayout(); 
            // 
            // _FullScreenToolbarContainerControl_Toolbars_Dock_Area_Left 
            // 
            this._FullScreenToolbarContainerControl_Toolbars_Dock_Area_Left.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping; 
            this._FullScreenToolbarContainerControl_Toolbars_Dock_Area_Left.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(223)))), ((int)(((byte)(233)))), ((int)(((byte)(245))))); 
            this._FullScreenToolbarContainerControl_Toolbars_Dock_Area_Left.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Left; 
            this._FullScreenToolbarContainerControl_Toolbars_Dock_Area_Left.ForeColor = System.Drawing.SystemColors.ControlText; 
            this._FullScreenToolbarContainerControl_Toolbars_Dock_Area_Left.Location = new System.Drawing.Point(0, 25); 
            this._FullScreenToolbarContainerControl_Toolbars_Dock_Area_Left.Name = "_FullScreenToolbarContainerControl_Toolbars_Dock_Area_Left"; 
            this._FullScreenToolbarContainerControl_Toolbars_Dock_Area_Left.Size = new System.Drawing.Size(0, 125); 
            this._FullScreenToolbarContainerControl_Toolbars_Dock_Area_Left.ToolbarsManager = this.ultraToolbarsManager1; 
            // 
            // ultraToolbarsManager1 
            // 
            this.ultraToolbarsManager1.DesignerFlags = 1; 
            this.ultraToolbarsManager1.DockWithinContainer = this;
            this.ultraToolbarsManager1.ShowFullMenusDelay = 500; 
            this.ultraToolbarsManager1.Style = Infragistics.Win.UltraWinToolbars.ToolbarStyle.Office2007; 
            // 
            // _FullScreenToolbarContainerControl_Toolbars_Dock_Area_Right 
            // 
            this._FullScreenToolbarContainerControl_Toolbars_Dock_Area_Right.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping; 
            this._FullScreenToolbarContainerControl_Toolbars_Dock_Area_Right.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(223)))), ((int)(((byte)(233)))), ((int)(((byte)(245))))); 
            this._FullScreenToolbarContainerControl_Toolbars_Dock_Area_Right.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Right; 
            this._FullScreenToolbarContainerControl_Toolbars_Dock_Area_Right.ForeColor = System.Drawing.SystemColors.ControlText; 
            this._FullScreenToolbarContainerControl_Toolbars_Dock_Area_Right.Location = new System.Drawing.Point(150, 25); 
            this._FullScreenToolbarContainerControl_Toolbars_Dock_Area_Right.Name = "_FullScreenToolbarContainerControl_Toolbars_Dock_Area_Right"; 
            this._FullScreenToolbarContainerControl_Toolbars_Dock_Area_Right.Size = new System.Drawing.Size(0, 125); 
            this._FullScreenToolbarContainerControl_Toolbars_Dock_Area_Right.ToolbarsManager = this.ultraToolbarsManager1; 
            // 
            // _FullScreenToolbarContainerControl_Toolbars_Dock_Area_Top 
            // 
            this._FullScreenToolbarContainerControl_Toolbars_Dock_Area_Top.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping; 
            this._FullScreenToolbarContainerControl_Toolbars_Dock_Area_Top.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(223)))), ((int)(((byte)(233)))), ((int)(((byte)(245))))); 
            this._FullScreenToolbarContainerControl_Toolbars_Dock_Area_Top.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Top; 
            this._FullScreenToolbarContainerControl_Toolbars_Dock_Area_Top.ForeColor = System.Drawing.SystemColors.ControlText; 
            this._FullScreenToolbarContainerControl_Toolbars_Dock_Area_Top.Location = new System.Drawing.Point(0, 0); 
            this._FullScreenToolbarContainerControl_Toolbars_Dock_Area_Top.Name = "_FullScreenToolbarContainerControl_Toolbars_Dock_Area_Top"; 
            this._FullScreenToolbarContainerControl_Toolbars_Dock_Area_Top.Size = new System.Drawing.Size(150, 25); 
            this._FullScreenToolbarContainerControl_Toolbars_Dock_Area_Top.ToolbarsManager = this.ultraToolbarsManager1; 
            // 
            // _FullScreenToolbarContainerControl_Toolbars_Dock_Area_Bottom 
            // 
            this._FullScreenToolbarContainerControl_Toolbars_Dock_Area_Bottom.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping; 
            this._FullScreenToolbarContainerControl_Toolbars_Dock_Area_Bottom.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(223)))), ((int)(((byte)(233)))), ((int)(((byte)(245))))); 
            this._FullScreenToolbarContainerControl_Toolbars_Dock_Area_Bottom.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Bottom; 
            this._FullScreenToolbarContainerControl_Toolbars_Dock_Area_Bottom.ForeColor = System.Drawing.SystemColors.ControlText; 
            this._FullScreenToolbarContainerControl_Toolbars_Dock_Area_Bottom.Location = new System.Drawing.Point(0, 150); 
            this._FullScreenToolbarContainerControl_Toolbars_Dock_Area_Bottom.Name = "_FullScreenToolbarContainerControl_Toolbars_Dock_Area_Bottom"; 
            this._FullScreenToolbarContainerControl_Toolbars_Dock_Area_Bottom.Size = new System.Drawing.Size(150, 0); 
            this._FullScreenToolbarContainerControl_Toolbars_Dock_Area_Bottom.ToolbarsManager = this.ultraToolbarsManager1; 
            // 
            // FullScreenToolbarContainerControl 
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F); 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font; 
            this.Controls.Add(this._FullScreenToolbarContainerControl_Toolbars_Dock_Area_Left); 
            this.Controls.Add(this._FullScreenToolbarContainerControl_Toolbars_Dock_Area_Right); 
            this.Controls.Add(this._FullScreenToolbarContainerControl_Toolbars_Dock_Area_Top); 
            this.Controls.Add(this._FullScreenToolbarContainerControl_Toolbars_Dock_Area_Bottom); 
            this.Name = "FullScreenToolbarContainerControl"; 
            ((System.ComponentModel.ISupportInitialize)(this.ultraToolbarsManager1)).EndInit(); 
            this.ResumeLayout(false); 
  
        } 
 
        #endregion
    } 
}
