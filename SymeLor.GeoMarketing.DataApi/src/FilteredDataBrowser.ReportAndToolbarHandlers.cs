/*
 * Handles the report side of the filtered data browser. It maps the chosen info objects onto the
 * report target layer, finding a relation between the two layers or building a default one. It
 * renders a PDF report of those objects into the embedded viewer and routes toolbar clicks, key
 * presses and value changes to navigation, zoom, chart, filter and report actions. The methods
 * share the fields for the info, filtered and target object keys, the cached
 * _InfoToTargetRelation, _ReportTargetConfiguration and _LastPageZoom. CalculateDependentObjects
 * must fill _TargetObjectKeys before GetReport runs, because GetReport uses the keys as they stand
 * and never recomputes them.
 */
using System;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using Infragistics.Win.UltraWinToolbars;
using Infragistics.Win.UltraWinTabControl;
using System.IO;
using System.Drawing.Printing;
using SymeLor.GeoMarketing.Shared;
using Infragistics.Win.UltraWinChart;
using System.Globalization;
using Infragistics.UltraChart.Resources.Appearance;
using Infragistics.UltraChart.Core.Layers;
using Infragistics.UltraChart.Shared.Styles;
using Infragistics.UltraChart.Core.Primitives;
using Infragistics.UltraChart.Data;
using O2S.Components.PDFView4NET;
using O2S.Components.PDFView4NET.Printing;
using SymeLor.GeoMarketing.Reporting;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using O2S.Components.PDFView4NET.Annotations;
namespace SymeLor.GeoMarketing.DataApi
{
    /// <summary>
    /// Shows the Data.
    /// </summary>
    internal partial class FilteredDataBrowser : UserControl
    {
        /// <summary>
        /// Computes _TargetObjectKeys for the report target layer. If the LayerCombo value is not a
        /// Layer, it returns and leaves the keys unchanged. When the info and target layers differ,
        /// it converts the info keys through a relation between the layers. When they are the same
        /// layer, it only calls CalculateFilteredInfoObjects.
        /// </summary>
        private void CalculateDependentObjects()
        {
            ComboBoxTool tool = (ComboBoxTool)this.ultraToolbarsManager1.Tools["LayerCombo"];
            if (!(tool.Value is SymeLor.GeoMarketing.Api.Layer))
            {
                // No valid report target chosen
                return;
            }
            // Starts from the unfiltered info keys and switches to the filtered ones only when the
            // info filter is active. The same-layer branch does not use this variable.
            int[] infoObjectKeys = _InfoObjectKeys;
            if (_InfoLayer != _TargetLayer)
            {
                if (_ReportConfiguration.InfoFilterActive)
                {
                    infoObjectKeys = _FilteredInfoObjectKeys;
                }
                // The layers are different and therefore relations have to be used to switch from one
                // layer to the other.
                if (_InfoToTargetRelation == null || _InfoToTargetRelation.FromLayer != _InfoLayer || _InfoToTargetRelation.ToLayer != _TargetLayer)
                {
                    // Try to find an instance-independent relation. Cannot calculate the
                    // instance-dependent because there the combination of instances is queried.
                    _InfoToTargetRelation = SymeLor.GeoMarketing.Gui.GuiComponentAccessor.Instance.RegioApplication.Project.GetRelation(_InfoLayer, _TargetLayer);
                    // The cached relation is reused only when it runs exactly from _InfoLayer to
                    // _TargetLayer. A relation found the other way round is looked up again on
                    // every call.
                    if (_InfoToTargetRelation == null)
                    {
                        // Could not find the relation, try to create one
                        _InfoToTargetRelation = GetDefaultRelation(_InfoLayer, _TargetLayer);
                    }
                }

                // GetDefaultRelation can also return null, so both the lookup and the fallback may
                // leave no relation.
                if (_InfoToTargetRelation != null)
                {
                    // The relation found or created may point from target to info, as hierarchy
                    // relations built with the target as owner do. In that case the keys are
                    // converted with the ToFrom variant.
                    if (_InfoToTargetRelation.FromLayer == _InfoLayer)
                    {
                        // An active target filter passes its ExtendedSelectionText so the
                        // conversion narrows the target objects it returns.
                        if (_ReportTargetConfiguration.FilterActive)
                        {
                            _TargetObjectKeys = _InfoToTargetRelation.ConvertObjectKeys_FromTo(infoObjectKeys, _ReportTargetConfiguration.Filter.ExtendedSelectionText);
                        }
                        else
                        {
                            _TargetObjectKeys = _InfoToTargetRelation.ConvertObjectKeys_FromTo(infoObjectKeys);
                        }
                    }
                    else
                    {
                        if (_ReportTargetConfiguration.FilterActive)
                        {
                            _TargetObjectKeys = _InfoToTargetRelation.ConvertObjectKeys_ToFrom(infoObjectKeys, _ReportTargetConfiguration.Filter.ExtendedSelectionText);
                        }
                        else
                        {
                            _TargetObjectKeys = _InfoToTargetRelation.ConvertObjectKeys_ToFrom(infoObjectKeys);
                        }
                    }
                }
                else
                {
                    // Without any relation the target set becomes empty rather than keeping keys
                    // from an earlier layer pair.
                    _TargetObjectKeys = new int[0];
                }
            }
            else
            {
                CalculateFilteredInfoObjects();
            }
        }

