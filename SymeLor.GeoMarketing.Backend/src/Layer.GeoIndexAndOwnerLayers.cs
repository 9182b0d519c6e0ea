using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Drawing;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.LowLevelBackend;

namespace SymeLor.GeoMarketing.Backend
{
	/// <summary>
	/// Represents a geographical layer comprised of a set of geographical objects
	/// and information attached to these objects.
	/// </summary>
	public partial class Layer : ProjectMember, ILayer
	{
		#region *** implementation ***

		/// <summary>
		/// Derives _segmentPointCount from the segment references stored in the polygon geo data; a
		/// layer without a geo data block gets zero.
		/// </summary>
		private unsafe void CalculateSegmentPointCount_Polygon()
		{
			int curObj = 0;
			int maxPoints = 0;

			if (GeodataBlockOffset < 0L) {
				_segmentPointCount = 0;
				return;
			}

			using (CacheBlockStream geodata = new CacheBlockStream(
				_project, GeodataBlockOffset, _key, true, null
			)) {
				using (BinaryReader reader = new BinaryReader(geodata)) {
					while (curObj < LogicalObjectCount_Impl) {
						RGX_GeoObjectHeader header = RGX_GeoObjectHeader.ReadFrom(reader);
						// ObjectSize covers the header too, so the next object starts ObjectSize
						// minus the header size after the position just past the header. Deleted
						// objects are skipped this way as well.
						long nextObjPos = geodata.Position + header.ObjectSize -
							sizeof(RGX_GeoObjectHeader);

						// Deleted objects still take room in the block but don't count toward
						// LogicalObjectCount_Impl, so curObj is not advanced for them.
						if (header.ObjectIndex < 0) { // deleted object
							geodata.Position = nextObjPos;
							continue;
						}

						for (int iPart = 0; iPart < header.ChildCount; iPart++) {
							RGX_ObjectPartHeader partHeader = RGX_ObjectPartHeader.ReadFrom(reader);
							for (int iSegm = 0; iSegm < partHeader.ChildCount; iSegm++) {
								RGX_SegmentReference segmRef = RGX_SegmentReference.ReadFrom(reader);
								// Offset is in bytes and divided by 8 to give a point index, so
								// offset 80 with length 5 needs a point count of at least 15. The
								// largest such end over all segments is kept.
								maxPoints = Math.Max(
									maxPoints,
									(int) (segmRef.Offset / 8L + segmRef.Length)
								);
							}
						}

						geodata.Position = nextObjPos;
						curObj++;
					}
				}
			}

			_segmentPointCount = maxPoints;
		}

		/// <summary>
		/// Same as the polygon variant but reads the aggregation cell block, where each cell holds
		/// an Int32 segment count followed by that many segment references.
		/// </summary>
		private void CalculateSegmentPointCount_Point()
		{
			int maxPoints = 0;

			if (_aggregationCellOffset < 0L) {
				_segmentPointCount = 0;
				return;
			}

			using (CacheBlockStream cells = new CacheBlockStream(
				_project, _aggregationCellOffset, _key, true, null
			)) {
				using (BinaryReader reader = new BinaryReader(cells)) {
					for (int iCell = 0; iCell < LogicalObjectCount_Impl; iCell++) {
						int nSegm = reader.ReadInt32();
						for (int iSegm = 0; iSegm < nSegm; iSegm++) {
							RGX_SegmentReference segmRef = RGX_SegmentReference.ReadFrom(reader);
							maxPoints = Math.Max(
								maxPoints, 
								(int) (segmRef.Offset / 8L + segmRef.Length)
							);
						}
					}
				}
			}

			_segmentPointCount = maxPoints;
		}

		#endregion

		#region *** properties ***

		/// <summary>
		/// Gets the offset of the data block containing the geo data.
		/// </summary>
		public long GeodataBlockOffset {
			get {
				if (_disposed) {
					throw new ObjectDisposedException(
						MethodInfo.GetCurrentMethod().DeclaringType.FullName
					);
				}

				Transaction ta = StartAndGetTransaction(null);
				try {
					ReadLock(ta);
					if (!_extendedDataCached) { LoadExtendedData(); }

					return _allocData.GeoDataOffset;
				}
				finally {
					CommitTransaction();
				}
			}
		}

		/// <summary>
		/// Gets the size in bytes of the geo data block.
		/// </summary>
		public long GeodataBlockSize {
			get {
				if (_disposed) {
					throw new ObjectDisposedException(
						MethodInfo.GetCurrentMethod().DeclaringType.FullName
					);
				}

				Transaction ta = StartAndGetTransaction(null);
				try {
					ReadLock(ta);
					if (!_extendedDataCached) { LoadExtendedData(); }
					long curOffset = _allocData.GeoDataOffset;
					if (curOffset < 0L) { return 0L; }

					return _project.GetBlockSize(curOffset);
				}
				finally {
					CommitTransaction();
				}
			}
		}

