/*
 * Keeps a weighted directed graph between a layer's objects as a map from each vertex to its
 * targets and weights, where a vertex ID is the object's physical index. The constructor fills it
 * either by reading the layer's stored matrix block or by building edges from shared coordinates
 * or nearest points. Callers then edit edges or join separate components, and Commit writes the
 * graph back in the same block layout that Load reads. Component searches treat edges as
 * undirected through a reverse-edge cache that each public component method clears first. The
 * diameter estimate runs Dijkstra twice along directed edges.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Interfaces.District;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
    /// <summary>
    /// Weighted, directed neighbourhood graph over the objects of a layer, held in memory. A
    /// vertex ID is the object's physical (unsorted) index. Commit stores the graph in the
    /// layer's distance matrix block: after the block header the edge count, a flag word (bit 0:
    /// drive time), the length unit and then one (from, to, weight) record per edge.
    /// </summary>
    public class DistanceGraph : IDistanceGraph
    {
        private Layer _layer;
        private DistanceGraphCreate _mode;
        /// <summary>
        /// Each key here is a vertex, even with no targets; AddEdge and GetEdges_Direct add such
        /// keys and Cleanup removes them. A second AddEdge for the same ordered pair overwrites the
        /// weight, so each ordered pair has at most one edge.
        /// </summary>
        private Dictionary<int, Dictionary<int, float>> _edges = new Dictionary<int, Dictionary<int, float>>();
        private bool _isDriveTime;
        /// <summary>
        /// The field starts at kilometres and only Load or SetUnits change it, so the Basic and
        /// Auto-without-stored-graph builds weigh edges in kilometres.
        /// </summary>
        private GeoLengthUnit _lengthUnit = GeoLengthUnit.Kilometer;

        /// <summary>
        /// Empty starts without edges and is never stored; Load reads the graph stored in the
        /// layer; Basic connects objects whose geometries touch (points: their nearest
        /// neighbours), weighted by the centroid distance; Auto loads a stored graph or else
        /// builds the basic one.
        /// </summary>
        public DistanceGraph(Layer layer, DistanceGraphCreate mode)
        {
            _layer = layer;
            _mode = mode;
            // Empty, and any other value, falls through the switch and leaves the graph with no
            // vertices and the default units.
            switch (mode)
            {
                case DistanceGraphCreate.Load:
                    Load();
                    break;
                case DistanceGraphCreate.Basic:
                    BuildBasic();
                    break;
                case DistanceGraphCreate.Auto:
                    // Load returns false only when the layer holds no stored graph, so Auto builds
                    // the basic graph in just that case.
                    if (!Load())
                        BuildBasic();
                    break;
            }
        }

        public Layer Layer
        {
            get { return _layer; }
        }

        public bool IsDriveTime
        {
            get { return _isDriveTime; }
        }

        public GeoLengthUnit LengthUnit
        {
            get { return _lengthUnit; }
        }

        public void SetUnits(bool isDriveTime, GeoLengthUnit lengthUnit)
        {
            // Only the labels change; weights already in the graph are not converted, and the new
            // values reach storage on the next Commit.
            _isDriveTime = isDriveTime;
            _lengthUnit = lengthUnit;
        }

        #region Vertices and edges

        /// <summary>
        /// Vertex IDs and object indices are the same number in both directions, so 7 maps to 7.
        /// </summary>
        public int GetVertexID(int objectIndex)
        {
            return objectIndex;
        }

        public int GetObjectIndex(int vertexID)
        {
            return vertexID;
        }

        public int EdgeCount
        {
            get
            {
                // Counts directed edges, so a pair joined both ways, as BuildBasic and
                // ConnectComponents add them, counts twice; a vertex with no targets adds zero.
                int count = 0;
                foreach (Dictionary<int, float> targets in _edges.Values)
                    count += targets.Count;
                return count;
            }
        }

        /// <summary>
        /// The neighbours of the vertex with their weights, the graph's own dictionary.
        /// </summary>
        public Dictionary<int, float> GetEdges_Direct(int vertexID)
        {
            Dictionary<int, float> targets;
            // An unseen vertex gets an empty target map stored under its ID, so even a lookup adds
            // the vertex to the graph and its components; writes to the returned map change the
            // graph directly.
            if (!_edges.TryGetValue(vertexID, out targets))
            {
                targets = new Dictionary<int, float>();
                _edges[vertexID] = targets;
            }
            return targets;
        }

        public IDictionary<int, float> GetEdges(int vertexID)
        {
            // A copy, so changes made by the caller do not reach the graph.
            return new Dictionary<int, float>(GetEdges_Direct(vertexID));
        }

        /// <summary>
        /// The weight of the edge; infinity when there is none.
        /// </summary>
        public float GetEdge(int fromVertexID, int toVertexID)
        {
            Dictionary<int, float> targets;
            float weight;
            // A missing source and a missing target both give infinity, which stays infinity when
            // added to any finite weight.
            if (_edges.TryGetValue(fromVertexID, out targets) && targets.TryGetValue(toVertexID, out weight))
                return weight;
            return float.PositiveInfinity;
        }

        public void AddEdge(int fromVertexID, int toVertexID, float weight)
        {
            GetEdges_Direct(fromVertexID)[toVertexID] = weight;
            // The target also becomes a vertex with its own map, so Components and Cleanup see it
            // even when it has no outgoing edges.
            GetEdges_Direct(toVertexID);
        }

        public void RemoveEdge(int fromVertexID, int toVertexID)
        {
            Dictionary<int, float> targets;
            // Only the edge goes; both vertices stay, and a missing source or edge is ignored.
            if (_edges.TryGetValue(fromVertexID, out targets))
                targets.Remove(toVertexID);
        }

        /// <summary>
        /// Drops the vertices of objects deleted from the layer and the edges to them.
        /// </summary>
        public void Cleanup()
        {
            List<int> gone = new List<int>();
            // Vertices are collected first because removing keys while enumerating the dictionary
            // would throw. A vertex goes when its index is outside the layer's physical range or
            // its object is deleted or grouped.
            foreach (int v in _edges.Keys)
                if (v < 0 || v >= _layer.PhysicalObjectCount_Impl || _layer.IsDeletedOrGrouped_Impl(v))
                    gone.Add(v);
            foreach (int v in gone)
                _edges.Remove(v);
            // Each remaining target map then loses its edges to removed vertices, so no edge
            // points at a vertex that is gone.
            foreach (Dictionary<int, float> targets in _edges.Values)
                foreach (int v in gone)
                    targets.Remove(v);
        }

        /// <summary>
        /// Stores the graph in the layer.
        /// </summary>
        public unsafe void Commit()
        {
            Project project = (Project)_layer.Project;
            Transaction ta = _layer.StartAndGetTransaction("TA_DistrictSaveDistanceGraph");
            try
            {
                _layer.WriteLock(ta);
                int edgeCount = EdgeCount;
                // Matches the layout Load reads: the header, three 4-byte words, then 12 bytes per
                // edge; 5 edges need the header plus 72 bytes.
                long size = sizeof(RGX_BlockHeader) + 12 + 12L * edgeCount;
                // The old matrix is saved for undo and the block is sized before its offset is
                // read and the new data is written into it.
                _layer.StoreMatrixForUndo(ta);
                _layer.MatrixAllocationHint(size);
                long offset = _layer.MatrixOffset;
                // Writing starts after the block header, which this method does not write.
                long pos = sizeof(RGX_BlockHeader);
                int flags = _isDriveTime ? 1 : 0;
                int unit = (int)_lengthUnit;
                project.WriteFrom(offset, pos, &edgeCount, 4, _layer.Key);
                project.WriteFrom(offset, pos + 4, &flags, 4, _layer.Key);
                project.WriteFrom(offset, pos + 8, &unit, 4, _layer.Key);
                pos += 12;
                // Records come grouped by source in dictionary order; Load accepts any order
                // because AddEdge places each record by its IDs.
                foreach (KeyValuePair<int, Dictionary<int, float>> kvp in _edges)
                {
                    foreach (KeyValuePair<int, float> target in kvp.Value)
                    {
                        int from = kvp.Key, to = target.Key;
                        float weight = target.Value;
                        project.WriteFrom(offset, pos, &from, 4, _layer.Key);
                        project.WriteFrom(offset, pos + 4, &to, 4, _layer.Key);
                        project.WriteFrom(offset, pos + 8, &weight, 4, _layer.Key);
                        pos += 12;
                    }
                }
            }
            catch
            {
                _layer.RollbackTransaction();
                throw;
            }
            finally
            {
                // The transaction is committed on every path, including after the rollback in the
                // catch.
                _layer.CommitTransaction();
            }
        }

        private unsafe bool Load()
        {
            // A stored graph with zero edges still returns true and leaves the graph with no
            // vertices.
            if (!_layer.HasDistanceGraph)
                return false;
            Project project = (Project)_layer.Project;
            long offset = _layer.MatrixOffset;
            long pos = sizeof(RGX_BlockHeader);
            int edgeCount, flags, unit;
            project.ReadTo(offset, pos, &edgeCount, 4, _layer.Key);
            project.ReadTo(offset, pos + 4, &flags, 4, _layer.Key);
            project.ReadTo(offset, pos + 8, &unit, 4, _layer.Key);
            _isDriveTime = (flags & 1) != 0;
            // Only bit 0 of the flag word is read; the unit word is cast straight to the enum.
            _lengthUnit = (GeoLengthUnit)unit;
            pos += 12;
            for (int i = 0; i < edgeCount; i++, pos += 12)
            {
                int from, to;
                float weight;
                project.ReadTo(offset, pos, &from, 4, _layer.Key);
                project.ReadTo(offset, pos + 4, &to, 4, _layer.Key);
                project.ReadTo(offset, pos + 8, &weight, 4, _layer.Key);
                // Each record goes through AddEdge, so a repeated pair keeps the last weight and
                // both endpoints become vertices.
                AddEdge(from, to, weight);
            }
            return true;
        }

        #endregion

        #region Building and components

        private float Distance(Point a, Point b)
        {
            // GeoDistance is taken as kilometres and converted into the graph's current length
            // unit.
            return (float)UnitConverter.Convert(GeoLengthUnit.Kilometer, _lengthUnit, GeometryTools.GeoDistance(a, b));
        }

        /// <summary>
        /// Objects sharing a coordinate become neighbours; in a point layer each point is joined
        /// to its nearest neighbours. The weight is the distance of the centroids.
        /// </summary>
        private void BuildBasic()
        {
            // Deleted or grouped objects are looked up in the sort map, which takes a read lock.
            Transaction ta = _layer.StartAndGetTransaction();
            try
            {
                _layer.ReadLock(ta);
                int count = _layer.PhysicalObjectCount_Impl;
                List<int> objects = new List<int>();
                Dictionary<int, Point> centroids = new Dictionary<int, Point>();
                for (int i = 0; i < count; i++)
                {
                    if (_layer.IsDeletedOrGrouped_Impl(i))
                        continue;
                    objects.Add(i);
                    centroids[i] = _layer.GetGeoObjectCentroid_Unsorted_Impl(i);
                    // Every live object becomes a vertex, so an object with no neighbours still
                    // forms its own component.
                    GetEdges_Direct(i);
                }
                if (_layer.Type == LayerType.Point)
                {
                    // Each point picks its six nearest others and edges go both ways, so a point
                    // chosen by many others can end with more than six targets. With only three
                    // points, each point picks the other two.
                    const int NEIGHBOURS = 6;
                    foreach (int a in objects)
                    {
                        List<KeyValuePair<float, int>> near = new List<KeyValuePair<float, int>>();
                        foreach (int b in objects)
                            if (a != b)
                                near.Add(new KeyValuePair<float, int>(Distance(centroids[a], centroids[b]), b));
                        near.Sort((x, y) => x.Key.CompareTo(y.Key));
                        for (int k = 0; k < Math.Min(NEIGHBOURS, near.Count); k++)
                        {
                            AddEdge(a, near[k].Value, near[k].Key);
                            AddEdge(near[k].Value, a, near[k].Key);
                        }
                    }
                    // Point layers skip the shared-coordinate pass below.
                    return;
                }
                // Coordinates are matched by exact equality of Point values, so geometries must
                // share an identical vertex to connect.
                Dictionary<Point, List<int>> byCoordinate = new Dictionary<Point, List<int>>();
                foreach (int i in objects)
                {
                    IGeoObject geo = _layer.GetGeoObject_Unsorted_Impl(i);
                    for (int part = 0; part < geo.PartCount; part++)
                    {
                        foreach (Point p in geo.GetCoords(part))
                        {
                            List<int> list;
                            if (!byCoordinate.TryGetValue(p, out list))
                            {
                                list = new List<int>();
                                byCoordinate[p] = list;
                            }
                            // All coordinates of one object are handled before the next object, so
                            // a repeat of i can only be the last entry; this check keeps each
                            // object once per coordinate.
                            if (list.Count == 0 || list[list.Count - 1] != i)
                                list.Add(i);
                        }
                    }
                }
                // Every ordered pair at a shared coordinate is visited, so both directions are
                // added; a pair meeting at several coordinates is rewritten with the same centroid
                // distance.
                foreach (List<int> list in byCoordinate.Values)
                    for (int x = 0; x < list.Count; x++)
                        for (int y = 0; y < list.Count; y++)
                            if (list[x] != list[y])
                                AddEdge(list[x], list[y], Distance(centroids[list[x]], centroids[list[y]]));
            }
            catch
            {
                _layer.RollbackTransaction();
                throw;
            }
            finally
            {
                _layer.CommitTransaction();
            }
        }

        /// <summary>
        /// Depth-first search over edges in both directions; each vertex key starts a new component
        /// unless an earlier search reached it, so each vertex is placed in one list only.
        /// </summary>
        private List<List<int>> Components()
        {
            List<List<int>> result = new List<List<int>>();
            HashSet<int> seen = new HashSet<int>();
            foreach (int start in _edges.Keys)
            {
                if (seen.Contains(start))
                    continue;
                List<int> component = new List<int>();
                Stack<int> stack = new Stack<int>();
                stack.Push(start);
                // Marking on push rather than on pop keeps a vertex from being stacked twice.
                seen.Add(start);
                while (stack.Count > 0)
                {
                    int v = stack.Pop();
                    component.Add(v);
                    foreach (int w in NeighboursBothWays(v))
                        if (seen.Add(w))
                            stack.Push(w);
                }
                result.Add(component);
            }
            return result;
        }

        /// <summary>
        /// For each target, the sources that point at it. It is built on first use and stays as
        /// built until set to null, which CalcGraphComponentCount, IsSingleComponent and
        /// ConnectComponents do before searching.
        /// </summary>
        private Dictionary<int, List<int>> _reverse;

        private IEnumerable<int> NeighboursBothWays(int v)
        {
            if (_reverse == null)
            {
                _reverse = new Dictionary<int, List<int>>();
                foreach (KeyValuePair<int, Dictionary<int, float>> kvp in _edges)
                    foreach (int w in kvp.Value.Keys)
                    {
                        List<int> list;
                        if (!_reverse.TryGetValue(w, out list))
                            _reverse[w] = list = new List<int>();
                        list.Add(kvp.Key);
                    }
            }
            // A vertex joined both ways is yielded twice; the caller's seen set absorbs the
            // repeat.
            foreach (int w in GetEdges_Direct(v).Keys)
                yield return w;
            List<int> back;
            if (_reverse.TryGetValue(v, out back))
                foreach (int w in back)
                    yield return w;
        }

        public int CalcGraphComponentCount()
        {
            _reverse = null;
            return Components().Count;
        }

        /// <summary>
        /// True when all the vertices lie in one component of the graph.
        /// </summary>
        public bool IsSingleComponent(ICollection<int> vertexIDs)
        {
            _reverse = null;
            foreach (List<int> component in Components())
            {
                HashSet<int> set = new HashSet<int>(component);
                bool any = false, all = true;
                foreach (int v in vertexIDs)
                {
                    if (set.Contains(v)) any = true;
                    else all = false;
                }
                // The first component holding any listed vertex decides: true only if it holds
                // them all. For {1,2} with 1 and 2 in different components, this gives false.
                if (any)
                    return all;
            }
            // Reached when no listed vertex is in the graph, including for an empty list.
            return true;
        }

        /// <summary>
        /// Joins every further component to the first ones by an edge in both directions between
        /// their closest objects (by centroid). The weight is the distance times factor, in drive
        /// time graphs the minutes at defaultSpeed km/h times factor.
        /// </summary>
        public void ConnectComponents(double defaultSpeed, double factor)
        {
            _reverse = null;
            List<List<int>> components = Components();
            // Zero or one component needs no link.
            if (components.Count < 2)
                return;
            // Grows as components are joined, so a later component may attach to any earlier one,
            // not only the first.
            List<int> connected = new List<int>(components[0]);
            for (int c = 1; c < components.Count; c++)
            {
                float best = float.MaxValue;
                int bestA = -1, bestB = -1;
                foreach (int a in components[c])
                {
                    Point pa = _layer.GetGeoObjectCentroid_Unsorted_Impl(a);
                    foreach (int b in connected)
                    {
                        // Distances here are kilometres from GeoDistance; the unit conversion is
                        // applied once, to the chosen pair.
                        float d = GeometryTools.GeoDistance(pa, _layer.GetGeoObjectCentroid_Unsorted_Impl(b));
                        if (d < best)
                        {
                            best = d;
                            bestA = a;
                            bestB = b;
                        }
                    }
                }
                // For drive time, kilometres over km/h give hours, and times 60 give minutes: 15
                // km at 30 km/h with factor 1 gives 30. Otherwise 15 km in kilometres with factor
                // 2 gives 30.
                double weight = _isDriveTime
                    ? best / defaultSpeed * 60.0 * factor
                    : UnitConverter.Convert(GeoLengthUnit.Kilometer, _lengthUnit, best) * factor;
                AddEdge(bestA, bestB, (float)weight);
                AddEdge(bestB, bestA, (float)weight);
                connected.AddRange(components[c]);
            }
            // Cleared again because the new edges are not in the cache.
            _reverse = null;
        }

        /// <summary>
        /// ConnectComponents at 30 km/h with no extra factor.
        /// </summary>
        public void ConnectComponents()
        {
            ConnectComponents(30.0, 1.0);
        }

        /// <summary>
        /// The largest shortest-path distance from the first vertex and then from the vertex found
        /// farthest from it (a lower estimate of the graph's diameter).
        /// </summary>
        public float EstimateDiameter()
        {
            if (_edges.Count == 0)
                return 0;
            int start = -1;
            // The start is the first key in dictionary enumeration order.
            foreach (int v in _edges.Keys) { start = v; break; }
            int far;
            // Both passes follow directed edges and see only vertices reachable from their start,
            // so other components do not count.
            Farthest(start, out far);
            int dummy;
            return Farthest(far, out dummy);
        }

        private float Farthest(int start, out int farthest)
        {
            Dictionary<int, float> dist = new Dictionary<int, float>();
            SortedSet<KeyValuePair<float, int>> queue = new SortedSet<KeyValuePair<float, int>>(
                Comparer<KeyValuePair<float, int>>.Create((x, y) => x.Key != y.Key ? x.Key.CompareTo(y.Key) : x.Value.CompareTo(y.Value)));
            dist[start] = 0;
            queue.Add(new KeyValuePair<float, int>(0, start));
            farthest = start;
            float max = 0;
            while (queue.Count > 0)
            {
                KeyValuePair<float, int> top = queue.Min;
                queue.Remove(top);
                // Entries leave the set in rising distance, so the last larger key is the farthest
                // reachable vertex; when nothing is reachable, farthest stays start and 0 is
                // returned.
                if (top.Key > max)
                {
                    max = top.Key;
                    farthest = top.Value;
                }
                foreach (KeyValuePair<int, float> e in GetEdges_Direct(top.Value))
                {
                    float d = top.Key + e.Value;
                    float old;
                    if (!dist.TryGetValue(e.Key, out old) || d < old)
                    {
                        // The outdated entry is removed by its exact old pair before the better
                        // distance is queued, so each vertex has at most one entry.
                        if (dist.ContainsKey(e.Key))
                            queue.Remove(new KeyValuePair<float, int>(old, e.Key));
                        dist[e.Key] = d;
                        queue.Add(new KeyValuePair<float, int>(d, e.Key));
                    }
                }
            }
            return max;
        }

        #endregion
    }
}