        /// <summary>
        /// Builds a relation in the project when none exists, trying cases in order: source owns
        /// target, target owns source, buffer source through its object layer, then any pair with
        /// an object layer. Returns null when either layer is a Value layer or no case applies.
        /// </summary>
        private SymeLor.GeoMarketing.Api.Relation GetDefaultRelation(SymeLor.GeoMarketing.Api.Layer source, SymeLor.GeoMarketing.Api.Layer target)
        {
            if (source.IsOwnerLayerOf(target))
            {
                // There exists a superior hierarchy layer, so use it.
                return SymeLor.GeoMarketing.Gui.GuiComponentAccessor.Instance.RegioApplication.Project.CreateHierarchyRelation(SymeLor.GeoMarketing.Api.Relation.GetDefaultRelationName(source.Name, target.Name, "", RelationType.Hierarchy), source, target);
            }
            // Here the relation is created with the target as its from-layer, so the caller
            // converts the keys in the ToFrom direction.
            if (target.IsOwnerLayerOf(source))
            {
                // There exists a superior hierarchy layer, so use it.
                return SymeLor.GeoMarketing.Gui.GuiComponentAccessor.Instance.RegioApplication.Project.CreateHierarchyRelation(SymeLor.GeoMarketing.Api.Relation.GetDefaultRelationName(target.Name, source.Name, "", RelationType.Hierarchy), target, source);
            }

            // Value layers never get a default relation and fall straight through to null.
            if (source.Type != SymeLor.GeoMarketing.Api.LayerType.Value && target.Type != SymeLor.GeoMarketing.Api.LayerType.Value)
            {
                if (source.Type == SymeLor.GeoMarketing.Api.LayerType.Buffer)
                {
                    // Takes the first BufferToObject relation of the buffer whose to-layer is an
                    // Object layer. If there is none, a buffer source still falls through to the
                    // object-layer case below.
                    SymeLor.GeoMarketing.Api.Relation[] relations = SymeLor.GeoMarketing.Gui.GuiComponentAccessor.Instance.RegioApplication.Project.GetLayerRelations(source);
                    for (int i = 0; i < relations.Length; i++)
                    {
                        if (relations[i].Type == RelationType.BufferToObject && relations[i].ToLayer.Type == SymeLor.GeoMarketing.Api.LayerType.Object)
                        {
                            // There exists an object layer from which the buffer is generated, so transfer from the buffer (X) to the
                            // source layer (A), then from the object layer (B) to the target layer (Y), like A--X | B--Y
                            SymeLor.GeoMarketing.Api.Relation bufferSourceGeoPosRelation = SymeLor.GeoMarketing.Gui.GuiComponentAccessor.Instance.RegioApplication.Project.CreateGeoPositionRelation(SymeLor.GeoMarketing.Api.Relation.GetDefaultRelationName(relations[i].ToLayer.Name, target.Name, "", RelationType.GeoPosition), relations[i].ToLayer, target);
                            // Chains the buffer-to-object relation with the new object-to-target
                            // geo-position relation into one inferred relation. The object layer's
                            // name goes into the relation name.
                            return SymeLor.GeoMarketing.Gui.GuiComponentAccessor.Instance.RegioApplication.Project.CreateInferredRelation(SymeLor.GeoMarketing.Api.Relation.GetDefaultRelationName(source.Name, target.Name, relations[i].ToLayer.Name, RelationType.Inferred), new SymeLor.GeoMarketing.Api.Relation[] { relations[i], bufferSourceGeoPosRelation });
                        }

                    }
                }
                // A column-value relation found from layer metadata takes precedence over the
                // geo-position relation created below.
                if (source.Type == SymeLor.GeoMarketing.Api.LayerType.Object || target.Type == SymeLor.GeoMarketing.Api.LayerType.Object)
                {
                    SymeLor.GeoMarketing.Api.Relation columnRelation = GetColumnRelation(source, target);
                    if (columnRelation != null)
                    {
                        return columnRelation;
                    }
                    // One of the layers has positional semantic, so switch from positions to cluster of attributes.
                    return SymeLor.GeoMarketing.Gui.GuiComponentAccessor.Instance.RegioApplication.Project.CreateGeoPositionRelation(SymeLor.GeoMarketing.Api.Relation.GetDefaultRelationName(source.Name, target.Name, "", RelationType.Hierarchy), source, target);
                }
            }
            return null;
        }

