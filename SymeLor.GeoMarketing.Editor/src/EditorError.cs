using System;
using System.Collections.Generic;
using System.Drawing;
using SymeLor.GeoMarketing.Backend;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Interfaces.Editor;

namespace SymeLor.GeoMarketing.Editor
{
    /// <summary>
    /// The base class for all validation errors. An inheritor of this class must implement all abstract members of the class as well as the 
    /// two constructors creating either an error from an error description string or by creating a new error.
    /// </summary>
    public abstract class EditorError : IEditorError
    {
        /// <summary>
        /// The containing tracker instance
        /// </summary>
        protected ErrorTracker _tracker;
        /// <summary>
        /// The id number of the error in its containing tracker instance
        /// </summary>
        protected int _id;
        /// <summary>
        /// the error type
        /// </summary>
        protected ErrorTypes _type;
        /// <summary>
        /// a description of the involved objects
        /// </summary>
        protected PairOf<int>[] _involvedObjects;
        /// <summary>
        /// indicates whether this error shall be shown and autocorrected
        /// </summary>
        protected bool _enabled;
        /// <summary>
        /// Indicates whether this error should be deleted or not
        /// </summary>
        protected bool _markedForDeletion;
        /// <summary>
        /// Default Constructor
        /// </summary>
        /// <param name="tracker">the tracker instance that has found the error</param>
        /// <param name="id">the errorId in this tracker instance that will uniquely identify this error in the tracker instance</param>
        /// <param name="type">the type of the error</param>
        /// <param name="involvedObjects">a description of the affected objects</param>
        public EditorError(ErrorTracker tracker, int id, ErrorTypes type, params PairOf<int>[] involvedObjects)
        {
            _tracker = tracker;
            _id = id;
            _type = type;
            _involvedObjects = involvedObjects;
            _enabled = true;
        }


        #region IEditorError Members

        /// <see cref="SymeLor.GeoMarketing.Interfaces.Editor.IEditorError.BoundingBox"/>
        public abstract BoundingBox BoundingBox
        {
            get;
        }


        /// <see cref="SymeLor.GeoMarketing.Interfaces.Editor.IEditorError.Id"/>
        public int Id
        {
            get
            {
                return _id;
            }
        }

        /// <see cref="SymeLor.GeoMarketing.Interfaces.Editor.IEditorError.Enabled"/>
        public bool Enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                _tracker.FireChanged(_id);
            }
        }

        /// <see cref="SymeLor.GeoMarketing.Interfaces.Editor.IEditorError.Type"/>
        public ErrorTypes Type
        {
            get
            {
                return _type;
            }
        }

        #endregion

        internal PairOf<int>[] InvolvedObjects
        {
            get { return _involvedObjects; }
        }


        /// <see cref="SymeLor.GeoMarketing.Interfaces.Editor.IEditorError.ErrorDescription"/>
        public string ObjectDescriptions
        {
            get
            {
                return ((EditorSession)(_tracker.Session)).CreateErrorDescription(_involvedObjects);
            }
        }

        #region abstract members

        internal abstract void Draw(BoundingBox geoBox, DrawManager dm, DrawManagerBuffer dmBuffer, int safeGeoDistance);

        /// <see cref="SymeLor.GeoMarketing.Interfaces.Editor.IEditorError.CanShow"/>
        public abstract bool CanShow
        {
            get;
        }

        /// <see cref="SymeLor.GeoMarketing.Interfaces.Editor.IEditorError.GetFitRectangle"/>
        public abstract RECTANGLE GetFitRectangle(Layer layer, Map editorMap);

        /// <see cref="SymeLor.GeoMarketing.Interfaces.Editor.IEditorError.CanAutoCorrect"/>
        public abstract bool CanAutoCorrect
        {
            get;
        }

        /// <see cref="SymeLor.GeoMarketing.Interfaces.Editor.IEditorError.AutoCorrect"/>
        public abstract void AutoCorrect();

        /// <see cref="SymeLor.GeoMarketing.Interfaces.Editor.IEditorError.UsesMarkAndDelete"/>
        public abstract bool UsesMarkAndDelete
        {
            get;
        }

        /// <see cref="SymeLor.GeoMarketing.Interfaces.Editor.IEditorError.StillValid"/>
        public abstract bool StillValid();

        /// <summary>
        /// Checks whether the given error is an error of the same type and with the same error objects
        /// </summary>
        /// <param name="err">an error of the same type as this instance</param>
        /// <returns>true if the objects are identical, false otherwise</returns>
        public abstract bool IsIdentical(EditorError err);
        #endregion
        /// <see cref="SymeLor.GeoMarketing.Interfaces.Editor.IEditorError.IsShorter"/>
        /// <remarks>As default, this method does return false. It is overridden where necessary.</remarks>
        public virtual bool IsShorter(EditorError err)
        {
            return false;
        }

