/*
 * Turns Huff model results into report content and derives display values from the application's
 * settings. CreateCompositeChart copies its four series and makes them cumulative. It then builds
 * an off-screen composite chart of stacked columns and average lines, sized to the report's free
 * area, and draws it into a bitmap that it adds to the report. Axes, chart area, layers and series
 * find each other only through string keys. GetDistanceString formats the handler's RoutingLimit
 * as a distance or as minutes, depending on SpeedProfile. GetPresentationColors builds a color
 * list from the Huff supply rate ramp settings.
 */
#region [Usings]

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
using ChartType = Infragistics.UltraChart.Shared.Styles.ChartType;

using Infragistics.UltraChart.Core.Layers;
using Infragistics.UltraChart.Core.Primitives;
using Infragistics.UltraChart.Resources.Appearance;
using Infragistics.UltraChart.Shared.Styles;
using Infragistics.UltraChart.Shared.Styles.Composite;
using Infragistics.Win.UltraWinChart;
using SymeLor.GeoMarketing.Reporting.Layout;
using SymeLor.GeoMarketing.Shared;
using Infragistics.UltraChart.Shared.Events;
using Infragistics.UltraChart.Data.Series;

#endregion

namespace SymeLor.GeoMarketing.Gui.Wizard
{
	internal partial class HuffHandler
	{
        #region Methods

