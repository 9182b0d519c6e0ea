/*
 * Computes routed costs from one origin point to many target points over one or more routing
 * indices, using one best-first search whose queue is ordered by AStarDistance values. The first
 * overload snaps the origin and targets onto roads and passes the snaps to the second overload.
 * That overload seeds the queue from the origin's edge, expands edges of every index according to
 * direction and speed profile, and writes the primary cost (minutes or kilometers) to result and
 * the other unit to otherResult. The arriving edge of each settled vertex is stored in
 * incomingEdges, from which AssembleRoute and CollectDistanceFactors walk a route back. The search
 * stops when all counted targets are found, when the queue is empty, or when a dequeued estimate
 * exceeds limit.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
    public partial class Backend : IBackend, IDisposable, IProgress
    {
        /// <summary>
        /// Entry point for callers that have only coordinates: it snaps points to the network and
        /// delegates. Every output slot that is never reached stays PositiveInfinity with a null
        /// route, and an index whose target equals geoFrom is later set to cost 0 with a one-point
        /// route. routingIndices[0] must be a RoutingIndex, because its transaction covers the
        /// whole call.
        /// </summary>
        public void RoutedDistance(IRoutingIndex[] routingIndices, System.Drawing.Point geoFrom, Point[] geoTo, bool calcMinutes, bool showProgress, Progress outerProgress,
            string nameFrom, out Point[][] vertices, SymeLor.GeoMarketing.Shared.SpeedProfile profile, float limit,
            out float[] result, out float[] otherResult, bool exactRouteCoords, SymeLor.GeoMarketing.Shared.IsochronDirection direction,
            bool addSnapDistance, float maxStreetSnapDistance, float maxSnapDistance, Dictionary<long, float> distanceFactors, float biasFactor, bool collectDistanceFactors)
        {
            // With no routing index nothing can be snapped, so all costs are returned as
            // unreachable without opening a transaction.
            if (routingIndices.Length == 0)
            {
                result = new float[geoTo.Length];
                otherResult = new float[geoTo.Length];
                vertices = new Point[geoTo.Length][];
                for (int a = 0; a < result.Length; a++)
                {
                    result[a] = float.PositiveInfinity;
                    otherResult[a] = float.PositiveInfinity;
                    vertices[a] = null;
                }
                return;
            }

            // The first index owns the transaction. The 'as' cast yields null for any other
            // IRoutingIndex implementation, and the next line would then throw.
            var routingIndex = routingIndices[0] as RoutingIndex;

            routingIndex.StartAndGetTransaction(null);
            try
            {
                // An origin that cannot be snapped within the snap limits makes every target
                // unreachable, even a target equal to the origin.
                var startSnap = RoutingIndex.SnapOnRoad(routingIndices, geoFrom, maxStreetSnapDistance, maxSnapDistance);
                if (!startSnap.HasValue)
                {
                    result = new float[geoTo.Length];
                    otherResult = new float[geoTo.Length];
                    vertices = new Point[geoTo.Length][];
                    for (int a = 0; a < result.Length; a++)
                    {
                        result[a] = float.PositiveInfinity;
                        otherResult[a] = float.PositiveInfinity;
                        vertices[a] = null;
                    }
                    return;
                }

                // endSnaps stays parallel to geoTo. A null entry marks either a target equal to
                // the origin, which needs no snap, or a target that could not be snapped.
                var endSnaps = new RoutingIndex.RoadSnap?[geoTo.Length];
                int count = 0;
                for (int a = 0; a < geoTo.Length; a++)
                {
                    // Points are compared exactly by X and Y, so a target one unit away from the
                    // origin is still snapped and routed.
                    if (geoTo[a] == geoFrom)
                    {
                        endSnaps[a] = null;
                        count++;
                    }
                    else
                    {
                        endSnaps[a] = RoutingIndex.SnapOnRoad(routingIndices, geoTo[a], maxStreetSnapDistance, maxSnapDistance);
                        if (endSnaps[a].HasValue)
                            count++;
                    }
                }
                // Snapped targets and targets equal to the origin are counted. If none is, the
                // results stay infinite.
                if (count == 0)
                {
                    result = new float[geoTo.Length];
                    otherResult = new float[geoTo.Length];
                    vertices = new Point[geoTo.Length][];
                    for (int a = 0; a < result.Length; a++)
                    {
                        result[a] = float.PositiveInfinity;
                        otherResult[a] = float.PositiveInfinity;
                        vertices[a] = null;
                    }
                    return;
                }

                // The outer try only guards snapping. The routing overload opens and closes its
                // own transaction on the same index.
                RoutedDistance(routingIndices, geoFrom, startSnap.Value, geoTo, endSnaps, calcMinutes, showProgress, outerProgress,
                    nameFrom, out vertices, profile, limit, out result, out otherResult, exactRouteCoords, direction,
                    addSnapDistance, distanceFactors, biasFactor, collectDistanceFactors);
            }
            catch
            {
                routingIndex.RollbackTransaction();
                throw;
            }
            finally
            {
                routingIndex.CommitTransaction();
            }
        }

        /// <summary>
        /// Runs the search with precomputed snaps. A negative RoutingIndexId on a snap is treated
        /// as a snap onto the vertex Edge.StartPoint, and a non-negative one as a point lying
        /// PercentAlongEdge percent from StartPoint toward EndPoint on that edge. Results are
        /// always allocated and set to infinity first, so an early return leaves unreached targets
        /// at infinity.
        /// </summary>
        public void RoutedDistance(IRoutingIndex[] routingIndices, Point geoFrom, RoutingIndex.RoadSnap startSnap,
            Point[] geoTo, RoutingIndex.RoadSnap?[] endSnaps, bool calcMinutes, bool showProgress,
            Progress outerProgress, string nameFrom, out Point[][] vertices, SymeLor.GeoMarketing.Shared.SpeedProfile profile, float limit,
            out float[] result, out float[] otherResult, bool exactRouteCoords, SymeLor.GeoMarketing.Shared.IsochronDirection direction,
            bool addSnapDistance, Dictionary<long, float> distanceFactors, float biasFactor, bool collectDistanceFactors)
        {
            // A null profile is replaced by a default SpeedProfile, so MaximumSpeed and
            // Minutes(profile) are always usable below.
            if (profile == null)
            {
                profile = new SpeedProfile();
            }
            // Hierarchy pruning is used only for minute costs and only when the profile's maximum
            // speed exceeds 10. Below that, every edge is expanded.
            bool useHeuristic = calcMinutes && (profile.MaximumSpeed > 10.0f);

            result = new float[geoTo.Length];
            otherResult = new float[geoTo.Length];
            for (int a = 0; a < geoTo.Length; a++)
            {
                result[a] = float.PositiveInfinity;
                otherResult[a] = float.PositiveInfinity;
            }
            vertices = new Point[geoTo.Length][];
            if (routingIndices.Length == 0)
            {
                return;
            }
            var routingIndex = routingIndices[0] as RoutingIndex;

            Transaction transaction = routingIndex.StartAndGetTransaction(null);

            try
            {
                // squareCounts[b] counts how many start or target edge endpoints have a Hilbert
                // code equal to a given value once its low b bits are dropped. An edge of
                // hierarchy level b is then expanded only from a vertex whose code, shifted by b,
                // is still present there.
                Dictionary<uint, int>[] squareCounts = null;
                if (useHeuristic)
                {
                    // One dictionary per shift from 0 to 31 covers every shift a 32-bit code can
                    // take.
                    squareCounts = new Dictionary<uint, int>[32];
                    // init squares
                    for (int a = 0; a < squareCounts.Length; a++)
                    {
                        squareCounts[a] = new Dictionary<uint, int>();
                    }

                    // Only the endpoints the snapped point can actually use are registered. At 100
                    // percent the point sits on EndPoint, so StartPoint is skipped, and at 0
                    // percent EndPoint is skipped. A mid-edge snap registers both endpoints.
                    if (startSnap.PercentAlongEdge < 100.0f)
                    {
                        uint code = GeometryTools.CalcHilbertCode(startSnap.Edge.StartPoint.GeoPosition);
                        for (int b = 0; b < squareCounts.Length; b++)
                        {
                            squareCounts[b][code >> b] = 1;
                        }
                    }
                    // This uses increment instead of assignment, because StartPoint and EndPoint
                    // may share a shifted code and must then count 2.
                    if (startSnap.PercentAlongEdge > 0.0f)
                    {
                        uint code = GeometryTools.CalcHilbertCode(startSnap.Edge.EndPoint.GeoPosition);
                        for (int b = 0; b < squareCounts.Length; b++)
                        {
                            uint subcode = code >> b;
                            if (squareCounts[b].ContainsKey(subcode))
                                squareCounts[b][subcode]++;
                            else
                                squareCounts[b][subcode] = 1;
                        }
                    }
                }

                // Targets equal to the origin are resolved immediately and are not counted, so
                // count holds only the targets the search must still reach.
                int count = 0; // #targets to find
                // Holds the queue keys that may complete a target. For a vertex snap this is the
                // vertex itself, and for an edge snap it is a synthetic vertex at the target point
                // with level -128. Duplicates collapse, but every matching index is resolved when
                // the key is dequeued.
                var targetStarts = new Dictionary<RoutingVertex, bool>();
                // Edges that carry an edge-snapped target, keyed by index position and
                // ExtendedObjectIndex, so that expansion can queue a partial-edge step to the
                // target point.
                var targetEdges = new Dictionary<MultiRouterEdgeId, bool>();
                for (int a = 0; a < geoTo.Length; a++)
                {
                    if (geoTo[a] == geoFrom)
                    {
                        result[a] = 0.0f;
                        otherResult[a] = 0.0f;
                        vertices[a] = new Point[] { geoFrom };
                    }
                    else if (endSnaps[a] != null)
                    {
                        if (endSnaps[a].Value.RoutingIndexId < 0)
                        {
                            targetStarts[endSnaps[a].Value.Edge.StartPoint] = true;
                        }
                        else
                        {
                            // A synthetic vertex at the exact target position, marked with level
                            // -128, is later recognised by coordinate comparison. The same marker
                            // is used for entries pushed from the origin's edge and from target
                            // edges.
                            targetStarts[new RoutingVertex(geoTo[a], (sbyte)-128)] = true;
                            targetEdges[new MultiRouterEdgeId(endSnaps[a].Value.RoutingIndexId, endSnaps[a].Value.Edge.ExtendedObjectIndex)] = true;
                        }
                        count++;

                        // Target endpoints are added to squareCounts with the same 0 and 100
                        // percent rules as the start, so the network around each target stays
                        // fully expandable.
                        if (useHeuristic)
                        {
                            if (squareCounts != null)
                            {
                                if (endSnaps[a].Value.PercentAlongEdge < 100.0f)
                                {
                                    uint code = GeometryTools.CalcHilbertCode(endSnaps[a].Value.Edge.StartPoint.GeoPosition);
                                    for (int b = 0; b < squareCounts.Length; b++)
                                    {
                                        uint subcode = code >> b;
                                        if (squareCounts[b].ContainsKey(subcode))
                                            squareCounts[b][subcode]++;
                                        else
                                            squareCounts[b][subcode] = 1;
                                    }
                                }
                                if (endSnaps[a].Value.PercentAlongEdge > 0.0f)
                                {
                                    uint code = GeometryTools.CalcHilbertCode(endSnaps[a].Value.Edge.EndPoint.GeoPosition);
                                    for (int b = 0; b < squareCounts.Length; b++)
                                    {
                                        uint subcode = code >> b;
                                        if (squareCounts[b].ContainsKey(subcode))
                                            squareCounts[b][subcode]++;
                                        else
                                            squareCounts[b][subcode] = 1;
                                    }
                                }
                            }
                        }
                    }
                }

                // Every remaining target either equals the origin, which already costs 0, or could
                // not be snapped. Nothing needs searching.
                if (count == 0)
                {
                    return;
                }

                // A single buffer is reused for every edge query. It is cleared before each index
                // fills it.
                var tempEdges = new List<RoutingEdge>();

                EventProgressParam progress = null;

                // The progress range is 0 to 1000, either standalone or as a child of
                // outerProgress. nameFrom fills the format arguments of the progress text.
                if (showProgress)
                {
                    SymeLor.GeoMarketing.Shared.Progress childProgress = null;

                    if (outerProgress == null)
                    {
                        childProgress = new Progress("Progress_DirectRoute", 0, 1000, 0, true);
                    }
                    else
                    {
                        childProgress = outerProgress.CreateChild("Progress_DirectRoute", 0, 1000);
                    }

                    childProgress.SetFormatArgs(new object[] { nameFrom });

                    progress = CreateProgress(childProgress);
                    progress.FireStart();
                }

                try
                {
                    // Acts as both the settled set and the predecessor map: each vertex is
                    // inserted once, with the MultiRouterEdgeId it was reached through. A
                    // RouterIndex of -1 marks the origin, and for level -128 vertices the id holds
                    // the entry vertex's level and packed position. It is disposed when the search
                    // ends.
                    using (var incomingEdges = new LowLevelBackend.CachedBTree<RoutingVertex, MultiRouterEdgeId>(CacheManager, false))
                    {
                        // Shared with AssembleRoute across all targets of this call.
                        Dictionary<long, Layer> layerCache = new Dictionary<long, Layer>();

                        PriorityQueue<AStarDistance, KeyValuePair<RoutingVertex, MultiRouterEdgeId>> queue = new PriorityQueue<AStarDistance, KeyValuePair<RoutingVertex, MultiRouterEdgeId>>(true);

                        // When minutes are primary, 60 divided by the maximum speed gives minutes
                        // per kilometer at top speed. For example, 120 km/h gives 0.5. This value
                        // is handed to CalcAStar, and it is 1 for kilometer costs.
                        float factor = calcMinutes ? 60.0f / profile.MaximumSpeed : 1.0f;

                        // Holds the usable endpoints of every target snap. It is passed to
                        // CalcAStar for each queued vertex, and found targets are removed from it.
                        NearestNeighborIndex doesThisKindOfCodeHaveANameOrAreWeAllJustCrazy = new NearestNeighborIndex();
                        foreach (RoutingIndex.RoadSnap?  endSnap in endSnaps)
                        {
                            if (endSnap != null)
                            {
                                AddRoadSnap(endSnap.Value, doesThisKindOfCodeHaveANameOrAreWeAllJustCrazy);
                            }
                        }

                        // The origin's distance to the network goes into the primary cost when
                        // kilometers are primary. When minutes are primary it goes into the
                        // secondary kilometer cost, so no minutes are added for walking to the
                        // road.
                        float snapDistance = 0.0f;
                        float snapTime = 0.0f;
                        if (addSnapDistance)
                        {
                            if (calcMinutes)
                            {
                                snapTime = startSnap.DistanceToNetwork;
                            }
                            else
                            {
                                snapDistance = startSnap.DistanceToNetwork;
                            }
                        }

                        // A vertex snap is seeded with its vertex only, and its predecessor id
                        // (-1, -1) marks the origin.
                        if (startSnap.RoutingIndexId < 0)
                        {
                            queue.Enqueue(CalcAStar(snapDistance, snapTime, startSnap.Edge.StartPoint, doesThisKindOfCodeHaveANameOrAreWeAllJustCrazy, factor), new KeyValuePair<RoutingVertex, MultiRouterEdgeId>(startSnap.Edge.StartPoint, new MultiRouterEdgeId(-1, -1)));
                        }
                        else
                        {
                            // Full edge length and time, both scaled by the edge's factor. The
                            // share up to each endpoint is taken as a percentage below.
                            float kmSnapDistance = startSnap.Edge.Kilometers * EdgeFactor(distanceFactors, !collectDistanceFactors, startSnap.Edge.ExtendedObjectIndex);
                            float minSnapDistance = startSnap.Edge.Minutes(profile) * EdgeFactor(distanceFactors, !collectDistanceFactors, startSnap.Edge.ExtendedObjectIndex);
                            if (calcMinutes)
                            {
                                // Reaching StartPoint costs PercentAlongEdge percent of the edge
                                // and reaching EndPoint costs the remainder. For example, at 30
                                // percent on a 2 km edge, this is 0.6 km to StartPoint and 1.4 km
                                // to EndPoint. The first CalcAStar argument is the primary unit
                                // and the second the secondary.
                                queue.Enqueue(CalcAStar(snapDistance + startSnap.PercentAlongEdge / 100.0f * minSnapDistance, snapTime + startSnap.PercentAlongEdge / 100.0f * kmSnapDistance, startSnap.Edge.StartPoint, doesThisKindOfCodeHaveANameOrAreWeAllJustCrazy, factor), new KeyValuePair<RoutingVertex, MultiRouterEdgeId>(startSnap.Edge.StartPoint, new MultiRouterEdgeId(-1, PointToLong(geoFrom))));
                                queue.Enqueue(CalcAStar(snapDistance + (100.0f - startSnap.PercentAlongEdge) / 100.0f * minSnapDistance, snapTime + (100.0f - startSnap.PercentAlongEdge) / 100.0f * kmSnapDistance, startSnap.Edge.EndPoint, doesThisKindOfCodeHaveANameOrAreWeAllJustCrazy, factor), new KeyValuePair<RoutingVertex, MultiRouterEdgeId>(startSnap.Edge.EndPoint, new MultiRouterEdgeId(-1, PointToLong(geoFrom))));
                            }
                            else
                            {
                                queue.Enqueue(CalcAStar(snapDistance + startSnap.PercentAlongEdge / 100.0f * kmSnapDistance, snapTime + startSnap.PercentAlongEdge / 100.0f * minSnapDistance, startSnap.Edge.StartPoint, doesThisKindOfCodeHaveANameOrAreWeAllJustCrazy, factor), new KeyValuePair<RoutingVertex, MultiRouterEdgeId>(startSnap.Edge.StartPoint, new MultiRouterEdgeId(-1, PointToLong(geoFrom))));
                                queue.Enqueue(CalcAStar(snapDistance + (100.0f - startSnap.PercentAlongEdge) / 100.0f * kmSnapDistance, snapTime + (100.0f - startSnap.PercentAlongEdge) / 100.0f * minSnapDistance, startSnap.Edge.EndPoint, doesThisKindOfCodeHaveANameOrAreWeAllJustCrazy, factor), new KeyValuePair<RoutingVertex, MultiRouterEdgeId>(startSnap.Edge.EndPoint, new MultiRouterEdgeId(-1, PointToLong(geoFrom))));
                            }
                            // A target on the same edge as the origin is queued directly with the
                            // cost of the stretch between the two percentages, so it is not forced
                            // through an endpoint.
                            for (int a = 0; a < endSnaps.Length; a++)
                            {
                                if ((endSnaps[a] != null) && (endSnaps[a].Value.RoutingIndexId == startSnap.RoutingIndexId) && (endSnaps[a].Value.Edge.ExtendedObjectIndex == startSnap.Edge.ExtendedObjectIndex))
                                {
                                    // For example, a start at 20 percent and a target at 70
                                    // percent are 0.5 of the edge apart. The estimate equals the
                                    // real cost, because no remaining distance is left to guess.
                                    float percentDist = Math.Abs(startSnap.PercentAlongEdge - endSnaps[a].Value.PercentAlongEdge) / 100.0f;

                                    if (calcMinutes)
                                    {
                                        queue.Enqueue(new AStarDistance(snapDistance + percentDist * minSnapDistance, snapDistance + percentDist * minSnapDistance, snapTime + percentDist * kmSnapDistance), new KeyValuePair<RoutingVertex, MultiRouterEdgeId>(new RoutingVertex(geoTo[a], (sbyte)-128), new MultiRouterEdgeId(-1, PointToLong(geoFrom))));
                                    }
                                    else
                                    {
                                        queue.Enqueue(new AStarDistance(snapDistance + percentDist * kmSnapDistance, snapDistance + percentDist * kmSnapDistance, snapTime + percentDist * minSnapDistance), new KeyValuePair<RoutingVertex, MultiRouterEdgeId>(new RoutingVertex(geoTo[a], (sbyte)-128), new MultiRouterEdgeId(-1, PointToLong(geoFrom))));
                                    }
                                }
                            }
                        }

                        int nofFound = 0;

                        // we have to remember the last distance, because the progress
                        // must not decrease when targets are found in between
                        float last = 0;
                        // Lazy deletion: a vertex can be queued several times, and only its first
                        // dequeue, which has the lowest key, is processed.
                        while (queue.Count > 0)
                        {
                            KeyValuePair<AStarDistance, KeyValuePair<RoutingVertex, MultiRouterEdgeId>> pair = queue.Dequeue();

                            if (!incomingEdges.ContainsKey(pair.Value.Key))
                            {
                                if (showProgress)
                                {
                                    // Progress is the larger of the share of targets found and the
                                    // share of limit already searched, capped at 1000. For
                                    // example, 2 of 4 targets found gives 500, and a distance of 3
                                    // against a limit of 10 gives 300, so 500 is reported.
                                    double progressForTargets = 1000.0 * nofFound / count;
                                    last = Math.Max(last, pair.Key.RealDistance);

                                    double progressForDistance = 1000.0 * last / limit;

                                    progress.FireStep((int)Math.Min(1000, Math.Max(progressForTargets, progressForDistance)));

                                    // Cancelling throws out through both catch blocks, so the
                                    // transaction is rolled back, and the progress reset still
                                    // runs.
                                    if (progress.Cancelled)
                                    {
                                        throw new TransactionCancelledException();
                                    }
                                }

                                // Inserting before the limit check records the arriving edge even
                                // for the vertex that ends the search.
                                incomingEdges.Insert(pair.Value.Key, pair.Value.Value);

                                // Entries come out in order of estimate, so once one exceeds limit
                                // the remaining entries also exceed it and the search ends,
                                // leaving unreached targets at infinity.
                                if (pair.Key.DistanceEstimate > limit)
                                {
                                    break;
                                }

                                // All target indices are scanned so that several targets sharing
                                // this key are resolved in one step.
                                if (targetStarts.ContainsKey(pair.Value.Key))
                                {
                                    for (int a = 0; a < endSnaps.Length; a++)
                                    {
                                        if (endSnaps[a] != null)
                                        {
                                            bool found = false;
                                            // A level -128 vertex can only complete an
                                            // edge-snapped target at the same coordinates, and a
                                            // real vertex can only complete a vertex-snapped
                                            // target at that StartPoint.
                                            if (pair.Value.Key.Level == -128)
                                            {
                                                if (endSnaps[a].Value.RoutingIndexId >= 0)
                                                {
                                                    Point p = pair.Value.Key.GeoPosition;
                                                    if ((p.X == geoTo[a].X) && (p.Y == geoTo[a].Y))
                                                    {
                                                        found = true;
                                                    }
                                                }
                                            }
                                            else if (endSnaps[a].Value.RoutingIndexId < 0)
                                            {
                                                if (pair.Value.Key.Equals(endSnaps[a].Value.Edge.StartPoint))
                                                {
                                                    found = true;
                                                }
                                            }

                                            if (found)
                                            {
                                                // The route is rebuilt from incomingEdges at the
                                                // moment the target is settled.
                                                // CollectDistanceFactors, when enabled, changes
                                                // distanceFactors while the search is still running,
                                                // but only the not-collecting path reads those
                                                // factors.
                                                vertices[a] = AssembleRoute(incomingEdges, startSnap, geoFrom, endSnaps[a].Value, geoTo[a], routingIndices, layerCache, exactRouteCoords, direction, profile.Type == SpeedProfileType.Walking);
                                                if (collectDistanceFactors)
                                                {
                                                    CollectDistanceFactors(distanceFactors, biasFactor, incomingEdges, startSnap, geoFrom, endSnaps[a].Value, geoTo[a], routingIndices, direction, profile.Type == SpeedProfileType.Walking);
                                                }
                                                result[a] = pair.Key.RealDistance;
                                                otherResult[a] = pair.Key.OtherDistance;
                                                // The target's snap distance follows the same unit
                                                // rule as the origin's: it goes into the kilometer
                                                // result, whichever of the two outputs that is.
                                                if (addSnapDistance)
                                                {
                                                    if (calcMinutes)
                                                    {
                                                        otherResult[a] += endSnaps[a].Value.DistanceToNetwork;
                                                    }
                                                    else
                                                    {
                                                        result[a] += endSnaps[a].Value.DistanceToNetwork;
                                                    }
                                                }

                                                nofFound++;
                                                // The early return still runs both finally blocks,
                                                // so progress is reset and the transaction is
                                                // committed.
                                                if (nofFound == count)
                                                {
                                                    return;
                                                }

                                                // A found target no longer affects CalcAStar, and
                                                // its square counts are released. For example, if
                                                // two targets share a cell, its count drops from 2
                                                // to 1 and the cell stays expandable.
                                                RemoveRoadSnap(endSnaps[a].Value, doesThisKindOfCodeHaveANameOrAreWeAllJustCrazy);
                                                if (useHeuristic)
                                                {
                                                    if (squareCounts != null)
                                                    {
                                                        if (endSnaps[a].Value.PercentAlongEdge < 100.0f)
                                                        {
                                                            uint code = GeometryTools.CalcHilbertCode(endSnaps[a].Value.Edge.StartPoint.GeoPosition);
                                                            // Removal mirrors the insertion with the same 0 and
                                                            // 100 percent rules, so every subcode looked up here
                                                            // was added for this target and the indexer cannot
                                                            // miss.
                                                            for (int b = 0; b < 32; b++)
                                                            {
                                                                uint subcode = code >> b;
                                                                if (squareCounts[b][subcode] == 1)
                                                                {
                                                                    squareCounts[b].Remove(subcode);
                                                                }
                                                                else
                                                                {
                                                                    squareCounts[b][subcode]--;
                                                                }
                                                            }
                                                        }
                                                        if (endSnaps[a].Value.PercentAlongEdge > 0.0f)
                                                        {
                                                            uint code = GeometryTools.CalcHilbertCode(endSnaps[a].Value.Edge.EndPoint.GeoPosition);
                                                            for (int b = 0; b < 32; b++)
                                                            {
                                                                uint subcode = code >> b;
                                                                if (squareCounts[b][subcode] == 1)
                                                                {
                                                                    squareCounts[b].Remove(subcode);
                                                                }
                                                                else
                                                                {
                                                                    squareCounts[b][subcode]--;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                // This is computed once per settled vertex and compared against
                                // each candidate edge's hierarchy level.
                                uint startCode = 0u;
                                if (useHeuristic)
                                {
                                    startCode = GeometryTools.CalcHilbertCode(pair.Value.Key.GeoPosition);
                                }

                                // The index position a becomes the RouterIndex of every edge id
                                // found here. CollectDistanceFactors relies on this to query the
                                // same index when walking back.
                                for (int a = 0; a < routingIndices.Length; a++)
                                {
                                    var index = routingIndices[a] as RoutingIndex;
                                    tempEdges.Clear();
                                    // Pedestrian profiles and IgnoreOneWay use edges in both
                                    // directions. Otherwise FromCenter follows outgoing edges and
                                    // every other direction follows incoming edges.
                                    if (profile.Type == SpeedProfileType.Pedestrian || direction == IsochronDirection.IgnoreOneWay)
                                    {
                                        index.GetTouchingEdges_Impl(pair.Value.Key, tempEdges, transaction);
                                    }
                                    else
                                    {
                                        if (direction == IsochronDirection.FromCenter)
                                        {
                                            index.GetOutgoingEdges_Impl(pair.Value.Key, tempEdges, transaction);
                                        }
                                        else
                                        {
                                            index.GetIncomingEdges_Impl(pair.Value.Key, tempEdges, transaction);
                                        }
                                    }

                                    foreach (RoutingEdge edge in tempEdges)
                                    {
                                        MultiRouterEdgeId key = new MultiRouterEdgeId(a, edge.ExtendedObjectIndex);
                                        // This check runs before the settled and pruning tests, so
                                        // the partial step to a target on this edge is queued even
                                        // when the edge's far end is already settled or pruned.
                                        if (targetEdges.ContainsKey(key))
                                        {
                                            for (int b = 0; b < endSnaps.Length; b++)
                                            {
                                                if ((endSnaps[b] != null) && (endSnaps[b].Value.RoutingIndexId == a) && (endSnaps[b].Value.Edge.ExtendedObjectIndex == edge.ExtendedObjectIndex))
                                                {
                                                    // PercentAlongEdge is measured from StartPoint. When
                                                    // entering from the other end the complement is
                                                    // used. For example, a target at 30 percent entered
                                                    // from EndPoint costs 0.7 of the edge.
                                                    float percentDist = endSnaps[b].Value.PercentAlongEdge / 100.0f;

                                                    if (!endSnaps[b].Value.Edge.StartPoint.Equals(pair.Value.Key))
                                                    {
                                                        percentDist = 1.0f - percentDist;
                                                    }

                                                    // The key's real cost is also its estimate, like the
                                                    // same-edge case at the origin. The predecessor id
                                                    // packs this vertex's level and position, because
                                                    // the target point is not a vertex with its own
                                                    // arriving edge.
                                                    float dist = percentDist * (calcMinutes ? edge.Minutes(profile) : edge.Kilometers) * EdgeFactor(distanceFactors, !collectDistanceFactors, edge.ExtendedObjectIndex);
                                                    dist += pair.Key.RealDistance;

                                                    float otherDist = percentDist * (!calcMinutes ? edge.Minutes(profile) : edge.Kilometers) * EdgeFactor(distanceFactors, !collectDistanceFactors, edge.ExtendedObjectIndex);
                                                    otherDist += pair.Key.OtherDistance;
                                                    queue.Enqueue(new AStarDistance(dist, dist, otherDist), new KeyValuePair<RoutingVertex, MultiRouterEdgeId>(new RoutingVertex(geoTo[b], (sbyte)-128), new MultiRouterEdgeId(pair.Value.Key.Level, PointToLong(pair.Value.Key.GeoPosition))));
                                                }
                                            }
                                        }


                                        // Settled end vertices are skipped. A stale entry would be
                                        // discarded on dequeue anyway, and this keeps the queue
                                        // smaller.
                                        if (incomingEdges.ContainsKey(edge.EndPoint))
                                        {
                                            continue;
                                        }

                                        // Edges with a hierarchy level from 0 to 31 are pruned
                                        // unless the current vertex's shifted code is still
                                        // present in squareCounts at that level. Levels outside
                                        // that range are never pruned.
                                        if (useHeuristic)
                                        {
                                            if ((squareCounts != null) && (edge.HierarchyLevel >= 0) && (edge.HierarchyLevel < 32))
                                            {
                                                if (!squareCounts[edge.HierarchyLevel].ContainsKey(startCode >> edge.HierarchyLevel))
                                                {
                                                    continue;
                                                }
                                            }
                                        }

                                        // The primary and secondary costs use the opposite units,
                                        // and each is scaled by the same edge factor.
                                        float dist2 = calcMinutes ? edge.Minutes(profile) : edge.Kilometers;
                                        dist2 *= EdgeFactor(distanceFactors, !collectDistanceFactors, edge.ExtendedObjectIndex);
                                        dist2 += pair.Key.RealDistance;

                                        float otherdist = !calcMinutes ? edge.Minutes(profile) : edge.Kilometers;
                                        otherdist *= EdgeFactor(distanceFactors, !collectDistanceFactors, edge.ExtendedObjectIndex);
                                        otherdist += pair.Key.OtherDistance;

                                        // The key records which index and edge led to
                                        // edge.EndPoint, so the route can later be walked back
                                        // edge by edge.
                                        queue.Enqueue(CalcAStar(dist2, otherdist, edge.EndPoint, doesThisKindOfCodeHaveANameOrAreWeAllJustCrazy, factor), new KeyValuePair<RoutingVertex, MultiRouterEdgeId>(edge.EndPoint, key));
                                    }
                                }
                            }
                        }
                    }
                }
                finally
                {
                    // The progress reset runs on normal end, early return and exceptions alike.
                    if (progress != null)
                        progress.FireReset();
                }
            }
            catch
            {
                routingIndex.RollbackTransaction();
                throw;
            }
            finally
            {
                routingIndex.CommitTransaction();
            }

        }

        /// <summary>
        /// Returns the stored factor for an edge, or 1 when factors are switched off, absent or
        /// have no entry. Callers pass !collectDistanceFactors, so factors scale costs only while
        /// they are not being collected.
        /// </summary>
        private float EdgeFactor(Dictionary<long, float> distanceFactors, bool useFactors, long extendedEdgeId)
        {
            if (!useFactors)
            {
                return 1.0f;
            }

            if (distanceFactors == null)
            {
                return 1.0f;
            }

            if (!distanceFactors.ContainsKey(extendedEdgeId))
            {
                return 1.0f;
            }

            return distanceFactors[extendedEdgeId];
        }

        /// <summary>
        /// This overload works like the one above, but selects one dictionary from an array by
        /// index. A null array or a null slot yields 1, and an out-of-range index throws.
        /// </summary>
        private float EdgeFactor(Dictionary<long, float>[] distanceFactors, int index, long extendedEdgeId)
        {
            if (distanceFactors == null)
            {
                return 1.0f;
            }

            if (distanceFactors[index] == null)
            {
                return 1.0f;
            }

            if (!distanceFactors[index].ContainsKey(extendedEdgeId))
            {
                return 1.0f;
            }

            return distanceFactors[index][extendedEdgeId];
        }

        /// <summary>
        /// Walks the found route from the target back to the origin through incomingEdges and
        /// multiplies biasFactor into the factor of each edge passed, including the origin's and
        /// the target's snapped edges when they are edges. The walk stops when it reaches
        /// fromVertex, when a predecessor id has a negative RouterIndex (the origin marker), or
        /// silently when the recorded edge is not among the vertex's incoming edges.
        /// </summary>
        private void CollectDistanceFactors(Dictionary<long, float> distanceFactors, float biasFactor, CachedBTree<RoutingVertex, MultiRouterEdgeId> incomingEdges, RoutingIndex.RoadSnap from, System.Drawing.Point startPoint, RoutingIndex.RoadSnap to, System.Drawing.Point endPoint, IRoutingIndex[] routingIndices, IsochronDirection direction, bool pedestrian)
        {
            // For an edge snap at the origin, fromVertex is a synthetic point that never matches a
            // real vertex, so the walk ends on the origin marker and charges from.Edge instead.
            var fromVertex = new RoutingVertex(startPoint, (sbyte)-128);
            if (from.RoutingIndexId < 0)
            {
                fromVertex = from.Edge.StartPoint;
            }
            var toVertex = to.Edge.StartPoint;
            if (to.RoutingIndexId < 0)
            {
                // The target is a vertex here. Each step reads its arriving edge id and moves to
                // the opposite end of that edge.
                while (!toVertex.Equals(fromVertex))
                {
                    bool found;
                    var edge = incomingEdges.Search(toVertex, out found);
                    // A negative RouterIndex is the origin seed, so the origin's own edge receives
                    // the bias and the walk ends.
                    if (edge.RouterIndex < 0)
                    {
                        InsertMultiplier(distanceFactors, from.Edge.ExtendedObjectIndex, biasFactor);
                        break;
                    }
                    InsertMultiplier(distanceFactors, edge.ExtendedObjectIndex, biasFactor);
                    found = false;
                    // The edge with the recorded ExtendedObjectIndex is searched among the
                    // vertex's incoming edges in the recorded index. The next vertex is whichever
                    // endpoint is not the current one.
                    foreach(RoutingEdge incoming in routingIndices[edge.RouterIndex].GetIncomingEdges(toVertex, true))
                    {
                        if (incoming.ExtendedObjectIndex != edge.ExtendedObjectIndex)
                        {
                            continue;
                        }
                        if (toVertex.Equals(incoming.StartPoint))
                        {
                            toVertex = incoming.EndPoint;
                        }
                        else
                        {
                            toVertex = incoming.StartPoint;
                        }
                        found = true;
                        break;
                    }
                    if (!found)
                    {
                        return;
                    }
                }
            }
            else
            {
                // When the origin and target lie on the same edge, only that edge is biased,
                // matching the direct same-edge entry queued at the start of the search.
                if (from.RoutingIndexId == to.RoutingIndexId && from.Edge.ExtendedObjectIndex == to.Edge.ExtendedObjectIndex)
                {
                    InsertMultiplier(distanceFactors, from.Edge.ExtendedObjectIndex, biasFactor);
                    return;
                }
                bool found;
                // The synthetic target vertex's record holds the entry vertex, not an edge: its
                // RouterIndex holds the level and its ExtendedObjectIndex the packed position.
                var edge = incomingEdges.Search(new RoutingVertex(endPoint, (sbyte)-128), out found);
                InsertMultiplier(distanceFactors, to.Edge.ExtendedObjectIndex, biasFactor);
                // The walk resumes at the real vertex through which the target edge was entered,
                // after the target's own edge has been biased.
                toVertex = new RoutingVertex(LongToPoint(edge.ExtendedObjectIndex), (sbyte)edge.RouterIndex);
                while (!toVertex.Equals(fromVertex))
                {
                    found = false;
                    edge = incomingEdges.Search(toVertex, out found);
                    if (edge.RouterIndex < 0)
                    {
                        InsertMultiplier(distanceFactors, from.Edge.ExtendedObjectIndex, biasFactor);
                        break;
                    }
                    InsertMultiplier(distanceFactors, edge.ExtendedObjectIndex, biasFactor);
                    found = false;
                    foreach (RoutingEdge incoming in routingIndices[edge.RouterIndex].GetIncomingEdges(toVertex, true))
                    {
                        if (incoming.ExtendedObjectIndex != edge.ExtendedObjectIndex)
                        {
                            continue;
                        }
                        if (toVertex.Equals(incoming.StartPoint))
                        {
                            toVertex = incoming.EndPoint;
                        }
                        else
                        {
                            toVertex = incoming.StartPoint;
                        }
                        found = true;
                        break;
                    }
                    if (!found)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Multiplies rather than replaces, so repeated collection compounds. For example, with
        /// bias 1.5, an absent edge becomes 1.5 and an edge already at 2 becomes 3.
        /// </summary>
        private void InsertMultiplier(Dictionary<long, float> distanceFactors, long extendedEdgeId, float biasFactor)
        {
            if (distanceFactors.ContainsKey(extendedEdgeId))
            {
                distanceFactors[extendedEdgeId] *= biasFactor;
            }
            else
            {
                distanceFactors[extendedEdgeId] = biasFactor;
            }
        }

        /// <summary>
        /// Adds only the endpoints a snap can use: StartPoint unless the snap sits at 100 percent,
        /// and EndPoint unless it sits at 0 percent.
        /// </summary>
        private void AddRoadSnap(RoutingIndex.RoadSnap roadSnap, NearestNeighborIndex nni)
        {
            if (roadSnap.PercentAlongEdge < 100.0f)
            {
                nni.Add(roadSnap.Edge.StartPoint.GeoPosition);
            }
            if (roadSnap.PercentAlongEdge > 0.0f)
            {
                nni.Add(roadSnap.Edge.EndPoint.GeoPosition);
            }
        }

        /// <summary>
        /// Mirrors AddRoadSnap with the same percentage tests, so exactly the positions added for
        /// this snap are removed.
        /// </summary>
        private void RemoveRoadSnap(RoutingIndex.RoadSnap roadSnap, NearestNeighborIndex nni)
        {
            if (roadSnap.PercentAlongEdge < 100.0f)
            {
                nni.Remove(roadSnap.Edge.StartPoint.GeoPosition);
            }
            if (roadSnap.PercentAlongEdge > 0.0f)
            {
                nni.Remove(roadSnap.Edge.EndPoint.GeoPosition);
            }
        }
    }
}