#region IEditorError Members


        /// <see cref="SymeLor.GeoMarketing.Interfaces.Editor.IEditorError.FitIn"/>
        public void FitIn()
        {
            Layer l = (Layer)(_tracker.TrackedLayer);
            Transaction t = l.StartAndGetTransaction();
            try
            {
                l.ReadLock(t);
                Map editorMap = ((EditorSession)_tracker.Session).EditorMap;
                RECTANGLE origRect = editorMap.EffectiveRectangle;
                BoundingBox box = BoundingBox;
                if (!box.IsEmpty())
                {
                    editorMap.CentralPoint = box.Center;
                }
                // Each zoom changes the map scale, and that scale feeds back into the next fit
                // rectangle. The loop runs at most five times so that a fit that never settles
                // still ends.
                for (int i = 5; i > 0; i--)  // we may run in endless loop; we try maximally five times
                {
                    RECTANGLE rect = GetFitRectangle(l, editorMap);
                    // Fit rectangles start inverted (Left = int.MaxValue, Right = int.MinValue),
                    // so an inverted result means no vertex was added.
                    if (rect.Left > rect.Right || rect.Bottom > rect.Top) // empty rectangle, i.e. no geo object
                    {
                        return;
                    }
                    editorMap.SetZoomRectangle(rect);
                    // The ratio compares the new extent with the extent before zooming. For
                    // example, a width of 500 against 1000 gives 0.5, which ends the loop.
                    double factorX = rect.AbsWidth * 1.0 / origRect.AbsWidth;
                    double factorY = rect.AbsHeight * 1.0 / origRect.AbsHeight;
                    // The loop stops when both ratios are below 10 and at least one is above 0.1.
                    if (factorX < 10 && factorY < 10 && (factorX > 0.1 || factorY > 0.1)) // stop once the zoom is within one order of magnitude
                    {
                        break;
                    }
                }
            }
            catch
            {

                l.RollbackTransaction();
                throw;
            }
            finally
            {
                // The transaction is committed in finally even after the rollback in catch, and
                // also on the early return for an empty rectangle.
                l.CommitTransaction();
            }
            ((LayoutElement)((EditorSession)_tracker.Session).EditorMap).ManagedPage.FireRedrawNeeded(((EditorSession)_tracker.Session).EditorMap.EffectiveRectangle, true);
        }

        #endregion

        protected RECTANGLE GetObjectRectangle(Layer l, Map editorMap, int objIndex)
        {
            // An inverted start rectangle makes the first AddL produce exactly the first point. If
            // no point is added, it stays inverted, and callers read that as "nothing to fit".
            RECTANGLE rect = new RECTANGLE(int.MaxValue, int.MinValue, int.MinValue, int.MaxValue);
            // A deleted or grouped object contributes nothing and yields the empty (inverted)
            // rectangle.
            if (l.IsDeletedOrGrouped_Impl(objIndex))
            {
                return rect;
            }
            IGeoObject go = l.GetGeoObject_Unsorted_Impl(objIndex);
            bool wasGeoLoaded;
            foreach (Point[] partCoords in go.GetCoords())
            {
                foreach (Point p in partCoords)
                {
                    wasGeoLoaded = true;
                    rect = rect.AddL(editorMap.GeoToLayout(p, out wasGeoLoaded));
                }
            }
            return rect;
        }
