using System;
using System.Collections.Generic;
using System.Drawing;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Projections;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Filters;
using System.Linq;

namespace SymeLor.GeoMarketing.Backend.Renderers
{
    public partial class LabelRenderer : IBackendRenderer
    {
        #region Street label helper functions
        /// <summary>
        /// Try to draw a free-formed street label along the given polyline.
        /// </summary>
        /// <param name="drawManager">drawManager</param>
        /// <param name="labelData">labelData</param>
        /// <param name="crossings">Dictionary of crossings as keys and bool (for meaning occupied or not) as values. </param>
        /// <param name="overlapData">Overlap data</param>
        /// <param name="forced">Whether or not the label should be forced.</param>
        /// <param name="result">List of recorded commands</param>
        private bool CreateFreeLabel(DrawManager drawManager, StreetLabelData labelData, Dictionary<Point, bool> crossings, Generic2DIndex<bool> overlapData, bool forced, List<MapLayerOverlapData.FreeLabel> result, FontDescription[][] layoutFonts, int fontIndex, string[] streetNameList, Point[] coords)
        {
            // A polyline needs at least one segment; with fewer points no segment lengths or
            // positions exist.
            if (coords == null || coords.Length < 2)
                return false;

            #region determine meaningful segments
            // indices in the coords array of points having crossings (the crossings list is sorted by definition)
            List<int> crossingPointIndices = new List<int>();
            // Points are compared by exact coordinates, so a crossing only counts if it falls
            // exactly on a vertex.
            for (int i = 0; i < coords.Length; i++)
                if (crossings.ContainsKey(coords[i]))
                    crossingPointIndices.Add(i);
            // The first and last vertex always act as boundaries so every stretch between
            // boundaries is closed at both ends.
            if (crossingPointIndices.Count == 0 || crossingPointIndices[0] != 0)
                crossingPointIndices.Insert(0, 0);
            // Without this end boundary, the length of the last stretch would never be recorded.
            if (crossingPointIndices[crossingPointIndices.Count - 1] != coords.Length - 1)
                crossingPointIndices.Add(coords.Length - 1);

            // indices in the coords of the points where the polyline bends sharply
            List<int> available = new List<int>();

            // temporary: description of the segments between points of the polyline
            PathSegmentDescription[] segments = new PathSegmentDescription[coords.Length - 1];
            // angle of last segment
            double last = 0;
            for (int i = 0; i < coords.Length - 1; i++)
            {
                // dx and dy are the vector of segment i from coords[i] to coords[i+1]; a repeated
                // point gives length 0.
                segments[i].dx = coords[i + 1].X - coords[i].X;
                segments[i].dy = coords[i + 1].Y - coords[i].Y;
                segments[i].Length = Math.Sqrt(segments[i].dx * segments[i].dx + segments[i].dy * segments[i].dy);
                double cur = Math.Atan2(segments[i].dy, segments[i].dx);
                // A bend is any turn of more than pi/6 (30 degrees) between consecutive segments;
                // the last two tests let a turn that wraps across -pi/pi count as straight, e.g. 179
                // degrees to -179 degrees differs by about 2pi, not 358 degrees.
                if (i > 0 && Math.Abs(cur - last) > 0.5235987755982988 && Math.Abs(cur - last - 2 * Math.PI) > 0.5235987755982988 && Math.Abs(cur - last + 2 * Math.PI) > 0.5235987755982988) // 0.5235987755982988 = one-half of 60 degrees
                {
                    // The segment index after the bend becomes an extra boundary, so no single
                    // label stretch spans a sharp bend.
                    available.Add(i);
                    if (!crossingPointIndices.Contains(i))
                        crossingPointIndices.Add(i);
                }
                // Angle comparison is only against the directly preceding segment, so a gentle
                // curve made of many small turns is never split.
                last = cur;
            }
            // sort all segment-boundary indices, e.g
            crossingPointIndices.Sort();
            #endregion

            #region precompute some values
            // the cumulated lengths of all segments. cumulatedLengths[n] stores the sum of the lengths of all segment up to (including) n.
            double[] cumulatedLengths = new double[segments.Length];

            // the lengths of all segments that might carry a label
            double[] mayCarryLabels = new double[crossingPointIndices.Count - 1];

            // nextLength collects segment lengths until the next boundary is reached, then is
            // stored and reset.
            double nextLength = 0;
            int currentBound = 0;
            for (int i = 0; i < coords.Length - 1; i++)
            {
                // if i is 0 the segment is at the begining of the line, so its "predecessor" has the length 0
                cumulatedLengths[i] = (i == 0) ? segments[i].Length : cumulatedLengths[i - 1] + segments[i].Length;

                nextLength += segments[i].Length;
                // Bounds are visited in sorted order, so each boundary closes exactly one stretch;
                // mayCarryLabels[k] is the length between boundary k and k+1.
                if (crossingPointIndices[currentBound + 1] == i + 1)
                {
                    mayCarryLabels[currentBound] = nextLength;
                    nextLength = 0;
                    currentBound++;
                }
            }

            // the width of the text in pixels
            float[] labelLengths = new float[streetNameList.Length];
            // Total width is the sum of all name parts plus one gap of the largest font size
            // between neighbouring parts, e.g. parts of 40 and 30 px at size 12 give 40 + 30 + 12
            // = 82.
            float totalTextWidth = 0;
            float fontSize = 0;
            for (int i = 0; i < streetNameList.Length; i++)
            {
                // remove line breaks and read string length
                streetNameList[i] = streetNameList[i].Replace('\n', ' ');
                // Widths are measured after line breaks are replaced, since placement lays each
                // part on one line.
                labelLengths[i] = drawManager.StringWidth(streetNameList[i], layoutFonts[fontIndex][i]);
                fontSize = Math.Max(layoutFonts[fontIndex][i].Size, fontSize);
                totalTextWidth += labelLengths[i];
            }
            // using fontSize as space-character between label parts
            totalTextWidth += fontSize * (streetNameList.Length - 1);

            // cumulatedFreeSpaces[k] is the scalar position at the end of stretch k; for stretches
            // 50, 20, 70 it holds 50, 70, 140.
            double[] cumulatedFreeSpaces = new double[mayCarryLabels.Length];
            cumulatedFreeSpaces[0] = mayCarryLabels[0];
            for (int j = 1; j < mayCarryLabels.Length; j++)
                cumulatedFreeSpaces[j] = cumulatedFreeSpaces[j - 1] + mayCarryLabels[j];
            // An unforced label is rejected early when the whole line is shorter than the text.
            if (totalTextWidth > cumulatedFreeSpaces[cumulatedFreeSpaces.Length - 1] && !forced)
                return false;
            #endregion

            // iterate over no-collisions-and-occupies-max-length and visual-angle-violates-threshold
            // fast break criteria: 
            //              1. !("segment is long enough" && "ignore collisions state doesn't force a certain segment")
            // +            2. "infinite priority"
            bool[] ignoreCollisionsStates = forced ? new bool[] { false, true } : new bool[] { false };
            // Forced labels get a second pass that ignores collisions, run only after every
            // collision-free candidate has failed.
            foreach (bool ignoreCollisions in ignoreCollisionsStates)
            {
                var PQ = new PriorityQueue<StreetLabelPlacementPriority, PairOf<double>>(true);
                // Each candidate starts at a stretch boundary and grows to the right until the
                // joined stretches are at least as long as the text.
                for (int left = 0; left < crossingPointIndices.Count - 1; left++)
                {
                    double accumFreespace = mayCarryLabels[left];
                    int right = left + 1;
                    while (accumFreespace < totalTextWidth && right < crossingPointIndices.Count - 1)
                        accumFreespace += mayCarryLabels[right++];
                    // When collisions are ignored, a candidate is queued even if the joined
                    // stretches are too short, which lets text overhang them.
                    if (ignoreCollisions || accumFreespace >= totalTextWidth)
                    {
                        // "start" and "end" are the scalar values(!) on the hypothetic path that begins a the start of the polyline and ends at its end
                        double cutSegmentsStart = (left == 0) ? 0 : cumulatedFreeSpaces[left - 1];
                        double cutSegmentsEnd = cumulatedFreeSpaces[right - 1];
                        // The text is centred on the joined stretches, e.g. stretches from 50 to
                        // 140 with text 60 wide give the interval 65 to 125.
                        double mid = (cutSegmentsStart + cutSegmentsEnd) / 2.0;
                        cutSegmentsStart = mid - totalTextWidth / 2.0;
                        cutSegmentsEnd = mid + totalTextWidth / 2.0;

                        PQ.Enqueue(new StreetLabelPlacementPriority(coords, crossingPointIndices, cumulatedFreeSpaces, available, cutSegmentsStart, cutSegmentsEnd, crossings), new PairOf<double>(cutSegmentsStart, cutSegmentsEnd));
                    }
                }

                // visited segments
                var visited = new Dictionary<int, bool>();

                // Candidates leave the queue in priority order; once the best remaining one
                // overhangs or covers an occupied crossing, all later ones are assumed worse and
                // the pass stops.
                while (PQ.Count > 0)
                {
                    KeyValuePair<StreetLabelPlacementPriority, PairOf<double>> best = PQ.Dequeue();

                    if (!ignoreCollisions && (best.Key.Overhang || best.Key.OccupiedCrossings > 0))
                        break;

                    // Visited keys are integer start positions, so candidates starting within the
                    // same pixel count as one and are tried once.
                    int roundStart = (int)best.Value[0];
                    if (!visited.ContainsKey(roundStart))
                    {
                        visited[roundStart] = true;
                        double roundBestStart = best.Value[0];
                        double roundBestEnd = best.Value[1];
                        // straight labels are always good (currently we don't have any penalty for high visual angles) 
                        KeyValuePair<double, PairOf<double>> highestVAngle = MaxVisualAngle(roundBestStart, roundBestEnd, segments, layoutFonts[fontIndex][0].Size);

                        // A turn of more than 30 degrees within the text span rejects the
                        // candidate in the collision-free pass, and instead tries the spans ending
                        // just before and starting just after the bend.
                        if (highestVAngle.Key > 0.5235987755982988 && !ignoreCollisions)
                        {
                            // if the string is bent too much try two alternatives, directly before and after
                            double start = highestVAngle.Value[0] - 0.1;
                            double end = start - totalTextWidth;
                            if (!visited.ContainsKey((int)end))
                                PQ.Enqueue(new StreetLabelPlacementPriority(coords, crossingPointIndices, cumulatedFreeSpaces, available, end, start, crossings), new PairOf<double>(end, start));

                            start = highestVAngle.Value[1] + 0.1;
                            end = start + totalTextWidth;
                            if (!visited.ContainsKey((int)start))
                                PQ.Enqueue(new StreetLabelPlacementPriority(coords, crossingPointIndices, cumulatedFreeSpaces, available, start, end, crossings), new PairOf<double>(start, end));
                        }
                        else
                        {

                            double fail;
                            double lastFree = 0.0;
                            // Success adds the parts to result, marks the crossings they cover and
                            // records their collision boxes in overlapData.
                            if (PlaceLabel(streetNameList, labelLengths, fontSize, fontIndex, layoutFonts[fontIndex], roundBestStart, roundBestEnd, cumulatedLengths, coords, overlapData, crossings, result, drawManager, ignoreCollisions, out lastFree, out fail))
                            {
                                // cut the part of the streets that is left, label not forced
                                if (roundBestStart - _minimumLabelDistance >= totalTextWidth)
                                {
                                    StreetLabelData.OptionalStreetSegmentGroup leftSegments = new StreetLabelData.OptionalStreetSegmentGroup()
                                    {
                                        Polyline = CutSegment(0, roundBestStart - _minimumLabelDistance, coords, cumulatedLengths),
                                        FontIndex = fontIndex,
                                        Labels = streetNameList
                                    };
                                    // The priority of a kept stretch is its usable length.
                                    labelData.OptionalStreetSegmentGroups.Enqueue((float)(roundBestStart - _minimumLabelDistance), leftSegments);
                                }
                                // Same rule on the right side: line length minus label end minus
                                // minimum distance must hold the full text.
                                if (cumulatedLengths[cumulatedLengths.Length - 1] - roundBestEnd - _minimumLabelDistance >= totalTextWidth)
                                {
                                    StreetLabelData.OptionalStreetSegmentGroup rightSegments = new StreetLabelData.OptionalStreetSegmentGroup()
                                    {
                                        Polyline = CutSegment(roundBestEnd + _minimumLabelDistance, cumulatedLengths[cumulatedLengths.Length - 1], coords, cumulatedLengths),
                                        FontIndex = fontIndex,
                                        Labels = streetNameList
                                    };
                                    labelData.OptionalStreetSegmentGroups.Enqueue((float)(cumulatedLengths[cumulatedLengths.Length - 1] - roundBestEnd - _minimumLabelDistance), rightSegments);
                                }
                                return true;
                            }
                            else
                            {
                                // On a collision, retry with the text ending one font size before
                                // the first blocked position and starting one font size after the
                                // last blocked one.
                                double priorityStart = lastFree - layoutFonts[fontIndex][0].Size;
                                double priorityEnd = priorityStart - totalTextWidth;
                                if (!visited.ContainsKey((int)priorityEnd))
                                    PQ.Enqueue(new StreetLabelPlacementPriority(coords, crossingPointIndices, cumulatedFreeSpaces, available, priorityEnd, priorityStart, crossings), new PairOf<double>(priorityEnd, priorityStart));

                                priorityEnd = fail + layoutFonts[fontIndex][0].Size;
                                priorityStart = priorityEnd + totalTextWidth;
                                if (!visited.ContainsKey((int)priorityEnd))
                                    PQ.Enqueue(new StreetLabelPlacementPriority(coords, crossingPointIndices, cumulatedFreeSpaces, available, priorityEnd, priorityStart, crossings), new PairOf<double>(priorityEnd, priorityStart));
                            }
                        }
                    }
                }
            }

            // Reached when every candidate in every pass is exhausted or stopped.
            return false;
        }

