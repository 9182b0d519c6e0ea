/*
 * Builds sections of a Huff analysis report on a LayoutReport: maps of relocation net changes,
 * allocated potential and market share per new location, market share change maps and tables for
 * existing locations, location flow tables, potential-per-distance charts, and potential zone maps
 * and tables. Most map sections follow one pattern: narrow what a live map layer shows
 * (visibility, labels, selection or symbol scale) to a single location, insert the map or table,
 * then undo those changes so the next section starts from the same layer state. The per-location
 * loops rely on parallel arrays kept by the class, such as NewLocations, SourceKeys, ColumnNames,
 * OldData, NewData, BalkPotential and the column ID arrays, all indexed by the same location
 * position. The distance charts share GetAverageValues, which averages the BalkPotential and
 * BalkTotalPotential curves over all locations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

using SymeLor.GeoMarketing.Reporting;
using SymeLor.GeoMarketing.Api;
using ChartLabelType = SymeLor.GeoMarketing.Api.ChartLabelType;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Reporting.Layout;

using SymeLor.GeoMarketing.Interfaces;

using System.Globalization;
using SymeLor.GeoMarketing.Gui.Wizards;
using System.Windows;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
    partial class HuffHandler
    {
        #region private Methods

        /// <summary>
        /// Adds one map that shows the new location on the positive layer and the closed location
        /// on the negative layer, both with charts of the net changes. Both layers are made visible
        /// first, and all object and label visibility is restored and the layers hidden again at
        /// the end, so a caller sees the same layer state before and after.
        /// </summary>
        private void InsertRelocationNettoChangesMap(LayoutReport report, MapLayer positiveNettoChangesMapLayer, MapLayer negativeNettoChangesMapLayer, string positiveColumnKey, string negativeColumnKey, string newName, string oldName)
        {
            Map Map = positiveNettoChangesMapLayer.Map;
            positiveNettoChangesMapLayer.IsVisible = true;
            negativeNettoChangesMapLayer.IsVisible = true;
            // These two indices pair with objectKeys by position: slot 0 is the positive layer and
            // slot 1 is the negative layer.
            int[] mapLayerIndices = { positiveNettoChangesMapLayer.Index, negativeNettoChangesMapLayer.Index };
            // Each slot is filled only when a layer object's formatted ID value matches the
            // location name in the loops below.
            int[][] objectKeys = new int[2][];
            
            //hide inner parts of all locations except the new location
            positiveNettoChangesMapLayer.SetObjectsVisible(-3, false);
            positiveNettoChangesMapLayer.SetLabelsVisible(-3, false);
                
            for (int i=0; i<positiveNettoChangesMapLayer.Layer.ObjectCount; ++i)
            {
                // The match is on the formatted value of the layer's ID column, so newName must
                // equal that display text exactly; the first match wins because of the break.
                if (newName.Equals(positiveNettoChangesMapLayer.Layer.GetFormattedValue(i, positiveNettoChangesMapLayer.Layer.IdColumnIndex)))
                {
                    int key = positiveNettoChangesMapLayer.Layer.GetObjectKey(i);
                    positiveNettoChangesMapLayer.SetObjectsVisible(key, true);
                    positiveNettoChangesMapLayer.SetLabelsVisible(key, true);
                    objectKeys[0] = new int[1] { key };

                    break;
                }
            }

            //hide inner parts of all locations except the closed location
            negativeNettoChangesMapLayer.SetObjectsVisible(-3, false);
            negativeNettoChangesMapLayer.SetLabelsVisible(-3, false);

            for (int i = 0; i < negativeNettoChangesMapLayer.Layer.ObjectCount; ++i)
            {
                // Same lookup as above, for the closed location on the negative layer, using
                // oldName.
                if (oldName.Equals(negativeNettoChangesMapLayer.Layer.GetFormattedValue(i, negativeNettoChangesMapLayer.Layer.IdColumnIndex)))
                {
                    int key = negativeNettoChangesMapLayer.Layer.GetObjectKey(i);
                    negativeNettoChangesMapLayer.SetObjectsVisible(key, true);
                    negativeNettoChangesMapLayer.SetLabelsVisible(key, true);
                    objectKeys[1] = new int[1] { key };
                    
                    break;
                }
            }

            // The chart descriptions are read, changed and written back with Initialize, so both
            // layers keep their other chart settings.
            ChartPresentationDescription15 positiveData = positiveNettoChangesMapLayer.Presentations.Charts.GetData();
            ChartPresentationDescription15 negativeData = negativeNettoChangesMapLayer.Presentations.Charts.GetData();
            
            // calculate height of positive and negative chart and balance them in height.
            BalanceChartSizes(positiveNettoChangesMapLayer, negativeNettoChangesMapLayer, positiveColumnKey, negativeColumnKey,
                                 ref positiveData,  ref negativeData);

            // The legend captions take the name of the first potential column through the string
            // table, so the two charts are labelled as increase and decrease of that value.
            positiveData.DataSeries[0].LegendColumnCaptions = new string[] { GuiManager.StringTable.Get("Huff_WhatIfScenario_Increase", ColumnNames[0]) };
            negativeData.DataSeries[0].LegendColumnCaptions = new string[] { GuiManager.StringTable.Get("Huff_WhatIfScenario_Decrease", ColumnNames[0]) };

            positiveData.XAxisLabelType = ChartLabelType.None;
            negativeData.XAxisLabelType = ChartLabelType.None;

            // Initialize must follow the size balancing and caption changes, or the charts would
            // be drawn with the unbalanced data.
            positiveNettoChangesMapLayer.Presentations.Charts.Initialize(positiveData);
            negativeNettoChangesMapLayer.Presentations.Charts.Initialize(negativeData);

            positiveNettoChangesMapLayer.Presentations.Charts.Activate();
            negativeNettoChangesMapLayer.Presentations.Charts.Activate();
            
            // calculate picture resolution for given layout report and book settings (page, margins)
            int PictureDPI = GuiComponentAccessor.Instance.RegioApplication.Settings.GetReportSettings().BitmapsResolution;
            // The map fills the whole space still free on the current report page.
            Size mapArea = new Size(report.GetAvailableWidth(), report.GetAvailableHeight());

            Map printMap = report.AddMap(mapArea, Map, ReportAlignment.Left); 

            // set scale, so the size of the objects does not change when more objects are displayed
            printMap.FitInByKeys(mapLayerIndices, objectKeys);

            // SCALE_FACTOR then widens or narrows that fitted view by a constant ratio, so the two
            // locations are not at the very edge of the map.
            printMap.Scale *= SCALE_FACTOR;

            // Done after the two net change layers were made visible, so they stay on the print
            // map while the hidden layers are removed.
            RemoveInvisibleMapLayers(printMap);

            //make enough space for legend
            RECTANGLE legendRect = new RECTANGLE(printMap.Rectangle.Left, printMap.Rectangle.Top,
                                                 printMap.Rectangle.Right-PADDING, printMap.Rectangle.Bottom + PADDING);
            // The legend rectangle is the map rectangle moved in by PADDING on the right and out
            // by PADDING at the bottom; OptimizeSize then shrinks it to its content anchored at
            // the top left.
            MapLegendElement mapLegendElement = printMap.CreateLegend(legendRect, printMap.Page);
            mapLegendElement.OptimizeSize(ContentAlignment.TopLeft);

            // Restoring visibility happens only after the print map and legend are built, so the
            // report shows the narrowed view while the live layers return to their full state.
            positiveNettoChangesMapLayer.SetObjectsVisible(-3, true);
            negativeNettoChangesMapLayer.SetObjectsVisible(-3, true);
            positiveNettoChangesMapLayer.SetLabelsVisible(-3, true);
            negativeNettoChangesMapLayer.SetLabelsVisible(-3, true);

            positiveNettoChangesMapLayer.IsVisible = false;
            negativeNettoChangesMapLayer.IsVisible = false;
        }

        /// <summary>
        /// Adds a heading, a text and a table of the flows from one location to the locations it
        /// influences, sorted by the first flow column in descending order and closed by a row of
        /// sums.
        /// </summary>
        private void AddLocationFlowTable(LayoutReport report,  Map map, Layer reallocationLayer, int currentLocationColumnID, int influencedLocationsColumnID, int[] flowColumnIDs, Point position, string name, string text, string flowText)
        {
            float[] widthFactors = { 0.5f, 0.5f };
            report.AddHeading1(GuiManager.StringTable.Get("Huff_Report_FlowForLocation", name), ReportAlignment.Left, true);
            report.AddText(text, ReportAlignment.Left);
            // Column 0 of the table is the influenced-location column and columns 1 to n are the
            // flow columns; for influencedLocationsColumnID 4 and flowColumnIDs {7, 9} this gives
            // {"4", "7", "9"}.
            String[] columnIDs = new String[flowColumnIDs.Length + 1];
            columnIDs[0] = influencedLocationsColumnID.ToString();
            for (int i = 0; i < flowColumnIDs.Length; i++)
            {
                columnIDs[i+1] = flowColumnIDs[i].ToString();
            }

            int currentLocationIndex = reallocationLayer.Columns[currentLocationColumnID.ToString()].Index;
            List<int> indices = new List<int>();
            List<double> flows = new List<double>();
            Column flowColumn = reallocationLayer.Columns[flowColumnIDs[0].ToString()];
            // Collects every row whose current-location value equals name, together with its first
            // flow value; an int flow is unboxed as int and then widened to double, so both column
            // types sort on one scale.
            for (int i = 0; i < reallocationLayer.ObjectCount; ++i)
            {
                if (reallocationLayer.GetValue(i, currentLocationIndex).Equals(name))
                {
                    indices.Add(i);
                    if (flowColumn.Type == LayerColumnType.Double)
                    {
                        flows.Add((double)reallocationLayer.GetValue(i, flowColumn.Index));
                    }
                    else
                    {
                        flows.Add((int)reallocationLayer.GetValue(i, flowColumn.Index));
                    }
                }
            }

            int[] sortedIndices = indices.ToArray();
            double[] sortedFlows = flows.ToArray();

            // sort indices by flows
            Array.Sort(sortedFlows, sortedIndices);
            Array.Reverse(sortedIndices);

            // Only the first column, with the location names, has no separator line in front of
            // it.
            bool[] showColumnSeparator = new bool[columnIDs.Length];
            showColumnSeparator[0] = false;
            for (int i = 1; i < showColumnSeparator.Length; ++i) showColumnSeparator[i] = true;

            Column[] columns = new Column[columnIDs.Length];
            for (int i = 0; i < columns.Length; ++i)
            {
                columns[i] = reallocationLayer.Columns[columnIDs[i]];
            }

            // The table has one header row, one row per matching object and one final row for the
            // sums; with no matching objects it holds only the header and the sum row of zeros.
            string[,] tableContent = new string[sortedIndices.Length + 2, columns.Length];
            
            for (int i = 0; i < columns.Length; ++i)
            {
                tableContent[0, i] = columns[i].Name;
            }

            // One sum per flow column; table column j maps to sums[j - 1] because column 0 holds
            // the location names.
            decimal[] sums = new decimal[flowColumnIDs.Length];

            for (int i = 0; i < sortedIndices.Length; ++i)
            {
                for (int j=0; j<columns.Length; ++j)
                {
                    switch (columns[j].Type)
                    { 
                        case LayerColumnType.Key: tableContent[i + 1, j] = reallocationLayer.GetFormattedValue(sortedIndices[i], columns[j].Index); break;
                        case LayerColumnType.IntNumber:
                        case LayerColumnType.Double:
                            // Numeric cells are converted to decimal so the sums add up without
                            // binary rounding; ShowSeparator chooses "n" with digit grouping over
                            // "f" without, e.g. 1234.5 with two decimal places becomes 1,234.50 or
                            // 1234.50 in a culture using comma grouping.
                            decimal value = Convert.ToDecimal(reallocationLayer.GetValue(sortedIndices[i], columns[j].Index));
                            sums[j - 1] += value;
                            if (columns[j].ShowSeparator)
                            {
                                tableContent[i + 1, j] = String.Format("{0:n"+columns[j].DecimalPlaces+"}", value);
                            }
                            else
                            {
                                tableContent[i + 1, j] = String.Format("{0:f"+columns[j].DecimalPlaces+"}", value);
                            }
                            break;
                        default: tableContent[i + 1, j] = string.Empty; break;
                    }
                }
            }

            //add sums
            tableContent[tableContent.GetLength(0) - 1, 0] = flowText;
            // The sum row uses the same format choice and decimal places as its column, so totals
            // line up with the values above them.
            for (int i = 0; i < flowColumnIDs.Length; ++i)
            {
                if (columns[i+1].ShowSeparator)
                {
                    tableContent[tableContent.GetLength(0) - 1, i + 1] = String.Format("{0:n" + columns[i + 1].DecimalPlaces + "}", sums[i]);
                }
                else
                {
                    tableContent[tableContent.GetLength(0) - 1, i + 1] = String.Format("{0:f" + columns[i + 1].DecimalPlaces + "}", sums[i]);
                }
            }

            TableElement table = report.AddTable(report.GetAvailableWidth(), ReportAlignment.Left, tableContent, widthFactors, showColumnSeparator, true, true);
            // Takes the format of the top-left header cell and, with FormatValid limited to Font
            // and a fresh six-entry PensSet, applies only that font to the area spanning all
            // columns of the last row, so the sum row is set off like the header.
            RgCellFormat tableFormat = table.GetFormatFromTableArea(new TableArea(0, 0, 0, 0));
            tableFormat.FormatValid = CellFormat.UpdateFlags.Font;
            tableFormat.PensSet = new bool[6];
            table.ApplyCellFormat(tableFormat, new TableArea(0, table.ColumnCount - 1, table.GetRowCount() - 1, table.GetRowCount() - 1));
        }

        /// <summary>
        /// Shows only the location with key objKey on the locations layer while its allocated
        /// potential map and table are inserted, then shows all its objects and labels again.
        /// </summary>
        private void AddAllocatedPotentialMapAndTable(LayoutReport report, int objKey, string locationName, MapLayer allocatedMapLayer, string potentialColumnKey, MapLayer locationsMapLayer)
        {
            locationsMapLayer.SetLabelsVisible(-3, false);
            locationsMapLayer.SetObjectsVisible(-3, false);
            locationsMapLayer.SetLabelsVisible(objKey, true);
            locationsMapLayer.SetObjectsVisible(objKey, true);

            InsertAllocatedPotentialMapAndTable(report, locationName, allocatedMapLayer, potentialColumnKey);

            locationsMapLayer.SetLabelsVisible(-3, true);
            locationsMapLayer.SetObjectsVisible(-3, true);
        }

        /// <summary>
        /// Adds one allocated potential section per new location; the object at position i of the
        /// new locations layer, allocationMapLayers[i] and AllocatedPotentialColumnIDs[i] must all
        /// belong to NewLocations[i]. A null or empty NewLocations adds nothing.
        /// </summary>
        private void AddAllocatedPotentialMapsAndTables(LayoutReport report, MapLayer[] allocationMapLayers, MapLayer newLocationsMapLayer)
        {
            if (NewLocations != null && NewLocations.Length > 0)
            {
                for (int i = 0; i < NewLocations.Length; ++i)
                {
                    int objKey = newLocationsMapLayer.Layer.GetObjectKey(i);
                    AddAllocatedPotentialMapAndTable(report, objKey, NewLocations[i].Name, allocationMapLayers[i], AllocatedPotentialColumnIDs[i].ToString(), newLocationsMapLayer);
                }
            }
        }

        /// <summary>
        /// Same narrowing of the locations layer as for the allocated potential section, here
        /// around the market share map of a single location.
        /// </summary>
        private void AddAllocatedMarketShareMap(LayoutReport report, int objKey, string locationName, MapLayer allocatedMapLayer, string marketShareColumnKey, MapLayer locationsMapLayer)
        {
            locationsMapLayer.SetLabelsVisible(-3, false);
            locationsMapLayer.SetObjectsVisible(-3, false);
            locationsMapLayer.SetLabelsVisible(objKey, true);
            locationsMapLayer.SetObjectsVisible(objKey, true);

            InsertAllocatedMarketShareMap(report, locationName, allocatedMapLayer, marketShareColumnKey);

            locationsMapLayer.SetLabelsVisible(-3, true);
            locationsMapLayer.SetObjectsVisible(-3, true);
        }

        /// <summary>
        /// Adds one market share map per new location, with the same index alignment between
        /// NewLocations, the layer objects, allocationMapLayers and AllocatedMarketShareColumnIDs;
        /// nothing is added when NewLocations is null or empty.
        /// </summary>
        private void AddAllocatedMarketShareMaps(LayoutReport report, MapLayer[] allocationMapLayers, MapLayer newLocationsMapLayer)
        {
            if ((NewLocations != null) && (NewLocations.Length > 0))
            {
                for (int i = 0; i < NewLocations.Length; ++i)
                {
                    int objKey = newLocationsMapLayer.Layer.GetObjectKey(i);
                    AddAllocatedMarketShareMap(report, objKey, NewLocations[i].Name, allocationMapLayers[i], AllocatedMarketShareColumnIDs[i].ToString(), newLocationsMapLayer);
                }
            }
        }

        /// <summary>
        /// Adds a market share change map and table for each existing location that is neither
        /// closed nor relocated; marketShareChangesMapLayers, marketShareChangesColumnIDs, OldData
        /// and NewData are indexed like SourceKeys.
        /// </summary>
        private void AddMarketShareChangesMapsAndTables(LayoutReport report, MapLayer[] marketShareChangesMapLayers, MapLayer unchangedLocationsMapLayer, int[] marketShareChangesColumnIDs, Color unchangedLocationsColor, RgSymbol unchangedSymbol)
        {
            int idColumnIndex = -1;
            // Finds the position of the source ID column, whose name is later read for headings;
            // the index stays -1 when no column key matches SourceIDColumn.
            foreach (Column column in SourceLayer.Columns)
            {
                if (column.Key == SourceIDColumn.ToString())
                {
                    idColumnIndex = column.Index;
                    break;
                }
            }

            for (int i = 0; i < SourceKeys.Length; ++i)
            {
                // Entries with negative keys are not looked up here;
                // AddPotentialPerDistanceChartForNewLocations treats those entries as new
                // locations.
                if (SourceKeys[i] >= 0)
                {
                    // The index lookup runs under a read lock inside a transaction; if it throws,
                    // the transaction is rolled back and sourceIndex stays -1, so the location is
                    // skipped below.
                    SourceLayer.StartTransaction("");
                    int sourceIndex = -1;
                    try
                    {
                        SourceLayer.ReadLock();
                        sourceIndex = SourceLayer.GetObjectIndex(SourceKeys[i]);
                        SourceLayer.CommitTransaction();
                    }
                    catch
                    {
                        SourceLayer.RollbackTransaction();
                    }

                    //skip closed locations and relocated locations

                    bool skipLocation = sourceIndex < 0;

                    // ClosingLocations holds source object indices, so they are compared with the
                    // index found above, not with the key.
                    for (int j = 0; j < ClosingLocations.Length; ++j)
                    {
                        if (ClosingLocations[j] == sourceIndex)
                        {
                            skipLocation = true;
                            break;
                        }
                    }

                    if (!skipLocation)
                    {
                        // A location whose index is the RelocationIndex of any new location has
                        // been moved, so it gets no market share change section.
                        foreach (Location location in NewLocations)
                        {
                            if (location.RelocationIndex == sourceIndex)
                            {
                                skipLocation = true;
                                break;
                            }
                        }
                    }

                    if (!skipLocation)
                    {
                        // The heading name is the formatted source ID value of that object.
                        string currentLocationName = SourceLayer.GetFormattedValue(sourceIndex, idColumnIndex);

                        InsertMarketShareChangesMap(report, currentLocationName, SourceKeys[i], marketShareChangesMapLayers[i],
                                                                unchangedLocationsMapLayer, marketShareChangesColumnIDs[i], unchangedLocationsColor, unchangedSymbol);
                        InsertMarketShareChangesTable(report, currentLocationName, OldData[i], NewData[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Adds a four-column table comparing, for each potential column, the current value with
        /// the what-if value and their relative change, then ends the section; oldValues and
        /// newValues need at least ColumnNames.Length entries.
        /// </summary>
        private void InsertMarketShareChangesTable(LayoutReport report, string locationName, double[] oldValues, double[] newValues)
        {
            float[] width = new float[4];
            for (int i = 0; i < width.Length; ++i)
            {
                width[i] = 25;
            }

            bool[] showColumnSeparator = new bool[4];
            showColumnSeparator[0] = false;
            for (int i = 1; i < 4; ++i) showColumnSeparator[i] = true;

            report.AddHeading1(GuiManager.StringTable.Get("Huff_Report_MarketShareChanges", locationName), ReportAlignment.Left, true);

            // One header row plus one row per potential column.
            String[,] text = new string[ColumnNames.Length + 1, 4];
            text[0, 0] = GuiManager.StringTable.Get("Huff_Report_PotentialValue");
            text[0, 1] = GuiManager.StringTable.Get("Huff_Report_IsState");
            text[0, 2] = GuiManager.StringTable.Get("Huff_Report_WhatIfScenario");
            text[0, 3] = GuiManager.StringTable.Get("Huff_Report_RelativeChange");

            // The current culture's number format is cloned so the two percent digits apply only
            // to this table and leave the culture unchanged.
            NumberFormatInfo nfi = (NumberFormatInfo)CultureInfo.CurrentCulture.NumberFormat.Clone();
            nfi.PercentDecimalDigits = 2;

            for (int i = 0; i < ColumnNames.Length; ++i)
            {
                text[i + 1, 0] = ColumnNames[i];

                double newValue = newValues[i];
                double oldValue = oldValues[i];
                text[i + 1, 1] = oldValue.ToString("N2");
                text[i + 1, 2] = newValue.ToString("N2");
                // The P format multiplies by 100. Example: old 200 and new 230 give 0.15, shown as
                // "15.00 %" in the culture's pattern. An old value of 0 leaves the cell empty.
                text[i + 1, 3] = oldValue != 0 ? ((newValue - oldValue) / oldValue).ToString("P", nfi) : string.Empty;
            }

            TableElement table = report.AddTable(report.GetAvailableWidth(), ReportAlignment.Left, text, width, showColumnSeparator, true, true);

            report.AddSectionBreak();
        }

        /// <summary>
        /// Adds one cumulated potential-per-distance chart, compared with the averages over all
        /// locations, for each entry whose source key is negative, each on its own page.
        /// </summary>
        private void AddPotentialPerDistanceChartForNewLocations(LayoutReport report)
        {
            double[] averageAllocatedPotential, averageTotalPotential;
            // The averages are computed once and shared by every chart in the loop.
            GetAverageValues(out averageAllocatedPotential, out averageTotalPotential);

            for (int i = 0; i < SourceKeys.Length; ++i)
            {
                if (SourceKeys[i] < 0)
                {
                    string locationName = SourceNames[i];

                    report.AddHeading1(GuiManager.StringTable.Get("Huff_Report_PotentialTo", ColumnNames[0], locationName), ReportAlignment.Left, true);
                    // The description text takes the distance string from GetDistanceString.
                    report.AddText(GuiManager.StringTable.Get("Huff_Report_PotentialToDistanceDescription", GetDistanceString()), ReportAlignment.Left);

                    CreateCompositeChart(report, GuiManager.StringTable.Get("Huff_Report_CumulatedPotentialToDistance"), 
                                            BalkXValues, BalkPotential[i], BalkTotalPotential[i], GuiManager.StringTable.Get("Huff_Report_Allocated"), 
                                            GuiManager.StringTable.Get("Huff_Report_Total"), averageAllocatedPotential, averageTotalPotential, GuiManager.StringTable.Get("Huff_Report_AverageAllocatedPotential"),
                                            GuiManager.StringTable.Get("Huff_Report_AverageTotalPotential"));
                    report.AddPageBreak();
                }
            }
        }

        /// <summary>
        /// Adds the potential-per-distance section for one location given by its index into
        /// BalkPotential and BalkTotalPotential; compareToAverage chooses a composite chart with
        /// the average curves over a plain chart of the location's own allocated and total curves.
        /// </summary>
        private void AddPotentialPerDistanceChartForSpecificLocation(LayoutReport report, int locationIndex, string locationName, bool compareToAverage)
        {
            report.AddHeading1(GuiManager.StringTable.Get("Huff_Report_PotentialTo", ColumnNames[0], locationName), ReportAlignment.Left, true);
            report.AddText(GuiManager.StringTable.Get("Huff_Report_PotentialToDistanceDescription", GetDistanceString()), ReportAlignment.Left);

            string title = GuiManager.StringTable.Get("Huff_Report_CumulatedPotentialToDistance");

            if (compareToAverage)
            {
                double[] averageAllocatedPotential, averageTotalPotential;
                // The averages are only computed when they will be drawn.
                GetAverageValues(out averageAllocatedPotential, out averageTotalPotential);
                
                CreateCompositeChart(report, title, 
                                        BalkXValues, BalkPotential[locationIndex], BalkTotalPotential[locationIndex], GuiManager.StringTable.Get("Huff_Report_Allocated"), 
                                        GuiManager.StringTable.Get("Huff_Report_Total"), averageAllocatedPotential, averageTotalPotential, GuiManager.StringTable.Get("Huff_Report_AverageAllocatedPotential"),
                                        GuiManager.StringTable.Get("Huff_Report_AverageTotalPotential"));
            }
            else
            {
                CreateChart(report, title, BalkXValues, BalkPotential[locationIndex], BalkTotalPotential[locationIndex], GuiManager.StringTable.Get("Huff_Report_Allocated"), 
                                        GuiManager.StringTable.Get("Huff_Report_Total"));
            }
            report.AddPageBreak();
        }

        /// <summary>
        /// Adds one page with a chart of the average allocated and total potential per distance
        /// over all locations.
        /// </summary>
        private void AddAveragePotentialPerDistanceChart(LayoutReport report)
        {
            double[] averageAllocatedPotential, averageTotalPotential;
            GetAverageValues(out averageAllocatedPotential, out averageTotalPotential);

            report.AddHeading1(GuiManager.StringTable.Get("Huff_Report_AveragePotentialToDistance", ColumnNames[0]), ReportAlignment.Left, true);
            CreateChart(report, GuiManager.StringTable.Get("Huff_Report_CumulatedPotentialToDistance"),
                                    BalkXValues, averageAllocatedPotential, averageTotalPotential, GuiManager.StringTable.Get("Huff_Report_AverageAllocatedPotential"),
                                    GuiManager.StringTable.Get("Huff_Report_AverageTotalPotential"));
            report.AddPageBreak();
        }

        /// <summary>
        /// Averages the allocated and total potential curves over all locations, point by point.
        /// BalkPotential needs at least one row, or reading BalkPotential[0] throws, and every row
        /// of both arrays needs at least as many points as the first row.
        /// </summary>
        private void GetAverageValues(out double[] averageAllocatedPotential, out double[] averageTotalPotential)
        {
            averageAllocatedPotential = new double[BalkPotential[0].Length];
            averageTotalPotential = new double[BalkPotential[0].Length];
            
            for (int j = 0; j < averageAllocatedPotential.Length; ++j)
            {
                averageAllocatedPotential[j] = 0;
                averageTotalPotential[j] = 0;
            }

            // Sums each distance point over all rows; BalkTotalPotential is read with the same row
            // count as BalkPotential.
            for (int j = 0; j < averageAllocatedPotential.Length; ++j)
            {
                for (int i = 0; i < BalkPotential.GetLength(0); ++i)
                {
                    averageAllocatedPotential[j] += BalkPotential[i][j];
                    averageTotalPotential[j] += BalkTotalPotential[i][j];
                }
            }

            // Divides by the row count; for rows {10, 30} and {20, 50} the averages are {15, 40}.
            for (int j = 0; j < averageAllocatedPotential.Length; ++j)
            {
                averageAllocatedPotential[j] = averageAllocatedPotential[j] / BalkPotential.GetLength(0);
                averageTotalPotential[j] = averageTotalPotential[j] / BalkPotential.GetLength(0);
            }
        }

        /// <summary>
        /// Adds a potential zone map and table for each new location; the object at position i of
        /// the new locations layer must belong to NewLocations[i].
        /// </summary>
        private void AddPotentialZonesMapsAndTables(LayoutReport report, MapLayer newLocationsMapLayer, MapLayer potentialZonesMapLayer, Dictionary<PairOf<int>, int> salesZonesIndices)
        {
            for (int i=0; i<NewLocations.Length; ++i)
            {
                string locationName = NewLocations[i].Name;
                // The bitwise complement turns position i into a negative location index, 0 into
                // -1 and 2 into -3, which never collides with a non-negative index in the
                // salesZonesIndices keys.
                int locationIndex = ~i;
                int locationKey = newLocationsMapLayer.Layer.GetObjectKey(i);
                AddPotentialZoneMapAndTable(report, newLocationsMapLayer, locationKey, locationIndex, locationName, potentialZonesMapLayer, salesZonesIndices);
            }
        }

        /// <summary>
        /// Does nothing when salesZonesIndices is empty; otherwise it changes symbol scale, labels
        /// and layer visibility for one location, inserts the zone map and table, and reverses
        /// every change in the same steps.
        /// </summary>
        private void AddPotentialZoneMapAndTable(LayoutReport report, MapLayer locationsMapLayer, int locationKey, int locationIndex, String locationName, MapLayer potentialZonesMapLayer, Dictionary<PairOf<int>, int> salesZonesIndices)
        {
            if (salesZonesIndices.Count > 0)
            {
                // Selects with -3, clears the selection of locationKey, scales symbols with -2 by
                // 0.5, then clears the selection with -3; the matching steps at the end scale by
                // 2, so 0.5 times 2 brings the symbols back to their size.
                locationsMapLayer.Layer.SelectObjectByKey(-3, true);
                locationsMapLayer.Layer.SelectObjectByKey(locationKey, false);
                locationsMapLayer.ScaleSymbols(-2, 0.5f);
                locationsMapLayer.Layer.SelectObjectByKey(-3, false);

                locationsMapLayer.SetLabelsVisible(-3, false);
                locationsMapLayer.SetLabelsVisible(locationKey, true);

                potentialZonesMapLayer.IsVisible = true;

                Layer layer = potentialZonesMapLayer.Layer;
                Map map = potentialZonesMapLayer.Map;

                // The column named by SalesZonesSourceColumnKey is left out of the table columns
                // below.
                Column keyColumn = layer.Columns[SalesZonesSourceColumnKey];
                // The table columns are the ID column first, then every column that is neither an
                // ID column, an owner column nor the sales zone key column.
                List<string> columnNames = new List<string>();
                columnNames.Add(layer.IdColumn.Name);
                for (int i = 0; i < layer.Columns.Count; ++i)
                {
                    if (!layer.Columns[i].IsIdColumn && !layer.Columns[i].IsOwnerColumn && i != keyColumn.Index)
                    {
                        columnNames.Add(layer.Columns[i].Name);
                    }
                }

                // Looks up zones 0 to 9 of this location by the pair of location index and zone
                // number; missing pairs are skipped, and the stored object indices are turned into
                // object keys.
                List<int> zoneIndices = new List<int>();
                for (int j = 0; j < 10; ++j)
                {
                    PairOf<int> keyPair = new PairOf<int>(locationIndex, j);

                    if (salesZonesIndices.ContainsKey(keyPair))
                    {
                        zoneIndices.Add(layer.GetObjectKey(salesZonesIndices[keyPair]));
                    }
                }

                // The map and table are only added when at least one zone exists for this
                // location, but the layer state is restored either way.
                if (zoneIndices.Count > 0)
                {
                    InsertPotentialZonesMap(report, locationName, potentialZonesMapLayer, map, zoneIndices);

                    InsertPotentialZonesTable(report, locationName, potentialZonesMapLayer, zoneIndices, keyColumn, columnNames);
                }

                // Hiding the zones layer and showing all labels again happens before the symbol
                // scale is reset, undoing the earlier steps.
                potentialZonesMapLayer.IsVisible = false;

                locationsMapLayer.SetLabelsVisible(-3, true);

                locationsMapLayer.Layer.SelectObjectByKey(-3, true);
                locationsMapLayer.Layer.SelectObjectByKey(locationKey, false);
                locationsMapLayer.ScaleSymbols(-2, 2f);
                locationsMapLayer.Layer.SelectObjectByKey(-3, false);
            }
        }

        #endregion
    }
}
