/*
 * Backs a user control that pairs a PDF report viewer with a spread grid of objects, and keeps
 * both in step with toolbar state. Paging updates the navigation buttons. Zoom requests become
 * combo text, which ParseComboText turns into the actual zoom and _LastPageZoom. Report settings
 * for the selected target layer are fetched lazily from _ReportConfiguration and mirrored as
 * checkable state buttons and a filter icon. Replacing a configuration queues the save of the old
 * one rather than saving it at once. Grid handlers forward sorting, column moves and row selection
 * to the SelectionSheetView and refit its column width to the control.
 */
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.RegioControls;
using SymeLor.GeoMarketing.Interfaces;
using System.Collections.Generic;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Reporting;

namespace SymeLor.GeoMarketing.DataApi
{
	partial class FilteredDataBrowser : UserControl
	{
        /// <summary>
        /// Keeps only the keys for which _InfoLayer.GetObjectIndex gives a non-negative index, in
        /// input order and with duplicates kept. For example, {5, 7} where only 7 is found gives
        /// {7}, and an empty array gives an empty array.
        /// </summary>
        private int[] GetNewObjectKeys(int[] _InfoObjectKeys)
        {
            List<int> newObjectsKeys = new List<int>();
            foreach (int key in _InfoObjectKeys)
            {
                if (_InfoLayer.GetObjectIndex(key) >= 0)
                {
                    newObjectsKeys.Add(key);
                }
            }
            return newObjectsKeys.ToArray();
        }

        /// <summary>
        /// Page numbers are zero-based here, so the first page disables First and Previous, and
        /// index Count - 1 disables Next and Last. The page box shows the one-based number, so
        /// PageNumber 2 shows "3".
        /// </summary>
        private void pdfPageView1_PageNumberChanged(Object sender, EventArgs e)
        {
            if (pdfPageView1.PageNumber == 0)
            {
                ultraToolbarsManager1.Tools["First"].SharedProps.Enabled = false;
                ultraToolbarsManager1.Tools["Previous"].SharedProps.Enabled = false;
                ultraToolbarsManager1.Tools["Next"].SharedProps.Enabled = true;
                ultraToolbarsManager1.Tools["Last"].SharedProps.Enabled = true;
            }
            else if (pdfPageView1.PageNumber == (pdfDocument1.Pages.Count - 1))
            {
                ultraToolbarsManager1.Tools["First"].SharedProps.Enabled = true;
                ultraToolbarsManager1.Tools["Previous"].SharedProps.Enabled = true;
                ultraToolbarsManager1.Tools["Next"].SharedProps.Enabled = false;
                ultraToolbarsManager1.Tools["Last"].SharedProps.Enabled = false;
            }
            else
            {
                ultraToolbarsManager1.Tools["First"].SharedProps.Enabled = true;
                ultraToolbarsManager1.Tools["Previous"].SharedProps.Enabled = true;
                ultraToolbarsManager1.Tools["Next"].SharedProps.Enabled = true;
                ultraToolbarsManager1.Tools["Last"].SharedProps.Enabled = true;
            }
            // Set ActualPage to Text of PageNumber

            ((Infragistics.Win.UltraWinToolbars.TextBoxTool)ultraToolbarsManager1.Tools["PageNumber"]).Text = (pdfPageView1.PageNumber + 1).ToString();
        }

        /// <summary>
        /// The explicit percentage is set and ZoomMode is switched to NoZoom. Callers go through
        /// ParseComboText so that the combo text and _LastPageZoom match the view.
        /// </summary>
        private void Zoom(float percentage)
        {
            pdfPageView1.Zoom = percentage;
            pdfPageView1.ZoomMode = O2S.Components.PDFView4NET.PDFZoomMode.NoZoom;
        }

