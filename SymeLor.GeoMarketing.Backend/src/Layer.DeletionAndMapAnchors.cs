using System;
using System.Reflection;
using System.IO;
using System.Drawing;
using System.Collections.Generic;

using SymeLor.GeoMarketing;
using SymeLor.GeoMarketing.Compatibility;
using SymeLor.GeoMarketing.Filters;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces; 
using SymeLor.GeoMarketing.Projections;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Backend.Renderers;
using UnderlyingShared = SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
	public partial class Layer : ProjectMember, ILayer
	{
		#region Delete operations

		// marks an element "deleted" by recursively setting index and key fields to -1
		unsafe bool MarkElementDeleted(LayoutElement element, Transaction ta)
		{
			// Set when the physical object count shrinks, so that the caller also compacts the
			// object key index.
			bool atBack = false;	// tells whether _physicalObjectCount needs to be decreased
			// Group members are marked before the group itself, so that their slots are already -1
			// when the compaction below walks backwards.
			var groupElement = element as GroupElement;	// delete the member of this group element first
			if (groupElement != null)
			{
				foreach (LayoutElement member in groupElement.Elements)
					atBack |= MarkElementDeleted(member, ta);
			}
			int index = element.UnsortedIndex;

			// Writing -1 into the sort index slot of this unsorted index is what marks the element
			// deleted; IsDeleted_Impl and UpdateSortOrderAfterDelete rely on that value.
			_project.WriteInt(_allocData.SortIndexOffset, sizeof(RGX_BlockHeader) + sizeof(int) * index, -1, _key);

			// The physical count only shrinks when the last slot goes. The loop then also drops
			// any deleted slots directly before it, e.g. with 10 slots where 7 and 8 are already
			// deleted, deleting 9 leaves 7.
			if (index == PhysicalObjectCount_Impl - 1)
			{	// deleting last element is simple "compaction" case					
				for (int j = index; j >= 0 && IsDeleted_Impl(j); j--)
				{
					atBack = true;
					_physicalObjectCount--;
				}
			}
			return atBack;
		}

		unsafe void DeleteElement(int index, Transaction ta)
		{
			var projection = DefaultProjection;
			// Negative indices are special values (selection or all); any other negative value
			// deletes nothing but still fires the "before" event with an empty range.
			if (index < 0)
			{
				// Starts as an empty range (min at MaxValue, max at -1) so that the first Extend
				// defines it.
				EventHub.ObjectRange range = new EventHub.ObjectRange(int.MaxValue, -1, int.MaxValue, -1, int.MaxValue, -1);
				int[] affectedIndices;

				if (index == (int)SpecialIndex.Selection)
				{
					var ulv = CurrentUserView;
					affectedIndices = ulv.SelectedIndices;
				}
				else if (index == (int)SpecialIndex.All)
				{
					var list = new List<int>();
					for (int i = 0; i < PhysicalObjectCount_Impl; ++i)
					{
						if (!IsDeletedOrGrouped_Impl(i))
							list.Add(i);
					}
					affectedIndices = list.ToArray();
				}
				else
				{
					affectedIndices = new int[] { };
				}

				// The range is built before anything is removed, because the sorted-to-unsorted
				// mapping and the keys change once objects are deleted.
				foreach (var idx in affectedIndices)
					range = range.Extend(SortedIndexToUnsortedIndex_Impl(idx), idx, GetObjectKey(idx));

				// objects no longer exist; lazily loaded data, which is going to be updated
				// anyway by invalidation of layer cache needs to be dropped
				EventHub.FireEvent(ta, this, EventHub.EventType.ObjectsChanged, false, range);

				if (affectedIndices.Length == 0)
					return;

				// deleting sorted indices in ascending order
				Array.Sort(affectedIndices);

				// The whole sort index is saved here and not per object, because
				// MarkElementDeleted writes -1 into slots and the compaction changes
				// PhysicalObjectCount_Impl, which sets the saved length.
				ta.SaveObjectMemento(this);

				// raw undos must preceed _physicalObjectCount update!
				ta.SaveRawUndoData(this, (int)Change.SortIndex, _allocData.SortIndexOffset, sizeof(RGX_BlockHeader), sizeof(int) * PhysicalObjectCount_Impl);	// save all indices

				bool atBack = false;
				// Sorted indices are removed from the highest down, so that _elements.RemoveAt
				// does not shift positions still to be processed. This needs the ascending sort
				// above.
				for (int i = affectedIndices.Length - 1; i >= 0; --i)
				{
					int sortedIndex = affectedIndices[i];
					int unsortedIndex = SortedIndexToUnsortedIndex_Impl(sortedIndex);
					if (unsortedIndex < 0) continue;	// object may be already deleted

					UnsortedIndexToKey_Impl(unsortedIndex);
					atBack |= MarkElementDeleted(_elements[sortedIndex], ta);
					_logicalObjectCount--;
					// Removed elements stay referenced until commit or undo and are not disposed
					// here.
					_removedObjects.Add(_elements[sortedIndex]);	// ensure it's disposed on commit / removed on undo
					_elements.RemoveAt(sortedIndex);
				}

				UpdateGeoBoundingBox(ta);

				UpdateSortOrderAfterDelete(atBack, ta);

				// All users' selections are cleared, because every sorted index after the removed
				// ones has shifted.
				foreach (UserLayerView ulv in MultiUserManager.GetObjectForAllUsers(_project.ID, _key).Values)
					ulv.ClearSelection((int)SpecialIndex.All);

				EventHub.FireEvent(ta, this, EventHub.EventType.ObjectsChanged, true, range);
			}
			else
			{	// delete single element; all indices valid
				int unsortedIndex = SortedIndexToUnsortedIndex_Impl(index);

				// already deleted?
				if (unsortedIndex < 0)
					return;

				int key = UnsortedIndexToKey_Impl(unsortedIndex);

				EventHub.ObjectRange range = new EventHub.ObjectRange(unsortedIndex, index, key);
				EventHub.FireEvent(ta, this, EventHub.EventType.ObjectsChanged, false, range);	// objects no longer exist; lazily loaded data, which is going to be updated anyway by invalidation of layer cache needs to be dropped

				bool atBack = MarkElementDeleted(_elements[index], ta);
				_logicalObjectCount--;
				_removedObjects.Add(_elements[index]);	// ensure it's disposed on commit / removed on undo

				_elements.RemoveAt(index);

				UpdateGeoBoundingBox(ta);

				UpdateSortOrderAfterDelete(atBack, ta);

				foreach (UserLayerView ulv in MultiUserManager.GetObjectForAllUsers(_project.ID, _key).Values)
					ulv.ClearSelection(unsortedIndex);

				EventHub.FireEvent(ta, this, EventHub.EventType.ObjectsChanged, true, range);
			}

		}

		void DeleteGeoObject(int index, Transaction ta)
		{
			CacheManager cacheManager = Backend.CacheManager;
			int projectId = _project.ID;

			if (index == (int)SpecialIndex.All)
			{
				var list = new List<int>();
				for (int i = 0; i < PhysicalObjectCount_Impl; ++i)
				{
					if (!IsDeletedOrGrouped_Impl(i))
						list.Add(i);
				}
				if (list.Count == 0)
					return;

				// Delete Unsorted performes another "Unsorted to sorted conversion", hard to avoid with current architecture
				DeleteGeoObjects_Unsorted_Impl(list.ToArray(), ta, true);
			}
			else if (index == (int)SpecialIndex.Selection)
			{
				var ulv = CurrentUserView as UserLayerView;
				int[] unsortedIndices = ulv.SelectedUnsortedIndices;
				if (unsortedIndices.Length == 0)
					return;

				// Delete Unsorted performes another "Unsorted to sorted conversion", hard to avoid with current architecture
				DeleteGeoObjects_Unsorted_Impl(unsortedIndices, ta, true);
			}
			else
			{
				int unsortedIndex = SortedIndexToUnsortedIndex_Impl(index);

				// already deleted?
				if (unsortedIndex < 0)
					return;

				int key = UnsortedIndexToKey_Impl(unsortedIndex);

				// Member layers remove the object's aggregated rows in the member column first,
				// and that iteration may already delete the object itself.
				if (_memberColumn != null)
				{
					// we must deregister before deletion	
					Column c = MemberColumn as Column;
					UnaggregateIterator iter = new UnaggregateIterator(_memberColumn);
					c.ForEachRowWithOwner(key, iter.Delegate);
					iter.Done();

					// delete the object unless it is issed from DeleteGeoPbjects with diffrent IsDeleted handling
					if (!IsDeletedOrGrouped_Impl(unsortedIndex))
						DeleteGeoObject_Unsorted_Impl(index, unsortedIndex, ta);
				}
				else
				{
					// unprotected/unlinked layers cannot break member layer's aggregation
					// unprotected/unlinked columns can be safely duplicated (as opposed to KeepDescendantDuplicate grouping columns)
					foreach (Column c in _columns)
						if (c.IsOwnerColumn || c.IsAlternativeOwnerColumn)
							c.AggregateObjects(new int[] { key }, /*old value = */null);
					DeleteGeoObject_Unsorted_Impl(index, unsortedIndex, ta);
				}
			}
		}

		private bool HasAnyOwnerLayer()
		{
			foreach (Column c in _columns)
				if (c.OwnerLayer != null)
					return true;
			return false;
		}

		/// <summary>
		/// Deletes the geo objects with the specified indices.
		/// </summary>
		/// <param name="unsortedIndices">The indices given in unsorted order.</param>
		public unsafe void DeleteGeoObjects_Unsorted_Impl(int[] unsortedIndices, Transaction ta, bool showProgress)
		{
			if (unsortedIndices.Length == 0)
				return;

			int[] unsortedKeys = new int[unsortedIndices.Length];
			for (int i = 0; i < unsortedIndices.Length; ++i)
				unsortedKeys[i] = UnsortedIndexToKey_Impl(unsortedIndices[i]);

			CacheManager cacheManager = Backend.CacheManager;
			int projectId = _project.ID;

			// requires patched RenderTarget/wherever before data is destroyed to know what is affected by change
			int[] sortedIndices = new int[unsortedIndices.Length];
			for (int i = 0; i < sortedIndices.Length; i++)
				sortedIndices[i] = UnsortedIndexToSortedIndex_Impl(unsortedIndices[i]);

			// Cloned because the paired Array.Sort below reorders this array, and the caller's
			// array must stay unchanged.
			unsortedIndices = (int[])unsortedIndices.Clone();
			EventHub.ObjectRange range = new EventHub.ObjectRange(int.MaxValue, -1, int.MaxValue, -1, int.MaxValue, -1);
			for (int i = 0; i < unsortedIndices.Length; ++i)
				range = range.Extend(unsortedIndices[i], sortedIndices[i], UnsortedIndexToKey_Impl(unsortedIndices[i]));

			// objects no longer exist; lazily loaded data, which is going to be updated anyway by invalidation of layer cache needs to be dropped
			EventHub.FireEvent(ta, this, EventHub.EventType.ObjectsChanged, false, range);

			// Prepare multi aggregation, only if owner layer exists
			object multiAgg = (_memberColumn == null && HasAnyOwnerLayer()) ? StartMultiAggregation() : null;

			// Sorts by sorted index and keeps each unsorted index paired with it, so the loop
			// below can go from the highest sorted index down.
			Array.Sort<int, int>(sortedIndices, unsortedIndices);

			ta.SaveObjectMemento(this);

			_useTiles = false;

			const int LargeRangeThreshold = 1000;
			// Above 1000 objects, whole blocks are saved once, so per-object undo data overlaps
			// these blocks; smaller deletes rely only on the per-object saves in the loop.
			if (sortedIndices.Length > LargeRangeThreshold)
			{	// tradeoff, for large ranges rollback might be cheaper than delta-undos because continuous disk reads?! depends. yeah, it needs measurements
				ta.SaveRawUndoData(this, (int)Change.SortIndex, _allocData.SortIndexOffset, sizeof(RGX_BlockHeader), sizeof(int) * PhysicalObjectCount_Impl);	// save all indices
				long minOffset = long.MaxValue;
				long maxOffset = long.MinValue;
				for (int i = 0; i < sortedIndices.Length; i++)
				{
					long offset = GetInternalGeoObjectOffset_Unsorted_Impl(unsortedIndices[i]);
					minOffset = Math.Min(offset, minOffset);
					// The end offset includes the header size, so the saved range covers the last
					// deleted object's header, e.g. offsets 100 and 400 with a 40-byte header save
					// 340 bytes from 100.
					maxOffset = Math.Max(offset + sizeof(RGX_GeoObjectHeader), maxOffset);
				}
				if (maxOffset > minOffset)	// Was a shape of non zero size deleted?
					ta.SaveRawUndoData(this, (int)Change.GeoData, _allocData.GeoDataOffset, minOffset, maxOffset - minOffset);	// usually we reset only the header part we saved on delete
				ta.SaveRawUndoData(this, (int)Change.GeoPointerList, _allocData.GeoPointerListOffset, sizeof(RGX_BlockHeader), sizeof(long) * PhysicalObjectCount_Impl);
			}

			bool atBack = false;
			EventProgressParam ev = null;
			if (showProgress)
			{
				Progress param = new Progress("Progress_DeleteObjects", 0, sortedIndices.Length, 0, true);
				ev = _project.Backend.CreateProgress(param);
				ev.FireStart();
			}

			try
			{
				// Iterates from the highest sorted index down. The progress step counts finished
				// objects, e.g. with 5 objects, i = 4 reports 0 and i = 0 reports 4.
				for (int i = sortedIndices.Length - 1; i >= 0; --i)
				{
					if (null != ev)
					{
						ev.FireStep(sortedIndices.Length - 1 - i);
						// Cancelling throws out of the loop; the finally block still resets the
						// progress, and the transaction handles the objects already removed.
						if (ev.Cancelled)
							throw new TransactionCancelledException();
					}

					int sortedIndex = sortedIndices[i];
					int unsortedIndex = unsortedIndices[i];

					// may be -1, in case same object gets here twice, e.g. grouped objects that get deleted specifically
					if (unsortedIndex < 0) continue;
					int key = UnsortedIndexToKey_Impl(unsortedIndex);

					{
						if (multiAgg != null)	// we must deregister before deletion
							foreach (Column c in _columns)
								if (c.IsOwnerColumn || c.IsAlternativeOwnerColumn)
									c.AggregateObject(sortedIndex, null, multiAgg);
						RemoveGeoObject_Unsorted_Impl(unsortedIndex, ta);
						// The single sort-index slot is saved before -1 is written into it, so
						// undo restores the old sorted position.
						ta.SaveRawUndoData(this, (int)Change.SortIndex, _allocData.SortIndexOffset, sizeof(RGX_BlockHeader) + sizeof(int) * unsortedIndex, sizeof(int));
						_project.WriteInt(_allocData.SortIndexOffset, sizeof(RGX_BlockHeader) + sizeof(int) * unsortedIndex, -1, _key);
						_logicalObjectCount--;
						// Trailing compaction as in MarkElementDeleted; here grouped slots at the
						// end are dropped as well.
						if (unsortedIndex == PhysicalObjectCount_Impl - 1)
						{	// deleting last element is simple "compaction" case
							for (int j = unsortedIndex; j >= 0 && IsDeletedOrGrouped_Impl(j); j--)
							{
								atBack = true;
								_physicalObjectCount--;
							}
						}
					}
					if (_memberColumn != null)
					{	// member layers manage their own data
						// then un-assign the owner's members (the owner is deleted already, so
						// their helpers do not delete it a second time)
						Column c = MemberColumn as Column;
						UnaggregateIterator iter = new UnaggregateIterator(_memberColumn);
						c.ForEachRowWithOwner(key, iter.Delegate);
						iter.Done();
					}
				}

				if (null != ev)
				{
					// Reports completion with the full count, and checks a last time for a cancel
					// before the shared structures are updated.
					ev.FireStep(sortedIndices.Length);
					if (ev.Cancelled)
						throw new TransactionCancelledException();
				}
				UpdateGeoBoundingBox(ta);

				UpdateSortOrderAfterDelete(atBack, ta);

				// HandleDelete runs after the sort order update, once for each deleted unsorted
				// index per column.
				foreach (Column c in _columns)
					foreach (int index in unsortedIndices)
						c.HandleDelete(index, ta);

				if (multiAgg != null) FinishMultiAggregation(multiAgg);
			}
			finally
			{
				if (null != ev) ev.FireReset();
			}

			// Aggregation cells are rebuilt only after all objects are gone, and outside the
			// progress block.
			if (IsPointLayerWithCells_Impl)
				RebuildAggregationCells_Impl(ta);

			EventHub.FireEvent(ta, this, EventHub.EventType.ObjectsChanged, true, range);
		}

		/// <summary>
		/// Deletes the geo object with the given indices.
		/// </summary>
		/// <param name="unsortedIndex">The unsorted index of the object.</param>
		/// <param name="sortedIndex">The sorted index of the object, may be -1 to be determined.</param>
		/// <param name="ta"></param>
		public unsafe void DeleteGeoObject_Unsorted_Impl(int sortedIndex, int unsortedIndex, Transaction ta)
		{
			if (IsDeletedOrGrouped_Impl(unsortedIndex))
				return;

			int[] keys = new int[] { UnsortedIndexToKey_Impl(unsortedIndex) };

			// -1 means the caller did not know the sorted index; it is looked up before the object
			// is marked deleted.
			if (sortedIndex < 0)
				sortedIndex = UnsortedIndexToSortedIndex_Impl(unsortedIndex);

			CacheManager cacheManager = Backend.CacheManager;
			int projectId = _project.ID;

			EventHub.FireEvent(ta, this, EventHub.EventType.ObjectsChanged, false, new EventHub.ObjectRange(unsortedIndex, sortedIndex, keys[0]));	// objects no longer exist; lazily loaded data, which is going to be updated anyway by invalidation of layer cache needs to be dropped

			ta.SaveObjectMemento(this);

			_useTiles = false;

			RemoveGeoObject_Unsorted_Impl(unsortedIndex, ta);

			UpdateGeoBoundingBox(ta);

			ta.SaveRawUndoData(this, (int)Change.SortIndex, _allocData.SortIndexOffset, sizeof(RGX_BlockHeader) + sizeof(int) * unsortedIndex, sizeof(int));
			_project.WriteInt(_allocData.SortIndexOffset, sizeof(RGX_BlockHeader) + sizeof(int) * unsortedIndex, -1, _key);
			_logicalObjectCount--;
			bool atBack = false;
			// Drops every trailing deleted or grouped slot, so the physical count always ends on a
			// live object or at zero.
			while (_physicalObjectCount > 0 && IsDeletedOrGrouped_Impl(_physicalObjectCount - 1))
			{
				_physicalObjectCount--;
				atBack = true;
			}

			UpdateSortOrderAfterDelete(atBack, ta);

			foreach (Column c in _columns)
				c.HandleDelete(unsortedIndex, ta);

			if (IsPointLayerWithCells_Impl)
				RebuildAggregationCells_Impl(ta);

			EventHub.FireEvent(ta, this, EventHub.EventType.ObjectsChanged, true, new EventHub.ObjectRange(unsortedIndex, sortedIndex, keys[0]));
		}
		#endregion
		#region Misc updates on objects (move, rename)

		internal void UpdateGeoBoundingBox(Transaction ta)
		{
			ta.SaveObjectMemento(this);
			var projection = DefaultProjection;
			// Starts from extreme values so that the first combined object defines the box. An
			// empty layer keeps these extremes.
			_projectedBoundingBox = new RectF(float.MaxValue, float.MinValue, float.MinValue, float.MaxValue);

			if (_layerType == LayerType.Object)
			{
				foreach (LayoutElement element in _elements)
					_projectedBoundingBox = _projectedBoundingBox.CombineL(element.GetMapRectangle(projection));
				// For object layers the geographic box is derived from the projected one, not
				// collected per object.
				_boundingBox = projection.Unproject(_projectedBoundingBox);
			}
			else
			{
				BoundingBox bb = BoundingBox.CreateEmptyBoundingBox();
				// find the new minimum and maximum
				for (int i = 0; i < PhysicalObjectCount_Impl; ++i)
				{
					if (IsDeletedOrGrouped_Impl(i))
						continue;
					bb.Merge(GetGeoObjectBox_Unsorted_Impl(i));
					// also project objects
					if (projection != null)
						_projectedBoundingBox = AddProjectedObjectBox_Unsorted_Impl(i, projection, _projectedBoundingBox);
				}
				_boundingBox = bb;
			}
		}

		// after deleting one object or marking one object deleted, we need to update the ordering array (see DeleteGeoObject_Unsorted_Impl or DeleteElement)
		unsafe void UpdateSortOrderAfterDelete(bool updateKeys, Transaction ta)
		{
			CacheManager cacheManager = Backend.CacheManager;
			int projectId = _project.ID;

			int logicalObjectCount = LogicalObjectCount_Impl;
			int physicalObjectCount = PhysicalObjectCount_Impl;
			long offset, writeOffset;
			offset = writeOffset = (long)sizeof(RGX_BlockHeader);
			bool hasSaved = false;
			// Compacts the sort order array in place. Entries pointing past the physical count, or
			// whose sort index slot is -1, are skipped; the rest move forward and their sort index
			// is set to the new position. Example: order [3,1,2] with 1 deleted becomes [3,2], and
			// sortIndex[2] becomes 1.
			for (int i = 0; i < logicalObjectCount; )
			{
				// Offset only advances; i counts survivors, so the loop needs logicalObjectCount
				// live entries somewhere in the array.
				int maybeDeleted = _project.ReadInt(_allocData.SortOrderOffset, offset, _key);
				if (maybeDeleted < physicalObjectCount)
				{
					int indexInSortIndexIfDeleted = _project.ReadInt(_allocData.SortIndexOffset, sizeof(RGX_BlockHeader) + sizeof(int) * maybeDeleted, _key);
					if (indexInSortIndexIfDeleted >= 0)
					{
						if (writeOffset != offset)
						{
							// The tail from the first moved entry onward is saved once; the
							// entries before it are never rewritten.
							if (!hasSaved)
							{
								ta.SaveRawUndoData(this, (int)Change.SortOrder, _allocData.SortOrderOffset, writeOffset, (sizeof(int) * (logicalObjectCount - i)));
								hasSaved = true;
							}
							ta.SaveRawUndoData(this, (int)Change.SortIndex, _allocData.SortIndexOffset, sizeof(RGX_BlockHeader) + sizeof(int) * maybeDeleted, sizeof(int));
							_project.WriteInt(_allocData.SortIndexOffset, sizeof(RGX_BlockHeader) + sizeof(int) * maybeDeleted, i, _key);
							_project.WriteInt(_allocData.SortOrderOffset, writeOffset, maybeDeleted, _key);
						}
						++i;
						writeOffset += sizeof(int);
					}
				}
				offset += sizeof(int);
			}


			// The key index holds one entry per physical slot, so it only needs compacting when
			// slots were dropped from the end. Entries pointing past the new physical count are
			// removed.
			if (updateKeys)
			{
				offset = writeOffset = (long)sizeof(RGX_BlockHeader);
				hasSaved = false;
				for (int i = 0; i < physicalObjectCount; )
				{
					int sortedKey = _project.ReadInt(_allocData.ObjectKeyIndexOffset, offset, _key);
					if (sortedKey < physicalObjectCount)
					{
						if (writeOffset != offset)
						{
							if (!hasSaved)
							{
								ta.SaveRawUndoData(this, (int)Change.ObjectKeyIndex, _allocData.ObjectKeyIndexOffset, writeOffset, (sizeof(int) * (physicalObjectCount - i)));
								hasSaved = true;
							}
							_project.WriteInt(_allocData.ObjectKeyIndexOffset, writeOffset, sortedKey, _key);
						}
						++i;
						writeOffset += sizeof(int);
					}
					offset += sizeof(int);
				}
			}
		}
		#endregion
		#region Renderer management
		public ILayerRenderer DefaultLabelRenderer
		{
			get
			{
				if (_disposed) throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

				Transaction ta = StartAndGetTransaction(null);
				try
				{
					ReadLock(ta);
					if (!_extendedDataCached) LoadExtendedData();

					return _labelRenderer;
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
			set
			{
				if (_disposed) throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

				if (_layerType == LayerType.Object)
					throw new InvalidOperationException("Err_NoDefaultRendererOnObjectLayer");

				// Only LabelRenderer instances are accepted, and object layers have no default
				// renderer at all.
				if (!(value is SymeLor.GeoMarketing.Backend.Renderers.LabelRenderer))
					throw new ArgumentException("Err_LabelRendererNeeded");

				Transaction ta = StartAndGetTransaction("TA_SetDefaultLabelRenderer");

				try
				{
					WriteLock(ta);

					if (!_extendedDataCached) LoadExtendedData();

					// Setting the current renderer again returns early; the finally block still
					// commits.
					if (value == _labelRenderer)
						return;

					// A renderer owned by something else is copied, so this layer never shares a
					// renderer instance.
					if (value.Owner != this)
						value = (SymeLor.GeoMarketing.Backend.Renderers.LabelRenderer)((SymeLor.GeoMarketing.Backend.Renderers.LabelRenderer)value).CreateCopy(this);	// also adds transaction memento

					ta.SaveObjectMemento(this);
					EventHub.FireEvent(ta, this, EventHub.EventType.RenderersChanged, false /*executed now */);

					// The old renderer is kept until commit or undo instead of being disposed now.
					if (_labelRenderer != null)
						_removedObjects.Add(_labelRenderer);	// ensure it's disposed on commit / removed on undo

					_labelRenderer = (IBackendRenderer)value;

					EventHub.FireEvent(ta, this, EventHub.EventType.RenderersChanged, true /*executed after */);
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
		#endregion
		#region Sorting
		/// <summary>
		/// Sorts all objects in this layer according to the comparer constructed from the given columns.
		/// </summary>
		/// <param name="columnIndices">The indices of the columns. They define the compare level. Null or empty array means unsorted layer resort.</param>
		public unsafe void Sort(params int[] columnIndices)
		{
			if (_disposed) throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			Transaction ta = StartAndGetTransaction("TA_SortLayer");

			try
			{
				WriteLock(ta);

				if (LogicalObjectCount_Impl == 0)
					return;

				// An empty layer returns before any event is fired.
				AllocationHint(LogicalObjectCount_Impl, _columns.Count, -1, -1);

				EventHub.FireEvent(ta, this, EventHub.EventType.SortOrderChanged, false /*executed now */);

				MultiColumnComparer comparer = new MultiColumnComparer(this, columnIndices);
				int[] sortedToSortedIndex = new int[LogicalObjectCount_Impl];

				// Object layers reorder _elements together with the index array, so list position
				// and sorted index stay in step.
				if (Type == LayerType.Object)
				{
					ta.SaveObjectMemento(this);

					LayoutElement[] elements = _elements.ToArray();
					for (int i = 0; i < elements.Length; ++i)
						sortedToSortedIndex[i] = elements[i].UnsortedIndex;
					Array.Sort(sortedToSortedIndex, elements, comparer);
					_elements = new List<LayoutElement>(elements);
				}
				else
				{
					// pre-fill with unsoretd indices, their ordering determines the sort ordering
					int n = 0;
					// Only live, ungrouped objects take part, so exactly LogicalObjectCount_Impl
					// entries are filled.
					for (int i = 0; i < PhysicalObjectCount_Impl; ++i)
						if (!IsDeletedOrGrouped_Impl(i))
							sortedToSortedIndex[n++] = i;

					Array.Sort(sortedToSortedIndex, comparer);
				}

				ta.SaveRawUndoData(this, (int)Change.SortIndex, _allocData.SortIndexOffset, sizeof(RGX_BlockHeader), sizeof(int) * PhysicalObjectCount_Impl);
				ta.SaveRawUndoData(this, (int)Change.SortOrder, _allocData.SortOrderOffset, sizeof(RGX_BlockHeader), sizeof(int) * LogicalObjectCount_Impl);

				_project.MarkDirty(
					_allocData.SortIndexOffset,
					sizeof(RGX_BlockHeader),
					sizeof(int) * PhysicalObjectCount_Impl,
					_key);

				// Writes both directions of the mapping: sort order [i] = unsorted index, sort
				// index [unsorted] = i. Example: result [4,0] gives sortOrder = [4,0],
				// sortIndex[4] = 0 and sortIndex[0] = 1.
				for (int i = 0; i < sortedToSortedIndex.Length; ++i)
				{
					_project.WriteInt(_allocData.SortOrderOffset, sizeof(RGX_BlockHeader) + sizeof(int) * i, sortedToSortedIndex[i], _key);
					_project.WriteInt(_allocData.SortIndexOffset, sizeof(RGX_BlockHeader) + sizeof(int) * sortedToSortedIndex[i], i, _key);
				}
				EventHub.FireEvent(ta, this, EventHub.EventType.SortOrderChanged, true /*executed after */);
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
		/// Returns the resorted layer view using the sorted layer and the given column indices.
		/// </summary>
		/// <returns></returns>
		public IResortedLayerView GetResortedLayerView(params int[] columnIndices)
		{
			if (_disposed) throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			Transaction ta = StartAndGetTransaction(null);

			try
			{
				ReadLock(ta);

				int[] sortedToUnsorted = new int[LogicalObjectCount_Impl];

				// Without columns the stored order is copied; with columns a fresh order is
				// computed and the layer itself stays unchanged.
				if (columnIndices == null || columnIndices.Length == 0)
				{	// use sorted indices
					for (int i = 0; i < LogicalObjectCount_Impl; i++)
						sortedToUnsorted[i] = SortedIndexToUnsortedIndex_Impl(i);
				}
				else
				{	// else : determine new sort order
					MultiColumnComparer comparer = new MultiColumnComparer(this, columnIndices);
					int n = 0;
					for (int i = 0; i < PhysicalObjectCount_Impl; ++i)
						if (!IsDeletedOrGrouped_Impl(i))
							sortedToUnsorted[n++] = i;

					Array.Sort(sortedToUnsorted, comparer);
				}
				return new ResortedLayerView(this, sortedToUnsorted);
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
		#endregion
		#region Map label anchors
		public void SetMapAnchor(int objectIndex, System.Drawing.Point mapAnchor)
		{
			if (_disposed) throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			Transaction ta = StartAndGetTransaction("TA_SetDefaultMapAnchor");
			try
			{
				WriteLock(ta);
				int unsortedIndex = SortedIndexToUnsortedIndex_Impl(objectIndex);
				EventHub.FireEvent(ta, this, EventHub.EventType.AnchorsChanged, false /*executed now */, new EventHub.ObjectRange(unsortedIndex, objectIndex, UnsortedIndexToKey_Impl(unsortedIndex)));
				SetMapAnchor_Unsorted_Impl(unsortedIndex, mapAnchor, ta);
				EventHub.FireEvent(ta, this, EventHub.EventType.AnchorsChanged, true /*executed after */, new EventHub.ObjectRange(unsortedIndex, objectIndex, UnsortedIndexToKey_Impl(unsortedIndex)));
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

		// will be called by the API routine above and from LayerGrouping::SyncChildAndGroupMapping
		internal unsafe void SetMapAnchor_Unsorted_Impl(int unsortedIndex, System.Drawing.Point mapAnchor, Transaction ta)
		{
			// convert from actual map coordinate to centroid-relative coordinate
			System.Drawing.Point centroid = GetGeoObjectCentroid_Unsorted_Impl(unsortedIndex);
			// Anchors are stored relative to the centroid, e.g. anchor (150,80) with centroid
			// (100,50) is stored as (50,30). A later centroid change therefore moves the absolute
			// anchor.
			mapAnchor.X -= centroid.X;
			mapAnchor.Y -= centroid.Y;
			// save to project memory & file
			ta.SaveRawUndoData(this, (int)Change.MapAnchor, _allocData.MapAnchorsOffset, sizeof(RGX_BlockHeader) + sizeof(ulong) * unsortedIndex, sizeof(ulong));
			// Each anchor slot is 8 bytes per unsorted index: X in the first int, Y in the second.
			_project.WriteInt(_allocData.MapAnchorsOffset, sizeof(RGX_BlockHeader) + sizeof(ulong) * unsortedIndex, unchecked((int)mapAnchor.X), _key);
			_project.WriteInt(_allocData.MapAnchorsOffset, sizeof(RGX_BlockHeader) + sizeof(ulong) * unsortedIndex + sizeof(int), unchecked((int)mapAnchor.Y), _key);
		}

		// updates map anchors according to a changed object record order; see LayerGrouping::SyncChildAndGroupMapping
		internal unsafe void SaveMapAnchors_Impl(CacheBlockStream srcStream, Transaction ta)
		{
			AllocationHint(PhysicalObjectCount_Impl, 0, 0, 0);

			long oldSize = _project.GetBlockSize(_allocData.MapAnchorsOffset);
			// The whole anchor block is saved before the stream overwrites it.
			ta.SaveRawUndoData(this, (int)Change.MapAnchor, _allocData.MapAnchorsOffset, sizeof(RGX_BlockHeader), oldSize - sizeof(RGX_BlockHeader));
			using (BinaryReader rs = new BinaryReader(srcStream))
			{
				using (CacheBlockStream ds = new CacheBlockStream(_project, _allocData.MapAnchorsOffset, _key, false /*writeable */, null))
				{
					using (BinaryWriter ws = new BinaryWriter(ds))
					{
						for (int i = 0; i < PhysicalObjectCount_Impl; ++i)
						{
							// Each source record is a key, followed by an 8-byte anchor that is
							// written only when the key still matches. Slots that are skipped keep
							// their current bytes.
							int wasKey = rs.ReadInt32();
							if (wasKey < 0 || IsDeletedOrGrouped_Impl(i))
							{	// did not exist when grouping disband list was produced
								rs.ReadUInt64();
								ds.Seek(sizeof(ulong), SeekOrigin.Current);
							}
							else
							{
								int newKey = UnsortedIndexToKey_Impl(i);
								if (wasKey != newKey)
								{	// new objects
									rs.ReadUInt64();
									ds.Seek(sizeof(ulong), SeekOrigin.Current);
								}
								else
								{
									ulong anchor = rs.ReadUInt64();
									ws.Write(anchor);
								}
							}
						}
					}
				}
			}
		}

		// get actual, absolute map coordinates
		public System.Drawing.Point GetMapAnchor(int objectIndex)
		{
			if (_disposed) throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			Transaction ta = StartAndGetTransaction(null);
			try
			{
				ReadLock(ta);
				int unsortedIndex = SortedIndexToUnsortedIndex_Impl(objectIndex);
				return GetMapAnchor_Unsorted_Impl(unsortedIndex);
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

		// get actual, absolute map coordinates
		public unsafe System.Drawing.Point GetMapAnchor_Unsorted_Impl(int unsortedIndex)
		{
			// get raw relative map anchor
			System.Drawing.Point anchor =
				new System.Drawing.Point(
					_project.ReadInt(_allocData.MapAnchorsOffset, sizeof(RGX_BlockHeader) + sizeof(ulong) * unsortedIndex, _key),
					_project.ReadInt(_allocData.MapAnchorsOffset, sizeof(RGX_BlockHeader) + sizeof(ulong) * unsortedIndex + sizeof(int), _key)
				);

			// Adds the current centroid back to the stored relative offset, giving absolute map
			// coordinates.
			System.Drawing.Point relCenter = GetGeoObjectCentroid_Unsorted_Impl(unsortedIndex);

			anchor.X += relCenter.X;
			anchor.Y += relCenter.Y;

			return anchor;
		}

		/// <summary>
		/// Returns the stored offset as it is, without adding the centroid.
		/// </summary>
		internal unsafe System.Drawing.Point GetRelativeMapAnchor_Unsorted_Impl(int unsortedIndex)
		{
			// get raw relative map anchor
			System.Drawing.Point anchor =
				new System.Drawing.Point(
					_project.ReadInt(_allocData.MapAnchorsOffset, sizeof(RGX_BlockHeader) + sizeof(ulong) * unsortedIndex, _key),
					_project.ReadInt(_allocData.MapAnchorsOffset, sizeof(RGX_BlockHeader) + sizeof(ulong) * unsortedIndex + sizeof(int), _key)
				);

			return anchor;
		}
		#endregion
		#region Other manipulations

		// required by RegionIntersector
		public void SetGeoObjectCentroid(int objectIndex, System.Drawing.Point centroid)
		{
			if (_disposed) throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			Transaction ta = StartAndGetTransaction("TA_SetObjectCentroid");

			try
			{
				WriteLock(ta);
				int unsortedIndex = SortedIndexToUnsortedIndex_Impl(objectIndex);
				SetGeoObjectCentroid_Unsorted_Impl(unsortedIndex, centroid, ta);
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

		// see api call above, also used internally, e.g. by auto-centering in MapLayer::AutoLoadGeoData
		internal unsafe void SetGeoObjectCentroid_Unsorted_Impl(int unsortedIndex, System.Drawing.Point centroid, Transaction ta)
		{
			EventHub.ObjectRange range = new EventHub.ObjectRange(unsortedIndex, UnsortedIndexToSortedIndex_Impl(unsortedIndex), UnsortedIndexToKey_Impl(unsortedIndex));
			EventHub.FireEvent(ta, this, EventHub.EventType.CentroidChanged, false /*executed now */, range);
			// The pointer list gives the object's offset inside the geo data block; only its
			// header is rewritten.
			long offset = _project.ReadLong(_allocData.GeoPointerListOffset, sizeof(RGX_BlockHeader) + sizeof(ulong) * unsortedIndex, _key);
			RGX_GeoObjectHeader header;
			_project.ReadTo(_allocData.GeoDataOffset, sizeof(RGX_BlockHeader) + offset, &header, sizeof(RGX_GeoObjectHeader), _key);
			header.Centroid = centroid;
			// Only the header bytes are saved for undo, because nothing else of the object
			// changes.
			ta.SaveRawUndoData(this, (int)Change.GeoData, _allocData.GeoDataOffset, sizeof(RGX_BlockHeader) + offset, sizeof(RGX_GeoObjectHeader));
			_project.WriteFrom(_allocData.GeoDataOffset, sizeof(RGX_BlockHeader) + offset, &header, sizeof(RGX_GeoObjectHeader), _key);
			EventHub.FireEvent(ta, this, EventHub.EventType.CentroidChanged, true /*executed after */, range);
		}
		#endregion
		#region GetDisplayedValue

		public DisplayedValueAndBounds GetDisplayedValue(int column, int objectIndex)
		{
			if (_disposed) throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			Transaction ta = StartAndGetTransaction(null);
			try
			{
				ReadLock(ta);
				// Columns come from the extended data, so it is loaded before the column is
				// indexed.
				if (!_extendedDataCached) LoadExtendedData();
				int unsortedIndex = SortedIndexToUnsortedIndex_Impl(objectIndex);
				return _columns[column].GetDisplayedValue(unsortedIndex);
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
		#endregion
	}
}
