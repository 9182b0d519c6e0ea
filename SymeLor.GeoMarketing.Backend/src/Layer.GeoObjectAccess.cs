/*
 * Gives transactional access to a layer's stored geodata: the segmentation switch, the default
 * renderer, key and index conversion, bounding boxes, the ID column, rebuilding geo objects from
 * storage, and the per-object aggregation lock flag. Most public members follow one pattern: check
 * for disposal, start a transaction, take a read or write lock, lazily load extended data, roll
 * back and rethrow on an exception, and commit in the finally block, so early returns also commit.
 * The `_Impl` members work on unsorted indices and leave transactions to their callers. Objects
 * are located through a pointer list of 8-byte offsets behind a block header, and each points to
 * an `RGX_GeoObjectHeader` followed by points or parts.
 */
namespace SymeLor.GeoMarketing.Backend
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.IO;
	using System.Reflection;
	using SymeLor.GeoMarketing.Backend.Renderers;
	using SymeLor.GeoMarketing.Interfaces;
	using SymeLor.GeoMarketing.LowLevelBackend;
	using SymeLor.GeoMarketing.Shared;

	/// <summary>
	/// A <see cref="Layer"/> containing objects.
	/// </summary>
	/// <seealso cref="BaseLayer"/>
	public partial class Layer : ProjectMember, ILayer
	{
		#region Properties

		/// <inheritdoc/>
		public bool Segmented
		{
			// Reads the cached flag under a read lock, loading extended data first if it has not
			// been cached yet.
			get
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				}

				Transaction ta = StartAndGetTransaction(null);

				try
				{
					ReadLock(ta);

					if (!_extendedDataCached)
						LoadExtendedData();

					return _segmented;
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

				// Switching segmentation runs in one named transaction, so the changes to every
				// layer in the hierarchy roll back together on failure.
				Transaction ta = StartAndGetTransaction("TA_ChangeSegmentation");

				try
				{
					WriteLock(ta);

					if (!_extendedDataCached)
						LoadExtendedData();

					// Setting the current value is a no-op, and the finally block still commits
					// the empty transaction.
					if (value == _segmented)
						return;

					if (_layerType != LayerType.Polygon)
					{
						throw new InvalidOperationException("Err_CanOnlySegmentatePolygons");
					}

					// With a member column set, the request is forwarded to the base layer, whose
					// own setter then walks the whole hierarchy.
					if (_memberColumn != null)
					{
						BaseLayer.Segmented = value;
						return;
					}

					if (value)
					{
						/* switch ON segmentation */
						using (Segmentator seg = new Segmentator(BaseLayer))
						{
							// The Segmentator over the base layer and the reference tree are
							// shared by every layer in the loop, so segments found for one layer
							// can be reused by the next.
							using (CachedBTree<int, RGX_SegmentReference> refData =
								new CachedBTree<int, RGX_SegmentReference>(Backend.CacheManager,
								false))
							{
								// Each layer is handled the same way: a "before" event,
								// segmentation of its stored objects, an undo memento, the flag
								// update, then an "after" event.
								foreach (Layer l in BaseLayer.AllLayersInHierarchy)
								{
									EventHub.FireEvent(ta, l, EventHub.EventType.SegmentationChanged,
										false);

									// Layers without physical objects only get their flag changed.
									// Layers with no member layer are cut into segments, and the
									// others go through SegmentateOwner.
									if (l.PhysicalObjectCount_Impl > 0)
									{
										if (l.MemberLayer == null)
										{
											l.Segmentate(seg, ta, refData);
										}
										else
										{
											l.SegmentateOwner(ta);
										}
									}

									// The memento must be saved before the flag changes, so that a
									// rollback restores the old value.
									ta.SaveObjectMemento(l);
									l._segmented = true;

									EventHub.FireEvent(ta, l, EventHub.EventType.SegmentationChanged, true);
								}
							}
						}
					}
					else
					{
						/* switch OFF segmentation */
						List<ILayer> layers = new List<ILayer>(BaseLayer.AllLayersInHierarchy);
						// Switching off walks the hierarchy in the reverse of the order used when
						// switching on.
						layers.Reverse();

						foreach (Layer l in layers)
						{
							EventHub.FireEvent(ta, l, EventHub.EventType.SegmentationChanged, false);

							if (l.PhysicalObjectCount_Impl > 0)
							{
								l.Unsegmentate(ta);
							}

							ta.SaveObjectMemento(l);
							// The segment point count is reset together with the flag, because no
							// segments remain after unsegmentation.
							l._segmentPointCount = 0;
							l._segmented = false;

							EventHub.FireEvent(ta, l, EventHub.EventType.SegmentationChanged, true);
						}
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
		}

		/// <summary>
		/// Gets/sets the default renderer.
		/// </summary>
		/// <value>A <see cref="IndividualRenderer"/> object.</value>
		/// <seealso cref="ILayer.DefaultRenderer"/>
		/// <seealso cref="GetElement"/>
		public ILayerRenderer DefaultRenderer
		{
			get
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				}

				Transaction ta = StartAndGetTransaction(null);

				try
				{
					ReadLock(ta);

					if (!_extendedDataCached)
						LoadExtendedData();

					return _defaultRenderer;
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

			// The checks run before any transaction is started, so invalid input never opens a
			// transaction. A null value fails the IndividualRenderer type test and throws.
			set
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				}

				#region Checks

				if (_layerType == LayerType.Object)
				{
					throw new InvalidOperationException("Err_NoDefaultRendererOnObjectLayer");
				}

				if (!(value is Renderers.IndividualRenderer))
				{
					throw new InvalidOperationException("Err_IndividualRendererNeeded");
				}

				#endregion

				Transaction ta = StartAndGetTransaction("TA_Layer_SetDefaultRenderer");

				try
				{
					WriteLock(ta);

					if (!_extendedDataCached)
						LoadExtendedData();

					// Assigning the renderer that is already in place returns without saving a
					// memento or firing events.
					if (value == _defaultRenderer)
						return;

					ta.SaveObjectMemento(this);

					EventHub.FireEvent(ta, this, EventHub.EventType.RenderersChanged, false);

					// A renderer already owned by this layer is stored as it is. A renderer from
					// another owner is copied and bound to this layer with CreateCopy, so the two
					// layers never share one renderer object.
					if (value.Owner == this)
					{
						_defaultRenderer = (IBackendRenderer)value;
					}
					else
					{
						_defaultRenderer = (value as Renderers.IndividualRenderer).CreateCopy(this);
					}

					EventHub.FireEvent(ta, this, EventHub.EventType.RenderersChanged, true);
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

		#region Index <-> key conversions

		/// <summary>
		/// Converts an unsorted index to a sorted index by reading the int at that position in the
		/// sort index table. For example, unsortedIndex 3 reads the 4-byte value at offset
		/// sizeof(RGX_BlockHeader) + 12. Out-of-range input, including the -1 produced by a failed
		/// key lookup, returns -1.
		/// </summary>
		public unsafe int UnsortedIndexToSortedIndex_Impl(int unsortedIndex)
		{
			ReadLock();
			if (unsortedIndex < 0 || unsortedIndex >= PhysicalObjectCount_Impl)
				return unchecked((int)-1);

			/* the sort index of the sorting index is just the input value, so!! */
			return _project.ReadInt(_allocData.SortIndexOffset,
				sizeof(RGX_BlockHeader) + 4L * (long)unsortedIndex, _key);
		}

		/// <summary>
		/// Binary search for a key. Each row of the key index table holds an unsorted index, and
		/// the key table gives that object's key, so row order must keep the keys ascending.
		/// Returns the unsorted index of a match, or -1.
		/// </summary>
		public unsafe int GetUnsortedObjectIndex(int key)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			}

			Transaction ta = StartAndGetTransaction(null);

			try
			{
				ReadLock(ta);

				/* the keys are increasingly sorted via the key index */
				/* for each key index, compute the key, compare with the key */

				int a = 0;
				int b = PhysicalObjectCount_Impl;
				while (a < b)
				{
					// With 5 objects the first probe is row 2. If that row's key is smaller than
					// the target, the range narrows to rows 3 to 4, otherwise to rows 0 to 1.
					int middle = (a + b) / 2;
					int keyIndex = _project.ReadInt(_allocData.ObjectKeyIndexOffset,
						sizeof(RGX_BlockHeader) + 4L * (long)middle, _key);
					int midKey = _project.ReadInt(_allocData.ObjectKeyOffset,
						sizeof(RGX_BlockHeader) + 4L * (long)keyIndex, _key);

					if (midKey == key)
						return keyIndex;

					if (midKey < key)
					{
						a = middle + 1;
					}
					else
					{
						b = middle;
					}
				}

				return unchecked((int)-1);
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
		/// Linear scan over the key table of every physical object. Returns -1 for an empty layer.
		/// </summary>
		public unsafe int GetMaximumKey_Impl()
		{
			int result = -1;
			for (int i = 0; i < PhysicalObjectCount_Impl; ++i)
			{
				int key = _project.ReadInt(_allocData.ObjectKeyOffset,
					sizeof(RGX_BlockHeader) + 4L * (long)i, _key);
				result = Math.Max(key, result);
			}

			return result;
		}

		/// <summary>
		/// Same binary search as GetUnsortedObjectIndex, but returns the row in the key index table
		/// instead of the unsorted index stored in it.
		/// </summary>
		private unsafe int KeyIndexRow(int key)
		{
			int a = 0;
			int b = PhysicalObjectCount_Impl;
			while (a < b)
			{
				int middle = (a + b) / 2;
				int keyIndex = _project.ReadInt(_allocData.ObjectKeyIndexOffset,
					sizeof(RGX_BlockHeader) + 4L * (long)middle, _key);
				int midKey = _project.ReadInt(_allocData.ObjectKeyOffset,
					sizeof(RGX_BlockHeader) + 4L * (long)keyIndex, _key);

				if (midKey == key)
					return middle;

				if (midKey < key)
				{
					a = middle + 1;
				}
				else
				{
					b = middle;
				}
			}

			return unchecked((int)-1);
		}

		/// <summary>
		/// A missing key yields -1 from GetUnsortedObjectIndex, which
		/// UnsortedIndexToSortedIndex_Impl passes on as -1.
		/// </summary>
		public int GetSortedObjectIndex(int key)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			}

			Transaction ta = StartAndGetTransaction(null);

			try
			{
				ReadLock(ta);

				int unsortedIndex = GetUnsortedObjectIndex(key);

				return UnsortedIndexToSortedIndex_Impl(unsortedIndex);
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

		#region *sorted* Access members for geodata

		public LayerType Type
		{
			get
			{
				return _layerType;
			}
		}

		public BoundingBox BoundingBox
		{
			get
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				}

				Transaction ta = StartAndGetTransaction(null);

				try
				{
					ReadLock(ta);

					if (!_extendedDataCached)
						LoadExtendedData();

					return _boundingBox;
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

		public RectF ProjectedBoundingBox
		{
			get
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				}

				Transaction ta = StartAndGetTransaction(null);

				try
				{
					ReadLock(ta);

					// An empty layer reports a rectangle built from infinities instead of the
					// stored box.
					if (LogicalObjectCount_Impl == 0)
						return new RectF(float.PositiveInfinity, float.NegativeInfinity,
							float.NegativeInfinity, float.PositiveInfinity);

					return _projectedBoundingBox;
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
		/// Stores both boxes exactly as given under a write lock, with no transaction or memento,
		/// and does not check that the geographic box matches the projected one.
		/// </summary>
		public void SetBoundingBox(BoundingBox geoBBox, RectF projectedBBox)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			}

			WriteLock();

			_boundingBox = geoBBox;
			_projectedBoundingBox = projectedBBox;
		}

		/// <summary>
		/// Grows the projected box to cover the given rectangle, then derives the geographic box by
		/// unprojecting the result, so the geographic box always follows the projected one.
		/// </summary>
		private void ObjLayer_ExtendBoundingBox(RectF mapRectangle)
		{
			RectF val = _projectedBoundingBox;

			val = val.CombineL(mapRectangle);

			/* store new values */
			_projectedBoundingBox = val;
			_boundingBox = DefaultProjection.Unproject(val);
		}

		/// <inheritdoc/>
		public IColumn IDColumn
		{
			get
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				}

				Transaction ta = StartAndGetTransaction(null);

				try
				{
					ReadLock(ta);

					if (!_extendedDataCached)
						LoadExtendedData();

					// Returns the first column flagged as the ID column, or null if no column has
					// the flag.
					foreach (Column col in _columns)
					{
						if (col.IsIDColumn)
						{
							return col;
						}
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

				Transaction ta = StartAndGetTransaction("TA_ChangeIDColumn");

				try
				{
					WriteLock(ta);

					if (!_extendedDataCached)
						LoadExtendedData();

					// The cast assumes that every IColumn given to this layer is a backend Column.
					Column aCol = (Column)(object)value;

					#region Checks

					if (aCol.Layer != this)
					{
						throw new ArgumentException("Err_ColumnDoesNotBelongToLayer");
					}

					// A column that is already the ID column is accepted without changes. This
					// test runs after the ownership check, so a column from another layer still
					// throws.
					if (value.IsIDColumn)
					{
						return;
					}

					if (value.Type != ColumnType.String)
					{
						throw new ArgumentException("Err_IDColumnMustBeStringColumn");
					}

					if (value.IsOwnerColumn || value.IsAlternativeOwnerColumn)
					{
						throw new ArgumentException("Err_IDColumnIsOwnerColumn");
					}

					// Values are checked for duplicates only when a member layer is set.
					if (MemberLayer != null && !value.ValuesOkayForID())
					{
						throw new ArgumentException("Err_IDColumnHasDuplicates");
					}

					#endregion

					EventHub.FireEvent(ta, this, EventHub.EventType.IdColumnChanged, false);

					// Every column that currently carries the ID flag is cleared with a memento
					// before the new one is set, so at most one ID column remains and undo
					// restores the old one.
					foreach (Column col in _columns)
					{
						if (col.IsIDColumn)
						{
							ta.SaveObjectMemento(col);
							col.SetIDColumn(false);
						}
					}

					ta.SaveObjectMemento(aCol);
					aCol.SetIDColumn(true);

					EventHub.FireEvent(ta, this, EventHub.EventType.IdColumnChanged, true);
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

		public IImportAdapter CreateImportAdapter()
		{
			return new ImportAdapter(this);
		}

		/// <inheritdoc/>
		public IGeoObject GetGeoObject(int objectIndex)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			}

			Transaction ta = StartAndGetTransaction(null);

			try
			{
				ReadLock(ta);

				// The caller's sorted index is mapped to the unsorted storage position before the
				// object is read.
				int unsortedIndex = SortedIndexToUnsortedIndex_Impl(objectIndex);

				return GetGeoObject_Unsorted_Impl(unsortedIndex);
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

		/// <inheritdoc/>
		public ILayoutElement GetElement(int objectIndex)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			}

			Transaction ta = StartAndGetTransaction(null);

			try
			{
				ReadLock(ta);

				// Indexes the element list directly with objectIndex, without any
				// sorted-to-unsorted conversion.
				return _elements[objectIndex];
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
		/// Searches the top-level elements in order and descends into group elements, so it also
		/// finds an element nested inside a group. Returns null if nothing matches.
		/// </summary>
		internal LayoutElement GetElement_Unsorted_Impl(int unsortedIndex)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			}

			ReadLock();

			foreach (LayoutElement le in _elements)
			{
				if (le.UnsortedIndex == unsortedIndex)
				{
					return le;
				}

				if (le is GroupElement)
				{
					LayoutElement lele = (le as GroupElement).FindElement_UnsortedIndex(unsortedIndex);

					if (lele != null)
						return lele;
				}
			}

			return null;
		}

		/// <summary>
		/// Only the top-level element list is searched, not the children of groups.
		/// </summary>
		internal bool ContainsElement(LayoutElement element)
		{
			if (_elements == null)
				return false;

			return _elements.IndexOf(element) >= 0;
		}

		/// <summary>
		/// Rebuilds an object from storage. Segmented layers produce a SegmentedGeoObject over the
		/// base layer, and the others an UnboundGeoObject with point arrays. Reading Segmented
		/// opens its own short transaction.
		/// </summary>
		public unsafe IGeoObject GetGeoObject_Unsorted_Impl(int unsortedIndex)
		{
			if (Segmented)
			{
				// Deleted or grouped objects come back as empty objects with a Point.Empty
				// centroid instead of failing.
				if (this.IsDeletedOrGrouped_Impl(unsortedIndex))
				{
					return new SegmentedGeoObject(BaseLayer,
						new SGO_SegmentDescription[0][], Point.Empty);
				}

				return new SegmentedGeoObject(BaseLayer,
					GetSegmentedObjectCoords(unsortedIndex),
					GetGeoObjectCentroid_Unsorted_Impl(unsortedIndex));
			}

			if (this.IsDeletedOrGrouped_Impl(unsortedIndex))
			{
				return new UnboundGeoObject(new Point[0][], Point.Empty);
			}

			// Point-layer objects store ChildCount points right after the header and become a
			// single part. The stream position comes from the object's 8-byte entry in the pointer
			// list.
			if (_layerType == LayerType.Point)
			{
				using (BinaryReader valRead = new BinaryReader(
						new CacheBlockStream(_project, _allocData.GeoDataOffset, _key, true, null)
						{ Position = _project.ReadLong(_allocData.GeoPointerListOffset,
						sizeof(RGX_BlockHeader) +
						8L * (long)unsortedIndex, _key) }))
				{
					RGX_GeoObjectHeader header = RGX_GeoObjectHeader.ReadFrom(valRead);

					Point[][] coords_ = new Point[1][];
					coords_[0] = new Point[header.ChildCount];
					// Each point is stored as two Int32 values, X then Y.
					for (int i_ = 0; i_ < coords_[0].Length; ++i_)
					{
						coords_[0][i_].X = valRead.ReadInt32();
						coords_[0][i_].Y = valRead.ReadInt32();
					}

					return new UnboundGeoObject(coords_, header.Centroid);
				}
			}
			else
			{
				/* polygon reconstruction (non-segmented) */
				using (BinaryReader valRead = new BinaryReader(
						new CacheBlockStream(_project, _allocData.GeoDataOffset, _key, true, null)
						{
							Position = _project.ReadLong(_allocData.GeoPointerListOffset,
						sizeof(RGX_BlockHeader) +
						8L * (long)unsortedIndex, _key)
						}))
				{
					// Polygon objects store ChildCount parts, and each part header gives the
					// number of points that follow it.
					RGX_GeoObjectHeader header = RGX_GeoObjectHeader.ReadFrom(valRead);

					Point[][] coords_ = new Point[header.ChildCount][];
					for (int i_ = 0; i_ < coords_.Length; ++i_)
					{
						RGX_ObjectPartHeader partHeader = RGX_ObjectPartHeader.ReadFrom(valRead);
						coords_[i_] = new Point[partHeader.ChildCount];
						for (int j_ = 0; j_ < coords_[i_].Length; ++j_)
						{
							coords_[i_][j_].X = valRead.ReadInt32();
							coords_[i_][j_].Y = valRead.ReadInt32();
						}
					}

					return new UnboundGeoObject(coords_, header.Centroid);
				}
			}
		}

		/// <inheritdoc/>
		public BoundingBox GetGeoObjectBox(int objectIndex)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			}

			Transaction ta = StartAndGetTransaction(null);

			try
			{
				ReadLock(ta);

				int unsortedIndex = SortedIndexToUnsortedIndex_Impl(objectIndex);

				return GetGeoObjectBox_Unsorted_Impl(unsortedIndex);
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
		/// Reads only the fixed-size object header to get the bounding box, without touching the
		/// coordinates. The stored pointer is relative, so the block header size is added to it.
		/// </summary>
		public unsafe BoundingBox GetGeoObjectBox_Unsorted_Impl(int unsortedIndex)
		{
			long blockOffset = sizeof(RGX_BlockHeader) + _project.ReadLong(_allocData.GeoPointerListOffset,
				sizeof(RGX_BlockHeader) + 8L * (long)unsortedIndex, _key);

			RGX_GeoObjectHeader header;

			_project.ReadTo(_allocData.GeoDataOffset, blockOffset, &header,
				sizeof(RGX_GeoObjectHeader), _key);

			return header.BoundingBox.ToBoundingBox();
		}

		/// <summary>
		/// Returns the object's byte offset inside the geodata block: the stored pointer plus the
		/// block header size.
		/// </summary>
		public unsafe long GetGeoObjectOffset_Unsorted_Impl(int unsortedIndex)
		{
			long blockOffset = sizeof(RGX_BlockHeader) + _project.ReadLong(_allocData.GeoPointerListOffset,
				sizeof(RGX_BlockHeader) + 8L * (long)unsortedIndex, _key);

			return blockOffset;
		}

		/// <summary>
		/// The object's stored size comes from its header, without reading any coordinates.
		/// </summary>
		public unsafe int GetGeoObjectSize_Unsorted_Impl(int unsortedIndex)
		{
			long blockOffset = sizeof(RGX_BlockHeader) + _project.ReadLong(_allocData.GeoPointerListOffset,
				sizeof(RGX_BlockHeader) + 8L * (long)unsortedIndex, _key);

			RGX_GeoObjectHeader header;

			_project.ReadTo(_allocData.GeoDataOffset, blockOffset, &header,
				sizeof(RGX_GeoObjectHeader), _key);

			return header.ObjectSize;
		}

		public unsafe bool IsObjectAggregationLocked_Unsorted_Impl(int unsortedIndex)
		{
			// Object layers return false without reading storage.
			if (_layerType == LayerType.Object)
			{
				/* there is no DistrictLocked Flag on object layers */
				return false;
			}

			long blockOffset = sizeof(RGX_BlockHeader) + _project.ReadLong(_allocData.GeoPointerListOffset,
				sizeof(RGX_BlockHeader) + 8L * (long)unsortedIndex, _key);

			RGX_GeoObjectHeader header;

			_project.ReadTo(_allocData.GeoDataOffset, blockOffset, &header,
				sizeof(RGX_GeoObjectHeader), _key);

			// Any nonzero stored flag counts as locked.
			return header.AggregationLocked != 0;
		}

		public bool IsObjectAggregationLocked(int sortedIndex)
		{
			Transaction ta = StartAndGetTransaction(null);

			try
			{
				ReadLock(ta);

				// A sorted index that converts to a negative unsorted index is rejected with an
				// ArgumentException.
				int unsortedIndex = SortedIndexToUnsortedIndex_Impl(sortedIndex);

				if (unsortedIndex < 0)
					throw new ArgumentException("Err_InvalidObjectIndex");

				return IsObjectAggregationLocked_Unsorted_Impl(unsortedIndex);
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
		/// Scans all physical objects in storage order and skips deleted or grouped ones. The
		/// locked ones are converted to sorted indices, which are then sorted ascending because
		/// storage order differs from sorted order.
		/// </summary>
		public int[] GetAggregationLockedIndices()
		{
			Transaction ta = StartAndGetTransaction(null);

			try
			{
				ReadLock(ta);

				List<int> sortedIndices = new List<int>();

				for (int i = 0; i < PhysicalObjectCount_Impl; ++i)
				{
					if (!this.IsDeletedOrGrouped_Impl(i) &&
						this.IsObjectAggregationLocked_Unsorted_Impl(i))
					{
						sortedIndices.Add(UnsortedIndexToSortedIndex_Impl(i));
					}
				}

				sortedIndices.Sort();

				return sortedIndices.ToArray();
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
		/// Object layers are a no-op here, so locks are never recorded for them.
		/// </summary>
		public unsafe void SetObjectAggregationLocked_Unsorted_Impl(int unsortedIndex, bool newValue, Transaction ta)
		{
			if (_layerType == LayerType.Object)
			{
				/* DistrictLocked is not stored for object layers. */
				return;
			}

			// The event range carries the object's unsorted index, sorted index and key, so
			// listeners can identify it in any of those terms.
			EventHub.ObjectRange range =
				new EventHub.ObjectRange(unsortedIndex, UnsortedIndexToSortedIndex_Impl(unsortedIndex),
					UnsortedIndexToKey_Impl(unsortedIndex));

			EventHub.FireEvent(ta, this, EventHub.EventType.DistrictLocksChanged, false, range);

			long blockOffset = sizeof(RGX_BlockHeader) + _project.ReadLong(_allocData.GeoPointerListOffset,
				sizeof(RGX_BlockHeader) + 8L * (long)unsortedIndex, _key);

			RGX_GeoObjectHeader header;

			_project.ReadTo(_allocData.GeoDataOffset, blockOffset, &header,
				sizeof(RGX_GeoObjectHeader), _key);

			// If the flag already has the requested value, the method returns without writing undo
			// data or firing the closing event.
			if ((header.AggregationLocked != 0) == newValue)
			{
				return;
			}

			// The raw header bytes are saved for undo before being overwritten, so a rollback
			// restores the previous flag.
			ta.SaveRawUndoData(this, 0, _allocData.GeoDataOffset, blockOffset,
				sizeof(RGX_GeoObjectHeader));

			if (newValue)
				header.AggregationLocked = 1;
			else
				header.AggregationLocked = 0;

			_project.WriteFrom(_allocData.GeoDataOffset, blockOffset, &header,
				sizeof(RGX_GeoObjectHeader), _key);

			EventHub.FireEvent(ta, this, EventHub.EventType.DistrictLocksChanged, true, range);
		}

		/// <summary>
		/// Besides a real sorted index, it accepts three special values: -3 for every live object,
		/// -2 for objects selected in the current user view, and -4 for objects not selected there.
		/// The transaction name depends on whether the objects are being locked or unlocked.
		/// </summary>
		public void SetObjectAggregationLocked(int sortedIndex, bool value)
		{
			Transaction ta = StartAndGetTransaction(value ?
				"TA_DistrictLockObject" : "TA_DistrictUnlockObject");

			try
			{
				WriteLock(ta);

				if (sortedIndex == -3)
				{
					for (int unsortedIndex = 0;
						unsortedIndex < PhysicalObjectCount_Impl; ++unsortedIndex)
					{
						if (!this.IsDeletedOrGrouped_Impl(unsortedIndex))
						{
							SetObjectAggregationLocked_Unsorted_Impl(unsortedIndex, value, ta);
						}
					}
				}
				else if (sortedIndex == -2)
				{
					UserLayerView user = (UserLayerView)this.CurrentUserView;

					for (int unsortedIndex = 0;
						unsortedIndex < PhysicalObjectCount_Impl; ++unsortedIndex)
					{
						if (!this.IsDeletedOrGrouped_Impl(unsortedIndex) &&
							user.IsSelected_Unsorted(unsortedIndex))
						{
							SetObjectAggregationLocked_Unsorted_Impl(unsortedIndex, value, ta);
						}
					}
				}
				else if (sortedIndex == -4)
				{
					UserLayerView user = (UserLayerView)this.CurrentUserView;

					for (int unsortedIndex = 0;
						unsortedIndex < PhysicalObjectCount_Impl; ++unsortedIndex)
					{
						if (!this.IsDeletedOrGrouped_Impl(unsortedIndex) &&
							!user.IsSelected_Unsorted(unsortedIndex))
						{
							SetObjectAggregationLocked_Unsorted_Impl(unsortedIndex, value, ta);
						}
					}
				}
				else
				{
					// Any other index is converted, and a negative result is rejected before
					// anything is written.
					int unsortedIndex = SortedIndexToUnsortedIndex_Impl(sortedIndex);

					if (unsortedIndex < 0)
						throw new ArgumentException("Err_InvalidObjectIndex");

					SetObjectAggregationLocked_Unsorted_Impl(unsortedIndex, value, ta);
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

		#endregion

		#region *unsorted* Access members for geodata

		private unsafe long GetInternalGeoObjectOffset_Unsorted_Impl(int unsortedIndex)
		{
			return sizeof(RGX_BlockHeader) + _project.ReadLong(_allocData.GeoPointerListOffset,
				sizeof(RGX_BlockHeader) + 8L * (long)unsortedIndex, _key);
		}

		/// <summary>
		/// Grows resultSoFar by the projected coordinates of one object, reading straight from
		/// storage without building a geo object. It skips whole objects or parts whose projected
		/// box is already contained in the result.
		/// </summary>
		internal unsafe RectF AddProjectedObjectBox_Unsorted_Impl(int unsortedIndex, IProjection projection, RectF resultSoFar)
		{
			long offset = _project.ReadLong(_allocData.GeoPointerListOffset,
						sizeof(RGX_BlockHeader) + 8L * (long)unsortedIndex, _key) +
						sizeof(RGX_BlockHeader);

			RGX_GeoObjectHeader header;
			_project.ReadTo(_allocData.GeoDataOffset, offset, &header,
				sizeof(RGX_GeoObjectHeader), _key);

			/* object may be deleted or grouped */
			if (header.ObjectIndex < 0)
				return resultSoFar;

			RectF projectedBounds = projection.Project(header.BoundingBox.ToBoundingBox());

			// If the object's projected bounding box already fits in the result, its points cannot
			// enlarge it, so they are not read.
			if (resultSoFar.ContainsL(projectedBounds))
			{
				return resultSoFar;
			}

			offset += sizeof(RGX_GeoObjectHeader);

			// For point layers, ChildCount Point values follow the object header directly.
			if (_layerType == LayerType.Point)
			{
				Point p;

				for (int j = 0; j < header.ChildCount; ++j)
				{
					_project.ReadTo(_allocData.GeoDataOffset, offset, &p,
						sizeof(Point), _key);
					offset += sizeof(Point);

					resultSoFar = resultSoFar.AddL(projection.Project(p));
				}
			}
			else
			{
				// Uses the cached _segmented field directly instead of the Segmented property, so
				// no transaction or extended-data loading happens here.
				if (_segmented)
				{
					/* polygon reconstruction (segmented) */
					Point p;

					for (int i = 0; i < header.ChildCount; ++i)
					{
						RGX_ObjectPartHeader partHeader;

						_project.ReadTo(_allocData.GeoDataOffset, offset, &partHeader,
							sizeof(RGX_ObjectPartHeader), _key);

						projectedBounds =
							projection.Project(partHeader.BoundingBox.ToBoundingBox());

						if (resultSoFar.ContainsL(projectedBounds))
						{
							// Skipping a part advances by its ObjectSize, which must therefore
							// cover the part header as well as its data, because the non-skip path
							// steps over the header separately.
							offset += partHeader.ObjectSize;
							continue;
						}

						offset += sizeof(RGX_ObjectPartHeader);

						// Segmented parts hold segment references instead of points. The
						// referenced points live in the base layer's segment block and are read
						// with the base layer's key.
						Layer bezLayer = this.BaseLayer;

						for (int j = 0; j < partHeader.ChildCount; ++j)
						{
							RGX_SegmentReference reference;

							_project.ReadTo(_allocData.GeoDataOffset, offset, &reference,
								sizeof(RGX_SegmentReference), _key);
							offset += sizeof(RGX_SegmentReference);

							// A reference offset is relative to the segment block's data, so the
							// block header size is added. The reference's Length gives the number
							// of consecutive points to read.
							long refOffset = sizeof(RGX_BlockHeader) + reference.Offset;

							for (int k = 0; k < reference.Length; ++k)
							{
								_project.ReadTo(bezLayer.SegmentBlockOffset, refOffset, &p,
									sizeof(Point), bezLayer.Key);
								refOffset += sizeof(Point);

								resultSoFar = resultSoFar.AddL(projection.Project(p));
							}
						}
					}
				}
				else
				{
					/* polygon reconstruction (unsegmented) */
					Point p;

					for (int i = 0; i < header.ChildCount; ++i)
					{
						RGX_ObjectPartHeader partHeader;

						_project.ReadTo(_allocData.GeoDataOffset, offset, &partHeader,
							sizeof(RGX_ObjectPartHeader), _key);

						projectedBounds =
							projection.Project(partHeader.BoundingBox.ToBoundingBox());

						// For unsegmented polygons, the same containment shortcut applies to each
						// part, and the points follow each part header directly.
						if (resultSoFar.ContainsL(projectedBounds))
						{
							offset += partHeader.ObjectSize;
							continue;
						}

						offset += sizeof(RGX_ObjectPartHeader);

						for (int j = 0; j < partHeader.ChildCount; ++j)
						{
							_project.ReadTo(_allocData.GeoDataOffset, offset, &p,
								sizeof(Point), _key);
							offset += sizeof(Point);

							resultSoFar = resultSoFar.AddL(projection.Project(p));
						}
					}
				}
			}

			return resultSoFar;
		}

		#endregion

		#endregion
	}
}