        /// <summary>
        /// Returns the largest turn between any two segments lying within one font size of each
        /// other inside the range, and the range around that turn.
        /// </summary>
        private KeyValuePair<double, PairOf<double>> MaxVisualAngle(double from, double to, PathSegmentDescription[] segDescrs, float fontSize)
        {
            // record angles to avoid recalculating them too often
            Queue<KeyValuePair<double, double>> angles = new Queue<KeyValuePair<double, double>>();

            double accumulatedLength = 0;
            double maxAngle = 0;
            PairOf<double> bestViolatingSegment = new PairOf<double>(from, to);

            for (int i = 0; i < segDescrs.Length; i++)
            {
                double newLength = accumulatedLength + segDescrs[i].Length;
                // Segments that start at or after the end of the range cannot affect the text.
                if (accumulatedLength >= to)
                    break;

                if (newLength >= from)
                {
                    // pop all elements whose end is before the current start ...
                    while (angles.Count > 0 && angles.Peek().Key <= accumulatedLength)
                        angles.Dequeue();

                    double remember = Math.Atan2(segDescrs[i].dy, segDescrs[i].dx);
                    foreach (KeyValuePair<double, double> recorded in angles)
                    {
                        // count max angle from here on...
                        double currentAngle = Math.Abs(recorded.Value - remember);
                        // ...pay attention to sign and 2PI periodicity
                        currentAngle = Math.Min(currentAngle, recorded.Value + 2 * Math.PI - remember);
                        // The three candidates give the smallest angle between two directions,
                        // e.g. 170 and -170 degrees differ by 20 degrees, not 340.
                        currentAngle = Math.Min(currentAngle, remember + 2 * Math.PI - recorded.Value);
                        if (currentAngle > maxAngle)
                        {
                            maxAngle = currentAngle;
                            // The reported range runs from one font size before the earlier
                            // segment end to the start of the current segment.
                            bestViolatingSegment = new PairOf<double>(recorded.Key - fontSize, accumulatedLength);
                        }
                    }

                    // append to locally stored angles
                    angles.Enqueue(new KeyValuePair<double, double>(newLength + fontSize, remember));
                }

                accumulatedLength = newLength;
            }

            return new KeyValuePair<double, PairOf<double>>(maxAngle, bestViolatingSegment);
        }