#region IEditorError Members

        /// <summary>
        /// Access the property for the "mark for deletion" flag
        /// </summary>
        /// <remarks>This property is only used by errors that do have an error state and they don't use <see cref="UsesMarkAndDelete"/></remarks>
        public bool MarkedForDeletion
        {
            get
            {
                return _markedForDeletion;
            }
            set
            {
                _markedForDeletion = value;
            }
        }

        #endregion

        /// <summary>
        /// finds the index of a given vertex in a given geo object's given part
        /// </summary>
        /// <param name="go">geo object instance in which to look for the vertex</param>
        /// <param name="vertex">the vertex to look for</param>
        /// <param name="partIndex">the index of the part in which the vertex is to be found</param>
        /// <param name="vertexIndex">the vertex to look at and the resulting vertex index if its the right vertex</param>
        /// <remarks>if the given vertex is not at the given position, the method will look if its in the part but with reverse order</remarks>
        protected static void GetCorrectVertexIndex(IGeoObject go, Point vertex, int partIndex, ref int vertexIndex)
        {
            Point[][] parts = go.GetCoords();
            if (partIndex < parts.Length)
            {
                // The stored vertex index may refer to the part in reverse order. First the given
                // position is tried, then its mirror: index 1 in a part of 5 becomes 3.
                if (parts[partIndex][vertexIndex].Equals(vertex))
                {
                    return;
                }
                vertexIndex = parts[partIndex].Length - vertexIndex - 1;
                if (parts[partIndex][vertexIndex].Equals(vertex))
                {
                    return;
                }
            }
            // -1 means the vertex was at neither position, or partIndex is out of range.
            vertexIndex = -1;
        }

        /// <summary>
        /// Finds a given vertex in a given geo object
        /// </summary>
        /// <param name="go">geo object instance in which to look for the vertex</param>
        /// <param name="vertex">the vertex to look for</param>
        /// <param name="partIndex">resulting part index</param>
        /// <param name="vertexIndex">resulting vertex index</param>
        /// <remarks>if the given vertex is not at the given position, the method will look if its in the part but with reverse order</remarks>
        protected static void FindVertex(IGeoObject go, Point vertex, ref int partIndex, ref int vertexIndex)
        {
            Point[][] parts = go.GetCoords();
            for (int i = 0; i < parts.Length; i++)
            {
                for (int j = 0; j < parts[i].Length; j++)
                {
                    if (parts[i][j].Equals(vertex))
                    {
                        partIndex = i;
                        vertexIndex = j;
                        return;
                    }
                }
            }
            // -1 in both outputs means the vertex occurs in no part. Otherwise the first match in
            // part-then-vertex order is returned.
            partIndex = vertexIndex = -1;
        }

    }

    /// <summary>
    /// Error that occurs when a geo object has no coordinates
    /// </summary>
    internal class EmptyObjectError : EditorError
    {

        /// <summary>
        /// Default Constructor
        /// </summary>
        /// <param name="tracker">the tracker instance probing for the error</param>
        /// <param name="id">unique id in the given tracker instance</param>
        /// <param name="objectIndex">the index of the failing object</param>
        public EmptyObjectError(ErrorTracker tracker, int id, int objectIndex)
            :
            base(tracker, id, ErrorTypes.EmptyObject, new PairOf<int>[] { new PairOf<int>(Tools.GetIntKey(tracker.TrackedLayer.Key), objectIndex) })
        {
        }

        #region IEditorError overrides

        /// <inheritdoc/>
        public override SymeLor.GeoMarketing.Interfaces.BoundingBox BoundingBox
        {
            get
            {
                // An empty object has no coordinates, so its box is always empty.
                return SymeLor.GeoMarketing.Interfaces.BoundingBox.CreateEmptyBoundingBox();
            }
        }


        internal override void Draw(BoundingBox geoBox, DrawManager dm, DrawManagerBuffer dmBuffer, int safeGeoDistance)
        {
        }

        /// <inheritdoc/>
        public override bool CanShow
        {
            // An empty object can never be drawn or zoomed to.
            get { return false; }
        }

        /// <inheritdoc/>
        public override RECTANGLE GetFitRectangle(Layer l, Map editorMap)
        {
            // An inverted rectangle makes FitIn return without zooming.
            return new RECTANGLE(int.MaxValue, int.MinValue, int.MinValue, int.MaxValue);
        }

        /// <inheritdoc/>
        public override bool CanAutoCorrect
        {
            get { return true; }
        }

        /// <inheritdoc/>
        public override void AutoCorrect()
        {
            Layer l = (Layer)(_tracker.TrackedLayer);
            Transaction t = l.StartAndGetTransaction("TA_Autocorrect");
            try
            {
                l.WriteLock(t);
                // Index 1 of the first involved pair is the object's index in the unsorted array.
                // Index 0 holds the layer key.
                int unsortedObjIndex = _involvedObjects[0][1];
                if (l.IsDeletedOrGrouped_Impl(unsortedObjIndex))
                {
                    // If another edit has already removed or grouped the object, there is nothing
                    // left to delete.
                    return;
                }
                // DeleteObject takes a sorted index, while errors store unsorted indexes, so the
                // index is converted here.
                int sortedIndex = l.UnsortedIndexToSortedIndex_Impl(unsortedObjIndex);
                l.DeleteObject(sortedIndex);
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

        /// <inheritdoc/>
        public override bool UsesMarkAndDelete
        {
            get { return false; }
        }

        /// <inheritdoc/>
        public override bool StillValid()
        {
            Layer l = (Layer)(_tracker.TrackedLayer);
            Transaction t = l.StartAndGetTransaction();
            try
            {
                l.ReadLock(t);
                int unsortedObjIndex = _involvedObjects[0][1];
                if (l.IsDeletedOrGrouped_Impl(unsortedObjIndex))
                {
                    return false;
                }
                IGeoObject go = l.GetGeoObject_Unsorted_Impl(unsortedObjIndex);
                // The error stays valid only while the object still has no parts.
                return go.PartCount == 0;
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

        /// <inheritdoc/>
        public override bool IsIdentical(EditorError err)
        {
            EmptyObjectError err2 = (EmptyObjectError)err;
            // Only the unsorted object index is compared. The layer is taken to be the same
            // because both errors belong to one tracker.
            return err2._involvedObjects[0][1] == _involvedObjects[0][1];
        }

        #endregion

    }


    /// <summary>
    /// Error that occurs when a single part object does not contain valid geo data
    /// </summary>
    /// <remarks>For polygon objects, the error occurs when the part has less than three vertices. For line objects, it occurs when
    /// the part does not have two vertices.</remarks>
    internal class DegeneratedObjectError : EditorError
    {
        /// <summary>
        /// the index of the failing part
        /// </summary>
        private int _partIndex;

        /// <summary>
        /// Default Constructor
        /// </summary>
        /// <param name="tracker">the tracker instance probing for the error</param>
        /// <param name="id">unique id in the given tracker instance</param>
        /// <param name="objectIndex">the index of the failing object with the unsorted object array oft he involved layer</param>
        /// <param name="partIndex">the index of the part causing the error within the failing object</param>
        public DegeneratedObjectError(ErrorTracker tracker, int id, int objectIndex, int partIndex)
            :
            base(tracker, id, ErrorTypes.DegeneratedObject, new PairOf<int>[] { new PairOf<int>(Tools.GetIntKey(tracker.TrackedLayer.Key), objectIndex) })
        {
            _partIndex = partIndex;
        }

        #region IEditorError overrides

        /// <inheritdoc/>
        public override BoundingBox BoundingBox
        {
            get
            {
                Layer l = (Layer)(_tracker.TrackedLayer);
                Transaction t = l.StartAndGetTransaction();
                try
                {
                    l.ReadLock(t);
                    int unsortedObjIndex = _involvedObjects[0][1];
                    if (l.IsDeletedOrGrouped_Impl(unsortedObjIndex))
                    {
                        return BoundingBox.CreateEmptyBoundingBox();
                    }
                    IGeoObject go = l.GetGeoObject_Unsorted_Impl(unsortedObjIndex);
                    // If the part no longer exists, the whole object's box is used so the error
                    // can still be located.
                    if (go.PartCount <= _partIndex)
                    {
                        return l.GetGeoObjectBox_Unsorted_Impl(unsortedObjIndex);
                    }
                    Point[] partCoords = go.GetCoords(_partIndex);
                    if (partCoords.Length == 0)
                    {
                        return l.GetGeoObjectBox_Unsorted_Impl(unsortedObjIndex);
                    }
                    // The box covers only the failing part, not the whole object.
                    return new BoundingBox(partCoords);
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
        }


        internal override void Draw(BoundingBox geoBox, DrawManager dm, DrawManagerBuffer dmBuffer, int safeGeoDistance)
        {
            Layer l = (Layer)(_tracker.TrackedLayer);
            // The read lock is taken as in StillValid and FitIn.
            l.StartAndGetTransaction();
            try
            {
                l.ReadLock();
                int unsortedObjIndex = _involvedObjects[0][1];
                if (l.IsDeletedOrGrouped_Impl(unsortedObjIndex))
                {
                    return;
                }
                IGeoObject go = l.GetGeoObject_Unsorted_Impl(unsortedObjIndex);
                if (go.PartCount <= _partIndex)
                {
                    return;
                }
                Point[] partCoords = go.GetCoords(_partIndex);
                if (partCoords.Length == 0)
                {
                    return;
                }
                // A single vertex cannot be drawn as a line, so it is marked with a 10-by-10 pixel
                // ellipse.
                if (partCoords.Length == 1)
                {
                    dm.LayerType = LayerType.PolygonLayer;
                    PointF p = dm.LDC.FromLayoutToClipBoxPixel_Float(dm.Transformation.ApplyForward(dm.Projection.Project(partCoords[0])));
                    dm.DrawPixelEllipse(p, 10, 10, -1, 0);
                }
                else
                {
                    dm.LayerType = LayerType.LineLayer;
                    unsafe
                    {
                        fixed (Point* p = partCoords)
                        {
                            dm.AddGeoPoints(p, partCoords.Length, dmBuffer);
                        }
                    }
                    dm.DrawObject(0, -1, -1, dmBuffer);
                }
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

        /// <inheritdoc/>
        public override bool CanShow
        {
            get { return !BoundingBox.IsEmpty(); }
        }

        /// <inheritdoc/>
        public override RECTANGLE GetFitRectangle(Layer l, Map editorMap)
        {
            int unsortedObjIndex = _involvedObjects[0][1];
            RECTANGLE rect = new RECTANGLE(int.MaxValue, int.MinValue, int.MinValue, int.MaxValue);
            if (l.IsDeletedOrGrouped_Impl(unsortedObjIndex))
            {
                return rect;
            }
            IGeoObject go = l.GetGeoObject_Unsorted_Impl(unsortedObjIndex);
            if (go.PartCount <= _partIndex)
            {
                return rect;
            }
            Point[] partCoords = go.GetCoords(_partIndex);
            // For two or more vertices the part's layout extent is widened by its own width and
            // height on each side. A 100 by 40 extent becomes 300 by 120, so the surroundings are
            // visible.
            if (partCoords.Length > 1)  // single points should not appear
            {
                bool wasGeoLoaded;
                for (int i = 0; i < partCoords.Length; i++)
                {
                    wasGeoLoaded = true;
                    rect = rect.AddL(editorMap.GeoToLayout(partCoords[i], out wasGeoLoaded));
                }
                int w = rect.AbsWidth;
                int h = rect.AbsHeight;
                rect.Left = rect.Left - w;
                rect.Right = rect.Right + w;
                rect.Top = rect.Top + h;
                rect.Bottom = rect.Bottom - h;
                return rect;
            }
            // A part with zero or one vertex has no useful extent, so the whole object is fitted
            // instead.
            return GetObjectRectangle(l, editorMap, unsortedObjIndex);
        }

        /// <inheritdoc/>
        public override bool CanAutoCorrect
        {
            // Objects in a layer that has a member layer are never auto-corrected. AutoCorrect
            // checks this again under the write lock.
            get { return (_tracker.TrackedLayer.MemberLayer == null); }
        }

        /// <inheritdoc/>
        public override void AutoCorrect()
        {
            Layer l = (Layer)(_tracker.TrackedLayer);
            Transaction t = l.StartAndGetTransaction("TA_Autocorrect");
            try
            {
                l.WriteLock(t);
                if (l.MemberLayer != null)
                {
                    return;
                }
                int unsortedObjIndex = _involvedObjects[0][1];
                if (l.IsDeletedOrGrouped_Impl(unsortedObjIndex))
                {
                    return;
                }
                int sortedIndex = l.UnsortedIndexToSortedIndex_Impl(unsortedObjIndex);
                // Segmented polygon layers keep segment descriptions, so the part is removed from
                // those to keep the segmented form.
                if (l.Type == LayerType.PolygonLayer && l.Segmented)
                {
                    SegmentedGeoObject go = l.GetGeoObject_Unsorted_Impl(unsortedObjIndex) as SegmentedGeoObject;
                    if (go.PartCount <= _partIndex)
                    {
                        return;
                    }
                    List<SGO_SegmentDescription[]> segParts = new List<SGO_SegmentDescription[]>(go.GetSegmentedCoords());
                    // Only the failing part is removed; the other parts and the centroid are kept.
                    segParts.RemoveAt(_partIndex);
                    SegmentedGeoObject newGo = new SegmentedGeoObject(l.BaseLayer, segParts.ToArray(), go.Centroid);
                    l.SetGeoObject(sortedIndex, newGo);
                }
                else
                {
                    IGeoObject go = l.GetGeoObject_Unsorted_Impl(unsortedObjIndex);
                    if (go.PartCount <= _partIndex)
                    {
                        return;
                    }
                    List<Point[]> parts = new List<Point[]>(go.GetCoords());
                    parts.RemoveAt(_partIndex);
                    UnboundGeoObject newGo = new UnboundGeoObject(parts.ToArray(), go.Centroid);
                    // the extra part might be the pearl chain neck which is geometrically identical
                    // with the last pearl; thus we repair it here.
                    newGo.Repair(l.Type);
                    l.SetGeoObject(sortedIndex, newGo);
                }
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

        /// <inheritdoc/>
        public override bool UsesMarkAndDelete
        {
            get { return false; }
        }

        /// <inheritdoc/>
        public override bool StillValid()
        {
            Layer l = (Layer)(_tracker.TrackedLayer);
            Transaction t = l.StartAndGetTransaction();
            try
            {
                l.ReadLock(t);
                int unsortedObjIndex = _involvedObjects[0][1];
                if (l.IsDeletedOrGrouped_Impl(unsortedObjIndex))
                {
                    return false;
                }
                IGeoObject go = l.GetGeoObject_Unsorted_Impl(unsortedObjIndex);
                if (go.PartCount <= _partIndex)
                {
                    return false;
                }
                Point[] part = go.GetCoords(_partIndex);
                if (l.Type == LayerType.PolygonLayer)
                {
                    // A polygon part needs at least three vertices and a line part at least two.
                    // Other layer types never report this error.
                    return part.Length < 3;
                }
                if (l.Type == LayerType.LineLayer)
                {
                    return part.Length < 2;
                }
                return false;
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

        /// <inheritdoc/>
        public override bool IsIdentical(EditorError err)
        {
            DegeneratedObjectError err2 = (DegeneratedObjectError)err;
            // Errors match only when both the object and the part index are the same.
            return err2._involvedObjects[0][1] == _involvedObjects[0][1] && err2._partIndex == _partIndex;
        }

        #endregion

    }

    /// <summary>
    /// Error that occurs when a part of a polygonal object or polyline object has a vertex twice
    /// </summary>
    internal class DuplicateVertexError : EditorError
    {
        /// <summary>
        /// the failing vertex
        /// </summary>
        private Point _vertex;

        /// <summary>
        /// Default Constructor
        /// </summary>
        /// <param name="tracker">the tracker instance probing for the error</param>
        /// <param name="id">unique id in the given tracker instance</param>
        /// <param name="objectIndex">the index of the failing object with the unsorted object array oft he involved layer</param>
        /// <param name="vertex">the failing vertex</param>
        public DuplicateVertexError(ErrorTracker tracker, int id, int objectIndex, Point vertex)
            :
            base(tracker, id, ErrorTypes.DuplicateVertex, new PairOf<int>[] { new PairOf<int>(Tools.GetIntKey(tracker.TrackedLayer.Key), objectIndex) })
        {
            _vertex = vertex;
        }

        #region IEditorError overrides

        /// <inheritdoc/>
        public override BoundingBox BoundingBox
        {
            get
            {
                Layer l = (Layer)(_tracker.TrackedLayer);
                Transaction t = l.StartAndGetTransaction();
                try
                {
                    // The box is just the duplicated vertex, in geo coordinates.
                    return new BoundingBox(_vertex);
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
        }


        internal override void Draw(BoundingBox geoBox, DrawManager dm, DrawManagerBuffer dmBuffer, int safeGeoDistance)
        {
            Layer l = (Layer)(_tracker.TrackedLayer);
            l.StartAndGetTransaction();
            try
            {
                dm.LayerType = LayerType.PolygonLayer;
                PointF p = dm.LDC.FromLayoutToClipBoxPixel_Float(dm.Transformation.ApplyForward(dm.Projection.Project(_vertex)));
                dm.DrawPixelEllipse(p, 10, 10, -1, 0);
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

        /// <inheritdoc/>
        public override bool CanShow
        {
            get { return !BoundingBox.IsEmpty(); }
        }

        /// <inheritdoc/>
        public override RECTANGLE GetFitRectangle(Layer l, Map editorMap)
        {
            // The fit covers the whole object, not only the vertex, so the surrounding geometry is
            // shown.
            return GetObjectRectangle(l, editorMap, _involvedObjects[0][1]);
        }

        /// <inheritdoc/>
        public override bool CanAutoCorrect
        {
            get { return (_tracker.TrackedLayer.MemberLayer == null); }
        }

        /// <inheritdoc/>
        public override void AutoCorrect()
        {
            Layer l = (Layer)(_tracker.TrackedLayer);
            Transaction t = l.StartAndGetTransaction("TA_Autocorrect");
            try
            {
                l.WriteLock(t);
                if (l.MemberLayer != null)
                {
                    return;
                }
                int unsortedObjIndex = _involvedObjects[0][1];
                if (l.IsDeletedOrGrouped_Impl(unsortedObjIndex))
                {
                    return;
                }
                int sortedIndex = l.UnsortedIndexToSortedIndex_Impl(unsortedObjIndex);
                IGeoObject go = l.GetGeoObject_Unsorted_Impl(unsortedObjIndex);
                Point[][] parts = go.GetCoords();
                for (int j = 0; j < parts.Length; j++)
                {
                    List<Point> newPart = new List<Point>();
                    int startIndex;
                    Point prev;
                    if (l.Type == LayerType.PolygonLayer)
                    {
                        startIndex = 0;
                        // Polygon parts are closed rings, so the last vertex is the predecessor of
                        // the first. This also catches a duplicate across the closing edge.
                        prev = parts[j][parts[j].Length - 1];
                    }
                    else
                    {
                        startIndex = 1;
                        prev = parts[j][0];
                        // A line's first vertex has no predecessor and is always kept.
                        newPart.Add(parts[j][0]);
                    }
                    for (int i = startIndex; i < parts[j].Length; i++)
                    {
                        Point p = parts[j][i];
                        // A vertex is dropped only when it equals both its predecessor and the
                        // reported vertex. Other repeated points are left alone. For example,
                        // A,V,V,B becomes A,V,B.
                        if (!p.Equals(prev) || !p.Equals(_vertex))
                        {
                            newPart.Add(p);
                        }
                        prev = p;
                    }
                    parts[j] = newPart.ToArray();
                }
                // The object is always rebuilt as an UnboundGeoObject, so segment information from
                // a segmented layer is not kept.
                go = new UnboundGeoObject(parts, go.Centroid); // as a result, a segmented object (!) is converted to rounbd geo
                l.SetGeoObject(sortedIndex, go);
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

        /// <inheritdoc/>
        public override bool UsesMarkAndDelete
        {
            get { return false; }
        }

        /// <inheritdoc/>
        public override bool StillValid()
        {
            Layer l = (Layer)(_tracker.TrackedLayer);
            Transaction t = l.StartAndGetTransaction();
            try
            {
                l.ReadLock(t);
                int unsortedObjIndex = _involvedObjects[0][1];
                if (l.IsDeletedOrGrouped_Impl(unsortedObjIndex))
                {
                    return false;
                }
                IGeoObject go = l.GetGeoObject_Unsorted_Impl(unsortedObjIndex);
                Point[][] parts = go.GetCoords();
                for (int j = 0; j < parts.Length; j++)
                {
                    int startIndex;
                    Point prev;
                    if (l.Type == LayerType.PolygonLayer)
                    {
                        startIndex = 0;
                        prev = parts[j][parts[j].Length - 1];
                    }
                    else
                    {
                        startIndex = 1;
                        prev = parts[j][0];
                    }
                    for (int i = startIndex; i < parts[j].Length; i++)
                    {
                        Point p = parts[j][i];
                        // This must use the same rule as AutoCorrect, so that a corrected object
                        // no longer reports this error.
                        if (p.Equals(prev) && p.Equals(_vertex))
                        {
                            return true;
                        }
                        prev = p;
                    }

                }
                return false;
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

        /// <inheritdoc/>
        public override bool IsIdentical(EditorError err)
        {
            DuplicateVertexError err2 = (DuplicateVertexError)err;
            return err2._involvedObjects[0][1] == _involvedObjects[0][1] && err2._vertex.Equals(_vertex);
        }

#endregion

    }

}
