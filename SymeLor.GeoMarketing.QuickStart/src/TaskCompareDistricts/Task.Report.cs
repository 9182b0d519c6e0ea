/*
 * Builds the district comparison report for two territory layers and renders it into a caller's
 * stream. Territories and columns are first split into pairs and one-layer-only lists by the
 * task's matching helpers, and column averages are computed from those lists. Totals and per-layer
 * statistics of member counts and areas are then collected as three-cell rows (label, first layer,
 * second layer) for the overview table. The overview map, territory pages and deviation charts are
 * drawn by helpers that share the same layout, report container and bitmap resolution. The first
 * map's geometry and the section size are changed between BeginUpdateLayout and EndUpdateLayout
 * and restored before the charts are added.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using SymeLor.GeoMarketing.Reporting;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.QuickStart.TaskCompareDistricts {
    // The report part of the compare-districts task: the comparison report that createReport writes.
    internal partial class Task {
        /// <summary>
        /// Page width and height in layout units, in the same 210:297 proportion as the 210 by 297
        /// millimetre section that the report container creates below.
        /// </summary>
        private const int WIDTH = 21000;
        /// <summary>
        /// HEIGHT minus 1000 gives the 28700-unit section height on which the literal rectangles 0,
        /// 28699, 20999 used for the overview map and its legend depend.
        /// </summary>
        private const int HEIGHT = 29700;

        /// <summary>
        /// Writes the whole comparison report. The sequence is: an overview table of totals and
        /// per-territory statistics, the overview map with its legend, one page for each paired
        /// territory, one page for each territory found in only one layer, and a deviation chart
        /// for each shared column. The map scale, centre, section size and rectangle are changed on
        /// the way and restored before EndUpdateLayout.
        /// </summary>
        private void createDefaultComparisonReport(MemoryStream stream, int matchingColumn1, int matchingColumn2, Layer district1, Layer district2, Layout layout)
        {
            // The section is 1000 units shorter than the page, leaving room for the legend strip
            // under the overview map.
            layout.GetFirstPage().Section.Size = new Size(WIDTH, HEIGHT - 1000);
            // The rectangle is given as left, top, right, bottom, with the top at height minus
            // one, so it covers the whole section; with the 21000 by 28700 section it is 0, 28699,
            // 20999, 0.
            layout.GetFirstPage().GetFirstMap().Rectangle = new RECTANGLE(0, layout.GetFirstPage().Section.Height - 1, layout.GetFirstPage().Section.Width - 1, 0);

            // When the element statistics block runs, ten progress steps are raised below,
            // matching the 10 passed here; when both layers are base layers, one step is not
            // raised.
            Progress progress = new Progress("Progress_CreateReport", 0, 10, 0, false);
            progress.UseText = true;
            progress.Text = QuickStartManager.StringTable.Get("ProgressText_CreateReport");
            progress.Value = 0;
            // Each later step changes Value before Raise_ProgressStep is called, so the host
            // receives the updated value.
            QuickStartManager.RegioApplication.Raise_ProgressStart(progress);

            // The catch rethrows unchanged, so exceptions still reach the caller; the finally
            // block resets the progress bar in both cases.
            try
            {
                #region compute district matches

                // MatchDistricts fills these three empty lists. The paired list later feeds
                // CompareAreasInBoth and the chart builder, and each single list feeds the pages
                // for territories found in only one layer.
                List<int> districts1 = new List<int>();
                List<int> districts2 = new List<int>();
                List<PairOf<int>> districts = new List<PairOf<int>>();

                MatchDistricts(district1, district2, matchingColumn1, matchingColumn2, districts1, districts2, districts);

                #endregion compute district matches

                #region compute average column values and get column names

                // The bitmap resolution is read once from the report settings and passed to every
                // map and chart drawing call, so all images in the report use it.
                int resolution = QuickStartManager.RegioApplication.Settings.GetReportSettings().BitmapsResolution;

                // The column index lists use the same three-way split as the territory lists:
                // shared columns as pairs, plus columns present in only one layer. MatchColumns
                // fills them together with the parallel name lists.
                List<int> columnIndices1 = new List<int>();
                List<int> columnIndices2 = new List<int>();
                List<PairOf<int>> columnIndices = new List<PairOf<int>>();
            
                List<String> colNames1 = new List<string>();
                List<String> colNames2 = new List<string>();
                List<String> colNames = new List<String>();
                MatchColumns(district1, district2, matchingColumn1, matchingColumn2, columnIndices1, columnIndices2, columnIndices, colNames1, colNames2, colNames);

                #region compute averages

                double[,] columnAverages;
                double[] columnAverages1;
                double[] columnAverages2;

                // The first out array holds the shared columns, indexed by column position and
                // then by layer (0 or 1). The other two are flat arrays for each layer's unshared
                // columns. The overview rows below read the arrays in this shape.
                ComputeAverages(district1, district2, columnIndices1, columnIndices2, columnIndices, out columnAverages, out columnAverages1, out columnAverages2);

                #endregion compute averages

                #endregion compute average column values and get column names

                // First progress step, raised after matching and averaging are done.
                progress.Value += 1;
                QuickStartManager.RegioApplication.Raise_ProgressStep(progress);

                #region write general report part

                // Every area cell appends this unit: the current distance display unit with a
                // squared sign. Areas therefore show in the unit the application uses for
                // distances.
                string areaUnitString = GuiTools.GetDistanceUnitString(QuickStartManager.RegioApplication.Settings.DistanceDisplayUnits) + "²";
                
                #region create overview table on first page

                // Each entry is one table row of three strings: the label, the value for the first
                // layer and the value for the second layer, in the same order as header2.
                List<String[]> tableCells1 = new List<string[]>();

                // area
                String[] valueCells = new string[3];
                valueCells[0] = QuickStartManager.StringTable.Get("TotalArea");

                double totalArea = 0;
                // The totals sum the base layer objects, not the territories, so area that is not
                // assigned to any territory is included.
                for (int i = 0; i < district1.BaseLayer.ObjectCount; i++)
                {
                    totalArea += district1.BaseLayer.GetGeoArea(i);
                }
                // "N2" formats with group separators and two decimals in the current culture, so
                // in an English culture a total of 1234.5 shows as 1,234.50 followed by the unit.
                valueCells[1] = totalArea.ToString("N2") + " " + areaUnitString;

                // The same variable is reused for the second layer's total once the first total
                // has been formatted into its cell.
                totalArea = 0;
                for (int i = 0; i < district2.BaseLayer.ObjectCount; i++)
                {
                    totalArea += district2.BaseLayer.GetGeoArea(i);
                }
                valueCells[2] = totalArea.ToString("N2") + " " + areaUnitString;

                tableCells1.Add(valueCells);
                progress.Value += 1;
                QuickStartManager.RegioApplication.Raise_ProgressStep(progress);

                // districts
                string minNumberOfDistrictsName = String.Empty;
                string maxNumberOfDistrictsName = String.Empty;
                double stdevAbsolute = 0.0;
                double averageElementNumber = 0.0;

                valueCells = new string[3];
                valueCells[0] = QuickStartManager.StringTable.Get("NumberOfDistricts");
                // The territory counts come straight from each layer's ObjectCount, so territories
                // without members are counted too.
                valueCells[1] = district1.ObjectCount.ToString();
                valueCells[2] = district2.ObjectCount.ToString();

                tableCells1.Add(valueCells);

                // elements
                if (!district1.IsBaseLayer || !district2.IsBaseLayer)
                {
                    valueCells = new string[3];
                    valueCells[0] = QuickStartManager.StringTable.Get("TotalElementNumber");
                    // The count is passed as an argument to the localized "Elements" text, which
                    // formats it into the cell.
                    valueCells[1] = QuickStartManager.StringTable.Get("Elements", district1.BaseLayer.ObjectCount.ToString());
                    valueCells[2] = QuickStartManager.StringTable.Get("Elements", district2.BaseLayer.ObjectCount.ToString());

                    tableCells1.Add(valueCells);

                    // Each statistic row starts with empty value cells. A layer that fails its
                    // guard further down keeps them, so the table shows a blank there rather than
                    // a zero.
                    String[] minElementCells = new string[3];
                    minElementCells[0] = QuickStartManager.StringTable.Get("MinimumElementNumber");
                    minElementCells[1] = String.Empty;
                    minElementCells[2] = String.Empty;

                    String[] maxElementCells = new string[3];
                    maxElementCells[0] = QuickStartManager.StringTable.Get("MaximumElementNumber");
                    maxElementCells[1] = String.Empty;
                    maxElementCells[2] = String.Empty;

                    String[] averageElementCells = new string[3];
                    averageElementCells[0] = QuickStartManager.StringTable.Get("AverageElementNumber");
                    averageElementCells[1] = String.Empty;
                    averageElementCells[2] = String.Empty;

                    String[] stdevAbsoluteElementCells = new string[3];
                    stdevAbsoluteElementCells[0] = QuickStartManager.StringTable.Get("StandardDeviation") + "* (" + QuickStartManager.StringTable.Get("absolute") + "):";
                    stdevAbsoluteElementCells[1] = String.Empty;
                    stdevAbsoluteElementCells[2] = String.Empty;

                    String[] stdevRelativeElementCells = new string[3];
                    stdevRelativeElementCells[0] = QuickStartManager.StringTable.Get("StandardDeviation") + "* (" + QuickStartManager.StringTable.Get("relative") + "):";
                    stdevRelativeElementCells[1] = String.Empty;
                    stdevRelativeElementCells[2] = String.Empty;

                    String[] varianceElementCells = new string[3];
                    varianceElementCells[0] = QuickStartManager.StringTable.Get("Variance") + "**:";
                    varianceElementCells[1] = String.Empty;
                    varianceElementCells[2] = String.Empty;

                    #region compute average (element number per district) for district 1

                    // Min starts at int.MaxValue and max at 0, so the first territory sets both.
                    // If every territory has 0 members, the guard below leaves the cells empty.
                    int minNumberOfDistricts = int.MaxValue;
                    int maxNumberOfDistricts = 0;
                    int sum = 0;

                    for (int i = 0; i < district1.ObjectCount; i++)
                    {
                        // The comparisons are strict, so on a tie the first territory found keeps
                        // the minimum or maximum. The name shown is the formatted value of the
                        // layer's id column.
                        int number = district1.GetMemberCount(i);
                        if (number > maxNumberOfDistricts)
                        {
                            maxNumberOfDistricts = number;
                            maxNumberOfDistrictsName = district1.GetFormattedValue(i, district1.IdColumn.Index);
                        }
                        if (number < minNumberOfDistricts)
                        {
                            minNumberOfDistricts = number;
                            minNumberOfDistrictsName = district1.GetFormattedValue(i, district1.IdColumn.Index);
                        }
                        sum += number;
                    }
                    if (district1.ObjectCount > 0)
                    {
                        // Both operands are cast to double to avoid integer division: counts 3 and
                        // 4 over two territories give 3.5, not 3.
                        averageElementNumber = ((double)sum) / ((double)district1.ObjectCount);
                    }
                    else
                    {
                        averageElementNumber = 0.0;
                    }

                    #endregion compute average (element number per district) for district 1

                    #region compute standard deviation (element number per district) for district 1

                    // Population statistics that divide by the number of territories. Example:
                    // counts 2, 4 and 6 give an average of 4, a variance of 8/3 ≈ 2.67, a
                    // deviation of 1.63 and a relative deviation of 40.8 %.
                    for (int i = 0; i < district1.ObjectCount; i++)
                    {
                        int number = district1.GetMemberCount(i);
                        double differenceFromAverage = 0.0;
                        // The branch yields the absolute difference; its square is the same either
                        // way, so the sum equals the plain sum of squared deviations.
                        if (number > averageElementNumber)
                        {
                            differenceFromAverage = number - averageElementNumber;
                        }
                        else
                        {
                            differenceFromAverage = averageElementNumber - number;
                        }

                        stdevAbsolute += differenceFromAverage * differenceFromAverage;
                    }

                    // A maximum above zero means at least one territory has a member, which also
                    // makes the average positive, so the relative deviation inside can always be
                    // computed.
                    if (maxNumberOfDistricts > 0 && district1.ObjectCount > 0)
                    {
                        // min and max number of elements per district
                        minElementCells[1] = minNumberOfDistrictsName + ": " + minNumberOfDistricts.ToString();
                        maxElementCells[1] = maxNumberOfDistrictsName + ": " + maxNumberOfDistricts.ToString();

                        // average element number per district
                        averageElementCells[1] = averageElementNumber.ToString("N2");

                        // standard deviation absolute
                        double stdevAbsolute2 = Math.Sqrt(stdevAbsolute / ((double)district1.ObjectCount));
                        // The absolute deviation is the square root of the sum of squares divided
                        // by the territory count; that same quotient is reported as the variance
                        // below.
                        stdevAbsoluteElementCells[1] = stdevAbsolute2.ToString("N2");

                        // standard deviation relative
                        if (averageElementNumber != 0)
                        {
                            double stdevRelativeValue = stdevAbsolute2 / Math.Abs(averageElementNumber);
                            // "P" multiplies by 100, shows two decimals and adds the culture's
                            // percent sign, so a ratio of 0.25 appears as 25.00 with that sign.
                            stdevRelativeElementCells[1] = stdevRelativeValue.ToString("P");
                        }

                        // variance
                        double varianceValue = stdevAbsolute / ((double)district1.ObjectCount);
                        varianceElementCells[1] = varianceValue.ToString("N2");
                    }

                    #endregion compute standard deviation (element number per district) for district 1

                    // This step is raised only when the element block runs.
                    progress.Value += 1;
                    QuickStartManager.RegioApplication.Raise_ProgressStep(progress);

                    #region compute average (element number per district) for district 2

                    // Every accumulator is reset before the second layer is evaluated, because the
                    // variables are shared with the first layer's pass.
                    minNumberOfDistricts = int.MaxValue;
                    maxNumberOfDistricts = 0;
                    minNumberOfDistrictsName = String.Empty;
                    maxNumberOfDistrictsName = String.Empty;
                    sum = 0;
                    stdevAbsolute = 0.0;

                    // The second layer's pass mirrors the first step for step and writes column 2
                    // of the same row arrays.
                    for (int i = 0; i < district2.ObjectCount; i++)
                    {
                        int number = district2.GetMemberCount(i);
                        if (number > maxNumberOfDistricts)
                        {
                            maxNumberOfDistricts = number;
                            maxNumberOfDistrictsName = district2.GetFormattedValue(i, district2.IdColumn.Index);
                        }
                        if (number < minNumberOfDistricts)
                        {
                            minNumberOfDistricts = number;
                            minNumberOfDistrictsName = district2.GetFormattedValue(i, district2.IdColumn.Index);
                        }
                        sum += number;
                    }
                    if (district2.ObjectCount > 0)
                    {
                        averageElementNumber = ((double)sum) / ((double)district2.ObjectCount);
                    }
                    else
                    {
                        averageElementNumber = 0.0;
                    }

                    #endregion compute average (element number per district) for district 2

                    #region compute standard deviation (element number per district) for district 2

                    for (int i = 0; i < district2.ObjectCount; i++)
                    {
                        int number = district2.GetMemberCount(i);

                        double differenceFromAverage = 0.0;
                        if (number > averageElementNumber)
                        {
                            differenceFromAverage = number - averageElementNumber;
                        }
                        else
                        {
                            differenceFromAverage = averageElementNumber - number;
                        }

                        stdevAbsolute += differenceFromAverage * differenceFromAverage;
                    }

                    // This is the same guard as for the first layer. A second layer whose
                    // territories all have zero members leaves column 2 blank.
                    if (maxNumberOfDistricts > 0 && district2.ObjectCount > 0)
                    {
                        // min and max number of elements per district
                        minElementCells[2] = minNumberOfDistrictsName + ": " + minNumberOfDistricts.ToString();
                        maxElementCells[2] = maxNumberOfDistrictsName + ": " + maxNumberOfDistricts.ToString();

                        // average element number per district
                        averageElementCells[2] = averageElementNumber.ToString("N2");

                        // standard deviation absolute
                        double stdevAbsolute2 = Math.Sqrt(stdevAbsolute / ((double)district2.ObjectCount));
                        stdevAbsoluteElementCells[2] = stdevAbsolute2.ToString("N2");

                        // standard deviation relative
                        if (averageElementNumber != 0)
                        {
                            double stdevRelativeValue = stdevAbsolute2 / Math.Abs(averageElementNumber);
                            stdevRelativeElementCells[2] = stdevRelativeValue.ToString("P");
                        }

                        // variance
                        double varianceValue = stdevAbsolute / ((double)district2.ObjectCount);
                        varianceElementCells[2] = varianceValue.ToString("N2");
                    }

                    #endregion compute standard deviation (element number per district) for district 2

                    // The six element rows are added in a fixed order after the count rows and
                    // only inside this block, so the table has six fewer rows when both layers are
                    // base layers.
                    tableCells1.Add(minElementCells);
                    tableCells1.Add(maxElementCells);
                    tableCells1.Add(averageElementCells);
                    tableCells1.Add(stdevAbsoluteElementCells);
                    tableCells1.Add(stdevRelativeElementCells);
                    tableCells1.Add(varianceElementCells);
                }

                // This step is raised whether or not the element block ran.
                progress.Value += 1;
                QuickStartManager.RegioApplication.Raise_ProgressStep(progress);

                // area
                string minAreaName = String.Empty;
                string maxAreaName = String.Empty;
                // minArea and maxArea are set to their starting values again before each layer's
                // pass, so these initial values are overwritten.
                double minArea = 0;
                double maxArea = 0;

                // The area rows start empty for the same reason as the element rows, and each
                // column is filled only when its layer passes the guard.
                String[] minAreaCells = new string[3];
                minAreaCells[0] = QuickStartManager.StringTable.Get("MinimumArea");
                minAreaCells[1] = String.Empty;
                minAreaCells[2] = String.Empty;

                String[] maxAreaCells = new string[3];
                maxAreaCells[0] = QuickStartManager.StringTable.Get("MaximumArea");
                maxAreaCells[1] = String.Empty;
                maxAreaCells[2] = String.Empty;

                String[] averageAreaCells = new string[3];
                averageAreaCells[0] = QuickStartManager.StringTable.Get("AverageArea");
                averageAreaCells[1] = String.Empty;
                averageAreaCells[2] = String.Empty;

                String[] stdevAbsoluteAreaCells = new string[3];
                stdevAbsoluteAreaCells[0] = QuickStartManager.StringTable.Get("StandardDeviation") + "* (" + QuickStartManager.StringTable.Get("absolute") + "):";
                stdevAbsoluteAreaCells[1] = String.Empty;
                stdevAbsoluteAreaCells[2] = String.Empty;

                String[] stdevRelativeAreaCells = new string[3];
                stdevRelativeAreaCells[0] = QuickStartManager.StringTable.Get("StandardDeviation") + "* (" + QuickStartManager.StringTable.Get("relative") + "):";
                stdevRelativeAreaCells[1] = String.Empty;
                stdevRelativeAreaCells[2] = String.Empty;

                String[] varianceAreaCells = new string[3];
                varianceAreaCells[0] = QuickStartManager.StringTable.Get("Variance") + "**:";
                varianceAreaCells[1] = String.Empty;
                varianceAreaCells[2] = String.Empty;

                #region compute min and max area for district 1

                // averageElementNumber is reused below to hold the average area. The same
                // population formulas apply, with areas in the display unit squared.
                minArea = double.MaxValue;
                maxArea = 0;
                minAreaName = String.Empty;
                maxAreaName = String.Empty;
                double sumArea = 0.0;
                stdevAbsolute = 0.0;

                for (int i = 0; i < district1.ObjectCount; i++)
                {
                    // Areas here come from the territory objects, unlike the totals, which sum the
                    // base layer. GetGeoArea is called again in the deviation loop rather than
                    // stored.
                    double area = district1.GetGeoArea(i);
                    if (area > maxArea)
                    {
                        maxArea = area;
                        maxAreaName = district1.GetFormattedValue(i, district1.IdColumn.Index);
                    }
                    if (area < minArea)
                    {
                        minArea = area;
                        minAreaName = district1.GetFormattedValue(i, district1.IdColumn.Index);
                    }
                    sumArea += area;
                }
                // With no territories the average stays 0 and neither loop runs, so the guard
                // below keeps the cells blank.
                if (district1.ObjectCount > 0)
                {
                    averageElementNumber = sumArea / ((double)district1.ObjectCount);
                }
                else
                {
                    averageElementNumber = 0.0;
                }

                #endregion compute min and max area for district 1

                #region compute standard deviation (area per district) for district 1

                for (int i = 0; i < district1.ObjectCount; i++)
                {
                    double area = (double)district1.GetGeoArea(i);
                    double differenceFromAverage = 0.0;
                    if (area > averageElementNumber)
                    {
                        differenceFromAverage = area - averageElementNumber;
                    }
                    else
                    {
                        differenceFromAverage = averageElementNumber - area;
                    }

                    stdevAbsolute += differenceFromAverage * differenceFromAverage;
                }

                // maxArea starts at 0, so the guard passes only if some territory has a positive
                // area; a layer whose areas are all zero shows empty area cells.
                if (maxArea > 0 && district1.ObjectCount > 0)
                {
                    // min and max area per district
                    minAreaCells[1] = minAreaName + ": " + minArea.ToString("N2") + " " + areaUnitString;
                    maxAreaCells[1] = maxAreaName + ": " + maxArea.ToString("N2") + " " + areaUnitString;

                    // average area per district
                    averageAreaCells[1] = averageElementNumber.ToString("N2") + " " + areaUnitString;

                    // standard deviation absolute
                    double stdevAbsolute2 = Math.Sqrt(stdevAbsolute / ((double)district1.ObjectCount));
                    // The absolute deviation carries the squared area unit, like the areas it is
                    // computed from.
                    stdevAbsoluteAreaCells[1] = stdevAbsolute2.ToString("N2") + " " + areaUnitString;

                    // standard deviation relative
                    if (averageElementNumber != 0)
                    {
                        double stdevRelativeValue = stdevAbsolute2 / Math.Abs(averageElementNumber);
                        // The relative deviation has no unit. Example: areas 10 and 30 average 20
                        // with a deviation of 10, shown as 50 percent.
                        stdevRelativeAreaCells[1] = stdevRelativeValue.ToString("P");
                    }

                    // variance
                    double varianceValue = stdevAbsolute / ((double)district1.ObjectCount);
                    // For the same areas 10 and 30, the squared differences are 100 each, so the
                    // variance is 200 divided by 2, which is 100.
                    varianceAreaCells[1] = varianceValue.ToString("N2") + " " + areaUnitString;
                }

                #endregion compute standard deviation (area per district) for district 1

                progress.Value += 1;
                QuickStartManager.RegioApplication.Raise_ProgressStep(progress);

                #region compute min and max area for district 2

                // The second area pass uses the same reset pattern as the second element pass and
                // writes column 2.
                minArea = double.MaxValue;
                maxArea = 0;
                minAreaName = String.Empty;
                maxAreaName = String.Empty;
                sumArea = 0.0;
                stdevAbsolute = 0.0;

                for (int i = 0; i < district2.ObjectCount; i++)
                {
                    double area = (double)district2.GetGeoArea(i);
                    if (area > maxArea)
                    {
                        maxArea = area;
                        maxAreaName = district2.GetFormattedValue(i, district2.IdColumn.Index);
                    }
                    if (area < minArea)
                    {
                        minArea = area;
                        minAreaName = district2.GetFormattedValue(i, district2.IdColumn.Index);
                    }
                    sumArea += area;
                }
                if (district2.ObjectCount > 0)
                {
                    averageElementNumber = sumArea / ((double)district2.ObjectCount);
                }
                else
                {
                    averageElementNumber = 0.0;
                }

                #endregion compute min and max area for district 2

                #region compute standard deviation (area per district) for district 2

                for (int i = 0; i < district2.ObjectCount; i++)
                {
                    double area = (double)district2.GetGeoArea(i);

                    double differenceFromAverage = 0.0;
                    if (area > averageElementNumber)
                    {
                        differenceFromAverage = area - averageElementNumber;
                    }
                    else
                    {
                        differenceFromAverage = averageElementNumber - area;
                    }

                    stdevAbsolute += differenceFromAverage * differenceFromAverage;
                }

                // This is the same guard as for the first layer, applied to column 2.
                if (maxArea > 0 && district2.ObjectCount > 0)
                {
                    // min and max area per district
                    minAreaCells[2] = minAreaName + ": " + minArea.ToString("N2") + " " + areaUnitString;
                    maxAreaCells[2] = maxAreaName + ": " + maxArea.ToString("N2") + " " + areaUnitString;

                    // average area per district
                    averageAreaCells[2] = averageElementNumber.ToString("N2") + " " + areaUnitString;

                    // standard deviation absolute
                    double stdevAbsolute2 = Math.Sqrt(stdevAbsolute / ((double)district2.ObjectCount));
                    stdevAbsoluteAreaCells[2] = stdevAbsolute2.ToString("N2") + " " + areaUnitString;

                    // standard deviation relative
                    if (averageElementNumber != 0)
                    {
                        double stdevRelativeValue = stdevAbsolute2 / Math.Abs(averageElementNumber);
                        stdevRelativeAreaCells[2] = stdevRelativeValue.ToString("P");
                    }

                    // variance
                    double varianceValue = stdevAbsolute / ((double)district2.ObjectCount);
                    varianceAreaCells[2] = varianceValue.ToString("N2") + " " + areaUnitString;
                }

                #endregion compute standard deviation (area per district) for district 2

                // The six area rows follow the element rows, or follow the count rows directly if
                // the element block was skipped.
                tableCells1.Add(minAreaCells);
                tableCells1.Add(maxAreaCells);
                tableCells1.Add(averageAreaCells);
                tableCells1.Add(stdevAbsoluteAreaCells);
                tableCells1.Add(stdevRelativeAreaCells);
                tableCells1.Add(varianceAreaCells);

                #region average values of the columns

                // Shared columns come first. j indexes both colNames and the first dimension of
                // columnAverages, and the second index picks the layer: 0 for the first, 1 for the
                // second.
                for (int j = 0; j < colNames.Count; j++)
                {
                    valueCells = new string[3];
                    valueCells[0] = QuickStartManager.StringTable.Get("AverageValue", colNames[j]);
                    valueCells[1] = columnAverages[j, 0].ToString("N2");
                    valueCells[2] = columnAverages[j, 1].ToString("N2");
                    tableCells1.Add(valueCells);
                }

                // Columns found only in the first layer fill column 1 and leave column 2 blank;
                // colNames1 and columnAverages1 are read with the same index.
                for (int j = 0; j < colNames1.Count; j++)
                {
                    valueCells = new string[3];
                    valueCells[0] = QuickStartManager.StringTable.Get("AverageValue", colNames1[j]);
                    valueCells[1] = columnAverages1[j].ToString("N2");
                    valueCells[2] = String.Empty;
                    tableCells1.Add(valueCells);
                }

                // Columns found only in the second layer mirror this, with the value in column 2
                // and column 1 blank.
                for (int j = 0; j < colNames2.Count; j++)
                {
                    valueCells = new string[3];
                    valueCells[0] = QuickStartManager.StringTable.Get("AverageValue", colNames2[j]);
                    valueCells[1] = String.Empty;
                    valueCells[2] = columnAverages2[j].ToString("N2");
                    tableCells1.Add(valueCells);
                }

                #endregion average values of the columns

                #endregion create overview table on first page

                #region create report

                // This header row is an empty corner cell followed by the two layer names. It is
                // passed by ref to the territory page methods, which may therefore replace it.
                String[] header2 = new string[3];
                header2[0] = String.Empty;
                header2[1] = district1.Name;
                header2[2] = district2.Name;

                // The container is disposed at the end of the using block, after RenderReport has
                // written the finished report to the stream.
                using (ReportContainer container = ReportManager.Instance.CreateReport(QuickStartManager.RegioApplication))
                {
                    // width and height of one page in millimeter
                    container.CreateNewSection(210f, 297f);
                    container.AddSymeLorHeader(String.Empty, null);

                    container.AddFooter();

                    container.AddHeading2(QuickStartManager.StringTable.Get("ComparativeRepresentation"));
                    container.AddGap(5f);

                    container.AddHeading3(QuickStartManager.StringTable.Get("Overview"));
                    container.AddGap(5f);

                    float[] widths = new float[3] { -1f, -1f, -1f };
                    // The header row opens the table, and the rows are appended in the order they
                    // were built above, so the overview table follows that order.
                    container.AddTable(header2, new bool[] { false, false, false }, null, 100.0f, widths);
                    for (int i = 0; i < tableCells1.Count; i++)
                    {
                        container.AddTableRow(tableCells1[i], null, true);
                    }
                    container.CloseTable();

                    // These captions explain the single and double asterisks appended to the
                    // standard deviation and variance labels.
                    container.AddCaption("* " + QuickStartManager.StringTable.Get("StandardDeviationExplanation"));
                    container.AddCaption("** " + QuickStartManager.StringTable.Get("ElementExplanation"));

                    // The overview map starts on a new page.
                    container.AddPageBreak();

                    // add overview map
                    float mapWidth = container.GetSectionWidth() - 10f;
                    String mapName = QuickStartManager.StringTable.Get("OverviewMap");

                    #region create map

                    // Keeps the presenter from redrawing while the layout is being modified for
                    // the report images. EndUpdateLayout is called only after every change has
                    // been restored.
                    _reportPresenter.BeginUpdateLayout(layout);

                    // Scale and centre are saved because FitInMap changes them to show the whole
                    // map. They are written back only after the territory pages, just before
                    // EndUpdateLayout.
                    float prevScale = layout.GetFirstPage().GetFirstMap().Scale;
                    Point prevCenter = layout.GetFirstPage().GetFirstMap().CentralPoint;

                    // A failure while drawing the overview map or its legend is swallowed, so the
                    // rest of the report is still produced without that image.
                    try
                    {
                        layout.GetFirstPage().GetFirstMap().FitInMap();
                        container.AddHeading2(mapName);
                        container.AddGap(5f);

                        #region create legend for overview map

                        string[] nameArray = new string[2];
                        // The legend shows only the first two layers of the first map, selected by
                        // key. A map with fewer than two layers throws here, and the empty catch
                        // then skips the overview image.
                        nameArray[0] = layout.GetFirstPage().GetFirstMap().MapLayers[0].Key;
                        nameArray[1] = layout.GetFirstPage().GetFirstMap().MapLayers[1].Key;

                        // A transparent pen draws no frame around the map in the image.
                        layout.AllMaps[0].Pen = new RgPen(Color.Transparent);
                        // The map is shrunk by 1000 units at the bottom to make room for the
                        // legend. Both are returned to the full section, and the legend is deleted
                        // afterwards, so the presenter's layout does not keep it.
                        layout.AllMaps[0].Rectangle = new RECTANGLE(0, 28699, 20999, 1000);
                        // The legend strip takes the bottom 1000 units of the section, directly
                        // under the shrunk map rectangle, whose bottom edge is at 1000.
                        MapLegendElement legend = layout.AllMaps[0].CreateLegend(new RECTANGLE(0, 1000, 20999, 0));
                        legend.SetShownItemList(nameArray);
                        legend.Pen = new RgPen(Color.Transparent);

                        #endregion create legend for overview map

                        #region create map with legend

                        // DrawMap receives the layout with the map and legend already arranged,
                        // together with the resolution, container and width, and the picture goes
                        // into the container.
                        DrawMap(layout, resolution, container, mapWidth, mapName);

                        #endregion create map with legend

                        #region delete legend from report presenter

                        // This full-section rectangle matches the one set at the start of the
                        // method.
                        layout.GetFirstPage().GetFirstMap().Rectangle = new RECTANGLE(0, 28699, 20999, 0);
                        layout.GetFirstPage().DeleteElements(new int[] { legend.Key });

                        #endregion delete legend from report presenter
                    }
                    catch
                    {
                    }

                    // This step is raised whether or not the overview map was drawn.
                    progress.Value += 1;
                    QuickStartManager.RegioApplication.Raise_ProgressStep(progress);

                    // Layer indices are looked up again because the per-territory maps fit by map
                    // layer index, not by layer key.
                    int layerIndex1 = -1;
                    int layerIndex2 = -1;
                    // Both indices stay -1 if a layer is not on the first map, and they are passed
                    // on unchanged to the page methods.
                    foreach (MapLayer layer in layout.AllMaps[0].MapLayers)
                    {
                        if (layer.Layer.Key.Equals(district1.Key))
                        {
                            layerIndex1 = layer.Index;
                        }
                        else if (layer.Layer.Key.Equals(district2.Key))
                        {
                            layerIndex2 = layer.Index;
                        }
                    }

                    container.AddPageBreak();
                    container.AddHeading2(QuickStartManager.StringTable.Get("ComparisonOfAreas"));
                    container.AddGap(10f);

                    // At this point the section is 21000 by 28700, so halving gives 21000 by 14350
                    // and the map rectangle becomes 0, 14349, 20999, 0.
                    Size size = layout.GetFirstPage().Section.Size;
                    RECTANGLE rectangle = layout.GetFirstPage().GetFirstMap().Rectangle;
                    // The territory pages use half the page height, matching the bookmark format.
                    // The original size and rectangle are restored after the three loops below.
                    layout.GetFirstPage().Section.Size = new Size(size.Width, size.Height / 2);
                    layout.GetFirstPage().GetFirstMap().Rectangle = new RECTANGLE(0, layout.GetFirstPage().Section.Height - 1, layout.GetFirstPage().Section.Width - 1, 0);
                    // Paired territories come first, then each layer's unmatched ones. All three
                    // calls share the halved section and write into the same container in call
                    // order.
                    CompareAreasInBoth(district1, district2, layout, resolution, ref header2, container, districts, columnIndices, layerIndex1, layerIndex2, areaUnitString);
                    progress.Value += 1;
                    QuickStartManager.RegioApplication.Raise_ProgressStep(progress);

                    DescribeAreasOnlyInFirst(district1, layout, resolution, ref header2, container, districts1, columnIndices, layerIndex1, areaUnitString);
                    progress.Value += 1;
                    QuickStartManager.RegioApplication.Raise_ProgressStep(progress);

                    DescribeAreasOnlyInSecond(district2, layout, resolution, ref header2, container, districts2, columnIndices, layerIndex2, areaUnitString);
                    progress.Value += 1;
                    QuickStartManager.RegioApplication.Raise_ProgressStep(progress);
                    // Section size, rectangle, scale and centre are restored in this order, and
                    // only then is EndUpdateLayout called, so the presenter resumes with its
                    // earlier view.
                    layout.GetFirstPage().Section.Size = size;
                    layout.GetFirstPage().GetFirstMap().Rectangle = rectangle;

                    layout.AllMaps[0].Scale = prevScale;
                    layout.AllMaps[0].CentralPoint = prevCenter;
                    _reportPresenter.EndUpdateLayout();

                    // The deviation charts need shared columns; with none, their heading is left
                    // out as well.
                    if (columnIndices.Count > 0)
                    {
                        container.AddHeading2(QuickStartManager.StringTable.Get("RelativeDeviations"));
                        container.AddGap(10f);

                        CreateColumnDiagrams(district1, district2, container, districts1, districts2, districts, columnIndices, colNames, columnAverages, resolution);
                    }

                    #endregion create map

                    // Last progress step, raised before rendering.
                    progress.Value += 1;
                    QuickStartManager.RegioApplication.Raise_ProgressStep(progress);

                    // Everything added to the container is rendered into the caller's stream in
                    // this one call; nothing is written to the stream earlier.
                    container.RenderReport(stream);
                }

                #endregion create report

                #endregion write general report part
            }
            catch
            {
                throw;
            }
            finally
            {
                if (progress != null)
                {
                    // The reset runs on success and on failure, so the host's progress display is
                    // cleared either way.
                    QuickStartManager.RegioApplication.Raise_ProgressReset(progress);
                }
            }
        }
    }
}
