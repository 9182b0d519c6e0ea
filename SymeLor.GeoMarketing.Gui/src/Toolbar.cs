/*
 * Connects the toolbar and ribbon manager, the status bar navigation and the layout selection to
 * handlers that turn tool actions into Click events raised by tool key, with optional typed
 * arguments. On a click or value change, custom menu tools are checked first, and for many keys
 * plug-ins get a chance to handle the key before the built-in Click is raised. Value-change
 * handlers turn combo box selections into typed arguments: a zoom value, a page index, a bookmark,
 * a font family, a paragraph style or a font size. SetViewOptions and SetFilterOptions copy the
 * application state into the Checked state of buttons. While they do, they clear an enable flag
 * and then restore its previous value. A timer polls the left mouse button so that the end of a
 * toolbar drag is reported to GuiManager once.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Infragistics.Win.UltraWinToolbars;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.RegioControls;
using SymeLor.GeoMarketing.Interfaces;
using MapBookmark = SymeLor.GeoMarketing.Api.MapBookmark;
using SymeLor.GeoMarketing.Gui.Controls;


namespace SymeLor.GeoMarketing.Gui
{
	internal partial class Toolbar
	{
		public event BeforeToolbarShortcutKeyProcessedHandler BeforeToolbarShortcutKeyProcessed;

		public event ToolbarClickHandler Click;
		public event QueryActiveDocHandler QueryActiveDoc;
		public event QueryMapPerspectiveHandler QueryMapPerspective;
		public event QueryMapDetailHandler QueryMapDetail;
		/// <summary>
		/// Handlers can cancel the closing of the 2010-style application menu through this event.
		/// </summary>
		public event DefaultCancelHandler ApplicationMenuClosing;
		
		private UltraToolbarsManager _ToolbarsMngr;
		private ArrayList _TearawayToolbars;
		private GuiManager _GuiManager;
		private frmMain _MainForm;
		private IntrinsicMenuController _IntrinsicMenuController;
		/// <summary>
		/// Once true, Handle_Timer_Tick stops calling GuiManager.OnToolbarEndDrag, so one drag
		/// produces one end notification.
		/// </summary>
		private bool _ToolbarDrag_End = false;
		private UltraToolbarsManager _defaultManager;

		private StatusbarNavigation _StatusbarNavigation;

		/// <summary>
		/// Each state flag is a distinct power of two, so states combine with | and are tested with
		/// &amp;.
		/// </summary>
		public const int tbsNoProject = 1;
		public const int tbsProject = 2;
		public const int tbsLayout = 4;
		public const int tbsMap = 8;
		public const int tbsPointMapLayer = 16;
		public const int tbsPolygonMapLayer = 32;
		public const int tbsLineMapLayer = 64;
		public const int tbsObjectMapLayer = 128;
		public const int tbsPointTable = 256;
		public const int tbsPolygonTable = 512;
		public const int tbsLineTable = 1024;
		public const int tbsObjectTable = 2048;

		/// <summary>
		/// tbsAll is 4095, with all twelve bits set.
		/// </summary>
		public const int tbsAll = 1 | 2 | 4 | 8 | 16 | 32 | 64 | 128 | 256 | 512 | 1024 | 2048;
		/// <summary>
		/// XOR removes the one bit: 4095 ^ 1 = 4094, which is every state except tbsNoProject.
		/// </summary>
		public const int tbsProjectLoaded = tbsAll ^ tbsNoProject;
		/// <summary>
		/// 256 | 512 | 1024 | 2048 = 3840, which covers all four table kinds.
		/// </summary>
		public const int tbsTable = tbsPointTable | tbsPolygonTable | tbsLineTable | tbsObjectTable;
		/// <summary>
		/// 16 | 32 | 64 | 128 = 240, which covers all four map layer kinds.
		/// </summary>
		public const int tbsMapLayer = tbsPointMapLayer | tbsPolygonMapLayer | tbsLineMapLayer | tbsObjectMapLayer;
		/// <summary>
		/// 4094 ^ 2 = 4092, which is layout, map and every layer and table state, but neither
		/// project state.
		/// </summary>
		public const int tbsDocument = tbsProjectLoaded ^ tbsProject;

		/// <summary>
		/// Holds the tool instance clicked for a plain GoToSearch key, that is, one without the
		/// underscore suffix, so that it is still available after Click is raised.
		/// </summary>
		private Infragistics.Win.UltraWinToolbars.ToolBase _ClickedGotoInstance;

		private bool _ActivatingMenuTool;

		/// <summary>
		/// The timer only starts calling back here; it is started somewhere other than these
		/// methods.
		/// </summary>
		void AttachListeners()
		{
			AttachToolbarListeners();
			_Timer.Tick += new EventHandler(Handle_Timer_Tick);

		}

		/// <summary>
		/// Every handler is wired to the manager held in _ToolbarsMngr, so that field and
		/// _StatusbarNavigation must be set before this runs.
		/// </summary>
		void AttachToolbarListeners()
		{
			_ToolbarsMngr.ToolClick += new ToolClickEventHandler(Handle_ToolbarsMngr_ToolClick);
			_ToolbarsMngr.BeforeShortcutKeyProcessed += new BeforeShortcutKeyProcessedEventHandler(
				Handle_ToolbarsMngr_BeforeToolbarShortcutKeyProcessed);
			_ToolbarsMngr.BeforeApplicationMenu2010Displayed += 
				new BeforeApplicationMenu2010DisplayedEventHandler(_ToolbarsMngr_BeforeApplicationMenu2010Displayed);
			_ToolbarsMngr.BeforeToolDropdown += new BeforeToolDropdownEventHandler(
				Handle_ToolbarsMngr_BeforeToolDropdown);
			_ToolbarsMngr.ToolValueChanged += new ToolEventHandler(Handle_ToolbarsMngr_ToolValueChanged);
			_ToolbarsMngr.TearawayToolbarCreated += new TearawayToolbarCreatedEventHandler(
				Handle_ToolbarsMngr_TearawayToolbarCreated);
			_ToolbarsMngr.BeforeDisplayCustomizeDialog += new BeforeDisplayCustomizeDialogEventHandler(
				Handle_ToolbarsMngr_BeforeDisplayCustomizeDialog);
			_ToolbarsMngr.ToolKeyDown += new ToolKeyEventHandler(
				Handle_ToolbarsMngr_ToolKeyDown);
			_ToolbarsMngr.BeforeToolActivate += new CancelableToolEventHandler(
				Handle_ToolbarsMngr_BeforeToolActivate);
			_ToolbarsMngr.AfterToolDeactivate += new ToolEventHandler(
				Handle_ToolbarsMngr_AfterToolDeactivate);
			_ToolbarsMngr.AfterToolCloseup += new ToolDropdownEventHandler(
				Handle_ToolbarsMngr_AfterToolCloseup);
			_ToolbarsMngr.ToolbarModified += new ToolbarModifiedEventHandler(
				Handle_ToolbarsMngr_ToolbarModified);
			_ToolbarsMngr.BeforeRibbonTabSelected += new BeforeRibbonTabSelectedEventHandler(
				Handle_ToolbarsMngr_BeforeRibbonTabSelected);
			_ToolbarsMngr.BeforeApplicationMenu2010Displayed += new BeforeApplicationMenu2010DisplayedEventHandler(
				Handle_ToolbarsMngr_BeforeApplicationMenu2010Displayed);
			_ToolbarsMngr.BeforeApplicationMenu2010Closed += new BeforeApplicationMenu2010ClosedEventHandler(
				Handle_ToolbarsMngr_BeforeApplicationMenu2010Closed);
			_ToolbarsMngr.AfterApplicationMenu2010Closed += new System.EventHandler(
				Handle_ToolbarsMngr_AfterApplicationMenu2010Closed);
			_ToolbarsMngr.QuickAccessToolbarModified += new QuickAccessToolbarModifiedEventHandler(
				Handle_ToolbarsMngr_QuickAccessToolbarModified);

			_StatusbarNavigation.ToolClicked += new StatusbarNavigation.ToolClickedEventHandler(
				Handle_StatusbarNavigation_ToolClicked);

			GuiComponentAccessor.Instance.LayoutSelectionChanged +=
				new GuiComponentAccessor.LayoutSelectionChangedHandler(
					Handle_Instance_LayoutSelectionChanged);
		}

		/// <summary>
		/// Any change of layout selection recomputes the whole toolbar state, not just the layout
		/// tools.
		/// </summary>
		void Handle_Instance_LayoutSelectionChanged(LayoutControl layoutControl)
		{
			GuiComponentAccessor.Instance.UpdateToolbarState();
		}

		void Handle_ToolbarsMngr_QuickAccessToolbarModified(object sender, QuickAccessToolbarModifiedEventArgs e)
		{
			_MainForm.UpdateQuickAccessToolbarImages();
		}

		/// <summary>
		/// After this call, each navigation state change runs SetViewOptions, so the view toggles
		/// follow the panels being shown or hidden.
		/// </summary>
		internal void AttachNavigation(INavigation navigation)
		{
			navigation.NavigationStateChanged += new EventHandler(Handle_Navigation_NavigationStateChanged);
		}

		/// <summary>
		/// Status bar tools go straight to Raise_Click and skip the custom-tool and plug-in checks
		/// that toolbar clicks go through.
		/// </summary>
		void Handle_StatusbarNavigation_ToolClicked(string toolKey, params object[] args)
		{
			Raise_Click(toolKey, args);
		}

		/// <summary>
		/// Removing a newly built delegate works because C# delegate removal matches on target and
		/// method, not on the delegate instance.
		/// </summary>
		void DetachToolbarListeners()
		{
			_ToolbarsMngr.ToolClick -= new ToolClickEventHandler(Handle_ToolbarsMngr_ToolClick);
			_ToolbarsMngr.BeforeShortcutKeyProcessed -= new BeforeShortcutKeyProcessedEventHandler(
				Handle_ToolbarsMngr_BeforeToolbarShortcutKeyProcessed);
			_ToolbarsMngr.BeforeToolDropdown -= new BeforeToolDropdownEventHandler(
				Handle_ToolbarsMngr_BeforeToolDropdown);
			_ToolbarsMngr.ToolValueChanged -= new ToolEventHandler(Handle_ToolbarsMngr_ToolValueChanged);
			_ToolbarsMngr.TearawayToolbarCreated -= new TearawayToolbarCreatedEventHandler(
				Handle_ToolbarsMngr_TearawayToolbarCreated);
			_ToolbarsMngr.BeforeDisplayCustomizeDialog -= new BeforeDisplayCustomizeDialogEventHandler(
				Handle_ToolbarsMngr_BeforeDisplayCustomizeDialog);
			_ToolbarsMngr.ToolKeyDown -= new ToolKeyEventHandler(
				Handle_ToolbarsMngr_ToolKeyDown);
			_ToolbarsMngr.BeforeToolActivate -= new CancelableToolEventHandler(
				Handle_ToolbarsMngr_BeforeToolActivate);
			_ToolbarsMngr.AfterToolDeactivate -= new ToolEventHandler(
				Handle_ToolbarsMngr_AfterToolDeactivate);
			_ToolbarsMngr.AfterToolCloseup -= new ToolDropdownEventHandler(
				Handle_ToolbarsMngr_AfterToolCloseup);
			_ToolbarsMngr.ToolbarModified -= new ToolbarModifiedEventHandler(
				Handle_ToolbarsMngr_ToolbarModified);
			_ToolbarsMngr.BeforeApplicationMenu2010Displayed -= 
				new BeforeApplicationMenu2010DisplayedEventHandler(Handle_ToolbarsMngr_BeforeApplicationMenu2010Displayed);
			_ToolbarsMngr.AfterApplicationMenu2010Closed -= new System.EventHandler(
				Handle_ToolbarsMngr_AfterApplicationMenu2010Closed);

			_StatusbarNavigation.ToolClicked -= new StatusbarNavigation.ToolClickedEventHandler(
				Handle_StatusbarNavigation_ToolClicked);
			_ToolbarsMngr.QuickAccessToolbarModified -= new QuickAccessToolbarModifiedEventHandler(
				Handle_ToolbarsMngr_QuickAccessToolbarModified);

			GuiComponentAccessor.Instance.LayoutSelectionChanged -=
				new GuiComponentAccessor.LayoutSelectionChangedHandler(
					Handle_Instance_LayoutSelectionChanged);

		}

		/// <summary>
		/// Polls until the left button is released, then stops itself and sends the end-drag
		/// notification at most once.
		/// </summary>
		void Handle_Timer_Tick(object sender, EventArgs e)
		{
			if (!Tools.IsLeftMouseButtonDown())
			{
				_Timer.Stop();

				if (!_ToolbarDrag_End)
				{
					_GuiManager.OnToolbarEndDrag();
					_ToolbarDrag_End = true;
				}
			}

		}

		/// <summary>
		/// Checks run in a fixed order, and the first match wins: the enable flag, custom menu
		/// tools, ignorable insert-object clicks, window-list keys, ViewZoom, GoToSearch keys, and
		/// finally the generic key.
		/// </summary>
		void Handle_ToolbarsMngr_ToolClick(object sender, ToolClickEventArgs e)
		{
			if (!_ToolClickHandlerEnabled) return;

			String guiMenuItemKey = "";

			// Custom tools report back the GUI menu item key through the out parameter, and that
			// key, not the tool key, is passed to OnCustomToolClick.
			if (((GuiMenu)_GuiManager.Menu).IsCustomTool(e.Tool.Key, out guiMenuItemKey))
			{
				((GuiMenu)_GuiManager.Menu).CustomToolClicked(_ToolbarsMngr, e.Tool.Key);
				_GuiManager.OnCustomToolClick(guiMenuItemKey);
				return;
			}

            if (CanIgnoreInsertObjectToolClick(e.Tool.Key))
            {
                return;
            }

			var goToSearchType = "";

			if (IsWindowListKey(e.Tool.Key, out goToSearchType))
			{
			    // RaiseClickForPlugins returns true when a plug-in handled the key, and in that
			    // case the built-in WindowList click is not raised.
			    var wasHandled = RaiseClickForPlugins("WindowList", new object[] { goToSearchType });
                if (!wasHandled)
                {
                   Raise_Click("WindowList", goToSearchType);
                }
			}
			else if (e.Tool.Key == "ViewZoom")
			{
				if (RaiseClickForPlugins("ViewZoom", null)) return;
				// The text typed into the zoom combo is handled by ZoomTextChanged; picking a list
				// item is handled in Handle_ToolbarsMngr_ToolValueChanged.
				ZoomTextChanged((ComboBoxTool)e.Tool);
			}
			else if (e.Tool.Key.StartsWith("GoToSearch"))
			{
				// Result tools, with keys of the form "GoToSearch_…", carry a GoToResult in the
				// Tag of the tool stored under that key. Clicking one navigates to the result
				// directly instead of raising Click.
				if (e.Tool.Key.StartsWith("GoToSearch_"))
				{
					var goToSearchTool = _ToolbarsMngr.Tools[e.Tool.Key];
					var result = (GoToResult)goToSearchTool.Tag;
					SetGoToTooltip(GoToManager.Instance.NavigateTo(result));
					_GuiManager.ShowStatus(GuiManager.StringTable.Get(
					  "GotoResult", result.Description));
				}
				else
				{
					_ClickedGotoInstance = e.Tool;
					Raise_Click(e.Tool.Key);
				}
			}
			else
			{
				// Drop-down and similar tools are mapped to the key that is actually raised, and
				// that mapped key is also what plug-ins are offered.
				var key = GetKeyOfDropDownToolsEtc(e.Tool);
				if (RaiseClickForPlugins(key, null)) return;
				Raise_Click(key);
			}
		}

		void Handle_ToolbarsMngr_BeforeToolbarShortcutKeyProcessed(object sender, BeforeShortcutKeyProcessedEventArgs e)
		{
			// Without a subscriber, e.Cancel keeps whatever value the manager gave it.
			if (BeforeToolbarShortcutKeyProcessed != null)
			{
				bool cancel = false;
				BeforeToolbarShortcutKeyProcessed(e.Tool.Key, out cancel);
				e.Cancel = cancel;
			}
		}

		void Handle_ToolbarsMngr_ToolValueChanged(object sender, ToolEventArgs e)
		{
			String guiMenuItemKey = "";

			// As with clicks, custom tools are routed to the GUI menu and handled by no other
			// branch.
			if (((GuiMenu)_GuiManager.Menu).IsCustomTool(e.Tool.Key, out guiMenuItemKey))
			{
				((GuiMenu)_GuiManager.Menu).CustomToolValueChanged(_ToolbarsMngr, e.Tool.Key);
				_GuiManager.OnCustomToolValueChanged(guiMenuItemKey);
				return;
			}

			if (IsReplaced()) return;

			#region cmbZoom
			if (e.Tool.Key == "ViewZoom" && _ToolValueChangedEventEnabled)
			{
				ComboBoxTool tool = (ComboBoxTool)e.Tool;

				// SelectedIndex is -1 when the text does not match a list item, and then nothing
				// is raised.
				if (tool.SelectedIndex != -1)
				{
					// Each zoom list item stores its int value in Tag. The combo text is
					// remembered afterwards as the last accepted zoom text.
					Raise_Click("ViewZoom", (int)tool.ValueList.ValueListItems[tool.SelectedIndex].Tag);
					_oldZoomComboText = tool.Text;
				}
			}
			#endregion

			#region cmbLayoutNavigationPage
			if (e.Tool.Key == "LayoutNavigationPage" && _ToolValueChangedEventEnabled)
			{
				ComboBoxTool tool = (ComboBoxTool)e.Tool;

				if (tool.SelectedIndex != -1)
				{
					Raise_Click("LayoutNavigationPage", tool.SelectedIndex);
				}
			}
			#endregion

			if (e.Tool.Key == "MapGotoBookmark")
			{
				var tool = (ComboBoxTool)e.Tool;
				if (tool.SelectedIndex != -1)
				{
					// Bookmark list items store the MapBookmark itself in Tag, and it is passed on
					// unchanged.
					Raise_Click("MapGotoBookmark", (MapBookmark)tool.ValueList.ValueListItems[tool.SelectedIndex].Tag);
				}
			}

			#region fast formatting tools
			if (e.Tool.Key == "FastFormatFontFamily")
			{
				var tool = (ComboBoxTool)e.Tool;
				if (tool.SelectedIndex != -1)
				{
					Raise_Click("FastFormatFontFamily", (string)tool.ValueList.ValueListItems[tool.SelectedIndex].DataValue);
				}
			}
			else if (e.Tool.Key == "FastFormatParagraphStyle")
			{
				var tool = (ComboBoxTool)e.Tool;
				if (tool.SelectedIndex != -1)
				{
					// List positions are shifted down by one before being parsed as a
					// TextElementCategory number. For example, index 3 gives "2" and so the enum
					// value 2, and index 0 gives -1.
					Raise_Click("FastFormatParagraphStyle", Enum.Parse(typeof(TextElementCategory),
						(tool.SelectedIndex - 1).ToString()));
				}
			}
			else if (e.Tool.Key == "FastFormatFontSize")
			{
				var tool = (ComboBoxTool)e.Tool;
				if (tool.SelectedIndex != -1)
				{
					var sizestring = (string)tool.ValueList.ValueListItems[tool.SelectedIndex].DataValue;
					double fsize;
					// The size text is parsed with the current culture and NumberStyles.Float. For
					// example, "10,5" under a comma-decimal culture gives 10.5. Text that fails to
					// parse, or a negative size, raises nothing.
					if (double.TryParse(sizestring, System.Globalization.NumberStyles.Float, 
						System.Globalization.NumberFormatInfo.CurrentInfo, out fsize) && fsize >= 0.0)
					{
						Raise_Click("FastFormatFontSize", (float)fsize);
					}
				}
			}
			#endregion
		}

		/// <summary>
		/// Runs each time the application menu opens, so the FileSave caption names whichever
		/// document is active at that moment. With no QueryActiveDoc subscriber, the caption is
		/// left as it was.
		/// </summary>
		void _ToolbarsMngr_BeforeApplicationMenu2010Displayed(object sender, BeforeApplicationMenu2010DisplayedEventArgs e)
		{
			String docKey = "";
			String docNameAndState = "";

			if ((QueryActiveDoc != null))
			{
				QueryActiveDoc(ref docKey, out docNameAndState);

				// A document key still empty after the query means there is no active document, so
				// a generic "current document" text fills the caption.
				if (docKey != "")
				{
					_ToolbarsMngr.Tools["FileSave"].SharedProps.Caption =
						GuiManager.StringTable.Get("tbFileSave_Caption", docNameAndState);
				}
				else
				{
					_ToolbarsMngr.Tools["FileSave"].SharedProps.Caption =
						GuiManager.StringTable.Get("tbFileSave_Caption",
						GuiManager.StringTable.Get("str_CurrentDoc"));
				}
			}
		}

		void Handle_Navigation_NavigationStateChanged(object sender, EventArgs e)
		{
			SetViewOptions();
		}

		void Handle_ToolbarsMngr_BeforeRibbonTabSelected(object sender, BeforeRibbonTabSelectedEventArgs e)
		{
			// The View tab's toggles are refreshed just before the tab is shown, so they match the
			// current panel visibility.
			if ((e.Tab != null) && (e.Tab.Key == "View"))
			{
				SetViewOptions();
			}
			// A plug-in's main menu popup is a ribbon tab (CustomMenu.utmMergeToolbarToRibbonTab): its
			// selection stands for the popup's drop-down, which the plug-in refreshes its tools on.
			string customKey;
			if (e.Tab != null && ((GuiMenu)_GuiManager.Menu).IsCustomTool(e.Tab.Key, out customKey))
				_GuiManager.Raise_BeforeCustomToolDropDown(customKey);
		}

		/// <summary>
		/// Sets the Checked state of nine state buttons from navigation panels, dockable
		/// components, full-screen mode and snap settings. Each key must name a StateButtonTool in
		/// the manager.
		/// </summary>
		internal void SetViewOptions()
		{
			var oldValue = _ClickEnabled;
			// _ClickEnabled is restored to its earlier value rather than set to true, so a caller
			// that had already disabled it keeps it disabled.
			_ClickEnabled = false;
			var tool = (StateButtonTool)_ToolbarsMngr.Tools["ViewMapOverview"];
			tool.Checked = GuiComponentAccessor.Instance.Navigation.IsVisible(NavigationElementType.Overview);
			tool = (StateButtonTool)_ToolbarsMngr.Tools["ViewLayercontrol"];
			tool.Checked = GuiComponentAccessor.Instance.Navigation.IsVisible(NavigationElementType.MapControl);
			tool = (StateButtonTool)_ToolbarsMngr.Tools["ViewProjectExplorer"];
			tool.Checked = GuiComponentAccessor.Instance.Navigation.IsVisible(NavigationElementType.ProjectExplorer);
			tool = (StateButtonTool)_ToolbarsMngr.Tools["ViewTemplates"];
			tool.Checked = GuiComponentAccessor.Instance.Navigation.IsVisible(NavigationElementType.TemplateExplorer);
			tool = (StateButtonTool)_ToolbarsMngr.Tools["ViewInfoBrowser"];
			tool.Checked = _GuiManager.MainForm.IsDockableComponentVisible(DockableComponent.InfoBrowser);
			tool = (StateButtonTool)_ToolbarsMngr.Tools["ViewFormatAndAnalysisToggle"];
			tool.Checked = _GuiManager.MainForm.IsDockableComponentVisible(DockableComponent.FormatAndAnalysis);
			tool = (StateButtonTool)_ToolbarsMngr.Tools["ViewFullScreen"];
			tool.Checked = FullScreenManager.IsFullScreenActive;
			tool = (StateButtonTool)_ToolbarsMngr.Tools["SnapToElements"];
			tool.Checked = GuiComponentAccessor.Instance.RegioApplication.Settings.SnapOnLayoutElements;
			tool = (StateButtonTool)_ToolbarsMngr.Tools["SnapToGrid"];
			tool.Checked = GuiComponentAccessor.Instance.RegioApplication.Settings.SnapOnGrid;

			_ClickEnabled = oldValue;
		}

		internal void SetFilterOptions()
		{
			var oldValue = _ToolClickHandlerEnabled;
			// Clearing _ToolClickHandlerEnabled makes Handle_ToolbarsMngr_ToolClick return at once
			// for any click raised while Checked is being set.
			_ToolClickHandlerEnabled = false;
			var tool = (StateButtonTool)_ToolbarsMngr.Tools["FilterOnOff"];
			// The short-circuit && means that with no activated work layer the button is unchecked
			// and the layer's filter properties are never read; otherwise the filter must be both
			// valid and active.
			tool.Checked = ((GuiComponentAccessor.Instance.ActivatedWorkLayer != null) &&
				GuiComponentAccessor.Instance.ActivatedWorkLayer.ObjectFilterValid &&
				GuiComponentAccessor.Instance.ActivatedWorkLayer.ObjectFilterActive);
			_ToolClickHandlerEnabled = oldValue;
		}
	}


}
