namespace SymeLor.GeoMarketing.Gui
{
	using System;
	using System.Drawing;
	using System.Diagnostics;
	using System.Windows.Forms;
	using System.ComponentModel;
	using MapControl;
	using SymeLor.GeoMarketing.Api;
	using Infragistics.Win.UltraWinToolbars;
	using Infragistics.Shared;
	using SymeLor.GeoMarketing.Gui.Controls;
	using SymeLor.GeoMarketing.Gui.Properties;
	using System.IO;
	using UltraWinDock = Infragistics.Win.UltraWinDock;

	using SymeLor.GeoMarketing.Gui.Presentations.CommonControls;

	/// <summary>
	/// This class presents the MDI-frameform of the region explorer appication.
	/// It contains the most Gui stuff and some method to get access to the controls.
	/// </summary>
	internal partial class frmMain : System.Windows.Forms.Form
	{
		
		#region Fields

		/// <summary>
		/// Designer component, containing all the toolbars/buttons/menues.
		/// </summary>
		private Infragistics.Win.UltraWinToolbars.UltraToolbarsManager Toolbar;
	
		/// <summary>
		/// Dockarea toolbar for the designer components
		/// </summary>
		private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _frmMain_Toolbars_Dock_Area_Left;

		/// <summary>
		/// Dockarea toolbar for the designer components
		/// </summary>
		private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _frmMain_Toolbars_Dock_Area_Right;
	
		/// <summary>
		/// Dockarea toolbar for the designer components
		/// </summary>
		private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _frmMain_Toolbars_Dock_Area_Top;
	
		/// <summary>
		/// Dockarea toolbar for the designer components
		/// </summary>
		private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _frmMain_Toolbars_Dock_Area_Bottom;
	
		/// <summary>
		/// Designer component for our controls
		/// </summary>
		private Infragistics.Win.UltraWinDock.UltraDockManager ultraDockManager1;

		/// <summary>
		/// Designer component for our controls
		/// </summary>
		private Infragistics.Win.UltraWinDock.UnpinnedTabArea _frmMainUnpinnedTabAreaLeft;
	
		/// <summary>
		/// Designer component for our controls
		/// </summary>
		private Infragistics.Win.UltraWinDock.UnpinnedTabArea _frmMainUnpinnedTabAreaRight;

		/// <summary>
		/// Designer component for our controls
		/// </summary>
		private Infragistics.Win.UltraWinDock.UnpinnedTabArea _frmMainUnpinnedTabAreaTop;
	
		/// <summary>
		/// Designer component for our controls
		/// </summary>
		private Infragistics.Win.UltraWinDock.UnpinnedTabArea _frmMainUnpinnedTabAreaBottom;
	
		/// <summary>
		/// Designer component for our controls
		/// </summary>
		private Infragistics.Win.UltraWinDock.AutoHideControl _frmMainAutoHideControl;
	
		/// <summary>
		/// Designer component for our controls
		/// </summary>
		private Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage ultraTabSharedControlsPage1;
	
		/// <summary>
		/// Designer component for our controls
		/// </summary>
		private Infragistics.Win.UltraWinStatusBar.UltraStatusBar ultraStatusBar1;
	
		/// <summary>
		/// OpenDocuments TabControl to select open forms (layouts/layers)
		/// </summary>
		private Infragistics.Win.UltraWinTabControl.UltraTabControl OpenDocumentsTabControl;
	
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.ProgressBar progressBar1;
	
		private SymeLor.GeoMarketing.Gui.Presentations.CommonControls.MapScaleComboBox mapScaleComboBox1;

		
		/// <summary>
		/// Used to create own tab context menu
		/// </summary>
		private Infragistics.Win.UltraWinToolbars.UltraToolbarsManager _OpenDocTabToolbarsManager;

		/// <summary>
		/// Used to create own tab context menu
		/// </summary>
		private Infragistics.Win.UltraWinToolbars.PopupMenuTool _OpenDocTabContextMenu;

		/// <summary>
		/// ManagementControl - our "private" UserControl
		/// </summary>
		private SymeLor.GeoMarketing.Gui.MapControl.MapControl mapControl1;

		/// <summary>
		/// ManagementControl - our "private" UserControl
		/// </summary>
		private ProjectExplorerControl projectExplorerControl1;

		/// <summary>
		/// ManagementControl - our "private" UserControl
		/// </summary>
		private TemplateExplorerControl templateExplorerControl1;

		/// <summary>
		/// List layers for template and labeling
		/// </summary>
		private InfoBrowserControl infoBrowserControl;

        /// <summary>
        /// ManagementControl - our "private" UserControl
        /// </summary>
        private SymeLor.GeoMarketing.Gui.Presentations.PresentationsControl_v13 presentationsControl;
	
		/// <summary>
		/// ManagementControl - our "private" UserControl
		/// </summary>
		private NavigationControl navigationControl1;

		/// <summary>
		/// Overview panel
		/// </summary>
		private OverviewControl overViewControl;
	
		/// <summary>
		/// ManagementControl - our "private" UserControl
		/// </summary>
		private TextAlignmentControl textAlignmentControl1;

		
		/// <summary>
		/// ManagementControl - our "private" UserControl
		/// </summary>
		private MapPerspectiveControl mapPerspectiveControl1;

		private MapDetailControl mapDetailControl1;
		/// <summary>
		/// Color control for editing the color of a brush.
		/// </summary>
		private SymeLor.GeoMarketing.Gui.Properties.ColorControl colorControl;

		/// <summary>
		/// Color control for editing the color of a text.
		/// </summary>
		private SymeLor.GeoMarketing.Gui.Properties.ColorControl textColorControl;
	
		/// <summary>
		/// Color control for editing the color of a pen.
		/// </summary>
		private SymeLor.GeoMarketing.Gui.Properties.ColorControl penColorControl;
	