        /// <summary>
        /// Looks for a target column whose ColumnMatchLayerKey metadata points to the source layer.
        /// The source needs non-blank LayerKey and LayerVersion metadata, otherwise the result is
        /// null. A case-insensitive exact match on "key:version" returns at once. Otherwise the
        /// last column that starts with the key's table part and ends with the version is returned,
        /// or null if none does.
        /// </summary>
        private SymeLor.GeoMarketing.Api.Relation GetColumnRelation(SymeLor.GeoMarketing.Api.Layer source, SymeLor.GeoMarketing.Api.Layer target)
        {
            string sourceMatch = null;
            string sourceTableMatch = null;
            string sourceVersionMatch = null;
            string columnMatch = null;
            SymeLor.GeoMarketing.Api.Relation columnRelation = null;
            if (source.Metadata.ContainsKey("LayerKey") && source.Metadata.ContainsKey("LayerVersion"))
            {
                // Both metadata values must be non-blank. A blank one means no column relation at
                // all, not a looser match.
                if (source.Metadata["LayerKey"].Trim() == "")
                {
                    return null;
                }
                if (source.Metadata["LayerVersion"].Trim() == "")
                {
                    return null;
                }
                // Example: LayerKey "geo.regions.plz5" and LayerVersion "v3" give sourceMatch
                // "geo.regions.plz5:v3", sourceTableMatch "geo.regions" and sourceVersionMatch
                // "v3".
                sourceMatch = source.Metadata["LayerKey"] + ":" + source.Metadata["LayerVersion"];
                string tmp = source.Metadata["LayerKey"];
                int point = tmp.LastIndexOf('.');
                // A key with no '.' or with '.' only at position 0 leaves sourceTableMatch null,
                // so only exact matches can succeed.
                if (point > 0)
                {
                    sourceTableMatch = tmp.Substring(0, point);
                }
                sourceVersionMatch = source.Metadata["LayerVersion"];
                foreach (SymeLor.GeoMarketing.Api.Column targetColumn in target.Columns)
                {
                    if (targetColumn.Metadata.ContainsKey("ColumnMatchLayerKey"))
                    {
                        columnMatch = targetColumn.Metadata["ColumnMatchLayerKey"];
                        // With the example above, a column tagged "GEO.REGIONS.PLZ5:V3" matches
                        // exactly, and the relation is created with false as its last argument.
                        if (columnMatch.ToLower(CultureInfo.InvariantCulture) == sourceMatch.ToLower(CultureInfo.InvariantCulture))
                        {
                            return SymeLor.GeoMarketing.Gui.GuiComponentAccessor.Instance.RegioApplication.Project.CreateColumnValueRelation(source.Name + " -col-> " + target.Name, source.IdColumn, targetColumn, false);
                        }
                        // A column tagged "geo.regions.plz8:v3" matches only loosely: it starts
                        // with "geo.regions" and ends with "v3". The relation is created with
                        // true, and the loop goes on in case an exact match follows.
                        if (sourceTableMatch != null && columnMatch.ToLower(CultureInfo.InvariantCulture).StartsWith(sourceTableMatch.ToLower(CultureInfo.InvariantCulture)) && columnMatch.ToLower(CultureInfo.InvariantCulture).EndsWith(sourceVersionMatch.ToLower(CultureInfo.InvariantCulture)))
                        {
                            columnRelation = SymeLor.GeoMarketing.Gui.GuiComponentAccessor.Instance.RegioApplication.Project.CreateColumnValueRelation(source.Name + " -col-> " + target.Name, source.IdColumn, targetColumn, true);
                        }
                    }
                }
            }
            return columnRelation;
        }

