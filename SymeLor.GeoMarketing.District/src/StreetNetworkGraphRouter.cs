/*
 * Builds a street network from road layers and uses it to fill a DistanceGraph with travel lengths
 * or minutes between locations. CreateStreetIndex turns every road part into a pair of directed
 * edges keyed by their start vertex, splits them into normal and express B-trees, and writes them
 * to ".sni" and ".xni" files. The CalculateForRegions overloads load that network or wrap live
 * routing indices, anchor each area object of the graph layer on a network vertex, collect pairs
 * of areas joined by one street edge, and then run bounded shortest-path searches between
 * neighbours, to and from express vertices, and inside the express network. CalculateForPoints
 * snaps point centroids onto road edges in parallel, links points that share an edge directly, and
 * runs a multi-source search from the edge ends. Each entry point runs inside a transaction on the
 * graph's layer and reports its work as numbered steps of one parent progress, whose child
 * progresses the helpers create and reset.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using SymeLor.GeoMarketing.Backend;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.District
{
    /// <summary>
    /// Stateless router; every method works only on its arguments, the static subtype table and the
    /// temporary B-trees it creates.
    /// </summary>
    internal static class StreetNetworkGraphRouter
    {
        /// <summary>
        /// Road subtype names ordered from the highest road class to the lowest; CheckReach uses a
        /// layer's position in this array as its road class, and Array.IndexOf gives -1 for a
        /// subtype that is not listed.
        /// </summary>
        private static readonly string[] SUBTYPES =
            new[]
                {
                    "Highway", "MajorRoad", "MinorRoad", "LocalRoad",
                    "CityRoad", "Driveway", "PedestrianZone", "Walkway"
                };

        /// <summary>
        /// One location snapped onto a road edge, stored as a value under that edge's key; sorting
        /// a list of them puts the locations in order along the edge.
        /// </summary>
        private struct SnappedCenter : IComparable<SnappedCenter>
        {
            /// <summary>
            /// Object index of the location.
            /// </summary>
            public int CenterIndex;

            /// <summary>
            /// Measured in percent along the edge.
            /// Value from 0 to 100.
            /// </summary>
            public float SnapPosition;

            /// <summary>
            /// Orders by position along the edge first and by object index only on ties, so equal
            /// positions still sort the same way every time: (30, 7) comes after (30, 5) and before
            /// (40, 1).
            /// </summary>
            public int CompareTo(SnappedCenter other)
            {
                if (SnapPosition != other.SnapPosition)
                {
                    return SnapPosition.CompareTo(other.SnapPosition);
                }
                return CenterIndex.CompareTo(other.CenterIndex);
            }
        }

        /// <summary>
        /// Identifies one edge across several routing indices by pairing the routing index id with
        /// the edge's extended object index; used as a key both in dictionaries and in the snap
        /// B-tree, which also needs the ordering.
        /// </summary>
        internal struct MultiRouterEdge : IComparable<MultiRouterEdge>, IEquatable<MultiRouterEdge>
        {
            /// <summary>
            /// Comparer that hands equality and hashing to the struct's own members, so a
            /// dictionary built with it matches keys exactly as Equals does.
            /// </summary>
            public sealed class EqualityComparer : IEqualityComparer<MultiRouterEdge>
            {
                public bool Equals(MultiRouterEdge x, MultiRouterEdge y)
                {
                    return x.Equals(y);
                }

                public int GetHashCode(MultiRouterEdge obj)
                {
                    return obj.GetHashCode();
                }
            }

            /// <summary>
            /// Id of the routing index the edge belongs to, as reported by the snap result.
            /// </summary>
            public int RouterIndex;
            /// <summary>
            /// Extended object index of the edge inside its routing index; its upper 32 bits carry
            /// the road layer id, as CheckReach reads them.
            /// </summary>
            public long Edge;

            public MultiRouterEdge(int rtIdx, long edge)
            {
                RouterIndex = rtIdx;
                Edge = edge;
            }

            /// <summary>
            /// Two keys are equal only when both the routing index and the edge match; an equal
            /// edge id in another routing index is a different key.
            /// </summary>
            public bool Equals(MultiRouterEdge other)
            {
                return RouterIndex == other.RouterIndex && Edge == other.Edge;
            }

            /// <summary>
            /// Groups all edges of one routing index together, then sorts by edge id within it,
            /// which is the key order used by the snap B-tree.
            /// </summary>
            public int CompareTo(MultiRouterEdge other)
            {
                if (RouterIndex != other.RouterIndex)
                    return RouterIndex.CompareTo(other.RouterIndex);
                return Edge.CompareTo(other.Edge);
            }

            /// <summary>
            /// XOR of both hashes keeps equal keys on equal hashes; small pairs collide easily, for
            /// example (1, 1) and (0, 0) both hash to 0, which only costs lookup time.
            /// </summary>
            public override int GetHashCode()
            {
                return RouterIndex.GetHashCode() ^ Edge.GetHashCode();
            }
        }

        /// <summary>
        /// Only the first and last point of each road part become vertices; the points in between
        /// count only toward the edge length. With useSpeed the stored edge value is minutes,
        /// otherwise a length in lengthUnit.
        /// </summary>
        internal static void CreateStreetIndex(Project project,
            IsochronesLayerData[] streetLayers,
            bool useSpeed,
            double globalDefaultSpeed,
            double expressSpeed,
            GeoLengthUnit lengthUnit,
            string fileNamePrefix)
        {
            // The first street layer only carries the transaction; an empty array throws before
            // any transaction starts.
            Layer firstLayer = (Layer) project.GetLayer(streetLayers[0].LayerKey);
            firstLayer.StartAndGetTransaction();
            // Any exception, including the one thrown on cancellation, reaches the rollback below
            // and is rethrown.
            try
            {
                // Open two temporary BTrees for collecting the street edges.
                using (CachedBTree<Vertex, SimpleIsochronesSegment> normalStreetEdges =
                    new CachedBTree<Vertex, SimpleIsochronesSegment>(Backend.Backend.CacheManager, true))
                using (CachedBTree<Vertex, SimpleIsochronesSegment> expressStreetEdges =
                    new CachedBTree<Vertex, SimpleIsochronesSegment>(Backend.Backend.CacheManager, true))
                {
                    // Every layer contributes to the same two trees, so streets of different
                    // layers connect wherever their end vertices coincide.
                    foreach (IsochronesLayerData streetLayerData in streetLayers)
                    {
                        // A layer key that no longer resolves is skipped instead of failing the
                        // whole index.
                        var layer = (Layer) project.GetLayer(streetLayerData.LayerKey);
                        if (layer == null)
                            continue;

                        layer.ReadLock();
                        // Each column may resolve to null; every step below falls back to a
                        // default for a missing column, so only the geometry itself is required.
                        Column speedColumn = (Column) layer.GetColumnByID(streetLayerData.SpeedColumnID);
                        Column oneWayColumn = (Column) layer.GetColumnByID(streetLayerData.OneWayColumnID);
                        Column startLevelColumn = (Column) layer.GetColumnByID(streetLayerData.StartLevelColumnID);
                        Column endLevelColumn = (Column) layer.GetColumnByID(streetLayerData.EndLevelColumnID);
                        Column dataSourceColumn = (Column) layer.GetColumnByID(streetLayerData.DataSourceColumnID);

                        SimpleIsochronesSegment isochronSegment = new SimpleIsochronesSegment();
                        // Progress counts physical objects, deleted and grouped ones included,
                        // because the loop below walks physical indices.
                        Progress prog = new Progress("Progress_BuildNetwork", 0, layer.PhysicalObjectCount_Impl, 0);
                        prog.SetFormatArgs(layer.Name);
                        EventProgressParam epp = project.Backend.CreateProgress(prog);
                        epp.FireStart();
                        try
                        {
                            for (int i = 0; i < layer.PhysicalObjectCount_Impl; i++)
                            {
                                epp.FireStep(i);
                                // Marking the progress as last before throwing lets the progress
                                // chain close with this step.
                                if (epp.Cancelled)
                                {
                                    prog.IsLast = true;
                                    throw new TransactionCancelledException();
                                }

                                if (layer.IsDeletedOrGrouped_Impl(i))
                                    continue;

                                // Both flags stay true and are never changed here, so every kept
                                // part is inserted forward and backward; the one-way column can
                                // only drop a whole object.
                                bool normalDirection = true;
                                bool backwardDirection = true;
                                if (oneWayColumn != null)
                                {
                                    // An object whose one-way value formats exactly as "N" is left
                                    // out of the network completely.
                                    string oneWayStr = oneWayColumn.GetFormattedValue(i);
                                    if (oneWayStr.Equals("N"))
                                        continue;
                                }

                                // Levels default to 0; a value that cannot be converted to an
                                // integer is swallowed and leaves the default in place.
                                int fromLevel = 0;
                                int toLevel = 0;
                                if (startLevelColumn != null)
                                {
                                    try
                                    {
                                        object value = startLevelColumn[i];
                                        if (value != null && !Convert.IsDBNull(value))
                                        {
                                            fromLevel = Convert.ToInt32(value);
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }
                                if (endLevelColumn != null)
                                {
                                    try
                                    {
                                        object value = endLevelColumn[i];
                                        if (value != null && !Convert.IsDBNull(value))
                                        {
                                            toLevel = Convert.ToInt32(value);
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }
                                // The data source id stays -1 when the column is missing or the
                                // value is null; unlike the level columns, a value that fails to
                                // convert here is not caught.
                                int srcID;
                                if (dataSourceColumn != null)
                                {
                                    object value = dataSourceColumn[i];
                                    if (value != null && !Convert.IsDBNull(value))
                                    {
                                        srcID = Convert.ToInt32(value);
                                    }
                                    else
                                    {
                                        srcID = -1;
                                    }
                                }
                                else
                                {
                                    srcID = -1;
                                }
                                // Speed is the absolute column value; a null value or a value of 0
                                // falls back to the absolute layer default, so a negative column
                                // value of -50 becomes 50.
                                double speed = 0;
                                if (speedColumn != null)
                                {
                                    if (speedColumn.Nullable && speedColumn.IsNull(i))
                                    {
                                        speed = Math.Abs(streetLayerData.DefaultSpeed);
                                    }
                                    else
                                    {
                                        speed = Math.Abs((double) speedColumn.GetValueAsDecimal(i));
                                    }
                                }
                                if (speed == 0)
                                    speed = Math.Abs(streetLayerData.DefaultSpeed);

                                // Express is decided before the zero fallback: a data source id of
                                // 0 always means express, otherwise the speed must reach
                                // expressSpeed; with expressSpeed 80, a road at 90 is express and
                                // one at 79 is normal.
                                Boolean isExpress = (srcID == 0 || speed >= expressSpeed);
                                // A remaining speed of 0 is replaced by 1 only to keep the
                                // division below finite; such a road's express flag was already
                                // set from the real value.
                                if (speed == 0)
                                    speed = 1; // prevent division by zero

                                // Multi-part geometry yields one independent edge per part, each
                                // with its own end vertices.
                                IGeoObject geoObject = layer.GetGeoObject_Unsorted_Impl(i);
                                Point[][] coords = geoObject.GetCoords();
                                foreach (Point[] currentStreet in coords)
                                {
                                    // The summed length is treated as kilometres and converted
                                    // into the requested unit before it is stored.
                                    isochronSegment.Length = GeometryTools.TotalLength(currentStreet, false);
                                    isochronSegment.Length = (float) UnitConverter.Convert(GeoLengthUnit.Kilometer,
                                        lengthUnit,
                                        isochronSegment.Length);
                                    if (useSpeed)
                                    {
                                        // Edge value in minutes is length divided by speed per
                                        // hour times 60; for example 3 km at 60 km/h gives 3 / 60
                                        // * 60 = 3 minutes.
                                        isochronSegment.Length = isochronSegment.Length/(float) speed; // distance / speed = time
                                        isochronSegment.Length = isochronSegment.Length*60; // hours -> minutes
                                    }

                                    // The levels are narrowed to sbyte in an unchecked cast, so a
                                    // level of 200 wraps to -56; the level is part of each end
                                    // vertex.
                                    Vertex firstVertex = new Vertex(currentStreet[0], (sbyte) fromLevel);
                                    Vertex lastVertex = new Vertex(currentStreet[currentStreet.Length - 1],
                                        (sbyte) toLevel);
                                    // A part whose end vertex equals its start vertex would only
                                    // give a self loop, so it is dropped.
                                    if (firstVertex.Equals(lastVertex))
                                        continue;

                                    // The express flag of the whole object picks the tree for all
                                    // its parts.
                                    CachedBTree<Vertex, SimpleIsochronesSegment> tree =
                                        isExpress ? expressStreetEdges : normalStreetEdges;
                                    if (normalDirection)
                                    {
                                        isochronSegment.EndPoint = lastVertex;
                                        tree.Insert(firstVertex, isochronSegment);
                                    }

                                    if (backwardDirection)
                                    {
                                        isochronSegment.EndPoint = firstVertex;
                                        tree.Insert(lastVertex, isochronSegment);
                                    }
                                }
                            }
                        }
                        finally
                        {
                            epp.FireReset();
                        }
                    }
                    {
                        // Stores the unit as its integer value, bit-inverted when values are
                        // minutes, so a negative number marks drive time: unit value 2 is stored
                        // as 2 for lengths and as ~2 = -3 for minutes. CalculateForRegions undoes
                        // this.
                        int lengthUnitBits = (int)lengthUnit;
                        if (useSpeed)
                            lengthUnitBits = ~lengthUnitBits;
                        byte[] metaData = BitConverter.GetBytes(lengthUnitBits);
                        // Both files get the same metadata, although only the normal tree's copy
                        // is read back.
                        normalStreetEdges.AdditionalMetadata = expressStreetEdges.AdditionalMetadata
                            = metaData;
                        // Files are written only after all layers are processed, so a cancelled or
                        // failed run writes neither of them.
                        normalStreetEdges.CompressTo(fileNamePrefix + ".sni");
                        expressStreetEdges.CompressTo(fileNamePrefix + ".xni");
                    }
                }
            }
            catch
            {
                firstLayer.RollbackTransaction();
                throw;
            }
            finally
            {
                firstLayer.CommitTransaction();
            }
        }

        #region Country routing

        /// <summary>
        /// Passing null settlement areas makes the main overload use the plain location matching.
        /// </summary>
        [Obsolete("Use the method with settlement areas instead.")]
        internal static void CalculateForRegions(DistanceGraph distanceGraph,
            Layer[] locationLayers,
            String fileNamePrefix)
        {
            CalculateForRegions(distanceGraph, locationLayers, null, fileNamePrefix);
        }

        /// <summary>
        /// Expects fileNamePrefix to be the same prefix that was passed to CreateStreetIndex,
        /// because both network files are opened by name. MatchNetwork fires outer steps 1 and 2,
        /// Route fires steps 3 to 5.
        /// </summary>
        internal static void CalculateForRegions(DistanceGraph distanceGraph,
            Layer[] locationLayers,
            Layer[] settlementAreas,
            String fileNamePrefix)
        {
            // The transaction and read lock on the graph layer cover loading, matching and
            // routing.
            Transaction currentTransaction = distanceGraph.Layer.StartAndGetTransaction();
            try
            {
                distanceGraph.Layer.ReadLock(currentTransaction);

                Progress prog;
                EventProgressParam epp;

                // Parent progress for the six-step calculation; the helpers create their child
                // progresses from it.
                prog = new Progress("Progress_DistrictCalcInfrastructure", 0, 6, 1, true);
                prog.SetFormatArgs(distanceGraph.Layer.Name);
                epp = distanceGraph.Layer.Project.Backend.CreateProgress(prog);
                epp.FireStart();
                try
                {
                    using (CachedBTree<Vertex, SimpleIsochronesSegment> normalStreetEdges =
                        new CachedBTree<Vertex, SimpleIsochronesSegment>(Backend.Backend.CacheManager,
                            fileNamePrefix + ".sni"))
                    using (CachedBTree<Vertex, SimpleIsochronesSegment> expressStreetEdges =
                        new CachedBTree<Vertex, SimpleIsochronesSegment>(Backend.Backend.CacheManager,
                            fileNamePrefix + ".xni"))
                    {
                        // Reads the integer written by CreateStreetIndex: -3 decodes to minutes in
                        // unit ~(-3) = 2, while 2 decodes to lengths in unit 2.
                        byte[] lengthUnitBits = normalStreetEdges.AdditionalMetadata;
                        int lengthUnitBitsValue = BitConverter.ToInt32(lengthUnitBits, 0);
                        if (lengthUnitBitsValue < 0)
                        {
                            distanceGraph.SetUnits(true, (GeoLengthUnit)~lengthUnitBitsValue);
                        }
                        else
                        {
                            distanceGraph.SetUnits(false, (GeoLengthUnit)lengthUnitBitsValue);
                        }

                        // The network index answers edge queries from both trees for the matching
                        // and routing steps.
                        ExternalStreetNetworkIndex idx =
                            new ExternalStreetNetworkIndex(normalStreetEdges, expressStreetEdges);

                        // Filled by MatchNetwork with pairs of graph-layer objects whose anchor
                        // areas are joined by a street edge; Route searches only between these
                        // pairs.
                        Dictionary<CrossEdge, bool> crossEdges = new Dictionary<CrossEdge, bool>();

                        Dictionary<int, Vertex> snappedLocations;
                        // A null or empty settlement list falls back to the matching without
                        // settlement priority.
                        if (settlementAreas == null || settlementAreas.Length == 0)
                            snappedLocations = MatchNetwork(distanceGraph.Layer, locationLayers, idx, crossEdges, epp);
                        else
                            snappedLocations = MatchNetwork(distanceGraph.Layer, locationLayers, settlementAreas, idx,
                                crossEdges, epp);

                        Route(idx, snappedLocations, crossEdges, distanceGraph, epp);
                    }
                }
                finally
                {
                    epp.FireReset();
                }
            }
            catch
            {
                distanceGraph.Layer.RollbackTransaction();
                throw;
            }
            finally
            {
                distanceGraph.Layer.CommitTransaction();
            }
        }

        /// <summary>
        /// Passing null settlement areas and a null file path selects plain matching and skips the
        /// export.
        /// </summary>
        [Obsolete("Use the method with settlement areas instead.")]
        internal static void CalculateForRegions(DistanceGraph distanceGraph,
            Layer[] locationLayers,
            IRoutingIndex[] routingIndices,
            SpeedProfile speedProfile)
        {
            CalculateForRegions(distanceGraph, locationLayers, null, routingIndices, speedProfile, null);
        }

        /// <summary>
        /// Works on live routing indices instead of index files; filePath, when given, receives the
        /// chosen anchor vertex coordinates.
        /// </summary>
        internal static void CalculateForRegions(DistanceGraph distanceGraph,
            Layer[] locationLayers,
            Layer[] settlementAreas,
            IRoutingIndex[] routingIndices,
            SpeedProfile speedProfile,
            String filePath)
        {
            Transaction currentTransaction = distanceGraph.Layer.StartAndGetTransaction();
            try
            {
                distanceGraph.Layer.ReadLock(currentTransaction);

                Progress prog;
                EventProgressParam epp;

                prog = new Progress("Progress_DistrictCalcInfrastructure", 0, 6, 1, true);
                prog.SetFormatArgs(distanceGraph.Layer.Name);
                epp = distanceGraph.Layer.Project.Backend.CreateProgress(prog);
                epp.FireStart();
                try
                {
                    // Array.Copy casts each element, so every routing index must actually be a
                    // RoutingIndex or the copy throws.
                    RoutingIndex[] localCopyOfRoutingIndices = new RoutingIndex[routingIndices.Length];
                    Array.Copy(routingIndices, localCopyOfRoutingIndices, routingIndices.Length);
                    InternalStreetNetworkIndex idx = new InternalStreetNetworkIndex(localCopyOfRoutingIndices,
                        speedProfile);

                    // This path always produces drive times in minutes, with kilometres as the
                    // length unit.
                    distanceGraph.SetUnits(true, GeoLengthUnit.Kilometer);

                    Dictionary<CrossEdge, bool> crossEdges = new Dictionary<CrossEdge, bool>();

                    Dictionary<int, Vertex> snappedLocations;
                    if (settlementAreas == null || settlementAreas.Length == 0)
                        snappedLocations = MatchNetwork(distanceGraph.Layer, locationLayers, idx, crossEdges, epp);
                    else
                        snappedLocations = MatchNetwork(distanceGraph.Layer, locationLayers, settlementAreas, idx,
                            crossEdges, epp);

                    Route(idx, snappedLocations, crossEdges, distanceGraph, epp);

                    // A null or empty path skips the export.
                    if (!String.IsNullOrEmpty(filePath))
                    {
                        using (StreamWriter writer = new StreamWriter(filePath, false, Encoding.UTF8))
                        {
                            writer.WriteLine("Longitude\tLatitude");
                            // Only coordinates are written, one line per anchored object, in the
                            // dictionary's enumeration order and without object indices.
                            foreach (KeyValuePair<int, Vertex> kvp in snappedLocations)
                            {
                                // Coordinates are scaled by 1e-6 and written with six decimals in
                                // the current culture, so an X of 13404954 becomes 13.404954 or
                                // 13,404954 depending on the decimal separator.
                                String x = string.Format(CultureInfo.CurrentCulture, "{0:f6}",
                                    kvp.Value.Point.X*0.000001d);
                                String y = string.Format(CultureInfo.CurrentCulture, "{0:f6}",
                                    kvp.Value.Point.Y*0.000001d);
                                writer.WriteLine(x + "\t" + y);
                            }
                        }
                    }
                }
                finally
                {
                    epp.FireReset();
                }
            }
            catch
            {
                distanceGraph.Layer.RollbackTransaction();
                throw;
            }
            finally
            {
                distanceGraph.Layer.CommitTransaction();
            }
        }

        #endregion Country routing

        /// <summary>
        /// Point variant with five outer steps: SnapPoints fires step 1, Route fires steps 2 and 3,
        /// and ConnectComponents runs last.
        /// </summary>
        internal static void CalculateForPoints(DistanceGraph distanceGraph,
            IRoutingIndex[] routingIndices,
            SpeedProfile speedProfile)
        {
            Transaction currentTransaction = distanceGraph.Layer.StartAndGetTransaction();
            try
            {
                distanceGraph.Layer.ReadLock(currentTransaction);

                Progress prog;
                EventProgressParam epp;

                prog = new Progress("Progress_DistrictCalcInfrastructure", 0, 5, 1, true);
                prog.SetFormatArgs(distanceGraph.Layer.Name);
                epp = distanceGraph.Layer.Project.Backend.CreateProgress(prog);
                epp.FireStart();
                try
                {
                    // Distances are calculated in kilometers.
                    RoutingIndex[] localCopyOfRoutingIndices = new RoutingIndex[routingIndices.Length];
                    Array.Copy(routingIndices, localCopyOfRoutingIndices, routingIndices.Length);
                    // Minutes with kilometres as the length unit, the same setting as the
                    // routing-index region variant.
                    distanceGraph.SetUnits(true, GeoLengthUnit.Kilometer);

                    // Collects involved edges for connecting to the distance table.
                    Dictionary<MultiRouterEdge, bool> snappedEdges =
                        new Dictionary<MultiRouterEdge, bool>(new MultiRouterEdge.EqualityComparer());

                    // Besides the snapped edge ends, this call already writes direct edges between
                    // points that share a road edge and fills snappedEdges with every edge that
                    // received a point.
                    List<SnappedVertex> locations = SnapPoints(distanceGraph.Layer, routingIndices,
                        speedProfile, distanceGraph, epp, snappedEdges);

                    // The index is built from the same routing indices and speed profile that were
                    // used for snapping, so snapped edges and routed edges come from one network.
                    InternalStreetNetworkIndex idx = new InternalStreetNetworkIndex(routingIndices, speedProfile);

                    // Route reads snappedEdges in its first two phases and empties it before the
                    // express phase.
                    Route(locations, idx, distanceGraph, epp, snappedEdges);

                    // Runs after routing, once every reachable edge has been added.
                    distanceGraph.ConnectComponents();
                }
                finally
                {
                    epp.FireReset();
                }
            }
            catch
            {
                distanceGraph.Layer.RollbackTransaction();
                throw;
            }
            finally
            {
                distanceGraph.Layer.CommitTransaction();
            }
        }

        /// <summary>
        /// Shortest-path search from rv over all routing indices that prunes lower road classes:
        /// once a road of class k is met at distance d, classes below it are only followed while
        /// the new distance stays within 2 * d. All settled vertices are stored in reachVertices
        /// under index, the shared road-class cache ll is updated, and mre is set only after a
        /// normal finish.
        /// </summary>
        private static void CheckReach(RoutingVertex rv,
            int index,
            RoutingIndex[] ris,
            SpeedProfile profile,
            Dictionary<int, int> ll,
            CachedBTree<RoutingVertex, KeyValuePair<int, float>> reachVertices,
            Transaction ta,
            ManualResetEvent mre)
        {
            // Thread-local copy of the shared layer-to-class cache, so most lookups need no lock
            // on ll.
            Dictionary<int, int> lllocal = new Dictionary<int, int>();
            // Factor applied to the distance at which a road class is first met to get the bound
            // for lower classes.
            const float MIN_DIST_TO_EXPRESS = 2f;
            // One bound per entry of the subtype table, all starting at infinity, so nothing is
            // pruned until a classified road is seen.
            float[] closestDist = new float[SUBTYPES.Length];
            for (int i = 0; i < closestDist.Length; i++)
            {
                closestDist[i] = Single.PositiveInfinity;
            }
            // Passing true appears to make Dequeue return the smallest distance first, which the
            // settle-once logic below relies on.
            PriorityQueue<float, RoutingVertex> pq = new PriorityQueue<float, RoutingVertex>(true);
            pq.Enqueue(0, rv);
            Dictionary<RoutingVertex, float> visited = new Dictionary<RoutingVertex, float>();
            List<RoutingEdge> pool = new List<RoutingEdge>();
            while (pq.Count > 0)
            {
                KeyValuePair<float, RoutingVertex> item = pq.Dequeue();
                float min = item.Key;
                RoutingVertex current = item.Value;
                // A vertex can be queued several times; only its first dequeue, with the smallest
                // distance, settles it and expands its edges.
                if (!visited.ContainsKey(current))
                {
                    visited[current] = min;
                    foreach (RoutingIndex ri in ris)
                    {
                        pool.Clear();
                        ri.GetEdges_Impl(current, pool, IsochronDirection.FromCenter, ta);
                        foreach (RoutingEdge re in pool)
                        {
                            // The upper 32 bits of the extended object index hold the road layer
                            // id, for example 0x0000000500000012 gives layer 5.
                            int roadIdx = (int) (re.ExtendedObjectIndex >> 32);
                            int roadType = -1;
                            // Use shared structure to reduce number of searches
                            if (!lllocal.ContainsKey(roadIdx))
                            {
                                // Under the lock the whole shared cache is copied into the local
                                // one first, so classes resolved by other threads are reused and
                                // the layer is loaded only when no thread has done it yet.
                                ThreadSync.Enter(ll);
                                try
                                {
                                    foreach (KeyValuePair<int, int> sharedKvp in ll)
                                    {
                                        lllocal[sharedKvp.Key] = sharedKvp.Value;
                                    }
                                    if (!ll.ContainsKey(roadIdx))
                                    {
                                        Layer reLayer = ri.Project.GetLayer(Tools.CreateResourceKey(ProjectResourceType.Layer, roadIdx)) as Layer;
                                        // A layer that no longer resolves gets class -1, so its
                                        // edges are followed without pruning.
                                        if (reLayer == null)
                                        {
                                            lllocal[roadIdx] = -1;
                                            ll[roadIdx] = -1;
                                        }
                                        else
                                        {
                                            // A subtype that is missing from the table also gets
                                            // -1.
                                            lllocal[roadIdx] = Array.IndexOf(SUBTYPES,
                                                reLayer.Metadata["LayerSubtype"]);
                                            // Writes each newly resolved subtype and its class to
                                            // the trace output.
                                            System.Diagnostics.Trace.WriteLine(reLayer.Metadata["LayerSubtype"] + ": " + lllocal[roadIdx]);
                                            ll[roadIdx] = lllocal[roadIdx];
                                        }
                                    }
                                }
                                finally
                                {
                                    ThreadSync.Exit(ll);
                                }
                            }
                            roadType = lllocal[roadIdx];
                            if (roadType >= 0)
                            {
                                // Reaching class k at distance min bounds every class from max(2,
                                // k + 1) down to 2 * min; for example a LocalRoad (3) met at 5
                                // sets the bound 10 for classes 4 to 7.
                                for (int j = Math.Max(2, roadType + 1); j < closestDist.Length; j++)
                                {
                                    closestDist[j] = Math.Min(closestDist[j], MIN_DIST_TO_EXPRESS*min);
                                }
                                // The top two classes also bound each other and themselves, so a
                                // Highway met at 5 caps Highway and MajorRoad edges at 10 as well.
                                if (roadType <= 1)
                                {
                                    closestDist[0] = Math.Min(closestDist[0], MIN_DIST_TO_EXPRESS*min);
                                    closestDist[1] = Math.Min(closestDist[1], MIN_DIST_TO_EXPRESS*min);
                                }
                            }
                            if (!visited.ContainsKey(re.EndPoint))
                            {
                                float roadv = min + re.Minutes(profile);
                                // The edge is queued when its class is unknown or its new distance
                                // does not exceed the class bound: with bound 10, 9.5 is queued
                                // and 12 is dropped. The bound is checked only here, not when the
                                // entry is dequeued.
                                if (roadType < 0 || !(closestDist[roadType] < roadv))
                                {
                                    pq.Enqueue(roadv, re.EndPoint);
                                }
                            }
                        }
                    }
                }
            }
            // Results are inserted under the tree's lock, because several searches may write to it
            // at once.
            ThreadSync.Enter(reachVertices);
            try
            {
                foreach (KeyValuePair<RoutingVertex, float> visit in visited)
                {
                    reachVertices.Insert(visit.Key, new KeyValuePair<int, float>(index, visit.Value));
                }
            }
            finally
            {
                ThreadSync.Exit(reachVertices);
            }
            // Local class results are merged back so later searches skip the layer lookups.
            ThreadSync.Enter(ll);
            try
            {
                foreach (KeyValuePair<int, int> i in lllocal)
                {
                    ll[i.Key] = i.Value;
                }
            }
            finally
            {
                ThreadSync.Exit(ll);
            }
            // Signals the waiting caller; an exception before this point leaves the event unset.
            ThreadSync.Set(mre);
        }

        /// <summary>
        /// For every area object of the base layer, picks the nearest location centroid inside the
        /// object as its anchor point, or the object's own centroid. StreetSnapper then turns the
        /// anchor points into network vertices and collects cross edges between neighbouring
        /// objects.
        /// </summary>
        [Obsolete("Use the method with settlement areas instead.")]
        private static Dictionary<int, Vertex> MatchNetwork(Layer baseLayer,
            Layer[] locationLayers,
            IStreetNetworkIndex network,
            Dictionary<CrossEdge, bool> crossEdges,
            EventProgressParam outerProgress)
        {
            // Maps each base object index to its anchor point; every live object gets an entry.
            Dictionary<int, Point> snaps = new Dictionary<int, Point>(baseLayer.LogicalObjectCount_Impl);
            // Set of candidate location centroids; locations with identical centroids collapse
            // into one entry.
            Dictionary<Point, bool> snapLocations = new Dictionary<Point, bool>();

            if (locationLayers != null)
            {
                foreach (Layer layer in locationLayers)
                {
                    if (layer == null)
                        continue;

                    // All logical objects of every location layer become candidates.
                    for (int i = 0; i < layer.LogicalObjectCount_Impl; i++)
                    {
                        snapLocations[layer.GetObjectCentroid(i)] = true;
                    }
                }
            }

            List<Point> foundSnaps = new List<Point>();
            {
                Progress prog;
                EventProgressParam epp;

                // Child progress for the base-layer scan; its parent is the six-step calculation.
                prog = outerProgress.Progress.CreateChild("Progress_DistrictMatchLocations",
                    0,
                    baseLayer.PhysicalObjectCount_Impl);
                prog.IsLast = false;
                epp = baseLayer.Project.Backend.CreateProgress(prog);
                epp.FireStart();
                try
                {
                    for (int i = 0; i < baseLayer.PhysicalObjectCount_Impl; i++)
                    {
                        epp.FireStep(i);
                        if (epp.Cancelled)
                        {
                            prog.IsLast = true;
                            throw new TransactionCancelledException();
                        }

                        // Deleted and grouped objects get no anchor, so they never appear in the
                        // result or in cross edges.
                        if (baseLayer.IsDeletedOrGrouped_Impl(i))
                            continue;

                        Point basePoint = baseLayer.GetGeoObjectCentroid_Unsorted_Impl(i);
                        // Bounding box used as a cheap filter before the polygon test; it shrinks
                        // as nearer candidates are found.
                        BoundingBox box = baseLayer.GetGeoObjectBox_Unsorted_Impl(i);
                        IGeoObject geoObj = null;
                        double maxDist = Double.PositiveInfinity;
                        // Keeps the nearest candidate that lies inside the object: a candidate
                        // must be in the box, nearer than the best so far and inside the polygon.
                        foreach (Point snapPoint in snapLocations.Keys)
                        {
                            if (!box.Contains(snapPoint))
                                continue;
                            double dist = GeometryTools.GeoDistance(basePoint, snapPoint);
                            if (dist >= maxDist)
                                continue;
                            // The full geometry is loaded only once a candidate passes the cheap
                            // checks.
                            if (geoObj == null)
                                geoObj = baseLayer.GetGeoObject_Unsorted_Impl(i);
                            bool inArea = false;
                            // Even-odd test over all rings: each ring that contains the point
                            // flips the flag, so a point inside a hole ends up outside the area.
                            foreach (Point[] polygonCoords in geoObj.GetCoords())
                            {
                                if (GeometryTools.PointInPolygon(snapPoint, polygonCoords))
                                    inArea = !inArea;
                            }
                            if (!inArea)
                                continue;
                            // Each improvement replaces the anchor; every candidate that was the
                            // best at some stage is collected for removal.
                            foundSnaps.Add(snapPoint);
                            snaps[i] = snapPoint;
                            maxDist = dist;
                            // Shrinks the box to a buffer of the current best distance around the
                            // centroid, so farther candidates fail the box test without a distance
                            // calculation.
                            box.Intersect(BoundingBox.CreateBuffer(basePoint, (float) dist));
                        }
                        // Removal waits until the enumeration is finished because a Dictionary
                        // cannot change while it is enumerated; removed points can no longer
                        // anchor any later object.
                        foreach (Point foundSnap in foundSnaps)
                        {
                            snapLocations.Remove(foundSnap);
                        }
                        foundSnaps.Clear();
                        // Without a matching location the object's own centroid becomes its
                        // anchor.
                        if (!snaps.ContainsKey(i))
                        {
                            snaps[i] = basePoint;
                        }
                    }
                }
                catch
                {
                    prog.IsLast = true;
                    throw;
                }
                finally
                {
                    epp.FireReset();
                }
                outerProgress.FireStep(1);
            }

            {
                Dictionary<int, Vertex> result;

                // Only normal edges are matched, so express edges never make cross edges or anchor
                // vertices. SnappedLocations is read before Dispose, which only releases the
                // vertex cache and the progress.
                using (StreetSnapper streetSnapper = new StreetSnapper(snaps, baseLayer,
                    network.NormalEdgeCount(outerProgress), outerProgress))
                {
                    network.ForEachNormalEdge(streetSnapper.Callback, outerProgress);

                    // Every object index in a cross edge also has a snapped vertex, because the
                    // callback matches both ends with snapping before it records a pair.
                    foreach (KeyValuePair<CrossEdge, bool> ce in streetSnapper.CrossEdges)
                    {
                        crossEdges[ce.Key] = ce.Value;
                    }

                    // Step 2 is fired by the matching itself; Route continues with step 3.
                    outerProgress.FireStep(2);

                    result = streetSnapper.SnappedLocations;
                }
                return result;
            }
        }

        // Settlement areas give a higher priority for selecting an anchor
        private static Dictionary<int, Vertex> MatchNetwork(Layer baseLayer,
            Layer[] locationLayers,
            Layer[] settlementAreas,
            IStreetNetworkIndex network,
            Dictionary<CrossEdge, bool> crossEdges,
            EventProgressParam outerProgress)
        {
            // Same flow as the plain matching, but a settlement area lying inside a base object
            // takes priority: the largest such settlement's centroid becomes the reference point,
            // and only locations inside that settlement may anchor the object.
            Dictionary<int, Point> snaps = new Dictionary<int, Point>(baseLayer.LogicalObjectCount_Impl);
            Dictionary<Point, bool> snapLocations = new Dictionary<Point, bool>();

            if (locationLayers != null)
            {
                foreach (Layer layer in locationLayers)
                {
                    if (layer == null)
                        continue;

                    for (int i = 0; i < layer.LogicalObjectCount_Impl; i++)
                    {
                        snapLocations[layer.GetObjectCentroid(i)] = true;
                    }
                }
            }

            {
                // Maps each settlement centroid to its area; two settlements with the same
                // centroid keep only the last one.
                Dictionary<Point, double> settlementCentroids = new Dictionary<Point, double>();
                // Maps the same centroid to (settlement layer index, object index) so the
                // settlement's geometry can be loaded again later.
                Dictionary<Point, PairOf<int>> settlementLayerIndices = new Dictionary<Point, PairOf<int>>();
                if (settlementAreas != null)
                {
                    for (int ilayer = 0; ilayer < settlementAreas.Length; ilayer++)
                    {
                        Layer layer = settlementAreas[ilayer];
                        // Only area layers can hold settlements; null entries and other layer
                        // types are skipped.
                        if (layer == null || layer.Type != LayerType.Areas)
                            continue;
                        for (int i = 0; i < layer.LogicalObjectCount_Impl; i++)
                        {
                            Point location = layer.GetObjectCentroid(i);
                            settlementCentroids[location] = layer.GetGeoArea(i);
                            settlementLayerIndices[location] = new PairOf<int>(ilayer, i);
                        }
                    }
                }

                List<Point> foundSnaps = new List<Point>();
                {
                    Progress prog;
                    EventProgressParam epp;

                    prog = outerProgress.Progress.CreateChild("Progress_DistrictMatchLocations",
                        0,
                        baseLayer.PhysicalObjectCount_Impl);
                    prog.IsLast = false;
                    epp = baseLayer.Project.Backend.CreateProgress(prog);
                    epp.FireStart();
                    try
                    {
                        for (int i = 0; i < baseLayer.PhysicalObjectCount_Impl; i++)
                        {
                            epp.FireStep(i);
                            if (epp.Cancelled)
                            {
                                prog.IsLast = true;
                                throw new TransactionCancelledException();
                            }

                            if (baseLayer.IsDeletedOrGrouped_Impl(i))
                                continue;

                            Point basePoint = baseLayer.GetGeoObjectCentroid_Unsorted_Impl(i);
                            BoundingBox box = baseLayer.GetGeoObjectBox_Unsorted_Impl(i);
                            // The candidate starts empty and stays meaningful only while
                            // maxCandidateSize is not negative.
                            Point candidate = new Point();
                            // -1 means no settlement has been chosen yet; a chosen settlement with
                            // area 0 leaves it at 0.
                            double maxCandidateSize = -1;
                            Point[][] candidateLocationPoints = null;
                            Point[][] candidateSettlementPoints = null;

                            foreach (KeyValuePair<Point, double> settlement in settlementCentroids)
                            {
                                // Settlements smaller than the current best are skipped, equal
                                // ones are not, so a later settlement of the same size wins: areas
                                // 5, 8, 3 in that order end with 8.
                                if (!box.Contains(settlement.Key) || (settlement.Value < maxCandidateSize))
                                    continue;
                                // The base object's geometry is loaded once and reused by the
                                // location test below.
                                if (candidateLocationPoints == null)
                                {
                                    candidateLocationPoints = baseLayer.GetGeoObject_Unsorted_Impl(i).GetCoords();
                                }
                                bool inLocationArea = false;
                                foreach (Point[] location in candidateLocationPoints)
                                {
                                    if (GeometryTools.PointInPolygon(settlement.Key, location))
                                        inLocationArea = !inLocationArea;
                                }
                                if (!inLocationArea)
                                    continue;
                                PairOf<int> settlementIndex = settlementLayerIndices[settlement.Key];
                                // The geometry of the winning settlement is loaded each time a new
                                // best is found, so at the end it belongs to the final candidate.
                                candidateSettlementPoints = settlementAreas[settlementIndex[0]].GetGeoObject(settlementIndex[1]).GetCoords();
                                candidate = settlement.Key;
                                maxCandidateSize = settlement.Value;
                            }

                            // Without a settlement the object's own centroid is the reference
                            // point.
                            if (maxCandidateSize < 0)
                            {
                                candidate = basePoint;
                            }
                            // Distances are measured from the reference point, so the chosen
                            // location is the one nearest the settlement centre and not the object
                            // centroid.
                            double maxDist = Double.PositiveInfinity;
                            foreach (KeyValuePair<Point, bool> snapLocation in snapLocations)
                            {
                                if (!box.Contains(snapLocation.Key))
                                    continue;
                                double dist = GeometryTools.GeoDistance(candidate, snapLocation.Key);
                                if (dist >= maxDist)
                                    continue;
                                bool inSourceArea;
                                // Only a settlement with a positive area restricts the candidates;
                                // with area 0 only the base object test applies.
                                if (maxCandidateSize > 0)
                                {
                                    // We want exclusively targets inside the settlement area
                                    inSourceArea = false;
                                    foreach (Point[] targetPolygonCoords in candidateSettlementPoints)
                                    {
                                        if (GeometryTools.PointInPolygon(snapLocation.Key, targetPolygonCoords))
                                            inSourceArea = !inSourceArea;
                                    }
                                    if (!inSourceArea)
                                        continue;
                                }

                                inSourceArea = false;
                                if (candidateLocationPoints == null)
                                {
                                    candidateLocationPoints = baseLayer.GetGeoObject_Unsorted_Impl(i).GetCoords();
                                }
                                foreach (Point[] polygonCoords in candidateLocationPoints)
                                {
                                    if (GeometryTools.PointInPolygon(snapLocation.Key, polygonCoords))
                                        inSourceArea = !inSourceArea;
                                }
                                if (!inSourceArea)
                                    continue;
                                // As in the plain matching, every successively best location is
                                // later removed from the pool.
                                foundSnaps.Add(snapLocation.Key);
                                snaps[i] = snapLocation.Key;
                                maxDist = dist;
                                // The box shrinks around the reference point, matching the
                                // distance measured above.
                                box.Intersect(BoundingBox.CreateBuffer(candidate, (float) dist));
                            }
                            foreach (Point foundSnap in foundSnaps)
                            {
                                snapLocations.Remove(foundSnap);
                            }
                            foundSnaps.Clear();
                            // Without a matching location the anchor point is the reference point,
                            // which is the settlement centroid when one was found.
                            if (!snaps.ContainsKey(i))
                            {
                                snaps[i] = candidate;
                            }
                        }
                    }
                    catch
                    {
                        prog.IsLast = true;
                        throw;
                    }
                    finally
                    {
                        epp.FireReset();
                    }
                    outerProgress.FireStep(1);
                }

                Dictionary<int, Vertex> result;

                // The rest of the matching runs exactly as in the plain matching and fires the
                // same outer steps.
                using (StreetSnapper streetSnapper = new StreetSnapper(snaps, baseLayer,
                    network.NormalEdgeCount(outerProgress), outerProgress))
                {
                    network.ForEachNormalEdge(streetSnapper.Callback, outerProgress);

                    foreach (KeyValuePair<CrossEdge, bool> ce in streetSnapper.CrossEdges)
                    {
                        crossEdges[ce.Key] = ce.Value;
                    }

                    outerProgress.FireStep(2);

                    result = streetSnapper.SnappedLocations;
                }
                return result;
            }
        }

        /// <summary>
        /// Snap points to the road network in the distanceGraph. 
        /// Included edges are the normal and express edges of the network.
        /// 
        /// For each point, the closest point on any road is identified.
        /// No road selection is done.
        /// </summary>
        /// <param name="baseLayer">the points layer</param>
        /// <param name="routingIndices">the low level index of the layer the routing indices refer to</param>
        /// <param name="profile">speed profile to calculate the time</param>
        /// <param name="distanceGraph">used for creating network and connecting to edge</param>
        /// <param name="outerProgress">for showing progress</param>
        /// <param name="snappedEdges">route indexes and edge ids of the edges that are closest to a point</param>
        /// <returns>list of center indexes and points on the edges</returns>
        private static List<SnappedVertex> SnapPoints(Layer baseLayer,
            IRoutingIndex[] routingIndices,
            SpeedProfile profile,
            DistanceGraph distanceGraph,
            EventProgressParam outerProgress,
            Dictionary<MultiRouterEdge, bool> snappedEdges)
        {
            // First edge seen per key, kept so lengths and end vertices are available after
            // snapping; filled by the workers under the lock on snaps.
            Dictionary<MultiRouterEdge, RoutingEdge> foundEdges =
                new Dictionary<MultiRouterEdge, RoutingEdge>();

            Progress prog;
            EventProgressParam epp;

            // Child progress counting finished snaps, not queued ones.
            prog = outerProgress.Progress.CreateChild("Progress_DistrictMatchLocations",
                0,
                baseLayer.PhysicalObjectCount_Impl);
            prog.IsLast = false;

            // B-tree holding each snapped point under its edge key; several points on one edge are
            // stored under the same key and read back together with SearchAll.
            using (CachedBTree<MultiRouterEdge, SnappedCenter> snaps =
                new CachedBTree<MultiRouterEdge, SnappedCenter>(Backend.Backend.CacheManager, true))
            {
                epp = baseLayer.Project.Backend.CreateProgress(prog);
                epp.FireStart();
                try
                {
                    // One delegate is created on the first live object and reused for all others,
                    // with the object index passed as its state argument.
                    WaitCallback waitCallback = null;
                    {
                        // Set by each finished worker so the final wait loop can report progress
                        // and check for cancellation.
                        AutoResetEvent are = new AutoResetEvent(false);
                        // stepCount counts queued objects and resultCount finished ones; they are
                        // captured by the delegate, which lets Interlocked update them across
                        // threads.
                        int i, stepCount = 0, resultCount = 0;
                        // Work items in flight; the dispatch loop waits while more than 100 are
                        // active.
                        int activeCount = 0;
                        // Set by each finished worker to wake the dispatch loop when it is held
                        // back.
                        AutoResetEvent inAre = new AutoResetEvent(false);
                        for (i = 0; i < baseLayer.PhysicalObjectCount_Impl; i++)
                        {
                            if (!baseLayer.IsDeletedOrGrouped_Impl(i))
                            {
                                epp.FireStep(resultCount);
                                if (epp.Cancelled)
                                {
                                    throw new TransactionCancelledException();
                                }
                                ++stepCount;
                                // Waits for any worker to finish before queuing more; after the
                                // wake-up the count is checked again.
                                while (activeCount > 100)
                                {
                                    ThreadSync.WaitOne(inAre);
                                }
                                Interlocked.Increment(ref activeCount);
                                if (waitCallback == null)
                                {
                                    waitCallback = delegate(object dummy)
                                    {
                                        // Work items that run after the tree was disposed, for
                                        // example after a cancellation left the using block,
                                        // return without doing anything; they then never update
                                        // the counters.
                                        if (snaps.IsDisposed)
                                            return;
                                        int index = (int)dummy;
                                        Point p = baseLayer.GetGeoObjectCentroid_Unsorted_Impl(index);
                                        // Tries the small tolerance first and retries with the
                                        // larger one only when nothing was found.
                                        RoutingIndex.RoadSnap? snap =
                                            RoutingIndex.SnapOnRoad(
                                            routingIndices,
                                            p,
                                            0.02f);
                                        if (!snap.HasValue)
                                        {
                                            snap = RoutingIndex.SnapOnRoad(
                                                routingIndices,
                                                p,
                                                10f);
                                        }
                                        // A point that snaps nowhere is still counted as finished
                                        // but adds no entry, so it takes no part in routing.
                                        if (snap.HasValue)
                                        {
                                            MultiRouterEdge mre = new MultiRouterEdge();
                                            mre.RouterIndex = snap.Value.RoutingIndexId;
                                            mre.Edge = snap.Value.Edge.ExtendedObjectIndex;
                                            SnappedCenter sc = new SnappedCenter();
                                            sc.CenterIndex = index;
                                            sc.SnapPosition = snap.Value.PercentAlongEdge;
                                            // The lock guards both the B-tree and the foundEdges
                                            // dictionary; disposal is checked again inside it
                                            // because the tree may have been disposed while this
                                            // worker waited.
                                            ThreadSync.Enter(snaps);
                                            try
                                            {
                                                if (snaps.IsDisposed)
                                                    return;
                                                snaps.Insert(mre, sc);
                                                // The same edge found by several points is stored
                                                // once, which later keeps one pass per edge.
                                                foundEdges[mre] = snap.Value.Edge;
                                            }
                                            finally
                                            {
                                                ThreadSync.Exit(snaps);
                                            }
                                        }
                                        Interlocked.Increment(ref resultCount);
                                        Interlocked.Decrement(ref activeCount);
                                        ThreadSync.Set(inAre);
                                        ThreadSync.Set(are);
                                    };
                                }
                                // The object index is boxed as the work item's state and unboxed
                                // as the location index in the worker.
                                ThreadPool.QueueUserWorkItem(waitCallback, i);
                            }
                        }
                        // Waits until every queued object has finished; a cancellation seen here
                        // leaves still-running workers to the disposal check.
                        while (stepCount > resultCount)
                        {
                            ThreadSync.WaitOne(are);
                            epp.FireStep(resultCount);
                            if (epp.Cancelled)
                            {
                                throw new TransactionCancelledException();
                            }
                        }
                    }
                }
                catch
                {
                    prog.IsLast = true;
                    throw;
                }
                finally
                {
                    epp.FireReset();
                }

                // Step 1 is fired only after all snaps are complete.
                outerProgress.FireStep(1);

                // Two entries per snapped edge: the first point attached to the edge's start and
                // the last point attached to its end.
                List<SnappedVertex> idToVertex = new List<SnappedVertex>();
                // Iterate over the edges.
                foreach (KeyValuePair<MultiRouterEdge, RoutingEdge> edge in foundEdges)
                {
                    MultiRouterEdge mre = edge.Key;
                    RoutingEdge routingEdge = edge.Value;
                    // All points on the edge; there is at least one, because an edge is recorded
                    // only together with a point.
                    List<SnappedCenter> scs = snaps.SearchAll(mre);
                    scs.Sort();
                    // Consecutive points along an edge are joined directly with the part of the
                    // edge time between them, at least 0.1: a 6 minute edge with points at 20 and
                    // 70 percent gives 6 * 50 / 100 = 3.
                    for (int j = 1; j < scs.Count; j++)
                    {
                        distanceGraph.AddEdge(scs[j - 1].CenterIndex, scs[j].CenterIndex,
                            Math.Max(0.1f,
                                routingEdge.Minutes(profile)*(scs[j].SnapPosition - scs[j - 1].SnapPosition)/100f));
                    }
                    // SnappedVertex is a struct, so filling it again for the second entry does not
                    // change the first one already in the list.
                    SnappedVertex sv = new SnappedVertex();
                    sv.CenterIndex = scs[0].CenterIndex;
                    sv.Vertex = routingEdge.StartPoint;
                    // Minutes from the edge start to the first point: for a 6 minute edge with the
                    // point at 20 percent, 6 * 20 / 100 = 1.2. Unlike the point-to-point edges
                    // this is not raised to 0.1, so a point at 0 percent has distance 0.
                    sv.Distance = routingEdge.Minutes(profile)*scs[0].SnapPosition/100f;
                    idToVertex.Add(sv);
                    // Only the outermost points touch the edge ends; points in between reach the
                    // network through their neighbours. With a single point, both entries belong
                    // to it.
                    sv.CenterIndex = scs[scs.Count - 1].CenterIndex;
                    sv.Vertex = routingEdge.EndPoint;
                    // Remaining minutes to the edge end: at 70 percent on a 6 minute edge, 6 * 30
                    // / 100 = 1.8.
                    sv.Distance = routingEdge.Minutes(profile)*(100f - scs[scs.Count - 1].SnapPosition)/100f;
                    idToVertex.Add(sv);
                    // Marks the edge for the routing index queries in Route; only the keys are
                    // used.
                    snappedEdges[mre] = true;
                }
                return idToVertex;
            }
        }

        /// <summary>
        /// Orders cross edges by start object, then by end object, so all pairs with the same start
        /// are adjacent after sorting.
        /// </summary>
        private static int CompareCrossEdges(CrossEdge a, CrossEdge b)
        {
            if (a.From != b.From)
            {
                return a.From.CompareTo(b.From);
            }
            return a.To.CompareTo(b.To);
        }

        /// <remarks>
        /// The distances are accumulated in the route.
        /// </remarks>
        private static void Route(IStreetNetworkIndex network,
            Dictionary<int, Vertex> locations,
            Dictionary<CrossEdge, bool> crossEdges,
            DistanceGraph distanceGraph,
            EventProgressParam outerProgress)
        {
            Progress prog;
            EventProgressParam epp;

            // Child progress counting cross edges, which are processed one start group at a time.
            prog = outerProgress.Progress.CreateChild("Progress_Route", 0, crossEdges.Count);
            prog.IsLast = false;
            epp = distanceGraph.Layer.Project.Backend.CreateProgress(prog);
            epp.FireStart();
            try
            {
                // Cross edges are dictionary keys and therefore unique, so sorting gives
                // contiguous groups without repeats.
                List<CrossEdge> crossEdgesKeys = new List<CrossEdge>(crossEdges.Keys);
                crossEdgesKeys.Sort(CompareCrossEdges);

                int i = 0;
                Dictionary<int, bool> targetsPerStart = new Dictionary<int, bool>();
                while (i < crossEdgesKeys.Count)
                {
                    epp.FireStep(i);
                    if (epp.Cancelled)
                    {
                        throw new TransactionCancelledException();
                    }
                    targetsPerStart.Clear();
                    int lastStart = crossEdgesKeys[i].From;
                    // Collects all targets of the current start object; the scan ends at the first
                    // pair with another start.
                    for (int j = i; j < crossEdgesKeys.Count; j++)
                    {
                        if (crossEdgesKeys[j].From != lastStart)
                            break;
                        targetsPerStart[crossEdgesKeys[j].To] = true;
                    }
                    // Keys are unique, so the number of distinct targets equals the group length
                    // and this jumps to the next group's first pair.
                    i += targetsPerStart.Count;
                    // One bounded search per start object reaches all its neighbours at once.
                    RouteToTargets(lastStart, targetsPerStart, network, locations, distanceGraph, epp);
                }
            }
            catch
            {
                prog.IsLast = true;
                throw;
            }
            finally
            {
                epp.FireReset();
            }

            outerProgress.FireStep(3);
            // Express vertices get ids ~0, ~1, ..., that is -1, -2, ..., so they share the
            // distance graph with object indices without clashing.
            Dictionary<Vertex, int> expressLocations = new Dictionary<Vertex, int>();
            ExpressRouter expressRouter = new ExpressRouter(network, locations, distanceGraph, expressLocations);
            // First registers express exits and links them to nearby locations, then finds each
            // location's distance to its nearest express vertex, which RunToExpress uses as its
            // search bound.
            expressRouter.RunFromExpress(outerProgress);

            outerProgress.FireStep(4);
            expressRouter.RunToExpress(outerProgress);

            outerProgress.FireStep(5);
            // Last child progress of the calculation; its maximum is the location count, while the
            // loop steps once per express vertex.
            prog = outerProgress.Progress.CreateChild("Progress_RouteInExpress", 0, locations.Count);
            prog.IsLast = true;
            epp = distanceGraph.Layer.Project.Backend.CreateProgress(prog);
            epp.FireStart();
            try
            {
                int expressStep = 0;
                // From every express vertex a search runs over express edges only and records the
                // cost of the first path found to each other express vertex.
                foreach (KeyValuePair<Vertex, int> start in expressLocations)
                {
                    epp.FireStep(expressStep++);
                    if (epp.Cancelled)
                    {
                        throw new TransactionCancelledException();
                    }
                    Vertex startVertex = start.Key;

                    PriorityQueue<float, Vertex> targets = new PriorityQueue<float, Vertex>(true);
                    targets.Enqueue(0, startVertex);
                    // A fresh visited set per start keeps the searches independent.
                    using (CachedBTree<Vertex, bool> visited = new CachedBTree<Vertex, bool>(Backend.Backend.CacheManager, false))
                    {
                        while (targets.Count > 0)
                        {
                            KeyValuePair<float, Vertex> currLocation = targets.Dequeue();
                            if (!visited.ContainsKey(currLocation.Value))
                            {
                                visited.Insert(currLocation.Value, true);
                                int end;
                                float dist;
                                // Reaching another express vertex records the edge and stops
                                // expanding there, so express-to-express edges never pass through
                                // a third express vertex.
                                if (!currLocation.Value.Equals(startVertex) && expressLocations.ContainsKey(currLocation.Value))
                                {
                                    end = expressLocations[currLocation.Value];
                                    dist = distanceGraph.GetEdge(start.Value, end);
                                    // Only improves an existing entry; a later, longer path to the
                                    // same express vertex is ignored.
                                    if (currLocation.Key < dist)
                                    {
                                        distanceGraph.AddEdge(start.Value, end, currLocation.Key);
                                    }
                                }
                                else
                                {
                                    // The start vertex is expanded even though it is an express
                                    // location itself; any other vertex is expanded only when it
                                    // is not one.
                                    foreach (SimpleIsochronesSegment edge in network.GetExpressEdges(currLocation.Value))
                                    {
                                        if (!visited.ContainsKey(edge.EndPoint))
                                        {
                                            targets.Enqueue(edge.Length + currLocation.Key, edge.EndPoint);
                                        }
                                    }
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

        #region Point to street index routing

        /// <summary>
        /// Point routing in four phases: a multi-source search from all snapped edge ends claims
        /// vertices and adds edges between points that meet; a search back from the express
        /// vertices reached in phase one; searches inside the express network; and merging the
        /// edges of points that share a vertex. Queue entries carry the point index, or its bitwise
        /// complement once the path has used an express edge.
        /// </summary>
        private static void Route(List<SnappedVertex> locations,
            InternalStreetNetworkIndex isni,
            DistanceGraph distanceGraph,
            EventProgressParam outerProgress,
            Dictionary<MultiRouterEdge, bool> snappedEdges)
        {
            // Snapped edge end to (point index, minutes from the point to that end); one vertex
            // can hold several points, and phase two reads all of them.
            using (CachedBTree<RoutingVertex, KeyValuePair<int, float>> reachVertices =
                new CachedBTree<RoutingVertex, KeyValuePair<int, float>>(Backend.Backend.CacheManager, true))
            {
                // Number of queue entries still pending per point; a point is removed when it
                // reaches 0, so its key exists whenever one of its entries is dequeued.
                Dictionary<int, int> minorRouteCount = new Dictionary<int, int>();
                // Keep distances from express targets to locations, so we
                // do not accidentally cut a direct path over express.
                Dictionary<int, float> internalExpressDistances = new Dictionary<int, float>();

                // Passing true appears to make Dequeue return the smallest distance first, which
                // the claim-once logic below relies on.
                PriorityQueue<float, KeyValuePair<RoutingVertex, int>> pq =
                    new PriorityQueue<float, KeyValuePair<RoutingVertex, int>>(true);

                // The priority queue elements contain a (destination, routeIndex) tuple
                foreach (SnappedVertex kvp in locations)
                {
                    // Each point enters the search at both ends of its edge with its partial edge
                    // time as the start distance.
                    reachVertices.Insert(kvp.Vertex, new KeyValuePair<int, float>(kvp.CenterIndex, kvp.Distance));
                    // A point may appear in several entries, for example at the start of one edge
                    // and the end of another edge, so its pending count starts at its entry count.
                    if (minorRouteCount.ContainsKey(kvp.CenterIndex))
                    {
                        ++minorRouteCount[kvp.CenterIndex];
                    }
                    else
                    {
                        minorRouteCount[kvp.CenterIndex] = 1;
                    }
                    // Cutoff for following minor roads; infinity until the point's search first
                    // meets a major or express road.
                    internalExpressDistances[kvp.CenterIndex] = Single.PositiveInfinity;
                    pq.Enqueue(kvp.Distance, new KeyValuePair<RoutingVertex, int>(kvp.Vertex, kvp.CenterIndex));
                }

                // Vertices where a point's own path first reached an express edge, each mapped to
                // an express id ~0, ~1, ....
                Dictionary<RoutingVertex, int> expressLocations = new Dictionary<RoutingVertex, int>();

                // Points whose entry started exactly on a vertex already claimed by another point,
                // mapped to that point; their edges are merged at the end.
                Dictionary<int, int> newIndex = new Dictionary<int, int>();

                Progress pExpress = outerProgress.Progress.CreateChild("Progress_Route", 0, locations.Count);
                EventProgressParam eppExpress =
                    distanceGraph.Layer.Project.Backend.CreateProgress(pExpress);
                // Set to 10 minutes past the distance of the latest point-to-point edge; once the
                // queue passes it, the search ends if all pending points already form one
                // component.
                float cutOffDistance = Single.PositiveInfinity;
                // Vertex to (point index, distance) for the point that claimed it first; phase two
                // also uses it as the area it may search.
                using (CachedBTree<RoutingVertex, KeyValuePair<int, float>> routeToExpressVisited =
                    new CachedBTree<RoutingVertex, KeyValuePair<int, float>>(Backend.Backend.CacheManager, true))
                {
                    eppExpress.FireStart();
                    try
                    {
                        while (pq.Count > 0)
                        {
                            // Reports how many points have no pending entries left.
                            eppExpress.FireStep(locations.Count - minorRouteCount.Count);

                            KeyValuePair<float, KeyValuePair<RoutingVertex, int>> item = pq.Dequeue();
                            float min = item.Key;
                            // The cutoff is only a checkpoint: if the pending points are not yet
                            // connected the search goes on with no cutoff until the next edge is
                            // added.
                            if (min >= cutOffDistance)
                            {
                                if (distanceGraph.IsSingleComponent(minorRouteCount.Keys))
                                    break;
                                cutOffDistance = Single.PositiveInfinity;
                            }
                            RoutingVertex current = item.Value.Key;
                            int currentLocation = item.Value.Value;
                            // pop marks a path that has not used an express edge; only such paths
                            // may link a point to an express vertex.
                            bool pop = currentLocation >= 0;
                            if (currentLocation < 0)
                            {
                                // Route to express is just routed on the next paths, distances are not observed
                                currentLocation = ~currentLocation;
                            }
                            // Every dequeue uses up one pending entry of its point.
                            --minorRouteCount[currentLocation];
                            bool found = false;
                            KeyValuePair<int, float> route = routeToExpressVisited.Search(current,
                                out found);
                            bool hitExpress = false;
                            // The vertex was already claimed, so the two points meet here and no
                            // edges are expanded from it.
                            if (found)
                            {
                                if (minorRouteCount[currentLocation] <= 0)
                                {
                                    minorRouteCount.Remove(currentLocation);
                                }
                                // Meeting a vertex claimed by the same point adds nothing.
                                if (route.Key != currentLocation)
                                {
                                    float distance = distanceGraph.GetEdge(route.Key, currentLocation);
                                    // Cost between the points is the claimer's distance plus this
                                    // entry's distance, at least 0.1; claimed at 4 and reached at
                                    // 3 gives 7.
                                    float dist = Math.Max(route.Value + min, 0.1f);
                                    if (dist <= distance)
                                    {
                                        distanceGraph.AddEdge(route.Key, currentLocation, dist);
                                        // After each new point-to-point edge, the search may stop
                                        // 10 minutes later.
                                        cutOffDistance = min + 10f;
                                    }
                                    // A distance of 0 means this point starts exactly on the
                                    // vertex, so it is treated as an alias of the point that
                                    // claimed it.
                                    if (min == 0)
                                    {
                                        newIndex[currentLocation] = route.Key;
                                    }
                                    // A path free of express edges that reaches a known express
                                    // vertex links the point to it and tightens the point's
                                    // minor-road cutoff.
                                    if (pop)
                                    {
                                        if (expressLocations.ContainsKey(current))
                                        {
                                            distanceGraph.AddEdge(currentLocation, expressLocations[current], Math.Max(min, 0.1f));
                                            internalExpressDistances[currentLocation] = Math.Min(internalExpressDistances[currentLocation], Math.Max(min + 5, min * 1.25f));
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // The first entry to reach a vertex claims it for its point at
                                // this distance.
                                routeToExpressVisited.Insert(current, new KeyValuePair<int, float>(currentLocation, min));
                                // Minor roads are followed only while the distance is below the
                                // point's cutoff, which limits minor-road searches once a major or
                                // express road is near.
                                if (min < internalExpressDistances[currentLocation])
                                {
                                    // Either there are no express segments at all, then the distance here is
                                    // just accumulated, or the distance to the express has not been found yet.
                                    foreach (
                                        KeyValuePair<float, RoutingVertex> next in
                                            isni.GetMinorNormalEdges(current, snappedEdges))
                                    {
                                        if (!routeToExpressVisited.ContainsKey(next.Value))
                                        {
                                            // The express marker stays on a path: a path that
                                            // already used an express edge keeps the complemented
                                            // index on every later entry.
                                            if (pop)
                                            {
                                                pq.Enqueue(min + next.Key,
                                                    new KeyValuePair<RoutingVertex, int>(next.Value,
                                                        currentLocation));
                                            }
                                            else
                                            {
                                                pq.Enqueue(min + next.Key,
                                                    new KeyValuePair<RoutingVertex, int>(next.Value,
                                                        ~currentLocation));
                                            }
                                            ++minorRouteCount[currentLocation];
                                        }
                                    }
                                }
                                // Still process major edges, so major routes can still be found
                                bool hitNonExpress = false;
                                // Major roads are always followed, independent of the minor-road
                                // cutoff.
                                foreach (KeyValuePair<float, RoutingVertex> next in isni.GetMajorNormalEdges(current, snappedEdges))
                                {
                                    hitNonExpress = true;
                                    if (!routeToExpressVisited.ContainsKey(next.Value))
                                    {
                                        if (pop)
                                        {
                                            pq.Enqueue(min + next.Key,
                                                new KeyValuePair<RoutingVertex, int>(next.Value, currentLocation));
                                        }
                                        else
                                        {
                                            pq.Enqueue(min + next.Key,
                                                new KeyValuePair<RoutingVertex, int>(next.Value, ~currentLocation));
                                        }
                                        ++minorRouteCount[currentLocation];
                                    }
                                }

                                // Express routes, we keep routing though, so a future route from the express
                                // location has still access to the minor/major route network.
                                foreach (KeyValuePair<float, RoutingVertex> next in isni.GetExpressEdges(current, snappedEdges))
                                {
                                    // Express edges are followed too, but their entries always
                                    // carry the complemented index, so vertices beyond them are
                                    // claimed without creating express links.
                                    hitExpress = true;
                                    hitNonExpress = true;
                                    if (!routeToExpressVisited.ContainsKey(next.Value))
                                    {
                                        pq.Enqueue(min + next.Key,
                                            new KeyValuePair<RoutingVertex, int>(next.Value, ~currentLocation));
                                        ++minorRouteCount[currentLocation];
                                    }
                                }
                                // Sets the minor cutoff to the larger of distance + 5 and distance
                                // * 1.25: at 8 that is 13, at 40 it is 50; a smaller earlier
                                // cutoff is kept.
                                if (hitNonExpress)
                                {
                                    internalExpressDistances[currentLocation] = Math.Min(
                                        internalExpressDistances[currentLocation],
                                        Math.Max(min + 5, min * 1.25f));
                                }
                                // A vertex with express edges, reached by a path free of express
                                // edges, becomes an express location and is linked to the point at
                                // this distance, at least 0.1.
                                if (hitExpress)
                                {
                                    if (pop)
                                    {
                                        if (!expressLocations.ContainsKey(current))
                                        {
                                            expressLocations[current]
                                                = ~expressLocations.Count;
                                        }
                                        distanceGraph.AddEdge(currentLocation, expressLocations[current], Math.Max(min, 0.1f));
                                    }
                                }
                                // Removing a point with no pending entries keeps the pending set,
                                // and thus the component check, limited to points still being
                                // searched.
                                if (minorRouteCount[currentLocation] <= 0)
                                {
                                    minorRouteCount.Remove(currentLocation);
                                }
                            }
                        }
                    }
                    finally
                    {
                        eppExpress.FireReset();
                    }
                    outerProgress.FireStep(2);
                    // Connect express locations to their baseline locations
                    minorRouteCount.Clear();
                    // Phase two starts a single search from all express locations at distance 0,
                    // each entry carrying its express id.
                    foreach (KeyValuePair<RoutingVertex, int> kvp in expressLocations)
                    {
                        // The queue is empty here, unless the cutoff ended phase one early; such
                        // leftover entries carry point indices and take part in this phase too.
                        pq.Enqueue(0, new KeyValuePair<RoutingVertex, int>(kvp.Key, kvp.Value));
                    }

                    pExpress = outerProgress.Progress.CreateChild("Progress_RouteFromExpress", 0, locations.Count);
                    eppExpress = distanceGraph.Layer.Project.Backend.CreateProgress(pExpress);
                    eppExpress.FireStart();
                    try
                    {
                        using (CachedBTree<RoutingVertex, bool> visited =
                            new CachedBTree<RoutingVertex, bool>(Backend.Backend.CacheManager, false))
                        {
                            // The pending dictionary is reused as the set of points reached so
                            // far; its count drives the progress and the stop test.
                            while (pq.Count > 0)
                            {
                                eppExpress.FireStep(minorRouteCount.Count);

                                KeyValuePair<float, KeyValuePair<RoutingVertex, int>> item = pq.Dequeue();
                                float min = item.Key;
                                RoutingVertex current = item.Value.Key;
                                int currentLocation = item.Value.Value;
                                // Reaching a snapped edge end links the express id to every point
                                // stored there, adding the point's own partial edge time.
                                if (reachVertices.ContainsKey(current))
                                {
                                    foreach (
                                        KeyValuePair<int, float> route in reachVertices.SearchAll(current))
                                    {
                                        distanceGraph.AddEdge(currentLocation, route.Key, Math.Max(min + route.Value, 0.1f));
                                        minorRouteCount[route.Key] = 0;
                                    }
                                    if (minorRouteCount.Count == locations.Count)
                                    {
                                        break;
                                    }
                                }

                                // The point check comes before the visited check, so a vertex
                                // dequeued again can still add edges for another express id.
                                if (!visited.ContainsKey(current))
                                {
                                    visited.Insert(current, true);
                                    foreach (
                                        KeyValuePair<float, RoutingVertex> next in
                                            isni.GetNormalEdges(current, snappedEdges))
                                    {
                                        // The search stays inside vertices claimed in phase one.
                                        if (routeToExpressVisited.ContainsKey(next.Value) &&
                                            !visited.ContainsKey(next.Value))
                                        {
                                            pq.Enqueue(min + next.Key,
                                                new KeyValuePair<RoutingVertex, int>(next.Value, currentLocation));
                                        }
                                    }
                                }
                            }
                        }
                    }
                    finally
                    {
                        eppExpress.FireReset();
                    }
                }

                // If two express locations are directly connected, this also forms a "route"
                // (otherwise, connections must come from nodes which are not locations).
                outerProgress.FireStep(3);

                // The express search below receives an emptied set of snapped edges; clearing also
                // empties the dictionary passed in by the caller.
                pExpress = outerProgress.Progress.CreateChild("Progress_RouteInExpress", 0, expressLocations.Count);
                pExpress.IsLast = true;
                snappedEdges.Clear();
                eppExpress = distanceGraph.Layer.Project.Backend.CreateProgress(pExpress);
                eppExpress.FireStart();
                try
                {
                    int expressStep = 0;

                    // Same express-to-express search as in the region routing, using the routing
                    // index's express edges.
                    foreach (KeyValuePair<RoutingVertex, int> start in expressLocations)
                    {
                        eppExpress.FireStep(expressStep++);
                        if (eppExpress.Cancelled)
                        {
                            throw new TransactionCancelledException();
                        }
                        RoutingVertex startVertex = start.Key;
                        PriorityQueue<float, RoutingVertex> targets = new PriorityQueue<float, RoutingVertex>(true);
                        targets.Enqueue(0, startVertex);
                        using (CachedBTree<RoutingVertex, bool> visited = new CachedBTree<RoutingVertex, bool>(Backend.Backend.CacheManager, false))
                        {
                            while (targets.Count > 0)
                            {
                                KeyValuePair<float, RoutingVertex> currLocation = targets.Dequeue();
                                if (!visited.ContainsKey(currLocation.Value))
                                {
                                    visited.Insert(currLocation.Value, true);
                                    int end;
                                    float dist;
                                    // Reaching another express location records the first path
                                    // found and stops expanding there.
                                    if (!currLocation.Value.Equals(startVertex) && expressLocations.ContainsKey(currLocation.Value))
                                    {
                                        end = expressLocations[currLocation.Value];
                                        dist = distanceGraph.GetEdge(start.Value, end);
                                        // Only improves an existing entry.
                                        if (currLocation.Key < dist)
                                        {
                                            distanceGraph.AddEdge(start.Value, end, currLocation.Key);
                                        }
                                    }
                                    else
                                    {
                                        foreach (KeyValuePair<float, RoutingVertex> next in isni.GetExpressEdges(currLocation.Value, snappedEdges))
                                        {
                                            if (!visited.ContainsKey(next.Value))
                                            {
                                                targets.Enqueue(next.Key + currLocation.Key, next.Value);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                finally
                {
                    eppExpress.FireReset();
                }
                // Connect the vertices from maximum distance routing to the potential secondary network
                foreach (KeyValuePair<int, int> indexOverride in newIndex)
                {
                    // Copies each alias point's edges to the point it shares a vertex with, and
                    // the other way round, so both end up with the same connections.
                    foreach (
                        KeyValuePair<int, float> edge in distanceGraph.GetEdges(indexOverride.Key))
                    {
                        distanceGraph.AddEdge(indexOverride.Value, edge.Key, edge.Value);
                    }
                    foreach (
                        KeyValuePair<int, float> edge in distanceGraph.GetEdges(indexOverride.Value)
                        )
                    {
                        distanceGraph.AddEdge(indexOverride.Key, edge.Key, edge.Value);
                    }
                }
            }
        }

        #endregion Point to street index routing

        /// <summary>
        /// Shortest-path search from one object's vertex over all edges until every target vertex
        /// is reached or the distance passes a bound derived from the straight-line distances. Each
        /// target gets an edge with its path cost unless the graph already has a smaller value.
        /// </summary>
        private static void RouteToTargets(int startNode,
            Dictionary<int, bool> targets,
            IStreetNetworkIndex network,
            Dictionary<int, Vertex> locations,
            DistanceGraph distanceGraph,
            EventProgressParam epp)
        {
            PriorityQueue<float, Vertex> pq = new PriorityQueue<float, Vertex>(true);
            using (CachedBTree<Vertex, bool> visited = new CachedBTree<Vertex, bool>(Backend.Backend.CacheManager, false))
            {
                // Every start and target object must have a snapped vertex; MatchNetwork
                // guarantees this for every object that appears in a cross edge.
                pq.Enqueue(0, locations[startNode]);
                // Looks up the target object for a vertex; a vertex belongs to at most one object,
                // so no target overwrites another.
                Dictionary<Vertex, int> targetVertices = new Dictionary<Vertex, int>();
                // Largest straight-line distance from the start to any target, treated as
                // kilometres.
                float lengthUnit = 0;
                foreach (int target in targets.Keys)
                {
                    targetVertices[locations[target]] = target;
                    // 10 times the farthest target's straight-line distance becomes the search
                    // bound.
                    lengthUnit = Math.Max(lengthUnit,
                        GeometryTools.GeoDistance(locations[startNode].Point,
                            locations[target].Point));
                }
                lengthUnit *= 10;
                // For drive time the bound is doubled instead of converted: a farthest target 3 km
                // away gives 30, then 60 for minutes, and about 18.6 when the graph unit is miles.
                if (distanceGraph.IsDriveTime)
                {
                    lengthUnit *= 2;
                }
                else
                {
                    lengthUnit = (float) UnitConverter.Convert(GeoLengthUnit.Kilometer,
                        distanceGraph.LengthUnit,
                        lengthUnit);
                }
                // unit of 10 times crowfly dist.
                while (pq.Count > 0)
                {
                    epp.FireStep();
                    if (epp.Cancelled)
                    {
                        throw new TransactionCancelledException();
                    }
                    KeyValuePair<float, Vertex> currLocation = pq.Dequeue();
                    // Entries come out in rising distance, so the first one over the bound ends
                    // the search; targets not reached by then get no edge.
                    if (currLocation.Key > lengthUnit)
                    {
                        break;
                    }
                    // Only the first, shortest dequeue of a vertex counts.
                    if (visited.ContainsKey(currLocation.Value))
                    {
                        continue;
                    }
                    // A reached target gets its edge, but its vertex is still expanded, so paths
                    // may pass through one target on the way to another.
                    if (targetVertices.ContainsKey(currLocation.Value))
                    {
                        int end = targetVertices[currLocation.Value];
                        float dist = distanceGraph.GetEdge(startNode, end);
                        if (currLocation.Key < dist)
                        {
                            distanceGraph.AddEdge(startNode, end, currLocation.Key);
                        }
                        // Removing the target lets the search end as soon as the last one is
                        // found.
                        targetVertices.Remove(currLocation.Value);
                        if (targetVertices.Count == 0)
                        {
                            return;
                        }
                    }
                    visited.Insert(currLocation.Value, true);
                    foreach (SimpleIsochronesSegment edge in network.GetAllEdges(currLocation.Value))
                    {
                        if (!visited.ContainsKey(edge.EndPoint))
                        {
                            pq.Enqueue(currLocation.Key + edge.Length, edge.EndPoint);
                        }
                    }
                }
            }
        }

        #region Helper classes for street network and point to street network 

        /// <summary>
        /// Matches network vertices to base-layer objects and keeps, for each object, the matched
        /// vertex nearest its anchor point. Its callback is driven once per normal edge and records
        /// pairs of different objects joined by an edge.
        /// </summary>
        private class StreetSnapper : IDisposable
        {
            private Dictionary<int, Point> Locations;
            private Layer BaseLayer;

            /// <summary>
            /// Cache from vertex to matched object index, holding -1 for vertices outside every
            /// object, so each vertex is tested only once.
            /// </summary>
            private CachedBTree<Vertex, int> VertexMatch;
            /// <summary>
            /// Object index to the matched vertex nearest its anchor point; read by the caller
            /// after all edges are processed.
            /// </summary>
            public Dictionary<int, Vertex> SnappedLocations;
            /// <summary>
            /// Distance of the current best vertex per object; infinity makes the first match
            /// always win.
            /// </summary>
            private Dictionary<int, float> SnapDistances;
            /// <summary>
            /// Unordered pairs of neighbouring objects, stored with the smaller index in From.
            /// </summary>
            public Dictionary<CrossEdge, bool> CrossEdges;
            private EventProgressParam epp;
            /// <summary>
            /// Boxes of all anchored objects, used as a cheap filter before the polygon test.
            /// </summary>
            private Dictionary<int, BoundingBox> BoundingBoxes;
            /// <summary>
            /// Object geometries loaded lazily, the first time a vertex falls inside the object's
            /// box.
            /// </summary>
            private Dictionary<int, Point[][]> Coordinates;

            /// <summary>
            /// Every key of locations must be a valid base-layer object index, because its box is
            /// read right away.
            /// </summary>
            public StreetSnapper(Dictionary<int, Point> locations, Layer baseLayer, int progressCount,
                EventProgressParam outerProgress)
            {
                Locations = locations;
                BaseLayer = baseLayer;
                VertexMatch = new CachedBTree<Vertex, int>(Backend.Backend.CacheManager, false);
                SnappedLocations = new Dictionary<int, Vertex>();
                SnapDistances = new Dictionary<int, float>();
                CrossEdges = new Dictionary<CrossEdge, bool>();
                BoundingBoxes = new Dictionary<int, BoundingBox>();
                Coordinates = new Dictionary<int, Point[][]>();

                foreach (int key in Locations.Keys)
                {
                    SnapDistances[key] = float.PositiveInfinity;
                    BoundingBoxes[key] = baseLayer.GetGeoObjectBox_Unsorted_Impl(key);
                }

                {
                    Progress prog;
                    // Child progress counting callbacks; progressCount is the normal edge count of
                    // the network.
                    prog = outerProgress.Progress.CreateChild("Progress_DistrictMatchToLayer", 0, progressCount);
                    prog.IsLast = false;
                    epp = baseLayer.Project.Backend.CreateProgress(prog);
                    epp.FireStart();
                }
            }

            /// <summary>
            /// Search for Vertex in the base layer; 
            /// finds the location geometry that contains it.
            /// </summary>
            /// <param name="vertex">the vertex to match</param>
            /// <param name="maySnap">Replaces the existing snap result if the Vertex is nearer</param>
            /// <returns>
            /// Object index, if the Vertex lies inside a reachable location<br/>
            /// or -1 if the vertex is not reachable.
            /// </returns>
            private int MatchVertex(Vertex vertex, bool maySnap)
            {
                // A cached -1 also counts as found, so vertices outside every object are not
                // tested again.
                bool foundUnknownVertex = false;
                int index = VertexMatch.Search(vertex, out foundUnknownVertex);
                if (!foundUnknownVertex)
                {
                    index = -1;
                    // Test if somehow included
                    foreach (KeyValuePair<int, BoundingBox> box in BoundingBoxes)
                    {
                        // The first object whose polygon contains the vertex wins, in dictionary
                        // order; with overlapping objects only one of them receives the vertex.
                        if (box.Value.Contains(vertex.Point))
                        {
                            if (!Coordinates.ContainsKey(box.Key))
                                Coordinates[box.Key] = BaseLayer.GetGeoObject_Unsorted_Impl(box.Key).GetCoords();
                            // Even-odd test over all rings, so vertices inside holes do not match.
                            bool inArea = false;
                            foreach (Point[] polygonCoords in Coordinates[box.Key])
                            {
                                if (GeometryTools.PointInPolygon(vertex.Point, polygonCoords))
                                    inArea = !inArea;
                            }
                            if (inArea)
                            {
                                index = box.Key;
                                break;
                            }
                        }
                    }
                    VertexMatch.Insert(vertex, index);
                }
                // Snapping keeps the nearest vertex to the object's anchor point: with a best
                // distance of 2.5, a vertex at 1.8 replaces it and one at 3.0 does not.
                if (maySnap && index >= 0)
                {
                    float distance = GeometryTools.GeoDistance(Locations[index], vertex.Point);
                    if (distance < SnapDistances[index])
                    {
                        SnapDistances[index] = distance;
                        SnappedLocations[index] = vertex;
                    }
                }
                return index;
            }

            /// <summary>
            /// Called for each directed normal edge; progress and cancellation are handled here,
            /// because the edge enumeration gives no other hook.
            /// </summary>
            public void Callback(Vertex start, SimpleIsochronesSegment segment)
            {
                epp.Progress.Value += 1;
                epp.FireStep();
                if (epp.Cancelled)
                {
                    throw new TransactionCancelledException();
                }
                // Only test for one direction, the other direction must be 
                // in a slot before in B-Tree.
                if (start.CompareTo(segment.EndPoint) >= 0)
                    return;
                // Both ends are matched with snapping, so every object recorded in a cross edge
                // also gets a snapped vertex.
                int startLocation = MatchVertex(start, true);
                if (startLocation < 0)
                {
                    return;
                }
                int endLocation = MatchVertex(segment.EndPoint, true);
                if (endLocation < 0)
                {
                    return;
                }
                // Edges inside one object add nothing; edges between two objects add the pair
                // once, with the smaller index first, whichever direction is seen.
                if (startLocation != endLocation)
                {
                    CrossEdges[new CrossEdge(Math.Min(startLocation, endLocation), Math.Max(startLocation, endLocation))] =
                        true;
                }
            }

            /// <summary>
            /// Releases the vertex cache and closes the child progress; the result dictionaries
            /// stay valid for the caller.
            /// </summary>
            public void Dispose()
            {
                VertexMatch.Dispose();
                epp.FireReset();
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Connects locations with the express network: it registers express vertices with ids ~0,
        /// ~1, ..., links exits to the nearest location, records each location's distance to its
        /// nearest express vertex, and links each location to the express vertices within a bound
        /// derived from that distance. RunFromExpress must run before RunToExpress, which reads the
        /// recorded distances.
        /// </summary>
        private class ExpressRouter
        {
            /// <summary>
            /// Upper limit, in the network's edge units, for the search from a location to express
            /// vertices.
            /// </summary>
            private const float MAX_DIST_TO_EXPRESS = 60f;

            private IStreetNetworkIndex _network;

            /// <summary>
            /// Location vertex to (object index, distance to the nearest express vertex); the
            /// distance stays -1 until RunFromExpress reaches the location.
            /// </summary>
            private Dictionary<Vertex, KeyValuePair<int, float>> _locations;
            private DistanceGraph _distanceGraph;

            /// <summary>
            /// Shared with the caller, which runs the express-to-express searches over it
            /// afterwards.
            /// </summary>
            private Dictionary<Vertex, int> _expressLocations;

            private EventProgressParam _epp;
            /// <summary>
            /// Created in RunFromExpress; ProcessExpressEdge does not use it, and FindNextLocation
            /// uses its own queue.
            /// </summary>
            private PriorityQueue<float, KeyValuePair<Vertex, int>> _pQueue;

            /// <summary>
            /// Locations are keyed by vertex, so two objects with the same vertex would keep only
            /// the last object.
            /// </summary>
            public ExpressRouter(IStreetNetworkIndex network, Dictionary<int, Vertex> locations,
                DistanceGraph distanceGraph, Dictionary<Vertex, int> expressLocations)
            {
                _network = network;
                _locations = new Dictionary<Vertex, KeyValuePair<int, float>>();
                foreach (KeyValuePair<int, Vertex> kvp in locations)
                {
                    _locations[kvp.Value] = new KeyValuePair<int, float>(kvp.Key, -1);
                }
                _distanceGraph = distanceGraph;
                _expressLocations = expressLocations;
            }

            public void RunFromExpress(EventProgressParam outerProgress)
            {
                // Progress covers one step per express edge during registration plus one per
                // location found by the multi-source search.
                Progress prog = outerProgress.Progress.CreateChild("Progress_RouteFromExpress", 0,
                    _network.ExpressEdgeCount(outerProgress) + _locations.Count);
                prog.IsLast = false;
                _epp = _distanceGraph.Layer.Project.Backend.CreateProgress(prog);
                _epp.FireStart();
                try
                {
                    _pQueue = new PriorityQueue<float, KeyValuePair<Vertex, int>>(true);
                    // Registration of express exits runs first, so the search below starts from
                    // every registered exit.
                    _network.ForEachExpressEdge(ProcessExpressEdge, _epp);
                    // All express vertices start at distance 0, so each location is reached first
                    // by the nearest of them.
                    foreach (KeyValuePair<Vertex, int> kvp in _expressLocations)
                    {
                        _pQueue.Enqueue(0, new KeyValuePair<Vertex, int>(kvp.Key, kvp.Value));
                    }
                    int stepInc = _network.ExpressEdgeCount(_epp);
                    int locationsFound = 0;
                    using (
                        CachedBTree<Vertex, bool> visited = new CachedBTree<Vertex, bool>(Backend.Backend.CacheManager,
                            false))
                    {
                        while (_pQueue.Count > 0)
                        {
                            _epp.FireStep(stepInc + locationsFound);
                            if (_epp.Cancelled)
                            {
                                throw new TransactionCancelledException();
                            }
                            KeyValuePair<float, KeyValuePair<Vertex, int>> item = _pQueue.Dequeue();
                            if (!visited.ContainsKey(item.Value.Key))
                            {
                                // The first arrival at a location is its nearest express distance,
                                // which bounds its RunToExpress search.
                                if (_locations.ContainsKey(item.Value.Key))
                                {
                                    ++locationsFound;
                                    int index = _locations[item.Value.Key].Key;
                                    _locations[item.Value.Key] = new KeyValuePair<int, float>(index, item.Key);
                                    float dist = _distanceGraph.GetEdge(item.Value.Value, index);
                                    if (item.Key < dist)
                                    {
                                        _distanceGraph.AddEdge(item.Value.Value, index, item.Key);
                                    }
                                    // Ends the search once every location has its distance.
                                    if (locationsFound == _locations.Count)
                                    {
                                        break;
                                    }
                                }
                                // Locations are also expanded, so the search may continue past
                                // them to farther locations.
                                visited.Insert(item.Value.Key, true);
                                foreach (SimpleIsochronesSegment edge in _network.GetNormalEdges(item.Value.Key))
                                {
                                    if (!visited.ContainsKey(edge.EndPoint))
                                    {
                                        _pQueue.Enqueue(item.Key + edge.Length,
                                            new KeyValuePair<Vertex, int>(edge.EndPoint, item.Value.Value));
                                    }
                                }
                            }
                        }
                    }
                }
                catch
                {
                    prog.IsLast = true;
                    throw;
                }
                finally
                {
                    _epp.FireReset();
                }
            }

            /// <summary>
            /// Adds express origins (not targets) to the routing list.
            /// </summary>
            /// <param name="start">start vertex of the express edge</param>
            /// <param name="seg">the express edge</param>
            private void ProcessExpressEdge(Vertex start, SimpleIsochronesSegment seg)
            {
                // Progress advances once per express edge.
                _epp.FireStep();
                _epp.Progress.Value += 1;
                if (_epp.Cancelled)
                {
                    throw new TransactionCancelledException();
                }
                // An end vertex that is already registered is not searched again.
                if (_expressLocations.ContainsKey(seg.EndPoint))
                    return;
                // If the Edge does not end in a normal edge, there is no way out.
                bool hasNormalEdge = _network.HasNormalEdge(seg.EndPoint);
                // An express edge that ends without a normal edge leaves no way onto the normal
                // streets, so it is no exit.
                if (!hasNormalEdge)
                    return;

                // The id is only reserved here; when no location is reachable it is not registered
                // and the next exit reuses it.
                int exitIndex = ~_expressLocations.Count;
                // The edge to the nearest location is written by FindNextLocation before the exit
                // is registered.
                bool pathFound = FindNextLocation(seg.EndPoint, exitIndex);
                if (pathFound)
                {
                    _expressLocations[seg.EndPoint] = exitIndex;
                }
            }

            /// <summary>
            /// Shortest-path search over normal edges from an express exit that stops at the first
            /// location it settles; returns false when no location is reachable.
            /// </summary>
            private bool FindNextLocation(Vertex vertex, int exitIndex)
            {
                PriorityQueue<float, Vertex> pq = new PriorityQueue<float, Vertex>(true);
                using (CachedBTree<Vertex, bool> visited = new CachedBTree<Vertex, bool>(Backend.Backend.CacheManager, false))
                {
                    pq.Enqueue(0, vertex);
                    while (pq.Count > 0)
                    {
                        KeyValuePair<float, Vertex> item = pq.Dequeue();
                        if (!visited.ContainsKey(item.Value))
                        {
                            // Only the nearest location is linked, and only when the graph holds
                            // no smaller value for this exit.
                            if (_locations.ContainsKey(item.Value))
                            {
                                int index = _locations[item.Value].Key;
                                float dist = _distanceGraph.GetEdge(exitIndex, index);
                                if (item.Key < dist)
                                {
                                    _distanceGraph.AddEdge(exitIndex, index, item.Key);
                                }
                                return true;
                            }
                            else
                            {
                                // Only vertices without a location are expanded, because the
                                // search ends at the first location.
                                visited.Insert(item.Value, true);
                                foreach (SimpleIsochronesSegment seg in _network.GetNormalEdges(item.Value))
                                {
                                    if (!visited.ContainsKey(seg.EndPoint))
                                    {
                                        pq.Enqueue(item.Key + seg.Length, seg.EndPoint);
                                    }
                                }
                            }
                        }
                    }
                }
                return false;
            }

            /// <summary>
            /// Runs Dijkstra from each location to the nearby express vertices
            /// and connects them.
            /// </summary>
            /// <param name="outerProgress"></param>
            public void RunToExpress(EventProgressParam outerProgress)
            {
                // Progress counts locations.
                Progress prog = outerProgress.Progress.CreateChild("Progress_RouteToExpress", 0,
                    _locations.Count);
                prog.IsLast = false;
                _epp = _distanceGraph.Layer.Project.Backend.CreateProgress(prog);
                _epp.FireStart();
                try
                {
                    int count = 0;
                    // One bounded search per location; locations that RunFromExpress never reached
                    // keep -1, which gives a negative bound and ends the search at once.
                    foreach (KeyValuePair<Vertex, KeyValuePair<int, float>> start in _locations)
                    {
                        _epp.FireStep(count++);
                        if (_epp.Cancelled)
                        {
                            throw new TransactionCancelledException();
                        }
                        PriorityQueue<float, Vertex> pq = new PriorityQueue<float, Vertex>(true);
                        using (CachedBTree<Vertex, bool> visited = new CachedBTree<Vertex, bool>(Backend.Backend.CacheManager, false))
                        {
                            int startIndex = start.Value.Key;
                            // Bound is 10 percent above the nearest express distance, capped at
                            // 60: 20 gives 22, 80 gives 60.
                            float lengthUnit = 1.1f * start.Value.Value;
                            lengthUnit = Math.Min(lengthUnit, MAX_DIST_TO_EXPRESS);
                            pq.Enqueue(0, start.Key);
                            while (pq.Count > 0)
                            {
                                KeyValuePair<float, Vertex> item = pq.Dequeue();
                                // Entries come out in rising distance, so the first one over the
                                // bound ends this location's search.
                                if (item.Key > lengthUnit)
                                    break;
                                if (!visited.ContainsKey(item.Value))
                                {
                                    // Every vertex with an express edge inside the bound becomes
                                    // an express location if it is not one yet, and is linked to
                                    // this location.
                                    bool expressStart = _network.HasExpressEdge(item.Value);
                                    if (expressStart)
                                    {
                                        int index;
                                        if (_expressLocations.ContainsKey(item.Value))
                                        {
                                            index = _expressLocations[item.Value];
                                        }
                                        else
                                        {
                                            // New express ids continue the ~Count sequence used by
                                            // RunFromExpress, so ids stay distinct.
                                            index = ~_expressLocations.Count;
                                            _expressLocations[item.Value] = index;
                                        }
                                        // Only improves an existing entry.
                                        float dist = _distanceGraph.GetEdge(startIndex, index);
                                        if (item.Key < dist)
                                        {
                                            _distanceGraph.AddEdge(startIndex, index, item.Key);
                                        }
                                    }
                                    // The search continues through express start vertices, so
                                    // several express vertices inside the bound can be linked.
                                    visited.Insert(item.Value, true);
                                    foreach (SimpleIsochronesSegment nextEdge in _network.GetNormalEdges(item.Value))
                                    {
                                        if (!visited.ContainsKey(nextEdge.EndPoint))
                                        {
                                            float edgeLength = item.Key + nextEdge.Length;
                                            // Edges that would pass the bound are not queued at
                                            // all, which keeps the queue small.
                                            if (edgeLength > lengthUnit)
                                                continue;
                                            pq.Enqueue(edgeLength, nextEdge.EndPoint);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch
                {
                    prog.IsLast = true;
                    throw;
                }
                finally
                {
                    _epp.FireReset();
                }
            }
        }

        /// <summary>
        /// Pair of neighbouring objects found by StreetSnapper, stored with the smaller index in
        /// From; as a dictionary key it uses the default field-wise struct equality.
        /// </summary>
        private struct CrossEdge
        {
            public int From;
            public int To;

            public CrossEdge(int from, int to)
            {
                From = from;
                To = to;
            }
        }

        /// <summary>
        /// A snapped point at one end of its edge: the point's index, the edge end vertex, and the
        /// minutes along the edge between the point and that vertex.
        /// </summary>
        private struct SnappedVertex
        {
            public int CenterIndex;
            public RoutingVertex Vertex;
            public float Distance;
        }

        #endregion Helper classes for street network and point to street network
    }
}
