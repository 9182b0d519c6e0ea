/*
 * Computes road-network distances (kilometres or minutes) from a set of start points to a set of
 * destinations in one combined Dijkstra/A* search over the given routing indices, and also orders
 * and describes layers. The public overload snaps every start and destination onto the road
 * network and builds per-shift grid counts of the snapped edge vertices. It then opens one
 * transaction on the first routing index and hands everything to the second overload. That
 * overload seeds a shared priority queue from all snapped starts and expands vertices into a
 * shortest-path tree until every destination is settled or the cost limit is passed, filling the
 * caller's result arrays in place. Route geometry is rebuilt per destination by AssembleRoute from
 * that tree.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using SymeLor.GeoMarketing.Interfaces;
using IRoutingIndex = SymeLor.GeoMarketing.Interfaces.IRoutingIndex;
using IBackend = SymeLor.GeoMarketing.Interfaces.IBackend;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;
using System.Web;

namespace SymeLor.GeoMarketing.Backend
{
    public partial class Backend: IBackend
    {
        #region Routing

        public void RoutedDistance(
            IRoutingIndex[] routingIndices,
            Point[] geoFrom, Point[] geoTo,
            bool calcMinutes,
            bool showProgress,
            Progress outerProgress,
            out Point[][] vertices,
            SpeedProfile profile,
            float limit,
            out float[] result, out float[] otherResult, out int[] startPointNumbers,
            bool exactRouteCoords,
            IsochronDirection direction,
            bool addSnapDistance,
            float maxStreetSnapDistance, float maxSnapDistance)
        {
            // Anhand des individuellen SpeedProfiles entscheiden, ob die Suche schnellste oder kürzeste Wege sucht.
            // Bei 10% Schwankung geht es noch als Kürzeste, darüber brauchen wir die Optimierung auf echte Minuten.
            // (65 km/h und Landstraße sind kein Problem, 130 km/h auf Landstraße schon, asymmetrische Fussgängerprofile auch)
            if(profile == null)
                profile = new SpeedProfile();
            // Hierarchy thinning is only enabled for minute searches with a top speed above 10;
            // for example, a pedestrian profile with top speed 5 always searches the full network.
            bool couldUseShortesRouteHeuristics = profile.MaximumSpeed > 10;
            bool useHierarchy = calcMinutes && couldUseShortesRouteHeuristics;

            // The output arrays are sized to the destinations before any early return, so an empty
            // index list leaves zeros, zeros, zeros and null routes.
            result = new float[geoTo.Length];
            otherResult = new float[geoTo.Length];
            startPointNumbers = new int[geoTo.Length];
            vertices = new Point[geoTo.Length][];

            if(routingIndices.Length == 0)
                return;
            // Only the first index opens the transaction, and that one transaction is passed down
            // for every edge lookup on all indices.
            RoutingIndex ri = routingIndices[0] as RoutingIndex;
            Transaction t = ri.StartAndGetTransaction(null);

            try {
                // Stays null when the hierarchy is off; otherwise slot j counts, for each cell id
                // code >> j, how many snapped start or destination vertices fall into it, so
                // larger j means coarser cells.
                Dictionary<uint, int>[] hilbertCodes = null;
                if (useHierarchy) {
                    hilbertCodes = new Dictionary<uint, int>[32];
                    for (int i = 0; i < hilbertCodes.Length; i++) {
                        hilbertCodes[i] = new Dictionary<uint, int>();
                    }
                }

                // Stays null when progress is off; when on, it steps once per start and once per
                // destination, matching the total of geoFrom.Length + geoTo.Length.
                EventProgressParam progress = null;
                if (showProgress) {
                    Progress p = null;
                    if (outerProgress == null) {
                        p = new Progress("Progress_PrepareRouting", 0, geoFrom.Length + geoTo.Length);
                    }
                    else {
                        p = outerProgress.CreateChild("Progress_PrepareRouting", 0, geoFrom.Length + geoTo.Length);
                    }
                    progress = CreateProgress(p);
                    progress.FireStart();
                }

                Nullable<RoutingIndex.RoadSnap>[] startSnaps = new Nullable<RoutingIndex.RoadSnap>[geoFrom.Length];
                Nullable<RoutingIndex.RoadSnap>[] endSnaps = new Nullable<RoutingIndex.RoadSnap>[geoTo.Length];

                try {
                    for(int i = 0;i < geoFrom.Length;i++) {
                        if(showProgress) {
                            progress.FireStep(i);
                            if(progress.Cancelled)
                                throw new TransactionCancelledException();
                        }
                        // A start that cannot be snapped within the two distance limits keeps a
                        // null snap and is skipped when the queue is seeded.
                        startSnaps[i] = RoutingIndex.SnapOnRoad(routingIndices, geoFrom[i], maxStreetSnapDistance, maxSnapDistance);
                        if(startSnaps[i].HasValue) {
                            // für Hierarchieausdünnung hilbertCodes für die Routingknoten von start und Ziel  setzen
                            if(useHierarchy) {
                                // PercentAlongEdge is measured from the edge's StartPoint: below
                                // 100 the start vertex is counted, above 0 the end vertex is
                                // counted, so a snap exactly at 0 counts only the start vertex and
                                // one in between counts both.
                                if(startSnaps[i].Value.PercentAlongEdge < 100f) {
                                    uint mortonCode = GeometryTools.CalcHilbertCode(startSnaps[i].Value.Edge.StartPoint.GeoPosition);
                                    for(int j = 0;j < hilbertCodes.Length;j++) {
                                        // Each shift from 0 to 31 adds the vertex to one cell per
                                        // coarseness level, incrementing an existing count or
                                        // creating it with 1.
                                        uint code = mortonCode >> j;
                                        if(hilbertCodes[j].ContainsKey(code))
                                            hilbertCodes[j][code]++;
                                        else
                                            hilbertCodes[j][code] = 1;
                                    }
                                }
                                if(startSnaps[i].Value.PercentAlongEdge > 0f) {
                                    uint mortonCode = GeometryTools.CalcHilbertCode(startSnaps[i].Value.Edge.EndPoint.GeoPosition);
                                    for(int j = 0;j < hilbertCodes.Length;j++) {
                                        uint code = mortonCode >> j;
                                        if(hilbertCodes[j].ContainsKey(code))
                                            hilbertCodes[j][code]++;
                                        else
                                            hilbertCodes[j][code] = 1;
                                    }
                                }
                            }
                        }
                    }
                    for(int i = 0;i < geoTo.Length;i++) {
                        if(showProgress) {
                            progress.FireStep(geoFrom.Length + i);
                            if(progress.Cancelled)
                                throw new TransactionCancelledException();
                        }

                        // A destination lying exactly on a start point gets cost zero, a one-point
                        // route and the first matching start index; its end snap is left null so
                        // the search ignores it.
                        bool found = false;
                        for(int j = 0;j < geoFrom.Length;j++) {
                            if(geoTo[i] == geoFrom[j]) {
                                found = true;
                                result[i] = 0;
                                otherResult[i] = 0;
                                vertices[i] = new Point[] { geoTo[i] };
                                startPointNumbers[i] = j;
                                endSnaps[i] = null;
                                break;
                            }
                        }
                        if(found)
                            continue;

                        endSnaps[i] = RoutingIndex.SnapOnRoad(routingIndices, geoTo[i], maxStreetSnapDistance, maxSnapDistance);
                        if(endSnaps[i].HasValue) {
                            // für Hierarchieausdünnung hilbertCodes für die Routingknoten von start und Ziel  setzen
                            if(useHierarchy) {
                                if(endSnaps[i].Value.PercentAlongEdge < 100f) {
                                    uint mortonCode = GeometryTools.CalcHilbertCode(endSnaps[i].Value.Edge.StartPoint.GeoPosition);
                                    for(int j = 0;j < hilbertCodes.Length;j++) {
                                        uint code = mortonCode >> j;
                                        if(hilbertCodes[j].ContainsKey(code))
                                            hilbertCodes[j][code]++;
                                        else
                                            hilbertCodes[j][code] = 1;
                                    }
                                }
                                if(endSnaps[i].Value.PercentAlongEdge > 0f) {
                                    uint mortonCode = GeometryTools.CalcHilbertCode(endSnaps[i].Value.Edge.EndPoint.GeoPosition);
                                    for(int j = 0;j < hilbertCodes.Length;j++) {
                                        uint code = mortonCode >> j;
                                        if(hilbertCodes[j].ContainsKey(code))
                                            hilbertCodes[j][code]++;
                                        else
                                            hilbertCodes[j][code] = 1;
                                    }
                                }
                            }
                        }
                    }
                }
                catch {
                    // Failures propagate unchanged; the finally block only resets the preparation
                    // progress so the search can start its own progress.
                    throw;
                }
                finally {
                    if(progress != null)
                        progress.FireReset();
                }

                // The second overload fills the arrays allocated above in place, using the snaps,
                // the grid counts and the open transaction prepared here.
                RoutedDistance(routingIndices,
                    geoFrom, geoTo,
                    calcMinutes,
                    showProgress,
                    outerProgress,
                    vertices,
                    profile,
                    limit,
                    result, otherResult,
                    startPointNumbers,
                    exactRouteCoords,
                    direction,
                    useHierarchy,
                    t, hilbertCodes,
                    startSnaps, endSnaps,
                    addSnapDistance);
            }
            catch {
                // Any failure during preparation or search rolls the transaction back before
                // rethrowing.
                ri.RollbackTransaction();
                throw;
            }
            finally {
                ri.CommitTransaction();
            }
        }

        public void RoutedDistance(
            IRoutingIndex[] routingIndices,
            Point[] geoFrom, Point[] geoTo,
            bool calcMinutes,
            bool showProgress,
            Progress outerProgress,
            Point[][] vertices,
            SpeedProfile profile,
            float limit,
            float[] result, float[] otherResult, int[] startPointNumbers,
            bool exactRouteCoords,
            IsochronDirection direction,
            bool useHierarchy,
            Transaction ta, Dictionary<uint, int>[] hilbertCodes,
            Nullable<RoutingIndex.RoadSnap>[] startSnaps, Nullable<RoutingIndex.RoadSnap>[] endSnaps,
            bool addSnapDistance)
        {
            // PositiveInfinity and -1 mark destinations that the search never reaches; a destination
            // at a start point (left unsnapped) keeps the zero and start the caller gave it with its
            // one-point route.
            for(int i = 0; i < geoTo.Length; i++) {
                if(endSnaps[i] == null && vertices[i] != null)
                    continue;
                result[i] = Single.PositiveInfinity;
                otherResult[i] = Single.PositiveInfinity;
                startPointNumbers[i] = -1;
            }
            // Keys that mark a destination as reached: for snaps with a negative index id the snap
            // edge's StartPoint itself, otherwise a marker vertex at the destination coordinates
            // with level -128; edgesAtEndPoints lists the edges that carry such snapped
            // destinations.
            Dictionary<RoutingVertex, bool> endPoints = new Dictionary<RoutingVertex, bool>();
            Dictionary<MultiRouterEdgeId,bool> edgesAtEndPoints = new Dictionary<MultiRouterEdgeId, bool>();
            int pendingDests = 0; // zu findende Ziele
            for(int i = 0;i < endSnaps.Length;i++) {
                if(endSnaps[i] == null)
                    continue;
                if(endSnaps[i].Value.RoutingIndexId < 0) {
                    endPoints[endSnaps[i].Value.Edge.StartPoint] = true;
                }
                else {
                    endPoints[new RoutingVertex(geoTo[i], -128)] = true;
                    edgesAtEndPoints[new MultiRouterEdgeId(endSnaps[i].Value.RoutingIndexId, endSnaps[i].Value.Edge.ExtendedObjectIndex)] = true;
                }
                // Counts every non-null end snap, including several destinations at one spot, and
                // the search ends as soon as that many routes are found.
                pendingDests++;
            }

            // With no destination to search for, the unreached markers set above stay in place.
            if(pendingDests == 0)
                return;

            // One list reused for every expanded vertex and index, cleared before each edge
            // lookup.
            List<RoutingEdge> edgesAtCurrentVertex = new List<RoutingEdge>();

            EventProgressParam progress = null;
            if(showProgress) {
                Progress p = null;
                if(outerProgress == null) {
                    p = new Progress("Progress_ParallelRouting", 0, pendingDests);
                }
                else {
                    p = outerProgress.CreateChild("Progress_ParallelRouting", 0, pendingDests);
                }
                progress = CreateProgress(p);
                progress.FireStart();
            }
            // Algorithmus nach Dijkstra mit A*-Erweiterung/Heuristik
            try {
                // The tree maps each settled vertex to the edge id by which it was first reached;
                // being a key marks a vertex as settled, and AssembleRoute reads it back to
                // rebuild routes.
                using(CachedBTree<RoutingVertex, MultiRouterEdgeId> spt = new CachedBTree<RoutingVertex, MultiRouterEdgeId>(CacheManager, false)) {
                    // A single empty dictionary is passed to every AssembleRoute call in this
                    // search.
                    Dictionary<long, Layer> layers = new Dictionary<long, Layer>();
                    PriorityQueue<AStarDistance, KeyValuePair<ExtendedRoutingVertex, MultiRouterEdgeId>> routingHeap = new PriorityQueue<AStarDistance, KeyValuePair<ExtendedRoutingVertex, MultiRouterEdgeId>>(true);
                    // In minute mode the heuristic's straight-line value is scaled by 60 / top
                    // speed, for example 120 gives 0.5, so it is expressed per minute at the
                    // profile's fastest speed.
                    float factor = 1;
                    if (calcMinutes) {
                        factor = 60 / profile.MaximumSpeed;
                    }

                    // Holds the snaps of destinations still pending; CalcAStar measures to the
                    // nearest of them, and found destinations are removed again.
                    NearestNeighborIndex nni = new NearestNeighborIndex();
                    foreach(var s in endSnaps)
                        if(s != null)
                            AddRoadSnap(s.Value, nni);

                    for(int j = 0; j < startSnaps.Length; j++) {
                        if(startSnaps[j] == null)
                            continue;

                        float additionalDistance = 0;
                        float additionalDuration = 0;
                        // The off-network snap distance is added to whichever running total holds
                        // kilometres: the other total in minute mode, the main total otherwise.
                        if(addSnapDistance) {
                            if(calcMinutes) {
                                additionalDuration = startSnaps[j].Value.DistanceToNetwork;
                            }
                            else {
                                additionalDistance = startSnaps[j].Value.DistanceToNetwork;
                            }
                        }

                        // Snaps with a negative index id seed only the edge's StartPoint, with
                        // predecessor id (-1, -1).
                        if(startSnaps[j].Value.RoutingIndexId < 0) {
                            var t = new ExtendedRoutingVertex(startSnaps[j].Value.Edge.StartPoint, j);
                            routingHeap.Enqueue(CalcAStar(additionalDistance, additionalDuration, startSnaps[j].Value.Edge.StartPoint, nni, factor), new KeyValuePair<ExtendedRoutingVertex, MultiRouterEdgeId>(t, new MultiRouterEdgeId(-1, -1)));
                        }
                        else {

                            // Startknoten der Suche sind die Endpunkte der relevanten Edge am Startpunkt
                            float distanceToPosition = startSnaps[j].Value.Edge.Kilometers;
                            // For a snap inside an edge, both end vertices are seeded with the
                            // share of the edge between the snap and that vertex; for example, at
                            // 30 percent on a 2 km edge, the start vertex gets 0.6 km and the end
                            // vertex 1.4 km.
                            RoutingEdge startEdge = startSnaps[j].Value.Edge;
                            float durationToPosition = startEdge.Minutes(profile);

                            // In minute mode the main total gets the minute share and the other
                            // total the kilometre share; the predecessor id carries the packed
                            // start coordinates with index -1.
                            if(calcMinutes) {
                                ExtendedRoutingVertex t = new ExtendedRoutingVertex(startSnaps[j].Value.Edge.StartPoint, j);
                                routingHeap.Enqueue(CalcAStar(additionalDistance + startSnaps[j].Value.PercentAlongEdge / 100 * durationToPosition, additionalDuration + startSnaps[j].Value.PercentAlongEdge / 100 * distanceToPosition, startSnaps[j].Value.Edge.StartPoint, nni, factor), new KeyValuePair<ExtendedRoutingVertex, MultiRouterEdgeId>(t, new MultiRouterEdgeId(-1, PointToLong(geoFrom[j]))));
                                t = new ExtendedRoutingVertex(startSnaps[j].Value.Edge.EndPoint, j);
                                routingHeap.Enqueue(CalcAStar(additionalDistance + (100 - startSnaps[j].Value.PercentAlongEdge) / 100 * durationToPosition, additionalDuration + (100 - startSnaps[j].Value.PercentAlongEdge) / 100 * distanceToPosition, startSnaps[j].Value.Edge.EndPoint, nni, factor), new KeyValuePair<ExtendedRoutingVertex, MultiRouterEdgeId>(t, new MultiRouterEdgeId(-1, PointToLong(geoFrom[j]))));
                            }
                            else {
                                ExtendedRoutingVertex t = new ExtendedRoutingVertex(startSnaps[j].Value.Edge.StartPoint, j);
                                routingHeap.Enqueue(CalcAStar(additionalDistance + startSnaps[j].Value.PercentAlongEdge / 100 * distanceToPosition, additionalDuration + startSnaps[j].Value.PercentAlongEdge / 100 * durationToPosition, startSnaps[j].Value.Edge.StartPoint, nni, factor), new KeyValuePair<ExtendedRoutingVertex, MultiRouterEdgeId>(t, new MultiRouterEdgeId(-1, PointToLong(geoFrom[j]))));
                                t = new ExtendedRoutingVertex(startSnaps[j].Value.Edge.EndPoint, j);
                                routingHeap.Enqueue(CalcAStar(additionalDistance + (100 - startSnaps[j].Value.PercentAlongEdge) / 100 * distanceToPosition, additionalDuration + (100 - startSnaps[j].Value.PercentAlongEdge) / 100 * durationToPosition, startSnaps[j].Value.Edge.EndPoint, nni, factor), new KeyValuePair<ExtendedRoutingVertex, MultiRouterEdgeId>(t, new MultiRouterEdgeId(-1, PointToLong(geoFrom[j]))));
                            }
                            // When a destination sits on the same edge as this start, a direct
                            // candidate is queued at its marker vertex; for example, snaps at 20
                            // and 65 percent cost 0.45 of the edge, with an estimate equal to that
                            // cost.
                            for(int k = 0; k < endSnaps.Length; k++) {
                                if(endSnaps[k] == null)
                                    continue;
                                if(endSnaps[k].Value.RoutingIndexId == startSnaps[j].Value.RoutingIndexId && endSnaps[k].Value.Edge.ExtendedObjectIndex == startSnaps[j].Value.Edge.ExtendedObjectIndex) {
                                    float percent = Math.Abs(startSnaps[j].Value.PercentAlongEdge - endSnaps[k].Value.PercentAlongEdge) / 100; // Anteil der Edgelänge (50% = 0,5)
                                    // sehr vorsichtige Schätzung, weil Distanz auf der Edge
                                    if(calcMinutes) {
                                        routingHeap.Enqueue(new AStarDistance(additionalDistance + percent * durationToPosition, additionalDistance + percent * durationToPosition, additionalDuration + percent * distanceToPosition), new KeyValuePair<ExtendedRoutingVertex, MultiRouterEdgeId>(new ExtendedRoutingVertex(geoTo[k], -128, j), new MultiRouterEdgeId(-1, PointToLong(geoFrom[j]))));
                                    }
                                    else {
                                        routingHeap.Enqueue(new AStarDistance(additionalDistance + percent * distanceToPosition, additionalDistance + percent * distanceToPosition, additionalDuration + percent * durationToPosition), new KeyValuePair<ExtendedRoutingVertex, MultiRouterEdgeId>(new ExtendedRoutingVertex(geoTo[k], -128, j), new MultiRouterEdgeId(-1, PointToLong(geoFrom[j]))));
                                    }
                                }
                            }
                        }
                    }

                    // Counts settled destinations for the progress display and for the stop test
                    // against pendingDests.
                    int routesFound = 0;
                    while(routingHeap.Count > 0) {
                        var top = routingHeap.Dequeue();
                        // Only the first entry taken for a vertex is processed; later entries for
                        // an already settled vertex are dropped, so the first start to reach it
                        // wins.
                        if(!spt.ContainsKey(top.Value.Key.RoutingVertex)) {
                            if(showProgress) {
                                progress.FireStep(routesFound);
                                if(progress.Cancelled)
                                    throw new TransactionCancelledException();
                            }
                            // The vertex is recorded before the limit test, so the entry that
                            // exceeds the limit still lands in the tree; destinations not reached
                            // by then keep infinity and -1.
                            spt.Insert(top.Value.Key.RoutingVertex, top.Value.Value);
                            if (top.Key.DistanceEstimate > limit) {
                                break;
                            }
                            // One settled vertex can satisfy several destinations, for example two
                            // destinations at identical coordinates sharing one marker vertex, so
                            // all end snaps are checked.
                            if(endPoints.ContainsKey(top.Value.Key.RoutingVertex)) {
                                // wir sind bei einem Endknoten angekommen, zu dem wir einen schnellsten Weg suchen
                                // entweder, es liegt direkt auf dem Ankunftsknoten und es kommt idealerweise genau diese Entfernung raus, oder es liegt auf irgendeiner anliegenden Edge. Dann wird die Zeit-Entfernung mit dem Anteil der normalerweise noch zu fahrenden Strecke multipliziert

                                for(int b = 0; b < endSnaps.Length; b++) {
                                    if(endSnaps[b] == null)
                                        continue;
                                    bool matches = false;
                                    // A marker vertex matches destinations snapped with a
                                    // non-negative index id by coordinates; an ordinary vertex
                                    // matches only destinations with a negative index id whose
                                    // StartPoint it equals.
                                    if(top.Value.Key.RoutingVertex.Level == -128) {
                                        // wir treffen eine edge, an der das geosnap-Ziel liegt. Das muss nicht der Endknoten sein!
                                        if(endSnaps[b].Value.RoutingIndexId >= 0)
                                            matches = top.Value.Key.RoutingVertex.GeoPosition.X == geoTo[b].X && top.Value.Key.RoutingVertex.GeoPosition.Y == geoTo[b].Y;
                                    }
                                    else if(endSnaps[b].Value.RoutingIndexId < 0) {
                                        matches = top.Value.Key.RoutingVertex.Equals(endSnaps[b].Value.Edge.StartPoint);
                                    }
                                    if(!matches)
                                        continue;

                                    int startPointNumber = top.Value.Key.StartPointNumber;
                                    // The start index carried with the vertex selects which
                                    // start's snap and point begin the rebuilt route.
                                    vertices[b] = AssembleRoute(spt, startSnaps[startPointNumber].Value, geoFrom[startPointNumber], endSnaps[b].Value, geoTo[b], routingIndices, layers, exactRouteCoords, direction, (profile.Type == SpeedProfileType.automatic));
                                    result[b] = top.Key.RealDistance;
                                    otherResult[b] = top.Key.OtherDistance;
                                    startPointNumbers[b] = startPointNumber;
                                    // Adds the destination's own snap distance to the kilometre
                                    // total, mirroring what was added at the start.
                                    if(addSnapDistance) {
                                        if(calcMinutes) {
                                            otherResult[b] += endSnaps[b].Value.DistanceToNetwork;
                                        }
                                        else {
                                            result[b] += endSnaps[b].Value.DistanceToNetwork;
                                        }
                                    }
                                    routesFound++;

                                    // immer noch vorhandene endPoints müssen gefunden werden
                                    if(routesFound == pendingDests)
                                        return;

                                    // Removing the found destination from the neighbour index
                                    // makes later estimates aim at the remaining ones.
                                    RemoveRoadSnap(endSnaps[b].Value, nni);
                                    // bereits bestimmte Endfrage entfernen
                                    if(useHierarchy) {
                                        // Codes zum Hierarchieraster für die Punkte der bereits gefundenen Adresse entfernen
                                        if(endSnaps[b].Value.PercentAlongEdge < 100f) {
                                            // Reverses the counting done during preparation: a
                                            // count of 1 drops the cell key entirely, so that cell
                                            // no longer allows higher-level edges; larger counts
                                            // are decremented.
                                            uint mortonCode = GeometryTools.CalcHilbertCode(endSnaps[b].Value.Edge.StartPoint.GeoPosition);
                                            for(int j = 0; j < 32; j++) {
                                                uint code = mortonCode >> j;
                                                if(hilbertCodes[j][code] == 1)
                                                    hilbertCodes[j].Remove(code);
                                                else
                                                    hilbertCodes[j][code]--;
                                            }
                                        }
                                        if(endSnaps[b].Value.PercentAlongEdge > 0f) {
                                            uint mortonCode = GeometryTools.CalcHilbertCode(endSnaps[b].Value.Edge.EndPoint.GeoPosition);
                                            for(int j = 0; j < 32; j++) {
                                                uint code = mortonCode >> j;
                                                if(hilbertCodes[j][code] == 1)
                                                    hilbertCodes[j].Remove(code);
                                                else
                                                    hilbertCodes[j][code]--;
                                            }
                                        }
                                    }
                                }
                            } // endPoints.ContainsKey
                            // sonst Nachbarn im Heap ablegen
                            uint mortonCode2 = 0u;
                            // The current vertex's code is only needed for the hierarchy test
                            // below and stays 0 otherwise.
                            if(useHierarchy)
                                mortonCode2 = GeometryTools.CalcHilbertCode(top.Value.Key.RoutingVertex.GeoPosition);
                            for(int j = 0;j < routingIndices.Length;j++) {
                                RoutingIndex ri = routingIndices[j] as RoutingIndex;
                                edgesAtCurrentVertex.Clear();
                                // Pedestrian profiles and IgnoreOneWay use edges in both
                                // directions, FromCenter follows outgoing edges, and any other
                                // direction follows incoming edges.
                                if(profile.Type == SpeedProfileType.Pedestrian || direction == IsochronDirection.IgnoreOneWay)
                                    ri.GetTouchingEdges_Impl(top.Value.Key.RoutingVertex, edgesAtCurrentVertex, ta);
                                else if(direction == IsochronDirection.FromCenter)
                                    ri.GetOutgoingEdges_Impl(top.Value.Key.RoutingVertex, edgesAtCurrentVertex, ta);
                                else
                                    ri.GetIncomingEdges_Impl(top.Value.Key.RoutingVertex, edgesAtCurrentVertex, ta);
                                foreach(RoutingEdge re in edgesAtCurrentVertex) {
                                    // Edge ids pair the position of the routing index in the array
                                    // with the edge's object index, the same pairing used in
                                    // edgesAtEndPoints.
                                    MultiRouterEdgeId newRoutingIndexEdgeId = new MultiRouterEdgeId(j, re.ExtendedObjectIndex);

                                    if(edgesAtEndPoints.ContainsKey(newRoutingIndexEdgeId)) {
                                        // es liegen Adressen an dieser Edge. Wir übergeben die Restdistanz ab diesem Knoten (Anteil am Endstreckenteil mal IO der gesamten Edge-Entfernung)
                                        for(int k = 0; k < endSnaps.Length; k++) {
                                            if(endSnaps[k] == null)
                                                continue;
                                            if(endSnaps[k].Value.RoutingIndexId == j && endSnaps[k].Value.Edge.ExtendedObjectIndex == re.ExtendedObjectIndex) {
                                                // df1 starts as the share from the edge's StartPoint
                                                // and is flipped when the search arrives from the
                                                // other end; for example, a destination at 25
                                                // percent on a 4 km edge reached from its end vertex
                                                // adds 0.75 * 4 = 3 km.
                                                float df1 = endSnaps[k].Value.PercentAlongEdge / 100; // prozentuale Restentfernung bis zum Ziel
                                                if(!endSnaps[k].Value.Edge.StartPoint.Equals(top.Value.Key.RoutingVertex))
                                                    df1 = 1 - df1;
                                                float restDistance = df1 * (calcMinutes ? re.Minutes(profile) : re.Kilometers); // Restanteil dieser edge
                                                restDistance += top.Key.RealDistance;
                                                float restDuration = df1 * (!calcMinutes ? re.Minutes(profile) : re.Kilometers); // Restanteil dieser edge
                                                restDuration += top.Key.OtherDistance;
                                                int startPointNumber = top.Value.Key.StartPointNumber;
                                                // The candidate is queued with its estimate equal to
                                                // its cost, and its predecessor id packs the current
                                                // vertex's level and coordinates.
                                                routingHeap.Enqueue(new AStarDistance(restDistance, restDistance, restDuration), new KeyValuePair<ExtendedRoutingVertex, MultiRouterEdgeId>(new ExtendedRoutingVertex(geoTo[k], -128, startPointNumber), new MultiRouterEdgeId(top.Value.Key.RoutingVertex.Level, PointToLong(top.Value.Key.RoutingVertex.GeoPosition))));
                                            }
                                        }
                                    }                                    
                                    // The neighbour is whichever endpoint of the edge is not the
                                    // current vertex.
                                    RoutingVertex nextPoint;
                                    if(re.StartPoint.Equals(top.Value.Key.RoutingVertex))
                                        nextPoint = re.EndPoint;
                                    else
                                        nextPoint = re.StartPoint;
                                    // Besuchte Knoten nicht noch einmal ablegen
                                    if(!spt.ContainsKey(nextPoint)) {
                                        // für Hierarchieraster prüfen
                                        if(!useHierarchy ||
                                            re.HierarchyLevel < 0 ||
                                            re.HierarchyLevel >= hilbertCodes.Length ||
                                            hilbertCodes[re.HierarchyLevel].ContainsKey(mortonCode2 >> re.HierarchyLevel)) {
                                            // Both totals grow by this edge: the main one in the
                                            // searched unit and the other one in the second unit.
                                            float distance = calcMinutes ? re.Minutes(profile) : re.Kilometers;
                                            distance += top.Key.RealDistance;
                                            float duration = !calcMinutes ? re.Minutes(profile) : re.Kilometers;
                                            duration += top.Key.OtherDistance;
                                            var t = new ExtendedRoutingVertex(nextPoint, top.Value.Key.StartPointNumber);
                                            routingHeap.Enqueue(CalcAStar(distance, duration, nextPoint, nni, factor), new KeyValuePair<ExtendedRoutingVertex, MultiRouterEdgeId>(t, newRoutingIndexEdgeId));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch {
                throw;
            }
            finally {
                if(progress != null)
                    progress.FireReset();
            }
        }

        /// <summary>
        /// Packs X into the high 32 bits and Y, reinterpreted as unsigned, into the low 32 bits;
        /// for example, (1, -1) becomes 0x1FFFFFFFF.
        /// </summary>
        private long PointToLong(Point p)
        {
            return ((long)p.X << 32) | (uint)p.Y;
        }

        /// <summary>
        /// Reverses PointToLong: the high half gives X and truncating to int gives back the signed
        /// Y.
        /// </summary>
        private Point LongToPoint(long l)
        {
            return new Point((int)(l >> 32), (int)l);
        }

        /// <summary>
        /// The estimate is the cost so far plus factor times the distance from this vertex to the
        /// nearest pending destination; the real cost and the other total pass through unchanged.
        /// </summary>
        private AStarDistance CalcAStar(float distanceSoFar, float otherDistanceSoFar, RoutingVertex currentVertex, SymeLor.GeoMarketing.Interfaces.NearestNeighborIndex nni, float factor)
        {
            var d = nni.NearestNeighbor(currentVertex.GeoPosition);

            return new AStarDistance(distanceSoFar, distanceSoFar + factor * (float)(d.Value), otherDistanceSoFar);
        }

        #endregion

        /// <summary>
        /// Each call returns a new dictionary filled by LayerKeyGuesser for the given layer name.
        /// </summary>
        public System.Collections.Generic.IDictionary<string, string> GetLayerMetadata(string layerName)
        {
            var dict = new Dictionary<string, string>();
            LayerKeyGuesser.FillMetadata(layerName, dict);
            return dict;
        }

        /// <summary>
        /// Sorts the caller's array in place using CompareLayers and throws ObjectDisposedException
        /// once the backend is disposed.
        /// </summary>
        public void OrderLayers(ILayer[] layers)
        {
            if (_disposed)
                throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

            Array.Sort(layers, new ComparerFromComparison<ILayer>(CompareLayers));
        }
    }
}
