/*
 * Drives the charts and the object and statistics grids of the filtered data browser from the
 * toolbar combos and from application events. The group combo feeds SetChart, which builds a
 * DataTable for the selected column group (and its compare group, if any), picks a palette from
 * GetPaletteForChart and binds the table to ultraChart1. The layer combo resets the target layer,
 * refreshes toolbar state, then rebuilds the object sheet and the summary sheet from the info,
 * target and compare key sets that the control keeps in fields. Map, layer and setting events
 * re-run the report, directly or through the application's action queue, only when they concern
 * this control's display layout or its info and target layers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Data;

using Infragistics.UltraChart.Core.Layers;

using FarPoint.Win.Spread;

using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Api;
using Infragistics.Win.UltraWinToolbars;
using Infragistics.Win.UltraWinTabControl;
using Infragistics.UltraChart.Shared.Styles;
using Infragistics.UltraChart.Data.Series;
using Infragistics.Win.UltraWinChart;
using SymeLor.GeoMarketing.Gui.Controls;
using static SymeLor.GeoMarketing.Api.Settings;
using SymeLor.GeoMarketing.Reporting;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.DataApi
{
    internal partial class FilteredDataBrowser : UserControl
    {
        /// <summary>
        /// Redraws ultraChart1 for the group selected in the group combo. Each branch follows the
        /// same pattern: build a table, pad it if empty, set the X axis range, set the palette,
        /// bind, then set the chart type, title and axis labels.
        /// </summary>
        private void SetChart(ColumnGroupChartType chartType)
        {
            ComboBoxTool comboBoxTool = (ComboBoxTool)ultraToolbarsManager1.Tools["GroupCombo"];
            ColumnGroupProperties columnGroupProperties = (ColumnGroupProperties)comboBoxTool.Value;
            // The matching compare group is looked up and filled with the compare keys before any
            // table is built, so its Sums, PercentageOfGroup and statistics arrays are current.
            // When it is null, every branch builds tables without compare data.
            ColumnGroupProperties compareColumnGroupProperties = FindGroupInCompare(columnGroupProperties);
            if (compareColumnGroupProperties != null)
                compareColumnGroupProperties.FillWithData(_CompareObjectKeys);

            // Stores the chosen type on the group, so GroupCombo_ValueChanged draws this group
            // with the same chart type the next time it is selected.
            columnGroupProperties.ChartType = chartType;

            if (chartType == ColumnGroupChartType.Bar)
            {
                // Bar: one row per column of the group, with its absolute sum and, when a compare
                // group exists, the compare sum at the same index. The compare arrays are indexed
                // with the main group's column count.
                DataTable table = new DataTable(columnGroupProperties.GroupName);

                table.Columns.Add("Data", typeof(string));
                table.Columns.Add("Value", typeof(double));
                if (compareColumnGroupProperties != null)
                    table.Columns.Add("Compare", typeof(double));

                //Add rows
                for (int i = 0; i < columnGroupProperties.ColumnNames.Length; i++)
                {
                    if (compareColumnGroupProperties != null)
                        table.Rows.Add(columnGroupProperties.ColumnNames[i], columnGroupProperties.Sums[i], compareColumnGroupProperties.Sums[i]);
                    else
                        table.Rows.Add(columnGroupProperties.ColumnNames[i], columnGroupProperties.Sums[i]);
                }
                // An empty group still gets one placeholder row with an empty label and zero
                // values, so the chart always binds to at least one row.
                if (table.Rows.Count == 0)
                {
                    if (compareColumnGroupProperties != null)
                        table.Rows.Add("", 0, 0);
                    else
                        table.Rows.Add("", 0);
                }

                // With exactly one row, the X axis gets a fixed custom range from -2 to 3.
                // Otherwise it goes back to automatic with min and max reset to 0, so a range set
                // by an earlier single-row chart does not carry over.
                if (table.Rows.Count == 1)
                {
                    ultraChart1.Axis.X.RangeType = Infragistics.UltraChart.Shared.Styles.AxisRangeType.Custom;
                    ultraChart1.Axis.X.RangeMin = -2;
                    ultraChart1.Axis.X.RangeMax = 3;
                }
                else
                {
                    ultraChart1.Axis.X.RangeType = Infragistics.UltraChart.Shared.Styles.AxisRangeType.Automatic;
                    ultraChart1.Axis.X.RangeMin = 0;
                    ultraChart1.Axis.X.RangeMax = 0;
                }
                //Set colors
                ultraChart1.ColorModel.CustomPalette = GetPaletteForChart(false, table.Rows.Count);
                //Bind chart
                ultraChart1.DataSource = table;
                ultraChart1.DataBind();

                ultraChart1.ChartType = Infragistics.UltraChart.Shared.Styles.ChartType.ColumnChart;
                ultraChart1.Legend.Visible = false;
                ultraChart1.TitleTop.Text = DataManager.StringTable.Get("DataBrowserDiagramAbsolute", columnGroupProperties.GroupUnit);

                // Y labels are shown with thousands separators and up to two decimals.
                ultraChart1.Axis.Y.Labels.ItemFormatString = "<DATA_VALUE:###,###,##0.##>";

                ultraChart1.Axis.X.Labels.SeriesLabels.Orientation = TextOrientation.VerticalRightFacing;
                ultraChart1.Axis.X.Extent = 30;
            }
            else if (chartType == ColumnGroupChartType.Pie)
            {
                // Pie: the same row layout as the bar chart, but with percentage-of-group values.
                // The value column names come from the string table because this chart shows a
                // legend.
                DataTable table = new DataTable(columnGroupProperties.GroupName);

                //Add columns
                table.Columns.Add("Data", typeof(string));
                table.Columns.Add(DataManager.StringTable.Get("DataBrowserValue"), typeof(double));
                if (compareColumnGroupProperties != null)
                    table.Columns.Add(DataManager.StringTable.Get("DataBrowserCompare"), typeof(double));

                //Add rows
                for (int i = 0; i < columnGroupProperties.ColumnNames.Length; i++)
                {
                    if (compareColumnGroupProperties != null)
                        table.Rows.Add(columnGroupProperties.ColumnNames[i], columnGroupProperties.PercentageOfGroup[i], compareColumnGroupProperties.PercentageOfGroup[i]);
                    else
                        table.Rows.Add(columnGroupProperties.ColumnNames[i], columnGroupProperties.PercentageOfGroup[i]);
                }
                // Same placeholder row as the bar chart, so an empty group still binds one row.
                if (table.Rows.Count == 0)
                {
                    if (compareColumnGroupProperties != null)
                        table.Rows.Add("", 0, 0);
                    else
                        table.Rows.Add("", 0);
                }

                //Set colors
                ultraChart1.ColorModel.CustomPalette = GetPaletteForChart(true, table.Rows.Count + 1);
                //Bind data
                ultraChart1.DataSource = table;
                ultraChart1.DataBind();

                // Two columns means no compare data, so a single pie is drawn. Three columns
                // (value and compare) are drawn as a concentric doughnut with one ring per data
                // column.
                if (table.Columns.Count == 2)
                {
                    ultraChart1.ChartType = Infragistics.UltraChart.Shared.Styles.ChartType.PieChart;
                    ultraChart1.PieChart.OthersCategoryText = DataManager.StringTable.Get("DataBrowserPieOthersText");
                    ultraChart1.PieChart.StartAngle = 270;
                }
                else
                {
                    ultraChart1.ChartType = Infragistics.UltraChart.Shared.Styles.ChartType.DoughnutChart;
                    ultraChart1.DoughnutChart.OthersCategoryText = DataManager.StringTable.Get("DataBrowserPieOthersText");
                    ultraChart1.DoughnutChart.Concentric = true;
                    ultraChart1.DoughnutChart.StartAngle = 270;
                    ultraChart1.DoughnutChart.ConcentricSpacing = 0.1f;
                }
                ultraChart1.Legend.Visible = true;
                ultraChart1.TitleTop.Text = DataManager.StringTable.Get("DataBrowserDiagramPie", columnGroupProperties.GroupUnit);

                ultraChart1.Axis.X.Labels.SeriesLabels.Orientation = TextOrientation.VerticalRightFacing;
                ultraChart1.Axis.X.Extent = 30;
            }
            else if (chartType == ColumnGroupChartType.Deviation || chartType == ColumnGroupChartType.Quantile)
            {
                // Deviation and Quantile share a five-value box table. The column names follow the
                // deviation layout, and the quantile branch fills the same slots with minimum, 25%
                // quantile, median, 75% quantile and maximum.
                DataTable table = new DataTable(columnGroupProperties.GroupName);

                table.Columns.Add("Data", typeof(string));
                table.Columns.Add("Minimum", typeof(double));
                table.Columns.Add("Avg-Def", typeof(double));
                table.Columns.Add("Avg", typeof(double));
                table.Columns.Add("Avg+Def", typeof(double));
                table.Columns.Add("Maximum", typeof(double));

                if (chartType == ColumnGroupChartType.Quantile)
                {
                    for (int i = 0; i < columnGroupProperties.ColumnNames.Length; i++)
                    {
                        //Add rows
                        table.Rows.Add(columnGroupProperties.ColumnNames[i],
                            columnGroupProperties.Mins[i],
                            columnGroupProperties.Quantil25[i],
                            columnGroupProperties.Medians[i],
                            columnGroupProperties.Quantil75[i],
                            columnGroupProperties.Maxs[i]
                            );
                        // When compare data is present, a reference row labelled through
                        // DataBrowserRefColName is inserted right after each main row, so main and
                        // compare boxes alternate. The Sums.Length check skips compare groups that
                        // have no data.
                        if (compareColumnGroupProperties != null && compareColumnGroupProperties.Sums.Length > 0)
                        {
                            table.Rows.Add(DataManager.StringTable.Get("DataBrowserRefColName", compareColumnGroupProperties.ColumnNames[i]),
                                compareColumnGroupProperties.Mins[i],
                                compareColumnGroupProperties.Quantil25[i],
                                compareColumnGroupProperties.Medians[i],
                                compareColumnGroupProperties.Quantil75[i],
                                compareColumnGroupProperties.Maxs[i]
                                );
                        }
                    }

                    // The title uses the first entry of ObjectNames, so the group must have at
                    // least one object name here.
                    ultraChart1.TitleTop.Text = DataManager.StringTable.Get("DataBrowserDiagramQuantil", columnGroupProperties.GroupUnit, columnGroupProperties.ObjectNames[0]);
                }
                else
                {
                    // The inner box bounds are the average minus and plus the absolute standard
                    // deviation, clamped to the observed minimum and maximum. Example: min 2, avg
                    // 5, sd 4, max 8 gives max(2, 1) = 2 and min(8, 9) = 8, so the box spans the
                    // full range.
                    for (int i = 0; i < columnGroupProperties.ColumnNames.Length; i++)
                    {
                        //Add rows
                        table.Rows.Add(columnGroupProperties.ColumnNames[i],
                            columnGroupProperties.Mins[i],
                            Math.Max(columnGroupProperties.Mins[i], columnGroupProperties.Avgs[i] - columnGroupProperties.StandardDeviationAbs[i]),
                            columnGroupProperties.Avgs[i],
                            Math.Min(columnGroupProperties.Maxs[i], columnGroupProperties.Avgs[i] + columnGroupProperties.StandardDeviationAbs[i]),
                            columnGroupProperties.Maxs[i]
                            );
                        if (compareColumnGroupProperties != null && compareColumnGroupProperties.Sums.Length > 0)
                        {
                            table.Rows.Add(DataManager.StringTable.Get("DataBrowserRefColName", compareColumnGroupProperties.ColumnNames[i]),
                                compareColumnGroupProperties.Mins[i],
                                Math.Max(compareColumnGroupProperties.Mins[i], compareColumnGroupProperties.Avgs[i] - compareColumnGroupProperties.StandardDeviationAbs[i]),
                                compareColumnGroupProperties.Avgs[i],
                                Math.Min(compareColumnGroupProperties.Maxs[i], compareColumnGroupProperties.Avgs[i] + compareColumnGroupProperties.StandardDeviationAbs[i]),
                                compareColumnGroupProperties.Maxs[i]
                                );
                        }
                    }
                    ultraChart1.TitleTop.Text = DataManager.StringTable.Get("DataBrowserDiagramDeviation", columnGroupProperties.GroupUnit, columnGroupProperties.ObjectNames[0]);
                }
                // With no columns, one all-zero row keeps the box chart bindable.
                if (table.Rows.Count == 0)
                {
                    table.Rows.Add("", 0, 0, 0, 0, 0);
                }

                if (table.Rows.Count == 1)
                {
                    ultraChart1.Axis.X.RangeType = Infragistics.UltraChart.Shared.Styles.AxisRangeType.Custom;
                    ultraChart1.Axis.X.RangeMin = -2;
                    ultraChart1.Axis.X.RangeMax = 3;
                }
                else
                {
                    ultraChart1.Axis.X.RangeType = Infragistics.UltraChart.Shared.Styles.AxisRangeType.Automatic;
                    ultraChart1.Axis.X.RangeMin = 0;
                    ultraChart1.Axis.X.RangeMax = 0;
                }
                //Set colors
                ultraChart1.ColorModel.CustomPalette = GetPaletteForChart(true, table.Rows.Count + 1);
                //Bind data
                ultraChart1.DataSource = table;
                ultraChart1.DataBind();

                ultraChart1.ChartType = Infragistics.UltraChart.Shared.Styles.ChartType.BoxChart;

                ultraChart1.Axis.Y.Labels.ItemFormatString = "<DATA_VALUE:###,###,##0.##>";

                ultraChart1.BoxChart.BoxWidthFactor = 0.8;

                ultraChart1.Legend.Visible = true;

                ultraChart1.Axis.X.Labels.SeriesLabels.Orientation = TextOrientation.VerticalRightFacing;
                ultraChart1.Axis.X.Extent = 30;
            }
            else if (chartType == ColumnGroupChartType.Distribution)
            {
                // Distribution: the KeyValuePair entries of every column are concatenated into one
                // column chart, with their keys as labels and their counts as values.
                DataTable table = new DataTable(columnGroupProperties.GroupName);

                table.Columns.Add("Data", typeof(string));
                table.Columns.Add("Value", typeof(int));

                for (int i = 0; i < columnGroupProperties.ColumnNames.Length; i++)
                {
                    KeyValuePair<string, int>[] items = columnGroupProperties.Distributions[i];

                    //Add rows
                    for (int j = 0; j < items.Length; j++)
                    {
                        table.Rows.Add(items[j].Key, items[j].Value);
                    }
                    // A blank zero row separates consecutive columns but is not added after the
                    // last one. Example: two columns with 3 and 2 items give 3 + 1 + 2 = 6 rows.
                    if (i < columnGroupProperties.ColumnNames.Length - 1)
                    {
                        table.Rows.Add("", 0);
                    }
                }
                // Placeholder row for an empty distribution, so the chart still binds one row.
                if (table.Rows.Count == 0)
                {
                    table.Rows.Add("", 0);
                }

                if (table.Rows.Count == 1)
                {
                    ultraChart1.Axis.X.RangeType = Infragistics.UltraChart.Shared.Styles.AxisRangeType.Custom;
                    ultraChart1.Axis.X.RangeMin = -2;
                    ultraChart1.Axis.X.RangeMax = 3;
                }
                else
                {
                    ultraChart1.Axis.X.RangeType = Infragistics.UltraChart.Shared.Styles.AxisRangeType.Automatic;
                    ultraChart1.Axis.X.RangeMin = 0;
                    ultraChart1.Axis.X.RangeMax = 0;
                }
                //Set colors
                ultraChart1.ColorModel.CustomPalette = GetPaletteForChart(false, table.Rows.Count);
                //Bind chart
                ultraChart1.DataSource = table;
                ultraChart1.DataBind();

                ultraChart1.ChartType = Infragistics.UltraChart.Shared.Styles.ChartType.ColumnChart;
                ultraChart1.Legend.Visible = false;
                // This title reads ObjectNames[1], so the group must carry at least two object
                // names when this type is used.
                ultraChart1.TitleTop.Text = DataManager.StringTable.Get("DataBrowserDiagramDistribution", columnGroupProperties.ObjectNames[1]);

                // More than 20 rows tilts the labels to 335 degrees and reserves 100 px of axis
                // extent and a 130 px far margin. The other branch sets the far margin back to 0,
                // so switching to a short chart undoes the wide layout.
                if (table.Rows.Count > 20)
                {
                    ultraChart1.Axis.X.Labels.SeriesLabels.Orientation = TextOrientation.Custom;
                    ultraChart1.Axis.X.Labels.SeriesLabels.OrientationAngle = 335;
                    ultraChart1.Axis.X.Extent = 100;
                    ultraChart1.Axis.X.Margin.Far.MarginType = LocationType.Pixels;
                    ultraChart1.Axis.X.Margin.Far.Value = 130;
                }
                else
                {
                    ultraChart1.Axis.X.Labels.SeriesLabels.Orientation = TextOrientation.VerticalRightFacing;
                    ultraChart1.Axis.X.Extent = 30;
                    ultraChart1.Axis.X.Margin.Far.MarginType = LocationType.Pixels;
                    ultraChart1.Axis.X.Margin.Far.Value = 0;
                }
            }
            else if (chartType == ColumnGroupChartType.Ranges)
            {
                // Ranges: same layout as the distribution chart, but each bar is labelled with its
                // range bounds instead of a key string.
                DataTable table = new DataTable(columnGroupProperties.GroupName);

                table.Columns.Add("Data", typeof(string));
                table.Columns.Add("Value", typeof(int));

                for (int i = 0; i < columnGroupProperties.ColumnNames.Length; i++)
                {
                    KeyValuePair<Api.Range, int>[] items = columnGroupProperties.Ranges[i];

                    //Add rows
                    for (int j = 0; j < items.Length; j++)
                    {
                        Api.Range range = items[j].Key;

                        // The bounds are formatted with the column's own decimal count, for
                        // example Decimals 2 gives format "N2" (group separators and two decimals
                        // in the current culture), then inserted into the DataBrowserRangesText
                        // template.
                        table.Rows.Add(DataManager.StringTable.Get("DataBrowserRangesText", range.LowValue.ToString("N" + columnGroupProperties.Decimals[i]), range.HighValue.ToString("N" + columnGroupProperties.Decimals[i])), items[j].Value);
                    }
                    // Blank separator row between columns, skipped after the last column, exactly
                    // as in the distribution chart.
                    if (i < columnGroupProperties.ColumnNames.Length - 1)
                    {
                        table.Rows.Add("", 0);
                    }
                }
                if (table.Rows.Count == 0)
                {
                    table.Rows.Add("", 0);
                }

                if (table.Rows.Count == 1)
                {
                    ultraChart1.Axis.X.RangeType = Infragistics.UltraChart.Shared.Styles.AxisRangeType.Custom;
                    ultraChart1.Axis.X.RangeMin = -2;
                    ultraChart1.Axis.X.RangeMax = 3;
                }
                else
                {
                    ultraChart1.Axis.X.RangeType = Infragistics.UltraChart.Shared.Styles.AxisRangeType.Automatic;
                    ultraChart1.Axis.X.RangeMin = 0;
                    ultraChart1.Axis.X.RangeMax = 0;
                }
                //Set colors
                ultraChart1.ColorModel.CustomPalette = GetPaletteForChart(false, table.Rows.Count);
                //Bind chart
                ultraChart1.DataSource = table;
                ultraChart1.DataBind();

                ultraChart1.ChartType = Infragistics.UltraChart.Shared.Styles.ChartType.ColumnChart;
                ultraChart1.Legend.Visible = false;
                ultraChart1.TitleTop.Text = DataManager.StringTable.Get("DataBrowserDiagramRanges", columnGroupProperties.ObjectNames[1]);

                // Same tilted-label layout above 20 rows, with the margin reset below that, as in
                // the distribution chart.
                if (table.Rows.Count > 20)
                {
                    ultraChart1.Axis.X.Labels.SeriesLabels.Orientation = TextOrientation.Custom;
                    ultraChart1.Axis.X.Labels.SeriesLabels.OrientationAngle = 335;
                    ultraChart1.Axis.X.Extent = 100;
                    ultraChart1.Axis.X.Margin.Far.MarginType = LocationType.Pixels;
                    ultraChart1.Axis.X.Margin.Far.Value = 130;
                }
                else
                {
                    ultraChart1.Axis.X.Labels.SeriesLabels.Orientation = TextOrientation.VerticalRightFacing;
                    ultraChart1.Axis.X.Extent = 30;
                    ultraChart1.Axis.X.Margin.Far.MarginType = LocationType.Pixels;
                    ultraChart1.Axis.X.Margin.Far.Value = 0;
                }
            }
        }

        /// <summary>
        /// Returns count colours for the chart's custom palette. With differentCols true, an
        /// RgColorRamp cycles round-robin through three fixed colours. With false, every entry is
        /// the same single colour, so all bars look alike.
        /// </summary>
        private Color[] GetPaletteForChart(bool differentCols, int count)
        {
            if (differentCols)
            {
                RgColorRamp colorRamp = new RgColorRamp();
                colorRamp.Colors = new Color[]{Color.FromArgb(255, 102, 13),
                                               Color.FromArgb(0, 178, 255),
                                               Color.FromArgb(136, 136, 136)};
                colorRamp.ColorRampType = ColorRampType.RoundRobinAcrossColors;
                return colorRamp.GetColors(count, false);
            }
            else
            {
                // A count of zero gives an empty array. The callers always pass at least 1,
                // because every table gets a placeholder row.
                Color[] result = new Color[count];
                for (int i = 0; i < count; i++)
                {
                    result[i] = Color.FromArgb(255, 102, 13);
                }
                return result;
            }
        }

        /// <summary>
        /// Runs when the layer combo changes. It makes the selected layer the target, then
        /// refreshes toolbar state, the object sheet, the summary sheet and the report, in that
        /// order. Setting _HaltOnLayerChanged suppresses the whole update.
        /// </summary>
        private void LayerCombo_ValueChanged()
        {
            if (_HaltOnLayerChanged)
                return;

            ComboBoxTool comboBoxTool = (ComboBoxTool)ultraToolbarsManager1.Tools["LayerCombo"];

            // Combo entries that are not Layer objects are ignored, and _TargetLayer keeps its
            // previous value.
            if (!(comboBoxTool.Value is Layer))
                return;

            _TargetLayer = (Layer)comboBoxTool.Value;
            // Config data groups are enabled only when the target layer belongs to the
            // application's current project; otherwise they are reset.
            if (_TargetLayer.Project == GuiComponentAccessor.Instance.RegioApplication.Project)
            {
                DataManager.GuiController.EnableConfigDataGroups();
            }
            else
            {
                DataManager.GuiController.ResetConfigDataGroups();
            }

            #region Get report settings for target
            // Report settings for the new target are loaded before the report tools below read
            // _ReportTargetConfiguration.
            GetTargetReportSettings();
            #endregion

            // RemoveSelectedObjects is shown only when the first combo entry is selected and the
            // first tab is active. Filter and FilterDelete are made visible in both cases.
            if (comboBoxTool.SelectedIndex == 0 && ultraTabControl1.SelectedTab.Index == 0)
            {
                ultraToolbarsManager1.Tools["RemoveSelectedObjects"].SharedProps.Visible = true;
                ultraToolbarsManager1.Tools["Filter"].SharedProps.Visible = true;
                ultraToolbarsManager1.Tools["FilterDelete"].SharedProps.Visible = true;
            }
            else
            {
                ultraToolbarsManager1.Tools["RemoveSelectedObjects"].SharedProps.Visible = false;
                ultraToolbarsManager1.Tools["Filter"].SharedProps.Visible = true;
                ultraToolbarsManager1.Tools["FilterDelete"].SharedProps.Visible = true;
            }
            // Dependent objects are recalculated before the sheets are rebuilt, since the sheets
            // below read _TargetObjectKeys and _InfoToTargetRelation.
            CalculateDependentObjects();

            #region Update Tools
            FillReportConfigTools();
            ((StateButtonTool)ultraToolbarsManager1.Tools["ReportSummary"]).Checked = _ReportTargetConfiguration.ShowSummary;
            ((StateButtonTool)ultraToolbarsManager1.Tools["ReportMap"]).Checked = _ReportTargetConfiguration.ShowMap;
            ((StateButtonTool)ultraToolbarsManager1.Tools["ReportList"]).Checked = _ReportTargetConfiguration.ShowObjects;
            ((StateButtonTool)ultraToolbarsManager1.Tools["ReportChart"]).Checked = _ReportTargetConfiguration.ShowCharts;

            // Transfer is offered only for targets from another project, the inverse of the config
            // group check above.
            if (_TargetLayer.Project != GuiComponentAccessor.Instance.RegioApplication.Project)
            {
                ultraToolbarsManager1.Tools["TransferObjects"].SharedProps.Visible = true;
            }
            else
            {
                ultraToolbarsManager1.Tools["TransferObjects"].SharedProps.Visible = false;
            }

            UpdateGroupsInToolbar();

            #endregion

            // Column width available to the object sheet, computed in whichever branch below
            // handles the sheet.
            float width = 0;

            #region Update Objects View
            // If the existing sheet already shows the target layer, it is refilled in place with
            // the right key set instead of being recreated. Keys are chosen in this order: target
            // keys when target and info layers differ, then filtered info keys when the info
            // filter is active, otherwise all info keys.
            if (fpObjects.Sheets[0] is SelectionSheetView && ((SelectionSheetView)fpObjects.Sheets[0]).Layer == _TargetLayer)
            {
                // Target is parent

                if (_InfoLayer != _TargetLayer)
                {
                    ((SelectionSheetView)fpObjects.Sheets[0]).ObjectKeys = _TargetObjectKeys;
                }
                else if (_ReportConfiguration.InfoFilterActive)
                {
                    ((SelectionSheetView)fpObjects.Sheets[0]).ObjectKeys = _FilteredInfoObjectKeys;
                }
                else
                {
                    ((SelectionSheetView)fpObjects.Sheets[0]).ObjectKeys = _InfoObjectKeys;
                }

                ((SelectionSheetView)fpObjects.Sheets[0]).FillWithData(true, true, false);

                // The vertical scrollbar width is subtracted only when the sheet is taller than
                // the control, so the columns fit without a horizontal scrollbar.
                width = fpObjects.Width;
                if (((SelectionSheetView)fpObjects.Sheets[0]).Height > fpObjects.Height)
                    width -= SystemInformation.VerticalScrollBarWidth;
                ((SelectionSheetView)fpObjects.Sheets[0]).ColumnWidth = width;
            }
            else
            {
                // Otherwise all sheets are dropped and a new SelectionSheetView is built, using
                // the same key-set choice as the in-place branch.
                fpObjects.Sheets.Clear();
                SelectionSheetView objectsSheetView = null;

                if (_InfoLayer != _TargetLayer)
                {
                    // Target is child

                    objectsSheetView = new SelectionSheetView(fpObjects, _TargetLayer, _TargetObjectKeys);
                    fpObjects.Sheets.Add(objectsSheetView);
                }
                else if (_ReportConfiguration.InfoFilterActive)
                {
                    objectsSheetView = new SelectionSheetView(fpObjects, _InfoLayer, _FilteredInfoObjectKeys);
                    fpObjects.Sheets.Add(objectsSheetView);
                }
                else
                {
                    // Target is info
                    objectsSheetView = new SelectionSheetView(fpObjects, _InfoLayer, _InfoObjectKeys);
                    fpObjects.Sheets.Add(objectsSheetView);
                }

                // Filled with the same arguments as in the reuse branch. objectsSheetView is
                // always assigned, since the three cases cover every path.
                objectsSheetView.FillWithData(true, true, false);

                width = fpObjects.Width;
                if (objectsSheetView.Height > fpObjects.Height)
                    width -= SystemInformation.VerticalScrollBarWidth;
                objectsSheetView.ColumnWidth = width;
            }
            #endregion

            #region Update Statistics View

            // Calculations from the previous summary sheet are handed to the new sheet's
            // constructor, so a layer change keeps them.
            Calculations[] oldCalculations = null;
            if (fpStatistics.Sheets.Count > 0 && fpStatistics.Sheets[0] is SummarySheetView)
            {
                // Save old calculations so we can use it for after loading of the new sheet
                oldCalculations = ((SummarySheetView)fpStatistics.Sheets[0]).GetCalculations();
            }

            // Now clear and calculate new sheet
            fpStatistics.Sheets.Clear();
            SummarySheetView reportsheetview = null;

            // The info key set is the filtered one when the info filter is active. When target and
            // info layers are the same, that set is passed as both info and target keys and the
            // relation is null; otherwise the target keys and _InfoToTargetRelation are passed.
            if (_ReportConfiguration.InfoFilterActive)
            {
                if (_TargetLayer == _InfoLayer)
                    reportsheetview = new SummarySheetView(_InfoLayer, _InfoLayer, _CompareLayer, _FilteredInfoObjectKeys, _FilteredInfoObjectKeys, _CompareObjectKeys, null, fpStatistics, oldCalculations);
                else
                    reportsheetview = new SummarySheetView(_TargetLayer, _InfoLayer, _CompareLayer, _FilteredInfoObjectKeys, _TargetObjectKeys, _CompareObjectKeys, _InfoToTargetRelation, fpStatistics, oldCalculations);
            }
            else
            {
                if (_TargetLayer == _InfoLayer)
                    reportsheetview = new SummarySheetView(_InfoLayer, _InfoLayer, _CompareLayer, _InfoObjectKeys, _InfoObjectKeys, _CompareObjectKeys, null, fpStatistics, oldCalculations);
                else
                    reportsheetview = new SummarySheetView(_TargetLayer, _InfoLayer, _CompareLayer, _InfoObjectKeys, _TargetObjectKeys, _CompareObjectKeys, _InfoToTargetRelation, fpStatistics, oldCalculations);
            }

            fpStatistics.Sheets.Add(reportsheetview);
            // The navigation map's zoom to the new objects renders the report from this sheet.
            FireTargetObjectsChanged();

            // The new sheet is filled and sized only when the second tab is visible.
            if (ultraTabControl1.ActiveTab.Index == 1)
            {
                reportsheetview.FillWithData();
                reportsheetview.SetWidth();
            }
            #endregion

            // The report and the DnB tool are refreshed last, after both sheets reflect the new
            // target.
            GetReport();
            SetDnBTool();
        }

        /// <summary>
        /// Runs when the group combo changes. It first shows only the chart buttons this group
        /// allows, then redraws the chart using the type stored on the group, then shows the
        /// group's description lines in textBox1. Values that are not ColumnGroupProperties are
        /// ignored.
        /// </summary>
        private void GroupCombo_ValueChanged()
        {
            ComboBoxTool comboBoxTool = (ComboBoxTool)ultraToolbarsManager1.Tools["GroupCombo"];
            if (comboBoxTool.Value != null && comboBoxTool.Value is ColumnGroupProperties)
            {
                UpdateChartTypes((ColumnGroupProperties)comboBoxTool.Value);
                SetChart(((ColumnGroupProperties)comboBoxTool.Value).ChartType);
                textBox1.Lines = ((ColumnGroupProperties)comboBoxTool.Value).GroupDescription;
            }
        }

        /// <summary>
        /// Shows each of the six chart buttons only if its type is in the group's
        /// AllowedChartTypes. The button names do not match the type names one to one: Deviation
        /// maps to ChartScatter and Quantile to ChartWhisker.
        /// </summary>
        private void UpdateChartTypes(ColumnGroupProperties columnGroupProperties)
        {
            if (Array.IndexOf<ColumnGroupChartType>(columnGroupProperties.AllowedChartTypes, ColumnGroupChartType.Bar) >= 0)
            {
                ultraToolbarsManager1.Tools["ChartBar"].SharedProps.Visible = true;
            }
            else
            {
                ultraToolbarsManager1.Tools["ChartBar"].SharedProps.Visible = false;
            }
            if (Array.IndexOf<ColumnGroupChartType>(columnGroupProperties.AllowedChartTypes, ColumnGroupChartType.Pie) >= 0)
            {
                ultraToolbarsManager1.Tools["ChartPie"].SharedProps.Visible = true;
            }
            else
            {
                ultraToolbarsManager1.Tools["ChartPie"].SharedProps.Visible = false;
            }
            if (Array.IndexOf<ColumnGroupChartType>(columnGroupProperties.AllowedChartTypes, ColumnGroupChartType.Deviation) >= 0)
            {
                ultraToolbarsManager1.Tools["ChartScatter"].SharedProps.Visible = true;
            }
            else
            {
                ultraToolbarsManager1.Tools["ChartScatter"].SharedProps.Visible = false;
            }
            if (Array.IndexOf<ColumnGroupChartType>(columnGroupProperties.AllowedChartTypes, ColumnGroupChartType.Quantile) >= 0)
            {
                ultraToolbarsManager1.Tools["ChartWhisker"].SharedProps.Visible = true;
            }
            else
            {
                ultraToolbarsManager1.Tools["ChartWhisker"].SharedProps.Visible = false;
            }
            if (Array.IndexOf<ColumnGroupChartType>(columnGroupProperties.AllowedChartTypes, ColumnGroupChartType.Distribution) >= 0)
            {
                ultraToolbarsManager1.Tools["ChartDistribution"].SharedProps.Visible = true;
            }
            else
            {
                ultraToolbarsManager1.Tools["ChartDistribution"].SharedProps.Visible = false;
            }
            if (Array.IndexOf<ColumnGroupChartType>(columnGroupProperties.AllowedChartTypes, ColumnGroupChartType.Ranges) >= 0)
            {
                ultraToolbarsManager1.Tools["ChartRange"].SharedProps.Visible = true;
            }
            else
            {
                ultraToolbarsManager1.Tools["ChartRange"].SharedProps.Visible = false;
            }
        }

        /// <summary>
        /// Zoom changes refresh the report at once, but only for maps on this control's display
        /// layout.
        /// </summary>
        private void RegioApplication_ZoomRectChanged(Map map)
        {
            if (map.Layout == _DisplayLayout)
            {
                GetReport();
            }
        }

        /// <summary>
        /// Content changes on this layout's maps queue GetReportLater on the application instead of
        /// rebuilding the report inside the event.
        /// </summary>
        void RegioApplication_MapContentChanged(Map map)
        {
            if (map.Layout == _DisplayLayout)
            {
                GuiComponentAccessor.Instance.RegioApplication.InternalApplication.QueueAction(GetReportLater);
            }
        }

        /// <summary>
        /// Toggling the DataBrowserUseZoomRect setting refreshes the report immediately, whatever
        /// map is involved.
        /// </summary>
        void RegioApplication_SettingChanged(SettingType st, object OldValue, object NewValue)
        {
            if (st == SettingType.DataBrowserUseZoomRect)
            {
                GetReport();
            }
        }

        /// <summary>
        /// Only selection, activation and visibility changes of map layers on this layout queue a
        /// report refresh; other state changes are ignored.
        /// </summary>
        void RegioApplication_MapLayerStateChanged(MapLayer.StateChangeStyle changestyle, MapLayer maplayer, MapLayer OldWorkLayer)
        {
            if (maplayer.Map.Layout == _DisplayLayout)
            {
                if (changestyle == MapLayer.StateChangeStyle.Selection ||
                    changestyle == MapLayer.StateChangeStyle.Active ||
                    changestyle == MapLayer.StateChangeStyle.Visibility)
                {
                    GuiComponentAccessor.Instance.RegioApplication.InternalApplication.QueueAction(GetReportLater);
                }
            }
        }

        /// <summary>
        /// Edits to the info or target layer rebuild the info objects, except for the
        /// FinishedEditing notification.
        /// </summary>
        void RegioApplication_LayerContentChanged(Layer layer, LayerContentChangeEventInfo ChangeInfo)
        {
            if (layer == _InfoLayer || layer == _TargetLayer)
            {
                if (ChangeInfo != LayerContentChangeEventInfo.FinishedEditing)
                {
                    // The new keys are computed now, inside the event, from the current info keys.
                    // The queued delegate then applies them through SetInfoObjects, passing the
                    // info layer as it is when the delegate runs.
                    int[] newKeys = GetNewObjectKeys(_InfoObjectKeys);
                    GuiComponentAccessor.Instance.RegioApplication.InternalApplication.QueueAction(delegate
                    {
                        SetInfoObjects(_InfoLayer, newKeys, false);
                    });
                }
            }
        }


    }
}
