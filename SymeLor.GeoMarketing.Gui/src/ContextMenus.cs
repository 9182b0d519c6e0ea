/*
 * Builds and runs the right-click menus for a layout control (one popup for page elements, one for
 * the active map) and for a layer table, using one Infragistics toolbars manager per control kind.
 * A Show method records the click context in fields: the element, object key, layout-space click
 * point or target column. It then opens the popup. The BeforeToolDropdown handlers read that
 * context to set each tool's enabled or visible state, asking the matching plugin controller
 * first. The ToolClick handlers offer each click to plugins before running the built-in action.
 * The map popup rebuilds its per-layer submenus every time it opens and switches the layout
 * tooltips off until it closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infragistics.Win.UltraWinToolbars;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.RegioControls;
using Application = System.Windows.Forms.Application;
using FeatureManager = SymeLor.GeoMarketing.Shared.FeatureManager;
using ClipboardHelper = SymeLor.GeoMarketing.Shared.ClipboardHelper;
using TableDataSourceMode = SymeLor.GeoMarketing.Shared.TableDataSourceMode;
using Microsoft.Win32;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// Owns the popup menus and the click context behind them. The context fields describe only the
    /// most recent popup: the Show methods write them, and the dropdown and click handlers read
    /// them.
    /// </summary>
    internal class ContextMenus
    {
        #region fields ==============================================================================================

        /// <summary>
        /// Receives most actions that are not run directly on the layout or table control, such as
        /// opening tables, showing settings dialogs and starting hyperlinks.
        /// </summary>
        private GuiManager _GuiManager;
        /// <summary>
        /// Hosts the tools of both the layout popup and the map popup, so a key such as
        /// "Properties" or "Hyperlink" is one tool shared by both. The layer table has its own
        /// manager, so its "Copy" and "Paste" keys do not collide with these.
        /// </summary>
        private UltraToolbarsManager _utManager_Layout;
        private UltraToolbarsManager _utManager_LayerTable;

        /// <summary>
        /// Popup for page elements, opened by ShowLayoutContextMenu.
        /// </summary>
        private PopupMenuTool _CtxLayoutControl_Layout;
        /// <summary>
        /// Popup for the active map, opened by ShowMapContextMenu only while a map is active.
        /// </summary>
        private PopupMenuTool _CtxLayoutControl_Map;
        private PopupMenuTool _CtxLayerTable;

        /// <summary>
        /// Element hit by the last layout right-click. ShowMapContextMenu resets it to null, so
        /// map-menu actions cannot see an element from an earlier layout popup.
        /// </summary>
        private LayoutElement _LayoutElementAtClickPoint;
        /// <summary>
        /// Work-layer object under the last map right-click, or -1 when nothing was hit or there is
        /// no work layer.
        /// </summary>
        private int _LayerObjectKeyAtClickPoint = -1;

        /// <summary>
        /// Last layout right-click in layout coordinates. The table row and column commands pass it
        /// on so the clicked cell can be found.
        /// </summary>
        private System.Drawing.Point _LayoutClickPointL;

        /// <summary>
        /// Control passed to the last Show call. The layout handlers dereference it without checks,
        /// so they rely on a Show call having come first.
        /// </summary>
        private LayoutControl _LayoutControl;
        private LayerTableControl _LayerTableControl;

        /// <summary>
        /// Column index given to ShowLayerTableContextMenu, or -1. It is reset to -1 after each
        /// built-in layer table click.
        /// </summary>
        private int _LayerTableCtxDestColumnIndex = -1;

        /// <summary>
        /// Tooltip state saved when the map popup opens and restored when it closes.
        /// </summary>
        private bool _LayoutTooltipEnabled = true;
        /// <summary>
        /// Placeholder container so each manager has a DockWithinContainer before any real control
        /// is known. The Show methods replace it with the target control.
        /// </summary>
        private Control _LayoutDockContainer = new System.Windows.Forms.Control();
        private Control _LayerTableDockContainer = new System.Windows.Forms.Control();

        /// <summary>
        /// Plugin controllers that can force a tool's enabled state and take over its click. One
        /// controller serves both layout popups; the other serves the layer table popup.
        /// </summary>
        private IntrinsicMenuController _IntrinsicMenuController_Layout;
        private IntrinsicMenuController _IntrinsicMenuController_LayerTable;


        #endregion

        #region constructors ========================================================================================

        /// <summary>
        /// Constructor
        /// </summary>
        public ContextMenus(GuiManager gm)
        {
            // CreateContextMenus must run before the controllers are built, because it is the step
            // that assigns the two managers passed to them.
            _GuiManager = gm;
            CreateContextMenus();

            _IntrinsicMenuController_Layout = new IntrinsicMenuController(_utManager_Layout);
            _IntrinsicMenuController_LayerTable = new IntrinsicMenuController(_utManager_LayerTable);
        }

        #endregion

        #region public -------------------------------------------------------------------------------------------

        #region properties ----------------------------

        /// <summary>
        /// Controller consulted by the layout and map popups before their built-in enable rules and
        /// click handling.
        /// </summary>
        public IntrinsicMenuController IntrinsicMenuController_Layout
        {
            get { return _IntrinsicMenuController_Layout; }
        }

        /// <summary>
        /// Controller consulted by the layer table popup before its built-in enable rules and click
        /// handling.
        /// </summary>
        public IntrinsicMenuController IntrinsicMenuController_LayerTable
        {
            get { return _IntrinsicMenuController_LayerTable; }
        }


        #endregion


        #region service methods -----------------------

        /// <summary>
        /// Zeigt das Layout-ContextMenu an
        /// </summary>
        /// <param name="lc">Layout-Control</param>
        public void ShowMapContextMenu(LayoutControl lc)
        {
            // A null key list means no filtering, so every tool keeps the visibility the dropdown
            // handler gives it.
            ShowMapContextMenu(lc, null);
        }

        /// <summary>
        /// Zeigt das Layout-ContextMenu an. Als Paramter kann eine Menge an Tools angegeben werden, die allein im ContextMenu zu sehen sein sollen.
        /// </summary>
        /// <param name="lc">Layout-Control</param>
        /// <param name="visibleToolKeys">Zu zeigende Tools im ContextMenu. Die Auwahl ist nicht invasiv, so dass z.B. eingefügte Elemente im ContextMenu der plgins dennoch angezeigt werden.</param>
        public void ShowMapContextMenu(LayoutControl lc, string[] visibleToolKeys)
        {
            // Clears the hit context of any earlier popup, so actions such as Hyperlink and
            // Properties cannot act on a stale element or object.
            _LayerObjectKeyAtClickPoint = -1;
            _LayoutElementAtClickPoint = null;

            _LayoutControl = lc;
            // Screen mouse position to client pixels, then to layout coordinates, which the
            // work-layer hit test expects.
            System.Drawing.Point pos = _LayoutControl.DisplayControl.PointToClient(System.Windows.Forms.Control.MousePosition);
            pos = _LayoutControl.DisplayContext.ToLayout(pos);
            // Without an active map nothing is shown and the method returns quietly, so the map
            // dropdown handler can assume ActiveMap is not null.
            if (_LayoutControl.ActiveMap != null)
            {
                if (_LayoutControl.ActiveMap.WorkLayer != null)
                {
                    // Hit test on the work layer only. The key stays -1 when no object lies under
                    // the pointer.
                    _LayerObjectKeyAtClickPoint = _LayoutControl.ActiveMap.WorkLayer.GetObjectKeyAt(pos, _LayoutControl.DisplayContext, true);
                }

                // The filter hides every tool whose key is not listed, and it lasts only for this
                // popup.
                if (visibleToolKeys != null)
                {
                    setToolsVisible(_CtxLayoutControl_Map, visibleToolKeys);
                }

                // Skips the popup when the filter left no visible tool, instead of opening an
                // empty menu.
                if (hasVisibleTools(_CtxLayoutControl_Map) == true)
                {
                    // Docks the manager into the clicked control so the popup belongs to it and
                    // not to the placeholder.
                    _utManager_Layout.DockWithinContainer = _LayoutControl;
                    _CtxLayoutControl_Map.ShowPopup();
                }

                // Once ShowPopup returns, every tool is made visible again, so the next call
                // without a filter starts from the full menu.
                if (visibleToolKeys != null)
                {
                    setToolsVisible(_CtxLayoutControl_Map, null);
                }
            }
        }

        /// <summary>
        /// Zeigt das Layout-Layout-ContextMenu an.
        /// </summary>
        /// <param name="lc">Layout-Control</param>
        public void ShowLayoutContextMenu(LayoutControl lc)
        {
            ShowLayoutContextMenu(lc, null);
        }

        /// <summary>
        /// Zeigt das Layout-Layout-ContextMenu an.
        /// </summary>
        /// <param name="lc">Layout-Control</param>
        /// <param name="visibleToolKeys">Zu zeigende Tools im ContextMenu. Die Auwahl ist nicht invasiv, so dass z.B. eingefügte Elemente im ContextMenu der plgins dennoch angezeigt werden.</param>
        public void ShowLayoutContextMenu(LayoutControl lc, string[] visibleToolKeys)
        {
            // Same reset as for the map menu. Here the object key stays -1, and the element is
            // refilled from the click point below.
            _LayerObjectKeyAtClickPoint = -1;
            _LayoutElementAtClickPoint = null;

            _LayoutControl = lc;
            // Converts the mouse position to layout coordinates and keeps it for the table row and
            // column commands.
            _LayoutClickPointL = _LayoutControl.DisplayControl.PointToClient(System.Windows.Forms.Control.MousePosition);
            _LayoutClickPointL = _LayoutControl.DisplayContext.ToLayout(_LayoutClickPointL);
            // Element that later drives Edit, Separate, the settings dialogs, Hyperlink,
            // Properties and the table commands. It may be null when the click hits nothing.
            _LayoutElementAtClickPoint = _LayoutControl.GetSelectedElementAt(_LayoutClickPointL);

            // The filter works as in ShowMapContextMenu. The dropdown handler can still change the
            // visibility of some tools afterwards.
            if (visibleToolKeys != null)
            {
                setToolsVisible(_CtxLayoutControl_Layout, visibleToolKeys);
            }

            if (hasVisibleTools(_CtxLayoutControl_Layout) == true)
            {
                _utManager_Layout.DockWithinContainer = _LayoutControl;
                _CtxLayoutControl_Layout.ShowPopup();
            }

            if (visibleToolKeys != null)
            {
                setToolsVisible(_CtxLayoutControl_Layout, null);
            }
        }

        /// <summary>
        /// Zeigt das Kartentabelle-ContextMenu an
        /// </summary>
        /// <param name="ltc">Kartentabelle</param>
        /// <param name="CtxDestColumnIndex">Der Index der Spalte, die über das ContextMenu angesprochen werden kann. Frühere Spaltenselektionen mit der Maus werden also ignoriert.</param>
        public void ShowLayerTableContextMenu(LayerTableControl ltc, int CtxDestColumnIndex)
        {
            // Stored before the popup opens because both the dropdown handler and the click
            // handler read it. A value of -1 disables Copy and Paste and the aggregation tools.
            _LayerTableCtxDestColumnIndex = CtxDestColumnIndex;
            _LayerTableControl = ltc;

            // Docks the layer table manager into the given table control.
            _utManager_LayerTable.DockWithinContainer = _LayerTableControl;
            _CtxLayerTable.ShowPopup();
        }

        #endregion ------------------------------------


        #endregion

        #region private ------------------------------------------------------------------------------------------

        #region methods ------------------------------------

        /// <summary>
        /// Builds both managers and their tools. Every tool is first registered in its manager's
        /// root Tools collection and then added to one or more popups. Caption, image and enabled
        /// state live in SharedProps, so a tool that appears in both layout popups looks and
        /// behaves the same in each. The tool keys chosen here are the strings the click handlers
        /// switch on, so a renamed key must change in both places.
        /// </summary>
        private void CreateContextMenus()
        {
            //
            // Layout --------------------------------------------------------------------
            //
            _utManager_Layout = new UltraToolbarsManager();
            // Both managers use the shared context menu style.
            _utManager_Layout.Style = GuiConstants.ContextMenuStyle;
            // Placeholder docking until ShowLayoutContextMenu or ShowMapContextMenu supplies a
            // real control.
            _utManager_Layout.DockWithinContainer = this._LayoutDockContainer;

            // Plain command tools of the element popup. Each key matches a case in
            // Handle_CtxLayout_Click.
            ButtonTool ctxLayout_Cut = new ButtonTool("Cut");
            ButtonTool ctxLayout_Copy = new ButtonTool("Copy");
            ButtonTool ctxLayout_Paste = new ButtonTool("Paste");
            ButtonTool ctxLayout_Delete = new ButtonTool("Delete");
            ButtonTool ctxLayout_Edit = new ButtonTool("Edit");
            ButtonTool ctxLayout_Separate = new ButtonTool("Separate");
            ButtonTool ctxLayout_Group = new ButtonTool("Group");
            ButtonTool ctxLayout_SortAsc = new ButtonTool("SortAsc");
            ButtonTool ctxLayout_SortDesc = new ButtonTool("SortDesc");
            ButtonTool ctxLayout_Ungroup = new ButtonTool("Ungroup");
            ButtonTool ctxLayout_Properties = new ButtonTool("Properties");

            ButtonTool ctxLayout_LegendSettings = new ButtonTool("LegendSettings");
            ButtonTool ctxLayout_ChartSettings = new ButtonTool("ChartSettings");
            ButtonTool ctxLayout_TableSettings = new ButtonTool("TableSettings");
            // A state button, so the item shows a check mark. The dropdown handler sets its
            // Checked value and ToggleTextboxAutoWrap reads it back.
            StateButtonTool ctxLayout_TextBoxAutoWrap = new StateButtonTool("TextBoxAutoWrap");
            ButtonTool ctxLayout_DeleteTableRow = new ButtonTool("DeleteTableRow");
            ButtonTool ctxLayout_InsertTableRowBefore = new ButtonTool("InsertTableRowBefore");
            ButtonTool ctxLayout_InsertTableRowAfter = new ButtonTool("InsertTableRowAfter");
            ButtonTool ctxLayout_DeleteTableColumn = new ButtonTool("DeleteTableColumn");
            ButtonTool ctxLayout_InsertTableColumnBefore = new ButtonTool("InsertTableColumnBefore");
            ButtonTool ctxLayout_InsertTableColumnAfter = new ButtonTool("InsertTableColumnAfter");
            ButtonTool ctxLayout_FormatTableCells = new ButtonTool("FormatTableCells");

            // ShowTable and CopyMapLayer are submenus with no fixed items.
            // Handle_CtxMap_BeforePopup fills them with one entry per map layer each time the map
            // popup opens.
            PopupMenuTool ctxLayout_ShowTable = new PopupMenuTool("ShowTable");
            ButtonTool ctxLayout_Hyperlink = new ButtonTool("Hyperlink");
            PopupMenuTool ctxLayout_CopyMapLayer = new PopupMenuTool("CopyMapLayer");
            ButtonTool ctxLayout_PasteMapLayer = new ButtonTool("PasteMapLayer");

            ButtonTool ctxLayout_Presentation = new ButtonTool("Presentation");
            ButtonTool ctxLayout_LayoutMode = new ButtonTool("LayoutMode");

            // The two root popups. Their keys never reach the click switch because only the tools
            // inside them are clicked.
            _CtxLayoutControl_Layout = new PopupMenuTool("ContextMenuLayout");
            _CtxLayoutControl_Map = new PopupMenuTool("ContextMenuMap");

            ((System.ComponentModel.ISupportInitialize)_utManager_Layout).BeginInit();

            ////
            //// CtxLayoutControl_LayoutData -----------------------------------------------

            _utManager_Layout.ShowFullMenusDelay = 500;
            // Root registration for the layout manager. The popups below reference these tool
            // objects, and the per-layer tools added later go into this same collection.
            _utManager_Layout.Tools.AddRange(new ToolBase[] { _CtxLayoutControl_Layout, _CtxLayoutControl_Map, ctxLayout_Cut, ctxLayout_Copy, ctxLayout_Paste, 
                                                              ctxLayout_Delete, ctxLayout_Edit, ctxLayout_Separate, ctxLayout_Group, ctxLayout_Ungroup, ctxLayout_SortAsc, ctxLayout_SortDesc, ctxLayout_TextBoxAutoWrap, ctxLayout_LegendSettings, ctxLayout_ChartSettings, ctxLayout_TableSettings,
                                                              ctxLayout_InsertTableColumnBefore, ctxLayout_InsertTableColumnAfter, ctxLayout_InsertTableRowBefore, ctxLayout_InsertTableRowAfter, ctxLayout_DeleteTableColumn, ctxLayout_DeleteTableRow, ctxLayout_FormatTableCells,
                                                              ctxLayout_Properties, ctxLayout_ShowTable, ctxLayout_CopyMapLayer, ctxLayout_PasteMapLayer, ctxLayout_Presentation, ctxLayout_LayoutMode, ctxLayout_Hyperlink});
            // The caption is an internal name; a context popup shows only its items.
            _CtxLayoutControl_Layout.SharedProps.Caption = "ContextMenuLayout";
            // Item order of the element popup. Hyperlink and Properties are shared with the map
            // popup.
            _CtxLayoutControl_Layout.Tools.AddRange(new ToolBase[] { ctxLayout_Cut, ctxLayout_Copy, ctxLayout_Paste, ctxLayout_Delete,
                                                              ctxLayout_Edit, ctxLayout_Separate, ctxLayout_Group, ctxLayout_Ungroup, ctxLayout_SortAsc, ctxLayout_SortDesc, ctxLayout_TextBoxAutoWrap, ctxLayout_LegendSettings, ctxLayout_ChartSettings, ctxLayout_TableSettings,
                                                              ctxLayout_InsertTableColumnBefore, ctxLayout_InsertTableColumnAfter, ctxLayout_InsertTableRowBefore, ctxLayout_InsertTableRowAfter, ctxLayout_DeleteTableColumn, ctxLayout_DeleteTableRow, ctxLayout_FormatTableCells, ctxLayout_Hyperlink,
                                                              ctxLayout_Properties });
            // Internal caption of the map popup.
            _CtxLayoutControl_Map.SharedProps.Caption = "ContextMenuMap";
            // Item order of the map popup.
            _CtxLayoutControl_Map.Tools.AddRange(new ToolBase[] { ctxLayout_ShowTable, ctxLayout_Presentation, ctxLayout_LayoutMode, ctxLayout_Hyperlink, ctxLayout_CopyMapLayer, ctxLayout_PasteMapLayer, ctxLayout_Properties  });


            // Captions come from the string table, and icons are set only for the common editing
            // commands.
            ctxLayout_Cut.SharedProps.Caption = GuiManager.StringTable.Get("Layout_ctxCut");
            ctxLayout_Cut.SharedProps.AppearancesSmall.Appearance.Image = IconResources.cut_16;
            ctxLayout_Cut.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(Handle_CtxLayout_Click);

            ctxLayout_Copy.SharedProps.Caption = GuiManager.StringTable.Get("Layout_ctxCopy");
            ctxLayout_Copy.SharedProps.AppearancesSmall.Appearance.Image = IconResources.copy_16;
            ctxLayout_Copy.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(Handle_CtxLayout_Click);

            ctxLayout_Paste.SharedProps.Caption = GuiManager.StringTable.Get("Layout_ctxPaste");
            ctxLayout_Paste.SharedProps.AppearancesSmall.Appearance.Image = IconResources.clipboard_paste_16;
            ctxLayout_Paste.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(Handle_CtxLayout_Click);

            ctxLayout_Delete.SharedProps.Caption = GuiManager.StringTable.Get("Layout_ctxDelete");
            ctxLayout_Delete.SharedProps.AppearancesSmall.Appearance.Image = IconResources.delete_16;
            ctxLayout_Delete.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(Handle_CtxLayout_Click);

            // Edit gets no caption here. Handle_CtxLayout_BeforePopup sets it each time, depending
            // on whether a text box, a map or something else was clicked.
            ctxLayout_Edit.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(Handle_CtxLayout_Click);

            ctxLayout_Separate.SharedProps.Caption = GuiManager.StringTable.Get("Layout_ctxSeparate");
            ctxLayout_Separate.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(Handle_CtxLayout_Click);

            ctxLayout_Group.SharedProps.Caption = GuiManager.StringTable.Get("Layout_ctxGroup");
            ctxLayout_Group.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(Handle_CtxLayout_Click);

            // Group gets an icon, like Ungroup below.
            ctxLayout_Group.SharedProps.AppearancesSmall.Appearance.Image = IconResources.group_16;

            ctxLayout_Ungroup.SharedProps.Caption = GuiManager.StringTable.Get("Layout_ctxUngroup");
            ctxLayout_Ungroup.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(Handle_CtxLayout_Click);
            ctxLayout_Ungroup.SharedProps.AppearancesSmall.Appearance.Image = global::SymeLor.GeoMarketing.Gui.IconResources.ungroup_16;

            // SortAsc and SortDesc sort the column selection of a table element on the page.
            ctxLayout_SortAsc.SharedProps.Caption = GuiManager.StringTable.Get("Layout_ctxSortAsc");
            ctxLayout_SortAsc.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(Handle_CtxLayout_Click);
            ctxLayout_SortAsc.SharedProps.AppearancesSmall.Appearance.Image = IconResources.sort_az_descending_16;

            ctxLayout_SortDesc.SharedProps.Caption = GuiManager.StringTable.Get("Layout_ctxSortDesc");
            ctxLayout_SortDesc.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(Handle_CtxLayout_Click);
            ctxLayout_SortDesc.SharedProps.AppearancesSmall.Appearance.Image = IconResources.sort_az_descending2_16;

            // The three settings tools act only on the clicked element, and only when it has the
            // matching element type.
            ctxLayout_LegendSettings.SharedProps.Caption = GuiManager.StringTable.Get("Layout_ctxLegendSettings");
            ctxLayout_LegendSettings.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(Handle_CtxLayout_Click);

            ctxLayout_ChartSettings.SharedProps.Caption = GuiManager.StringTable.Get("Layout_ctxChartSettings");
            ctxLayout_ChartSettings.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(Handle_CtxLayout_Click);

            ctxLayout_TableSettings.SharedProps.Caption = GuiManager.StringTable.Get("Layout_ctxTableSettings");
            ctxLayout_TableSettings.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(Handle_CtxLayout_Click);

            // Its click handler copies the Checked state to the selected text boxes.
            ctxLayout_TextBoxAutoWrap.SharedProps.Caption = GuiManager.StringTable.Get("Layout_ctxTextBoxAutoWrap");
            ctxLayout_TextBoxAutoWrap.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(Handle_CtxLayout_Click);

            // The row and column tools edit only static-data tables, as set in the dropdown
            // handler.
            ctxLayout_DeleteTableColumn.SharedProps.Caption = GuiManager.StringTable.Get("Layout_ctxDeleteTableColumn");
            ctxLayout_DeleteTableColumn.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(Handle_CtxLayout_Click);

            ctxLayout_DeleteTableRow.SharedProps.Caption = GuiManager.StringTable.Get("Layout_ctxDeleteTableRow");
            ctxLayout_DeleteTableRow.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(Handle_CtxLayout_Click);

            ctxLayout_InsertTableColumnBefore.SharedProps.Caption = GuiManager.StringTable.Get("Layout_ctxInsertTableColumnBefore");
            ctxLayout_InsertTableColumnBefore.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(Handle_CtxLayout_Click);

            ctxLayout_InsertTableColumnAfter.SharedProps.Caption = GuiManager.StringTable.Get("Layout_ctxInsertTableColumnAfter");
            ctxLayout_InsertTableColumnAfter.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(Handle_CtxLayout_Click);

            ctxLayout_InsertTableRowBefore.SharedProps.Caption = GuiManager.StringTable.Get("Layout_ctxInsertTableRowBefore");
            ctxLayout_InsertTableRowBefore.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(Handle_CtxLayout_Click);

            ctxLayout_InsertTableRowAfter.SharedProps.Caption = GuiManager.StringTable.Get("Layout_ctxInsertTableRowAfter");
            ctxLayout_InsertTableRowAfter.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(Handle_CtxLayout_Click);

            ctxLayout_FormatTableCells.SharedProps.Caption = GuiManager.StringTable.Get("Layout_ctxFormatTableCells");
            ctxLayout_FormatTableCells.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(Handle_CtxLayout_Click);

            // The ShowTable submenu has a click handler too. Its key equals the prefix exactly, so
            // the handler's prefix branch does not take it.
            ctxLayout_ShowTable.SharedProps.Caption = GuiManager.StringTable.Get("Layout_ctxShowTable");
            ctxLayout_ShowTable.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(Handle_CtxLayout_Click);

            ctxLayout_Presentation.SharedProps.Caption = GuiManager.StringTable.Get("Layout_ctxPresentation");
            ctxLayout_Presentation.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(Handle_CtxLayout_Click);

            ctxLayout_LayoutMode.SharedProps.Caption = GuiManager.StringTable.Get("Layout_ctxLayoutMode");
            ctxLayout_LayoutMode.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(Handle_CtxLayout_Click);

            // Hyperlink sits in both popups, and the two dropdown handlers set its state in
            // different ways.
            ctxLayout_Hyperlink.SharedProps.Caption = GuiManager.StringTable.Get("Layout_ctxHyperlink");
            ctxLayout_Hyperlink.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(Handle_CtxLayout_Click);

            // The layer copy submenu and the paste command for map layers.
            ctxLayout_CopyMapLayer.SharedProps.Caption = GuiManager.StringTable.Get("Layout_ctxCopyLayer");
            ctxLayout_CopyMapLayer.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(Handle_CtxLayout_Click);
            ctxLayout_PasteMapLayer.SharedProps.Caption = GuiManager.StringTable.Get("Layout_ctxPasteLayer");
            ctxLayout_PasteMapLayer.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(Handle_CtxLayout_Click);

            // Properties sits in both popups. Each dropdown handler resets its enabled state,
            // because the two popups share it.
            ctxLayout_Properties.SharedProps.Caption = GuiManager.StringTable.Get("Layout_ctxProperties");
            ctxLayout_Properties.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(Handle_CtxLayout_Click);

            // Starts new item groups in the map popup, so a separator is drawn above the layer
            // copy items and above Properties.
            _CtxLayoutControl_Map.Tools["CopyMapLayer"].InstanceProps.IsFirstInGroup = true;
            _CtxLayoutControl_Map.Tools["Properties"].InstanceProps.IsFirstInGroup = true;

            // Each popup has its own dropdown handler. Only the map popup needs a closeup handler,
            // to restore the tooltips it switched off.
            _CtxLayoutControl_Layout.BeforeToolDropdown += new BeforeToolDropdownEventHandler(Handle_CtxLayout_BeforePopup);
            _CtxLayoutControl_Map.BeforeToolDropdown += new BeforeToolDropdownEventHandler(Handle_CtxMap_BeforePopup);
            _CtxLayoutControl_Map.AfterToolCloseup += new ToolDropdownEventHandler(Handle_CtxMap_AfterToolCloseup);

            ((System.ComponentModel.ISupportInitialize)_utManager_Layout).EndInit();

            ////
            //// CtxLayerTable ------------------------------------------------------

            _utManager_LayerTable = new UltraToolbarsManager();
            // The second manager, for layer tables, uses the same style and a placeholder dock of
            // its own.
            _utManager_LayerTable.Style = GuiConstants.ContextMenuStyle;
            _utManager_LayerTable.DockWithinContainer = this._LayerTableDockContainer;

            // Keys here are matched by Handle_CtxLayerTable_Click. Sort is a submenu holding
            // SortUp, SortDown and SortMultiple.
            ButtonTool ctxLayerTable_Copy = new ButtonTool("Copy");
            ButtonTool ctxLayerTable_Paste = new ButtonTool("Paste");
            ButtonTool ctxLayerTable_NewColumn = new ButtonTool("NewColumn");
            ButtonTool ctxLayerTable_ShowHideColumns = new ButtonTool("ShowHideColumns");
            ButtonTool ctxLayerTable_SetColumnOrder = new ButtonTool("SetColumnOrder");
            ButtonTool ctxLayerTable_FillUp = new ButtonTool("FillUp");
            ButtonTool ctxLayerTable_CreateIDs = new ButtonTool("CreateIDs");
            ButtonTool ctxLayerTable_DeleteColumns = new ButtonTool("DeleteColumns");
            PopupMenuTool ctxLayerTable_Sort = new PopupMenuTool("Sort");
            ButtonTool ctxLayerTable_SortUp = new ButtonTool("SortUp");
            ButtonTool ctxLayerTable_SortDown = new ButtonTool("SortDown");
            ButtonTool ctxLayerTable_SortMultiple = new ButtonTool("SortMultiple");
            ButtonTool ctxLayerTable_Properties = new ButtonTool("Properties");
            ButtonTool ctxLayerTable_AdjustColumnWidth = new ButtonTool("AdjustColumnWidth");
            ButtonTool ctxLayerTable_FindDuplicates = new ButtonTool("FindDuplicates");
            ButtonTool ctxLayerTable_CreateCountCols = new ButtonTool("CreateCountCols");

            // These stay null unless the "District" feature is supported. Every later use of them
            // sits behind the same feature check.
            ButtonTool ctxLayerTable_NewAggregation = null;
            ButtonTool ctxLayerTable_ActivateAggregation = null;
            ButtonTool ctxLayerTable_DuplicateActiveAggregation = null;
            ButtonTool ctxLayerTable_CreateTerritoryFromColumn = null; 

            // Creates the four aggregation and territory tools only when the feature is available.
            if (FeatureManager.SupportsFeature("District"))
            {
                ctxLayerTable_NewAggregation = new ButtonTool("NewAggregation");
                ctxLayerTable_ActivateAggregation = new ButtonTool("ActivateAggregation");
                ctxLayerTable_DuplicateActiveAggregation = new ButtonTool("DuplicateActiveAggregation");
                ctxLayerTable_CreateTerritoryFromColumn = new ButtonTool("CreateTerritoryFromColumn");
            }

            // Root popup of the layer table.
            _CtxLayerTable = new PopupMenuTool("ContextMenuLayerTable");

            ((System.ComponentModel.ISupportInitialize)_utManager_LayerTable).BeginInit();

            ////
            //// CtxLayoutCtrlLayerTable -----------------------------------------------

            _utManager_LayerTable.ShowFullMenusDelay = 500;
            // Root registration of every layer table tool, including the three sort entries that
            // appear only inside the Sort submenu.
            _utManager_LayerTable.Tools.AddRange(new ToolBase[] { 
                _CtxLayerTable, ctxLayerTable_Copy, ctxLayerTable_Paste, ctxLayerTable_NewColumn, ctxLayerTable_DeleteColumns, ctxLayerTable_Sort, ctxLayerTable_SortUp, ctxLayerTable_SortDown, ctxLayerTable_SortMultiple, ctxLayerTable_Properties, 
                ctxLayerTable_ShowHideColumns, ctxLayerTable_SetColumnOrder, ctxLayerTable_FillUp, ctxLayerTable_CreateIDs , ctxLayerTable_AdjustColumnWidth,
                ctxLayerTable_FindDuplicates, ctxLayerTable_CreateCountCols});

            // The feature tools are registered only when they were created.
            if(FeatureManager.SupportsFeature("District"))
            {
                _utManager_LayerTable.Tools.AddRange(new ToolBase[] { 
                    ctxLayerTable_NewAggregation, ctxLayerTable_ActivateAggregation, ctxLayerTable_DuplicateActiveAggregation, ctxLayerTable_CreateTerritoryFromColumn  });
            }

            // Adds the sort entries by key, which works because those keys were registered in the
            // root collection above.
            ctxLayerTable_Sort.Tools.AddTool("SortUp");
            ctxLayerTable_Sort.Tools.AddTool("SortDown");
            ctxLayerTable_Sort.Tools.AddTool("SortMultiple");

            _CtxLayerTable.SharedProps.Caption = "ContextMenuLayerTable";
            // Item order of the layer table popup. Copy and Paste come after the column commands.
            _CtxLayerTable.Tools.AddRange(new ToolBase[] {ctxLayerTable_NewColumn, ctxLayerTable_DeleteColumns, ctxLayerTable_Sort, 
                ctxLayerTable_ShowHideColumns, ctxLayerTable_SetColumnOrder, ctxLayerTable_FillUp, ctxLayerTable_CreateIDs , 
                ctxLayerTable_AdjustColumnWidth, ctxLayerTable_FindDuplicates, ctxLayerTable_CreateCountCols, ctxLayerTable_Copy, 
                ctxLayerTable_Paste, ctxLayerTable_Properties
                });

            // The feature tools go at the end of the popup.
            if(FeatureManager.SupportsFeature("District"))
            {
                _CtxLayerTable.Tools.AddRange(new ToolBase[] {
                    ctxLayerTable_NewAggregation, ctxLayerTable_ActivateAggregation, 
                    ctxLayerTable_DuplicateActiveAggregation, ctxLayerTable_CreateTerritoryFromColumn});
            }

            // Captions and icons for the layer table tools, all routed to
            // Handle_CtxLayerTable_Click.
            ctxLayerTable_Copy.SharedProps.Caption = GuiManager.StringTable.Get("LayerTable_ctxCopy");
            ctxLayerTable_Copy.SharedProps.AppearancesSmall.Appearance.Image = IconResources.copy_16;
            ctxLayerTable_Copy.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(Handle_CtxLayerTable_Click);

            ctxLayerTable_Paste.SharedProps.Caption = GuiManager.StringTable.Get("LayerTable_ctxPaste");
            ctxLayerTable_Paste.SharedProps.AppearancesSmall.Appearance.Image = IconResources.clipboard_paste_16;
            ctxLayerTable_Paste.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(Handle_CtxLayerTable_Click);

            ctxLayerTable_NewColumn.SharedProps.Caption = GuiManager.StringTable.Get("LayerTable_ctxNewColumn");
            ctxLayerTable_NewColumn.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(Handle_CtxLayerTable_Click);

            ctxLayerTable_DeleteColumns.SharedProps.Caption = GuiManager.StringTable.Get("LayerTable_ctxDeleteColumns");
            ctxLayerTable_DeleteColumns.SharedProps.AppearancesSmall.Appearance.Image = IconResources.delete_16;
            ctxLayerTable_DeleteColumns.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(Handle_CtxLayerTable_Click);

            ctxLayerTable_ShowHideColumns.SharedProps.Caption = GuiManager.StringTable.Get("LayerTable_ctxShowHideColumns");
            ctxLayerTable_ShowHideColumns.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(Handle_CtxLayerTable_Click);

            // The SetColumnOrder tool takes its caption from the structure text, and its click
            // opens the table structure dialog.
            ctxLayerTable_SetColumnOrder.SharedProps.Caption = GuiManager.StringTable.Get("LayerTable_CtxMnu_Structure");
            ctxLayerTable_SetColumnOrder.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(Handle_CtxLayerTable_Click);

            // Sort is a submenu, and its subitems have handlers of their own.
            ctxLayerTable_Sort.SharedProps.Caption = GuiManager.StringTable.Get("LayerTable_ctxSort");
            ctxLayerTable_Sort.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(Handle_CtxLayerTable_Click);

            ctxLayerTable_SortUp.SharedProps.Caption = GuiManager.StringTable.Get("LayerTable_ctxSortUp");
            ctxLayerTable_SortUp.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(Handle_CtxLayerTable_Click);

            ctxLayerTable_SortDown.SharedProps.Caption = GuiManager.StringTable.Get("LayerTable_ctxSortDown");
            ctxLayerTable_SortDown.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(Handle_CtxLayerTable_Click);

            ctxLayerTable_SortMultiple.SharedProps.Caption = GuiManager.StringTable.Get("LayerTable_ctxSortMultiple");
            ctxLayerTable_SortMultiple.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(Handle_CtxLayerTable_Click);

            ctxLayerTable_Properties.SharedProps.Caption = GuiManager.StringTable.Get("LayerTable_CtxMnu_Properties");
            ctxLayerTable_Properties.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(Handle_CtxLayerTable_Click);
            ctxLayerTable_FillUp.SharedProps.Caption = GuiManager.StringTable.Get("LayerTable_ctxFillUp");
            ctxLayerTable_FillUp.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(Handle_CtxLayerTable_Click);

            ctxLayerTable_CreateIDs.SharedProps.Caption = GuiManager.StringTable.Get("LayerTable_ctxCreateIDs");
            ctxLayerTable_CreateIDs.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(Handle_CtxLayerTable_Click);

            ctxLayerTable_AdjustColumnWidth.SharedProps.Caption = GuiManager.StringTable.Get("LayerTable_ctxAdjustColWidth");
            ctxLayerTable_AdjustColumnWidth.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(Handle_CtxLayerTable_Click);

            ctxLayerTable_FindDuplicates.SharedProps.Caption = GuiManager.StringTable.Get("LayerTable_ctxFindDuplicates");
            ctxLayerTable_FindDuplicates.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(Handle_CtxLayerTable_Click);

            ctxLayerTable_CreateCountCols.SharedProps.Caption = GuiManager.StringTable.Get("LayerTable_ctxCreateCountCols");
            ctxLayerTable_CreateCountCols.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(Handle_CtxLayerTable_Click);

            if(FeatureManager.SupportsFeature("District"))
            {
                // The aggregation tools use string table entries shared with the project explorer
                // texts.
                ctxLayerTable_NewAggregation.SharedProps.Caption = GuiManager.StringTable.Get("PrjExpl_ctxNewAggregation");
                ctxLayerTable_NewAggregation.ToolClick += new ToolClickEventHandler(Handle_CtxLayerTable_Click);
                ctxLayerTable_ActivateAggregation.SharedProps.Caption = GuiManager.StringTable.Get("PrjExpl_ctxActivateAggregation");
                ctxLayerTable_ActivateAggregation.ToolClick += new ToolClickEventHandler(Handle_CtxLayerTable_Click);
                ctxLayerTable_DuplicateActiveAggregation.SharedProps.Caption = GuiManager.StringTable.Get("PrjExpl_ctxDuplicateAggregation");
                ctxLayerTable_DuplicateActiveAggregation.ToolClick += new ToolClickEventHandler(Handle_CtxLayerTable_Click);
                ctxLayerTable_CreateTerritoryFromColumn.SharedProps.Caption = GuiManager.StringTable.Get("LayerTable_ctxCreateTerritoryFromColumn");
                ctxLayerTable_CreateTerritoryFromColumn.ToolClick += new ToolClickEventHandler(Handle_CtxLayerTable_Click);
            }


            // Separators above the delete group, the clipboard group and Properties.
            _CtxLayerTable.Tools["DeleteColumns"].InstanceProps.IsFirstInGroup = true;
            _CtxLayerTable.Tools["Copy"].InstanceProps.IsFirstInGroup = true;
            _CtxLayerTable.Tools["Properties"].InstanceProps.IsFirstInGroup = true;
            // The separator above the aggregation group exists only with the feature, because the
            // tool does not exist without it.
            if (FeatureManager.SupportsFeature("District"))
            {
                _CtxLayerTable.Tools["NewAggregation"].InstanceProps.IsFirstInGroup = true;
            }

            // The enabled states are worked out anew each time the layer table popup opens.
            _CtxLayerTable.BeforeToolDropdown += new BeforeToolDropdownEventHandler(Handle_CtxLayerTable_BeforePopup);

            ((System.ComponentModel.ISupportInitialize)_utManager_LayerTable).EndInit();
        }

        /// <summary>
        /// Lets a plugin override a tool's built-in enable rule. The controller is chosen by popup:
        /// either layout popup uses the layout controller, and the table popup uses the table
        /// controller. An explicit enable is checked before an explicit disable, and either one is
        /// applied to SharedProps.Enabled and returns true. The method returns false when neither
        /// applies or the popup is unknown, and the caller then uses its own rule.
        /// </summary>
        private bool IsToolEnabledStateDefinedByPlugin(PopupMenuTool pmt, string toolKey)
        {
            IntrinsicMenuController imc = null;
            if(pmt.Equals(_CtxLayoutControl_Layout) || pmt.Equals(_CtxLayoutControl_Map))
            {
                imc = _IntrinsicMenuController_Layout;
            }
            else if(pmt.Equals(_CtxLayerTable))
            {
                imc = _IntrinsicMenuController_LayerTable;
            }
            if(imc != null && imc.IsToolEnabled(toolKey))
            {
                 pmt.Tools[toolKey].SharedProps.Enabled = true;
                 return true;
            }
            else if (imc != null && imc.IsToolDisabled(toolKey))
            {
                pmt.Tools[toolKey].SharedProps.Enabled = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true when a plugin handled the click, and the caller then skips the built-in
        /// action.
        /// </summary>
        private bool RaiseLayoutToolClickForPlugins(string toolKey, object[] args)
        {
            return _IntrinsicMenuController_Layout.Raise_ToolClick(toolKey, args);
        }
        /// <summary>
        /// Same for the layer table. A true result also leaves the target column index set.
        /// </summary>
        private bool RaiseLayerTableToolClickForPlugins(string toolKey, object[] args)
        {
            return _IntrinsicMenuController_LayerTable.Raise_ToolClick(toolKey, args);
        }

        /// <summary>
        /// Runs an ordered series of clipboard tests for the Paste item, and the first match
        /// returns true. Pasting may come from a table layer format, the custom layout element
        /// format, file or link formats, an old-style EMF, a copied map layer, an image, copied
        /// layer data, text or a device-independent bitmap.
        /// </summary>
        private bool CanPasteLayoutElement()
        {
            // Table layer clipboard data is checked first.
            if(ClipboardHelper.IsClipboardFormatAvailable(true, SymeLor.GeoMarketing.Shared.LayerType.Table))
            {
                return true;
            }
            List<string> formatNames = new List<string>();

            // Format names are gathered only when the data object is a COM IDataObject. Otherwise
            // the list stays empty and every format-name test below fails.
            if (Clipboard.GetDataObject() is System.Runtime.InteropServices.ComTypes.IDataObject)
                formatNames.AddRange(Clipboard.GetDataObject().GetFormats());

            // Data in the custom layout element format, read as a byte array. Any non-null payload
            // counts as pasteable.
            byte[] layoutElemData = (byte[])Clipboard.GetData("RegioGraphX_LayoutElements");
            if(layoutElemData != null)
            {
                return true;
            }

            // File, link and embed formats count only when no bitmap comes with them, so that
            // mixed content is left to the image tests.
            if (formatNames.Contains("SymbolicLink") || formatNames.Contains("Embed Source") || formatNames.Contains("FileDrop"))
            {
                if (!formatNames.Contains("DeviceIndependentBitmap"))
                {
                    return true;
                }
            }


            if (ClipboardHelper.IsOldEmfAvailable())
            {
                return true;
            }

            // A map layer copied inside the application is kept in a static field of
            // LayoutControl, not on the clipboard.
            if (LayoutControl.COPIED_MAPLAYER_DATA != null)
            {
                return true;
            }

            if (Clipboard.ContainsImage())
            {
                return true;
            }

            if (formatNames.Contains("RgCopiedLayerData"))
            {
                return true;
            }

            if (Clipboard.ContainsText())
            {
                return true;
            }

            if(Clipboard.ContainsData(DataFormats.Dib))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// True only when something is selected and every selected key on the active page resolves
        /// to an element of the given type. For example, two legends give true, while a legend and
        /// a chart give false. An empty selection or a missing control gives false.
        /// </summary>
        private bool OnlyEqualElementTypesSelected(RgLayoutElementType type)
        {
            if (_LayoutControl != null)
            {
                if (_LayoutControl.SelectedObjectKeys.Count == 0)
                {
                    return false;
                }

                for (int n = 0; n < _LayoutControl.SelectedObjectKeys.Count; n++)
                {
                    if (_LayoutControl.ActivePage.SearchElement(_LayoutControl.SelectedObjectKeys[n]).Type != type)
                        return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// True only for a single selected table element whose data source mode is static data.
        /// Each delete flag also needs more than one row or column: with rowDeleteWanted a one-row
        /// table gives false, so its last row cannot be offered for deletion. Tables bound to other
        /// sources always give false.
        /// </summary>
        private bool IsStaticTableSelected(bool rowDeleteWanted, bool columnDeleteWanted)
        {
            if (_LayoutControl != null && _LayoutControl.SelectedObjectKeys.Count == 1 &&
                _LayoutControl.ActivePage.SearchElement(_LayoutControl.SelectedObjectKeys[0]).Type == RgLayoutElementType.Table)
            {
                LayoutElement le = _LayoutControl.ActivePage.SearchElement(_LayoutControl.SelectedObjectKeys[0]);
                if (((TableElement)le).DataSourceMode == TableDataSourceMode.StaticData)
                {
                    if (rowDeleteWanted == true && ((TableElement)le).GetRowCount() <= 1)
                        return false;

                    if (columnDeleteWanted == true && ((TableElement)le).ColumnCount <= 1)
                        return false;
                    
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Picks the hyperlink source from the menu that was opened. With no active map, the source
        /// is the clicked page element. On a button work layer, it is the element behind the
        /// clicked object. Otherwise it is the column value the map dropdown handler stored in the
        /// tool's Tag. Empty or null links start nothing.
        /// </summary>
        private void StartHyperlink()
        {
            // prüfen um welches Element es sich handelt:
            if (_LayoutControl.ActiveMap == null)
            {
                if (_LayoutElementAtClickPoint != null && _LayoutElementAtClickPoint.Hyperlink != null && _LayoutElementAtClickPoint.Hyperlink != "")
                {
                    _GuiManager.StartHyperlink(_LayoutElementAtClickPoint.Hyperlink);
                }
            }
            else if (_LayoutControl.ActiveMap.WorkLayer != null && _LayoutControl.ActiveMap.WorkLayer.Layer.Type == LayerType.GrButtonLayer && _LayerObjectKeyAtClickPoint != -1)
            {
                // The layer needs the object index, not the key, to fetch the layout element
                // behind a button object.
                int objnr = _LayoutControl.ActiveMap.WorkLayer.Layer.GetObjectIndex(_LayerObjectKeyAtClickPoint);
                LayoutElement le = _LayoutControl.ActiveMap.WorkLayer.Layer.GetObjectLayerElement(objnr);
                if (le != null && le.Hyperlink != null && le.Hyperlink != "")
                {
                    _GuiManager.StartHyperlink(le.Hyperlink);
                }
            }
            else if (_CtxLayoutControl_Map.Tools["Hyperlink"].Tag != null)
            {
                // The Tag is cleared after use so that a later click cannot start the same link
                // again.
                _GuiManager.StartHyperlink((string)_CtxLayoutControl_Map.Tools["Hyperlink"].Tag);

                _CtxLayoutControl_Map.Tools["Hyperlink"].Tag = null;
            }
            
        }

        /// <summary>
        /// Opens the presentation panel on the tab that fits the click. The two blocks are
        /// independent: when both conditions hold, the map-layer tab is selected last.
        /// </summary>
        private void ShowProperties()
        {
            if (_LayoutElementAtClickPoint != null)
            {
                // Eigenschaften für Legende, Chart, Tabelle, Textbox, Map ...
                _GuiManager.MainForm.SetDockableComponentVisible(DockableComponent.Presentation, true);
                // The cast to the concrete presentations control is needed for
                // SetActiveSettingsPath.
                SymeLor.GeoMarketing.Gui.Presentations.PresentationsControl_v13 pc = (SymeLor.GeoMarketing.Gui.Presentations.PresentationsControl_v13)_GuiManager.MainForm.PresentationsControl;
                pc.SetActiveSettingsPath(Gui.Presentations.OtherSettingsTabPath.Object);
            }

            if (_LayoutControl.ActiveMap != null && _LayoutControl.ActiveMap.WorkLayer != null)
            {
                // In full-screen mode the properties open through the full-screen manager instead
                // of the docked panel.
                if (FullScreenManager.IsFullScreenActive)
                {
                    FullScreenManager.ShowProperties();
                }
                else
                {
                    // Eigenschaften für Werkebene
                    _GuiManager.MainForm.SetDockableComponentVisible(DockableComponent.Presentation, true);
                    SymeLor.GeoMarketing.Gui.Presentations.PresentationsControl_v13 pc = (SymeLor.GeoMarketing.Gui.Presentations.PresentationsControl_v13)_GuiManager.MainForm.PresentationsControl;

                    pc.SetActiveSettingsPath(Gui.Presentations.OtherSettingsTabPath.MapLayer);
                }
            }
        }

        /// <summary>
        /// Selected table columns take priority. Only when none are selected and the stored index
        /// is valid is the clicked column used alone. For example, with no selection and a valid
        /// index of 3, the result is just column 3, and an invalid index gives an empty array.
        /// </summary>
        private Column[] GetContextMenuDestColumns()
        {
            SymeLor.GeoMarketing.Api.Column[] cols = _LayerTableControl.GetSelectedColumns();
            if (cols.Length == 0 && _LayerTableControl.IsValidColumn(_LayerTableCtxDestColumnIndex))
            {
                cols = new Column[] { _LayerTableControl.Layer.Columns[_LayerTableCtxDestColumnIndex] };
            }

            return cols;
        }

        /// <summary>
        /// Does nothing unless the clicked element is a legend. The same rule of acting only on the
        /// matching clicked type holds for the table and chart helpers below.
        /// </summary>
        private void ShowLegendSettings()
        {
            if (_LayoutElementAtClickPoint != null && _LayoutElementAtClickPoint is MapLegendElement)
            {
                _GuiManager.ShowLegendSettings((MapLegendElement)_LayoutElementAtClickPoint);
            }
        }


        private void ShowTableSettings()
        {
            if (_LayoutElementAtClickPoint != null && _LayoutElementAtClickPoint is TableElement)
            {
                _GuiManager.ShowTableSettings((TableElement)_LayoutElementAtClickPoint);
            }
        }

        /// <summary>
        /// The click point lets the GUI manager find which row of the table was clicked.
        /// </summary>
        private void DeleteTableRow()
        {
            if (_LayoutElementAtClickPoint != null && _LayoutElementAtClickPoint is TableElement)
            {
                _GuiManager.DeleteTableRow((TableElement)_LayoutElementAtClickPoint, _LayoutClickPointL);
            }
        }

        private void DeleteTableColumn()
        {
            if (_LayoutElementAtClickPoint != null && _LayoutElementAtClickPoint is TableElement)
            {
                _GuiManager.DeleteTableColumn((TableElement)_LayoutElementAtClickPoint, _LayoutClickPointL);
            }
        }

        /// <summary>
        /// The after flag puts the new row below the clicked row rather than above it.
        /// </summary>
        private void InsertTableRow(bool after)
        {
            if (_LayoutElementAtClickPoint != null && _LayoutElementAtClickPoint is TableElement)
            {
                _GuiManager.InsertTableRow((TableElement)_LayoutElementAtClickPoint, _LayoutClickPointL, after);
            }
        }

        /// <summary>
        /// The after flag puts the new column right of the clicked column rather than left of it.
        /// </summary>
        private void InsertTableColumn(bool after)
        {
            if (_LayoutElementAtClickPoint != null && _LayoutElementAtClickPoint is TableElement)
            {
                _GuiManager.InsertTableColumn((TableElement)_LayoutElementAtClickPoint, _LayoutClickPointL, after);
            }
        }

        /// <summary>
        /// The table type is checked, but the clicked element is not passed on.
        /// </summary>
        private void FormatTableCells()
        {
            if (_LayoutElementAtClickPoint != null && _LayoutElementAtClickPoint is TableElement)
            {
                _GuiManager.FormatTableCells();
            }
        }
        
        private void ShowChartSettings()
        {
            if (_LayoutElementAtClickPoint != null && _LayoutElementAtClickPoint is ChartElement)
            {
                _GuiManager.ShowChartSettings((ChartElement)_LayoutElementAtClickPoint);
            }
        }

        /// <summary>
        /// Zeigt die Tools aus toolKeys im PopupMenuTool pmTool an, wenn toolKeys null ist, 
        /// wird allen Tools die Sichtbarkeit wieder gewährt.
        /// </summary>
        /// <param name="pmTool"></param>
        /// <param name="toolKeys"></param>
        private void setToolsVisible(PopupMenuTool pmTool, string[] toolKeys)
        {
            // A null list restores every tool, which the Show methods do once the filtered popup
            // has been shown.
            if (toolKeys == null)
            {
                foreach (ToolBase tool in pmTool.Tools)
                {
                    tool.SharedProps.Visible = true;
                }
            }
            else
            {
                foreach (ToolBase tool in pmTool.Tools)
                {
                    // Keys must match exactly, case included, because Array.IndexOf uses string
                    // equality. Every tool not listed is hidden.
                    if (Array.IndexOf(toolKeys, tool.Key) != -1)
                    {
                        tool.SharedProps.Visible = true;
                    }
                    else
                    {
                        tool.SharedProps.Visible = false;
                    }
                }
            }

        }

        /// <summary>
        /// Returns false for a popup with no tools or with every tool hidden.
        /// </summary>
        private bool hasVisibleTools(PopupMenuTool pmTool)
        {
            foreach (ToolBase tool in pmTool.Tools)
            {
                if (tool.SharedProps.Visible) return true;
            }
            return false;
        }

        /// <summary>
        /// Gives a column only when exactly one target column exists. Two selected columns or none
        /// give null.
        /// </summary>
        private Column GetFirstContextMenuDestColumn()
        {
            SymeLor.GeoMarketing.Api.Column[] cols = GetContextMenuDestColumns();
            return (cols != null && cols.Length == 1) ? cols[0] : null;
        }

        #endregion ---------------------------------

        #region event handlers -----------------------

        /// <summary>
        /// Sets the element popup's states from the clicked element and the current selection,
        /// always asking the plugin controller before each built-in rule. For example, two selected
        /// elements enable Group and disable Properties, and a single selected legend shows
        /// Separate and LegendSettings.
        /// </summary>
        private void Handle_CtxLayout_BeforePopup(object sender, BeforeToolDropdownEventArgs e)
        {
            bool hasTextbox = _LayoutElementAtClickPoint != null && _LayoutElementAtClickPoint.Type == RgLayoutElementType.TextBox;
            // True only for a clicked text box that already wraps automatically. It becomes the
            // check mark of the wrap item.
            bool isTextbox = _LayoutElementAtClickPoint != null && _LayoutElementAtClickPoint.Type == RgLayoutElementType.TextBox && ((TextElement)_LayoutElementAtClickPoint).AutoWrap;
            bool hasMap = _LayoutElementAtClickPoint != null && _LayoutElementAtClickPoint.Type == RgLayoutElementType.Map;
            bool hasHyperLink = _LayoutElementAtClickPoint != null && _LayoutElementAtClickPoint.Hyperlink != null && _LayoutElementAtClickPoint.Hyperlink != "";
            // A single selection whose clicked element is a group. Properties is disabled in that
            // case.
            bool oneButtonOnly = _LayoutElementAtClickPoint != null && _LayoutControl.SelectedObjectKeys.Count == 1 && _LayoutElementAtClickPoint.Type == RgLayoutElementType.GroupedElements;

            if (IsToolEnabledStateDefinedByPlugin(_CtxLayoutControl_Layout, "Cut") == false)
                _CtxLayoutControl_Layout.Tools["Cut"].SharedProps.Enabled = _LayoutControl.SelectedObjectKeys.Count > 0;

            if (IsToolEnabledStateDefinedByPlugin(_CtxLayoutControl_Layout, "Copy") == false)
                _CtxLayoutControl_Layout.Tools["Copy"].SharedProps.Enabled = _LayoutControl.SelectedObjectKeys.Count > 0;

            // The clipboard is checked each time the popup opens, so Paste follows the current
            // clipboard contents.
            if (IsToolEnabledStateDefinedByPlugin(_CtxLayoutControl_Layout, "Paste") == false)
                _CtxLayoutControl_Layout.Tools["Paste"].SharedProps.Enabled = CanPasteLayoutElement();

            if (IsToolEnabledStateDefinedByPlugin(_CtxLayoutControl_Layout, "Delete") == false)
                _CtxLayoutControl_Layout.Tools["Delete"].SharedProps.Enabled = _LayoutControl.SelectedObjectKeys.Count > 0;

            // Edit works only on text boxes and maps, and its caption changes with it further
            // down.
            if (IsToolEnabledStateDefinedByPlugin(_CtxLayoutControl_Layout, "Edit") == false)
                _CtxLayoutControl_Layout.Tools["Edit"].SharedProps.Enabled = hasTextbox | hasMap;

            if (IsToolEnabledStateDefinedByPlugin(_CtxLayoutControl_Layout, "Separate") == false)
                _CtxLayoutControl_Layout.Tools["Separate"].SharedProps.Visible = OnlyEqualElementTypesSelected(RgLayoutElementType.Legend);

            // Grouping needs at least two selected elements.
            if (IsToolEnabledStateDefinedByPlugin(_CtxLayoutControl_Layout, "Group") == false)
                _CtxLayoutControl_Layout.Tools["Group"].SharedProps.Enabled = _LayoutControl.SelectedObjectKeys.Count > 1;

            if (IsToolEnabledStateDefinedByPlugin(_CtxLayoutControl_Layout, "Ungroup") == false)
                _CtxLayoutControl_Layout.Tools["Ungroup"].SharedProps.Enabled = OnlyEqualElementTypesSelected(RgLayoutElementType.GroupedElements);

            // Sorting needs a single table element with a column selected inside it.
            if (IsToolEnabledStateDefinedByPlugin(_CtxLayoutControl_Layout, "SortAsc") == false)
                _CtxLayoutControl_Layout.Tools["SortAsc"].SharedProps.Enabled = this.LayoutTableSelected();

            if (IsToolEnabledStateDefinedByPlugin(_CtxLayoutControl_Layout, "SortDesc") == false)
                _CtxLayoutControl_Layout.Tools["SortDesc"].SharedProps.Enabled = this.LayoutTableSelected();

            if (IsToolEnabledStateDefinedByPlugin(_CtxLayoutControl_Layout, "Properties") == false)
                _CtxLayoutControl_Layout.Tools["Properties"].SharedProps.Enabled = _LayoutControl.SelectedObjectKeys.Count == 1 && !oneButtonOnly;

            // Enabled only when the clicked element carries a non-empty hyperlink.
            if (IsToolEnabledStateDefinedByPlugin(_CtxLayoutControl_Layout, "Hyperlink") == false)
                _CtxLayoutControl_Layout.Tools["Hyperlink"].SharedProps.Enabled = hasHyperLink;

            // The settings items and the wrap item are shown or hidden rather than greyed out,
            // depending on the type of the whole selection.
            if (IsToolEnabledStateDefinedByPlugin(_CtxLayoutControl_Layout, "LegendSettings") == false)
                _CtxLayoutControl_Layout.Tools["LegendSettings"].SharedProps.Visible = OnlyEqualElementTypesSelected(RgLayoutElementType.Legend);

            if (IsToolEnabledStateDefinedByPlugin(_CtxLayoutControl_Layout, "ChartSettings") == false)
                _CtxLayoutControl_Layout.Tools["ChartSettings"].SharedProps.Visible = OnlyEqualElementTypesSelected(RgLayoutElementType.Chart);

            if (IsToolEnabledStateDefinedByPlugin(_CtxLayoutControl_Layout, "TableSettings") == false)
                _CtxLayoutControl_Layout.Tools["TableSettings"].SharedProps.Visible = OnlyEqualElementTypesSelected(RgLayoutElementType.Table);

            if (IsToolEnabledStateDefinedByPlugin(_CtxLayoutControl_Layout, "TextBoxAutoWrap") == false)
                _CtxLayoutControl_Layout.Tools["TextBoxAutoWrap"].SharedProps.Visible = OnlyEqualElementTypesSelected(RgLayoutElementType.TextBox);

            // Insert items appear for any static table. Delete items need more than one column or
            // row, as checked in IsStaticTableSelected.
            if (IsToolEnabledStateDefinedByPlugin(_CtxLayoutControl_Layout, "InsertTableColumnBefore") == false)
                _CtxLayoutControl_Layout.Tools["InsertTableColumnBefore"].SharedProps.Visible = IsStaticTableSelected(false, false);

            if (IsToolEnabledStateDefinedByPlugin(_CtxLayoutControl_Layout, "InsertTableColumnAfter") == false)
                _CtxLayoutControl_Layout.Tools["InsertTableColumnAfter"].SharedProps.Visible = IsStaticTableSelected(false, false);

            if (IsToolEnabledStateDefinedByPlugin(_CtxLayoutControl_Layout, "InsertTableRowBefore") == false)
                _CtxLayoutControl_Layout.Tools["InsertTableRowBefore"].SharedProps.Visible = IsStaticTableSelected(false, false);

            if (IsToolEnabledStateDefinedByPlugin(_CtxLayoutControl_Layout, "InsertTableRowAfter") == false)
                _CtxLayoutControl_Layout.Tools["InsertTableRowAfter"].SharedProps.Visible = IsStaticTableSelected(false, false);

            if (IsToolEnabledStateDefinedByPlugin(_CtxLayoutControl_Layout, "DeleteTableColumn") == false)
                _CtxLayoutControl_Layout.Tools["DeleteTableColumn"].SharedProps.Visible = IsStaticTableSelected(false, true);

            if (IsToolEnabledStateDefinedByPlugin(_CtxLayoutControl_Layout, "DeleteTableRow") == false)
                _CtxLayoutControl_Layout.Tools["DeleteTableRow"].SharedProps.Visible = IsStaticTableSelected(true, false);

            if (IsToolEnabledStateDefinedByPlugin(_CtxLayoutControl_Layout, "FormatTableCells") == false)
                _CtxLayoutControl_Layout.Tools["FormatTableCells"].SharedProps.Visible = OnlyEqualElementTypesSelected(RgLayoutElementType.Table);

            // The Edit caption is set whatever any plugin override says, so the text always
            // matches the clicked element type.
            if (hasTextbox)
            {
                _CtxLayoutControl_Layout.Tools["Edit"].SharedProps.Caption = GuiManager.StringTable.Get("Layout_ctxEditTextbox");
            }
            else if (hasMap)
            {
                _CtxLayoutControl_Layout.Tools["Edit"].SharedProps.Caption = GuiManager.StringTable.Get("Layout_ctxEditMap");
            }
            else
            {
                _CtxLayoutControl_Layout.Tools["Edit"].SharedProps.Caption = GuiManager.StringTable.Get("Layout_ctxEdit");
            }

            ((StateButtonTool)_CtxLayoutControl_Layout.Tools["TextBoxAutoWrap"]).Checked = isTextbox;
        }

        /// <summary>
        /// True only for a single selected table element that has at least one selected column.
        /// </summary>
        private bool LayoutTableSelected()
        {
            if (_LayoutControl != null && _LayoutControl.SelectedObjectKeys.Count == 1 &&
                _LayoutControl.ActivePage.SearchElement(_LayoutControl.SelectedObjectKeys[0]).Type == RgLayoutElementType.Table)
            {
                LayoutElement le = _LayoutControl.ActivePage.SearchElement(_LayoutControl.SelectedObjectKeys[0]);
                if (((TableElement)le).GetSelectedColumns().Length == 0)
                    return false;
                else
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Sets the map popup's states and rebuilds its per-layer submenus. ActiveMap is not null
        /// here because ShowMapContextMenu opens this popup only when a map is active. A hyperlink
        /// comes either from the element behind a clicked button object or from the clicked
        /// object's value in the layer's hyperlink column.
        /// </summary>
        private void Handle_CtxMap_BeforePopup(object sender, BeforeToolDropdownEventArgs e)
        {
            const string cCtxMap_ShowTableToolKey = "ShowTable";
            const string cCtxMap_CopyMapLayerToolKey = "CopyMapLayer";
            bool isOLEMapLayer = false;
            bool hasHyperLink = false;
            string hyperlink = "";

            // Any work layer other than a button layer enables the Presentation item.
            if (_LayoutControl.ActiveMap.WorkLayer != null && _LayoutControl.ActiveMap.WorkLayer.Layer.Type != LayerType.GrButtonLayer)
            {
                isOLEMapLayer = true;
            }

            // For button layers the link belongs to the layout element behind the object.
            // StartHyperlink finds it again through the same object key.
            if (_LayoutControl.ActiveMap.WorkLayer != null && _LayoutControl.ActiveMap.WorkLayer.Layer.Type == LayerType.GrButtonLayer && _LayerObjectKeyAtClickPoint != -1)
            {
                int objnr = _LayoutControl.ActiveMap.WorkLayer.Layer.GetObjectIndex(_LayerObjectKeyAtClickPoint);
                LayoutElement le = _LayoutControl.ActiveMap.WorkLayer.Layer.GetObjectLayerElement(objnr);
                if (le != null && le.Hyperlink != null && le.Hyperlink != "")
                {
                    hasHyperLink = true;
                }
            }

            // For other layers, the clicked object's formatted value in the hyperlink column is
            // used. A value that is blank after trimming does not count as a link.
            if (_LayoutControl.ActiveMap.WorkLayer != null && _LayoutControl.ActiveMap.WorkLayer.Layer.Type != LayerType.GrButtonLayer && _LayerObjectKeyAtClickPoint != -1 && _LayoutControl.ActiveMap.WorkLayer.Layer.HyperLinkColumn != null)
            {
                string tmp = _LayoutControl.ActiveMap.WorkLayer.Layer.GetFormattedValue(_LayoutControl.ActiveMap.WorkLayer.Layer.GetObjectIndex(_LayerObjectKeyAtClickPoint), _LayoutControl.ActiveMap.WorkLayer.Layer.HyperLinkColumn.Index);
                if (tmp.Trim() != "")
                {
                    hyperlink = tmp;
                    hasHyperLink = true;
                }
            }

            // Table display and layer copy need at least one map layer.
            if (IsToolEnabledStateDefinedByPlugin(_CtxLayoutControl_Map, "ShowTable") == false)
                _CtxLayoutControl_Map.Tools["ShowTable"].SharedProps.Enabled = _LayoutControl.ActiveMap.MapLayers.Count > 0;

            if (IsToolEnabledStateDefinedByPlugin(_CtxLayoutControl_Map, "CopyMapLayer") == false)
                _CtxLayoutControl_Map.Tools["CopyMapLayer"].SharedProps.Enabled = _LayoutControl.ActiveMap.MapLayers.Count > 0;

            // The GUI manager decides whether a map layer can be pasted from the clipboard.
            if (IsToolEnabledStateDefinedByPlugin(_CtxLayoutControl_Map, "PasteMapLayer") == false)
                _CtxLayoutControl_Map.Tools["PasteMapLayer"].SharedProps.Enabled = _GuiManager.IsMapLayerInClipboard();

            if (IsToolEnabledStateDefinedByPlugin(_CtxLayoutControl_Map, "Presentation") == false)
                _CtxLayoutControl_Map.Tools["Presentation"].SharedProps.Enabled = isOLEMapLayer;

            if (IsToolEnabledStateDefinedByPlugin(_CtxLayoutControl_Map, "LayoutMode") == false)
                _CtxLayoutControl_Map.Tools["LayoutMode"].SharedProps.Enabled = true;

            if (IsToolEnabledStateDefinedByPlugin(_CtxLayoutControl_Map, "Properties") == false)
                _CtxLayoutControl_Map.Tools["Properties"].SharedProps.Enabled = true;

            // The Tag is written only when no plugin decides the Hyperlink state. For a
            // button-layer link it stays empty, because StartHyperlink reads that case from the
            // object instead.
            if (IsToolEnabledStateDefinedByPlugin(_CtxLayoutControl_Map, "Hyperlink") == false)
            {
                _CtxLayoutControl_Map.Tools["Hyperlink"].SharedProps.Enabled = hasHyperLink;
                _CtxLayoutControl_Map.Tools["Hyperlink"].Tag = hyperlink;
            }

            // Without a link the Tag is cleared even under a plugin override, so StartHyperlink
            // cannot fall back to an old value.
            if (hasHyperLink == false)
            {
                _CtxLayoutControl_Map.Tools["Hyperlink"].Tag = null;
            }

            // Removes the previous per-layer items. The loop relies on removing a tool from the
            // manager's root collection also removing it from this submenu, since that is what
            // lowers Count.
            PopupMenuTool pmt = (PopupMenuTool)_CtxLayoutControl_Map.Tools[cCtxMap_ShowTableToolKey];
            while (pmt.Tools.Count > 0)
            {
                _utManager_Layout.Tools.Remove(pmt.Tools[0]);
            }
            for (int n = 0; n < _LayoutControl.ActiveMap.MapLayers.Count; n++)
            {
                // Item key is the submenu key followed by the map element key. The Exists check
                // means two layers with the same key produce only one entry.
                string toolKey = cCtxMap_ShowTableToolKey + ((SymeLor.GeoMarketing.Api.MapElement)_LayoutControl.ActiveMap.MapLayers[n]).Key;
                if (!_utManager_Layout.Tools.Exists(toolKey))
                {
                    // Captions show the layer name. Clicks go to Handle_CtxLayout_Click, which
                    // strips the prefix again.
                    ButtonTool bt = new ButtonTool(toolKey);
                    bt.SharedProps.Caption = _LayoutControl.ActiveMap.MapLayers[n].Layer.Name;
                    bt.ToolClick += new ToolClickEventHandler(Handle_CtxLayout_Click);
                    _utManager_Layout.Tools.Add(bt);

                    pmt.Tools.AddTool(toolKey);
                }
            }

            // Same rebuild for the layer copy submenu, with its own key prefix.
            PopupMenuTool pmt2 = (PopupMenuTool)_CtxLayoutControl_Map.Tools[cCtxMap_CopyMapLayerToolKey];
            while (pmt2.Tools.Count > 0)
            {
                _utManager_Layout.Tools.Remove(pmt2.Tools[0]);
            }
            for (int n = 0; n < _LayoutControl.ActiveMap.MapLayers.Count; n++)
            {
                string toolKey = cCtxMap_CopyMapLayerToolKey + ((SymeLor.GeoMarketing.Api.MapElement)_LayoutControl.ActiveMap.MapLayers[n]).Key;
                if (!_utManager_Layout.Tools.Exists(toolKey))
                {
                    ButtonTool bt = new ButtonTool(toolKey);
                    bt.SharedProps.Caption = _LayoutControl.ActiveMap.MapLayers[n].Layer.Name;
                    bt.ToolClick += new ToolClickEventHandler(Handle_CtxLayout_Click);
                    _utManager_Layout.Tools.Add(bt);

                    pmt2.Tools.AddTool(toolKey);
                }
            }

            // Saves the current tooltip setting and turns tooltips off while the map popup is
            // open. Handle_CtxMap_AfterToolCloseup restores it.
            _LayoutTooltipEnabled = _LayoutControl.TooltipsEnabled;
            _LayoutControl.TooltipsEnabled = false;
        }

        /// <summary>
        /// Restores the tooltip setting saved when the map popup opened.
        /// </summary>
        private void Handle_CtxMap_AfterToolCloseup(object sender, ToolDropdownEventArgs e)
        {
            if(_LayoutControl != null)
            {
                _LayoutControl.TooltipsEnabled = _LayoutTooltipEnabled;
            }
        }

        /// <summary>
        /// Sends a layout or map click one of three ways: a per-layer table item, a per-layer copy
        /// item, or a fixed tool key. Each way offers the click to plugins first. The prefix tests
        /// need a key longer than the prefix, so the submenu tools "ShowTable" and "CopyMapLayer"
        /// themselves fall through to the general branch.
        /// </summary>
        private void Handle_CtxLayout_Click(object sender, ToolClickEventArgs e)
        {
            const string cCtxMap_ShowTableToolStr = "ShowTable";
            const string cCtxMap_CopyMapLayerToolStr = "CopyMapLayer";

            if (e.Tool.Key.Length > cCtxMap_ShowTableToolStr.Length && e.Tool.Key.Substring(0, cCtxMap_ShowTableToolStr.Length) == cCtxMap_ShowTableToolStr)
            {
                // Removes the prefix to get the map element key. For example, tool key
                // "ShowTable5" gives "5".
                string resKey = e.Tool.Key.Substring(cCtxMap_ShowTableToolStr.Length, e.Tool.Key.Length - cCtxMap_ShowTableToolStr.Length);
                // The layer may have been removed after the popup was built, so a missing key does
                // nothing.
                if (_LayoutControl.ActiveMap != null && _LayoutControl.ActiveMap.MapLayers.Exists(resKey))
                {
                    string key = _LayoutControl.ActiveMap.MapLayers[resKey].Layer.Key;
                    // Plugins receive the layer's resource key, which is also what the built-in
                    // action opens.
                    if (RaiseLayoutToolClickForPlugins(cCtxMap_ShowTableToolStr, new object[] { key })) return;

                    _GuiManager.mcFileOpenResources(new String[] { key });
                }
                return;
            }
            else if (e.Tool.Key.Length > cCtxMap_CopyMapLayerToolStr.Length && e.Tool.Key.Substring(0, cCtxMap_CopyMapLayerToolStr.Length) == cCtxMap_CopyMapLayerToolStr)
            {
                // Same prefix removal for layer copy items.
                string resKey = e.Tool.Key.Substring(cCtxMap_CopyMapLayerToolStr.Length, e.Tool.Key.Length - cCtxMap_CopyMapLayerToolStr.Length);
                if (_LayoutControl.ActiveMap != null && _LayoutControl.ActiveMap.MapLayers.Exists(resKey))
                {
                    MapLayer mapLayer = _LayoutControl.ActiveMap.MapLayers[resKey];

                    // Plugins receive the MapLayer object as the only argument, and a true result
                    // skips the built-in copy.
                    if (RaiseLayoutToolClickForPlugins(cCtxMap_ShowTableToolStr, new object[] { mapLayer })) return;

                    _GuiManager.mcMapCopyLayerToClipboard(mapLayer);
                }
                return;
            }
            else
            {
                // Every fixed key is offered to plugins with no arguments before the built-in
                // switch.
                if (RaiseLayoutToolClickForPlugins(e.Tool.Key, null)) return;

                switch (e.Tool.Key)
                {
                    case "Cut":
                        _LayoutControl.ClipboardCut();
                        break;

                    case "Copy":
                        _LayoutControl.ClipboardCopy();
                        break;

                    case "Paste":
                        _LayoutControl.ClipboardPaste();
                        break;

                    case "Delete":
                        _LayoutControl.DeleteSelectedElements();
                        break;

                    case "Edit":
                        _LayoutControl.SetEditModeOn(_LayoutElementAtClickPoint);
                        break;

                    case "Separate":
                        _LayoutControl.SeparateLegend(_LayoutElementAtClickPoint);
                        break;

                    case "Group":
                        // When nothing can be grouped, a hint is shown and grouping stops. When
                        // some items cannot be grouped, a hint is shown and grouping still goes
                        // ahead with the rest.
                        CanGroupResult res = _LayoutControl.CanGroupSelectedObjects();
                        if (res == CanGroupResult.NoObjectCanBeGrouped)
                        {
                            GuiMessages.ShowHint(GuiManager.StringTable.Get("CannotGroupTableSkipped"));
                            break;
                        }
                        else if (res == CanGroupResult.PartialGroupCapability)
                        {
                            GuiMessages.ShowHint(GuiManager.StringTable.Get("CanGroupButTableSkipped"));
                        }
                        _LayoutControl.GroupSelectedObjects();
                        break;



                    case "Ungroup":
                        _LayoutControl.UnGroupSelectedObjects();
                        break;

                    case "SortAsc":
                        _GuiManager.mcDataSortAsc();
                        break;

                    case "SortDesc":
                        _GuiManager.mcDataSortDesc();
                        break;

                    case "PasteMapLayer":
                        _GuiManager.mcMapPasteLayerFromClipboard();
                        break;

                    // In full-screen mode the presentation window opens through the full-screen
                    // manager, otherwise the docked panel is shown.
                    case "Presentation":
                        if (FullScreenManager.IsFullScreenActive)
                        {
                            FullScreenManager.ShowPresentationWindow();
                        }
                        else
                        {
                            _GuiManager.MainForm.SetDockableComponentVisible(DockableComponent.Presentation, true);
                        }
                        break;
                    // Leaves a maximized map first and then clears the active map, returning the
                    // control to page layout editing.
                    case "LayoutMode":
                        if (_LayoutControl.MaximizedMap != null)
                        {
                            _LayoutControl.MaximizeActiveMap(false);
                        }
                        _LayoutControl.ActiveMap = null;
                        break;

                    case "Hyperlink":
                        StartHyperlink();
                        break;

                    case "Properties":
                        ShowProperties();
                        break;
                    case "LegendSettings":
                        ShowLegendSettings();
                        break;
                    case "ChartSettings":
                        ShowChartSettings();
                        break;
                    case "TableSettings":
                        ShowTableSettings();
                        break;
                    // Uses the Checked state the item now has.
                    case "TextBoxAutoWrap":
                        ToggleTextboxAutoWrap();
                        break;
                    case "InsertTableColumnBefore":
                        InsertTableColumn(false);
                        break;
                    case "InsertTableColumnAfter":
                        InsertTableColumn(true);
                        break;
                    case "InsertTableRowBefore":
                        InsertTableRow(false);
                        break;
                    case "InsertTableRowAfter":
                        InsertTableRow(true);
                        break;
                    case "DeleteTableColumn":
                        DeleteTableColumn();
                        break;
                    case "DeleteTableRow":
                        DeleteTableRow();
                        break;
                    case "FormatTableCells":
                        FormatTableCells();
                        break;
                }
            }
        }

        /// <summary>
        /// Applies the wrap item's Checked state to every selected text box on the active page of
        /// the activated layout control, but only when the clicked element lies on that page. If
        /// the clicked text box was not among the selected keys, it is set on its own, so the
        /// clicked element is always covered.
        /// </summary>
        private void ToggleTextboxAutoWrap()
        {
            if (_LayoutElementAtClickPoint != null && _LayoutElementAtClickPoint is TextElement)
            {
                LayoutControl lc = (LayoutControl)GuiComponentAccessor.Instance.ActivatedLayoutControl;

                bool CatchedPropTextBox = false;
                if (lc.ActivePage == _LayoutElementAtClickPoint.Page)
                {
                    foreach (int key in lc.SelectedObjectKeys)
                    {
                        if (key == _LayoutElementAtClickPoint.Key)
                            CatchedPropTextBox = true;
                        if (lc.ActivePage.Element(lc.ActivePage.GetElementIndex(key)) is TextElement)
                        {
                            ((TextElement)lc.ActivePage.Element(lc.ActivePage.GetElementIndex(key))).AutoWrap = ((StateButtonTool)_CtxLayoutControl_Layout.Tools["TextBoxAutoWrap"]).Checked;
                        }
                    }
                }

                // Covers a clicked text box that was not selected, or one whose page is not the
                // active one.
                if (CatchedPropTextBox == false)
                    ((TextElement)_LayoutElementAtClickPoint).AutoWrap = ((StateButtonTool)_CtxLayoutControl_Layout.Tools["TextBoxAutoWrap"]).Checked;
            }
        }


        /// <summary>
        /// Sets the layer table popup's states from the target columns (the selection, or else the
        /// clicked column) and from the table's cell selection. Plugins can override the general
        /// tools, but the aggregation tools are set only by the built-in rules below.
        /// </summary>
        private void Handle_CtxLayerTable_BeforePopup(object sender, BeforeToolDropdownEventArgs e)
        {
            SymeLor.GeoMarketing.Api.Column[] cols = GetContextMenuDestColumns();

            bool canDeleteSelection = false;
            bool canContextMenu = cols.Length > 0;
            // ID creation needs exactly one target column, which must be an ID column on a layer
            // without a member layer.
            bool canCreateIDSelection = cols.Length == 1 && cols[0].IsIdColumn && cols[0].Layer.MemberLayer == null;
            bool hasNumericColumns = false;
            ColumnCalculationMode calcMode = ColumnCalculationMode.None;

            for (int i = 0; i < cols.Length; i++)
            {
                // Deleting is allowed when at least one target column is not an ID, owner or
                // alternative owner column.
                if (!cols[i].IsIdColumn && !cols[i].IsOwnerColumn && !cols[i].IsAlternativeOwnerColumn)
                    canDeleteSelection = true;

                if (cols[i].IsNumeric)
                {
                    if (!hasNumericColumns)
                    {
                        calcMode = cols[i].CalculationMode;
                        hasNumericColumns = true;
                    }
                    else if (calcMode != ColumnCalculationMode.None && calcMode != cols[i].CalculationMode)
                    {
                        calcMode = ColumnCalculationMode.None;
                    }
                }
            }


            // Copy and Paste work on the clicked column, so they need a stored index, whatever
            // columns are selected.
            bool canCopyPaste = _LayerTableCtxDestColumnIndex != -1;
            bool canFillUp = false;
            // Fill-up is considered when several cells are selected, or failing that when at least
            // one whole column is selected.
            if (_LayerTableControl.MultipleCellsSelected)
            {
                canFillUp = true;
            }
            else
            {
                canFillUp = _LayerTableControl.GetSelectedColumns().Length > 0;
            }

            if (canFillUp)
            {
                bool canFillUpAny = false;
                // Fill-up stays enabled only when some column in the selection is not locked, not
                // linked in, not a fill-down calculation and not aggregated from below. An ID
                // column also qualifies when its layer has no member layer.
                foreach (Column c in _LayerTableControl.GetColumnsInSelection())
                {
                    if (!c.IsLocked && !c.IsLinkedIn && c.CalculationMode != ColumnCalculationMode.FillDown && !c.IsAggregatedFromBelow)
                    {
                        if (!c.IsIdColumn || c.Layer.MemberLayer == null)
                        {
                            canFillUpAny = true;
                            break;
                        }
                    }
                }

                if (!canFillUpAny)
                {
                    canFillUp = false;
                }
            }


            if (IsToolEnabledStateDefinedByPlugin(_CtxLayerTable, "Copy") == false)
                _CtxLayerTable.Tools["Copy"].SharedProps.Enabled = canCopyPaste;

            if (IsToolEnabledStateDefinedByPlugin(_CtxLayerTable, "Paste") == false)
                _CtxLayerTable.Tools["Paste"].SharedProps.Enabled = canCopyPaste;

            if (IsToolEnabledStateDefinedByPlugin(_CtxLayerTable, "FillUp") == false)
                _CtxLayerTable.Tools["FillUp"].SharedProps.Enabled = canFillUp;

            if (IsToolEnabledStateDefinedByPlugin(_CtxLayerTable, "CreateIDs") == false)
                _CtxLayerTable.Tools["CreateIDs"].SharedProps.Enabled = canCreateIDSelection;

            // New columns can always be inserted unless a plugin decides otherwise.
            if (IsToolEnabledStateDefinedByPlugin(_CtxLayerTable, "NewColumn") == false)
                _CtxLayerTable.Tools["NewColumn"].SharedProps.Enabled = true;

            if (IsToolEnabledStateDefinedByPlugin(_CtxLayerTable, "DeleteColumns") == false)
                _CtxLayerTable.Tools["DeleteColumns"].SharedProps.Enabled = canDeleteSelection;

            if (IsToolEnabledStateDefinedByPlugin(_CtxLayerTable, "ShowHideColumns") == false)
                _CtxLayerTable.Tools["ShowHideColumns"].SharedProps.Enabled = canContextMenu;

            if (IsToolEnabledStateDefinedByPlugin(_CtxLayerTable, "SetColumnOrder") == false)
                _CtxLayerTable.Tools["SetColumnOrder"].SharedProps.Enabled = canContextMenu;

            if (IsToolEnabledStateDefinedByPlugin(_CtxLayerTable, "Sort") == false)
                _CtxLayerTable.Tools["Sort"].SharedProps.Enabled = canContextMenu;

            if (IsToolEnabledStateDefinedByPlugin(_CtxLayerTable, "Properties") == false)
                _CtxLayerTable.Tools["Properties"].SharedProps.Enabled = canContextMenu;

            if (IsToolEnabledStateDefinedByPlugin(_CtxLayerTable, "AdjustColumnWidth") == false)
                _CtxLayerTable.Tools["AdjustColumnWidth"].SharedProps.Enabled = canContextMenu;

            // All four feature tools start disabled and are enabled by the role of the clicked
            // column, not by the selection.
            if(FeatureManager.SupportsFeature("District"))
            {
                _CtxLayerTable.Tools["ActivateAggregation"].SharedProps.Enabled = false;
                _CtxLayerTable.Tools["NewAggregation"].SharedProps.Enabled = false;
                _CtxLayerTable.Tools["DuplicateActiveAggregation"].SharedProps.Enabled = false;
                _CtxLayerTable.Tools["CreateTerritoryFromColumn"].SharedProps.Enabled = false;

                // Button layers get none of these tools, and the clicked index must be valid.
                if (_LayerTableControl.Layer.Type != LayerType.GrButtonLayer && _LayerTableCtxDestColumnIndex >= 0)
                {
                    SymeLor.GeoMarketing.Api.Column col = _LayerTableControl.Layer.Columns[_LayerTableCtxDestColumnIndex];
                    // An alternative owner column can be activated. An owner column can be
                    // duplicated if its layer has an owner layer. Any other column, as the only
                    // target, can become a territory.
                    if (col.IsAlternativeOwnerColumn)
                    {
                        _CtxLayerTable.Tools["ActivateAggregation"].SharedProps.Enabled = true;
                    }
                    else if (col.IsOwnerColumn)
                    {
                        if (col.Layer.OwnerLayer != null)
                        {
                            _CtxLayerTable.Tools["DuplicateActiveAggregation"].SharedProps.Enabled = true;
                        }
                    }
                    else
                    {
                        if (cols.Length == 1)
                        {
                            _CtxLayerTable.Tools["CreateTerritoryFromColumn"].SharedProps.Enabled = true;
                        }
                    }

                    // A new aggregation needs an owner layer, whatever the clicked column's role.
                    if (col.Layer.OwnerLayer != null)
                    {
                        _CtxLayerTable.Tools["NewAggregation"].SharedProps.Enabled = true;
                    }
                }
            }

        }

        /// <summary>
        /// Runs the clicked layer table command. A click handled by a plugin returns early and
        /// leaves the stored column index unchanged.
        /// </summary>
        private void Handle_CtxLayerTable_Click(object sender, ToolClickEventArgs e)
        {
            if (RaiseLayerTableToolClickForPlugins(e.Tool.Key, null)) return;

            switch (e.Tool.Key)
            {
                case "Copy":
                    // Copy and Paste work on the clicked column index, not on the selection.
                    _LayerTableControl.ClipboardCopy(_LayerTableCtxDestColumnIndex);
                    break;

                case "Paste":
                    _LayerTableControl.ClipboardPaste(_LayerTableCtxDestColumnIndex);
                    break;

                case "FillUp":
                    _LayerTableControl.FillUpSelectedRange();
                    break;

                case "CreateIDs":
                    _LayerTableControl.CreateIds();
                    break;

                case "NewColumn":
                    // The new column is placed according to the clicked column index.
                    _LayerTableControl.InsertNewColumn12(_LayerTableCtxDestColumnIndex);
                    break;

                case "DeleteColumns":
                    // Commands that take a list of columns get the selection, or else the clicked
                    // column alone.
                    _LayerTableControl.DeleteColumns(GetContextMenuDestColumns());
                    break;

                case "SetTitle":
                    // Receives null unless exactly one target column exists.
                    _LayerTableControl.SetColumnTitle(GetFirstContextMenuDestColumn());
                    break;

                case "ShowHideColumns":
                    _LayerTableControl.ShowHideColumns();
                    break;

                case "SetColumnOrder":
                    _LayerTableControl.ChangeTableStructure();
                    break;

                case "SortUp":
                    // Single-column sorting uses the clicked column. The multi-column variant
                    // opens its own choice.
                    _LayerTableControl.SortTableUp(_LayerTableCtxDestColumnIndex);
                    break;

                case "SortDown":
                    _LayerTableControl.SortTableDown(_LayerTableCtxDestColumnIndex);
                    break;

                case "SortMultiple":
                    _LayerTableControl.SortTableWithMultipleColumns();
                    break;

                case "Properties":
                    _LayerTableControl.ApplyProperties(GetContextMenuDestColumns());
                    break;

                case "Structure":
                    _LayerTableControl.ChangeTableStructure();
                    break;

                case "AdjustColumnWidth":
                    _LayerTableControl.AdjustColumnWidth(GetContextMenuDestColumns());
                    break;

                case "NewAggregation":
                    // Passes the index one past the clicked column; a click on column 4 passes 5.
                    // The same offset is used for duplicating and for creating a territory.
                    _LayerTableControl.NewAggregation(_LayerTableCtxDestColumnIndex + 1);
                    break;

                case "ActivateAggregation":
                    _LayerTableControl.ActivateAggregation(GetContextMenuDestColumns());
                    break;

                case "DuplicateActiveAggregation":
                    _LayerTableControl.DuplicateActiveAggregation(_LayerTableCtxDestColumnIndex + 1);
                    break;

                case "CreateTerritoryFromColumn":
                    _LayerTableControl.CreateTerritoryFromColumn(_LayerTableCtxDestColumnIndex + 1);
                    break;

                case "FindDuplicates":
                    _LayerTableControl.FindDuplicates(GetContextMenuDestColumns());
                    break;

                case "CreateCountCols":
                    _LayerTableControl.CreateCountCols(GetContextMenuDestColumns());
                    break;

            }
            // Resets the target so a later popup without a valid column has Copy, Paste and the
            // aggregation tools disabled.
            _LayerTableCtxDestColumnIndex = -1;
        }

        #endregion

        #endregion
    }
}
