/*
 * Localizes the data browser's toolbar and manages which objects of a layer it shows.
 * ConfigureTools sets each tool's caption and tooltip from the string table through SetToolTexts,
 * and the three combo tooltips reuse the label captions set just before them. SetInfoObjects is
 * the entry point for new objects: it stores the layer and keys, then either reloads the report
 * configuration when the layer changed or only recomputes the filtered keys. After that,
 * RefreshData rebuilds the layer combo if needed and runs LayerCombo_ValueChanged. Dispose
 * detaches this control from the shared application events it listens to.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Infragistics.Win.UltraWinToolbars;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.RegioControls;
using SymeLor.GeoMarketing.Reporting;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.DataApi {
    internal partial class FilteredDataBrowser : UserControl {

        #region methods

        /// <summary>
        /// Each key passed here must name a tool registered in ultraToolbarsManager1, because
        /// SetToolTexts reads the tool through the indexer with no existence check.
        /// </summary>
        private void ConfigureTools() {
            SetToolTexts("ChartType", "DataBrowserToolChartTypeCaption", "DataBrowserToolChartTypeToolTip");
            SetToolTexts("View", "DataBrowserToolViewCaption", "DataBrowserToolViewToolTip");
            SetToolTexts("Print", "DataBrowserToolPrintCaption", "DataBrowserToolPrintToolTip");
            SetToolTexts("FitInMap", "DataBrowserToolFitInMapCaption", "DataBrowserToolFitInMapToolTip");
            SetToolTexts("SelectInMap", "DataBrowserToolSelectInMapCaption", "DataBrowserToolSelectInMapToolTip");
            SetToolTexts("ShowInMap", "DataBrowserToolShowInMapCaption", "DataBrowserToolShowInMapToolTip");
            SetToolTexts("First", "DataBrowserToolFirstCaption", "DataBrowserToolFirstToolTip");
            SetToolTexts("Previous", "DataBrowserToolPreviousCaption", "DataBrowserToolPreviousToolTip");
            SetToolTexts("Next", "DataBrowserToolNextCaption", "DataBrowserToolNextToolTip");
            SetToolTexts("Last", "DataBrowserToolLastCaption", "DataBrowserToolLastToolTip");
            SetToolTexts("ZoomIn", "DataBrowserToolZoomInCaption", "DataBrowserToolZoomInToolTip");
            SetToolTexts("ZoomOut", "DataBrowserToolZoomOutCaption", "DataBrowserToolZoomOutToolTip");
            SetToolTexts("PageZoom", "DataBrowserToolPageZoomCaption", "DataBrowserToolPageZoomToolTip");
            SetToolTexts("Save", "DataBrowserToolSaveCaption", "DataBrowserToolSaveToolTip");
            SetToolTexts("ReportChart", "DataBrowserToolReportChartCaption", "DataBrowserToolReportChartToolTip");
            SetToolTexts("ReportMap", "DataBrowserToolReportMapCaption", "DataBrowserToolReportMapToolTip");
            SetToolTexts("ReportSummary", "DataBrowserToolReportSummaryCaption", "DataBrowserToolReportSummaryToolTip");
            SetToolTexts("ReportList", "DataBrowserToolReportListCaption", "DataBrowserToolReportListToolTip");
            SetToolTexts("AddColumnGroup", "DataBrowserToolAddColumnGroupCaption", "DataBrowserToolAddColumnGroupToolTip");
            SetToolTexts("ViewObjects", "DataBrowserToolViewObjectsCaption", "DataBrowserToolViewObjectsToolTip");
            SetToolTexts("ViewStatistics", "DataBrowserToolViewStatisticsCaption", "DataBrowserToolViewStatisticsToolTip");
            SetToolTexts("ViewChart", "DataBrowserToolViewChartCaption", "DataBrowserToolViewChartToolTip");
            SetToolTexts("ViewReport", "DataBrowserToolViewReportCaption", "DataBrowserToolViewReportToolTip");
            SetToolTexts("RemoveSelectedObjects", "DataBrowserToolRemoveSelectedObjectsCaption", "DataBrowserToolRemoveSelectedObjectsToolTip");
            SetToolTexts("TransferObjects", "DataBrowserToolTransferObjectsCaption", "DataBrowserToolTransferObjectsToolTip");
            SetToolTexts("ChartBar", "DataBrowserToolChartBarCaption", "DataBrowserToolChartBarToolTip");
            SetToolTexts("ChartPie", "DataBrowserToolChartPieCaption", "DataBrowserToolChartPieToolTip");
            SetToolTexts("ChartScatter", "DataBrowserToolChartScatterCaption", "DataBrowserToolChartScatterToolTip");
            // A null tooltip key makes SetToolTexts skip the tooltip, so these tools keep whatever
            // tooltip text they already had.
            SetToolTexts("ChartWhisker", "DataBrowserToolChartWhiskerCaption", null);
            SetToolTexts("ChartDistribution", "DataBrowserToolChartDistributionCaption", null);
            SetToolTexts("LabelGroup", "DataBrowserToolLabelGroup", null);
            SetToolTexts("LabelLayer", "DataBrowserToolLabelLayer", null);
            SetToolTexts("LabelCompare", "DataBrowserToolLabelCompare", null);
            // These tooltips depend on the LabelGroup, LabelLayer and LabelCompare captions being
            // set first. A caption such as "Layer:" would give the tooltip "Layer".
            ultraToolbarsManager1.Tools["GroupCombo"].SharedProps.ToolTipText = CaptionWithoutLastChar("LabelGroup");
            ultraToolbarsManager1.Tools["LayerCombo"].SharedProps.ToolTipText = CaptionWithoutLastChar("LabelLayer");
            ultraToolbarsManager1.Tools["CompareCombo"].SharedProps.ToolTipText = CaptionWithoutLastChar("LabelCompare");
            SetToolTexts("Settings", "DataBrowserToolSettingsCaption", "DataBrowserToolSettingsToolTip");
            SetToolTexts("CustomizeGroups", "DataBrowserToolCustomizeGroupsCaption", "DataBrowserToolCustomizeGroupsTooltip");
            SetToolTexts("ReportView", "DataBrowserToolReportViewCaption", "DataBrowserToolReportViewTooltip");
            SetToolTexts("Filter", "DataBrowserToolFilterCaption", "DataBrowserToolFilterTooltip");
            SetToolTexts("FilterDelete", "DataBrowserToolFilterDeleteCaption", "DataBrowserToolFilterDeleteTooltip");
            SetToolTexts("ListComponents", "DataBrowserToolListComponentsCaption", "DataBrowserToolListComponentsTooltip");
            SetToolTexts("ChartComponents", "DataBrowserToolChartComponentsCaption", "DataBrowserToolChartComponentsTooltip");
            SetToolTexts("SummaryComponents", "DataBrowserToolSummaryComponentsCaption", "DataBrowserToolSummaryComponentsTooltip");
            SetToolTexts("ChartRange", "DataBrowserToolChartRangesCaption", "DataBrowserToolChartRangesTooltip");
            SetToolTexts("OpenDnBPage", "DataBrowserToolOpenDnBPageCaption", "DataBrowserToolOpenDnBPageTooltip");
        }

        /// <summary>
        /// Both texts come from DataManager.StringTable.Get with an empty argument array, so no
        /// format arguments are supplied to the looked-up strings.
        /// </summary>
        private void SetToolTexts(string ToolKey, string CaptionKey, string ToolTipKey) {
            ToolBase Tool = ultraToolbarsManager1.Tools[ToolKey];
            Tool.SharedProps.Caption = DataManager.StringTable.Get(CaptionKey, new object[0]);
            if (ToolTipKey != null) {
                Tool.SharedProps.ToolTipText = DataManager.StringTable.Get(ToolTipKey, new object[0]);
            }
        }

        /// <summary>
        /// Drops exactly one trailing character of the tool's current caption, so the caption must
        /// have at least one character.
        /// </summary>
        private string CaptionWithoutLastChar(string ToolKey) {
            string Caption = ultraToolbarsManager1.Tools[ToolKey].SharedProps.Caption;
            return Caption.Substring(0, Caption.Length - 1);
        }

        /// <summary>
        /// The handlers are removed with new delegate instances, which works because delegate
        /// equality compares target and method. Removing them stops the long-lived application
        /// object from calling into this control after disposal.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
            GuiComponentAccessor.Instance.RegioApplication.ZoomRectChanged -= new ZoomRectChangedHandler(RegioApplication_ZoomRectChanged);
            GuiComponentAccessor.Instance.RegioApplication.SettingChanged -= new SettingChangedHandler(RegioApplication_SettingChanged);
            GuiComponentAccessor.Instance.RegioApplication.MapContentChanged -= new MapContentChangedHandler(RegioApplication_MapContentChanged);
            GuiComponentAccessor.Instance.RegioApplication.MapLayerStateChanged -= new MapLayerStateChangedHandler(RegioApplication_MapLayerStateChanged);
            GuiComponentAccessor.Instance.RegioApplication.LayerContentChanged -= new LayerContentChangedHandler(RegioApplication_LayerContentChanged);
        }

        /// <summary>
        /// When the layer is unchanged and AddObjects is true, the new keys are merged into the
        /// current ones. For example, current [1, 2] plus new [2, 3] gives [1, 2, 3]. A different
        /// layer always replaces the keys, even when AddObjects is true.
        /// </summary>
        public void SetInfoObjects(Layer layer, int[] ObjKeys, bool AddObjects) {
            bool bReload;
            bReload = _InfoLayer != layer;
            _InfoLayer = layer;
            if (AddObjects && !bReload) {
                _InfoObjectKeys = MergeKeys(ObjKeys, _InfoObjectKeys);
            } else {
                _InfoObjectKeys = ObjKeys;
            }
            // Only a layer change loads the report configuration; for the same layer the existing
            // configuration is kept and just the filtered keys are recomputed.
            if (bReload) {
                LoadReportConfiguration();
            } else {
                CalculateFilteredInfoObjects();
            }
            RefreshData();
            // Calling the tab handler with null event arguments updates whichever tab is currently
            // selected for the new data.
            ultraTabControl1_SelectedTabChanged(this, null);
        }

        public Layer InfoLayer {
            get { return _InfoLayer; }
        }

        public Layout DisplayLayout {
            get { return _DisplayLayout; }
            set { _DisplayLayout = value; }
        }

        /// <summary>
        /// Does nothing when no report configuration exists yet, such as before SetInfoObjects has
        /// loaded one.
        /// </summary>
        public void SaveSettings() {
            if (_ReportConfiguration != null) {
                _ReportConfiguration.SaveSettings();
            }
        }

        /// <summary>
        /// Needs _ReportConfiguration and _InfoLayer to be set. An inactive filter, or one with no
        /// extended selection text, yields an empty array rather than all info object keys.
        /// </summary>
        private void CalculateFilteredInfoObjects() {
            if (_ReportConfiguration.InfoFilterActive && _ReportConfiguration.InfoFilter.ExtendedSelectionText != null) {
                _FilteredInfoObjectKeys = _InfoLayer.FilterKeys(_ReportConfiguration.InfoFilter.ExtendedSelectionText, _InfoObjectKeys);
            } else {
                _FilteredInfoObjectKeys = new int[] { };
            }
        }

        /// <summary>
        /// The result keeps ObjKeys2 in its original order and appends each key from ObjKeys not
        /// already present. Duplicates inside ObjKeys are also skipped, because Keys grows as items
        /// are added. List.Contains is a linear search, so the cost grows with the product of both
        /// lengths.
        /// </summary>
        private int[] MergeKeys(int[] ObjKeys, int[] ObjKeys2) {
            List<int> Keys;
            Keys = new List<int>(ObjKeys2);
            foreach (int item in ObjKeys) {
                if (!Keys.Contains(item)) {
                    Keys.Add(item);
                }
            }
            return Keys.ToArray();
        }

        /// <summary>
        /// The combo's first item is compared with the info layer by reference through the object
        /// cast. If it already matches, the list is kept and only the value-changed handling runs.
        /// </summary>
        private void RefreshData() {
            ComboBoxTool LayerCombo = (ComboBoxTool)ultraToolbarsManager1.Tools["LayerCombo"];
            if (LayerCombo.ValueList.ValueListItems.Count > 0 && (object)_InfoLayer == LayerCombo.ValueList.ValueListItems[0].DataValue) {
                LayerCombo_ValueChanged();
                return;
            }
            // _HaltOnLayerChanged stays true while the list is cleared, filled and its index set.
            // It is then cleared before the single explicit LayerCombo_ValueChanged call, which
            // runs with the final selection.
            _HaltOnLayerChanged = true;
            LayerCombo.ValueList.ValueListItems.Clear();
            // The info layer is always item 0, which is what the early-return check above compares
            // against. The layers returned by GetDataLayers for it follow after it.
            LayerCombo.ValueList.ValueListItems.Add(_InfoLayer);
            foreach (object item in DataManager.DataManagerInstance.GetDataLayers(_InfoLayer)) {
                LayerCombo.ValueList.ValueListItems.Add(item);
            }
            // Selecting index 0 makes the info layer the active combo value after every rebuild.
            LayerCombo.SelectedIndex = 0;
            _HaltOnLayerChanged = false;
            LayerCombo_ValueChanged();
        }

        #endregion
    }
}
