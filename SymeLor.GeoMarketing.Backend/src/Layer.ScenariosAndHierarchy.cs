/*
 * Extends the layer with its owner/member hierarchy, scenario creation, per-object segment lookup,
 * column ordering, saving, metadata serialization and XML export. Owner layers hang off columns
 * whose OwnerLayer is set, so a layer's hierarchy is a tree walked through _columns. Scenario
 * operations add a column, fire a ColumnsChanged event before and after the change, save a
 * memento, and for copies duplicate the whole owner subtree and then relink its relations. Most
 * public members follow one pattern: check disposal, start a transaction, take a read or write
 * lock, load extended data if not cached, and commit in finally. The XML description lists the
 * layer's data block offsets, columns, quickinfo and renderers.
 */
using System;
using System.IO;
using System.Data;
using System.Xml;
using System.Drawing;
using System.Reflection;
using System.Collections.Generic;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Backend.Renderers;

namespace SymeLor.GeoMarketing.Backend
{
	public partial class Layer : ProjectMember, ILayer
	{
		/// <summary>
		/// Returns one array of segment references per object part. A point layer always yields
		/// exactly one part built from its aggregation cell; other layer types yield one array per
		/// part listed in the geo object header.
		/// </summary>
		internal unsafe SGO_SegmentDescription[][] GetSegmentedObjectCoords(int unsortedIndex)
		{
			// Connection layers read their segment list from the aggregation cell blocks; every
			// other layer type reads a part list from its geo data block.
			Project f = _project;
			RGX_LayerAllocationData ad = _allocData;
			if (_layerType == LayerType.Connection)
			{
              // Create AggregationCells es gibt sie sonst noch nicht
              if (_allocData.SegmentDataOffset < 0 || _aggregationCellOffset < 0 || _aggregationCellRefOffset<0)
                CreateAggregationCells_Impl(Backend.CurrentTransaction);
              
				// verbindung als array aus segments zurückgeben
				long pos1 = f.ReadLong(_aggregationCellRefOffset, sizeof(RGX_BlockHeader) + 8 * unsortedIndex, _key);
				pos1 += sizeof(RGX_BlockHeader); // ref array

				int l = f.ReadInt(_aggregationCellOffset, pos1, _key);
				pos1 += 4; // refarray length
				
				// A cell holds a length followed by that many segment references packed back to
				// back. Every reference is copied, with Forward as a non-zero flag.
				SGO_SegmentDescription[] sa = new SGO_SegmentDescription[l];
				for (int i = 0; i < l; i++)
				{
					RGX_SegmentReference rsr = new RGX_SegmentReference();
					f.ReadTo(_aggregationCellOffset, pos1, &rsr, sizeof(RGX_SegmentReference), _key);
					pos1 += sizeof(RGX_SegmentReference);
					sa[i].Offset = rsr.Offset;
					sa[i].Length = rsr.Length;
					sa[i].Forward = rsr.Forward != 0;
				}
				
				return new SGO_SegmentDescription[][] { sa };
			}
			else
			{
				// The pointer list maps the unsorted index to the object's position in the geo
				// data block, skipping the block header in the same way as the cell path.
				long pos1 = f.ReadLong(ad.GeoPointerListOffset , sizeof(RGX_BlockHeader) + 8 * unsortedIndex, _key);
				pos1 += sizeof(RGX_BlockHeader); // pointer array
				RGX_GeoObjectHeader oh = new RGX_GeoObjectHeader();
				// The object header gives the part count. Each part header that follows gives the
				// number of segment references packed directly after it, so pos1 moves strictly
				// forward through header, part, references, next part.
				f.ReadTo(ad.GeoDataOffset, pos1, &oh, sizeof(RGX_GeoObjectHeader), _key);
				pos1 += sizeof(RGX_GeoObjectHeader);

				SGO_SegmentDescription[][] result = new SGO_SegmentDescription[oh.ChildCount][];
				for (int i = 0; i < result.Length; i++)
				{
					RGX_ObjectPartHeader ph = new RGX_ObjectPartHeader();
                    f.ReadTo(ad.GeoDataOffset, pos1, &ph, sizeof(RGX_ObjectPartHeader), _key);
					pos1 += sizeof(RGX_ObjectPartHeader);
					result[i] = new SGO_SegmentDescription[ph.ChildCount];
					for (int j = 0; j < result[i].Length; j++)
					{
						RGX_SegmentReference ser = new RGX_SegmentReference();
                        f.ReadTo(ad.GeoDataOffset, pos1, &ser, sizeof(RGX_SegmentReference),_key);
						pos1 += sizeof(RGX_SegmentReference);
						result[i][j].Offset = ser.Offset;
						result[i][j].Length = ser.Length;
						result[i][j].Forward = ser.Forward != 0;
					}
				}
				return result;
			}
		}

