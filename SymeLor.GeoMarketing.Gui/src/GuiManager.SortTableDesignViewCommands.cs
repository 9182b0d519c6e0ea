/*
 * Handles the sort, table-design, view and insert commands for the active window. The sort
 * commands use the active layer table control when there is one. Otherwise they use a table
 * element on the active layout page, which must be the only selected object; its key is cast to
 * int and turned into an element index through GetElementIndex. The table-design commands act only
 * when the active MDI child is a frmLayer and a table designer is available. The view commands
 * toggle the format-and-analysis panel, set the layout zoom, switch between the mapping-only and
 * full layout views, refresh, restore the default workspace and show layer statistics.
 */
using System;
using System.Windows.Forms;

using Infragistics.Win.UltraWinToolbars;
using Infragistics.Win.UltraWinTabControl;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.RegioControls;
using SymeLor.GeoMarketing.Shared;
using Infragistics.Win.UltraWinGrid;
using SymeLor.GeoMarketing.Reporting;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// Alle Commands zusammengefasst in einer Klasse, die während der gesamten
    /// Lebensdauer der Anwendung am Leben bleibt.
    /// </summary>
    internal partial class GuiManager : IGuiManager, IGuiContext
    {
        #region IGuiManager interface

        /// <summary>
        /// Sorts the data by multiple columns
        /// </summary>
        internal void mcDataSortMulti()
        {
            {
                // A layer table control takes priority and runs its own multi-column sort dialog.
                LayerTableControl tableContr = GetActiveLayerTableControl();
                if (tableContr != null)
                {
                    tableContr.SortTableWithMultipleColumns();
                }
                else
                {
                    // Otherwise exactly one object must be selected on the active layout. Its key
                    // is cast to int and mapped to an element index on the active page.
                    LayoutControl activeLayoutControl = GetActiveLayoutControl();
                    if (activeLayoutControl != null &&
                        activeLayoutControl.SelectedObjectKeys.Count == 1)
                    {
                        LayoutElement layoutElement =
                            activeLayoutControl.ActivePage.Element(
                                activeLayoutControl.ActivePage.GetElementIndex(
                                    (int)(activeLayoutControl.SelectedObjectKeys[0])));
                        if (layoutElement is TableElement)
                        {
                            frmLayoutTableSortParams sortParamsForm = new frmLayoutTableSortParams();
                            // The sort dialog is shown only when Init accepts the table element.
                            // On OK its SelectedColumns replace the element's sort columns. The
                            // form is disposed whether or not it was shown.
                            if (sortParamsForm.Init(layoutElement as TableElement))
                            {
                                sortParamsForm.StartPosition = FormStartPosition.CenterScreen;
                                if (sortParamsForm.ShowDialog(_mainForm) == DialogResult.OK)
                                {
                                    (layoutElement as TableElement).SortColumns = sortParamsForm.SelectedColumns;
                                }
                            }
                            sortParamsForm.Dispose();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the sorting of the single selected layout table element by setting SortColumns
        /// to null on its internal element. This method has no layer-table branch, so it acts only
        /// on a layout.
        /// </summary>
        internal void mcDataSortDel()
        {
            LayoutControl activeLayoutControl = GetActiveLayoutControl();
            if (activeLayoutControl != null &&
                activeLayoutControl.SelectedObjectKeys.Count == 1)
            {
                LayoutElement layoutElement =
                    activeLayoutControl.ActivePage.Element(
                        activeLayoutControl.ActivePage.GetElementIndex(
                            (int)(activeLayoutControl.SelectedObjectKeys[0])));
                if (layoutElement is TableElement)
                {
                    ((ITableElement)layoutElement.InternalLayoutElement).SortColumns = null;
                }
            }
        }

        /// <summary>
        /// Sort the data in the associated table by columns OBLITERATING the previous sorting
        /// </summary>
        internal void mcDataSortDesc()
        {
            {
                // In a layer table, the column of the active cell is sorted descending. The row
                // value from GetActiveCell is not used.
                LayerTableControl tableContr = GetActiveLayerTableControl();
                if (tableContr != null)
                {
                    int row, column;
                    tableContr.GetActiveCell(out row, out column);
                    tableContr.SortTableDown(column);
                }
                else
                {
                    LayoutControl activeLayoutControl = GetActiveLayoutControl();
                    if (activeLayoutControl != null &&
                        activeLayoutControl.SelectedObjectKeys.Count == 1)
                    {
                        LayoutElement layoutElement =
                            activeLayoutControl.ActivePage.Element(
                                activeLayoutControl.ActivePage.GetElementIndex(
                                    (int)(activeLayoutControl.SelectedObjectKeys[0])));
                        if (layoutElement is TableElement)
                        {
                            TableElement table = layoutElement as TableElement;
                            // Each selected column becomes a descending sort column, in the order
                            // GetSelectedColumns returns them. For example, columns {3, 1} sort by
                            // column 3 and then column 1. With no selected column, the existing
                            // sort order is kept.
                            int[] selCols = table.GetSelectedColumns();
                            SortColumn[] sortCols = new SortColumn[selCols.Length];
                            for (int i = 0; i < selCols.Length; i++)
                                sortCols[i] = new SortColumn(selCols[i], ColumnSortOrder.Descending);
                            if (sortCols != null && sortCols.Length > 0)
                                table.SortColumns = sortCols;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sort the data in the associated table by columns OBLITERATING the previous sorting
        /// </summary>
        internal void mcDataSortAsc()
        {
            {
                // Mirrors mcDataSortDesc but sorts ascending, in both the layer-table branch and
                // the layout branch.
                LayerTableControl tableContr = GetActiveLayerTableControl();
                if (tableContr != null)
                {
                    int row, column;
                    tableContr.GetActiveCell(out row, out column);
                    tableContr.SortTableUp(column);

                }
                else
                {
                    LayoutControl activeLayoutControl = GetActiveLayoutControl();
                    if (activeLayoutControl != null &&
                        activeLayoutControl.SelectedObjectKeys.Count == 1)
                    {
                        LayoutElement layoutElement =
                            activeLayoutControl.ActivePage.Element(
                                activeLayoutControl.ActivePage.GetElementIndex(
                                    (int)(activeLayoutControl.SelectedObjectKeys[0])));
                        if (layoutElement is TableElement)
                        {
                            TableElement table = layoutElement as TableElement;
                            // Same construction as the descending case, with
                            // ColumnSortOrder.Ascending. An empty selection leaves SortColumns as
                            // it was.
                            int[] selCols = table.GetSelectedColumns();
                            SortColumn[] sortCols = new SortColumn[selCols.Length];
                            for (int i = 0; i < selCols.Length; i++)
                                sortCols[i] = new SortColumn(selCols[i], ColumnSortOrder.Ascending);
                            if (sortCols != null && sortCols.Length > 0)
                                table.SortColumns = sortCols;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The table-design commands all need a frmLayer as the active MDI child and a table
        /// designer. GetActiveTableDesigner is called once for the check and once more for the
        /// action.
        /// </summary>
        internal void mcTableDesignRemoveColumn()
        {
            if (_mainForm.ActiveMdiChild != null &&
                _mainForm.ActiveMdiChild is frmLayer &&
                GetActiveTableDesigner() != null)
            {
                GetActiveTableDesigner().DeleteOnTable();
            }
        }

        internal void mcTableDesignAddColumn()
        {
            if (_mainForm.ActiveMdiChild != null &&
                _mainForm.ActiveMdiChild is frmLayer &&
                GetActiveTableDesigner() != null)
            {
                // Passes -1 to CreateColumn on the active table designer.
                GetActiveTableDesigner().CreateColumn(-1);
            }
        }

        internal void mcTableDesignAddLayer()
        {
            if (_mainForm.ActiveMdiChild != null &&
                _mainForm.ActiveMdiChild is frmLayer &&
                GetActiveTableDesigner() != null)
            {
                // Adds a table to the active table designer.
                GetActiveTableDesigner().AddTable();
            }
        }

        internal void mcTableDesignAddPendingLinks()
        {
            if (_mainForm.ActiveMdiChild != null &&
                _mainForm.ActiveMdiChild is frmLayer &&
                GetActiveTableDesigner() != null)
            {
                // Creates the pending links in the active table designer.
                GetActiveTableDesigner().CreateLinks();
            }
        }


        /// <summary>
        /// Shows displayed panel depending on active menu/tab.
        /// </summary>
        internal void mcViewFormatAndAnalysis()
        {
            // Flips the visibility of the FormatAndAnalyze dockable panel on the main form.
            bool bIsVisible = _mainForm.IsDockableComponentVisible(DockableComponent.FormatAndAnalyze);
            _mainForm.SetDockableComponentVisible(DockableComponent.FormatAndAnalyze, !bIsVisible);
        }

        /// <summary>
        /// Has the same effect as mcViewFormatAndAnalysis: it reads the panel state and sets the
        /// opposite.
        /// </summary>
        private void mcViewFormatAndAnalysisToggle()
        {
            bool bNewState = !_mainForm.IsDockableComponentVisible(DockableComponent.FormatAndAnalyze);
            _mainForm.SetDockableComponentVisible(DockableComponent.FormatAndAnalyze, bNewState);
        }


        /// <summary>
        /// Sets the zoom of the active layout
        /// </summary>
        internal void mcViewZoom(int Value)
        {
            // A positive Value is passed to SetLayoutZoom as a zoom value. Zero or a negative
            // Value is cast to LayoutZoomType and handled as a zoom type. For example, 150 goes to
            // SetLayoutZoom. Nothing happens without an active layout.
            LayoutControl activeLayout = GetActiveLayoutControl();
            if (activeLayout != null)
            {
                if (Value > 0)
                {
                    SetLayoutZoom(activeLayout.ApiLayout, Value);
                }
                else
                {
                    SetLayoutZoomType(activeLayout.ApiLayout, (LayoutZoomType)Value);
                }
            }
        }


        /// <summary>
        /// Maximizes or restores the active map according to the checked state of the
        /// ViewMappingOnly toolbar tool. It then raises a preview refresh for the layout's working
        /// page. Both a layout and a map must be active.
        /// </summary>
        private void mcViewMappingOnly()
        {
            LayoutControl layout = GetActiveLayoutControl();
            Map map = GetActiveMap();
            StateButtonTool MappingOnlyTool = (StateButtonTool) _Toolbar.UltraToolbarsManager.Tools["ViewMappingOnly"];
            if (layout != null && map != null)
            {
                layout.MaximizeActiveMap(MappingOnlyTool.Checked);
                _Application.Raise_PreviewRefreshRequired(layout.ApiLayout, new int[] { layout.WorkingPage.Key });
            }
        }

        /// <summary>
        /// Leaves the mapping-only view: a maximized map is restored first, and then the layout's
        /// active map is cleared.
        /// </summary>
        internal void mcViewLayout()
        {
            {
                LayoutControl activeLayout = GetActiveLayoutControl();
                if (activeLayout != null)
                {
                    if (activeLayout.MaximizedMap != null)
                        activeLayout.MaximizeActiveMap(false);

                    activeLayout.ActiveMap = null;
                }
            }
        }

        /// <summary>
        /// Refreshes everything for current view
        /// </summary>
        internal void mcViewRefresh()
        {
            // An active layer table control is refreshed in preference to the layout. The layout
            // is refreshed only when no table control is active.
            LayerTableControl tableContr = GetActiveLayerTableControl();
            if (tableContr != null)
            {
                tableContr.RefreshAll();
            }
            else
            {
                LayoutControl activeLayoutControl = GetActiveLayoutControl();
                if (activeLayoutControl != null)
                {
                    activeLayoutControl.RefreshLayout();
                }
            }
        }

        /// <summary>
        /// Updates every dirty table element and table-of-contents element on all pages of a
        /// layout. Layouts that are not open locally are skipped, and elements that are not dirty
        /// are left alone.
        /// </summary>
        private void RefreshTables(Layout layout)
        {
            if (!layout.IsLocalOpen)
                return;

            //Loop all pages
            for (int iPage = 0; iPage < layout.PageCount; iPage++)
            {
                Page page = layout.GetPage(iPage);

                //Loop all elements on each page
                for (int iElement = 0; iElement < page.ElementCount; iElement++)
                {
                    LayoutElement layoutElement = page.Element(iElement);
                    if (layoutElement.Type == RgLayoutElementType.rgLayoutElementTable)
                    {
                        if (((TableElement)layoutElement).IsDirty)
                        {
                            ((TableElement)layoutElement).Update();
                        }
                    }
                    else if (layoutElement.Type == RgLayoutElementType.rgLayoutElementToc)
                    {
                        if (((TOCElement)layoutElement).IsDirty)
                        {
                            ((TOCElement)layoutElement).Update();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows the full screen view
        /// </summary>
        private void mcViewFullScreen()
        {
            // Any exception from FullScreenManager.Show is passed to HandleUnexpectedException
            // instead of propagating to the caller.
            try
            {
                // this may take a while, the view itself is displayed in a new window, so this window will freeze
                FullScreenManager.Show();
            }
            catch (Exception ex)
            {
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }


        /// <summary>
        /// Sets and shows the default layout of the panels on the layout
        /// </summary>
        internal void mcViewSetDefault()
        {
            // Needs the main form. It makes the navigation panel visible, reloads the workspace
            // from the default workspace file, and then lets the plugin manager apply its default
            // workspace, in that order.
            if (_mainForm != null)
            {
                if (!_mainForm.Navigation.Visible)
                    _mainForm.Navigation.Visible = true;

                ReloadWorkspace(GuiTools.GetDefaultWorkspaceFile());

                GuiPluginManager.SetDefaultWorkspace();
            }
        }


        /// <summary>
        /// Shows the layer statistics form for the layer of the selected node
        /// </summary>
        private void mcViewNumericLayerValues()
        {
            // The layer is looked up the same way as for AddToOwner: active table first, then the
            // map's work layer. Here MultiLayer work layers are not excluded.
            Layer lyr = GetActiveLayerTable();
            if (lyr == null)
            {
                MapLayer mapLayer = GetActiveWorkLayer();
                if (mapLayer != null)
                {
                    lyr = mapLayer.Layer;
                }
            }

            if (lyr == null)
                return;

            // Any column whose type is not Text counts as numeric, and the first one found ends
            // the scan.
            bool hasNumericColumns = false;
            for(int i=0; i< lyr.Columns.Count; i++)
            {
                if (lyr.Columns[i].Type != LayerColumnType.Text)
                {
                    hasNumericColumns = true;
                    break;
                }
            }

            if (hasNumericColumns)
            {
                frmStatistics form = new frmStatistics();
                form.Init(lyr);
                form.ShowDialog(_mainForm);
                form.Dispose();
            }
            else
            {
                // A layer with only text columns gets the NoNumericColumnFound hint with its name
                // instead of the statistics dialog.
                GuiMessages.ShowHint(StringTable.Get("NoNumericColumnFound", lyr.Name));
            }
        }


        /// <summary>
        /// Handles Click on dropdown item - inserts a dynamic text
        /// </summary>
        private void mcInsertAutoText(string autoText)
        {
            // If a text box in the layout has focus, the text is inserted at its cursor right
            // away. Otherwise the layout switches to the InsertText click mode and stores the text
            // as its AutoText.
            LayoutControl activeLayout = GetActiveLayoutControl();
            if (activeLayout != null)
            {
                // RGE-282: Click occurred in a text box on the activeLayout
                // we need to handle this in a different way
                if (activeLayout.IsTextBoxFocused)
                {
                    activeLayout.InsertTextAtCursor(autoText);
                }
                else
                {
                    activeLayout.ClickType = LayoutClickType.InsertText;
                    activeLayout.AutoText = autoText;
                }
            }
        }


        /// <summary>
        /// Shows the color editor
        /// </summary>
        private void mcPaletteColorRamp()
        {
            // Opens the dialog for managing color combinations. The palette returned through the
            // out parameter is not used.
            object palette;
            ShowManageColorCombinationsDialog(out palette);
        }

        #endregion
    }
}
