/*
 * Lays text labels along a polyline by turning distances along the path into screen positions and
 * per-character rotations, then checking each character's box against an occupancy index before
 * keeping the label. The two centred methods work out how many evenly spaced copies fit in one
 * part of the path, with _minimumLabelDistance between copies, and centre that run of copies. When
 * SmoothLabel or an overlap rejects a copy, they retry at the part's start, at its end or at a
 * slightly shifted slot, through WriteCaptions for multi-line text and WriteCaption for
 * single-line text. WriteCaptions tries one multi-line placement at a given offset, with no
 * retries. Whenever a method here accepts a label itself, it adds the inner character boxes to
 * overlapData and borderOverlapData and appends FreeLabel entries to drawnLabels, so later
 * attempts see that space as taken.
 */
#region using directives


using System;
using System.Collections.Generic;
using System.Drawing;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using Math = System.Math;

using SymeLor.GeoMarketing.LowLevelBackend;
#endregion using directives




namespace SymeLor.GeoMarketing.Backend.Renderers
{
    /// <summary>
    /// Renders a text on a MapLayer
    /// It is composed of a group of "PathTextManager" used as layers.
    /// </summary>
    public partial class LabelRenderer : IBackendRenderer
    {
        #region Private Methods


        /// <summary>
        /// Places copies of a multi-line label, one char array per line, inside the part of the
        /// path that starts lengthOfPartsBefore along it and is partLength long.
        /// characterCenters[j][k] is the distance along the path from the label's start to the
        /// centre of character k of line j. Line j uses layoutFont[j] and font index fontIndex + j.
        /// Returns true when at least one copy or fallback placement was kept; onlyOneLabel limits
        /// the layout to a single centred copy.
        /// </summary>
        private bool WriteCenteredCaptions(DrawManager dm, char[][] charList, int fontIndex, FontDescription[] layoutFont, float totalTextWidth, double lengthOfPartsBefore, double partLength, float[][] characterCenters,
            PathSegmentDescription[] segments, PointF[] points, Generic2DIndex<bool> overlapData, Generic2DIndex<bool> borderOverlapData, List<MapLayerOverlapData.FreeLabel> drawnLabels, bool onlyOneLabel)
        {
            // Becomes true as soon as any copy or fallback is kept; a later copy that fails does
            // not reset it.
            bool ret = false;

            // A part shorter than the text cannot hold one copy, so neither the copies nor the
            // fallbacks are tried.
            if (partLength < totalTextWidth)
                return false;

            // The first copy needs totalTextWidth and each further copy needs totalTextWidth plus
            // _minimumLabelDistance. Example: partLength 100, width 20 and distance 10 give rest
            // 80, then 50 (two copies), then 20 (three copies), and the loop stops because 20 <
            // 30.
            int howMany = 1;
            double rest = partLength - totalTextWidth;
            if (!onlyOneLabel)
            {
                while (rest >= totalTextWidth + _minimumLabelDistance)
                {
                    rest = rest - totalTextWidth - _minimumLabelDistance;
                    howMany++;
                }
            }
            // The spare length is split between both ends so the run of copies is centred in the
            // part. In the example rest becomes 10, so the copies start 10, 40 and 70 into the
            // part and the last one ends at 90.
            rest /= 2;
            for (int i = 0; i < howMany; i++)
            {
                // Absolute distance from the path's start to the beginning of copy i.
                double startLength = lengthOfPartsBefore + rest + i * (totalTextWidth + _minimumLabelDistance);

                // Segment walk: label + 1 is the segment under test and len is the path distance
                // at its start, so the loop stops on the first segment whose end is not before
                // startLength. The position must lie within the path's total length, otherwise the
                // index runs past the end of segments.
                double len = 0.0;
                int label = -1;
                while (len + segments[label + 1].Length < startLength)
                {
                    label++;
                    len += segments[label].Length;
                }
                // The code treats points[n] as the start vertex of segments[n]; the point lies
                // startLength - len along that segment's normalised direction.
                VectorF unit = new VectorF((float)segments[label + 1].dx, (float)segments[label + 1].dy);
                unit = new VectorF(unit.x / EuklidNorm(unit), unit.y / EuklidNorm(unit));
                PointF pStart = new PointF((float)(points[label + 1].X + unit.x * (startLength - len)), (float)(points[label + 1].Y + unit.y * (startLength - len)));

                // The walk goes on from the start segment because the copy's end lies at or beyond
                // its start.
                while (len + segments[label + 1].Length < startLength + totalTextWidth)
                {
                    label++;
                    len += segments[label].Length;
                }
                unit = new VectorF((float)segments[label + 1].dx, (float)segments[label + 1].dy);
                unit = new VectorF(unit.x / EuklidNorm(unit), unit.y / EuklidNorm(unit));
                PointF pEnd = new PointF((float)(points[label + 1].X + unit.x * (startLength + totalTextWidth - len)), (float)(points[label + 1].Y + unit.y * (startLength + totalTextWidth - len)));
                
                // One DrawElement row per text line, parallel to charList, filled in place by the
                // branches below.
                DrawElement[][] de = new DrawElement[charList.Length][];
                int df;

                for (df = 0; df < charList.Length; df++)
                {
                    de[df] = new DrawElement[charList[df].Length];
                }
                Angle(pStart, pEnd);

                // A copy whose start lies to the right of its end runs leftward on screen. Each
                // character is then measured back from the copy's end and turned half a turn.
                // Example: width 30 and centre 5 put the character 25 past startLength.
                if (pStart.X > pEnd.X)
                {
                    len = 0.0;
                    label = 0;
                    for (int j = charList.Length - 1; j >= 0; j--)
                    {
                        // The walk restarts at the first segment for every line, because each
                        // line's positions are measured from the copy's start again.
                        len = 0.0;
                        label = 0;
                        // When centres increase along a line, running k downward makes
                        // currRenderingPosition grow, so within a line the segment walk only moves
                        // forward.
                        for (int k = charList[j].Length - 1; k >= 0; k--)
                        {
                            double currRenderingPosition = startLength + totalTextWidth - characterCenters[j][k];
                            // The walk overshoots to the first segment whose end reaches the
                            // position, allowing EPSILON, then steps back once. That leaves label
                            // on the segment that holds the position and len at that segment's
                            // start. Example: segment lengths 10 and 10 and position 15 give len
                            // 10, then 20 with label 2, then label 1 and len 10. A position within
                            // EPSILON past a vertex stays on the earlier segment.
                            if (len < currRenderingPosition)
                            {
                                while (len < currRenderingPosition - EPSILON)
                                {
                                    len += segments[label].Length;
                                    label++;
                                }
                                label--;
                                len -= segments[label].Length;
                            }
                            unit = new VectorF((float)segments[label].dx, (float)segments[label].dy);
                            unit = new VectorF(unit.x / EuklidNorm(unit), unit.y / EuklidNorm(unit));
                            PointF newCharPos = new PointF(
                                (float)(points[label].X + unit.x * (currRenderingPosition - len)),
                                (float)(points[label].Y + unit.y * (currRenderingPosition - len)));
                            // The segment's direction in degrees, between -180 and 180; dy is
                            // negated because System.Drawing's y axis points down.
                            float newCharAngle = (float)(Math.Atan2(-segments[label].dy, segments[label].dx) * 180 / Math.PI);
                            // Adds or removes half a turn and stays in range, so the glyph is
                            // flipped for the leftward run. Example: -135 becomes 45 and 135
                            // becomes -45.
                            if (newCharAngle < 0)
                            {
                                newCharAngle += 180;
                            }
                            else
                            {
                                newCharAngle -= 180;
                            }
                            DrawElement dr = new DrawElement(charList[j][k], newCharPos, newCharAngle);
                            de[j][k] = dr;
                        }
                    }

                }
                else
                {
                    // Rightward copy: each character sits characterCenters[j][k] past the copy's
                    // start, in normal order, at its segment's own angle.
                    label = 0;
                    double currCharPos = 0.0;
                    for (int j = 0; j < charList.Length; j++)
                    {
                        label = 0;
                        currCharPos = 0.0;
                        for (int k = 0; k < charList[j].Length; k++)
                        {
                            // Same forward walk as the mirrored branch; here positions grow with k
                            // directly.
                            double renderPosition = startLength + characterCenters[j][k];
                            if (currCharPos < renderPosition)
                            {
                                while (currCharPos < renderPosition - EPSILON)
                                {
                                    currCharPos += segments[label].Length;
                                    label++;
                                }
                                label--;
                                currCharPos -= segments[label].Length;
                            }

                            unit = new VectorF((float)segments[label].dx, (float)segments[label].dy);
                            unit = new VectorF(unit.x / EuklidNorm(unit), unit.y / EuklidNorm(unit));
                            PointF newCharPos = new PointF(
                                (float)(points[label].X + unit.x * (renderPosition - currCharPos)),
                                (float)(points[label].Y + unit.y * (renderPosition - currCharPos)));
                            float newCharAngle = (float)(Math.Atan2(-segments[label].dy, segments[label].dx) * 180 / Math.PI);
                            DrawElement dr = new DrawElement(charList[j][k], newCharPos, newCharAngle);
                            de[j][k] = dr;
                        }
                    }

                }

                // Total number of characters across all lines, so regs holds one box per character
                // in line-by-line order.
                int count = 0;
                for (int k = 0; k < de.Length; k++)
                {
                    count += de[k].Length;
                }
                RECTANGLE[] regs = new RECTANGLE[count];
                // SmoothLabel judges the whole set of placed characters. Only when it accepts them
                // is the copy tested for overlap; otherwise the copy goes straight to the
                // fallbacks in the else branch.
                if (SmoothLabel(de))
                {
                    bool overlapped = false;
                    // regi follows the same line-then-character order as the loops, so box n
                    // belongs to the n-th character counted that way.
                    int regi = 0;
                    for (int k = 0; k < de.Length; k++)
                    {
                        for (int s = 0; s < de[k].Length; s++)
                        {
                            // Box of one rotated character, centred on its position, in the font
                            // of its line.
                            RectF rf = DrawManager.GetLayoutTextBoundingRect(de[k][s].Position, de[k][s].Angle, de[k][s].Character + "", ContentAlignment.MiddleCenter, layoutFont[k]);
                            RECTANGLE r = new RECTANGLE(rf);
                            // One overlapping character rejects the whole copy. Nothing has been
                            // reserved for this copy yet, so the fallbacks start from the same
                            // occupancy state.
                            if (overlapData.OverlapsAny(r))
                            {
                                overlapped = true;

                                // A lone copy falls back to WriteCaptions at the part's start,
                                // then with its end just before the part's end, and the method
                                // returns that result at once.
                                if (howMany == 1)
                                {
                                    if (WriteCaptions(dm, charList, fontIndex, layoutFont, totalTextWidth, lengthOfPartsBefore,
                                    partLength, characterCenters, segments, points, overlapData, borderOverlapData, drawnLabels))
                                    {
                                        return true;//don't bother with the scan
                                    }

                                    // The offset puts the text's end 0.1 before the part's end.
                                    // Example: part start 200, length 100 and width 30 give 269.9,
                                    // so the text ends at 299.9.
                                    if (WriteCaptions(dm, charList, fontIndex, layoutFont, totalTextWidth, lengthOfPartsBefore + partLength - totalTextWidth - 0.1f,
                                        partLength, characterCenters, segments, points, overlapData, borderOverlapData, drawnLabels))
                                    {
                                        return true;//don't bother with the scan
                                    }
                                    return false;
                                }
                                else
                                {
                                    // The first of several copies retries flush with the part's
                                    // start instead of at its centred slot.
                                    if (i == 0)
                                    {
                                        if (WriteCaptions(dm, charList, fontIndex, layoutFont, totalTextWidth, lengthOfPartsBefore,
                                                            partLength, characterCenters, segments, points, overlapData, borderOverlapData, drawnLabels))
                                        {
                                            ret = true;
                                            break;//don't bother with the scan
                                        }
                                        break;
                                    }
                                    // The last copy retries with its end just inside the part's
                                    // end, as for a lone copy.
                                    if (i == howMany - 1)
                                    {
                                        if (WriteCaptions(dm, charList, fontIndex, layoutFont, totalTextWidth, lengthOfPartsBefore + partLength - totalTextWidth - 0.1f,
                                            partLength, characterCenters, segments, points, overlapData, borderOverlapData, drawnLabels))
                                        {
                                            ret = true;
                                            break;//don't bother with the scan
                                        }
                                        break;
                                    }


                                    // Like the centered start, this position adds rest, so the
                                    // retry is measured from the copy's centered slot.
                                    if (WriteCaptions(dm, charList, fontIndex, layoutFont, totalTextWidth, lengthOfPartsBefore + rest + i * (totalTextWidth + _minimumLabelDistance) - _minimumLabelDistance * 0.4f,
                                        partLength, characterCenters, segments, points, overlapData, borderOverlapData, drawnLabels))
                                    {
                                        ret = true;
                                        break;//don't bother with the scan
                                    }
                                    if (WriteCaptions(dm, charList, fontIndex, layoutFont, totalTextWidth, lengthOfPartsBefore + rest + i * (totalTextWidth + _minimumLabelDistance) + _minimumLabelDistance * 0.4f,
                                        partLength, characterCenters, segments, points, overlapData, borderOverlapData, drawnLabels))
                                    {
                                        ret = true;
                                        break;//don't bother with the scan
                                    }
                                    break;
                                }
                            }
                            // Only boxes that passed the test are stored; regs is read only when
                            // the whole copy passed.
                            regs[regi] = r;
                            regi++;
                        }
                    }
                    if (!overlapped)
                    {
                        // dif is 1: the first and last element of each line are padding. Their
                        // positions become the label's start and end points, but they reserve no
                        // space and are left out of the label's characters.
                        int dif = " ".Length;

                        // addIndex skips the padding box at each end of every line so it stays in
                        // step with the order regs was filled in. Example: lines of 5 and 4
                        // characters use boxes 1 to 3 and then 6 to 7.
                        int addIndex = 0;
                        for (int k = 0; k < de.Length; k++)
                        {
                            addIndex += dif;
                            for (int s = dif; s < de[k].Length - dif; s++)
                            {
                                // Each inner box goes into both indexes. Only overlapData is
                                // checked before placing in these methods, so later copies and
                                // labels tried here avoid these characters.
                                overlapData.Add(regs[addIndex], true);
                                borderOverlapData.Add(regs[addIndex], true);
                                addIndex++;
                            }
                            addIndex += dif;
                        }
                        ret = true;
                        // Each line becomes its own FreeLabel, with font index fontIndex + k.
                        for (int k = 0; k < charList.Length; k++)
                        {
                            // A line of n elements gives n - 2 inner points and rotations, so
                            // every line must hold at least the two padding characters.
                            Point[] smallPoints = new Point[de[k].Length - 2 * dif];
                            float[] smallRotations = new float[de[k].Length - 2 * dif];
                            int s;
                            for (s = dif; s < de[k].Length - dif; s++)
                            {
                                smallPoints[s - dif] = PointFToPoint(de[k][s].Position);
                                smallRotations[s - dif] = de[k][s].Angle;
                            }
                            char[] chList = new char[charList[k].Length - 2 * dif];
                            Array.Copy(charList[k], dif, chList, 0, chList.Length);
                            // Index dif - 1 is the leading padding character and Length - dif the
                            // trailing one; their rounded positions become the label's start and
                            // end points.
                            PointF edgePoint = de[k][dif - 1].Position;
                            Point startPoint = PointFToPoint(edgePoint);
                            edgePoint = de[k][de[k].Length - dif].Position;
                            Point endPoint = PointFToPoint(edgePoint);
                            drawnLabels.Add(new MapLayerOverlapData.FreeLabel(chList, fontIndex + k, startPoint, endPoint, smallPoints, smallRotations));
                        }
                    }
                }
                else
                {
                    // Rejected by SmoothLabel: the same fallbacks as for an overlap. For a lone
                    // copy, failed fallbacks fall through to the end of the loop, and the method
                    // returns ret, which is still false.
                    if (howMany == 1)
                    {
                        if (WriteCaptions(dm, charList, fontIndex, layoutFont, totalTextWidth, lengthOfPartsBefore,
                        partLength, characterCenters, segments, points, overlapData, borderOverlapData, drawnLabels))
                        {
                            return true;//don't bother with the scan
                        }

                        if (WriteCaptions(dm, charList, fontIndex, layoutFont, totalTextWidth, lengthOfPartsBefore + partLength - totalTextWidth - 0.1f,
                                                        partLength, characterCenters, segments, points, overlapData, borderOverlapData, drawnLabels))
                        {
                            return true;//don't bother with the scan
                        }
                    }
                    else
                    {
                        // With several copies, continue moves to the next copy whether or not the
                        // fallback succeeded; ret only records a success.
                        if (i == 0)
                        {
                            if (WriteCaptions(dm, charList, fontIndex, layoutFont, totalTextWidth, lengthOfPartsBefore,
                                                partLength, characterCenters, segments, points, overlapData, borderOverlapData, drawnLabels))
                            {
                                ret = true;
                                continue;//don't bother with the scan
                            }
                            continue;
                        }
                        if (i == howMany - 1)
                        {
                            if (WriteCaptions(dm, charList, fontIndex, layoutFont, totalTextWidth, lengthOfPartsBefore + partLength - totalTextWidth - 0.1f,
                                partLength, characterCenters, segments, points, overlapData, borderOverlapData, drawnLabels))
                            {
                                ret = true;
                                continue;//don't bother with the scan
                            }
                            continue;
                        }


                        // A middle copy retries 0.4 of the minimum distance before its centred
                        // slot, then the same amount after it. Example: a slot at 240 with
                        // distance 10 tries 236, then 244.
                        if (WriteCaptions(dm, charList, fontIndex, layoutFont, totalTextWidth, lengthOfPartsBefore + rest + i * (totalTextWidth + _minimumLabelDistance) - _minimumLabelDistance * 0.4f,
                            partLength, characterCenters, segments, points, overlapData, borderOverlapData, drawnLabels))
                        {
                            ret = true;
                            continue;//don't bother with the scan
                        }
                        if (WriteCaptions(dm, charList, fontIndex, layoutFont, totalTextWidth, lengthOfPartsBefore + rest + i * (totalTextWidth + _minimumLabelDistance) + _minimumLabelDistance * 0.4f,
                            partLength, characterCenters, segments, points, overlapData, borderOverlapData, drawnLabels))
                        {
                            ret = true;
                            continue;//don't bother with the scan
                        }
                        continue;
                    }
                }
            }
            // True if any copy or fallback was kept.
            return ret;
        }
        /// <summary>
        /// Single-line counterpart of WriteCenteredCaptions: the same copy count, centring, segment
        /// walks, overlap test and fallback order, but with one char array, one centre array and
        /// one font. Its fallbacks go through WriteCaption. A kept copy reserves its inner
        /// character boxes and adds one FreeLabel with fontIndex.
        /// </summary>
        private bool WriteCenteredCaption(DrawManager dm, char[] charList, int fontIndex, FontDescription layoutFont, float totalTextWidth, double lengthOfPartsBefore, double partLength, float[] characterCenters,
            PathSegmentDescription[] segments, PointF[] points, Generic2DIndex<bool> overlapData, Generic2DIndex<bool> borderOverlapData, List<MapLayerOverlapData.FreeLabel> drawnLabels, bool onlyOneLabel)
        {
            bool ret = false;

            // Without room for one copy, neither the centred copies nor any fallback is tried.
            if (partLength < totalTextWidth)
                return false;

            // Copies are added while the leftover can still hold the width plus
            // _minimumLabelDistance. With onlyOneLabel set, howMany stays 1 and the whole spare
            // length is split around the single copy. Example: partLength 50 and width 20 give
            // rest 30, so the copy starts 15 into the part.
            int howMany = 1;
            double rest = partLength - totalTextWidth;
            if (!onlyOneLabel)
            {
                while (rest >= totalTextWidth + _minimumLabelDistance)
                {
                    rest = rest - totalTextWidth - _minimumLabelDistance;
                    howMany++;
                }
            }
            rest /= 2;
            for (int i = 0; i < howMany; i++)
            {
                // Absolute path distance at which copy i begins.
                double startLength = lengthOfPartsBefore + rest + i * (totalTextWidth + _minimumLabelDistance);

                double len = 0.0;
                int label = -1;
                // Finds the segment holding startLength: len is the distance at the start of
                // segment label + 1. The position must lie within the path.
                while (len + segments[label + 1].Length < startLength)
                {
                    label++;
                    len += segments[label].Length;
                }
                VectorF unit = new VectorF((float)segments[label + 1].dx, (float)segments[label + 1].dy);
                unit = new VectorF(unit.x / EuklidNorm(unit), unit.y / EuklidNorm(unit));
                // Start point of the copy, startLength - len along that segment from its start
                // vertex.
                PointF pStart = new PointF((float)(points[label + 1].X + unit.x * (startLength - len)), (float)(points[label + 1].Y + unit.y * (startLength - len)));

                // Goes on from the start segment to the segment holding the copy's end.
                while (len + segments[label + 1].Length < startLength + totalTextWidth)
                {
                    label++;
                    len += segments[label].Length;
                }
                unit = new VectorF((float)segments[label + 1].dx, (float)segments[label + 1].dy);
                unit = new VectorF(unit.x / EuklidNorm(unit), unit.y / EuklidNorm(unit));
                PointF pEnd = new PointF((float)(points[label + 1].X + unit.x * (startLength + totalTextWidth - len)), (float)(points[label + 1].Y + unit.y * (startLength + totalTextWidth - len)));
                DrawElement[] de = new DrawElement [charList.Length];
                // pStart and pEnd only decide which way the characters are laid out.
                Angle(pStart, pEnd);

                // Leftward copy: characters are measured back from the copy's end and flipped half
                // a turn, as in the multi-line method.
                if (pStart.X > pEnd.X)
                {
                    len = 0.0;
                    label = 0;
                    for (int k = charList.Length - 1; k >= 0; k--)
                    {
                        // Example: width 40 and centre 6 place the character 34 past startLength,
                        // so the first character ends up nearest the copy's end.
                        double currRenderingPosition = startLength + totalTextWidth - characterCenters[k];
                        if (len < currRenderingPosition)
                        {
                            // Overshoot-and-step-back walk: label ends on the segment holding the
                            // position and len at that segment's start, with EPSILON keeping a
                            // position just past a vertex on the earlier segment.
                            while (len < currRenderingPosition - EPSILON)
                            {
                                len += segments[label].Length;
                                label++;
                            }
                            label--;
                            len -= segments[label].Length;
                        }
                        unit = new VectorF((float)segments[label].dx, (float)segments[label].dy);
                        unit = new VectorF(unit.x / EuklidNorm(unit), unit.y / EuklidNorm(unit));
                        PointF newCharPos = new PointF(
                            (float)(points[label].X + unit.x * (currRenderingPosition - len)),
                            (float)(points[label].Y + unit.y * (currRenderingPosition - len)));
                        // Segment direction in degrees, with dy negated for the downward screen y
                        // axis.
                        float newCharAngle = (float)(Math.Atan2(-segments[label].dy, segments[label].dx) * 180 / Math.PI);
                        // Flips the glyph by half a turn and keeps the angle between -180 and 180.
                        if (newCharAngle < 0)
                        {
                            newCharAngle += 180;
                        }
                        else
                        {
                            newCharAngle -= 180;
                        }
                        DrawElement dr = new DrawElement(charList[k], newCharPos, newCharAngle);
                        de[k] = dr;
                    }

                }
                else
                {
                    // Rightward copy: characters follow characterCenters from the copy's start, at
                    // their segment's own angle.
                    label = 0;
                    double currCharPos = 0.0;
                    for (int k = 0; k < charList.Length; k++)
                    {
                        double renderPosition = startLength + characterCenters[k];
                        if (currCharPos < renderPosition)
                        {
                            // Positions grow with k, so the walk only moves forward from the
                            // current segment.
                            while (currCharPos < renderPosition - EPSILON)
                            {
                                currCharPos += segments[label].Length;
                                label++;
                            }
                            label--;
                            currCharPos -= segments[label].Length;
                        }

                        unit = new VectorF((float)segments[label].dx, (float)segments[label].dy);
                        unit = new VectorF(unit.x / EuklidNorm(unit), unit.y / EuklidNorm(unit));
                        PointF newCharPos = new PointF(
                            (float)(points[label].X + unit.x * (renderPosition - currCharPos)),
                            (float)(points[label].Y + unit.y * (renderPosition - currCharPos)));
                        float newCharAngle = (float)(Math.Atan2(-segments[label].dy, segments[label].dx) * 180 / Math.PI);
                        DrawElement dr = new DrawElement(charList[k], newCharPos, newCharAngle);
                        de [k] = dr;
                    }

                }
                // regs is indexed like de, so box k belongs to character k.
                RECTANGLE[] regs = new RECTANGLE[de.Length];
                // Only a layout that SmoothLabel accepts is tested for overlap; a rejected one
                // goes to the fallbacks in the else branch.
                if (SmoothLabel(de))
                {
                    bool overlapped = false;
                    for (int k = 0; k < de.Length; k++)
                    {
                            // Box of the rotated character, centred on its position.
                            RectF rf= DrawManager.GetLayoutTextBoundingRect(de[k].Position, de[k].Angle, de[k].Character + "", ContentAlignment.MiddleCenter, layoutFont);
                            RECTANGLE r = new RECTANGLE(rf);
                            // The first overlapping character rejects the copy before anything is
                            // reserved; break then ends the check of this copy.
                            if (overlapData.OverlapsAny(r))
                            {
                                overlapped = true;

                                // A lone copy retries at the part's start, then with its end 0.1
                                // before the part's end, and returns that result.
                                if (howMany == 1)
                                {
                                    if (WriteCaption(dm, charList, fontIndex, layoutFont, totalTextWidth, lengthOfPartsBefore,
                                    partLength, characterCenters, segments, points, overlapData, borderOverlapData, drawnLabels))
                                    {
                                        return true;//don't bother with the scan
                                    }

                                    if (WriteCaption(dm, charList, fontIndex,  layoutFont, totalTextWidth, lengthOfPartsBefore + partLength - totalTextWidth - 0.1f,
                                        partLength, characterCenters, segments, points, overlapData, borderOverlapData, drawnLabels))
                                    {
                                        return true;//don't bother with the scan
                                    }
                                    return false;
                                }
                                else
                                {
                                    // The first of several copies retries at the part's start.
                                    if (i == 0)
                                    {
                                        if (WriteCaption(dm, charList, fontIndex,  layoutFont, totalTextWidth, lengthOfPartsBefore,
                                                            partLength, characterCenters, segments, points, overlapData, borderOverlapData, drawnLabels))
                                        {
                                            ret = true;
                                            break;//don't bother with the scan
                                        }
                                        break;
                                    }
                                    // The last copy retries with its end just inside the part's
                                    // end.
                                    if (i == howMany - 1)
                                    {
                                        if (WriteCaption(dm, charList, fontIndex, layoutFont, totalTextWidth, lengthOfPartsBefore + partLength - totalTextWidth - 0.1f,
                                            partLength, characterCenters, segments, points, overlapData, borderOverlapData, drawnLabels))
                                        {
                                            ret = true;
                                            break;//don't bother with the scan
                                        }
                                        break;
                                    }


                                    // A middle copy retries 0.4 of the minimum distance before,
                                    // then after, its centred slot.
                                    if (WriteCaption(dm, charList, fontIndex, layoutFont, totalTextWidth, lengthOfPartsBefore + rest + i * (totalTextWidth + _minimumLabelDistance) - _minimumLabelDistance * 0.4f,
                                        partLength, characterCenters, segments, points, overlapData, borderOverlapData, drawnLabels))
                                    {
                                        ret = true;
                                        break;//don't bother with the scan
                                    }
                                    if (WriteCaption(dm, charList, fontIndex, layoutFont, totalTextWidth, lengthOfPartsBefore + rest + i * (totalTextWidth + _minimumLabelDistance) + _minimumLabelDistance * 0.4f,
                                        partLength, characterCenters, segments, points, overlapData, borderOverlapData, drawnLabels))
                                    {
                                        ret = true;
                                        break;//don't bother with the scan
                                    }
                                    break;
                                }
                            }
                            regs[k] = r;
                    }
                    if (!overlapped)
                    {
                        // dif is 1: the caption's first and last characters are padding. They give
                        // the start and end points but reserve no space and are left out of the
                        // label's characters.
                        int dif = " ".Length;
                        PointF edgePoint = de[dif - 1].Position;
                        Point startPoint = PointFToPoint(edgePoint);
                        edgePoint = de[de.Length - dif].Position;
                        Point endPoint = PointFToPoint(edgePoint);
                        // A caption of n characters gives n - 2 inner points, so it must hold at
                        // least two characters.
                        Point[] smallPoints = new Point[de.Length - 2 * dif];
                        float[] smallRotations = new float[de.Length - 2 * dif];
                        for (int k = dif; k < de.Length - dif; k++)
                        {
                            smallPoints[k - dif] = PointFToPoint(de[k].Position);
                            smallRotations[k - dif] = de[k].Angle;
                            // Reserves each inner box in both indexes, so later overlap tests here
                            // treat the space as taken.
                            overlapData.Add(regs[k], true);
                            borderOverlapData.Add(regs[k], true);

                        }
                        ret = true;

                        // Copies only the inner characters, without the padding at both ends.
                        char[] chList = new char[charList.Length - 2 * dif];
                        Array.Copy(charList, dif, chList, 0, chList.Length);

                        drawnLabels.Add(new MapLayerOverlapData.FreeLabel(chList, fontIndex, startPoint, endPoint, smallPoints, smallRotations));
                    }
                }
                else
                {
                    // Rejected by SmoothLabel: same fallbacks as for an overlap. A lone copy whose
                    // fallbacks fail leaves the loop and returns false.
                    if (howMany == 1)
                    {
                        if (WriteCaption(dm, charList, fontIndex, layoutFont, totalTextWidth, lengthOfPartsBefore,
                        partLength, characterCenters, segments, points, overlapData, borderOverlapData, drawnLabels))
                        {
                            return true;//don't bother with the scan
                        }

                        if (WriteCaption(dm, charList, fontIndex, layoutFont, totalTextWidth, lengthOfPartsBefore + partLength - totalTextWidth - 0.1f,
                                                        partLength, characterCenters, segments, points, overlapData, borderOverlapData, drawnLabels))
                        {
                            return true;//don't bother with the scan
                        }
                    }
                    else
                    {
                        // For several copies, continue moves to the next copy in every case; ret
                        // only records success.
                        if (i == 0)
                        {
                            if (WriteCaption(dm, charList, fontIndex, layoutFont, totalTextWidth, lengthOfPartsBefore,
                                                partLength, characterCenters, segments, points, overlapData, borderOverlapData, drawnLabels))
                            {
                                ret = true;
                                continue;//don't bother with the scan
                            }
                            continue;
                        }
                        if (i == howMany - 1)
                        {
                            if (WriteCaption(dm, charList, fontIndex, layoutFont, totalTextWidth, lengthOfPartsBefore + partLength - totalTextWidth - 0.1f,
                                partLength, characterCenters, segments, points, overlapData, borderOverlapData, drawnLabels))
                            {
                                ret = true;
                                continue;//don't bother with the scan
                            }
                            continue;
                        }


                        // Middle copy: 0.4 of the minimum distance before its slot first, then
                        // after it.
                        if (WriteCaption(dm, charList, fontIndex, layoutFont, totalTextWidth, lengthOfPartsBefore + rest + i * (totalTextWidth + _minimumLabelDistance) - _minimumLabelDistance * 0.4f,
                            partLength, characterCenters, segments, points, overlapData, borderOverlapData, drawnLabels))
                        {
                            ret = true;
                            continue;//don't bother with the scan
                        }
                        if (WriteCaption(dm, charList, fontIndex, layoutFont, totalTextWidth, lengthOfPartsBefore + rest + i * (totalTextWidth + _minimumLabelDistance) + _minimumLabelDistance * 0.4f,
                            partLength, characterCenters, segments, points, overlapData, borderOverlapData, drawnLabels))
                        {
                            ret = true;
                            continue;//don't bother with the scan
                        }
                        continue;
                    }
                }
            }
            // True if any copy or fallback was kept.
            return ret;
        }