        /// <summary>
        /// Try to place a label on a given position of the line
        /// </summary>
        /// <param name="labels">The labels in order</param>
        /// <param name="textLengths">The lengths of the labels in the given order</param>  
        /// <param name="maxFontSize">The maximum font size for checking displacement</param>  
        /// <param name="fontIndex">Index of the font variant</param>  
        /// <param name="layoutFonts">The fonts of the labels</param>  
        /// <param name="from">The start coordinate in scalar form on the polyline</param>  
        /// <param name="to">The end coordinate in scalar form on the polyline</param>  
        /// <param name="cumulatedLengths">Lengths of the segments of the line in scalar form cumulatively</param>  
        /// <param name="coords">Points given by the query instance</param>  
        /// <param name="overlapData">The overlap Data for collision</param>  
        /// <param name="crossings">The array of potential crossings</param>  
        /// <param name="freeLabels">List of free labels</param>  
        /// <param name="drawManager">The draw manager instance</param>  
        /// <param name="ignoreCollisions">Whether it can place collided</param> 
        /// <param name="lastFree">For suggesting next position</param> 
        /// <param name="firstFree">For suggesting next position</param> 
        /// <returns> Whether or not the placing was successful </returns>
        private bool PlaceLabel(string[] labels, float[] textLengths, float maxFontSize, int fontIndex, FontDescription[] layoutFonts, double from, double to, double[] cumulatedLengths, Point[] coords, Generic2DIndex<bool> overlapData, Dictionary<Point, bool> crossings, List<MapLayerOverlapData.FreeLabel> freeLabels, DrawManager drawManager, bool ignoreCollisions, out double lastFree, out double firstFree)
        {
            // Infinite defaults are returned when no box collides.
            lastFree = double.PositiveInfinity;
            firstFree = double.NegativeInfinity;
            // Boxes are tested before anything is recorded, so a failed placement leaves result,
            // crossings and overlapData unchanged.
            List<KeyValuePair<double, RECTANGLE>> collisionRects = CreateCollisionRects(coords, cumulatedLengths, from, to, maxFontSize);

            if (!ignoreCollisions)
            {
                bool collidesFree = true;
                foreach (KeyValuePair<double, RECTANGLE> rect in collisionRects)
                {
                    if (overlapData.OverlapsAny(rect.Value))
                    {
                        collidesFree = false;
                        // lastFree and firstFree are the earliest and latest colliding positions,
                        // each shifted by half a pixel.
                        lastFree = Math.Min(lastFree, rect.Key - 0.5);
                        firstFree = Math.Max(firstFree, rect.Key + 0.5);
                    }
                }
                if (!collidesFree)
                    return false;
            }

            double dist = from;
            {
                for (int i = 0; i < labels.Length; i++)
                {
                    // create name tag
                    // cut polyline
                    Point[] cut = CutSegment(dist, dist + textLengths[i], coords, cumulatedLengths);
                    if (cut.Length > 1)
                    {
                        // Each part is stored left to right so its text reads upright.
                        if (cut[0].X > cut[cut.Length - 1].X)
                            Array.Reverse(cut);

                        freeLabels.Add(new MapLayerOverlapData.FreeLabel(labels[i], fontIndex * layoutFonts.Length + i, cut));
                    }
                    // Parts are separated by the same gap used in the total width, the largest
                    // font size.
                    dist += textLengths[i] + maxFontSize;
                    // mark crossings
                    foreach (Point cp in cut)
                    {
                        // Only crossings that appear as vertices of the cut polyline are marked as
                        // occupied.
                        if (crossings.ContainsKey(cp))
                            crossings[cp] = true;
                    }
                }

                // take collision data
                foreach(var c in collisionRects)
                     overlapData.Add(c.Value, true);
                return true;
            }
        }