		/// <summary>
		/// Calculates the end of the current geo-data section
		/// i.e. the position of the first byte left after the last geo-object.
		/// Thus returns zero if no geo obejcts are present in this layer.
		/// </summary>
		public unsafe long GeodataBlockEnd {
			get {
				if (_disposed) {
					throw new ObjectDisposedException(
						MethodInfo.GetCurrentMethod().DeclaringType.FullName
					);
				}

				Transaction ta = StartAndGetTransaction(null);
				try {
					ReadLock(ta);
					if (!_extendedDataCached) { LoadExtendedData(); }

					// Offsets in the pointer list are stored relative to the block header, so the
					// header size is added back; with no live object the result stays at the
					// header size.
					long curMax = sizeof(RGX_BlockHeader);
					int curMaxIndex = -1;
					for (int idx = 0; idx < PhysicalObjectCount_Impl; idx++) {
						if (IsDeletedOrGrouped_Impl(idx)) { continue; }
						long newOffset = sizeof(RGX_BlockHeader)
							+ _project.ReadLong(
								_allocData.GeoPointerListOffset,
								sizeof(RGX_BlockHeader) + 8L * idx,
								_key
							);
						// Only the object that starts last decides the end; its size is added once
						// the loop is done.
						if (newOffset < curMax) { continue; }
						curMax = newOffset;
						curMaxIndex = idx;
					}
					// If every object is deleted or grouped, no size is added.
					if (curMaxIndex >= 0) {
						curMax += GetGeoObjectSize_Unsorted_Impl(curMaxIndex);
					}
					return curMax;
				}
				finally {
					CommitTransaction();
				}
			}
		}

		private long SegmentBlockSize {
			get {
				if (_disposed) {
					throw new ObjectDisposedException(
						MethodInfo.GetCurrentMethod().DeclaringType.FullName
					);
				}

				Transaction ta = StartAndGetTransaction(null);
				try {
					ReadLock(ta);
					if (!_extendedDataCached) { LoadExtendedData(); }

					long curOffset = _allocData.SegmentDataOffset;
					if (curOffset < 0L) { return 0L; }

					return _project.GetBlockSize(curOffset);
				}
				finally {
					CommitTransaction();
				}
			}
		}

		/// <summary>
		/// Gets the offset of the data block containing the geo index.
		/// </summary>
		public long GeoIndexBlockOffset {
			get {
				if (_disposed) {
					throw new ObjectDisposedException(
						MethodInfo.GetCurrentMethod().DeclaringType.FullName
					);
				}

				Transaction ta = StartAndGetTransaction(null);
				try {
					ReadLock(ta);
					if (!_extendedDataCached) { LoadExtendedData(); }

					return _allocData.GeoIndexOffset;
				}
				finally {
					CommitTransaction();
				}
			}
		}

		/// <summary>
		/// Gets the offset of the data block containing the distance matrix.
		/// </summary>
		public long MatrixOffset {
			get {
				if (_disposed) {
					throw new ObjectDisposedException(
						MethodInfo.GetCurrentMethod().DeclaringType.FullName
					);
				}

				Transaction ta = StartAndGetTransaction(null);
				try {
					ReadLock(ta);
					if (!_extendedDataCached) { LoadExtendedData(); }

					return _allocData.DistanceMatrixOffset;
				}
				finally {
					CommitTransaction();
				}
			}
		}

		/// <summary>
		/// Allocates enough memory for the distance matrix if it is not already allocated
		/// or at lease the specified number of bytes.
		/// This method won't change the current contents of the distance matrix.
		/// </summary>
		/// <param name="size">the required size in bytes</param>
		public unsafe void MatrixAllocationHint(long size) {
			ThreadSync.Enter(this);
			try {
				long current = MatrixOffset;
				if (current < 0L) {
					_allocData.DistanceMatrixOffset = _project.AllocateBlock(
						Tools.GetIntKey(_key), size
					);
				}
				else {
					// The block size is kept as long here, so blocks of 2 GB or more compare
					// correctly.
					long curSize = _project.GetBlockSize(current);
					if (curSize >= size) { return; }
					_allocData.DistanceMatrixOffset = _project.ReallocateBlock(current, size, true);
				}

				// write back changed allocation data

				if (StoredInXml) {
					Dictionary<string, long> replacementDictionary = new Dictionary<string, long>();
					replacementDictionary["/layer/dataBlock[@type=\"distanceMatrix\"]"] =
						_allocData.DistanceMatrixOffset;

					_project.UpdateXmlOffsets(
						_dataOffset, _key, replacementDictionary
					);
				}
				else {
					fixed(RGX_LayerAllocationData* pAllocData = &_allocData) {
						_project.WriteFrom(
							_dataOffset, sizeof(RGX_BlockHeader),
							pAllocData, sizeof(RGX_LayerAllocationData), _key
						);

						_project.Save(
							_dataOffset, sizeof(RGX_BlockHeader), sizeof(RGX_LayerAllocationData), _key
						);
					}
				}
			}
			finally {
				ThreadSync.Exit(this);
			}
		}

