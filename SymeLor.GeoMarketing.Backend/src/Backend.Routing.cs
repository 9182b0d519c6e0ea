/*
 * Expands road networks from one or more centers and assembles routes over several routing indices
 * at once. CalcRouting runs a Dijkstra-style expansion for all centers in one shared priority
 * queue of routing events. As the front moves, it spreads each edge's potential linearly over
 * distance and closes a zone when its distance or potential bound is reached; PotentialCut finds
 * the exact cut distance. Each expanded edge is written to its center's writer, while
 * ProgressFraction turns distance and allocated potential into a progress value. RouteOutward is a
 * plain bounded Dijkstra that collects reached vertices and their bounding box. AssembleRoute
 * walks an incoming-edge tree backwards from the end point, clips edge geometry with
 * GetRouteSegment, and cleans and reverses the list with FinishRoute.
 */
using System;
using System.Collections.Generic;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using System.Drawing;
using System.IO;

namespace SymeLor.GeoMarketing.Backend
{
    /// <summary>
    /// Low level implementation of the SymeLor GeoMarketing application programming interface.
    /// </summary>
    public partial class Backend : IBackend
    {
        /// <summary>
        /// Original Dijkstra without starting circle
        /// </summary>
        private void CalcRouting(IRoutingIndex[] routingIndices, IsochronCalcMode calcMode, IsochronDirection direction, IsochronBounds bounds, SpeedProfile profile, BoundingBox[] maximumBBox, Transaction ta, RouteCouplingIndex[] couplingIndices, float[,] distanceBounds, double[,,] zonePotentials, double[][] openPotentials,
            double[][] allocatedPotentials, Dictionary<long, Column[]> potentialColumnCache, CachedBTree<MultiRouterEdgeId, float> edgeHandled, BinaryWriter[] writers, EventProgressParam epp, PriorityQueue<float, RoutingEvent> pQueue, int progressOffset, Dictionary<long, float>[] distanceFactors)
        {
            #region init

            // Pedestrian profiles may use every edge in both directions, so one-way restrictions
            // are dropped before any edge lookup; the override only changes the local parameter
            // for this call.
            if (profile != null && profile.Type == SpeedProfileType.Pedestrian)
            {
                direction = IsochronDirection.IgnoreOneWay;
            }

            // Vertices that have already spread their edges, so each vertex is expanded once; the
            // tree is created per call and disposed after the loop and the final bound adjustment.
            using (CachedBTree<RoutingVertex, bool> foundVertices = new CachedBTree<RoutingVertex, bool>(CacheManager, false))
            {
                List<RoutingEdge> edges = new List<RoutingEdge>();
                // Per-center state, indexed by CenterIndex and sized by the number of centers in
                // openPotentials: the zone currently being filled. Once it reaches
                // bounds.ZoneCount the center is finished and its remaining events are discarded.
                int[] zoneIdx = new int[openPotentials.Length];
                // Distance at which the center's previous zone was cut. Open edges that started
                // before it only contribute their part beyond it, so potential already moved into
                // an earlier zone is not counted twice.
                float[] lastBound = new float[openPotentials.Length];
                // Distance of the latest event that allocated potential for the center, or of the
                // last cut; PotentialCut receives it as a floor, so a new zone boundary never lies
                // before potential that was already booked.
                float[] lastOrigBound = new float[openPotentials.Length];
                // Scratch buffer for one edge's potential per dimension, reused for every expanded
                // edge, which is why events take a copy. Without coupling indices nothing writes
                // into it, so it stays all zero and edges carry no potential.
                double[] edgePotential = new double[bounds.DimensionCount];

                // determine whether a potential was found for a certain center
                bool[] centerFound = new bool[distanceBounds.GetLength(0)];
                // Reused list of point potentials lying on the current edge; it is only filled
                // through the coupling indices.
                List<RouteCouplingIndex.PointPotential> ptPotentials = new List<RouteCouplingIndex.PointPotential>();

                #endregion

                // The head event is first only peeked: a zone may have to close at a distance
                // before this event, and that cut must be applied while the event's own edge is
                // still counted among the open edges in the queue.
                while (pQueue.Count > 0)
                {
                    // Key and center of the head event; all zone bookkeeping in this pass applies
                    // to that center only.
                    float distance = pQueue.Peek().Key;
                    int centerIdx = pQueue.Peek().Value.CenterIndex;
                    // A center counts as found once any of its events reaches the head; only found
                    // centers get their remaining zone bounds adjusted after the loop.
                    centerFound[centerIdx] = true;
                    if (zoneIdx[centerIdx] >= bounds.ZoneCount)
                    {
                        // Events of a center whose zones are all closed are dropped unexpanded, so
                        // that center's front stops while other centers keep growing.
                        pQueue.Dequeue();
                        continue;
                    }

                    #region progress

                    // Progress is reported from the head distance before anything is consumed; a
                    // cancellation request ends the calculation with
                    // TransactionCancelledException.
                    double progress = ProgressFraction(distance, allocatedPotentials, bounds);
                    epp.FireStep(progressOffset + (int)(100.0 * progress));
                    if (epp.Cancelled)
                    {
                        throw new TransactionCancelledException();
                    }

                    #endregion

                    // test if there is a complete zone - $CaseStudy: code will run much faster if we poll after computing one zone
                    float cutDistance = PotentialCut(pQueue, zoneIdx[centerIdx], distance, allocatedPotentials[centerIdx], openPotentials[centerIdx],
                        bounds, centerIdx, lastBound[centerIdx], lastOrigBound[centerIdx]);

                    // PotentialCut gives the distance where the current zone must end, never
                    // beyond the head distance. While that cut is below the head, the zone closes
                    // there: every open edge of this center hands over its slice from max(start,
                    // lastBound) to the cut, and the next zone is tested against the same head, so
                    // several zones can close before one event is consumed.
                    while (distance > cutDistance)
                    {
                        // Only graph-vertex events of this center with a non-negative router index
                        // stand for partly travelled edges; point potential events are allocated
                        // whole when they are dequeued.
                        foreach (PriorityQueue<float, RoutingEvent>.Item queueItem in pQueue.EnumerateAll())
                        {
                            if (queueItem.Object.Type == RoutingEventType.GraphVertex && queueItem.Object.EdgeId.RouterIndex >= 0
                                && queueItem.Object.CenterIndex == centerIdx)
                            {
                                float edgeNewStart = Math.Max(queueItem.Object.EdgeStartDistance, lastBound[centerIdx]);
                                // Share of the edge between its effective start and the cut.
                                // Example: an edge from 10 to 20 with potential 50, lastBound 12
                                // and cut 15 gives (15-12)/10 = 0.3, so 15 moves from open to
                                // allocated and into the closing zone.
                                double potentialFraction = (cutDistance - edgeNewStart) / (queueItem.Object.EdgeEndDistance - queueItem.Object.EdgeStartDistance);
                                for (int i = 0; i < queueItem.Object.TotalEdgePotential.Length; i++)
                                {
                                    double cutPotential = potentialFraction * queueItem.Object.TotalEdgePotential[i];
                                    openPotentials[centerIdx][i] -= cutPotential;
                                    allocatedPotentials[centerIdx][i] += cutPotential;
                                    zonePotentials[centerIdx, zoneIdx[centerIdx], i] += cutPotential;
                                }
                            }
                        }

                        // Every later zone starts with this cut as its bound; the Max update after
                        // each dequeued event only grows it from here, so no later bound falls
                        // below the cut.
                        for (int i = zoneIdx[centerIdx]; i < bounds.ZoneCount; i++)
                        {
                            distanceBounds[centerIdx, i] = cutDistance;
                        }
                        // Both markers move to the cut so the next zone counts open edges only
                        // from this distance and can never be cut earlier.
                        lastBound[centerIdx] = cutDistance;
                        lastOrigBound[centerIdx] = cutDistance;
                        zoneIdx[centerIdx]++;
                        // With the last zone closed the center is finished; the check after the
                        // loop then drops the head event.
                        if (zoneIdx[centerIdx] >= bounds.ZoneCount)
                        {
                            break;
                        }

                        cutDistance = PotentialCut(pQueue, zoneIdx[centerIdx], distance, allocatedPotentials[centerIdx],
                            openPotentials[centerIdx], bounds, centerIdx, lastBound[centerIdx], lastOrigBound[centerIdx]);
                    }

                    if (zoneIdx[centerIdx] >= bounds.ZoneCount)
                    {
                        pQueue.Dequeue();
                        continue;
                    }

                    // Now the head is consumed; its key extends the current zone's bound. For an
                    // edge met by two fronts this key is the meeting distance, not the edge's far
                    // end.
                    KeyValuePair<float, RoutingEvent> currentItem = pQueue.Dequeue();
                    float distance2 = currentItem.Key;
                    RoutingEvent current = currentItem.Value;
                    distanceBounds[centerIdx, zoneIdx[centerIdx]] = Math.Max(distanceBounds[centerIdx, zoneIdx[centerIdx]], distance2);

                    // Graph-vertex events carry an edge slice and a vertex to expand; every other
                    // event type is a point potential, handled in the else branch.
                    if (current.Type == RoutingEventType.GraphVertex)
                    {
                        #region update route potential

                        // The event's edge hands the slice from max(start, lastBound) up to the
                        // event's key to the zone. Example: an edge from 10 to 20 whose event was
                        // moved to a meeting point at 15 allocates (15-10)/10 = 0.5 here, one half
                        // per front.
                        if (current.EdgeId.RouterIndex >= 0)
                        {
                            float edgeNewStart = Math.Max(current.EdgeStartDistance, lastBound[centerIdx]);
                            double potentialFraction = (distance2 - edgeNewStart) / (current.EdgeEndDistance - current.EdgeStartDistance);
                            for (int i = 0; i < current.TotalEdgePotential.Length; i++)
                            {
                                double cutPotential = potentialFraction * current.TotalEdgePotential[i];
                                openPotentials[centerIdx][i] -= cutPotential;
                                allocatedPotentials[centerIdx][i] += cutPotential;
                                zonePotentials[centerIdx, zoneIdx[centerIdx], i] += cutPotential;
                                // The floor for later cuts follows this allocation.
                                lastOrigBound[centerIdx] = distance2;
                            }
                        }

                        #endregion

                        // Vertices with Level -128 are never expanded, and any other vertex is
                        // expanded only once; later events reaching it still allocate their edge
                        // slice above but spread no edges.
                        if (current.EndVertex.Level > -128 && !foundVertices.ContainsKey(current.EndVertex))
                        {
                            #region increase distance

                            foundVertices.Insert(current.EndVertex, false);
                            // Edges come from every routing index; the pair of index position and
                            // object index is the edge id used in edgeHandled and in queued
                            // events.
                            for (int routerIdx = 0; routerIdx < routingIndices.Length; routerIdx++)
                            {
                                edges.Clear();
                                ((RoutingIndex)routingIndices[routerIdx])
                                    .GetEdges_Impl(current.EndVertex, edges, direction, ta);
                                foreach (RoutingEdge edge in edges)
                                {
                                    MultiRouterEdgeId edgeId = new MultiRouterEdgeId(routerIdx, edge.ExtendedObjectIndex);
                                    // An edge is expanded when it is new, or when this front reaches
                                    // its end before the front that took it has passed it: then the
                                    // two meet on the edge (below). A passed edge is done, so its
                                    // potential is not added a second time.
                                    bool handled;
                                    // The stored value is the edge's handling distance, either its
                                    // far end or a meeting point. The key holds no center, so
                                    // fronts of different centers also meet on an edge.
                                    if (!edgeHandled.ContainsKey(edgeId) || edgeHandled.Search(edgeId, out handled) > distance2)
                                    {
                                        #region update edge potential

                                        // The edge's potential per column of bounds.ColumnNames is
                                        // read through the coupling indices into edgePotential,
                                        // with potentialColumnCache passed along.
                                        if (couplingIndices != null)
                                        {
                                            RouteCouplingIndex.GetDistributedPotentialValues(couplingIndices,
                                                routingIndices[routerIdx], edge.ExtendedObjectIndex, bounds.ColumnNames, potentialColumnCache, edgePotential);
                                        }

                                        #endregion

                                        #region new end distance

                                        // Only the kilometer and minute modes set a length; any
                                        // other mode leaves 0. The factor from distanceFactors for
                                        // this event's center then scales the length.
                                        float edgeLength = 0;
                                        switch (calcMode)
                                        {
                                            case IsochronCalcMode.Kilometers: edgeLength = edge.Kilometers; break;
                                            case IsochronCalcMode.Minutes: edgeLength = edge.Minutes(profile); break;
                                        }
                                        edgeLength *= EdgeFactor(distanceFactors, current.CenterIndex, edge.ExtendedObjectIndex);

                                        // Distance at which this front would reach the far end;
                                        // the event keeps it as its end distance even when the
                                        // handling distance moves to a meeting point.
                                        float newDistance = currentItem.Key + edgeLength;
                                        float edgeHandleDistance = newDistance;

                                        #endregion

                                        #region write polyline

                                        // Each edge passing the check above is written to this
                                        // center's writer with its distance range and potential,
                                        // including edges another front took first.
                                        WriteEdge(writers[centerIdx], routerIdx, edge.ExtendedObjectIndex, edge.EndPoint.GeoPosition, distance2, newDistance, edgePotential);

                                        #endregion

                                        bool isRouteEnd = false;
                                        // The edge was taken by a front that has not passed it
                                        // yet; it is not recorded again, and its potential is not
                                        // added to open potential a second time.
                                        if (edgeHandled.ContainsKey(edgeId))
                                        {
                                            #region update distance of other ends

                                            // lower distance will be used without update distance

                                            bool found = false;
                                            float otherDistance = edgeHandled.Search(edgeId, out found);
                                            if (otherDistance > distance2)
                                            {
                                                // The fronts meet halfway in distance: if the other
                                                // front entered at s1 with length L it stored s1 +
                                                // L, and the meeting point t solves (t - s1) + (t -
                                                // distance2) = L. Example: the other front enters at
                                                // 5 over length 20 (stored 25) and this front at 15;
                                                // they meet at 20.
                                                edgeHandleDistance = (distance2 + otherDistance) / 2.0f;

                                                // Update all remaining potentials with new handling distance
                                                // not just those with larger distance
                                                // $CaseStudy: this is necessary because of the way original Dijkstra works without starting circle
                                                foreach (PriorityQueue<float, RoutingEvent>.Item item in pQueue.EnumerateAll())
                                                {
                                                    RoutingEvent candidate = item.Object;

                                                    MultiRouterEdgeId candidateId = candidate.EdgeId;
                                                    // Every queued event on this edge is rescheduled,
                                                    // whatever its center.
                                                    if (candidateId.Equals(edgeId))
                                                    {
                                                        #region fix route end

                                                        if (item.Object.Type == RoutingEventType.PotentialVertex)
                                                        {
                                                            if (item.Priority > edgeHandleDistance)
                                                            {
                                                                // A point potential beyond the meeting point is now
                                                                // reached first from this side: the value passed is
                                                                // distance2 + otherDistance - priority, its position
                                                                // mirrored about the meeting point (meet 20,
                                                                // priority 24 gives 16), and the event is given to
                                                                // this center.
                                                                float priorityDelta = distance2 + otherDistance - item.Priority;
                                                                RoutingEvent newVertex = item.Object;
                                                                newVertex.CenterIndex = centerIdx;
                                                                pQueue.RaiseItemPriority(item.InternalIndex, priorityDelta, newVertex);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // The other front's edge event moves to the meeting
                                                            // distance, so it allocates only its own half of the
                                                            // edge.
                                                            pQueue.RaiseItemPriority(item.InternalIndex, edgeHandleDistance, item.Object);
                                                        }

                                                        #endregion
                                                    }
                                                }
                                            }

                                            #endregion
                                        }
                                        else
                                        {
                                            #region distribute edge potential

                                            // First expansion of this edge: its full potential
                                            // becomes open for this center until edge events
                                            // allocate it slice by slice.
                                            for (int i = 0; i < edgePotential.Length; i++)
                                            {
                                                openPotentials[centerIdx][i] += edgePotential[i];
                                            }

                                            RoutingVertex endVertex = edge.EndPoint;
                                            // A loop edge that ends at the vertex it leaves is
                                            // travelled from both ends by the same front, so it is
                                            // handled at half its length and its event is queued
                                            // twice below, each copy allocating one half.
                                            if (endVertex.Equals(current.EndVertex))
                                            {
                                                // insert special event when start vertex is connected to end vertex
                                                isRouteEnd = true;
                                                edgeHandleDistance = currentItem.Key + 0.5f * edgeLength;
                                            }

                                            #endregion

                                            #region insert point potentials

                                            if (couplingIndices != null)
                                            {
                                                RouteCouplingIndex.GetPointPotentialValues(couplingIndices, routingIndices[routerIdx], edge.ExtendedObjectIndex, bounds.ColumnNames, potentialColumnCache, ptPotentials);
                                            }
                                            foreach (RouteCouplingIndex.PointPotential ptp in ptPotentials)
                                            {
                                                RoutingEvent pv = new RoutingEvent();
                                                pv.Type = RoutingEventType.PotentialVertex;
                                                pv.CenterIndex = centerIdx;
                                                pv.TotalEdgePotential = ptp.Potentials;
                                                pv.EdgeId = edgeId;
                                                pv.RciIndex = ptp.RciIndex;
                                                pv.ExtendedObjectIndex = ptp.ExtendedObjectIndex;

                                                // EdgeFraction is a percentage along the edge.
                                                // Example: key 10, length 8, fraction 75 gives 16;
                                                // on a loop edge handled at 14 that lies past the
                                                // handling point, so it is measured from the other
                                                // end as 10 + 0.25 * 8 = 12.
                                                float pvdist = currentItem.Key + ptp.EdgeFraction / 100.0f * edgeLength;
                                                if (pvdist > edgeHandleDistance)
                                                {
                                                    // happens when vehicle routing closes a loop - $CaseStudy
                                                    pvdist = currentItem.Key + ((100.0f - ptp.EdgeFraction) / 100.0f * edgeLength);
                                                }

                                                // Point potentials become their own events and are
                                                // allocated whole at this distance, not spread over
                                                // the edge.
                                                pQueue.Enqueue(pvdist, pv);
                                            }

                                            #endregion

                                            // Only the first front records a handling distance; a
                                            // meeting front leaves the stored value as it is.
                                            edgeHandled.Insert(edgeId, edgeHandleDistance);
                                        }

                                        #region update zone bbox

                                        // Each expanded edge end widens this center's bounding
                                        // box.
                                        maximumBBox[centerIdx].Add(edge.EndPoint.GeoPosition);

                                        #endregion

                                        #region enqueue next vertex

                                        // The event for the far vertex is keyed by the handling
                                        // distance, far end or meeting point, and carries the
                                        // edge's start and end distances for slicing its
                                        // potential.
                                        RoutingEvent ev = new RoutingEvent();
                                        ev.Type = RoutingEventType.GraphVertex;
                                        ev.CenterIndex = centerIdx;
                                        // A copy, because edgePotential is overwritten for the
                                        // next edge.
                                        ev.TotalEdgePotential = edgePotential.Clone() as double[];
                                        ev.EdgeStartDistance = currentItem.Key;
                                        ev.EdgeEndDistance = newDistance;
                                        ev.EdgeId = edgeId;
                                        ev.EndVertex = edge.EndPoint;

                                        pQueue.Enqueue(edgeHandleDistance, ev);
                                        if (isRouteEnd)
                                        {
                                            // Second copy for a loop edge, so both halves get
                                            // allocated.
                                            pQueue.Enqueue(edgeHandleDistance, ev);
                                        }

                                        #endregion
                                    }
                                }
                            }

                            #endregion
                        }
                    }
                    else
                    {
                        #region discrete potential

                        // A point potential is written with the bitwise complement of its coupling
                        // index as router index, a negative value that sets it apart from edges,
                        // and with a zero-length distance range. Its potential was never open, so
                        // it goes straight to allocated and the current zone.
                        WriteEdge(writers[centerIdx], ~current.RciIndex, current.ExtendedObjectIndex, new Point(), distance2, distance2, current.TotalEdgePotential);
                        for (int i = 0; i < current.TotalEdgePotential.Length; i++)
                        {
                            allocatedPotentials[centerIdx][i] += current.TotalEdgePotential[i];
                            zonePotentials[centerIdx, zoneIdx[centerIdx], i] += current.TotalEdgePotential[i];
                            lastOrigBound[centerIdx] = distance2;
                        }

                        #endregion
                    }
                }

                #region adapt last bounds

                // Zones not closed by a cut get final bounds. A zone whose bound grew past the
                // previous one takes its configured distance bound when finite; one that did not
                // grow gets infinity. Example: bounds 5, 8, 8 with zoneIdx 1 and configured 6, 10,
                // 15: zone 1 becomes 10, then zone 2 (8 not above 10) becomes infinity.
                for (int i = 0; i < distanceBounds.GetLength(0); i++)
                {
                    if (centerFound[i])
                    {
                        for (int j = zoneIdx[i]; j < distanceBounds.GetLength(1); j++)
                        {
                            // The previous zone's bound is read after it may have been replaced in
                            // this loop; zone 0 compares against 0.
                            float prevZone = (j == 0) ? 0 : distanceBounds[i, j - 1];
                            if (distanceBounds[i, j] > prevZone)
                            {
                                if (!float.IsInfinity(bounds.GetDistanceBound(j)))
                                {
                                    distanceBounds[i, j] = bounds.GetDistanceBound(j);
                                }
                            }
                            else
                            {
                                distanceBounds[i, j] = float.PositiveInfinity;
                            }
                        }
                    }
                }

                #endregion
            }
        }

        /// <summary>
        /// Computes a value between 0 and 1 to indicate percentage progress of isochron or thematic calculation.
        /// </summary>
        /// <param name="distance">Distance from first center</param>
        /// <param name="allocatedPotentials">set of already allocated potentials</param>
        /// <param name="bounds">result parameters</param>
        /// <returns>Proportion of work already done</returns>
        private double ProgressFraction(float distance, double[][] allocatedPotentials, IsochronBounds bounds)
        {
            // progress in distance
            double progress = distance / bounds.GetDistanceBound(bounds.ZoneCount - 1);
            // Squared: a head at half the last zone's distance bound reports 0.25. An infinite
            // last bound makes this part 0.
            progress *= progress;
            if (allocatedPotentials.Length > 0)
            {
                // Finds the first center with an allocated array to learn the number of
                // dimensions.
                int centerIdx = -1;
                for (int i = 0; i < allocatedPotentials.Length; i++)
                {
                    if (allocatedPotentials[i] != null)
                    {
                        centerIdx = i;
                        break;
                    }
                }

                // With no non-null center entry the method returns 0, even when distance progress
                // is above 0.
                if (centerIdx < 0)
                {
                    return 0;
                }

                // progress in potentials
                for (int totalIdx = 0; totalIdx < allocatedPotentials[centerIdx].Length; totalIdx++)
                {
                    // For each dimension the slowest center counts, and the result is the largest
                    // of the distance progress and these per-dimension minima. Example: distance
                    // progress 0.25 and one dimension with 30 and 60 allocated against a last
                    // bound of 100 gives max(0.25, 0.3) = 0.3.
                    double currPotProg = 1.0;
                    for (int centerIndex = 0; centerIndex < allocatedPotentials.Length; centerIndex++)
                    {
                        if (allocatedPotentials[centerIndex] != null)
                        {
                            currPotProg =
                                Math.Min(currPotProg,
                                    allocatedPotentials[centerIndex][totalIdx] /
                                    bounds.GetPotentialBound(bounds.ZoneCount - 1, totalIdx));
                        }
                    }
                    progress = Math.Max(progress, currPotProg);
                }
            }
            // show at most 100% on forced resize
            return Math.Min(progress, 1.0);
        }

        /// <summary>
        /// Adapts a new distance zone limit depending on potentials.
        /// </summary>
        /// <param name="queue">vertices to process in next steps</param>
        /// <param name="currentZone">currently computed zone</param>
        /// <param name="nextEvent">next event to process</param>
        /// <param name="allocatedPotentials">already allocated potentials per edge</param>
        /// <param name="openPotentials">already reached potentials per edge</param>
        /// <param name="bounds">specification of minimum distances and minimum potentials per zone</param>
        /// <param name="centerIdx">current center bit code</param>
        /// <returns>max distance per edge</returns>
        private float PotentialCut(PriorityQueue<float, RoutingEvent> queue, int currentZone, float nextEvent,
            double[] allocatedPotentials, double[] openPotentials, IsochronBounds bounds, int centerIdx, float prevZoneBound, float minValue)
        {
            // The cut starts at the zone's distance bound or the head distance, whichever is
            // smaller, and only moves earlier for dimensions whose allocated plus open potential
            // reaches the zone's potential bound.
            double cutDist = Math.Min(bounds.GetDistanceBound(currentZone), nextEvent);
            for (int i = 0; i < allocatedPotentials.Length; i++)
            {
                if (allocatedPotentials[i] + openPotentials[i] >= bounds.GetPotentialBound(currentZone, i))
                {
                    double sumAvgPotential = 0.0; // average potential per distance
                    double sumPotential = 0.0; // potential within open (partial) edges
                    // collect current remaining edges to next event:
                    foreach (PriorityQueue<float, RoutingEvent>.Item queueItem in queue.EnumerateAll())
                    {
                        if (queueItem.Object.Type == RoutingEventType.GraphVertex
                            && queueItem.Object.CenterIndex == centerIdx
                            && queueItem.Object.EdgeId.RouterIndex >= 0)
                        {
                            // Over this center's open edges: density is potential per unit of
                            // distance, and the partial sum is what each edge holds from
                            // max(start, prevZoneBound) up to nextEvent.
                            sumAvgPotential += (queueItem.Object.TotalEdgePotential[i]
                                / (queueItem.Object.EdgeEndDistance - queueItem.Object.EdgeStartDistance));
                            float edgeNewStart = Math.Max(queueItem.Object.EdgeStartDistance, prevZoneBound);
                            sumPotential += queueItem.Object.TotalEdgePotential[i] * (nextEvent - edgeNewStart)
                                            / (queueItem.Object.EdgeEndDistance - queueItem.Object.EdgeStartDistance);
                        }
                    }
                    // If allocated plus partial already exceeds the bound at nextEvent, the excess
                    // divided by the total density steps back to where the bound was reached.
                    // Example: allocated 80, bound 100, one edge 0 to 20 with potential 40,
                    // prevZoneBound 0, nextEvent 15: density 2, partial 30, excess 10, cut 15 - 5
                    // = 10.
                    if (allocatedPotentials[i] + sumPotential >= bounds.GetPotentialBound(currentZone, i))
                    {
                        double missingPotential = allocatedPotentials[i] + sumPotential -
                                                  bounds.GetPotentialBound(currentZone, i);
                        double dist = missingPotential / sumAvgPotential;
                        cutDist = Math.Min(cutDist, nextEvent - dist);
                        // A cut below minValue returns minValue at once, without testing the
                        // remaining dimensions.
                        if (cutDist < minValue)
                        {
                            // don't allow potential cut to be smaller than last distance
                            return minValue;
                        }
                    }
                }
            }
            // Otherwise the smallest cut over all tested dimensions is returned.
            return (float)cutDist;
        }

        /// <summary>
        /// Computes the potentials reached at a given distance position including the partial open edges.
        /// </summary>
        /// <param name="position">distance position to evaluate</param>
        /// <param name="pQueue">vertices to process in next steps</param>
        /// <param name="currentZone">currently computed zone</param>
        /// <param name="allocatedPotentials">already allocated potentials per edge</param>
        /// <param name="openPotentials">already reached potentials per edge</param>
        /// <param name="bounds">specification of minimum distances and minimum potentials per zone</param>
        /// <param name="centerIdx">current center bit code</param>
        /// <param name="prevZoneBound">distance bound of previous zone</param>
        /// <returns>potentials per dimension</returns>
        private double[] PotentialAt(float position, PriorityQueue<float, RoutingEvent> pQueue, int currentZone,
            double[] allocatedPotentials, double[] openPotentials, IsochronBounds bounds, int centerIdx, float prevZoneBound)
        {
            // Per dimension, the allocated potential plus what this center's open edges hold
            // between max(start, prevZoneBound) and position, the same partial sum PotentialCut
            // uses.
            double[] potentials = new double[bounds.DimensionCount];
            for (int i = 0; i < allocatedPotentials.Length; i++)
            {
                double sumPotential = 0.0; // potential within open (partial) edges
                foreach (PriorityQueue<float, RoutingEvent>.Item queueItem in pQueue.EnumerateAll())
                {
                    if (queueItem.Object.Type == RoutingEventType.GraphVertex
                        && queueItem.Object.CenterIndex == centerIdx
                        && queueItem.Object.EdgeId.RouterIndex >= 0)
                    {
                        float edgeNewStart = Math.Max(queueItem.Object.EdgeStartDistance, prevZoneBound);
                        sumPotential += queueItem.Object.TotalEdgePotential[i] * (position - edgeNewStart)
                                        / (queueItem.Object.EdgeEndDistance - queueItem.Object.EdgeStartDistance);
                    }
                }
                // The open edges add linearly in position: an edge from 0 to 20 with potential 40
                // and prevZoneBound 0 contributes 20 at position 10.
                potentials[i] = allocatedPotentials[i] + sumPotential;
            }
            return potentials;
        }

        /// <summary>
        /// Modified implementation of isochrons with starting circle and ordinary Dijkstra.
        /// </summary>
        /// <param name="routingIndices">vertex store used for graph searches</param>
        /// <param name="centerVertex">start position of search</param>
        /// <param name="calcMode">metric of distances</param>
        /// <param name="distance">max distance of search</param>
        /// <param name="profile">speed profile for time calculation</param>
        /// <param name="direction">specifies which kind of edges to use</param>
        /// <param name="foundVertices">Hashtable used for recursion - this avoids stack overflows</param>
        /// <param name="bbox">bounding box of all road vertices in result</param>
        /// <param name="ta">This object collects all transactions for cancellation</param>
        internal void RouteOutward(IRoutingIndex[] routingIndices, RoutingVertex centerVertex, IsochronCalcMode calcMode,
            float distance, SpeedProfile profile, IsochronDirection direction, CachedBTree<RoutingVertex, bool> foundVertices, ref BoundingBox bbox,
            Dictionary<long, float> distanceFactors, Transaction ta)
        {
            // Pedestrians ignore one-way restrictions here as well.
            if (profile != null && profile.Type == SpeedProfileType.Pedestrian)
            {
                direction = IsochronDirection.IgnoreOneWay;
            }
            List<RoutingEdge> edges = new List<RoutingEdge>();
            // Progress runs on its own event object; the finally block resets it even when
            // cancellation throws.
            Progress progress = new Progress("Progress_CalcRoutes", 0, 100, 0);
            EventProgressParam epp = CreateProgress(progress);
            epp.FireStart();
            try
            {
                PriorityQueue<float, RoutingVertex> queue = new PriorityQueue<float, RoutingVertex>(true);
                // Plain Dijkstra from the center: a vertex may be queued several times, but only
                // its first dequeue settles it, because settled vertices are skipped.
                queue.Enqueue(0, centerVertex);
                while (queue.Count > 0)
                {
                    KeyValuePair<float, RoutingVertex> current = queue.Dequeue();
                    {
                        // Progress is the squared share of the maximum distance, capped at 1; a
                        // front at half the distance reports 25.
                        double progressCount = Math.Min(1, current.Key / distance);
                        epp.FireStep((int)(progressCount * progressCount * 100));
                        if (epp.Cancelled)
                        {
                            throw new TransactionCancelledException();
                        }
                    }
                    // Once a dequeued distance exceeds the limit the search stops, leaving that
                    // vertex and the rest of the queue unsettled.
                    if (current.Key > distance)
                    {
                        break;
                    }

                    // Vertices already in foundVertices are skipped, also those inserted before
                    // this call.
                    if (!foundVertices.ContainsKey(current.Value))
                    {
                        bbox.Add(current.Value.GeoPosition);

                        // Inserted before spreading edges, so edges leading back to this vertex
                        // are not queued.
                        foundVertices.Insert(current.Value, true);
                        for (int i = 0; i < routingIndices.Length; i++)
                        {
                            edges.Clear();
                            ((RoutingIndex)routingIndices[i]).GetEdges_Impl(current.Value, edges, direction, ta);
                            foreach (RoutingEdge edge in edges)
                            {
                                float edgeLength = 0;
                                switch (calcMode)
                                {
                                    case IsochronCalcMode.Kilometers: edgeLength = edge.Kilometers; break;
                                    case IsochronCalcMode.Minutes: edgeLength = edge.Minutes(profile); break;
                                }
                                // EdgeFactor is called with true here instead of a center index.
                                edgeLength *= EdgeFactor(distanceFactors, true, edge.ExtendedObjectIndex);
                                // Settled ends are not queued again; unsettled ones may be queued
                                // more than once with different distances.
                                if (!foundVertices.ContainsKey(edge.EndPoint))
                                {
                                    queue.Enqueue(current.Key + edgeLength, edge.EndPoint);
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                epp.FireReset();
            }
        }

        /// <summary>
        /// Snaps a point to a routing vertex: a lookup with true and 0.02f, then, only when that
        /// finds nothing, a second lookup with false and 10f. Returns the vertex position, or null
        /// when both fail.
        /// </summary>
        public Point? GetClosestRoutingVertex(IRoutingIndex[] routingIndices, Point geoPoint)
        {
            RoutingVertex? result = RoutingIndex.NextVertex(routingIndices, geoPoint, true, 0.02f);
            if (!result.HasValue)
            {
                result = RoutingIndex.NextVertex(routingIndices, geoPoint, false, 10f);
            }
            return result.HasValue ? new Point?(result.Value.GeoPosition) : null;
        }

        /// <summary>
        /// Creates coordinate list of a specified route.
        /// </summary>
        /// <param name="incomingEdges">Edges that were found on routes: If both have the same direction they have to travel the same distance</param>
        /// <param name="to">geographical coordinates of last route position</param>
        /// <param name="endPoint">geographical coordinates where tree search began</param>
        /// <param name="direction">The direction in which tree search was done</param>
        /// <param name="pedestrian">whether the result is a pedestrian route or not</param>
        /// <returns>result coordinate list of route</returns>
        private Point[] AssembleRoute(CachedBTree<RoutingVertex, MultiRouterEdgeId> incomingEdges, RoutingIndex.RoadSnap from, Point startPoint, RoutingIndex.RoadSnap to, Point endPoint, IRoutingIndex[] routingIndices, Dictionary<long, Layer> layers, bool exactRoute, IsochronDirection direction, bool pedestrian)
        {
            // Without exact routing the route is just the straight pair of start and end point.
            if (!exactRoute)
            {
                return new Point[] { startPoint, endPoint };
            }
            List<Point> result = new List<Point>();

            // The list is built backwards, from endPoint towards startPoint, and put into
            // start-to-end order by FinishRoute.
            result.Add(endPoint);
            // compute full route after popping most results of queue
            RoutingVertex startVertex = new RoutingVertex(startPoint, -128);
            // The walk stops at startVertex: the start point as a Level -128 vertex, or the start
            // of the from-snap edge when from has a negative RoutingIndexId.
            if (from.RoutingIndexId < 0)
            {
                startVertex = from.Edge.StartPoint;
            }
            RoutingVertex endVertex = to.Edge.StartPoint;
            // When the end snaps to an edge, the list continues with part of that edge.
            if (to.RoutingIndexId >= 0)
            {
                // Start and end on the same edge: only the stretch between the two percentages is
                // needed, and no tree walk is done.
                if (from.RoutingIndexId == to.RoutingIndexId && from.Edge.ExtendedObjectIndex == to.Edge.ExtendedObjectIndex)
                {
                    result.AddRange(GetRouteSegment(from.RoutingIndexId, from.Edge.ExtendedObjectIndex, to.PercentAlongEdge, from.PercentAlongEdge, from.Edge.EndPoint.GeoPosition, routingIndices, layers));
                    result.Add(startPoint);
                    FinishRoute(result);
                    return result.ToArray();
                }
                else
                {
                    // last portion on special road index
                    bool found;
                    // The tree entry of the end point's Level -128 vertex holds a vertex, not an
                    // edge: its object index turned into a point by LongToPoint and its router
                    // index as level. Comparing that vertex with the snap edge's start decides
                    // whether the part from the snap position to 0 or to 100 percent is used.
                    MultiRouterEdgeId ed = incomingEdges.Search(new RoutingVertex(endPoint, -128), out found);
                    endVertex = new RoutingVertex(LongToPoint(ed.ExtendedObjectIndex), (sbyte)ed.RouterIndex);

                    if (endVertex.Equals(to.Edge.StartPoint))
                    {
                        result.AddRange(GetRouteSegment(to.RoutingIndexId, to.Edge.ExtendedObjectIndex, to.PercentAlongEdge, 0, to.Edge.EndPoint.GeoPosition, routingIndices, layers));
                    }
                    else
                    {
                        result.AddRange(GetRouteSegment(to.RoutingIndexId, to.Edge.ExtendedObjectIndex, to.PercentAlongEdge, 100, to.Edge.EndPoint.GeoPosition, routingIndices, layers));
                    }
                }
            }

            // Each step looks up the edge through which endVertex was reached, adds that edge's
            // full geometry and moves to the edge's other end, until startVertex is reached.
            while (!endVertex.Equals(startVertex))
            {
                bool found = false;
                MultiRouterEdgeId ed = incomingEdges.Search(endVertex, out found);

                // A negative router index means the vertex was reached from the from-snap edge;
                // the stretch from the matching edge end to the snap percentage closes the route.
                if (ed.RouterIndex < 0)
                {
                    // from point is on special road index
                    if (endVertex.Equals(from.Edge.StartPoint))
                    {
                        result.AddRange(GetRouteSegment(from.RoutingIndexId, from.Edge.ExtendedObjectIndex, 0, from.PercentAlongEdge, from.Edge.EndPoint.GeoPosition, routingIndices, layers));
                    }
                    else
                    {
                        result.AddRange(GetRouteSegment(from.RoutingIndexId, from.Edge.ExtendedObjectIndex, 100, from.PercentAlongEdge, from.Edge.EndPoint.GeoPosition, routingIndices, layers));
                    }
                    break;
                }

                // Passing endVertex's position as edge end point makes GetRouteSegment orient the
                // points so they start at endVertex and run away from it, matching the backward
                // order.
                result.AddRange(GetRouteSegment(ed.RouterIndex, ed.ExtendedObjectIndex, 100, 0, endVertex.GeoPosition, routingIndices, layers));
                // The next vertex is the end of the matching edge that differs from endVertex.
                // Incoming edges serve routes from the center, outgoing edges routes to the
                // center.
                switch (direction)
                {
                    case IsochronDirection.FromCenter:
                        {
                            foreach (RoutingEdge edge in routingIndices[ed.RouterIndex]
                                .GetIncomingEdges(endVertex, pedestrian))
                            {
                                // Edges are matched by object index only.
                                if (edge.ExtendedObjectIndex == ed.ExtendedObjectIndex)
                                {
                                    // edge found
                                    if (endVertex.Equals(edge.StartPoint))
                                    {
                                        endVertex = edge.EndPoint;
                                    }
                                    else
                                    {
                                        endVertex = edge.StartPoint;
                                    }
                                    break;
                                }
                            }

                            break;
                        }
                    case IsochronDirection.ToCenter:
                        {
                            foreach (RoutingEdge edge in routingIndices[ed.RouterIndex]
                                .GetOutgoingEdges(endVertex, pedestrian))
                            {
                                if (edge.ExtendedObjectIndex == ed.ExtendedObjectIndex)
                                {
                                    // edge found
                                    if (endVertex.Equals(edge.StartPoint))
                                    {
                                        endVertex = edge.EndPoint;
                                    }
                                    else
                                    {
                                        endVertex = edge.StartPoint;
                                    }
                                    break;
                                }
                            }
                            break;
                        }
                    case IsochronDirection.IgnoreOneWay:
                        {
                            // Here the pedestrian flag is always true, so the lookup ignores the
                            // pedestrian argument.
                            foreach (RoutingEdge edge in routingIndices[ed.RouterIndex]
                                .GetIncomingEdges(endVertex, true))
                            {
                                if (edge.ExtendedObjectIndex == ed.ExtendedObjectIndex)
                                {
                                    // edge found
                                    if (endVertex.Equals(edge.StartPoint))
                                    {
                                        endVertex = edge.EndPoint;
                                    }
                                    else
                                    {
                                        endVertex = edge.StartPoint;
                                    }
                                    break;
                                }
                            }
                            break;
                        }
                }
            }

            // The exact start point closes the still backward list.
            result.Add(startPoint);

            // finish
            FinishRoute(result);

            return result.ToArray();
        }

        /// <summary>
        /// Creates route between a given edge [routerIndex] with extObjectIndex and a fromPercent and toPercent.
        /// Also reverses the route if startVertex of edge is not first point of result.
        /// </summary>
        private IEnumerable<Point> GetRouteSegment(int routerIndex, long extObjectIndex, float fromPercent, float toPercent, Point edgeEndPoint, IRoutingIndex[] routingIndices, Dictionary<long, Layer> layers)
        {
            // Cache key: the router index in the upper 32 bits and the upper 32 bits of the object
            // index below; the lower half of this key is also the layer id for the project lookup.
            long layerKey = ((long)routerIndex << 32) | (extObjectIndex >> 32);
            Layer layer = null;
            // Lookups are cached in layers, null results included, so a missing layer is requested
            // once per key.
            if (layers.ContainsKey(layerKey))
            {
                layer = layers[layerKey];
            }
            else
            {
                layer = ((IProjectMember)routingIndices[routerIndex]).Project.GetLayer(Tools.CreateResourceKey(ProjectResourceType.Layer, (int)layerKey)) as Layer;
                layers[layerKey] = layer;
            }
            // An unknown layer contributes no points.
            if (layer == null)
            {
                return new Point[0];
            }
            {
                // The lower 32 bits of the object index select the geo object in the layer; only
                // its first coordinate part is used.
                IGeoObject go = layer.GetGeoObject_Unsorted_Impl((int)extObjectIndex);

                Point[] coord = go.GetCoords(0);
                if (coord.Length == 0)
                {
                    return coord;
                }
                // turn coord array if needed
                if ((edgeEndPoint.X == coord[0].X && edgeEndPoint.Y == coord[0].Y) ^ fromPercent > toPercent)
                {
                    // Reversed when exactly one holds: edgeEndPoint is the first point, or the
                    // segment runs backwards (fromPercent above toPercent). Example: from 100 to 0
                    // with edgeEndPoint as first point keeps the order, so the points start at
                    // edgeEndPoint.
                    Array.Reverse(coord);
                }
                // switch values to make calculations easier
                if (fromPercent > toPercent)
                {
                    // After any reversal the percentages are mirrored so fromPercent is below
                    // toPercent along the array: 100 to 30 becomes 0 to 70.
                    fromPercent = 100 - fromPercent;
                    toPercent = 100 - toPercent;
                }

                // The whole edge is returned without any distance calculation.
                if (fromPercent == 0 && toPercent == 100)
                {
                    return coord;
                }

                // cumDist[k] is the geodesic length from the first point to point k+1; segments of
                // 3 and 1 give 3 and 4.
                double[] cumDist = new double[coord.Length - 1];

                // first get cumulated distances
                for (int i = 1; i < coord.Length; i++)
                {
                    cumDist[i - 1] = GeometryTools.GeoDistance(coord[i - 1], coord[i]);
                    if (i > 1)
                    {
                        cumDist[i - 1] += cumDist[i - 2];
                    }
                }
                double total = cumDist[cumDist.Length - 1];

                // cut from end
                int count = coord.Length;
                // Cut from the end: the first segment reaching the target length gets its end
                // point moved by linear interpolation, rounded to integers, and later points are
                // dropped. Example with segments 3 and 1 and toPercent 50: target 2, segment 0,
                // part 2/3 of the way to the second point, count 2.
                if (toPercent < 100)
                {
                    double partDist = total * toPercent / 100;
                    for (int i = 0; i < cumDist.Length; i++)
                    {
                        if (cumDist[i] >= partDist)
                        {
                            double l0 = (i == 0) ? 0 : cumDist[i - 1];
                            double part = (partDist - l0) / (cumDist[i] - l0);
                            coord[i + 1] = new Point((int)Math.Round((1 - part) * coord[i].X + part * coord[i + 1].X),
                                (int)Math.Round((1 - part) * coord[i].Y + part * coord[i + 1].Y));
                            // Shortened to the moved point so the front cut below interpolates
                            // along the shortened segment.
                            cumDist[i] = partDist;
                            // cut at coord[i+1]
                            count = i + 2;
                            break;
                        }
                    }
                }

                // cut from front
                int first = 0;
                // Cut from the front: the start point of the first segment reaching fromPercent of
                // the original total is moved, and earlier points are dropped. In the example
                // above, fromPercent 25 gives target 1, halfway to the moved point.
                if (fromPercent > 0)
                {
                    double partDist = total * fromPercent / 100;
                    for (int i = 0; i < cumDist.Length; i++)
                    {
                        if (cumDist[i] >= partDist)
                        {
                            double l0 = (i == 0) ? 0 : cumDist[i - 1];
                            double part = (partDist - l0) / (cumDist[i] - l0);
                            coord[i] = new Point((int)Math.Round((1 - part) * coord[i].X + part * coord[i + 1].X),
                                (int)Math.Round((1 - part) * coord[i].Y + part * coord[i + 1].Y));
                            first = i;
                            break;
                        }
                    }
                }

                // A copy is made only when something was cut.
                if (first > 0 || count < coord.Length)
                {
                    Point[] coord2 = new Point[count - first];
                    Array.Copy(coord, first, coord2, 0, coord2.Length);
                    coord = coord2;
                }

                return coord;
            }
        }

        /// <summary>
        /// Removes unnecessary end points from result and reverses the route
        /// </summary>
        /// <param name="result">route to be changed</param>
        private void FinishRoute(List<Point> result)
        {
            // Walks backwards so removals do not shift entries still to be checked; only directly
            // repeated points go, so A, A, B, B becomes A, B.
            for (int i = result.Count - 2; i >= 0; i--)
            {
                Point p = result[i];
                if (p.X == result[i + 1].X && p.Y == result[i + 1].Y)
                {
                    result.RemoveAt(i);
                }
            }

            // The list was built from end to start; reversing gives start-to-end order.
            result.Reverse();
        }

        /// <summary>
        /// calculates distance between given points along routes for given routing indices
        /// </summary>
        /// <param name="routingIndices">road network indices</param>
        /// <param name="geoFrom">latitude and longitude of points in database format</param>
        /// <param name="geoTo">latitude and longitude of points in database format</param>
        /// <param name="calcMinutes">specifies whether the minimum travel time is computed instead of the minimum distance</param>
        /// <param name="result">resulting distance per road index</param>
        /// <param name="vertices">resulting geographical points per road index</param>
        /// <param name="profile">speed profile for time calculation</param>
        /// <param name="limit">max distance to calculate</param>
        /// <param name="showProgress">specifies whether to use progress events</param>
        /// <param name="nameFrom">name of search start</param>
        /// <param name="exactRouteCoords">false increases speed by 10%</param>
        /// <param name="addSnapDistance">whether to calculate the straight line distance between the points and the road network edge end points</param>
        /// <param name="maxStreetSnapDistance">Maximum snap distance in km for snapping points to a road edge</param>
        /// <param name="maxSnapDistance">Maximum snap distance in km for snapping points to the road network</param>
        public void RoutedDistance(IRoutingIndex[] routingIndices, Point geoFrom, Point[] geoTo, bool calcMinutes, bool showProgress, Progress outerProgress, string nameFrom, out Point[][] vertices, SpeedProfile profile, float limit, out float[] result, out float[] otherResult, bool exactRouteCoords, IsochronDirection direction, bool addSnapDistance, float maxStreetSnapDistance, float maxSnapDistance)
        {
            // Forwards every argument to the longer overload, adding null, 0 and false for its
            // last three parameters.
            RoutedDistance(routingIndices, geoFrom, geoTo, calcMinutes, showProgress, outerProgress, nameFrom, out vertices, profile, limit, out result, out otherResult, exactRouteCoords, direction, addSnapDistance, maxStreetSnapDistance, maxSnapDistance, null, 0, false);
        }
    }
}
