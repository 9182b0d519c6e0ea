/*
 * Records two vertices whose distance falls below the session minimum, either within one object or
 * across objects, and supplies them to the editor's error handling. The constructor normalises the
 * involved-object pair, swapping the per-vertex data along with it, and stores positions and
 * indices. The bounds, drawing and zoom members use only the two stored points. StillValid finds
 * them again in the current geometry before it rechecks the distance, and AutoCorrect moves the
 * first object's vertex onto the colliding one. Layer reads and writes are wrapped in layer
 * transactions.
 */
using System;
using System.Drawing;
using SymeLor.GeoMarketing.Backend;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Editor
{
	class VerticesTooNarrowError : EditorError
	{
        /// <summary>
        /// Part and vertex indices of the stored vertex in the first involved object; StillValid
        /// may update them through ref, and AutoCorrect uses them to find the vertex it replaces.
        /// </summary>
        int _partIndex;
        int _vertexIndex;
        /// <summary>
        /// Indices of the colliding vertex, in the second involved object or in the same object
        /// when the pair collapses to one entry.
        /// </summary>
        int _collidingPartIndex;
        int _collidingVertexIndex;
        /// <summary>
        /// Stored coordinates of both vertices; StillValid searches for these when the indices no
        /// longer match the geometry.
        /// </summary>
        Point _vertex;
        Point _collidingVertex;
        /// <summary>
        /// Distance given at construction, read only by IsShorter; StillValid recomputes it from
        /// the points.
        /// </summary>
        float _distance;

        public VerticesTooNarrowError(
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
            :  base(tracker, id, Interfaces.Editor.ErrorTypes.VerticesTooNarrow,
                    new PairOf<int>(Tools.GetIntKey(tracker.TrackedLayer.Key), objectIndex),
                    collidingObjectIndex 
                    )
        {
            // Both objects in one layer: the higher object index is moved to the front, and part
            // index, vertex index and point are swapped with it. Example: key 4, objectIndex 2 and
            // colliding (4, 5) give [(4, 5), (4, 2)], and vertex now lies on object 5. Swaps stay
            // within one layer, so entry 0 is always in the tracked layer.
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
            // A pair within one object collapses to one entry, which StillValid reads as the
            // colliding vertex being in the same object.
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
        /// Box around the two stored points, built inside a layer transaction that is rolled back
        /// and rethrown on an exception.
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
        /// Draws both vertices as one presentation object: the buffer is cleared, each point is
        /// added separately, and DrawObject draws it.
        /// </summary>
        internal unsafe override void Draw(BoundingBox geoBox, DrawManager dm, DrawManagerBuffer dmBuffer, int safeGeoDistance)
        {
            Layer layer = _tracker.TrackedLayer as Layer;
            layer.StartAndGetTransaction();
            try
            {
                dm.LayerType = LayerType.Presentation;
                dm.ClearObject(dmBuffer);
                // The one-element array is pinned with fixed so the pointer stays valid while
                // AddGeoPoints reads it.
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
        /// Evaluates BoundingBox, and with it opens a transaction, on every read.
        /// </summary>
        public override bool CanShow { get { return !BoundingBox.IsEmpty(); } }

        /// <summary>
        /// Gets the rectangle in layout-coordinates to which the map should zoom if this error is selected.
        /// </summary>
        /// <param name="editorMap">The layer's member map.</param>
        /// <returns>The layout rectangle.</returns>
        public override RECTANGLE GetFitRectangle(Layer l, Backend.Map editorMap)
        {
            // Starting from extreme bounds, AddL grows the rectangle around both vertices
            // converted to layout coordinates.
            RECTANGLE ret = new RECTANGLE(int.MaxValue, int.MinValue, int.MinValue, int.MaxValue);
            bool batchingEnabled = true;
            ret = ret.AddL(editorMap.GeoToLayout(this._vertex, out batchingEnabled));
            ret = ret.AddL(editorMap.GeoToLayout(this._collidingVertex, out batchingEnabled));
            // Left and right are pushed out by four times the width, top and bottom by four times
            // the height. Example: points 30 apart horizontally and 6 vertically become 270 wide
            // and 54 high.
            int vertexDistance = ret.AbsWidth;
            int vertexDistance2 = ret.AbsHeight;
            ret.Left -= 4 * vertexDistance;
            ret.Right += 4 * vertexDistance;
            ret.Top += 4 * vertexDistance2;
            ret.Bottom -= 4 * vertexDistance2;
            // A side under 10 units gains 5 at each end; Top lies above Bottom here, so height
            // grows by raising Top.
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
        /// Correction needs a tracked layer without a member layer; AutoCorrect tests this again
        /// under the write lock.
        /// </summary>
        public override bool CanAutoCorrect
        {
            get { return this._tracker.TrackedLayer.MemberLayer == null; }
        }

        /// <summary>
        /// Replaces the stored vertex with the colliding point, under a write lock in the
        /// TA_Autocorrect transaction. It returns unchanged if the layer has a member layer, the
        /// object is deleted or grouped, or the stored part or vertex index is now out of range.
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
                // Entry 0 lies in the tracked layer. The object is read by its unsorted index and
                // written back by its sorted index.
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
                // The edited coordinates become a new unbound object with the old centroid,
                // repaired for the layer type, which replaces the stored object.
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
        /// Under a read lock, false when either object is deleted or grouped, the colliding layer
        /// is missing, a vertex cannot be found again, both points coincide, or their geo distance
        /// reaches MinimumDistance.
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
                // A single entry means both vertices lie in one object; otherwise the colliding
                // layer is fetched from the project by its stored key.
                Layer collidingLayer = (this._involvedObjects.Length == 1) 
                                    ? layer 
                                    : layer.Project.GetLayer(Tools.CreateResourceKey(ProjectResourceType.Layer, this._involvedObjects[1][0])) as Layer;
                if (collidingLayer == null)
                    return false;
                int collidingIndex = (this._involvedObjects.Length == 1) ? this._involvedObjects[0][1] : this._involvedObjects[1][1];
                if (collidingLayer.IsDeletedOrGrouped_Impl(collidingIndex))
                    return false;
                IGeoObject geo = layer.GetGeoObject_Unsorted_Impl(index);
                // If the part index no longer exists, FindVertex locates the stored point and
                // resets part and vertex index through ref; a negative vertex index means it was
                // not found.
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
                // The vertex at the stored position must still equal the stored point, or it is
                // searched for again; the colliding side follows the same steps.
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

                // Equal points yield false; otherwise the freshly computed distance is compared
                // with the session preference.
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
        /// err must be a VerticesTooNarrowError, or the cast throws. Only the first involved object
        /// is compared, and the part indices may match in either role. Example: parts 0/2 at
        /// distance 1.0 against parts 2/0 at 3.0 on the same first object gives true; equal
        /// distances give false.
        /// </summary>
        public override bool IsShorter(EditorError err)
        {
            VerticesTooNarrowError err2 = (VerticesTooNarrowError)err;
            if (!this._involvedObjects[0].Equals(err2._involvedObjects[0]))
                return false;

            if (this._distance < err2._distance)
            {
                if ((this._partIndex == err2._partIndex && this._collidingPartIndex == err2._collidingPartIndex)
                    || (this._partIndex == err2._collidingPartIndex && this._collidingPartIndex == err2._partIndex))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// True when the two points match in either order; indices, objects and distance play no
        /// part.
        /// </summary>
        public override bool IsIdentical(EditorError err)
        {
            VerticesTooNarrowError err2 = (VerticesTooNarrowError)err;
            if (this._vertex.Equals(err2._vertex) && this._collidingVertex.Equals(err2._collidingVertex)
                || this._vertex.Equals(err2._collidingVertex) && this._collidingVertex.Equals(err2._vertex))
                return true;
            return false;
        }
	}
}