		/// <summary>
		/// Stores the current distance matrix blob to the transaction.
		/// </summary>
		/// <param name="ta">the transaction</param>
		public unsafe void StoreMatrixForUndo(Transaction ta) {
			long matrixOffset = MatrixOffset;
			long matrixSize = _project.GetBlockSize(matrixOffset);
			// Only the payload after the block header is saved for undo.
			ta.SaveRawUndoData(
				this, 9, matrixOffset, sizeof(RGX_BlockHeader), matrixSize -
				sizeof(RGX_BlockHeader)
			);
		}

		/// <summary>
		/// Creates the geo index i.e. sorts the spatial objects such that they lie within the
		/// corresponding segment boundaries in the end.
		/// </summary>
		/// <param name="sortedObjectList">the array sorted arrary of the geo-objects to store</param>
		/// <param name="totalGeoLength">the overall size of all the geo-objects</param>
		/// <param name="objCount">the total number of geo-objects</param>
		public unsafe void CreateGeoIndex(
			IList<ImportObjectDescription> sortedObjectList, long totalGeoLength, int objCount
		)
		{
			_useTiles = true;
			// Tiles are used from now on; allocation is sized up front for objCount objects and
			// totalGeoLength bytes of geo data.
			AllocationHint(objCount, 0, totalGeoLength, 0L); // best alloc guess
			List<RGX_TileDescription> tiles = CreateTiles(
				sortedObjectList, 0, objCount, 0L, totalGeoLength, 0U, 0
			);

			// Tile map layout is the block header, an int tile count, then the tile records,
			// matching what is written below.
			long requiredTileMapSize = (long) tiles.Count * sizeof(RGX_TileDescription)
							+ sizeof(int) + sizeof(RGX_BlockHeader);

			if (_allocData.GeoIndexOffset < 0L || requiredTileMapSize > _project.GetBlockSize(
				_allocData.GeoIndexOffset
			)) {
				long newBlockOffset = _allocData.GeoIndexOffset;
				if (newBlockOffset >= 0L) {
					newBlockOffset = _project.ReallocateBlock(
						_allocData.GeoIndexOffset, requiredTileMapSize, true
					);
				}
				else {
					newBlockOffset = _project.AllocateBlock(
						Tools.GetIntKey(_key), requiredTileMapSize
					);
				}
				// Allocation data is written back only when the block has moved or was just
				// created.
				if (newBlockOffset != _allocData.GeoIndexOffset) {
					_allocData.GeoIndexOffset = newBlockOffset;
					if (StoredInXml) {
						Dictionary<string, long> replacementDictionary = new Dictionary<string, long>();
						replacementDictionary["/layer/dataBlock[@type=\"geoIndex\"]"] =
							_allocData.GeoIndexOffset;

						_project.UpdateXmlOffsets(
							_dataOffset, _key, replacementDictionary
						);
					}
					else {
						fixed(RGX_LayerAllocationData* pAllocData = &_allocData) {
							_project.WriteFrom(
								_dataOffset, sizeof(RGX_BlockHeader),
								pAllocData, sizeof(RGX_LayerAllocationData), _key
							);
						}
						_project.Save(
							_dataOffset, sizeof(RGX_BlockHeader), 
							sizeof(RGX_LayerAllocationData), _key
						);
					}
				}
			}
			
			// Writing starts at position 0 of the stream, so the count comes first and old tiles
			// past the new count are left in place.
			using (CacheBlockStream geoIndex = new CacheBlockStream(
				_project, _allocData.GeoIndexOffset, _key, false, null
			)) {
				using (BinaryWriter writer = new BinaryWriter(geoIndex)) {
					writer.Write(tiles.Count);
					foreach(RGX_TileDescription tileDesc in tiles) {
						tileDesc.WriteTo(writer);
					}
				}
			}
		}

		private int BinarySearch(
			IList<ImportObjectDescription> list, int firstIndex, 
			int lastIndex, ImportObjectDescription obj
		)
		{
			int value;
			// lastIndex is exclusive, so the searched range is [firstIndex, lastIndex) and an
			// empty range returns ~firstIndex at once.
			while (firstIndex < lastIndex) {
				int middle = (firstIndex + lastIndex) / 2;
				value = list[middle].CompareTo(obj);
				if (value < 0)
					firstIndex = middle + 1;
				else if (value > 0)
					lastIndex = middle;
				else
					return middle;
			}
			// A miss returns the bitwise complement of the insertion point, always negative, so
			// callers can tell it from a hit; CreateTiles turns it back with ~.
			return ~firstIndex;
		}

