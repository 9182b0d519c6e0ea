using System;
using System.Collections.Generic;
using System.Reflection;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
	public partial class Layer
	{
		#region Tiles
		/// <summary>
		/// The tile descriptions of the geo index: the block header, an int tile count, then the
		/// records (see CreateGeoIndex). Null when the layer uses no tiles.
		/// </summary>
		internal unsafe RGX_TileDescription[] GetTiles()
		{
			if (!UseTiles_Impl)
				return null;
			int count = _project.ReadInt(_allocData.GeoIndexOffset, sizeof(RGX_BlockHeader), _key);
			RGX_TileDescription[] tiles = new RGX_TileDescription[count];
			for (int i = 0; i < count; i++)
			{
				RGX_TileDescription td = new RGX_TileDescription();
				_project.ReadTo(_allocData.GeoIndexOffset, sizeof(RGX_BlockHeader) + 4 + (long)i * sizeof(RGX_TileDescription),
					&td, sizeof(RGX_TileDescription), _key);
				tiles[i] = td;
			}
			return tiles;
		}
		#endregion

		#region Default visibility
		/// <summary>
		/// Tells whether the object at the unsorted index is visible by default: its bit in the
		/// hidden-objects block (see SetObjectDefaultHidden_Impl) is clear, or the block does not
		/// reach it. The index -3 asks whether every object is visible by default.
		/// </summary>
		internal bool IsObjectDefaultVisible_Impl(int unsortedIndex)
		{
			if (_allocData.HiddenObjectsOffset < 0)
				return true;
			if (unsortedIndex == -3)
			{
				for (int i = 0; i < PhysicalObjectCount_Impl; i++)
				{
					if (!IsDeletedOrGrouped_Impl(i) && !IsObjectDefaultVisible_Impl(i))
						return false;
				}
				return true;
			}
			long position = HiddenBlockHeaderSize + (unsortedIndex >> 3);
			if (unsortedIndex < 0 || position >= _project.GetBlockSize(_allocData.HiddenObjectsOffset))
				return true;
			byte b = _project.ReadByte(_allocData.HiddenObjectsOffset, position, _key);
			return (b & (1 << (unsortedIndex & 7))) == 0;
		}

		private static unsafe long HiddenBlockHeaderSize
		{
			get { return sizeof(RGX_BlockHeader); }
		}

		public bool IsObjectDefaultVisible(int sortedIndex)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			Transaction ta = StartAndGetTransaction(null);
			try
			{
				ReadLock(ta);
				if (!_extendedDataCached)
					LoadExtendedData();
				return IsObjectDefaultVisible_Impl(SortedIndexToUnsortedIndex_Impl(sortedIndex));
			}
			finally
			{
				CommitTransaction();
			}
		}
		#endregion

		#region Quickinfo
		public QuickinfoLine[] DefaultQuickinfo
		{
			get
			{
				if (_disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				Transaction t = StartAndGetTransaction(null);
				try
				{
					ReadLock(t);
					if (!_extendedDataCached)
						LoadExtendedData();
					return _defaultQuickinfo;
				}
				finally
				{
					CommitTransaction();
				}
			}
			set
			{
				if (_disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				Transaction t = StartAndGetTransaction("TA_SetDefaultQuickinfo");
				try
				{
					WriteLock(t);
					if (!_extendedDataCached)
						LoadExtendedData();
					t.SaveObjectMemento(this);
					_defaultQuickinfo = value ?? new QuickinfoLine[0];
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

		#region Version management
		public override ushort GetMinimumVersion(bool forExport)
		{
			return GetMinimumVersion(forExport, true);
		}

		/// <summary>
		/// The highest format version the layer's name, columns, renderers and layout elements
		/// need, never lower than 0x100. withOwners tells whether owner layers are written too.
		/// </summary>
		internal ushort GetMinimumVersion(bool forExport, bool withOwners)
		{
			if (!_extendedDataCached)
				LoadExtendedData();
			ushort version = 0x100;
			if (Name != null && Name.Length > 64)
				version = Math.Max(version, (ushort)0xC00);
			foreach (Column column in _columns)
				version = Math.Max(version, column.GetMinimumVersion(forExport, withOwners));
			if (_defaultRenderer != null)
				version = Math.Max(version, _defaultRenderer.GetMinimumVersion(forExport));
			if (_labelRenderer != null)
				version = Math.Max(version, _labelRenderer.GetMinimumVersion(forExport));
			foreach (LayoutElement element in _elements)
				version = Math.Max(version, element.GetMinimumVersion(false, true, forExport));
			return version;
		}
		#endregion

		#region Export helpers
		/// <summary>
		/// Lays out the segments anew in the order the objects are given: each segment gets the
		/// next free byte offset the first time an object refers to it. newSegments maps each
		/// segment (old offset, length, forward) to its new offset; lastSegmentEnd is the number
		/// of points used. Returns false when every segment keeps its old offset.
		/// </summary>
		internal unsafe bool ReorderSegments_Impl(IList<ImportObjectDescription> objectOrder,
			CachedBTree<SGO_SegmentDescription, long> newSegments, out int lastSegmentEnd)
		{
			long newOffset = 0;
			bool changed = false;
			foreach (ImportObjectDescription io in objectOrder)
			{
				long position = sizeof(RGX_BlockHeader) + _project.ReadLong(_allocData.GeoPointerListOffset, sizeof(RGX_BlockHeader) + 8L * io.ObjectIndex, _key);
				RGX_GeoObjectHeader goh = new RGX_GeoObjectHeader();
				_project.ReadTo(_allocData.GeoDataOffset, position, &goh, sizeof(RGX_GeoObjectHeader), _key);
				position += sizeof(RGX_GeoObjectHeader);
				for (int j = 0; j < goh.ChildCount; j++)
				{
					RGX_ObjectPartHeader oph = new RGX_ObjectPartHeader();
					_project.ReadTo(_allocData.GeoDataOffset, position, &oph, sizeof(RGX_ObjectPartHeader), _key);
					position += sizeof(RGX_ObjectPartHeader);
					for (int k = 0; k < oph.ChildCount; k++)
					{
						RGX_SegmentReference sr = new RGX_SegmentReference();
						_project.ReadTo(_allocData.GeoDataOffset, position, &sr, sizeof(RGX_SegmentReference), _key);
						position += sizeof(RGX_SegmentReference);
						SGO_SegmentDescription sd = new SGO_SegmentDescription();
						sd.Offset = sr.Offset;
						sd.Length = sr.Length;
						sd.Forward = true;
						if (newSegments.ContainsKey(sd))
							continue;
						newSegments.Insert(sd, newOffset);
						if (newOffset != sd.Offset)
							changed = true;
						newOffset += 8L * sd.Length;
					}
				}
			}
			lastSegmentEnd = (int)(newOffset / 8);
			return changed;
		}

		/// <summary>
		/// Node IDs of the distance matrix are unsorted object indices. Maps each old index to
		/// its position in the new object order.
		/// </summary>
		internal void InitMatrixNodeIDs(Dictionary<int, int> nodeIDMapping, IList<ImportObjectDescription> objectOrder)
		{
			for (int i = 0; i < objectOrder.Count; i++)
				nodeIDMapping[objectOrder[i].ObjectIndex] = i;
		}

		/// <summary>
		/// The new node ID of an old one. A node whose object is not in the new order gets the
		/// next free negative ID (counting down from unknownGraphNodeID), the same one each time.
		/// </summary>
		internal int ConvertMatrixNodeID(int oldNodeID, Dictionary<int, int> nodeIDMapping, ref int unknownGraphNodeID)
		{
			int newNodeID;
			if (!nodeIDMapping.TryGetValue(oldNodeID, out newNodeID))
			{
				newNodeID = unknownGraphNodeID--;
				nodeIDMapping[oldNodeID] = newNodeID;
			}
			return newNodeID;
		}
		#endregion

		#region Import helpers
		/// <summary>
		/// Sets every column of the object at the unsorted index to its empty value; onCreate
		/// marks a newly created object, for which the columns send no data notices.
		/// </summary>
		internal void ClearColumns_Impl(int unsortedIndex, bool onCreate, Transaction ta)
		{
			foreach (Column column in _columns)
				column.ClearAt(unsortedIndex, onCreate, ta);
		}

		/// <summary>
		/// The objects of this layer, with their values and geometry, as a source of an import.
		/// </summary>
		public IImportGeoDataSource GetDataSource(bool primaryKeyNeeded)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			return new LayerDataSource(this, primaryKeyNeeded);
		}
		#endregion

		#region Copying objects
		/// <summary>
		/// Writes the objects with the given keys, formatted as in the layer's default renderers.
		/// </summary>
		public void SaveObjectsToStream(System.IO.Stream stream, int[] objectKeys)
		{
			SaveObjectsToStream(stream, objectKeys, null, true, _layerType);
		}

		public void CopySelectedObjectsTo(ILayer target, IMapLayer formatFrom)
		{
			CopyObjectsTo(target, formatFrom, ((UserLayerView)CurrentUserView).SelectedKeys);
		}

		/// <summary>
		/// Copies the objects through a temporary stream: written for the target's layer type
		/// with the formats of formatFrom, then inserted into the target.
		/// </summary>
		public void CopyObjectsTo(ILayer target, IMapLayer formatFrom, int[] objectKeys)
		{
			using (TempCacheStream stream = new TempCacheStream(Backend.CacheManager))
			{
				SaveObjectsToStream(stream, objectKeys, (MapLayer)formatFrom, false, target.Type);
				stream.Position = 0;
				target.InsertObjectsFromStream(stream);
			}
		}
		#endregion
	}
}