		/// <summary>
		/// Control for editing the type of a pen.
		/// </summary>
		private SymeLor.GeoMarketing.Gui.Properties.DockablePenControl penTypeControl;
	
		/// <summary>
		/// Control for editing the width of a pen.
		/// </summary>
		private SymeLor.GeoMarketing.Gui.Properties.DockablePenWidthControl penWidthControl;
	
		/// <summary>
		/// Control for editing point symbols.
		/// </summary>
		private SymeLor.GeoMarketing.Gui.Properties.DockableSymbolControl symbolControl;
	
		/// <summary>
		/// Control for editing the size of point symbols.
		/// </summary>
		private SymeLor.GeoMarketing.Gui.Properties.DockableSymbolSizeControl symbolSizeControl;


		/// <summary>
		/// Our GUI manager.
		/// </summary>
		private GuiManager _GuiManager;

		/// <summary>
		/// Layout docking information of controls in that instance of regio, 
		/// which is first opened:
		/// </summary>
		private MemoryStream _DefaultDockableStuffData = null;

		/// <summary>
		/// Set when Windows queries the end of the session; while it is set, closing is never
		/// cancelled by the quit logic.
		/// </summary>
		private bool _QueryEndSessionMessageReceived;
		/// <summary>
		/// Tracks whether a flyout pane is open, set by BeforeShowFlyout and cleared by
		/// AfterHideFlyout.
		/// </summary>
		private bool _isFlayoutPaneDisplayed;

		/// <summary>
		/// Pane of the navigation control while the control is detached
		/// </summary>
		private Infragistics.Win.UltraWinDock.DockableControlPane _dcpNavigation;

		/// <summary>
		/// Fixed size in pixels used for the format panes that UpdateControlPanesWithFixSize
		/// handles.
		/// </summary>
		private const int FORMAT_CONTROL_WIDTH = 204;
		private const int FORMAT_CONTROL_HEIGHT = 235;

		/// <summary>
		/// Pane keys are compared against e.Pane.Key as strings, so they must match the keys the
		/// panes were created with.
		/// </summary>
		private const string DOCK_PANE_KEY_NAVIGATIONCONTROL = "NavigationControl";
		private const string DOCK_PANE_KEY_INFOBROWSER = "InfoBrowser";
		private const string DOCK_PANE_KEY_PRESENTATIONCONTROL = "PresentationControl";

		private SymeLor.GeoMarketing.Gui.Controls.StatusbarNavigation statusbarNavigation1;

		private Infragistics.Win.UltraWinToolTip.UltraToolTipManager ultraToolTipManager1;

		private Infragistics.Win.AppStyling.Runtime.AppStylistRuntime appStylistRuntime1;
		#endregion Fields

		#region Constructor and Destructor

		/// <summary>
		/// Set listeners
		/// </summary>
		private void InitListeners()
		{
			// Rebuilds the toolbar, zoom and status state for whichever MDI child is now active;
			// this runs on every activation change, including when the last child closes.
			this.MdiChildActivate += new System.EventHandler(this.Handle_frmMain_MdiChildActivate);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.Handle_frmMain_Closing);
			// Resize is wired to the EventHandler overload that shares the closing handler's name;
			// overload resolution picks it by signature, so it only forwards to OnMainWindowResize
			// and never runs the shutdown logic.
			this.Resize += new EventHandler(this.Handle_frmMain_Closing);

			// Catch keyboard events:
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Handle_frmMain_KeyDown);

			// Dock manager events:
			this.ultraDockManager1.BeforePaneButtonClick += new Infragistics.Win.UltraWinDock.CancelablePaneButtonEventHandler(this.Handle_ultraDockManager1_BeforePaneButtonClick);
			this.ultraDockManager1.AfterPaneButtonClick += new Infragistics.Win.UltraWinDock.PaneButtonEventHandler(this.Handle_ultraDockManager1_AfterPaneButtonClick);

			this.ultraDockManager1.AfterDockChange += new Infragistics.Win.UltraWinDock.PaneEventHandler(this.Handle_ultraDockManager1_AfterDockChange);
			this.ultraDockManager1.AfterToggleDockState += new Infragistics.Win.UltraWinDock.PaneEventHandler(this.Handle_ultraDockManager1_AfterToggleDockState);

			// Flyout events:
			this.ultraDockManager1.BeforeShowFlyout += new Infragistics.Win.UltraWinDock.CancelableControlPaneEventHandler(this.handle_ultraDockManager1_BeforeShowFlyout);
			this.ultraDockManager1.AfterHideFlyout += new Infragistics.Win.UltraWinDock.ControlPaneEventHandler(this.handle_ultraDockManager1_AfterHideFlyout);

			// Set checkbutton according to pane visibility
			this.ultraDockManager1.PaneHidden += new Infragistics.Win.UltraWinDock.PaneHiddenEventHandler(this.Handle_ultraDockManager1_PaneVisibleChanged);
			this.ultraDockManager1.PaneDisplayed += new Infragistics.Win.UltraWinDock.PaneDisplayedEventHandler(this.Handle_ultraDockManager1_PaneDisplayed);

			// Avoid floating forms
			this.ultraDockManager1.BeforeDockChange += new Infragistics.Win.UltraWinDock.BeforeDockChangeEventHandler(this.Handle_ultraDockManager1_BeforeDockChange);

			// The navigation pane closes while none of its elements is shown, so that the maps take its room:
			this.navigationControl1.NavigationStateChanged += new EventHandler(this.Handle_navigationControl1_NavigationStateChanged);

