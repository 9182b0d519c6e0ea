using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using SymeLor.GeoMarketing.Interfaces;
using Interfaces = SymeLor.GeoMarketing.Interfaces;
using Shared = SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
    public partial class Layer : ProjectMember, Interfaces.ILayer
	{
        /// <summary>
        /// Returns the keys of the live objects whose centroid lies in bbox. Deleted and grouped
        /// objects are skipped. The keys come out in storage order, not sorted.
        /// </summary>
        private int[] GetObjectCentroidsInside_Impl(Interfaces.BoundingBox bbox)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName); 
            }

            List<int> result = new List<int>();
            Point centroid;
            for (int crtIndex = 0; crtIndex < PhysicalObjectCount_Impl; crtIndex++)
            {
                if (!IsDeletedOrGrouped_Impl(crtIndex))
                {
                    centroid = GetGeoObjectCentroid_Unsorted_Impl(crtIndex);
                    if (bbox.Contains(centroid))
                    {
                        result.Add(UnsortedIndexToKey_Impl(crtIndex));
                    }
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Returns the key of the first polygon, in ascending key order, that contains geoPoint, or
        /// -1. Layers that are not polygon layers always return -1. The box query narrows the
        /// search down to polygons whose box holds the point.
        /// </summary>
        public int GetPolygonKeyAt(Point geoPoint)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName); 
            }

            Transaction transaction = StartAndGetTransaction(null);
            try
            {
                ReadLock(transaction);
                if (Type != Shared.LayerType.Polygon)
                {
                    return -1;
                }

                int[] resultKeys = GetOverlappingKeys_Impl(new Interfaces.BoundingBox(geoPoint));

                int unsortedIndex;
                Interfaces.IGeoObject geoObject;
                bool inside;
                foreach (int key in resultKeys)
                {
                    unsortedIndex = GetUnsortedObjectIndex(key);
                    geoObject = GetGeoObject_Unsorted_Impl(unsortedIndex);
                    inside = false;
                    // Even-odd rule over all rings. A point inside the outer ring and also inside
                    // one hole toggles twice and ends up outside, so holes are excluded.
                    foreach (Point[] ring in geoObject.GetCoords())
                    {
                        if (GeometryTools.PointInPolygon(geoPoint, ring))
                        {
                            inside = !inside;
                        }
                    }
                    
                    if (inside)
                    {
                        return key;
                    }
                }

                return -1;
            }
            catch
            {
                RollbackTransaction();
                throw;
            }
            finally
            {
                // Runs on both the normal and the exception path, so the transaction is always
                // ended here after any rollback above.
                CommitTransaction();
            }
        }

        /// <summary>
        /// Returns the key of the object whose centroid is closest to geoPoint, or -1 when the
        /// search finds no object.
        /// </summary>
        public int GetClosestCentroidKeyTo(Point geoPoint)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
            }

            Transaction transaction = StartAndGetTransaction(null);
            try
            {
                ReadLock(transaction);
                int bestIndex = FindBestCentroidIndex_Impl(geoPoint);
                if (bestIndex < 0)
                {
                    return -1;
                }

                return UnsortedIndexToKey_Impl(bestIndex);
            }
            catch
            {
                RollbackTransaction();
                throw;
            }
            finally
            {
                CommitTransaction();
            }
        }

        /// <summary>
        /// Returns the sorted keys of this layer's objects that overlap the given objects of
        /// ilayer. ilayer must be a Layer. Both layers are read-locked in one transaction.
        /// </summary>
        public int[] GetOverlappedObjectKeys(Interfaces.ILayer ilayer, int[] keys, bool showProgress, Shared.Progress outerProgress)
        {
            Transaction transaction = StartAndGetTransaction(null);
            Layer layer = (Layer)ilayer;
            try
            {
                ReadLock(transaction);
                layer.ReadLock(transaction);

                if (Type == Shared.LayerType.Unknown)
                {
                    return new int[0];
                }

                int[] unsortedIndices = new int[keys.Length];
                for (int i = 0; i < keys.Length; i++)
                {
                    unsortedIndices[i] = layer.GetUnsortedObjectIndex(keys[i]);
                    // One unknown key makes the whole result empty rather than dropping just that
                    // key.
                    if (unsortedIndices[i] < 0)
                    {
                        return new int[0];
                    }
                }

                // Sorting puts the selected objects in storage order, which the visiting order of
                // every selection routine follows.
                Array.Sort(unsortedIndices);
                List<int> result = new List<int>();

                switch (layer.Type)
                {
                    case Shared.LayerType.Polygon:
                        return SelectPolygon(layer, unsortedIndices, result, showProgress, outerProgress);
                    case Shared.LayerType.Point:
                        return SelectAtPoints(layer, unsortedIndices, result, showProgress, outerProgress);
                    // Selection by line objects is not handled and always yields an empty result.
                    case Shared.LayerType.Line:
                        return new int[0];
                    default:
                        return new int[0];
                }
            }
            catch
            {
                RollbackTransaction();
                throw;
            }
            finally
            {
                CommitTransaction();
            }
        }

        /// <summary>
        /// Only polygon selections apply. With returnKeys false the result holds unsorted indices
        /// of this layer instead of keys.
        /// </summary>
        public int[] GetOverlappedCentroids(Interfaces.ILayer iLayer, int[] keys, bool returnKeys)
        {
            Layer layer = (Layer)iLayer;

            if (layer.Type != Shared.LayerType.Polygon)
            {
                return new int[0];
            }

            Transaction transaction = StartAndGetTransaction(null);
            try
            {
                ReadLock(transaction);
                layer.ReadLock(transaction);

                int[] unsortedIndices = new int[keys.Length];
                for (int i = 0; i < keys.Length; i++)
                {
                    unsortedIndices[i] = layer.GetUnsortedObjectIndex(keys[i]);
                    if (unsortedIndices[i] < 0)
                    {
                        return new int[0];
                    }
                }

                Array.Sort(unsortedIndices);
                List<int> result = new List<int>();

                return SelectPoints(layer, unsortedIndices, result, returnKeys, false, null);
            }
            catch
            {
                RollbackTransaction();
                throw;
            }
            finally
            {
                CommitTransaction();
            }
        }

        /// <summary>
        /// Selection by the points of another layer. A point object matches on exact coordinate
        /// equality, a line matches when one of its vertices equals the point, and a polygon
        /// matches when it contains the point. The result is sorted and holds each key at most
        /// once.
        /// </summary>
        private int[] SelectAtPoints(Layer layer, int[] unsortedIndices, List<int> result, bool showProgress, Progress outerProgress)
        {
            RGX_TileDescription[] tiles = null;
            int nextTileIndex;
            Point[] overlapperCentroids = new Point[unsortedIndices.Length];
            BoundingBox[] overlapperBoxes = new BoundingBox[unsortedIndices.Length];
            BoundingBox overlapperExtend = new BoundingBox();
            for (int overlapperIndex = 0; overlapperIndex < unsortedIndices.Length; overlapperIndex++)
            {
                overlapperCentroids[overlapperIndex] = layer.GetGeoObjectCentroid_Unsorted_Impl(unsortedIndices[overlapperIndex]);
                overlapperBoxes[overlapperIndex] = layer.GetGeoObjectBox_Unsorted_Impl(unsortedIndices[overlapperIndex]);
                // The combined extent is built only from the centroids, since the points are what
                // get matched.
                overlapperExtend.Extend(overlapperCentroids[overlapperIndex]);
            }

            Progress progress = null;
            EventProgressParam progressEvent = null;
            if (showProgress)
            {
                if (outerProgress != null)
                {
                    // Progress counts this layer's physical objects, one step per visited index.
                    progress = outerProgress.CreateChild("Progress_OverlappedObjects", 0, PhysicalObjectCount_Impl, false);
                }
                else
                {
                    progress = new Progress("Progress_OverlappedObjects", 0, PhysicalObjectCount_Impl, 0, false);
                }
                progress.SetFormatArgs(layer);
                progress.IsLast = true;
                progressEvent = _project.Backend.CreateProgress(progress);
                progressEvent.FireStart();
            }

            tiles = GetTiles();
            nextTileIndex = 0;
            List<int> candidates = new List<int>();
            for (int crtIndex = 0; crtIndex < PhysicalObjectCount_Impl; crtIndex++)
            {
                if (showProgress)
                {
                    progressEvent.FireStep(crtIndex);
                    if (progressEvent.Cancelled)
                    {
                        throw new TransactionCancelledException();
                    }
                }

                if (tiles == null)
                {
                    candidates = new List<int>();
                    for (int i = 0; i < overlapperBoxes.Length; i++)
                    {
                        candidates.Add(i);
                    }
                }
                else if (tiles != null)
                {
                    if (nextTileIndex < tiles.Length)
                    {
                        if (crtIndex == tiles[nextTileIndex].FirstObjectIndex)
                        {
                            BoundingBox tileBox = tiles[nextTileIndex].BoundingBox.ToBoundingBox();
                            // The candidate list is rebuilt only when a new tile starts. Objects
                            // later in the same tile reuse this list, so it must hold every
                            // selected object whose box touches the tile.
                            candidates = new List<int>();

                            if (!tileBox.Overlaps(overlapperExtend))
                            {
                                // The tile's bounding box misses every selected centroid, so no
                                // object in it can match. Jump to the tile's last index; the loop
                                // increment then lands on the first index of the next tile.
                                // Example: FirstObjectIndex 40 and ObjectCount 10 set crtIndex to
                                // 49, and the next pass reads 50.
                                crtIndex = tiles[nextTileIndex].FirstObjectIndex + tiles[nextTileIndex].ObjectCount - 1;
                                nextTileIndex++;
                                continue;
                            }
                            else if (tiles[nextTileIndex].ObjectCount == 0)
                            {
                                // An empty tile starts at the same index as the tile after it.
                                // Stepping back one makes the loop revisit this index, so the next
                                // tile's FirstObjectIndex check matches it on the next pass.
                                crtIndex--;
                                nextTileIndex++;
                                continue;
                            }

                            for (int i = 0; i < overlapperBoxes.Length; i++)
                            {
                                if (tileBox.Overlaps(overlapperBoxes[i]))
                                {
                                    candidates.Add(i);
                                }
                            }
                            nextTileIndex++;
                        }
                    }
                }

                // Only deleted objects are skipped here; grouped objects are still tested. The
                // range queries below skip both.
                if (!IsDeleted_Impl(crtIndex))
                {
                    int currentKey = UnsortedIndexToKey_Impl(crtIndex);
                    BoundingBox candidateBox = GetGeoObjectBox_Unsorted_Impl(crtIndex);
                    for (int i = 0; i < candidates.Count; i++)
                    {
                        bool selected = false;
                        if (overlapperBoxes[candidates[i]].Overlaps(candidateBox))
                        {
                            switch (Type)
                            {
                                case LayerType.Point: //point candidates
                                    Point candidateCentroid = GetGeoObjectCentroid_Unsorted_Impl(crtIndex);
                                    // Points must match exactly, with no tolerance.
                                    if (candidateCentroid.X == overlapperCentroids[candidates[i]].X)
                                    {
                                        if (GetGeoObjectCentroid_Unsorted_Impl(crtIndex).Y == overlapperCentroids[candidates[i]].Y)
                                        {
                                            selected = true;
                                        }
                                    }
                                    break;
                                case LayerType.Line: //line candidates
                                    Interfaces.IGeoObject cand = GetGeoObject_Unsorted_Impl(crtIndex);
                                    Point[][] cLine = cand.GetCoords();
                                    for (int j = 0; j < cLine.GetLength(0); j++)
                                    {
                                        for (int k = 0; k < cLine[j].Length; k++)
                                        {
                                            if (cLine[j][k].X == overlapperCentroids[candidates[i]].X)
                                            {
                                                if (cLine[j][k].Y == overlapperCentroids[candidates[i]].Y)
                                                {
                                                    selected = true;
                                                    // This break leaves only the inner vertex loop; the
                                                    // outer loop over the parts keeps running.
                                                    break;
                                                }
                                            }
                                        }
                                    }

                                    break;
                                case LayerType.Polygon: //polygon cadidates
                                    Interfaces.IGeoObject candidate = GetGeoObject_Unsorted_Impl(crtIndex);
                                    bool inside = false;
                                    // Even-odd toggle over all rings, so a selected point that
                                    // falls inside a hole of this polygon does not count as
                                    // inside.
                                    foreach (Point[] ring in candidate.GetCoords())
                                    {
                                        if (GeometryTools.PointInPolygon(overlapperCentroids[candidates[i]], ring))
                                        {
                                            inside = !inside;
                                        }
                                    }

                                    if (inside)
                                    {
                                        selected = true;
                                    }
                                    break;
                            }
                            if (selected)
                            {
                                result.Add(currentKey);
                                break;
                            }
                        }
                    }
                }
            }

            result.Sort();

            if (showProgress)
            {
                progressEvent.FireReset();
            }
            return result.ToArray();
        }

        /// <summary>
        /// When both layers are aggregation levels of the same base layer, membership settles the
        /// answer and no geometry is needed. Point layers test centroids; the rest use the full
        /// shape test.
        /// </summary>
        private int[] SelectPolygon(Layer layer, int[] unsortedIndices, List<int> result, bool showProgress, Progress outerProgress)
        {
            if (layer.BaseLayer == BaseLayer)
            {
                if (IsAncestorOf(layer) || layer.IsAncestorOf(this))
                {
                    return SelectForDifferentAggregationLevelsOfSameLayer(layer, unsortedIndices, result, showProgress, outerProgress);
                }
            }

            if (_layerType == LayerType.Point)
            {
                return SelectPoints(layer, unsortedIndices, result, true, showProgress, outerProgress);
            }

            return SelectLinesOrPolygons(layer, unsortedIndices, result, showProgress, outerProgress);
        }

        /// <summary>
        /// For each selected polygon, collects this layer's objects whose centroid lies inside it.
        /// Values are keys or unsorted indices as returnKey says. An object inside several selected
        /// polygons is added once per polygon.
        /// </summary>
        private unsafe int[] SelectPoints(Layer layer, int[] unsortedIndices, List<int> result, bool returnKey, bool showProgress, Progress outerProgress)
        {
            if (unsortedIndices.Length == 0)
            {
                return new int[0];
            }

            Progress progress = null;
            EventProgressParam progressEvent = null;
            if (showProgress)
            {
                if (outerProgress != null)
                {
                    // Progress total is selections times objects, since each selected polygon
                    // scans the whole layer. Example: 3 selections over 1000 objects give 3000
                    // steps.
                    progress = outerProgress.CreateChild("Progress_OverlappedObjects", 0, unsortedIndices.Length * PhysicalObjectCount_Impl, false);
                }
                else
                {
                    progress = new Progress("Progress_OverlappedObjects", 0, unsortedIndices.Length * PhysicalObjectCount_Impl, 0, false);
                }
                progress.SetFormatArgs(layer);
                progress.IsLast = true;
                progressEvent = _project.Backend.CreateProgress(progress);
                progressEvent.FireStart();
            }

            // The list passed in is discarded; a new list is filled here.
            result = new List<int>();

            for (int overlapperIndex = 0; overlapperIndex < unsortedIndices.Length; overlapperIndex++)
            {
                int uIndex = unsortedIndices[overlapperIndex];
                if (uIndex >= 0)
                {
                    BoundingBox bbox = layer.GetGeoObjectBox_Unsorted_Impl(uIndex);
                    List<int> candidates = new List<int>();

                    // Without tiles the marker stays -1. The loop index never equals it, so every
                    // object is scanned and no tile is read.
                    int nextTileIndex = 0;
                    int overlapperFirstDeletedIndex = -1;
                    if (UseTiles_Impl)
                    {
                        overlapperFirstDeletedIndex = 0;
                    }

                    for (int i = 0; i < PhysicalObjectCount_Impl; i++)
                    {
                        if (showProgress)
                        {
                            progressEvent.FireStep(PhysicalObjectCount_Impl * overlapperIndex + i);
                            if (progressEvent.Cancelled)
                            {
                                throw new TransactionCancelledException();
                            }
                        }

                        // The variable marks the first object index past the current tile.
                        // Reaching it means a new tile starts here, so the next tile description
                        // is read from the geo index block. The read offset is the block header,
                        // then one int, then nextTileIndex earlier tile descriptions. Example:
                        // nextTileIndex 3 reads at sizeof(RGX_BlockHeader) + 4 + 3 *
                        // sizeof(RGX_TileDescription).
                        if (i == overlapperFirstDeletedIndex)
                        {
                            RGX_TileDescription tile = new RGX_TileDescription();
                            ((Project)Project).ReadTo(GeoIndexBlockOffset, sizeof(RGX_BlockHeader) + sizeof(int) + (long)nextTileIndex * sizeof(RGX_TileDescription), &tile, sizeof(RGX_TileDescription), Key);
                            nextTileIndex++;
                            overlapperFirstDeletedIndex = tile.FirstObjectIndex + tile.ObjectCount;
                            if (!tile.BoundingBox.ToBoundingBox().Overlaps(bbox))
                            {
                                // The tile does not overlap the selected object's box. Jump to its
                                // last index; the loop increment then continues at the next tile's
                                // first index, which is also the next read point set above.
                                i = tile.FirstObjectIndex + tile.ObjectCount - 1;
                                continue;
                            }
                        }

                        if (!IsDeletedOrGrouped_Impl(i))
                        {
                            BoundingBox currentBox = GetGeoObjectBox_Unsorted_Impl(i);
                            if (bbox.Overlaps(currentBox))
                            {
                                candidates.Add(i);
                            }
                        }
                    }

                    // Only a non-empty shape is tested. A polygon with no coordinates contributes
                    // nothing.
                    if (candidates.Count != 0)
                    {
                        Interfaces.IGeoObject inner = layer.GetGeoObject_Unsorted_Impl(uIndex);
                        Point[][] innerCoords = inner.GetCoords();
                        if (innerCoords.Length != 0)
                        {

                            // The hull stays null when the box is flagged SmallerFromBack. A null
                            // hull lets every candidate go straight to the exact ring test below.
                            Point[] innerConvexHull = null;
                            // No convex hull for world boudning box
                            if (!bbox.SmallerFromBack)
                            {
                                Point[] innerAllPoints = null;
                                if (innerCoords.Length == 1)
                                {
                                    innerAllPoints = innerCoords[0];
                                }
                                else
                                {
                                    List<Point> allPoints = new List<Point>();
                                    foreach (Point[] part in innerCoords)
                                    {
                                        allPoints.AddRange(part);
                                    }
                                    innerAllPoints = allPoints.ToArray();
                                }
                                // The convex hull of all vertices across all parts is a cheap
                                // prefilter. A centroid outside the hull cannot be inside any ring
                                // of the object.
                                innerConvexHull = GeometryTools.ConvexHull(innerAllPoints);
                            }

                            foreach (int candidate in candidates)
                            {
                                Point candidateCentroid = GetGeoObjectCentroid_Unsorted_Impl(candidate);
                                // A null hull means no prefilter, so the exact test below always
                                // runs.
                                if (innerConvexHull == null || GeometryTools.PointInPolygon(candidateCentroid, innerConvexHull))
                                {
                                    // Check if the point is completely inside a hole
                                    bool inside = false;
                                    // Even-odd toggle over all rings. Passing the convex hull test
                                    // does not rule out a hole, so this final test decides whether
                                    // the point is inside.
                                    foreach (Point[] ring in innerCoords)
                                    {
                                        if (GeometryTools.PointInPolygon(candidateCentroid, ring))
                                        {
                                            inside = !inside;
                                        }
                                    }

                                    if (inside)
                                    {
                                        if (returnKey)
                                        {
                                            result.Add(UnsortedIndexToKey_Impl(candidate));
                                        }
                                        else
                                        {
                                            result.Add(candidate);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            result.Sort();

            if (showProgress)
            {
                progressEvent.FireReset();
            }
            return result.ToArray();
        }

        /// <summary>
        /// A candidate matches when it lies wholly or partly inside a selected object, or when it
        /// encloses and covers part of one. Both tests share PolygonInside with the roles swapped.
        /// </summary>
        private int[] SelectLinesOrPolygons(Layer layer, int[] unsortedIndices, List<int> result, bool showProgress, Progress outerProgress)
        {
            RGX_TileDescription[] tiles = null;
            int nextTileIndex;
            BoundingBox[][] overlapperPartBoxes = new BoundingBox[unsortedIndices.Length][];
            BoundingBox[] overlapperBoxes = new BoundingBox[unsortedIndices.Length];
            Dictionary<Point, bool>[] overlapperOuterEdgePointDicts = new Dictionary<Point, bool>[unsortedIndices.Length];
            BoundingBox overlapperExtend = new BoundingBox();
            Point[][][] overlappers = new Point[unsortedIndices.Length][][];
            Point[] overlapperCentroids = new Point[unsortedIndices.Length];
            PointF[][][] projOverlappers = new PointF[unsortedIndices.Length][][];
            PointF[] projOverlapperCentroids = new PointF[unsortedIndices.Length];
            // Point-in-polygon tests for lines and polygons use coordinates projected with this
            // projection, while the box tests use raw coordinates.
            IProjection idp = DefaultProjection;
            for (int overlapperIndex = 0; overlapperIndex < unsortedIndices.Length; overlapperIndex++)
            {
                overlapperCentroids[overlapperIndex] = layer.GetGeoObjectCentroid_Unsorted_Impl(unsortedIndices[overlapperIndex]);
                projOverlapperCentroids[overlapperIndex] = idp.Project(overlapperCentroids[overlapperIndex]);
                Point[][] over = layer.GetGeoObject_Unsorted_Impl(unsortedIndices[overlapperIndex]).GetCoords();
                BoundingBox box = BoundingBox.CreateEmptyBoundingBox();
                BoundingBox[] boxes = new BoundingBox[over.Length];
                // Every vertex of the selected object, across all parts, goes into this set.
                // PolygonInside uses it to ignore candidate vertices that touch this object's
                // border. Only the keys are used; the value is always false.
                var pts = new Dictionary<Point, bool>();
                for (int i = 0; i < over.Length; i++)
                {
                    // ResetExtend only starts a new edge for each part, so the step from one part
                    // to the next is not taken for a meridian crossing; the box still grows over
                    // every part, and that value is what overlapperBoxes stores.
                    box.ResetExtend();
                    boxes[i] = BoundingBox.CreateEmptyBoundingBox();
                    for (int j = 0; j < over[i].Length; j++)
                    {
                        box.Extend(over[i][j]);
                        boxes[i].Extend(over[i][j]);
                        overlapperExtend.Extend(over[i][j]);
                        pts[over[i][j]] = false;
                    }
                }
                overlappers[overlapperIndex] = over;
                projOverlappers[overlapperIndex] = new PointF[over.Length][];
                for (int j = 0; j < over.Length; j++)
                {
                    // The rings are projected once here and reused for every candidate tested
                    // against this selected object.
                    projOverlappers[overlapperIndex][j] = idp.Project(over[j], null);
                }
                overlapperBoxes[overlapperIndex] = box;
                overlapperPartBoxes[overlapperIndex] = boxes;
                overlapperOuterEdgePointDicts[overlapperIndex] = pts;
            }

            tiles = GetTiles();
            nextTileIndex = 0;
            Progress progress = null;
            EventProgressParam progressEvent = null;
            if (showProgress)
            {
                if (outerProgress != null)
                {
                    progress = outerProgress.CreateChild("Progress_OverlappedObjects", 0, PhysicalObjectCount_Impl, false);
                }
                else
                {
                    progress = new Progress("Progress_OverlappedObjects", 0, PhysicalObjectCount_Impl, 0, false);
                }
                progress.SetFormatArgs(layer);
                progress.IsLast = true;
                progressEvent = _project.Backend.CreateProgress(progress);
                progressEvent.FireStart();
            }

            List<int> candidates = new List<int>();

            for (int crtIndex = 0; crtIndex < PhysicalObjectCount_Impl; crtIndex++)
            {
                if (showProgress)
                {
                    progressEvent.FireStep(crtIndex);
                    if (progressEvent.Cancelled)
                    {
                        throw new TransactionCancelledException();
                    }
                }

                if (tiles == null)
                {
                    candidates = new List<int>();
                    for (int i = 0; i < overlapperBoxes.Length; i++)
                    {
                        candidates.Add(i);
                    }
                }
                else if (tiles != null)
                {
                    if (nextTileIndex < tiles.Length)
                    {
                        if (crtIndex == tiles[nextTileIndex].FirstObjectIndex)
                        {
                            BoundingBox tileBox = tiles[nextTileIndex].BoundingBox.ToBoundingBox();
                            // The list is replaced only at a tile boundary and is reused for the
                            // rest of the objects in that tile.
                            candidates = new List<int>();

                            if (!tileBox.Overlaps(overlapperExtend))
                            {
                                // The tile's box misses the combined extent of all selected
                                // objects, so skip the whole tile. The loop increment moves to the
                                // first index of the next tile. Example: FirstObjectIndex 40 and
                                // ObjectCount 10 set crtIndex to 49, and the next pass reads 50.
                                crtIndex = tiles[nextTileIndex].FirstObjectIndex + tiles[nextTileIndex].ObjectCount - 1;
                                nextTileIndex++;
                                continue;
                            }
                            else if (tiles[nextTileIndex].ObjectCount == 0)
                            {
                                // An empty tile shares its FirstObjectIndex with the following
                                // tile. Decrementing makes the loop process the same index again,
                                // so the following tile's start check can match it.
                                crtIndex--;
                                nextTileIndex++;
                                continue;
                            }

                            for (int i = 0; i < overlapperBoxes.Length; i++)
                            {
                                if (tileBox.Overlaps(overlapperBoxes[i]))
                                {
                                    candidates.Add(i);
                                }
                            }
                            nextTileIndex++;
                        }
                    }
                }

                // Only deleted objects are skipped here; grouped ones are still considered.
                if (!IsDeleted_Impl(crtIndex))
                {
                    BoundingBox candidateBox = GetGeoObjectBox_Unsorted_Impl(crtIndex);

                    foreach (int candidate in candidates)
                    {
                        if (overlapperBoxes[candidate].Overlaps(candidateBox))
                        {
                            Interfaces.IGeoObject inside = GetGeoObject_Unsorted_Impl(crtIndex);
                            Point[][] insidePts = inside.GetCoords();
                            PointF[][] projInsidePts = new PointF[insidePts.Length][];
                            for (int i = 0; i < insidePts.Length; i++)
                            {
                                projInsidePts[i] = idp.Project(insidePts[i], null);
                            }

                            Point insideCentroid = GetGeoObjectCentroid_Unsorted_Impl(crtIndex);
                            PointF projInsideCentroid = idp.Project(insideCentroid);

                            BoundingBox[] insidePartBoxes = new BoundingBox[insidePts.Length];
                            for (int i = 0; i < insidePts.Length; i++)
                            {
                                insidePartBoxes[i] = new BoundingBox(insidePts[i]);
                            }

                            Point[][] candidatePoly = overlappers[candidate];
                            PointF[][] projCandidatePoly = projOverlappers[candidate];
                            Point candidateCentroid = overlapperCentroids[candidate];
                            PointF projCandidateCentroid = projOverlapperCentroids[candidate];
                            BoundingBox[] candidatePartBoxes = overlapperPartBoxes[candidate];

                            // Checking whether the candidate is fully or partially inside the reference object
                            if (PolygonInside(candidatePoly, projCandidatePoly, overlapperBoxes[candidate], candidatePartBoxes, 
                                              insidePts, projInsidePts, candidateBox, insidePartBoxes,
                                              insideCentroid, projInsideCentroid, 
                                              overlapperOuterEdgePointDicts[candidate]))
                            {
                                // Break after the first match, so each object is added at most
                                // once even when several selected objects overlap it.
                                result.Add(UnsortedIndexToKey_Impl(crtIndex));
                                break;
                            }
                            // Checking whether the candidate contains the overlapper and is thus covering parts of it
                            else if (candidateBox.Contains(overlapperBoxes[candidate]))
                            {
                                // Create dictionary with edge points of candidate
                                var outerEdgePoints = new Dictionary<Point, bool>();
                                foreach (Point[] part in insidePts)
                                {
                                    foreach (Point point in part)
                                    {
                                        outerEdgePoints[point] = true;
                                    }
                                }

                                // Check if overlapper is not inside these points
                                if (PolygonInside(insidePts, projInsidePts, candidateBox, insidePartBoxes, 
                                                  candidatePoly, projCandidatePoly, overlapperBoxes[candidate], candidatePartBoxes,
                                                  candidateCentroid, projCandidateCentroid, outerEdgePoints))
                                {
                                    result.Add(UnsortedIndexToKey_Impl(crtIndex));
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            
            result.Sort();

            if (showProgress)
            {
                progressEvent.FireReset();
            }
            return result.ToArray();
        }

        /// <summary>
        /// Returns true when the inner shape's centroid, or any inner vertex not in
        /// outerEdgePoints, lies inside the outer shape. Rings are combined by the even-odd rule.
        /// outerPartBoxes and innerPartBoxes must have one box per part of the matching polygon,
        /// and the projected arrays must line up index for index with the raw ones.
        /// </summary>
        private static bool PolygonInside(Point[][] outerPoly, PointF[][] outerProjPoly, BoundingBox outerBox, BoundingBox[] outerPartBoxes,
                                          Point[][] innerPoly, PointF[][] innerProjPoly, BoundingBox innerBox, BoundingBox[] innerPartBoxes,
                                          Point innerCentroid, PointF innerProjCentroid, Dictionary<Point, bool> outerEdgePoints)
        {
            // Early escape, slight performance improvement
            if (!innerBox.Overlaps(outerBox))
            {
                return false;
            }

            float distance;
            // Test whether the inner polygon lies completely within the outer one a, meaning at least the centroid must lie 
            // within the outer poly
            bool centroidInside = false;
            if (outerBox.Contains(innerCentroid))
            {
                for (int i = 0; i < outerPoly.Length; i++)
                {
                    // Each part whose test succeeds flips the flag, so a centroid inside a hole
                    // counts as outside. The cheap part-box check runs first. The point-in-polygon
                    // test itself uses the projected coordinates.
                    if (outerPartBoxes[i].Contains(innerCentroid) && GeometryTools.PointInPolygon(innerProjCentroid, 
                                                                                                   outerProjPoly[i],
                                                                                                   out distance))
                    {
                        centroidInside = !centroidInside;
                    }
                }
            }

            // A centroid inside is enough. Otherwise fall back to testing the vertices, which
            // catches shapes whose centroid lies outside, such as a thin curved region.
            if (centroidInside)
            {
                return true;
            }
            else
            {
                // At least the centroid is not within the outer poly (example: inner polygon covers whole outer polygon without le)
                // Test whether at least one point of any part of the inner poly lies
                // within the outer poly
                for (int i = 0; i < innerPoly.Length; i++)
                {
                    if (innerPartBoxes[i].Overlaps(outerBox))
                    {
                        for (int j = 0; j < innerPoly[i].Length; j++)
                        {
                            // Make sure that we don't check any points that are on the outer edges of the outer polygon
                            if (!outerEdgePoints.ContainsKey(innerPoly[i][j]) && outerBox.Contains(innerPoly[i][j]))
                            {
                                bool inside = false;
                                for (int k = 0; k < outerPoly.Length; k++)
                                {
                                    if (outerPartBoxes[k].Contains(innerPoly[i][j]) && GeometryTools.PointInPolygon(innerProjPoly[i][j], 
                                                                                                                     outerProjPoly[k],
                                                                                                                     out distance))
                                    {
                                        // Even-odd over the outer parts, so a vertex that lies
                                        // inside a hole does not count.
                                        inside = !inside;
                                    }
                                }
                                if (inside)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// The layers are levels of the same base layer. Going from the higher level down, the
        /// result is the members of each selected object. Going from this layer's side, an object
        /// is kept when any of its members is selected.
        /// </summary>
        private int[] SelectForDifferentAggregationLevelsOfSameLayer(Layer layer, int[] unsortedIndices, List<int> result, bool showProgress, Progress outerProgress)
        {
            // Higher level here means the selecting layer aggregates objects of this one.
            int layerAggregationLevel = layer.AggregationLevel;
            int thisAggregateLevel = AggregationLevel;
            if (layerAggregationLevel > thisAggregateLevel)
            // user layer has a higher level than this one
            {
                // iterate through the keys of layer MEMBERS that are included in the selectedKeys ->
                // keys of members of this layer at this layers levels
                Progress progress = null;
                EventProgressParam progressEvent = null;
                if (showProgress)
                {
                    if (outerProgress != null)
                    {
                        progress = outerProgress.CreateChild("Progress_OverlappedObjects", 0, unsortedIndices.Length, false);
                    }
                    else
                    {
                        progress = new Progress("Progress_OverlappedObjects", 0, unsortedIndices.Length, 0, false);
                    }
                    progress.SetFormatArgs(layer);
                    progress.IsLast = true;
                    progressEvent = _project.Backend.CreateProgress(progress);
                    progressEvent.FireStart();
                }
                for (int i = 0; i < unsortedIndices.Length; i++)
                {
                    if (showProgress)
                    {
                        progressEvent.FireStep(i);
                        if (progressEvent.Cancelled)
                        {
                            throw new TransactionCancelledException();
                        }
                    }
                    int layerKey = layer.UnsortedIndexToKey_Impl(unsortedIndices[i]);

                    // Members are collected transitively across the levels in between. The same
                    // key can be added more than once when the selected objects share members.
                    int[] layerMembers = GetMemberKeys_Transitive(layer, layerKey, false);
                    foreach (int layerMember in layerMembers)
                    {
                        result.Add(layerMember);
                    }
                }
                if (showProgress)
                {
                    progressEvent.FireReset();
                }
            }
            else
            {
                // iterate through the keys of this layers objects and see if any of them is a member of
                // the layer in the parent(s). If yes, add its key to the result
                Dictionary<int, bool> unsortedIndicesDict = new Dictionary<int, bool>();
                for (int i = 0; i < unsortedIndices.Length; i++)
                {
                    unsortedIndicesDict.Add(unsortedIndices[i], false);
                }

                Progress progress = null;
                EventProgressParam progressEvent = null;
                if (showProgress)
                {
                    if (outerProgress != null)
                    {
                        progress = outerProgress.CreateChild("Progress_OverlappedObjects", 0, LogicalObjectCount_Impl, false);
                    }
                    else
                    {
                        progress = new Progress("Progress_OverlappedObjects", 0, LogicalObjectCount_Impl, 0, false);
                    }
                    progress.SetFormatArgs(layer);
                    progress.IsLast = true;
                    progressEvent = _project.Backend.CreateProgress(progress);
                    progressEvent.FireStart();
                }
                // The walk goes over logical objects in sorted order, then maps each one to its
                // storage index and key.
                for (int i = 0; i < LogicalObjectCount_Impl; i++)
                {
                    if (showProgress)
                    {
                        progressEvent.FireStep(i);
                        if (progressEvent.Cancelled)
                        {
                            throw new TransactionCancelledException();
                        }
                    }
                    int thisUnsortedIndex = SortedIndexToUnsortedIndex_Impl(i);
                    int thisKey = UnsortedIndexToKey_Impl(thisUnsortedIndex);
                    int[] layerMembers = layer.GetMemberKeys_Transitive(this, thisKey, false);
                    foreach (int layerMember in layerMembers)
                    {
                        int layerUnsortedIndex = layer.GetUnsortedObjectIndex(layerMember);
                        if (unsortedIndicesDict.ContainsKey(layerUnsortedIndex))
                        {
                            result.Add(thisKey);
                            // One matching member is enough, so each key of this layer is added
                            // once.
                            break;
                        }
                    }
                }
                if (showProgress)
                {
                    progressEvent.FireReset();
                }
            }

            result.Sort();

            return result.ToArray();
        }
        

        /// <summary>
        /// Returns the sorted keys of the live objects whose box overlaps bbox.
        /// </summary>
        public int[] GetOverlappingKeys_Impl(Interfaces.BoundingBox bbox)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName); 
            }

            int[] unsortedIndices = GetOverlappingUnsortedIndices_Impl(bbox);
            for (int i = 0; i < unsortedIndices.Length; i++)
            {
                unsortedIndices[i] = UnsortedIndexToKey_Impl(unsortedIndices[i]);
            }
            Array.Sort(unsortedIndices);
            return unsortedIndices;
        }

        /// <summary>
        /// Returns unsorted indices in storage order. With tiles on, whole tiles that miss bbox are
        /// skipped, and deleted or grouped objects are always left out.
        /// </summary>
        public unsafe int[] GetOverlappingUnsortedIndices_Impl(Interfaces.BoundingBox bbox)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName); 
            }

            List<int> result = new List<int>();

            int nextTileIndex = 0;
            int firstDeletedIndex = -1;
            if (UseTiles_Impl)
            {
                firstDeletedIndex = 0;
            }

            for (int crtIndex = 0; crtIndex < PhysicalObjectCount_Impl; crtIndex++)
            {
                // The marker equals the index just past the previous tile, so a match means the
                // next tile starts here. That tile's description is read from the geo index block
                // at header + int + nextTileIndex descriptions. With tiles off the marker stays
                // -1, which never matches.
                if (crtIndex == firstDeletedIndex)
                {
                    RGX_TileDescription tile = new RGX_TileDescription();
                    ((Project)Project).ReadTo(GeoIndexBlockOffset, sizeof(RGX_BlockHeader) + sizeof(int) + (long)nextTileIndex * sizeof(RGX_TileDescription), &tile, sizeof(RGX_TileDescription), Key);
                    nextTileIndex++;
                    firstDeletedIndex = tile.FirstObjectIndex + tile.ObjectCount;
                    if (!tile.BoundingBox.ToBoundingBox().Overlaps(bbox))
                    {
                        // The tile misses the query box. Move to its last index; the loop
                        // increment resumes at the first object of the next tile.
                        crtIndex = tile.FirstObjectIndex + tile.ObjectCount - 1;
                        continue;
                    }
                }

                if (!IsDeletedOrGrouped_Impl(crtIndex))
                {
                    BoundingBox box = GetGeoObjectBox_Unsorted_Impl(crtIndex);
                    if (bbox.Overlaps(box))
                    {
                        result.Add(crtIndex);
                    }
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Like GetOverlappingUnsortedIndices_Impl, but it returns the centroids that lie inside
        /// bbox. Whole tiles are still skipped by their boxes.
        /// </summary>
        public unsafe Point[] GetOverlappingCentroids_Impl(Interfaces.BoundingBox bbox)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
            }

            List<Point> result = new List<Point>();

            int nextTileIndex = 0;
            int firstDeletedIndex = -1;
            if (UseTiles_Impl)
            {
                firstDeletedIndex = 0;
            }

            for (int crtIndex = 0; crtIndex < PhysicalObjectCount_Impl; crtIndex++)
            {
                // The same tile walk as GetOverlappingUnsortedIndices_Impl: read the next tile
                // description when its first index is reached.
                if (crtIndex == firstDeletedIndex)
                {
                    RGX_TileDescription tile = new RGX_TileDescription();
                    ((Project)Project).ReadTo(GeoIndexBlockOffset, sizeof(RGX_BlockHeader) + sizeof(int) + (long)nextTileIndex * sizeof(RGX_TileDescription), &tile, sizeof(RGX_TileDescription), Key);
                    nextTileIndex++;
                    firstDeletedIndex = tile.FirstObjectIndex + tile.ObjectCount;
                    if (!tile.BoundingBox.ToBoundingBox().Overlaps(bbox))
                    {
                        // The tile misses the query box, so skip to its last object; the loop
                        // increment then resumes at the next tile.
                        crtIndex = tile.FirstObjectIndex + tile.ObjectCount - 1;
                        continue;
                    }
                }

                if (!IsDeletedOrGrouped_Impl(crtIndex))
                {
                    Point centroid = GetGeoObjectCentroid_Unsorted_Impl(crtIndex);
                    if (bbox.Contains(centroid))
                    {
                        result.Add(centroid);
                    }
                }
            }

            return result.ToArray();
        }
	}
}
