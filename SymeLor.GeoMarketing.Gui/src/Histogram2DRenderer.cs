using System;
using System.Drawing;

using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// Draws a two-dimensional histogram (portfolio): one cell per count, x to the right and y
    /// upwards. A cell with objects takes the colour of the portfolio field its values fall into
    /// (symbol colour for points, pen colour for lines, brush colour otherwise), the more objects
    /// the stronger; empty cells stay white. The range limits are drawn as lines.
    /// </summary>
    internal static class Histogram2DRenderer
    {
        public static void RenderHistogram(uint[,] pixels, decimal xMin, decimal xMax, decimal yMin, decimal yMax,
            Range[] xRanges, Range[] yRanges,
            RgBrush[,] brushes, RgPen[,] pens, RgSymbol[,] symbols,
            RangeBoundsMode xMode, RangeBoundsMode yMode,
            Graphics g, Rectangle rect, LayerType layerType)
        {
            g.FillRectangle(System.Drawing.Brushes.White, rect);

            int xCount = pixels.GetLength(0);
            int yCount = pixels.GetLength(1);
            if (xCount == 0 || yCount == 0)
                return;

            uint maxCount = 0;
            foreach (uint count in pixels)
                maxCount = Math.Max(maxCount, count);
            if (maxCount == 0)
                return;

            decimal xStep = (xMax - xMin) / xCount;
            decimal yStep = (yMax - yMin) / yCount;

            for (int i = 0; i < xCount; i++)
            {
                int xRange = findRange(xRanges, xMode, xMin + i * xStep, xMin + (i + 1) * xStep);
                int left = rect.X + (int)((long)i * rect.Width / xCount);
                int right = rect.X + (int)((long)(i + 1) * rect.Width / xCount);
                for (int j = 0; j < yCount; j++)
                {
                    uint count = pixels[i, j];
                    if (count == 0)
                        continue;

                    int yRange = findRange(yRanges, yMode, yMin + j * yStep, yMin + (j + 1) * yStep);
                    Color color = Color.Gray;
                    if (xRange != -1 && yRange != -1)
                        color = getFieldColor(brushes, pens, symbols, xRange, yRange, layerType);

                    // at least a quarter of the colour, so single objects stay visible
                    int alpha = 64 + (int)(191L * count / maxCount);
                    int bottom = rect.Bottom - (int)((long)j * rect.Height / yCount);
                    int top = rect.Bottom - (int)((long)(j + 1) * rect.Height / yCount);
                    using (SolidBrush brush = new SolidBrush(Color.FromArgb(alpha, color)))
                    {
                        g.FillRectangle(brush, left, top, Math.Max(1, right - left), Math.Max(1, bottom - top));
                    }
                }
            }

            // range limits
            if (xRanges != null && xMax != xMin)
            {
                foreach (Range r in xRanges)
                {
                    if (r.LowValue > xMin && r.LowValue < xMax)
                    {
                        int x = rect.X + (int)((r.LowValue - xMin) / (xMax - xMin) * rect.Width);
                        g.DrawLine(Pens.Black, x, rect.Top, x, rect.Bottom - 1);
                    }
                }
            }
            if (yRanges != null && yMax != yMin)
            {
                foreach (Range r in yRanges)
                {
                    if (r.LowValue > yMin && r.LowValue < yMax)
                    {
                        int y = rect.Bottom - (int)((r.LowValue - yMin) / (yMax - yMin) * rect.Height);
                        g.DrawLine(Pens.Black, rect.Left, y, rect.Right - 1, y);
                    }
                }
            }
        }

        /// <summary>
        /// Index of the range the step stepLow to stepHigh belongs to, or -1. A mode that includes
        /// only the upper bound tests the step's upper end against (low, high], any other its lower
        /// end against [low, high).
        /// </summary>
        private static int findRange(Range[] ranges, RangeBoundsMode mode, decimal stepLow, decimal stepHigh)
        {
            if (ranges == null)
                return -1;
            bool upperOnly = (mode & RangeBoundsMode.IncludeUpper) != 0 && (mode & RangeBoundsMode.IncludeLower) == 0;
            for (int r = 0; r < ranges.Length; r++)
            {
                bool inside = upperOnly
                    ? stepHigh > ranges[r].LowValue && stepHigh <= ranges[r].HighValue
                    : stepLow >= ranges[r].LowValue && stepLow < ranges[r].HighValue;
                if (inside)
                    return r;
            }
            return -1;
        }

        private static Color getFieldColor(RgBrush[,] brushes, RgPen[,] pens, RgSymbol[,] symbols, int x, int y, LayerType layerType)
        {
            Color color = Color.Gray;
            if (layerType == LayerType.Point && symbols != null && x < symbols.GetLength(0) && y < symbols.GetLength(1) && symbols[x, y] != null)
                color = symbols[x, y].ActiveColor;
            else if (layerType == LayerType.Line && pens != null && x < pens.GetLength(0) && y < pens.GetLength(1) && pens[x, y] != null)
                color = pens[x, y].PredominantColor;
            else if (brushes != null && x < brushes.GetLength(0) && y < brushes.GetLength(1) && brushes[x, y] != null)
                color = brushes[x, y].ForeColor;
            // a transparent colour would hide the cell
            return color.A == 0 ? Color.Gray : Color.FromArgb(255, color);
        }
    }
}
