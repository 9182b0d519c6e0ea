/*
 * Keeps the toolbar manager's tools in step with application state: it enables tools from a state
 * bit mask and from the current project and layout contents, checks the layout insert tool that
 * matches the click mode, fills the page and map bookmark combo boxes, and shows the fast-format
 * colour, font and paragraph style. Many entry points return at once when IsReplaced() is true,
 * and batches of changes are wrapped in BeginUpdate/EndUpdate on _ToolbarsMngr. The bookmark
 * methods share the MapGotoBookmark combo box. InitMapBookmarks stores each MapBookmark in an
 * item's Tag, and SelectMapBookmark and the next/previous methods read it back from there.
 * SetCurrentClickType and the font and paragraph-style setters clear _ClickEnabled while they
 * change checks or selections, and swallow exceptions so the flag is always set again.
 * SetCurrentState and the insert-object and format-table updates skip tools whose enabled state a
 * plug-in defines.
 */
using System;
using System.Resources;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.ObjectModel;

using Infragistics.Win;
using Infragistics.Win.Misc;
using Infragistics.Win.UltraWinToolbars;
using Infragistics.Win.UltraWinTabControl;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Gui.Controls;
using SymeLor.GeoMarketing.RegioControls;

namespace SymeLor.GeoMarketing.Gui
{
    internal partial class Toolbar
    {
        #region public methods

