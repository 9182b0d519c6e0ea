/*
 * Turns two data series into a stacked column chart, renders it off-screen to a bitmap and appends
 * that bitmap to a layout report. Both series are first turned in place into running totals. The
 * chart is then sized to the report's available area at a resolution of at most 150 dpi, and its
 * axes, legend and title are styled from the report settings. A DataTable built from the totals,
 * with the second series stored as its difference from the first, is bound to the chart. The chart
 * is drawn into a bitmap that goes to the report, and the chart and its two fonts are disposed
 * afterwards.
 */
using System;
using System.Data;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using System.Drawing;
using Infragistics.UltraChart.Resources.Appearance;
using Infragistics.UltraChart.Shared.Styles;
using Infragistics.Win.UltraWinChart;
using SymeLor.GeoMarketing.Reporting.Layout;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
    internal partial class HuffHandler
    {
        /// <summary>
        /// Mutates the caller's values1 and values2 arrays. values2 must be at least as long as
        /// values1, and xvalues must have an entry at every index that is a multiple of 5 below
        /// values1.Length, or indexing throws. An empty values1 skips both loops and yields a chart
        /// bound to an empty table.
        /// </summary>
        private void CreateChart(LayoutReport report, string titleText, string[] xvalues, double[] values1, double[] values2, string description1, string description2)
        {
            // In-place prefix sums, starting at index 1 so each element adds the
            // already-accumulated one before it: {1, 2, 3} becomes {1, 3, 6}. Because the arrays
            // are overwritten, passing the same arrays in a second time would accumulate the
            // running totals again.
            for (int j = 1; j < values1.Length; j++)
            {
                values1[j] += values1[j - 1];
                values2[j] += values2[j - 1];
            }

            var reportSettings = GuiManager.RegioApplication.Settings.GetReportSettings();
            // Resolution is capped at 150 dpi, and bitmapFactor rescales sizes written for 96 dpi
            // to it. A setting of 300 gives 150 and a factor of 1.5625. A setting of 72 gives a
            // factor of 0.75.
            var resolution = Math.Min(150, reportSettings.BitmapsResolution);
            var bitmapFactor = resolution / 96f;
            var width = report.GetAvailableWidth();
            var height = report.GetAvailableHeight();
            // The available width and height are divided by 100 before the millimetre-to-pixel
            // conversion, so they are treated as hundredths of a millimetre. At 25.4 mm per inch,
            // 17000 becomes 170 mm, which is about 1004 pixels at 150 dpi. The casts to int
            // truncate.
            var size = new Size((int)UnitConverter.MmToPixel(width / 100f, resolution), (int)UnitConverter.MmToPixel(height / 100f, resolution));
            // Font size is scaled by the same factor as the line widths and extents, so an 8 pt
            // setting becomes 12.5 pt at 150 dpi. This keeps text in proportion to the rest of the
            // enlarged bitmap.
            var chartFont1 = new Font(reportSettings.Chart1.FontFamily, reportSettings.Chart1.Size * bitmapFactor, reportSettings.Chart1.Style);
            var chartFontColor1 = reportSettings.Chart1.ForeColor;

            var chart = new Infragistics.Win.UltraWinChart.UltraChart();

            chart.Border.Thickness = 0;
            // A stacked column chart puts the second table column on top of the first. The top of
            // each column therefore reaches the running total of values2.
            chart.ChartType = Infragistics.UltraChart.Shared.Styles.ChartType.StackColumnChart;

            chart.Axis.BackColor = System.Drawing.Color.FromArgb(255, 248, 220);
            chart.Axis.X.Labels.Font = chartFont1;
            chart.Axis.X.Labels.FontColor = chartFontColor1;
            chart.Axis.X.Labels.HorizontalAlign = StringAlignment.Near;
            chart.Axis.X.Labels.ItemFormatString = "<ITEM_LABEL>";
            chart.Axis.X.Labels.Layout.Behavior = AxisLabelLayoutBehaviors.Auto;
            chart.Axis.X.Labels.Orientation = Infragistics.UltraChart.Shared.Styles.TextOrientation.Horizontal;
            chart.Axis.X.Labels.SeriesLabels.Font = chartFont1;
            chart.Axis.X.Labels.SeriesLabels.FontColor = chartFontColor1;
            chart.Axis.X.Labels.SeriesLabels.FormatString = "";
            chart.Axis.X.Labels.SeriesLabels.HorizontalAlign = StringAlignment.Near;
            chart.Axis.X.Labels.SeriesLabels.Layout.Behavior = AxisLabelLayoutBehaviors.Auto;
            chart.Axis.X.Labels.SeriesLabels.Orientation = Infragistics.UltraChart.Shared.Styles.TextOrientation.Horizontal;
            chart.Axis.X.Labels.SeriesLabels.VerticalAlign = StringAlignment.Center;
            chart.Axis.X.Labels.VerticalAlign = StringAlignment.Center;
            // The int cast truncates, so the line stays 1 pixel for factors from 1 up to below 2.
            // Below 96 dpi the factor is under 1 and the thickness becomes 0.
            chart.Axis.X.LineThickness = (int)(1 * bitmapFactor);
            chart.Axis.X.MajorGridLines.AlphaLevel = ((byte)(255));
            chart.Axis.X.MajorGridLines.Color = System.Drawing.Color.Gainsboro;
            chart.Axis.X.MajorGridLines.DrawStyle = Infragistics.UltraChart.Shared.Styles.LineDrawStyle.Solid;
            chart.Axis.X.MajorGridLines.Visible = true;
            chart.Axis.X.MinorGridLines.AlphaLevel = ((byte)(255));
            chart.Axis.X.MinorGridLines.Color = System.Drawing.Color.LightGray;
            chart.Axis.X.MinorGridLines.DrawStyle = Infragistics.UltraChart.Shared.Styles.LineDrawStyle.Solid;
            chart.Axis.X.MinorGridLines.Visible = true;
            chart.Axis.X.TickmarkStyle = Infragistics.UltraChart.Shared.Styles.AxisTickStyle.Smart;
            chart.Axis.X.Visible = true;
            // Axis extent scales with the bitmap, for example 50 * 1.5625 gives 78 pixels at 150
            // dpi.
            chart.Axis.X.Extent = (int)(50 * bitmapFactor);
            chart.Axis.X2.Labels.Font = chartFont1;
            chart.Axis.X2.Labels.FontColor = chartFontColor1;
            chart.Axis.X2.Labels.HorizontalAlign = StringAlignment.Far;
            chart.Axis.X2.Labels.ItemFormatString = "<ITEM_LABEL>";
            chart.Axis.X2.Labels.Layout.Behavior = AxisLabelLayoutBehaviors.Auto;
            chart.Axis.X2.Labels.Orientation = Infragistics.UltraChart.Shared.Styles.TextOrientation.Horizontal;
            chart.Axis.X2.Labels.SeriesLabels.Font = chartFont1;
            chart.Axis.X2.Labels.SeriesLabels.FontColor = chartFontColor1;
            chart.Axis.X2.Labels.SeriesLabels.FormatString = "";
            chart.Axis.X2.Labels.SeriesLabels.HorizontalAlign = StringAlignment.Far;
            chart.Axis.X2.Labels.SeriesLabels.Layout.Behavior = AxisLabelLayoutBehaviors.Auto;
            chart.Axis.X2.Labels.SeriesLabels.Orientation = Infragistics.UltraChart.Shared.Styles.TextOrientation.Horizontal;
            chart.Axis.X2.Labels.SeriesLabels.VerticalAlign = StringAlignment.Center;
            chart.Axis.X2.Labels.VerticalAlign = StringAlignment.Center;
            // Only the primary X and Y axes are shown. X2, Y2, Z and Z2 are still styled, but
            // their labels and axes are switched off.
            chart.Axis.X2.Labels.Visible = false;
            chart.Axis.X2.LineThickness = (int)(1 * bitmapFactor);
            chart.Axis.X2.MajorGridLines.AlphaLevel = ((byte)(255));
            chart.Axis.X2.MajorGridLines.Color = Color.Gainsboro;
            chart.Axis.X2.MajorGridLines.DrawStyle = Infragistics.UltraChart.Shared.Styles.LineDrawStyle.Solid;
            chart.Axis.X2.MajorGridLines.Visible = true;
            chart.Axis.X2.MinorGridLines.AlphaLevel = ((byte)(255));
            chart.Axis.X2.MinorGridLines.Color = Color.LightGray;
            chart.Axis.X2.MinorGridLines.DrawStyle = Infragistics.UltraChart.Shared.Styles.LineDrawStyle.Solid;
            chart.Axis.X2.MinorGridLines.Visible = false;
            chart.Axis.X2.TickmarkStyle = Infragistics.UltraChart.Shared.Styles.AxisTickStyle.Smart;
            chart.Axis.X2.Visible = false;
            chart.Axis.Y.Labels.Font = chartFont1;
            chart.Axis.Y.Labels.FontColor = chartFontColor1;
            chart.Axis.Y.Labels.HorizontalAlign = StringAlignment.Far;
            // Y labels print the data value with up to two decimals and no trailing zeros, so 12.5
            // shows as 12.5 and 40 shows as 40.
            chart.Axis.Y.Labels.ItemFormatString = "<DATA_VALUE:0.##>";
            chart.Axis.Y.Labels.Layout.Behavior = AxisLabelLayoutBehaviors.Auto;
            chart.Axis.Y.Labels.Orientation = Infragistics.UltraChart.Shared.Styles.TextOrientation.VerticalLeftFacing;
            chart.Axis.Y.Labels.SeriesLabels.Font = chartFont1;
            chart.Axis.Y.Labels.SeriesLabels.FontColor = chartFontColor1;
            chart.Axis.Y.Labels.SeriesLabels.FormatString = "";
            chart.Axis.Y.Labels.SeriesLabels.HorizontalAlign = StringAlignment.Far;
            chart.Axis.Y.Labels.SeriesLabels.Layout.Behavior = AxisLabelLayoutBehaviors.Auto;
            chart.Axis.Y.Labels.SeriesLabels.Orientation = Infragistics.UltraChart.Shared.Styles.TextOrientation.VerticalLeftFacing;
            chart.Axis.Y.Labels.SeriesLabels.VerticalAlign = StringAlignment.Center;
            chart.Axis.Y.Labels.VerticalAlign = StringAlignment.Center;
            chart.Axis.Y.LineThickness = (int)(1 * bitmapFactor);
            chart.Axis.Y.MajorGridLines.AlphaLevel = ((byte)(255));
            chart.Axis.Y.MajorGridLines.Color = Color.Gainsboro;
            chart.Axis.Y.MajorGridLines.DrawStyle = Infragistics.UltraChart.Shared.Styles.LineDrawStyle.Solid;
            chart.Axis.Y.MajorGridLines.Visible = true;
            chart.Axis.Y.MinorGridLines.AlphaLevel = ((byte)(255));
            chart.Axis.Y.MinorGridLines.Color = Color.LightGray;
            chart.Axis.Y.MinorGridLines.DrawStyle = Infragistics.UltraChart.Shared.Styles.LineDrawStyle.Solid;
            chart.Axis.Y.MinorGridLines.Visible = false;
            chart.Axis.Y.TickmarkInterval = 50D;
            chart.Axis.Y.TickmarkStyle = Infragistics.UltraChart.Shared.Styles.AxisTickStyle.Smart;
            chart.Axis.Y.Visible = true;
            chart.Axis.Y.Extent = (int)(50 * bitmapFactor);
            chart.Axis.Y2.Labels.Font = chartFont1;
            chart.Axis.Y2.Labels.FontColor = chartFontColor1;
            chart.Axis.Y2.Labels.HorizontalAlign = StringAlignment.Near;
            chart.Axis.Y2.Labels.ItemFormatString = "<DATA_VALUE:00.##>";
            chart.Axis.Y2.Labels.Layout.Behavior = AxisLabelLayoutBehaviors.Auto;
            chart.Axis.Y2.Labels.Orientation = Infragistics.UltraChart.Shared.Styles.TextOrientation.VerticalLeftFacing;
            chart.Axis.Y2.Labels.SeriesLabels.Font = chartFont1;
            chart.Axis.Y2.Labels.SeriesLabels.FontColor = chartFontColor1;
            chart.Axis.Y2.Labels.SeriesLabels.FormatString = "";
            chart.Axis.Y2.Labels.SeriesLabels.HorizontalAlign = StringAlignment.Near;
            chart.Axis.Y2.Labels.SeriesLabels.Layout.Behavior = AxisLabelLayoutBehaviors.Auto;
            chart.Axis.Y2.Labels.SeriesLabels.Orientation = Infragistics.UltraChart.Shared.Styles.TextOrientation.VerticalLeftFacing;
            chart.Axis.Y2.Labels.SeriesLabels.VerticalAlign = StringAlignment.Center;
            chart.Axis.Y2.Labels.VerticalAlign = StringAlignment.Center;
            chart.Axis.Y2.Labels.Visible = false;
            chart.Axis.Y2.LineThickness = (int)(1 * bitmapFactor);
            chart.Axis.Y2.MajorGridLines.AlphaLevel = ((byte)(255));
            chart.Axis.Y2.MajorGridLines.Color = Color.Gainsboro;
            chart.Axis.Y2.MajorGridLines.DrawStyle = Infragistics.UltraChart.Shared.Styles.LineDrawStyle.Solid;
            chart.Axis.Y2.MajorGridLines.Visible = true;
            chart.Axis.Y2.MinorGridLines.AlphaLevel = ((byte)(255));
            chart.Axis.Y2.MinorGridLines.Color = Color.LightGray;
            chart.Axis.Y2.MinorGridLines.DrawStyle = Infragistics.UltraChart.Shared.Styles.LineDrawStyle.Solid;
            chart.Axis.Y2.MinorGridLines.Visible = false;
            chart.Axis.Y2.TickmarkInterval = 50D;
            chart.Axis.Y2.TickmarkStyle = Infragistics.UltraChart.Shared.Styles.AxisTickStyle.Smart;
            chart.Axis.Y2.Visible = false;
            chart.Axis.Z.Labels.Font = chartFont1;
            chart.Axis.Z.Labels.FontColor = chartFontColor1;
            chart.Axis.Z.Labels.HorizontalAlign = StringAlignment.Near;
            chart.Axis.Z.Labels.ItemFormatString = "<ITEM_LABEL>";
            chart.Axis.Z.Labels.Layout.Behavior = AxisLabelLayoutBehaviors.Auto;
            chart.Axis.Z.Labels.Orientation = Infragistics.UltraChart.Shared.Styles.TextOrientation.VerticalLeftFacing;
            chart.Axis.Z.Labels.SeriesLabels.Font = chartFont1;
            chart.Axis.Z.Labels.SeriesLabels.FontColor = chartFontColor1;
            chart.Axis.Z.Labels.SeriesLabels.HorizontalAlign = StringAlignment.Near;
            chart.Axis.Z.Labels.SeriesLabels.Layout.Behavior = AxisLabelLayoutBehaviors.Auto;
            chart.Axis.Z.Labels.SeriesLabels.Orientation = Infragistics.UltraChart.Shared.Styles.TextOrientation.VerticalLeftFacing;
            chart.Axis.Z.Labels.SeriesLabels.VerticalAlign = StringAlignment.Center;
            chart.Axis.Z.Labels.VerticalAlign = StringAlignment.Center;
            chart.Axis.Z.Labels.Visible = false;
            chart.Axis.Z.LineThickness = (int)(1 * bitmapFactor);
            chart.Axis.Z.MajorGridLines.AlphaLevel = ((byte)(255));
            chart.Axis.Z.MajorGridLines.Color = Color.Gainsboro;
            chart.Axis.Z.MajorGridLines.DrawStyle = Infragistics.UltraChart.Shared.Styles.LineDrawStyle.Solid;
            chart.Axis.Z.MajorGridLines.Visible = true;
            chart.Axis.Z.MinorGridLines.AlphaLevel = ((byte)(255));
            chart.Axis.Z.MinorGridLines.Color = Color.LightGray;
            chart.Axis.Z.MinorGridLines.DrawStyle = Infragistics.UltraChart.Shared.Styles.LineDrawStyle.Solid;
            chart.Axis.Z.MinorGridLines.Visible = false;
            chart.Axis.Z.TickmarkStyle = Infragistics.UltraChart.Shared.Styles.AxisTickStyle.Smart;
            chart.Axis.Z.Visible = false;
            chart.Axis.Z2.Labels.Font = chartFont1;
            chart.Axis.Z2.Labels.FontColor = chartFontColor1;
            chart.Axis.Z2.Labels.HorizontalAlign = StringAlignment.Near;
            chart.Axis.Z2.Labels.ItemFormatString = "<ITEM_LABEL>";
            chart.Axis.Z2.Labels.Layout.Behavior = AxisLabelLayoutBehaviors.Auto;
            chart.Axis.Z2.Labels.Orientation = Infragistics.UltraChart.Shared.Styles.TextOrientation.VerticalLeftFacing;
            chart.Axis.Z2.Labels.SeriesLabels.Font = chartFont1;
            chart.Axis.Z2.Labels.SeriesLabels.FontColor = chartFontColor1;
            chart.Axis.Z2.Labels.SeriesLabels.HorizontalAlign = StringAlignment.Near;
            chart.Axis.Z2.Labels.SeriesLabels.Layout.Behavior = AxisLabelLayoutBehaviors.Auto;
            chart.Axis.Z2.Labels.SeriesLabels.Orientation = Infragistics.UltraChart.Shared.Styles.TextOrientation.VerticalLeftFacing;
            chart.Axis.Z2.Labels.SeriesLabels.VerticalAlign = StringAlignment.Center;
            chart.Axis.Z2.Labels.VerticalAlign = StringAlignment.Center;
            chart.Axis.Z2.Labels.Visible = false;
            chart.Axis.Z2.LineThickness = (int)(1 * bitmapFactor);
            chart.Axis.Z2.MajorGridLines.AlphaLevel = ((byte)(255));
            chart.Axis.Z2.MajorGridLines.Color = Color.Gainsboro;
            chart.Axis.Z2.MajorGridLines.DrawStyle = Infragistics.UltraChart.Shared.Styles.LineDrawStyle.Solid;
            chart.Axis.Z2.MajorGridLines.Visible = true;
            chart.Axis.Z2.MinorGridLines.AlphaLevel = ((byte)(255));
            chart.Axis.Z2.MinorGridLines.Color = Color.LightGray;
            chart.Axis.Z2.MinorGridLines.DrawStyle = Infragistics.UltraChart.Shared.Styles.LineDrawStyle.Solid;
            chart.Axis.Z2.MinorGridLines.Visible = false;
            chart.Axis.Z2.TickmarkStyle = Infragistics.UltraChart.Shared.Styles.AxisTickStyle.Smart;
            chart.Axis.Z2.Visible = false;
            chart.BackgroundImageLayout = ImageLayout.Center;
            // Transposes how the table's rows and columns are read by the chart. Changing the
            // table layout below without this setting would change which values form series and
            // which form categories.
            chart.Data.SwapRowsAndColumns = true;
            chart.Dock = DockStyle.Fill;
            // The second font is used for the legend and the title. It is scaled like the first so
            // both stay in proportion at the chosen resolution.
            var chartFont2 = new Font(reportSettings.Chart2.FontFamily, reportSettings.Chart2.Size * bitmapFactor, reportSettings.Chart2.Style);
            var chartFontColor2 = reportSettings.Chart2.ForeColor;
            chart.Legend.Location = Infragistics.UltraChart.Shared.Styles.LegendLocation.Top;
            chart.Legend.SpanPercentage = 12;
            chart.Legend.BorderThickness = 0;
            chart.Legend.Visible = true;
            chart.Legend.Font = chartFont2;
            chart.Legend.FontColor = chartFontColor2;
            chart.Legend.BackgroundColor = reportSettings.ChartLegendBackground;
            chart.Legend.BorderColor = reportSettings.ChartLegendBorder;
            chart.Location = new System.Drawing.Point(0, 0);
            chart.Name = "ultraChart1";
            // The control is one pixel smaller in each direction than the bitmap it is later drawn
            // into.
            chart.Size = new System.Drawing.Size(size.Width-1, size.Height-1);
            chart.TitleTop.Text = titleText;
            chart.TitleTop.Font = chartFont2;
            chart.TitleTop.FontColor = chartFontColor2;
            // Scales whatever title extent the chart already has by the resolution factor, so
            // title space keeps its proportion to the larger fonts.
            chart.TitleTop.Extent = (int)(chart.TitleTop.Extent * bitmapFactor);
            chart.ColorModel.ModelStyle = Infragistics.UltraChart.Shared.Styles.ColorModels.CustomLinear;
            // The custom palette has two colours, matching the two numeric series. ChartColor2 is
            // listed first.
            chart.ColorModel.CustomPalette = new Color[] { reportSettings.ChartColor2, reportSettings.ChartColor1 };
            chart.ColorModel.AlphaLevel = 255;

            // The first column holds the category label taken from the string table, and the two
            // numeric columns are named after the series descriptions. DataTable column names must
            // be unique, so equal descriptions, or a description equal to that label, make
            // Columns.Add throw.
            DataTable table = new DataTable();
            table.Columns.Add(GuiManager.StringTable.Get("Huff_Report_Distance"), typeof(string));
            table.Columns.Add(description1, typeof(double));
            table.Columns.Add(description2, typeof(double));
            // One row per accumulated value. The second numeric column stores values2 minus
            // values1, so stacking restores the values2 total. With running totals values1 {1, 3}
            // and values2 {2, 5}, the rows are (1, 1) and (3, 2), giving stacks of height 2 and 5.
            for (int j = 0; j < values1.Length; j++)
            {
                // Only every fifth row gets its x label (indices 0, 5, 10, …). The rest get an
                // empty string to keep the category axis readable. This is also why xvalues is
                // only read at those indices.
                if (j % 5 == 0)
                    table.Rows.Add(xvalues[j], values1[j], values2[j]-values1[j]);
                else
                    table.Rows.Add(string.Empty, values1[j], values2[j] - values1[j]);
            }

            // The data source must be assigned before DataBind, and both must happen before
            // DrawToBitmap, or the chart renders without data.
            chart.DataSource = table;
            chart.DataBind();
            // The bitmap matches the computed pixel size and lives only for this block. It is
            // disposed as soon as AddBitmap returns.
            using (var image = new Bitmap(size.Width, size.Height))
            {
                var chartRect = new Rectangle(0, 0, size.Width, size.Height);
                // Renders the chart control into the bitmap without the control ever being placed
                // on a visible form.
                chart.DrawToBitmap(image, chartRect);
                report.AddBitmap(image);
            }
            (chart as IDisposable).Dispose();
            // The fonts are disposed only after drawing and after the chart is disposed, because
            // the chart's axes, legend and title reference them until then.
            chartFont1.Dispose();
            chartFont2.Dispose();

            // free memory
            table = null;
            // Forces a full, blocking garbage collection on the calling thread every time a chart
            // is produced.
            GC.Collect();
        }
    }
}
