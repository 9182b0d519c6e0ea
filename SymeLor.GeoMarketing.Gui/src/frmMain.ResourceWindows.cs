/*
 * Opens, focuses and closes the MDI windows of project resources (layouts and layers) and keeps
 * the open-documents tab strip and the toolbar's window list in step with those windows. It also
 * builds the form's extra dock and format controls and styles the quick access toolbar. Lookups go
 * through SearchForm, which picks a scan of MdiChildren by the resource type encoded in the key.
 * SetResourceVisible is the central path. On opening it adds the tab and the window-list entry
 * before Show, and it raises OnResourceVisibleChanged once the tab is selected. On closing it
 * removes both entries after the window is closed or hidden. The constructor depends on its call
 * order: designer controls first, then the hand-built controls, then the panes and menus that
 * refer to them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using ProjectResourceType = SymeLor.GeoMarketing.Api.ProjectResourceType;
using Infragistics.Shared;
using Infragistics.Win;
using Infragistics.Win.AppStyling;
using Infragistics.Win.Misc;
using Infragistics.Win.UltraWinDock;
using Infragistics.Win.UltraWinTabControl;
using Infragistics.Win.UltraWinToolbars;
using SymeLor.GeoMarketing.Gui.MapControl;
using SymeLor.GeoMarketing.Gui.Presentations;
using Resources = SymeLor.GeoMarketing.Gui.Properties.Resources;

namespace SymeLor.GeoMarketing.Gui
{
	internal partial class frmMain : Form
	{
		/// <summary>
		/// Write-only switch: the setter enables or disables each tab currently in the
		/// open-documents tab control, and there is no getter to read the state back.
		/// </summary>
		public bool OpenDocTabsEnabled
		{
			set
			{
				UltraTabsCollection.TabEnumerator enumerator = ((UltraTabControlBase)OpenDocumentsTabControl).Tabs.GetEnumerator();
				try
				{
					while (enumerator.MoveNext())
					{
						UltraTab current = enumerator.Current;
						current.Enabled = value;
					}
				}
				finally
				{
					if (enumerator is IDisposable)
					{
						(enumerator as IDisposable).Dispose();
					}
				}
			}
		}

		/// <summary>
		/// Routes a focus request by the exact runtime type of sender; a subclass of any listed
		/// type, or any other type, does nothing, and a null sender throws on GetType.
		/// </summary>
		public void SetFocusToResource(object sender, string Key)
		{
			// Requests from the API side (GuiManager, Layout, Layer) both focus the window and
			// select its tab. Calls from this form only select the tab, and calls from the tab
			// control only focus the window, so the tab control does not reselect its own tab.
			if ((object)sender.GetType() == typeof(GuiManager) || (object)sender.GetType() == typeof(Layout) || (object)sender.GetType() == typeof(Layer))
			{
				SetFocusToResource(Key);
				SelectTabInTabControl(Key);
				return;
			}
			if ((object)sender.GetType() == typeof(frmMain))
			{
				SelectTabInTabControl(Key);
				return;
			}
			if ((object)sender.GetType() == typeof(UltraTabControl))
			{
				SetFocusToResource(Key);
			}
		}

		public bool ShowFormatControlAtDefaultLocation
		{
			get
			{
				return this._ShowFormatControlAtDefaultLocation;
			}
			set
			{
				this._ShowFormatControlAtDefaultLocation = value;
			}
		}

		/// <summary>
		/// Maps the five insert-tool keys to their 16-pixel icons with a case-sensitive match; a
		/// null or unknown key gives null.
		/// </summary>
		public Image GetMenuToolImage(string toolKey)
		{
			string key = toolKey;
			if (key != null)
			{
				if (key == "InsertChart")
				{
					return IconResources.chart_column_16;
				}
				if (key == "InsertLegend")
				{
					return IconResources.Legend_16;
				}
				if (key == "InsertTable")
				{
					return IconResources.table_16;
				}
				if (key == "InsertMapScale")
				{
					return IconResources.mapscale_16;
				}
				if (key == "InsertNorthArrow")
				{
					return IconResources.compass_16;
				}
			}
			return null;
		}

		/// <summary>
		/// Creates the dock-pane content controls and the format pickers that are parented to the
		/// main form.
		/// </summary>
		private void InitializeMyComponent()
		{
			mapPerspectiveControl1 = new MapPerspectiveControl();
			mapDetailControl1 = new MapDetailControl();
			textAlignmentControl1 = new TextAlignmentControl();
			mapControl1 = new MapControl.MapControl();
			projectExplorerControl1 = new ProjectExplorerControl();
			templateExplorerControl1 = new TemplateExplorerControl();
			infoBrowserControl = new InfoBrowserControl();
			// The info browser is initialised right after it is constructed, before the other
			// controls exist.
			infoBrowserControl.Initialize();
			overViewControl = new OverviewControl();
			presentationsControl = new PresentationsControl_v13();
			navigationControl1 = new NavigationControl();
			colorControl = new Properties.ColorControl();
			textColorControl = new Properties.ColorControl();
			penColorControl = new Properties.ColorControl();
			penTypeControl = new Properties.DockablePenControl();
			symbolControl = new Properties.DockableSymbolControl();
			penWidthControl = new Properties.DockablePenWidthControl();
			symbolSizeControl = new Properties.DockableSymbolSizeControl();
			// Each of the three colour pickers gets the same sequence: button size, Init, fixed
			// size 14, then its starting colour. Fill starts white; text and pen start black.
			colorControl.ButtonSize = 14;
			colorControl.Init();
			colorControl.SetSizeFixed(14);
			colorControl.SelectedColor = Color.White;
			textColorControl.ButtonSize = 14;
			textColorControl.Init();
			textColorControl.SetSizeFixed(14);
			textColorControl.SelectedColor = Color.Black;
			penColorControl.ButtonSize = 14;
			penColorControl.Init();
			penColorControl.SetSizeFixed(14);
			penColorControl.SelectedColor = Color.Black;
			penTypeControl.init();
			symbolControl.init();
			// The ten format controls start hidden and are added to this form's Controls, so they
			// exist before any format UI asks for them.
			textAlignmentControl1.Visible = false;
			mapPerspectiveControl1.Visible = false;
			mapDetailControl1.Visible = false;
			colorControl.Visible = false;
			textColorControl.Visible = false;
			penColorControl.Visible = false;
			penTypeControl.Visible = false;
			symbolControl.Visible = false;
			penWidthControl.Visible = false;
			symbolSizeControl.Visible = false;
			Controls.Add(textAlignmentControl1);
			Controls.Add(mapPerspectiveControl1);
			Controls.Add(mapDetailControl1);
			Controls.Add(colorControl);
			Controls.Add(textColorControl);
			Controls.Add(penColorControl);
			Controls.Add(penTypeControl);
			Controls.Add(symbolControl);
			Controls.Add(penWidthControl);
			Controls.Add(symbolSizeControl);
			// Runs last, once every control above has been created.
			InitDefaultDockableStuffData();
		}

		internal void WorkspaceLoaded()
		{
			presentationsControl.WorkspaceLoaded();
		}

		internal void BeforeSaveWorkspace()
		{
			presentationsControl.BeforeSaveWorkspace();
		}

		private bool _tabControlEventsEnabled = true;

		private bool _OpenDocTabsVisible = true;

		private bool _ShowFormatControlAtDefaultLocation = true;

		private ComponentResourceManager _componentResourceManager = new ComponentResourceManager(typeof(frmMain));

		/// <summary>
		/// Last window state seen; seeded from WindowState at the end of the constructor and
		/// refreshed whenever the client size changes.
		/// </summary>
		private FormWindowState _CurrentWindowState = FormWindowState.Maximized;

		/// <summary>
		/// Creation filter installed on the ribbon toolbar in the constructor; its
		/// ContentAreaChanged event is wired there too.
		/// </summary>
		private ApplicationMenuCreationFilter _ApplicationMenuHelper = new ApplicationMenuCreationFilter();

		/// <summary>
		/// Designer controls (dock manager, toolbar, tab control) come first, and
		/// InitializeMyComponent must follow before navigationControl1 can be looked up among the
		/// dock panes.
		/// </summary>
		internal frmMain(GuiManager mngr)
		{
			InitializeComponent();
			InitializeMyComponent();
			InitListeners();
			InitContextMenu_OpenDocTabs();
			ultraDockManager1.CreationFilter = new DockCreationFilter();
			ultraDockManager1.ControlPanes[navigationControl1].Activate();
			_ApplicationMenuHelper.ContentAreaChanged += Handle_ApplicationMenuHelper_ContentAreaChanged;
			Toolbar.CreationFilter = _ApplicationMenuHelper;
			// Popup menu tools on the quick access toolbar get white text. An exception on one
			// tool is swallowed, so the remaining tools are still styled.
			ToolEnumerator enumerator = ((UltraToolbarBase)Toolbar.Ribbon.QuickAccessToolbar).Tools.GetEnumerator();
			try
			{
				while (enumerator.MoveNext())
				{
					ToolBase current = enumerator.Current;
					try
					{
						if (current is PopupMenuTool)
						{
							(current as PopupMenuTool).InstanceProps.AppearancesSmall.Appearance.ForeColor = Color.White;
						}
					}
					catch (Exception)
					{
					}
				}
			}
			finally
			{
				if (enumerator is IDisposable)
				{
					(enumerator as IDisposable).Dispose();
				}
			}
			// The manager is stored only after the context menu and panes are built, so those
			// steps do not read _GuiManager.
			_GuiManager = mngr;
			_tabControlEventsEnabled = true;
			KeyPreview = true;
			projectExplorerControl1.RegioApplication = GuiManager.RegioApplication;
			((Control)OpenDocumentsTabControl).Visible = false;
			OpenDocumentsTabControl.ClientAreaAppearance.BorderColor = Color.Transparent;
			OpenDocumentsTabControl.ClientAreaAppearance.BackColor = Color.White;
			OpenDocumentsTabControl.ActiveTabAppearance.BackColor = Color.White;
			OpenDocumentsTabControl.Style = UltraTabControlStyle.VisualStudio2005;
			OpenDocumentsTabControl.ViewStyle = ViewStyle.Office2007;
			OpenDocumentsTabControl.ShowToolTips = false;
			_OpenDocTabsVisible = true;
			if (OpenDocTabsVisible)
			{
				((Control)OpenDocumentsTabControl).Visible = true;
			}
			// Dock-panel UI strings are replaced with localized ones before the form is shown.
			SetDockPanelResources();
			_CurrentWindowState = WindowState;
		}

		protected override void OnClientSizeChanged(EventArgs e)
		{
			// The field is written only when the state really changed; base.OnClientSizeChanged is
			// not called here.
			if (WindowState != _CurrentWindowState)
			{
				_CurrentWindowState = WindowState;
			}
		}

		/// <summary>
		/// Swaps quick access toolbar icons between a white set and the normal set, depending on
		/// whether the toolbar sits above the ribbon. Instance images are overwritten while the
		/// shared image stays the source, so toggling back and forth starts from the original
		/// bitmap each time.
		/// </summary>
		internal void UpdateQuickAccessToolbarImages()
		{
			if (Toolbar.Ribbon.QuickAccessToolbar.Location == QuickAccessToolbarLocation.AboveRibbon)
			{
				ToolEnumerator enumerator = ((UltraToolbarBase)Toolbar.Ribbon.QuickAccessToolbar).Tools.GetEnumerator();
				try
				{
					while (enumerator.MoveNext())
					{
						ToolBase current = enumerator.Current;
						// Tools without an image, or with an image that is not a Bitmap, keep
						// their appearance.
						if (current.SharedProps.AppearancesSmall.Appearance.Image != null && current.SharedProps.AppearancesSmall.Appearance.Image is Bitmap)
						{
							// The two fit tools have hand-made white icons; every other tool gets
							// a white copy built by GuiTools.CreateWhiteBitmap.
							if (current.Key == "MapSectionFitSelected")
							{
								current.InstanceProps.AppearancesSmall.Appearance.Image = IconResources.fit_in_selected_white_16;
							}
							else if (current.Key == "MapSectionFitSelectedMapElements")
							{
								current.InstanceProps.AppearancesSmall.Appearance.Image = IconResources.fit_in_worklayer_white_16;
							}
							else
							{
								current.InstanceProps.AppearancesSmall.Appearance.Image = GuiTools.CreateWhiteBitmap(current.SharedProps.AppearancesSmall.Appearance.Image as Bitmap);
							}
						}
					}
				}
				finally
				{
					if (enumerator is IDisposable)
					{
						(enumerator as IDisposable).Dispose();
					}
				}
				// The above-ribbon look is completed by loading the application theme from an
				// embedded byte resource into the StyleManager.
				MemoryStream memoryStream = new MemoryStream(Resources.RegioGraph_Theme);
				if (memoryStream != null)
				{
					StyleManager.Load(memoryStream, true);
				}
			}
			else
			{
				ToolEnumerator enumerator = ((UltraToolbarBase)Toolbar.Ribbon.QuickAccessToolbar).Tools.GetEnumerator();
				try
				{
					while (enumerator.MoveNext())
					{
						ToolBase current = enumerator.Current;
						if (current.SharedProps.AppearancesSmall.Appearance.Image != null && current.SharedProps.AppearancesSmall.Appearance.Image is Bitmap)
						{
							// Back below the ribbon, the two fit tools get their normal icons and
							// the rest are reset to their shared bitmap.
							if (current.Key == "MapSectionFitSelected")
							{
								current.InstanceProps.AppearancesSmall.Appearance.Image = IconResources.fit_in_selected_16;
							}
							else if (current.Key == "MapSectionFitSelectedMapElements")
							{
								current.InstanceProps.AppearancesSmall.Appearance.Image = IconResources.fit_in_worklayer_16;
							}
							else
							{
								current.InstanceProps.AppearancesSmall.Appearance.Image = current.SharedProps.AppearancesSmall.Appearance.Image as Bitmap;
							}
						}
					}
				}
				finally
				{
					if (enumerator is IDisposable)
					{
						(enumerator as IDisposable).Dispose();
					}
				}
				// Drops the loaded theme so the default styling applies again.
				StyleManager.Reset();
			}
		}

		/// <summary>
		/// Overrides the dock manager's built-in strings with every entry from the
		/// DockCustomizerStrings resource for the current UI culture. Parent cultures are tried
		/// when no culture-specific set exists. When no set is found at all, nothing is customised.
		/// </summary>
		private void SetDockPanelResources()
		{
			ResourceCustomizer customizer = Infragistics.Win.UltraWinDock.Resources.Customizer;
			ResourceManager resourceManager = new ResourceManager("SymeLor.GeoMarketing.Gui.DockCustomizerStrings", Assembly.GetExecutingAssembly());
			ResourceSet resourceSet = resourceManager.GetResourceSet(Thread.CurrentThread.CurrentUICulture, true, true);
			if (resourceSet != null)
			{
				IDictionaryEnumerator enumerator = resourceSet.GetEnumerator();
				while (enumerator.MoveNext())
				{
					customizer.SetCustomizedString(enumerator.Entry.Key.ToString(), enumerator.Entry.Value.ToString());
				}
				// The set and the manager's cached sets are released once the strings have been
				// copied into the customizer.
				resourceSet.Dispose();
			}
			resourceManager.ReleaseAllResources();
		}

		/// <summary>
		/// Captions and tooltips of the info-browser and presentations panes come from the string
		/// table.
		/// </summary>
		internal void InitDockControlStrings()
		{
			ultraDockManager1.ControlPanes[infoBrowserControl].Text = GuiManager.StringTable.Get("DefaultInfoBrowserCaption");
			ultraDockManager1.ControlPanes[infoBrowserControl].ToolTipCaption = GuiManager.StringTable.Get("DefaultInfoBrowserToolTip");
			ultraDockManager1.ControlPanes[presentationsControl].Text = GuiManager.StringTable.Get("DefaultPresentationsControlCaption");
			ultraDockManager1.ControlPanes[presentationsControl].ToolTipCaption = GuiManager.StringTable.Get("DefaultPresentationsControlToolTip");
			// a loaded layout may hold the navigation pane closed: it shows while one of its elements is shown
			Handle_navigationControl1_NavigationStateChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// Only zoom changes of the table layer currently activated reach the status bar; the layer
		/// is matched by reference.
		/// </summary>
		internal void TableZoomChanged(Layer layer, float zoom)
		{
			if ((object)layer == (object)GuiComponentAccessor.Instance.ActivatedLayerTable)
			{
				statusbarNavigation1.SelectTableZoom(zoom);
			}
		}

		/// <summary>
		/// Builds a separate toolbars manager that holds the Save/Close context menu of the
		/// open-document tabs. Both buttons share one click handler.
		/// </summary>
		private void InitContextMenu_OpenDocTabs()
		{
			_OpenDocTabToolbarsManager = new UltraToolbarsManager();
			_OpenDocTabToolbarsManager.Style = GuiConstants.ContextMenuStyle;
			_OpenDocTabContextMenu = new PopupMenuTool("OpenDocTabContextMenu");
			ButtonTool ctxOpenDocTabSave = new ButtonTool("CtxOpenDocTab_Save");
			ButtonTool ctxOpenDocTabClose = new ButtonTool("CtxOpenDocTab_Close");
			_OpenDocTabToolbarsManager.BeginInit();
			SuspendLayout();
			_OpenDocTabToolbarsManager.DockWithinContainer = this;
			_OpenDocTabToolbarsManager.ShowFullMenusDelay = 500;
			// The root tools must be registered with the manager first, because the menu adds them
			// by key in the next step.
			_OpenDocTabToolbarsManager.Tools.AddRange(new ToolBase[3]
			{
				_OpenDocTabContextMenu,
				ctxOpenDocTabSave,
				ctxOpenDocTabClose
			});
			_OpenDocTabContextMenu.Tools.AddToolRange(new string[2] { "CtxOpenDocTab_Save", "CtxOpenDocTab_Close" });
			ctxOpenDocTabSave.SharedProps.Caption = GuiManager.StringTable.Get("str_Save");
			ctxOpenDocTabSave.SharedProps.AppearancesSmall.Appearance.Image = IconResources.floppy_disk_16;
			ctxOpenDocTabSave.ToolClick += Handle_OpenDocTabCtxMnu_ToolClick;
			ctxOpenDocTabClose.SharedProps.Caption = GuiManager.StringTable.Get("str_Close");
			ctxOpenDocTabClose.ToolClick += Handle_OpenDocTabCtxMnu_ToolClick;
			_OpenDocTabToolbarsManager.EndInit();
			ResumeLayout(false);
		}

		/// <summary>
		/// True when an MDI window exists for the key. Keys of any type other than layout or layer
		/// give false, because SearchForm does not search for them.
		/// </summary>
		internal bool IsResourceVisible(ProjectResource resource)
		{
			return SearchForm(resource.Key) != null;
		}

		internal void SetResourceVisible(ProjectResource resource, bool visible)
		{
			SetResourceVisible(resource, visible, null);
		}

		internal void SetResourceVisible(ProjectResource resource, bool visible, CreateResourceWindowParams crwParams)
		{
			SetResourceVisible(resource, visible, crwParams, false, false);
		}

		/// <summary>
		/// Opens the resource's window or closes it. Opening a window that is already shown only
		/// focuses it. Closing a window that is not open only drops a tab left of it. A BeforeSetResourceVisible
		/// handler can cancel the opening but never the closing.
		/// </summary>
		internal void SetResourceVisible(ProjectResource resource, bool visible, CreateResourceWindowParams crwParams, bool insideShowMultiple, bool openLastActivePage)
		{
			if (visible)
			{
				// Only opening can be cancelled; closing skips this event.
				CancelEventArgs cancelEventArgs = new CancelEventArgs();
				_GuiManager.Raise_BeforeSetResourceVisible(resource, cancelEventArgs);
				if (cancelEventArgs.Cancel)
				{
					return;
				}
			}
			frmResource resourceForm = null;
			// Resources whose key type is neither layout nor layer always give null. With visible
			// true they reach the creation branch, which builds no form and returns.
			resourceForm = (frmResource)SearchForm(resource.Key);
			if (visible && resourceForm != null)
			{
				// The resource is passed as sender, so for a Layout or Layer the window is focused
				// and its tab selected.
				SetFocusToResource(resource, resource.Key);
				return;
			}
			if (!visible && resourceForm == null)
			{
				// Mono takes a closed window out of MdiChildren before it disposes it, so the
				// disposal of a window closed by its close box does not find it: its tab and
				// window-list entry go here. Mono raises no MdiChildActivate for the window it
				// activates in place of the closed one, so the handler is run here.
				if (SearchTabPage(resource.Key) != null)
				{
					RemoveFromTabControl(resource.Key);
					GuiManager.Toolbar.RemoveFromWindowList(resource.Key);
					GuiManager.OnResourceVisibleChanged(resource, visible);
					Handle_frmMain_MdiChildActivate(this, EventArgs.Empty);
				}
				return;
			}
			if (visible)
			{
				// Set only for a layout that opens in Normal state because the active child is not
				// maximized; the layout is then refreshed after its tab is selected.
				bool refreshLayout = false;
				if (resource is Layout)
				{
					resourceForm = new frmLayout(this, (Layout)resource, crwParams);
					// Restores the page the layout showed when its window was last closed, if that
					// page still exists in the layout.
					if (openLastActivePage && GuiManager.ClosedLayoutPageKeys.ContainsKey(resource.Key))
					{
						int key = GuiManager.ClosedLayoutPageKeys[resource.Key];
						Page pageByKey = ((Layout)resource).GetPageByKey(key);
						if (pageByKey != null)
						{
							((frmLayout)resourceForm).LayoutControl.SetPage(pageByKey);
						}
					}
				}
				else if (resource is Layer)
				{
					resourceForm = new frmLayer(this, (Layer)resource);
				}
				else
				{
					return;
				}
				// With saved window parameters, a non-maximized window gets its stored position
				// and size before Show. A maximized one gets them after Show, further below.
				if (crwParams != null)
				{
					resourceForm.WindowState = crwParams.WindowState;
					if (resourceForm.WindowState != FormWindowState.Maximized)
					{
						resourceForm.StartPosition = FormStartPosition.Manual;
						resourceForm.Location = crwParams.WindowPosition;
						resourceForm.Size = crwParams.WindowSize;
					}
				}
				else
				{
					// Without saved parameters, the new window copies the active child: Normal
					// when that child is not maximized, else Maximized. It also opens Maximized
					// when there is no live active child.
					Form activeMdiChild = GetActiveMdiChild();
					if (activeMdiChild != null && !activeMdiChild.IsDisposed)
					{
						if (activeMdiChild.WindowState != FormWindowState.Maximized)
						{
							resourceForm.WindowState = FormWindowState.Normal;
							resourceForm.InitialWindowState = FormWindowState.Normal;
							refreshLayout = resource is Layout;
						}
						else
						{
							resourceForm.WindowState = FormWindowState.Maximized;
							resourceForm.InitialWindowState = FormWindowState.Maximized;
						}
					}
					else
					{
						resourceForm.WindowState = FormWindowState.Maximized;
						resourceForm.InitialWindowState = FormWindowState.Maximized;
					}
				}
				// Tab and window-list entries exist before Show, so handlers raised while the form
				// appears can find them.
				AddToTabControl(resourceForm.DisplayText, resourceForm.InternalKey, resourceForm.DisplayImage);
				GuiManager.Toolbar.AddToWindowList(resourceForm.InternalKey, resourceForm.DisplayText, resourceForm.DisplayImage);
				if (insideShowMultiple)
				{
					resourceForm.PrepareShowMultiple();
				}
				resourceForm.Show();
				if (crwParams != null && resourceForm.WindowState == FormWindowState.Maximized)
				{
					resourceForm.Location = crwParams.WindowPosition;
					resourceForm.Size = crwParams.WindowSize;
				}
				// A Normal window restored from saved parameters reports its client size to the
				// manager; any other window just lays itself out.
				if (crwParams != null && crwParams.WindowState == FormWindowState.Normal)
				{
					GuiManager guiManager = _GuiManager;
					frmResource frm = resourceForm;
					int width = resourceForm.ClientSize.Width;
					Size clientSize = resourceForm.ClientSize;
					guiManager.DocumentResized(frm, false, width, clientSize.Height);
				}
				else
				{
					resourceForm.PerformLayout();
				}
				SelectTabInTabControl(resource.Key);
				if (refreshLayout)
				{
					((frmLayout)resourceForm).LayoutControl.RefreshLayout();
				}
				GuiManager.OnResourceVisibleChanged(resource, visible);
				return;
			}
			// Closing path. The internal key is read before Dispose so the tab and window-list
			// entries can still be removed afterwards.
			bool wasVisible = true;
			resourceForm.CloseWithoutSaveRequest = true;
			string internalKey = resourceForm.InternalKey;
			// When the form is already being disposed, it is only hidden. Its earlier visibility
			// decides whether listeners hear about the change, so a form that was already hidden
			// raises no second notification.
			if (!resourceForm.IsDisposing)
			{
				resourceForm.Close();
				resourceForm.Dispose();
			}
			else
			{
				wasVisible = resourceForm.Visible;
				resourceForm.Visible = false;
			}
			RemoveFromTabControl(internalKey);
			GuiManager.Toolbar.RemoveFromWindowList(internalKey);
			if (wasVisible)
			{
				GuiManager.OnResourceVisibleChanged(resource, visible);
			}
		}

		internal void ShowLayoutForms(string[] layoutKeys, MdiLayout mdiLayout, MapLayer[] mapLayersToActivate)
		{
			ShowLayoutForms(layoutKeys, mdiLayout, hideLayoutControls: false, mapLayersToActivate);
		}

		/// <summary>
		/// Opens every listed layout that has no window yet, in Normal state with its layout
		/// control hidden, then arranges all MDI children. It then moves each given map layer's
		/// window to that layer's page and makes the layer the work layer. Keys missing from the
		/// project leave a null slot that later loops skip. Unlike SetResourceVisible, this path
		/// raises neither BeforeSetResourceVisible nor OnResourceVisibleChanged.
		/// </summary>
		internal void ShowLayoutForms(string[] layoutKeys, MdiLayout mdiLayout, bool hideLayoutControls, MapLayer[] mapLayersToActivate)
		{
			frmLayout[] layoutForms = new frmLayout[layoutKeys.Length];
			for (int i = 0; i < layoutKeys.Length; i++)
			{
				Layout layout = GuiManager.RegioApplication.Project.Layouts[layoutKeys[i]];
				if (layout != null)
				{
					layoutForms[i] = SearchLayoutForm(layoutKeys[i]);
					if (layoutForms[i] == null)
					{
						layoutForms[i] = new frmLayout(this, layout, null);
						layoutForms[i].WindowState = FormWindowState.Normal;
						layoutForms[i].InitialWindowState = FormWindowState.Normal;
						((Control)layoutForms[i].LayoutControl).Visible = false;
						AddToTabControl(layoutForms[i].DisplayText, layoutForms[i].InternalKey, layoutForms[i].DisplayImage);
						GuiManager.Toolbar.AddToWindowList(layoutForms[i].InternalKey, layoutForms[i].DisplayText, layoutForms[i].DisplayImage);
						layoutForms[i].Show();
					}
				}
			}
			LayoutMdi(mdiLayout);
			if (mapLayersToActivate != null)
			{
				for (int j = 0; j < mapLayersToActivate.Length; j++)
				{
					// A layer whose layout has no open window is skipped.
					frmLayout layoutForm = SearchLayoutForm(mapLayersToActivate[j].Map.Layout.Key);
					if (layoutForm != null)
					{
						Page page = mapLayersToActivate[j].Map.Page;
						Section section = mapLayersToActivate[j].Map.Section;
						// A map on the section's master page is shown over the section's first
						// page with master-page view on. Otherwise the view leaves master mode and
						// switches page only when the working page differs.
						if (page == section.MasterPage)
						{
							layoutForm.LayoutControl.SetPage(section.GetPages()[0]);
							layoutForm.LayoutControl.ShowMasterPage = true;
						}
						else if (layoutForm.LayoutControl.WorkingPage != page)
						{
							if (layoutForm.LayoutControl.ShowMasterPage)
							{
								layoutForm.LayoutControl.ShowMasterPage = false;
							}
							layoutForm.LayoutControl.SetPage(page);
						}
						layoutForm.LayoutControl.ActiveMap = mapLayersToActivate[j].Map;
						mapLayersToActivate[j].IsWorkLayer = true;
					}
				}
			}
			// Layout controls are made visible only after arrangement and page changes, unless the
			// caller asked to keep them hidden; windows that were already open are included.
			for (int k = 0; k < layoutForms.Length; k++)
			{
				if (layoutForms[k] != null)
				{
					layoutForms[k].PerformLayout();
					if (!hideLayoutControls)
					{
						((Control)layoutForms[k].LayoutControl).Visible = true;
					}
				}
			}
		}

		/// <summary>
		/// Linear scan for the first MDI child whose exact type is frmLayout and whose layout has
		/// the given key; children without a layout are skipped. Exceptions are not caught here,
		/// unlike the layer and plugin scans.
		/// </summary>
		internal frmLayout SearchLayoutForm(string Key)
		{
			for (int i = 0; i < base.MdiChildren.Length; i++)
			{
				Form form = base.MdiChildren[i];
				if (form.GetType() == typeof(frmLayout) && (object)(form as frmLayout).LayoutClass != null && ((frmLayout)form).LayoutClass.Key == Key)
				{
					return form as frmLayout;
				}
			}
			return null;
		}

		/// <summary>
		/// Same scan for exact frmLayer windows, but any exception during the scan yields null.
		/// </summary>
		internal frmLayer SearchLayerForm(string Key)
		{
			try
			{
				for (int i = 0; i < base.MdiChildren.Length; i++)
				{
					Form form = base.MdiChildren[i];
					if (form.GetType() == typeof(frmLayer) && (object)(form as frmLayer).LayerClass != null && ((frmLayer)form).LayerClass.Key == Key)
					{
						return form as frmLayer;
					}
				}
			}
			catch
			{
			}
			return null;
		}

		/// <summary>
		/// Uses an is test, so derived plugin windows match too; they are matched on InternalKey
		/// rather than on a resource.
		/// </summary>
		internal frmPluginMdiChild SearchPluginForm(string Key)
		{
			try
			{
				for (int i = 0; i < base.MdiChildren.Length; i++)
				{
					Form form = base.MdiChildren[i];
					if (form is frmPluginMdiChild && ((frmPluginMdiChild)form).InternalKey == Key)
					{
						return form as frmPluginMdiChild;
					}
				}
			}
			catch
			{
			}
			return null;
		}

		/// <summary>
		/// The resource type is read from the key itself; plugin windows are not reachable through
		/// this method.
		/// </summary>
		internal Form SearchForm(string Key)
		{
			switch (SymeLor.GeoMarketing.Api.ApiTools.GetResourceTypeOfKey(Key))
			{
			case ProjectResourceType.Layout:
				return SearchLayoutForm(Key);
			case ProjectResourceType.Layer:
				return SearchLayerForm(Key);
			default:
				return null;
			}
		}

		/// <summary>
		/// Collects frmLayout windows, derived ones included, in MdiChildren order; with no layouts
		/// the array is empty.
		/// </summary>
		internal frmLayout[] GetLayoutForms()
		{
			List<frmLayout> list = new List<frmLayout>();
			for (int i = 0; i < base.MdiChildren.Length; i++)
			{
				Form form = base.MdiChildren[i];
				if (form is frmLayout)
				{
					list.Add(form as frmLayout);
				}
			}
			return list.ToArray();
		}

		/// <summary>
		/// False when there are no MDI children.
		/// </summary>
		private bool HasAnyFormWindowState(FormWindowState fws)
		{
			for (int i = 0; i < base.MdiChildren.Length; i++)
			{
				if (base.MdiChildren[i].WindowState == fws)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Activates an MDI child unless it is null or already active. Off Win32NT it calls
		/// Activate. Otherwise it sends message 548 to the MDI client with a neighbouring child's
		/// handle and a flag. Any exception is swallowed.
		/// </summary>
		public void MyActivateMdiChild(Form childToActivate)
		{
			try
			{
				if (childToActivate == null)
				{
					return;
				}
				if (ActiveMdiChild != null && ActiveMdiChild.Equals(childToActivate))
				{
					return;
				}
				// The message sent below needs user32; elsewhere the child is activated directly.
				if (Environment.OSVersion.Platform != PlatformID.Win32NT)
				{
					childToActivate.Activate();
					return;
				}
				MdiClient mdiClient = GetMDIClient();
				if (mdiClient == null)
				{
					return;
				}
				Control control = null;
				int childIndex = mdiClient.Controls.IndexOf(childToActivate);
				// A form that is not among the MDI client's controls is left alone.
				if (childIndex < 0)
				{
					return;
				}
				// The first child uses its successor with flag 1, or itself with flag 1 when it is
				// alone. Every other child uses its predecessor with flag 0. Example: with client
				// controls [A, B, C], activating C passes B and 0, and activating A passes B and
				// 1.
				if (childIndex == 0)
				{
					if (mdiClient.Controls.Count >= 2)
					{
						control = mdiClient.Controls[1];
					}
					else
					{
						if (mdiClient.Controls.Count != 1)
						{
							return;
						}
						control = mdiClient.Controls[0];
					}
				}
				else
				{
					if (mdiClient.Controls.Count < childIndex)
					{
						return;
					}
					control = mdiClient.Controls[childIndex - 1];
				}
				int activateFlag;
				if (childIndex != 0)
				{
					activateFlag = 0;
				}
				else
				{
					activateFlag = 1;
				}
				IntPtr wParam = new IntPtr(activateFlag);
				Win.SendMessage(mdiClient.Handle, 548u, control.Handle, wParam);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Returns the first MdiClient among the form's direct controls, or null when the form
		/// hosts none.
		/// </summary>
		public MdiClient GetMDIClient()
		{
			foreach (Control control in base.Controls)
			{
				if (control is MdiClient)
				{
					return (MdiClient)control;
				}
			}
			return null;
		}

		/// <summary>
		/// Activates the window first, then restores it if it is minimized, so a minimized document
		/// does not stay as an icon.
		/// </summary>
		private void BringToFront(frmResource form)
		{
			MyActivateMdiChild(form);
			if (form.WindowState == FormWindowState.Minimized)
			{
				form.RestoreWindowState();
			}
		}
	}
}