        /// <summary>
        /// Recomputes the enabled flag of every tool in two passes per tool. First the tool's
        /// ToolTag.ToolState mask is ANDed with state. For example, ToolState 0b0101 with state
        /// 0b0100 enables the tool, and with state 0b0010 it disables it. Then content checks on
        /// the project or the active layout may only switch the tool off, never on. Swapping the
        /// passes would let the mask re-enable tools the content checks had disabled.
        /// </summary>
        public void SetCurrentState(int state)
        {
            // Defers redrawing until EndUpdate at the end. Every tool may change, so this avoids
            // one repaint per tool.
            _ToolbarsMngr.BeginUpdate();
            // all buttons (should be enabled for the plug-ins to deciced if they wanna enable it or not, anyway)
            for (int i = 0; i < _ToolbarsMngr.Tools.Count; i++)
            {
                ToolBase tb = _ToolbarsMngr.Tools[i];
                string sKey = tb.Key;
                // Tools whose state a plug-in decides skip both the mask and the content checks,
                // so a restriction the plug-in applied is not overwritten here.
                if (IsToolEnabledStateDefinedByPlugin(sKey))
                {
                    // do not disable tool based on state since the plugin tool might further restricted it and would not check...
                    continue;
                }

                // undo/redo - do not check
                if (sKey == "EditUndo" || sKey == "EditRedo")
                {
                    // ...do not check
                }
                else
                {
                    // Tools without a ToolTag and GoToSearch_ tools keep their current enabled
                    // flag from the mask pass, but the content checks below still run for them.
                    if (tb.Tag != null && tb.Key.StartsWith("GoToSearch_") == false)
                    {
                        // A nonzero AND means at least one bit of the tool's allowed states is set
                        // in the current state.
                        tb.SharedProps.Enabled = (((ToolTag)tb.Tag).ToolState & state) != 0;
                        if (tb.IsControlContainer)
                        {
                            // set control to disabled/enabled as well...
                            if (tb.Control != null)
                            {
                                // Only this mask result is mirrored to the hosted control. The
                                // content checks below change SharedProps.Enabled alone.
                                tb.Control.Enabled = tb.SharedProps.Enabled;
                            }
                        }
                    }

                    // some can be checked here instead of checking them every time...
                    if (tb.Key == "FileReplaceLayer"
                        || tb.Key == "CalculateVoronoi"
                        || tb.Key == "CalculateTableValues"
                        || tb.Key == "FileTransferLayerData"
                        || tb.Key == "ReportLayerStatistics")
                    {
                        // With no project open, these tools keep the value from the mask. With an
                        // open project that has zero layers, they are disabled.
                        if (GuiComponentAccessor.Instance.RegioApplication.Project != null)
                        {
                            if (GuiComponentAccessor.Instance.RegioApplication.Project.Layers.Count == 0)
                            {
                                tb.SharedProps.Enabled = false;
                            }
                        }
                    }
                    else if (tb.Key == "DataSortMulti"
                        || tb.Key == "DataSortAsc"
                        || tb.Key == "DataSortDesc"
                        || tb.Key == "DataSortDel")
                    {
                        // Without an activated layout control, the sort tools keep their mask
                        // value. Otherwise they stay enabled only if some selected element on the
                        // active page is a TableElement.
                        if (GuiComponentAccessor.Instance.ActivatedLayoutControl != null)
                        {
                            bool bTableFound = false;

                            LayoutControl layoutControl = (LayoutControl)GuiComponentAccessor.Instance.ActivatedLayoutControl;
                            Page page = layoutControl.ActivePage;
                            for (int k = 0; k < page.ElementCount; k++)
                            {
                                if (layoutControl.IsElementSelected(page.Element(k).Key))
                                {
                                    if (page.Element(k) is TableElement)
                                    {
                                        bTableFound = true;
                                        // One selected table is enough, so the scan stops at the
                                        // first one.
                                        break;
                                    }
                                }
                            }

                            if (bTableFound == false)
                            {
                                tb.SharedProps.Enabled = false;
                            }
                        }
                    }
                    else if (tb.Key == "FormatTextAlignment"
                        || tb.Key == "FormatAlignment"
                        || tb.Key == "FormatOrder"
                        || tb.Key == "EditGroup")
                    {
                        // Alignment, ordering and grouping need at least one selected element of
                        // any kind on the active page of the activated layout.
                        if (GuiComponentAccessor.Instance.ActivatedLayoutControl != null)
                        {
                            bool bElementSelected = false;

                            LayoutControl layoutControl = (LayoutControl)GuiComponentAccessor.Instance.ActivatedLayoutControl;
                            Page page = layoutControl.ActivePage;
                            for (int k = 0; k < page.ElementCount; k++)
                            {
                                if (layoutControl.IsElementSelected(page.Element(k).Key))
                                {
                                    bElementSelected = true;
                                    break;
                                }
                            }

                            if (bElementSelected == false)
                            {
                                tb.SharedProps.Enabled = false;
                            }

                        }
                    }
                    // ReportGrowthOptions opens District Report
                    else if (tb.Key == "ReportDistrict"
                        || tb.Key == "ReportGrowthOptions")
                    {
                        // The district and growth reports stay enabled only if some project layer
                        // has a non-null MemberLayer. With no project open, the mask value stands.
                        bool bMemberLayerFound = false;
                        if (GuiComponentAccessor.Instance.RegioApplication.Project != null)
                        {
                            foreach (Layer layer in GuiComponentAccessor.Instance.RegioApplication.Project.Layers)
                            {
                                if (layer.MemberLayer != null)
                                {
                                    bMemberLayerFound = true;
                                    break;
                                }
                            }
                            if (bMemberLayerFound == false)
                            {
                                tb.SharedProps.Enabled = false;
                            }
                        }
                    }
                    // The column groups are those of the active layer table, which a table in design view has not.
                    else if (tb.Key == "TableConfigureGroups" && GuiComponentAccessor.Instance.ActivatedLayerTable == null)
                        tb.SharedProps.Enabled = false;
                    else if (tb.Key == "ReportCompositionList")
                    {
                        if (GuiComponentAccessor.Instance.RegioApplication.Project != null)
                        {
                            // A composition list needs at least two layers, and at least one of
                            // them must be an area layer (its zones layer).
                            if (GuiComponentAccessor.Instance.RegioApplication.Project.Layers.Count < 2)
                            {
                                // For example, a project with one polygon layer is disabled here,
                                // and one with three point layers is disabled by the scan below.
                                tb.SharedProps.Enabled = false;
                            }
                            else
                            {
                                bool bTableFound = false;
                                foreach (Layer layer in GuiComponentAccessor.Instance.RegioApplication.Project.Layers)
                                {
                                    if (layer.Type == LayerType.Polygon)
                                    {
                                        bTableFound = true;
                                        break;
                                    }
                                }

                                if (bTableFound == false)
                                {
                                    tb.SharedProps.Enabled = false;
                                }
                            }
                        }
                    }
                    else if (tb.Key == "CalculateLocationAllocation")
                    {
                        // Location allocation needs at least one area layer (its demand layer);
                        // zero layers disables it as well.
                        if (GuiComponentAccessor.Instance.RegioApplication.Project != null)
                        {
                            // An empty layer list fails the polygon scan as well, so this branch
                            // only ends that case early.
                            if (GuiComponentAccessor.Instance.RegioApplication.Project.Layers.Count == 0)
                            {
                                tb.SharedProps.Enabled = false;
                            }
                            else
                            {
                                bool bTableFound = false;
                                foreach (Layer layer in GuiComponentAccessor.Instance.RegioApplication.Project.Layers)
                                {
                                    if (layer.Type == LayerType.Polygon)
                                    {
                                        bTableFound = true;
                                        break;
                                    }
                                }

                                if (bTableFound == false)
                                {
                                    tb.SharedProps.Enabled = false;
                                }
                            }
                        }
                    }
                    else if (tb.Key == "CalculateHuff"
                        || tb.Key == "ReportLocationRanking")
                    {
                        // These tools need at least one point (location) layer.
                        if (GuiComponentAccessor.Instance.RegioApplication.Project != null)
                        {
                            // With layers present, a single Point layer keeps the tools enabled. A
                            // project of only polygon layers disables them.
                            if (GuiComponentAccessor.Instance.RegioApplication.Project.Layers.Count == 0)
                            {
                                tb.SharedProps.Enabled = false;
                            }
                            else
                            {
                                bool bCustomerLayerFound = false;
                                foreach (Layer layer in GuiComponentAccessor.Instance.RegioApplication.Project.Layers)
                                {
                                    if (layer.Type == LayerType.Point)
                                    {
                                        bCustomerLayerFound = true;
                                        break;
                                    }
                                }

                                if (bCustomerLayerFound == false)
                                {
                                    tb.SharedProps.Enabled = false;
                                }
                            }
                        }
                    }
                }
            }

            // Passes the same raw bit mask to the application for plug-in tools, cast to
            // MenuToolState, before the batched update is closed.
            GuiComponentAccessor.Instance.RegioApplication.UpdatePluginToolbarState((MenuToolState)state);
            _ToolbarsMngr.EndUpdate();
        }

