/*
 * Draws one stacked segment chart (full circle, doughnut, half circle, column, bar or clustered
 * column) at a pixel anchor and, if asked, its label. DrawSegmentChart first finds a normalization
 * scale from the segment values or the supplied maxima. It then picks a start angle, a signed step
 * angle and two order indices (top, positiveCutoff) from the chart type and face direction. Next
 * it fills the caller's scaleBuffer and explosionBuffer per segment, aligns the anchor through
 * AlignAnchor and draws base lines or brackets. It passes each segment to DrawSegment in a
 * type-dependent order and finally builds a bounding rectangle from which DrawChartLabel places
 * the label. The segment count always comes from GetLength(values, description.SingleObjects), so
 * both buffers must hold at least that many entries.
 */
using System;
using System.Drawing;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend {
    /// <summary>
    /// Helpermethods for creating Charts.
    /// </summary>
    internal partial class ChartDrawHelper {
        #region Private Methodes
        /// <summary>
        /// Verarbeitet eine einzelne Segmentgrafik.
        /// </summary>
        /// <param name="description">Beschreibung des Diagramms</param>
        /// <param name="anchor">Ankerpunkt der Grafik in Pixelkoordinaten</param>
        /// <param name="pixelSize">Pixelgröße einer Chart Grafik</param>
        private void DrawSegmentChart(ref ChartDescription description, PointF anchor, ChartHelper chartHelper, decimal[,] values, decimal[] maxima, float[] scaleBuffer, float[] explosionBuffer, Column[] columns, SizeF pixelSize, string[] objectNames) {
            // clockwise is cleared only by the column, bar and clustered-column face directions
            // that mirror the layout; it negates stepAngle below and is also passed to every
            // DrawSegment call.
            var clockwise = true;

            // determine normalization scale factor
            var scale = (decimal)0;
            // A fifth of the cell height is passed to DrawSegment as the thickness, and is reused
            // for the bar brackets and as label padding; a 50-pixel cell height gives 10 pixels.
            float defaultWidth = pixelSize.Height * 0.2f;
            if (description.CompareType != ChartCompareType.InColumn) {
                for (int i = 0; i < GetLength(values, description.SingleObjects); i++) {
                    if (description.CompareType == ChartCompareType.ObjectPlus)
                        //maximum for this object
                        scale = Math.Max(scale, maxima[i]);
                    else
                        //maximum for this column
                        scale = Math.Max(scale, Math.Abs(GetValue(values, i, description.SingleObjects)));
                }
            }
            // Forcing 1 keeps the decimal division below from throwing DivideByZeroException when
            // every value or maximum is zero; each segment then simply gets scaleBuffer 0.
            if (scale == 0)
                scale = 1;

            // compute angle parameters for the chart layout
            float baseAngle = 0;
            // Segment i spans baseAngle + i * stepAngle to baseAngle + (i + 1) * stepAngle. top
            // and positiveCutoff only steer the draw order in the reordered branch further down.
            // Chart types not listed in this switch keep all four values at 0.
            float stepAngle = 0;
            int top = 0;
            int positiveCutoff = 0;
            switch (description.Type) {
                // Full circles split 360 degrees evenly, starting at 270. Example with 8 segments:
                // stepAngle 45, top 8 * 5 / 8 = 5 and positiveCutoff 8 / 8 = 1; the integer
                // divisions round down.
                case ChartType.Stacked_Circle:
                case ChartType.Stacked_Circle_Doughnut:
                    baseAngle = 270;
                    stepAngle = 360f / GetLength(values, description.SingleObjects);

                    //top = beginning of positive area
                    top = GetLength(values, description.SingleObjects) * 5 / 8;
                    positiveCutoff = GetLength(values, description.SingleObjects) / 8;
                    break;
                // The half circle uses the same 360 / n step as the full circle. With 6 segments,
                // top is 0 and positiveCutoff is 3, so the reordered branch draws 0, 1, 2 and then
                // 5, 4, 3.
                case ChartType.Stacked_Half_Circle:
                    baseAngle = 270;
                    stepAngle = 360f / GetLength(values, description.SingleObjects);
                    top = 0;
                    positiveCutoff = GetLength(values, description.SingleObjects) / 2;
                    break;
                case ChartType.Stacked_Column:
                case ChartType.Stacked_Bar:
                    // Columns and bars spread their segments over 180 degrees, and the face
                    // direction picks the start angle, the turning direction and the order
                    // indices. Example for bars facing Left with 8 segments: top 7 and
                    // positiveCutoff 2 give the draw order 7, then 0, 1, then 6 down to 2.
                    stepAngle = 180f / GetLength(values, description.SingleObjects);

                    //clockwise?
                    switch (description.FaceDirection) {
                        case ChartFaceDirection.Left:
                            baseAngle = 270;
                            top = GetLength(values, description.SingleObjects) - 1;
                            positiveCutoff = GetLength(values, description.SingleObjects) / 4;
                            break;
                        case ChartFaceDirection.Down:
                            // Facing Down with 8 bars, top is 2 and positiveCutoff is 0, so
                            // segments 2 to 7 are drawn first and then 1 and 0.
                            baseAngle = 180;
                            top = GetLength(values, description.SingleObjects) / 4;
                            positiveCutoff = 0;
                            clockwise = false;
                            break;
                        case ChartFaceDirection.Right:
                            // Facing Right with 8 bars, top 6 does not exceed positiveCutoff 7, so
                            // the other branch draws 6, then 5 down to 0, and 7 last.
                            baseAngle = 270;
                            top = GetLength(values, description.SingleObjects) * 3 / 4;
                            positiveCutoff = GetLength(values, description.SingleObjects) - 1;
                            clockwise = false;
                            break;
                        case ChartFaceDirection.Up:
                            baseAngle = 180;
                            top = 0;
                            positiveCutoff = GetLength(values, description.SingleObjects) * 3 / 4;
                            break;
                    }
                    // Negating the step makes the angles run backwards from baseAngle; for 8 bars
                    // facing Down the segment starts are 180, 157.5, 135 and so on.
                    if (!clockwise)
                        stepAngle = -stepAngle;
                    break;
                case ChartType.Stacked_ClusteredColumn:
                    // Clustered columns use the same 180-degree spread with their own indices.
                    // With 6 segments facing Up, top is 3 and positiveCutoff is 5, so the draw
                    // order is 3, 4, then 2, 1, 0, then 5.
                    stepAngle = 180f / GetLength(values, description.SingleObjects);

                    //clockwise?
                    switch (description.FaceDirection) {
                        case ChartFaceDirection.Left:
                            baseAngle = 270;
                            top = 0;
                            positiveCutoff = GetLength(values, description.SingleObjects) - 1;
                            break;
                        case ChartFaceDirection.Down:
                            baseAngle = 180;
                            top = GetLength(values, description.SingleObjects) - 1;
                            positiveCutoff = GetLength(values, description.SingleObjects) / 2;
                            clockwise = false;
                            break;
                        case ChartFaceDirection.Right:
                            baseAngle = 270;
                            top = 0;
                            positiveCutoff = GetLength(values, description.SingleObjects) - 1;
                            clockwise = false;
                            break;
                        case ChartFaceDirection.Up:
                            baseAngle = 180;
                            top = GetLength(values, description.SingleObjects) / 2;
                            positiveCutoff = GetLength(values, description.SingleObjects) - 1;
                            break;
                    }
                    if (!clockwise)
                        stepAngle = -stepAngle;
                    break;
            }

            // determine maximum area descriptor
            float maximumScaleFactor = 0;
            for (int i = 0; i < GetLength(values, description.SingleObjects); i++) {
                // Here every segment is measured against the one shared scale. Example: scale 100
                // and value -25 give sqrt(25 / 100) = 0.5, so the sign plays no part.
                if (description.CompareType != ChartCompareType.InColumn) {
                    //scale relative to the absolute maximum. Additional sqrt to ensure area is
                    //proportional to the values, not the bar height
                    scaleBuffer[i] = (float)Math.Sqrt((double)(Math.Abs(GetValue(values, i, description.SingleObjects)) / scale));
                } else {
                    // InColumn measures each segment against its own maxima entry, so each
                    // segment's size is relative to its own maximum rather than to a shared one. A
                    // zero maximum is caught first because decimal division by zero throws.
                    if (maxima[i] == 0)
                        //use 0 if the target area has [0,0] as bounding rectangle
                        scaleBuffer[i] = 0;
                    else
                        //scale relative to the maximum in the term. Additional sqrt to ensure
                        //area is proportional to the values, not the bar height
                        scaleBuffer[i] = (float)Math.Sqrt((double)(Math.Abs(GetValue(values, i, description.SingleObjects)) / maxima[i]));

                }
                // This is taken before the explosion step below shrinks scaleBuffer[i], so it
                // reflects the full size.
                maximumScaleFactor = Math.Max(scaleBuffer[i], maximumScaleFactor);

                // handle explosion
                explosionBuffer[i] = 0;
                // Example with ExplosionFactor 1 and a normal scale of 0.8: the scale shrinks to
                // 0.8 / 1.5 ≈ 0.533 and the offset is 0.267 * Width * 0.5 ≈ 0.133 * Width. The
                // shrunk half-width plus the offset then equals the unexploded half-width 0.4 *
                // Width. Zero or negative factors skip this step.
                if (description.ExplosionFactor > 0) {
                    float normalScale = scaleBuffer[i];

                    // compute new scale
                    scaleBuffer[i] = scaleBuffer[i] / (1 + 0.5f * description.ExplosionFactor);

                    explosionBuffer[i] = (normalScale - scaleBuffer[i]) * pixelSize.Width * 0.5f;
                }
            } // for (int i = ...

            // adjust anchor for all kinds of charts
            switch (description.Type) {
                case ChartType.Stacked_Circle:
                case ChartType.Stacked_Circle_Doughnut:
                    anchor = AlignAnchor(anchor, description.Alignment, new SizeF(pixelSize.Width * maximumScaleFactor, pixelSize.Height * maximumScaleFactor));
                    break;
                case ChartType.Stacked_Half_Circle:
                    anchor = AlignAnchor(anchor, description.Alignment, new SizeF(pixelSize.Width * maximumScaleFactor, 0.5f * pixelSize.Height * maximumScaleFactor));
                    break;
                // Columns and bars first move the anchor by a quarter of the scaled size along the
                // face axis, then align a box half as deep. Example: Width = Height = 40 with
                // maximumScaleFactor 1 facing Up moves anchor.Y by +10 and aligns a 40 by 20 box.
                case ChartType.Stacked_Column:
                case ChartType.Stacked_Bar:
                    switch (description.FaceDirection) {
                        case ChartFaceDirection.Up:
                            anchor.Y += 0.25f * pixelSize.Height * maximumScaleFactor;
                            anchor = AlignAnchor(anchor, description.Alignment, new SizeF(pixelSize.Width * maximumScaleFactor, 0.5f * pixelSize.Height * maximumScaleFactor));
                            break;
                        case ChartFaceDirection.Right:
                            anchor.X += 0.25f * pixelSize.Width * maximumScaleFactor;
                            anchor = AlignAnchor(anchor, description.Alignment, new SizeF(0.5f * pixelSize.Width * maximumScaleFactor, pixelSize.Height * maximumScaleFactor));
                            break;
                        case ChartFaceDirection.Left:
                            anchor.X -= 0.25f * pixelSize.Width * maximumScaleFactor;
                            anchor = AlignAnchor(anchor, description.Alignment, new SizeF(0.5f * pixelSize.Width * maximumScaleFactor, pixelSize.Height * maximumScaleFactor));
                            break;
                        case ChartFaceDirection.Down:
                            anchor.Y -= 0.25f * pixelSize.Height * maximumScaleFactor;
                            anchor = AlignAnchor(anchor, description.Alignment, new SizeF(pixelSize.Width * maximumScaleFactor, 0.5f * pixelSize.Height * maximumScaleFactor));
                            break;
                    }
                    break;
                // Clustered columns facing Up or Down shift by an eighth of the height and align a
                // box a quarter high. Facing Left or Right, they shift by a quarter of the width
                // and align a box half wide and half high. Example: Height 40 facing Up gives a
                // 5-pixel shift and a 40 by 10 box.
                case ChartType.Stacked_ClusteredColumn:
                    switch (description.FaceDirection) {
                        case ChartFaceDirection.Up:
                            anchor.Y += 0.125f * pixelSize.Height * maximumScaleFactor;
                            anchor = AlignAnchor(anchor, description.Alignment, new SizeF(pixelSize.Width * maximumScaleFactor, 0.25f * pixelSize.Height * maximumScaleFactor));
                            break;
                        case ChartFaceDirection.Right:
                            anchor.X += 0.25f * pixelSize.Width * maximumScaleFactor;
                            anchor = AlignAnchor(anchor, description.Alignment, new SizeF(0.5f * pixelSize.Width * maximumScaleFactor, 0.5f * pixelSize.Height * maximumScaleFactor));
                            break;
                        case ChartFaceDirection.Left:
                            anchor.X -= 0.25f * pixelSize.Width * maximumScaleFactor;
                            anchor = AlignAnchor(anchor, description.Alignment, new SizeF(0.5f * pixelSize.Width * maximumScaleFactor, 0.5f * pixelSize.Height * maximumScaleFactor));
                            break;
                        case ChartFaceDirection.Down:
                            anchor.Y -= 0.125f * pixelSize.Height * maximumScaleFactor;
                            anchor = AlignAnchor(anchor, description.Alignment, new SizeF(pixelSize.Width * maximumScaleFactor, 0.25f * pixelSize.Height * maximumScaleFactor));
                            break;
                    }
                    break;
            }

            //draw base line/bracket
            if (description.DrawBase) {
                // Only Stacked_Column gets a base line. Stacked_Bar gets a bracket here for Up and
                // Left, before the segments, and for Down and Right after them; other types get
                // nothing.
                switch (description.Type) {
                    case ChartType.Stacked_Column:
                        switch (description.FaceDirection) {
                            case ChartFaceDirection.Up:
                            case ChartFaceDirection.Down:
                                // The line runs through the anchor and overhangs the largest
                                // column by 0.1 * Width on each side. With Width 50 and
                                // maximumScaleFactor 1, it spans anchor.X - 30 to anchor.X + 30,
                                // matching the 60-pixel label rectangle built later.
                                _drawManager.DrawPixelLine(new PointF(anchor.X - pixelSize.Width / 2f * maximumScaleFactor - 0.1f * pixelSize.Width, anchor.Y), new PointF(anchor.X + pixelSize.Width / 2f * maximumScaleFactor + 0.1f * pixelSize.Width, anchor.Y), chartHelper.PenOffset);
                                break;
                            case ChartFaceDirection.Right:
                            case ChartFaceDirection.Left:
                                // This is the vertical counterpart: the line runs through anchor.X
                                // and overhangs by 0.1 * Height above and below.
                                _drawManager.DrawPixelLine(new PointF(anchor.X, anchor.Y - pixelSize.Height / 2f * maximumScaleFactor - 0.1f * pixelSize.Height), new PointF(anchor.X, anchor.Y + pixelSize.Height / 2f * maximumScaleFactor + 0.1f * pixelSize.Height), chartHelper.PenOffset);
                                break;
                        }
                        break;
                    case ChartType.Stacked_Bar:
                        switch (description.FaceDirection) {
                            case ChartFaceDirection.Up:
                                // The bracket uses brush index BrushOffset plus the segment count,
                                // the first index after the BrushOffset + i range the segments
                                // take.
                                _drawManager.DrawPixelBox(new PointF(anchor.X - pixelSize.Width / 2f * maximumScaleFactor - defaultWidth, anchor.Y + defaultWidth / 2f), pixelSize.Width * maximumScaleFactor + defaultWidth, 0, 2 * defaultWidth, chartHelper.BrushOffset + GetLength(values, description.SingleObjects));
                                break;
                            case ChartFaceDirection.Left:
                                // The Left bracket is placed defaultWidth / 2 to the left of the
                                // anchor and spans the scaled height plus defaultWidth.
                                _drawManager.DrawPixelBox(new PointF(anchor.X - defaultWidth / 2, anchor.Y + pixelSize.Height / 2f * maximumScaleFactor + defaultWidth), 0, pixelSize.Height * maximumScaleFactor + defaultWidth, 2 * defaultWidth, chartHelper.BrushOffset + GetLength(values, description.SingleObjects));
                                break;
                        }
                        break;
                }
            }

            // draw normal chart: let the normal drawing code handle the drawing
            if (GetLength(values, description.SingleObjects) == 1 || description.Type == ChartType.Stacked_Circle ||
                description.Type == ChartType.Stacked_Column) {
                // Stacked_Circle, Stacked_Column and any single-segment chart draw in plain index
                // order, regardless of top and positiveCutoff.
                for (var i = 0; i < GetLength(values, description.SingleObjects); i++) {
                    // Only the magnitude reaches DrawSegment, so a negative value is sized and
                    // colored exactly like its absolute value.
                    DrawSegment(_drawManager, ref description, anchor, Math.Abs(GetValue(values, i, description.SingleObjects)),
                        baseAngle + i * stepAngle, baseAngle + (i + 1) * stepAngle, chartHelper.BrushOffset + i, pixelSize,
                        scaleBuffer[i], explosionBuffer[i], defaultWidth, clockwise);
                }
            } else {
                // For every index setup above, these three loops together visit each segment
                // exactly once: top up to the end, then 0 up to positiveCutoff - 1, then top - 1
                // down to positiveCutoff. The order only decides which segment is drawn after
                // which.
                if (top > positiveCutoff) {
                    for (var i = top; i < GetLength(values, description.SingleObjects); i++) {
                        DrawSegment(_drawManager, ref description, anchor, Math.Abs(GetValue(values, i, description.SingleObjects)),
                            baseAngle + i * stepAngle, baseAngle + (i + 1) * stepAngle, chartHelper.BrushOffset + i, pixelSize,
                            scaleBuffer[i], explosionBuffer[i], defaultWidth, clockwise);
                    }
                    for (int i = 0; i < positiveCutoff; i++) {
                        DrawSegment(_drawManager, ref description, anchor, Math.Abs(GetValue(values, i, description.SingleObjects)),
                            baseAngle + i * stepAngle, baseAngle + (i + 1) * stepAngle, chartHelper.BrushOffset + i, pixelSize,
                            scaleBuffer[i], explosionBuffer[i], defaultWidth, clockwise);
                    }
                    for (int i = top - 1; i >= positiveCutoff; i--) {
                        DrawSegment(_drawManager, ref description, anchor, Math.Abs(GetValue(values, i, description.SingleObjects)),
                            baseAngle + i * stepAngle, baseAngle + (i + 1) * stepAngle, chartHelper.BrushOffset + i, pixelSize,
                            scaleBuffer[i], explosionBuffer[i], defaultWidth, clockwise);
                    }
                } else {
                    // When top does not exceed positiveCutoff, the ranges are top to
                    // positiveCutoff - 1, then top - 1 down to 0, then the last index down to
                    // positiveCutoff. Example: 8 bars facing Up (top 0, positiveCutoff 6) draw 0
                    // to 5, then 7 and 6.
                    for (int i = top; i < positiveCutoff; i++) {
                        DrawSegment(_drawManager, ref description, anchor, Math.Abs(GetValue(values, i, description.SingleObjects)),
                            baseAngle + i * stepAngle, baseAngle + (i + 1) * stepAngle, chartHelper.BrushOffset + i, pixelSize,
                            scaleBuffer[i], explosionBuffer[i], defaultWidth, clockwise);
                    }
                    for (int i = top - 1; i >= 0; i--) {
                        DrawSegment(_drawManager, ref description, anchor, Math.Abs(GetValue(values, i, description.SingleObjects)),
                            baseAngle + i * stepAngle, baseAngle + (i + 1) * stepAngle, chartHelper.BrushOffset + i, pixelSize,
                            scaleBuffer[i], explosionBuffer[i], defaultWidth, clockwise);
                    }
                    for (int i = GetLength(values, description.SingleObjects) - 1; i >= positiveCutoff; i--) {
                        DrawSegment(_drawManager, ref description, anchor, Math.Abs(GetValue(values, i, description.SingleObjects)),
                            baseAngle + i * stepAngle, baseAngle + (i + 1) * stepAngle, chartHelper.BrushOffset + i, pixelSize,
                            scaleBuffer[i], explosionBuffer[i], defaultWidth, clockwise);
                    }
                }
            }

            //draw bracket for bar charts (bracket at positive end of the chart)
            if (description.DrawBase && description.Type == ChartType.Stacked_Bar) {
                // These brackets come after the segments, so they are drawn last. They use the
                // same brush index and geometry as the Up and Left brackets drawn before the
                // segments.
                switch (description.FaceDirection) {
                    case ChartFaceDirection.Down:
                        _drawManager.DrawPixelBox(new PointF(anchor.X - pixelSize.Width / 2f * maximumScaleFactor - defaultWidth, anchor.Y + defaultWidth / 2f), pixelSize.Width * maximumScaleFactor + defaultWidth, 0, 2 * defaultWidth, chartHelper.BrushOffset + GetLength(values, description.SingleObjects));
                        break;
                    case ChartFaceDirection.Right:
                        _drawManager.DrawPixelBox(new PointF(anchor.X - defaultWidth / 2, anchor.Y + pixelSize.Height / 2f * maximumScaleFactor + defaultWidth), 0, pixelSize.Height * maximumScaleFactor + defaultWidth, 2 * defaultWidth, chartHelper.BrushOffset + GetLength(values, description.SingleObjects));
                        break;
                }
            }

            // the chart has been drawn, draw the label now if needed
            if (description.LabelType != ChartLabelType.None) {
                // DrawChartLabel receives this copy; SizeF is a value type, so the copy does not
                // share storage with pixelSize.
                var pixelSizeTemp = pixelSize;
                // Any chart type not handled below keeps an empty rectangle at 0,0, and its label
                // is then placed against that origin.
                var chartRectangle = new RectangleF();
                switch (description.Type) {
                    case ChartType.Stacked_Circle:
                        chartRectangle = new RectangleF(anchor.X - 0.5f * pixelSize.Width * maximumScaleFactor, anchor.Y - 0.5f * pixelSize.Height * maximumScaleFactor, pixelSize.Width * maximumScaleFactor, pixelSize.Height * maximumScaleFactor);
                        break;
                    case ChartType.Stacked_Circle_Doughnut:
                        chartRectangle = new RectangleF(anchor.X - 0.5f * pixelSize.Width * maximumScaleFactor, anchor.Y - 0.5f * pixelSize.Height * maximumScaleFactor, pixelSize.Width * maximumScaleFactor, pixelSize.Height * maximumScaleFactor);
                        // The doughnut box grows by defaultWidth / 4 on every side; with
                        // defaultWidth 10, that is 2.5 pixels each way.
                        chartRectangle.X -= defaultWidth / 4; chartRectangle.Width += defaultWidth / 2;
                        chartRectangle.Y -= defaultWidth / 4; chartRectangle.Height += defaultWidth / 2;
                        break;
                    case ChartType.Stacked_Half_Circle:
                        // The half-circle box is centred a quarter of the scaled height above the
                        // anchor. It is then extended upward only: Y drops by defaultWidth / 2 and
                        // Height grows by the same amount, so the bottom edge stays put.
                        chartRectangle = new RectangleF(anchor.X - 0.5f * pixelSize.Width * maximumScaleFactor, anchor.Y - 0.25f * pixelSize.Height * maximumScaleFactor, pixelSize.Width * maximumScaleFactor, 0.5f * pixelSize.Height * maximumScaleFactor);
                        chartRectangle.Y -= defaultWidth / 2; chartRectangle.Height += defaultWidth / 2;
                        break;
                    case ChartType.Stacked_Column:
                        switch (description.FaceDirection) {
                            case ChartFaceDirection.Up:
                                // Column boxes start at the anchor line and reach half the scaled
                                // size away from it. With DrawBase they are widened by the same
                                // 0.1 * Width (or Height) overhang as the base line. Example:
                                // Width 50, maximumScaleFactor 1 and DrawBase give a 60-pixel
                                // width.
                                chartRectangle = new RectangleF(anchor.X - ((description.DrawBase ? 0.1f : 0) + 0.5f * maximumScaleFactor) * pixelSize.Width, anchor.Y - 0.5f * maximumScaleFactor * pixelSize.Height, ((description.DrawBase ? 0.2f : 0) + maximumScaleFactor) * pixelSize.Width, 0.5f * maximumScaleFactor * pixelSize.Height);
                                break;
                            case ChartFaceDirection.Down:
                                chartRectangle = new RectangleF(anchor.X - ((description.DrawBase ? 0.1f : 0) + 0.5f * maximumScaleFactor) * pixelSize.Width, anchor.Y, ((description.DrawBase ? 0.2f : 0) + maximumScaleFactor) * pixelSize.Width, 0.5f * maximumScaleFactor * pixelSize.Height);
                                break;
                            case ChartFaceDirection.Right:
                                chartRectangle = new RectangleF(anchor.X - 0.5f * maximumScaleFactor * pixelSize.Width, anchor.Y - ((description.DrawBase ? 0.1f : 0) + 0.5f * maximumScaleFactor) * pixelSize.Height, 0.5f * maximumScaleFactor * pixelSize.Width, ((description.DrawBase ? 0.2f : 0) + maximumScaleFactor) * pixelSize.Height);
                                break;
                            case ChartFaceDirection.Left:
                                chartRectangle = new RectangleF(anchor.X, anchor.Y - ((description.DrawBase ? 0.1f : 0) + 0.5f * maximumScaleFactor) * pixelSize.Height, 0.5f * maximumScaleFactor * pixelSize.Width, ((description.DrawBase ? 0.2f : 0) + maximumScaleFactor) * pixelSize.Height);
                                break;
                        }
                        break;
                    case ChartType.Stacked_Bar:
                        switch (description.FaceDirection) {
                            case ChartFaceDirection.Up:
                                // Bar boxes start as the half-cell on the chart's side of the
                                // anchor. Without DrawBase they get defaultWidth / 4 of padding on
                                // every side. With DrawBase they widen by a full defaultWidth
                                // across the bar, and the bottom edge moves down by defaultWidth /
                                // 2 to the Y where the Up bracket was drawn.
                                chartRectangle = new RectangleF(anchor.X - 0.5f * pixelSize.Width * maximumScaleFactor, anchor.Y - 0.5f * pixelSize.Height * maximumScaleFactor, pixelSize.Width * maximumScaleFactor, 0.5f * pixelSize.Height * maximumScaleFactor);
                                if (description.DrawBase) {
                                    chartRectangle.X -= defaultWidth; chartRectangle.Width += 2 * defaultWidth;
                                    chartRectangle.Y -= defaultWidth / 4; chartRectangle.Height += 0.75f * defaultWidth;
                                } else {
                                    chartRectangle.X -= defaultWidth / 4; chartRectangle.Width += defaultWidth / 2;
                                    chartRectangle.Y -= defaultWidth / 4; chartRectangle.Height += defaultWidth / 2;
                                }
                                break;
                            case ChartFaceDirection.Down:
                                // For Down with DrawBase, the top edge moves up by defaultWidth /
                                // 2 and the bottom down by defaultWidth / 4, the mirror of the Up
                                // case.
                                chartRectangle = new RectangleF(anchor.X - 0.5f * pixelSize.Width * maximumScaleFactor, anchor.Y, pixelSize.Width * maximumScaleFactor, 0.5f * pixelSize.Height * maximumScaleFactor);
                                if (description.DrawBase) {
                                    chartRectangle.X -= defaultWidth; chartRectangle.Width += 2 * defaultWidth;
                                    chartRectangle.Y -= 0.5f * defaultWidth; chartRectangle.Height += 0.75f * defaultWidth;
                                } else {
                                    chartRectangle.X -= defaultWidth / 4; chartRectangle.Width += defaultWidth / 2;
                                    chartRectangle.Y -= defaultWidth / 4; chartRectangle.Height += defaultWidth / 2;
                                }
                                break;
                            case ChartFaceDirection.Right:
                                chartRectangle = new RectangleF(anchor.X - 0.5f * pixelSize.Width * maximumScaleFactor, anchor.Y - 0.5f * pixelSize.Height * maximumScaleFactor, 0.5f * pixelSize.Width * maximumScaleFactor, pixelSize.Height * maximumScaleFactor);
                                if (description.DrawBase) {
                                    // For Right with DrawBase, the left edge moves out by
                                    // defaultWidth / 4 and the right edge by defaultWidth / 2,
                                    // with a full defaultWidth added above and below.
                                    chartRectangle.X -= defaultWidth / 4; chartRectangle.Width += 0.75f * defaultWidth;
                                    chartRectangle.Y -= defaultWidth; chartRectangle.Height += 2 * defaultWidth;
                                } else {
                                    chartRectangle.X -= defaultWidth / 4; chartRectangle.Width += defaultWidth / 2;
                                    chartRectangle.Y -= defaultWidth / 4; chartRectangle.Height += defaultWidth / 2;
                                }
                                break;
                            case ChartFaceDirection.Left:
                                chartRectangle = new RectangleF(anchor.X, anchor.Y - 0.5f * pixelSize.Height * maximumScaleFactor, 0.5f * pixelSize.Width * maximumScaleFactor, pixelSize.Height * maximumScaleFactor);
                                if (description.DrawBase) {
                                    // For Left with DrawBase, the left edge moves out by
                                    // defaultWidth / 2 and the right by defaultWidth / 4,
                                    // mirroring Right.
                                    chartRectangle.X -= 0.5f * defaultWidth; chartRectangle.Width += 0.75f * defaultWidth;
                                    chartRectangle.Y -= defaultWidth; chartRectangle.Height += 2 * defaultWidth;
                                } else {
                                    chartRectangle.X -= defaultWidth / 4; chartRectangle.Width += defaultWidth / 2;
                                    chartRectangle.Y -= defaultWidth / 4; chartRectangle.Height += defaultWidth / 2;
                                }
                                break;
                        }
                        break;
                    case ChartType.Stacked_ClusteredColumn:
                        switch (description.FaceDirection) {
                            case ChartFaceDirection.Up:
                                chartRectangle = new RectangleF(anchor.X - 0.5f * pixelSize.Width * maximumScaleFactor, anchor.Y - 0.25f * pixelSize.Height * maximumScaleFactor, pixelSize.Width * maximumScaleFactor, 0.25f * pixelSize.Height * maximumScaleFactor);
                                break;
                            case ChartFaceDirection.Down:
                                chartRectangle = new RectangleF(anchor.X - 0.5f * pixelSize.Width * maximumScaleFactor, anchor.Y, pixelSize.Width * maximumScaleFactor, 0.25f * pixelSize.Height * maximumScaleFactor);
                                break;
                            case ChartFaceDirection.Right:
                                chartRectangle = new RectangleF(anchor.X - 0.5f * pixelSize.Width * maximumScaleFactor, anchor.Y - 0.25f * pixelSize.Height * maximumScaleFactor, 0.5f * pixelSize.Width * maximumScaleFactor, 0.5f * pixelSize.Height * maximumScaleFactor);
                                break;
                            case ChartFaceDirection.Left:
                                chartRectangle = new RectangleF(anchor.X, anchor.Y - 0.25f * pixelSize.Height * maximumScaleFactor, 0.5f * pixelSize.Width * maximumScaleFactor, 0.5f * pixelSize.Height * maximumScaleFactor);
                                break;
                        }
                        // Every clustered-column direction then extends its box upward by
                        // defaultWidth / 2 while keeping the bottom edge.
                        chartRectangle.Y -= defaultWidth / 2; chartRectangle.Height += defaultWidth / 2;
                        break;
                }

                // With SingleObjects the pair is one by values.GetLength(1), otherwise
                // values.GetLength(0) by one. Example: a 3 by 5 values array gives (1, 5) or (3,
                // 1).
                var objectCount = description.SingleObjects ? new PairOf<int>(1, values.GetLength(1)) : new PairOf<int>(values.GetLength(0), 1);
                // The label point is the box's top-left corner, bottom-left corner, or the middle
                // of its left or right edge. Any other LabelPosition draws no label.
                switch (description.LabelPosition) {
                    case ChartLabelPosition.Top:
                        DrawChartLabel(chartHelper, values, columns, objectCount, ref description, new PointF(chartRectangle.Left, chartRectangle.Top), pixelSizeTemp, ChartLabelPrefix.Brushes, objectNames);
                        break;
                    case ChartLabelPosition.Bottom:
                        DrawChartLabel(chartHelper, values, columns, objectCount, ref description, new PointF(chartRectangle.Left, chartRectangle.Bottom), pixelSizeTemp, ChartLabelPrefix.Brushes, objectNames);
                        break;
                    case ChartLabelPosition.Left:
                        DrawChartLabel(chartHelper, values, columns, objectCount, ref description, new PointF(chartRectangle.Left, chartRectangle.Top + 0.5f * chartRectangle.Height), pixelSizeTemp, ChartLabelPrefix.Brushes, objectNames);
                        break;
                    case ChartLabelPosition.Right:
                        DrawChartLabel(chartHelper, values, columns, objectCount, ref description, new PointF(chartRectangle.Right, chartRectangle.Top + 0.5f * chartRectangle.Height), pixelSizeTemp, ChartLabelPrefix.Brushes, objectNames);
                        break;
                }
            }
        }
        #endregion
    }
}