        /// <summary>
        /// Cut the part between the two given scalar points and offers the clipped polyline
        /// </summary>
        /// <param name="from">The scalar start point</param>
        /// <param name="to">The scalar end point</param>
        /// <param name="coords">Points given by the query instance</param>  
        /// <param name="cumulatedLengths">Lengths of the segments of the line in scalar form cumulatively</param>  
        /// <returns>Clipped polyline</returns>
        private Point[] CutSegment(double from, double to, Point[] coords, double[] cumulatedLengths)
        {
            // A range fully outside the line yields an empty polyline.
            if (from > cumulatedLengths[cumulatedLengths.Length - 1] || to < 0)
                return new Point[0];

            if (from < 0)
                from = 0;
            if (to > cumulatedLengths[cumulatedLengths.Length - 1])
                to = cumulatedLengths[cumulatedLengths.Length - 1];

            // indexes of points on both ends of the intermedite segments
            int bs = Array.BinarySearch(cumulatedLengths, from);
            int be = Array.BinarySearch(cumulatedLengths, to);
            int startIndex;
            int endIndex;

            // determine index of first intermediate point
            bool startInner;
            if (from <= 0)
            {
                // start point is in the first polyline segment
                startIndex = 0;
                startInner = true;
            }
            else if (bs >= 0)
            {
                // cumulatedLengths[bs] == from
                startIndex = bs+ 1;
                startInner = true;
            }
            else
            {
                // cumulatedLengths[bs-1] < from < cumulatedLengths[bs]
                bs = ~bs;

                startIndex = bs;
                startInner = false;
            }

            // determine index last interemdiate point
            bool endInner;
            if (be >= 0)
            {
                // cumulatedLengths[be] == to
                endIndex = be + 1;
                endInner = true;
            }
            else
            {
                be = ~be;
                if (be == cumulatedLengths.Length)
                {
                    // cumulatedLengths[cumulatedLengths.Length - 1] == to
                    endIndex = coords.Length - 1;
                    endInner = true;
                }
                else
                {
                    // cumulatedLengths[be-1] < to < cumulatedLengths[be]
                    endIndex = be + 1;
                    endInner = false;
                }
            }

            // The full range returns the shared coords array, not a copy.
            if (from <= 0 && be == cumulatedLengths.Length)
                return coords;

            Point[] result = new Point[endIndex - startIndex + 1];
            Array.Copy(coords, startIndex, result, 0, result.Length);

            if (!startInner)
            {
                double before = 0;
                if (startIndex > 0)
                    before = cumulatedLengths[startIndex - 1];
                // from is between "before" and "cumulatedLengths[startIndex]"
                double rest = cumulatedLengths[startIndex];
                // Linear interpolation inside segment startIndex, e.g. segment from 100 to 140 and
                // from = 110 gives 0.25 of the way along.
                double percent = (from - before) / (rest - before);
                result[0] = new Point((int)Math.Round((1 - percent) * coords[startIndex].X + percent * coords[startIndex + 1].X),
                                      (int)Math.Round((1 - percent) * coords[startIndex].Y + percent * coords[startIndex + 1].Y));
            }

            if (!endInner)
            {
                double before = 0;
                if (endIndex > 1)
                    before = cumulatedLengths[endIndex - 2];
                double rest = cumulatedLengths[endIndex - 1];
                // The end point is interpolated inside segment endIndex - 1, between
                // coords[endIndex - 1] and coords[endIndex].
                double percent = (to - before) / (rest - before);
                result[result.Length - 1] = new Point((int)Math.Round((1 - percent) * coords[endIndex - 1].X + percent * coords[endIndex].X),
                                                      (int)Math.Round((1 - percent) * coords[endIndex - 1].Y + percent * coords[endIndex].Y));
            }
            return result;

        }