        /// <summary>
        /// Renders a PDF report for the current info and target objects and shows it in
        /// pdfPageView1. The control is disabled while it runs and re-enabled in the finally block,
        /// even when rendering throws.
        /// </summary>
        private void GetReport()
        {
            try
            {
                // The guards run before anything is disabled, so an early return leaves the
                // previous report and the UI untouched.
                if (_InfoObjectKeys.Length == 0)
                {
                    // Nothing selected so no report
                    return;
                }
                // Tab index 3 is the report tab, the same one the ViewReport button selects, so
                // reports are only built while visible.
                if (ultraTabControl1.SelectedTab == null || ultraTabControl1.SelectedTab.Index != 3)
                {
                    // Not on report tab page, so no update
                    return;
                }
                // With all four sections switched off, the previous report stays in the viewer.
                if (_ReportTargetConfiguration.ShowSummary == false && _ReportTargetConfiguration.ShowCharts == false && _ReportTargetConfiguration.ShowObjects == false && _ReportTargetConfiguration.ShowMap == false)
                {
                    // There would be no report, so do not create it.
                    return;
                }
                this.Enabled = false;

                Progress progress = new Progress("CreateReport", 0, 25, 0);
                progress.CanCancel = false;
                progress.Text = DataManager.StringTable.Get("DataBrowserGetReportProgressText");
                progress.Value++;
                SymeLor.GeoMarketing.Gui.GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressStart(progress);

                // The PDFNavi tools are disabled while the document is replaced and enabled again
                // near the end. An exception leaves them disabled.
                for (int i = 0; i < this.ultraToolbarsManager1.Toolbars["PDFNavi"].Tools.Count; i++)
                {
                    this.ultraToolbarsManager1.Toolbars["PDFNavi"].Tools[i].SharedProps.Enabled = false;
                }
                progress.Value++;
                SymeLor.GeoMarketing.Gui.GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressStep(progress);
                ComboBoxTool comboBox = (ComboBoxTool)this.ultraToolbarsManager1.Tools["GroupCombo"];
                // The group properties are taken from the GroupCombo items in list order. Each
                // item's DataValue must be a ColumnGroupProperties.
                ColumnGroupProperties[] groups = new ColumnGroupProperties[comboBox.ValueList.ValueListItems.Count];
                for (int i = 0; i < groups.Length; i++)
                {
                    groups[i] = (ColumnGroupProperties)comboBox.ValueList.ValueListItems[i].DataValue;
                }
                // Compare groups are refilled with the compare keys only when both are set.
                // Otherwise they are passed to the report manager as they are.
                if (_CompareGroups != null && _CompareObjectKeys != null)
                {
                    for (int i = 0; i < _CompareGroups.Length; i++)
                    {
                        _CompareGroups[i].FillWithData(_CompareObjectKeys);
                    }
                }
                // A new manager is created per report. It gets the filtered info keys when the
                // info filter is active, the target keys last computed by
                // CalculateDependentObjects, and the calculations of the statistics sheet.
                this._ReportManager = new DataReportManager(this._InfoLayer, this._TargetLayer, this._DisplayLayout, _ReportConfiguration.InfoFilterActive ? _FilteredInfoObjectKeys : this._InfoObjectKeys, _TargetObjectKeys, ((SummarySheetView)fpStatistics.Sheets[0]).GetCalculations());
                // Column widths are copied only when the objects sheet is a SelectionSheetView.
                // Any other sheet type passes null.
                if (fpObjects.Sheets[0] is SelectionSheetView)
                {
                    this._ReportManager.TargetColumnWidths = ((SelectionSheetView)fpObjects.Sheets[0]).GetColumnWidths();
                }
                else
                {
                    this._ReportManager.TargetColumnWidths = null;
                }

                this._ReportManager.ReportTargetConfiguration = _ReportTargetConfiguration;
                this._ReportManager.CompareLayer = _CompareLayer;
                this._ReportManager.CompareObjectKeys = _CompareObjectKeys;
                this._ReportManager.ShowSummary = _ReportTargetConfiguration.ShowSummary;
                this._ReportManager.ShowChart = _ReportTargetConfiguration.ShowCharts;
                this._ReportManager.ShowList = _ReportTargetConfiguration.ShowObjects;
                this._ReportManager.ShowMap = _ReportTargetConfiguration.ShowMap;
                this._ReportManager.GroupProperties = groups;
                this._ReportManager.CompareGroups = _CompareGroups;
                this._ReportManager.Progress = progress;
                using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
                {
                    this._ReportManager.RenderReport(stream);
                    // Each step is capped at Maximum so the value never passes the range the
                    // Progress object was created with.
                    if (progress.Value < progress.Maximum)
                    {
                        progress.Value++;
                    }
                    SymeLor.GeoMarketing.Gui.GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressStep(progress);
                    // Rewinds the stream so Load reads the PDF from its first byte, wherever
                    // rendering left the position.
                    stream.Position = 0;
                    // PageNumber is zero-based, as the page box handler shows by subtracting one
                    // from the typed number.
                    this.pdfPageView1.PageNumber = 0;
                    this.pdfDocument1.Load(stream);
                    this.pdfPageView1.Document = this.pdfDocument1;
                }
                if (progress.Value < progress.Maximum)
                {
                    progress.Value++;
                }
                SymeLor.GeoMarketing.Gui.GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressStep(progress);

                // _LastPageZoom holds a percentage when positive, or -1 for fit width, -2 for fit
                // page and -3 for fit height. Those codes map to combo indices 9, 10 and 11, so
                // the combo's item order must stay in step. Example: 150 shows "150%".
                if (_LastPageZoom > 0)
                {
                    ((TextBoxTool)(ComboBoxTool)ultraToolbarsManager1.Tools["PageZoom"]).Text = _LastPageZoom + "%";
                }
                else if (_LastPageZoom == -3)
                {
                    ((ComboBoxTool)ultraToolbarsManager1.Tools["PageZoom"]).SelectedIndex = 11;
                }
                else if (_LastPageZoom == -1)
                {
                    ((ComboBoxTool)ultraToolbarsManager1.Tools["PageZoom"]).SelectedIndex = 9;
                }
                else if (_LastPageZoom == -2)
                {
                    ((ComboBoxTool)ultraToolbarsManager1.Tools["PageZoom"]).SelectedIndex = 10;
                }

                ((LabelTool)ultraToolbarsManager1.Tools["PagesCount"]).SharedProps.Caption = "/ " + this.pdfDocument1.Pages.Count;

                if (progress.Value < progress.Maximum)
                {
                    progress.Value++;
                }
                SymeLor.GeoMarketing.Gui.GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressStep(progress);
                // Reuses the page-change handler, passing null event arguments, once the new
                // document is shown.
                this.pdfPageView1_PageNumberChanged(this, null);
                this.pdfPageView1.Cursor = System.Windows.Forms.Cursors.Default;

                for (int i = 0; i < this.ultraToolbarsManager1.Toolbars["PDFNavi"].Tools.Count; i++)
                {
                    this.ultraToolbarsManager1.Toolbars["PDFNavi"].Tools[i].SharedProps.Enabled = true;
                }


                // Jumps to Maximum before the reset, whatever steps the report manager took in
                // between.
                progress.Value = progress.Maximum;
                SymeLor.GeoMarketing.Gui.GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressStep(progress);
                SymeLor.GeoMarketing.Gui.GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressReset(progress);
            }
            finally
            {
                this.Enabled = true;
            }
        }

