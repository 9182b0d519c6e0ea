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
			if (_elements != null)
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

		#region Metadata
		/// <summary>
		/// Fills in the metadata the layer name tells (key, language, country, domain, ...);
		/// keys that are already set stay as they are.
		/// </summary>
		public void AutoFillMetadata()
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			LayerKeyGuesser.FillMetadata(Name, Metadata);
		}

		/// <summary>
		/// The metadata entry that holds the additional matchings of the layer: one pair
		/// "value=ID" per line, where value is a further value that stands for the object with
		/// that ID (e.g. a PO box postcode for the postcode area it lies in).
		/// </summary>
		private const string METADATA_ADDITIONALMATCHINGS = "LayerAdditionalMatchings";

		/// <summary>
		/// Tells whether the layer has additional matchings an import may use.
		/// </summary>
		public bool SupportsAdditionalMatchings
		{
			get
			{
				if (_disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				return Metadata.ContainsKey(METADATA_ADDITIONALMATCHINGS);
			}
		}

		/// <summary>
		/// The additional matchings of the layer (further value to ID), or null when it has none.
		/// </summary>
		internal Dictionary<string, string> AdditionalMatchings
		{
			get
			{
				if (!SupportsAdditionalMatchings)
					return null;
				Dictionary<string, string> result = new Dictionary<string, string>();
				foreach (string line in Metadata[METADATA_ADDITIONALMATCHINGS].Split('\n'))
				{
					int separator = line.IndexOf('=');
					if (separator > 0)
						result[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim();
				}
				return result;
			}
		}
		#endregion

		#region Exporting object layers
		/// <summary>
		/// Writes this object layer in the form Layer.LoadHierarchyFromStream and FinishImport read
		/// back: the resources of the elements, the link reminders of linked-in columns, the head
		/// byte with a count of one layer, the record (key, type, name, then the XML block or the
		/// binary header with the elements), then the data blocks in the order the reader takes
		/// them: object keys, key index, sort index, sort order, map anchors, hidden objects, the
		/// column data and the blocks of the elements. Objects keep their unsorted indices, since
		/// the elements refer to them; object layers export no geometry, segment, tile or
		/// distance blocks.
		/// </summary>
		private unsafe void ExportObjectLayer_Impl(System.IO.Stream destination, ObjectOrderDictionary exportedKeys, MapLayer formatFrom, bool withOwners, string logicalName, List<IProjectMember> exportedMembers, Transaction ta)
		{
			SymeLor.GeoMarketing.Backend.Renderers.ObjectRenderer objRenderer = null;
			if (formatFrom != null)
			{
				((Layout)((ILayoutElement)formatFrom.Map).Owner).ReadLock(ta);
				objRenderer = (SymeLor.GeoMarketing.Backend.Renderers.ObjectRenderer)formatFrom.ActiveRenderer;
			}
			// The resources the elements use go out before the layer record.
			Dictionary<IBackendRenderer, object> rendererHints = new Dictionary<IBackendRenderer, object>();
			foreach (LayoutElement le in _elements)
			{
				bool projectDependent = false;
				le.PrepareExport(destination, exportedKeys, LayoutExportCoverage.Complete, rendererHints, objRenderer, exportedMembers, ref projectDependent);
			}
			List<ImportObjectDescription> allObjects = new List<ImportObjectDescription>(PhysicalObjectCount_Impl);
			for (int i = 0; i < PhysicalObjectCount_Impl; i++)
			{
				ImportObjectDescription io = new ImportObjectDescription();
				io.ObjectIndex = i;
				allObjects.Add(io);
			}
			exportedKeys[Key] = allObjects;
			if (exportedMembers != null && !exportedMembers.Contains(this))
				exportedMembers.Add(this);
			RGX_LayerAllocationData outAllocData = _allocData;
			outAllocData.GeoDataOffset = -1;
			outAllocData.GeoIndexOffset = -1;
			outAllocData.GeoPointerListOffset = -1;
			outAllocData.SegmentDataOffset = -1;
			outAllocData.DistanceMatrixOffset = -1;
			outAllocData.ObjectKeyOffset = 0;
			outAllocData.ObjectKeyIndexOffset = 0;
			outAllocData.SortIndexOffset = 0;
			outAllocData.SortOrderOffset = 0;
			outAllocData.MapAnchorsOffset = 0;
			if (formatFrom != null)
				outAllocData.HiddenObjectsOffset = formatFrom.IsObjectVisible(-3) ? -1 : 1;
			else if (outAllocData.HiddenObjectsOffset >= 0 && IsObjectDefaultVisible_Impl(-3))
				outAllocData.HiddenObjectsOffset = -1;
			string newLogicalName = logicalName ?? Name;
			using (System.IO.BinaryWriter bw = new System.IO.BinaryWriter(new StreamCloseBlocker(destination)))
			{
				foreach (Column column in _columns)
				{
					if (column.IsLinkedIn)
					{
						bw.Write((byte)ProjectResourceType.ColumnLinkReminder);
						System.Xml.XmlDocument linkReminder = column.GetLinkReminder();
						if (linkReminder != null)
						{
							Project.WriteXmlBlock(linkReminder, bw);
							if (exportedMembers != null)
								((Relation)column.LinkRelation).PrepareExport(exportedMembers);
						}
					}
				}
				bw.Write((byte)ProjectResourceType.Layer);
				bw.Write((byte)1);
				bw.Write(Tools.GetIntKey(_key));
				if (GetMinimumVersion(true, withOwners) > 2816 || newLogicalName.Length > 64)
				{
					// 0x80 on the type: a length-prefixed UTF-8 name and the XML block follow.
					bw.Write((byte)((int)_layerType + 0x80));
					byte[] nameBytes = System.Text.Encoding.UTF8.GetBytes(newLogicalName);
					bw.Write(nameBytes.Length);
					bw.Write(nameBytes);
					Project.WriteXmlBlock(CreateXml(false, formatFrom, null, null, outAllocData, 0, false, withOwners), bw);
				}
				else
				{
					bw.Write((byte)_layerType);
					byte[] nameBytes = System.Text.Encoding.Unicode.GetBytes(newLogicalName);
					bw.Write(nameBytes);
					for (int i = nameBytes.Length; i < 130; i++)
						bw.Write((byte)0);
					byte[] header;
					using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
					using (System.IO.BinaryWriter hw = new System.IO.BinaryWriter(ms))
					{
						RGX_LayerVariableDescription layerDescription = CreateLayerDescription();
						// No tile tree is exported.
						layerDescription.Flags &= unchecked((byte)~FLAG_USETILES);
						foreach (Column column in _columns)
						{
							if (column.IsAlternativeOwnerColumn && !withOwners)
								layerDescription.ColumnCount--;
						}
						outAllocData.WriteTo(hw);
						layerDescription.WriteTo(hw);
						foreach (Column column in _columns)
						{
							if (!(column.IsAlternativeOwnerColumn && !withOwners))
								column.SaveTo(hw, false);
						}
						QuickinfoLine[] ql = (formatFrom == null) ? _defaultQuickinfo : formatFrom.Quickinfo;
						hw.Write(ql.Length);
						for (int i = 0; i < ql.Length; i++)
						{
							hw.Write(ql[i].ColumnID);
							byte[] prefix = System.Text.Encoding.UTF8.GetBytes(ql[i].Prefix ?? "");
							hw.Write(prefix.Length);
							hw.Write(prefix);
							byte[] suffix = System.Text.Encoding.UTF8.GetBytes(ql[i].Suffix ?? "");
							hw.Write(suffix.Length);
							hw.Write(suffix);
						}
						// One record per logical object, in sorted order, as FinishImport reads them.
						foreach (LayoutElement le in _elements)
							le.Export(hw, objRenderer);
						hw.Flush();
						header = ms.ToArray();
					}
					bw.Write(header.LongLength + sizeof(RGX_BlockHeader));
					bw.Write(header);
				}
				bw.Flush();
				_project.ExportBlock(bw.BaseStream, allObjects, 4, _allocData.ObjectKeyOffset, true, 255, _key);
				_project.ExportBlock(bw.BaseStream, allObjects, 4, _allocData.ObjectKeyIndexOffset, true, 255, _key);
				_project.ExportBlock(bw.BaseStream, allObjects, 4, _allocData.SortIndexOffset, true, 255, _key);
				// The sort order holds one entry per logical object.
				_project.ExportBlock(bw.BaseStream, allObjects.GetRange(0, LogicalObjectCount_Impl), 4, _allocData.SortOrderOffset, true, 255, _key);
				_project.ExportBlock(bw.BaseStream, allObjects, 8, _allocData.MapAnchorsOffset, true, 0, _key);
				if (outAllocData.HiddenObjectsOffset >= 0)
				{
					System.Collections.BitArray ba = new System.Collections.BitArray(allObjects.Count);
					for (int i = 0; i < allObjects.Count; i++)
						ba[i] = (formatFrom != null) ? !formatFrom.IsObjectVisible_Impl(i) : !IsObjectDefaultVisible_Impl(i);
					byte[] data = new byte[Math.Max((allObjects.Count + 7) / 8, 8)];
					ba.CopyTo(data, 0);
					bw.Write(data.LongLength + sizeof(RGX_BlockHeader));
					bw.Write(data);
				}
				CachedList<int> exportCache = null;
				try
				{
					foreach (Column column in _columns)
					{
						if (!column.IsAlternativeOwnerColumn || withOwners)
							column.ExportData(allObjects, ref exportCache, bw);
					}
				}
				finally
				{
					if (exportCache != null)
						exportCache.Dispose();
				}
				bw.Flush();
				foreach (LayoutElement le in _elements)
					le.ExportBlocks(destination, exportedKeys, rendererHints, LayoutExportCoverage.Complete);
			}
		}
		#endregion
	}
}
