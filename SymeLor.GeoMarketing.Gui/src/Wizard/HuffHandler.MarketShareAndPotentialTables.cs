using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;

using SymeLor.GeoMarketing.Api;
using ChartLabelType = SymeLor.GeoMarketing.Api.ChartLabelType;
using ChartType = SymeLor.GeoMarketing.Api.ChartType;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Reporting;
using SymeLor.GeoMarketing.Reporting.Layout;
using SymeLor.GeoMarketing.Shared.Huff;
using System.Globalization;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
    partial class HuffHandler
    {
        /// <summary>
        /// Inserts a market share zones table element into the report
        /// </summary>
        /// <param name="report">The output report</param>
        /// <param name="marketShareMapLayer">The map layer to use as model for the table idea</param>
        /// <param name="huffZonesSourceColumn">The table columns that contains the zone name.</param>
        /// <param name="marketShareColumnList">The list with the column keys of the possible destination locations.</param>
        /// <param name="locationName">The text of the first table column that is marked as fixed description column.</param>
        /// <param name="zoneKeys">The list of key of the zone that get highlighted in the elements themes.</param>
        static void InsertMarketShareZonesTable(LayoutReport report, MapLayer marketShareMapLayer,
            Column huffZonesSourceColumn, List<string> marketShareColumnList, string locationName, List<int> zoneKeys)
        {
            int rowsPerPage = 5;
            Color gridColor = GuiManager.RegioApplication.Settings.GetReportSettings().GridCellBackground;
            Layer marketShareLayer = marketShareMapLayer.Layer;
            // One colour per table row, in the row order of tableContent: the grid colour for the
            // header, then each zone's pen colour in zoneKeys order, then the grid colour again
            // for the totals row.
            Color[] colWidths = new Color[zoneKeys.Count + 2];
            colWidths[0] = gridColor;
            for (int i = 0; i < zoneKeys.Count; i++)
            {
                colWidths[i + 1] = marketShareMapLayer.Presentations.Individual.GetPen(zoneKeys[i]).Color;
            }
            colWidths[colWidths.Length - 1] = gridColor;
            //split tables
            for (int pageSplit = 0; pageSplit < Math.Ceiling((marketShareColumnList.Count - 1) / (float)rowsPerPage); pageSplit++)
            {
                // The array is indexed [row, column]. Row 0 is the header, then one row per zone
                // key, and the last row holds totals. Column 0 stays empty, column 1 names the
                // row, and columns 2 to rowsPerPage + 1 hold data. For example, 12 list entries
                // give 11 data columns and three tables of 5, 5 and 1 columns. A list of one or no
                // entries produces no table. Unused header cells on the last page stay null.
                string[,] tableContent = new string[zoneKeys.Count + 2, rowsPerPage + 2];
                tableContent[0, 0] = string.Empty;
                tableContent[0, 1] = marketShareColumnList[0];
                for (int i = 1; i < 1 + Math.Min(marketShareColumnList.Count - 1 - pageSplit * rowsPerPage, rowsPerPage); i++)
                {
                    tableContent[0, i + 1] = marketShareColumnList[pageSplit * rowsPerPage + i];
                }

                bool[] columnVisible = new bool[rowsPerPage + 2];
                columnVisible[0] = false;
                columnVisible[1] = false;
                for (int i = 2; i < columnVisible.Length; i++)
                {
                    columnVisible[i] = true;
                }

                // The widths add up to 100. Column 0 gets 2 and the other six get 98 / 6, about
                // 16.33 each.
                float[] columnWidths = new float[rowsPerPage + 2];
                for (int i = 0; i < columnWidths.Length; i++)
                {
                    columnWidths[i] = 98f / (rowsPerPage + 1);
                }
                columnWidths[0] = 2;
                columnWidths[1] = 98f / (rowsPerPage + 1);
                for (int i = 1; i < 1 + Math.Min(marketShareColumnList.Count - 1 - pageSplit * rowsPerPage, rowsPerPage); i++)
                {
                    columnWidths[i + 1] = 98f / (rowsPerPage + 1);
                }

                int targetRow = 0;
                double[] columnSums = new double[rowsPerPage];
                Column[] sumColumns = new Column[rowsPerPage];
                for (int i = 0; i < columnSums.Length; i++)
                {
                    columnSums[i] = 0;
                    sumColumns[i] = null;
                }

                // Only objects whose zone source value equals locationName become rows, one per
                // match, in layer order. There is room for zoneKeys.Count rows. One extra match is
                // overwritten by the totals row, more run past the array, and fewer leave null
                // rows above the totals. Row colours are matched by position, so matching objects
                // must come in zoneKeys order for the colours to fit.
                for (int rowIndex = 0; rowIndex < marketShareLayer.ObjectCount; rowIndex++)
                {
                    if (marketShareLayer.GetValue(rowIndex, huffZonesSourceColumn.Index).Equals(locationName))
                    {
                        for (int rowAttribute = 0; rowAttribute < rowsPerPage + 2; rowAttribute++)
                        {
                            tableContent[targetRow + 1, rowAttribute] = string.Empty;
                        }
                        tableContent[targetRow + 1, 1] = (string)marketShareLayer.GetValue(rowIndex, marketShareLayer.IdColumnIndex);
                        int currentTableColumn = 2;
                        int i = 0;
                        // Only columns other than the zone source, owner and ID columns count. i
                        // numbers them in layer order, the first pageSplit * rowsPerPage are
                        // skipped and at most rowsPerPage are written. The header text comes from
                        // marketShareColumnList instead, so the list after its first entry must
                        // name these columns in the same order.
                        foreach (Column column in marketShareLayer.Columns)
                        {
                            if (column.Index != huffZonesSourceColumn.Index
                                && column.IsOwnerColumn == false
                                && column.IsIdColumn == false)
                            {
                                if (i >= pageSplit * rowsPerPage)
                                {
                                    tableContent[targetRow + 1, currentTableColumn] = marketShareLayer.GetFormattedValue(rowIndex, column.Index);
                                    if (column.Type == LayerColumnType.Double || column.Type == LayerColumnType.Int32)
                                    {
                                        // Totals add raw values, not the formatted text, so
                                        // rounding in the cells does not change them. The first
                                        // numeric column seen for a slot sets the total's format.
                                        columnSums[currentTableColumn - 2] += Convert.ToDouble(marketShareLayer.GetValue(rowIndex, column.Index));
                                        if (sumColumns[currentTableColumn - 2] == null)
                                        {
                                            sumColumns[currentTableColumn - 2] = column;
                                        }

                                    }
                                    currentTableColumn++;
                                }
                                // Stops once the page's last data column (rowsPerPage + 1) is
                                // filled; later columns belong to later pages.
                                if (currentTableColumn > rowsPerPage + 1)
                                {
                                    break;
                                }
                                i += 1;
                            }
                        }
                        targetRow += 1;
                    }
                }

                tableContent[tableContent.GetLength(0) - 1, 0] = string.Empty;
                tableContent[tableContent.GetLength(0) - 1, 1] = GuiManager.StringTable.Get("Huff_Report_TotalValue");
                for (int i = 0; i < columnSums.Length; i++)
                {
                    // A zero sum leaves the cell empty. This also covers columns that are not
                    // Double or Int32, which never add to the sum. A nonzero sum implies
                    // sumColumns[i] was set, so it is only read then.
                    if (columnSums[i] != 0)
                    {
                        // "n" adds group separators and "f" does not; both use the column's
                        // DecimalPlaces and the current culture. In en-US, 1234.5 with 2 places
                        // gives 1,234.50 or 1234.50.
                        if (sumColumns[i].ShowSeparator == true)
                        {
                            tableContent[tableContent.GetLength(0) - 1, i + 2] = string.Format("{0:n" + sumColumns[i].DecimalPlaces + "}", columnSums[i]);
                        }
                        else
                        {
                            tableContent[tableContent.GetLength(0) - 1, i + 2] = string.Format("{0:f" + sumColumns[i].DecimalPlaces + "}", columnSums[i]);
                        }
                    }
                    else
                    {
                        tableContent[tableContent.GetLength(0) - 1, i + 2] = string.Empty;
                    }
                }

                TableElement element = report.AddTable(report.GetAvailableWidth(), ReportAlignment.Left, tableContent, columnWidths, columnVisible, true, true);
                for (int i = 0; i < colWidths.Length; i++)
                {
                    RgCellFormat format = RgCellFormat.CreateDefault();
                    format.Background = new RgBrush(colWidths[i]);
                    format.FormatValid = CellFormat.UpdateFlags.Brush;
                    format.PensSet = new bool[6];
                    element.ApplyCellFormat(format, new TableArea(0, 0, i, i));
                }
                report.AddSectionBreak();
            }
        }


        /// <summary>
        /// Adds a heading and an overview map to the report, describing the location for which a potential allocation was calculated.
        /// </summary>
        /// <param name="report">The report element to add the heading and map to.</param>
        /// <param name="map">The map that should serve as template for the created map.</param>
        /// <param name="layerIndex">The map layer of the visible location layer.</param>
        /// <param name="k">The object key of the location for which the allocation was performed.</param>
        string AddLocationMap(LayoutReport report, Map map, int layerIndex, int k)
        {
            Layer layer = map.MapLayers[layerIndex].Layer;
            int index = layer.GetObjectIndex(k);
            // The formatted source ID is both the heading text and the return value.
            int columnIndex = layer.Columns[_SourceIDColumn.ToString()].Index;
            string sourceIDColumnValue = layer.GetFormattedValue(index, columnIndex);

            // heading 1
            report.AddHeading1(GuiManager.StringTable.Get("Huff_Report_LocationTo", sourceIDColumnValue), ReportAlignment.Left, true);

            // One key set per entry of the layer index array; both arrays must have the same
            // length.
            int[][] overAllkeys = { new int[] { k } };
            AddOverviewMap(report, map, new int[] { layerIndex }, overAllkeys);

            return sourceIDColumnValue;
        }


        /// <summary>
        /// Adds a location potential table to the report, showing potential and competition parameter informations of every location
        /// that was involved in the multiple targeting process.
        /// </summary>
        /// <param name="report">The report element to add the heading and table to.</param>
        /// <param name="unchangedLocationsLayer">The layer that stores every location that was involved in the multiple potential location process.</param>
        void AddLocationPotentialTable(LayoutReport report, Layer unchangedLocationsLayer)
        {
            int rowsPerPage = 4;
            Color gridcol = GuiManager.RegioApplication.Settings.GetReportSettings().GridCellBackground;

            // collect the attribute columns
            int[] columns = new int[_ResultColumnIDs.Length + 1];
            // Column 0 is the source ID, followed by the result columns in _ResultColumnIDs order.
            // The heading uses a fixed text for column 0 and the layer's column names for the
            // rest.
            columns[0] = unchangedLocationsLayer.Columns[SourceIDColumn.ToString()].Index;
            for (int i = 0; i < _ResultColumnIDs.Length; i++)
            {
                columns[i + 1] = unchangedLocationsLayer.Columns[_ResultColumnIDs[i].ToString()].Index;
            }

            // heading
            string[] tableHead = new string[columns.Length];
            tableHead[0] = GuiManager.StringTable.Get("Huff_Report_Location");
            for (int i = 1; i < columns.Length; i++)
            {
                tableHead[i] = unchangedLocationsLayer.Columns[columns[i]].Name;
            }

            // body
            List<string[]> tableTempBody = new List<string[]>();
            List<string> tempFirstColumn = new List<string>();
            string[] tempBody = null;
            for (int i = 0; i < SourceKeys.Length; i++)
            {
                // Keys below 0 produce no row.
                if (SourceKeys[i] > -1)
                {
                    int index = unchangedLocationsLayer.GetObjectIndex(SourceKeys[i]);
                    tempBody = new string[columns.Length];
                    for (int c = 0; c < columns.Length; c++)
                    {
                        tempBody[c] = unchangedLocationsLayer.GetFormattedValue(index, columns[c]);
                    }
                    tableTempBody.Add(tempBody);
                    tempFirstColumn.Add(unchangedLocationsLayer.GetFormattedValue(index, columns[0]));
                }
            }

            // natural sorting of number values
            string[][] body = tableTempBody.ToArray();
            // Array.Sort reorders body in step with the key array. The keys are a throwaway copy,
            // so only body's new order is used. The sort is not stable, so rows with equal
            // formatted IDs may come in any order.
            Array.Sort(tempFirstColumn.ToArray(), body, new NaturalStringComparer());

            // final table
            string[][] tableContent = new string[body.Length + 1][];
            tableContent[0] = tableHead;
            for (int i = 0; i < body.Length; i++)
            {
                tableContent[i + 1] = body[i];
            }

            float[] widths = new float[rowsPerPage + 1];
            // Five columns of 1 / 5 = 0.2 each.
            float equalColWidth = (1f / widths.Length);
            for (int i = 0; i < widths.Length; i++)
            {
                widths[i] = equalColWidth;
            }

            report.AddHeading1(GuiManager.StringTable.Get("Huff_Report_LocationPotentialTable"), ReportAlignment.Left, true);
            // Column 0 repeats on every page, and the result columns are split four per page. For
            // example, 6 result columns give pages of 4 and 2, with the rest of the last page
            // filled with empty strings. With no result columns only the heading is added.
            for (int pageSplit = 0; pageSplit < Math.Ceiling((tableHead.Length - 1) / (float)rowsPerPage); pageSplit++)
            {
                // newTableContent holds the newly splitted data array
                string[,] newTableContent = new string[tableContent.Length, rowsPerPage + 1];
                for (int b = 0; b < tableContent.Length; b++)
                {
                    newTableContent[b, 0] = tableContent[b][0];
                    for (int interimC = 1; interimC < rowsPerPage + 1; interimC++)
                    {
                        newTableContent[b, interimC] = string.Empty;
                    }
                    // With 6 result columns (tableHead length 7), the second page gives Math.Min(7
                    // - 4, 5) = 3, so c runs from 1 to 2 and copies source columns 5 and 6.
                    for (int c = 1; c < Math.Min(tableHead.Length - pageSplit * rowsPerPage, rowsPerPage + 1); c++)
                    {
                        newTableContent[b, c] = tableContent[b][pageSplit * rowsPerPage + c];
                    }
                }
                bool[] columnVisible = new bool[rowsPerPage + 1];
                columnVisible[0] = false;
                for (int i = 1; i < columnVisible.Length; i++)
                {
                    columnVisible[i] = true;
                }
                TableElement element = report.AddTable(report.GetAvailableWidth(), ReportAlignment.Center, newTableContent, widths, columnVisible, true, true);
                report.AddSectionBreak();
            }
        }

        /// <summary>
        /// Adds a location potential map with scaled symbols to the report.
        /// </summary>
        /// <param name="report">The report element to add the map to.</param>
        /// <param name="unchangedLocationsMapLayer">The map layer that should serve as template for the created map layer.</param>
        /// <param name="fitinKeys">The keys of the locations that should get fitin by the created map.</param>
        void AddLocationPotentialMap(LayoutReport report, MapLayer unchangedLocationsMapLayer, int[] fitinKeys)
        {
            string marketIDKey = SourceIDColumn.ToString();
            // Only the first result column is drawn as the scaled dot symbols.
            string potentialKey = ResultColumnIDs[0].ToString();

            report.AddHeading1(GuiManager.StringTable.Get("Huff_Report_LocationPotentialDistribution"), ReportAlignment.Left, true);

            ChartPresentationDescription15 chartDescription = new ChartPresentationDescription15(false);

            ChartDataSeries series = chartDescription.CreateDataSeries(false);
            series.Brushes = new RgBrush[] { new RgBrush(Color.Blue) };
            series.ColumnKeys = new string[] { potentialKey };
            series.LabelType = ChartLabelType.None;
            series.LegendColumnCaptions = new string[] { GuiManager.StringTable.Get("Huff_Report_Potential") };
            RgSymbol scaledPotentialSymbol = _Project.Application.Settings.GetReportSettings().HuffSymbolScaledPotential;
            series.Symbols = new RgSymbol[] { scaledPotentialSymbol };
            series.Type = ChartType.ScaledSymbol;
            chartDescription.GlobalType = GlobalChartType.Both;
            chartDescription.UseDefaultLegendItemStrings = false;
            chartDescription.LegendTitle = string.Empty;
            chartDescription.LegendSubtitle = string.Empty;
            chartDescription.LabelFont = new RgFont(new Font(new FontFamily("Arial"), 12));
            chartDescription.MaximumChartSize = 8;
            chartDescription.ObjectNameColumnKey = marketIDKey;
            chartDescription.DataSeries = new ChartDataSeries[] { series };
            chartDescription.DrawObjects = false;
            unchangedLocationsMapLayer.Presentations.Charts.Initialize(chartDescription);
            // present
            unchangedLocationsMapLayer.Presentations.Charts.Activate();

            // add map
            Size availableSize = new Size(report.GetAvailableWidth(), report.GetAvailableHeight());
            Map template = unchangedLocationsMapLayer.Map;
            Map map = report.AddMap(availableSize, template, ReportAlignment.Left);
            map.FitInByKeys(unchangedLocationsMapLayer.Layer, fitinKeys);

            // zoom=out the map a little
            map.Scale *= SCALE_FACTOR;
            // avoid high resolution destination locations zoom in to much that the map background starts to load and destroyes the reports file size
            if (map.Scale < 20000)
            {
                map.Scale = 20000;
            }

            // Invisible layers are removed before the legend is created, so the loop below covers
            // exactly the layers that remain.
            RemoveInvisibleMapLayers(map);

            // add and optimize legend
            RECTANGLE legendsRectangle = new RECTANGLE(map.Rectangle.Left, map.Rectangle.Top, map.Rectangle.Right - PADDING, map.Rectangle.Bottom + PADDING);
            MapLegendElement legend = map.CreateLegend(legendsRectangle, map.Page);

            // we have to make sure that we only display the map layers function that are visible in the GUI. Everything else is hidden.
            foreach (MapLayer maplayer in map.MapLayers)
            {
                legend.SetMapItemShown(maplayer, true, false);
            }

            legend.OptimizeSize(ContentAlignment.TopLeft);

            // The individual presentation is activated only after the report map has been added,
            // so the chart presentation set above is the active one while that map is built.
            unchangedLocationsMapLayer.Presentations.Individual.Activate();
            report.AddPageBreak();
        }


        /// <summary>
        /// Adds a cover sheet to the huff report.
        /// </summary>
        /// <param name="container">The report container to which the cover sheet should be added.</param>
        /// <param name="title">The title of the cover sheet.</param>
        void AddCoverSheet(ReportContainer container, string title)
        {
            container.AddGap(60);
            container.AddHeading1(title);
            container.AddGap(5);
            // The author line is left out when Author is blank or whitespace. The date is the long
            // date at generation time in the current culture.
            if (Author.Trim() != "")
                container.AddHeading2(GuiManager.StringTable.Get("Author", Author));
            container.AddHeading2(GuiManager.StringTable.Get("CreationDate", DateTime.Now.ToLongDateString()));
            container.AddPageBreak();
        }

        /// <summary>
        /// Adds a market share zones map to the report.
        /// </summary>
        /// <param name="report">The layout report the map should be added to.</param>
        /// <param name="locationName">The name of the location that should serve as target.</param>
        /// <param name="marketShareMapLayer">The map layer that serves as template for the new create one.</param>
        /// <param name="zoneKeys">The keys of the zone the new map should fit in.</param>
        void InsertMarketShareZonesMap(LayoutReport report, string locationName, MapLayer marketShareMapLayer,List<int> zoneKeys)
        {
            Map sourceMap = marketShareMapLayer.Map;
            marketShareMapLayer.IsVisible = true;
            // The calls with -3 come before the zone keys are switched on, so the listed zones end
            // up visible. The matching SetObjectsVisible(-3, true) runs only after the report map
            // exists. Labels and IsVisible are not reset afterwards.
            marketShareMapLayer.SetLabelsVisible(-3, false);
            marketShareMapLayer.SetObjectsVisible(-3, false);

            for (int i = 0; i < zoneKeys.Count; i++)
            {
                marketShareMapLayer.SetObjectsVisible(zoneKeys[i], true);
            }

            // heading 1
            report.AddHeading1(GuiManager.StringTable.Get("Huff_Report_MarketShares", locationName), ReportAlignment.Left, true);

            // Fixed market share calculations get their own description text; both variants
            // include the distance string.
            if (_CalculationMethod == CalculationMethods.FixMarketShare)
                report.AddText(GuiManager.StringTable.Get("Huff_Report_FixShare_MarketShareZonesDescriptionText", GetDistanceString()), ReportAlignment.Left);
            else
                report.AddText(GuiManager.StringTable.Get("Huff_Report_MarketShareZonesDescriptionText", GetDistanceString()), ReportAlignment.Left);

            Size availableSize = new Size(report.GetAvailableWidth(), report.GetAvailableHeight());
            Map map = report.AddMap(availableSize, sourceMap, ReportAlignment.Left);
            map.FitInByKeys(marketShareMapLayer.Layer, zoneKeys.ToArray());
            RemoveInvisibleMapLayers(map);
            marketShareMapLayer.SetObjectsVisible(-3, true);
        }

        /// <summary>
        /// Adds a market share distribution map to the report and the legend of the map is turned into a table happend with the 
        /// actual counts of the ranges of the multi target calc.
        /// </summary>
        /// <param name="report">The report the table and map should be added to.</param>
        /// <param name="locationName">The name of the location the potential was allocated to.</param>
        /// <param name="allocatedMapLayer">The map layer that shall serve as model for the table.</param>
        /// <param name="potentialColumnKey">The key of the column that holds the result of the multi target calculation that should be mapped.</param>
        void InsertAllocatedPotentialMapAndTable(
            LayoutReport report,
            string locationName,
            MapLayer allocatedMapLayer,
            string potentialColumnKey
            )
        {
            Layer allocatedLayer = allocatedMapLayer.Layer;
            Map allocatedMap = allocatedMapLayer.Map;
            allocatedMapLayer.IsVisible = true;

            SimplePresentationDescription presentation =
                DialogManager.Instance.GetSymbolPresentationDescription(allocatedLayer.Key, potentialColumnKey);

            // get the count of ranges we want
            int numRanges = 8;
            // in case we have less or different number of values for the attribute than the number demanded, this will prevent the chart drawing from crashing.
            if (allocatedLayer.ObjectCount > 0 && allocatedLayer.ObjectCount < 43)
            {
                // Between 1 and 42 objects the range count is the floor of the square root, capped
                // at 8. So 20 objects give 4 ranges and 42 give 6, while 43 or more jump straight
                // to 8. An empty layer keeps 8.
                numRanges = Math.Min((int)Math.Sqrt(allocatedLayer.ObjectCount), numRanges);
            }
            Range[] ranges = new Range[numRanges];
            // One colour, brush and symbol per range. The ranges get their bounds from
            // CreateRanges below.
            Color[] presentationColors = GetPresentationColors(numRanges);
            for (int i = 0; i < presentationColors.Length; i++)
            {
                RgBrush brush = new RgBrush();
                brush.Type = RegioBrushType.Solid;
                brush.ForeColor = presentationColors[i];
                RgSymbol symbol = RgSymbol.CreateDefault();
                System.Collections.ArrayList palette = PaletteManager.GetManager().GetSymbolPalette();
                // The palette's second symbol is used only when the palette holds one; otherwise
                // the default symbol stays.
                if (palette != null && palette.Count > 1 && palette[1] is RgSymbol)
                {
                    symbol = (RgSymbol)palette[1];
                }
                symbol.UsesOriginalColor = false;
                symbol.Color = presentationColors[i];
                symbol.Size = 2;
                ranges[i] = new Range();
                ranges[i].Brush = brush;
                ranges[i].Pen = new RgPen(Color.Transparent);
                ranges[i].Symbol = symbol;
            }
            allocatedLayer.CreateRanges(potentialColumnKey, RangeCalcMode.EqualDistance, RangeBoundsMode.SmallerA, ranges);
            presentation.ColumnKey = potentialColumnKey;
            presentation.RangeBoundsMode = RangeBoundsMode.SmallerA;
            // The top range's upper bound is forced to the column maximum after CreateRanges, then
            // all bounds are rounded to two decimals. The counts below use these same rounded
            // ranges, so table counts and legend text agree. For example, a maximum of 1234.567 is
            // shown as "< 1234.57".
            ranges[ranges.Length - 1].HighValue = allocatedLayer.Columns[potentialColumnKey].Maximum;
            string[] rangeStrings = new string[ranges.Length];
            for (int i = 0; i < ranges.Length; i++)
            {
                ranges[i].LowValue = Math.Round(ranges[i].LowValue, 2);
                ranges[i].HighValue = Math.Round(ranges[i].HighValue, 2);
                rangeStrings[i] = "< " + ranges[i].HighValue.ToString("G");
            }
            presentation.Ranges = ranges;
            presentation.LegendRangeStrings = rangeStrings;
            presentation.UseDefaultLegendText = false;
            string potentialColumnName = allocatedLayer.Columns[potentialColumnKey].Name;
            presentation.LegendTitle = potentialColumnName;
            presentation.LegendSubtitle = string.Empty;
            presentation.LegendColumns = 2;
            allocatedMapLayer.Presentations.Symbol.Initialize(presentation);
            allocatedMapLayer.Presentations.Symbol.Activate();

            // count number of objects in each range of colums
            int[] rangeCounts = allocatedMapLayer.Presentations.Symbol.CountObjectsInRanges(potentialColumnKey, ranges, RangeBoundsMode.SmallerA);

            // heading 1
            report.AddHeading1(GuiManager.StringTable.Get("Huff_Report_AllocatedPotential", locationName), ReportAlignment.Left, true);

            if (_CalculationMethod == CalculationMethods.FixMarketShare)
                report.AddText(GuiManager.StringTable.Get("Huff_Report_FixShare_AllocatedPotentialMapDescription", GetDistanceString()), ReportAlignment.Left);
            else
                report.AddText(GuiManager.StringTable.Get("Huff_Report_AllocatedPotentialMapDescription", GetDistanceString()), ReportAlignment.Left);

            // Two half-width columns: the map goes in the first, and after the flow break the
            // range table goes in the second.
            report.CreateFlow(new float[] { 0.5f, 0.5f }, PADDING);

            Size availableSize = new Size(report.GetAvailableWidth(), report.GetAvailableHeight());
            Map map = report.AddMap(availableSize, allocatedMap, ReportAlignment.Left);
            map.FitInByKeys(allocatedLayer, allocatedLayer.GetAllObjectKeys());

            RemoveInvisibleMapLayers(map);

            // add and optimize legend
            RECTANGLE legendsRectangle = new RECTANGLE(map.Rectangle.Left, map.Rectangle.Top, map.Rectangle.Right - PADDING, map.Rectangle.Bottom + PADDING);
            MapLegendElement legend = map.CreateLegend(legendsRectangle, map.Page);
            legend.OptimizeSize(ContentAlignment.TopLeft);

            report.AddFlowBreak();

            InsertAllocatedPotentialTable(report, ranges, rangeStrings, rangeCounts, potentialColumnName);

            report.CloseFlow();
            report.AddSectionBreak();
            // The layer is left hidden whatever its visibility was on entry; it is shown only
            // while the report map is built.
            allocatedMapLayer.IsVisible = false;
        }

        static void InsertAllocatedPotentialTable(
            LayoutReport report,
            Range[] ranges,
            string[] rangeStrings,
            int[] rangeCounts,
            string assignedPotentialColumnName)
        {
            float[] widths = new float[] { 0.5F, 0.5F };
            bool[] visible = new bool[] { false, true };

            // A header row plus one row per range. Column 0 holds the range text and column 1 the
            // object count.
            string[,] cells = new string[ranges.Length + 1, 2];
            cells[0, 0] = assignedPotentialColumnName;
            cells[0, 1] = GuiManager.StringTable.Get("Huff_Report_NumberOfStreetSections");
            for (int i = 0; i < ranges.Length; i++)
            {
                if (i == 0)
                {
                    // The first row always starts at a literal 0, not at ranges[0].LowValue. Each
                    // later row starts at the previous range's rounded high bound, so highs of 10
                    // and 20 give "0 - < 10" and "10 - < 20". rangeStrings and rangeCounts need
                    // one entry per range.
                    cells[i + 1, 0] = "0 - " + rangeStrings[i];
                }
                else
                {
                    cells[i + 1, 0] = ranges[i - 1].HighValue.ToString("G") + " - " + rangeStrings[i];
                }
                cells[i + 1, 1] = rangeCounts[i].ToString();
            }

            TableElement table = report.AddTable(report.GetAvailableWidth(), ReportAlignment.Left, cells, widths, visible, true, true);
        }

        /// <summary>
        /// Inserts market share map for the marked location and the layer.
        /// </summary>
        /// <param name="report">The layout report to fill with new map element.</param>
        /// <param name="locationName">The name of the marked location.</param>
        /// <param name="allocatedMapLayer">The layer to get the descriptive values from.</param>
        /// <param name="marketShareColumnKey">The column to get the actual shares from.</param>
        void InsertAllocatedMarketShareMap(
            LayoutReport report,
            string locationName,
            MapLayer allocatedMapLayer,
            string marketShareColumnKey)
        {
            Layer allocatedLayer = allocatedMapLayer.Layer;
            Map allocatedMap = allocatedMapLayer.Map;
            allocatedMapLayer.IsVisible = true;

            SimplePresentationDescription presentation =
                DialogManager.Instance.GetSymbolPresentationDescription(allocatedLayer.Key, marketShareColumnKey);

            // set a range break value.
            int numRanges = 8;
            // in case we have less or different number of values for the attribute than the number demanded, this will prevent the chart drawing from crashing.
            if (allocatedLayer.ObjectCount > 0 && allocatedLayer.ObjectCount < 43)
            {
                // Same rule as for the allocated potential map: 20 objects give 4 ranges, 42 give
                // 6, and 43 or more keep 8. The distinct-value check below may lower it further.
                numRanges = Math.Min((int)Math.Sqrt(allocatedLayer.ObjectCount), numRanges);
            }
            Column marketShareColumn = allocatedLayer.Columns[marketShareColumnKey];

            // the algorithm might be off by one value so we have to check if we have less unique values for the shares
            Dictionary<string, bool> distinctShareValues = new Dictionary<string, bool>();
            for (int objectIndex = 0; objectIndex < allocatedLayer.ObjectCount; objectIndex++)
            {
                distinctShareValues[allocatedLayer.GetFormattedValue(objectIndex, marketShareColumn.Index)] = true;
                if (distinctShareValues.Count >= numRanges)
                {
                    break;
                }
            }
            // Distinct values are compared as formatted strings, so shares that differ only beyond
            // the shown precision count as one. For example, 30 objects give 5 ranges above, but
            // if only 3 distinct formatted shares exist, 3 ranges are built. With no objects the
            // count falls to 0, the range array is empty and the last-range access below has no
            // element, so this method needs at least one object.
            if (distinctShareValues.Count < numRanges)
            {
                numRanges = distinctShareValues.Count;
            }
            Range[] ranges = new Range[numRanges];
            Color[] presentationColors = GetPresentationColors(numRanges);
            ReportSettings reportSettings = _Project.Application.Settings.GetReportSettings();
            for (int i = 0; i < presentationColors.Length; i++)
            {
                RgSymbol symbol = reportSettings.HuffSymbolMarketShareChange;
                symbol.Color = presentationColors[i];
                symbol.Size = 2;
                symbol.UsesOriginalColor = false;
                ranges[i] = new Range();
                ranges[i].Pen = new RgPen(Color.Transparent);
                ranges[i].Symbol = symbol;
            }
            allocatedLayer.CreateRanges(marketShareColumnKey, RangeCalcMode.EqualDistance, RangeBoundsMode.GreaterEqualA_SmallerB, ranges);
            presentation.ColumnKey = marketShareColumnKey;
            presentation.RangeBoundsMode = RangeBoundsMode.LowHighValue;
            ranges[ranges.Length - 1].HighValue = allocatedLayer.Columns[marketShareColumnKey].Maximum;

            string[] rangeStrings = new string[ranges.Length];
            // The culture's NumberFormat can be read-only, so a clone is changed to get two
            // percent decimals without altering the culture.
            NumberFormatInfo nfi = (NumberFormatInfo)CultureInfo.CurrentCulture.NumberFormat.Clone();
            nfi.PercentDecimalDigits = 2;

            for (int i = 0; i < ranges.Length; i++)
            {
                // Rounding to two decimals before "P" formatting gives whole-percent steps. A
                // bound of 0.2534 becomes 0.25 and reads 25.00 with the culture's percent sign.
                ranges[i].LowValue = Math.Round(ranges[i].LowValue, 2);
                ranges[i].HighValue = Math.Round(ranges[i].HighValue, 2);
                rangeStrings[i] = "\u2264 " + ranges[i].HighValue.ToString("P", nfi);
            }
            presentation.Ranges = ranges;
            presentation.LegendRangeStrings = rangeStrings;
            presentation.UseDefaultLegendText = false;
            presentation.LegendTitle = GuiManager.StringTable.Get("Huff_Report_MarketShare");
            presentation.LegendSubtitle = string.Empty;
            presentation.LegendColumns = 2;
            allocatedMapLayer.Presentations.Symbol.Initialize(presentation);
            allocatedMapLayer.Presentations.Symbol.Activate();

            // heading 1
            report.AddHeading1(GuiManager.StringTable.Get("Huff_Report_MarketSharesTo", locationName), ReportAlignment.Left, true);

            if (_CalculationMethod == CalculationMethods.FixMarketShare)
                report.AddText(GuiManager.StringTable.Get("Huff_Report_FixShare_MarketShareDescription", GetDistanceString()), ReportAlignment.Left);
            else
                report.AddText(GuiManager.StringTable.Get("Huff_Report_MarketShareDescription", GetDistanceString()), ReportAlignment.Left);

            Size availableSize = new Size(report.GetAvailableWidth(), report.GetAvailableHeight());
            Map map = report.AddMap(availableSize, allocatedMap, ReportAlignment.Left);
            map.FitInByKeys(allocatedLayer, allocatedLayer.GetAllObjectKeys());

            RemoveInvisibleMapLayers(map);

            // add and optimize legend
            RECTANGLE legendsRectangle = new RECTANGLE(map.Rectangle.Left, map.Rectangle.Top, map.Rectangle.Right - PADDING, map.Rectangle.Bottom + PADDING);
            MapLegendElement legend = map.CreateLegend(legendsRectangle, map.Page);
            legend.OptimizeSize(ContentAlignment.TopLeft);
            // As in the allocated potential map, the layer ends hidden regardless of its state on
            // entry.
            allocatedMapLayer.IsVisible = false;
            report.AddPageBreak();
        }
    }

}
