using System;
using System.Collections.Generic;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Interfaces;
using System.Drawing;
namespace SymeLor.GeoMarketing.Backend
{
    /// <summary>
    /// This class encapsulates the calculation of a Huff potential analysis (market penetration analysis).
    /// </summary>
    public partial class Huff : IHuff, IDisposable
    {
        #region Methods
        
        #region Location Setup, Snapping and Routing

        /// <summary>
        /// For each location, this method finds the nearest vertex on the network and stores this
        /// as a tuple in the _locationSnaps array.
        /// </summary>
        private void SnapLocations(

            Progress outerProgress)
        {
            // The progress range covers every physical slot, including deleted or grouped ones
            // that are skipped, plus every additional location.
            int progressLength = _locationLayer.PhysicalObjectCount_Impl;
            if (_additionalLocations != null) progressLength += _additionalLocations.Length;

            var progress =
                outerProgress == null ?
                new SymeLor.GeoMarketing.Shared.Progress("Progress_SnapPointsToNetwork", 0, progressLength, 0, true) :
                outerProgress.CreateChild("Progress_SnapPointsToNetwork", 0, progressLength, true);

            EventProgressParam epp = _locationLayer.Project.Backend.CreateProgress(progress);
            epp.FireStart();

            try
            {
                // Both maps are rebuilt from scratch so a snap from an earlier run can never
                // outlive a changed location layer or a changed set of additional locations.
                _locationSnaps.Clear();
                _locationSnapSites.Clear();

                for (int locIdx = 0; locIdx < _locationLayer.PhysicalObjectCount_Impl; locIdx++)
                {
                    epp.FireStep(locIdx);
                    if (epp.Cancelled) throw new TransactionCancelledException();

                    if (_locationLayer.IsDeletedOrGrouped_Impl(locIdx)) continue;

                    // First try a 20m environment
                    var vertex = RoutingIndex.NextVertex(
                        _routingIndices, 
                        _locationLayer.GetGeoObjectCentroid_Unsorted_Impl(locIdx), 
                        true, 0.02f);

                    if (!vertex.HasValue)
                    {
                        // If no roads within 20m, try max 10 kilometers!
                        vertex = RoutingIndex.NextVertex(
                            _routingIndices, 
                            _locationLayer.GetGeoObjectCentroid_Unsorted_Impl(locIdx), 
                            false, 10);
                    }

                    _locationSnaps[locIdx] = vertex;
                    // Note that vertex is NULL if a location has no 10K environment.

                    // If vertex is not null, store in _locationSnapSites
                    if (vertex.HasValue)
                    {
                        // _locationSnapSites is a set of vertices that carry at least one site.
                        // Neighbour detection in CalcRouting checks it first, so it only scans
                        // _locationSnaps on the vertices where a site actually sits.
                        _locationSnapSites[vertex.Value] = true;
                    }
                }

                // If _additionalLocations is not null, snap them too
                if (_additionalLocations != null)
                {
                    for (int locIdx = 0; locIdx < _additionalLocations.Length; locIdx++)
                    {
                        // Additional locations continue the step count after the existing
                        // locations, matching the progressLength set above.
                        epp.FireStep(locIdx + _locationLayer.PhysicalObjectCount_Impl);
                        if (epp.Cancelled) throw new TransactionCancelledException();

                        // First try a 20m environment
                        var vertex = RoutingIndex.NextVertex(_routingIndices, _additionalLocations[locIdx].GeoLocation, true, 0.02f);

                        if (!vertex.HasValue)
                        {
                            // If no roads within 20m, try max 10 kilometers!
                            vertex = RoutingIndex.NextVertex(_routingIndices, _additionalLocations[locIdx].GeoLocation, false, 10);
                        }

                        // Additional locations are keyed by the bitwise complement of their index
                        // (~0 = -1, ~1 = -2), so they share _locationSnaps with existing locations
                        // without colliding with unsorted indices 0 and up.
                        _locationSnaps[~locIdx] = vertex;

                        // If vertex is not null, store in _locationSnapSites
                        if (vertex.HasValue)
                        {
                            _locationSnapSites[vertex.Value] = true;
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
        /// This method calculates the route beginning at snap vertex of the location passed as
        /// 'locationIndex'.
        /// </summary>
        /// <param name="locationIndex">Sorted index for an existing location, -(additionalIndex+1) for an additional location</param>
        /// <param name="neighbours">A dictionary where neighbours (== other locations that use the same edges) can 
        /// be added. If null, no neighbors need to be collected.</param>
        /// <param name="ta"></param>
        /// <param name="outerProgress"></param>
        private void CalcRouting(int locationIndex, Dictionary<int, bool> neighbours, Transaction ta, Progress outerProgress)
        {
            bool collectAllocationInfo = true;
            // _routingCompleteFor maps a location to true once it has been routed with neighbour
            // detection, or to false after a plain pass. A plain pass is never repeated. A
            // neighbour pass after a plain pass runs again only to find neighbours, and does not
            // write distances a second time.
            if (_routingCompleteFor.ContainsKey(locationIndex))
            {
                bool done = _routingCompleteFor[locationIndex];
                if (done) return; // We're done with this location anyway.

                // A plain request after any earlier pass has nothing new to add.
                if (neighbours == null) return;
                collectAllocationInfo = false; // This is the second pass (used with neighbour detection), so there's no need to collect allocation info again.
            }

            // If _locationsSnaps is empty, call SnapLocations
            if (!_locationSnaps.ContainsKey(locationIndex))
            {
                // One location missing from the snap map triggers a full re-snap of every
                // location, not just this one.
                SnapLocations(outerProgress);
            }
            RoutingVertex? startVertex = _locationSnaps[locationIndex];

            // This is set before the early return for unsnapped locations, so a location without a
            // road within 10 km is not tried again.
            _routingCompleteFor[locationIndex] = neighbours != null;

            // Invalidate allocation
            if (collectAllocationInfo)
            {
                // Routing an existing location invalidates the current-state allocation. It
                // invalidates the what-if allocation only when the location is not among the
                // removed ones. A removed location drops out of the what-if result anyway.
                if (locationIndex >= 0)
                {
                    _allocationValidForIs = false;

                    // In What-if-Huff, this location will be removed instead.
                    // We could also ignore potential from this location, but that's not implemented
                    // yet.
                    if (_removedLocationIndices == null || 
                        Array.IndexOf(_removedLocationIndices, _locationLayer.UnsortedIndexToSortedIndex_Impl(locationIndex)) < 0)
                    {
                        _allocationValidForWhatIf = false;
                    }
                }
                else
                {
                    // An additional location only exists in the what-if scenario, so only that
                    // allocation becomes stale.
                    _allocationValidForWhatIf = false;
                }
            }

            if (!startVertex.HasValue)
            {
                return;
            }

            double maximumDistance = _maximumDistance;
            double maximumSearchDistance = _maximumDistance;
            // If we're in distance-based mode, we also use distance-based search on the net.
            if (neighbours != null) maximumSearchDistance *= 2;

            var progress = outerProgress == null ?
                new SymeLor.GeoMarketing.Shared.Progress("Progress_RouteHuff", 0, 100, 0, true) :
                outerProgress.CreateChild("Progress_RouteHuff", 0, 100, true);
                
            progress.SetFormatArgs(GetLocationName(locationIndex));

            EventProgressParam epp = _locationLayer.Project.Backend.CreateProgress(progress);
            epp.FireStart();
            try
            {
                PriorityQueue<float, RoutingVertex> routingQueue = new PriorityQueue<float,RoutingVertex>(true);
                routingQueue.Enqueue(0, startVertex.Value);
                List<RoutingEdge> touchingEdges = new List<RoutingEdge>();

                // First, create the _routedDistances tree
                if (_routedDistances == null)
                {
                    _routedDistances = new CachedBTree<EdgeLocationPair, float>(Backend.CacheManager, false);
                }

                // Also, create a Dictionary of visited vertices to prevent going back
                CachedBTree<RoutingVertex, bool>routedVertices = new CachedBTree<RoutingVertex,bool>(Backend.CacheManager, false);

                try
                {
                   // Route from that vertex
                    while (routingQueue.Count > 0)
                    {
                        // Get a KeyValuePair of route target distance to the next vertex and the next vertex
                        KeyValuePair<float, RoutingVertex> currentVertex = routingQueue.Dequeue();

                        // Check for close-enough edges adjacent to this node
                        double progressReal = Math.Min(currentVertex.Key / maximumSearchDistance, 1.0);
                        // Progress is squared because the explored area grows roughly with the
                        // square of the distance reached. For example, halfway to the limit
                        // reports 25.
                        epp.FireStep((int)(100 * progressReal * progressReal));
                        if (epp.Cancelled) throw new TransactionCancelledException();

                        // The queue can hold the same vertex several times with different costs.
                        // Only the first dequeue, which has the lowest cost, is processed.
                        if (!routedVertices.ContainsKey(currentVertex.Value))
                        {
                            // If called in neighbour mode, check if this is a snap site.
                            if (neighbours != null)
                            {
                                // If disjunct coverages are calculated, we check for each vertex
                                if (_locationSnapSites.ContainsKey(currentVertex.Value))
                                {
                                    // There is a site here. Check out which.
                                    foreach (KeyValuePair<int, RoutingVertex?> nkv in _locationSnaps)
                                    {
                                        // Exclude this location.
                                        if (nkv.Key != locationIndex && nkv.Value.HasValue && nkv.Value.Value.Equals(currentVertex.Value))
                                        {
                                            neighbours[nkv.Key] = true;
                                        }
                                    }
                                }
                            }
                            
                            // The vertex is marked visited before its edges are expanded, so a
                            // self-loop edge does not enqueue it again.
                            routedVertices.Insert(currentVertex.Value, true);

                            // If not, store in Dictionary of visited vertices and get all edges from there
                            // In small mode, skip vertices that are already too far away
                            if (currentVertex.Key <= maximumSearchDistance)
                            {
                                for (int riIdx = 0; riIdx < _routingIndices.Length; riIdx++)
                                {
                                    // LowLevel cast
                                    RoutingIndex currentRoutingIndex = (_routingIndices[riIdx] as RoutingIndex);
                                    touchingEdges.Clear();
                                    currentRoutingIndex.GetTouchingEdges_Impl(currentVertex.Value, touchingEdges, ta);

                                    foreach (RoutingEdge re in touchingEdges)
                                    {
                                        // The edge cost is travel minutes when a speed profile is
                                        // set, otherwise kilometres. _maximumDistance must be in
                                        // the same unit.
                                        float edgeCost = _speedProfile != null ? re.Minutes(_speedProfile) : re.Kilometers;

                                        if (collectAllocationInfo)
                                        {
                                            // An edge's distance is measured to its midpoint: the
                                            // cost to its start vertex plus half its length. For
                                            // example, a vertex at 3.0 and an edge of 2.0 give
                                            // 4.0.
                                            float routeTargetDistanceToTargetVertex = currentVertex.Key + (0.5f * edgeCost);
                                            // An edge is recorded only from the end not yet
                                            // visited, so each edge gets the distance from its
                                            // nearer side. A self-loop, whose end is already
                                            // visited, is still recorded once.
                                            if (routeTargetDistanceToTargetVertex <= maximumDistance &&
                                                // Add a distance _to_ the vertex at which the snap happens
                                                (!routedVertices.ContainsKey(re.EndPoint) || re.EndPoint.Equals(re.StartPoint)))
                                            {
                                                var mrei = new MultiRouterEdgeId(riIdx, re.ExtendedObjectIndex);
                                                // The key is (edge, location), so each location gets
                                                // one distance per edge. _routedDistances is shared
                                                // by all locations and sorted by edge first, which
                                                // the potential passes rely on to group entries by
                                                // edge.
                                                _routedDistances.Insert(new EdgeLocationPair(mrei, locationIndex), routeTargetDistanceToTargetVertex);
                                            }
                                        }

                                        // Never process a vertex twice
                                        if (!routedVertices.ContainsKey(re.EndPoint))
                                        {
                                            float nextCumulativeCost = currentVertex.Key + edgeCost;
                                            routingQueue.Enqueue(nextCumulativeCost, re.EndPoint);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                finally
                {
                    // routedVertices is local to a single routing run and is disposed even when
                    // the run is cancelled.
                    if(routedVertices != null)((System.IDisposable)(routedVertices)).Dispose();
                }
            }
            catch (TransactionCancelledException)
            {
                if (collectAllocationInfo) _routingCompleteFor.Remove(locationIndex);
                else _routingCompleteFor[locationIndex] = false;
                throw;
            }
            finally
            {
                epp.FireReset();
            }
        }

        private string GetLocationName(int locationIndex)
        {
            if (locationIndex >= 0)
            {
                return _locationNameColumn[locationIndex].ToString();
            }
            // A negative index is an additional location stored under its complement, so ~(-1) = 0
            // is the first entry.
            return _additionalLocations[~locationIndex].Name;
        }

        /// <summary>
        /// For each edge (EdgeId), this method calculates a list of LayerId/ObjectId pairs that touch there.
        /// </summary>
        /// <param name="outerProgress"></param>
        private void InitPotentialBinding(Progress outerProgress)
        {
            if (_potentialLayer.Type == LayerType.Polygon)
            {
                // In POLYGON potential layers, the _streetPolygonMapping layer is calculated from
                // scratch each time, but reused if possible.
                if (_streetPolygonMapping != null) return;
                // The polygon mapping is built once and reused. A null value is the only signal
                // that it needs to be rebuilt.
                _streetPolygonMapping = new CachedBTree<MultiRouterEdgeId, int>(Backend.CacheManager, false);
                _polygonStreetCount = new Dictionary<int, int>();

                // In each case, calculate _streetPolygonMapping
                // by iterating over all polygons of _potentialLayer

                Dictionary<PairOf<int>, Layer> streetLayers = new Dictionary<PairOf<int>, Layer>();
                Dictionary<int, Point[][]> polygonCoords = new Dictionary<int, Point[][]>();
                Dictionary<int, Point[]> polygonConvexHulls = new Dictionary<int, Point[]>();

                var progress =
                    outerProgress == null ?
                    new SymeLor.GeoMarketing.Shared.Progress("Progress_DistributePolygonPotential", 0, _routingIndices.Length, 0, true) :
                    outerProgress.CreateChild("Progress_DistributePolygonPotential", 0, _routingIndices.Length, true);

                EventProgressParam epp = _potentialLayer.Project.Backend.CreateProgress(progress);
                epp.FireStart();
                try
                {
                    // For each routing index
                    for (int riIdx = 0; riIdx < _routingIndices.Length; riIdx++)
                    {
                        RoutingIndex riLL = (RoutingIndex)_routingIndices[riIdx];

                        // Iterate over all edges in that routing index
                        foreach (RoutingEdge edge in riLL.GetAllEdges())
                        {
                            epp.FireStep(riIdx);
                            if (epp.Cancelled) throw new TransactionCancelledException();
                            
                            // routerIndex/extObjIdx
                            MultiRouterEdgeId mrei = new MultiRouterEdgeId(riIdx, edge.ExtendedObjectIndex);

                            // Several RoutingEdges can share one ExtendedObjectIndex. The street
                            // object is mapped only the first time it is seen.
                            if (_streetPolygonMapping.ContainsKey(mrei)) continue; // already calculated
                            
                            // Get the centroid of the edge and get back polygons that overlap it.
                            Point? streetCentroid = GetStreetCentroid(streetLayers, mrei);
                            // If there is no street centroid (shouldn't happen), just ignore this edge.
                            if (streetCentroid == null) continue;

                            // The query uses a bounding box around the centroid point, which
                            // returns polygons whose extents contain it. These are then tested for
                            // real containment.
                            foreach (int polyUnsortedIndex in _potentialLayer.GetOverlappingUnsortedIndices_Impl(new BoundingBox(streetCentroid.Value)))
                            {

                                if (!polygonCoords.ContainsKey(polyUnsortedIndex))
                                {
                                    // calculate polygon's coords and convex hull.
                                    polygonCoords[polyUnsortedIndex] = _potentialLayer.GetGeoObject_Unsorted_Impl(polyUnsortedIndex).GetCoords();
                                    var allPolyCoords = new List<Point>();
                                    foreach (var onePartCoords in polygonCoords[polyUnsortedIndex])
                                    {
                                        allPolyCoords.AddRange(onePartCoords);
                                    }
                                    // Coordinates and hulls are cached per polygon, since many
                                    // streets fall in the same polygon.
                                    polygonConvexHulls[polyUnsortedIndex] = GeometryTools.ConvexHull(allPolyCoords.ToArray());
                                }
                                
                                // The cheaper convex hull test comes first. Only points inside the
                                // hull get the exact test against all parts of the polygon.
                                if (GeometryTools.PointInPolygon(streetCentroid.Value, polygonConvexHulls[polyUnsortedIndex]))
                                {
                                    if (GeometryTools.PointInPolygon(streetCentroid.Value, polygonCoords[polyUnsortedIndex]))
                                    {
                                        _streetPolygonMapping.Insert(mrei, polyUnsortedIndex);
                                        // _polygonStreetCount counts how many street objects fall
                                        // inside each polygon.
                                        if (_polygonStreetCount.ContainsKey(polyUnsortedIndex))
                                        {
                                            _polygonStreetCount[polyUnsortedIndex]++;
                                        }
                                        else
                                        {
                                            _polygonStreetCount[polyUnsortedIndex] = 1;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (TransactionCancelledException)
                {
                    ((System.IDisposable)_streetPolygonMapping).Dispose();
                    _streetPolygonMapping = null;
                    _polygonStreetCount = null;
                    throw;
                }
                finally
                {
                    epp.FireReset();
                }
                
            }
            else // A regular location or street layer
            {
                // Set _rci if the project has a suitable RCI - 
                // an RCI that has that layer as first layer and that uses the same RoutingIndex.
                _rci = null;
                _rciLayerKey = -1;
                foreach (RouteCouplingIndex rci in _potentialLayer.Project.RouteCouplingIndices)
                {
                    // A route coupling index is usable only if it covers the potential layer and
                    // is built on one of the routing indices in use.
                    if (Array.IndexOf(rci.Layers, _potentialLayer) >= 0 &&
                        Array.IndexOf(_routingIndices, rci.RoutingIndex) >= 0)
                    {
                        _rci = rci;
                        _rciLayerKey = Tools.GetIntKey(_potentialLayer.Key);
                        break;
                    }
                }
                
                if (_rci != null) return; // We just use it later on. No need for temp stuff.

                // _tempRCI is built once and kept, because nothing modifies it afterwards.
                if (_tempRCI != null) return; // Created already previously and still valid (as it is never modified).

                // The second argument, true, differs from the other trees here; GetPotentialIdsOn
                // relies on FindAll returning every value stored under one edge key.
                _tempRCI = new CachedBTree<MultiRouterEdgeId, int>(Backend.CacheManager, true);

                var progress =
                    outerProgress == null ?
                    new SymeLor.GeoMarketing.Shared.Progress("Progress_CreateTempRCI", 0, _potentialLayer.PhysicalObjectCount_Impl, 0, true) :
                    outerProgress.CreateChild("Progress_CreateTempRCI", 0, _potentialLayer.PhysicalObjectCount_Impl, true);

                EventProgressParam epp = _potentialLayer.Project.Backend.CreateProgress(progress);
                epp.FireStart();
                try
                {
                    // Calculate for each actual potential layer object the OBJECT on a routing index that it's sitting on.
                    // (This has nothing to do with Vertice and Edges yet.)
                    for (int unsortedIndex = 0; unsortedIndex < _potentialLayer.PhysicalObjectCount_Impl; unsortedIndex++)
                    {
                        epp.FireStep(unsortedIndex);
                        if (epp.Cancelled) throw new TransactionCancelledException();
                        if (_potentialLayer.IsDeletedOrGrouped_Impl(unsortedIndex)) continue;

                        RoutingIndex.RoadSnap? snap = RoutingIndex.SnapOnRoad(
                            _routingIndices,
                            _potentialLayer.GetGeoObjectCentroid_Unsorted_Impl(unsortedIndex),
                            0.02f);

                        if (snap.HasValue)
                        {
                            // A potential object snaps only within 0.02 (the same 20 m radius used
                            // for locations). Objects farther from any road are left out of every
                            // potential sum.
                            _tempRCI.Insert(new MultiRouterEdgeId(snap.Value.RoutingIndexId, snap.Value.Edge.ExtendedObjectIndex), unsortedIndex);
                        }
                    }
                }
                catch (TransactionCancelledException)
                {
                    ((System.IDisposable)_tempRCI).Dispose();
                    _tempRCI = null;
                    throw;
                }
                finally
                {
                    epp.FireReset();
                }
            }
        }

        /// <summary>
        /// Get a layerKey/objectIndex/edgeIndex combination and translate it into
        /// location data. That means, open the street layer (maintaining a cache of opened
        /// street layers) and return the street layer's centroid coordinates.
        /// </summary>
        /// <param name="streetLayers"></param>
        /// <param name="mrei"></param>
        /// <returns></returns>
        private Point? GetStreetCentroid(Dictionary<PairOf<int>, Layer> streetLayers, MultiRouterEdgeId mrei)
        {
            // The upper 32 bits of ExtendedObjectIndex hold the street layer key, and the lower 32
            // bits hold the object index within that layer. This follows from the shift here and
            // the int cast below.
            PairOf<int> layerKey = new PairOf<int>(mrei.RouterIndex, (int)(mrei.ExtendedObjectIndex >> 32));
            if (!streetLayers.ContainsKey(layerKey))
            {
                // Opened layers are cached per (router, layer key). A null result is cached too,
                // so centroids for that layer are always null.
                streetLayers[layerKey] = _routingIndices[mrei.RouterIndex].Project.GetLayer(Tools.CreateResourceKey(ProjectResourceType.Layer, layerKey[1])) as Layer;
            }
            if (streetLayers[layerKey] != null)
            {
                return streetLayers[layerKey].GetGeoObjectCentroid_Unsorted_Impl((int)mrei.ExtendedObjectIndex);
            }
            return null;
        }

        /// <summary>
        /// Iterate over all IDs of the previously prepared potential layer _potentialLayer
        /// that sit on the network edges referenced by multiRouterEdgeId.
        /// Only those IDs are iterated over for which a pair layerId/objectId exists on that edgeId.
        /// in _rci (that is, a regular RouteCouplingIndex) or in _tempRCI (that is, a RouteCouplingIndex
        /// built on-demand for the current backend operation).
        /// </summary>
        /// <param name="multiRouterEdgeId"></param>
        /// <returns></returns>
        private IEnumerable<int> GetPotentialIdsOn(MultiRouterEdgeId multiRouterEdgeId)
        {
            if (_rci != null)
            {
                // The coupling index binds objects of several layers to the edge (layer key in the
                // high half of the object id), so only objects of the potential layer are returned.
                foreach (ObjectEdgeBinding binding in _rci.GetEdgeBindings(multiRouterEdgeId.ExtendedObjectIndex))
                {
                    if ((int)(binding.ObjectId >> 32) == _rciLayerKey)
                        yield return (int)(binding.ObjectId & 0xFFFFFFFF);
                }
            }
            else // Use _tempRCI
            {
                using (BTreeIterator<MultiRouterEdgeId, int> coveredUnsortedIndices =
                    _tempRCI.FindAll(multiRouterEdgeId))
                {
                    while (coveredUnsortedIndices.FindNext())
                    {
                        yield return coveredUnsortedIndices.Current.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Call CalcRouting **only** on locations that match FocusedUnsortedIndices.
        /// </summary>
        /// <param name="ta"></param>
        /// <param name="outerProgress"></param>
        private void RouteFocusedLocations(Transaction ta, Progress outerProgress)
        {
            // Added and removed what-if sites are routed first. Each focused location is then
            // routed, collecting the competitors (neighbours) it reaches.
            RouteForReallocation(ta, outerProgress);

            Dictionary<int, bool> neighbours = new Dictionary<int, bool>();
            foreach (int unsortedIndex in FocusedUnsortedIndices)
            {
                CalcRouting(unsortedIndex, neighbours, ta, outerProgress);
            }

            // Neighbours that were found get a plain route so their distances exist in
            // _routedDistances. Without them, the shares on shared edges would leave out
            // competitors.
            foreach ( int neighbourIndex in neighbours.Keys)
            {
                CalcRouting(neighbourIndex, null, ta, outerProgress);
            }
        }

        /// <summary>
        /// Call CalcRouting on each location.
        /// </summary>
        /// <param name="ta"></param>
        /// <param name="outerProgress"></param>
        private void RouteAll(Transaction ta, Progress outerProgress)
        {
            // First the real locations, ...
            for (int existingLocationIdx = 0; existingLocationIdx < _locationLayer.PhysicalObjectCount_Impl; existingLocationIdx++)
            {
                if (_locationLayer.IsDeletedOrGrouped_Impl(existingLocationIdx)) continue;

                CalcRouting(existingLocationIdx, null, ta, outerProgress);
            }
            // then the additional locations (_additionalLocations can be null)
            if (_additionalLocations != null)
            {
                for (int whatIfIdx = 0; whatIfIdx < _additionalLocations.Length; whatIfIdx++)
                {
                    CalcRouting(~whatIfIdx, null, ta, outerProgress);
                }
            }
        }

        private void RouteForReallocation(Transaction ta, Progress outerProgress)
        {
            Dictionary<int, bool> neighbours = new Dictionary<int, bool>();
            if (_additionalLocations != null)
            {
                // Additional locations ...
                for (int addLocIdx = 0; addLocIdx < _additionalLocations.Length; addLocIdx++)
                {
                    if (_calculationMethod == SymeLor.GeoMarketing.Shared.Huff.CalculationMethods.HuffIS)
                    {
                        // In HuffIS mode, the competitors reached from each changed site are
                        // collected so their routes can be computed too.
                        CalcRouting(~addLocIdx, neighbours, ta, outerProgress);
                    }
                    else
                    {
                        CalcRouting(~addLocIdx, null, ta, outerProgress);
                    }
                }
            }

            if (_removedLocationIndices != null)
            {
                // ... and locations that are removed
                foreach (int removedLocationIndex in _removedLocationIndices)
                {
                    // _removedLocationIndices holds sorted indices. Routing and _routedDistances
                    // use unsorted ones.
                    int unsortedIndex = _locationLayer.SortedIndexToUnsortedIndex_Impl(removedLocationIndex);
                    if (_calculationMethod == SymeLor.GeoMarketing.Shared.Huff.CalculationMethods.HuffIS)
                    {
                        CalcRouting(unsortedIndex, neighbours, ta, outerProgress);
                    }
                    else
                    {
                        CalcRouting(unsortedIndex, null, ta, outerProgress);
                    }
                }
            }

            // Currently, for each location we also calculate routes for all neighbours.
            // This is pretty much overhead.
            // When we didn't take the distance-approach, we wouldn't need this,
            // because neighbour relationships are always bidirectional.
            Dictionary<int, bool> nextLevelNeighbours = new Dictionary<int, bool>();
            // Neighbours of neighbours are collected too, one more level out. The second level
            // gets plain routes only.
            foreach (int neighbourIndex in neighbours.Keys)
            {
                CalcRouting(neighbourIndex, nextLevelNeighbours, ta, outerProgress);
            }

            foreach (int nextLevelNeighbourIndex in nextLevelNeighbours.Keys)
            {
                CalcRouting(nextLevelNeighbourIndex, null, ta, outerProgress);
            }
        }
        #endregion

        /// <summary>
        /// This calculates the allocation percentages and coverages of the
        /// current (non-whatIf) scenario.
        /// </summary>
        /// <param name="ta"></param>
        /// <param name="outerProgress"></param>
        private void CalculatePotential_Is(Transaction ta, Progress outerProgress)
        {
            // The cached result stays valid until CalcRouting clears _allocationValidForIs for a
            // newly routed existing location.
            if (_allocationValidForIs) // If we have an allocation from last time, we can reuse it
                return;

            _allocationValidForIs = true; // As we're allocating right now.

            // We need _allocations, which contains
            //        layerId+pot.layerId+potObjIndex (mayber _insert key_ should be a struct with a GenerateKey() doing all that), 
            //        share,
            // and _coverages, which contains
            //        locationId,
            //        normalizedDistance,
            //        currentPrice
            // These have to be valid both for IS and WHAT-IF scenarios, both in the non-inf version and in the automatic interpolation
            // variant. This means we have to employ a separate set of B-Trees for each.

            if (_allocationPercentageIs == null)
                _allocationPercentageIs = new CachedBTree<LocationEdgePair, double>(Backend.CacheManager, false);
            else
                _allocationPercentageIs.Clear();

            if (_coverageIs == null)
                _coverageIs = new CachedBTree<MultiRouterEdgeId, double>(Backend.CacheManager, false);
            else
                _coverageIs.Clear();

            // The sentinel edge id never matches a real edge, so the first pair flushes an empty
            // map, which inserts nothing.
            MultiRouterEdgeId lastEdgeId = new MultiRouterEdgeId(int.MinValue, long.MinValue);
            Dictionary<int, double> attractivities = CalcAttractivities();
            Dictionary<int, double> currentAdjustedDistances = new Dictionary<int, double>();
            double sum = 0;
            bool keep = false;

            var progress =
                outerProgress == null ?
                new Progress("Progress_ComputePotential", 0, _routedDistances.Count, 0, true) :
                outerProgress.CreateChild("Progress_ComputePotential", 0, _routedDistances.Count, true);

            EventProgressParam epp = _locationLayer.Project.Backend.CreateProgress(progress);
            epp.FireStart();
            int cnt = 0;
            try
            {
                // This is a CachedBTree iterated over...
                var locationEdgePair = _routedDistances.First();

                // First and Next return a key whose first element is negative once the tree is
                // exhausted, which ends the loop.
                while (locationEdgePair[0] >= 0)
                {
                    epp.FireStep(cnt++);
                    if (epp.Cancelled) throw new TransactionCancelledException();
                    // For each visited (edge,location) pair
                    var edgeLocationPair = _routedDistances.Get(locationEdgePair);

                    // If this is not the last used edge id, convert...
                    if (!edgeLocationPair.Key.EdgeId.Equals(lastEdgeId))
                    {
                        keep = false;
                        // sum is an out parameter and is only complete after the call. It holds
                        // before enumeration starts, because ConvertDistancesToPercentages
                        // computes it eagerly and returns a lazy iterator.
                        foreach (var kvp in ConvertDistancesToPercentages(currentAdjustedDistances, attractivities, out sum))
                        {
                            _allocationPercentageIs.Insert(
                                new LocationEdgePair(kvp.Key, lastEdgeId),
                                kvp.Value);
                            keep = true;
                        }

                        // Coverage is stored only for edges that had at least one location, so
                        // empty groups leave no entry.
                        if (keep)
                        {
                            _coverageIs.Insert(lastEdgeId, sum);
                        }

                        currentAdjustedDistances.Clear();
                        lastEdgeId = edgeLocationPair.Key.EdgeId;
                    }

                    // The current-state scenario ignores additional locations, even though they
                    // were routed into the shared tree.
                    if (edgeLocationPair.Key.LocationId >= 0) // locationId>=0 are regular, locationId<0 additional locations.
                    {
                        // Build the map of considered locations for this edge.
                        currentAdjustedDistances[edgeLocationPair.Key.LocationId] = DistanceFunction(edgeLocationPair.Value);
                    }

                    // Go to the next pair of edge id/actual location
                    locationEdgePair = _routedDistances.Next(locationEdgePair);
                }

                // The last edge group has no following edge to trigger its flush, so it is
                // converted here.
                keep = false;
                foreach (var kvp in ConvertDistancesToPercentages(currentAdjustedDistances, attractivities, out sum))
                {
                    // We don't reset attractivities.
                    _allocationPercentageIs.Insert(
                        new LocationEdgePair(kvp.Key, lastEdgeId),
                        kvp.Value);
                    keep = true;

                }
                if (keep)
                {
                    _coverageIs.Insert(lastEdgeId, sum);
                }
            }
            catch (TransactionCancelledException)
            {
                _allocationValidForIs = false;
                throw;
            }
            finally
            {
                epp.FireReset();
            }
        }

        private void CalculatePotential_WhatIf(Transaction ta, Progress outerProgress)
        {
            if (_allocationValidForWhatIf) // If we have an allocation from last time, we can reuse it
                return;

            // This is reset by CalcRouting whenever a location that counts in the what-if scenario
            // is routed.
            _allocationValidForWhatIf = true; // As we're allocating right now.

            if (_allocationPercentageWhatIf == null)
                _allocationPercentageWhatIf = new CachedBTree<LocationEdgePair, double>(Backend.CacheManager, false);
            else
                _allocationPercentageWhatIf.Clear();

            if (_coverageWhatIf == null)
                _coverageWhatIf = new CachedBTree<MultiRouterEdgeId, double>(Backend.CacheManager, false);
            else
                _coverageWhatIf.Clear();

            MultiRouterEdgeId lastEdgeId = new MultiRouterEdgeId(int.MinValue, long.MinValue);
            
            // These are all locations
            Dictionary<int, double> allLocationAttractivities = CalcAttractivities();
            Dictionary<int, double> currentAdjustedDistances = new Dictionary<int, double>();
            double sum = 0;
            bool keep = false;

            Dictionary<int, bool> removedLocations = new Dictionary<int, bool>();
            if (_removedLocationIndices != null)
            {
                foreach (int removedLocationIndex in _removedLocationIndices)
                {
                    int unsortedIndex = _locationLayer.SortedIndexToUnsortedIndex_Impl(removedLocationIndex);
                    // A sorted index with no unsorted counterpart is skipped.
                    if (unsortedIndex >= 0)
                    {
                        removedLocations[unsortedIndex] = true;
                    }
                }
            }

            var progress = outerProgress == null ?
                new Progress("Progress_ComputePotential", 0, _routedDistances.Count, 0, true) :
                outerProgress.CreateChild("Progress_ComputePotential", 0, _routedDistances.Count, true);

            EventProgressParam epp = _locationLayer.Project.Backend.CreateProgress(progress);
            epp.FireStart();
            int i = 0;
            try
            {
                // This is a CachedBTree iterated over...
                var locationEdgePair = _routedDistances.First();
                while (locationEdgePair[0] >= 0)
                {
                    // For each visited (edge,location) pair
                    KeyValuePair<EdgeLocationPair, float> edgeLocationPair = _routedDistances.Get(locationEdgePair);
                    epp.FireStep(i++);
                    if (epp.Cancelled) throw new TransactionCancelledException();

                    // If this is not the last used edge id, convert...
                    if (!edgeLocationPair.Key.EdgeId.Equals(lastEdgeId))
                    {
                        keep = false;
                        foreach (var kvp in ConvertDistancesToPercentages(currentAdjustedDistances, allLocationAttractivities, out sum))
                        {
                            _allocationPercentageWhatIf.Insert(
                                new LocationEdgePair(kvp.Key, lastEdgeId),
                                kvp.Value);
                            keep = true;
                        }

                        if (keep)
                        {
                            _coverageWhatIf.Insert(lastEdgeId, sum);
                        }

                        currentAdjustedDistances.Clear();
                        lastEdgeId = edgeLocationPair.Key.EdgeId;
                    }

                    // Removed locations drop out of the competition. Additional locations, with
                    // negative ids, take part here.
                    if (!removedLocations.ContainsKey(edgeLocationPair.Key.LocationId))
                    {
                        // Build the map of considered locations for this edge.
                        currentAdjustedDistances[edgeLocationPair.Key.LocationId] = DistanceFunction(edgeLocationPair.Value);
                    }

                    // Go to the next pair of edge id/actual location
                    locationEdgePair = _routedDistances.Next(locationEdgePair);
                }

                keep = false;
                foreach (var kvp in ConvertDistancesToPercentages(currentAdjustedDistances, allLocationAttractivities, out sum))
                {
                    _allocationPercentageWhatIf.Insert(
                        new LocationEdgePair(kvp.Key, lastEdgeId),
                        kvp.Value);
                    keep = true;

                }
                if (keep)
                {
                    _coverageWhatIf.Insert(lastEdgeId, sum);
                }
            }
            catch (TransactionCancelledException)
            {
                _allocationValidForWhatIf = false;
                throw;
            }
            finally
            {
                epp.FireReset();
            }
        }

        /// <summary>
        /// Attractiveness defaults to 100 for every existing location when no column is set. Only
        /// relative values matter in the shares.
        /// </summary>
        private Dictionary<int, double> CalcAttractivities()
        {
            var attractivities = new Dictionary<int,double>();
            
            for (int unsortedIndex = 0; unsortedIndex < _locationLayer.PhysicalObjectCount_Impl; unsortedIndex++)
            {
                if (_locationLayer.IsDeletedOrGrouped_Impl(unsortedIndex)) // Ignore deleted/group members
                    continue;

                if (_locationAttractivityColumn != null)
                    attractivities[unsortedIndex] = _locationAttractivityColumn.GetValueAsDouble(unsortedIndex);
                else
                    attractivities[unsortedIndex] = 100;
            }

            if (_additionalLocations != null)
            {
                for (int additionalLocIndex = 0; additionalLocIndex < _additionalLocations.Length; additionalLocIndex++)
                {
                    // Additional locations use the same complement keys as the routing maps, so
                    // lookups by LocationId match.
                    attractivities[~additionalLocIndex] = _additionalLocations[additionalLocIndex].Attraction;
                }
            }
            return attractivities;
        }

        private IEnumerable<KeyValuePair<int, double>> ConvertDistancesToPercentages(
            Dictionary<int, double> adjustedDistances, 
            Dictionary<int, double> attractivities,
            out double sum)
        {
            sum = 0;
            foreach (var kvp in adjustedDistances)
            {
                // Huff share: each location's weight is its adjusted distance times its
                // attractiveness, divided by the sum over all locations on the edge. For example,
                // weights 0.5×100 and 0.25×200 give 50 and 50, so each share is 0.5.
                sum += kvp.Value*attractivities[kvp.Key];
            }
            // The sum is computed here before the lazy iterator runs, so the caller's out value is
            // ready when the loop starts. If sum is 0, every share becomes NaN or infinity.
            return DistToPercIterator(adjustedDistances, attractivities, sum);
        }

        private IEnumerable<KeyValuePair<int, double>> DistToPercIterator(Dictionary<int, double> adjustedDistances, Dictionary<int, double> attractivities, double sum)
        {
            foreach (var kvp in adjustedDistances)
            {
                yield return new KeyValuePair<int, double>(kvp.Key, (kvp.Value * attractivities[kvp.Key] / sum));
            }
        }

        private void AggregatePotential(Dictionary<int, double[]> result, CachedBTree<LocationEdgePair, double> detailedValues, Progress outerProgress)
        {
            // When an AggregationRun is about to start, call InitPotentialBinding here for the overall property.
            // When that returns, Iterate over locations in _allocationPercentageIs with _coverageIs.
            // that is, get a (locationId, edgeId) pair with current _allocationPercentageIs and _coverageIs at that edge id.
            int valCount = 4 + _allPotentialColumns.Length;
            // result gets locationId keys added if not there yet, dictionary points to array of result values per location.
            InitPotentialBinding(outerProgress);
            var progress =
                outerProgress == null ?
                new Progress("Progress_ComputePotential", 0, detailedValues.Count, 0, true) :
                outerProgress.CreateChild("Progress_ComputePotential", 0, detailedValues.Count, true);

            var epp = _locationLayer.Project.Backend.CreateProgress(progress);
            epp.FireStart();
            int prgIdx = 0;
            try
            {
                detailedValues.ForEach(delegate(LocationEdgePair key, double value)
                {
                    epp.FireStep(prgIdx++);
                    if (epp.Cancelled) throw new TransactionCancelledException();

                    if (!result.ContainsKey(key.LocationId))
                    {
                        // new double[valCount] has all values zero-initialized
                        result[key.LocationId] = new double[valCount];
                    }

                    // Get the intensity of the potential at this locationId/edgeId combo to convert all relative
                    // potential values (TOP5_POT for potential object 1, TOP5_POT for potential object 2, ..., TOP5_OK, TOP5_AK)
                    // to absolute ones.
                    double potentialIntensity = value;
                    // Slot 0 takes the main potential inside the limit, slots 1..3 the band of the
                    // edge's distance (a distance on a band border counts in the lower band).
                    int band = 0;
                    while (band < 2 && GetDistance(key.EdgeId, key.LocationId) > (band + 1) * _maximumDistance / 3) band++;
                    result[key.LocationId][0] += GetMainPotentialOnEdge(key.EdgeId) * potentialIntensity;
                    result[key.LocationId][band + 1] += GetMainPotentialOnEdge(key.EdgeId) * potentialIntensity;

                    if (_polygonStreetCount != null)
                    {
                        // A polygon's values are split evenly over its streets, as in
                        // GetPotentialsOnEdge; each adds its share times the location's share.
                        double[] onEdge = new double[_allPotentialColumns.Length];
                        GetPotentialsOnEdge(key.EdgeId, onEdge);
                        for (int relValIdx = 0; relValIdx < _allPotentialColumns.Length; relValIdx++)
                            result[key.LocationId][relValIdx + 4] += onEdge[relValIdx] * potentialIntensity;
                        return;
                    }
                    
                    // Otherwise: Loop over actual potential layer objects (_locationLayer.UnsortedIndices)
                    // that have key.EdgeId (through _rci or _tempRCI)
                    foreach (int potentialId in GetPotentialIdsOn(key.EdgeId))
                    {
                        for (int relValIdx = 0; relValIdx < _allPotentialColumns.Length; relValIdx++)
                        {
                            result[key.LocationId][relValIdx+4] +=
                                (double)_allPotentialColumns[relValIdx][potentialId] * potentialIntensity;
                        }
                    }
                });
            }
            finally
            {
                epp.FireReset();
            }
        }

        /// <summary>
        /// Fills a column in a project with a value from a dictionary of locations+data.
        /// </summary>
        /// <param name="aggregatedValues">Lookup table from location index to array of values</param>
        /// <param name="targetColumn">Column to store the results in.</param>
        /// <param name="sourceIndex">Column index in the values from the aggregatedValues dict</param>
        /// <param name="invertIndices">If true, turn negative indices in the values dict to +, storing WhatIf locations' values onto the layer.</param>
        private void FillColumn(Dictionary<int, double[]> aggregatedValues, Column targetColumn, int sourceIndex, bool invertIndices)
        {
            foreach (var kvp in aggregatedValues)
            {
                int locationId = kvp.Key;
                // If we have a focused set of indices, we only fill those locations in.
                if (FocusedUnsortedIndices != null && 
                    Array.BinarySearch(FocusedUnsortedIndices, locationId) < 0) continue;

                if (invertIndices)
                {
                    // With inversion, the complement keys of additional locations become 0 and up,
                    // and existing locations become negative and are skipped. For example, ~(-3) =
                    // 2 while ~2 = -3.
                    locationId = ~locationId; 
                }
                if (locationId < 0) continue;  // in WhatIf-Huff, only unsorted indexes >= 0 are stored.

                targetColumn[locationId] = kvp.Value[sourceIndex];
            } 
        }

        /// <summary>
        /// This iterator returns the currently relevant location indices depending
        /// on whether we're serving a regular UI command (FocusedUnsortedIndices) or 
        /// a queued mouse move command (_additionalLocations).
        /// With neither set (all locations), every existing location is returned.
        /// FocusedUnsortedIndices has precedence over _additionalLocations
        /// Note that we yield negative values for AdditionalLocations
        /// </summary>
        /// <param name="useWhatIfScenario"></param>
        /// <returns></returns>
        private IEnumerable<int> GetFocusedIndices(bool useWhatIfScenario)
        {
            if (FocusedUnsortedIndices != null || _additionalLocations == null)
            {
                // on a random click on the map, return all existing valid locations
                for (int unsortedIndex = 0; unsortedIndex < _locationLayer.PhysicalObjectCount_Impl; unsortedIndex++)
                {
                    if (_locationLayer.IsDeletedOrGrouped_Impl(unsortedIndex)) continue;
                    // _removedLocationIndices is searched with BinarySearch, so it must be sorted.
                    // In the what-if scenario it must also be non-null, as must
                    // _additionalLocations below.
                    if (useWhatIfScenario && Array.BinarySearch(_removedLocationIndices, _locationLayer.UnsortedIndexToSortedIndex_Impl(unsortedIndex)) >= 0) continue;
                    yield return unsortedIndex;
                }
                // plus all additional locations
                if (useWhatIfScenario)
                {
                    for (int newAdditionalIdx = 0; newAdditionalIdx < _additionalLocations.Length; newAdditionalIdx++)
                    {
                        yield return ~newAdditionalIdx;
                    }
                }
            }
            else
            {
                // On a drag, only the last additional location
                yield return ~(_additionalLocations.Length - 1);
            }
        }

        /// <summary>
        /// This code creates a color palette for all colors of the location index *times*
        /// the number of zones. One could also opt to only return the zone colors *plus*
        /// use another treatment to color by location (e.g. point pen markers)
        ///
        /// If color-by-location is not needed, just return null.
        /// </summary>
        /// <param name="useWhatIfScenario"></param>
        /// <param name="zones"></param>
        /// <returns></returns>
        private Color[][] CreateHLSColors(bool useWhatIfScenario, double[] zones)
        {
            Color[][] hlsColors = null;
            if (ColorByLocation)
            {
                int hue_valCount = 0;
                // The focused indices are enumerated once just to count them, so the hues can be
                // spread evenly.
                foreach (int locationId in GetFocusedIndices(useWhatIfScenario))
                {
                    hue_valCount++;
                }

                hlsColors = new Color[hue_valCount][];
                int hue_hue;
                int hue_locIndex;
                for (hue_locIndex = 0; hue_locIndex < hlsColors.Length; hue_locIndex++)
                {
                    // Hues are spaced evenly around the circle. For example, 4 locations get 0,
                    // 90, 180 and 270.
                    hue_hue = (int)((360f / hue_valCount) * hue_locIndex);
                    hlsColors[hue_locIndex] = new Color[zones.Length];
                    for (int zone = 0; zone < zones.Length; zone++)
                    {
                        // Luminance rises with zone index from 15 toward 100. For example, 5 zones
                        // give 15, 32, 49, 66 and 83, so inner zones are darker.
                        int hue_lum = 15 + (int)(85f / zones.Length * zone);
                        hlsColors[hue_locIndex][zone] =
                            Tools.HLSToRGB(hue_hue, hue_lum, 100, 255);
                    }
                }
            }
            return hlsColors;
        }

        /// <summary>
        /// This method colors a zone in a layer with a non-standard pen.
        /// </summary>
        /// <param name="layer"></param>
        /// <param name="hlsColors"></param>
        /// <param name="zone"></param>
        /// <param name="sortedIndex"></param>
        private void ColorZones(Layer layer, Color[] hlsColors, int zone, int sortedIndex)
        {
            PenDescription descriptor = PenDescription.CreateDefault();
            if (hlsColors != null)
            {
                // hlsColors here is the row for one location, indexed by zone. Without it, the
                // shared _colors palette is used per zone.
                descriptor.Parts[0].Foreground = hlsColors[zone];
            }
            else
            {
                descriptor.Parts[0].Foreground = _colors[zone];
            }
            descriptor.Fixation = SizeFixationType.Layout;
            // A fixed 3 mm marker size in sheet units keeps the pen the same size at every map
            // scale.
            descriptor.Size = (float)UnitConverter.MmToLayoutUnits(3);

            layer.DefaultRenderer.SetParameter("PEN",
            new object[] {
                sortedIndex,
                descriptor
            });
        }

        #endregion
    }
}
