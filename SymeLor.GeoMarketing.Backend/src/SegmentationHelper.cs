/*
 * Finds anchor vertices shared by map geometries and then simplifies each geometry between those
 * anchors, so that parts sharing vertices are split at the same places. AddObjectForSegmentation
 * walks every edge and keeps up to two neighbors per vertex in a neighbor table. Part ends and any
 * vertex that gains a third distinct neighbor become anchors. AddAdditionalAnchorPoints then tops
 * up parts that have fewer than three distinct anchors, and ResetAdd discards the neighbor table
 * while keeping the anchor set. GeneralizeObject cuts each part at its anchors, runs a recursive
 * Douglas–Peucker reduction on each stretch and turns every kept vertex into an anchor. The
 * reduction checks for nearby anchors through an optional geo index or, without one, through range
 * queries on the anchor tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dec = System.Decimal;
using System.Drawing;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.LowLevelBackend;

namespace SymeLor.GeoMarketing.Backend
{
    /// <summary>
    /// Owns cache-backed trees and an optional index, so Dispose should be called when done; the
    /// finalizer calls the same Dispose otherwise.
    /// </summary>
    public class SegmentationHelper : IDisposable
    {
        /// <summary>
        /// Maps a vertex that is not an anchor to the neighbors seen next to it along edges; a pair
        /// holding the same point twice means only one neighbor has been seen so far.
        /// </summary>
        CachedBTree<ComparablePoint, PairOf<ComparablePoint>> _neighborTable;
        /// <summary>
        /// The anchor set: only the presence of a key matters, and every insert in this class
        /// stores true. Generalize range-queries it when there is no geo index.
        /// </summary>
        CachedBTree<ComparablePoint, bool> _anchorDict;
        /// <summary>
        /// Optional spatial index over the same anchors, used by Generalize to find anchors near a
        /// stretch; null when not requested or after it grows past its limit.
        /// </summary>
        PointGeoIndex _anchorIndex;
        /// <summary>
        /// Counts points added to _anchorIndex; past 1000000 the index is disposed and set to null,
        /// and Generalize falls back to range queries on _anchorDict.
        /// </summary>
        int _anchorIndexPointCount;

        /// <summary>
        /// withGeoIndex decides whether anchors are also mirrored into a PointGeoIndex; both trees
        /// use the shared Backend.CacheManager.
        /// </summary>
        public SegmentationHelper(bool withGeoIndex)
        {
            _neighborTable = new CachedBTree<ComparablePoint, PairOf<ComparablePoint>>(Backend.CacheManager, false);
            _anchorDict = new CachedBTree<ComparablePoint, bool>(Backend.CacheManager, false);
            _anchorIndex = withGeoIndex ? new PointGeoIndex() : null;
        }

      /// <summary>
      /// Records edge adjacency for every part so that junction vertices become anchors. A vertex
      /// keeps at most two distinct neighbors, and a third distinct neighbor makes it an anchor.
      /// Example: edges A-B and B-C give B the pair (A, C); a later edge B-D makes B an anchor.
      /// Anchors are skipped, so their neighbor entries stop being updated.
      /// </summary>
      public void AddObjectForSegmentation(LayerType layerType, Point[][] obj)
        {
            foreach (Point[] currPart in obj)
            {
                int firstRelevantPos;
                ComparablePoint lastPt;

                if (layerType == LayerType.SMP_POLYGON || layerType == LayerType.SMP_LINE)
                {
                    // Ends are anchored before the walk, so the anchor check on lastPt below skips
                    // them.
                    if (!ContainsAnchor(currPart[0])) AddAnchor(currPart[0]);
                    if (!ContainsAnchor(currPart[currPart.Length - 1])) AddAnchor(currPart[currPart.Length - 1]);

                    // Both ends of a polygon or line part are anchors (a line keeps its ends), so
                    // the walk begins at the second point with the first as predecessor.
                    firstRelevantPos = 1;
                    lastPt = new ComparablePoint(currPart[0]);
                }
                else
                {
                    // Parts of other types start at index 0 with the last point as predecessor, so
                    // the closing edge from last back to first is recorded too.
                    firstRelevantPos = 0;
                    lastPt = new ComparablePoint(currPart[currPart.Length - 1]);
                }

                for (int i = firstRelevantPos; i < currPart.Length; i++)
                {
                    var validatePt = new ComparablePoint(currPart[i]);

                    // Update the predecessor's neighbor pair with the current point, unless the
                    // predecessor is already an anchor.
                    if (!_anchorDict.ContainsKey(lastPt))
                    {
                        // read last point neighbor list
                        bool readOk = false;
                        PairOf<ComparablePoint> neighbors2 = _neighborTable.Search(lastPt, out readOk);
                        // First sighting: the current point fills both slots, marking a single
                        // known neighbor.
                        if (!readOk)
                        {
                            _neighborTable.Insert(lastPt,
                                                  new PairOf<ComparablePoint>(validatePt,
                                                                              validatePt));
                        }
                        else if (!neighbors2[0].Equals(validatePt)
                                 && !neighbors2[1].Equals(validatePt))
                        {
                            // With one known neighbor the second slot takes the new one; with two
                            // distinct neighbors already stored, this third one makes the point an
                            // anchor.
                            if (neighbors2[0].Equals(neighbors2[1]))
                            {
                                neighbors2[1] = validatePt;
                                _neighborTable.Insert(lastPt, neighbors2);
                            }
                            else if (!ContainsAnchor(lastPt)) AddAnchor(lastPt);
                        }
                    }

                    // The same update from the other end of the edge, with lastPt as the neighbor
                    // of the current point.
                    if (!_anchorDict.ContainsKey(validatePt))
                    {
                        // read validate point neighbor list
                        bool readOk = false;
                        PairOf<ComparablePoint> neighbors = _neighborTable.Search(validatePt, out readOk);
                        if (!readOk)
                        {
                            _neighborTable.Insert(validatePt,
                                                  new PairOf<ComparablePoint>(lastPt,
                                                                              lastPt));
                        }
                        else if (!neighbors[0].Equals(lastPt) && !neighbors[1].Equals(lastPt))
                        {
                            if (neighbors[0].Equals(neighbors[1]))
                            {
                                neighbors[1] = lastPt;
                                _neighborTable.Insert(validatePt, neighbors);
                            }
                            else if (!ContainsAnchor(validatePt)) AddAnchor(validatePt);
                        }
                    }

                    lastPt = validatePt;
                }
            }
        }

        /// <summary>
        /// With deletedParts null every part is forced to get its anchors. Otherwise a part may be
        /// left unchanged when it is narrower than minDistance or touches a point marked false. The
        /// part with the largest absolute area is then called again with veto true if its first
        /// call returned false.
        /// </summary>
        public void AddAdditionalAnchorPoints(Point[][] obj, Dictionary<Point, bool> deletedParts, double minDistance)
        {
            bool freeDeletePolyChoice = false;
            Point[] polyChoice = null;
            double maxArea = -1;

            foreach (Point[] currPart in obj)
            {
                bool added = AddAdditionalAnchorPoints(currPart, deletedParts, minDistance, deletedParts == null);
                if (deletedParts == null)
                {
                    freeDeletePolyChoice = true;
                }
                else
                {
                    double currArea = Math.Abs(GeometryTools.PolygonArea(currPart));
                    if (currArea > maxArea)
                    {
                        maxArea = currArea;
                        polyChoice = currPart;
                        // Remember whether the largest part so far got its anchors; if not, it is
                        // forced after the loop.
                        freeDeletePolyChoice = added;
                    }
                }
            }
            // With no parts polyChoice stays null, so the forced call must not run.
            if (obj.Length == 0) return;
            if (!freeDeletePolyChoice) AddAdditionalAnchorPoints(polyChoice, deletedParts, minDistance, true);
        }

        /// <summary>
        /// Gives one part three distinct anchors if it has fewer. Returns true when it already had
        /// three or got the missing ones, and false when it was skipped. veto forces the work even
        /// for narrow parts, and it is switched on when the part holds a point that deletedParts
        /// marks true.
        /// </summary>
        private bool AddAdditionalAnchorPoints(Point[] objectPoints, Dictionary<Point, bool> deletedParts, double minDistance, bool veto)
        {
            int count = 0;
            PairOf<Point> tempPair = new PairOf<Point>();
            bool hasDeletedAnchorPart = false;
            bool vetoMine = veto;

            foreach (Point pt in objectPoints)
            {
                // A point marked false blocks this part, while one marked true, recorded when an
                // earlier part got its third anchor, forces it. Once forced, markings are no
                // longer checked.
                if (!vetoMine && deletedParts != null && deletedParts.ContainsKey(pt))
                {
                    if (deletedParts[pt]) vetoMine = true;
                    else hasDeletedAnchorPart = true;
                }

                // Up to two distinct anchors are kept in tempPair; repeats such as a closing point
                // equal to the first are skipped. A third distinct anchor means nothing needs to
                // be added.
                if (ContainsAnchor(pt))
                {
                    if (count > 0 && pt.Equals(tempPair[0])) continue;
                    if (count > 1 && pt.Equals(tempPair[1])) continue;
                    if (count == 2) return true;
                    tempPair[count++] = pt;
                }
            }

            // Unless forced, a part touching a point marked false by an earlier narrow part is
            // left as it is.
            if (hasDeletedAnchorPart && !vetoMine) return false;
            {
                Point nextPt = default(Point);
                float nextDist = -1;
                // No anchors: the farthest pair of convex hull vertices under GeoDistance is
                // chosen. The first of the pair is anchored even when the part proves too narrow.
                if (count == 0)
                {
                    Point[] pCH = GeometryTools.ConvexHull(objectPoints);
                    PairOf<Point> maxDistPair = new PairOf<Point>();

                    for (int i = 0; i < pCH.Length - 1; i++)
                    {
                        for (int j = i + 1; j < pCH.Length; j++)
                        {
                            float currDist = GeometryTools.GeoDistance(pCH[i], pCH[j]);
                            if (currDist > nextDist)
                            {
                                nextDist = currDist;
                                maxDistPair = new PairOf<Point>(pCH[i], pCH[j]);
                            }
                        }
                    }

                    if (!ContainsAnchor(maxDistPair[0])) AddAnchor(maxDistPair[0]);
                    // deletedParts is not null here, because vetoMine starts true whenever it is
                    // null.
                    if (!vetoMine && nextDist < minDistance)
                    {
                        deletedParts[maxDistPair[0]] = false;
                        return false;
                    }

                    if (!ContainsAnchor(maxDistPair[1])) AddAnchor(maxDistPair[1]);
                    tempPair = maxDistPair;
                }
                else if (count == 1)
                {
                    // One anchor: the second is the non-anchor vertex farthest from it, with NaN
                    // distances treated as zero.
                    foreach (Point pt in objectPoints)
                    {
                        if (!ContainsAnchor(pt))
                        {
                            float dist = GeometryTools.GeoDistance(tempPair[0], pt);
                            if (float.IsNaN(dist)) dist = 0;
                            if (dist > nextDist)
                            {
                                nextDist = dist;
                                nextPt = pt;
                            }
                        }
                    }

                    // Too narrow: nextPt is marked false without becoming an anchor, which blocks
                    // later unforced parts that contain it.
                    if (!vetoMine && nextDist < minDistance)
                    {
                        deletedParts[nextPt] = false;
                        return false;
                    }

                    tempPair[1] = nextPt;
                    if (!ContainsAnchor(nextPt)) AddAnchor(nextPt);
                }

                {
                    // Two anchors: the third is the non-anchor vertex farthest from the great
                    // circle through them, then marked true so later parts sharing it are forced.
                    nextDist = -1;

                    foreach (Point pt in objectPoints)
                    {
                        if (!ContainsAnchor(pt))
                        {
                            float dist = GeometryTools.GreatCircleDistance(tempPair[0], tempPair[1], pt);
                            if (float.IsNaN(dist)) dist = 0;
                            if (dist > nextDist)
                            {
                                nextDist = dist;
                                nextPt = pt;
                            }
                        }
                    }
                    if (!ContainsAnchor(nextPt)) AddAnchor(nextPt);
                    if (deletedParts != null) deletedParts[nextPt] = true;
                    return true;
                }
            }
        }

        /// <summary>
        /// Drops all neighbor pairs but keeps the anchors, so the next set of objects is walked
        /// without the adjacency of the previous one.
        /// </summary>
        public void ResetAdd()
        {
            _neighborTable.Dispose();
            _neighborTable = new CachedBTree<ComparablePoint, PairOf<ComparablePoint>>(Backend.CacheManager, false);
        }

        public bool ContainsAnchor(Point pt)
        {
            return ContainsAnchor(new ComparablePoint(pt));
        }

        bool ContainsAnchor(ComparablePoint pt)
        {
            return (_anchorDict.ContainsKey(pt));
        }

        public void AddAnchor(Point pt)
        {
            AddAnchor(new ComparablePoint(pt));
        }

        /// <summary>
        /// Past 1000000 index points the index is disposed and set to null, and a collection is
        /// forced; later anchors go only into _anchorDict.
        /// </summary>
        void AddAnchor(ComparablePoint pt)
        {
            _anchorDict.Insert(pt, true);
            if (_anchorIndex != null)
            {
                _anchorIndex.Add(pt.Point);
                _anchorIndexPointCount += 1;
                if (_anchorIndexPointCount > 1000000)
                {
                    _anchorIndex.Dispose();
                    _anchorIndex = null;
                    GC.Collect();
                }
            }
        }

        /// <summary>
        /// Leaves coords unchanged: it decides which vertices survive simplification and makes them
        /// anchors. addMe becomes true when a new anchor was added, and changeBox is extended over
        /// the stretch that added it. deletedParts keys hold objIdx in the high 32 bits and the
        /// part index in the low 32, so object 3 part 1 gives 0x300000001; such parts are skipped.
        /// Layer types other than polygon and line are not processed.
        /// </summary>
        public void GeneralizeObject(LayerType layerType, double maxError, double maxVertexDistance, Point[][] coords, out bool addMe, out BoundingBox changeBox, int objIdx, Dictionary<long, bool> deletedParts)
        {
            List<Point> generalizedSegment = new List<Point>();
            addMe = false;
            changeBox = BoundingBox.CreateEmptyBoundingBox();
            long hi = ((long)objIdx) << 32;

            for (int partIdx = 0; partIdx < coords.Length; partIdx++)
            {
                // The uint cast zero-extends partIdx, so it only sets the low 32 bits.
                long partIdx2 = hi | (uint)partIdx;
                if (!deletedParts.ContainsKey(partIdx2))
                {
                    if (layerType == LayerType.SMP_POLYGON)
                    {
                        GeneralizeObjectPart(maxError, maxVertexDistance, generalizedSegment, coords[partIdx], ref addMe, ref changeBox);
                    }
                    else if (layerType == LayerType.SMP_LINE)
                    {
                        // polylines need special handling, we can't change the closed line property
                        Point[] wrappedSegment = new Point[coords[partIdx].Length + 1];
                        // The part is rotated to start at its first anchor, and that anchor is
                        // appended again at the end, so every vertex lies between two anchors.
                        // Example: five points with the first anchor at index 2 give c2, c3, c4,
                        // c0, c1, c2; with the anchor at index 0 the first point is just repeated
                        // at the end.
                        int firstAnchorIndex = 0;
                        for (; firstAnchorIndex < coords[partIdx].Length; firstAnchorIndex++)
                        {
                            if (_anchorDict.ContainsKey(new ComparablePoint(coords[partIdx][firstAnchorIndex]))) break;
                        }
                        Array.Copy(coords[partIdx], firstAnchorIndex, wrappedSegment, 0, coords[partIdx].Length - firstAnchorIndex);
                        Array.Copy(coords[partIdx], 0, wrappedSegment, coords[partIdx].Length - firstAnchorIndex, firstAnchorIndex + 1);
                        GeneralizeObjectPart(maxError, maxVertexDistance, generalizedSegment, wrappedSegment, ref addMe, ref changeBox);
                    }
                }
            }
        }

        /// <summary>
        /// Generalizes each stretch from the previous anchor, or index 0, up to the next anchor;
        /// vertices after the last anchor are not visited. generalizedSegment is a buffer shared
        /// across stretches and parts.
        /// </summary>
        private void GeneralizeObjectPart(double maxError, double maxVertexDistance, List<Point> generalizedSegment,
                                          Point[] coords, ref bool addMe, ref BoundingBox changeBox)
        {
            int firstIndex = 0;

            for (int i = 1; i < coords.Length; i++)
            {
                if (_anchorDict.ContainsKey(new ComparablePoint(coords[i])))
                {
                    // Seeded with the stretch start; Generalize appends the end of every accepted
                    // sub-stretch, so the buffer ends up holding the kept vertices in order.
                    generalizedSegment.Clear();
                    generalizedSegment.Add(coords[firstIndex]);
                    SegmentationHelper.Generalize(coords, firstIndex, i, maxError, maxVertexDistance, generalizedSegment, _anchorDict, _anchorIndex);

                    bool setChange = true;
                    foreach (Point pt in generalizedSegment)
                    {
                        // Every kept vertex becomes an anchor, so later objects that share these
                        // vertices are split at the same places.
                        if (!_anchorDict.ContainsKey(new ComparablePoint(pt)))
                        {
                            _anchorDict.Insert(new ComparablePoint(pt), true);
                            if (_anchorIndex != null)
                            {
                                _anchorIndex.Add(pt);
                                _anchorIndexPointCount += 1;
                                // Same index limit and fallback as in AddAnchor.
                                if (_anchorIndexPointCount > 1000000)
                                {
                                    _anchorIndex.Dispose();
                                    _anchorIndex = null;
                                    GC.Collect();
                                }
                            }
                            addMe = true;
                            // At the first new anchor of a stretch, changeBox is reset and then
                            // extended over all original points of that stretch.
                            if (setChange)
                            {
                                changeBox.ResetExtend();
                                for (int j = firstIndex; j <= i; j++) changeBox.Extend(coords[j]);
                                setChange = false;
                            }
                        }
                    }

                    // This anchor ends the current stretch and starts the next.
                    firstIndex = i;
                }
            }
        }

        /// <summary>
        /// Appends the kept points between first and last to result, without segment[first]. A
        /// stretch collapses to one edge only if every inner point lies within maxError of the line
        /// between the ends and the ends lie no more than maxVertexDistance apart. No anchor that
        /// is not one of its points may lie inside its outline either. Otherwise it splits at the
        /// farthest inner point and recurses on both halves.
        /// </summary>
        static void Generalize(Point[] segment, int first, int last, double maxError, double maxVertexDistance, List<Point> result, CachedBTree<ComparablePoint, bool> anchorTree, PointGeoIndex anchorIndex)
        {
            // Adjacent indices have nothing to drop, and adding last keeps the output contiguous.
            if (last - first <= 1)
            {
                result.Add(segment[last]);
                return;
            }

            float maxDist = -1;
            int indexMaxDist = -1;

            for (int i = first + 1; i < last; i++)
            {
                // calculate distance for finding most distant point (from the end point of a
                // closed stretch, whose ends span no great circle)
                float d = segment[first] == segment[last] ? GeometryTools.GeoDistance(segment[first], segment[i]) :
                  GeometryTools.GreatCircleDistance(segment[first],
                    segment[last], segment[i]);
                // too small values... problem of little float precision
                if (float.IsNaN(d)) d = 0;
                // search for maximal value
                if (d > maxDist)
                {
                    maxDist = d;
                    indexMaxDist = i;
                }
            }

            // if too big deviation
            //      split segment at index of most distant point
            // else accept
            if ((maxDist <= maxError) && (GeometryTools.GeoDistance(segment[first], segment[last]) <= maxVertexDistance))
            {
                bool safeSecondPass = false;
                // Always true here, since the early return above handles last - first <= 1.
                if (last - first > 1)
                {
                    // The following is the second pass to assure that no anchor points
                    // are cut away by their nearest neighbors. This would merge adjacent objects
                    // for example.

                    // get bounding box and collect objects nearby
                    var segSeg = new Point[last - first + 1];
                    Array.Copy(segment, first, segSeg, 0, segSeg.Length);
                    // The box spans all points of the stretch, including both ends.
                    var bBox = new BoundingBox(segSeg);

                    Point[] anchors;
                    // Candidates from either source are checked again with bBox.Contains below.
                    if (anchorIndex != null)
                    {
                        anchors = anchorIndex.Query(bBox);
                    }
                    else
                    {
                        List<ComparablePoint> anchorList = new List<ComparablePoint>();
                        // When SmallerFromBack is set, two key ranges are collected: BackWest up
                        // to 180000000, and -180000000 up to BackEast minus 360000000.
                        if (bBox.SmallerFromBack)
                        {
                            anchorTree.CollectKeys(new ComparablePoint(new Point(bBox.BackWest, bBox.South)),
                                                   new ComparablePoint(new Point(180000000, bBox.North)), anchorList);
                            anchorTree.CollectKeys(new ComparablePoint(new Point(-180000000, bBox.South)),
                                                   new ComparablePoint(new Point(bBox.BackEast - 360000000, bBox.North)), anchorList);
                        }
                        else
                        {
                            anchorTree.CollectKeys(new ComparablePoint(new Point(bBox.West, bBox.South)),
                                                   new ComparablePoint(new Point(bBox.East, bBox.North)), anchorList);
                        }

                        anchors = new Point[anchorList.Count];
                        for (int i = 0; i < anchorList.Count; i++) anchors[i] = anchorList[i].Point;
                    }

                    // Anchors that are points of the stretch itself are ignored; any other anchor
                    // inside the outline forces the split.
                    foreach (Point anchor in anchors)
                    {
                        if (bBox.Contains(anchor))
                        {
                            if (Array.IndexOf<Point>(segSeg, anchor) < 0)
                            {
                                if (GeometryTools.PointInPolygon(anchor, segSeg))
                                {
                                    safeSecondPass = true;
                                    break;
                                }
                            }
                        }
                    }
                }
                if (!safeSecondPass)
                {
                    result.Add(segment[last]);
                    return;
                }
            }
            // Both halves share indexMaxDist: the first half appends it as its end and the second
            // starts from it, so it is added once.
            Generalize(segment, first, indexMaxDist, maxError, maxVertexDistance, result, anchorTree, anchorIndex);
            Generalize(segment, indexMaxDist, last, maxError, maxVertexDistance, result, anchorTree, anchorIndex);
        }

        /// <summary>
        /// Disposes both trees and the index and sets each to null, so a second call does nothing
        /// more; the finalizer calls it as well.
        /// </summary>
        public void Dispose()
        {
            if (_neighborTable != null)
            {
                _neighborTable.Dispose();
                _neighborTable = null;
            }
            if (_anchorDict != null)
            {
                _anchorDict.Dispose();
                _anchorDict = null;
            }
            if (_anchorIndex != null)
            {
                _anchorIndex.Dispose();
                _anchorIndex = null;
            }
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs only when Dispose was not called, because Dispose suppresses finalization.
        /// </summary>
        ~SegmentationHelper()
        {
            this.Dispose();
        }
    }
}
