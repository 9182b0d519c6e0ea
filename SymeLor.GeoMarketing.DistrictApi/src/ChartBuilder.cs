/*
 * Builds preconfigured Infragistics UltraChart WinForms controls for three layouts: a radar chart,
 * a column chart, and a composite chart that lays a column layer and a line layer over the same
 * space. Each static method creates a new control, sets its axes, grid lines, legend, border,
 * tooltip and color model, and returns it with no data bound, so the caller must supply data and
 * place the control. The methods share no fields or state, so they can be called in any order and
 * each returned chart is independent of the others. The value scale always comes from the caller:
 * 0 to max for the radar and column charts, and a band centred on 100 and derived from interval
 * for the composite chart.
 */
using System;
using System.Collections.Generic;
using Infragistics.Win.UltraWinChart;
using Infragistics.UltraChart.Shared.Styles;
using System.Drawing;
using Infragistics.UltraChart.Resources.Appearance;
using Infragistics.UltraChart.Core.Primitives;
using Infragistics.UltraChart.Core.Layers;
using Infragistics.UltraChart.Resources;
using Infragistics.UltraChart.Data.Series;
using Infragistics.UltraChart.Core.Util;

namespace SymeLor.GeoMarketing.DistrictApi
{
    /// <summary>
    /// Holds only static factory methods and no fields, so nothing is kept between calls and no
    /// instance is ever needed.
    /// </summary>
    class ChartBuilder
    {
        /// <summary>
        /// Creates a radar chart
        /// </summary>
        /// <param name="max">maximum of the value axis</param>
        /// <param name="fore">front color</param>
        /// <param name="back">back color</param>
        /// <returns>radar chart</returns>
        public static UltraChart GetRadarChart(double max, Color fore, Color back)
        {
            // A new control is created on every call, and the caller owns it along with the Font
            // and appearance objects attached to it below.
            UltraChart ultraChart1 = new UltraChart();
           
            // The radar settings go on a separate appearance object that is attached to the chart
            // through the RadarChart property near the end, so every value set here must come
            // before that assignment.
            RadarChartAppearance radarChartAppearance = new RadarChartAppearance();

            // ColorFill fills the area of each series polygon, while LineThickness and
            // SplineTension shape the outline drawn around it.
            radarChartAppearance.ColorFill = true;
            radarChartAppearance.LineThickness = 3;
            radarChartAppearance.MidPointAnchors = false;
            radarChartAppearance.SplineTension = 0f;
            radarChartAppearance.SpacingAroundChart = 30;

            // Selecting the radar type first means the Axis.Y settings that follow configure the
            // value scale of the radar.
            ultraChart1.ChartType = ChartType.RadarChart;

            ultraChart1.Axis.Y.Labels.Flip = false;
            ultraChart1.Axis.Y.Labels.HorizontalAlign = System.Drawing.StringAlignment.Near;
            // The item format holds only a single space and no value token, so the value labels
            // print no numbers while the grid lines stay visible.
            ultraChart1.Axis.Y.Labels.ItemFormatString = @" ";
            ultraChart1.Axis.Y.Labels.Orientation = Infragistics.UltraChart.Shared.Styles.TextOrientation.Horizontal;
            ultraChart1.Axis.Y.Labels.OrientationAngle = 0;
            ultraChart1.Axis.Y.Labels.SeriesLabels.Flip = false;
            ultraChart1.Axis.Y.Labels.SeriesLabels.FormatString = "";
            ultraChart1.Axis.Y.Labels.SeriesLabels.HorizontalAlign = StringAlignment.Near;
            ultraChart1.Axis.Y.Labels.SeriesLabels.Orientation = TextOrientation.Horizontal;
            ultraChart1.Axis.Y.Labels.SeriesLabels.OrientationAngle = 0;
            ultraChart1.Axis.Y.Labels.SeriesLabels.VerticalAlign = StringAlignment.Center;
            ultraChart1.Axis.Y.Labels.VerticalAlign = StringAlignment.Center;
            // An AlphaLevel of 255 draws the major grid lines fully opaque; the minor grid lines
            // get the same styling but stay hidden.
            ultraChart1.Axis.Y.MajorGridLines.AlphaLevel = ((byte)(255));
            ultraChart1.Axis.Y.MajorGridLines.Color = Color.Gainsboro;
            ultraChart1.Axis.Y.MajorGridLines.DrawStyle = LineDrawStyle.Dot;
            ultraChart1.Axis.Y.MajorGridLines.Thickness = 1;
            ultraChart1.Axis.Y.MajorGridLines.Visible = true;
            ultraChart1.Axis.Y.MinorGridLines.AlphaLevel = ((byte)(255));
            ultraChart1.Axis.Y.MinorGridLines.Color = Color.LightGray;
            ultraChart1.Axis.Y.MinorGridLines.DrawStyle = LineDrawStyle.Dot;
            ultraChart1.Axis.Y.MinorGridLines.Thickness = 1;
            ultraChart1.Axis.Y.MinorGridLines.Visible = false;
            ultraChart1.Axis.Y.ScrollScale.Height = 10;
            ultraChart1.Axis.Y.ScrollScale.Visible = false;
            ultraChart1.Axis.Y.ScrollScale.Width = 15;
            ultraChart1.Axis.Y.TickmarkInterval = 0d;
            ultraChart1.Axis.Y.Visible = true;
            // A custom range fixes the scale at 0 to max rather than fitting it to the data, so
            // charts built with the same max can be compared directly; for example, with max 10 a
            // value of 5 sits halfway along the axis.
            ultraChart1.Axis.Y.RangeType = AxisRangeType.Custom;
            ultraChart1.Axis.Y.RangeMin = 0;
            ultraChart1.Axis.Y.RangeMax = max;
            ultraChart1.Border.Color = System.Drawing.Color.White;
            ultraChart1.Border.CornerRadius = 0;
            ultraChart1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            // EmptyStyle sets how missing data points are drawn: dashed lines with no anchors at
            // either end.
            ultraChart1.Data.EmptyStyle.LineStyle.DrawStyle = LineDrawStyle.Dash;
            ultraChart1.Data.EmptyStyle.LineStyle.EndStyle = LineCapStyle.NoAnchor;
            ultraChart1.Data.EmptyStyle.LineStyle.MidPointAnchors = false;
            ultraChart1.Data.EmptyStyle.LineStyle.StartStyle = LineCapStyle.NoAnchor;
            ultraChart1.ForeColor = System.Drawing.SystemColors.ControlText;
            // The legend sits at the bottom and takes 15 percent of the chart; zero margins and a
            // transparent background and border keep it from framing itself.
            ultraChart1.Legend.Location = LegendLocation.Bottom;
            ultraChart1.Legend.Visible = true;
            ultraChart1.Legend.SpanPercentage = 15;
            ultraChart1.Legend.Margins.Top = 0;
            ultraChart1.Legend.Margins.Bottom = 0;
            ultraChart1.Legend.Margins.Left = 0;
            ultraChart1.Legend.Margins.Right = 0;
            ultraChart1.Legend.BackgroundColor = Color.Transparent;
            ultraChart1.Legend.BorderColor = Color.Transparent;
            // Location, Name, Size and TabIndex are form-layout values, and a caller that docks or
            // moves the control overrides them; every chart from this method has the same Name.
            ultraChart1.Location = new System.Drawing.Point(39, 13);
            ultraChart1.Name = "ultraChart1";
            ultraChart1.Size = new System.Drawing.Size(408, 300);
            ultraChart1.TabIndex = 3;
            // A new Font object is created for every chart, so each control holds its own.
            ultraChart1.Tooltips.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F);
            ultraChart1.Tooltips.UseControl = false;
            ultraChart1.RadarChart = radarChartAppearance;