			// OpenDocumentsTabControl events:
			this.OpenDocumentsTabControl.ActiveTabChanged += new Infragistics.Win.UltraWinTabControl.ActiveTabChangedEventHandler(this.Handle_OpenDocumentsTabControl_ActiveTabChanged);
			this.OpenDocumentsTabControl.Click += new EventHandler(this.Handle_OpenDocumentsTabControl_Click);
			this.OpenDocumentsTabControl.MouseDown += new MouseEventHandler(this.Handle_OpenDocumentsTabControl_MouseDown);
			this.OpenDocumentsTabControl.MouseEnterElement += new Infragistics.Win.UIElementEventHandler(this.Handle_OpenDocumentsTabControl_MouseEnterElement);
			this.OpenDocumentsTabControl.MouseLeaveElement += new Infragistics.Win.UIElementEventHandler(this.Handle_OpenDocumentsTabControl_MouseLeaveElement);
		}

		#region Eventhandlers

		/// <summary>
		/// Process keyboard events:
		/// </summary>
		private void Handle_frmMain_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// If user presses CTRL+P on the main form or any child forms, it should activate print
			if (e.Control == true && e.KeyCode == Keys.P)
			{
				this._GuiManager.Toolbar.ActivatePrint();
			}

			// Escape only resets the click mode of the active layout. A cast of any other control
			// type to LayoutControl would throw here.
			if (e.KeyCode == Keys.Escape && GuiComponentAccessor.Instance.ActivatedLayoutControl != null)
			{
				// If a modular "LayoutObject" is to be placed, abort that:
				if (((SymeLor.GeoMarketing.RegioControls.LayoutControl)GuiComponentAccessor.Instance.ActivatedLayoutControl).ClickType != LayoutClickType.Select)
					((SymeLor.GeoMarketing.RegioControls.LayoutControl)GuiComponentAccessor.Instance.ActivatedLayoutControl).ClickType = LayoutClickType.Select;
			}
		}


		/// <summary>
		/// Handle_OpenDocumentsTabControl_MouseEnterElement
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Handle_OpenDocumentsTabControl_MouseEnterElement(object sender, Infragistics.Win.UIElementEventArgs e)
		{
			// Only the scroll and tab-list buttons get tooltips; any other element clears and
			// hides the tooltip, so a stale tooltip does not linger.
			if (e.Element is Infragistics.Win.SpinScrollButtonUIElement)
			{
				Infragistics.Win.SpinScrollButtonUIElement button = (Infragistics.Win.SpinScrollButtonUIElement)e.Element;
				if (button.Direction == ScrollButton.Left)
				{
					Infragistics.Win.UltraWinToolTip.UltraToolTipInfo toolTip = new Infragistics.Win.UltraWinToolTip.UltraToolTipInfo(GuiManager.StringTable.Get("OpenDocTabControl_Tooltip_Left"), Infragistics.Win.ToolTipImage.Default, "", Infragistics.Win.DefaultableBoolean.True);
					this.ultraToolTipManager1.SetUltraToolTip(OpenDocumentsTabControl, toolTip);
					this.ultraToolTipManager1.ShowToolTip(OpenDocumentsTabControl);
				}
				else if (button.Direction == ScrollButton.Right)
				{
					Infragistics.Win.UltraWinToolTip.UltraToolTipInfo toolTip = new Infragistics.Win.UltraWinToolTip.UltraToolTipInfo(GuiManager.StringTable.Get("OpenDocTabControl_Tooltip_Right"), Infragistics.Win.ToolTipImage.Default, "", Infragistics.Win.DefaultableBoolean.True);
					this.ultraToolTipManager1.SetUltraToolTip(OpenDocumentsTabControl, toolTip);
					this.ultraToolTipManager1.ShowToolTip(OpenDocumentsTabControl);
				}
			} 
			else if (e.Element is Infragistics.Win.UltraWinTabs.TabListButtonUIElement)
			{
				Infragistics.Win.UltraWinToolTip.UltraToolTipInfo toolTip = new Infragistics.Win.UltraWinToolTip.UltraToolTipInfo(GuiManager.StringTable.Get("OpenDocTabControl_Tooltip_Open"), Infragistics.Win.ToolTipImage.Default, "", Infragistics.Win.DefaultableBoolean.True);
				this.ultraToolTipManager1.SetUltraToolTip(OpenDocumentsTabControl, toolTip);
				this.ultraToolTipManager1.ShowToolTip(OpenDocumentsTabControl);
			} 
			else
			{
				// An empty, disabled tooltip info replaces the previous one, rather than the
				// tooltip being removed from the control.
				Infragistics.Win.UltraWinToolTip.UltraToolTipInfo toolTip = new Infragistics.Win.UltraWinToolTip.UltraToolTipInfo("", Infragistics.Win.ToolTipImage.Default, "", Infragistics.Win.DefaultableBoolean.False);
				this.ultraToolTipManager1.SetUltraToolTip(OpenDocumentsTabControl, toolTip);
				this.ultraToolTipManager1.HideToolTip();
			}
		}

		/// <summary>
		/// Handle_OpenDocumentsTabControl_MouseLeaveElement
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Handle_OpenDocumentsTabControl_MouseLeaveElement(object sender, Infragistics.Win.UIElementEventArgs e)
		{
			Infragistics.Win.UltraWinToolTip.UltraToolTipInfo toolTip = new Infragistics.Win.UltraWinToolTip.UltraToolTipInfo("", Infragistics.Win.ToolTipImage.Default, "", Infragistics.Win.DefaultableBoolean.False);
			this.ultraToolTipManager1.SetUltraToolTip(OpenDocumentsTabControl, toolTip);
			this.ultraToolTipManager1.HideToolTip();
		}

		/// <summary>
		/// Prevents panes from being floated.
		/// </summary>
		private void Handle_ultraDockManager1_BeforeDockChange(object sender, Infragistics.Win.UltraWinDock.BeforeDockChangeEventArgs e)
		{
			// Only float changes are cancelled; docking, pinning and tabbing stay allowed, so
			// panes can never leave the main window as floating windows.
			if ((e.ChangeType == Infragistics.Win.UltraWinDock.DockChangeType.Float))
			{
				e.Cancel = true;
			}
		}

		private void Handle_navigationControl1_NavigationStateChanged(object sender, EventArgs e)
		{
			UltraWinDock.DockableControlPane pane = this.ultraDockManager1.ControlPanes[this.navigationControl1];
			if (pane == null)
				return;
			foreach (NavigationElementType type in Enum.GetValues(typeof(NavigationElementType)))
				if (this.navigationControl1.IsVisible(type)) { pane.Show(); return; }
			pane.Close();
		}

		/// <summary>
		/// Handle Pane displayed Event
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Handle_ultraDockManager1_PaneDisplayed(object sender, Infragistics.Win.UltraWinDock.PaneDisplayedEventArgs e)
		{
			// Update Display state
			this.GuiManager.Toolbar.SetViewOptions();
		}

		/// <summary>
		/// Handle pane hidden event (eg if docked, auto hidden or closed/hidden by user)
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Handle_ultraDockManager1_PaneVisibleChanged(object sender, Infragistics.Win.UltraWinDock.PaneHiddenEventArgs e)
		{
			// Update Display state
			this.GuiManager.Toolbar.SetViewOptions();
		}

		/// <summary>
		/// Handle "BeforePaneButtonClick" for each button type (pin, maximize, close)
		/// If BeforCloseDockableComponent is cancelable, then the pane button click can be Cancelled
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Handle_ultraDockManager1_BeforePaneButtonClick(object sender, Infragistics.Win.UltraWinDock.CancelablePaneButtonEventArgs e)
		{
			if (e.Button == Infragistics.Win.UltraWinDock.PaneButton.Close)
			{
				// Closing a pane is blocked while the GUI is disabled, matching the form-closing
				// rule.
				if (SymeLor.GeoMarketing.Gui.GuiManager.Instance.GUIEnabled == false)
				{
					e.Cancel = true;
					return;
				}

				// Fire before closing dockable component
				System.ComponentModel.CancelEventArgs args = new System.ComponentModel.CancelEventArgs(false);
				// Listeners can veto the close through args.Cancel; if the pane key maps to no
				// known component, the unmapped value from GetDockableComponent is passed on
				// unchanged.
				GuiComponentAccessor.Instance.Raise_BeforeCloseDockableComponent(GetDockableComponent((string)e.Pane.Key), args);
				if (args.Cancel == true)
				{
					e.Cancel = true;
					return;
				}
			}

			if (e.Button == Infragistics.Win.UltraWinDock.PaneButton.Pin)
			{
				// Clicking the pin on a pinned pane unpins it and flies it back in at once; the
				// default pin toggle is cancelled so the library does not apply its own change on
				// top.
				if (((Infragistics.Win.UltraWinDock.DockableControlPane)e.Pane).Pinned == true)
				{
					((Infragistics.Win.UltraWinDock.DockableControlPane)e.Pane).Unpin();
					((Infragistics.Win.UltraWinDock.DockableControlPane)e.Pane).Manager.FlyIn();
					e.Cancel = true;
				}
			}
		}

		/// <summary>
		/// Handle_ultraDockManager1_AfterPaneButtonClick()
		/// One should look whether a pane has been closed and fire AfterCloseDockableComponent() event
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Handle_ultraDockManager1_AfterPaneButtonClick(object sender, Infragistics.Win.UltraWinDock.PaneButtonEventArgs e)
		{
			if (e.Button == Infragistics.Win.UltraWinDock.PaneButton.Close)
			{
				Api.DockableComponent cmp = GetDockableComponent((string)e.Pane.Key);
				// The presentation control is told about its visibility change before the
				// after-close event fires, so listeners see its updated state.
				if (cmp==DockableComponent.PresentationControl)
				{
					PresentationsControl.VisibilityChanged();
				}

				// Fire event
				GuiComponentAccessor.Instance.Raise_AfterCloseDockableComponent(cmp);

				// The distance/time form belongs with the info browser, so closing that pane also
				// closes it.
				if ((string)e.Pane.Key == DOCK_PANE_KEY_INFOBROWSER)
				{
					// close also non docked forms
					GuiManager.Instance.CloseDistanceOrTimeForm();
				}

			}
		}

		/// <summary>
		/// Update the Fixed Size and Allowed Sizes properties of floating ControlPanes
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Handle_ultraDockManager1_AfterDockChange(object sender, Infragistics.Win.UltraWinDock.PaneEventArgs e)
		{
			// Docking changes can alter the allowed sizes of panes, so the fixed-size rules are
			// reapplied after every change.
			this.UpdateControlPanesWithFixSize();
		}

		/// <summary>
		/// Update the Fixed Size and Allowed Sizes properties of floating ControlPanes
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Handle_ultraDockManager1_AfterToggleDockState(object sender, Infragistics.Win.UltraWinDock.PaneEventArgs e)
		{
			// The toggle of a pane's dock state can bypass AfterDockChange, so the fixed-size
			// rules are reapplied here too.
			this.UpdateControlPanesWithFixSize();
		}


		/// <summary>
		/// Handle_ultraDockManager1_BeforeShowFlyout
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void handle_ultraDockManager1_BeforeShowFlyout(object sender, Infragistics.Win.UltraWinDock.CancelableControlPaneEventArgs e)
		{
			// Because of a bug within infragistics - after flyout pane was maximized in a non-docked area, 
			// "e.Pane.Maximized" still remains "true". But the maximize button state is fine (button is
			// grayed and pane is minimized). With the next call to the maximize button, an exception occurs.
			// With this sripplet, flyout panes will be minimized when they are "flying out!"
			e.Pane.Maximized = false;

			// A flyout pane is displayed, so:
			this._isFlayoutPaneDisplayed = true;
		}

		/// <summary>
		/// Handle_ultraDockManager1_AfterHideFlyout
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void handle_ultraDockManager1_AfterHideFlyout(object sender, Infragistics.Win.UltraWinDock.ControlPaneEventArgs e)
		{
			// The flyout pane is no longer displayed, so:
			this._isFlayoutPaneDisplayed = false;
		}


		/// <summary>
		/// Handle_OpenDocumentsTabControl_ActiveTabChanged
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Handle_OpenDocumentsTabControl_ActiveTabChanged(object sender, Infragistics.Win.UltraWinTabControl.ActiveTabChangedEventArgs e)
		{

            // Tab activation can be suppressed through _tabControlEventsEnabled, so that
            // programmatic tab changes do not re-focus a resource and cause recursive activation.
            if (this._tabControlEventsEnabled && this.OpenDocumentsTabControl.ActiveTab != null) 
            {
                string Key = this.OpenDocumentsTabControl.ActiveTab.Key;
                this.SetFocusToResource(sender, Key);
            }
		}

		private void Handle_OpenDocumentsTabControl_Click(object sender, EventArgs e)
		{
            // With a single tab, clicking it does not change the active tab and so never raises
            // ActiveTabChanged; the click restores focus to that resource instead.
            if (this.OpenDocumentsTabControl.Tabs.Count == 1)
            {
                if (this.OpenDocumentsTabControl.ActiveTab != null)
                {
                    string Key = this.OpenDocumentsTabControl.ActiveTab.Key;
                    this.SetFocusToResource(sender, Key);
                }
            }
		}

        /// <summary>
        /// Open Document Tab Context Menu opens
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Handle_OpenDocumentsTabControl_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // Right-clicking a tab activates it first, so the context menu acts on the tab
                // under the mouse and not on the previously active one.
                Infragistics.Win.UltraWinTabControl.UltraTab tab = this.OpenDocumentsTabControl.TabFromPoint(new Point(e.X, e.Y));
                if (tab != null)
                {
                    this.OpenDocumentsTabControl.ActiveTab = tab;
                    this._OpenDocTabContextMenu.ShowPopup();
                }
            }
        }


		/// <summary>
		/// Catch context menu tool clicks here and inform GuiManager
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Handle_OpenDocTabCtxMnu_ToolClick(object sender, Infragistics.Win.UltraWinToolbars.ToolClickEventArgs e)
		{
			ResourceFormTabContextMenuItem item;

			// Unknown tool keys fall back to Save; a new menu entry needs its own case here, or it
			// will silently trigger a save.
			switch (e.Tool.Key)
			{
				case "CtxOpenDocTab_Save":
					item = ResourceFormTabContextMenuItem.Save;
					break;
				case "CtxOpenDocTab_Close":
					item = ResourceFormTabContextMenuItem.Close;
					break;
				default:
					item = ResourceFormTabContextMenuItem.Save;
					break;
			}

			this.GuiManager.OpenDocTabContextMenuClicked(item);
		}



		/// <summary>
		/// Destroy all foreign windows.
		/// </summary>
		private void Handle_frmMain_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// While the GUI is disabled, closing is always refused, even during end-session; this
			// check comes before the end-session check.
			if(this._GuiManager.GUIEnabled == false)
			{
				e.Cancel = true;
				return;
			}

			/* 
			 * Wenn QueryEndSession gemeldet wurde, dann erwartet Windows,
			 * dass der QueryEndSession-Vorgang durch diese Programm auf keinen Fall 
			 * verhindert wird. Somit wird die Event-Funktion in diesem Fall verlassen, 
			 * ohne dass die Methode RequestShutdown aufgerufen wird.
			 */
			if (this._QueryEndSessionMessageReceived == true)
			{
				// During a Windows end-session query the close must not be vetoed, so the
				// application quit request is skipped entirely.
				e.Cancel = false;
				return;
			}

			// A shutdown already in progress has done its quit handling, so calling Quit again
			// here would repeat it.
			if (this._GuiManager.GuiShuttingDown == true)
			{
				e.Cancel = false;
				return;
			}

			// Quit returning false means the application refused to shut down (for example, the
			// user cancelled a save prompt), so the form stays open.
			if (SymeLor.GeoMarketing.Gui.GuiManager.RegioApplication.Quit() == false)
			{
				e.Cancel = true;
				return;
			}

			e.Cancel = false;
		}

		/// <summary>
		/// Despite its name, this overload handles Resize, not Closing.
		/// </summary>
		private void Handle_frmMain_Closing(object sender, System.EventArgs e)
		{
			_GuiManager.OnMainWindowResize();
		}


		/// <summary>
		/// Respond to mdi child activate events.
		/// </summary>
		private void Handle_frmMain_MdiChildActivate(object sender, System.EventArgs e)
		{
			// Change the ApplicationMenu navigation history:
			NavigationMenu menu = this.UltraToolbar.Ribbon.ApplicationMenu2010.NavigationMenu;

			// Handle menu toolbar state.
			string Key = "";
			// The activation handling below dispatches on the concrete child type; a null child
			// still updates the active map so views can clear their state.
			Form activeChild = GetActiveMdiChild();

			// Start Overview actions
			if (OverViewControl != null)
				OverViewControl.BeginActions();

			if (activeChild != null)
			{
				if (activeChild is frmLayout)
				{
					// Only frmLayout children change the page, master-page, zoom and click-type
					// toolbar state. Other children leave those values as they were.
					SymeLor.GeoMarketing.RegioControls.LayoutControl Layout = ((frmLayout)activeChild).LayoutControl;

                    // Handle print page buttons.
                    _GuiManager.Toolbar.SetActivePageNumber(Layout.ActivePageIndex, Layout.PageCount);

					// Set 'master page' button
					_GuiManager.Toolbar.SetShowMasterPage(Layout.ShowMasterPage);

					// Activate the key.
					Key = Layout.ApiLayout.Key;

					// redraw changed objects
					Layout.RefreshCollectedRefreshRects();

					// Set zoom info in combobox
					// NOTE: Enum ZoomType has more values than combobox items. So when new zoom
					//       type is selected, zoom value is updated in Layout by the eventhandler
					//       of Toolbar. At this point all we need to do is to consider this new 
					//       zoom value whcih was not updated to Layout yet.
					if (Layout.ZoomType == LayoutZoomType.Custom) 
					{
						// NOTE: "(int)" is necessary as Layout.Zoom is a float!
						_GuiManager.Toolbar.SelectZoom((int)Math.Round(Layout.Zoom));
					}
					else
					{
						// NOTE: "(int)" is necessary as Layout.ZoomType is of type LayoutZoomType!
						_GuiManager.Toolbar.SelectZoom((int)Layout.ZoomType);
					}

					// Forward click type change the the toolbar manager
					this._GuiManager.Toolbar.SetCurrentClickType(Layout.ClickType);

					// The active map is updated before the resource is activated, so handlers of
					// the resource activation see the new map.
					this._GuiManager.OnActiveMapChanged();
					this._GuiManager.OnResourceActivated(Layout.ApiLayout);
				}
				else if (activeChild is frmLayer)
				{
					// Activate the key.
					Key = ((frmLayer)activeChild).LayerClass.Key;

					this._GuiManager.OnActiveMapChanged();
					this._GuiManager.OnResourceActivated(((frmLayer)activeChild).LayerClass);

					// Forward data grid state to the Gui manager
					this._GuiManager.mcDataTableDesign();
				}
				else if (activeChild is frmPluginMdiChild)
				{
					// Activate the key.
					Key = ((frmPluginMdiChild)activeChild).InternalKey;
				
					// Update the open form tab control
					this.UpdateOpenDocTabControl(((frmPluginMdiChild)activeChild));

					this._GuiManager.OnActiveMapChanged();
				}
				else
				{
					this._GuiManager.OnActiveMapChanged();
				}
				
				// Key stays empty for unknown child types, so SetFocusToResource receives an empty
				// key in that case.
				this.SetFocusToResource(this, Key);
			}
			else
			{
				this._GuiManager.OnActiveMapChanged();
			}

			// Fire MdiChildActivated event on each MdiChild
			for (int i=0; i < this.MdiChildren.Length; i++)
			{
				// Every plug-in child is told whether it is the active one, so inactive children
				// can also drop their activation state.
				bool theActiveChild = this.MdiChildren[i].Equals(activeChild);
				if (this.MdiChildren[i] is frmPluginMdiChild)
				{
					((frmPluginMdiChild)this.MdiChildren[i]).MdiChildActivated(theActiveChild);
					// let instance accessor fire event (every plug-in should listen)
					GuiComponentAccessor.Instance.Raise_PluginMdiChildActivated(((frmPluginMdiChild)this.MdiChildren[i]), theActiveChild);
				}
			}

			// Send "CurrentStateChanged" message to every displayed "View":
			this._GuiManager.CurrentStateChanged();
			
			// Update undo redo buttons:
			this._GuiManager.UpdateUndoRedoButton();

			// End Overview  Actions
			if (OverViewControl != null)
				OverViewControl.EndActions();
		}


		private void Handle_ApplicationMenuHelper_ContentAreaChanged(object sender, System.EventArgs e)
		{
			// The application menu controls are laid out from the helper's current content size
			// and left offset each time the content area changes.
			_GuiManager.Toolbar.ResizeApplicationMenuControls(_ApplicationMenuHelper.ContentAreaSize, _ApplicationMenuHelper.Left);
		}
		#endregion

		public System.Drawing.Size ApplicationMenuContentAreaSize
		{
			get
			{
				return _ApplicationMenuHelper.ContentAreaSize;
			}
		}

		/// <summary>
		/// Property for navigation control
		/// </summary>
		public SymeLor.GeoMarketing.Gui.Controls.StatusbarNavigation StatusbarNavigation
		{
			get { return statusbarNavigation1; }
		}


		#endregion Constructor and Destructor

		#region Methods for Navigation Controls

		/// <summary>
		/// Enables/Disables all non-persistent menu items.
		/// </summary>
		/// <param name="enable">True to enable the items, else false.</param>
		public void EnableGui(bool enable)
		{
			// Enable/disable presentation control:
			this.EnableDockableComponent(DockableComponent.PresentationControl, enable);

			// Enable/disable Overview:
			this.overViewControl.Enabled = enable;

			// Enable/disable 'opendocumentstabcontrol':
			this.OpenDocTabsEnabled = enable;

			// Enable/disable all mdi children:
			this.MdiChildrenEnabled = enable;

			// Enable/disable navigation controls:
			// Explicitly disable some navigation controls if disabled:
			this.Navigation.EnableLooseControls(enable);
			
			// Enable/disable all remaining navigation controls:
			this.Navigation.Enabled = enable;
		
		}
		

		#endregion Methods for Navigation Controls

		#region Getter/Setter
		// Getter for toolbar
		public Infragistics.Win.UltraWinToolbars.UltraToolbarsManager UltraToolbar
		{
			get
			{
				return this.Toolbar;
			}
		}

		/// <summary>
		/// Return our statusbar container
		/// </summary>
		public Infragistics.Win.UltraWinStatusBar.UltraStatusBar UltraStatusBar
		{
			get
			{
				return this.ultraStatusBar1;
			}
		}


		/// <summary>
		/// Gets the UltraDockManger for our MainForm
		/// </summary>
		public Infragistics.Win.UltraWinDock.UltraDockManager UltraDockManager
		{
			get { return this.ultraDockManager1; }
		}

		/// <summary>
		/// Gets the MapControl.
		/// </summary>
		public SymeLor.GeoMarketing.Gui.MapControl.MapControl MapControl
		{
			get
			{
				return this.mapControl1;
			}
		}

		/// <summary>
		/// Gets the ProjectExplorer.
		/// </summary>
		public ProjectExplorerControl ProjectExplorer
		{
			get
			{
				return this.projectExplorerControl1;
			}
		}


		/// <summary>
		/// Gets the TemplateExplorer.
		/// </summary>
		public TemplateExplorerControl TemplateExplorer
		{
			get
			{
				return this.templateExplorerControl1;
			}
		}

		/// <summary>
		/// Gets the pagepreview.
		/// </summary>
		public SymeLor.GeoMarketing.Gui.PagePreview PagePreview
		{
			get
			{
				return this.overViewControl.PagePreview;
			}
		}


		/// <summary>
		/// Gets the InfoBrowser.
		/// </summary>
		public InfoBrowserControl InfoBrowser
		{
			get
			{
				return this.infoBrowserControl;
			}
		}


		/// <summary>
		/// Getter for the MapOverview control
		/// </summary>
		public MapOverview MapOverviewControl
		{
			get
			{
				return overViewControl.MapOverview;
			}
		}

		/// <summary>
		/// returns the Overview control
		/// </summary>
		public OverviewControl OverViewControl
		{
			get
			{
				return this.overViewControl;
			}
		}

		/// <summary>
		/// Gets the Navigation.
		/// </summary>
		public NavigationControl Navigation
		{
			get
			{
				return this.navigationControl1;
			}
		}

		/// <summary>
		/// Gets the MapPerspective.
		/// </summary>
		public MapPerspectiveControl MapPerspectiveControl
		{
			get
			{
				return this.mapPerspectiveControl1;
			}
		}

		/// <summary>
		/// Gets the MapDetailControl.
		/// </summary>
		public MapDetailControl MapDetailControl
		{
			get
			{
				return this.mapDetailControl1;
			}
		}

		/// <summary>
		/// return the instance of the layout control for the passed layout.
		/// </summary>
		public SymeLor.GeoMarketing.RegioControls.LayoutControl GetLayoutControl(Api.Layout layout)
		{
			// A null layout, or a layout with no open form, gives null rather than an exception.
			if (layout == null)
				return null;

			frmLayout activeChild = this.SearchLayoutForm(layout.Key);
			if (activeChild == null)
			{
				return null;
			}

			return activeChild.LayoutControl;
		}

        public TextAlignmentControl TextAlignmentControl
        {
            get { return textAlignmentControl1; }
        }

        public SymeLor.GeoMarketing.Gui.Presentations.PresentationsControl_v13 PresentationsControl
        {
            get { return this.presentationsControl; }    
        }

		/// <summary>
		/// Gets the colorControl.
		/// </summary>
		public SymeLor.GeoMarketing.Gui.Properties.ColorControl SolidColorControl
		{
			get
			{
				return this.colorControl;
			}
		}

		/// <summary>
		/// Gets the textColorControl.
		/// </summary>
		public SymeLor.GeoMarketing.Gui.Properties.ColorControl TextColorControl
		{
			get
			{
				return this.textColorControl;
			}
		}

		/// <summary>
		/// Gets the penColorControl.
		/// </summary>
		public SymeLor.GeoMarketing.Gui.Properties.ColorControl PenColorControl
		{
			get
			{
				return this.penColorControl;
			}
		}

		/// <summary>
		/// Gets the penTypeControl.
		/// </summary>
		public SymeLor.GeoMarketing.Gui.Properties.DockablePenControl PenTypeControl
		{
			get
			{
				return this.penTypeControl;
			}
		}

		/// <summary>
		/// Gets the penWidthControl.
		/// </summary>
		public SymeLor.GeoMarketing.Gui.Properties.DockablePenWidthControl PenWidthControl
		{
			get
			{
				return this.penWidthControl;
			}
		}

		/// <summary>
		/// Gets the symbolControl.
		/// </summary>
		public SymeLor.GeoMarketing.Gui.Properties.DockableSymbolControl SymbolControl
		{
			get
			{
				return this.symbolControl;
			}
		}

		/// <summary>
		/// Gets the symbolSizeControl.
		/// </summary>
		public SymeLor.GeoMarketing.Gui.Properties.DockableSymbolSizeControl SymbolSizeControl
		{
			get
			{
				return this.symbolSizeControl;
			}
		}

		/// <summary>
		/// Getter/Setter for projectexplorer caption
		/// </summary>
		public string ProjectExplorerCaption
		{
			get
			{
				return this.navigationControl1.GetCaption(this.projectExplorerControl1);
			}
			set
			{
				this.navigationControl1.SetCaption(this.projectExplorerControl1, value);
			}
		}

		/// <summary>
		/// Override "default"-settings of the dock manager.
		/// </summary>
		public void SetDockManagerDefaults()
		{
			// Default 'x-Close'-button handler is replaced by "BeforePaneButtonClick" ->
			//	"CancelablePaneButtonEventArgs.Button", which offers the buttons as an enumerator:
			this.ultraDockManager1.UseDefaultContextMenus = false;

			// Supress standard dock windows menu button (looks ugly!):
			this.ultraDockManager1.ShowMenuButton = Infragistics.Win.DefaultableBoolean.False;
		}


		/// <summary>
		/// True between a flyout being shown and being hidden again.
		/// </summary>
		public bool IsFlyoutPaneDisplayed
		{
			get
			{
				return this._isFlayoutPaneDisplayed;
			}
		}

		public void DetachNavigationControl()
		{
			// The pane is kept while it has no control, so AttachNavigationControl can put the
			// same control back. Calling Attach without an earlier Detach would dereference null.
			this._dcpNavigation = this.ultraDockManager1.ControlPanes[this.navigationControl1];
			this._dcpNavigation.Control = null;
		}

		public void AttachNavigationControl()
		{
			this._dcpNavigation.Control = this.navigationControl1;
			// The stored pane is cleared after reattaching, so every detach must be paired with
			// exactly one attach.
			this._dcpNavigation = null;
		}

		public void SetExternalNavigationState(string state)
		{
			this.navigationControl1.SetExternalNavigationState(state);
		}

		public void ResetExternalNavigationState()
		{
			this.navigationControl1.ResetExternalNavigationState();
		}

		/// <summary>
		/// Check whether components are visible
		/// </summary>
		/// <param name="cmp"></param>
		/// <returns></returns>
		public bool IsDockableComponentVisible(DockableComponent cmp)
		{
			// The cast assumes that every component pane is a DockableControlPane; a null pane
			// returns false.
			UltraWinDock.DockableControlPane dcp = (UltraWinDock.DockableControlPane)this.GetDockablePane(cmp);
			if (dcp == null)
				return false;

			// Floating and unpinned?
			if (dcp.DockedState == UltraWinDock.DockedState.Floating &&
				dcp.Pinned == false)
				return true;
			else
				return dcp.IsVisible;
		}


		/// <summary>
		/// Display components
		/// </summary>
		/// <param name="cmp"></param>
		/// <param name="visible"></param>
		public void SetDockableComponentVisible(DockableComponent cmp, bool visible)
		{
			// Unlike IsDockableComponentVisible, there is no null check here; an unknown component
			// throws.
			UltraWinDock.DockableControlPane dcp = (UltraWinDock.DockableControlPane)this.GetDockablePane(cmp);
			if (visible == true)
			{
				// Floating and unpinned?
				if (dcp.DockedState == UltraWinDock.DockedState.Floating &&
					dcp.Pinned == false)
					dcp.Flyout();		// Display the pane with touched pin
				else
					dcp.Show();			// Display the pane;

			}
			else
				dcp.Close();		// Hide the pane
			
			// The presentation control must learn of every visibility change, whether it comes
			// from here or from the pane close button.
			if (cmp==DockableComponent.PresentationControl)
			{
				PresentationsControl.VisibilityChanged();
			}
		}

		public bool IsDockableControlEnabled(DockableComponent cmp)
		{
			// GetDockableControl has no null guard here, so an unknown component throws.
			return this.GetDockableControl(cmp).Enabled;
		}

		public void EnableDockableComponent(DockableComponent cmp, bool enable)
		{
			this.GetDockableControl(cmp).Enabled = enable;
		}


		public void ActivateDockableComponent(DockableComponent cmp)
		{
			UltraWinDock.DockableControlPane dcp = (UltraWinDock.DockableControlPane)this.GetDockablePane(cmp);
			if (dcp != null)
				dcp.Activate();
		}

		/// <summary>
		/// Check whether or not components are pinned
		/// </summary>
		/// <param name="cmp"></param>
		/// <returns></returns>
		public bool IsDockableComponentPinned(DockableComponent cmp)
		{
			UltraWinDock.DockableControlPane dcp = (UltraWinDock.DockableControlPane)this.GetDockablePane(cmp);
			if (dcp == null)
				return false;

			// return the pinned state property
			return dcp.Pinned ;
		}

		public bool MdiChildrenEnabled
		{
			set
			{
				for(int i=0; i < this.MdiChildren.Length; i++)
				{
					// Only frmResource children support Enable; plug-in and other children are
					// left unchanged.
					if (this.MdiChildren[i] is frmResource)
					{
						((frmResource)this.MdiChildren[i]).Enable(value);
					}
				}
			}
		}

		/// <summary>
		/// Only for Layouts and Layers possible
		/// </summary>
		public bool MdiControlsVisible
		{
			set
			{
				for(int i=0; i < this.MdiChildren.Length; i++)
				{
					if (this.MdiChildren[i] is frmLayout)
					{
						((frmLayout)this.MdiChildren[i]).LayoutControl.Visible = value;
					}
					else if (this.MdiChildren[i] is frmLayer)
					{
						((frmLayer)this.MdiChildren[i]).LayerTableControl.Visible = value;
					}
				}
			}
		}

		/// <summary>
		/// Gets the LayerTableControl control of a given layer.
		/// </summary>
		/// <param name="L">The layer.</param>
		/// <returns>The LayerTableControl control.</returns>
		public LayerTableControl GetLayerTableControlControl(Layer L)
		{
			// L must not be null; its Key is read before any check.
			frmLayer activeChild = this.SearchLayerForm(L.Key);
			if (activeChild != null)
			{
				return activeChild.LayerTableControl;
			}

			return null;
		}


		/// <summary>
		/// Informs the main window that the title of the given resource has been changed.
		/// </summary>
		/// <param name="Key">The key of the resource.</param>
		/// <param name="name">The new name of the resource.</param>
		public void ResourceRenamed(string Key, string name)
		{
			Form activeChild = this.SearchForm(Key);
			if (activeChild != null)
			{
				// An empty name becomes a single space, so the form caption never becomes empty.
				activeChild.Text = (name.Equals("")) ? " " : name;
			}

			Infragistics.Win.UltraWinTabControl.UltraTab tab = this.SearchTabPage(Key);
			if (tab != null)
			{
				// Ampersands are doubled because the tab control treats a single & as a mnemonic
				// prefix; for example "A&B" is shown as "A&&B".
				tab.Text = this.DuplicateAmpersands(name);
			}
		}

		/// <summary>
		/// (Un-)Hide OpenDocTabs control
		/// </summary>
		public bool OpenDocTabsVisible
		{
			get 
			{
				return this._OpenDocTabsVisible; 
			}
			set
			{
				// The tab control is shown only when it has at least one tab. Setting visible with
				// no tabs keeps it hidden, and it is not shown later by this setter, because the
				// value is then unchanged.
				if (this._OpenDocTabsVisible != value)
				{
					this._OpenDocTabsVisible = value;

					if (this._OpenDocTabsVisible == true && this.OpenDocumentsTabControl.Tabs.Count > 0)
					{
						this.OpenDocumentsTabControl.Visible = true;
						// The size is recalculated after showing, because hidden tabs did not take
						// part in the layout.
						this.UpdateTabControlSize();
					}
					else
					{
						// Hide
						this.OpenDocumentsTabControl.Visible = false;
					}
				}
			}
		}

		#endregion Getter/Setter
	}
}
