using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices.ComTypes;

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Projections;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Shared.WinTypes;

using Point = System.Drawing.Point;
using PointF = System.Drawing.PointF;

namespace SymeLor.GeoMarketing.Backend
{

    /// <summary>
    /// This class represents a layer in the GeoLiteUpdate DB. It has names for 
    /// the various project management informations, and it holds the physical data 
    /// list. 
    /// </summary>
    public partial class Layer : ProjectMember, ILayer
    {
        /// <summary>
        /// Gets the first free unsorted index by searching for an object that is marked as deleted. 
        /// If there is no empty slot a new one will be allocated and it returns the next index<para />
        /// Note: This method can also called for spatial and table layers, in that case a default index is used
        /// </summary>
        /// <returns>The first free unsorted index</returns>
        private int FirstFreeUnsortedIndex_Impl
        {
            get
            {
                // When no object is deleted there is no free slot, so space for one more is
                // reserved and the slot after the last is used.
                if (PhysicalObjectCount_Impl == LogicalObjectCount_Impl)
                {
                    this.AllocationHint(_physicalObjectCount + 1, 0, 0, 0);
                    return _physicalObjectCount;
                }
                else
                {
                    // Linear scan: the first deleted slot is reused, which keeps the physical list
                    // compact at the cost of O(n) per insert.
                    for (int i = 0; i < PhysicalObjectCount_Impl; i++)
                    {
                        // check every element if it is deleted and if so return the found index
                        if (IsDeleted_Impl(i))
                            return i;
                    }
                    // if there was no empty slot found then allocate a new one and return the next index
                    this.AllocationHint(_physicalObjectCount + 1, 0, 0, 0);
                    return _physicalObjectCount;
                }
            }
        }

        /// <summary>
        /// Removes a geo object at the specified unsorted index. The geography will be deleted, but
        /// the coordinates will not (just the position and length in the allocated data block).
        /// This means, that this can only be used in concert with a subsequent insert operation.
        /// </summary>
        /// <remarks>
        /// This is an internal function; it will not block the transaction memento.
        /// </remarks>
        /// <param name="unsortedIndex"></param>
        /// <param name="ta"></param>
        unsafe private void RemoveGeoObject_Unsorted_Impl(int unsortedIndex, Transaction ta)
        {
            // In order to avoid many small changes of the layer extended data its better to invalidate
            // tiles before making any other change. Note: this does not change the tile data and therefore
            // is not destructive
            if (UseTiles_Impl)
            {
                // The tile flag is switched off only after the memento is saved, so undo restores
                // tile use.
                ta.SaveObjectMemento(this);
                _useTiles = false;
            }

            // The box is read before the header is marked deleted; it has no other effect here
            // that the code shows.
            GetGeoObjectBox_Unsorted_Impl(unsortedIndex);

            // Memento for the offset and length of the object in the data block
            long pointerOffset = sizeof(RGX_BlockHeader) + 8L * unsortedIndex;
            // The pointer entry is saved for undo even though this method does not change it; the
            // caller rewrites it.
            ta.SaveRawUndoData(this, 5, _allocData.GeoPointerListOffset, pointerOffset, 8);

            // mark the object header as deleted
            long offset = _project.ReadLong(_allocData.GeoPointerListOffset, pointerOffset, _key) +
                sizeof(RGX_BlockHeader);
            ta.SaveRawUndoData(this, 0, _allocData.GeoDataOffset, offset, sizeof(RGX_GeoObjectHeader));
            RGX_GeoObjectHeader geoHeader = new RGX_GeoObjectHeader();
            _project.ReadTo(_allocData.GeoDataOffset, offset, &geoHeader, sizeof(RGX_GeoObjectHeader), _key);
            // An ObjectIndex of -1 marks the header as deleted; the coordinates stay in place and
            // are not saved for undo.
            geoHeader.ObjectIndex = -1;
            _project.WriteFrom(_allocData.GeoDataOffset, offset, &geoHeader, sizeof(RGX_GeoObjectHeader), _key);
        }

        /// <summary>
        /// Returns the base layer. For segmented layers (i. e. layers with one
        /// <see cref="Column"/>), the segment layer is returned.
        /// </summary>
        public Layer BaseLayer
        {
            get
            {
                // A segmented layer delegates to its member column's layer, recursively, until a
                // layer without a member column is reached.
                if (_memberColumn != null)
                {
                    return _memberColumn.Layer.BaseLayer;
                }
                else
                {
                    return this;
                }
            }
        }

