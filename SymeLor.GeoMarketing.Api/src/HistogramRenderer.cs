#region Using Directives

using System;
using System.Collections.Generic;
using System.Drawing;

#endregion

namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// Draws a histogram: one bar per count, scaled to the highest count, each bar coloured
    /// like the range its values fall into, with a line at the left limit of every range.
    /// </summary>
    public static class HistogramRenderer
    {
        /// <summary>
        /// A range's left limit as drawn: its index in the range array and its x position.
        /// </summary>
        public struct DrawnRangeLeftLimits
        {
            public int RangeIndex;
            public int XPosition;

            public DrawnRangeLeftLimits(int rangeIndex, int xPosition)
            {
                RangeIndex = rangeIndex;
                XPosition = xPosition;
            }
        }

        /// <summary>
        /// Draws the histogram of the whole span min to max, scaled to its highest bar.
        /// </summary>
        public static void RenderHistogram(uint[] heights, decimal min, decimal max, Range[] ranges, RangeBoundsMode mode, Graphics g, Rectangle rect, LayerType layerType)
        {
            uint maxHeight = 0;
            for (int i = 0; i < heights.Length; i++)
            {
                maxHeight = Math.Max(maxHeight, heights[i]);
            }

            int lastRightLimit = -1;
            RenderHistogramInRange(heights, maxHeight, min, max, ranges, mode, g, rect, layerType, new List<DrawnRangeLeftLimits>(), ref lastRightLimit);
        }

        /// <summary>
        /// Draws the bars, which cover the values lowerBound to upperBound, scaled to maxHeight.
        /// Fills drawnRangeLeftLimits with the left limits of the ranges that are visible, and
        /// sets lastDrawnRangeRightLimit to the x of the last range's right limit (-1 if not visible).
        /// </summary>
        public static void RenderHistogramInRange(uint[] heights, uint maxHeight, decimal lowerBound, decimal upperBound, Range[] ranges, RangeBoundsMode mode, Graphics g, Rectangle rect, LayerType layerType, List<DrawnRangeLeftLimits> drawnRangeLeftLimits, ref int lastDrawnRangeRightLimit)
        {
            drawnRangeLeftLimits.Clear();
            lastDrawnRangeRightLimit = -1;
            if (ranges == null) { ranges = new Range[0]; }

            g.FillRectangle(Brushes.White, rect);

            int count = heights.Length;
            if (count == 0) { return; }
            decimal step = (upperBound - lowerBound) / count;

            for (int i = 0; i < count; i++)
            {
                if (heights[i] == 0 || maxHeight == 0) { continue; }

                int left = rect.X + (int)((long)i * rect.Width / count);
                int right = rect.X + (int)((long)(i + 1) * rect.Width / count);
                int height = (int)Math.Ceiling((double)heights[i] * rect.Height / maxHeight);

                Color color = Color.Gray;
                int rangeIndex = FindRange(ranges, mode, lowerBound + i * step, lowerBound + (i + 1) * step);
                if (rangeIndex != -1)
                {
                    color = GetRangeColor(ranges[rangeIndex], layerType);
                }

                using (SolidBrush brush = new SolidBrush(color))
                {
                    g.FillRectangle(brush, left, rect.Bottom - height, Math.Max(1, right - left), height);
                }
            }

            // the range limits within the visible span are drawn as lines
            for (int r = 0; r < ranges.Length; r++)
            {
                int x = ValueToX(ranges[r].LowValue, lowerBound, upperBound, rect);
                if (x != -1)
                {
                    g.DrawLine(Pens.Black, x, rect.Top, x, rect.Bottom - 1);
                    drawnRangeLeftLimits.Add(new DrawnRangeLeftLimits(r, x));
                }
            }
            if (ranges.Length > 0)
            {
                int x = ValueToX(ranges[ranges.Length - 1].HighValue, lowerBound, upperBound, rect);
                if (x != -1)
                {
                    g.DrawLine(Pens.Black, x, rect.Top, x, rect.Bottom - 1);
                    lastDrawnRangeRightLimit = x;
                }
            }
        }

        /// <summary>
        /// Returns the index of the range the bar from stepLow to stepHigh belongs to, or -1.
        /// MiddleOfStep tests the middle of the bar; a mode that includes only the upper bound
        /// tests the bar's upper end against (low, high]; any other its lower end against [low, high).
        /// </summary>
        private static int FindRange(Range[] ranges, RangeBoundsMode mode, decimal stepLow, decimal stepHigh)
        {
            for (int r = 0; r < ranges.Length; r++)
            {
                Range range = ranges[r];
                bool inside;
                if ((mode & RangeBoundsMode.MiddleOfStep) != 0)
                {
                    decimal middle = (stepLow + stepHigh) / 2;
                    inside = middle >= range.LowValue && middle <= range.HighValue;
                }
                else if ((mode & RangeBoundsMode.IncludeUpper) != 0 && (mode & RangeBoundsMode.IncludeLower) == 0)
                {
                    inside = stepHigh > range.LowValue && stepHigh <= range.HighValue;
                }
                else
                {
                    inside = stepLow >= range.LowValue && stepLow < range.HighValue;
                }
                if (inside) { return r; }
            }
            return -1;
        }

        /// <summary>
        /// Points show the symbol's colour, lines the pen's, every other layer the brush's.
        /// </summary>
        private static Color GetRangeColor(Range range, LayerType layerType)
        {
            Color color;
            if (layerType == LayerType.Point)
            {
                color = range.Symbol.ActiveColor;
            }
            else if (layerType == LayerType.Line)
            {
                color = range.Pen.PredominantColor;
            }
            else
            {
                color = range.Brush.ForeColor;
            }
            // a transparent colour would hide the bar
            return (color.A == 0) ? Color.Gray : Color.FromArgb(255, color);
        }

        /// <summary>
        /// Returns the x position of value, or -1 when it lies outside lowerBound to upperBound.
        /// </summary>
        private static int ValueToX(decimal value, decimal lowerBound, decimal upperBound, Rectangle rect)
        {
            if (value < lowerBound || value > upperBound || upperBound == lowerBound) { return -1; }
            return rect.X + (int)Math.Min(rect.Width - 1, (value - lowerBound) / (upperBound - lowerBound) * rect.Width);
        }
    }
}