        /// <summary>
        /// Runs the action bound to each toolbar key. After the switch, every click is checked
        /// again for configuration state buttons, which control the list columns and the group
        /// options.
        /// </summary>
        private void ultraToolbarsManager1_ToolClick(object sender, ToolClickEventArgs e)
        {
            switch (e.Tool.Key)
            {
                case "Print":
                    this.Print(SymeLor.GeoMarketing.Gui.GuiComponentAccessor.Instance.RegioApplication.PrintDocument, true);
                    break;
                case "FitInMap":
                    FireFitInKeys();
                    break;
                case "SelectInMap":
                    FireSelectKeys();
                    break;
                case "ShowInMap":
                    FireShowKeys();
                    break;
                case "First":
                    this.pdfPageView1.GoToFirstPage();
                    break;
                case "Previous":
                    this.pdfPageView1.GoToPrevPage();
                    break;
                case "Next":
                    this.pdfPageView1.GoToNextPage();
                    break;
                case "Last":
                    this.pdfPageView1.GoToLastPage();
                    break;
                case "ZoomIn":
                    this.ZoomIn();
                    break;
                case "ZoomOut":
                    this.ZoomOut();
                    break;
                case "Save":
                    this.Save();
                    break;
                case "ReportChart":
                    // Each report toggle copies its checked state into the target configuration
                    // and rebuilds the report. With all four toggles off, GetReport returns
                    // without building one.
                    _ReportTargetConfiguration.ShowCharts = ((StateButtonTool)ultraToolbarsManager1.Tools["ReportChart"]).Checked;
                    this.GetReport();
                    break;
                case "ReportSummary":
                    _ReportTargetConfiguration.ShowSummary = ((StateButtonTool)ultraToolbarsManager1.Tools["ReportSummary"]).Checked;
                    this.GetReport();
                    break;
                case "ReportList":
                    _ReportTargetConfiguration.ShowObjects = ((StateButtonTool)ultraToolbarsManager1.Tools["ReportList"]).Checked;
                    this.GetReport();
                    break;
                case "ReportMap":
                    _ReportTargetConfiguration.ShowMap = ((StateButtonTool)ultraToolbarsManager1.Tools["ReportMap"]).Checked;
                    this.GetReport();
                    break;
                case "ViewObjects":
                    // Tabs 0 to 3 are objects, statistics, chart and report. GetReport depends on
                    // the report tab being index 3.
                    this.ultraTabControl1.SelectedTab = this.ultraTabControl1.Tabs[0];
                    break;
                case "ViewStatistics":
                    this.ultraTabControl1.SelectedTab = this.ultraTabControl1.Tabs[1];
                    break;
                case "ViewChart":
                    this.ultraTabControl1.SelectedTab = this.ultraTabControl1.Tabs[2];
                    break;
                case "ViewReport":
                    this.ultraTabControl1.SelectedTab = this.ultraTabControl1.Tabs[3];
                    break;
                case "RemoveSelectedObjects":
                    this.RemoveSelectedObjects();
                    break;
                case "TransferObjects":
                    this.TransferObjects();
                    break;
                case "ChartBar":
                    this.SetChart(ColumnGroupChartType.Bar);
                    break;
                case "ChartPie":
                    this.SetChart(ColumnGroupChartType.Pie);
                    break;
                // The tool keys differ from the chart types: ChartScatter selects Deviation and
                // ChartWhisker selects Quantile.
                case "ChartScatter":
                    this.SetChart(ColumnGroupChartType.Deviation);
                    break;
                case "ChartWhisker":
                    this.SetChart(ColumnGroupChartType.Quantile);
                    break;
                case "ChartDistribution":
                    this.SetChart(ColumnGroupChartType.Distribution);
                    break;
                case "ChartRange":
                    this.SetChart(ColumnGroupChartType.Ranges);
                    break;
                case "Filter":
                    this.SetFilter();
                    break;
                case "FilterDelete":
                    this.DeleteFilter();
                    break;
                case "OpenDnBPage":
                    this.OpenDnBPage();
                    break;
            }
            // This second stage also runs after the switch above has handled a key, so a button
            // can trigger both.
            if (e.Tool is StateButtonTool && this.ToolIsConfigStateButtonTool((StateButtonTool)e.Tool))
            {
                StateButtonTool button = (StateButtonTool)this.ultraToolbarsManager1.Tools[e.Tool.Key];
                // A Column tag marks a list-column button. ListColumnKeys is rebuilt from the
                // checked state of every button in the ListComponents popup, in menu order, not
                // updated for the clicked one alone.
                if (button.Tag is SymeLor.GeoMarketing.Api.Column)
                {
                    _ReportTargetConfiguration.ListColumnKeys.Clear();
                    foreach (ToolBase tool in ((PopupMenuTool)ultraToolbarsManager1.Tools["ListComponents"]).Tools)
                    {
                        if (((StateButtonTool)ultraToolbarsManager1.Tools[tool.Key]).Checked)
                        {
                            _ReportTargetConfiguration.ListColumnKeys.Add(((SymeLor.GeoMarketing.Api.Column)ultraToolbarsManager1.Tools[tool.Key].Tag).Key);
                        }
                    }
                    // The report is rebuilt for a column change only when the list section is
                    // shown.
                    if (((StateButtonTool)ultraToolbarsManager1.Tools["ReportList"]).Checked)
                    {
                        GetReport();
                    }
                }
                else if (button.Tag is ColumnGroupProperties)
                {
                    // A key ending in "summary" toggles the group in the statistics. Any other
                    // group button toggles it in the charts, and the report is rebuilt only when
                    // that section is shown.
                    if (button.Key.EndsWith("summary"))
                    {
                        ((ColumnGroupProperties)button.Tag).ShowInStatistics = button.Checked;
                        if (((StateButtonTool)ultraToolbarsManager1.Tools["ReportSummary"]).Checked)
                        {
                            GetReport();
                        }
                    }
                    else
                    {
                        ((ColumnGroupProperties)button.Tag).ShowInCharts = button.Checked;
                        if (((StateButtonTool)ultraToolbarsManager1.Tools["ReportChart"]).Checked)
                        {
                            GetReport();
                        }
                    }
                }
            }


        }