        /// <summary>
        /// Creates the collision rects in scalar form (List of rectangle and scalar that maintains them) 
        /// </summary>
        /// <returns>List of rectangle </returns>
        private List<KeyValuePair<double, RECTANGLE>> CreateCollisionRects(Point[] coords, double[] cumulatedLengths, double fromPosition, double toPosition, float fontSize)
        {
            //reduce interval by half of fontSize so that it starts and ends within the legal area.
            double from = fromPosition + 0.5 * fontSize;
            double to = toPosition - 0.5 * fontSize;
            // A range shorter than one font size collapses to a single box at its middle.
            if (from > to)
                from = to = (from + to) / 2.0;

            List<KeyValuePair<double, RECTANGLE>> result = new List<KeyValuePair<double, RECTANGLE>>();
            // Boxes are spaced half a font size apart, and each is one font size wide, so
            // neighbours overlap and leave no gap; the last one always sits exactly at the end.
            for (double d = from; d < to; d += 0.5 * fontSize)
                result.Add(new KeyValuePair<double, RECTANGLE>(d, CollisionRect(coords, cumulatedLengths, d, fontSize)));
            result.Add(new KeyValuePair<double, RECTANGLE>(to, CollisionRect(coords, cumulatedLengths, to, fontSize)));

            return result;
        }

        private RECTANGLE CollisionRect(Point[] coords, double[] cumulatedLengths, double position, float fontSize)
        {
            // The position is mapped to the segment that contains it; positions past the end use
            // the last segment.
            int i = Array.BinarySearch(cumulatedLengths, position);
            if (i < 0)
                i = ~i;
            if (i >= cumulatedLengths.Length)
                i = cumulatedLengths.Length - 1;
            double before = i == 0 ? 0 : cumulatedLengths[i - 1];

            double al = (position - before) / (cumulatedLengths[i] - before);

            double x = (1 - al) * coords[i].X + al * coords[i + 1].X;
            double y = (1 - al) * coords[i].Y + al * coords[i + 1].Y;

            // The box is a font-size square centred on the interpolated point, rounded outward;
            // the y arguments come in high-then-low order as RECTANGLE expects here.
            return new RECTANGLE((int)Math.Floor(x - 0.5f * fontSize), (int)Math.Ceiling(y + 0.5f * fontSize), (int)Math.Ceiling(x + 0.5f * fontSize), (int)Math.Floor(y - 0.5f * fontSize));
        }


        /// <summary>
        /// Euclidean norm of a vector
        /// </summary>
        /// <param name="vec">The vector</param>  
        /// <returns>Euclidean norm</returns>
        private float EuklidNorm(VectorF vec)
        {
            return (float)Math.Sqrt(vec.x * vec.x + vec.y * vec.y);
        }