		private List<RGX_TileDescription> CreateTiles(
			IList<ImportObjectDescription> importObjects, 
			int firstIndex, int lastIndex, 
			long firstOffset, long lastOffset, 
			uint baseHilbertCode, int hilbertShift
		)
		{
			// Recursion stops once the byte span is under 512 KB or all 32 code bits are used, so
			// even objects sharing one Hilbert code end up in a single tile rather than recursing
			// forever.
			if (hilbertShift >= sizeof(uint) * 8 || lastOffset - firstOffset < 512L * 1024L) {
				// stop subdiving at 512 KB segments
				return new List<RGX_TileDescription>() {
					CreateTile(importObjects, firstIndex, lastIndex - firstIndex, firstOffset)
				};
			}
			ImportObjectDescription searchObject = new ImportObjectDescription();
			searchObject.HilbertCode = baseHilbertCode;
			// The bit at hilbertShift splits the current code range in two; searching with
			// ObjectIndex Int32.MinValue makes the probe sort before every object carrying that
			// split code, so middle lands on the first object of the upper half. Example: base 0,
			// shift 0 gives probe code 0x80000000.
			searchObject.HilbertCode = baseHilbertCode | 0x80000000U >> hilbertShift;
			searchObject.ObjectIndex = Int32.MinValue;
			int middle = BinarySearch(importObjects, firstIndex, lastIndex, searchObject);
			if (middle < 0) { middle = ~middle; }

			// All objects fall into the upper half, so only the upper code prefix is refined
			// further; the byte range stays the same.
			if (middle == firstIndex) {
				return CreateTiles(
					importObjects, firstIndex, lastIndex, firstOffset, lastOffset,
					searchObject.HilbertCode, hilbertShift + 1
				);
			}
			else if (middle == lastIndex) {
				return CreateTiles(
					importObjects, firstIndex, lastIndex, firstOffset, lastOffset,
					baseHilbertCode, hilbertShift + 1
				);
			}
			else {
				// The first object of the upper half marks where its geo data starts, so its
				// RgpOffset becomes the boundary between the two byte ranges.
				ImportObjectDescription lastObjOfFirst = importObjects[middle];
				List<RGX_TileDescription> tileList = CreateTiles(
					importObjects, firstIndex, middle, firstOffset, lastObjOfFirst.RgpOffset,
					baseHilbertCode, hilbertShift + 1
				);
				tileList.AddRange(
					CreateTiles(
						importObjects, middle, lastIndex, lastObjOfFirst.RgpOffset, lastOffset,
						searchObject.HilbertCode, hilbertShift + 1
					)
				);
				return tileList;
			}
		}

		private RGX_TileDescription CreateTile(
			IList<ImportObjectDescription> importObjects, int firstIndex, 
			int objectCount, long firstOffset
		)
		{
			// The box merges every object in the tile; with objectCount zero it stays empty.
			RGX_TileDescription tile = new RGX_TileDescription();
			tile.FirstObjectIndex = firstIndex;
			tile.ObjectCount = objectCount;
			tile.Offset = firstOffset;
			BoundingBox bbox = BoundingBox.CreateEmptyBoundingBox();
			for (int objIdx = 0; objIdx < objectCount; objIdx++) {
				bbox.Merge(importObjects[firstIndex + objIdx].BoundingBox);
			}
			tile.BoundingBox = new RGX_BoundingBox(bbox);
			return tile;
		}