        /// <summary>
        /// Starts the address held in the string table under DnBPage. Any exception is swallowed,
        /// so a failure shows nothing to the user.
        /// </summary>
        private void OpenDnBPage()
        {
            try
            {
                System.Diagnostics.Process.Start(DataManager.StringTable.Get("DnBPage"));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Acts only on Enter in the PageNumber or PageZoom boxes. Other keys and tools are
        /// ignored.
        /// </summary>
        private void ultraToolbarsManager1_ToolKeyUp(object sender, ToolKeyEventArgs e)
        {
            if (e.Tool.Key == "PageNumber")
            {
                if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Return)
                {
                    int result = -1;
                    // Text that does not parse is left as typed. Example: with 5 pages, "3" sets
                    // PageNumber to 2, while "9" or "0" resets the box to the current page number
                    // plus one.
                    if (int.TryParse(((TextBoxTool)ultraToolbarsManager1.Tools["PageNumber"]).Text, out result))
                    {
                        if (result <= this.pdfDocument1.PageCount && result > 0)
                        {
                            this.pdfPageView1.PageNumber = result - 1;
                        }
                        else
                        {
                            ((TextBoxTool)ultraToolbarsManager1.Tools["PageNumber"]).Text = (this.pdfPageView1.PageNumber + 1).ToString();
                        }
                    }
                }
            }
            else if (e.Tool.Key == "PageZoom")
            {
                if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Return)
                {
                    // Typed zoom text goes to ParseComboText on Enter, the same path a value
                    // change with no selected list item takes.
                    this.ParseComboText(((TextBoxTool)(ComboBoxTool)e.Tool).Text);
                }
            }
        }