        /// <summary>
        /// Strips one trailing "%" and then accepts only values above 0 and up to 800, so
        /// "150%" zooms to 150. Out-of-range numbers put the current zoom back into the combo. Text
        /// that does not parse leaves both the zoom and the combo unchanged.
        /// </summary>
        private void ParseComboText(string text)
        {
            if (text.EndsWith("%"))
            {
                text = text.Substring(0, text.Length - 1);
            }
            // The -1 start value is overwritten by TryParse either way; only a successful parse
            // reaches the range check.
            float percentage = -1;
            if (float.TryParse(text, out percentage))
            {
                if ((percentage <= 800) && (percentage > 0))
                {
                    Zoom(percentage);
                    ((Infragistics.Win.UltraWinToolbars.ComboBoxTool)ultraToolbarsManager1.Tools["PageZoom"]).Text = percentage + "%";
                    // The stored zoom is truncated, so an entry of 150.5 zooms to 150.5 but
                    // records 150.
                    _LastPageZoom = (int)percentage;

                }
                else
                {
                    ((Infragistics.Win.UltraWinToolbars.ComboBoxTool)ultraToolbarsManager1.Tools["PageZoom"]).Text = pdfPageView1.Zoom + "%";
                    // An out-of-range entry such as "900%" or "0" leaves the view as it is and
                    // writes the current zoom back into the combo.
                    _LastPageZoom = (int)pdfPageView1.Zoom;
                }
            }
        }

        /// <summary>
        /// Steps down by 10 percent, truncated, with a floor of 10. For example, 100 becomes 90,
        /// and 11 becomes 9.9, then 9, then 10.
        /// </summary>
        private void ZoomOut()
        {
            ((Infragistics.Win.UltraWinToolbars.ComboBoxTool)ultraToolbarsManager1.Tools["PageZoom"]).Text = Math.Max((int)10, (int)(pdfPageView1.Zoom * 0.9)) + "%";
            // The new text is parsed back so the zoom is applied through the same range check and
            // _LastPageZoom update as typed input.
            ParseComboText(((Infragistics.Win.UltraWinToolbars.ComboBoxTool)ultraToolbarsManager1.Tools["PageZoom"]).Text);
        }

        /// <summary>
        /// Steps up by 10 percent, truncated, capped at 800. For example, 750 becomes 825, which is
        /// capped to 800.
        /// </summary>
        private void ZoomIn()
        {
            ((Infragistics.Win.UltraWinToolbars.ComboBoxTool)ultraToolbarsManager1.Tools["PageZoom"]).Text = Math.Min((int)800, (int)(pdfPageView1.Zoom * 1.1)) + "%";
            ParseComboText(((Infragistics.Win.UltraWinToolbars.ComboBoxTool)ultraToolbarsManager1.Tools["PageZoom"]).Text);
        }

        /// <summary>
        /// Any exception from saving is caught and its message is shown.
        /// </summary>
        private void SaveReport()
        {
            // Nothing is saved unless the dialog returns OK; cancelling leaves the document
            // untouched.
            if (saveFileDialog1.ShowDialog(GuiComponentAccessor.Instance.MdiParent) == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    pdfDocument1.Save(saveFileDialog1.FileName);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(GuiComponentAccessor.Instance.MdiParent, ex.Message);
                }
            }
        }

