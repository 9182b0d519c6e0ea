/*
 * Builds a road distance matrix that pairs each customer object with the location the routing
 * engine picks for it, and yields one DistanceMatrixPair per matched customer together with its
 * drawn route. Customers come from this layer's objects in IndexOrderA and locations from
 * sources.LayerB in IndexOrderB. SnapCustomersAndLocations runs first and drops objects that
 * cannot be snapped to a road. RoutedDistance then routes from the locations to the customers, and
 * the results are renumbered through RebuildIndexOrderA/B and sorted by A index, then B index.
 * GetHilbertCodes builds per-level Hilbert cell counts of the snapped edge endpoints for the
 * hierarchical routing mode.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Data.SqlClient;
using System.Threading.Tasks;
using System.Xml.Xsl;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Backend
{
    public partial class Layer :ProjectMember, ILayer
    {

        /// <summary>
        /// Because this is an iterator, none of the body runs, including the snapping and the
        /// index-order rebuilds on sources, until the first MoveNext; the route cache is disposed
        /// when enumeration ends or the enumerator is disposed. Only customers for which
        /// RoutedDistance reports a start location produce a result.
        /// </summary>
        private IEnumerable<DistanceMatrixPair> RouteDistanceMatrix_Road_NearestLocation(DistanceMatrixSettings settings, DistanceMatrixSources sources)
        {

            var pair=new DistanceMatrixPair()
                         {                            
                            LayerA = sources.LayerA,
                            LayerB = sources.LayerB
                         };

            List<SnappedVertex> customers=new List<SnappedVertex>();
            List<SnappedVertex> locations = new List<SnappedVertex>();
            // Fills both lists in IndexOrderA/IndexOrderB order and removes unsnappable objects
            // from the index orders, so the array sizes taken from IndexOrderA/IndexOrderB below
            // assume they now match the list counts.
            SnapCustomersAndLocations(settings,sources,customers,locations);

            // Holds every route vertex back to back; each result keeps only its start position and
            // count into this list, and the Route arrays are copied out while yielding.
            using (var routes = new CachedList<Point>(Backend.CacheManager, null))
            {
                // Record which A and B entries appear in any result, so the index orders can be
                // shrunk to the matched entries afterwards.
                bool[] usedA = new bool[sources.IndexOrderA.Length];
                bool[] usedB = new bool[sources.IndexOrderB.Length];
                var results = new List<KeyValuePair<DistanceMatrixPair,PairOf<int>>>();
                // Location points are the routing sources and customer points the targets,
                // matching IsochronDirection.ToCenter in the call below.
                var geoFrom = new Point[sources.IndexOrderB.Length];
                RoutingIndex.RoadSnap?[] startSnaps = new RoutingIndex.RoadSnap?[geoFrom.Length];
                for (int i = 0; i < geoFrom.Length; i++)
                {
                    geoFrom[i] = locations[i].Centroid;
                    startSnaps[i] = locations[i].Snap;
                }
                var geoTo = new Point[sources.IndexOrderA.Length];
                RoutingIndex.RoadSnap?[] endSnaps = new RoutingIndex.RoadSnap?[geoTo.Length];
                for (int i = 0; i < geoTo.Length; i++)
                {
                    geoTo[i] = customers[i].Centroid;
                    endSnaps[i] = customers[i].Snap;
                }
                var vertices = new Point[geoTo.Length][];
                var result = new float[geoTo.Length];
                var otherResult = new float[geoTo.Length];
                var startPointNumbers = new int[geoTo.Length];
                // The hierarchy is used only for fastest routes with a maximum speed above 10; in
                // that case the Hilbert cell counts of all snapped endpoints are computed and
                // passed along.
                bool useHierarchy = settings.FastestRoutes && settings.SpeedProfile.MaximumSpeed > 10;                
                // Fills, per customer index b, result and otherResult, the route vertices in
                // vertices[b], and in startPointNumbers[b] the index of the chosen location in the
                // locations list.
                _project.Backend.RoutedDistance(
                    settings.RoutingIndices,
                    geoFrom,
                    geoTo,
                    settings.FastestRoutes,
                    true,
                    null,
                    vertices,
                    settings.SpeedProfile,
                    settings.RoutingLimit,
                    result,
                    otherResult,
                    startPointNumbers,
                    settings.DrawRoutedLines,
                    IsochronDirection.ToCenter,
                    useHierarchy,
                    Backend.CurrentTransaction,
                    useHierarchy ? GetHilbertCodes(startSnaps, endSnaps) : null,
                    startSnaps,
                    endSnaps,
                    settings.AddSnapDistance);
                for (int b = 0; b < startPointNumbers.Length; b++)
                {
                    // A negative start point number means no location was reached for this
                    // customer, so it yields no result.
                    if (startPointNumbers[b] >= 0)
                    {
                        pair.UnsortedIndexA = sources.IndexOrderA[b];
                        pair.SortedIndexA = b;
                        pair.NameA = sources.IdColumnA[pair.UnsortedIndexA].ToString();
                        pair.SortedIndexB = startPointNumbers[b];
                        pair.UnsortedIndexB = sources.IndexOrderB[pair.SortedIndexB];
                        pair.NameB = sources.IdColumnB[pair.UnsortedIndexB].ToString();
                        // With AddSnapDistance, a customer whose centroid equals its location's
                        // centroid gets distance 0 regardless of what the router returned.
                        bool sameVertex = settings.AddSnapDistance && locations[startPointNumbers[b]].Centroid.Equals(geoTo[b]);
                        // The router's primary output is drive time for fastest routes and
                        // distance otherwise, so result and otherResult swap roles between the two
                        // branches.
                        if (settings.FastestRoutes)
                        {
                            if (sameVertex) pair.Distance = 0;
                            else pair.Distance = otherResult[b];                            
                            pair.DriveTime = result[b];
                        }
                        else
                        {
                            if (sameVertex) pair.Distance = 0;
                            else pair.Distance = result[b];
                            pair.DriveTime = otherResult[b];
                        }
                        // Start offset of this pair's vertices in the shared route list, taken
                        // before anything is added.
                        int startPos = routes.Count;
                        usedA[pair.SortedIndexA] = true;
                        usedB[pair.SortedIndexB] = true;
                        // A zero-distance pair has no usable route, so a two-point diagonal
                        // segment from (x-1, y-1) to (x+1, y+1) around the customer is stored
                        // instead; for a customer at (100, 50) that is (99, 49) to (101, 51).
                        if (pair.Distance == 0)
                        {
                            var p1 = new Point(geoTo[b].X - 1, geoTo[b].Y - 1);
                            var p2 = new Point(geoTo[b].X + 1, geoTo[b].Y + 1);
                            routes.Add(p1);
                            routes.Add(p2);
                            results.Add(new KeyValuePair<DistanceMatrixPair, PairOf<int>>(pair, new PairOf<int>(startPos, 2)));                            
                        }
                        else
                        {
                            foreach (Point point in vertices[b]) routes.Add(point);
                            results.Add(new KeyValuePair<DistanceMatrixPair, PairOf<int>>(pair, new PairOf<int>(startPos, vertices[b].Length)));
                        }
                    }
                }
                // The returned arrays map each old sorted index to the one it has after unmatched
                // entries are dropped, and are applied to every pair below.
                var replacementA = sources.RebuildIndexOrderA(usedA);
                var replacementB = sources.RebuildIndexOrderB(usedB);

                // The sort uses the sorted indices from before the remapping.
                results.Sort(CompareASortedBSorted);

                // Counts are set before the first pair is yielded, so they are available once
                // enumeration has started.
                sources.ResultCount = results.Count;
                sources.VertexCount = routes.Count;
                foreach (KeyValuePair<DistanceMatrixPair, PairOf<int>> kvp in results)
                {
                    DistanceMatrixPair resultPair = kvp.Key;
                    resultPair.SortedIndexA = replacementA[resultPair.SortedIndexA];
                    resultPair.SortedIndexB = replacementB[resultPair.SortedIndexB];
                    var position = kvp.Value[0];
                    resultPair.Route = new Point[kvp.Value[1]];
                    for (int p = 0; p < resultPair.Route.Length; p++)
                    {
                        // Copies this pair's slice of the shared route list, walking from its
                        // stored start position for its stored vertex count.
                        resultPair.Route[p] = routes[position++];
                    }
                    yield return resultPair;
                }
            }

        }

        /// <summary>
        /// Same counting as the overload below, but for a single start snap. The first start
        /// endpoint is stored with a plain assignment, which gives the same result as incrementing
        /// because the dictionaries are still empty at that point.
        /// </summary>
        static Dictionary<uint, int>[] GetHilbertCodes(RoutingIndex.RoadSnap startSnap, RoutingIndex.RoadSnap?[] endSnaps)
        {
            var result = new Dictionary<uint, int>[32];
            for (int i = 0; i < result.Length; i++) result[i] = new Dictionary<uint, int>();
            // PercentAlongEdge below 100 means the snap is not at the edge's end point, so the
            // edge's start point is counted. Above 0 means the snap is not at the start point, so
            // the end point is counted. An interior snap counts both.
            if (startSnap.PercentAlongEdge < 100)
            {
                uint code = GeometryTools.CalcHilbertCode(startSnap.Edge.StartPoint.GeoPosition);
                for (int i = 0; i < result.Length; i++)
                {
                    // Level i keys the code shifted right by i bits, so higher levels merge
                    // neighbouring cells. For example, code 11 is key 11 at level 0, 5 at level 1,
                    // 2 at level 2, 1 at level 3 and 0 from level 4 up.
                    result[i][code >> i] = 1;
                }
            }
            if (startSnap.PercentAlongEdge > 0)
            {
                uint code = GeometryTools.CalcHilbertCode(startSnap.Edge.EndPoint.GeoPosition);
                for (int i = 0; i < result.Length; i++)
                {
                    uint c = code >> i;
                    if (result[i].ContainsKey(c)) result[i][c]++;
                    else result[i][c] = 1;
                }
            }
            for (int i = 0; i < endSnaps.Length; i++)
            {
                if (endSnaps[i].HasValue)
                {
                    if (endSnaps[i].Value.PercentAlongEdge < 100)
                    {
                        uint code = GeometryTools.CalcHilbertCode(endSnaps[i].Value.Edge.StartPoint.GeoPosition);
                        for (int j = 0; j < result.Length; j++)
                        {
                            uint c = code >> j;
                            if (result[j].ContainsKey(c)) result[j][c]++;
                            else result[j][c] = 1;
                        }
                    }
                    if (endSnaps[i].Value.PercentAlongEdge > 0)
                    {
                        uint code = GeometryTools.CalcHilbertCode(endSnaps[i].Value.Edge.EndPoint.GeoPosition);
                        for (int j = 0; j < result.Length; j++)
                        {
                            uint c = code >> j;
                            if (result[j].ContainsKey(c)) result[j][c]++;
                            else result[j][c] = 1;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns 32 dictionaries, one per shift level 0 to 31, each mapping a coarsened Hilbert
        /// code to the number of snapped edge endpoints falling in that cell. Start and end snaps
        /// are counted together, and entries without a value are skipped.
        /// </summary>
        static Dictionary<uint, int>[] GetHilbertCodes(RoutingIndex.RoadSnap?[] startSnaps, RoutingIndex.RoadSnap?[] endSnaps)
        {
            var result = new Dictionary<uint, int>[32];
            for (int i = 0; i < result.Length; i++) result[i] = new Dictionary<uint, int>();
            for (int i = 0; i < startSnaps.Length; i++)
            {
                if (startSnaps[i].HasValue)
                {
                    if (startSnaps[i].Value.PercentAlongEdge < 100)
                    {
                        uint code = GeometryTools.CalcHilbertCode(startSnaps[i].Value.Edge.StartPoint.GeoPosition);
                        for (int j = 0; j < result.Length; j++)
                        {
                            uint c = code >> j;
                            // An endpoint shared by several snaps increments the same key, so the
                            // count can exceed 1.
                            if (result[j].ContainsKey(c)) result[j][c]++;
                            else result[j][c] = 1;
                        }
                    }
                    if (startSnaps[i].Value.PercentAlongEdge > 0)
                    {
                        uint code = GeometryTools.CalcHilbertCode(startSnaps[i].Value.Edge.EndPoint.GeoPosition);
                        for (int j = 0; j < result.Length; j++)
                        {
                            uint c = code >> j;
                            if (result[j].ContainsKey(c)) result[j][c]++;
                            else result[j][c] = 1;
                        }
                    }
                }
            }
            for (int i = 0; i < endSnaps.Length; i++)
            {
                if (endSnaps[i].HasValue)
                {
                    if (endSnaps[i].Value.PercentAlongEdge < 100)
                    {
                        uint code = GeometryTools.CalcHilbertCode(endSnaps[i].Value.Edge.StartPoint.GeoPosition);
                        for (int j = 0; j < result.Length; j++)
                        {
                            uint c = code >> j;
                            if (result[j].ContainsKey(c)) result[j][c]++;
                            else result[j][c] = 1;
                        }
                    }
                    if (endSnaps[i].Value.PercentAlongEdge > 0)
                    {
                        uint code = GeometryTools.CalcHilbertCode(endSnaps[i].Value.Edge.EndPoint.GeoPosition);
                        for (int j = 0; j < result.Length; j++)
                        {
                            uint c = code >> j;
                            if (result[j].ContainsKey(c)) result[j][c]++;
                            else result[j][c] = 1;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Snaps each A object's centroid and each B object's centroid onto the road network.
        /// Objects that fail to snap are left out of customers/locations, and their flags stay
        /// false for the index-order rebuild.
        /// </summary>
        private void SnapCustomersAndLocations(DistanceMatrixSettings settings, DistanceMatrixSources sources,List<SnappedVertex> customers,List<SnappedVertex> locations)
        {
            var usedA = new bool[sources.IndexOrderA.Length];
            var vertices = new SnappedVertex[sources.IndexOrderA.Length];
            // Each iteration writes only its own slot in vertices and usedA, so the parallel loop
            // needs no locking, and collecting the results afterwards in index order keeps
            // customers in IndexOrderA order.
            Parallel.For(0, sources.IndexOrderA.Length, i =>
            {
                int id = sources.IndexOrderA[i];
                // Customer centroids are read from this layer, while location centroids below come
                // from sources.LayerB.
                var centroid = GetGeoObjectCentroid_Unsorted_Impl(id);
                var snap = RoutingIndex.SnapOnRoad(settings.RoutingIndices, centroid, 0.02f, 10);
                if (snap.HasValue)
                {
                    var v = new SnappedVertex();
                    v.UnsortedIndex = id;
                    v.Centroid = centroid;
                    v.Snap = snap.Value;
                    vertices[i] = v;
                    usedA[i] = true;
                }
            }
                );
            // The collection loop runs before RebuildIndexOrderA, because usedA is indexed by
            // positions in the old IndexOrderA.
            for (int i = 0; i < vertices.Length; i++) if (usedA[i]) customers.Add(vertices[i]);
            sources.RebuildIndexOrderA(usedA);


            // usedB and the vertex array are sized from the current IndexOrderB, which the A-side
            // rebuild does not touch.
            var usedB = new bool[sources.IndexOrderB.Length];
            vertices = new SnappedVertex[sources.IndexOrderB.Length];
            Parallel.For(0, sources.IndexOrderB.Length, i =>
            {
                int id = sources.IndexOrderB[i];
                var centroid = sources.LayerB.GetGeoObjectCentroid_Unsorted_Impl(id);
                var snap = RoutingIndex.SnapOnRoad(settings.RoutingIndices, centroid, 0.02f, 10);
                if (snap.HasValue)
                {
                    var v = new SnappedVertex();
                    v.UnsortedIndex = id;
                    v.Centroid = centroid;
                    v.Snap = snap.Value;
                    vertices[i] = v;
                    usedB[i] = true;
                }
            }
                );
            for (int i = 0; i < vertices.Length; i++) if (usedB[i]) locations.Add(vertices[i]);
            sources.RebuildIndexOrderB(usedB);

        }

        /// <summary>
        /// Orders results by SortedIndexA, and pairs with the same A index by SortedIndexB.
        /// </summary>
        int CompareASortedBSorted(KeyValuePair<DistanceMatrixPair, PairOf<int>> a, KeyValuePair<DistanceMatrixPair, PairOf<int>> b)
        {
            if (a.Key.SortedIndexA != b.Key.SortedIndexA) return a.Key.SortedIndexA.CompareTo(b.Key.SortedIndexA);
            else return a.Key.SortedIndexB.CompareTo(b.Key.SortedIndexB);
        }
    }
}
