using System.Drawing;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Reporting.Layout;
using SymeLor.GeoMarketing.Shared;
using System.Collections.Generic;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
    /// <summary>
    /// Implements the handler to build the charts for the Huff Report.
    /// </summary>
    partial class HuffHandler
    {
        /// <summary>
        /// The selection key that addresses all objects of a layer
        /// </summary>
        private const int ALL_OBJECTS = -3;

        /// <summary>
        /// Inserts the potential zones table.
        /// </summary>
        /// <param name="report">The report.</param>
        /// <param name="locationName">Name of the location.</param>
        /// <param name="potentialZonesMapLayer">The potential zones map layer.</param>
        /// <param name="zoneKeys">The zone keys.</param>
        /// <param name="salesZonesSourceColumn">The sales zones source column.</param>
        /// <param name="potentialZonesColumnList">The potential zones column list.</param>
        private static void InsertPotentialZonesTable(LayoutReport report, string locationName, MapLayer potentialZonesMapLayer, List<int> zoneKeys, Column salesZonesSourceColumn, List<string> potentialZonesColumnList)
        {
            report.AddHeading1(GuiManager.StringTable.Get("Huff_Report_PotentialZones", locationName), ReportAlignment.Left, true);

            //the number of potential zones columns per table
            int potentialZonesColumnsPerTable = 5;
            Color backColor = GuiManager.RegioApplication.Settings.GetReportSettings().GridCellBackground;
            Layer layer = potentialZonesMapLayer.Layer;
            // One colour per table row. The heading and total rows take the grid background, and
            // row i + 1 takes the pen colour of zoneKeys[i].
            Color[] colors = new Color[zoneKeys.Count + 2];
            colors[0] = backColor;
            for (int i = 0; i < zoneKeys.Count; i++)
            {
                colors[i + 1] = potentialZonesMapLayer.Presentations.Individual.GetPen(zoneKeys[i]).Color;
            }
            colors[colors.Length - 1] = backColor;
            // One table per five value columns. The first list entry is the map cell heading; it
            // is repeated in every table and not counted. Example: 12 entries are 11 value
            // columns, giving ceil(11 / 5) = 3 tables with 5, 5 and 1 value columns. A list with a
            // single entry produces no table.
            for (int pass = 0; pass < System.Math.Ceiling((potentialZonesColumnList.Count - 1) / (float)potentialZonesColumnsPerTable); pass++)
            {
                //add a page break, if there are more potential zones columns
                if (pass > 0)
                {
                    // Each further table starts in a new section.
                    report.AddSectionBreak();
                }
                //now create the table with the necessary data
                string[,] tableData = new string[zoneKeys.Count + 2, potentialZonesColumnsPerTable + 2];
                
                //insert first row (headings)
                tableData[0, 0] = string.Empty;
                tableData[0, 1] = potentialZonesColumnList[0];
                for (int i = 1; i < 1 + System.Math.Min(potentialZonesColumnList.Count - 1 - pass * potentialZonesColumnsPerTable, potentialZonesColumnsPerTable); i++)
                {
                    tableData[0, i + 1] = potentialZonesColumnList[pass * potentialZonesColumnsPerTable + i];
                }

                int row = 0;
                double[] totalValues = new double[potentialZonesColumnsPerTable];
                Column[] valueColumns = new Column[potentialZonesColumnsPerTable];
                for (int i = 0; i < totalValues.Length; i++)
                {
                    totalValues[i] = 0;
                    valueColumns[i] = null;
                }
                //insert values
                for (int i = 0; i < layer.ObjectCount; i++)
                {
                    // Only objects whose sales zone value equals locationName become rows. Since
                    // the comparison uses object.Equals, the value must be a string with the same
                    // text.
                    if ((layer.GetValue(i, salesZonesSourceColumn.Index)).Equals(locationName))
                    {
                        //clean up row
                        for (int j = 0; j < potentialZonesColumnsPerTable + 2; j++)
                        {
                            tableData[row + 1, j] = string.Empty;
                        }
                        //first column is the map cell
                        tableData[row + 1, 1] = (string)layer.GetValue(i, layer.IdColumnIndex);

                        int col = 2;
                        //retrieve the values
                        int columnIndex = 0;
                        // columnIndex counts only value columns, that is, columns other than the
                        // sales zone, owner and ID columns. Skipping pass * 5 of them resumes
                        // where the previous table stopped.
                        foreach (Column column in layer.Columns)
                        {
                            //leave out the foreign keys
                            if (column.Index != salesZonesSourceColumn.Index && !column.IsOwnerColumn && !column.IsIdColumn)
                            {
                                //skip the first potentialZonesColumnsPerTable * pass columns
                                if (columnIndex >= (pass * potentialZonesColumnsPerTable))
                                {
                                    tableData[row + 1, col] = layer.GetFormattedValue(i, column.Index);
                                    // Only Integer and Double columns are summed. The first column
                                    // met at each table position supplies the number format for
                                    // that position's total.
                                    if (column.Type == LayerColumnType.Integer || column.Type == LayerColumnType.Double)
                                    {
                                        totalValues[col - 2] += System.Convert.ToDouble(layer.GetValue(i, column.Index));
                                        if (valueColumns[col - 2] == null)
                                        {
                                            valueColumns[col - 2] = column;
                                        }
                                    }
                                    col++;
                                }
                                //if we have enough values for this pass, then quit
                                if (col > potentialZonesColumnsPerTable + 1)
                                {
                                    break;
                                }
                                columnIndex++;
                            }
                        }
                        row++;
                    }
                }
                //write the total row
                tableData[tableData.GetLength(0) - 1, 0] = string.Empty;
                tableData[tableData.GetLength(0) - 1, 1] = GuiManager.StringTable.Get("Huff_Report_TotalValue");
                // A total of 0 prints as an empty cell, both for text columns and for numeric
                // columns that sum to 0. A nonzero total always has its value column recorded, so
                // valueColumns[i] is set wherever it is read below.
                for (int i = 0; i < totalValues.Length; i++)
                {
                    //leave out empty values
                    if (totalValues[i] != 0)
                    {
                        //calculate total value
                        //if the corresponding column has separators, use those
                        if (valueColumns[i].ShowSeparator)
                        {
                            // "n" adds group separators and "f" does not; both use the column's
                            // decimal places. Example: 12345.6 with 2 places gives 12,345.60 or
                            // 12345.60 in an English culture.
                            tableData[(tableData.GetLength(0) - 1), i + 2] = string.Format("{0:n" + valueColumns[i].DecimalPlaces + "}", totalValues[i]);
                        }
                        else
                        {
                            tableData[(tableData.GetLength(0) - 1), i + 2] = string.Format("{0:f" + valueColumns[i].DecimalPlaces + "}", totalValues[i]);
                        }
                    }
                    else
                    {
                        tableData[(tableData.GetLength(0) - 1), i + 2] = string.Empty;
                    }
                }
                //add the table
                bool[] boldness = new bool[potentialZonesColumnsPerTable + 2];
                boldness[0] = false;
                boldness[1] = false;
                boldness[2] = false;
                for (int i = 3; i < boldness.Length; i++)
                {
                    boldness[i] = true;
                }
                float[] relativeWidth = new float[potentialZonesColumnsPerTable + 2];
                for (int i = 0; i < relativeWidth.Length; i++)
                {
                    relativeWidth[i] = 98f / (potentialZonesColumnsPerTable + 1);
                }
                // Column 0 is the narrow colour swatch. Example: each of the other six columns
                // gets 98 / 6 ≈ 16.33, and adding 2 for the swatch makes 100.
                relativeWidth[0] = 2f;
                relativeWidth[1] = 98f / (potentialZonesColumnsPerTable + 1);
                for (int i = 1; i < 1 + System.Math.Min(potentialZonesColumnList.Count - 1 - pass * potentialZonesColumnsPerTable, potentialZonesColumnsPerTable); i++)
                {
                    relativeWidth[i + 1] = 98f / (potentialZonesColumnsPerTable + 1);
                }
                TableElement potentialZonesTable = report.AddTable(report.GetAvailableWidth(), ReportAlignment.Left,
                    tableData, relativeWidth, boldness, true, true);
                //color the cells
                for (int i = 0; i < colors.Length; i++)
                {
                    RgCellFormat backCellFormat = RgCellFormat.CreateDefault();
                    backCellFormat.PensSet = new bool[6];
                    backCellFormat.Background = new RgBrush(colors[i]);
                    backCellFormat.FormatValid = CellFormat.UpdateFlags.Brush;
                    // Only the background flag is marked valid, so only the fill of each area
                    // changes.
                    potentialZonesTable.ApplyCellFormat(backCellFormat, new TableArea(0, 0, i, i));
                }
            }
            //move to next section
            report.AddSectionBreak();
        }

        /// <summary>
        /// Inserts the potential zones map.
        /// </summary>
        /// <param name="report">The report.</param>
        /// <param name="locationName">Name of the location.</param>
        /// <param name="potentialZonesMapLayer">The potential zones map layer.</param>
        /// <param name="map">The map.</param>
        /// <param name="zoneKeys">The zone keys.</param>
        private void InsertPotentialZonesMap(LayoutReport report, string locationName, MapLayer potentialZonesMapLayer, Map map, List<int> zoneKeys)
        {
            // All objects and labels are hidden first, and then only the zone objects are shown
            // again; reversing this order would hide the zones as well. Labels stay hidden, and
            // visibility is set before the report map is created from map.
            potentialZonesMapLayer.SetLabelsVisible(ALL_OBJECTS, false);
            potentialZonesMapLayer.SetObjectsVisible(ALL_OBJECTS, false);
            for (int i = 0; i < zoneKeys.Count; i++)
            {
                potentialZonesMapLayer.SetObjectsVisible(zoneKeys[i], true);
            }
            report.AddHeading1(GuiManager.StringTable.Get("Huff_Report_PotentialZones", locationName), ReportAlignment.Left, true);
            Size mapRectangle = new Size(report.GetAvailableWidth(), report.GetAvailableHeight());
            Map miniMap = report.AddMap(mapRectangle, map, ReportAlignment.Left);
            // Zooms the report map to the extent of the zone objects.
            miniMap.FitInByKeys(potentialZonesMapLayer.Layer, zoneKeys.ToArray());
            RemoveInvisibleMapLayers(miniMap);
        }

        /// <summary>
        /// Adds the market share maps and tables.
        /// </summary>
        /// <param name="report">The report.</param>
        /// <param name="newLocationsMapLayer">The new locations map layer.</param>
        /// <param name="marketShareMapLayer">The market share map layer.</param>
        /// <param name="marketShareZonesIndices">The market share zones indices.</param>
        private void AddMarketShareMapsAndTables(LayoutReport report, MapLayer newLocationsMapLayer, MapLayer marketShareMapLayer, Dictionary<PairOf<int>, int> marketShareZonesIndices)
        {
            for (int i = 0; i < NewLocations.Length; i++)
            {
                string locationName = NewLocations[i].Name;

                //optimization: we use the negative index of each new location as the layer index for its market share map layer
                //in this way we can have up to int.MaxValue new locations
                int locationIndex = -i - 1;
                // Object i of the new locations layer is taken as NewLocations[i], so both must be
                // in the same order.
                int key = newLocationsMapLayer.Layer.GetObjectKey(i);

                AddMarketShareMapAndTable(report, newLocationsMapLayer, key, locationIndex, locationName, marketShareMapLayer, marketShareZonesIndices);
            }
        }

        /// <summary>
        /// Adds maps and tables which visualize the changes of the market shares at the Huff sales locations.
        /// </summary>
        /// <param name="report">The report where the maps and tables should be added.</param>
        /// <param name="positiveNettoChangesMapLayer">A map layer that shows charts for all sales locations with new potential zones.</param>
        /// <param name="negativeNettoChangesMapLayer">A map layer that shows charts for all sales locations with removed potential zones.</param>
        /// <param name="positiveColumnKey">The key of the column that contains ownership category-specific change values (positive).</param>
        /// <param name="negativeColumnKey">The key of the column that contains ownership category-specific change values (negative).</param>
        /// <param name="layerIndices">An array containing the indices of the layers that should be included in the map that will be inserted into the report.</param>
        /// <param name="keys">The keys of the objects that should be shown on the final map that will be added to the report.</param>
        /// <param name="increaseColor">The chart color for positive values.</param>
        /// <param name="decreaseColor">The chart color for negative values.</param>
        private void AddNettoChangesMap(LayoutReport report, MapLayer positiveNettoChangesMapLayer, MapLayer negativeNettoChangesMapLayer, string positiveColumnKey, string negativeColumnKey, int[] layerIndices, int[][] keys, Color increaseColor, Color decreaseColor)
        {
            // Both layers are shown only while the report map is built.
            positiveNettoChangesMapLayer.IsVisible = true;
            negativeNettoChangesMapLayer.IsVisible = true;

            Map map = positiveNettoChangesMapLayer.Map;
            Layer layer = positiveNettoChangesMapLayer.Layer;

            report.AddHeading1(GuiManager.StringTable.Get("Huff_WhatIfScenario_CompareTable"), ReportAlignment.Left, true);
            // Opens a flow with two equal halves. AddFlowBreak at the end of the method follows
            // the map and its legend.
            report.CreateFlow(new float[] { 0.5f, 0.5f }, PADDING);

            ReportSettings reportSettings = _Project.Application.Settings.GetReportSettings();
            RgSymbol symbolAscending = reportSettings.HuffSymbolIncrease;
            RgSymbol symbolDescending = reportSettings.HuffSymbolDecrease;

            ChartPresentationDescription15 cpd1 = new ChartPresentationDescription15(false);
            ChartDataSeries chartDataSeries1 = cpd1.CreateDataSeries(false);

            chartDataSeries1.Brushes = new RgBrush[] { new RgBrush(increaseColor) };
            chartDataSeries1.ColumnKeys = new string[] { positiveColumnKey };
            // The legend caption names only the first value column.
            chartDataSeries1.LegendColumnCaptions = new string[] { GuiManager.StringTable.Get("Huff_WhatIfScenario_Increase", ColumnNames[0]) };
            chartDataSeries1.Symbols = new RgSymbol[] { symbolAscending };
            chartDataSeries1.Type = ChartType.Bars2D;
            chartDataSeries1.LabelType = ChartLabelType.Captions;

            cpd1.GlobalType = GlobalChartType.UseLocalChartTypes;
            cpd1.UseDefaultLegendItemStrings = false;
            cpd1.LegendTitle = string.Empty;
            cpd1.LegendSubtitle = string.Empty;
            cpd1.LabelFont = new RgFont(new Font(new FontFamily("Arial"), 12));
            cpd1.LabelFont.ForeColor = increaseColor;
            cpd1.XAxisLabelType = ChartLabelType.Captions;
            // Overwritten by BalanceChartSizes below, which also sets cpd2's size.
            cpd1.MaximumChartSize = 8;
            cpd1.ObjectNameColumnKey = layer.IdColumn.Key;
            cpd1.DrawObjects = false;
            cpd1.DataSeries = new ChartDataSeries[] { chartDataSeries1 };

            ChartPresentationDescription15 cpd2 = new ChartPresentationDescription15(false);
            ChartDataSeries chartDataSeries2 = cpd2.CreateDataSeries(false);

            chartDataSeries2.Brushes = new RgBrush[] { new RgBrush(decreaseColor) };
            chartDataSeries2.ColumnKeys = new string[] { negativeColumnKey };
            chartDataSeries2.LabelType = ChartLabelType.Captions;
            chartDataSeries2.LegendColumnCaptions = new string[] { GuiManager.StringTable.Get("Huff_WhatIfScenario_Decrease", ColumnNames[0]) };
            chartDataSeries2.Symbols = new RgSymbol[] { symbolDescending };
            chartDataSeries2.Type = ChartType.Bars2D;
            chartDataSeries2.LabelType = ChartLabelType.Captions;

            cpd2.GlobalType = GlobalChartType.UseLocalChartTypes;
            cpd2.UseDefaultLegendItemStrings = false;
            cpd2.LegendTitle = string.Empty;
            cpd2.LegendSubtitle = string.Empty;
            cpd2.LabelFont = new RgFont(new Font(new FontFamily("Arial"), 12));
            cpd2.LabelFont.ForeColor = decreaseColor;
            cpd2.XAxisLabelType = ChartLabelType.Captions;
            cpd2.ObjectNameColumnKey = layer.IdColumn.Key;
            cpd2.DrawObjects = false;
            cpd2.DataSeries = new ChartDataSeries[] { chartDataSeries2 };

            positiveNettoChangesMapLayer.SetObjectsVisible(ALL_OBJECTS, false);
            positiveNettoChangesMapLayer.SetLabelsVisible(ALL_OBJECTS, false);
            negativeNettoChangesMapLayer.SetObjectsVisible(ALL_OBJECTS, false);
            negativeNettoChangesMapLayer.SetLabelsVisible(ALL_OBJECTS, false);
            int valueColumnIndex = layer.Columns.GetIndexOf(positiveColumnKey);
            for (int i = 0; i < layer.ObjectCount; i++)
            {
                object value = layer.GetValue(i, valueColumnIndex);
                double d = 0;
                if (value is int)
                {
                    d = (int)value;
                }
                else if (value is double)
                {
                    d = (double)value;
                }
                // The key is read from the increase layer's data and applied to both map layers,
                // so the two must share object keys.
                int key = layer.GetObjectKey(i);
                // The sign of the positive column alone decides visibility. Above 0 shows the
                // object on the increase layer and below 0 on the decrease layer. A value of 0, or
                // a value that is neither int nor double (d stays 0), hides the object on both.
                if (d > 0)
                {
                    positiveNettoChangesMapLayer.SetObjectsVisible(key, true);
                    positiveNettoChangesMapLayer.SetLabelsVisible(key, true);
                }
                else if (d < 0)
                {
                    negativeNettoChangesMapLayer.SetObjectsVisible(key, true);
                    negativeNettoChangesMapLayer.SetLabelsVisible(key, true);
                }
            }
            // Must run after the visibility loop above. BalanceChartSizes takes its maxima only
            // from objects that are visible at this point, and its sizes have to be set before the
            // descriptions are passed to Initialize below.
            BalanceChartSizes(positiveNettoChangesMapLayer, negativeNettoChangesMapLayer, positiveColumnKey, negativeColumnKey, ref cpd1, ref cpd2);

            positiveNettoChangesMapLayer.Presentations.Charts.Initialize(cpd1);
            positiveNettoChangesMapLayer.Presentations.Charts.Activate();

            negativeNettoChangesMapLayer.Presentations.Charts.Initialize(cpd2);
            negativeNettoChangesMapLayer.Presentations.Charts.Activate();

            Size size = new Size(report.GetAvailableWidth(), report.GetAvailableHeight());
            Map map2 = report.AddMap(size, map, ReportAlignment.Left);
            map2.FitInByKeys(layerIndices, keys);

            // SCALE_FACTOR is applied after fitting, so it scales relative to the fitted extent.
            map2.Scale = map2.Scale * SCALE_FACTOR;

            RemoveInvisibleMapLayers(map2);

            RECTANGLE legendRectangle = new RECTANGLE(map2.Rectangle.Left, map2.Rectangle.Top, map2.Rectangle.Right - PADDING, map2.Rectangle.Bottom + PADDING);
            MapLegendElement legend = map2.CreateLegend(legendRectangle, map2.Page);
            legend.OptimizeSize(ContentAlignment.TopLeft);

            // Restores every object and label and switches both layers off again. The layers leave
            // this method with all objects visible but the layers themselves hidden.
            positiveNettoChangesMapLayer.SetObjectsVisible(ALL_OBJECTS, true);
            negativeNettoChangesMapLayer.SetObjectsVisible(ALL_OBJECTS, true);
            positiveNettoChangesMapLayer.SetLabelsVisible(ALL_OBJECTS, true);
            negativeNettoChangesMapLayer.SetLabelsVisible(ALL_OBJECTS, true);
            positiveNettoChangesMapLayer.IsVisible = false;
            negativeNettoChangesMapLayer.IsVisible = false;
            report.AddFlowBreak();
        }

        /// <summary>
        /// Balances the charts, regarding their relative sizes
        /// Chart1 is branded as increases in contrast to chart2
        /// </summary>
        /// <param name="positiveNettoChangesMapLayer">The positive netto changes map layer.</param>
        /// <param name="negativeNettoChangesMapLayer">The negative netto changes map layer.</param>
        /// <param name="positiveColumnKey">The positive column branded in contrast to the negative one.</param>
        /// <param name="negativeColumnKey">The negative column.</param>
        /// <param name="cpd1">The presentation description of the chart of the positive map.</param>
        /// <param name="cpd2">The presentation description of the chart of the negative map.</param>
        private void BalanceChartSizes(MapLayer positiveNettoChangesMapLayer, MapLayer negativeNettoChangesMapLayer, string positiveColumnKey, string negativeColumnKey, ref ChartPresentationDescription15 cpd1, ref ChartPresentationDescription15 cpd2)
        {
            Layer layer = positiveNettoChangesMapLayer.Layer;
            layer.StartTransaction(null);
            try
            {
                float maxPositiveValue = 0;
                Column positiveChartDataColumn = layer.Columns[positiveColumnKey];
                for (int i = 0; i < positiveNettoChangesMapLayer.Layer.ObjectCount; i++)
                {
                    if (positiveNettoChangesMapLayer.IsObjectVisible(i))
                    {
                        object value = layer.GetValue(i, positiveChartDataColumn.Index);

                        if (!(value is System.DBNull))
                        {
                            float f;
                            if (positiveChartDataColumn.Type == LayerColumnType.Integer)
                            {
                                f = (int)value;
                            }
                            else
                            {
                                // A column not typed Integer must hold a boxed double here. Any
                                // other boxed type fails the cast and ends in the catch below.
                                f = (float)((double)value);
                            }
                            maxPositiveValue = System.Math.Max(maxPositiveValue, f);
                        }
                    }
                }

                // The maximum starts at 0 and only grows, so the negative column has to hold
                // magnitudes of 0 or more. Negative entries leave it at 0.
                float maxNegativeValue = 0;
                Column negativeChartDataColumn = layer.Columns[negativeColumnKey];
                for (int i = 0; i < negativeNettoChangesMapLayer.Layer.ObjectCount; i++)
                {
                    if (negativeNettoChangesMapLayer.IsObjectVisible(i))
                    {
                        object value = layer.GetValue(i, negativeChartDataColumn.Index);

                        if (!(value is System.DBNull))
                        {
                            float f;
                            if (negativeChartDataColumn.Type == LayerColumnType.Integer)
                            {
                                f = (int)value;
                            }
                            else
                            {
                                f = (float)((double)value);
                            }
                            maxNegativeValue = System.Math.Max(maxNegativeValue, f);
                        }
                    }
                }

                if (maxPositiveValue > maxNegativeValue)
                {
                    cpd1.MaximumChartSize = 8;
                    // Sizes scale with the square root of the value ratio, so chart area rather
                    // than width follows the value. Example: a largest increase of 400 and a
                    // largest decrease of 100 give the increase charts size 8 and the decrease
                    // charts 8 × sqrt(100 / 400) = 4, a quarter of the area.
                    cpd2.MaximumChartSize = (float)(cpd1.MaximumChartSize * System.Math.Sqrt(maxNegativeValue / maxPositiveValue));
                }
                else
                {
                    cpd2.MaximumChartSize = 8;
                    cpd1.MaximumChartSize = maxNegativeValue > 0 ? (float)(cpd2.MaximumChartSize * System.Math.Sqrt(maxPositiveValue / maxNegativeValue)) : cpd2.MaximumChartSize;
                }
                layer.CommitTransaction();
            }
            catch
            {
                // On a failure, such as a value of an unexpected type, the chart sizes are left as
                // they were on entry.
                layer.RollbackTransaction();
                return;
            }
        }

        /// <summary>
        /// Adds an overview table that shows the netto changes for all sales locations.
        /// </summary>
        /// <param name="report">The report where the netto changes table should be added.</param>
        /// <param name="closingKeys">The keys of the Huff sales locations that will be relocated or closed.</param>
        /// <param name="newLocationsColor">The color of the new locations.</param>
        /// <param name="closedLocationsColor">The color of the closed locations.</param>
        /// <param name="ownLocations">The indices of the locations owned by the project owner.</param>
        private void AddNettoChangesTable(LayoutReport report, List<int> closingKeys, Color newLocationsColor, Color closedLocationsColor, out List<int> ownLocations)
        {
            int numberOfColumnsPerTable = 2;
            string text = GuiManager.StringTable.Get("Huff_Report_NettoChangesDescription", GetDistanceString());
            report.AddText(text, ReportAlignment.Left);

            //sort according to netto changes
            Dictionary<int, bool> ownLocationsCheckList = new Dictionary<int, bool>();
            for (int i = 0; i < OwnSourceKeys.Length; i++)
            {
                // Duplicate entries in OwnSourceKeys throw here, because Dictionary.Add rejects a
                // key that is already present.
                ownLocationsCheckList.Add(OwnSourceKeys[i], true);
            }
            List<int> changingIndices = new List<int>(); //indices of location which will be removed or relocated
            List<int> addingIndices = new List<int>(); //indices of new locations
            // ownLocations holds positions in SourceKeys, not keys.
            ownLocations = new List<int>(); //location owned by the project owner
            for (int i = 0; i < SourceKeys.Length; i++)
            {
                // A negative source key marks a new location. It always counts as own and is never
                // added to changingIndices.
                if (SourceKeys[i] < 0)
                {
                    addingIndices.Add(i);
                    ownLocations.Add(i);
                }
                else
                {
                    if (ownLocationsCheckList.ContainsKey(SourceKeys[i]))
                    {
                        ownLocations.Add(i);
                    }
                    if (closingKeys.Contains(SourceKeys[i]))
                    {
                        changingIndices.Add(i);
                    }
                }
            }

            int[] sourceIndices = new int[SourceNames.Length];
            for (int index = 0; index < SourceNames.Length; index++)
            {
                sourceIndices[index] = index;
            }
            //create helper array with values to sort
            double[] values = new double[SourceKeys.Length];
            for (int i = 0; i < SourceKeys.Length; i++)
            {
                double newValue = NewData[i][0];
                double oldValue = OldData[i][0];
                // The sort key is the relative change of the first value column, and an old value
                // of 0 counts as 1, that is, 100 %. Example: old 200 and new 150 give |−50 / 200|
                // = 0.25.
                if (oldValue == 0)
                {
                    values[i] = 1;
                }
                else
                {
                    values[i] = System.Math.Abs((newValue - oldValue) / oldValue);
                }
            }
            //perform sorting of the helper array
            System.Array.Sort(values, sourceIndices);
            //since we want descending order, we need to revert the whole array
            System.Array.Reverse(sourceIndices);

            //avoid index out of bounds exceptions
            if (ColumnNames.Length < numberOfColumnsPerTable)
            {
                numberOfColumnsPerTable = ColumnNames.Length;
            }

            //number of tables depends on the number of maximum columns per table
            for (int tableCounter = 0; tableCounter < System.Math.Ceiling(ColumnNames.Length / (float)numberOfColumnsPerTable); tableCounter++)
            {
                // Each table holds at most two value columns. Example: 5 column names give ceil(5
                // / 2) = 3 tables with 2, 2 and 1 columns; value cells past the last column stay
                // empty.
                float[] relativeWidths = new float[numberOfColumnsPerTable + 1];
                for (int i = 0; i < relativeWidths.Length; i++)
                {
                    relativeWidths[i] = 100f / (numberOfColumnsPerTable + 1);
                }
                string[,] cellTexts = new string[sourceIndices.Length + 1, numberOfColumnsPerTable + 1];
                cellTexts[0, 0] = GuiManager.StringTable.Get("Huff_Report_LocationName");
                for (int i = 1; i < 1 + System.Math.Min(ColumnNames.Length - tableCounter * numberOfColumnsPerTable, numberOfColumnsPerTable); i++)
                {
                    cellTexts[0, i] = ColumnNames[tableCounter * numberOfColumnsPerTable + i - 1];
                }
                bool[] higlightCells = new bool[numberOfColumnsPerTable + 1];
                higlightCells[0] = false;
                for (int i = 1; i < higlightCells.Length; i++)
                {
                    higlightCells[i] = true;
                }
                // A writable copy of the current culture's number format, so two percent decimals
                // apply here without changing the culture itself.
                System.Globalization.NumberFormatInfo percentFormatInfo = (System.Globalization.NumberFormatInfo)System.Globalization.CultureInfo.CurrentCulture.NumberFormat.Clone();
                percentFormatInfo.PercentDecimalDigits = 2;
                Color[] textColors = new Color[sourceIndices.Length];
                //now all locations are looped through and the data is shown in the tables, that are connected to the corresponding maps
                for (int s = 0; s < sourceIndices.Length; s++)
                {
                    for (int j = 0; j < numberOfColumnsPerTable + 1; j++)
                    {
                        cellTexts[s + 1, j] = string.Empty;
                    }
                    cellTexts[s + 1, 0] = SourceNames[sourceIndices[s]];
                    int tableColumnCounter = 1;
                    for (int i = 0; i < ColumnNames.Length; i++)
                    {
                        if (i >= tableCounter * numberOfColumnsPerTable)
                        {
                            string rc = NewData[sourceIndices[s]][i].ToString("N2");
                            // The relative change is appended only for existing locations whose
                            // old and new values are both above 0, and new locations show the
                            // absolute value alone. Example: old 200 and new 250 print as 250.00
                            // followed by 25.00 with the culture's percent sign in brackets.
                            if (!addingIndices.Contains(sourceIndices[s]) && NewData[sourceIndices[s]][i] > 0.0 && OldData[sourceIndices[s]][i] > 0.0)
                            {
                                double newValue = NewData[sourceIndices[s]][i];
                                double oldValue = OldData[sourceIndices[s]][i];
                                //calculate the absolute and relative change
                                if (oldValue != 0)
                                {
                                    rc += " (" + ((newValue - oldValue) / oldValue).ToString("P", percentFormatInfo) + ")";
                                }
                            }
                            cellTexts[s + 1, tableColumnCounter] = rc;
                            tableColumnCounter++;
                            if (tableColumnCounter > numberOfColumnsPerTable)
                            {
                                break;
                            }
                        }
                    }
                    // New locations use newLocationsColor, closing or relocated ones use
                    // closedLocationsColor, and all others use the grid text colour. The colours
                    // follow the sorted row order.
                    if (addingIndices.Contains(sourceIndices[s]))
                    {
                        textColors[s] = newLocationsColor;
                    }
                    else if (changingIndices.Contains(sourceIndices[s]))
                    {
                        textColors[s] = closedLocationsColor;
                    }
                    else
                    {
                        textColors[s] = GuiManager.RegioApplication.Settings.GetReportSettings().GridCell.ForeColor;
                    }
                }
                
                TableElement te = report.AddTable(report.GetAvailableWidth(), ReportAlignment.Left, cellTexts, relativeWidths, higlightCells, true, true);
                RgCellFormat cf = te.GetTableFormat().DataCellFormat;
                cf.FormatValid = CellFormat.UpdateFlags.Font;
                cf.PensSet = new bool[6];
                for (int i = 0; i < sourceIndices.Length; i++)
                {
                    cf.Font.ForeColor = textColors[i];
                    // Row i + 1, because row 0 holds the headings.
                    te.ApplyRowCellFormat(cf, i + 1, i + 1);
                }
            }
        }
        /// <summary>
        /// Adds a map with a central relocated location that shows the netto changes for both the existing and relocated version of the location.
        /// </summary>
        /// <param name="report">The report where the map should be added.</param>
        /// <param name="oldIndex">The index of the previous version of the location.</param>
        /// <param name="newKey">The key of the relocated version.</param>
        /// <param name="positiveNettoChangesMapLayer">The map layer that contains the positive values (increases) of the netto changes.</param>
        /// <param name="negativeNettoChangesMapLayer">The map layer that contains the negative values (decreases) of the netto changes.</param>
        /// <param name="positiveColumnKey">The column key of the column containing the positive values (increases).</param>
        /// <param name="negativeColumnKey">The column key of the column containing the negative values (decreases).</param>
        private void AddRelocationNettoChangesMapAndTable(LayoutReport report, int oldIndex, int newKey, MapLayer positiveNettoChangesMapLayer, MapLayer negativeNettoChangesMapLayer, string positiveColumnKey, string negativeColumnKey)
        {
            int numberOfColumnsPerTable = 4;
            // oldIndex is an object index in SourceLayer. It is turned into a key here so the
            // location can be found in SourceKeys.
            int oldKey = SourceLayer.GetObjectKey(oldIndex);
            int oldLocationIndex = -1;
            int newLocationIndex = -1;
            // If a key occurs more than once, the last position wins.
            for (int i = 0; i < SourceKeys.Length; i++)
            {
                if (SourceKeys[i].Equals(newKey))
                {
                    newLocationIndex = i;
                }
                if (SourceKeys[i].Equals(oldKey))
                {
                    oldLocationIndex = i;
                }
            }
            // Thrown before anything is added to the report when either key is missing from
            // SourceKeys.
            if (newLocationIndex == -1 || oldLocationIndex == -1)
            {
                throw new System.ArgumentOutOfRangeException();
            }
            string oldName = SourceNames[oldLocationIndex];
            string newName = SourceNames[newLocationIndex];
            report.AddHeading1(GuiManager.StringTable.Get("Huff_Report_RelocationNettoChanges", oldName, newName), ReportAlignment.Left, true);

            report.CreateFlow(new float[] { 0.5f, 0.5f }, PADDING);
            InsertRelocationNettoChangesMap(report, positiveNettoChangesMapLayer, negativeNettoChangesMapLayer,
                positiveColumnKey, negativeColumnKey, newName, oldName);
            // The map sits in the two-column flow opened above. The description and tables follow
            // the flow break, and the flow is closed only after the last table.
            report.AddFlowBreak();

            report.AddText(GuiManager.StringTable.Get("Huff_Report_RelocationNettoChangesDescription"), ReportAlignment.Left);
            //avoid index out of bounds exceptions
            if (ColumnNames.Length < numberOfColumnsPerTable)
            {
                numberOfColumnsPerTable = ColumnNames.Length;
            }
            System.Globalization.NumberFormatInfo percentFormatInfo = (System.Globalization.NumberFormatInfo)System.Globalization.CultureInfo.CurrentCulture.NumberFormat.Clone();
            percentFormatInfo.PercentDecimalDigits = 2;
            //number of tables depends on the number of maximum columns per table
            for (int tableCounter = 0; tableCounter < System.Math.Ceiling(ColumnNames.Length / (float)numberOfColumnsPerTable); tableCounter++)
            {
                string[,] cellTexts = new string[2, numberOfColumnsPerTable + 1];
                for (int i = 0; i < numberOfColumnsPerTable + 1; i++)
                {
                    // Every heading cell starts with the relocation caption, and columns 1 onward
                    // are then replaced by column names. Column 0 and any unused cells of the last
                    // table keep the caption. Example: with 5 column names, the second table has
                    // one named column and three captioned ones.
                    cellTexts[0, i] = GuiManager.StringTable.Get("Huff_WhatIfScenario_Relocation");
                }
                for (int i = 1; i < 1 + System.Math.Min(ColumnNames.Length - tableCounter * numberOfColumnsPerTable, numberOfColumnsPerTable); i++)
                {
                    cellTexts[0, i] = ColumnNames[tableCounter * numberOfColumnsPerTable + i - 1];
                }
                bool[] higlightCells = new bool[numberOfColumnsPerTable + 1];
                higlightCells[0] = false;
                for (int i = 1; i < higlightCells.Length; i++)
                {
                    higlightCells[i] = true;
                }
                float[] relativeWidth = new float[numberOfColumnsPerTable + 1];
                for (int i = 0; i < relativeWidth.Length; i++)
                {
                    // Example: four value columns give five equal columns of 20 each.
                    relativeWidth[i] = 100f / (numberOfColumnsPerTable + 1);
                }
                for (int i = 0; i < numberOfColumnsPerTable + 1; i++)
                {
                    cellTexts[1, i] = string.Empty;
                }
                cellTexts[1, 0] = GuiManager.StringTable.Get("Huff_WhatIfScenario_RelocationTo", newName);
                int tableColumnCounter = 1;
                for (int i = 0; i < ColumnNames.Length; i++)
                {
                    if (i >= tableCounter * numberOfColumnsPerTable)
                    {
                        // The relocated location's new value is compared with the old location's
                        // old value. Example: old 500 and new 600 give (600 − 500) / 500 = 0.2,
                        // printed as 20.00 with the culture's percent sign.
                        string rc = NewData[newLocationIndex][i].ToString("N2");
                        double newValue = NewData[newLocationIndex][i];
                        double oldValue = OldData[oldLocationIndex][i];
                        //calculate the absolute and relative change
                        if (oldValue != 0)
                        {
                            rc += " (" + ((newValue - oldValue) / oldValue).ToString("P", percentFormatInfo) + ")";
                        }
                        cellTexts[1, tableColumnCounter] = rc;
                        tableColumnCounter++;
                        if (tableColumnCounter > numberOfColumnsPerTable)
                        {
                            break;
                        }
                    }
                }
                
                TableElement te = report.AddTable(report.GetAvailableWidth(), ReportAlignment.Left, cellTexts, relativeWidth, higlightCells, true, true);
            }
            report.CloseFlow();
            report.AddSectionBreak();
        }
    }
}
