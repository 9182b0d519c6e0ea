/*
 * Defines the private value types behind the distance matrix and the iterator that builds its
 * routed, match-based pairs. The iterator groups customers (side A) and locations (side B) by a
 * shared match value. It rebuilds both index orders from the entries that belong to a group, snaps
 * both sides to roads and routes each location to the customers of its group. Reached pairs are
 * collected with their route vertices in one cache-backed list. The index orders are then rebuilt
 * again from the reached entries, and the pairs are remapped, sorted and yielded, each with its
 * own copy of its route.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Drawing;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using LL = SymeLor.GeoMarketing.LowLevelBackend;
using BD = System.Drawing.Imaging.BitmapData;
using System.Security.Cryptography;
using System.Security;
using System.Security.AccessControl;
using SymeLor.GeoMarketing.Compatibility;
using SymeLor.GeoMarketing.Filters;

#pragma warning disable 168
#pragma warning disable 219
namespace SymeLor.GeoMarketing.Backend
{
    public partial class Layer : ProjectMember, ILayer
    {
        private struct ImportFormatData
        {
            public Int32 BrushIndex;
            public Int32 PenIndex;
            public Int32 SymbolIndex;
            public Int32 FontIndex;
            public Int32 LabelPenIndex;
            public LabelPosition LabelPosition;
        }

        #region Distance Computation
        #region DistancePair
        /// <summary>
        /// One result row of the distance matrix. The A side is a customer and the B side a
        /// location, each given by display name, layer, index into the layer's unsorted storage and
        /// position in the current index order.
        /// </summary>
        private struct DistanceMatrixPair
        {
            public string NameA;
            public Layer LayerA;
            public int UnsortedIndexA;
            public int SortedIndexA;

            public string NameB;
            public Layer LayerB;
            public int UnsortedIndexB;
            public int SortedIndexB;

            /// <summary>
            /// Distance and DriveTime are both filled whichever metric the routing optimised.
            /// Distance is forced to 0 when snap distance is added and the location and customer
            /// share a centroid.
            /// </summary>
            public float Distance;
            public float DriveTime;

            /// <summary>
            /// Holds the route vertices, or two points one unit either side of the customer when
            /// Distance is 0.
            /// </summary>
            public Point[] Route;
        }
        #endregion

        private struct PartnerDistancePair
        {
            public Int32 Partner;
            public Single Distance;
        }

        /// <summary>
        /// A point with its centroid and road snap, which the router takes as start or target.
        /// </summary>
        private struct SnappedVertex
        {
            public Int32 UnsortedIndex;
            public Point Centroid;
            public RoutingIndex.RoadSnap Snap;
        }

        /// <summary>
        /// Routes from every location to all customers that share its match value
        /// and yields one pair per reachable customer, including the route vertices.
        /// </summary>
        private IEnumerable<DistanceMatrixPair> GetMatchedRoutedDistancePairs(DistanceMatrixSettings settings, DistanceMatrixSources sources)
        {
            // Without a match column on both sides no pairing exists, so the iterator yields
            // nothing.
            if (sources.MatchColumnA == null || sources.MatchColumnB == null)
                yield break;

            DistanceMatrixPair pair = new DistanceMatrixPair();
            pair.LayerA = sources.LayerA;
            pair.LayerB = sources.LayerB;

            // Groups are keyed by match value. Each has one location (LocationInputIndex, a
            // position in IndexOrderB) and the customers sharing that value (TargetInputIndices,
            // positions in IndexOrderA).
            Dictionary<object, GroupDescription> groups = sources.LayerA.GetGroups(sources.LayerB, sources.MatchColumnB, sources.MatchColumnA, sources.IndexOrderB, sources.IndexOrderA, sources.IndexOrderB.Length, sources.IndexOrderA.Length);
            bool[] usedA = new bool[sources.IndexOrderA.Length];
            bool[] usedB = new bool[sources.IndexOrderB.Length];
            // Only entries that belong to some group are flagged as used for the rebuild below.
            foreach (GroupDescription group in groups.Values)
            {
                usedB[group.LocationInputIndex] = true;
                foreach (int target in group.TargetInputIndices)
                    usedA[target] = true;
            }

            // The rebuilt orders change positions, so the returned maps translate every group's
            // old positions into new ones; without this the indices below would point at the wrong
            // customers and locations.
            int[] mapA = sources.RebuildIndexOrderA(usedA);
            int[] mapB = sources.RebuildIndexOrderB(usedB);
            foreach (GroupDescription group in groups.Values)
            {
                group.LocationInputIndex = mapB[group.LocationInputIndex];
                for (int t = 0; t < group.TargetInputIndices.Length; t++)
                    group.TargetInputIndices[t] = mapA[group.TargetInputIndices[t]];
            }

            List<SnappedVertex> customers = new List<SnappedVertex>();
            List<SnappedVertex> locations = new List<SnappedVertex>();
            // Snapping runs after the rebuild, and the loop below indexes customers by position in
            // IndexOrderA and locations by position in IndexOrderB.
            SnapCustomersAndLocations(settings, sources, customers, locations);

            // All route vertices go into one cache-backed list and each result keeps only its
            // start and count. The list is disposed when the using block ends, so each yielded
            // pair copies its route out first.
            using (LL.CachedList<Point> vertices = new LL.CachedList<Point>(Backend.CacheManager, (IComparer<Point>)null))
            {
                // Fresh flags, sized to the rebuilt orders, now record only entries that appear in
                // at least one reached pair, for a second rebuild after routing.
                usedA = new bool[sources.IndexOrderA.Length];
                usedB = new bool[sources.IndexOrderB.Length];
                List<KeyValuePair<DistanceMatrixPair, PairOf<int>>> results = new List<KeyValuePair<DistanceMatrixPair, PairOf<int>>>();

                // Progress steps once per location. A cancel seen at the next step ends the run
                // with TransactionCancelledException, and the finally block resets progress on
                // every exit.
                Progress progress = new Progress("Progress_CalcRoutes", 0, sources.IndexOrderB.Length, 1, true);
                EventProgressParam progressParam = _project.Backend.CreateProgress(progress);
                progressParam.FireStart();
                try
                {
                    for (int location = 0; location < sources.IndexOrderB.Length; location++)
                    {
                        progressParam.FireStep(location);
                        if (progressParam.Cancelled)
                            throw new TransactionCancelledException();

                        pair.UnsortedIndexB = sources.IndexOrderB[location];
                        pair.SortedIndexB = location;
                        pair.NameB = sources.IdColumnB[pair.UnsortedIndexB].ToString();

                        object matchValue = sources.MatchColumnB[sources.IndexOrderB[location]];
                        // The lookup expects a group for the match value of every location in the
                        // order.
                        int[] targets = groups[matchValue].TargetInputIndices;
                        Point[] targetPoints = new Point[targets.Length];
                        RoutingIndex.RoadSnap?[] targetSnaps = new RoutingIndex.RoadSnap?[targetPoints.Length];
                        for (int k = 0; k < targetPoints.Length; k++)
                        {
                            targetPoints[k] = customers[targets[k]].Centroid;
                            targetSnaps[k] = customers[targets[k]].Snap;
                        }

                        Point[][] routes = new Point[targetPoints.Length][];
                        float[] primaryValues = new float[targetPoints.Length];
                        float[] secondaryValues = new float[targetPoints.Length];
                        int[] reached = new int[targetPoints.Length];
                        // Hilbert codes are computed and passed only for fastest routes with a
                        // maximum speed above 10.
                        bool useHilbertCodes = settings.FastestRoutes && settings.SpeedProfile.MaximumSpeed > 10f;

                        // One call routes from the single location to all its customers and fills
                        // routes, primaryValues, secondaryValues and reached per target, in target
                        // order.
                        _project.Backend.RoutedDistance(settings.RoutingIndices, new Point[] { locations[location].Centroid }, targetPoints,
                            settings.FastestRoutes, true, progress, routes, settings.SpeedProfile, settings.RoutingLimit,
                            primaryValues, secondaryValues, reached, settings.DrawRoutedLines, IsochronDirection.FromCenter, useHilbertCodes,
                            Backend.CurrentTransaction, useHilbertCodes ? GetHilbertCodes(locations[location].Snap, targetSnaps) : null,
                            new RoutingIndex.RoadSnap?[] { locations[location].Snap }, targetSnaps, settings.AddSnapDistance);

                        for (int r = 0; r < reached.Length; r++)
                        {
                            // A negative reached entry marks a customer the router did not reach,
                            // which yields no pair.
                            if (reached[r] < 0)
                                continue;

                            pair.SortedIndexA = targets[r];
                            pair.UnsortedIndexA = sources.IndexOrderA[pair.SortedIndexA];
                            pair.NameA = sources.IdColumnA[pair.UnsortedIndexA].ToString();

                            bool samePoint = settings.AddSnapDistance && locations[location].Centroid.Equals(targetPoints[r]);
                            // For fastest routes the primary value is the drive time and the
                            // secondary the distance; for shortest routes it is the other way
                            // round.
                            if (settings.FastestRoutes)
                            {
                                pair.Distance = samePoint ? 0f : secondaryValues[r];
                                pair.DriveTime = primaryValues[r];
                            }
                            else
                            {
                                pair.Distance = samePoint ? 0f : primaryValues[r];
                                pair.DriveTime = secondaryValues[r];
                            }

                            int firstVertex = vertices.Count;
                            usedA[pair.SortedIndexA] = true;
                            usedB[pair.SortedIndexB] = true;
                            // A zero distance is stored as two vertices one unit below-left and
                            // above-right of the customer, e.g. (100,200) gives (99,199) and
                            // (101,201).
                            if (pair.Distance == 0f)
                            {
                                vertices.Add(new Point(targetPoints[r].X - 1, targetPoints[r].Y - 1));
                                vertices.Add(new Point(targetPoints[r].X + 1, targetPoints[r].Y + 1));
                                // pair is a struct, so adding it stores a copy and reusing pair
                                // for the next target leaves stored rows unchanged. The PairOf
                                // holds the first vertex index and the vertex count.
                                results.Add(new KeyValuePair<DistanceMatrixPair, PairOf<int>>(pair, new PairOf<int>(firstVertex, 2)));
                            }
                            else
                            {
                                foreach (Point vertex in routes[r])
                                    vertices.Add(vertex);
                                results.Add(new KeyValuePair<DistanceMatrixPair, PairOf<int>>(pair, new PairOf<int>(firstVertex, routes[r].Length)));
                            }
                        }
                    }
                }
                finally
                {
                    if (progressParam != null)
                        progressParam.FireReset();
                }

                // The second rebuild uses the reached-only flags. Its maps turn each result's
                // positions into positions in the final orders.
                mapA = sources.RebuildIndexOrderA(usedA);
                mapB = sources.RebuildIndexOrderB(usedB);
                // Results are sorted by their positions before remapping. ResultCount and
                // VertexCount are set before the first yield, so a caller can read them once
                // enumeration has started.
                results.Sort(CompareASortedBSorted);
                sources.ResultCount = results.Count;
                sources.VertexCount = vertices.Count;

                foreach (KeyValuePair<DistanceMatrixPair, PairOf<int>> result in results)
                {
                    DistanceMatrixPair resultPair = result.Key;
                    resultPair.SortedIndexA = mapA[resultPair.SortedIndexA];
                    resultPair.SortedIndexB = mapB[resultPair.SortedIndexB];
                    // Example: a result with PairOf (10, 4) gets vertices 10 to 13 copied into its
                    // Route.
                    int vertexIndex = result.Value[0];
                    resultPair.Route = new Point[result.Value[1]];
                    for (int v = 0; v < resultPair.Route.Length; v++)
                        resultPair.Route[v] = vertices[vertexIndex++];
                    yield return resultPair;
                }
            }
        }

        #endregion
    }
}