		/// <summary>
		/// Get the required streams. It's up to the caller to release these streams.
		/// </summary>
		/// <param name="readOnly">if true readlocks will be granted to the caller
		/// otherwise the caller will be treated as writer so that no other user
		/// can read untill the locks are released.</param>
		/// <param name="segmentsFromBase">If true the segment stream will get initialized
		/// with the <see cref="BaseLayer"/>'s segment stream even if there is a private segment
		/// block for this layer. This flag is useful when the caller is going to query
		/// a segment stream by index. Not all members will have private segments in this case.
		/// Instead the caller has to fetch these segments from the nearest member in the hierarchy
		/// above or on the same level. The actual member responsible for the desired segements
		/// can be deduced by comparing the values of returned segment streams with
		/// <see cref="SegmentBlockOffset"/>.
		/// </param>
		/// <returns>the bundle containing all the streams</returns>
		public LayerStreamBundle GetStreamBundle(bool readOnly, bool segmentsFromBase)
		{
			if (_disposed) {
				throw new ObjectDisposedException(
					MethodInfo.GetCurrentMethod().DeclaringType.FullName
				);
			}

			LayerStreamBundle sb = new LayerStreamBundle();
			CacheManager cm = Backend.CacheManager;
			// Locks taken here are not released by this method; the caller owns them along with
			// the streams.
			if (readOnly) { ReadLock(); }
			else { WriteLock(); }
			if (!_extendedDataCached) { LoadExtendedData(); }
			if (_allocData.GeoDataOffset >= 0L) {
				sb.GeoDataStream = new CacheBlockStream(
					_project, _allocData.GeoDataOffset, _key, readOnly, null
				);
			}
			if (_allocData.GeoIndexOffset >= 0L) {
				sb.GeoIndexStream = new CacheBlockStream(
					_project, _allocData.GeoIndexOffset, _key, readOnly, null
				);
			}
			if (_allocData.GeoPointerListOffset >= 0L) {
				sb.GeoPointerStream = new CacheBlockStream(
					_project, _allocData.GeoPointerListOffset, _key, readOnly, null
				);
			}
			if (_allocData.ObjectKeyOffset >= 0L) {
				sb.ObjectKeyStream = new CacheBlockStream(
					_project, _allocData.ObjectKeyOffset, _key, readOnly, null
				);
			}
			if (_allocData.ObjectKeyIndexOffset >= 0L) {
				sb.KeyIndexStream = new CacheBlockStream(
					_project, _allocData.ObjectKeyIndexOffset, _key, readOnly, null
				);
			}
			if (_allocData.SegmentDataOffset >= 0L) {
				sb.SegmentDataStream = new CacheBlockStream(
					_project, _allocData.SegmentDataOffset, _key, readOnly, null
				);
			}
			else if (
				segmentsFromBase && _layerType == LayerType.Physical && Segmented &&
				AggregationLevel > 0
			) {
				Layer baseLayer = BaseLayer;
				long layerSegOffset = baseLayer.SegmentBlockOffset;
				if (layerSegOffset >= 0L) {
					sb.SegmentDataStream = new CacheBlockStream(
						_project, layerSegOffset, baseLayer.Key, true, null
					);
				}
			}
			if (_allocData.SortOrderOffset >= 0L) {
				sb.SortOrderStream = new CacheBlockStream(
					_project, _allocData.SortOrderOffset, _key, readOnly, null
				);
			}
			if (_allocData.SortIndexOffset >= 0L) {
				sb.SortIndexStream = new CacheBlockStream(
					_project, _allocData.SortIndexOffset, _key, readOnly, null
				);
			}
			if (_allocData.MapAnchorsOffset >= 0L) {
				sb.MapAnchorsStream = new CacheBlockStream(
					_project, _allocData.MapAnchorsOffset, _key, readOnly, null
				);
			}
			return sb;
		}

		/// <summary>
		/// Get the required streams for creating this layer i.e.
		/// sorted objects, keys etc. are getting adjusted to match all streams to the current
		/// layer size. It's up to the caller to release these streams.
		/// </summary>
		/// <returns>the bundle containing all the streams</returns>

		public unsafe LayerStreamBundle GetAppendStreamBundle()
		{
			if (_disposed) {
				throw new ObjectDisposedException(
					MethodInfo.GetCurrentMethod().DeclaringType.FullName
				);
			}

			LayerStreamBundle sb = new LayerStreamBundle();
			CacheManager cm = Backend.CacheManager;
			Transaction ta = Backend.CurrentTransaction;
			WriteLock(ta);
			// A memento is saved before any stream is moved, so the append can be undone in the
			// current transaction.
			ta.SaveObjectMemento(this);
			if (!_extendedDataCached) { LoadExtendedData(); }
			if (_allocData.GeoDataOffset >= 0L) {
				sb.GeoDataStream = new CacheBlockStream(
					_project, _allocData.GeoDataOffset, _key, false,
					new ReallocDelegate(ReallocBlock)
				);

				// Walks past the live objects, stepping over deleted ones without counting them,
				// so the geo stream ends up just after the last logical object, ready for
				// appending.
				RGX_GeoObjectHeader curHeader = new RGX_GeoObjectHeader();
				for (int iObj = 0; iObj < LogicalObjectCount_Impl; iObj++) {
					long curPosition = sb.GeoDataStream.Position;
					((CacheBlockStream) sb.GeoDataStream).Read(
						(byte*) &curHeader, sizeof(RGX_GeoObjectHeader)
					);
					// ObjectSize covers the whole object, header included, so the saved position
					// plus that size is the next object.
					sb.GeoDataStream.Position = curPosition + curHeader.ObjectSize;
					if (curHeader.ObjectIndex >= 0) { continue; }
					--iObj;
				}
			}
			// segmentation is already lost
			_useTiles = false;
			sb.GeoIndexStream = null;
			if (_allocData.GeoPointerListOffset >= 0L) {
				sb.GeoPointerStream = new CacheBlockStream(
					_project, _allocData.GeoPointerListOffset, _key, false,
					new ReallocDelegate(ReallocBlock)
				);
				// Each append stream is moved to its end: 8 bytes per geo pointer, 4 per key, key
				// index and sort index entry, and one Point per map anchor, all counted in
				// physical objects.
				sb.GeoPointerStream.Position = 8 * PhysicalObjectCount_Impl;
			}
			if (_allocData.ObjectKeyOffset >= 0L) {
				sb.ObjectKeyStream = new CacheBlockStream(
					_project, _allocData.ObjectKeyOffset, _key,
					false, new ReallocDelegate(ReallocBlock)
				);
				sb.ObjectKeyStream.Position = 4 * PhysicalObjectCount_Impl;
			}
			if (_allocData.ObjectKeyIndexOffset >= 0L) {
				sb.KeyIndexStream = new CacheBlockStream(
					_project, _allocData.ObjectKeyIndexOffset, _key,
					false, new ReallocDelegate(ReallocBlock)
				);
				sb.KeyIndexStream.Position = 4 * PhysicalObjectCount_Impl;
			}
			// can't append to segmented data
			sb.SegmentDataStream = null;
			if (_allocData.SortOrderOffset >= 0L) {
				sb.SortOrderStream = new CacheBlockStream(
					_project, _allocData.SortOrderOffset, _key,
					false, new ReallocDelegate(ReallocBlock)
				);
				// Sort order has one entry per logical object, so it is placed by the logical
				// count rather than the physical one.
				sb.SortOrderStream.Position = 4 * LogicalObjectCount_Impl;
			}
			if (_allocData.SortIndexOffset >= 0L) {
				sb.SortIndexStream = new CacheBlockStream(
					_project, _allocData.SortIndexOffset, _key,
					false, new ReallocDelegate(ReallocBlock)
				);
				sb.SortIndexStream.Position = 4 * PhysicalObjectCount_Impl;
			}
			if (_allocData.MapAnchorsOffset >= 0L) {
				sb.MapAnchorsStream = new CacheBlockStream(
					_project, _allocData.MapAnchorsOffset, _key,
					false, new ReallocDelegate(ReallocBlock)
				);
				sb.MapAnchorsStream.Position = sizeof(Point) * PhysicalObjectCount_Impl;
			}
			return sb;
		}