        /// <summary>
        /// Draws a label split into parts character by character along the line, repeated as often
        /// as the stretch allows, and records each character's box.
        /// </summary>
        private void ForceCaptions(DrawManager dm, char[][] charList, int fontIndex, FontDescription[] layoutFonts, float totalTextWidth, double lengthOfPartsBefore, double partLength, float[][] characterCenters, PathSegmentDescription[] segments, PointF[] points, Generic2DIndex<bool> overlapData, Generic2DIndex<bool> borderOverlapData, List<MapLayerOverlapData.FreeLabel> drawnLabels)
        {
            // partLength is the distance that is shorter than the label (in pixels)

            if (partLength < totalTextWidth)
                return;

            int repetition = 1;                                         // number of repetitions
            double free = partLength - totalTextWidth;
            // Each extra copy needs its own text width plus the minimum distance, e.g. length 300,
            // text 80, distance 40: free 220, then 100, so 2 copies.
            while (free >= totalTextWidth + _minimumLabelDistance)
            {
                // note: the last/first repetition should not have a trailing/leading empty space. So if the "last" position of that repetition has to jump back again it will not add a second repetition.
                free -= (totalTextWidth + _minimumLabelDistance);
                repetition++;                                           // increment number of repetitions
            }

            // repeated drawing of the label
            free /= 2;

            for (int rep = 0; rep < repetition; rep++)
            {
                //draws label for each repetition
                double startingPosition = lengthOfPartsBefore + free + rep * (totalTextWidth + _minimumLabelDistance);

                double cumulativeDistance = 0;
                int currentSection = -1;

                // Finds the segment containing the start; currentSection ends one before it.
                while (cumulativeDistance + segments[currentSection + 1].Length < startingPosition)
                {
                    currentSection++;
                    cumulativeDistance += segments[currentSection].Length;
                }
                VectorF dist = new VectorF((float)segments[currentSection + 1].dx, (float)segments[currentSection + 1].dy);
                dist = new VectorF((dist.x / EuklidNorm(dist)), (dist.y / EuklidNorm(dist)));

                PointF pStart = new PointF(
                    (float)(points[currentSection + 1].X + dist.x * (startingPosition - cumulativeDistance)),
                    (float)(points[currentSection + 1].Y + dist.y * (startingPosition - cumulativeDistance)));

                while (cumulativeDistance + segments[currentSection + 1].Length < startingPosition + totalTextWidth)
                {
                    currentSection++;
                    cumulativeDistance += segments[currentSection].Length;
                }
                dist = new VectorF((float)segments[currentSection + 1].dx, (float)segments[currentSection + 1].dy);
                dist = new VectorF((dist.x / EuklidNorm(dist)), (dist.y / EuklidNorm(dist)));

                PointF pEnd = new PointF(
                    (float)(points[currentSection + 1].X + dist.x * (startingPosition + totalTextWidth - cumulativeDistance)),
                    (float)(points[currentSection + 1].Y + dist.y * (startingPosition + totalTextWidth - cumulativeDistance)));

                // determine offsets and line angle for each character
                DrawElement[][] drawElements = new DrawElement[charList.Length][];
                for (int j = 0; j < charList.Length; j++)
                    drawElements[j] = new DrawElement[charList[j].Length];

                // Text is flipped when the line runs right to left, so characters are placed from
                // the end and turned by 180 degrees to stay upright.
                double angle = Angle(pStart, pEnd);

                if (pStart.X > pEnd.X)
                {
                    //flip label in this case
                    double before = 0;
                    currentSection = 0;
                    for (int i = charList.Length - 1; i >= 0; i--)
                    {
                        before = 0;
                        currentSection = 0;
                        for (int charIndex = charList[i].Length - 1; charIndex >= 0; charIndex--)
                        {
                            double partTextPos = startingPosition + totalTextWidth - characterCenters[i][charIndex];

                            // vector before >= partTextPos > startingPosition + totalTextWidth - characterCenters[i+1][0] : partTextPos is the dist before the end of segment

                            if (before < partTextPos)
                            {
                                // partTextPos < before + segments[currentSection].Length = before of the next segment
                                while (before < partTextPos - EPSILON)
                                {
                                    before += segments[currentSection].Length;
                                    currentSection++;
                                }
                                currentSection--;
                                before -= segments[currentSection].Length;
                            }
                            dist = new VectorF((float)segments[currentSection].dx, (float)segments[currentSection].dy);
                            dist = new VectorF((dist.x / EuklidNorm(dist)), (dist.y / EuklidNorm(dist)));

                            PointF point = new PointF(
                                (float)(points[currentSection].X + dist.x * (partTextPos - before)),
                                (float)(points[currentSection].Y + dist.y * (partTextPos - before)));

                            // Screen y grows downward, so dy is negated to get a conventional
                            // angle in degrees.
                            float partAngle = (float)(Math.Atan2(-segments[currentSection].dy, segments[currentSection].dx) * 180 / Math.PI);

                            if (partAngle < 0) partAngle += 180;
                            else partAngle -= 180;

                            DrawElement newElement = new DrawElement(charList[i][charIndex], point, partAngle);
                            drawElements[i][charIndex] = newElement;
                        }
                    }
                }
                else
                {
                    //dont flip
                    currentSection = 0;
                    double before = 0;
                    for (int i = 0; i < charList.Length; i++)
                    {
                        before = 0;
                        currentSection = 0;
                        for (int charIndex = 0; charIndex < charList[i].Length; charIndex++)
                        {
                            double partTextPos = startingPosition + characterCenters[i][charIndex];

                            // all elementes before "currentSection" are assumed to be smaller than "before"
                            // "before<=currentSection" may be violated
                            if (before < partTextPos)
                            {
                                while (before < partTextPos - EPSILON)
                                {
                                    before += segments[currentSection].Length;
                                    currentSection++;
                                }
                                currentSection--;
                                before -= segments[currentSection].Length;

                            }
                            dist = new VectorF((float)segments[currentSection].dx, (float)segments[currentSection].dy);
                            dist = new VectorF((dist.x / EuklidNorm(dist)), (dist.y / EuklidNorm(dist)));

                            PointF point = new PointF(
                                (float)(points[currentSection].X + dist.x * (partTextPos - before)),
                                (float)(points[currentSection].Y + dist.y * (partTextPos - before)));

                            float partAngle = (float)(Math.Atan2(-segments[currentSection].dy, segments[currentSection].dx) * 180 / Math.PI);

                            DrawElement newElement = new DrawElement(charList[i][charIndex], point, partAngle);
                            drawElements[i][charIndex] = newElement;
                        }
                    }
                }

                int characterCount = 0;
                for (int i = 0; i < drawElements.Length; i++)
                    characterCount += drawElements[i].Length;
                RECTANGLE[] collisionRects = new RECTANGLE[characterCount];

                // Smoothing runs before boxes are built, so boxes match the drawn positions.
                SmoothLabel(drawElements);

                // create collisionRects
                int ind = 0;
                for (int i = 0; i < drawElements.Length; i++)
                {
                    for (int charIndex = 0; charIndex < drawElements[i].Length; charIndex++)
                    {
                        RectF collRect = DrawManager.GetLayoutTextBoundingRect(drawElements[i][charIndex].Position, drawElements[i][charIndex].Angle, drawElements[i][charIndex].Character.ToString(), ContentAlignment.MiddleCenter, layoutFonts[i]);
                        collisionRects[ind] = new RECTANGLE(collRect);
                        ind++;
                    }
                }

                // keep one leading and one trailing space at the repetitions border.
                int spaceLength = " ".Length;
                ind = 0;
                for (int i = 0; i < charList.Length; ++i)
                {
                    // Each part must hold at least two characters, or these lengths become
                    // negative.
                    char[] tmpChars = new char[charList[i].Length - 2 * spaceLength];
                    Array.Copy(charList[i], spaceLength, tmpChars, 0, tmpChars.Length);
                    Point[] tmpPoints = new Point[drawElements[i].Length - 2 * spaceLength];
                    float[] tmpAngles = new float[drawElements[i].Length - 2 * spaceLength];
                    ind += spaceLength;
                    for (int j = spaceLength; j < drawElements[i].Length - spaceLength; ++j)
                    {
                        tmpPoints[j - spaceLength] = PointFToPoint(drawElements[i][j].Position);
                        tmpAngles[j - spaceLength] = drawElements[i][j].Angle;
                        overlapData.Add(collisionRects[ind], true);
                        borderOverlapData.Add(collisionRects[ind], true);
                        ind++;
                    }
                    ind += spaceLength;

                    // The visible ends are taken at the padding characters, so they lie just
                    // outside the stored text.
                    PointF pBegin = drawElements[i][spaceLength - 1].Position;
                    Point visibleBegin = PointFToPoint(pBegin);
                    pBegin = drawElements[i][drawElements[i].Length - spaceLength].Position;
                    Point visibleEnd = PointFToPoint(pBegin);

                    // Font index here is fontIndex + i, not the fontIndex * layoutFonts.Length + i
                    // used by PlaceLabel.
                    drawnLabels.Add(new MapLayerOverlapData.FreeLabel(tmpChars, fontIndex + i, visibleBegin, visibleEnd, tmpPoints, tmpAngles));
                }
            }
        }

