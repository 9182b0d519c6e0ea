/*
 * Fits one or more charts, together with their value, axis and y-axis labels, into a layout
 * rectangle and returns the point in layout coordinates where the chart origin should go.
 * LayoutInRectangle first normalises every description's MaximumChartSize to a common scale. It
 * then makes ten passes. Each pass measures the charts and their labels in clip-box pixels at
 * origin (0,0), shrinks the viewport by however far the labels stick out, and picks one uniform
 * scale. That scale is written back into _pixelSizes, _scaleFactors and MaximumChartSize, so the
 * next pass measures labels at the new size. GetYAxisLabelRect supplies the y-axis label extent
 * used in that measurement.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Backend
{
    /// <summary>
    /// Utils for chart drawing.
    /// </summary>
    internal partial class ChartDrawHelper
    {
        /// <summary>
        /// The returned point is the origin (0,0) of the unscaled chart layout, mapped into the
        /// viewport and converted back to layout coordinates. It mutates _descriptions, _pixelSizes
        /// and _scaleFactors in place, so callers should read those after this returns. values,
        /// columns, maxima and objectNames are indexed per chart in step with _descriptions.
        /// </summary>
        private System.Drawing.PointF LayoutInRectangle(RECTANGLE layoutRect, ContentAlignment alignment, decimal[][,] values, Column[][] columns, decimal[][] maxima, string[][] objectNames)
        {
            //adapt the chartdescriptions to the view
            float maxExtent = 0;
            // Find the largest requested size so every chart can be expressed relative to it.
            foreach (ChartDescription descr in _descriptions)
            {
                maxExtent = Math.Max(descr.MaximumChartSize, maxExtent);
            }
            for (int i = 0; i < _descriptions.Length; ++i)
            {
                // The largest chart becomes 1,000,000 units and the others keep their ratio. For
                // example, sizes 50 and 100 become 500,000 and 1,000,000. The large unit only sets
                // proportions, because the per-pass scale later maps it to pixels.
                float size = _descriptions[i].MaximumChartSize * 1000000.0f / maxExtent;
                _descriptions[i].MaximumChartSize = size;
                _pixelSizes[i] = new SizeF(size, size);
                _scaleFactors[i] = 1.0f;
            }

            // A fixed number of refinement passes. Label extents depend on chart size, and the
            // chart size depends on the labels, so each pass re-measures with the sizes written
            // back by the previous one. Only the last pass's point is returned.
            int numOfSteps = 10;
            PointF result = new PointF(0, 0);
            for (int stepIndex = 0; stepIndex < numOfSteps; ++stepIndex)
            {
                // Every chart is measured relative to this fixed origin. The mapping of this
                // origin into the viewport is what the method returns.
                PointF topLeft = new System.Drawing.PointF(0.0f, 0.0f);
                // Starts inverted, with +infinity for the first pair and -infinity for the second,
                // so the first real rectangle combined into it sets its extent.
                RectF chartsBoundingRect = new RectF(float.PositiveInfinity, float.PositiveInfinity, float.NegativeInfinity, float.NegativeInfinity);

                RectF labelBoundingRect = new RectF(float.PositiveInfinity, float.PositiveInfinity, float.NegativeInfinity, float.NegativeInfinity);

                RectF[] chartRects = new RectF[_descriptions.Length];
                int[] numberOfChartColumns = new int[_descriptions.Length];
                int[] numberOfElementsPerRow = new int[_descriptions.Length];
                for (int chartIndex = 0; chartIndex < _descriptions.Length; ++chartIndex)
                {
                    // GetYAxisLabelRect reads this chart rect, and it also decides whether labels
                    // protrude, so its MaximumChartSize and _pixelSizes must already reflect the
                    // previous pass.
                    RectF chartRect = GetChartMaxRect(topLeft, chartIndex, maxima, values[chartIndex].GetLength(1));
                    // With n = GetLength(1) and c column IDs, this counts c bars per group plus
                    // one gap between groups. For example, c = 3 and n = 2 give 3*2 + 1 = 7.
                    numberOfChartColumns[chartIndex] = _descriptions[chartIndex].ColumnIDs.Length * values[chartIndex].GetLength(1) + (values[chartIndex].GetLength(1) - 1);
                    // Counts n elements plus n-1 separators, so 2n-1. It is greater than 1 only
                    // when n > 1.
                    numberOfElementsPerRow[chartIndex] = ((values[chartIndex].GetLength(1) - 1) * 2) + 1;
                    chartRects[chartIndex] = chartRect;

                    // The largest of this chart's maxima becomes the widest value text, used to
                    // size the y-axis label.
                    decimal max = 0;
                    for (int i = 0; i < maxima[chartIndex].Length; i++)
                    {
                        max = Math.Max(maxima[chartIndex][i], max);
                    }

                    // The first column's formatter is preferred so the label text matches the
                    // drawn values. Otherwise the number is formatted with the "n" numeric format.
                    string maxValue = "";

                    if (columns[chartIndex].Length > 0 && columns[chartIndex][0] != null)
                    {
                        maxValue = columns[chartIndex][0].Format(max);
                    }
                    else
                    {
                        maxValue = max.ToString("n");
                    }

                    // Returns an inverted (empty) rect when the y axis is not drawn or the type is
                    // not handled, so it does not widen labelBoundingRect.
                    RectF yAxisLabelRect = GetYAxisLabelRect(chartRect, _pixelSizes[chartIndex], maxValue, _descriptions[chartIndex]);

                    // Pie2D and Ring2D are treated as facing up for axis-label placement, whatever
                    // their configured FaceDirection.
                    ChartFaceDirection dir = _descriptions[chartIndex].FaceDirection;
                    if ((_descriptions[chartIndex].Type == ChartType.Pie2D) || (_descriptions[chartIndex].Type == ChartType.Ring2D))
                        dir = ChartFaceDirection.Up;

                    chartsBoundingRect = chartsBoundingRect.CombineP(chartRect);

                    RectF chartLabelRect;

                    RectF axisLabelRect;

                    // When there is no x-axis label, an inverted rect stands in so the later
                    // combine leaves labelBoundingRect unchanged.
                    if (_descriptions[chartIndex].XAxisLabelType != ChartLabelType.None)
                    {
                        axisLabelRect = GetChartAxisLabelRect(chartRect, values[chartIndex], columns[chartIndex],
                                                                   ref _descriptions[chartIndex], dir,
                                                                   _pixelSizes[chartIndex], objectNames[chartIndex]);
                    }
                    else
                    {
                        axisLabelRect = new RectF(float.MaxValue, float.MaxValue, float.MinValue, float.MinValue);
                    }

                    if (_descriptions[chartIndex].LabelType == ChartLabelType.None)
                    {
                        chartLabelRect = new RectF(float.MaxValue, float.MaxValue, float.MinValue, float.MinValue);
                    }
                    else
                    {
                        // The rect the value labels are placed around starts as the chart rect. It
                        // is widened on a side only when the axis labels already occupy the space
                        // on that side.
                        RectF newRect = chartRect;

                        // The switch below is the body of this unbraced if. Without x-axis labels,
                        // the label rect is never widened by axis labels. Each case widens only
                        // when the chart faces away from the label side. For example, Bottom
                        // labels with FaceDirection Up extend to the axis label's bottom.
                        if (_descriptions[chartIndex].XAxisLabelType != ChartLabelType.None)
                        switch (_descriptions[chartIndex].LabelPosition)
                        {
                            case ChartLabelPosition.Top:
                                if (_descriptions[chartIndex].FaceDirection == ChartFaceDirection.Down)
                                    newRect.Top = Math.Min(chartRect.Top, axisLabelRect.Top);
                                break;
                            case ChartLabelPosition.Bottom:
                                if (_descriptions[chartIndex].FaceDirection == ChartFaceDirection.Up)
                                    newRect.Bottom = Math.Max(chartRect.Bottom, axisLabelRect.Bottom);
                                break;
                            case ChartLabelPosition.Left:
                                if (_descriptions[chartIndex].FaceDirection == ChartFaceDirection.Right)
                                    newRect.Left = Math.Min(chartRect.Left, axisLabelRect.Left);
                                break;
                            case ChartLabelPosition.Right:
                                if (_descriptions[chartIndex].FaceDirection == ChartFaceDirection.Left)
                                    newRect.Right = Math.Max(chartRect.Right, axisLabelRect.Right);
                                break;
                        }

                        // Y-axis labels can also sit on the value-label side. They sit below for
                        // sideways charts and to the left for upright ones, so the label rect is
                        // pushed past them too.
                        if (_descriptions[chartIndex].DrawYAxis)
                        {
                            switch (_descriptions[chartIndex].LabelPosition)
                            {
                                case ChartLabelPosition.Bottom:
                                    if (_descriptions[chartIndex].FaceDirection == ChartFaceDirection.Right || _descriptions[chartIndex].FaceDirection == ChartFaceDirection.Left)
                                        newRect.Bottom = Math.Max(newRect.Bottom, yAxisLabelRect.Bottom);
                                    break;
                                case ChartLabelPosition.Left:
                                    if (_descriptions[chartIndex].FaceDirection == ChartFaceDirection.Up || _descriptions[chartIndex].FaceDirection == ChartFaceDirection.Down)
                                        newRect.Left = Math.Min(newRect.Left, yAxisLabelRect.Left);
                                    break;
                            }
                        }

                        // The resulting value-label rect is in the same pixel space as chartRect.
                        chartLabelRect = GetChartLabelRect(newRect, values[chartIndex], columns[chartIndex], objectNames[chartIndex], chartIndex);
                    }

                    // Union of every label extent across all charts, compared below against the
                    // union of chart rects.
                    labelBoundingRect = labelBoundingRect.CombineP(chartLabelRect);

                    labelBoundingRect = labelBoundingRect.CombineP(axisLabelRect);

                    labelBoundingRect = labelBoundingRect.CombineP(yAxisLabelRect);
                }

                // The target area, converted from layout to clip-box pixels. All fitting below
                // happens in pixel space.
                RectF viewportRectPixel = _drawManager.LDC.FromLayoutToClipBoxPixel(new RectF(layoutRect));

                RectF clippedRect = viewportRectPixel;

                // Each side of the viewport is pulled in by however far the labels extend beyond
                // the charts on that side. Top and Left move inward by a positive amount, and
                // Bottom and Right by a negative one. This reserves room for the labels.
                if (labelBoundingRect.Top < chartsBoundingRect.Top)
                {
                    clippedRect.Top += (chartsBoundingRect.Top - labelBoundingRect.Top);
                }

                if (labelBoundingRect.Bottom > chartsBoundingRect.Bottom)
                {
                    clippedRect.Bottom += (chartsBoundingRect.Bottom - labelBoundingRect.Bottom);
                }

                if (labelBoundingRect.Left < chartsBoundingRect.Left)
                {
                    clippedRect.Left += (chartsBoundingRect.Left - labelBoundingRect.Left);
                }

                if (labelBoundingRect.Right > chartsBoundingRect.Right)
                {
                    clippedRect.Right += (chartsBoundingRect.Right - labelBoundingRect.Right);
                }

                // If the labels need more room than the viewport has on an axis, that axis falls
                // back to the full viewport instead of an empty or inverted rect.
                if (clippedRect.Left >= clippedRect.Right)
                {
                    clippedRect.Left = viewportRectPixel.Left;
                    clippedRect.Right = viewportRectPixel.Right;
                }

                if (clippedRect.Top >= clippedRect.Bottom)
                {
                    clippedRect.Top = viewportRectPixel.Top;
                    clippedRect.Bottom = viewportRectPixel.Bottom;
                }

                // The ratio of available pixels to chart units along each axis. For example,
                // clippedRect 400x300 against charts 2,000,000x1,000,000 gives 0.0002 and 0.0003.
                float chartsBounding2LabelScale = clippedRect.AbsWidth / chartsBoundingRect.AbsWidth;

                float bounding2Otherscale = clippedRect.AbsHeight / chartsBoundingRect.AbsHeight;

                float scale;

                // The smaller ratio wins so the charts fit both ways. In the example above, scale
                // is 0.0002 and width is the limiting axis.
                if (chartsBounding2LabelScale < bounding2Otherscale)
                {
                    scale = chartsBounding2LabelScale;
                }
                else
                {
                    scale = bounding2Otherscale;
                }


                // Where the origin sits inside the chart bounds, as a fraction of their width and
                // height. For example, Left = -500,000 with width 2,000,000 gives 0.25.
                float topLeftDistanceX = topLeft.X - chartsBoundingRect.Left;
                float topLeftDistanceXRel = topLeftDistanceX / chartsBoundingRect.AbsWidth;

                float topLeftDistanceY = topLeft.Y - chartsBoundingRect.Top;
                float topLeftDistanceYRel = topLeftDistanceY / chartsBoundingRect.AbsHeight;

                // That fraction is reapplied inside clippedRect. With the example above, X =
                // clippedRect.Left + 0.25*400 = Left + 100.
                PointF topLeftNew = new System.Drawing.PointF(clippedRect.Left + topLeftDistanceXRel * clippedRect.AbsWidth,
                    clippedRect.Top + topLeftDistanceYRel * clippedRect.AbsHeight);

                bool anyScale = false;

                // Applies the pass's scale to every chart and decides which charts may stretch to
                // fill the leftover space.
                for (int chartIndex = 0; chartIndex < _pixelSizes.Length; ++chartIndex)
                {
                    // Pixel sizes stay square, using the larger side. They compound across passes
                    // because each pass multiplies the previous value.
                    float max = Math.Max(_pixelSizes[chartIndex].Width, _pixelSizes[chartIndex].Height);
                    _pixelSizes[chartIndex] = new SizeF(max * scale, max * scale);

                    bool scaleThisChart = false;

                    // Bars2D, Pie2D, Thermometer and Ring always stretch. Stacked, star and
                    // semicircle types stretch only with more than one chart column, and plus
                    // types only with more than one element per row. Any other type keeps factor
                    // 1.
                    switch (_descriptions[chartIndex].Type)
                    {
                        case Interfaces.ChartType.Bars2D:
                        case Interfaces.ChartType.Pie2D:
                        case Interfaces.ChartType.Thermometer:
                        case Interfaces.ChartType.Ring:
                            scaleThisChart = true;
                            break;
                        case Interfaces.ChartType.Stack2D:
                        case Interfaces.ChartType.NormalizedStackedBar:
                        case Interfaces.ChartType.Star:
                        case Interfaces.ChartType.SemicircleInverted:
                        case Interfaces.ChartType.SemicircleInvertedProportional:
                        case Interfaces.ChartType.Semicircle:
                        case Interfaces.ChartType.SemicircleProportional:
                            scaleThisChart = numberOfChartColumns[chartIndex] > 1;
                            break;
                        case Interfaces.ChartType.Plus:
                        case Interfaces.ChartType.PlusInverted:
                        case Interfaces.ChartType.PlusProportional:
                        case Interfaces.ChartType.PlusInvertedProportional:
                        case Interfaces.ChartType.PlusNormalized:
                        case Interfaces.ChartType.PlusInvertedNormalized:
                            scaleThisChart = numberOfElementsPerRow[chartIndex] > 1;
                            break;
                    }

                    // The chart rect is scaled about the origin, then shifted by the mapped
                    // origin, into viewport pixels.
                    if (scaleThisChart)
                    {
                        //scale
                        anyScale = true;
                        chartRects[chartIndex].Left = chartRects[chartIndex].Left * scale;
                        chartRects[chartIndex].Right = chartRects[chartIndex].Right * scale;
                        chartRects[chartIndex].Top = chartRects[chartIndex].Top * scale;
                        chartRects[chartIndex].Bottom = chartRects[chartIndex].Bottom * scale;

                        //move
                        chartRects[chartIndex].Left = chartRects[chartIndex].Left + topLeftNew.X;
                        chartRects[chartIndex].Right = chartRects[chartIndex].Right + topLeftNew.X;
                        chartRects[chartIndex].Top = chartRects[chartIndex].Top + topLeftNew.Y;
                        chartRects[chartIndex].Bottom = chartRects[chartIndex].Bottom + topLeftNew.Y;

                        // Each side the chart is not aligned to may grow out to the clipped
                        // viewport edge. The growth ratio is multiplied into scalingX or scalingY.
                        float scalingX = 1.0f;
                        float scalingY = 1.0f;
                        // For any alignment other than the left ones, the left edge may move out
                        // to clippedRect.Left. For example, a rect from 50 to 150 with
                        // clippedRect.Left 0 gives max(100, 150)/100 = 1.5.
                        if (_descriptions[chartIndex].Alignment != ContentAlignment.TopLeft
                            && _descriptions[chartIndex].Alignment != ContentAlignment.MiddleLeft
                            && _descriptions[chartIndex].Alignment != ContentAlignment.BottomLeft)
                        {
                            float newWidthX = Math.Max(chartRects[chartIndex].AbsWidth, chartRects[chartIndex].Right - clippedRect.Left) / chartRects[chartIndex].AbsWidth;
                            scalingX = scalingX * newWidthX;
                            chartRects[chartIndex].Left = Math.Min(chartRects[chartIndex].Left, clippedRect.Left);
                        }
                        // For any alignment other than the right ones, the right edge may extend.
                        // For example, a rect from 50 to 150 with clippedRect.Right 400 gives
                        // max(100, 350)/100 = 3.5. Centre alignments pass both checks, so both
                        // factors multiply.
                        if (_descriptions[chartIndex].Alignment != ContentAlignment.TopRight
                            && _descriptions[chartIndex].Alignment != ContentAlignment.MiddleRight
                            && _descriptions[chartIndex].Alignment != ContentAlignment.BottomRight)
                        {
                            float newWidthX = Math.Max(chartRects[chartIndex].AbsWidth, clippedRect.Right - chartRects[chartIndex].Left) / chartRects[chartIndex].AbsWidth;
                            scalingX = scalingX * newWidthX;
                            chartRects[chartIndex].Right = Math.Max(chartRects[chartIndex].Right, clippedRect.Right);
                        }

                        // The same rule applies vertically. Top alignments keep the top edge and
                        // all other alignments may pull it up to clippedRect.Top.
                        if (_descriptions[chartIndex].Alignment != ContentAlignment.TopLeft
                            && _descriptions[chartIndex].Alignment != ContentAlignment.TopCenter
                            && _descriptions[chartIndex].Alignment != ContentAlignment.TopRight)
                        {
                            float newWidthY = Math.Max(chartRects[chartIndex].AbsHeight, chartRects[chartIndex].Bottom - clippedRect.Top) / chartRects[chartIndex].AbsHeight;
                            scalingY = scalingY * newWidthY;
                            chartRects[chartIndex].Top = Math.Min(chartRects[chartIndex].Top, clippedRect.Top);
                        }
                        if (_descriptions[chartIndex].Alignment != ContentAlignment.BottomLeft
                            && _descriptions[chartIndex].Alignment != ContentAlignment.BottomCenter
                            && _descriptions[chartIndex].Alignment != ContentAlignment.BottomRight)
                        {
                            float newWidthY = Math.Max(chartRects[chartIndex].AbsHeight, clippedRect.Bottom - chartRects[chartIndex].Top) / chartRects[chartIndex].AbsHeight;
                            scalingY = scalingY * newWidthY;
                            chartRects[chartIndex].Bottom = Math.Max(chartRects[chartIndex].Bottom, clippedRect.Bottom);
                        }

                        // Only the ratio of horizontal to vertical stretch is stored. For example,
                        // TopLeft with X growth 3.5 and Y growth 2.8 gives 1.25.
                        _scaleFactors[chartIndex] = scalingX / scalingY;
                    }
                    else
                    {
                        _scaleFactors[chartIndex] = 1.0f;
                    }

                    // Compounds with earlier passes, so the next pass measures this chart at its
                    // new size.
                    _descriptions[chartIndex].MaximumChartSize = _descriptions[chartIndex].MaximumChartSize * scale;
                }

                // When no chart stretches, the charts occupy only scale times their bounds. The
                // axis that was not limiting has slack, which is distributed using the method's
                // alignment argument.
                if (!anyScale)
                {
                    // Width limited the scale, so the height has room to spare. For example, a
                    // chart height of 1,000,000 at 0.0002 needs 200 of 300 pixels.
                    if (chartsBounding2LabelScale < bounding2Otherscale)
                    {
                        float boundingHeight = chartsBoundingRect.AbsHeight * scale;

                        // With a Middle alignment, clippedRect is shrunk symmetrically about this
                        // centre. In the example, it spans centre-100 to centre+100.
                        float oldCenterY = 0.5f*(clippedRect.Top + clippedRect.Bottom);

                        switch (alignment)
                        {
                            case ContentAlignment.TopLeft:
                            case ContentAlignment.TopCenter:
                            case ContentAlignment.TopRight:
                                clippedRect.Bottom = clippedRect.Top + boundingHeight;
                                break;
                            case ContentAlignment.MiddleLeft:
                            case ContentAlignment.MiddleCenter:
                                                             case ContentAlignment.MiddleRight:
                                clippedRect.Top = oldCenterY - 0.5f * boundingHeight;
                                clippedRect.Bottom = oldCenterY + 0.5f * boundingHeight;
                                break;
                            case ContentAlignment.BottomLeft:
                            case ContentAlignment.BottomCenter:
                                                             case ContentAlignment.BottomRight:
                                clippedRect.Top = clippedRect.Bottom - boundingHeight;
                                break;
                        }
                    }
                    else
                    {

                        float boundingWidth = chartsBoundingRect.AbsWidth * scale;

                        float oldCenterX = 0.5f * (clippedRect.Left + clippedRect.Right );

                        switch (alignment)
                        {
                            case ContentAlignment.TopLeft:
                            case ContentAlignment.MiddleLeft:
                            case ContentAlignment.BottomLeft:
                                clippedRect.Right = clippedRect.Left + boundingWidth;
                                break;
                            case ContentAlignment.TopCenter:
                            case ContentAlignment.MiddleCenter:
                                                                case ContentAlignment.BottomCenter:
                                clippedRect.Left = oldCenterX - 0.5f * boundingWidth;
                                clippedRect.Right = oldCenterX + 0.5f * boundingWidth;
                                break;
                            case ContentAlignment.TopRight:
                            case ContentAlignment.MiddleRight:
                            case ContentAlignment.BottomRight:
                                clippedRect.Left = clippedRect.Right - boundingWidth;
                                break;
                        }
                    }

                    // The origin is re-mapped into the shrunk rect so it moves with the alignment.
                    float topLeftDistanceXOut = topLeft.X - chartsBoundingRect.Left;
                    float topLeftDistanceXRelOut = topLeftDistanceXOut / chartsBoundingRect.AbsWidth;

                    float topLeftDistanceYOut = topLeft.Y - chartsBoundingRect.Top;
                    float topLeftDistanceYRelOut = topLeftDistanceYOut / chartsBoundingRect.AbsHeight;

                    topLeftNew = new System.Drawing.PointF(clippedRect.Left + topLeftDistanceXRelOut * clippedRect.AbsWidth,
                        clippedRect.Top + topLeftDistanceYRelOut * clippedRect.AbsHeight);
                }

                // Each pass overwrites the result. Only the final pass's mapped origin, converted
                // back to layout coordinates, is returned.
                result = _drawManager.LDC.FromClipBoxPixelToLayout(topLeftNew);
            }
            return result;
        }

        /// <summary>
        /// Estimates the pixel rectangle the largest y-axis value label will occupy next to
        /// chartRect. Returns an inverted rect, which contributes nothing, when no y axis is drawn
        /// or the type is not listed.
        /// </summary>
        private RectF GetYAxisLabelRect(RectF chartRect, SizeF maxSize, string maxValue, ChartDescription chartDescription)
        {
            if (!chartDescription.DrawYAxis)
            {
                return new RectF(float.MaxValue, float.MaxValue, float.MinValue, float.MinValue);
            }

            switch (chartDescription.Type)
            {
                case Interfaces.ChartType.Pie2D:
                case Interfaces.ChartType.Ring:
                    // Pie and ring labels are anchored at the left edge, vertically centred. They
                    // are pushed left by 5% of the chart width, so 10 px for a 200 px chart, and
                    // are measured unrotated with MiddleLeft alignment.
                    System.Drawing.PointF pieLabelPosition= new PointF(chartRect.Left, (chartRect.Top + chartRect.Bottom) / 2);
                    pieLabelPosition.X -= 0.05f * maxSize.Width;
                    // The text is measured in layout space, so the pixel anchor is converted to
                    // layout and the resulting box is converted back to pixels.
                    return _drawManager.LDC.FromLayoutToClipBoxPixel(DrawManager.GetLayoutTextBoundingRect(_drawManager.LDC.FromClipBoxPixelToLayout(pieLabelPosition), 0.0f, maxValue, ContentAlignment.MiddleLeft, chartDescription.LabelFont));
                case Interfaces.ChartType.Bars2D:
                case Interfaces.ChartType.Stack2D:
                case Interfaces.ChartType.NormalizedStackedBar:
                case Interfaces.ChartType.SemicircleInverted:
                case Interfaces.ChartType.Semicircle:
                case Interfaces.ChartType.SemicircleInvertedProportional:
                case Interfaces.ChartType.SemicircleProportional:
                case Interfaces.ChartType.PlusInverted:
                case Interfaces.ChartType.PlusInvertedNormalized:
                case Interfaces.ChartType.PlusInvertedProportional:
                case Interfaces.ChartType.Plus:
                case Interfaces.ChartType.PlusNormalized:
                case Interfaces.ChartType.PlusProportional:
                case Interfaces.ChartType.Star:
                case ChartType.Thermometer:
                    // Upright charts get the same left-side, vertically centred label as pies.
                    if(chartDescription.FaceDirection == ChartFaceDirection.Up 
                        || chartDescription.FaceDirection == ChartFaceDirection.Down)
                    {
                        System.Drawing.PointF barChartLabelPosition= new PointF(chartRect.Left, (chartRect.Top + chartRect.Bottom) / 2);
                        barChartLabelPosition.X -= 0.05f*maxSize.Width;
                        return _drawManager.LDC.FromLayoutToClipBoxPixel(DrawManager.GetLayoutTextBoundingRect(_drawManager.LDC.FromClipBoxPixelToLayout(barChartLabelPosition), 0.0f, maxValue, ContentAlignment.MiddleLeft, chartDescription.LabelFont));
                    }

                    // Sideways charts place the label below the bottom-left corner, offset down by
                    // 5% of the height and rotated -45 degrees with BottomLeft alignment, so long
                    // values slant away from the chart.
                    System.Drawing.PointF point = new PointF(chartRect.Left, chartRect.Bottom);
                    point.Y += 0.05f * maxSize.Height;
                    return _drawManager.LDC.FromLayoutToClipBoxPixel(DrawManager.GetLayoutTextBoundingRect(_drawManager.LDC.FromClipBoxPixelToLayout(point), -45.0f, maxValue, ContentAlignment.BottomLeft, chartDescription.LabelFont));
                // Types not listed, including Ring2D, report no y-axis label area.
                default:
                    return new RectF(float.MaxValue, float.MaxValue, float.MinValue, float.MinValue);
            }
        }

        
    }
}
