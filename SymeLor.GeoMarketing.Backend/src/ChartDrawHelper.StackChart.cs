/*
 * Draws a stacked bar chart from a grid of decimals indexed [row, column], where each column
 * becomes one stack and each row one segment in it. Negative entries stack on one side of a shared
 * baseline and non-negative entries on the other. Per-column positive and negative sums give the
 * scale divisors and the Y-marker range, and a bounding box is then sized and aligned from the
 * pixel size, face direction and alignment. A switch on the face direction draws, in this order,
 * the optional Y axis with markers, the first group of stacks, the optional base and the second
 * group; each step starts from running offsets left by the step before. The bounding box that
 * results, widened by label rectangles where they fall on the same side, places the axis labels
 * and the chart label.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using s = System.Runtime.Serialization;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Compatibility;
using SymeLor.GeoMarketing.Projections;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Filters;

namespace SymeLor.GeoMarketing.Backend
{
    partial class ChartDrawHelper
    {
        /// <summary>
        /// Draws one stack chart at anchor. GetLength(1) gives the number of stacks and
        /// GetLength(0) the number of segments per stack, and row j is always drawn with brush
        /// BrushOffset + j. maxSum is the shared divisor for every column, maxPosNeg seeds
        /// finalMaxSum, and scaleFactor stretches pixelSize across the stacks. description is
        /// passed by ref, so its CompareType change is seen by the caller and by every helper that
        /// takes it by ref here.
        /// </summary>
        private void DrawStackChart(ref SymeLor.GeoMarketing.Interfaces.ChartDescription description, PointF anchor,
            ChartHelper chartHelper, decimal[,] values, decimal maxSum, decimal maxPosNeg,
            Column[] columns, SizeF pixelSize, float scaleFactor, string[] objectNames)
        {
            // Returning here also keeps (totalSumPositive + totalSumNegative) / maxSum from
            // dividing a decimal by zero, which would throw DivideByZeroException, and keeps every
            // bar length from dividing by a zero scaleSums entry.
            if (maxSum == 0)
                return;

            // pixelSize is stretched further down, but the axis-label and chart-label calls at the
            // end take this unstretched copy.
            SizeF origPixelSize = pixelSize;
            // Per-column divisor for every bar length and marker offset: a value v becomes v /
            // scaleSums[i] * scale pixels. Marker placement always uses column 0's entry.
            float[] scaleSums = new float[values.GetLength(1)];
            // Sum of the positive entries of each column.
            var scaleSumPositives = new decimal[values.GetLength(1)];
            // Magnitude of the negative entries of each column, kept as a positive number because
            // negatives are subtracted in.
            var scaleSumNegatives = new decimal[values.GetLength(1)];
            // Largest column positive sum and largest column negative magnitude; the two can come
            // from different columns.
            var totalSumPositive = (decimal)0;
            var totalSumNegative = (decimal)0;
            // Reference total for the width taper of 3D bars. Outside the two Plain3D types it is
            // replaced by the current column's positive or negative sum before each stack is
            // drawn.
            var finalMaxSum = (decimal)0;
            // Ratio of the drawn value-axis length to pixelSize; it stays 1 in the InRow path.
            float unscaledSizeFactor = 1;
            List<float> yMarkers = new List<float>();
            // Passed to FormatYMarker. It only becomes InRow in the InRow branch when there is
            // more than one column.
            SymeLor.GeoMarketing.Interfaces.ChartCompareType compareType = SymeLor.GeoMarketing.Interfaces.ChartCompareType.InColumn;
            // Multiplier that turns a marker value back into data units. It stays 1 in the
            // InColumn path, so markers there are plain data values.
            decimal markerSum = 1;
            // CompareType is forced to InColumn here, and the change is written back through the
            // ref parameter. The InRow branch below is therefore not taken for this description.
            description.CompareType = SymeLor.GeoMarketing.Interfaces.ChartCompareType.InColumn;

            // In this branch each column is scaled by its own absolute total instead of a shared
            // maxSum.
            if (description.CompareType == SymeLor.GeoMarketing.Interfaces.ChartCompareType.InRow)
            {
                for (int j = 0; j < values.GetLength(1); j++)
                {
                    for (int i = 0; i < values.GetLength(0); i++)
                    {
                        // Example: a column holding 3, -2 and 5 gives scaleSums 10, a positive sum
                        // of 8 and a negative magnitude of 2. Zero entries add to neither sign
                        // sum.
                        scaleSums[j] += (float)Math.Abs(values[i, j]);
                        if (values[i, j] > 0)
                            scaleSumPositives[j] += values[i, j];
                        if (values[i, j] < 0)
                            scaleSumNegatives[j] -= values[i, j];
                    }
                    totalSumPositive = Math.Max(scaleSumPositives[j], totalSumPositive);
                    totalSumNegative = Math.Max(scaleSumNegatives[j], totalSumNegative);
                }
                // The larger of the two extremes sets the percentage base for the markers.
                finalMaxSum = Math.Max(totalSumPositive, totalSumNegative);
                if (values.GetLength(1) > 1)
                {
                    // Markers are requested in percent of finalMaxSum. Example: finalMaxSum 200
                    // gives markerSum 2, so a positive extreme of 150 asks for markers up to 75.
                    markerSum = finalMaxSum / 100;
                    
                    // The unboxing cast (float)marker throws InvalidCastException unless each
                    // element GetYMarkers yields is a boxed float.
                    foreach (object marker in GetYMarkers(-totalSumNegative / markerSum, totalSumPositive / markerSum))
                    {
                        var curMarker = (float)marker;
                        yMarkers.Add(curMarker);
                    }
                    // markerSum is reset to one percent of column 0's larger side, because marker
                    // offsets are later converted with scaleSums[0].
                    markerSum = (Math.Max(scaleSumPositives[0], scaleSumNegatives[0]) / 100);
                    compareType = SymeLor.GeoMarketing.Interfaces.ChartCompareType.InRow;
                }
                else
                {
                    // With a single column the markers stay in raw data units and markerSum
                    // remains 1.
                    foreach (object marker in GetYMarkers(-totalSumNegative, totalSumPositive))
                    {
                        var curMarker = (float)marker;
                        yMarkers.Add(curMarker);
                    }
                }
            }
            else
            {

                // Every column shares the divisor maxSum here, so equal values give equal bar
                // lengths in every column.
                for (int j = 0; j < values.GetLength(1); j++)
                {
                    // The float cast of maxSum becomes every column's divisor.
                    scaleSums[j] = (float)maxSum;
                    for (int i = 0; i < values.GetLength(0); i++)
                    {
                        if (values[i, j] > 0)
                            scaleSumPositives[j] += values[i, j];
                        if (values[i, j] < 0)
                            scaleSumNegatives[j] -= values[i, j];
                    }

                    totalSumPositive = Math.Max(totalSumPositive, scaleSumPositives[j]);
                    totalSumNegative = Math.Max(totalSumNegative, scaleSumNegatives[j]);
                }

                // Plain3D types keep this value for their width taper; the other types replace it
                // per column later.
                finalMaxSum = maxPosNeg;
                // Example: totalSumPositive 60, totalSumNegative 20 and maxSum 100 give 0.8, so
                // the value axis uses 80 percent of pixelSize along the value direction.
                unscaledSizeFactor = (float )((totalSumPositive + totalSumNegative) / maxSum);
                // The marker range starts at the deepest negative and spans maxSum. Example:
                // totalSumNegative 20 and maxSum 100 ask for markers from -20 to 80.
                foreach (object marker in GetYMarkers(-totalSumNegative, -totalSumNegative + maxSum))
                {
                    var curMarker = (float)marker;
                    yMarkers.Add(curMarker);
                }
            }
            // Gaps between exploded segments are used only when exactly one column is drawn. With
            // more columns explosionScale stays 0, so every gap is 0 and the whole length goes to
            // the bars.
            float explosionScale = 0;
            if(values.GetLength(1)==1)
                explosionScale = description.ExplosionFactor;

            // Number of stacks.
            int countW = values.GetLength(1);
            // Slots along the category axis: each stack and each gap between stacks is one baseW
            // wide. Example: 3 columns give 5 slots, and the stacks sit in slots 0, 2 and 4.
            int countT = 2 * countW - 1;

            // The dimension across the stacks is stretched by scaleFactor. Math.Max keeps it from
            // shrinking, so Right and Left only grow when scaleFactor is below 1, and Up and Down
            // only grow when it is above 1.
            if (description.FaceDirection == SymeLor.GeoMarketing.Interfaces.ChartFaceDirection.Right
                || description.FaceDirection == SymeLor.GeoMarketing.Interfaces.ChartFaceDirection.Left)
                pixelSize.Height = Math.Max(pixelSize.Height, pixelSize.Height / scaleFactor);
            else
                pixelSize.Width = Math.Max(pixelSize.Width, pixelSize.Width * scaleFactor);

            // Tracks the area the drawing covers. It is reset and widened by the axis and base
            // steps, and it finally positions the labels.
            RectangleF boundingBox = new RectangleF();

            // Width of one slot along the category axis.
            float baseW;
            if (description.FaceDirection == SymeLor.GeoMarketing.Interfaces.ChartFaceDirection.Down
                || description.FaceDirection == SymeLor.GeoMarketing.Interfaces.ChartFaceDirection.Up)
            {
                // A single stack gets half the width. Shifting the anchor a quarter width left
                // puts the stack position anchor.X + 0.5 * baseW back on the original anchor X.
                if (values.GetLength(1) == 1)
                {
                    baseW = pixelSize.Width / 2;
                    anchor.X -= pixelSize.Width / 4;
                }
                else
                {
                    // With several stacks the slots fill the whole width, and the half-width shift
                    // centers the slot row on the original anchor X.
                    baseW = pixelSize.Width / countT;
                    anchor.X -= pixelSize.Width / 2;
                }
                // anchor.Y becomes the bottom edge of a value axis that is pixelSize.Height *
                // unscaledSizeFactor long and centered on the original point.
                anchor.Y += (pixelSize.Height * unscaledSizeFactor) / 2;
                // The chart size passed is the full slot row by the scaled height, and the
                // returned point replaces the anchor for all the drawing that follows.
                anchor = AlignAnchor(anchor, description.Alignment, new SizeF(baseW * countT, pixelSize.Height * unscaledSizeFactor));
                // For Up and Down the box extends upward from anchor.Y by the scaled height and
                // rightward across all countT slots.
                boundingBox = new RectangleF(
                    anchor.X,
                    anchor.Y - unscaledSizeFactor * pixelSize.Height,
                    baseW * countT,
                    pixelSize.Height * unscaledSizeFactor
                    );
            }
            else
            {
                // For Right and Left the slots run along the height, and the same half or quarter
                // shift is applied vertically.
                if (values.GetLength(1) == 1)
                {
                    baseW = pixelSize.Height / 2;
                    anchor.Y += pixelSize.Height / 4;
                }
                else
                {
                    baseW = pixelSize.Height / countT;
                    anchor.Y += pixelSize.Height / 2;
                }
                // The value axis runs along X, so the anchor moves left by half its scaled length.
                anchor.X -= (pixelSize.Width * unscaledSizeFactor) / 2;
                anchor = AlignAnchor(anchor, description.Alignment, new SizeF(pixelSize.Width * unscaledSizeFactor, baseW * countT));
                // The box spans the scaled width rightward from anchor.X and countT slots along Y.
                boundingBox = new RectangleF(
                    anchor.X,
                    anchor.Y - pixelSize.Height,
                    unscaledSizeFactor * pixelSize.Width,
                    baseW * countT
                    );
            }
            // Running end offsets of column 0's segments, in drawing order. The marker loops use
            // it to count the explosion gaps that lie below a marker.
            List<decimal> xSums;

            //calculate smoother boundingBox to fit the chart.
            switch (description.Type)
            {
                // These 3D types grow the box by a quarter slot on each side in both directions;
                // the two face-direction branches apply the same margin.
                case SymeLor.GeoMarketing.Interfaces.ChartType.StackHorizontal3D:
                case SymeLor.GeoMarketing.Interfaces.ChartType.StackHorizontalPlain3D:
                case SymeLor.GeoMarketing.Interfaces.ChartType.StackVertical3D:
                    if (description.FaceDirection == SymeLor.GeoMarketing.Interfaces.ChartFaceDirection.Right || description.FaceDirection == SymeLor.GeoMarketing.Interfaces.ChartFaceDirection.Left)
                    {
                        boundingBox.X -= 0.25f * baseW;
                        boundingBox.Y -= 0.25f * baseW;
                        boundingBox.Width += 0.5f * baseW;
                        boundingBox.Height += 0.5f * baseW;
                    }
                    else
                    {
                        boundingBox.X -= 0.25f * baseW;
                        boundingBox.Y -= 0.25f * baseW;
                        boundingBox.Width += 0.5f * baseW;
                        boundingBox.Height += 0.5f * baseW;
                    }
                    break;
                // These types widen the box along the value axis only, which is X for Right and
                // Left and Y for Up and Down. Any other chart type leaves the box as computed
                // above.
                case SymeLor.GeoMarketing.Interfaces.ChartType.StackHorizontal3DPlain:
                case SymeLor.GeoMarketing.Interfaces.ChartType.StackVertical3DPlain:
                case SymeLor.GeoMarketing.Interfaces.ChartType.StackVerticalPlain3D:
                    if (description.FaceDirection == SymeLor.GeoMarketing.Interfaces.ChartFaceDirection.Right || description.FaceDirection == SymeLor.GeoMarketing.Interfaces.ChartFaceDirection.Left)
                    {
                        boundingBox.X -= 0.25f * baseW;
                        boundingBox.Width += 0.5f * baseW;
                    }
                    else
                    {
                        boundingBox.Y -= 0.25f * baseW;
                        boundingBox.Height += 0.5f * baseW;
                    }
                    break;
            }

            // The leading zero is the start of the stack, before any segment.
            xSums = new List<decimal>();
            xSums.Add(0);

            // Negative rows of column 0 come first, in row order and as magnitudes, matching the
            // order in which negative segments are stacked.
            for (int j = 0; j < values.GetLength(0); j++)
            {
                if (values[j, 0] < 0)
                {
                    xSums.Add(-values[j, 0]);
                }
            }
            // Non-negative rows follow from the last row to the first, matching the reverse row
            // order of the positive stack loops.
            for (int j = values.GetLength(0) - 1; j >= 0; j--)
            {
                if (values[j, 0] >= 0)
                {
                    xSums.Add(values[j, 0]);
                }
            }

            // Turns the lengths into cumulative ends. Example: column 0 holding 3, -2 and 5 gives
            // the lengths 0, 2, 5, 3 and then the ends 0, 2, 7, 10.
            decimal xRunningTotal = 0;
            for (int j = 0; j < xSums.Count; j++)
            {
                xRunningTotal += xSums[j];
                xSums[j] = xRunningTotal;
            }

            // Longest marker text. GetYAxisLabelRect uses it to size the Y-axis label area when
            // the chart label is placed.
            string maxYMarker = "";
            switch (description.FaceDirection)
            {
                // Up: the value axis grows upward from anchor.Y, negatives are drawn first at the
                // bottom, then the base, then positives above it.
                case SymeLor.GeoMarketing.Interfaces.ChartFaceDirection.Up:
                    // Explosion gap between segments: the explosionScale / (1 + explosionScale)
                    // share of the scaled height divided by the total element count (values.Length
                    // is rows times columns). Example: explosion 0.5, height 100, factor 1 and 4
                    // values give 0.5 / 1.5 * 100 / 4, about 8.33 pixels.
                    float baseX = explosionScale / (1 + explosionScale) * pixelSize.Height * unscaledSizeFactor / values.Length;
                    // Pixels for a value equal to the column divisor, after the gaps' share is
                    // removed. Example: explosion 0.5 and height 100 give about 66.7. With no
                    // explosion it is the full height.
                    float scaleY = 1 / (1 + explosionScale) * pixelSize.Height;


                    // Pixel offset measured upward from anchor.Y.
                    float runningHeight = 0;
                    // This starting value is replaced at the start of each column before any taper
                    // reads it.
                    decimal runningNegatives = -totalSumNegative;

                    // Also replaced per column before use in the bar loops.
                    if (description.Type != SymeLor.GeoMarketing.Interfaces.ChartType.StackHorizontalPlain3D
                            && description.Type != SymeLor.GeoMarketing.Interfaces.ChartType.StackVerticalPlain3D)
                        finalMaxSum = totalSumNegative;
                    //Y-Axis
                    if (description.DrawYAxis)
                    {
                        // GroupVertical gets a single axis line. Every other type gets two
                        // DrawPixelBox calls using the first brush after the row brushes.
                        if (description.Type == SymeLor.GeoMarketing.Interfaces.ChartType.GroupVertical)
                        {
                            // The line runs half a slot left of the first slot, over the full
                            // pixel height.
                            _drawManager.DrawPixelLine(new PointF(anchor.X - 0.5f * baseW, anchor.Y),
                                new PointF(anchor.X - 0.5f * baseW, anchor.Y - pixelSize.Height), chartHelper.PenOffset);

                            boundingBox.X = anchor.X - 0.5f * baseW;
                            //XWidth = original x + width of every column + width of all gaps between the columns
                            boundingBox.Width = (countT + 1) * baseW; 
                        }
                        else
                        {
                            // Both boxes start from the anchor with runningHeight still 0. The box
                            // is then reset to cover one slot left of the anchor through countT +
                            // 2 slots, and half a slot beyond the full height at the top and
                            // bottom.
                            _drawManager.DrawPixelBox(new PointF(anchor.X - baseW, anchor.Y - runningHeight + 0.5f * baseW), 0, pixelSize.Height, 2 * baseW, chartHelper.BrushOffset + values.GetLength(0));
                            _drawManager.DrawPixelBox(new PointF(anchor.X, anchor.Y - runningHeight - 0.5f * baseW), (countT + 1) * baseW, pixelSize.Height, 0, chartHelper.BrushOffset + values.GetLength(0));

                            boundingBox.X = anchor.X - baseW;
                            boundingBox.Width = (countT + 2) * baseW;
                            boundingBox.Y = (anchor.Y - pixelSize.Height) - 0.5f * baseW;
                            boundingBox.Height = pixelSize.Height + baseW;
                        }

                        // Each marker value is turned into a pixel offset along the value axis,
                        // then drawn as a grid line or band with its text.
                        foreach (float marker in yMarkers)
                        {
                            float relHeight = marker;

                            // Starts half a gap back, so the first xSums entry (0) lies below any
                            // positive minMax and brings the offset to half a gap before the first
                            // segment.
                            float lastHeight = -0.5f * baseX;
                            // Shifts the marker into the stack's coordinates, where 0 is the far
                            // end of the negative stack. Example: markerSum 1, totalSumNegative 20
                            // and marker -20 give 0, and marker 30 gives 50.
                            float minMax = relHeight * (float)markerSum +
                                            (float)totalSumNegative;

                            // Adds one gap for each segment end below minMax and half a gap on an
                            // exact hit, then stops. Example: ends 0, 2, 7, 10 and minMax 5 give
                            // -0.5 + 1 + 1 = 1.5 gaps, and the value part 5 / scaleSums[0] *
                            // scaleY is added after the loop.
                            foreach (decimal decimalHeight in xSums)
                            {
                                float xSum = (float)decimalHeight;
                                if (xSum < minMax)
                                    lastHeight += baseX; //Geht zum nächsten balken
                                else if (xSum == minMax)
                                {
                                    //y achse genau an einen balken angekommen
                                    lastHeight += 0.5f * baseX;
                                    break;
                                }
                                else
                                    break; //angekommene balken findung
                            }
                            //Wert zwischen 2 Balken
                            lastHeight += minMax / scaleSums[0] * scaleY;

                            // The text is built from the raw marker value, not from minMax,
                            // together with the columns and compareType.
                            string markerText = FormatYMarker(relHeight, columns, compareType);
                            // Only a strictly longer text replaces the current one, so the first
                            // of several equally long texts is kept.
                            if (markerText.Length > maxYMarker.Length)
                                maxYMarker = markerText;

                            // GroupVertical draws a grid line across all slots. The other types
                            // draw a band behind the bars with DrawPixelBox_Back and brush -1.
                            if (description.Type == SymeLor.GeoMarketing.Interfaces.ChartType.GroupVertical)
                            {
                                _drawManager.DrawPixelLine(new PointF(anchor.X - 0.5f * baseW, anchor.Y - lastHeight), new PointF(anchor.X + ((countT * baseW + 0.5f * baseW)), anchor.Y - lastHeight), chartHelper.PenOffset);
                                // The text sits to the left of the axis line, offset by five
                                // percent of the pixel width.
                                var markerPoint = new Point((int)(anchor.X - 0.5f * baseW - 0.05f * pixelSize.Width), (int)(anchor.Y - lastHeight));
                                _drawManager.DrawTextAtPixelPoint(markerPoint, markerPoint, 0, markerText,
                                    ContentAlignment.MiddleLeft, ContentAlignment.MiddleCenter, chartHelper.FontOffset, -1);
                            }
                            else
                            {
                                // The band and its text are shifted by half a slot to line up with
                                // the boxes drawn for the axis.
                                _drawManager.DrawPixelBox_Back(new PointF(anchor.X - baseW, anchor.Y - lastHeight + 0.5f * baseW), (countT + 1) * baseW, 0, 2 * baseW, -1);
                                var markerPoint = new Point((int)(anchor.X - baseW - 0.05f * pixelSize.Width), (int)(anchor.Y - lastHeight + 0.5f * baseW));
                                _drawManager.DrawTextAtPixelPoint(markerPoint, markerPoint, 0, markerText,
                                    ContentAlignment.MiddleLeft, ContentAlignment.MiddleCenter, chartHelper.FontOffset, -1);
                            }
                        }
                    }

                    // negativ stacks
                    for (int i = 0; i < values.GetLength(1); i++)
                    {
                        // Outside the two Plain3D types the taper reference becomes this column's
                        // negative magnitude.
                        if (description.Type != SymeLor.GeoMarketing.Interfaces.ChartType.StackHorizontalPlain3D
                            && description.Type != SymeLor.GeoMarketing.Interfaces.ChartType.StackVerticalPlain3D)
                            finalMaxSum = scaleSumNegatives[i];
                        // Each column's negative stack starts raised by its shortfall against the
                        // deepest column, so all negative stacks end at the same height. Example:
                        // totalSumNegative 20, column magnitude 5, divisor 100 and scaleY 200
                        // start at 30 pixels, and the 5 adds 10 more to end at 40.
                        runningHeight = (float)(totalSumNegative - scaleSumNegatives[i]) / scaleSums[i] * scaleY;
                        // Counts up from minus the column's magnitude toward 0 as segments are
                        // stacked.
                        runningNegatives = -scaleSumNegatives[i];
                        for (int j = 0; j < values.GetLength(0); j++)
                        {
                            // Zero and positive entries belong to the positive stack drawn after
                            // the base.
                            if (values[j, i] >= 0) continue;
                            // Half a gap before the segment, then its magnitude; the position is
                            // taken after the advance, so it marks the segment's end nearer the
                            // base, and the length passed is the signed negative value.
                            runningHeight += 0.5f * baseX;
                            runningHeight -= (float)values[j, i] / scaleSums[i] * scaleY;
                            // Column i sits in slot 2i, offset by half a slot.
                            var posi = new PointF(anchor.X + (2 * i + 0.5f) * baseW, anchor.Y - runningHeight);
                            // Tapered 3D types scale the width by how much of the column's
                            // negative magnitude is stacked so far. The two Plain3D types here
                            // keep maxPosNeg or the InRow maximum as the reference.
                            if (description.Type == SymeLor.GeoMarketing.Interfaces.ChartType.StackHorizontal3D
                                || description.Type == SymeLor.GeoMarketing.Interfaces.ChartType.StackHorizontal3DPlain
                                || description.Type == SymeLor.GeoMarketing.Interfaces.ChartType.StackHorizontalPlain3D
                                || description.Type == SymeLor.GeoMarketing.Interfaces.ChartType.StackVerticalPlain3D)
                            {
                                // Subtracting a negative value moves the counter toward 0.
                                runningNegatives -= values[j, i];
                                // Example: negatives -2 then -3 in a column of magnitude 5 give
                                // factors 1 - 3/5 = 0.4 and then 1, so segments widen toward the
                                // base.
                                var similarSize = 1 + (float)(runningNegatives / finalMaxSum);
                                var widthSize = baseW * similarSize;
                                // The last argument equals minus the still-unstacked remainder
                                // plus this segment's part, scaled to pixels the same way as the
                                // length; true selects the tapered form.
                                DrawVerticalBar(_drawManager, ref description, posi, widthSize, (float)values[j, i] / scaleSums[i] * scaleY, (-similarSize * (float)finalMaxSum) / scaleSums[i] * scaleY, chartHelper.BrushOffset + j, true);
                            }
                            else
                            {
                                // Untapered types pass a full-slot width, a zero sixth argument
                                // and false.
                                DrawVerticalBar(_drawManager, ref description, posi, baseW, (float)values[j, i] / scaleSums[i] * scaleY, 0, chartHelper.BrushOffset + j, false);
                            }
                            runningHeight += 0.5f * baseX;
                        }
                    }

                    //baseline
                    float baseHeight = runningHeight;
                    // runningHeight now holds the offset left by the last column's negative stack.
                    // In the InColumn path every column ends at totalSumNegative scaled, so the
                    // base and all positive stacks start at that shared height.
                    if (description.DrawBase)
                    {
                        // The base is a line for GroupVertical and a box for the other types, both
                        // at the shared height.
                        if (description.Type == SymeLor.GeoMarketing.Interfaces.ChartType.GroupVertical)
                        {
                            _drawManager.DrawPixelLine(new PointF(anchor.X - 0.5f * baseW, anchor.Y - runningHeight),
                                             new PointF(anchor.X + ((countT * baseW + 0.5f * baseW)), anchor.Y - runningHeight), chartHelper.PenOffset);
                            boundingBox.X = anchor.X - 0.5f * baseW;
                            boundingBox.Width = (countT + 1) * baseW;
                        }
                        else
                        {
                            // The box is widened to one slot left through countT + 2 slots. Its
                            // vertical range is grown to include half a slot on each side of the
                            // base but never shrunk.
                            _drawManager.DrawPixelBox(new PointF(anchor.X - baseW, anchor.Y - runningHeight + 0.5f * baseW), (countT + 1) * baseW, 0, 2 * baseW, chartHelper.BrushOffset + values.GetLength(0));
                            boundingBox.X = anchor.X - baseW;
                            boundingBox.Width = (countT + 2) * baseW;
                            // numMax is taken before Y changes, so the old bottom edge is still
                            // part of the comparison.
                            var numMax = Math.Max(anchor.Y - runningHeight + 0.5f * baseW, boundingBox.Bottom);
                            boundingBox.Y = Math.Min(anchor.Y - runningHeight - 0.5f * baseW, boundingBox.Y);
                            boundingBox.Height = numMax - boundingBox.Y;
                        }
                    }

                    // positiv stacks
                    for (int i = 0; i < values.GetLength(1); i++)
                    {
                        // Reused as a running positive total, starting at 0 for each column.
                        runningNegatives = 0;
                        // Every positive stack starts at the shared base offset.
                        runningHeight = baseHeight;
                        if (description.Type != SymeLor.GeoMarketing.Interfaces.ChartType.StackHorizontalPlain3D
                            && description.Type != SymeLor.GeoMarketing.Interfaces.ChartType.StackVerticalPlain3D)
                            finalMaxSum = scaleSumPositives[i];
                        // Rows run from last to first, matching the order of the non-negative
                        // entries in xSums.
                        for (int j = values.GetLength(0) - 1; j >= 0; j--)
                        {
                            if (values[j, i] < 0) continue;

                            // The position is taken before the advance, so it marks the segment's
                            // end nearer the base.
                            runningHeight += 0.5f * baseX;
                            var posi = new PointF(anchor.X + (2 * i + 0.5f) * baseW, anchor.Y - runningHeight);

                            // Positive values grow the offset upward.
                            runningHeight += (float)values[j, i] / scaleSums[i] * scaleY;
                            if (description.Type == SymeLor.GeoMarketing.Interfaces.ChartType.StackHorizontal3D
                                || description.Type == SymeLor.GeoMarketing.Interfaces.ChartType.StackHorizontal3DPlain
                                || description.Type == SymeLor.GeoMarketing.Interfaces.ChartType.StackHorizontalPlain3D
                                || description.Type == SymeLor.GeoMarketing.Interfaces.ChartType.StackVerticalPlain3D)
                            {
                                // The first segment gets the full slot width, and later ones
                                // shrink by the share already stacked. Example: rows holding 3 and
                                // 5 in a column summing to 8 give 1 for the 5 (drawn first) and
                                // then 1 - 5/8 = 0.375 for the 3.
                                var similarSize = 1 - (float)(runningNegatives / finalMaxSum);
                                var widthSize = baseW * similarSize;
                                DrawVerticalBar(_drawManager, ref description,posi,
                                     widthSize, (float)values[j, i] / scaleSums[i] * scaleY, similarSize * (float)finalMaxSum / scaleSums[i] * scaleY,
                                     chartHelper.BrushOffset + j, true);
                                // Updated after drawing, so each factor counts only the segments
                                // drawn before it.
                                runningNegatives += values[j, i];
                            }
                            else
                            {
                                // Flat bars use the full slot width and the plain form.
                                DrawVerticalBar(_drawManager, ref description, posi, baseW, (float)values[j, i] / scaleSums[i] * scaleY, 0,
                                    chartHelper.BrushOffset + j, false);
                            }
                            runningHeight += 0.5f * baseX;
                        }
                    }
                    break;
                // Down: the value axis is mirrored. Positives are drawn first, then the base, then
                // negatives, and every bar length is passed negated.
                case SymeLor.GeoMarketing.Interfaces.ChartFaceDirection.Down:
                    // Same gap and scale formulas as for Up.
                    float baseXb = explosionScale / (1 + explosionScale) * pixelSize.Height * unscaledSizeFactor / values.Length;
                    float scaleYb = 1 / (1 + explosionScale) * pixelSize.Height;


                    runningHeight = 0;
                    // Replaced at the start of each column before any taper reads it.
                    runningNegatives = -totalSumNegative;

                    // Replaced per column before use in the bar loops.
                    if (description.Type != SymeLor.GeoMarketing.Interfaces.ChartType.StackHorizontalPlain3D
                            && description.Type != SymeLor.GeoMarketing.Interfaces.ChartType.StackVerticalPlain3D)
                        finalMaxSum = totalSumNegative;
                    //Y-Axis
                    if (description.DrawYAxis)
                    {
                        if (description.Type == SymeLor.GeoMarketing.Interfaces.ChartType.GroupVertical)
                        {
                            _drawManager.DrawPixelLine(new PointF(anchor.X - 0.5f * baseW, anchor.Y),
                                new PointF(anchor.X - 0.5f * baseW, anchor.Y - pixelSize.Height), chartHelper.PenOffset);

                            boundingBox.X = anchor.X - 0.5f * baseW;
                            boundingBox.Width = (countT + 1) * baseW;
                        }
                        else
                        {
                            // Same axis boxes and box reset as for Up.
                            _drawManager.DrawPixelBox(new PointF(anchor.X - baseW, anchor.Y - runningHeight + 0.5f * baseW), 0, pixelSize.Height, 2 * baseW, chartHelper.BrushOffset + values.GetLength(0));
                            _drawManager.DrawPixelBox(new PointF(anchor.X, anchor.Y - runningHeight - 0.5f * baseW), (countT + 1) * baseW, pixelSize.Height, 0, chartHelper.BrushOffset + values.GetLength(0));

                            boundingBox.X = anchor.X - baseW;
                            boundingBox.Width = (countT + 2) * baseW;
                            boundingBox.Y = (anchor.Y - pixelSize.Height) - 0.5f * baseW;
                            boundingBox.Height = pixelSize.Height + baseW;
                        }

                        // Offsets are computed as for Up, including the totalSumNegative shift,
                        // but are applied downward from the top edge.
                        foreach (float marker in yMarkers)
                        {
                            float relHeight = marker;

                            float lastHeight = -0.5f * baseXb;
                            // Example: markerSum 1, totalSumNegative 20 and marker 10 give 30.
                            float minMax = relHeight * (float)markerSum +
                                            (float)totalSumNegative;

                            foreach (decimal decimalHeight in xSums)
                            {
                                float xSum = (float)decimalHeight;
                                if (xSum < minMax)
                                    lastHeight += baseXb; //Geht zum nächsten balken
                                else if (xSum == minMax)
                                {
                                    //y achse genau an einen balken angekommen
                                    lastHeight += 0.5f * baseXb;
                                    break;
                                }
                                else
                                    break; //angekommene balken findung
                            }
                            //Wert zwischen 2 Balken
                            lastHeight += minMax / scaleSums[0] * scaleYb;

                            string markerText = FormatYMarker(relHeight, columns, compareType);
                            if (markerText.Length > maxYMarker.Length)
                                maxYMarker = markerText;

                            // markers are measured from the top edge
                            if (description.Type == SymeLor.GeoMarketing.Interfaces.ChartType.GroupVertical)
                            {
                                // GroupVertical draws the grid line and text at the top edge plus
                                // the offset.
                                _drawManager.DrawPixelLine(new PointF(anchor.X - 0.5f * baseW, anchor.Y - pixelSize.Height + lastHeight),
                                    new PointF(anchor.X + ((countT * baseW + 0.5f * baseW)), anchor.Y - pixelSize.Height + lastHeight), chartHelper.PenOffset);
                                var markerPoint = new Point((int)(anchor.X - 0.5f * baseW - 0.05f * pixelSize.Width), (int)(anchor.Y - pixelSize.Height + lastHeight));
                                _drawManager.DrawTextAtPixelPoint(markerPoint, markerPoint, 0, markerText,
                                    ContentAlignment.MiddleLeft, ContentAlignment.MiddleCenter, chartHelper.FontOffset, -1);
                            }
                            else
                            {
                                // Other types draw the band and text half a slot below that point.
                                _drawManager.DrawPixelBox_Back(new PointF(anchor.X - baseW, anchor.Y - pixelSize.Height + lastHeight + 0.5f * baseW), (countT + 1) * baseW, 0, 2 * baseW, -1);
                                var markerPoint = new Point((int)(anchor.X - baseW - 0.05f * pixelSize.Width), (int)(anchor.Y - pixelSize.Height + lastHeight + 0.5f * baseW));
                                _drawManager.DrawTextAtPixelPoint(markerPoint, markerPoint, 0, markerText,
                                    ContentAlignment.MiddleLeft, ContentAlignment.MiddleCenter, chartHelper.FontOffset, -1);
                            }
                        }
                    }

                    // positiv stacks
                    for (int i = 0; i < values.GetLength(1); i++)
                    {
                        // Outside the two Plain3D types the taper reference becomes this column's
                        // positive sum.
                        if (description.Type != SymeLor.GeoMarketing.Interfaces.ChartType.StackHorizontalPlain3D
                            && description.Type != SymeLor.GeoMarketing.Interfaces.ChartType.StackVerticalPlain3D)
                            finalMaxSum = scaleSumPositives[i];
                        runningNegatives = -scaleSumPositives[i];
                        // Each positive stack starts raised by its shortfall against the largest
                        // positive column, so all positive stacks end at the same offset.
                        runningHeight = (float)(totalSumPositive - scaleSumPositives[i]) / scaleSums[i] * scaleYb;
                        for (int j = 0; j < values.GetLength(0); j++)
                        {
                            if (values[j, i] < 0) continue;
                            // Half a gap, then the segment's length. The position is taken after
                            // the advance.
                            runningHeight += 0.5f * baseXb;
                            runningHeight += (float)values[j, i] / scaleSums[i] * scaleYb;
                            // Same slot placement as for Up.
                            var posi = new PointF(anchor.X + (2 * i + 0.5f) * baseW, anchor.Y - runningHeight);
                            if (description.Type == SymeLor.GeoMarketing.Interfaces.ChartType.StackHorizontal3D
                                || description.Type == SymeLor.GeoMarketing.Interfaces.ChartType.StackHorizontal3DPlain
                                || description.Type == SymeLor.GeoMarketing.Interfaces.ChartType.StackHorizontalPlain3D
                                || description.Type == SymeLor.GeoMarketing.Interfaces.ChartType.StackVerticalPlain3D)
                            {
                                runningNegatives += values[j, i];
                                // Counts up from minus the column's positive sum. Example: rows
                                // holding 3 then 5 in a column summing to 8 give 1 - 5/8 = 0.375
                                // and then 1, so segments widen toward the base.
                                var similarSize = 1 + (float)(runningNegatives / finalMaxSum);
                                var widthSize = baseW * similarSize;
                                // Length and sixth argument are negated compared with the Up
                                // negatives.
                                DrawVerticalBar(_drawManager, ref description, posi, widthSize, -(float)values[j, i] / scaleSums[i] * scaleYb, (-similarSize * (float)finalMaxSum) / scaleSums[i] * scaleYb, chartHelper.BrushOffset + j, true);
                            }
                            else
                            {
                                // Flat bars get the negated length, the full slot width and no
                                // taper.
                                DrawVerticalBar(_drawManager, ref description, posi, baseW, -(float)values[j, i] / scaleSums[i] * scaleYb, 0, chartHelper.BrushOffset + j, false);
                            }
                            runningHeight += 0.5f * baseXb;
                        }
                    }

                    //baseline
                    baseHeight = runningHeight;
                    // Base at the offset left by the last positive stack, with the same box growth
                    // as for Up.
                    if (description.DrawBase)
                    {
                        if (description.Type == SymeLor.GeoMarketing.Interfaces.ChartType.GroupVertical)
                        {
                            _drawManager.DrawPixelLine(new PointF(anchor.X - 0.5f * baseW, anchor.Y - runningHeight),
                                             new PointF(anchor.X + ((countT * baseW + 0.5f * baseW)), anchor.Y - runningHeight), chartHelper.PenOffset);
                            boundingBox.X = anchor.X - 0.5f * baseW;
                            boundingBox.Width = (countT + 1) * baseW;
                        }
                        else
                        {
                            _drawManager.DrawPixelBox(new PointF(anchor.X - baseW, anchor.Y - runningHeight + 0.5f * baseW), (countT + 1) * baseW, 0, 2 * baseW, chartHelper.BrushOffset + values.GetLength(0));
                            boundingBox.X = anchor.X - baseW;
                            boundingBox.Width = (countT + 2) * baseW;
                            var numMax = Math.Max(anchor.Y - runningHeight + 0.5f * baseW, boundingBox.Bottom);
                            boundingBox.Y = Math.Min(anchor.Y - runningHeight - 0.5f * baseW, boundingBox.Y);
                            boundingBox.Height = numMax - boundingBox.Y;
                        }
                    }

                    // negativ stacks
                    for (int i = 0; i < values.GetLength(1); i++)
                    {
                        // Reused as a running magnitude, starting at 0 for each column.
                        runningNegatives = 0;
                        runningHeight = baseHeight;
                        if (description.Type != SymeLor.GeoMarketing.Interfaces.ChartType.StackHorizontalPlain3D
                            && description.Type != SymeLor.GeoMarketing.Interfaces.ChartType.StackVerticalPlain3D)
                            finalMaxSum = scaleSumNegatives[i];
                        // Rows from last to first; the position is taken before the advance and
                        // negatives are subtracted, so the offset grows.
                        for (int j = values.GetLength(0) - 1; j >= 0; j--)
                        {
                            if (values[j, i] >= 0) continue;

                            runningHeight += 0.5f * baseXb;
                            // Column i sits in slot 2i, offset by half a slot.
                            var posi = new PointF(anchor.X + (2 * i + 0.5f) * baseW, anchor.Y - runningHeight);

                            runningHeight -= (float)values[j, i] / scaleSums[i] * scaleYb;
                            if (description.Type == SymeLor.GeoMarketing.Interfaces.ChartType.StackHorizontal3D
                                || description.Type == SymeLor.GeoMarketing.Interfaces.ChartType.StackHorizontal3DPlain
                                || description.Type == SymeLor.GeoMarketing.Interfaces.ChartType.StackHorizontalPlain3D
                                || description.Type == SymeLor.GeoMarketing.Interfaces.ChartType.StackVerticalPlain3D)
                            {
                                // The first segment gets the full width, and later ones shrink by
                                // the share of this column's negative magnitude already stacked.
                                var similarSize = 1 - (float)(runningNegatives / finalMaxSum);
                                var widthSize = baseW * similarSize;
                                DrawVerticalBar(_drawManager, ref description, posi,
                                     widthSize, -(float)values[j, i] / scaleSums[i] * scaleYb, similarSize * (float)finalMaxSum / scaleSums[i] * scaleYb,
                                     chartHelper.BrushOffset + j, true);
                                // Updated after drawing; subtracting a negative value grows the
                                // magnitude.
                                runningNegatives -= values[j, i];
                            }
                            else
                            {
                                DrawVerticalBar(_drawManager, ref description, posi, baseW, -(float)values[j, i] / scaleSums[i] * scaleYb, 0,
                                    chartHelper.BrushOffset + j, false);
                            }
                            runningHeight += 0.5f * baseXb;
                        }
                    }
                    break;
                // Right: the value axis runs along X from anchor.X, and the slots run along Y
                // upward from anchor.Y. Negatives are drawn first, then the base, then positives.
                case SymeLor.GeoMarketing.Interfaces.ChartFaceDirection.Right:
                    // Gap and scale are taken from the width instead of the height.
                    float baseXp = explosionScale / (1 + explosionScale) * pixelSize.Width * unscaledSizeFactor / values.Length;
                    float scaleYp = 1 / (1 + explosionScale) * pixelSize.Width;


                    runningHeight = 0;
                    runningNegatives = -totalSumNegative;

                    if (description.Type != SymeLor.GeoMarketing.Interfaces.ChartType.StackHorizontalPlain3D
                            && description.Type != SymeLor.GeoMarketing.Interfaces.ChartType.StackVerticalPlain3D)
                        finalMaxSum = totalSumNegative;
                    //Y-Axis
                    if (description.DrawYAxis)
                    {
                        // GroupVertical draws one line along the bottom, half a slot below
                        // anchor.Y, and resets only the box's vertical range.
                        if (description.Type == SymeLor.GeoMarketing.Interfaces.ChartType.GroupVertical)
                        {
                            // The line spans the full pixel width.
                            _drawManager.DrawPixelLine(new PointF(anchor.X, anchor.Y + 0.5f * baseW),
                               new PointF(anchor.X + pixelSize.Width, anchor.Y + 0.5f * baseW), chartHelper.PenOffset);

                            // The range covers countT slots plus half a slot on each side.
                            boundingBox.Y = anchor.Y - ((countT + 0.5f) * baseW);
                            boundingBox.Height = (countT + 1) * baseW;
                        }
                        else
                        {
                            // The other types draw two boxes with the first brush after the row
                            // brushes, then reset the box to half a slot beyond the width and one
                            // slot beyond the slot run.
                            _drawManager.DrawPixelBox(new PointF(anchor.X - 0.5f * baseW, anchor.Y + baseW), pixelSize.Width, 0, 2 * baseW, chartHelper.BrushOffset + values.GetLength(0));
                            _drawManager.DrawPixelBox(new PointF(anchor.X + 0.5f * baseW, anchor.Y), pixelSize.Width, (countT + 1) * baseW, 0, chartHelper.BrushOffset + values.GetLength(0));

                            boundingBox.X = anchor.X - 0.5f * baseW;
                            boundingBox.Width = pixelSize.Width + baseW;
                            boundingBox.Y = anchor.Y - ((countT + 1) * baseW);
                            boundingBox.Height = (countT + 2) * baseW;
                        }

                        // Offsets are computed as for Up but run along X. Texts are drawn rotated
                        // by -45 degrees below the axis, offset by five percent of the pixel
                        // height.
                        foreach (float marker in yMarkers)
                        {
                            float relHeight = marker;

                            float lastWidth = -0.5f * baseXp;

                            // Example: markerSum 1, totalSumNegative 20 and marker 0 give 20, the
                            // shared base in the InColumn path.
                            float minMax = relHeight * (float)markerSum +
                                            (float)totalSumNegative;
                            foreach (decimal decimalWidth in xSums)
                            {
                                float xSum = (float)decimalWidth;
                                if (xSum < minMax)
                                    lastWidth += baseXp; //Geht zum nächsten balken
                                else if (xSum == minMax)
                                {
                                    //y achse genau an einen balken angekommen
                                    lastWidth += 0.5f * baseXp;
                                    break;
                                }
                                else
                                    break; //angekommene balken findung
                            }
                            //Wert zwischen 2 Balken
                            lastWidth += minMax / scaleSums[0] * scaleYp;

                            string markerText = FormatYMarker(relHeight, columns, compareType);
                            if (markerText.Length > maxYMarker.Length)
                                maxYMarker = markerText;

                            if (description.Type == SymeLor.GeoMarketing.Interfaces.ChartType.GroupVertical)
                            {
                                _drawManager.DrawPixelLine(new PointF(anchor.X + lastWidth, anchor.Y + 0.5f * baseW),
                                    new PointF(anchor.X + lastWidth, anchor.Y - (countT + 0.5f) * baseW), chartHelper.PenOffset);
                                // The text point sits under the grid line.
                                var markerPoint = new Point((int)(anchor.X + lastWidth), (int)(anchor.Y + 0.5f * baseW + 0.05f * pixelSize.Height));
                                // The -45 argument is the rotation for the text.
                                _drawManager.DrawTextAtPixelPoint(markerPoint, markerPoint, -45f, markerText,
                                    ContentAlignment.BottomLeft, ContentAlignment.MiddleCenter, chartHelper.FontOffset, -1);
                            }
                            else
                            {
                                // The band and its text are shifted half a slot left and one slot
                                // down to line up with the axis boxes.
                                _drawManager.DrawPixelBox_Back(new PointF(anchor.X + lastWidth - 0.5f * baseW, anchor.Y + baseW), 0, (countT + 1) * baseW, 2 * baseW, -1);
                                var markerPoint = new Point((int)(anchor.X + lastWidth - 0.5f * baseW), (int)(anchor.Y + baseW + 0.05f * pixelSize.Height));
                                _drawManager.DrawTextAtPixelPoint(markerPoint, markerPoint, -45f, markerText,
                                    ContentAlignment.BottomLeft, ContentAlignment.MiddleCenter, chartHelper.FontOffset, -1);
                            }


                        }
                    }

                    // negativ stacks
                    for (int i = values.GetLength(1) - 1; i >= 0; i--)
                    {

                        // Columns are visited from last to first. The Y formula, not the loop
                        // order, decides where each column lands, so the order only changes which
                        // stack is drawn over which.
                        if (description.Type != SymeLor.GeoMarketing.Interfaces.ChartType.StackHorizontalPlain3D
                            && description.Type != SymeLor.GeoMarketing.Interfaces.ChartType.StackVerticalPlain3D)
                            finalMaxSum = scaleSumNegatives[i];
                        // Same shortfall start as for Up, so all negative stacks end at the same X
                        // offset.
                        runningHeight = (float)(totalSumNegative - scaleSumNegatives[i]) / scaleSums[i] * scaleYp;
                        runningNegatives = -scaleSumNegatives[i];

                        for (int j = 0; j < values.GetLength(0); j++)
                        {
                            if (values[j, i] >= 0) continue;

                            runningHeight += 0.5f * baseXp;

                            runningHeight -= (float)values[j, i] / scaleSums[i] * scaleYp;
                            // The slot run starts countT slots above anchor.Y, and column i sits
                            // in slot 2i from its top.
                            var posi = new PointF(anchor.X + runningHeight, anchor.Y - countT * baseW + (2 * i + 0.5f) * baseW);

                            if (description.Type == SymeLor.GeoMarketing.Interfaces.ChartType.StackHorizontal3D
                                || description.Type == SymeLor.GeoMarketing.Interfaces.ChartType.StackHorizontal3DPlain
                                || description.Type == SymeLor.GeoMarketing.Interfaces.ChartType.StackHorizontalPlain3D
                                || description.Type == SymeLor.GeoMarketing.Interfaces.ChartType.StackVerticalPlain3D)
                            {
                                runningNegatives -= values[j, i];
                                // Same taper as the Up negatives: segments widen toward the base.
                                var similarSize = 1 + (float)(runningNegatives / finalMaxSum);
                                var widthSize = baseW * similarSize;
                                // DrawHorizontalBar takes the same argument pattern as
                                // DrawVerticalBar above.
                                DrawHorizontalBar(_drawManager, ref description,posi,
                                    widthSize, (float)values[j, i] / scaleSums[i] * scaleYp,
                                    -similarSize * (float)finalMaxSum / scaleSums[i] * scaleYp,
                                    chartHelper.BrushOffset + j,true);
                            }
                            else
                            {
                                DrawHorizontalBar(_drawManager, ref description, posi,
                                    baseW, (float)values[j, i] / scaleSums[i] * scaleYp, 0,
                                   chartHelper.BrushOffset + j,false);
                            }
                            runningHeight += 0.5f * baseXp;
                        }
                    }

                    // The shared offset for the base and for every positive stack.
                    baseHeight = runningHeight;
                    if (description.DrawBase)
                    {
                        if (description.Type == SymeLor.GeoMarketing.Interfaces.ChartType.GroupVertical)
                        {
                            // A vertical line across all slots at the base offset.
                            _drawManager.DrawPixelLine(new PointF(anchor.X + runningHeight, anchor.Y + 0.5f * baseW),
                                new PointF(anchor.X + runningHeight, anchor.Y - (countT + 0.5f) * baseW), chartHelper.PenOffset);

                            boundingBox.Y = anchor.Y - (countT + 0.5f) * baseW;
                            boundingBox.Height = (countT + 1) * baseW;
                        }
                        else
                        {
                            // The box takes the slot run plus one slot on each side, and its
                            // horizontal range is grown to include half a slot around the base.
                            _drawManager.DrawPixelBox(new PointF(anchor.X + runningHeight - 0.5f * baseW, anchor.Y + baseW), 0, (countT + 1) * baseW, 2 * baseW, chartHelper.BrushOffset + values.GetLength(0));
                            boundingBox.Y = anchor.Y - (countT + 1) * baseW;
                            boundingBox.Height = (countT + 2) * baseW;
                            // numMax is taken before X changes, so the old right edge is still
                            // part of the comparison.
                            var numMax = Math.Max(anchor.X + runningHeight + 0.5f * baseW, boundingBox.Right);
                            boundingBox.X = Math.Min(anchor.X + runningHeight - 0.5f * baseW, boundingBox.X);
                            boundingBox.Width = numMax - boundingBox.X;
                        }
                    }


                    // Positives are drawn from the base outward, rows from last to first, each
                    // with its position taken before the advance.
                    for (int i = values.GetLength(1) - 1; i >= 0; i--)
                    {
                        runningNegatives = 0;
                        runningHeight = baseHeight;

                        if (description.Type != SymeLor.GeoMarketing.Interfaces.ChartType.StackHorizontalPlain3D
                            && description.Type != SymeLor.GeoMarketing.Interfaces.ChartType.StackVerticalPlain3D)
                            finalMaxSum = scaleSumPositives[i];
                        for (int j = values.GetLength(0) - 1; j >= 0; j--)
                        {
                            if (values[j, i] < 0) continue;

                            runningHeight += 0.5f * baseXp;
                            // Same slot placement as the negatives.
                            var posi = new PointF(anchor.X + runningHeight, anchor.Y - countT * baseW + (2 * i + 0.5f) * baseW);

                            runningHeight += (float)values[j, i] / scaleSums[i] * scaleYp;
                            if (description.Type == SymeLor.GeoMarketing.Interfaces.ChartType.StackHorizontal3D
                                || description.Type == SymeLor.GeoMarketing.Interfaces.ChartType.StackHorizontal3DPlain
                                || description.Type == SymeLor.GeoMarketing.Interfaces.ChartType.StackHorizontalPlain3D
                                || description.Type == SymeLor.GeoMarketing.Interfaces.ChartType.StackVerticalPlain3D)
                            {
                                // The first segment gets the full width; later ones shrink by the
                                // share of the column's positive sum already stacked.
                                var similarSize = 1 - (float)(runningNegatives / finalMaxSum);
                                var widthSize = baseW * similarSize;
                                DrawHorizontalBar(_drawManager, ref description, posi, widthSize,
                                    (float)values[j, i] / scaleSums[i] * scaleYp,
                                    similarSize * (float)finalMaxSum / scaleSums[i] * scaleYp,
                                    chartHelper.BrushOffset + j, true);
                                runningNegatives += values[j, i];
                            }
                            else
                            {
                                DrawHorizontalBar(_drawManager, ref description, posi, baseW, (float)values[j, i] / scaleSums[i] * scaleYp, 0,
                                     chartHelper.BrushOffset + j, false);
                            }
                            runningHeight += 0.5f * baseXp;

                        }
                    }
                    break;
                // Left: marker texts are measured from the right edge inward. Positives are drawn
                // first with negated lengths, then the base, then negatives.
                case SymeLor.GeoMarketing.Interfaces.ChartFaceDirection.Left:
                    float basePp = explosionScale / (1 + explosionScale) * pixelSize.Width * unscaledSizeFactor / values.Length;
                    float scaleYPp = 1 / (1 + explosionScale) * pixelSize.Width;


                    // Offset along X measured from anchor.X.
                    float runningWidth = 0;
                    // Replaced at the start of each column before any taper reads it.
                    runningNegatives = -totalSumPositive;

                    // Outside the two Plain3D types it is replaced per column before use.
                    if (description.Type != SymeLor.GeoMarketing.Interfaces.ChartType.StackHorizontalPlain3D
                            && description.Type != SymeLor.GeoMarketing.Interfaces.ChartType.StackVerticalPlain3D)
                        finalMaxSum = totalSumPositive;
                    //Y-Axis
                    if (description.DrawYAxis)
                    {
                        if (description.Type == SymeLor.GeoMarketing.Interfaces.ChartType.GroupVertical)
                        {
                            _drawManager.DrawPixelLine(new PointF(anchor.X, anchor.Y + 0.5f * baseW),
                               new PointF(anchor.X + pixelSize.Width, anchor.Y + 0.5f * baseW), chartHelper.PenOffset);

                            boundingBox.Y = anchor.Y - ((countT + 0.5f) * baseW);
                            boundingBox.Height = (countT + 1) * baseW;
                        }
                        else
                        {
                            _drawManager.DrawPixelBox(new PointF(anchor.X - 0.5f * baseW, anchor.Y + baseW), pixelSize.Width, 0, 2 * baseW, chartHelper.BrushOffset + values.GetLength(0));
                            _drawManager.DrawPixelBox(new PointF(anchor.X + 0.5f * baseW, anchor.Y), pixelSize.Width, (countT + 1) * baseW, 0, chartHelper.BrushOffset + values.GetLength(0));

                            boundingBox.X = anchor.X - 0.5f * baseW;
                            boundingBox.Width = pixelSize.Width + baseW;
                            boundingBox.Y = anchor.Y - ((countT + 1) * baseW);
                            boundingBox.Height = (countT + 2) * baseW;
                        }


                        foreach (float marker in yMarkers)
                        {
                            float relHeight = marker;

                            // Same offset calculation as for Right, including the totalSumNegative
                            // shift.
                            float lastWidth = -0.5f * basePp;

                            float minMax = relHeight * (float)markerSum +
                                            (float)totalSumNegative;
                            foreach (decimal decimalWidth in xSums)
                            {
                                float xSum = (float)decimalWidth;
                                if (xSum < minMax)
                                    lastWidth += basePp; //Geht zum nächsten balken
                                else if (xSum == minMax)
                                {
                                    //y achse genau an einen balken angekommen
                                    lastWidth += 0.5f * basePp;
                                    break;
                                }
                                else
                                    break; //angekommene balken findung
                            }
                            //Wert zwischen 2 Balken
                            lastWidth += minMax / scaleSums[0] * scaleYPp;

                            string markerText = FormatYMarker(relHeight, columns, compareType);
                            if (markerText.Length > maxYMarker.Length)
                                maxYMarker = markerText;

                            if (description.Type == SymeLor.GeoMarketing.Interfaces.ChartType.GroupVertical)
                            {
                                // The grid line and text are placed at the right edge minus the
                                // offset.
                                _drawManager.DrawPixelLine(new PointF(anchor.X + pixelSize.Width - lastWidth, anchor.Y + 0.5f * baseW),
                                   new PointF(anchor.X + (pixelSize.Width) - lastWidth, anchor.Y - (countT + 0.5f) * baseW), chartHelper.PenOffset);
                                var markerPoint = new Point((int)(anchor.X + pixelSize.Width - lastWidth), (int)(anchor.Y + 0.5f * baseW + 0.05f * pixelSize.Height));
                                _drawManager.DrawTextAtPixelPoint(markerPoint, markerPoint, -45f, markerText,
                                    ContentAlignment.BottomLeft, ContentAlignment.MiddleCenter, chartHelper.FontOffset, -1);
                            }
                            else
                            {
                                _drawManager.DrawPixelBox_Back(new PointF(anchor.X + pixelSize.Width - lastWidth - 0.5f * baseW, anchor.Y + baseW), 0, (countT + 1) * baseW, 2 * baseW, -1);
                                var markerPoint = new Point((int)(anchor.X + pixelSize.Width - lastWidth - 0.5f * baseW), (int)(anchor.Y + baseW + 0.05f * pixelSize.Height));
                                _drawManager.DrawTextAtPixelPoint(markerPoint, markerPoint, -45f, markerText,
                                    ContentAlignment.BottomLeft, ContentAlignment.MiddleCenter, chartHelper.FontOffset, -1);
                            }

                        }
                    }

                    // positiv stacks
                    for (int i = values.GetLength(1) - 1; i >= 0; i--)
                    {
                        // Columns run from last to first, and the taper reference is this column's
                        // positive sum.
                        if (description.Type != SymeLor.GeoMarketing.Interfaces.ChartType.StackHorizontalPlain3D
                            && description.Type != SymeLor.GeoMarketing.Interfaces.ChartType.StackVerticalPlain3D)
                            finalMaxSum = scaleSumPositives[i];
                        // Each positive stack starts raised by its shortfall against the largest
                        // positive column, so all of them end at the same offset.
                        runningWidth = (float)(totalSumPositive - scaleSumPositives[i]) / scaleSums[i] * scaleYPp;
                        runningNegatives = -scaleSumPositives[i];

                        for (int j = 0; j < values.GetLength(0); j++)
                        {
                            if (values[j, i] < 0) continue;

                            runningWidth += 0.5f * basePp;
                            runningWidth += (float)values[j, i] / scaleSums[i] * scaleYPp;

                            // The position is taken after the advance, at the segment's end nearer
                            // the base.
                            var posi = new PointF(anchor.X + runningWidth, anchor.Y - countT * baseW + (2 * i + 0.5f) * baseW);

                            if (description.Type == SymeLor.GeoMarketing.Interfaces.ChartType.StackHorizontal3D
                                || description.Type == SymeLor.GeoMarketing.Interfaces.ChartType.StackHorizontal3DPlain
                                || description.Type == SymeLor.GeoMarketing.Interfaces.ChartType.StackHorizontalPlain3D
                                || description.Type == SymeLor.GeoMarketing.Interfaces.ChartType.StackVerticalPlain3D)
                            {
                                runningNegatives += values[j, i];
                                // Example: rows holding 3 then 5 in a column summing to 8 give
                                // 0.375 and then 1, so segments widen toward the base.
                                var similarSize = 1 + (float)(runningNegatives / finalMaxSum);
                                var widthSize = baseW * similarSize;
                                // Length and sixth argument are negated, as in the Down positives.
                                DrawHorizontalBar(_drawManager, ref description,posi,
                                    widthSize, -(float)values[j, i] / scaleSums[i] * scaleYPp,
                                    -similarSize * (float)finalMaxSum / scaleSums[i] * scaleYPp,
                                    chartHelper.BrushOffset + j,true);
                            }
                            else
                            {
                                DrawHorizontalBar(_drawManager, ref description,posi,
                                    baseW, -(float)values[j, i] / scaleSums[i] * scaleYPp, 0,
                                    chartHelper.BrushOffset + j,false);
                            }
                            runningWidth += 0.5f * basePp;
                        }
                    }

                    // The shared offset for the base and every negative stack; with several
                    // columns it is the offset left by column 0, the last one visited.
                    float baseWidth = runningWidth;
                    if (description.DrawBase)
                    {
                        if (description.Type == SymeLor.GeoMarketing.Interfaces.ChartType.GroupVertical)
                        {
                            // A vertical line across all slots at the base offset, resetting only
                            // the vertical range of the box.
                            _drawManager.DrawPixelLine(new PointF(anchor.X + runningWidth, anchor.Y + 0.5f * baseW),
                              new PointF(anchor.X + runningWidth, anchor.Y - (countT + 0.5f) * baseW), chartHelper.PenOffset);
                            boundingBox.Y = anchor.Y - (countT + 0.5f) * baseW;
                            boundingBox.Height = (countT + 1) * baseW;
                        }
                        else
                        {
                            // Same base box and box growth as for Right.
                            _drawManager.DrawPixelBox(new PointF(anchor.X + runningWidth - 0.5f * baseW, anchor.Y + baseW), 0, (countT + 1) * baseW, 2 * baseW, chartHelper.BrushOffset + values.GetLength(0));
                            boundingBox.Y = anchor.Y - (countT + 1) * baseW;
                            boundingBox.Height = (countT + 2) * baseW;
                            var numMax = Math.Max(anchor.X + runningWidth + 0.5f * baseW, boundingBox.Right);
                            boundingBox.X = Math.Min(anchor.X + runningWidth - 0.5f * baseW, boundingBox.X);
                            boundingBox.Width = numMax - boundingBox.X;
                        }
                    }

                    // negativ stacks
                    for (int i = values.GetLength(1) - 1; i >= 0; i--)
                    {
                        // Reused as a running magnitude, starting at 0 for each column.
                        runningNegatives = 0;
                        runningWidth = baseWidth;
                        if (description.Type != SymeLor.GeoMarketing.Interfaces.ChartType.StackHorizontalPlain3D
                            && description.Type != SymeLor.GeoMarketing.Interfaces.ChartType.StackVerticalPlain3D)
                            finalMaxSum = scaleSumNegatives[i];
                        for (int j = values.GetLength(0) - 1; j >= 0; j--)
                        {
                            if (values[j, i] >= 0) continue;

                            runningWidth += 0.5f * basePp;
                            // The position is taken before the advance, and subtracting negatives
                            // grows the offset.
                            var posi = new PointF(anchor.X + runningWidth, anchor.Y - countT * baseW + (2 * i + 0.5f) * baseW);

                            runningWidth -= (float)values[j, i] / scaleSums[i] * scaleYPp;
                            if (description.Type == SymeLor.GeoMarketing.Interfaces.ChartType.StackHorizontal3D
                                || description.Type == SymeLor.GeoMarketing.Interfaces.ChartType.StackHorizontal3DPlain
                                || description.Type == SymeLor.GeoMarketing.Interfaces.ChartType.StackHorizontalPlain3D
                                || description.Type == SymeLor.GeoMarketing.Interfaces.ChartType.StackVerticalPlain3D)
                            {
                                // The first segment gets the full width; later ones shrink by the
                                // share of the column's negative magnitude already stacked.
                                var similarSize = 1 - (float)(runningNegatives / finalMaxSum);
                                var widthSize = baseW * similarSize;
                                DrawHorizontalBar(_drawManager, ref description,posi,
                                    widthSize, -(float)values[j, i] / scaleSums[i] * scaleYPp,
                                    similarSize * (float)finalMaxSum / scaleSums[i] * scaleYPp,
                                    chartHelper.BrushOffset + j,true);
                                runningNegatives -= values[j, i];
                            }
                            else
                            {
                                DrawHorizontalBar(_drawManager, ref description,posi,
                                    baseW, -(float)values[j, i] / scaleSums[i] * scaleYPp, 0,
                                    chartHelper.BrushOffset + j,false);
                            }
                            runningWidth += 0.5f * basePp;
                        }
                    }
                    break;
            }
            // Axis labels are placed from the final box, passed as left, top, right and bottom
            // edges, together with the unstretched pixel size, the row and column counts, and
            // countT.
            if (description.XAxisLabelType != SymeLor.GeoMarketing.Interfaces.ChartLabelType.None)
            {
                // The box edges passed here do not include the chart-label adjustments made below.
                DrawChartAxisLabel(chartHelper, origPixelSize, values, columns, new PairOf<int>(values.GetLength(0), values.GetLength(1)),
                    countT, 1, ref description, new RectF(boundingBox.Left, boundingBox.Top, boundingBox.Right, boundingBox.Bottom),
                    objectNames);
            }
            // Before the chart label is drawn, the box grows to include the axis-label rectangle
            // when the axis labels fall on the same side as the chart label. It also grows to
            // include the Y-axis label rectangle in the Bottom and Left cases.
            if (description.LabelType != SymeLor.GeoMarketing.Interfaces.ChartLabelType.None)
            {
                // Row and column counts passed to DrawChartLabel.
                PairOf<int> labeledPixels = new PairOf<int>(values.GetLength(0), values.GetLength(1));
                switch (description.LabelPosition)
                {
                    // Top: axis labels sit at the top when facing Down.
                    case SymeLor.GeoMarketing.Interfaces.ChartLabelPosition.Top:
                        // Only this pairing of label type and face direction moves the top edge.
                        if (description.XAxisLabelType != SymeLor.GeoMarketing.Interfaces.ChartLabelType.None
                            && description.FaceDirection == SymeLor.GeoMarketing.Interfaces.ChartFaceDirection.Down)
                        {
                            float top = GetChartAxisLabelRect(new RectF(boundingBox.Left, boundingBox.Top, boundingBox.Right, boundingBox.Bottom),
                                values, columns, ref description, description.FaceDirection, origPixelSize, objectNames).Top;
                            // Math.Min keeps the box from shrinking if the label rectangle starts
                            // below it.
                            top = Math.Min(top, boundingBox.Top);
                            boundingBox.Height = boundingBox.Bottom - top;
                            boundingBox.Y = top;
                        }

                        // The label is anchored at the box's top-left corner.
                        DrawChartLabel(chartHelper, values, columns, labeledPixels, ref description, new PointF(boundingBox.Left, boundingBox.Top),
                            origPixelSize, ChartLabelPrefix.Brushes, objectNames);
                        break;
                    // Bottom: axis labels sit at the bottom when facing Up. With Right or Left and
                    // a drawn Y axis, the rotated marker texts also lie below.
                    case SymeLor.GeoMarketing.Interfaces.ChartLabelPosition.Bottom:
                        // Only the bottom edge moves, so Y is left unchanged.
                        if (description.XAxisLabelType != SymeLor.GeoMarketing.Interfaces.ChartLabelType.None
                            && description.FaceDirection == SymeLor.GeoMarketing.Interfaces.ChartFaceDirection.Up)
                        {
                            float bottom = GetChartAxisLabelRect(new RectF(boundingBox.Left, boundingBox.Top, boundingBox.Right, boundingBox.Bottom),
                                values, columns, ref description, description.FaceDirection, origPixelSize, objectNames).Bottom;
                            // Math.Max keeps the box from shrinking.
                            bottom = Math.Max(bottom, boundingBox.Bottom);
                            boundingBox.Height = bottom - boundingBox.Top;
                        }
                        // maxYMarker, the longest marker text, sizes the Y-axis label rectangle.
                        if (description.DrawYAxis)
                        {
                            // Only Right and Left put the marker texts below the chart.
                            if (description.FaceDirection == SymeLor.GeoMarketing.Interfaces.ChartFaceDirection.Right
                                || description.FaceDirection == SymeLor.GeoMarketing.Interfaces.ChartFaceDirection.Left)
                            {
                                float bottom = GetYAxisLabelRect(new RectF(boundingBox.Left, boundingBox.Top, boundingBox.Right, boundingBox.Bottom),
                                    origPixelSize, maxYMarker, description).Bottom;
                                bottom = Math.Max(bottom, boundingBox.Bottom);
                                boundingBox.Height = bottom - boundingBox.Top;
                            }
                        }


                        DrawChartLabel(chartHelper, values, columns, labeledPixels, ref description, new PointF(boundingBox.Left, boundingBox.Bottom),
                            origPixelSize, ChartLabelPrefix.Brushes, objectNames);
                        break;
                    // Left: axis labels sit on the left when facing Right. For Up and Down a drawn
                    // Y axis puts its marker texts on the left as well.
                    case SymeLor.GeoMarketing.Interfaces.ChartLabelPosition.Left:
                        if (description.XAxisLabelType != SymeLor.GeoMarketing.Interfaces.ChartLabelType.None
                            && description.FaceDirection == SymeLor.GeoMarketing.Interfaces.ChartFaceDirection.Right)
                        {
                            float left = GetChartAxisLabelRect(new RectF(boundingBox.Left, boundingBox.Top, boundingBox.Right, boundingBox.Bottom),
                                values, columns, ref description, description.FaceDirection, origPixelSize, objectNames).Left;
                            left = Math.Min(left, boundingBox.Left);
                            boundingBox.Width = boundingBox.Right - left;
                            boundingBox.X = left;
                        }
                        // Both adjustments only move the left edge outward and keep the right edge
                        // fixed.
                        if (description.DrawYAxis)
                        {
                            if (description.FaceDirection == SymeLor.GeoMarketing.Interfaces.ChartFaceDirection.Down
                                || description.FaceDirection == SymeLor.GeoMarketing.Interfaces.ChartFaceDirection.Up)
                            {
                                float left = GetYAxisLabelRect(new RectF(boundingBox.Left, boundingBox.Top, boundingBox.Right, boundingBox.Bottom),
                                    origPixelSize, maxYMarker, description).Left;
                                left = Math.Min(left, boundingBox.Left);
                                boundingBox.Width = boundingBox.Right - left;
                                boundingBox.X = left;
                            }
                        }


                        // The label is anchored at the middle of the left edge.
                        DrawChartLabel(chartHelper, values, columns, labeledPixels, ref description,
                            new PointF(boundingBox.Left, boundingBox.Top + 0.5f * boundingBox.Height),
                            origPixelSize, ChartLabelPrefix.Brushes, objectNames);
                        break;
                    // Right: axis labels sit on the right when facing Left. Only the width grows,
                    // and the Y-axis texts are not considered here.
                    case SymeLor.GeoMarketing.Interfaces.ChartLabelPosition.Right:
                        if (description.XAxisLabelType != SymeLor.GeoMarketing.Interfaces.ChartLabelType.None
                            && description.FaceDirection == SymeLor.GeoMarketing.Interfaces.ChartFaceDirection.Left)
                        {
                            float right = GetChartAxisLabelRect(new RectF(boundingBox.Left, boundingBox.Top, boundingBox.Right, boundingBox.Bottom),
                                values, columns, ref description, description.FaceDirection, origPixelSize, objectNames).Right;
                            right = Math.Max(right, boundingBox.Right);
                            boundingBox.Width = right - boundingBox.Left;
                        }

                        // The label is anchored at the middle of the right edge.
                        DrawChartLabel(chartHelper, values, columns, labeledPixels, ref description,
                            new PointF(boundingBox.Right, boundingBox.Top + 0.5f * boundingBox.Height),
                            origPixelSize, ChartLabelPrefix.Brushes, objectNames);
                        break;
                }
            }
        }

    }
}
