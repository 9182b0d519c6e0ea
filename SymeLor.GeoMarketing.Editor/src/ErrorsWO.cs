/*
 * Models three kinds of geometry error on the tracker's layer and lets the editor measure, draw,
 * zoom to and auto-correct each one: an empty hole part, an enclave part that belongs inside
 * another object, and a pair of duplicate objects. Each error keeps pairs in _involvedObjects
 * whose element 0 is the layer's integer key and element 1 an unsorted object index; hole and
 * enclave errors also keep part indices. Every layer access opens a transaction, takes a read or
 * write lock, rolls back and rethrows on an exception, and commits in finally. Early returns for
 * deleted or grouped objects, or for part indices past PartCount, also pass through that commit.
 * Edits are written back at the sorted index converted from the stored unsorted one.
 */
using System;
using System.Drawing;
using System.Collections.Generic;

using SymeLor.GeoMarketing.Backend;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Interfaces.Editor;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.LowLevelBackend;

namespace SymeLor.GeoMarketing.Editor
{
    /// <summary>
    /// Error for one part of one object; its fix drops that part from the object.
    /// </summary>
    class EmptyHoleError : EditorError
    {
        /// <summary>
        /// Index into the object's part array; checked against PartCount before each use because
        /// the object may have changed since detection.
        /// </summary>
        int _partIndex;

        /// <summary>
        /// Stores a single involved pair: the tracked layer's integer key and the object's unsorted
        /// index.
        /// </summary>
        public EmptyHoleError(ErrorTracker tracker, int id,
                              int objectIndex, int partIndex)
            : base(tracker, id, ErrorTypes.EmptyHole,
                   new PairOf<int>[] {new PairOf<int>(
                    Tools.GetIntKey(tracker.TrackedLayer.Key),objectIndex)})
        {
            _partIndex = partIndex;
        }

        /// <summary>
        /// Box of the offending part only, not of the whole object; empty when the object is gone
        /// or the part index is out of range.
        /// </summary>
        public override BoundingBox BoundingBox
        {
            get
            {
                Layer layer = _tracker.TrackedLayer as Layer;

                layer.StartAndGetTransaction(null);

                try
                {
                    // Reads happen under the read lock inside the transaction opened above, so the
                    // object cannot change between the deletion check and GetCoords.
                    layer.ReadLock();
                    int ind = _involvedObjects[0][1];

                    if (layer.IsDeletedOrGrouped_Impl(ind))
                    {
                        return BoundingBox.CreateEmptyBoundingBox();
                    }
                    IGeoObject go = layer.GetGeoObject_Unsorted_Impl(ind);
                    if (_partIndex >= go.PartCount)
                    {
                        return BoundingBox.CreateEmptyBoundingBox();
                    }
                    BoundingBox box = new BoundingBox(go.GetCoords(_partIndex));
                    return box;
                }
                catch
                {
                    // An exception rolls back here, is rethrown, and then still reaches the
                    // finally block.
                    layer.RollbackTransaction();
                    throw;
                }
                finally
                {
                    layer.CommitTransaction();
                }
            }
        }

