/*
 * Manages the dock manager panes for the info browser and presentations control, the tab strip of
 * open documents, a default dock layout kept in memory, and several window messages.
 * InitDefaultDockableStuffData builds the default panes once and saves the layout as XML into
 * _DefaultDockableStuffData. SetDefaultWorkspace later reloads that layout through
 * RestoreDefaultDockableStuff, and Dispose closes the stream. Tabs are keyed by resource key, and
 * every add or remove recomputes the strip height from its row count. WndProc can refuse a
 * system-menu close and brackets activation and restore with FullScreenManager calls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Infragistics.Shared;
using Infragistics.Win;
using Infragistics.Win.SupportDialogs;
using Infragistics.Win.UltraWinDock;
using Infragistics.Win.UltraWinStatusBar;
using Infragistics.Win.UltraWinTabControl;
using Infragistics.Win.UltraWinToolbars;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Presentations;
using SymeLor.GeoMarketing.Gui.MapControl;
using SymeLor.GeoMarketing.Gui.Properties;
using RM = SymeLor.GeoMarketing.Gui.Properties.Resources;


namespace SymeLor.GeoMarketing.Gui
{
	internal partial class frmMain : Form
	{
		/// <summary>
		/// Chooses the form kind from the key: layout first, then layer, then plug-in. A key that
		/// matches none of these, or one whose form is not open, leaves focus unchanged.
		/// </summary>
		internal void SetFocusToResource(string Key)
		{
            if (ApiTools.GetResourceTypeOfKey(Key) == ProjectResourceType.Layout)
            {
                frmLayout LayoutForm = SearchLayoutForm(Key);
                if (LayoutForm != null)
                {
                    BringToFront(LayoutForm);
                }
            }
            else if (ApiTools.GetResourceTypeOfKey(Key) == ProjectResourceType.Layer)
            {
                frmLayer Form = SearchLayerForm(Key);
                if (Form != null)
                {
                    BringToFront(Form);
                }
            }
            else if (frmPluginMdiChild.IsPluginFormKey(Key))
            {
                frmPluginMdiChild Form = SearchPluginForm(Key);
                if (Form != null)
                {
                    BringToFront(Form);
                }
            }
        }

        /// <summary>
        /// Looks the pane up by control instance, not by key. Components other than the two shown
        /// return null, so callers must handle a null pane.
        /// </summary>
        private DockablePaneBase GetDockablePane(DockableComponent cmp)
        {
            switch (cmp)
            {
                case DockableComponent.InfoBrowser:
                    return ultraDockManager1.ControlPanes[infoBrowserControl];
                case DockableComponent.PresentationControl:
                    return ultraDockManager1.ControlPanes[presentationsControl];
                default:
                    return null;
            }
        }

        /// <summary>
        /// Maps a component to the control instance owned by this form. Any other value returns
        /// null.
        /// </summary>
        private Control GetDockableControl(DockableComponent cmp)
        {
            switch (cmp)
            {
                case DockableComponent.InfoBrowser:
                    return infoBrowserControl;
                case DockableComponent.PresentationControl:
                    return presentationsControl;
                default:
                    return null;
            }
        }

		/// <summary>
		/// An unknown key, for example the navigation pane's key, falls back to
		/// PresentationControl. A caller therefore cannot tell an unknown key from the
		/// presentations key.
		/// </summary>
		private DockableComponent GetDockableComponent(string paneKey)
		{
			switch (paneKey) {
				case DOCK_PANE_KEY_INFOBROWSER:
					return DockableComponent.InfoBrowser;
				case DOCK_PANE_KEY_PRESENTATIONCONTROL:
					return DockableComponent.PresentationControl;
				default:
					return DockableComponent.PresentationControl;
			}
		}

		/// <summary>
		/// Runs only if a pane with the matching key exists in ControlPanes; otherwise it silently
		/// does nothing. DetachDockableControlFromDockablePane is the reverse: it sets the pane's
		/// Control to null while the control object stays on this form.
		/// </summary>
		internal void AttachDockableControlToDockablePane(DockableComponent dockableComponent)
		{
			switch (dockableComponent) {
				case DockableComponent.InfoBrowser:
					if (ultraDockManager1.ControlPanes.Exists(DOCK_PANE_KEY_INFOBROWSER)) {
						ultraDockManager1.ControlPanes[DOCK_PANE_KEY_INFOBROWSER].Control = infoBrowserControl;
					}
					break;

				case DockableComponent.PresentationControl:
					if (ultraDockManager1.ControlPanes.Exists(DOCK_PANE_KEY_PRESENTATIONCONTROL)) {
						ultraDockManager1.ControlPanes[DOCK_PANE_KEY_PRESENTATIONCONTROL].Control = presentationsControl;
					}
					break;
			}
		}

		internal void DetachDockableControlFromDockablePane(DockableComponent dockableComponent)
		{
			switch (dockableComponent) {
				case DockableComponent.InfoBrowser:
					if (ultraDockManager1.ControlPanes.Exists(DOCK_PANE_KEY_INFOBROWSER)) {
						ultraDockManager1.ControlPanes[DOCK_PANE_KEY_INFOBROWSER].Control = null;
					}
					break;
				
				case DockableComponent.PresentationControl:
					if (ultraDockManager1.ControlPanes.Exists(DOCK_PANE_KEY_PRESENTATIONCONTROL)) {
						ultraDockManager1.ControlPanes[DOCK_PANE_KEY_PRESENTATIONCONTROL].Control = null;
					}
					break;
			}
		}

		/// <summary>
		/// Does not check for an existing key, so calling it twice with one key adds two tabs, and
		/// SearchTabPage then finds only the first. Adding a tab also makes the strip visible
		/// again.
		/// </summary>
		internal void AddToTabControl(string Name, string Key, Image image)
		{
			UltraTab NewTab = new UltraTab();
			NewTab.Key = Key;
			NewTab.Text = DuplicateAmpersands(Name);
			NewTab.Appearance.Image = image;
			OpenDocumentsTabControl.Tabs.Add(NewTab);
			OpenDocumentsTabControl.Visible = true;
			UpdateTabControlSize();
		}

		/// <summary>
		/// An unknown key changes nothing, not even the height.
		/// </summary>
		internal void RemoveFromTabControl(string Key)
		{
			UltraTab Tab = SearchTabPage(Key);
			if (Tab != null)
			{
				OpenDocumentsTabControl.Tabs.Remove(Tab);
				if (OpenDocumentsTabControl.Tabs.Count == 0)
				{
					// The strip is hidden when the last tab is gone, and shown again when a tab
					// is added.
					OpenDocumentsTabControl.Visible = false;
				}
				UpdateTabControlSize();
			}
		}

		/// <summary>
		/// The flag reads false during both assignments and is set back afterwards. If either
		/// assignment throws, it stays false.
		/// </summary>
		private void SelectTabInTabControl(string Key)
		{
			UltraTab Tab = SearchTabPage(Key);
			if (Tab != null)
			{
				_tabControlEventsEnabled = false;
				OpenDocumentsTabControl.ActiveTab = Tab;
				OpenDocumentsTabControl.SelectedTab = Tab;
				_tabControlEventsEnabled = true;
			}
		}

		/// <summary>
		/// Linear search using ordinal, case-sensitive string equality. It returns the first tab
		/// with the key, or null.
		/// </summary>
		private UltraTab SearchTabPage(string Key)
		{
			for (int i = 0; i < OpenDocumentsTabControl.Tabs.Count; i++)
			{
				if (OpenDocumentsTabControl.Tabs[i].Key == Key)
				{
					return OpenDocumentsTabControl.Tabs[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Height is tab height times row count plus 5. For example, a tab height of 20 with two
		/// rows gives 45, and with no tabs the row count is 0, giving 5. It is assigned only when
		/// it differs from the current height.
		/// </summary>
		private void UpdateTabControlSize()
		{
			int h = OpenDocumentsTabControl.TabSize.Height * GetTabRowCount() + 5;
			if (h != OpenDocumentsTabControl.Height)
			{
				OpenDocumentsTabControl.Height = h;
			}
		}

		/// <summary>
		/// Escapes every ampersand as a double ampersand so it shows literally instead of marking a
		/// mnemonic. "R&amp;D" splits into "R","D" and gives "R&amp;&amp;D"; "a&amp;&amp;b" splits
		/// into "a","","b" and gives "a&amp;&amp;&amp;&amp;b". A null Name throws at Split.
		/// </summary>
		private string DuplicateAmpersands(string Name)
		{
			string Res = "";
			string[] Arr = Name.Split('&');
			for (int i = 0; i < Arr.Length; i++)
			{
				Res += Arr[i];
				if (i < Arr.Length - 1)
				{
					Res += "&&";
				}
			}
			return Res;
		}

        internal void UpdateControlPanesWithFixSize()
        {
        }


		/// <summary>
		/// Adds a tab for the plug-in window only if none exists with its key; unlike
		/// AddToTabControl it does not escape ampersands.
		/// </summary>
		private void UpdateOpenDocTabControl(frmPluginMdiChild fPlugin)
		{
			// The plug-in's InternalKey is both the lookup key and the new tab's key, so repeated
			// calls add at most one tab per plug-in.
			UltraTab Tab = SearchTabPage(fPlugin.InternalKey);
			if (Tab == null) {
				Tab = new UltraTab();
				Tab.Key = fPlugin.InternalKey;
				Tab.Text = fPlugin.DisplayText;
				Tab.Appearance.Image = fPlugin.DisplayImage;
				OpenDocumentsTabControl.Tabs.Add(Tab);
				OpenDocumentsTabControl.Visible = true;
				UpdateTabControlSize();
			}
		}

        /// <summary>
        /// Takes the highest RowNumber among the tabs and caps it at 3. For example, row numbers 1,
        /// 2 and 4 give 3, and an empty strip gives 0.
        /// </summary>
        private int GetTabRowCount()
        {
            int RowCount = 0;
            for (int i = 0; i < OpenDocumentsTabControl.Tabs.Count; i++)
            {
                RowCount = Math.Max(RowCount, OpenDocumentsTabControl.Tabs[i].RowNumber);
            }
            return Math.Min(RowCount, 3);
        }

        private void InitDefaultDockableStuffData()
        {
            // The null stream is the only guard, so the layout is built and snapshotted once per
            // form, and later calls do nothing.
            if (_DefaultDockableStuffData == null)
            {
                // configure initial dock window layout
                DockAreaPane dockAreaPane1 = new DockAreaPane(DockedLocation.DockedLeft, "LeftPane");
                DockAreaPane dockAreaPane2 = new DockAreaPane(DockedLocation.DockedBottom, "BottomPane");
                DockAreaPane dockAreaPane3 = new DockAreaPane(DockedLocation.Floating, "FloatingPane1");

                // These keys are the ones AttachDockableControlToDockablePane,
                // DetachDockableControlFromDockablePane and GetDockableComponent test against.
                DockableControlPane PresentationControlDockablePane = new DockableControlPane(DOCK_PANE_KEY_PRESENTATIONCONTROL);
                DockableControlPane InfoBrowserPane = new DockableControlPane(DOCK_PANE_KEY_INFOBROWSER);
                DockableControlPane navigationControlDockablePane = new DockableControlPane(DOCK_PANE_KEY_NAVIGATIONCONTROL);

                navigationControlDockablePane.OriginalControlBounds = new Rectangle(432, 80, 80, 48);
                navigationControlDockablePane.Control = navigationControl1;
                navigationControlDockablePane.Size = new Size(200, 200);
                navigationControlDockablePane.Settings.AllowClose = DefaultableBoolean.False;
                navigationControlDockablePane.Settings.ShowCaption = DefaultableBoolean.False;

                PresentationControlDockablePane.OriginalControlBounds = new Rectangle(504, 248, 112, 88);
                PresentationControlDockablePane.Control = presentationsControl;
                PresentationControlDockablePane.Settings.Appearance.Image = IconResources.format_all_16;
                // The pane's minimum height is the control's minimum height plus 20; its width is
                // the same.
                PresentationControlDockablePane.MinimumSize = new Size(presentationsControl.MinimumSize.Width, presentationsControl.MinimumSize.Height + 20);

                InfoBrowserPane.Control = infoBrowserControl;
                InfoBrowserPane.Settings.Appearance.Image = IconResources.information_blue_16;

                dockAreaPane1.Size = new Size(300, 200);
                dockAreaPane3.Size = new Size(200, 200);
                dockAreaPane2.FloatingLocation = new Point(350, 250);
                dockAreaPane2.Size = new Size(500, 300);

                // The left area stacks the presentations and navigation panes, and the bottom area
                // holds only the info browser.
                dockAreaPane1.Panes.AddRange(new DockablePaneBase[] { PresentationControlDockablePane, navigationControlDockablePane });
                dockAreaPane2.Panes.AddRange(new DockablePaneBase[] { InfoBrowserPane });

                // The captions below look panes up in ControlPanes by control, so they are set
                // after the areas are added to the manager.
                this.ultraDockManager1.DockAreas.AddRange(new DockAreaPane[] { dockAreaPane1, dockAreaPane2 });


                // Set names of controls
                this.ultraDockManager1.ControlPanes[navigationControl1].Text = GuiManager.StringTable.Get("DefaultNavigationPaneText");
                this.ultraDockManager1.ControlPanes[navigationControl1].ToolTipCaption = GuiManager.StringTable.Get("DefaultNavigationPaneToolTip");
                this.navigationControl1.Add(overViewControl, RgNavigationElementKeys.Overview, GuiManager.StringTable.Get("DefaultOverviewCaption"), -1, IconResources.mapoverview_16);
                this.navigationControl1.Add(mapControl1, RgNavigationElementKeys.MapControl, GuiManager.StringTable.Get("DefaultLayercontrolCaption"), -1, IconResources.layercontrol_16);
                this.navigationControl1.Add(projectExplorerControl1, RgNavigationElementKeys.ProjectExplorer, GuiManager.StringTable.Get("DefaultProjectExplorerCaption"), -1, SymeLor.GeoMarketing.Gui.Properties.Resources.ProjectExplorerIcon);
                this.navigationControl1.Add(templateExplorerControl1, RgNavigationElementKeys.TemplateExplorer, GuiManager.StringTable.Get("DefaultTemplateExplorerCaption"), -1, IconResources.books_16);

                this.ultraDockManager1.ControlPanes[infoBrowserControl].Text = GuiManager.StringTable.Get("DefaultInfoBrowserCaption");
                this.ultraDockManager1.ControlPanes[infoBrowserControl].ToolTipCaption = GuiManager.StringTable.Get("DefaultInfoBrowserToolTip");
                this.ultraDockManager1.ControlPanes[presentationsControl].Text = GuiManager.StringTable.Get("DefaultPresentationsControlCaption");
                this.ultraDockManager1.ControlPanes[presentationsControl].ToolTipCaption = GuiManager.StringTable.Get("DefaultPresentationsControlToolTip");

                // Both panes are hidden before the snapshot, so the saved default layout starts
                // with them hidden.
                SetDockableComponentVisible(DockableComponent.PresentationControl, false);
                SetDockableComponentVisible(DockableComponent.InfoBrowser, false);

                try
                {
                    // The stream stays open in the field for later reloads and is closed only in
                    // Dispose.
                    _DefaultDockableStuffData = new MemoryStream();
                    ultraDockManager1.SaveAsXML(_DefaultDockableStuffData);
                }
                catch (Exception Ex)
                {
                    GuiTools.HandleUnexpectedException(this, Ex, "Error writing default dockable stuff to memory stream");
                }
            }
        }


		/// <summary>
		/// Reloads the saved default layout into the dock manager inside BeginUpdate and EndUpdate.
		/// Any exception goes to HandleUnexpectedException instead of propagating.
		/// </summary>
		private void RestoreDefaultDockableStuff()
		{
			try
			{
				ultraDockManager1.BeginUpdate();

				// remove plugin panes first
				_GuiManager.DockManager.RemovePluginControls();

				// SaveAsXML, and any earlier load, leave the position at the end, so the stream is
				// rewound before every read.
				_DefaultDockableStuffData.Position = 0;
				ultraDockManager1.LoadFromXML(_DefaultDockableStuffData);
				ultraDockManager1.EndUpdate();
			}
			catch (Exception Ex)
			{
				GuiTools.HandleUnexpectedException(this, Ex, "Error loading default dockable stuff from memory stream");
			}
			// Set whether or not the load succeeded.
			ShowFormatControlAtDefaultLocation = true;
		}

		internal void SetDefaultWorkspace()
		{
			// Listeners are notified before the dock layout is reset and again after the map
			// control's workspace is reset.
			GuiComponentAccessor.Instance.Raise_BeforeSetDefaultWorkspace();

			RestoreDefaultDockableStuff();

			bool ProjectIsOpen = (GuiManager.RegioApplication.IsProjectOpen);
			MapControl.SetDefaultWorkspace();
			GuiComponentAccessor.Instance.Raise_AfterSetDefaultWorkspace();
		}

		#region Internal Properties ....................................................................

		internal GuiManager GuiManager
		{
			get { return _GuiManager; }
		}

		#endregion

		#region Internal Methods .......................................................................

		#endregion

		#region Private Methods ........................................................................

		/// <summary>
		/// Returns null when no MDI child is active.
		/// </summary>
		internal System.Windows.Forms.Form GetActiveMdiChild()
		{
			return this.ActiveMdiChild;
		}

		#endregion

		#region Overrides ..............................................................................

		// Set while a close from the system menu is refused: Mono turns the close box's
		// WM_DELETE_WINDOW into that WM_SYSCOMMAND and then, whatever it answered, a WM_CLOSE.
		private bool _SysCloseRefused;

		/// <summary>
		/// Messages that return early skip the base call at the end. All others, including a
		/// deactivating WM_ACTIVATEAPP, reach base.WndProc.
		/// </summary>
		protected override void WndProc(ref Message msg)
		{
			Int64 wParam = msg.WParam.ToInt64();
		
			// Checked before anything else, so the WM_CLOSE that follows a refused close is
			// swallowed once and the flag is cleared.
			if (msg.Msg == 0x0010 && _SysCloseRefused) // WM_CLOSE after a refused close: dropped too
			{
				_SysCloseRefused = false;
				return;
			}
			if (msg.Msg == 0x001C) // WM_ACTIVATEAPP
			{
				// A wParam of 1 means the application is being activated. Base processing runs
				// between the two FullScreenManager calls.
				if (wParam == 1)
				{
					FullScreenManager.BeforeActivateApplication();
					base.WndProc(ref msg);
					FullScreenManager.AfterActivateApplication();
					return;
				}
			}
			else if (msg.Msg == 0x0112) // WM_SYSCOMMAND
			{
				// The flag is set before asking. If the GUI is disabled, the layout control is
				// drawing, or the closing handler cancels, the method returns without base
				// processing and the close does not proceed. After WM_QUERYENDSESSION has been
				// seen, SC_CLOSE is not intercepted at all.
				if (wParam == 0xf060 && !_QueryEndSessionMessageReceived) // SC_CLOSE: close application
				{
					_SysCloseRefused = true;
					if (_GuiManager.GUIEnabled && !_GuiManager.LayoutControlIsDrawing)
					{
						CancelEventArgs CEA = new CancelEventArgs(false);
						_GuiManager.OnMainWindowClosing(CEA);
						if (CEA.Cancel)
						{
							return;
						}
					}
					else
					{
						return;
					}
					// Close allowed: the flag is cleared and the message falls through to base
					// processing.
					_SysCloseRefused = false;
				}
				else if (wParam == 0xf120) // WM_SYSCOMMAND: restore after minimization
				{
					// Same bracketing as activation, so full-screen state is handled around the
					// restore.
					FullScreenManager.BeforeActivateApplication();
					base.WndProc(ref msg);
					FullScreenManager.AfterActivateApplication();
					return;
				}
			}
			if (msg.Msg == 0x005) // WM_SIZE
			{
				// For WM_SIZE a wParam of 2 means the window was maximized.
				bool Maximized = (wParam == 2);
				// Unlike the other branches, _GuiManager is checked for null here.
				if (_GuiManager != null)
				{
					_GuiManager.MainFormResized(Maximized);
				}
			}
			// Notifies listeners and closes the project, then sets the flag so that a later
			// SC_CLOSE goes straight through. The message is still passed to base.
			if (msg.Msg == 0x0011) // WM_QUERYENDSESSION
			{
				_GuiManager.Raise_QueryEndSessionMessageReceived();
				GuiManager.RegioApplication.CloseProject();
				_QueryEndSessionMessageReceived = true;
			}
			base.WndProc(ref msg);
		}

		/// <summary>
		/// The layout stream is closed and cleared regardless of the disposing argument, and only
		/// components depends on it.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}

			if (_DefaultDockableStuffData != null)
			{
				_DefaultDockableStuffData.Close();
				_DefaultDockableStuffData = null;
			}

			base.Dispose(disposing);
		}

		#endregion
	}
}
