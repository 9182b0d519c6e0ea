/*
 * Draws one circular chart: full-circle pie and donut variants, and bar and cylinder variants
 * whose segments share a 180-degree arc. DrawPieChart turns the absolute values into a size scale
 * and into cumulative segment angles, which it writes into the caller's angles buffer. It then
 * moves the anchor through AlignAnchor, may draw a base, and paints every segment through
 * DrawSegment in an order chosen from the chart type and direction. Last, it builds a rectangle
 * around the chart and hands one of its corners or edge midpoints to DrawChartLabel. All drawing
 * goes through the shared _drawManager: segment i uses brush BrushOffset + i, and the base uses
 * the next brush after the last segment.
 */
using System;
using System.Drawing;
using SymeLor.GeoMarketing.Compatibility;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;
using Color = System.Drawing.Color;
using Encoder = System.Drawing.Imaging.Encoder;
using RectangleF = System.Drawing.RectangleF;

namespace SymeLor.GeoMarketing.Backend
{
    internal partial class ChartDrawHelper
    {
        /// <summary>
        /// Preconditions: angles must hold at least one more entry than there are segments, because
        /// segment i spans angles[i] to angles[i + 1]. The method overwrites angles[0] and every
        /// later entry it reaches. The description is passed on by reference to DrawSegment and
        /// DrawChartLabel. Segments are read through GetLength and GetValue with
        /// description.SingleObjects, and the same two calls decide the count in every loop below.
        /// </summary>
        private void DrawPieChart(ref ChartDescription description, PointF anchor, ChartHelper chartHelper,
            decimal[,] values, float[] angles, decimal maxSum, Column[] columns, SizeF pixelSize, string[] objectNames)
        {
            // Sums magnitudes, so negative values count by their size: values 3 and -3 get equal
            // slices.
            var valuesSum = new decimal(0);
            for (int i = 0; i < GetLength(values, description.SingleObjects); i++)
            {
                valuesSum += Math.Abs(GetValue(values, i, description.SingleObjects));
            }
            // A zero total would divide every fraction below by zero, so such a chart draws
            // nothing: no base, no segments and no labels, and angles stays untouched.
            if (valuesSum == new decimal(0)) return;

            // With InRow comparison, the linear size grows with the square root of the chart's
            // share of maxSum, so the area tracks the total. For example, valuesSum 25 and maxSum
            // 100 give a scale of sqrt(0.25) = 0.5: half the width and height, a quarter of the
            // area. With InRow, maxSum must be nonzero, because decimal division by zero throws.
            // Other comparison types draw at full size.
            float scale = description.CompareType == ChartCompareType.InRow
                ? (float)Math.Sqrt((double)(valuesSum / maxSum))
                : 1;

            // Only the Right and Down directions of the flat and perspective bar and cylinder
            // types clear this. The segment angles then decrease instead of increase.
            bool clockwise = true;

            // Aligns the anchor against the scaled extent of the drawn shape. Types not listed
            // keep the anchor as passed in.
            switch (description.Type)
            {
                case ChartType.PieRaster2D:
                case ChartType.DonutRaster2D:
                case ChartType.PieRasterPersp45:
                case ChartType.DonutRasterPersp45:
                    anchor = AlignAnchor(anchor, description.Alignment, new SizeF(scale*pixelSize.Width, scale*pixelSize.Height));
                    break;
                case ChartType.Pie3DRaster2D:
                case ChartType.Donut3DRaster2D:
                    // The 3D pie and donut types align against half the scaled box height, not the
                    // full height.
                    anchor = AlignAnchor(anchor, description.Alignment, new SizeF(scale*pixelSize.Width, 0.5f*scale*pixelSize.Height));
                    break;
                case ChartType.Bar2DRaster2D:
                case ChartType.Cylinder2DRaster2D:
                case ChartType.Bar2DRasterPersp45:
                case ChartType.Cylinder2DRasterPersp45:
                {
                    // A half-circle chart fills only half the box. The anchor first moves a
                    // quarter of the box along the facing axis, then aligns against that half box.
                    // For example, with height 80 and scale 1, Up adds 20 to Y and aligns against
                    // a size of width × 40.
                    switch (description.FaceDirection) // bei Balken gibt's eine Umkehrung der Richtung
                    {
                        case ChartFaceDirection.Up:
                            anchor.Y += 0.25f*scale*pixelSize.Height;
                            anchor = AlignAnchor(anchor, description.Alignment,
                                new SizeF(scale*pixelSize.Width, 0.5f*scale*pixelSize.Height));
                            break;
                        case ChartFaceDirection.Right:
                            anchor.X += 0.25f*scale*pixelSize.Width;
                            anchor = AlignAnchor(anchor, description.Alignment,
                                new SizeF(0.5f*scale*pixelSize.Width, scale*pixelSize.Height));
                            // Right and Down reverse the sweep, so the segment angles run the
                            // opposite way from Left and Up.
                            clockwise = false;
                            break;
                        case ChartFaceDirection.Left:
                            anchor.X -= 0.25f*scale*pixelSize.Width;
                            anchor = AlignAnchor(anchor, description.Alignment,
                                new SizeF(0.5f*scale*pixelSize.Width, scale*pixelSize.Height));
                            break;
                        case ChartFaceDirection.Down:
                            anchor.Y -= 0.25f*scale*pixelSize.Height;
                            anchor = AlignAnchor(anchor, description.Alignment,
                                new SizeF(scale*pixelSize.Width, 0.5f*scale*pixelSize.Height));
                            clockwise = false;
                            break;
                    }
                    break;
                }
                case ChartType.Bar3DRaster2D:
                case ChartType.Cylinder3DRaster2D:
                {
                    // The 3D bars use a smaller vertical step than the flat bars. Up and Down
                    // shift by one eighth of the height and align against a quarter of it; with
                    // height 80 that is a shift of 10 and a size of width × 20. Right and Left
                    // keep the quarter-width shift but align against half the width and half the
                    // height.
                    switch (description.FaceDirection) // bei Balken gibt's eine Umkehrung der Richtung
                        {
                        case ChartFaceDirection.Up:
                            anchor.Y += 0.125f * scale * pixelSize.Height;
                            anchor = AlignAnchor(anchor, description.Alignment,
                                new SizeF(scale * pixelSize.Width, 0.25f * scale * pixelSize.Height));
                            break;
                        case ChartFaceDirection.Right:
                            anchor.X += 0.25f * scale * pixelSize.Width;
                            anchor = AlignAnchor(anchor, description.Alignment,
                                new SizeF(0.5f * scale * pixelSize.Width, 0.5f * scale * pixelSize.Height));
                            clockwise = false;
                            break;
                        case ChartFaceDirection.Left:
                            anchor.X -= 0.25f * scale * pixelSize.Width;
                            anchor = AlignAnchor(anchor, description.Alignment,
                                new SizeF(0.5f * scale * pixelSize.Width, 0.5f * scale * pixelSize.Height));
                            break;
                        case ChartFaceDirection.Down:
                            anchor.Y -= 0.125f * scale * pixelSize.Height;
                            anchor = AlignAnchor(anchor, description.Alignment,
                                new SizeF(scale * pixelSize.Width, 0.25f * scale * pixelSize.Height));
                            clockwise = false;
                            break;
                    }
                    break;
                }
            }

            // Keeps the scale from before any explosion shrinking below. This lets the base and
            // the label rectangle use the unexploded size.
            var scalef = scale;
            if (description.DrawBase)
            {
                var width = pixelSize.Width*scalef;
                var height = pixelSize.Height*scalef;
                // The base thickness comes from the width in every direction, also for the
                // vertical Right and Left bases.
                var baseheight = 0.2f*pixelSize.Width*scalef;

                switch (description.Type)
                {
                    case ChartType.Bar2DRaster2D:
                    case ChartType.Cylinder2DRaster2D:
                        switch (description.FaceDirection)
                        {
                            case ChartFaceDirection.Up:
                            case ChartFaceDirection.Down:
                                // A horizontal line through the anchor that overhangs the chart by
                                // 10% of its width on each side, so 1.2 widths in total. For
                                // example, width 100 at anchor X 200 runs from 140 to 260.
                                _drawManager.DrawPixelLine(
                                    new PointF(anchor.X - 0.5f*width - 0.1f*width, anchor.Y),
                                    new PointF(anchor.X + 0.5f*width + 0.1f*width, anchor.Y),
                                    chartHelper.PenOffset);
                                break;
                            case ChartFaceDirection.Right:
                            case ChartFaceDirection.Left:
                                // The same overhang rule, turned vertical for the sideways bars:
                                // 0.6 heights above and below the anchor.
                                _drawManager.DrawPixelLine(
                                    new PointF(anchor.X, anchor.Y - 0.5f*height - 0.1f*height),
                                    new PointF(anchor.X, anchor.Y + 0.5f*height + 0.1f*height),
                                    chartHelper.PenOffset);
                                break;
                        }
                        break;
                    // For the perspective bars, only the Up and Left bases are drawn here, before
                    // any segment. The Down and Right bases are drawn after the segments in the
                    // base region further down, so the point where the base is drawn depends on
                    // the direction.
                    case ChartType.Bar2DRasterPersp45:
                    case ChartType.Cylinder2DRasterPersp45:
                        switch (description.FaceDirection)
                        {
                            case ChartFaceDirection.Up:
                                // The base uses brush index BrushOffset + segment count, the first
                                // brush after those of the segments.
                                _drawManager.DrawPixelBox(
                                    new PointF(anchor.X - 0.5f*width - baseheight, anchor.Y + 0.5f*baseheight),
                                    width + baseheight, 0, 2*baseheight,
                                    chartHelper.BrushOffset + GetLength(values, description.SingleObjects));
                                break;
                            case ChartFaceDirection.Left:
                                _drawManager.DrawPixelBox(new PointF(anchor.X - 0.5f*baseheight, anchor.Y + 0.5f*height + baseheight),
                                    0, height + baseheight, 2*baseheight,
                                    chartHelper.BrushOffset + GetLength(values, description.SingleObjects));
                                break;
                        }
                        break;
                }
            }


            // Explosion shrinks the drawing scale by 1 + 0.5 × factor. The offset passed to every
            // segment is half the width lost by the shrinking. For example, scale 1 and factor 0.4
            // give a new scale of 1/1.2 ≈ 0.833 and an offset of 0.167 × width × 0.5; for width
            // 120 that is about 10 pixels. A factor of zero or below leaves the scale alone and
            // passes an offset of 0.
            var explosionFactor = 0.0f;
            if (description.ExplosionFactor > 0.0f)
            {
                var scaleOld = scale;
                scale /= 1.0f + 0.5f*description.ExplosionFactor;
                explosionFactor = (scaleOld - scale)*pixelSize.Width*0.5f;
            }

            // Sets the start angle. Pie and donut types start at 270. Bars and cylinders start at
            // 270 when facing Right or Left and at 180 when facing Up or Down. A type or direction
            // not listed keeps whatever angles[0] the caller supplied.
            switch (description.Type)
            {
                case ChartType.PieRaster2D:
                case ChartType.Pie3DRaster2D:
                case ChartType.PieRasterPersp45:
                case ChartType.DonutRaster2D:
                case ChartType.Donut3DRaster2D:
                case ChartType.DonutRasterPersp45:
                    angles[0] = 270;
                    break;
                case ChartType.Bar2DRaster2D:
                case ChartType.Bar3DRaster2D:
                case ChartType.Cylinder2DRaster2D:
                case ChartType.Cylinder3DRaster2D:
                case ChartType.Bar2DRasterPersp45:
                case ChartType.Cylinder2DRasterPersp45:
                    switch (description.FaceDirection)
                    {
                        case ChartFaceDirection.Right:
                        case ChartFaceDirection.Left:
                            angles[0] = 270;
                            break;
                        case ChartFaceDirection.Up:
                        case ChartFaceDirection.Down:
                            angles[0] = 180;
                            break;
                    }
                    break;
            }

            // Builds the cumulative angles: each segment's end is the next segment's start.
            for (int i = 0; i < GetLength(values, description.SingleObjects); i++)
            {
                // The share of this segment in the absolute total. The clamp keeps every share
                // strictly between 0 and 1. A zero value still gets a tiny sweep, and a lone value
                // never sweeps a full turn, which after wrapping would make its start and end
                // angles the same.
                var fsum = (float)(Math.Abs(GetValue(values, i, description.SingleObjects)) / valuesSum);
                fsum = Math.Max(fsum, 0.0000001f);
                fsum = Math.Min(fsum, 0.9999999f);

                switch (description.Type)
                {
                    case ChartType.PieRaster2D:
                    case ChartType.Pie3DRaster2D:
                    case ChartType.PieRasterPersp45:
                    case ChartType.DonutRaster2D:
                    case ChartType.Donut3DRaster2D:
                    case ChartType.DonutRasterPersp45:
                        // Full-circle types spread the total over 360 degrees.
                        angles[i + 1] = angles[i] + 360 * fsum;
                        break;
                    case ChartType.Bar2DRaster2D:
                    case ChartType.Bar3DRaster2D:
                    case ChartType.Cylinder2DRaster2D:
                    case ChartType.Cylinder3DRaster2D:
                    case ChartType.Bar2DRasterPersp45:
                    case ChartType.Cylinder2DRasterPersp45:
                        // Half-circle types spread the total over 180 degrees, forward or
                        // backward. Worked ends: Up runs 180→360, Down runs 180→0, Right runs
                        // 270→90, and Left runs 270→450, which wraps to 90.
                        if (clockwise)
                            angles[i + 1] = angles[i] + 180 * fsum;
                        else
                            angles[i + 1] = angles[i] - 180 * fsum;
                        break;
                }

                // Brings the angle back into 0..360. One correction is enough because the previous
                // angle is already in range and a single step is under 360. Exact 0 and 360 are
                // kept as they are. For example, 270 + 0.5 × 360 = 450 becomes 90.
                if (angles[i + 1] > 360) angles[i + 1] -= 360;
                if (angles[i + 1] < 0) angles[i + 1] += 360;
            }

            // A single segment, or one of the four flat types, is painted in plain index order.
            // Nothing here depends on which segment lies behind another.
            if (GetLength(values, description.SingleObjects) == 1
                || description.Type == ChartType.PieRaster2D
                || description.Type == ChartType.Bar2DRaster2D
                || description.Type == ChartType.DonutRaster2D
                || description.Type == ChartType.Cylinder2DRaster2D)
            {
                for (int i = 0; i < GetLength(values, description.SingleObjects); i++)
                {
                    // Every DrawSegment call gets the same last argument, 0.2 × height × the
                    // post-explosion scale.
                    DrawSegment(_drawManager, ref description, anchor, GetValue(values, i, description.SingleObjects), angles[i],
                        angles[i + 1], chartHelper.BrushOffset + i, pixelSize, scale, explosionFactor, pixelSize.Height*scale*0.2f, clockwise);
                }
            }
            else
            {
                // Two or more segments in a 3D or perspective view: the order of the draw calls is
                // chosen from the segments that span two reference angles.
                switch (description.Type)
                {
                    case ChartType.Pie3DRaster2D:
                    case ChartType.Bar3DRaster2D:
                    case ChartType.Donut3DRaster2D:
                    case ChartType.Cylinder3DRaster2D:
                    {
                        // vi and hi stay -1 until a segment matches. vi marks the segment whose
                        // arc covers 270 degrees and hi the one covering 90. When several match,
                        // the last one wins, because later iterations overwrite earlier ones.
                        int vi = -1;
                        int hi = -1;
                        if (clockwise)
                        {
                            for (int i = 0; i < GetLength(values, description.SingleObjects); i++)
                            {
                                // In the clockwise direction an arc runs from angles[i] up to
                                // angles[i + 1]. It covers 270 if it starts at or before 270 and
                                // either ends at or after 270 or wraps past 360 (end below start).
                                // For example, 200→30 wraps and so covers 270.
                                if (angles[i] <= 270)
                                {
                                    if (angles[i + 1] >= 270 || angles[i + 1] < angles[i])
                                    {
                                        vi = i;
                                    }
                                }
                                // The matching test for 90: the arc ends at or after 90 and either
                                // started at or before 90 or wrapped past 360.
                                if (angles[i + 1] >= 90)
                                {
                                    if (angles[i] <= 90 || angles[i] > angles[i + 1])
                                    {
                                        hi = i;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Counterclockwise arcs run from angles[i] down to angles[i + 1], so
                            // start and end swap roles. Here an arc counts as wrapped when its
                            // start is below its end.
                            for (int i = 0; i < GetLength(values, description.SingleObjects); i++)
                            {
                                if (angles[i + 1] <= 270)
                                {
                                    if (angles[i] >= 270 || angles[i] < angles[i + 1])
                                    {
                                        vi = i;
                                    }
                                }
                                if (angles[i] >= 90)
                                {
                                    if (angles[i + 1] <= 90 || angles[i + 1] > angles[i])
                                    {
                                        hi = i;
                                    }
                                }
                            }
                        }
                        // Fallbacks when a reference angle lies in no segment. With neither found,
                        // the first and last segments are used. With one found, the other index
                        // becomes 0, or the last index when the found one is 0, so the two differ.
                        if (vi == -1)
                        {
                            if (hi == -1)
                            {
                                vi = 0; hi = GetLength(values, description.SingleObjects) - 1;
                            }
                            else
                            {
                                vi = (hi == 0 ? GetLength(values, description.SingleObjects) - 1 : 0);
                            }
                        }
                        else
                        {
                            if (hi == -1)
                                hi = (vi == 0 ? GetLength(values, description.SingleObjects) - 1 : 0);
                        }
                        // One segment can cover both 90 and 270. This branch draws no split
                        // segment, so vi is moved to another index. There are at least two
                        // segments here, so the new index always differs from hi.
                        if (vi == hi)
                            vi = (vi == 0 ? GetLength(values, description.SingleObjects) - 1 : 0);
                        // Draws vi, the segments between vi and hi upward, those below vi
                        // downward, those above hi downward, and hi last. Each index is drawn
                        // exactly once. For example, five segments with vi 1 and hi 3 are drawn in
                        // the order 1, 2, 0, 4, 3.
                        if (hi > vi)
                        {
                            DrawSegment(_drawManager, ref description, anchor, GetValue(values, vi, description.SingleObjects), angles[vi], angles[vi + 1],
                                chartHelper.BrushOffset + vi, pixelSize, scale, explosionFactor, pixelSize.Height*scale*0.2f, clockwise);
                            for (int i = vi + 1; i < hi; i++) // diejenigen Balken, die vorne sind, direkt nach vi
                            {
                                DrawSegment(_drawManager, ref description, anchor, GetValue(values, i, description.SingleObjects), angles[i], angles[i + 1],
                                    chartHelper.BrushOffset + i, pixelSize, scale, explosionFactor, pixelSize.Height*scale*0.2f, clockwise);
                            }
                            for (int i = (vi - 1); i >= 0; i--) // diejenigen Balken links, die vorne sind, von hinten nach vorne
                            {
                                DrawSegment(_drawManager, ref description, anchor, GetValue(values, i, description.SingleObjects), angles[i], angles[i + 1],
                                    chartHelper.BrushOffset + i, pixelSize, scale, explosionFactor, pixelSize.Height*scale*0.2f, clockwise);
                            }
                            for (int i = (GetLength(values, description.SingleObjects) - 1); i > hi; i--) // alle Balken hinten rechts
                            {
                                DrawSegment(_drawManager, ref description, anchor, GetValue(values, i, description.SingleObjects), angles[i], angles[i + 1],
                                    chartHelper.BrushOffset + i, pixelSize, scale, explosionFactor, pixelSize.Height*scale*0.2f, clockwise);
                            }
                            DrawSegment(_drawManager, ref description, anchor, GetValue(values, hi, description.SingleObjects), angles[hi], angles[hi + 1],
                                chartHelper.BrushOffset + hi, pixelSize, scale, explosionFactor, pixelSize.Height*scale*0.2f, clockwise); // anderer Balken hinten rechts
                        }
                        else
                        {
                            // Here hi lies below vi. The order is vi, the segments after vi up to
                            // the end, the segments from 0 up to hi, those between vi and hi
                            // downward, and hi last. For example, five segments with vi 3 and hi 1
                            // give 3, 4, 0, 2, 1.
                            DrawSegment(_drawManager, ref description, anchor, GetValue(values, vi, description.SingleObjects), angles[vi], angles[vi + 1],
                                chartHelper.BrushOffset + vi, pixelSize, scale, explosionFactor, pixelSize.Height*scale*0.2f, clockwise);
                            for (int i = (vi + 1); i < GetLength(values, description.SingleObjects); i++) // diejenigen Balken, die vorne sind, direkt nach vi
                            {
                                DrawSegment(_drawManager, ref description, anchor, GetValue(values, i, description.SingleObjects), angles[i], angles[i + 1],
                                    chartHelper.BrushOffset + i, pixelSize, scale, explosionFactor, pixelSize.Height*scale*0.2f, clockwise);
                            }
                            for (int i = 0; i < hi; i++) // diejenigen Balken links, die vorne sind, von hinten nach vorne 
                            {
                                DrawSegment(_drawManager, ref description, anchor, GetValue(values, i, description.SingleObjects), angles[i], angles[i + 1],
                                    chartHelper.BrushOffset + i, pixelSize, scale, explosionFactor, pixelSize.Height*scale*0.2f, clockwise);
                            }
                            for (int i = (vi - 1); i > hi; i--) // alle Balken hinten rechts
                            {
                                DrawSegment(_drawManager, ref description, anchor, GetValue(values, i, description.SingleObjects), angles[i], angles[i + 1],
                                    chartHelper.BrushOffset + i, pixelSize, scale, explosionFactor, pixelSize.Height*scale*0.2f, clockwise);
                            }
                            DrawSegment(_drawManager, ref description, anchor, GetValue(values, hi, description.SingleObjects), angles[hi], angles[hi + 1],
                                chartHelper.BrushOffset + hi, pixelSize, scale, explosionFactor, pixelSize.Height*scale*0.2f, clockwise); // anderer Balken hinten rechts
                        }
                        break;
                    }
                    // The perspective types, and any other type reaching this point, use 315 and
                    // 135 as the reference angles. They reverse the roles: hi is drawn first and
                    // vi last.
                    default:
                    {
                        int vi = -1;
                        int hi = -1;
                        if (clockwise)
                        {
                            // The same covering tests as above, shifted to 315 for vi and 135 for
                            // hi.
                            for (int i = 0; i < GetLength(values, description.SingleObjects); i++)
                            {
                                if (angles[i] <= 315)
                                {
                                    if (angles[i + 1] >= 315 || angles[i + 1] < angles[i])
                                    {
                                        vi = i;
                                    }
                                }
                                if (angles[i + 1] >= 135)
                                {
                                    if (angles[i] <= 135 || angles[i] > angles[i + 1])
                                    {
                                        hi = i;
                                    }
                                }
                            }
                        }
                        else
                        {
                            for (int i = 0; i < GetLength(values, description.SingleObjects); i++)
                            {
                                if (angles[i + 1] <= 315)
                                {
                                    if (angles[i] >= 315 || angles[i] < angles[i + 1])
                                    {
                                        vi = i;
                                    }
                                }
                                if (angles[i] >= 135)
                                {
                                    if (angles[i + 1] <= 135 || angles[i + 1] > angles[i])
                                    {
                                        hi = i;
                                    }
                                }
                            }
                        }
                        // The same fallbacks as the 3D branch, but vi equal to hi is kept, because
                        // the final case below splits that segment.
                        if (vi == -1)
                        {
                            if (hi == -1)
                            {
                                vi = 0; hi = GetLength(values, description.SingleObjects) - 1;
                            }
                            else
                            {
                                vi = (hi == 0 ? GetLength(values, description.SingleObjects) - 1 : 0);
                            }
                        }
                        else
                        {
                            if (hi == -1)
                                hi = (vi == 0 ? GetLength(values, description.SingleObjects) - 1 : 0);
                        }
                        // hi first, then the segments up to vi, those below hi downward, those
                        // above vi downward, and vi last. For example, five segments with hi 1 and
                        // vi 3 give 1, 2, 0, 4, 3.
                        if (vi > hi)
                        {
                            DrawSegment(_drawManager, ref description, anchor, GetValue(values, hi, description.SingleObjects), angles[hi], angles[hi + 1],
                                chartHelper.BrushOffset + hi, pixelSize, scale, explosionFactor, pixelSize.Height*scale*0.2f, clockwise);
                            for (int i = hi + 1; i < vi; i++)
                            {
                                DrawSegment(_drawManager, ref description, anchor, GetValue(values, i, description.SingleObjects), angles[i], angles[i + 1],
                                    chartHelper.BrushOffset + i, pixelSize, scale, explosionFactor, pixelSize.Height*scale*0.2f, clockwise);
                            }
                            for (int i = (hi - 1); i >= 0; i--)
                            {
                                DrawSegment(_drawManager, ref description, anchor, GetValue(values, i, description.SingleObjects), angles[i], angles[i + 1],
                                    chartHelper.BrushOffset + i, pixelSize, scale, explosionFactor, pixelSize.Height*scale*0.2f, clockwise);
                            }
                            for (int i = (GetLength(values, description.SingleObjects) - 1); i > vi; i--)
                            {
                                DrawSegment(_drawManager, ref description, anchor, GetValue(values, i, description.SingleObjects), angles[i], angles[i + 1],
                                    chartHelper.BrushOffset + i, pixelSize, scale, explosionFactor, pixelSize.Height*scale*0.2f, clockwise);
                            }
                            DrawSegment(_drawManager, ref description, anchor, GetValue(values, vi, description.SingleObjects), angles[vi], angles[vi + 1],
                                chartHelper.BrushOffset + vi, pixelSize, scale, explosionFactor, pixelSize.Height*scale*0.2f, clockwise);
                        }
                        else if (vi < hi)
                        {
                            // vi lies below hi. For example, five segments with vi 1 and hi 3 give
                            // 3, 4, 0, 2, 1, so vi is again painted last.
                            DrawSegment(_drawManager, ref description, anchor, GetValue(values, hi, description.SingleObjects), angles[hi], angles[hi + 1],
                                chartHelper.BrushOffset + hi, pixelSize, scale, explosionFactor, pixelSize.Height*scale*0.2f, clockwise);
                            for (int i = (hi + 1); i < GetLength(values, description.SingleObjects); i++)
                            {
                                DrawSegment(_drawManager, ref description, anchor, GetValue(values, i, description.SingleObjects), angles[i], angles[i + 1],
                                    chartHelper.BrushOffset + i, pixelSize, scale, explosionFactor, pixelSize.Height*scale*0.2f, clockwise);
                            }
                            for (int i = 0; i < vi; i++)
                            {
                                DrawSegment(_drawManager, ref description, anchor, GetValue(values, i, description.SingleObjects), angles[i], angles[i + 1],
                                    chartHelper.BrushOffset + i, pixelSize, scale, explosionFactor, pixelSize.Height*scale*0.2f, clockwise);
                            }
                            for (int i = (hi - 1); i > vi; i--)
                            {
                                DrawSegment(_drawManager, ref description, anchor, GetValue(values, i, description.SingleObjects), angles[i], angles[i + 1],
                                    chartHelper.BrushOffset + i, pixelSize, scale, explosionFactor, pixelSize.Height*scale*0.2f, clockwise);
                            }
                            DrawSegment(_drawManager, ref description, anchor, GetValue(values, vi, description.SingleObjects), angles[vi], angles[vi + 1],
                                chartHelper.BrushOffset + vi, pixelSize, scale, explosionFactor, pixelSize.Height*scale*0.2f, clockwise);
                        }
                        else
                        {
                            // One segment covers both 315 and 135, so it is drawn in two calls.
                            // DrawSegment_SW comes before all other segments and DrawSegment_NE
                            // after them. The others follow in index order, starting after vi and
                            // wrapping to 0. For example, four segments with vi 2 give SW(2), 3,
                            // 0, 1, NE(2). Neither split call receives the value or the clockwise
                            // flag.
                            DrawSegment_SW(_drawManager, ref description, anchor, angles[vi], angles[vi + 1],
                                chartHelper.BrushOffset + vi, pixelSize, scale, explosionFactor, pixelSize.Height*scale*0.2f);
                            for (int i = (vi + 1); i < GetLength(values, description.SingleObjects); i++)
                            {
                                DrawSegment(_drawManager, ref description, anchor, GetValue(values, i, description.SingleObjects), angles[i], angles[i + 1],
                                    chartHelper.BrushOffset + i, pixelSize, scale, explosionFactor, pixelSize.Height*scale*0.2f, clockwise);
                            }
                            for (int i = 0; i < vi; i++)
                            {
                                DrawSegment(_drawManager, ref description, anchor, GetValue(values, i, description.SingleObjects), angles[i], angles[i + 1],
                                    chartHelper.BrushOffset + i, pixelSize, scale, explosionFactor, pixelSize.Height*scale*0.2f, clockwise);
                            }
                            DrawSegment_NE(_drawManager, ref description, anchor, angles[vi], angles[vi + 1],
                                chartHelper.BrushOffset + vi, pixelSize, scale, explosionFactor, pixelSize.Height*scale*0.2f);
                        }
                        break;
                    }
                }
            }
            #region Draw Chart Base

            // Perspective Down and Right bases are drawn here, after all segments, with the same
            // geometry and brush as the Up and Left bases drawn earlier.
            if ((description.DrawBase) && (description.Type == ChartType.Bar2DRasterPersp45
                || description.Type == ChartType.Cylinder2DRasterPersp45))
            {
                var width = pixelSize.Width * scalef;
                var height = pixelSize.Height * scalef;
                var baseheight = 0.2f * pixelSize.Width * scalef;
                switch (description.FaceDirection)
                {
                    case ChartFaceDirection.Down:
                        _drawManager.DrawPixelBox(new PointF(anchor.X - 0.5f * width - baseheight, anchor.Y + 0.5f * baseheight),
                            width + baseheight, 0, 2 * baseheight, chartHelper.BrushOffset + GetLength(values, description.SingleObjects));
                        break;
                    case ChartFaceDirection.Right:
                        _drawManager.DrawPixelBox(new PointF(anchor.X - 0.5f * baseheight, anchor.Y + 0.5f * height + baseheight),
                            0, height + baseheight, 2 * baseheight, chartHelper.BrushOffset + GetLength(values, description.SingleObjects));
                        break;
                }
            }

            #endregion
            #region Draw Chart Labels

            // The label rectangle is built from the unexploded scale, so exploding a chart does
            // not move its labels.
            if (description.LabelType != ChartLabelType.None)
            {
                scale = scalef;
                var pixelsize = pixelSize;
                // Stays the empty rectangle when the type or direction matches no case below, so
                // the label is then anchored at the origin.
                RectangleF labelBasePosition = new RectangleF();

                switch (description.Type)
                {
                    case ChartType.PieRaster2D:
                    case ChartType.DonutRaster2D:
                        // A flat pie or donut is centered on the anchor. For example, a 100 × 100
                        // box at scale 0.5 with anchor (200, 150) gives the rectangle (175, 125,
                        // 50, 50).
                        labelBasePosition = new RectangleF(anchor.X - 0.5f * pixelSize.Width * scalef,
                                                           anchor.Y - 0.5f * pixelSize.Height * scalef,
                                                           pixelSize.Width * scalef, pixelSize.Height * scalef);
                        break;
                    case ChartType.PieRasterPersp45:
                    case ChartType.DonutRasterPersp45:
                        // Perspective pies and donuts get a rectangle 20% larger in each
                        // dimension, still centered on the anchor.
                        labelBasePosition = new RectangleF(anchor.X - 0.6f * pixelSize.Width * scalef,
                                                           anchor.Y - 0.6f * pixelSize.Height * scalef,
                                                           1.2f * pixelSize.Width * scalef, 1.2f * pixelSize.Height * scalef);
                        break;
                    case ChartType.Pie3DRaster2D:
                    case ChartType.Donut3DRaster2D:
                        // 3D pies and donuts use 70% of the box height, centered vertically on the
                        // anchor.
                        labelBasePosition = new RectangleF(anchor.X - 0.5f * pixelSize.Width * scalef,
                                                           anchor.Y - 0.35f * pixelSize.Height * scalef,
                                                           pixelSize.Width * scalef, 0.7f * pixelSize.Height * scalef);
                        break;
                    case ChartType.Bar2DRaster2D:
                    case ChartType.Cylinder2DRaster2D:
                        switch (description.FaceDirection)
                        {
                            case ChartFaceDirection.Up:
                                // Up bars fill the half above the anchor. With a base, the width
                                // grows to 1.2 so that the rectangle takes in the base line's
                                // 0.6-width reach on each side.
                                labelBasePosition = new RectangleF(anchor.X - ((description.DrawBase) ? 0.6f : 0.5f) * pixelSize.Width * scalef,
                                                                   anchor.Y - 0.5f * pixelSize.Height * scalef,
                                                                   ((description.DrawBase) ? 1.2f : 1.0f) * pixelSize.Width * scalef,
                                                                   0.5f * pixelSize.Height * scalef);
                                break;
                            case ChartFaceDirection.Down:
                                // Down bars fill the half below the anchor, with the same widening
                                // for the base.
                                labelBasePosition = new RectangleF(anchor.X - ((description.DrawBase) ? 0.6f : 0.5f) * pixelSize.Width * scalef,
                                                                   anchor.Y,
                                                                   ((description.DrawBase) ? 1.2f : 1.0f) * pixelSize.Width * scalef,
                                                                   0.5f * pixelSize.Height * scalef);
                                break;
                            case ChartFaceDirection.Right:
                                // Right bars fill the half to the left of the anchor, and Left
                                // bars fill the half to its right. With a base, the height grows
                                // to 1.2 in the same way.
                                labelBasePosition = new RectangleF(anchor.X -0.5f * pixelSize.Width * scalef,
                                                                   anchor.Y - ((description.DrawBase) ? 0.6f : 0.5f) * pixelSize.Height * scalef,
                                                                   0.5f * pixelSize.Width * scalef,
                                                                   ((description.DrawBase) ? 1.2f : 1.0f) * pixelSize.Height * scalef);
                                break;
                            case ChartFaceDirection.Left:
                                labelBasePosition = new RectangleF(anchor.X,
                                                                   anchor.Y - ((description.DrawBase) ? 0.6f : 0.5f) * pixelSize.Height * scalef,
                                                                   0.5f * pixelSize.Width * scalef,
                                                                   ((description.DrawBase) ? 1.2f : 1.0f) * pixelSize.Height * scalef);
                                break;
                        }
                        break;
                    case ChartType.Bar2DRasterPersp45:
                    case ChartType.Cylinder2DRasterPersp45:
                        switch (description.FaceDirection)
                        {
                            case ChartFaceDirection.Up:
                                // Perspective bars get wider margins, 0.6 of the box or 0.7 with a
                                // base. The depth is 0.7, or 0.75 with a base. Down and Left start
                                // just before the anchor, 0.1 or 0.15 of the box back.
                                labelBasePosition = new RectangleF(anchor.X - ((description.DrawBase) ? 0.7f : 0.6f) * pixelSize.Width * scalef,
                                                                   anchor.Y - 0.6f * pixelSize.Height * scalef,
                                                                   ((description.DrawBase) ? 1.4f : 1.2f) * pixelSize.Width * scalef,
                                                                   ((description.DrawBase) ? 0.75f : 0.7f) * pixelSize.Height * scalef);
                                break;
                            case ChartFaceDirection.Down:
                                labelBasePosition = new RectangleF(anchor.X - ((description.DrawBase) ? 0.7f : 0.6f) * pixelSize.Width * scalef,
                                                                   anchor.Y - ((description.DrawBase) ? 0.15f : 0.1f) * pixelSize.Height * scalef,
                                                                   ((description.DrawBase) ? 1.4f : 1.2f) * pixelSize.Width * scalef,
                                                                   ((description.DrawBase) ? 0.75f : 0.7f) * pixelSize.Height * scalef);
                                break;
                            case ChartFaceDirection.Right:
                                labelBasePosition = new RectangleF(anchor.X - 0.6f * pixelSize.Width * scalef,
                                                                   anchor.Y - ((description.DrawBase) ? 0.7f : 0.6f) * pixelSize.Height * scalef,
                                                                   ((description.DrawBase) ? 0.75f : 0.7f) * pixelSize.Width * scalef,
                                                                   ((description.DrawBase) ? 1.4f : 1.2f) * pixelSize.Height * scalef);
                                break;
                            case ChartFaceDirection.Left:
                                labelBasePosition = new RectangleF(anchor.X - ((description.DrawBase) ? 0.15f : 0.1f) * pixelSize.Width * scalef,
                                                                   anchor.Y - ((description.DrawBase) ? 0.7f : 0.6f ) * pixelSize.Height * scalef,
                                                                   ((description.DrawBase) ? 0.75f : 0.7f) * pixelSize.Width * scalef,
                                                                   ((description.DrawBase) ? 1.4f : 1.2f) * pixelSize.Height * scalef);
                                break;
                        }
                        break;
                    case ChartType.Bar3DRaster2D:
                    case ChartType.Cylinder3DRaster2D:
                        switch (description.FaceDirection)
                        {
                            case ChartFaceDirection.Up:
                                // 3D bars use 45% of the height for Up and Down; Up starts 0.35
                                // above the anchor and Down 0.05 above it. Right and Left use half
                                // the width and 70% of the height.
                                labelBasePosition = new RectangleF(anchor.X - 0.5f * pixelSize.Width * scalef,
                                                                   anchor.Y - 0.35f * pixelSize.Height * scalef,
                                                                   pixelSize.Width * scalef, 0.45f * pixelSize.Height * scalef);
                                break;
                            case ChartFaceDirection.Down:
                                labelBasePosition = new RectangleF(anchor.X - 0.5f * pixelSize.Width * scalef,
                                                                   anchor.Y - 0.05f * pixelSize.Height * scalef,
                                                                   pixelSize.Width * scalef, 0.45f * pixelSize.Height * scalef);
                                break;
                            case ChartFaceDirection.Right:
                                labelBasePosition = new RectangleF(anchor.X - 0.5f * pixelSize.Width * scalef,
                                                                   anchor.Y - 0.35f * pixelSize.Height * scalef,
                                                                   0.5f * pixelSize.Width * scalef, 0.7f * pixelSize.Height * scalef);
                                break;
                            case ChartFaceDirection.Left:
                                labelBasePosition = new RectangleF(anchor.X,
                                                                   anchor.Y - 0.35f * pixelSize.Height * scalef,
                                                                   0.5f * pixelSize.Width * scalef, 0.7f * pixelSize.Height * scalef);
                                break;
                        }
                        break;
                }

                // Holds both dimensions of the raw values array, whatever SingleObjects says.
                var sizes = new PairOf<int>(values.GetLength(0), values.GetLength(1));

                // Picks the label anchor from the rectangle: the top-left corner for Top, the
                // bottom-left corner for Bottom, and the middle of the left or right edge for Left
                // and Right. Any other position draws no label.
                switch (description.LabelPosition)
                {
                    case ChartLabelPosition.Top:
                        DrawChartLabel(chartHelper, values, columns, sizes, ref description,
                                       new PointF(labelBasePosition.Left, labelBasePosition.Top), pixelsize, ChartLabelPrefix.Brushes, objectNames);
                        break;
                    case ChartLabelPosition.Bottom:
                        DrawChartLabel(chartHelper, values, columns, sizes, ref description,
                                       new PointF(labelBasePosition.Left, labelBasePosition.Bottom), pixelsize, ChartLabelPrefix.Brushes, objectNames);
                        break;
                    case ChartLabelPosition.Left:
                        DrawChartLabel(chartHelper, values, columns, sizes, ref description,
                                       new PointF(labelBasePosition.Left, labelBasePosition.Top + 0.5f * labelBasePosition.Height), pixelsize, ChartLabelPrefix.Brushes, objectNames);
                        break;
                    case ChartLabelPosition.Right:
                        DrawChartLabel(chartHelper, values, columns, sizes, ref description,
                                       new PointF(labelBasePosition.Right, labelBasePosition.Top + 0.5f * labelBasePosition.Height), pixelsize, ChartLabelPrefix.Brushes, objectNames);
                        break;
                }
            }

            #endregion
        }
    }
}
