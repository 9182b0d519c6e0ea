/*
 * Manages a layer's place in an aggregation hierarchy. Each layer's _memberColumn is a column in
 * the layer below whose owner keys point to objects in this layer, and OwnerLayer is the layer
 * above. The code removes a level, inserts a duplicated owner level, deletes owner layers, creates
 * owner objects and runs multi-object aggregation sessions. It also frees the layer's storage
 * blocks, snapshots and restores state as mementos for undo, and forwards change notifications to
 * each user's view. Mutating methods start a named transaction, write-lock the layers they touch,
 * roll back on exception and commit in finally. A multi-aggregation session passes the object
 * returned by StartMultiAggregation to AggregateObject and then to CleanupMultiAggregation or
 * FinishMultiAggregation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using PointD = System.Drawing.Point;
using System.Reflection;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
	public partial class Layer : ProjectMember, ILayer
	{
		/// <summary>
		/// Removes this level from the middle of a hierarchy. Objects in the layer below are
		/// re-pointed from this layer's objects to those objects' owners above. The member column
		/// is then attached to OwnerLayer, and the layer is deleted from the project. The layer
		/// must not be open and must have a member column.
		/// </summary>
		public void DeleteAggregationLevel()
		{
			if (this._disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			if (this.IsOpen)
				throw new InvalidOperationException("Err_DeleteOpen");
			if (this._memberColumn == null)
				throw new InvalidOperationException();

			// Relinking is only needed when a layer exists above; otherwise only the member
			// deletion at the end runs.
			if (this.HasAnyOwnerLayer())
			{
				Transaction ta = this.StartAndGetTransaction("TA_DeleteAggregationLevel");
				try
				{
					// The lower layer is locked too, because its owner keys are rewritten below.
					this.WriteLock(ta);
					((Layer)_memberColumn.Layer).WriteLock(ta);

					// All three layers need their extended data (columns, keys) loaded before any
					// of it is read or changed.
					if (!this._extendedDataCached)
						this.LoadExtendedData();
					if (!_memberColumn.Layer._extendedDataCached)
						_memberColumn.Layer.LoadExtendedData();
					if (!((Layer)this.OwnerLayer)._extendedDataCached)
						((Layer)this.OwnerLayer).LoadExtendedData();

					// mark as deleting, saving TOC
					this.MarkAsDeleting(false);
					// Alternative owner layers are marked as deleting before SaveTOC, so the saved
					// table of contents records them together with this layer.
					foreach (Column col in this._columns)
					{
						if (col.IsAlternativeOwnerColumn && col.OwnerLayer != null)
						{
							((Layer)col.OwnerLayer).MarkAsDeleting(true);
						}
					}
					this._project.SaveTOC();

					// The loop runs over a copy because DeleteOwnerLayer can remove a column from
					// _columns during the loop.
					foreach (Column col in this._columns.ToArray())
					{
						// Disposed, ID and main owner columns are left alone; only data and
						// alternative owner columns are handled.
						if (col.IsDisposed || col.IsIDColumn || col.IsOwnerColumn) continue;
						if (col.OwnerLayer != null)
						{
							// The key is read before DeleteOwnerLayer runs, so the owner layer can
							// still be removed from the project afterwards.
							String ks = ((IProjectMember)col.OwnerLayer).Key;
							DeleteOwnerLayer(col);
							_project.DeleteMember(ks);
						}
						else
						{
							// A plain column whose counterpart above is aggregated with a
							// different mode has that counterpart set to NoAggregation.
							Column upper = col.ThisColumnAboveInMainOwnerLayer;
							if (upper != null && upper.IsAggregatedFromBelow && upper.AggregationMode != col.AggregationMode)
								upper.AggregationMode = ColumnAggregationMode.NoAggregation;
						}
					}

					// Maps each of this layer's object keys to that object's owner key above. The
					// entry -1 → -1 keeps unowned lower objects unowned. Example: a lower object
					// with owner key 7, where this layer's object 7 has owner key 3, gets owner
					// key 3.
					Dictionary<int, int> map = new Dictionary<int, int>();
					map[-1] = -1;
					{
						// remember owner keys
						Column ownerColUp = this.OwnerColumn as Column;
						for (int i = 0; i < this.PhysicalObjectCount_Impl; i++)
						{
							// Only objects that are neither deleted nor grouped get an entry.
							if (this.IsDeletedOrGrouped_Impl(i)) continue;
							int key = UnsortedIndexToKey_Impl(i);
							int ownerkey = ownerColUp.GetOwnerKey(i);
							map[key] = ownerkey;
						}
					}

					// The whole column is stored for undo before any key changes, so a rollback
					// restores the old links.
					_memberColumn.StoreAllForUndo(ta);
					{
						// change owner keys
						Layer downLayer = (Layer)_memberColumn.Layer;
						for (int i = 0; i < downLayer.PhysicalObjectCount_Impl; i++)
						{
							if (downLayer.IsDeletedOrGrouped_Impl(i)) continue;
							// An owner key that has no entry in the map throws
							// KeyNotFoundException, which reaches the catch block.
							int ownerkey = _memberColumn.GetOwnerKey(i);
							_memberColumn.SetOwnerKey(i, map[ownerkey], ta, true);
						}
					}
				}
				catch
				{
					this.RollbackTransaction();
					throw;
				}
				finally
				{
					this.CommitTransaction();
				}

				((Layer)OwnerLayer)._memberColumn = ((Layer)OwnerLayer)._revertedMemberColumn = this._memberColumn;
				this._memberColumn.SetOwnerLayer((Layer)OwnerLayer, null);
				this._memberColumn.RevertedOwnerLayer = (Layer)OwnerLayer;

				// Extended data is loaded again before the column links of the owner layer are
				// rebuilt.
				if (!_memberColumn.Layer._extendedDataCached)
					_memberColumn.Layer.LoadExtendedData();
				if (!((Layer)OwnerLayer)._extendedDataCached)
					((Layer)OwnerLayer).LoadExtendedData();

				// The owner layer's columns recompute their above/below links to match the
				// shortened chain.
				foreach (Column col in this.OwnerLayer.Columns)
				{
					col.UpdateColumnsBelowAndAbove_Impl();
				}

				((Column)OwnerColumn).SetOwnerLayer(null, null);
				((Column)OwnerColumn).RevertedOwnerLayer = null;

				// This layer is fully detached before it is removed from the project.
				this._memberColumn = this._revertedMemberColumn = null;
			}

			this._project.DeleteMember(this._key);
			this._project.SaveTOC();
		}

		internal void CreateInsertedOwnerLayer(Column ownerColumn, Transaction ta)
		{
			// With no layer above yet, a plain owner layer is created instead of an inserted one.
			if (ownerColumn.OwnerLayer == null)
			{
				CreateOwnerLayer(ownerColumn, ta);
				return;
			}

			this._project.WriteLock();
			try
			{
				// (1) save variables
				string layerName = this.FindOwnerLayerName();
				Color layerColor = this.FindOwnerColor();

				// (2) prepare projections
				Layer upper = ownerColumn.OwnerLayer as Layer;
				// The reverted owner layer is read before duplication and written back to the
				// column right after Duplicate.
				Layer lowerToBeReverted = ownerColumn.RevertedOwnerLayer;
				// Mementos of both layers and of every linked column let the transaction undo the
				// relinking.
				ta.SaveObjectMemento(this);
				ta.SaveObjectMemento(upper);
				foreach (Column col in this._columns)
				{
					if (col.ThisColumnAboveInMainOwnerLayer != null)
					{
						ta.SaveObjectMemento(col);
					}
				}
				foreach (Column col in upper._columns)
				{
					if (col.ThisColumnBelow != null)
					{
						ta.SaveObjectMemento(col);
					}
				}
	
				// (3) duplicate upper to create an owner layer
				Layer upperUpDup = ((Layer)(ownerColumn.OwnerLayer as Layer)).Duplicate(this._project, /*dup=*/ true, null);
				ownerColumn.RevertedOwnerLayer = lowerToBeReverted;
				// Marking the duplicate as temporary lets Dispose find it in the hierarchy and
				// delete it.
				upperUpDup._isTemporary = true;
				this._project.SaveTOC();

				// (4) change owner layer to make a real way up from bottom to top
				int i;
				// The loop walks backwards so that RemoveAt does not shift indexes not yet
				// visited. Each alternative owner column in the duplicate loses its owner layer
				// and data.
				for (i = upperUpDup._columns.Count - 1; i >= 0; i--)
				{
					if (upperUpDup._columns[i].IsAlternativeOwnerColumn)
					{
						upperUpDup._columns[i].SetOwnerLayer(null, null);
						upperUpDup._columns[i].DeleteData();
						upperUpDup._columns.RemoveAt(i);
					}
				}

				// (5) assign owner keys to owner layer
				Column ownerColUpDn = upperUpDup.OwnerColumn as Column;
				// Each object of the duplicate gets its own key as owner key. Because its owner
				// column points to the original upper layer, each new object belongs to the upper
				// object with the same key.
				for (i = 0; i < upperUpDup.PhysicalObjectCount_Impl; i++)
				{
					if (upperUpDup.IsDeletedOrGrouped_Impl(i)) continue;
					ownerColUpDn.SetOwnerKey(i, upperUpDup.UnsortedIndexToKey_Impl(i), ta, true);
				}

				// (6) assign owner layer to owner column
				ownerColumn.SetOwnerLayer(upperUpDup, ta);
				upperUpDup._memberColumn = ownerColumn;
				upperUpDup._revertedMemberColumn = null;
				((Column)upperUpDup.OwnerColumn).SetOwnerLayer(upper, ta);
				((Column)upperUpDup.OwnerColumn).RevertedOwnerLayer = null;
				upper._memberColumn = (Column)upperUpDup.OwnerColumn;

				//(7) remove old mementos and add new memento
				Layer.Memento m = upperUpDup.CreateMemento() as Layer.Memento;
				m.MemberColumn = null;
				ta.ResetObjectMemento(upperUpDup, m);
				ta.AddCreatedMember(upperUpDup);

				// (8) update columns
				foreach (Column col in this._columns)
				{
					// Links are rebuilt in all three layers, because each one's neighbours
					// changed.
					col.UpdateColumnsBelowAndAbove_Impl();
				}
				foreach (Column col in upper._columns)
				{
					col.UpdateColumnsBelowAndAbove_Impl();
				}
				foreach (Column col in upperUpDup._columns)
				{
					col.UpdateColumnsBelowAndAbove_Impl();
				}

				// (9) set default renderers
				upperUpDup.Name = layerName;

				// The owner layer is drawn opaque with a default brush and a pen in the computed
				// color.
				ILayerRenderer rOwner = upperUpDup.DefaultRenderer;
				rOwner.SetParameter("TRANSPARENT", new object[] { /* transparent = */ false });
				rOwner.SetParameter("BRUSH", new object[] { /* state = */ -3, BrushDescription.CreateDefault() });
				PenDescription pen = PenDescription.CreateDefault();
				pen.Parts[0].Foreground = layerColor;
				rOwner.SetParameter("PEN", new object[] { /* state = */ -3, pen });

				ILayerRenderer rOwnerLabels = upperUpDup.DefaultLabelRenderer;
				// A label renderer is created only when the duplicate has none, labelling by
				// upper's ID column with overlap control.
				if (rOwnerLabels == null)
				{
					upperUpDup.DefaultLabelRenderer = rOwnerLabels = this._project.CreateLayerRenderer((ushort)2, upperUpDup);
					rOwnerLabels.SetParameter("VISIBILITY", new object[] { -3, LabelVisibility.OverlapControl });
					Column colIdUp = upper.IDColumn as Column;
					rOwnerLabels.SetParameter("COLUMNS", new object[] { (new int[] { colIdUp.ColumnID }) });
				}
				FontDescription fd = FontDescription.CreateDefault();
				// Labels grow by 2 points per aggregation level. Level 0 adds 2 points and level 2
				// adds 6, converted to layout units. Alpha 192 of 255 makes the color slightly
				// translucent.
				fd.Size += (float)UnitConverter.PointToLayoutUnits(2 * (this.AggregationLevel + 1));
				fd.Foreground = Color.FromArgb(192, layerColor);
				rOwnerLabels.SetParameter("FONT", new object[] { -3, fd });

				this._project.SaveTOC();
			}
			finally
			{
				this._project.Unlock();
			}
		}

		internal bool IsTemporary
		{
			get { return this._isTemporary; }
		}

		/// <summary>
		/// Deletes the data of the layer owning ownerColumn. A main owner column is then unlinked
		/// and cleared, while another column is removed from this layer if it is still present.
		/// </summary>
		internal void DeleteOwnerLayer(Column ownerColumn)
		{
			if (this._disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			Transaction ta = this.StartAndGetTransaction("TA_DeleteOwnerLayer");
			try
			{
				this.WriteLock(ta);
				// Returning here still runs the finally block, so the empty transaction is
				// committed.
				if (ownerColumn.OwnerLayer == null) return;
				Layer ownerLayer = ownerColumn.OwnerLayer as Layer;
				// Passing false keeps the undo stack.
				ownerLayer.DeleteData(false);

				if (ownerColumn.IsOwnerColumn)
				{
					ownerColumn.SetOwnerLayer(null, ta);
					ownerColumn.Clear();
				}
				else if (this.GetColumnByID(ownerColumn.ColumnID) != null)
				{
					RemoveColumn_Impl(ownerColumn.ColumnID, false, ta);
				}
			}
			catch
			{
				this.RollbackTransaction();
				throw;
			}
			finally
			{
				this.CommitTransaction();
			}
		}

		/// <param name="copyFromIndex">Specifies that the owner value is set with the value from the given column position.
		/// Use -1 if to specify no copy operation.</param>
		public int CreateOwner(string value, int copyFromIndex, Transaction ta)
		{
			// prepare upper data before modifying this members values:
			IGeoObject geo;
			// Adds one owner object with empty geometry whose kind follows the layer below. A
			// segmented lower layer gives a SegmentedGeoObject; any other gives an
			// UnboundGeoObject. The method returns the new object's unsorted index.
			Layer upper = this._memberColumn.Layer;
			// Due to a slightly confusing design, we cannot change the master.Segmented for a layer. But
			// we can create an owner with a master swapped over from Polygon to Segmented and there it
			// will be in effect.
			if (upper.Segmented)
			{
				geo = new SegmentedGeoObject(upper, new SGO_SegmentDescription[0][], PointD.Empty);
			}
			else
			{
				geo = new UnboundGeoObject(new PointD[0][], PointD.Empty);
			}

			// Equal counts mean there is no free slot. Storage is grown by one object and the map
			// layers are reallocated before the insert.
			if (this.LogicalObjectCount_Impl == this.PhysicalObjectCount_Impl)
			{
				this.AllocationHint(this.PhysicalObjectCount_Impl + 1, -1, -1, -1);
				ReallocMapLayers();
			}

			// insert data
			int index = InsertGeoObject_Unsorted_Impl(geo, ta);
			Column colID = (Column)this.IDColumn;
            // The value becomes the new object's ID, recorded for undo.
            colID.SetString(index, value, ta, true, /*recordUndo=*/true);

			// A negative copyFromIndex (the documented -1) skips copying an owner value.
			if (copyFromIndex >= 0)
			{
				Column ownerCol = this.OwnerColumn as Column;
				ownerCol.SetValue(index, ownerCol[copyFromIndex], ta);
			}

			// Spatial data has to be created in hosting layer!
			return index;
		}


		public int AggregateObjects(int[] keys, string value)
		{
			if (this._disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			// An empty key array returns -1 without starting a transaction.
			if (keys.Length <= 0) return -1;

			// lock layer
			Transaction ta = this.StartAndGetTransaction("TA_AggregateObjects");
			try
			{
				this.WriteLock(ta);
				// The returned value comes from the owner column's aggregation.
				return this.OwnerColumn.AggregateObjects(keys, value);
			}
			catch
			{
				this.RollbackTransaction();
				throw;
			}
			finally
			{
				this.CommitTransaction();
			}
		}


		public object StartMultiAggregation()
		{
			// Same as passing false, so cell updates continue during the session.
			return this.StartMultiAggregation(false);
		}

		public object StartMultiAggregation(bool suspendCells)
		{
			// The base layer's helper set is created and returned as the opaque status token for
			// the session's other calls.
			this.WriteLock();
			AggregationHelperSet ahs = new AggregationHelperSet(this.BaseLayer, true);

			if (this.BaseLayer.Type == SymeLor.GeoMarketing.Shared.LayerType.Cells)
			{
				// For a cell base layer, suspending turns off updates during aggregation.
				// FinishMultiAggregation then rebuilds the cells once.
				if (suspendCells)
				{
					BaseLayer._aggregationCellsSuspended = true;
					ahs.UpdateDuringAggregation = false;
				}
			}


			return ahs;
		}


		public bool AggregationCellsSuspended
		{
			get { return this.BaseLayer._aggregationCellsSuspended; }
		}


		public int AggregateObject(int sortedIndex, string value, object aggregationStatus)
		{
			// The call is forwarded unchanged to the owner column together with the session token.
			return this.OwnerColumn.AggregateObject(sortedIndex, value, aggregationStatus);
		}


		public void CleanupMultiAggregation(object aggregationStatus)
		{
			// Only removes owners left empty; unlike FinishMultiAggregation it does not call
			// Finish.
			AggregationHelperSet ahs = (AggregationHelperSet)aggregationStatus;
			ahs.RemoveEmptyOwners();
		}


		public void FinishMultiAggregation(object aggregationStatus)
		{
			// If cells were suspended, the flag is cleared and the cells are rebuilt in the
			// current transaction before the helper set finishes.
			if (this.BaseLayer.Type == SymeLor.GeoMarketing.Shared.LayerType.Cells)
			{
				if (this.BaseLayer._aggregationCellsSuspended)
				{
					BaseLayer._aggregationCellsSuspended = false;
					BaseLayer.RebuildAggregationCells_Impl(Backend.CurrentTransaction);
				}
			}

			AggregationHelperSet ahs = (AggregationHelperSet)aggregationStatus;
			ahs.RemoveEmptyOwners();
			ahs.Finish();
		}


		public bool IsDeletedOrGrouped_Impl(int unsortedIndex)
		{
			// Out-of-range indexes count as deleted.
			if (unsortedIndex < 0 || unsortedIndex >= this.PhysicalObjectCount_Impl)
				return true;

			// When physical and logical counts match, no slot is deleted or grouped. A negative
			// sorted index means the object is hidden, for example -1 or -2.
			if (this._physicalObjectCount == this._logicalObjectCount) // optimization for not sorted
				return false;
			return this.UnsortedIndexToSortedIndex_Impl(unsortedIndex) < 0;
		}


		public bool IsDeleted_Impl(int unsortedIndex)
		{
			if (unsortedIndex < 0 || unsortedIndex >= this.PhysicalObjectCount_Impl)
				return true;

			if (this._physicalObjectCount == this._logicalObjectCount) // optimization for not sorted
				return false;
			// Only a sorted index of exactly -1 counts as deleted. Example: -2 makes
			// IsDeletedOrGrouped true but IsDeleted false.
			return this.UnsortedIndexToSortedIndex_Impl(unsortedIndex) == -1;
		}


		internal override void DeleteData(bool clearUndoStack)
		{
			// A second call does nothing, because _disposed is set at the end.
			if (this._disposed) return;

			if (!this._extendedDataCached)
			{
				this.LoadExtendedData();
			}

			// owner layer
			if (this.OwnerLayer != null)
			{
				// An owner layer still registered in the project is deleted through the project;
				// otherwise its data is deleted directly.
				if (this._project.GetLayer(((IProjectMember)this.OwnerLayer).Key) != null)
				{
					this._project.DeleteMember(((IProjectMember)this.OwnerLayer).Key);
				}
				else
				{
					((Layer)OwnerLayer).DeleteData(clearUndoStack);
				}
			}

			// additional owner layers
			foreach (Layer lay in this.AlternativeOwnerLayers)
			{
				if (this._project.GetLayer(lay.Key) != null)
				{
					this._project.DeleteMember(lay.Key);
				}
				else
				{
					lay.DeleteData(clearUndoStack);
				}
			}

			// metadata
			this._project.ClearMetadata(this._key);

			// columns
			foreach (Column col in this._columns)
			{
				col.DeleteData();
				col.Dispose();
			}
			this._columns.Clear();

			// removedObjects
			foreach (object obj in this._removedObjects)
			{
				// Removed objects are either columns, whose data is freed, or renderers, which are
				// destroyed.
				if (obj is Column)
				{
					((Column)obj).DeleteData();
				}
				else
				{
					((IBackendRenderer)obj).Destroy();
				}
			}
			this._removedObjects.Clear();

			// deallocating object data
			if (this._allocData.GeoDataOffset >= 0)
			{
				this._project.DeallocateBlock(this._allocData.GeoDataOffset);
				this._allocData.GeoDataOffset = -1;
			}
			if (this._allocData.GeoIndexOffset >= 0)
			{
				this._project.DeallocateBlock(this._allocData.GeoIndexOffset);
				this._allocData.GeoIndexOffset = -1;
			}
			if (this._allocData.GeoPointerListOffset >= 0)
			{
				this._project.DeallocateBlock(this._allocData.GeoPointerListOffset);
				this._allocData.GeoPointerListOffset = -1;
			}
			if (this._allocData.ObjectKeyIndexOffset >= 0)
			{
				this._project.DeallocateBlock(this._allocData.ObjectKeyIndexOffset);
				this._allocData.ObjectKeyIndexOffset = -1;
			}
			if (this._allocData.ObjectKeyOffset >= 0)
			{
				this._project.DeallocateBlock(this._allocData.ObjectKeyOffset);
				this._allocData.ObjectKeyOffset = -1;
			}
			if (this._allocData.SegmentDataOffset >= 0)
			{
				this._project.DeallocateBlock(this._allocData.SegmentDataOffset);
				this._allocData.SegmentDataOffset = -1;
			}
			if (this._allocData.SortIndexOffset >= 0)
			{
				this._project.DeallocateBlock(this._allocData.SortIndexOffset);
				this._allocData.SortIndexOffset = -1;
			}
			if (this._allocData.SortOrderOffset >= 0)
			{
				this._project.DeallocateBlock(this._allocData.SortOrderOffset);
				this._allocData.SortOrderOffset = -1;
			}
			if (this._allocData.DistanceMatrixOffset >= 0)
			{
				this._project.DeallocateBlock(this._allocData.DistanceMatrixOffset);
				this._allocData.DistanceMatrixOffset = -1;
			}
			if (this._allocData.HiddenObjectsOffset >= 0)
			{
				this._project.DeallocateBlock(this._allocData.HiddenObjectsOffset);
				this._allocData.HiddenObjectsOffset = -1;
			}
			if (this._aggregationCellOffset >= 0)
			{
				this._project.DeallocateBlock(this._aggregationCellOffset);
				this._aggregationCellOffset = -1;
			}
			if (this._aggregationCellRefOffset >= 0)
			{
				this._project.DeallocateBlock(this._aggregationCellRefOffset);
				this._aggregationCellRefOffset = -1;
			}
			if (this._allocData.MapAnchorsOffset >= 0)
			{
				this._project.DeallocateBlock(this._allocData.MapAnchorsOffset);
				this._allocData.MapAnchorsOffset = -1;
			}

			// renderers
			if (this._defaultRenderer != null)
			{
				this._defaultRenderer.Destroy();
				this._defaultRenderer = null;
			}
			if (this._labelRenderer != null)
			{
				this._labelRenderer.Destroy();
				this._labelRenderer = null;
			}

			// recording undo information
			if (clearUndoStack)
			{
				this.ClearUndoStack();
			}

			// freeing layer allocation data
			this._project.DeallocateBlock(this._dataOffset); this._dataOffset = -1;

			// other fields
			this._columns.Clear();
			this._removedObjects.Clear();
			this._extendedDataCached = false;

			// The base disposal runs after all storage has been released.
			base.Dispose(clearUndoStack);

			// dependents
			foreach (Layer lay in this._changedLinkTargets.Keys)
			{
				// Each link target drops this layer, and is closed once only if the entry was
				// there.
				if (lay._changedLinkTargets.Remove(this))
					lay.CloseOnce();
			}
			this._changedLinkTargets.Clear();

			this._disposed = true;
		}


		public override long GetBaseOffset(int blockCode)
		{
			if (this._disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			if (!this._extendedDataCached)
				this.LoadExtendedData();

			// Block codes 0 to 12 each return one stored offset, which is -1 when freed. Any other
			// code throws ArgumentException.
			switch (blockCode)
			{
				case 0: return this._allocData.GeoDataOffset;
				case 1: return this._allocData.GeoIndexOffset;
				case 2: return this._allocData.SegmentDataOffset;
				case 3: return this._allocData.SortOrderOffset;
				case 4: return this._allocData.SortIndexOffset;
				case 5: return this._allocData.GeoPointerListOffset;
				case 6: return this._allocData.ObjectKeyOffset;
				case 7: return this._allocData.ObjectKeyIndexOffset;
				case 8: return this._allocData.MapAnchorsOffset;
				case 9: return this._allocData.DistanceMatrixOffset;
				case 10: return this._allocData.HiddenObjectsOffset;
				case 11: return this._aggregationCellOffset;
				case 12: return this._aggregationCellRefOffset;
				default:
					throw new ArgumentException();
			}
		}


		internal long HiddenBlockOffset
		{
			get { return this._allocData.HiddenObjectsOffset; }
		}


		public override IMemento CreateMemento()
		{
			if (this._disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			if (!this._extendedDataCached)
				this.LoadExtendedData();

			// Columns, elements and quickinfo are copied into new arrays, so later list changes do
			// not alter the snapshot. Layout layers keep elements and no renderers; other layers
			// do the reverse.
			Memento m = new Memento();
			m.PhysicalObjectCount = this._physicalObjectCount;
			m.LogicalObjectCount = this._logicalObjectCount;
			m.UseTiles = this._useTiles;
			m.Segmented = this._segmented;
			m.FixFlags = this._fixFlags;
			m.SegmentPointCount = this._segmentPointCount;
			m.DefaultProjection = this._defaultProjection;
			m.BoundingBox = this._boundingBox;
			m.ProjectedBoundingBox = this._projectedBoundingBox;
			m.DefaultScaleBounds = this._defaultScaleBounds;
			m.Columns = this._columns.ToArray();
			if (this._layerType == LayerType.Layout)
			{
				m.Elements = this._elements.ToArray();
				m.DefaultRenderer = null;
				m.LabelRenderer = null;
			}
			else
			{
				m.Elements = null;
				m.DefaultRenderer = this._defaultRenderer;
				m.LabelRenderer = this._labelRenderer;
			}
			m.DefaultQuickinfo = (QuickinfoLine[])this._defaultQuickinfo.Clone();
			m.Metadata = this._metadata.GetSnapshot();
			m.MemberColumn = this._memberColumn;

			return m;
		}


		/// <summary>
		/// Adds a column aggregated from columnBelow right of the column rightOfID, or at position
		/// 0 if that ID is missing. It then repeats the insert in every owner layer above, between
		/// two ColumnsChanged events.
		/// </summary>
		public void AddAggregatedColumn(Column columnBelow, Transaction ta, int rightOfID)
		{
			EventHub.FireEvent(ta, this, EventHub.EventType.ColumnsChanged, /*complete=*/ false, new object[] { columnBelow.ColumnID } );
			ta.SaveObjectMemento(this);

			Column col = new Column(this, columnBelow);
			col.AllocationHint(Math.Max(this._objectCountHint, this._physicalObjectCount), (Dictionary<string, long>)null);
			ta.UpdateCookie.MarkForUpdate(col, -1);

			int pos = 0;
			for (int i = 0; i < this._columns.Count; i++)
			{
				Column c = this._columns[i];
				if (c.ColumnID == rightOfID)
				{
					pos = i + 1;
					// An anchor that is an ID or owner column has no same-ID counterpart above, so
					// rightOfID is reset to -1 for the owner layers.
					if (c.IsIDColumn || c.IsOwnerColumn)
						rightOfID = -1;
					break;
				}
			}
			this._columns.Insert(pos, col);	

			EventHub.FireEvent(ta, this, EventHub.EventType.ColumnsChanged, /*complete=*/ true, new object[] { columnBelow.ColumnID } );

			foreach (Column column in this._columns)
			{
				Layer ownerLayer = column.OwnerLayer as Layer;
				if (ownerLayer != null)
				{
					// With no anchor, the columns left of the insert are scanned, and the owner
					// layer's matching owner or ID column is used. Example: for [ID, Owner, A]
					// anchored at Owner, pos is 2 and the owner layer's OwnerColumn ID is used.
					// The value found is kept for later owner layers.
					if (rightOfID < 0)
					{
						for (int i = pos - 1; i >= 0; i--)
						{
							Column aboveOwnerCol = this._columns[i];
							if (aboveOwnerCol.IsOwnerColumn)
							{
								rightOfID = ownerLayer.OwnerColumn.ColumnID;
								break;
							}
							else if (aboveOwnerCol.IsIDColumn)
							{
								rightOfID = ownerLayer.IDColumn.ColumnID;
								break;
							}
						}
					}
					ownerLayer.AddAggregatedColumn(col, ta, rightOfID);
				}
			}
		}

		public override void RestoreState(IMemento memento)
		{
			if (this._disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);


			if (!this._extendedDataCached)
				this.LoadExtendedData();

			Memento m = (Memento)memento;

			// Restores the snapshot's fields, including the member column, over the current state.
			this._memberColumn = m.MemberColumn;
			
			this._metadata.RestoreState(m.Metadata);

			this._physicalObjectCount = m.PhysicalObjectCount;
			this._logicalObjectCount = m.LogicalObjectCount;
			this._useTiles = m.UseTiles;
			this._segmented = m.Segmented;
			this._fixFlags = m.FixFlags;
			this._segmentPointCount = m.SegmentPointCount;
			this._defaultProjection = m.DefaultProjection;
			this._boundingBox = m.BoundingBox;
			this._projectedBoundingBox = m.ProjectedBoundingBox;
			this._defaultScaleBounds = m.DefaultScaleBounds;
			this._defaultQuickinfo = m.DefaultQuickinfo;

			// Columns in the snapshot leave the removed list. Current columns missing from it join
			// the list, so their data is freed later by DeleteData.
			foreach (Column col in m.Columns)
			{
				if (this._removedObjects.Contains(col))
					this._removedObjects.Remove(col);
			}
			foreach (Column col in this._columns)
			{
				if (Array.IndexOf(m.Columns, col) < 0)
					this._removedObjects.Add(col);
			}

			this._columns = new List<Column>(m.Columns);

			if (this._layerType == LayerType.Layout)
			{
				foreach (LayoutElement elem in m.Elements)
				{
					this._removedObjects.Remove(elem);
				}
				foreach (LayoutElement elem in this._elements)
				{
					if (Array.IndexOf(m.Elements, elem) < 0)
						this._removedObjects.Add(elem);
				}

				this._elements = new List<LayoutElement>(m.Elements);
			}
			else
			{
				// Renderers are swapped only if they differ; the outgoing one is kept in the
				// removed list for later destruction.
				if (m.DefaultRenderer != this._defaultRenderer)
				{
					this._removedObjects.Remove(m.DefaultRenderer);
					if (this._defaultRenderer != null)
						this._removedObjects.Add(this._defaultRenderer);
					this._defaultRenderer = m.DefaultRenderer;
				}
				if (m.LabelRenderer != this._labelRenderer)
				{
					this._removedObjects.Remove(m.LabelRenderer);
					if (this._labelRenderer != null)
						this._removedObjects.Add(this._labelRenderer);
					this._labelRenderer = m.LabelRenderer;
				}
			}
		}

		protected override void FireUndoStackChanged()
		{
			if (this._disposed) return;

			// Every user's view of this layer is notified.
			Dictionary<string, object> views = MultiUserManager.GetObjectForAllUsers(this._project.ID, this._key);
			foreach (UserLayerView view in views.Values)
			{
				view.FireUndoStackChanged();
			}
		}

		public override void FireChangeEvents(Hashtable changes, bool onlyActiveUser)
		{
			if (this._disposed) return;
			if (!this._extendedDataCached) this.LoadExtendedData();

			// Events are sent in a fixed order. FullSizeChanged and DefaultVisibilityChanged come
			// first, then the quickinfo and label selections, then one combined call for the
			// remaining layer flags. Column events, bracketed by FireColumnsFiring(false/true),
			// follow, and ColumnsChanged comes last. Each argument array is cloned once and shared
			// by all views.
			Dictionary<string, object> views = MultiUserManager.GetObjectForAllUsers(this._project.ID, this._key);

			bool hasColumnChange = false;
			UserLayerView currentView = null;

			if (views.Count > 0)
			{
				LayerChangeTypes coll = LayerChangeTypes.Unchanged;
				currentView = (UserLayerView)MultiUserManager.GetUserObject(this._project.ID, this._key);


				if (changes.ContainsKey(LayerChangeTypes.FullSizeChanged))
				{
					object[] arguments = (object[])((object[])changes[LayerChangeTypes.FullSizeChanged]).Clone();
					foreach (UserLayerView view in views.Values)
					{
						// With onlyActiveUser set, views other than the current user's are
						// skipped.
						if (onlyActiveUser && view != currentView)
							continue;
						view.FireChanged(LayerChangeTypes.FullSizeChanged, (view == currentView), arguments);
					}
				}
				if (changes.ContainsKey(LayerChangeTypes.DefaultVisibilityChanged))
				{
					object[] arguments = (object[])((object[])changes[LayerChangeTypes.DefaultVisibilityChanged]).Clone();
					foreach (UserLayerView view in views.Values)
					{
						if (onlyActiveUser && view != currentView)
							continue;
						view.FireChanged(LayerChangeTypes.DefaultVisibilityChanged, (view == currentView), arguments);
					}
				}

				foreach (DictionaryEntry entry in changes)
				{
					if (entry.Key is LayerChangeTypes)
					{
						LayerChangeTypes p = (LayerChangeTypes)entry.Key;
						switch (p)
						{
							case LayerChangeTypes.FullSizeChanged: continue;
							case LayerChangeTypes.DefaultVisibilityChanged: continue;
							case LayerChangeTypes.ColumnsChanged: continue;
							case LayerChangeTypes.SelectedQuickinfoColumns:
								{
									object[] arguments = (object[])((object[])entry.Value).Clone();
									foreach (UserLayerView view in views.Values)
									{
										if (onlyActiveUser && view != currentView)
											continue;
										view.FireChanged(LayerChangeTypes.SelectedQuickinfoColumns, (view == currentView), arguments);
									}
									break;
								}
							case LayerChangeTypes.SelectedLabelColumns:
								{
									object[] arguments = (object[])((object[])entry.Value).Clone();
									foreach (UserLayerView view in views.Values)
									{
										if (onlyActiveUser && view != currentView)
											continue;
										view.FireChanged(LayerChangeTypes.SelectedLabelColumns, (view == currentView), arguments);
									}
									break;
								}
							default:
								// Remaining flags are OR-combined and sent in one call with null
								// arguments.
								coll |= p;
								break;
						}
					}
					else if (entry.Key is Column)
					{
						// Column changes are only detected when at least one view exists.
						hasColumnChange = true;
					}
				}

				if (coll != LayerChangeTypes.Unchanged)
				{
					foreach (UserLayerView view in views.Values)
					{
						if (onlyActiveUser && view != currentView)
							continue;
						view.FireChanged(coll, (view == currentView), null);
					}
				}
			}

			if (hasColumnChange)
			{
				foreach (UserLayerView view in views.Values)
				{
					if (onlyActiveUser && view != currentView)
						continue;
					view.FireColumnsFiring(false);
				}
				foreach (DictionaryEntry entry in changes)
				{
					if (entry.Key is Column)
					{
						Column col = (Column)entry.Key;
						// Only columns still in this layer fire their nested change table.
						if (this._columns.Contains(col))
						{
							col.FireChangeEvents((Hashtable)entry.Value, onlyActiveUser);
						}
					}
				}
				foreach (UserLayerView view in views.Values)
				{
					if (onlyActiveUser && view != currentView)
						continue;
					view.FireColumnsFiring(true);
				}
			}

			// ColumnsChanged happens at last
			foreach (DictionaryEntry entry in changes)
			{
				if (entry.Key is LayerChangeTypes)
				{
					LayerChangeTypes p = (LayerChangeTypes)entry.Key;
					switch (p)
					{
						case LayerChangeTypes.ColumnsChanged:
							{
								object[] arguments = (object[])((object[])entry.Value).Clone();
								foreach (UserLayerView view in views.Values)
								{
									if (onlyActiveUser && view != currentView)
										continue;
									view.FireChanged(LayerChangeTypes.ColumnsChanged, (view == currentView), arguments);
								}
							}
							break;
					}
				}
			}
		}

		internal void FireColumnsFiring(bool complete)
		{
			Dictionary<string, object> views = MultiUserManager.GetObjectForAllUsers(this._project.ID, this._key);
			foreach (UserLayerView view in views.Values)
			{
				view.FireColumnsFiring(complete);
			}
		}

		protected internal override void Dispose(bool clearUndoStack)
		{
			if (this._disposed) return;

			if (this._extendedDataCached)
			{
				// Temporary layers are collected before Revert and then deleted from the project.
				// This happens only when extended data is loaded.
				List<Layer> tempLayers = new List<Layer>();
				foreach (Layer lay in this.AllLayersInHierarchyIncludingDeleted)
				{
					if (lay.IsTemporary)
					{
						tempLayers.Add(lay);
					}
				}

				this.Revert();

				foreach (Layer lay in tempLayers)
				{
					this._project.DeleteMember(lay.Key);
				}
			}

			base.Dispose(clearUndoStack);
		}
	}
}
