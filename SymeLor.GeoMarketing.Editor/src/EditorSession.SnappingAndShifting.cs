/*
 * Finds snap paths along polygon and polyline rings, reports a vertex's neighbours, and moves
 * vertices of the work layer. GetSnappedPaths gathers the candidate layers and turns the pixel
 * snap square around the cursor into a geographic box. It loads the objects in that box,
 * optionally marks segment endpoints with FindSegmentEndpoints, and calls AddPaths for each ring
 * that holds the start point; AddPaths picks one snap vertex and builds a forward and a backward
 * path, dropping duplicates with ListContainsPath and completing each with FillPathFields. The
 * results are then sorted with ComparePathDists. Every public method wraps its work in a
 * transaction with a read or write lock, rolls back and rethrows on failure, and calls
 * CommitTransaction in finally; the shifting methods also move entries in the per-layer
 * _selectedVertices set so the selection follows the moved coordinates.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using SymeLor.GeoMarketing.Backend;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Interfaces.Editor;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Editor
{
    public partial class EditorSession : IEditorSession, IDisposable
    {
        /// <summary>
        /// Returns an array of all paths of the object under the cursor to the snap-vertex ordered by
        /// distance from the end of the paths to the cursor.
        /// </summary>
        /// <param name="geoStartPoint">
        /// The geographical coordinates of the start point.
        /// </param>
        /// <param name="pixelEndPosition">
        /// The pixel coordinates of the end position (cursor).
        /// </param>
        /// <param name="ldc">
        /// The layout display context needed to convert pixel coordinates into geographical ones.
        /// </param>
        /// <param name="maxPixelSnapDistance">
        /// The maximal snap distance between the end position (cursor) and the end of each path.
        /// </param>
        /// <param name="preferSegmentEndpoints">
        /// Choose the endpoints of segments (unclosed lines) as end position before the generic endpoints.
        /// </param>
        /// <param name="ignoreLayerKey">
        /// The key of the layer to ignore (usually the layer to edit).
        /// </param>
        /// <param name="ignoreObjectIndex">
        /// The geo-object index to ignore (usually the object in which the start point lies).
        /// </param>
        /// <returns>
        /// An array of each possible path that ends right of the endposition (cursor) ordered by distance.
        /// </returns>
        public SnapPathDescription[] GetSnappedPaths(Point geoStartPoint, Point pixelEndPosition, LayoutDisplayContext ldc, bool onlyOnWorkLayer, bool onlySelectedObjects, int maxPixelSnapDistance, bool preferSegmentEndpoints, string ignoreLayerKey, int ignoreObjectIndex)
        {
            // The Transaction is for the multi-threading access of this method,
            // a lock on _virtualLayout.Map.Layers
            _virtualLayout.StartAndGetTransaction();

            try
            {
                // The read lock is taken only after the layout transaction has been started, so
                // the layer list and the geometry read below stay consistent for the rest of the
                // call.
                _virtualLayout.ReadLock();

                // Only polygon and polyline layers are collected, because only their rings have
                // vertices a path can run along. The work layer, if eligible, is added first.
                List<MapLayer> layersOfInterest = new List<MapLayer>();

                // The work layer becomes null here when it is not a MapLayer, and then only snap
                // layers can contribute.
                MapLayer mlWork = _editorMap.WorkLayer as MapLayer;

                if (mlWork != null)
                {
                    // With onlyOnWorkLayer set, the work layer is used even when it is not
                    // registered in _snapLayers; otherwise it counts only when it is itself a snap
                    // layer.
                    if (onlyOnWorkLayer || _snapLayers.ContainsKey(mlWork.Key))
                    {
                        if ((mlWork.Layer.Type == LayerType.Polygons) || (mlWork.Layer.Type == LayerType.Polylines))
                        {
                            layersOfInterest.Add(mlWork);
                        }
                    };
                }

                if (!onlyOnWorkLayer)
                {
                    foreach (IMapLayer lIntf in SnapLayers)
                    {
                        // Each SnapLayers entry is cast directly, so an entry that is not a
                        // MapLayer throws InvalidCastException.
                        MapLayer layer = (MapLayer) lIntf;
                        // The work layer was already handled above, and skipping it here keeps it
                        // from being added twice.
                        if (layer == mlWork)
                            continue;

                        if ((layer.Layer.Type == LayerType.Polygons) || (layer.Layer.Type == LayerType.Polylines))
                        {
                            layersOfInterest.Add(layer);
                        }
                    }
                }

                // Collects the paths from every layer, object and ring; AddPaths appends to it and
                // uses it to drop duplicate coordinate sequences.
                List<SnapPathDescription> paths = new List<SnapPathDescription>();

                // for optimization only objects in the clipped endpixelcoordinate
                // plus some pixels buffer are considered
                RECTANGLE snapRect = new RECTANGLE(
                    pixelEndPosition.X - maxPixelSnapDistance, pixelEndPosition.Y - maxPixelSnapDistance,
                    pixelEndPosition.X + maxPixelSnapDistance, pixelEndPosition.Y + maxPixelSnapDistance);

                // The geographic box is derived by sending the pixel snap square back through the
                // same chain used for drawing: clip-box pixels to layout, the inverse
                // transformation, then unprojection. For example, a cursor at (100,50) with a snap
                // distance of 8 gives the pixel square (92,42)-(108,58).
                IProjection proj = _editorMap.Projection;
                Transformation tf = _editorMap.Transformation;
                BoundingBox geoBbox = proj.Unproject(tf.ApplyBackward(new RectF(ldc.FromClipBoxPixelToLayout(snapRect)), true));
                geoBbox.EnsureMinSize(5); // the BBox may neither be empty (size = 0) nor 'flat' (width or height 0) to be retrieved from the layer

                // The cursor is converted the same way. This geographic end point is passed on to
                // FillPathFields, where it is the target for each path's geographic distance.
                Point geoEndPoint = proj.Unproject(tf.ApplyBackward(ldc.FromClipBoxPixelToLayout(new PointF(pixelEndPosition.X, pixelEndPosition.Y))));

                foreach (MapLayer ml in layersOfInterest)
                {
                    Layer layer = (Layer)ml.Layer;

                    // userView is fetched only when onlySelectedObjects is set, and it is read
                    // only under that same flag in the filter below.
                    UserLayerView userView = null;
                    if (onlySelectedObjects)
                    {
                        userView = (UserLayerView)layer.CurrentUserView;
                    }

                    // All coordinates in the box are loaded before any path is built, so
                    // FindSegmentEndpoints sees every object nearby. Keys that map to the same
                    // unsorted index overwrite one entry.
                    Dictionary<int, Point[][]> unsortedCoords = new Dictionary<int, Point[][]>();

                    // The spatial query returns keys, not indices; each key is turned into an
                    // unsorted object index before the object is fetched.
                    int[] unsortedKeys = layer.GetOverlappingKeys_Impl(geoBbox);
                    foreach (int key in unsortedKeys)
                    {
                        int unsortedIndex = layer.GetUnsortedObjectIndex(key);
                        IGeoObject go = layer.GetGeoObject_Unsorted_Impl(unsortedIndex);
                        Point[][] coords = go.GetCoords();
                        unsortedCoords[unsortedIndex] = coords;
                    }

                    // This stays null when endpoints are not preferred. AddPaths reads it only
                    // when preferSegmentEndpoints is true, because the && in its check stops
                    // before the lookup.
                    Dictionary<Point, bool> segmentEndpoints = null;
                    if (preferSegmentEndpoints)
                    {
                        // for hint purposes we mark every segment-endpoint
                        segmentEndpoints = FindSegmentEndpoints(layer.Type, unsortedCoords);
                    }

                    foreach (KeyValuePair<int, Point[][]> idxCrd in unsortedCoords)
                    {
                        int unsortedIndex = idxCrd.Key;

                        // The selection and visibility filters run after endpoint detection, so
                        // hidden or unselected objects still decide which points count as segment
                        // endpoints.
                        if (onlySelectedObjects && !userView.IsSelected_Unsorted(unsortedIndex))
                            continue;
                        if (!ml.IsObjectVisible_Impl(unsortedIndex))
                            continue;

                        Point[][] coords = idxCrd.Value;

                        for (int i = 0; i < coords.Length; i++)
                        {
                            for (int j = 0; j < coords[i].Length; j++)
                            {
                                Point v = coords[i][j];
                                // The start point is matched by exact coordinate equality, with no
                                // tolerance, so it must be a vertex taken from the geometry
                                // itself.
                                if (v.X == geoStartPoint.X && v.Y == geoStartPoint.Y)
                                {
                                    // if you don't ignore and if you failed the equality-test you have to break because there are 2 nearly equal objects
                                    if (string.IsNullOrEmpty(ignoreLayerKey) || ignoreObjectIndex < 0 ||
                                        !ml.Layer.Key.Equals(ignoreLayerKey) ||
                                        ignoreObjectIndex != layer.UnsortedIndexToSortedIndex_Impl(unsortedIndex))
                                    {
                                        // A path is built only when the object is not the one to
                                        // ignore. The object is skipped only when the ignore key
                                        // is non-empty, the ignore index is non-negative, the
                                        // layer key matches and the sorted index matches.
                                        AddPaths(paths, coords[i], segmentEndpoints, proj, tf, ldc, geoBbox, geoEndPoint, pixelEndPosition,
                                                 ml, unsortedIndex, i, j, maxPixelSnapDistance, preferSegmentEndpoints);
                                        // The break ends only the vertex loop, so each ring
                                        // contributes paths from its first vertex that matches the
                                        // start point, while the other rings of the object are
                                        // still searched.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                // finally order the paths by their endpoint-distance
                paths.Sort(ComparePathDists);

                // The sort is ascending, so the nearest snap target comes first; paths with equal
                // pixel distance are ordered by their length.
                return paths.ToArray();
            }
            catch
            {
                // On an exception the layout transaction is rolled back before the exception is
                // rethrown.
                _virtualLayout.RollbackTransaction();
                throw;
            }
            finally
            {
                // CommitTransaction runs on every exit, including after a rollback and on the
                // normal return.
                _virtualLayout.CommitTransaction();
            }
        }

        /// <summary>
        /// Marks points that cannot lie in the middle of a simple chain. For polylines, the first
        /// and last vertex of each ring are marked. For both types, a point is also marked once it
        /// has more than two distinct adjacent points across all rings. obviousToConnect holds up
        /// to two neighbours per point, and a pair whose two members are equal means only one
        /// neighbour has been seen. For example, point P meets A and gets the pair (A,A), then
        /// meets B and gets (A,B); a third point C marks P as an endpoint, while seeing A or B
        /// again changes nothing.
        /// </summary>
        private Dictionary<Point, bool> FindSegmentEndpoints(LayerType type, Dictionary<int, Point[][]> objects)
        {
            
            // Used as a set of marked points; the bool values are always true.
            Dictionary<Point, bool> endpoints = new Dictionary<Point, bool>();

            // Holds only points that are not yet marked; a point is removed from it at the moment
            // it is marked.
            Dictionary<Point, PairOf<Point>> obviousToConnect = new Dictionary<Point, PairOf<Point>>();

            foreach (Point[][] coords in objects.Values)
            {
                foreach (Point[] ring in coords)
                {
                    int startIndex;
                    Point lastP;
                    
                    // For polylines, the walk starts at the second vertex with the first as
                    // predecessor, so only the edges that really exist are counted. Indexing
                    // ring[0] needs each ring to be non-empty.
                    if (type == LayerType.Polylines)
                    {
                        endpoints[ring[0]] = true;
                        endpoints[ring[ring.Length - 1]] = true;
                        startIndex = 1;
                        lastP = ring[0];
                    }
                    else
                    {
                        // For polygons, the walk starts at index 0 with the last vertex as
                        // predecessor, so the closing edge from the last vertex back to the first
                        // is counted too.
                        startIndex = 0;
                        lastP = ring[ring.Length - 1];
                    }

                    for (int i = startIndex; i < ring.Length; i++)
                    {
                        Point thisP = ring[i];

                        // <EndpointCandidateProcessing>
                        if (!endpoints.ContainsKey(lastP))
                        {
                            if (obviousToConnect.ContainsKey(lastP))
                            {
                                PairOf<Point> opponents = obviousToConnect[lastP];
                                if (!opponents[0].Equals(thisP))
                                {
                                    if (!opponents[1].Equals(thisP))
                                    {
                                        // Equal members mean only one neighbour is known, so the
                                        // new point fills the second slot. The updated pair is
                                        // written back to the dictionary.
                                        if (opponents[0].Equals(opponents[1]))
                                        {
                                            opponents[1] = thisP;
                                            obviousToConnect[lastP] = opponents;
                                        }
                                        else
                                        {
                                            // Both slots already hold different points and thisP
                                            // is a third one, so lastP is a junction of three or
                                            // more edges.
                                            endpoints[lastP] = true;
                                            obviousToConnect.Remove(lastP);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // The first neighbour seen is stored in both slots, which marks
                                // the pair as having one neighbour.
                                obviousToConnect[lastP] = new PairOf<Point>(thisP, thisP);
                            }
                        }

                        // now do the same for this point pendant to the lastp-processing 

                        if (!endpoints.ContainsKey(thisP))
                        {
                            if (obviousToConnect.ContainsKey(thisP))
                            {
                                PairOf<Point> opponents = obviousToConnect[thisP];
                                if (!opponents[0].Equals(lastP))
                                {
                                    if (!opponents[1].Equals(lastP))
                                    {
                                        if (opponents[0].Equals(opponents[1]))
                                        {
                                            opponents[1] = lastP;
                                            obviousToConnect[thisP] = opponents;
                                        }
                                        else
                                        {
                                            endpoints[thisP] = true;
                                            obviousToConnect.Remove(thisP);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                obviousToConnect[thisP] = new PairOf<Point>(lastP, lastP);
                            }
                        }
                        // </EndpointCandidateProcessing>

                        lastP = thisP;
                    }
                }
            }

            // Polyline ends and junction points are both in the returned set; AddPaths only checks
            // whether a point is in it.
            return endpoints;
        }

        /// <summary>
        /// Orders paths by the pixel distance of their snap vertex first, then by path length. The
        /// forward and backward paths from one AddPaths call share one pixel distance, so this
        /// places the shorter way round first.
        /// </summary>
        private int ComparePathDists(SnapPathDescription a, SnapPathDescription b)
        {
            // The inequality test lets the path length decide exactly when the two pixel distances
            // are equal.
            if (a.EndPoint.PixelDistance != b.EndPoint.PixelDistance)
            {
                return a.EndPoint.PixelDistance.CompareTo(b.EndPoint.PixelDistance);
            }
            else
            {
                return a.PathLength.CompareTo(b.PathLength);
            }
        }

        /// <summary>
        /// Picks one snap vertex in the ring, other than the start vertex vIdx, that lies in the
        /// box and within maxPixelSnapDistance pixels of the cursor and has the lowest penalised
        /// distance. It then adds the forward path from vIdx to that vertex and the backward path,
        /// wrapping around the ring for polygons. Nothing is added when no vertex qualifies.
        /// </summary>
        private void AddPaths(List<SnapPathDescription> result, Point[] ring,
            Dictionary<Point, bool> segmentEndpoints, IProjection proj, Transformation tf, LayoutDisplayContext ldc, BoundingBox bbox, Point geoCenter, Point pixelEndPosition,
            MapLayer ml, int unsortedIndex, int partIdx, int vIdx, int maxPixelSnapDistance, bool preferSegmentEndpoints)
        {
            // find the next nearest vertex-position in the clickpixel-region other than the start vertex...
            int snapIndex = -1;

            // Starting at infinity lets the first vertex in range win, and later ones must beat it
            // by a strictly smaller value.
            double bestSegmentPenalized = double.PositiveInfinity;
            // Keeps the real, unpenalised pixel distance of the chosen vertex, which is reported
            // as PixelDistance and used for sorting.
            double shortestSegment = double.PositiveInfinity;
            // Receives the pixel position of the chosen vertex.
            Point bestPixelCoords = new Point();
            // Records whether the chosen vertex won as a segment endpoint.
            bool bestIsSegmentEndpoint = false;

            // Only the ring given by partIdx is searched, so the snap target always lies on the
            // same ring as the start vertex.
            for (int i = 0; i < ring.Length; i++)
            {
                // The start vertex itself is never a snap target, since a path to it would be
                // empty.
                if (i == vIdx)
                    continue;

                // temporary optimization...
                if (!bbox.Contains(ring[i]))
                    continue;

                // Each candidate is converted to clip-box pixels through the same projection and
                // transformation chain, so the distance is measured in screen pixels.
                Point p = ldc.FromLayoutToClipBoxPixel(tf.ApplyForward(proj.Project(ring[i])));

                // A vertex outside the snap radius is dropped even if it lies inside the coarse
                // geographic box.
                double pdist = PointDist(p, pixelEndPosition);
                if (pdist > maxPixelSnapDistance)
                    continue;

                double penalized = pdist; // pdist is in pixels!
                // Subtracting twice the snap distance puts every segment endpoint in range below
                // every ordinary vertex. For example, with a distance of 10, an endpoint 9 px away
                // scores -11 and beats an ordinary vertex 1 px away, which scores 1.
                bool opt = preferSegmentEndpoints && segmentEndpoints.ContainsKey(ring[i]);
                if (opt)
                    penalized -= 2 * maxPixelSnapDistance;

                // The strict comparison keeps the lowest index when two candidates have the same
                // score.
                if (penalized < bestSegmentPenalized)
                {
                    bestSegmentPenalized = penalized;
                    shortestSegment = pdist;
                    // snapIndex is set only here, so it stays -1 when no candidate passed the
                    // filters.
                    snapIndex = i;
                    bestPixelCoords = p;
                    bestIsSegmentEndpoint = opt;
                }
            }

            // No vertex in range, so the ring adds no path.
            if (snapIndex < 0)
                return;

            // first path in the polyline/polygon up forward
            SnapPathDescription pathDesc1 = new SnapPathDescription();

            // Number of vertices from the start to the snap vertex, both included. For a ring of
            // 10 with vIdx 2 and snapIndex 6, this is 5 and copies ring[2..6]. With snapIndex 1 it
            // is 0, so a polyline gets no forward path and a polygon wraps around.
            int endPoint1Length = snapIndex - vIdx + 1;
            if ((endPoint1Length > 0) || (ml.Layer.Type == LayerType.Polygons))
            {
                // For a polygon with vIdx 2, snapIndex 1 and 10 vertices, the length becomes 10:
                // ring[2..9] gives 8 points, then ring[0..1] gives 2 more.
                if (endPoint1Length > 0)
                {
                    pathDesc1.Path = new Point[endPoint1Length];
                    Array.Copy(ring, vIdx, pathDesc1.Path, 0, endPoint1Length);
                }
                else
                {
                    // polygons only!
                    endPoint1Length += ring.Length;
                    pathDesc1.Path = new Point[endPoint1Length];
                    Array.Copy(ring, vIdx, pathDesc1.Path, 0, ring.Length - vIdx);
                    Array.Copy(ring, 0, pathDesc1.Path, ring.Length - vIdx, snapIndex + 1);
                }

                // Duplicates are checked against every path gathered so far, across all layers and
                // objects, so a boundary shared by neighbouring objects is reported once.
                if (!ListContainsPath(result, pathDesc1.Path))
                {
                      // Both paths of this ring get the same snap vertex, pixel distance and
                      // endpoint flag.
                      FillPathFields(ref pathDesc1, ml, unsortedIndex, partIdx,
                        snapIndex, shortestSegment, geoCenter,
                        bestPixelCoords, bestIsSegmentEndpoint);
                    result.Add(pathDesc1);
                }
            }

            // and the second one down backwards
            SnapPathDescription pathDesc2 = new SnapPathDescription();

            // Number of vertices from the snap vertex up to the start. With vIdx 2, snapIndex 6
            // and 10 vertices, this is -3; for a polygon it becomes 7, copying ring[6..9] and then
            // ring[0..2].
            int endPoint2Length = vIdx - snapIndex + 1;
            if ((endPoint2Length > 0) || (ml.Layer.Type == LayerType.Polygons))
            {
                // When the snap vertex comes before the start, the slice runs directly from
                // snapIndex to vIdx. For example, snapIndex 2 and vIdx 6 copy ring[2..6].
                if (endPoint2Length > 0)
                {
                    pathDesc2.Path = new Point[endPoint2Length];
                    Array.Copy(ring, snapIndex, pathDesc2.Path, 0, endPoint2Length);
                }
                else
                {
                    // polygons only!
                    endPoint2Length += ring.Length;
                    pathDesc2.Path = new Point[endPoint2Length];
                    Array.Copy(ring, snapIndex, pathDesc2.Path, 0, ring.Length - snapIndex);
                    Array.Copy(ring, 0, pathDesc2.Path, ring.Length - snapIndex, vIdx + 1);
                }
                // Reversing makes the backward path start at the start vertex and end at the snap
                // vertex, like the forward path. FillPathFields relies on this because it takes
                // the last element as the end point.
                Array.Reverse(pathDesc2.Path);

                // The check compares elements in order, so a sequence and its reverse are not
                // treated as duplicates.
                if (!ListContainsPath(result, pathDesc2.Path))
                {
                    FillPathFields(ref pathDesc2, ml, unsortedIndex, partIdx,
                        snapIndex, shortestSegment, geoCenter,
                        bestPixelCoords, bestIsSegmentEndpoint);
                    result.Add(pathDesc2);
                }
            }
        }

        /// <summary>
        /// Scans every stored path and compares lengths first, then coordinates element by element
        /// by exact X and Y equality. The first full match returns true.
        /// </summary>
        private bool ListContainsPath(List<SnapPathDescription> snapList, Point[] path)
        {
            foreach (SnapPathDescription snapPath in snapList)
            {
                if (snapPath.Path.Length == path.Length)
                {
                    bool equal = true;
                    for (int i = 0; i < path.Length; i++)
                    {
                        if (snapPath.Path[i].X != path[i].X ||
                            snapPath.Path[i].Y != path[i].Y)
                        {
                            equal = false;
                            break;
                        }
                    }
                    if (equal)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Completes a path once its Path array is set. The end point is always Path's last
        /// element, which is the snap vertex ring[vertexIdx]. snapPath is passed by ref so the
        /// assignments reach the caller's variable before it is added to the result list.
        /// </summary>
        private void FillPathFields(ref SnapPathDescription snapPath, MapLayer ml, int unsortedIndex, int partIdx, int vertexIdx,
            double pixelDist, Point geoTarget, Point pixelEnd, bool endpointIsSegmentEndpoint)
        {
            // complete snapPath
            snapPath.PathLength = GeometryTools.TotalLength(snapPath.Path, false);
            // Geographic distance from the path's end to the cursor's geographic position.
            snapPath.EndPoint.GeoDistance = GeometryTools.GeoDistance(snapPath.Path[snapPath.Path.Length - 1], geoTarget);
            snapPath.EndPoint.Layer = ml.Layer;
            // Callers work with sorted indices, so the unsorted index used during the search is
            // converted here.
            snapPath.EndPoint.ObjectIndex = ((Layer)ml.Layer).UnsortedIndexToSortedIndex_Impl(unsortedIndex);
            snapPath.EndPoint.PartIndex = partIdx;
            snapPath.EndPoint.PixelCoordinates = pixelEnd;
            snapPath.EndPoint.PixelDistance = pixelDist;
            // The same vertex as PointIndex in the ring, given as coordinates.
            snapPath.EndPoint.PointCoordinates = snapPath.Path[snapPath.Path.Length - 1];
            snapPath.EndPoint.PointIndex = vertexIdx;
            snapPath.EndPoint.IsSegmentEndpoint = endpointIsSegmentEndpoint;
        }

        /// <summary>
        /// Returns an array of all neighbours of equal geo-coordinates of the given geo-point.
        /// </summary>
        /// <param name="geoPoint">
        /// The geosite coordinates.
        /// </param>
        /// <returns>
        /// An array of all neighbours of all selected objects from the worklayer.
        /// </returns>
        public Point[] GetNeighbors(Point geoPoint)
        {
            // The read is wrapped in a layout transaction, following the same pattern as
            // GetSnappedPaths.
            _virtualLayout.StartAndGetTransaction();

            try
            {
                _virtualLayout.ReadLock();
                
                MapLayer mlWork = _editorMap.WorkLayer as MapLayer;
                // With no MapLayer work layer there is nothing to search, so an empty array is
                // returned.
                if (mlWork == null)
                    return new Point[0];

                Layer layer = (Layer) mlWork.Layer;

                // Only line and polygon geometry have ordered vertices with neighbours.
                if ((layer.Type != LayerType.Polylines) && (layer.Type != LayerType.Polygons))
                    return new Point[0];

                // The query uses a box made from the single point, so only objects whose extent
                // covers it are examined.
                BoundingBox geoBbox = new BoundingBox(geoPoint);

                int[] unsortedKeys = layer.GetOverlappingKeys_Impl(geoBbox);

                // Used as a set, so a neighbour shared by several objects or rings appears once in
                // the result.
                Dictionary<Point, bool> neighbors = new Dictionary<Point, bool>();

                UserLayerView userView = layer.CurrentUserView as UserLayerView;

                foreach (int key in unsortedKeys)
                {
                    int unsortedIndex = layer.GetUnsortedObjectIndex(key);

                    // Only visible, selected objects of the work layer contribute neighbours.
                    if (!mlWork.IsObjectVisible_Impl(unsortedIndex) || !userView.IsSelected_Unsorted(unsortedIndex))
                    {
                        continue;
                    }

                    IGeoObject go = layer.GetGeoObject_Unsorted_Impl(unsortedIndex);
                    Point[][] coords = go.GetCoords();

                    for (int i = 0; i < coords.Length; i++)
                    {
                        for (int j = 0; j < coords[i].Length; j++)
                        {
                            Point v = coords[i][j];
                            if (v.X == geoPoint.X && v.Y == geoPoint.Y)
                            {
                                // For polygons, the first vertex's predecessor is the last one
                                // because the ring closes; a polyline's first vertex has only a
                                // successor. For example, a polygon ring [A,B,C] gives A the
                                // neighbours C and B, while a polyline [A,B,C] gives A only B.
                                if (j == 0)
                                {
                                    if (layer.Type == LayerType.Polygons)
                                    {
                                        neighbors[coords[i][coords[i].Length - 1]] = true;
                                    }
                                }
                                else
                                {
                                    neighbors[coords[i][j - 1]] = true;
                                }
                                // Likewise, the last vertex of a polygon wraps to the first, while
                                // the last vertex of a polyline has no successor.
                                if (j == coords[i].Length - 1)
                                {
                                    if (layer.Type == LayerType.Polygons)
                                    {
                                        neighbors[coords[i][0]] = true;
                                    }
                                }
                                else
                                {
                                    neighbors[coords[i][j + 1]] = true;
                                }
                            }
                        }
                    }
                }

                // The result follows the dictionary's key order, which is not a geometric order.
                Point[] result = new Point[neighbors.Count];
                neighbors.Keys.CopyTo(result, 0);

                return result;
            }
            catch
            {
                _virtualLayout.RollbackTransaction();
                throw;
            }
            finally
            {
                _virtualLayout.CommitTransaction();
            }
        }

        /// <summary>
        /// Returns the number of distinct neighbours of the given geo-point in the given layer.
        ///
        /// Warning: This method isn't as secure as GetNeighbours for the
        /// edit-geometry after deleting or setting vertices!
        /// </summary>
        /// <param name="geoPoint">
        /// The geosite coordinates.
        /// </param>
        /// <returns>
        /// The number of distinct neighbours.
        /// </returns>
        public int GetNeighborCount(Point geoPoint, Layer l)
        {
            // Unlike GetNeighbors, this uses the transaction of the given layer, not the layout's.
            l.StartAndGetTransaction();

            try
            {
                l.ReadLock();

                BoundingBox geoBbox = new BoundingBox(geoPoint);

                // Every object whose extent covers the point is examined, with no visibility or
                // selection filter.
                int[] unsortedKeys = l.GetOverlappingKeys_Impl(geoBbox);

                Dictionary<Point, bool> neighbors = new Dictionary<Point, bool>();

               // Ring ends always wrap here whatever the layer type. For a polyline [A,B,C], the
               // point A counts both C and B, giving 2.
               foreach (int key in unsortedKeys)
                {
                    int unsortedIndex = l.GetUnsortedObjectIndex(key);

                    IGeoObject go = l.GetGeoObject_Unsorted_Impl(unsortedIndex);
                    Point[][] coords = go.GetCoords();

                    for (int i = 0; i < coords.Length; i++)
                    {
                        for (int j = 0; j < coords[i].Length; j++)
                        {
                            Point v = coords[i][j];
                            if (v.X == geoPoint.X && v.Y == geoPoint.Y)
                            {
                                // The wrap at j == 0 takes the ring's last vertex as predecessor
                                // for every layer type.
                                if (j == 0)
                                {
                                    neighbors[coords[i][coords[i].Length - 1]] = true;
                                }
                                else
                                {
                                    neighbors[coords[i][j - 1]] = true;
                                }
                                if (j == coords[i].Length - 1)
                                {
                                    neighbors[coords[i][0]] = true;
                                }
                                else
                                {
                                    neighbors[coords[i][j + 1]] = true;
                                }
                            }
                        }
                    }
                }

                // Neighbours that occur several times are counted once, since they are stored as
                // dictionary keys.
                return neighbors.Count;
            }
            catch
            {
                l.RollbackTransaction();
                throw;
            }
            finally
            {
                l.CommitTransaction();
            }
        }

        /// <summary>
        /// Shifts the selected vertices given an array of sections aka path to shift
        /// and a chosenSection that indicates the section that is dragged and the rest are the trailing sections.
        /// The rest of the sections are mirrored.
        /// </summary>
        /// <param name="pixelVector">The pixel offset vector</param>
        /// <param name="ldc">The layout-display-context needed to transform into/from pixelspace to geospace</param>
        /// <param name="sections">A section list: an array of path which will soon shift</param>
        /// <param name="chosenSection">The dragged section index</param>
        public void ShiftSelectedVertices(Vector pixelVector, LayoutDisplayContext ldc, List<Point[]> sections, int chosenSection)
        {
            // Nothing happens when there is no MapLayer work layer.
            MapLayer mlWork = _editorMap.WorkLayer as MapLayer;
            if (mlWork == null)
                return;

            Layer workLayer = (Layer) mlWork.Layer;

            // The exception carries a message key and is thrown before any transaction is opened.
            if (workLayer.MemberLayer != null)
                throw new InvalidOperationException("Err_CantEditOwnerLayer");
                // Dont shift - only the owner Layer has a Layout certified vector space!
                // Don't want to break the feature or beeline of a parent!

            if (!_selectedVertices.ContainsKey(workLayer.Key))
                return; // Dont' shift - nothing selected

            // The named transaction and the write lock cover all object updates, so the shift is
            // applied or rolled back as one step.
            workLayer.StartAndGetTransaction("TA_Editor_ShiftVertices");

            try
            {
                workLayer.WriteLock();

                UserLayerView workView = (UserLayerView) workLayer.CurrentUserView;

                // These values are used directly as unsorted indices when fetching objects below.
                int[] selectedObjectsUnsorted = workView.SelectedUnsortedIndices;

                // for optimization: One mouse shift affects mostly only 2 ongoing segments of one polygon.
                // We'll build up the tables ongoing.

                // original point -> shifted point
                Dictionary<Point, Point> shiftLookup = new Dictionary<Point, Point>();
                // selected vertices
                Dictionary<Point, bool> selectedVertices = _selectedVertices[workLayer.Key];

                // matching vertices of which sections
                Dictionary<Point, List<PairOf<int> >> mirrorLookup = new Dictionary<Point, List<PairOf<int> >>();

                Transformation tf = _editorMap.Transformation;
                IProjection proj = _editorMap.Projection;

                // mirrorLookup maps a coordinate to every (section, index) position where it
                // occurs. Every vertex of the dragged section is registered, but only the first
                // and last vertex of each trailing section. Later, moving a vertex rewrites all of
                // its registered positions.
                for (int i = 0; i < sections.Count; i++)
                {
                    if (i == chosenSection)
                    {
// dragged section
                        for (int j = 0; j < sections[i].Length; j++)
                        {
                            // A coordinate that occurs several times, in this section or another,
                            // collects all its positions in one list.
                            if (mirrorLookup.ContainsKey(sections[i][j]))
                            {
                                mirrorLookup[sections[i][j]].Add(new PairOf<int>(i, j));
                            }
                            else
                            {
                                List<PairOf<int>> idxList = new List<PairOf<int>>();
                                idxList.Add(new PairOf<int>(i, j));
                                mirrorLookup.Add(sections[i][j], idxList);
                            }
                        }
                    }
                    else
                    {
// trailing sections, we are only interested in the end segment points
                        if (mirrorLookup.ContainsKey(sections[i][0]))
                        {
                            mirrorLookup[sections[i][0]].Add(new PairOf<int>(i, 0));
                        }
                        else
                        {
                            List<PairOf<int>> idxList = new List<PairOf<int>>();
                            idxList.Add(new PairOf<int>(i, 0));
                            mirrorLookup.Add(sections[i][0], idxList);
                        }
                        // For a section of one point, first and last are the same index, so it is
                        // registered twice.
                        if (mirrorLookup.ContainsKey(sections[i][sections[i].Length - 1]))
                        {
                            mirrorLookup[sections[i][sections[i].Length - 1]].Add(new PairOf<int>(i, sections[i].Length - 1));
                        }
                        else
                        {
                            List<PairOf<int>> idxList = new List<PairOf<int>>();
                            idxList.Add(new PairOf<int>(i, sections[i].Length - 1));
                            mirrorLookup.Add(sections[i][sections[i].Length - 1], idxList);
                        }
                    }

                }

                // Shift the Objects from the work-Layer
                foreach (int key in selectedObjectsUnsorted)
                {
                    // The selection's indices are passed straight in as unsorted indices.
                    IGeoObject go = workLayer.GetGeoObject_Unsorted_Impl(key);
                    Point[][] coords = go.GetCoords();

                    bool objShifted = false;

                    for (int i = 0; i < coords.Length; i++)
                    {
                        for (int j = 0; j < coords[i].Length; j++)
                        {
                            Point v = coords[i][j];
                            // Only coordinates in the layer's selected-vertex set move; the rest
                            // of the object stays where it is.
                            if (selectedVertices.ContainsKey(v))
                            {
                                // Each distinct coordinate is transformed once, so a vertex shared
                                // by several objects or rings moves to exactly the same new
                                // position everywhere.
                                if (!shiftLookup.ContainsKey(v))
                                {
                                    // The ClippedBoxPixel-Version of the Point gets shifted and back-transformed in geo-space
                                    PointF p = ldc.FromLayoutToClipBoxPixel_Float(tf.ApplyForward(proj.Project(v)));
                                    p.X += pixelVector.x;
                                    p.Y += pixelVector.y;
                                    Point geoVR = proj.Unproject(tf.ApplyBackward(ldc.FromClipBoxPixelToLayout(p)));

                                    shiftLookup[v] = geoVR;
                                }

                                // The indexer needs every selected vertex met here to be
                                // registered in mirrorLookup; if one is not, it throws
                                // KeyNotFoundException and the transaction is rolled back.
                                List<PairOf<int>> idxList = mirrorLookup[v];
                                foreach (PairOf<int> idxPair in idxList)
                                {
                                    // The caller's section arrays are updated in place, so they
                                    // show the new positions after the call.
                                    sections[idxPair[0]][idxPair[1]] = shiftLookup[v];
                                }
                                
                                // The local coordinate array gets the new position; it is stored
                                // back in the layer only through SetGeoObject below.
                                coords[i][j] = shiftLookup[v];
                                objShifted = true;
                            }
                        }
                    }

                    if (objShifted)
                    {
                        // SetGeoObject takes a sorted index, so the unsorted key is converted
                        // first.
                        int objIndex = workLayer.UnsortedIndexToSortedIndex_Impl(key);
                        // The new object keeps the old centroid, and Repair then adjusts the
                        // geometry for the layer type before it is stored.
                        UnboundGeoObject shiftedObject = new UnboundGeoObject(coords, go.Centroid);
                        shiftedObject.Repair(workLayer.Type);
                        workLayer.SetGeoObject(objIndex, shiftedObject);
                    }
                }

                // The selection set is changed only after all objects are done, because the loop
                // above looks up old coordinates in it and must still find them for later objects.
                foreach (KeyValuePair<Point, Point> pair in shiftLookup)
                {
                    selectedVertices.Remove(pair.Key);
                    selectedVertices[pair.Value] = true;
                }

            }
            catch
            {
                workLayer.RollbackTransaction();
                throw;
            }
            finally
            {
                workLayer.CommitTransaction();
            }
        }

        /// <summary>
        /// Shifts a single vertex to all selected objects in the workLayer given the specified geographical coordinates of the old position
        /// and the geographical coordinates of the new specification. This method
        /// is used to set the startpoint of an edit action regardless whether its do-able and to restore the
        /// the old geometry when the user didnt finish the edit action.
        /// </summary>
        /// <param name="oldGeoPosition">The old geographical coordinates of the vertex</param>
        /// <param name="newGeoPosition">The new geographical coordinates of the vertex</param>
        /// <param name="onlyInSelectedObjects">Indicates whether you want to shift only vertices in selected objects or if you want to shift all.</param>
        public void ShiftSingleVertex(Point oldGeoPosition, Point newGeoPosition, bool onlyInSelectedObjects)
        {
            // Nothing happens when there is no MapLayer work layer.
            MapLayer mlWork = _editorMap.WorkLayer as MapLayer;
            if (mlWork == null)
                return;

            Layer layer = (Layer) mlWork.Layer;

            // The exception carries a message key and is thrown before the transaction below is
            // started.
            if (layer.MemberLayer != null)
                throw new InvalidOperationException("Err_CantEditOwnerLayer");
                // Dont shift - only the owner Layer has a Layout-certified vector space!
                // Don't want to break the feature or beeline of a parent!

            layer.StartAndGetTransaction("TA_Editor_ShiftVertices");

            try
            {
                // The write lock covers every object change and the update of the selection set.
                layer.WriteLock();
                
                UserLayerView userView = null;
                if (onlyInSelectedObjects)
                {
                    // The view is fetched only when the selection filter is needed, and it is read
                    // only under the same flag.
                    userView = (UserLayerView)layer.CurrentUserView;
                }

                // Only objects whose extent covers the old position are candidates for the move.
                BoundingBox geoBbox = new BoundingBox(oldGeoPosition);

                // Despite the variable name, these are keys from the spatial query, which are
                // turned into unsorted indices below.
                int[] unsortedIndices = layer.GetOverlappingKeys_Impl(geoBbox);

                foreach (int unsortedIndex in unsortedIndices)
                {
                    int index = layer.GetUnsortedObjectIndex(unsortedIndex);

                    if (onlyInSelectedObjects && !userView.IsSelected_Unsorted(index))
                        continue;

                    IGeoObject go = layer.GetGeoObject_Unsorted_Impl(index);
                    Point[][] coords = go.GetCoords();

                    bool objShifted = false;
                    for (int i = 0; i < coords.Length; i++)
                    {
                        for (int j = 0; j < coords[i].Length; j++)
                        {
                            Point v = coords[i][j];
                            // Every vertex in every ring with exactly these coordinates is moved,
                            // so coincident vertices stay together.
                            if (v.X == oldGeoPosition.X && v.Y == oldGeoPosition.Y)
                            {
                                coords[i][j] = newGeoPosition;
                                objShifted = true;
                            }
                        }
                    }

                    // Only changed objects are written back, which avoids replacing unchanged
                    // geometry.
                    if (objShifted)
                    {
                        int objIndex = layer.UnsortedIndexToSortedIndex_Impl(index);
                        // The centroid is copied unless it sat exactly on the moved vertex, in
                        // which case it follows the vertex.
                        UnboundGeoObject shiftedObject = new UnboundGeoObject(coords, go.Centroid);
// Set new Centroid, if its the previous centroid
                        if (go.Centroid == oldGeoPosition)
                        {
                            shiftedObject.Centroid = newGeoPosition;
                        }
                        // Repair runs before the object is stored back under its sorted index.
                        shiftedObject.Repair(layer.Type);
                        layer.SetGeoObject(objIndex, shiftedObject);
                    }
                }

                // The selection entry is moved only if the old position was selected, so a
                // selected vertex stays selected at its new place.
                if (_selectedVertices.ContainsKey(layer.Key))
                {
                    Dictionary<Point, bool> selVertices = _selectedVertices[layer.Key];
                    if (selVertices.ContainsKey(oldGeoPosition))
                    {
                        selVertices.Remove(oldGeoPosition);
                        selVertices[newGeoPosition] = true;
                    }
                }
            }
            catch
            {
                layer.RollbackTransaction();
                throw;
            }
            finally
            {
                layer.CommitTransaction();
            }
        }
    }
}