        /// <summary>
        /// Rebuilds the report-configuration menus from _TargetLayer and
        /// _ReportTargetConfiguration, so the latter must already be set. The tools from the
        /// previous call are first removed from the manager and the list, so repeated calls do not
        /// leave duplicate keys behind.
        /// </summary>
        private void FillReportConfigTools()
        {
            foreach(Infragistics.Win.UltraWinToolbars.StateButtonTool sbt in _StateButtonTools)
            {
                ultraToolbarsManager1.Tools.Remove(sbt);
            }
            _StateButtonTools.Clear();
            Infragistics.Win.UltraWinToolbars.StateButtonTool tool;
            foreach (SymeLor.GeoMarketing.Api.Column col in _TargetLayer.Columns)
            {
                // Column tool keys combine the layer key and column key, as "layerKey,colKey". The
                // Tag carries the Column, and the check state shows whether the column is in
                // ListColumnKeys.
                tool = new Infragistics.Win.UltraWinToolbars.StateButtonTool(_TargetLayer.Key + "," + col.Key);
                tool.Tag = col;
                tool.SharedProps.Caption = col.Name;
                if (_ReportTargetConfiguration.ListColumnKeys.Contains(col.Key))
                {
                    tool.Checked = true;
                }
                else
                {
                    tool.Checked = false;
                }
                // A tool has to be registered with the manager before a popup menu can add it by
                // key.
                ultraToolbarsManager1.Tools.Add(tool);
                ((Infragistics.Win.UltraWinToolbars.PopupMenuTool)ultraToolbarsManager1.Tools["ListComponents"]).Tools.AddTool(tool.Key);
                _StateButtonTools.Add(tool);
            }
            foreach (ColumnGroupProperties groupProp in _ReportTargetConfiguration.GroupProperties)
            {
                // Each group gets two tools sharing the same Tag, keyed "groupKey,summary" and
                // "groupKey,chart". Their check states come from ShowInStatistics and ShowInCharts
                // respectively.
                tool = new Infragistics.Win.UltraWinToolbars.StateButtonTool(groupProp.GroupKey + ",summary");
                tool.Tag = groupProp;
                tool.SharedProps.Caption = groupProp.GroupName;
                if (groupProp.ShowInStatistics)
                {
                    tool.Checked = true;
                }
                else
                {
                    tool.Checked = false;
                }
                ultraToolbarsManager1.Tools.Add(tool);
                ((Infragistics.Win.UltraWinToolbars.PopupMenuTool)ultraToolbarsManager1.Tools["SummaryComponents"]).Tools.AddTool(tool.Key);
                _StateButtonTools.Add(tool);

                tool = new Infragistics.Win.UltraWinToolbars.StateButtonTool(groupProp.GroupKey + ",chart");
                tool.Tag = groupProp;
                tool.SharedProps.Caption = groupProp.GroupName;
                if (groupProp.ShowInCharts)
                {
                    tool.Checked = true;
                }
                else
                {
                    tool.Checked = false;
                }
                ultraToolbarsManager1.Tools.Add(tool);
                ((Infragistics.Win.UltraWinToolbars.PopupMenuTool)ultraToolbarsManager1.Tools["ChartComponents"]).Tools.AddTool(tool.Key);
                _StateButtonTools.Add(tool);
            }
        }