        /// <summary>
        /// Handles value changes of the PageZoom, LayerCombo and GroupCombo tools. Layer and group
        /// changes are handed to their own handlers.
        /// </summary>
        private void ultraToolbarsManager1_ToolValueChanged(object sender, ToolEventArgs e)
        {
            switch (e.Tool.Key)
            {
                case "PageZoom":
                    // No selected item means the value was typed rather than picked, so the text
                    // is parsed instead.
                    if (((ComboBoxTool)e.Tool).SelectedItem == null)
                    {
                        this.ParseComboText(((TextBoxTool)(ComboBoxTool)e.Tool).Text);
                    }
                    else
                    {
                        // Only int item values are used. Anything else leaves both the zoom and
                        // _LastPageZoom unchanged.
                        if (((Infragistics.Win.ValueListItem)((ComboBoxTool)e.Tool).SelectedItem).DataValue != null && ((Infragistics.Win.ValueListItem)((ComboBoxTool)e.Tool).SelectedItem).DataValue is int)
                        {
                            int result = (int)((Infragistics.Win.ValueListItem)((ComboBoxTool)e.Tool).SelectedItem).DataValue;
                            // The choice is stored before it is applied so GetReport can restore
                            // it after loading a new document.
                            _LastPageZoom = result;
                            // Negative values are fit modes. A negative value other than -1, -2 or
                            // -3 is stored but changes nothing.
                            if (result < 0)
                            {
                                if (result == -1)
                                {
                                    // Fit to Width
                                    pdfPageView1.ZoomMode = PDFZoomMode.FitPageToWidth;
                                }
                                else if (result == -2)
                                {
                                    // Fit to Page
                                    pdfPageView1.ZoomMode = PDFZoomMode.FitPageToPage;
                                }
                                else if (result == -3)
                                {
                                    //Fit to Height
                                    this.pdfPageView1.ZoomMode = PDFZoomMode.FitPageToHeight;
                                }
                            }
                            else
                            {
                                // Zero or a positive value is passed to Zoom as a percentage.
                                this.Zoom(result);
                            }
                        }
                    }
                    break;
                case "LayerCombo":
                    LayerCombo_ValueChanged();
                    break;
                case "GroupCombo":

                    GroupCombo_ValueChanged();
                    break;
            }
        }
    }

}