        /// <summary>
        /// Loads the single part into the draw buffer as map geometry and draws it; returns without
        /// drawing when the object or part no longer exists.
        /// </summary>
        unsafe internal override void Draw(BoundingBox geoBox,
                                            DrawManager dm,
                                            DrawManagerBuffer dmBuffer,
                                            int safeGeoDistance)
        {
            Layer layer = _tracker.TrackedLayer as Layer;

            layer.StartAndGetTransaction(null);

            try
            {
                layer.ReadLock();
                int ind = _involvedObjects[0][1];

                if (layer.IsDeletedOrGrouped_Impl(ind))
                {
                    return;
                }
                IGeoObject go = layer.GetGeoObject_Unsorted_Impl(ind);
                if (_partIndex >= go.PartCount)
                {
                    return;
                }

                dm.LayerType = LayerType.eMap;
                dm.ClearObject(dmBuffer);

                Point[] geoPoints = go.GetCoords(_partIndex);
                // The point array is pinned only for the AddGeoPoints call, so the pointer must
                // not be kept beyond this block.
                fixed (Point*
                       ppPolyPoints = geoPoints)
                {
                    dm.AddGeoPoints(ppPolyPoints, geoPoints.Length, dmBuffer);
                }                

                dm.DrawObject(0, -1, -1, dmBuffer);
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

        /// <summary>
        /// Reads the BoundingBox property, which opens and commits its own transaction on each
        /// call.
        /// </summary>
        public override bool CanShow
        {
            get { return !BoundingBox.IsEmpty(); }
        }

        ///<summary>
        /// Returns a Rectangle which should be showed, when error with
        /// rectangle-corrdinates are give (for example KeyValues,mergekeys etc.)
        ///</summary>
        public override RECTANGLE GetFitRectangle(Layer l, Map editorMap)
        {
            // Reads the layer passed in without opening a transaction or taking a lock, unlike the
            // other members.
            int ind = _involvedObjects[0][1];
            // Starts from Int32 extreme values; this untouched rectangle is what comes back when
            // the object is deleted or the part is missing.
            RECTANGLE rect = new RECTANGLE(Int32.MaxValue,
                                           Int32.MinValue,
                                           Int32.MinValue,
                                           Int32.MaxValue);

            if (l.IsDeletedOrGrouped_Impl(ind))
            {
                return rect;
            }
            IGeoObject go = l.GetGeoObject_Unsorted_Impl(ind);
            if (_partIndex >= go.PartCount)
            {
                return rect;
            }
            Point[] points = go.GetCoords(_partIndex);

            bool success = true;

            foreach (Point p in points)
            {
                rect = rect.AddL(editorMap.GeoToLayout(p, out success));
            }
            // Pads by the full width and height on every side, so the view is three times the
            // hole's size: a hole 40 units wide spans 120 after Left -= 40 and Right += 40. Top is
            // raised and Bottom lowered by the height.
            int xDif = rect.AbsWidth;
            int yDif = rect.AbsHeight;
            rect.Left -= xDif;
            rect.Right += xDif;
            rect.Top += yDif;
            rect.Bottom -= yDif;

            return rect;
        }

        public override bool CanAutoCorrect
        {
            get { return true; }
        }

        /// <summary>
        /// Deletes the hole by rebuilding the object from its remaining parts under a write lock in
        /// a transaction named TA_Autocorrect.
        /// </summary>
        public override void AutoCorrect()
        {
            Layer layer = _tracker.TrackedLayer as Layer;
            Transaction trans = layer.StartAndGetTransaction("TA_Autocorrect");

            try
            {
                layer.WriteLock(trans);
                int ind = _involvedObjects[0][1];

                if (layer.IsDeletedOrGrouped_Impl(ind))
                {
                    return;
                }
                IGeoObject go = layer.GetGeoObject_Unsorted_Impl(ind);
                if (_partIndex >= go.PartCount)
                {
                    return;
                }

                // Copies the part array into a list so one entry can be removed; for parts [outer,
                // hole, hole2] and _partIndex 1 the result is [outer, hole2].
                List<Point[]> parts = new List<Point[]>(go.GetCoords());
                parts.RemoveAt(_partIndex);

                // The rebuilt object keeps the old centroid rather than computing a new one.
                UnboundGeoObject ugo = new UnboundGeoObject(parts.ToArray(), go.Centroid);

                layer.SetGeoObject(layer.UnsortedIndexToSortedIndex_Impl(ind), ugo);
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

        public override bool UsesMarkAndDelete
        {
            get { return true; }
        }

        /// <summary>
        /// Hole errors are never rechecked here.
        /// </summary>
        public override bool StillValid()
        {
            return false; //assuming nobody improves this check
        }

        /// <summary>
        /// Casts directly, so err must be an EmptyHoleError; matches on object index and part index
        /// only, not on the layer key.
        /// </summary>
        public override bool IsIdentical(EditorError err)
        {
            EmptyHoleError eh = (EmptyHoleError)err;
            return eh._involvedObjects[0][1] == _involvedObjects[0][1] &&
                   eh._partIndex == _partIndex;
        }
    }


    /// <summary>
    /// Error for a part of one object that lies in a part of another object; the fix copies the
    /// part into the containing object.
    /// </summary>
    class InvalidEnclaveError : EditorError
    {
        /// <summary>
        /// Part of the enclave object, the first involved pair.
        /// </summary>
        int _partIndex;
        /// <summary>
        /// Part of the containing object, the second involved pair.
        /// </summary>
        int _containingPartIndex;

        public InvalidEnclaveError(ErrorTracker tracker, int id,
                                   int objectIndex, int partIndex,
                                   int containingObjectIndex, int containingPartIndex)
            : base(tracker, id, ErrorTypes.InvalidEnclave,
                   new PairOf<int>[] {
                      new PairOf<int>(Tools.GetIntKey(tracker.TrackedLayer.Key),
                                      objectIndex),
                      new PairOf<int>(Tools.GetIntKey(tracker.TrackedLayer.Key),
                                      containingObjectIndex)})
        {
            _partIndex = partIndex;
            _containingPartIndex = containingPartIndex;
        }

        /// <summary>
        /// Measures the enclave part of the first object, not the containing part.
        /// </summary>
        public override BoundingBox BoundingBox
        {
            get
            {
                Layer layer = _tracker.TrackedLayer as Layer;

                layer.StartAndGetTransaction(null);

                try
                {
                    layer.ReadLock();
                    int ind = _involvedObjects[0][1];

                    if (layer.IsDeletedOrGrouped_Impl(ind))
                    {
                        return BoundingBox.CreateEmptyBoundingBox();
                    }
                    IGeoObject go = layer.GetGeoObject_Unsorted_Impl(ind);
                    if (_partIndex >= go.PartCount)
                    {
                        return BoundingBox.CreateEmptyBoundingBox();
                    }
                    BoundingBox box = new BoundingBox(go.GetCoords(_partIndex));
                    return box;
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

        unsafe internal override void Draw(BoundingBox geoBox,
                                            DrawManager dm,
                                            DrawManagerBuffer dmBuffer,
                                            int safeGeoDistance)
        {
            Layer layer = _tracker.TrackedLayer as Layer;

            layer.StartAndGetTransaction(null);

            try
            {
                layer.ReadLock();
                int ind = _involvedObjects[0][1];

                if (layer.IsDeletedOrGrouped_Impl(ind))
                {
                    return;
                }
                IGeoObject go = layer.GetGeoObject_Unsorted_Impl(ind);
                if (_partIndex >= go.PartCount)
                {
                    return;
                }

                dm.LayerType = LayerType.eMap;
                dm.ClearObject(dmBuffer);

                Point[] geoPoints = go.GetCoords(_partIndex);
                fixed (Point*
                       ppPolyPoints = geoPoints)
                {
                    dm.AddGeoPoints(ppPolyPoints, geoPoints.Length, dmBuffer);
                }

                dm.DrawObject(0, -1, -1, dmBuffer);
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

        public override bool CanShow
        {
            get { return !BoundingBox.IsEmpty(); }
        }

        ///<summary>
        /// Returns a Rectangle which should be showed, when error with
        /// rectangle-corrdinates are give (for example KeyValues,mergekeys etc.)
        ///</summary>
        public override RECTANGLE GetFitRectangle(Layer l, Map editorMap)
        {
            // Unlike BoundingBox and Draw, zooms to the containing object's part, using the second
            // involved pair.
            int ind = _involvedObjects[1][1];
            RECTANGLE rect = new RECTANGLE(Int32.MaxValue,
                                           Int32.MinValue,
                                           Int32.MinValue,
                                           Int32.MaxValue);

            if (l.IsDeletedOrGrouped_Impl(ind))
            {
                return rect;
            }
            IGeoObject go = l.GetGeoObject_Unsorted_Impl(ind);
            if (_containingPartIndex >= go.PartCount)
            {
                return rect;
            }
            Point[] points = go.GetCoords(_containingPartIndex);

            bool success = true;

            foreach (Point p in points)
            {
                rect = rect.AddL(editorMap.GeoToLayout(p, out success));
            }
            int xDif = rect.AbsWidth;
            int yDif = rect.AbsHeight;
            // Pads by a tenth of the size on each side using integer division: width 40 gives 4
            // per side (48 in total), while a width under 10 gives no padding.
            rect.Left -= (xDif / 10);
            rect.Right += (xDif / 10);
            rect.Top += (yDif / 10);
            rect.Bottom -= (yDif / 10);

            return rect;
        }

        public override bool CanAutoCorrect
        {
            get { return true; }
        }

        /// <summary>
        /// Both objects are validated before any change; if either is deleted or grouped, or either
        /// part index is out of range, nothing is written.
        /// </summary>
        public override void AutoCorrect()
        {
            Layer layer = _tracker.TrackedLayer as Layer;
            Transaction trans = layer.StartAndGetTransaction("TA_Autocorrect");

            try
            {
                layer.WriteLock(trans);
                int ind = _involvedObjects[0][1];

                if (layer.IsDeletedOrGrouped_Impl(ind))
                {
                    return;
                }
                IGeoObject go = layer.GetGeoObject_Unsorted_Impl(ind);
                if (_partIndex >= go.PartCount)
                {
                    return;
                }

                // Coordinates of the enclave part are taken before go is reassigned to the
                // containing object.
                Point[] points = go.GetCoords(_partIndex);


                int containingInd = _involvedObjects[1][1];

                if (layer.IsDeletedOrGrouped_Impl(containingInd))
                {
                    return;
                }
                go = layer.GetGeoObject_Unsorted_Impl(containingInd);
                if (_containingPartIndex >= go.PartCount)
                {
                    return;
                }

                List<Point[]> parts = new List<Point[]>(go.GetCoords());
                // Inserts directly after the containing part: for parts [outer0, hole1] and
                // _containingPartIndex 0 the result is [outer0, enclave, hole1]. The enclave's own
                // object is not modified here.
                parts.Insert(_containingPartIndex + 1, points);

                UnboundGeoObject ugo = new UnboundGeoObject(parts.ToArray(), go.Centroid);

                // Only the containing object is replaced.
                layer.SetGeoObject(layer.UnsortedIndexToSortedIndex_Impl(containingInd), ugo);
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

        public override bool UsesMarkAndDelete
        {
            get { return true; }
        }

        public override bool StillValid()
        {
            return false; //assuming nobody improves this check
        }

        /// <summary>
        /// Casts directly to InvalidEnclaveError; all four indices must match, both object indices
        /// and both part indices.
        /// </summary>
        public override bool IsIdentical(EditorError err)
        {
            InvalidEnclaveError ie = (InvalidEnclaveError)err;
            return ie._involvedObjects[0][1] == _involvedObjects[0][1] &&
                   ie._partIndex == _partIndex &&
                   ie._involvedObjects[1][1] == _involvedObjects[1][1] &&
                   ie._containingPartIndex == _containingPartIndex;
        }
    }


    /// <summary>
    /// Error for two objects on the same layer with equal coordinates; the fix deletes one of them.
    /// </summary>
    class DuplicateObjectError : EditorError
    {
        public DuplicateObjectError(ErrorTracker tracker, int id,
                                    PairOf<int> objectIndices)
            : base(tracker, id, ErrorTypes.DuplicateObject,
                   new PairOf<int>[2])
        {
            // Both pairs carry the same layer key. Ordering the indices lets AutoCorrect always
            // delete the higher one and IsIdentical match (5,3) with (3,5). Equal indices take the
            // else branch and give the same result.
            _involvedObjects[0][0] = _involvedObjects[1][0] = Tools.GetIntKey(tracker.TrackedLayer.Key);
            //Das kleinere muss immer zuerst kommen! (0 vor 1)
            if (objectIndices[0] < objectIndices[1])
            {
                _involvedObjects[0][1] = objectIndices[0];
                _involvedObjects[1][1] = objectIndices[1];
            }
            else
            {
                _involvedObjects[0][1] = objectIndices[1];
                _involvedObjects[1][1] = objectIndices[0];
            }
        }

        /// <summary>
        /// Returns the stored box of the first object only, since both objects share the same
        /// coordinates.
        /// </summary>
        public override BoundingBox BoundingBox
        {
            get
            {
                Layer layer = _tracker.TrackedLayer as Layer;

                layer.StartAndGetTransaction(null);

                try
                {
                    layer.ReadLock();
                    int ind = _involvedObjects[0][1];

                    if (layer.IsDeletedOrGrouped_Impl(ind))
                    {
                        return BoundingBox.CreateEmptyBoundingBox();
                    }

                    return layer.GetGeoObjectBox_Unsorted_Impl(ind);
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

        unsafe internal override void Draw(BoundingBox geoBox,
                                            DrawManager dm,
                                            DrawManagerBuffer dmBuffer,
                                            int safeGeoDistance)
        {
            Layer layer = _tracker.TrackedLayer as Layer;

            layer.StartAndGetTransaction(null);

            try
            {
                layer.ReadLock();
                int ind = _involvedObjects[0][1];

                if (layer.IsDeletedOrGrouped_Impl(ind))
                {
                    return;
                }
                IGeoObject go = layer.GetGeoObject_Unsorted_Impl(ind);

                // Draws with the tracked layer's own type rather than map type, because the whole
                // object is shown.
                dm.LayerType = _tracker.TrackedLayer.Type;
                dm.ClearObject(dmBuffer);

                // Adds every part to the same buffer before a single DrawObject call, so holes are
                // drawn together with the outer ring.
                Point[][] geoPointss = go.GetCoords();
                foreach (Point[] geoPoints in geoPointss)
                {
                    fixed (Point*
                           ppPolyPoints = geoPoints)
                    {
                        dm.AddGeoPoints(ppPolyPoints, geoPoints.Length, dmBuffer);
                    }
                }
                dm.DrawObject(0, -1, -1, dmBuffer);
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

        public override bool CanShow
        {
            get { return !BoundingBox.IsEmpty(); }
        }

        ///<summary>
        /// Returns a Rectangle which should be showed, when error with
        /// rectangle-corrdinates are give (for example KeyValues,mergekeys etc.)
        ///</summary>
        public override RECTANGLE GetFitRectangle(Layer l, Map editorMap)
        {
            int ind = _involvedObjects[0][1];
            RECTANGLE rect = new RECTANGLE(Int32.MaxValue,
                                           Int32.MinValue,
                                           Int32.MinValue,
                                           Int32.MaxValue);

            if (l.IsDeletedOrGrouped_Impl(ind))
            {
                return rect;
            }
            IGeoObject go = l.GetGeoObject_Unsorted_Impl(ind);
            Point[][] points = go.GetCoords();
            bool success = true;

            foreach (Point[] ps in points)
            {
                foreach (Point p in ps)
                {
                    rect = rect.AddL(editorMap.GeoToLayout(p, out success));
                }
            }
            int xDif = rect.AbsWidth;
            int yDif = rect.AbsHeight;
            rect.Left -= (xDif / 10);
            rect.Right += (xDif / 10);
            rect.Top += (yDif / 10);
            rect.Bottom -= (yDif / 10);

            return rect;
        }

        public override bool CanAutoCorrect
        {
            get { return true; }
        }

        public override void AutoCorrect()
        {
            Layer layer = _tracker.TrackedLayer as Layer;
            Transaction trans = layer.StartAndGetTransaction("TA_Autocorrect");

            try
            {
                layer.WriteLock(trans);
                // Deletes the second, higher-indexed object and keeps the lower one.
                int ind = _involvedObjects[1][1];

                if (layer.IsDeletedOrGrouped_Impl(ind))
                {
                    return;
                }
                // The delete call needs both the sorted and the unsorted index of the same object.
                int sInd = layer.UnsortedIndexToSortedIndex_Impl(ind);

                layer.DeleteGeoObject_Unsorted_Impl(sInd, ind, trans);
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

        /// <summary>
        /// Exact, order-sensitive comparison part by part and point by point. The same ring started
        /// at a different vertex is not a duplicate. Two empty part arrays count as duplicates.
        /// </summary>
        public static bool IsDuplicate(Point[][] coords1, Point[][] coords2)
        {
            if (coords1.Length != coords2.Length)
            {
                return false;
            }
            for (int i = 0; i < coords1.Length; i++)
            {
                if (coords1[i].Length != coords2[i].Length)
                {
                    return false;
                }
                for (int j = 0; j < coords1[i].Length; j++)
                {
                    if (!(coords1[i][j].Equals(coords2[i][j])))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Duplicates are rechecked through StillValid rather than tracked with mark and delete.
        /// </summary>
        public override bool UsesMarkAndDelete
        {
            get { return false; }
        }

        /// <summary>
        /// Still valid only while both objects exist, neither is grouped, and their coordinates
        /// still match under IsDuplicate.
        /// </summary>
        public override bool StillValid()
        {
            Layer layer = _tracker.TrackedLayer as Layer;

            Transaction trans = layer.StartAndGetTransaction(null);

            try
            {
                layer.ReadLock(trans);
                int ind1 = _involvedObjects[0][1];

                if (layer.IsDeletedOrGrouped_Impl(ind1))
                {
                    return false;
                }
                int ind2 = _involvedObjects[1][1];
                if (layer.IsDeletedOrGrouped_Impl(ind2))
                {
                    return false;
                }

                IGeoObject go1 = layer.GetGeoObject_Unsorted_Impl(ind1);
                IGeoObject go2 = layer.GetGeoObject_Unsorted_Impl(ind2);

                Point[][] coords1 = go1.GetCoords();
                Point[][] coords2 = go2.GetCoords();

                return IsDuplicate(coords1, coords2);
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

        /// <summary>
        /// Casts directly to DuplicateObjectError; works because the constructor stores the indices
        /// in ascending order.
        /// </summary>
        public override bool IsIdentical(EditorError err)
        {
            DuplicateObjectError det = (DuplicateObjectError)err;
            return _involvedObjects[0][1] == det.InvolvedObjects[0][1] &&
                   _involvedObjects[1][1] == det.InvolvedObjects[1][1];
        }
    }
}
