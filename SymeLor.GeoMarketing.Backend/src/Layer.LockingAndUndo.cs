/*
 * Reverts a layer to its stored state, routes locking, dirty state and undo/redo either to the
 * ProjectMember base or to BaseLayer, reorders rows, steps a column dependency sort, and measures
 * geo objects. Most members throw once _disposed is set, then forward to the base implementation
 * when _memberColumn is null and to BaseLayer otherwise, so a layer with a member column shares
 * locks and history with its base layer. Public measurements and the visibility bounds run a fixed
 * sequence: start a transaction, lock, act, roll back on exception, commit in finally. Stored data
 * lives in project blocks addressed by offsets in _allocData, with -1 marking a freed block.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Drawing;
using System.Linq;
using System.Reflection;

using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;

namespace SymeLor.GeoMarketing.Backend
{
	public partial class Layer: ProjectMember, ILayer
	{
		/// <summary>
		/// Frees the geo index block and records -1 for it in the persisted allocation data; a
		/// negative offset returns at once, so a second call does nothing.
		/// </summary>
		unsafe void DeallocGeoindex()
		{
			if (_allocData.GeoIndexOffset < 0) return;

			_project.DeallocateBlock(_allocData.GeoIndexOffset);
			_allocData.GeoIndexOffset = -1;
			// XML-stored layers record the new offset through an XPath-keyed map; other layers
			// rewrite the whole RGX_LayerAllocationData struct that sits right after the block
			// header at _dataOffset and then save that range.
			if (StoredInXml)
			{
				Dictionary<string, long> dict = new Dictionary<string, long>();
				dict["/layer/dataBlock[@type=\"geoIndex\"]"] = -1;
				_project.UpdateXmlOffsets(_dataOffset, _key, dict);
            }
			else
			{
				// fixed pins _allocData so its address can be handed to WriteFrom without the
				// struct moving.
				fixed (RGX_LayerAllocationData* allocData = &_allocData)
					_project.WriteFrom(_dataOffset, sizeof(RGX_BlockHeader), allocData,
					                   sizeof (RGX_LayerAllocationData), _key);
				_project.Save(_dataOffset, sizeof(RGX_BlockHeader), sizeof (RGX_LayerAllocationData), _key);
			}
		}

		/// <summary>
		/// Fires Reverted with false first and with true in finally, so listeners get the closing
		/// event even when a disposed layer or uncached data ends the method early. A non-null
		/// Backend.CurrentTransaction is captured and set back in finally.
		/// </summary>
		public override void Revert()
		{
			EventHub.FireEvent(null, this, EventHub.EventType.Reverted, false); 
			bool reverted = true;
			_reverting = true;
			Transaction curTransaction = Backend.CurrentTransaction;
			try
			{
				// The undo stack is cleared before the disposed check, so even a disposed layer
				// loses its undo history.
				ClearUndoStack();
				if (_disposed) 
					return;
				_memberColumn = _revertedMemberColumn;
				// Without cached extended data there are no in-memory columns or renderers to roll
				// back, so only the member column is restored.
				if (!_extendedDataCached) 
					return;

				// Temporary layers revert no blocks of their own; each column, live or removed,
				// that has an owner layer makes that owner revert and is then given back to its
				// RevertedOwnerLayer.
				if (_isTemporary)
				{
					foreach (Column c in _columns)
					{
						if (c.OwnerLayer != null)
						{
							((Layer) c.OwnerLayer).Revert();
							c.SetOwnerLayer(c.RevertedOwnerLayer, null);
						}				
					}
					foreach (object o in _removedObjects)
					{
						if (o is Column)
						{
							Column c = (Column) o;
							if (c.OwnerLayer != null)
							{
								((Layer) c.OwnerLayer).Revert();
								c.SetOwnerLayer(c.RevertedOwnerLayer, null);
							}
						}
					}
				}
				else
				{
					// Each block with an offset above zero is reverted in the project store; zero
					// and negative offsets are skipped.
					if (_allocData.GeoDataOffset > 0)
						_project.Revert(_allocData.GeoDataOffset, _key);
					if (_allocData.GeoIndexOffset > 0)
						_project.Revert(_allocData.GeoIndexOffset, _key);
					if (_allocData.GeoPointerListOffset > 0)
						_project.Revert(_allocData.GeoPointerListOffset, _key);
					if (_allocData.ObjectKeyIndexOffset > 0)
						_project.Revert(_allocData.ObjectKeyIndexOffset, _key);
					if (_allocData.ObjectKeyOffset > 0)
						_project.Revert(_allocData.ObjectKeyOffset, _key);
					if (_allocData.SegmentDataOffset > 0)
						_project.Revert(_allocData.SegmentDataOffset, _key);
					if (_allocData.SortIndexOffset > 0)
						_project.Revert(_allocData.SortIndexOffset, _key);
					if (_allocData.SortOrderOffset > 0)
						_project.Revert(_allocData.SortOrderOffset, _key);
					if (_allocData.MapAnchorsOffset > 0)
						_project.Revert(_allocData.MapAnchorsOffset, _key);
					if (_aggregationCellOffset > 0)
						_project.Revert(_aggregationCellOffset, _key);
					if (_aggregationCellRefOffset > 0)
						_project.Revert(_aggregationCellRefOffset, _key);

					// The per-user views of this layer, for all users of the project, are reverted
					// as well.
					Dictionary<string, object> layerViews = MultiUserManager.GetObjectForAllUsers(_project.ID, _key);
					foreach (UserLayerView view in layerViews.Values)
						view.Revert();

					// Columns with a negative WriteBackInternalOffset have their data deleted and
					// the rest are only disposed; renderers follow the same split with Destroy
					// versus Revert, and so do the removed objects below.
					foreach (Column c in _columns)
					{
						if (c.WriteBackInternalOffset < 0)
							c.DeleteData();
						else
							c.Dispose();
					}
					if (_defaultRenderer != null)
					{
						if (_defaultRenderer.WriteBackInternalOffset < 0)
							_defaultRenderer.Destroy();
						else
							_defaultRenderer.Revert();
					}
					if (_labelRenderer != null)
					{
						if (_labelRenderer.WriteBackInternalOffset < 0)
							_labelRenderer.Destroy();
						else
							_labelRenderer.Revert();
					}
					foreach (object o in _removedObjects)
					{
						if (o is Column)
						{
							Column c = (Column) o;
							if (c.WriteBackInternalOffset < 0)
								c.DeleteData();
							else
								c.Dispose();
						}
						else if (o is IBackendRenderer)
						{
							IBackendRenderer r = (IBackendRenderer) o;
							if (r.WriteBackInternalOffset < 0)
								r.Destroy();
							else
								r.Revert();
						}
					}
					// With the caches emptied and _extendedDataCached false, the next access calls
					// LoadExtendedData and rebuilds columns from the stored state.
					_columns.Clear();
					_removedObjects.Clear();
					_changedLinkTargets.Clear();
					_extendedDataCached = false;
					_dirty = false;
				}
			}
			finally
			{
				if (curTransaction != null)
					Backend.CurrentTransaction = curTransaction;
				_reverting = false;
				if (reverted)
					EventHub.FireEvent(null, this, EventHub.EventType.Reverted, true);
			}
		}

		/// <summary>
		/// Takes the write lock, then marks each allocated block (offset zero or more) dirty; the
		/// aggregation cell blocks that Revert handles are not part of this list.
		/// </summary>
		public void MarkDataBlocksDirty()
		{
			WriteLock();
			if (_allocData.GeoDataOffset >= 0)
				_project.MarkDirty(_allocData.GeoDataOffset, _key);
			if (_allocData.GeoIndexOffset >= 0)
				_project.MarkDirty(_allocData.GeoIndexOffset, _key);
			if (_allocData.GeoPointerListOffset >= 0)
				_project.MarkDirty(_allocData.GeoPointerListOffset, _key);
			if (_allocData.ObjectKeyIndexOffset >= 0)
				_project.MarkDirty(_allocData.ObjectKeyIndexOffset, _key);
			if (_allocData.ObjectKeyOffset >= 0)
				_project.MarkDirty(_allocData.ObjectKeyOffset, _key);
			if (_allocData.SegmentDataOffset >= 0)
				_project.MarkDirty(_allocData.SegmentDataOffset, _key);
			if (_allocData.SortIndexOffset >= 0)
				_project.MarkDirty(_allocData.SortIndexOffset, _key);
			if (_allocData.SortOrderOffset >= 0)
				_project.MarkDirty(_allocData.SortOrderOffset, _key);
			if (_allocData.MapAnchorsOffset >= 0)
				_project.MarkDirty(_allocData.MapAnchorsOffset, _key);
		}
		#region Lock Management

		/// <summary>
		/// With a member column the lock is taken on BaseLayer, so this layer and its base layer
		/// are guarded by one lock; the other lock overloads follow the same rule.
		/// </summary>
		public override void ReadLock()
		{
			if (_disposed) throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			if (_memberColumn == null)
				base.ReadLock();
			else
				BaseLayer.ReadLock();
		}
		public override void ReadLock(Transaction ta)
		{
			if (_disposed) throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			if (_memberColumn == null)
				base.ReadLock(ta);
			else
				BaseLayer.ReadLock(ta);
		}
		internal override void ReadLock(Transaction ta, FutureCancelCallback cancelled)
		{
			if(_disposed) throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			if (_memberColumn == null)
				base.ReadLock(ta, cancelled);
			else
				BaseLayer.ReadLock(ta, cancelled);
		}

		public override void WriteLock()
		{
			if (_disposed) throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			if (_memberColumn == null)
				base.WriteLock();
			else
				BaseLayer.WriteLock();
		}
		public override void WriteLock(Transaction ta)
		{
			if (_disposed) throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			if (_memberColumn == null)
				base.WriteLock(ta);
			else
				BaseLayer.WriteLock(ta);
		}
		/// <summary>
		/// Returns the counter that OpenOnce raises and CloseOnce lowers; CanUndo reads it across
		/// the layer hierarchy.
		/// </summary>
		public int IsLevelOpen
		{
			get
			{
				if (_disposed) throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				return _levelOpenCount;
			}
		}

		/// <summary>
		/// CanUndo is sampled before and after the increment, because opening can block undo when
		/// the newest transaction created this layer; listeners hear only of a change from true to
		/// false.
		/// </summary>
		public override void OpenOnce()
		{
			if (_disposed) throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			bool canUndo = CanUndo();
			_levelOpenCount++;
			if (canUndo && !CanUndo()) 
				FireUndoStackChanged();
			BaseLayer.BaseOpenOnce();
		}
		/// <summary>
		/// Mirror of OpenOnce: listeners are notified only when closing turns CanUndo from false to
		/// true.
		/// </summary>
		public override void CloseOnce()
		{
			if (_disposed) throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			bool canUndo = CanUndo();
			_levelOpenCount--;
			if (!canUndo && CanUndo()) 
				FireUndoStackChanged();
			BaseLayer.BaseCloseOnce();
		}
		
		public override bool IsOpen
		{
			get 
			{ 
				if (_disposed) return false;
				if (_memberColumn == null)
					return base.IsOpen;
				else
					return BaseLayer.IsOpen; 
			}
		}
		/// <summary>
		/// Without a member column the result is the base count minus the changed link targets, for
		/// example 3 open instances with 1 changed link target give 2.
		/// </summary>
		public override int OpenInstances
		{
			get 
			{ 
				if (_disposed) return 0;
				if (_memberColumn == null)
					return base.OpenInstances - _changedLinkTargets.Count;
				else
					return BaseLayer.OpenInstances; 
			}
		}
		public override bool Dirty
		{
			get
			{
				if (_disposed) throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				if (_memberColumn == null)
					return base.Dirty;
				else
					return BaseLayer.Dirty;
			}
		}
		public override void MakeDirty()
		{
			if (_disposed) throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			if (_memberColumn == null)
				base.MakeDirty();
			else
				BaseLayer.MakeDirty();
		}
		#endregion
    
		#region Undo - Benutzerschnittstelle
		public override void RemoveOldUndoTransaction(Transaction ta)
		{
			if (_disposed) throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			if (_memberColumn == null)
				base.RemoveOldUndoTransaction(ta);
			else
				BaseLayer.RemoveOldUndoTransaction(ta);
		}
		/// <summary>
		/// Always reads BaseLayer's undo stack, locked through ThreadSync during the check. Returns
		/// false on an empty stack or when the newest transaction created any layer of the
		/// hierarchy whose _levelOpenCount is above zero; for example, a layer created by the last
		/// transaction and opened once blocks undo until it is closed.
		/// </summary>
		public override bool CanUndo()
		{
			if (_disposed) throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			List<Transaction> undoStack = BaseLayer._undoStack;
			ThreadSync.Enter(undoStack);
			try
			{
				if (undoStack.Count == 0) return false;
				Transaction lastTransaction  = undoStack[undoStack.Count-1];
				foreach (Layer l in BaseLayer.AllLayersInHierarchy)
				{
					if (lastTransaction.Created(l) && l._levelOpenCount > 0)
						return false;
				}
				return true;
			}
			finally
			{
				ThreadSync.Exit(undoStack);
			}
		}
		public override string GetUndoLabel()
		{
			if (_disposed) throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			if (_memberColumn == null)
				return base.GetUndoLabel();
			else
				return BaseLayer.GetUndoLabel();
		}
		public override long GetUndoTimestamp()
		{
			if (_disposed) throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			if (_memberColumn == null)
				return base.GetUndoTimestamp();
			else
				return BaseLayer.GetUndoTimestamp();
		}
		public override string[] GetRevertedMembersOnUndo()
		{
			if (_disposed) throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			if (_memberColumn == null)
				return base.GetRevertedMembersOnUndo();
			else
				return BaseLayer.GetRevertedMembersOnUndo();
		}
		public override void Undo()
		{
			if (_disposed) throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			if (_memberColumn == null)
				base.Undo();
			else
				BaseLayer.Undo();
		}
		public override bool CanRedo()
		{
			if (_disposed) throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			if (_memberColumn == null)
				return base.CanRedo();
			else
				return BaseLayer.CanRedo();
		}
		public override string GetRedoLabel()
		{
			if (_disposed) throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			if (_memberColumn == null)
				return base.GetRedoLabel();
			else
				return BaseLayer.GetRedoLabel();
		}
		public override string[] GetRevertedMembersOnRedo()
		{
			if (_disposed) throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			if (_memberColumn == null)
				return base.GetRevertedMembersOnRedo();
			else
				return BaseLayer.GetRevertedMembersOnRedo();
		}
		public override long GetRedoTimestamp()
		{
			if (_disposed) throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			if (_memberColumn == null)
				return base.GetRedoTimestamp();
			else
				return BaseLayer.GetRedoTimestamp();
		}
		public override void Redo()
		{
			if (_disposed) throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			if (_memberColumn == null)
				base.Redo();
			else
				BaseLayer.Redo();
		}
		/// <summary>
		/// Both stacks resolve to BaseLayer's lists when a member column exists, so undo and redo
		/// history is shared with the base layer.
		/// </summary>
		internal override List<Transaction> UndoStack
		{
			get 
			{ 
				if (_disposed) throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				if (_memberColumn == null)
					return _undoStack;
				else
					return BaseLayer.UndoStack; 
			}
		}
		internal override List<Transaction> RedoStack
		{
			get 
			{ 
				if (_disposed) throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				if (_memberColumn == null)
					return _redoStack;
				else
					return BaseLayer.RedoStack; 
			}
		}

		#endregion

		#region Layer functions
		/// <summary>
		/// Moves the given unsorted rows to the front of the sort order, keeping them in their
		/// current sorted order and the other rows in theirs. unsortedRows must be non-empty (its
		/// last sorted position is read) and free of duplicates, and Array.Sort reorders it in
		/// place alongside the keys. Example with order a,b,c,d,e and b,d moved: sortedRows is 1,3;
		/// the loop writes c to slot 3 and a to slot 2, skipping b; copying b,d into slots 0 and 1
		/// gives b,d,a,c,e, and e stays put.
		/// </summary>
		internal unsafe void MoveRowsToTop(int[] unsortedRows, Transaction ta)
		{
			EventHub.FireEvent(ta, this, EventHub.EventType.SortOrderChanged, false);
			// calculate current sort order
			int[] sortedRows = new int[unsortedRows.Length];
			int i;
			for (i = 0; i < unsortedRows.Length; i++)
				sortedRows[i] = UnsortedIndexToSortedIndex_Impl(unsortedRows[i]);
			Array.Sort(sortedRows, unsortedRows);

			int[] newSortOrder = new int[LogicalObjectCount_Impl];
			for (i = 0; i < LogicalObjectCount_Impl; i++)
				newSortOrder[i] = SortedIndexToUnsortedIndex_Impl(i);

			// sort unsorted rows to top
			int readPos = sortedRows[sortedRows.Length-1] -1;
			int writePos = sortedRows[sortedRows.Length-1];
			int j = sortedRows.Length - 2;
			for (; readPos >= 0; readPos--)
			{
				if (j >= 0 && readPos == sortedRows[j])
				{
					j--;
					continue;
				}
				newSortOrder[writePos--] = newSortOrder[readPos];
			}
			Array.Copy(unsortedRows, 0, newSortOrder, 0, unsortedRows.Length);
			// MapPositions layers also keep _elements in the same order as the new sort order.
			if (Type == LayerType.MapPositions)
				SyncElementList(newSortOrder, ta);
			
			// Undo data for both blocks is saved before any write: the sort index covers
			// PhysicalObjectCount ints and the sort order LogicalObjectCount ints, 4 bytes each
			// after the block header.
			ta.SaveRawUndoData(this, (int)Change.SortIndex, _allocData.SortIndexOffset, sizeof(RGX_BlockHeader), PhysicalObjectCount_Impl * 4L);
			ta.SaveRawUndoData(this, (int)Change.SortOrder, _allocData.SortOrderOffset, sizeof(RGX_BlockHeader), LogicalObjectCount_Impl * 4L);
			_project.MarkDirty(_allocData.SortIndexOffset, sizeof(RGX_BlockHeader), PhysicalObjectCount_Impl * 4L, _key);
			// Each step writes both directions, SortOrder[k] = unsorted row and SortIndex[unsorted
			// row] = k, so the two blocks stay inverse mappings.
			for (int k = 0; k < newSortOrder.Length; k++)
			{
				_project.WriteInt(_allocData.SortOrderOffset, sizeof(RGX_BlockHeader) + k * 4L, newSortOrder[k], _key);
				_project.WriteInt(_allocData.SortIndexOffset, sizeof(RGX_BlockHeader) + newSortOrder[k] * 4L, k, _key);
			}
			EventHub.FireEvent(ta, this, EventHub.EventType.SortOrderChanged, true);
		}
		/// <summary>
		/// The memento is saved before the list changes so undo can restore the old element order.
		/// Elements are keyed by UnsortedIndex; an index in unsortedOrder with no element makes the
		/// dictionary indexer throw KeyNotFoundException.
		/// </summary>
		private void SyncElementList(int[] unsortedOrder, Transaction ta)
		{
			ta.SaveObjectMemento(this);
			Dictionary<int, LayoutElement> elements = new Dictionary<int, LayoutElement>();
			foreach (LayoutElement element in _elements)
				elements[element.UnsortedIndex] = element;
			_elements.Clear();
			foreach (int unsortedIndex in unsortedOrder)
				_elements.Add(elements[unsortedIndex]);
		}

		/// <summary>
		/// Linear search of _columns by ColumnID; returns the list position, or -1 when no column
		/// has that ID.
		/// </summary>
		internal int GetColumnIndex(int columnID)
		{
			for (int i = 0; i < _columns.Count; i++)
			{
				if (((Column)_columns[i]).ColumnID == columnID) return i;
			}
			return -1;
		}

		/// <summary>
		/// One depth-first visit of a topological sort over columns: colors 0 is unvisited, 1 in
		/// progress, 2 done, and ids[i] is the ID of the column at position i. Reaching a column
		/// still in progress means a reference cycle and throws Err_CircularReference. A column is
		/// appended to order only after everything it references, for example when A references B,
		/// B lands in order before A.
		/// </summary>
		void TopoSortStep(int colIndex, byte[] colors, int[] order, ref int orderIndex, int[] ids)
		{
			colors[colIndex] = 1;

			for (int i = 0; i < _columns.Count; i++)
			{
				if(((Column) _columns[colIndex]).ReferencesColumn(ids[i]))
				{
					// Every referenced column is flagged IsReferenced, including ones already
					// finished.
					Column col = (Column)GetColumnByID(ids[i]);
					col.IsReferenced = true;
					if (colors[i] == 2) continue;
					else if (colors[i] == 1)
						throw new ApplicationException("Err_CircularReference");
					else
						TopoSortStep(i, colors, order, ref orderIndex, ids);
				}
			}
			order[orderIndex++] = ids[colIndex];
			colors[colIndex] = 2;
		}
		#endregion

		#region Kennzahlen
		/// <summary>
		/// index is a sorted position and is mapped to the unsorted row before measuring, under a
		/// read lock in its own transaction.
		/// </summary>
		public double GetGeoArea(int index)
		{
			if(_disposed) throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			Transaction ta = StartAndGetTransaction(null);
			try
			{
				ReadLock(ta);
				return GetGeoArea_Unsorted_Impl(SortedIndexToUnsortedIndex_Impl(index));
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

		public double GetGeoLength(int index)
		{
			if(_disposed) throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			Transaction ta = StartAndGetTransaction(null);
			try
			{
				ReadLock(ta);
				return GetGeoLength_Unsorted_Impl(SortedIndexToUnsortedIndex_Impl(index));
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
		/// Non-GeoObjects layers, negative indices and objects without parts give 0.
		/// </summary>
		public double GetGeoArea_Unsorted_Impl(int unsortedIndex)
		{
			if (_layerType != LayerType.GeoObjects) return 0;
			if (unsortedIndex < 0) return 0;

			IGeoObject g = GetGeoObject_Unsorted_Impl(unsortedIndex);
			if (g.PartCount == 0) return 0;
			// Areas are in square metres on the sphere. A single part needs no hole detection. Its
			// absolute area is used so the ring's winding direction does not matter.
			if (g.PartCount == 1) return Math.Abs(GeometryTools.UnprojPolygonArea(g.GetCoords(0))) * 1e6;
			// index keeps the original part numbers once Array.Sort(areas, index) orders the areas
			// from smallest to largest; boxes are filled in that sorted order.
			int[] index = new int[g.PartCount];
			bool[] sign = new bool[g.PartCount];
			double[] areas = new double[g.PartCount];
			BoundingBox[] boxes = new BoundingBox[g.PartCount];
			Point[][] parts = g.GetCoords();
			for (int i = 0; i < g.PartCount; i++)
			{
				index[i] = i;
				areas[i] = Math.Abs(GeometryTools.UnprojPolygonArea(parts[i])) * 1e6;
			}
			Array.Sort(areas, index);
			for (int i = 0; i < g.PartCount; i++)
				boxes[i] = new BoundingBox(parts[index[i]]);

			// The largest part starts the sum as the outer ring. Each smaller part, from larger to
			// smaller, tests the midpoint of its first edge against larger parts, checking
			// bounding boxes before point-in-polygon, and takes the opposite sign of the first
			// container found. Example with outer 100, hole 20 and island 5: the hole inside the
			// outer is subtracted, the island inside the hole is added, giving 85.
			double result = areas[g.PartCount - 1];
			for (int i = g.PartCount - 2; i >= 0; i--)
			if (parts[index[i]].Length >= 2)
			{
				// Point has int coordinates, so the midpoint is truncated by integer division.
				Point pt = new Point((parts[index[i]][0].X + parts[index[i]][1].X)/2, 
					(parts[index[i]][0].Y + parts[index[i]][1].Y)/2);
				for (int j = i + 1; j < g.PartCount; j++)
					if (parts[index[j]].Length >= 3 && boxes[j].Contains(boxes[i]) && GeometryTools.PointInPolygon(pt, parts[index[j]]))
					{
						sign[i] = !sign[j];
						break;
					}
				// A part that no larger part contains keeps sign false and is added; parts with
				// fewer than two points are left out of the sum.
				if (sign[i])
					result -= areas[i];
				else
					result += areas[i];
			}
			return result;
		}

		/// <summary>
		/// Length of a line, or the outline of a polygon, in metres (as the GeoLength() formula
		/// and the areas in square metres are read).
		/// </summary>
		public unsafe double GetGeoLength_Unsorted_Impl(int unsortedIndex)
		{
			// Negative indices give 0; so does a negative entry in the 8-byte-per-object pointer
			// list, for an object without geometry.
			if (unsortedIndex < 0) return 0;

			switch(Type)
			{
				// Segment geometry is an open polyline: each part header is followed by 8-byte
				// points, and only consecutive points are summed, with GeoDistance scaled by 1000.
				case LayerType.Segments:
				{
					long offset = _project.ReadLong(_allocData.GeoPointerListOffset, sizeof(RGX_BlockHeader) + unsortedIndex * 8L, _key);
					if (offset < 0) return 0;
					offset += sizeof(RGX_BlockHeader);
										
					RGX_GeoObjectHeader header = new RGX_GeoObjectHeader();
					_project.ReadTo(_allocData.GeoDataOffset, offset, &header, sizeof(RGX_GeoObjectHeader), _key);
					offset += sizeof(RGX_GeoObjectHeader);

					double result = 0;
					for (int i = 0; i < header.ChildCount; i++)
					{
						RGX_ObjectPartHeader part = new RGX_ObjectPartHeader();
						_project.ReadTo(_allocData.GeoDataOffset, offset, &part, sizeof(RGX_ObjectPartHeader), _key);
						offset += sizeof(RGX_ObjectPartHeader);
						Point curr = new Point();
						Point next = new Point();
						_project.ReadTo(_allocData.GeoDataOffset, offset, &curr, 8, _key);
						offset += 8;
						for (int j = 1; j < part.ChildCount; j++)
						{
							_project.ReadTo(_allocData.GeoDataOffset, offset, &next, 8, _key);
							offset += 8;
							result += GeometryTools.GeoDistance(curr, next) * 1000.0;
							curr = next;
						}
					}
					return result;
				}
				case LayerType.GeoObjects:
				{
					// Segmented geo objects store segment references instead of points; their
					// points are read from the base layer's segment block with the base layer's
					// key, and each referenced run is summed on its own with no distance added
					// between runs.
					if (Segmented)
					{
						Layer baseLayer = BaseLayer;
						long offset = _project.ReadLong(_allocData.GeoPointerListOffset, sizeof(RGX_BlockHeader) + unsortedIndex * 8L, _key);
						if (offset < 0) return 0;
						offset += sizeof(RGX_BlockHeader);
										
						RGX_GeoObjectHeader header = new RGX_GeoObjectHeader();
						_project.ReadTo(_allocData.GeoDataOffset, offset, &header, sizeof(RGX_GeoObjectHeader), _key);
						offset += sizeof(RGX_GeoObjectHeader);

						double result = 0;
						for (int i = 0; i < header.ChildCount; i++)
						{
							RGX_ObjectPartHeader part = new RGX_ObjectPartHeader();
							_project.ReadTo(_allocData.GeoDataOffset, offset, &part, sizeof(RGX_ObjectPartHeader), _key);
							offset += sizeof(RGX_ObjectPartHeader);

							for (int j = 0; j < part.ChildCount; j++)
							{
								RGX_SegmentReference geoRef = new RGX_SegmentReference();
								_project.ReadTo(_allocData.GeoDataOffset, offset, &geoRef, sizeof(RGX_SegmentReference), _key);
								offset += sizeof(RGX_SegmentReference);
								long curr = geoRef.Offset + sizeof(RGX_BlockHeader);

								Point pt0 = new Point();
								Point pt1 = new Point();
								_project.ReadTo(baseLayer._allocData.SegmentDataOffset, curr, &pt0, 8, baseLayer._key);
								curr += 8;
								for (int k = 1; k < geoRef.Length; k++)
								{
									_project.ReadTo(baseLayer._allocData.SegmentDataOffset, curr, &pt1, 8, baseLayer._key);
									curr += 8;
									result += GeometryTools.GeoDistance(pt0, pt1) * 1000.0;
									pt0 = pt1;
								}
							}
						}
						return result;
					}
					else
					{
					// Unsegmented geo objects are closed rings, so after the consecutive points
					// the distance from the last point back to the first is added for each part.
					long offset = _project.ReadLong(_allocData.GeoPointerListOffset, sizeof(RGX_BlockHeader) + unsortedIndex * 8L, _key);
					if (offset < 0) return 0;
					offset += sizeof(RGX_BlockHeader);
										
					RGX_GeoObjectHeader header = new RGX_GeoObjectHeader();
					_project.ReadTo(_allocData.GeoDataOffset, offset, &header, sizeof(RGX_GeoObjectHeader), _key);
					offset += sizeof(RGX_GeoObjectHeader);

					double result = 0;
					for (int i = 0; i < header.ChildCount; i++)
					{
						RGX_ObjectPartHeader part = new RGX_ObjectPartHeader();
						_project.ReadTo(_allocData.GeoDataOffset, offset, &part, sizeof(RGX_ObjectPartHeader), _key);
						offset += sizeof(RGX_ObjectPartHeader);
						Point curr = new Point();
						Point first = new Point();
						Point next = new Point();
						_project.ReadTo(_allocData.GeoDataOffset, offset, &curr, 8, _key);
						offset += 8;
						first = curr;
						for (int j = 1; j < part.ChildCount; j++)
						{
							_project.ReadTo(_allocData.GeoDataOffset, offset, &next, 8, _key);
							offset += 8;
							result += GeometryTools.GeoDistance(curr, next) * 1000.0;
							curr = next;
						}
						result += GeometryTools.GeoDistance(next, first) * 1000.0;
					}
					return result;
					}
				}
				// Every other layer type has no length and returns 0.
				default:
					return 0;
			}
		}
		#endregion

		/// <summary>
		/// Both accessors load extended data on demand; the setter runs in its own
		/// TA_ChangeVisibilityBounds transaction under a write lock and saves a memento before the
		/// change so undo restores the old bounds.
		/// </summary>
		public VisibilityScaleBounds VisibilityScaleBounds 
		{
			get 
			{ 
				if(_disposed) throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

				Transaction ta = StartAndGetTransaction(null);
				try
				{
					ReadLock(ta);
					if (!_extendedDataCached) LoadExtendedData();
					return _defaultScaleBounds;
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
				
				Transaction ta = StartAndGetTransaction("TA_ChangeVisibilityBounds");
				try
				{
					WriteLock(ta);
					if (!_extendedDataCached) LoadExtendedData();
					ta.SaveObjectMemento(this);
					EventHub.FireEvent(ta, this, EventHub.EventType.VisibilityBoundsChanged, false);
					_defaultScaleBounds = value;
					EventHub.FireEvent(ta, this, EventHub.EventType.VisibilityBoundsChanged, true);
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
		/// Takes no lock and starts no transaction, writing through Backend.CurrentTransaction;
		/// column is a position in _columns and objectIndex a sorted position, mapped here to the
		/// unsorted row.
		/// </summary>
		public void SetValue_Bulk(int column, int objectIndex, object value)
		{
			if (_disposed) 
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			_columns[column].SetValue(SortedIndexToUnsortedIndex_Impl(objectIndex), value, Backend.CurrentTransaction);
		}
		internal FixFlags FixFlags
		{
			get 
			{ 
				if (_disposed) 
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				return _fixFlags;
			}
		}
	}
}