		/// <summary>
		/// Adds a fresh owner column to this layer, and the previous owner column is kept as an
		/// alternative. Requires the District feature and a non-Object layer.
		/// </summary>
		public IColumn CreateEmptyScenario()
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			if (!FeatureManager.SupportsFeature("District"))
				throw new NotSupportedException();
			if (_layerType == LayerType.Object)
				throw new InvalidOperationException("Err_NotSupportedOnObjectLayers");
			Transaction t = StartAndGetTransaction("TA_CreateEmptyScenario");
			try
			{
				WriteLock(t);

				int k = CreateColumnKey();
				// The ColumnsChanged event fires with false before the memento is saved and with
				// true after the insert, so listeners see both sides of the change under the new
				// key.
				EventHub.FireEvent(t, this, EventHub.EventType.ColumnsChanged, false, k);
				t.SaveObjectMemento(this);

				Column oc = (Column)OwnerColumn;
				// Only one owner column sums its members; the previous owner column becomes an
				// alternative owner column and the new one takes over as owner column.
				oc.AggregationMode = ColumnAggregationMode.AlternativeOwnerColumn;
				Column c = new Column(oc, Backend.GetString("ColumnName_Owner"), k, false);
				c.AggregationMode = ColumnAggregationMode.SumPP;

				// The scan runs after the old column was demoted, so it finds at least that column
				// and inserts the new one just before the last owner or alternative owner column.
				// Example: [A, Owner, B] becomes [A, New, Owner, B]. With no match the column is
				// appended.
				int insertIndex = _columns.Count;
				for (int i = _columns.Count - 1; i >= 0; i--)
				{
                  if (_columns[i].IsOwnerColumn || _columns[i].IsAlternativeOwnerColumn)
					{
						insertIndex = i;
						break;
					}
				}
				_columns.Insert(insertIndex, c);

				EventHub.FireEvent(t, this, EventHub.EventType.ColumnsChanged, true, k);
				return c;
			}
			catch
			{
				RollbackTransaction();
				throw;
			}
			finally
			{
				// Commit runs in finally, so it also closes the transaction when the try block
				// returns.
				CommitTransaction();
			}
		}

		/// <summary>
		/// Only a member layer (one with _memberColumn) can be copied. The new owner column is
		/// added to the base layer, and this layer's whole owner subtree is duplicated beneath it.
		/// </summary>
		public ILayer CreateScenarioCopy(string newLayerName)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			if (!FeatureManager.SupportsFeature("District"))
				throw new NotSupportedException();
			if (_memberColumn == null)
				throw new InvalidOperationException("Err_CantCreateScenarioCopyOnBaseLayer");

