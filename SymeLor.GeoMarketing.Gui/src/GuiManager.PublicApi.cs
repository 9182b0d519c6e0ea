/*
 * Builds the GUI manager's outward-facing surface: it writes the session XML, forwards layout
 * zoom, click, cursor and refresh requests to the layout control found for an API layout, and
 * wraps map selection calls so they do nothing while the main form or its map control is
 * unavailable. Context menu lock flags are kept in an array indexed by menu kind and pushed into
 * the layout and layer table child windows already open. Progress callbacks drive the status bar
 * for single-level root progresses, using the shared _Cancelled and _ProgressHint fields to decide
 * when the GUI is disabled and re-enabled. The igm-prefixed members at the end mostly forward to
 * the other members.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;
using System.Windows.Forms;
using Infragistics.Win.UltraWinToolbars;
using Infragistics.Win.UltraWinStatusBar;
using Infragistics.Win.SupportDialogs;
using Infragistics.Win;
using Infragistics.Win.UltraWinTree;
using Infragistics.Win.UltraWinDock;
using SymeLor.GeoMarketing.Api;
using static SymeLor.GeoMarketing.Api.Gui;
using SymeLor.GeoMarketing.RegioControls;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Reporting;
using LayoutDisplayContext = SymeLor.GeoMarketing.Api.LayoutDisplayContext;

namespace SymeLor.GeoMarketing.Gui
{
    internal partial class GuiManager : IGuiManager, IGuiContext
    {
        #region SessionManagement

        /// <summary>
        /// Writes the whole session document and closes the writer at the end, so the caller cannot
        /// write anything after it returns. With no project open, the document holds only the
        /// ProjectFileName item, with an empty value; workspace items, closed layout page keys and
        /// plugin data are written only while a project is open.
        /// </summary>
        private void SaveSession(XmlWriter writer)
        {
            // The Workspace property is read once, and every workspace item written below comes
            // from this one array.
            WorkspaceItem[] wsItems = Workspace;

            // The true argument makes the XML declaration carry standalone="yes".
            writer.WriteStartDocument(true);

            writer.WriteStartElement("RegioGraph_District_Session");

            // Every session value is written as a generic element whose key and value attributes
            // hold the data, not as an element named after the value, so a reader has to look each
            // entry up by its key attribute.
            writer.WriteStartElement("SessionItem");
            writer.WriteAttributeString("key", "ProjectFileName");
            if (_Application.IsProjectOpen)
                writer.WriteAttributeString("value", _Application.Project.FileName);
            else
                writer.WriteAttributeString("value", "");
            writer.WriteEndElement(); // SessionItem

            if (_Application.IsProjectOpen)
            {
                // Each workspace item becomes one WorkspaceItem element with a fixed sequence of
                // WorkspaceItemMember children. Every value goes through ToString, so whatever
                // reads this document back must parse the same textual forms: numbers as digits,
                // enums as member names, and bools as "True" or "False".
                for (int i = 0; i < wsItems.Length; ++i)
                {
                    writer.WriteStartElement("WorkspaceItem");

                    writer.WriteStartElement("WorkspaceItemMember");
                    writer.WriteAttributeString("key", "ResourceKey");
                    writer.WriteAttributeString("value", wsItems[i].ResourceKey);
                    writer.WriteEndElement(); // WorkspaceItemMember

                    writer.WriteStartElement("WorkspaceItemMember");
                    writer.WriteAttributeString("key", "WindowState");
                    writer.WriteAttributeString("value", wsItems[i].WindowState.ToString());
                    writer.WriteEndElement(); // WorkspaceItemMember

                    writer.WriteStartElement("WorkspaceItemMember");
                    writer.WriteAttributeString("key", "WindowLocationX");
                    writer.WriteAttributeString("value", wsItems[i].WindowLocation.X.ToString());
                    writer.WriteEndElement(); // WorkspaceItemMember

                    writer.WriteStartElement("WorkspaceItemMember");
                    writer.WriteAttributeString("key", "WindowLocationY");
                    writer.WriteAttributeString("value", wsItems[i].WindowLocation.Y.ToString());
                    writer.WriteEndElement(); // WorkspaceItemMember

                    writer.WriteStartElement("WorkspaceItemMember");
                    writer.WriteAttributeString("key", "WindowSizeWidth");
                    writer.WriteAttributeString("value", wsItems[i].WindowSize.Width.ToString());
                    writer.WriteEndElement(); // WorkspaceItemMember

                    writer.WriteStartElement("WorkspaceItemMember");
                    writer.WriteAttributeString("key", "WindowSizeHeight");
                    writer.WriteAttributeString("value", wsItems[i].WindowSize.Height.ToString());
                    writer.WriteEndElement(); // WorkspaceItemMember

                    writer.WriteStartElement("WorkspaceItemMember");
                    writer.WriteAttributeString("key", "LayoutZoom");
                    writer.WriteAttributeString("value", wsItems[i].LayoutZoom.ToString());
                    writer.WriteEndElement(); // WorkspaceItemMember

                    writer.WriteStartElement("WorkspaceItemMember");
                    writer.WriteAttributeString("key", "LayoutZoomType");
                    writer.WriteAttributeString("value", wsItems[i].LayoutZoomType.ToString());
                    writer.WriteEndElement(); // WorkspaceItemMember

                    writer.WriteStartElement("WorkspaceItemMember");
                    writer.WriteAttributeString("key", "LayoutPositionX");
                    writer.WriteAttributeString("value", wsItems[i].LayoutPosition.X.ToString());
                    writer.WriteEndElement(); // WorkspaceItemMember

                    writer.WriteStartElement("WorkspaceItemMember");
                    writer.WriteAttributeString("key", "LayoutPositionY");
                    writer.WriteAttributeString("value", wsItems[i].LayoutPosition.Y.ToString());
                    writer.WriteEndElement(); // WorkspaceItemMember

                    writer.WriteStartElement("WorkspaceItemMember");
                    writer.WriteAttributeString("key", "LayerTableTopRow");
                    writer.WriteAttributeString("value", wsItems[i].LayerTableTopRow.ToString());
                    writer.WriteEndElement(); // WorkspaceItemMember

                    writer.WriteStartElement("WorkspaceItemMember");
                    writer.WriteAttributeString("key", "IsActive");
                    writer.WriteAttributeString("value", wsItems[i].IsActive.ToString());
                    writer.WriteEndElement(); // WorkspaceItemMember

                    writer.WriteStartElement("WorkspaceItemMember");
                    writer.WriteAttributeString("key", "ActiveMapKey");
                    // ActiveMapKey and ActivePageKey are converted with ToString like the numeric
                    // members, so their text depends on the type each key has on WorkspaceItem.
                    writer.WriteAttributeString("value", wsItems[i].ActiveMapKey.ToString());
                    writer.WriteEndElement(); // WorkspaceItemMember

                    writer.WriteStartElement("WorkspaceItemMember");
                    writer.WriteAttributeString("key", "IsMapMaximized");
                    writer.WriteAttributeString("value", wsItems[i].IsMapMaximized.ToString());
                    writer.WriteEndElement(); // WorkspaceItemMember

                    writer.WriteStartElement("WorkspaceItemMember");
                    writer.WriteAttributeString("key", "ActivePageKey");
                    writer.WriteAttributeString("value", wsItems[i].ActivePageKey.ToString());
                    writer.WriteEndElement(); // WorkspaceItemMember

                    // plugin GUI data might be stored uninitialized
                    writer.WriteStartElement("WorkspaceItemMember");
                    writer.WriteAttributeString("key", "PluginData");
                    // A null PluginData writes an empty value. Otherwise the bytes are copied out
                    // with ToArray and passed through Tools.EncodeBase64, which keeps the binary
                    // data inside a plain attribute string.
                    if (wsItems[i].PluginData != null)
                        writer.WriteAttributeString("value", Tools.EncodeBase64(wsItems[i].PluginData.ToArray()));
                    else
                        writer.WriteAttributeString("value", "");
                    writer.WriteEndElement(); // WorkspaceItemMember

                    writer.WriteStartElement("WorkspaceItemMember");
                    writer.WriteAttributeString("key", "PluginGuid");
                    writer.WriteAttributeString("value", wsItems[i].PluginGuid.ToString());
                    writer.WriteEndElement(); // WorkspaceItemMember

                    writer.WriteEndElement(); // WorkspaceItem
                }

                // now save all layouts that had been aktivated and closed within the life cycle of this session
                writer.WriteStartElement("AktivePageKeysOfClosedLayouts");
                // _closedLayoutPageKeys pairs a layout key with the page key that layout last
                // showed. Entries whose layout no longer exists in the project are skipped. For
                // example, with {"L1": 2, "L2": 0} and L2 deleted, only L1 is written, with
                // ActivePageKey "2".
                foreach (KeyValuePair<string, int> layoutPageKey in _closedLayoutPageKeys)
                {
                    if (RegioApplication.Project.Layouts.Exist(layoutPageKey.Key))
                    {
                        writer.WriteStartElement("LayoutAndPage");
                        writer.WriteAttributeString("LayoutKey", layoutPageKey.Key);
                        writer.WriteAttributeString("ActivePageKey", layoutPageKey.Value.ToString());
                        writer.WriteEndElement();
                    }
                }
                writer.WriteEndElement();

                // now save plugin data that should be stored in the session file
                writer.WriteStartElement("PluginSessionData");
                // The plugin manager writes its own content inside this element. It has to leave
                // the element nesting balanced, or the WriteEndElement that follows would close
                // the wrong element.
                GuiPluginManager.SaveSessionData(writer);
                writer.WriteEndElement(); // PluginSessionData
            }
            // Closing the root element here completes the document before Close is called.
            writer.WriteEndElement(); // RegioGraph_District_Session
            writer.Close();
        }

        #endregion // SessionManagement
        #region internal GUI functions

        /// <summary>
        /// Relays a table zoom change for a layer straight to the main form, which handles the
        /// display update.
        /// </summary>
        internal void TableZoomChanged(Layer layer, float zoom)
        {
            _mainForm.TableZoomChanged(layer, zoom);
        }

        /// <summary>
        /// Defers the workspace restore to a 50 ms WinForms timer, so it runs on a later pass of
        /// the message loop rather than inside the code that is closing the MDI child. The form,
        /// workspace and callback are stored for Handle_restoreWorkspaceTimer_Tick. While
        /// _restoreWorkspaceTimer is non-null, further calls return without effect and their
        /// arguments are dropped.
        /// </summary>
        public void RestoreWorkspaceAfterMdiFormClose(Form form, WorkspaceItem[] workspace, WorkspaceRestoredAfterMdiChildClosedDelegate wsRestoredDelegate)
        {
            if (_restoreWorkspaceTimer == null)
            {
                _closingMdiChildForm = form;
                _workspaceToRestore = workspace;
                _wsRestoredDelegate = wsRestoredDelegate;

                _restoreWorkspaceTimer = new System.Windows.Forms.Timer();
                _restoreWorkspaceTimer.Interval = 50;
                _restoreWorkspaceTimer.Tick += new EventHandler(this.Handle_restoreWorkspaceTimer_Tick);
                _restoreWorkspaceTimer.Start();
            }
        }

        #endregion // internal GUI functions
        #region public GUI functions

        /// <summary>
        /// The flag makes repeated calls harmless, but there is no nesting counter: a single
        /// ResumeGuiStateChangeLogic undoes any number of suspends. While suspended, the navigation
        /// panel is hidden.
        /// </summary>
        public void SuspendGuiStateChangeLogic()
        {
            if (_updateGuiStateEnabled)
            {
                _updateGuiStateEnabled = false;
                _mainForm.Navigation.Visible = false;
            }
        }

        /// <summary>
        /// Acts only if the logic is suspended. The toolbar state is recomputed before the
        /// navigation panel is shown again, so the panel reappears against current toolbar state.
        /// </summary>
        public void ResumeGuiStateChangeLogic()
        {
            if (!_updateGuiStateEnabled)
            {
                _updateGuiStateEnabled = true;
                UpdateToolbarState();
                _mainForm.Navigation.Visible = true;
            }
        }

        /// <summary>
        /// A layout without a layout control is ignored silently. Otherwise the control takes the
        /// zoom type, the toolbar zoom selector receives the enum's integer value, and
        /// LayoutZoomChanged is raised with the control's own ApiLayout.
        /// </summary>
        public void SetLayoutZoomType(Layout layout, LayoutZoomType zt)
        {
            LayoutControl l = this.GetLayoutControl(layout);
            if (l != null)
            {
                l.ZoomType = zt;
                _Toolbar.SelectZoom((int)zt);
                this.Raise_LayoutZoomChanged(l.ApiLayout);
            }
        }

        public LayoutZoomType GetLayoutZoomType(Layout layout)
        {
            LayoutControl l = this.GetLayoutControl(layout);
            if (l != null)
                return l.ZoomType;
            // An unknown or closed layout returns 0, which matches no zoom type; the other getters here likewise
            // fall back to 0, NORMAL or null instead of throwing.
            return (LayoutZoomType)0;
        }

        /// <summary>
        /// Same flow as SetLayoutZoomType, except that the toolbar selector gets the zoom rounded
        /// to an int. Math.Round rounds halves to even: 149.6 gives 150, 150.5 gives 150 and 151.5
        /// gives 152.
        /// </summary>
        public void SetLayoutZoom(Layout layout, float zoom)
        {
            LayoutControl l = this.GetLayoutControl(layout);
            if (l != null)
            {
                l.Zoom = zoom;
                _Toolbar.SelectZoom((int)Math.Round(zoom));
                this.Raise_LayoutZoomChanged(l.ApiLayout);
            }
        }

        public float GetLayoutZoom(Layout layout)
        {
            LayoutControl l = this.GetLayoutControl(layout);
            if (l != null)
                return l.Zoom;
            return 0.0f;
        }

        /// <summary>
        /// An unknown layout is ignored silently, and the getter below then answers Select for it.
        /// </summary>
        public void SetLayoutClickType(Layout layout, LayoutClickType ct)
        {
            LayoutControl l = this.GetLayoutControl(layout);
            if (l != null)
                l.ClickType = ct;
        }

        public LayoutClickType GetLayoutClickType(Layout layout)
        {
            LayoutControl l = this.GetLayoutControl(layout);
            if (l != null)
                return l.ClickType;
            return LayoutClickType.Select;
        }

        /// <summary>
        /// The rectangles are passed through unchanged. What an empty or null array means is left
        /// to the layout control's RefreshLayout.
        /// </summary>
        public void RefreshLayout(Layout layout, RECTANGLE[] rects)
        {
            LayoutControl l = this.GetLayoutControl(layout);
            if (l != null)
                l.RefreshLayout(rects);
        }

        /// <summary>
        /// The control is looked up through el.Layout, so el itself must not be null.
        /// </summary>
        public void RefreshLayoutElement(LayoutElement el)
        {
            LayoutControl l = this.GetLayoutControl(el.Layout);
            if (l != null)
                l.RefreshElement(el);
        }

        /// <summary>
        /// Returns the previous RefreshEnabled value so the caller can restore it afterwards. For
        /// example, prev = EnableLayoutRefresh(l, false) returns true, and a later
        /// EnableLayoutRefresh(l, prev) turns refresh back on. An unknown layout returns false and
        /// changes nothing.
        /// </summary>
        public bool EnableLayoutRefresh(Layout layout, bool enable)
        {
            LayoutControl l = this.GetLayoutControl(layout);
            if (l != null)
            {
                bool oldValue = l.RefreshEnabled;
                l.RefreshEnabled = enable;
                return oldValue;
            }
            return false;
        }

        /// <summary>
        /// Returns null when the layout has no layout control, so callers must check the result
        /// before using it.
        /// </summary>
        public LayoutDisplayContext GetLayoutDisplayContext(Layout layout)
        {
            LayoutControl l = this.GetLayoutControl(layout);
            if (l == null)
                return null;

            return l.DisplayContext;
        }

        /// <summary>
        /// The cursor is set on the layout control itself. An unknown layout is ignored, and
        /// GetLayoutCursor then returns null for it.
        /// </summary>
        public void SetLayoutCursor(Layout layout, Cursor cursor)
        {
            LayoutControl l = GetLayoutControl(layout);
            if (l != null)
                l.Cursor = cursor;
        }

        public Cursor GetLayoutCursor(Layout layout)
        {
            LayoutControl l = GetLayoutControl(layout);
            if (l != null)
                return l.Cursor;
            return null;
        }

        #endregion // public GUI functions

        #region MapElement functions

        /// <summary>
        /// Runs a tool key through the same handler a toolbar click uses, with an empty argument
        /// array.
        /// </summary>
        public void ToolClick(String ToolKey)
        {
            this.Handle_Toolbar_Click(ToolKey, new Object[0]);
        }

        /// <summary>
        /// Returns a new empty array when the main form is missing or its map control is disabled.
        /// Otherwise it returns whatever the map control reports.
        /// </summary>
        public MapLayer[] SelectedMapLayers
        {
            get
            {
                if (_mainForm != null && _mainForm.MapControl.Enabled)
                    return _mainForm.MapControl.SelectedMapLayers;
                return new MapLayer[0];
            }
        }

        public Collection<MapElement> SelectedMapElements
        {
            get
            {
                if (_mainForm != null && _mainForm.MapControl.Enabled)
                    return _mainForm.MapControl.SelectedMapElements;
                return new Collection<MapElement>();
            }
            // While the map control is disabled or the main form is missing, the assigned
            // selection is dropped without notice.
            set
            {
                if (_mainForm != null && _mainForm.MapControl.Enabled)
                    _mainForm.MapControl.SelectedMapElements = value;
            }
        }

        /// <summary>
        /// Same guard as SelectedMapElements. The result comes from the map control's flat
        /// selection rather than its regular one.
        /// </summary>
        public Collection<MapElement> SelectedMapElementsFlat
        {
            get
            {
                if (_mainForm != null && _mainForm.MapControl.Enabled)
                    return _mainForm.MapControl.SelectedMapElementsFlat;
                return new Collection<MapElement>();
            }
        }

        /// <summary>
        /// Clears the map selection, but only while the main form exists and its map control is
        /// enabled.
        /// </summary>
        public void UnselectedMapElements()
        {
            if (_mainForm != null && _mainForm.MapControl.Enabled)
                _mainForm.MapControl.ClearSelection();
        }

        /// <summary>
        /// Does nothing while the main form is missing or the map control is disabled.
        /// </summary>
        public void BringMapElementIntoView(MapElement mapElement)
        {
            if (_mainForm != null && _mainForm.MapControl.Enabled)
                _mainForm.MapControl.BringMapElementIntoView(mapElement);
        }

        /// <summary>
        /// objectIndex is passed to the layer table control of the given layer, if one exists.
        /// Without such a control the call does nothing.
        /// </summary>
        internal void BringLayerObjectIntoView(Layer layer, int objectIndex)
        {
            LayerTableControl ltc = GetLayerTableControl(layer);

            if (ltc != null)
                ltc.BringIntoView(objectIndex);
        }

        #endregion // MapElement functions
        #region Menu functions

        public IMenu Menu
        {
            get
            {
                return _GuiMenu;
            }
        }

        /// <summary>
        /// The flag is stored at the enum's integer value, so every ApplicationContextMenu value
        /// must be a valid index into _ContextMenuLocked. Only already-open MDI children are
        /// updated: LAYOUT locks go to frmLayout windows and LAYERTABLE locks go to frmLayer
        /// windows. Any other menu kind is only stored.
        /// </summary>
        public void LockContextMenu(ApplicationContextMenu cm, bool Lock)
        {
            this._ContextMenuLocked[(int)cm] = Lock;

            if (_mainForm != null)
            {
                for (int i = 0; i < _mainForm.MdiChildren.Length; ++i)
                {
                    if (_mainForm.MdiChildren[i] is frmLayout && cm == ApplicationContextMenu.LAYOUT)
                    {
                        LayoutControl lc = ((frmLayout)_mainForm.MdiChildren[i]).LayoutControl;
                        lc.ContextMenuLocked = Lock;
                    }
                    else if (_mainForm.MdiChildren[i] is frmLayer && cm == ApplicationContextMenu.LAYERTABLE)
                    {
                        LayerTableControl tc = ((frmLayer)_mainForm.MdiChildren[i]).LayerTableControl;
                        tc.ContextMenuLocked = Lock;
                    }
                }
            }
        }

        /// <summary>
        /// Reads only the stored flag; the open child windows are not consulted.
        /// </summary>
        public bool IsContextMenuLocked(ApplicationContextMenu cm)
        {
            return this._ContextMenuLocked[(int)cm];
        }

        /// <summary>
        /// Maps each API MenuContainerType to the GUI's own enum member of the same name and
        /// returns that container's extended tool controller. A value with no case here returns
        /// null.
        /// </summary>
        public ExtendedMenuToolController GetExtendedMenuToolController(SymeLor.GeoMarketing.Api.Gui.MenuContainerType menuContainerType)
        {
            switch (menuContainerType)
            {
                case SymeLor.GeoMarketing.Api.Gui.MenuContainerType.Main:
                    return GuiComponentAccessor.Instance.GetIntrinsicMenuController(SymeLor.GeoMarketing.Gui.MenuContainerType.Main).ExtendedMenuToolController;
                case SymeLor.GeoMarketing.Api.Gui.MenuContainerType.ProjectExplorer:
                    return GuiComponentAccessor.Instance.GetIntrinsicMenuController(SymeLor.GeoMarketing.Gui.MenuContainerType.ProjectExplorer).ExtendedMenuToolController;
                case SymeLor.GeoMarketing.Api.Gui.MenuContainerType.TemplateExplorer:
                    return GuiComponentAccessor.Instance.GetIntrinsicMenuController(SymeLor.GeoMarketing.Gui.MenuContainerType.TemplateExplorer).ExtendedMenuToolController;
                case SymeLor.GeoMarketing.Api.Gui.MenuContainerType.MapControl:
                    return GuiComponentAccessor.Instance.GetIntrinsicMenuController(SymeLor.GeoMarketing.Gui.MenuContainerType.MapControl).ExtendedMenuToolController;
                case SymeLor.GeoMarketing.Api.Gui.MenuContainerType.Layout:
                    return GuiComponentAccessor.Instance.GetIntrinsicMenuController(SymeLor.GeoMarketing.Gui.MenuContainerType.Layout).ExtendedMenuToolController;
                case SymeLor.GeoMarketing.Api.Gui.MenuContainerType.LayerTable:
                    return GuiComponentAccessor.Instance.GetIntrinsicMenuController(SymeLor.GeoMarketing.Gui.MenuContainerType.LayerTable).ExtendedMenuToolController;
                default:
                    return null;
            }
        }

        #endregion // Menu functions
        #region GUI functions

        /// <summary>
        /// Shows a dialog for selecting a font from system installed fonts.
        /// </summary>
        /// <param name="Parent">Parent object to ensure modality.</param>
        /// <param name="font">Default selection.</param>
        /// <returns>
        /// New selected font or null (if user selected "Cancel"). 
        /// </returns>
        public RgFont ShowFontDialog(Form Parent, RgFont font)
        {
            // No anchor control is passed, and the fourth argument is fixed to true in both
            // ShowFontDialog overloads.
            return Dialogs.PickFont(Parent, (Control)null, font, true);
        }

        /// <summary>
        /// Shows a dialog for selecting a font from system installed fonts.
        /// </summary>
        /// <param name="Parent">Parent object to ensure modality.</param>
        /// <param name="font">Default selection.</param>
        /// <param name="enableEffect">Show "Effect" radio box controls without disabled affect.</param>
        /// <returns>
        /// New selected font or null (if user selected "Cancel"). 
        /// </returns>
        public RgFont ShowFontDialog(Form Parent, RgFont font, bool enableEffect)
        {
            return Dialogs.PickFont(Parent, (Control)null, font, true, enableEffect);
        }

        public RgShadow ShowShadowDialog(Form Parent, RgShadow shadow)
        {
            return Dialogs.PickShadow(Parent, null, shadow);
        }

        public RgSymbol ShowSymbolDialog(Form Parent, RgSymbol symbol)
        {
            return Dialogs.PickSymbol(Parent, (Control)null, symbol, true);
        }

        public RgPen ShowPenDialog(Form Parent, RgPen pen)
        {
            return Dialogs.PickPen(Parent, null, pen);
        }

        public RgBrush ShowBrushDialog(Form Parent, RgBrush brush)
        {
            return Dialogs.PickBrush(Parent, (Control)null, brush);
        }

        /// <summary>
        /// Unlike the single-brush picker, this one passes the caller's control on, together with
        /// the requested number of brushes.
        /// </summary>
        public RgBrush[] ShowBrushesDialog(Form Parent, Control control, int count)
        {
            return Dialogs.PickBrushes(Parent, control, count);
        }

        /// <summary>
        /// The colour is passed by reference, so the picker can overwrite the caller's variable.
        /// The returned DialogResult tells the caller whether to use it.
        /// </summary>
        public DialogResult ShowSolidColorDialog(Form Parent, ref System.Drawing.Color color)
        {
            return Dialogs.PickSolidColor(Parent, null, ref color);
        }

        /// <summary>
        /// The dialog starts from the current report settings, and they are written back only when
        /// the user confirms with OK. The cast to object makes the null test a plain reference
        /// comparison, whatever equality operators the settings type declares.
        /// </summary>
        public void ShowReportSettingsDialog(Form Parent)
        {
            frmReportConfig dlg = new frmReportConfig();
            dlg.Initialize(RegioApplication.Settings.GetReportSettings());
            var settings = dlg.ShowDialog(Parent) == DialogResult.OK ? dlg.GetSettings() : null;
            if ((object)settings != null)
                RegioApplication.Settings.SetReportSettings(settings);
            dlg.Dispose();
        }

        /// <summary>
        /// The dialog is centred on the main form, and the modal call is bracketed by
        /// BeforeShowModalDialog and AfterShowModalDialog. selectedEntry is read whatever the
        /// dialog result, so callers should check the result before trusting it.
        /// </summary>
        public System.Windows.Forms.DialogResult ShowManageColorCombinationsDialog(out object selectedEntry)
        {
            using (SymeLor.GeoMarketing.Gui.ColorCombinations.frmManageColorCombinations dlg = new SymeLor.GeoMarketing.Gui.ColorCombinations.frmManageColorCombinations())
            {
                dlg.StartPosition = FormStartPosition.CenterParent;

                dlg.Init();

                Instance.BeforeShowModalDialog();
                DialogResult res = dlg.ShowDialog(_mainForm);
                Instance.AfterShowModalDialog();

                selectedEntry = dlg.SelectedEntry;

                return res;
            }
        }

        #endregion // GUI functions
        #region progress functions

        /// <summary>
        /// Returns the previous setting, so callers can nest suppression: old =
        /// IgnoreProgressEvents(true), do the work, then IgnoreProgressEvents(old). The
        /// ProgressEventsIgnored property writes the same field but does not hand back the old
        /// value.
        /// </summary>
        public bool IgnoreProgressEvents(bool ignore)
        {
            bool oldValue = _IgnoreProgressEvents;
            _IgnoreProgressEvents = ignore;
            return oldValue;
        }

        public bool ProgressEventsIgnored
        {
            get
            {
                return _IgnoreProgressEvents;
            }
            set
            {
                _IgnoreProgressEvents = value;
            }
        }

        /// <summary>
        /// Null is ignored, and a sink that Equals one already listed is not added again, so each
        /// sink appears only once.
        /// </summary>
        public void AddProgressSink(IProgressSink ps)
        {
            if (ps == null)
                return;

            for (Int32 i = 0; i < _progressSinks.Count; ++i)
                if (_progressSinks[i].Equals(ps))
                    return;

            _progressSinks.Add(ps);
        }

        /// <summary>
        /// Null and unlisted sinks are ignored. Once a match is found by Equals, ps is removed and
        /// the loop stops.
        /// </summary>
        public void RemoveProgressSink(IProgressSink ps)
        {
            if (ps == null)
                return;

            for (Int32 i = 0; i < _progressSinks.Count; ++i)
            {
                if (_progressSinks[i].Equals(ps))
                {
                    _progressSinks.Remove(ps);
                    return;
                }
            }
        }

        #endregion // progress functions
        #region puclic Properties

        public Form MdiParent
        {
            get
            {
                return _mainForm;
            }
        }

        public DockManager DockManager
        {
            get
            {
                return _DockManager;
            }

        }

        /// <summary>
        /// Copies the palette into a new collection, casting each entry to RgSymbol. An entry of
        /// another type throws InvalidCastException. A null palette gives an empty collection.
        /// </summary>
        public Collection<RgSymbol> GetPaletteSymbols()
        {
            Collection<RgSymbol> symbols = new Collection<RgSymbol>();
            ArrayList symbolPalette = PaletteManager.GetManager().GetSymbolPalette();
            if (symbolPalette != null)
            {
                for (int i = 0; i < symbolPalette.Count; ++i)
                    symbols.Add((RgSymbol)symbolPalette[i]);
            }
            return symbols;
        }

        /// <summary>
        /// The dialog opens centred on the screen with no owner form. It returns the entered file
        /// name on OK and an empty string on any other result.
        /// </summary>
        public string ShowProjectFilenameDialog(string InitialName)
        {
            frmGetProjectFilename dlgBox = new frmGetProjectFilename(_Application);
            dlgBox.Filename = InitialName;
            dlgBox.StartPosition = FormStartPosition.CenterScreen;
            if (dlgBox.ShowDialog() == DialogResult.OK)
            {
                dlgBox.Dispose();
                return dlgBox.Filename;
            }
            dlgBox.Dispose();
            return "";
        }

        /// <summary>
        /// Static, so every GuiManager hands out the same cursor.
        /// </summary>
        public static Cursor PipetteCursor
        {
            get
            {
                return GuiManager._PipetteCursor;
            }
        }

        public String VariousDocumentsDirectory
        {
            get
            {
                return _CurrentDirectory_VariousDocuments;
            }
            set
            {
                _CurrentDirectory_VariousDocuments = value;
            }
        }

        /// <summary>
        /// Registration and deregistration both go to _externalModuleManager, which keeps the
        /// record of loaded resources.
        /// </summary>
        public void RegisterLoadedResource(IRegisteredLoadedResource registeredLoadedResource)
        {
            _externalModuleManager.RegisterLoadedResource(registeredLoadedResource);
        }

        public void DeregisterLoadedResource(IRegisteredLoadedResource registeredLoadedResource)
        {
            _externalModuleManager.DeregisterLoadedResource(registeredLoadedResource);
        }

        #endregion // puclic Properties

        #region Progress (methods - IProgressNotifiable - IGuiManager) 

        /// <summary>
        /// isProgressRedirected gets the first chance to take the event. A root progress with a
        /// single level goes to the status bar and disables the GUI; any other progress opens the
        /// progress dialog. Each start also lowers a positive _ProgressHint by one. For example,
        /// with a hint of 2, the first start leaves 1, so the next reset keeps the GUI disabled and
        /// the cancel button enabled until a second start brings the hint to 0.
        /// </summary>
        public void ProgressStart(Progress prg)
        {
            if (isProgressRedirected(prg, ProgressRedirctionType.Start))
                return;

            if (prg.IsRoot && prg.MaxLevelCount == 1)
            {
                _StatusBar.ResetProgress();
                _StatusBar.InitProgress(prg.Minimum, prg.Maximum, CreateProgressText(prg));
                this.GUIEnabled = false;

                // Only cancellable progresses enable the cancel button and clear any earlier
                // cancellation, so the flag starts fresh for this run.
                if (prg.CanCancel)
                {
                    _StatusBar.CancelButtonEnabled = true;
                    _Cancelled = false;
                }
                Tools.DoFilteredEvents(MessageFilterType.KeyMouseUp);
                if (_ProgressHint > 0)
                    _ProgressHint--;
            }
            else
                ShowProgressDialog(_mainForm, prg);

        }

        /// <summary>
        /// Only the status bar case is handled here. The current value is shown, and the cancel
        /// state gathered in _Cancelled is copied into prg so the running operation can see it.
        /// DoEvents then lets pending input, such as a cancel click, be processed before the next
        /// step.
        /// </summary>
        public void ProgressStep(Progress prg)
        {
            if (isProgressRedirected(prg, ProgressRedirctionType.Step))
                return;

            if (prg.IsRoot && prg.MaxLevelCount == 1)
            {
                _StatusBar.ProgressValue = prg.Value;
                prg.Cancelled = _Cancelled;
                System.Windows.Forms.Application.DoEvents();
            }
        }

        /// <summary>
        /// The GUI is re-enabled only for the last progress and only once _ProgressHint has reached
        /// 0. The cancel button is disabled under the same hint condition, so chained progresses
        /// keep the GUI locked between them.
        /// </summary>
        public void ProgressReset(Progress prg)
        {
            if (isProgressRedirected(prg, ProgressRedirctionType.Reset))
                return;

            if (prg.IsRoot && prg.MaxLevelCount == 1)
            {
                _StatusBar.ResetProgress();

                if (prg.CanCancel && _ProgressHint == 0)
                {
                    _StatusBar.CancelButtonEnabled = false;
                    _Cancelled = false;
                }

                if (prg.IsLast && _ProgressHint == 0)
                    this.GUIEnabled = true;

                // suppress user actions in the time between end and start
                bool tb = _toolbarShortcutsEnabled;
                _toolbarShortcutsEnabled = false;
                // Whatever happens, the finally block restores the saved shortcut setting. An
                // exception from DoFilteredEvents is reported through HandleUnexpectedException
                // instead of reaching the code that reported progress.
                try
                {
                    Tools.DoFilteredEvents(MessageFilterType.KeyMouseUp);
                }
                catch (Exception ex)
                {
                    GuiComponentAccessor.HandleUnexpectedException(this, ex);
                }
                finally
                {
                    _toolbarShortcutsEnabled = tb;
                }
            }
        }

        #endregion // Progress (methods - IProgressNotifiable - IGuiManager)

        #region IGuiManager (Members)

        //-------- Properties  -------- 

        public Form igmSplashScreen
        {
            // Backed by a static member, so setting it through any instance changes it for all of
            // them. igmApplicationIcon behaves the same way.
            get
            {
                return GuiManager.SplashScreen;
            }
            set
            {
                GuiManager.SplashScreen = value;
            }
        }

        public System.Drawing.Icon igmApplicationIcon
        {
            get
            {
                return GuiManager.ApplicationIcon;
            }
            set
            {
                GuiManager.ApplicationIcon = value;
            }
        }

        /// <summary>
        /// Only INFOBROWSER and COLOR_MANAGER are looked up; every other component is reported as
        /// not visible.
        /// </summary>
        public bool igmIsDockableComponentVisible(DockableComponent dc)
        {
            if (dc == DockableComponent.INFOBROWSER || dc == DockableComponent.COLOR_MANAGER)
            {
                return this.IsDockableComponentVisible(dc);
            }
            return false;
        }

        /// <summary>
        /// The two supported components are reached differently: COLOR_MANAGER through
        /// SetDockableComponentVisible and INFOBROWSER through the IsInfoBrowserVisible property.
        /// Any other component is ignored.
        /// </summary>
        public void igmSetDockableComponentVisible(DockableComponent dc, bool visible)
        {
            if (dc == DockableComponent.COLOR_MANAGER)
            {
                this.SetDockableComponentVisible(dc, visible);
                return;
            }
            if (dc == DockableComponent.INFOBROWSER)
            {
                this.IsInfoBrowserVisible = visible;
            }
        }

        /// <summary>
        /// The same two components can be activated; any other value is ignored.
        /// </summary>
        public void igmActivateDockableComponent(DockableComponent dc)
        {
            if ((dc == DockableComponent.INFOBROWSER || dc == DockableComponent.COLOR_MANAGER))
                this.ActivateDockableComponent(dc);
        }

        public bool igmOpenDocTabsVisible
        {
            get
            {
                return this.OpenDocTabsVisible;
            }
            set
            {
                this.OpenDocTabsVisible = value;
            }
        }

        /// <summary>
        /// Most of the igm members that follow pass their arguments straight to the member of the
        /// same name without the prefix. The exceptions are noted where they occur.
        /// </summary>
        public void igmSetResourceVisible(ProjectResource resource, bool visible)
        {
            this.SetResourceVisible(resource, visible);
        }

        public ProjectResource[] igmGetVisibleResources()
        {
            return this.GetVisibleResources();
        }

        public Layout igmActivatedLayout
        {
            get
            {
                return this.ActivatedLayout;
            }
            set
            {
                this.ActivatedLayout = value;
            }
        }

        public Layer igmActivatedLayerTable
        {
            get
            {
                return this.ActivatedLayerTable;
            }
            set
            {
                this.ActivatedLayerTable = value;
            }
        }

        public Map igmActivatedMap
        {
            get
            {
                return this.ActivatedMap;
            }
            set
            {
                this.ActivatedMap = value;
            }
        }

        public MapLayer igmActivatedWorkLayer
        {
            get
            {
                return this.ActivatedWorkLayer;
            }
            set
            {
                this.ActivatedWorkLayer = value;
            }
        }

        public bool igmIsResourceVisible(ProjectResource resource)
        {
            return this.IsResourceVisible(resource);
        }

        public WorkspaceItem[] igmWorkspace
        {
            get
            {
                return this.Workspace;
            }
            set
            {
                this.Workspace = value;
            }
        }

        public void igmOpenSession(String filename)
        {
            this.OpenSession(filename);
        }

        /// <summary>
        /// This resolves to the string overload of SaveSession, not the XmlWriter overload above.
        /// </summary>
        public void igmSaveSession(String filename)
        {
            this.SaveSession(filename);
        }

        public void igmSetLayoutZoomType(Layout layout, LayoutZoomType zt)
        {
            this.SetLayoutZoomType(layout, zt);
        }

        public LayoutZoomType igmGetLayoutZoomType(Layout layout)
        {
            return this.GetLayoutZoomType(layout);
        }

        public void igmSetLayoutZoom(Layout layout, float zoom)
        {
            this.SetLayoutZoom(layout, zoom);
        }

        public float igmGetLayoutZoom(Layout layout)
        {
            return this.GetLayoutZoom(layout);
        }

        public void igmSetLayoutClickType(Layout layout, LayoutClickType ct)
        {
            this.SetLayoutClickType(layout, ct);
        }

        public LayoutClickType igmGetLayoutClickType(Layout layout)
        {
            return this.GetLayoutClickType(layout);
        }

        public void igmRefreshLayout(Layout layout, RECTANGLE[] rects)
        {
            this.RefreshLayout(layout, rects);
        }

        public void igmRefreshLayoutElement(LayoutElement el)
        {
            this.RefreshLayoutElement(el);
        }

        public bool igmEnableLayoutRefresh(Layout layout, bool enable)
        {
            return this.EnableLayoutRefresh(layout, enable);
        }

        public bool igmCreateEmptyProject(String fileName)
        {
            // A NewProjectAction with value zero turns the second flag off. The DefaultMap
            // setting alone also turns on the third flag.
            return this.createEmptyProject(fileName, (uint)_Application.Settings.NewProjectAction != 0, _Application.Settings.NewProjectAction == NewProjectAction.DefaultMap );
        }

        public LayoutDisplayContext igmGetLayoutDisplayContext(Layout layout)
        {
            return this.GetLayoutDisplayContext(layout);
        }

        public void igmSetLayoutCursor(Layout layout, Cursor cursor)
        {
            this.SetLayoutCursor(layout, cursor);
        }

        public Cursor igmGetLayoutCursor(Layout layout)
        {
            return this.GetLayoutCursor(layout);
        }

        public IMenu igmMenu
        {
            get
            {
                return this.Menu;
            }
        }

        public void igmInitialize(RegioApplication RegioApp, TemplateFolder TemplateFolder, IGuiPluginManager GuiPluginManager)
        {
            this.Initialize(RegioApp, TemplateFolder, GuiPluginManager);
        }

        public void igmShowAppStartDialog()
        {
            this.ShowAppStartDialog();
        }

        public void igmHandleOpenProjectException(String ProjectFileName, RegioApplicationException e)
        {
            this.HandleOpenProjectException(ProjectFileName, e);
        }

        /// <summary>
        /// igmShow and igmHide both go through SetMainWindowVisible and differ only in the flag
        /// they pass.
        /// </summary>
        public void igmShow()
        {
            this.SetMainWindowVisible(true);
        }

        public void igmHide()
        {
            this.SetMainWindowVisible(false);
        }

        /// <summary>
        /// Shutting down is done by Uninitialize.
        /// </summary>
        public void igmShutDown()
        {
            this.Uninitialize();
        }

        public void igmToolClick(String ToolKey)
        {
            this.ToolClick(ToolKey);
        }

        public MapLayer[] igmSelectedMapLayers
        {
            get
            {
                return this.SelectedMapLayers;
            }
        }

        public void igmLockContextMenu(ApplicationContextMenu cm, bool Lock)
        {
            this.LockContextMenu(cm, Lock);
        }

        public bool igmIsContextMenuLocked(ApplicationContextMenu cm)
        {
            return this.IsContextMenuLocked(cm);
        }

        public ExtendedMenuToolController igmGetExtendedMenuToolController(SymeLor.GeoMarketing.Api.Gui.MenuContainerType menuContainerType)
        {
            return this.GetExtendedMenuToolController(menuContainerType);
        }

        /// <summary>
        /// Forwards to ContinueClosingIfDirty, passing the excluded resource keys on, and returns
        /// its answer unchanged.
        /// </summary>
        public bool igmShowSaveDialogBeforeCloseResource(ProjectResource resource, Collection<string> ExcludedResourceKeys)
        {
            return this.ContinueClosingIfDirty(resource, ExcludedResourceKeys);
        }

        #endregion // IGuiManager (Members)
    }
}
