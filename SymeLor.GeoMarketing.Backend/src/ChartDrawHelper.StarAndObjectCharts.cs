/*
 * Draws several kinds of per-object charts in pixel space: stars built from one polygonal ray per
 * value, count charts built from stacked unit cubes, Klaiber boxes whose edges encode two or three
 * values, and single symbols, columns or spheres scaled by one value. Each Draw method derives a
 * scale from the values and maxima according to the compare type and returns early when there is
 * nothing to scale. It then moves the anchor with AlignAnchor to fit the chart's footprint, issues
 * drawing calls on _drawManager using brush, pen and font slots counted from the ChartHelper
 * offsets, and finally places a label through DrawChartLabel at a point chosen by the label
 * position. The Init methods fill the slots that the matching Draw methods refer to by offset, and
 * InitScaledObjectChart leaves at least one symbol for DrawScaledObjectChart to read. GetYMarkers
 * lazily yields round axis values that lie inside a given range.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
    /// <summary>
    /// Partial class implementing chart drawing routines
    /// </summary>
    internal partial class ChartDrawHelper
    {
        #region StarChart

        /// <summary>
        /// Draws one ray per value, each rotated about the anchor by an equal angle, with its
        /// length taken from the absolute value scaled against a maximum chosen by the compare
        /// type. The helper's buffers are reused for every ray: ScaledValueCache needs at least as
        /// many entries as there are values, and PointBuffer needs four points. Flag stars start
        /// their rays at an inner radius rMin, and the other star types start them at the anchor.
        /// </summary>
        private unsafe void DrawStarChart(ref ChartDescription description, PointF anchor, ChartHelper chartHelper,
                            decimal[,] values, decimal[] maxima, StarChartHelper helper, Column[] columns, SizeF pixelSize, string[] objectNames)
        {
            // scaleFactor starts as the largest absolute value, and the ratio scaleFactor /
            // maximum later sets how much of pixelSize the chart's footprint takes.
            decimal scaleFactor = 0;
            for (int i = 0; i < GetLength(values, description.SingleObjects); ++i)
            {
                scaleFactor = Math.Max(scaleFactor, Math.Abs(GetValue(values, i, description.SingleObjects)));
            }

            decimal maximum = 0;

            // With ObjectsToEverything, maximum is the largest of all maxima, so charts of
            // different objects share one scale and a small object gets a proportionally smaller
            // footprint.
            if (description.CompareType == ChartCompareType.ObjectsToEverything)
            {
                for (int j = 0; j < maxima.Length; ++j)
                {
                    maximum = Math.Max(maximum, maxima[j]);
                }
            }
            else if (description.CompareType == ChartCompareType.InRow)
            {
                // With InRow, maximum is this object's own largest absolute value, so the longest
                // ray reaches half the pixel height and the footprint ratio is 1.
                maximum = scaleFactor;
            }
            else
            {
                // In the remaining compare types, each value is measured against its own maximum.
                // scaleFactor becomes the largest of these ratios, skipping zero maxima, and
                // maximum is set to 1 so that scaleFactor / maximum equals that ratio. Example:
                // values 5 and 3 with maxima 10 and 4 give ratios 0.5 and 0.75, so scaleFactor is
                // 0.75.
                scaleFactor = 0;
                for (int i = 0; i < maxima.Length; ++i)
                {
                    if (maxima[i] != 0)
                    {
                        scaleFactor = Math.Max(scaleFactor, Math.Abs(GetValue(values, i, description.SingleObjects) / maxima[i]));
                    }
                }
                maximum = 1;
            }

            // A zero maximum leaves nothing to scale, so no rays and no label are drawn, and the
            // divisions by maximum below are never reached.
            if (maximum == 0)
            {
                return;
            }

            // The ray width is at most a tenth of the pixel width and shrinks once there are more
            // than ten rays. Example: 4 values give min(.1, .25) = .1, and 20 values give .05.
            float width = Math.Min(.1f, 1f / GetLength(values, description.SingleObjects)) * pixelSize.Width; // Breite der Spitze
            float rMin = 0;
            // rMin is the inner radius at which neighbouring rectangular flag rays of this width
            // just touch: half the width times tan(90° − 180°/n). Example: with 4 rays, tan(45°) =
            // 1, so rMin is half the width. With one or two rays it stays 0.
            if (description.Type == ChartType.FlagStarChart && GetLength(values, description.SingleObjects) > 2)
            {
                rMin = .5f * width * (float)Math.Tan(Math.PI / 2 - Math.PI / GetLength(values, description.SingleObjects));
            }

            // Flag stars keep the 2·rMin core at full size and scale only the remaining part of
            // the pixel size, so the footprint handed to AlignAnchor matches the drawn extent.
            if (description.Type == ChartType.FlagStarChart)
            {
                anchor = AlignAnchor(anchor, description.Alignment,
                                     new SizeF((pixelSize.Width - 2 * rMin) * (float)(float)(scaleFactor / maximum) + 2 * rMin,
                                               (pixelSize.Height - 2 * rMin) * (float)(float)(scaleFactor / maximum) + 2 * rMin));
            }
            else
            {
                anchor = AlignAnchor(anchor, description.Alignment,
                                     new SizeF(pixelSize.Width * (float)(float)(scaleFactor / maximum),
                                               pixelSize.Height * (float)(float)(scaleFactor / maximum)));
            }

            // Converts each value to a ray length in pixels, running from rMin for a zero value up
            // to half the pixel height for a value equal to the maximum. Absolute values are used,
            // so a negative value draws like a positive one. Example: height 100, rMin 0, value 30
            // and maximum 60 give 25.
            for (int i = 0; i < GetLength(values, description.SingleObjects); ++i)
            {
                switch (description.CompareType)
                {
                    case ChartCompareType.ObjectsToEverything:
                    case ChartCompareType.InRow:
                        helper.ScaledValueCache[i] = (float)(float)(Math.Abs(GetValue(values, i, description.SingleObjects)) / maximum) * (pixelSize.Height * .5f - rMin) + rMin;
                        break;
                    case ChartCompareType.InColumn:
                        if (maxima[i] != 0)
                        {
                            // When a maximum is zero, the ray is drawn at the length of a zero
                            // value, rMin.
                            helper.ScaledValueCache[i] = (float)(float)(Math.Abs(GetValue(values, i, description.SingleObjects)) / maxima[i]) * (pixelSize.Height * .5f - rMin) + rMin;
                        }
                        else
                        {
                            helper.ScaledValueCache[i] = rMin;
                        }
                        break;
                }
            }

            // All lengths are cached before any ray is drawn because the halfed and ribbon shapes
            // read the lengths of the next and previous rays, with the index wrapping modulo n.
            for (int i = 0; i < GetLength(values, description.SingleObjects); ++i)
            {
                // Each ray is built pointing straight up from the anchor and then rotated about
                // the anchor. The angle is computed in whole degrees by integer division, so with
                // 7 rays the second ray is turned by 51 degrees.
                helper.Matrix.Reset();
                helper.Matrix.RotateAt(i * 360 / GetLength(values, description.SingleObjects), anchor);

                switch (description.Type)
                {
                    // A flag ray is a rectangle of the computed width, centred on the vertical
                    // axis and running from rMin out to the ray length.
                    case ChartType.FlagStarChart:
                        helper.PointBuffer[0].X = anchor.X - width / 2;
                        helper.PointBuffer[0].Y = anchor.Y - helper.ScaledValueCache[i];
                        helper.PointBuffer[1].X = anchor.X + width / 2;
                        helper.PointBuffer[1].Y = anchor.Y - helper.ScaledValueCache[i];
                        helper.PointBuffer[2].X = anchor.X + width / 2;
                        helper.PointBuffer[2].Y = anchor.Y - rMin;
                        helper.PointBuffer[3].X = anchor.X - width / 2;
                        helper.PointBuffer[3].Y = anchor.Y - rMin;
                        break;
                    // A halfed ray is a kite from the anchor to the tip, with its side points at
                    // the half angle π/n toward each neighbour. The side distance is one eighth of
                    // the sum of this ray's length and the neighbour's length, so the shared
                    // corner of two adjacent kites lands on the same point and the outline stays
                    // closed.
                    case ChartType.HalfedStarChart:
                        helper.PointBuffer[0].X = anchor.X;
                        helper.PointBuffer[0].Y = anchor.Y - helper.ScaledValueCache[i];
                        float wOut = (helper.ScaledValueCache[(i + 1) % GetLength(values, description.SingleObjects)] + helper.ScaledValueCache[i]) / 8;
                        float wIn = (helper.ScaledValueCache[(i + GetLength(values, description.SingleObjects) - 1) % GetLength(values, description.SingleObjects)] + helper.ScaledValueCache[i]) / 8;
                        helper.PointBuffer[1].X = anchor.X + (float)Math.Sin(Math.PI / GetLength(values, description.SingleObjects)) * wOut;
                        helper.PointBuffer[1].Y = anchor.Y - (float)Math.Cos(Math.PI / GetLength(values, description.SingleObjects)) * wOut;
                        helper.PointBuffer[2] = anchor;
                        helper.PointBuffer[3].X = anchor.X - (float)Math.Sin(Math.PI / GetLength(values, description.SingleObjects)) * wIn;
                        helper.PointBuffer[3].Y = anchor.Y - (float)Math.Cos(Math.PI / GetLength(values, description.SingleObjects)) * wIn;
                        break;
                    // phi is at most π/8 and at most a quarter of the angular gap between rays.
                    // Example: 8 rays give π/16. The side points sit at three quarters of the ray
                    // length, offset sideways by 0.75·length·tan(phi), so the kite's widest part
                    // spans 2·phi as seen from the anchor and neighbouring kites never overlap.
                    case ChartType.QuadStarChart:
                        float phi = (float)Math.Min(Math.PI / 8, Math.PI / 2 / GetLength(values, description.SingleObjects));
                        float wThis = .75f * helper.ScaledValueCache[i] * (float)Math.Tan(phi);
                        helper.PointBuffer[0].X = anchor.X;
                        helper.PointBuffer[0].Y = anchor.Y - helper.ScaledValueCache[i];
                        helper.PointBuffer[1].X = anchor.X + wThis;
                        helper.PointBuffer[1].Y = anchor.Y - helper.ScaledValueCache[i] * 3 / 4;
                        helper.PointBuffer[2] = anchor;
                        helper.PointBuffer[3].X = anchor.X - wThis;
                        helper.PointBuffer[3].Y = anchor.Y - helper.ScaledValueCache[i] * 3 / 4;
                        break;
                    // The side points are the midpoints between this tip and the tips of the next
                    // and previous rays, which lie at ±2π/n with their own cached lengths.
                    // Consecutive kites therefore meet and together outline the polygon through
                    // all the tips.
                    case ChartType.RibbonStarChart:
                        helper.PointBuffer[0].X = anchor.X;
                        helper.PointBuffer[0].Y = anchor.Y - helper.ScaledValueCache[i];
                        float vOut = helper.ScaledValueCache[(i + 1) % GetLength(values, description.SingleObjects)];
                        float vIn = helper.ScaledValueCache[(i + GetLength(values, description.SingleObjects) - 1) % GetLength(values, description.SingleObjects)];
                        helper.PointBuffer[1].X = anchor.X + (float)Math.Sin(Math.PI * 2 / GetLength(values, description.SingleObjects)) * vOut / 2;
                        helper.PointBuffer[1].Y = anchor.Y - ((float)Math.Cos(Math.PI * 2 / GetLength(values, description.SingleObjects)) * vOut + helper.ScaledValueCache[i]) / 2;
                        helper.PointBuffer[2] = anchor;
                        helper.PointBuffer[3].X = anchor.X - (float)Math.Sin(Math.PI * 2 / GetLength(values, description.SingleObjects)) * vIn / 2;
                        helper.PointBuffer[3].Y = anchor.Y - ((float)Math.Cos(Math.PI * 2 / GetLength(values, description.SingleObjects)) * vIn + helper.ScaledValueCache[i]) / 2;
                        break;
                }

                // The four points are rotated in place and drawn as a closed polygon. Each ray
                // uses its own brush slot BrushOffset + i, and all rays share the pen slot.
                helper.Matrix.TransformPoints(helper.PointBuffer);

                // Pinning the buffer keeps the pointer passed to DrawPixelPolygon valid while the
                // call runs.
                fixed (PointF* pntBuf = helper.PointBuffer)
                {
                    _drawManager.DrawPixelPolygon(pntBuf, 4, chartHelper.BrushOffset + i, chartHelper.PenOffset);
                }
            }

            // The label is positioned from the longest drawn ray. labelSize is 1 by the column
            // count when SingleObjects is set, and the row count by 1 otherwise.
            if (description.LabelType != ChartLabelType.None)
            {
                float maxScale = 0;
                for (int i = 0; i < GetLength(values, description.SingleObjects); ++i)
                {
                    maxScale = Math.Max(maxScale, helper.ScaledValueCache[i]);
                }
                PairOf<int> labelSize = description.SingleObjects
                                            ? new PairOf<int>(1, values.GetLength(1))
                                            : new PairOf<int>(values.GetLength(0), 1);

                // Top and Bottom anchor the label above or below the star, and Left and Right
                // anchor it at the star's vertical middle on either side. A label position outside
                // these four cases draws no label.
                switch (description.LabelPosition)
                {
                    case ChartLabelPosition.Top:
                        DrawChartLabel(chartHelper, values, columns, labelSize, ref description, new PointF(anchor.X - maxScale, anchor.Y - (maxScale + rMin)), pixelSize, ChartLabelPrefix.Brushes, objectNames);
                        break;
                    case ChartLabelPosition.Bottom:
                        DrawChartLabel(chartHelper, values, columns, labelSize, ref description, new PointF(anchor.X - (maxScale + rMin), anchor.Y + (maxScale + rMin)), pixelSize, ChartLabelPrefix.Brushes, objectNames);
                        break;
                    case ChartLabelPosition.Left:
                        DrawChartLabel(chartHelper, values, columns, labelSize, ref description, new PointF(anchor.X - (maxScale + rMin), anchor.Y), pixelSize, ChartLabelPrefix.Brushes, objectNames);
                        break;
                    case ChartLabelPosition.Right:
                        DrawChartLabel(chartHelper, values, columns, labelSize, ref description, new PointF(anchor.X + (maxScale + rMin), anchor.Y), pixelSize, ChartLabelPrefix.Brushes, objectNames);
                        break;
                }
            }
        }
        #endregion
        #region CountChart

        /// <summary>
        /// Draws one cube for each UnitsPerCube of absolute value, rounded to a whole number, so a
        /// value of 7.4 with 2 units per cube gives 4 cubes. maxCubes fixes the grid size, so
        /// charts drawn with the same maxCubes get equal cube sizes. Because description is passed
        /// by ref, the UnitsPerCube correction below persists for the caller.
        /// </summary>
        private void DrawCountChart(ref ChartDescription description, PointF anchor, ChartHelper chartHelper, decimal[,] values,
                           int maxCubes, Column[] columns, SizeF pixelSize, string[] objectNames)
        {
            // A zero unit size would make every division below infinite, so it is replaced with 1
            // and written back.
            if (description.UnitsPerCube == 0)
            {
                description.UnitsPerCube = 1;
            }

            // The ClimbingStairs types stack cubes for every value and colour each value
            // differently, while the other types use only the first value. Math.Round rounds
            // midpoints to even, so 2.5 cubes become 2.
            int loopCount = description.Type == ChartType.ClimbingStairs || description.Type == ChartType.ClimbingStairsWithPanel ? GetLength(values, description.SingleObjects) : 1;
            int cubeCount = 0;
            for (int i = 0; i < loopCount; ++i)
            {
                cubeCount += (int)Math.Round((float)Math.Abs(GetValue(values, i, description.SingleObjects)) / description.UnitsPerCube);
            }
            // With no cubes, neither a base nor a label is drawn.
            if (cubeCount == 0)
            {
                return;
            }

            int rowSize, endX, endY, endZ;
            SizeF cubeSize;

            // Towers use a three-dimensional grid whose side is the rounded-up cube root of
            // maxCubes, and fill it along x, then depth, then height. Example: maxCubes 20 gives
            // rowSize 3, and cubeCount 10 gives endX 3, endZ 3 and endY 2. Cells are shrunk by 1.5
            // to leave room for the oblique depth offset.
            if (description.Type == ChartType.Towers)
            {
                rowSize = (int)Math.Ceiling(Math.Pow(maxCubes, 1f / 3f));

                cubeSize = new SizeF(pixelSize.Width / rowSize / 1.5F, pixelSize.Height / rowSize / 1.5F);
                endX = Math.Min(rowSize, cubeCount);
                endZ = Math.Min(rowSize, (cubeCount + rowSize - 1) / rowSize);
                endY = ((cubeCount + rowSize - 1) / rowSize + rowSize - 1) / rowSize;

                // Moves the anchor from the chart centre to the grid origin: left by half the
                // width and down by half the height, then corrected for the oblique shift of the
                // depth layers.
                anchor.X -= .5f * endX * cubeSize.Width;
                anchor.Y += .5f * endY * cubeSize.Height;
                anchor.X += .5f * (endZ * .5f - 1) * cubeSize.Width;
                anchor.Y -= .5f * (endZ * .5f - 1) * cubeSize.Height;
                anchor = AlignAnchor(anchor, description.Alignment,
                                     new SizeF(endX * cubeSize.Width, endY * cubeSize.Height));
            }
            else
            {
                // The flat types use a square grid whose side is the rounded-up square root of
                // maxCubes, filling each column upward before moving right. Example: maxCubes 10
                // gives rowSize 4, and 6 cubes give endY 4 and endX 2.
                rowSize = (int)Math.Ceiling(Math.Sqrt(maxCubes));
                cubeSize = new SizeF(pixelSize.Width / rowSize, pixelSize.Height / rowSize);
                endY = Math.Min(rowSize, cubeCount);
                endX = Math.Min(rowSize, (cubeCount + rowSize - 1) / rowSize);
                endZ = 1;

                anchor.X -= .5f * endX * cubeSize.Width;
                anchor.Y += .5f * endY * cubeSize.Height;

                // Panel and skyline cubes are drawn as boxes with an oblique depth, so the origin
                // moves a further quarter cell left and down to keep the chart centred.
                if (description.Type == ChartType.ClimbingStairsWithPanel || description.Type == ChartType.Skyline)
                {
                    anchor.X -= .25f * cubeSize.Width;
                    anchor.Y += .25f * cubeSize.Height;
                }

                anchor = AlignAnchor(anchor, description.Alignment,
                                     new SizeF(endX * cubeSize.Width, endY * cubeSize.Height));
            }

            // Each cube is drawn smaller than its grid cell by the factor 1 + ExplosionFactor,
            // which leaves gaps between cubes. Example: a factor of 0.25 turns 40-pixel cells into
            // 32-pixel boxes.
            SizeF boxSize = new SizeF(cubeSize.Width / (1f + description.ExplosionFactor),
                                      cubeSize.Height / (1f + description.ExplosionFactor));

            // The grid cursor is shared by all values, so the cubes of each value continue where
            // the previous value's cubes ended.
            int bX = 0, bY = 0, bZ = 0;

            // The bar types get a line under the grid, and the box types get a flat slab. The slab
            // uses brush slot BrushOffset + loopCount, the slot just after the per-value brushes.
            if (description.DrawBase)
            {
                switch (description.Type)
                {
                    case ChartType.XBarChart:
                    case ChartType.ClimbingStairs:
                        _drawManager.DrawPixelLine(
                            new PointF(anchor.X - .5f * cubeSize.Width, anchor.Y),
                            new PointF(anchor.X + (endX + .5f) * cubeSize.Width, anchor.Y),
                            chartHelper.PenOffset);
                        break;
                    case ChartType.ClimbingStairsWithPanel:
                    case ChartType.Towers:
                    case ChartType.Skyline:
                        _drawManager.DrawPixelBox(
                            new PointF(anchor.X - (.5f + .5f * (endZ - .5f)) * cubeSize.Width, anchor.Y + .5f * (endZ - .5f) * cubeSize.Height),
                            (endX + 1) * cubeSize.Width,
                            0,
                            (endZ + 1) * cubeSize.Height,
                            chartHelper.BrushOffset + loopCount);
                        break;
                }
            }

            for (int j = 0; j < loopCount; ++j)
            {
                // Repeats the rounding used for cubeCount, so the number of cubes drawn equals the
                // total counted above.
                int start = (int)Math.Round((float)Math.Abs(GetValue(values, j, description.SingleObjects)) / description.UnitsPerCube);
                if (start == 0) continue;

                for (int i = 0; i < start; ++i)
                {
                    // Each cube's cell is offset by the cursor, and each depth layer shifts the
                    // cube half a cell left and down to give an oblique projection.
                    PointF cubePos = new PointF(anchor.X + bX * cubeSize.Width - .5f * bZ * cubeSize.Width,
                                                anchor.Y - bY * cubeSize.Height + .5f * bZ * cubeSize.Width);

                    switch (description.Type)
                    {
                        // Flat cubes are centred in their cell. The cursor moves up, and after
                        // rowSize cubes it wraps to the bottom of the next column.
                        case ChartType.XBarChart:
                        case ChartType.ClimbingStairs:
                            cubePos.X += .5f * (cubeSize.Width - boxSize.Width);
                            cubePos.Y -= cubeSize.Height;
                            cubePos.Y += .5f * (cubeSize.Height - boxSize.Height);
                            _drawManager.DrawPixelRectangle(cubePos, boxSize.Width, boxSize.Height, chartHelper.BrushOffset + j, chartHelper.PenOffset);
                            bY++;
                            if (bY < rowSize)
                                continue;
                            bY = 0;
                            bX++;
                            break;
                        // The box is shifted within its cell to account for its oblique depth, and
                        // the cursor wraps exactly as for flat bars.
                        case ChartType.ClimbingStairsWithPanel:
                        case ChartType.Skyline:
                            cubePos.X += .75f * (cubeSize.Width - boxSize.Width);
                            cubePos.Y -= .75f * (cubeSize.Height - boxSize.Height);
                            _drawManager.DrawPixelBox(cubePos, boxSize.Width, boxSize.Height, boxSize.Width, chartHelper.BrushOffset + j);
                            bY++;
                            if (bY < rowSize)
                                continue;
                            bY = 0;
                            bX++;
                            break;
                        // With SingleObjects set, every tower cube uses the first brush slot. The
                        // cursor advances along x, then depth, then height, each wrapping at
                        // rowSize.
                        case ChartType.Towers:
                            cubePos.X += .75f * (cubeSize.Width - boxSize.Width);
                            cubePos.Y -= .75f * (cubeSize.Height - boxSize.Height);
                            _drawManager.DrawPixelBox(cubePos, boxSize.Width, boxSize.Height, boxSize.Width, chartHelper.BrushOffset + (description.SingleObjects ? 0 : j));
                            bX++;
                            if (bX < rowSize)
                                continue;
                            bX = 0;
                            bZ++;
                            if (bZ < rowSize)
                                continue;
                            bZ = 0;
                            bY++;
                            break;
                    }
                }
            }

            // r is the bounding rectangle of the cube grid, widened for the base and for the
            // oblique depth, and the label is anchored on one of its edges.
            if (description.LabelType != ChartLabelType.None)
            {
                RectangleF r = new RectangleF();
                r.X = anchor.X;
                r.Width = endX * cubeSize.Width;
                r.Y = anchor.Y - endY * cubeSize.Height;
                r.Height = endY * cubeSize.Height;

                if (description.Type == ChartType.XBarChart ||
                    description.Type == ChartType.ClimbingStairs)
                {
                    if (description.DrawBase)
                    {
                        r.X -= .5f * cubeSize.Width;
                        r.Width += cubeSize.Width;
                    }
                }
                else
                {
                    r.X -= .5f * (endZ - 1) * cubeSize.Width;
                    r.Width += .5f * (endZ) * cubeSize.Width;
                    r.Y -= .5f * cubeSize.Height;
                    r.Height += .5f * endZ * cubeSize.Height; // Breite entspricht Höhe
                    if (description.DrawBase)
                    {
                        r.X -= .75f * cubeSize.Width;
                        r.Width += (1.5f) * cubeSize.Width;
                        r.Height += .25f * cubeSize.Width;
                    }
                }

                // labelSize follows the same row-or-column rule as the star chart, using loopCount
                // entries.
                PairOf<int> labelSize = description.SingleObjects
                                            ? new PairOf<int>(1, loopCount)
                                            : new PairOf<int>(loopCount, 1);

                switch (description.LabelPosition)
                {
                    case ChartLabelPosition.Top:
                        DrawChartLabel(chartHelper, values, columns, labelSize, ref description, new PointF(r.Left, r.Top), pixelSize, ChartLabelPrefix.Brushes, objectNames);
                        break;
                    case ChartLabelPosition.Bottom:
                        DrawChartLabel(chartHelper, values, columns, labelSize, ref description, new PointF(r.Left, r.Bottom), pixelSize, ChartLabelPrefix.Brushes, objectNames);
                        break;
                    case ChartLabelPosition.Left:
                        DrawChartLabel(chartHelper, values, columns, labelSize, ref description, new PointF(r.Left, r.Top + .5f * r.Height), pixelSize, ChartLabelPrefix.Brushes, objectNames);
                        break;
                    case ChartLabelPosition.Right:
                        DrawChartLabel(chartHelper, values, columns, labelSize, ref description, new PointF(r.Right, r.Top + .5f * r.Height), pixelSize, ChartLabelPrefix.Brushes, objectNames);
                        break;
                }
            }
        }

        #endregion
        #region KlaiberChart

        /// <summary>
        /// Fills brush slot BrushOffset with the first configured brush, or with a white default
        /// when none is set. It also fills pen slot PenOffset with the default pen and sets up the
        /// label font. Pen slot PenOffset + 1 receives a pen with triangle arrows at both ends,
        /// whose colour and fixation come from the font and whose size is a fifth of the font size.
        /// </summary>
        private void InitKlaiberChart(ref ChartDescription cd, ChartHelper chartHelper)
        {
            if (cd.Brushes == null || cd.Brushes.Length == 0)
            {
                BrushDescription brush = BrushDescription.CreateDefault();
                brush.Foreground = Color.White;
                _drawManager.SetupBrush(chartHelper.BrushOffset, brush);
            }
            else
            {
                _drawManager.SetupBrush(chartHelper.BrushOffset, cd.Brushes[0]);
            }

            _drawManager.SetupPen(chartHelper.PenOffset, PenDescription.CreateDefault());

            FontDescription font = cd.LabelFont;
            _drawManager.SetupFont(chartHelper.FontOffset, font);

            PenDescription arrowPen = PenDescription.CreateDefault();
            arrowPen.Parts[0].Foreground = font.Foreground;
            arrowPen.Parts[0].PercentWidth = 100;
            arrowPen.Size = 0.2f * font.Size;
            arrowPen.Fixation = font.Fixation;
            arrowPen.StartArrow.Style = ArrowStyle.TriangleArrow;
            // The chained assignment sets both the arrow width and the arrow length to 2.
            arrowPen.StartArrow.Width = (arrowPen.StartArrow.Length) = 2;
            arrowPen.EndArrow.Style = ArrowStyle.TriangleArrow;
            arrowPen.EndArrow.Width = (arrowPen.EndArrow.Length) = 2;
            _drawManager.SetupPen(chartHelper.PenOffset + 1, arrowPen);
        }

        /// <summary>
        /// Draws a single box whose width comes from the first value, its height from the second
        /// and, for KlaiberChartXYZ, its depth from the third. Only column 0 is read, so values
        /// needs at least two rows. Example with ObjectsToEverything: maxima 50 and 100, values 25
        /// and 100, and a 40×40 pixel size give a width of 10 and a height of 40.
        /// </summary>
        private void DrawKlaiberChart(ref ChartDescription description, PointF anchor, ChartHelper chartHelper,
            decimal[,] values, decimal[] maxima, Column[] columns, SizeF pixelSize, string[] objectNames)
        {
            float xDistance = 0;
            float yDistance = 0;
            float zDistance = 0;
            // At least two maxima are required, and the method returns without drawing when there
            // are fewer.
            if (maxima.Length < 2)
            {
                return;
            }
            if (description.CompareType == ChartCompareType.ObjectsToEverything)
            {
                decimal maximum = Math.Max(maxima[0], maxima[1]);
                if (maxima.Length > 2 && description.Type == ChartType.KlaiberChartXYZ)
                {
                    maximum = Math.Max(maximum, maxima[2]);
                }
                if (maximum == 0)
                {
                    return;
                }
                xDistance = (float)(float)(Math.Abs(values[0, 0]) / maximum) * pixelSize.Width;
                yDistance = (float)(float)(Math.Abs(values[1, 0]) / maximum) * pixelSize.Height;
                if (values.GetLength(0) > 2 && description.Type == ChartType.KlaiberChartXYZ)
                {
                    zDistance = (float)(float)(Math.Abs(values[2, 0]) / maximum) * pixelSize.Width;
                }
            }
            else if (description.CompareType == ChartCompareType.InRow)
            {
                // With InRow, the largest of this object's absolute values fills the pixel size,
                // and the other edges are drawn in proportion to it.
                decimal maximum = Math.Max(Math.Abs(values[0, 0]), Math.Abs(values[1, 0]));
                if (values.GetLength(0) > 2 && description.Type == ChartType.KlaiberChartXYZ)
                {
                    maximum = Math.Max(maximum, Math.Abs(values[2, 0]));
                }
                if (maximum == 0)
                {
                    return;
                }
                xDistance = (float)(float)(Math.Abs(values[0, 0]) / maximum) * pixelSize.Width;
                yDistance = (float)(float)(Math.Abs(values[1, 0]) / maximum) * pixelSize.Height;
                if (values.GetLength(0) > 2 && description.Type == ChartType.KlaiberChartXYZ)
                {
                    zDistance = (float)(float)(Math.Abs(values[2, 0]) / maximum) * pixelSize.Width;
                }
            }
            else
            {
                // Each edge is scaled against its own maximum. An edge whose maximum is not
                // positive stays 0, which makes the box flat in that direction.
                if (maxima[0] > 0)
                {
                    xDistance = (float)(float)(Math.Abs(values[0, 0]) / maxima[0]) * pixelSize.Width;
                }
                if (maxima[1] > 0)
                {
                    yDistance = (float)(float)(Math.Abs(values[1, 0]) / maxima[1]) * pixelSize.Height;
                }
                if (maxima.Length > 2 && description.Type == ChartType.KlaiberChartXYZ && maxima[2] > 0)
                {
                    zDistance = (float)(float)(Math.Abs(values[2, 0]) / maxima[2]) * pixelSize.Width;
                }
            }

            // Only the width and height go into the footprint for alignment. The anchor is then
            // moved to the box's bottom-left front corner, which includes a quarter of the depth
            // in each direction for the oblique projection.
            anchor = AlignAnchor(anchor, description.Alignment, new SizeF(xDistance, yDistance));
            anchor.X -= xDistance / 2 + zDistance / 4;
            anchor.Y += yDistance / 2 + zDistance / 4;

            _drawManager.DrawPixelBox(anchor, xDistance, yDistance, zDistance, chartHelper.BrushOffset);

            if (description.LabelType != ChartLabelType.None)
            {
                // The label has one row per encoded edge and uses the XYZ prefix. Bottom uses the
                // box's corner point directly.
                SizeF textSize = pixelSize;
                PairOf<int> labelSize = description.Type == ChartType.KlaiberChartXYZ
                                            ? new PairOf<int>(3, 1)
                                            : new PairOf<int>(2, 1);
                switch (description.LabelPosition)
                {
                    case ChartLabelPosition.Top:
                        DrawChartLabel(chartHelper, values, columns, labelSize, ref description, new PointF(anchor.X, anchor.Y - yDistance - .5f * zDistance), textSize, ChartLabelPrefix.XYZ, objectNames);
                        break;
                    case ChartLabelPosition.Left:
                        DrawChartLabel(chartHelper, values, columns, labelSize, ref description, new PointF(anchor.X, anchor.Y - .5f * yDistance - .25f * zDistance), textSize, ChartLabelPrefix.XYZ, objectNames);
                        break;
                    case ChartLabelPosition.Bottom:
                        DrawChartLabel(chartHelper, values, columns, labelSize, ref description, anchor, textSize, ChartLabelPrefix.XYZ, objectNames);
                        break;
                    case ChartLabelPosition.Right:
                        DrawChartLabel(chartHelper, values, columns, labelSize, ref description, new PointF(anchor.X + xDistance + .5f * zDistance, anchor.Y - .5f * yDistance - .25f * zDistance), textSize, ChartLabelPrefix.XYZ, objectNames);
                        break;
                }
            }
        }

        #endregion
        #region ScaledObjectChart

        /// <summary>
        /// For ScaledSymbols, the method makes sure Symbols holds at least one entry, using a
        /// default symbol when the list is null or empty and otherwise loading the first symbol
        /// through the project. The result is written back through ref. The other types fill brush
        /// slot BrushOffset with the first brush, or with white. The label font slot is set up in
        /// every case.
        /// </summary>
        private void InitScaledObjectChart(ref ChartDescription cd, ChartHelper chartHelper)
        {
            if (cd.Type == ChartType.ScaledSymbols)
            {
                if (cd.Symbols == null || cd.Symbols.Length == 0)
                {
                    cd.Symbols = new[] { SymbolDescription.CreateDefault() };
                }
                else
                {
                    _project.LoadSymbol(ref cd.Symbols[0]);
                }
            }
            else
            {
                if (cd.Brushes == null || cd.Brushes.Length == 0)
                {
                    BrushDescription brush = BrushDescription.CreateDefault();
                    brush.Foreground = Color.White;
                    _drawManager.SetupBrush(chartHelper.BrushOffset, brush);
                }
                else
                {
                    _drawManager.SetupBrush(chartHelper.BrushOffset, cd.Brushes[0]);
                }
            }
            FontDescription font = cd.LabelFont;
            _drawManager.SetupFont(chartHelper.FontOffset, font);
        }

        /// <summary>
        /// Scales one shape by the first value against maximum. Symbols use the square root, so
        /// their area follows the value, and the other types use the cube root, so their volume
        /// does. Example: value 25 and maximum 100 give a factor of 0.5 for symbols and about 0.63
        /// for columns and spheres.
        /// </summary>
        private void DrawScaledObjectChart(ref ChartDescription description, PointF anchor, ChartHelper chartHelper,
                                      decimal[,] values, decimal maximum, Column[] column, SizeF pixelSize, string[] objectNames)
        {
            if (maximum == 0)
            {
                return;
            }
            SizeF symbolSize = pixelSize;
            if (description.Type == ChartType.ScaledSymbols)
            {
                float s = (float)Math.Sqrt((double)(values[0, 0] / maximum));
                symbolSize.Width *= s;
                symbolSize.Height *= s;
            }
            else
            {
                float s = (float)Math.Pow((double)(values[0, 0] / maximum), 1.0 / 3.0);
                symbolSize.Width *= s;
                symbolSize.Height *= s;
            }
            RectangleF textRect = new RectangleF();

            switch (description.Type)
            {
                case ChartType.ScaledSymbols:
                    {
                        anchor = AlignAnchor(anchor, description.Alignment, symbolSize);
                        // A single symbol slot is prepared with the scaled height as its pixel
                        // size and hotspot 50,50, and it is drawn at the aligned anchor. textRect
                        // is the symbol's box centred on the anchor.
                        _drawManager.InitSymbols(1);
                        SymbolDescription symboldescr = description.Symbols[0];
                        symboldescr.Size = symbolSize.Height;
                        symboldescr.Fixation = SizeFixationType.Pixel;
                        symboldescr.HotSpot = new PointF(50, 50);
                        _drawManager.SetupSymbol(0, symboldescr, _project);
                        _drawManager.DrawPixelSymbol(anchor, 0);
                        textRect = new RectangleF(anchor.X - symbolSize.Width / 2,
                                                  anchor.Y - symbolSize.Height / 2,
                                                  symbolSize.Width,
                                                  symbolSize.Height);
                    }
                    break;
                case ChartType.ScaledColumns:
                    {
                        // Columns are shrunk by 1.5 so that the front face plus its oblique depth,
                        // which equals the width, fits the pixel size. textRect covers that whole
                        // extent before the anchor moves to the box's bottom-left front corner.
                        symbolSize.Width /= 1.5F;
                        symbolSize.Height /= 1.5F;

                        anchor = AlignAnchor(anchor, description.Alignment, symbolSize);
                        textRect = new RectangleF(anchor.X - .75f * symbolSize.Width,
                                                  anchor.Y - .5f * symbolSize.Height - .25f * symbolSize.Width,
                                                  1.5f * symbolSize.Width,
                                                  symbolSize.Height + .5f * symbolSize.Width);
                        anchor.X -= symbolSize.Width * .75F;
                        anchor.Y += symbolSize.Height * .75F;
                        _drawManager.DrawPixelBox(anchor, symbolSize.Width, symbolSize.Height, symbolSize.Width, chartHelper.BrushOffset);
                    }
                    break;
                case ChartType.ScaledSpheres:
                    {
                        // The sphere is centred on the aligned anchor, and textRect is its
                        // bounding box.
                        anchor = AlignAnchor(anchor, description.Alignment, symbolSize);
                        _drawManager.DrawPixelSphere(anchor, symbolSize.Width, symbolSize.Height, chartHelper.BrushOffset);
                        textRect = new RectangleF(anchor.X - symbolSize.Width / 2,
                                                  anchor.Y - symbolSize.Height / 2,
                                                  symbolSize.Width,
                                                  symbolSize.Height);
                    }
                    break;
            }

            // The label covers the single value without a prefix and is placed on an edge of
            // textRect.
            if (description.LabelType != ChartLabelType.None)
            {
                switch (description.LabelPosition)
                {
                    case ChartLabelPosition.Top:
                        DrawChartLabel(chartHelper, values, column, new PairOf<int>(1, 1), ref description, new PointF(textRect.Left, textRect.Top), pixelSize, ChartLabelPrefix.None, objectNames);
                        break;
                    case ChartLabelPosition.Bottom:
                        DrawChartLabel(chartHelper, values, column, new PairOf<int>(1, 1), ref description, new PointF(textRect.Left, textRect.Bottom), pixelSize, ChartLabelPrefix.None, objectNames);
                        break;
                    case ChartLabelPosition.Left:
                        DrawChartLabel(chartHelper, values, column, new PairOf<int>(1, 1), ref description, new PointF(textRect.Left, textRect.Top + .5f * textRect.Height), pixelSize, ChartLabelPrefix.None, objectNames);
                        break;
                    case ChartLabelPosition.Right:
                        DrawChartLabel(chartHelper, values, column, new PairOf<int>(1, 1), ref description, new PointF(textRect.Right, textRect.Top + .5f * textRect.Height), pixelSize, ChartLabelPrefix.None, objectNames);
                        break;
                }
            }
        }

        /// <summary>
        /// Yields round marker values that lie within the closed range from min to max, in
        /// ascending order. A zero span yields nothing. The iterator is lazy, so nothing is
        /// computed until it is enumerated.
        /// </summary>
        private IEnumerable<float> GetYMarkers(decimal minDec, decimal maxDec)
        {
            double min = (double)minDec;
            double max = (double)maxDec;
            double span = (max - min);
            if (span == 0)
            {
                yield break;
            }

            // Scales span by powers of ten into the interval [1, 10), and shift records the factor
            // removed. Example: a span of 35 becomes 3.5 with shift 10.
            double shift = 1;
            while (span >= 10)
            {
                shift *= 10;
                span /= 10;
            }
            while (span < 1)
            {
                shift /= 10;
                span *= 10;
            }

            // The leading digit of the normalized span picks the step: 1 gives 0.2·shift, 2 gives
            // 0.5·shift, 3 or 4 gives shift, and 5 to 9 gives 2·shift. Example: min 0 and max 35
            // yield 0, 10, 20 and 30. Candidates are multiples of the step lying only a few steps
            // from zero, so a range that is narrow relative to its distance from zero, such as
            // 1000 to 1035, yields no markers.
            switch ((int)span)
            {
                case 1:
                    for (int i = -20; i <= 20; i += 2)
                    {
                        double value = i * shift * .1;
                        if (value >= min && value <= max) yield return (float)value;
                    }
                    break;
                case 2:
                    for (int i = -30; i <= 30; i += 5)
                    {
                        double value = i * shift * .1;
                        if (value >= min && value <= max) yield return (float)value;
                    }
                    break;

                case 3:
                case 4:
                    for (int i = -5; i <= 5; ++i)
                    {
                        double value = i * shift;
                        if (value >= min && value <= max) yield return (float)value;
                    }
                    break;
                case 5:
                case 6:
                case 7:
                case 8:
                case 9:
                    for (int i = -10; i <= 10; i += 2)
                    {
                        double value = i * shift;
                        if (value >= min && value <= max) yield return (float)value;
                    }
                    break;
                // Reached only if the normalized span falls outside 1 to 9, in which case no
                // markers are produced.
                default:
                    yield break;
            }
        }

        #endregion
    }
}