        /// <summary>
        /// Sets every tool to the same enabled value. Unlike SetCurrentState, this ignores
        /// plug-in-defined tools, tags and content checks.
        /// </summary>
        public void EnableTools(bool enable)
        {
            _ToolbarsMngr.BeginUpdate();

            for (int i = 0; i < _ToolbarsMngr.Tools.Count; i++)
            {
                _ToolbarsMngr.Tools[i].SharedProps.Enabled = enable;
            }

            _ToolbarsMngr.EndUpdate();
        }


        /// <summary>
        /// Shows the active layout click mode as exactly one checked insert tool. All 18 insert
        /// state buttons are unchecked first, then the one matching ct is checked. A click type
        /// with no case, such as the default, leaves none checked.
        /// </summary>
        public void SetCurrentClickType(LayoutClickType ct)
        {
            if (IsReplaced())
            {
                return;
            }

            // Cleared while Checked is set from code, and set again after the try/catch whatever
            // happens in between.
            _ClickEnabled = false;

            try
            {
                ((StateButtonTool)_ToolbarsMngr.Tools["InsertRect"]).Checked = false;
                ((StateButtonTool)_ToolbarsMngr.Tools["InsertCircle"]).Checked = false;
                ((StateButtonTool)_ToolbarsMngr.Tools["InsertRoundRect"]).Checked = false;
                ((StateButtonTool)_ToolbarsMngr.Tools["InsertPolyline"]).Checked = false;
                ((StateButtonTool)_ToolbarsMngr.Tools["InsertPolygon"]).Checked = false;
                ((StateButtonTool)_ToolbarsMngr.Tools["InsertPoint"]).Checked = false;
                ((StateButtonTool)_ToolbarsMngr.Tools["InsertText"]).Checked = false;
                ((StateButtonTool)_ToolbarsMngr.Tools["InsertOle"]).Checked = false;
                ((StateButtonTool)_ToolbarsMngr.Tools["InsertMap"]).Checked = false;
                ((StateButtonTool)_ToolbarsMngr.Tools["InsertTable"]).Checked = false;
                ((StateButtonTool)_ToolbarsMngr.Tools["InsertChart"]).Checked = false;
                ((StateButtonTool)_ToolbarsMngr.Tools["InsertGrid"]).Checked = false;
                ((StateButtonTool)_ToolbarsMngr.Tools["InsertTOC"]).Checked = false;
                ((StateButtonTool)_ToolbarsMngr.Tools["InsertSymbolFromFile"]).Checked = false;
                ((StateButtonTool)_ToolbarsMngr.Tools["InsertSymbolFromPalette"]).Checked = false;
                ((StateButtonTool)_ToolbarsMngr.Tools["InsertLegend"]).Checked = false;
                ((StateButtonTool)_ToolbarsMngr.Tools["InsertMapScale"]).Checked = false;
                ((StateButtonTool)_ToolbarsMngr.Tools["InsertNorthArrow"]).Checked = false;

                // The image click types map to differently named keys. InsertImageFromPalette
                // checks InsertSymbolFromPalette, and InsertImageFromFile checks
                // InsertSymbolFromFile.
                switch (ct)
                {
                    case LayoutClickType.InsertRect:
                        ((StateButtonTool)_ToolbarsMngr.Tools["InsertRect"]).Checked = true;
                        break;
                    case LayoutClickType.InsertCircle:
                        ((StateButtonTool)_ToolbarsMngr.Tools["InsertCircle"]).Checked = true;
                        break;
                    case LayoutClickType.InsertRoundRect:
                        ((StateButtonTool)_ToolbarsMngr.Tools["InsertRoundRect"]).Checked = true;
                        break;
                    case LayoutClickType.InsertPolyline:
                        ((StateButtonTool)_ToolbarsMngr.Tools["InsertPolyline"]).Checked = true;
                        break;
                    case LayoutClickType.InsertPolygon:
                        ((StateButtonTool)_ToolbarsMngr.Tools["InsertPolygon"]).Checked = true;
                        break;
                    case LayoutClickType.InsertPoint:
                        ((StateButtonTool)_ToolbarsMngr.Tools["InsertPoint"]).Checked = true;
                        break;
                    case LayoutClickType.InsertText:
                        ((StateButtonTool)_ToolbarsMngr.Tools["InsertText"]).Checked = true;
                        break;
                    case LayoutClickType.InsertOle:
                        ((StateButtonTool)_ToolbarsMngr.Tools["InsertOle"]).Checked = true;
                        break;
                    case LayoutClickType.InsertMap:
                        ((StateButtonTool)_ToolbarsMngr.Tools["InsertMap"]).Checked = true;
                        break;
                    case LayoutClickType.InsertTable:
                        ((StateButtonTool)_ToolbarsMngr.Tools["InsertTable"]).Checked = true;
                        break;
                    case LayoutClickType.InsertChart:
                        ((StateButtonTool)_ToolbarsMngr.Tools["InsertChart"]).Checked = true;
                        break;
                    case LayoutClickType.InsertGrid:
                        ((StateButtonTool)_ToolbarsMngr.Tools["InsertGrid"]).Checked = true;
                        break;
                    case LayoutClickType.InsertTOC:
                        ((StateButtonTool)_ToolbarsMngr.Tools["InsertTOC"]).Checked = true;
                        break;
                    case LayoutClickType.InsertImageFromPalette:
                        ((StateButtonTool)_ToolbarsMngr.Tools["InsertSymbolFromPalette"]).Checked = true;
                        break;
                    case LayoutClickType.InsertImageFromFile:
                        ((StateButtonTool)_ToolbarsMngr.Tools["InsertSymbolFromFile"]).Checked = true;
                        break;
                    case LayoutClickType.InsertLegend:
                        ((StateButtonTool)_ToolbarsMngr.Tools["InsertLegend"]).Checked = true;
                        break;
                    case LayoutClickType.InsertMapScale:
                        ((StateButtonTool)_ToolbarsMngr.Tools["InsertMapScale"]).Checked = true;
                        break;
                    case LayoutClickType.InsertNorthArrow:
                        ((StateButtonTool)_ToolbarsMngr.Tools["InsertNorthArrow"]).Checked = true;
                        break;
                    default:
                        break;
                }
            }
            catch (Exception)
            {
            }

            // Any exception from a lookup or cast above is swallowed. The resets after the failing
            // tool are then skipped, and the flag is still restored here.
            _ClickEnabled = true;
        }