            // The palette lists back before fore, and the CustomLinear model draws its colors from
            // this palette, so swapping the two arguments changes which color each series gets.
            ultraChart1.ColorModel.CustomPalette = new Color[] { back, fore};
            ultraChart1.ColorModel.ModelStyle = ColorModels.CustomLinear;

            // The control is returned without data; the caller must bind series before anything is
            // plotted.
            return ultraChart1;
        }

        /// <summary>
        /// Builds a column chart with a fixed 0 to max value scale and a two-color palette ordered
        /// back, fore, following the same pattern as the radar method but adding separate X and X2
        /// axis settings.
        /// </summary>
        static public UltraChart GetOwnerColumnChart(double max, Color fore, Color back)
        {
            UltraChart ultraChart1 = new UltraChart();
            // Extent 11 reserves a narrow band under the plot for the item labels, and these
            // labels are rotated to face left.
            ultraChart1.Axis.X.Extent = 11;
            ultraChart1.Axis.X.Labels.Flip = false;
            ultraChart1.Axis.X.Labels.HorizontalAlign = StringAlignment.Near;
            ultraChart1.Axis.X.Labels.ItemFormatString = "";
            ultraChart1.Axis.X.Labels.Orientation = TextOrientation.VerticalLeftFacing;
            ultraChart1.Axis.X.Labels.OrientationAngle = 0;
            ultraChart1.Axis.X.Labels.SeriesLabels.Flip = false;
            ultraChart1.Axis.X.Labels.SeriesLabels.HorizontalAlign = StringAlignment.Center;
            ultraChart1.Axis.X.Labels.SeriesLabels.Orientation = TextOrientation.Horizontal;
            ultraChart1.Axis.X.Labels.SeriesLabels.OrientationAngle = 0;
            ultraChart1.Axis.X.Labels.SeriesLabels.VerticalAlign = StringAlignment.Center;
            ultraChart1.Axis.X.Labels.VerticalAlign = StringAlignment.Center;
            ultraChart1.Axis.X.MajorGridLines.AlphaLevel = ((byte)(255));
            ultraChart1.Axis.X.MajorGridLines.Color = System.Drawing.Color.Gainsboro;
            ultraChart1.Axis.X.MajorGridLines.DrawStyle = LineDrawStyle.Dot;
            ultraChart1.Axis.X.MajorGridLines.Thickness = 1;
            ultraChart1.Axis.X.MajorGridLines.Visible = true;
            ultraChart1.Axis.X.MinorGridLines.AlphaLevel = ((byte)(255));
            ultraChart1.Axis.X.MinorGridLines.Color = System.Drawing.Color.LightGray;
            ultraChart1.Axis.X.MinorGridLines.DrawStyle = LineDrawStyle.Dot;
            ultraChart1.Axis.X.MinorGridLines.Thickness = 1;
            ultraChart1.Axis.X.MinorGridLines.Visible = false;
            ultraChart1.Axis.X.ScrollScale.Height = 10;
            ultraChart1.Axis.X.ScrollScale.Visible = false;
            ultraChart1.Axis.X.ScrollScale.Width = 15;
            ultraChart1.Axis.X.TickmarkInterval = 0d;
            ultraChart1.Axis.X.Visible = true;
            // The secondary X axis is styled like the primary one but its Visible flag is false,
            // so only the primary X axis is drawn.
            ultraChart1.Axis.X2.Labels.Flip = false;
            ultraChart1.Axis.X2.Labels.HorizontalAlign = StringAlignment.Far;
            ultraChart1.Axis.X2.Labels.ItemFormatString = "<ITEM_LABEL>";
            ultraChart1.Axis.X2.Labels.Orientation = TextOrientation.VerticalLeftFacing;
            ultraChart1.Axis.X2.Labels.OrientationAngle = 0;
            ultraChart1.Axis.X2.Labels.SeriesLabels.Flip = false;
            ultraChart1.Axis.X2.Labels.SeriesLabels.HorizontalAlign = StringAlignment.Far;
            ultraChart1.Axis.X2.Labels.SeriesLabels.Orientation = TextOrientation.Horizontal;
            ultraChart1.Axis.X2.Labels.SeriesLabels.OrientationAngle = 0;
            ultraChart1.Axis.X2.Labels.SeriesLabels.VerticalAlign = StringAlignment.Center;
            ultraChart1.Axis.X2.Labels.VerticalAlign = StringAlignment.Center;
            ultraChart1.Axis.X2.MajorGridLines.AlphaLevel = ((byte)(255));
            ultraChart1.Axis.X2.MajorGridLines.Color = System.Drawing.Color.Gainsboro;
            ultraChart1.Axis.X2.MajorGridLines.DrawStyle = LineDrawStyle.Dot;
            ultraChart1.Axis.X2.MajorGridLines.Thickness = 1;
            ultraChart1.Axis.X2.MajorGridLines.Visible = true;
            ultraChart1.Axis.X2.MinorGridLines.AlphaLevel = ((byte)(255));
            ultraChart1.Axis.X2.MinorGridLines.Color = System.Drawing.Color.LightGray;
            ultraChart1.Axis.X2.MinorGridLines.DrawStyle = LineDrawStyle.Dot;
            ultraChart1.Axis.X2.MinorGridLines.Thickness = 1;
            ultraChart1.Axis.X2.MinorGridLines.Visible = false;
            ultraChart1.Axis.X2.ScrollScale.Height = 10;
            ultraChart1.Axis.X2.ScrollScale.Visible = false;
            ultraChart1.Axis.X2.ScrollScale.Width = 15;
            ultraChart1.Axis.X2.TickmarkInterval = 0d;
            ultraChart1.Axis.X2.Visible = false;
            // An extent of 0 reserves no space beside the value axis, which suits value labels
            // that carry an empty format.
            ultraChart1.Axis.Y.Extent = 0;
            ultraChart1.Axis.Y.Labels.Flip = false;
            ultraChart1.Axis.Y.Labels.HorizontalAlign = StringAlignment.Far;
            ultraChart1.Axis.Y.Labels.ItemFormatString = "";
            ultraChart1.Axis.Y.Labels.Orientation = TextOrientation.Horizontal;            
            ultraChart1.Axis.Y.Labels.OrientationAngle = 0;
            ultraChart1.Axis.Y.Labels.SeriesLabels.Flip = false;
            ultraChart1.Axis.Y.Labels.SeriesLabels.FormatString = "";
            ultraChart1.Axis.Y.Labels.SeriesLabels.HorizontalAlign = StringAlignment.Center;
            // Series labels on the value axis are turned vertical to face left, while the item
            // labels stay horizontal.
            ultraChart1.Axis.Y.Labels.SeriesLabels.Orientation = TextOrientation.VerticalLeftFacing;
            ultraChart1.Axis.Y.Labels.SeriesLabels.OrientationAngle = 0;
            ultraChart1.Axis.Y.Labels.SeriesLabels.VerticalAlign = StringAlignment.Center;
            ultraChart1.Axis.Y.Labels.VerticalAlign = StringAlignment.Center;
            ultraChart1.Axis.Y.MajorGridLines.AlphaLevel = ((byte)(255));
            ultraChart1.Axis.Y.MajorGridLines.Color = System.Drawing.Color.Gainsboro;
            ultraChart1.Axis.Y.MajorGridLines.DrawStyle = LineDrawStyle.Dot;
            ultraChart1.Axis.Y.MajorGridLines.Thickness = 1;
            ultraChart1.Axis.Y.MajorGridLines.Visible = true;
            ultraChart1.Axis.Y.MinorGridLines.AlphaLevel = ((byte)(255));
            ultraChart1.Axis.Y.MinorGridLines.Color = System.Drawing.Color.LightGray;
            ultraChart1.Axis.Y.MinorGridLines.DrawStyle = LineDrawStyle.Dot;
            ultraChart1.Axis.Y.MinorGridLines.Thickness = 1;
            ultraChart1.Axis.Y.MinorGridLines.Visible = false;
            ultraChart1.Axis.Y.ScrollScale.Height = 10;
            ultraChart1.Axis.Y.ScrollScale.Visible = false;
            ultraChart1.Axis.Y.ScrollScale.Width = 15;
            ultraChart1.Axis.Y.TickmarkInterval = 0d;
            ultraChart1.Axis.Y.Visible = true;
            // The custom range pins the scale from 0 to max; for example, with max 200 a column
            // with value 50 reaches a quarter of the plot height.
            ultraChart1.Axis.Y.RangeType = AxisRangeType.Custom;
            ultraChart1.Axis.Y.RangeMin = 0;
            ultraChart1.Axis.Y.RangeMax = max;
            ultraChart1.Border.Color = System.Drawing.Color.White;
            ultraChart1.Border.CornerRadius = 0;
            ultraChart1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            // ModelStyle is set here and again after the palette, with the same value both times,
            // so the later assignment is the one that stays in effect.
            ultraChart1.ColorModel.ModelStyle = ColorModels.CustomLinear;
            ultraChart1.Data.EmptyStyle.LineStyle.DrawStyle = LineDrawStyle.Dash;
            ultraChart1.Data.EmptyStyle.LineStyle.EndStyle = LineCapStyle.NoAnchor;
            ultraChart1.Data.EmptyStyle.LineStyle.MidPointAnchors = false;
            ultraChart1.Data.EmptyStyle.LineStyle.StartStyle = LineCapStyle.NoAnchor;
            ultraChart1.ForeColor = System.Drawing.SystemColors.ControlText;
            ultraChart1.Legend.Location = LegendLocation.Bottom;
            ultraChart1.Legend.Visible = true;
            ultraChart1.Legend.SpanPercentage = 15;
            ultraChart1.Legend.Margins.Top = 0;
            ultraChart1.Legend.Margins.Bottom = 0;
            ultraChart1.Legend.Margins.Left = 0;
            ultraChart1.Legend.Margins.Right = 0;
            ultraChart1.Legend.BackgroundColor = Color.Transparent; 
            ultraChart1.Legend.BorderColor = Color.Transparent;
            // This chart is placed at the origin and is larger than the radar chart; callers that
            // need another position or size set it after creation.
            ultraChart1.Location = new System.Drawing.Point(0, 0);
            ultraChart1.Name = "ultraChart1";
            ultraChart1.Size = new System.Drawing.Size(479, 351);
            ultraChart1.TabIndex = 3;
            ultraChart1.Tooltips.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F);
            // With no tooltip control assigned and UseControl false, no separate tooltip control
            // is attached to the chart.
            ultraChart1.Tooltips.TooltipControl = null;
            ultraChart1.Tooltips.UseControl = false;
            // As in the radar chart, the palette order back, fore decides which color the columns
            // get.
            ultraChart1.ColorModel.CustomPalette = new Color[] { back, fore };
            ultraChart1.ColorModel.ModelStyle = ColorModels.CustomLinear;
            // SeriesSpacing 1 sets the gap between groups of columns for different series.
            ultraChart1.ColumnChart.SeriesSpacing = 1;
            
            
            return ultraChart1;
        }

        /// <summary>
        /// Builds a composite chart from two chart areas with the same bounds: area1 holds a column
        /// layer and area2 holds a line layer. Both value axes take the range max(100 − interval,
        /// 0) to 100 + interval.
        /// </summary>
        public static UltraChart GetOverviewCompositChart(double max, double interval)
        {
            #region Axis 1 of chart area 1

            // The category axis of area1 uses string data, so each data item is placed by its
            // label and not by a numeric position.
            AxisItem item1_1 = new AxisItem();
            item1_1.DataType = AxisDataType.String;
            item1_1.Extent = 35;
            item1_1.Key = "axis1";
            item1_1.Labels.Flip = false;
            item1_1.Labels.HorizontalAlign = StringAlignment.Center;
            item1_1.Labels.ItemFormatString = "";
            item1_1.Labels.Orientation = TextOrientation.Horizontal;
            item1_1.Labels.OrientationAngle = 0;
            item1_1.Labels.SeriesLabels.Flip = false;
            item1_1.Labels.SeriesLabels.HorizontalAlign = StringAlignment.Center;
            item1_1.Labels.SeriesLabels.Orientation = TextOrientation.Horizontal;
            item1_1.Labels.SeriesLabels.OrientationAngle = 0;
            item1_1.Labels.SeriesLabels.VerticalAlign = StringAlignment.Center;
            item1_1.Labels.VerticalAlign = StringAlignment.Near;
            item1_1.MajorGridLines.AlphaLevel = ((byte)(255));
            item1_1.MajorGridLines.Color = System.Drawing.Color.Gainsboro;
            item1_1.MajorGridLines.DrawStyle = LineDrawStyle.Dot;
            item1_1.MajorGridLines.Thickness = 1;
            item1_1.MajorGridLines.Visible = true;
            item1_1.MinorGridLines.AlphaLevel = ((byte)(255));
            item1_1.MinorGridLines.Color = System.Drawing.Color.LightGray;
            item1_1.MinorGridLines.DrawStyle = LineDrawStyle.Dot;
            item1_1.MinorGridLines.Thickness = 1;
            item1_1.MinorGridLines.Visible = false;
            // OrientationType makes this the horizontal axis, and the Key "axis1" is the name the
            // chart layers use to find it.
            item1_1.OrientationType = AxisNumber.X_Axis;
            item1_1.ScrollScale.Height = 10;
            item1_1.ScrollScale.Visible = false;
            item1_1.ScrollScale.Width = 15;
            // GroupBySeries sorts the category labels into groups by series, which fits the column
            // layer that draws on this area.
            item1_1.SetLabelAxisType = SetLabelAxisType.GroupBySeries;
            item1_1.TickmarkInterval = 0d;
            item1_1.Margin.Far.Value = 5D;
            // These two lines override the Horizontal orientation and zero angle set earlier in
            // this block; switching to Custom orientation is what gives the -33 angle effect, so
            // the series labels slant.
            item1_1.Labels.SeriesLabels.OrientationAngle = -33;
            item1_1.Labels.SeriesLabels.Orientation = TextOrientation.Custom;
            
            #endregion

            #region Axis 2 of chart area 1

            // The value axis of area1 is numeric and carries the key "axis2", which the column
            // layer names as its Y axis.
            AxisItem item1_2 = new AxisItem();
            item1_2.DataType = AxisDataType.Numeric;
            item1_2.Extent = 30;
            item1_2.Key = "axis2";
            item1_2.Labels.Flip = false;
            item1_2.Labels.HorizontalAlign = StringAlignment.Near;
            item1_2.Labels.ItemFormatString = "";
            item1_2.Labels.Orientation = TextOrientation.Horizontal;
            item1_2.Labels.OrientationAngle = 0;
            item1_2.Labels.SeriesLabels.Flip = false;
            item1_2.Labels.SeriesLabels.HorizontalAlign = StringAlignment.Near;
            item1_2.Labels.SeriesLabels.Orientation = TextOrientation.Horizontal;
            item1_2.Labels.SeriesLabels.OrientationAngle = 0;
            item1_2.Labels.SeriesLabels.VerticalAlign = StringAlignment.Center;
            item1_2.Labels.VerticalAlign = StringAlignment.Center;
            item1_2.MajorGridLines.AlphaLevel = ((byte)(255));
            item1_2.MajorGridLines.Color = System.Drawing.Color.Gainsboro;
            item1_2.MajorGridLines.DrawStyle = LineDrawStyle.Dot;
            item1_2.MajorGridLines.Thickness = 1;
            item1_2.MajorGridLines.Visible = true;
            item1_2.MinorGridLines.AlphaLevel = ((byte)(255));
            item1_2.MinorGridLines.Color = System.Drawing.Color.LightGray;
            item1_2.MinorGridLines.DrawStyle = LineDrawStyle.Dot;
            item1_2.MinorGridLines.Thickness = 1;
            item1_2.MinorGridLines.Visible = false;
            item1_2.OrientationType = AxisNumber.Y_Axis;
            item1_2.ScrollScale.Height = 10;
            item1_2.ScrollScale.Visible = false;
            item1_2.ScrollScale.Width = 15;
            item1_2.SetLabelAxisType = SetLabelAxisType.GroupBySeries;
            item1_2.TickmarkInterval = 0d;
            item1_2.Margin.Far.Value = 5D;
            item1_2.RangeType = AxisRangeType.Custom;
            // The range is a band around 100: with interval 20 it runs from 80 to 120, and with
            // interval 150 the lower end is clamped from -50 to 0 while the top reaches 250.
            item1_2.RangeMin = Math.Max(100d - interval, 0d);
            item1_2.RangeMax = 100d + interval;
            #endregion

            // Each ChartArea owns its own axes, and Bounds is read as percentages because of
            // BoundsMeasureType, so 0,0,100,100 covers the whole control.
            ChartArea chartArea1 = new ChartArea();
            chartArea1.Axes.Add(item1_1);
            chartArea1.Axes.Add(item1_2);
            chartArea1.Bounds = new System.Drawing.Rectangle(0, 0, 100, 100);
            chartArea1.BoundsMeasureType = MeasureType.Percentage;

            // Each area gets its own default PaintElement, and nothing in this method changes its
            // fill.
            PaintElement paintElement1 = new PaintElement();

            chartArea1.Key = "area1";
            chartArea1.Border.Color = System.Drawing.Color.Transparent;
            chartArea1.Border.CornerRadius = 0;
            chartArea1.PE = paintElement1;

            #region Axis 1 of chart area 2

            // The category axis of area2 repeats the area1 axis but turns its major grid lines
            // off, because both areas cover the same bounds and area1 already draws those lines.
            AxisItem item2_1 = new AxisItem();
            item2_1.DataType = AxisDataType.String;
            item2_1.Extent = 35;
            item2_1.Key = "axis1";
            item2_1.Labels.Flip = false;
            item2_1.Labels.HorizontalAlign = StringAlignment.Center;
            item2_1.Labels.ItemFormatString = "";
            item2_1.Labels.Orientation = TextOrientation.Horizontal;
            item2_1.Labels.OrientationAngle = 0;
            item2_1.Labels.SeriesLabels.Flip = false;
            item2_1.Labels.SeriesLabels.HorizontalAlign = StringAlignment.Center;
            item2_1.Labels.SeriesLabels.Orientation = TextOrientation.Horizontal;
            item2_1.Labels.SeriesLabels.OrientationAngle = 0;
            item2_1.Labels.SeriesLabels.VerticalAlign = StringAlignment.Center;
            item2_1.Labels.VerticalAlign = StringAlignment.Near;
            item2_1.MajorGridLines.AlphaLevel = ((byte)(255));
            item2_1.MajorGridLines.Color = System.Drawing.Color.Gainsboro;
            item2_1.MajorGridLines.DrawStyle = LineDrawStyle.Dot;
            item2_1.MajorGridLines.Thickness = 1;
            item2_1.MajorGridLines.Visible = false;
            item2_1.MinorGridLines.AlphaLevel = ((byte)(255));
            item2_1.MinorGridLines.Color = System.Drawing.Color.LightGray;
            item2_1.MinorGridLines.DrawStyle = LineDrawStyle.Dot;
            item2_1.MinorGridLines.Thickness = 1;
            item2_1.MinorGridLines.Visible = false;
            item2_1.OrientationType = AxisNumber.X_Axis;
            item2_1.ScrollScale.Height = 10;
            item2_1.ScrollScale.Visible = false;
            item2_1.ScrollScale.Width = 15;
            // ContinuousData on this axis suits the line layer, which runs across all items, while
            // area1 groups its items by series.
            item2_1.SetLabelAxisType = SetLabelAxisType.ContinuousData;
            item2_1.TickmarkInterval = 0d;
            item2_1.Margin.Far.Value = 5D;

            #endregion

            #region Axis 2 of chart area 2

            // The value axis of area2 must keep the same range formula as area1 so that the line
            // and the columns read against one shared scale; change the two together.
            AxisItem item2_2 = new AxisItem();
            item2_2.DataType = AxisDataType.Numeric;
            item2_2.Extent = 30;
            item2_2.Key = "axis2";
            item2_2.Labels.Flip = false;
            item2_2.Labels.HorizontalAlign = StringAlignment.Near;
            // The format prints each value with at least two digits and a percent sign: 90 becomes
            // "90 %", 110 becomes "110 %" and 5 becomes "05 %".
            item2_2.Labels.ItemFormatString = "<DATA_VALUE:00> %";
            item2_2.Labels.Orientation = TextOrientation.Horizontal;
            item2_2.Labels.OrientationAngle = 0;
            item2_2.Labels.SeriesLabels.Flip = false;
            item2_2.Labels.SeriesLabels.HorizontalAlign = StringAlignment.Near;
            item2_2.Labels.SeriesLabels.Orientation = TextOrientation.Horizontal;
            item2_2.Labels.SeriesLabels.OrientationAngle = 0;
            item2_2.Labels.SeriesLabels.VerticalAlign = StringAlignment.Center;
            item2_2.Labels.VerticalAlign = StringAlignment.Center;
            item2_2.MajorGridLines.AlphaLevel = ((byte)(255));
            item2_2.MajorGridLines.Color = System.Drawing.Color.Gainsboro;
            item2_2.MajorGridLines.DrawStyle = LineDrawStyle.Dot;
            item2_2.MajorGridLines.Thickness = 1;
            item2_2.MajorGridLines.Visible = true;
            item2_2.MinorGridLines.AlphaLevel = ((byte)(255));
            item2_2.MinorGridLines.Color = System.Drawing.Color.LightGray;
            item2_2.MinorGridLines.DrawStyle = LineDrawStyle.Dot;
            item2_2.MinorGridLines.Thickness = 1;
            item2_2.MinorGridLines.Visible = false;
            item2_2.OrientationType = AxisNumber.Y_Axis;
            item2_2.ScrollScale.Height = 10;
            item2_2.ScrollScale.Visible = false;
            item2_2.ScrollScale.Width = 15;
            item2_2.SetLabelAxisType = SetLabelAxisType.GroupBySeries;
            // DataInterval ticks with a step of 10 label every 10 units; with interval 20 the
            // labels read 80, 90, 100, 110 and 120 percent.
            item2_2.TickmarkStyle = AxisTickStyle.DataInterval;
            item2_2.TickmarkInterval = 10d;
            item2_2.RangeType = AxisRangeType.Custom;
            item2_2.RangeMin = Math.Max(100d - interval, 0d);
            item2_2.RangeMax = 100d + interval;
            item2_2.Margin.Far.Value = 5D;
            #endregion

            ChartArea chartArea2 = new ChartArea();
            chartArea2.Axes.Add(item2_1);
            chartArea2.Axes.Add(item2_2);
            chartArea2.Bounds = new System.Drawing.Rectangle(0, 0, 100, 100);
            chartArea2.BoundsMeasureType = MeasureType.Percentage;

            // Like area1, area2 gets its own PaintElement object, so the two areas never share
            // one.
            PaintElement paintElement2 = new PaintElement();

            chartArea2.Key = "area2";
            chartArea2.PE = paintElement2;
            chartArea2.Border.Color = System.Drawing.Color.Transparent;
            chartArea2.Border.CornerRadius = 0;

            #region Chart Layers

            // A layer joins a chart type to one chart area and to axes found by key inside that
            // area, which is why both areas can reuse the keys "axis1" and "axis2".
            ChartLayerAppearance chartLayer1 = new ChartLayerAppearance();
            chartLayer1.AxisXKey = "axis1";
            chartLayer1.AxisY2Key = "axis1";
            chartLayer1.AxisYKey = "axis2";
            chartLayer1.ChartAreaKey = "area1";
            // The columns are drawn in area1 against its grouped category axis and the custom
            // value axis.
            chartLayer1.ChartType = ChartType.ColumnChart;
            chartLayer1.Key = "chartLayer1";

            ChartLayerAppearance chartLayer2 = new ChartLayerAppearance();
            chartLayer2.AxisXKey = "axis1";
            chartLayer2.AxisYKey = "axis2";
            chartLayer2.ChartAreaKey = "area2";
            // The line is drawn in area2, which occupies the same rectangle as area1 and uses the
            // same value range.
            chartLayer2.ChartType = ChartType.LineChart;
            chartLayer2.Key = "chartLayer2";

            #endregion

            #region Chart

            // The control is created only after its areas and layers are fully set, and those
            // objects are then added to it as a group.
            UltraChart ultraChart1 = new UltraChart();

            ultraChart1.ChartType = ChartType.CompositeChart;
            // The keys "area1" and "area2" given to the areas must match each layer's
            // ChartAreaKey, or the layer will not find its area.
            ultraChart1.CompositeChart.ChartAreas.AddRange(new ChartArea[] {
            chartArea1,chartArea2});

            // The layers are added in order, column layer first and then line layer.
            ultraChart1.CompositeChart.ChartLayers.AddRange(new ChartLayerAppearance[] {
            chartLayer1,chartLayer2});

            // Missing points use the same dashed, anchor-less style as the other two charts.
            ultraChart1.Data.EmptyStyle.LineStyle.DrawStyle = LineDrawStyle.Dash;
            ultraChart1.Data.EmptyStyle.LineStyle.EndStyle = LineCapStyle.NoAnchor;
            ultraChart1.Data.EmptyStyle.LineStyle.MidPointAnchors = false;
            ultraChart1.Data.EmptyStyle.LineStyle.StartStyle = LineCapStyle.NoAnchor;
            ultraChart1.ForeColor = System.Drawing.SystemColors.ControlText;
            // The legend goes at the bottom here too, but it keeps its default span, margins and
            // colors.
            ultraChart1.Legend.Location = LegendLocation.Bottom;
            ultraChart1.Legend.Visible = true;
            // Location, Name, Size and TabIndex match the column chart, so a caller usually places
            // or docks the control itself.
            ultraChart1.Location = new System.Drawing.Point(0, 0);
            ultraChart1.Name = "ultraChart1";
            ultraChart1.Size = new System.Drawing.Size(479, 351);
            ultraChart1.TabIndex = 3;
            ultraChart1.Tooltips.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F);
            ultraChart1.Tooltips.TooltipControl = null;
            ultraChart1.Tooltips.UseControl = false;
            #endregion


            // The border settings match the other charts; the CustomLinear model is chosen, but no
            // custom palette is set here, unlike the other two methods.
            ultraChart1.Border.Color = System.Drawing.Color.White;
            ultraChart1.Border.CornerRadius = 0;
            ultraChart1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            ultraChart1.ColorModel.ModelStyle = ColorModels.CustomLinear;

            // The composite control is returned without data, and the caller must supply the
            // series for both layers.
            return ultraChart1;
        } 
    }
}