		/// <summary>
		/// Creates the owner layer for this layer.
		/// </summary>
		public void CreateOwnerLayer()
		{
			if (_disposed) {
				throw new ObjectDisposedException(
					MethodInfo.GetCurrentMethod().DeclaringType.FullName
				);
			}

			Transaction ta = StartAndGetTransaction("TA_CreateOwnerLayer");
			try {
				WriteLock(ta);

				OwnerColumn.CreateOwnerLayer();
			}
			catch {
				// The rollback runs before the commit in finally, so the commit ends a transaction
				// that has already been rolled back.
				RollbackTransaction();
				throw;
			}
			finally {
				CommitTransaction();
			}
		}

		/// <summary>
		/// Creates the owner layer for this layer in the specified transaction.
		/// </summary>
		/// <param name="ta">the transaction to create the owner in</param>
		public void CreateOwnerLayer(Transaction ta)
		{
			CreateOwnerLayer(OwnerColumn as Column, ta);
		}

		/// <summary>
		/// Creates an owner layer for the specified column in this layer
		/// in the specified transaction.
		/// </summary>
		/// <param name="ownerColumn">the column where an owner shall be constructed for</param>
		/// <param name="ta">the transaction to create the owner in</param>
		public void CreateOwnerLayer(Column ownerColumn, Transaction ta)
		{
			// A column that already has an owner layer is left alone, so calling this twice does
			// nothing more.
			if (ownerColumn.OwnerLayer != null) { return; }

			// prepare temporary layer for common GUI operations

			_project.WriteLock();
			try {
				bool createAggregationLayer;
				// Point layers need aggregation cells. They are built when none exist, and rebuilt
				// when cells exist but no other column has an owner layer yet.
				if (Type == LayerType.Point) {
					createAggregationLayer = _aggregationCellOffset < 0L;
					if (!createAggregationLayer) {
						createAggregationLayer = true;
						foreach (Column column in _columns) {
							if (
								column != ownerColumn && column.OwnerLayer != null
							) {
								createAggregationLayer = false;
								break;
							}
						}
					}
					if (createAggregationLayer) {
						CreateAggregationCells_Impl(ta);
					}
				}

				bool segmented = Segmented;
				// The owner of a point layer is always segmented, since its objects come from the
				// aggregation cells.
				if (Type == LayerType.Point) { segmented = true; }
				string ownerLayerName = FindOwnerLayerName();
				System.Drawing.Color color = FindOwnerColor();
				// The NameChanged event is sent with false before the owner layer is set and with
				// true after it, around the change.
				EventHub.FireEvent(ta, ownerColumn, EventHub.EventType.NameChanged, false);
				Layer newLayer = CreateLayer(
					_project, LayerType.Physical, ownerLayerName, (ProjectFolder) Folder, true,
					_project.CreateMemberKey(), segmented, ownerColumn.Length
				);
				ownerColumn.SetOwnerLayer(newLayer, ta);
				ta.AddCreatedMember(newLayer);
				newLayer._memberColumn = ownerColumn;
				newLayer._revertedMemberColumn = null;

				if (!newLayer._extendedDataCached) { newLayer.LoadExtendedData(); }
				EventHub.FireEvent(ta, ownerColumn, EventHub.EventType.NameChanged, true);
				newLayer._useTiles = false;
				newLayer._fixFlags = FixFlags.GeoFixed;

				// default renderer
				
				ILayerRenderer defRenderer = _project.CreateLayerRenderer(
					(ushort) 1, newLayer
				);
				defRenderer.SetParameter("TRANSPARENT", false);
				defRenderer.SetParameter("BRUSH", -3, BrushDescription.CreateDefault());

				PenDescription pen = PenDescription.CreateDefault();
				pen.Parts[0].Foreground = color;
				defRenderer.SetParameter("PEN", -3, pen);
				newLayer.DefaultRenderer = defRenderer;
				newLayer.DefaultProjection = DefaultProjection;

				// default labels

				ILayerRenderer defLabelRenderer = _project.CreateLayerRenderer(
					(ushort) 2, newLayer
				);
				defLabelRenderer.SetParameter("VISIBILITY", -3, LabelVisibility.AlwaysVisible);
				Column idColumn = (newLayer.IDColumn as Column);
				defLabelRenderer.SetParameter("COLUMNS", new int[]{idColumn.ColumnID});

				FontDescription defFont = FontDescription.CreateDefault();
				// Labels get 2 points larger for each aggregation level, so at level 0 the font
				// grows by 2 points and at level 1 by 4.
				defFont.Size += (float) UnitConverter.PointToLayoutUnits(
					2 * (AggregationLevel + 1)
				);
				defFont.Foreground = Color.FromArgb(192, color);
				defLabelRenderer.SetParameter("FONT", -3, defFont);
				newLayer.DefaultLabelRenderer = defLabelRenderer;

				QuickinfoLine[] quickinfo = new QuickinfoLine[1];
				quickinfo[0].ColumnID = idColumn.ColumnID;
				quickinfo[0].Prefix = idColumn.Name + ": ";
				quickinfo[0].Suffix = null;
				newLayer.DefaultQuickinfo = quickinfo;

				// lastColumnID tracks the column each new aggregated column goes after, keeping
				// the base layer's column order; the ID and owner columns map to the owner layer's
				// own ones.
				int lastColumnID = -1;
				foreach (Column column in _columns) {
					if (!column.IsOwnerColumn && !column.IsIDColumn) {
						newLayer.AddAggregatedColumn(column, ta, lastColumnID);
						lastColumnID = column.ColumnID;
					}
					else if (column.IsIDColumn) {
						lastColumnID = newLayer.IDColumn.ColumnID;
					}
					else if (column.IsOwnerColumn) {
						lastColumnID = newLayer.OwnerColumn.ColumnID;
					}
				}
				// A formula is copied from the column below only when it still works in the new
				// layer; TestFormula returning non-null means an error, and then the formula is
				// skipped.
				foreach (Column column in newLayer._columns) {
					Column aggrColumn = column.ThisColumnBelow;
					if (aggrColumn == null || !aggrColumn.UseFormula) { continue; }
					string formula = aggrColumn.RawFormulaString;
					if (column.TestFormula(formula) != null) { continue; }
					column.FormulaString = formula;
					column.UseFormula = true;
				}
				newLayer._isTemporary = true;
				((ProjectMemberCollection) _project.Layers).AddElement(newLayer);
				// make sure the current transaction does not contain an undo record of the
				// temporary layer (because we don't want any user events caused by deleting
				// temporary layers).
				Layer.Memento memento = (Layer.Memento)newLayer.CreateMemento();
				memento.MemberColumn = null;
				ta.ResetObjectMemento(newLayer, memento);

				foreach (Column column in newLayer._columns) {
					ta.ClearObjectMemento(column);
				}
				ta.ClearObjectMemento((IBackendRenderer) defRenderer);
				ta.ClearObjectMemento((IBackendRenderer) defLabelRenderer);
			}
			finally {
				_project.Unlock();
			}
		}