        public void SetCurrentPresentation(Presentation p)
        {

        }

        public StatusbarNavigation StatusbarNavigation
        {
            get { return _StatusbarNavigation; }
        }

        /// <summary>
        /// Forwards the zoom to the main form's status bar navigation. The toolbar itself is
        /// unchanged.
        /// </summary>
        public void SelectZoom(int ZoomValue)
        {
            if (IsReplaced())
            {
                return;
            }
            _MainForm.StatusbarNavigation.SelectPageZoom(ZoomValue);
        }

        /// <summary>
        /// Rebuilds the page combo box with labels "1" to pageCount and selects current as a
        /// zero-based index. For example, pageCount 3 and current 1 give items "1", "2", "3" with
        /// "2" selected.
        /// </summary>
        public void SetActivePageNumber(int current, int pageCount)
        {
            if (IsReplaced())
            {
                return;
            }
            _ToolbarsMngr.BeginUpdate();

            ComboBoxTool cbTool = (ComboBoxTool)(_ToolbarsMngr.Tools["LayoutNavigationPage"]);
            // A fresh ValueList drops the items of the previous call, so the list always has
            // exactly pageCount entries.
            cbTool.ValueList = new ValueList();

            for (int i = 0; i < pageCount; i++)
            {
                ValueListItem vl = cbTool.ValueList.ValueListItems.Add((i + 1).ToString());
            }

            cbTool.SelectedIndex = current;

            _ToolbarsMngr.EndUpdate();
        }


