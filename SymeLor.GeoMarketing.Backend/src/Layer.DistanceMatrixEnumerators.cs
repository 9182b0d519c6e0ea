/*
 * Computes distance-matrix results between the objects of two layers and hands them out lazily as
 * DistanceMatrixPair sequences, each class being both the sequence and its own enumerator, written
 * as an explicit state machine. The grouped enumerator pairs B objects with the A objects that
 * share their match code and measures straight geographic distance. The straight enumerator snaps
 * every A object to a road in parallel, then routes from each snapped object to every later one.
 * Both do all their work on the first MoveNext, reporting progress and stopping with an exception
 * when cancelled, then return one stored result per call. Index orders in the shared
 * DistanceMatrixSources are rebuilt along the way, and Dispose releases enumerators and cached
 * points according to the current state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading;
using System.Threading.Tasks;

using SymeLor.GeoMarketing.Compatibility;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Projections;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
    public partial class Layer : ProjectMember, ILayer
    {
        #region Nested classes

        private sealed partial class DistanceMatrixGroupedEnumerator : IEnumerable<DistanceMatrixPair>, IEnumerator<DistanceMatrixPair>
        {
            /// <summary>
            /// The state passed in decides how enumeration starts: MoveNext only computes from
            /// state 0. The id of the creating thread is stored alongside it.
            /// </summary>
            [DebuggerHidden]
            public DistanceMatrixGroupedEnumerator(int state)
            {
                aen = state;
                aeo = Thread.CurrentThread.ManagedThreadId;
            }

            /// <summary>
            /// All the work happens on the first call, in state 0: groups are built, index orders
            /// rebuilt and pairs collected into a list. Later calls come in with state 7 and only
            /// advance the list enumerator. State 6 means the list is being read, 7 that a pair was
            /// just returned, and any other state ends the sequence.
            /// </summary>
            bool IEnumerator.MoveNext()
            {
                // Set just before every normal return, so the finally block disposes only when an
                // exception, such as cancellation, leaves the method.
                bool completed = false;
                try
                {
                    switch (aen)
                    {
                        case 0:
                            // Setting -1 first means that a call arriving during or after a failed
                            // run falls into the default branch and returns false.
                            aen = -1;
                            // Without both match columns nothing can be grouped, so the sequence
                            // is empty and ResultCount is not touched.
                            if (sources.MatchColumnA == null || sources.MatchColumnB == null)
                            {
                                completed = true;
                                return false;
                            }

                            // Groups are keyed by match code; the loops below read
                            // LocationInputIndex as a position in the B order and
                            // TargetInputIndices as positions in the A order.
                            aes = sources.LayerA.GetGroups(sources.LayerB, sources.MatchColumnB, sources.MatchColumnA, sources.IndexOrderB, sources.IndexOrderA, sources.IndexOrderB.Length, sources.IndexOrderA.Length);
                            // These flags mark which sorted A and B positions belong to any group,
                            // so objects outside every group can be dropped from the index orders.
                            aet = new bool[sources.IndexOrderA.Length];
                            aeu = new bool[sources.IndexOrderB.Length];
                            sources.ResultCount = 0;
                            foreach (GroupDescription group in aes.Values)
                            {
                                aeu[group.LocationInputIndex] = true;
                                foreach (int targetIndex in group.TargetInputIndices)
                                {
                                    aet[targetIndex] = true;
                                }
                            }

                            // Rebuilding shifts positions, so the returned maps translate each
                            // group's old sorted positions to new ones. This must run before aex
                            // and the B loop, because both index the rebuilt orders.
                            aev = sources.RebuildIndexOrderA(aet);
                            aew = sources.RebuildIndexOrderB(aeu);
                            foreach (GroupDescription group in aes.Values)
                            {
                                group.LocationInputIndex = aew[group.LocationInputIndex];
                                for (int t = 0; t < group.TargetInputIndices.Length; t++)
                                {
                                    group.TargetInputIndices[t] = aev[group.TargetInputIndices[t]];
                                }
                            }

                            // A centroids are fetched once, in sorted A order, and reused for
                            // every matching B object instead of once per pair.
                            aex = GetLocationPositions(sources.LayerA, sources.IndexOrderA);
                            aey = new List<DistanceMatrixPair>();
                            // Progress counts B objects, from 0 to the length of the B order.
                            aez = new Progress("Progress_CalcRoutes", 0, sources.IndexOrderB.Length, 0, true);
                            afa = aep._project.Backend.CreateProgress(aez);
                            afa.FireStart();
                            try
                            {
                                // Example: a B object whose group has three targets yields up to
                                // three pairs, one for each target within distanceLimit. A B
                                // object with no group is skipped and reports no progress step.
                                for (int sortedB = 0; sortedB < sources.IndexOrderB.Length; sortedB++)
                                {
                                    DistanceMatrixPair pair = new DistanceMatrixPair();
                                    pair.UnsortedIndexB = sources.IndexOrderB[sortedB];
                                    pair.SortedIndexB = sortedB;
                                    object matchCode = sources.MatchColumnB[pair.UnsortedIndexB];
                                    if (!aes.ContainsKey(matchCode))
                                        continue;

                                    Point locationB = sources.LayerB.GetGeoObjectCentroid_Unsorted_Impl(pair.UnsortedIndexB);
                                    pair.NameB = sources.IdColumnB[pair.UnsortedIndexB].ToString();
                                    foreach (int sortedA in aes[matchCode].TargetInputIndices)
                                    {
                                        pair.UnsortedIndexA = sources.IndexOrderA[sortedA];
                                        pair.SortedIndexA = sortedA;
                                        Point locationA = aex[sortedA];
                                        // The distance is the straight geographic distance between
                                        // the two centroids. No routing is done here, which is why
                                        // DriveTime is set to infinity below.
                                        pair.Distance = GeometryTools.GeoDistance(locationA, locationB);
                                        if (pair.Distance > distanceLimit)
                                            continue;

                                        pair.NameA = sources.IdColumnA[pair.UnsortedIndexA].ToString();
                                        // A route of zero length would be degenerate. Coincident
                                        // objects therefore get a two-point diagonal around the A
                                        // centroid, one unit each way on both axes; for example
                                        // (5,7) becomes (4,6)-(6,8).
                                        if (pair.Distance == 0f)
                                        {
                                            pair.Route = new Point[] { new Point(locationA.X - 1, locationA.Y - 1), new Point(locationA.X + 1, locationA.Y + 1) };
                                        }
                                        else
                                        {
                                            pair.Route = new Point[] { locationA, locationB };
                                        }
                                        pair.LayerA = sources.LayerA;
                                        pair.LayerB = sources.LayerB;
                                        pair.DriveTime = float.PositiveInfinity;
                                        aey.Add(pair);
                                    }

                                    // Cancellation is checked after each grouped B object. The
                                    // exception passes through the finally block that resets
                                    // progress, then through the outer finally.
                                    afa.FireStep(sortedB);
                                    if (afa.Cancelled)
                                        throw new TransactionCancelledException();
                                }
                            }
                            finally
                            {
                                // Progress is reset on normal completion and on cancellation
                                // alike.
                                if (afa != null)
                                    afa.FireReset();
                            }

                            sources.ResultCount = aey.Count;
                            // Every route built here has exactly two points, so the vertex count
                            // is twice the pair count.
                            sources.VertexCount = 2 * sources.ResultCount;
                            afc = aey.GetEnumerator();
                            // State 6 falls through to the code below, which returns the first
                            // pair in this same call.
                            aen = 6;
                            break;
                        // Resuming after a returned pair: go back to state 6 and advance the list.
                        case 7:
                            aen = 6;
                            break;
                        default:
                            completed = true;
                            return false;
                    }

                    if (afc.MoveNext())
                    {
                        afb = afc.Current;
                        aem = afb;
                        aen = 7;
                        completed = true;
                        return true;
                    }

                    // Results are used up. Disposing sets state -1, so any further call returns
                    // false.
                    DisposeResultsEnumerator();
                    completed = true;
                    return false;
                }
                finally
                {
                    if (!completed)
                        ((IDisposable)this).Dispose();
                }
            }

            DistanceMatrixPair IEnumerator<DistanceMatrixPair>.Current
            {
                [DebuggerHidden]
                get { return aem; }
            }

            [DebuggerHidden]
            void System.Collections.IEnumerator.Reset()
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Only states 6 and 7 hold an open list enumerator. In any other state there is
            /// nothing to release.
            /// </summary>
            void IDisposable.Dispose()
            {
                switch (aen)
                {
                    case 6:
                    case 7:
                        try { }
                        finally
                        {
                            this.DisposeResultsEnumerator();
                        }
                        break;
                }
            }

            object IEnumerator.Current
            {
                [DebuggerHidden]
                get
                {
                    return aem;
                }
            }

            /// <summary>
            /// The state becomes -1 before the list enumerator is released, so the sequence counts
            /// as finished.
            /// </summary>
            private void DisposeResultsEnumerator()
            {
                aen = -1;
                afc.Dispose();
            }
        }

        /// <summary>
        /// Carries the shared inputs and the per-object output arrays for parallel road snapping.
        /// snapVertices and used are indexed by sorted A position and must be allocated to the
        /// length of the A order before CreateSnappingTask runs.
        /// </summary>
        private sealed class SnappingTask
        {
            /// <summary>
            /// Coordinates of the snapped vertices.
            /// </summary>
            public SnappedVertex[] snapVertices;

            /// <summary>
            /// Contains the used flag for the vertices.
            /// </summary>
            public bool[] used;

            /// <summary>
            /// The current layer.
            /// </summary>
            public Layer layerA;

            public DistanceMatrixSettings settings;

            public DistanceMatrixSources sources;

            /// <summary>
            /// Computes snapping points of the unsorted input ojects.
            /// </summary>
            /// <param name="i">Index in the unsorted input settings.IndexOrderA</param>
            // Thread-save
            public void CreateSnappingTask(int i)
            {
                // i is a sorted position; the centroid is looked up through its unsorted index.
                int uIndexA = this.sources.IndexOrderA[i];
                Point srcLocation = layerA.GetGeoObjectCentroid_Unsorted_Impl(uIndexA);

                // A null snap leaves slot i at its default and used[i] false, and that later
                // excludes the object from routing.
                RoutingIndex.RoadSnap? snap = RoutingIndex.SnapOnRoad(this.settings.RoutingIndices, srcLocation, 0.02f, 10f);
                if (snap != null)
                {
                    // Each call writes only slot i of snapVertices and used, so parallel
                    // iterations never write to the same element.
                    snapVertices[i] = new SnappedVertex
                    {
                        UnsortedIndex = uIndexA,
                        Centroid = srcLocation,
                        Snap = snap.Value
                    };
                    used[i] = true;
                }
            }
        }

        /// <summary>
        /// Finds the routed distance for every unordered pair of snapped A objects once, from the
        /// earlier to the later object in sorted order. The pairs are returned lazily, each with
        /// its route.
        /// </summary>
        private sealed class DistanceMatrixPairStraightEnumerator : IEnumerable<DistanceMatrixPair>, IEnumerator<DistanceMatrixPair>
        {
            #region private fields used in the enumerable function
            private DistanceMatrixPair current;
            /// <summary>
            /// -2 marks an enumerable not yet handed out and 0 one ready to compute. 1 means
            /// computing, with cached routes held; 4 means reading results, 5 that a pair was just
            /// returned, and -1 that it is finished.
            /// </summary>
            private int state;
            private int initialThreadId;

            /// <summary>
            /// The current layer.
            /// </summary>
            public Layer layerA;

            public DistanceMatrixSettings settings;
            /// <summary>
            /// initialSettings and initialSources are copied into settings and sources each time an
            /// enumerator is handed out.
            /// </summary>
            public DistanceMatrixSettings initialSettings;
            public DistanceMatrixSources sources;
            public DistanceMatrixSources initialSources;

            /// <summary>
            /// The working pair whose fields are filled for each route found before it is added to
            /// pairs.
            /// </summary>
            public DistanceMatrixPair r;

            // inputs
            /// <summary>
            /// Enumeration of input objects.
            /// </summary>
            public List<SnappedVertex> sourceVertices;

            /// <summary>
            /// Route points of all pairs, appended in pair order. The count stored with each pair
            /// says how many consecutive points belong to it.
            /// </summary>
            public CachedList<Point> cachedRoutesTemp;

            // outputs
            /// <summary>
            /// Set of used rows in table B.
            /// </summary>
            public bool[] wHas;

            /// <summary>
            /// Used for generating the output.
            /// </summary>
            public List<KeyValuePair<DistanceMatrixPair, int>> pairs;

            public Progress prog;

            public EventProgressParam progr;

            /// <summary>
            /// Maps the B positions recorded in the pairs to the B order rebuilt from wHas; it is
            /// applied to each pair as the pair is returned.
            /// </summary>
            public Dictionary<int, int> sortOrderIndexB;

            /// <summary>
            /// Read position in cachedRoutesTemp, advanced by the vertex count of each returned
            /// pair.
            /// </summary>
            public int currBegin;

            public KeyValuePair<DistanceMatrixPair, int> kvp;

            public DistanceMatrixPair rpair;

            public SnappingTask snapping;

            public List<KeyValuePair<DistanceMatrixPair, int>>.Enumerator pairsEnumerator;

            #endregion private fields used in the enumerable function

            [DebuggerHidden]
            public DistanceMatrixPairStraightEnumerator(int state)
            {
                this.state = state;
                initialThreadId = Thread.CurrentThread.ManagedThreadId;
            }

            [DebuggerHidden]
            IEnumerator<DistanceMatrixPair> IEnumerable<DistanceMatrixPair>.GetEnumerator()
            {
                DistanceMatrixPairStraightEnumerator needle;
                // A fresh instance (state -2) is reused as its own enumerator on the creating
                // thread. Otherwise, for instance on a second enumeration or from another thread,
                // a new instance starting in state 0 is made, so no two enumerations share state.
                // Either way, settings and sources are reset from the initial values.
                if (Thread.CurrentThread.ManagedThreadId == initialThreadId && state == -2)
                {
                    state = 0;
                    needle = this;
                }
                else
                {
                    needle = new DistanceMatrixPairStraightEnumerator(0);
                    needle.layerA = layerA;
                }
                needle.settings = initialSettings;
                needle.sources = initialSources;
                return needle;
            }

            [DebuggerHidden]
            IEnumerator IEnumerable.GetEnumerator()
            {
                return ((IEnumerable<DistanceMatrixPair>)this).GetEnumerator();
            }

            /// <summary>
            /// Snapping, routing and collecting all pairs happen on the first call; later calls
            /// (state 5) only return the next stored pair. An exception that escapes disposes the
            /// instance through the finally block.
            /// </summary>
            bool IEnumerator.MoveNext()
            {
                bool completed = false;
                try
                {
                    switch (state)
                    {
                        case 0:
                            state = -1;
                            snapping = new SnappingTask();
                            snapping.settings = settings;
                            snapping.sources = sources;
                            snapping.layerA = layerA;
                            // With no A objects there is nothing to snap or route.
                            if (snapping.sources.IndexOrderA.Length == 0)
                            {
                                completed = true;
                                return false;
                            }

                            r = new DistanceMatrixPair();
                            r.LayerA = snapping.sources.LayerA;
                            r.LayerB = snapping.sources.LayerB;
                            snapping.snapVertices = new SnappedVertex[snapping.sources.IndexOrderA.Length];
                            snapping.used = new bool[snapping.sources.IndexOrderA.Length];
                            // Snapping runs in parallel over all sorted A positions and fills
                            // snapping.snapVertices and snapping.used.
                            Parallel.For(0, snapping.sources.IndexOrderA.Length, snapping.CreateSnappingTask);

                            // sourceVertices keeps the snapped objects in sorted A order. The
                            // routing loop indexes it together with the trimmed orders below.
                            sourceVertices = new List<SnappedVertex>();
                            for (int i = 0; i < snapping.snapVertices.Length; i++)
                            {
                                if (snapping.used[i])
                                    sourceVertices.Add(snapping.snapVertices[i]);
                            }

                            // A loses its last entry and B its first, so A position d is routed to
                            // B positions d and beyond, which stand for sourceVertices d+1 onward.
                            // Example: snapped p,q,s,t give A = p,q,s and B = q,s,t; d=0 routes p
                            // to q,s,t, d=1 routes q to s,t and d=2 routes s to t, six routes in
                            // all. The length checks stop an empty order from producing a negative
                            // array size.
                            snapping.sources.RebuildIndexOrderA(snapping.used);
                            if (snapping.sources.IndexOrderA.Length > 0)
                            {
                                int[] orderA = new int[snapping.sources.IndexOrderA.Length - 1];
                                Array.Copy(snapping.sources.IndexOrderA, orderA, snapping.sources.IndexOrderA.Length - 1);
                                snapping.sources.IndexOrderA = orderA;
                            }
                            snapping.sources.RebuildIndexOrderB(snapping.used);
                            if (snapping.sources.IndexOrderB.Length > 0)
                            {
                                int[] orderB = new int[snapping.sources.IndexOrderB.Length - 1];
                                Array.Copy(snapping.sources.IndexOrderB, 1, orderB, 0, snapping.sources.IndexOrderB.Length - 1);
                                snapping.sources.IndexOrderB = orderB;
                            }

                            // State 1 is set once the cache exists, so an exception during routing
                            // makes Dispose release the cache.
                            cachedRoutesTemp = new CachedList<Point>(Backend.CacheManager, null);
                            state = 1;
                            // wHas is sized to the trimmed B order and records which B positions
                            // got at least one route.
                            wHas = new bool[snapping.sources.IndexOrderB.Length];
                            pairs = new List<KeyValuePair<DistanceMatrixPair, int>>();
                            prog = new Progress("Progress_CalcRoutes", 0, snapping.sources.IndexOrderA.Length, 1, true);
                            progr = layerA._project.Backend.CreateProgress(prog);
                            progr.FireStart();
                            try
                            {
                                for (int d = 0; d < snapping.sources.IndexOrderA.Length; d++)
                                {
                                    progr.FireStep(d);
                                    if (progr.Cancelled)
                                        throw new TransactionCancelledException();

                                    r.UnsortedIndexA = snapping.sources.IndexOrderA[d];
                                    r.SortedIndexA = d;
                                    r.NameA = snapping.sources.IdColumnA[r.UnsortedIndexA].ToString();

                                    // The destinations are all later snapped objects; with three B
                                    // entries, d=0 gives 3 - 0 = 3 destinations and d=2 gives one.
                                    Point[] destinations = new Point[snapping.sources.IndexOrderB.Length - d];
                                    RoutingIndex.RoadSnap?[] destinationSnaps = new RoutingIndex.RoadSnap?[destinations.Length];
                                    for (int g = 0; g < destinations.Length; g++)
                                    {
                                        destinations[g] = sourceVertices[d + g + 1].Centroid;
                                        destinationSnaps[g] = sourceVertices[d + g + 1].Snap;
                                    }

                                    Point[][] routes = new Point[destinations.Length][];
                                    float[] optimizedValues = new float[destinations.Length];
                                    float[] otherValues = new float[destinations.Length];
                                    int[] routeIndices = new int[destinations.Length];
                                    // Hilbert codes are computed and passed only for fastest
                                    // routes whose speed profile has a maximum speed above 10;
                                    // otherwise null is passed.
                                    bool useHilbertCodes = snapping.settings.FastestRoutes && snapping.settings.SpeedProfile.MaximumSpeed > 10f;

                                    // Results come back in the preallocated arrays, one slot per
                                    // destination. The single source is the centroid of object d,
                                    // routed together with its snap and the destination snaps.
                                    layerA._project.Backend.RoutedDistance(
                                        snapping.settings.RoutingIndices,
                                        new Point[] { sourceVertices[d].Centroid },
                                        destinations,
                                        snapping.settings.FastestRoutes,
                                        true,
                                        null,
                                        routes,
                                        snapping.settings.SpeedProfile,
                                        snapping.settings.RoutingLimit,
                                        optimizedValues,
                                        otherValues,
                                        routeIndices,
                                        snapping.settings.DrawRoutedLines,
                                        IsochronDirection.Incoming,
                                        useHilbertCodes,
                                        Backend.CurrentTransaction,
                                        useHilbertCodes ? GetHilbertCodes(sourceVertices[d].Snap, destinationSnaps) : null,
                                        new RoutingIndex.RoadSnap?[] { sourceVertices[d].Snap },
                                        destinationSnaps,
                                        snapping.settings.AddSnapDistance);

                                    for (int n = 0; n < routeIndices.Length; n++)
                                    {
                                        // A negative route index skips the destination: no pair is
                                        // made, and wHas is not set for it by this route.
                                        if (routeIndices[n] < 0)
                                            continue;

                                        r.UnsortedIndexB = snapping.sources.IndexOrderB[n + d];
                                        r.SortedIndexB = n + d;
                                        r.NameB = snapping.sources.IdColumnB[r.UnsortedIndexB].ToString();

                                        // With snap distance added, two objects at the same
                                        // centroid would still get a nonzero value, so their
                                        // distance is forced to zero.
                                        bool samePlace = snapping.settings.AddSnapDistance && sourceVertices[d].Centroid.Equals(destinations[n]);
                                        // For fastest routes the optimized value is the drive time
                                        // and the other value the distance. For shortest routes it
                                        // is the other way round.
                                        if (snapping.settings.FastestRoutes)
                                        {
                                            r.Distance = samePlace ? 0f : otherValues[n];
                                            r.DriveTime = optimizedValues[n];
                                        }
                                        else
                                        {
                                            r.Distance = samePlace ? 0f : optimizedValues[n];
                                            r.DriveTime = otherValues[n];
                                        }

                                        wHas[r.SortedIndexB] = true;
                                        // Zero-distance pairs store a two-point diagonal around
                                        // the destination centroid, one unit each way, and record
                                        // a count of 2.
                                        if (r.Distance == 0f)
                                        {
                                            cachedRoutesTemp.Add(new Point(destinations[n].X - 1, destinations[n].Y - 1));
                                            cachedRoutesTemp.Add(new Point(destinations[n].X + 1, destinations[n].Y + 1));
                                            pairs.Add(new KeyValuePair<DistanceMatrixPair, int>(r, 2));
                                        }
                                        else
                                        {
                                            // The route points are copied into the cache, and the
                                            // pair records how many points were added.
                                            foreach (Point routePoint in routes[n])
                                            {
                                                cachedRoutesTemp.Add(routePoint);
                                            }
                                            pairs.Add(new KeyValuePair<DistanceMatrixPair, int>(r, routes[n].Length));
                                        }
                                    }
                                }
                            }
                            finally
                            {
                                if (progr != null)
                                    progr.FireReset();
                            }

                            // B positions that got no route are dropped. Pairs were recorded with
                            // the earlier positions, so the returned map is applied to each pair
                            // as it is returned.
                            sortOrderIndexB = snapping.sources.RebuildIndexOrderB(wHas);
                            snapping.sources.ResultCount = pairs.Count;
                            // VertexCount is the total number of cached points across all pairs.
                            snapping.sources.VertexCount = cachedRoutesTemp.Count;
                            currBegin = 0;
                            pairsEnumerator = pairs.GetEnumerator();
                            state = 4;
                            break;
                        case 5:
                            state = 4;
                            break;
                        default:
                            completed = true;
                            return false;
                    }

                    // Each returned pair gets its route back by reading kvp.Value consecutive
                    // points from currBegin onward. This works because pairs and points were
                    // appended in the same order and are read front to back.
                    if (pairsEnumerator.MoveNext())
                    {
                        kvp = pairsEnumerator.Current;
                        rpair = kvp.Key;
                        rpair.SortedIndexB = sortOrderIndexB[rpair.SortedIndexB];
                        rpair.Route = new Point[kvp.Value];
                        for (int s = 0; s < rpair.Route.Length; s++)
                        {
                            rpair.Route[s] = cachedRoutesTemp[currBegin++];
                        }
                        current = rpair;
                        state = 5;
                        completed = true;
                        return true;
                    }

                    // Results are used up: the pairs enumerator and the cache are both released,
                    // leaving state -1.
                    DisposePairsEnumerator();
                    DisposeCachedRoutes();
                    completed = true;
                    return false;
                }
                finally
                {
                    if (!completed)
                        ((IDisposable)this).Dispose();
                }
            }

            DistanceMatrixPair IEnumerator<DistanceMatrixPair>.Current
            {
                [DebuggerHidden]
                get { return current; }
            }

            [DebuggerHidden]
            void System.Collections.IEnumerator.Reset()
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// State 1 holds only the cache; states 4 and 5 also hold the pairs enumerator. That
            /// enumerator is released first, and the cache is released in a finally block, so the
            /// cache goes even if the first release throws.
            /// </summary>
            void IDisposable.Dispose()
            {
                switch (state)
                {
                    case 1:
                    case 4:
                    case 5:
                        try
                        {
                            if (state == 4 || state == 5)
                                DisposePairsEnumerator();
                        }
                        finally
                        {
                            DisposeCachedRoutes();
                        }
                        break;
                }
            }

            object IEnumerator.Current
            {
                [DebuggerHidden]
                get
                {
                    return current;
                }
            }

            /// <summary>
            /// Marks the enumerator finished, then releases the cached points if the cache was
            /// created.
            /// </summary>
            private void DisposeCachedRoutes()
            {
                state = -1;
                IDisposable routes = cachedRoutesTemp;
                if (routes != null)
                    routes.Dispose();
            }

            /// <summary>
            /// After the pairs enumerator is released, the state drops back to 1, because the cache
            /// is still held.
            /// </summary>
            private void DisposePairsEnumerator()
            {
                state = 1;
                pairsEnumerator.Dispose();
            }
        }

        private sealed partial class DistanceMatrixPairEnumeratorSinkRestriction : IEnumerable<DistanceMatrixPair>, IEnumerator<DistanceMatrixPair>
        {
            private DistanceMatrixPair current;

            /// <summary>
            /// Enumerator state; GetEnumerator treats -2 as an enumerable not yet handed out.
            /// </summary>
            private int state;

            private int initialThreadId;

            public Layer layerA;

            public DistanceMatrixSettings settings;

            public DistanceMatrixSettings initialSettings;

            public DistanceMatrixSources sources;

            public DistanceMatrixSources initialSources;

            public DistanceMatrixPair r;

            // key: matchcode; value: descriptor with target objects
            public Dictionary<object, GroupDescription> groups;

            // outputs
            /// <summary>
            /// Set of used columns in table B.
            /// </summary>
            public bool[] wHas;

            public bool[] wUsed;

            public Dictionary<int, int> outputIndicesA;

            public Dictionary<int, int> outputIndicesB;

            // inputs
            /// <summary>
            /// Enumeration of input objects.
            /// </summary>
            public List<SnappedVertex> sourceVertices;

            public List<SnappedVertex> targetVertices;

            public CachedList<Point> cachedRoutesTemp;

            /// <summary>
            /// Used for generating the output.
            /// </summary>
            public List<KeyValuePair<DistanceMatrixPair, PairOf<int>>> pairs;

            public Progress prog;

            public EventProgressParam progr;

            public KeyValuePair<DistanceMatrixPair, PairOf<int>> kvp;

            public DistanceMatrixPair rpair;

            public int currBegin;

            public List<KeyValuePair<DistanceMatrixPair, PairOf<int>>>.Enumerator pairsEnumerator;

            /// <summary>
            /// Follows the same rule as the straight enumerator: a fresh instance on the creating
            /// thread serves as its own enumerator, and otherwise a new instance created with state
            /// 0 is returned.
            /// </summary>
            [DebuggerHidden]
            IEnumerator<DistanceMatrixPair> IEnumerable<DistanceMatrixPair>.GetEnumerator()
            {
                DistanceMatrixPairEnumeratorSinkRestriction needle;
                if (Thread.CurrentThread.ManagedThreadId == initialThreadId && state == -2)
                {
                    state = 0;
                    needle = this;
                }
                else
                {
                    needle = new DistanceMatrixPairEnumeratorSinkRestriction(0);
                    needle.layerA = layerA;
                }
                // Settings and sources are reset from the initial values on every hand-out, so
                // each enumeration starts from the same inputs.
                needle.settings = initialSettings;
                needle.sources = initialSources;
                return needle;
            }

            [DebuggerHidden]
            IEnumerator IEnumerable.GetEnumerator()
            {
                return ((IEnumerable<DistanceMatrixPair>)this).GetEnumerator();
            }
        }
        #endregion // Nested classes
    }
}
