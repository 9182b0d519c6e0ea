/*
 * Draws a line chart or filled-area chart through a draw manager that refers to pens, brushes and
 * fonts by numbered slots. InitLineChart fills those slots, counting from the chart helper's
 * brush, pen and font offsets. DrawLineChart then uses the same slots: the pen offset for series
 * outlines, +1 for the arrowed axis lines and +2 for the grid lines. DrawLineChart maps the value
 * grid to pixels and draws the grid, the axes, one series per column and point markers. It then
 * places the x-axis labels and the legend around the plot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using System.Diagnostics.CodeAnalysis;
using SymeLor.GeoMarketing.Compatibility;

namespace SymeLor.GeoMarketing.Backend
{
    internal partial class ChartDrawHelper
    {
        [SuppressMessage("Microsoft.Naming", "CA1721:PropertyNamesShouldNotMatchGetMethods")]

        #region Helper methods

        private void InitLineChart(
            ref ChartDescription cd,
            ChartHelper chartHelper,
            SizeF pixelSize)
        {
            // Sets up one brush per column in slot BrushOffset+col. A column with no entry in
            // Brushes, or any column when Brushes is null, gets a white default brush, so a short
            // or missing array still gives every column a brush.
            for (int col = 0; col < cd.ColumnIDs.Length; ++col)
            {
                if (cd.Brushes != null && cd.Brushes.Length > col)
                {
                    _drawManager.SetupBrush(col + chartHelper.BrushOffset, cd.Brushes[col]);
                }
                else
                {
                    var brushdesc = BrushDescription.CreateDefault();
                    brushdesc.Foreground = Color.White;
                    _drawManager.SetupBrush(col + chartHelper.BrushOffset, brushdesc);
                }
            }
            // Puts an extra brush in the slot just after the column brushes: silver at alpha 127
            // of 255, so about half transparent.
            var bd = BrushDescription.CreateDefault();
            bd.Foreground = Color.FromArgb(127, Color.Silver);
            _drawManager.SetupBrush(cd.ColumnIDs.Length + chartHelper.BrushOffset, bd);

            var pdArrow = PenDescription.CreateDefault();
            pdArrow.EndArrow.Style = ArrowStyle.TriangleArrow;
            // The arrow head grows with chart height at 5% and is at least 1 pixel: a height of
            // 400 gives 20, and a height of 10 gives 1.
            pdArrow.EndArrow.Width = pdArrow.EndArrow.Length = Math.Max(1,
                0.05f * pixelSize.Height);
            // DrawLineChart uses slot PenOffset+1 for the vertical axis and for the zero line, so
            // both end in an arrow.
            _drawManager.SetupPen(chartHelper.PenOffset + 1, pdArrow);

            var pdAxis = PenDescription.CreateDefault();
            _drawManager.SetupPen(chartHelper.PenOffset, pdAxis);

            var font = cd.LabelFont;
            _drawManager.SetupFont(chartHelper.FontOffset, font);

            // DrawLineChart uses this gray pen in slot PenOffset+2 for the horizontal grid line at
            // each y marker.
            var pd2 = PenDescription.CreateDefault();
            pd2.Parts[0].Foreground = Color.Gray;
            _drawManager.SetupPen(chartHelper.PenOffset + 2, pd2);
        }  // private void InitLineChart()


        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "3")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2")]
        private unsafe void DrawLineChart(
          ref ChartDescription description,
          PointF anchor,
          ChartHelper chartHelper,
          decimal[,] values,
          decimal maxSpan,
          PointF[] chartPoints,
          Column[] columns,
          SizeF pixelSize,
          float scaleFactor,
          string[] objectNames)
        {
            // scaling pixel size to fit legend and labels
            SizeF correctedPixelSize = pixelSize;
            // Math.Max only ever widens the plot: a scaleFactor of 1.5 on width 200 gives 300,
            // while 0.5 leaves it at 200. correctedPixelSize keeps the unscaled size for laying
            // out labels and the legend.
            pixelSize.Width = Math.Max(pixelSize.Width, pixelSize.Width * scaleFactor);
            anchor = AlignAnchor(anchor, description.Alignment, pixelSize);
            // Moves the anchor from the aligned center to the bottom-left corner of the plot.
            // Screen y grows downward, so heights are later subtracted from anchor.Y.
            anchor.X -= pixelSize.Width / 2.0f;
            anchor.Y += pixelSize.Height / 2.0f;
            float offsetYPixel;

            // creating list of y marker values
            List<KeyValuePair<float, float>> yMarkers = new List<KeyValuePair<float, float>>();
            // Both bounds start at 0, so the value range always includes zero and the zero line
            // falls inside the plot.
            decimal minValue = 0;
            decimal maxValue = 0;

            if (description.CompareType == ChartCompareType.InRow)
            {
                for (int i = 0; i < values.GetLength(0); ++i)
                {
                    for (int j = 0; j < values.GetLength(1); ++j)
                    {
                        maxValue = Math.Max(values[i, j], maxValue);
                        minValue = Math.Min(values[i, j], minValue);
                    }
                }
                // Because the range includes zero, the bounds are equal only when every value is
                // zero or the grid is empty. Setting max to 1 gives a span of 1 and keeps the
                // divisions below from dividing by zero.
                if (maxValue == minValue)
                    maxValue = 1;
                maxSpan = maxValue - minValue;
                // offsetYPixel is the height of the zero line above the bottom edge. For example,
                // min -5, max 15 and height 100 give 5/20*100 = 25 pixels.
                offsetYPixel = (float)(-minValue / maxSpan) * pixelSize.Height;

                foreach (float minY in GetYMarkers(minValue, maxValue))
                {
                    float yChart = (float)minY;
                    // A marker's pixel height is the zero offset plus its share of the span. Value
                    // 10 with offset 25, span 20 and height 100 gives 25 + 50 = 75.
                    float yPixel = offsetYPixel + (yChart / (float)maxSpan) * pixelSize.Height;
                    yMarkers.Add(new KeyValuePair<float, float>(yChart, yPixel));
                }
            }
            else
            {
                // In this branch the caller's maxSpan sets the scale, with zero replaced by 1 so
                // the divisions stay valid. Only the minimum comes from the data, capped at 0.
                if (maxSpan == 0)
                    maxSpan = 1;
                for (int i = 0; i < values.GetLength(0); ++i)
                {
                    for (int j = 0; j < values.GetLength(1); ++j)
                    {
                        minValue = Math.Min(values[i, j], minValue);
                    }
                }
                offsetYPixel = (float)(-minValue / maxSpan) * pixelSize.Height;
                // The markers cover minValue up to minValue+maxSpan, which matches the span used
                // for the pixel scale.
                foreach (float minY in GetYMarkers(minValue, minValue + maxSpan))
                {
                    float yChart = (float)minY;
                    float yPixel = offsetYPixel + (yChart / (float)maxSpan) * pixelSize.Height;
                    yMarkers.Add(new KeyValuePair<float, float>(yChart, yPixel));
                }
            }
            // The longest marker text is kept so that a left-side legend can be placed past the
            // y-axis labels.
            string largestBigMarker = "";
            if (description.DrawYAxis)
            {
                foreach (KeyValuePair<float, float> kvp in yMarkers)
                {
                    _drawManager.DrawPixelLine(
                        new PointF(anchor.X, anchor.Y - kvp.Value),
                        new PointF(anchor.X + pixelSize.Width, anchor.Y - kvp.Value),
                        chartHelper.PenOffset + 2);
                    // yAxis description
                    Point textAnchor = new Point(
                        (int)(anchor.X - 0.05f * pixelSize.Width),
                        (int)(anchor.Y - kvp.Value));
                    // Markers are always formatted with InColumn, whatever the chart's compare
                    // type is.
                    string markerString = FormatYMarker(kvp.Key, columns, ChartCompareType.InColumn);

                    if (markerString.Length > largestBigMarker.Length)
                        largestBigMarker = markerString;

                    _drawManager.DrawTextAtPixelPoint(
                        textAnchor,
                        textAnchor,
                        0,
                        markerString,
                        ContentAlignment.MiddleLeft,
                        ContentAlignment.MiddleCenter,
                        0, -1);
                }
            }
            // vertical line representing yAxis
            _drawManager.DrawPixelLine(
                anchor,
                new PointF(anchor.X, anchor.Y - pixelSize.Height),
                chartHelper.PenOffset + 1);
            // horizontal line at the value 0
            _drawManager.DrawPixelLine(
                new PointF(anchor.X, anchor.Y - offsetYPixel),
                new PointF(anchor.X + pixelSize.Width, anchor.Y - offsetYPixel),
                chartHelper.PenOffset + 1);
            // creating chart data
            float xFactor = pixelSize.Width / values.GetLength(0);
            // Each row gets a slot of width/rowCount and its point sits at the slot's center,
            // (i+0.5)*xFactor: 4 rows on 400 pixels give x offsets 50, 150, 250 and 350. Each
            // column is one series, and chartPoints is rewritten for every column.
            for (int j = 0; j < values.GetLength(1); ++j)
            {
                if (description.CompareType == ChartCompareType.InRow)
                {
                    for (int i = 0; i < values.GetLength(0); ++i)
                    {
                        // For InRow charts, maxValue-minValue equals the maxSpan computed above,
                        // so both branches scale the same way.
                        chartPoints[i].Y = anchor.Y - (float)((values[i, j] - minValue) / (maxValue - minValue)) * pixelSize.Height;
                    }
                }
                else
                {
                    for (int i = 0; i < values.GetLength(0); ++i)
                    {
                        chartPoints[i].Y = anchor.Y - (float)((values[i, j] - minValue) / maxSpan) * pixelSize.Height;
                    }
                }

                for (int i = 0; i < values.GetLength(0); ++i)
                {
                    chartPoints[i].X = anchor.X + (i + 0.5f) * xFactor;
                }
                // A Diagram chart draws an open polyline through only the first rowCount points.
                if (description.Type == ChartType.Diagram)
                {
                    fixed (PointF* pPoints = chartPoints)
                    {
                        _drawManager.DrawPixelPolyline(pPoints, values.GetLength(0), chartHelper.PenOffset);
                    }
                }
                else
                {
                    // add closing points
                    chartPoints[values.GetLength(0)].X = chartPoints[values.GetLength(0) - 1].X;
                    chartPoints[values.GetLength(0)].Y = anchor.Y - offsetYPixel;
                    // The two extra points drop the last and first data points onto the zero line,
                    // so the polygon encloses the area between the series and zero. This requires
                    // chartPoints to hold at least rowCount+2 entries.
                    chartPoints[values.GetLength(0) + 1].X = chartPoints[0].X;
                    chartPoints[values.GetLength(0) + 1].Y = anchor.Y - offsetYPixel;

                    // fixed pins the array, so the pointer stays valid while the draw manager
                    // reads the points.
                    fixed (PointF* pPoints = chartPoints)
                    {

                        // The fill uses brush slot BrushOffset plus the row count, and the outline
                        // uses the series pen.
                        _drawManager.DrawPixelPolygon(pPoints, values.GetLength(0) + 2, chartHelper.BrushOffset + values.GetLength(0), chartHelper.PenOffset);

                    }
                }
            }

            // point markers on top of the lines
            float diameter = Math.Min(0.1f * pixelSize.Height, 0.5f * xFactor);
            // Markers are drawn in a second pass so they sit on top of all lines and fills. Points
            // are recomputed per column because the array holds only one series at a time. The
            // diameter is the smaller of 10% of the height and half a slot: height 200 with
            // xFactor 100 gives 20.
            for (int j = 0; j < values.GetLength(1); ++j)
            {
                if (description.CompareType == ChartCompareType.InRow)
                {
                    for (int i = 0; i < values.GetLength(0); ++i)
                    {
                        chartPoints[i].Y = anchor.Y - (float)((values[i, j] - minValue) / (maxValue - minValue)) * pixelSize.Height;
                    }
                }
                else
                {
                    for (int i = 0; i < values.GetLength(0); ++i)
                    {
                        chartPoints[i].Y = anchor.Y - (float)((values[i, j] - minValue) / maxSpan) * pixelSize.Height;
                    }
                }

                for (int i = 0; i < values.GetLength(0); ++i)
                {
                    chartPoints[i].X = anchor.X + (i + 0.5f) * xFactor;
                }
                for (int i = 0; i < values.GetLength(0); ++i)
                {
                    // Each marker takes the brush of its row index, BrushOffset+i, so markers are
                    // colored by row rather than by series.
                    _drawManager.DrawPixelEllipse(
                        chartPoints[i],
                        diameter,
                        diameter,
                        chartHelper.BrushOffset + i,
                        -1);
                }
            }
            // if needed draw x Axis label
            if (description.XAxisLabelType != ChartLabelType.None)
            {
                PairOf<int> dimensions = new PairOf<int>(values.GetLength(0), values.GetLength(1));
                // The x-axis labels are laid out with the unscaled size, but against the widened
                // plot rectangle.
                DrawChartAxisLabel(chartHelper, correctedPixelSize, values, columns,
                    dimensions, dimensions[0], 0, ref description,
                    new RectF(anchor.X, anchor.Y - pixelSize.Height, anchor.X + pixelSize.Width, anchor.Y),
                    objectNames);
            }
            if (description.LabelType != ChartLabelType.None)
            {
                PairOf<int> dimensions = new PairOf<int>(values.GetLength(0), values.GetLength(1));
                switch (description.LabelPosition)
                {
                    case ChartLabelPosition.Bottom:
                        // When x-axis labels are drawn, the legend is anchored at the bottom of
                        // their rectangle so the two do not overlap.
                        if (description.XAxisLabelType != ChartLabelType.None)
                        {
                            RectF labelRect = GetChartAxisLabelRect(new RectF(anchor.X, anchor.Y - pixelSize.Height,
                               anchor.X + pixelSize.Width, anchor.Y), values, columns, ref description, ChartFaceDirection.Up, correctedPixelSize, objectNames);
                            anchor.Y = labelRect.Bottom;
                        }
                        DrawChartLabel(chartHelper, values, columns, dimensions, ref description,
                            anchor, correctedPixelSize, ChartLabelPrefix.Brushes, objectNames);
                        break;
                    case ChartLabelPosition.Top:
                        DrawChartLabel(chartHelper, values, columns, dimensions, ref description,
                            new PointF(anchor.X, anchor.Y - pixelSize.Height), correctedPixelSize, ChartLabelPrefix.Brushes, objectNames);
                        break;
                    case ChartLabelPosition.Left:
                        // The legend moves left past the y-axis labels, whose width is sized from
                        // the longest marker string. Math.Min keeps the anchor from ever moving
                        // right.
                        if (description.DrawYAxis)
                        {
                            RectF labelRect = GetYAxisLabelRect(new RectF(anchor.X, anchor.Y - pixelSize.Height,
                              anchor.X + pixelSize.Width, anchor.Y), correctedPixelSize, largestBigMarker, description);
                            anchor.X = Math.Min(labelRect.Left, anchor.X);
                        }
                        DrawChartLabel(chartHelper, values, columns, dimensions, ref description,
                            new PointF(anchor.X, anchor.Y - 0.5f * pixelSize.Height), correctedPixelSize, ChartLabelPrefix.Brushes, objectNames);
                        break;
                    case ChartLabelPosition.Right:
                        // The legend starts at the right edge of the widened plot, at its vertical
                        // middle.
                        DrawChartLabel(chartHelper, values, columns, dimensions, ref description,
                            new PointF(anchor.X + pixelSize.Width, anchor.Y - 0.5f * pixelSize.Height), correctedPixelSize, ChartLabelPrefix.Brushes, objectNames);
                        break;
                }
            }
        }  // private void DrawLineChart()

        #endregion
    }
}