        internal void SetShowMasterPage(bool showMasterPage)
        {
            if (IsReplaced())
            {
                return;
            }

            _ToolbarsMngr.BeginUpdate();

            StateButtonTool masterPageTool = (StateButtonTool)_ToolbarsMngr.Tools["LayoutNavigationMasterPage"];
            // The check is only written when it differs, so an unchanged value is not assigned
            // again.
            if (masterPageTool.Checked != showMasterPage)
            {
                masterPageTool.Checked = showMasterPage;
            }

            _ToolbarsMngr.EndUpdate();
        }

        /// <summary>
        /// Refills the bookmark combo box from the collection, in its order. A null collection
        /// leaves the list empty. Each item shows the bookmark's Name and keeps the bookmark object
        /// in its Tag for the lookup and navigation methods below.
        /// </summary>
        public void InitMapBookmarks(Collection<MapBookmark> bookmarks)
        {
            if (IsReplaced())
            {
                return;
            }

            _ToolbarsMngr.BeginUpdate();
            ComboBoxTool cbTool = (ComboBoxTool)(_ToolbarsMngr.Tools["MapGotoBookmark"]);
            cbTool.ValueList = new ValueList();

            if (bookmarks != null)
            {
                for (int i = 0; i < bookmarks.Count; i++)
                {
                    // Bookmarks without a name are skipped. Combo indices can then differ from
                    // collection indices: with bookmarks A, null-named, C, item 1 holds C.
                    if (bookmarks[i].Name == null)
                    {
                        continue;
                    }
                    ValueListItem vli = cbTool.ValueList.ValueListItems.Add(bookmarks[i].Name);
                    vli.Tag = bookmarks[i];
                }
            }
            _ToolbarsMngr.EndUpdate();
        }