		/// <summary>
		/// Finds an opposite layer name respecting the existing layer names and their renderers.
		/// </summary>
		/// <returns>the resulting name</returns>
		public string FindOwnerLayerName()
		{
			if (_disposed) {
				throw new ObjectDisposedException(
					MethodInfo.GetCurrentMethod().DeclaringType.FullName
				);
			}

			Transaction ta = StartAndGetTransaction(null);
			try {
				ReadLock(ta);

				Dictionary<int, bool> indexList = new Dictionary<int, bool>();
				foreach (Layer curLayer in BaseLayer.AllLayersInHierarchy) {
					string curLayerName = curLayer.Name;
					// The last space-separated word of each name in the hierarchy is read as a
					// number; names that don't end in a number are skipped.
					string lastWord = curLayerName.Substring(curLayerName.LastIndexOf(' ') + 1);
					int curLayerIndex;
					if (!Int32.TryParse(lastWord, out curLayerIndex)) { continue; }
					indexList[curLayerIndex] = true;
				}

				// The first positive index not yet used wins, so gaps are filled before higher
				// numbers. The loop always ends because the dictionary is finite.
				for (int curIndex = 1; ; curIndex++) {
					if (!indexList.ContainsKey(curIndex))
						return Backend.GetString("OwnerLayerName") + curIndex;
				}
			}
			catch {
				RollbackTransaction();
				throw;
			}
			finally {
				CommitTransaction();
			}
		}

