/*
 * Draws the PDF legend entry that shows how chart size relates to value for one partial chart:
 * three outline shapes of decreasing size, each labelled with the value it stands for. The method
 * reads the partial chart's maximum size and type. It then takes the value to illustrate from
 * per-chart arrays, read after CacheExtrema runs: the maximum sum, the first maximum, the largest
 * maximum or the maximum span. ScaleLegendSizeNice adjusts value and size together before each
 * shape is drawn. Shapes and label anchors are built in layout coordinates and converted to page
 * coordinates of legend.Page with PdfHelper.ToPdfCoords just before drawing.
 */
using System;
using System.Drawing;

using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Compatibility;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Filters;

using Infragistics.Documents.Reports.Report;
using Infragistics.Documents.Reports.Graphics;
using Brush = Infragistics.Documents.Reports.Graphics.Brush;
using Point = System.Drawing.Point;
using PointF = System.Drawing.PointF;
using SizeF = System.Drawing.SizeF;
using RectangleF = System.Drawing.RectangleF;
using ContentAlignment = System.Drawing.ContentAlignment;

namespace SymeLor.GeoMarketing.Backend.Renderers
{
    public partial class ChartRenderer : IBackendRenderer
    {
        /// <summary>
        /// rect is a layout rectangle whose Top lies above its Bottom; the code adds a height to
        /// Bottom to get a top edge, as in new RectF(left, Bottom + size, right, Bottom). Each case
        /// rewrites rect.Top and rect.Bottom, and every later step in that case works on the shrunk
        /// rectangle. A chart type without a case draws nothing, but the pen, font and brush below
        /// are still assigned on igraphics.
        /// </summary>
        internal void DrawLegendSizeIllustration( MapLegendElement legend, Map map, IGraphics igraphics, Infragistics.Documents.Reports.Utils.FileBuffer fileBuffer, int chartIndex, RectF rect, FontDescription font)
        {
            // Runs before any of the per-chart arrays _maxSum, _maxima or _maxSpan is read in the
            // cases below.
            CacheExtrema();
            // maxSize is the largest size a chart of this partial chart can take, and it is the
            // starting size for the largest legend shape.
            float maxSize = _data.PartialCharts[chartIndex].MaximumChartSize;
            // With Geo size fixation the maximum size is in map units. It is converted to layout
            // units through the layer's map so that it is in the same units as rect.AbsHeight,
            // which every case scales against.
            if (_data.PartialCharts[chartIndex].SizeFixation == SizeFixationType.Geo)
                maxSize = (float)_mapLayer.Map.GeoToLayout(_data.PartialCharts[chartIndex].MaximumChartSize);

            // Pen, font and brush are set once for the whole legend entry. Every shape below is
            // drawn with PaintMode.Stroke only, using the first pen of the default pen
            // description. Labels use the given font and a brush built from the same font
            // description.
            igraphics.Pen = PdfHelper.ToPdfPens(PenDescription.CreateDefault())[0];
            igraphics.Font = PdfHelper.ToPdfFont(font);
            igraphics.Brush = PdfHelper.ToPdfBrush(font);

            // Every case follows one pattern. The largest shape is scaled against the full rect
            // height, the second against two thirds or half of the first size, and the third
            // against half of the second. Because ScaleLegendSizeNice takes the value and the size
            // by ref, each call starts from what the previous call left in them, so the label
            // always matches the size it is drawn with. Each label sits to the right of the widest
            // shape, offset by font.Size, at the top edge of its own shape, with coordinates
            // truncated to int.
            switch (_data.PartialCharts[chartIndex].Type)
            {

                case ChartType.Pie3DChart:
                case ChartType.Pie2DChart:
                case ChartType.Pie3DExplodedChart:
                case ChartType.Pie2DExplodedChart:
                case ChartType.Pie3DStackedChart:
                case ChartType.Pie2DStackedChart:
                case ChartType.MiniPie3DChart:
                    {
                        // Pie-type charts are illustrated with the largest sum over all segments,
                        // since the whole pie's size stands for the total.
                        decimal maximumSum = _maxSum[chartIndex];
                        // The size is divided by 1 + ExplosionFactor for every pie type in this
                        // group except MiniPie3DChart. For example, a maximum size of 60 with a
                        // factor of 0.2 becomes 50.
                        if (_data.PartialCharts[chartIndex].Type != ChartType.MiniPie3DChart)
                            maxSize /= (1.0f + _data.PartialCharts[chartIndex].ExplosionFactor);
                        // The first call scales against the full height of rect. The returned
                        // count is used as the decimals in the "n" format of the label, so a count
                        // of 2 formats a value as "{0:n2}", with group separators taken from the
                        // current culture.
                        int decimals = ScaleLegendSizeNice(ref maximumSum, ref maxSize, rect.AbsHeight, 2);

                        // Moving Top down and Bottom up by the same upshift shrinks rect to a
                        // height of exactly maxSize, centred on its old middle. For example,
                        // AbsHeight 30 and maxSize 20 give an upshift of 5 and a new height of 20.
                        // If maxSize exceeds AbsHeight, upshift is negative and rect grows
                        // instead.
                        float upshift = (rect.AbsHeight - maxSize) / 2;
                        rect.Top = rect.Top - upshift;
                        rect.Bottom = rect.Bottom + upshift;
                        // The largest circle's bounding box is a square of side rect.AbsHeight,
                        // which now equals the scaled size, placed at rect.Left.
                        RectangleF absRect = PdfHelper.ToPdfCoords(new RECTANGLE(new RectF(rect.Left, rect.Top, rect.Left + rect.AbsHeight, rect.Bottom)), legend.Page);
                        igraphics.DrawEllipse(absRect.X, absRect.Y, absRect.Width, absRect.Height, PaintMode.Stroke);
                        // The label's left edge is the circle's right edge plus font.Size. Its top
                        // is the circle's top.
                        PdfHelper.DrawText(igraphics, igraphics.Font, string.Format("{0:n" + decimals + "}", maximumSum), PdfHelper.ToPdfCoords(new Point((int)(rect.Left + rect.AbsHeight + font.Size), (int)(rect.Top)), legend.Page), ContentAlignment.TopLeft);

                        // The second circle targets two thirds of the largest scaled size; a
                        // largest size of 30 gives a target of 20.
                        decimals = ScaleLegendSizeNice(ref maximumSum, ref maxSize, maxSize * 2 / 3, 2);

                        // The smaller circles share the horizontal centre rect.Left +
                        // rect.AbsHeight / 2 and stand on rect.Bottom, reaching up to Bottom +
                        // maxSize. The three circles therefore nest and touch at their lowest
                        // point.
                        absRect = PdfHelper.ToPdfCoords(new RECTANGLE(new RectF(
                            rect.Left + rect.AbsHeight / 2 - maxSize / 2,
                            rect.Bottom + maxSize,
                            rect.Left + rect.AbsHeight / 2 + maxSize / 2,
                            rect.Bottom)), legend.Page);
                        igraphics.DrawEllipse(absRect.X, absRect.Y, absRect.Width, absRect.Height, PaintMode.Stroke);
                        PdfHelper.DrawText(igraphics, igraphics.Font, string.Format("{0:n" + decimals + "}", maximumSum), PdfHelper.ToPdfCoords(new Point((int)(rect.Left + rect.AbsHeight + font.Size), (int)(rect.Bottom + maxSize)), legend.Page), ContentAlignment.TopLeft);

                        // The third target is half of the second size, which is about one third of
                        // the largest. A largest size of 30 gives targets of 20 and then 10.
                        decimals = ScaleLegendSizeNice(ref maximumSum, ref maxSize, maxSize / 2, 2);

                        absRect = PdfHelper.ToPdfCoords(new RECTANGLE(new RectF(
                            rect.Left + rect.AbsHeight / 2 - maxSize / 2,
                            rect.Bottom + maxSize,
                            rect.Left + rect.AbsHeight / 2 + maxSize / 2,
                            rect.Bottom)), legend.Page);
                        igraphics.DrawEllipse(absRect.X, absRect.Y, absRect.Width, absRect.Height, PaintMode.Stroke);
                        PdfHelper.DrawText(igraphics, igraphics.Font, string.Format("{0:n" + decimals + "}", maximumSum), PdfHelper.ToPdfCoords(new Point((int)(rect.Left + rect.AbsHeight + font.Size), (int)(rect.Bottom + maxSize)), legend.Page), ContentAlignment.TopLeft);
                        break;
                    }
               
                // These two types use the same sizes and boxes as the full pies, but draw arcs.
                // Here the ExplosionFactor division is applied to both types without exception.
                case ChartType.Pie3DSupportRatiosChart:
                case ChartType.Pie3DAppMixChart:
                    {
                        decimal maximumSum = _maxSum[chartIndex];
                        maxSize /= (1.0f + _data.PartialCharts[chartIndex].ExplosionFactor);
                        int decimals = ScaleLegendSizeNice(ref maximumSum, ref maxSize, rect.AbsHeight, 2);

                        float upshift = (rect.AbsHeight - maxSize) / 2;
                        rect.Top = rect.Top - upshift;
                        rect.Bottom = rect.Bottom + upshift;
                        // This case passes the RectF to ToPdfCoords directly rather than wrapping
                        // it in a RECTANGLE as the full-pie case does.
                        RectangleF absRect = PdfHelper.ToPdfCoords(new RectF(rect.Left, rect.Top, rect.Left + rect.AbsHeight, rect.Bottom), legend.Page);
                        // DrawArc is called with the angles 90 and 270 on the same bounding box a
                        // full circle would use, so only an arc is drawn rather than a closed
                        // ellipse.
                        igraphics.DrawArc(absRect.X, absRect.Y, absRect.Width, absRect.Height, (float)90, (float)270, PaintMode.Stroke);
                        // The label's left edge is the circle's horizontal centre plus font.Size,
                        // not its right edge as in the full-pie case. The two smaller labels keep
                        // the same x.
                        PdfHelper.DrawText(igraphics, igraphics.Font, string.Format("{0:n" + decimals + "}", maximumSum), PdfHelper.ToPdfCoords(new Point((int)(rect.Left + rect.AbsHeight / 2 + font.Size), (int)(rect.Top)), legend.Page), ContentAlignment.TopLeft);

                        // The second target is two thirds of the largest size, as in the full-pie
                        // case.
                        decimals = ScaleLegendSizeNice(ref maximumSum, ref maxSize, maxSize * 2 / 3, 2);

                        absRect = PdfHelper.ToPdfCoords(new RectF(
                            rect.Left + rect.AbsHeight / 2 - maxSize / 2,
                            rect.Bottom + maxSize,
                            rect.Left + rect.AbsHeight / 2 + maxSize / 2,
                            rect.Bottom), legend.Page);
                        igraphics.DrawArc(absRect.X, absRect.Y, absRect.Width, absRect.Height, (float)90, (float)270, PaintMode.Stroke);
                        PdfHelper.DrawText(igraphics, igraphics.Font, string.Format("{0:n" + decimals + "}", maximumSum), PdfHelper.ToPdfCoords(new Point((int)(rect.Left + rect.AbsHeight / 2 + font.Size), (int)(rect.Bottom + maxSize)), legend.Page), ContentAlignment.TopLeft);

                        decimals = ScaleLegendSizeNice(ref maximumSum, ref maxSize, maxSize / 2, 2);

                        absRect = PdfHelper.ToPdfCoords(new RectF(
                            rect.Left + rect.AbsHeight / 2 - maxSize / 2,
                            rect.Bottom + maxSize,
                            rect.Left + rect.AbsHeight / 2 + maxSize / 2,
                            rect.Bottom), legend.Page);
                        igraphics.DrawArc(absRect.X, absRect.Y, absRect.Width, absRect.Height, (float)90, (float)270, PaintMode.Stroke);
                        PdfHelper.DrawText(igraphics, igraphics.Font, string.Format("{0:n" + decimals + "}", maximumSum), PdfHelper.ToPdfCoords(new Point((int)(rect.Left + rect.AbsHeight / 2 + font.Size), (int)(rect.Bottom + maxSize)), legend.Page), ContentAlignment.TopLeft);
                        break;
                    }
                // Circle charts are illustrated with the first entry of _maxima for this chart
                // rather than a sum. They pass 3 as the last scaling argument, and no explosion
                // adjustment is made.
                case ChartType.Circle2DChart:
                    {
                        decimal maxVal = _maxima[chartIndex][0];
                        // The first call scales against the full rect height; value and size both
                        // come back through ref.
                        int decimals = ScaleLegendSizeNice(ref maxVal, ref maxSize, rect.AbsHeight, 3);
                        float upshift = (rect.AbsHeight - maxSize) / 2;
                        rect.Top = rect.Top - upshift;
                        rect.Bottom = rect.Bottom + upshift;
                        RectangleF absRect = PdfHelper.ToPdfCoords(new RECTANGLE(new RectF(rect.Left, rect.Top, rect.Left + rect.AbsHeight, rect.Bottom)), legend.Page);
                        igraphics.DrawEllipse(absRect.X, absRect.Y, absRect.Width, absRect.Height, PaintMode.Stroke);
                        PdfHelper.DrawText(igraphics, igraphics.Font, string.Format("{0:n" + decimals + "}", maxVal), PdfHelper.ToPdfCoords(new Point((int)(rect.Left + rect.AbsHeight + font.Size), (int)(rect.Top)), legend.Page), ContentAlignment.TopLeft);

                        // The second circle targets two thirds of the largest size and keeps the
                        // first circle's horizontal centre.
                        decimals = ScaleLegendSizeNice(ref maxVal, ref maxSize, maxSize * 2 / 3, 3);

                        absRect = PdfHelper.ToPdfCoords(new RECTANGLE(new RectF(
                            rect.Left + rect.AbsHeight / 2 - maxSize / 2,
                            rect.Bottom + maxSize,
                            rect.Left + rect.AbsHeight / 2 + maxSize / 2,
                            rect.Bottom)), legend.Page);
                        igraphics.DrawEllipse(absRect.X, absRect.Y, absRect.Width, absRect.Height, PaintMode.Stroke);
                        PdfHelper.DrawText(igraphics, igraphics.Font, string.Format("{0:n" + decimals + "}", maxVal), PdfHelper.ToPdfCoords(new Point((int)(rect.Left + rect.AbsHeight + font.Size), (int)(rect.Bottom + maxSize)), legend.Page), ContentAlignment.TopLeft);

                        // The third target is half of the second size. Its rectangle is passed to
                        // ToPdfCoords without the RECTANGLE wrapper used for the first two.
                        decimals = ScaleLegendSizeNice(ref maxVal, ref maxSize, maxSize / 2, 3);

                        absRect = PdfHelper.ToPdfCoords(new RectF(
                            rect.Left + rect.AbsHeight / 2 - maxSize / 2,
                            rect.Bottom + maxSize,
                            rect.Left + rect.AbsHeight / 2 + maxSize / 2,
                            rect.Bottom), legend.Page);
                        igraphics.DrawEllipse(absRect.X, absRect.Y, absRect.Width, absRect.Height, PaintMode.Stroke);
                        PdfHelper.DrawText(igraphics, igraphics.Font, string.Format("{0:n" + decimals + "}", maxVal), PdfHelper.ToPdfCoords(new Point((int)(rect.Left + rect.AbsHeight + font.Size), (int)(rect.Bottom + maxSize)), legend.Page), ContentAlignment.TopLeft);
                        break;
                    }
                // MiniCylinder3D draws a box for the largest size and plain rectangles for the two
                // smaller sizes, all labelled with the first maximum.
                case ChartType.MiniCylinder3DChart:
                    {
                        decimal maxVal = _maxima[chartIndex][0];
                        // The size is divided by the square root of 2 before scaling, so a maximum
                        // of 40 becomes about 28.3.
                        maxSize /= (float)Math.Sqrt(2);
                        // The top is reset to two thirds of the original height above the bottom,
                        // before any scaling. For example, a rect 30 high becomes 20 high, and
                        // that reduced height is the target for the first scaling call.
                        rect.Top = rect.Bottom + rect.AbsHeight / 1.5f;
                        int decimals = ScaleLegendSizeNice(ref maxVal, ref maxSize, rect.AbsHeight, 3);
                        // The same symmetric shrink as in the other cases sets rect's height to
                        // the scaled size.
                        float upshift = (rect.AbsHeight - maxSize) / 2;
                        rect.Top = rect.Top - upshift;
                        rect.Bottom = rect.Bottom + upshift;

                        // The box's front is a square whose side is the shrunk height, converted
                        // from layout units to points with UnitConverter.LayoutUnitsToPoint. The
                        // same value is passed for all three size arguments of DrawBoxPdf.
                        SizeF rectSize = new SizeF((float)UnitConverter.LayoutUnitsToPoint(rect.AbsHeight), (float)UnitConverter.LayoutUnitsToPoint(rect.AbsHeight));
                        // The brush is cleared only around the DrawBoxPdf call and then put back,
                        // so the following DrawText calls still get the brush built from the font
                        // description.
                        Brush backup = igraphics.Brush;
                        igraphics.Brush = null;
                        // The box is anchored at the bottom-left corner of the shrunk rect,
                        // converted to page coordinates.
                        DrawBoxPdf(igraphics, true, PdfHelper.ToPdfCoords(new PointF(rect.Left, rect.Bottom), legend.Page), rectSize.Width, rectSize.Height, rectSize.Width);
                        igraphics.Brush = backup;
                        // This label, and the two below it, start 1.5 rect heights to the right of
                        // rect.Left plus font.Size, further right than in the flat cases.
                        PdfHelper.DrawText(igraphics, igraphics.Font, string.Format("{0:n" + decimals + "}", maxVal),
                            PdfHelper.ToPdfCoords(new Point((int)(rect.Left + 1.5f * rect.AbsHeight + font.Size), (int)(rect.Top)), legend.Page), ContentAlignment.TopLeft);

                        // The second shape targets two thirds of the largest size and is drawn as
                        // a plain stroked rectangle, not a box.
                        decimals = ScaleLegendSizeNice(ref maxVal, ref maxSize, maxSize * 2 / 3, 3);
                        // The smaller rectangles are centred on rect.Left + rect.AbsHeight / 2,
                        // stand on rect.Bottom and are maxSize wide and high.
                        RectangleF absRect = PdfHelper.ToPdfCoords(new RectF(
                           rect.Left + rect.AbsHeight / 2 - maxSize / 2,
                           rect.Bottom + maxSize,
                           rect.Left + rect.AbsHeight / 2 + maxSize / 2,
                           rect.Bottom), legend.Page);
                        igraphics.DrawRectangle(absRect.X, absRect.Y, absRect.Width, absRect.Height, PaintMode.Stroke);
                        PdfHelper.DrawText(igraphics, igraphics.Font, string.Format("{0:n" + decimals + "}", maxVal),
                            PdfHelper.ToPdfCoords(new Point((int)(rect.Left + 1.5f * rect.AbsHeight + font.Size), (int)(rect.Bottom + maxSize)), legend.Page), ContentAlignment.TopLeft);

                        // The third target is half of the second size; a largest size of 30 gives
                        // 20 and then 10.
                        decimals = ScaleLegendSizeNice(ref maxVal, ref maxSize, maxSize / 2, 3);
                        absRect = PdfHelper.ToPdfCoords(new RectF(
                            rect.Left + rect.AbsHeight / 2 - maxSize / 2,
                            rect.Bottom + maxSize,
                            rect.Left + rect.AbsHeight / 2 + maxSize / 2,
                            rect.Bottom), legend.Page);
                        igraphics.DrawRectangle(absRect.X, absRect.Y, absRect.Width, absRect.Height, PaintMode.Stroke);
                        PdfHelper.DrawText(igraphics, igraphics.Font, string.Format("{0:n" + decimals + "}", maxVal),
                            PdfHelper.ToPdfCoords(new Point((int)(rect.Left + 1.5f * rect.AbsHeight + font.Size), (int)(rect.Bottom + maxSize)), legend.Page), ContentAlignment.TopLeft);
                        break;
                    }
                // MiniRect3D draws three stroked squares labelled with the maximum sum, with no
                // explosion adjustment.
                case ChartType.MiniRect3DChart:
                    {
                        decimal maximumSum = _maxSum[chartIndex];
                        int decimals = ScaleLegendSizeNice(ref maximumSum, ref maxSize, rect.AbsHeight, 2);

                        float upshift = (rect.AbsHeight - maxSize) / 2;
                        rect.Top = rect.Top - upshift;
                        rect.Bottom = rect.Bottom + upshift;
                        // The largest square has side rect.AbsHeight and starts at rect.Left; the
                        // two smaller squares are centred under its middle.
                        RectangleF absRect = PdfHelper.ToPdfCoords(new RectF(
                            rect.Left,
                            rect.Top,
                            rect.Left + rect.AbsHeight,
                            rect.Bottom), legend.Page);
                        igraphics.DrawRectangle(absRect.X, absRect.Y, absRect.Width, absRect.Height, PaintMode.Stroke);
                        PdfHelper.DrawText(igraphics, igraphics.Font, string.Format("{0:n" + decimals + "}", maximumSum), PdfHelper.ToPdfCoords(new Point((int)(rect.Left + rect.AbsHeight + font.Size), (int)(rect.Top)), legend.Page), ContentAlignment.TopLeft);

                        // The second square targets two thirds of the largest size.
                        decimals = ScaleLegendSizeNice(ref maximumSum, ref maxSize, maxSize * 2 / 3, 2);

                        absRect = PdfHelper.ToPdfCoords(new RectF(
                            rect.Left + rect.AbsHeight / 2 - maxSize / 2,
                            rect.Bottom + maxSize,
                            rect.Left + rect.AbsHeight / 2 + maxSize / 2,
                            rect.Bottom), legend.Page);
                        igraphics.DrawRectangle(absRect.X, absRect.Y, absRect.Width, absRect.Height, PaintMode.Stroke);
                        PdfHelper.DrawText(igraphics, igraphics.Font, string.Format("{0:n" + decimals + "}", maximumSum), PdfHelper.ToPdfCoords(new Point((int)(rect.Left + rect.AbsHeight + font.Size), (int)(rect.Bottom + maxSize)), legend.Page), ContentAlignment.TopLeft);

                        // The third square targets half of the second size.
                        decimals = ScaleLegendSizeNice(ref maximumSum, ref maxSize, maxSize / 2, 2);

                        absRect = PdfHelper.ToPdfCoords(new RectF(
                            rect.Left + rect.AbsHeight / 2 - maxSize / 2,
                            rect.Bottom + maxSize,
                            rect.Left + rect.AbsHeight / 2 + maxSize / 2,
                            rect.Bottom), legend.Page);
                        igraphics.DrawRectangle(absRect.X, absRect.Y, absRect.Width, absRect.Height, PaintMode.Stroke);
                        PdfHelper.DrawText(igraphics, igraphics.Font, string.Format("{0:n" + decimals + "}", maximumSum), PdfHelper.ToPdfCoords(new Point((int)(rect.Left + rect.AbsHeight + font.Size), (int)(rect.Bottom + maxSize)), legend.Page), ContentAlignment.TopLeft);
                        break;
                    }
                // DifRect2D uses the same square geometry as MiniRect3D, but takes the first entry
                // of _maxima as its value.
                case ChartType.DifRect2DChart:
                    {
                        decimal maxVal = _maxima[chartIndex][0];
                        // The first square is scaled against the full rect height with 2 as the
                        // last argument.
                        int decimals = ScaleLegendSizeNice(ref maxVal, ref maxSize, rect.AbsHeight, 2);

                        float upshift = (rect.AbsHeight - maxSize) / 2;
                        rect.Top = rect.Top - upshift;
                        rect.Bottom = rect.Bottom + upshift;
                        RectangleF absRect = PdfHelper.ToPdfCoords(new RectF(
                            rect.Left,
                            rect.Top,
                            rect.Left + rect.AbsHeight,
                            rect.Bottom), legend.Page);
                        igraphics.DrawRectangle(absRect.X, absRect.Y, absRect.Width, absRect.Height, PaintMode.Stroke);
                        PdfHelper.DrawText(igraphics, igraphics.Font, string.Format("{0:n" + decimals + "}", maxVal), PdfHelper.ToPdfCoords(new Point((int)(rect.Left + rect.AbsHeight + font.Size), (int)(rect.Top)), legend.Page), ContentAlignment.TopLeft);

                        // The second square targets two thirds of the largest size; the third
                        // targets half of that.
                        decimals = ScaleLegendSizeNice(ref maxVal, ref maxSize, maxSize * 2 / 3, 2);

                        absRect = PdfHelper.ToPdfCoords(new RectF(
                            rect.Left + rect.AbsHeight / 2 - maxSize / 2,
                            rect.Bottom + maxSize,
                            rect.Left + rect.AbsHeight / 2 + maxSize / 2,
                            rect.Bottom), legend.Page);
                        igraphics.DrawRectangle(absRect.X, absRect.Y, absRect.Width, absRect.Height, PaintMode.Stroke);
                        PdfHelper.DrawText(igraphics, igraphics.Font, string.Format("{0:n" + decimals + "}", maxVal), PdfHelper.ToPdfCoords(new Point((int)(rect.Left + rect.AbsHeight + font.Size), (int)(rect.Bottom + maxSize)), legend.Page), ContentAlignment.TopLeft);

                        decimals = ScaleLegendSizeNice(ref maxVal, ref maxSize, maxSize / 2, 2);

                        absRect = PdfHelper.ToPdfCoords(new RectF(
                            rect.Left + rect.AbsHeight / 2 - maxSize / 2,
                            rect.Bottom + maxSize,
                            rect.Left + rect.AbsHeight / 2 + maxSize / 2,
                            rect.Bottom), legend.Page);
                        igraphics.DrawRectangle(absRect.X, absRect.Y, absRect.Width, absRect.Height, PaintMode.Stroke);
                        PdfHelper.DrawText(igraphics, igraphics.Font, string.Format("{0:n" + decimals + "}", maxVal), PdfHelper.ToPdfCoords(new Point((int)(rect.Left + rect.AbsHeight + font.Size), (int)(rect.Bottom + maxSize)), legend.Page), ContentAlignment.TopLeft);
                        break;
                    }
                // Hexagon types draw three stroked triangles whose height is the scaled size,
                // labelled with the maximum sum.
                case ChartType.Hexagon2DChart:
                case ChartType.MiniHexagon2DChart:
                    {
                        decimal maxVal = _maxSum[chartIndex];
                        int decimals = ScaleLegendSizeNice(ref maxVal, ref maxSize, rect.AbsHeight, 2);

                        float upshift = (rect.AbsHeight - maxSize) / 2;
                        rect.Top = rect.Top - upshift;
                        rect.Bottom = rect.Bottom + upshift;

                        // One three-point array is reused for all three triangles. points[0] and
                        // points[1] keep Y = rect.Bottom throughout, so later triangles change
                        // only the base ends and the apex height.
                        PointF[] points = new PointF[3];
                        // The base width is the triangle's height divided by SIN_PI_3.
                        float width = maxSize / SIN_PI_3;
                        points[0].X = rect.Left;
                        points[0].Y = points[1].Y = rect.Bottom;
                        points[1].X = rect.Left + width;
                        // mid is the horizontal centre of the largest triangle. The two smaller
                        // triangles are centred on it, so all three share one base line and one
                        // axis.
                        float mid = rect.Left + width / 2;
                        points[2].X = mid;
                        // The apex of the largest triangle sits at rect.Top, which is maxSize
                        // above rect.Bottom after the shrink.
                        points[2].Y = rect.Top;
                        Infragistics.Documents.Reports.Graphics.Point[] gfxPoints = PdfHelper.ToPdfCoords(points, legend.Page);
                        igraphics.DrawPolygon(gfxPoints, PaintMode.Stroke);
                        // The label's x uses rect.AbsHeight / SIN_PI_3, which equals the largest
                        // base width because AbsHeight now equals the scaled size. The label
                        // therefore starts font.Size to the right of the widest triangle's base
                        // end.
                        PdfHelper.DrawText(igraphics, igraphics.Font, string.Format("{0:n" + decimals + "}", maxVal), PdfHelper.ToPdfCoords(new Point((int)(rect.Left + rect.AbsHeight / SIN_PI_3 + font.Size), (int)(rect.Top)), legend.Page), ContentAlignment.TopLeft);

                        decimals = ScaleLegendSizeNice(ref maxVal, ref maxSize, maxSize * 2 / 3, 2);

                        // The base is recomputed from the new size, with its ends at mid ± width /
                        // 2.
                        width = maxSize / SIN_PI_3;
                        points[0].X = mid - width / 2;
                        points[1].X = mid + width / 2;
                        // The apex moves down to Bottom + maxSize, while points[2].X stays at mid
                        // from the first triangle.
                        points[2].Y = rect.Bottom + maxSize;
                        gfxPoints = PdfHelper.ToPdfCoords(points, legend.Page);
                        igraphics.DrawPolygon(gfxPoints, PaintMode.Stroke);
                        PdfHelper.DrawText(igraphics, igraphics.Font, string.Format("{0:n" + decimals + "}", maxVal), PdfHelper.ToPdfCoords(new Point((int)(rect.Left + rect.AbsHeight / SIN_PI_3 + font.Size), (int)(rect.Bottom + maxSize)), legend.Page), ContentAlignment.TopLeft);

                        // The third triangle targets half of the second size and reuses the same
                        // base line and centre.
                        decimals = ScaleLegendSizeNice(ref maxVal, ref maxSize, maxSize / 2, 2);

                        width = maxSize / SIN_PI_3;
                        points[0].X = mid - width / 2;
                        points[1].X = mid + width / 2;
                        points[2].Y = rect.Bottom + maxSize;
                        gfxPoints = PdfHelper.ToPdfCoords(points, legend.Page);
                        igraphics.DrawPolygon(gfxPoints, PaintMode.Stroke);
                        PdfHelper.DrawText(igraphics, igraphics.Font, string.Format("{0:n" + decimals + "}", maxVal), PdfHelper.ToPdfCoords(new Point((int)(rect.Left + rect.AbsHeight / SIN_PI_3 + font.Size), (int)(rect.Bottom + maxSize)), legend.Page), ContentAlignment.TopLeft);
                        break;
                    }
                // PieBar draws ellipses twice as wide as they are high, labelled with the maximum
                // sum.
                case ChartType.PieBarChart:
                    {
                        decimal maximumSum = _maxSum[chartIndex];
                        // The size is divided first by 1 + ExplosionFactor and then by 2. A
                        // maximum of 60 with a factor of 0.2 becomes 50 and then 25 before
                        // scaling.
                        maxSize /= (1.0f + _data.PartialCharts[chartIndex].ExplosionFactor);
                        maxSize /= 2;
                        int decimals = ScaleLegendSizeNice(ref maximumSum, ref maxSize, rect.AbsHeight, 2);

                        float upshift = (rect.AbsHeight - maxSize) / 2;
                        rect.Top = rect.Top - upshift;
                        rect.Bottom = rect.Bottom + upshift;
                        // The largest ellipse spans 2 × rect.AbsHeight horizontally and
                        // rect.AbsHeight vertically from rect.Left.
                        RectangleF absRect = PdfHelper.ToPdfCoords(new RECTANGLE(new RectF(
                            rect.Left,
                            rect.Top,
                            rect.Left + 2 * rect.AbsHeight,
                            rect.Bottom)), legend.Page);
                        igraphics.DrawEllipse(absRect.X, absRect.Y, absRect.Width, absRect.Height, PaintMode.Stroke);
                        // The label starts font.Size to the right of the widest ellipse's right
                        // edge, at Left + 2 × AbsHeight.
                        PdfHelper.DrawText(igraphics, igraphics.Font, string.Format("{0:n" + decimals + "}", maximumSum),
                            PdfHelper.ToPdfCoords(new Point((int)(rect.Left + 2 * rect.AbsHeight + font.Size), (int)(rect.Top)), legend.Page), ContentAlignment.TopLeft);

                        decimals = ScaleLegendSizeNice(ref maximumSum, ref maxSize, maxSize * 2 / 3, 2);

                        // The smaller ellipses are centred on rect.Left + rect.AbsHeight, the
                        // centre of the largest. Each is 2 × maxSize wide and maxSize high, and
                        // stands on rect.Bottom.
                        absRect = PdfHelper.ToPdfCoords(new RECTANGLE(new RectF(
                            rect.Left + rect.AbsHeight - maxSize,
                            rect.Bottom + maxSize,
                            rect.Left + rect.AbsHeight + maxSize,
                            rect.Bottom)), legend.Page);
                        igraphics.DrawEllipse(absRect.X, absRect.Y, absRect.Width, absRect.Height, PaintMode.Stroke);
                        PdfHelper.DrawText(igraphics, igraphics.Font, string.Format("{0:n" + decimals + "}", maximumSum),
                            PdfHelper.ToPdfCoords(new Point((int)(rect.Left + 2 * rect.AbsHeight + font.Size), (int)(rect.Bottom + maxSize)), legend.Page), ContentAlignment.TopLeft);

                        // The third ellipse targets half of the second size.
                        decimals = ScaleLegendSizeNice(ref maximumSum, ref maxSize, maxSize / 2, 2);

                        absRect = PdfHelper.ToPdfCoords(new RECTANGLE(new RectF(
                            rect.Left + rect.AbsHeight - maxSize,
                            rect.Bottom + maxSize,
                            rect.Left + rect.AbsHeight + maxSize,
                            rect.Bottom)), legend.Page);
                        igraphics.DrawEllipse(absRect.X, absRect.Y, absRect.Width, absRect.Height, PaintMode.Stroke);
                        PdfHelper.DrawText(igraphics, igraphics.Font, string.Format("{0:n" + decimals + "}", maximumSum),
                            PdfHelper.ToPdfCoords(new Point((int)(rect.Left + 2 * rect.AbsHeight + font.Size), (int)(rect.Bottom + maxSize)), legend.Page), ContentAlignment.TopLeft);
                        break;
                    }

                // PieBar2DAppMix uses the PieBar sizes and boxes but draws arcs with the angles 90
                // and 270 instead of full ellipses.
                case ChartType.PieBar2DAppMixChart:
                    {
                        decimal maximumSum = _maxSum[chartIndex];
                        maxSize /= (1.0f + _data.PartialCharts[chartIndex].ExplosionFactor);
                        maxSize /= 2;
                        int decimals = ScaleLegendSizeNice(ref maximumSum, ref maxSize, rect.AbsHeight, 2);

                        float upshift = (rect.AbsHeight - maxSize) / 2;
                        rect.Top = rect.Top - upshift;
                        rect.Bottom = rect.Bottom + upshift;
                        RectangleF absRect = PdfHelper.ToPdfCoords(new RectF(rect.Left, rect.Top, rect.Left + 2 * rect.AbsHeight, rect.Bottom), legend.Page);
                        igraphics.DrawArc(absRect.X, absRect.Y, absRect.Width, absRect.Height, (float)90, (float)270, PaintMode.Stroke);
                        // The label starts at rect.Left + rect.AbsHeight, the horizontal centre of
                        // the widest ellipse, plus font.Size.
                        PdfHelper.DrawText(igraphics, igraphics.Font, string.Format("{0:n" + decimals + "}", maximumSum), PdfHelper.ToPdfCoords(new Point((int)(rect.Left + rect.AbsHeight + font.Size), (int)(rect.Top)), legend.Page), ContentAlignment.TopLeft);

                        decimals = ScaleLegendSizeNice(ref maximumSum, ref maxSize, maxSize * 2 / 3, 2);

                        // The smaller arcs are centred on rect.Left + rect.AbsHeight, 2 × maxSize
                        // wide and maxSize high.
                        absRect = PdfHelper.ToPdfCoords(new RectF(rect.Left + rect.AbsHeight - maxSize, rect.Bottom + maxSize, rect.Left + rect.AbsHeight + maxSize, rect.Bottom), legend.Page);
                        igraphics.DrawArc(absRect.X, absRect.Y, absRect.Width, absRect.Height, (float)90, (float)270, PaintMode.Stroke);
                        PdfHelper.DrawText(igraphics, igraphics.Font, string.Format("{0:n" + decimals + "}", maximumSum), PdfHelper.ToPdfCoords(new Point((int)(rect.Left + rect.AbsHeight + font.Size), (int)(rect.Bottom + maxSize)), legend.Page), ContentAlignment.TopLeft);

                        // The third arc targets half of the second size.
                        decimals = ScaleLegendSizeNice(ref maximumSum, ref maxSize, maxSize / 2, 2);

                        absRect = PdfHelper.ToPdfCoords(new RectF(rect.Left + rect.AbsHeight - maxSize, rect.Bottom + maxSize, rect.Left + rect.AbsHeight + maxSize, rect.Bottom), legend.Page);
                        igraphics.DrawArc(absRect.X, absRect.Y, absRect.Width, absRect.Height, (float)90, (float)270, PaintMode.Stroke);
                        PdfHelper.DrawText(igraphics, igraphics.Font, string.Format("{0:n" + decimals + "}", maximumSum), PdfHelper.ToPdfCoords(new Point((int)(rect.Left + rect.AbsHeight + font.Size), (int)(rect.Bottom + maxSize)), legend.Page), ContentAlignment.TopLeft);
                        break;
                    }

                // Differentiation types are illustrated with the maximum span as three narrow
                // stroked bars, passing 1 as the last scaling argument.
                case ChartType.Differentiation2DChart:
                case ChartType.MiniDifferentiation2DChart:
                    {
                        decimal rangeMax = _maxSpan[chartIndex];
                        // The span is scaled against the full rect height; no explosion or halving
                        // adjustment is applied.
                        int decimals = ScaleLegendSizeNice(ref rangeMax, ref maxSize, rect.AbsHeight, 1);

                        float upshift = (rect.AbsHeight - maxSize) / 2;
                        rect.Top = rect.Top - upshift;
                        rect.Bottom = rect.Bottom + upshift;
                        // Every bar is rect.AbsHeight / 4 wide, a quarter of the largest scaled
                        // size, because rect is not changed after the first shrink. All bars are
                        // left-aligned at rect.Left and stand on rect.Bottom.
                        RectangleF absRect = PdfHelper.ToPdfCoords(new RectF(
                            rect.Left,
                            rect.Top,
                            rect.Left + rect.AbsHeight / 4,
                            rect.Bottom), legend.Page);
                        igraphics.DrawRectangle(absRect.X, absRect.Y, absRect.Width, absRect.Height, PaintMode.Stroke);
                        PdfHelper.DrawText(igraphics, igraphics.Font, string.Format("{0:n" + decimals + "}", rangeMax), PdfHelper.ToPdfCoords(new Point((int)(rect.Left + rect.AbsHeight / 4  + font.Size), (int)(rect.Top)), legend.Page), ContentAlignment.TopLeft);

                        // The second bar targets half of the largest size, not two thirds as in
                        // the round shapes.
                        decimals = ScaleLegendSizeNice(ref rangeMax, ref maxSize, maxSize / 2, 1);
                        absRect = PdfHelper.ToPdfCoords(new RectF(
                            rect.Left,
                            rect.Bottom + maxSize,
                            rect.Left + rect.AbsHeight / 4,
                            rect.Bottom), legend.Page);
                        igraphics.DrawRectangle(absRect.X, absRect.Y, absRect.Width, absRect.Height, PaintMode.Stroke);
                        PdfHelper.DrawText(igraphics, igraphics.Font, string.Format("{0:n" + decimals + "}", rangeMax), PdfHelper.ToPdfCoords(new Point((int)(rect.Left + rect.AbsHeight / 4 + font.Size), (int)(rect.Bottom + maxSize)), legend.Page), ContentAlignment.TopLeft);
                        
                        // The third bar targets half of the second size, so a largest size of 40
                        // gives 20 and then 10.
                        decimals = ScaleLegendSizeNice(ref rangeMax, ref maxSize, maxSize / 2, 1);
                        absRect = PdfHelper.ToPdfCoords(new RectF(
                            rect.Left,
                            rect.Bottom + maxSize,
                            rect.Left + rect.AbsHeight / 4,
                            rect.Bottom), legend.Page);
                        igraphics.DrawRectangle(absRect.X, absRect.Y, absRect.Width, absRect.Height, PaintMode.Stroke);
                        PdfHelper.DrawText(igraphics, igraphics.Font, string.Format("{0:n" + decimals + "}", rangeMax), PdfHelper.ToPdfCoords(new Point((int)(rect.Left + rect.AbsHeight / 4 + font.Size), (int)(rect.Bottom + maxSize)), legend.Page), ContentAlignment.TopLeft);
                        break;
                    }

                // Single bar and cylinder types use the largest of this chart's maxima, since each
                // column is drawn on its own.
                case ChartType.Bar2DChart:
                case ChartType.Bar3DChart:
                case ChartType.Cylinder2DChart:
                case ChartType.PyramidBarChart:
                    {
                        // The search starts at zero, so an empty maxima array or all-negative
                        // maxima give a label value of 0.
                        decimal maxVal = new decimal(0);
                        for (int i = 0; i < _maxima[chartIndex].Length; i++)
                            maxVal = Math.Max(maxVal, _maxima[chartIndex][i]);

                        // The size is halved before scaling and before the cylinder cap reduction
                        // below.
                        maxSize /= 2;
                        if (_data.PartialCharts[chartIndex].Type == ChartType.Cylinder2DChart)
                        {
                            // The column width is min(0.1, 1 / column count) × 2 × maxSize. For 3
                            // columns and a halved size of 50, the width is 10 and the reduction
                            // is 0.5 × 10 × tan(π/6), about 2.89, leaving about 47.1. With 2
                            // columns tan(0) is 0, so no reduction is made.
                            float columnWidth = Math.Min(0.1f, 1.0f / _columns[chartIndex].Length) * 2 * maxSize;
                            // For cylinders, the height of the elliptic cap is taken off so the
                            // legend bar matches the visible body. The reduction is 0.5 × width ×
                            // tan(π/2 − π/n); with n = 4 that is 0.5 × width × 1. A chart with a
                            // single column gets no reduction, because the tangent is undefined
                            // there.
                            if (_columns[chartIndex].Length > 1)
                                maxSize -= 0.5f * columnWidth * (float)Math.Tan(Math.PI / 2 - Math.PI / _columns[chartIndex].Length);
                        }

                        // The first call scales the adjusted size against the full rect height.
                        int decimals = ScaleLegendSizeNice(ref maxVal, ref maxSize, rect.AbsHeight, 1);

                        float upshift = (rect.AbsHeight - maxSize) / 2;
                        rect.Top = rect.Top - upshift;
                        rect.Bottom = rect.Bottom + upshift;
                        // The bars are a quarter of the shrunk height wide and left-aligned at
                        // rect.Left, as in the differentiation case.
                        RectangleF absRect = PdfHelper.ToPdfCoords(new RectF(
                            rect.Left,
                            rect.Top,
                            rect.Left + rect.AbsHeight / 4,
                            rect.Bottom), legend.Page);
                        igraphics.DrawRectangle(absRect.X, absRect.Y, absRect.Width, absRect.Height, PaintMode.Stroke);
                        PdfHelper.DrawText(igraphics, igraphics.Font, string.Format("{0:n" + decimals + "}", maxVal), PdfHelper.ToPdfCoords(new Point((int)(rect.Left + rect.AbsHeight / 4 + font.Size), (int)(rect.Top)), legend.Page), ContentAlignment.TopLeft);

                        // The second bar targets half of the largest size.
                        decimals = ScaleLegendSizeNice(ref maxVal, ref maxSize, maxSize / 2, 1);
                        absRect = PdfHelper.ToPdfCoords(new RectF(
                            rect.Left,
                            rect.Bottom + maxSize,
                            rect.Left + rect.AbsHeight / 4,
                            rect.Bottom), legend.Page);
                        igraphics.DrawRectangle(absRect.X, absRect.Y, absRect.Width, absRect.Height, PaintMode.Stroke);
                        PdfHelper.DrawText(igraphics, igraphics.Font, string.Format("{0:n" + decimals + "}", maxVal), PdfHelper.ToPdfCoords(new Point((int)(rect.Left + rect.AbsHeight / 4 + font.Size), (int)(rect.Bottom + maxSize)), legend.Page), ContentAlignment.TopLeft);

                        // The third bar targets half of the second size, about a quarter of the
                        // largest.
                        decimals = ScaleLegendSizeNice(ref maxVal, ref maxSize, maxSize / 2, 1);
                        absRect = PdfHelper.ToPdfCoords(new RectF(
                            rect.Left,
                            rect.Bottom + maxSize,
                            rect.Left + rect.AbsHeight / 4,
                            rect.Bottom), legend.Page);
                        igraphics.DrawRectangle(absRect.X, absRect.Y, absRect.Width, absRect.Height, PaintMode.Stroke);
                        PdfHelper.DrawText(igraphics, igraphics.Font, string.Format("{0:n" + decimals + "}", maxVal), PdfHelper.ToPdfCoords(new Point((int)(rect.Left + rect.AbsHeight / 4 + font.Size), (int)(rect.Bottom + maxSize)), legend.Page), ContentAlignment.TopLeft);
                        break;
                    }

                // Stacked bar and cylinder types show the maximum sum, since the whole stack's
                // height stands for the total.
                case ChartType.Bar2DStackedChart:
                case ChartType.Bar3DStackedChart:
                case ChartType.SwotBarChart:
                case ChartType.Cylinder2DStackedChart:
                case ChartType.Cylinder3DStackedChart:
                case ChartType.StackedCylinderChart:
                case ChartType.Segment3DBarChart:
                    {
                        decimal maximumSum = _maxSum[chartIndex];
                        // The size is divided by 1 + ExplosionFactor but not halved, unlike the
                        // single-bar case. A maximum of 60 with a factor of 0.2 becomes 50.
                        maxSize /= (1.0f + _data.PartialCharts[chartIndex].ExplosionFactor);
                        int decimals = ScaleLegendSizeNice(ref maximumSum, ref maxSize, rect.AbsHeight, 1);

                        float upshift = (rect.AbsHeight - maxSize) / 2;
                        rect.Top = rect.Top - upshift;
                        rect.Bottom = rect.Bottom + upshift;
                        // As with the single bars, each bar is a quarter of the shrunk height wide
                        // and left-aligned at rect.Left.
                        RectangleF absRect = PdfHelper.ToPdfCoords(new RectF(
                            rect.Left,
                            rect.Top,
                            rect.Left + rect.AbsHeight / 4,
                            rect.Bottom), legend.Page);
                        igraphics.DrawRectangle(absRect.X, absRect.Y, absRect.Width, absRect.Height, PaintMode.Stroke);
                        PdfHelper.DrawText(igraphics, igraphics.Font, string.Format("{0:n" + decimals + "}", maximumSum), PdfHelper.ToPdfCoords(new Point((int)(rect.Left + rect.AbsHeight / 4 + font.Size), (int)(rect.Top)), legend.Page), ContentAlignment.TopLeft);

                        // The second bar targets half of the largest size.
                        decimals = ScaleLegendSizeNice(ref maximumSum, ref maxSize, maxSize / 2, 1);
                        absRect = PdfHelper.ToPdfCoords(new RectF(
                            rect.Left,
                            rect.Bottom + maxSize,
                            rect.Left + rect.AbsHeight / 4,
                            rect.Bottom), legend.Page);
                        igraphics.DrawRectangle(absRect.X, absRect.Y, absRect.Width, absRect.Height, PaintMode.Stroke);
                        PdfHelper.DrawText(igraphics, igraphics.Font, string.Format("{0:n" + decimals + "}", maximumSum), PdfHelper.ToPdfCoords(new Point((int)(rect.Left + rect.AbsHeight / 4 + font.Size), (int)(rect.Bottom + maxSize)), legend.Page), ContentAlignment.TopLeft);

                        // The third bar targets half of the second size; a largest size of 40
                        // gives 20 and then 10.
                        decimals = ScaleLegendSizeNice(ref maximumSum, ref maxSize, maxSize / 2, 1);
                        absRect = PdfHelper.ToPdfCoords(new RectF(
                            rect.Left,
                            rect.Bottom + maxSize,
                            rect.Left + rect.AbsHeight / 4,
                            rect.Bottom), legend.Page);
                        igraphics.DrawRectangle(absRect.X, absRect.Y, absRect.Width, absRect.Height, PaintMode.Stroke);
                        PdfHelper.DrawText(igraphics, igraphics.Font, string.Format("{0:n" + decimals + "}", maximumSum), PdfHelper.ToPdfCoords(new Point((int)(rect.Left + rect.AbsHeight / 4 + font.Size), (int)(rect.Bottom + maxSize)), legend.Page), ContentAlignment.TopLeft);
                        break;
                    }
            }
        }
    }
}