        /// <summary>
        /// Replaces the bookmark list with an empty one, so SelectedIndex no longer points at any
        /// bookmark.
        /// </summary>
        public void ResetMapBookmarks()
        {
            if (IsReplaced())
            {
                return;
            }
            _ToolbarsMngr.BeginUpdate();
            ComboBoxTool cbTool = (ComboBoxTool)(_ToolbarsMngr.Tools["MapGotoBookmark"]);
            cbTool.ValueList = new ValueList();
            _ToolbarsMngr.EndUpdate();

        }

        /// <summary>
        /// Selects the first item whose tagged MapBookmark reports IsEqual for the given centre and
        /// scale. Items whose Tag is not a MapBookmark are passed over. If nothing matches, the
        /// selection is cleared to -1.
        /// </summary>
        public void SelectMapBookmark(System.Drawing.Point CurrentCentralPoint, float CurrentScale)
        {
            if (IsReplaced())
            {
                return;
            }

            ComboBoxTool cbTool = (ComboBoxTool)(_ToolbarsMngr.Tools["MapGotoBookmark"]);
            if (cbTool != null)
            {
                if (cbTool.ValueList != null)
                {
                    if (cbTool.ValueList.ValueListItems != null)
                    {
                        for (int i = 0; i < cbTool.ValueList.ValueListItems.Count; i++)
                        {
                            object o = cbTool.ValueList.ValueListItems[i].Tag;
                            if (o != null)
                            {
                                if (o is MapBookmark)
                                {
                                    if (((MapBookmark)o).IsEqual(CurrentCentralPoint, CurrentScale))
                                    {
                                        cbTool.SelectedIndex = i;
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            cbTool.SelectedIndex = -1;
        }



        /// <summary>
        /// Reports the bookmark after the selected one without changing the selection, wrapping
        /// from the last item to the first. For example, with 4 items and index 3 selected it
        /// returns item 0, and with index 1 it returns item 2. With no selection it returns
        /// Point.Empty and NaN as scale, which callers can test with float.IsNaN.
        /// </summary>
        public void GetNextBookmark(out System.Drawing.Point centralPoint, out float scale)
        {
            centralPoint = System.Drawing.Point.Empty;
            scale = float.NaN;

            ComboBoxTool cbTool = (ComboBoxTool)(_ToolbarsMngr.Tools["MapGotoBookmark"]);
            if (cbTool.SelectedIndex == -1)
            {
                return;
            }

            int index = cbTool.SelectedIndex < cbTool.ValueList.ValueListItems.Count - 1 ? cbTool.SelectedIndex + 1 : 0;
            // The Tag is cast directly, so every item is expected to come from InitMapBookmarks
            // with a MapBookmark attached.
            MapBookmark mb = (MapBookmark)cbTool.ValueList.ValueListItems[index].Tag;
            centralPoint = mb.CentralPoint;
            scale = mb.Scale;
        }

        /// <summary>
        /// Moves the selection one item forward. Unlike GetNextBookmark it does not wrap: on the
        /// last item, or with no selection, nothing changes.
        /// </summary>
        public void NextBookmark()
        {
            ComboBoxTool cbTool = (ComboBoxTool)(_ToolbarsMngr.Tools["MapGotoBookmark"]);
            if (cbTool.SelectedIndex == -1)
            {
                return;
            }

            if (cbTool.SelectedIndex < cbTool.ValueList.ValueListItems.Count - 1)
            {
                cbTool.SelectedIndex = cbTool.SelectedIndex + 1;
            }
        }

        /// <summary>
        /// Mirror of GetNextBookmark. It returns the previous bookmark without moving the
        /// selection, wrapping from item 0 to the last item; for example, with 4 items and 0
        /// selected it returns item 3.
        /// </summary>
        public void GetPreviousBookmark(out System.Drawing.Point centralPoint, out float scale)
        {
            centralPoint = System.Drawing.Point.Empty;
            scale = float.NaN;

            ComboBoxTool cbTool = (ComboBoxTool)(_ToolbarsMngr.Tools["MapGotoBookmark"]);
            if (cbTool.SelectedIndex == -1)
            {
                return;
            }

            int index = cbTool.SelectedIndex > 0 ? cbTool.SelectedIndex - 1 : cbTool.ValueList.ValueListItems.Count - 1;
            MapBookmark mb = (MapBookmark)cbTool.ValueList.ValueListItems[index].Tag;
            centralPoint = mb.CentralPoint;
            scale = mb.Scale;
        }

        /// <summary>
        /// Moves the selection one item back and stops at item 0. With no selection it does
        /// nothing.
        /// </summary>
        public void PreviousBookmark()
        {
            ComboBoxTool cbTool = (ComboBoxTool)(_ToolbarsMngr.Tools["MapGotoBookmark"]);
            if (cbTool.SelectedIndex == -1)
            {
                return;
            }

            if (cbTool.SelectedIndex > 0)
            {
                cbTool.SelectedIndex = cbTool.SelectedIndex - 1;
            }
        }

        #region internal methods

        /// <summary>
        /// Drops down the popup menu held in _ClickedGotoInstance, which must be a PopupMenuTool.
        /// When that field is null, nothing happens.
        /// </summary>
        internal void OpenGotoResults()
        {
            if (_ClickedGotoInstance != null)
            {
                // open menu with query results
                PopupMenuTool pt = (PopupMenuTool)_ClickedGotoInstance;
                pt.DropDown();
            }
        }

        /// <summary>
        /// Sets the three geometry insert tools one by one. Each is only changed when no plug-in
        /// defines its state, so a plug-in-controlled tool keeps its value while the others follow
        /// the arguments. No BeginUpdate batch is opened here.
        /// </summary>
        public void UpdateInsertObjectTools(bool EnableAddPolyline, bool EnableAddPolygon, bool EnableAddPoint)
        {
            if (IsReplaced())
            {
                return;
            }

            // only change if not enabled already by PluginToolState...
            if (IsToolEnabledStateDefinedByPlugin("InsertPolyline") == false)
            {
                _ToolbarsMngr.Tools["InsertPolyline"].SharedProps.Enabled = EnableAddPolyline;
            }
            if (IsToolEnabledStateDefinedByPlugin("InsertPolygon") == false)
            {
                _ToolbarsMngr.Tools["InsertPolygon"].SharedProps.Enabled = EnableAddPolygon;
            }
            if (IsToolEnabledStateDefinedByPlugin("InsertPoint") == false)
            {
                _ToolbarsMngr.Tools["InsertPoint"].SharedProps.Enabled = EnableAddPoint;
            }
        }

        /// <summary>
        /// Same plug-in guard as UpdateInsertObjectTools, applied to the single FormatTable tool.
        /// </summary>
        public void UpdateFormatTableTool(bool enable)
        {
            if (IsReplaced())
            {
                return;
            }

            // only change if not enabled already by PluginToolState...
            if (IsToolEnabledStateDefinedByPlugin("FormatTable") == false)
            {
                _ToolbarsMngr.Tools["FormatTable"].SharedProps.Enabled = enable;
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// Shows the colour on the fast-format tool by painting a 16 by 4 pixel strip (x 0 to 15, y
        /// 12 to 15) into its small appearance image in place. The image must be a Bitmap at least
        /// 16 pixels wide and high. The bitmap object is changed, not replaced.
        /// </summary>
        public void SetFastFormat_SolidColor(string toolKey, Color color)
        {
            _ToolbarsMngr.BeginUpdate();

            PopupControlContainerTool fastFormat = (PopupControlContainerTool)_ToolbarsMngr.Tools[toolKey];
            Bitmap image = (Bitmap)fastFormat.SharedProps.AppearancesSmall.Appearance.Image;
            for (int x = 0; x < 16; x++)
            {
                for (int y = 12; y < 16; y++)
                {
                    image.SetPixel(x, y, color);
                }
            }

            _ToolbarsMngr.EndUpdate();
        }

        /// <summary>
        /// Shows the font size and family in the two fast-format combo boxes while _ClickEnabled is
        /// cleared. Any exception is swallowed so the flag is always restored.
        /// </summary>
        public void SetFastFormat_Font(float fontSize, string fontFamily)
        {
            _ClickEnabled = false;
            try
            {
                ComboBoxTool cbTool = (ComboBoxTool)(_ToolbarsMngr.Tools["FastFormatFontSize"]);
                bool fontSizeFound = false;
                for (int i = 0; i < cbTool.ValueList.ValueListItems.Count; i++)
                {
                    // Each item's DataValue string is parsed with the current culture and compared
                    // exactly as float. For example, 12f matches "12", and 10.5f matches "10.5"
                    // where the culture's decimal separator is a point.
                    if ((float)(double.Parse((string)cbTool.ValueList.ValueListItems[i].DataValue)) == fontSize)
                    {
                        cbTool.SelectedIndex = i;
                        fontSizeFound = true;
                        break;
                    }
                }
                if (!fontSizeFound)
                {
                    // A size with no list entry is written as the combo's value, rounded to two
                    // decimals after widening to double. For example, 10.333f shows as 10.33.
                    cbTool.Value = Math.Round(fontSize, 2);
                }

                // The flag is reused for the family search. The family match is an exact,
                // case-sensitive string comparison, and no match clears the selection to -1.
                fontSizeFound = false;
                cbTool = (ComboBoxTool)(_ToolbarsMngr.Tools["FastFormatFontFamily"]);
                for (int i = 0; i < cbTool.ValueList.ValueListItems.Count; i++)
                {
                    if ((string)cbTool.ValueList.ValueListItems[i].DataValue == fontFamily)
                    {
                        cbTool.SelectedIndex = i;
                        fontSizeFound = true;
                        break;
                    }
                }
                if (!fontSizeFound)
                {
                    cbTool.SelectedIndex = -1;
                }
            }
            catch { }

            _ClickEnabled = true;
        }

        /// <summary>
        /// Selects the paragraph style entry at index level + 1, so category -1 maps to the first
        /// entry and category 0 to the second. The value -2 is rejected with ArgumentException
        /// before any state changes.
        /// </summary>
        public void SetFastFormat_ParagraphStyle(TextElementCategory level)
        {
            if ((int)level == -2)
            {
                throw new ArgumentException("Unknown category");
            }

            _ClickEnabled = false;
            try
            {
                ComboBoxTool cbTool = (ComboBoxTool)(_ToolbarsMngr.Tools["FastFormatParagraphStyle"]);
                // An index outside the list would surface here and be swallowed by the catch
                // below, leaving the selection as it was.
                cbTool.SelectedIndex = (int)level + 1;
            }
            catch { }

            _ClickEnabled = true;
        }
    }
}