		private Color FindOwnerColor()
		{
			Dictionary<Color, bool> colorList = new Dictionary<Color, bool>();
			foreach (Layer curLayer in BaseLayer.AllLayersInHierarchy) {
				Color edgeColor = ((PenDescription) curLayer.DefaultRenderer.GetParameter("PEN_I",
					-1
				)).Parts[0].Foreground;
				colorList[edgeColor] = true;
			}
			// The first default color not yet used as the pen foreground in the hierarchy is
			// picked; black is used when all are taken.
			foreach (Color curColor in DEFAULT_OWNER_COLOR) {
				if (!colorList.ContainsKey(curColor)) { return curColor; }
			}

			return Color.Black;
		}

		/// <summary>
		/// Inserts an owner layer in the hierarchy of this layer optionally naming this new layer.
		/// </summary>
		/// <param name="name">the name of this new member or null for a default name</param>
		public void InsertOwnerLayer(string name)
		{
			if (_disposed) {
				throw new ObjectDisposedException(
					MethodInfo.GetCurrentMethod().DeclaringType.FullName
				);
			}

			Transaction ta = StartAndGetTransaction("TA_CreateOwnerLayer");
			try {
				WriteLock(ta);

				OwnerColumn.InsertOwnerLayer(name);
			}
			catch {
				RollbackTransaction();
				throw;
			}
			finally {
				CommitTransaction();
			}
		}

		/// <summary>
		/// Gets a list of indices representing the list of data columns whose aggregation modes
		/// would impede a successful level delete.
		/// </summary>
		/// <returns>The list of data columns</returns>
		public int[] ProblematicColumnsOnLevelDelete()
		{
			if (_disposed) {
				throw new ObjectDisposedException(
					MethodInfo.GetCurrentMethod().DeclaringType.FullName
				);
			}

			Transaction ta = StartAndGetTransaction(null);
			try {
				ReadLock(ta);

				return ProblematicColumnsOnLevelDelete(OwnerColumn as Column);
			}
			catch {
				RollbackTransaction();
				throw;
			}
			finally {
				CommitTransaction();
			}
		}

		/// <summary>
		/// Gets a list of indices representing the list of data columns whose aggregation modes
		/// would impede a successful level delete
		/// if the specified column would be the owner column in this layer.
		/// </summary>
		/// <param name="ownerColumn">the column that is about to be an owner or null
		/// to clear all owner connections in this layer's hierarchy</param>
		/// <returns>The list of data columns</returns>
		public int[] ProblematicColumnsOnLevelDelete(Column ownerColumn)
		{
			if (_disposed) {
				throw new ObjectDisposedException(
					MethodInfo.GetCurrentMethod().DeclaringType.FullName
				);
			}

			Transaction ta = StartAndGetTransaction(null);
			try {
				ReadLock(ta);

				if (!_extendedDataCached) { LoadExtendedData(); }
				// Empty results mean there is nothing to check: no member column, no owner column,
				// or no owner layer.
				if (_memberColumn == null) { return new int[0]; }
				if (ownerColumn == null) { return new int[0]; }

				Layer ownerLayer = ownerColumn.OwnerLayer as Layer;
				if (ownerLayer == null) { return new int[0]; }
				if (!ownerLayer._extendedDataCached) { ownerLayer.LoadExtendedData(); }

				List<int> result = new List<int>();
				foreach (Column curColumn in _columns) {
					if (curColumn.IsIDColumn || curColumn.IsOwnerColumn ||
						curColumn.IsAlternativeOwnerColumn
					) {
						continue;
					}
					Column ownerAggrColumn = curColumn.ThisColumnAboveInMainOwnerLayer;
					// A column counts as a problem when the owner column above aggregates it from
					// below with a different mode and the column's own mode is not None.
					if (
						ownerAggrColumn != null &&
						ownerAggrColumn.IsAggregatedFromBelow &&
						curColumn.AggregationMode != ColumnAggregationMode.NoAggregation &&
						ownerAggrColumn.AggregationMode != curColumn.AggregationMode
					) {
						result.Add(curColumn.ColumnID);
					}
				}

				return result.ToArray();
			}
			catch {
				RollbackTransaction();
				throw;
			}
			finally {
				CommitTransaction();
			}
		}

		#endregion
	}
}