        /// <summary>
        /// Places a multi-line label once, starting exactly lengthOfPartsBefore along the path,
        /// using the same segment walk and mirroring as the centred methods. Returns false before
        /// anything is reserved or recorded if SmoothLabel rejects the layout or any character box
        /// overlaps overlapData. Otherwise it reserves the inner boxes in both indexes, appends one
        /// FreeLabel per line with font index fontIndex + line, and returns true.
        /// </summary>
        private bool WriteCaptions(DrawManager dm, char[][] charList, int fontIndex, FontDescription[] layoutFonts, float totalTextWidth, double lengthOfPartsBefore, double partLength, float[][] characterCenters,
            PathSegmentDescription[] segments, PointF[] points, Generic2DIndex<bool> overlapData, Generic2DIndex<bool> borderOverlapData, List<MapLayerOverlapData.FreeLabel> drawnLabels)
        {
            // Callers pass the absolute start here, such as the part's start, an end-aligned
            // offset or a shifted slot.
            double labelStart = lengthOfPartsBefore;

            double walked = 0.0;
            int segmentIndex = -1;
            // walked is the path distance at the start of segment segmentIndex + 1; the loop stops
            // on the segment holding labelStart, which must lie within the path.
            while (walked + segments[segmentIndex + 1].Length < labelStart)
            {
                segmentIndex++;
                walked += segments[segmentIndex].Length;
            }
            VectorF direction = new VectorF((float)segments[segmentIndex + 1].dx, (float)segments[segmentIndex + 1].dy);
            direction = new VectorF(direction.x / EuklidNorm(direction), direction.y / EuklidNorm(direction));
            // First point of the label, labelStart - walked along that segment's normalised
            // direction from its start vertex.
            PointF firstPoint = new PointF((float)(points[segmentIndex + 1].X + direction.x * (labelStart - walked)), (float)(points[segmentIndex + 1].Y + direction.y * (labelStart - walked)));

            // Continues from the start segment to the segment holding the label's end.
            while (walked + segments[segmentIndex + 1].Length < labelStart + totalTextWidth)
            {
                segmentIndex++;
                walked += segments[segmentIndex].Length;
            }
            direction = new VectorF((float)segments[segmentIndex + 1].dx, (float)segments[segmentIndex + 1].dy);
            direction = new VectorF(direction.x / EuklidNorm(direction), direction.y / EuklidNorm(direction));
            PointF lastPoint = new PointF((float)(points[segmentIndex + 1].X + direction.x * (labelStart + totalTextWidth - walked)), (float)(points[segmentIndex + 1].Y + direction.y * (labelStart + totalTextWidth - walked)));

            DrawElement[][] elements = new DrawElement[charList.Length][];
            for (int line = 0; line < charList.Length; line++)
            {
                elements[line] = new DrawElement[charList[line].Length];
            }
            // firstPoint and lastPoint only choose the layout direction below.
            Angle(firstPoint, lastPoint);

            // Leftward label: characters are measured back from the label's end and turned half a
            // turn.
            if (firstPoint.X > lastPoint.X)
            {
                double pathPosition = 0.0;
                segmentIndex = 0;
                for (int line = charList.Length - 1; line >= 0; line--)
                {
                    // Each line's walk restarts at the first segment because its positions are
                    // measured from labelStart again.
                    segmentIndex = 0;
                    pathPosition = 0.0;
                    for (int c = charList[line].Length - 1; c >= 0; c--)
                    {
                        // Example: width 30 and centre 4 place the character 26 past labelStart;
                        // running c downward keeps the positions growing when centres increase.
                        double charPosition = labelStart + totalTextWidth - characterCenters[line][c];
                        // The walk overshoots to the first segment reaching charPosition, allowing
                        // EPSILON, then steps back once, leaving segmentIndex on the holding
                        // segment and pathPosition at its start.
                        if (pathPosition < charPosition)
                        {
                            while (pathPosition < charPosition - EPSILON)
                            {
                                pathPosition += segments[segmentIndex].Length;
                                segmentIndex++;
                            }
                            segmentIndex--;
                            pathPosition -= segments[segmentIndex].Length;
                        }
                        direction = new VectorF((float)segments[segmentIndex].dx, (float)segments[segmentIndex].dy);
                        direction = new VectorF(direction.x / EuklidNorm(direction), direction.y / EuklidNorm(direction));
                        PointF charPoint = new PointF(
                            (float)(points[segmentIndex].X + direction.x * (charPosition - pathPosition)),
                            (float)(points[segmentIndex].Y + direction.y * (charPosition - pathPosition)));
                        // Segment angle in degrees, with dy negated for the downward screen y
                        // axis.
                        float charAngle = (float)(Math.Atan2(-segments[segmentIndex].dy, segments[segmentIndex].dx) * 180 / Math.PI);
                        // Half-turn flip within -180 to 180; for example -135 becomes 45.
                        if (charAngle < 0)
                        {
                            charAngle += 180;
                        }
                        else
                        {
                            charAngle -= 180;
                        }
                        elements[line][c] = new DrawElement(charList[line][c], charPoint, charAngle);
                    }
                }
            }
            else
            {
                // Rightward label: characters follow characterCenters from labelStart in normal
                // order, at their segment's own angle.
                segmentIndex = 0;
                double pathPosition = 0.0;
                for (int line = 0; line < charList.Length; line++)
                {
                    segmentIndex = 0;
                    pathPosition = 0.0;
                    for (int c = 0; c < charList[line].Length; c++)
                    {
                        // Positions grow with c, so the walk only moves forward.
                        double charPosition = labelStart + characterCenters[line][c];
                        if (pathPosition < charPosition)
                        {
                            while (pathPosition < charPosition - EPSILON)
                            {
                                pathPosition += segments[segmentIndex].Length;
                                segmentIndex++;
                            }
                            segmentIndex--;
                            pathPosition -= segments[segmentIndex].Length;
                        }
                        direction = new VectorF((float)segments[segmentIndex].dx, (float)segments[segmentIndex].dy);
                        direction = new VectorF(direction.x / EuklidNorm(direction), direction.y / EuklidNorm(direction));
                        PointF charPoint = new PointF(
                            (float)(points[segmentIndex].X + direction.x * (charPosition - pathPosition)),
                            (float)(points[segmentIndex].Y + direction.y * (charPosition - pathPosition)));
                        float charAngle = (float)(Math.Atan2(-segments[segmentIndex].dy, segments[segmentIndex].dx) * 180 / Math.PI);
                        elements[line][c] = new DrawElement(charList[line][c], charPoint, charAngle);
                    }
                }
            }

            // Counts every character so bounds holds one box per character in line order.
            int elementCount = 0;
            for (int line = 0; line < elements.Length; line++)
            {
                elementCount += elements[line].Length;
            }
            RECTANGLE[] bounds = new RECTANGLE[elementCount];
            // If SmoothLabel rejects the layout, the attempt ends before any box is checked or
            // reserved.
            if (!SmoothLabel(elements))
                return false;

            int boundIndex = 0;
            for (int line = 0; line < elements.Length; line++)
            {
                for (int c = 0; c < elements[line].Length; c++)
                {
                    // Box of one rotated character, centred on its position, in the font of its
                    // line.
                    RectF charRect = DrawManager.GetLayoutTextBoundingRect(elements[line][c].Position, elements[line][c].Angle, elements[line][c].Character + "", ContentAlignment.MiddleCenter, layoutFonts[line]);
                    RECTANGLE charBounds = new RECTANGLE(charRect);
                    // The first overlap ends the attempt. Nothing has been reserved yet, so the
                    // caller can try another offset against the same state.
                    if (overlapData.OverlapsAny(charBounds))
                        return false;
                    bounds[boundIndex] = charBounds;
                    boundIndex++;
                }
            }

            // dif is 1: one padding character at each end of every line.
            int dif = " ".Length;
            int addIndex = 0;
            for (int line = 0; line < elements.Length; line++)
            {
                // The padding character at each end of a line reserves no space. addIndex skips
                // the padding boxes, so it stays in step with the order used when the bounds were
                // filled.
                addIndex += dif;
                for (int c = dif; c < elements[line].Length - dif; c++)
                {
                    // Each inner box goes into both indexes, so later overlap tests against
                    // overlapData treat it as taken.
                    overlapData.Add(bounds[addIndex], true);
                    borderOverlapData.Add(bounds[addIndex], true);
                    addIndex++;
                }
                addIndex += dif;
            }
            // One FreeLabel per line, holding only the inner characters and their rounded
            // positions and rotations; every line needs at least the two padding characters.
            for (int line = 0; line < charList.Length; line++)
            {
                char[] chList = new char[charList[line].Length - 2 * dif];
                Array.Copy(charList[line], dif, chList, 0, chList.Length);
                Point[] smallPoints = new Point[elements[line].Length - 2 * dif];
                float[] smallRotations = new float[elements[line].Length - 2 * dif];
                for (int c = dif; c < elements[line].Length - dif; c++)
                {
                    smallPoints[c - dif] = PointFToPoint(elements[line][c].Position);
                    smallRotations[c - dif] = elements[line][c].Angle;
                }
                // The padding characters' positions become the line's start and end points.
                Point startPoint = PointFToPoint(elements[line][dif - 1].Position);
                Point endPoint = PointFToPoint(elements[line][elements[line].Length - dif].Position);
                drawnLabels.Add(new MapLayerOverlapData.FreeLabel(chList, fontIndex + line, startPoint, endPoint, smallPoints, smallRotations));
            }
            // Reached only after every character passed and all inner boxes were reserved.
            return true;
        }
		

        #endregion
    }
}