        public int AddOleObject(RectF mapRectangle, IProjection projection,
            string filename, bool asLink)
        {
            if (this._disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            if (_layerType != LayerType.Ole)
                throw new InvalidOperationException("Err_CantInsertElementIntoGeoLayer");

            Transaction ta = StartAndGetTransaction("TA_AddOleElement");

            try
            {
                WriteLock(ta);

                // lazily load extended data
                if (!_extendedDataCached)
                    this.LoadExtendedData();

                ta.SaveObjectMemento(this);
                OleObject obj;
                // Each embedded object gets its own empty exclusive resource, whose stream the OLE
                // object then writes into.
                EmbeddedResource res = (EmbeddedResource)_project.AddExclusiveResource(new byte[] { });
                if (asLink)
                {
                    obj = OleObject.CreateLinkedObject(res.ResourceStream, filename);
                }
                else
                {
                    obj = OleObject.CreateEmbeddedObject(res.ResourceStream, filename);
                }
                // New objects always go to the end of the sorted order, while the physical slot
                // may be an earlier freed one.
                int unsortedIndex = this.FirstFreeUnsortedIndex_Impl;
                int sortedIndex = this.LogicalObjectCount_Impl;
                int objectKey = UpdateStructuresOnInsert(unsortedIndex, sortedIndex, ta);

                // The element is stored in unprojected coordinates, centred on the rectangle's
                // centre.
                Point pos = projection.Unproject(new PointF((mapRectangle.Left + mapRectangle.Right) / 2f, (mapRectangle.Top + mapRectangle.Bottom) / 2f));
                // The map width is treated as kilometres and turned into an angle on a sphere of
                // radius 6378.137 km in millionths of a degree; 1 km gives about 8993 units before
                // the projection correction.
                int width = (int)projection.Unproject((float)(mapRectangle.AbsWidth * 180000000.0 / Math.PI / 6378.137f), pos);
                int height = (int)projection.Unproject((float)(mapRectangle.AbsHeight * 180000000.0 / Math.PI / 6378.137f), pos);
                // Odd sizes split so that the extra unit goes right and down; a width of 5 gives 2
                // to the left and 3 to the right, keeping the total exact.
                RECTANGLE rect = new RECTANGLE(pos.X - width / 2, pos.Y + height / 2, pos.X + (width + 1) / 2, pos.Y - (height + 1) / 2);

                OleElement element = new OleElement(this, null, null, objectKey, rect, obj, res.Key, unsortedIndex);
                this._elements.Add(element);
                ObjLayer_ExtendBoundingBox(element.GetMapRectangle(this.DefaultProjection));
                EventHub.FireEvent(ta, this, EventHub.EventType.ObjectsChanged, true,
                    new EventHub.ObjectRange(unsortedIndex, sortedIndex, objectKey));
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

        public int AddOleObject(RectF mapRectangle, IProjection projection, IDataObject iDataObject)
        {
            if (this._disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            if (_layerType != LayerType.Ole)
                throw new InvalidOperationException("Err_CantInsertElementIntoGeoLayer");

            Transaction ta = StartAndGetTransaction("TA_AddOleElement");

            try
            {
                WriteLock(ta);

                // lazily load extended data
                if (!_extendedDataCached)
                    this.LoadExtendedData();

                ta.SaveObjectMemento(this);
                OleObject obj;
                EmbeddedResource res = (EmbeddedResource)_project.AddExclusiveResource(new byte[] { });
                obj = OleObject.CreateEmbeddedObject(res.ResourceStream, iDataObject);
                int unsortedIndex = this.FirstFreeUnsortedIndex_Impl;
                int sortedIndex = this.LogicalObjectCount_Impl;
                int objectKey = UpdateStructuresOnInsert(unsortedIndex, sortedIndex, ta);

                Point pos = projection.Unproject(new PointF((mapRectangle.Left + mapRectangle.Right) / 2f, (mapRectangle.Top + mapRectangle.Bottom) / 2f));
                int width = (int)projection.Unproject((float)(mapRectangle.AbsWidth * 180000000.0 / Math.PI / 6378.137f), pos);
                int height = (int)projection.Unproject((float)(mapRectangle.AbsHeight * 180000000.0 / Math.PI / 6378.137f), pos);
                RECTANGLE rect = new RECTANGLE(pos.X - width / 2, pos.Y + height / 2, pos.X + (width + 1) / 2, pos.Y - (height + 1) / 2);

                OleElement element = new OleElement(this, null, null, objectKey, rect, obj, res.Key, unsortedIndex);
                this._elements.Add(element);
                ObjLayer_ExtendBoundingBox(element.GetMapRectangle(this.DefaultProjection));
                EventHub.FireEvent(ta, this, EventHub.EventType.ObjectsChanged, true,
                    new EventHub.ObjectRange(unsortedIndex, sortedIndex, objectKey));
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

        public int AddOleObject(RectF mapRectangle, IProjection projection,
            OLEUIINSERTOBJECT oleData, byte[] filenameBuffer, out bool activateImmediately)
        {
            if (this._disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            if (_layerType != LayerType.Ole)
                throw new InvalidOperationException("Err_CantInsertElementIntoGeoLayer");

            Transaction ta = StartAndGetTransaction("TA_AddOleElement");

            try
            {
                WriteLock(ta);

                // lazily load extended data
                if (!_extendedDataCached)
                    this.LoadExtendedData();

                ta.SaveObjectMemento(this);
                EmbeddedResource res = (EmbeddedResource)_project.AddExclusiveResource(new byte[] { });
                OleObject obj = null;
                try
                {
                    // A page size of 21000 by 29700 is passed to the dialog, in hundredths of a
                    // millimetre.
                    obj = OleObject.CreateFromDialog(res.ResourceStream, oleData, filenameBuffer, new Size(210*100, 297*100), out activateImmediately);
                }
                catch (Exception ex)
                {
                    // The resource is dropped on any failure so no empty resource remains in the
                    // project.
                    _project.DeleteMember(res.Key);
                    if (ex is TransactionCancelledException)
                    {
                        activateImmediately = false;
                        // A cancelled dialog is not an error; -1 is returned and the finally block
                        // still commits the transaction.
                        return -1;
                    }
                    throw;
                }
                int unsortedIndex = this.FirstFreeUnsortedIndex_Impl;
                int sortedIndex = this.LogicalObjectCount_Impl;
                int objectKey = UpdateStructuresOnInsert(unsortedIndex, sortedIndex, ta);

                Point pos = projection.Unproject(new PointF((mapRectangle.Left + mapRectangle.Right) / 2f, (mapRectangle.Top + mapRectangle.Bottom) / 2f));
                int width = (int)projection.Unproject((float)(mapRectangle.AbsWidth * 180000000.0 / Math.PI / 6378.137f), pos);
                int height = (int)projection.Unproject((float)(mapRectangle.AbsHeight * 180000000.0 / Math.PI / 6378.137f), pos);
                RECTANGLE rect = new RECTANGLE(pos.X - width / 2, pos.Y + height / 2, pos.X + (width + 1) / 2, pos.Y - (height + 1) / 2);

                OleElement element = new OleElement(this, null, null, objectKey, rect, obj, res.Key, unsortedIndex);
                this._elements.Add(element);
                ObjLayer_ExtendBoundingBox(element.GetMapRectangle(this.DefaultProjection));
                EventHub.FireEvent(ta, this, EventHub.EventType.ObjectsChanged, true,
                    new EventHub.ObjectRange(unsortedIndex, sortedIndex, objectKey));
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

        public int AddOleObject(RectF mapRectangle, IProjection projection,
            IEmbeddedResource resource, bool displayAsIcon)
        {
            if (this._disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            Transaction ta = StartAndGetTransaction("TA_AddOleElement");
            try
            {
                WriteLock(ta);

                // lazily load extended data
                if (!_extendedDataCached)
                    this.LoadExtendedData();

                ta.SaveObjectMemento(this);

                // This overload reuses the given resource instead of creating one, and does not
                // check the layer type.
                OleObject obj = OleObject.LoadEmbeddedObject(resource.ResourceStream, displayAsIcon);

                int unsortedIndex = this.FirstFreeUnsortedIndex_Impl;
                int sortedIndex = this.LogicalObjectCount_Impl;
                int objectKey = UpdateStructuresOnInsert(unsortedIndex, sortedIndex, ta);

                Point pos = projection.Unproject(new PointF((mapRectangle.Left + mapRectangle.Right) / 2f, (mapRectangle.Top + mapRectangle.Bottom) / 2f));
                int width = (int)projection.Unproject((float)(mapRectangle.AbsWidth * 180000000.0 / Math.PI / 6378.137f), pos);
                int height = (int)projection.Unproject((float)(mapRectangle.AbsHeight * 180000000.0 / Math.PI / 6378.137f), pos);
                RECTANGLE rect = new RECTANGLE(pos.X - width / 2, pos.Y + height / 2, pos.X + (width + 1) / 2, pos.Y - (height + 1) / 2);

                OleElement element = new OleElement(this, null, null, objectKey, rect, obj, resource.Key, unsortedIndex);
                this._elements.Add(element);
                ObjLayer_ExtendBoundingBox(element.GetMapRectangle(this.DefaultProjection));
                EventHub.FireEvent(ta, this, EventHub.EventType.ObjectsChanged, true,
                    new EventHub.ObjectRange(unsortedIndex, sortedIndex, objectKey));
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
        /// Verschiebt die unter den angegebenen logischen Indizes in diesem Layer enthaltenen Objekte um den angegebenen
        /// Versatz
        /// </summary>
        /// <param name="keys">Die zu verschiebenden logischen Indizes in diesem Layer. Die Indizes bleiben unverändert.</param>
        /// <param name="v">Der Versatz der Verschiebung</param>
        /// <param name="projection">Die Projektion, in der der Begrenzungsrahmen der Objekte berechnet werden soll.</param>
        public void ShiftElements(int[] keys, VectorF v, IProjection projection)
        {
            if (this._disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            Transaction ta = StartAndGetTransaction("TA_ShiftElements");
            try
            {
                WriteLock(ta);

                // lazily load extended data
                if (!_extendedDataCached)
                    LoadExtendedData();

                ta.SaveObjectMemento(this);

                // Returning here still commits through finally, so an empty key list leaves only
                // the saved memento.
                if (keys == null || keys.Length == 0) return;
                // Keys are sorted in place, which changes the caller's array, so that BinarySearch
                // below is valid.
                Array.Sort(keys);
                // The start box is empty with inverted infinite bounds, so the first combined
                // element defines it.
                RectF bbox = new RectF(float.PositiveInfinity, float.NegativeInfinity, float.NegativeInfinity, float.PositiveInfinity);
                IProjection Proj = this.DefaultProjection;
                foreach (LayoutElement layoutElement in _elements)
                {
                    if (Array.BinarySearch(keys, layoutElement.Key) >= 0)
                    {
                        layoutElement.Shift(v, projection);
                    }
                    // Every element is combined, not only the moved ones, so the box is rebuilt
                    // from scratch.
                    bbox = bbox.CombineL(layoutElement.GetMapRectangle(Proj));
                }

                this.SetBoundingBox(Proj.Unproject(bbox), bbox);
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
        /// Strecht die unter den angegebenen logischen Indizes in diesem Layer enthaltenen Objekte um den angegebenen Wert
        /// </summary>
        /// <param name="keys">Die zu streckenden logischen Indizes in diesem Layer. Die Indizes bleiben unverändert.</param>
        /// <param name="v">Der Wert der Streckung</param>
        /// <param name="st">Die Richtung, in die gestreckt werden soll</param>
        /// <param name="Proportional">Gibt an, ob proportional gestreckt werden soll</param>
        /// <param name="projection">Die Projektion, in der der Begrenzungsrahmen der Objekte berechnet werden soll</param>
        public void StretchElements(int[] keys, VectorF v, StretchType st, bool Proportional, IProjection projection)
        {
            if (this._disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            Transaction ta = StartAndGetTransaction("TA_StretchElements");

            try
            {
                WriteLock(ta);

                // lazily load extended data
                if (!_extendedDataCached)
                    LoadExtendedData();

                ta.SaveObjectMemento(this);

                if (keys == null || keys.Length == 0) return;
                Array.Sort(keys);
                RectF bbox = new RectF(float.PositiveInfinity, float.NegativeInfinity, float.NegativeInfinity, float.PositiveInfinity);
                IProjection Proj = this.DefaultProjection;
                foreach (LayoutElement layoutElement in _elements)
                {
                    if (Array.BinarySearch(keys, layoutElement.Key) >= 0)
                    {
                        // Each element is stretched relative to its own rectangle in the given
                        // projection, not the group's box.
                        layoutElement.Stretch(v, st, Proportional, layoutElement.GetMapRectangle(projection), projection);
                    }
                    bbox = bbox.CombineL(layoutElement.GetMapRectangle(Proj));
                }

                this.SetBoundingBox(Proj.Unproject(bbox), bbox);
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
        /// Setzt die geografischen Daten des Objekts in diesem Layer auf die übergebenen Koordinaten (backend Optimierung)
        /// </summary>
        public void SetGeoObject(int objectIndex, IGeoObject obj)
        {
            if (this._disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            Transaction ta = StartAndGetTransaction("TA_SetGeoObject");
            try
            {
                WriteLock(ta);
                int unsortedIndex = this.SortedIndexToUnsortedIndex_Impl(objectIndex);
                EventHub.ObjectRange ObjectRange =
                    new EventHub.ObjectRange(unsortedIndex, objectIndex, UnsortedIndexToKey_Impl(unsortedIndex));
                // Change events are fired before the change, with false, and again afterwards with
                // true.
                EventHub.FireEvent(ta, this, EventHub.EventType.GeometryChanged, false,
                    ObjectRange
                );
                EventHub.FireEvent(ta, this, EventHub.EventType.CentroidChanged, false,
                    ObjectRange
                );

                bool alock = IsObjectAggregationLocked_Unsorted_Impl(unsortedIndex);
                Dictionary<int, string> columnValues = new Dictionary<int, string>();
                object cookie = null;
                foreach (Column c in _columns)
                {
                    if (c.IsOwnerColumn || c.IsAlternativeOwnerColumn)
                    {
                        if (c.IsNullable_Impl && c.IsNull_Impl(unsortedIndex))
                            columnValues[c.ColumnID] = "";
                        else
                            columnValues[c.ColumnID] = (string)c[unsortedIndex];
                        // Objects with an owner value are first taken out of their aggregation
                        // with an empty value and re-added with the old value after the geometry
                        // changes, so aggregates reflect the new shape.
                        if (!columnValues[c.ColumnID].Equals(""))
                        {
                            if (cookie == null)
                                cookie = StartMultiAggregation();
                            c.AggregateObject(objectIndex, "", cookie);
                        }
                    }
                }
                // MaxValue as block end and -1 as search position leave placement fully to the
                // insert routine.
                long dummy = long.MaxValue;
                SetGeoObject_Impl(UnsortedIndexToKey_Impl(unsortedIndex), obj, ta, alock, cookie, -1, ref dummy);
                if (cookie != null)
                {
                    foreach (Column c in _columns)
                    {
                        if (columnValues.ContainsKey(c.ColumnID))
                            c.AggregateObject(objectIndex, columnValues[c.ColumnID], cookie);
                    }
                    FinishMultiAggregation(cookie);
                }
                if (IsPointLayerWithCells_Impl)
                {
                    // Point layers with cells depend on point positions, so the cells are rebuilt
                    // after each geometry change.
                    RebuildAggregationCells_Impl(ta);
                }

                EventHub.FireEvent(ta, this, EventHub.EventType.GeometryChanged, true,
                    ObjectRange
                );
                EventHub.FireEvent(ta, this, EventHub.EventType.CentroidChanged, true,
                    ObjectRange
                );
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
        /// Setzt die geografischen Daten eines Objekts im Layer um die übergebenen Koordinaten zu verwenden (Backend Optimierung)
        /// </summary>
        /// <param name="objectIndex">Index des zu ersetzenden Objekts</param>
        /// <param name="obj">Neue Form des Objekts</param>
        /// <returns>Position geschriebenen geografischen Daten</returns>
        public long SetGeoObject(int objectIndex, IGeoObject obj, long insertSearchPosition, 
                                 ref long geodataBlockEnd)
        {
            if (this._disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            Transaction ta = StartAndGetTransaction("TA_SetGeoObject");
            try
            {
                WriteLock(ta);
                int unsortedIndex = this.SortedIndexToUnsortedIndex_Impl(objectIndex);
                EventHub.ObjectRange ObjectRange =
                    new EventHub.ObjectRange(unsortedIndex, objectIndex, UnsortedIndexToKey_Impl(unsortedIndex));
                EventHub.FireEvent(ta, this, EventHub.EventType.GeometryChanged, false,
                    ObjectRange
                );
                EventHub.FireEvent(ta, this, EventHub.EventType.CentroidChanged, false,
                    ObjectRange
                );

                bool alock = IsObjectAggregationLocked_Unsorted_Impl(unsortedIndex);
                Dictionary<int, string> columnValues = new Dictionary<int, string>();
                object cookie = null;
                foreach (Column c in _columns)
                {
                    if (c.IsOwnerColumn || c.IsAlternativeOwnerColumn)
                    {
                        if (c.IsNullable_Impl && c.IsNull_Impl(unsortedIndex))
                            columnValues[c.ColumnID] = "";
                        else
                            columnValues[c.ColumnID] = (string)c[unsortedIndex];
                        if (!columnValues[c.ColumnID].Equals(""))
                        {
                            if (cookie == null)
                                cookie = StartMultiAggregation();
                            c.AggregateObject(objectIndex, "", cookie);
                        }
                    }
                }
                long geodataBlockStart = SetGeoObject_Impl(UnsortedIndexToKey_Impl(unsortedIndex), obj, ta, alock, cookie,
                                                           insertSearchPosition, ref geodataBlockEnd);
                if (cookie != null)
                {
                    foreach (Column c in _columns)
                    {
                        if (columnValues.ContainsKey(c.ColumnID))
                            c.AggregateObject(objectIndex, columnValues[c.ColumnID], cookie);
                    }
                    FinishMultiAggregation(cookie);
                }
                if (IsPointLayerWithCells_Impl)
                {
                    RebuildAggregationCells_Impl(ta);
                }

                EventHub.FireEvent(ta, this, EventHub.EventType.GeometryChanged, true,
                    ObjectRange
                );
                EventHub.FireEvent(ta, this, EventHub.EventType.CentroidChanged, true,
                    ObjectRange
                );

                return geodataBlockStart;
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

        internal unsafe long SetGeoObject_Impl(int objectKey, IGeoObject obj, Transaction ta, bool locked, object aggregationCookie,
                                               long insertSearchPosition, ref long geodataBlockEnd)
        {
            if (this._disposed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

            if (obj is UnboundGeoObject)
                ((UnboundGeoObject)obj).Repair(this.Type);
            int unsortedIndex = GetUnsortedObjectIndex(objectKey);

            EventHub.ObjectRange ObjectRange =
                new EventHub.ObjectRange(unsortedIndex, UnsortedIndexToSortedIndex_Impl(unsortedIndex), UnsortedIndexToKey_Impl(unsortedIndex));
            EventHub.FireEvent(ta, this, EventHub.EventType.GeometryChanged, false,
                ObjectRange
            );
            EventHub.FireEvent(ta, this, EventHub.EventType.CentroidChanged, false,
                ObjectRange
            );
            // This must run before the old object is removed, because it reads the current header
            // and coordinates; if the object touches the layer's box, the whole box is recomputed
            // afterwards, since shrinking cannot be done by merging.
            bool bUpdateBBox = IsGeoObjectOnBBoxEdge_Unsorted_Impl(unsortedIndex, ta);

            // build a segmented geo object if this is a segmented layer
            if (this.Segmented)
            {
                // A segmented object built against another base layer cannot be stored here, so it
                // is rebuilt against this layer's base layer.
                if (!(obj is SegmentedGeoObject) || ((SegmentedGeoObject)obj).SegmentLayer != this.BaseLayer)
                {
                    obj = SegmentateNewObject(obj, ta, aggregationCookie, unsortedIndex);
                }
            }

            // get the position and size of the object as currently existing in the layer and the
            // size of the new object. The old position is only reused if both sizes are equal.
            long insertAt = GetInternalGeoObjectOffset_Unsorted_Impl(unsortedIndex);
            // Sizes are compared in bytes as laid out in the geodata block: one object header
            // plus, per part, the coordinate payload and, for non-point layers, a part header.
            int oldObjectSize = GetGeoObjectSize_Unsorted_Impl(unsortedIndex);
            int newObjectSize = -1;
            if (!_segmented)
            {
                // calculate size of object in layer
                if (this.Type == LayerType.Point)
                {
                    // Point layers store their coordinates straight after the object header with
                    // no part headers; for example two parts of 3 and 2 points give the header
                    // size plus 5 times sizeof(Point).
                    newObjectSize = sizeof(RGX_GeoObjectHeader);
                    foreach (Point[] part in obj.GetCoords())
                    {
                        newObjectSize += sizeof(Point) * part.Length;
                    }
                }
                else
                {
                    newObjectSize = sizeof(RGX_GeoObjectHeader);
                    foreach (Point[] part in obj.GetCoords())
                    {
                        // Non-point layers add one part header per part; two parts of 3 and 2
                        // points give the header size plus 2 part headers plus 5 times
                        // sizeof(Point).
                        newObjectSize += sizeof(RGX_ObjectPartHeader) + sizeof(Point) * part.Length;
                    }
                }
            }
            else
            {
                SegmentedGeoObject segobj = obj as SegmentedGeoObject;
                newObjectSize = sizeof(RGX_GeoObjectHeader);
                foreach (var part in segobj.GetSegmentedCoords())
                {
                    // Segmented layers store segment references instead of coordinates, so the
                    // size counts references per part, not points.
                    newObjectSize += sizeof(RGX_ObjectPartHeader) + sizeof(RGX_SegmentReference) * part.Length;
                }
            }

            // The caller's search position is returned unchanged only when the new geometry fits
            // the old slot exactly; any size change forces a fresh placement, and the caller then
            // receives the start of the newly written block instead.
            long resultPosition = insertSearchPosition;
            if (newObjectSize != oldObjectSize)
            {
                // A size mismatch discards the old offset, so the insert routines look for new
                // space rather than writing over a slot that is too small or too large.
                insertAt = -1;
                resultPosition = -1;
            }

            // delete old geo object. This actually does not remove objects geoinformation, but it
            // will cause a friendly corruption of the object if the transaction is undone: the index
            // in the offset table will point to a slot in the list of all geoobjects. In that list, the
            // object header will be marked with -1. A normal client will see a deleted object,
            // while a bad client, which ignores that mark, will see a corrupted, but nonempty object.
            // The advantage this has is that the object coordinates do not need to be saved, which is
            // a noteworthy costs factor when dealing with points datasets. 
            RemoveGeoObject_Unsorted_Impl(unsortedIndex, ta);

            // from this point on, we handle a modified layer object list, so save the memento
            ta.SaveObjectMemento(this);

            // decrement the visible object count. The object still exists physically, but we reduce the
            // logical count to allow readers to see a correct count value while querying objects.
            _logicalObjectCount--;

            long geoBlockStart;
            RectF projectedBounds;
            BoundingBox boundingBox;

            // save geodata in layer.
            if (Type == LayerType.Point)
                geoBlockStart = InsertPointObject(obj, unsortedIndex, ta, out boundingBox, out projectedBounds, insertAt, insertSearchPosition, ref geodataBlockEnd);
            else if (_segmented)
                geoBlockStart = InsertSegmentedObject((SegmentedGeoObject)obj, unsortedIndex, ta, out boundingBox, out projectedBounds, insertAt, insertSearchPosition, ref geodataBlockEnd);
            else
                geoBlockStart = InsertUnsegmentedObject(obj, unsortedIndex, ta, out boundingBox, out projectedBounds, insertAt, insertSearchPosition, ref geodataBlockEnd);
            if (resultPosition < 0) resultPosition = geoBlockStart;

            // restore logical object count to make the object accessible again
            _logicalObjectCount++;

            // adjust the object offset table
            long pointerOffset = sizeof(RGX_BlockHeader) + 8L * unsortedIndex;
            ta.SaveRawUndoData(this, 5, _allocData.GeoPointerListOffset, pointerOffset, 8);
            // The pointer table stores offsets relative to the block data, so the block header
            // size is subtracted from the absolute start returned by the insert routine.
            _project.WriteLong(_allocData.GeoPointerListOffset, pointerOffset,
                geoBlockStart - sizeof(RGX_BlockHeader), _key);

            // adjust aggregation locked flag
            SetObjectAggregationLocked_Unsorted_Impl(unsortedIndex, locked, ta);

            // adjust bounding box
            if (bUpdateBBox)
            {
                UpdateGeoBoundingBox(ta);
            }
            else
            {
                // When the object was not on the edge, the box can only grow, so the new object's
                // box is merged into the current one.
                this._boundingBox = this.BoundingBox;
                this._boundingBox.Merge(boundingBox);
                this._projectedBoundingBox = this._projectedBoundingBox.CombineL(projectedBounds);
            }

            EventHub.FireEvent(ta, this, EventHub.EventType.GeometryChanged, true,
                ObjectRange
            );
            EventHub.FireEvent(ta, this, EventHub.EventType.CentroidChanged, true,
                ObjectRange
            );

            return resultPosition;
        }

        /// <summary>
        /// Checks if a geo object is on the edge of the bounding box.
        /// </summary>
        /// <param name="unsortedIndex"></param>
        /// <param name="ta"></param>
        /// <returns></returns>
        unsafe private bool IsGeoObjectOnBBoxEdge_Unsorted_Impl(int unsortedIndex, Transaction ta)
        {
            // Indices outside the physical range have no stored object and can never lie on the
            // edge.
            if (unsortedIndex < 0 || unsortedIndex >= PhysicalObjectCount_Impl)
                return false;

            long pointerOffset = sizeof(RGX_BlockHeader) + 8L * unsortedIndex;
            long geodataOffset = sizeof(RGX_BlockHeader) +
                                 _project.ReadLong(_allocData.GeoPointerListOffset, pointerOffset, _key);

            // A stored offset below zero yields a position before the block data; such a pointer
            // is treated as having no object.
            if (geodataOffset < sizeof(RGX_BlockHeader))
                return false;

            // Read the object header from the geodata section of the layer. Set the file position after the
            // geoheader for further geodata items to be read from that position on.
            // Read the header, this advances the position marker
            RGX_GeoObjectHeader geoRec = new RGX_GeoObjectHeader();
            _project.ReadTo(_allocData.GeoDataOffset, geodataOffset, &geoRec, sizeof(RGX_GeoObjectHeader), _key);
            geodataOffset += sizeof(RGX_GeoObjectHeader);


            BoundingBox layerBoundingBox = this.BoundingBox;
            BoundingBox objectBoundingBox = geoRec.BoundingBox.ToBoundingBox();
            // Equality with any edge of the layer box means removing the object could shrink the
            // box.
            if (objectBoundingBox.North == layerBoundingBox.North || objectBoundingBox.South == layerBoundingBox.South)
            {
                return true;
            }

            // When the layer box wraps across the date line, the back edges are compared; an
            // unwrapped object on the east side is compared after shifting by 360000000 units, one
            // full turn of longitude.
            if (layerBoundingBox.SmallerFromBack)
            {
                if (objectBoundingBox.SmallerFromBack)
                {
                    if (objectBoundingBox.BackWest == layerBoundingBox.BackWest || objectBoundingBox.BackEast == layerBoundingBox.BackEast)
                    {
                        return true;
                    }
                }
                else
                {
                    if (objectBoundingBox.West == layerBoundingBox.BackWest)
                    {
                        return true;
                    }
                    else if (objectBoundingBox.East == layerBoundingBox.BackEast - 360000000)
                    {
                        return true;
                    }
                }
            }
            else
            {
                if (objectBoundingBox.West == layerBoundingBox.West || objectBoundingBox.East == layerBoundingBox.East)
                {
                    return true;
                }
            }

            // The geographic box may match none of the edges while the projected box still does,
            // so every stored point is projected and compared against the projected box.
            RectF projectedBox = this._projectedBoundingBox;
            IProjection proj = this.DefaultProjection;
            Point curPos = new Point();
            if (this._layerType == LayerType.Point)
            {
                // Point layers have no part headers, so ChildCount here counts points directly,
                // each 8 bytes.
                for (int i = 0; i < geoRec.ChildCount; ++i)
                {
                    // reads the item
                    _project.ReadTo(_allocData.GeoDataOffset, geodataOffset, &curPos, 8, _key);

                    // advances the position marker
                    geodataOffset += 8;

                    PointF ptLayer = proj.Project(curPos);
                    if (ptLayer.X == projectedBox.Left || ptLayer.X == projectedBox.Right ||
                        ptLayer.Y == projectedBox.Top || ptLayer.Y == projectedBox.Bottom)
                    {
                        return true;
                    }
                }
            }
            else if (this._layerType == LayerType.Region && Segmented)
            {
                RGX_ObjectPartHeader partRec = new RGX_ObjectPartHeader();
                RGX_SegmentReference segmentReference = new RGX_SegmentReference();
                for (int i = 0; i < geoRec.ChildCount; ++i)
                {
                    _project.ReadTo(_allocData.GeoDataOffset, geodataOffset, &partRec, sizeof(RGX_ObjectPartHeader), _key);
                    geodataOffset += sizeof(RGX_ObjectPartHeader);
                    for (int j = 0; j < partRec.ChildCount; ++j)
                    {
                        _project.ReadTo(_allocData.GeoDataOffset, geodataOffset, &segmentReference, sizeof(RGX_SegmentReference), _key);
                        geodataOffset += sizeof(RGX_SegmentReference);
                        // Segment references point into the base layer's segment data, read with
                        // the base layer's key.
                        long segOffset = sizeof(RGX_BlockHeader) + segmentReference.Offset;
                        for (int r = 0; r < segmentReference.Length; ++r)
                        {
                            // reads the item
                            _project.ReadTo(BaseLayer._allocData.SegmentDataOffset, segOffset, &curPos, 8, BaseLayer._key);

                            // advances the position marker
                            segOffset += 8;

                            PointF ptLayer = proj.Project(curPos);
                            if (ptLayer.X == projectedBox.Left || ptLayer.X == projectedBox.Right ||
                                ptLayer.Y == projectedBox.Top || ptLayer.Y == projectedBox.Bottom)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            else
            {
                RGX_ObjectPartHeader partRec = new RGX_ObjectPartHeader();
                for (int i = 0; i < geoRec.ChildCount; ++i)
                {
                    _project.ReadTo(_allocData.GeoDataOffset, geodataOffset, &partRec, sizeof(RGX_ObjectPartHeader), _key);
                    geodataOffset += sizeof(RGX_ObjectPartHeader);
                    for (int j = 0; j < partRec.ChildCount; ++j)
                    {
                        // reads the item
                        _project.ReadTo(_allocData.GeoDataOffset, geodataOffset, &curPos, 8, _key);

                        // advances the position marker
                        geodataOffset += 8;

                        PointF ptLayer = proj.Project(curPos);
                        if (ptLayer.X == projectedBox.Left || ptLayer.X == projectedBox.Right ||
                            ptLayer.Y == projectedBox.Top || ptLayer.Y == projectedBox.Bottom)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Inserts a geo object into this layer.
        /// </summary>
        /// <remarks>
        /// This is an internal function; it will not block the transaction memento.
        /// </remarks>
        /// <param name="obj">The geo object to insert</param>
        /// <param name="ta">The transaction to register the call with</param>
        /// <returns>The unsorted index.</returns>
        internal int InsertGeoObject_Unsorted_Impl(IGeoObject obj, Transaction ta)
        {
            // Placeholder block end and search position -1 let the overload choose placement
            // itself.
            long dummy = -1;
            return InsertGeoObject_Unsorted_Impl(obj, ta, ref dummy, -1);
        }
    }
}