        /// <summary>
        /// Draws cumulative allocated and complete values as stacked columns, with their averages
        /// as lines, and adds the chart to the report as one bitmap. The running totals are made
        /// on copies, so the caller's arrays stay as they are. values2, average1 and average2
        /// need at least values1.Length entries.
        /// </summary>
        private void CreateCompositeChart(LayoutReport report, string titleText, string[] xvalues, double[] values1, double[] values2, string valueDescription1, string valueDescription2, double[] average1, double[] average2, string averageDescription1, string averageDescription2)
        {
            // Each copy replaces its parameter, so every later line reads the copy. A null array
            // throws here, before any chart work starts.
            values1 = (double[])values1.Clone();
            values2 = (double[])values2.Clone();
            average1 = (double[])average1.Clone();
            average2 = (double[])average2.Clone();
            // This turns each copy into running totals, starting at index 1. For example, {2, 3,
            // 5} becomes {2, 5, 10}. With zero or one element nothing changes.
            for (int i = 1; i < values1.Length; i++)
            {
                // The loop bound comes from values1 alone, so extra entries in the other arrays
                // are ignored.
                values1[i] += values1[i - 1];
                values2[i] += values2[i - 1];
                average1[i] += average1[i - 1];
                average2[i] += average2[i - 1];
            }

            ReportSettings settings = GuiManager.RegioApplication.Settings.GetReportSettings();
            // Resolution is capped at 150 dpi, and scale relates it to 96 dpi. For example, a
            // setting of 300 gives dpi 150 and scale 1.5625, and a setting of 72 gives scale 0.75.
            int dpi = Math.Min(150, settings.BitmapsResolution);
            float scale = dpi / 96F;
            // The report's free width and height are divided by 100 before being treated as
            // millimetres. For example, 17000 becomes 170 mm.
            float availableWidth = report.GetAvailableWidth() / 100F;
            float availableHeight = report.GetAvailableHeight() / 100F;
            Size s = new Size((int)UnitConverter.MmToPixel(availableWidth, dpi), (int)UnitConverter.MmToPixel(availableHeight, dpi));
            // The font size is multiplied by the same scale as line thickness, extents and
            // margins, so text grows in step with the rest of the drawing. This font is released
            // after the chart.
            Font font = new Font(settings.Chart1.FontFamily, settings.Chart1.Size * scale, settings.Chart1.Style);
            Color fontColor = settings.Chart1.ForeColor;
            // The chart is never shown on screen. It exists only to be drawn into a bitmap and is
            // disposed when the block ends.
            using (UltraChart ultraChart1 = new UltraChart())
            {
                ultraChart1.ChartType = ChartType.CompositeChart;
                ultraChart1.BackgroundImageLayout = ImageLayout.Center;

                ChartArea chartArea1 = new ChartArea();
                AxisItem axis3 = new AxisItem();
                AxisItem axis4 = new AxisItem();
                PaintElement paintElement3 = new PaintElement();
                PaintElement paintElement4 = new PaintElement();

                axis3.DataType = AxisDataType.String;

                // This key and "axis2" must match the AxisXKey and AxisYKey of both layers, or the
                // layers lose their axes.
                axis3.Key = "axis1";

                axis3.Labels.ItemFormatString = "<ITEM_LABEL>";
                axis3.Labels.Orientation = TextOrientation.Horizontal;
                axis3.Labels.VerticalAlign = StringAlignment.Center;
                axis3.Labels.HorizontalAlign = StringAlignment.Near;
                axis3.Labels.Font = font;
                axis3.Labels.FontColor = fontColor;
                // Label layout stays off because only every fifth point gets a label text, so the
                // spacing already thins the axis.
                axis3.Labels.Layout.Behavior = AxisLabelLayoutBehaviors.None;
                axis3.Labels.SeriesLabels.Orientation = TextOrientation.VerticalLeftFacing;
                axis3.Labels.SeriesLabels.HorizontalAlign = StringAlignment.Center;
                axis3.Labels.SeriesLabels.VerticalAlign = StringAlignment.Center;
                axis3.Labels.SeriesLabels.Font = font;
                axis3.Labels.SeriesLabels.FontColor = fontColor;
                axis3.MajorGridLines.AlphaLevel = 255;
                axis3.MajorGridLines.Color = System.Drawing.Color.Gainsboro;
                axis3.MajorGridLines.DrawStyle = LineDrawStyle.Dot;
                axis3.MajorGridLines.Visible = true;
                axis3.MinorGridLines.AlphaLevel = 255;
                axis3.MinorGridLines.Color = System.Drawing.Color.LightGray;
                axis3.MinorGridLines.DrawStyle = LineDrawStyle.Dot;
                axis3.MinorGridLines.Visible = true;

                axis3.OrientationType = AxisNumber.X_Axis;

                // GroupBySeries makes the x axis treat points as categories. The y axis uses
                // ContinuousData for numeric values.
                axis3.SetLabelAxisType = SetLabelAxisType.GroupBySeries;
                axis3.LineThickness = (int)(1.0F * scale);

                axis3.TickmarkStyle = AxisTickStyle.Smart;
                axis3.Visible = true;
                axis3.Extent = (int)(50 * scale);

                axis4.Visible = true;
                axis4.Extent = (int)(50 * scale);

                axis4.DataType = AxisDataType.Numeric;

                axis4.Key = "axis2";

                axis4.Labels.ItemFormatString = "<DATA_VALUE:0.##>";
                axis4.Labels.Orientation = TextOrientation.VerticalLeftFacing;
                axis4.Labels.VerticalAlign = StringAlignment.Center;
                axis4.Labels.HorizontalAlign = StringAlignment.Far;
                axis4.Labels.Font = font;
                axis4.Labels.FontColor = fontColor;
                axis4.Labels.Layout.Behavior = AxisLabelLayoutBehaviors.Auto;
                axis4.Labels.SeriesLabels.Orientation = TextOrientation.VerticalLeftFacing;
                axis4.Labels.SeriesLabels.HorizontalAlign = StringAlignment.Center;
                axis4.Labels.SeriesLabels.VerticalAlign = StringAlignment.Center;
                axis4.Labels.SeriesLabels.Font = font;
                axis4.Labels.SeriesLabels.FontColor = fontColor;
                axis4.Labels.SeriesLabels.Layout.Behavior = AxisLabelLayoutBehaviors.None;
                axis4.MajorGridLines.AlphaLevel = 255;
                axis4.MajorGridLines.Color = System.Drawing.Color.Gainsboro;
                axis4.MajorGridLines.DrawStyle = LineDrawStyle.Dot;
                axis4.MajorGridLines.Visible = true;
                axis4.MinorGridLines.AlphaLevel = 255;
                axis4.MinorGridLines.Color = System.Drawing.Color.LightGray;
                axis4.MinorGridLines.DrawStyle = LineDrawStyle.Dot;
                axis4.MinorGridLines.Visible = false;

                axis4.OrientationType = AxisNumber.Y_Axis;

                axis4.SetLabelAxisType = SetLabelAxisType.ContinuousData;
                axis4.LineThickness = (int)(1.0F * scale);

                axis4.TickmarkStyle = AxisTickStyle.Smart;
                chartArea1.Axes.Add(axis3);
                chartArea1.Axes.Add(axis4);

                // With an element type of None, the grid background is not filled.
                paintElement3.ElementType = PaintElementType.None;
                chartArea1.GridPE = paintElement3;

                // The key "area1" must match ChartAreaKey on both layers.
                chartArea1.Key = "area1";
                chartArea1.PE = paintElement4;
                ultraChart1.CompositeChart.ChartAreas.Add(chartArea1);

                // The plot area leaves 30·scale pixels at the top for the title and 50·scale at
                // the bottom, where the legend sits. At scale 1.5625, it starts at y 46 and is
                // s.Height − 125 pixels tall.
                chartArea1.Bounds = new Rectangle(0, (int)(30 * scale), s.Width, (int)(s.Height - 80 * scale));
                chartArea1.Border.Thickness = 0;

                ChartLayerAppearance chartLayerAppearance1 = new ChartLayerAppearance();
                chartLayerAppearance1.AxisXKey = "axis1";
                chartLayerAppearance1.AxisYKey = "axis2";
                chartLayerAppearance1.ChartAreaKey = "area1";

                chartLayerAppearance1.ChartType = ChartType.LineChart;
                chartLayerAppearance1.Key = "chartLayer1";
                // These names must equal the Key values given to the average series further down.
                chartLayerAppearance1.SeriesList = "averageAllocatedSeries|averageCompleteSeries";

                LineChartAppearance lineChartAppearance1 = new LineChartAppearance();
                LineAppearance lineAppearance1 = new LineAppearance();
                lineAppearance1.Thickness = (int)(2 * scale);
                lineChartAppearance1.LineAppearances.Add(lineAppearance1);
                LineAppearance lineAppearance2 = new LineAppearance();
                lineAppearance2.Thickness = (int)(2 * scale);
                lineChartAppearance1.LineAppearances.Add(lineAppearance2);
                // Two line appearances are created, one for each of the two series in this layer.
                chartLayerAppearance1.ChartTypeAppearance = lineChartAppearance1;

                ChartLayerAppearance chartLayerAppearance2 = new ChartLayerAppearance();
                chartLayerAppearance2.AxisXKey = "axis1";
                chartLayerAppearance2.AxisYKey = "axis2";
                chartLayerAppearance2.ChartAreaKey = "area1";

                chartLayerAppearance2.ChartType = ChartType.StackColumnChart;
                chartLayerAppearance2.Key = "chartLayer2";
                chartLayerAppearance2.SeriesList = "allocatedSeries|completeSeries";

                // The column layer is added before the line layer, and the legend lists the layers
                // in the same order.
                ultraChart1.CompositeChart.ChartLayers.AddRange(new Infragistics.UltraChart.Resources.Appearance.ChartLayerAppearance[] {
																																			   chartLayerAppearance2,
																																			   chartLayerAppearance1});

                // Every point and paint array has values1.Length entries, one per category.
                NumericDataPoint[] values2Datapoints = new NumericDataPoint[values1.Length];
                NumericDataPoint[] values1Datapoints = new NumericDataPoint[values1.Length];
                NumericDataPoint[] average2Datapoints = new NumericDataPoint[values1.Length];
                NumericDataPoint[] average1Datapoints = new NumericDataPoint[values1.Length];
                PaintElement[] paintElements1 = new PaintElement[values1.Length];
                PaintElement[] paintElements2 = new PaintElement[values1.Length];
                PaintElement[] averagePaintElements1 = new PaintElement[values1.Length];
                PaintElement[] averagePaintElements2 = new PaintElement[values1.Length];
                for (int i = 0; i < values1.Length; i++)
                {
                    // Only indices 0, 5, 10 and so on carry their xvalues text, and all other
                    // points get an empty label. With 12 points, labels appear at 0, 5 and 10, so
                    // xvalues needs entries at least at those indices.
                    if (i % 5 == 0)
                    {
                        values1Datapoints[i] = new NumericDataPoint(values1[i], xvalues[i], false);
                        // Complete is stored as its difference from allocated because the columns
                        // are stacked. The top of each stack then shows the cumulative complete
                        // value. For example, allocated 5 and complete 8 give segments 5 and 3,
                        // which reach 8.
                        values2Datapoints[i] = new NumericDataPoint(values2[i] - values1[i], xvalues[i], false);
                        average1Datapoints[i] = new NumericDataPoint(average1[i], xvalues[i], false);
                        average2Datapoints[i] = new NumericDataPoint(average2[i], xvalues[i], false);
                    }
                    else
                    {
                        values1Datapoints[i] = new NumericDataPoint(values1[i], string.Empty, false);
                        values2Datapoints[i] = new NumericDataPoint(values2[i] - values1[i], string.Empty, false);
                        average1Datapoints[i] = new NumericDataPoint(average1[i], string.Empty, false);
                        average2Datapoints[i] = new NumericDataPoint(average2[i], string.Empty, false);
                    }
                    // Each average line uses a lighter shade of its column color: every channel
                    // gets 81 added, capped at 255. For example, (100, 200, 250) becomes (181,
                    // 255, 255). Complete values use ChartColor1 and allocated values use
                    // ChartColor2.
                    averagePaintElements2[i] = new PaintElement(Color.FromArgb(255, Math.Min(255, settings.ChartColor1.R + 81),Math.Min(255, settings.ChartColor1.G + 81),Math.Min(255, settings.ChartColor1.B + 81)));
                    averagePaintElements1[i] = new PaintElement(Color.FromArgb(255, Math.Min(255, settings.ChartColor2.R + 81),Math.Min(255, settings.ChartColor2.G + 81),Math.Min(255, settings.ChartColor2.B + 81)));
                    paintElements2[i] = new PaintElement(settings.ChartColor1);
                    paintElements2[i].FillOpacity = 255;
                    paintElements1[i] = new PaintElement(settings.ChartColor2);
                    paintElements1[i].FillOpacity = 255;

                }
                // The variable numbers do not follow the data. series1 holds complete values and
                // series2 holds allocated values, so the keys set below are what tie each series
                // to its layer.
                NumericSeries series3 = new NumericSeries();
                NumericSeries series4 = new NumericSeries();
                NumericSeries series1 = new NumericSeries();
                NumericSeries series2 = new NumericSeries();
                series3.Points.AddRange(average2Datapoints);
                series4.Points.AddRange(average1Datapoints);
                series1.Points.AddRange(values2Datapoints);
                series2.Points.AddRange(values1Datapoints);
                ((SeriesBase)(series3)).PEs.AddRange(averagePaintElements2);
                ((SeriesBase)(series4)).PEs.AddRange(averagePaintElements1);
                ((SeriesBase)(series1)).PEs.AddRange(paintElements2);
                ((SeriesBase)(series2)).PEs.AddRange(paintElements1);
                ((SeriesBase)(series3)).Key = "averageCompleteSeries";
                ((SeriesBase)(series3)).Label = averageDescription2;
                ((SeriesBase)(series4)).Key = "averageAllocatedSeries";
                ((SeriesBase)(series4)).Label = averageDescription1;
                ((SeriesBase)(series1)).Key = "completeSeries";
                ((SeriesBase)(series1)).Label = valueDescription2;
                ((SeriesBase)(series2)).Key = "allocatedSeries";
                ((SeriesBase)(series2)).Label = valueDescription1;
                // All four series go into one collection, and each layer picks out its two series
                // through its SeriesList.
                ultraChart1.CompositeChart.Series.AddRange(new Infragistics.UltraChart.Data.Series.ISeries[] {
                                                                                         series3,
                                                                                         series4,
                                                                                         series1,
                                                                                         series2});
                // Rows and columns are swapped so that each series is read as one data row.
                ultraChart1.Data.SwapRowsAndColumns = true;
                ultraChart1.Dock = DockStyle.Fill;
                ultraChart1.ColorModel.AlphaLevel = 255;
                ultraChart1.Border.Thickness = 0;

                Font headerFont = new Font(settings.Chart2.FontFamily, settings.Chart2.Size * scale, settings.Chart2.Style);
                Color headerFontColor = settings.Chart2.ForeColor;
                CompositeLegend compositeLegend1 = new CompositeLegend();
                compositeLegend1.ChartLayers.Add(chartLayerAppearance2);
                compositeLegend1.ChartLayers.Add(chartLayerAppearance1);
                compositeLegend1.Border.Thickness = 0;
                compositeLegend1.BoundsMeasureType = MeasureType.Percentage;
                // Percentage bounds place the legend across 96% of the width, between 90% and 98%
                // of the height, inside the bottom margin the chart area leaves free.
                compositeLegend1.Bounds = new Rectangle(2, 90, 96, 8);
                compositeLegend1.LabelStyle.Font = headerFont;
                compositeLegend1.LabelStyle.FontColor = headerFontColor;
                ultraChart1.CompositeChart.Legends.Add(compositeLegend1);
                
                ultraChart1.Location = new Point(0, 0);
                ultraChart1.Name = "ultraChart1";
                // The bitmap takes the full computed size. The chart is one pixel smaller in each
                // direction but is drawn into the full rectangle.
                using (Bitmap bitmap = new Bitmap(s.Width, s.Height))
                {
                    ultraChart1.Size = new Size(s.Width - 1, s.Height - 1);
                    ultraChart1.TitleTop.Text = titleText;
                    ultraChart1.TitleTop.Font = headerFont;
                    ultraChart1.TitleTop.FontColor = headerFontColor;
                    // The title's default extent is multiplied by scale once. This happens only
                    // once because every call builds a new chart.
                    ultraChart1.TitleTop.Extent = (int)(ultraChart1.TitleTop.Extent * scale);
                    Rectangle r = new Rectangle(0, 0, s.Width, s.Height);
                    ultraChart1.DrawToBitmap(bitmap, r);
                    report.AddBitmap(bitmap, ReportAlignment.Center);
                }
                values1Datapoints = null;
                values2Datapoints = null;
                average1Datapoints = null;
                average2Datapoints = null;
                paintElements1 = null;
                paintElements2 = null;
                averagePaintElements1 = null;
                averagePaintElements2 = null;
                // The header font belongs to the legend and title, so it is disposed only after
                // the bitmap has been drawn and added.
                headerFont.Dispose();
            }
            // The label font is disposed only after the chart that used it has been disposed.
            font.Dispose();
            GC.Collect();
        }

