/*
 * Implements the object-related parts of a layer: its default projection and projected bounding
 * box, random sample points inside geo objects, per-user views, insertion of geo objects into geo
 * layers, and creation, drawing and region tests of graphic elements on object layers. The
 * transactional members check disposal, open a transaction with StartAndGetTransaction, take a
 * read or write lock, and end with CommitTransaction in finally, calling RollbackTransaction first
 * when an exception escapes. Helpers with the _Unsorted suffix take no lock and work on unsorted
 * indices, while public members accept and return sorted indices and convert with
 * SortedIndexToUnsortedIndex_Impl and UnsortedIndexToSortedIndex_Impl. The element creators share
 * one sequence: reserve the first free unsorted index and the logical count as sorted index, get a
 * geometry tag from UpdateStructuresOnInsert, build the element, add it to _elements, extend the
 * bounding box and fire ObjectsChanged.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Compatibility;

namespace SymeLor.GeoMarketing.Backend
{
    public partial class Layer : ProjectMember, ILayer
    {
        /// <summary>
        /// Projection used to compute the layer's ProjectedBoundingBox and to extend it when
        /// elements are added; both accessors run in their own transaction and load the extended
        /// data lazily.
        /// </summary>
        public IProjection DefaultProjection
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

                Transaction t = StartAndGetTransaction(null);
                try
                {
                    ReadLock(t);
                    // _defaultProjection only holds a value once LoadExtendedData has run, so the
                    // cache flag is checked under the lock before the field is read.
                    if (!_extendedDataCached)
                        LoadExtendedData();
                    return _defaultProjection;
                }
                catch
                {
                    RollbackTransaction();
                    throw;
                }
                finally
                {
                    // CommitTransaction runs on every exit, on the return path and also on the
                    // exception path after RollbackTransaction.
                    CommitTransaction();
                }
            }
            set
            {
                if (_disposed)
                    throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

                Transaction t = StartAndGetTransaction("TA_SetDefaultProjection");
                try
                {
                    WriteLock(t);
                    if (!_extendedDataCached)
                        LoadExtendedData();
                    // The layer's state is stored in the transaction before any field changes;
                    // ProjectionChanged is then fired with false before the change and again with
                    // true after the new box and projection are stored.
                    t.SaveObjectMemento(this);
                    // event
                    EventHub.FireEvent(t, this, EventHub.EventType.ProjectionChanged, false);

                    IProjection proj = value;
                    // A null value is replaced by the backend's default projection, so this setter
                    // never stores null in _defaultProjection.
                    if (value == null)
                        proj = _project.Backend.CreateDefaultProjection();

                    // berechnet neue ProjectedBoundingBox
                    _projectedBoundingBox = CalcProjectedBoundingBox(null, proj);
                    // The box above is computed before this assignment, so inside
                    // CalcProjectedBoundingBox the DefaultProjection comparison still sees the old
                    // projection: if the new one equals it the cached box can be reused, otherwise
                    // every coordinate is projected again.
                    _defaultProjection = proj;
                    // event
                    EventHub.FireEvent(t, this, EventHub.EventType.ProjectionChanged, true);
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
        }

        /// <summary>
        /// Returns the extent of the layer's content in the coordinates of proj. With ml null and
        /// proj equal to the default projection, the cached ProjectedBoundingBox is returned when
        /// usable; otherwise the box is rebuilt from all content. This method opens no transaction
        /// of its own.
        /// </summary>
        public RectF CalcProjectedBoundingBox(MapLayer ml, IProjection proj)
        {
            if (ml == null && proj.Equals(DefaultProjection))
            {
                var tmp = ProjectedBoundingBox;
                // A box with Left greater than Right marks an empty or uncomputed box; it is still
                // returned when there are no logical objects, which skips a rebuild.
                if (tmp.Left <= tmp.Right || LogicalObjectCount_Impl == 0)
                {
                    return tmp;
                }
            }

            // Starts as an inverted box, each edge at the opposite extreme, so the first rectangle
            // or point added replaces it; if nothing is added, the inverted box is returned and
            // fails the Left <= Right test above.
            RectF result = new RectF(Single.MaxValue, Single.MinValue, Single.MinValue, Single.MaxValue);

            // Object layers take their extent from the projected rectangles of their elements; geo
            // layers project every vertex of every object.
            if ((LayerType)Type == LayerType.Object)
            {
                foreach (LayoutElement le in _elements)
                    result = result.CombineL(le.GetMapRectangle(proj));
            }
            else
            {
                // Walks physical slots and skips deleted or grouped ones, so only live, ungrouped
                // objects contribute.
                for (int i = 0; i < PhysicalObjectCount_Impl; i++)
                {
                    if (IsDeletedOrGrouped_Impl(i))
                        continue;
                    IGeoObject go = GetGeoObject_Unsorted_Impl(i);
                    foreach (Point[] points in go.GetCoords())
                    {
                        foreach (Point pt in points)
                            result = result.AddL(proj.Project(pt));
                    }
                }
            }
            
            return result;
        }

        /// <summary>
        /// Picks a random point of the object at a sorted index under a read lock by converting the
        /// index and delegating to GetGeoRandomPoint_Unsorted.
        /// </summary>
        public Point GetGeoRandomPoint(int objectIndex)
        {
            if(_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            Transaction t = StartAndGetTransaction(null);
            try
            {
                ReadLock(t);
                return GetGeoRandomPoint_Unsorted(SortedIndexToUnsortedIndex_Impl(objectIndex));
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
        /// Returns one random point of the geo object at an unsorted index and takes no lock
        /// itself; GetGeoRandomPoint calls it under a read lock. Area objects get a point sampled
        /// inside the area, line objects a random vertex, point objects a random point of the first
        /// part, and other layer types Point.Empty.
        /// </summary>
        public Point GetGeoRandomPoint_Unsorted(int unsortedIndex)
        {
            var bbox = GetGeoObjectBox_Unsorted_Impl(unsortedIndex);
            var go = GetGeoObject_Unsorted_Impl(unsortedIndex);
            var gpts = go.GetCoords();
            switch (_layerType)
            {
                case LayerType.Area:
                    // versuche 1000 Mal an ein zufälliges Polygon innerhalb des
                    // übergeordneten Geoobjekts zu kommen.
                    for (int tries = 0; tries < 1000; tries++)
                    {
                        // zufälliger Punkt innerhalb von Bounding-Box, da TestPointInPolygon
                        // die Polygone des Geoobjekts modulo 2 zählt, müssen wir nur auf eine
                        // gerade Anzahl von Durchschneidungen testen.
                        var testPoint = bbox.GetRandomPoint();
                        // Parity of the rings that contain testPoint: a point inside an outer ring
                        // but outside its hole toggles once and is accepted, while a point inside
                        // both the ring and the hole toggles twice and is rejected.
                        bool innerCrossings = false;
                        for (int i = 0; i < gpts.Length; i++)
                        {
                            // Bounding box of ring i, started inverted and grown by each of its
                            // vertices, used as a cheap pre-test.
                            RECTANGLE polyRect = new RECTANGLE(Int32.MaxValue,
                                                               Int32.MinValue,
                                                               Int32.MinValue,
                                                               Int32.MaxValue);
	                        for (int j = 0; j < gpts[i].Length; j++)
	                        {
	                            polyRect = polyRect.AddL(gpts[i][j]);
	                        }
                            // The && short-circuits, so PointInPolygon only runs when the point
                            // lies inside the ring's box.
                            if (polyRect.IsPointInsideL(testPoint) && GeometryTools.PointInPolygon(testPoint, gpts[i]))
                            {
                                innerCrossings = !innerCrossings;
                            }
                        }
                        // tryCrossing = 0, alle Durchschneidungen waren innerhalb oder 
                        // draußen (sollte immer gerade sein), string nicht von Backend::GeoPoints
                        // übernommen, denn Point[][][], also [Teil][Polygon][Punkt] wäre nicht
                        // performant.
                        if (innerCrossings)
                        {
                            return testPoint;
                        }
                    }

                    // Kein Verfahren hat funktioniert, gebe den invalid centroid zurück...
                    return GetGeoObjectCentroid_Unsorted_Impl(unsortedIndex);
                // Samples vertices, not positions along segments, and weights parts by vertex
                // count: a part with more vertices is picked more often.
                case LayerType.Line:
                    unsafe {
                        // berechne die Gesamtanzahl die es in dem GeoObjekt gibt.
                        int totalCount = 0;
                        for (int i = 0; i < gpts.Length; i++)
                        {
                            totalCount += gpts[i].Length;
                        }

                        // generiere einen zufälligen Index innerhalb des Geoobjektes.
                        int tryCrossing = Tools.NextRandomInt(0, totalCount);

                        // gehe die Polygone des Geoobjektes durch und teste ob der 
                        // zufällige Index im Polygon liegt. Wenn Ja, gebe das Element
                        // zurück.
                        for (int i = 0; i < gpts.Length; i++)
	                    {
                            // Maps the flat index onto part and vertex: with parts of 3 and 4
                            // vertices (totalCount 7) and index 5, part 0 is skipped (5 >= 3,
                            // index becomes 2) and gpts[1][2] is returned.
                            if (tryCrossing < gpts[i].Length)
                            {
                                return gpts[i][tryCrossing];
                            }
                            else
	                        {
		                        tryCrossing -= gpts[i].Length;
                            }
	                    }

                        // Reached only if the index lies past the end of every part.
                        return Point.Empty;
                    }
                // Only the first part gpts[0] is sampled; further parts of a point object are
                // never chosen.
                case LayerType.Point: 
                    unsafe
                    {
                        // wähle zufälliges Element innerhalb des geoobjektes.
                        return gpts[0][Tools.NextRandomInt(0, gpts[0].Length)];
                    }
                // Object layers and any other type have no sampled geometry here and get
                // Point.Empty.
                default: return Point.Empty;
            }
        }
        /// <summary>
        /// Batch form of GetGeoRandomPoint_Unsorted that returns count independent samples; the
        /// per-ring boxes are built once and reused across all samples and tries. Unsupported layer
        /// types return null rather than an array.
        /// </summary>
        internal Point[] GetGeoRandomPoints_Unsorted(int unsortedIndex, int count)
        {
            var bbox = GetGeoObjectBox_Unsorted_Impl(unsortedIndex);
            var go = GetGeoObject_Unsorted_Impl(unsortedIndex);
            var gpts = go.GetCoords();

            Point[] retPts = new Point[count];

            switch (_layerType)
            {
                case LayerType.Area:

                    // polyRec[i] holds the bounding box of ring i and serves as the pre-filter
                    // before PointInPolygon.
                    RECTANGLE[] polyRec = new RECTANGLE[gpts.Length];

                    for (int i = 0; i < gpts.Length; i++)
                    {
                        polyRec[i] = new RECTANGLE(Int32.MaxValue,
                                                               Int32.MinValue,
                                                               Int32.MinValue,
                                                               Int32.MaxValue);

                        for (int j = 0; j < gpts[i].Length; j++)
                        {
                            polyRec[i] = polyRec[i].AddL(gpts[i][j]);
                        }
                    }

                    for (int n = 0; n < count; n++)
                    {
                        // found records whether this sample succeeded within its 1000 tries; a
                        // failure affects only this slot.
                        bool found = false;

                        // versuche 1000 Mal an ein zufälliges Polygon innerhalb des
                        // übergeordneten Geoobjekts zu kommen.
                        for (int tries = 0; tries < 1000; tries++)
                        {
                            // zufälliger Punkt innerhalb von Bounding-Box, da TestPointInPolygon
                            // die Polygone des Geoobjekts modulo 2 zählt, müssen wir nur auf eine
                            // gerade Anzahl von Durchschneidungen testen.
                            var testPoint = bbox.GetRandomPoint();
                            bool innerCrossings = false;
                            for (int i = 0; i < gpts.Length; i++)
                            {
                                if (polyRec[i].IsPointInsideL(testPoint) && GeometryTools.PointInPolygon(testPoint, gpts[i]))
                                {
                                    innerCrossings = !innerCrossings;
                                }
                            }
                            // tryCrossing = 0, alle Durchschneidungen waren innerhalb oder 
                            // draußen (sollte immer gerade sein), string nicht von Backend::GeoPoints
                            // übernommen, denn Point[][][], also [Teil][Polygon][Punkt] wäre nicht
                            // performant.
                            if (innerCrossings)
                            {
                                retPts[n] = testPoint;
                                found = true;
                                break;
                            }
                        }

                        if (!found)
                        {
                            // Each failing sample falls back separately to the centroid, so the
                            // result may mix sampled points and centroid copies.
                            retPts[n] = GetGeoObjectCentroid_Unsorted_Impl(unsortedIndex);
                        }
                    }

                    return retPts;

                case LayerType.Line:
                    unsafe
                    {
                        // berechne die Gesamtanzahl die es in dem GeoObjekt gibt.
                        int totalCount = 0;
                        for (int i = 0; i < gpts.Length; i++)
                        {
                            totalCount += gpts[i].Length;
                        }

                        // Each sample draws its own flat vertex index, mapped to a part the same
                        // way as in GetGeoRandomPoint_Unsorted.
                        for (int n = 0; n < count; n++)
                        {
                            // generiere einen zufälligen Index innerhalb des Geoobjektes.
                            int tryCrossing = Tools.NextRandomInt(0, totalCount);

                            // gehe die Polygone des Geoobjektes durch und teste ob der 
                            // zufällige Index im Polygon liegt. Wenn Ja, gebe das Element
                            // zurück.
                            for (int i = 0; i < gpts.Length; i++)
                            {
                                if (tryCrossing < gpts[i].Length)
                                {
                                    // break leaves only the part loop; if no part matches,
                                    // retPts[n] keeps the default Point value.
                                    retPts[n] = gpts[i][tryCrossing];
                                    break;
                                }
                                else
                                {
                                    tryCrossing -= gpts[i].Length;
                                }
                            }
                        }
                        return retPts;
                    }

                case LayerType.Point:  
                    unsafe
                    {
                        for (int n = 0; n < count; n++)
                        {
                            // Draws from the first part only, like the single-point variant;
                            // samples may repeat.
                            retPts[n] = gpts[0][Tools.NextRandomInt(0, gpts[0].Length)];
                        }
                        return retPts;
                    }

                // null is returned only for unsupported types; count 0 on a supported type gives
                // an empty array.
                default: return null;
            }
        }

        /// <summary>
        /// Per-user view of this layer, kept in MultiUserManager under the project ID and the layer
        /// key and created on first access; no transaction or lock is taken.
        /// </summary>
        public IUserLayerView CurrentUserView
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
                UserLayerView ulv = (UserLayerView)MultiUserManager.GetUserObject(_project.ID, _key);
                if (ulv == null)
                {
                    ulv = new UserLayerView(this);
                    // Registered at once so later reads for the same project and key return this
                    // same instance.
                    MultiUserManager.SetUserObject(_project.ID, _key, ulv);
                }

                return ulv;
            }
        }
        /// <summary>
        /// Stores the given view for this layer's project and key through the _NoDispose setter,
        /// unlike the SetUserObject call that CurrentUserView uses when it creates a view.
        /// </summary>
        public void SetUserView(UserLayerView ulv)
        {
            MultiUserManager.SetUserObject_NoDispose(_project.ID, _key, ulv);
        }
        /// <summary>
        /// Inserts a geo object into a geo layer and returns its sorted index. Aggregated layers
        /// (those with a member column) and object layers are rejected before any transaction
        /// starts.
        /// </summary>
        public int InsertGeoObject(IGeoObject obj)
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
            if (_memberColumn != null)
                throw new InvalidOperationException("Err_CantInsertIntoAggregatedLayer");
            if (_layerType == LayerType.Object)
                throw new InvalidOperationException("Err_CantInsertGeoObjectIntoObjectLayer");
            
            Transaction t = StartAndGetTransaction("TA_InsertObject");
            try
            {
                WriteLock(t);

                // Capacity grows by one slot only when every physical slot holds a logical object;
                // otherwise the insert goes ahead without reallocating.
                if (LogicalObjectCount_Impl == PhysicalObjectCount_Impl)
                {  // volle Objektanzahl erreicht -> Reallocation durchführen
                    AllocationHint(PhysicalObjectCount_Impl + 1, -1, -1, -1);
                    ReallocMapLayers();
                }

                // The implementation returns an unsorted index, converted here because callers
                // work with sorted indices.
                int index = InsertGeoObject_Unsorted_Impl(obj, t);
                return UnsortedIndexToSortedIndex_Impl(index);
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
        /// Inserts a geo object whose geometry data is placed right after the last physical
        /// object's data and returns its sorted index. Unlike InsertGeoObject, capacity is grown by
        /// one on every call.
        /// </summary>
        public int AppendGeoObjectAfterLastUnsorted(IGeoObject obj)
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
            if (_memberColumn != null)
                throw new InvalidOperationException("Err_CantInsertIntoAggregatedLayer");
            if (_layerType == LayerType.Object)
                throw new InvalidOperationException("Err_CantInsertGeoObjectIntoObjectLayer");
            Transaction t = StartAndGetTransaction("TA_InsertObject");
            try
            {
                WriteLock(t);
                // Stays -1 for an empty layer; otherwise it is the end of the last object's data
                // relative to _allocData.GeoDataOffset, e.g. offset 1200, base 1000 and size 64
                // give 264.
                long geoDataFirstFree = -1;
                if (PhysicalObjectCount_Impl > 0)
                {
                    geoDataFirstFree =
                        GetInternalGeoObjectOffset_Unsorted_Impl(PhysicalObjectCount_Impl - 1)
                        - _allocData.GeoDataOffset
                        + GetGeoObjectSize_Unsorted_Impl(PhysicalObjectCount_Impl - 1);
                }
                // The position above is read before this reallocation and passed by ref, so
                // InsertGeoObject_Unsorted_Impl receives it and may update it.
                AllocationHint(PhysicalObjectCount_Impl + 1, -1, -1, -1);
                ReallocMapLayers();
                int index = InsertGeoObject_Unsorted_Impl(obj, t, ref geoDataFirstFree, -1);
                return UnsortedIndexToSortedIndex_Impl(index);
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
        /// Draws all object-layer elements when sortedIndices is null, else only those whose
        /// UnsortedIndex is in it; Array.BinarySearch needs that array sorted ascending, or matches
        /// can be missed.
        /// </summary>
        internal void DrawObjectLayer(DrawManager dm, DrawManagerBuffer dmBuffer, LayoutDisplayContext dc, MapLayer ml, int[] sortedIndices)
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            foreach (LayoutElement le in _elements)
            {
                if (sortedIndices == null || Array.BinarySearch(sortedIndices, le.UnsortedIndex) >= 0)
                    le.ObjLayer_Draw(dm, dmBuffer, dc, ml);
            }
        }
        /// <summary>
        /// Draws visible elements, or all when testInvisibleObjects is true, and appends each drawn
        /// element's UnsortedIndex to mapping; its position there is passed to ObjLayer_DrawIndex,
        /// so mapping[k] gives the unsorted index for draw index k.
        /// </summary>
        internal void DrawObjectLayerIndices(DrawManager dm, DrawManagerBuffer dmBuffer, LayoutDisplayContext dc, MapLayer ml, List<int> mapping, Boolean testInvisibleObjects)
        {
            if(_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
            foreach (LayoutElement le in _elements)
            {
                if (testInvisibleObjects || ml.IsObjectVisible_Impl(le.UnsortedIndex))
                {
                    int sortedIndex;
                    // Count and Add run under one lock on mapping, so the reserved position and
                    // the added entry stay paired when several callers share the list.
                    ThreadSync.Enter(mapping);
                    try
                    {
                        sortedIndex = mapping.Count;
                        mapping.Add(le.UnsortedIndex);
                    }
                    finally
                    {
                        ThreadSync.Exit(mapping);
                    }
                    le.ObjLayer_DrawIndex(dm, dmBuffer, dc, ml, sortedIndex);
                }
            }
        }
        /// <summary>
        /// Calls action with the UnsortedIndex of each element, in _elements order, that passes the
        /// visibility filter (skipped when testInvisibleObjects is true) and whose
        /// ObjLayer_IsInsideRegion check returns true.
        /// </summary>
        internal void ObjectLayerForEachObjectInsideRegion(DrawManager dm, DrawManagerBuffer dmBuffer, LayoutDisplayContext dc, MapLayer ml, GraphicObjectAction action, Boolean testInvisibleObjects)
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
            foreach (LayoutElement le in _elements)
            {
                if (testInvisibleObjects || ml.IsObjectVisible_Impl(le.UnsortedIndex))
                {
                    if (le.ObjLayer_IsInsideRegion(dm, dmBuffer, dc, ml))
                    {
                        action(le.UnsortedIndex);
                    }
                }
            }
        }
        
        /// <summary>
        /// Adds a rectangle element to an object layer from a rectangle in projection's coordinates
        /// and returns its sorted index; geo layers are rejected.
        /// </summary>
        public int AddRectangle(RectF mapRectangle, IProjection projection)
        {
            if(_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
            if(_layerType != LayerType.Object)
                throw new System.InvalidOperationException("Err_CantInsertElementIntoGeoLayer");

            Transaction tr = StartAndGetTransaction("TA_AddRectangleElement");

            try
            {
                WriteLock(tr);
                // The layer's state is saved in the transaction before the indices and structures
                // change.
                tr.SaveObjectMemento(this);

                int unstortedIndex = FirstFreeUnsortedIndex_Impl;
                // The new element takes the next sorted position, the current logical count, e.g.
                // 7 for a layer whose elements occupy 0 to 6.
                int sortedIndex = LogicalObjectCount_Impl;
                // The returned geometry tag is stored in the element and sent in the
                // ObjectsChanged range.
                int geometryTag = UpdateStructuresOnInsert(unstortedIndex, sortedIndex, tr);

                // The centre of mapRectangle is unprojected to a geo point, which then anchors the
                // size conversion.
                Point pt = projection.Unproject(new PointF((mapRectangle.Left + mapRectangle.Right) / 2.0f, (mapRectangle.Top + mapRectangle.Bottom) / 2.0f));
                // Width and height are scaled by a fixed factor and passed with the centre to the
                // length form of Unproject, giving sizes in the same units as pt.
                int widthWu = (int)projection.Unproject((float)(mapRectangle.AbsWidth * 180000000.0 / Math.PI / 6378.1372070312500), pt);
                int heightWu = (int)projection.Unproject((float)(mapRectangle.AbsHeight * 180000000.0 / Math.PI / 6378.1372070312500), pt);
                // Integer halves put an odd remainder on the right and bottom: widthWu 5 gives
                // pt.X - 2 to pt.X + 3, heightWu 5 gives pt.Y + 2 down to pt.Y - 3, with top above
                // bottom.
                RECTANGLE rect = new RECTANGLE(pt.X - widthWu / 2, pt.Y + heightWu / 2, pt.X + (widthWu + 1) / 2, pt.Y - (heightWu + 1) / 2);

                RectangleElement le = new RectangleElement(this, null, null, geometryTag, rect, unstortedIndex);
                _elements.Add(le);
                // The layer box is extended in DefaultProjection, not in the projection argument
                // used to place the element.
                ObjLayer_ExtendBoundingBox(le.GetMapRectangle(DefaultProjection));

                // Only the after-change event (true) is fired, carrying the new unsorted index,
                // sorted index and tag.
                EventHub.FireEvent(tr, this, EventHub.EventType.ObjectsChanged, true, new EventHub.ObjectRange(unstortedIndex, sortedIndex, geometryTag));

                return sortedIndex;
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
        /// Same steps as AddRectangle, with roundRadius converted by the same scale factor and
        /// Unproject call into the element's corner radius.
        /// </summary>
        public int AddRoundedRectangle(RectF mapRectangle, float roundRadius, IProjection projection)
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
            if (_layerType != LayerType.Object)
                throw new System.InvalidOperationException("Err_CantInsertElementIntoGeoLayer");
            Transaction tr = StartAndGetTransaction("TA_AddRoundedRectangleElement");

            try
            {
                WriteLock(tr);
                tr.SaveObjectMemento(this);

                int unstortedIndex = FirstFreeUnsortedIndex_Impl;
                int sortedIndex = LogicalObjectCount_Impl;
                int geometryTag = UpdateStructuresOnInsert(unstortedIndex, sortedIndex, tr);

                Point pt = projection.Unproject(new PointF((mapRectangle.Left + mapRectangle.Right) / 2.0f, (mapRectangle.Top + mapRectangle.Bottom) / 2.0f));
                int widthWu = (int)projection.Unproject((float)(mapRectangle.AbsWidth * 180000000.0 / Math.PI / 6378.1372070312500), pt);
                int heightWu = (int)projection.Unproject((float)(mapRectangle.AbsHeight * 180000000.0 / Math.PI / 6378.1372070312500), pt);
                int roundRadiusInWU = (int)projection.Unproject((float)(roundRadius * 180000000.0 / Math.PI / 6378.1372070312500), pt);
                RECTANGLE rect = new RECTANGLE(pt.X - widthWu / 2, pt.Y + heightWu / 2, pt.X + (widthWu + 1) / 2, pt.Y - (heightWu + 1) / 2);

                RectangleElement le = new RectangleElement(this, null, null, geometryTag, rect, roundRadiusInWU, unstortedIndex);
                _elements.Add(le);
                ObjLayer_ExtendBoundingBox(le.GetMapRectangle(DefaultProjection));

                EventHub.FireEvent(tr, this, EventHub.EventType.ObjectsChanged, true, new EventHub.ObjectRange(unstortedIndex, sortedIndex, geometryTag));

                return sortedIndex;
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
        /// Same steps as AddRectangle, creating an EllipseElement in the computed rectangle.
        /// </summary>
        public int AddEllipse(RectF mapRectangle, IProjection projection)
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
            if (_layerType != LayerType.Object)
                throw new System.InvalidOperationException("Err_CantInsertElementIntoGeoLayer");
            Transaction tr = StartAndGetTransaction("TA_AddEllipseElement");

            try
            {
                WriteLock(tr);
                tr.SaveObjectMemento(this);

                int unstortedIndex = FirstFreeUnsortedIndex_Impl;
                int sortedIndex = LogicalObjectCount_Impl;
                int geometryTag = UpdateStructuresOnInsert(unstortedIndex, sortedIndex, tr);

                Point pt = projection.Unproject(new PointF((mapRectangle.Left + mapRectangle.Right) / 2.0f, (mapRectangle.Top + mapRectangle.Bottom) / 2.0f));
                int widthWu = (int)projection.Unproject((float)(mapRectangle.AbsWidth * 180000000.0 / Math.PI / 6378.1372070312500), pt);
                int heightWu = (int)projection.Unproject((float)(mapRectangle.AbsHeight * 180000000.0 / Math.PI / 6378.1372070312500), pt);

                RECTANGLE rect = new RECTANGLE(pt.X - widthWu / 2, pt.Y + heightWu / 2, pt.X + (widthWu + 1) / 2, pt.Y - (heightWu + 1) / 2);

                EllipseElement le = new EllipseElement(this, null, null, geometryTag, rect, unstortedIndex);
                _elements.Add(le);
                ObjLayer_ExtendBoundingBox(le.GetMapRectangle(DefaultProjection));

                EventHub.FireEvent(tr, this, EventHub.EventType.ObjectsChanged, true, new EventHub.ObjectRange(unstortedIndex, sortedIndex, geometryTag));
                return sortedIndex;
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
        /// Adds a polygon element from geo points taken as given, with no projection or size
        /// conversion, and returns its sorted index.
        /// </summary>
        public int AddPolygon(Point[] geoPoints)
        {
            if(_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
            if (_layerType != LayerType.Object)
                throw new System.InvalidOperationException("Err_CantInsertElementIntoGeoLayer");
            Transaction tr = StartAndGetTransaction("TA_AddPolygonElement");

            try
            {
                WriteLock(tr);
                tr.SaveObjectMemento(this);

                int unstortedIndex = FirstFreeUnsortedIndex_Impl;
                int sortedIndex = LogicalObjectCount_Impl;
                int geometryTag = UpdateStructuresOnInsert(unstortedIndex, sortedIndex, tr);

                PolygonElement le = new PolygonElement(this, null, null, geometryTag, geoPoints, unstortedIndex);
                _elements.Add(le);
                ObjLayer_ExtendBoundingBox(le.GetMapRectangle(DefaultProjection));

                EventHub.FireEvent(tr, this, EventHub.EventType.ObjectsChanged, true, new EventHub.ObjectRange(unstortedIndex, sortedIndex, geometryTag));

                return sortedIndex;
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
        /// Polyline counterpart of AddPolygon, storing geoPoints unchanged in a PolylineElement.
        /// </summary>
        public int AddPolyline(Point[] geoPoints)
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
            if (_layerType != LayerType.Object)
                throw new System.InvalidOperationException("Err_CantInsertElementIntoGeoLayer");
            Transaction tr = StartAndGetTransaction("TA_AddPolylineElement");

            try
            {
                WriteLock(tr);
                tr.SaveObjectMemento(this);

                int unstortedIndex = FirstFreeUnsortedIndex_Impl;
                int sortedIndex = LogicalObjectCount_Impl;
                int geometryTag = UpdateStructuresOnInsert(unstortedIndex, sortedIndex, tr);

                PolylineElement le = new PolylineElement(this, null, null, geometryTag, geoPoints, unstortedIndex);
                _elements.Add(le);
                ObjLayer_ExtendBoundingBox(le.GetMapRectangle(DefaultProjection));

                EventHub.FireEvent(tr, this, EventHub.EventType.ObjectsChanged, true, new EventHub.ObjectRange(unstortedIndex, sortedIndex, geometryTag));

                return sortedIndex;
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
        /// Short form that passes headingLevel -1 to the full overload.
        /// </summary>
        public int AddText(RectF mapRectangle, IProjection projection, string text, FontDescription font)
        {
            return AddText(mapRectangle, projection, text, font, -1);
        }

        /// <summary>
        /// Adds a text element with text and font in a rectangle computed as in AddRectangle;
        /// headingLevel is handed to the element unchanged.
        /// </summary>
        public int AddText(RectF mapRectangle, IProjection projection, string text, FontDescription font, int headingLevel)
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
            if (_layerType != LayerType.Object)
                throw new System.InvalidOperationException("Err_CantInsertElementIntoGeoLayer");
            Transaction tr = StartAndGetTransaction("TA_AddTextElement");

            try
            {
                WriteLock(tr);
                tr.SaveObjectMemento(this);

                int unstortedIndex = FirstFreeUnsortedIndex_Impl;
                int sortedIndex = LogicalObjectCount_Impl;
                int geometryTag = UpdateStructuresOnInsert(unstortedIndex, sortedIndex, tr);

                Point pt = projection.Unproject(new PointF((mapRectangle.Left + mapRectangle.Right) / 2.0f, (mapRectangle.Top + mapRectangle.Bottom) / 2.0f));
                int widthWu = (int)projection.Unproject((float)(mapRectangle.AbsWidth * 180000000.0 / Math.PI / 6378.1372070312500), pt);
                int heightWu = (int)projection.Unproject((float)(mapRectangle.AbsHeight * 180000000.0 / Math.PI / 6378.1372070312500), pt);

                RECTANGLE rect = new RECTANGLE(pt.X - widthWu / 2, pt.Y + heightWu / 2, pt.X + (widthWu + 1) / 2, pt.Y - (heightWu + 1) / 2);

                TextElement le = new TextElement(this, null, null, geometryTag, rect, text, font, unstortedIndex, headingLevel);
                _elements.Add(le);
                ObjLayer_ExtendBoundingBox(le.GetMapRectangle(DefaultProjection));

                EventHub.FireEvent(tr, this, EventHub.EventType.ObjectsChanged, true, new EventHub.ObjectRange(unstortedIndex, sortedIndex, geometryTag));
                return sortedIndex;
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
        /// Adds an image element from raw bytes: the bytes become an exclusive project resource,
        /// and Page.ShrinkRectangle adjusts the rectangle for that resource before the element is
        /// built.
        /// </summary>
        public int AddImage(RectF mapRectangle, IProjection projection, Byte[] rawData)
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
            if (_layerType != LayerType.Object)
                throw new System.InvalidOperationException("Err_CantInsertElementIntoGeoLayer");
            Transaction tr = StartAndGetTransaction("TA_AddImageElement");

            try
            {
                WriteLock(tr);
                tr.SaveObjectMemento(this);

                int unstortedIndex = FirstFreeUnsortedIndex_Impl;
                int sortedIndex = LogicalObjectCount_Impl;
                int geometryTag = UpdateStructuresOnInsert(unstortedIndex, sortedIndex, tr);

                Point pt = projection.Unproject(new PointF((mapRectangle.Left + mapRectangle.Right) / 2.0f, (mapRectangle.Top + mapRectangle.Bottom) / 2.0f));
                int widthWu = (int)projection.Unproject((float)(mapRectangle.AbsWidth * 180000000.0 / Math.PI / 6378.1372070312500), pt);
                int heightWu = (int)projection.Unproject((float)(mapRectangle.AbsHeight * 180000000.0 / Math.PI / 6378.1372070312500), pt);

                RECTANGLE rect = new RECTANGLE(pt.X - widthWu / 2, pt.Y + heightWu / 2, pt.X + (widthWu + 1) / 2, pt.Y - (heightWu + 1) / 2);

                // The resource is created after the indices and tag are taken, unlike the filename
                // overload, which creates it first.
                EmbeddedResource res = (EmbeddedResource)_project.AddExclusiveResource(rawData);
                rect = Page.ShrinkRectangle(rect, res);
                ImageElement le = new ImageElement(this, null, null, geometryTag, rect, res, unstortedIndex);

                _elements.Add(le);
                ObjLayer_ExtendBoundingBox(le.GetMapRectangle(DefaultProjection));

                EventHub.FireEvent(tr, this, EventHub.EventType.ObjectsChanged, true, new EventHub.ObjectRange(unstortedIndex, sortedIndex, geometryTag));
                return sortedIndex;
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
        /// Filename form of AddImage; the resource is added before any index is reserved, so a
        /// failure there happens before UpdateStructuresOnInsert runs.
        /// </summary>
        public int AddImage(RectF mapRectangle, IProjection projection, string filename)
        {
            if (_disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
            if (_layerType != LayerType.Object)
                throw new System.InvalidOperationException("Err_CantInsertElementIntoGeoLayer");
            Transaction tr = StartAndGetTransaction("TA_AddImageElement");

            try
            {
                WriteLock(tr);
                tr.SaveObjectMemento(this);

                EmbeddedResource res = (EmbeddedResource)_project.AddExclusiveResource(filename);
                int unstortedIndex = FirstFreeUnsortedIndex_Impl;
                int sortedIndex = LogicalObjectCount_Impl;
                int geometryTag = UpdateStructuresOnInsert(unstortedIndex, sortedIndex, tr);

                Point pt = projection.Unproject(new PointF((mapRectangle.Left + mapRectangle.Right) / 2.0f, (mapRectangle.Top + mapRectangle.Bottom) / 2.0f));
                int widthWu = (int)projection.Unproject((float)(mapRectangle.AbsWidth * 180000000.0 / Math.PI / 6378.1372070312500), pt);
                int heightWu = (int)projection.Unproject((float)(mapRectangle.AbsHeight * 180000000.0 / Math.PI / 6378.1372070312500), pt);

                RECTANGLE rect = new RECTANGLE(pt.X - widthWu / 2, pt.Y + heightWu / 2, pt.X + (widthWu + 1) / 2, pt.Y - (heightWu + 1) / 2);

                rect = Page.ShrinkRectangle(rect, res);
                ImageElement le = new ImageElement(this, null, null, geometryTag, rect, res, unstortedIndex);

                _elements.Add(le);
                ObjLayer_ExtendBoundingBox(le.GetMapRectangle(DefaultProjection));

                EventHub.FireEvent(tr, this, EventHub.EventType.ObjectsChanged, true, new EventHub.ObjectRange(unstortedIndex, sortedIndex, geometryTag));
                return sortedIndex;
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
    }
}