        /// <summary>
        /// Tells whether a tool is one of those built by FillReportConfigTools, by comparing keys
        /// rather than references.
        /// </summary>
        private bool ToolIsConfigStateButtonTool(Infragistics.Win.UltraWinToolbars.StateButtonTool tool)
        {
            foreach (Infragistics.Win.UltraWinToolbars.StateButtonTool sbt in _StateButtonTools)
            {
                if (tool.Key == sbt.Key)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A header double-click sorts the active SelectionSheetView by that column. The column
        /// width is then refit to the control width, less the vertical scrollbar width when the
        /// sheet is taller than the control.
        /// </summary>
        private void fpObjects_CellDoubleClick(object sender, FarPoint.Win.Spread.CellClickEventArgs e)
        {
            if (e.ColumnHeader && fpObjects.ActiveSheet != null && fpObjects.ActiveSheet is SelectionSheetView)
            {
                ((SelectionSheetView)fpObjects.ActiveSheet).Sort(e.Column, true);
                int width = fpObjects.Width;
                if (((SelectionSheetView)fpObjects.ActiveSheet).Height > fpObjects.Height)
                {
                    width -= System.Windows.Forms.SystemInformation.VerticalScrollBarWidth;
                }
                ((SelectionSheetView)fpObjects.ActiveSheet).ColumnWidth = width;
            }
        }

        /// <summary>
        /// Applies the same width rule as the header double-click, but to the first sheet. It does
        /// nothing when there is no sheet or it is not a SelectionSheetView.
        /// </summary>
        private void fpObjects_Resize(object sender, EventArgs e)
        {
            if (fpObjects.Sheets.Count > 0 && fpObjects.Sheets[0] is SelectionSheetView)
            {
                SelectionSheetView ssv = ((SelectionSheetView)fpObjects.Sheets[0]);
                float width = fpObjects.Width;
                if (ssv.Height > fpObjects.Height)
                {
                    width -= System.Windows.Forms.SystemInformation.VerticalScrollBarWidth;
                }
                ssv.ColumnWidth = width;
            }
        }

        /// <summary>
        /// After a column is dragged in the grid, the same move is applied as a swap in the
        /// SelectionSheetView.
        /// </summary>
        private void fpObjects_ColumnDragMoveCompleted(object sender, FarPoint.Win.Spread.DragMoveCompletedEventArgs e)
        {
            if (fpObjects.ActiveSheet is SelectionSheetView)
            {
                ((SelectionSheetView)fpObjects.ActiveSheet).SwapColumns(e.FromIndex, e.ToIndex);
            }
        }

        /// <summary>
        /// Passes the selected row range and the Shift and Control key states to SetSelection. The
        /// grid's own selection is then cleared. _SelectionChanging makes any SelectionChanged
        /// raised during that clear return at once instead of re-applying the selection.
        /// </summary>
        private void fpObjects_SelectionChanged(object sender, FarPoint.Win.Spread.SelectionChangedEventArgs e)
        {
            if (_SelectionChanging)
			{
				return;
			}
            if (e.View.Sheets[0] is SelectionSheetView)
            {
                ((SelectionSheetView)(e.View.Sheets[0])).SetSelection(e.Range.Row, e.Range.RowCount, Tools.IsShiftKeyDown(), Tools.IsControlKeyDown());
                int width = fpObjects.Width;
                if (((SelectionSheetView)fpObjects.Sheets[0]).Height > fpObjects.Height)
                {
                    width -= System.Windows.Forms.SystemInformation.VerticalScrollBarWidth;
                }
                ((SelectionSheetView)fpObjects.Sheets[0]).ColumnWidth = width;
                _SelectionChanging = true;
                e.View.Sheets[0].ClearSelection();
                _SelectionChanging = false;
            }
        }

        /// <summary>
        /// Returns the first entry of _CompareGroups with the same GroupKey. It returns null when
        /// no such entry exists or when _CompareGroups is null.
        /// </summary>
        private ColumnGroupProperties FindGroupInCompare(ColumnGroupProperties gp)
        {
            if (_CompareGroups == null)
            {
                return null;
            }
            foreach (ColumnGroupProperties gp2 in _CompareGroups)
            {
                if (gp2.GroupKey == gp.GroupKey)
                {
                    return gp2;
                }
            }
            return null;
        }

        /// <summary>
        /// The outgoing configuration is parked in _OldReportConfiguration, and its save is queued
        /// to run later. A fresh configuration is built for _InfoLayer. Clearing the target
        /// settings forces GetTargetReportSettings to fetch them again from the new configuration.
        /// </summary>
        private void LoadReportConfiguration()
        {
            _OldReportConfiguration = _ReportConfiguration;
            GuiComponentAccessor.Instance.RegioApplication.InternalApplication.QueueAction(SaveOldReportSettingsLater);
            _ReportConfiguration = new ReportConfiguration(_InfoLayer);
            _ReportTargetConfiguration = null;
        }

        /// <summary>
        /// Target settings are fetched again when none are cached or when the cached ones belong to
        /// another layer, so switching layers never shows stale settings.
        /// </summary>
        private void GetTargetReportSettings()
        {
            if (_ReportConfiguration != null)
            {
                if (_ReportTargetConfiguration == null)
                {
                    _ReportTargetConfiguration = _ReportConfiguration.GetConfiguration(_TargetLayer);
                }
                else if (_ReportTargetConfiguration.TargetLayerKey != _TargetLayer.Key)
                {
                    _ReportTargetConfiguration = _ReportConfiguration.GetConfiguration(_TargetLayer);
                }
            }
            SetFilterIcons();
        }

        /// <summary>
        /// For the info layer, the icon follows InfoFilterActive on the whole configuration. For
        /// any other layer, it follows FilterActive on the target settings.
        /// </summary>
        private void SetFilterIcons()
        {
            if (_TargetLayer == _InfoLayer)
            {
                if (_ReportConfiguration.InfoFilterActive)
                {
                    ultraToolbarsManager1.Tools["Filter"].SharedProps.AppearancesSmall.Appearance.Image = Properties.Resources.Filter_On;
                }
                else
                {
                    ultraToolbarsManager1.Tools["Filter"].SharedProps.AppearancesSmall.Appearance.Image = Properties.Resources.Filter_Off;
                }
            }
            else
            {
                if (_ReportTargetConfiguration.FilterActive)
                {
                    ultraToolbarsManager1.Tools["Filter"].SharedProps.AppearancesSmall.Appearance.Image = Properties.Resources.Filter_On;
                }
                else
                {
                    ultraToolbarsManager1.Tools["Filter"].SharedProps.AppearancesSmall.Appearance.Image = Properties.Resources.Filter_Off;
                }
            }
        }

        /// <summary>
        /// The object parameter fits the callback shape and is ignored; the call only runs
        /// GetReport.
        /// </summary>
        private void GetReportLater(object dummy)
        {
            GetReport();
        }

        /// <summary>
        /// Clearing the field after saving means a second queued run does nothing.
        /// </summary>
        private void SaveOldReportSettingsLater(object dummy)
        {
            if (_OldReportConfiguration != null)
            {
                _OldReportConfiguration.SaveSettings();
                _OldReportConfiguration = null;
            }
        }
        /// <summary>
        /// Returns without action when the feature is unsupported or no target layer is set. On OK,
        /// the edited group metadata is saved and the stored settings for the layer are dropped.
        /// The cached target settings are cleared, so the layer reload in LayerCombo_ValueChanged
        /// rebuilds them with the new groups. The dialog is disposed whatever the result.
        /// </summary>
        internal void ConfigureGroups()
        {
            if (!FeatureManager.SupportsFeature("ConfigureDataGroups"))
            {
                return;
            }
            if (_TargetLayer == null)
            {
                return;
            }
            ColumnGroupMetaDataContainer container = new ColumnGroupMetaDataContainer(_TargetLayer);
            frmColumnMetaData frmCmd = new frmColumnMetaData(container);

            if (frmCmd.ShowDialog(GuiComponentAccessor.Instance.MdiParent) == System.Windows.Forms.DialogResult.OK)
            {
                frmCmd.LayerData.Save();
                _ReportConfiguration.RemoveSettings(_TargetLayer);
                _ReportTargetConfiguration = null;
                LayerCombo_ValueChanged();
            }
            frmCmd.Dispose();
        }

        /// <summary>
        /// The first layer is selected before the list is emptied, and only when the list has
        /// items, since selecting index 0 in an empty list is not possible.
        /// </summary>
        internal void PrepareForBGProjectChange()
        {
            if (((Infragistics.Win.UltraWinToolbars.ComboBoxTool)ultraToolbarsManager1.Tools["LayerCombo"]).ValueList.ValueListItems.Count > 0)
            {
                ((Infragistics.Win.UltraWinToolbars.ComboBoxTool)ultraToolbarsManager1.Tools["LayerCombo"]).SelectedIndex = 0;
            }
            ((Infragistics.Win.UltraWinToolbars.ComboBoxTool)ultraToolbarsManager1.Tools["LayerCombo"]).ValueList.ValueListItems.Clear();
        }

        /// <summary>
        /// A background project change only triggers a full data refresh.
        /// </summary>
        internal void BGProjectChanged()
        {
            RefreshData();
        }
    }
}