        /// <summary>
        /// Builds the routing limit label. The number is formatted with "G" and followed by a unit.
        /// Without a speed profile, the limit is a distance shown in the application's display
        /// units. With a speed profile, it is a time, and the unit text comes from the string
        /// table.
        /// </summary>
        private string GetDistanceString()
        {
            string distance;
            if (SpeedProfile == null)
            {
                distance = RoutingLimit.ToString("G") + " " + GuiTools.GetDistanceUnitString(GuiComponentAccessor.Instance.RegioApplication.Settings.DistanceDisplayUnits);
            }
            else
            {
                distance = RoutingLimit.ToString("G") + " " + GuiManager.StringTable.Get("Huff_Report_Min");
            }
            return distance;
        }

        /// <summary>
        /// Returns colorCount colors from a ramp defined by the Huff supply rate settings, reversed
        /// if the settings say so.
        /// </summary>
        private Color[] GetPresentationColors(int colorCount)
        {
            ReportSettings settings = _Project.Application.Settings.GetReportSettings();
            RgColorRamp colorRamp = new RgColorRamp();
            // The ramp type is stored as text and parsed by enum member name. A name that is not a
            // ColorRampType member makes Enum.Parse throw.
            colorRamp.ColorRampType = (ColorRampType)Enum.Parse(typeof(ColorRampType), settings.HuffSupplyRateColorRampType);
            // The array length comes from HuffSupplyRateColorCount. It must be at least 2, because
            // the first two slots are always filled.
            colorRamp.Colors = new Color[settings.HuffSupplyRateColorCount];
            colorRamp.Colors[0] = settings.HuffSupplyRateColor1;
            colorRamp.Colors[1] = settings.HuffSupplyRateColor2;
            // The third stored color is used only when the length is exactly 3.
            if (colorRamp.Colors.Length == 3)
            {
                colorRamp.Colors[2] = settings.HuffSupplyRateColor3;
            }
            return colorRamp.GetColors(colorCount, settings.HuffSupplyRateColorRampReverse);
        }

        #endregion
    }
}