        /// <summary>
        /// Single-font version of ForceCaptions with the same repetition, flipping and padding
        /// rules.
        /// </summary>
        private void ForceCaption(DrawManager dm, char[] charList, int fontIndex, FontDescription layoutFont, float totalTextWidth, double lengthOfPartsBefore, double partLength, float[] characterCenters, PathSegmentDescription[] segments, PointF[] points, Generic2DIndex<bool> overlapData, Generic2DIndex<bool> borderOverlapData, List<MapLayerOverlapData.FreeLabel> drawnLabels)
        {
            // partLength is the distance that is shorter than the label (in pixels)
            if (partLength < totalTextWidth)
                return;

            int repetition = 1;                                         // number of repetitions
            double free = partLength - totalTextWidth;
            while (free >= totalTextWidth + _minimumLabelDistance)
            {
                // note: the last/first repetition should not have a trailing/leading empty space. So if the "last" position of that repetition has to jump back again it will not add a second repetition.
                free -= (totalTextWidth + _minimumLabelDistance);
                repetition++;                                           // increment number of repetitions
            }

            // repeated drawing of the label
            free /= 2;

            for (int rep = 0; rep < repetition; rep++)
            {
                //draws label for each repetition
                double startingPosition = lengthOfPartsBefore + free + rep * (totalTextWidth + _minimumLabelDistance);

                double cumulativeDistance = 0;
                int currentSection = -1;

                // Finds the segment containing the start; currentSection ends one before it.
                while (cumulativeDistance + segments[currentSection + 1].Length < startingPosition)
                {
                    currentSection++;
                    cumulativeDistance += segments[currentSection].Length;
                }
                VectorF dist = new VectorF((float)segments[currentSection + 1].dx, (float)segments[currentSection + 1].dy);
                dist = new VectorF((dist.x / EuklidNorm(dist)), (dist.y / EuklidNorm(dist)));

                PointF pStart = new PointF(
                    (float)(points[currentSection + 1].X + dist.x * (startingPosition - cumulativeDistance)),
                    (float)(points[currentSection + 1].Y + dist.y * (startingPosition - cumulativeDistance)));

                while (cumulativeDistance + segments[currentSection + 1].Length < startingPosition + totalTextWidth)
                {
                    currentSection++;
                    cumulativeDistance += segments[currentSection].Length;
                }
                dist = new VectorF((float)segments[currentSection + 1].dx, (float)segments[currentSection + 1].dy);
                dist = new VectorF((dist.x / EuklidNorm(dist)), (dist.y / EuklidNorm(dist)));

                PointF pEnd = new PointF(
                    (float)(points[currentSection + 1].X + dist.x * (startingPosition + totalTextWidth - cumulativeDistance)),
                    (float)(points[currentSection + 1].Y + dist.y * (startingPosition + totalTextWidth - cumulativeDistance)));

                // determine offsets and line angle for each character
                DrawElement[] drawElements = new DrawElement[charList.Length];

                // determine visible start and and end
                double angle = Angle(pStart, pEnd);

                // Text is flipped when the line runs right to left, so characters are placed from
                // the end and turned by 180 degrees.
                if (pStart.X > pEnd.X)
                {
                    //flip label in this case
                    double before = 0;
                    currentSection = 0;
                    for (int i = charList.Length - 1; i >= 0; i--)
                    {
                        double partTextPos = startingPosition + totalTextWidth - characterCenters[i];

                        // vector before >= partTextPos > startingPosition + totalTextWidth - characterCenters[i+1][0] : partTextPos is the dist before the end of segment

                        if (before < partTextPos)
                        {
                            // partTextPos < before + segments[currentSection].Length = before of the next segment
                            while (before < partTextPos - EPSILON)
                            {
                                before += segments[currentSection].Length;
                                currentSection++;
                            }
                            currentSection--;
                            before -= segments[currentSection].Length;
                        }
                        dist = new VectorF((float)segments[currentSection].dx, (float)segments[currentSection].dy);
                        dist = new VectorF((dist.x / EuklidNorm(dist)), (dist.y / EuklidNorm(dist)));

                        PointF point = new PointF(
                            (float)(points[currentSection].X + dist.x * (partTextPos - before)),
                            (float)(points[currentSection].Y + dist.y * (partTextPos - before)));

                        float partAngle = (float)(Math.Atan2(-segments[currentSection].dy, segments[currentSection].dx) * 180 / Math.PI);

                        if (partAngle < 0) partAngle += 180;
                        else partAngle -= 180;

                        DrawElement newElement = new DrawElement(charList[i], point, partAngle);
                        drawElements[i] = newElement;
                    }
                }
                else
                {
                    //dont flip
                    double before = 0;
                    currentSection = 0;
                    for (int i = 0; i < charList.Length; i++)
                    {
                        double partTextPos = startingPosition + characterCenters[i];

                        // all elementes before "currentSection" are assumed to be smaller than "before"
                        // "before<=currentSection" may be violated
                        if (before < partTextPos)
                        {
                            while (before < partTextPos - EPSILON)
                            {
                                before += segments[currentSection].Length;
                                currentSection++;
                            }
                            currentSection--;
                            before -= segments[currentSection].Length;

                        }
                        dist = new VectorF((float)segments[currentSection].dx, (float)segments[currentSection].dy);
                        dist = new VectorF((dist.x / EuklidNorm(dist)), (dist.y / EuklidNorm(dist)));

                        PointF point = new PointF(
                            (float)(points[currentSection].X + dist.x * (partTextPos - before)),
                            (float)(points[currentSection].Y + dist.y * (partTextPos - before)));

                        float partAngle = (float)(Math.Atan2(-segments[currentSection].dy, segments[currentSection].dx) * 180 / Math.PI);

                        DrawElement newElement = new DrawElement(charList[i], point, partAngle);
                        drawElements[i] = newElement;
                    }
                }

                // create collisionRects
                RECTANGLE[] collisionRects = new RECTANGLE[drawElements.Length];
                // Smoothing runs before boxes are built, so boxes match the drawn positions.
                SmoothLabel(drawElements);

                for (int i = 0; i < drawElements.Length; i++)
                {
                    RectF collRect = DrawManager.GetLayoutTextBoundingRect(drawElements[i].Position, drawElements[i].Angle, drawElements[i].Character.ToString(), ContentAlignment.MiddleCenter, layoutFont);
                    collisionRects[i] = new RECTANGLE(collRect);
                }

                // keep one leading and one trailing space at the repetitions border.
                int spaceLength = " ".Length;
                PointF pBegin = drawElements[spaceLength - 1].Position;
                Point visibleBegin = new Point((int)Math.Round(pBegin.X), (int)Math.Round(pBegin.Y));
                pBegin = drawElements[drawElements.Length - spaceLength].Position;
                Point visibleEnd = new Point((int)Math.Round(pBegin.X), (int)Math.Round(pBegin.Y));

                // The first and last characters are padding; the label needs at least two
                // characters.
                Point[] tmpPoints = new Point[drawElements.Length - 2 * spaceLength];
                float[] tmpAngles = new float[drawElements.Length - 2 * spaceLength];
                for (int i = spaceLength; i < drawElements.Length - spaceLength; ++i)
                {
                    tmpPoints[i - spaceLength] = PointFToPoint(drawElements[i].Position);
                    tmpAngles[i - spaceLength] = drawElements[i].Angle;
                    overlapData.Add(collisionRects[i], true);
                    borderOverlapData.Add(collisionRects[i], true);
                }
                char[] tmpChars = new char[charList.Length - 2 * spaceLength];
                Array.Copy(charList, spaceLength, tmpChars, 0, tmpChars.Length);

                drawnLabels.Add(new MapLayerOverlapData.FreeLabel(tmpChars, fontIndex, visibleBegin, visibleEnd, tmpPoints, tmpAngles));
            }
        }
        #endregion
    }
}
