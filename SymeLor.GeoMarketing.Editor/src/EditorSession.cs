/*
 * Performs hit-testing for map editing. Given a click in clip-box pixels or a geographic point, it
 * finds nearby vertices, edges, centroid handles and objects that share a vertex with that point.
 * Each public method opens a transaction on _virtualLayout, takes a read lock, and closes the
 * transaction in a finally block, rolling back first if an exception escapes. The snap-point and
 * edge searches turn the click square into a geographic bounding box (layout context, inverse
 * transformation, unprojection), ask the layer for overlapping keys, and measure candidates
 * projected forward into pixels. Object indices in results are sorted indices converted from the
 * layer's unsorted indices.
 */
using System;
using SymeLor.GeoMarketing.Shared;
using System.Linq;
using SymeLor.GeoMarketing.Backend;
using System.Collections.Generic;
using System.Drawing;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Interfaces.Editor;

// ReSharper disable once CheckNamespace

namespace SymeLor.GeoMarketing.Editor
{
    public partial class EditorSession : IEditorSession, IDisposable
    {
        /// <summary>
        /// Returns (sorted object index, part index) for the visible edge nearest to clickF within
        /// maxPixelSnapDistance, among objects whose keys overlap bbox, or (-1,-1) if there is
        /// none. A null ulv or ml skips the selection or visibility test. Edges are measured with
        /// beyondEndpoints true, so a click just past the end of a line still hits it. Only edges
        /// whose pixel box touches pixelRect are measured.
        /// </summary>
        private PairOf<int> GetLineObjectAt(PointF clickF, BoundingBox bbox, RectF pixelRect, LayoutDisplayContext ldc, Transformation tf, IProjection proj, Layer l, MapLayer ml, UserLayerView ulv, int maxPixelSnapDistance)
        {
            PairOf<int> result = new PairOf<int>(-1,-1);

            double minDist = Double.PositiveInfinity;

            // Keys come from the layer's lookup on bbox; each one is mapped to the unsorted object
            // index used by the selection, visibility and geometry calls.
            int[] keys = l.GetOverlappingKeys_Impl(bbox);
            foreach (int key in keys)
            {
                int i = l.GetUnsortedObjectIndex(key);
                if (ulv != null && !ulv.IsSelected_Unsorted(i))
                {
                    continue;
                }

                if (ml != null && !ml.IsObjectVisible_Impl(i))
                {
                    continue;
                }

                IGeoObject go = l.GetGeoObject_Unsorted_Impl(i);
                Point[][] gCoords = go.GetCoords();
                for (int p = 0; p < gCoords.Length; p++)
                {
                    // Seeding last with the part's final vertex makes the o == 0 step measure the
                    // closing edge from the last vertex to the first, which polygon rings need; a
                    // four-vertex ring yields edges 3→0, 0→1, 1→2, 2→3.
                    PointF last = ldc.FromLayoutToClipBoxPixel_Float(tf.ApplyForward(proj.Project(gCoords[p][gCoords[p].Length - 1])));
                    for (int o = 0; o < gCoords[p].Length; o++)
                    {
                        PointF current = ldc.FromLayoutToClipBoxPixel_Float(tf.ApplyForward(proj.Project(gCoords[p][o])));

                        // Line parts are open, so their first vertex only seeds last and no
                        // closing edge is tested; a four-vertex line yields 0→1, 1→2, 2→3.
                        if (o == 0 && l.Type == LayerType.Lines)
                        {
                            last = current;
                            continue;
                        }

                        // Cheap rejection: an edge whose pixel bounding box misses the click
                        // rectangle is skipped without computing its distance, and last still
                        // advances so the next edge starts at this vertex.
                        RectF rectEdge = CreateEdgeRect(last, current);

                        if (!rectEdge.IntersectsP(pixelRect))
                        {
                            last = current;
                            continue;
                        }

                        double dist = EdgeDist(last, current, clickF, true);

                        // Strict < keeps the first edge found when two are equally close; the
                        // second test discards anything beyond the snap radius even when nothing
                        // closer has been found yet.
                        if (dist < minDist && dist <= maxPixelSnapDistance)
                        {
                            minDist = dist;

                            int startPointIndex = o - 1;

                            if (startPointIndex < 0)
                            {
                                startPointIndex = gCoords[p].Length - 1;
                            }

                            // The unsorted i used for lookups is converted to the sorted index
                            // callers expect each time this edge becomes the best so far.
                            int sortedIndex = l.UnsortedIndexToSortedIndex_Impl(i);
                            result = new PairOf<int>(sortedIndex, p);
                        }

                        last = current;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Collects snap handles of selected, non-deleted, non-grouped work-layer objects that lie
        /// within maxPixelSnapDistance of the click: the object's centroid, its anchor point from
        /// the map layer, and its label anchor when a label renderer exists. One object can
        /// contribute up to three entries. Returns them nearest first, an empty array when none
        /// qualify, or null when there is no work layer.
        /// </summary>
        public EditorCentroidDescription[] GetSelectedCentroids(Point pixelClickPosition, LayoutDisplayContext ldc, int maxPixelSnapDistance)
        {
            // The read lock covers the whole scan; the finally block commits on every exit,
            // including the early null return.
            Transaction t = _virtualLayout.StartAndGetTransaction(null);

            try
            {
                _virtualLayout.ReadLock(t);

                Layer layer = this.WorkLayer;

                if (layer == null)
                {
                    return null;
                }

                MapLayer mapLayer = _editorMap.WorkLayer as MapLayer; // physical and virtual layers
                ILayerRenderer centroidLabelRenderer = mapLayer.LabelRenderer;

                IProjection projection = _editorMap.Projection;
                Transformation transformation = _editorMap.Transformation;

                List<EditorCentroidDescription> candidates = new List<EditorCentroidDescription>();
                List<double> candidateDistances = new List<double>();
                UserLayerView ulv = layer.CurrentUserView as UserLayerView;

                // Walks every physical slot by unsorted index with no bounding-box pruning, so
                // cost grows with layer size.
                for (int i = 0; i < layer.PhysicalObjectCount_Impl; i++)
                {
                    if (layer.IsDeletedOrGrouped_Impl(i) || !ulv.IsSelected_Unsorted(i))
                    {
                        continue;
                    }

                    // Each handle goes geo → projected → transformed layout → integer clip-box
                    // pixel and is compared with the click by Euclidean pixel distance; a handle
                    // at pixel (13, 24) and a click at (10, 20) are 5 apart.
                    Point centroid = layer.GetGeoObjectCentroid_Unsorted_Impl(i);
                    Point clipBoxPixel = ldc.FromLayoutToClipBoxPixel(transformation.ApplyForward(projection.Project(centroid)));
                    double dist = PointDist(clipBoxPixel, pixelClickPosition);

                    if (dist <= maxPixelSnapDistance)
                    {
                        EditorCentroidDescription ecd = new EditorCentroidDescription();
                        ecd.CentroidType = CentroidType.BoxCenter;
                        ecd.ObjectIndex = layer.UnsortedIndexToSortedIndex_Impl(i);
                        ecd.GeoCoordinates = centroid;

                        candidates.Add(ecd);
                        candidateDistances.Add(dist);
                    }

                    // The anchor point is read from the map layer by the same unsorted index and
                    // tested whether or not the centroid matched.
                    Point gac = mapLayer.GetGeoAnchorPoint_Impl(i);
                    Point ac = ldc.FromLayoutToClipBoxPixel(transformation.ApplyForward(projection.Project(gac)));
                    double distGac = PointDist(ac, pixelClickPosition);

                    if (distGac <= maxPixelSnapDistance)
                    {
                        EditorCentroidDescription ecd = new EditorCentroidDescription();
                        ecd.CentroidType = CentroidType.PointsAnchor;
                        ecd.ObjectIndex = layer.UnsortedIndexToSortedIndex_Impl(i);
                        ecd.GeoCoordinates = gac;

                        candidates.Add(ecd);
                        candidateDistances.Add(distGac);
                    }

                    if (centroidLabelRenderer != null)
                    {
                        // The label position is read per unsorted index from the renderer's
                        // "POSITION_I" parameter and must be a LabelPosition, or the cast throws
                        // and the transaction is rolled back.
                        Point gcc = ((LabelPosition)centroidLabelRenderer.GetParameter("POSITION_I", i)).LabelAnchor;
                        Point cc = ldc.FromLayoutToClipBoxPixel(transformation.ApplyForward(projection.Project(gcc)));
                        double distGcc = PointDist(cc, pixelClickPosition);

                        if (distGcc <= maxPixelSnapDistance)
                        {
                            EditorCentroidDescription ecd = new EditorCentroidDescription();
                            ecd.CentroidType = CentroidType.LabelAnchor;
                            ecd.ObjectIndex = layer.UnsortedIndexToSortedIndex_Impl(i);
                            ecd.GeoCoordinates = gcc;

                            candidates.Add(ecd);
                            candidateDistances.Add(distGcc);
                        }
                    }
                }

                EditorCentroidDescription[] result = candidates.ToArray();
                double[] dists = candidateDistances.ToArray();

                // Array.Sort reorders result by the parallel dists keys: distances 4, 1, 3 give
                // the order second, third, first. Equal distances have no guaranteed order.
                Array.Sort(dists, result);

                return result;
            }
            catch
            {
                // Rolls back before rethrowing; throw without an operand keeps the original
                // exception and stack trace.
                _virtualLayout.RollbackTransaction();
                throw;
            }
            finally
            {
                _virtualLayout.CommitTransaction();
            }
        }

        /// <summary>
        /// Finds the vertex nearest to the click, in pixels and within maxPixelSnapDistance, on the
        /// work layer alone or across every layer registered in _snapLayers. With
        /// preferSegmentEndpoints set, any in-range segment endpoint beats any in-range ordinary
        /// vertex. Returns null when nothing is in range or there is no work layer. For a
        /// non-segmented polygon layer, the winner's IsSegmentEndpoint flag is recomputed from its
        /// neighbor count.
        /// </summary>
        public SnapPointDescription? GetNearestSnapPoint(Point pixelClickPosition, LayoutDisplayContext ldc, bool onlyOnWorkLayer, bool onlySelectedObjects, int maxPixelSnapDistance, bool preferSegmentEndpoints)
        {
            Transaction t = _virtualLayout.StartAndGetTransaction(null);

            try
            {
                _virtualLayout.ReadLock(t);

                Layer layer = this.WorkLayer;

                if (layer == null)
                {
                    return null;
                }

                MapLayer mapLayer = _editorMap.WorkLayer as MapLayer; // physical and virtual layers

                // Square of side 2 × maxPixelSnapDistance centred on the click: click (100, 50)
                // with distance 8 gives corners (92, 42) and (108, 58).
                RECTANGLE rectClipPixel = new RECTANGLE(pixelClickPosition.X - maxPixelSnapDistance, pixelClickPosition.Y - maxPixelSnapDistance, pixelClickPosition.X + maxPixelSnapDistance, pixelClickPosition.Y + maxPixelSnapDistance);
                IProjection projection = _editorMap.Projection;
                Transformation transformation = _editorMap.Transformation;

                // Pixel square → layout → inverse transformation → unprojection gives the
                // geographic box used both for the key lookup and for vertex prefiltering.
                BoundingBox bbox = projection.Unproject(transformation.ApplyBackward(new RectF(ldc.FromClipBoxPixelToLayout(rectClipPixel)), true));

                // dirty workaround for WGS84Webmercator-layout bug:
                // if bounding box is too small and unprojecting it yields 1 point,
                // then all objects are considered to be "containing", until transformation fails ...
                bbox.EnsureMinSize(5);

                // The click is unprojected the same way to a geographic point, which is used only
                // for the result's GeoDistance.
                Point pointClick = projection.Unproject(transformation.ApplyBackward(ldc.FromClipBoxPixelToLayout(new PointF(pixelClickPosition.X, pixelClickPosition.Y))));
                SnapPointDescription? result = null;

                double minDist = Double.PositiveInfinity;

                // build prioritized list of layer indices:

                List<int> listOfLayerIndices = new List<int>();

                // The loop runs from the highest layer index down, so listOfLayerIndices ends in
                // descending index order, and with strict < comparisons a tie goes to the layer
                // visited first.
                for (int i = _editorMap.MapLayerCount - 1; i >= 0; i--)
                {
                    MapLayer ml = _editorMap.MapLayers[i] as MapLayer;

                    // Restricting to the work layer yields at most one index; if the work layer is
                    // not among MapLayers, the list stays empty and the result is null.
                    if (onlyOnWorkLayer)
                    {
                        if (ml != mapLayer)
                        {
                            continue;
                        }

                        listOfLayerIndices.Insert(0, i); // at top
                        break; // only this layer
                    }
                    else
                    {
                        // Layers whose key is absent from _snapLayers are never searched.
                        if (!this._snapLayers.ContainsKey(ml.Key))
                        {
                            // not snappable
                            continue;
                        }

                        listOfLayerIndices.Add(i); // at bottom (reverse loop)
                    }
                }

                foreach (int i in listOfLayerIndices)
                {
                    MapLayer ml = _editorMap.MapLayers[i] as MapLayer;

                    Layer l = ml.Layer as Layer;
                    UserLayerView ulv = null;

                    if (onlySelectedObjects)
                    {
                        ulv = l.CurrentUserView as UserLayerView;
                    }

                    int[] keys = l.GetOverlappingKeys_Impl(bbox);
                    // Keyed by unsorted index, so several keys that resolve to the same object
                    // store its coordinates only once.
                    Dictionary<int, Point[][]> coordsByUnsortedIndex = new Dictionary<int, Point[][]>();

                    foreach (int k in keys)
                    {
                        int j = l.GetUnsortedObjectIndex(k);
                        IGeoObject go = l.GetGeoObject_Unsorted_Impl(j);
                        Point[][] gCoords = go.GetCoords();
                        coordsByUnsortedIndex[j] = gCoords;
                    }

                    Dictionary<Point, bool> segmentEndpoints = null;

                    if (preferSegmentEndpoints)
                    {
                        // The endpoint set is built from every gathered object, before the
                        // selection and visibility filters below are applied.
                        segmentEndpoints = FindSegmentEndpoints(l.Type, coordsByUnsortedIndex);
                    }

                    foreach (KeyValuePair<int, Point[][]> u in coordsByUnsortedIndex)
                    {
                        int j = u.Key;
                        Point[][] gCoords = u.Value;

                        if (onlySelectedObjects && !ulv.IsSelected_Unsorted(j))
                        {
                            continue;
                        }

                        if (!ml.IsObjectVisible_Impl(j))
                        {
                            continue;
                        }

                        for (int q = 0; q < gCoords.Length; q++)
                        {
                            for (int r = 0; r < gCoords[q].Length; r++)
                            {
                                Point coord = gCoords[q][r];

                                // Vertices outside the geographic box are dropped before the
                                // projection and pixel conversion.
                                if (!bbox.Contains(coord))
                                {
                                    continue;
                                }

                                Point clipBoxPixel = ldc.FromLayoutToClipBoxPixel(transformation.ApplyForward(projection.Project(coord)));
                                double dist = PointDist(clipBoxPixel, pixelClickPosition);

                                if (dist <= maxPixelSnapDistance)
                                {
                                    // d ranks candidates, while dist stays the true pixel distance
                                    // stored in the result.
                                    double d = dist; // intermediary for segment endpoint preference
                                    bool isSegmentEndpoint = false;

                                    if (preferSegmentEndpoints)
                                    {
                                        isSegmentEndpoint = segmentEndpoints.ContainsKey(coord);
                                    }

                                    if (preferSegmentEndpoints)
                                    {
                                        if (isSegmentEndpoint)
                                        {
                                            // Every in-range endpoint then ranks in [-2·max,
                                            // -max], below every ordinary vertex in [0, max]. With
                                            // max 10, an endpoint 9 px away ranks -11 and beats a
                                            // plain vertex 0 px away, which ranks 0.
                                            d -= 2 * maxPixelSnapDistance;
                                        }
                                    }

                                    // minDist is shared across all layers, so the result is the
                                    // best vertex overall, not the best per layer.
                                    if (d < minDist)
                                    {
                                        minDist = d;

                                        result = new SnapPointDescription
                                        {
                                            Layer = l,
                                            ObjectIndex = l.UnsortedIndexToSortedIndex_Impl(j),
                                            PartIndex = q,
                                            PointIndex = r,
                                            PointCoordinates = coord,
                                            PixelCoordinates = clipBoxPixel,
                                            PixelDistance = dist,
                                            GeoDistance = GeometryTools.GeoDistance(pointClick, coord),
                                            IsSegmentEndpoint = isSegmentEndpoint
                                        };
                                    }
                                }
                            }
                        }
                    }
                }

                if (result != null)
                {
                    Layer snapLayer = result.Value.Layer as Layer;

                    // Only non-segmented polygon layers get this check, and only for the final
                    // winner.
                    if (snapLayer.Type == LayerType.Polygons && !snapLayer.Segmented)
                    {
                        // special handling for closed polygon layers: check whether "result" is shared with another polygon -> segment endpoint

                        SnapPointDescription snapPoint = result.Value;

                        int neighbors = GetNeighborCount(snapPoint.PointCoordinates, snapLayer);

                        // A vertex with exactly two neighbors counts as interior; any other count,
                        // such as 3 where polygons meet, marks it as a segment endpoint,
                        // overriding the flag set during the search.
                        snapPoint.IsSegmentEndpoint = !(neighbors == 2);

                        // SnapPointDescription is a nullable value type, so the winner is copied
                        // out, its flag is changed, and the copy is stored back; assigning through
                        // result.Value would not compile.
                        result = snapPoint;
                    }
                }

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
        /// Returns (layer number, sorted object index) for every unselected, visible object on any
        /// map layer that has a vertex exactly equal to geoPoint. Here "containing" means sharing
        /// that vertex, not lying inside a polygon. The layer number is derived from the layer key.
        /// </summary>
        public PairOf<int>[] GetUnselectedContainingObjectsAllLayers(Point geoPoint)
        {
            Transaction t = _virtualLayout.StartAndGetTransaction(null);

            try
            {
                _virtualLayout.ReadLock(t);

                // A degenerate box at geoPoint narrows the key lookup to objects around that
                // point.
                BoundingBox bbox = new BoundingBox(geoPoint);
                List<PairOf<int>> result = new List<PairOf<int>>();

                foreach (MapLayer ml in _editorMap.MapLayers)
                {
                    Layer l = ml.Layer as Layer;
                    UserLayerView ulv = l.CurrentUserView as UserLayerView;
                    int[] keys = l.GetOverlappingKeys_Impl(bbox);
                    Dictionary<int, Point[][]> coordsByUnsortedIndex = new Dictionary<int, Point[][]>();

                    foreach (int k in keys)
                    {
                        int j = l.GetUnsortedObjectIndex(k);

                        // Selected objects are skipped, the reverse of the onlySelectedObjects
                        // filter used elsewhere.
                        if (ulv.IsSelected_Unsorted(j) == true)
                        {
                            continue;
                        }

                        if (ml.IsObjectVisible_Impl(j) == false)
                        {
                            continue;
                        }

                        IGeoObject go = l.GetGeoObject_Unsorted_Impl(j);
                        Point[][] gCoords = go.GetCoords();
                        bool intersect = false;

                        for (int m = 0; m < gCoords.Length; m++)
                        {
                            for (int n = 0; n < gCoords[m].Length; n++)
                            {
                                // Exact equality with no tolerance: a vertex one unit away is no
                                // match. Both breaks stop at the first matching vertex.
                                if (gCoords[m][n].Equals(geoPoint))
                                {
                                    intersect = true;
                                    break;
                                }
                            }

                            if (intersect == true)
                            {
                                break;
                            }
                        }

                        if (intersect == false)
                        {
                            continue;
                        }

                        int sortedIndex = l.UnsortedIndexToSortedIndex_Impl(j);

                        // The layer key minus its first two characters must parse as an int, or
                        // Convert.ToInt32 throws and the transaction is rolled back.
                        result.Add(new PairOf<int>(Convert.ToInt32(ml.Layer.Key.Substring(2)), sortedIndex));
                    }
                }

                return result.ToArray();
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
        /// Work-layer variant: returns, in ascending order, the sorted indices of visible objects
        /// (optionally only selected ones) that have a vertex exactly equal to geoPoint. Returns
        /// null when there is no work layer and an empty array when nothing matches.
        /// </summary>
        public int[] GetContainingObjects(Point geoPoint, bool onlySelectedObjects)
        {
            Transaction t = _virtualLayout.StartAndGetTransaction(null);

            try
            {
                _virtualLayout.ReadLock(t);

                Layer l = WorkLayer;

                if (l == null)
                {
                    return null;
                }

                MapLayer ml = _editorMap.WorkLayer as MapLayer;
                BoundingBox bbox = new BoundingBox(geoPoint);
                List<int> result = new List<int>();
                UserLayerView ulv = null;

                if (onlySelectedObjects)
                {
                    ulv = l.CurrentUserView as UserLayerView;
                }

                int[] keys = l.GetOverlappingKeys_Impl(bbox);
                Dictionary<int, Point[][]> coordsByUnsortedIndex = new Dictionary<int, Point[][]>();

                foreach (int k in keys)
                {
                    int j = l.GetUnsortedObjectIndex(k);

                    if (onlySelectedObjects && !ulv.IsSelected_Unsorted(j))
                    {
                        continue;
                    }

                    if (!ml.IsObjectVisible_Impl(j))
                    {
                        continue;
                    }

                    IGeoObject go = l.GetGeoObject_Unsorted_Impl(j);
                    Point[][] gCoords = go.GetCoords();
                    bool intersect = false;

                    for (int m = 0; m < gCoords.Length; m++)
                    {
                        for (int n = 0; n < gCoords[m].Length; n++)
                        {
                            if (gCoords[m][n].Equals(geoPoint))
                            {
                                intersect = true;
                                break;
                            }
                        }

                        if (intersect == true)
                        {
                            break;
                        }
                    }

                    if (intersect == false)
                    {
                        continue;
                    }

                    int sortedIndex = l.UnsortedIndexToSortedIndex_Impl(j);
                    result.Add(sortedIndex);
                }

                // Sorting after conversion orders the output by sorted index, not by the order the
                // keys came back in.
                result.Sort();
                return result.ToArray();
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
        /// Euclidean distance between integer pixel points: (0,0) and (3,4) give 5.
        /// </summary>
        private double PointDist(Point a, Point b)
        {
            double dx = a.X - b.X;
            double dy = a.Y - b.Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>
        /// Float overload used by the edge searches, with the same formula.
        /// </summary>
        private double PointDist(PointF a, PointF b)
        {
            double dx = a.X - b.X;
            double dy = a.Y - b.Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>
        /// Returns the geographic endpoints (start, end) of the work-layer edge nearest to the
        /// click within maxPixelSnapDistance. Returns null when the work layer is missing or not a
        /// line or polygon layer, or when no edge is in range. It passes beyondEndpoints false, so
        /// only clicks whose perpendicular foot falls on the segment count.
        /// </summary>
        public PairOf<Point>? GetNearestWorkLayerEdge(Point pixelClickPosition, LayoutDisplayContext ldc, bool onlySelectedObjects, int maxPixelSnapDistance)
        {
            Transaction t = _virtualLayout.StartAndGetTransaction(null);

            try
            {
                _virtualLayout.ReadLock(t);

                MapLayer mapLayer = _editorMap.WorkLayer as MapLayer; // physical and virtual layers

                if (mapLayer == null)
                {
                    return null;
                }

                Layer layer = mapLayer.Layer as Layer;

                if (layer == null)
                {
                    return null;
                }

                if (layer.Type != LayerType.Lines && layer.Type != LayerType.Polygons)
                {
                    return null;
                }

                // Corner form, minimum then maximum, matching CreateEdgeRect, and used both for
                // the geographic key box and for pruning edges.
                RectF rectClipPixel = new RectF(pixelClickPosition.X - maxPixelSnapDistance, pixelClickPosition.Y - maxPixelSnapDistance, pixelClickPosition.X + maxPixelSnapDistance, pixelClickPosition.Y + maxPixelSnapDistance);
                IProjection projection = _editorMap.Projection;
                Transformation transformation = _editorMap.Transformation;

                BoundingBox bbox = projection.Unproject(transformation.ApplyBackward(new RectF(ldc.FromClipBoxPixelToLayout(new RECTANGLE(rectClipPixel))), true));

                // dirty workaround for WGS84Webmercator-layout bug:
                // if bounding box is too small and unprojecting it yields 1 point,
                // then all objects are considered to be "containing", until transformation fails ...
                bbox.EnsureMinSize(5);

                PointF pointFClick = new PointF(pixelClickPosition.X, pixelClickPosition.Y);
                PairOf<Point>? result = null;

                double minDist = Double.PositiveInfinity;

                UserLayerView ulv = null;

                if (onlySelectedObjects == true)
                {
                    ulv = layer.CurrentUserView as UserLayerView;
                }

                int[] keys = layer.GetOverlappingKeys_Impl(bbox);
                foreach (int i in keys)
                {
                    int k = layer.GetUnsortedObjectIndex(i);

                    if (onlySelectedObjects && !ulv.IsSelected_Unsorted(k))
                    {
                        continue;
                    }

                    if (!mapLayer.IsObjectVisible_Impl(k))
                    {
                        continue;
                    }

                    IGeoObject go = layer.GetGeoObject_Unsorted_Impl(k);
                    Point[][] gCoords = go.GetCoords();
                    for (int p = 0; p < gCoords.Length; p++)
                    {
                        // Same seeding as in GetLineObjectAt: polygons get their closing edge at o
                        // == 0, and lines skip it below.
                        PointF last = ldc.FromLayoutToClipBoxPixel_Float(transformation.ApplyForward(projection.Project(gCoords[p][gCoords[p].Length - 1])));
                        for (int o = 0; o < gCoords[p].Length; o++)
                        {
                            PointF current = ldc.FromLayoutToClipBoxPixel_Float(transformation.ApplyForward(projection.Project(gCoords[p][o])));

                            if (o == 0 && layer.Type == LayerType.Lines)
                            {
                                last = current;
                                continue;
                            }

                            RectF rectEdge = CreateEdgeRect(last, current);

                            if (!rectEdge.IntersectsP(rectClipPixel))
                            {
                                last = current;
                                continue;
                            }

                            // With beyondEndpoints false, a click past either end of this edge
                            // yields infinity and can match only an adjoining edge.
                            double dist = EdgeDist(last, current, pointFClick, false);

                            if (dist < minDist && dist <= maxPixelSnapDistance)
                            {
                                minDist = dist;

                                // The start is the previous vertex; at o == 0, which only polygons
                                // reach, it wraps to the last vertex so the closing edge is
                                // returned, e.g. (gCoords[p][3], gCoords[p][0]) for four vertices.
                                int startPointIndex = o - 1;

                                if (startPointIndex < 0)
                                {
                                    startPointIndex = gCoords[p].Length - 1;
                                }

                                result = new PairOf<Point>(gCoords[p][startPointIndex], gCoords[p][o]);
                            }

                            last = current;
                        }
                    }
                }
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
        /// Dot product of a→b with b→c; a positive value means c lies past b in the direction from
        /// a to b. For a (0,0), b (10,0), c (12,3): (10,0)·(2,3) = 20.
        /// </summary>
        private float DotProduct(PointF a, PointF b, PointF c)
        {
            VectorF ab = new VectorF(b.X - a.X, b.Y - a.Y);
            VectorF bc = new VectorF(c.X - b.X, c.Y - b.Y);
            float dotProduct = ab.x * bc.x + ab.y * bc.y;

            return dotProduct;
        }

        /// <summary>
        /// z-component of (b−a)×(c−a); its magnitude is the area of the parallelogram on the two
        /// vectors, and its sign gives the side. For a (0,0), b (10,0), c (4,3): 10·3 − 0·4 = 30.
        /// </summary>
        private float CrossProduct(PointF a, PointF b, PointF c)
        {
            VectorF ab = new VectorF(b.X - a.X, b.Y - a.Y);
            VectorF ac = new VectorF(c.X - a.X, c.Y - a.Y);
            float crossProduct = ab.x * ac.y - ab.y * ac.x;

            return crossProduct;
        }

        /// <summary>
        /// Pixel distance from p to the segment edgeA–edgeB. Outside the segment's span it returns
        /// the distance to the nearer endpoint when beyondEndpoints is set, and infinity otherwise.
        /// Inside the span it returns the perpendicular distance: with the cross-product example,
        /// 30 / 10 = 3.
        /// </summary>
        private double EdgeDist(PointF edgeA, PointF edgeB, PointF p, bool beyondEndpoints)
        {
            double edgeLength = PointDist(edgeA, edgeB);

            // Returning infinity keeps zero-length edges from repeated vertices from ever winning
            // the < minDist tests.
            if (edgeLength == 0)
            {
                // Not an edge, this is a point 
                return Double.PositiveInfinity;
            }

            // If the closest point is off one end of the segment, return the distance to the nearest end
            if (DotProduct(edgeA, edgeB, p) > 0f)
            {
                if (beyondEndpoints)
                {
                    return PointDist(p, edgeB);
                }

                return Double.PositiveInfinity;
            }

            // Mirror test with the edge reversed: a positive value means p lies before edgeA. A
            // dot product of exactly zero falls through to the perpendicular formula, which gives
            // the same distance to that endpoint.
            if (DotProduct(edgeB, edgeA, p) > 0f)
            {
                if (beyondEndpoints)
                {
                    return PointDist(p, edgeA);
                }

                return Double.PositiveInfinity;
            }

            // Return the area of the parallelogram divided by the base
            return Math.Abs(CrossProduct(edgeA, edgeB, p)) / edgeLength;
        }

        /// <summary>
        /// Axis-aligned pixel box of a segment in min/max corner order, whichever direction p→q
        /// runs.
        /// </summary>
        private RectF CreateEdgeRect(PointF p, PointF q)
        {
            return new RectF(Math.Min(p.X, q.X), Math.Min(p.Y, q.Y), Math.Max(p.X, q.X), Math.Max(p.Y, q.Y));
        }
    }
}