			Transaction t = StartAndGetTransaction("TA_CreateScenarioCopy");
			try
			{
				WriteLock(t);
				Layer baseLayer = (Layer)MemberLayer;

				int k = baseLayer.CreateColumnKey();
				EventHub.FireEvent(t, baseLayer, EventHub.EventType.ColumnsChanged, false, k);
				t.SaveObjectMemento(baseLayer);

				// A null name gives the column an empty name and leaves the duplicated layer with
				// the name chosen during duplication.
				Column oc = new SymeLor.GeoMarketing.Backend.Column(_memberColumn, newLayerName == null ? "" : newLayerName, k, true);

				// Uses the same insert-before-last-owner-column rule as CreateEmptyScenario, here
				// on the base layer's columns.
				int insertIndex = baseLayer.ColumnCount;
				int i;
				for (i = baseLayer._columns.Count - 1; i >= 0; i--)
				{
                  if (baseLayer._columns[i].IsOwnerColumn || baseLayer._columns[i].IsAlternativeOwnerColumn)
					{
						insertIndex = i;
						break;
					}
				}
				baseLayer._columns.Insert(insertIndex, oc);

				Layer res = DuplicateToNewMemberColumn_Impl(oc, t);
				// Relinking runs only after the whole subtree is duplicated, because cloned
				// relations and link sources must be resolved against the complete new hierarchy.
				res.FixRelationsForScenarioCopy(this);
				if (newLayerName != null)
					res.Name = newLayerName;

				EventHub.FireEvent(t, baseLayer, EventHub.EventType.ColumnsChanged, true, k);
				// Registered with the project only after the end event, once the copy is fully
				// linked.
				_project.AddMember(res);

				return res;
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

		private void FixRelationsForScenarioCopy(Layer originalLayer)
		{
			// Both hierarchies are enumerated in the same depth-first order, so the old and new
			// arrays line up by index and a layer's position in OldLayers finds its copy in
			// NewLayers.
			var cl = originalLayer.AllLayersInHierarchy;
			var nl = AllLayersInHierarchy;
			List<Layer> cll = new List<Layer>(cl);
			List<Layer> nll = new List<Layer>(nl);
			LayerUpdateSettings lus = new LayerUpdateSettings(cll.ToArray(), nll.ToArray(), null);
			FixRelationsForScenarioCopy_Recursive(originalLayer, lus);
		}

		private void FixRelationsForScenarioCopy_Recursive(Layer originalLayer, LayerUpdateSettings lus)
		{
			// Assumes the copy has its columns in the same order as the original, since columns
			// are paired by position, not by ID.
			for (int i = 0; i < _columns.Count; i++)
			{
              Column c = (Column)_columns[i];
              Column oc = (Column)originalLayer._columns[i];
              oc.RefreshLinkSources();
              // Columns with an owner layer lead into the subtree, so the recursion pairs each
              // original owner layer with its copy.
              if (oc.OwnerLayer != null)
              {
                Layer l = (Layer)c.OwnerLayer;
                Layer ol = (Layer)oc.OwnerLayer;
                l.FixRelationsForScenarioCopy_Recursive(ol, lus);
              }
              else if (oc.IsLinkedIn)
              {
                Relation r = (Relation)oc.LinkRelation;
                Relation r2 = (Relation)r.CloneForNewLayers(lus);
                // When the relation cannot be cloned for the new layers, the copied column is
                // unlinked rather than keeping a link into the original hierarchy.
                if (r2 == null)
                {
                  c.Unlink();
                }
                else
                {
                  Column csc = (Column)oc.LinkSource;
                  Column ncsc = csc;
                  // A link source inside the copied hierarchy is swapped for the same column ID in
                  // its copy. A source outside the hierarchy (index -1) stays as it was.
                  int csli = Array.IndexOf(lus.OldLayers, csc.Layer);
                  if (csli >= 0)
                    ncsc = (Column)lus.NewLayers[csli].GetColumnByID(csc.ColumnID);

                  string ff = oc.LinkFilterFormula;
                  if (ff == null)
                    c.LinkToSourceColumn(r2, ncsc, oc.AggregationMode);
                  else
                    c.LinkToSourceColumn(r2, ncsc, oc.AggregationMode, ff);
                }
              }
			}
		}

		/// <summary>
		/// Duplicates this layer as the owner layer for targetColumn, styles it, and then recurses
		/// so every owner layer below is duplicated against the matching column of the copy.
		/// </summary>
		private Layer DuplicateToNewMemberColumn_Impl(Column targetColumn, Transaction ta)
		{
			Layer newLayer = Duplicate(_project, true, null);
			// The copy is marked temporary and handed to the transaction as a created member, so
			// undo can discard it.
			newLayer._isTemporary = true;

			ta.AddCreatedMember(newLayer);

			// The original member column is re-bound to this layer through the transaction, while
			// the new target is bound without one, since it belongs to a layer created inside this
			// transaction.
			_memberColumn.SetOwnerLayer(this, ta);
			newLayer._memberColumn = targetColumn;
			newLayer._revertedMemberColumn = null;
			targetColumn.SetOwnerLayer(newLayer, null);
			foreach (Column c in newLayer._columns)
				c.UpdateColumnsBelowAndAbove_Impl();

			newLayer.Name = FindOwnerLayerName();

			Color oc = FindOwnerColor();
			
			ILayerRenderer r = newLayer.DefaultRenderer;
			// Owner layers are drawn opaque with the default brush and an outline in the owner
			// color, using parameter index -3 as the other renderer settings here do.
			r.SetParameter("TRANSPARENT", false);
			r.SetParameter("BRUSH", -3, BrushDescription.CreateDefault());
			PenDescription pd = PenDescription.CreateDefault();
			pd.Parts[0].Foreground = oc;
			r.SetParameter("PEN", -3, pd);

			ILayerRenderer lr = newLayer.DefaultLabelRenderer;
			// A label renderer is created only when the copy has none; it shows all labels using
			// the ID column.
			if (lr == null)
			{
				lr = _project.CreateLayerRenderer(2, newLayer);
				newLayer.DefaultLabelRenderer = lr;
				lr.SetParameter("VISIBILITY", -3, LabelVisibility.ShowAll);
				Column c = (Column)newLayer.IDColumn;
				lr.SetParameter("COLUMNS", new int[] { c.ColumnID });
			}
			FontDescription fd = FontDescription.CreateDefault();
			// Labels grow by 2 points per aggregation level, so at level 3 the default size gains
			// 6 points. The colour keeps the owner color with alpha 0xC0.
			fd.Size += (float)UnitConverter.PointToLayoutUnits(2 * AggregationLevel);
			fd.Foreground = Color.FromArgb(0xC0, oc);
			lr.SetParameter("FONT", -3, fd);

			foreach (Column c in _columns)
			{
				// Walks the original's columns but targets the copy's column with the same ID. A
				// column missing from the copy is skipped with its whole subtree.
				if (c.OwnerLayer != null)
				{
					Column nc = newLayer.GetColumnByID(c.ColumnID) as Column;
					if (nc != null)
						((Layer)c.OwnerLayer).DuplicateToNewMemberColumn_Impl(nc, ta);
				}
			}
			return newLayer;
		}

		public IColumn MemberColumn
		{
			get
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				}
				return _memberColumn;
			}
		}

		/// <summary>
		/// Returns the field without the disposal check or locking used by MemberColumn.
		/// </summary>
		internal Column RevertedMemberColumn
		{
			get { return _revertedMemberColumn; }
		}

		/// <summary>
		/// Calculates the member count for a specific owner object given by its sorted index, or for all, selected or unselected owners.
		/// </summary>
		/// <param name="ownerIndex"></param>
		/// <returns></returns>
		public int GetMemberCount(int ownerIndex)
		{
			// The argument is either a sorted owner index or a code: -3 counts members with any
			// owner, -2 members of selected owners, -4 members of unselected owners.
			if (_disposed)
			{
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			}
			Transaction t = StartAndGetTransaction(null);
			try
			{
				ReadLock(t);
				if (!_extendedDataCached)
					LoadExtendedData();
				// A layer without a member column has no members, so the count is 0.
				if (_memberColumn == null)
					return 0;

				Layer memberLayer = _memberColumn.Layer;
				int i, c;
				if (ownerIndex == -3)
				{
					c = 0;
					// Deleted or grouped member objects are never counted. A non-negative owner
					// key means the member is assigned to some owner.
					for (i = 0; i < memberLayer.PhysicalObjectCount_Impl; i++)
					{
						if (memberLayer.IsDeletedOrGrouped_Impl(i))
							continue;
						if (_memberColumn.GetOwnerKey(i) >= 0)
							c++;
					}
					return c;
				}
				else if (ownerIndex == -2 || ownerIndex == -4)
				{
					// The view's keys are put into a dictionary used as a set, so duplicate keys
					// count once and each member lookup stays constant time.
					Dictionary<int, bool> foundObj = new Dictionary<int, bool>();
					UserLayerView v = (UserLayerView)CurrentUserView;
					int[] keys = ownerIndex == -2 ? v.SelectedKeys : v.UnselectedKeys;
					foreach (int k in keys)
						foundObj[k] = true;
					c = 0;
					for (int i2 = 0; i2 < memberLayer.PhysicalObjectCount_Impl; i2++)
					{
						if (memberLayer.IsDeletedOrGrouped_Impl(i2))
							continue;
						if (foundObj.ContainsKey(_memberColumn.GetOwnerKey(i2)))
							c++;
					}
					return c;
				}
				else
				{
					// Other values are a sorted index. Any that is out of range, such as -1, maps
					// to -1 and yields 0.
					int sortedIndex = ownerIndex;
					int unsortedIndex = SortedIndexToUnsortedIndex_Impl(sortedIndex);
					if (unsortedIndex < 0)
						return 0;
					int ok = UnsortedIndexToKey_Impl(unsortedIndex);
					int mc = 0;
					for (i = 0; i < memberLayer.PhysicalObjectCount_Impl; i++)
					{
						if (memberLayer.IsDeletedOrGrouped_Impl(i))
							continue;
						if (_memberColumn.GetOwnerKey(i) == ok)
							mc++;
					}
					return mc;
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
		/// Returns null once disposed, where the other members throw, and null when the layer has
		/// no owner column.
		/// </summary>
		public ILayer OwnerLayer
		{
			get
			{
				if (_disposed)
				{
					return null;
				}
				Column oc = OwnerColumn as Column;
				if (oc == null)
					return null;
				return oc.OwnerLayer;
			}
		}

		/// <summary>
		/// Collects the owner layer of every alternative owner column, in column order.
		/// </summary>
		public IProjectMemberCollection AlternativeOwnerLayers
		{
			get
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				}
				Transaction t = StartAndGetTransaction(null);
				try
				{
					ReadLock(t);
					if (!_extendedDataCached)
						LoadExtendedData();
					var ac = new ProjectMemberCollection(_project, ProjectResourceType.Layer);
					foreach (Column col in this.AlternativeOwnerColumns)
						ac.AddElement(col.OwnerLayer);
					return ac;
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
		/// Lazy depth-first, pre-order walk: this layer first, then each owner layer's subtree in
		/// column order. It neither checks disposal nor takes a lock.
		/// </summary>
		public IEnumerable<Layer> AllLayersInHierarchy
		{
			get
			{
				yield return this;
				foreach (Column col in _columns)
				{
					if (col.OwnerLayer != null)
					{
						foreach (Layer j in ((Layer)col.OwnerLayer).AllLayersInHierarchy)
							yield return j;
					}
				}
			}
		}

		public IEnumerable<Layer> AllLayersInHierarchyIncludingDeleted
		{
			get
			{
				yield return this;
				foreach (Column col in _columns)
				{
					if (col.OwnerLayer != null)
					{
						foreach (Layer j in ((Layer)col.OwnerLayer).AllLayersInHierarchyIncludingDeleted)
							yield return j;
					}
				}
				// After the live columns, the owner subtrees of removed columns still held in
				// _removedObjects are also yielded.
				foreach (object o in _removedObjects)
				{
					if (o is Column)
					{
						Column col = (Column)o;
						if (col.OwnerLayer != null)
						{
							foreach (Layer j in ((Layer)col.OwnerLayer).AllLayersInHierarchyIncludingDeleted)
								yield return j;
						}
					}
				}
			}
		}

		/// <summary>
		/// The first column flagged as owner column is returned, or null if none is.
		/// </summary>
		public IColumn OwnerColumn
		{
			get
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				}
				Transaction t = StartAndGetTransaction(null);
				try
				{
					ReadLock(t);
					if (!_extendedDataCached)
						LoadExtendedData(false);
					foreach (Column c in _columns)
					{
						if (c.IsOwnerColumn)
							return c;
					}
					return null;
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
				if (_disposed)
				{
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				}
				if (!FeatureManager.SupportsFeature("District"))
					throw new NotSupportedException();
				Transaction t = StartAndGetTransaction("TA_ChangeOwnerColumn");
				try
				{
					WriteLock(t);
					if (!_extendedDataCached)
						LoadExtendedData();
					Column nc = (Column)value;
					Column oc = (Column)OwnerColumn;
					// Assigning the current owner column does nothing. Any other value must be one
					// of this layer's alternative owner columns.
					if ((object)nc == (object)oc)
						return;
					if (!_columns.Contains(nc))
						throw new InvalidOperationException("Err_ColumnDoesNotBelongToLayer");
					if (!nc.IsAlternativeOwnerColumn)
						throw new InvalidOperationException("Err_InvalidOwnerColumn");
					nc.AggregationMode = ColumnAggregationMode.SumPP;

					// An old owner column without an owner layer cannot serve as an alternative,
					// so it is removed, while one with an owner layer is demoted to alternative.
					if (oc.OwnerLayer == null)
					{
						// remove reverted column
						RemoveColumn_Impl(oc.ColumnID, false, t);
					}
					else
						oc.AggregationMode = ColumnAggregationMode.AlternativeOwnerColumn;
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
		/// Returns a snapshot list built under the read lock, so later column changes do not alter
		/// it.
		/// </summary>
		public IEnumerable<IColumn> AlternativeOwnerColumns
		{
			get
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				}
				Transaction t = StartAndGetTransaction(null);
				try
				{
					ReadLock(t);
					if (!_extendedDataCached)
						LoadExtendedData(false);
					List<Column> tmp = new List<Column>();
					foreach (Column c in _columns)
					{
                      if (c.IsAlternativeOwnerColumn)
							tmp.Add(c);
					}
					return tmp;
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
        /// Maps a sorted position to the unsorted object index, returning -1 for anything outside
        /// 0..LogicalObjectCount_Impl-1.
        /// </summary>
        public unsafe int SortedIndexToUnsortedIndex_Impl(int sortedIndex)
		{
			ReadLock();
		    if (sortedIndex >= LogicalObjectCount_Impl || sortedIndex < 0)
		        return -1;
			// The sort order block holds one int per object after its header. Sorted index 5 reads
			// at header size plus 20.
			return _project.ReadInt(_allocData.SortOrderOffset, sizeof(RGX_BlockHeader) + 4 * sortedIndex, _key);
		}

		/// <summary>
		/// column is a position in _columns, not a column ID, and objectIndex is a sorted index. An
		/// out-of-range objectIndex passes -1 on to the column.
		/// </summary>
		public string GetFormattedValue(int column, int objectIndex)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			}
			Transaction t = StartAndGetTransaction(null);
			try
			{
				ReadLock(t);
				if (!_extendedDataCached)
					LoadExtendedData();
				int uo = SortedIndexToUnsortedIndex_Impl(objectIndex);
				return _columns[column].GetFormattedValue(uo);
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
		/// Finds the column by ID and moves it to newPosition, wrapping the move in a memento and
		/// ColumnOrderChanged events. An unknown ID throws ArgumentException.
		/// </summary>
		public void SetColumnPosition(int columnID, int newPosition)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			}
			Transaction t = StartAndGetTransaction("TA_MoveColumn");
			try
			{
				WriteLock(t);
				if (!_extendedDataCached)
					LoadExtendedData();
				for (int i = 0; i < _columns.Count; i++)
				{
					Column c = (Column)_columns[i];
					if (c.ColumnID == columnID)
					{
						if (i == newPosition)
							return;
						t.SaveObjectMemento(this);
						EventHub.FireEvent(t, this, EventHub.EventType.ColumnOrderChanged, false);
						// newPosition counts within the list after removal: moving A from 0 to 2
						// in [A, B, C, D] gives [B, C, A, D].
						_columns.RemoveAt(i);
						_columns.Insert(newPosition, c);
						EventHub.FireEvent(t, this, EventHub.EventType.ColumnOrderChanged, true);
						return;
					}
				}
				throw new ArgumentException("Err_InvalidColumnID");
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
		/// A base layer saves every layer connected to it once, using the dictionary as a set. A
		/// member layer saves through its base layer.
		/// </summary>
		public override void Save()
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			}
			if (_memberColumn == null)
			{
				Dictionary<Layer, bool> l = new Dictionary<Layer, bool>();
				CollectConnectedLayers(l);
				foreach (Layer p in l.Keys)
					p.DoSave();
			}
			else
			{
				// Member Layers speichern sich nicht alleine
				BaseLayer.Save();
			}
		}

		public override void SaveMetadata()
		{
			bool e = _metadata.Empty;
			// The extra 8 bytes hold the column count and the -1 end marker. Each non-empty column
			// adds 4 bytes for its ID plus its state: layer state 10 and one column of 6 give 28.
			int cc = 0, dataSize = _metadata.GetStateSize() + 8;
			foreach (Column c in _columns)
			{
				MetadataDictionary md = (MetadataDictionary)c.Metadata;
				if (!md.Empty)
				{
					cc++;
					e = false;
					dataSize += 4 + md.GetStateSize();
				}
			}
			// When the layer and all its columns have empty metadata, the stored block is cleared
			// instead of written.
			if (e)
				_project.ClearMetadata(_key);
			else
			{
				using (BinaryWriter bw = _project.GetMetadataWriter(_key, dataSize))
				{
					_metadata.WriteState(bw);
					// write metadata objects for columns
					bw.Write(cc);
					foreach (Column c in _columns)
					{
						MetadataDictionary md = (MetadataDictionary)c.Metadata;
						if (!md.Empty)
						{
							bw.Write(c.ColumnID);
							md.WriteState(bw);
						}
					}
					// -1 marks end of list
					bw.Write(-1);
				}
			}
		}

		/// <summary>
		/// Reads what SaveMetadata wrote (WriteMetadata's -1 reads as no columns). Columns not
		/// loaded yet are skipped; LoadExtendedData reads the block again after the columns.
		/// </summary>
		public override void ReadMetadata(BinaryReader br, bool forceReadAll)
		{
			try
			{
				_metadata.ReadState(br);
				// Reading stops at the first ID with no loaded column, since that entry's state
				// length is unknown. Any exception leaves what was read and is swallowed.
				for (int cc = br.ReadInt32(); cc > 0; cc--)
				{
					int id = br.ReadInt32();
					Column c = _columns.Find(x => x.ColumnID == id);
					if (c == null)
						break;
					((MetadataDictionary)c.Metadata).ReadState(br);
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Builds the layer's XML description. saveBlocks, useTiles and withOwners choose which
		/// counts, blocks, columns and renderer settings are written.
		/// </summary>
		private System.Xml.XmlDocument CreateXml(bool saveBlocks, MapLayer mapLayer, object indivExportHints, object labelExportHints, RGX_LayerAllocationData allocData, int segmentPointCount, bool useTiles, bool withOwners)
		{
			XmlDocument doc = new XmlDocument();
			XmlElement xe = doc.CreateElement("layer");
			doc.AppendChild(xe);

			xe.SetAttribute("type", _layerType.ToString());
			// Physical count is written when saving blocks or for Object layers; otherwise the
			// logical count is written in its place.
			if (saveBlocks || _layerType == LayerType.Object)
				xe.SetAttribute("physicalCount", XmlTools.Format(_physicalObjectCount));
			else
				xe.SetAttribute("physicalCount", XmlTools.Format(_logicalObjectCount));
			xe.SetAttribute("logicalCount", XmlTools.Format(_logicalObjectCount));
			xe.SetAttribute("defaultProjection", XmlTools.ConvertProjectionCode(_defaultProjection.ProjectionCode));
			xe.SetAttribute("segmented", XmlTools.Format(_segmented));
			xe.SetAttribute("pensFixed", XmlTools.Format(PensAreLayoutFixed));
			xe.SetAttribute("symbolsFixed", XmlTools.Format(SymbolsAreLayoutFixed));
			xe.SetAttribute("fontsFixed", XmlTools.Format(FontsAreLayoutFixed));
			xe.SetAttribute("useTiles", XmlTools.Format(useTiles));
			if (_segmented && _memberColumn == null)
				xe.SetAttribute("segmentPointCount", XmlTools.Format(segmentPointCount));
			
			// Geo data, index and pointer blocks are written only for layers that are not Object
			// layers.
			if (Type != LayerType.Object)
			{
				xe.AppendChild(XmlTools.CreateDataBlockElement(doc, "geoData", allocData.GeoDataOffset));
				xe.AppendChild(XmlTools.CreateDataBlockElement(doc, "geoIndex", allocData.GeoIndexOffset));
				xe.AppendChild(XmlTools.CreateDataBlockElement(doc, "geoPointers", allocData.GeoPointerListOffset));
			}
			xe.AppendChild(XmlTools.CreateDataBlockElement(doc, "segmentData", allocData.SegmentDataOffset));
			xe.AppendChild(XmlTools.CreateDataBlockElement(doc, "objectKeys", allocData.ObjectKeyOffset));
			xe.AppendChild(XmlTools.CreateDataBlockElement(doc, "objectKeyIndex", allocData.ObjectKeyIndexOffset));
			xe.AppendChild(XmlTools.CreateDataBlockElement(doc, "sortIndex", allocData.SortIndexOffset));
			xe.AppendChild(XmlTools.CreateDataBlockElement(doc, "sortOrder", allocData.SortOrderOffset));
			xe.AppendChild(XmlTools.CreateDataBlockElement(doc, "mapAnchors", allocData.MapAnchorsOffset));
			xe.AppendChild(XmlTools.CreateDataBlockElement(doc, "distanceMatrix", allocData.DistanceMatrixOffset));
			xe.AppendChild(XmlTools.CreateDataBlockElement(doc, "hiddenObjects", allocData.HiddenObjectsOffset));
          // Aggregation cell blocks are written only for point layers with segment data;
          // every other case writes -1 so readers see them as absent.
          if (Type == GeoMarketing.Shared.LayerType.Connection && allocData.SegmentDataOffset >= 0)
            {
              xe.AppendChild(XmlTools.CreateDataBlockElement(doc, "aggregationCells", _aggregationCellOffset));
              xe.AppendChild(XmlTools.CreateDataBlockElement(doc, "aggregationCellRefs", _aggregationCellRefOffset));
            }
            else
            {
              xe.AppendChild(XmlTools.CreateDataBlockElement(doc, "aggregationCells", -1L));
              xe.AppendChild(XmlTools.CreateDataBlockElement(doc, "aggregationCellRefs", -1L));
            }
			xe.AppendChild(XmlTools.CreateBBoxElement(doc, "bbox", _boundingBox));
			xe.AppendChild(XmlTools.CreateRectangleElement(doc, "rectangle", _projectedBoundingBox));
			xe.AppendChild(XmlTools.CreateScaleBoundsElement(doc, "scaleBounds", _defaultScaleBounds));
			foreach (Column c in _columns)
			{
              // Alternative owner columns are left out unless withOwners is set.
              if (!c.IsAlternativeOwnerColumn || withOwners)
					xe.AppendChild(c.CreateXml(doc, saveBlocks));
			}
			XmlElement qe = doc.CreateElement("quickinfo");
			xe.AppendChild(qe);
			foreach (QuickinfoLine ql in _defaultQuickinfo)
			{
				XmlElement qle = doc.CreateElement("quickinfoLine");
				qe.AppendChild(qle);
				qle.SetAttribute("columnId", XmlTools.Format(ql.ColumnID));
				qle.SetAttribute("prefix", ql.Prefix);
				qle.SetAttribute("suffix", ql.Suffix);
			}

			if (Type == LayerType.Object)
			{
				// Object layers export their layout elements, using the map layer's active
				// renderer when a map layer is given.
				ObjectRenderer lr = null;
				if (mapLayer != null)
					lr = (ObjectRenderer)mapLayer.ActiveRenderer;
				XmlElement elem = doc.CreateElement("elements");
				xe.AppendChild(elem);
				foreach (LayoutElement le in _elements)
				{
					elem.AppendChild(le.CreateXml(doc, saveBlocks, lr, LayoutExportCoverage.Complete, new Dictionary<IBackendRenderer, object>()));
				}
			}
			else
			{
				XmlElement rd = doc.CreateElement("defaultRenderer");
				xe.AppendChild(rd);
				// A map layer's individual renderer takes precedence and is exported without
				// blocks. Only the layer's own renderer honours saveBlocks, and then gets
				// WriteBackInternalOffset set to 1.
				if (mapLayer != null && mapLayer.GetIndividualRenderer() != null)
				{
					rd.AppendChild(mapLayer.GetIndividualRenderer().CreateXml(doc, false, indivExportHints));
				}
				else if (_defaultRenderer != null)
				{
					rd.AppendChild(_defaultRenderer.CreateXml(doc, saveBlocks, indivExportHints));
					if (saveBlocks)
						_defaultRenderer.WriteBackInternalOffset = 1;
				}
				rd = doc.CreateElement("defaultLabelRenderer");
				xe.AppendChild(rd);
				// Label renderers follow the same precedence: the map layer's one first, else the
				// layer's own with saveBlocks honoured.
				if (mapLayer != null && mapLayer.LabelRenderer != null)
				{
					rd.AppendChild(((IBackendRenderer)mapLayer.LabelRenderer).CreateXml(doc, false, labelExportHints));
				}
				else if (_labelRenderer != null)
				{
					rd.AppendChild(_labelRenderer.CreateXml(doc, saveBlocks, labelExportHints));
					if (saveBlocks)
						_labelRenderer.WriteBackInternalOffset = 1;
				}
			}
			return doc;
		}
	}
}
