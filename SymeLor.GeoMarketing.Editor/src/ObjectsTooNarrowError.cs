/*
 * Records a pair of vertices, in one object or in two objects, whose distance falls below the
 * session's minimum distance, and supplies it to the editor's error handling. The constructor puts
 * the involved-object pair in a fixed order and stores both vertex positions and their indices.
 * BoundingBox, Draw and GetFitRectangle work only from the two stored points. StillValid finds
 * those points again in the current geometry and rechecks the distance, and AutoCorrect moves the
 * first object's vertex onto the colliding one. Each method that touches the layer runs inside a
 * layer transaction.
 */
using System;
using System.Drawing;
using SymeLor.GeoMarketing.Backend;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Editor
{
	class ObjectsTooNarrowError : EditorError
	{
        /// <summary>
        /// Part and vertex indices of the stored vertex within the first involved object;
        /// StillValid can rewrite them through ref when the geometry has changed, and AutoCorrect
        /// reads them.
        /// </summary>
        int _partIndex;
        int _vertexIndex;
        /// <summary>
        /// Indices of the colliding vertex, in the second involved object or in the same object
        /// when only one entry remains.
        /// </summary>
        int _collidingPartIndex;
        int _collidingVertexIndex;
        /// <summary>
        /// Geo coordinates of both vertices; when the indices no longer point at them, StillValid
        /// searches for these points instead.
        /// </summary>
        Point _vertex;
        Point _collidingVertex;
        /// <summary>
        /// Distance passed in at construction; only IsShorter reads it, while StillValid recomputes
        /// the distance from the points.
        /// </summary>
        float _distance;

        public ObjectsTooNarrowError(
                ErrorTracker tracker, 
                int id, 
                int objectIndex,
                int partIndex,
                int vertexIndex,
                Point vertex,
                PairOf<int> collidingObjectIndex, 
                int collidingPartIndex, 
                int collidingVertexIndex,
                Point collidingVertex,
                float distance
                ) 
            :  base(tracker, id, Interfaces.Editor.ErrorTypes.ObjectsTooNarrow,
                    new PairOf<int>(Tools.GetIntKey(tracker.TrackedLayer.Key), objectIndex),
                    collidingObjectIndex 
                    )
        {
            // Within one layer the pair is ordered so the higher object index comes first, and
            // each per-vertex argument is swapped along with it so every index and point stays
            // with its object. Example: layer key 7, objectIndex 3 and colliding (7, 9) become
            // [(7, 9), (7, 3)], and vertex then names the point on object 9. A swap only happens
            // inside one layer, so entry 0 always belongs to the tracked layer.
            if (_involvedObjects[0][0] == _involvedObjects[1][0] && _involvedObjects[0][1] < _involvedObjects[1][1])
            {
                int temp = partIndex;
                partIndex = collidingPartIndex;
                collidingPartIndex = temp;
                temp = vertexIndex;
                vertexIndex = collidingVertexIndex;
                collidingVertexIndex = temp;
                PairOf<int> temp2 = _involvedObjects[0];
                _involvedObjects[0] = _involvedObjects[1];
                _involvedObjects[1] = temp2;
                Point tempPt = vertex;
                vertex = collidingVertex;
                collidingVertex = tempPt;
            }
            // A vertex pair inside one object keeps a single entry; StillValid and IsShorter tell
            // this case apart by the array length.
            if (_involvedObjects[0].Equals(_involvedObjects[1]))
                _involvedObjects = new PairOf<int>[] { _involvedObjects[0] };
            _partIndex = partIndex;
            _vertexIndex = vertexIndex;
            _collidingPartIndex = collidingPartIndex;
            _collidingVertexIndex = collidingVertexIndex;
            _vertex = vertex;
            _collidingVertex = collidingVertex;
            _distance = distance;
        }

        /// <summary>
        /// Box spanning just the two stored vertices, computed inside a layer transaction; an
        /// exception rolls back and is rethrown.
        /// </summary>
        public override BoundingBox BoundingBox
        {
            get
            {
                Layer layer = _tracker.TrackedLayer as Layer;
                layer.StartAndGetTransaction();
                try
                {
                    BoundingBox box = new BoundingBox(_vertex);
                    box.Extend(_collidingVertex);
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

        /// <summary>
        /// Renders the two vertices as one presentation object: the buffer is cleared, each point
        /// is appended on its own, then DrawObject draws the buffer.
        /// </summary>
        internal unsafe override void Draw(BoundingBox geoBox, DrawManager dm, DrawManagerBuffer dmBuffer, int safeGeoDistance)
        {
            Layer layer = _tracker.TrackedLayer as Layer;
            layer.StartAndGetTransaction();
            try
            {
                dm.LayerType = LayerType.Presentation;
                dm.ClearObject(dmBuffer);
                // Each point is copied into a one-element array and pinned with fixed, so the
                // pointer given to AddGeoPoints stays valid during the call.
                Point[] pts = new Point[] { this._vertex };
                fixed (Point* ptsPtr = pts)
                {
                    dm.AddGeoPoints(ptsPtr, 1, dmBuffer);
                }
                pts = new Point[] { this._collidingVertex };
                fixed (Point* ptsPtr = pts)
                {
                    dm.AddGeoPoints(ptsPtr, 1, dmBuffer);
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
        /// Reads BoundingBox, and with it opens a transaction, every time it is evaluated.
        /// </summary>
        public override bool CanShow { get { return !BoundingBox.IsEmpty(); } }

        /// <summary>
        /// Gets the rectangle in layout-coordinates to which the map should zoom if this error is selected.
        /// </summary>
        /// <param name="editorMap">The layer's member map.</param>
        /// <returns>The layout rectangle.</returns>
        public override RECTANGLE GetFitRectangle(Layer l, Backend.Map editorMap)
        {
            // The rectangle starts at extreme bounds and AddL grows it around the two vertices
            // once they are converted to layout coordinates.
            RECTANGLE ret = new RECTANGLE(int.MaxValue, int.MinValue, int.MinValue, int.MaxValue);
            bool batchingEnabled = true;
            ret = ret.AddL(editorMap.GeoToLayout(this._vertex, out batchingEnabled));
            ret = ret.AddL(editorMap.GeoToLayout(this._collidingVertex, out batchingEnabled));
            // Each side is pushed out by four times the span on its axis, nine times the span
            // overall. Example: points 20 apart horizontally and level vertically give Left −80
            // and Right +80, a width of 180, while the height stays 0.
            int vertexDistance = ret.AbsWidth;
            int vertexDistance2 = ret.AbsHeight;
            ret.Left -= 4 * vertexDistance;
            ret.Right += 4 * vertexDistance;
            ret.Top += 4 * vertexDistance2;
            ret.Bottom -= 4 * vertexDistance2;
            // Spans under 10 layout units get 5 more on each side, so the level pair above ends
            // with height 10; height grows by raising Top and lowering Bottom.
            if (ret.AbsWidth < 10)
            {
                ret.Left -= 5;
                ret.Right += 5;
            }
            if (ret.AbsHeight < 10)
            {
                ret.Bottom -= 5;
                ret.Top += 5;
            }
            return ret;
        }

		#region IEditorError Members

        /// <summary>
        /// Correction is offered only when the tracked layer has no member layer; AutoCorrect
        /// checks this again after taking the write lock.
        /// </summary>
        public override bool CanAutoCorrect
        {
            get { return this._tracker.TrackedLayer.MemberLayer == null; }
        }

        /// <summary>
        /// Moves the stored vertex onto the colliding vertex under a write lock in a transaction
        /// named TA_Autocorrect. If the state has changed, it returns without editing: the layer
        /// has a member layer, the object is deleted or grouped, or the part or vertex index is out
        /// of range.
        /// </summary>
        public override void AutoCorrect()
        {
            Layer layer = this._tracker.TrackedLayer as Layer;
            Transaction transaction = layer.StartAndGetTransaction("TA_Autocorrect");
            try
            {
                layer.WriteLock(transaction);
                if (layer.MemberLayer != null)
                    return;
                // Entry 0 belongs to the tracked layer (see the constructor). Its unsorted index
                // is used for reading, and the sorted form is what SetGeoObject is given.
                int index = this._involvedObjects[0][1];
                if (layer.IsDeletedOrGrouped_Impl(index))
                    return;
                int sorted = layer.UnsortedIndexToSortedIndex_Impl(index);
                IGeoObject geo = layer.GetGeoObject_Unsorted_Impl(index);
                if (geo.PartCount <= this._partIndex)
                    return;
                Point[][] coordinates = geo.GetCoords();
                if (coordinates[this._partIndex].Length <= this._vertexIndex)
                    return;
                // One vertex is replaced in the coordinate set. A new unbound object keeps the old
                // centroid and is repaired for the layer type before it is written back.
                coordinates[this._partIndex][this._vertexIndex] = this._collidingVertex;
                UnboundGeoObject ubgeo = new UnboundGeoObject(coordinates, geo.Centroid);
                ubgeo.Repair(layer.Type);
                long noOp = long.MaxValue;
                layer.SetGeoObject(sorted, ubgeo, -1, ref noOp);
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
            get { return false; }
        }

        #endregion

        /// <summary>
        /// Under a read lock, returns false if either object is deleted or grouped, the colliding
        /// layer is not found, a vertex cannot be located again, the points coincide, or they are
        /// at least MinimumDistance apart.
        /// </summary>
        public override bool StillValid()
        {
            Layer layer = this._tracker.TrackedLayer as Layer;
            Transaction transaction = layer.StartAndGetTransaction();
            try
            {
                layer.ReadLock(transaction);
                int index = this._involvedObjects[0][1];
                if (layer.IsDeletedOrGrouped_Impl(index))
                    return false;
                // With one entry the colliding vertex lies in the same object; otherwise its layer
                // is looked up in the project by the stored key.
                Layer collidingLayer = (this._involvedObjects.Length == 1) 
                                    ? layer 
                                    : layer.Project.GetLayer(Tools.CreateResourceKey(ProjectResourceType.Layer, this._involvedObjects[1][0])) as Layer;
                if (collidingLayer == null)
                    return false;
                int collidingIndex = (this._involvedObjects.Length == 1) ? this._involvedObjects[0][1] : this._involvedObjects[1][1];
                if (collidingLayer.IsDeletedOrGrouped_Impl(collidingIndex))
                    return false;
                IGeoObject geo = layer.GetGeoObject_Unsorted_Impl(index);
                // A part index past the part count makes FindVertex search the object for the
                // stored point and reset both indices through ref; a negative vertex index
                // afterwards means the point is no longer found.
                if (geo.PartCount <= this._partIndex)
                {
                    FindVertex(geo, _vertex, ref _partIndex, ref _vertexIndex);
                    if (this._vertexIndex < 0)
                        return false;
                }
                IGeoObject collidingGeo = collidingLayer.GetGeoObject_Unsorted_Impl(collidingIndex);
                if (collidingGeo.PartCount <= this._collidingPartIndex)
                {
                    FindVertex(collidingGeo, _collidingVertex, ref _collidingPartIndex, ref _collidingVertexIndex);
                    if (this._collidingVertexIndex < 0)
                        return false;
                }
                // Even when the part exists, the vertex at the stored position must still equal
                // the stored point; if not, it is searched for again. The colliding side gets the
                // same test.
                Point[] partVertices = geo.GetCoords(this._partIndex);
                if (partVertices.Length <= this._vertexIndex || !partVertices[this._vertexIndex].Equals(this._vertex))
                {
                    FindVertex(geo, _vertex, ref _partIndex, ref _vertexIndex);
                    if (this._vertexIndex < 0)
                        return false;
                    partVertices = geo.GetCoords(this._partIndex);
                }
                Point[] collidingPartVertices = collidingGeo.GetCoords(this._collidingPartIndex);
                if (collidingPartVertices.Length <= this._collidingVertexIndex || 
                    !collidingPartVertices[this._collidingVertexIndex].Equals(this._collidingVertex))
                {
                    FindVertex(collidingGeo, _collidingVertex, ref _collidingPartIndex, ref _collidingVertexIndex);
                    if (this._collidingVertexIndex < 0)
                        return false;
                    collidingPartVertices = collidingGeo.GetCoords(this._collidingPartIndex);
                }

                // Coincident points are not reported; the final test compares the recomputed geo
                // distance with the session preference, not with _distance.
                if (this._vertex.Equals(this._collidingVertex))
                    return false;
                return Shared.GeometryTools.GeoDistance(this._vertex, this._collidingVertex) < ((EditorSession)this._tracker.Session).Facade.Preferences.MinimumDistance;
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
        /// err must be an ObjectsTooNarrowError, or the cast throws. Returns true for the same
        /// involved objects in the same order with the same part indices in the same roles and a
        /// strictly smaller distance. Example: parts 0/1 with distance 2.5 against parts 0/1 with
        /// 4.0 gives true; parts 1/0 against 0/1 gives false.
        /// </summary>
        public override bool IsShorter(EditorError err)
        {
            ObjectsTooNarrowError err2 = (ObjectsTooNarrowError)err;
            if (this._involvedObjects.Length != err2._involvedObjects.Length)
                return false;
            if (!this._involvedObjects[0].Equals(err2._involvedObjects[0]))
                return false;
            if (this._involvedObjects.Length == 2 && !this._involvedObjects[1].Equals(err2._involvedObjects[1]))
                return false;

            if (this._distance < err2._distance && this._partIndex == err2._partIndex && this._collidingPartIndex == err2._collidingPartIndex)
                return true;

            return false;
        }

        /// <summary>
        /// Matches on the two points alone, in either order; objects, indices and distance are not
        /// compared.
        /// </summary>
        public override bool IsIdentical(EditorError err)
        {
            ObjectsTooNarrowError err2 = (ObjectsTooNarrowError)err;
            return this._vertex.Equals(err2._vertex) && this._collidingVertex == err2._collidingVertex
                || this._vertex == err2._collidingVertex && this._collidingVertex.Equals(err2._vertex);
        }
	}
}
